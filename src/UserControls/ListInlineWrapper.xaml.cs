/*
 * Puts a SingleListControl inline in the page, with the same prompt and required-marker handling
 * as the other field controls. ListControl hands out the inner list named in the XAML, so the
 * owner fills and reads it directly. The wrapper adds no list logic of its own.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace UserControls
{
    /// <summary>
    /// A list field shown in the page itself rather than in a popup.
    /// </summary>
    public sealed partial class ListInlineWrapper : UserControl
    {
        public ListInlineWrapper()
        {
            this.InitializeComponent();
        }

        public SingleListControl ListControl
        {
            get { return TheListControl; }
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
    }
}
