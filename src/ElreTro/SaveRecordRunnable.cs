/*
 * Saves a filled form into the outbox on a background runnable. The form is processed and an
 * OutboxItem is built; when called off the UI thread, the item creation and ActionOnSubmit are run
 * through the main view's dispatcher. An outbox upload file is then written. In save-and-show mode
 * only a file name is recorded in m_SavedLocalFile; otherwise the item is stored, its photos are
 * marked saved, a submission log is written, and the outbox is checked for sending.
 */
using System;
using Windows.Storage;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Threading;

namespace ElreTro
{
    public class SaveRecordRunnable : Runnable {

		ElreTroForm m_saveForm;
		string m_UserID;

        bool m_bSaveAndShowFile;
        public string m_SavedLocalFile;

		public SaveRecordRunnable(ElreTroForm saveForm, BackgroundHandler Handler, string UserID, 
            bool bSaveAndShowFile)
            : base(Handler) {
            m_saveForm = saveForm;
			m_UserID = UserID;
            m_bSaveAndShowFile = bSaveAndShowFile;
		}

		public override void run() {
            OutboxItem item = null;
            ManualResetEvent isSafe = new ManualResetEvent(false);
            // Both branches set item before the upload file is written; off the UI thread,
            // task.Wait blocks until the dispatched lambda has run.
            if (Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.HasThreadAccess)
            {
                //already on UI thread
                m_saveForm.processSubmission();
                item = new OutboxItem(m_saveForm, m_UserID);
                m_saveForm.ActionOnSubmit();
            }
            else
            {
                //set the form values
                try
                {
                    // Off the UI thread, a failing processSubmission is only logged, and the save
                    // continues with whatever values the form holds.
                    m_saveForm.processSubmission();
                }
                catch (Exception ex)
                {
                    App.application.AppendDebugStatus(ex.ToString(), true);
                }

                //set the UI values (get the lists)
                isSafe.Set();
                var task = Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal,
                    new Windows.UI.Core.DispatchedHandler(() =>
                    {
                        item = new OutboxItem(m_saveForm, m_UserID);
                        m_saveForm.ActionOnSubmit();
                    })).AsTask();
                task.Wait();
            }

            if (m_bSaveAndShowFile)
            {
                Task<bool> task = LocalOutboxService.CreateOutboxUploadFile(item);
                task.Wait();
                // The name is built from the item's submission GUID, and no store entry is added
                // in this mode.
                m_SavedLocalFile = string.Format("outboxitem_{0}.xml", item.m_SubmissionGuid); // Show user the XML formated version for debugging
            }
            else
            {
                Task<bool> task = LocalOutboxService.CreateOutboxUploadFile(item);
                task.Wait();
                // Save the item in the outbox store
                OutboxStore outboxStore = new OutboxStore();
                long? itemId = outboxStore.addItem(item);

                // addItem returns a nullable id, and photos are marked saved only when an id comes
                // back.
                if (itemId != null)
                {
                    m_saveForm.markPhotosSaved((long)itemId);
                }

                // Save a log
                string error = LocalOutboxService.CreateSubmissionLog(item, "", true);
                // Whatever string CreateSubmissionLog returns is written to the debug status.
                App.application.AppendDebugStatus(error);

                //
                // Kick off next iteration of submit process
                LocalOutboxService.Instance.CheckOutboxNow();
            }

			// We can exit now
            m_Handler.end(true, null);
        }

	}
}
