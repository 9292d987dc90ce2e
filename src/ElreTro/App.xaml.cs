using ElreTro.Common;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Globalization;
using Windows.Networking.Connectivity;
using Windows.System.UserProfile;

using Windows.UI.Popups;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.ApplicationSettings;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Navigation;
using UserControls;


namespace ElreTro
{
    public sealed partial class App : Application
    {
        Popup SettingsPopup;
        double SETTINGSWIDTH = 344;

        static ElreTroApplication ElreTroApp = new WinRTElreTroApplication(null);

        static Page CurrentPage = null;

        public static ElreTroApplication application { get { return ElreTroApp; } private set { } }

        public static Page GetCurrentPage()
        {
            return CurrentPage;
        }

        public static void SetCurrentPage(Page ThePage)
        {
            CurrentPage = ThePage;
        }


        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            //
            // Initialize variables here to avoid constructor limitations.
            //
            SETTINGSWIDTH = 344;

            //
            // Use the dark theme.
            //
            RequestedTheme = ApplicationTheme.Dark;

            //
            // Initialize visual component manager, this loads in XAML to define UX.
            //
            this.InitializeComponent();

            //
            // Suspend/Resume handling.
            //
            this.Suspending += this.OnSuspending;
            this.Resuming += this.OnResuming;

            //
            // Initialize components.
            //
            SQLitePCL.raw.sqlite3_config(SQLitePCL.raw.SQLITE_CONFIG_SERIALIZED);

            AppSettings.Init();
            string ForceLang = AppSettings.GetValue(AppSettings.FORCE_LANGUAGE);
            if(string.IsNullOrEmpty(ForceLang))
            {
                ForceLang = GlobalizationPreferences.Languages[0];
            }
            if (!string.IsNullOrEmpty(ForceLang))
            {
                ApplicationLanguages.PrimaryLanguageOverride = ForceLang;
            }
        }

        /// <summary>
        /// Moves the popup that holds the focused field up by the amount the on-screen keyboard
        /// would cover it, instead of letting the system scroll the whole window.
        /// </summary>
        private void _OnInputPaneShowing(InputPane sender, InputPaneVisibilityEventArgs eventArgs)
        {
            // Turning off the system's own scroll-into-view keeps the window still; only the
            // popup's RenderTransform moves, and the Hiding handler resets it.
            eventArgs.EnsuredFocusedElementInView = false;

            FrameworkElement panelRoot = FocusManager.GetFocusedElement() as FrameworkElement;

            // Walks up from the focused element to the nearest ancestor marked by
            // PopupHelper.GetEnsureVisible, so a whole marked panel is kept above the keyboard,
            // not just the focused text box. If no ancestor is marked, the walk ends at null and
            // the focused element itself is measured.
            FrameworkElement oRootPanel = panelRoot;
            while (oRootPanel != null)
            {
                if (PopupHelper.GetEnsureVisible(oRootPanel)) break;
                else oRootPanel = oRootPanel.Parent as FrameworkElement;
            }

            if (oRootPanel != null)
            {
                panelRoot = oRootPanel;
            }

            if (panelRoot != null)
            {
                // Transforming to null gives the panel's top in window coordinates, the same space
                // as OccludedRect.
                GeneralTransform t = panelRoot.TransformToVisual(null);
                Point p = t.TransformPoint(new Point(0, 0));
                double top = p.Y;
                double height = panelRoot.ActualHeight;
                double bottom = top + height;
                // A 6 pixel gap is left above the keyboard. Example: a panel 200 high at top 500
                // has bottom 700; with the keyboard top at 600, shift = 700 - 594 = 106, so the
                // popup moves up 106.
                double shift = bottom - (eventArgs.OccludedRect.Top - 6);
                // A negative shift means the panel already clears the keyboard, so it is clamped
                // to zero and nothing moves.
                shift = shift >= 0 ? shift + 0 : 0;

                if (shift > 0)
                {
                    // Only a Popup ancestor is moved. An element not hosted in a popup is left
                    // where it is, because the walk stops at the first parent that is not a
                    // FrameworkElement.
                    while (panelRoot.Parent != null && panelRoot.Parent is FrameworkElement)
                    {
                        if (panelRoot.Parent is Popup)
                        {
                            // Wrap the popup that we need to move.
                            UIElement uielement = (UIElement)panelRoot.Parent;
                            TranslateTransform translateTransform = new TranslateTransform();

                            // This replaces any RenderTransform already on the popup rather than
                            // adding to it.
                            translateTransform.Y = -shift;
                            uielement.RenderTransform = translateTransform;

                            return;
                        }
                        panelRoot = panelRoot.Parent as FrameworkElement;
                    }
                }
            }

        }

