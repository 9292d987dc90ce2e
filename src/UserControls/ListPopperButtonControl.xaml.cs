/*
 * Shows a text label and, when its grid is tapped, moves focus to that label and then passes the
 * tap on to whatever handler is stored in Tapped.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using ElreTro;
using Windows.System;
using Windows.UI.Input;

namespace UserControls
{
    public sealed partial class ListPopperButtonControl : UserControl
    {
        public ListPopperButtonControl()
        {
            InitializeComponent();
        }

        public string Text
        {
            get
            {
                return TheText.Text;
            }
            set
            {
                TheText.Text = value;
            }
        }
        public RoutedEventHandler OnClick;
        public RoutedEventHandler Tapped;

        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            TheText.Focus(FocusState.Pointer);
            // Tapped is a plain delegate field that stays null until a caller assigns it; while it
            // is null, the tap only moves focus.
            if (Tapped != null)
            {
                Tapped(sender, e);
            }
        }
    }
}
