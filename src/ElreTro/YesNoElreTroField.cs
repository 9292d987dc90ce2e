/*
 * Yes/no field that stores a default value and, through setYesNoText, the two labels to show; both
 * labels stay null until that setter is called.
 */
using Windows.UI.Xaml.Controls;

namespace ElreTro
{
    public class YesNoElreTroField : ElreTroField 
    {
        protected string YesText;
        protected string NoText;

        public YesNoElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue)
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
            setDefaultValue(sDefaultValue);
        }

        public void setYesNoText(string yes, string no)
        {
            this.YesText = yes;
            this.NoText = no;
        }
    }
}
