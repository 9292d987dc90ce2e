/*
 * Shows an indexed choice field in one of three forms, chosen by getView. When IsFormList is true
 * it uses a FormListControl. Otherwise it uses a ListOpenerControl whose tap opens the app's list
 * box, plus an inline ListInlineWrapper when the view fills its column. Each choice is an object
 * array: slot 0 is the value passed to setValue, and slot 2 is the detail text. Values go through
 * the base class into m_CachedValue and then into whichever controls exist. Opening the list is
 * refused while any referenced selection-key field is still empty.
 */
using System;
using System.Collections.Generic;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI.Core;
using Windows.UI.Xaml.Navigation;

namespace ElreTro
{
    public class WinRTIndexedListElreTroField : IndexedListElreTroField, WinRTElreTroField
    {
        protected UserControls.ListOpenerControl m_Layout;
        protected UserControls.ListInlineWrapper m_List = null;
		protected UserControls.FormListControl m_FormList = null;

        protected string m_incSearchText = null;
        protected List<object> m_unfilteredChoices=null;


        public WinRTIndexedListElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired,
            List<object> choices, string sDefaultValue)
            :base(iTemplateId, iId, sPrompt, isRequired, choices, sDefaultValue)
        {
            
        }

        //Clean up
        ~WinRTIndexedListElreTroField()
        {
            // Only the inline list was subscribed to FieldChanged, so only it is unhooked here.
            if (m_List != null)
            {
                m_List.ListControl.FieldChanged -= FieldChanged;
            }
        }
        #region Methods

        public void ListSelectionCompleted(Activity activity)
        {
            // Only results from a FormListActivity are handled. Any other activity returns early,
            // without raising FieldChanged.
            if (activity.GetType() != typeof(FormListActivity))
            {
                return;
            }
            FormListActivity list = (FormListActivity)activity;
            // A successful selection maps its index back into m_choices; for example, index 2
            // stores slot 0 of the third choice. The value is passed as coming from the UI, so the
            // inline list is not reselected. The form is updated after any success with a
            // non-negative index, even when no value was set.
            if (list.bActivitySuccess && list.SingleSelectionIndex >= 0)
            {
                if (list.Selections != null && list.Selections.Count > 0 && m_choices != null)
                {
                    Object[] choice = (Object[])m_choices[list.SingleSelectionIndex];
                    setValue((String)choice[0], true);
                }

                getForm().UpdateForm(this, this);
            }
            // FieldChanged fires whether or not the selection succeeded.
            FieldChanged();
        }

        public void OpenListPage(bool FormBackButton, bool FormExitButton, bool FormNextButton, bool FormVerifyButton)
        {
			// Every field named in m_SelectionKeyReferences must hold a value before this list may
			// be opened.
			if (m_SelectionKeyReferences != null) {
				int nUnfilled = 0;
				string sUnfilled = "";
				string prefix = "value;";

				if ((m_SelectionKeyType == "appendedFieldValues")) {
					prefix = "value;";
				}

				foreach (string key in m_SelectionKeyReferences) {
					// Each referenced field's value is queried under the "value;" prefix, so key
					// "region" is read as "value;region". The field found by that key supplies the
					// prompt for the message.
					string sValue = m_form.queryValue (prefix + key);
					ElreTroField field = m_form.getFieldByKey (key);

					if (string.IsNullOrEmpty (sValue)) {
						sUnfilled += "\n- ";
						sUnfilled += field.getPrompt ();
						nUnfilled++;
					}
				}

				// If any referenced field is empty, a message lists their prompts, each on its own
				// dashed line, with singular wording for exactly one field. The list box is then
				// not opened.
				if (nUnfilled > 0) {
					string sMessage = "";

					if (nUnfilled == 1) {
						sMessage = "A selection needs to be made for the following field before a selection can be made for \"";
					} else {
						sMessage = "Selections need to be made for the following fields before a selection can be made for \"";
					}

					sMessage += m_sPrompt;
					sMessage += "\":\n";
					sMessage += sUnfilled;
					m_form.displayMessage("Selection Required", sMessage, null);
					return;
				}
			}
			
            (Windows.UI.Xaml.Application.Current as App).ShowListBox(getPrompt(), this, false);
        }

        public void OpenListClick(object sender, RoutedEventArgs e)
        {
            OpenListPage(false, false, false, false);
        }

        public override void setValueToDefault()
        {
            // With no control built yet there is nothing to show a default in. getView calls this
            // after it creates the opener.
            if (m_Layout == null && m_List == null && m_FormList == null)
            {
                return;
            }
            base.setValueToDefault();
        }

        public override void reset()
        {
            base.reset();
            detachFromVisualParent();
            // reset also scrolls an existing inline list back to its first item.
            if (m_List != null)
            {              
                m_List.ListControl.ScrollToTop();
            }
        }
        public override void Clear()
        {
            base.Clear();
            detachFromVisualParent();
        }
        #endregion
        #region UI
        public void detachFromVisualParent()
        {
            if (m_Layout != null)
            {
                // Each control is removed from its live Parent, or from the recorded VisualParent
                // when it has none, and only when that parent is a Panel.
                Panel parent = m_Layout.Parent == null ? (base.VisualParent as Panel) : (m_Layout.Parent as Panel);
                if (parent != null)
                {
                    parent.Children.Remove(m_Layout);
                }
            }
            if (m_List != null)
            {
                Panel parent = m_List.Parent == null ? (base.VisualParent as Panel) : (m_List.Parent as Panel);
                if (parent != null)
                {
                    parent.Children.Remove(m_List);
                }
            }
            if (m_FormList != null)
            {
                Panel parent = m_FormList.Parent == null ? (base.VisualParent as Panel) : (m_FormList.Parent as Panel);
                if (parent != null)
                {
                    parent.Children.Remove(m_FormList);
                }
            }
        }

