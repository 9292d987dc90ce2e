/*
 * Keeps the app's configuration in two stores: the persistent LocalSettings container of
 * ApplicationData, and the private SessionSettings dictionary, which lives only as long as the
 * process. Init copies shipped defaults from appconfig.xml into LocalSettings. Typed getters then
 * read values back and return "", false or 0 when a key is missing or does not parse. Setters
 * store strings, so the getters' parsing and the setters' formatting must agree. ID helpers treat
 * a 13-character ID starting with "000" as a test ID: they strip the prefix for display and
 * validation, and GetServerUrl switches to a fixed test endpoint.
 */
using System;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.Popups;
using System.Collections.Generic;
using System.Xml.Linq;


namespace ElreTro
{
    public class AppSettings
    {
        public static string FormsIdsList { get; set; }
        public static string ResourceCategoriesList { get; set; }
        public static string NewsCategoriesList { get; set; }
        public static string NewsItemsList { get; set; }

        /// <summary>
        /// Each constant from here on is the name under which a value is stored, not the value
        /// itself. Renaming one leaves values already saved under the old name unread. Init only
        /// overwrites keys whose names match the XML name attributes.
        /// </summary>
        public static string EXTRA_DEBUG_KEY = "extradebug";
   
        public static string USER_ID = "userId";
  
        public static string FIXED_ID = "fixedId";
   
        public static string FORMS_TWO_COLUMN = "formsTwoColumn";
     
        public static string RESOURCES_ON_FORMS = "resourcesOnForms";
      
        public static string FORMS_SHOW_PANORAMAS = "formsShowPanoramas";
   
        public static string MIDLET_VERSION_KEY = "MIDlet-Version";
     
        public static string MIDLET_JAR_URL = "MIDlet-Jar-URL";
     
        public static string SERVER_URL_KEY = "serverUrl";
     
        public static string SERVER_SUBMIT_KEY = "submitDataString";

        public static string SERVER_APP_ID_KEY = "applicationIdString";

        public static string SERVER_COMMAND_KEY = "serverCommand";

        public static string MAX_SUBMISSION_BYTES = "maxSubmissionBytes";
      
        public static string WELCOME_TEXT_KEY = "welcomeText";

        public static string DEVICE_MANUFACTURER_KEY = "deviceManufacturer";

        public static string SECURE_MODE_KEY = "secureMode";

        public static string RUN_ON_STARTUP_KEY = "runOnStartup";
      
        public static string ALWAYS_ON_KEY = "alwaysOn";
    
        public static string FORM_KEY_FORMAT_KEY = "formKeyFormat";
     
        public static string REFRESH_FORMS_AFTER_SUBMISSION_KEY = "refreshFormsAfterSubmission";
    
        public static string SUBMIT_GPS_WITH_FORM_DATA_KEY = "submitGpsWithFormData";

        public static string SUBMIT_GPS_BREAD_CRUMBS_KEY = "submitGpsBreadCrumbs";

        public static string GPS_AUTHORIZED_BY_USER_KEY = "gpsAuthorizedByUser";

        public static string GPS_HOT_FIX_INTERVAL_KEY = "gpsHotFixInterval";

        public static string GPS_BREAD_CRUMB_CAPTURE_INTERVAL_KEY = "gpsBreadCrumbCaptureInterval";

        public static string GPS_BREAD_CRUMB_SUBMISSION_INTERVAL_KEY = "gpsBreadCrumbSubmissionInterval";

        public static string HAS_BB_GPS_BUG_KEY = "hasBbGpsBug";
      
        public static string INCLUDE_GPS_TRACKER_UI_KEY = "includeGpsTrackerUI";
      
        public static string URL_SUFFIX_KEY = "urlSuffix";
     
        public static string APP_TITLE_KEY = "appTitle";

        public static string ELRETRO_APPLICATION_CLASS_KEY = "ElreTroApplicationClass";

