/*
 * Keeps a numeric field's maximum length, its precision and whether negative values are allowed.
 * The constructor sets all three through the setters, and the getters return them as stored.
 * Nothing in this class checks a value against them.
 */
namespace ElreTro
{
    public class NumericElreTroField : ElreTroField
    {
        /// <summary>
        /// The constructor replaces this starting -1 with its iMaxLength argument.
        /// </summary>
        protected int m_iMaxLength = -1;
        protected int m_iPrecision;
        protected bool m_allowNegativeValues;

        public NumericElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, string sDefaultValue, int iMaxLength, int iPrecision, bool allowNegatives)
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
            setDefaultValue(sDefaultValue);
            setMaxLength(iMaxLength);
            setPrecision(iPrecision);
            setAllowNegativeValues(allowNegatives);

        }

        public int getMaxLength()
        {
            return m_iMaxLength;
        }

        public void setMaxLength(int maxLength)
        {
            m_iMaxLength = maxLength;
        }

        public int getPrecision()
        {
            return m_iPrecision;
        }

        public void setPrecision(int precision)
        {
            m_iPrecision = precision;
        }

        public bool allowNegativeValues()
        {
            return m_allowNegativeValues;
        }

        public void setAllowNegativeValues(bool allowNegativeValues)
        {
            m_allowNegativeValues = allowNegativeValues;
        }

    }
}