        /// <summary>
        /// Puts the popup back by resetting its offset to zero. It finds the popup from the element
        /// that has focus when the keyboard hides, so if focus has moved outside that popup the
        /// earlier offset stays in place.
        /// </summary>
        private void _OnInputPaneHiding(InputPane sender, InputPaneVisibilityEventArgs eventArgs)
        {
            eventArgs.EnsuredFocusedElementInView = false;

            FrameworkElement panelRoot = FocusManager.GetFocusedElement() as FrameworkElement;

            if (panelRoot != null)
            {
                while (panelRoot.Parent != null && panelRoot.Parent is FrameworkElement)
                {
                    if (panelRoot.Parent is Popup)
                    {
                        // Wrap the popup that we need to move.
                        UIElement uielement = (UIElement)panelRoot.Parent;
                        TranslateTransform translateTransform = new TranslateTransform();

                        translateTransform.Y = 0;
                        uielement.RenderTransform = translateTransform;

                        return;
                    }
                    panelRoot = panelRoot.Parent as FrameworkElement;
                }
            }
        }

        /// <summary>
        /// Invoked when the application is launched normally by the end user.  Other entry points
        /// will be used when the application is launched to open a specific file, to display
        /// search results, and so forth.
        /// </summary>
        /// <param name="args">Details about the launch request and process.</param>
        protected async override void OnLaunched(LaunchActivatedEventArgs args)
        {
            // These handlers are attached on every launch, including relaunches where the window
            // already has content, so they are removed first and each keyboard event runs them once.
            InputPane.GetForCurrentView().Showing -= _OnInputPaneShowing;
            InputPane.GetForCurrentView().Hiding -= _OnInputPaneHiding;
            InputPane.GetForCurrentView().Showing += _OnInputPaneShowing;
            InputPane.GetForCurrentView().Hiding += _OnInputPaneHiding;

            Frame rootFrame = Window.Current.Content as Frame;

            // Do not repeat app initialization when the Window already has content,
            // just ensure that the window is active
            if (rootFrame == null)
            {
                // Create a Frame to act as the navigation context and navigate to the first page
                rootFrame = new Frame();

                // Associate the frame with a SuspensionManager key.
                SuspensionManager.RegisterFrame(rootFrame, "AppFrame");

                // Set the background.
                rootFrame.Background = new ImageBrush()
                {
                    Stretch = Stretch.UniformToFill,
                    AlignmentX = AlignmentX.Left,
                    AlignmentY = AlignmentY.Top,
                    ImageSource = new BitmapImage(new Uri("ms-appx:///Assets/retailback.jpg"))
                };


                // Restore the saved session state only when appropriate.
                if (args.PreviousExecutionState == ApplicationExecutionState.Terminated)
                {
                    try
                    {
                        // RestoreAsync runs before the frame is placed in the window and before
                        // the navigation check below, so a restored navigation stack stops the app
                        // from navigating to MainPage again.
                        await SuspensionManager.RestoreAsync();
                    }
                    catch (SuspensionManagerException)
                    {
                        // Something went wrong restoring state.
                        // Assume there is no state and continue.
                    }
                }

                // Place the frame in the current Window.
                Window.Current.Content = rootFrame;

                // Subscribe to the settings pane.
                SettingsPane.GetForCurrentView().CommandsRequested += OnCommandsRequested;
            }

            // Content is null on a fresh start or when restoring failed. A restored frame keeps
            // the page it had.
            if (rootFrame.Content == null)
            {
                // When the navigation stack isn't restored navigate to the first page,
                // configuring the new page by passing required information as a navigation
                // parameter
                if (!rootFrame.Navigate(typeof(MainPage), "AllGroups"))
                {
                    throw new Exception("Failed to create initial page");
                }
            }

            //
            // Get the unique ID for the phone, if it has one.
            //
            string Setting = AppSettings.GetValue(AppSettings.FIXED_ID);
            // An empty or missing FIXED_ID leaves AppSettings.IDSetting at whatever value it
            // already had.
            if (!string.IsNullOrEmpty(Setting))
            {
                AppSettings.IDSetting = Setting;
            }

            // Ensure the current window is active
            Window.Current.Activate();

            //
            // Start up the local services model.
            //
            LocalInboxService.Instance.begin();
            if (LocalOutboxService.IsOutboxUpdateNeeded())
            {
                await LocalOutboxService.UpdateOutboxItemsForVersion();
            }
            await LocalOutboxService.Instance.UpdateBackgroundTransferHandlers();
            LocalOutboxService.Instance.begin();

            // Orphaned resources are purged after the inbox service starts and before the main
            // page content is refreshed, so the page does not list entries that are about to be
            // removed.
            ResourcesStore resourcesStore = new ResourcesStore();
            resourcesStore.PurgeOrphans();
            LocalInboxService.Instance.UpdateMainPageContent();

            LocalLocationService.Instance.begin();
            // Runs one status check straight away, because NetworkStatusChanged fires only on
            // later changes. The null sender marks this first call.
            OnNetworkStatusChange(null);

            // Bind the network change event handler...
            NetworkStatusChangedEventHandler NetworkStatusHandler = new NetworkStatusChangedEventHandler(OnNetworkStatusChange);
            // The handler is bound on every launch, and removed first, so if OnLaunched runs
            // again, one network change is still handled once.
            NetworkInformation.NetworkStatusChanged -= NetworkStatusHandler;
            NetworkInformation.NetworkStatusChanged += NetworkStatusHandler;

            return;
        }

