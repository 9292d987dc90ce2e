/*
 * Hosts a titled list inside a popup. The parameterised constructor sets the title without its
 * trailing colon and passes the field details to the inner list control. Tapping the grid or the
 * accept button closes the popup when this control's parent is one.
 */
using Windows.UI.Xaml.Controls;

// The User Control item template is documented at http://go.microsoft.com/fwlink/?LinkId=234236


namespace UserControls
{
	public sealed partial class ChoicesPopupWrapper : UserControl
	{
		public ChoicesPopupWrapper()
		{
			this.InitializeComponent();
		}


		public ChoicesPopupWrapper(string Title, ElreTro.ElreTroField ListField, UserControls.SingleListControl ListControl):this()
		{
			TheTitle.Text = ElreTro.StringUtils.removeTrailingColon(Title);

			// The as cast passes null whenever Parent is not a Popup at this point.
			TheListControl.SetFieldInformation(Title, ListField, this.Parent as Windows.UI.Xaml.Controls.Primitives.Popup, ListControl);
		}

		private void Grid_Tapped(object sender, Windows.UI.Xaml.Input.TappedRoutedEventArgs e)
		{
			// Marking the tap handled stops it from bubbling to the elements underneath.
			e.Handled = true;

			if (this.Parent is Windows.UI.Xaml.Controls.Primitives.Popup)
				((Windows.UI.Xaml.Controls.Primitives.Popup)(this.Parent)).IsOpen = false;

		}

		private void AcceptButton_Click(object sender, Windows.UI.Xaml.RoutedEventArgs e)
		{
			if (this.Parent is Windows.UI.Xaml.Controls.Primitives.Popup)
				((Windows.UI.Xaml.Controls.Primitives.Popup)(this.Parent)).IsOpen = false;
		}
	}
}
