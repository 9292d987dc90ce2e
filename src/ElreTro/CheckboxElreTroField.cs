/*
 * Holds a checkbox field's settings (green/red group or plain box, a check label, and yes/no
 * texts), applying its default value and a two-row span when it is built.
 */
namespace ElreTro
{
	public class CheckboxElreTroField : ElreTroField
	{
		protected bool m_isGreenRed;
		protected string m_CheckLabel;
		protected string YesText, NoText;
		
        /**
         * CheckboxElreTroField constructor
         * 
         * @param   iTemplateId 
         * @param   iId
         * @param   sPrompt
         * @param   isRequired  
         * @param   bGreenRed  green/red group
         * @param   sDefaultValue
         */
        public CheckboxElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, bool bGreenRed, string sDefaultValue) : base(iTemplateId, iId, sPrompt, isRequired)
        {
            m_isGreenRed = bGreenRed;
            setDefaultValue(sDefaultValue);
            RowSpan = 2;
        }
		public void setChecklabel(string Lable)
		{
			this.m_CheckLabel = Lable;
		}
        public bool IsPlainBox()
        {
            // True exactly when the field was not built as a green/red group, since nothing in
            // this class changes m_isGreenRed after the constructor.
            return (!m_isGreenRed);
        }
		public void setYesNoText(string yes, string no)
		{
			YesText = yes;
			NoText = no;
		}
	}
}
