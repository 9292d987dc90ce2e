/*
 * Keeps a list field's choices, with a parallel list of selection flags, grouped into named choice
 * sets. The first set given to addChoiceSet becomes the default and the current set.
 * selectChoiceSet switches m_choices to another set. While permanent choices exist, it puts them
 * in front of a set's choices the first time that set is selected. reset returns to the default
 * set. updateChoices picks a set from another form value. enterField calls it and then adds values
 * that are mandatory, some of them only when another field shows a given value. addItemToList and
 * updateChoiceSet append new items and write them back into the current set.
 */
using System;
using System.Collections.Generic;

using System.Windows;



using Windows.Storage;
using Windows.Networking.BackgroundTransfer;



namespace ElreTro
{
    public class MultiListElreTroField : ElreTroField, KeyedList, MultiList
    {
        /// <summary>
        /// Key of the first choice set added; reset selects it again.
        /// </summary>
        protected string m_sDefaultSetKey;
        /// <summary>
        /// Key of the set now shown; reset clears it to null just before selecting the default set
        /// again.
        /// </summary>
        protected string m_sCurrentSetKey;
        protected List<object> m_choices;
        /// <summary>
        /// Holds one false flag per entry of m_choices; CreateCheckList, selectChoiceSet and
        /// addItemToList each extend or rebuild it together with the choices.
        /// </summary>
        protected List<bool> m_selections;
        protected bool m_isEitherOr;
        protected int m_iEitherOrItem;
        protected bool m_allowAdd;
        protected MultiListRepeatingSequenceListener m_repeatingSequenceListener;
        /// <summary>
        /// Each entry is read as [value to add, field key written templateId_id, '|'-separated
        /// trigger values]; see enterField.
        /// </summary>
        protected List<string[]> m_mandatoryValuesList;
        /// <summary>
        /// Maps a set key to {key, choice list, command}; the command slot becomes null once
        /// selectChoiceSet or updateChoiceSet rewrites the entry.
        /// </summary>
        protected Dictionary<string, object[]> m_choiceSetTable = new Dictionary<string, object[]>();
        /// <summary>
        /// Records the keys whose set already has the permanent choices in front, so they are not
        /// added twice.
        /// </summary>
        protected Dictionary<string, string> m_permChoicesAddedTable = new Dictionary<string, string>();
        protected List<string> m_permChoices = new List<string>();
        /// <summary>
        /// setChoices builds one false flag per choice before the default value is stored.
        /// </summary>
        public MultiListElreTroField(long iTemplateId, long iId, String sPrompt, bool isRequired, List<object> choices, String sDefaultValue)
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
            setChoices(choices);
            setDefaultValue(sDefaultValue);
        }
        public override void setRepeatingSequence(RepeatingSequence repeatingSequence)
        {
            base.setRepeatingSequence(repeatingSequence);
        }
        /// <summary>
        /// Copies each choice into a new string list and returns an empty list when there are no
        /// choices; each element is cast to String, so a non-string choice throws
        /// InvalidCastException.
        /// </summary>
        virtual public List<String> populateList()
        {
            List<String> items = new List<String>();
            if (m_choices != null)
            {
                for (int i = 0; i < m_choices.Count; i++)
                {
                    String sChoice = (String)m_choices[i];
                    items.Add(sChoice);
                }
            }
            return items;
        }

        /// <summary>
        /// Returns the same copy of the choices as populateList; the selection flags are not read.
        /// </summary>
        virtual public List<String> populateListSelections()
        {
            List<String> items = new List<String>();
            if (m_choices != null)
            {
                for (int i = 0; i < m_choices.Count; i++)
                {
                    String sChoice = (String)m_choices[i];
                    items.Add(sChoice);
                }
            }

            return items;
        }

        public override void launchForm()
        {
            
            base.launchForm();
        }

