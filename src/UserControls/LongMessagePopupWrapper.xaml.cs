/*
 * Hosts a LongMessageControl under a title inside a Popup. The constructor strips the title's
 * trailing colon and starts the inner control's server fetch straight away. ShowProgress forwards
 * to the inner control, and a backdrop tap or the accept button closes the parent Popup when there
 * is one.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace UserControls
{
    public sealed partial class LongMessagePopupWrapper : UserControl
    {
        public LongMessagePopupWrapper()
        {
            this.InitializeComponent();
        }

        public void ShowProgress(bool bShow, string Text)
        {
            // Forwarded unchanged, so a null Text clears the inner label.
            TheListControl.ShowProgress(bShow, Text);
        }

        public LongMessagePopupWrapper(string Title, ElreTro.ElreTroField ListField)
        {
            this.InitializeComponent();

            TheTitle.Text = ElreTro.StringUtils.removeTrailingColon(Title);
            // Starts the network request during construction, so the field must already meet the
            // inner control's DisplayElreTroField requirement when the wrapper is created.
            TheListControl.SetServerQueryFieldInformation(Title, ListField, Parent as Popup);
        }

        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            e.Handled = true;

            if (Parent is Popup)
                (Parent as Popup).IsOpen = false;
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            if (Parent is Popup)
                (Parent as Popup).IsOpen = false;
        }
    }
}
