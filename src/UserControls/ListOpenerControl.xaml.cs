/*
 * Presents a labelled input row made of a prompt that hides itself when empty, a required marker
 * that can be shown and dimmed, and the text of an inner control, all exposed as plain properties.
 * Taps on the inner control are relayed through a public delegate to whatever handler the host has
 * assigned.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.UI.Popups;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Markup;

namespace UserControls
{
    public partial class ListOpenerControl : UserControl, IComponentConnector
    {
        /// <summary>
        /// This is a plain delegate field rather than an event, so a host sets it by assignment.
        /// While it is null, taps are ignored.
        /// </summary>
        public RoutedEventHandler Tapped;

        public ListOpenerControl()
        {
            this.InitializeComponent();
        }

        public string Prompt
        {
            get { return PromptControl.Text; }
            set {
                PromptControl.Text = value;
                // Collapsing the label for null or empty text removes it from layout instead of
                // leaving a blank line.
                PromptControl.Visibility = string.IsNullOrEmpty(value) ? Windows.UI.Xaml.Visibility.Collapsed : Windows.UI.Xaml.Visibility.Visible;
            }
        }
        public bool Required
        {
            get { return false; }
            set
            {
                RequiredMarker.Visibility = value ? Windows.UI.Xaml.Visibility.Visible : Windows.UI.Xaml.Visibility.Collapsed;
            }
        }
        public bool RequiredDone
        {
            get { return false; }
            set
            {
                // Dims the marker to half opacity once the requirement is met, but keeps it
                // visible.
                RequiredMarker.Opacity = value ? 0.5 : 1.0;
            }
        }
        private void TheComboBox_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (this.Tapped != null)
            {
                this.Tapped(sender,e);
            }
        }
        public string Text
        {
            get { return this.OpenerControl.Text; }
            set
            {
                this.OpenerControl.Text = value;
            }
        }
    }
}
