using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Threading;
using Windows.Networking.BackgroundTransfer;
using Windows.Storage;
using System.Net;
using System.Xml.Linq;
using System.Xml;
using Windows.Storage.Streams;
using ElreTro;
using System.Text;
using Windows.UI.Core;
using Windows.Foundation;
using Windows.Networking;
using Windows.ApplicationModel.Core;
using Windows.Web;
using System.Runtime.InteropServices.WindowsRuntime;
namespace ElreTro
{
    public class LocalOutboxService : BackgroundWorker
    {
        private object LockObject = new object();
        private const int CURRENT_OUTBOX_VERSION = 1;
        private int OutboxCount = -1;

        private ManualResetEvent CheckNowEvent = new ManualResetEvent(false);
        public DateTime? LastCheckStart = null;
        public DateTime? LastCheckFinish = null;

        public delegate void LocalOutboxServiceStatusHandler(String Message);

        private LocalOutboxServiceStatusHandler statusChangedHandler = null;
        public event LocalOutboxServiceStatusHandler StatusChanged
        {
            // A compare-and-swap loop adds the handler without a lock. If another thread changed
            // the delegate between the read and the swap, the combine is retried on the new value.
            add
            {
                LocalOutboxServiceStatusHandler StartVal = statusChangedHandler;
                LocalOutboxServiceStatusHandler OldVal;
                LocalOutboxServiceStatusHandler TempVal;
                do
                {
                    OldVal = StartVal;
                    TempVal = (LocalOutboxServiceStatusHandler)Delegate.Combine(OldVal, value);
                    StartVal = Interlocked.CompareExchange<LocalOutboxServiceStatusHandler>(ref statusChangedHandler, TempVal, OldVal);
                } while (StartVal != OldVal);
            }
            remove
            {
                LocalOutboxServiceStatusHandler Start_Val = statusChangedHandler;
                LocalOutboxServiceStatusHandler Old_Val;
                LocalOutboxServiceStatusHandler Temp_Val;
                do
                {
                    Old_Val = Start_Val;
                    Temp_Val = (LocalOutboxServiceStatusHandler)Delegate.Remove(Old_Val, value);
                    Start_Val = Interlocked.CompareExchange<LocalOutboxServiceStatusHandler>(ref statusChangedHandler, Temp_Val, Old_Val);
                } while (Start_Val != Old_Val);
            }
        }

        public delegate void LocalOutboxServiceCompletionHandler();
        protected LocalOutboxServiceCompletionHandler m_OnWorkerCompletedEvent;

        object UploadLockObject = new object();
        int ConcurrentUploads = 0;
        int ConcurrentFormUploads = 0;
        bool bWasMultiple = false;
        string CurrentUploadingFile = "";

        public bool IsUploadActive
        {
            get
            {
                return ConcurrentUploads > 0;
            }
            set
            {
            }
        }
        double ProgressRange = 0;
        double ProgressLocation = 0;

        public void InitProgress(double Range)
        {
            ProgressRange = Range;
            ProgressLocation = 0;
        }

        public void IncrementProgress(double Value)
        {
            ProgressLocation = ProgressLocation + Value;
            // The location is capped at the range so the progress fraction never goes above 1.
            if (ProgressLocation > ProgressRange)
            {
                ProgressLocation = ProgressRange;
            }
        }

        public void SetProgress(double Value)
        {
            ProgressLocation = Value;
            if (ProgressLocation > ProgressRange)
            {
                ProgressLocation = ProgressRange;
            }
        }

        public double GetProgress()
        {
            return ProgressLocation;
        }

        public double GetProgressDouble()
        {
            if (ProgressRange == 0)
            {
                return 0;
            }
            else
            {
                // The result is a fraction from 0 to 1, since the setters above cap the location
                // at the range. A zero range returns 0 instead of dividing by zero.
                return ProgressLocation / ProgressRange;
            }
        }

        public String getCurrentUploadingFile()
        {
            // An empty name and a null name both come back as null.
            if (!String.IsNullOrEmpty(CurrentUploadingFile))
            {
                return CurrentUploadingFile;
            }
            else
            {
                return null;
            }
        }

        public String getMajorStatus()
        {
            OutboxStore Store = new OutboxStore();

            int OutboxCount = Store.FormCount;
            if (OutboxCount > 0)
            {
                return String.Format("{0} Outbox Item{1}", OutboxCount, (OutboxCount == 1) ? "" : "s");
            }
            else
            {
                return "Outbox Empty";
            }
        }

        public String getMinorStatus()
        {
            if (!ServerUtils.IsConnectedToNetwork())
            {
                return "Network Not Available";
            }

            int LocalUploads = 0;
            int LocalFormUploads = 0;
            lock (UploadLockObject)
            {
                LocalUploads = ConcurrentUploads;
                LocalFormUploads = ConcurrentFormUploads;
            }
            // The counts are copied under the lock and then read outside it.
            if (LocalUploads == 0)
            {
                return "";
            }

            // An upload in progress with no form uploads can only be a diagnostics upload.
            if (LocalFormUploads == 0)
            {
                return "Uploading diagnostics";
            }

            if (LocalFormUploads > 1)
            {
                return "Uploading " + LocalFormUploads + " call reports";
            }

            if (!String.IsNullOrEmpty(CurrentUploadingFile))
            {
                return "Uploading \"" + CurrentUploadingFile + "\"";
            }
            else
            {
                return "Uploading data";
            }
        }

        public void CheckOutboxNow()
        {
            CheckNowEvent.Set();
        }

        // Local singleton instance
        private static LocalOutboxService _instance;
        // Private constructor to prevent instance creation
        private LocalOutboxService()
        {
        }
        // Accessing an instance as getter
        public static LocalOutboxService Instance
        {
            get
            {
                // The check is not locked, so two threads arriving at the same moment could each
                // create an instance.
                if (_instance == null)
                {
                    _instance = new LocalOutboxService();
                }
                return _instance;
            }
        }

        public String GetStatus()
        {
            OutboxStore Store = new OutboxStore();
            String sStatus = Store.FormCount.ToString();
            return sStatus;
        }

        public void SetWorkerCompletedEventHandler(LocalOutboxServiceCompletionHandler OnWorkerCompletedEvent)
        {
            m_OnWorkerCompletedEvent = OnWorkerCompletedEvent;
        }        
        
