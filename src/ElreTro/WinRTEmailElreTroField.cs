/*
 * Binds a form email field to an EmailEntryControl that getView builds lazily. getView subscribes
 * the field's FieldChanged to the control and then applies the default value. The entered text is
 * held only by the control: setValue writes programmatic values into it, and getValueDisplay reads
 * it back. reset and Clear detach the control from its panel, and exitForm drops it so that the
 * next getView builds a fresh one.
 */
using System;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI.Core;
using System.Collections.Generic;

namespace ElreTro
{
    public class WinRTEmailElreTroField : EmailElreTroField, WinRTElreTroField
    {
        protected UserControls.EmailEntryControl m_Layout;

        public WinRTEmailElreTroField(long iTemplateId, long iId, string sPrompt, bool isRequired)
            :base(iTemplateId, iId, sPrompt, isRequired)
        {

        }

        /// <summary>
        /// The finalizer unhooks the control's FieldChanged event from this field, but only if a
        /// control was ever built.
        /// </summary>
        ~WinRTEmailElreTroField()
        {
            if (m_Layout != null)
            {
                m_Layout.FieldChanged -= FieldChanged;
            }
        }

        public override void setValueToDefault()
        {
            // Until getView has built the control there is nowhere to show a default, so nothing
            // is applied. getView calls this again right after it creates the control.
            if (m_Layout == null)
            {
                return;
            }
            base.setValueToDefault();
        }

        public override void reset()
        {
            base.reset();
            detachFromVisualParent();            
        }
        public override void Clear()
        {
            base.Clear();
            detachFromVisualParent();
        }

        #region UI

        private void TextControl_LostFocus(object sender, RoutedEventArgs e)
        {
            this.FieldChanged();
        }

        public void detachFromVisualParent()
        {
            if (m_Layout == null)
            {
                return;
            }

            // Prefers the control's live Parent and falls back to the recorded VisualParent. The
            // control is removed only when that parent is a Panel.
            Panel parent = m_Layout.Parent == null ? (base.VisualParent as Panel) : (m_Layout.Parent as Panel);
            if (parent != null)
            {
                parent.Children.Remove(m_Layout);
            }
        }
        public FrameworkElement getView(Boolean bFillColumn)
        {
            if (m_Layout != null)
            {
                return m_Layout;
            }
            m_Layout = new UserControls.EmailEntryControl();
            m_Layout.Prompt = m_sPrompt;
            m_Layout.Required = isRequired();
            m_Layout.FieldChanged += FieldChanged;
            setValueToDefault();
            return m_Layout;
        }

        public override void enterField()
        {
            base.enterField();
        }

        public override void exitForm()
        {
            base.exitForm();
            m_Layout = null;
        }

        public override void launchForm()
        {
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

        public override string getValueDisplay()
        {
            // Before a control exists, the display value is the empty string.
            if (m_Layout == null)
            {
                return "";
            }
            return m_Layout.Text;
        }
        public override void setValue(string sValue, Boolean bValueFromUI)
        {
            // Values that came from the UI are already in the control's text, so only programmatic
            // values are copied in. Before getView runs, nothing is stored.
            if (bValueFromUI)
            {
                return;
            }
            if (m_Layout != null)
            {
                m_Layout.Text = sValue;
                // Required is marked done for any non-empty value: "a@b" sets it, and "" clears
                // it.
                m_Layout.RequiredDone = !string.IsNullOrEmpty(sValue);
            }
        }
    }

}
