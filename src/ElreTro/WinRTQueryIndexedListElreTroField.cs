/*
 * Gives the indexed query list field a WinRT face that does nothing: each override here is empty
 * or returns null or zero. The field therefore shows no control and builds, whittles and tracks no
 * list of its own.
 */
using System;
using System.Collections.Generic;

using Windows.UI.Xaml;
using Windows.UI.Xaml.Navigation;


namespace ElreTro
{
	public class WinRTQueryIndexedListElreTroField : QueryIndexedListElreTroField, WinRTElreTroField
	{
		public WinRTQueryIndexedListElreTroField(long iTemplateId, long iId, string sPrompt)
			: base(iTemplateId, iId, sPrompt)
		{
		}
		
        public override void reloadForm(string sUrl, string sPreserve, string sDisplayGroupKey)
        {
        }

        public void detachFromVisualParent()
        {
        }

        /// <summary>
        /// Returns null, so no view is ever built or cached for this field.
        /// </summary>
        public FrameworkElement getView(bool bFillColumn)
        {
        	return null;
        }

        public void restoreState(Bundle savedInstanceState)
		{
		}

		public void saveState(Bundle outState)
		{
		}

		public override void addToWhittleValueList(string sValue)
		{
		}

		/// <summary>
		/// Always 0, because setCurrentIndexValue stores nothing.
		/// </summary>
		public override int getCurrentIndexValue()
		{
			return 0;
		}

	    public override List<Object> getWhittledValueList()
    	{
			return null;
    	}

		public override List<string> populateList()
		{
			return null;
		}

		public override void setCurrentIndexValue(int iIndex)
		{
		}

		public override void showAdditionalInfo()
		{
		}
 	}
}