        public void OnRunWorkerCompletedEvent(Object sender, RunWorkerCompletedEventArgs e)
        {
            // Since we are updating the UI, we need to be on the UI thread.
            var ignored = CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(
             CoreDispatcherPriority.Normal,
             new DispatchedHandler(() =>
                 {
                     // If there is UI to tear down, it needs to happen here.
                     handleEnd();
                 }));

        }

        public void UpdateOutboxStatus()
        {
            // The delegate is copied first, so a handler removed on another thread cannot make it
            // null between the check and the call.
            LocalOutboxServiceStatusHandler evt = statusChangedHandler;
            if (evt != null)
            {
                evt(GetStatus());
            }
        }

        public int Count
        {
            get
            {
                OutboxStore Store = new OutboxStore();
                int Count = 0;
                lock (LockObject)
                {
                    Count = Store.Count();
                }
                return Count;
            }
            private set
            {

            }
        }

        private void FakeUploadWorker(TimeSpan HowLong)
        {
            int milliseconds = (int)HowLong.TotalMilliseconds / 100;
            // This loop has an empty body, so it takes no measurable time.
            for (int i = 0; i < milliseconds; i++)
            {
            }
            DateTime Finish = DateTime.Now + HowLong;
            InitProgress(HowLong.TotalMilliseconds);
            // Progress advances 100 per 100 ms tick, and the range is set to the total
            // milliseconds. A 10-second fake therefore climbs from 0 to 10000 in steps of 100.
            while (Finish > DateTime.Now)
            {
                new ManualResetEvent(false).WaitOne(100);
                IncrementProgress(100);
            }
            SetProgress(HowLong.TotalMilliseconds);
            // A further 3 seconds pass after progress reaches the end before the fake upload
            // returns.
            new ManualResetEvent(false).WaitOne(3000);
        }

        /// <summary>
        /// Starts a task that simulates an upload of the desired length
        /// </summary>
        /// <param name="HowLong"></param>
        private Task FakeUpload(TimeSpan HowLong)
        {
            Task job = new Task(() =>
            {
                FakeUploadWorker(HowLong);
            });

            job.Start();
            return job;
        }

        public static bool IsOutboxUpdateNeeded()
        {
            // A stored version equal to the current one means the items are already in the current
            // format, so no conversion is needed.
            int OutboxVersionNumber = AppSettings.GetIntValue(AppSettings.OUTBOX_VERSION);
            if (OutboxVersionNumber == CURRENT_OUTBOX_VERSION)
            {
                return false;
            }

            OutboxStore Store = new OutboxStore();
            List<OutboxItem> items = Store.GetAll();
            if (items.Count == 0)
            {
                // Nothing is left in an older format, so items queued from now on need no conversion.
                AppSettings.SetValue(AppSettings.OUTBOX_VERSION, CURRENT_OUTBOX_VERSION);
            }

            return (items.Count > 0);
        }

        public async static Task<bool> UpdateOutboxItemsForVersion()
        {
            int OutboxVersionNumber = AppSettings.GetIntValue(AppSettings.OUTBOX_VERSION);
            if (OutboxVersionNumber == CURRENT_OUTBOX_VERSION)
            {
                return false;
            }

            OutboxStore Store = new OutboxStore();
            List<OutboxItem> items = Store.GetAll();
            if (items.Count > 0)
            {
                App.application.AppendDebugStatus("Found " + items.Count + " outbox item" + (items.Count == 1 ? "" : "s") + " at startup. Converting " + (items.Count == 1 ? "it" : "them") + " to the new outbox item format.");
            }
            foreach (OutboxItem item in items)
            {
                await CreateOutboxUploadFile(item);
            }

            // The version is saved only after every item converted without throwing. An exception
            // leaves the version unchanged, so the conversion runs again at the next start.
            AppSettings.SetValue(AppSettings.OUTBOX_VERSION, CURRENT_OUTBOX_VERSION);

            return (items.Count > 0);
        }

        private bool processOutbox()
        {
            OutboxStore Store = new OutboxStore();
            OutboxStatusStore StatusStore = new OutboxStatusStore();
            BackgroundTransferStore TransferStore = new BackgroundTransferStore();

            List<OutboxItem> items = null;
            lock (LockObject)
            {
                items = Store.GetAll();
            }

            if (items == null)
            {
                return false;
            }

            int processed = 0;
            bool bStatusIsGood = true;
            foreach (OutboxItem item in items)
            {
                if (!bStatusIsGood)
                {
                    break;
                }

                // An item with a transfer record already has an upload in flight, so it is skipped
                // rather than submitted twice. The record is removed when HandleUploadAsync
                // finishes.
                BackgroundTransferItem ProcessingItem = TransferStore.getItemByReferenceId(item.m_ItemId);
                if (ProcessingItem != null)
                {
                    continue;
                }

                /* if there is no matching upload item, then submit this item */
                {
                    CurrentUploadingFile = (item.IsDiagnosticItem() ? null : item.m_Name);
                    InitProgress(0);
                    UpdateOutboxStatus();
                    try
                    {
                        /* this is blocking */
                        bool bWasProcessed = false;

                        // Forms from this user ID are not sent to the server.
                        if (item.getUserID() == "0000000001")
                        {
                            // Simulate an upload
                            Task job = FakeUpload(new TimeSpan(0, 0, 10));
                            job.Wait();
                            if (String.IsNullOrEmpty(item.getName()))
                            {
                                StatusStore.updateStatus("Form ignored. Forms submitted with ID 0000000001 are ignored. The forms do not come from the server and would be rejected.");
                            }
                            else
                            {
                                StatusStore.updateStatus(String.Format("\"{0}\" ignored. Forms submitted with ID 0000000001 are ignored. The forms do not come from the server and would be rejected.", item.getName()));
                            }
                            Store.removeItem(item.m_ItemId);
                            new PhotoStore().RemovePhotosForOutboxItemId(item.m_ItemId);
                            bWasProcessed = true;
                        }
                        else
                        {
                            // submitData only starts the background upload and returns. The result
                            // means the upload was started, not that it finished.
                            var Task = submitData(item);
                            Task.Wait();
                            bWasProcessed = Task.Result;
                        }

                        if (!bWasProcessed)
                        {
                            /* the item stays in the outbox for another attempt; stop processing
                               the remaining items for now */
                            bStatusIsGood = false;
                        }
                    }
                    catch (AggregateException Ex)
                    {
                        string sMessage = Ex.InnerException.Message;
                        App.application.AppendDebugStatus("Processing outbox item " + item.m_SubmissionGuid);
                        App.application.AppendDebugStatus(sMessage);
                    }
                    catch (Exception Ex)
                    {
                        String sMessage = Ex.Message;
                        App.application.AppendDebugStatus("Processing outbox item " + item.m_SubmissionGuid);
                        App.application.AppendDebugStatus(sMessage);
                    }
                }
            }
            // processed is never incremented, so this always returns false. The caller's while
            // loop therefore runs processOutbox once per pass.
            return (processed > 0);
        }

