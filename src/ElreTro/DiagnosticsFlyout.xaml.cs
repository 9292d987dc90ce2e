using Windows.UI.ApplicationSettings;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.Foundation;
using Windows.UI.Popups;
using ElreTro.Common;
using Windows.UI.Xaml.Navigation;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel.Core;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.ViewManagement;

namespace ElreTro
{
    public sealed partial class DiagnosticsFlyout : LayoutAwarePage, IFlyoutPane
    {
        bool bCameFromSettings = false;

        private const int ContentAnimationOffset = 100;
        private const int HeadingContentAnimationOffset = 50;
        
        public DiagnosticsFlyout()
        {
            InitializeComponent();

            // Set up initial position for animations
            this.FlyoutContent.Transitions = new TransitionCollection();
            TransitionCollection collection = this.FlyoutContent.Transitions;
            EntranceThemeTransition theme = new EntranceThemeTransition();

            // The entrance animation slides in from the side the Settings pane uses. Example: a
            // right edge starts 50 px right of the final spot, a left edge 50 px left.
            if (SettingsPane.Edge == SettingsEdgeLocation.Right)
            {
                theme.FromHorizontalOffset = HeadingContentAnimationOffset;
            }
            else
            { // Left edge
                theme.FromHorizontalOffset = -HeadingContentAnimationOffset;
            }
            collection.Add(theme);

            // The diagnostic text is filled in later on the dispatcher, so the constructor returns
            // before the text is gathered.
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                DiagnosticContainer.Text = Diagnostics.GetDiagnosticText();
            });
        }

        /// <summary>
        /// Called whenever a request is made back into the flyout.
        /// </summary>
        /// <param name="bFromSettings">Set to true if the flyout should return back to settings when dismissed.</param>
        public void CameFromSettings(bool bFromSettings)
        {
            // Decides whether dismissing the flyout reopens the Settings pane (see
            // MySettingsBackClicked).
            bCameFromSettings = bFromSettings;
        }

        private void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            // First close our flyout.
            Popup myPopup = this.Parent as Popup;
            // Closes the flyout only when it is hosted in a Popup.
            if (myPopup != null)
            { // We force a LoseFocusOnInputDevices by adding a dummy button and putting focus on it, this must be done when it's hidden, we just set Width/Height to 0
                // The zero-size button takes focus so focus leaves the flyout's controls before
                // the popup closes.
                Button dummyButton = new Button();
                dummyButton.Height = 0;
                dummyButton.Width = 0;
                LayoutRoot.Children.Add(dummyButton);
                dummyButton.Focus(FocusState.Programmatic); // Must be programmatic, can't use keyboard here.
                // Closing is queued so the focus change completes first.
                CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    myPopup.IsOpen = false;
                });
            }
            // Returns to Settings only when the flyout was opened from there and the view is not
            // snapped.
            if ((bCameFromSettings) &&
                (ApplicationView.Value != ApplicationViewState.Snapped))
            {
                SettingsPane.Show();
            }
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            App.application.AppendDebugStatus("User requested a diagnostic upload.", true, true);
            // Refreshes the display after the request is logged, so the new status entry can
            // appear in the text.
            DiagnosticContainer.Text = Diagnostics.GetDiagnosticText();
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            App.application.AppendDebugStatus("User copied the diagnostic data.", false, false);
            // Copies first, then refreshes, so the "copied" log entry shows in the displayed text.
            Diagnostics.CopyDiagnosticText();
            DiagnosticContainer.Text = Diagnostics.GetDiagnosticText();
        }

    }
}
