/*
 * Wraps one ApiConnection and sends JSON requests to paths relative to its base URI. Typed helpers
 * such as GetObject, PostObject, Actions and Configuration call the GetRequest, PostRequest and
 * PutRequest overloads, which add an optional query after '?' and all end in SendRequest. The
 * helpers then deserialize the Body into an ApiCollection and convert it with ToObject.
 * SendRequest reads the URI, key, timeout and credential settings from the connection on every
 * call, so the setters below affect later requests. A WebException is stored in the returned
 * ApiResponse instead of being thrown, and any stored ETag for the full URI is sent with the
 * request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using Flurl;

using Newtonsoft.Json;

using Gallerel.Libraries.Api.Exceptions;
using Gallerel.Libraries.Api.Extensions;
using Gallerel.Libraries.Api.Helpers;
using Gallerel.Libraries.Api.Requests;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.File;

namespace Gallerel.Libraries.Api
{
    /// <summary>
    /// Result of one SendRequest call. StatusCode stays 0 when no HTTP status arrived. Body and
    /// Headers can be null after a failure, and Exception holds the caught WebException.
    /// </summary>
    public class ApiResponse
    {
        public IApiRequest Request
        {
            get; set;
        }

        public HttpStatusCode StatusCode
        {
            get; set;
        }

        public Exception Exception
        {
            get; set;
        }

        public string Body
        {
            get; set;
        }

        public Dictionary<string, string> Headers
        {
            get; set;
        }
    }

    public class ApiConnectionManager
    {
        /// <summary>
        /// When the ApiConnection constructor is used, this is the caller's own object, so the
        /// Timeout and UseDefaultCredentials setters change that same instance.
        /// </summary>
        private readonly ApiConnection _apiConnection;

        public ApiConnectionManager(Artifact artifact)
        {
            this._apiConnection = new ApiConnection(artifact);
        }

        public ApiConnectionManager(string connectionString)
        {
            this._apiConnection = new ApiConnection(connectionString);
        }

        public ApiConnectionManager(string uri, string xApiKey)
        {
            this._apiConnection = new ApiConnection(uri, xApiKey);
        }

        public ApiConnectionManager(ApiConnection apiConnection)
        {
            this._apiConnection = apiConnection;
        }

        /// <summary>
        /// Write-only and in seconds. SendRequest multiplies it by 1000 for WebClientExtension, so
        /// 30 becomes 30000 ms.
        /// </summary>
        public int Timeout
        {
            set { this._apiConnection.Timeout = value; }
        }

        public bool UseDefaultCredentials
        {
            set { this._apiConnection.UseDefaultCredentials = value; }
        }

        /// <summary>
        /// Get actions from API Endpoint
        /// </summary>
        /// <param name="filter">Custom filter for search. See API Documentation for filtering e.g. SearchString.</param>
        /// <returns></returns>
        /// <exception cref="NullReferenceException"></exception>
        public List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> Actions(string filter = null)
        {
            ApiResponse response;

            if(filter != null)
            {
                // The filter is URL-encoded so that an '&' or '=' inside it cannot split the query
                // string. For example, a&b is sent as filter=a%26b.
                response = this.GetRequest(requestUri: "Actions", query: $"filter={Flurl.Url.Encode(filter)}");
            }
            else
            {
                response = this.GetRequest(requestUri: "Actions");
            }
            

            // A failed request whose error body could not be read leaves Body null. This check
            // stops that null from reaching JsonConvert.
            if(response.Body == null)
            {
                throw new NullReferenceException("Response Body is null");
            }
            
            var actionsCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            // Converts the deserialized collection into the list of Action items that is returned.
            var actionList = actionsCollection.ToObject<List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>>();

            return actionList;
        }
        

        /// <summary>
        /// Get actions from API Endpoint
        /// </summary>
        /// <param name="filter">Custom filter for search. See API Documentation for filtering.</param>
        /// <returns></returns>
        /// <exception cref="NullReferenceException"></exception>
        public List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action> Metrics(string filter = null)
        {
            // Follows the same flow as Actions, but against the Metrics path. It deserializes into
            // the same Action list type.
            ApiResponse response;

            if (filter != null)
            {
                response = this.GetRequest(requestUri: "Metrics", query: $"filter={Flurl.Url.Encode(filter)}");
            }
            else
            {
                response = this.GetRequest(requestUri: "Metrics");
            }


            if (response.Body == null)
            {
                throw new NullReferenceException("Response Body is null");
            }
            
            var actionsCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            var actionList = actionsCollection.ToObject<List<Gallerel.Libraries.Models.Generic.Mustache.Actions.Action>>();

            return actionList;
        }

        /// <summary>
        /// allowNull chooses between an exception and a default result. With true, a null Body
        /// returns default(T), which is null for reference types. With false, both a null Body and
        /// an API error object throw NullReferenceException.
        /// </summary>
        public T GetObject<T>(string requestUri, string query = null, bool allowNull = true)
        {
            var response = this.GetRequest(requestUri, query);

            // A failed request with an empty error body leaves Body null.
            if(response.Body == null)
            {
                if(!allowNull)
                {
                    throw new NullReferenceException("Response Body is null");
                }

                return default(T);
            }

            var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            // The Error object is checked only when allowNull is false. When it is true, the
            // collection is converted even if it carries an error.
            if(apiCollection.Collection.Error != null && !allowNull)
            {
                throw new NullReferenceException(apiCollection.Collection.Error.ToString());
            }

            return apiCollection.ToObject<T>();
        }

        /// <summary>
        /// Unlike GetObject, there is no null-Body check, so Body goes straight to JsonConvert.
        /// allowNull defaults to false, so an API error throws.
        /// </summary>
        public T PutObject<T>(
            string requestUri
            , object body
            , bool allowNull = false)
        {
            var response = this.PutRequest(requestUri, JsonConvert.SerializeObject(body));

            var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            if(apiCollection.Collection.Error != null && !allowNull)
            {
                throw new NullReferenceException(apiCollection.Collection.Error.ToString());
            }

            return apiCollection.ToObject<T>();
        }

        /// <summary>
        /// Same steps as PutObject, but the JSON-serialized body is sent with POST.
        /// </summary>
        public T PostObject<T>(string requestUri, object body, bool allowNull = false)
        {
            var response = this.PostRequest(requestUri, JsonConvert.SerializeObject(body));

            var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            if(apiCollection.Collection.Error != null && !allowNull)
            {
                throw new NullReferenceException(apiCollection.Collection.Error.ToString());
            }

            return apiCollection.ToObject<T>();
        }

        /// <summary>
        /// Throws when the response or its Body is null. The catch only rethrows, so callers still
        /// see the original exception.
        /// </summary>
        public Information Information()
        {
            try
            {
                var response = this.GetRequest("Information");

                if (response != null && response.Body != null)
                {
                    var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

                    return apiCollection.ToObject<Information>();
                }

                throw new Exception("Information() Response and/or Body is empty");
            }
            catch 
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the envelope itself, with the first item's Data replaced by the typed
        /// Information. Callers therefore get the envelope and the converted model together.
        /// First() throws if the collection has no items.
        /// </summary>
        public ApiCollection Information_Raw()
        {
            var response = this.GetRequest("Information");

            var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            var information = apiCollection.ToObject<Information>();

            apiCollection.Collection.Items.First().Data = information;

            return apiCollection;
        }

        /// <summary>
        /// A captured WebException is rethrown unchanged. A response without one is converted to
        /// RemoteConfiguration.
        /// </summary>
        public RemoteConfiguration Configuration()
        {
            var response = this.GetRequest("Configuration");

            if(response.Exception != null)
            {
                throw response.Exception;
            }

            var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            var configuration = apiCollection.ToObject<RemoteConfiguration>();

            return configuration;

            // note response.Body can be null if statuscode returns 304 (no change)
        }

        public RemoteConfiguration SaveConfiguration(
            string settings)
        {
            // settings is already a string, so SerializeObject sends it as a quoted, escaped JSON
            // string literal. For example, abc is sent as "abc" with the quotes.
            var response = this.PutRequest("SaveConfiguration", JsonConvert.SerializeObject(settings));

            if (response.Exception != null)
            {
                // Failures are wrapped in ApiResponseException, which keeps the whole ApiResponse
                // for status checks. Configuration, by contrast, rethrows the raw exception.
                throw new ApiResponseException(response);
            }

            var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            var configuration = apiCollection.ToObject<RemoteConfiguration>();

            return configuration;
        }

        /// <summary>
        /// Converts the response to a Transfer without first checking Body or Exception.
        /// </summary>
        public Transfer DiagnosticsDownload()
        {
            var response = this.GetRequest("DiagnosticsDownload");

            var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);

            return apiCollection.ToObject<Transfer>();
        }

        /// <summary>
        /// Only status OK is accepted. The body must read true, ignoring case and surrounding
        /// whitespace, so " True\n" returns true and any other text returns false.
        /// </summary>
        public bool IsAlive()
        {
            var response = this.GetRequest("IsAlive");

            if(response.StatusCode == HttpStatusCode.OK)
            {
                return string.Compare(response.Body.Trim().ToLower(), "true")==0;
            }

            // Any other status, including 0 for no response, throws. The error body goes into the
            // message and the WebException becomes the inner exception.
            throw new Exception("IsAlive failed: " + response.Body, response.Exception);
        }

        /// <summary>
        /// POST a new (new data is created) or change existing data (action is updated). Returns created data.
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public ApiResponse PostAction(
            string requestUri,
            object body)
        {
            // Returns the raw ApiResponse, so the caller has to inspect StatusCode and Exception
            // itself.
            return this.PostRequest(requestUri, JsonConvert.SerializeObject(body));
        }

        /// <summary>
        /// POST a new action to an URI with query. Returns created data.
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="query"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public ApiResponse PostAction(
            string requestUri,
            string query,
            object body)
        {
           // The query is appended after '?' only when it is not blank.
           return this.PostRequest(requestUri, query, JsonConvert.SerializeObject(body));
        }

        /// <summary>
        /// PUT a change to an action (existing data is updated/changed). Returns ApiResponse object.
        /// </summary>
        /// <param name="requestUri"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public ApiResponse PutAction(
            string requestUri,
            object body)
        {
            return this.PutRequest(requestUri, JsonConvert.SerializeObject(body));
        }

        public ApiResponse DeleteAction(string requestUri)
        {
            return this.DeleteAction(requestUri, "");
        }

        public ApiResponse DeleteAction(string requestUri, string query)
        {
            // A blank or whitespace query picks the overload without a query, so the path never
            // ends in a bare '?'.
            var response = string.IsNullOrWhiteSpace(query)
                           ? this.DeleteRequest(requestUri)
                           : this.DeleteRequest(requestUri, query);

            return response;
            
        }



        public ApiResponse GetAction(string requestUri)
        {
            return this.GetAction(requestUri, "");
        }

        public ApiResponse GetAction(string requestUri, string query)
        {
            // A blank or whitespace query picks the overload without a query, so the path never
            // ends in a bare '?'.
            var response = string.IsNullOrWhiteSpace(query) 
                    ? this.GetRequest(requestUri)
                    : this.GetRequest(requestUri, query);

            return response;   
        }



        public ApiResponse GetRequest(string requestUri)
        {
            return this.SendRequest(requestUri, null, "GET");
        }

        public ApiResponse GetRequest(
            string requestUri,
            string query)
        {
            // The query is appended exactly as given, so it must already be encoded. For example,
            // path Items with query id=5 becomes Items?id=5.
            if(!string.IsNullOrWhiteSpace(query))
            {
                return this.SendRequest(requestUri + "?" + query, null, "GET");
            }
            else
            {
                return this.SendRequest(requestUri, null, "GET");
            }
        }

        public ApiResponse PutRequest(string requestUri, string putData)
        {
            // putData is sent unchanged; the typed helpers pass JSON produced by JsonConvert.
            return this.SendRequest(requestUri, putData, "PUT");
        }

        public ApiResponse PostRequest(string requestUri, string postData)
        {
            return this.SendRequest(requestUri, postData, "POST");
        }

        public ApiResponse PostRequest(
            string requestUri,
            string query,
            string postData)
        {
            if(!string.IsNullOrWhiteSpace(query))
            {
                return this.SendRequest(requestUri + "?" + query, postData, "POST");
            }
            else
            {
                return this.SendRequest(requestUri, postData, "POST");
            }
        }

        public ApiResponse DeleteRequest(
            string requestUri)
        {
            return this.SendRequest(requestUri, null, "DELETE");
        }

        public ApiResponse DeleteRequest(
            string requestUri,
            string query)
        {
            if(!string.IsNullOrWhiteSpace(query))
            {
                return this.SendRequest(requestUri + "?" + query, null, "DELETE");
            }
            else
            {
                return this.SendRequest(requestUri, null, "DELETE");
            }
        }

        /// <summary>
        /// Builds the absolute URI, sets the headers and sends the request. Error responses are
        /// turned into fields of the result rather than exceptions.
        /// </summary>
        private ApiResponse SendRequest(
            string requestAction,
            string data,
            string method)
        {
            var fullUri = this._apiConnection.Uri + requestAction;

            // The ETag lookup uses the exact full URI, query included. Two queries against the
            // same path therefore keep separate tags.
            var etag = ETagStore.GetValue(fullUri);

            // StatusCode 0 marks that no HTTP status was received. ApiResponseException.ToString
            // reports this as NO RESPONSE.
            var apiResponse = new ApiResponse { StatusCode = 0 };

            var responseETag = string.Empty;

            try
            {
                string xApiKey = null;

                // With no key on the connection, xApiKey stays null and the X-ApiKey header is
                // left out below.
                if (this._apiConnection.XApiKey != null)
                {
                    xApiKey = (string)this._apiConnection.XApiKey;
                }

                var serviceBusAuthorizationToken = string.Empty;

                // ApiConnection sets the relay type when the key text contains AuthenticationKey.
                // The header key then becomes that part's value, and a signature is built from the
                // shared access name and key parts.
                if (this._apiConnection.ConnectionType == ApiConnectionType.ServiceBusRelay)
                {
                    var sharedKeyName = this._apiConnection.XApiKey.GetServiceBusRelayAuthenticationValue("SharedAccessKeyName");
                    var sharedKey = this._apiConnection.XApiKey.GetServiceBusRelayAuthenticationValue("SharedAccessKey");

                    xApiKey = this._apiConnection.XApiKey.GetServiceBusRelayAuthenticationValue("AuthenticationKey");

                    // The token is signed over the base Uri, not fullUri, and a new one is created
                    // for every request.
                    serviceBusAuthorizationToken = ServiceBusRelayHelper.CreateToken(this._apiConnection.Uri, sharedKeyName, sharedKey);
                }

                // A new client is created for each call and disposed when it ends. Its default
                // constructor sets a 120000 ms timeout, which the connection's Timeout can
                // replace.
                using(WebClientExtension webClient = new WebClientExtension()
                {
                })
                {
                    if (this._apiConnection.Timeout != null)
                    {
                        // The connection stores seconds but WebClient uses milliseconds, so 45
                        // becomes 45000.
                        webClient.Timeout = this._apiConnection.Timeout.Value * 1000;
                    }

                    webClient.UseDefaultCredentials = this._apiConnection.UseDefaultCredentials;
                    webClient.Encoding = Encoding.UTF8;
                    webClient.Headers.Add("User-Agent", "VALRITO API Connection Manager");
                    webClient.Headers.Add("Content-Type", "application/json;charset=UTF-8");

                    if (this._apiConnection.ConnectionType == ApiConnectionType.ServiceBusRelay)
                    {
                        webClient.Headers.Add("Authorization", serviceBusAuthorizationToken);
                    }

                    if (!String.IsNullOrWhiteSpace(etag))
                    {
                        webClient.Headers.Set(HttpRequestHeader.IfNoneMatch, etag);
                    }
                    else
                    {
                        webClient.Headers.Set(HttpRequestHeader.IfNoneMatch, null);
                    }

                    // Set is used rather than Add so that exactly one X-ApiKey value is sent.
                    if(!string.IsNullOrWhiteSpace(xApiKey))
                    {
                        webClient.Headers.Set("X-ApiKey", xApiKey);
                    }

                    // The method string is compared case-sensitively. Any value other than exactly
                    // GET, POST or PUT reaches the throw below, and that plain Exception is not
                    // caught by the WebException handler.
                    if(string.Compare(method, "GET")==0)
                    {
                        {
                            apiResponse.Body = webClient.DownloadString(new Uri(fullUri));
                            // OK is recorded whenever DownloadString returns, because WebClient
                            // raises WebException for error statuses.
                            apiResponse.StatusCode = HttpStatusCode.OK;
                        }
                    }
                    // It's UPSERT! Not only update but also POST
                    else if(string.Compare(method, "POST")==0 ||
                       string.Compare(method, "PUT")==0)
                    {
                        {
                            // UploadString sends data with the given verb and returns the response
                            // body as text.
                            apiResponse.Body = webClient.UploadString(new Uri(fullUri), method, data);
                            apiResponse.StatusCode = HttpStatusCode.OK;
                        }
                    }
                    else
                    {
                        throw new Exception("Method '" + method +"' is not implemented!");
                    }

                    // Headers are copied here only on success; the catch below copies them from
                    // the error response.
                    apiResponse.Headers = GetResponseHeaders(webClient.ResponseHeaders);
                }
            }
            catch(WebException webex)
            {
                // This exception will be raised if the server didn't return 200 - OK
                // Try to get the error page back.
                try
                {
                    // Rethrow to use common error handling routine
                    throw webex;
                }
                catch(Exception ex)
                {
                    // The WebException is stored instead of propagated, so callers decide what to
                    // do from Exception and StatusCode.
                    apiResponse.Exception = ex;
                }

                // Response is null when the failure came before any HTTP reply, such as a timeout.
                // StatusCode then stays 0 and Body stays null.
                var exceptionResponse = webex.Response as HttpWebResponse;

                if(exceptionResponse != null)
                {
                    apiResponse.Headers = GetResponseHeaders(exceptionResponse.Headers);

                    apiResponse.StatusCode = exceptionResponse.StatusCode;

                    // Read errors on the error body are ignored so that the status and headers
                    // still reach the caller.
                    try
                    {
                        // The body is read only when ContentLength is positive. A response without
                        // Content-Length reports -1, which leaves Body null.
                        if(exceptionResponse.ContentLength > 0)
                        {
                            var encoding = Encoding.GetEncoding("UTF-8");

                            using(var reader = new StreamReader(exceptionResponse.GetResponseStream(), encoding))
                            {
                                apiResponse.Body = reader.ReadToEnd();
                            }
                        }
                    }
                    catch(Exception)
                    {
                    }
                    finally
                    {
                        // Closing releases the connection whether or not the read succeeded.
                        exceptionResponse.Close();
                    }
                }
            }

            if(!String.IsNullOrEmpty(responseETag))
            {
                ETagStore.AddOrUpdate(fullUri, responseETag);
            }
            
            return apiResponse;
        }

        /// <summary>
        /// Copies each header into a dictionary as its combined string value. AllKeys lists each
        /// name once, so Add never meets a duplicate key.
        /// </summary>
        private static Dictionary<string, string> GetResponseHeaders(WebHeaderCollection responseHeaders)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (String headerKey in responseHeaders.AllKeys)
            {
                result.Add(headerKey, responseHeaders[headerKey]);
            }

            return result;
        }
    }
}
