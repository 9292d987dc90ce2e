using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.InteropServices.WindowsRuntime;
using ElreTro.Common;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Globalization;
using Windows.System;
using Windows.System.UserProfile;
using Windows.UI.ApplicationSettings;
using Windows.UI.Core;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace ElreTro
{
    public sealed partial class LanguageFlyout : LayoutAwarePage, IFlyoutPane
    {
        bool bCameFromSettings = false;

        private const int ContentAnimationOffset = 100;
        private const int HeadingContentAnimationOffset = 50;

        private int InitialSelection;

        /// <summary>
        /// Stores and applies the language picked in the list. An empty key means "no forced
        /// language" and falls back to the user's first system language.
        /// </summary>
        private void SelectionChanged(object sender, RoutedEventArgs e)
        {
            List<KeyValuePair<string, string>> Languages = AppSettings.LanguageList;
            int Index = LanguageListBox.SelectedIndex;
            // Ignores a cleared selection (-1), an index outside the list, and re-selecting the
            // entry that is current.
            if ((Index < 0) || (Index >= Languages.Count) || (Index == InitialSelection))
                return;
            InitialSelection = Index;

            // Set the new value in the user's settings store
            AppSettings.SetValue(AppSettings.FORCE_LANGUAGE, Languages[Index].Key);

            // The stored value keeps the empty key, but an empty key is resolved here to the top
            // entry of the user's preferred languages, so the override always names a real
            // language.
            string NewLanguage = Languages[Index].Key;
            if (string.IsNullOrEmpty(NewLanguage))
                NewLanguage = GlobalizationPreferences.Languages[0];
            // Sets the override only when a non-empty language is resolved. Otherwise the existing
            // override stays.
            if (!string.IsNullOrEmpty(NewLanguage))
                ApplicationLanguages.PrimaryLanguageOverride = NewLanguage; // Set the new value in the application store
            // Clears form state kept only in memory, so cached text from the previous language is
            // not shown again.
            NonPersistentFormStore.Clear();
        }

        /// <summary>
        /// Called whenever a request is made back into the flyout.
        /// </summary>
        /// <param name="bFromSettings">Set to true if the flyout should return back to settings when dismissed.</param>
        public void CameFromSettings(bool bFromSettings)
        {
            // Recorded per request, because the same flyout can be opened either from the Settings
            // pane or directly.
            bCameFromSettings = bFromSettings;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        private void MySettingsBackClicked(object sender, RoutedEventArgs e)
        {
            // First close our flyout.
            Popup myPopup = this.Parent as Popup;
            // Parent is a Popup only when the flyout is hosted as one. Otherwise nothing is
            // closed, but Settings may still be reopened.
            if (myPopup != null)
            { // We force a LoseFocusOnInputDevices by adding a dummy button and putting focus on it, this must be done when it's hidden, we just set Width/Height to 0
                // The zero-size button is never removed from LayoutRoot, so each back click adds
                // another one.
                Button dummyButton = new Button();
                dummyButton.Height = 0;
                dummyButton.Width = 0;
                LayoutRoot.Children.Add(dummyButton);
                dummyButton.Focus(FocusState.Programmatic); // Must be programmatic, can't use keyboard here.
                // Closing is queued on the dispatcher so the focus change above completes before
                // the popup disappears.
                CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    myPopup.IsOpen = false;
                });

                // If the app is not snapped, then the back button shows the Settings pane again.
            }
            // Settings can't be shown while snapped, so the pane reopens only in other view
            // states.
            if (ApplicationView.Value != ApplicationViewState.Snapped)
            {
                SettingsPane.Show();
            }
        }

        public LanguageFlyout()
        {
            InitializeComponent();
            List<KeyValuePair<string, string>> Languages = AppSettings.LanguageList;
            string Current = AppSettings.GetValue(AppSettings.FORCE_LANGUAGE) ?? "";
            InitialSelection = -1;
            for (int i = 0; i < Languages.Count; i++)
            {
                LanguageListBox.Items.Add(Languages[i].Value);
                if (Languages[i].Key == Current)
                    InitialSelection = i;
            }
            LanguageListBox.SelectedIndex = InitialSelection;
            LanguageMissingPrompt.Visibility = (Languages.Count > 1) ? Visibility.Collapsed : Visibility.Visible;
            LanguageListBox.SelectionChanged += SelectionChanged;
        }

        private void FlyoutButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TextBlock_Tapped(object sender, TappedRoutedEventArgs e)
        {
            var task = Windows.System.Launcher.LaunchUriAsync(new Uri("http://www.software-vendor.example"));
        }

        private void FlyoutUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the handler so a flyout that has been unloaded stops writing language
            // settings.
            LanguageListBox.SelectionChanged -= SelectionChanged;
        }
    }
}