        private void UpdateNetworkStatus()
        {
            ServerUtils.OnNetworkStatusChanged();
            LocalInboxService.Instance.UpdateInboxStatus();
            LocalOutboxService.Instance.UpdateOutboxStatus();
        }

        public void OnNetworkStatusChange(object sender)
        {
            // The status updates run on a thread-pool thread, so anything in them that touches the
            // UI has to be sent back to the dispatcher.
            Task.Run(() =>
            {
                UpdateNetworkStatus();
            });
        }


        /// <summary>
        /// Invoked when application execution is being suspended.  Application state is saved
        /// without knowing whether the application will be terminated or resumed with the contents
        /// of memory still intact.
        /// </summary>
        /// <param name="sender">The source of the suspend request.</param>
        /// <param name="e">Details about the suspend request.</param>
        private async void OnSuspending(object sender, SuspendingEventArgs e)
        {
            // The deferral keeps the app from being suspended until SaveAsync has finished.
            // Without it, the async save could be cut off.
            var deferral = e.SuspendingOperation.GetDeferral();
            await SuspensionManager.SaveAsync();
            deferral.Complete();
        }

        private void OnResuming(object sender, Object e)
        {
        }

        /// <summary>
        /// Closes the open panel when the app window loses activation, the same way a settings pane
        /// behaves.
        /// </summary>
        private void OnWindowActivated(object sender, WindowActivatedEventArgs e)
        {
            if (e.WindowActivationState == CoreWindowActivationState.Deactivated)
            {
                // Only the most recent popup is reachable through SettingsPopup. Each Show method
                // replaces it.
                SettingsPopup.IsOpen = false;
            }
        }

        private void OnPopupClosed(object sender, object e)
        {
            // Each open adds one Activated handler and each close removes one, which keeps the two
            // counts even.
            Window.Current.Activated -= OnWindowActivated;
        }

