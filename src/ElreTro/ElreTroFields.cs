/*
 * Backs a form field whose value is picked from one of several named choice sets, each a list of
 * object-array choices with its own validation table, command label and attribute table.
 * addChoiceSet registers sets, and selectChoiceSet, updateChoices (driven by other fields'
 * values), setValueToDefault and performAction switch which list m_choices points at. populateList
 * then turns the active list into pipe-joined display strings, hiding choices whose tasks are all
 * completed and merging items kept in ListAddStore. setValue and setValueFromDisplay map a key or
 * display text to m_iCurrentIndex, and on change clear dependent fields and push the value to the
 * form store and a global key. addItemToList saves new items to ListAddStore, which submission and
 * form entry or exit then mark or delete, and whittle mode drops submitted values from later
 * lists.
 */
using System;
using System.Collections.Generic;

using Windows.Globalization;

namespace ElreTro {
    /// <summary>
    /// Each choice is an Object[] whose slots are read as: 0 key, 1 display text, 3 type, 4
    /// addition or repeating-sequence id, 5 value, 6 validation, 7 validation message, 8 list of
    /// task ids; addItemToList and populateList build nine-slot arrays.
    /// </summary>
    public class IndexedListElreTroField : ElreTroField, KeyedIndexedList, KeyedList, FormCommandListener {

        /// <summary>
        /// Each entry is an Object[4] of set key, choice list, validation index table and command
        /// label; the first entry added becomes the default set.
        /// </summary>
        protected List<object> m_choiceSetList = new List<object>();
        protected string m_sDefaultSetKey;
        protected string m_sCurrentSetKey;
        protected string m_sLastReloadValue;
        /// <summary>
        /// -1 means no choice is selected; the getters that read the selected choice check this
        /// index against m_choices.Count first.
        /// </summary>
        protected int m_iCurrentIndex = -1;
        /// <summary>
        /// Holds the key (slot 0) of the matched choice, or the raw text when no choice matched;
        /// getValueDisplay returns it.
        /// </summary>
        protected string m_sValue;
        /// <summary>
        /// After a set is selected this is the same list object as in that set's m_choiceSetList
        /// entry, so choices appended through it land in the set.
        /// </summary>
        protected List<object> m_choices;

        protected bool m_allowAdd;

        protected bool m_isStoreField;
        protected string m_GlobalValueIdKey;

        protected bool m_hasAdditionalInfo;

        protected bool m_isWhittleMode;

        protected bool m_bHasTaskHiding;

        /// <summary>
        /// Maps each set key to its Dictionary&lt;string,string&gt; of attributes, stored as object
        /// and read back by getChoiceSetAttribute.
        /// </summary>
        protected Dictionary<string, object> m_choiceSetAttributeTable =
        new Dictionary<string, object>();

        protected List<object> m_SelectionKeyReferences;
        protected string m_SelectionKeyType;
        protected string m_SelectionKeySeparator;

        /// <summary>
        /// Maps a field key of form id, template id and field id joined by '_' to a table of rules
        /// by choice value; see validateForCurrentIndex.
        /// </summary>
        protected Dictionary<string, object> m_validationIndexTable;

        /// <summary>
        /// The given choices become m_choices directly without a set entry and no set key is
        /// current, so populateList lists none of them until a set is selected.
        /// </summary>
        public IndexedListElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, List<object> choices, string sDefaultValue)
        : base(iTemplateId, iId, sPrompt, isRequired ) {

            setChoices(choices);
            setDefaultValue(sDefaultValue);
        }

