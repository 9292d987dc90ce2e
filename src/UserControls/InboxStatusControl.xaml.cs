using Windows.ApplicationModel.Core;
using Windows.UI;
using Windows.UI.Text;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using ElreTro;

namespace UserControls
{
    public partial class InboxStatusControl : UserControl
    {
        public InboxStatusControl()
        {
            this.InitializeComponent();
            LocalInboxService.Instance.InboxStatusChanged += InboxStatusChanged;
            LocalInboxService.Instance.RefreshStatusChanged += InboxStatusChanged;
            LocalInboxService.Instance.RefreshDone += InboxStatusChanged;
        }

        public void InboxStatusChanged(string Message)
        {
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, new Windows.UI.Core.DispatchedHandler(() =>
            {
                // Skips the update entirely when the service does not exist yet, leaving the
                // previous text in place.
                if (LocalInboxService.Instance != null)
                {
                    RefreshProgressText.Text = LocalInboxService.Instance.getMajorStatus();
                    string Detail = LocalInboxService.Instance.getMinorStatus();
                    RefreshDetailText.Text = Detail;
                    // The bar and ring are hidden by opacity rather than visibility, so switching
                    // between ring and bar is left to UseProgressRing and UseProgressBar.
                    bool Visible = LocalInboxService.Instance.IsRefreshActive || LocalInboxService.Instance.IsDownloadActive;
                    // Uses the Opacity property's stored value, which is fully opaque until
                    // Opacity is set.
                    RefreshProgressBar.Opacity = Visible ? _opacity : 0;
                    RefreshProgressRing.Opacity = Visible ? _opacity : 0;
                }
            }));
        }

        public bool UseProgressRing
        {
            get
            {
                return RefreshProgressRing.Visibility == Windows.UI.Xaml.Visibility.Visible;
            }
            set
            {
                // true switches to the ring, false to the bar.
                RefreshProgressBar.Visibility = value ? Windows.UI.Xaml.Visibility.Collapsed : Windows.UI.Xaml.Visibility.Visible;
                RefreshProgressRing.Visibility = value ? Windows.UI.Xaml.Visibility.Visible : Windows.UI.Xaml.Visibility.Collapsed;
            }
        }
        public bool UseProgressBar
        {
            get
            {
                return !UseProgressRing;
            }
            set
            {
                // true switches to the bar, false to the ring.
                UseProgressRing = !value;
            }

        }
        // This is kind of an app dependent layout, and it's hard to do databinding, so
        // I am just going to go ahead and use direct properties: Z-axis order doesn't even
        // matter since we are only faking the bottom to appear over the top.
        private SolidColorBrush _foreground;
        public SolidColorBrush Foreground
        {
            get
            {
                return _foreground;
            }
            set
            {
                _foreground = value;
                RefreshProgressText.Foreground = value;
                RefreshProgressBar.Foreground = value;
                RefreshDetailText.Foreground = value;
                // Throws if a null brush is assigned. A non-white brush does not restore the
                // normal weight after white set Light.
                if (value.Color == Colors.White)
                {
                    // very weak text tends to look bad, so color includes use "light"
                    // when using white.
                    RefreshProgressText.FontWeight = FontWeights.Light;
                    RefreshDetailText.FontWeight = FontWeights.Light;
                }
            }
        }
        private double _fontsize;
        public double FontSize
        {
            get
            {
                return _fontsize;
            }
            set
            {
                _fontsize = value;
                RefreshProgressText.FontSize = value;
                RefreshDetailText.FontSize = value;
            }
        }
        private double _opacity = 1.0;
        public double Opacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                _opacity = value;
                RefreshProgressText.Opacity = value;
                // Only updates the bar while it is showing, so setting Opacity never reveals a
                // hidden bar; the ring is left alone here.
                if (RefreshProgressBar.Opacity > 0)
                {
                    // when you set the opacity on a standard ProgressBar, though, it becomes visible!
                    RefreshProgressBar.Opacity = value;
                }
                RefreshDetailText.Opacity = value;
            }
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // this seems to work fine; I don't have to do a forced update to the status
            InboxStatusChanged(null);
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Subscriptions are not made in this control, so this only detaches handlers added
            // elsewhere; it throws if the service instance is null at unload.
            LocalInboxService.Instance.InboxStatusChanged -= InboxStatusChanged;
            LocalInboxService.Instance.RefreshStatusChanged -= InboxStatusChanged;
            LocalInboxService.Instance.RefreshDone -= InboxStatusChanged;
        }
    }
}
