/*
 * Escapes text for XML; ampersand goes first so entities added by later replacements are not
 * escaped twice.
 */
using System;

namespace ElreTro {
	public class XMLUtils {
		
		public static String formatXmlString(String sSource) {
			return sSource.Replace("&", "&amp;").Replace(
				"<", "&lt;").Replace(
				">", "&gt;").Replace(
				"\"", "&quot;").Replace(
				"'", "&apos;").Replace(
				"®", "&reg;").Replace(					
				"\r", "&#xd;").Replace(
				"\n", "&#xa;");					
		}
		
	}
}