        public override Boolean selectChoiceSet(string sKey)
        {
            // Only when the base call reports the chosen set as current are any existing inline
            // and form lists refilled with its choices.
            Boolean bCurrent = base.selectChoiceSet(sKey);
            if( bCurrent && m_List != null )
            {
                m_List.ListControl.FillList();
            }
			if( bCurrent && m_FormList != null )
			{
				m_FormList.FillList();
			}
            return bCurrent;
        }        

        public FrameworkElement getView(Boolean bFillColumn)
        {
            // Existing controls are reused in this order: inline list, opener, form list. Once an
            // inline list exists it is returned even when bFillColumn is false, with its field
            // information and prompt re-applied.
            if (m_List != null)
            {
                m_List.ListControl.SetFieldInformation(m_sPrompt, this, null, false);
				m_List.Prompt = m_sPrompt;
                return m_List;
            }
            if (m_Layout != null)
            {
                return m_Layout;
            }
			if (m_FormList != null)
			{
				m_FormList.SetFieldInformation (m_sPrompt, this);
				m_FormList.Prompt = m_sPrompt;
				return m_FormList;
			}
			// A new form list is returned without setValueToDefault being called here.
			if (this.IsFormList()) {
				m_FormList = new UserControls.FormListControl ();
				m_FormList.Prompt = m_sPrompt;
				m_FormList.Required = isRequired ();
				m_FormList.SetFieldInformation(m_sPrompt, this);
				return m_FormList;
			}
            // Otherwise an opener is always built. With bFillColumn an inline list is also built
            // and returned, while the opener is only kept in m_Layout.
            m_Layout = new UserControls.ListOpenerControl();
            m_Layout.Prompt = m_sPrompt;
            m_Layout.Required = isRequired();
            m_Layout.Tapped += new RoutedEventHandler(OpenListClick);
            if (bFillColumn)
            {
                m_List = new UserControls.ListInlineWrapper();
                m_List.ListControl.SetFieldInformation(m_sPrompt, this, null, false);
				m_List.Prompt = m_sPrompt;
				m_List.Required = isRequired();
                m_List.ListControl.FieldChanged += FieldChanged;
            }

            // Applies the default now that at least one control exists.
            setValueToDefault();
            if (!bFillColumn)
            {
                return m_Layout;
            }
            return m_List;
        }
        public override void reloadForm(string sUrl, string sPreserve, string sDisplayGroupKey)
		{
		}
		public override void enterField()
        {
            base.enterField();
        }
        #endregion

        #region Data
        public override void setValue(String sValue, Boolean bValueFromUI)
        {
            // The controls show m_CachedValue as the base call left it, while RequiredDone follows
            // the raw sValue.
            base.setValue(sValue, bValueFromUI);
            if (m_Layout != null)
            {
                if (m_CachedValue != null)
                {
                    m_Layout.Text = (string)m_CachedValue;
                }
                m_Layout.RequiredDone = !string.IsNullOrEmpty(sValue);
            }
            if (m_List != null)
            {
                // Only values that did not come from the UI are pushed into the inline list, so a
                // selection made in that list is not applied to it again.
                if (!bValueFromUI)
                {
                    m_List.ListControl.SelectItems((string) m_CachedValue);
                }
                m_List.RequiredDone = !string.IsNullOrEmpty(sValue);
            }
        }

        public override void setValueFromDisplay(string sValue, bool bValueFromUI)
        {
            base.setValueFromDisplay(sValue, bValueFromUI);
            if (m_Layout != null)
            {
                // The cached value passes through StringUtils.FilterEOLs before the opener shows
                // it.
                m_Layout.Text = StringUtils.FilterEOLs((string) m_CachedValue);
                m_Layout.RequiredDone = !string.IsNullOrEmpty(sValue);
            }
            if (m_List != null)
            {
                m_List.RequiredDone = !string.IsNullOrEmpty(sValue);
            }
        }

        public override void exitField()
        {
            base.exitField();
        }

        public override void launchForm()
        {
            base.launchForm();
            // After the base launch, populateList refreshes the choices.
            populateList();
        }

        public override void exitForm()
        {
            base.exitForm();
            // Only the opener is dropped. An existing inline or form list survives, and getView
            // returns it again.
            m_Layout = null;
        }


        #endregion
        #region Save
        public void restoreState(Bundle savedInstanceState)
        {            
        }

        public void saveState(Bundle outState)
        {
        }

        public override void initialize()
        {
            base.initialize();
        }

        public override void addToWhittleValueList(string sValue)
        {
        }

        public override int getCurrentIndexValue()
        {
            return m_iCurrentIndex;
        }
        
        public override List<Object> getWhittledValueList()
        {
            return null;
        }
        protected Boolean supportsIncrementalSearch()
        {
            // A missing attribute counts as false. Any other value goes through the BoolString
            // conversion.
            string sValue = getAttribute("supportsIncrementalSearch");
            return sValue != null && ((BoolString)sValue);
        }

        public override void setCurrentIndexValue(int iIndex)
        {
            // The stored index chooses the entry that showAdditionalInfo describes.
            m_iCurrentIndex = iIndex;            
        }

        public override void showAdditionalInfo()
        {
            // The current index must lie within m_choices. Slot 2 of that choice holds its detail
            // text, and an empty detail shows a fixed fallback message.
            Object[] choice = (Object[])m_choices[getCurrentIndexValue()];
            string sMessage = null;
            if(StringUtils.isEmpty((string) choice[2]))
            {
                sMessage = "No information is available.";
            }
            else
            {
                sMessage = (string) choice[2];
            }

			m_form.displayMessage("Item Detail", sMessage, null);
        }
        #endregion
	}
}
