using System.Collections.Generic;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml;
using Windows.Foundation;

 
namespace ElreTro
{
    //--------------------------------------------------------------
    // Class WinRTBarCodeElreTroField
    //

    public class WinRTBarCodeElreTroField : BarCodeElreTroField, WinRTElreTroField
    {
        /// <summary>
        /// Created lazily by getView and dropped by exitForm. Every member that touches the view
        /// checks it for null first.
        /// </summary>
        protected UserControls.BarCodeControl m_Layout;

        protected Grid GridControl;
        protected TextBox TextControl;
        protected Button ScanButton;
        protected Button ClearButton;

        //==========================================================
        // Constructor
        //

        public WinRTBarCodeElreTroField(long iTemplateId,
                                        long iId,
                                        string sPrompt,
                                        bool isRequired,
                                        bool isMultiCode)
            : base(iTemplateId, iId, sPrompt, isRequired, isMultiCode)
        {
           
        }

        //--------------------------------------------------------------
        // Destructor is needed to release our event handlers
        //
        ~WinRTBarCodeElreTroField()
        {
            //
            // Guard against cleanup after detach 
            //
            if (m_Layout != null)
            {
                m_Layout.FieldChanged -= FieldChanged;
            }
        }

        public override void postInitialize()
        {
            base.postInitialize();
        }

        //-------------------------------------------------------------
        // reset
        //
        // Clears out the field when moving forward.
        //
        public override void reset()
        {
            base.reset();
            // The base state is cleared first. Then the control is pulled out of its panel so that
            // a later getView result can be placed under another parent.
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

        public void BarCodeCaptureCompleted(ElreTro.Activity activity)
        {
            // Only an exact BarCodeActivity is accepted. A subclass fails this GetType comparison
            // and is ignored.
            if (activity.GetType() != typeof(BarCodeActivity))
            {
                return;
            }

            BarCodeActivity barcodeActivity = (BarCodeActivity)activity;
            // A null or empty scan result leaves both the stored value and the text box untouched.
            if (string.IsNullOrEmpty(barcodeActivity.Data))
            {
                return;
            }
            // The stored value is updated first, then the text box is written to show the same
            // code.
            receiveBarCode(barcodeActivity.Data);
            reportSuccessfulRead(barcodeActivity.Data);
        }

        /// <summary>
        /// An async void handler: no caller can observe an exception from ScanAsync. The await
        /// resumes on the UI context, so the capture handling runs where the controls can be
        /// touched.
        /// </summary>
        async void BarCodeButtonClick(object sender, RoutedEventArgs e)
        {
            BarCodeActivity barCodeActivity = new BarCodeActivity(this.getFieldKey());
            barCodeActivity.Data = await UserControls.BarCodeControl.ScanAsync();
            BarCodeCaptureCompleted(barCodeActivity);
        }

        void BarCodeClearButtonClick(object sender, RoutedEventArgs e)
        {
            // The empty value is pushed as not coming from the UI, the text box is emptied, and
            // only then is FieldChanged raised, so listeners see the cleared value.
            setValue("", false);
            reportSuccessfulRead("");
            FieldChanged();

        }
        
        //--------------------------------------------------------------
        // Set the value of the control
        //
        public override void setValue(string sValue, bool bValueFromUI)
        {
            // The base stores the value first. The required marker then follows emptiness: ""
            // clears it and "123" sets it.
            base.setValue(sValue, bValueFromUI);
 
            if (m_Layout != null)
            {
                m_Layout.RequiredDone = !string.IsNullOrEmpty(sValue);
            }
            if (m_Layout == null)
            {
                return;
            }
            if (!bValueFromUI)
            {
                m_Layout.RequiredDone = !string.IsNullOrEmpty(sValue);
            }
        }
 
  
        //-------------------------------------------------------------
        // setValueToDefault
        //
        // Set the value of the control to its original default
        //
        public override void setValueToDefault()
        {
            // With no control there is nothing to show the default in. getView calls this again
            // once the control exists.
            if (m_Layout == null)
            {
                return;
            }
            base.setValueToDefault();
        }

        private void TextControl_LostFocus(object sender, RoutedEventArgs e)
        {
            FieldChanged();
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
            // The control's own Parent is tried first, and this.VisualParent is the fallback. Only
            // a Panel parent is handled; under any other container the control stays where it is.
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
                // Returning the cached control keeps one control per field. Because of this early
                // exit, the handlers below are subscribed only once.
                return m_Layout;
            }

            m_Layout = new UserControls.BarCodeControl();
            if (m_Layout == null)
            {
                return null;
            }

            m_Layout.Prompt = m_sPrompt;
            m_Layout.Required = isRequired();
            // The read code is shown here.
            TextControl = m_Layout.CodeText;

            // 
            // Register the delegate causing field changes
            //
            m_Layout.FieldChanged += FieldChanged;
            m_Layout.ScanClick += BarCodeButtonClick;
            m_Layout.ClearClick += BarCodeClearButtonClick;
            //
            // Establish the default value in case not launched
            //
            setValueToDefault();
            // This runs after m_Layout is assigned, because setValueToDefault returns early while
            // the layout is null.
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
            // The next getView builds a fresh control and subscribes to it again.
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

        public override void reportSuccessfulRead(string sBarCode)
        {
            // TextControl is assigned only in getView. A read reported before the view exists is
            // therefore not displayed.
            if (TextControl != null)
            {
                TextControl.Text = sBarCode;
            }

        }
    }
}