        /// <summary>
        /// Called when a backgound upload file has been created, and the other files have been associated with the
        /// outbox item.
        /// </summary>
        /// <param name="result"></param>
        public static void TriggerEventCallBack(IAsyncResult result)
        {
            ManualResetEvent UploadReady = (ManualResetEvent)result.AsyncState;
            UploadReady.Set();
        }

        public void ClearOutbox()
        {
            // Photos and outbox entries are deleted one item at a time, so a failure on one item
            // is logged and the rest are still cleared.
            lock (LockObject)
            {
                OutboxStore Store = new OutboxStore();
                int OutboxCount = Store.Count();
                if (OutboxCount == 0)
                {
                    return;
                }

                OutboxStatusStore StatusStore = new OutboxStatusStore();
                List<OutboxItem> items = Store.GetAll();
                foreach (OutboxItem item in items)
                {
                    try
                    {
                        if (!item.IsDiagnosticItem())
                        {
                            if (String.IsNullOrEmpty(item.getName()))
                            {
                                StatusStore.updateStatus("Data deleted.");
                            }
                            else
                            {
                                StatusStore.updateStatus(String.Format("\"{0}\" deleted.", item.getName()));
                            }
                        }
                        PhotoStore photoStore = new PhotoStore();
                        photoStore.RemovePhotosForOutboxItemId(item.m_ItemId);
                        Store.removeItem(item);
                    }
                    catch (AggregateException Ex)
                    {
                        App.application.AppendDebugStatus("Deleting outbox item " + item.m_SubmissionGuid);
                        App.application.AppendDebugStatus(Ex.ToString());
                    }
                    catch (Exception Ex)
                    {
                        App.application.AppendDebugStatus("Deleting outbox item " + item.m_SubmissionGuid);
                        App.application.AppendDebugStatus(Ex.ToString());
                    }
                }

                /* remove all items from the background transfer list. We will have removed all the files */
                BackgroundTransferStore TransferStore = new BackgroundTransferStore();
                List<BackgroundTransferItem> TransferItems = TransferStore.GetAll();
                foreach (BackgroundTransferItem TransferItem in TransferItems)
                {
                    try
                    {
                        TransferStore.removeItem(TransferItem);
                    }
                    catch
                    {

                    }
                }
            }
            // The counters are reset outside UploadLockObject. Uploads still running decrement
            // them when they finish, which can take the counts below zero.
            ConcurrentUploads = 0;
            ConcurrentFormUploads = 0;
            UpdateOutboxStatus();
        }

        /// <summary>
        /// Creates the upload file for an outbox item, containing the submission XML adjusted
        /// with the time elapsed since the item was completed.
        /// </summary>
        /// <param name="Item"></param>
        /// <returns></returns>
        public async static Task<bool> CreateOutboxUploadFile(OutboxItem Item)
        {
            String FileName = String.Format("outboxitem_{0}.xml", Item.m_SubmissionGuid.ToString());
            SendObject ProcessString = null;

            try
            {
                /* the file is created ahead of time, so update it with the submissionTimeOffset
                used to adjust for the fact the device clock might be way off
                */
                ProcessString = await adjustSubmissionDataPriorToSend(Item.getSubmissionXml(), Item.getEndTime());

                // ReplaceExisting overwrites any upload file left from an earlier attempt. The
                // file is keyed by the submission Guid.
                StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync(FileName, CreationCollisionOption.ReplaceExisting);
                using (IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.ReadWrite))
                {
                    /* write to the file from the beginning, we will be overwriting all the old content */
                    stream.Seek(0);
                    await ProcessString.writeAllToStream(stream);
                }
            }
            catch (XmlException XmlEx)
            {
                String sMessage = XmlEx.Message;
                App.application.AppendDebugStatus("Processing outbox item " + Item.m_SubmissionGuid);
                App.application.AppendDebugStatus(sMessage);

                // XML errors escape as a generic Exception. Other failures return false, and
                // UpdateOutboxItemsForVersion does not check that result.
                throw new Exception("Internal Xml Error: " + XmlEx.Message);
            }
            catch (Exception Ex)
            {
                App.application.AppendDebugStatus("Processing outbox item " + Item.m_SubmissionGuid);
                App.application.AppendDebugStatus(Ex.ToString());
                return false;
            }
            if (ProcessString != null)
            {
                // DeleteIncudedFiles runs only after the write succeeded. On failure the converted
                // photo files are kept so a later attempt can reuse them.
                ProcessString.DeleteIncudedFiles();
            }
            return true;
        }

