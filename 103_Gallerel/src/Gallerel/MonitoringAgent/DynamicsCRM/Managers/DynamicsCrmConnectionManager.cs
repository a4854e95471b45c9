/*
 * Sends JSON HTTP requests to a Dynamics CRM Web API with a bearer token from an OAuth2 token
 * endpoint, and reports each outcome as an ApiResponse instead of throwing on HTTP errors. Every
 * GetRequest and PostRequest overload ends in SendRequest, which asks AcquireToken for the token.
 * The token response is cached on the instance and fetched again only when it is missing or its
 * expires_on time has passed. GetAuthenticationResponse builds a form for either the password
 * grant or the client-credentials grant, chosen by _grantType. The versioned overloads prefix
 * _baseUri, which only the longer constructor sets.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Gallerel.MonitoringAgent.DynamicsCRM.Models;

namespace Gallerel.MonitoringAgent.DynamicsCRM.Managers
{
    public class DynamicsCrmConnectionManager
    {
        /// <summary>
        /// Seconds; SendRequest multiplies it by 1000 for the client, and null keeps the client's
        /// own default.
        /// </summary>
        public int? Timeout { get; set; }

        public string OrganizationUri { get; set; }
        private string _tenantId;

        public string TenantId
        {
            get { return _tenantId; }
            set { _tenantId = value; }
        }

        private string _clientId;

        private string _clientSecret;

        /// <summary>
        /// Both constructors set password and no shown member changes it, so the token form carries
        /// username and password.
        /// </summary>
        GrantType _grantType = GrantType.password;

        private string _username;

        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        private string _password;

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Cached token response, reused by AcquireToken until DateTime.UtcNow reaches its
        /// expires_on.
        /// </summary>
        private AuthenticationResponse _authenticationResponse;
        /// <summary>
        /// _authUri goes out as the resource form field and _baseUri prefixes versioned URLs; both
        /// stay empty unless the longer constructor sets them.
        /// </summary>
        private string _authUri = "";
        private string _baseUri = "";

        /// <summary>
        /// Tenant and client id can still be set through their properties afterwards, but the auth
        /// and base URIs stay empty.
        /// </summary>
        public DynamicsCrmConnectionManager(string organizationUri, string username, string password)
        {
            this._grantType = GrantType.password;

            this.OrganizationUri = organizationUri;
            this._username = username;
            this._password = password;
        }

        public DynamicsCrmConnectionManager(string organizationUri, string username, string password, string authUri, string baseUri, string tenantId, string clientId)
        {
            this._grantType = GrantType.password;
            this.Timeout = null;

            this.OrganizationUri = organizationUri;
            this._authUri = authUri;
            this._baseUri = baseUri;
            this._tenantId = tenantId;
            this._clientId = clientId;
            this._username = username;
            this._password = password;
        }

        public string ClientId
        {
            set { this._clientId = value; }
        }

        public string ClientSecret
        {
            set { this._clientSecret = value; }
        }

        public ApiResponse GetRequest(string requestUri)
        {
            return SendRequest(requestUri, null, "GET");
        }

        internal ApiResponse GetRequest(string partUrl, ApiVersion apiVersion, string query = null)
        {
            var apiVer = GetApiVersion(apiVersion);

            return GetRequest(this._baseUri + apiVer + "/" + partUrl, query);
        }

        /// <summary>
        /// Only v8_1 maps to a segment; any other value gives an empty string, leaving _baseUri
        /// followed directly by "/" and the part URL.
        /// </summary>
        private static string GetApiVersion(ApiVersion apiVersion)
        {
            var apiVer = string.Empty;
            switch (apiVersion)
            {
                case ApiVersion.v8_1:
                    apiVer = "v8.1";
                    break;
                default:
                    break;
            }

            return apiVer;
        }

        /// <summary>
        /// A null, empty or whitespace query is dropped, so no bare "?" is appended.
        /// </summary>
        public ApiResponse GetRequest(string requestUri, string query)
        {
            if (!string.IsNullOrWhiteSpace(query))
            {
                return SendRequest(requestUri + "?" + query, null, "GET");
            }
            else
            {
                return SendRequest(requestUri, null, "GET");
            }
        }

        public ApiResponse PostRequest(string requestUri)
        {
            return SendRequest(requestUri, null, "POST");
        }

        internal ApiResponse PostRequest(string partUrl, ApiVersion apiVersion, string query = null)
        {
            var apiVer = GetApiVersion(apiVersion);

            return PostRequest(this._baseUri + apiVer + "/" + partUrl, query, null);
        }

        public ApiResponse PostRequest(string requestUri, string postData)
        {
            return SendRequest(requestUri, postData, "POST");
        }

        /// <summary>
        /// Unlike the GET overload this only checks for null, so an empty query still appends "?".
        /// </summary>
        public ApiResponse PostRequest(string requestUri, string query, string postData)
        {
            if (query != null)
            {
                return SendRequest(requestUri + "?" + query, postData, "POST");
            }
            else
            {
                return SendRequest(requestUri, postData, "POST");
            }
        }

        /// <summary>
        /// The response starts as OK and is only changed when a WebException is caught. Any other
        /// exception reaches the caller. AcquireToken runs inside the try, so a WebException from
        /// the token request is also recorded here.
        /// </summary>
        private ApiResponse SendRequest(string requestUri, string data, string method)
        {
            var apiResponse = new ApiResponse() { StatusCode = HttpStatusCode.OK };

            try
            {
                using (var webClient = new WebClientExtension())
                {
                    if (this.Timeout != null)
                    {
                        webClient.Timeout = ((int)this.Timeout) * 1000;
                    }

                    webClient.Headers.Add("Content-Type", "application/json");
                    // The token is fetched per request, which may trigger a refresh before the CRM
                    // call.
                    webClient.Headers.Add("Authorization", "Bearer " + AcquireToken());

                    if (String.Compare(method, "GET") == 0)
                    {
                        apiResponse.Body = webClient.DownloadString(new Uri(requestUri));                        
                    }
                    else if (String.Compare(method, "POST") == 0 || String.Compare(method, "PUT") == 0)
                    {
                        // If data = null -> send empty string
                        if (data == null)
                        {
                            data = "";
                        }
                        // POST and PUT upload the body; a null body was turned into an empty
                        // string just above.
                        apiResponse.Body = webClient.UploadString(new Uri(requestUri), method, data);
                    }
                    else
                    {
                        // This is thrown inside the try, but it is not a WebException, so it
                        // passes through to the caller.
                        throw new Exception("Method '" + method + "' is not implemented!");
                    }                    
                }
            }
            catch (WebException webEx)
            {
                // Response is null when no HTTP reply arrived, for example on a timeout; then
                // StatusCode stays OK and only Exception shows the failure.
                var response = (HttpWebResponse)webEx.Response;

                apiResponse.Exception = webEx;

                // ContentLength is -1 when the server sends no length header, so such error bodies
                // are not read.
                if (response != null && response.ContentLength > 0)
                {
                    try
                    {
                        Encoding encode = Encoding.GetEncoding("UTF-8");
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream(), encode))
                        {
                            apiResponse.Body = reader.ReadToEnd();
                            reader.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // We have done enough...
                    }
                }

                // The HTTP status of the error reply replaces the default OK.
                if (response != null)
                {
                    apiResponse.StatusCode = response.StatusCode;
                    response.Close();
                }
            }

            return apiResponse;
        }
        /// <summary>
        /// Static, so token refreshes on all instances wait on this one lock.
        /// </summary>
        private static Object acquireTokenLock = new Object();

        private string AcquireToken()
        {
            // Checked once without the lock to keep the common path cheap, and again inside it so
            // a thread that waited does not fetch again after another thread refreshed the token.
            if (this._authenticationResponse == null || DateTimeOffset.UtcNow >= ConvertUnixTimeStamp(this._authenticationResponse.expires_on))
            {
                lock (acquireTokenLock)
                {
                    if (this._authenticationResponse == null || DateTimeOffset.UtcNow >= ConvertUnixTimeStamp(this._authenticationResponse.expires_on))
                    {
                        this._authenticationResponse = GetAuthenticationResponse();
                    }
                }
            }

            return this._authenticationResponse.access_token;
        }

        /// <summary>
        /// Treats the value as seconds since the Unix epoch and returns a UTC DateTime.
        /// </summary>
        public static DateTime ConvertUnixTimeStamp(long unixTimeStamp)
        {
            var value = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimeStamp);
            return value;
        }

        private string ToQueryString(List<KeyValuePair<string, string>> nvc)
        {
            // Aggregate already joins the encoded key=value pairs with "&", and the outer Join
            // gets that single string and returns it as it is. Aggregate throws on an empty list,
            // but the caller always passes at least four pairs.
            var result = string.Join("&", nvc.Select(v => HttpUtility.UrlEncode(v.Key) + "=" + HttpUtility.UrlEncode(v.Value)).Aggregate((i, j) => i + "&" + j));
            return (result);
        }

        /// <summary>
        /// A WebException from the upload propagates through AcquireToken into SendRequest's catch.
        /// An exception from deserializing the body also propagates, but SendRequest does not catch
        /// it.
        /// </summary>
        private AuthenticationResponse GetAuthenticationResponse()
        {

            var formInputs = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("client_id", this._clientId),
                new KeyValuePair<string, string>("resource", this._authUri),
            };

            if (this._grantType == GrantType.password)
            {
                formInputs.Add(new KeyValuePair<string, string>("grant_type", "password"));
                formInputs.Add(new KeyValuePair<string, string>("username", this._username));
                formInputs.Add(new KeyValuePair<string, string>("password", this._password));
            }
            else
            {
                formInputs.Add(new KeyValuePair<string, string>("grant_type", "client_credentials"));
                formInputs.Add(new KeyValuePair<string, string>("client_secret", this._clientSecret));
            }

            // The tenant id is the path segment of the token endpoint URL.
            var url = "https://login.windows.net/" + this._tenantId + "/oauth2/token";
          
            var apiResponse = new ApiResponse() { StatusCode = HttpStatusCode.OK };

            using (var webClient = new WebClientExtension())
            {
                // The token endpoint expects a form-encoded body, not JSON.
                webClient.Headers.Add("Cache-Control", "no-cache");
                webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

                var postData = ToQueryString(formInputs);
                apiResponse.Body = webClient.UploadString(new Uri(url), "POST", postData);

                // Newtonsoft binds the JSON keys to AuthenticationResponse properties by name.
                var authResponse = JsonConvert.DeserializeObject<AuthenticationResponse>(apiResponse.Body);
                return authResponse;
            }
        }
    }

    /// <summary>
    /// Token endpoint reply whose property names match the JSON keys. AcquireToken uses only
    /// access_token and expires_on, in seconds since the epoch.
    /// </summary>
    public class AuthenticationResponse
    {
      public string token_type { get; set; }
      public string scope { get; set; }
      public int expires_in { get; set; }
      public int ext_expires_in { get; set; }
      public long expires_on { get; set; }
      public long not_before { get; set; }
      public string resource { get; set; }
      public string access_token { get; set; }
      public string refresh_token { get; set; }
    }
}
