/*
 * A single-select list field over plain string choices, grouped into keyed choice sets of which
 * one is live at a time. A choice can carry an appendOnComplete suffix that is shown once chosen
 * other fields are completed; getAdjustedChoice builds the shown text and setValueFromDisplay maps
 * it back to the raw choice. initialize parses these commands and registers the field with the
 * field named by selectOnValue, then postInitialize and updateChoices pick the set from that
 * field's value. Each field creates its own ListRepeatingSequenceListener, which appends items
 * when a repeating sequence saves.
 */
using System;
using System.Collections.Generic;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media;
using System.Linq;

namespace ElreTro
{
	public class ListElreTroField : ElreTroField, KeyedList
	{
		protected string m_sDefaultSetKey;
		protected string m_sCurrentSetKey;
		protected Dictionary<string, Object> m_choiceSetTable = new Dictionary<string, Object>();
		/// <summary>
		/// Maps a choice string to its parsed appendOnComplete command parts.
		/// </summary>
		protected Dictionary<string, string[]> m_appendCommandTable = new Dictionary<string, string[]>();
		protected List<Object> m_choices;
		protected bool m_allowAdd;

		protected  ListRepeatingSequenceListener m_repeatingSequenceListener;

		/// <summary>
		/// Index of the chosen choice in m_choices, or -1 when nothing matches; set by setValue.
		/// </summary>
		protected int iSelectedIndex = -1;

		public ListElreTroField (long iTemplateId, long iId, string sPrompt, bool isRequired, List<Object> choices, string sDefaultValue)
			: base(iTemplateId, iId, sPrompt, isRequired)
		{
			setChoices(choices);
			setDefaultValue(sDefaultValue);
			m_repeatingSequenceListener = new ListRepeatingSequenceListener(this);
		}

		public virtual List<String> populateList()
		{
			List<String> returnList = new List<string>();
			if (m_choices != null)
			{
				for (int i = 0; i< m_choices.Count; i++){
					string sAdjustedChoice = getAdjustedChoice((string)m_choices[i]);
					returnList.Add(sAdjustedChoice);
				}
			}
			return returnList;
		}

		public virtual List<String> populateListSelections()
		{
			List<String> returnList = new List<string>();
			if (m_choices != null)
			{
				for (int i = 0; i< m_choices.Count; i++){
					string sAdjustedChoice = getAdjustedChoice((string)m_choices[i]);
					returnList.Add(sAdjustedChoice);
				}
			}
			return returnList;
		}

		public override void initialize()
		{
			string sAllowAdd = getAttribute("allowAdd");
			// The allowAdd text is turned into a bool by BoolString's explicit conversion; it
			// decides whether the add action is offered.
			m_allowAdd = (bool)((BoolString)sAllowAdd);

			String sAppendOnComplete = getAttribute("appendOnComplete");
			if (!String.IsNullOrEmpty(sAppendOnComplete)){   
			// Commands are separated by '~' and their parts by ';'. Example: "Done;
			// (ok);all;1_2|1_3" shows choice "Done" as "Done (ok)" once the fields with ids 1,2
			// and 1,3 are both completed. A repeated choice key throws from Dictionary.Add.
			string[] saAppendOnCompleteCommands = StringUtils.split(sAppendOnComplete, '~');
				for (int i = 0; i < saAppendOnCompleteCommands.Length; i++){
					string[] saParsedCommand = StringUtils.split(saAppendOnCompleteCommands[i], ';');
					m_appendCommandTable.Add(saParsedCommand[0], saParsedCommand);
				}
			}

			String sSelectOnValue = getAttribute("selectOnValue");
			if (!String.IsNullOrEmpty(sSelectOnValue)){
				// Only part 1 of selectOnValue is used here, as the key of the field whose changes
				// this list listens to.
				string[] saParsedCommand = StringUtils.split(sSelectOnValue, ';');
				ElreTroField selectFrom = m_form.getFieldByKey(saParsedCommand[1]);
				if (selectFrom != null){
					selectFrom.addKeyedListListener(this);
				}

			}
		}

		public override int getSelectedAdditionAction()
		{
			return -1;
		}

		public override int getAdditionalActionCount()
		{
			return (m_allowAdd == false) ? 0 : 1;
		}

