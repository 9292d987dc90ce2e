/*
 * A phone-number field backed by one PhoneNumberControl that getView creates on its first call,
 * wiring FieldChanged and then applying the default value. setValue writes to the control's Text
 * and getValueDisplay reads it back, so without a control the value cannot be set and reads as "".
 * Focus is passed to the control when there is one. reset and Clear remove the control from its
 * panel, and exitForm clears both CurrentPage and the control reference, so a later getView builds
 * a new control.
 */
using System;
using System.Collections.Generic;

using System.Xml.Linq;

using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Controls.Primitives;

namespace ElreTro
{
    public class WinRTPhoneNumberElreTroField : PhoneNumberElreTroField, WinRTElreTroField
    {
        /// <summary>
        /// Cleared in exitForm; this class does not set it anywhere else.
        /// </summary>
        protected Page CurrentPage;
        protected UserControls.PhoneNumberControl m_Layout;

        /************************************************************
        *
        *   Constructor/Destructor
        *
        **************************************************************/

        public WinRTPhoneNumberElreTroField(long iTemplateId, long iId, String sPrompt, bool isRequired)
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
        }

        /// <summary>
        /// The finalizer removes the FieldChanged handler from the control if the control was
        /// created.
        /// </summary>
        ~WinRTPhoneNumberElreTroField()
        {
            if (m_Layout != null)
            {
                m_Layout.FieldChanged -= FieldChanged;
            }
        }

        /************************************************************
        *
        *   Values
        *
        **************************************************************/

        public override void setValueToDefault()
        {
            // Skipped until the control exists; getView calls it after construction so the default
            // still reaches the control.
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

        private void TextControl_LostFocus(object sender, RoutedEventArgs e)
        {
            FieldChanged();
        }

        /// <summary>
        /// Removes the control from its Parent, or from VisualParent when Parent is null, but only
        /// when that parent is a Panel.
        /// </summary>
        public void detachFromVisualParent()
        {
            if (m_Layout == null)
            {
                return;
            }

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

        /// <summary>
        /// A focus request made before the control is built is dropped.
        /// </summary>
        public override void Focus(FocusState State)
        {
            if (m_Layout == null)
            {
                return;
            }

            m_Layout.Focus(State);
        }

        /// <summary>
        /// Creates the control once and then reuses it; bFillColumn does not change the result.
        /// </summary>
        public FrameworkElement getView(bool bFillColumn)
        {
            if (m_Layout != null)
            {
                return m_Layout;
            }

            m_Layout = new UserControls.PhoneNumberControl();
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

        public void restoreState(Bundle savedInstanceState)
        {
        }

        public void saveState(Bundle outState)
        {
        }

        public override void setValue(String sValue, bool bValueFromUI)
        {
            if (m_Layout != null)
            {
                // A value from the UI is already shown in the control and is not written back. A
                // value from code replaces the text. Either way the required marker is done when
                // the value is non-empty.
                if (!bValueFromUI)
                {
                    m_Layout.Text = sValue;
                }
                m_Layout.RequiredDone = !String.IsNullOrEmpty(sValue);
            }
        }

        public override String getValueDisplay()
        {
            // Returns the control's text, or "" before getView has run or after exitForm.
            if (m_Layout == null)
            {
                return "";
            }
            return m_Layout.Text;
        }
    }
}
