/*
 * Presents a yes/no question as two check boxes that act as an exclusive pair over a three-state
 * value, which starts unset. Checking a box calls SetValue(Tristate), which stores the value and
 * syncs both boxes with their handlers detached. It then runs the FieldChanged callback, whose
 * result sets the required marker's opacity. Unchecking the only checked box re-checks it, so once
 * chosen the answer can be switched but not cleared by clicking. Prompt and Required show or
 * collapse the prompt text and the required marker.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

// The User Control item template is documented at http://go.microsoft.com/fwlink/?LinkId=234236

namespace UserControls
{
    public sealed partial class YesNoCheckControl : UserControl
    {
        // Three states for value
        public enum Tristate : byte
        {
            /// <summary>
            /// Null is the default of the Value field, so before any SetValue call IsYes, IsNo and
            /// IsSet are all false.
            /// </summary>
            Null = 0x00,
            Yes = 0x01,
            No = 0x02
        };
        /// <summary>
        /// The registered default labels are Yes and No; the constructor also makes the control its
        /// own DataContext, so its content binds against these properties.
        /// </summary>
        static public readonly DependencyProperty YesStringProperty =
          DependencyProperty.Register("YesString", typeof(string), typeof(YesNoCheckControl), new PropertyMetadata("Yes"));
        static public readonly DependencyProperty NoStringProperty =
          DependencyProperty.Register("NoString", typeof(string), typeof(YesNoCheckControl), new PropertyMetadata("No"));

        private Tristate Value;
        /// <summary>
        /// Optional callback run after each user choice; a true result marks the required field as
        /// done.
        /// </summary>
        public Func<bool> FieldChanged;
        public YesNoCheckControl()
        {
            this.InitializeComponent();
            this.DataContext = this;
            YesString = "Yes";
            NoString = "No";
        }
        string YesString  {
            get { return (string)this.GetValue(YesStringProperty); }
            set { this.SetValue(YesStringProperty, value); }
        }
        string NoString  {
            get { return (string)this.GetValue(NoStringProperty); }
            set { this.SetValue(NoStringProperty, value); }
        }
        public void setYesNoText(string yes, string no)
        {
            YesString = yes; NoString = no;
        }
        /// <summary>
        /// This overload takes a Tristate, so it does not clash with the
        /// DependencyObject.SetValue(DependencyProperty, object) form used by the label property
        /// setters.
        /// </summary>
        public void SetValue(Tristate NewValue)
        {
            Value = NewValue;
            // Change Events firing when set too
            YesCheckBox.Checked -= new RoutedEventHandler(YesCheckBox_Checked);
            YesCheckBox.Unchecked -= new RoutedEventHandler(YesCheckBox_Unchecked);
            NoCheckBox.Checked -= new RoutedEventHandler(NoCheckBox_Checked);
            NoCheckBox.Unchecked -= new RoutedEventHandler(NoCheckBox_Unchecked);
            // For example, SetValue(Tristate.Yes) checks Yes and unchecks No; with handlers
            // attached, unchecking No would run NoCheckBox_Unchecked and checking Yes would
            // re-enter SetValue.
            YesCheckBox.IsChecked = IsYes;
            NoCheckBox.IsChecked = IsNo;
            YesCheckBox.Checked += new RoutedEventHandler(YesCheckBox_Checked);
            YesCheckBox.Unchecked += new RoutedEventHandler(YesCheckBox_Unchecked);
            NoCheckBox.Checked += new RoutedEventHandler(NoCheckBox_Checked);
            NoCheckBox.Unchecked += new RoutedEventHandler(NoCheckBox_Unchecked);

        }
        public bool IsYes {
            get { return Value == Tristate.Yes; } 
            // The empty setter ignores assignments; the value is derived only from Value.
            private set {}
        }

        public bool IsNo {
            get { return Value == Tristate.No; }
            private set { }
        }

        public bool IsSet {
            get { return Value != Tristate.Null; }
            private set { }
        }
        void UpdateFieldChanged()
        {
            if(FieldChanged != null) {
                bool done = FieldChanged();
                if (done) { RequiredDone = true; } else RequiredDone = false;
            }
        }
        private void YesCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetValue(Tristate.Yes);
            UpdateFieldChanged();
        }

        private void NoCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            SetValue(Tristate.No);
            UpdateFieldChanged();
        }
        // Unchecked Event
        private void YesCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // This runs after a user click clears the checked box. Neither box is then checked, so
            // the box is checked again, which raises Checked and calls SetValue and FieldChanged
            // once more with the same answer.
            if (YesCheckBox.IsChecked != true && NoCheckBox.IsChecked != true)
            {
                YesCheckBox.IsChecked = true;
            }
        }

        private void NoCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (YesCheckBox.IsChecked != true && NoCheckBox.IsChecked != true)
            {
                NoCheckBox.IsChecked = true;
            }
        }
        // Extra
        public string Prompt
        {
            get { return PromptControl.Text; }
            set
            {
                PromptControl.Text = value;
                // Null or empty prompt text collapses the prompt so it takes no layout space.
                PromptControl.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public bool Required {
            get { return false;  }
            set {
                // Only the marker's visibility changes; nothing else records the Required value.
                RequiredMarker.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public bool RequiredDone
        {
            get { return false; }
            set
            {
                // A done field dims the marker to half opacity; otherwise it stays fully opaque.
                RequiredMarker.Opacity = value ? 0.5 : 1;
            }
        }

    }
}
