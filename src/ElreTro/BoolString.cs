using System;

namespace ElreTro {
	/**
	 * Class to make the XmlReader easier/cleaner.  It takes advantages of Csharp Casting and operator overloading to
	 * put this functionality in its own class.
	 */
	public class BoolString {
		
		/**
		 * The string value
		 */
		private String m_Value;
		
		/**
		 * Constructor, only gets a value assigned through implicit/explicit casting
		 */
		private BoolString(String Value) {
			m_Value = Value;
		}
		
		/// <summary>
		/// A null wrapper or value reads as false. Any text other than TRUE, ON, YES or 1, compared
		/// after trimming and ignoring case, is also false.
		/// </summary>
		public static implicit operator Boolean(BoolString TheBoolString) {
			if (TheBoolString == null || TheBoolString.m_Value == null) {
				return false;
			}
			String Value = TheBoolString.m_Value.Trim().ToUpper();
			return Value.Equals("TRUE") || Value.Equals("ON") || Value.Equals("YES") || Value.Equals("1");
		}

        /**
		 * Used to convert Strings to this type
		 */
	    public static implicit operator BoolString(string TheString) {
			if (TheString == null) {
				return null;
			}
			return new BoolString(TheString);
		}
	}
}
