using System;
using System.Collections.Generic;

namespace ElreTro
{
	public class BarCodeElreTroField : ElreTroField
	{
		private bool m_isMultiCode;
		private string m_sLastCode;
		private List<string> m_codeList = new List<string>();

		/**
		 * BarCodeElreTroField constructor.
		 */
		public BarCodeElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, bool isMultiCode) : base(iTemplateId, iId, sPrompt, isRequired)
		{
			m_isMultiCode = isMultiCode;
		}

		public void setMultiCode(bool bMultiCode)
		{
			m_isMultiCode = bMultiCode;
		}

		/**
		 * This method will be called when a barcode has been successfully read by the system.
		 */
		public void receiveBarCode(string sBarCode)
		{
			m_sLastCode = sBarCode;
			// Single-code mode keeps only the latest scan; multi-code appends to the list.
			if (m_isMultiCode == false)
			{
				m_codeList.Clear();
			}
			m_codeList.Add(sBarCode);
			FieldChanged();
		}

		public bool verifyBarCode(string sBarCode)
		{
			// "0" is rejected as well as null and empty.
			return (!String.IsNullOrEmpty(sBarCode) && sBarCode.Equals("0") == false);
		}

        /**
         * Returns last read code.
         * 
         * @return  last read code
         */
        public string getLastCode()
        {
		    return !String.IsNullOrEmpty(m_sLastCode) ? m_sLastCode : "";
        }
        public int getCodeCount()
        {
            return m_codeList == null ? 0 : m_codeList.Count;
        }

        public override string getValueDisplay()
        {
            string value = "";
            if (m_codeList != null && m_codeList.Count > 0)
            {
                for (int i = 0; i < m_codeList.Count; i++)
                {
                    // Codes are joined with ';', the same separator setValue splits on, so the two
                    // round-trip; for example ["A","B"] gives "A;B".
                    value += m_codeList[i];
                    if (i < m_codeList.Count - 1)
                    {
                        value += ";";
                    }
                }
            }

            return value;
        }

        /**
         * Sets the bar code field to its default value.
         */
        public override void setValueToDefault()
        {
            base.setValueToDefault();
		    // The last code is cleared, but the code list is left as it is here.
		    m_sLastCode = null;
        }

        /**
         * Sets the bar code field to the specified value.
         * 
         * @param  sValue  new value
         */
        public override void setValue(string sValue, bool bValueFromUI)
        {
            // Replaces all codes; null or empty leaves the list empty. The last code and
            // FieldChanged are not touched.
            m_codeList.Clear();
            
            if (!String.IsNullOrEmpty(sValue))
            {
                string[] barcodes = sValue.Split(';');

                for(int i = 0; i < barcodes.Length; i++)
                {
                    m_codeList.Add(barcodes[i]);
                }
            }
        }

		/**
		 * Returns true if the field will accept multiple codes.
		 * 
		 * @return  true if multi-barcode is supported
		 */
		public bool isMultiCode()
		{
			return m_isMultiCode;
		}

		/**
		 * Called when a read returns with no problems.
		 * 
		 * @param sBarCode  code that was successfully read
		 */
		public virtual void reportSuccessfulRead(string sBarCode)
		{
			// Overridden by subclasses
		}
	}
}
