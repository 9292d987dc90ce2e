/*
 * Flyout page that shows the outbox queue and upload history and lets the user upload now or clear
 * the outbox. It subscribes to the outbox service's status event when constructed and unsubscribes
 * when unloaded. On each event, and once on load, it redraws both lists from fresh stores. The
 * back button closes the hosting popup and reopens the settings pane when the flyout was opened
 * from settings.
 */
using ElreTro.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Popups;
using Windows.UI.ApplicationSettings;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Core;
using Windows.Storage;
using Windows.System.UserProfile;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;

// The User Control item template is documented at http://go.microsoft.com/fwlink/?LinkId=234236

namespace ElreTro
{
    public sealed partial class OutboxFlyout : LayoutAwarePage, IFlyoutPane
    {
        private const int ContentAnimationOffset = 100;
        private const int HeadingContentAnimationOffset = 50;


        /// <summary>
        /// Set by the opener through CameFromSettings, and read only when the back button is
        /// clicked.
        /// </summary>
        private bool bCameFromSettings = false;
        
        public void CameFromSettings(bool bFromSettings) {
            bCameFromSettings = bFromSettings;
        }


        public OutboxFlyout()
        {
            this.InitializeComponent();
            LocalOutboxService.Instance.StatusChanged += HandleStatusUpdate;
        }

        /// <summary>
        /// These explicit interface setters forward the host's requested size to the page's own
        /// Width and Height.
        /// </summary>
        double IFlyoutPane.Width
        {
            set { base.Width = value; }
        }

        double IFlyoutPane.Height
        {
            set { base.Height = value; }
        }



        private void HandleStatusUpdate(string message) {

            // The work is queued on the main view's dispatcher, so control updates run on the UI
            // thread whichever thread raised the event. The call is not awaited, so this method
            // returns before the redraw happens.
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                OutboxStatusStore historyStore = new OutboxStatusStore();
                OutboxStore outboxStore = new OutboxStore();
           
                // Both containers are emptied before redrawing so entries from the previous update
                // are not duplicated.
                OutboxQueueContainer.Children.Clear();
                OutboxHistoryContainer.Children.Clear();

                StatusDisplayHandler.DisplayStatus(OutboxQueueContainer, outboxStore);
                StatusDisplayHandler.DisplayStatus(OutboxHistoryContainer, historyStore.getDisplay("|",null));

                string state = LocalOutboxService.Instance.GetStatus();

                // A status of "0" disables both buttons and hides the list; otherwise the buttons
                // are enabled only while no upload is running.
                if (state == "0")
                {
                    DeleteAllButton.IsEnabled = false;
                    DeleteAllButton.IsTabStop = false;
                    UploadNowButton.IsEnabled = false;
                    UploadNowButton.IsTabStop = false;
                    OutboxScrollViewer.Visibility = Visibility.Collapsed;
                }
                else
                {
                    DeleteAllButton.IsEnabled = !LocalOutboxService.Instance.IsUploadActive;
                    DeleteAllButton.IsTabStop = !LocalOutboxService.Instance.IsUploadActive;
                    UploadNowButton.IsEnabled = !LocalOutboxService.Instance.IsUploadActive;
                    UploadNowButton.IsTabStop = !LocalOutboxService.Instance.IsUploadActive;
                    OutboxScrollViewer.Visibility = Visibility.Visible;
                }

                // The history text block is shown only when the history store is empty.
                if (historyStore.Count() > 0)
                {
                    OutboxHistoryTextBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    OutboxHistoryTextBlock.Visibility = Visibility.Visible;
                }

            });



        }

        async private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            List<string> buttonsList = new List<string>();
            buttonsList.Add("Yes");
            buttonsList.Add("No");
            int nResponse = await MessageBox.Show ("Delete Outbox Items",
                "All call reports, submitted forms, and other items that are in the Outbox will be permenantly deleted. They CANNOT be recoved after this is done. Delete these items?",
                 "ms-appx:///Assets/red_no.png", buttonsList);
            // Only response 0 clears the outbox; the list passes Yes first and No second.
            if (nResponse == 0)
            {
                LocalOutboxService.Instance.ClearOutbox();
            }
        }

        private void UploadNowButton_Click(object sender, RoutedEventArgs e)
        {
            LocalOutboxService.Instance.CheckOutboxNow();
        }

        private void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            if (this.Parent is Popup)
            {
                Popup parent = (Popup) this.Parent;

                // Hack to enable keyboard light dismiss.
                Button hackButton = new Button();
                hackButton.Width = 0;
                hackButton.Height = 0;
                // The zero-size button is added and focused before closing so that focus sits
                // inside the popup. Closing is queued on the dispatcher so it runs after this
                // handler returns.
                LayoutRoot.Children.Add(hackButton);
                hackButton.Focus(FocusState.Programmatic);

                CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
                    CoreDispatcherPriority.Normal,
                    () => parent.IsOpen = false);

            }

            // Reopens the settings pane only when the flyout came from settings and the app is not
            // in the snapped view.
            if (bCameFromSettings && ApplicationView.Value != ApplicationViewState.Snapped)
            {
                SettingsPane.Show();
            }
        }

        private void OutboxFlyout_Loaded(object sender, RoutedEventArgs e)
        {
            // Passing null works here because the redraw ignores its message argument.
            HandleStatusUpdate(null);
        }

        private void OutboxFlyout_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removes the handler added in the constructor so the service stops calling into this
            // page after it unloads.
            LocalOutboxService.Instance.StatusChanged -= HandleStatusUpdate;
        }
    }
}