        /// <summary>
        /// Rebuilds m_selections as one false per choice, dropping any earlier selections; with no
        /// choice list it becomes null.
        /// </summary>
        private void CreateCheckList()
        {
            if (m_choices == null)
            {
                m_selections = null;
                return;
            }
            m_selections = new List<bool>();
            for (int i = 0; i < m_choices.Count; i++)
            {
                m_selections.Add(false);
            }
        }
        
        
        /// <summary>
        /// The first set added becomes both default and current, and its list object is used
        /// directly as m_choices, so items appended to m_choices also appear in that stored set.
        /// Dictionary.Add throws ArgumentException on a duplicate key.
        /// </summary>
        public void addChoiceSet(string sKey, List<object> choices, string sCommand)
        {
            object[] values = new object[] { sKey, choices, sCommand };
            if (m_choiceSetTable.Count == 0)
            {
                m_sDefaultSetKey = sKey;
                m_sCurrentSetKey = sKey;
                m_choices = choices;


                CreateCheckList();
            }
            m_choiceSetTable.Add(sKey, values);
        }
        /// <summary>
        /// Returns false with no change when sKey is already current, true otherwise. An unknown
        /// key gives null columns, and the field then shows only the permanent choices, or an empty
        /// list when there are none.
        /// </summary>
        virtual public bool selectChoiceSet(String sKey)
        {
            if (sKey == m_sCurrentSetKey)
            {
                return false;
            }
            m_sCurrentSetKey = sKey;

            object[] columns;
            // TryGetValue leaves columns null for a key not in the table; the branches below
            // handle that case.
            m_choiceSetTable.TryGetValue(sKey, out columns);
            bool needsPopulate = false;
            // needsPopulate is true only when permanent choices exist and this key has no entry in
            // m_permChoicesAddedTable.
            if(m_permChoices != null && m_permChoices.Count > 0)
            {
                String isaddedPerm;
                m_permChoicesAddedTable.TryGetValue(m_sCurrentSetKey, out isaddedPerm);
                needsPopulate = (isaddedPerm == null);
            }
            // For example, permanent choices {Other} and a set {A, B} give {Other, A, B} on first
            // selection. The merged list replaces the table entry, so a later selection of that
            // key takes the else-if branch and reuses it.
            if (needsPopulate)
            {
                // The list is rebuilt from scratch, and m_selections with it, so both stay the
                // same length.
                m_choices = new List<object>();
                m_selections = new List<bool>();

                foreach (string sPermChoice in m_permChoices)
                {
                    m_choices.Add(sPermChoice);
                    m_selections.Add(false);

                }

                if (columns != null)
                {
                    List<object> choices = (List<object>)columns[1];
                    for (var i = 0; i < choices.Count; i++)
                    {

                        m_choices.Add(choices[i]);
                        m_selections.Add(false);

                    }
                }

                object[] values = new object[] { m_sCurrentSetKey, m_choices, null };
                m_choiceSetTable[m_sCurrentSetKey] = values;

                // Marks the key, so later selections reuse the stored merged list and do not add
                // the permanent choices a second time.
                m_permChoicesAddedTable[m_sCurrentSetKey] = "yes";


            }
            else if (columns != null)
            {

                // Uses the stored list object itself, so items appended later stay in the set; the
                // selection flags go back to all false.
                m_choices = (List<object>)columns[1];
                CreateCheckList();
                
            }

            else
            {
                m_choices = new List<object>();
                CreateCheckList();
            }
            
            return true;
        }
       

        /// <summary>
        /// Adds sDisplay as a choice; the value, type and duplicate arguments are not used.
        /// </summary>
        public override void addItemToList(string sValue, String sDisplay, string sValueType, string RepeatingSequenceId, string RSSubmitXML, bool bAllowDuplicate)
        {
            // With no list yet, an empty list and matching flags are created first, so both Add
            // calls below have a target.
            if (m_choices == null)
            {
                m_choices = new List<object>();
                CreateCheckList();
            }
            m_choices.Add(sDisplay);
            m_selections.Add(false);
        }

        /// <summary>
        /// Writes the current list back under the current key, replacing the entry and setting its
        /// command slot to null; does nothing without a current key or list.
        /// </summary>
        public override void updateChoiceSet()
        {
            if (!string.IsNullOrEmpty(m_sCurrentSetKey) && m_choices != null)
            {
                object[] columns = new object[] { m_sCurrentSetKey, m_choices, null };
                m_choiceSetTable[m_sCurrentSetKey] = columns;
            }
        }

