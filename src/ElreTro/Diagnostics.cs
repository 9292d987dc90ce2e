using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElreTro
{
    /// <summary>
    /// Builds the support report text and queues it as an outbox upload, allowing only one
    /// submission at a time.
    /// </summary>
    class Diagnostics
    {
        // Set to true if there is a operation in progress so we dont allow a 
        // second diagnostic log to be created while the one the user manually asked for
        // is in progress.
        static bool bSubmittingDiagnostics = false;
        /// <summary>
        /// Guards bSubmittingDiagnostics so the check and the set in Submit happen together.
        /// </summary>
        static System.Object LockObject = new System.Object();

        /// <summary>
        /// Copy the contents of the diagnostic panel to the clipboard
        /// </summary>
        public static void CopyDiagnosticText()
        {
            string text = GetDiagnosticText();
            var dataPackage = new Windows.ApplicationModel.DataTransfer.DataPackage();
            dataPackage.SetText(text);
            try
            {
                Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(dataPackage);
            }
            catch (Exception)
            {
                App.application.AppendDebugStatus("Error copying the diagnostic report to the clipboard.");
            }
        }

        /// <summary>
        /// Generate a string containing diagnostics for sending to the server or sending by email.
        /// </summary>
        /// <returns>Diagnostic text</returns>
        public static string GetDiagnosticText()
        {
            // First extra some data from the local storage
            // General recent info.
            string text = "";

            // The welcome setting is split on '|' and at most its first four parts are written,
            // each on its own line.
            String welcome = AppSettings.GetValue(AppSettings.WELCOME_TEXT_KEY);
            String[] welcomeparts = welcome.Split('|');
            if (welcomeparts.Length > 0) text = text + welcomeparts[0] + "\n";
            if (welcomeparts.Length > 1) text = text + welcomeparts[1] + "\n";
            if (welcomeparts.Length > 2) text = text + welcomeparts[2] + "\n";
            if (welcomeparts.Length > 3) text = text + welcomeparts[3] + "\n";
            text = text + "ID: " + AppSettings.RealIDSetting + "\n";
            if (AppSettings.IsTestId())
            {
                text += "THIS IS A TEST ID!\n";
            }
            // Show machine ID
            text = text + AppSettings.GetAppGuid() + "\n";

            String version = SystemInfoEstimate.AppPackageVersion;
            text = text + "Version: " + version + "\n";

            // Outside the try below, so a failure reading the store ID propagates out of
            // GetDiagnosticText.
            text = text + "Store ID:\n" + Windows.ApplicationModel.Store.CurrentApp.AppId.ToString() + "\n";

            // A failure part way through keeps the lines already added and only logs the error, so
            // the report is still produced.
            try
            {
                // Operating System information
                text += "Operating System: Windows\n";
                text = text + "Windows Version: " + SystemInfoEstimate.WindowsVersion + "\n";
                text = text + "Manufacturer: " + SystemInfoEstimate.DeviceManufacturer + "\n";
                text = text + "Model: " + SystemInfoEstimate.DeviceModel + "\n";
                text = text + "Architecture: " + SystemInfoEstimate.ProcessorArchitecture + "\n";
                text = text + "Country: " + AppSettings.GetValue(AppSettings.SERVER_SENT_COUNTRYNAME) + "\n";
                text = text + "User: " + AppSettings.GetValue(AppSettings.SERVER_SENT_USERNAME) + "\n";
                text = text + "User Email: " + AppSettings.GetValue(AppSettings.SERVER_SENT_USEREMAIL) + "\n";
                text = text + "User Number: " + AppSettings.GetValue(AppSettings.SERVER_SENT_USERID) + "\n";
            }
            catch (System.AggregateException agg)
            {
                App.application.AppendDebugStatus(agg.ToString());
            }
            catch (Exception e)
            {
                App.application.AppendDebugStatus(e.Message);
            }

            var lastRefreshTime = AppSettings.GetValue(AppSettings.LAST_REFRESH_TIME);
            if (!String.IsNullOrEmpty(lastRefreshTime))
                text = text + "Last Refresh Time: " + lastRefreshTime + "\n";
            var lastRefreshError = AppSettings.GetValue(AppSettings.LAST_REFRESH_ERROR);
            if (!String.IsNullOrEmpty(lastRefreshError))
                text = text + "Last Refresh Error: " + lastRefreshError + "\n";

            // The ?? DateTime.Now fallback is only reached if the value turns null between the
            // check and the read.
            if (LocalOutboxService.Instance.LastCheckStart != null)
                text = text + "Last Upload Start Time: " + (LocalOutboxService.Instance.LastCheckStart ?? DateTime.Now).ToString("G") + "\n";
            if (LocalOutboxService.Instance.LastCheckFinish != null)
                text = text + "Last Upload Finish Time: " + (LocalOutboxService.Instance.LastCheckFinish ?? DateTime.Now).ToString("G") + "\n";
            text = text + "Network: " + (ServerUtils.IsConnectedToNetwork() ? "Yes" : "No") + "\n";

            text = text + "\n";
            text = text + "Outbox Diagnostics:\n\n";
            var outboxStore = new OutboxStore();
            String storeText = outboxStore.getDisplay(true, "\n\n", "\n");
            // An empty outbox is shown as "(empty)" so the section is never blank in the report.
            if (storeText.Length == 0)
            {
                text = text + "(empty)\n";
            }
            else
            {
                text = text + storeText + "\n";
            }

            text = text + "\n";
            text = text + "Diagnostic Log:\n\n";
            var logStore = new DebugStatusStore();
            text = text + logStore.getDisplay("\n\n", "\n");

            return text;
        }

        /// <summary>
        /// Try and submit the details from the diagnostic panel, when submitted mark the outbox for immediate dispatch.
        /// Format code taken from the sending code in the OutboxStore and OutboxItem classes. 
        /// </summary>
        /// <param name="bClearAfter">Not used</param>
        /// <param name="bManualSubmit">If this is a manual diagnostic submission then indicate it on the diagnostic</param>
        public static async Task Submit(bool bClearAfter, bool bManualSubmit)
        {
            // Check and set happen under one lock so two callers cannot both pass the check.
            lock (LockObject)
            {
                if (bSubmittingDiagnostics)
                {
                    // A diagnostic log was submitted, but another is still in progress - ignore this request.
                    return;
                }

                // The finally block below resets this flag however the submission ends.
                bSubmittingDiagnostics = true;
            }

            try
            {
                string info = GetDiagnosticText();

                string xmldata = "";

                // The keys "clientVersion" and "deviceManufacturer" must be present or the indexer
                // throws.
                Dictionary<string, string> submissionDictionary = App.application.GetSubmissionParameters();

                xmldata += "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
                xmldata += "\r\n<ElreTroClientMessage clientVersion=\"" + submissionDictionary["clientVersion"] +
                                               "\" deviceManufacturer=\"" + submissionDictionary["deviceManufacturer"] + "\">";
                xmldata += "\r\n\t<DataSubmission ";
                // The attribute name comes from settings, so it must hold a valid XML attribute name
                // for the message to parse.
                xmldata += AppSettings.GetValue(AppSettings.SERVER_APP_ID_KEY) + "=\"10\"";

                // Appends further attributes to the open DataSubmission tag by ref, so it must run
                // before the tag is closed below.
                App.application.GetXMLSubmissionParameters(ref xmldata);
                // Start and end times are both taken now, so they differ only by the time between the
                // two calls.
                xmldata += " startTime=\"" + string.Format("{0:yyyy/MM/dd HH:mm:ss.fff}", System.DateTime.Now) + "\"";
                xmldata += " endTime=\"" + string.Format("{0:yyyy/MM/dd HH:mm:ss.fff}", System.DateTime.Now) + "\"";

                // Add in any other attributes supplied by the implementing application
                string additionalData = App.application.getAdditionalSubmissionData(null);
                if (!String.IsNullOrEmpty(additionalData))
                {
                    xmldata = xmldata + " " + additionalData;
                }

                if (bManualSubmit)
                {
                    // Only set this attribute to true if a manual diagnostic report is generated
                    xmldata += " manualDiagnostic=\"true\"";
                }

                // Closes the DataSubmission start tag; every attribute must be appended before this
                // line.
                xmldata += ">\r\n";

                xmldata += "<Field templateId=\"10\" id=\"1\">";
                xmldata += "<Value>";
                // The report text is passed through formatXmlString before going into the Value
                // element.
                xmldata += XMLUtils.formatXmlString(info);
                xmldata += "</Value>";
                xmldata += "</Field>";

                xmldata += "\r\n\t</DataSubmission>";
                xmldata += "\r\n</ElreTroClientMessage>";

                var newOutboxItem = new OutboxItem(xmldata, "Diagnostics", null, DateTime.Now, DateTime.Now, AppSettings.IDSetting);
                newOutboxItem.setDiagnosticItem(true);
                // The upload file is written before the item is added to the outbox store and the
                // outbox check is triggered.
                await LocalOutboxService.CreateOutboxUploadFile(newOutboxItem);

                // Mirrors the outboxitem_{guid}.xml naming; the size returned below is discarded.
                String filename = String.Format("outboxitem_{0}.xml", newOutboxItem.m_SubmissionGuid.ToString());
                FileUtils.LocalFileSize(filename);

                // Save the details in the outbox - in-memory, the files have been saved to the local file storage
                OutboxStore oStore = new OutboxStore();
                oStore.addItem(newOutboxItem);   // Add the item to the local storage
                LocalOutboxService.Instance.CheckOutboxNow();
                App.application.AppendDebugStatus("Diagnostic upload was requested.");
            }
            finally
            {
                // Reset to a state that will allow another diagnostic upload to occur, also after
                // a failure.
                lock (LockObject)
                {
                    bSubmittingDiagnostics = false;
                }
            }
        }
    }
}