		public override List<string[]> getAdditionalActions(bool bReturnAllActions)
		{
			if (m_allowAdd)
			{
				List<string[]> actions = new List<string[]>();
				string sAddCommand = getAttribute("addCommand");
				if (String.IsNullOrEmpty(sAddCommand))
				{
					sAddCommand = "Add New Item";
				}
				// Action array: command name, shown label (the addCommand attribute or "Add New
				// Item"), and a null third slot.
				string[] saAction = { "addNew", sAddCommand, null };
				actions.Add(saAction);
				return actions;
			}
			return null;
		}

		public override void performAction(string[] saAction){
		}

		public override void postInitialize()
		{
			base.postInitialize();
			this.updateChoices();
		}

		public override void launchForm()
		{
			base.launchForm();
			populateList();
		}

		public override void enterField()
		{
			// Update choice UI to current value on enter
			base.enterField();
			// Shown text differs from the raw choice only when append commands exist, so the UI
			// rows are refreshed only then, each with its current suffix state.
			if (m_appendCommandTable.Count > 0 && m_choices != null)
			{
				for (int i = 0; i< m_choices.Count; i++){
					string sChoice = (string)m_choices[i];
					string sDisplay = getAdjustedChoice(sChoice);
					this.updateUiListValue(i, sDisplay);
				}
			}
		}

		public override void UpdateField(ElreTroField AfterField, ElreTroField FromField)
		{
			base.UpdateField(AfterField, FromField);
			if (m_appendCommandTable.Count > 0 && m_choices != null)
			{
				for (int i = 0; i < m_choices.Count; i++)
				{
					string sChoice = (string)m_choices[i];
					string sDisplay = getAdjustedChoice(sChoice);
					this.updateUiListValue(i, sDisplay);
				}
			}
		}

		public virtual void updateChoices()
		{
			string selectKey = getAttribute("selectOnValue");
			if (!String.IsNullOrEmpty(selectKey))
			{
				// A non-empty value from the form names the set to select; an empty one leaves the
				// current set.
				string sValue = m_form.queryValue(selectKey);
				if (!String.IsNullOrEmpty(sValue))
				{
					selectChoiceSet(sValue);
				}
			}
		}

		public override void addItemToList(string sValue, string sDisplay, string sValueType, string RepeatingSequenceId, string RSSubmitXML, bool bAllowDuplicate)
		{
			if (m_choices == null)
			{
				m_choices = new List<Object>();
			}
			// Only the display text is kept, as a plain string, and duplicates are not checked
			// here.
			m_choices.Add(sDisplay);
		}

		public override void updateChoiceSet()
		{
			if (!String.IsNullOrEmpty(m_sCurrentSetKey) && m_choices != null)
			{
				// Writes the live list back under the current key, with a null command slot.
				Object[] choiceSet = { m_sCurrentSetKey, m_choices, null };
				m_choiceSetTable[m_sCurrentSetKey] = choiceSet;
			}
		}

		public string getAdjustedChoice(string sChoice)
		{
			string sAdjusted = sChoice;
			string[] saAppendCommands;
			if (m_appendCommandTable.TryGetValue(sAdjusted, out saAppendCommands))
			{
				// 0 is key, 1 is the string to append, 2 is any/all, 3 is key_value pairs for check
				string sCommandAdjustment = saAppendCommands[1];
				string sCompleteType = saAppendCommands[2];
				string[] saParams = StringUtils.split(saAppendCommands[3], '|');
				bool bShouldAppend = false;
				// Any complete type other than "any" or "all" leaves bShouldAppend false, so
				// nothing is appended.
				if (sCompleteType.Equals("any")){
					for (int i = 0; i < saParams.Length; i++){
						string[] saViewComplete = StringUtils.split(saParams[i], '_');
						ElreTroField viewCompare = m_form.getFieldByIds(long.Parse(saViewComplete[0]), long.Parse(saViewComplete[1]));
						if (viewCompare.isCompleted()){
							bShouldAppend = true;
							break;
						}
					}
				} else if (sCompleteType.Equals("all")){
					bShouldAppend = true;
					// For "all", one incomplete field is enough to leave the choice unadjusted.
					for (int i = 0; i < saParams.Length; i++){
						string[] saViewComplete = StringUtils.split(saParams[i], '_');
						ElreTroField viewCompare = m_form.getFieldByIds(long.Parse(saViewComplete[0]), long.Parse(saViewComplete[1]));
						if (!viewCompare.isCompleted()){
							bShouldAppend = false;
							break;
						}
					}
				}
				if (bShouldAppend){
					sAdjusted += sCommandAdjustment;
				}
			}
			return sAdjusted;
		}

