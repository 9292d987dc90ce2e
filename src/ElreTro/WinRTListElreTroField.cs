/*
 * Shows a single-select list field whose choices are plain strings, through a ListOpenerControl
 * and, when the view fills its column, an inline ListInlineWrapper. The display value is the
 * choice at iSelectedIndex. setValue and setValueFromDisplay copy the value into the opener with
 * line breaks filtered. A selection from the list box arrives in ListSelectionCompleted, which
 * takes the first selected entry. reset, Clear and exitForm detach or drop the controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class WinRTListElreTroField : ListElreTroField, WinRTElreTroField
    {
        protected UserControls.ListOpenerControl m_Layout;
        protected UserControls.ListInlineWrapper m_List = null;

        public WinRTListElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired,
        List<object> choices, string sDefaultValue)
            : base(iTemplateId, iId, sPrompt, isRequired, choices, sDefaultValue)
        {

        }

        //Clean up
        ~WinRTListElreTroField()
        {
            // Only the inline list was subscribed to FieldChanged, so only it is unhooked.
            if (m_List != null)
            {
                m_List.ListControl.FieldChanged -= FieldChanged;
            }
        }
        #region Date
        protected override void updateUiListValue(int iChoice, String sDisplay)
        {
            
        }
        #endregion
        #region Methods

        public void ListSelectionCompleted(Activity activity)
        {
            // Results from any activity other than a FormListActivity are ignored, without raising
            // FieldChanged.
            if (activity.GetType() != typeof(FormListActivity))
            {
                return;
            }
            FormListActivity list = (FormListActivity)activity;
            // Only the first selection is used, and it is passed as coming from the UI so the
            // inline list is not reselected. The form is updated after any success, and
            // FieldChanged fires regardless.
            if (list.bActivitySuccess)
            {
                if (list.Selections != null && list.Selections.Count > 0)
                {
                    setValue(list.Selections[0], true);
                }

                getForm().UpdateForm(this, this);
            }
            FieldChanged();
        }

        public void OpenListPage(bool FormBackButton, bool FormExitButton, bool FormNextButton, bool FormVerifyButton)
        {
            // Prepares a single-select FormListActivity keyed by this field. It carries the button
            // flags, the current display value as its one preselected entry, and the prompt as its
            // title.
            FormListActivity intent = new FormListActivity(this.getFieldKey());
            intent.FormBackButton = FormBackButton;
            intent.FormNextButton = FormNextButton;
            intent.FormVerifyButton = FormVerifyButton;
            intent.FormExitButton = FormExitButton;
            intent.bMultiList = false;
            intent.ListField = this;
            intent.Selections = new List<string>();
            intent.Selections.Add(getValueDisplay());
            intent.ListPageTitle = getPrompt();
        }

        /// <summary>
        /// Opens the app's list box in single-select mode, with false as the third argument.
        /// </summary>
        public void OpenListClick(object sender, RoutedEventArgs e)
        {
            (Windows.UI.Xaml.Application.Current as App).ShowListBox(getPrompt(), this, false);
        }

        
        public override void setValueToDefault()
        {
            // With no control built there is nowhere to show a default. getView calls this after
            // it creates the controls.
            if (m_Layout == null && m_List == null)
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
        }

        public FrameworkElement getView(Boolean bFillColumn)
        {
            // An existing inline list wins over the opener, even when bFillColumn is false.
            if (m_List != null)
            {
                return m_List;
            }
            if (m_Layout != null)
            {
                return m_Layout;
            }

            // An opener is always built. With bFillColumn an inline list is also built and
            // returned, while the opener is only kept in m_Layout.
            m_Layout = new UserControls.ListOpenerControl();
            m_Layout.Prompt = m_sPrompt;
            m_Layout.Required = isRequired();
            m_Layout.Tapped += new RoutedEventHandler(OpenListClick);
            if (bFillColumn)
            {
                m_List = new UserControls.ListInlineWrapper();
                m_List.ListControl.SetFieldInformation(m_sPrompt, this, null, true);
                m_List.Prompt = m_sPrompt;
                m_List.Required = isRequired();
                m_List.ListControl.FieldChanged += FieldChanged;
            }

            setValueToDefault();
            if (!bFillColumn)
            {
                return m_Layout;
            }
            return m_List;
        }
        public override List<string> populateList()
        {
            return base.populateList();
        }
        public override void postInitialize()
        {
            base.postInitialize();
        }
        public override void enterField()
        {
            base.enterField();
        }

        public override void exitForm()
        {
            base.exitForm();
            // Only the opener is dropped. An existing inline list survives, and getView returns it
            // again.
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
        #endregion
        #region Data
        public override String getValueDisplay()
        {
            // An index below zero or past the end gives the empty string; for example, 3 with
            // three choices. Otherwise the choice string itself is the display text.
            if (iSelectedIndex < 0 || iSelectedIndex >= m_choices.Count)
            {                
                return "";
            }
            return (string)m_choices.ElementAt(iSelectedIndex);
        }

        public override void setValueFromDisplay(string sValue, bool bValueFromUI)
        {
            base.setValueFromDisplay(sValue, bValueFromUI);
            if (m_Layout != null)
            {
                // Null or empty input leaves the opener blank. Other text passes through
                // StringUtils.FilterEOLs first.
                m_Layout.Text = string.IsNullOrEmpty(sValue) ? "" : StringUtils.FilterEOLs(sValue);
                m_Layout.RequiredDone = !string.IsNullOrEmpty(sValue);
            }
        }
        public override void setValue(String sValue, Boolean bValueFromUI)
        {
            base.setValue(sValue, bValueFromUI);
            if (m_Layout != null)
            {
                m_Layout.Text = string.IsNullOrEmpty(sValue) ? "" : StringUtils.FilterEOLs(sValue);
                m_Layout.RequiredDone = !string.IsNullOrEmpty(sValue);
            }
            // The inline list is reselected from m_CachedValue, as the base call left it, only for
            // values that did not come from the UI.
            if (m_List != null && !bValueFromUI)
            {
                m_List.ListControl.SelectItems((string)m_CachedValue);
            }
        }
        #endregion
	}
}
