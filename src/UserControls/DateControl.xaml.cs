/*
 * Shows a text box with an optional prompt label and calls the FieldChanged callback whenever the
 * text box loses focus.
 */
using System;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

namespace UserControls
{
    public sealed partial class DateControl : UserControl
    {
        public Action FieldChanged = null;

        public DateControl()
        {
            this.InitializeComponent();
        }

        public string Prompt
        {
            get { return PromptControl.Text; }
            set {
                PromptControl.Text = value;
                // An empty or null prompt collapses the label so it takes no layout space.
                PromptControl.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public string Text
        {
            get { return TheTextBox.Text; }
            set { TheTextBox.Text = value; }
        }

        private void TheTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Fires on every focus loss, even if the text did not change.
            if(FieldChanged != null ) FieldChanged();
        }
    }
}