        /// <summary>
        /// Takes the selectOnValue attribute as a key and asks the form for its value through
        /// queryValue. When that value is not empty, it selects the choice set of the same name, so
        /// a value X selects set X.
        /// </summary>
        virtual public void updateChoices()
        {

            String sKey = getAttribute("selectOnValue");
            if (!string.IsNullOrEmpty(sKey))
            {
                String sValue = m_form.queryValue(sKey);
                if (!string.IsNullOrEmpty(sValue))
                {
                    selectChoiceSet(sValue);
                }
            }
        }   

        /// <summary>
        /// Runs enterField after the base update, so choices and mandatory values follow the
        /// changed field.
        /// </summary>
        public override void UpdateField(ElreTroField AfterField, ElreTroField FromField)
        {
            base.UpdateField(AfterField, FromField);
            enterField();
        }


        public override void enterField()
        {
            // Choices are refreshed first, so mandatory values are added against the set that is
            // now selected.
            updateChoices();
            if (m_mandatoryValuesList != null && m_mandatoryValuesList.Count > 0)
            {
                

                for (int i = 0; i < m_mandatoryValuesList.Count; i++)
                {
                    string[] saParams = m_mandatoryValuesList[i];
                    bool isMandatory = true;
                    // An entry with both a field key and trigger values is mandatory only when
                    // that field's display text equals one of the values; an entry lacking either
                    // stays mandatory. For example, {"Urgent", "12_34", "High|Critical"} adds
                    // Urgent only when field 34 of template 12 shows High or Critical.
                    if (!string.IsNullOrEmpty(saParams[1]) && !string.IsNullOrEmpty(saParams[2]))
                    {
                        isMandatory = false;
                        ElreTroField field = null;
                        long iTemplateId = -1;
                        long iId = -1;
                        String[] keyArray = StringUtils.split(saParams[1],'_');
                        // A key without '_', or with a part that is not a number, leaves at least
                        // one id at -1, so no field is looked up and the entry is not mandatory.
                        try
                        {
                            iTemplateId = Int64.Parse(keyArray[0]);
                            iId = Int64.Parse(keyArray[1]);
                            
                        }
                        catch (Exception)
                        {
                        }
                        if (iTemplateId > 0 && iId > 0)
                        {
                            field = m_form.getFieldByIds(iTemplateId,  iId);
                        }
                        if (field != null)
                        {
                            String[] values = StringUtils.split(saParams[2],'|');
                            String sCurrentValue = field.getValueDisplay();
                            if (!string.IsNullOrEmpty(sCurrentValue))
                            {
                                for (int v = 0; v < values.Length; v++)
                                {
                                    if (sCurrentValue.Equals(values[v]))
                                    {
                                        isMandatory = true;
                                        break;
                                    }
                                }
                            }
                        }
                        

                    }
                    if (isMandatory)
                    {
                        // addValue has an empty body in this class.
                        addValue(saParams[0]);
                    }
                }
            }
            base.enterField();
        }
        //Additional Actions
        public override int getSelectedAdditionAction()
        {
            return -1;
        }

        /// <summary>
        /// Counts the single add-new action from getAdditionalActions when adding is allowed, and
        /// none otherwise.
        /// </summary>
        public override int getAdditionalActionCount()
        {
            if (m_allowAdd == false)
                return 0;
            return 1;
        }

        /// <summary>
        /// Each action is {id, label, null}, with the label taken from the addCommand attribute or
        /// else the fixed text. Returns null, not an empty list, when adding is not allowed.
        /// </summary>
        public override List<string[]> getAdditionalActions(bool bReturnAllActions)
        {
            if(m_allowAdd)
            {
                List<string[]> actions = new List<string[]>();
                String sAddCommand = getAttribute("addCommand");
                if (string.IsNullOrEmpty(sAddCommand))
                {
                    sAddCommand = "Add New Item";
                }

                string[] saParams = new string[] { "addNew", sAddCommand, null };
                actions.Add(saParams);
                return actions;
            }
            return null; 
        }

        public override void performAction(string[] saAction)
        {
        }
        
