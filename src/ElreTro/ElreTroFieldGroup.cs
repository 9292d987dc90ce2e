using ElreTro.Data;
using Windows.System;
using System;
using System.Collections.Generic;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;


namespace ElreTro
{
	public class ElreTroFieldGroup
	{
		protected string m_sGroupTitle;
		protected ElreTroForm m_form;
		protected ElreTroCommand[] m_commands;
		protected long m_iTemplateId;
		protected long m_iId;
		protected int m_iGroupIndex;
		protected RepeatingSequence m_repeatingSequence;
		protected int m_iRepeatingSequenceIndex;

		protected string m_GroupType;
		protected string m_Layout;
		protected string m_HideForLayout;
		protected ElreTroFieldGroup m_parentGroup;
		protected List<ElreTroFieldGroup> m_childGroups = new List<ElreTroFieldGroup>();

		protected List<string> m_currentFieldSet = new List<string>();
		protected List<ElreTroField> m_fieldList = new List<ElreTroField>();
		protected List<string[]> m_showOnFieldList;
		protected List<string[]> m_hideOnFieldList;
		protected List<string[]> m_nextNavCommandList;
		protected List<string[]> m_prevNavCommandList;

		protected List<List<string>> m_allFieldSets = new List<List<string>>();
		protected ElreTroField m_parentField;
		protected long m_iIncludedFormId;
		protected ElreTroForm m_includedForm;

		protected int m_iAtLeastRequired;
		protected bool m_isHidden = false;

		protected ShowHideGroup m_ShowHideDelegate;

		public bool validate(out string Error, out long FieldId)
		{
			// Null and empty are both folded into an empty Error so callers can treat success
			// uniformly.
			Error = validate(out FieldId);
			if( String.IsNullOrEmpty(Error) )
			{
				Error = "";
				return true;
			}
			else
				return false;
		}
		// 도우미 함수
		public void SetShowHideDelegate(ShowHideGroup TheFunction )
		{
			m_ShowHideDelegate = TheFunction;
		}
		public List<ElreTroFieldGroup> GetChildGroupList()
		{
			return m_childGroups;
		}
		public ElreTroForm getForm()
		{
			return this.m_form;
		}
		public string getGroupType() { return this.m_GroupType; }
		public void setGroupType(string Type) { this.m_GroupType = Type; }
		public ElreTroCommand[] getCommands()
		{
			return this.m_commands;
		}
		public void setCommands(ElreTroCommand[] commands)
		{
			this.m_commands = commands;
		}
		public long getTemplateId()
		{
			return this.m_iTemplateId;
		}
		public void setTemplateId(long TemplateId)
		{
			this.m_iTemplateId = TemplateId;
		}
		public string getLayout() { return this.m_Layout; }
		/// <summary>
		/// Layout is stored wrapped in '|' by setLayout, so the match is on whole tokens: with
		/// "a|bc" stored as "|a|bc|", "b" does not match but "bc" does.
		/// </summary>
		public bool CanLayout(string LayoutType)
		{
			string LayoutString = "|" + LayoutType + "|";
			// Throws if setLayout was never called, since m_Layout is then null.
			return (this.m_Layout.IndexOf(LayoutString) >= 0);
		}
		public void setLayout(string Layout)
		{
			this.m_Layout = "|";
			this.m_Layout += Layout;
			this.m_Layout += "|";
		}
		public string getHideForLayout() { return this.m_HideForLayout; }
		public bool IsHideForLayout(string LayoutType)
		{
			if (String.IsNullOrEmpty(LayoutType))
				return false;
			// An ordinal-style exact comparison against one layout name, not a token search as in
			// CanLayout.
			return (String.Compare(this.m_HideForLayout, LayoutType) == 0);
		}

		public void setHideForLayout(string HideForLayout) { this.m_HideForLayout = HideForLayout; }

