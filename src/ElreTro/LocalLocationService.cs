/*
 * Runs a single background worker that follows device position through a Geolocator, keeps the
 * newest fix in a static field and, on each capture pass, stores that fix in GpsStore when it is
 * newer than the last one stored and settings allow it. Inside the worker loop, a periodic
 * ThreadPoolTimer calls TrySubmit every five seconds. TrySubmit sends one batch of stored fixes,
 * with every non-empty app setting, as an XML envelope in a POST, applies any settings the server
 * returns, and deletes the batch once the server reports success. Status text goes to
 * GpsStatusStore, and the stored-fix count goes through ReportProgress to a UI handler on the
 * dispatcher. Call begin to start and Cancel to stop; settings are reread on every capture pass.
 */
using Windows.Foundation;
using Windows.UI.Core;
using System.ComponentModel;
using System.Threading;
using Windows.Devices.Geolocation;
using System.Net.Http;
using System.Net;
using System;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Windows.ApplicationModel.Core;
using Windows.System.Threading;

namespace ElreTro
{
    public class LocalLocationService : BackgroundWorker
    {
        /// <summary>
        /// Newest fix, written by Watcher_PositionChanged and shared by every caller of getLastFix;
        /// null until the first position event, which keeps the capture loop on 1000 ms waits.
        /// </summary>
        private static GpsFixData m_lastFix;

        private bool m_submitWithFormData;
        private bool m_authByUser;
        private bool m_submitBreadCrumbs;

        /// <summary>
        /// CaptureLastFix skips any fix whose fix_time is not later than this; it starts at the
        /// moment the type is initialized, so earlier fixes are never stored.
        /// </summary>
        private static DateTime m_lastCapturedTimestamp = DateTime.Now;
        /// <summary>
        /// Capture and submission intervals in milliseconds, taken from settings given in seconds;
        /// the capture loop waits m_UseCaptureIntervalMS between passes.
        /// </summary>
        private int m_iCaptureIntervalMS;
        private int m_iSubmissionIntervalMS;
        private int m_UseCaptureIntervalMS;
        /// <summary>
        /// Both CaptureLastFix and TrySubmit require this together with m_authByUser; this class
        /// assigns it nowhere after initialization.
        /// </summary>
        private bool m_bEnableCapture = true;

        /// <summary>
        /// A new Geolocator is created on each DoWorkHandler run.
        /// </summary>
        private Geolocator Watcher;

        public delegate void LocalLocationServiceStatusHandler(string Message);

        /// <summary>
        /// Gets each string UserState from ProgressChanged, always called on the main view's
        /// dispatcher.
        /// </summary>
        LocalLocationServiceStatusHandler m_OnProgressChangedEvent;

        public delegate void LocalLocationServiceCompletionHandler();

        protected LocalLocationServiceCompletionHandler m_OnWorkerCompletedEvent;

        static LocalLocationService instance;

        LocalLocationService()
        {
        }

        /// <summary>
        /// Creates the single instance on first access; the private constructor makes this the only
        /// way to get one.
        /// </summary>
        public static LocalLocationService Instance
        {
            get
            {
                if (instance == null)
                    instance = new LocalLocationService();
                return instance;
            }
        }

        /// <summary>
        /// RefreshStatus runs at once so the new handler gets the current stored-fix count;
        /// ReportProgress needs WorkerReportsProgress, which begin sets.
        /// </summary>
        public void SetProgressChangedEventHandler(LocalLocationServiceStatusHandler OnProgressChangedEvent)
        {
            m_OnProgressChangedEvent = OnProgressChangedEvent;
            RefreshStatus();
        }

        public void SetWorkerCompletedEventHandler(LocalLocationServiceCompletionHandler OnWorkerCompletedEvent)
        {
            m_OnWorkerCompletedEvent = OnWorkerCompletedEvent;
        }

