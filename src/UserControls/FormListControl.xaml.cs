using System;
using System.Collections.Generic;
using System.Linq;
using Windows.ApplicationModel.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using ElreTro;
using Windows.System;
using Windows.UI.Input;
using Windows.UI;

namespace UserControls
{
	public sealed partial class FormListControl : UserControl
	{
        public FormListControl()
		{
			InitializeComponent();
            // A transparent rather than null background lets the panel receive taps in its empty
            // areas.
            ListPanel.Background = new SolidColorBrush(Colors.Transparent);
		}
        public string Prompt
        {
            get
            {
                return PromptControl.Text;
            }
            set
            {
                PromptControl.Text = value;
                PromptControl.Visibility = string.IsNullOrEmpty(value) ? Windows.UI.Xaml.Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool Required
        {
            get 
            {
                // Write-only in effect: the getter always reports false whatever was set.
                return false;
            }
            set 
            {
                RequiredMarker.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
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
                // A satisfied required field keeps its marker but dims it to half opacity.
                RequiredMarker.Opacity = value ? 0.5 : 1;
            }
        }

        // this is here as a dummy so that the CalcTextWidth algorithm will have something to populate.
        public string Text
        {
            get 
            {
                return null;
            }
            set 
            {
            }
        }

        private ElreTroField m_ListField;

        public RoutedEventHandler OnClick;

        public void SetFieldInformation(string Title, ElreTroField ListField)
        {
            m_ListField = ListField;
            FillList(ListField);
        }
        // List handling

        private async void Tile_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (sender is FormTileControl)
            {
                long Id = ((FormTileControl)sender).FormId;

                // The wait screen is only cleared here when the load fails; after a successful
                // load it is left up, so whatever shows the loaded form is expected to take it
                // down.
                m_ListField.ShowWaitScreen("Loading Call Report...", true);
                bool Done = await ElreTroForm.DoLoadForm(Id, ((FormTileControl)sender).ForceTitle, ((FormTileControl)sender).ForceDescription, ((FormTileControl)sender).TaskId);

                if (!Done)
                {
                    m_ListField.ShowWaitScreen("", false);
                }
            }
        }

        public void FillList()
        {
            // Does nothing until SetFieldInformation has supplied a field.
            if (m_ListField != null)
            {
                FillList(m_ListField);
            }
        }
        private void FillList(ElreTroField ListField)
        {
            List<string> ListContents = null;
            // Only a KeyedList can provide entries; any other field, or a null list, leaves the
            // panel as it was.
            if ((ListField != null) && ListField is KeyedList)
            {
                // this is used to populate the different ElreTro form lists
                ListContents = ((KeyedList)ListField).populateList();
            }
            else
            {
                return;
            }
            if (ListContents == null)
            {
                return;
            }
            // OK: load the stuff to show
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, new Windows.UI.Core.DispatchedHandler(() =>
            {

                FormStore frmStore = new FormStore();
                List<FormIndexCrossReference> FicrList = frmStore.GetCrossReferenceList();

                // Clearing first keeps repeated fills from stacking tiles.
                ListPanel.Children.Clear();
                foreach (string Content in ListContents)
                {
                    // Ok: I guess since I have a copy of the data here, I could
                    // simply rip out the title and dexcription here, but I have it there, so why not use it

                    string[] Splitter = Content.Split('|');
                    long Id;
                    // Entries whose first field is not a number are skipped, as are ids with no
                    // match in the cross-reference list, so the panel can show fewer tiles than
                    // the list has entries.
                    if (Int64.TryParse(Splitter[0], out Id))
                    {
                        foreach (FormIndexCrossReference Ficr in FicrList)
                        {
                            if (Ficr.Id == Id)
                            {
                                string DispTitle = Ficr.Title;
                                string DispDescription = Ficr.Description;

                                string ForceTitle = null;
                                string ForceDescription = null;
                                string TaskId = null;

                                // Ok, here we know that the index entry points at an instance of whatever
                                // we were given.  FIgure out the displayable title and the description
                                // note that if we see more than 3 entries in the list, then we can assume that
                                // this is a call report from a linked link list, and as such has a new title
                                // and description we need to use
                                if (Splitter.Length >= 4)
                                {
                                    if (!string.IsNullOrEmpty(Splitter[1]))
                                    {
                                        DispTitle = Splitter[1];
                                        ForceTitle = Splitter[1];
                                    }
                                    if (!string.IsNullOrEmpty(Splitter[2]))
                                    {
                                        DispDescription = Splitter[2];
                                        ForceDescription = Splitter[2];
                                    }
                                    TaskId = Splitter[3];
                                }
                                if (!string.IsNullOrEmpty(DispDescription))
                                {
                                    DispTitle = DispTitle + "\n" + DispDescription;
                                }
                                AddSingleListItem(DispTitle, Ficr.Id, ForceTitle, ForceDescription, TaskId, null);
                                // Only the first cross-reference with a matching id is used, so
                                // duplicate ids in that list never produce duplicate tiles.
                                break;
                            }
                        }
                    }
                }

            }));
        }

        private FormTileControl AddSingleListItem(string Title, long FormId, string ForceTitle, string ForceDescription, string TaskId, string ImageSource)
        {
            FormTileControl Tile = new FormTileControl(Title, FormId, ForceTitle, ForceDescription, TaskId, ImageSource);
            Tile.Tapped += Tile_Tapped;
            ListPanel.Children.Add(Tile);
            return Tile;
        }

        // Make sure tapping on the active form does not toggle the list open

        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void KillFocus_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Moves focus to the zero-sized button so whichever control had focus loses it.
            FakeButton.Focus(FocusState.Programmatic);
            e.Handled = true;
        }
    }
}