        /// <summary>
        /// Updates BackgroundTransferStore so it has the correct entries, all of the entries have
        /// matching Outbox Items, and all of the outstanding Background Transfer Tasks have
        /// Handlers registered so they are monitored and removed when they finish.
        /// </summary>
        public async Task UpdateBackgroundTransferHandlers()
        {
            BackgroundTransferStore TransferStore = new BackgroundTransferStore();
            OutboxStore Store = new OutboxStore();
            IReadOnlyList<UploadOperation> CurrentTasks = await BackgroundUploader.GetCurrentUploadsAsync();

            /* remove any transfer items that have no outbox item or do not appear in the current upload list.
               these have probably completed while we are loading, so we will just have missed them.
            */
            List<BackgroundTransferItem> TransferItems = TransferStore.GetAll();
            foreach (BackgroundTransferItem TransferItem in TransferItems)
            {
                /* remove any transfer entries that have already been deleted. this means the outbox item
                either succeeded or failed and has been deleted
                */
                OutboxItem Item = Store.getItem(TransferItem.m_ReferenceItemId);
                if (Item == null)
                {
                    TransferStore.removeItem(TransferItem);
                    continue;
                }

                bool bFound = false;
                foreach (UploadOperation CurrentTask in CurrentTasks)
                {
                    if (CurrentTask.Guid.ToString() == TransferItem.m_Guid)
                    {
                        bFound = true;
                        break;
                    }
                }
                // A record with no matching live upload most likely finished while the app was not
                // running, so it is dropped. processOutbox can then submit the item again.
                if (!bFound)
                {
                    TransferStore.removeItem(TransferItem);
                }
            }

            /* 
                For any tasks that remain in the background transfer store, attach a progress
                handler and completion handler.
            */
            foreach (UploadOperation Task in CurrentTasks)
            {
                BackgroundTransferItem TransferItem = TransferStore.getItem(Task.Guid.ToString());
                if (TransferItem == null)
                {
                    continue;
                }

                /* no outbox entry exists anymore, so we need to cancel it. */
                OutboxItem Item = Store.getItem(TransferItem.m_ReferenceItemId);
                if (Item == null)
                {
                    // An upload that is still running for a deleted outbox item is cancelled
                    // rather than reattached.
                    Task.AttachAsync().Cancel();
                    continue;
                }

                // start=false reattaches to the running operation instead of starting it. The
                // timing base is DateTime.Now, so the logged upload time counts only from this
                // reattach.
                HandleUploadAsync(TransferItem != null ? TransferItem.m_Name : "", TransferItem.m_ReferenceItemId, Item, Task, false, DateTime.Now);
            }
        }

        /// <summary>
        /// Progress callback for uploads. When only one form upload is left after several
        /// ran at once, shows the name of the remaining upload.
        /// </summary>
        /// <param name="upload"></param>
        private void UploadProgress(UploadOperation upload)
        {
            lock (UploadLockObject)
            {
                // This blocks on GetCurrentUploadsAsync while holding UploadLockObject. It runs
                // only in the narrow case where a run of several uploads has dropped to one form
                // upload.
                if (ConcurrentFormUploads == 1 && bWasMultiple)
                {
                    IAsyncOperation<IReadOnlyList<UploadOperation>> Operation = BackgroundUploader.GetCurrentUploadsAsync();
                    Operation.AsTask().Wait();
                    IReadOnlyList<UploadOperation> CurrentTasks = Operation.GetResults();
                    if (CurrentTasks.Count == 1)
                    {
                        UploadOperation CurrentTask = CurrentTasks[0];
                        if (CurrentTask != null)
                        {
                            BackgroundTransferStore TransferStore = new BackgroundTransferStore();
                            BackgroundTransferItem TransferItem = TransferStore.getItem(CurrentTask.Guid.ToString());
                            if (TransferItem == null)
                            {
                                CurrentUploadingFile = "";
                            }
                            else
                            {
                                CurrentUploadingFile = TransferItem.m_Name;
                            }
                        }
                    }
                }
            }
            UpdateOutboxStatus();
        }

        public static String CreateSubmissionLog(OutboxItem Item, String TimeSpanString, bool bSubmittingNow)
        {
            String Name = Item.getName();
            if (String.IsNullOrEmpty(Name))
            {
                Name = "Data";
            }

            String DiagnosticsString;
            if (bSubmittingNow)
            {
                DiagnosticsString = String.Format("\"{0}\" submitting to Outbox.\n{1}\n", Name, Item.m_SubmissionGuid);
            }
            else
            {
                DiagnosticsString = String.Format("\"{0}\" submitted successfully.\n{1}\nUpload time was " + TimeSpanString + "\n", Name, Item.m_SubmissionGuid);
            }

            /* Generate a diagnostic string from the xml data, identifying the key elements
               that get reported, to help server side queries */

            try
            {
                XDocument Doc = XDocument.Parse(Item.getSubmissionXml());
                if (Doc == null)
                {
                    return DiagnosticsString;
                }
                XElement Root = Doc.Root;
                if (Root == null)
                {
                    return DiagnosticsString;
                }
                // Descendants of the root are searched, so a DataSubmission root element itself is
                // not matched.
                XElement DataSubmission = Root.Descendants().Where(Descendant => Descendant.Name == "DataSubmission").FirstOrDefault();
                if (DataSubmission == null)
                {
                    return DiagnosticsString;
                }
                List<XElement> Fields = DataSubmission.Descendants().Where(Descendant => Descendant.Name == "Field").ToList();
                if (Fields == null || Fields.Count == 0)
                {
                    return DiagnosticsString;
                }

                /* just add the first five to the diagnostic log entry */
                int TotalOutputted = 0;
                String FieldString = "";
                if (bSubmittingNow)
                {
                    FieldString += "Global Keys:\n";
                    foreach (KeyValuePair<string, string> keyPair in AppSettings.globalValueIds)
                    {
                        FieldString += keyPair.Key.ToString() + "=" + keyPair.Value.ToString() + "\n";
                    }
                }
                // At most five non-empty fields are listed, and the field text is cut to 256
                // characters. When submitting, the global keys count toward that limit, so they
                // can crowd out the fields.
                for (int i = 0; i < Fields.Count; i++)
                {
                    XElement Field = Fields[i];
                    if (String.IsNullOrEmpty(Field.Value))
                    {
                        continue;
                    }
                    String FieldId = (String)Field.Attribute("id") ?? "(unknown)";
                    FieldString += "Field Id=" + FieldId + ", Value=" + Field.Value + "\n";
                    // The cut to 256 characters can fall in the middle of a field value.
                    if (FieldString.Length > 256)
                    {
                        FieldString = FieldString.Substring(0, 256);
                        break;
                    }
                    TotalOutputted++;
                    if (TotalOutputted > 4)
                    {
                        break;
                    }
                }
                DiagnosticsString += FieldString;

            }
            catch
            {
                /* swallow any exception, it just means we missed out some
                   diagnostic information */
            }

            return DiagnosticsString;
        }

