/*
 * Field subclass that forwards template id, id, prompt and required flag unchanged.
 */
using System;

namespace ElreTro
{
	public class EmailElreTroField : ElreTroField
	{
		public EmailElreTroField(long iTemplateId, long iId, String sPrompt, bool isRequired) 
            :base(iTemplateId, iId, sPrompt, isRequired)
        {
		}
	}
}