        /// <summary>
        /// Opens a settings-style panel SETTINGSWIDTH wide and the full window height, docked to
        /// the right edge of the window.
        /// </summary>
        private void ShowFlyout<T>(bool bCameFromSettings, T mypane) where T : FrameworkElement, IFlyoutPane
        {
            // Create a Popup window which will contain the flyout.
            SettingsPopup = new Popup();
            SettingsPopup.Closed += OnPopupClosed;
            Window.Current.Activated += OnWindowActivated;
            // With light dismiss, tapping outside the panel closes it, and that raises Closed.
            SettingsPopup.IsLightDismissEnabled = true;
            SettingsPopup.Width = SETTINGSWIDTH;
            SettingsPopup.Height = Window.Current.Bounds.Height;

            // Add the proper animation for the panel.
            SettingsPopup.ChildTransitions = new TransitionCollection();
            // The slide-in edge follows the settings pane edge, which changes for right-to-left
            // languages.
            SettingsPopup.ChildTransitions.Add(new PaneThemeTransition()
            {
                Edge = (SettingsPane.Edge == SettingsEdgeLocation.Right) ? EdgeTransitionLocation.Right : EdgeTransitionLocation.Left
            });

            // Create a SettingsFlyout the same dimenssions as the Popup.

            mypane.Width = SETTINGSWIDTH;
            mypane.Height = Window.Current.Bounds.Height;
            // Tells the pane whether it was opened from the settings charm, so it can offer a way
            // back to the pane.
            mypane.CameFromSettings(bCameFromSettings);
            // Place the SettingsFlyout inside our Popup window.
            SettingsPopup.Child = mypane;

            // Let's define the location of our Popup.
            SettingsPopup.SetValue(Canvas.LeftProperty, Window.Current.Bounds.Width - SETTINGSWIDTH);
            SettingsPopup.SetValue(Canvas.TopProperty, 0);
            SettingsPopup.IsOpen = true;
        }

        public void ShowOutbox(bool bCameFromSettings)
        {
            ShowFlyout<OutboxFlyout>(bCameFromSettings, new OutboxFlyout());
        }

        public void ShowDiagnostics(bool bCameFromSettings)
        {
            ShowFlyout<DiagnosticsFlyout>(bCameFromSettings, new DiagnosticsFlyout());
        }

        public void ShowLanguages(bool bCameFromSettings)
        {
            ShowFlyout<LanguageFlyout>(bCameFromSettings, new LanguageFlyout());
        }

        static Popup WaitPopup = null;
        static object WaitPopupLock = new object();

        /// <summary>
        /// Shows one full-screen wait overlay at a time. A second call while it is open is ignored
        /// and its message is dropped. The lock makes check-and-set one step, but Popup is a UI
        /// object, so the call still has to come from the UI thread.
        /// </summary>
        public void ShowWaitPopup(string Message)
        {
            lock (WaitPopupLock)
            {
                if (WaitPopup != null) return;

                // Create a Popup window which will contain the wait control.
                WaitPopup = new Popup();
                // No light dismiss, so the user cannot tap the overlay away; only HideWaitPopup
                // closes it.
                WaitPopup.IsLightDismissEnabled = false;
                WaitPopup.Width = Window.Current.Bounds.Width;
                WaitPopup.Height = Window.Current.Bounds.Height;
                WaitControl TheWaitControl = new WaitControl();
                TheWaitControl.Text = Message;
                TheWaitControl.Width = Window.Current.Bounds.Width;
                TheWaitControl.Height = Window.Current.Bounds.Height;
                WaitPopup.Child = TheWaitControl;

                // Let's define the location of our Popup.
                WaitPopup.SetValue(Canvas.LeftProperty, 0);
                WaitPopup.SetValue(Canvas.TopProperty, 0);
                WaitPopup.IsOpen = true;
            }
        }