		public long getId()
		{
			return this.m_iId;
		}
		public void setId(long Id)
		{
			this.m_iId = Id;
		}
		public int getGroupIndex()
		{
			return this.m_iGroupIndex;
		}
		public int getAtLeastRequired()
		{
			return m_iAtLeastRequired;
		}
		public void setAtLeastRequired(int atLeastRequired)
		{
			m_iAtLeastRequired = atLeastRequired;
		}
		public bool isHidden()
		{
			return this.m_isHidden;
		}
		public void setHidden(bool isHidden)
		{
			this.m_isHidden = isHidden;
		}
		public string getGroupTitle()
		{
			return m_sGroupTitle;
		}
		public void setGroupTitle(string groupTitle)
		{
			m_sGroupTitle = groupTitle;
		}
		public ElreTroForm getIncludedForm()
		{
			return m_includedForm;
		}
		public void setIncludedForm(ElreTroForm includedForm)
		{
			m_includedForm = includedForm;
		}
		public long getIncludedFormId()
		{
			return m_iIncludedFormId;
		}
		public void setIncludedFormId(long includedFormId)
		{
			m_iIncludedFormId = includedFormId;
		}
		public ElreTroField getParentField()
		{
			return m_parentField;
		}
		public void setParentField(ElreTroField parentField)
		{
			m_parentField = parentField;
		}
		/**
		 * Returns the parent field group (field group that contains this field group).
		 * 
		 * @return  parent field group
		 */
		public ElreTroFieldGroup getParentGroup()
		{
			return m_parentGroup;
		}
		/**
		 * Sets the parent field group (field group that contains this field group).
		 * 
		 * @param parentGroup  parent field group
		 */
		public void setParentGroup(ElreTroFieldGroup parentGroup)
		{
			m_parentGroup = parentGroup;
		}
		/**
		 * Sets the listof field sets from an indexed list field on the parent screen.
		 * 
		 * @param allFieldSets full list of field sets
		 */
		public void setAllFieldSets(List<List<string>> allFieldSets)
		{
			m_allFieldSets = allFieldSets;
		}
		/**
		 * Returns a list of field sets from an indexed list field on the parent screen.
		 * 
		 * @return  list of field sets
		 */
		public List<List<string>> getAllFieldSets()
		{
			return this.m_allFieldSets;
		}

		public List<string[]> getShowOnFieldList()
		{
			return m_showOnFieldList;
		}

		public void setShowOnFieldList(List<string[]> showOnFieldList)
		{
			m_showOnFieldList = showOnFieldList;
		}

		public List<string[]> getHideOnFieldList()
		{
			return m_hideOnFieldList;
		}

		public void setHideOnFieldList(List<string[]> hideOnFieldList)
		{
			m_hideOnFieldList = hideOnFieldList;
		}

		public RepeatingSequence getRepeatingSequence()
		{
			return this.m_repeatingSequence;
		}

		public void setRepeatingSequence(RepeatingSequence repeatingSequence)
		{
			this.m_repeatingSequence = repeatingSequence;
		}

		public int getRepeatingSequenceIndex()
		{
			return this.m_iRepeatingSequenceIndex;
		}

		public void setRepeatingSequenceIndex(int repeatingSequenceIndex)
		{
			this.m_iRepeatingSequenceIndex = repeatingSequenceIndex;
		}

		public List<string[]> getNextNavCommandList()
		{
			return m_nextNavCommandList;
		}

		public void setNextNavCommandList(List<string[]> nextNavCommandList)
		{
			m_nextNavCommandList = nextNavCommandList;
		}

		public List<string[]> getPrevNavCommandList()
		{
			return m_prevNavCommandList;
		}

		public void setPrevNavCommandList(List<string[]> prevNavCommandList)
		{
			m_prevNavCommandList = prevNavCommandList;
		}

		/**
		 * Resets the field group to its default state.
		 * This will clear fields, add and remove rows, etc.
		 */
		public virtual void reset()
		{
		}

		/**
		 * Wipe the slate clean for this field group.
		 */
		public virtual void Clear()
		{
		}

