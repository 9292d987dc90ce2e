using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;

using Windows.Storage;
using Windows.UI.Xaml.Media;
using Windows.ApplicationModel.Core;
using Windows.UI.Popups;
using System.Threading.Tasks;
using ElreTro;
using System.Runtime.InteropServices;
using Windows.Foundation;
using Windows.ApplicationModel.Background;
using Windows.Networking.BackgroundTransfer;
using System.Threading;
using Windows.Networking.NetworkOperators;
using ElreTro.Common;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;
using ElreTro.Data;
using Windows.UI.Core;

namespace ElreTro
{
    public class LocalInboxService : BackgroundWorker
    {
        private int ManualRefresh = 0;

        public bool IsRefreshActive = false;
        public bool IsDownloadActive = false;

        private object LockObject = new object();

        /// <summary>
        /// Events triggered when a refresh or download completes, or when the inbox status changes.
        /// Uses a handler that also returns the last status update.
        /// </summary>
        /// <param name="Message"></param>
        public delegate void LocalInboxServiceStatusHandler(String Message);
        public event LocalInboxServiceStatusHandler InboxStatusChanged;
        public event LocalInboxServiceStatusHandler RefreshStatusChanged;
        public event LocalInboxServiceStatusHandler RefreshDone;

        public delegate void LocalInboxServiceCompletionHandler();

        private int InboxCount = -1;

        /// <summary>
        /// Auto refresh does wait on this event, manual refreshes don't.
        /// </summary>
        private AutoResetEvent CheckNowEvent = new AutoResetEvent(false);

        public Boolean CanStartRefresh()
        {
            return bCanStartRefresh;
        }

        private static LocalInboxService _instance;

        private string CurrentDownloadingFile = "";
        private String RefreshStatus = "";

        private Boolean bCanStartRefresh = true;

        private static string[] ResourceIcons = {
            "ms-appx:///Assets/Training.png",
            "ms-appx:///Assets/planograms.png",
            "ms-appx:///Assets/KioskMaint.png",
            "ms-appx:///Assets/DemoInstall.png",
            };

        private static Dictionary<string,string> ResourceDocIcons = new Dictionary<string, string> {
            {"doc","ms-appx:///Assets/WordDoc.png"},
            {"docx","ms-appx:///Assets/WordDoc.png"},
            {"xls","ms-appx:///Assets/ExcelDoc.png"},
            {"xlsx","ms-appx:///Assets/ExcelDoc.png"},
            {"ppt","ms-appx:///Assets/PPTDoc.png"},
            {"pptx","ms-appx:///Assets/PPTDoc.png"},
            {"wav","ms-appx:///Assets/AudioDoc.png"},
            {"avi","ms-appx:///Assets/VideoDoc.png"},
            {"mov","ms-appx:///Assets/VideoDoc.png"},
            {"wmv","ms-appx:///Assets/VideoDoc.png"},
            {"png","ms-appx:///Assets/ImageDoc.png"},
            {"jpg","ms-appx:///Assets/ImageDoc.png"},
            {"gif","ms-appx:///Assets/ImageDoc.png"},
            {"pdf","ms-appx:///Assets/document.png"},
        };

        private static string[] NewsIcons = {
            "ms-appx:///Assets/News.png",
            "ms-appx:///Assets/News.png",
            "ms-appx:///Assets/NewsPicture4.png",
            "ms-appx:///Assets/NewsPicture3.png",
            "ms-appx:///Assets/NewsPicture2.png",
            "ms-appx:///Assets/NewsPicture1.png",
            "ms-appx:///Assets/NewsPicture5.png",
            "ms-appx:///Assets/NewsPicture6.png",
            "ms-appx:///Assets/NewsPicture7.png",
            };

        private static Windows.UI.Color[] NewsColors = {
            Windows.UI.Color.FromArgb(0XFF, 0X66, 0X9D, 0x79),
            Windows.UI.Color.FromArgb(0XFF, 0x66, 0x9D, 0x79),
            Windows.UI.Color.FromArgb(0XFF, 0x00, 0xBC, 0xF2),
            Windows.UI.Color.FromArgb(0XFF, 0x53, 0x45, 0x88),
            Windows.UI.Color.FromArgb(0XFF, 0xDC, 0x3c, 0x00),
            Windows.UI.Color.FromArgb(0XFF, 0x10, 0x7c, 0x10),
            Windows.UI.Color.FromArgb(0XFF, 0x66, 0x9D, 0x79),
            Windows.UI.Color.FromArgb(0XFF, 0xEB, 0xD0, 0x02),
            Windows.UI.Color.FromArgb(0XFF, 0xFF, 0x00, 0x00),
         };

