/*
 * Classifies virtual keys for numeric entry and holds notes history records. IsNumericOrFlow
 * returns true for main-row and number-pad digits, Tab, Enter and Backspace, returns
 * bAcceptDecimalPoint for the decimal keys, and returns false for every other key, setting
 * bIsDigit only for the two digit ranges. NotesHistorySet pairs a key with a list of
 * NotesHistoryItem entries, and each entry formats itself as a date and time line followed by
 * optional user and text lines.
 */
using System;
using System.Collections.Generic;

namespace ElreTro
{
    class KeyHelper
    {
        /// <summary>
        /// Each branch sets the result explicitly, and bIsDigit starts false so that every path
        /// leaves it assigned.
        /// </summary>
        public static bool IsNumericOrFlow(Windows.System.VirtualKey Key, out bool bIsDigit, bool bAcceptDecimalPoint)
        {
            bool bSuppress = true;
            bIsDigit = false;
            if (Key >= Windows.System.VirtualKey.Number0 && Key <= Windows.System.VirtualKey.Number9)
            {
                bSuppress = true;
                bIsDigit = true;
            }
            else if (Key == Windows.System.VirtualKey.Tab)
            {
                bSuppress = true;
            }
            else if (Key == Windows.System.VirtualKey.Enter)
            {
                bSuppress = true;
            }
            else if (Key >= Windows.System.VirtualKey.NumberPad0 && Key <= Windows.System.VirtualKey.NumberPad9)
            {
                bSuppress = true;
                bIsDigit = true;
            }
            else if (Key == Windows.System.VirtualKey.Decimal || (int)Key == 190)
            {
                bSuppress = bAcceptDecimalPoint;
            }
            else if (Key == Windows.System.VirtualKey.Back)
            {
                bSuppress = true;
            }
            else
            {
                bSuppress = false;
            }
            return bSuppress;
        }
    }

    public class NotesHistorySet
    {
        public List<NotesHistoryItem> m_HistoryItems;
        public string m_Key = "";

        public NotesHistorySet()
        {

        }
        public NotesHistorySet(string Key, List<NotesHistoryItem> HistoryItems)
        {
            m_Key = Key;
            m_HistoryItems = HistoryItems;
        }
    }

    public class NotesHistoryItem
    {
        public NotesHistoryItem(string user, long timeStamp, string text)
        {
            User = user;
            Timestamp = timeStamp;
            Text = text;
        }
        public string User;
        public long Timestamp;
        public string Text;

        /// <summary>
        /// Builds a block of date and time, newline, user, newline, text, newline, then one more
        /// newline. An empty user or text line is skipped, so an entry with neither gives the date
        /// and time followed by two newlines. The timestamp is converted by
        /// DateUtils.JavaTimeStampToDateTime and formatted with the current culture's short date
        /// and short time patterns.
        /// </summary>
        public override string ToString()
        {
            DateTime DateTimeVal = DateUtils.JavaTimeStampToDateTime(Timestamp);
            string sReturnVal = DateTimeVal.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern) + " " + DateTimeVal.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortTimePattern);
            sReturnVal = sReturnVal + "\n";
            if (!string.IsNullOrEmpty(User))
            {
                sReturnVal = sReturnVal + User + "\n";
            }
            if (!string.IsNullOrEmpty(Text))
            {
                sReturnVal = sReturnVal + Text + "\n";
            }
            sReturnVal = sReturnVal + "\n";
            return sReturnVal;
        }
    }
}
