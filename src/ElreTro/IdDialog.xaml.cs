using ElreTro.Common;
using System;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;

using Windows.Data.Xml.Dom;
using Windows.System;

namespace ElreTro
{
    public sealed partial class IdDialog : LayoutAwarePage
    {

        private const Int32 ContentAnimationOffset = 100;
        private const Int32 HeadingContentAnimationOffset = 50;
        private String OldId = null;

        public IdDialog()
        {
            this.InitializeComponent();
            OldId = AppSettings.RealIDSetting;
            IdField.Text = OldId ?? "";
            NoNetwork.Visibility = ServerUtils.IsConnectedToNetwork() ? Visibility.Collapsed : Visibility.Visible;
            LocalInboxService.Instance.RefreshStatusChanged += HandleRefreshStatusUpdate;
        }

        /// <summary>
        /// Enter submits; other keys go through only if they are digits or keys that KeyHelper
        /// allows.
        /// </summary>
        private void IdField_KeyDown(object sender, KeyRoutedEventArgs e)
        {
            // The OK button is an Enter keystroke
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                e.Handled = true;
                OnOK();
                return;
            }

            // If the key is not the enter key it must be numeric or in a defined list of commands
            Boolean is_number = false;
            if (KeyHelper.IsNumericOrFlow(e.Key, out is_number, false))
            {
                // If it is numeric:
                //    - is it greater than 13 numbers already entered?
                //    - is it greater than 10 AND does the entered id not start with 3 zeroes?
                //    In either of the above cases we handle the keypress by not passing it on to the Text Box
                if (is_number)
                {
                    // With a selection the typed digit replaces that text, so the length limits
                    // are skipped.
                    if (IdField.SelectedText == null || IdField.SelectedText.Length == 0)
                    {
                        // No ID is longer than 13 digits.
                        if (IdField.Text.Length >= 13)
                        {
                            e.Handled = true;
                            return;
                        }
                        else if (IdField.Text.Length >= 10 && IdField.Text.Substring(0, 3) != "000")
                        {
                            e.Handled = true;
                        }
                    }
                }
                // If it is not numeric but is in the list of valid keys then continue execution
                return;
            }
            else
            {
                // Default: it is not numeric and not a valid key. handle the keypress.
                e.Handled = true;
                return;
            }
        }

        private void IdField_TextChanged(object sender, TextChangedEventArgs e)
        {
            String validity;
            // OK can be pressed and reached by Tab only while the text is a valid ID.
            OKButton.IsEnabled = AppSettings.IsSettingValidID(IdField.Text, out validity);
            OKButton.IsTabStop = AppSettings.IsSettingValidID(IdField.Text, out validity);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            
        }

        public void UpdateRefreshStatus(String Message)
        {
            this.WorkingText.Text = LocalInboxService.Instance.getMinorStatus();
        }

        private void HandleRefreshStatusUpdate(String message)
        {

            // Refresh status events may arrive off the UI thread, so the text update is sent to
            // the main view's dispatcher.
            Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                UpdateRefreshStatus(message);
            });

        }

        private void CloseThisDialog()
        {
            // Closes through the main view's dispatcher because the close may come from a refresh
            // callback. This assumes the page's parent is a Popup.
            Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
            {
                ((Popup)this.Parent).IsOpen = false;
            });

            
        }

        private void HandleRefreshDone(String message)
        {
            CloseThisDialog();
        }

        private void OnOK()
        {
            // Check to see that I have been called correctly.
            if (!(this.Parent is Popup))
                return;

            // Check that the supplied ID is valid. Bail out if it's not. Should never happen.
            
            String reason;
            // Enter bypasses the OK button's enabled state, so validity is checked again here.
            if(!AppSettings.IsSettingValidID(IdField.Text, out reason))
                return;

            // Check that I had an old ID. If the ID is the same as the old one, just close.
            if (IdField.Text == OldId)
            {
                CloseThisDialog();
                return;
            }
            
            // If there is no network available we save the ID and just close the popup.
            if (!ServerUtils.IsConnectedToNetwork())
            {
                AppSettings.IDSetting = IdField.Text;
                CloseThisDialog();
                return;
            }

            // Show the working message and hide the OK/Cancel buttons
            SubtitleContainer.Visibility = Visibility.Collapsed;
            ProgressContainer.Visibility = Visibility.Visible;
            OKButton.Visibility = Visibility.Collapsed;
            CancelButton.Visibility = Visibility.Collapsed;
            GetIDButton.Visibility = Visibility.Collapsed;

            // Save the user ID
            AppSettings.IDSetting = IdField.Text;

            // Show the Test ID warning if needed
            if (AppSettings.IsTestId())
            {
                TestIdWarning.Visibility = Visibility.Visible;
            }

            // Trigger the forms refresh for the new ID; the dialog closes when it is done.
            LocalInboxService.Instance.RefreshDone += HandleRefreshDone;
            LocalInboxService.Instance.RefreshFormsNow();

            
            // Place Focus on some hidden element, so the keyboard can close
            Button dummyButton = new Button();
            dummyButton.Height = 0;
            dummyButton.Width = 0;
            this.LayoutRoot.Children.Add(dummyButton);
            dummyButton.Focus(FocusState.Programmatic);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            OnOK();
        }

        private async void GetIDButton_Click(object sender, RoutedEventArgs e)
        {
            // Open the registration page in the browser
            await Windows.System.Launcher.LaunchUriAsync(new Uri("https://register.example/app/register"));
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            CloseThisDialog();
        }

        /// <summary>
        /// Detaches from the service's events so a singleton does not keep calling into an unloaded
        /// dialog.
        /// </summary>
        private void IdDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            LocalInboxService.Instance.RefreshStatusChanged -= HandleRefreshStatusUpdate;
            LocalInboxService.Instance.RefreshDone -= HandleRefreshDone;
        }

        private void IdDialog_GotFocus(object sender, RoutedEventArgs e)
        {
            IdField.Focus(Windows.UI.Xaml.FocusState.Keyboard);
            // Selects all the text so that typing replaces the current ID, and the selection also
            // bypasses the length limits in KeyDown.
            IdField.SelectionStart = 0;
            IdField.SelectionLength = IdField.Text.Length;
        }
    }
}