    public virtual List<string> populateList() {
	    
      CompletedTaskStore completedTaskStore = new CompletedTaskStore();

      ListAddStore listAdd = new ListAddStore();

      // Pending additions for this field and the active set key; matches are removed from this
      // list as choices claim them.
      List<ListAddIndex> listAdditions = listAdd.getAddValues(getForm().getId(), getTemplateId(), getId(), m_sCurrentSetKey);
	    List<string> list = new List<string>();
	    if (m_choices != null)
	    {
        // Choices are listed only while a set key is current; with none, only pending additions
        // reach the list.
        if (m_sCurrentSetKey != null)
        {
          for (int i = 0; i < m_choices.Count; i++)
          {
            Object[] choice = (Object[])m_choices[i];

            // A non-empty choice[4] marks an item added through the add-list store; it is shown
            // only if a matching stored addition is still pending, and each match is removed from
            // listAdditions so it is not appended again below.
            if ((choice[4] != null && !(((string)choice[4]).Equals(""))))
            {
              //this was requested added get rid of from request set

              bool removed = false;
              foreach (ListAddIndex li in listAdditions)
              {
                if (li.Add_Id == (string)choice[4]) //Key Id matches
                {
                  listAdditions.Remove(li);
                  removed = true;
                  break;
                }
              }
              if (!removed)
                continue;
            }
            // A choice with a non-empty list of task ids in slot 8 is hidden only when every
            // listed task has a completed item in the store; one missing item keeps it shown. Any
            // such list, hidden or not, sets m_bHasTaskHiding.
            if (choice[8] != null)
            {
              if (choice[8] is List<string>)
              {
                List<string> completedTaskKeyList = (List<string>)choice[8];

                if ((completedTaskKeyList != null) && (completedTaskKeyList.Count > 0))
                {
                  m_bHasTaskHiding = true;

                  bool allCompleted = true;
                  foreach (string taskId in completedTaskKeyList)
                  {
                    CompletedTaskItem ti = completedTaskStore.getItem(taskId);

                    if (ti == null)
                    {
                      allCompleted = false;
                      break;
                    }
                  }

                  if (allCompleted)
                  {
                    continue; //skip optional intervention
                  }
                }
              }
            }
            string val = (string)choice[5] ?? "";
            string validation = (string)choice[6] ?? "";
            string validationMessage = (string)choice[7] ?? "";
            string displayValue = null;
            
            // Each entry is label|value|validation|message, the label being the key (slot 0) for
            // form lists and the display text (slot 1) otherwise; display 'Red' with empty slots 5
            // to 7 gives 'Red|||', and Windows line breaks are folded to '\n'.
            if (IsFormList())
            {
              displayValue = choice[0] + "|" + val + "|" + validation + "|" + validationMessage;
            }
            else
            {
              displayValue = choice[1] + "|" + val + "|" + validation + "|" + validationMessage;
            }
            if (!string.IsNullOrEmpty(displayValue))
            {
              list.Add(StringUtils.strReplace(displayValue, "\r\n", "\n"));
            }
          }
        }
      }
      // Additions still left in listAdditions had no matching choice, so each becomes a new choice
      // array and is appended to both m_choices and the displayed list. Calling this method again
      // with the same store contents finds them by choice[4] and so does not add them twice.
      if (listAdditions != null && listAdditions.Count > 0)
      {
        foreach (ElreTro.ListAddIndex listAddIndex in listAdditions)
        {
            // New choices take the addition id as both key and slot 4, the stored value as display
            // text and an empty type; slots 2 and 5 to 8 stay null.
            Object[] newChoice = new Object[9];
            newChoice[0] = listAddIndex.Add_Id;
            newChoice[1] = listAddIndex.Add_value;
            newChoice[3] = "";
            newChoice[4] = listAddIndex.Add_Id;
            // A set cleared to null gets a list of its own for the additions.
            if (m_choices == null)
            {
              m_choices = new List<Object>();
            }
            m_choices.Add(newChoice);
            list.Add(StringUtils.strReplace(listAddIndex.Add_value, "\r\n", "\n"));
          }
        }
      return list;
    }

    public virtual List<string> populateListSelections()
    {
      return null;
    }

    /// <summary>
    /// True when there is no active list or it holds no choices.
    /// </summary>
    public bool isEmpty()
    {
        return m_choices == null || m_choices.Count == 0;
    }

    /// <summary>
    /// The separator joins the referenced fields' values when updateChoices builds a compound set
    /// key.
    /// </summary>
    public void SetSelectionKeyType(string sType, string sSeparator)
    {
      m_SelectionKeyType = sType;
      m_SelectionKeySeparator = sSeparator;
    }

    /// <summary>
    /// Clearing the key first means selectChoiceSet cannot see the old key as current, so it always
    /// reselects: with selectOnValue unset that is the default set (or a new empty 'default' set
    /// when no default key exists); with it set, m_choices becomes null until updateChoices picks a
    /// set.
    /// </summary>
    public override void reset() {
        m_sCurrentSetKey = null;
        base.reset();
        selectChoiceSet(m_sCurrentSetKey);
    }

    /// <summary>
    /// Only the exact attribute value 'true' turns this on; then every other field on the form with
    /// a lower clear level than this one is reset, e.g. level 1 fields when this field is level 2.
    /// </summary>
    public void handleChange() {
        string attr = getAttribute("clearFieldsOnChange");
        if (attr != null && attr.Equals("true")) {
            for (int i=0; i<m_form.size(); i++) {
                ElreTroField field = m_form.getField(i);
                if (field != this && field.getClearLevel() < getClearLevel()) {
                    field.reset();
                }
            }
        }
    }