        public void HideWaitPopup()
        {
            lock(WaitPopupLock)
            {
                // Calling this when no overlay is open does nothing, so extra calls are harmless.
                if (WaitPopup == null) return;
                WaitPopup.IsOpen = false;
                // Clearing the field lets the next ShowWaitPopup create a new overlay.
                WaitPopup = null;
            }
        }

        /// <summary>
        /// Opens the full-screen list picker for a field. Like the other full-screen boxes, it
        /// shares SettingsPopup and the activation handling with the settings panels.
        /// </summary>
        public void ShowListBox(string Title, ElreTroField Field, bool bMultipleSelection)
        {
            SettingsPopup = new Popup();
            SettingsPopup.IsLightDismissEnabled = false;
            SettingsPopup.Closed += OnPopupClosed;
            Window.Current.Activated += OnWindowActivated;
            // This setting is applied last, so light dismiss ends up on.
            SettingsPopup.IsLightDismissEnabled = true;
            SettingsPopup.Width = Window.Current.Bounds.Width;
            SettingsPopup.Height = Window.Current.Bounds.Height;

            var theControl = new ListPopupWrapper(Title, Field, bMultipleSelection);
            theControl.Width = Window.Current.Bounds.Width;
            theControl.Height = Window.Current.Bounds.Height;

            // Place the SettingsFlyout inside our Popup window.
            SettingsPopup.Child = theControl;

            // Let's define the location of our Popup.
            SettingsPopup.SetValue(Canvas.LeftProperty, 0);
            SettingsPopup.SetValue(Canvas.TopProperty, 0);
            SettingsPopup.IsOpen = true;
        }

        public void ShowListChoicesBox(string Title, ElreTroField Field, SingleListControl ListControl)
        {
            SettingsPopup = new Popup();
            SettingsPopup.IsLightDismissEnabled = false;
            SettingsPopup.Closed += OnPopupClosed;
            Window.Current.Activated += OnWindowActivated;
            SettingsPopup.IsLightDismissEnabled = true;
            SettingsPopup.Width = Window.Current.Bounds.Width;
            SettingsPopup.Height = Window.Current.Bounds.Height;

            // Create a SettingsFlyout the same dimensions as the Popup.
            var thePopup = new ChoicesPopupWrapper(Title, Field, ListControl);
            thePopup.Width = Window.Current.Bounds.Width;
            thePopup.Height = Window.Current.Bounds.Height;

            // Place the SettingsFlyout inside our Popup window.
            SettingsPopup.Child = thePopup;

            // Let's define the location of our Popup.
            SettingsPopup.SetValue(Canvas.LeftProperty, 0);
            SettingsPopup.SetValue(Canvas.TopProperty, 0);
            SettingsPopup.IsOpen = true;
        }

        public void ShowRepeatingSequenceBox(string Title, ElreTroField Field, Action TheAction)
        {
            SettingsPopup = new Popup();
            SettingsPopup.IsLightDismissEnabled = false;
            SettingsPopup.Closed += OnPopupClosed;
            Window.Current.Activated += OnWindowActivated;
            SettingsPopup.IsLightDismissEnabled = true;
            SettingsPopup.Width = Window.Current.Bounds.Width;
            SettingsPopup.Height = Window.Current.Bounds.Height;

            // Create a SettingsFlyout the same dimensions as the Popup.
            var thePopup = new RepeatingSequencePopup(Title, Field, TheAction);
            thePopup.Width = Window.Current.Bounds.Width;
            thePopup.Height = Window.Current.Bounds.Height;

            // Place the SettingsFlyout inside our Popup window.
            SettingsPopup.Child = thePopup;

            // Let's define the location of our Popup.
            SettingsPopup.SetValue(Canvas.LeftProperty, 0);
            SettingsPopup.SetValue(Canvas.TopProperty, 0);
            SettingsPopup.IsOpen = true;
        }

