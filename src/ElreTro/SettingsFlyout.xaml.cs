using ElreTro.Common;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.System;
using Windows.UI.Input;
using Windows.UI.Popups;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;
using Windows.ApplicationModel.Core;

// The User Control item template is documented at http://go.microsoft.com/fwlink/?LinkId=234236
namespace ElreTro
{
    /// <summary>
    /// A customized Windows Control for collecting the ElreTro settings
    /// </summary>
    public sealed partial class SettingsFlyout : LayoutAwarePage, IFlyoutPane
    {
        #region Instance members
        private bool bCameFromSettings = false;
        #endregion

        public SettingsFlyout()
        {
            this.InitializeComponent();
            IdField.Text = "ID: " + AppSettings.IDSetting;
            LocalInboxService.Instance.RefreshStatusChanged += HandleRefreshStatusUpdate;
            LocalInboxService.Instance.InboxStatusChanged += HandleInboxStatusUpdate;
            LocalInboxService.Instance.RefreshDone += HandleRefreshDone;
            LocalOutboxService.Instance.StatusChanged += OutboxStatusHandler;
            UpdateRefreshStatus(null);
            OutboxStatusHandler(LocalOutboxService.Instance.GetStatus());
        }

        #region Flyout animation declarations

        // Duration and distance constants.
        private const int ContentAnimationOffset = 100;
        private const int HeadingContentAnimationOffset = 50;

        #endregion

        /// <summary>
        /// Rebuilds both the refresh and download status text and enables the Change ID and Check
        /// Now buttons; must run on the UI thread, since it touches controls directly.
        /// </summary>
        public void UpdateRefreshStatus(string Message)
        {
            // See if we can refresh now.
            bool CanRefresh = LocalInboxService.Instance.CanStartRefresh() && AppSettings.ChangeIdOk;
            // Change ID stays disabled while a refresh can't start or while AppSettings.ChangeIdOk
            // is false, so the ID never changes under a running refresh.
            this.UpdateButton.IsEnabled = CanRefresh;
            // A disabled button is also removed from tab order, so keyboard focus never lands on
            // it.
            this.UpdateButton.IsTabStop = this.UpdateButton.IsEnabled;

            string RefreshMessage = "";
            // A non-empty caller message always wins over the computed network/download text; null
            // or "" falls through to the computed text.
            if (!string.IsNullOrEmpty(Message))
            {
                // Every message line ends with "\n" so the last refresh time appended below sits
                // on its own line.
                RefreshMessage = Message + "\n";
            }
            else
            {
                // When offline the downloading-file check is skipped, so "Network Not Available"
                // is shown even if a download name is still set.
                if (!ServerUtils.IsConnectedToNetwork())
                {
                    RefreshMessage = "Network Not Available\n";
                }
                else
                {
                    // See if it will try download
                    string File = LocalInboxService.Instance.getCurrentDownloadingFile();

                    // It will download
                    RefreshMessage = string.IsNullOrEmpty(File) ? "Refreshing Shortly\n" : "Downloading Resources\n";
                }
            }

            string Time = AppSettings.GetValue(AppSettings.LAST_REFRESH_TIME);
            // A null LAST_REFRESH_TIME appends nothing, leaving just the status line and its
            // trailing newline.
            RefreshMessage += (Time == null) ? "" : Time;
            this.RefreshProgressText.Text = RefreshMessage;

            // Can click or use accept key to force refresh as long as there is not a process in progress
            this.CheckNowButton.IsEnabled = ServerUtils.IsConnectedToNetwork() && LocalInboxService.Instance.CanStartRefresh();
            this.CheckNowButton.IsTabStop = this.CheckNowButton.IsEnabled;

        }

        public void CameFromSettings(bool bFromSettings)
        {
            bCameFromSettings = bFromSettings;
        }

