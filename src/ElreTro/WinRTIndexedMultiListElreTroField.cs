/*
 * Shows a multi-select indexed choice field through a ListOpenerControl and, when the view fills
 * its column, an inline ListInlineWrapper. setValue checks each choice whose slot 0 is in the
 * given value list. It then rebuilds the display text by joining the slot-1 labels of the checked
 * choices with semicolons. setValueFromDisplay instead checks choices by their labels. Selections
 * from the list box arrive in ListSelectionCompleted, which joins them and hands them to setValue.
 */
using System;
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using System.Linq;

namespace ElreTro
{
    public class WinRTIndexedMultiListElreTroField : IndexedMultiListElreTroField, WinRTElreTroField
    {        
        protected UserControls.ListOpenerControl m_Layout;
        protected UserControls.ListInlineWrapper m_List = null;

        public WinRTIndexedMultiListElreTroField(long iTemplateId, long iId, string sPrompt, Boolean isRequired, List<object> m_choices, string sDefaultValue)
           :base(iTemplateId, iId, sPrompt, isRequired, m_choices, sDefaultValue)
        {
         
        }

        //Clean up
        ~WinRTIndexedMultiListElreTroField()
        {
            if(m_List != null)
            {
                m_List.ListControl.FieldChanged -= FieldChanged;
            }
        }
        #region Methods

        protected string getWhittleKey()
        {
            // The form id, template id and field id are joined with underscores; form 5, template
            // 12 and field 3 give "5_12_3".
            return (m_form.getId().ToString() + "_" + m_iTemplateId + "_" + m_iId);
        }

        public override void addToWhittleValueList(string sValue)
        {

        }

        public override List<object> getWhittledValueList()
        {
            return null;
        }

        public void OnListSelectionCompleted()
        {

        }
        public override bool selectChoiceSet(string sKey)
        {
            // Existing inline lists are refilled only when the base call reports the chosen set as
            // current.
            Boolean bCurrent = base.selectChoiceSet(sKey);
            if (bCurrent && m_List != null)
            {
                m_List.ListControl.FillList();
            }
            return bCurrent;
        }

        public void ListSelectionCompleted(Activity activity)
        {
            // Results from any activity other than a FormListActivity are ignored, without raising
            // FieldChanged.
            if (activity.GetType() != typeof(FormListActivity))
            {
                return;
            }
            FormListActivity list = (FormListActivity)activity;
            // Selections are joined with semicolons, so ["a", "b"] becomes "a;b". A success with
            // no selections sets the empty string. Passing false as bValueFromUI makes setValue
            // push the result into the inline list.
            if (list.bActivitySuccess)
            {
                String sCurrent = "";
                if (list.Selections != null && list.Selections.Count > 0)
                {
                    for (int i = 0; i < list.Selections.Count; i++)
                    {
                        if (sCurrent.Length > 0)
                        {
                            sCurrent += ";";
                        }
                        sCurrent += list.Selections[i];
                    }
                }
                setValue(sCurrent, false);
            }
            // FieldChanged fires whether or not the selection succeeded.
            FieldChanged();
        }

        public override void setValueFromDisplay(string sValue, bool bValueFromUI)
        {
            if (m_choices != null)
            {
                // Here the incoming string holds labels, so a choice is checked when its slot-1
                // label is in the list. The opener then shows sValue unchanged.
                List<string> values = getValueList(sValue);     //display value 
                for (int n = 0; n < m_choices.Count(); n++)
                {
                    Object[] choice = (Object[])m_choices.ElementAt(n);
                    setItemChecked(n, values.Contains((string)choice[1]));  //sValue is display value, compare against display value to see if checked
                }
            }
            if (m_Layout != null)
            {
                m_Layout.Text = sValue;
                m_Layout.RequiredDone = !string.IsNullOrEmpty(sValue);
            }
            if (m_List != null)
            {
                if (!bValueFromUI)
                {
                    // Only values that did not come from the UI are pushed into the inline list.
                    m_List.ListControl.SelectItems(sValue);     //sValue is display value
                }
                m_List.RequiredDone = !string.IsNullOrEmpty(sValue);
            }
        }

        #endregion
       
        #region UI

        /// <summary>
        /// Opens the app's list box for this field with true as the third argument, where the
        /// single-select fields pass false.
        /// </summary>
        public void OpenListClick(object sender, RoutedEventArgs e)
        {
            (Windows.UI.Xaml.Application.Current as App).ShowListBox(getPrompt(), this, true);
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

        public Windows.UI.Xaml.FrameworkElement getView(Boolean bFillColumn)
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
        #endregion
        
        #region Data
        public override void setValue(String sValue, Boolean bValueFromUI)
        {
            //First Mark the individual items as being checked or not.
            String sDisplay = "";
            // With no choices nothing is checked, and the display text and cached value become
            // empty.
            if (m_choices != null)
            {
                // Take choices ["a","Apple"], ["b","Banana"] and ["c","Cherry"] with a value list
                // holding a and c. The first and third are checked, and the display becomes
                // "Apple;Cherry".
                List<string> values = getValueList(sValue);
                for (int n = 0; n < m_choices.Count(); n++)
                {
                    Object[] choice = (Object[])m_choices.ElementAt(n);
                    setItemChecked(n, values.Contains((string)choice[0]));
                    if (isItemChecked(n))
                    {
                        //Create the display string from the actual checks
                        if (!string.IsNullOrEmpty(sDisplay))
                        {
                            sDisplay += ';';
                        }

                        sDisplay += (string)choice[1];
                    }
                }
            }
            // m_CachedValue holds the joined labels, not the incoming values, and that is what
            // both controls show.
            m_CachedValue = sDisplay;
            if (m_Layout != null)
            {
                m_Layout.Text = (string)m_CachedValue;
                // Required-done follows the shown text, so a value that matches no choice does
                // not count as done.
                m_Layout.RequiredDone = !string.IsNullOrEmpty(sDisplay);
            }
            // The inline list is reselected by label text only for values that did not come from
            // the UI.
            if (m_List != null && !bValueFromUI)
            {
                m_List.ListControl.SelectItems((string)m_CachedValue);
            }
        }


        public override void initialize()
        {
            base.initialize();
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
        #endregion
    }
}
