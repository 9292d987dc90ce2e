/*
 * Presents a yes/no choice as a list box selection, where index 0 means yes and any other index
 * means no, including no selection. It also holds an NA visibility value that raises
 * PropertyChanged so bound views update; it starts collapsed.
 */
using System.ComponentModel;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

// The User Control item template is documented at http://go.microsoft.com/fwlink/?LinkId=234236

namespace UserControls
{
    public partial class YesNoChecks : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public YesNoChecks()
        {
            this.InitializeComponent();
            NaVisible = Visibility.Collapsed;
        }
        // NA State
        private Visibility _NaVisible;
        public Visibility NaVisible
        {
            get { return _NaVisible; }
            set { 
                _NaVisible = value;
                if (PropertyChanged != null)
                {
                    // The event is raised on every assignment, even when the value does not
                    // change.
                    PropertyChanged(this, new PropertyChangedEventArgs("NaVisible"));
                }
            }
        }
        public bool Yes
        {
            get { return ListBoxControl.SelectedIndex == 0; }
            // Setting Yes to false selects index 1, the second list item.
            set { ListBoxControl.SelectedIndex = value ? 0 : 1; }
        }
        public bool No
        {
            // No is the negation of Yes, so with no item selected (index -1) No reads true.
            get { return !Yes;  }
            set { Yes = !value; }
        }

        private void MouseDown(object sender, RoutedEventArgs e)
        {

        }
    }
}