        /// <summary>
        /// Only selectChoiceSet places permanent choices into a set, and only into sets not yet
        /// marked in m_permChoicesAddedTable; sets filled earlier do not get this choice.
        /// </summary>
        virtual public void addPermanentChoice(string sChoice)

        {
            m_permChoices.Add(sChoice);
                 
        }
        /// <summary>
        /// After the base default, selects the choice set named by the global value stored under
        /// the choiceSetSelectionKey attribute; a missing attribute or global value keeps the
        /// current set.
        /// </summary>
        public override void setValueToDefault()
        {
            base.setValueToDefault();
            String sChoiceSetKey = getAttribute("choiceSetSelectionKey");
            if (string.IsNullOrEmpty(sChoiceSetKey))
            {
                return;
            }
            String sGlobalChoiceKey = ElreTroForm.getGlobalKeyValue(sChoiceSetKey);
            if(sGlobalChoiceKey == null)
            {
                return;
            }
            selectChoiceSet(sGlobalChoiceKey);
        }
        /// <summary>
        /// Builds attribute text from the key and its global value, e.g. key Region with value East
        /// gives choiceSetSelectionKey="Region" choiceSetSelectionValue="East"; returns null when
        /// either is missing.
        /// </summary>
        public override string getChoiceSelectionAttributes()
        {
            String sChoiceSetKey = getAttribute("choiceSetSelectionKey");
            if (string.IsNullOrEmpty(sChoiceSetKey))
            {
                return null;
            }
            String sGlobalChoiceKey = ElreTroForm.getGlobalKeyValue(sChoiceSetKey);
            if (sGlobalChoiceKey == null)
            {
                return null;
            }
            String sAttributes = "choiceSetSelectionKey=\"" + sChoiceSetKey + "\" choiceSetSelectionValue=\"" + sGlobalChoiceKey + "\"";
            return sAttributes;
        }

        public override void reset()
        {
            // The key is cleared first, so the default set is selected again even when it is
            // the current one.
            m_sCurrentSetKey = null;
            selectChoiceSet(m_sDefaultSetKey);
            base.reset();
        }

        public virtual void addValue(String sValue)
        {
        }

        /// <summary>
        /// Ensures a non-null choice list after initialization and resets every selection flag to
        /// false.
        /// </summary>
        public override void initialize()
        {
            base.initialize();

            if (m_choices == null)
            {
                m_choices = new List<object>();
            }
            CreateCheckList();
        }

        /// <summary>
        /// Runs updateChoices after the base post-initialization, so the selected set follows the
        /// form's current values.
        /// </summary>
        public override void postInitialize()
        {
            base.postInitialize();
            updateChoices();
        }
        /// <summary>
        /// Returns the field's own table, not a copy, so a caller's changes affect this field.
        /// </summary>
        public virtual Dictionary<string, object[]> getChoiceSetTable()
        {
            return m_choiceSetTable;
        }
        
        public virtual bool isEmpty()
        {
            return m_choices == null || m_choices.Count == 0;
        }


        public virtual List<object> getChoices()
        {
            return m_choices;
        }

        /// <summary>
        /// Replacing the list resets every selection flag; the choice set table is left unchanged.
        /// </summary>
        public virtual void setChoices(List<object> choices)
        {
            m_choices = choices;
            CreateCheckList();
        }

        public virtual bool isEitherOr()
        {
            return m_isEitherOr;
        }

        public void setEitherOr(bool isEitherOr)
        {
            m_isEitherOr = isEitherOr;
        }

        public virtual int getEitherOrItem()
        {
            return m_iEitherOrItem;
        }

        public virtual void setEitherOrItem(int eitherOrItem)
        {
            m_iEitherOrItem = eitherOrItem;
        }

        public virtual bool isAllowAdd()
        {
            return m_allowAdd;
        }

        public virtual void setAllowAdd(bool allowAdd)
        {
            m_allowAdd = allowAdd;
        }
        public virtual List<string[]> getMandatoryValuesList()
        {
            return m_mandatoryValuesList;
        }

        public virtual void setMandatoryValuesList(List<string[]> mandatoryValuesList)
        {
            m_mandatoryValuesList = mandatoryValuesList;
        }

    }
}