        public static string SCREEN_TITLE_KEY = "screenTitle";

        public static string CALL_REPORT_FORMAT = "callReportFormatting";

        public static string TILE_INTERFACE = "tileInterface";

        public static string ALLOW_DEMO_ID = "allowDemo";

        public static string SPLASH_SCREEN_IMAGE = "splashScreen";

        public static string APPLICATION_UPDATE_URL_KEY = "applicationUpdateUrl";

        public static string ADDITIONAL_UTILS_URL_KEY = "additionalUtilsUrl";

        public static string ADMIN_PIN_KEY = "adminPIN";

        public static string ADMIN_ONLY_FUNCTIONS_KEY = "adminOnlyFunctions";

        public static string HIDE_OUTBOX_COUNT_KEY = "hideOutboxCount";

        public static string IMAGE_DIMENSION_BUG_KEY = "imageDimensionBug";

        public static string VIDEO_LIBRARY_COMMAND_KEY = "videoLibraryCommand";

        public static string SUPPORTED_NUMERIC_FLAGS_KEY = "supportedNumericFlags";

        public static string FIRST_RUN_LOCATION_PROMPT_DONE = "firstRunLocationPromptDone";
        
        public static string AUTOLOAD_SINGLE_FORM = "autoloadSingleForm";

        public static string AUTOMATIC_REFRESH = "autoRefresh";

        public static string LAST_REFRESH_TIME = "lastRefreshTime";

        public static string LAST_REFRESH_ERROR = "lastRefreshError";

        public static string FORCE_LANGUAGE = "forceLanguage";

        public static string OUTBOX_VERSION = "outboxVersion";

        public static string SERVER_SENT_COUNTRYNAME = "serverSentCountryName";

        public static string SERVER_SENT_USERNAME = "serverSentUserName";

        public static string SERVER_SENT_USERFIRST = "serverSentFirstName";

        public static string SERVER_SENT_USERLAST = "serverSentLastName";

        public static string SERVER_SENT_USERID = "serverSentuserId";

        public static string SERVER_SENT_USEREMAIL = "serverSentEmail";

        public static string DEBUG_FORCE_SINGLE_PAGE = "debugSinglePage";

        public static string DEBUG_FORCE_MULTI_PAGE = "debugMultiPage";

        /// <summary>
        /// Unlike its neighbours, this constant and DEMO_ID_DESCRIPTION hold an ID value and
        /// display text rather than a settings key name.
        /// </summary>
        public static string DEMO_ID_VALUE = "8888888888";

        public static string DEMO_ID_DESCRIPTION = "(Using Demo ID)";

        public static string ACTUAL_WRAP_GRID_HEIGHT = "actualWrapGridHeight";

        public static string ACTUAL_WRAP_GRID_WIDTH = "actualWrapGridWidth";

        public static string TOMBSTONE_FORM_ID = "";

        public static string TOMBSTONE_GROUP_ID = "";

        public static string GLOBAL_REPEATING_SEQUENCE_ID = "globalRepeatingSequenceId"; 


        // Session Settings are in memory, and persist from launch to (dirty) close.
        private static Dictionary<string, string> SessionSettings = new Dictionary<string,string>();

        // A flag used when the server responds with an ack, to indicate that it's OK to change the id
        public static bool ChangeIdOk = true;

        // Forms, Resources, and News ids should always appear in the same order
		// as specified by the first call. This global saves a list of them.
		public static Dictionary<string, string> globalValueIds = new Dictionary<string, string>();

        // When a form or resource is specified, what master list produced the selection?
        public static Stack<string> m_MasterListSelections = new Stack<string>();

        // The form previously shown by ElreTro
        // null if the MainPage was shown instead
        public static Stack<ElreTroForm> m_FormStack = new Stack<ElreTroForm>();

