/*
 * Defines the abstract base for form fields: it holds a field's identity, prompt, required flag,
 * default rule, attributes and show/hide conditions, caches a value, and serializes that value
 * into the submission XML. The form is attached through setForm. Then initialize parses
 * attributes, and postInitialize applies the default through setValueToDefault, which reads and
 * saves remembered values through the form. During editing, FieldChanged and exitField record the
 * value, mark the form modified, refresh completion and notify child fields and groups.
 * checkForHide recomputes m_isHidden, and GetFieldValueXmlNode assembles the output from the value
 * hooks that subclasses override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using System.Diagnostics;
using Windows.Storage;

namespace ElreTro
{
    /// <summary>
    /// Subclasses supply getValueDisplay, getType and the list hooks; the base versions return
    /// empty strings or null, or throw, so non-list fields reject list operations.
    /// </summary>
    public abstract class ElreTroField : ElreTro.Data.FormPageItem
    {
        public enum ViewModes { NORMAL };
        public enum ListSubmissionStyles { INDEXED, ID_AND_STRING };
            protected ListSubmissionStyles m_SubmitStyle;
        /// <summary>
        /// Selects how setValueToDefault fills the field; LASTKNOWNUSER and LASTKNOWNFORM share one
        /// form lookup, and LASTKNOWNFORMASTERLIST and SELECTBYGLOBALKEY share another.
        /// </summary>
        public enum DefaultTypes { NONE, SPECIFICVALUE, LASTKNOWNSTORE , LASTKNOWNUSER, LASTKNOWNFORM, CURRENTDATE, LASTKNOWNFORMASTERLIST, SELECTBYGLOBALKEY };
        public object VisualParent;

        public void SetSubmitStyle(ListSubmissionStyles Style)
        {
            m_SubmitStyle = Style;
        }

        /// <summary>
        /// Filled by addChildField and addChildGroup; exitField notifies every entry through
        /// updateChildren.
        /// </summary>
        protected List<ElreTroField> m_childFields = new List<ElreTroField>();
        protected List<ElreTroFieldGroup> m_childGroups = new List<ElreTroFieldGroup>();
        protected Dictionary<String, String> m_attributes = new Dictionary<String, String>();
        protected Dictionary<String, String> m_additionalAttributes = new Dictionary<String, String>();
        protected ElreTroForm m_form;
        protected ElreTroFieldGroup m_group;
        protected ElreTroField m_parentField;
        protected long m_iTemplateId;
        protected long m_iId;
        protected String m_sPrompt;
        protected Boolean m_isRequired;
        /// <summary>
        /// True until exitField runs, and set back to true by reset.
        /// </summary>
        protected Boolean m_isFirstDisplay = true;
        protected DefaultTypes m_DefaultType;
        protected Boolean m_bUseTSDefault;
        protected String m_sDefaultValue;
        public bool m_bVisible = true;
        /// <summary>
        /// Computed by checkForHide; a hidden field skips the required check in validate and writes
        /// an empty Value element.
        /// </summary>
        protected Boolean m_isHidden;
        /// <summary>
        /// When true, GetFieldValueXmlNode inserts getSubmitValue without escaping, so the subclass
        /// must already produce valid XML text.
        /// </summary>
        protected Boolean m_xmlFormattedValue;
        /// <summary>
        /// Result of checkCompleted, refreshed on each exitField and cleared by reset.
        /// </summary>
        protected Boolean m_isCompleted;
        /// <summary>
        /// Holds -1 until setValidationIndexFieldId assigns an id; the app id below follows the
        /// same rule.
        /// </summary>
        protected long m_iValidationIndexFieldId = -1;
        protected long m_iValidationIndexAppId = -1;
        protected IndexedListElreTroField m_validationIndexField;
        /// <summary>
        /// Parsed from the clearLevel attribute in initialize; stays 0 when the attribute is
        /// absent.
        /// </summary>
        protected int m_iClearLevel;
        /// <summary>
        /// Compared against the layout passed to checkForHide; a match hides the field before the
        /// show and hide lists are evaluated.
        /// </summary>
        protected string m_HideForLayout;
        protected String m_DefaultGlobalKey; // If using default type of select by global key
        protected RepeatingSequence m_repeatingSequence;
        protected List<KeyedList> m_keyedListListenerList = new List<KeyedList>();
        protected ShowHideField m_ShowHideDelegate;
        protected ShowWaitScreenType m_ShowWaitScreenDelegate;
        /// <summary>
        /// Called by FieldChanged with this field after each change.
        /// </summary>
        protected UpdateUIForListSelection m_UpdateUIDelegate;
        protected bool m_bIsMasterList;
        public string ListFilterAlwaysShow;
        public string ListFilterFilterContentType;
        public string ListFilterSourceContentType;
        public string ListFilterSourceField;
        public string ListFilterType;
        protected string m_sCurrentStoreKey;
        /// <summary>
        /// Holds the last string given to setValue or setValueFromDisplay; getValue prefers it when
        /// it is a non-empty string.
        /// </summary>
        protected object m_CachedValue;

        /// <summary>
        /// The prompt is passed to the base as both of its arguments and is also stored in
        /// m_sPrompt through setPrompt.
        /// </summary>
        public ElreTroField(long iTemplateId, long iId, String sPrompt, bool isRequired)
            : base(sPrompt, sPrompt)
        {
            setTemplateId(iTemplateId);
            setId(iId);
            setPrompt(sPrompt);
            setRequired(isRequired);
        }
    
        public void SetShowHideDelegate(ShowHideField TheFunction)
        {
            m_ShowHideDelegate = TheFunction;
        }


        public void SetShowWaitScreenDelegate(ShowWaitScreenType TheFunction)
        {
            m_ShowWaitScreenDelegate = TheFunction;
        }


        public void SetUpdateUIDelegate(UpdateUIForListSelection TheDelegate)
        {
            m_UpdateUIDelegate = TheDelegate;
        }

        public UpdateUIForListSelection GetUpdateUIDelegate()
        {
            return m_UpdateUIDelegate;
        }

        /// <summary>
        /// The flag is updated before the delegate runs, and asking for the current state again
        /// neither calls the delegate nor changes anything.
        /// </summary>
        public virtual void SetVisible(bool bVisible)
        {
            if (bVisible != m_bVisible)
            {
                m_bVisible = bVisible;
                if (m_ShowHideDelegate != null)
                {
                    m_ShowHideDelegate(bVisible);
                }
            }
        }


        /// <summary>
        /// Does nothing until SetShowWaitScreenDelegate supplies a handler.
        /// </summary>
        public void ShowWaitScreen(String Message, bool bShow)
        {
            if (m_ShowWaitScreenDelegate != null)
            {
                m_ShowWaitScreenDelegate(Message, bShow);
            }
        }

        public void setDefaultGlobalKey(string Value)
        {
            m_DefaultGlobalKey = Value;
        }
       
        public string getDefaultGlobalKey()
        {
           return m_DefaultGlobalKey;
        }

        public virtual int getSelectedAdditionAction()
        {
            return -1; // Only for list additions
        }
 
        public virtual int getAdditionalActionCount()
        {
            return -1;
        }

        /// <summary>
        /// Base versions report no addition actions: counts of -1 and a null list, which
        /// GetFieldValueXmlNode treats as having no AdditionalAttributes block.
        /// </summary>
        public virtual List<string[]> getAdditionalActions(bool bReturnAllActions)
        {
            return null;
        }

        public virtual void UseTSDefault( bool bUse)
        {
            m_bUseTSDefault = bUse;
        }

        /// <summary>
        /// Only date and date-time fields receive the literal "currentDate" token as their value;
        /// for any other field type the current value is left untouched.
        /// </summary>
        private void setValueToCurrentDate()
        {
            if (!(this is DateElreTroField ||this is DateTimeElreTroField))
            {
                return;
            }
            setValue("currentDate", false);
        }

        public void SetAsMasterList(bool bSet)
        {
            m_bIsMasterList = bSet;
        }

        public bool IsMasterList()
        {
            return m_bIsMasterList;
        }

        /// <summary>
        /// Needs m_form set, because the TS branch and the last-known branches call it without a
        /// null check. With UseTSDefault on, the remembered value wins over m_DefaultType and the
        /// method returns before saving it back. Otherwise the chosen value is saved to the form as
        /// the new remembered value at the end.
        /// </summary>
        public virtual void setValueToDefault()
        {

            if ( m_bUseTSDefault )
            {
                string value = m_form.getLastTSFieldValue(this);
                // A missing remembered value becomes an empty string, which clears the field.
                setValue(value == null ? "" : value, false);
                return;
            }
            switch (m_DefaultType)
            {

                case DefaultTypes.LASTKNOWNUSER:
                case DefaultTypes.LASTKNOWNFORM:
                    string value = m_form.getLastFieldValue(this);
                    setValue(value == null ? "" : value, false);
                    break;
                case DefaultTypes.LASTKNOWNSTORE:
                    value = m_form.getLastStoreFieldValue(this);
                    setValue(value == null ? "" : value, false);
                    break;
                case DefaultTypes.LASTKNOWNFORMASTERLIST:
                case DefaultTypes.SELECTBYGLOBALKEY:
                    // Unlike the other lookups, a null result keeps whatever value the field
                    // already has.
                    value = m_form.getLastMasterGlobalFieldValue(this);
                    if ( value != null )
                    {
                        setValue(value, false);
                    }
                    break;
                case DefaultTypes.SPECIFICVALUE:
                    // m_sDefaultValue may be null, and it is passed on as is.
                    setValue(m_sDefaultValue, false);
                    break;
                case DefaultTypes.CURRENTDATE:
                    setValueToCurrentDate();
                    break;
                // NONE lands here and empties the field.
                default:
                    setValue("", false);
                    break;
            }
            // This save runs after every branch above, including a global-key lookup that left the
            // value unchanged.
            ElreTroForm form = this.getForm();
            if ( form != null )
            {
                TombstoneStore store = new TombstoneStore();
                form.saveLastTSFieldValue(this);
            }
        }

        public String getHideForLayout()
        {
            return m_HideForLayout;
        }

        /// <summary>
        /// Returns false for a null or empty layout. Otherwise it is a case-sensitive
        /// string.Compare match, so a null m_HideForLayout never matches a non-empty layout.
        /// </summary>
        public Boolean IsHideForLayout(string LayoutType)
        {

            if (string.IsNullOrEmpty(LayoutType))
            {
                return false;
            }

            return (string.Compare(m_HideForLayout, LayoutType) == 0);
        }

        public void setHideForLayout(string HideForLayout)
        {
            this.m_HideForLayout = HideForLayout;
        }

        /// <summary>
        /// Repeating-sequence notifications are accepted but do nothing in the base class, and
        /// rsValidateForType reports no error with an empty string.
        /// </summary>
        public void rsItemAdded(RepeatingSequence repeatingSequence, RepeatingSequenceItem item)
        {
        }

        public void rsItemEdited(RepeatingSequence repeatingSequence, RepeatingSequenceItem item, String sReferenceId)
        {
        }

        public void rsItemDeleted(RepeatingSequence repeatingSequence, RepeatingSequenceItem item, String sReferenceId)
        {
        }
        
        public string rsValidateForType(RepeatingSequence repeatingSequence)
        {
            return "";
        }

 
        public override String ToString()
        {
            return "";
        }

        /*
         * Default behaviors
         */
        
        public virtual void ActionOnSubmit()
        {
        }

        public virtual String getValueDisplay()
        {
            return "";
        }

        public virtual String getIdDisplay()
        {
            return ""; 
        }

        /* Return the value of the field to be submitted */
        public virtual string getSubmitValue()
        {
            return getValueDisplay();
        }


        /// <summary>
        /// Only a visible, required field with an empty display value fails. For prompt Name the
        /// error is "Name" in quotes followed by " is a required field." and the result is false.
        /// Hidden fields always pass.
        /// </summary>
        public Boolean validate(out String Error)
        {
            Error = "";
            String sValue = getValueDisplay();
            if (!m_isHidden && String.IsNullOrEmpty(sValue) && m_isRequired)
            {
                Error = "\"" + m_sPrompt + "\" is a required field.";
            }

            return String.IsNullOrEmpty(Error);     
        }

        public virtual String getType()
        {
            return null;
        }

        /// <summary>
        /// Throws for any field that does not override it, as addItemToList below does.
        /// </summary>
        public virtual void updateChoiceSet()
        {
            throw new Exception("Attempt to update choice set from for a non-list field");
        }

        public virtual void Focus(FocusState State)
        {
        }

        public virtual void addItemToList(String sValue, String sDisplay, String sValueType, string RepeatingSequenceId, string RSSubmitXML, bool bAllowDuplicate)
        {
            throw new Exception("Attempt to add item to list for a non-list field");
        }

        public virtual string getChoiceSelectionAttributes()
        {
            return "";
        }

        public virtual string getRepeatingSequenceSubmitValue()
        {
            return "";
        }

        /// <summary>
        /// Wraps the sequence's inner XML in a RepeatingSequence element, or returns an empty
        /// string when no sequence is attached.
        /// </summary>
        public virtual String getRepeatingSequenceXML()
        {
            String sResult = "";
            if (m_repeatingSequence != null)
            {
                sResult += "<RepeatingSequence>";
                sResult += m_repeatingSequence.getInnerXml();
                sResult += "</RepeatingSequence>";
            }
            return sResult;
        }

        /**
         * Generates the XML node to be included in the submission file.
         */
        public virtual String GetFieldValueXmlNode()
        {
            // For template 5, id 7 and no contactFieldId attribute, the output starts <Field
            // templateId="5" id="7"><Value>. It continues with the value, </Value>, any repeating
            // sequence XML, an optional AdditionalAttributes block and </Field>.
            String sResult = "";

            sResult += "<Field templateId=\"" + m_iTemplateId + "\" id=\"" + m_iId + "\"";

            String attr;
            attr = getAttribute("contactFieldId");
            if (!StringUtils.isEmpty(attr))
            {
                sResult += " contactFieldId=\"" + attr + "\"";
            }
            sResult += ">";
            sResult += "<Value";
            // listItemIds is written only when getIdDisplay returns text, which the base version
            // never does.
            String sIdDisplay = getIdDisplay();
            if (!String.IsNullOrEmpty(sIdDisplay))
            {
                sResult += " listItemIds=\"" + sIdDisplay + "\"";
            }
            // The selection attributes string is inserted raw between spaces, so it must already
            // be attribute text in name="value" form.
            String sSelectionAttributes = getChoiceSelectionAttributes();
            if (!String.IsNullOrEmpty(sSelectionAttributes))
            {
                sResult += " " + sSelectionAttributes + " ";
            }
            sResult += ">";
            // The repeating sequence value is always escaped; the plain submit value is escaped
            // only when the field is not flagged as XML-formatted.
            String value = XMLUtils.formatXmlString(getRepeatingSequenceSubmitValue());
            string sSubmitValue = getSubmitValue();
            if (!isXmlFormattedValue())
            {
                sSubmitValue = XMLUtils.formatXmlString(sSubmitValue);
            }
            // Hidden fields, and fields in a hidden group, keep an empty Value element. The group
            // is consulted only when the field itself is visible, and at that point getGroup must
            // not return null.
            if ( !isHidden() && !getGroup().isHidden())
            {
            // A non-empty repeating sequence value replaces the ordinary submit value.
            if (String.IsNullOrEmpty(value))
            {
                sResult += sSubmitValue;
            }
            else
            {
                sResult += value;
            }
            }
            sResult += "</Value>";
            sResult += getRepeatingSequenceXML();
            // Each action is a pair: its first entry becomes the attribute name as given, and its
            // second is escaped as the element text.
            List<string[]> saAdditionalActions = getAdditionalActions(false);
            if (saAdditionalActions != null && saAdditionalActions.Count > 0)
            {
                sResult += "<AdditionalAttributes>";
                for (int i = 0; i < saAdditionalActions.Count; i++)
                {
                    string[] saAction = saAdditionalActions[i];
                    sResult += "<Attribute name=\"";
                    sResult += saAction[0];
                    sResult += "\">";
                    sResult += XMLUtils.formatXmlString(saAction[1]);
                    sResult += "</Attribute>";
                }
                sResult += "</AdditionalAttributes>";
            }
            sResult += "</Field>";
            return sResult;
        }

        public List<String[]> getShowOnFieldList()
        {
            return m_showOnFieldList;
        }

        public void setShowOnFieldList(List<String[]> showOnFieldList)
        {
            this.m_showOnFieldList = showOnFieldList;
        }

        public List<String[]> getHideOnFieldList()
        {
            return m_hideOnFieldList;
        }

        public void setHideOnFieldList(List<String[]> hideOnFieldList)
        {
            this.m_hideOnFieldList = hideOnFieldList;
        }

        public Dictionary<string,object[]> getChoiceSet()
        {
            return null;
        }


        /// <summary>
        /// Returns the field to its first-display, not-completed state and resets any repeating
        /// sequence; the cached value and the hidden flag keep their current values.
        /// </summary>
        public virtual void reset()
        {
            m_isFirstDisplay = true;
            m_isCompleted = false;
            if (m_repeatingSequence != null)
            {
                m_repeatingSequence.reset();
            }
        }


        public virtual void Clear()
        {
        }


        /*
         * Accessors and mutators
         */

        public long getId()
        {
            return m_iId;
        }

        public void setId(long id)
        {
            this.m_iId = id;
        }

        public Boolean isRequired()
        {
            return m_isRequired;
        }

        public void setRequired(Boolean isRequired)
        {
            this.m_isRequired = isRequired;
        }

        public String getPrompt()
        {
            return m_sPrompt;
        }

        public void setPrompt(String prompt)
        {
            this.m_sPrompt = prompt;
        }

        public ElreTroForm getForm()
        {
            return m_form;
        }

        public void setForm(ElreTroForm form)
        {
            this.m_form = form;
        }

        public virtual String getDefaultValue()
        {
            return m_sDefaultValue;
        }

        public virtual void setDefaultValue(String defaultValue)
        {
            this.m_sDefaultValue = defaultValue;
        }

        public ElreTroFieldGroup getGroup()
        {
            return m_group;
        }

        public void setGroup(ElreTroFieldGroup group)
        {
            this.m_group = group;
        }

        public long getTemplateId()
        {
            return m_iTemplateId;
        }

        public void setTemplateId(long templateId)
        {
            this.m_iTemplateId = templateId;
        }

        public Dictionary<String, String> getAttributes()
        {
            return m_attributes;
        }

        /// <summary>
        /// getAttribute and setAttribute both cope with a null dictionary here: the first returns
        /// null and the second creates a new dictionary.
        /// </summary>
        public void setAttributes(Dictionary<String, String> attributes)
        {
            this.m_attributes = attributes;
        }

        public Boolean isHidden()
        {
            return m_isHidden;
        }

        public void setHidden(Boolean isHidden)
        {
            this.m_isHidden = isHidden;
        }

        public ElreTroField getParentField()
        {
            return m_parentField;
        }

        public void setParentField(ElreTroField parentField)
        {
            this.m_parentField = parentField;
        }

        public Dictionary<String, String> getAdditionalAttributes()
        {
            return m_additionalAttributes;
        }

        public Boolean isXmlFormattedValue()
        {
            return m_xmlFormattedValue;
        }

        public void setXmlFormattedValue(Boolean xmlFormattedValue)
        {
            this.m_xmlFormattedValue = xmlFormattedValue;
        }

        public long getValidationIndexFieldId()
        {
            return m_iValidationIndexFieldId;
        }

        public void setValidationIndexFieldId(long validationIndexFieldId)
        {
            this.m_iValidationIndexFieldId = validationIndexFieldId;
        }

        public long getValidationIndexAppId()
        {
            return m_iValidationIndexAppId;
        }

        public void setValidationIndexAppId(long validationIndexAppId)
        {
            this.m_iValidationIndexAppId = validationIndexAppId;
        }

        public IndexedListElreTroField getValidationIndexField()
        {
            return m_validationIndexField;
        }

        public void setValidationIndexField(IndexedListElreTroField validationIndexField)
        {
            this.m_validationIndexField = validationIndexField;
        }

        /*
         * Helper accessors
         */

        public Boolean isFirstDisplay()
        {
            return m_isFirstDisplay;
        }

        public DefaultTypes getDefaultType()
        {
            return m_DefaultType;
        }

        public void setDefaultType(DefaultTypes defaultType)
        {
            this.m_DefaultType = defaultType;
        }



        public RepeatingSequence getRepeatingSequence()
        {
            return m_repeatingSequence;
        }

        public virtual void setRepeatingSequence(RepeatingSequence repeatingSequence)
        {
            this.m_repeatingSequence = repeatingSequence;
        }

        public int getClearLevel()
        {
            return m_iClearLevel;
        }

        public void setClearLevel(int clearLevel)
        {
            this.m_iClearLevel = clearLevel;
        }

        public string getCurrentStoreKey()
        {
            return m_sCurrentStoreKey;
        }

        public void setCurrentStoreKey(string currentStoreKey)
        {
            this.m_sCurrentStoreKey = currentStoreKey;
        }

        /*
         * Misc.
         */

        public virtual void initialize()
        {
            // A non-numeric clearLevel makes int.Parse throw a FormatException.
            String sClearLevel = getAttribute("clearLevel");
            if (!String.IsNullOrEmpty(sClearLevel))
            {
                m_iClearLevel = int.Parse(sClearLevel);
            }
        }

        public Boolean isStandAlone()
        {
            // True only for "true" after trimming, in any letter case; a missing attribute gives
            // false.
            String sStandAlone = getAttribute("standAlone");
            return (sStandAlone != null && sStandAlone.Trim().ToLower().Equals("true"));
        }

        public virtual void postInitialize()
        {
            // Applies the default after initialization, so attributes and the form must already be
            // in place.
            setValueToDefault();
        }

        public virtual void setValue(String sValue, Boolean bValueFromUI)
        {
            // The base class only caches the string; subclasses that keep their own value override
            // this.
            m_CachedValue = sValue;
        }

        /// <summary>
        /// The current value's entries; list fields join their selections with ';'.
        /// </summary>
        public virtual string[] getSelectedValues()
        {
            // For "a;b" the result is {"a","b"}; an empty or null value gives an empty array
            // rather than one empty entry.
            string sValue = getValue();
            return String.IsNullOrEmpty(sValue) ? new string[0] : sValue.Split(';');
        }

        public virtual String getValue()
        {
            // An empty or non-string cached value falls back to getValueDisplay.
            if (m_CachedValue is string && !String.IsNullOrEmpty((string)m_CachedValue))
            {
                return (string)m_CachedValue;
            }
            return getValueDisplay();
        }

        public virtual void setValueFromDisplay(String sValue, Boolean bValueFromUI)
        {
            m_CachedValue = sValue;
        }

        public void addKeyedListListener(KeyedList keyedList)
        {
            m_keyedListListenerList.Add(keyedList);
        }

        public virtual void performAction(String[] saAction)
        {
        }

        public void setType(String sType)
        {
        }

        public virtual void enterField()
        {
        }
        /// <summary>
        /// Re-applies the default only when the change came from a master list or from no field at
        /// all, and only for the LASTKNOWNFORMASTERLIST rule without the TS default.
        /// SELECTBYGLOBALKEY is not refreshed here.
        /// </summary>
        public virtual void UpdateField(ElreTroField AfterField, ElreTroField FromField)
        {
            if (FromField == null || FromField.IsMasterList())
            {
                if (!m_bUseTSDefault && m_DefaultType == DefaultTypes.LASTKNOWNFORMASTERLIST)
                {
                    setValueToDefault();
                }
            }
        }
        /// <summary>
        /// Saves the new value as the form's remembered value, marks the form modified the first
        /// time, then lets the UI delegate refresh. Returns true when the display value is
        /// non-empty. Without a form, only the delegate call and the return value apply.
        /// </summary>
        public virtual Boolean FieldChanged()
        {
            ElreTroForm form = this.getForm();
            if (form != null)
            {
                TombstoneStore store = new TombstoneStore();
                form.saveLastTSFieldValue(this);
                if (!form.isModified())
                {
                    form.setModified();
                }
            }
             
            // The display value is read before the delegate runs, so the result reflects the value
            // as it stood at the start of the call.
            String sValueDisplay = getValueDisplay();
            if (m_UpdateUIDelegate != null)
            {
                m_UpdateUIDelegate(this);
            }
            

            return (!String.IsNullOrEmpty(sValueDisplay));
        }

        public virtual void exitField()
        {
            // Completion is computed before children are notified, so the child fields and groups
            // updated next see the fresh completion state.
            m_isFirstDisplay = false;
            m_isCompleted = checkCompleted();
            updateChildren();
        }


        public virtual void afterSubmission()
        {
        }


        public virtual String getSubmissionDisplay()
        {
            return getValueDisplay();
        }

        /// <summary>
        /// With a default of "N/A", a display of "N/A" counts as not completed and anything else
        /// counts as completed. With no default, any non-empty display counts as completed.
        /// </summary>
        private Boolean checkCompleted()
        {
            String sDefaultValue = this.getDefaultValue();
            if (!String.IsNullOrEmpty(sDefaultValue))
            {
                return !getValueDisplay().Equals(this.getDefaultValue());
            }
            else
            {
                return !String.IsNullOrEmpty(getValueDisplay());
            }
        }

        // Used by form to determine if this field is part of a conditional group and if it should be hidden 
        public Boolean isCompleted()
        {
            return m_isCompleted;
        }

        /// <summary>
        /// Returns null both when the key is absent and when the dictionary is null.
        /// </summary>
        public String getAttribute(String sKey)
        {
            String sResult = null;
            if (m_attributes != null && m_attributes.ContainsKey(sKey))
            {
                sResult = m_attributes[sKey];
            }
            return sResult;
        }

        public void setAttribute(String sKey, String sValue)
        {
            if (m_attributes == null)
            {
                m_attributes = new Dictionary<string, string>();
            }
            // Dictionary.Add throws an ArgumentException when the key is already present, so each
            // attribute can be set only once.
            m_attributes.Add(sKey, sValue);
        }

        public virtual void launchForm()
        {
        }

        public virtual void exitForm()
        {
        }

        public virtual void LeaveForm(bool bDiscardChanges)
        {
        }
        public virtual void EnterForm(bool bDiscardPreviousChanges)
        {
        }
        public void addChildField(ElreTroField field)
        {
            m_childFields.Add(field);
        }

        public void addChildGroup(ElreTroFieldGroup group)
        {
            m_childGroups.Add(group);
        }

        /// <summary>
        /// Children are notified in insertion order, fields before groups.
        /// </summary>
        protected void updateChildren()
        {
            for (int i = 0; i < m_childFields.Count; i++)
            {
                ElreTroField childField = m_childFields[i];
                childField.updateForParent();
            }
            for (int i = 0; i < m_childGroups.Count; i++)
            {
                ElreTroFieldGroup childGroup = m_childGroups[i];
                childGroup.updateForParent();
            }
        }

        public void updateForParent()
        {
        }


        public static List<string> getValueList(string sList)
        {
            List<string> valueList = new List<string>();
            if (!StringUtils.isEmpty(sList))
            {
                // Backslash, pipe and semicolon all act as separators, and empty pieces are kept:
                // "a|b;;c" gives a, b, an empty string and c.
                string[] saValues = sList.Split(new char[] { '\\', '|', ';' });
                for (int i = 0; i < saValues.Length; i++)
                {
                    valueList.Add(saValues[i]);
                }
            }
            return valueList;
        }

        public String getFieldKey()
        {
            // Template id 5 and id 7 give "5_7".
            return string.Format("{0}_{1}", getTemplateId(), getId());
        }

        protected List<String[]> m_showOnFieldList;
        protected List<String[]> m_hideOnFieldList;

        /// <summary>
        /// Keeps the checkbox at EitherOrItem mutually exclusive with all the others after the box
        /// at LastItemChecked was toggled. Returns true only when it changed some other entry in
        /// bChecks. Indexes outside the array throw.
        /// </summary>
        public static bool EitherOrCheck(int EitherOrItem, int LastItemChecked, ref bool[] bChecks)
        {
            bool bOperationWasEitherOr = false;

            // When the exclusive box was toggled, unchecking it changes nothing and checking it
            // clears every other box. With {true,false,true}, EitherOrItem 2 and LastItemChecked
            // 2, the array becomes {false,false,true} and the result is true.
            if (LastItemChecked == EitherOrItem)
            {

                if (bChecks[EitherOrItem] == false)
                {
                    return false;
                }
                else
                {
                    // Clear all others
                    for (int i = 0; i < bChecks.Length; i++)
                    {
                        if (i != EitherOrItem && bChecks[i] == true)
                        {
                            bOperationWasEitherOr = true;
                            bChecks[i] = false;
                        }
                    }
                    return (bOperationWasEitherOr);
                }
            }

            // When another box was toggled, unchecking it changes nothing and checking it clears
            // the exclusive box. With {true,false,true}, EitherOrItem 2 and LastItemChecked 0,
            // index 2 is cleared and the result is true.
            if ( bChecks[LastItemChecked] == false)
            {
                return false;
            }

            if (bChecks[EitherOrItem] == true)
            {
                bChecks[EitherOrItem] = false;
                return (true);
            }
            
            return (false);
        }

        /*
         * Conditional show/hide
         */
        public void checkForHide(String LayoutType)
        {
            // The layout rule sets the starting state. A non-empty show list can then override it
            // either way, and the hide list runs only while the field is still visible.
            m_isHidden = IsHideForLayout(LayoutType);

            // A keyed list whose hideOnEmpty attribute is true (trimmed, in any case) refreshes
            // its choices and is hidden only when it has none. The show and hide lists are then
            // skipped, so a non-empty list keeps the layout result.
            if (this is KeyedList)
            {
                KeyedList me = (KeyedList)this;
                string sHideOnEmpty = getAttribute("hideOnEmpty");
                if (sHideOnEmpty != null && sHideOnEmpty.Trim().ToUpper().Equals("TRUE"))
                {
                    me.updateChoices();
                    if (me.isEmpty())
                    {
                        m_isHidden = true;
                    }
                    return;
                }
            }

            // First do show on
            if (m_showOnFieldList != null && m_showOnFieldList.Count > 0)
            {
                bool bHiddenBecauseNoneMatch = true; // Shown as soon as one show condition matches
                // Each entry holds a mode ("value" or "type"), a target written as two numbers
                // joined by '_', and options separated by '|'. Any other mode yields no value and
                // never matches.
                for (int i = 0; i < m_showOnFieldList.Count; i++)
                {
                    String[] saCheckParams = m_showOnFieldList[i];

                    // Get the field that must be selected/have type
                    String[] saTarget = saCheckParams[1].Split('_');
                    // The first number is taken as the id and the second as the template id; a
                    // malformed target throws here.
                    long id = long.Parse(saTarget[0]);
                    long templateId = long.Parse(saTarget[1]);
                    ElreTroField targetField = m_form.getFieldByIds(id, templateId);

                    // A target the form cannot find leaves this entry unmatched.
                    if (targetField != null)
                    {


                        //E.g showOnFromField="value|type,criteria|NEPHROLOGY;TRANSPLANT,
                        String[] saShowOptions = saCheckParams[2].Split(new char[] { '|' });

                        string sTargetFieldValue = null;
                        if (saCheckParams[0] == "value")
                        {
                            sTargetFieldValue = targetField.getValueDisplay();
                        }
                        else if (saCheckParams[0] == "type")
                        {
                            sTargetFieldValue = targetField.getType();
                        }

                        if (!string.IsNullOrEmpty(sTargetFieldValue))
                        {
                            // A multi-valued target is split on ';' and matches when any of its
                            // values equals any option: options NEPHROLOGY|TRANSPLANT against
                            // CARDIOLOGY;TRANSPLANT show the field.
                            String[] saValues = sTargetFieldValue.Split(new char[] { ';' });
                            for (int j = 0; j < saShowOptions.Length; j++)
                            {
                                foreach (string sValue in saValues)
                                {
                                    if ((saShowOptions[j] != null) && (saShowOptions[j] == sValue))
                                    {
                                        bHiddenBecauseNoneMatch = false;
                                        break;
                                    }
                                }
                            }

                        }
                    }

                    if (!bHiddenBecauseNoneMatch)
                    {
                        break;
                    }
                }
                // With a non-empty show list this replaces the layout result, so a layout-hidden
                // field becomes visible again when a condition matches.
                m_isHidden = (bHiddenBecauseNoneMatch);
            }




            // Then do hide on
            if (!m_isHidden)
            {
                if (m_hideOnFieldList != null && m_hideOnFieldList.Count > 0)
                {
                    bool bShouldHide = false; // Hide if any selected
                    for (int i = 0; i < m_hideOnFieldList.Count; i++)
                    {
                        // Targets are resolved and values compared exactly as in the show list
                        // above.
                        String[] saCheckParams = m_hideOnFieldList[i];

                        // Get the field that must not be selected/have type
                        String[] saTarget = saCheckParams[1].Split('_');
                        long id = long.Parse(saTarget[0]);
                        long templateId = long.Parse(saTarget[1]);
                        ElreTroField targetField = m_form.getFieldByIds(id, templateId);

                        if (targetField != null)
                        {


                            String[] saHideOptions = saCheckParams[2].Split(new char[] { '|' });

                            string sTargetFieldValue = null;
                            if (saCheckParams[0].Equals("value"))
                            {
                                sTargetFieldValue = targetField.getValueDisplay();
                            }
                            else if (saCheckParams[0].Equals("type"))
                            {
                                sTargetFieldValue = targetField.getType();
                            }

                            if (!string.IsNullOrEmpty(sTargetFieldValue))
                            {
                                String[] saValues = sTargetFieldValue.Split(new char[] { ';' });
                                for (int j = 0; j < saHideOptions.Length; j++)
                                {
                                    foreach (string sValue in saValues)
                                    {
                                        if ((saHideOptions[j] != null) && (saHideOptions[j] == sValue))
                                        {
                                            bShouldHide = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (bShouldHide)
                        {
                            break;
                        }

                    }

                    // Stays false when nothing matches, so the field remains visible.
                    m_isHidden = bShouldHide;
                }
            }
        }
    }
}