    /// <summary>
    /// Converts the isFormList attribute through BoolString; populateList then labels entries by
    /// key instead of display text.
    /// </summary>
    public bool IsFormList()
    {
      return (bool)(BoolString)getAttribute("isFormList");
    }

    public void setValueFromList()
    {
    }

    /// <summary>
    /// Looks the text up against display text (slot 1) and on a hit swaps it for the key: choices
    /// R/Red and G/Green with 'Green' select index 1, cache 'Green' and store 'G'. The rest mirrors
    /// setValue.
    /// </summary>
    public override void setValueFromDisplay(string sValue, bool bValueFromUI)
    {
      bool bfound = false;
      if (this.m_choices != null && !StringUtils.isEmpty(sValue))
      {
        int i;
        for (i = 0; i < this.m_choices.Count; i++)
        {
          Object[] o = (Object[])m_choices[i];

          string sDisplayVal = (string)o[1];
          if (sDisplayVal.Equals(sValue))
          {
            bfound = true;
            setCurrentIndexValue(i);
            this.m_CachedValue = o[1];
            sValue = (string)o[0];
            break;
          }
        }

      }

      // Change handling runs only for an empty value or one different from m_sValue, so repeating
      // the same key only reselects its index; an unmatched value clears the index and caches the
      // raw text.
      if (string.IsNullOrEmpty(sValue) || !StringUtils.areEqual(sValue, m_sValue))
      {
        m_sValue = sValue;

        if (!bfound)
        {
          setCurrentIndexValue(-1);
          m_CachedValue = sValue;
        }

        handleChange();

        // A store field tells the form which store is current, passing the new key.
        if (m_isStoreField)
        {
          m_form.setCurrentStore(sValue, this);
        }

        // A non-empty globalValueIdKey publishes the value to the form-wide key table, where
        // setValueToDefault and getChoiceSelectionAttributes of fields naming that key as
        // choiceSetSelectionKey read it.
        if (!string.IsNullOrEmpty(m_GlobalValueIdKey))
        {
          ElreTroForm.saveGlobalKeyValue(m_GlobalValueIdKey, sValue);
        }

      }
    }

    public override void ActionOnSubmit()
    {

      // Marks this field's ListAddStore additions as submitted.
      ListAddStore listAddStore = new ListAddStore();

      listAddStore.MarkAsSubmitted(getForm().getId(), getTemplateId(), getId());


    }

    /// <summary>
    /// With a repeating sequence, wraps the stored XML of every addition of this field, asked for
    /// with a null set key, in one element, skipping empty ones: additions '&lt;a/&gt;' and '' give
    /// '&lt;RepeatingSequence&gt;&lt;a/&gt;&lt;/RepeatingSequence&gt;'. Without one it returns ''.
    /// </summary>
    public override string getRepeatingSequenceXML() 
    {
      string xml = "";
      ListAddStore listAddStore = new ListAddStore();

      List<ListAddIndex> listAdds = listAddStore.getAddValues(getForm().getId(), getTemplateId(), getId(), null);


      if (m_repeatingSequence != null)
      {
        xml += "<RepeatingSequence>";

        foreach (ListAddIndex listAdd in listAdds)
        {
          if (!string.IsNullOrEmpty(listAdd.RepeatingSequenceXML))
          {
            xml += listAdd.RepeatingSequenceXML;
          }
        }

        xml += "</RepeatingSequence>";
      }

      return xml;
    }

    /// <summary>
    /// Matches the key against slot 0 and caches the display text (slot 1) of the match.
    /// </summary>
    public override void setValue(string sValue, bool bValueFromUI) {

      bool bfound = false;
      if (this.m_choices != null && !StringUtils.isEmpty(sValue)) {
        for (int i=0; i < this.m_choices.Count; i++) {
          Object[] o = (Object[]) m_choices[i];

          string sKeyVal = (string)o[0];
          if (sKeyVal.Equals(sValue)) {
            bfound = true;
            setCurrentIndexValue(i);
            this.m_CachedValue = o[1];
            break;
          }
        }

      }

      if (string.IsNullOrEmpty(sValue) || !StringUtils.areEqual(sValue, m_sValue)) {
        m_sValue = sValue;

        if (!bfound)
        {
          setCurrentIndexValue(-1);
          m_CachedValue = sValue;
        }

        handleChange();

        if (m_isStoreField)
        {
          m_form.setCurrentStore(sValue, this);
        }

        if (!string.IsNullOrEmpty(m_GlobalValueIdKey))
        {
          ElreTroForm.saveGlobalKeyValue(m_GlobalValueIdKey, sValue);
        }
      }
    }