		/**
		 * Returns the group adjoining this one by index, or null if this is the last group on the form.
		 * 
		 * @return  adjoining group or null
		 */
		public ElreTroFieldGroup getNextGroupByIndex()
		{
			// Returns null on the last group, so callers must treat null as the end of the form.
			if (m_iGroupIndex < m_form.groupCount() - 1)
			{
				return m_form.getGroup(m_iGroupIndex + 1);
			}

			return null;
		}
		// 다음 화면 표시
		public ElreTroFieldGroup getNextGroup()
		{
			ElreTroFieldGroup nextGroup = null;

			List<string[]> nextNavCommandList = getNextNavCommandList();
			if( nextNavCommandList != null && nextNavCommandList.Count > 0 )
			{
				// Explicit navigation commands take priority; the index order is used only when no
				// command matches.
				nextGroup = getGroupFromNavCommandList(nextNavCommandList);
			}

			if (nextGroup == null)
			{
				nextGroup = getNextGroupByIndex();
			}

			return nextGroup;
		}
		/**
		 * Returns the group adjoining this one by index, or null if this is the first group on the form.
		 * 
		 * @return  adjoining group or null
		 */
		public ElreTroFieldGroup getPreviousGroupByIndex()
		{
			if (m_iGroupIndex != 0)
			{
				return m_form.getGroup(m_iGroupIndex - 1);
			}

			return null;
		}

		/**
		 * Returns the group before this one in the navigation sequence.
		 * 
		 * @return  previous group
		 */
		public ElreTroFieldGroup getPreviousGroup()
		{
			ElreTroFieldGroup prevGroup = null;

			if (m_prevNavCommandList != null && m_prevNavCommandList.Count != 0)
			{
				prevGroup = getGroupFromNavCommandList(m_prevNavCommandList);
			}

			if (prevGroup == null)
			{
				prevGroup = getPreviousGroupByIndex();
			}

			return prevGroup;
		}

		/// <summary>
		/// Each entry is [target, fieldKey, values, mode]. Entries without a field key or values
		/// always match; the first matching entry wins.
		/// </summary>
		public ElreTroFieldGroup getGroupFromNavCommandList(List<string[]> navCommandList)
		{
			if (navCommandList == null || navCommandList.Count == 0)
			{
				return null;
			}

			ElreTroFieldGroup desiredGroup = null;

			for (int i = 0; i < navCommandList.Count; i++)
			{
				string[] navItem = navCommandList[i];

				bool isTriggerValueGood = true;

				if (navItem.Length >= 3 && !String.IsNullOrEmpty(navItem[1]) && !String.IsNullOrEmpty(navItem[2]))
				{
					isTriggerValueGood = false;

					ElreTroField fieldToCheck = m_form.getFieldByKey(navItem[1]);
					if (fieldToCheck != null)
					{
						// Mode "type" compares the field's type name instead of its displayed
						// value.
						string fieldTriggerValue = navItem.Length >= 4 && !String.IsNullOrEmpty(navItem[3]) && navItem[3] == "type" ? fieldToCheck.getType() : fieldToCheck.getValueDisplay();
						if (!String.IsNullOrEmpty(fieldTriggerValue))
						{
							// Values are '|'-separated alternatives, so "A|B" matches either A or
							// B.
							string[] checkValues = navItem[2].Split('|');
							foreach (string checkValue in checkValues)
							{
								if (checkValue == fieldTriggerValue)
								{
									isTriggerValueGood = true;
									break;
								}
							}
						}
					}
				}

				if (isTriggerValueGood)
				{
					// "end" stops the search and returns null, so the caller falls back to the
					// index order.
					if (navItem[0] == "end")
					{
						break;
					}

					// The target has the form "formId_groupId"; a malformed id makes long.Parse
					// throw.
					string[] navToGroupId = navItem[0].Split('_');
					long formId = long.Parse(navToGroupId[0]);
					long groupId = long.Parse(navToGroupId[1]);

					desiredGroup = m_form.getGroupByIds(formId, groupId);

					break;
				}
			}

			return desiredGroup;
		}

