/*
 * Base application object that holds the context and a tablet flag and offers virtual hooks that
 * default to doing nothing or returning empty or null. Its real work is diagnostics and submission
 * metadata. Debug text is tagged with the calling file and line, stored, and optionally submitted
 * as diagnostics. Device, language, time zone and tablet values are built into one dictionary that
 * the URL and XML helpers copy out. It also stores which form to restore when app state is saved,
 * and reports the last GPS fix when it is recent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Windows.UI.Xaml.Media.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ElreTro
{
    //This class represents the application
    public class ElreTroApplication
    {
        protected Context m_context;
        protected ElreTroForm m_currentForm;

        protected String m_sClientId;
        protected String m_sClientVersion;
        protected String m_sClientIdentifier;
        protected String m_sDeviceModel;
        protected String m_sDeviceOsVersion;
        protected bool m_isTablet;

        /// <summary>
        /// The file name is taken without its directory and added with the line only when the line
        /// is 0 or more, e.g. "Main.cs:42\n" followed by the text. The result goes to a new
        /// DebugStatusStore with an end of line, and diagnostics are submitted only when asked.
        /// </summary>
        public void AppendDebugStatusEx(string Content, bool bSubmitDiagnostics, bool ManualSubmit, int sourceLineNumber, string sourceFilePath)
        {
            if (sourceLineNumber >= 0)
            {
                Content = System.IO.Path.GetFileName(sourceFilePath) + ":" + sourceLineNumber.ToString() + "\n" + Content;
            }
            DebugStatusStore statusStore = new DebugStatusStore();
            statusStore.updateStatusWithEol(Content);
            if (bSubmitDiagnostics)
            {
                Diagnostics.Submit(true, ManualSubmit);
            }
        }

        /// <summary>
        /// The compiler fills in the calling line and file, so a call such as
        /// AppendDebugStatus(text, true) is tagged with where it was made; a line of -1 means no
        /// tag is added.
        /// </summary>
        public void AppendDebugStatus(string Content, bool bSubmitDiagnostics = false, bool ManualSubmit = false, [CallerLineNumber] int sourceLineNumber = -1, [CallerFilePath] string sourceFilePath = "")
        {
            AppendDebugStatusEx(Content, bSubmitDiagnostics, ManualSubmit, sourceLineNumber, sourceFilePath);
        }

        /// <summary>
        /// Returns an empty name unless a subclass overrides it.
        /// </summary>
        public virtual string GetDeviceName()
        {
            return "";
        }

        public Version GetCurrentVersion()
        {
            Version version;
            System.Reflection.Assembly assembly = typeof(App).GetTypeInfo().Assembly;
            System.Reflection.AssemblyFileVersionAttribute fvAttr = assembly.GetCustomAttribute<System.Reflection.AssemblyFileVersionAttribute>();
            if (fvAttr != null)
            {
                version = new Version(fvAttr.Version);
            }
            else
            {
                version = new Version(0, 0, 0, 0);
            }
            return version;
        }

        public virtual void DisplayServerMessage(string Message)
        {
        }

        public bool isSecureMode()
        {
            return false;
        }

        public void setUsername(string Name)
        {
        }

        public virtual void EnableIdleProcessing(bool bEnable)
        {
        }

        /// <summary>
        /// Stores the context before the form commands are initialized, and fixes the tablet flag
        /// to true, which GetSubmissionParameters reports as isTablet="true".
        /// </summary>
        public ElreTroApplication(ElreTro.Context context)
        {
            setContext(context);
            ElreTroFormCommands.initialize(null);
            this.m_isTablet = true;
        }

        public void handleReloadFormResponse(bool success, string sMessage, string sPreserve, string sDisplayGroupKey)
        {

        }

        public string getClientIdentifier()
        {
            return m_sClientId;
        }

        public string getClientPassword()
        {
            return null;
        }

        public virtual String GetDeviceManufacturer()
        {
            return "";
        }

        /// <summary>
        /// Copies every submission parameter onto the URL through AddParameter, in dictionary
        /// order.
        /// </summary>
        public void GetURLSubmissionParameters(ref URL AddToURL)
        {
            Dictionary<string, string> submissionParameters = GetSubmissionParameters();
            foreach (KeyValuePair<string, string> pair in submissionParameters)
            {
                AddToURL.AddParameter(pair.Key, pair.Value);
            }

        }

        /// <summary>
        /// Appends each parameter as an XML attribute led by a space, e.g. the OS type entry
        /// becomes  deviceOSType="Windows".
        /// </summary>
        public void GetXMLSubmissionParameters(ref string AddToString)
        {
            Dictionary<string, string> submissionParameters = GetSubmissionParameters();
            foreach (KeyValuePair<string, string> pair in submissionParameters)
            {
                AddToString += " " + pair.Key + "=\"" + pair.Value + "\"";
            }
        }

        //return null if we don't have a recent gps fix
        public String getAdditionalSubmissionData(ElreTroForm form)
        {
            String sAdditional = null;
            // Having no fix leaves the result null.
            GpsFixData fix = LocalLocationService.getLastFix();
            if (fix != null)
            {
                // DateTime ticks are 100 ns each, so dividing by TicksPerMillisecond gives
                // milliseconds since the fix.
                long lTimepassed = (DateTime.Now.Ticks - fix.fix_time.Ticks) / TimeSpan.TicksPerMillisecond;
                // Only fixes at most 1,200,000 ms (20 minutes) old are reported. A fix 5 minutes
                // old gives gpsTimeOffset="300000" along with its timestamp and coordinates. The
                // coordinates use the invariant culture, so the decimal separator is always a
                // point.
                if (lTimepassed <= 1200000)
                {
                    sAdditional = "gpsTimestamp=\"" + DateUtils.getFullDateTimeString(fix.fix_time) + "\" gpsTimeOffset=\"" + lTimepassed + "\" latitude=\"" + fix.Latitude.ToString(CultureInfo.InvariantCulture) + "\" longitude=\"" + fix.Longitude.ToString(CultureInfo.InvariantCulture) + "\"";
                }
            }
            return sAdditional;
        }


        /// <summary>
        /// Builds a new dictionary on each call. Dictionary.Add throws on a repeated key, so each
        /// key added here must stay unique.
        /// </summary>
        public Dictionary<string, string> GetSubmissionParameters()
        {

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            
            String formsAppIdentifierType = "TEN_DIGIT_PHONE";
            String phoneNumber = AppSettings.IDSetting;

            parameters.Add("deviceIdType", formsAppIdentifierType);
            parameters.Add("deviceId", phoneNumber);
            parameters.Add("deviceGUID", AppSettings.GetAppGuid());
            parameters.Add("clientVersion", SystemInfoEstimate.AppPackageVersion);
            parameters.Add("deviceManufacturer", SystemInfoEstimate.DeviceManufacturer);
            parameters.Add("deviceModel", SystemInfoEstimate.DeviceModel);
            parameters.Add("deviceOSVersion", SystemInfoEstimate.WindowsVersion);
            parameters.Add("deviceOSType", "Windows");

            // A non-empty forced language takes the place of the system's first preferred
            // language. Either way, language is the first two characters and culture is the full
            // tag: "en-US" gives en and en-US. Math.Min keeps a tag shorter than two characters
            // whole.
            string forcedLanguage = AppSettings.GetValue(AppSettings.FORCE_LANGUAGE);
            if (string.IsNullOrEmpty(forcedLanguage))
            {
                string selectedLanguage = Windows.System.UserProfile.GlobalizationPreferences.Languages[0];
                parameters.Add("language", selectedLanguage.Substring(0, Math.Min(selectedLanguage.Length, 2)));
                parameters.Add("culture", selectedLanguage);
            }
            else
            {
                parameters.Add("language", forcedLanguage.Substring(0, Math.Min(forcedLanguage.Length, 2)));
                parameters.Add("culture", forcedLanguage);
            }

            // BaseUtcOffset is the standard offset without daylight saving, written by
            // TimeSpan.ToString, e.g. -05:00:00. Whether daylight saving is in effect right now is
            // sent separately as dstActive.
            TimeZoneInfo timeZone = TimeZoneInfo.Local;
            parameters.Add("clientTimeZone", timeZone.StandardName);
            parameters.Add("clientTimeZoneOffset", timeZone.BaseUtcOffset.ToString());
            parameters.Add("dstActive", timeZone.IsDaylightSavingTime(DateTime.Now) ? "true" : "false");

            // Notify the server what build this is.
            parameters.Add("build", "1");

            //Submit the password 
            parameters.Add("password", "");

            parameters.Add("isTablet", m_isTablet ? "true" : "false");

            return parameters;
        }

        public void recordActionTime(String sAction)
        {
        }

        public void refresh(ElreTroForm form, String sMessage)
        {
        }


        public virtual void setAdditionalFormAttributes(ElreTroForm form, Dictionary<string, object> attributes)
        {
        }

        public void handleChangedConfigValue(String[] saChanged)
        {
        }

        /// <summary>
        /// Submission is handed straight to the form, with no check at this level.
        /// </summary>
        public void verifyDataSubmission(ElreTroForm form)
        {
            form.processSubmission();
        }

        public void verifyExit(ElreTroForm form)
        {
        }

        /// <summary>
        /// Does nothing when no form is current. Otherwise the form's id is stored under the
        /// tombstone key before the form saves its own state.
        /// </summary>
        public void SaveAppState()
        {
            if (m_currentForm != null)
            {
                AppSettings.SetValue(AppSettings.TOMBSTONE_FORM_ID, m_currentForm.getId());
                m_currentForm.SaveState();
            }
        }

        /// <summary>
        /// Resets the stored tombstone id to -1 and reports success without reopening any form.
        /// </summary>
        public bool RestoreAppState()
        {
            AppSettings.SetValue(AppSettings.TOMBSTONE_FORM_ID, -1);
            return true;
        }

        /**
         * @return the m_context
         */
        public Context getContext()
        {
            return m_context;
        }

        /**
         * @param m_context the m_context to set
         */
        public void setContext(Context context)
        {
            this.m_context = context;
        }

        /// <summary>
        /// Returns null here. LoadFormRunnable calls createForm on the result, so an application
        /// used with it must override this.
        /// </summary>
        public virtual ElreTroClientFactory getClientFactory()
        {
            return null;
        }

        public virtual void displayServerMessage(String sMessage)
        {

        }

        /// <summary>
        /// Returns the URL unchanged unless a subclass overrides it.
        /// </summary>
        public virtual String addURLSuffix(String sUrl)
        {
            return sUrl;
        }
    }
}
