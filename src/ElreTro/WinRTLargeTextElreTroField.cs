/*
 * Binds a multi-line text field to a MultiLineTextControl that getView builds lazily. getView
 * hooks the control's FieldChanged to the field and then applies the default. The text is kept by
 * the control: setValue copies programmatic values into it, and getValueDisplay reads it back,
 * giving the empty string before any control exists. reset and Clear remove the control from its
 * panel. exitForm drops both the control and CurrentPage, so the next getView builds a new
 * control.
 */
using System;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI.Core;


namespace ElreTro
{

    public class WinRTLargeTextElreTroField : LargeTextElreTroField, WinRTElreTroField
    {
        protected Windows.UI.Xaml.Controls.Page CurrentPage;
        protected UserControls.MultiLineTextControl m_Layout;
        public WinRTLargeTextElreTroField(long iTemplateId, long iId, string sPrompt, Boolean isRequired, string sDefaultValue) :
            base(iTemplateId, iId, sPrompt, isRequired,  sDefaultValue)
        {

        }

        ~WinRTLargeTextElreTroField()
        {
            // The finalizer unhooks the control's FieldChanged event from this field, but only if
            // a control was ever built.
            if(m_Layout != null)
            {
                m_Layout.FieldChanged -= FieldChanged;
            }
        }

        public override void setValueToDefault()
        {
            // Until getView has built the control there is nowhere to show a default. getView
            // calls this right after it creates the control.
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

        public FrameworkElement getView(bool bFillColumn)
        {
            if (m_Layout != null)
            {
                return m_Layout;
            }

            m_Layout = new UserControls.MultiLineTextControl();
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
            CurrentPage = null;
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
        public override void setValue(string sValue, Boolean bValueFromUI)
        {
            if (m_Layout != null)
            {
                // UI values are already in the control, so only programmatic values replace its
                // text. RequiredDone is updated either way; for example, "" clears it.
                if (!bValueFromUI)
                {
                    m_Layout.Text = sValue;
                }
                m_Layout.RequiredDone = !string.IsNullOrEmpty(sValue);
            }
        }
        public override string getValueDisplay()
        {
            // With no control yet, the display value is the empty string.
            if (m_Layout == null)
            {
                return "";
            }
            return m_Layout.Text;
        }
    }

}
