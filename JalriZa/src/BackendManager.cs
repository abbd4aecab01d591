/*
 * Wraps the app's HTTP calls to its backend and the numbered RVE web services. The generic helpers
 * build a new HttpClient per call and add an Authorization header: Basic from a username and
 * password, or IHE-SAML from a token. They then turn the response into a JObject, XmlDocument,
 * string, byte array or bool, and most of them fold failures into null or false instead of
 * throwing. The RVE methods build query URLs and pass them to ConvertJsonToJObject. RVE1 must run
 * first: it stores the session token in AppState.Token, which later calls read. RVE15 by CRM and
 * RVE18 cache their results in Store unless force is true.
 */
using Xamarin.Forms;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Xml;
using Plugin.Messaging;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using XLabs.Platform.Services;
using System.Globalization;
using JalriZa.State;
using JalriZa.Backend.AppVersion;
using JalriZa.Backend.AppVersion.Model;
using JalriZa.Backend.AppVersion.AppVersionExceptions;
using System.Security.Policy;
using System.Linq;

namespace JalriZa
{
    partial class BackendManager
    {
        /// <summary>
        /// How the CUP should get back to the patient; Phone and email are the names some callers use.
        /// </summary>
        public enum ContactType
        {
            Telefono,
            Email,
            /// <summary>
            /// These aliases share the underlying values of Telefono and Email, so Phone ==
            /// Telefono and email == Email; Enum.ToString on such a value may return either name,
            /// so compare values rather than names.
            /// </summary>
            Phone = Telefono,
            email = Email
        }

        /// <summary>
        /// Sends the patient's email and phone as query parameters of a GET to the consents
        /// endpoint, using the current session token. Returns true only when that call succeeds and
        /// SetConsensi then also returns true.
        /// </summary>
        public static async Task<bool> SetConsents(string email = "", string tel = "")
        {
            try
            {
                string uri = StaticVariables.BASE_URL + StaticVariables.CUD_URL + StaticVariables.SET_CONSENTS_URL;

                // ServicePointManager is process-wide, so this setting applies to every later
                // connection in the app, not only to this client.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("Authorization", "IHE-SAML " + AppState.Token);
                uri += "?email=" + Uri.EscapeDataString(email ?? "");
                uri += "&tel=" + Uri.EscapeDataString(tel ?? "");
                HttpResponseMessage response = await client.GetAsync(uri);

                // Because && short-circuits, SetConsensi is not called at all when the HTTP call
                // returns a non-success status.
                return response.IsSuccessStatusCode && await SetConsensi(email, tel);
            }
            catch (Exception e)
            {
                // Timeouts, network errors and errors from SetConsensi all end up here, so a false
                // result does not tell the caller which step failed.
                return false;
            }
        }


        /// <summary>
        /// The answer of ConvertJsonToJObject as a T; a list is read from the array it wraps in
        /// "content". Null when the call gives nothing.
        /// </summary>
        public static async Task<T> ConvertJsonToObject<T>(string redirUrl, string username = "", string password = "", string token = "")
        {
            JObject jObj = await ConvertJsonToJObject(redirUrl, username, password, token);
            if (jObj == null)
            {
                return default(T);
            }
            // ConvertJsonToJObject wraps a top-level JSON array as {"content":[...]} because
            // JObject.Parse needs an object, so for a list type the array is taken back out of
            // "content". An empty array response gives null, not an empty list.
            JToken json = typeof(System.Collections.IList).IsAssignableFrom(typeof(T)) ? jObj["content"] : jObj;
            return json.ToObject<T>();
        }

        /// <summary>
        /// Sends a GET with optional credentials and a timeout, and parses the body into a JObject.
        /// Returns null on a non-success status, on the body "[]", on timeout, and on any send or
        /// parse exception.
        /// </summary>
        public static async Task<JObject> ConvertJsonToJObject(string redirUrl, string username = "", string password = "", string token = "")
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            HttpClient client = new HttpClient();

            // Basic auth is used when either value is non-empty; for example "u" and "p" become
            // "u:p", which is base64 "dTpw". The text is encoded as ISO-8859-1, so characters
            // outside that set cannot be sent faithfully.
            if (username != "" || password != "")
            {
                var header = username + ":" + password;
                var encodeha = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(header));
                client.DefaultRequestHeaders.Add("Authorization", "Basic" + " " + encodeha);
            }

