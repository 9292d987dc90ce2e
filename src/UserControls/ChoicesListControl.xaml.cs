/*
 * Shows the choice sets of a keyed list field as a pick list inside a popup, lets the user filter
 * it by text, and closes the popup when the list is tapped. FillList reads rows from
 * getAdditionalActions and keeps only the "selectChoiceSet" rows. It then rebuilds TheList on the
 * UI dispatcher through AddSingleListItem and preselects the row whose position matches the
 * field's current selection. A new selection goes through SelectionChanged to selectChoiceSet on a
 * KeyedIndexedList field. When that returns true, the parent SingleListControl refills, so
 * SetFieldInformation must have stored the field, popup and parent first.
 */
using ElreTro;
using System;
using System.Collections.Generic;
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
    public sealed partial class ChoicesListControl : UserControl
    {
        /// <summary>
        /// The item added at index 0 by AddSingleListItem; ScrollToTop scrolls to it.
        /// </summary>
        private Object FirstObject;
        /// <summary>
        /// The first item added as selected; FillList resets it to null before a rebuild so
        /// scrolling targets an item of the new list.
        /// </summary>
        private Object FirstSelectedObject;
        private ElreTroField m_ListField;
        private Popup PopupContainer;
        public Func<Boolean> FieldChanged;
        private SingleListControl ParentListControl;
        /// <summary>
        /// Position among the choice-set rows that was selected when the list was last filled, or
        /// -1 before any fill; SelectionChanged ignores a selection equal to it.
        /// </summary>
        private int InitialSelection=-1;
        private Boolean _IsFooterVisible;
        /// <summary>
        /// Setting this also shows or collapses PopupAppBar, so the flag and the bar stay in step.
        /// </summary>
        public Boolean IsFooterVisible {
            get { return _IsFooterVisible; }
            set { 
                _IsFooterVisible = value;
                PopupAppBar.Visibility=(value)?Visibility.Visible:Visibility.Collapsed;
            }
        }
        public ChoicesListControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// With no popup or parent given, closing has to search up the Parent chain, and selection
        /// changes refill no parent.
        /// </summary>
        public ChoicesListControl(String Title,ElreTroField ListField)
        {
            this.InitializeComponent();
            SetFieldInformation(Title, ListField, null,null);
        }
        public void ScrollToTop()
        {
            if (TheList.Items.Count>0) {                
                // The scroll is queued on the dispatcher so it runs after pending layout. It tries
                // the data item first, then its container if one has been created.
                Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
            () =>
            {
                        TheList.UpdateLayout();
                        TheList.ScrollIntoView(FirstObject);
                        ListBoxItem item= (ListBoxItem) TheList.ContainerFromItem(FirstObject);
                        if (item != null) {
                            TheList.ScrollIntoView(item);
                        }
            });
            }
        }

        /// <summary>
        /// The popup and parent control are kept for later use by CloseThisList and
        /// SelectionChanged.
        /// </summary>
        public void SetFieldInformation(String Title,ElreTroField ListField,Popup Container,SingleListControl ListControl) {
            PopupContainer = Container;
            m_ListField = ListField;
            ParentListControl = ListControl;
            if (TheList != null) {
                   TheList.SelectionMode=SelectionMode.Single;
                TheList.ItemContainerStyle = (Windows.UI.Xaml.Style) Windows.UI.Xaml.Application.Current.Resources["ListBoxMultilineItem"]; 
            }
            FillList(ListField);
        }

        private void FilterList(String FilterString){
            if (TheList == null)
            {
                return;
            }
            int NumItems = TheList.Items.Count;
            for (int i = 0; i < NumItems; i++)
            {
                ListBoxItem Item = null;
                string StringContent = "";

                // Only items that have a container can be hidden; indexes without one return null
                // and are skipped. Matching is a case-insensitive substring test in the current
                // culture, and an empty filter shows every item; for example, "ab" keeps "Cab".
                Item = (ListBoxItem)TheList.ContainerFromIndex(i);
                if (Item != null) {
                    StringContent = Item.Content.ToString();
                    if ((String.IsNullOrEmpty(FilterString)) || (StringContent.IndexOf(FilterString, StringComparison.CurrentCultureIgnoreCase) >= 0))
                    {
                        Item.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        Item.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        private void SearchText_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Every time the search box raises this event, its whole current text is applied again
            // as the filter.
            FilterList(SearchText.Text);
        }

        public void AddMultiListSelectedItem(String Item)
        {
            if (TheList == null)
            {
                return;
            }
            TheList.SelectedItems.Add(Item);
        }

        public MultilineListboxItem AddSingleListItem(String Value,int Index, Boolean bSelected)
        {
            if (TheList == null)
            {
                return null;
            }
            MultilineListboxItem NewItem = new MultilineListboxItem();
            NewItem.Original = Value;
            // For "Red\nDark shades" the Title is "Red" and the SubTitle is "Dark shades". A
            // newline at position 0 fails SplitIndex > 0, so the whole value becomes the Title.
            int SplitIndex = Value.IndexOf('\n');
            if (SplitIndex > 0)
            {
                NewItem.Title = Value.Substring(0, SplitIndex);
                NewItem.SubTitle = Value.Substring(SplitIndex + 1);
            }
            else
            {
                NewItem.Title = Value;
            }
            TheList.Items.Add(NewItem);
            if (Index == 0) {
                FirstObject = NewItem;
            }
            if (bSelected)
            {
                // The item at Index has just been added, so this index exists whenever Index
                // matches its position in Items, as it does when called from FillList.
                TheList.SelectedIndex = Index;
                if (FirstSelectedObject == null)
                {
                    FirstSelectedObject = NewItem;
                }
            }
            // Once a selected item exists, each later add queues another scroll back to that item.
            if (FirstSelectedObject!=null) {
                Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
        () =>
        {
            TheList.UpdateLayout();
                    TheList.ScrollIntoView(FirstSelectedObject);});

      }
            return NewItem;
        }
        public void FillList() 
        {
            if (m_ListField != null)
            {
                FillList(m_ListField);
            }
    }

        void FillList(ElreTroField ListField)
        {
            // Fields that are not a KeyedList leave the list as it is.
            if (!(ListField is KeyedList))
            {
                return;
            }
            List<String[]> ListContents = ListField.getAdditionalActions(true);
            if (ListContents == null) {
                return;
            }
            // The selection is read now, before the rebuild is queued, and the queued work
            // compares against it.
            InitialSelection=ListField.getSelectedAdditionAction();
            Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
        () =>
        {
            // The handler is detached during the rebuild so that clearing and preselecting do not
            // feed a selection back into the field; it is reattached at the end.
            TheList.SelectionChanged-= OnSelectionChanged;
            TheList.Items.Clear();
            FirstSelectedObject = null;
            TheList.Style = (Style)Windows.UI.Xaml.Application.Current.Resources["FormListBoxStyle"];
            TheList.ItemContainerStyle = (Windows.UI.Xaml.Style)Windows.UI.Xaml.Application.Current.Resources["ListBoxMultilineItem"];
            int Count = 0;
            foreach (String[] EachRow in ListContents)
            {
                // For rows [other, X], [selectChoiceSet, A], [selectChoiceSet, B], A gets position
                // 0 and B gets position 1. With InitialSelection 1, B is preselected.
                if (EachRow[0] == "selectChoiceSet")
                {
                    AddSingleListItem(EachRow[1], Count, (Count == InitialSelection));
                    Count++;
                }
            }
            TheList.SelectionChanged += OnSelectionChanged;

        });


        }

        void OnSelectionChanged(object sender, RoutedEventArgs e)
        {
            SelectionChanged(); 
        }

        void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            if (TheList == null) { 
                return;
            }
            // Pinning the width to the current actual width keeps the list from shrinking when the
            // filter collapses items.
            TheList.Width = TheList.ActualWidth;
            TheList.MinWidth = TheList.ActualWidth;
            if (SearchBox.Visibility == Visibility.Collapsed)
            {
                SearchBox.Visibility = Visibility.Visible;
                SearchText.Focus(Windows.UI.Xaml.FocusState.Programmatic);
            }
            else
            {
                SearchBox.Visibility = Visibility.Collapsed;
            }  
        }

        private void CloseThisList(TappedRoutedEventArgs e)
        {
            // The popup passed to SetFieldInformation is preferred. Otherwise the Parent chain is
            // walked up to the first Popup, and if none is found nothing closes.
            if (PopupContainer != null)
            {
                PopupContainer.IsOpen = false;
                if (e != null)
                { 
                    e.Handled = true;
                }
                return;
            }
            FrameworkElement Container = (FrameworkElement) Parent;
            while ((Container != null) && (!(Container is Popup)))
            {
                Container = (FrameworkElement) Container.Parent;
            }
            if (Container is Popup)
            {
                ((Popup)Container).IsOpen = false;
                if (e != null)
                {
                    e.Handled = true;
                }
            }
        }

        void SelectionChanged()
        {
            if (TheList == null) { 
                return;
            }
            // Nothing happens unless the field is a KeyedIndexedList, the index differs from
            // InitialSelection and is not -1, selectChoiceSet returns true, and a parent control
            // was given.
            if (m_ListField != null && m_ListField is KeyedIndexedList) {
                int SelectedIndex = TheList.SelectedIndex;
                if (InitialSelection != SelectedIndex)
                {
                    if (SelectedIndex >= 0 && ((KeyedIndexedList)m_ListField).selectChoiceSet(SelectedIndex) && ParentListControl != null)
                    {
                        ParentListControl.FillList();
                    }
                }
            }
        }

        private void TheList_Tapped(object sender, TappedRoutedEventArgs e)
        {
            if (TheList == null)
            {
                return;
            }
            // Any tap on the list closes its popup and is marked handled, so it goes no further.
            e.Handled = true;
            CloseThisList(e);
        }

        private void Grid_Tapped(object sender, TappedRoutedEventArgs e)
        {
            // Marking the tap handled keeps taps on the grid from bubbling up to its ancestors.
            e.Handled = true;
        }

        // select a single list item by the string that corresponds to it
        public void SelectItem(string StringSelection)
        {
            // The list holds MultilineListboxItems, so the one made from that string is selected.
            foreach (object Item in TheList.Items)
            {
                // The test uses Original, the full string including any subtitle part. The first
                // match wins, and if nothing matches the current selection stays.
                if ((Item is MultilineListboxItem) && (((MultilineListboxItem)Item).Original == StringSelection))
                {
                    TheList.SelectedItem = Item;
                    return;
                }
            }
        }
    }
}
