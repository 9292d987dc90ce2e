/*
 * Converts between zero-based month numbers and English month names, formats DateTime values
 * through .NET custom format strings, and converts between DateTime and millisecond counts since
 * the Unix epoch. Every member is static and keeps no state. Each two-argument formatting overload
 * splices the caller's separator into a custom pattern, and its one-argument form passes '/' or
 * ':' to it. The month helpers are inverses over 0 to 11, so parseMonthString(getMonthString(n))
 * gives back n.
 */
using System;
using System.Linq;

namespace ElreTro {
    public class DateUtils {

        /* Convert a number to standard month strings */
        public static String getMonthString(int iMonth) {
            // Months are zero-based; a number outside 0 to 11 matches no case and returns null, so
            // a 1-based month such as DateTime.Month gives the next month's name, and 12 gives
            // null.
            String sMonth = null;

            switch (iMonth) {
                case 0: // January 
                    sMonth = "January";
                    break;
                case 1: // February
                    sMonth = "February";
                    break;
                case 2: // March
                    sMonth = "March";
                    break;
                case 3: // April 
                    sMonth = "April";
                    break;
                case 4: // May
                    sMonth = "May";
                    break;
                case 5: // June
                    sMonth = "June";
                    break;
                case 6: // July 
                    sMonth = "July";
                    break;
                case 7: // August
                    sMonth = "August";
                    break;
                case 8: // September
                    sMonth = "September";
                    break;
                case 9: // October 
                    sMonth = "October";
                    break;
                case 10: // November
                    sMonth = "November";
                    break;
                case 11: // December
                    sMonth = "December";
                    break;
            }

            return sMonth;
        }

        /* Parse a number from a string */
        public static int parseMonthString(String sMonth) {
            // -1 is the result for any string that is neither a full English month name nor its
            // three-letter abbreviation.
            int iMonth = -1;

            // ToLower uses the current culture, so matching ignores case, e.g. "SEP" and
            // "September" both give 8; a null argument throws NullReferenceException here.
            String sLowerMonth = sMonth.ToLower();
            if (sLowerMonth.Equals("january") || sLowerMonth.Equals("jan")) {
                iMonth = 0;
            } else if (sLowerMonth.Equals("february") || sLowerMonth.Equals("feb")) {
                iMonth = 1;
            } else if (sLowerMonth.Equals("march") || sLowerMonth.Equals("mar")) {
                iMonth = 2;
            } else if (sLowerMonth.Equals("april") || sLowerMonth.Equals("apr")) {
                iMonth = 3;
            } else if (sLowerMonth.Equals("may") || sLowerMonth.Equals("may")) {
                iMonth = 4;
            } else if (sLowerMonth.Equals("june") || sLowerMonth.Equals("jun")) {
                iMonth = 5;
            } else if (sLowerMonth.Equals("july") || sLowerMonth.Equals("jul")) {
                iMonth = 6;
            } else if (sLowerMonth.Equals("august") || sLowerMonth.Equals("aug")) {
                iMonth = 7;
            } else if (sLowerMonth.Equals("september") || sLowerMonth.Equals("sep")) {
                iMonth = 8;
            } else if (sLowerMonth.Equals("october") || sLowerMonth.Equals("oct")) {
                iMonth = 9;
            } else if (sLowerMonth.Equals("november") || sLowerMonth.Equals("nov")) {
                iMonth = 10;
            } else if (sLowerMonth.Equals("december") || sLowerMonth.Equals("dec")) {
                iMonth = 11;
            }

            return iMonth;
        }

        /* Convert a number to standard month strings */
        public static String getShortMonthString(int iMonth) {
            // Same numbering and null result as getMonthString, but returns the three-letter forms
            // that parseMonthString also accepts.
            String sMonth = null;

            switch (iMonth) {
                case 0: // January 
                    sMonth = "Jan";
                    break;
                case 1: // February
                    sMonth = "Feb";
                    break;
                case 2: // March
                    sMonth = "Mar";
                    break;
                case 3: // April 
                    sMonth = "Apr";
                    break;
                case 4: // May
                    sMonth = "May";
                    break;
                case 5: // June
                    sMonth = "Jun";
                    break;
                case 6: // July 
                    sMonth = "Jul";
                    break;
                case 7: // August
                    sMonth = "Aug";
                    break;
                case 8: // September
                    sMonth = "Sep";
                    break;
                case 9: // October 
                    sMonth = "Oct";
                    break;
                case 10: // November
                    sMonth = "Nov";
                    break;
                case 11: // December
                    sMonth = "Dec";
                    break;
            }

            return sMonth;
        }