            // The token is compared only with the empty string. It is sent with the IHE-SAML
            // scheme rather than Bearer.
            if (token != "")
            {
                client.DefaultRequestHeaders.Add("Authorization", "IHE-SAML" + " " + token);
            }

            string result = "";
            string log = "URL: ";
            string statusCode = "";
            if (redirUrl.IndexOf("?") > 0)
                log += redirUrl.Substring(0, redirUrl.IndexOf("?"));
            else
                log += redirUrl;

            try
            {
                // The send runs on a thread-pool thread that blocks for up to SOCKET_TIMEOUT
                // milliseconds. This gives each request its own deadline, independent of
                // HttpClient.Timeout. ConfigureAwait(false) means the code after the await may run
                // off the UI thread.
                var response = await Task.Run(() =>
                {
                    var cancellationToken = new CancellationTokenSource();

                    var task = client.SendAsync(new HttpRequestMessage(HttpMethod.Get, redirUrl), cancellationToken.Token);

                    // wait for the task to finish, or for the timeout to pass
                    if (Task.WaitAny(new[] { task }, SOCKET_TIMEOUT) == -1)
                    {
                        // The request is cancelled on timeout. The exception thrown next is caught
                        // by the outer catch, so the caller simply gets null.
                        cancellationToken.Cancel();
                        throw new Exception("The network request timed out. Please check your network connection.");
                    }

                    // one line madness
                    return task.GetAwaiter().GetResult();

                }).ConfigureAwait(false);

                // statusCode is filled in here and is not read again.
                statusCode = response.StatusCode.ToString();

                if (response.IsSuccessStatusCode)
                {
                    result = await response.Content.ReadAsStringAsync();

                    // Only the exact text "[]" counts as empty; an empty array with whitespace
                    // inside is wrapped and returned as {"content":[]}.
                    if (result.Equals("[]"))
                        return null;

                    // For example, the body [1,2] becomes {"content":[1,2]}. This is the wrapper
                    // that ConvertJsonToObject unwraps for list types.
                    if (result.StartsWith("["))
                        result = "{\"content\":" + result + "}";

                    return JObject.Parse(result);
                }
                else
                {
                    // For a non-success status, nothing reaches the caller except the null
                    // returned at the end of the method.
                    try
                    {
                        throw new Exception("HttpErrorCode");
                    }
                    catch (Exception e)
                    {
                        var st = new System.Diagnostics.StackTrace(e, true);
                        var frame = st.GetFrame(0);
                        var fileName = frame.GetFileName();
                        var methodName = frame.GetMethod().Name;
                        var line = frame.GetFileLineNumber();
                        var column = frame.GetFileColumnNumber();
                    }
                }
            }
            catch (Exception e)
            {
                var st = new System.Diagnostics.StackTrace(e, true);
                var frame = st.GetFrame(0);
                var fileName = frame.GetFileName();
                var methodName = frame.GetMethod().Name;
                var line = frame.GetFileLineNumber();
                var column = frame.GetFileColumnNumber();

                // Any failure in sending or parsing is written to the console, and the method then
                // falls through to return null.
                Console.Write(e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Uses the same authentication and timeout handling as ConvertJsonToJObject, but loads the
        /// body as XML. It returns null on a non-success status, on timeout, or on malformed XML,
        /// which raises an XmlException that is caught here.
        /// </summary>
        public static async Task<XmlDocument> ConvertToXML(string redirUrl, string username = "", string password = "", string token = "")
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            HttpClient client = new HttpClient();

            if (username != "" || password != "")
            {
                var header = username + ":" + password;
                var encodeha = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(header));
                client.DefaultRequestHeaders.Add("Authorization", "Basic" + " " + encodeha);
            }

            if (token != "")
            {
                client.DefaultRequestHeaders.Add("Authorization", "IHE-SAML" + " " + token);
            }

            string result = "";

            try
            {
                var response = await Task.Run(() =>
                {
                    var cancellationToken = new CancellationTokenSource();

                    var task = client.SendAsync(new HttpRequestMessage(HttpMethod.Get, redirUrl), cancellationToken.Token);

                    // wait for the task to finish, or for the timeout to pass
                    if (Task.WaitAny(new[] { task }, SOCKET_TIMEOUT) == -1)
                    {
                        cancellationToken.Cancel();
                        throw new Exception("The network request timed out. Please check your network connection.");
                    }

                    // one line madness
                    return task.GetAwaiter().GetResult();

                }).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    result = await response.Content.ReadAsStringAsync();

                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, the parser does not fetch external DTDs or entities that
                    // the document references.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.LoadXml(result);

                    return xmlDoc;
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }


        /// <summary>
        /// Returns the raw response body, or null on a non-success status or any exception. It has
        /// no SOCKET_TIMEOUT wrapper, so a stalled request waits for the HttpClient default
        /// timeout.
        /// </summary>
        public static async Task<string> ConvertToString(string redirUrl, string username = "", string password = "", string token = "")
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            HttpClient client = new HttpClient();

            if (username != "" || password != "")
            {
                var header = username + ":" + password;
                var encodeha = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(header));
                client.DefaultRequestHeaders.Add("Authorization", "Basic" + " " + encodeha);
            }