        private LocalInboxService() { }

        public static LocalInboxService Instance
        {
            get
            {
                // Not thread safe: two threads reaching this first at once could each create an
                // instance.
                if (_instance == null)
                {
                    _instance = new LocalInboxService();
                }
                return _instance;
            }
        }

        public void UpdateInboxStatus()
        {
            // Send update to any screen that registered an inbox status update handler.
            ResourcesStore Store = new ResourcesStore();
            int Count = Store.Count();

            LocalInboxServiceStatusHandler temp = InboxStatusChanged;
            if (temp != null)
            {
                temp(Count.ToString());
            }

        }
        /// <summary>
        /// Called by the forms service when refresh status change.  Mainly they set status that we
        /// will display as part of our getStatus method which asks both services about status
        /// </summary>
        /// <param name="Text"></param>
        public void UpdateRefreshStatus(String Text)
        {
            RefreshStatus = Text;

            // Send update to any screen that registered an refresh status update handler.
            LocalInboxServiceStatusHandler temp = RefreshStatusChanged;
            if (temp != null)
            {
                temp(RefreshStatus);
            }
        }

        public String getCurrentDownloadingFile()
        {
            if (String.IsNullOrEmpty(CurrentDownloadingFile))
            {
                return null;
            }

            return CurrentDownloadingFile;
        }
      
        public string getMajorStatus()
        {
            // Any sync message or active download drops the last refresh time from the major
            // status.
            if (!String.IsNullOrEmpty(RefreshStatus) || !String.IsNullOrEmpty(CurrentDownloadingFile))
            {
                return "Inbox";
            }
            else
            {
                String LastRefresh = AppSettings.GetValue(AppSettings.LAST_REFRESH_TIME);
                return "Inbox Last Refresh: " + LastRefresh;
            }
        }

        public String getMinorStatus()
        {
            if (!String.IsNullOrEmpty(RefreshStatus))
            {
                return RefreshStatus;
            }
            else if (!ServerUtils.IsConnectedToNetwork())
            {
                return "Network Not Available";
            }
            else if (ManualRefresh > 0)
            {
                return "Starting Inbox Update";
            }
            else if (!String.IsNullOrEmpty(CurrentDownloadingFile))
            {
                return "Downloading \"" + CurrentDownloadingFile + "\"";
            }
            else if (String.IsNullOrEmpty(AppSettings.GetValue(AppSettings.LAST_REFRESH_TIME)))
            {
                return AppSettings.GetValue(AppSettings.LAST_REFRESH_ERROR);
            }

            return "";
        }

        /// <summary>
        /// Called when user manually requests inbox update
        /// </summary>
        public void RefreshFormsNow ()
        {
            // Offline, no manual refresh is queued, but the event still wakes the worker so it can
            // notice the network state.
            if (ServerUtils.IsConnectedToNetwork())
            {
                ManualRefresh++;

                UpdateRefreshStatus("Checking For Data");
            }
            CheckNowEvent.Set();
        }

        /// <summary>
        /// Counts the resources that are still waiting to be downloaded.
        /// </summary>
        /// <returns></returns>
        private long CountResourcesToDownload()
        {
            ResourcesStore Store = new ResourcesStore();
            if (Store.Count() == 0)
            {
                return 0;
            }

            List<ResourceItem> Items;

            lock (LockObject)
            {
                Items = Store.GetAll();
            }

            long Count = 0;
            foreach (ResourceItem Item in Items)
            {
                if ((Item.m_bPending || Item.m_bDownloading) && !Item.m_bDelete)
                {
                    Count++;
                }
            }
            return Count;
        }

