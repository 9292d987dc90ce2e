/*
 * A numeric entry field backed by one NumericTextControl that getView creates on its first call,
 * wiring FieldChanged and then applying the default value. The value lives in the control's Text.
 * While no control exists, setValue, setValueToDefault and Focus do nothing and getValueDisplay
 * returns "". reset and Clear remove the control from its panel, and exitForm drops the reference
 * so the next getView builds a new control.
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
    public class WinRTNumericElreTroField : NumericElreTroField, WinRTElreTroField
    {

        protected UserControls.NumericTextControl m_Layout;

        /************************************************************
        *
        *   Constructor/Destructor
        *
        **************************************************************/

        public WinRTNumericElreTroField(long iTemplateId, long iId, String sPrompt, bool isRequired, String sDefaultValue, int iMaxLength, int iPrecision, bool allowNegatives)
            : base(iTemplateId, iId, sPrompt, isRequired, sDefaultValue, iMaxLength, iPrecision, allowNegatives)
        {
        }

        /// <summary>
        /// The finalizer unsubscribes this field from the control's FieldChanged event if the
        /// control was built.
        /// </summary>
        ~WinRTNumericElreTroField()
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
            // The default is applied only once getView has created the control; getView calls this
            // again right after building it.
            if (m_Layout ==null)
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
        /// Removes the control from its Parent, or from VisualParent when Parent is null. Non-Panel
        /// parents are left unchanged.
        /// </summary>
        public void detachFromVisualParent()
        {
            if (m_Layout ==null)
            {
                return;
            }

            object parent = m_Layout.Parent;
            if (parent ==null)
            {
                parent = VisualParent;
            }
            if (parent is Panel)
            {
                ((Panel)parent).Children.Remove(m_Layout);
            }
        }

        /// <summary>
        /// Passes the focus request to the control, and ignores it before getView has run.
        /// </summary>
        public override void Focus(FocusState State)
        {
            if(m_Layout ==null)
            {
                return;
            }

            m_Layout.Focus(State);
        }

        /// <summary>
        /// bFillColumn has no effect here. Repeated calls return the same control until exitForm
        /// clears it.
        /// </summary>
        public FrameworkElement getView(bool bFillColumn)
        {
            if (m_Layout != null)
            {
                return m_Layout;
            }

            m_Layout = new UserControls.NumericTextControl();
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

        public void restoreState(Bundle savedInstanceState)
        {
        }

        public void saveState(Bundle outState)
        {
        }

        public override void setValue(String sValue, bool bValueFromUI)
        {
            // The maximum length, precision and negative-number settings passed to the constructor
            // are not applied in this method. The text is written only for values set from code,
            // while the required marker follows any non-empty value.
            if (m_Layout != null)
            {
                if (!bValueFromUI)
                {
                    m_Layout.Text = sValue;
                }
                m_Layout.RequiredDone = !String.IsNullOrEmpty(sValue);
            }
        }

        public override String getValueDisplay()
        {
            // Returns the control's text as typed; with no control the result is "".
            if (m_Layout == null)
            {
                return "";
            }
            return m_Layout.Text;
        }
    }
}
