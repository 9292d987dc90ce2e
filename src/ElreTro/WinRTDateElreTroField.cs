using System;
using System.Collections.Generic;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml;

 
namespace ElreTro
{
    //--------------------------------------------------------------
    // Class WinRTDateElreTroField
    //
    // This is a WinRT specific form field for date input.
    //

    public class WinRTDateElreTroField : DateElreTroField, WinRTElreTroField
    {
        //==========================================================
        // Data
        //

        public UserControls.DateTimeControl m_Layout;

        public WinRTDateElreTroField(long iTemplateId,
                                        long iId,
                                        string sPrompt,
                                        bool isRequired)
            : base(iTemplateId, iId, sPrompt, isRequired)
        {
       

        
        }

        //--------------------------------------------------------------
        // Destructor is needed to release our event handlers
        //
        ~WinRTDateElreTroField()
        {
            //
            // Guard against cleanup after detach 
            //
            if (m_Layout != null)
            {
                m_Layout.FieldChanged -= FieldChanged;
            }
        }

        //-------------------------------------------------------------
        // setValueToDefault
        //
        // Set the value of the control to its original default
        //
        public override void setValueToDefault()
        {
            // Values cannot be shown before getView. getView calls this again right after building
            // the control.
            if (m_Layout == null)
            {
                return;
            }
            base.setValueToDefault();
        }

        private void OnCalendarClosed(object sender, EventArgs e)
        {
            this.FieldChanged();
        }

        //--------------------------------------------------------------
        // Detach model to view from visual parent if any
        //
        // This is needed because wp does not allow us to reparent 
        // without first detaching from the parent we want to set.
        //
        public void detachFromVisualParent()
        {
            if (m_Layout == null)
            {
                return;
            }
            Windows.UI.Xaml.FrameworkElement parent = m_Layout;
            object VisualParent = parent.Parent;
            if (VisualParent == null)
            {
                VisualParent = this.VisualParent;
            }

            if (VisualParent is Windows.UI.Xaml.Controls.Panel)
            {
                ((Windows.UI.Xaml.Controls.Panel)VisualParent).Children.Remove(m_Layout);
            }
        }

        //--------------------------------------------------------------
        // Get the display control for this field
        //
        public FrameworkElement getView(bool bFillColumn)
        {
            //
            // We do not attempt to detach from the parent
            // reason:  layout changes or cross-group embedding may
            // just need to reparent to a different view element instead
            //
            if (m_Layout != null)
            {
                return m_Layout;
            }

            // The date field passes false here; the date-time field passes true.
            m_Layout = new UserControls.DateTimeControl(false);

            m_Layout.Prompt = m_sPrompt;
            m_Layout.Required = isRequired();
            // 
            // Register the delegate causing field changes
            //
            m_Layout.FieldChanged += FieldChanged;
            //
            // Establish the default value in case not launched
            //
            setValueToDefault();
            return m_Layout;
        }

        //--------------------------------------------------------------
        // field state changes

        // event --> enter the field
        //
        public override void enterField()
        {
            base.enterField();
        }

        //--------------------------------------------------------------
        // event --> exit the field or exit the forms
        //
        public override void exitForm()
        {
            base.exitForm();
            m_Layout = null;
        }

        //--------------------------------------------------------------
        // event --> enter the form in general
        //
        public override void launchForm()
        {
        }

        //==========================================================
        // NOT REQUIRED FOR WINRT     volatile state interface 
        //
        public void restoreState(Bundle savedInstanceState)
        {
        }

        public void saveState(Bundle outState)
        {
        }

        /// <summary>
        /// The submitted value is the control's raw text. With no control an empty string is
        /// submitted, regardless of any value set earlier.
        /// </summary>
        public override string getSubmitValue()
        {
            if (m_Layout == null)
            {
                return "";
            }
            return m_Layout.Text;
        }

        public override string getValueDisplay()
        {
            if (m_Layout == null)
            {
                return "";
            }
            // A null parsed date displays as empty. Otherwise the current culture's short date
            // pattern ("d") is used, with no time part.
            DateTime? When = m_Layout.GetDateTime();

            if (!When.HasValue)
            {
                return "";
            }
            return When.Value.ToString("d");
        }

        public override void setValue(string sValue, bool bValueFromUI)
        {
            // A value set before getView is dropped. setValueToDefault fills the control once it
            // is built.
            if (m_Layout == null)
            {
                return;
            }
            // The required marker follows emptiness even for values that came from the UI.
            m_Layout.RequiredDone = !string.IsNullOrEmpty(sValue);

            // A UI value is already in the control. Writing Text back would only re-enter the
            // change handling.
            if (bValueFromUI)
            {
                return;
            }

            // Detaching the handler keeps a programmatic Text write from raising FieldChanged. It
            // is re-attached right after.
            m_Layout.FieldChanged -= FieldChanged;

            m_Layout.Text = sValue;

            m_Layout.FieldChanged += FieldChanged;

        }

        public override void reset()
        {
            base.reset();
            // The base state is cleared before the control leaves its panel.
            detachFromVisualParent();
        }

        public override void Clear()
        {
            base.Clear();
            detachFromVisualParent();
        }
    }
}
