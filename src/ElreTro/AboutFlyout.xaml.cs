/*
 * Settings-pane flyout page that shows an about panel. The constructor sets entrance animations
 * whose direction depends on the side the settings pane opens from. It fills four text blocks from
 * a '|'-separated welcome setting and shows the ID, the app GUID and the package version. The back
 * handler closes the hosting Popup and reopens the system settings pane, and the IFlyoutPane size
 * setters let the host size the page.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;

using Windows.UI.Popups;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Windows.ApplicationModel.DataTransfer;
using Windows.UI.ApplicationSettings;
using Windows.UI.Core;

using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace ElreTro
{
    public sealed partial class AboutFlyout : ElreTro.Common.LayoutAwarePage, IFlyoutPane
    {
        /// <summary>
        /// Horizontal slide distances for the entrance animations: the body content travels twice
        /// as far as the heading.
        /// </summary>
        const int ContentAnimationOffset = 100;
        const int HeadingContentAnimationOffset = 50;

        // Fields

        bool bCameFromSettings = false;

        public AboutFlyout()
        {
            this.InitializeComponent();

            // Use simpler animations in this flyout
            FlyoutContent1.Transitions = new TransitionCollection();
            // The offset is positive when the pane is on the right edge and negated on the left,
            // so content always slides in from the pane's outer edge.
            FlyoutContent1.Transitions.Add(new EntranceThemeTransition()
            {
                FromHorizontalOffset = (SettingsPane.Edge == SettingsEdgeLocation.Right) ? 
                    HeadingContentAnimationOffset : (HeadingContentAnimationOffset * -1)
            });
            FlyoutContent2.Transitions = new TransitionCollection();
            FlyoutContent2.Transitions.Add(new EntranceThemeTransition()
            {
                FromHorizontalOffset = (SettingsPane.Edge == SettingsEdgeLocation.Right) ? 
                    ContentAnimationOffset : (ContentAnimationOffset * -1)
            });

            string sParts = AppSettings.GetValue(AppSettings.WELCOME_TEXT_KEY);
            // Only the first four '|'-separated pieces are used; extra pieces are ignored, and
            // with fewer pieces the remaining text blocks keep their markup text.
            string[] sPartsArray = sParts.Split('|');

            if (sPartsArray.Length > 0)
                { Part1.Text = sPartsArray[0]; }
            if (sPartsArray.Length > 1)
                { Part2.Text = sPartsArray[1]; }
            if (sPartsArray.Length > 2)
                { Part3.Text = sPartsArray[2]; }
            if (sPartsArray.Length > 3)
                { Part4.Text = sPartsArray[3]; }

            IDTextBlock.Text = "ID: " + AppSettings.IDSetting;
            GuidTextBlock.Text = AppSettings.GetAppGuid();

            Package package = Package.Current;
            string version = string.Format("{0}.{1}.{2}.{3}", package.Id.Version.Major, package.Id.Version.Minor, package.Id.Version.Build, package.Id.Version.Revision);

            VersionTextBlock.Text = "Version: " + version;
        }

        /// <summary>
        /// Record whether we came from the Settings Panel so if back is clicked, we can
        /// take the user back to Settings rather than the main settings list
        /// </summary>
        /// <param name="bFromSettings"></param>
        public void CameFromSettings(bool bFromSettings)
        {
            this.bCameFromSettings = bFromSettings;
        }


        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Filter back
        /// </summary>
        private void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            // The flyout is closed only when it is hosted directly in a Popup; otherwise the
            // settings pane is still reopened below.
            Popup parent = this.Parent as Popup;

            if (parent != null)
            {
                // Workaround to have focus move outside the popup
                Button button = new Button { Height = 0, Width = 0 };
                // The zero-size button has to be in the visual tree before Focus can take effect.
                LayoutRoot.Children.Add(button);
                button.Focus(FocusState.Programmatic);

                // Closing is queued on the dispatcher so it runs after this handler and the focus
                // change finish.
                var task = Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
                                CoreDispatcherPriority.Normal, () =>
                                {
                                    parent.IsOpen = false;
                                });
            }
            // The system settings pane is not reopened while the app is snapped.
            if (Windows.UI.ViewManagement.ApplicationView.Value != Windows.UI.ViewManagement.ApplicationViewState.Snapped)
            {
                SettingsPane.Show();
            }
        }

        private void FlyoutButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TextBlock_Tapped(object sender, TappedRoutedEventArgs e)
        {
            Uri oUri = new Uri("http://www.vendor.example");
            Launcher.LaunchUriAsync(oUri);
        }

        /// <summary>
        /// Write-only explicit interface members that forward the host's requested size to the
        /// page's own Width and Height.
        /// </summary>
        double IFlyoutPane.Width
        {
            set { base.Width = value; }
        }

        double IFlyoutPane.Height
        {
            set { base.Height = value; }
        }
    }

}
