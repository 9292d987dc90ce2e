/*
 * Text field that keeps a default value and a maximum length through its setters; the length is
 * only stored for callers to read and is not checked here.
 */
namespace ElreTro
{
    public class TextElreTroField : ElreTroField
    {
        protected int m_iMaxLength;

        public TextElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue, int iMaxLength)
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
            setDefaultValue(sDefaultValue);
            setMaxLength(iMaxLength);
        }

        public int getMaxLength()
        {
            return m_iMaxLength;
        }

        public void setMaxLength(int maxLength)
        {
            m_iMaxLength = maxLength;
        }
    }
}