    /// <summary>
    /// After the base update, re-reads the referenced fields so the active set follows their
    /// values.
    /// </summary>
    public override void UpdateField(ElreTroField AfterField, ElreTroField FromField)
    {
      base.UpdateField(AfterField, FromField);

      updateChoices();
    }
    

    public virtual void reloadForm(string sUrl, string sPreserve, string sDisplayGroupKey)
    {
    }

    public override void initialize()
    {
      base.initialize();

      string sIsStoreField = getAttribute("isStoreField");
      m_isStoreField = ((sIsStoreField != null) && sIsStoreField.Trim().ToLower().Equals("true"));

      string sWhittleMode = getAttribute("whittleMode");
      m_isWhittleMode = ((sWhittleMode != null) && sWhittleMode.Trim().ToLower().Equals("true"));
      // removeWhittledValues must run after m_isWhittleMode is read, since it does nothing while
      // that flag is false.
      removeWhittledValues();

      m_GlobalValueIdKey = getAttribute("globalValueIdKey");
      
      string selectOnValue = getAttribute("selectOnValue");
      if (!string.IsNullOrEmpty(selectOnValue))
      {
        // The second ';'-separated part names the field to listen to, while updateChoices passes
        // the whole string to queryValue; 'value;Region' listens to field Region.
        string[] fieldKeyVal = selectOnValue.Split(';');
        ElreTroField idxField = m_form.getFieldByKey(fieldKeyVal[1]);
        if (idxField != null)
        {
          idxField.addKeyedListListener(this);
        }
      }

      string reloadOn = getAttribute("reloadFormOnChange");
      string reload = getAttribute("reloadFormUrl");
      // The field joins the form's on-next listeners only when reloadFormOnChange is 'true' (case
      // and spaces ignored) and reloadFormUrl is non-empty; handleNext here reports nothing
      // handled.
      if ((reloadOn != null) && (reloadOn.ToLower().Trim().Equals("true")) && (!string.IsNullOrEmpty(reload)))
      {
        m_form.addOnNextListener(this);
      }

    }

    public override void postInitialize()
    {
      base.postInitialize();

      //set default on initial launch
      if ((string.IsNullOrEmpty(m_sCurrentSetKey)) && (!string.IsNullOrEmpty(m_sDefaultSetKey)))
      {
        // Fields with selectOnValue wait for updateChoices instead of taking the default set at
        // launch.
        string selectOnValue = getAttribute("selectOnValue");
        if (string.IsNullOrEmpty(selectOnValue))
        {
          selectChoiceSet(m_sDefaultSetKey);
        }
      }
    }

    public bool handleNext(ElreTroForm form, ElreTroFieldGroup currentGroup, ElreTroFieldGroup nextGroup)
    {
      bool bHandled = false;


      return bHandled;
    }

    public bool isAllowAdd() {
        return m_allowAdd;
    }

    public void setAllowAdd(bool allowAdd) {
      m_allowAdd = allowAdd;
    }

    /// <summary>
    /// After the base default, a choiceSetSelectionKey naming a global key with a stored value
    /// switches to the set with that key; a missing attribute or value leaves the set as is.
    /// </summary>
    public override void setValueToDefault() {
      base.setValueToDefault();

      //check selection key
      string sChoiceSetKey = getAttribute("choiceSetSelectionKey");
      if (string.IsNullOrEmpty(sChoiceSetKey))
      {
        return;
      }
      string sChoiceSetValue = ElreTroForm.getGlobalKeyValue(sChoiceSetKey);
      if (sChoiceSetValue == null)
      {
        return;
      }
      selectChoiceSet(sChoiceSetValue);
    }

    public override string getChoiceSelectionAttributes()
    {
      string sChoiceSetKey = getAttribute("choiceSetSelectionKey");
      if (string.IsNullOrEmpty(sChoiceSetKey))
      {
        return null;
      }

      string sChoiceSetValue = ElreTroForm.getGlobalKeyValue(sChoiceSetKey);
      if (sChoiceSetValue == null)
      {
        return null;
      }

      // Key and value are inserted as they are: key region with value north gives
      // choiceSetSelectionKey="region" choiceSetSelectionValue="north"; either one missing gives
      // null.
      string s = "choiceSetSelectionKey=\"" + sChoiceSetKey + "\" choiceSetSelectionValue=\"" + sChoiceSetValue + "\"";
      return s;
    }