        /// <summary>
        /// Passes on only string UserStates; RunAsync is not awaited, so this returns before the
        /// handler runs on the UI thread.
        /// </summary>
        public void OnProgressChangedEvent(object sender, ProgressChangedEventArgs e)
        {
            if (m_OnProgressChangedEvent != null && e.UserState is string)
            {
                CoreDispatcher dispatcher = Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher;
                dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                {
                    m_OnProgressChangedEvent(e.UserState as string);
                }
                );
            }
        }

        public void OnRunWorkerCompletedEvent(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        public void Cancel()
        {
            CancelAsync();

            // Blocks the caller, polling every millisecond, until the worker stops; DoWorkHandler
            // checks for cancellation at each capture pass.
            while (IsBusy)
            {
                CancelAsync();
                new ManualResetEvent(false).WaitOne(1);
            }
        }

        public void begin()
        {
            // Handlers are attached on each start, and removed first, so calling begin again
            // after the worker finishes does not subscribe them a second time.
            if (!IsBusy)
            {
                WorkerReportsProgress = true;
                WorkerSupportsCancellation = true;
                DoWork -= new DoWorkEventHandler(DoWorkHandler);
                ProgressChanged -= new ProgressChangedEventHandler(OnProgressChangedEvent);
                RunWorkerCompleted -= new RunWorkerCompletedEventHandler(OnRunWorkerCompletedEvent);
                DoWork += new DoWorkEventHandler(DoWorkHandler);
                ProgressChanged += new ProgressChangedEventHandler(OnProgressChangedEvent);
                RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnRunWorkerCompletedEvent);
                RunWorkerAsync();
            }

        }

        /// <summary>
        /// Each call writes through a fresh GpsStatusStore; reportError below does the same through
        /// updateError.
        /// </summary>
        public void reportStatus(String sMessage)
        {
            GpsStatusStore statusStore = new GpsStatusStore();
            statusStore.updateStatus(sMessage);
        }

        public void reportError(String sMessage)
        {
            GpsStatusStore statusStore = new GpsStatusStore();
            statusStore.updateError(sMessage);
        }

        /// <summary>
        /// Static adapter for the timer delegate; state must be a LocalLocationService.
        /// </summary>
        static void TrySubmitCallback(object state)
        {
            ((LocalLocationService)state).TrySubmit();
        }

