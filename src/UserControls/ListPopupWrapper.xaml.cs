/*
 * Wraps a list-selection control in a titled panel meant to sit inside a Popup. The constructor
 * passes the field to the inner list and preselects the field's submitted value. A backdrop tap or
 * the accept button closes the parent Popup.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Popups;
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
    public sealed partial class ListPopupWrapper : UserControl
    {
        public ListPopupWrapper()
        {
            this.InitializeComponent();
        }

        public ListPopupWrapper(string Title, ElreTro.ElreTroField ListField, bool bMultipleSelection)
        {
            this.InitializeComponent();

            // Only the displayed heading loses its trailing colon; the inner list still receives
            // the raw title.
            TheTitle.Text = ElreTro.StringUtils.removeTrailingColon(Title);

            TheListControl.SetFieldInformation(Title, ListField, Parent as Popup, bMultipleSelection);
            // Runs after SetFieldInformation, so the field's current submitted value is marked in
            // a list already configured for this field.
            TheListControl.SelectItems(ListField.getSubmitValue());
        }

        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Marking the tap handled keeps it from reaching ancestor handlers; the popup closes
            // only when the parent really is a Popup, and otherwise the tap does nothing more.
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
