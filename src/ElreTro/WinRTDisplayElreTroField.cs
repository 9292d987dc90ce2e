using System;
using System.Collections.Generic;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml;
using Windows.UI;
 
namespace ElreTro
{
    //--------------------------------------------------------------
    // Class WinRTDisplayElreTroField
    //

    public class WinRTDisplayElreTroField : DisplayElreTroField, WinRTElreTroField
    {
        /// <summary>
        /// At most one of these two controls is built per view: the button in query mode, otherwise
        /// the display control.
        /// </summary>
        protected UserControls.DisplayControl m_DisplayLayout;
        protected UserControls.ButtonControl m_Layout;

        protected bool m_isStacked;

        //
        // Xml Display variables
        //
        private Dictionary<string, string> m_xmlIndexMap = new Dictionary<string, string>();

        //==========================================================
        // Constructor
        //
        // Straightforward 
        //
        public WinRTDisplayElreTroField(long iTemplateId,
                                     long iId,
                                     string sPrompt,
                                     string sDefaultValue)
            : base(iTemplateId, iId, sPrompt, sDefaultValue)
        {
        
        }

        //==========================================================
        // Destructor
        //
        // Straightforward 
        //
        ~WinRTDisplayElreTroField()
        {
            //
            // Guard against cleanup after detach 
            //
            if (m_Layout != null)
            {
                m_Layout.FieldChanged -= FieldChanged;
            }
        }
 
        //------------------------------------------------------------------
        // UseTSDefault
        //
        public override void UseTSDefault(bool bUse)
        {
        }

        /// <summary>
        /// Opens the application's query box with this field's prompt and the field itself.
        /// </summary>
        protected void QueryServer(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            ((App)Windows.UI.Xaml.Application.Current).ShowServerQueryBox(this.getPrompt(), this);
        }

        //==========================================================
        // Operations
        //

        //-------------------------------------------------------------
        // reset
        //
        // Clears out the field when moving forward.
        //
        public override void reset()
        {
            base.reset();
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

        //-------------------------------------------------------------
        // setValueToDefault
        //
        // Set the value of the control to its original default
        //
        public override void setValueToDefault()
        {
            // Skipped until one of the two controls exists.
            if ((m_DisplayLayout == null) && (m_Layout == null))
            {
                return;
            }
            base.setValueToDefault();
        }

        //--------------------------------------------------------------
        // Detach model to view from visual parent if any
        //
        // This is needed because wp does not allow us to reparent 
        // without first detaching from the parent we want to set.
        //
        public void detachFromVisualParent()
        {
            if ((m_DisplayLayout == null) && (m_Layout == null))
            {
                return;
            }
            // The display control is preferred. getView never builds both at once, so the button
            // is used only in query mode.
            Windows.UI.Xaml.FrameworkElement parent = null;
            if (m_DisplayLayout != null)
            {
                parent = m_DisplayLayout;
            }
            else if (m_Layout != null)
            {
                parent = m_Layout;
            }
            object VisualParent = parent.Parent;
            if (VisualParent == null)
            {
                VisualParent = this.VisualParent;
            }

            if (VisualParent is Windows.UI.Xaml.Controls.Panel)
            {
                ((Windows.UI.Xaml.Controls.Panel)VisualParent).Children.Remove(parent);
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
            if (m_DisplayLayout != null)
            {
                return m_DisplayLayout;
            }

            if (m_Layout != null)
            {
                return m_Layout;
            }


            // Query mode is checked before the display type, so a query field always gets a
            // button.
            if (m_isQueryMode)
            {
              
              m_Layout = new UserControls.ButtonControl();
              
              m_Layout.Prompt = m_sPrompt;
              m_Layout.Required = isRequired();
              m_Layout.Text = m_sQueryCommand;
              
              // The query handler is subscribed once, because the early returns above reuse the
              // built button.
              m_Layout.OnClick += QueryServer;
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


            // The "xml" display type gets no control: null is returned and neither layout is
            // stored, so every later call repeats this check.
            if (m_sDisplayType != null && m_sDisplayType.Equals("xml"))
            {
                return null;
            }
            else
            {
                m_DisplayLayout = new UserControls.DisplayControl();
            }

            m_DisplayLayout.Prompt = m_sPrompt;
            m_DisplayLayout.Required = isRequired();
            //
            // Establish the default value in case not launched
            //
            setValueToDefault();
            return m_DisplayLayout;
        }

        public override void postInitialize()
        {
            base.postInitialize();
        }

        //--------------------------------------------------------------
        // Addes popup option for showing xml documents based on indexList passed in
        //
        public override void addKeyedValue(String sKey, String sValue)
        {
            base.addKeyedValue(sKey, sValue);
            // Every keyed value is also recorded in the xml index. A repeated key overwrites the
            // earlier value.
            addXmlView(sKey, sValue);
        }

        private void addXmlView(String sKey, String sValue)
        {
            m_xmlIndexMap[sKey] = sValue;
        }

        //------------------------------------------------------------------
        // displayView
        //
        private Boolean displayView(String sKey)
        {
            // The indexer throws KeyNotFoundException for a key that was never added. False is
            // returned only for a key stored with a null value.
            String value = m_xmlIndexMap[sKey];
            if (value == null)
            {
                return false;
            }

            return true;
        }

        public void StatusUpdate(String Message)
        {

        }
        //==========================================================
        // interface implementation
        //
        // This form currently has no state that needs preserving.
        //
        public void restoreState(Bundle savedInstanceState)
        {
            // empty
        }

        public void saveState(Bundle outState)
        {
            // empty
        }


        //==========================================================
        // ElreTroField methods
        //
        public override void exitForm()
        {
            base.exitForm();
            m_DisplayLayout = null;
            m_Layout = null;
        }

        //--------------------------------------------------------------
        // event --> enter the form in general
        //
        public override void launchForm()
        {
            base.launchForm();

            // Re-applies the default on launch. It does nothing until a control exists.
            setValueToDefault();
        }

        //-------------------------------------------------------------
        //
        // Set the value of the control
        //
        public override void setValue(string sValue, bool bValueFromUI)
        {
            //
            // Establish the control state
            //
            if (m_DisplayLayout != null)
            {
                // Only the display control is updated. In query mode the button text is left as
                // the query command.
                m_DisplayLayout.RequiredDone = !string.IsNullOrEmpty(sValue);
                //
                // DO NOT DO THIS WITH ANY CONTROL
                // In the case of the picker, that causes a loop where 
                // setting text on the control calls back into the picker
                // recursively until the the stack is hosed.
                //
                if (bValueFromUI)
                {
                    return;
                }
                //
                // Setting the value from the application
                //
                m_DisplayLayout.Text = sValue;
                // A value set by the application always makes the display control visible.
                m_DisplayLayout.Visibility = Visibility.Visible;
            }

        }
    }
}
