/*
 * Wraps one HttpClient per instance to send JSON or other content to a host API looked up by id,
 * and turns the replies into strings or JObjects. The constructor sets the base address, default
 * headers and a certificate callback, and fills a list of accepted certificate thumbprints.
 * PostAsync and PostAsyncJObject refresh the shared default headers under a static lock before
 * sending. Replies then go to a decoder that handles gzip or deflate bodies. A certificate trust
 * failure ends in a forced logout and application exit. A 401 on an expired session ends in a
 * logout and an alert, and other failures are logged, regulated or rethrown depending on the send
 * path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using BralaVik.Data.Models;
using BralaVik.Services;
using BralaVik.Helpers;
using BralaVik.Services.Interfaces;
using Polly;
using Polly.Timeout;
using Xamarin.Essentials;
using Syncfusion.XForms.Core;
using Xamarin.Forms;


namespace BralaVik.RestClient.Clients
{
    /// <summary>
	/// HTTPBase client.
    /// Note: NEVER LEAVE THIS OBJECT IN A USING STATEMENT
	/// </summary>
	public class HPBaseClient : IDisposable
    {
        /// <summary>
        /// Sent as the App-Id default header on every request, the same for all instances.
        /// </summary>
        private const string AppId = "YOUR-APP-ID";
        /// <summary>
        /// Default request timeout in milliseconds; 30000 is 30 seconds, and callers may pass a
        /// different timeoutMs.
        /// </summary>
        private const double HttpClientTimeout = 30000;
        /// <summary>
        /// Created once in the constructor and reused for every call. Its default headers are
        /// changed per request, so a change made for one call carries over to later calls on the
        /// same instance.
        /// </summary>
        protected readonly HttpClient HttpClient;

        //Deprecated - left entering the base as documentation
        private const string APIPublicKey =
	        "3082010A0282010100A273ABDD4CB7F6FDF2C4D6A912240C57CD214B68B8169FD7EB3E0CC8FB51C8AA6E2013892736C53ACD6FFD7380C5FF060151FD532B23C66503C4AC4DB00FA703BB3FFA5B4D0C45B669DF4F99D0253B1C163E0D45F3161730C15AD5CF99357D235A2FBC1FEC198975B27DBC52A78EF6B9EF197E3B9B45DF2992EC3AD7C06EA917955DDBCD07171156294EA18257B12067E72BBAFB4F7F305C0475B0F2FA69A0A79028C589BF5EC000551B52B9CA010A81C837738BCEA5C433A664630F51AFD1AF8A6CA08D125BCF7CD2909DBE596EA5028ECA69AE4FE63F7531F753C7FFEF123F96B062DDD4E8573DA2C7537C5AA31B161A4E4EF5B12A993230940B4991BDA20D0203010001";

        // Thumbpprint values from the server cert chain are added in the contructor below.
        private readonly IPopUpService _popUpService;
        /// <summary>
        /// Holds upper-case hex thumbprints that ValidateServerCertificate compares with the server
        /// certificate hash. It stays empty when no ApiID is given or the host API lookup finds
        /// nothing.
        /// </summary>
        private List<String> BaseSSLThumbprintTokens = new List<String>();

        /// <summary>
        /// Initializes a new instance of the <see cref="T:RestClient.Clients.HPBaseClient"/> class.
        /// </summary>
        /// <param name="ApiID">API id</param>
        /// <param name="timeoutMs"></param>
        public HPBaseClient(string ApiID = "", double timeoutMs = HttpClientTimeout)
        {
            // Resolved here so the forced-logout and certificate alerts can later be shown from
            // the main thread.
            _popUpService = DependencyInjectionManager.Resolve<IPopUpService>();
            var handler = new HttpClientHandler
            {
                 ServerCertificateCustomValidationCallback = (httpRequestMessage, X509certificate2, x2, sslPolicyErrors) =>
                 {
                     // The handler accepts a server certificate only when the platform reports no
                     // SSL policy errors. Any error aborts the request, which then reaches the
                     // send methods as an exception.
                     return sslPolicyErrors == SslPolicyErrors.None;
                 }
                
            };
            // The timeout applies to each request sent through this instance; a timed-out call
            // ends in an exception that the send methods handle.
            HttpClient = new HttpClient(handler) { Timeout = TimeSpan.FromMilliseconds(timeoutMs) };
            //Enable compressed responses
            HttpClient.DefaultRequestHeaders.Add("App-Id", AppId);
            // Only gzip is advertised, though Decompress also decodes deflate bodies if a server
            // sends them.
            HttpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));


            // With an empty ApiID no BaseAddress is set, so PostAsync skips the request and
            // returns null, because its guard needs a base address.
            if (!String.IsNullOrEmpty(ApiID))
            {
                // Looks up the stored host record whose id matches ApiID; its Url becomes the base
                // that relative API names resolve against.
                HostApi hostApi = DataRepositoryService.HostApiRepository.GetById(ApiID);

                if (hostApi != null)
                {
                    // Relative names resolve by the usual URI rules: with a base ending in '/a/',
                    // 'x' becomes '/a/x', but with a base ending in '/a' it becomes '/x'.
                    HttpClient.BaseAddress = new Uri(hostApi.Url);

                    //Dev
                    BaseSSLThumbprintTokens.Add("D5CF2280B02754595280B26E435A622B6CAD0AB1");
                    BaseSSLThumbprintTokens.Add("9D1056ABBD4674575B6267B8B78BF386FE6512EF"); //Go Daddy Secure CA - G2

                    //Prod
                    BaseSSLThumbprintTokens.Add("25D2166E073FF923E8665A5F5D4197F76B03A7BB");
                    BaseSSLThumbprintTokens.Add("FEDAEEF5DB9C90490D1B55A28A61A955CAD44383");//  Add DigiCert Global CA G2
                    BaseSSLThumbprintTokens.Add("EE2DDFD7912BCF1DAA37F89F6C6C96A76EEBB570"); // Add DigiCert Global Root CA

                    // Stable
                    BaseSSLThumbprintTokens.Add("AB4E18DEE8D6DD331473445BD7C591AD5304692F");

                    //UAT
                    BaseSSLThumbprintTokens.Add("E1C683FF8B09ED071A7D59E2599ED6175202B2EF");
                    BaseSSLThumbprintTokens.Add("27C0F5F42B1CA91E55888E9C8AD269835572C0A4"); //Starfield Secure CA - G2

                    SetupCertificatePinningCheck();
                    return;
                }
                // Reached only when ApiID was given but no record matched; the instance still
                // exists but has no BaseAddress and no thumbprints.
                Logging.GetInstance().Log(Logging.Level.Fatal, "API endpoint URL not found: " + ApiID);
            }
        }


        private void CreateCorrelationIdIntoHeader()
        {
            // Remove comes first because Add would append a second value to an existing header
            // instead of replacing it.
            HttpClient.DefaultRequestHeaders.Remove("X-Correlation-ID");
            Guid guid = new Guid();

            // A fresh GUID per call gives each request its own correlation id.
            guid = Guid.NewGuid();
            HttpClient.DefaultRequestHeaders.Add("X-Correlation-ID", guid.ToString());
        }

        //Check if certificate paring is supported
        public void SetupCertificatePinningCheck()
        {
        }

        //Check if certificate paring is supported
        private  bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Starts false, so on the pinned hosts a certificate is rejected unless a listed
            // thumbprint matches.
            var foundMatchingThumbprint = false;
            if (certificate == null)
            {
                return false;
            }

            // Three prefixes decide whether pinning applies: the full Payment URL, the fixed
            // address cut back to its host, and the Billing URL with its last path segment
            // dropped.
            string paymentApiUri = DataRepositoryService.HostApiRepository.GetById("Payment").Url;
            string stripAppPathfromAPIURI = "https://mobilev2.cm01.gridservice.example/main/".Trim(new Char[] { '/' });
            stripAppPathfromAPIURI = stripAppPathfromAPIURI.Remove(stripAppPathfromAPIURI.LastIndexOf('/') + 1);

            // For example, a Billing URL ending in /Billing/Android/ is trimmed to
            // .../Billing/Android and then cut to .../Billing/, which also matches other app paths
            // under Billing.
            string requestUri = DataRepositoryService.HostApiRepository.GetById("Billing").Url;
            // strip '/' at the end if there is any
            requestUri = requestUri.TrimEnd(new Char[] { '/' });
            // strip the App part if there is any, for instance, Billing/Android, to retrieve 'Billing'
            string stripAppPathfromBillingAPIURI = requestUri.Remove(requestUri.LastIndexOf('/') + 1);

            // The sender is taken to be the HttpWebRequest being validated; its full URI is tested
            // against the three prefixes.
            var posApiUri = (sender as HttpWebRequest).RequestUri;
            string requestAbsoluteUri = posApiUri.AbsoluteUri;

          // The match is by substring. Any request whose absolute URI contains one of the prefixes
          // must present a listed thumbprint, and all other hosts are accepted without that check.
          if (requestAbsoluteUri.Contains(paymentApiUri) || (requestAbsoluteUri.Contains(stripAppPathfromBillingAPIURI) || requestAbsoluteUri.Contains(stripAppPathfromAPIURI))){ // do validation if URI is meant for payment request.

                // GetCertHash returns the SHA-1 hash bytes, and X2 formats each as two upper-case
                // hex digits. Bytes 0x0A, 0xFF become '0AFF', the same form as the listed tokens.
                string serverCertThumbprint = string.Join("", certificate.GetCertHash().Select(p => p.ToString("X2")));
                foreach (var tokenValue in BaseSSLThumbprintTokens)
                {
                    if (serverCertThumbprint == tokenValue)
                    {
                        foundMatchingThumbprint = true;
                        break;
                    }
                    else
                    {
                        continue;
                    }

                }
                if (foundMatchingThumbprint == false)
                {
                    
                    // A mismatch is logged with the thumbprint actually seen, and the method
                    // returns false.
                    Logging.GetInstance().Log(Logging.Level.Fatal, "Couldn't find thumbprint: " + serverCertThumbprint);
                }
            
            }
            else
            {
                foundMatchingThumbprint = true;
              
            }
            return foundMatchingThumbprint;
        }
        /// <summary>
        /// Posts content to apiName in a thread-pool task after refreshing the shared headers, and
        /// parses a successful, non-empty reply as a JObject. An HttpRequestException is not
        /// rethrown, so the method returns null after one, first queuing a forced exit on a trust
        /// failure; other exceptions go through RegulateException.
        /// </summary>
        public async Task<JObject> PostAsyncJObject(string apiName, JObject content = null, bool anonymous = false)
        {
            string stringResponse = null;
            try
            {
                var httpResponseMessage =
                            await Task<HttpResponseMessage>.Run(async () =>
                            {
                                // A null JObject sends a POST with no body.
                                HttpContent httpContent = content == null ? null : new JsonContent(content);
                          
                                Logging.GetInstance().Log(Logging.Level.Debug, GetType().FullName,
                                    "\n\n#########\nRequest(" + apiName + ")\n#########\n\n.");
                                UpdateRequestHeader();
                                return await HttpClient.PostAsync(apiName, httpContent);
                            }
                            );
                // Any non-success status gives null here, which the method returns as null rather
                // than throwing.
                stringResponse = await DecompressIfSuccessful(httpResponseMessage, apiName);
            }
            catch (Exception requestException)
            {
                // These ones we have to throw back to the main code in order to
                // maintain the flow of control..
                if (requestException is HttpRequestException httpRequestException)
                {
                    // The code treats an inner WebException with status TrustFailure as a rejected
                    // certificate; other HTTP failures just leave stringResponse null.
                    var exception = httpRequestException.InnerException as WebException;
                    if (exception != null && exception.Status == WebExceptionStatus.TrustFailure)
                    {
                        Logging.GetInstance().Log(Logging.Level.Fatal,
                            "The server certificate validation failed: potential attack - API " + apiName +
                            ":" + httpRequestException?.Message, httpRequestException?.StackTrace);

                        ForceLogoutCloseApplication();

                    }

                }
                else
                {
                    // RegulateException may return the same exception, a replacement or null. The
                    // same one is rethrown with a bare throw to keep its stack trace, a
                    // replacement is thrown in its place, and null falls back to the original.
                    var regulatedEx = GlobalExceptionReporter.Instance.RegulateException(requestException);
                    if (regulatedEx == requestException)
                        throw;
                    else if (regulatedEx != null)
                        throw regulatedEx;
                    else
                        throw requestException;
                }
            }

            if (string.IsNullOrEmpty(stringResponse))
                return null;
            // JObject.Parse throws on text that is not a JSON object, and that exception reaches
            // the caller because it is outside the try.
            return JObject.Parse(stringResponse);
        }

        /// <summary>
        /// Follows the same request and error flow as PostAsyncJObject but returns the decoded body
        /// as a string and logs the start and end of the call. It does not call
        /// UpdateRequestHeader, so it sends whatever correlation id and auth token the default
        /// headers already hold.
        /// </summary>
        public async Task<string> PostPaymentAsync(string apiName, JObject content = null)
        {
            string stringResponse = null;
            try
            {

                var httpResponseMessage =  await Task<HttpResponseMessage>.Run(async () =>
                {
                    HttpContent httpContent = content == null ? null : new JsonContent(content);
                    Logging.GetInstance().Log(Logging.Level.Debug, GetType().FullName, "Request start: " + apiName);
                    var httpResponse = await HttpClient.PostAsync(apiName, httpContent);
                    Logging.GetInstance().Log(Logging.Level.Debug, GetType().FullName, "Request end: " + apiName);
                    return httpResponse;
                }
                );

                stringResponse = await DecompressIfSuccessful(httpResponseMessage, apiName);
            }
            catch (Exception requestException)
            {
                // These ones we have to throw back to the main code in order to
                //maintain the flow of control...
                if (requestException is HttpRequestException httpRequestException)
                {
                    var exception = httpRequestException.InnerException as WebException;
                    if (exception != null && exception.Status == WebExceptionStatus.TrustFailure)
                    {
                        Logging.GetInstance().Log(Logging.Level.Fatal,
                            "The server certificate validation failed: potential attack - API " + apiName +
                            ":" + httpRequestException?.Message, httpRequestException?.StackTrace);

                        ForceLogoutCloseApplication();
                    }
                }
                else
                {
                    var regulatedEx = GlobalExceptionReporter.Instance.RegulateException(requestException);
                    if (regulatedEx == requestException)
                        throw;
                    else if (regulatedEx != null)
                        throw regulatedEx;
                    else
                        throw requestException;
                }
            }
           
            // Null when the status was not successful or an HttpRequestException was swallowed
            // above.
            return stringResponse;
        }

        /// <summary>
        /// Brings the shared default headers in line with the current session before a send. The
        /// static lock keeps threads on any instance from editing headers at the same time.
        /// </summary>
        private void UpdateRequestHeader()
        {
            lock (_httpClientLock)
            {
                // Each call replaces the correlation id, so every request sent after this carries
                // a new one.
                CreateCorrelationIdIntoHeader();

                // When no Auth-Token header exists, FirstOrDefault yields a default pair whose Key
                // and Value are null, which the checks below rely on.
                var foundHeader = HttpClient.DefaultRequestHeaders.FirstOrDefault(header => header.Key == "Auth-Token");

                //If both are blank, means we are not logged in, and we can leave, else keep checking...
                //This forces us to check membe cache when on the home screen, we still need this incase we try to pay, since we don't ever move from app home page
                if (foundHeader.Key == null && string.IsNullOrEmpty(SessionInfo.UserInfo.AuthToken))
                    return;

                else if (!string.IsNullOrEmpty(SessionInfo.UserInfo.AuthToken))
                {
                    //If things have changed update it .... 
                    //  Next statement checks if its one line else  - if array of 5 values is in header, caters for all 5
                    if (foundHeader.Value == null || !foundHeader.Value.Contains(SessionInfo.UserInfo.AuthToken))
                    {
                        // Remove then Add replaces the token, since Add alone would append a
                        // second value.
                        HttpClient.DefaultRequestHeaders.Remove("Auth-Token");
                        HttpClient.DefaultRequestHeaders.Add("Auth-Token", SessionInfo.UserInfo.AuthToken);
                    }
                }
                else if (string.IsNullOrEmpty(SessionInfo.UserInfo.AuthToken) || (foundHeader.Value != null && !foundHeader.Value.Contains(SessionInfo.UserInfo.AuthToken)))

                //If we are logged out, we need to clear the header
                {
                    // Reached only when the session has no token but the header is still present,
                    // so a logged-out session stops sending the old token.
                    HttpClient.DefaultRequestHeaders.Remove("Auth-Token");
                }
            }
        }

        private void PrintHeader()
        {
             var printBuffer = "\nHeader content:\n";
            foreach (var header in HttpClient.DefaultRequestHeaders)
            {
                printBuffer += "Key: " + header.Key + ", Values: ";
                foreach (var value in header.Value)
                {
                    printBuffer += value;
                }
                printBuffer += "\n";
            }
        }



        /// <summary>
        /// Sends a GET or POST to apiName with version=4 appended, after checking connectivity and
        /// refreshing headers, and returns the body of a 200 reply. Non-200 replies return null
        /// after CheckForResponseErrors. Exceptions go to CheckForResponseExceptions, which
        /// rethrows them as HttpRequestException except for a NotAuthorizedException, after which
        /// null is returned.
        /// </summary>
        public async Task<string> PostAsync(string apiName, HttpContent content = null, bool anonymous = false, bool getRequest = false)
        {
            HttpResponseMessage httpResponseMessage = null;
            string stringResponse = null;
            string completeEndpointPath = "unknown path";
            
            // Checked before the try, so the NoNetworkException reaches the caller unchanged
            // instead of being turned into an HttpRequestException.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new StandardExceptions.NoNetworkException(aMessage: "No Network Connection", aInnerException: null, aStatus: 410);
            }
            
            var startTime = DateTime.Now;
            try
            {
                var requestUri = RequestUrl(apiName);
                // When RequestUrl fails or no BaseAddress is set, nothing is sent and null is
                // returned.
                if (!string.IsNullOrEmpty(requestUri) && HttpClient.BaseAddress != null)
                {
                    // Used only for logs and for the history check in CheckForResponseErrors; the
                    // request itself passes the relative requestUri.
                    completeEndpointPath = HttpClient.BaseAddress.AbsoluteUri + requestUri;
                    Logging.GetInstance().Log(Logging.Level.Debug,
                        $"\n\n#########\nRequest({apiName}): URL: {completeEndpointPath} {startTime}");
                    UpdateRequestHeader();
                    // For a GET the content argument is ignored.
                    if (getRequest)
                        httpResponseMessage = await HttpClient.GetAsync(requestUri);
                     else
                        httpResponseMessage = await HttpClient.PostAsync(requestUri, content); 
                    var timeSpan = DateTime.Now - startTime; 
                    // A reply slower than this threshold is only logged; it is still processed
                    // normally.
                    int maxTimeSeconds = 4;
                    if (timeSpan .Seconds > maxTimeSeconds 
                    )
                    {
                        Logging.GetInstance().Log(Logging.Level.Error, $"{completeEndpointPath} response took over {maxTimeSeconds} seconds!!! ({(DateTime.Now - startTime).TotalSeconds.ToString("G")})");
                          }
                   
                    stringResponse = await CheckForResponseErrors(httpResponseMessage, completeEndpointPath);
                }
            }
            catch (Exception requestException)
            {
                // Either rethrows as HttpRequestException or returns, leaving stringResponse null.
                CheckForResponseExceptions(requestException, completeEndpointPath, startTime);
            }

     
            
            return stringResponse;
        }



        /// <summary>
        /// Only a 200 reply is decoded; other 2xx codes fall through to the error log and give null
        /// like any other failure.
        /// </summary>
        private async Task<string> CheckForResponseErrors(HttpResponseMessage httpResponseMessage, string completeEndpointPath)
        {
            string result = null;
            if (httpResponseMessage.StatusCode == HttpStatusCode.OK)
            {
                result = await Decompress(httpResponseMessage);
            }
            // Force a Log Out as user's auth token set for 45 minutes only
            else if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized && completeEndpointPath != HttpClient.BaseAddress.AbsoluteUri + RequestUrl("history") && !SessionInfo.UserInfo.IsLoggedOut)
            {
                // The 401 branch skips the 'history' endpoint, whose path is built the same way
                // PostAsync builds completeEndpointPath, and sessions already flagged as logged
                // out. Setting the flag before the logout makes later 401s skip this branch while
                // it stays set.
                SessionInfo.UserInfo.IsLoggedOut = true;
               // NOTE Can't do full wait out on key due to dead lock
               //Instead being done via session manager
                await DataSyncService.GetInstance().Logout(false);

                // The alert is queued on the UI thread and not awaited, so the method returns null
                // before the user dismisses it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await _popUpService.Alert("Forced log out\n\nYour session has expired. For security reasons, we have logged you out", "Ok");
                    Logging.GetInstance().Log(Logging.Level.Error, "Forced log out " + completeEndpointPath + ", " + httpResponseMessage.ReasonPhrase);
                    PrintHeader();
                });
            }
            else
            {
                Logging.GetInstance().Log(Logging.Level.Error, string.Format("API responded with an error {0}:{1}", completeEndpointPath, httpResponseMessage.StatusCode));
            }
            return result;
        }

        


        /// <summary>
        /// apiName here receives the complete endpoint path from PostAsync. A
        /// NotAuthorizedException, matched by type name, is only logged and not rethrown. Every
        /// other exception is rethrown as an HttpRequestException, after a forced exit is queued on
        /// a certificate trust failure.
        /// </summary>
        private void CheckForResponseExceptions(Exception requestException, string apiName, DateTime startTime)
        {
            var responseTimeSeconds = (DateTime.Now - startTime).TotalSeconds;
            if (requestException.GetType().Name == "NotAuthorizedException")
            {
                Logging.GetInstance().Log(Logging.Level.Error, "NotAuthorizedException - " + requestException.Message, apiName);
            }
            else
            {
                if (requestException.InnerException is WebException exception && exception.Status == WebExceptionStatus.TrustFailure)
                {
                    Logging.GetInstance().Log(Logging.Level.Fatal,
                        "The server certificate validation failed: potential attack - API " + apiName +
                        ":" + requestException?.Message, requestException?.StackTrace);

                    ForceLogoutCloseApplication();
                }
                // A message that mentions 'Password' becomes a plain 'Unauthorized' error.
                // Anything else is reported with the path and elapsed seconds, for example
                // 'response time: 2.5s'.
                if (requestException.Message != null && requestException.Message.Contains("Password"))
                    throw new HttpRequestException("Unauthorized");
                throw new HttpRequestException("Problem connecting (" + apiName + "), response time: " + responseTimeSeconds.ToString("G") + "s");
            }

        }
        /// <summary>
        /// Returns the body as text, decoding gzip or deflate according to Content-Encoding and
        /// reading the bytes as UTF-8; plain bodies are read with ReadAsStringAsync. A null
        /// response gives null, and any failure while decoding falls back to reading the content as
        /// a string.
        /// </summary>
        protected static async Task<string> Decompress(HttpResponseMessage response)
        {
            try
            {
                if (response == null)
                    return null;

                // ContentEncoding holds each listed encoding as a separate token, so this is an
                // exact token match.
                if (response.Content.Headers.ContentEncoding.Contains("gzip"))
                {
                    var stream = await response.Content.ReadAsStreamAsync();



                    using (MemoryStream ms = new MemoryStream())
                    using (var gZipStream = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress))
                    {
                        // The whole decompressed body is buffered in memory before it is converted
                        // to a string.
                        await gZipStream.CopyToAsync(ms);
                        try
                        {
                            return System.Text.Encoding.UTF8.GetString(ms.ToArray(), 0, (int)ms.Length);
                        }
                        finally
                        {
                            if (ms != null)
                            {
                                ms.Dispose();
                            }
                        }
                    }
                }
                else if (response.Content.Headers.ContentEncoding.Contains("deflate"))
                {
                    var stream = await response.Content.ReadAsStreamAsync();

                    using (MemoryStream ms = new MemoryStream())
                    using (var deflateStream = new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Decompress))
                    {
                        await deflateStream.CopyToAsync(ms);
                        try
                        {
                            return System.Text.Encoding.UTF8.GetString(ms.ToArray(), 0, (int)ms.Length);
                        }
                        finally
                        {
                            if (ms != null)
                            {
                                ms.Dispose();
                            }
                        }
                    }

                }
                return await response.Content.ReadAsStringAsync();
            }
            catch
            {
                return await response.Content.ReadAsStringAsync();
            }
        }

        /// <summary>
        /// Only a successful reply is decoded; an error status is logged and gives null.
        /// </summary>
        private async Task<string> DecompressIfSuccessful(HttpResponseMessage response, string apiName)
        {
            // IsSuccessStatusCode accepts any 2xx status, a wider check than the 200-only test in
            // CheckForResponseErrors.
            if (response.IsSuccessStatusCode)
                return await Decompress(response);
            Logging.GetInstance().Log(Logging.Level.Error, string.Format("API responded with an error {0}:{1}", apiName, response.StatusCode));
            return null;
        }

        /// <summary>
        /// Appends version=4 with the right delimiter: 'history' becomes 'history?version=4', and
        /// 'items?id=3' becomes 'items?id=3&amp;version=4'. A null apiName makes Contains throw;
        /// that is logged and turned into an empty string, so PostAsync sends nothing.
        /// </summary>
        protected string RequestUrl(string apiName)
        {
            try
            {
                string delimiter = apiName.Contains("?") ? "&" : "?";

                return apiName + delimiter + "version=4";
            }
            catch (Exception ex)
            {
                Logging.GetInstance().Log(Logging.Level.Error, ex.Message, ex.StackTrace);
                return string.Empty;
            }
        }

        /// <summary>
        /// Always throws. It logs the full response at Fatal, then maps 500, 401 and 408 or 504 to
        /// their own user-facing messages and every other code to the generic one.
        /// </summary>
        protected void ThrowFriendlyExeption(HttpResponseMessage responseMessage)
        {
            string friendlyMessage;
            switch (responseMessage.StatusCode)
            {
                case HttpStatusCode.InternalServerError:
                    friendlyMessage = "There appears to be a problem with the server. Please contact your system administrator";
                    break;
                case HttpStatusCode.Unauthorized:
                    friendlyMessage = "Username and password entered was incorrect.\n\nPlease try again";
                    break;
                case HttpStatusCode.RequestTimeout:
                case HttpStatusCode.GatewayTimeout:
                    friendlyMessage = "There appears to be a problem with connecting to the server";
                    break;
                default:
                    friendlyMessage = "System error. Please contact your system administrator";
                    break;
            }
            Logging.GetInstance().Log(Logging.Level.Fatal, responseMessage.ToString());
            throw new Exception(friendlyMessage);
        }

        /// <summary>
        /// Also flushes and closes the global Serilog logger, so disposing any one client affects
        /// logging for the whole process.
        /// </summary>
        public void Dispose()
        {
            Serilog.Log.CloseAndFlush();
            HttpClient.Dispose();
        }

        /// <summary>
        /// Queues an alert on the UI thread and returns at once. After the user taps Exit, it logs
        /// out, passing true, unless already logged out, and then closes the application.
        /// </summary>
        private void ForceLogoutCloseApplication()
        {
            string DALTAVO_CertificatePinning_Exit_Info = "The certificate for this server is invalid.   You might be connecting to a server that is pretending to be \"gridservice.example\" which could put your confidential information at risk.";
            // Resolved through the Xamarin.Forms DependencyService, unlike the popup service,
            // which comes from DependencyInjectionManager.
            var _applicationUtilities = DependencyService.Get<IApplicationUtilities>();
            Device.BeginInvokeOnMainThread(async () =>

            {
               await _popUpService.Alert(DALTAVO_CertificatePinning_Exit_Info,  "Exit");
                if (!SessionInfo.UserInfo.IsLoggedOut)
                {
                    await DataSyncService.GetInstance().Logout(true);
                }
                _applicationUtilities.CloseApplication();
            }
                );
        }

        /// <summary>
        /// Static, so one lock guards header updates across every instance, subclass clients
        /// included.
        /// </summary>
        private static object _httpClientLock = new object();
    }
}