		/**
		 * Call to determine if this group should be hidden or not.
		 * 
		 * @param layoutType  current layout
		 */
		public void checkForHide(string LayoutType)
		{
			// The layout rule is applied first; the show-on and hide-on rules below may override
			// it.
			m_isHidden = IsHideForLayout(LayoutType);

			if (m_showOnFieldList != null && m_showOnFieldList.Count > 0)
			{
				// With show-on rules the group stays hidden unless at least one rule matches, and
				// this replaces the layout result.
				bool isHidden = true;

				for (int i = 0; i < m_showOnFieldList.Count; i++)
				{
					string[] showOnField = m_showOnFieldList[i];
					// Each rule is [mode, "formId_fieldId", values]; a rule whose field is not
					// found never matches.
					string[] showOnFieldKey = showOnField[1].Split('_');
					long fieldFormId = long.Parse(showOnFieldKey[0]);
					long fieldId = long.Parse(showOnFieldKey[1]);

					ElreTroField fieldToCheck = m_form.getFieldByIds(fieldFormId, fieldId);
					if (fieldToCheck != null)
					{
						string[] showOnFieldValues = showOnField[2].Split('|');
						string valueToCheck = null;

						if (showOnField[0] == "value")
						{
							valueToCheck = fieldToCheck.getValueDisplay();
						}
						else if (showOnField[0] == "type")
						{
							valueToCheck = fieldToCheck.getType();
						}

						if (!String.IsNullOrEmpty(valueToCheck))
						{
							if (fieldToCheck.GetType() == typeof(KeyedList))
							{
								// Keyed lists hold several ';'-separated selections, and any one
								// of them can match.
								string[] fieldValueArray = valueToCheck.Split(';');
								for (int j = 0; j < fieldValueArray.Length; j++)
								{
									for (int k = 0; k < showOnFieldValues.Length; k++)
									{
										if (showOnFieldValues[k] != null && showOnFieldValues[k] == fieldValueArray[j])
										{
											isHidden = false;
											break;
										}
									}

									if (isHidden == false)
									{
										break;
									}
								}
							}
							else
							{
								for (int k = 0; k < showOnFieldValues.Length; k++)
								{
									if (showOnFieldValues[k] != null && showOnFieldValues[k] == valueToCheck)
									{
										isHidden = false;
										break;
									}
								}
							}
						}
					}

					if (isHidden == false)
					{
						break;
					}
				}

				m_isHidden = isHidden;
			}

			// Hide-on rules are checked only while the group is still visible; any match hides it.
			if (!m_isHidden && m_hideOnFieldList != null && m_hideOnFieldList.Count > 0)
			{
				bool isHidden = false;

				for (int i = 0; i < m_hideOnFieldList.Count; i++)
				{
					string[] hideOnField = m_hideOnFieldList[i];
					string[] hideOnFieldKey = hideOnField[1].Split('_');
					long fieldFormId = long.Parse(hideOnFieldKey[0]);
					long fieldId = long.Parse(hideOnFieldKey[1]);

					ElreTroField fieldToCheck = m_form.getFieldByIds(fieldFormId, fieldId);

					if (fieldToCheck != null)
					{
						string[] hideOnFieldValues = hideOnField[2].Split('|');
						string valueToCheck = null;

						if (hideOnField[0] == "value")
						{
							valueToCheck = fieldToCheck.getValueDisplay();
						}
						else if (hideOnField[0] == "type")
						{
							valueToCheck = fieldToCheck.getType();
						}

						if (!String.IsNullOrEmpty(valueToCheck))
						{
							if (fieldToCheck.GetType() == typeof(KeyedList))
							{
								string[] fieldValueArray = valueToCheck.Split(';');
								for (int j = 0; j < fieldValueArray.Length; j++)
								{
									for (int k = 0; k < hideOnFieldValues.Length; k++)
									{
										if (hideOnFieldValues[k] != null && hideOnFieldValues[k] == fieldValueArray[j])
										{
											isHidden = true;
											break;
										}
									}
									if (isHidden)
									{
										break;
									}
								}
							}
							else
							{
								for (int k = 0; k < hideOnFieldValues.Length; k++)
								{
									if (hideOnFieldValues[k] != null && hideOnFieldValues[k] == valueToCheck)
									{
										isHidden = true;
										break;
									}
								}
							}
						}
					}
					if (isHidden)
					{
						break;
					}
				}

				m_isHidden = isHidden;
			}

			bool allChildFieldsAreHidden = true;
			// Every field is rechecked here, even when the group is already hidden, so field
			// states stay current.
			for (int m = 0; m < m_fieldList.Count; m++)
			{
				ElreTroField currentField = m_fieldList[m];
				currentField.checkForHide(LayoutType);
				if (currentField.isHidden() == false)
				{
					allChildFieldsAreHidden = false;
				}
			}

			if (!m_isHidden)
			{
				if (allChildFieldsAreHidden)
				{
					// A group with no visible fields, or with no fields at all, is hidden.
					m_isHidden = true;
				}
			}
		}