        // The list of languages used by the app
        private static List<KeyValuePair<string, string>> m_LanguageList = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// The setter swaps in a new list object, so a list obtained earlier from the getter keeps
        /// the old contents.
        /// </summary>
        public static List<KeyValuePair<string, string>> LanguageList
        {
            get
            {
                return m_LanguageList;
            }
            set
            {
                m_LanguageList = value;
            }
        }
 
        public static string APP_GUID = "AppGuid";

         /// <summary>
         /// This is a hand-maintained array of key names. Defining a new key constant does not add
         /// it here.
         /// </summary>
         static public string[] ALL_KEYS = 
         {
            USER_ID,
            FORMS_TWO_COLUMN,
            RESOURCES_ON_FORMS,
            FORMS_SHOW_PANORAMAS,
            MIDLET_VERSION_KEY,
            MIDLET_JAR_URL,
            SERVER_URL_KEY,
            SERVER_COMMAND_KEY,
            SERVER_SUBMIT_KEY,
            SERVER_APP_ID_KEY,
            ALLOW_DEMO_ID,
            MAX_SUBMISSION_BYTES,
            WELCOME_TEXT_KEY,
            DEVICE_MANUFACTURER_KEY,
            SECURE_MODE_KEY,
            RUN_ON_STARTUP_KEY,
            ALWAYS_ON_KEY,
            FORM_KEY_FORMAT_KEY,
            REFRESH_FORMS_AFTER_SUBMISSION_KEY,
            SUBMIT_GPS_WITH_FORM_DATA_KEY,
            SUBMIT_GPS_BREAD_CRUMBS_KEY,
            GPS_AUTHORIZED_BY_USER_KEY,
            GPS_HOT_FIX_INTERVAL_KEY,
            GPS_BREAD_CRUMB_CAPTURE_INTERVAL_KEY,
            GPS_BREAD_CRUMB_SUBMISSION_INTERVAL_KEY,
            HAS_BB_GPS_BUG_KEY,
            INCLUDE_GPS_TRACKER_UI_KEY,
            URL_SUFFIX_KEY,
            APP_TITLE_KEY,
            ELRETRO_APPLICATION_CLASS_KEY,
            SCREEN_TITLE_KEY,
            CALL_REPORT_FORMAT,
            TILE_INTERFACE,
            APPLICATION_UPDATE_URL_KEY,
            ADDITIONAL_UTILS_URL_KEY,
            ADMIN_PIN_KEY,
            ADMIN_ONLY_FUNCTIONS_KEY,
            IMAGE_DIMENSION_BUG_KEY,
            HIDE_OUTBOX_COUNT_KEY,
            VIDEO_LIBRARY_COMMAND_KEY,
            SUPPORTED_NUMERIC_FLAGS_KEY,
            FIRST_RUN_LOCATION_PROMPT_DONE,
            AUTOMATIC_REFRESH,
            LAST_REFRESH_TIME,
            LAST_REFRESH_ERROR,
            ACTUAL_WRAP_GRID_HEIGHT,
            ACTUAL_WRAP_GRID_WIDTH
         };

        /// <summary>
        /// Being async void, Init cannot be awaited, and its writes happen only after the file read
        /// completes. Code that reads settings straight after calling Init may still see the
        /// previous values.
        /// </summary>
        public static async void Init()
         {
             var InstallationFolder = Windows.ApplicationModel.Package.Current.InstalledLocation;
             // The file comes from the package's installed location, so these defaults ship with
             // the app rather than coming from user data.
             var ConfigFile = await InstallationFolder.GetFileAsync("appconfig.xml");
             var text = await Windows.Storage.FileIO.ReadTextAsync(ConfigFile);
             try
             {
                 // If parsing fails, the exception lands in the empty catch before the loop runs,
                 // so no key is written at all.
                 XDocument settingsXDoc = XDocument.Parse(text);
                 var xtmRoot = settingsXDoc.Root;

                 foreach (XElement defaultSetting in xtmRoot.Elements("string"))
                 {

                     // The explicit string conversion of a missing attribute gives null, which
                     // becomes "" and is skipped below. For example, <string name="serverUrl"> x
                     // </string> stores "x" under serverUrl, while an element with no name is
                     // ignored.
                     string keyName = (string)defaultSetting.Attribute("name") ?? "";
                     string value = defaultSetting.Value.Trim();
                     if (!String.IsNullOrEmpty(keyName))
                     {
                         // This runs on every Init, so a shipped default replaces any value stored
                         // earlier under the same key.
                         ApplicationData.Current.LocalSettings.Values[keyName] = value;
                     }
                 }
             }
             catch
             {
                 // App not properly configured
             }
         }

