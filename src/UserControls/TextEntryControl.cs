using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace UserControls
{
    /// <summary>
    /// A one-line text entry with its prompt and required marker; the derived controls
    /// differ only in their XAML.
    /// </summary>
    public class TextEntryControl : UserControl
    {
        public System.Func<bool> FieldChanged;

        // The parts that each derived control's XAML names.
        private TextBlock PromptControl { get { return (TextBlock)FindName("PromptControl"); } }
        private TextBox TheTextBox { get { return (TextBox)FindName("TheTextBox"); } }
        private Image RequiredMarker { get { return (Image)FindName("RequiredMarker"); } }
        
        public string Prompt
        {
            get { return this.PromptControl.Text; }
            set
            {
                this.PromptControl.Text = value;
                // A null or empty prompt collapses the label so it takes no layout space.
                this.PromptControl.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public void Focus(FocusState State)
        {
            this.TheTextBox.Focus(State);
            // Selecting the whole text after focusing means the first keystroke replaces the
            // existing value.
            this.TheTextBox.SelectionStart = 0;
            this.TheTextBox.SelectionLength = this.TheTextBox.Text.Length;
        }
        /// <summary>
        /// Specify whether the field is required -- this determines the visibility of the marker
        /// </summary>
        public bool Required
        {
            get
            {
                return false;
            }
            set
            {
                this.RequiredMarker.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Specify whether the field has the required information -- this determines the opacity of the required marker
        /// </summary>
        public bool RequiredDone
        {
            get
            {
                return false;
            }
            set
            {
                // A filled field dims the marker to half opacity.
                this.RequiredMarker.Opacity = value ? 0.5 : 1.0;
            }
        }
        /// <summary>
        /// Contains the raw data as entered by the user -- this must be normalized
        /// </summary>
        public string Text
        {
            get
            {
                return this.TheTextBox.Text;
            }
            set
            {
                this.TheTextBox.Text = value;
            }
        }

        protected void TheTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (FieldChanged != null)
            {
                // The host's return value says whether the field now holds the required
                // information, and it sets the marker's opacity. With no delegate assigned, the
                // marker stays as it was.
                bool IsDone = FieldChanged();
                RequiredDone = IsDone;
            }
        }

    }
}
