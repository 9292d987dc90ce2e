/*
 * Shows the entries of a keyed list field in a list box, lets the user pick one entry or several,
 * and writes the choice back to the field. SetFieldInformation stores the field, title, popup and
 * selection mode, then calls FillList. FillList rebuilds the items on the main dispatcher through
 * AddSingleListItem and preselects entries that match the field's current value. User selection
 * reaches SelectionChanged, which passes the text to setValueFromDisplay and then calls
 * FieldChanged. The handler is detached while the code changes the selection itself, so rebuilds
 * do not write back to the field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Data.Xml.Dom;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.UI.ViewManagement;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using ElreTro;
using Windows.UI.Notifications;
using Windows.Networking.PushNotifications;
using Windows.ApplicationModel.Store;
using Windows.ApplicationModel.DataTransfer;
using Windows.Devices.Geolocation;
using Windows.Foundation.Diagnostics;
using Windows.Services.Maps;
using Windows.UI.Popups;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Automation;



// The User Control item template is documented at http://go.microsoft.com/fwlink/?LinkId=234236

namespace UserControls
{
    public sealed partial class SingleListControl : UserControl
    {
        /// <summary>
        /// The item added with index 0. ScrollToTop uses it as its scroll target; AddSingleListItem
        /// and AddMultiListItem set it.
        /// </summary>
        Object FirstObject = null;
        /// <summary>
        /// The first item found to match the field's value. FillList and SelectItems reset it, and
        /// it is used as the target when scrolling to the selection.
        /// </summary>
        Object FirstSelectedObject = null;
        private string ListTitle = "";
        /// <summary>
        /// The field whose list is shown and which receives changes. It stays null until
        /// SetFieldInformation runs, and the button handlers use it without a null check.
        /// </summary>
        ElreTroField m_ListField = null;
        /// <summary>
        /// When set, closing the list closes this popup directly; when null, CloseThisList searches
        /// the visual parents for a Popup.
        /// </summary>
        Popup PopupContainer = null;
        private bool _IsFooterVisible = true;
        /// <summary>
        /// Sets the selection mode and item container style, picks a joined string or a single
        /// Original as the value written back, and decides whether a tap closes the list.
        /// </summary>
        private bool m_bMultipleSelection = false;

        public Func<bool> FieldChanged = null;

        /// <summary>
        /// Used by XAML. Until SetFieldInformation is called, FillList() does nothing because no
        /// field is stored.
        /// </summary>
        public SingleListControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The getter returns the stored flag rather than reading PopupAppBar's actual visibility.
        /// </summary>
        public bool IsFooterVisible
        {
            get { return _IsFooterVisible;  }
            set {
                _IsFooterVisible = value;
                PopupAppBar.Visibility = value ? Windows.UI.Xaml.Visibility.Visible : Windows.UI.Xaml.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Passes a null container, so closing falls back to searching the parent chain for a
        /// Popup.
        /// </summary>
        public SingleListControl(string Title, ElreTroField ListField, bool bMultipleSelection)
        {
            this.InitializeComponent();
            SetFieldInformation(Title, ListField, null, bMultipleSelection);
        }

        /// <summary>
        /// Nothing is queued if the list is empty at call time. The queued work updates layout
        /// first so that a container can exist, scrolls to FirstObject, then scrolls to its
        /// container if one has been created.
        /// </summary>
        public void ScrollToTop()
        {
            if (TheList.Items.Count > 0)
            {
                CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                () =>
                {
                    TheList.UpdateLayout();
                    TheList.ScrollIntoView(FirstObject);
                    var item = (ListBoxItem)TheList.ContainerFromItem(FirstObject);
                    if (item != null)
                        TheList.ScrollIntoView(item);
                });
            }
        }
        /// <summary>
        /// Stores the state before filling because FillList and the handlers read those fields.
        /// Example: actions addNew, selectChoiceSet, selectChoiceSet give choices 2, so AddButton
        /// and the three choice-set controls are shown. With only one selectChoiceSet, the
        /// choice-set controls stay collapsed.
        /// </summary>
        public void SetFieldInformation(string Title, ElreTroField ListField, Popup Container, bool bMultipleSelection)
        {
            PopupContainer = Container;
            m_ListField = ListField;
            ListTitle = Title;
            m_bMultipleSelection = bMultipleSelection;
            // FillList applies the container style again when it rebuilds, so skipping this when
            // TheList is null loses nothing at fill time.
            if (TheList != null)
            {
                TheList.SelectionMode = m_bMultipleSelection ? SelectionMode.Multiple : SelectionMode.Single;
                TheList.ItemContainerStyle = (Style)Application.Current.Resources[m_bMultipleSelection ? "ListBoxMultilineMultiselectItem" : "ListBoxMultilineItem"];
            }
            FillList(ListField);
            int nActions = 0;
            bool bAddNew = false;
            bool bChoices = false;
            int choices = 0;
            // Each action is a string array: element 0 is its kind and element 1 its label.
            var Actions = ListField.getAdditionalActions(true);
            if (Actions != null)
            {
                foreach (string[] act in Actions)
                {
                    nActions++;
                    if (act[0] == "addNew")
                        bAddNew = true;
                    else if (act[0] == "selectChoiceSet")
                        choices++;
                }
            }
            // Switching only makes sense with at least two choice sets, so a single set hides the
            // controls.
            bChoices = choices > 1;
            AddButton.Visibility = bAddNew ? Visibility.Visible : Visibility.Collapsed;
            ListContent.Visibility = bChoices ? Visibility.Visible : Visibility.Collapsed;
            MenuButton.Visibility = bChoices ? Visibility.Visible : Visibility.Collapsed;
            NextButton.Visibility = bChoices ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// This routine is used to filter the contents of the listbox based on the user's text search box.
        /// </summary>
        /// <param name="FilterString"></param>
        private void FilterList(string FilterString)
        {
            if (TheList == null)
                return;
            var qty = TheList.Items.Count;
            for (var i = 0; i < qty; i++)
            {
                ListBoxItem item = null;
                string content = "";

                item = (ListBoxItem)TheList.ContainerFromIndex(i);
                if (item != null)
                {
                    content = item.Content.ToString();
                    if (String.IsNullOrEmpty(FilterString) || 
                        (content.IndexOf(FilterString, StringComparison.OrdinalIgnoreCase) >= 0 ))
                    {
                        item.Visibility = Visibility.Visible;
                    }
                    else 
                        item.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Handle a change in the filter text
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchText_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Filters against the whole current text each time, so shortening the text brings
            // hidden items back.
            FilterList(SearchText.Text);
        }
        /// <summary>
        /// Routine to control the creation of a multiple selection list
        /// </summary>
        /// <param name="Item"></param>
        /// <param name="Index"></param>
        public void AddMultiListItem(string Item, int Index)
        {
            if (TheList == null)
                return;
            // Index 0 marks the start of a new list and records this item as the ScrollToTop
            // target.
            if (Index == 0)
            {
                TheList.UpdateLayout();
                TheList.ScrollIntoView(null);
                FirstObject = Item;
            }
            TheList.Items.Add(Item);
            if (Index == 0)
            {
                TheList.UpdateLayout();
                TheList.ScrollIntoView(Item);
                FirstObject = Item;
            }
        }
        public void AddMultiListSelectedItem(string Item)
        {
            if (TheList == null)
                return;

            // Selects by equality with the string, so Item must equal a string added by
            // AddMultiListItem.
            TheList.SelectedItems.Add(Item);
        }
        /// <summary>
        /// Routine to create the single selection listbox.
        /// </summary>
        /// <param name="Value"></param>
        /// <param name="Index"></param>
        /// <param name="Selections"></param>
        /// <returns></returns>
        public MultilineListboxItem AddSingleListItem(string Value, int Index, List<string> Selections)
        {
            // Returns null without adding anything when TheList is missing; callers get the
            // created item otherwise.
            if (TheList == null)
                return null;
            MultilineListboxItem item = new MultilineListboxItem();
            item.Original = Value;
            // Splits at the first newline: "Red\nwarm" gives Title "Red" and SubTitle "warm". The
            // test is ind > 0, so a newline at position 0 leaves the whole text as Title. Original
            // keeps the full text for matching and writing back.
            int ind = Value.IndexOf('\n');
            if (ind > 0)
            {
                item.Title = Value.Substring(0, ind);
                item.SubTitle = Value.Substring(ind + 1);
            }
            else
            {
                item.Title = Value;
            }
            TheList.Items.Add(item);
            if (Index == 0)
            {
                FirstObject = item;
            }
            // In single mode SelectedIndex = Index only works if Index is the item's position in
            // Items; FillList passes a counter that starts at 0 after Clear.
            if (Selections.Contains(Value))
            {
                if (m_bMultipleSelection)
                {
                    TheList.SelectedItems.Add(item);
                }
                else
                {
                    TheList.SelectedIndex = Index;
                }
                if (FirstSelectedObject == null)
                    FirstSelectedObject = item;
            }
            // A scroll is queued for each item added once any match exists, so the queued scrolls
            // keep landing on the same first match.
            if (FirstSelectedObject != null)
            {
                CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                () =>
                {
                    TheList.UpdateLayout();
                    TheList.ScrollIntoView(FirstSelectedObject);
                });
            }
            return item;
        }
        /// <summary>
        /// For multiple list boxes, select the indicated items.
        /// </summary>
        /// <param name="Values"></param>
        public void SelectItems(string Values)
        {
            // Values is parsed with getValueList. All the work is queued on the dispatcher with
            // the handler detached, so this programmatic selection is not written back to the
            // field. Single mode stops at the first match and stores its container, not the item.
            if (TheList == null)
                return;
            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                () =>
                {
                    ScrollToTop();
                    TheList.SelectionChanged -= OnSelectionChanged;
                    var i = ElreTroField.getValueList(Values);
                    FirstSelectedObject = null;
                    if (m_bMultipleSelection)
                    {
                        TheList.SelectedItems.Clear();
                    }
                    else
                    {
                        TheList.SelectedIndex = -1;
                    }
                    int index = 0;
                    foreach (MultilineListboxItem item in TheList.Items)
                    {
                        if (i.Contains(item.Original))
                        {
                            if (m_bMultipleSelection)
                            {
                                TheList.SelectedItems.Add(item);
                                if (FirstSelectedObject == null)
                                    FirstSelectedObject = item;
                            }
                            else
                            {
                                TheList.SelectedIndex = index;
                                FirstSelectedObject = (ListBoxItem)TheList.ContainerFromIndex(index);
                                break;
                            }
                        }
                        index++;
                    }
                    TheList.SelectionChanged += OnSelectionChanged;
                });

            // This runs when SelectItems is called, before the queued work above, so it sees the
            // FirstSelectedObject left by an earlier fill or selection.
            if (FirstSelectedObject != null)
            {
                CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                () =>
                {
                    TheList.UpdateLayout();
                    TheList.ScrollIntoView(FirstSelectedObject);
                });
            }
        }
        /// <summary>
        /// The routine to fill the list box with the associated field
        /// </summary>
        public void FillList()
        {
            // Reloads from the stored field and does nothing before SetFieldInformation.
            if (m_ListField != null)
            {
                FillList(m_ListField);
            }
        }
        private void FillList(ElreTroField ListField)
        {
            List<string> ListContents = null;
            // Only KeyedList fields can fill the list; other fields and a null entry list leave
            // the current items in place.
            if (ListField != null && ListField is ElreTro.KeyedList)
            {
                ListContents = (ListField as ElreTro.KeyedList).populateList();
            }
            else
                return;
            if (ListContents == null)
                return;

            // The field's current value, split into a list, decides which new items start
            // selected.
            var Selections = ElreTroField.getValueList(ListField.getValue());


            CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal,
                new DispatchedHandler(
                () =>
            {
                // Counts only selectChoiceSet actions and stops at the one whose position among
                // choice sets equals the selected index. It shows that action's label and names
                // NextButton after the following action, wrapping to actions[0]. Example: three
                // choice-set actions with 2 selected gives i = 2 = Count - 1, so the name comes
                // from actions[0][1].
                if ((ListField as KeyedIndexedList).getChoiceSetCount() > 1)
                {
                    var actions = ListField.getAdditionalActions(true);
                    // With no actions the whole queued rebuild returns early, so the items are not
                    // refreshed.
                    if (actions == null)
                        return;
                    int selected = ListField.getSelectedAdditionAction();
                    int i = 0;
                    foreach (string[] act in actions)
                    {
                        if (act[0] == "selectChoiceSet")
                        {
                            if (i == selected)
                            {
                                ListContentText.Text = act[1];
                                if (i == actions.Count - 1)
                                {
                                    NextButton.SetValue(AutomationProperties.NameProperty, actions[0][1]);
                                    break;                                }
                                else
                                    {
                                        NextButton.SetValue(AutomationProperties.NameProperty, actions[i + 1][1]);

                                        break;
                                    }
                            }
                            i++;
                        }
                    }
                }
                // Detaching stops Clear and preselection from reaching SelectionChanged and
                // rewriting the field; the handler is reattached after the loop.
                TheList.SelectionChanged -= OnSelectionChanged;
                TheList.Items.Clear();
                // Reset here so the first match among the new items becomes the scroll target.
                FirstSelectedObject = null;
                TheList.Style = (Style)Application.Current.Resources["FormListBoxStyle"];
                TheList.ItemContainerStyle = (Style)Application.Current.Resources[m_bMultipleSelection ? "ListBoxMultilineMultiselectItem" : "ListBoxMultilineItem"];
                int index = 0;
                foreach (string str in ListContents)
                {
                    // Only the part before the first '|' is shown and matched: "Apple|A1" becomes
                    // "Apple".
                    var split = str.Split(new char[] { '|' });
                    string value = split[0];
                    AddSingleListItem(value, index, Selections);
                    index++;
                }
                TheList.SelectionChanged += OnSelectionChanged;
            }));
        }

        /// <summary>
        /// This is the only handler attached and detached around programmatic changes, which keeps
        /// field updates limited to user actions.
        /// </summary>
        private void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            SelectionChanged();
        }

        private void MultipleSelectionChanged(object sender, RoutedEventArgs e)
        {
        }

        private void SingleSelectionChanged(object sender, RoutedEventArgs e)
        {
        }

        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            if (TheList == null)
                return;
            // Fixes the width at its current actual size so that collapsing items during filtering
            // does not shrink the list.
            TheList.Width = TheList.ActualWidth;
            TheList.MinWidth = TheList.ActualWidth;
            // Toggles the search box and moves focus into the text box when it opens.
            if (SearchBox.Visibility == Visibility.Collapsed)
            {
                SearchBox.Visibility = Visibility.Visible;
                SearchText.Focus(FocusState.Programmatic);
            }
            else
                SearchBox.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Prefers the stored popup and otherwise closes the nearest Popup ancestor. e may be null,
        /// and it is marked handled only when a popup was closed.
        /// </summary>
        private void CloseThisList(TappedRoutedEventArgs e)
        {
            if (PopupContainer != null)
            {
                PopupContainer.IsOpen = false;
                if (e!= null)
                    e.Handled = true;
            }
            else
            {
                FrameworkElement Par = (FrameworkElement)this.Parent;
                while (Par != null && !(Par is Popup))
                {
                    Par = (FrameworkElement)Par.Parent;
                }
                if (Par is Popup)
                {
                    (Par as Popup).IsOpen = false;
                    if (e != null)
                        e.Handled = true;
                }
            }
        }
        private void SelectionChanged()
        {
            if (TheList == null)
                return;
            if (m_ListField != null)
            {
                // Example: selected items "A" and "B" give "A;B". Only MultilineListboxItem
                // entries are joined, using their ToString text. The handler is detached around
                // setValueFromDisplay so that selection changes made while the field takes the
                // value do not re-enter here.
                if (m_bMultipleSelection)
                {
                    string str = "";
                    foreach (Object obj in TheList.SelectedItems)
                    {
                        if (obj is MultilineListboxItem)
                        {
                            if (!String.IsNullOrEmpty(str))
                                str += ';';
                            str += obj.ToString();
                        }
                    }
                    TheList.SelectionChanged -= OnSelectionChanged;
                    m_ListField.setValueFromDisplay(str, true);
                    TheList.SelectionChanged += OnSelectionChanged;
                }
                else
                {
                    if (TheList.SelectedItem != null && TheList.SelectedItem is MultilineListboxItem)
                        m_ListField.setValueFromDisplay((TheList.SelectedItem as MultilineListboxItem).Original, true);
                }
                // Runs in both modes, including single mode with nothing selected, after the value
                // has been written.
                m_ListField.FieldChanged();
            }
        }

        private void TheList_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Multiple selection keeps the list open for more picks; in single mode a tap closes
            // it after the selection has been taken.
            if (m_bMultipleSelection)
                return;
            if (TheList == null)
                return;

            e.Handled = true;
            CloseThisList(e);
        }
        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Marks the tap as handled so it stops routing to elements above the grid.
            e.Handled = true;
        }
        public void SelectItem(string StringSelection)
        {
            // Assigns a string, so only an item equal to that string can become selected.
            TheList.SelectedItem = StringSelection;
        }
        // Buttons

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Default label used when no addNew action supplies one; the first addNew action's
            // label wins.
            string S = "Add New Entry";
            var Actions = m_ListField.getAdditionalActions(true);
            if (Actions != null)
            {
                foreach (string[] act in Actions)
                {
                    if (act[0] == "addNew")
                    {
                        S = act[1];
                        break;
                    }
                }
            }

            (Application.Current as App).ShowRepeatingSequenceBox(S, m_ListField, OnAddItemAction);
        }
        private void OnAddItemAction()
        {
            // Reloads after the add box finishes so that the new entry appears in the list.
            FillList(m_ListField);
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).ShowListChoicesBox(ListTitle, m_ListField, this);

        }

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            // The list is rebuilt only when selectNextChoiceSet reports that the set changed.
            if (m_ListField != null && m_ListField is KeyedIndexedList)
            {
                if ((m_ListField as KeyedIndexedList).selectNextChoiceSet())
                    FillList();
            }
        }
    }
}
