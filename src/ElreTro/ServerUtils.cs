/*
 * Fetches XML from a configured server over blocking POST requests and turns the reply into a
 * dictionary of typed lists keyed by the string constants below. retrieveServerData builds the
 * request URL, waits for the response and hands the text to parseServerData. parseServerData pulls
 * each known section out of the XML, shows server messages, stores user and configuration values
 * in AppSettings and fills the caller's map. retrieveTestData feeds a packaged XML file through
 * the same parser. A shared static flag, refreshed by OnNetworkStatusChanged, lets
 * IsConnectedToNetwork decide whether a fetch is tried at all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Windows.Storage;
using System.Net;

using Windows.Networking;
using System.Net.NetworkInformation;
using Windows.Networking.Connectivity;

namespace ElreTro
{
    /// <summary>
    /// All members are static, so the connection flag and the last-error state below are shared by
    /// every caller in the process.
    /// </summary>
    public class ServerUtils
    {

        /// <summary>
        /// Reports true only when an internet connection profile exists and its adapter has one of
        /// the five interface type codes tested below; with no profile it returns false.
        /// </summary>
        private static bool IsNetworkProfileAvailable()
        {
            ConnectionProfile profile = NetworkInformation.GetInternetConnectionProfile();

            if (profile != null)
            {
                // The adapter type is read again for each comparison, so this line lists the
                // accepted codes 71, 6, 23, 131 and 144 and nothing more.
                if (profile.NetworkAdapter.IanaInterfaceType == 71 || profile.NetworkAdapter.IanaInterfaceType == 6 || profile.NetworkAdapter.IanaInterfaceType == 23
                    || profile.NetworkAdapter.IanaInterfaceType == 131 || profile.NetworkAdapter.IanaInterfaceType == 144)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Recomputes the cached bTestedServerConnectionAvailable flag that IsConnectedToNetwork
        /// falls back on when the profile check fails.
        /// </summary>
        public static void OnNetworkStatusChanged()
        {
            // The cheap profile check runs first, so the server is only probed when the adapter
            // type is not one of the accepted codes.
            if (IsNetworkProfileAvailable())
            {
                bTestedServerConnectionAvailable = true;
                return;
            }

            // The probe passes false for bRequireWiFi, so it is attempted whatever the connection
            // type, and it blocks until the server answers or the request fails.
            string surl = AppSettings.GetServerUrl();
            if (testConnectionToServer(surl, false))
            {
                bTestedServerConnectionAvailable = true;
                return;
            }

            // Reached only when both the profile check and the server probe fail; from then on
            // IsConnectedToNetwork reports false until a later status change succeeds.
            bTestedServerConnectionAvailable = false;
        }


        /// <summary>
        /// Returns true only when a network is available and the profile's adapter type is 71 or 6,
        /// which is a subset of the codes IsNetworkProfileAvailable accepts.
        /// </summary>
        public static bool IsConnectionLocal()
        {
            // With no network at all, the method returns false without querying the connection
            // profile.
            if (NetworkInterface.GetIsNetworkAvailable() == false)
                return false;

            ConnectionProfile profile = NetworkInformation.GetInternetConnectionProfile();

            if (profile != null)
            {
                uint linkspeed = profile.NetworkAdapter.IanaInterfaceType;
                // The value held in linkspeed is the IANA interface type of the adapter, not a
                // speed, and only these two codes count.
                if (linkspeed == 71 || linkspeed == 6)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Consulted by retrieveServerString and retrieveServerData before any request is made; a
        /// false result makes them return an empty string or null.
        /// </summary>
        public static bool IsConnectedToNetwork()
        {
            if (IsNetworkProfileAvailable())
                return true;

            // Starts as true, so the app treats the server as reachable until
            // OnNetworkStatusChanged has recorded a failed probe.
            return bTestedServerConnectionAvailable;
        }


        /**
         * This method returns true if the client is able to connect to the server that is specified
         * in the predefined query string. It returns false if there is an issue with the URL
         * or if the server does not return a response to the connection.
         */
        public static bool testConnectionToServer(string sBaseUrl, bool bRequireWiFi)
        {
            // When bRequireWiFi is set, the server is not contacted at all unless
            // IsConnectionLocal returns true.
            if (bRequireWiFi == true && IsConnectionLocal() == false)
                return false;

            // The test request is the configured base URL plus a command=testConnection parameter
            // added through the URL helper.
            URL url = new URL(sBaseUrl);
            url.AddParameter("command", "testConnection");
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url.ToString(), UriKind.Absolute));
                request.Method = "POST";
                request.Accept = "text/xml";
                request.ContentType = "application/xml";

                // The asynchronous request is turned into a blocking call: the callback only
                // signals this event, and the calling thread waits on it before ending the
                // request.
                var RequestCompletedEvent = new System.Threading.ManualResetEvent(false);
                var result = request.BeginGetResponse(delegate(IAsyncResult result2)
                {
                    RequestCompletedEvent.Set();
                }, request);
                // This wait has no timeout, so the calling thread stays here until the request
                // completes or fails.
                RequestCompletedEvent.WaitOne();
                RequestCompletedEvent = null;

                // EndGetResponse raises a WebException for a failed request, which the handler
                // below turns into false.
                WebResponse rep = request.EndGetResponse(result);
                using (Stream stream = rep.GetResponseStream())
                {
                    using (StreamReader rdr = new StreamReader(stream))
                    {
                        string sData;
                        sData = rdr.ReadToEnd();
                        // An empty body counts as a failed test rather than reaching
                        // XDocument.Parse, which would throw.
                        if (string.IsNullOrEmpty(sData) == true)
                        {
                            return false;
                        }

                        XDocument doc = XDocument.Parse(sData);

                        // The reply passes only if a SuccessfulConnection element appears anywhere
                        // in the document; its content and attributes are not checked.
                        XElement connectionNode = (from Descendant in doc.Descendants()
                                                   where Descendant.Name == "SuccessfulConnection"
                                                   select Descendant).FirstOrDefault();

                        if (connectionNode != null)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (System.Net.WebException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Fetches sUrl as text and returns it, reporting progress through handler, which must not
        /// be null here. It returns an empty string when offline, and on a failure it returns
        /// whatever was read before the exception.
        /// </summary>
        public static string retrieveServerString(BackgroundHandler handler, string sUrl)
        {
            // With no connection, no request is made and no status is posted to the handler.
            if (IsConnectedToNetwork() == false)
            {
                return "";
            }

            // Stays empty unless reading succeeds, so a failed request yields an empty string
            // rather than null.
            string sRetData = "";
            if (AppSettings.IsTestId() == true)
            {
                handler.updateStatus("Connecting To The Test Server");
            }
            else
            {
                handler.updateStatus("Connecting");
            }

            try
            {
                // Calling ToString on sUrl returns the same string; the request is sent as a POST
                // that asks for XML.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(sUrl.ToString(), UriKind.Absolute));
                request.Method = "POST";
                request.Accept = "text/xml";
                request.ContentType = "application/xml";

                var RequestCompletedEvent = new System.Threading.ManualResetEvent(false);
                var result = request.BeginGetResponse(delegate(IAsyncResult result2)
                {
                    RequestCompletedEvent.Set();
                }, request);
                RequestCompletedEvent.WaitOne();
                RequestCompletedEvent = null;

                WebResponse rep = request.EndGetResponse(result);

                handler.updateStatus("Retrieving Data");

                using (Stream stream = rep.GetResponseStream())
                {
                    using (StreamReader rdr = new StreamReader(stream))
                    {
                        // Lines are appended without their line breaks, and one newline is added
                        // at the end. For example, a body of "a\nb" comes back as "ab\n".
                        while (rdr.EndOfStream == false)
                        {
                            sRetData += rdr.ReadLine();
                        }
                        sRetData += '\n';
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed, so callers see only the text collected
                // so far, often an empty string.
                App.application.AppendDebugStatus(ex.ToString());
            }
            return sRetData;
        }

        /// <summary>
        /// Keys under which parseServerData stores each section in the caller's map. The value
        /// types differ per key, so readers must cast to the matching list type.
        /// </summary>
        public static string APPLICATIONS_KEY = "application";
        public static string CONFIG_VALUES_KEY = "configValues";
        public static string URL_DEFINITIONS_KEY = "urlDefinitions";
        public static string DOWNLOAD_FILES_KEY = "downloadFiles";
        public static string RESOURCE_CATEGORIES_KEY = "resourceCategories";
        public static string NEWS_CATEGORIES_KEY = "newsCategories";
        public static string NEWS_ITEMS_KEY = "newsItems";
        public static string LANGUAGE_VALUES = "languageValues";

        /// <summary>
        /// Returns the attribute's text when it exists. A missing attribute yields Default, and a
        /// null Default becomes an empty string, so the result is never null.
        /// </summary>
        public static string StringAttributeOrDefault(XElement Element, string AttName, string Default)
        {
            XAttribute specialAttribute = Element.Attribute(AttName);
            if (specialAttribute == null)
            {
                // For example, parseServerData passes null for a missing firstName and gets "", so
                // its later Trim call is safe.
                return (Default == null) ? "" : Default;
            }
            return specialAttribute.Value;
        }

        /**
         * Read a tree of element in the specified XML container tag and converts it
         * to a tree of category definitions.
         */
        public static void ParseResourceCategory(XElement ContainerElement, List<CategoryDefinition> List)
        {
            // Walks the direct UploadedFileCategory children and recurses into each kept one, so
            // nested elements become nested CategoryDefinition children in m_Children.
            foreach (XElement file_category in ContainerElement.Elements("UploadedFileCategory"))
            {
                string Name = (string)file_category.Attribute("name");
                // The categoryId text is converted through LongString before the cast to long.
                long Id = (long)(LongString)(string)file_category.Attribute("categoryId");
                // A category with an empty name is skipped together with its whole subtree,
                // because the recursion only runs for kept items.
                if (Name.Length > 0)
                {
                    CategoryDefinition newItem = new CategoryDefinition(Name, null, Id);
                    List.Add(newItem);
                    ParseResourceCategory(file_category, newItem.m_Children);
                }
            }
        }

        /// <summary>
        /// Parses RawData and adds one entry per recognised section to serverDataMap.
        /// Dictionary.Add throws if a key is already present, so the map must not yet hold these
        /// keys; both callers pass a new dictionary. Each section is found with Descendants, so the
        /// first matching element anywhere in the document is used.
        /// </summary>
        public static void parseServerData(string RawData, Dictionary<string, object> serverDataMap)
        {
            // Malformed XML throws an XmlException here, before any message, setting or map entry
            // is touched.
            XDocument doc = XDocument.Parse(RawData);
            XElement errorNode = (from Descendant in doc.Descendants()
                                  where Descendant.Name == "errorMessage"
                                  select Descendant).FirstOrDefault();
            if (errorNode != null)
            {
                // A server error stops parsing at once: none of the sections below are read and
                // the map is left empty.
                throw new Exception(WebUtility.HtmlDecode(errorNode.Value));
            }

            XElement clientMessageNode = (from Descendant in doc.Descendants()
                                          where Descendant.Name == "ClientMessage"
                                          select Descendant).FirstOrDefault();
            if (clientMessageNode != null)
            {
                // A server message is shown to the user, and parsing continues with the rest of
                // the reply.
                App.application.DisplayServerMessage(WebUtility.HtmlDecode(clientMessageNode.Value));
            }

            XElement userInfoNode = (from Descendant in doc.Descendants()
                                     where Descendant.Name == "UserInfo"
                                     select Descendant).FirstOrDefault();
            if (userInfoNode != null)
            {
                string First = ServerUtils.StringAttributeOrDefault(userInfoNode, "firstName", null);
                First = First.Trim();
                string Last = ServerUtils.StringAttributeOrDefault(userInfoNode, "lastName", null);
                Last = Last.Trim();

                // The display name joins the trimmed parts with a space only when both are
                // non-empty. For example, "Ann " and "" give "Ann", while "Ann" and "Lee" give
                // "Ann Lee".
                if (First.Length > 0 || Last.Length > 0)
                {
                    // The username is set only when at least one name part is present.
                    App.application.setUsername(First + ((First.Length > 0 && Last.Length > 0) ? " " : "") + Last);
                }
                else
                {
                    // Empty names are treated as a failed sign-in only in secure mode; otherwise
                    // they are ignored without a message.
                    if (App.application.isSecureMode() == true)
                    {
                        App.application.DisplayServerMessage("Authentication failed. You cannot access secure applications.");
                    }
                }
            }

            // Either tag name matches, and the first one found in document order becomes the
            // container for both kinds of child.
            XElement ApplicationsNode = (from Descendant in doc.Descendants()
                                         where Descendant.Name == "Applications" || Descendant.Name == "Forms"
                                         select Descendant).FirstOrDefault();

            XElement Forminfonode = (from Descendant in doc.Descendants()
                                     where Descendant.Name == "User"
                                     select Descendant).FirstOrDefault();
            // Each User attribute is saved to AppSettings as a string; a missing attribute is
            // stored as an empty string, overwriting any earlier value.
            if (Forminfonode != null)
            {
                AppSettings.SetValue(AppSettings.SERVER_SENT_COUNTRYNAME, (string)Forminfonode.Attribute("countryName") ?? "");
                AppSettings.SetValue(AppSettings.SERVER_SENT_USERNAME, (string)Forminfonode.Attribute("displayName") ?? "");
                AppSettings.SetValue(AppSettings.SERVER_SENT_USEREMAIL, (string)Forminfonode.Attribute("email") ?? "");
                AppSettings.SetValue(AppSettings.SERVER_SENT_USERFIRST, (string)Forminfonode.Attribute("firstName") ?? "");
                AppSettings.SetValue(AppSettings.SERVER_SENT_USERLAST, (string)Forminfonode.Attribute("lastName") ?? "");
                AppSettings.SetValue(AppSettings.SERVER_SENT_USERID, (string)Forminfonode.Attribute("id") ?? "");
            }

            List<string> Applications = new List<string>();
            // Some servers uses a different tag depending on the data. I am catching both instances Right Here
            // and adding them to the same Applications array.
            //
            // A response without either element leaves the stored forms as they are.
            if (ApplicationsNode != null)
            {
                // Union merges the Application and Form children. The Application elements come
                // first, then the Form elements.
                IEnumerable<XElement> applicationNodes = ApplicationsNode.Elements("Application").Union(ApplicationsNode.Elements("Form"));
                foreach (XElement application_node in applicationNodes)
                {
                    // Each entry is a standalone XML string with its own declaration, so it can be
                    // parsed later without the rest of the reply.
                    Applications.Add("<?xml version=\"1.0\"?>\n" + application_node.ToString());
                }
                // The key is added even when the container holds no Application or Form children,
                // giving an empty list.
                serverDataMap.Add(APPLICATIONS_KEY, Applications);
            }

            XElement LanguagesNode = (from Descendant in doc.Descendants()
                                      where Descendant.Name == "Languages"
                                      select Descendant).FirstOrDefault();

            if (LanguagesNode != null)
            {
                List<KeyValuePair<string, string>> Languages = new List<KeyValuePair<string, string>>();
                foreach (XElement setting_item in LanguagesNode.Elements("Language"))
                {
                    string sKey = (string)setting_item.Attribute("code");
                    string sValue = setting_item.Value.Trim();
                    Languages.Add(new KeyValuePair<string, string>(sKey, sValue));
                }
                // Each pair holds the code attribute, which is null if missing, and the trimmed
                // element text. Duplicate codes are kept as separate entries.
                serverDataMap.Add(LANGUAGE_VALUES, Languages);
            }


            XElement CategoriesNode = (from Descendant in doc.Descendants()
                                       where Descendant.Name == "UploadedFileCategories"
                                       select Descendant).FirstOrDefault();
            {
                // Unlike the URL and download lists, this key is only added when an
                // UploadedFileCategories element exists.
                List<CategoryDefinition> UploadedResourceCategories = new List<CategoryDefinition>();
                if (CategoriesNode != null)
                {
                    ParseResourceCategory(CategoriesNode, UploadedResourceCategories);
                    serverDataMap.Add(RESOURCE_CATEGORIES_KEY, UploadedResourceCategories);
                }
            }


            XElement BreakingNewsCategoriesNode = (from Descendant in doc.Descendants()
                                                   where Descendant.Name == "BreakingNewsCategories"
                                                   select Descendant).FirstOrDefault();
            {
                List<CategoryDefinition> News = new List<CategoryDefinition>();

                if (BreakingNewsCategoriesNode != null)
                {
                    // News categories are read one level deep only, so nested elements are not
                    // walked as they are for uploaded file categories.
                    foreach (XElement file_category in BreakingNewsCategoriesNode.Elements("BreakingNewsCategory"))
                    {
                        string sName = (string)file_category.Attribute("name");
                        long CategoryId = (long)(LongString)(string)file_category.Attribute("categoryId");
                        if (sName.Length > 0)
                        {
                            CategoryDefinition newCategory = new CategoryDefinition(sName, null, CategoryId);
                            News.Add(newCategory);
                        }
                    }
                    // As with the other optional sections, a missing BreakingNewsCategories
                    // element leaves this key out of the map.
                    serverDataMap.Add(NEWS_CATEGORIES_KEY, News);
                }
            }


            XElement UrlDefinitionsNode = (from Descendant in doc.Descendants()
                                           where Descendant.Name == "UrlDefinitions"
                                           select Descendant).FirstOrDefault();
            {
                // Only definitions with a non-empty title and non-empty element text are kept.
                List<UrlDefinition> UrlDefinitions = new List<UrlDefinition>();
                if (UrlDefinitionsNode != null)
                {
                    foreach (XElement url_def_node in UrlDefinitionsNode.Elements("UrlDefinition"))
                    {
                        string sTitle = (string)url_def_node.Attribute("title");
                        string sUrl = url_def_node.Value;
                        if (!string.IsNullOrEmpty(sTitle) && sUrl.Length > 0)
                        {
                            UrlDefinition newDefinition = new UrlDefinition(sTitle, sUrl);
                            UrlDefinitions.Add(newDefinition);
                        }
                    }
                }
                // Always added, so readers can rely on this key being present, possibly with an
                // empty list.
                serverDataMap.Add(URL_DEFINITIONS_KEY, UrlDefinitions);


                Dictionary<string, string> ConfigValues = new Dictionary<string, string>();
                XElement ConfigValuesNode = (from Descendant in doc.Descendants()
                                             where Descendant.Name == "ConfigurationValues"
                                             select Descendant).FirstOrDefault();
                if (ConfigValuesNode != null)
                {
                    // Items are read from children named ConfigurationValues inside the
                    // ConfigurationValues container.
                    foreach (XElement setting_item in ConfigValuesNode.Elements("ConfigurationValues"))
                    {
                        string sKey = (string)setting_item.Attribute("key");
                        string sValue = (string)setting_item.Attribute("value");
                        // Pairs with an empty key or value are dropped; a repeated key makes
                        // Dictionary.Add throw, which aborts the parse.
                        if (sKey.Length > 0 && sValue.Length > 0)
                        {
                            ConfigValues.Add(sKey, sValue);
                        }
                    }
                    if (ConfigValues.Count > 0)
                    {
                        // Settings are pushed into AppSettings directly rather than stored in the
                        // map, and only when at least one pair is kept.
                        AppSettings.Update(ConfigValues);
                    }
                }


                // Also always added to the map, empty when there is no UploadedFiles element.
                XElement uploaded_files = (from Descendant in doc.Descendants()
                                           where Descendant.Name == "UploadedFiles"
                                           select Descendant).FirstOrDefault();
                List<DownloadFileDefinition> Files = new List<DownloadFileDefinition>();
                if (uploaded_files != null)
                {
                    // Counts every File element in document order, starting at 0.
                    int order_id = 0;
                    foreach (XElement file in uploaded_files.Elements("File"))
                    {
                        DownloadFileDefinition file_def = new DownloadFileDefinition();
                        file_def.FileId = (long)(LongString)(string)file.Attribute("id");
                        file_def.CategoryId = (long)(LongString)(string)file.Attribute("categoryId");
                        file_def.Title = ServerUtils.StringAttributeOrDefault(file, "title", "");
                        file_def.Description = ServerUtils.StringAttributeOrDefault(file, "description", "");
                        file_def.Extension = ServerUtils.StringAttributeOrDefault(file, "fileExtension", "");
                        file_def.Extension = file_def.Extension.ToLower();
                        file_def.FileLength = (long)(LongString)(string)file.Attribute("fileLength");
                        file_def.DownloadUrl = ServerUtils.StringAttributeOrDefault(file, "downloadUrl", "");
                        file_def.Timestamp = (long)(LongString)(string)file.Attribute("timestamp");
                        file_def.bHidden = (bool)(BoolString)(string)file.Attribute("hideFromResourceDisplay");
                        // Order records the position among all File elements, skipped ones
                        // included. For example, if the second of three files lacks a title, the
                        // kept files get orders 0 and 2.
                        file_def.Order = order_id;
                        // A file needs both a title and a download URL to be listed; others are
                        // dropped, though their position still counts.
                        if (file_def.Title.Length > 0 && file_def.DownloadUrl.Length > 0)
                        {
                            Files.Add(file_def);
                        }
                        order_id++;
                    }
                }
                serverDataMap.Add(DOWNLOAD_FILES_KEY, Files);

            }



            XElement BreakingNewsNode = (from Descendant in doc.Descendants()
                                         where Descendant.Name == "BreakingNews"
                                         select Descendant).FirstOrDefault();
            {
                List<NewsItem> NewsItems = new List<NewsItem>();
                if (BreakingNewsNode != null)
                {
                    // Serves both as the fallback item id and as the display order, starting at 1
                    // for the first Item.
                    int newsitem_defaultId = 1;
                    foreach (XElement newsitem in BreakingNewsNode.Elements("Item"))
                    {
                        NewsItem AddItem = new NewsItem();
                        AddItem.m_bCategory = false;
                        AddItem.m_CategoryID = (long)(LongString)(string)newsitem.Attribute("categoryId");
                        // The id falls back to the item's 1-based position unless the id attribute
                        // holds something other than an empty string or "AUTO" in any letter case.
                        int ItemId = newsitem_defaultId;
                        string sVal = (string)newsitem.Attribute("id");
                        sVal = string.IsNullOrEmpty(sVal) ? null : sVal;
                        if (string.IsNullOrEmpty(sVal) == false && sVal.ToUpper() != "AUTO")
                        {
                            // Int32.TryParse sets ItemId to 0 when it fails. For example, id="12"
                            // gives 12, id="auto" on the third item gives 3, and id="x" gives 0.
                            Int32.TryParse(sVal, out ItemId);
                        }
                        AddItem.m_ItemId = ItemId;
                        AddItem.m_Timestamp = (long)(LongString)(string)newsitem.Attribute("timestamp");
                        // Image, Title, Subtitle and Text are searched among all descendants of
                        // the item, and each uses its first match; a missing element leaves that
                        // field unset.
                        XElement imageNode = (from Descendant in newsitem.Descendants()
                                              where Descendant.Name == "Image"
                                              select Descendant).FirstOrDefault();
                        if (imageNode != null)
                        {
                            AddItem.m_ImagePath = ServerUtils.StringAttributeOrDefault(imageNode, "downloadUrl", "");
                            AddItem.m_ImageExtension = ServerUtils.StringAttributeOrDefault(imageNode, "fileExtension", "");
                            AddItem.m_ImageFileSize = (long)(LongString)(string)imageNode.Attribute("fileLength");
                        }

                        XElement titleNode = (from Descendant in newsitem.Descendants()
                                              where Descendant.Name == "Title"
                                              select Descendant).FirstOrDefault();
                        if (titleNode != null)
                        {
                            AddItem.m_Title = WebUtility.HtmlDecode(titleNode.Value);
                        }

                        XElement subtitleNode = (from Descendant in newsitem.Descendants()
                                                 where Descendant.Name == "Subtitle"
                                                 select Descendant).FirstOrDefault();
                        if (subtitleNode != null)
                        {
                            AddItem.m_Subtitle = WebUtility.HtmlDecode(subtitleNode.Value);
                        }

                        XElement textNode = (from Descendant in newsitem.Descendants()
                                             where Descendant.Name == "Text"
                                             select Descendant).FirstOrDefault();
                        if (textNode != null)
                        {
                            AddItem.m_Text = WebUtility.HtmlDecode(textNode.Value);
                        }

                        // The order is always the 1-based position, even when an explicit id
                        // overrides m_ItemId.
                        AddItem.m_Order = newsitem_defaultId;
                        NewsItems.Add(AddItem);
                        newsitem_defaultId++;
                    }
                    // Added only when a BreakingNews element exists; otherwise the map has no news
                    // items key.
                    serverDataMap.Add(NEWS_ITEMS_KEY, NewsItems);
                }
            }
        }



        /// <summary>
        /// Fetches and parses the main server data. It returns the filled map on success. It
        /// returns null when offline or after an XML error. Network and other failures are thrown
        /// to the caller, and the handler may be null.
        /// </summary>
        public static Dictionary<string, object> retrieveServerData(BackgroundHandler handler)
        {
            // When offline, no status is posted and the last-error state is left unchanged.
            if (IsConnectedToNetwork() == false)
            {
                return null;
            }
            if (handler != null)
            {
                if (AppSettings.IsTestId() == true)
                {
                    handler.updateStatus("Connecting To The Test Server");
                }
                else
                {
                    handler.updateStatus("Connecting");
                }
            }

            Dictionary<string, object> ServerDataMap = new Dictionary<string, object>();
            // The request URL is the server URL, the configured command parameter, and any extra
            // parameters the application adds through the ref call below.
            URL url = new URL(AppSettings.GetServerUrl());
            url.AddParameter("command", AppSettings.GetValue(AppSettings.SERVER_COMMAND_KEY));
            // The URL is passed by ref, so this call may add parameters to it or replace it before
            // the request is built.
            App.application.GetURLSubmissionParameters(ref url);
            string RetData = "";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url.ToString(), UriKind.Absolute));
                request.Method = "POST";
                request.Accept = "text/xml";
                request.ContentType = "application/xml";

                // Unlike the other two requests in this class, the wait here is bounded by
                // request.Timeout.
                var RequestCompletedEvent = new System.Threading.ManualResetEvent(false);
                var result = request.BeginGetResponse(delegate(IAsyncResult result2)
                    {
                        RequestCompletedEvent.Set();
                    }, request);
                // A server that never answers has the request aborted after its timeout, and
                // EndGetResponse then throws a WebException.
                if (!RequestCompletedEvent.WaitOne(request.Timeout))
                {
                    request.Abort();
                }
                RequestCompletedEvent = null;

                // The "Retrieving Data" status is posted before EndGetResponse, so it appears even
                // when ending the request then throws.
                if (handler != null)
                {
                    handler.updateStatus("Retrieving Data");
                }

                // After an abort, or for a failed request, this throws a WebException. That
                // exception is rethrown without touching LastRetrieveError.
                WebResponse rep = request.EndGetResponse(result);

                using (Stream stream = rep.GetResponseStream())
                {
                    using (StreamReader rdr = new StreamReader(stream))
                    {
                        string sFullData = rdr.ReadToEnd();
                        // Only the first 4096 characters are kept, for the XML error log. For
                        // example, a 10000-character reply logs its first 4096 characters.
                        RetData = (sFullData.Length < 4096) ? sFullData : sFullData.Substring(0, 4096);
                        if (handler != null)
                        {
                            handler.updateStatus("Processing Data");
                        }
                        // An empty reply becomes a general exception, so it is logged as
                        // OtherError and thrown like other failures.
                        if (string.IsNullOrEmpty(sFullData) == true)
                        {
                            throw new Exception("Zero-length response from server");
                        }
                        // parseServerData throws for a server errorMessage element. That exception
                        // is a plain Exception, so it is caught below, logged as OtherError and
                        // passed on.
                        parseServerData(sFullData, ServerDataMap);
                    }
                }

            }
            catch (System.Net.WebException ex)
            {
                throw ex;
            }
            catch (System.Xml.XmlException ex)
            {
                // A parse error is logged only when the previous failure was of a different kind,
                // so repeated refreshes that fail the same way add one entry rather than one per
                // attempt. A successful fetch sets LastRetrieveError back to Success.
                if (ServerUtils.LastRetrieveError != ServerUtils.RetrieveError.XmlError)
                {
                    App.application.AppendDebugStatus("XML Parsing Error. " + ex.Message + "\n" + RetData);
                    App.application.AppendDebugStatus("The server delivered badly formatted XML data. A diagnostic report has been sent to the server.", true);
                    ServerUtils.LastRetrieveError = ServerUtils.RetrieveError.XmlError;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (ServerUtils.LastRetrieveError != ServerUtils.RetrieveError.OtherError)
                {
                    App.application.AppendDebugStatus(ex.ToString(), false);
                    ServerUtils.LastRetrieveError = ServerUtils.RetrieveError.OtherError;
                }
                // A general failure, a server errorMessage included, is passed on to the caller
                // like a WebException, rather than a partial map that reads as success. Callers
                // get null for an XML error or no network.
                throw;
            }
            // Reached only when parsing completes, which resets the state so the next XML or
            // general failure is logged again.
            ServerUtils.LastRetrieveError = ServerUtils.RetrieveError.Success;
            return ServerDataMap;
        }

        /// <summary>
        /// Records the kind of the last failure, so the catch blocks in retrieveServerData log a
        /// repeated failure of the same kind only once.
        /// </summary>
        enum RetrieveError { Success, XmlError, OtherError };
        /// <summary>
        /// Shared by all calls in the process and not synchronised, so concurrent fetches can
        /// overwrite each other's state.
        /// </summary>
        static RetrieveError LastRetrieveError = RetrieveError.Success;
        /// <summary>
        /// Written by OnNetworkStatusChanged and read by IsConnectedToNetwork; it starts true so
        /// the first fetch is attempted before any probe has run.
        /// </summary>
        private static bool bTestedServerConnectionAvailable = true;


        /**
         * This one is used in the QA Page for testing server data parsing. 
         * 
         * It reads a local copy of TestForms.xml instead of pulling it from the
         * server location.
         */
        public static Dictionary<string, object> retrieveTestData(BackgroundHandler handler)
        {
            // The status messages match the network path even though no server is contacted, and
            // no connectivity check is made.
            if (handler != null)
            {
                if (AppSettings.IsTestId() == true)
                {
                    handler.updateStatus("Connecting To The Test Server");
                }
                else
                {
                    handler.updateStatus("Connecting");
                }
            }

            Dictionary<string, object> ServerDataMap = new Dictionary<string, object>();

            try
            {
                // The file is read from the app package through an ms-appx URI, not from the
                // network.
                System.Uri uri = new Uri("ms-appx:///Assets/QA/TestForms.xml");
                var t = StorageFile.GetFileFromApplicationUriAsync(uri);
                // Each asynchronous storage call is blocked on with Wait before GetResults is
                // read, so this method runs synchronously on the calling thread.
                t.AsTask<StorageFile>().Wait();
                StorageFile source = t.GetResults();
                var t2 = source.OpenReadAsync();
                t2.AsTask().Wait();
                // Only the StreamReader is disposed; the stream from OpenReadAsync is adapted
                // through AsStreamForRead for it to read.
                Stream fileStream = t2.GetResults().AsStreamForRead();
                using (StreamReader rdr = new StreamReader(fileStream))
                {
                    string RetData = rdr.ReadToEnd();
                    if (string.IsNullOrEmpty(RetData) == true)
                    {
                        throw new Exception("Zero-length response from server");
                    }
                    parseServerData(RetData, ServerDataMap);
                }
            }
            catch (System.Xml.XmlException ex)
            {
                App.application.AppendDebugStatus(ex.ToString());
                // XML errors are logged in full and then thrown as a plain Exception carrying the
                // prefixed parser message, so callers do not see an XmlException.
                throw new System.Exception("XML Parsing Error. " + ex.Message);
            }
            catch (Exception ex)
            {
                App.application.AppendDebugStatus(ex.ToString());
                // Other failures, an empty file included, are rethrown as a new Exception holding
                // only the original message.
                throw new Exception(ex.Message);
            }

            // Returned only when parsing succeeded, with the same keys parseServerData would add
            // for a server reply.
            return ServerDataMap;
        }
    }
}
