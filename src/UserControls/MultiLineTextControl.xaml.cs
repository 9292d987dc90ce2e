/*
 * Provides a prompted multi-line text input with a required marker. Required shows or hides the
 * marker, and RequiredDone dims it. When the text box loses focus, the optional FieldChanged
 * callback decides whether the marker is dimmed.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;


namespace UserControls
{
    public sealed partial class MultiLineTextControl : UserControl
    {
        public MultiLineTextControl()
        {
            this.InitializeComponent();
        }

        public string Prompt
        {
            get { return PromptControl.Text; }
            set 
            {
                PromptControl.Text = value;
                // A null or empty prompt collapses the label so it takes no layout space.
                PromptControl.Visibility = (string.IsNullOrEmpty(value)) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool Required
        {
            get { return false; }
            set { RequiredMarker.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool RequiredDone
        {
            get { return false; }
            // A value of true dims the marker to half opacity; false restores it to full opacity.
            set { RequiredMarker.Opacity = value ? 0.5 : 1.0; }
        }

        public String Text
        {
            get { return TheTextBox.Text; }
            set { TheTextBox.Text = value; }
        }

        public Func<bool> FieldChanged = null; //true if the value of this is acceptable (to leave the required marker in a fixed state)

        private void TheTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // With no callback assigned, losing focus leaves the marker as it was.
            if (FieldChanged != null)
            {
                bool bValid = FieldChanged();
                // Re-evaluated on every focus loss, so a value that turns unacceptable brings the
                // marker back to full opacity.
                RequiredDone = bValid;
            }
        }
    }
}
