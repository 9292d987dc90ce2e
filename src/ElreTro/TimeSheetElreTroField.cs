/*
 * Keeps a time sheet field's category list and time values as the caller supplies them. The
 * constructor and setters replace these references with no copy and no check.
 */
using System.Collections.Generic;

using System.Windows;



namespace ElreTro
{
    public class TimeSheetElreTroField : ElreTroField
    {
        protected string[] m_saTimeValues;
        /// <summary>
        /// The constructor replaces this starting empty list with its argument, which may be null.
        /// </summary>
        protected List<object> m_categoryList = new List<object>();

        public TimeSheetElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, List<object> categoryList, string[] saTimeValues)
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
            m_categoryList = categoryList;
            m_saTimeValues = saTimeValues;
        }

        public void setTimeValues(string[] saTimeValues)
        {
            m_saTimeValues = saTimeValues;
        }

        public void setCategoryList(List<object> categoryList)
        {
            m_categoryList = categoryList;
        }

    }
}
