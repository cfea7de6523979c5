/*
 * Sends requests to a set of .ashx handlers on the web service and turns their replies into typed
 * objects, strings or flags. Most calls build their parameters with GenerateKey. GenerateKey joins
 * name=value pairs and encrypts them into a single "key" field. The call then posts that field
 * through ObbetixWebClient and unzips and deserialises the XML reply. That last step usually goes
 * through GetResponseForUrl or UploadWithResponse, which put network and parse failures into the
 * returned ThunderCloudResponse instead of throwing. Methods that take a callback mostly run on
 * PlatformDispatch at a chosen priority and pass their result to the callback; many of them only
 * log an exception and then never call it. All state is static: the base URL lives in
 * s_serviceUrl, set when the static Instance field is initialised, while credentials and the
 * installation identifier are read from SettingsManager at call time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using Garvelin.Common;
using ICSharpCode.SharpZipLib.Zip;
using Garvelin.IO.Serialisation;
using Garvelin.SettingsManager;
using Garvelin.Threading;
using Garvelin.ThunderCloud.WebService.Classes;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;

namespace Garvelin.ThunderCloud.Client
{
    using SettingsManager = Garvelin.SettingsManager.SettingsManager;

    /// <summary>
    /// Every field, property and method besides the private constructor is static, so the only
    /// instance matters just for running that constructor during static field initialisation.
    /// </summary>
    public class ThunderCloudClient
    {
        /// <summary>
        /// Indicates the reason the operation failed
        /// </summary>
        public enum LogfileUploadStatus
        {
            OK,         // Uploaded without error
            TooLarge,   // File has grown too big
            NotFound,   // Logfile could not be located
            ReadError,  // Logfile could not be read
            /// <summary>
            /// Starting value in UploadLogFile. It is what the callback receives when the upload
            /// fails with a WebException or with any exception other than an IOException.
            /// </summary>
            Unknown
        }

        /// <summary>
        /// The single instance of the client
        /// </summary>
        public static ThunderCloudClient Instance = new ThunderCloudClient();

        /// <summary>
        /// Has no initialiser of its own, so the value the constructor writes while Instance is
        /// being initialised is kept. Static initialisers run in textual order, so giving this
        /// field an initialiser would reset it after the constructor ran. The ServiceUrl setter can
        /// replace it later, and every URL built after that uses the new value.
        /// </summary>
        private static string s_serviceUrl;
        /// <summary>
        /// The base URL of the web service
        /// </summary>
        public static string ServiceUrl { get { return s_serviceUrl; } set { s_serviceUrl = value; } }


        /// <summary>
        /// Base for the pages built by GetResetPasswordUrl and GetForgottenPasswordUrl. Unlike
        /// s_serviceUrl, it is fixed at compile time and cannot be changed through ServiceUrl.
        /// </summary>
        internal const string USER_SITE_URL = @"http://users.skyportal.example/";
        
        /// <summary>
        /// Array of file names awaiting upload when the bandwidth allows it.
        /// </summary>
        private static List<string> _filesQueuedForUpload = new List<string>();

        /// <summary>
        /// Private, so Instance is the only object ever created; its sole job is to copy
        /// SettingsManager.LiveServicesServerUrl into s_serviceUrl. Every handler URL is formed by
        /// appending a page name straight onto that value, so it must end with a '/' for the
        /// results to be well formed.
        /// </summary>
        private ThunderCloudClient()
        {
            // Determine Service URL
            s_serviceUrl = SettingsManager.LiveServicesServerUrl;
        }

        /// <summary>
        /// Appends the handler name and a single key query parameter. The key is URL-encoded here
        /// because it sits in the query string rather than in a posted form.
        /// </summary>
        private static string GetUserValidationHandlerUrl(string key)
        {
            return s_serviceUrl + string.Format(@"UserValidationHandler.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        /// <summary>
        /// userId and feedId are ints and go in unencoded; only the installation identifier string
        /// is URL-encoded. For userId 12 and feedId 5 the query reads
        /// userid=12&amp;feedid=5&amp;instid= followed by the encoded identifier. No encrypted key
        /// is involved, unlike most requests in this class.
        /// </summary>
        public static String GetFeedDownloadUrl(int userId, int feedId)
        {
            return s_serviceUrl + string.Format(@"FeedHandler.ashx?userid={0}&feedid={1}&instid={2}", userId, feedId, WebUtility.UrlEncode(SettingsManager.Identifier.ToString()));
        }

        /// <summary>
        /// Get the Url to download an anonymous feed.
        /// </summary>
        /// <param name="feedName"></param>
        public static string GetAnonymousFeedDownloadUrl(string feedName)
        {
            // feedName is URL-encoded so names containing spaces or '&' do not break the query; a
            // space becomes '+'.
            return s_serviceUrl + String.Format(@"AnonymousFeedHandler.ashx?feedname={0}&instid={1}", WebUtility.UrlEncode(feedName), WebUtility.UrlEncode(SettingsManager.Identifier.ToString()));
        }

        /// <summary>
        /// Check with the server for the available anonymous feeds for this client.
        /// </summary>
        private static IList<SubscriptionInfo.Feed> GetAnonymousFeeds(NameValueCollection postParams)
        {
            // A network failure, an empty reply or bad XML is logged together with the readable
            // parameter text and turned into an empty list, so a failure here never throws to the
            // caller.
            try
            {
                // Download Feed Data as XML.
                var data = ObbetixWebClient.ObbetixDownloadData(s_serviceUrl + "GetAnonymousFeedsHandler.ashx", postParams);
                // The reply is plain UTF-8 XML rather than a zip archive, which is why it is
                // decoded directly instead of going through UnzipContent.
                var feeds = XmlSerialisationSupport.DeserialiseFromString<SubscriptionInfo.AnonymousFeeds>(Encoding.UTF8.GetString(data), compress: false);
                return feeds.Feeds;
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("Failed to GetAnonymousFeeds: " + ObbetixWebClient.GetParamsStr(postParams), e.Message);
                return new List<SubscriptionInfo.Feed>();
            }
        }

        /// <summary>
        /// Check with the server for the available anonymous feeds for this client.
        /// </summary>
        public static IList<SubscriptionInfo.Feed> GetAnonymousFeeds()
        {
            // Passes null as the post parameters, so no encrypted key is sent with this request.
            return ThunderCloudClient.GetAnonymousFeeds(null);
        }

        /// <summary>
        ///  Get the list of anonymous feeds for this client.
        /// </summary>
        public static IList<SubscriptionInfo.Feed> GetAnonymousFeeds(string appname, string version)
        {
            // Packs the application name, version and installation identifier into one encrypted
            // key before calling the private overload. Each value is URL-encoded inside the plain
            // text before encryption.
            return ThunderCloudClient.GetAnonymousFeeds(GenerateKey(
                    new KeyValuePair<string, string>("appname", appname),
                    new KeyValuePair<string, string>("appversion", version),
                    new KeyValuePair<string, string>("instid", SettingsManager.Identifier.ToString())));
        }

        /// <summary>
        /// Unzip the supplied bytes.
        /// </summary>
        internal static string UnzipContent(byte[] bytes)
        {
            // A null buffer gives an empty string rather than an exception. Callers such as
            // GetResponseForUrl then treat that as "no XML returned".
            if (bytes != null)
            {
                using (var ms = new MemoryStream(bytes))
                using (var zipStream = new ZipInputStream(ms))
                {
                    // Only the first entry of the archive is read, and any further entries are
                    // ignored. The buffer is sized from the entry header's Size, and a single Read
                    // must fill it exactly or an exception carrying the byte count is thrown. For
                    // example, a 1000-byte entry that yields 600 bytes throws "Invalid read: 600".
                    var entry = zipStream.GetNextEntry();
                    var uncompressedData = new byte[entry.Size];
                    var size = zipStream.Read(uncompressedData, 0, uncompressedData.Length);
                    if (size != entry.Size)
                    {
                        throw new Exception("Invalid read: " + size);
                    }
                    // Decoded as UTF-8, so the archived text must be UTF-8 for characters outside
                    // ASCII to come through unchanged.
                    return Encoding.UTF8.GetString(uncompressedData);
                }
            }
            return "";
        }

        /// <summary>
        /// Get the anonymous feed info with a given filename.
        /// </summary>
        public static SubscriptionInfo.Feed GetAnonymousFeed(string filename, string appname, string version)
        {
            // Goes through the keyed overload, so this lookup sends the application name, the
            // version and the installation identifier.
            var anonymousFeeds = ThunderCloudClient.GetAnonymousFeeds(appname, version);
            // A null or empty list returns null without searching. A failed request gives an empty
            // list, so it also ends here.
            if (anonymousFeeds == null || anonymousFeeds.Count == 0)
            {
                return null;
            }
            // Compares File to filename with ==, which is an ordinal, case-sensitive comparison.
            return anonymousFeeds.Find(f => f.File == filename);
        }

        private static string GetUserDataXml(string username, string password)
        {
            // Posts to the same handler that GetUserValidationHandlerUrl points at, but sends the
            // key as a form field instead of in the query string. compress=true asks for a zipped
            // reply, which is why the result goes through UnzipContent.
            string url = s_serviceUrl + @"UserValidationHandler.ashx";
            var data = GenerateKey(new KeyValuePair<string, string>("username", username), new KeyValuePair<string, string>("password", password), new KeyValuePair<string, string>("compress", "true"), new KeyValuePair<string, string>("instid", SettingsManager.Identifier.ToString()));

            // A network error, a missing archive or a malformed archive is logged and becomes an
            // empty string. GetUserSubscriptions treats that as "could not obtain data".
            try
            {
                var fileData = ObbetixWebClient.ObbetixDownloadData(url, data);
                return UnzipContent(fileData);
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("GetUserDataXml Error: " + e.Message);
            }
            return "";
        }

        /// <summary>
        /// Reports failure through the Error field rather than by throwing. Empty XML and
        /// unparsable XML each give a fixed message, and an Error sent by the server is kept and
        /// logged.
        /// </summary>
        private static SubscriptionInfo.UserSubscriptions GetUserSubscriptions(string username, string password)
        {
            var xmldoc = GetUserDataXml(username, password);
            if (!string.IsNullOrEmpty(xmldoc))
            {
                SubscriptionInfo.UserSubscriptions subscriptions;
                try
                {
                    subscriptions = XmlSerialisationSupport.DeserialiseFromString<SubscriptionInfo.UserSubscriptions>(xmldoc, compress: false);
                    if (subscriptions != null)
                    {
                        // Expired subscriptions are removed before the caller sees the list. This
                        // runs before the server's Error is checked, so it also applies to replies
                        // that carry an error.
                        subscriptions.RemoveExpiredSubscriptions();
                        if (!string.IsNullOrEmpty(subscriptions.Error))
                        {
                            Logging.Instance.LogError("GetUserSubscriptions:", subscriptions.Error);
                        }
                    }
                }
                catch (Exception)
                {
                    Logging.Instance.LogError("GetUserSubscriptions: Failed to deserialise XML");
                    // Only the text up to the first newline is logged, which identifies what came
                    // back without writing the whole payload. If there is no newline, the whole
                    // string is logged.
                    var index = xmldoc.IndexOf('\n');
                    Logging.Instance.LogError("XML starts", index < 0 ? xmldoc : xmldoc.Substring(0, index));

                    // A parse failure becomes an object carrying an Error, so the public overload
                    // still has something to hand to its callback.
                    subscriptions = new SubscriptionInfo.UserSubscriptions { Error = "Failed to deserialise subscription data" };
                }
                return subscriptions;
            }
            Logging.Instance.LogError("GetUserSubscriptions: Failed to get subscriptions");
            return new SubscriptionInfo.UserSubscriptions { Error = "Failed to obtain subscription data" };
        }

        /// <summary>
        /// Runs the fetch on PlatformDispatch at low priority and calls resultCallback with either
        /// the subscriptions or an object carrying the exception message. The try block also
        /// encloses the callback itself. If the callback throws, the catch calls it a second time
        /// with that error's message.
        /// </summary>
        public static void GetUserSubscriptions(string username, string password, bool visibleOnAwareOnly, Action<SubscriptionInfo.UserSubscriptions> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var subscriptions = GetUserSubscriptions(username, password);
                    // The group settings are written only when the fetch worked, so a failure
                    // keeps the ones already stored.
                    if (string.IsNullOrEmpty(subscriptions.Error))
                    {
                        SettingsManager.ThunderCloudSupergroupId = subscriptions.SupergroupId;
                        SettingsManager.ThunderCloudSuperuser = subscriptions.Superuser;
                        SettingsManager.ThunderCloudGroupName = subscriptions.GroupName;
                    }

                    // Remove filesets not visible on Aware.
                    if (visibleOnAwareOnly && string.IsNullOrEmpty(subscriptions.Error))
                    {
                        // RemoveAt(i--) steps the index back, so the item that slides into
                        // position i is examined next. For items [A visible, B hidden, C hidden]:
                        // at i=1 B is removed and i drops to 0. The loop raises it back to 1,
                        // where C now sits, and C is removed too, leaving [A].
                        for (var i = 0; i < subscriptions.Subscriptions.Items.Count; i++)
                        {
                            if (!subscriptions.Subscriptions.Items[i].VisibleOnAware)
                            {
                                subscriptions.Subscriptions.Items.RemoveAt(i--);
                            }
                        }
                    }

                    // The same object is passed whether or not it carries an Error, so callers
                    // have to check Error themselves.
                    resultCallback(subscriptions);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.GetUserSubscriptions()", e.Message);
                    resultCallback(new SubscriptionInfo.UserSubscriptions { Error = e.Message });
                }
            });
        }

        /// <summary>
        /// Joins the pairs as name=value separated by '&amp;', URL-encoding only the values; names
        /// are used as given. It then encrypts the whole string with Crypto.Encrypt and returns it
        /// as the only entry, named "key". For ("username","a b") and ("compress","true") the plain
        /// text is username=a+b&amp;compress=true. Pair order is kept, repeated names are all
        /// written, and a null value produces an empty one (name=).
        /// </summary>
        public static NameValueCollection GenerateKey(params KeyValuePair<String, String>[] items)
        {
            NameValueCollection nv = new NameValueCollection();
            var sb = new StringBuilder();
            for (var i = 0; i < items.Length; i++)
            {
                if (i > 0)
                {
                    sb.Append('&');
                }
                var kv = items[i];
                sb.Append(kv.Key);
                sb.Append('=');
                sb.Append(WebUtility.UrlEncode(kv.Value));
            }
            string key = Crypto.Encrypt(sb.ToString());
            nv.Add("key", key);

            return nv;
        }

        /// <summary>
        /// Plain concatenation with no separator added, so subUrl must start exactly where baseUrl
        /// ends. GetForgottenPasswordUrl uses this form, which carries no key.
        /// </summary>
        internal static string GetUrl(string baseUrl, string subUrl)
        {
            return baseUrl + subUrl;
        }

        /// <summary>
        /// Overload resolution matters here. A call with one string followed by pairs, such as
        /// GetUrl("UserDetails.ashx", pair, ...), binds to this overload and uses s_serviceUrl. Two
        /// strings followed by pairs bind to the three-parameter form, which takes an explicit
        /// base.
        /// </summary>
        internal static string GetUrl(string subUrl, params KeyValuePair<string, string>[] items)
        {
            return GetUrl(s_serviceUrl, subUrl, items);
        }

        /// <summary>
        /// The encrypted key goes into the query string rather than a form post, so it is
        /// URL-encoded a second time here; the values inside it were already encoded before
        /// encryption. The result is base + page + "?key=" + the encoded key.
        /// </summary>
        internal static string GetUrl(string baseUrl, string subUrl, params KeyValuePair<string, string>[] items)
        {
            return String.Format("{0}?key={1}", GetUrl(baseUrl, subUrl), WebUtility.UrlEncode(GenerateKey(items)["key"]));
        }
        
        #region Client logging

        /// <summary>
        /// The caption is logged on the caller's thread before the upload is queued, so the log
        /// entry is made before the log file is read. The upload itself runs at low priority.
        /// </summary>
        public static void UploadLogFile(String caption, Action<LogfileUploadStatus> logfileUploadedAction)
        {
            Logging.Instance.LogInformation("User caption: " + caption);

            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, async () =>
            {
                var status = LogfileUploadStatus.Unknown;

                try
                {
                    Console.WriteLine("UploadLogFile");
                    // Credentials and the user id are read inside the dispatched work. They
                    // therefore reflect the settings when the upload runs, not when it was
                    // requested.
                    var username = SettingsManager.ThunderCloudUsername;
                    var password = SettingsManager.ThunderCloudPassword;
                    var fn = Logging.Instance.LogFilePath;
                    // The upload name is "<user id> <local time as yyyy-MM-dd HH.mm.ss>
                    // <application name> Log.txt". The time uses dots rather than colons, which
                    // are not allowed in Windows file names.
                    var upfn = $"{SettingsManager.ThunderCloudUserId} {DateTime.Now.ToString("yyyy-MM-dd HH.mm.ss")} {ApplicationName.Value} Log.txt";
                    if (File.Exists(fn))
                    {
                        var fileinfo = new FileInfo(fn);
                        byte[] logData;
                        // Need to get no more than 20MB but we can't load the whole thing, 
                        // so we'll take the last 20 MB.
                        if (fileinfo.Length > 20 * 1024 * 1024)
                        {
                            logData = new byte[20 * 1024 * 1024];
                            using (var stream = File.OpenRead(fn))
                            {
                                // 20 * 1024 * 1024 is 20,971,520 bytes. For a 25 MB log of
                                // 26,214,400 bytes the seek lands at offset 5,242,880 and the
                                // final 20 MB are read, so the newest entries are kept and the
                                // oldest dropped.
                                stream.Seek((int)stream.Length - 20 * 1024 * 1024, SeekOrigin.Begin);
                                stream.Read(logData, 0, 20 * 1024 * 1024);
                            }
                        }
                        else
                        {
                            // At or below the limit the whole file is read; a file of exactly
                            // 20,971,520 bytes also takes this path.
                            logData = File.ReadAllBytes(fn);
                        }
                        using (Stream ms = new MemoryStream())
                        using (var compressor = new ZipOutputStream(ms))
                        {
                            // Level 9 is SharpZipLib's strongest deflate setting. The single entry
                            // takes the upload name and the log's last-write time in UTC.
                            compressor.SetLevel(9);
                            var entry = new ZipEntry(upfn);
                            entry.DateTime = new FileInfo(fn).LastWriteTimeUtc;
                            compressor.PutNextEntry(entry);
                            compressor.Write(logData, 0, logData.Length);
                            // Finish writes the archive's closing records without closing the
                            // memory stream. It must run before ms.Length is read, or the copied
                            // bytes would not be a complete archive. The copy is taken inside the
                            // using block because disposing a ZipOutputStream closes its
                            // underlying stream by default.
                            compressor.Finish();

                            var data = new byte[ms.Length];
                            ms.Seek(0, SeekOrigin.Begin);
                            ms.Read(data, 0, data.Length);

                            var url = s_serviceUrl + "UploadLog.ashx";
                            // Username and password travel in the encrypted key form field while
                            // the zipped log is the request body. The status becomes OK only if
                            // ObbetixUploadData returns without throwing.
                            var postParams = ThunderCloudClient.GenerateKey(new KeyValuePair<string, string>("username", username), new KeyValuePair<string, string>("password", password));
                            ObbetixWebClient.ObbetixUploadData(url, postParams, data);
                            status = LogfileUploadStatus.OK;
                        }

                    }
                    else
                    {
                        Logging.Instance.LogInformation("UploadLogFile: Logfile not found");
                        status = LogfileUploadStatus.NotFound;
                    }
                }
                catch (WebException e)
                {
                    // On a WebException only the server's reply body, if any, is logged, and the
                    // status stays Unknown.
                    Logging.Instance.LogInformation(GetWebResponse(e.Response));
                }
                catch (IOException e)
                {
                    // This covers failures opening, seeking or reading the log. The catch must
                    // stay ahead of the general catch, or ReadError would never be reported.
                    Logging.Instance.LogError("UploadLogFile: Error reading log.txt", e);
                    status = LogfileUploadStatus.ReadError;
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("UploadLogFile", e);
                }

                // Reached after each catch, so the callback runs once whatever the outcome, unless
                // a catch block or the callback itself throws.
                logfileUploadedAction(status);
            });
        }

        /// <summary>
        /// Reads the whole body of an error response as UTF-8. A null response, as with a
        /// WebException raised before any reply arrived, gives an empty string.
        /// </summary>
        private static string GetWebResponse(WebResponse response)
        {
            if (response != null)
            {
                var stream = response.GetResponseStream();
                // Copied out whole: on .NET the response stream does not report its length.
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                return Encoding.UTF8.GetString(buffer.ToArray());
            }
            return "";
        }

        /// <summary>
        /// Reads the body the same way as GetWebResponse. The other error paths use it to fill
        /// Status or to write the log.
        /// </summary>
        private static string GetResponse(WebResponse response)
        {
            if (response != null)
            {
                var stream = response.GetResponseStream();
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);

                return Encoding.UTF8.GetString(buffer.ToArray());
            }
            return "";
        }

        /// <summary>
        /// Builds the query-string form of the log upload address. UploadLogFile itself posts to
        /// the bare handler URL and sends the key as a form field instead.
        /// </summary>
        public static string GetUploadLogUrl(string key)
        {
            return s_serviceUrl + String.Format(@"UploadLog.ashx?key={0}", WebUtility.UrlEncode(key));
        }
        #endregion //Logging

        #region Set user alias

        private static string GetAliasUrl(string key)
        {
            return s_serviceUrl + String.Format(@"SetAlias.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        /// <summary>
        /// The alias request uses credentials from SettingsManager as they stand when the
        /// dispatched work runs, not values passed by the caller. The reply is expected zipped. If
        /// anything throws, including the callback, the error is logged and the callback gets no
        /// further call.
        /// </summary>
        public static void SetAlias(string alias, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "SetAlias.ashx";
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("alias", alias));

                    // Get the response from the server
                    var response = GetResponseForUrl(url, data, true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.SetAlias()", e);
                }
            });
        }
        #endregion //Set user alias

        #region Get User Credentials
        /// <summary>
        /// Shared request path for most calls here. It checks connectivity, posts postParams,
        /// optionally unzips, optionally dumps the raw text to the log, and deserialises a
        /// ThunderCloudResponse. Failures are reported inside the returned object. No connectivity
        /// or an empty reply gives ErrorCode 1. A WebException with a reply gives the HTTP status
        /// (404 gives 404) and puts the reply body in Status.
        /// </summary>
        private static ThunderCloudResponse GetResponseForUrl(string url, NameValueCollection postParams, bool compressed, bool dumpResponse = false)
        {
            ThunderCloudResponse response;
            try
            {
                // No request is attempted when InternetConnectionStatus reports no connection.
                if (InternetConnectionStatus.HasInternetConnection)
                {
                    string data;
                    // compressed must match how the handler replies. A zipped reply decoded as
                    // plain text, or plain text fed to UnzipContent, ends up as an exception in
                    // the general catch below.
                    if (compressed)
                    {
                        data = UnzipContent(ObbetixWebClient.ObbetixDownloadData(url, postParams));
                    }
                    else
                    {
                        data = Encoding.UTF8.GetString(ObbetixWebClient.ObbetixDownloadData(url, postParams));
                    }
                    if (dumpResponse)
                    {
                        Logging.Instance.LogInformation("GetResponseForUrl: Response follows...");
                        Logging.Instance.LogInformation(data);
                    }

                    if (!string.IsNullOrEmpty(data))
                    {
                        response = XmlSerialisationSupport.DeserialiseFromString<ThunderCloudResponse>(data, compress: false);
                    }
                    else
                    {
                        Logging.Instance.LogError("ThunderCloudClient.GetResponseForUrl() - returned no XML");
                        response = new ThunderCloudResponse { Error = "No results returned", ErrorCode = 1 };
                    }
                }
                else
                {
                    response = new ThunderCloudResponse { Error = "No Internet connectivity", ErrorCode = 1 };
                }
            }
            catch (WebException e)
            {
                response = new ThunderCloudResponse
                {
                    Error = e.Message,
                    ErrorCode = e.Response != null ? (int)((HttpWebResponse)e.Response).StatusCode : 1,
                    Status = e.Response != null ? GetResponse(e.Response) : "No Response returned"
                };
            }
            catch (Exception e)
            {
                // This also catches deserialisation failures, such as a reply that is not
                // ThunderCloudResponse XML. The message goes to Error, any inner message to
                // Status, and ErrorCode is not set here.
                response = new ThunderCloudResponse { Error = e.Message };
                if (e.InnerException != null)
                {
                    response.Status = e.InnerException.Message;
                }
            }
            return response;
        }

        #endregion //Get User Credentials

        #region User Management
        /// <summary>
        /// CreateUserAccount sends Male as "M" and any other value as "F".
        /// </summary>
        public enum Sex
        {
            Male,
            Female
        }

        /// <summary>
        /// Attempts to Create a User Account with the given account details.
        /// </summary>
        public static CreateUserResponse CreateUserAccount(string username, string password, string email, string title, string firstName, string familyName, Sex sex, string phone, string licence, string countryCode, bool emailOptOut = true)
        {
            // Runs synchronously on the caller's thread. emailOptOut is sent as "True" or "False"
            // through bool.ToString. The reply is read as plain UTF-8 text, not a zip archive, and
            // is parsed by CreateUserResponse.FromXml.
            var url = s_serviceUrl + @"CreateAccount.ashx";
            var postParams = GenerateKey(
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("email", email),
                new KeyValuePair<string, string>("title", title),
                new KeyValuePair<string, string>("firstNames", firstName),
                new KeyValuePair<string, string>("familyName", familyName),
                new KeyValuePair<string, string>("sex", sex == Sex.Male ? "M" : "F"),
                new KeyValuePair<string, string>("licence", licence),
                new KeyValuePair<string, string>("phone", phone),
                new KeyValuePair<string, string>("emailOptOut", emailOptOut.ToString()),
                new KeyValuePair<string, string>("country", countryCode),
                new KeyValuePair<string, string>("instid", SettingsManager.Identifier.ToString()));

            // Only a WebException is caught and turned into an Error. An exception from FromXml or
            // elsewhere reaches the caller, and under CreateUserAccountAsync it ends the
            // dispatched work without calling completedAction.
            try
            {
                var fileData = ObbetixWebClient.ObbetixDownloadData(url, postParams);
                return CreateUserResponse.FromXml(Encoding.UTF8.GetString(fileData));
            }
            catch (WebException e)
            {
                Logging.Instance.LogError("ThunderCloudClient.CreateUserAccount() - network error", e);
                return new CreateUserResponse { Error = "Network error: " + e.Message };
            }
        }

        /// <summary>
        /// Create user account asynchronously with a callback on return.
        /// </summary>
        public static void CreateUserAccountAsync(Action<CreateUserResponse> completedAction, string username, string password, string email, string title, string firstName, string familyName, Sex sex, string phone, string licence, string countryCode)
        {
            // Runs at normal priority and does not pass emailOptOut, so this path always sends the
            // default of true.
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Normal, () =>
            {
                completedAction(CreateUserAccount(username, password, email, title, firstName, familyName, sex, phone, licence, countryCode));
            });
        }
        
        /// <summary>
        /// Targets USER_SITE_URL rather than the service. The email and installation identifier are
        /// sealed in an encrypted key in the query string, giving base + "PasswordReset.aspx?key="
        /// + the encoded key.
        /// </summary>
        public static string GetResetPasswordUrl(string email)
        {
            return GetUrl(USER_SITE_URL, @"PasswordReset.aspx", new KeyValuePair<string, string>("email", email), new KeyValuePair<string, string>("instid", SettingsManager.Identifier.ToString()));
        }

        /// <summary>
        /// Two string arguments bind to the plain concatenation overload, so this address carries
        /// no key at all.
        /// </summary>
        public static string GetForgottenPasswordUrl()
        {
            return GetUrl(USER_SITE_URL, @"ForgottenPassword.aspx");
        }

        #endregion //User Management

        #region Device log on

        /// <summary>
        /// Dispatched at high priority, unlike most calls here. The reply is read as uncompressed
        /// XML. Because GetResponseForUrl reports failures in its return value, the callback is
        /// still called when the request fails.
        /// </summary>
        public static void LogStartup(string username, string password, string appName, string version, Action<ThunderCloudResponse> responseCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.High, () =>
            {
                var url = s_serviceUrl + "logon.ashx";
                var data = GenerateKey(new KeyValuePair<string, string>("username", username),
                    new KeyValuePair<string, string>("password", password),
                    new KeyValuePair<string, string>("appname", appName),
                    new KeyValuePair<string, string>("appversion", version),
                        new KeyValuePair<string, string>("instid", SettingsManager.Identifier.ToString())
                    );
                var response = GetResponseForUrl(url, data, compressed: false);

                responseCallback(response);
            });
        }

        #endregion //Device log on

        #region User points of interest

        /// <summary>
        /// uploads the data as zip format
        /// </summary>
        private static ThunderCloudResponse UploadWithResponse(string url, NameValueCollection postParams, byte[] data)
        {
            // Upload counterpart of GetResponseForUrl, with the same connectivity check and the
            // same mapping of failures into the returned object. The difference is that data goes
            // as the request body and the reply is always unzipped. Handlers used with this method
            // must therefore answer with a zip archive.
            ThunderCloudResponse response;
            try
            {
                if (InternetConnectionStatus.HasInternetConnection)
                {
                    // The key travels with the zipped body. A failed upload throws a WebException.
                    var content = UnzipContent(ObbetixWebClient.ObbetixUploadData(url, postParams, data));

                    if (!string.IsNullOrEmpty(content))
                    {
                        response = XmlSerialisationSupport.DeserialiseFromString<ThunderCloudResponse>(content, compress: false);
                    }
                    else
                    {
                        Logging.Instance.LogError("ThunderCloudClient.GetResponseForUrl() - returned no XML");
                        response = new ThunderCloudResponse { Error = "No results returned", ErrorCode = 1 };
                    }
                }
                else
                {
                    response = new ThunderCloudResponse { Error = "No Internet connectivity", ErrorCode = 1 };
                }
            }
            catch (WebException e)
            {
                response = new ThunderCloudResponse
                {
                    Error = e.Message,
                    ErrorCode = e.Response != null ? (int)((HttpWebResponse)e.Response).StatusCode : 1,
                    Status = e.Response != null ? GetResponse(e.Response) : "No Response returned"
                };
            }
            catch (Exception e)
            {
                response = new ThunderCloudResponse { Error = e.Message };
                if (e.InnerException != null)
                {
                    response.Status = e.InnerException.Message;
                }
            }
            return response;
        }

        
        public static void GetUserDetailsAsync(string username, string password, IEnumerable<int> userIds, Action<PeerUserInfoList> completedAction)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.High, () =>
            {
                // Ids are joined with commas and no spaces, so [3, 7, 9] becomes "3,7,9" and an
                // empty sequence gives an empty userlist. userIds is enumerated on the dispatch
                // thread, so a lazily built sequence is evaluated there rather than at the call.
                var idList = new System.Text.StringBuilder();
                bool first = true;
                foreach (var id in userIds)
                {
                    if (first) { first = false; }
                    else { idList.Append(',');}
                    idList.Append(id);
                }
                // This request uses GetUrl, which puts the encrypted key in the query string. It
                // is then fetched with DownloadString as an HTTP GET, not the form post used by
                // most calls.
                var url = GetUrl("UserDetails.ashx", 
                    new KeyValuePair<string, string>("username", username), 
                    new KeyValuePair<string, string>("password", password), 
                    new KeyValuePair<string, string>("userlist", idList.ToString()),
                        new KeyValuePair<string, string>("instid", SettingsManager.Identifier.ToString())
                    );
                Console.WriteLine("GetUserDetailsAync for {0}", idList);

                PeerUserInfoList infoList = null;
                // When DisableNetworkTraffic is set, nothing is requested and completedAction
                // receives null. Otherwise an empty string from a failed DownloadString is still
                // handed to the deserialiser. If that or anything else throws, the catch supplies
                // a list with no users.
                if (!SettingsManager.DisableNetworkTraffic)
                {
                    try
                    {
                        infoList = XmlSerialisationSupport.DeserialiseFromString<PeerUserInfoList>(DownloadString(url), compress: false);
                    }
                    catch (Exception e)
                    {
                        Logging.Instance.LogError("ThunderCloudClient.GetUserDetailsAync()", e.Message);
                        infoList = new PeerUserInfoList
                        {
                            Users = new List<PeerUserInfo>()
                        };
                    }
                }
                completedAction(infoList);
            });
        }

        public static void GetTrackerDetailsAsync(string username, string password, IEnumerable<string> trackerIds, Action<TrackerInfoList> completedAction)
        {
            // Uses the same id joining and keyed GET as GetUserDetailsAsync, but has no
            // DisableNetworkTraffic check and no catch. If deserialisation throws, the exception
            // leaves the dispatched work and completedAction is not called. The raw reply is also
            // written to the console.
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.High, () =>
            {
                var idList = new System.Text.StringBuilder();
                bool first = true;
                foreach (var id in trackerIds)
                {
                    if (first) { first = false; }
                    else { idList.Append(','); }
                    idList.Append(id);
                }
                var url = GetUrl("TrackerDetails.ashx",
                    new KeyValuePair<string, string>("username", username),
                    new KeyValuePair<string, string>("password", password),
                    new KeyValuePair<string, string>("trackerlist", idList.ToString()),
                        new KeyValuePair<string, string>("instid", SettingsManager.Identifier.ToString())
                    );
                Console.WriteLine("GetTrackerDetailsAync for {0}", idList);

                var response = DownloadString(url);
                Console.WriteLine(response);
                var infoList = XmlSerialisationSupport.DeserialiseFromString<TrackerInfoList>(response, compress: false);
                completedAction(infoList);
            });
        }
        #endregion //User points of interest

        #region User results

        public static void GetUserFilesets(string username, string password, Action<UserFilesets> resultCallback, string category = "")
        {
            // Despite the callback, this runs synchronously on the caller's thread. The catch logs
            // anything thrown, including exceptions from resultCallback.
            try
            {
                var filesets = GetUserFilesets(username, password, category);
                resultCallback(filesets);
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("ThunderCloudClient.GetUserFilesets()", e);
            }
        }

        private static string GetUserFilesHandlerUrl(string key)
        {
            return s_serviceUrl + String.Format(@"UserFilesHandler.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        public static UserFilesets GetUserFilesets(string username, string password, string category)
        {
            // isrhd is "True" or "False" depending on whether the product setting is RHD. A failed
            // download is only logged and leaves response empty. That empty string still goes to
            // the deserialiser, and if it throws, an empty UserFilesets is returned. Callers
            // therefore cannot tell a network failure from an empty result.
            var url = s_serviceUrl + "UserFilesHandler.ashx";
            var data = GenerateKey(
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("category", category),
                new KeyValuePair<string, string>("instid", SettingsManager.Identifier.ToString()),
                new KeyValuePair<string, string>("isrhd", (SettingsManager.Product == Product.RHD).ToString())
                    );
            var response = "";
            try
            {
                var buffer = ObbetixWebClient.ObbetixDownloadData(url, data);
                response = Encoding.UTF8.GetString(buffer);
            }
            catch (WebException e)
            {
                // An HTTP error is logged with its status description. Any other WebException logs
                // whatever body text came back, which is an empty string when there was no
                // response.
                if (e.Response is HttpWebResponse)
                {
                    Logging.Instance.LogError("GetUserFilesets()", ((HttpWebResponse)e.Response).StatusDescription);
                }
                else
                {
                    Logging.Instance.LogInformation("GetUserFilesets(): " + GetResponse(e.Response));
                }
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("GetUserFilesets()", e.Message);
            }

            try
            {
                return XmlSerialisationSupport.DeserialiseFromString<UserFilesets>(response, compress: false);
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("GetUserFilesets() - error deserialising", e.Message);
                return new UserFilesets();
            }
        }

        /// <summary>
        /// Returns the URL to the webservice that returns the file.
        /// </summary>
        public static string GetUserFileHandlerUrl(string key)
        {
            return s_serviceUrl + @"GetUserFile.ashx";
        }

        /// <summary>
        /// Returns the URL to the webservice that accepts a file upload request.
        /// </summary>
        public static string GetUploadFileHandlerUrl(string key)
        {
            return s_serviceUrl + @"Upload.ashx";
        }

        public static string GetUploadRouteHandlerUrl(string key)
        {
            return s_serviceUrl + @"UploadRoute.ashx";
        }
        /// <summary>
        /// Uploads (copies) the file to the user's set.
        /// </summary>
        /// <param name="permanentFail">If there's a failure to upload, it returns whether it's a permanent failure.</param>
        public static bool ShareUserFile(string username, string password, string category, string categoryLocation, string filename, out bool permanentFail)
        {
            // permanentFail is set only when the reply contains "File already shared". Every other
            // failure, network errors included, leaves it false, so the caller may try again
            // later. Any other reply that arrives without an exception counts as success, whatever
            // its content.
            permanentFail = false;
            var success = false;
            try
            {
                var url = s_serviceUrl + "ShareFile.ashx";
                var data = GenerateKey(
                    new KeyValuePair<string, string>("username", username),
                    new KeyValuePair<string, string>("password", password),
                    new KeyValuePair<string, string>("category", category),
                    new KeyValuePair<string, string>("path", categoryLocation),
                    new KeyValuePair<string, string>("filename", filename),
                    new KeyValuePair<string, string>("instid", SettingsManager.Identifier.ToString())
                        );
                var buffer = ObbetixWebClient.ObbetixDownloadData(url, data);
                var str = Encoding.Default.GetString(buffer); //if already shared - it returns "File already shared by someone else" - don't queue for upload
                Console.WriteLine("Response from web call: {0}", str);

                // A case-sensitive substring test: "File already shared by someone else" matches,
                // "file already shared" does not.
                if (str.Contains("File already shared"))
                {
                    permanentFail = true;
                    success = false;
                }
                else
                {
                    success = true;
                }

            }
            catch (WebException e)
            {
                Logging.Instance.LogInformation(GetResponse(e.Response));
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("ThunderCloudClient.ShareUserFile()", e);
            }
            return success;
        }

        public static string GetDeleteFileHandlerUrl(string key)
        {
            return s_serviceUrl + String.Format(@"DeleteFile.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        private static string GetDelete2Url(string key)
        {
            return s_serviceUrl + String.Format(@"DeleteFile2.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        //Delete file asynchronously
        public static void DeleteFileAsync(string username, string password, string category, string path, string filename, Action<ThunderCloudResponse> completeCallback)
        {
            // completeCallback may be null; the delete still runs and its result is discarded.
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Normal, () =>
            {
                var resp = DeleteFile(username, password, category, path, filename);
                if (completeCallback != null)
                {
                    completeCallback(resp);
                }
            });
        }

        //Delete file.
        public static ThunderCloudResponse DeleteFile(string username, string password, string category, string path, string filename)
        {
            // Posts to DeleteFile2.ashx and expects a zipped reply; this is not the
            // DeleteFile.ashx handler that GetDeleteFileHandlerUrl builds. The key holds username,
            // password, path, category and filename, in that order.
            var url = s_serviceUrl + "DeleteFile2.ashx";
            
            var data = GenerateKey(new KeyValuePair<string, string>("username", username), new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("path", path), new KeyValuePair<string, string>("category", category), new KeyValuePair<string, string>("filename", filename)
                    );
            Console.WriteLine("DeleteFile: - category: {0}, path: {1}, file: {2}", category, path, filename);
            var response = GetResponseForUrl(url, data, true);
            return response;
        }

        #endregion //User results

        #region Shared points of interest

        public static void GetSharedPointsOfInterestXmlAsync(string username, string password, Action<string> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Normal, () =>
            {
                // Runs at normal priority. GetSharedPointsOfInterestXml signals failure as an
                // empty string, so the callback sees "" rather than an exception.
                resultCallback(GetSharedPointsOfInterestXml(username, password));
            });
        }

        /// <summary>
        /// Any failure gives an empty string.
        /// </summary>
        public static string GetSharedPointsOfInterestXml(string username, string password)
        {
            var url = s_serviceUrl + "GetSharedPois2.ashx";
            var data = GenerateKey(new KeyValuePair<string, string>("username", username), new KeyValuePair<string, string>("password", password));
            // The download and the unzip are guarded separately. A failed download leaves buffer
            // null, so unzipping is skipped. A bad archive is logged as an unzip failure and
            // leaves result empty.
            byte[] buffer = null;
            try
            {
                buffer = ObbetixWebClient.ObbetixDownloadData(url, data);
            }
            catch (WebException e)
            {
                // The body text is read first. For an HTTP error it is then replaced by the status
                // description, so only non-HTTP replies log their body.
                var response = e.Response as HttpWebResponse;
                var status = GetResponse(e.Response);
                if (response != null)
                {
                    status = $"HttpWebResponse: {response.StatusDescription}";
                }
                Logging.Instance.LogError("GetSharedPointsOfInterestXml Failed:", status);

            }
            catch (Exception e)
            {
                Logging.Instance.LogError("GetSharedPointsOfInterestXml Failed", e);

            }

            var result = "";
            if (buffer != null)
            {
                try
                {
                    result = UnzipContent(buffer);

                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("GetSharedPointsOfInterestXml Failed to unzip data", e.Message);
                }
            }

            return result;
        }

        public static void GetSharedPointsOfInterestXmlAsync3(string username, string password, Action<string> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Normal, () =>
            {
                resultCallback(GetSharedPointsOfInterestXml3(username, password));
            });
        }

        public static string GetSharedPointsOfInterestXml3(string username, string password)
        {
            var url = s_serviceUrl + "GetSharedPois3.ashx";
            var data = GenerateKey(new KeyValuePair<string, string>("username", username), new KeyValuePair<string, string>("password", password));
            byte[] buffer = null;
            try
            {
                buffer = ObbetixWebClient.ObbetixDownloadData(url, data);
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                var status = GetResponse(e.Response);
                if (response != null)
                {
                    status = $"HttpWebResponse: {response.StatusDescription}";
                }
                // Same flow as GetSharedPointsOfInterestXml against GetSharedPois3.ashx, with one
                // difference here. When neither a status description nor body text is available,
                // the exception message is logged instead of an empty string.
                if (string.IsNullOrEmpty(status))
                {
                    status = e.Message;
                }
                Logging.Instance.LogError("GetSharedPointsOfInterestXml3 Failed:", status);

            }
            catch (Exception e)
            {
                Logging.Instance.LogError("GetSharedPointsOfInterestXml3 Failed", e);

            }

            var result = "";
            if (buffer != null)
            {
                try
                {
                    result = UnzipContent(buffer);

                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("GetSharedPointsOfInterestXml3 Failed to unzip data", e.Message);
                }
            }

            return result;
        }

        public static void GetSharedMovingPointsOfInterestXmlAsync3(string username, string password, Action<string> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Normal, () =>
            {
                resultCallback(GetSharedMovingPointsOfInterestXml3(username, password));
            });
        }

        public static string GetSharedMovingPointsOfInterestXml3(string username, string password)
        {
            var url = s_serviceUrl + "GetSharedMovingPois3.ashx";
            var data = GenerateKey(new KeyValuePair<string, string>("username", username), new KeyValuePair<string, string>("password", password));
            byte[] buffer = null;
            try
            {
                buffer = ObbetixWebClient.ObbetixDownloadData(url, data);
                // Writes the compressed byte count to the console before unzipping. Apart from
                // that, the flow is the same as GetSharedPointsOfInterestXml.
                Console.WriteLine("Download Compressed moving poi data = {0}", buffer.Length);
            }
            catch (WebException e)
            {
                var response = e.Response as HttpWebResponse;
                var status = GetResponse(e.Response);
                if (response != null)
                {
                    status = $"HttpWebResponse: {response.StatusDescription}";
                }
                Logging.Instance.LogError("GetSharedMovingPointsOfInterestXml3 Failed:", status);

            }
            catch (Exception e)
            {
                Logging.Instance.LogError("GetSharedMovingPointsOfInterestXml3 Failed", e);

            }

            var result = "";
            if (buffer != null)
            {
                try
                {
                    result = UnzipContent(buffer);

                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("GetSharedMovingPointsOfInterestXml3 Failed to unzip data", e.Message);
                }
            }

            return result;
        }


        #endregion //Shared points of interest

        #region User points of interest
        public static void GetUserPointsOfInterestXmlAsync2(string username, string password, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Normal, () =>
            {
                resultCallback(GetUserPointsOfInterestXml2(username, password));
            });
        }

        public static ThunderCloudResponse GetUserPointsOfInterestXml2(string username, string password)
        {
            var url = s_serviceUrl + "GetPois2.ashx";
            var data = GenerateKey(new KeyValuePair<string, string>("username", username), new KeyValuePair<string, string>("password", password));
            // Returns the zipped-reply ThunderCloudResponse directly. Unlike the shared variants,
            // failures are reported in that object rather than as an empty string.
            var response = GetResponseForUrl(url, data, true);
            return response;
        }

        public static void SharePointsOfInterestXmlAsync2(string username, string password, string poiXml, Action<ThunderCloudResponse> completeCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Normal, () =>
            {
                var resp = SharePointsOfInterestXml2(username, password, poiXml);
                // A null completeCallback is allowed; the share still happens.
                if (completeCallback != null)
                {
                    completeCallback(resp);
                }
            });
        }

        public static ThunderCloudResponse SharePointsOfInterestXml2(string username, string password, string poiXml)
        {
            // Missing credentials are rejected before any request. The message names the stored
            // user id, not the username argument.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return new ThunderCloudResponse { Error = "Username or password not specified for user " + SettingsManager.ThunderCloudUserId };

            }
            var url = s_serviceUrl + "SharePois2.ashx";
            var data = GenerateKey(new KeyValuePair<string, string>("username", username), new KeyValuePair<string, string>("password", password));

            // This check runs after the key is built, so an empty document never reaches the
            // network but is still rejected only at this point.
            if (string.IsNullOrEmpty(poiXml))
            {
                return new ThunderCloudResponse { Error = "POI XML is empty" };

            }

            // Post the poi data.
            var buffer = TextZipper.ZipContent(poiXml, "xml");
            // The zipped document goes as the body through UploadWithResponse, which expects the
            // reply to be zipped as well.
            return UploadWithResponse(url, data, buffer);
        }



        public static void SharePointsOfInterestXmlAsync3(string username, string password, string poiXml, Action<ThunderCloudResponse> completeCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Normal, () =>
            {
                var resp = SharePointsOfInterestXml3(username, password, poiXml);
                if (completeCallback != null)
                {
                    completeCallback(resp);
                }
            });
        }

        public static ThunderCloudResponse SharePointsOfInterestXml3(string username, string password, string poiXml)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return new ThunderCloudResponse { Error = "Username or password not specified for user " + SettingsManager.ThunderCloudUserId };

            }
            // Same checks and upload as SharePointsOfInterestXml2, posted to the SharePois3.ashx
            // handler instead.
            var url = s_serviceUrl + "SharePois3.ashx";
            var data = GenerateKey(new KeyValuePair<string, string>("username", username), new KeyValuePair<string, string>("password", password));

            if (string.IsNullOrEmpty(poiXml))
            {
                return new ThunderCloudResponse { Error = "POI XML is empty" };

            }

            // Post the poi data.
            var buffer = TextZipper.ZipContent(poiXml, "xml");
            return UploadWithResponse(url, data, buffer);
        }

        public static void UploadUserPointsOfInterestXmlAsync2(string username, string password, string poiXml, Action<ThunderCloudResponse> completeCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Normal, () =>
            {
                var resp = UploadUserPointsOfInterestXmlAsync2(username, password, poiXml);
                if (completeCallback != null)
                {
                    completeCallback(resp);
                }
            });
        }

        /// <summary>
        /// Synchronous despite its name; the callback overload above runs it on the dispatcher.
        /// Unlike the share methods it checks neither credentials nor an empty document, so both go
        /// to the server as given.
        /// </summary>
        public static ThunderCloudResponse UploadUserPointsOfInterestXmlAsync2(string username, string password, string poiXml)
        {
            var url = s_serviceUrl + "UploadPois2.ashx";
            var data = GenerateKey(new KeyValuePair<string, string>("username", username), new KeyValuePair<string, string>("password", password));

            // Post the poi data.
            var buffer = TextZipper.ZipContent(poiXml, "xml");
            return UploadWithResponse(url, data, buffer);

        }
        #endregion //User points of interest

        #region Group info

        private static string GetGroupsUrl(string key)
        {
            return s_serviceUrl + String.Format(@"GetGroup.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        public static void GetGroupInfo(string username, string password, Action<ThunderCloudResponse> resultCallback, int groupTypeId = -1)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Normal, () =>
            {
                string groupType = "";
                // The default of -1, like any negative id, sends an empty grouptype. Zero and
                // above are sent as the number, so 3 becomes "3".
                if (groupTypeId >= 0)
                {
                    groupType = groupTypeId.ToString();
                }
                var url = s_serviceUrl + "GetGroup.ashx";

                // compress=true in the key pairs with compressed: true below, so the two must be
                // changed together.
                var data = GenerateKey(
                    new KeyValuePair<string, string>("username", username),
                    new KeyValuePair<string, string>("password", password),
                    new KeyValuePair<string, string>("grouptype", groupType), 
                    new KeyValuePair<string, string>("compress", "true"));

                var response = GetResponseForUrl(url, data, compressed: true);

                resultCallback(response);

            });
        }

        #endregion // Group info

        #region Group membership
        private static string GetGroupMembershipUrl(string key)
        {
            return s_serviceUrl + String.Format(@"GetGroupUsers.ashx?key={0}", WebUtility.UrlEncode(key));
        }
        
        public static void GetGroupMembership(string username, string password, string groupList, Action<GroupMembership> resultCallback)
        {
            // Unzips and deserialises directly rather than through GetResponseForUrl, and does no
            // connectivity check. Any failure throws into the catch, is logged, and resultCallback
            // is never called.
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "GetGroupUsers.ashx";
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("username", username),
                        new KeyValuePair<string, string>("password", password),
                        new KeyValuePair<string, string>("grouplist", groupList),
                        new KeyValuePair<string, string>("compress", "true"));

                    var buffer = ObbetixWebClient.ObbetixDownloadData(url, data);
                    var response = XmlSerialisationSupport.DeserialiseFromString<GroupMembership>(UnzipContent(buffer), compress: false);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.GetGroupMembership()", e);
                }
            });
        }

        #endregion // Group membership

        #region Group containers

        private static string GetUserGroupsUrl(string key)
        {
            return s_serviceUrl + String.Format(@"GetContainers.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        public static void GetUserGroupCollection(string username, string password, int? parentId, Action<UserGroupCollection> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    string parent = "";
                    // A null parentId sends an empty parent value; otherwise the id is sent as a
                    // decimal string.
                    if (parentId.HasValue) { parent = parentId.Value.ToString(); }

                    var url = s_serviceUrl + "GetContainers.ashx";
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("username", username),
                        new KeyValuePair<string, string>("password", password),
                        new KeyValuePair<string, string>("parent", parent),
                        new KeyValuePair<string, string>("compress", "true"));

                    var buffer = ObbetixWebClient.ObbetixDownloadData(url, data);
                    var groupCollection = XmlSerialisationSupport.DeserialiseFromString<UserGroupCollection>(UnzipContent(buffer), compress: false);
                    resultCallback(groupCollection);
                }
                catch (Exception e)
                {
                    // The error is logged and swallowed, and resultCallback does not run, so a
                    // caller waiting on it gets nothing.
                    Logging.Instance.LogError("ThunderCloudClient.GetUserGroupInfo()", e);
                }
            });
        }

        #endregion

        #region Rename file

        private static string GetRenameFileHandlerUrl(string key)
        {
            return s_serviceUrl + String.Format(@"RenameFile2.ashx?key={0}", WebUtility.UrlEncode(key));
        }
        /// <summary>
        /// Renames a file that the user uploaded and passes the server response to the callback.
        /// </summary>
        public static void RenameUserFile(string username, string password, string category, string categoryLocation, string filename, string newFilename, Action<ThunderCloudResponse> resultCallback)
        {
            // Runs on the caller's thread with no dispatch, so it blocks until the server replies;
            // the reply is expected zipped. The catch also logs exceptions thrown by
            // resultCallback.
            try
            {
                var url = s_serviceUrl + "RenameFile2.ashx";
                var data = GenerateKey(
                    new KeyValuePair<string, string>("username", username),
                    new KeyValuePair<string, string>("password", password),
                    new KeyValuePair<string, string>("category", category),
                    new KeyValuePair<string, string>("path", categoryLocation),
                    new KeyValuePair<string, string>("filename", filename),
                    new KeyValuePair<string, string>("newfilename", newFilename)
                        );

                var response = GetResponseForUrl(url, data, true);

                resultCallback(response);
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("ThunderCloudClient.RenameUserFile()", e);
            }
        }

        #endregion //Rename file

        #region Move file

        private static string GetMoveFileHandlerUrl(string key)
        {
            return s_serviceUrl + String.Format(@"MoveFile.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        public static bool MoveUserFile(string username, string password, string category, string categoryLocation, string filename, string newPath)
        {
            // A true result means only that the request completed without an exception. The reply
            // body is never read.
            var success = false;
            try
            {
                var url = s_serviceUrl + "MoveFile.ashx";
                var data = GenerateKey(
                    new KeyValuePair<string, string>("username", username),
                    new KeyValuePair<string, string>("password", password),
                    new KeyValuePair<string, string>("category", category),
                    new KeyValuePair<string, string>("path", categoryLocation),
                    new KeyValuePair<string, string>("filename", filename),
                    new KeyValuePair<string, string>("destinationpath", newPath)
                        );
                ObbetixWebClient.ObbetixDownloadData(url, data);
                success = true;
            }
            catch (WebException e)
            {
                Logging.Instance.LogInformation(GetResponse(e.Response));
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("ThunderCloudClient.MoveUserFile()", e);
            }
            return success;
        }

        #endregion //Move file

        #region Get Breadcrumbs
        private static string GetBreadcrumbsUrl(string key)
        {
            return s_serviceUrl + String.Format(@"GetBreadcrumbs.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        /// <summary>
        /// Retrieve the lastest breadcrumbs from ThunderCloud.
        /// </summary>
        public static void GetBreadcrumbs(string username, string password, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "GetBreadcrumbs.ashx";
                    // syncdate is 24 hours before now in UTC, written in the round-trip "o"
                    // format, which ends in 'Z' for a UTC time.
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("username", username),
                        new KeyValuePair<string, string>("password", password),
                        new KeyValuePair<string, string>("syncdate", (DateTime.UtcNow - new TimeSpan(24, 0, 0)).ToString("o")));
                        
                    var response = GetResponseForUrl(url, data, compressed: true, dumpResponse: false);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.GetBreadcrumbs()", e);
                }
            });
        }
        #endregion //Get Breadcrumbs


        #region Get Orbat
        private static string GetOrbatUrl(string key)
        {
            return s_serviceUrl + string.Format(@"GetOrbat.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        /// <summary>
        /// Retrieve the ORBAT from ThunderCloud.
        /// </summary>
        public static void GetOrbat(string username, string password, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "GetOrbat.ashx";
                    // Same request shape as GetGroupInfo without a group type: credentials plus
                    // compress=true, with a zipped reply. The callback is skipped only if
                    // something throws.
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("username", username),
                        new KeyValuePair<string, string>("password", password), 
                        new KeyValuePair<string, string>("compress", "true"));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.GetOrbat()", e);
                }
            });
        }
        #endregion //Get Orbat

        #region Situational data

        private static string GetSituationUrl(string key)
        {
            return s_serviceUrl + String.Format(@"SituationalDataHandler.ashx?key={0}", WebUtility.UrlEncode(key));
        }
        /// <summary>
        /// Get the The ControlMeasures and EW data from ThunderCloud.
        /// </summary>
        public static void GetSituationalData(string username, string password, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "SituationalDataHandler.ashx";
                    // GetSituationalData and DeleteControlMeasures share this handler. They differ
                    // only in command ("0" here, "1" there) and in where credentials come from:
                    // the parameters here, SettingsManager there.
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("username", username),
                        new KeyValuePair<string, string>("password", password),
                        new KeyValuePair<string, string>("command", "0"),
                        new KeyValuePair<string, string>("compress", "true"));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.GetSituationalData()", e);
                }
            });
        }

        /// <summary>
        /// Delete of the The ControlMeasures from ThunderCloud.
        /// </summary>
        public static void DeleteControlMeasures(Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "SituationalDataHandler.ashx";
                    // Uses the credentials stored in SettingsManager when the work runs, not
                    // values passed by the caller.
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("command", "1"),
                        new KeyValuePair<string, string>("compress", "true"));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.GetSituationalData()", e);
                }
            });
        }
        #endregion //Situational data

        #region Mission management

        private static string GetMissionUrl(string key)
        {
            return s_serviceUrl + String.Format(@"MissionHandler.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        public static void GetSupergroup(int supergroupId, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () => 
            {
                try
                {
                    // Each mission call posts to MissionHandler.ashx with stored credentials and a
                    // command number. The numbers are 1 for GetSuperuser, 2 here, 3 CreateMission,
                    // 4 AddUserToMission, 5 AddAllUsersToMission, 6 RemoveUserFromMission, 7
                    // RemoveAllUsersFromMission, 9 SetMemberProperties and 10 CreateClass. Each
                    // runs at low priority and calls resultCallback only when nothing throws.
                    var url = s_serviceUrl + "MissionHandler.ashx";
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("command", "2"),
                        new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("supergroupid", supergroupId.ToString()));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.GetSupergroup.()", e);
                }
            });
        }

        public static void CreateMission(int supergroupId, string missionName, string className, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "MissionHandler.ashx";
                    // Pairs are encrypted in the order given, so this plain text begins
                    // command=3&username= before the other fields.
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("command", "3"),
                        new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("supergroupid", supergroupId.ToString()),
                        new KeyValuePair<string, string>("classname", className),
                        new KeyValuePair<string, string>("missionname", missionName));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.CreateMission()", e);
                }
            });
        }

        public static void AddUserToMission(int missionId, int userId, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "MissionHandler.ashx";
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("command", "4"),
                        new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("userid", userId.ToString()),
                        new KeyValuePair<string, string>("missionid", missionId.ToString()));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.AddUserToMission()", e);
                }
            });
        }

        public static void AddAllUsersToMission(int missionId, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "MissionHandler.ashx";
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("command", "5"),
                        new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("missionid", missionId.ToString()));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.AddAllUsersToMission()", e);
                }
            });
        }

        public static void RemoveUserFromMission(int missionId, int userId, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "MissionHandler.ashx";
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("command", "6"),
                        new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("userid", userId.ToString()),
                        new KeyValuePair<string, string>("missionid", missionId.ToString()));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.RemoveUserFromMission()", e);
                }
            });
        }

        public static void RemoveAllUsersFromMission(int missionId, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "MissionHandler.ashx";
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("command", "7"),
                        new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("missionid", missionId.ToString()));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.RemoveAllUsersFromMission()", e);
                }
            });
        }

        public static void GetSuperuser(int userId, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "MissionHandler.ashx";
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("command", "1"),
                        new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("userid", userId.ToString()));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.GetSuperuser()", e);
                }
            });
        }

        public static void CreateClass(int supergroupId, string className, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "MissionHandler.ashx";
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("command", "10"),
                        new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("supergroupid", supergroupId.ToString()),
                        new KeyValuePair<string, string>("classname", className));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.CreateClass()", e);
                }
            });
        }

        public static void SetMemberProperties(int userId, bool superuser, int classId, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "MissionHandler.ashx";
                    // issuperuser is sent as "True" or "False"; classid is always included,
                    // whatever its value.
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("command", "9"),
                        new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("userid", userId.ToString()),
                        new KeyValuePair<string, string>("classid", classId.ToString()),
                        new KeyValuePair<string, string>("issuperuser", superuser.ToString()));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.DispatchAsync()", e);
                }
            });
        }
        #endregion //Mission management

        #region Invite management

        private static string GetGroupInviteUrl(string key)
        {
            return s_serviceUrl + String.Format(@"GroupInviteHandler.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        public static void GetGroupInvites(Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "GroupInviteHandler.ashx";
                    // GroupInviteHandler.ashx takes command 0 from GetGroupInvites, 1 from
                    // ProcessGroupInvite, 2 from SendGroupInvite and 3 from GetInviteInfo. Each
                    // reads credentials from SettingsManager and expects a zipped reply.
                    var data = GenerateKey(   new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("command", "0"));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.GetGroupInvites()", e);
                }
            });
        }

        public static void ProcessGroupInvite(int inviteId, bool accept, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "GroupInviteHandler.ashx";
                    // accept is sent as "True" or "False" through bool.ToString.
                    var data = GenerateKey(
                     new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("inviteid", inviteId.ToString()),
                        new KeyValuePair<string, string>("accept", accept.ToString()), 
                        new KeyValuePair<string, string>("command", "1"));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.ProcessGroupInvite()", e);
                }
            });
        }


        public static void SendGroupInvite(int recipientId, int setId, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "GroupInviteHandler.ashx";
                    var data = GenerateKey(
                     new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("recipientid", recipientId.ToString()),
                        new KeyValuePair<string, string>("setid", setId.ToString()),
                        new KeyValuePair<string, string>("command", "2"));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.SendGroupInvite()", e);
                }
            });
        }

        public static void GetInviteInfo(int recipientId, int senderId, int setId, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "GroupInviteHandler.ashx";
                    var data = GenerateKey(
                        new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("recipientid", recipientId.ToString()),
                        new KeyValuePair<string, string>("senderid", senderId.ToString()),
                        new KeyValuePair<string, string>("setid", setId.ToString()),
                        new KeyValuePair<string, string>("command", "3"));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.GetInviteInfo()", e);
                }
            });
        }
        #endregion // Invite management

        #region User Icon

        private static string GetUserIconUrl(string key)
        {
            return s_serviceUrl + String.Format(@"SetIcon.ashx?key={0}", WebUtility.UrlEncode(key));
        }

        public static void SetUserIcon(string imageName, Action<ThunderCloudResponse> resultCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Low, () =>
            {
                try
                {
                    var url = s_serviceUrl + "SetIcon.ashx";
                    // imageName goes inside the key as given, URL-encoded only as part of building
                    // the plain text. The reply is expected zipped.
                    var data = GenerateKey(
                     new KeyValuePair<string, string>("username", SettingsManager.ThunderCloudUsername),
                        new KeyValuePair<string, string>("password", SettingsManager.ThunderCloudPassword),
                        new KeyValuePair<string, string>("imagename", imageName));

                    var response = GetResponseForUrl(url, data, compressed: true);
                    resultCallback(response);
                }
                catch (Exception e)
                {
                    Logging.Instance.LogError("ThunderCloudClient.SetUserIcon()", e);
                }
            });
        }

        #endregion //User Icon

        #region GAR API
        /// <summary>
        /// Uploads the GAR as an xml string asynchronously to the service. The completeCallback is optional, it notifies the caller that upload has finished. 
        /// </summary>
        public static void UploadGAR(string username, string password, string xml, Action<ThunderCloudResponse> completeCallback)
        {
            // Runs the upload at normal priority. completeCallback may be null, in which case the
            // response is dropped.
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Normal, () =>
            {
                var resp = UploadGARAsync(username, password, xml);
                if (completeCallback != null)
                {
                    completeCallback(resp);
                }
            });
        }

        /// <summary>
        /// Uploads the given xmls bytes as a ZIP file to the service.
        /// </summary>
        public static ThunderCloudResponse UploadGARAsync(string username, string password, string xml)
        {
            // Runs synchronously on the calling thread, despite its name. The zipped document is
            // named "GAR-<user id> <UTC time as yyyyMMdd-HHmmss>.xml" using the stored user id,
            // not the username argument. The reply must come back zipped because
            // UploadWithResponse unzips it.
            var url = s_serviceUrl + "UploadGar.ashx";
            var data = GenerateKey(new KeyValuePair<string, string>("username", username), new KeyValuePair<string, string>("password", password));

            var fileName = $"GAR-{SettingsManager.ThunderCloudUserId} {DateTime.UtcNow.ToString("yyyyMMdd-HHmmss")}.xml";
            var buffer = TextZipper.ZipContent(xml, fileName);
            return UploadWithResponse(url, data, buffer);
        }
        /// <summary>
        /// Cancel the Gar with the specified id (xml cancel request will be uploaded to ThunderCloud)
        /// </summary>
        public static void CancelGAR(string username, string password, string id, string reason, Action<ThunderCloudResponse> completeCallback)
        {
            PlatformDispatch.DispatchAsync(PlatformDispatchPriority.Normal, () =>
            {
                var resp = CancelGARAsync(username, password, id, reason);
                if (completeCallback != null)
                {
                    completeCallback(resp);
                }
            });
        }

        public static ThunderCloudResponse CancelGARAsync(string username, string password, string id, string reason)
        {
            // garid and reason go inside the encrypted key and the reply is expected zipped. Like
            // UploadGARAsync, this runs synchronously on the calling thread.
            var url = s_serviceUrl + "CancelGar.ashx";
            var data = GenerateKey(
                new KeyValuePair<string, string>("username", username),
                new KeyValuePair<string, string>("password", password),
                new KeyValuePair<string, string>("garid", id),
                new KeyValuePair<string, string>("reason", reason));

            var response = GetResponseForUrl(url, data, true);

            return response;
        }
        #endregion //GAR API.

        #region Ping

        public static bool Ping()
        {
            bool success = false;
            try
            {
                // Uses the overload with no post parameters, so nothing is encrypted. The reply
                // must be exactly "ping" ignoring case: "PING" passes, while "pong" or "ping"
                // followed by a newline do not. Any exception is logged and gives false.
                var buffer = ObbetixWebClient.ObbetixDownloadData(s_serviceUrl + "Ping.ashx");
                if (string.Compare(Encoding.UTF8.GetString(buffer), "ping", true) == 0)
                {
                    success = true;
                }
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("Ping failed: ", e.Message);
            }

            return success;
        }
        #endregion Ping

        #region HTTP support
        /// <summary>
        /// Blocks the calling thread through .Result until the GET completes. A non-success status
        /// also throws inside GetStringAsync, and errors surface wrapped in an AggregateException.
        /// Each is logged and gives an empty string, the same value an empty body produces.
        /// </summary>
        public static string DownloadString(string url)
        {
            string result = string.Empty;
            try
            {
                using (HttpClient client = ObbetixHttpClient.Create())
                {
                    result = client.GetStringAsync(url).Result;
                }
                return result;
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("Failed to download string " + e.Message, e);
                return result;
            }
        }

        /// <summary>
        /// Returns null on any failure. The caller receives the response stream and is responsible
        /// for disposing it.
        /// </summary>
        public static Stream DownloadStream(string url)
        {
            Stream result = null;
            try
            {
                using (HttpClient client = ObbetixHttpClient.Create())
                {
                    result = client.GetStreamAsync(url).Result;
                }
                return result;
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("Failed to DownloadStream " + e.Message, e);
                return result;
            }
        }

        /// <summary>
        /// Returns null rather than an empty array on any failure, including a non-success status
        /// code, so callers have to check for null.
        /// </summary>
        public static byte[] DownloadByteArray(string url)
        {
            byte[] result = null;
            try
            {
                using (HttpClient client = ObbetixHttpClient.Create())
                {
                    result =  client.GetByteArrayAsync(url).Result;
                }
                return result;
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("Failed to DownloadByteArray " + e.Message, e);
                return result;
            }
        }

        /// <summary>
        /// Posts bytes as a raw body with no content type set. The reply body is returned whatever
        /// the status code, because the response is only printed to the console; only an exception
        /// gives null.
        /// </summary>
        public static async Task<byte[]> UploadByteArray(string url, byte[] bytes)
        {
            byte[] result = null;
            try
            {
                using (HttpClient httpClient = ObbetixHttpClient.Create())
                {
                    ByteArrayContent content = new ByteArrayContent(bytes);
                    var response = await httpClient.PostAsync(url, content);
                    result = await response.Content.ReadAsByteArrayAsync();
                    Console.WriteLine(response);
                }
                return result;
            }
            catch (Exception e)
            {
                Logging.Instance.LogError("Failed to UploadByteArray " + e.Message, e);
                return result;
            }
        }
        #endregion //HTTP support

    }
}
