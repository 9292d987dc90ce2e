/*
 * A multi-select list field that keeps one checked flag per choice in m_selections and shows
 * either a tappable opener control or an inline list. getView builds the controls on its first
 * call and then applies the default value. setValue turns a semicolon-joined string into the
 * checked flags, copies it to the opener's text and, for changes that did not come from the UI,
 * selects the matching items in the inline list. Selections returned by a list activity are joined
 * the same way, stored through setValue, pushed to the form with UpdateForm, and then FieldChanged
 * is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;


using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;


namespace ElreTro
{
    public class WinRTMultiListElreTroField : MultiListElreTroField, WinRTElreTroField
    {
        /// <summary>
        /// The opener control, built on the first getView call in both modes but returned only when
        /// bFillColumn is false.
        /// </summary>
        protected UserControls.ListOpenerControl m_Layout;
        /// <summary>
        /// The inline list, created only when getView is first called with bFillColumn true; its
        /// FieldChanged subscription is removed in the finalizer.
        /// </summary>
        protected UserControls.ListInlineWrapper m_List;

        public WinRTMultiListElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired, List<object> choices, string sDefaultValue)
            : base(iTemplateId, iId, sPrompt, isRequired, choices, sDefaultValue)
        {
        }

        ~WinRTMultiListElreTroField()
        {
            if (m_List != null)
            {
                m_List.ListControl.FieldChanged -= FieldChanged;
            }
        }

        /// <summary>
        /// Reads the stored flag for the choice at iPosition, which matches the index into
        /// m_choices.
        /// </summary>
        public bool isItemChecked(int iPosition)
        {
            return m_selections[iPosition];
        }

        /// <summary>
        /// Each call makes the form re-check hide conditions for its layout type, so setValue
        /// triggers one check per choice.
        /// </summary>
        public void setItemChecked(int iPosition, bool isChecked)
        {
            m_selections[iPosition] = isChecked;
            ((WinRTElreTroForm)m_form).checkAllForHide(m_form.getLayoutType());
        }

        /// <summary>
        /// Joins the checked choices in choice order with ";" and no spaces; for choices A, B, C
        /// with A and C checked this gives "A;C". Returns "" when m_selections is null or nothing
        /// is checked.
        /// </summary>
        public override String getValueDisplay()
        {
            if (m_selections == null)
            {
                return "";
            }

            String returnValue = "";

            if (m_choices != null)
            {
                for (int i = 0; i < m_choices.Count; i++)
                {
                    if (isItemChecked(i))
                    {
                        if (returnValue.Length > 0)
                        {
                            returnValue += ";";
                        }
                        returnValue += (String)m_choices.ElementAt(i);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// The display text and the stored value use the same semicolon format, so the text goes
        /// straight to setValue.
        /// </summary>
        public override void setValueFromDisplay(string sValue, bool bValueFromUI)
        {
            setValue(sValue, bValueFromUI);
        }

        // The value is a list of the choices that are checked, concatenated by semi-colons.  There are
        // as many selections as there are choices.
        public override void setValue(string sValue, bool bValueFromUI)
        {
            if (m_choices != null)
            {
                List<string> valueList = ElreTroField.getValueList(sValue);
                // Every choice is set, not only the ones named, so a choice is checked exactly
                // when valueList contains its text and all others are cleared. Matching is by
                // exact string.
                for (int i = 0; i < m_choices.Count; i++)
                {
                    string choice = (String)m_choices.ElementAt(i);
                    setItemChecked(i, valueList.Contains(choice));
                }
            }

            if (m_Layout != null)
            {
                m_Layout.Text = sValue;
                // The required marker counts as done for any non-empty sValue, even one that
                // matches no choice.
                m_Layout.RequiredDone = !String.IsNullOrEmpty(sValue);
            }

            // A change that came from the inline list is not pushed back into it; only changes
            // from code reselect its items.
            if (m_List != null && !bValueFromUI)
            {
                m_List.ListControl.SelectItems(sValue);
            }
        }

        public override void addItemToList(string sValue, string sDisplay, String sValueType, string RepeatingSequenceId, string RSSubmitXML, bool bAllowDuplicate)
        {
            base.addItemToList(sValue, sDisplay, sValueType, RepeatingSequenceId, RSSubmitXML, bAllowDuplicate);
        }

        public override void initialize()
        {
            String sTextSize = getAttribute("WinRTTextSize");
            StringUtils.isEmpty(sTextSize);
        }

        public override void postInitialize()
        {
            base.postInitialize();
        }

        public void setListHeight()
        {
        }

        /// <summary>
        /// Callback for a finished list activity. The check is on the exact type, so activities of
        /// any other type, including subclasses of FormListActivity, are ignored.
        /// </summary>
        public void ListSelectionCompleted(Activity activity)
        {
            if (activity.GetType() != typeof(FormListActivity))
            {
                return;
            }

            FormListActivity formactivity = (FormListActivity)activity;
            if (formactivity.bActivitySuccess)
            {
                String sDataStoreString = "";
                // Selections ["X", "Y"] become "X;Y". A null or empty list gives "", which
                // unchecks every choice.
                if (formactivity.Selections != null && formactivity.Selections.Count > 0)
                {
                    for (int i = 0; i < formactivity.Selections.Count; i++)
                    {
                        if (sDataStoreString.Length > 0)
                        {
                            sDataStoreString += ";";
                        }
                        sDataStoreString += formactivity.Selections[i];
                    }
                }
                // true marks the value as coming from the UI, so the inline list is not
                // reselected.
                setValue(sDataStoreString, true);

                getForm().UpdateForm(this, this);
            }
            // Raised even when the activity did not succeed.
            FieldChanged();
        }

        public void OpenListClick(object sender, RoutedEventArgs e)
        {
            ((App)Application.Current).ShowListBox(getPrompt(), this, true);
        }

        public override void setValueToDefault()
        {
            // The default is applied only once a control exists; getView calls this again after
            // building its controls.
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
            if (m_List != null)
            {
                // After the controls are detached, the inline list is scrolled back to its first
                // item.
                m_List.ListControl.ScrollToTop();
            }
        }

        public override void Clear()
        {
            base.Clear();
            detachFromVisualParent();
        }

        /// <summary>
        /// Each control is removed from its Parent, or from VisualParent when Parent is null. This
        /// happens only when that parent is a Panel; any other parent keeps the control.
        /// </summary>
        public void detachFromVisualParent()
        {
            if (m_Layout != null)
            {
                object parent = m_Layout.Parent;
                if (parent == null)
                {
                    parent = VisualParent;
                }
                if (parent is Panel)
                {
                    ((Panel)parent).Children.Remove(m_Layout);
                }
            }

            if (m_List != null)
            {
                object parent = m_List.Parent;
                if (parent == null)
                {
                    parent = VisualParent;
                }
                if (parent is Panel)
                {
                    ((Panel)parent).Children.Remove(m_List);
                }
            }
        }

        /// <summary>
        /// Later calls return the existing control and ignore bFillColumn, with the inline list
        /// taking priority over the opener.
        /// </summary>
        public FrameworkElement getView(bool bFillColumn)
        {
            if (m_List != null)
            {
                return m_List;
            }
            if (m_Layout != null)
            {
                return m_Layout;
            }
            m_Layout = new UserControls.ListOpenerControl();
            m_Layout.Prompt = m_sPrompt;
            m_Layout.Required = isRequired();

            m_Layout.Tapped += OpenListClick;

            if (bFillColumn)
            {
                m_List = new UserControls.ListInlineWrapper();
                m_List.ListControl.SetFieldInformation(m_sPrompt, this, null, true);
                m_List.Prompt = m_sPrompt;
                m_List.Required = isRequired();
                m_List.ListControl.FieldChanged += FieldChanged;
            }

            // Runs once both controls exist, so in fill-column mode the inline list receives the
            // default value too.
            setValueToDefault();


            if (bFillColumn)
            {
                return m_List;
            }
            else
            {
                return m_Layout;
            }
        }

        /// <summary>
        /// Same walk as getValueDisplay but joined with " | ". It returns "No items selected" (no
        /// period) when there are no choices, and "No items selected." when there are choices but
        /// none is checked.
        /// </summary>
        protected String getHeaderText()
        {
            String HeaderText = "";
            if (m_choices == null || m_choices.Count == 0)
            {
                return ("No items selected");
            }

            for (int i = 0; i < m_choices.Count; i++)
            {
                if (isItemChecked(i))
                {
                    if (HeaderText.Length > 0)
                    {
                        HeaderText += " | ";
                    }
                    HeaderText += (String)m_choices.ElementAt(i);
                }
            }
            if (HeaderText.Length == 0)
            {
                return "No items selected.";
            }
            return HeaderText;
        }

        protected void updateHeader()
        {
        }

        public override void exitForm()
        {
            base.exitForm();
            // Only the opener reference is dropped; m_List is kept, so a later getView still
            // returns the same inline list.
            m_Layout = null;
        }

        public void restoreState(Bundle savedInstanceState)
        {
        }

        public void saveState(Bundle outState)
        {
        }

        public override void addValue(string sValue)
        {
        }

    }
}
