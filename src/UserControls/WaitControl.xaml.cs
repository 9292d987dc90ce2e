/*
 * Wraps a wait screen whose message text is set through one property that also hides the text
 * block whenever the message is null or empty.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

// The User Control item template is documented at http://go.microsoft.com/fwlink/?LinkId=234236

namespace UserControls
{
    public partial class WaitControl : UserControl
    {
        public WaitControl()
        {
            this.InitializeComponent();
        }
        public string Text  {
            set {
                WaitScreenText.Text = value;
                // Collapsing rather than hiding removes the empty text block from layout; any
                // non-empty value makes it visible again.
                WaitScreenText.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
            get {
                // No field backs this property, so the getter reads whatever the text block
                // currently holds.
                return WaitScreenText.Text;
            }
        }
    }
}