        /// <summary>
        /// Runs one inbox operation: synchronizes the form data with the server and downloads
        /// pending resources. Progress is reported via InboxStatusChanged events or RefreshStatusChanged events.
        /// </summary>
        private void processInbox()
        {
            // Make sure a valid ID has been set.
            String ErrorMessage;

            if (String.IsNullOrEmpty(AppSettings.IDSetting))
            {
                AppSettings.SetValue(AppSettings.LAST_REFRESH_ERROR, "No ID has been set.");
                return;
            }

            if (!AppSettings.IsSettingValidID(out ErrorMessage))
            {
                AppSettings.SetValue(AppSettings.LAST_REFRESH_ERROR, ErrorMessage);
                return;
            }


            IsRefreshActive = true;

            // Null here and an empty string at the end both read as "no download" to the status
            // getters, which test with IsNullOrEmpty.
            CurrentDownloadingFile = null;
            bCanStartRefresh = false;

            string sFinalMessage;

            RetrieveFormsHandler RHandler = new RetrieveFormsHandler(new BackgroundHandler.BackgroundHandlerStatusHandler(UpdateRefreshStatus), null);
            RetrieveFormsRunnable RRunnable = new RetrieveFormsRunnable(RHandler);

            RRunnable.RetrieveFormsNow(out sFinalMessage);
            bool ConnectionFailedStatus = RRunnable.bConnnectionFailure;

            // The main page is rebuilt only when the sync returned no message, which is the
            // success case.
            OnFormRefreshDone(String.IsNullOrEmpty(sFinalMessage), sFinalMessage);

            DateTime Now = DateTime.Now;
            String LastRefreshString = Now.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern) + " " + Now.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortTimePattern);

            string DebugString = LastRefreshString;

            // Each manual request increments this counter and each completed sync decrements it
            // once, so several quick taps need several passes to reach zero.
            if (ManualRefresh > 0)
            {
                ManualRefresh--;
            }

            // reset our settings and let the system know we are done.
            if (String.IsNullOrEmpty(sFinalMessage))
            {
                AppSettings.SetValue(AppSettings.LAST_REFRESH_ERROR, "");
                AppSettings.SetValue(AppSettings.LAST_REFRESH_TIME, LastRefreshString);
            }
            else
            {
                AppSettings.SetValue(AppSettings.LAST_REFRESH_ERROR, sFinalMessage);
                if (!ConnectionFailedStatus)
                {
                    DebugString = DebugString + "\n" + sFinalMessage;

                    App.application.AppendDebugStatus(DebugString, false, false, 210);
                }
            }

            

            bCanStartRefresh = true;
            RefreshStatus = "";

            LocalInboxServiceStatusHandler temp = RefreshDone;
            if (temp != null)
            {
                temp(String.IsNullOrEmpty(sFinalMessage) ? "Refresh Done" : sFinalMessage);
            }

            // we may have deletes as well as updates, so retrieve all local resources
            ResourcesStore Store = new ResourcesStore();

            int Count = Store.Count();
            // InboxCount starts at -1, so the first pass always sends an inbox status update.
            if (Count != InboxCount)
            {
                // We started or stopped a download so make sure we send that update.
                UpdateInboxStatus();
            }

            // we want to update our counter of active downloads
            InboxCount = Count;

            // With nothing stored the flags are cleared here; the loop below then has no items and
            // the same flags are cleared again at the end.
            if (Count == 0)
            {
                // We don't have anything to do.
                IsRefreshActive = false;
                IsDownloadActive = false;
                UpdateInboxStatus();
            }

            List<ResourceItem> Items;

            lock (LockObject)
            {
                // Get a list of files to Download or Process.
                Items = Store.GetAll();
            }

            // When the forms sync reported a connection failure, no downloads are tried and old
            // deletions are not purged.
            if (!ConnectionFailedStatus)
            {

                foreach (ResourceItem Item in Items)
                {
                    // Stop if the network went away.
                    if (!ServerUtils.IsConnectedToNetwork())
                    {
                        break;
                    }

                    // Now, is it on the delete list?
                    if (!Item.m_bDelete)
                    {
                        // This is a 'new' or 'replaced' file, so download it.        
                        if ((Item.m_bPending || Item.m_bDownloading || Item.m_bError))
                        {
                            try
                            {
                                // Set this item to download state.
                                Store.setItemState(Item.m_ItemId, false, true, false);

                                CurrentDownloadingFile = Item.m_Title;

                                // We are starting a download - send an update 
                                // Mark that we are showing the downloading bar on the main page.
                                IsDownloadActive = true;
                                IsRefreshActive = false;
                                UpdateInboxStatus();

                                // This will update the file on disk and update the database with the
                                // current status.
                                retrieveServerFile(Item, Item.getUrl(),
                                                         Item.getFilename(),
                                                         Item.getDescription(),
                                                         Item.getFileID(),
                                                         Item.getTimestamp());
                            }
                            catch (System.Exception e)
                            {
                                App.application.AppendDebugStatus("" + e.ToString(), true, false, 265);
                            }
                        }
                    }

                    // A manual refresh stops the loop after the current item so the worker loop
                    // can run a fresh forms sync first instead of finishing all downloads.
                    if (ManualRefresh > 0)
                    {
                        break;
                    }

                    
                }

                Store.PurgeOldDeletions();
            }
                        