    public void updateChoices()
    {
      if (m_SelectionKeyReferences != null)
      {
        // Both the default and the appendedFieldValues type query references with the 'value;'
        // prefix.
        string refFieldWho = "value;";
        if (m_SelectionKeyType == "appendedFieldValues")
        {
          refFieldWho = "value;";
        }
        string compoundedKey = "";
        foreach (string keyRef in m_SelectionKeyReferences)
        {
          // The separator goes in before each value once the key is non-empty, so references A and
          // B with separator '-' give 'x-y' for x and y, 'y' for empty and y, and 'x-' for x and
          // empty.
          if (!string.IsNullOrEmpty(compoundedKey))
          {
            compoundedKey += m_SelectionKeySeparator;
          }
          string sqValue = m_form.queryValue(refFieldWho + keyRef);
          if (!string.IsNullOrEmpty(sqValue))
          {
            compoundedKey += sqValue;
          }
        }
        // setValueToDefault runs only when the set actually changed, so a repeated key keeps the
        // current selection.
        if (selectChoiceSet(compoundedKey))
        {
          setValueToDefault();
        }
      }
      else
      {
        // Without references, the value of the selectOnValue field picks the set directly; an
        // empty value leaves the set unchanged.
        string refField = getAttribute("selectOnValue");
        if (!string.IsNullOrEmpty(refField))
        {
          string sValue = m_form.queryValue(refField);
          if (!string.IsNullOrEmpty(sValue))
          {
            if (selectChoiceSet(sValue))
            {
              setValueToDefault();
            }
          }
        }
      }
    }

    public void addSelectionKeyReferences(List<object> references)
    {
      m_SelectionKeyReferences = references;
    }

    /// <summary>
    /// The first set added becomes the default and its choices and validation table become active,
    /// though no set key is made current. Dictionary.Add throws on a set key already in the
    /// attribute table.
    /// </summary>
    public void addChoiceSet(string sKey, List<Object> choices, Dictionary<string, Object> validationIndexTable, string sCommand, Dictionary<string, string> attrTable)
    {
      Object[] choice = new Object[] { sKey, choices, validationIndexTable, sCommand };
      m_choiceSetAttributeTable.Add(sKey, attrTable);
      if (m_choiceSetList.Count == 0)
      {
        m_sDefaultSetKey = sKey;
        m_choices = choices;
        m_validationIndexTable = validationIndexTable;
      }
      m_choiceSetList.Add(choice);
    }

    /// <summary>
    /// Returns false only when the resolved key is already current; otherwise true, whether it
    /// found a set or had to create one.
    /// </summary>
    public virtual bool selectChoiceSet(string sKey)
    {
      // An empty key falls back to the default set key, then to 'default', but only while
      // selectOnValue is unset; with it set the key stays empty.
      if (string.IsNullOrEmpty(sKey))
      {
        //check if we have a default choice
        string selectVal = getAttribute("selectOnValue");
        if (string.IsNullOrEmpty(selectVal))
        {
          sKey = m_sDefaultSetKey;
          if (string.IsNullOrEmpty(sKey))
          {
            sKey = "default";
          }
        }
      }

      if ((m_sCurrentSetKey != null) && (sKey.Equals(m_sCurrentSetKey))) {
        return false;
      }
      
      bool bfound = false;
      for (int i = 0; i < m_choiceSetList.Count; i++) {
        Object[] setpair = (Object[]) m_choiceSetList[i];
        if (setpair[0].Equals(sKey)) {
          bfound = true;
          m_sCurrentSetKey = sKey;
          m_choices = (List<Object>) setpair[1];
          m_validationIndexTable = (Dictionary<string, Object>)setpair[2];
          break;
        }
      }

      // A non-empty unknown key gets a new empty set with an empty validation table, command and
      // attribute table, so later additions through m_choices land in it; an empty key leaves no
      // active list.
      if (!bfound) {
        if (string.IsNullOrEmpty(sKey))
        {
          m_sCurrentSetKey = sKey;
          m_choices = null;
        }
        else
        {
          m_sCurrentSetKey = sKey;
          m_choices = new List<Object>();
          Object[] setpair = new Object[] { sKey, m_choices, new Dictionary<string, Object>(), "" };
          m_choiceSetAttributeTable.Add(sKey, new Dictionary<string, string>());
          m_choiceSetList.Add(setpair);
        }
      }
      return true;
    }

    /// <summary>
    /// Selects by position; an out-of-range or already-current set returns false and changes
    /// nothing.
    /// </summary>
    public virtual bool selectChoiceSet(int Index)
    {
      if (Index < 0 || Index >= m_choiceSetList.Count)
      {
        return false;
      }
      if ((m_sCurrentSetKey != null) && (((string)((Object[])m_choiceSetList[Index])[0]).Equals(m_sCurrentSetKey)))
      {
        return false;
      }
      Object[] setpair = (Object[])m_choiceSetList[Index];
      m_sCurrentSetKey = (string)setpair[0];
      m_choices = (List<Object>)setpair[1];
      m_validationIndexTable = (Dictionary<string, Object>)setpair[2];
      return true;
    }

