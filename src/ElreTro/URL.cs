using System;
using System.Net;

namespace ElreTro {
	/**
	 * A class used to build valid URLs
	 */
	public class URL {
		
		/**
		 * The String being composed
		 */
        private String String = "";
		
		/**
		 * Create the URL object
		 */
		public URL(String Initial) {
			String = Initial;
		}
		
		/**
		 * Add a parameter to a Url String
		 */
		public void AddParameter(String Name, String Value) {
			if (String.IndexOf('?') >= 0 ) {
				String += '&';
			}
			else {
				String += '?';
			}
			String += Name;
			String += '=';
            // Only the value is URL-encoded; the name is appended as given.
            String += WebUtility.UrlEncode(Value);
		}
		
		/**
		 * Add a parameter & value to a Url String
		 */
		public void AddParameterString(String NameAndValue) {
			if (String.IndexOf('?') >= 0 ) {
				String += '&';
			}
			else {
				String += '?';
			}
			String += NameAndValue;
		}
		
		/**
		 * convert to String
		 */
		public override String ToString() {
			return String;
		}
	}
}
