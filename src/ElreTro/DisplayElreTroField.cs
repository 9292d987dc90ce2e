/*
 * Field that shows one of several keyed values and can describe a query action. The constructor
 * stores the default text, and initialize reads the display type and query settings from
 * attributes. enterField and UpdateField use the selectOnValue attribute to ask the form for a
 * key, then switch to that key's value through selectKeyedValue. addKeyedValue fills the table,
 * and the first key added becomes both the default and the current key. reset clears the current
 * key, so the next selection always applies.
 */
using System;
using System.Collections.Generic;

namespace ElreTro
{
	public class DisplayElreTroField : ElreTroField
	{
        /// <summary>
        /// Maps each key to its value text; the same instance is shared through getValueTable and
        /// setValueTable.
        /// </summary>
        protected Dictionary<String, String> m_valueTable = new Dictionary<String, String>();
        protected String                     m_sDefaultValueKey;
        protected String                     m_sCurrentValueKey;
        protected Boolean                    m_isQueryMode;
        protected String                     m_sQueryUrl;
        protected String                     m_sKeyQueryParam;
        protected String                     m_sQueryCommand;
        protected String                     m_sDisplayType;
        protected String                     m_DisplayValue;

        public bool IsQueryMode()
        {
            return m_isQueryMode;
        }
        
        /// <summary>
        /// The field is never required. A non-empty default is kept as the display value, which
        /// setValueToDefault prefers over the base default.
        /// </summary>
        public DisplayElreTroField(long iTemplateId, long iId, String sPrompt, String sDefaultValue) 
            :base (iTemplateId, iId, sPrompt, false)
        {
            setDefaultValue(sDefaultValue);
            if (!string.IsNullOrEmpty(sDefaultValue))
            {
                m_DisplayValue = sDefaultValue;
            }
        }
        
        public override void initialize()
        {
            base.initialize();
            
            m_sDisplayType = getAttribute("displayType");
            if (string.IsNullOrEmpty(m_sDisplayType))
            {
                m_sDisplayType = "text";
            }
            
            // A non-empty queryUrl turns on query mode; queryCommand and keyQueryParameter are
            // only read in that case.
            String sQueryUrl = getAttribute("queryUrl");
            if (!string.IsNullOrEmpty(sQueryUrl))
            {
                m_isQueryMode = true;
                m_sQueryUrl = sQueryUrl;
                m_sQueryCommand = getAttribute("queryCommand");
                
                String sKeyQueryParam = getAttribute("keyQueryParameter");
                if (!string.IsNullOrEmpty(sKeyQueryParam))
                {
                    m_sKeyQueryParam = sKeyQueryParam;
                }
            }
        }

        /// <summary>
        /// Returns null only when a key query parameter is configured but no current key is
        /// selected; otherwise it returns a URL built from m_sQueryUrl.
        /// </summary>
        public String GetQueryActionUrl()
        {
            if (StringUtils.isEmpty(m_sKeyQueryParam) || !StringUtils.isEmpty(m_sCurrentValueKey))
            {               
                String sActionUrl = m_sQueryUrl; 
                if (!StringUtils.isEmpty(m_sKeyQueryParam))
                {
                    sActionUrl += StringUtils.addURLParameter(sActionUrl, m_sKeyQueryParam, m_sCurrentValueKey);
                }
                return sActionUrl;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when no query command is configured; otherwise it
        /// returns one action {"performQuery", command, null}.
        /// </summary>
        public override List<String[]> getAdditionalActions(Boolean bReturnAllActions)
        {
            List<String[]> actions = null;
            if (!string.IsNullOrEmpty(m_sQueryCommand))
            {
                String[] action = { "performQuery", m_sQueryCommand, null };
                actions = new List<String[]>();
                actions.Add(action);
            }
            return actions;
        }

        /// <summary>
        /// A null key means the current key, and a repeated key overwrites its value. Example:
        /// adding "A" then "B" leaves both the default and the current key at "A".
        /// </summary>
        public virtual void addKeyedValue(String sKey, String sValue)
        {
            if (sKey == null)
            {
                sKey = m_sCurrentValueKey;
            }
            if (m_valueTable.Count == 0)
            {
                m_sDefaultValueKey = sKey;
                m_sCurrentValueKey = sKey;
            }
            if (m_valueTable.ContainsKey(sKey))
            {
                m_valueTable[sKey] = sValue;
            }
            else
            {
                m_valueTable.Add(sKey, sValue);
            }
        }

        public override void setValueToDefault()
        {
            if (!string.IsNullOrEmpty(m_DisplayValue))
            {
                setValue(m_DisplayValue, false);
            }
            else
            {
                base.setValueToDefault();
            }
        }

        /// <summary>
        /// Acts only when the key differs from the current one or none is set, so selecting the
        /// same key twice does not call setValue again. An unknown key still becomes current, but
        /// the field falls back to its default.
        /// </summary>
        public void selectKeyedValue(String sKey)
        {
            if (string.IsNullOrEmpty(m_sCurrentValueKey) || !sKey.Equals(m_sCurrentValueKey))
            {
                m_sCurrentValueKey = sKey;
                if (m_valueTable.ContainsKey(sKey))
                {
                    String sValue = m_valueTable[sKey];
                    setValue(sValue, false);
                }
                else
                {
                    setValueToDefault();
                }
            }
        }

        /// <summary>
        /// selectOnValue names a value the form is asked for; an empty answer leaves the selection
        /// unchanged.
        /// </summary>
        public override void enterField()
        {
            String sSelectOnValue = getAttribute("selectOnValue");
            if (!string.IsNullOrEmpty(sSelectOnValue))
            {
                String sCorrelatedValue = m_form.queryValue(sSelectOnValue);
                if (!string.IsNullOrEmpty(sCorrelatedValue))
                {
                    selectKeyedValue(sCorrelatedValue);
                }
            }
        }

        /// <summary>
        /// Runs the base update first, then repeats the selectOnValue lookup from enterField, so a
        /// change elsewhere on the form reselects the keyed value.
        /// </summary>
        public override void UpdateField(ElreTroField AfterField, ElreTroField FromField)
        {
            base.UpdateField(AfterField, FromField);
            
            String sSelectOnValue = getAttribute("selectOnValue");
            if (!string.IsNullOrEmpty(sSelectOnValue))
            {
                String sCorrelatedValue = m_form.queryValue(sSelectOnValue);
                if (!string.IsNullOrEmpty(sCorrelatedValue))
                {
                    selectKeyedValue(sCorrelatedValue);
                }
            }        
        }

        public override void reset()
        {
            // Clearing the key first makes the next selectKeyedValue call apply, even for the key
            // that was current before.
            m_sCurrentValueKey = null;
            base.reset();
        }

        /// <summary>
        /// Always empty, so getNewItemDisplay's unmasked join skips this field.
        /// </summary>
        public override String getValueDisplay()
        {
            return "";
        }

        public Dictionary<String, String> getValueTable()
        {
            return m_valueTable;
        }
        
        /// <summary>
        /// Replaces the table without touching the default or current key.
        /// </summary>
        public void setValueTable(Dictionary<String, String> valueTable)
        {
            m_valueTable = valueTable;
        }

    }
}
