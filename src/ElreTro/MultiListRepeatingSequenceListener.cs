/*
 * Runs when a repeating sequence saves. It builds one display item from the saved values and
 * appends it to the owning multi-list field's choices. It then writes that list back into the
 * current choice set and adds the item to the field's ';'-separated value.
 */
namespace ElreTro
{
    public class MultiListRepeatingSequenceListener : RepeatingSequenceListener
    {
        MultiListElreTroField m_multiListField;

        public MultiListRepeatingSequenceListener(MultiListElreTroField multiListField)
        {
            m_multiListField = multiListField;
        }

        public void valuesSaved(RepeatingSequence repeatingSequence, string sSavedValues)
        {
            

            string sNewItem = null;

            string emailFormat = m_multiListField.getAttribute("emailFormat");
            // With emailFormat true, ignoring case and surrounding spaces, the first two fields of
            // group 0 are read as name and address; an empty address gives no item.
            if (emailFormat != null && emailFormat.Trim().ToLower().Equals("true"))
            {
                string sFirstName = repeatingSequence.getGroup(0).getField(0).getValueDisplay();
                string sEmailAddress = repeatingSequence.getGroup(0).getField(1).getValueDisplay();
                if (!string.IsNullOrEmpty(sEmailAddress))
                {
                    if (!string.IsNullOrEmpty(sFirstName))
                    {
                        // For example, name N and address A give "N <A>", and with no name only
                        // the trimmed address is used.
                        sNewItem = sFirstName.Trim() + " <" + sEmailAddress.Trim() + ">";
                    }
                    else
                    {
                        sNewItem = sEmailAddress.Trim();
                    }
                }
            }
            else
            {
                // In the other case the sequence formats the item itself, using the
                // repeatingSequenceValueMask attribute.
                sNewItem = repeatingSequence.getNewItemDisplay(m_multiListField.getAttribute("repeatingSequenceValueMask"));

            }
            if (!string.IsNullOrEmpty(sNewItem))
            {
                // The value is read before the item is added and then extended: "A;B" plus C gives
                // "A;B;C", and an empty value gives just "C".
                string sListValue = m_multiListField.getValueDisplay();
                m_multiListField.addItemToList(null, sNewItem, null, null, null, true);
                m_multiListField.updateChoiceSet();
                
                if (!string.IsNullOrEmpty(sListValue))
                {
                    sListValue += ';';
                }
                sListValue += sNewItem;
                m_multiListField.populateList();
                m_multiListField.setValue(sListValue, false);
            }

        }
    }
}