		public ElreTroFieldGroup(ElreTroForm form, long iTemplateId, long iId, int iGroupIndex)
		{
			m_form = form;
			m_iTemplateId = iTemplateId;
			m_iId = iId;
			m_iGroupIndex = iGroupIndex;
		}

		public void initialize()
		{
			// Fields are set up before the group, and both before the index links below are
			// resolved.
			initializeFields();
			initializeGroup();

			// Allow indexing fields to seek the indexed list field they point to
			for (int i = 0; i < size(); i++)
			{
				ElreTroField field = getField(i);
				if (field.getValidationIndexFieldId() > 0)
				{
					ElreTroForm searchForm = m_form;

					if (field.getValidationIndexAppId() > 0)
					{
						// When the validation source is another app, it is looked for among
						// included forms; if none matches, this form is searched.
						for (int j = 0; j < m_form.groupCount(); j++)
						{
							if (m_form.getGroup(j).getIncludedForm() != null && m_form.getGroup(j).getIncludedForm().getId() == field.getValidationIndexAppId())
							{
								searchForm = m_form.getGroup(j).getIncludedForm();
								break;
							}
						}
					}

					for (int k = 0; k < searchForm.size(); k++)
					{
						ElreTroField testField = searchForm.getField(k);
						if (testField.getId() == field.getValidationIndexFieldId() && (testField is IndexedListElreTroField))
						{
							field.setValidationIndexField((IndexedListElreTroField) testField);
							break;
						}
					}
				}
			}
		}

		public void postInitialize()
		{
			for (int i = 0; i < size(); i++)
			{
				ElreTroField field = getField(i);
				field.postInitialize();
			}
		}

		public virtual void initializeGroup()
		{
			// Overridden by subclasses
		}
		// 그룹의 모든 필드를 초기화(기본값으로 재설정)합니다.
		public void initializeFields()
		{
			for (int i = 0; i < size(); i++)
			{
				ElreTroField field = getField(i);
				field.initialize();
			}
		}

		/**
		 * Called when this group is loaded into the form from a transaction.
		 */
		public virtual void launchForm()
		{
			for (int i = 0; i < size(); i++)
			{
				getField(i).launchForm();
			}
		}

		/**
		 * Called when this group is unloaded from the form after a transaction submission.
		 */
		public virtual void exitForm()
		{
			for (int i = 0; i < size(); i++)
			{
				getField(i).exitForm();
			}
		}

		public void LeaveForm(bool bDiscardChanges)
		{
			for (int i = 0; i < size(); i++)
			{
				getField(i).LeaveForm(bDiscardChanges);
			}
		}

		public void EnterForm(bool bDiscardPreviousChanges)
		{
			for (int i = 0; i < size(); i++)
			{
				getField(i).EnterForm(bDiscardPreviousChanges);
			}
		}

		/**
		 * Alerts the group and its fields that they no longer have focus.
		 */
		public void exitGroup()
		{
			for (int i = 0; i < size(); i++)
			{
				ElreTroField field = getField(i);
				field.exitField();
			}
		}

		/**
		 * Alerts the group and its field that they are getting focus.
		 */
		public void enterGroup()
		{
			if (m_includedForm != null)
			{
				m_includedForm.setCurrentGroupIndex(0);
			}

			for (int i = 0; i < size(); i++)
			{
				ElreTroField field = getField(i);
				field.enterField();
			}
		}

