/*
 * Builds an input form from an XML definition and drives the user through it group by group, as
 * far as verification and submission. The constructor parses Section, Group/Page and Field
 * elements into field groups and fields through the client factory. It then links parents, timers
 * and repeating sequences in later passes, once every object exists. At run time executeCommand
 * validates the current group, picks the next visible group and hands it to showGroup, which
 * updates m_iCurrentGroupIndex and the back/next commands. Field values, form state and
 * master-list defaults persist through store classes under keys built from the form id, template
 * id and field id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Xaml.Controls;
using System.Threading;
using System.Diagnostics.Contracts;
namespace ElreTro {
	/// <summary>
	/// Instances normally come from the XML constructor; with the parameterless one every list
	/// stays empty, so showGroup throws until groups are supplied through setFieldGroups.
	/// </summary>
	public class ElreTroForm {

		/// <summary>
		/// GROUP_DISPLAY while paging through groups, ADDITIONAL_DISPLAY after completeForm runs
		/// extra end-of-form processing, and VERIFY_DISPLAY once verifyData has passed; back
		/// commands step through these in reverse.
		/// </summary>
		public enum	Display { GROUP_DISPLAY, ADDITIONAL_DISPLAY, VERIFY_DISPLAY };
		/// <summary>
		/// INDIVIDUALLY validates the current group on each Next or Verify; ALL_AT_ONCE skips that
		/// and validates every group in verifyData instead.
		/// </summary>
		public enum ValidationMethods { ALL_AT_ONCE, INDIVIDUALLY };

		/// <summary>
		/// DateTime.MinValue means unset; GetSubmissionXml writes startTime and endTime only when
		/// both differ from it.
		/// </summary>
		protected DateTime m_StartTime = DateTime.MinValue;
		protected DateTime m_EndTime = DateTime.MinValue;

		/// <summary>
		/// Recomputed by setCurrentBackNextCommands on every showGroup call and overwritten with
		/// CURRENT_BACK/SUBMIT by verifyData.
		/// </summary>
		protected ElreTroCommand	m_currentBackCommand = null;
		protected ElreTroCommand	m_currentNextCommand = null;

		/// <summary>
		/// Set from the root validateMethod attribute; unknown strings leave this default in place.
		/// </summary>
		protected	ValidationMethods ValidateMethod = ValidationMethods.INDIVIDUALLY;

		protected	Display			iDisplay = Display.GROUP_DISPLAY;

		/// <summary>
		/// -1 means no group is entered yet; resetGroups and clearGroups return it to -1, and
		/// showGroup calls exitGroup on the old index only when it is 0 or more.
		/// </summary>
		protected	int				m_iCurrentGroupIndex = -1;
		/// <summary>
		/// Index of the section-level parent of the current group, or -1 when that group has no
		/// parent.
		/// </summary>
		protected	int				m_CurrentSectionIndex = -1;

		/// <summary>
		/// One section-level group per Section element, or exactly one when the document has no
		/// Section elements; each child group points back to its section through setParentGroup.
		/// </summary>
		protected	List<ElreTroFieldGroup> m_groupSections = new List<ElreTroFieldGroup>();
		/// <summary>
		/// launch sets this to true when resuming saved values and to false when starting fresh.
		/// </summary>
		protected	bool			m_bSkipInitialSingleList = false;
		protected	bool			m_bAllowSubmit = true;
		protected	string			LayoutType = "";
		protected	bool			m_bShowOnMainPage = true;

		/// <summary>
		/// Last field in document order marked isMasterList; its display value selects the stored
		/// masterlist_ defaults of other fields.
		/// </summary>
		protected	ElreTroField	m_MasterListField = null;

		/// <summary>
		/// Child groups from every section flattened in parse order; a group's position here is the
		/// index showGroup, setCommands and executeCommand work with.
		/// </summary>
		protected	List<ElreTroFieldGroup>	m_fieldGroups = new List<ElreTroFieldGroup>();
		/// <summary>
		/// Every created field in document order across all groups; getField, size and the verify
		/// summary index into this list.
		/// </summary>
		protected	List<ElreTroField>		m_fields = new List<ElreTroField>();

		protected	bool			m_bModified = false;

		private		string			m_ForceTitle = null;
		private		string			m_ForceDescription = null;
		private		string			m_TaskId = null;

		protected	string			m_Description = "";
		protected	long			m_iId = 0;
		protected	string			m_sTitle = null;
		protected	bool			m_isAvailable = true;
		protected	bool			m_isHidden = false;
		protected	bool			m_bAppBarForm = false;
		protected	string			m_sUnavailableMessage = null;
		protected	ElreTroForm	m_includedByForm = null;
		protected	int				m_iReturnOnSubmission = -1;
		protected	int				m_iIncludedByFormGroup = 0;

		protected	string			m_sRemoteSiteUrl = null;
		protected	bool			m_isSinglePage = false;
		protected	bool			m_isContainer = false;

		protected	Dictionary<string, string>  m_attributes = null;

		/// <summary>
		/// Out target of ParseFieldDefault for every field, so after construction it holds the
		/// default type of the last field parsed.
		/// </summary>
		protected	ElreTroField.DefaultTypes  m_DefaultType = ElreTroField.DefaultTypes.NONE;
		
		/// <summary>
		/// Last-known store values taken from LastKnownStoreValues elements; getLastStoreFieldValue
		/// falls back to it when no device-local value exists.
		/// </summary>
		protected	Dictionary<string, string>		m_storeValuesTable = new Dictionary<string, string>();

		/// <summary>
		/// Reset to origin and zoom 1 on each launch.
		/// </summary>
		public Point				m_CurrentViewerLocation = new Point(0, 0);
		public float				m_CurrentViewerZoom = 1.0F;

		private		List<Object[]>	m_RepeatingSequenceList = new List<Object[]>();

		/// <summary>
		/// Consulted in order on Next; the first listener returning true cancels the move and stops
		/// the rest.
		/// </summary>
		protected	List<FormCommandListener>	m_onNextListenerList = new List<FormCommandListener>();

		public ElreTroForm () {
		}

		public void setLayoutType (string LayoutType) {
			this.LayoutType = LayoutType;
		}

		public string getLayoutType () {
			return LayoutType;
		}

		/// <summary>
		/// When submission is allowed, also records in the tombstone store that this form has
		/// unsaved values (stored as "true") and that it was the last form, at group 0 and not on
		/// the verify page; DoLoadForm reads that flag to offer restoring the previous session.
		/// </summary>
		public void setModified() {
			m_bModified = true;
			if (isAllowSubmit()) {
				ElreTroForm.saveLastTSFormValue(getId(), "true");
				ElreTroForm.saveLastTSForm(getId(), 0, false);
			}
		}

		public bool isModified() {
			return m_bModified;
		}

		/// <summary>
		/// Converts through the BoolString explicit cast; a null result, such as from an absent
		/// attribute, gives Default, so a missing "hidden" attribute yields false.
		/// </summary>
		private static bool ToBool (string Value, bool Default) {
			BoolString BoolValue = (BoolString) Value;
			if (BoolValue == null) {
				return Default;
			}
			return (bool) BoolValue;
		}

		/// <summary>
		/// Keys use XName.ToString, so a namespaced attribute appears as "{namespace}local";
		/// returns null rather than an empty dictionary when the element has no attributes, and
		/// callers must handle that.
		/// </summary>
		private Dictionary<string, string>		GetAllAttributes (XElement Element) {
			Dictionary<String, string>  AttrDict = new Dictionary<string, string>();
			foreach (XAttribute Attr in Element.Attributes()) {
				AttrDict.Add(Attr.Name.ToString(), Attr.Value);
			}
			if (AttrDict.Count == 0) {
				return null;
			}
			return AttrDict;
		}

		/// <summary>
		/// Same as GetAllAttributes with the values typed as Object; also null when there are no
		/// attributes.
		/// </summary>
		private Dictionary<string, Object>		GetAllAttributesAsObjects (XElement Element) {
			Dictionary<String, Object>  AttrDict = new Dictionary<string, Object>();
			foreach (XAttribute Attr in Element.Attributes()) {
				AttrDict.Add(Attr.Name.ToString(), Attr.Value);
			}
			if (AttrDict.Count == 0) {
				return null;
			}
			return AttrDict;
		}

		public bool SkipInitialSingleList () {
			return m_bSkipInitialSingleList;
		}

		public void SetSkipInitialSingleList(bool bSet) {
			m_bSkipInitialSingleList = bSet;
		}

		/// <summary>
		/// Selects a choice set, or for notes a history set, whose key is the current global value
		/// of the variable named by the element's selection-key attribute.
		/// </summary>
		private void SelectChoiceSetFromGlobalKey (XElement FieldElement, ElreTroField Field) {

			// Only the four multi-list, indexed-list and note field types may pass; anything else
			// throws before any attribute is read.
			if (!(Field is MultiListElreTroField) && !(Field is IndexedListElreTroField) && !(Field is IndexedMultiListElreTroField) && !(Field is NotesElreTroField)) {
				throw new Exception("\"Field\" must be a list type or a note type to call the SelectChoiceSetFromGlobalKey method.");
			}

			string  KeyVar = null;
			// Notes name their key variable in historySelectionKey, lists in
			// choiceSetSelectionKey; a missing attribute becomes "" and ends the call.
			if (Field is NotesElreTroField) {
				KeyVar = (string) FieldElement.Attribute("historySelectionKey") ?? "";
			}
			else {
				KeyVar = (string) FieldElement.Attribute("choiceSetSelectionKey") ?? "";
			}
			if (String.IsNullOrEmpty(KeyVar)) {
				return;
			}

			// A global key that was never saved, or was cleared by saving an empty value, returns
			// null, so the field keeps its current selection.
			string  ChildKeyVar = getGlobalKeyValue(KeyVar);
			if (ChildKeyVar == null) {
				return;
			}


			// Dispatches on the runtime type to the matching selector; the first matching branch
			// wins, so ordering matters if one type derives from another.
			if (Field is ListElreTroField) {
				(Field as ListElreTroField).selectChoiceSet(ChildKeyVar);
			}
			else if (Field is MultiListElreTroField) {
				(Field as MultiListElreTroField).selectChoiceSet(ChildKeyVar);
			}
			else if (Field is IndexedListElreTroField) {
				(Field as IndexedListElreTroField).selectChoiceSet(ChildKeyVar);
			}
			else if (Field is IndexedMultiListElreTroField) {
				(Field as IndexedMultiListElreTroField).selectChoiceSet(ChildKeyVar);
			}
			else if (Field is NotesElreTroField) {
				(Field as NotesElreTroField).selectNoteHistorySet(ChildKeyVar);
			}
		}

		/// <summary>
		/// Copies the ListFilter attributes onto the field as raw strings, null where absent; the
		/// single "type" attribute feeds both ListFilterFilterContentType and ListFilterType.
		/// </summary>
		private	void	ParseListFilter(ElreTroField Field, XElement parentNode) {
			XElement 	FilterNode = parentNode.Element("ListFilter");
			if (FilterNode == null) {
				return;
			}
			Field.ListFilterAlwaysShow = (string) FilterNode.Attribute("alwaysShow");
			Field.ListFilterFilterContentType = (string) FilterNode.Attribute("type");
			Field.ListFilterSourceContentType = (string) FilterNode.Attribute("sourceFieldContentType");
			Field.ListFilterSourceField = (string) FilterNode.Attribute("sourceField");
			Field.ListFilterType = (string) FilterNode.Attribute("type");
		}

		/// <summary>
		/// Parses the whole form in one pass over the XML, then resolves cross-references in two
		/// follow-up loops, because parents, start timers and repeating-sequence groups may appear
		/// after the fields that refer to them. Malformed numeric attributes, duplicate keys in
		/// dictionaries and bad repeating-sequence tags throw, ending construction.
		/// </summary>
		public ElreTroForm (ElreTroApplication application, string CreateFromXML, long FormId) { 

			XDocument docData = XDocument.Parse(CreateFromXML);

			XElement docRoot = docData.Root;
			docData = null;

			this.setTitle((string) docRoot.Attribute("title") ?? "");
			this.setId(FormId);
			m_isSinglePage = ToBool((string) docRoot.Attribute("isSinglePage"), false);
			// Debug settings override the XML: forcing single page wins over forcing multi page,
			// and either replaces the isSinglePage attribute.
			if (AppSettings.GetBoolValue(AppSettings.DEBUG_FORCE_SINGLE_PAGE)) {
				m_isSinglePage = true;
			}
			else if (AppSettings.GetBoolValue(AppSettings.DEBUG_FORCE_MULTI_PAGE)) {
				m_isSinglePage = false;
			}
			setSinglePage(m_isSinglePage);
			bool bAllowPhotoPick = ToBool((string) docRoot.Attribute("allowPhotoPick"), true);
			setRemoteSiteUrl((string) docRoot.Attribute("remoteSiteUrl") ?? "");
			// The explicit Int32? cast yields null when the attribute is absent, giving -1, and
			// throws FormatException when it is present but not an integer.
			Int32? ReturnOnSubmissionVal = (Int32?) (docRoot.Attribute("returnOnSubmission"));
			this.setReturnOnSubmission ((ReturnOnSubmissionVal.HasValue) ? (ReturnOnSubmissionVal.Value) : -1);
			this.setHidden(ToBool((string) docRoot.Attribute("hidden"), false));
			// The XML states unavailability, so the parsed value is inverted; no attribute leaves
			// the form available.
			this.setAvailable(!ToBool((string) docRoot.Attribute("unavailable"), false));
			this.setUnavailableMessage((string) docRoot.Attribute("unavailableMessage") ?? "");
			this.setValidateMethod((string) docRoot.Attribute("validateMethod") ?? "");

			// Only applied when the attribute exists: "main;appBar" sets both flags, "appBar"
			// alone turns main-page display off, and no attribute keeps the defaults of main on
			// and app bar off.
			String  DisplayContexts = (String) docRoot.Attribute("displayContexts");
			if (DisplayContexts != null) {
				String[]  Contexts = DisplayContexts.Split(';');
				this.setShowOnMain (Contexts.Contains ("main"));
				this.setAppBarForm (Contexts.Contains ("appBar"));
			}
			this.setAllowSubmit(ToBool((string) docRoot.Attribute("allowSubmit"), true));

			// Takes the first Description element at any depth in document order, so a nested
			// Description can be picked up when no top-level one comes earlier.
			XElement descriptionElement = docRoot.Descendants().Where(Descendant => Descendant.Name == "Description").FirstOrDefault();
			if (descriptionElement != null) {
				m_Description = descriptionElement.Value.Trim();
			}

			m_attributes = this.GetAllAttributes (docRoot);

			// Children waiting for their parent field, keyed "templateId_parentFieldId" and filled
			// while parsing; matched to fields after the loop.
			Dictionary<string, Object>		numericFieldDeferencingTable = new Dictionary<string, Object>();
			// Groups waiting for their parent field, keyed by the raw parentFieldKey string, which
			// must therefore use the "templateId_fieldId" form to match later.
			Dictionary<string, Object>		GroupParentTable = new Dictionary<string, Object>();
			List<Object[]>					RepeatingSequenceList = new List<Object[]>();
			ListAddStore					ListAddStore = new ListAddStore();
			LastFieldValueStore				LastFieldValueStore = new LastFieldValueStore();
			// Keeps one store transaction open for the whole parse and initialize, so default
			// values saved by SaveLastKnownForKeyDefaults are written together at EndTransaction.
			LastFieldValueStore.BeginTransaction();

			// Last DateTime field with timer="start"; every end-timer field is linked to it after
			// parsing.
			DateTimeElreTroField		TimerField = null;

			int sectionId = 0;
			int groupId = 0;

			IEnumerator<XElement>			sectionEnum = docRoot.Elements ("Section").GetEnumerator();
			bool							HasMoreSections = sectionEnum.MoveNext();
			// Counters for automatic negative ids: the first auto field gets -1 and later ones -2,
			// -3 and so on, keeping them apart from explicit positive ids.
			long							fieldId = -1;
			long							groupKey = -1;

			// A do-while so that a document without Section elements still runs once, using the
			// root itself as the layout root.
			do {
				ElreTroFieldGroup childFieldGroup = null;
				// The section group uses sectionId as template id, key and group id alike,
				// starting at 0.
				ElreTroFieldGroup group = App.application.getClientFactory().createFieldGroup(this, sectionId, sectionId, sectionId);
				group.setLayout("standard");

				List<ElreTroFieldGroup>  groupList = group.GetChildGroupList();
				m_groupSections.Add (group);

				XElement layoutRoot = null;
				if (HasMoreSections) {
					layoutRoot = sectionEnum.Current;
				}
				else {
					layoutRoot = docRoot;
				}
				string layout = null;

				// Only real Section elements carry a layout attribute; the fallback root section
				// stays "standard".
				if (HasMoreSections) {
					layout = (string) layoutRoot.Attribute ("layout") ?? "standard";
					group.setLayout (layout);
				}

				sectionId += 1;
				// Union keeps all Group elements first and then all Page elements, so when both
				// kinds are mixed the groups are not in document order.
				IEnumerable<XElement>	GroupPageList = layoutRoot.Elements ("Group").Union (layoutRoot.Elements ("Page"));
				foreach(XElement groupElement in GroupPageList) {
	
				if (groupElement != null) {

					long templateId = (long?) groupElement.Attribute("templateId") ?? 0;
					string sTitle = (string) groupElement.Attribute("title") ?? "";
					string type = (string) groupElement.Attribute ("type");
					// The auto key is consumed even when an explicit id is used. A numeric id
					// replaces it; a non-numeric, non-AUTO id makes Int64.TryParse write 0.
					long KeyToIndexUnder = groupKey--;
					string KeyAttr = (string) groupElement.Attribute ("id");
					if (!string.IsNullOrEmpty(KeyAttr) && KeyAttr.ToUpper() != "AUTO") {
						Int64.TryParse (KeyAttr, out KeyToIndexUnder);
					}
					Int32?	MinRequiredValue = (Int32?) groupElement.Attribute ("atLeastRequired");
					Int64?	IncludedAppId = (Int64?) groupElement.Attribute ("includedAppId");
					string	HideForLayout = (string) groupElement.Attribute ("hideForLayout") ?? "";

					// Group ids count up across all sections, so the second section's first group
					// continues from where the first section stopped.
					childFieldGroup = App.application.getClientFactory().createFieldGroup(this, templateId, KeyToIndexUnder, groupId);
					childFieldGroup.setGroupTitle(sTitle);
					groupId += 1;
					childFieldGroup.setHideForLayout (HideForLayout);

					// All FieldSet keys are gathered into one inner list, so two FieldSet elements
					// with keys "5_1" and "5_2" give [["5_1","5_2"]]; with no FieldSets element
					// the list is empty.
					if (childFieldGroup.getGroupType() == "indexedChildGroup" || childFieldGroup.getGroupType() == "indexedChildPage") {		// Set all field sets.
						List<List<string>>	FieldSetsList = new List<List<string>>();
						XElement FieldSetsElement = groupElement.Element ("FieldSets");
						if (FieldSetsElement != null) {
							List<String>	InnerList = new List<string>();
							foreach (XElement FieldSet in FieldSetsElement.Elements("FieldSet")) {
								String	FieldKey = (String) FieldSet.Attribute("fieldKey");
								InnerList.Add (FieldKey);
							}
							FieldSetsList.Add (InnerList);
						}

						childFieldGroup.setAllFieldSets (FieldSetsList);
					}

					// Groups shown under a field are parked here by key and attached to that field
					// after all fields exist.
					string sParentFieldKey = (string) groupElement.Attribute ("parentFieldKey") ?? "";
					if (sParentFieldKey.Length > 0) {
						Object childGroupObject = null;
						GroupParentTable.TryGetValue (sParentFieldKey, out childGroupObject);
						List<ElreTroFieldGroup> childGroupList = (List<ElreTroFieldGroup>) childGroupObject;
						if (childGroupList == null)	{
							childGroupList = new List<ElreTroFieldGroup>();
							GroupParentTable.Add (sParentFieldKey, childGroupList);
						}
						childGroupList.Add (childFieldGroup);
					}
					// Each of these lists is null when its attribute is absent or empty.
					childFieldGroup.setShowOnFieldList(GetStringPairsListAttribute(groupElement, "showOnField"));
					childFieldGroup.setHideOnFieldList(GetStringPairsListAttribute(groupElement, "hideOnField"));
					childFieldGroup.setNextNavCommandList(GetStringPairsListAttribute(groupElement, "nextNavCommands"));
					childFieldGroup.setPrevNavCommandList(GetStringPairsListAttribute(groupElement, "previousNavCommands"));
					childFieldGroup.setParentGroup (group);

					groupList.Add (childFieldGroup);
					m_fieldGroups.Add(childFieldGroup);

				

					// Fields without a type attribute, or with an empty one, are skipped without
					// consuming an automatic id.
					foreach (XElement fieldElement in groupElement.Elements("Field")) {
					if (fieldElement != null) {
						string	TypeString = (string) fieldElement.Attribute("type") ?? "";
						if (string.IsNullOrEmpty(TypeString)) {
							continue;
						}

						long FieldTemplateId = (long?) fieldElement.Attribute ("templateId") ?? 0;
						// Same id rules as for groups: auto ids count down from -1, and a
						// non-numeric explicit id becomes 0.
						long FieldKeyToIndexUnder = fieldId--;
						string FKeyAttr = (string) fieldElement.Attribute ("id");
						if (!string.IsNullOrEmpty(FKeyAttr) && FKeyAttr.ToUpper() != "AUTO") {
							Int64.TryParse (FKeyAttr, out FieldKeyToIndexUnder);
						}
						string FsTitle = (string) fieldElement.Attribute ("prompt") ?? "";
						// Reuses the group's variable; the group already received its own value at
						// setHideForLayout above, so only the field is affected from here on.
						HideForLayout = (string) fieldElement.Attribute ("hideForLayout") ?? "";
						bool	bIsMasterList = ToBool((string) fieldElement.Attribute ("isMasterList"), false);
						string	sDisplayMessage = null;

						// Strip any trailing : in the prompt
						FsTitle = StringUtils.removeTrailingColon(FsTitle);

						// required defaults to false; some factory calls take it directly, others
						// get it afterwards through setRequired.
						bool bIsRequired = ToBool((string) fieldElement.Attribute ("required"), false);
						ElreTroField fieldRef = null;

						List<Object>  choiceArray = new List<Object>();
						XElement      ListItems = fieldElement.Element("ListItems");
						if (ListItems != null) {
							foreach (XElement listItem in ListItems.Elements("ListItem")) {
								choiceArray.Add (listItem.Value.Trim());
							}
						}

						// Each case builds one field through the client factory; unknown types
						// leave fieldRef null, and the field is dropped without an error.
						switch (TypeString) {
						case "Text":
							// Missing maxLength gives 255; a present but non-integer value makes
							// the explicit int cast throw FormatException.
							int TextMaxLength = fieldElement.Attribute ("maxLength") == null ? 255 : (int)fieldElement.Attribute ("maxLength");
							fieldRef = App.application.getClientFactory().createTextField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired, sDisplayMessage, TextMaxLength);
							break;

						case "Numeric":
							Int32 maxLength = (Int32?) fieldElement.Attribute ("maxLength") ?? 255;
							bool	bAllowNegatives = ToBool((string) fieldElement.Attribute ("allowNegatives"), false);
							fieldRef = App.application.getClientFactory().createNumericField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired, sDisplayMessage, maxLength, 0, bAllowNegatives);
							break;

						case "Email":
							fieldRef = App.application.getClientFactory().createEmailField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired);
							break;
						
						case "Yes/No":
							fieldRef = App.application.getClientFactory().createYesNoField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, sDisplayMessage);
							fieldRef.setRequired (bIsRequired);
							string yesTitle = (string) fieldElement.Attribute("yesValue") ?? "Yes";
							string noTitle = (string) fieldElement.Attribute("noValue") ?? "No";
							(fieldRef as YesNoElreTroField).setYesNoText (yesTitle, noTitle);
							break;
						
						case "Checkbox":
							// With isGreenRed the checkbox becomes a Yes/No field, so its value
							// behaves as a two-state choice rather than a checkbox.
							bool isGreenRed = ToBool((string) fieldElement.Attribute("isGreenRed"), false);
							if (isGreenRed) {
								fieldRef = App.application.getClientFactory().createYesNoField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, sDisplayMessage);
								string greenTitle = (string) fieldElement.Attribute("yesValue") ?? "Yes";
								string redTitle = (string) fieldElement.Attribute("noValue") ?? "No";
								(fieldRef as YesNoElreTroField).setYesNoText (greenTitle, redTitle);
							}
							else {
								fieldRef = App.application.getClientFactory().createCheckboxField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, isGreenRed, sDisplayMessage);
								string yesText = (string) fieldElement.Attribute("yesValue") ?? "Yes";
								string noText = (string) fieldElement.Attribute("noValue") ?? "No";
								(fieldRef as CheckboxElreTroField).setYesNoText (yesText, noText);
							}
							fieldRef.setRequired (bIsRequired);
							break;
						
						case "Date":
							fieldRef = App.application.getClientFactory().createDateField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired);
							break;
						
						case "DateTime":
							fieldRef = App.application.getClientFactory().createDateTimeField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired);
							// Only "start" and "end" set a timer; the end field's start reference
							// is null until the post-parse loop links it to TimerField.
							string sTimer = (string) fieldElement.Attribute("timer") ?? "";
							DateTimeElreTroField timeField = fieldRef as DateTimeElreTroField;
							if (!string.IsNullOrEmpty(sTimer) && timeField != null) {
								if (sTimer == "start") {
									timeField.SetTimerType (DateTimeElreTroField.TimerType.Start, null);
									TimerField = timeField;
								}
								else if (sTimer == "end") {
									timeField.SetTimerType (DateTimeElreTroField.TimerType.End, null);
								}
							}
							break;
						
						case "Large text":
							fieldRef = App.application.getClientFactory().createLargeTextField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired, sDisplayMessage);
							break;

						case "Note":
							fieldRef = App.application.getClientFactory().createNotesField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired, sDisplayMessage);
							// Each History element becomes one history set keyed by its key
							// attribute; a note without a timestamp stores -1.
							foreach (XElement history in fieldElement.Elements("History")) {
								string historyKey = (string) history.Attribute("key") ?? "";
								NotesHistorySet set = new NotesHistorySet(historyKey, null);
								foreach (XElement note in history.Elements("Note")) {
									string user = (string) note.Attribute("user") ?? "";
									Int64 timestamp = (Int64?)note.Attribute("timestamp") ?? -1;
									string description = note.Value;
									NotesElreTroField.AddHistoryItem (set, user, timestamp, description);
								}

								NotesElreTroField notesField = fieldRef as NotesElreTroField;
								notesField.addNoteHistorySet (set);
							}
							// Runs after every history set has been added, so the global key can
							// select any of them.
							SelectChoiceSetFromGlobalKey (fieldElement, fieldRef as NotesElreTroField);
							break;
						
						// This is the only case that sets sDisplayMessage before creating the
						// field; for every other type it is null at this point.
						case "Display":
							string dMessage = (string) fieldElement.Attribute ("displayMessage");
							if (!string.IsNullOrEmpty (dMessage)) {
								sDisplayMessage = dMessage;
							}
							fieldRef = App.application.getClientFactory().createDisplayField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, sDisplayMessage);
							Dictionary<string, string> valueTable = null;
							// The value table is created only when at least one KeyedValue exists;
							// repeating a key throws from Dictionary.Add.
							foreach (XElement KeyedValueElement in fieldElement.Elements("KeyedValue")) {
								if (valueTable == null) {
									valueTable = new Dictionary<string, string>();
								}
								string vkey = (string) KeyedValueElement.Attribute ("key") ?? "";
								string vValue = KeyedValueElement.Value;
								valueTable.Add (vkey, vValue);
							}
							if (valueTable != null) {
								(fieldRef as DisplayElreTroField).setValueTable (valueTable);
							}
							break;

						case "Image":
							fieldRef = application.getClientFactory().createImageField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle);
							string ImgPath = (string) fieldElement.Attribute ("localPath") ?? "";
							if (!string.IsNullOrEmpty(ImgPath)) {
								(fieldRef as ImageElreTroField).setLocalPath (ImgPath);
							}
							// Stored ids are prefixed with "r", so uploadedFileId 42 becomes
							// "r42"; without the attribute only the local path is set.
							Int64? FileId = (Int64?) fieldElement.Attribute ("uploadedFileId");
							if (FileId == null) {
								break;
							}
							(fieldRef as ImageElreTroField).setFileId ("r" + FileId.ToString());
							break;
			
						// Menu, List and IndexedList all produce the same indexed list field.
						case "Menu":
						case "List":
						case "IndexedList":
							IndexedListElreTroField	indexedListField = App.application.getClientFactory().createIndexedListField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, null, sDisplayMessage);
							fieldRef = indexedListField;

							fieldRef.setRequired (bIsRequired);
							bool	hasAdditionalInfo = false;

							// Each ChoiceSet adds a set under its key. The call sits left of || so
							// every set is still added after one reports info items;
							// hasAdditionalInfo ends true if any set had some.
							if (fieldElement.Element ("ChoiceSet") != null) {
								UInt32 KeyCount = 0;
								foreach (XElement ChoiceSetNode in fieldElement.Elements("ChoiceSet")) {
									++KeyCount;
									string sKey = (string) ChoiceSetNode.Attribute ("key") ?? "";
									string sCommand = (string) ChoiceSetNode.Attribute ("command") ?? "";
									hasAdditionalInfo = this.addIndexedListChoiceNodes (indexedListField, ChoiceSetNode, sKey, sCommand) || hasAdditionalInfo;
								}
								if (KeyCount == 0) {
									hasAdditionalInfo = this.addIndexedListChoiceNodes (indexedListField, fieldElement, "default", null) || hasAdditionalInfo;
								}
							}
							else {
								// Without ChoiceSet elements the plain ListItems become the
								// "default" set.
								this.addIndexedListItemNodes (indexedListField, fieldElement);
							}

							indexedListField.setAllowAdd (ToBool((string) fieldElement.Attribute ("allowAdd"), false));
							indexedListField.setHasAdditionalInfo (hasAdditionalInfo);

							// Add last known store values
							XElement LastKnownStoreValues = fieldElement.Element ("LastKnownStoreValues");
							if (LastKnownStoreValues != null) {
								// Entries with an empty key or value are ignored; a key repeated
								// across elements or fields makes setLastStoreFieldValue throw,
								// since it uses Dictionary.Add.
								foreach (XElement lastKnown in LastKnownStoreValues.Elements("LastKnownStoreValue")) {
									string lkey = (string) lastKnown.Attribute ("key");
									string lvalue = lastKnown.Value.Trim();
									if (!StringUtils.isEmpty(lkey) && !StringUtils.isEmpty(lvalue)) {
										setLastStoreFieldValue(lkey, lvalue);
									}
								}
							}

							// KeySelection sets how the selection key is built and which
							// referenced fields supply its parts.
							XElement KeySelection = fieldElement.Element ("KeySelection");
							if (KeySelection != null) {
								string ChoiceSeparator = (string) KeySelection.Attribute ("separator") ?? "";
								string ChoiceType = (string) KeySelection.Attribute ("type") ?? "";
								indexedListField.SetSelectionKeyType (ChoiceType, ChoiceSeparator);

								this.addIndexedListKeySelection (indexedListField, KeySelection);
							}


							// Runs last so the global key can select among all sets added above.
							SelectChoiceSetFromGlobalKey (fieldElement, indexedListField);
							break;

						case "Multi-List":
						case "IndexedMultiList":
							IndexedMultiListElreTroField  multiListField = App.application.getClientFactory().createIndexedMultiListField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired, null, sDisplayMessage);
							fieldRef = multiListField;

							bool	haveAnyChoiceNodes = false;
							UInt32 MultiKeyCount = 0;

							// Same set-building rules as the single list, with the call kept left
							// of || for the same reason.
							if (fieldElement.Element ("ChoiceSet") != null) {
								foreach (XElement ChoiceSetNode in fieldElement.Elements("ChoiceSet")) {
									++MultiKeyCount;
									string sKey = (string) ChoiceSetNode.Attribute ("key") ?? "";
									string sCommand = (string) ChoiceSetNode.Attribute ("command") ?? "";
									haveAnyChoiceNodes = this.addIndexedListChoiceNodes (multiListField, ChoiceSetNode, sKey, sCommand) || haveAnyChoiceNodes;
								}
								if (MultiKeyCount == 0) {
									haveAnyChoiceNodes = this.addIndexedListChoiceNodes (multiListField, fieldElement, "default", null) || haveAnyChoiceNodes;
								}
							}
							else {		// Assume new choice set.
								this.addIndexedListItemNodes (multiListField, fieldElement);
							}

							multiListField.setEitherOr (ToBool((string) fieldElement.Attribute ("eitherOr"), false));
							multiListField.setEitherOrItem ((int?) fieldElement.Attribute ("eitherOrItemNumber") ?? 0);
							multiListField.setAllowAdd (ToBool((string) fieldElement.Attribute ("allowAdd"), false));

							// Old-style values split on '~' into entries and each entry on ';', so
							// "a;b~c" becomes [["a","b"],["c"]].
							string MandatoryValueString = (string) fieldElement.Attribute ("mandatoryValues");
							if (!StringUtils.isEmpty(MandatoryValueString)) {	// Load old-style mandatory values.
								List<Object>	OList = new List<Object>();
								string[]	MandatoryValueList = StringUtils.split (MandatoryValueString, '~');
								foreach (String Val in MandatoryValueList) {
									OList.Add (StringUtils.split (Val, ';'));
								}
								multiListField.setMandatoryValuesList (OList);
							}


							// Get any permanent opt-out choications
							XElement PermanentChoiceCollection = fieldElement.Element("PermanentChoices");
							if (PermanentChoiceCollection != null) {
								foreach (XElement element in PermanentChoiceCollection.Elements("Choice")) {
									string sValue = (string) element.Attribute("value");
									string sDisplay = (string) element.Attribute("display");
									if (StringUtils.isEmpty(sValue) || StringUtils.isEmpty (sDisplay)) {
										continue;
									}

									// Permanent choices use the nine slots of every list item,
									// with only value and display set. Entries missing either
									// value or display are skipped.
									multiListField.addPermanentChoice (new string[] {sValue, sDisplay, null, null, null, null, null, null, null});
								}
							}

							SelectChoiceSetFromGlobalKey (fieldElement, multiListField);

							break;
						
						case "Phone":
							fieldRef = application.getClientFactory().createPhoneNumberField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired);
							break;

						case "QueryIndexedList":
							fieldRef = application.getClientFactory().createQueryIndexedListField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle);
							break;

						case "BarCode":
							bool isMultiCode = ToBool((string) fieldElement.Attribute ("multiCode"), false);
							fieldRef = application.getClientFactory().createBarCodeElreTroField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired, isMultiCode);
							break;
						
						case "Photo":
							fieldRef = application.getClientFactory().createPhotoElreTroField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired);
							// The field's own allowPhotoPick overrides the form-level value, which
							// defaults to true.
							bool bLocalAllowPhotoPick = ToBool((string) fieldElement.Attribute ("allowPhotoPick"), bAllowPhotoPick);
							(fieldRef as PictureElreTroField).bAllowPhotoPick = bLocalAllowPhotoPick;
							break;

						case "Signature":
							fieldRef = application.getClientFactory().createSignatureElreTroField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired);
							break;

						case "Url":
							fieldRef = application.getClientFactory().createUrlField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle);
							fieldRef.setRequired (bIsRequired);
							// Label comes from urlButtonTitle, else from urlLabel; the url
							// attribute wins, else urlPrefix followed by urlBody, so prefix "a/"
							// and body "b" give "a/b".
							string urlTitle = (string) fieldElement.Attribute ("urlButtonTitle") ?? "";
							if (String.IsNullOrEmpty(urlTitle)) {
								urlTitle = (string) fieldElement.Attribute ("urlLabel") ?? "";
							}
							string UrlVal = (string) fieldElement.Attribute ("url") ?? "";
							string urlPrefix = (string) fieldElement.Attribute ("urlPrefix") ?? "";
							string urlBody = (string) fieldElement.Attribute ("urlBody") ?? "";
							if (String.IsNullOrEmpty(UrlVal)) {
								UrlVal = urlPrefix + urlBody;
							}
							Int64? uploadedFileIdVal = (Int64?) fieldElement.Attribute ("uploadedFileId");
							(fieldRef as UrlElreTroField).setUrl (UrlVal);
							(fieldRef as UrlElreTroField).setLabel (urlTitle);
							if (uploadedFileIdVal == null) {
								break;
							}
							(fieldRef as UrlElreTroField).setFileId ("r" + uploadedFileIdVal.ToString());
							break;
						
						case "TimeSheet":
							// Categories become two-element [id, display] arrays, with "" for
							// missing attributes.
							List<Object>  localChoiceArray = new List<Object>();
							XElement      listItems = fieldElement.Element("CategoryList");
							if (listItems != null) {
								foreach (XElement categoryElement in listItems.Elements("Category")) {
									string idString = (string) categoryElement.Attribute ("id") ?? "";
									string displayString = (string) categoryElement.Attribute ("display") ?? "";
									string[] itemArray = new string[] {idString, displayString};
									localChoiceArray.Add (itemArray);
								}
							}

							string[]      validTimeInterval = null;
							string		fieldTimeValues = (string) fieldElement.Attribute ("timeValues");
							// timeValues "15|30|60" gives three interval strings; no attribute
							// gives an empty array.
							if (!StringUtils.isEmpty(fieldTimeValues)) {
								validTimeInterval = StringUtils.split (fieldTimeValues, '|');
							}
							else {
								validTimeInterval = new string[] {};
							}

							fieldRef = application.getClientFactory().createTimeSheetElreTroField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired, localChoiceArray, validTimeInterval);

							break;

						case "FileBrowser":
							fieldRef = application.getClientFactory().createFileBrowserElreTroField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle);
							break;

						case "Contact-List":
							// Contact lists are created as plain text fields with a 255 limit.
							fieldRef = App.application.getClientFactory().createTextField (FieldTemplateId, FieldKeyToIndexUnder, FsTitle, bIsRequired, null, 255);
							break;

						default:
							fieldRef = null;
							break;
						}

						// Everything below applies only to fields that were created; it wires the
						// field into its group and form before defaults and references are parsed.
						if (fieldRef != null) {
							childFieldGroup.addField (fieldRef);
							m_fields.Add(fieldRef);
							fieldRef.setGroup (childFieldGroup);
							fieldRef.setForm (this);
							fieldRef.setHideForLayout (HideForLayout);

							// A later master-list field replaces an earlier one, so the last
							// marked field wins.
							if (bIsMasterList) {
								m_MasterListField = fieldRef;
							}
							fieldRef.SetAsMasterList(bIsMasterList);
							fieldRef.setShowOnFieldList (GetStringPairsListAttribute (fieldElement, "showOnField"));
							fieldRef.setHideOnFieldList(GetStringPairsListAttribute(fieldElement, "hideOnField"));

							// The default text replaces sDisplayMessage and becomes the field's
							// default value; ParseFieldDefault returns "" when there is no Default
							// element.
							sDisplayMessage = ParseFieldDefault (fieldElement, fieldRef, FieldTemplateId, FieldKeyToIndexUnder, out m_DefaultType);
							fieldRef.setDefaultType (m_DefaultType);
							fieldRef.setDefaultValue (sDisplayMessage);

							this.ParseListFilter (fieldRef, fieldElement);


							string IndexIdStr = (string) fieldElement.Attribute ("validationIndexFieldId");
							string IndexAppIdStr = (string) fieldElement.Attribute ("validationIndexAppId");
							if (!string.IsNullOrEmpty (IndexIdStr)) {
								// The inner throw happens inside the outer try, so the outer catch
								// replaces it and the caller sees the validationIndexFieldId
								// message in both cases.
								try {
									long indexId = long.Parse (IndexIdStr);
									fieldRef.setValidationIndexFieldId (indexId);
									if (!StringUtils.isEmpty (IndexAppIdStr)) {
										try {
											long	indexAppId = long.Parse (IndexAppIdStr);
											fieldRef.setValidationIndexAppId (indexAppId);
										}
										catch (Exception) {
											throw new Exception ("Invalid data: Invalid \"validationIndexAppId\" attribute.");
										}
									}
								}
								catch (Exception) {
									throw new Exception ("Invalid data: Invalid \"validationIndexFieldId\" attribute.");
								}
							}



							string parentFieldIdStr = (string) fieldElement.Attribute ("parentFieldId");
							if (!StringUtils.isEmpty (parentFieldIdStr)) {
								// Parsing only checks that the id is numeric; the original string
								// is what forms the lookup key.
								try {
									long parentFieldId = long.Parse(parentFieldIdStr);
								}
								catch (Exception) {
									throw new Exception ("Invalid data: Invalid \"parentFieldId\" attribute.");
								}

								// The key combines the child's own template id with the parent id,
								// so a child with template 5 and parentFieldId 12 waits under
								// "5_12" and is attached only to the field with template 5 and id
								// 12.
								string   lookupKey = String.Format ("{0}_{1}", fieldRef.getTemplateId (), parentFieldIdStr);
								List<ElreTroField>  fieldList = null;
								if (!numericFieldDeferencingTable.ContainsKey (lookupKey)) {
									fieldList = new List<ElreTroField>();
									numericFieldDeferencingTable.Add (lookupKey, fieldList);
								}
								else {
									fieldList = (List<ElreTroField>) numericFieldDeferencingTable[lookupKey];
								}
								fieldList.Add (fieldRef);
							}	
							
							XElement   RepeatingSequenceElement = fieldElement.Element ("RepeatingSequence");
							if (RepeatingSequenceElement != null) {
								// returnPage and pageList are accepted in place of returnGroup and
								// groupList.
								string	sReturnGroup = (string)	RepeatingSequenceElement.Attribute ("returnGroup") ?? "";
								if (string.IsNullOrEmpty(sReturnGroup)) {
									sReturnGroup = (string)	RepeatingSequenceElement.Attribute ("returnPage") ?? "";
								}
								string	sGroupList = (string) RepeatingSequenceElement.Attribute ("groupList") ?? "";
								if (string.IsNullOrEmpty(sGroupList)) {
									sGroupList = (string) RepeatingSequenceElement.Attribute ("pageList") ?? "";
								}

								// Tags are stored as strings and resolved after parsing, because
								// the listed groups may come later in the document.
								Object[]  FieldGroupRefs = new Object[] {fieldRef, sReturnGroup, sGroupList};
								RepeatingSequenceList.Add (FieldGroupRefs);
							}

							// Not null here, since fields reaching this point have a type
							// attribute. A FieldAttribute key that repeats an XML attribute name
							// throws from Add.
							Dictionary<string, string> pairTable = this.GetAllAttributes (fieldElement);
							foreach (XElement PairElement in fieldElement.Elements ("FieldAttribute")) {
								string Key = (string) PairElement.Attribute ("key") ?? "";
								string sValue = PairElement.Value.Trim ();
								pairTable.Add (Key, sValue);
							}
							fieldRef.setAttributes (pairTable);
						}
					}
				}
				}
				}

			// Advances to the next Section; with no sections the first MoveNext already returned
			// false, so the loop body runs once.
			HasMoreSections = sectionEnum.MoveNext();
			} while (HasMoreSections);


			// Second pass over all fields: links end timers to the start timer and attaches
			// waiting child fields and groups whose key is this field's "templateId_id".
			for (int i = 0; i < m_fields.Count; ++i) {
				// If no start timer exists, end timers keep a null start reference.
				if ((m_fields[i] is DateTimeElreTroField) && (TimerField != null)) {
					DateTimeElreTroField timeField = m_fields[i] as DateTimeElreTroField;
					if (timeField.GetTimerType() == DateTimeElreTroField.TimerType.End) {
						timeField.SetTimerType (DateTimeElreTroField.TimerType.End, TimerField);
					}
				}

				string  lookupKey = String.Format ("{0}_{1}", m_fields[i].getTemplateId(), m_fields[i].getId());
				if (numericFieldDeferencingTable.ContainsKey (lookupKey)) {
				List<ElreTroField> fieldsReferencingNumericField = (List<ElreTroField>) numericFieldDeferencingTable[lookupKey];
					for (int j = 0; j < fieldsReferencingNumericField.Count; ++j) {
						ElreTroField FieldRef = fieldsReferencingNumericField[j];
						m_fields[i].addChildField (FieldRef);
						FieldRef.setParentField (m_fields[i]);
					}
				}
				// Groups parked under parentFieldKey match here only when that key spells this
				// field's "templateId_id" exactly.
				if (GroupParentTable.ContainsKey (lookupKey)) {
				List<ElreTroFieldGroup>	ChildGroups = (List<ElreTroFieldGroup>) GroupParentTable[lookupKey];
					for (int j = 0; j < ChildGroups.Count; ++j) {
						ElreTroFieldGroup ChildGroup = ChildGroups[j];
						m_fields[i].addChildGroup (ChildGroup);
						ChildGroup.setParentField (m_fields[i]);
					}
				}
			}

			// Third pass: builds one RepeatingSequence per field that declared one and binds its
			// groups.
			for (int i = 0; i < RepeatingSequenceList.Count; ++i) {
				Object[]  aPair = RepeatingSequenceList[i];
				ElreTroField fieldRef = (ElreTroField) aPair[0];
				string ReturnGroupTag = (string) aPair[1];
				string GroupTagList = (string) aPair[2];

				RepeatingSequence  aRSeq = null;
				aRSeq = new RepeatingSequence (this, fieldRef);
				// The return tag, like each group list entry (separated by '|', e.g. "10_3|10_4"),
				// is "templateId_groupId" (e.g. "10_3"): its first part, read into GroupId, is
				// passed as getGroupByIds' template id.
				string[] GroupKey = StringUtils.split (ReturnGroupTag, '_');
				// Non-numeric tag parts make long.Parse throw, which ends construction.
				long GroupId = long.Parse (GroupKey[0]);
				long TemplateId = long.Parse (GroupKey[1]);

				aRSeq.setReturnDisplayGroup (getGroupByIds (m_fieldGroups, GroupId, TemplateId));

				string[] GroupTags = StringUtils.split (GroupTagList, '|');
				List<ElreTroFieldGroup>		GroupList = new List<ElreTroFieldGroup>();
				for (int j = 0; j < GroupTags.Length; ++j) {
					// Each tag's first part is used as the template id and the second as the group
					// id.
					string[]	IdTags = StringUtils.split (GroupTags[j], '_');
					long TId = long.Parse (IdTags[0]);
					long GId = long.Parse (IdTags[1]);
					ElreTroFieldGroup  aGroup = getGroupByIds (m_fieldGroups, TId, GId);
					// Unmatched tags are skipped, but j still counts them, so a group's sequence
					// index is its tag's position in the list.
					if (aGroup != null) {
						aGroup.setRepeatingSequence (aRSeq);
						aGroup.setRepeatingSequenceIndex (j);
						GroupList.Add (aGroup);
					}
				}
				fieldRef.setRepeatingSequence (aRSeq);
				aRSeq.setGroups (GroupList);
			}

			// Runs inside the open transaction, so initialization writes are committed together
			// with the parse.
			initialize(m_fieldGroups, m_fields);
			LastFieldValueStore.EndTransaction();
		}
		
		/// <summary>
		/// For each keyed Value element with non-empty text, compares the text with the cached
		/// server value for that key. Only when the server value changed are both the masterlist_
		/// and serverlist_ copies rewritten, so a value edited on the device survives reloads until
		/// the server sends a different one.
		/// </summary>
		private void			SaveLastKnownForKeyDefaults (XElement DefaultElement, long templateId, long FieldId) {
			long FormId = getId();

			foreach (XElement ValueElement in DefaultElement.Elements ("Value"))	{
				string Key = (string) ValueElement.Attribute ("key");
				if (Key == null) {
					continue;
				}
				string LastKnowValue = ValueElement.Value.Trim();
				if (string.IsNullOrEmpty (LastKnowValue)) {
					continue;
				}

				string CurrentServerKeyVal = getServerMasterListFieldValue (templateId, FieldId, Key);
				if (LastKnowValue != CurrentServerKeyVal) {
					saveLastMasterGlobalFieldValue (templateId, FieldId, Key, LastKnowValue);
					saveServerMasterGlobalFieldValue (templateId, FieldId, Key, LastKnowValue);
				}
			}
		}

		/// <summary>
		/// Returns the default text and reports its kind through DefaultType; both "Default" and
		/// "default" element names are accepted.
		/// </summary>
		private string ParseFieldDefault (XElement FieldElement, ElreTroField Field, long templateId, long FieldId, out ElreTroField.DefaultTypes DefaultType) {
			DefaultType = ElreTroField.DefaultTypes.NONE;

			XElement  childElement = FieldElement.Element ("Default");
			if (childElement == null) {
				childElement = FieldElement.Element("default");
			}
			if (childElement == null) {
				return "";
			}

			string returnValue = "";

			if (childElement != null)	{
				XElement gChildElement = null;
				// A Default element without a type reads as "" and lands in the default case, so
				// <Default>abc</Default> gives SPECIFICVALUE "abc".
				string type = (string) childElement.Attribute ("type") ?? "";
				switch (type) {
				case "none":
					// noop
					break;
				case "lastKnownForm":
					DefaultType = ElreTroField.DefaultTypes.LASTKNOWNFORM;
					// Returns the server's last form value when present; otherwise the type is
					// still LASTKNOWNFORM with "" as text.
					gChildElement = childElement.Element ("LastFormValue");
					if (gChildElement == null) {
						break;
					}
					returnValue = gChildElement.Value.Trim ();
					break;
				case "lastKnownUser":
					DefaultType = ElreTroField.DefaultTypes.LASTKNOWNUSER;
					break;
				case "lastKnownStore":
					DefaultType = ElreTroField.DefaultTypes.LASTKNOWNSTORE;
					break;
				case "selectByGlobalKey":
					string  sGlobalKey = (string) childElement.Attribute ("globalKey");
					// Without a globalKey the type stays NONE and nothing is saved.
					if (string.IsNullOrEmpty(sGlobalKey)) {
						break;
					}
					Field.setDefaultGlobalKey (sGlobalKey);
					DefaultType = ElreTroField.DefaultTypes.SELECTBYGLOBALKEY;
					SaveLastKnownForKeyDefaults (childElement, templateId, FieldId);
					break;
				case "lastKnownForMasterList" :			// API 1.3
				case "lastKnownMasterListValue" :		// API 1.4
					DefaultType = ElreTroField.DefaultTypes.LASTKNOWNFORMASTERLIST;
					SaveLastKnownForKeyDefaults (childElement, templateId, FieldId);
					break;
				case "specificValue":
					DefaultType = ElreTroField.DefaultTypes.SPECIFICVALUE;
					// Accepts either a nested Value element or the Default element's own text.
					gChildElement = childElement.Element ("Value");
					if (gChildElement == null) {
						returnValue = childElement.Value.Trim();
						break;
					}
					returnValue = gChildElement.Value.Trim();
					break;
				case "currentDate":
					DefaultType = ElreTroField.DefaultTypes.CURRENTDATE;
					break;
				default:
					DefaultType = ElreTroField.DefaultTypes.SPECIFICVALUE;
					returnValue = childElement.Value.Trim();
					break;
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Reads root-element attributes; null when the key is missing or the root had no
		/// attributes.
		/// </summary>
		public string getAttribute (string sKey)
		{
			string sValue;
			if (m_attributes != null) {
				m_attributes.TryGetValue (sKey, out sValue);
			}
			else {
				sValue = null;
			}
			return sValue;
		}

		/// <summary>
		/// Does nothing when the root had no attributes, and throws on an existing key because it
		/// uses Add.
		/// </summary>
		public void setAttribute (string sKey, string sValue) {
			if (m_attributes != null) {
				m_attributes.Add (sKey, sValue);
			}
		}

		/// <summary>
		/// Commands are recomputed because whether this form's last group shows Verify or Next
		/// depends on the including form and group index.
		/// </summary>
		public void includeInForm (ElreTroForm form, int iGroup)
		{
			m_includedByForm = form;
			m_iIncludedByFormGroup = iGroup;
			this.setCommands();
		}

		public void addOnNextListener (FormCommandListener listener) {
			m_onNextListenerList.Add(listener);
		}

		/// <summary>
		/// Every group's initialize runs before any postInitialize, so the post step can rely on
		/// all groups being initialized; it iterates the form's own lists rather than the
		/// arguments.
		/// </summary>
		public void initialize(List<ElreTroFieldGroup> fieldGroups, List<ElreTroField> fields)
		{
			this.removeStoredWhittledValues();
			string isContainer = this.getAttribute("isContainer");
			// A missing isContainer attribute goes through the BoolString cast, so the outcome
			// depends on how that type converts null.
			m_isContainer = (bool) ((BoolString) isContainer);
			this.setCommands();
			for (int i = 0; i < m_fieldGroups.Count; ++i) {	// Initialize all form fields.
				m_fieldGroups[i].initialize();
			}
			for (int i = 0; i < m_fieldGroups.Count; ++i) {	// Initialize all form fields.
				m_fieldGroups[i].postInitialize();
			}
		}

		// This is overriden depending on the device.
		public virtual void removeStoredWhittledValues() {
			// noop
		}

		// This is overriden depending on the device.
		public virtual void displayError(String sErrorMessage)
		{
		}

		public virtual void displayError(string sTitle, string sErrorMessage)
		{
		}

		public int getNumberOfGroups()
		{
			return m_fieldGroups.Count;
		}

		/// <summary>
		/// Shows the first group whose id matches; an unknown id does nothing.
		/// </summary>
		public void showGroupById(long GroupId) {
			int GroupCount = m_fieldGroups.Count;
			for (int i = 0; i < GroupCount; ++i) {
				if (m_fieldGroups[i].getId() == GroupId) {
					this.showGroup (i, null);
					return;
				}
			}
		}

		public void showGroup(int iGroup)
		{
			showGroup (iGroup, null);
		}

		/// <summary>
		/// The key has the form "templateId_groupId"; an unknown key does nothing, and non-numeric
		/// parts throw in getGroupByKey.
		/// </summary>
		public void showGroup(String sKey)
		{
			ElreTroFieldGroup	fGroup = getGroupByKey (sKey);
			if (fGroup != null) {
				this.showGroup (fGroup.getGroupIndex());
			}
		}

		/// <summary>
		/// Passes AfterField through each group's UpdateGroup in order, feeding each result into
		/// the next group, and returns the final one. A nested call during an update returns
		/// AfterField unchanged instead of recursing.
		/// </summary>
		public ElreTroField UpdateForm (ElreTroField AfterField, ElreTroField FromField) {
			if (bUpdatingForm) {
				return AfterField;
			}
			bUpdatingForm = true;

			LastFieldValueStore		Store = new LastFieldValueStore();
			Store.BeginTransaction();
			for (int i = 0; i < m_fieldGroups.Count; ++i) {	// Initialize all form fields.
				AfterField = m_fieldGroups[i].UpdateGroup (AfterField, FromField, LayoutType);
			}

			bUpdatingForm = false;
			Store.EndTransaction();

			return AfterField;
		}

		bool	bUpdatingForm = false;

		/// <summary>
		/// Checks the range and then switches groups: the old group is exited and the new one
		/// entered only when the index changes. Commands are always refreshed, and the group is
		/// displayed with or without a message.
		/// </summary>
		public void showGroup(int iGroup, String sMessage)
		{
			if (m_fieldGroups.Count <= 0) {
				throw new Exception ("Form contains no field groups.");
			}
			if (iGroup >= m_fieldGroups.Count) {
				throw new Exception ("Requested group " + iGroup.ToString() + " is greater than the group count.");
			}
			if (iGroup < 0) {
				throw new Exception ("Requested group " + iGroup.ToString() + " is less than zero.");
			}

			if (iGroup != m_iCurrentGroupIndex) {
				if (m_iCurrentGroupIndex >= 0) {
					m_fieldGroups[m_iCurrentGroupIndex].exitGroup();
				}
				m_fieldGroups[iGroup].enterGroup();
				m_iCurrentGroupIndex = iGroup;
				// A group with no parent sets the section index to -1.
				ElreTroFieldGroup  SectionParent = m_fieldGroups[iGroup].getParentGroup();
				if (SectionParent == null) {
					m_CurrentSectionIndex = -1;
				}
				else {
					m_CurrentSectionIndex = SectionParent.getGroupIndex();
				}
			}
			this.setCurrentBackNextCommands();

			if (StringUtils.isEmpty(sMessage)) {
				this.displayGroup(iGroup);
				return;
			}
			this.displayGroupAfterMessage(iGroup, sMessage);
		}

		/// <summary>
		/// A single-page form always shows group 0; otherwise it walks back from the last group
		/// past hidden ones, and shows nothing if every group is hidden.
		/// </summary>
		public void showLastGroup() {
			if ((m_fieldGroups == null) || (m_fieldGroups.Count <= 0)) {	
				return;
			}

			int GroupCount = m_fieldGroups.Count;
			if (m_isSinglePage) {
				showGroup(0);
				return;
			}
			ElreTroFieldGroup LastShowableGroup = m_fieldGroups[GroupCount-1];
			while ((LastShowableGroup != null) && LastShowableGroup.isHidden()) {
				LastShowableGroup = LastShowableGroup.getPreviousGroup();
			}
			if (LastShowableGroup != null) {
				showGroup(LastShowableGroup.getGroupIndex());
			}
		}

		/// <summary>
		/// Moves every field except storeField to the new store key and resets it to its default;
		/// storeField is compared by reference and keeps its value.
		/// </summary>
		public void setCurrentStore(String sKey, ElreTroField storeField) {
			if (m_fields != null) {
				int fieldCount = m_fields.Count;
				for (int i = 0; i < fieldCount; ++i) {
					if (!(m_fields[i] == storeField)) {
						m_fields[i].setCurrentStoreKey (sKey);
						m_fields[i].setValueToDefault();
					}
				}
			}
		}

		/// <summary>
		/// The key is removed first so a save replaces the old value; an empty value leaves the key
		/// absent, which getGlobalKeyValue reports as null.
		/// </summary>
		public static void saveGlobalKeyValue(string sKey, string sValue) {
			if (string.IsNullOrEmpty(sKey)) {
				return;
			}

			if (AppSettings.globalValueIds.ContainsKey(sKey)) {
				AppSettings.globalValueIds.Remove (sKey);
			}
			if (!string.IsNullOrEmpty(sValue)) {
				AppSettings.globalValueIds.Add (sKey, sValue);
			}
		}

		public static void clearGlobalKeyValues () {
			AppSettings.globalValueIds.Clear();
		}

		public static string getGlobalKeyValue(string sKey) {
			if (string.IsNullOrEmpty(sKey)) {
				return null;
			}
			if (AppSettings.globalValueIds.ContainsKey(sKey))
				return AppSettings.globalValueIds[sKey];
			return null;
		}

		public ElreTroCommand getCurrentBackCommand()
		{
			return m_currentBackCommand;
		}
		
		public ElreTroCommand getCurrentNextCommand()
		{
			return m_currentNextCommand;
		}

		public virtual void processSubmission()
		{
		}

		public void	SaveState() {}

		public bool	RestoreState() {return true;}

		public void afterSubmission()
		{
			for (int i = 0; i < m_fieldGroups.Count; ++i) {
				m_fieldGroups[i].afterSubmission();
			}
			for (int i = 0; i < m_fields.Count; ++i) {
				m_fields[i].afterSubmission();
			}
		}

		public virtual void displayMessage(string sTitle, string sMessage, ElreTroCommand[] commands)
		{
		}

		public void cancelSubmission()
		{
			this.showGroup(m_iCurrentGroupIndex);
		}

		/// <summary>
		/// Query "value;5_12" returns that field's display value and "type;5_12" its type; any
		/// other verb or an unknown field returns null.
		/// </summary>
		public string queryValue(string sQuery)
		{
			string sRet = null;
			string[] parts = StringUtils.split(sQuery, ';');
			ElreTroField field = this.getFieldByKey(parts[1]);
			if (field != null)
			{
				if (parts[0].Equals("value"))
				{
					sRet = field.getValueDisplay();
				}
				else if (parts[0].Equals("type"))
				{
					sRet = field.getType();
				}
			}
			return sRet;
		}

		/// <summary>
		/// Query "value;5_12;a|b" is true when field 5_12 displays "a" or "b". For
		/// MultiListElreTroField the display is split on ';' and any overlap matches, so "b;c"
		/// matches. The key must be numeric or Int64.Parse throws.
		/// </summary>
		public bool matchFieldValueQuery(String sQuery)
		{
			bool bRet = false;
			string[] parts = StringUtils.split(sQuery, ';');
			string[] keyParts = StringUtils.split(parts[1], '_');
			long templateId = Int64.Parse(keyParts[0]);
			long id = Int64.Parse(keyParts[1]);
			ElreTroField field = this.getFieldByIds(templateId, id);
			if (field != null)
			{
				string[] match = StringUtils.split(parts[2], '|');
				string sVal = null;
				if (parts[0].Equals("value"))
					sVal = field.getValueDisplay();
				else if (parts[0].Equals("type"))
					sVal = field.getType();
				if (!StringUtils.isEmpty(sVal))
				{
					if (field is MultiListElreTroField)
					{
						string[] multis = StringUtils.split(sVal, ';');
						for (int i = 0; i < multis.Length; i++)
						{
							for (int j = 0; j < match.Length; j++)
							{
								if (match[j] != null && match[j].Equals(multis[i]))
								{
									bRet = true;
									break;
								}
							}
							if (bRet)
								break;
						}
					}
					else
					{
						for (int j = 0; j < match.Length; j++)
						{
							if (match[j] != null && match[j].Equals(sVal))
							{
								bRet = true;
								break;
							}
						}
					}
				}
			}
			return bRet;
		}

		/// <summary>
		/// Groups without a parent, or whose parent cannot use the current layout type, are checked
		/// as "standard".
		/// </summary>
		protected		void		checkGroupsForHide ()	{
			for (int i = 0; i < m_fieldGroups.Count; ++i) {
				ElreTroFieldGroup	ParentGroup = m_fieldGroups[i].getParentGroup ();
				string	OverideLayoutMode = LayoutType;
				if (ParentGroup == null) {
					OverideLayoutMode = "standard";
				}
				else if (!ParentGroup.CanLayout(LayoutType)) {
					OverideLayoutMode = "standard";
				}
				m_fieldGroups[i].checkForHide (OverideLayoutMode);
			}
		}

		/// <summary>
		/// Central command dispatcher: recomputes hidden groups, then either validates and moves,
		/// steps back or runs the command's action; returns false only when validation failed, with
		/// the message in sError.
		/// </summary>
		public bool executeCommand(ElreTroCommand command, out string sError)
		{
			bool bResult = true;
			sError = "";
			Int64 ErrorFieldId = -1;

			checkGroupsForHide();

			ElreTroFieldGroup CurrentGroup = (m_iCurrentGroupIndex >= 0) ? m_fieldGroups[m_iCurrentGroupIndex] : null;
			// True when the current group's first field is a multi-list; then a select-from-list
			// command does not advance and falls through to otherCommands.
			bool supportsKeyboard = ((CurrentGroup != null) && (CurrentGroup.getField(0) != null) && ((CurrentGroup.getField(0) is MultiListElreTroField) || (CurrentGroup.getField(0) is IndexedMultiListElreTroField)));

			if ((command == ElreTroFormCommands.FORM_COMMAND_NEXT) ||
			(command == ElreTroFormCommands.FORM_COMMAND_VERIFY) ||
			(command == ElreTroFormCommands.FORM_SELECT_FROM_LIST && !supportsKeyboard))
			{
				// With ALL_AT_ONCE, or no current group, the error is empty here and validation
				// waits until verifyData.
				sError = ((CurrentGroup != null) && (ValidateMethod == ValidationMethods.INDIVIDUALLY)) ? CurrentGroup.validate(out ErrorFieldId) : "";
				if (!sError.Equals("")) {
					bResult = false;
				}
				else if ((command == ElreTroFormCommands.FORM_COMMAND_NEXT) ||
				         (command == ElreTroFormCommands.FORM_SELECT_FROM_LIST && !supportsKeyboard))
				{
					ElreTroFieldGroup  NextGroup = null;
					if (CurrentGroup != null) {
						NextGroup = CurrentGroup.getNextGroup();
						// Skips hidden groups and groups of a repeating sequence; from a
						// non-sequence group every sequence group is skipped, and from a sequence
						// group only the current group itself is.
						while ((NextGroup != null) && 
							   (NextGroup.isHidden() || ((NextGroup.getRepeatingSequence() != null) && ((CurrentGroup.getRepeatingSequence() == null) || (NextGroup == CurrentGroup))))) {
							NextGroup = NextGroup.getNextGroup();
						}
					}

					bool bWasCancelled = false;
					for(int i = 0; i < m_onNextListenerList.Count; i++)
					{
						FormCommandListener listener = m_onNextListenerList[i];
						bWasCancelled = listener.handleNext(this, CurrentGroup, NextGroup);
						if (bWasCancelled)
							break;
					}

					// No next group means the end is reached, so completeForm starts the verify
					// flow.
					if (!bWasCancelled)
					{
						if (NextGroup != null)
							this.showGroup(NextGroup.getGroupIndex());
						else
							this.completeForm();
					}
				}
				else if (command == ElreTroFormCommands.FORM_COMMAND_VERIFY || (command == ElreTroFormCommands.FORM_SELECT_FROM_LIST && !supportsKeyboard))
				{
					// Reached by Verify after validation passed.
					if(iDisplay == Display.ADDITIONAL_DISPLAY)
						this.verifyData();
					else
						this.completeForm();
				}
			}
			else if (command == ElreTroFormCommands.FORM_COMMAND_BACK || command == ElreTroFormCommands.FORM_COMMAND_CURRENT_BACK)
			{
				// From the verify page, back returns to additional processing when it accepts
				// that, otherwise to the last visible group.
				if (iDisplay == Display.VERIFY_DISPLAY && this.backIntoAdditionalEndOfFormProcessing())
				{
					iDisplay = Display.ADDITIONAL_DISPLAY;
				}
				else if (iDisplay == Display.ADDITIONAL_DISPLAY || iDisplay == Display.VERIFY_DISPLAY)
				{
					iDisplay = Display.GROUP_DISPLAY;
					this.showLastGroup();
				}
				else
				{
					iDisplay = Display.GROUP_DISPLAY;
					if (CurrentGroup != null) {
						// CURRENT_BACK starts at the current group itself, so it re-shows that
						// group unless it is hidden or part of a repeating sequence.
						ElreTroFieldGroup	PreviousGroup = (command == ElreTroFormCommands.FORM_COMMAND_CURRENT_BACK) ? CurrentGroup : CurrentGroup.getPreviousGroup();
						while ((PreviousGroup != null) && 
								(PreviousGroup.isHidden() || ((PreviousGroup.getRepeatingSequence() != null) && ((CurrentGroup.getRepeatingSequence() == null) || (PreviousGroup == CurrentGroup))))) {
							PreviousGroup = PreviousGroup.getPreviousGroup();
						}
						if (PreviousGroup != null) {
							this.showGroup(PreviousGroup.getGroupIndex());
						}
					}
				}
			}

			else if (command == ElreTroFormCommands.FORM_COMMAND_CURRENT_OK)
			{
				// OK on the verify page rebuilds verification; elsewhere it re-shows the current
				// group.
				if(iDisplay == Display.VERIFY_DISPLAY)
					this.verifyData();
				else
					this.showGroup(m_iCurrentGroupIndex);
			}
			else if (command == ElreTroFormCommands.FORM_COMMAND_SUBMIT ||
			command == ElreTroFormCommands.FORM_COMMAND_RETRY)
			{
			}
			else if (command == ElreTroFormCommands.FORM_COMMAND_MORE)
			{
				// More resets the form and starts again at group 0.
				this.reset();
				this.showGroup(0);
			}
			else if (command == ElreTroFormCommands.FORM_COMMAND_RETURN)
			{
				this.reset();
			}
			else if (command == ElreTroFormCommands.FORM_COMMAND_EXIT)
			{
			}
			else if (command == ElreTroFormCommands.FORM_COMMAND_SHOW_INFO)
			{
				if (CurrentGroup != null) {
					CurrentGroup.showInfo();
				}
			}
			else if (command == ElreTroFormCommands.FORM_COMMAND_SAVE_REPEATING_SEQUENCE)
			{
				if ((CurrentGroup != null) && (CurrentGroup.getRepeatingSequence() != null)) {
					CurrentGroup.getRepeatingSequence().save(AppSettings.GetGlobalRepeatingSequenceId());
				}
			}
			else
			{
				this.otherCommands(command);
			}

			return bResult;
		}

		protected void completeForm()
		{
			// hasAdditionalFormDisplay returns false here, so this goes straight to verifyData.
			if (hasAdditionalFormDisplay())
			{
				this.doAdditionalEndOfFormProcessing();
				iDisplay = Display.ADDITIONAL_DISPLAY;
			}
			else
			{
				this.verifyData();
			}
		}

		protected bool hasAdditionalFormDisplay()
		{
			return false;
		}

		protected void doAdditionalEndOfFormProcessing()
		{
			// noop by default
		}

		protected bool backIntoAdditionalEndOfFormProcessing()
		{
			return false;
		}

		/// <summary>
		/// An included form hands verification to the form that includes it. Otherwise, with
		/// ALL_AT_ONCE, the first group that fails is shown with its error and verification stops;
		/// when all pass, the verify display is built.
		/// </summary>
		public void verifyData()
		{
			if (m_includedByForm != null) {
				m_includedByForm.verifyData();
				return;
			}

			bool bResult = true;
			Int64 ErrorFieldId = -1;
			
			if (this.ValidateMethod.Equals(ValidationMethods.ALL_AT_ONCE))
			{
				for (int i = 0; i < m_fieldGroups.Count; i++) {
					ElreTroFieldGroup	fGroup = m_fieldGroups[i];
					string sError = fGroup.validate(out ErrorFieldId);
					if (!StringUtils.isEmpty(sError)) {
						bResult = false;
						this.showGroup (i, sError);
						break;
					}
				}
			}

			if (bResult)
			{
				iDisplay = Display.VERIFY_DISPLAY;
				m_currentBackCommand = ElreTroFormCommands.FORM_COMMAND_CURRENT_BACK;
				m_currentNextCommand = ElreTroFormCommands.FORM_COMMAND_SUBMIT;
				// Leaves the current group and clears its index so the verify page has no active
				// group.
				if (m_fieldGroups != null && m_iCurrentGroupIndex > 0) {
					m_fieldGroups[m_iCurrentGroupIndex].exitGroup ();
					m_iCurrentGroupIndex = -1;
				}
				
				ElreTroCommand[] commands = new ElreTroCommand[] {
					ElreTroFormCommands.FORM_COMMAND_CURRENT_BACK,
					ElreTroFormCommands.FORM_COMMAND_SUBMIT
				};
				this.displayVerifyMessage("Verify Data", _getVerifyDataDisplay(), commands);
			}


		}
		
		public void displayVerifyMessage(string sTitle, string sMessage, ElreTroCommand[] commands)
		{
			this.displayMessage(sTitle, sMessage, commands);
		}
		
		public void refereshGroupDisplay()
		{
			if (m_iCurrentGroupIndex >= 0) {
				this.displayGroup(m_iCurrentGroupIndex);
			}
		}

		protected virtual void displayGroup(int iGroup)
		{
			// defer to device subclass
		}

		protected virtual void displayGroupAfterMessage(int iGroup, String sMessage)
		{
			// defer to device subclass
		}
	
		/// <summary>
		/// Assigns each group its back and next commands: group 0 gets Exit and the others Back.
		/// The last group gets Verify unless this form is included with more groups following in
		/// the parent. The final group of a repeating sequence gets Save instead of Next.
		/// </summary>
		public void setCommands()
		{
			for (int i = 0; i < m_fieldGroups.Count; i++) {
				// With 3 groups and no including form, groups 0 and 1 get Next and group 2 gets
				// Verify; if the form is included at group 1 of a 3-group parent, 1 < 2 so the
				// last group gets Next.
				bool	IsLastGroup = (!hasAdditionalFormDisplay() && (i == m_fieldGroups.Count-1) && ((m_includedByForm == null) || !(m_iIncludedByFormGroup < m_includedByForm.groupCount() - 1)));
				ElreTroCommand[]  commands = new ElreTroCommand[] 
				{
					(i == 0) ? ElreTroFormCommands.FORM_COMMAND_EXIT : ElreTroFormCommands.FORM_COMMAND_BACK, 
					(IsLastGroup) ? ElreTroFormCommands.FORM_COMMAND_VERIFY : ElreTroFormCommands.FORM_COMMAND_NEXT 
				};
				if ((m_fieldGroups[i].getRepeatingSequence() != null) && (m_fieldGroups[i].getRepeatingSequenceIndex () == (m_fieldGroups[i].getRepeatingSequence ().getNumberOfGroups ()-1))) {
					commands[1] = ElreTroFormCommands.FORM_COMMAND_SAVE_REPEATING_SEQUENCE;
				}

				m_fieldGroups[i].setCommands(commands);
			}
		}

		protected void otherCommands(ElreTroCommand command)
		{
			// noop -- allow application to define custom commands
		}

		/// <summary>
		/// The result is m_isAvailable whatever bNotifyUser is.
		/// </summary>
		private	bool CheckFormAvailable(bool bNotifyUser) {
			if (m_isAvailable == false) {
				if (bNotifyUser) {
					if (StringUtils.isEmpty (m_sUnavailableMessage)) {
						String ErrString = "Form \"" + m_sTitle + "\" is unavailable.";
					}
				}
			}

			return m_isAvailable;
		}

		/// <summary>
		/// Launching fresh starts a new start time; resuming restores the stored one, saved as
		/// DateTime.ToBinary, or uses now when none can be parsed. In both cases the start time is
		/// saved again and the end time cleared before groups are entered and the first group
		/// shown.
		/// </summary>
		public void launch(bool DiscardSavedValues, int iGroupIndex, String ForceTitle, String ForceDescription, String TaskId)
		{
			if (!CheckFormAvailable(true)) {
				return;
			}

			m_ForceTitle = ForceTitle;
			m_ForceDescription = ForceDescription;
			m_TaskId = TaskId;
			// Resuming sets the skip flag so an initial single list is not shown again.
			m_bSkipInitialSingleList = !DiscardSavedValues;

			if (DiscardSavedValues) {
				m_StartTime = DateTime.Now;
			}
			else {
				string StartTimeString = getLastSpecialValue ("starttime");
				Int64	StartBinary = 0;
				if (Int64.TryParse (StartTimeString, out StartBinary)) {
					m_StartTime = DateTime.FromBinary (StartBinary);
				}
				else {
					m_StartTime = DateTime.Now;
				}
			}
			string StartString = m_StartTime.ToBinary().ToString();
			saveLastSpecialValue("starttime", StartString);

			m_EndTime = DateTime.MinValue;

			m_CurrentViewerLocation = new Point (0, 0);
			m_CurrentViewerZoom = 1.0f;

			// Groups must enter the form before showGroup, which enters the first group and
			// displays it.
			this.EnterForm (DiscardSavedValues);
			this.showGroup(iGroupIndex);
		}

		protected void afterLaunch (ElreTroFieldGroup group) {
			// noop
		}

		public void LeaveForm (bool bDiscardChanges) {
			int		FieldGroupCount = m_fieldGroups.Count;
			for (int group = 0; group < FieldGroupCount; ++group) {
				m_fieldGroups[group].LeaveForm (bDiscardChanges);
			}
		}

		public void EnterForm (bool bDiscardPreviousChanges) {
			int		FieldGroupCount = m_fieldGroups.Count;
			for (int group = 0; group < FieldGroupCount; ++group) {
				m_fieldGroups[group].EnterForm (bDiscardPreviousChanges);
			}
		}

		/// <summary>
		/// An included form past its first parent group returns to the previous parent group
		/// without resetting; otherwise it cleans up, resets and exits every group. afterExit runs
		/// in both cases.
		/// </summary>
		public void exit(bool doExitNavigation)
		{
			if (doExitNavigation && m_includedByForm != null && m_iIncludedByFormGroup > 0)
			{
				// return to previous section of the parent!
				m_includedByForm.showGroup(m_iIncludedByFormGroup-1);
			}
			else
			{
				this.cleanUpForExit();
				this.reset();
				for (int i = 0; i < m_fieldGroups.Count; ++i) {
					m_fieldGroups [i].exitForm();
				}
			}
			afterExit();
		}

		protected void afterExit()
		{
			// noop by default
		}

		public void exit()
		{
			this.exit(true);
		}

		protected void cleanUpForExit()
		{
			// noop by default
		}

		public int size()
		{
			return m_fields.Count;
		}

		public int groupCount()
		{
			return m_fieldGroups.Count;
		}

		public ElreTroFieldGroup getGroup (int iGroupIndex)
		{
			return m_fieldGroups[iGroupIndex];
		}

		/// <summary>
		/// Out-of-range indexes return null instead of throwing.
		/// </summary>
		public ElreTroFieldGroup getSection (int iSectionIndex) {
			if ((iSectionIndex >= m_groupSections.Count) || (iSectionIndex < 0)) {
				return null;
			}

			return m_groupSections[iSectionIndex];
		}

		/// <summary>
		/// Required fields get a trailing "*", so a required "Name" shows as "Name*".
		/// </summary>
		protected string getDisplayText(int iField)
		{
			string sRet = m_fields[iField].getPrompt();
			if (m_fields[iField].isRequired())
			{
				sRet += "*";
			}
			return sRet;
		}

		public string getFieldValue(int iField)
		{
			return m_fields[iField].getValueDisplay();
		}

		/// <summary>
		/// Throws on a key that already exists because it uses Add.
		/// </summary>
		public void setLastStoreFieldValue(string sKey, string sValue)
		{
			m_storeValuesTable.Add (sKey, sValue);
		}
		/// <summary>
		/// The device-local value ("local_" + key) takes precedence. The server table is used only
		/// when the local value is empty; a key it does not hold gives null.
		/// </summary>
		public string getLastStoreFieldValue(string sKey)
		{
			string strRet = getLocalStoreFieldValue(sKey);
			if (StringUtils.isEmpty(strRet))
			{
				m_storeValuesTable.TryGetValue(sKey, out strRet);
			}
			return strRet;
		}

		public void setFieldValue(int iField, string sValue)
		{
			m_fields[iField].setValue(sValue, false);
		}

		/// <summary>
		/// Numbers entries consecutively across included forms and then this form's own fields. Own
		/// fields render as "n: prompt" with each value on an indented line, multi-list values
		/// split on ';'. Fields in hidden groups, in repeating sequences, hidden fields and display
		/// fields are left out.
		/// </summary>
		public string _getVerifyDataDisplay()
		{
			int groupCount, i;

			int count = 0;
			string strRet = "";
			for (groupCount = 0; groupCount < m_fieldGroups.Count; groupCount++) {
				ElreTroForm	includedForm = m_fieldGroups[groupCount].getIncludedForm ();
				if (includedForm != null) {
					for (i = 0; i < includedForm.size (); i++) {
						ElreTroField field = includedForm.getField (i);
						if (!(field is DisplayElreTroField)&& !field.isHidden())
						{
							count++;
							strRet += count.ToString() + ": " + field.getSubmissionDisplay() + "\r\n";
						}
					}
				}
			}

			// First build the summary string
			for (i = 0; i < m_fields.Count; i++)
			{
				ElreTroField field = m_fields[i];

				if (!(field is DisplayElreTroField) && !field.getGroup().isHidden() && (field.getGroup().getRepeatingSequence() == null) && !field.isHidden()) {
					count++;
					strRet += count.ToString() + ": ";
					strRet += field.getPrompt();
					if ((field is MultiListElreTroField) ||
					    (field is IndexedMultiListElreTroField)) {
						string AMultiString = field.getSubmissionDisplay ();
						if (StringUtils.isEmpty(AMultiString)) {
							strRet = strRet + "\r\n";
						}
						else {
							string[] multis = StringUtils.split(AMultiString, ';');
							for (int j = 0; j < multis.Length; j++)
							{
								strRet += "\r\n   ";
								strRet += multis[j];
							}
						}
					}
					else {
						strRet = strRet + "\r\n   ";
						strRet += field.getSubmissionDisplay();
					}
				}
				// The separator follows every field except the last, including skipped ones, so a
				// skipped field adds an empty line.
				if (i < m_fields.Count -1) {
					strRet += "\r\n";
				}
			}

			return strRet;
		}

		public Display getDisplayMode()
		{
			return iDisplay;
		}


		public ElreTroField getField (int iField)
		{
			return m_fields[iField];
		}


		/// <summary>
		/// Returns the first group matching both ids in the given list, or null.
		/// </summary>
		static private	ElreTroFieldGroup	getGroupByIds (List<ElreTroFieldGroup> groups, long iTemplateId, long iGroupId) {
			ElreTroFieldGroup  aGroup = null;
			for (int i = 0; i < groups.Count; ++i) {
				if ((groups[i].getTemplateId() == iTemplateId) && (groups[i].getId () == iGroupId)) {
					aGroup = groups[i];
					break;
				}
			}
			return aGroup;
		}

		private string GetKVPListValue (List<KeyValuePair<String, String>> KVPList, String key) {
			foreach (KeyValuePair<String, String> Pair in KVPList) {
				if (Pair.Key == key) {
					return Pair.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Stores each referenced field as "templateId_id", with "" for a missing part, so template
		/// 5 and id 12 give "5_12"; the result is always true.
		/// </summary>
		private	bool addIndexedListKeySelection(KeyedIndexedList indexedListField, XElement parentNode) {
			List<Object>	CoordOList = new List<Object>();
			foreach (XElement ReferenceField in parentNode.Elements("ReferenceField")) {
				string KeySelTemplateId = (string) ReferenceField.Attribute ("templateId") ?? "";
				string KeySelId = (string) ReferenceField.Attribute ("id") ?? "";
				string FullString = KeySelTemplateId + "_" + KeySelId;
				CoordOList.Add (FullString);
			}
			indexedListField.addSelectionKeyReferences (CoordOList);

			return true;
		}

		/// <summary>
		/// Each ListItem becomes a nine-slot choice [id, display, image, command, then nulls]; a
		/// missing id uses the trimmed display text. The default set is added and selected only
		/// when there is at least one item.
		/// </summary>
		private void addIndexedListItemNodes (KeyedIndexedList indexedListField, XElement parentNode) {
			List<object>  localChoiceArray = new List<object>();
			XElement listItems = parentNode.Element ("ListItems");
			if (listItems == null) {
				return;
			}

			(indexedListField as ElreTroField).SetSubmitStyle (ElreTroField.ListSubmissionStyles.ID_AND_STRING);

			foreach (XElement listItem in listItems.Elements("ListItem")) {
				string sId = (string) listItem.Attribute ("id");
				string sDisplay = listItem.Value.Trim ();
				if (string.IsNullOrEmpty (sId)) {
					sId = sDisplay;
				}
				string sCommand = "";
				string sImage = "";
				object[] choiceArray = new object[] {sId, sDisplay, sImage, sCommand, null, null, null, null, null};
				localChoiceArray.Add (choiceArray);
			}

			Dictionary<string, object> aCommandTable = new Dictionary<string, object>();

			if (localChoiceArray.Count > 0) {
				indexedListField.addChoiceSet ("default", localChoiceArray, aCommandTable, null, this.GetAllAttributes (parentNode));
				indexedListField.selectChoiceSet(0);
			}
		}

		/// <summary>
		/// Builds one keyed choice set from Choice elements and returns whether any choice had
		/// non-empty info items. Each choice is the nine-slot array [value, display, info text,
		/// type, null, title, description, taskId, hide-on-task ids].
		/// </summary>
		private bool addIndexedListChoiceNodes (KeyedIndexedList indexedListField, XElement parentNode, string sKey, string sCommand) {
			ListAddStore ListAddStore = new ListAddStore();
			ElreTroField		theElreTroField = indexedListField as ElreTroField;
			if (theElreTroField == null) {
				return false;
			}
			long FormId = this.getId();

			bool bHasAnyInfoItems = false;

			List<object>	localChoiceArray = new List<object>();
			Dictionary<string, object> localCommandDictionary = new Dictionary<string, object>();

			foreach (XElement ChoiceElement in parentNode.Elements ("Choice"))	{
				string value = (string) ChoiceElement.Attribute("value");
				string display = (string) ChoiceElement.Attribute("display");
				string image = (string) ChoiceElement.Attribute("type");
				string addedOnDevice = (string) ChoiceElement.Attribute("addedByDevice");
				string aidString = (string) ChoiceElement.Attribute ("addedWithId");
				string	taskId = (string) ChoiceElement.Attribute ("taskId");

				XElement ChoiceTitleElement = ChoiceElement.Element ("Title");
				string title = (ChoiceTitleElement == null) ? "" : ChoiceTitleElement.Value.Trim();

				XElement ChoiceDesceriptionElement = ChoiceElement.Element ("Description");
				string description = (ChoiceDesceriptionElement == null) ? "" : ChoiceDesceriptionElement.Value.Trim();

				// A choice added on this device (matching GUID and an add id) has now come back
				// from the server, so the pending local addition is deleted.
				if (!string.IsNullOrEmpty(addedOnDevice) && !string.IsNullOrEmpty(aidString) && addedOnDevice == AppSettings.AppGUID) {
					ListAddStore.DeleteListAddition (FormId, theElreTroField.getTemplateId(), theElreTroField.getId(), sKey, aidString);
				}

				foreach (XElement ValidationElement in ChoiceElement.Elements ("Validation")) {
					string FieldKey = (string) ValidationElement.Attribute ("fieldKey");
					string chkType = (string) ValidationElement.Attribute ("checkType");
					string comparatorStr = (string) ValidationElement.Attribute ("comparator");
					List<string> ValueList = new List<string>();
					foreach (XElement ValueElement in ValidationElement.Elements ("ValidationValue")) {
						ValueList.Add (ValueElement.Value.Trim());
					}

					// Validation rules are grouped by field key and then by choice value; a second
					// rule for the same field key and value throws from Add.
					if (!StringUtils.isEmpty (FieldKey) && !StringUtils.isEmpty (comparatorStr) && !StringUtils.isEmpty (chkType)) {
						ValidationRequirement validationRequirementsObj = new ValidationRequirement (ValueList, comparatorStr, chkType);
						Object ProcessingKeyObject = null;
						localCommandDictionary.TryGetValue (FieldKey, out ProcessingKeyObject);
						Dictionary<string, ValidationRequirement > ProcessingKeyTable = (Dictionary<string, ValidationRequirement>) ProcessingKeyObject;
						if (ProcessingKeyTable == null) {
							ProcessingKeyTable = new Dictionary<string, ValidationRequirement>();
							localCommandDictionary.Add (FieldKey, ProcessingKeyTable);
						}
						ProcessingKeyTable.Add(value, validationRequirementsObj);
					}
				}
				
				string Infos = "";
				XElement InfoItemCollection = ChoiceElement.Element("InfoItems");
				if (InfoItemCollection != null) {

					// Info items are joined with trailing newlines, so "A" and "B" give "A\nB\n".
					foreach (XElement InfoElement in InfoItemCollection.Elements("InfoItem")) {
						if (!StringUtils.isEmpty(InfoElement.Value)) {
							Infos = Infos + InfoElement.Value.Trim() + "\n";
							bHasAnyInfoItems = true;
						}
					}
				}

				// HideOnCompletedTasks -> Task @id list
				List<string>	HideOnTasks = new List<string>();
				XElement HideElement = ChoiceElement.Element("HideOnCompletedTasks");
				if (HideElement != null) {
					foreach (XElement TaskElement in HideElement.Elements("Task")) {
						String TaskId = (string) TaskElement.Attribute ("id");
						if (!string.IsNullOrEmpty (TaskId)) {
							HideOnTasks.Add (TaskId);
						}
					}
				}

				object[] choiceArray = new object[] {value, display, Infos, image, null, title, description, taskId, HideOnTasks};
				localChoiceArray.Add (choiceArray);
			}

			indexedListField.addChoiceSet (sKey, localChoiceArray, localCommandDictionary, sCommand, this.GetAllAttributes (parentNode));
			return bHasAnyInfoItems;
		}

		public string getSubmissionUrl()
		{
			return this.getRemoteSiteUrl();
		}

		public string getAdditionalSubmissionXmlContent()
		{
			return null;			// Should be overridden
		}

		///////

		public List<ElreTroFieldGroup> getFieldGroups()
		{
			return m_fieldGroups;
		}

		public void setFieldGroups(List<ElreTroFieldGroup> fieldGroups)
		{
			m_fieldGroups = fieldGroups;			
		}

		public List<ElreTroField> getFields()
		{
			return m_fields;
		}

		public void setFields(List<ElreTroField> fields)
		{
			m_fields = fields;
		}

		public void setEndTime(System.DateTime endTime)
		{
			m_EndTime = endTime;
		}

		public Int64 getId()
		{
			return m_iId;
		}

		public void setId(long id)
		{
			m_iId = id;
		}

		public int getIncludedByFormGroup()
		{
			return m_iIncludedByFormGroup;
		}

		public void setIncludedByFormGroup(int includedByFormGroup)
		{
			m_iIncludedByFormGroup = includedByFormGroup;
		}

		public ElreTroForm getIncludedByForm()
		{
			return m_includedByForm;
		}

		public void setIncludedByForm(ElreTroForm includedByForm)
		{
			m_includedByForm = includedByForm;
		}

		public bool isAvailable()
		{
			return m_isAvailable;
		}

		public void setAvailable(bool isAvailable)
		{
			m_isAvailable = isAvailable;
		}

		public bool isHidden()
		{
			return m_isHidden;
		}

		public void setHidden(bool isHidden)
		{
			m_isHidden = isHidden;
		}

		public void setAllowSubmit(bool bSet) {
			m_bAllowSubmit = bSet;
		}

		public bool isAllowSubmit() {
			return m_bAllowSubmit;
		}

		public void setSinglePage(bool isSinglePage)
		{
			m_isSinglePage = isSinglePage;
		}

		public int getCurrentGroupIndex()
		{
			return m_iCurrentGroupIndex;
		}

		public int	getCurrentSectionIndex () {
			return m_CurrentSectionIndex;
		}

		public void setCurrentGroupIndex(int iCurrentGroupIndex)
		{
			m_iCurrentGroupIndex = iCurrentGroupIndex;
		}

		public void setStartTime(System.DateTime startTime)
		{
			m_StartTime = startTime;
		}

		public string getRemoteSiteUrl()
		{
			return m_sRemoteSiteUrl;
		}

		public void setRemoteSiteUrl(string remoteSiteUrl)
		{
			m_sRemoteSiteUrl = remoteSiteUrl;
		}
		
		public string getTitle()
		{
			if (!string.IsNullOrEmpty (m_ForceTitle)) {
				return m_ForceTitle;
			}
			return m_sTitle;
		}

		public string getDescription()
		{
			if (!string.IsNullOrEmpty (m_ForceDescription)) {
				return m_ForceDescription;
			}
			return m_Description;
		}

		public string getTaskId() {
			return m_TaskId;
		}

		public void setTitle(string title)
		{
			m_sTitle = title;
		}

		public bool isSinglePage()
		{
			return m_isSinglePage;
		}

		public bool isContainer()
		{
			return m_isContainer;
		}

		public string getUnavailableMessage()
		{
			return m_sUnavailableMessage;
		}

		public void setUnavailableMessage(string unavailableMessage)
		{
			this.m_sUnavailableMessage = unavailableMessage;
		}

		public ValidationMethods getValidateMethod()
		{
			return this.ValidateMethod;
		}

		public void setValidateMethod(string validateMethod)
		{
			if (validateMethod != null) {
				switch (validateMethod) {
				case "all_at_once":
					this.ValidateMethod = ValidationMethods.ALL_AT_ONCE;
					break;
				case "individually":
					this.ValidateMethod = ValidationMethods.INDIVIDUALLY;
					break;
				}
			}
		}
		
		public Int32 getReturnOnSubmission()
		{
			return this.m_iReturnOnSubmission;
		}
		
		public void setReturnOnSubmission(Int32 returnOnSubmission)
		{
			this.m_iReturnOnSubmission = returnOnSubmission;
		}

		public void setAppBarForm (bool bSet)
		{
			m_bAppBarForm = bSet;
		}

		public bool getAppBarForm ()
		{
			return m_bAppBarForm;
		}

		public void setShowOnMain (bool bSet) {
			m_bShowOnMainPage = bSet;
		}

		public bool getShowOnMain ()
		{
			return m_bShowOnMainPage;
		}

		// **************
		public bool Validate(out string Error, out Int64 GroupId, out Int64 FieldId, string LayoutMode) {
			Error = "";
			GroupId = -1;
			FieldId = -1;
			foreach (ElreTroFieldGroup fGroup in m_fieldGroups) {
				if ((fGroup.getRepeatingSequence () != null) || fGroup.isHidden () || fGroup.IsHideForLayout(LayoutMode)) {
					continue;
				}
				if (!fGroup.validate (out Error, out FieldId)) {
					GroupId = fGroup.getId();
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Discarding purges orphan photos and blanks each field's tombstone value; every field is
		/// told to use its tombstone default only when values are kept. The tombstone writes share
		/// one transaction.
		/// </summary>
		public void	ConfigureForTSValues (bool DiscardSavedValues) {
			int FieldCount = m_fields.Count;

			if (DiscardSavedValues) {
				PhotoStore   PS = new PhotoStore();
				PS.PurgeOrphans (getId());
			}

			TombstoneStore	TS = new TombstoneStore();
			TS.BeginTransaction();

			for (int i = 0; i < FieldCount; ++i) {
				ElreTroField  field = m_fields[i];
				field.UseTSDefault ( !DiscardSavedValues);
				if (DiscardSavedValues) {
					this.deleteLastTSFieldValue (field);
				}
			}

			TS.EndTransaction();
		}

		public void Launch(bool DiscardSavedValues, String ForceTitle, String ForceDescription, String TaskId) {
			this.launch(DiscardSavedValues, 0, ForceTitle, ForceDescription, TaskId);
		}

		/// <summary>
		/// "5;12~6;3" becomes [["5","12"],["6","3"]]; an absent or empty attribute returns null.
		/// </summary>
		private List<String[]>		GetStringPairsListAttribute(XElement Element, string AttributeName) {
			List<String[]>	PairList = null;
			String   fieldTemplateIdArray = (string) Element.Attribute(AttributeName) ?? "";
			if (!String.IsNullOrEmpty(fieldTemplateIdArray)) {
				PairList = new List<string[]>();
				String[] Groups = fieldTemplateIdArray.Split(new char[] { '~' });
				for (int i = 0; i < Groups.Count(); ++i) {
					PairList.Add(Groups[i].Split(new char[] { ';' }));
				}
			}
			return PairList;
		}

		public void	markPhotosSaved(long outboxItemIdInteger) {
			PhotoStore  PS = new PhotoStore();
			foreach (ElreTroField field in m_fields) {
				if (field is PictureElreTroField) {
					PS.markSaved (((PictureElreTroField) field).GetPhotoIds(), outboxItemIdInteger);
				}
			}
		}

		/// <summary>
		/// The tombstone flag key is just the form id, such as "42"; setModified writes "true"
		/// there.
		/// </summary>
		static public	string	getLastTSFormValue (long FormID)
		{
			string	Key = String.Format ("{0}", FormID);
			TombstoneStore  TS = new TombstoneStore();
			TS.Lock();
			string Value = TS.getLastFieldValue (Key);
			TS.Unlock();
			return Value;
		}

		static public	void	saveLastTSFormValue (long FormID, string Value)
		{
			string	Key = String.Format ("{0}", FormID);
			TombstoneStore  TS = new TombstoneStore();
			TS.setLastFieldValue (Key, Value);
		}

		/// <summary>
		/// Reads the three keys that saveLastTSForm writes; verify is stored as "1" or "0", and
		/// Int64.Parse throws if a value is missing or not numeric.
		/// </summary>
		static public	long	getLastTSForm (out long GroupId, out bool bOnVerifyPage)
		{
			TombstoneStore  TS = new TombstoneStore();

			string	Result = TS.getLastFieldValue ("ts_last_verify");
			bOnVerifyPage = (Int64.Parse (Result) == 1) ? true : false;

			Result = TS.getLastFieldValue ("ts_last_group");
			GroupId = Int64.Parse (Result);

			Result = TS.getLastFieldValue ("ts_last_form");
			return Int64.Parse (Result);
		}

		static public	void	saveLastTSForm (long FormID, long GroupId, bool bOnVerifyPage)
		{
			TombstoneStore  TS = new TombstoneStore();

			string	Value = String.Format ("{0}", FormID);
			string	GValue = String.Format ("{0}", GroupId);
			TS.setLastFieldValue ("ts_last_form", Value);
			TS.setLastFieldValue ("ts_last_group", GValue);
			TS.setLastFieldValue ("ts_last_verify", bOnVerifyPage ? "1" : "0");
		}

		public	string	getLastTSFieldValue (ElreTroField field)
		{
			// Per-field keys are "formId_templateId_fieldId", for example "42_5_12".
			string	Key = String.Format ("{0}_{1}_{2}", getId(), field.getTemplateId(), field.getId());
			TombstoneStore  TS = new TombstoneStore();
			return TS.getLastFieldValue (Key);
		}
	
		public	void	saveLastTSFieldValue (ElreTroField field)
		{
			string	Key = String.Format ("{0}_{1}_{2}", getId(), field.getTemplateId(), field.getId());
			TombstoneStore  TS = new TombstoneStore();
			TS.setLastFieldValue (Key, field.getValueDisplay());
		}

		public	void	deleteLastTSFieldValue (ElreTroField field)
		{
			string	Key = String.Format ("{0}_{1}_{2}", getId(), field.getTemplateId(), field.getId());
			TombstoneStore  TS = new TombstoneStore();
			// Deleting writes "" rather than removing the key.
			TS.setLastFieldValue (Key, "");
		}

		public	string	getLastFieldValue (ElreTroField field)
		{
			string	Key = String.Format ("{0}_{1}_{2}", getId(), field.getTemplateId(), field.getId());
			LastFieldValueStore  FS = new LastFieldValueStore();
			return FS.getLastFieldValue (Key);
		}

		public	string	getLastSpecialValue(string SpecialID)
		{
			// Special values use "formId_sID_sID", so the start time of form 42 lives under
			// "42_sstarttime_sstarttime".
			string	Key = String.Format ("{0}_s{1}_s{2}", getId(), SpecialID, SpecialID);
			LastFieldValueStore FieldStore = new LastFieldValueStore();
			return FieldStore.getLastFieldValue (Key);
		}

		public	void	saveLastFieldValue(ElreTroField field)
		{
			string	Key = String.Format ("{0}_{1}_{2}", getId(), field.getTemplateId(), field.getId());
			saveLastFieldValue (Key, field.getValueDisplay());
		}

		public	void	saveLastFieldValue(ElreTroField field, string Value)
		{
			string	Key = String.Format ("{0}_{1}_{2}", getId(), field.getTemplateId(), field.getId());
			saveLastFieldValue (Key, Value);
		}

		public	void	saveLastSpecialValue(string SpecialID, string Value)
		{
			string	Key = String.Format ("{0}_s{1}_s{2}", getId(), SpecialID, SpecialID);
			saveLastFieldValue (Key, Value);
		}

		public	void	saveLastFieldValue(string sKey, string sValue)
		{
			LastFieldValueStore FieldStore = new LastFieldValueStore();
			FieldStore.setLastFieldValue (sKey, sValue);
		}

		public	string	getLocalStoreFieldValue(string sKey)
		{
			LastFieldValueStore FieldStore = new LastFieldValueStore();
			return FieldStore.getLastFieldValue ("local_" + sKey);
		}

		public	void	saveLocalStoreFieldValue(ElreTroField field, string sValue)
		{
			// Kept per store, under the key getLastStoreFieldValue reads.
			string	sKey = String.Format ("{0}_{1}_{2}_{3}", getId(), field.getTemplateId(), field.getId(), field.getCurrentStoreKey());
			LastFieldValueStore FieldStore = new LastFieldValueStore();
			FieldStore.setLastFieldValue ("local_" + sKey, sValue);
		}

		public	string	getLastStoreFieldValue(ElreTroField field)
		{
			if (string.IsNullOrEmpty(field.getCurrentStoreKey()))
			{
				return null;
			}

			string sKey = String.Format ("{0}_{1}_{2}_{3}", getId(), field.getTemplateId(), field.getId(), field.getCurrentStoreKey());
			return getLastStoreFieldValue(sKey);
		}

		public	string	getMasterListValue() {
			if (m_MasterListField == null) {
				return null;
			}
			return m_MasterListField.getValue();
		}

		public	string	getMasterListValueDisplay() {
			if (m_MasterListField == null) {
				return null;
			}
			return m_MasterListField.getValueDisplay();
		}

		/// <summary>
		/// The key ends with the master list's display value for LASTKNOWNFORMASTERLIST, or with
		/// the global key's value for SELECTBYGLOBALKEY, e.g. "masterlist_42_5_12_North"; other
		/// default types return null.
		/// </summary>
		public	string	getLastMasterGlobalFieldValue(ElreTroField field)
		{
			string MasterListVal;

			if (field.getDefaultType () == ElreTroField.DefaultTypes.LASTKNOWNFORMASTERLIST) {
				if (m_MasterListField == null) {
					return null;
				}
				MasterListVal = m_MasterListField.getValueDisplay();
			}
			else if (field.getDefaultType () == ElreTroField.DefaultTypes.SELECTBYGLOBALKEY) {
				MasterListVal = getGlobalKeyValue (field.getDefaultGlobalKey());
			}
			else {
				return null;
			}
			string sKey = String.Format ("masterlist_{0}_{1}_{2}_{3}", getId(), field.getTemplateId(), field.getId(), MasterListVal);
			LastFieldValueStore FieldStore = new LastFieldValueStore();
			string LastKnownValue = FieldStore.getLastFieldValue (sKey);
			return LastKnownValue;
		}

		/// <summary>
		/// Same key rules as the getter, except that global-key fields are not saved while
		/// submitting.
		/// </summary>
		public	void	saveLastMasterGlobalFieldValue(ElreTroField field, string sValue, bool bSubmitting)
		{
			string MasterListVal;

			if (field.getDefaultType () == ElreTroField.DefaultTypes.LASTKNOWNFORMASTERLIST) {
				if (m_MasterListField == null) {
					return;
				}
				MasterListVal = m_MasterListField.getValueDisplay();
			}
			else if (field.getDefaultType () == ElreTroField.DefaultTypes.SELECTBYGLOBALKEY && !bSubmitting) {
				MasterListVal = getGlobalKeyValue (field.getDefaultGlobalKey());
			}
			else {
				return;
			}
			string sKey = String.Format ("masterlist_{0}_{1}_{2}_{3}", getId(), field.getTemplateId(), field.getId(), MasterListVal);
			LastFieldValueStore FieldStore = new LastFieldValueStore();
			FieldStore.setLastFieldValue (sKey, sValue);
		}
		
		public	void	saveLastMasterGlobalFieldValue(long TemplateId, long FieldId, string MasterListValue, string sValue)
		{
			string sKey = String.Format ("masterlist_{0}_{1}_{2}_{3}", getId(), TemplateId, FieldId, MasterListValue);
			LastFieldValueStore FieldStore = new LastFieldValueStore();
			FieldStore.setLastFieldValue (sKey, sValue);
		}

		public	string	getServerMasterListFieldValue(long TemplateId, long FieldId, string MasterListValue)
		{
			string sKey = String.Format ("serverlist_{0}_{1}_{2}_{3}", getId(), TemplateId, FieldId, MasterListValue);
			LastFieldValueStore FieldStore = new LastFieldValueStore();
			string LastKnownValue = FieldStore.getLastFieldValue (sKey);
			return LastKnownValue;
		}

		public	void	saveServerMasterGlobalFieldValue(long TemplateId, long FieldId, string MasterListValue, string sValue)
		{
			string sKey = String.Format ("serverlist_{0}_{1}_{2}_{3}", getId(), TemplateId, FieldId, MasterListValue);
			LastFieldValueStore FieldStore = new LastFieldValueStore();
			FieldStore.setLastFieldValue (sKey, sValue);
		}

		public DateTime getEndTime()
		{
			return m_EndTime;
		}

		public DateTime getStartTime()
		{
			return m_StartTime;
		}

		/// <summary>
		/// Runs every field's submit action, then records the task as completed now when a task id
		/// was given.
		/// </summary>
		public void ActionOnSubmit()
		{
			for (int iField = 0; iField < size(); iField++)
			{
				ElreTroField field = this.getField(iField);
				field.ActionOnSubmit();
			}

			if (!String.IsNullOrEmpty(m_TaskId)) {
				CompletedTaskStore 	CTS = new CompletedTaskStore();
				CompletedTaskItem		Item = new CompletedTaskItem (m_TaskId, DateTime.Now);
				CTS.addItem (Item);
			}
		}


		/// <summary>
		/// Builds the submission XML by string concatenation: a client header, a DataSubmission
		/// element with ids and optional times, any global values, then one node per field outside
		/// repeating sequences. Header and global values are escaped with XMLUtils.formatXmlString.
		/// </summary>
		public string GetSubmissionXml (string SubmissionGuid)
		{
			string	XmlSubmission = "";

			Dictionary<string, string>  HeaderInfo = App.application.GetSubmissionParameters();

			XmlSubmission += "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
			XmlSubmission += "\r\n" + "<ElreTroClientMessage  clientVersion=\"" + HeaderInfo["clientVersion"] + "\"" + 
																" deviceManufacturer=\"" + XMLUtils.formatXmlString(HeaderInfo["deviceManufacturer"]) + "\"" +
																" deviceModel=\"" + XMLUtils.formatXmlString(HeaderInfo["deviceModel"]) + "\"" +
																" deviceOSVersion=\"" + XMLUtils.formatXmlString(HeaderInfo["deviceOSVersion"]) + "\"" +
																" deviceOSType=\"" + XMLUtils.formatXmlString(HeaderInfo["deviceOSType"]) + "\">";
			
			XmlSubmission += "\r\n\t<DataSubmission ";
			XmlSubmission += " submissionId=\"" + SubmissionGuid + "\"";
			XmlSubmission += " taskId=\"" + m_TaskId + "\"";
			// The application id attribute name comes from settings and its value is this form's
			// id.
			XmlSubmission += " " + AppSettings.GetValue(AppSettings.SERVER_APP_ID_KEY);
			XmlSubmission += "=\"";
			XmlSubmission += getId() + "\"";
			App.application.GetXMLSubmissionParameters (ref XmlSubmission);
			// Times use "yyyy/MM/dd HH:mm:ss.fff" and are written only when both start and end
			// were set.
			if (m_StartTime != DateTime.MinValue && m_EndTime != DateTime.MinValue) {
				XmlSubmission += " startTime=\"" + String.Format("{0:yyyy/MM/dd HH:mm:ss.fff}", m_StartTime) + "\" endTime=\"" + String.Format ("{0:yyyy/MM/dd HH:mm:ss.fff}", m_EndTime) + "\"";
			}
			
			string data = App.application.getAdditionalSubmissionData (this);
			if (!string.IsNullOrEmpty(data)) {
				XmlSubmission += " " + data;
			}
			
			XmlSubmission += ">\r\n";
			if (AppSettings.globalValueIds.Count > 0) {
				XmlSubmission += "<GlobalValues>\r\n";
				foreach (KeyValuePair<string, string> keyVal in AppSettings.globalValueIds) {
					KeyValuePair<string, string>	kvPair = keyVal;
					XmlSubmission = XmlSubmission + "<Value key=\"" + XMLUtils.formatXmlString(kvPair.Key) + "\">" + XMLUtils.formatXmlString(kvPair.Value) + "</Value>\r\n";
				}
				XmlSubmission += "</GlobalValues>\r\n";
			}
			
			for (int i = 0; i < this.size(); ++i) {
				ElreTroField field = this.getField(i);
				if (field.getGroup().getRepeatingSequence () == null) {
					XmlSubmission += "\t\t";
					XmlSubmission += field.GetFieldValueXmlNode();
					XmlSubmission += "\r\n";
				}
			}
			XmlSubmission += "\t</DataSubmission>\r\n";
			XmlSubmission += "</ElreTroClientMessage>\r\n";
			return XmlSubmission;
		}

		public	ElreTroField	getFieldByIds (long iTemplateId, long iFieldId) {
			ElreTroField	aField;
			foreach (ElreTroField emField in m_fields) {
				if ((emField.getTemplateId() == iTemplateId) && (emField.getId() == iFieldId)) {
					aField = emField;
					return aField;
				}
			}

			return null;
		}

		/// <summary>
		/// Single-page forms always offer Exit and Verify. Otherwise the next command mirrors
		/// executeCommand's skipping: Save on the last group of a repeating sequence, Verify when
		/// no visible next group remains, and Next otherwise. m_iCurrentGroupIndex must be a valid
		/// index here.
		/// </summary>
		protected	void	setCurrentBackNextCommands() {
			if (m_isSinglePage) {
				m_currentBackCommand = ElreTroFormCommands.FORM_COMMAND_EXIT;
				m_currentNextCommand = ElreTroFormCommands.FORM_COMMAND_VERIFY;
				return;
			}
			ElreTroFieldGroup  aGroup = m_fieldGroups[m_iCurrentGroupIndex];
			m_currentBackCommand = (aGroup.getPreviousGroup() == null) ? ElreTroFormCommands.FORM_COMMAND_EXIT : ElreTroFormCommands.FORM_COMMAND_BACK;
			ElreTroFieldGroup NextGroup = aGroup.getNextGroup();
			if (NextGroup != null) {
				NextGroup = aGroup.getNextGroup();
				while ((NextGroup != null) &&
					(NextGroup.isHidden() || ((NextGroup.getRepeatingSequence() != null) && ((aGroup.getRepeatingSequence() == null) || (NextGroup == aGroup))))) {
					NextGroup = NextGroup.getNextGroup();
				}
			}
			if ((aGroup.getRepeatingSequence() != null) && (aGroup.getRepeatingSequenceIndex () == (aGroup.getRepeatingSequence ().getNumberOfGroups ()-1))) {
				m_currentNextCommand = ElreTroFormCommands.FORM_COMMAND_SAVE_REPEATING_SEQUENCE;
			}
			else if (NextGroup == null) {
				m_currentNextCommand = ElreTroFormCommands.FORM_COMMAND_VERIFY;
			}
			else {
				m_currentNextCommand = ElreTroFormCommands.FORM_COMMAND_NEXT;
			}
		}

		/// <summary>
		/// On success, navigates the window's frame to the form page type that is not currently
		/// shown, passing the form id from the top of the form stack; failure or an empty stack
		/// does nothing.
		/// </summary>
		public static void OnFormLoadDone (bool Success, string Message) {
			if (Success) {
				ElreTroForm  aForm = AppSettings.m_FormStack.Get ();
				if (aForm == null) {
					return;
				}
				var formFrame = Windows.UI.Xaml.Window.Current.Content as Windows.UI.Xaml.Controls.Frame;
				if (formFrame.Content is Windows.UI.Xaml.Controls.Page) {
					Windows.UI.Xaml.Controls.Page page = (Windows.UI.Xaml.Controls.Page)formFrame.Content;
					if (page is FormPage) {
						formFrame.Navigate (typeof(FormPage2), aForm.getId());
					}
					else {
						formFrame.Navigate (typeof(FormPage), aForm.getId());
					}
				}
			}
		}

		/// <summary>
		/// Offers the previous session's values when the tombstone flag is "true" and the index
		/// allows submission: Yes (0) keeps them, No (1) discards, Cancel (2) returns false.
		/// Without the prompt, previous values are discarded.
		/// </summary>
		public	async static Task<bool> DoLoadForm (long FormId, String ForceTitle, String ForceDescription, String TaskId) {
			string	LastFormId = ElreTroForm.getLastTSFormValue (FormId);

			FormIndex	Index = null;
			FormStore	_FormStore = new FormStore();
			_FormStore.Lock();
			Index = _FormStore.GetIndex (FormId);
			_FormStore.Unlock();

			if (Index == null) {
				return false;
			}

			bool bDiscardPreviousValues = true;
			if ((LastFormId == "true") && (Index.bAllowSubmit)) {
				string	Title = Index.Title;
				string	Message = "Values from a previous session are available for this form. Use the previous values?";
				List<string> btnTitles = new List<string>();
				btnTitles.Add ("Yes");
				btnTitles.Add ("No");
				btnTitles.Add ("Cancel");
				int	 Btn = await MessageBox.Show (Title, Message, btnTitles);

				bDiscardPreviousValues = (Btn == 0) ? false : true;
				if (Btn == 2)	{				// Cancel
					return false;
				}
			}
	
			// Only starts the load; true is returned before loading finishes, and OnFormLoadDone
			// navigates once it does.
			DoLoadForm (FormId, ForceTitle, ForceDescription, TaskId, bDiscardPreviousValues);
			return true;
		}

		/// <summary>
		/// Loading runs through LoadFormRunnable under a LoadFormHandler whose completion callback
		/// is OnFormLoadDone.
		/// </summary>
		private	static	void	DoLoadForm (long FormId, String ForceTitle, String ForceDescription, String TaskId, bool bDiscardPreviousValues) {
			FormActivity	_FormActivity = new FormActivity();
			_FormActivity.FormID = FormId;
			LoadFormHandler		handler = new LoadFormHandler (_FormActivity, null, OnFormLoadDone);
			LoadFormRunnable  LoadForm = new LoadFormRunnable (handler, _FormActivity, FormId, ForceTitle, ForceDescription, TaskId, bDiscardPreviousValues);
			handler.begin (LoadForm);
		}

		public	void	resetGroups()
		{
			if (m_fieldGroups != null)
			{
				int fieldGroupCount = m_fieldGroups.Count;
				for (int i = 0; i < fieldGroupCount; ++i) {
					m_fieldGroups[i].reset();
				}
			}
			m_iCurrentGroupIndex = -1;
		}

		public	void	resetFields()
		{
			if (m_fields != null)
			{
				int fieldCount = m_fields.Count;
				for (int i = 0; i < fieldCount; ++i) {
					m_fields[i].reset();
				}
			}
		}

		public	void	clearGroups()
		{
			if (m_fieldGroups != null)
			{
				int fieldGroupCount = m_fieldGroups.Count;
				for (int i = 0; i < fieldGroupCount; ++i) {
					m_fieldGroups[i].Clear();
				}
			}
			m_iCurrentGroupIndex = -1;
		}

		public	void	clearFields()
		{
			if (m_fields != null)
			{
				int fieldCount = m_fields.Count;
				for (int i = 0; i < fieldCount; ++i) {
					m_fields[i].Clear();
				}
			}
		}

		/// <summary>
		/// Returns to group display with no current group and resets every group and field.
		/// </summary>
		public virtual void reset()
		{
			this.m_bModified = false;
			this.iDisplay = Display.GROUP_DISPLAY;
			this.resetGroups();
			this.resetFields();
		}

		public virtual void Clear()
		{
			this.clearGroups();
			this.clearFields();
		}

		/// <summary>
		/// The key has the form "templateId_fieldId"; an empty key gives null, and non-numeric
		/// parts throw from long.Parse.
		/// </summary>
		public ElreTroField getFieldByKey(string sKey) {
			ElreTroField aField = null;
			if (!string.IsNullOrEmpty (sKey)) {
				string[]	keys = sKey.Split ('_');
				long templateId = long.Parse(keys[0]);
				long fieldId = long.Parse(keys[1]);
				aField = getFieldByIds(templateId, fieldId);
			}
			return aField;
		}

		public ElreTroFieldGroup getGroupByIds(long iTemplateId, long iGroupId)
		{
			ElreTroFieldGroup groupRet = null;
			int fieldGroupCount = m_fieldGroups.Count;
			for (int i = 0; i < fieldGroupCount; ++i) {
				if ((m_fieldGroups[i].getTemplateId() == iTemplateId) && (m_fieldGroups[i].getId() == iGroupId)) {
					groupRet = m_fieldGroups[i];
					break;
				}
			}
			return groupRet;
		}

		public ElreTroFieldGroup getGroupByKey(string sKey) {
			ElreTroFieldGroup aGroup = null;
			if (!string.IsNullOrEmpty (sKey)) {
				string[]	keys = sKey.Split ('_');
				long templateId = long.Parse(keys[0]);
				long groupId = long.Parse(keys[1]);
				aGroup = this.getGroupByIds(templateId, groupId);
			}
			return aGroup;
		}
	}
}