        /* Get a date string in the form YYYY/M/D */
        public static String getDateString(DateTime date) {
            return getDateString(date, '/');
        }

        /* Get a date string in the form YYYY/M/D */
        public static String getDateString(DateTime date, char cSeparator)
        {
            // In a custom format '/' is the current culture's date separator rather than a
            // literal, so the default overload prints that culture's separator; a character such
            // as '-' prints as given. M and d are unpadded, so month 3 and day 5 print as 3 and 5.
            String sFormat = "{0:yyyy" + cSeparator + "M" + cSeparator + "d}";
            String sDate = String.Format(sFormat, date);
            return sDate;
        }

        /* Get a date string in the form YYYY/MM/DD */
        public static String getPaddedDatestring(DateTime date) {
            return getPaddedDateString(date, '/');
        }

        /* Get a date string in the form YYYY/MM/DD */
        public static String getPaddedDateString(DateTime date, char cSeparator)
        {
            // MM and dd pad to two digits, so month 3 and day 5 print as 03 and 05.
            String sFormat = "{0:yyyy" + cSeparator + "MM" + cSeparator + "dd}";
            String sDate = String.Format(sFormat, date);
            return sDate;
        }

        public static String getTimeString(DateTime date) {
          return getTimeString(date, ':');
        }

        public static String getTimeString(DateTime date, char cSeparator) {
            // H, m and s are unpadded 24-hour parts, so 9 hours 5 minutes 7 seconds prints as
            // 9:5:7; ':' in a custom format is the culture's time separator.
            String sFormat = "{0:H" + cSeparator + "m" + cSeparator + "s}";
            return String.Format(sFormat, date);
        }

        public static String getPaddedTimestring(DateTime date) {
            return getPaddedTimeString(date, ':');
        }

        public static String getPaddedTimeString(DateTime date, char cSeparator) {
            // HH, mm and ss pad each part, giving 09:05:07 for the same time.
            String sFormat = "{0:HH" + cSeparator + "mm" + cSeparator + "ss}";
            return String.Format(sFormat, date);
        }

        /* Get a date time string in the form YYYY/M/D H:M:S.FFF */
        public static String getFullDateTimeString(DateTime date) {
            // fff always prints three millisecond digits while the other parts stay unpadded.
            return String.Format("{0:yyyy/M/d H:m:s.fff}", date);
        }

        /* Get a date time string in the form M/D/YY HH:MM:SS */
        public static String getDisplayDateTimeString(DateTime date) {
            // yy keeps only the last two year digits; the time is padded 24-hour.
            return String.Format("{0:M/d/yy HH:mm:ss}", date);
        }

        /* Get a date string in the form M/D/YY */
        public static String getDisplayDatestring(DateTime date) {
            return String.Format("{0:M/d/yy}", date);
        }

        /* Parse date string */
        public static DateTime parseDateString(String sDate) {
            // DateTime.Parse reads with the current culture, throwing FormatException on
            // unrecognized text and ArgumentNullException on null.
            return DateTime.Parse(sDate);
        }

        /* Parse date time string */
        public static DateTime parseDateTimeString(String sDateTime) {
            return DateTime.Parse(sDateTime);
        }

        /* Parse a Java TimeStamp representation */
        public static DateTime JavaTimeStampToDateTime(long JavaTimeStamp)
        {
            // The epoch has Kind Unspecified, which ToLocalTime treats as UTC, so the result is
            // the local time of that instant.
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Dividing as a double keeps fractions, so 1500 becomes 1.5 seconds after the epoch.
            dtDateTime = dtDateTime.AddSeconds((double)JavaTimeStamp / 1000).ToLocalTime();
            return dtDateTime;
        }

        /* Get a Java timestamp representation of a DateTime */
        public static long DateTimeToJavaTimeStamp(DateTime dateTime)
        {
            // The epoch is moved to local time before subtracting ticks, so the input's ticks are
            // read as local wall-clock time whatever its Kind.
            DateTime converted = new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime();
            long javaTimeStamp = (dateTime.Ticks - converted.Ticks);
            // A millisecond is 10,000 ticks, so 15,000,000 ticks after the local epoch give 1500;
            // integer division drops any part of a millisecond.
            return javaTimeStamp / TimeSpan.TicksPerMillisecond;
        }
    }
}
