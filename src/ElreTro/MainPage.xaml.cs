/*
 * Shows the grouped tiles from MainPageDataSource and handles a tapped tile by its data item type.
 * A form is loaded behind a wait popup, a news item is shown in a message box, and a resource
 * category opens a side popup listing its files. Tapping one of those files plays a video in the
 * VideoPlayer page, or hands any other file to the system's default app.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElreTro.Data;
using UserControls;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Navigation;

namespace ElreTro
{
    /// <summary>
    /// The first page: the tiles of the forms, resource categories and news that the inbox
    /// service keeps in MainPageDataSource.
    /// </summary>
    public sealed partial class MainPage : Page
    {
        public MainPage()
        {
            this.InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            App.SetCurrentPage(this);
            groupedItemsViewSource.Source = MainPageDataSource.GetGroups();
        }

        private async void ItemView_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (e.ClickedItem is FormDataItem)
            {
                ((App)Application.Current).ShowWaitPopup("Loading Call Report...");
                // The popup is hidden here only when loading fails; on success, the form page that
                // opens hides it.
                if (!await ElreTroForm.DoLoadForm(((FormDataItem)e.ClickedItem).UniqueId, null, null, null))
                {
                    ((App)Application.Current).HideWaitPopup();
                }
            }
            else if (e.ClickedItem is NewsDataItem)
            {
                NewsItem news = new NewsStore().getItem(((NewsDataItem)e.ClickedItem).UniqueId);
                // A news id that is no longer in the store shows nothing.
                if (news != null)
                {
                    await MessageBox.Show(news.m_Title, news.m_Text);
                }
            }
            else if (e.ClickedItem is ResourceDataItem)
            {
                ShowResources(((ResourceDataItem)e.ClickedItem).UniqueId, ((ResourceDataItem)e.ClickedItem).Title);
            }
        }

        /// <summary>
        /// Lists the files of a resource category and of its sub-categories; a tap opens the file.
        /// </summary>
        private void ShowResources(long CategoryId, string Title)
        {
            List<ResourceCategoryItem> categories = new ResourceCategoriesStore().GetAll();
            List<long> ids = new List<long>() { CategoryId };
            // ids grows while the loop walks it, so every nested level is collected. For example,
            // if category 5 has children 7 and 8, and 9 sits under 7, ids goes from [5] to [5,7,8]
            // to [5,7,8,9].
            for (int i = 0; i < ids.Count; i++)
                ids.AddRange(categories.Where(c => c.m_ParentCategoryID == ids[i]).Select(c => c.m_CategoryID));
            StackPanel list = new StackPanel() { Margin = new Thickness(40) };
            list.Children.Add(new TextBlock() { Text = Title, Style = (Style)Application.Current.Resources["SubheaderTextStyle"] });
            // Hidden resources and resources marked for deletion are left out of the list.
            foreach (ResourceItem item in new ResourcesStore().GetAll().Where(r => ids.Contains(r.m_CategoryID) && !r.m_bHidden && !r.m_bDelete))
            {
                ResourceFileControl file = new ResourceFileControl();
                file.ResourceId = item.m_FileID;
                file.Title = item.m_Title;
                file.Subtitle = item.m_Description;
                file.Margin = new Thickness(0, 10, 0, 0);
                file.Tapped += ResourceFile_Tapped;
                list.Children.Add(file);
            }
            // The popup is kept in a field so a video tap can close it before leaving the page.
            // Its border takes half the window's width and its full height, and a tap outside
            // dismisses it.
            Popup popup = m_ResourcesPopup = new Popup() { IsLightDismissEnabled = true };
            popup.Child = new Border()
            {
                Width = Window.Current.Bounds.Width / 2,
                Height = Window.Current.Bounds.Height,
                Background = (Windows.UI.Xaml.Media.Brush)Application.Current.Resources["ApplicationPageBackgroundThemeBrush"],
                Child = new ScrollViewer() { Content = list }
            };
            popup.IsOpen = true;
        }

        private Popup m_ResourcesPopup;

        private static readonly string[] VideoExtensions = { "mp4", "wmv", "avi", "mov", "m4v" };

        private async void ResourceFile_Tapped(object sender, TappedRoutedEventArgs e)
        {
            ResourceItem item = new ResourcesStore().getItemByFileId(((ResourceFileControl)sender).ResourceId);
            // A missing row, or a download that failed, is pending or is still running, means
            // there is no usable local file.
            if (item == null || item.m_bError || item.m_bPending || item.m_bDownloading)
            {
                await MessageBox.Show(null, "The requested item is not available. It was not downloaded from the server.");
                return;
            }
            // The extension is lower-cased, and a null one is treated as empty. So "MP4" matches
            // the dotless entries of VideoExtensions, and a missing extension never does.
            if (VideoExtensions.Contains((item.m_Extension ?? "").ToLowerInvariant()))
            {
                m_ResourcesPopup.IsOpen = false;
                // The player gets an ms-appdata URI pointing to the same local-folder file that
                // other types are opened from.
                Frame.Navigate(typeof(VideoPlayer), "ms-appdata:///local/" + item.m_Filename);
                return;
            }
            StorageFile file = await ApplicationData.Current.LocalFolder.GetFileAsync(item.m_Filename);
            await Windows.System.Launcher.LaunchFileAsync(file);
        }

        /// <summary>
        /// Opens the ID dialog over the whole window.
        /// </summary>
        public static void ShowIdDialog()
        {
            Popup popup = new Popup();
            // The popup is not light-dismissed, so a tap outside leaves the dialog open; it is
            // placed at the top-left and sized to the whole window.
            popup.IsLightDismissEnabled = false;
            IdDialog dialog = new IdDialog();
            dialog.Width = Window.Current.Bounds.Width;
            dialog.Height = Window.Current.Bounds.Height;
            popup.Child = dialog;
            popup.SetValue(Canvas.LeftProperty, 0);
            popup.SetValue(Canvas.TopProperty, 0);
            popup.IsOpen = true;
        }
    }
}
