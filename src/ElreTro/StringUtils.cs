using System;
using System.Text;
using System.Linq;
using System.Net;

namespace ElreTro {
	public class StringUtils {

		/**
		 * Replace method
		 */
		public static String strReplace(String sSource, String sOld, String sNew) {
			// Throws if the source is null; an empty old string also throws.
			return sSource.Replace(sOld, sNew);
		}
		
		

		/**
		 * Tells if the Supplied string is empty or not
		 */
		public static Boolean isEmpty(String sString) {
			return String.IsNullOrEmpty(sString);
		}

		/**
		 * Tells if the Supplied strings are equal or not... this implementation takes nulls into account
		 */
		public static Boolean areEqual(String sString1, String sString2) 
		{
			// Two nulls count as equal; a null and any string, even an empty one, do not.
			return 
				(sString1 == null && sString2 == null)
				||
				(sString1 != null && sString2 != null && sString1.Equals(sString2));
		}
		
		/**
		 * Removes invalid XML characters from the supplied string and returns
		 * the new string.
		 */
        public static String XMLRemoveTroublesomeCharacters(String inString)
        {
            if (inString == null) return null;

            StringBuilder outString = new StringBuilder();
            char ch;

            for (int i = 0; i < inString.Length; i++)
            {
                ch = inString[i];
                // Keeps tab, newline, carriage return and characters from 0x20 up to 0xFFFD
                // (surrogate pairs included); every other character is dropped.
                if ((ch >= 0x0020 && ch <= 0xFFFD) || ch == '\t' || ch == '\n' || ch == '\r')
                    outString.Append(ch);
            }

            return outString.ToString();
        } // end XMLRemoveTroublesomeCharacters
		
		/**
		 * Removes any trailing colons
		 * If no trailing colons, returns the passed string with no change.
		 */
		public static String removeTrailingColon(String Value) {
			if (Value == null) {
				return null;
			}
            // Trailing spaces are removed too, so "Name : " becomes "Name".
            char[] trimChars = { ':', ' ' };
            return Value.TrimEnd(trimChars);

		}

		/**
		 * Removes any trailing question marks
		 * If no trailing question marls, returns the passed string with no change.
		 */
		public static String removeTrailingQ(String Value) {
			if (Value == null) {
				return null;
			}
            // Trailing spaces are removed too, so "Ready? " becomes "Ready".
            char[] trimChars = { '?', ' ' };
            return Value.TrimEnd(trimChars);
		}
		
		/**
		 * This method is used to remove EOLs from the Controll.  Android truncates the string if
		 * newlines are in an editable control.  This effectively removes the ability to have
		 * multiline value in a text area.  To get around this, we are replacing all of the newlines
		 * and carriage returns with a dash.
		 */
		public static String FilterEOLs(String Value) {
			// Each of CR and LF becomes its own dash, so "a\r\nb" becomes "a--b". A null value
			// throws.
			String Intermediate = Value.Replace('\n','-');
			return Intermediate.Replace('\r','-');
		}
		
		/**
		 * Tests for valid emailaddress
		 */
		public static Boolean isValidEmailAddress(String sEmail) {
			int iPos = sEmail.IndexOf('@');
			if ( iPos > 0 ) {
				int iPos2 = sEmail.IndexOf('.', iPos + 1);
				if ( ( iPos2 > iPos + 1 ) && ( iPos2 < sEmail.Length - 1 )) {
					return true;
				}
			}
			return false;
		}
		
		/**
		 * Gets a substring of one string out of another
		 */
		public static String getSubstring(String sSource, String[] saBeforeMarkers, String sEndMarker) {
			return getSubstring(sSource, 0, -1, saBeforeMarkers, sEndMarker);
		}
		
		
		/**
		 * Gets a substring of one string out of another
		 */
		public static String getSubstring(String sSource, int iStartPos, int iEndPos, String[]
			saBeforeMarkers, String sEndMarker) {
			
			String sToReturn = null;
			
			int iBeginPos = iStartPos;			
			Boolean bFound = true;
			
			// The markers are found in order, each searched from just past the end of the one
			// before, e.g. markers ["<a>","<b>"] in "x<a>y<b>Z|" leave the start at "Z".
			if (saBeforeMarkers != null && saBeforeMarkers.Length > 0) {
				for (int i = 0; i < saBeforeMarkers.Length; i++) {
					iBeginPos = sSource.IndexOf(saBeforeMarkers[i], iBeginPos); 
					if (iBeginPos < 0) {
						bFound = false;
						break;
					}
					iBeginPos = iBeginPos + saBeforeMarkers[i].Length;
				}
			}			
			
			if (bFound) {
				// When an end position is given and the markers already pass it, the result is
				// null.
				if (iEndPos >= 0 && iBeginPos >= iEndPos) {
					// we are beyond the marker
				}
				else {
					// The end marker is searched from one character past the start, so a match at
					// the start position itself is skipped.
					int iEndingPos = sSource.IndexOf(sEndMarker, iBeginPos + 1);
					if (iEndingPos >= 0) {
						// The markers are not part of the result, e.g. "<b>" and "|" on "x<b>42|"
						// give "42". Any marker that is not found gives null.
						sToReturn = sSource.Substring(iBeginPos, iEndingPos - iBeginPos);
					}
				}
			}
						
			return sToReturn;
		}