    public virtual int getChoiceSetCount()
    {
      return m_choiceSetList.Count;
    }

    /// <summary>
    /// Cycles to the set after the current one, wrapping from last to first: with three sets and
    /// the third current, the first is selected. Fewer than two sets return false; an unmatched
    /// current key changes nothing but still returns true.
    /// </summary>
    public virtual bool selectNextChoiceSet()
    {
      if (m_choiceSetList.Count <= 1)
      {
        return false;
      }
      for (int i = 0; i < m_choiceSetList.Count; i++)
      {
        Object[] setpair = (Object[])m_choiceSetList[i];
        if (((string) setpair[0]).Equals(m_sCurrentSetKey))
        {
          //found match
          //is it the last
          if (i == m_choiceSetList.Count - 1)
          {
            selectChoiceSet(0);
          }else{
            selectChoiceSet(i + 1);
          }
          break;
        }
      }
      return true;
    }

    /// <summary>
    /// Returns null when no set key is current, the set has no attribute table, or the attribute is
    /// absent.
    /// </summary>
    public string getChoiceSetAttribute(string sAttributeKey)
    {
      String val = null;
      if (!string.IsNullOrEmpty(m_sCurrentSetKey))
      {
        object attrObject;
        if (m_choiceSetAttributeTable.TryGetValue(m_sCurrentSetKey, out attrObject))
        {
          Dictionary<string, string> attrTable = attrObject as Dictionary<string, string>;
          if (attrTable != null)
          {
            attrTable.TryGetValue(sAttributeKey, out val);
          }
        }
      }
      return val;
    }

    /// <summary>
    /// Gives the index of the current set in m_choiceSetList, but only when that set has a
    /// non-empty command label; otherwise -1.
    /// </summary>
    public override int getSelectedAdditionAction()
    {
      if (m_choiceSetList.Count == 0)
      {
        return -1;
      }
      for (int i = 0; i < m_choiceSetList.Count; i++)
      {
        Object[] setpair = (Object[])m_choiceSetList[i];
        if (!string.IsNullOrEmpty((string) setpair[3]))
        {
          string thisSetKey = (string) setpair[0];
          if (thisSetKey.Equals(m_sCurrentSetKey))
          {
            return i;
          }
        }
      }
      return -1;
    }

    public override int getAdditionalActionCount()
    {
      return m_choiceSetList.Count;
    }

    public override List<string[]> getAdditionalActions(bool bReturnAllActions)
    {
      // Each action is {name, label, argument}; 'addNew' comes first when adding is allowed,
      // labelled by addCommand or 'Add New Item'.
      List<string[]> actions = new List<string[]>();

      if (m_allowAdd)
      {
        String sAddCmd = getAttribute("addCommand");
        if (string.IsNullOrEmpty(sAddCmd))
        {
          sAddCmd = "Add New Item";
        }
        string[] cmd = new string[] { "addNew", sAddCmd, null };
        actions.Add(cmd);
      }

      // Set-switch actions appear for sets with a command label when there are at least two sets,
      // or at least one when all actions are asked for; the current set is left out unless
      // bReturnAllActions is true.
      if (m_choiceSetList.Count > 1 || (bReturnAllActions && m_choiceSetList.Count > 0))
      {
        for (int i = 0; i < m_choiceSetList.Count; i++)
        {
          Object[] setpair = (Object[])m_choiceSetList[i];
          if (!string.IsNullOrEmpty((string)setpair[3]))
          {
            string sKey = (string) setpair[0];
            if (bReturnAllActions || !sKey.Equals(m_sCurrentSetKey))
            {
              string[] action = new string[] { "selectChoiceSet", (string)setpair[3], sKey };
              actions.Add(action);
            }
          }
        }

      }
      
      return actions;
    }

    /// <summary>
    /// Only 'selectChoiceSet' is handled here: slot 2 holds the set key, and the list is rebuilt
    /// before the group display refreshes so pending additions are merged into the new set.
    /// </summary>
    public override void performAction(string[] saAction)
    {
      if ((saAction[0]).Equals("selectChoiceSet"))
      {
        this.selectChoiceSet(saAction[2]);
        this.populateList();
        m_form.refereshGroupDisplay();
      }
    }

    public override void afterSubmission()
    {
      base.afterSubmission();

      // In whittle mode a submitted non-empty value is recorded and its choice removed from
      // m_choices at the current index. The recorded value is m_sValue, the key, which
      // removeWhittledValues later compares with slot 0.
      if (m_isWhittleMode)
      {
        //any valid value gets added to a whittle list and removed from the reference list
            
        string sValue = getValueDisplay();
        if (!string.IsNullOrEmpty(sValue))
        {
          addToWhittleValueList(sValue);

          //remove value from choices
          int index = this.getCurrentIndexValue();
          m_choices.RemoveAt(index);

          populateList();
        }
      }
    }