            // we have exited so save our state
            CurrentDownloadingFile = "";

            // The refresh indicator stays on while another manual request is still queued.
            if (ManualRefresh == 0)
            {
                IsRefreshActive = false;
            }
            IsDownloadActive = false;
            UpdateInboxStatus();
        }

        /// <summary>
        /// Trigger the event so that we go ahead and do a check
        /// </summary>
        /// <param name="result"></param>
        public void TriggerEventCallBack(IAsyncResult result)
        {
            ManualResetEvent ResetEvent = (ManualResetEvent)result.AsyncState;
            ResetEvent.Set();
        }

        /// <summary>
        /// Retrieves the new resource file and puts it in the local storage folder.
        /// </summary>
        /// <param name="Item"></param>
        /// <param name="sUrl"></param>
        /// <param name="LocalName"></param>
        /// <param name="DisplayName"></param>
        /// <param name="FileId"></param>
        /// <param name="Timestamp"></param>
        /// <returns></returns>
        public String retrieveServerFile(ResourceItem Item, String sUrl, String LocalName, String DisplayName, String FileId, long Timestamp)
        {
            // Returns null on no network or any failure, and an empty string on a finished or
            // cancelled download.
            if (!ServerUtils.IsConnectedToNetwork())
            {
                return null;
            }
            ResourcesStore Store = new ResourcesStore();
            try
            {
                
                var request = (System.Net.HttpWebRequest)HttpWebRequest.Create(new Uri(sUrl.ToString(), UriKind.Absolute));
                request.Method = "GET";
                request.Accept = "*/*";

                // http://stackoverflow.com/questions/22006941/c-sharp-how-to-use-asynchronous-httpwebrequest-get-inside-parallel-for
                ManualResetEvent RequestCompletedEvent = new ManualResetEvent(false);
                
                IAsyncResult async = request.BeginGetResponse( result =>
                {
                    RequestCompletedEvent.Set();
                }, request );
                // Waits at most the request's own timeout; a server that never answers has the
                // request aborted, and EndGetResponse then throws a WebException.
                if (!RequestCompletedEvent.WaitOne(request.Timeout))
                {
                    request.Abort();
                }
                RequestCompletedEvent = null;
                var response = request.EndGetResponse(async);

   
                Boolean bCanceled = false;

                {
                    using(Stream stream = response.GetResponseStream())
                    {
                        // 10 * 1024 = 10240 bytes per read.
                        byte[] buffer = new byte[10 * 1024]; // 10k buffer.
                        
                        // open on output file
                        StorageFile outputFile = Windows.Storage.ApplicationData.Current.LocalFolder.CreateFileAsync(LocalName, CreationCollisionOption.ReplaceExisting).AsTask().GetAwaiter().GetResult(); // GetAwaiter().GetResult() unwinds Task<>
                        Stream filestream = outputFile.OpenStreamForWriteAsync().Result;

                        using (filestream)
                        {
                            long total = 0;
                            int length;
                            while (true)
                            {
                                Task<int> ReadTask = stream.ReadAsync(buffer, 0, buffer.Length);
                                // A read that takes longer than 30 seconds fails the download;
                                // the item is then marked in error, to be fetched again later.
                                if (ReadTask.Wait(30 * 1000) == false)
                                {
                                    throw new TimeoutException("No data for 30 seconds from " + sUrl);
                                }

                                // A manual refresh request cancels the download in progress; the
                                // item is marked pending again so the next pass fetches it from
                                // the start.
                                if (ManualRefresh > 0)
                                {
                                    // Cancel the download
                                    bCanceled = true;
                                    break;
                                }
                                length = ReadTask.Result;
                                if (length > 0)
                                {
                                    filestream.Write(buffer, 0, length);
                                    total += length;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        // setItemState arguments are pending, downloading, error; here pending is
                        // true only when the download was cancelled.
                        Store.setItemState(Item.m_ItemId, bCanceled, false, false);
                    }
                }
            }
            catch (WebException)
            {
                // In this case we decide we failed, we will retry next time.
                Store.setItemState(Item.m_ItemId, false, false, true);
                return null;
            }
            catch (Exception e)
            {
                // was throwing stuff here occasionally too - move on
                App.application.AppendDebugStatus( "" + sUrl.ToString() + "\n" + e.ToString(), false, false, 369);
                Store.setItemState(Item.m_ItemId, false, false, true);
                return null;
                
            }
            return "";

        }
        #region Functions that are used to insert content on our main screen

        public void UpdateFormsOnPage()
        {
        }

        /// <summary>
        /// Using the actual database find all the forms.
        /// 
        /// Forms marked for the main page get a button on the main page.
        /// </summary>
        public void UpdateFormsFromStorage()
        {

            // first, look at the form names that we have in the database and see if they are the same as we have in
            // the main menu.  If they are, return without clearing.
            String IdString = "";

            FormStore Store = new FormStore();
            if (Store.Count() != 0)
            {
                List<FormIndexCrossReference> FormsList = Store.GetCrossReferenceList();
                foreach (FormIndexCrossReference Item in FormsList)
                {
                    IdString = IdString + Item.Id.ToString();
                    IdString = IdString + Item.Title;
                    IdString = IdString + Item.Description;
                    IdString = IdString + Item.bAppBarForm.ToString();
                }
            }
            // The concatenated id, title, description and app bar flag act as a signature; the
            // page is rebuilt only when it differs from the one stored in settings.
            if (IdString == AppSettings.FormsIdsList)
            {
                // everything matches stop updating.
                return;
            }
            // The signature is saved before the UI update runs, so a failed dispatch is not
            // retried until the forms change again.
            AppSettings.FormsIdsList = IdString;

            // start updating
            // We need to updated from the UI Thread
            var action = CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                lock (LockObject)
                {
                    var sampleDataGroups = MainPageDataSource.GetGroups();

                    // Group 0 of the main page holds forms, group 1 resource categories and group
                    // 2 news.
                    var formsGroup = sampleDataGroups.ElementAt(0);
                    formsGroup.Items.Clear();

                    // update the buttons
                    if (Store.Count() != 0)
                    {
                        List<FormIndexCrossReference> FormsList = Store.GetCrossReferenceList();
                        foreach (FormIndexCrossReference Item in FormsList)
                        {
                            if (Item.bMainPageForm)
                            {
                                AddFormButton(formsGroup, Item.Title, Item.Description, Item.Id);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Using the actual database find all the Resources/Categories.
        /// 
        /// </summary>
        public void UpdateResourcesFromStorage()
        {
            // first, look at the form names that we have in the database and see if they are the same as we have in
            // the main menu.  If they are, return without clearing.
            String IdString = "";

            ResourceCategoriesStore Store = new ResourceCategoriesStore();
            if (Store.Count() != 0)
            {
                List<ResourceCategoryItem> CatsList = Store.GetAll();
                foreach (ResourceCategoryItem Item in CatsList)
                {
                    // Only top-level categories, those with a negative parent id, get a button.
                    if (Item.m_ParentCategoryID < 0)
                    {
                        IdString = IdString + Item.m_CategoryID.ToString();
                        IdString = IdString + Item.m_Title;
                    }
                }
            }
            if (IdString == AppSettings.ResourceCategoriesList)
            {
                // everything matches stop updating.
                return;
            }
            AppSettings.ResourceCategoriesList = IdString;

            // start updating
            // We need to updated from the UI Thread
            var action = CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                lock (LockObject)
                {
                    var sampleDataGroups = MainPageDataSource.GetGroups();

                    var Group = sampleDataGroups.ElementAt(1);
                    Group.Items.Clear();

                    // update the buttons
                    if (Store.Count() != 0)
                    {
                        List<ResourceCategoryItem> CategoryList = Store.GetAll();
                        foreach (ResourceCategoryItem Item in CategoryList)
                        {
                            if (Item.m_ParentCategoryID < 0)
                            {
                                AddResourceCategoryButton(Group, Item.m_Title, null, Item.m_CategoryID);
                            }
                            
                        }
                    }
                }
            });
        }

        public static int CompareNewsDates(NewsItem x, NewsItem y)
        {
            // Compare the date in Reverse so that newest item is at the topa and oldest at the bottom.
            return y.m_Timestamp.CompareTo(x.m_Timestamp);
        }

        /// <summary>
        /// Using the actual database find all the News Items
        /// </summary>
        public void UpdateNewsFromStorage()
        {
            // first, look at the news items that we have in the database and see if they are the same as we have in
            // the main menu.  If they are, return without clearing.
            String NewNewsItems = "";

            NewsStore Store = new NewsStore();
            if (Store.Count() != 0)
            {
                List<NewsItem> NewsItems = Store.GetAll();
                foreach (NewsItem Item in NewsItems)
                {
                    if (!Item.m_bCategory)
                    {
                        NewNewsItems = NewNewsItems + Item.m_ItemId.ToString();
                        NewNewsItems = NewNewsItems + Item.m_Title;
                        NewNewsItems = NewNewsItems + Item.m_Subtitle;
                    }
                }
            }
            if (NewNewsItems == AppSettings.NewsItemsList)
            {
                // everything matches stop updating.
                return;
            }

            // start updating
            // We need to updated from the UI Thread
            var action = CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                lock (LockObject)
                {
                    // The news signature is stored inside the UI callback, unlike the other lists,
                    // so it is saved only once the rebuild actually runs.
                    AppSettings.NewsItemsList = NewNewsItems;

                    var sampleDataGroups = MainPageDataSource.GetGroups();

                    var newsGroup = sampleDataGroups.ElementAt(2);
                    newsGroup.Items.Clear();

                    // update the buttons
                    if (Store.Count() != 0)
                    {
                        List<NewsItem> NewsItems = Store.GetAll();

                        // put the newest at the top, and the oldest at the bottom - reversed.
                        NewsItems.Sort(CompareNewsDates);

                        foreach (NewsItem Item in NewsItems)
                        {
                            if (!Item.m_bCategory)
                            {
                                DateTime Dt = DateUtils.JavaTimeStampToDateTime(Item.m_Timestamp);

                                String SubtitleString = Dt.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern) + " " + Dt.ToString(System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortTimePattern);
                                SubtitleString = SubtitleString + "\n" + Item.m_Subtitle;

                                AddNewsButton(newsGroup, Item.m_ItemId, Item.m_Title, SubtitleString, Item.m_CategoryID);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Using the actual database find all the News Categories
        /// </summary>
        public void UpdateNewsCategoriesFromStorage()
        {
            // first, look at the form names that we have in the database and see if they are the same as we have in
            // the main menu.  If they are, return without clearing.
            String IdString = "";

            NewsStore Store = new NewsStore();
            if (Store.Count() != 0)
            {
                List<NewsItem> CatsList = Store.GetCategories();
                foreach (NewsItem Item in CatsList)
                {
                    IdString = IdString + Item.m_CategoryID.ToString();
                    IdString = IdString + Item.m_Title;
                }
            }
            if (IdString == AppSettings.NewsCategoriesList)
            {
                // everything matches stop updating.
                return;
            }
            AppSettings.NewsCategoriesList = IdString;

            // start updating
            // We need to updated from the UI Thread
            var action = CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
            {
                lock (LockObject)
                {
                    var sampleDataGroups = MainPageDataSource.GetGroups();

                    // This shares group 2 with the news items, so whichever of the two runs last
                    // decides what the group shows.
                    var newsGroup = sampleDataGroups.ElementAt(2);
                    newsGroup.Items.Clear();

                    // update the buttons
                    if (Store.Count() != 0)
                    {
                        List<NewsItem> CategoryList = Store.GetCategories();
                        foreach (NewsItem Item in CategoryList)
                        {
                            AddNewsCategoryButton(newsGroup, Item.m_Title, null, Item.m_CategoryID);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// I believe icons are by category.  First category (e.g Kiosk) would be 1, etc
        /// </summary>
        /// <param name="CategoryId"></param>
        /// <returns></returns>
        public static String GetResourceIconForCategory(long CategoryId)
        {
            // Category ids are 1-based: id 1 maps to the first entry, id 4 to the last; anything
            // else gets the generic icon.
            if (CategoryId >= 1 && CategoryId <= ResourceIcons.Length)
            {
                return ResourceIcons[CategoryId - 1];
            }
            else
            {
                return "ms-appx:///Assets/resources.png";
            }
        }

        public static String GetResourceIconForExtension(string Extension)
        {
            // The lookup is case sensitive, so "PDF" gets the generic icon.
            if (ResourceDocIcons.ContainsKey(Extension))
            {
                return ResourceDocIcons[Extension];
            }
            else
            {
                return "ms-appx:///Assets/GenericDoc.png";
            }
        }

        /// <summary>
        /// I believe icons are by category.  First category (e.g Kiosk) would be 1, etc
        /// </summary>
        /// <param name="CategoryId"></param>
        /// <returns></returns>
        public static String GetNewsIconForCategory(long CategoryId)
        {
            // Here the id indexes the array directly, so entry 0 is never chosen and valid ids are
            // 1 to 8.
            if (CategoryId >= 1 && CategoryId < NewsIcons.Length)
            {
                return NewsIcons[ CategoryId];
            }
            else
            {
                return "ms-appx:///Assets/News.png";
            }
        }

        public static Windows.UI.Color GetNewsColorForCategory(long CategoryId)
        {
            // The bound uses NewsIcons.Length; it only works because NewsColors has the same 9
            // entries.
            if (CategoryId >= 1 && CategoryId < NewsIcons.Length)
            {
                return NewsColors[ CategoryId];
            }
            else
            {
                return NewsColors[0];
            }
        }

        #endregion






        #region ButtonPlacementHelpers






        private void AddFormButton(SimpleDataGroup Group, string ButtonName, string subtitle, long FormID)
        {
            Group.Items.Add(new FormDataItem(FormID,
            ButtonName,
            subtitle == null ? "" : subtitle,
            "ms-appx:///Assets/StoreVisits.png",
            (SolidColorBrush)Application.Current.Resources["IconColor1"],
            "",
            "",
            Group,
            ActionType.Store));
        }


        
        private void AddResourceCategoryButton(SimpleDataGroup Group, string ButtonName, string subtitle, long CategoryID)
        {
            String ImagePath = GetResourceIconForCategory(CategoryID);

            Group.Items.Add(new ResourceDataItem(CategoryID,
            ButtonName,
            subtitle == null ? "" : subtitle,
            ImagePath,
            new SolidColorBrush(Windows.UI.Color.FromArgb(0XFF, 0X55, 0X3A,0x65)),
            "",
            "",
            Group,
            ActionType.Store));
        }

        private void AddNewsCategoryButton(SimpleDataGroup Group, string ButtonName, string subtitle, long ResourcesID)
        {
            String ImagePath = GetNewsIconForCategory(ResourcesID);

            Group.Items.Add(new NewsDataItem( ResourcesID,
            ButtonName,
            subtitle == null ? "" : subtitle,
            ImagePath,
            new SolidColorBrush(GetNewsColorForCategory(ResourcesID)),
            "",
            "",
            Group,
            ActionType.Store,
            null));
        }

        private void AddNewsButton(SimpleDataGroup Group, long NewsItemId, string ButtonName, string subtitle, long NewsCategoryId)
        {
            String ImagePath = GetNewsIconForCategory(NewsCategoryId);

            Group.Items.Add(new NewsDataItem( NewsItemId, 
                                              ButtonName,
                                              subtitle == null ? "" : subtitle,
                                              ImagePath,
                                              new SolidColorBrush(GetNewsColorForCategory(NewsCategoryId)),
                                              "",
                                              "",
                                              Group,
                                              ActionType.Store,
                                              null));
        }
        #endregion

        #region Assorted Helpers




        /// <summary>
        /// Change the main screen so that it reflects the new data and new
        /// method of operation.
        /// </summary>
        public void UpdateMainPageContent()
        {
            // Adds buttons to the main page for any object marked true for 'MainPageForm'
            UpdateFormsFromStorage();
            // Add all the resource category buttons
            UpdateResourcesFromStorage();
            // Add all the news items.
            UpdateNewsFromStorage();
        }

        #endregion
        #region Event Triggers, which will trigger download 

        /// <summary>
        /// We were informed that the Forms update occured so update the main screen appropriately
        /// </summary>
        /// <param name="Success"></param>
        public void OnFormRefreshDone(bool Success, String Message)
        {
            if ( Success )
            {
                UpdateMainPageContent();
            }
        }

        #endregion

        /// <summary>
        /// Called to start an update.
        /// 
        /// Start automatically or based on user interaction
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DoWorkHandler(Object sender, DoWorkEventArgs e)
        {
            // lets wait a moment at start up
            CheckNowEvent.WaitOne(1000);

            int AutoRefreshTimeout = 15 * 60;

            // Wait for any triggered event, until Cancel asks the worker to stop.
            while (!CancellationPending)
            {
                try
                {
                    DateTime StartTime = DateTime.Now;

                    // Every pass clears pending manual requests, because this pass performs the
                    // sync they asked for.
                    ManualRefresh = 0;

                    // Update all of the forms listed in the server in our database.
                    if (ServerUtils.IsConnectedToNetwork())
                    {
                        // if we are about to send data to server give it a few seconds to do so before we attempt
                        // and refresh
                        if (LocalOutboxService.Instance.Count > 0)
                        {
                            // There are forms being uploaded to the server or soon to be uploaded to the server.
                            // Wait until that operation is complete.

                            new ManualResetEvent(false).WaitOne(8 * 1000);
                        }

                        processInbox();
                        AutoRefreshTimeout = 15 * 60;
                    }
                
                    
                    // Now that we have updated the manifest of the files we need, see what is left to download
                    long FileToDownload = CountResourcesToDownload();

                    // If files are left to download, we are connected and the refresh had no error
                    // (an error such as a failed connection or a missing ID skips the downloads), go
                    // straight back to processing, otherwise wait until a manual refresh or the auto
                    // refresh timeout.
                    if (FileToDownload == 0 || !ServerUtils.IsConnectedToNetwork() ||
                        !String.IsNullOrEmpty(AppSettings.GetValue(AppSettings.LAST_REFRESH_ERROR)))
                    {
                        // A manual refresh raises ManualRefresh and sets CheckNowEvent, which ends
                        // this wait within at most one 2-second tick.
                        while (ManualRefresh == 0 && !CancellationPending)
                        {
                            if (!ServerUtils.IsConnectedToNetwork())
                            {
                                // if we are not connecting exit the main loop and try to connect every few seconds.
                                AutoRefreshTimeout = 3;
                            }
                            TimeSpan Duration = DateTime.Now.Subtract(StartTime);
                            if (Duration.TotalSeconds >= AutoRefreshTimeout)
                            {
                                break;
                            }
                            CheckNowEvent.WaitOne(2000);// wait for event to be triggered
                        }
                    }
                    
                }
                catch (Exception sysE)
                {
                    // Any exception is logged and the loop continues after 3 seconds; the worker
                    // exits only when Cancel below has been called.
                    App.application.AppendDebugStatus(sysE.ToString(), false, false, 756);
                    ManualRefresh = 0;
                    CheckNowEvent.WaitOne(3000);
                }
                 
            }
        }

        public void Cancel()
        {
            CancelAsync();

            // CancelAsync only raises a flag; this spins in 1 ms steps until the worker reports
            // not busy.
            while (this.IsBusy)
            {
                CancelAsync();
                new ManualResetEvent(false).WaitOne(1);
            }
        }

        /// <summary>
        /// Called to start inbox operations.  We spawn a separate task to process the inbox
        /// in the background.
        /// </summary>
        public void begin()
        {
            // Guards against attaching DoWorkHandler twice, which would run two copies of the loop
            // on the next start.
            if ( this.IsBusy )
            {
                // Busy already?  We probablly started twice.
                return;
            }

            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;

            DoWork -= new DoWorkEventHandler(DoWorkHandler);
            DoWork += new DoWorkEventHandler(DoWorkHandler);
            RunWorkerAsync();

        }

        public void updateStatus(String sStatus)
        {
            ReportProgress(100, sStatus);
        }

    }
}