		/**
		 * Searches for a substring starting at begin/end markers, return start point of string
		 */
		public static int getPosition(String sSource, String[] saBeforeMarkers, String sSearch) {
			return getPosition(sSource, 0, saBeforeMarkers, sSearch);
		}
	
		/**
		 * Searches for a substring starting at begin/end markers, return start point of string
		 */
		public static int getPosition(String sSource, int iStartPos, String[] saBeforeMarkers, String sSearch) {
			
			int iBeginPos = iStartPos;			
			Boolean bFound = true;
			
			// A null or empty marker list leaves the search starting at the start position.
			if (saBeforeMarkers != null && saBeforeMarkers.Length > 0) {
				for (int i = 0; i < saBeforeMarkers.Length; i++) {
					iBeginPos = sSource.IndexOf(saBeforeMarkers[i], iBeginPos);
					if (iBeginPos < 0) {
						bFound = false;
						break;
					}
					iBeginPos = iBeginPos + saBeforeMarkers[i].Length;
				}
			}
			
			if (bFound) {
				// Returns an absolute index into the source, or -1 if the search text is missing
				// after the markers.
				return sSource.IndexOf(sSearch, iBeginPos);
			}
			
			return -1;
		}
		
		/**
		 * Searches for a substring starting at begin/end markers, return start point of string
		 */
		public static int getPosition(String sSource, String sBeforeMarker, String sSearch) {
			return getPosition(sSource, 0, sBeforeMarker, sSearch);
		}
		
		public static int getPosition(String sSource, int iStartPos, String sBeforeMarker, String sSearch) {
			String[] saBeforeMarkers = null;
			// An empty marker is treated as no marker, so the search runs from the start position.
			if (!String.IsNullOrEmpty(sBeforeMarker)) {
				saBeforeMarkers = new String[1];
				saBeforeMarkers[0] = sBeforeMarker;
			}
			return getPosition(sSource, iStartPos, saBeforeMarkers, sSearch);
		}

		/**
		 * Gets a substring of one string out of another
		 */
		public static String getSubstring(String sSource, String sBeforeMarker, String sEndMarker) {
			String[] saBeforeMarkers = null;
			if (!String.IsNullOrEmpty(sBeforeMarker)) {
				saBeforeMarkers = new String[1];
				saBeforeMarkers[0] = sBeforeMarker;
			}

			return getSubstring(sSource, saBeforeMarkers, sEndMarker);
		}

        public static String[] split(String sSource, Char cDelimiter)
        {

            // Keeps empty entries, e.g. "a||b" gives three parts.
            return sSource.Split(cDelimiter);
        }

		/**
		 * Gets a substring of one string out of another
		 */
		public static String getSubstring(String sSource, int iStartPos, int iEndPos, String sBeforeMarker, String sEndMarker) {
			String[] saBeforeMarkers = null;
			if (!String.IsNullOrEmpty(sBeforeMarker)) {
				saBeforeMarkers = new String[1];
				saBeforeMarkers[0] = sBeforeMarker;
			}
			
			return getSubstring(sSource, iStartPos, iEndPos, saBeforeMarkers, sEndMarker);
		}

        /**
		 * Will properly add a parameter to the URL depending on if the last parameter
		 * was supplied or not... also makes it so you do not have to add the ? or & to the URL automatically
		 */
		public static String addURLParameter(String sUrl, String sParameter, String sValue) {

			// Only the separator and the encoded pair are returned, not the full URL, e.g.
			// "p.htm?a=1" with b and "x y" gives "&b=x+y".
			String sTempUrl = "";
			
			if (sUrl.IndexOf('?') >= 0) {
				sTempUrl += '&';
			}
			else {
				sTempUrl += '?';
			}
			
			sTempUrl += sParameter;
			sTempUrl += '=';
            sTempUrl += WebUtility.UrlEncode(sValue);
			
			return sTempUrl;
		}
	}
}