    public void removeWhittledValues() {
        // As defined here getWhittledValueList returns null, so nothing is removed unless an
        // override supplies the list. m_choices then refers to a new filtered list, apart from the
        // one stored for the set in m_choiceSetList.
        if (m_isWhittleMode) {
          //any whittled values should be removed from the list on entry
          List<object> whittledList = getWhittledValueList();
          if (whittledList != null && whittledList.Count > 0) {
            List<Object> newChoices = new List<object>();
            for (int i=0; i<m_choices.Count; i++) {
              Object[] choice = (Object[]) m_choices[i];
              string sKeyVal = (string)choice[0];
              if (!whittledList.Contains(sKeyVal)) {
                newChoices.Add(choice);
              }
            }
            m_choices = newChoices;
          }
        }
    }

    public virtual void addToWhittleValueList(string sValue)
    {
      
    }

    public virtual List<Object> getWhittledValueList()
    {
      return null;
    }


    public override string getValueDisplay()
    {
      if (null != m_sValue)
      {
        return m_sValue;
      }
      else
      {
        return "";
      }
    }

    /// <summary>
    /// Looks up rules for the other field under form id, template id and field id joined by '_'
    /// (form 3, template 7, field 12 give '3_7_12'), picks the rule for this field's current key
    /// and validates the other field's display value with it; '' when no rule applies.
    /// </summary>
    public string validateForCurrentIndex(ElreTroField field)
    {
      string sValidationMessage = "";

      string sFieldKey = field.getForm().getId() + "_" + field.getTemplateId() + "_" + field.getId();
      // The form stores each field key's rules as a table of ValidationRequirement by choice value;
      // a key or value without rules gives no message.
      Object oTable = null;
      m_validationIndexTable.TryGetValue(sFieldKey, out oTable);
      Dictionary<string, ValidationRequirement> indexedValidationtable = oTable as Dictionary<string, ValidationRequirement>;
      if (indexedValidationtable != null)
      {
        string sCurrentIndex = getValueDisplay();
        ValidationRequirement valReq = null;
        indexedValidationtable.TryGetValue(sCurrentIndex, out valReq);
        if (valReq != null)
        {
          sValidationMessage = valReq.Validate(field.getValueDisplay());
        }
      }
      return sValidationMessage;
    }



    /// <summary>
    /// Returns slot 3 of the selected choice, or '' when nothing is selected or no list is active.
    /// </summary>
    public override string getType() 
    {
     String type = "";
     if (m_choices != null)
     {
        int i = getCurrentIndexValue();
        if (m_choices.Count > i && i >= 0)
        {
           Object[] sel = (Object[])m_choices[i];
           type = (string) sel[3];
        }
     }
     return type;
    }

    public override void updateChoiceSet()
    {
    }

    public override void LeaveForm(bool bDiscardChanges)
    {
      // Only a discarded form drops this field's temporary additions and clears its global key to
      // null.
      if (!bDiscardChanges)
      {
        return;
      }

      ListAddStore listAdd = new ListAddStore();

      listAdd.DeleteTemporaryListAdditions(getForm().getId(), getTemplateId(), getId());
      if (!string.IsNullOrEmpty(m_GlobalValueIdKey))
      {
        ElreTroForm.saveGlobalKeyValue(m_GlobalValueIdKey, null);
      }
    }

    public override void EnterForm(bool bDiscardPreviousChanges)
    {
      // Starting over discards temporary additions left from an earlier visit; unlike LeaveForm,
      // the global key is left as is.
      if (!bDiscardPreviousChanges)
      {
        return;
      }

      ListAddStore listAdd = new ListAddStore();

      listAdd.DeleteTemporaryListAdditions(getForm().getId(), getTemplateId(), getId());
      
    }

