using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using ElreTro;
using Windows.UI.Xaml.Media.Imaging;
using System.Threading.Tasks;


namespace UserControls
{
    public sealed partial class RepeatingSequencePopup : UserControl
    {
        private ElreTroField m_ListField = null;
        private ElreTroField m_FirstRSField = null;
        private Action m_OnAddItemAction = null;

		public RepeatingSequencePopup()
        {
            this.InitializeComponent();
        }

		public RepeatingSequencePopup(string Title, ElreTroField Field, Action OnAddItemAction)
		{
			this.InitializeComponent();

			this.SetFieldInformation(Title, Field, OnAddItemAction);
		}

		private void ClearPageContents()
		{
			// clear the controls
			this.ContentPanel.Children.Clear();
		}

		private void SetFieldInformation(string Title, ElreTroField ListField, Action OnAddItemAction)
		{
			// clean up before we draw
			this.ClearPageContents();

			m_ListField = ListField;
            m_OnAddItemAction = OnAddItemAction;

			this.TheTitle.Text = ElreTro.StringUtils.removeTrailingColon(Title);

			ElreTro.RepeatingSequence RepSeq = ListField.getRepeatingSequence();
			if (RepSeq == null)
			{
#if DEBUG
				ElreTro.App.application.AppendDebugStatus("could not retrieve repeating sequence for async list");
#endif
				return;
			}

            // find the group that has all the fields needed to add a new entry
			m_FirstRSField = null;
			for (int i = 0; i < RepSeq.getNumberOfGroups(); i++)
			{
				ElreTroFieldGroup g = RepSeq.getGroup(i);
				for (int j = 0; j < g.size(); j++)
				{
					ElreTroField f = g.getField(j);

					// make sure this is a fresh field with no default value
					f.reset();

                    if (m_FirstRSField == null)
                    {
                        m_FirstRSField = f;
                    }

					WinRTElreTroField WinRTField = (WinRTElreTroField) f;
					FrameworkElement ThisFE = WinRTField.getView(false);
					if (ThisFE != null)
					{
                        if (ThisFE is SingleLineTextControl)
                        {
                            ((SingleLineTextControl)ThisFE).IsDarkTheme = false;
                        }
                        else if (ThisFE is EmailEntryControl)
                        {
							((EmailEntryControl)ThisFE).IsDarkTheme = false;
                        }

						this.ContentPanel.Children.Add(ThisFE);
                        f.VisualParent = this.ContentPanel;
					}
				} // end for group members (fields)
			} // end for each group

            // assuming we found fields to add
			if (m_FirstRSField != null)
            {
                // set focus on the first of the new fields
                Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                    new Windows.UI.Core.DispatchedHandler(() =>
                    {
						m_FirstRSField.Focus(FocusState.Programmatic);
                    }));
            }
		}

        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            e.Handled = true;

