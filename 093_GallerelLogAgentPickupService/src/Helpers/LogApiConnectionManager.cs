/*
 * Both Log API calls go through SendRequest, which builds a new WebClientExtension per call. It
 * sets UTF-8, a JSON content type, an optional timeout and, for a protected API, a bearer token.
 * IsAlive and LogEvent differ only in path, method and body. The token and its expiry are instance
 * state, so one instance reuses a token across calls until its computed expiry.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.LogAgent.PickupService.Models.Settings.Abstract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.LogAgent.PickupService.Helpers
{
    /// <summary>
    /// Calls the Log API of one source's LogAPI setting: api/IsAlive and api/LogEvent. A protected Log API gets a
    /// bearer token from IdpTokenEndpoint (client credentials), kept until it expires. Answers carry the status, the
    /// body and any WebException instead of throwing; with no answer at all the status is 0.
    /// </summary>
    public class LogApiConnectionManager
    {
        private readonly GallerelLogApi _logApi;
        private string _token;
        private DateTime _tokenExpires;

        public LogApiConnectionManager(GallerelLogApi logApi)
        {
            _logApi = logApi;
        }

        /// <summary>
        /// In seconds; it is passed to the client in milliseconds, so 30 becomes 30000. Null leaves
        /// the client's own timeout.
        /// </summary>
        public int? Timeout { get; set; }

        public bool IsAlive()
        {
            var response = SendRequest("api/IsAlive", null, "GET");
            // Any WebException, including an error status from the API, counts as not alive.
            return response.Exception == null && response.StatusCode == HttpStatusCode.OK;
        }

        public ApiResponse LogEvent(LogEvent logEvent)
        {
            return SendRequest("api/LogEvent", JsonConvert.SerializeObject(logEvent), "POST");
        }

        private ApiResponse SendRequest(string requestUri, string data, string method)
        {
            var response = new ApiResponse();

            try
            {
                using (var client = new WebClientExtension())
                {
                    if (Timeout != null)
                        client.Timeout = Timeout.Value * 1000;

                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";

                    if (_logApi.LogApiIsProtected)
                        client.Headers[HttpRequestHeader.Authorization] = "Bearer " + GetToken();

                    // Plain concatenation, so LogApiBaseUrl must end with a slash: a base ending
                    // in /log/ gives /log/api/IsAlive.
                    var uri = new Uri(_logApi.LogApiBaseUrl + requestUri);
                    response.Body = method == "GET" ? client.DownloadString(uri) : client.UploadString(uri, method, data ?? string.Empty);
                    // Getting here means the client threw no WebException, so every success status
                    // is recorded as OK.
                    response.StatusCode = HttpStatusCode.OK;
                }
            }
            catch (WebException ex)
            {
                // GetToken runs inside this try, so a WebException from the token endpoint is
                // caught and returned here like a failed API call.
                var exceptionResponse = (HttpWebResponse)ex.Response;
                response.Exception = ex;

                if (exceptionResponse != null)
                {
                    response.StatusCode = exceptionResponse.StatusCode;

                    try
                    {
                        using (var streamReader = new StreamReader(exceptionResponse.GetResponseStream(), Encoding.UTF8))
                            response.Body = streamReader.ReadToEnd();
                    }
                    catch (Exception) { }
                }
            }

            return response;
        }

        private string GetToken()
        {
            if (_token != null && DateTime.UtcNow < _tokenExpires)
                return _token;

            using (var client = new WebClientExtension())
            {
                var form = new NameValueCollection
                {
                    { "grant_type", "client_credentials" },
                    { "client_id", _logApi.ClientId },
                    { "client_secret", _logApi.ClientSecret },
                    { "scope", _logApi.Scope }
                };
                // A form-encoded client-credentials POST. An answer that is not JSON throws from
                // Parse, which the WebException catch in SendRequest does not handle, so it
                // reaches the caller.
                var answer = JObject.Parse(Encoding.UTF8.GetString(client.UploadValues(_logApi.IdpTokenEndpoint, "POST", form)));

                // With expires_in 3600 the token is reused for 3540 seconds. If it is missing, 300
                // is assumed. At 60 or less, a new token is fetched on every call.
                _token = (string)answer["access_token"];
                // A minute early, so a token is not sent in its last moments.
                _tokenExpires = DateTime.UtcNow.AddSeconds(((int?)answer["expires_in"] ?? 300) - 60);
            }

            return _token;
        }
    }
}
