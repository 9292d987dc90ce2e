/*
 * Provides a notes field that keeps several keyed history sets and points m_HistoryList at the set
 * currently selected. Sets are registered with addNoteHistorySet, and the first one becomes the
 * default. postInitialize or the historySelectionKey global key chooses the current set. On
 * submit, the value becomes a timestamped history entry stored through ListAddStore under the
 * current set key. populateList joins those stored additions with the history text, and LeaveForm
 * or EnterForm delete temporary additions when changes are discarded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.Storage.Pickers;
using Windows.Storage;
using Windows.Graphics.Imaging;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;
using ElreTro.Data;
using System.Net.NetworkInformation;
using Windows.ApplicationModel.Background;
using Windows.Media.Capture;
using Windows.Graphics.Display;
using Windows.UI;
using Windows.System.Threading;
using Windows.Data.Pdf;

namespace ElreTro
{
    public class NotesElreTroField : ElreTroField
    {
        /// <summary>
        /// Refers to the selected set's own list object, so adding items here also changes that
        /// set.
        /// </summary>
        public List<NotesHistoryItem> m_HistoryList; // Currently Select History Set
        protected String m_sDefaultSetKey;
        protected String m_sCurrentSetKey;
        protected List<NotesHistorySet> m_HistorySetList = new List<NotesHistorySet>();

        public NotesElreTroField(long iTemplateId, long iId, String sPrompt, bool isRequired, String sDefaultValue)
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
            setDefaultValue(sDefaultValue);
        }

        public void addNoteHistorySet(NotesHistorySet Set)
        {
            // The first set added becomes the default and its items are available at once, while
            // m_sCurrentSetKey stays null so a later selection is not refused as a repeat.
            if (m_HistorySetList.Count == 0)
            {
                m_sDefaultSetKey = Set.m_Key;
                m_HistoryList = Set.m_HistoryItems; // Takes care of default case
            }

            m_HistorySetList.Add(Set);
        }

        /// <summary>
        /// Returns false only when sKey is already current. An unknown key still becomes current
        /// but leaves no history list, so AddHistoryItem and InsertHistoryItem then return false. A
        /// null sKey throws when some set is already current.
        /// </summary>
        public virtual bool selectNoteHistorySet(string sKey)
        {
            if(m_sCurrentSetKey != null && sKey.Equals(m_sCurrentSetKey))
            {
                return false;
            }

            bool bFound = false;
            for (int i = 0; i < m_HistorySetList.Count; i++)
            {
                NotesHistorySet Set = m_HistorySetList[i];
                if (Set.m_Key == sKey)
                {
                    bFound = true;
                    m_sCurrentSetKey = sKey;
                    m_HistoryList = Set.m_HistoryItems;
                    break;
                }
            }
            if (!bFound)
            {
                m_sCurrentSetKey = sKey;
                m_HistoryList = null;
            }

            return true;
        }

        /*
         * Add a History item
         */
        public Boolean AddHistoryItem(string User, long TimeStamp, string Text)
        {
            // Returns false when the selected key had no matching set.
            if (m_HistoryList == null)
            {
                return false;
            }
            NotesHistoryItem Item = new NotesHistoryItem(User, TimeStamp, Text);
            m_HistoryList.Add(Item);
            return true;
        }

        /*
         * Add a history item at the top of the list
         */
        public Boolean InsertHistoryItem(string User, long TimeStamp, string Text)
        {
            if (m_HistoryList == null)
            {
                return false;
            }
            NotesHistoryItem Item = new NotesHistoryItem(User, TimeStamp, Text);
            m_HistoryList.Insert(0, Item);
            return true;
        }

        public override void reset()
        {
            // Clearing the key first lets the following selection run. With a null key only a set
            // whose key is null can match; otherwise the history list ends up null.
            m_sCurrentSetKey = null; // Reset history
            base.reset();
            selectNoteHistorySet(m_sCurrentSetKey);
        }

        public static bool AddHistoryItem(NotesHistorySet Set, string User, long TimeStamp, string Text)
        {
            if ( Set == null)
            {
                return (false);
            }

            // A set without an item list gets a new empty one, so this fails only for a null set.
            if ( Set.m_HistoryItems == null)
            {
                Set.m_HistoryItems = new List<NotesHistoryItem>();
            }


            NotesHistoryItem Item = new NotesHistoryItem(User, TimeStamp, Text);
            Set.m_HistoryItems.Add(Item);
            return true;
        }

        public override void setValueToDefault()
        {
            base.setValueToDefault();
            // After the base default is applied, the global value named by historySelectionKey
            // picks the set; a missing attribute or a missing global value keeps the current
            // choice.
            String sKey = getAttribute("historySelectionKey");
            if (string.IsNullOrEmpty(sKey))
            {
                return;
            }
            string sGlobalKeyValue = ElreTroForm.getGlobalKeyValue(sKey);
            if (sGlobalKeyValue == null)
            {
                return;
            }
            selectNoteHistorySet(sGlobalKeyValue);

        }

        public static bool InsertHistoryItem(NotesHistorySet Set, string User, long TimeStamp, string Text)
        {
            if (Set == null)
            {
                return (false);
            }
            if (Set.m_HistoryItems == null)
            {
                Set.m_HistoryItems = new List<NotesHistoryItem>();
            }
            NotesHistoryItem Item = new NotesHistoryItem(User, TimeStamp, Text);
            Set.m_HistoryItems.Insert(0, Item);
            return true;
        }
        public override void postInitialize()
        {

            base.postInitialize();

            // Falls back to the default set only when nothing is selected yet and no selectOnValue
            // attribute asks for selection by value.
            if (string.IsNullOrEmpty(m_sCurrentSetKey) && !String.IsNullOrEmpty(m_sDefaultSetKey))
            {
                String sValueNameAttribute = getAttribute("selectOnValue");
                if (string.IsNullOrEmpty(sValueNameAttribute))
                {
                    selectNoteHistorySet(m_sDefaultSetKey); // Select default history
                }
            }
        }
        public override void LeaveForm(bool bDiscardChanges)
        {
            // Temporary additions are removed only when changes are discarded, and getForm must
            // not return null here.
            if (!bDiscardChanges)
            {
                return;
            }
            ListAddStore store = new ListAddStore();

            // Delete temporary list adds
            store.DeleteTemporaryListAdditions(getForm().getId(), this.getTemplateId(), this.getId());

        }
        public override void EnterForm(bool bDiscardPreviousChanges)
        {

            if (!bDiscardPreviousChanges)
            {
                return;
            }
            ListAddStore store = new ListAddStore();

            // Delete temporary list adds
            store.DeleteTemporaryListAdditions(getForm().getId(), this.getTemplateId(), this.getId());
        }

        public virtual string populateList() 
        {
            ListAddStore store = new ListAddStore();
            // Stored additions are read for the current set key and reversed, so they appear in
            // the opposite of the store's order, ahead of the history items.
            List<ListAddIndex> TempAddList = store.getAddValues(getForm().getId(), getTemplateId(), getId(), m_sCurrentSetKey);
            TempAddList.Reverse();
            string sResult = "";
            if (TempAddList != null && TempAddList.Count > 0)
            {
                foreach (ListAddIndex item in TempAddList)
                {
                    sResult += item.Add_value;
                }
            }
            
            if (m_HistoryList != null)
            {
                foreach (NotesHistoryItem item in this.m_HistoryList)
                {
                    sResult += item.ToString();
                }
            }
            return (sResult);
        }

        public override void ActionOnSubmit()
        {
            string Value = getValue();
            // The entry has no user, the current local time converted by DateUtils, and the
            // field's current value as its text.
            long lTime = DateUtils.DateTimeToJavaTimeStamp(System.DateTime.Now);
            NotesHistoryItem Item = new NotesHistoryItem( null, lTime, Value);
           
            ListAddStore store = new ListAddStore();

            long lRSId = AppSettings.GetGlobalRepeatingSequenceId();
            // The entry's ToString text is saved as a list addition for this form, field and set
            // under the global repeating sequence id. The field's additions are then marked as
            // submitted.
            store.SaveListAddition(this.getForm().getId(), getTemplateId(), getId(), m_sCurrentSetKey, lRSId.ToString(), Item.ToString(), false, "");
            store.MarkAsSubmitted(this.getForm().getId(), this.getTemplateId(), this.getId());
        }
    }
}
