using System.Collections.Generic;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml;

 
namespace ElreTro
{
    public class WinRTCheckboxElreTroField : CheckboxElreTroField, WinRTElreTroField
    {
        protected UserControls.CheckboxControl m_Layout;
  

        //==========================================================
        // Construction draws the label and controls
        //
        public WinRTCheckboxElreTroField(long iTemplateId,
            long iId,
            string sPrompt,
            bool isRequired,
            bool bGreenRed,
            string sDefaultValue)
            : base(iTemplateId, iId, sPrompt, isRequired, bGreenRed, sDefaultValue)
        {
            
        }

        //--------------------------------------------------------------
        // Destructor is needed to release our event handlers
        //
        ~WinRTCheckboxElreTroField()
        {
            //
            // Guard against cleanup after detach 
            //
            if (m_Layout != null)
            {
                m_Layout.FieldChanged -= FieldChanged;
            }
        }

        /// <summary>
        /// Not subscribed anywhere in this class. Check changes arrive through the control's
        /// FieldChanged event.
        /// </summary>
        private void CheckChanged(object sender, RoutedEventArgs e)
        {
        }

        //==========================================================
        // Operations
        //

        //--------------------------------------------------------------
        // getDataTemplate()
        //
        // Return the DataTemplate of the layout of this field.
        //
        static Windows.UI.Xaml.DataTemplate TheDataTemplate;
        /// <summary>
        /// The template is cached in a static field shared by all checkbox fields. A failed lookup
        /// stores null, so the lookup is tried again on the next call.
        /// </summary>
        public override Windows.UI.Xaml.DataTemplate getDataTemplate()
        {
            if (TheDataTemplate == null)
            {
                try
                {
                    // A missing key or a resource of another type falls into the catch and yields
                    // null.
                    TheDataTemplate = (Windows.UI.Xaml.DataTemplate)
                        Windows.UI.Xaml.Application.Current.Resources["YesNoCheckFieldTemplate"];
                }
                catch
                {
                    TheDataTemplate = null;
                }
            }
            return TheDataTemplate;
        }

        //-------------------------------------------------------------
        // setValueToDefault
        //
        // Set the value of the control to its original default
        //
        public override void setValueToDefault()
        {
            base.setValueToDefault();
        }

        //-------------------------------------------------------------
        // reset
        //
        // Clears out the field when moving forward.
        //
        public override void reset()
        {
            base.reset();
            // The base state is cleared first. Then the control leaves its panel so it can be
            // re-parented later.
            detachFromVisualParent();
        }

        //-------------------------------------------------------------
        // Clear
        //
        // Clears out the field when moving forward.
        //
        public override void Clear()
        {
            base.Clear();
            detachFromVisualParent();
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

            // Built only once per field until exitForm drops it. The handler is subscribed here
            // and removed only by the finalizer.
            m_Layout = new UserControls.CheckboxControl();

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
 

        //--------------------------------------------------------------
        //
        // Set the value of the control
        //
        public override void setValue(string sValue, bool bValueFromUI)
        {
            // A null value means unchecked. Any other string goes through the BoolString
            // conversion.
            bool bChecked = sValue != null && (bool)(BoolString)sValue;
            // The raw string is cached so that getValueDisplay can answer before any control
            // exists.
            m_CachedValue = sValue;

            if (m_Layout != null)
            {
                if (!bValueFromUI)
                {
                    // Unsubscribing around the IsChecked write keeps a programmatic value from
                    // raising FieldChanged as if the user had clicked.
                    m_Layout.FieldChanged -= FieldChanged;
                    m_Layout.IsChecked = bChecked;
                    m_Layout.FieldChanged += FieldChanged;
                    m_Layout.RequiredDone = !string.IsNullOrEmpty(sValue);
                }
                // A checkbox always holds a value, so once a control exists the required marker
                // always ends up satisfied, whatever was set above.
                m_Layout.RequiredDone = true; // because checkbox
            }
        }

        //--------------------------------------------------------------
        // You need to override this to transform the default value
        // when it is value needed for submittal.
        //
        // This generic one just defers to they value.
        //
        public override string getValueDisplay()
        {
            // With no control the cached string decides. For example, a cached null shows "No".
            if (m_Layout == null)
            {
                //
                // Autolaunch may have gotten value from value store
                // already so we just check it instead
                //
                bool bChecked = (m_CachedValue != null) && 
                                (bool)(BoolString)(string)m_CachedValue;
                return (bChecked) ? "Yes" : "No";
            }
            bool IsChecked = false;
            IsChecked = m_Layout.IsChecked;
            // With a control, the checkbox state wins. The cache is overwritten with "Yes" or "No"
            // display text, replacing the string passed to setValue.
            m_CachedValue = IsChecked ? "Yes" : "No";
 
            return (string)m_CachedValue;
        }

    }
}
