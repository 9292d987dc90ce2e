/*
 * Provides a notes input paired with a history box. It has the same prompt, required-marker and
 * focus-loss validation behaviour as the multi-line text control. SetFieldInformation also stores
 * a notes field whose populateList text fills the history box.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;

namespace UserControls
{
    public partial class NotesControl : UserControl
    {
        public NotesControl()
        {
            this.InitializeComponent();
        }

        public string Prompt
        {
            get { return PromptControl.Text; }
            set
            {
                PromptControl.Text = value;
                PromptControl.Visibility = (string.IsNullOrEmpty(value)) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool Required
        {
            get { return false; }
            set { RequiredMarker.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool RequiredDone
        {
            get { return false; }
            set { RequiredMarker.Opacity = value ? 0.5 : 1.0; }
        }

        public String Text
        {
            get { return TheTextBox.Text; }
            set { TheTextBox.Text = value; }
        }

        public Func<bool> FieldChanged = null; //true if the value of this is acceptable (to leave the required marker in a fixed state)

        private void TheTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (FieldChanged != null)
            {
                bool bValid = FieldChanged();
                // Set from the callback on every focus loss; without a callback, nothing changes.
                RequiredDone = bValid;
            }
        }

        /// <summary>
        /// Its populateList result fills TheHistoryBox; it stays null until SetFieldInformation
        /// supplies a field.
        /// </summary>
        ElreTro.NotesElreTroField m_NotesField;
        public void FillList()
        {
            // With no field, the history box keeps whatever text it already has.
            if (m_NotesField == null)
                return;

            // Replaces the whole history text rather than appending, so repeated calls show only
            // the latest list.
            TheHistoryBox.Text = m_NotesField.populateList();
        }

        public void SetFieldInformation(ElreTro.NotesElreTroField Field)
        {
            m_NotesField = Field;

            // Passing null clears the stored field but leaves the history box showing its previous
            // text.
            if (m_NotesField != null)
                FillList();
        }
    }
}