        private void FinishedItemUpload(OutboxItem Item, DateTime Start, String ResponseLogEntry)
        {
            OutboxStatusStore StatusStore = new OutboxStatusStore();
            TimeSpan Delta = DateTime.Now - Start;
            String DeltaString = FormattingUtils.MinimalSpan(Delta, false);
            String SubmissionLogEntry = CreateSubmissionLog(Item, DeltaString, false);

            // The success entry is written before the item and its photos are deleted. A crash in
            // between leaves a logged item that is still in the outbox.
            StatusStore.updateStatusWithEol(SubmissionLogEntry);

            /* Log this as server diagnostics. (Client diagnostics are closed at this stage).*/
            App.application.AppendDebugStatus(ResponseLogEntry + SubmissionLogEntry);
            // Now delete it from the outbox

            OutboxStore Store = new OutboxStore();
            // The outbox entry is removed before its photos are deleted.
            Store.removeItem(Item.m_ItemId);
            PhotoStore photoStore = new PhotoStore();
            photoStore.RemovePhotosForOutboxItemId(Item.m_ItemId);
            CurrentUploadingFile = null;
            InitProgress(0);
        }

        private async Task HandleUploadAsync(String Name, long OutboxItemId, OutboxItem Item, UploadOperation upload, bool start, DateTime Start)
        {
            bool IsDiagnostic;
            lock (UploadLockObject)
            {
                IsDiagnostic = Item.IsDiagnosticItem();
                // bWasMultiple is set the first time two uploads overlap and is never cleared in
                // this class. UploadProgress relies on it to switch the status back to a single
                // file name.
                ConcurrentUploads++;
                if (ConcurrentUploads > 1)
                {
                    bWasMultiple = true;
                }
                if (!IsDiagnostic)
                {
                    ConcurrentFormUploads++;
                }
            }
            try
            {
                Progress<UploadOperation> progressCallback = new Progress<UploadOperation>(UploadProgress);
                if (start)
                {
                    // Start the upload and attach the progress handler.
                    await upload.StartAsync().AsTask(progressCallback);
                }
                else
                {
                    // The upload was already running when the application started, re-attach the progress handler.
                    await upload.AttachAsync().AsTask(progressCallback);
                }

                ResponseInformation response = upload.GetResponseInformation();
                var reader = new DataReader(upload.GetResultStreamAt(0));
                // The read length comes from TotalBytesToReceive, the size of the server response,
                // not of the uploaded file.
                UInt32 fileLength = await reader.LoadAsync((UInt32)upload.Progress.TotalBytesToReceive);
                String ResponseText = reader.ReadString(fileLength);
                String ResponseLogEntry = "";
                // A response that doesn't confirm the submission throws, like an error element,
                // so the item stays in the outbox for another attempt.
                if (String.IsNullOrEmpty(ResponseText))
                {
                    throw new Exception("Zero-length response from server.");
                }
                else
                {
                    ResponseLogEntry += "Response to submitting:\n" + Item.m_SubmissionGuid + "\n" + ResponseText + "\n";

                    XDocument ResponseDocument = XDocument.Parse(ResponseText);
                    XElement ResponseRoot = ResponseDocument.Root;
                    // Both capitalisations are tried because the server may use either. An error
                    // element throws, so the item stays in the outbox for another attempt.
                    XElement ErrorNode = ResponseDocument.Descendants().Where(Descendant => Descendant.Name == "ErrorMessage").FirstOrDefault();
                    if (ErrorNode == null)
                    {
                        /* try this for case sensitivity */
                        ErrorNode = ResponseDocument.Descendants().Where(Descendant => Descendant.Name == "errorMessage").FirstOrDefault();
                    }
                    if (ErrorNode != null)
                    {
                        // HtmlDecode undoes any entity encoding the server applied to the error
                        // text.
                        throw new Exception(WebUtility.HtmlDecode(ErrorNode.Value));
                    }

                    XElement ProcessingResult = ResponseDocument.Descendants().Where(Descendant => Descendant.Name == "ProcessingResult").FirstOrDefault();
                    if (ProcessingResult == null)
                    {
                        throw new Exception("Invalid server response. No processing result.");
                    }
                    else
                    {
                        XElement Message = ProcessingResult.Elements().Where(Descendant => Descendant.Name == "Message").FirstOrDefault();
                        if (Message == null)
                        {
                            Message = ProcessingResult.Elements().Where(Descendant => Descendant.Name == "message").FirstOrDefault();
                        }
                        if (Message == null)
                        {
                            ResponseLogEntry += "Invalid server response. No processing result message result.\n";
                        }
                        else
                        {
                            String ResponseMessage = Message.Value;
                        }
                    }
                    // Now process the response looking for configuration options.
                    // Scan the document once, collecting any contents of ApplicationConfigValue nodes, and setting their
                    // elements into the app settings.
                    try
                    {
                        // Server responses can change app settings. Every ApplicationConfigValue
                        // element with a non-empty key and a value attribute is written straight
                        // into AppSettings. Failures here are only logged and do not stop the item
                        // being removed.
                        foreach (XElement node in ResponseDocument.Descendants().Where(p => p.Name.LocalName == "ApplicationConfigValue"))
                        {
                            String Key = (String)node.Attribute("key");
                            String Value = (String)node.Attribute("value");
                            if (!String.IsNullOrEmpty(Key) && Value != null)
                            {
                                AppSettings.SetValue(Key, Value);
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        App.application.AppendDebugStatus(Ex.Message);
                    }
                }



                /* Submit processed with no exceptions, so remove the item from the outbox. */
                bool IsLocked = false;
                try
                {
                    // Monitor.Enter with the IsLocked flag makes the finally release the lock only
                    // when it was actually taken. The lock is held across FinishedItemUpload, so
                    // counters and progress are not changed under it by other callbacks.
                    Monitor.Enter(UploadLockObject, ref IsLocked);
                    FinishedItemUpload(Item, Start, ResponseLogEntry);
                }
                finally
                {
                    if (IsLocked)
                    {
                        Monitor.Exit(UploadLockObject);
                    }
                }

            }
            catch (TaskCanceledException)
            {
                App.application.AppendDebugStatus("TaskCanceledException");
            }
            catch (System.IO.FileNotFoundException Ex)
            {
                App.application.AppendDebugStatus(Ex.ToString());
            }
            catch (Exception Ex)
            {
                /* only log failures the background transfer API cannot classify */
                WebErrorStatus Status = BackgroundTransferError.GetStatus(Ex.HResult);
                if (Status == WebErrorStatus.Unknown)
                {
                    App.application.AppendDebugStatus("Processing outbox item " + Item.m_SubmissionGuid + ". Upload failed. Exception is " + Ex.Message);
                    App.application.AppendDebugStatus(Ex.ToString());
                }
            }
            finally
            {
                // This runs on every outcome, so the counters raised at entry always come back
                // down. The transfer record is removed even when the upload failed, which lets
                // processOutbox submit the item again.
                bool IsLocked = false;
                try
                {
                    Monitor.Enter(UploadLockObject, ref IsLocked);
                    LastCheckFinish = DateTime.Now;
                    BackgroundTransferStore TransferStore = new BackgroundTransferStore();
                    BackgroundTransferItem TransferItem = TransferStore.getItem(upload.Guid.ToString());
                    if (TransferItem != null)
                    {
                        TransferStore.removeItem(TransferItem);
                    }

                    ConcurrentUploads--;
                    if (!IsDiagnostic)
                    {
                        ConcurrentFormUploads--;
                    }
                }
                finally
                {
                    if (IsLocked)
                    {
                        Monitor.Exit(UploadLockObject);
                    }
                }
                UpdateOutboxStatus();
            }
        }

        /// <summary>
        /// Return false if the item could not be submitted now, i.e. we did not have a network
        /// connection, or the submission could not be started.
        /// </summary>
        public async Task<bool> submitData(OutboxItem Item)
        {
            DateTime Start = DateTime.Now;
            String DiagnosticFileName = String.Format("outboxitem_{0}.xml", Item.m_SubmissionGuid.ToString());
            // Upload files are named after the item id first, with the submission-Guid name as the
            // fallback. CreateOutboxUploadFile writes only the Guid name.
            String FileName = String.Format("outboxitem_{0}.xml", Item.m_ItemId.ToString());            // for all other items

            // The network and server checks come first, so a device that is offline leaves the
            // item untouched and returns false.
            if (!ServerUtils.IsConnectedToNetwork())
            {
                return false;
            }
            if (!ServerUtils.testConnectionToServer(AppSettings.GetServerUrl(), false))
            {
                return false;
            }
            try
            {
                {
                    String TargetURL = Item.getUrl();
                    if (String.IsNullOrEmpty(TargetURL))
                    {
                        /* default to the main server if no URL is supplied */
                        TargetURL = AppSettings.GetServerUrl();
                    }
                    URL Url = new URL(TargetURL);
                    Url.AddParameter("command", AppSettings.GetValue(AppSettings.SERVER_SUBMIT_KEY));
                    Url.AddParameter("submissionId", Item.m_SubmissionGuid);
                    App.application.GetURLSubmissionParameters(ref Url);

                    /* 
                     * Submit a file rather than a stream, so the API knows the length
                     * of the content ahead of time.
                     */
                    String BackgroundFileName = FileName;
                    long BackgroundFileLength = 0;
                    if (!FileUtils.LocalFileExists(BackgroundFileName))
                    {
                        BackgroundFileName = DiagnosticFileName;
                    }
                    if (FileUtils.LocalFileExists(BackgroundFileName))
                    {
                        BackgroundFileLength = FileUtils.LocalFileSize(BackgroundFileName);
                    }

                    /*
                        A missing or empty file means whatever was going to happen with this upload has failed.
                    */
                    if (BackgroundFileLength == 0)
                    {
                        /* delete it and recreate it */
                        FileUtils.DeleteLocalFile(BackgroundFileName);
                        App.application.AppendDebugStatus("Recreating missing upload file. Photos might be lost. Submission Guid is " + Item.m_SubmissionGuid);
                        if (await CreateOutboxUploadFile(Item))
                        {
                            BackgroundFileLength = FileUtils.LocalFileSize(BackgroundFileName);
                        }
                        else
                        {
                            // FailIfExists throws if a file of that name already exists. That
                            // exception goes to the general catch, and the item is reported as not
                            // submitted.
                            StorageFile file = await ApplicationData.Current.LocalFolder.CreateFileAsync(BackgroundFileName, CreationCollisionOption.FailIfExists);
                            App.application.AppendDebugStatus("Unrecoverable error trying to create the upload file. An empty file is being created t allow the server to log this information. No dta is being sent to the server.");
                        }
                    }
                    // The length recorded on the URL is taken before the upload starts, and it is
                    // 0 when the file could not be rebuilt.
                    Url.AddParameter("xmlLength", BackgroundFileLength.ToString());
                    StorageFile MainFile = await ApplicationData.Current.LocalFolder.CreateFileAsync(BackgroundFileName, CreationCollisionOption.OpenIfExists);
                    StorageFile BackgroundMainFile = MainFile;
                    IStorageFile BackGroundFile;

                    BackGroundFile = BackgroundMainFile;

                    /* create an operation that can be whisked back off when we resume */
                    BackgroundUploader uploader = new BackgroundUploader();
                    // Create a new upload operation.
                    UploadOperation upload = uploader.CreateUpload(new Uri(Url.ToString(), UriKind.Absolute), BackGroundFile);

                    /* 
                     * Create a new entry containing the right information to display
                     * all the upload transactions in progress
                     */
                    Guid TargetGuid = upload.Guid;
                    BackgroundTransferItem TransferItem = new BackgroundTransferItem(TargetGuid.ToString(), Item.getName(), Item.m_ItemId, true);
                    BackgroundTransferStore Store = new BackgroundTransferStore();
                    // The record is stored before the upload is started, so a restart mid-upload
                    // still finds which outbox item the transfer belongs to.
                    Store.addItem(TransferItem);

                    /*
                        The entry is added to BackgroundTransferStore directly before starting the upload, so
                        the information that we are doing an upload for an item in the Outbox is there.
                     */

                    /* start the upload; it is monitored in the background */
                    HandleUploadAsync(Item.getName(), Item.m_ItemId, Item, upload, true, Start);

                }
            }
            catch (WebException)
            {
                return false;
            }
            catch (XmlException XmlEx)
            {
                String sMessage = XmlEx.Message;
                App.application.AppendDebugStatus(sMessage);

                // XML errors are rethrown rather than reported as false. processOutbox catches
                // them and goes on to the next item.
                throw new Exception("Internal Xml Error: " + XmlEx.Message);
            }
            catch (Exception Ex)
            {
                String sMessage = Ex.Message;
                App.application.AppendDebugStatus(sMessage);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Updates or creates a SubmissionTimeOffset element in the string in sSubmissionXml, where the
        /// difference between EndTime and DateTime.Now is set into the element.
        /// </summary>
        /// <param name="sSubmissionXml"></param>
        /// <param name="EndTime"></param>
        /// <returns></returns>
        public async static Task<SendObject> adjustSubmissionDataPriorToSend(String sSubmissionXml, DateTime EndTime)
        {
            XDocument Doc = null;
            SendObject BackGroundUploadFile = null;
            String sUpdated = null;
            try
            {
                String DataSubmissionStart = "<DataSubmission";
                int Index = -1;
                // The attribute is spliced into the raw text rather than added through XDocument.
                // The text, and any CDATA in Photo nodes, is then sent exactly as stored apart
                // from the inserted attribute. Only the first occurrence of the tag gets the
                // attribute.
                if ((Index = sSubmissionXml.IndexOf(DataSubmissionStart)) >= 0)
                {
                    /* get the start of the DataSubmission element */
                    Index += DataSubmissionStart.Length;
                    sUpdated = sSubmissionXml.Substring(0, Index);

                    /* create a new SubmissionTimeOffset element and place it there */
                    sUpdated += " submissionTimeOffset=\"";
                    TimeSpan Span = DateTime.Now - EndTime;
                    // Ticks are 100 ns units, so dividing by TicksPerMillisecond gives whole
                    // milliseconds. For example, an item completed 2.5 seconds ago gives
                    // 25,000,000 ticks, which becomes submissionTimeOffset="2500". A device clock
                    // behind EndTime gives a negative value.
                    sUpdated += Span.Ticks / TimeSpan.TicksPerMillisecond;
                    sUpdated += "\" ";

                    /* add all the remaining content in the original */
                    sUpdated += sSubmissionXml.Substring(Index);
                }
                else
                {
                    sUpdated = sSubmissionXml;
                }
                /* Create the object that will represent the outgoing file, using the
                  updated submissionTimeOffset, and the original input file */
                BackGroundUploadFile = new SendObject();

                Doc = XDocument.Parse(sUpdated);
            }
            catch (Exception)
            {
                /* 
                    Some characters stop XDocument from parsing, so remove them and try again.
                */
                try
                {
                    // sUpdated is still null here if the first parse failed before it was set, for
                    // example on null input. The retry then works on that value.
                    sUpdated = StringUtils.XMLRemoveTroublesomeCharacters(sUpdated);
                    Doc = XDocument.Parse(sUpdated);
                }
                catch (Exception Ex)
                {
                    String Diags = Ex.Message;
                    App.application.AppendDebugStatus(Diags);

                    throw new Exception("Error parsing submission XML: " + Ex.Message);
                }
            }

            List<ConvertedPhotoInfo> convertedPhotoInfos = new List<ConvertedPhotoInfo>();
            // Photo nodes are found on the parsed copy, but the upload chunks are cut from the
            // sUpdated text. Both must keep the same Photo order for files to land in the right
            // node.
            List<XElement> photoNodes = Doc.Descendants().Where(Descendant => Descendant.Name == "Photo").ToList();
            foreach (XElement photoNode in photoNodes)
            {
                try
                {
                    ConvertedPhotoInfo converted = await ConvertPhoto(photoNode);
                    // A photo that can't be sent keeps its place as null, so the later files
                    // still go into their own Photo nodes.
                    convertedPhotoInfos.Add((converted != null && converted.FileName != null) ? converted : null);
                }
                catch (Exception Ex)
                {
                    App.application.AppendDebugStatus(Ex.Message);
                    convertedPhotoInfos.Add(null);
                }
            }

            // With no converted photos, the whole adjusted XML becomes the single chunk of the
            // upload file.
            if (convertedPhotoInfos.Count == 0)
            {
                // No converted photos, so make a single entry.
                BackGroundUploadFile.addString(sUpdated);
            }
            else
            {
                // Converted photos are paired with end tags strictly by position, so the first
                // converted photo goes before the first end tag. A photo that failed to convert
                // holds its place in the list as null and gets no file.
                int photoNodeStart = 0;
                // The text is split at each Photo end tag, and the converted photo file is
                // inserted before it, to avoid XML parsing issues with content in Photo node elements
                // (namely CDATA).
                foreach (ConvertedPhotoInfo convertedPhotoInfo in convertedPhotoInfos)
                {
                    // The search starts one past the previous split point, so a split that landed
                    // on an end tag moves on to the next one. Each string chunk ends just before
                    // its end tag, and the following chunk begins with that tag. With no end tag
                    // left, the remaining converted photos are skipped and the rest of the text
                    // goes out as one string.
                    int photoNodeEnd = sUpdated.IndexOf("</Photo>", photoNodeStart + 1);
                    if (photoNodeEnd < 0)
                    {
                        break;
                    }
                    BackGroundUploadFile.addString(sUpdated.Substring(photoNodeStart, photoNodeEnd - photoNodeStart));
                    if (convertedPhotoInfo == null)
                    {
                        photoNodeStart = photoNodeEnd;
                        continue;
                    }

                    try
                    {
                        BackGroundUploadFile.addFile(convertedPhotoInfo.FileName, convertedPhotoInfo.FileLength);
                    }
                    catch (Exception edf)
                    {
                        sUpdated = edf.Message;
                        App.application.AppendDebugStatus(sUpdated);
                        /* there was a problem - we have a Photo node, but no corresponding
                           file, or the optimisation resulted in an excessively large file. */
                        throw edf;
                    }
                    photoNodeStart = photoNodeEnd;
                }
                // The tail from the last split point to the end, including the final end tag,
                // closes the document.
                BackGroundUploadFile.addString(sUpdated.Substring(photoNodeStart));
            }

            return BackGroundUploadFile;
        }

   
        /// <summary>
        /// Cancel the background worker synchronously. Even waits until we KNOW its canceled
        /// to return, which is pretty much the same as NOT doing a background,
        /// and less efficient.
        /// </summary>
        public void Cancel()
        {
            CancelAsync();
            // This polls every millisecond until the worker reports it is no longer busy.
            while (IsBusy)
            {
                CancelAsync();
                new ManualResetEvent(false).WaitOne(1);
            }
        }

        /// <summary>
        /// Prepare and execute the background worker.
        /// </summary>
        public void begin()
        {
            if (IsBusy)
            {
                return;
            }
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            // The handler is removed before it is added, so a worker started again after it
            // ended runs one copy.
            DoWork -= new DoWorkEventHandler(DoWorkHandler);
            DoWork += new DoWorkEventHandler(DoWorkHandler);
            RunWorkerAsync();
        }

        /// <summary>
        /// report any status message to the UI for the end user.
        /// </summary>
        /// <param name="sStatus"></param>
        public void updateStatus(String sStatus)
        {
            ReportProgress(100, sStatus);
        }

        /// <summary>
        /// report that the background thread is finished. need to check the state of the
        /// outbox for any updates required.
        /// </summary>
        protected virtual void handleEnd()
        {
            LocalOutboxServiceCompletionHandler evt = m_OnWorkerCompletedEvent;
            if (evt != null)
            {
                evt();
            }
        }
                
        private void DoWorkHandler(object sender, DoWorkEventArgs e)
        {
            try
            {
                // This loop exits by exception, or once Cancel has raised CancellationPending.
                while (!CancellationPending)
                {
                    // The event is reset at the start of each pass, so a CheckOutboxNow call made
                    // during processing cuts short the next 30-second wait.
                    CheckNowEvent.Reset();
                    /* wait until there is a network connection */
                    while (!ServerUtils.IsConnectedToNetwork() && !CancellationPending)
                    {
                    }
                    /* time when we start an upload */
                    LastCheckStart = DateTime.Now;

                    while (processOutbox())
                    {
                    }

                    /* time when we have done all the uploads */
                    LastCheckFinish = DateTime.Now;
                    /* wait up to 30 seconds, unless a check is requested or the
                       network goes away, then go round again. */
                    for (int i = 0; i < 30; i++)
                    {
                        // The wait is 30 one-second slices, so network loss is noticed within
                        // about a second.
                        if (CheckNowEvent.WaitOne(1000) || !ServerUtils.IsConnectedToNetwork() || CancellationPending)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                App.application.AppendDebugStatus(Ex.Message);
            }
        }

        /// <summary>
        /// Converts the photo referenced by a Photo node into a base64 encoded file, ready to
        /// be included in the submission.
        /// </summary> 
        private static async Task<ConvertedPhotoInfo> ConvertPhoto(XElement photoNode)
        {
            ConvertedPhotoInfo ConvertedInfo = new ConvertedPhotoInfo();
            // A missing recordId becomes -1, which then goes to the photo lookup as an ordinary
            // id.
            ConvertedInfo.RecordID = (long?)photoNode.Attribute("recordId") ?? -1;
            ConvertedInfo.Order = (String)photoNode.Attribute("order");
            ConvertedInfo.NodeStartPosition = 0;
            ConvertedInfo.NodeEndPosition = 0;

            PhotoStore Store = new PhotoStore();
            PhotoIndex Info = Store.GetPhoto(ConvertedInfo.RecordID);
            if (Info == null)
            {
                throw new Exception("Photo record not found for photo_id: " + ConvertedInfo.RecordID);
            }
            String FileName = Info.FileName;
            if (String.IsNullOrEmpty(FileName))
            {
                throw new Exception("Photo record not found for photo_id: " + ConvertedInfo.RecordID);
            }
            if (!await FileUtils.LocalFileExistsAsync(FileName))
            {
                throw new Exception("Photo file not found for photo_id: " + ConvertedInfo.RecordID);
            }
            int OptimisedLength = -1;

            // Read the original file, but output to a new file name
            String ProposedOptimisedFileName;
            // A name already containing "_b64" marks a photo converted on an earlier pass. Its
            // original was deleted then, so it is reused as is rather than converted again.
            if (FileName.IndexOf("_b64") < 0)
            {
                ProposedOptimisedFileName = FileName + "_b64";

                try
                {
                    StorageFile file = null;
                    byte[] bytes = null;
                    try
                    {
                        file = await ApplicationData.Current.LocalFolder.CreateFileAsync(FileName, CreationCollisionOption.OpenIfExists);
                        using (IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read))
                        {
                            // The whole photo is read into memory in one buffer sized from the
                            // stream. The (UInt32) cast in the load below limits this to 4 GB.
                            bytes = new byte[stream.Size];
                            using (DataReader Reader = new DataReader(stream.GetInputStreamAt(0)))
                            {
                                await Reader.LoadAsync((UInt32)stream.Size);
                                Reader.ReadBytes(bytes);
                            }
                        }
                    }
                    catch (Exception edf)
                    {
                        throw edf;
                    }
                    // Convert to base64
                    String base64 = System.Convert.ToBase64String(bytes);
                    StorageFile optimisedFile = null;

                    /* We have the data as a string, so write it to disk so it can be
                       picked up later more easily */
                    try
                    {
                        StorageFile optimisedFileTarget = await ApplicationData.Current.LocalFolder.CreateFileAsync(ProposedOptimisedFileName, CreationCollisionOption.ReplaceExisting);
                        optimisedFile = optimisedFileTarget;
                    }
                    catch (Exception ed)
                    {
                        throw ed;
                    }

                    byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(base64);
                    IBuffer buffer = byteArray.AsBuffer();
                    await FileIO.WriteBufferAsync(optimisedFile, buffer);
                    // The length is the byte count of the UTF-8 base64 text, about 4/3 of the
                    // photo size. For example, a 3000-byte photo gives 4000 bytes. The (int) cast
                    // limits this to 2 GB.
                    OptimisedLength = (int)buffer.Length;
                    // ready to send
                    // Delete the local file
                    try
                    {
                        ConvertedInfo.FileName = ProposedOptimisedFileName;
                        // The file name is recorded before the original is deleted. If the delete
                        // throws, the exception still escapes and the caller drops this photo.
                        FileUtils.DeleteLocalFile(FileName);
                    }
                    catch (Exception edd)
                    {
                        throw edd;
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

            }
            else
            {
                // Photo was previously optimised and its name reused
                if (FileUtils.LocalFileExists(FileName))
                {
                    OptimisedLength = (int)FileUtils.LocalFileSize(FileName);
                    ConvertedInfo.FileName = FileName;
                }
                else
                {
                    App.application.AppendDebugStatus("Photo file not found: " + FileName, true);
                    // A null FileName tells the caller to leave this photo out.
                    // adjustSubmissionDataPriorToSend skips any result whose FileName is null.
                    ConvertedInfo.FileName = null;
                }
            }

            ConvertedInfo.FileLength = OptimisedLength;
            /* Calling functions must always check the FileName contents for null, because
               we expose a null filename if the photo cant be found, so it is not included in
               the submission.
             */
            return ConvertedInfo;
        }
    }
}