    public override void addItemToList(string sValue, string sDisplay, string sValueType, string RepeatingSequenceId, string RSSubmitXML, bool bAllowDuplicate)
    {

      // Unless duplicates are allowed, display text is compared ignoring case through ToUpper, so
      // adding 'red' beside 'Red' throws DuplicateEntryException.
      if (!bAllowDuplicate && m_choices != null)
      {
        string sKey = sDisplay.ToUpper();
        foreach (Object o in m_choices)
        {
          Object[] array = (Object[])o;
          if (((string)array[1]).ToUpper().Equals(sKey))
          {
            throw new DuplicateEntryException();
          }
        }
      }

      //allows for easy display and index retrieval
      Object[] choiceItem = new Object[9];
      choiceItem[0] = sValue;
      choiceItem[1] = sDisplay;
      choiceItem[3] = sValueType;
      choiceItem[4] = RepeatingSequenceId;

      if (m_choices == null)
      {
        m_choices = new List<object>();
      }

      m_choices.Add(choiceItem);

      ListAddStore listAddStore = new ListAddStore();

      // The addition is stored under the current set key with RepeatingSequenceId as its id, which
      // populateList later matches against slot 4 so the item is not listed twice.
      listAddStore.SaveListAddition(getForm().getId(), getTemplateId(), getId(), m_sCurrentSetKey, RepeatingSequenceId, sDisplay, true, RSSubmitXML);
    }

    public override string getIdDisplay() 
    {
      // Under ID_AND_STRING this gives the selected key (slot 0) and getSubmitValue the display
      // text (slot 1); other styles submit getValueDisplay with no id.
      if (m_SubmitStyle != ElreTroField.ListSubmissionStyles.ID_AND_STRING)
      {
        return "";
      }

      string id = "";
      int i = getCurrentIndexValue();
      if (m_choices.Count > i && i >= 0)
      {
        Object[] choice = (Object[])m_choices[i];
        id = (string)choice[0];
      }
      return id;
    }

    public override string getSubmitValue() 
    {
      if (m_SubmitStyle != ElreTroField.ListSubmissionStyles.ID_AND_STRING)
      {
        return getValueDisplay();
      }

      string sValue = "";
      int i = getCurrentIndexValue();
      if (m_choices.Count > i && i >= 0)
      {
        Object[] choice = (Object[])m_choices[i];
        sValue = (string)choice[1];
      }
      return sValue;
    }

    /// <summary>
    /// The selected choice's slot 4 id gets an 'rs_' prefix, e.g. '42' gives 'rs_42'; a choice
    /// without one gives ''.
    /// </summary>
    public override string getRepeatingSequenceSubmitValue() 
    {
      string id = "";
      int i = getCurrentIndexValue();
      if (m_choices.Count > i && i >= 0)
      {
        Object[] choice = (Object[])m_choices[i];
        id = (string)choice[4];
      }

      if (!string.IsNullOrEmpty(id))
      {
        return "rs_" + id;
      }

      return "";
    }

    /// <summary>
    /// Whatever the submit style, returns the display text (slot 1) of the selection, or '' when
    /// none is selected.
    /// </summary>
    public override string getSubmissionDisplay() 
    {
      string sValue = "";
      int i = getCurrentIndexValue();
      if (m_choices.Count > i && i >= 0)
      {
        Object[] choice = (Object[])m_choices[i];
        sValue = (string) choice[1];
      }
      return sValue;
    }

    public override void launchForm() {
        base.launchForm();
        // The returned list is discarded here, but the call still appends pending additions to
        // m_choices.
        populateList();
    }

    public virtual int getCurrentIndexValue() {
        return this.m_iCurrentIndex;
    }

    public virtual void showAdditionalInfo()
    {
    }

    public virtual void setCurrentIndexValue(int iIndex) {
      m_iCurrentIndex = iIndex;
    }
    

    public string getDefaultSetKey() {
      return this.m_sDefaultSetKey;
    }

    public void setDefaultSetKey(string defaultSetKey) {
        m_sDefaultSetKey = defaultSetKey;
    }

    public List<Object> getChoices() {
      return this.m_choices;
    }

    public void setChoices(List<Object> choices) {
      this.m_choices = choices;
    }


    public List<Object> getChoiceSetList() {
        return this.m_choiceSetList;
    }

    public bool hasAdditionalInfo() {
      return m_hasAdditionalInfo;
    }

    public void setHasAdditionalInfo(bool hasAdditionalInfo) {
      m_hasAdditionalInfo = hasAdditionalInfo;
    }

    public Dictionary<string, object> getValidationIndexTable() {
      return this.m_validationIndexTable;
    }

    public string getLastReloadValue() {
      return m_sLastReloadValue;
    }

    public void setLastReloadValue(string lastReloadValue) {
      this.m_sLastReloadValue = lastReloadValue;
    }

    public void setValidationIndexTable(Dictionary<string, object> validationIndexTable) {
      this.m_validationIndexTable= validationIndexTable;
    }

    public bool isWhittleMode() {
        return m_isWhittleMode;
    }
    
  }

  /// <summary>
  /// Thrown by addItemToList when display text repeats and duplicates are not allowed.
  /// </summary>
  class DuplicateEntryException : Exception
  {
    public DuplicateEntryException()
    {

    }
  }
}
