/*
 * Keeps a multi-select checklist whose choices come from keyed choice sets, along with a list of
 * check flags that runs alongside the choices, and joins the checked entries into display and
 * submission strings. Choice sets are registered with addChoiceSet. initialize supplies an empty
 * "default" set if none was given, and postInitialize or updateChoices then picks the live set
 * through selectChoiceSet, which also merges the permanent choices in once per set. Items the user
 * adds go onto the live list and are recorded through ListAddStore, keyed by form, template, field
 * and set key, and populateList later matches the list against those stored additions. In whittle
 * mode, submitted values are dropped from the list after each submission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Linq.Expressions;
using Windows.Foundation;

namespace ElreTro
{
	public class IndexedMultiListElreTroField : ElreTroField, KeyedIndexedList, KeyedList, MultiList
	{
		/// <summary>
		/// Maps each set key to an object array holding key, choices list, validation table and
		/// command. Entries rewritten by updateChoiceSet or by a permanent-choice merge hold only
		/// three slots, with the validation slot null.
		/// </summary>
		protected Dictionary<string, Object> m_choiceSetTable = new Dictionary<string, Object>();
		/// <summary>
		/// Per-set attribute dictionaries, keyed like m_choiceSetTable and read by
		/// getChoiceSetAttribute for the current set only.
		/// </summary>
		protected Dictionary<string, Object> m_choiceSetAttributeTable = new Dictionary<string, Object>();
		protected string m_sDefaultSetKey;
		protected string m_sCurrentSetKey;
		/// <summary>
		/// Set keys whose stored list already has the permanent choices merged in; the value is
		/// only a marker.
		/// </summary>
		protected Dictionary<string, string> m_permChoicesAddedTable = new Dictionary<string, string>();
		/// <summary>
		/// Choices from addPermanentChoice, placed ahead of a set's own choices the first time that
		/// set is selected.
		/// </summary>
		protected List<Object> m_permChoices = new List<Object>();
		/// <summary>
		/// Live choice list. Each entry is an array: slot 0 value, 1 display text, 3 value type, 4
		/// repeating-sequence addition id.
		/// </summary>
		protected List<Object> m_choices;
		protected bool m_hasAdditionalInfo;
		protected bool m_isWhittleMode;

		protected int m_iLastIndex;
		/// <summary>
		/// isItemChecked(i) reads flag i for choice i, so this list has to stay the same length as
		/// m_choices.
		/// </summary>
		protected List<bool> m_selections;

		protected bool m_isEitherOr = false;
		protected int m_iEitherOrItem;
		protected bool m_allowAdd;

		protected List<object> m_mandatoryValuesList;

		protected List<object> m_SelectionKeyReferences;
		protected string m_SelectionKeyType;
		protected string m_SelectionKeySeparator;

		/// <summary>
		/// Validation table of the current set, taken from slot 2 of its choice-set entry.
		/// </summary>
		protected Dictionary<string, Object> m_validationIndexTable;

		public IndexedMultiListElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, List<Object> choices, string sDefaultValue)
			: base(iTemplateId, iId, sPrompt, isRequired)
		{			
		}

		public virtual void addChoiceSet(string sKey, List<Object> choices, Dictionary<string, Dictionary<string, ValidationRequirement>> validationIndexTable, string sCommand, Dictionary<string, string> attrTable)
		{

		}

		public override void updateChoiceSet()
		{
			// Writes the live list back under the current key so a later selectChoiceSet of that
			// key gets it, added items included; the third slot stays null, so that later
			// selection clears m_validationIndexTable.
			if (!String.IsNullOrEmpty(m_sCurrentSetKey) && m_choices != null)
			{
				Object[] value = new Object[3];
				value[0] = m_sCurrentSetKey;
				value[1] = m_choices;

				m_choiceSetTable[m_sCurrentSetKey] = value;
			}
		}

		
		public override void LeaveForm(bool bDiscardChanges)
		{
			// Stored temporary additions are deleted only when changes are discarded; keeping
			// changes leaves them in ListAddStore.
			if (!bDiscardChanges)
			{
				
				return;
			}
			ListAddStore listAddStore = new ListAddStore();
			listAddStore.DeleteTemporaryListAdditions(getForm().getId(), getTemplateId(), getId());
		}

		public override void EnterForm(bool bDiscardPreviousChanges)
		{
			// When earlier changes are discarded, additions stored on the earlier visit are
			// deleted before the field is used again.
			if (!bDiscardPreviousChanges)
			{
				
				return;
			}
			ListAddStore listAddStore = new ListAddStore();
			listAddStore.DeleteTemporaryListAdditions(getForm().getId(), getTemplateId(), getId());
		}

		/// <summary>
		/// Items are compared by display text, ignoring case, so "Apple" and "APPLE" count as
		/// duplicates. Each entry is read as an object array, whether it was built as one or as
		/// a string array.
		/// </summary>
		public override void addItemToList(string sValue, string sDisplay, string sValueType, string RepeatingSequenceId, string RSSubmitXML, bool bAllowDuplicate)
		{
				if (!bAllowDuplicate)
				{
					string sUpperDisplay = sDisplay.ToUpper();
					foreach (Object[] sArr in m_choices)
					{
						if (((string)sArr[1]).ToUpper().Equals(sUpperDisplay))
						{
							throw new DuplicateEntryException();
						}
					}
				}

				// Slot 0 value, 1 display, 3 value type, 4 repeating-sequence id; slot 2 and slots
				// 5 to 8 stay null, matching the layout populateList builds.
				string[] saChoice = { sValue, sDisplay, null, sValueType, RepeatingSequenceId, null, null, null, null };

				// A first item on a field with no list creates an empty list and an empty check
				// list, so the flag added below lands at index 0.
				if (m_choices == null)
				{
					m_choices = new List<Object>();
					this.CreateCheckList();
				}
				m_choices.Add(saChoice);

				m_selections.Add(false);
				ListAddStore listAddStore = new ListAddStore();
				// The addition is stored under the current set key, which is how populateList
				// finds it again for this set.
				listAddStore.SaveListAddition(getForm().getId(), getTemplateId(), getId(), m_sCurrentSetKey, RepeatingSequenceId, sDisplay, true, RSSubmitXML);

		}


		public bool isEmpty()
		{
			return (m_choices == null || m_choices.Count == 0);
		}

		
		/// <summary>
		/// Returns the display texts to show and appends stored additions not yet in the list. A
		/// choice with an addition id (slot 4) is shown only if a stored addition for the current
		/// set has that id; each match is struck from the fetched additions, and those left over
		/// are appended as new choices with unchecked flags. Example: choices A (no id) and B (id
		/// 7), stored additions 7 and 9: returns A, B, 9, and 9 joins m_choices with id 9, so a
		/// second call matches it and appends nothing.
		/// </summary>
		public virtual List<String> populateList()
		{
			ListAddStore listAddStore = new ListAddStore();
			List<ListAddIndex> listAdditions = listAddStore.getAddValues(getForm().getId(), getTemplateId(), getId(), m_sCurrentSetKey);
			List<String> returnList = new List<string>();
			// Without a current set key, existing choices are not listed, though stored additions
			// are still appended below.
			if (m_choices != null && m_sCurrentSetKey != null)
			{
				for (int index = 0; index < m_choices.Count; ++index)
				{
					Object[] choice = (Object[])m_choices.ElementAt(index);
					if (!String.IsNullOrEmpty((String)choice[4]))
					{
						// Add Already exists, so it should not be added to the additional values
						bool bNotFound = true;
						foreach (ListAddIndex sLA in listAdditions)
						{
							if (sLA.Add_Id == (String)choice[4])
							{
								listAdditions.Remove(sLA);
								bNotFound = false;
								break;
							}
						}
						// A choice whose addition is no longer stored stays in m_choices but is
						// left out of the returned texts.
						if (bNotFound) { continue; }
					}
					returnList.Add((String)choice[1]);
				}
			}
			if (listAdditions != null && listAdditions.Count > 0)
			{
				foreach (ListAddIndex sLA in listAdditions)
				{
					Object[] newChoice = { sLA.Add_Id, sLA.Add_value, null, "", sLA.Add_Id, null, null, null, null
									};
					m_choices.Add(newChoice);
					// Each appended choice gets its own check, so the checks stay in step.
					m_selections.Add(false);
					returnList.Add(sLA.Add_value);
				}
			}
			return returnList;
		}

		public virtual List<String> populateListSelections()
		{
			return null;
		}

		

		public override void enterField()
		{
			// Should display no matter which tab is clicked when previous or next is clicked
			// Create Lists as they may have changed.
			base.enterField();
			updateChoices();
		}

		/// <summary>
		/// Rebuilds the check list with every flag unchecked, one per choice, or sets it to null
		/// when there is no choice list; earlier checks are lost.
		/// </summary>
		private void CreateCheckList()
		{
			if (m_choices == null)
			{
				m_selections = null;
			}
			else
			{
				m_selections = new List<bool>();
				for (int i = 0; i < m_choices.Count; i++)
				{
					m_selections.Add(false);
				}
			}
		}

		public override void UpdateField(ElreTroField AfterField, ElreTroField FromField)
		{
			// Should display no matter which tab is clicked when previous or next is clicked
			// Create Lists as they may have changed.
			base.UpdateField(AfterField, FromField);
			// base.enterField rather than this.enterField, so updateChoices below runs once, not
			// twice.
			base.enterField();
			updateChoices();
			
		}

		public override void reset()
		{
			// Clearing the key lets the next selectChoiceSet call switch sets even when given the
			// same key.
			m_sCurrentSetKey = null;
			base.reset();
		}

		public override void setValueToDefault()
		{
			base.setValueToDefault();
			// After the base default, a choiceSetSelectionKey attribute names a global key whose
			// value, if set, picks the choice set.
			string sSelectionKey = getAttribute("choiceSetSelectionKey");
			if (String.IsNullOrEmpty(sSelectionKey))
			{
				return;
			}
			String setKey = ElreTroForm.getGlobalKeyValue(sSelectionKey);
			if (setKey == null)
			{
				return;
			}
			this.selectChoiceSet(setKey);
		}

		public override String getChoiceSelectionAttributes()
		{
			string sChoiceSelectionKey = getAttribute("choiceSetSelectionKey");
			if (String.IsNullOrEmpty(sChoiceSelectionKey))
			{
				return null;
			}
			String setKey = ElreTroForm.getGlobalKeyValue(sChoiceSelectionKey);
			if (setKey == null)
			{
				return null;
			}
			// Example: global key "k" holding "v" gives choiceSetSelectionKey="k"
			// choiceSetSelectionValue="v".
			string sChoiceSelectionAttributes = "choiceSetSelectionKey=\"" + sChoiceSelectionKey + "\" " +
				"choiceSetSelectionValue=\"" + setKey + "\"";
			return sChoiceSelectionAttributes;
		}

		public void updateChoices()
		{
			// Reads the form value named by selectOnValue; a non-empty value that actually
			// switches the set also resets the value to default, which may in turn pick a set
			// through choiceSetSelectionKey.
			string selectKey = getAttribute("selectOnValue");
			if (!String.IsNullOrEmpty(selectKey))
			{
				string sValue = m_form.queryValue(selectKey);
				if (!String.IsNullOrEmpty(sValue) && selectChoiceSet(sValue))
				{
					setValueToDefault();
				}
			}
		}

		public void SetSelectionKeyType(string sType, string sSeparator)
		{
			m_SelectionKeyType = sSeparator;
			m_SelectionKeySeparator = sType;
		}

		public void addSelectionKeyReferences(List<Object> references)
		{
			m_SelectionKeyReferences = references;
		}

		public void setValueFromList()
		{

		}

		/// <summary>
		/// The first set registered becomes the default and its list becomes the live choices, with
		/// a fresh check list; the current key stays unset until postInitialize or updateChoices
		/// selects one. Dictionary.Add throws on a key already present.
		/// </summary>
		public void addChoiceSet(string sKey, List<Object> choices, Dictionary<string, Object> validationIndexTable, string sCommand, Dictionary<string, string> attrTable){
			Object[] choiceSet = { sKey, choices, validationIndexTable,sCommand};
			m_choiceSetAttributeTable.Add(sKey, attrTable);
			if (m_choiceSetTable.Count==0)
			{
				m_sDefaultSetKey = sKey;
				m_choices = choices;
				m_validationIndexTable = validationIndexTable;

				this.CreateCheckList();
			}
			m_choiceSetTable.Add(sKey, choiceSet);
		}

		public virtual int getChoiceSetCount()
		{
			return m_choiceSetTable.Count;
		}

		public virtual bool selectNextChoiceSet()
		{
			return false;
		}

		public virtual bool selectChoiceSet(string sKey)
		{
			// Switches only when no set is current or the key differs; the same key returns false
			// and keeps the list.
			if (String.IsNullOrEmpty(m_sCurrentSetKey) || !sKey.Equals(m_sCurrentSetKey))
			{
				// The key becomes current even if no set is registered under it, which gives an
				// empty list and a null validation table.
				m_sCurrentSetKey = sKey;
				Object choiceSetValue;
				Object[] choiceSet = m_choiceSetTable.TryGetValue(sKey, out choiceSetValue) ? (Object[])choiceSetValue : null;
				if (choiceSet != null)
				{
					m_validationIndexTable = (Dictionary<string, Object>)choiceSet[2];
				}
				else
				{
					m_validationIndexTable = null;
				}
				bool bAddPermChoices = false;
				if (m_permChoices != null && m_permChoices.Count > 0){
					String sSetKeyAdded;
					m_permChoicesAddedTable.TryGetValue(m_sCurrentSetKey, out sSetKeyAdded);
					bAddPermChoices = (sSetKeyAdded == null);
				}
					
				// Permanent choices are merged once per key: the merged list replaces the table
				// entry and the key is marked, so the next selection of that key takes the plain
				// branch and reuses the merged list. Example: permanent P and set x holding A, B
				// give P, A, B with three unchecked flags.
				if (bAddPermChoices){
					// add the perm choives and then the choices and make it the new set, with a
					// new check list to match it.
					m_choices = new List<Object>();
					m_selections = new List<bool>();

					// Add the permanent values
					for (int i = 0; i < m_permChoices.Count; i++) {
						m_choices.Add(m_permChoices[i]);
						this.m_selections.Add(false);
					}

					// Add the rest of the choices from the choiceset
					if (choiceSet != null)
					{
						List<Object> choices = (List<Object>)choiceSet[1];
						for (int i = 0; i < choices.Count; i++) {
							m_choices.Add(choices[i]);
							this.m_selections.Add(false);
						}
					}
					Object[] modChoiceSet = { m_sCurrentSetKey, m_choices, null };
					m_choiceSetTable[m_sCurrentSetKey] = modChoiceSet;
					m_permChoicesAddedTable.Add(m_sCurrentSetKey, "yes");
				}
				else if (choiceSet != null){
					m_choices = (List<Object>)choiceSet[1];
					this.CreateCheckList();
				}
				else{
					m_choices = new List<Object>();
					this.CreateCheckList();
				}
				// Values in the whittled list are filtered out of whichever list is now live.
				removeWhittledValues();
				// An empty key reaches here only when no set was current, and returns false even
				// though it is now stored as current.
				return !String.IsNullOrEmpty(m_sCurrentSetKey);
			}
			return false;
		}

		public virtual bool selectChoiceSet(int Index)
		{
			return false;
		}

		public bool IsFormList()
		{
			// The isFormList attribute text is turned into a bool by BoolString's explicit
			// conversion.
			bool isFormListBool = (bool)((BoolString)this.getAttribute("isFormList"));
			return isFormListBool;
		}

		public string getChoiceSetAttribute(string sAttributeKey)
		{
			// Stays null when no set is current, the current set has no attribute table, or the
			// key is absent from it.
			string sAttributeValue = null;
			if (!String.IsNullOrEmpty(m_sCurrentSetKey))
			{
				Object attrValue;
				if (m_choiceSetAttributeTable.TryGetValue(m_sCurrentSetKey, out attrValue))
				{
					Dictionary<String, String> attrTable = (Dictionary<String, String>)attrValue;
					if (attrTable != null){
						attrTable.TryGetValue(sAttributeKey, out sAttributeValue);
						}
					}
				}
			return sAttributeValue;
		}

		public virtual void addToWhittleValueList(string sValue)
		{
		}

		public virtual List<Object> getWhittledValueList()
		{
			return null;
		}

		/// <summary>
		/// Keeps only choices whose slot 0 value is absent from the whittled list;
		/// getWhittledValueList returns null here, so nothing changes unless a subclass supplies
		/// values.
		/// </summary>
		public void removeWhittledValues()
		{
			if (this.m_isWhittleMode)
			{
				List<Object> whittledValues = this.getWhittledValueList();
				if (whittledValues != null && whittledValues.Count > 0)
				{
					List<Object> newChoices = new List<Object>();
					for (int i = 0; i < m_choices.Count; i++)
					{
						string[] choice = (string[])m_choices[i];
						string sVal = choice[0];
						if (!whittledValues.Contains(sVal))
						{
							newChoices.Add(choice);
						}
					}
					m_choices = newChoices;
				}
			}
		}

		public override String getValueDisplay()
		{
			// Without a check list nothing can be checked, so the text is empty.
			if (m_selections == null)
			{
				return "";
			}
			// Joins the slot 0 values of checked choices with ';'. Example: A, B, C with A and C
			// checked gives "A;C".
			string returnValue = "";
			if (m_choices != null)
			{
				for (int i = 0; i < m_choices.Count; i++)
				{
					if (this.isItemChecked(i))
					{
						if (returnValue.Length > 0)
						{
							returnValue = returnValue + ";";
						}
						Object[] o = (Object[])m_choices.ElementAt(i);
						returnValue = returnValue + (String)o[0];						
					}
				}
			}
			return returnValue;
		}

		public override String getIdDisplay()
		{
			// Only the ID_AND_STRING submission style has separate ids; for any other style the id
			// text is empty. The ids are the same slot 0 values that getValueDisplay joins.
			if (m_SubmitStyle != ElreTroField.ListSubmissionStyles.ID_AND_STRING)
			{
				return "";
			}
			if (m_selections == null)
			{
				return "";
			}
			string returnValue = "";
			if (m_choices != null)
			{
				for (int i = 0; i < m_choices.Count; i++)
				{
					if (this.isItemChecked(i))
					{
						if (returnValue.Length > 0)
						{
							returnValue = returnValue + ";";
						}
						Object[] o = (Object[])m_choices.ElementAt(i);
						returnValue = returnValue + (String)o[0];
					}
				}
			}
			return returnValue;
		}


		public override void ActionOnSubmit()
		{
			ListAddStore listAddStore = new ListAddStore();
			// Marks every stored addition of this field as submitted.
			listAddStore.MarkAsSubmitted(getForm().getId(), getTemplateId(), getId());
		}

		public override String getRepeatingSequenceXML()
		{
			string returnValue = "";
			ListAddStore listAddStore = new ListAddStore();
			// Fetches additions for all sets (null set key); their XML is wrapped only when a
			// repeating sequence is attached, otherwise the result is empty.
			List<ListAddIndex> list = listAddStore.getAddValues(getForm().getId(), getTemplateId(), getId(), null);

			if (this.m_repeatingSequence != null)
			{
				returnValue = returnValue + "<RepeatingSequence>";
				foreach (ListAddIndex listaddindex in list)
				{
					if (!String.IsNullOrEmpty(listaddindex.RepeatingSequenceXML))
					{
						returnValue = returnValue + listaddindex.RepeatingSequenceXML;
					}
				}
				returnValue = returnValue + "</RepeatingSequence>";
			}
			return returnValue;
		}

		public override String getSubmitValue()
		{
			// Other styles submit the slot 0 values through getValueDisplay and return before the
			// additions are marked; ID_AND_STRING submits display texts (slot 1) and marks the
			// additions as submitted.
			if (m_SubmitStyle != ElreTroField.ListSubmissionStyles.ID_AND_STRING)
			{
				return this.getValueDisplay();
			}
			if (m_selections == null)
			{
				return "";
			}
			string returnValue = "";
			if (m_choices != null)
			{
				for (int i = 0; i < m_choices.Count; i++)
				{
					if (this.isItemChecked(i))
					{
						if (returnValue.Length > 0)
						{
							returnValue = returnValue + ";";
						}
						Object[] o = (Object[])m_choices.ElementAt(i);
						returnValue = returnValue + (String)o[1];
					}
				}
			}
			ListAddStore listAddStore = new ListAddStore();
			listAddStore.MarkAsSubmitted(getForm().getId(), getTemplateId(), getId());
			return returnValue;
		}

		public override String getRepeatingSequenceSubmitValue()
		{
			if (m_selections == null)
			{
				return "";
			}
			string returnValue = "";
			if (m_choices != null)
			{
				for (int i = 0; i < m_choices.Count; i++)
				{
					if (this.isItemChecked(i))
					{
						if (returnValue.Length > 0)
						{
							returnValue = returnValue + ";";
						}
						Object[] o = (Object[])m_choices.ElementAt(i);
						// Choices with an empty value type submit their display text; typed ones
						// submit "rs_" plus their addition id. Example: "Red" with no type gives
						// "Red"; a typed choice with id 42 gives "rs_42".
						if (String.IsNullOrEmpty((String)o[3]))
						{
							returnValue = returnValue + o[1];
							continue;
						}
						returnValue = returnValue + "rs_" + o[4];
					}
				}
			}
			return returnValue;
		}

		public override String getSubmissionDisplay()
		{
			if (m_selections == null)
			{
				return "";
			}
			string returnValue = "";
			if (m_choices != null)
			{
				for (int i = 0; i < m_choices.Count; i++)
				{
					if (this.isItemChecked(i))
					{
						if (returnValue.Length > 0)
						{
							// The submission display puts one checked display text per line rather
							// than joining with ';'.
							returnValue = returnValue + "\n";
						}
						Object[] o = (Object[])m_choices.ElementAt(i);
						returnValue = returnValue + (String)o[1];
					}
				}
			}
			return returnValue;
		}

		public void setItemChecked(int iPosition, bool isChecked)
		{
			// After a check changes, the form re-evaluates which fields to hide; this cast
			// requires m_form to be a WinRTElreTroForm.
			this.m_selections[iPosition] = isChecked;
			((WinRTElreTroForm)m_form).checkAllForHide(m_form.getLayoutType());
		}

		public bool isItemChecked(int iPosition)
		{
			// Throws for a position outside the check list.
			return this.m_selections[iPosition];
		}

		/// <summary>
		/// In whittle mode, each submitted value is recorded and its choice removed, with its
		/// check. The values are split on ';', as getValueDisplay joins them.
		/// </summary>
		public override void afterSubmission()
		{
			base.afterSubmission();
			if (this.m_isWhittleMode)
			{
				// The checked values are read before anything is removed, because removing choices
				// shifts the indexes the checks refer to.
				string sSelections = this.getValueDisplay();
				if (!string.IsNullOrEmpty(sSelections))
				{
					string[] saSelections = StringUtils.split(sSelections, ';');
					for (int i = 0; i < saSelections.Length; i++)
					{
						string sSelection = saSelections[i];
						this.addToWhittleValueList(sSelection);
						// Remove from list
						int iPos = -1;
						if (m_choices != null)
							{
							// Only the first choice with an equal slot 0 value is removed,
							// together with its check flag, so both lists stay aligned.
							for (int j = 0; j < m_choices.Count; j++)
								{
									Object[] o = (Object[])m_choices[j];
									if (((string)o[0]).Equals(sSelection))
									{
										iPos = j;
										break;
									}
								}
							}
						if (iPos >= 0)
						{
							m_choices.RemoveAt(iPos);
							m_selections.RemoveAt(iPos);
						}
					}
					// populateList matches the shortened list against the stored additions again.
					this.populateList();
				}
			}
		}

		public override void initialize()
		{
			base.initialize();
			// With no registered sets, an empty "default" set with an empty validation table
			// becomes the default, so selection and lookups later have an entry.
			if (m_choiceSetTable.Count == 0)
			{
				string sKey = "default";
				Object[] choiceSet = { sKey, new List<Object>() , new Dictionary<string, Object>(), null};
				m_sDefaultSetKey = sKey;
				m_choices = (List<Object>)choiceSet[1];
				m_validationIndexTable = (Dictionary<string, Object>)choiceSet[2];
				m_choiceSetTable.Add(sKey, choiceSet);
			}

			string sWhittleModeAttribute = getAttribute("whittleMode");
			// Whittle mode is off when the attribute is absent.
			m_isWhittleMode = ((sWhittleModeAttribute != null) && (bool)((BoolString)sWhittleModeAttribute));
			// The check list is rebuilt for whichever list is live after the steps above.
			this.CreateCheckList();
		}

		public override void postInitialize()
		{
			base.postInitialize();
			// Selects the default set only when none is chosen yet and no selectOnValue attribute
			// exists; with one, updateChoices picks the set from the other field's value.
			if (String.IsNullOrEmpty(m_sCurrentSetKey) && !String.IsNullOrEmpty(m_sDefaultSetKey))
			{
				String sSelectOnValue = getAttribute("selectOnValue");
				if (String.IsNullOrEmpty(sSelectOnValue))
				{
					this.selectChoiceSet(m_sDefaultSetKey);
				}
			}
		}

		public bool isWhittleMode()
		{
			return this.m_isWhittleMode;
		}

		public void addPermanentChoice(Object[] saChoice)
		{
			// A set already merged is not merged again, so a permanent choice added later reaches
			// only sets that have not been selected yet.
			m_permChoices.Add(saChoice);
		}
		
		public bool isEitherOr()
		{
			return m_isEitherOr;
		}

		public void setEitherOr(bool isEitherOr)
		{
			m_isEitherOr = isEitherOr;
		}

		public int getEitherOrItem()
		{
			return m_iEitherOrItem;
		}

		public void setEitherOrItem(int eitherOrItem)
		{
			this.m_iEitherOrItem = eitherOrItem;
		}

		public bool isAllowAdd()
		{
			return m_allowAdd;
		}

		public void setAllowAdd(bool allowAdd)
		{
			this.m_allowAdd = allowAdd;
		}

		public List<object> getMandatoryValuesList()
		{
			return m_mandatoryValuesList;
		}

		public void setMandatoryValuesList(List<object> mandatoryValuesList)
		{
			m_mandatoryValuesList = mandatoryValuesList;
		}
	}
}