        /// <summary>
        /// Creates the GUID only on first call and persists it, so later calls and later launches
        /// return the same string. The AppGUID property reads the same key without creating it, so
        /// it returns "" until this has run once.
        /// </summary>
        public static string GetAppGuid()
        {
            if (ApplicationData.Current.LocalSettings.Values[APP_GUID] == null)
            {
                ApplicationData.Current.LocalSettings.Values[APP_GUID] = Guid.NewGuid().ToString();
            }
            return (string)ApplicationData.Current.LocalSettings.Values[APP_GUID];
        }
 
        /// <summary>
        /// A test ID overrides whatever URL is stored. Otherwise the stored value is returned, or
        /// null if the key was never set.
        /// </summary>
        public static string GetServerUrl()
        {
        	if (IsTestId())
        	{
        		return "http://mstest.example/clientInterface";
        	}
            return (string)ApplicationData.Current.LocalSettings.Values[SERVER_URL_KEY];
        }
        
        /// <summary>
        /// Returns a persistent, decreasing negative counter. The first call stores -1, returns -1
        /// and leaves -2; the next call returns -2 and leaves -3, so every returned value is
        /// distinct across launches.
        /// </summary>
        public static long GetGlobalRepeatingSequenceId()
        {
        	if (ApplicationData.Current.LocalSettings.Values[GLOBAL_REPEATING_SEQUENCE_ID] == null)
        	{
                ApplicationData.Current.LocalSettings.Values[GLOBAL_REPEATING_SEQUENCE_ID] = (long)(-1);
        	}
		    // The unboxing cast accepts only a boxed long. For that reason this key must be
		    // written only here and not through the string-based SetValue.
		    long sequenceId = (long)ApplicationData.Current.LocalSettings.Values[GLOBAL_REPEATING_SEQUENCE_ID];
            ApplicationData.Current.LocalSettings.Values[GLOBAL_REPEATING_SEQUENCE_ID] = sequenceId - 1;
		    return sequenceId;
        }
        

        /// <summary>
        /// Uses ToString on whatever type is stored, and gives "" when the key is missing. A stored
        /// empty string and an absent key therefore look the same.
        /// </summary>
        public static string GetValue(string Key)
        {
            string keyvalue = "";

            if (ApplicationData.Current.LocalSettings.Values[Key] != null)
            {
                keyvalue = ApplicationData.Current.LocalSettings.Values[Key].ToString();
            }            
            
            return keyvalue;            
        }

        /// <summary>
        /// This is the in-memory counterpart of GetValue. Session values are kept only until the
        /// process ends.
        /// </summary>
        public static string GetSessionValue(string Key)
        {
            string keyvalue = "";

            if (SessionSettings.ContainsKey(Key))              
            {
                keyvalue = SessionSettings[Key].ToString(); 
            }

            return keyvalue;
        }

        /// <summary>
        /// Matching is case-insensitive against YES, TRUE, ON and 1: "On" becomes "ON" and gives
        /// true, while "2" or "enabled" give false. The cast assumes the value was stored as a
        /// string, as every SetValue overload does.
        /// </summary>
        public static bool GetBoolValue(string Key)
        {
            bool status = false;
            if (ApplicationData.Current.LocalSettings.Values[Key] != null)
            {
                string val = ((string)ApplicationData.Current.LocalSettings.Values[Key]).ToUpper();
                status = val.Equals("YES") || val.Equals("TRUE") || val.Equals("ON") || val.Equals("1");
            }

            return status;
        }

