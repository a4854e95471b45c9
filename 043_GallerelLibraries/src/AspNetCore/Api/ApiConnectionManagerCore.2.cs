/*
 * Sends HTTP requests to one configured API endpoint through clients taken from
 * IHttpClientFactory, and turns collection-JSON replies into typed objects. Every request method,
 * from typed wrappers such as Actions or SaveConfiguration down to GetRequest, PutRequest,
 * PostRequest and DeleteRequest, ends in the private SendRequest. SendRequest joins the base URI
 * with the action path, adds X-ApiKey or relay authorization headers, applies the timeout and
 * issues the call. It records failures on the returned ApiResponseCore instead of throwing them,
 * so each wrapper decides how to treat a missing body or a stored exception. Settings live in the
 * wrapped connection object and in HttpClientName, which is read at send time.
 */
using System.Net;
using Microsoft.Azure.Relay;
using Microsoft.Extensions.Caching.Hybrid;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Helper;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.SecretManagement;
using Newtonsoft.Json;
using Serilog;
using Polly.Timeout;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.Libraries.AspNetCore.Api
{
    /// <summary>
    /// Modern API connection manager using HttpClientFactory for connection pooling.
    /// Replaces static HttpClient pattern with factory-based instance management.
    /// </summary>
    public class ApiConnectionManagerCore
    {
        /// <summary>
        /// Supplies a new named HttpClient on every SendRequest call, using the value
        /// HttpClientName holds at that moment.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Holds the base Uri, key, connection type and timeout that SendRequest reads; the Timeout
        /// and UseDefaultCredentials setters write into it.
        /// </summary>
        private readonly ApiConnectionCore _apiConnection;

        /// <summary>
        /// Gets or sets the name of the HttpClient to use from the factory.
        /// </summary>
        public string HttpClientName { get; set; } = DefaultHttpClientName;

        /// <summary>
        /// The default HTTP client name for ApiConnectionManager
        /// </summary>
        public const string DefaultHttpClientName = "ApiConnectionManagerClient";

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiConnectionManagerCore"/> class.
        /// </summary>
        /// <param name="httpClientFactory">The HTTP client factory (injected)</param>
        /// <param name="artifact">The artifact</param>
        public ApiConnectionManagerCore(IHttpClientFactory httpClientFactory, Artifact artifact)
        {
            _httpClientFactory = httpClientFactory;
            _apiConnection = new ApiConnectionCore(artifact);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiConnectionManagerCore"/> class.
        /// </summary>
        /// <param name="httpClientFactory">The HTTP client factory (injected)</param>
        /// <param name="connectionString">Connection string with x-ApiKey and Uri</param>
        public ApiConnectionManagerCore(IHttpClientFactory httpClientFactory, string connectionString)
        {
            _httpClientFactory = httpClientFactory;
            _apiConnection = new ApiConnectionCore(connectionString);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiConnectionManagerCore"/> class.
        /// </summary>
        /// <param name="httpClientFactory">The HTTP client factory (injected)</param>
        /// <param name="uri">The URI</param>
        /// <param name="xApiKey">The x-ApiKey value</param>
        public ApiConnectionManagerCore(IHttpClientFactory httpClientFactory, string uri, string xApiKey)
        {
            _httpClientFactory = httpClientFactory;
            _apiConnection = new ApiConnectionCore(uri, xApiKey);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiConnectionManagerCore"/> class.
        /// </summary>
        /// <param name="httpClientFactory">The HTTP client factory (injected)</param>
        /// <param name="apiConnection">The API connection information</param>
        public ApiConnectionManagerCore(IHttpClientFactory httpClientFactory, ApiConnectionCore apiConnection)
        {
            _httpClientFactory = httpClientFactory;
            _apiConnection = apiConnection;
        }

        // ====================================================================
        // CONFIGURATION PROPERTIES (Instance-based, not static)
        // ====================================================================

        /// <summary>
        /// Sets the timeout for requests (in seconds).
        /// </summary>
        public int Timeout
        {
            // Write-only and in seconds; SendRequest applies it to each client only when a value
            // is set, so leaving it unset keeps the factory client's own timeout.
            set => _apiConnection.Timeout = value;
        }

        /// <summary>
        /// Sets whether to use default credentials.
        /// Note: This should be configured on the HttpMessageHandler instead.
        /// </summary>
        public bool UseDefaultCredentials
        {
            set => _apiConnection.UseDefaultCredentials = value;
        }

        // ====================================================================
        // COMMON API METHODS
        // ====================================================================

        /// <summary>
        /// Gets the available Actions.
        /// </summary>
        /// <param name="filter">Optional filter for actions</param>
        /// <returns>List of actions</returns>
        public async Task<List<Action>> Actions(string? filter = null)
        {
            // A non-empty filter is URI-escaped and sent as a query, so filter "a b" requests
            // Actions?filter=a%20b; a null or empty filter requests plain Actions.
            var apiResponse = string.IsNullOrEmpty(filter)
                ? await GetRequest("Actions")
                : await GetRequest("Actions", "filter=" + Uri.EscapeDataString(filter));

            // Body stays null when SendRequest caught an exception before reading any response, so
            // this check turns a failed call into an exception.
            if (apiResponse.Body == null)
                throw new NullReferenceException("Response Body is null");

            var collection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);
            // ToObject maps the collection's items to the target type; a reply that deserializes
            // to no collection yields an empty list rather than null.
            return collection?.ToObject<List<Action>>() ?? [];
        }

        /// <summary>
        /// Gets the available Metrics.
        /// </summary>
        /// <param name="filter">Optional filter for metrics</param>
        /// <returns>List of metrics</returns>
        public async Task<List<Action>> Metrics(string? filter = null)
        {
            // Same query rule as Actions; this endpoint's items are also read as the Action type.
            var apiResponse = string.IsNullOrEmpty(filter)
                ? await GetRequest("Metrics")
                : await GetRequest("Metrics", "filter=" + Uri.EscapeDataString(filter));

            if (apiResponse.Body == null)
                throw new NullReferenceException("Response Body is null");

            var collection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);
            return collection?.ToObject<List<Action>>() ?? [];
        }

        /// <summary>
        /// Unlike PutObject and PostObject, allowNull defaults to true here, so an error reported
        /// in the collection is ignored and ToObject still runs; with allowNull false the error's
        /// text is thrown as NullReferenceException.
        /// </summary>
        public async Task<T?> GetObject<T>(string requestUri, string? query = null, bool allowNull = true)
        {
            var apiResponse = await GetRequest(requestUri, query);

            var result = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

            if (result?.Collection?.Error != null)
            {
                if (allowNull == false)
                    throw new NullReferenceException(result.Collection.Error.ToString());
                // Otherwise continue...
            }

            var result2 = result?.ToObject<T>();
            return result2;
        }

        /// <summary>
        /// Serializes body with Json.NET and PUTs it; allowNull defaults to false, so an error in
        /// the returned collection throws with the error's text.
        /// </summary>
        public async Task<T?> PutObject<T>(string requestUri, object body, bool allowNull = false)
        {
            var apiResponse = await PutRequest(requestUri, JsonConvert.SerializeObject(body));

            var result = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

            if (result?.Collection.Error != null)
            {
                if (allowNull == false)
                    throw new NullReferenceException(result.Collection.Error.ToString());
                // Otherwise continue...
            }

            var result2 = result?.ToObject<T>();
            return result2;
        }

        /// <summary>
        /// POST counterpart of PutObject with the same error rule and the same false default for
        /// allowNull.
        /// </summary>
        public async Task<T?> PostObject<T>(string requestUri, object body, bool allowNull = false)
        {
            var apiResponse = await PostRequest(requestUri, JsonConvert.SerializeObject(body));

            var result = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

            if (result?.Collection.Error != null)
            {
                if (allowNull == false)
                    throw new NullReferenceException(result.Collection.Error.ToString());
                // Otherwise continue...
            }

            var result2 = result?.ToObject<T>();
            return result2;
        }

        /// <summary>
        /// A null body means the request failed before a response was read and throws; a body that
        /// yields no collection or no typed object returns null instead.
        /// </summary>
        public async Task<Information?> Information()
        {
            var apiResponse = await GetRequest("Information");

            if (apiResponse.Body == null)
                throw new Exception("Information() Response and/or Body is empty");

            var result = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

            var information = result?.ToObject<Information>();

            if (information != null)
                return information;

            return null;
        }

        /// <summary>
        /// Returns the whole collection rather than the typed object, but with the first item's
        /// Data replaced by the typed Information, so later serialization of the collection emits
        /// the typed shape.
        /// </summary>
        public async Task<ApiCollection?> Information_Raw()
        {
            var apiResponse = await GetRequest("Information");

            var result = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

            if (result == null)
                return null;

            // First() throws InvalidOperationException when the collection holds no items.
            var fred = result.ToObject<Information>();

            // Overwrite existing Json with C# Typed (with types).
            result.Collection.Items.First().Data = fred;

            return result;
        }

        /// <summary>
        /// A stored transport or timeout exception is rethrown here, whereas Information only
        /// checks for a null body.
        /// </summary>
        public async Task<RemoteConfiguration?> Configuration()
        {
            var apiResponse = await GetRequest("Configuration");

            if (apiResponse.Exception != null)
                throw apiResponse.Exception;

            var collection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

            var remoteConfiguration = collection?.ToObject<RemoteConfiguration>();

            if (remoteConfiguration != null)
                return remoteConfiguration;

            return null;
        }

        /// <summary>
        /// Same error rule as Configuration; the collection's payload is read as a plain string.
        /// </summary>
        public async Task<string> ExportConfiguration()
        {
            var apiResponse = await GetRequest("ExportConfiguration");

            if (apiResponse.Exception != null)
                throw apiResponse.Exception;

            var collection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);
            var result = collection?.ToObject<string>();

            if (result != null)
                return result;

            return null;
        }

        /// <summary>
        /// The isRestore query is added by hand, so the PUT goes to
        /// SaveConfiguration?isRestore=true; settings is already a string, so Json.NET sends it as
        /// a quoted JSON string literal.
        /// </summary>
        public async Task<RemoteConfiguration?> SaveConfiguration(string settings, bool isRestore = false)
        {
            var resource = string.Empty;

            if (isRestore)
                resource = "?isRestore=true";

            var apiResponse = await PutRequest("SaveConfiguration" + resource, JsonConvert.SerializeObject(settings));

            // Each failure below throws ApiResponseExceptionCore wrapping the response: a stored
            // exception, an unreadable reply, no typed result, or a configuration that has neither
            // Schema nor Settings.
            if (apiResponse.Exception != null)
                throw new ApiResponseExceptionCore(apiResponse);

            var collection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

            if (collection == null)
                throw new ApiResponseExceptionCore(apiResponse);

            var remoteConfiguration = collection.ToObject<RemoteConfiguration>();

            if (remoteConfiguration == null)
                throw new ApiResponseExceptionCore(apiResponse);

            if (remoteConfiguration == null || (remoteConfiguration.Schema == null && remoteConfiguration.Settings == null))
                throw new ApiResponseExceptionCore(apiResponse);

            return remoteConfiguration;
        }

        /// <summary>
        /// A reply with no collection or no Transfer payload returns null rather than throwing.
        /// </summary>
        public async Task<Transfer?> DiagnosticsDownload()
        {
            var apiResponse = await GetRequest("DiagnosticsDownload");
            var collection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);
            var remoteConfiguration = collection?.ToObject<Transfer>();

            if (remoteConfiguration != null)
                return remoteConfiguration;

            return null;
        }

        /// <summary>
        /// Checks if endpoint is alive...
        /// </summary>
        /// <returns></returns>
        public async Task<bool> IsAlive()
        {
            // Any status other than 200 throws, including a failed call whose StatusCode stayed 0;
            // the stored exception, if any, becomes the InnerException.
            var apiResponse = await GetRequest("IsAlive");

            // The endpoint answers with a bare true rather than a collection, so the trimmed body
            // is compared with "true" instead of being deserialized.
            if (apiResponse.StatusCode == HttpStatusCode.OK)
                return apiResponse.Body.Trim().Compare("true"); // Returns raw TRUE from then endpoint

            throw new Exception("IsAlive failed: " + apiResponse.Body, apiResponse.Exception);
        }

        // ====================================================================
        // PUBLIC METHODS (POST/PUT/GET/DELETE)
        // ====================================================================

        public async Task<ApiResponseCore> PostAction(string requestUri, object body)
        {
            // Unlike PostObject, this returns the raw response without parsing it or checking for
            // errors.
            var postData = JsonConvert.SerializeObject(body);

            var result = await PostRequest(requestUri, postData);
            return result;
        }

        public async Task<ApiResponseCore> PostAction(string requestUri, string query, object body)
        {
            var postData = JsonConvert.SerializeObject(body);

            // A blank query sends to requestUri as it is, so no trailing "?" is added.
            if (string.IsNullOrWhiteSpace(query))
                return await PostRequest(requestUri, postData);

            return await PostRequest(requestUri, query, postData);
        }

        public async Task<ApiResponseCore> PutAction(string requestUri, object body)
        {
            var putData = JsonConvert.SerializeObject(body);

            var result = await PutRequest(requestUri, putData);
            return result;
        }

        /// <summary>
        /// Delegates with an empty query, which the overload treats as blank.
        /// </summary>
        public async Task<ApiResponseCore> DeleteAction(string requestUri)
        {
            var result = await DeleteAction(requestUri, "");
            return result;
        }

        public async Task<ApiResponseCore> DeleteAction(string requestUri, string query)
        {
            ApiResponseCore? result;

            if (string.IsNullOrWhiteSpace(query))
                result = await DeleteRequest(requestUri);
            else
                result = await DeleteRequest(requestUri, query);

            return result;
        }

        public async Task<ApiResponseCore> GetAction(string requestUri)
        {
            var result = await GetAction(requestUri, "");

            return result;
        }

        /// <summary>
        /// Null, empty or whitespace queries all take the plain path; any other query goes through
        /// the overload that appends it.
        /// </summary>
        public async Task<ApiResponseCore> GetAction(string requestUri, string query)
        {
            ApiResponseCore result;

            if (string.IsNullOrWhiteSpace(query))
                result = await GetRequest(requestUri);
            else
                result = await GetRequest(requestUri, query);

            return result;
        }

        public async Task<ApiResponseCore> GetRequest(string requestUri)
        {
            var result = await SendRequest(requestUri, null, "GET");
            return result;
        }

        /// <summary>
        /// The query is appended after a literal "?", so it must already be escaped and must not
        /// start with "?"; GetRequest("Actions", "filter=x") requests Actions?filter=x.
        /// </summary>
        public async Task<ApiResponseCore> GetRequest(string requestUri, string? query)
        {
            if (!string.IsNullOrWhiteSpace(query))
                return await SendRequest(requestUri + "?" + query, null, "GET");

            return await SendRequest(requestUri, null, "GET");
        }

        /// <summary>
        /// putData must not be null; SendRequest checks it and records ArgumentNullException on the
        /// response instead of throwing it.
        /// </summary>
        public async Task<ApiResponseCore> PutRequest(string requestUri, string putData)
        {
            var result = await SendRequest(requestUri, putData, "PUT");
            return result;
        }

        public async Task<ApiResponseCore> PostRequest(string requestUri, string postData)
        {
            var result = await SendRequest(requestUri, postData, "POST");
            return result;
        }

        /// <summary>
        /// Same query rule as GetRequest; the body is sent unchanged whether or not a query is
        /// added.
        /// </summary>
        public async Task<ApiResponseCore> PostRequest(string requestUri, string query, string postData)
        {
            if (string.IsNullOrWhiteSpace(query))
                return await SendRequest(requestUri, postData, "POST");

            return await SendRequest(requestUri + "?" + query, postData, "POST");
        }

        public async Task<ApiResponseCore> DeleteRequest(string requestUri)
        {
            var result = await SendRequest(requestUri, null, "DELETE");
            return result;
        }

        public async Task<ApiResponseCore> DeleteRequest(string requestUri, string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                return await SendRequest(requestUri, null, "DELETE");

            return await SendRequest(requestUri + "?" + query, null, "DELETE");
        }

        // ====================================================================
        // PRIVATE METHODS
        // ====================================================================

        private async Task<ApiResponseCore> SendRequest(string requestAction, string? data, string method)
        {
            // The parts are joined by plain concatenation with no separator added, so a base
            // ending in "/" plus "Actions" gives base + "Actions"; a blank action calls the base
            // itself with its trailing slash trimmed.
            var requestUri = string.IsNullOrWhiteSpace(requestAction) ? _apiConnection.Uri!.TrimEnd('/') : _apiConnection.Uri + requestAction;

            // StatusCode starts at 0 and stays 0 when the request fails, so callers testing for OK
            // treat every caught exception as a failure.
            var apiResponse = new ApiResponseCore()
            {
                StatusCode = 0
            };

            // Everything inside this block, including the relay parse error, an unknown method and
            // null data, is caught below and stored on apiResponse rather than thrown.
            try
            {
                // Set up ApiKey
                string? apikey = null;

                if (_apiConnection.XApiKey != null)
                    apikey = _apiConnection.XApiKey;

                // Retrieve from HttpClientFactory (managed lifecycle, connection pooling)
                var apiConnectionHttpClient = _httpClientFactory.CreateClient(HttpClientName);

                // Handle Service Bus Relay authentication
                if (!string.IsNullOrWhiteSpace(apikey))
                {
                    // For a relay connection, XApiKey holds a relay connection string rather than
                    // a key; it is parsed for the audience URI, the shared access key name and the
                    // key.
                    if (_apiConnection.ConnectionType == ApiConnectionTypeCore.ServiceBusRelay)
                    {
                        if (!RelayConnectionString.TryExtractRelayConnectionParameters(_apiConnection.XApiKey!, out var relayParameters, out var errorMessage))
                            throw new InvalidOperationException(errorMessage);

                        var absoluteAudienceClaimUri = relayParameters!.AudienceUri.AbsoluteUri;

                        var tokenProvider = TokenProvider.CreateSharedAccessSignatureTokenProvider(
                            relayParameters.SharedAccessKeyName,
                            relayParameters.SharedAccessKey);

                        // The shared access signature token is requested for the audience's
                        // absolute URI and is valid for one hour.
                        var token = await tokenProvider.GetTokenAsync(new Uri(absoluteAudienceClaimUri).AbsoluteUri, TimeSpan.FromHours(1));

                        // Headers go on the client's DefaultRequestHeaders; each call gets a new
                        // client from the factory, so they do not build up across requests.
                        apiConnectionHttpClient.DefaultRequestHeaders.Add("ServiceBusAuthorization", token.TokenString);
                        // The relay path sends this fixed X-ApiKey value rather than the relay
                        // connection string.
                        apiConnectionHttpClient.DefaultRequestHeaders.Add("X-ApiKey", "RELAY_API_KEY_PLACEHOLDER"); // Gallerel Relay requirement for processing
                    }
                    else
                    {
                        apiConnectionHttpClient.DefaultRequestHeaders.Add("X-ApiKey", apikey);
                    }
                }

                // Set timeout (as specified)
                if (_apiConnection.Timeout.HasValue)
                    apiConnectionHttpClient.Timeout = TimeSpan.FromSeconds(_apiConnection.Timeout.Value);

                // Send request
                HttpResponseMessage response;
                // The method is matched by name through Compare; any name other than GET, POST,
                // PUT or DELETE throws, and the general catch records it.
                if (method.Compare("GET"))
                {
                    response = await apiConnectionHttpClient.GetAsync(new Uri(requestUri));
                }
                else if (method.Compare("POST"))
                {
                    // POST and PUT need data; null throws ArgumentNullException, which the general
                    // catch records.
                    ArgumentNullException.ThrowIfNull(data, nameof(data));
                    // The body is sent as UTF-8 JSON, and the content is disposed when this branch
                    // ends.
                    using var requestContent = new StringContent(data, System.Text.Encoding.UTF8, "application/json");
                    response = await apiConnectionHttpClient.PostAsync(new Uri(requestUri), requestContent);
                }
                else if (method.Compare("PUT"))
                {
                    ArgumentNullException.ThrowIfNull(data, nameof(data));
                    using var requestContent = new StringContent(data, System.Text.Encoding.UTF8, "application/json");
                    response = await apiConnectionHttpClient.PutAsync(new Uri(requestUri), requestContent);
                }
                else if (method.Compare("DELETE"))
                {
                    response = await apiConnectionHttpClient.DeleteAsync(new Uri(requestUri));
                }
                else
                {
                    throw new Exception($"Method '{method}' is not implemented!");
                }

                // Build response
                apiResponse.Body = await response.Content.ReadAsStringAsync();
                // HttpClient does not throw on error statuses such as 404; they arrive here with
                // their body and code, and callers inspect StatusCode.
                apiResponse.StatusCode = response.StatusCode;
                // Header values with several entries are joined by commas; content headers such as
                // Content-Type sit on response.Content and are not included.
                apiResponse.Headers = response.Headers.ToDictionary(k => k.Key, k => string.Join(",", k.Value));
            }
            catch (HttpRequestException e)
            {
                // Handle HTTP errors (includes connection errors)
                apiResponse.Exception = e;
            }
            catch (Exception e)
            {
                // Detect timeout exceptions specifically
                if (e is TimeoutRejectedException || e is TaskCanceledException)
                {
                    // An HttpClient timeout surfaces as TaskCanceledException and a Polly timeout
                    // as TimeoutRejectedException; both get this fixed body text alongside the
                    // exception, while StatusCode stays 0.
                    apiResponse.Body = "Request timed out.";
                    apiResponse.Exception = e;
                    return apiResponse;
                }

                // Any other failure, including the relay, method and data errors thrown above, is
                // stored with no body.
                apiResponse.Exception = e;
            }

            return apiResponse;
        }
    }
}
