/*
 * Sends authenticated HTTP calls to the Azure management API and wraps each outcome in an
 * ApiResponse. Every public Get/Post overload builds a full URI and hands it to SendRequest. The
 * URI is either a ready absolute URI, or a relative path joined to AzureBaseUri with an
 * api-version query parameter. SendRequest attaches a bearer token from AcquireToken, which reuses
 * the cached AuthenticationResult until it expires and otherwise calls GenerateToken under a lock.
 * Tenant id, client id and secret are static, so they are shared by every instance and must be set
 * through the three-argument constructor or the static setters before the first request.
 */
using Gallerel.Libraries.Api;
using Gallerel.Libraries.Api.Requests;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Gallerel.Libraries.Azure.Models;
using Gallerel.Libraries.Azure.Models.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Gallerel.Libraries.Azure.Managers
{
    public class AzureConnectionManager : IAzureConnectionManager
    {
        /// <summary>
        /// Static credentials: constructing any instance with arguments replaces them for every
        /// instance, including ones built with the parameterless constructor.
        /// </summary>
        private static string _tenantId;
        private static string _clientId;
        private static string _clientSecret;

        /// <summary>
        /// Per-instance token cache, filled lazily by AcquireToken and null until the first
        /// request.
        /// </summary>
        private AuthenticationResult _authenticationResult;

        /// <summary>
        /// Leaves the static credentials as they are, so they must already have been set by another
        /// instance or by the static setters.
        /// </summary>
        public AzureConnectionManager()
        {
        }

        public AzureConnectionManager(string tenantId, string clientId, string clientSecret)
        {
            _tenantId = tenantId;
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        /// <summary>
        /// Multiplied by 1000 in SendRequest before it is given to the web client, so 30 becomes
        /// 30000; when null, the client's own default is kept.
        /// </summary>
        public int? Timeout { get; set; }

        /// <summary>
        /// Serves both as the prefix for relative paths and as the resource the token is requested
        /// for. The trailing slash matters because the path overloads join it to partUrl with no
        /// separator.
        /// </summary>
        public static string AzureBaseUri = "https://management.azure.com/";
        public static string TenantId
        {
            get { return _tenantId; }
            set { _tenantId = value; }
        }

        /// <summary>
        /// Write-only, unlike TenantId; the value goes straight into the shared static field that
        /// GenerateToken reads.
        /// </summary>
        public static string ClientId { set { _clientId = value; } }
        public static string ClientSecret { set { _clientSecret = value; } }

        /// <summary>
        /// Static, so token acquisition is serialized across all instances even though each
        /// instance keeps its own cached result.
        /// </summary>
        private static object acquireTokenLock = new object();

        /// <summary>
        /// Maps an ApiVersion to the bare version string that GetRequestUri adds as a query value;
        /// a value with no case falls through and returns an empty string.
        /// </summary>
        private static string GetApiVersion(ApiVersion apiVersion)
        {
            var strApiVersion = string.Empty;

            switch (apiVersion)
            {
                case ApiVersion.V_2020_01_01:
                    strApiVersion = "2020-01-01";
                    break;
                case ApiVersion.V_2019_11_01:
                    strApiVersion = "2019-11-01";
                    break;
                case ApiVersion.V_2019_10_01:
                    strApiVersion = "2019-10-01";
                    break;
                case ApiVersion.V_2019_04_01:
                    strApiVersion = "2019-04-01";
                    break;
                case ApiVersion.V_2017_04_01:
                    strApiVersion = "2017-04-01";
                    break;
                case ApiVersion.V_2016_10_01:
                    strApiVersion = "2016-10-01";
                    break;
                case ApiVersion.V_2016_08_01:
                    strApiVersion = "2016-08-01";
                    break;
                case ApiVersion.V_2016_06_01:
                    strApiVersion = "2016-06-01";
                    break;
                case ApiVersion.V_2016_03_01:
                    strApiVersion = "2016-03-01";
                    break;
                case ApiVersion.V_2015_11_01:
                    strApiVersion = "2015-11-01";
                    break;
                case ApiVersion.V_2015_08_01:
                    strApiVersion = "2015-08-01";
                    break;
                case ApiVersion.V_2015_01_01:
                    strApiVersion = "2015-01-01";
                    break;
                case ApiVersion.V_2014_09_01:
                    strApiVersion = "2014-09-01";
                    break;
                case ApiVersion.V_2015_08_01_preview:
                    strApiVersion = "2015-08-01-preview";
                    break;
                case ApiVersion.V_2015_05_01_preview:
                    strApiVersion = "2015-05-01-preview";
                    break;
                case ApiVersion.V_2014_04_01_preview:
                    strApiVersion = "2014-04-01-preview";
                    break;
            }

            return strApiVersion;
        }

        /// <summary>
        /// Same mapping as GetApiVersion but with the 'api-version=' prefix included, for the
        /// overloads that build query strings by hand; an unlisted value returns an empty string.
        /// </summary>
        private static string GetApiVersionQueryParameter(ApiVersion apiVersion)
        {
            var strApiVersion = string.Empty;

            switch (apiVersion)
            {
                case ApiVersion.V_2020_01_01:
                    strApiVersion = "api-version=2020-01-01";
                    break;
                case ApiVersion.V_2019_11_01:
                    strApiVersion = "api-version=2019-11-01";
                    break;
                case ApiVersion.V_2019_10_01:
                    strApiVersion = "api-version=2019-10-01";
                    break;
                case ApiVersion.V_2019_04_01:
                    strApiVersion = "api-version=2019-04-01";
                    break;
                case ApiVersion.V_2017_04_01:
                    strApiVersion = "api-version=2017-04-01";
                    break;
                case ApiVersion.V_2016_10_01:
                    strApiVersion = "api-version=2016-10-01";
                    break;
                case ApiVersion.V_2016_08_01:
                    strApiVersion = "api-version=2016-08-01";
                    break;
                case ApiVersion.V_2016_06_01:
                    strApiVersion = "api-version=2016-06-01";
                    break;
                case ApiVersion.V_2016_03_01:
                    strApiVersion = "api-version=2016-03-01";
                    break;
                case ApiVersion.V_2015_11_01:
                    strApiVersion = "api-version=2015-11-01";
                    break;
                case ApiVersion.V_2015_08_01:
                    strApiVersion = "api-version=2015-08-01";
                    break;
                case ApiVersion.V_2015_01_01:
                    strApiVersion = "api-version=2015-01-01";
                    break;
                case ApiVersion.V_2014_09_01:
                    strApiVersion = "api-version=2014-09-01";
                    break;
                case ApiVersion.V_2015_08_01_preview:
                    strApiVersion = "api-version=2015-08-01-preview";
                    break;
                case ApiVersion.V_2015_05_01_preview:
                    strApiVersion = "api-version=2015-05-01-preview";
                    break;
                case ApiVersion.V_2014_04_01_preview:
                    strApiVersion = "api-version=2014-04-01-preview";
                    break;
            }

            return strApiVersion;
        }

        /// <summary>
        /// Follows a paging link verbatim: no base or api-version is added, so NextLink must be an
        /// absolute URI, because SendRequest wraps it in new Uri.
        /// </summary>
        ApiResponse IAzureConnectionManager.GetRequest(IApiResultNextLink apiResultNextLink)
        {
            return this.SendRequest(apiResultNextLink.NextLink, null, "GET");
        }

        /// <summary>
        /// requestUri goes to SendRequest unchanged, so it must be absolute.
        /// </summary>
        public ApiResponse GetRequest(string requestUri)
        {
            return this.SendRequest(requestUri, null, method: "GET");
        }

        /// <summary>
        /// A null or whitespace query is dropped; otherwise it is appended after a '?'.
        /// </summary>
        public ApiResponse GetRequest(string requestUri, string query)
        {
            if (!string.IsNullOrWhiteSpace(query))
            {
                return this.SendRequest(string.Format("{0}?{1}", requestUri, query), null, method: "GET");
            }

            return this.SendRequest(requestUri, null, method: "GET");
        }

        public ApiResponse GetRequest(string partUrl, ApiVersion apiVersion, string query = null)
        {
            var queryApiVersion = GetApiVersionQueryParameter(apiVersion);

            // The api-version pair always comes first. For example, partUrl
            // 'subscriptions/s1/resourceGroups' with query '$top=5' becomes AzureBaseUri +
            // 'subscriptions/s1/resourceGroups?api-version=<version>&$top=5'.
            if (string.IsNullOrWhiteSpace(query)) query = queryApiVersion;
            else query = string.Format("{0}&{1}", queryApiVersion, query);

            //The Base URL is https://management.azure.com/
            string requestUri = string.Format("{0}{1}", AzureConnectionManager.AzureBaseUri, partUrl);

            return this.GetRequest(requestUri, query);
        }

        public ApiResponse PostRequest(string requestUri)
        {
            return this.SendRequest(requestUri, null, method: "POST");
        }

        /// <summary>
        /// Builds the URI like the matching GET overload but passes no body; SendRequest turns the
        /// null body into an empty string.
        /// </summary>
        public ApiResponse PostRequest(string partUrl, ApiVersion apiVersion, string query = null)
        {
            var queryApiVersion = GetApiVersionQueryParameter(apiVersion);

            if (string.IsNullOrWhiteSpace(query)) query = queryApiVersion;
            else query = string.Format("{0}&{1}", queryApiVersion, query);

            //The Base URL is https://management.azure.com/
            string requestUri = string.Format("{0}{1}", AzureConnectionManager.AzureBaseUri, partUrl);

            return this.PostRequest(requestUri, query, null);
        }

        public ApiResponse PostRequest(string requestUri, string postData)
        {
            return this.SendRequest(requestUri, postData, method: "POST");
        }

        /// <summary>
        /// Unlike the GET overload, only null skips the query, so an empty string still appends a
        /// bare '?'.
        /// </summary>
        public ApiResponse PostRequest(string requestUri, string query, string postData)
        {
            if (query != null)
            {
                return this.SendRequest(string.Format("{0}?{1}", requestUri, query), postData, method: "POST");
            }

            return this.SendRequest(requestUri, postData, method: "POST");
        }

        public ApiResponse PostRequest(string partUrl, Flurl.QueryParamCollection queryParameters, string body, ApiVersion apiVersion)
        {
            var requestUri = this.GetRequestUri(partUrl, queryParameters, apiVersion);
            return this.SendRequest(requestUri, body, method: "POST");
        }

        public ApiResponse GetRequest(string partUrl, Flurl.QueryParamCollection queryParameters, ApiVersion apiVersion)
        {
            var requestUri = this.GetRequestUri(partUrl, queryParameters, apiVersion);
            return this.SendRequest(requestUri, null, method: "GET");
        }

        /// <summary>
        /// Builds the URI with Flurl instead of string formatting. partUrl is split on '/' and
        /// appended as path segments, api-version is added first, then any supplied parameters are
        /// applied. For example, 'subscriptions/s1/providers' gives AzureBaseUri +
        /// 'subscriptions/s1/providers?api-version=&lt;version&gt;' followed by the extra pairs.
        /// </summary>
        public string GetRequestUri(string partUrl, Flurl.QueryParamCollection queryParameters, ApiVersion apiVersion)
        {
            var url = new Flurl.Url(AzureBaseUri)
                .AppendPathSegments(partUrl.Split('/'));

            url.QueryParams.Add("api-version", GetApiVersion(apiVersion));

            if (queryParameters != null)
            {
                url.SetQueryParams(queryParameters);
            }

            return url.ToString();
        }

        /// <summary>
        /// Performs one HTTP call and turns a WebException into an ApiResponse carrying that
        /// exception, the request record and, when available, the error body and status code. Other
        /// exceptions propagate to the caller, such as token failures or an unsupported method.
        /// </summary>
        private ApiResponse SendRequest(string requestUri, string data, string method)
        {
            // Stays OK unless a WebException brings a response, so a failure with no response
            // returns OK with Exception set.
            var apiResponse = new ApiResponse { StatusCode = HttpStatusCode.OK };
            // Enum.Parse runs before the try block, so a method name that is not an
            // ApiRequestMethod member throws ArgumentException straight to the caller.
            var apiRequest = new ApiRequest { Uri = requestUri, Body = data, Method = (ApiRequestMethod)Enum.Parse(typeof(ApiRequestMethod), method) };

            try
            {
                using (var webClient = new Gallerel.Libraries.Api.Extensions.WebClientExtension())
                {
                    webClient.Encoding = Encoding.UTF8;

                    if (this.Timeout.HasValue)
                    {
                        webClient.Timeout = this.Timeout.Value * 1000;
                    }

                    webClient.Headers.Add(HttpRequestHeader.ContentType, "application/json");

                    //Get the Bearer token!
                    webClient.Headers.Add(HttpRequestHeader.Authorization, string.Format("Bearer {0}", this.AcquireToken()));

                    // The snapshot is taken after both headers are added, so it holds Content-Type
                    // and the Authorization value; it is attached to the response only on failure.
                    apiRequest.Headers = webClient.Headers.AllKeys.ToDictionary(key => key, key => webClient.Headers[key]);

                    // Only GET, POST and PUT are handled; any other name throws a plain Exception,
                    // which the WebException handler does not catch.
                    if (string.Compare(method, "GET") == 0)
                    {
                        apiResponse.Body = webClient.DownloadString(new Uri(requestUri));
                    }
                    else if (string.Compare(method, "POST") == 0 ||
                        string.Compare(method, "PUT") == 0)
                    {
                        // A null body is sent as an empty string, so a POST without data still
                        // uploads.
                        apiResponse.Body = webClient.UploadString(new Uri(requestUri), method, data ?? "");
                    }
                    else
                    {
                        throw new Exception(string.Format("Method '{0}' is not implemented!", method));
                    }
                }
            }
            catch (WebException we)
            {
                // Response is null when the failure happened before any reply arrived, for example
                // a connection error or a timeout.
                var wResponse = (HttpWebResponse)we.Response;

                apiResponse.Request = apiRequest;
                apiResponse.Exception = we;

                // The error body is read only when ContentLength is positive; an unknown length
                // reports -1 and leaves Body null.
                if (wResponse != null && wResponse.ContentLength > 0)
                {
                    // Read failures are swallowed so the status code and exception are still
                    // returned.
                    try
                    {
                        var reader = new System.IO.StreamReader(wResponse.GetResponseStream(), Encoding.UTF8);
                        apiResponse.Body = reader.ReadToEnd();
                        reader.Close();
                    }
                    catch (Exception)
                    {
                    }
                }

                if (wResponse != null)
                {
                    apiResponse.StatusCode = wResponse.StatusCode;
                    wResponse.Close();
                }
            }

            return apiResponse;
        }

        /// <summary>
        /// Double-checked locking: the outer test skips the lock while the cached token is valid,
        /// and the inner test stops a second caller on the same instance, which waited on the lock,
        /// from fetching again. A token is reused right up to its ExpiresOn moment.
        /// </summary>
        private string AcquireToken()
        {
            //Get token or request a new if expired!

            if (_authenticationResult == null ||
                DateTimeOffset.UtcNow >= _authenticationResult.ExpiresOn)
            {
                //Lock( to get the access token PER process - Do it once per Azure Functions run...)
                lock (acquireTokenLock)
                {
                    //Re-check exists or expired BETWEEN the lock...
                    if (_authenticationResult == null ||
                        DateTimeOffset.UtcNow >= _authenticationResult.ExpiresOn)
                    {
                        this._authenticationResult = this.GenerateToken();
                    }
                }
            }

            // GenerateToken either returns a non-null result or throws, so the cache is never null
            // here.
            return this._authenticationResult.AccessToken;
        }

        /// <summary>
        /// Requests an app-only token for AzureBaseUri from the tenant's login authority, using the
        /// client id and secret; a blank client id throws ArgumentException before any network
        /// call.
        /// </summary>
        private AuthenticationResult GenerateToken()
        {
            if (string.IsNullOrWhiteSpace(_clientId)) throw new ArgumentException("ClientId must not be empty!");

            var authContext = new AuthenticationContext(string.Format("https://login.microsoftonline.com/{0}", _tenantId));
            var credential = new ClientCredential(_clientId, _clientSecret);
            var task = authContext.AcquireTokenAsync(AzureBaseUri, credential);

            //Synchronous!
            task.Wait();

            // Wait blocks the calling thread, and a failed acquisition surfaces as an
            // AggregateException from Wait instead of reaching this line.
            var authenticationResult = task.Result;

            if (authenticationResult == null)
            {
                throw new InvalidOperationException("Failed to obtain the access token for management.azure.com from login.microsoftonline.com.");
            }

            return authenticationResult;
        }
    }
}
