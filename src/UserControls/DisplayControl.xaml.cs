/*
 * Shows a display field's prompt, its read-only text and a required marker, each property writing
 * straight to a named XAML element. An empty prompt collapses its text block. Required shows or
 * collapses the marker, and RequiredDone dims it to half opacity rather than hiding it.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace UserControls
{
    /// <summary>
    /// Shows a display field's prompt and its read-only text.
    /// </summary>
    public sealed partial class DisplayControl : UserControl
    {
        public DisplayControl()
        {
            this.InitializeComponent();
        }

        public string Prompt
        {
            get { return this.PromptControl.Text; }
            set
            {
                this.PromptControl.Text = value;
                this.PromptControl.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool Required
        {
            get { return false; }
            set { this.RequiredMarker.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool RequiredDone
        {
            get { return false; }
            set { this.RequiredMarker.Opacity = value ? 0.5 : 1.0; }
        }

        public string Text
        {
            get { return this.TextControl.Text; }
            set { this.TextControl.Text = value; }
        }
    }
}