            // steal focus so the soft keyboard hides
            // it is possible that one of the other fields was still
            // focused when the grid was tapped to dismiss the popup.
            Button hiddenButton = new Button();
            hiddenButton.Height = 0;
            hiddenButton.Width = 0;
            this.LayoutRoot.Children.Add(hiddenButton);
            hiddenButton.Focus(FocusState.Programmatic);
        }

        // this is called when the add/ok button is pressed.
        // we need to verify there are no required fields that are empty,
        // and other validation type stuff (like can't have two school executives, etc)
        private async Task<bool> AddSequenceCompleted()
        {
			// now let's make sure that the values they selected can be 
			// added to the multiselect without a warning. Check dups, repeating sequences, etc,
			// we need to make sure what they selected passes enough validation to be added
			// to the multiselect control's selected items array.
			ElreTro.RepeatingSequence RepSeq = m_ListField.getRepeatingSequence();
			if (RepSeq == null)
			{
				return true; // we must do nothing and just say this is completed
			}

			// build the string display, which might be a combination of parts if they
			// ask for the added item display mask
			string s = null;
			string emailFormat = m_ListField.getAttribute("emailFormat");
			if (emailFormat != null && emailFormat.Trim().ToLower().Equals("true"))
			{
				string name = RepSeq.getGroup(0).getField(0).getValueDisplay();
				string email = RepSeq.getGroup(0).getField(1).getValueDisplay();
				if (!string.IsNullOrEmpty(email))
				{
					if (!string.IsNullOrEmpty(name))
					{
						s = name.Trim() + " <" + email.Trim() + ">";
					}
					else
					{
						s = email.Trim();
					}
				}
			}
			else
			{
				s = RepSeq.getNewItemDisplay(m_ListField.getAttribute("repeatingSequenceValueMask"));
			}

			// only try to add if we have a stringthat at least can be shown to the user
			if (!string.IsNullOrEmpty(s))
			{
				// need to get current selections for later use
				string[] currentVals = m_ListField.getSelectedValues();
               
                // save the AsyncLists entry, which will set the value for the global async list
                // so that other fields can re-retrieve data
                long newId = ElreTro.AppSettings.GetGlobalRepeatingSequenceId();
                // don't really need XML, but save it anyway, who know if an AsyncList
                // from a previous search may need it
                string repSeqXml = RepSeq.doSave("add", newId);

				// now get the selected double click entries (could be ';' delimited)
				string newVal = m_ListField.getValueDisplay();

                // while we are trying to add the item, it might throw a
                // DuplicateEntryException. If it does, we'll ask the user to confirm
                // whether to use the existing entry or start over with a different entry.
                bool bWasDup = false;
                try
                {
                    // add the new val to the current selections. This will throw an exception if we are trying
                    // to add something that already exists (unless it has a unqiue value as well as label)
                    m_ListField.addItemToList(newId.ToString(), /* value */s, null, /*id */newId.ToString(), repSeqXml, false);

                    // IMPORTANT: make sure the in-memory choice set is updated for the custom list fields
                    m_ListField.updateChoiceSet();

                    // select the newly added entry
                    m_ListField.setValueFromDisplay(s, true);
                }
                catch (DuplicateEntryException)
                {
                    // we tried to add an entry that was already in the validItems stack
                    bWasDup = true;
                }

                // let's see if we should re-prompt them with the duplicate prompt
                if (bWasDup)
                {
                    List<string> buttons = new List<string>();
                    buttons.Add("Use Existing Entry");
                    buttons.Add("Change New Entry");
                    buttons.Add("Cancel");
                    int result = await MessageBox.Show(s, "This entry is already in the list. " +
                                                          "Would you like to use the entry that is already in the list, " +
                                                          "change your new entry, or cancel adding a new entry?", buttons);
                    if (result == 0)
                    {
                        // yes, they want the existing entry from the list
                        // so let's set the appropriate field's value to the already existing entry
                        m_ListField.setValueFromDisplay(s, true);

                        // NOTE: since we found an existing entry and are telling the calling
                        // method to close our popup, don't set the focus to the first
                        // new field (and we dont because we RETURN here).
                        return true;
                    }
                    else if (result == 2)
                    {
                        // they don't want to re-enter a new entry
                        return true;
                    }
                    // else
                    //    they want to add a new entry, do nothing so the new fields
                    //    remain. We'll just go back and show this popup again with a 
                    //    new set of fields
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }

            // set the focus to the first repeating field since we decided not to close
            // this page and return to the caller
            if (m_FirstRSField != null)
            {
                m_FirstRSField.Focus(FocusState.Programmatic);
            }
            return false;
        }

        private async void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // this will return TRUE if everything was good and we
            // want to clear the fields and close the popup
            bool bCloseAndReturnToList = await AddSequenceCompleted();

            // see if we should close the popup
            if (bCloseAndReturnToList)
            {
				// clean up the page
				this.ClearPageContents();

				// the top element of the usercontrol is the popup. Hide it (close it)
				if (this.Parent is Popup)
				{
					Popup ThePopup = (Popup)this.Parent;
					ThePopup.IsOpen = false;
				}

                // when we close the parent popup, we also need to 
                // notify the owner of the popup to dismiss itself, too                
                if (m_OnAddItemAction != null)
                {
                    m_OnAddItemAction();
                }
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // the top element of the usercontrol is the popup. Hide it (close it)
            if (this.Parent is Popup)
            {
                Popup ThePopup = (Popup)this.Parent;
                ThePopup.IsOpen = false;
            }

        }
    }
}