        public void ShowServerQueryBox(string Title, ElreTroField Field)
        {
            SettingsPopup = new Popup();
            SettingsPopup.IsLightDismissEnabled = false;
            SettingsPopup.Closed += OnPopupClosed;
            Window.Current.Activated += OnWindowActivated;
            SettingsPopup.IsLightDismissEnabled = true;
            SettingsPopup.Width = Window.Current.Bounds.Width;
            SettingsPopup.Height = Window.Current.Bounds.Height;

            // Create a SettingsFlyout the same dimensions as the Popup.
            var thePopup = new LongMessagePopupWrapper(Title, Field);
            thePopup.Width = Window.Current.Bounds.Width;
            thePopup.Height = Window.Current.Bounds.Height;

            // Place the SettingsFlyout inside our Popup window.
            SettingsPopup.Child = thePopup;

            // Let's define the location of our Popup.
            SettingsPopup.SetValue(Canvas.LeftProperty, 0);
            SettingsPopup.SetValue(Canvas.TopProperty, 0);
            SettingsPopup.IsOpen = true;
       }

        public void ShowPhotoBox(string Title, PhotoControl FormPhotoControl, bool bGetDrawing)
        {
            SettingsPopup = new Popup();
            SettingsPopup.IsLightDismissEnabled = false;
            SettingsPopup.Closed += OnPopupClosed;
            Window.Current.Activated += OnWindowActivated;
            SettingsPopup.IsLightDismissEnabled = true;
            SettingsPopup.Width = Window.Current.Bounds.Width;
            SettingsPopup.Height = Window.Current.Bounds.Height;

            // Create a SettingsFlyout the same dimensions as the Popup.
            var thePopup = new PhotoPopup(Title, FormPhotoControl, bGetDrawing);
            thePopup.Width = Window.Current.Bounds.Width;
            thePopup.Height = Window.Current.Bounds.Height;

            // Place the SettingsFlyout inside our Popup window.
            SettingsPopup.Child = thePopup;

            // Let's define the location of our Popup.
            SettingsPopup.SetValue(Canvas.LeftProperty, 0);
            SettingsPopup.SetValue(Canvas.TopProperty, 0);
            SettingsPopup.IsOpen = true;
        }
 

        /// <summary>
        /// Adds our commands to the SettingsPane when it asks for them.
        /// </summary>
        /// <param name="sender">The settings pane.</param>
        /// <param name="args">The request to fill with commands.</param>
        public void OnCommandsRequested(SettingsPane sender, SettingsPaneCommandsRequestedEventArgs args)
        {
            SettingsCommand preferencesCommand = new SettingsCommand(
                "{6E916197-DC72-4dd6-A78E-BBF1012F87D0}", 
                "Preferences", 
                (x) => ShowFlyout<SettingsFlyout>(true, new SettingsFlyout()));

            SettingsCommand privacyCommand = new SettingsCommand(
                "{6C5B8D5B-84B5-48ec-9AB9-4E8D3E6B1D4E}",
                "Privacy Statement", 
                (x) => ShowFlyout<PrivacyFlyout>(true, new PrivacyFlyout()));

            SettingsCommand aboutCommand = new SettingsCommand(
                "{3A6735D9-CC4A-4971-9704-A43CDA91CDCB}",
                "About", 
                (x) => 
                { 
                    ShowFlyout<AboutFlyout>(true, new AboutFlyout()); 
                });

            SettingsCommand outboxCommand = new SettingsCommand(
                "{7D7D74EB-88A0-4269-85FA-9E08E8370155}",
                "Outbox",
                (x) =>
                {
                    ShowOutbox(true);
                });

            SettingsCommand diagnosticsCommand = new SettingsCommand(
                "{f5779ffd-7d0e-4b06-9a3e-9861978d1ace}",
                "Diagnostics",
                (x) =>
                {
                    ShowFlyout<DiagnosticsFlyout>(true, new DiagnosticsFlyout());
                });

            args.Request.ApplicationCommands.Add(outboxCommand);
            args.Request.ApplicationCommands.Add(preferencesCommand);
            args.Request.ApplicationCommands.Add(diagnosticsCommand);
            args.Request.ApplicationCommands.Add(privacyCommand);
            args.Request.ApplicationCommands.Add(aboutCommand);
        }
    }
}
