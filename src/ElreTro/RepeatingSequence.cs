/*
 * Drives a sub-form of field groups whose entries are stored as items and reported to an owning
 * field. addItem, editItem or deleteItem set the edit mode; save or saveFromDialog then validate
 * every group and the owning field. doSave stores the item through saveItem and calls the owning
 * field's rsItemAdded, rsItemEdited or rsItemDeleted hook. Items live in a table keyed by numeric
 * id, and getInnerXml joins their iteration XML. setGroups must run before any method that reads
 * groups, and setReturnDisplayGroup must run before save.
 */
using System;
using System.Collections.Generic;

namespace ElreTro
{
	public class RepeatingSequence
	{
	    protected   ElreTroForm                     m_form;
        protected   ElreTroField                    m_field;
        /// <summary>
        /// Maps item id to RepeatingSequenceItem; values are cast back to that type when read.
        /// </summary>
        protected   Dictionary<long, object>            m_itemTable = new Dictionary<long, object>();
        protected   List<ElreTroFieldGroup>         m_groups;
        protected   ElreTroFieldGroup               m_returnDisplayGroup;
        /// <summary>
        /// Holds "add", "edit" or "delete"; doSave and saveItem read it.
        /// </summary>
        protected   string                              m_sEditMode;
        /// <summary>
        /// Reference id from editItem, passed to the owning field on edit and delete and used as
        /// the deletion id in saveItem.
        /// </summary>
        protected   string                              m_sReferenceId;
        
        public RepeatingSequence(ElreTroForm form, ElreTroField field)
        {
            m_form = form;
            m_field = field;
        }
        
        /// <summary>
        /// setGroups must have been called first, since m_groups starts null.
        /// </summary>
        public int getNumberOfGroups()
        {
            return m_groups.Count;
        }

        public ElreTroFieldGroup getGroup(int iGroupIndex)
        {
            return m_groups[iGroupIndex];
        }

