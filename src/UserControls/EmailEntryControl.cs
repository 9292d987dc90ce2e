/*
 * A labelled single-line text box for an e-mail value, with an optional required marker and a
 * switch between dark and light styling. Text reads and writes the box directly with no checks.
 * When the box loses focus, the FieldChanged callback decides whether the requirement is met, and
 * the marker is dimmed when it is.
 */
using System;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;

namespace UserControls
{
    public partial class EmailEntryControl : UserControl
    {
        /// <summary>
        /// Defaults to true, but the dark brushes are applied only when IsDarkTheme is assigned.
        /// </summary>
        private bool m_bIsDarkTheme = true;

        public EmailEntryControl()
        {
            this.InitializeComponent();
        }

        #region Custom Properties

        public string Prompt
        {
            get
            {
                return PromptControl.Text;
            }

            set
            {
                PromptControl.Text = value;
                // An empty or null prompt collapses the label so it takes no layout space.
                PromptControl.Visibility = ((string.IsNullOrEmpty(value)) ? Visibility.Collapsed : Visibility.Visible);
            }
        }

        public bool Required
        {
            get
            {
                return false;
            }

            set
            {
                // Only shows or hides the marker; the getter does not reflect this value.
                RequiredMarker.Visibility = ((value) ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        public bool RequiredDone
        {
            get
            {
                return false;
            }
            set
            {
                // A met requirement halves the marker's opacity rather than hiding it.
                RequiredMarker.Opacity = value ? 0.5 : 1.0;
            }
        }

        public string Text
        {
            get
            {
                return TheTextBox.Text;
            }

            set
            {
                TheTextBox.Text = value;
            }
        }

        /// <summary>
        /// called when the field loses focus; returns whether the requirement is met
        /// </summary>
        public Func<bool> FieldChanged;

        private void TheTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // if the requirement has been changed, notify the field
            if( FieldChanged != null)
            {
                // Runs only when a callback is assigned; otherwise the marker keeps its current
                // opacity.
                bool bRes = FieldChanged();
                RequiredDone = bRes;
            }
        }

        public bool IsDarkTheme
        {
            get
            {
                return m_bIsDarkTheme;
            }
            set
            {
                m_bIsDarkTheme = value;

                if (m_bIsDarkTheme)
                {
                    // dark theme: theme foreground for the prompt and a white border
                    PromptControl.Foreground = ((SolidColorBrush)Application.Current.Resources["ApplicationForegroundThemeBrush"]);
                    // A new white brush is created on each assignment; the prompt uses the
                    // application's foreground theme brush.
                    TheTextBox.BorderBrush = new SolidColorBrush(Colors.White);
                }
                else
                {
                    // light theme: black prompt and the default textbox border
                    PromptControl.Foreground = new SolidColorBrush(Colors.Black);
                    // The theme resource is cast to SolidColorBrush, so a resource of another
                    // brush type would throw here.
                    TheTextBox.BorderBrush = ((SolidColorBrush)Application.Current.Resources["TextBoxBorderThemeBrush"]);
                }
            }
       }

        #endregion
    }
}