            if (token != "")
            {
                client.DefaultRequestHeaders.Add("Authorization", "IHE-SAML" + " " + token);
            }

            try
            {
                HttpResponseMessage response = await client.GetAsync(redirUrl);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }

        /// <summary>
        /// Marks FirstRegistration as "1" for this user before the request is sent, so the flag
        /// stays set even when registration then fails. Returns true only for a success status.
        /// </summary>
        public static async Task<bool> RegisterNotifications(string user, string mpi, string devicetype)
        {
            Store.Set<string>(StoreKeys.FirstRegistration.ToString(), "1", user);

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            HttpClient client = new HttpClient();

            client.DefaultRequestHeaders.Add("Authorization", "IHE-SAML " + AppState.Token);

            try
            {
                // mpi and devicetype are appended without escaping, so callers must pass values
                // that contain no '&', '#' or spaces.
                HttpResponseMessage response = await client.GetAsync(StaticVariables.REGISTER_NOTIFICATIONS + "?mpi=" + mpi + "&device=" + devicetype);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Mirrors RegisterNotifications against the unregister endpoint, and it also sets
        /// FirstRegistration to "1" for the user.
        /// </summary>
        public static async Task<bool> UnregisterNotifications(string user, string mpi, string devicetype)
        {
            Store.Set<string>(StoreKeys.FirstRegistration.ToString(), "1", user);

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            HttpClient client = new HttpClient();

            client.DefaultRequestHeaders.Add("Authorization", "IHE-SAML " + AppState.Token);

            try
            {
                HttpResponseMessage response = await client.GetAsync(StaticVariables.UNREGISTER_NOTIFICATIONS + "?mpi=" + mpi + "&device=" + devicetype);

                if (response.IsSuccessStatusCode)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }

            return false;
        }


        /// <summary>
        /// POSTs requestBody as UTF-8 with the given content type, adding the session token only
        /// when one is set. Unlike ConvertJsonToJObject, it does not wrap arrays, so a top-level
        /// JSON array reply makes JObject.Parse throw, and the method then returns null, as it does
        /// on a non-success status or timeout.
        /// </summary>
        public static async Task<JObject> Post(string url, string requestBody, string contentType)
        {
            HttpClient client = new HttpClient();

            string token = AppState.Token;
            if (!string.IsNullOrEmpty(token))
            {
                client.DefaultRequestHeaders.Add("Authorization", "IHE-SAML" + " " + token);
            }

            try
            {
                HttpResponseMessage response = await Task.Run(() =>
                {
                    var cancellationToken = new CancellationTokenSource();

                    HttpContent content = new StringContent(requestBody, Encoding.UTF8, contentType);

                    var task = client.PostAsync(url, content, cancellationToken.Token);

                    // wait for the task to finish, or for the timeout to pass
                    if (Task.WaitAny(new[] { task }, SOCKET_TIMEOUT) == -1)
                    {
                        cancellationToken.Cancel();
                        throw new Exception("The network request timed out. Please check your network connection.");
                    }

                    // one line madness
                    return task.GetAwaiter().GetResult();

                }).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    return JObject.Parse(await response.Content.ReadAsStringAsync());
                }
            }
            catch (Exception e)
            {
                Console.Write(e.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Downloads a binary resource with the session token and the same timeout as the other
        /// helpers. It returns the bytes, or null on failure.
        /// </summary>
        public static async Task<byte[]> GetFile(string url)
        {
            HttpClient client = new HttpClient();

            string token = AppState.Token;
            if (!string.IsNullOrEmpty(token))
            {
                client.DefaultRequestHeaders.Add("Authorization", "IHE-SAML" + " " + token);
            }

            try
            {
                HttpResponseMessage response = await Task.Run(() =>
                {
                    var cancellationToken = new CancellationTokenSource();

                    var task = client.GetAsync(url, cancellationToken.Token);

                    // wait for the task to finish, or for the timeout to pass
                    if (Task.WaitAny(new[] { task }, SOCKET_TIMEOUT) == -1)
                    {
                        cancellationToken.Cancel();
                        throw new Exception("The network request timed out. Please check your network connection.");
                    }

                    // one line madness
                    return task.GetAwaiter().GetResult();

                }).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    Stream stream = await response.Content.ReadAsStreamAsync();
                    // Stream.Length requires a stream that knows its length; when it does not, the
                    // resulting exception is caught below and the method returns null.
                    long contentLength = stream.Length;

                    byte[] buffer = new byte[contentLength];
                    int incr = stream.Read(buffer, 0, (int)contentLength);

                    return buffer;
                }
            }
            catch (Exception e)
            {
                Console.Write(e.StackTrace);
            }

            return null;
        }

        /* WEBSERVICES */

        // RVE1 to get an authorization token to access WebServices
        public static async Task<JObject> RVE1_PhysicianAuthentication(string username, string password, string cfResponsabile, string cfUtente)
        {
            // This check throws to the caller instead of returning null, so callers must handle
            // the "No Network" exception themselves.
            if (Reachability.InternetConnectionStatus() == NetworkStatus.NotReachable)
            {
                throw new Exception("No Network");
            }

            try
            {
                Rve1aClient client = new Rve1aClient();

                Rve1aRequest request = new Rve1aRequest();
                request.GrantType = "password";
                request.Username = username;
                request.Password = password;
                request.CFresponsabile = cfResponsabile;
                request.CFutente = cfUtente;
                request.Contesto = "C.4.2";
                request.ApplicationId = "<APPLICATION_ID>";

                // On success, the returned token becomes the session token used by every later
                // call that reads AppState.Token. A failure that raises Rve1aException yields
                // null, while any other exception propagates to the caller.
                Rve1aResponse resp = await client.GetRve1aToken(request);
                AppState.Token = resp.Token;

                // The login time is stored per username as DateTime.Now.ToString(), which uses the
                // current culture's date format.
                Store.Set<string>(StoreKeys.TokenTime.ToString(), DateTime.Now.ToString(), username);

                return JObject.FromObject(resp);
            }
            catch (Rve1aException)
            {
                return null;
            }

        }

        // RVE10 to search information about a specific product
        public static async Task<JObject> RVE10_ProductDetailSearch(string productCode, string user)
        {
            // An empty or null product code returns null without any request; RVE11 to RVE13 do
            // not check their codes this way.
            if (string.IsNullOrEmpty(productCode)) return null;

            JObject jsonResult = new JObject();

            // The product code is appended without escaping, and no credentials or token are sent.
            return await ConvertJsonToJObject(StaticVariables.RVE10 + "?codiceprodotto=" + productCode, "", "", "");

        }


        // RVE11 to search the summary of a monogram about a specific product
        public static async Task<JObject> RVE11_ProductMonographSearch(string productCode, string user)
        {
            JObject jsonResult = new JObject();

            return await ConvertJsonToJObject(StaticVariables.RVE11 + "?codiceprodotto=" + productCode, "", "", "");
        }

        // RVE12 Search products and indications for the interactions relating to a specific product
        public static async Task<JObject> RVE12_ProductInteractionSearch(string productCode, string user)
        {
            JObject jsonResult = new JObject();

            return await ConvertJsonToJObject(StaticVariables.RVE12 + "?codiceprodotto=" + productCode, "", "", "");
        }

        // RVE13 Search products and indications for the interactions between two products
        public static async Task<JObject> RVE13_InteractionBetweenProductSearch(string productCode1, string productCode2, string user)
        {
            JObject jsonResult = new JObject();

            // Both codes go into one parameter separated by a comma; for example, "A" and "B" give
            // "?codiceprodotto=A,B".
            return await BackendManager.ConvertJsonToJObject(StaticVariables.RVE13 + "?codiceprodotto=" + productCode1 + "," + productCode2, "", "", "");
        }

        // RVE14 Pharmacies search
        public static async Task<JObject> RVE14_PharmacyLocation(int count, double lat, double lon, string user)
        {
            JObject jsonResult = new JObject();

            // Formatting with en-US keeps '.' as the decimal separator, so a latitude of 45.4 is
            // sent as "45.4" even on a device set to a locale such as Italian that would write
            // "45,4".
            return await BackendManager.ConvertJsonToJObject(StaticVariables.RVE14 + "?n=" + count.ToString() +
                "&lat=" + lat.ToString(new CultureInfo("en-US")) +
                "&lon=" + lon.ToString(new CultureInfo("en-US")), "", "", "");
        }

        // RVE15 Restituisce l’elenco dei professionisti e delle loro attività filtrando per ULSS
        public static async Task<JObject> RVE15_PhysicianSearchULSS(string ulss, string user)
        {
            JObject jsonResult = new JObject();

            return await BackendManager.ConvertJsonToJObject(StaticVariables.RVE15 + "?ulss=" + ulss, "", "", "");
        }

        // RVE15 Restituisce l’elenco dei professionisti e delle loro attività filtrando per CRM
        public static async Task<JObject> RVE15_PhysicianSearchCRM(string crm, string user, bool force = false)
        {
            JObject jsonResult = new JObject();

            // The cache key is the user, not crm, so a later call for the same user with a
            // different crm still gets the stored result unless force is true.
            if (Store.ContainsKey(StoreKeys.RVE15.ToString(), user) && !force)
            {
                return JObject.Parse(Store.GetEncrypted(StoreKeys.RVE15.ToString(), user));
            }

            // This request authenticates with Basic credentials instead of the session token, and
            // only a non-null result is stored, so failures are fetched again on the next call.
            jsonResult = await BackendManager.ConvertJsonToJObject(StaticVariables.RVE15 + "?crm=" + crm, "<RVE15_USERNAME>", "<RVE15_PASSWORD>", "");

            if (jsonResult != null)
            {
                Store.SetEncrypted(StoreKeys.RVE15.ToString(), jsonResult.ToString(), user);
            }

            return jsonResult;
        }

        /* RVE18 Restituisce i dati demografici recuperandoli dal MPI
         * cf è il Codice Fiscale del paziente
         */
        public static async Task<JObject> RVE18_GetDemographicDataMobile(string cf, bool force = false)
        {
            JObject jsonResult = new JObject();

            // Cached data is keyed by the fiscal code and returned without a network call unless
            // force is true.
            if (Store.ContainsKey(StoreKeys.RVE18.ToString(), cf) && !force)
            {
                return JObject.Parse(Store.GetEncrypted(StoreKeys.RVE18.ToString(), cf));
            }

            // The identifier parameter is a fixed prefix, a '|' and then the fiscal code, sent
            // with the session token.
            jsonResult = await BackendManager.ConvertJsonToJObject(StaticVariables.RVE18 + "?identifier=urn:oid:2.16.840.1.113883.2.9.4.3.2|" + cf, "", "", AppState.Token);

            // The result is cached only when "entry" holds at least one element whose first item
            // has "fullurl". An empty search is therefore returned but not stored, and is fetched
            // again on the next call.
            if (jsonResult != null && jsonResult["entry"] != null && jsonResult["entry"].Count() > 0 && jsonResult["entry"][0]["fullurl"] != null)
            {
                Store.SetEncrypted(StoreKeys.RVE18.ToString(), jsonResult.ToString(), cf);
            }

            return jsonResult;
        }
    }
}