        /// <summary>
        /// With no mask, joins the non-empty value displays of every field in every group with
        /// single spaces: "John", "" and "Smith" give "John Smith". No space is added after text
        /// that already ends in one.
        /// </summary>
        public string getNewItemDisplay(string sMask)
        {
            string sDisplay = null;
            if (StringUtils.isEmpty(sMask))
            {
                string sNewItemDisplay = "";
                for (int iGroupIndex = 0; iGroupIndex < getNumberOfGroups(); iGroupIndex++)
                {
                    for (int iFieldIndex = 0; iFieldIndex < getGroup(iGroupIndex).size(); iFieldIndex++)
                    {
                        string sFieldDisplay = getGroup(iGroupIndex).getField(iFieldIndex).getValueDisplay();
                        if (!StringUtils.isEmpty(sFieldDisplay))
                        {
                            if (sNewItemDisplay.Length > 0 && sNewItemDisplay[sNewItemDisplay.Length - 1] != ' ')
                            {
                                sNewItemDisplay += ' ';
                            }
                            sNewItemDisplay += sFieldDisplay;
                        }
                    }
                }
                sDisplay = sNewItemDisplay;
            }
            else
            {
                string sNewItemDisplay = "";
                string sPreviousValue = null;
                bool bPaddingOnPrevious = false;
                string sPadding = null;
            
                // Mask syntax: "~~" writes one '~', ~"T_F" writes the display of the field with
                // template id T and field id F, ~"sX" holds separator X, and a '~' before anything
                // else is written as is.
                for (int i = 0; i < sMask.Length; i++)
                {
                    if (sMask[i] == '~')
                    {
                        if (sMask.Length > i + 1 && sMask[i + 1] == '~')
                        {
                            // Escaped tilde
                            sNewItemDisplay += '~';
                            i++;
                        }
                        else if (sMask.Length > i + 1 && sMask[i + 1] == '"')
                        {
                            // Value found, get it
                            string sValueCode = StringUtils.getSubstring(sMask, i, sMask.Length, "\"", "\"");
                            if (!StringUtils.isEmpty(sValueCode))
                            {
                                // Separator X is written only between two non-empty values. It is
                                // armed only if the previous field's value was non-empty, and
                                // written only if the next field's value is non-empty too.
                                // Example: ~"1_2"~"s, "~"1_3" with "Smith" and "John" gives
                                // "Smith, John", while "" and "John" give "John".
                                if (sValueCode[0] == 's')
                                {
                                    // Goes after the field that was before it only if
                                    // there is data from the inner field and from the field before
                                    if (!StringUtils.isEmpty(sPreviousValue))
                                    {
                                        sPadding = sValueCode.Substring(1);
                                        bPaddingOnPrevious = true;
                                    }
                                }
                                else if (sValueCode.IndexOf("_") >= 0)
                                {
                                    // Ids that fail long.Parse throw here and leave the output
                                    // unchanged. A code with neither a leading 's' nor a '_'
                                    // writes nothing but is still stepped over.
                                    try
                                    {
                                        string[] IdValue = StringUtils.split(sValueCode, '_');
                                        long iTemplateId = long.Parse(IdValue[0]);
                                        long iFieldId = long.Parse(IdValue[1]);
            
                                        ElreTroField corrField = m_form.getFieldByIds(iTemplateId, iFieldId);
                                        if (corrField != null)
                                        {
                                            string sValue = corrField.getValueDisplay();
            
                                            if (bPaddingOnPrevious)
                                            {
                                                // Need to write padding
                                                if (!StringUtils.isEmpty(sValue))
                                                {
                                                    sNewItemDisplay += sPadding;
                                                }
            
                                                // Clear it because the new value already has it
                                                sPadding = null;
                                                bPaddingOnPrevious = false;
                                                // A value that consumed a separator is not
                                                // remembered as the previous value, so a second
                                                // separator straight after it is never armed.
                                                sPreviousValue = null;
                                            }
                                            else
                                            {
                                                sPreviousValue = sValue;
                                            }
            
                                            if (!StringUtils.isEmpty(sValue))
                                            {
                                                sNewItemDisplay += sValue;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Just ignore it
                                    }
                                }
                                
                                // Steps over both quotes and the code: i lands on the closing
                                // quote, and the loop's increment moves past it.
                                i += sValueCode.Length + 2;
                            }
                        }
                        else
                        {
                            // Bad code... just ignore it
                            sNewItemDisplay += '~';
                        }
                    }
                    else
                    {
                        sNewItemDisplay += sMask[i];
                    }
                }
                sDisplay = sNewItemDisplay;
            }
            
            return sDisplay;
        }
        
        public void addItem()
        {
            // Requires at least one group; all fields are reset before the first group is shown.
            m_sEditMode = "add";
            clearFieldDisplays();
            m_form.showGroup(m_groups[0].getGroupIndex());
        }
        
        public void editItem(string sReferenceId, int? itemIdInteger)
        {
            m_sEditMode = "edit";
            // Stores the reference id that is later passed to rsItemEdited; no item is stored
            // until a save.
            m_sReferenceId = sReferenceId;
            m_form.showGroup(m_groups[0].getGroupIndex());
        }
        
        /// <summary>
        /// Records a delete marker under the given id, or under a new global repeating sequence id
        /// when no id is given. Any earlier entry for that id is replaced.
        /// </summary>
        public void deleteItem(string sDeletionId, int? itemIdInteger)
        {
            long nItemId = (itemIdInteger != null) ? (Int32)itemIdInteger : AppSettings.GetGlobalRepeatingSequenceId();
            if (itemIdInteger!=null)
            {
                m_itemTable.Remove((Int32)itemIdInteger);
                nItemId = (Int32)itemIdInteger;
            }

            RepeatingSequenceItem item = new RepeatingSequenceItem(this, nItemId, "delete");
            item.setReferenceId(sDeletionId);
            m_itemTable[nItemId] = item;
        }
        
        public void reset()
        {
            // Clears field values and every stored item, so getInnerXml returns "" afterwards.
            clearFieldDisplays();
            m_itemTable.Clear();
        }
        
        public void clearFieldDisplays()
        {
            for (int j = 0; j < m_groups.Count; j++)
            {
                for (int i = 0; i < m_groups[j].size(); i++)
                {
                    // Calls reset on each field of each group, which also resets subclass state
                    // such as DisplayElreTroField's current key or PictureElreTroField's photo
                    // list.
                    m_groups[j].getField(i).reset();
                }
            }
        }
        
        /// <summary>
        /// Saves under a new global repeating sequence id, so each entry added from the dialog is
        /// kept under its own id.
        /// </summary>
        public String saveFromDialog()
        {
            String sError = validate();
            // An empty error means success. Unlike save, no group is shown and no error is
            // displayed, so the caller handles both. The current edit mode is reused.
            if (StringUtils.isEmpty(sError))
            {
                doSave(m_sEditMode, AppSettings.GetGlobalRepeatingSequenceId());
            }
            return sError;
        }    
        
        /// <summary>
        /// On success this shows the return display group, which must have been set. On failure the
        /// form displays the error and nothing is stored.
        /// </summary>
        public void save(long ItemId)
        {
            String sError = validate();
            if (StringUtils.isEmpty(sError))
            {
                doSave(m_sEditMode, ItemId);
                m_form.showGroup(m_returnDisplayGroup.getGroupIndex());
            }
            else
            {
                m_form.displayError(sError);
            }
        }  
    
        /// <summary>
        /// Saves the repeating sequence and updates the field
        /// </summary>
        /// <param name="EditMode">The edit mode "add" or "edit" or "delete"</param>
        public String doSave(String EditMode, long ItemId)
        {
            // Overwrites the mode set by addItem, editItem or deleteItem; for a mode other than
            // the three, saveItem has no item to gather values into.
            m_sEditMode = EditMode;
            RepeatingSequenceItem item = saveItem(ItemId);
            if (m_sEditMode.Equals("add"))
            {
                m_field.rsItemAdded(this, item);
            }
            else if (m_sEditMode.Equals("edit"))
            {
                m_field.rsItemEdited(this, item, m_sReferenceId);
            }
            else if (m_sEditMode.Equals("delete"))
            {
                m_field.rsItemDeleted(this, item, m_sReferenceId);
            }
            // Returns the saved item's XML, the same text getInnerXml includes for it.
            return item.getIterationXml();
        }
        
        public String validate()
        {
            String sError = "";
            long temp = -1;
            // Groups are checked in order and the first non-empty error wins; the owning field's
            // rsValidateForType runs only when every group passes.
            for (int i = 0; i < m_groups.Count; i++)
            {
                //Validates a groups fields, preventing access to a invalid groups attributes
                sError = m_groups[i].validate(out temp);
                if (!StringUtils.isEmpty(sError))
                {
                    break;
                }
            }

            if (StringUtils.isEmpty(sError))
            {
                sError = m_field.rsValidateForType(this);
            }
            return sError;
        }

        /// <summary>
        /// Only "add" creates and stores an item, and "delete" a delete marker; "edit" always
        /// throws. An id that is already in the table makes Add throw.
        /// </summary>
        public RepeatingSequenceItem saveItem(long ItemId)
        {
            RepeatingSequenceItem item = null;
            if (m_sEditMode.Equals("add"))
            {
                item = new RepeatingSequenceItem(this, ItemId, "add");
                m_itemTable.Add(ItemId, item);
            }
            else if (m_sEditMode.Equals("edit"))
            {
                throw new Exception("Can't edit items at this time");
            }
            else if (m_sEditMode.Equals("delete"))
            {
                // deleteItem stores a delete marker under this id, which is then read back from
                // the table.
                deleteItem(m_sReferenceId, (int)ItemId);
                item = (RepeatingSequenceItem)m_itemTable[ItemId];
            }
            // The stored item gathers the current field values before it is returned.
            item.gatherValues();
            return item;
        }
        
        public string getInnerXml()
        {
            string sInnerXml = "";
            // Concatenates each non-null item's iteration XML in the dictionary's enumeration
            // order; an empty table gives "".
            foreach (KeyValuePair<long, object> entry in m_itemTable)
            {
                RepeatingSequenceItem item = (RepeatingSequenceItem)entry.Value;
                if (item != null)
                {
                    sInnerXml += item.getIterationXml();
                }
            }
            return sInnerXml;
        }
        
        public void restoreValues(String sXml)
        {
        }
        
        public ElreTroForm getForm()
        {
            return m_form;
        }

        public List<ElreTroFieldGroup> getGroups()
        {
            // Returns the live list, not a copy.
            return m_groups;
        }

        public void setGroups(List<ElreTroFieldGroup> groups)
        {
            m_groups = groups;
        }

        public ElreTroFieldGroup getReturnDisplayGroup()
        {
            return m_returnDisplayGroup;
        }

        public void setReturnDisplayGroup(ElreTroFieldGroup returnDisplayGroup)
        {
            m_returnDisplayGroup = returnDisplayGroup;
        }
        
        public String getEditMode()
        {
            return m_sEditMode;
        }
    }
}
