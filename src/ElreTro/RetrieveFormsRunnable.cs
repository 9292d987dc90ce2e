/*
 * Refreshes local data from the server in the background and applies it to the local stores:
 * forms, note list additions, languages, resource and news categories, news items and resource
 * files. Overlapping calls share the static bRunning and QueuedRefresh under LockObject, so a call
 * made during a refresh only raises the queue count and returns false, and the running call then
 * fetches again. News and file updates each take a check-only pass that counts pending downloads
 * before a pass that changes the stores. run reports the result through the handler after holding
 * for at least four seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Windows.Storage;
using System.Net.NetworkInformation;

namespace ElreTro
{
    public class RetrieveFormsRunnable : Runnable
    {
        /// <summary>
        /// Set when the last fetch failed with a WebException, and cleared at the start of each
        /// RetrieveFormsNow call.
        /// </summary>
        public bool bConnnectionFailure = false;
        /// <summary>
        /// Shared across instances, it counts refresh requests not yet served. The running call
        /// decrements it for each fetch and clamps it to 1 afterwards, so many requests during one
        /// fetch cause only one more fetch.
        /// </summary>
        private static int QueuedRefresh = 0;
        /// <summary>
        /// True from the moment a RetrieveFormsNow call claims the refresh until that call returns;
        /// a second caller that sees it true leaves at once.
        /// </summary>
        private static bool bRunning = false;
        private static Object LockObject = new Object();
        /// <summary>
        /// Holds the last fetched map, keyed by ServerUtils constants; it keeps its earlier value
        /// when a fetch throws.
        /// </summary>
        public Dictionary<string, Object> serverDataMap;
        public RetrieveFormsRunnable(RetrieveFormsHandler handler) : base(handler)
        {
        }

        /// <summary>
        /// Reconciles the server's downloadable files, and the images of news items already in the
        /// news store, with the ResourcesStore, and returns how many need downloading. Keys are
        /// prefixed so both kinds share one store: file 42 is "r42" and news item 42 is "n42". With
        /// bOnlyCheckExistingFiles true it only counts, though it still blanks DownloadUrl on
        /// up-to-date entries. Otherwise it also deletes stale files, queues new ResourceItems and
        /// marks unlisted local items for deletion.
        /// </summary>
        private int UpdateFormsFiles(List<DownloadFileDefinition> downloadList, bool bOnlyCheckExistingFiles)
        {
            //
            // check against local store of files to see if any need updating
            // 
            int downloadsPending = 0;
            ResourcesStore Store = new ResourcesStore();
            foreach (DownloadFileDefinition fileDef in downloadList)
            {
                ResourceItem ExistingItem = Store.getItemByFileId("r" + fileDef.FileId.ToString());
                bool bNeedToDownload = true;
                if (ExistingItem != null)
                {
                    // Does the file need to be updated?
                    if (fileDef.Timestamp == ExistingItem.m_Timestamp &&
                        !ExistingItem.m_bPending && !ExistingItem.m_bDownloading && !ExistingItem.m_bError)
                    {
                        // A stored file is kept only when its timestamp matches and it is not
                        // pending, downloading or in error; any of those flags forces a new
                        // download.
                        bNeedToDownload = false;
                        if (!bOnlyCheckExistingFiles)
                        {
                            // A file that an earlier refresh marked for deletion but the server
                            // lists again is unmarked; otherwise its display order is refreshed
                            // from the server.
                            if (ExistingItem.m_bDelete)
                            {
                                Store.SetToDelete(ExistingItem, false);
                            }
                            else
                            {
                                ExistingItem.m_Order = fileDef.Order;
                                Store.Update(ExistingItem);
                            }
                        }
                    }
                    else
                    {
                        // We will have to download, so delete the existing file now
                        if (!bOnlyCheckExistingFiles)
                        {
                            Store.DeleteFile(ExistingItem.m_ItemId);
                        }
                    }
                }
                if (bNeedToDownload)
                {
                    downloadsPending++;
                }
                else
                {
                    // An empty DownloadUrl marks the definition as up to date, so the queuing loop
                    // below skips it. This changes the caller's list.
                    fileDef.DownloadUrl = "";
                }
            }

			//------------------------------------------------------------
			// Also check news items
			List<NewsItem> newsList = null;
            {
                NewsStore newsStore = new NewsStore();
                // News images are checked against the items now in the news store, which
                // RetrieveFormsNow updates from the server before this method is called.
                newsList = newsStore.GetAll();
                foreach (NewsItem item in newsList)
                {
                    if (!string.IsNullOrEmpty(item.m_ImagePath))
                    {
                        ResourceItem ExistingItem = Store.getItemByFileId("n" + item.m_ItemId.ToString());
                        bool bNeedToDownload = true;

                        if (ExistingItem != null)
                        {
                            // Does the file need to be updated?
                            if (item.m_Timestamp == ExistingItem.m_Timestamp)
                            {
                                // Unlike resource files, news images are compared by timestamp
                                // only.
                                bNeedToDownload = false;
                            }
                            else
                            {
                                //  delete the existing file just in case a new image is going to be downloaded
                                if (!bOnlyCheckExistingFiles){
                                    Store.DeleteFile(ExistingItem.m_ItemId);
                                }
                            }
                        }
                        if (bNeedToDownload)
                        {
                            downloadsPending++;
                        }
                        else
                        {
                            // Blanking m_ImagePath marks the image as current, so the queuing loop
                            // skips it.
                            item.m_ImagePath = "";
                        }
                    }
                }

                // The check-only pass returns here, before anything is added or marked for
                // deletion.
                if (bOnlyCheckExistingFiles)
                {
                    // Stop checking now
                    return downloadsPending;
                }

                //
                // If anything is to be downloaded, set all the files to be processed
                //

                if (downloadsPending > 0)
                {
                    // New items are queued only if at least one file or image is pending. Each
                    // definition still holding a DownloadUrl becomes a ResourceItem; for example,
                    // file 42 with extension pdf is stored as resource_42.pdf.
                    foreach (DownloadFileDefinition fileDef in downloadList)
                    {
                        if (!string.IsNullOrEmpty(fileDef.DownloadUrl))
                        {
                            string filename = string.Format("resource_{0}.{1}", fileDef.FileId, fileDef.Extension);
                            ResourceItem item = new ResourceItem(fileDef.DownloadUrl,
                                filename,
                                fileDef.Title,
                                fileDef.Description,
                                fileDef.Extension,
                                fileDef.FileLength,
                                "r" + fileDef.FileId.ToString(),
                                fileDef.CategoryId,
                                fileDef.Timestamp,
                                fileDef.bHidden);
                            item.m_Order = fileDef.Order;

                            Store.addItem(item);
                        }
                    }
                    foreach (NewsItem item in newsList)
                    {
                        if (!string.IsNullOrEmpty(item.m_ImagePath))
                        {
                            // News images are stored with an unknown size of 0 and are named like
                            // newsimage_7.jpg for item 7. They pass true in the position where
                            // resource files pass their bHidden flag.
                            string filename = string.Format("newsimage_{0}.{1}", item.m_ItemId, item.m_ImageExtension);
                            ResourceItem ritem = new ResourceItem(item.m_ImagePath,
                                filename, 
                                item.m_Title,
                                "",
                                item.m_ImageExtension,
                                0, // file size unknown
                                "n" + item.m_ItemId.ToString(),
                                item.m_CategoryID,
                                item.m_Timestamp,
                                true);

                            Store.addItem(ritem);
                        }
                    }
                }

                //
                // Check whether any files stored locally are no longer required
                //
                List<ResourceItem> LocalFiles = Store.GetAll();
                // This sweep runs even when nothing is pending. Any local item whose key matches
                // neither an "r" file id nor an "n" news id is flagged for deletion rather than
                // deleted here.
                foreach (ResourceItem item in LocalFiles)
                {
                    bool bDownloadItemFound = false;

                    foreach (DownloadFileDefinition fileDef in downloadList)
                    {
                        if (item.m_FileID == "r" + fileDef.FileId.ToString())
                        {
                            bDownloadItemFound = true;
                            break;
                        }
                    }
                    if (!bDownloadItemFound)
                    {
                        foreach (NewsItem newsitem in newsList)
                        {
                            if (item.m_FileID == "n" + newsitem.m_ItemId.ToString())
                            {
                                bDownloadItemFound = true;
                                break;
                            }
                        }
                    }

                    if (!bDownloadItemFound)
                    {
                        Store.SetToDelete(item, true);
                    }
                }


                // update all
                return downloadsPending;
            }
        }
        
        /// <summary>
        /// Reconciles the server's news items with the NewsStore and returns how many are new or
        /// changed. The check pass copies the order of unchanged items into the store. The apply
        /// pass removes changed items, re-adds every item whose title is still set, and removes
        /// stored items the server no longer lists.
        /// </summary>
        private int UpdateNewsItems(List<NewsItem> newsList, bool bOnlyCheckExistingFiles)
        {
            //
            // check against local store of files to see if any need updating
            // 
            int downloadsPending = 0;
            NewsStore Store = new NewsStore();
            foreach (NewsItem item in newsList)
            {
                NewsItem ExistingItem = Store.getItem(item.m_ItemId);
                bool bNeedToDownload = true;
                if (ExistingItem != null)
                {
                    // Does the file need to be updated?
                    if (item.m_Timestamp == ExistingItem.m_Timestamp)
                    {
                        bNeedToDownload = false;
                        // Order updates happen only in the check pass; otherwise a stored item
                        // whose timestamp matches is left untouched.
                        if (bOnlyCheckExistingFiles)
                        {
                            ExistingItem.m_Order = item.m_Order;
                            Store.Update(ExistingItem);
                        }
                    }
                    else
                    {
                        // We will have to download, so delete the existing file now
                        if (!bOnlyCheckExistingFiles)
                        {
                            Store.removeItem(ExistingItem);
                        }
                    }
                }
                if (bNeedToDownload)
                {
                    downloadsPending++;
                }
                else
                {
                    // This changes the caller's item. Because an empty title means up to date, an
                    // item whose title arrives empty is treated the same way and is never
                    // re-added.
                    item.m_Title = ""; // flag as being up to date
                }
            }

            // Nothing is written when only checking or when nothing changed, so the removal sweep
            // below also runs only when something is pending.
            if (bOnlyCheckExistingFiles || downloadsPending == 0)
            {
                // Nothing to do
                return downloadsPending;
            }
            // Update everything that has changed
            NewsItem newitem;
            foreach (NewsItem item in newsList)
            {
                if (!string.IsNullOrEmpty(item.m_Title)) // if not flagged
                {
                    // A fresh NewsItem is built from the server item's fields, and its order is
                    // copied over before it is added.
                    newitem = new NewsItem(item.m_Title, item.m_Subtitle, item.m_ImagePath, item.m_ImageExtension,
                        item.m_Text, item.m_ItemId, item.m_CategoryID, item.m_Timestamp);
                    newitem.m_Order = item.m_Order;

                    Store.addItem(newitem);
                }
            }
            //
            // Check whether any files stored locally are no longer required
            //
            List<NewsItem> LocalFiles = Store.GetAll();
            foreach (NewsItem item in LocalFiles)
            {
                bool bDownloadItemFound = false;

                foreach (NewsItem newsItem in newsList)
                {
                    if (item.m_ItemId == newsItem.m_ItemId)
                    {
                        bDownloadItemFound = true;
                        break;
                    }
                }

                if (!bDownloadItemFound)
                {
                    // Stored items whose id is missing from the server list are removed outright.
                    Store.removeItem(item);
                }
            }


            // update all
            return downloadsPending;
        }

        /// <summary>
        /// Adds each category and then, depth first, its children, so a parent is stored before its
        /// descendants. Top-level categories (ParentCategory null) get no parent fields; each child
        /// records its direct parent's id, title, and subtitle as the description.
        /// </summary>
        private void AddCategoriesToStore(long ParentId, CategoryDefinition ParentCategory, ResourceCategoriesStore CategoryStore, List<CategoryDefinition> CategoryList)
        {
            if (CategoryList != null)
            {
                foreach (CategoryDefinition catDef in CategoryList)
                {
                    ResourceCategoryItem item = new ResourceCategoryItem();
                    item.m_CategoryID = catDef.m_ID;
                    item.m_Title = catDef.m_Title;
                    item.m_Description = catDef.m_Subtitle;
                    if (ParentCategory != null)
                    {
                        item.m_ParentCategoryID = ParentCategory.m_ID;
                        item.m_ParentTitle = ParentCategory.m_Title;
                        item.m_ParentDescription = ParentCategory.m_Subtitle;
                    }

                    CategoryStore.addItem(item);
                    AddCategoriesToStore(catDef.m_ID, catDef, CategoryStore, catDef.m_Children);
                }
            }

        }

        /// <summary>
        /// Clears the list additions of Note fields found in each form XML. A form without a usable
        /// id attribute gets a synthetic negative id: -1 for the first form in the list, -2 for the
        /// second, and so on. The counter advances even for forms that fail to parse, and those
        /// forms are skipped silently.
        /// </summary>
        private void UpdateFormItems(List<string> formXmlList)
        {
            ListAddStore ListAddStore = new ListAddStore();
            int iDocUniqueId = -1;

            //
            // set new list values if necessary
            //
            foreach (string xmlString in formXmlList)
            {
                try
                {
                    XDocument XDoc = XDocument.Parse(xmlString);
                    XElement FormEl = XDoc.Root;
                    string TemplateId = null;
                    XAttribute idAttr = FormEl.Attribute("id");
                    if (idAttr != null)
                    {
                        TemplateId = FormEl.Attribute("id").Value;
                    }

                    int iDocId = iDocUniqueId;
                    if (!string.IsNullOrEmpty(TemplateId) && TemplateId.ToUpper() != "AUTO")
                    {
                        // A non-numeric id makes TryParse store 0, so "abc" gives document id 0
                        // rather than the synthetic id.
                        int.TryParse(FormEl.Attribute("id").Value, out iDocId);
                    }

                    //---------------------------------------------------
                    // Do Notes
                    long iFieldUniqueId = -1;
                    // A form with no Section elements is treated as a single section, its root;
                    // fields are read from its Group and Page children.
                    foreach (XElement SectionEl in
                        FormEl.Elements("Section").DefaultIfEmpty(FormEl))
                    {
                        foreach (XElement GroupEl in
                            SectionEl.Elements("Group").Union(SectionEl.Elements("Page")))
                        {
                            if (GroupEl != null)
                            {
                                foreach (XElement FieldEl in GroupEl.Elements("Field"))
                                {
                                    if (FieldEl != null)
                                    {

                                        string sType = (string)FieldEl.Attribute("type");
                                        if (!string.IsNullOrEmpty(sType))
                                        {
                                            long templateId = (long?)FieldEl.Attribute("templateId") ?? 0;
                                            // Each typed field uses up one synthetic id (-1, -2,
                                            // ...), counted across the whole form, which applies
                                            // when the field's id attribute is empty or AUTO. An
                                            // unparseable id becomes 0, and a missing templateId
                                            // is 0.
                                            long iListFieldId = iFieldUniqueId;
                                            iFieldUniqueId--;
                                            string fieldIdStr = (string)FieldEl.Attribute("id");
                                            if (!string.IsNullOrEmpty(fieldIdStr) && fieldIdStr.ToUpper() != "AUTO")
                                            {
                                                long.TryParse(fieldIdStr, out iListFieldId);
                                            }
                                            switch (sType)
                                            {
                                                case "Note":
                                                    // Only Note fields are affected: their stored list
                                                    // additions for this document, template and field
                                                    // are deleted.
                                                    ListAddStore.DeleteListAdditions(iDocId, templateId, iListFieldId);
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }

                }
                catch
                {
                }
                iDocUniqueId--;
            }
        }


        //
        // return false if the server data could not be retrieved
        public bool RetrieveFormsNow(out string Error)
        {
            // bConnnectionFailure and Error are reset before the queue check, so a call that
            // leaves early reports false with an empty Error.
            bConnnectionFailure = false;
            Error = "";
            lock (LockObject)
            {
                // The request is counted even when another refresh is running, so the running call
                // picks it up in its loop.
                QueuedRefresh++;
                if (bRunning)
                {
                    App.application.AppendDebugStatus("RetrieveFormsNow: refreshing already");
                    return false; // Avoid making two calls to the server at the same time
                }
                bRunning = true;
            }
            while (QueuedRefresh > 0)
            {
                lock (LockObject)
                {
                    QueuedRefresh--;
                }

                // Calculated last field values and temporary forms are cleared before each fetch,
                // whether or not the fetch succeeds.
                LastFieldValueStore LastFieldValueStore = new LastFieldValueStore();
                LastFieldValueStore.removeLocalValues(); // Remove all calculated ones

                NonPersistentFormStore.Clear(); // Clear any temporary forms


                Error = "";
                try
                {
                    // A specific ID setting selects test data instead of a server request.
                    if (AppSettings.IDSetting == "0000000001")
                    {
                        // Retrieving test data.
                         serverDataMap = ServerUtils.retrieveTestData(m_Handler);
                    }
                    else
                    {
                        serverDataMap = ServerUtils.retrieveServerData(m_Handler);
                    }
                    if (serverDataMap == null)
                    {
                        App.application.AppendDebugStatus("RetrieveFormsNow: No serverDataMap. Network has probaby disconnected.");
                        // A null map ends the refresh at once with false and no Error. The later
                        // store updates are skipped, and run ends quietly with failure.
                        bRunning = false;
                        lock (LockObject)
                        {
                            return false;
                        }
                    }
                }
                catch (System.Net.WebException)
                {
                    // After an exception the loop goes on. serverDataMap keeps its earlier value
                    // (null on a new instance), and Error is reset if the queue causes another
                    // fetch.
                    bConnnectionFailure = true;
                    Error = "Unable to connect to the server.";
                }
                catch (System.Exception ex)
                {
                    App.application.AppendDebugStatus(ex.ToString());
                    Error = "Unable to connect to the server.";
                }
                lock (LockObject)
                {
                    // Requests that arrived during the fetch collapse into one: a count of 3
                    // becomes 1, which gives exactly one more fetch.
                    if (QueuedRefresh >= 1)
                        QueuedRefresh = 1;
                }
            }


            // The flag is reset however this ends, so a failure here does not refuse every
            // later refresh as already running.
            try
            {
                //
                //  START newforms
                //
                if (serverDataMap != null && serverDataMap.ContainsKey(ServerUtils.APPLICATIONS_KEY))
                {
                    FormStore FormsStore = new FormStore();

                    object formListObj = serverDataMap[ServerUtils.APPLICATIONS_KEY];
                    // A value of the wrong type, or null, throws here, and the exception leaves
                    // the method after the finally block has cleared bRunning.
                    if (!(formListObj is List<string>))
                    {
                        throw new Exception("serverDataMap object not of the expected type.");
                    }
                    List<string> formsXMLList = (List<string>)formListObj;
                    if (formsXMLList == null)
                    {
                        // No forms defined when the get forms call was executed.  This state should be allowed since a user should be able to add a resource without a group.
                        return true;
                    }

                    // Note list additions are cleared before the form collection is built and
                    // stored.
                    UpdateFormItems(formsXMLList);

                    FormCollection Collection = new FormCollection(formsXMLList);
                    if (FormsStore != null)
                    {
                        FormsStore.Update(Collection);
                    }
                }



                //
                //  END newforms
                //

                // 
                // Update language list if returned
                //
                if (serverDataMap != null && serverDataMap.ContainsKey(ServerUtils.LANGUAGE_VALUES))
                {
                    // The as cast yields null if the value has another type, which leaves the
                    // language list null.
                    AppSettings.LanguageList = serverDataMap[ServerUtils.LANGUAGE_VALUES] as List<KeyValuePair<string,string>>;
                }

                //
                // Update resource categories
                //
                ResourceCategoriesStore ResourceCategoriesStore = new ResourceCategoriesStore();
                // The category stores are cleared only when the server answered, so a failed
                // fetch keeps them for offline use.
                if (serverDataMap != null)
                {
                    ResourceCategoriesStore.Clear();
                }
                if (serverDataMap != null && serverDataMap.ContainsKey(ServerUtils.RESOURCE_CATEGORIES_KEY))
                {
                    // This is a direct cast, so a value of another type throws out of the method.
                    List<CategoryDefinition> CategoryDefList = (List<CategoryDefinition>)serverDataMap[ServerUtils.RESOURCE_CATEGORIES_KEY];
                    AddCategoriesToStore(-1, null, ResourceCategoriesStore, CategoryDefList);
                }

				//
				// Update news categories. NOTE: Use the news store to list all categories (but exclude category items when displaying news).
				// Save all the categories until the data has been validated.
				NewsStore NewsCategoriesStore = new NewsStore();
				if (serverDataMap != null)
				{
					NewsCategoriesStore.Clear();
					NewsCategoriesStore.ClearCategories();
				}
				if (serverDataMap != null && serverDataMap.ContainsKey(ServerUtils.NEWS_CATEGORIES_KEY))
				{
					List<CategoryDefinition> NewsCategoryDefList = (List<CategoryDefinition>)serverDataMap[ServerUtils.NEWS_CATEGORIES_KEY];
					if (NewsCategoryDefList != null)
					{
						foreach (CategoryDefinition catDef in NewsCategoryDefList)
						{
							// Each news category is stored as a NewsItem with m_bCategory set,
							// holding only its id and title.
							NewsItem catItem = new NewsItem();
							catItem.m_CategoryID = catDef.m_ID;
							catItem.m_Title = catDef.m_Title; 
							catItem.m_bCategory = true;

							NewsCategoriesStore.addItem(catItem);
						}
					}
				}

				//
				// Update news items
				//
				if (serverDataMap != null && serverDataMap.ContainsKey(ServerUtils.NEWS_ITEMS_KEY))
				{
                    List<NewsItem> newsItemList = (List<NewsItem>)serverDataMap[ServerUtils.NEWS_ITEMS_KEY];
                    if (newsItemList != null)
                    {
                        // The check pass counts new or changed items, and the apply pass runs only
                        // if it finds at least one.
                        int iItemsToDownload = UpdateNewsItems(newsItemList, true);
                        if (iItemsToDownload > 0)
                        {
                            UpdateNewsItems(newsItemList, false);
                        }
                    }
				}




                //
                // Update resource files
                //
                if (serverDataMap != null && serverDataMap.ContainsKey(ServerUtils.DOWNLOAD_FILES_KEY))
                {
                    List<DownloadFileDefinition> downloadList = (List<DownloadFileDefinition>)serverDataMap[ServerUtils.DOWNLOAD_FILES_KEY];
                    // The count from the check pass is not used. The applying pass always follows,
                    // and it flags unneeded local files for deletion even when nothing is to be
                    // downloaded.
                    if (downloadList != null)
                    {
                        // Check files only first
                        UpdateFormsFiles(downloadList, true);
                        // Restart any background download, and overwrite in cache if required
                        UpdateFormsFiles(downloadList, false);
                    }
                }
            }
            finally
            {
                lock (LockObject)
                {
                    bRunning = false;
                }
            }

        // Returns true whenever a map is held. After a fetch that threw, this can be a map from an
        // earlier pass on the same instance, with Error still set.
        return serverDataMap != null;
    }

		public override void run()
        {
            DateTime startTime = DateTime.Now;

            string sErrorMsg;
            // A failed fetch with a message goes on to report it below.
            if (!RetrieveFormsNow(out sErrorMsg) && string.IsNullOrEmpty(sErrorMsg))
            {
                // Reached when a refresh is already running or the data map is null: failure is
                // reported at once with an empty message and no delay.
                m_Handler.end(false, sErrorMsg);
                return;
            }

            // Set busy spinner for at least 4 seconds
            TimeSpan runTime = (DateTime.Now - startTime);
            // A tick is 100 ns, so 40,000,000 ticks is 4 s; a fetch that took 1.5 s waits a
            // further 25,000,000 ticks, or 2.5 s.
            if (runTime.Ticks < 40000000)
            {
                // The event is never set, so WaitOne simply blocks for the remaining time.
                ManualResetEvent delayEvent = new ManualResetEvent(false);
                delayEvent.WaitOne(new TimeSpan(40000000 - runTime.Ticks));
            }

            if (!string.IsNullOrEmpty(sErrorMsg))
            {
                FormStore FormStore = new FormStore();
                // The advice added to the message depends on whether any forms are stored locally
                // to work from.
                if (FormStore.Count() == 0 )
                {
                    sErrorMsg = sErrorMsg + " Please try again later.";                    
                }
                else
                {
                    sErrorMsg = sErrorMsg + " You may continue to work out of coverage using form data from your last download.";
                }
                m_Handler.end(false, sErrorMsg);
            }
            else
            {
                m_Handler.end(true, null);
            }
        }
    }


}