		public ElreTroField UpdateGroup(ElreTroField AfterField, ElreTroField FromField, string LayoutType)
		{
			checkForHide(LayoutType);
			
			SetVisible(!isHidden());

			for (int i = 0; i < size(); i++)
			{
				ElreTroField field = getField(i);
				// 현재 필드가 경로이므로 호출에서 필드 검색
				if (AfterField == null)
				{
					// Fields are updated only after AfterField has been passed; the marker field
					// itself is skipped.
					field.UpdateField(AfterField, FromField);
					field.checkForHide(LayoutType);
					field.SetVisible(!field.getGroup().isHidden() && !field.isHidden());
				}
				// 이 경우 중단
				else if (field.Equals(AfterField))
				{
					AfterField = null;
				}
			}
			// Returns null once the marker was found or none was given; a non-null result means it
			// lies in a later group.
			return AfterField;
		}

		/**
		 * display/hide the group
		 */
		public virtual void SetVisible(bool bVisible)
		{
			if( m_ShowHideDelegate != null )
                            m_ShowHideDelegate.Invoke(bVisible);
		}

		public void afterSubmission()
		{
		}

		/**
		 * Updates the group of fields with the correct values for the given index of a parent field.
		 */
		public void updateForParent()
		{
			if (m_allFieldSets != null && m_parentField != null && (m_parentField is IndexedListElreTroField))
			{
				IndexedListElreTroField indexedField = (IndexedListElreTroField) m_parentField;
				int index = indexedField.getCurrentIndexValue();
				// An index outside the available sets gives an empty field set, not an error.
				if (index >= 0 && m_allFieldSets.Count > index)
				{
					m_currentFieldSet = m_allFieldSets[index];
				}
				else
				{
					m_currentFieldSet = new List<string>();
				}
				populateChildGroup();
			}
		}

		/**
		 * Override this in subclasses to import child fields from a subform or something.
		 */
		protected virtual void populateChildGroup()
		{
		}

		public virtual void showInfo()
		{
		}

		/**
		 * Adds the specified field to the field group's list of fields.
		 * 
		 * @param   field 
		 */
		public void addField(ElreTroField field)
		{
			m_fieldList.Add(field);
		}

		/**
		 * Returns the number of fields in this field group.
		 * 
		 * @return  int  size
		 */
		public int size()
		{
			return m_fieldList.Count;
		}

		/**
		 * Returns the field in this group at the specified index.
		 * 
		 * @param   iIndex 
		 * @return  ElreTroField
		 */
		public ElreTroField getField(int iIndex)
		{
			return m_fieldList[iIndex];
		}

		/**
		 * Verifies that all the fields in this field group have been filled correctly.  This method
		 * will be called before transactions are completed.  Use this method to make sure all data is legal
		 * and that all requried fields have been filled.
		 * 
		 * @return  String  the error message
		 */
		public string validate(out long FieldId)
		{
			string fieldError = "";
			FieldId = -1;

			for (int i = 0; i < size(); i++)
			{
				ElreTroField field = getField(i);
				if (field == null)  // throws exceptions... for some reason
				{
					break;
				}

				if (field.validate(out fieldError) == false)
				{
					FieldId = field.getId();
					break;
				}
			}

			// The at-least count is checked only after every field passes its own check.
			if (fieldError.Length == 0 && m_iAtLeastRequired > 0)
			{
				int filledCount = 0;
				for (int i = 0; i < size(); i++)
				{
					if (!String.IsNullOrEmpty(getField(i).getValueDisplay()))
					{
						// Any non-empty displayed value counts, hidden fields included.
						++filledCount;
					}
				}

				if (filledCount < m_iAtLeastRequired)
				{
					// With a requirement of 2, the message reads "at least 2 fields".
					fieldError = "You must enter data for at least " + m_iAtLeastRequired + " field" + (m_iAtLeastRequired == 1 ? "" : "s") + " on this screen.";
				}
			}

			return fieldError;
		}
	}
}
