using System;

namespace ElreTro {
	/**
	 * Class to make the XmlReader easier/cleaner.  It takes advantages of Csharp Casting and operator overloading to
	 * put this functionality in its own class.
	 */
	public class LongString {
		
		/**
		 * The string value
		 */
		private String m_Value;
		
		/**
		 * Constructor, only gets a value assigned through implicit/explicit casting
		 */
		private LongString(String Value) {
			m_Value = Value;
		}
		
		/// <summary>
		/// Null gives -1, but text that fails to parse gives 0, because TryParse sets its output to
		/// 0 on failure.
		/// </summary>
		public static implicit operator Int64(LongString TheLongString) {
			if (TheLongString == null || TheLongString.m_Value == null) {
				return -1;
			}
			String Value = TheLongString.m_Value.Trim().ToUpper();
			Int64 l = -1;
			Int64.TryParse(Value, out l);
			return l;
		}
		
		/// <summary>
		/// A null string gives a null wrapper, which then converts to -1.
		/// </summary>
		public static implicit operator LongString(String TheString) {
			if (TheString == null) {
				return null;
			}
			return new LongString(TheString);
		}
	}
}
