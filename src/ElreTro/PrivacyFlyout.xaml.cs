using System;

using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.ApplicationSettings;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Documents;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using ElreTro.Common;
using Windows.ApplicationModel.Core;
using Windows.Storage;
using Windows.System;

namespace ElreTro
{
    public partial class PrivacyFlyout : IFlyoutPane
    {
        // Content offsets specify how far the FlyoutContent1 element will animate.
        private const int ContentAnimationOffset = 100;
        private const int HeadingContentAnimationOffset = 50;
        private bool bCameFromSettings = false;
        private static readonly Uri PrivacyStatementUri = new Uri("https://www.privacy-statement.example/privacy.htm");
        
        /// <summary>
        /// Initializes a new instance of the PrivacyFlyout class.
        /// </summary>
        public PrivacyFlyout()
        {
            this.InitializeComponent();
            
            //Set animations
            // Set transitions for entry ThemeAnimation. We want to specify a custom
            // entrance animation for the FlyoutContent1 element, so we explicitly set
            // the transition for that element here.
            // The offsets used are small because the designer will use the built in entrance
            // offset for the parent element.
            FlyoutContent1.Transitions = new TransitionCollection();
            // The offset is mirrored by the edge the settings pane uses, so the content always
            // slides in from the side the flyout opens on.
            FlyoutContent1.Transitions.Add(new EntranceThemeTransition()
            {
                FromHorizontalOffset = ((SettingsPane.Edge == SettingsEdgeLocation.Right) ? HeadingContentAnimationOffset : -HeadingContentAnimationOffset)
            });

            // Wired in the constructor so links are handled from the first page the web view
            // loads.
            webView.ScriptNotify += webview_ScriptNotify;
            webView.Navigate(PrivacyStatementUri);
        }

        /// <summary>
        /// Invoked when an unhandled NotifyEventArgs event happens in the webview
        /// </summary>
        /// <param name="sender">Sender of the event, the webview control</param>
        /// <param name="e">Event Data, links are sent to Launcher for viewing in default browser</param>
        protected async void webview_ScriptNotify(object sender, NotifyEventArgs e)
        {
            Uri target;
            // Text the page passes to window.external.notify that is not an absolute URI is
            // ignored, so the web view never hands a relative path or bare word to the launcher.
            if (!Uri.TryCreate(e.Value, UriKind.Absolute, out target))
            {
                return;
            }

            // Only http and https links reach the default browser; any other scheme is dropped
            // without launching.
            if (!string.Equals(target.Scheme, "http", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(target.Scheme, "https", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The launch result is not checked, so a link the system refuses to open fails with no
            // message.
            await Windows.System.Launcher.LaunchUriAsync(target);
        }

        /// <summary>
        /// MySettingsBackClicked is the event handler for the user requesting to go back a menu level (from theflyout to settings event)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            //Set Focus to another control so that keyboard input does not trigger Settings pane to reappear
            Popup popupparent = this.Parent as Popup;
            // The back button only closes the flyout when it is hosted in a Popup; in any other
            // host it just reopens the settings pane below.
            if (popupparent != null)
            {
                // Simulate loss of focus
                Button setFocusButton = new Button();
                // A zero-size button takes focus so the page keeps no focused control, and
                // keyboard input no longer reaches the closing flyout.
                setFocusButton.Height = 0;
                setFocusButton.Width = 0;
                LayoutRoot.Children.Add(setFocusButton);
                setFocusButton.Focus(Windows.UI.Xaml.FocusState.Programmatic);

                // Close the flyout
                CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, new DispatchedHandler(() =>
                {
                    popupparent.IsOpen = false;
                }));
            }
            // The settings pane is shown even when there was no parent popup, so the user always
            // ends up back on the settings list.
            SettingsPane.Show();
        }

        /// <summary>
        /// Click event for one of the buttons
        /// </summary>
        /// <param name="sender">Button sender</param>
        /// <param name="e">Click Event Arguments</param>
        private void FlyoutButton_Click(object sender, RoutedEventArgs e)
        {
                        
        }

        /// <summary>
        /// Set the came from settings bool (this is for navigating back)
        /// </summary>
        /// <param name="bFromSettings"></param>
        public void CameFromSettings(bool bFromSettings)
        {
            // Only stored here; the back handler above does not read it.
            bCameFromSettings = bFromSettings;
        }
        
        /// <summary>
        /// Click event for one of the buttons
        /// </summary>
        /// <param name="sender">Button sender</param>
        /// <param name="e">Click Event Arguments</param>
        private async void Privacy_Click(object sender, RoutedEventArgs e)
        {
            await Windows.System.Launcher.LaunchUriAsync(PrivacyStatementUri);
        }
    }
}