        /// <summary>
        /// Applies the same truth test as GetBoolValue, but to the session dictionary.
        /// </summary>
        public static bool GetSessionBoolValue(string Key)
        {
            bool status = false;
            if (SessionSettings.ContainsKey(Key))
            {
                string val = SessionSettings[Key].ToUpper();
                status = val.Equals("YES") || val.Equals("TRUE") || val.Equals("ON") || val.Equals("1");
            }

            return status;
        }

        /// <summary>
        /// Parsing uses the current culture and returns 0 for a missing key or text such as
        /// "12abc". A stored "0" cannot be told apart from either case.
        /// </summary>
        public static int GetIntValue(string Key)
        {
            int IntValue;

            if (ApplicationData.Current.LocalSettings.Values[Key] != null)
            {
                if (int.TryParse(ApplicationData.Current.LocalSettings.Values[Key].ToString(), out IntValue))
                {
                    return IntValue;
                }
            }

            return 0;
        }

        /// <summary>
        /// SetValue(double) writes with ToString under the current culture, and this parses under
        /// the current culture. A value therefore round-trips only while the culture stays the
        /// same.
        /// </summary>
        public static double GetDoubleValue(string Key)
        {
            double DoubleValue;

            if (ApplicationData.Current.LocalSettings.Values[Key] != null)
            {
                if (double.TryParse(ApplicationData.Current.LocalSettings.Values[Key].ToString(), out DoubleValue))
                {
                    return DoubleValue;
                }
            }

            return 0.0;
        }

        public static long GetLongValue(string Key)
        {
            long iValue;

            if (ApplicationData.Current.LocalSettings.Values[Key] != null)
            {
                if (Int64.TryParse(ApplicationData.Current.LocalSettings.Values[Key].ToString(), out iValue))
                {
                    return iValue;
                }
            }

            return 0;
        }

        /// <summary>
        /// Session strings are parsed directly. A missing or non-numeric entry gives 0.
        /// </summary>
        public static int GetSessionIntValue(string Key)
        {
            int IntValue;

            if (SessionSettings.ContainsKey(Key))
            {
                if (int.TryParse(SessionSettings[Key], out IntValue))
                {
                    return IntValue;
                }
            }

            return 0;
        }

        public static void SetValue(string sKey, string sValue)
        {
            ApplicationData.Current.LocalSettings.Values[sKey] = sValue;
        }

        /// <summary>
        /// Updates an existing key or adds a new one, so repeated calls never hit the duplicate-key
        /// exception that Add alone would throw.
        /// </summary>
        public static void SetSessionValue(string sKey, string sValue)
        {
            if (SessionSettings.ContainsKey(sKey))
            {
                SessionSettings[sKey] = sValue;
            }
            else
            {
                SessionSettings.Add(sKey, sValue);
            }            
        }

        /// <summary>
        /// Stores "true" or "false", which GetSessionBoolValue reads back as the same bool.
        /// </summary>
        public static void SetSessionBoolValue(string sKey, bool bValue)
        {
            SetSessionValue(sKey, bValue ? "true" : "false");
        }

        /// <summary>
        /// Stores "true" or "false", which GetBoolValue reads back as the same bool.
        /// </summary>
        public static void SetValue(string sKey, bool bValue)
        {
            SetValue(sKey, bValue ? "true" : "false");
        }

        public static void SetValue(string sKey, double Value)
        {
            SetValue(sKey, Value.ToString());
        }

        public static void SetValue(string sKey, int iValue)
        {
            SetValue(sKey, iValue.ToString());
        }

        public static void SetValue(string sKey, long iValue)
        {
            SetValue(sKey, iValue.ToString());
        }