        /// <summary>
        /// Stores the current static fix only when capture is enabled, the user has authorized it,
        /// form-data or breadcrumb submission is on, and fix_time is strictly later than the last
        /// stored one, so a fix seen on two passes is stored once.
        /// </summary>
        void CaptureLastFix()
        {
            if (m_bEnableCapture && m_authByUser)
            {
                if (m_submitWithFormData || m_submitBreadCrumbs)
                {
                    GpsFixData fixData = LocalLocationService.getLastFix();
                    if (fixData != null)
                    {
                        if (fixData.fix_time > m_lastCapturedTimestamp)
                        {
                            m_lastCapturedTimestamp = fixData.fix_time;

                            GpsStore store = new GpsStore();
                            store.addGpsFixData(fixData);
                            // Latitude and longitude are shown with eight decimal places.
                            reportStatus("Location: " + fixData.Latitude.ToString("0.00000000") + ";" + fixData.Longitude.ToString("0.00000000"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only NotAvailable and Disabled raise errors; every other status is ignored.
        /// </summary>
        void Watcher_StatusChanged(Geolocator sender, StatusChangedEventArgs e)
        {
            if (e.Status == PositionStatus.NotAvailable)
            {
                reportError("Location services are not enabled on this device.");
            }
            else if (e.Status == PositionStatus.Disabled)
            {
                reportError("You have denied GPS access to this application. Change your permission settings to enable location services.");
            }
        }

        /// <summary>
        /// Keeps each coordinate both as an invariant-culture string, which is used in the XML, and
        /// as a double, which is used for display; fix_time is local time, matching the
        /// DateTime.Now values it is compared with.
        /// </summary>
        void Watcher_PositionChanged(object sender, PositionChangedEventArgs e)
        {
            Geocoordinate coord = e.Position.Coordinate;
            GpsFixData fixData = new GpsFixData()
            {
                latitude = coord.Point.Position.Latitude.ToString(CultureInfo.InvariantCulture),
                longitude = coord.Point.Position.Longitude.ToString(CultureInfo.InvariantCulture),
                Latitude = coord.Point.Position.Latitude,
                Longitude = coord.Point.Position.Longitude,
                altitude = double.IsNaN(coord.Point.Position.Altitude) ? "" : coord.Point.Position.Altitude.ToString(CultureInfo.InvariantCulture),
                course = double.IsNaN(coord.Point.Position.Altitude) ? "" : Convert.ToString(coord.Heading, CultureInfo.InvariantCulture),
                speed = double.IsNaN(coord.Point.Position.Altitude) ? "" : Convert.ToString(coord.Speed, CultureInfo.InvariantCulture),
                fix_time = e.Position.Coordinate.Timestamp.LocalDateTime
            };
            m_lastFix = fixData;

            // DoWorkHandler sets the threshold to 0 so the first report needs no movement; after
            // the first event, reports need 20 metres of movement.
            if (Watcher.MovementThreshold < 20)
            {
                // Try to keep the device from drawing too much battery power. And hopefully
                // keep the OS from killing the app too.
                Watcher.MovementThreshold = 20;
            }
        }

        /// <summary>
        /// Converts seconds to milliseconds, e.g. a capture setting of 30 gives 30000; because the
        /// loop calls this every pass, changes take effect within one wait.
        /// </summary>
        public void UpdateFromSettings()
        {
            m_submitWithFormData = AppSettings.GetBoolValue(AppSettings.SUBMIT_GPS_WITH_FORM_DATA_KEY);
            m_authByUser = AppSettings.GetBoolValue(AppSettings.GPS_AUTHORIZED_BY_USER_KEY);
            m_submitBreadCrumbs = AppSettings.GetBoolValue(AppSettings.SUBMIT_GPS_BREAD_CRUMBS_KEY);
            m_iCaptureIntervalMS = AppSettings.GetIntValue(AppSettings.GPS_BREAD_CRUMB_CAPTURE_INTERVAL_KEY) * 1000;
            m_iSubmissionIntervalMS = AppSettings.GetIntValue(AppSettings.GPS_BREAD_CRUMB_SUBMISSION_INTERVAL_KEY) * 1000;

            m_UseCaptureIntervalMS = m_iCaptureIntervalMS;
        }

        void DoWorkHandler(object sender, DoWorkEventArgs e)
        {
            try
            {
                Watcher = new Geolocator();
                {
                    // The PositionChanged subscription is posted to the main view's dispatcher and
                    // not awaited, so it may finish after the lines below have run.
                    CoreDispatcher dispatcher = Windows.ApplicationModel.Core.CoreApplication.MainView.CoreWindow.Dispatcher;
                    dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
                    {
                        Watcher.PositionChanged += Watcher_PositionChanged;
                    }
                    );
                }

                Watcher.StatusChanged += Watcher_StatusChanged;
                Watcher.MovementThreshold = 0.0;

                UpdateFromSettings();

                object stateObject = this;

                // Each outer pass creates a timer that calls TrySubmit every 5 seconds whatever
                // m_iSubmissionIntervalMS is; the saved interval only decides when the inner loop
                // exits and the timer is recreated.
                while (!CancellationPending)
                {
                    TimerElapsedHandler handler = t => { LocalLocationService.TrySubmitCallback(stateObject); };
                    ThreadPoolTimer timer = ThreadPoolTimer.CreatePeriodicTimer(handler, TimeSpan.FromSeconds(5));

                    int iSubmissionInterval = m_iSubmissionIntervalMS;

                    while (!CancellationPending)
                    {
                        UpdateFromSettings();
                        // A changed submission interval breaks out so the outer loop starts a
                        // fresh timer, once the earlier periodic timer has been cancelled below.
                        if (m_iSubmissionIntervalMS != iSubmissionInterval)
                        {
                            break;
                        }

                        // Yield the rest of our timeslice.
                        CaptureLastFix();
                        // Waits 1000 ms until the first fix arrives, then the capture interval; an
                        // interval of 0 makes the wait return at once.
                        new ManualResetEvent(false).WaitOne((getLastFix() == null) ? 1000 : m_UseCaptureIntervalMS);
                    }
                    // Stops the old timer before the next outer pass creates another one, or when
                    // cancellation ends the loop.
                    timer.Cancel();
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the worker after logging it; capture and timed submission
                // stop until begin is called again.
                App.application.AppendDebugStatus(ex.ToString(), true);
            }
        }

        /// <summary>
        /// Sends the stored-fix count as a string UserState, which OnProgressChangedEvent passes on
        /// to the UI handler.
        /// </summary>
        public void RefreshStatus()
        {
            GpsStore store = new GpsStore();
            int count = store.Count();
            ReportProgress(100, count.ToString());
        }

        /// <summary>
        /// Returns null until the first position event.
        /// </summary>
        public static GpsFixData getLastFix()
        {
            return (m_lastFix);
        }

        /// <summary>
        /// Builds one self-closing m:GPSData line; speed, altitude, course and reportedInfo are
        /// added only when non-empty, and of the fields only reportedInfo is XML-escaped. The final
        /// "\" /&gt;" closes whichever attribute came last.
        /// </summary>
        private string FormatGPSLocationForTransmit(GpsFixData FixData, DateTime SubmitTime)
        {
            string sLine = "\t\t\t<m:GPSData";
            sLine += " timestamp=\"";
            sLine += DateUtils.getFullDateTimeString(FixData.fix_time);
            sLine += "\" submissionTimeOffset=\"";
            // Ticks are 100 ns, so dividing by TicksPerMillisecond gives milliseconds; a fix taken
            // 2.5 s before submission yields 2500.
            long diff = ((SubmitTime.Ticks - FixData.fix_time.Ticks) / TimeSpan.TicksPerMillisecond);
            sLine += diff.ToString();
            sLine += "\" latitude=\"";
            sLine += FixData.latitude;
            sLine += "\" longitude=\"";
            sLine += FixData.longitude;
            if ((FixData.speed != null) && (FixData.speed.Length > 0))
            {
                sLine += "\" speed=\"";
                sLine += FixData.speed;
            }
            if ((FixData.altitude != null) && (FixData.altitude.Length > 0))
            {
                sLine += "\" altitude=\"";
                sLine += FixData.altitude;

            }
            if ((FixData.course != null) && (FixData.course.Length > 0))
            {
                sLine += "\" course=\"";
                sLine += FixData.course;
            }
            if ((FixData.reported_info != null) && (FixData.reported_info.Length > 0))
            {
                sLine += "\" reportedInfo=\"";
                sLine += XMLUtils.formatXmlString(FixData.reported_info);
            }
            sLine += "\" />\r\n";
            return (sLine);
        }

        /// <summary>
        /// Runs on the timer thread and blocks it through the whole exchange. Checks happen in
        /// order (network, capture and authorization, breadcrumbs, ID setting, non-empty store,
        /// server reachable), and each of them except the server test returns silently.
        /// </summary>
        public void TrySubmit()
        {
            if (ServerUtils.IsConnectedToNetwork() == false)
            {
                return;
            }

            // Only submit breadcrumbs if (a) breadcrumb collection and submission are both enabled 
            // and (b) the user's authorized us to do so.
            if (m_bEnableCapture == false || m_authByUser == false)
            {
                return;
            }

            if (m_submitBreadCrumbs == false)
            {
                return;
            }

            GpsStore store = new GpsStore();

            if (AppSettings.IDSetting.Length == 0)
            {
                return;
            }

            try
            {
                DateTime SubmissionTime = DateTime.Now;
                if (store.Count() == 0)
                {
                    return;
                }
                List<GpsFixData> mCheckinList = store.getFixesToSend();

                string Url = AppSettings.GetServerUrl();
                // An unreachable server is raised as an exception, so the catch below reports
                // "Unable to reach server." through reportError.
                if (false == ServerUtils.testConnectionToServer(Url, false))
                {
                    throw new Exception("Unable to reach server.");
                }


                // Runs at most once per call, because mCheckinList is set to null after a
                // successful send; the remaining fixes wait for the next tick.
                while ((mCheckinList != null) && (mCheckinList.Count() > 0))
                {
                    int checkinsCount = mCheckinList.Count();

                    // Format a request for the range we read.  We use a SOAP envelope to handle non-ascii user names properly
                    string sEnvelope = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n";
                    sEnvelope += "<soap:Envelope xmlns:soap=\"http://www.w3.org/2001/12/soap-envelope\" soap:encodingStyle=\"http://www.w3.org/2001/12/soap-encoding\">\r\n";
                    sEnvelope += "\t<soap:Body xmlns:m=\"";
                    sEnvelope += Url;
                    sEnvelope += "\">\r\n";
                    sEnvelope += "\t\t<m:SubmitGPSBreadCrumbs";
                    // Each submission parameter becomes an attribute of m:SubmitGPSBreadCrumbs;
                    // values are XML-escaped but keys are written as given.
                    Dictionary<string, string> HeaderInformation = App.application.GetSubmissionParameters();
                    foreach (KeyValuePair<string, string> e in HeaderInformation)
                    {
                        sEnvelope += " ";
                        sEnvelope += e.Key;
                        sEnvelope += "=\"";
                        sEnvelope += XMLUtils.formatXmlString(e.Value);
                        sEnvelope += "\"";
                    }
                    sEnvelope += ">\r\n";

                    sEnvelope += "\t\t\t<m:ApplicationConfigValues>\r\n";

                    // Sends every setting whose value is non-empty, so the server sees the
                    // device's current configuration.
                    for (int iKeyIndex = 0; iKeyIndex < AppSettings.ALL_KEYS.Count(); iKeyIndex++)
                    {
                        string sValue = AppSettings.GetValue(AppSettings.ALL_KEYS[iKeyIndex]);
                        if (sValue.Length > 0)
                        {
                            sEnvelope += "\t\t\t\t<m:ApplicationConfigValue key=\"";
                            sEnvelope += AppSettings.ALL_KEYS[iKeyIndex];
                            sEnvelope += "\" value=\"";
                            sEnvelope += XMLUtils.formatXmlString(sValue);
                            sEnvelope += "\" />\r\n";
                        }
                    }

                    sEnvelope += "\t\t\t</m:ApplicationConfigValues>\r\n";

                    foreach (GpsFixData d in mCheckinList)
                    {
                        sEnvelope += FormatGPSLocationForTransmit(d, SubmissionTime);
                    }

                    sEnvelope += "\t\t</m:SubmitGPSBreadCrumbs>\r\n";
                    sEnvelope += "\t</soap:Body>\r\n";
                    sEnvelope += "</soap:Envelope>";

                    // UTF-8 bytes, matching the encoding declared in the XML prologue.
                    byte[] byteContent = System.Text.Encoding.UTF8.GetBytes(sEnvelope);

                    // Call Submit GPS Bread crumbs
                    URL u = new URL(Url);
                    u.AddParameter("command", "submitGpsData");
                    // The server URL gets command=submitGpsData added as a query parameter.
                    HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(new Uri(u.ToString(), UriKind.Absolute));
                    req.Method = "POST";
                    req.Accept = "text/xml";
                    req.ContentType = "text/xml";

                    IAsyncResult result;
                    {
                        // The Begin/End pattern is made synchronous: the callback only signals the
                        // event, and this thread waits on it before calling EndGetRequestStream.
                        ManualResetEvent SendCompletedEvent = new ManualResetEvent(false);

                        result = req.BeginGetRequestStream((IAsyncResult ar) =>
                        {
                            SendCompletedEvent.Set();
                        },
                        req);

                        SendCompletedEvent.WaitOne();
                        SendCompletedEvent = null;

                        // Finish the request stream.
                        using (Stream stream = req.EndGetRequestStream(result))
                        {
                            stream.Write(byteContent, 0, byteContent.Length);
                            stream.Flush();
                        }
                    }
                    {
                        // Waits the same way for the response before EndGetResponse.
                        ManualResetEvent RequestCompletedEvent = new ManualResetEvent(false);
                        result = req.BeginGetResponse((IAsyncResult ar) =>
                        {
                            RequestCompletedEvent.Set();
                        },
                        req);

                        RequestCompletedEvent.WaitOne();
                        RequestCompletedEvent = null;
                    }

                    // An HTTP error status raises a WebException here, which the handler below
                    // ignores, so the fixes stay stored for the next attempt.
                    WebResponse response = req.EndGetResponse(result);
                    using (Stream getresponsestream = response.GetResponseStream())
                    {
                        using (var myxmlobject = new StreamReader(getresponsestream))
                        {
                            string sResponse = myxmlobject.ReadToEnd();
                            if (sResponse.Length == 0)
                            {
                                throw new Exception("Zero-length response from server");
                            }

                            // Malformed XML raises XmlException, which is reported as "XML Parsing
                            // Error."
                            XDocument xdoc = XDocument.Parse(sResponse);

                            // Elements are matched by local name, ignoring namespaces; settings
                            // are applied before the error and success checks, so a response that
                            // carries a ProcessingError still updates settings.
                            IEnumerable<XElement> Settings = from p in xdoc.Descendants()
                                                             where p.Name.LocalName == "ApplicationConfigValue"
                                                             select p;

                            foreach (XElement p in Settings)
                            {
                                string sKey = (string)p.Attribute("key");
                                string sValue = (string)p.Attribute("value");

                                if ((sKey != null) && (sKey.Length > 0) && (sValue != null))
                                {
                                    AppSettings.SetValue(sKey, sValue);
                                }
                            }

                            var resultError = (from p in xdoc.Descendants()
                                               where p.Name.LocalName == "ProcessingError"
                                                select p).FirstOrDefault();

                            // A non-empty ProcessingError is raised with its text, and the batch
                            // is not removed.
                            if ((resultError != null) && (resultError.Value.Length > 0))
                            {
                                throw new Exception(resultError.Value);
                            }


                            var resultSuccess = (from p in xdoc.Descendants()
                                                 where p.Name.LocalName == "Success"
                                                 select p).FirstOrDefault();

                            // A Success element must be present; its content is not checked.
                            if (resultSuccess == null)
                            {
                                throw new Exception("Invalid server response. No success message.");
                            }

                        }
                    }


                    // For example, 1 gives "Submitted 1 record" and 3 gives "Submitted 3 records".
                    string sDisplay = String.Format("Submitted {0} record{1}", checkinsCount, checkinsCount == 1 ? "" : "s");
                    reportStatus(sDisplay);

                    // Remove the checkins that we've submitted.
                    store.removeItems(mCheckinList);

                    mCheckinList = null;

                    // The count is read and discarded.
                    store.Count();
                }
            }
            catch (System.Net.WebException)
            {
            }
            catch (System.Xml.XmlException xex)
            {
                App.application.AppendDebugStatus(xex.ToString(), true);
                reportError("XML Parsing Error. " + xex.Message);
            }
            catch (Exception ex)
            {
                App.application.AppendDebugStatus(ex.ToString(), true);
                reportError(ex.Message);
            }
        }
    }
}
