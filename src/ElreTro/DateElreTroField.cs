/*
 * Field subclass that forwards template id, id, prompt and required flag to ElreTroField.
 */
using System;

namespace ElreTro
{
	public class DateElreTroField : ElreTroField
	{
		public DateElreTroField(long iTemplateId, long iId, String sPrompt, bool isRequired) 
            :base(iTemplateId, iId, sPrompt, isRequired)
        {
		}

        public void setValueToCurrentDate()
        {
        }
    }
}
