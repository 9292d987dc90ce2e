/*
 * Adds a newly saved repeating-sequence item to its list field: a non-empty display built from the
 * field's repeatingSequenceValueMask attribute is appended, written back to the current choice
 * set, and listed again.
 */
using System;

namespace ElreTro
{
	public class ListRepeatingSequenceListener: RepeatingSequenceListener
	{
		private ListElreTroField m_listField;
		
		public ListRepeatingSequenceListener(ListElreTroField listField){
			m_listField = listField;
		}
		
		public void valuesSaved(RepeatingSequence repeatingSequence, string sSavedValues){
			string sNewDisplay = repeatingSequence.getNewItemDisplay(m_listField.getAttribute("repeatingSequenceValueMask"));
			if (!String.IsNullOrEmpty(sNewDisplay)){
				m_listField.addItemToList(null, sNewDisplay, null, null, null, true);
				m_listField.updateChoiceSet();
				m_listField.populateList();
			}
		}
	}

}