		/// <summary>
		/// The shown text may carry a completion suffix, so the choice it was shown for is set.
		/// </summary>
		public override void setValueFromDisplay(string sValue, bool bValueFromUI)
		{
			if (m_choices != null && sValue != null)
			{
				foreach (string sChoice in m_choices)
				{
					if (getAdjustedChoice(sChoice).Equals(sValue))
					{
						sValue = sChoice;
						break;
					}
				}
			}
			// If no adjusted text matches, the shown text is passed on unchanged.
			setValue(sValue, bValueFromUI);
		}

		public override void setValue(string sValue, bool bValueFromUI)
		{
			// Starts at -1, so an empty value or one not among the choices leaves nothing
			// selected; matching compares raw strings, so adjusted text has to go through
			// setValueFromDisplay first.
			iSelectedIndex = -1;
			if (!StringUtils.isEmpty(sValue) && m_choices != null){
				for (int i = 0; i < m_choices.Count; i ++){
					string choice = (string)m_choices.ElementAt(i);
					if (choice.Equals(sValue)){
						iSelectedIndex = i;
						return;
					}
				}
			}
		}

		protected virtual void updateUiListValue(int iChoice, string sDisplay)
		{

		}


		public virtual void addChoiceSet(string sKey, List<Object> choices, string sCommand){
			Object[] choiceSet = { sKey, choices, sCommand};
			// The first set registered becomes both default and current, with its list live; later
			// sets are only stored. A repeated key throws from Dictionary.Add.
			if (m_choiceSetTable.Count==0)
			{
				m_sDefaultSetKey = sKey;
				m_sCurrentSetKey = sKey;
				m_choices = choices;
			}
			m_choiceSetTable.Add(sKey, choiceSet);
		}


		public  override void setValueToDefault()
		{
			base.setValueToDefault();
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
			selectChoiceSet(setKey);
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
			string sChoiceSelectionAttributes = "choiceSetSelectionKey=\"" + sChoiceSelectionKey + "\" " +
				"choiceSetSelectionValue=\"" + setKey + "\"";
			return sChoiceSelectionAttributes;
		}

		public virtual bool selectChoiceSet(string sKey)
		{
			// Returns true on any switch, even to a key with no registered set, which yields an
			// empty list; the same key returns false and keeps the list.
			if (String.IsNullOrEmpty(m_sCurrentSetKey) || !sKey.Equals(m_sCurrentSetKey))
			{
				m_sCurrentSetKey = sKey;
				Object choiceSetValue;
				Object[] choiceSet = m_choiceSetTable.TryGetValue(sKey, out choiceSetValue) ? (Object[])choiceSetValue : null;
				if (choiceSet != null)
				{
					m_choices = (List<Object>)choiceSet[1];
				}
				else
				{
					m_choices = new List<Object>();
				}
				populateList();
				return true;
			}
			return false;
		}


		public override void reset()
		{
			// Clearing the key lets the next selectChoiceSet call switch even to the same key.
			m_sCurrentSetKey = null;
			base.reset();
		}

		public override void setRepeatingSequence(RepeatingSequence repeatingSequence)
		{
			base.setRepeatingSequence(repeatingSequence);
		}

		public virtual Dictionary<string, Object> getChoiceSetTable()
		{
			// Returns the table itself, so changes made by callers affect this field.
			return m_choiceSetTable;
		}

		public virtual bool isEmpty()
		{
			return (m_choices == null || m_choices.Count == 0);
		}

		public virtual List<Object> getChoices()
		{
			return m_choices;
		}

		public virtual void setChoices(List<Object> choices)
		{
			// The given list becomes the live choices without touching the choice-set table.
			m_choices = choices;
		}
	}
}