        /// <summary>
        /// Handle refresh completion
        /// </summary>
        private void HandleRefreshDone(string message)
        {
            // Service events may arrive off the UI thread, so the progress bar and text are
            // updated through the main view's dispatcher; the RunAsync result is not awaited.
            Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                () =>
                {
                    // Don't need the progress bar
                    RefreshProgressBar.Opacity = 0;

                    UpdateRefreshStatus(message);
                }
            );

        }

        /// <summary>
        /// This updates the status of the refresh.
        /// </summary>
        private void HandleRefreshStatusUpdate(string message)
        {
            // Same dispatcher marshalling as HandleRefreshDone; the refresh bar becomes visible
            // for each status update and only HandleRefreshDone hides it.
            Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                () =>
                {
                    // Confirm progress
                    RefreshProgressBar.Opacity = 1;

                    UpdateRefreshStatus(message);
                }
            );

        }

        /// <summary>
        /// This updates the sttus of the inbox
        /// </summary>
        public void UpdateInboxStatus(string Message)
        {
            // if there is no file then hide the progress bar.
            if (string.IsNullOrEmpty(Message))
            {
                // No longer visible
                DownloadProgressBar.Opacity = 0;

                // An empty name clears the download text as well as hiding the bar, so no stale
                // file name stays visible.
                this.DownloadProgressText.Text = "";
            }
            else
            {
                // Content is visible
                DownloadProgressBar.Opacity = 1;

                // Show download name
                this.DownloadProgressText.Text = "Downloading \"" + Message + "\"";
            }

            // Update refresh status also if not active
            if (!LocalInboxService.Instance.IsRefreshActive)
            {
                // Get any refresh status updates as well
                UpdateRefreshStatus(null);
            }
        }

        // This updates the display
        private void HandleInboxStatusUpdate(string message)
        {
            Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                () =>
                {
                    // The event's message is ignored; the current downloading file is read from
                    // the service at dispatch time, so the display reflects the latest state
                    // rather than the event's.
                    UpdateInboxStatus(LocalInboxService.Instance.getCurrentDownloadingFile());
                }
            );
        }

        public void OutboxStatusHandler(string Message)
        {
            string OutboxMessage;
            Int32 Count;

            // A null or non-numeric message counts as zero and shows "The outbox is empty."
            if (!Int32.TryParse(Message, out Count))
                Count = 0;

            if (Count == 0)
            {
                OutboxMessage = "The outbox is empty.";
            }
            else
            {
                // Plural suffix: 1 gives "1 item", 3 gives "3 items".
                OutboxMessage = String.Format("You have {0} item{1} in the outbox.", Count, Count == 1 ? "" : "s");
            }

            // Handle it in the right context
            Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                () =>
                {
                    // The text is built on the calling thread and only the control assignment is
                    // dispatched to the UI thread.
                    OutboxStatusTextBlock.Text = OutboxMessage;
                }
            );
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

        }

        /// <summary>
        /// Closes the hosting Popup if there is one; bShowSettings reopens the system settings pane
        /// afterwards.
        /// </summary>
        private void CloseThisPanel(bool bShowSettings)
        {
            // We need to trick the Popup to close by putting the focus somewhere else
            Popup Parent = this.Parent as Popup;
            if (Parent != null)
            {
                // We have to set focus elsewhere to fool popup into closing
                Button HiddenButton = new Button();

                // Zero size keeps the helper button invisible while still able to take focus.
                HiddenButton.Height = 0;
                HiddenButton.Width = 0;

                this.LayoutRoot.Children.Add(HiddenButton);
                // Focus must move inside the popup before it closes, and the close is deferred to
                // a later dispatcher pass so the focus change completes first.
                HiddenButton.Focus(FocusState.Programmatic);

                // Run popup close after this completes.
                CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                () =>
                {
                    // Hide everything.
                    Parent.IsOpen = false;
                }
                );

            }

            // Safety
            if( bShowSettings && Windows.UI.ViewManagement.ApplicationView.Value != Windows.UI.ViewManagement.ApplicationViewState.Snapped )
                Windows.UI.ApplicationSettings.SettingsPane.Show();
        }


        /// <summary>
        /// Back returns to the system settings pane instead of just dismissing the flyout.
        /// </summary>
        private void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            CloseThisPanel(true);
        }

        private void FlyoutButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void OutboxButton_Click(object sender, RoutedEventArgs e)
        {
            // Hide settings panel
            Popup Parent = this.Parent as Popup;
            if (Parent != null)
            {
                Parent.IsOpen = false;
            }

            // Show outbox
            (Application.Current as App).ShowOutbox(true);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void IdField_SelectionChanged(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Handle key in for the user's ID, restricts entry to 10 characters.
        /// </summary>
        private void IdField_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // Enter moves focus to the zero-size FakeButton and starts a refresh instead of being
            // typed into the field.
            if (e.Key == VirtualKey.Enter)
            {
                e.Handled = true;
                FakeButton.Focus(FocusState.Programmatic);
                Refresh();
                return;
            }

            bool Numeric;
            // KeyHelper.IsNumericOrFlow accepts the key; any key it rejects is swallowed at the
            // end of this method.
            if (KeyHelper.IsNumericOrFlow(e.Key, out Numeric, false))
            {
                if (Numeric)
                {
                    // With a selection present, typing replaces text, so the 10-character cap only
                    // applies when nothing is selected.
                    if (IdField.SelectedText == null || IdField.SelectedText.Length == 0)
                    {
                        // Blocks a digit once the ID already has 10 characters, keeping the ID at
                        // most 10 long.
                        if (IdField.Text.Length >= 10)
                        {
                            e.Handled = true;
                        }
                    }
                }
                return;
            }

            e.Handled = true;
            // Prevent entry.
        }

        private void IdField_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a complete 10-character ID is saved; shorter partial entries are never written
            // to AppSettings.
            if (IdField.Text.Length == 10)
            {
                // Update saved ID when typed in
                AppSettings.IDSetting = IdField.Text;
            }
        }

        private void RefreshAutoControl_Checked(object sender, RoutedEventArgs e)
        {
        }


        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void Refresh()
        {
            // Offline, no refresh is requested and the status text is overwritten directly.
            if (ServerUtils.IsConnectedToNetwork())
            {
                // Tell inbox service to start if possible
                LocalInboxService.Instance.RefreshFormsNow();
            }
            else
            {
                RefreshProgressText.Text = "Network not available.";
            }
        }

        /// <summary>
        /// Handle visible click button to refresh data
        /// </summary>
        private void ButtonClick_Refresh(object sender, RoutedEventArgs e)
        {
            Refresh();
        }



        private void IdField_KeyUp(object sender, KeyRoutedEventArgs e)
        {

        }

        /// <summary>
        /// Shows the identification panel to enter an identity
        /// </summary>
        private void ButtonClick_ChangeId(object sender, RoutedEventArgs e)
        {
            // Handle condition where we returned from Health Certificate defer function.
            // We exit here cleanly in this case and remain in settings and this will get active again after resume
            if (!AppSettings.ChangeIdOk)
                return;

            // Exit the settings menu.
            CloseThisPanel(false);

            // Show the user ID selection panel
            MainPage.ShowIdDialog();

        }

        /// <summary>
        /// Show languages 
        /// </summary>
        private void LanguageButton_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).ShowLanguages(true);
        }

        double IFlyoutPane.Width
        {
            set { this.Width = value; }
        }

        double IFlyoutPane.Height
        {
            set { this.Height = value; }
        }

        /// <summary>
        /// Stop listening to the inbox and outbox services
        /// </summary>
        private void SettingsFlyout_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes from the singleton services so they don't keep calling this flyout
            // after it leaves the visual tree.
            LocalInboxService.Instance.RefreshStatusChanged -= HandleRefreshStatusUpdate;
            LocalInboxService.Instance.InboxStatusChanged -= HandleInboxStatusUpdate;
            LocalInboxService.Instance.RefreshDone -= HandleRefreshDone;
            LocalOutboxService.Instance.StatusChanged -= OutboxStatusHandler;
        }
    }
}