        public static void SetSessionValue(string sKey, int iValue)
        {
            SetSessionValue(sKey, iValue.ToString());
        }

        /// <summary>
        /// Writes every pair straight to LocalSettings, without the name filtering or trimming that
        /// Init applies.
        /// </summary>
        public static void Update(Dictionary<string, string> UpdateValues)
        {
            foreach (KeyValuePair<string, string> kv in UpdateValues)
            {
                ApplicationData.Current.LocalSettings.Values[kv.Key] = kv.Value;
            }
        }

        public static string AppGUID
        {
            get { return GetValue(APP_GUID); }
            set { SetValue(APP_GUID, value); }
        }

        /// <summary>
        /// The getter and setter are not symmetric. Setting "0001234567890" stores all 13
        /// characters, but reading gives "1234567890". RealIDSetting returns the stored text
        /// unchanged.
        /// </summary>
        public static string IDSetting
        {
            get { return GetUsableId(); }
            set { SetValue(USER_ID, value);}
        }

        public static string RealIDSetting
        {
            get { return GetValue(USER_ID); }
            set { SetValue(USER_ID, value); }
        }

        /// <summary>
        /// Removes the key only from the session dictionary; any LocalSettings value under the same
        /// key remains. A missing key is simply ignored.
        /// </summary>
        public static void ClearValue(string sKey)
        {
            if (SessionSettings.ContainsKey(sKey))
            {
                SessionSettings.Remove(sKey);
            }
        }

        /// <summary>
        /// Validates the prefix-stripped ID from IDSetting, so a test ID is checked on its
        /// remaining 10 characters.
        /// </summary>
        public static bool IsSettingValidID(out string Message)
        {
            return IsSettingValidID(IDSetting, out Message); 
        }

        /// <summary>
        /// For example, "0001234567890" has length 13 and starts with "000", so it becomes
        /// "1234567890". A plain 10-digit ID, or any other length, is returned unchanged.
        /// </summary>
        public static string GetUsableId()
        {
            string IDSetting = GetValue(USER_ID);
            if (IDSetting.Length == 13 && IDSetting.Substring(0, 3) == "000")
            {
                return IDSetting.Substring(3);  
            }
            return IDSetting;
        }

        /// <summary>
        /// Applies the same length and prefix test as GetUsableId, so the two always agree on which
        /// IDs are test IDs.
        /// </summary>
        public static bool IsTestId()
        {
            string IDSetting = GetValue(USER_ID);
            return (IDSetting.Length == 13 && IDSetting.Substring(0, 3) == "000");
        }

        public static bool IsSettingValidID(string TestID, out string Message)
        {
            bool valid = false;

            int IDLength = TestID.Length;
            // A 13-character test ID counts as 10 for the length check. The numeric parse below
            // still runs on the full string, prefix included.
            if (IDLength == 13 && TestID.Substring(0, 3) == "000")
            {
                IDLength = 10;
            }

            // The checks run in order: empty, then length, then digits, and only the first failure
            // sets Message. For example, "12345abcde" passes the length check but fails the parse
            // and gets "The ID is not a number."
            if (String.IsNullOrEmpty(TestID)) {
                Message = "The ID cannot be empty.";
            }
            else if (IDLength != 10) {
                Message = "The ID is the wrong length.";
            }
            else {
                long IdNumber;
                // NumberStyles.None takes digits only: no sign, decimal point or exponent.
                if (!long.TryParse(TestID, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out IdNumber)) {
                    Message = "The ID is not a number."; 
                }
                else {
                    Message = "Please enter a new ID.";
                    valid = true;
                }
            }

            // The format reminder is appended to every failure message. A valid ID keeps the
            // prompt text alone.
            if (!valid)
            {
                Message = Message + " It must be a 10 digit numeric value that does not begin with 0.";
            }

            return valid;
        }

    }
}
