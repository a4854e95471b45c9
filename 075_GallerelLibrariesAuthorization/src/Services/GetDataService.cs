using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Authorization.Model;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Libraries.Authorization.Services
{
    /// <summary>
    /// HTTP based
    /// </summary>
    public class GetDataService
    {
        #region Private fields

        private readonly ILogger<GetDataService> _logger;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IHttpContextAccessor _httpContextAccessor;

        #endregion

        /// <summary>
        /// Constructor. Get instances
        /// </summary>
        public GetDataService(ILogger<GetDataService> logger, IHttpClientFactory httpClientFactory, IHttpContextAccessor httpContextAccessor)
        {
            _logger = logger;
            _httpClientFactory = httpClientFactory;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Gets data from the API, gets content (byte[]) as well as the Content-Type using Async
        /// </summary>
        /// <param name="requestUri">Full Address to API, with controller route (routeprefix) AND methodname. Querystring is optional. See GallerelWebapi</param>
        /// <returns>ActionDownloadData</returns>
        public async Task<ActionDownloadResult> GetActionDownloadDataAsStringAsync(string requestUri)
        {
            var actionDownloadData = new ActionDownloadResult();

            try
            {
                HttpResponseMessage response = await _httpClientFactory.CreateClient(HttpClientNames.WebApiClient).GetAsync(requestUri);

                if (response.IsSuccessStatusCode)
                {
                    // The whole body is buffered into memory before the stream is wrapped, so
                    // large downloads cost their full size in RAM. Position 0 is set so the caller
                    // can read from the start.
                    actionDownloadData.Content = new MemoryStream(await response.Content.ReadAsByteArrayAsync()) { Position = 0 };

                    if (response.Content.Headers.ContentType is not null)
                        actionDownloadData.ContentType = response.Content.Headers.ContentType.MediaType;

                    if (response.Content.Headers.ContentDisposition is not null)
                        actionDownloadData.Filename = response.Content.Headers.ContentDisposition.FileName?.Trim('\"');
                }
            }
            catch (Exception ex)
            {
                // Any failure, including network errors, is logged and swallowed, so the caller
                // gets the partly filled or empty result and cannot tell a failure from an empty
                // download. The URI is passed through LogHelper.CleanString before logging.
                _logger.LogError(ex, message: "Error getting data from {requestUri}", args: LogHelper.CleanString(requestUri));
            }

            return actionDownloadData;
        }

        /// <summary>
        /// Gets data from the API
        /// </summary>
        /// <param name="requestUri">Full Address to API, with controller route (routeprefix) AND methodname. Querystring is optional. See GallerelWebapi</param>
        /// <returns>apiCollection, String</returns>
        public async Task<(object apiCollection, ApiCollection)> GetDataWithRedirectOnError(string requestUri)
        {
            ApiCollection apiCollection = new();


            // No status-failure branch logs or throws; a non-success response leaves the default
            // empty ApiCollection. The first tuple item is always null.
            HttpResponseMessage response = await _httpClientFactory.CreateClient(HttpClientNames.WebApiClient).GetAsync(requestUri).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var stringResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                // DeserializeObject returns null for a body of "null" or an empty string, so the
                // collection can be null even when the status is a success.
                apiCollection = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiCollection>(stringResult);
            }

            return (null, apiCollection);
        }

        /// <summary>
        /// Gets data from the API using Async
        /// Get the Content-Type
        /// Get Gallerel-LogDatabaseId from the API response
        /// </summary>
        /// <param name="requestUri">Full Address to API, with controller route (routeprefix) AND methodname. Querystring is optional. See GallerelWebapi</param>
        /// <returns>Content-Type, FileName, Gallerel-LogDatabaseId, Stream</returns>
        public async Task<(string Content_Type, string FileName, int? GallerelLogDatabaseId, Stream)> GetDataAsStreamAsync(string requestUri)
        {
            Stream iisStreamToReturn = null;
            string fileName = "";

            HttpResponseMessage response = await _httpClientFactory.CreateClient(HttpClientNames.WebApiClient).GetAsync(requestUri);
            // A non-success status throws HttpRequestException here, unlike the other getters,
            // which return an empty or null result instead.
            response.EnsureSuccessStatusCode();

            // The stream is returned unread and still tied to the response, so the caller must
            // read and dispose it; the response is never disposed here.
            iisStreamToReturn = await response.Content.ReadAsStreamAsync();
            var content_type = response.Content.Headers.ContentType?.MediaType!;
            int? gallerelLogDatabaseId = null;

            // The custom header sits on the response headers, not the content headers. A missing
            // header, an empty value list or a value that does not parse as an int all give null;
            // only the first value is used, so "42, 43" arrives as one entry and also gives null.
            if (response.Headers.TryGetValues("Gallerel-LogDatabaseId", out var headers_GallerelLogDatabaseId))
                gallerelLogDatabaseId = headers_GallerelLogDatabaseId?.FirstOrDefault() is { } first && int.TryParse(first, out var parsedLogDatabaseId)
                    ? parsedLogDatabaseId
                    : null;

            if (response.Content.Headers.TryGetValues("Content-Disposition", out var contentDisposition))
            {
                // The header value is taken raw, so each entry is parsed with
                // ContentDispositionHeaderValue.Parse, which throws on a malformed value and so
                // fails the whole call.
                var disp = contentDisposition?.ToArray()!;

                if (disp is not null)
                {
                    foreach (string d in disp)
                    {
                        ContentDispositionHeaderValue cd = ContentDispositionHeaderValue.Parse(d);
                        // A file name is kept from the first entry that carries a filename
                        // parameter, and otherwise the empty default is returned.
                        if (!string.IsNullOrEmpty(cd.FileName))
                        {
                            fileName = cd.FileName.Replace("\"", "");
                            break;
                        }
                    }
                }
            }

            return (content_type, fileName, gallerelLogDatabaseId, iisStreamToReturn);
        }



        /// <summary>
        /// Get Data from url and the Response Headers
        /// </summary>
        /// <param name="requestUri">With or without QueryStrings</param>
        /// <param name="cancellationToken"></param>
        /// <returns>APiCollection and Headers from Sending Service</returns>
        public async Task<ApiCollectionAndHeaders> GetDataAndHeadersAsync(string requestUri, CancellationToken cancellationToken = default)
        {
            // These settings parse dates as DateTimeOffset and normalise them to UTC, so offsets
            // in the payload are not kept as local times.
            var jSettings = new JsonSerializerSettings
            {
                DateParseHandling = DateParseHandling.DateTimeOffset,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            };

            HttpResponseMessage response = await _httpClientFactory.CreateClient(HttpClientNames.WebApiClient).GetAsync(requestUri, cancellationToken);
            // The body is read and deserialized whatever the status code, so an error payload may
            // deserialize into an empty or partial collection or throw a JsonReaderException.
            var stringResult = await response.Content.ReadAsStringAsync(cancellationToken);

            var apiCollectionAndHeaders = new ApiCollectionAndHeaders
            {
                Headers = response.Headers,
                ApiCollection = JsonConvert.DeserializeObject<ApiCollection>(stringResult, jSettings)
            };

            return apiCollectionAndHeaders;
        }

        /// <summary>
        /// Gets data from specified url with optional JsonSerializerSettings
        /// </summary>
        /// <param name="url">Url with or without QueryString</param>
        /// <param name="jsonSerializerSettings">Optional</param>
        /// <param name="forwardXHeadersTo">If not null then the value is an HttpResponse that will have the source X-headers copied when building ApiCollection Response. Main usage is Logs and X-LogDatabase header entry</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Strongly typed ApiCollection Object</returns>
        public async Task<ApiCollection> GetDataInApiCollection(string url, JsonSerializerSettings jsonSerializerSettings = null, HttpResponse forwardXHeadersTo = null, CancellationToken cancellationToken = default)
        {
            HttpResponseMessage response = await _httpClientFactory.CreateClient(HttpClientNames.WebApiClient).GetAsync(url, cancellationToken);
            var stringResult = await response.Content.ReadAsStringAsync(cancellationToken);

            // X-headers are copied before the status check and deserialization, so they reach the
            // outgoing response even if the call failed or the JSON then fails to parse.
            if (forwardXHeadersTo is not null)
                ForwardXHeaders(response, forwardXHeadersTo);

            // A failed call throws an HttpRequestException carrying the Web API's status (404, 426 ...).
            response.EnsureSuccessStatusCode();

            var messages = JsonConvert.DeserializeObject<ApiCollection>(stringResult, jsonSerializerSettings);

            return messages;
        }

        /// <summary>
        /// Forward X-headers from source to target
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
        private static void ForwardXHeaders(HttpResponseMessage source, HttpResponse target)
        {
            // If the response has already started, we cannot modify headers anymore
            if (target.HasStarted) return;

            // Only response headers are scanned, not content headers, so X-headers sent on the
            // content are not forwarded.
            foreach (var header in source.Headers)
            {
                if (header.Key.StartsWith("X-", StringComparison.OrdinalIgnoreCase))
                {
                    var validValues = header.Value
                        .Where(v => !string.IsNullOrWhiteSpace(v))
                        .ToArray();

                    // A header whose values are all blank is skipped, so it does not overwrite a
                    // value already on the target; a header with any valid value replaces the
                    // target's value.
                    if (validValues.Length > 0)
                    {
                        target.Headers[header.Key] = validValues;
                    }
                }
            }
        }

        /// <summary>
        /// Get Data from specified URL
        /// </summary>
        /// <param name="url">Full Url with QueryStrings</param>
        /// <returns>String with serialized object</returns>
        public async Task<string> GetData(string url)
        {
            HttpResponseMessage response = await _httpClientFactory.CreateClient(HttpClientNames.WebApiClient).GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }

            // Failures of GetData, PostData, PutData and DeleteData are logged without the status
            // code and return null, so callers must null-check the result.
            _logger.LogError("Error getting data from " + url);
            return null;
        }
        /// <summary>
        /// Post data to URL, send a serialized Json object
        /// <para><code>string apiResult = await _getDataService.PostData(url, objakt);</code>
        /// <code>result = Newtonsoft.Json.JsonConvert.DeserializeObject&lt;Gallerel.Models.RuleDesigner.RuleDesignerModel&gt;(apiResult);</code></para>
        /// </summary>
        /// <param name="url">URL with all QueryStrings</param>
        /// <param name="data">Serialize Data to JObject</param>
        /// <returns>String serialized object with RuleDesignerModel</returns>
        public async Task<string> PostData(string url, object data)
        {
            HttpResponseMessage response = await _httpClientFactory.CreateClient(HttpClientNames.WebApiClient).PostAsync(url, new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json"));

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }

            _logger.LogError("Error posting data to " + url);
            return null;
        }

        /// <summary>
        /// Post data to requestUri, send Data, gets Content-Type, Filename and Content-Length from the IIS response
        /// </summary>
        /// <param name="requestUri">URL to IIS/Website</param>
        /// <param name="data">Serialized string with data (Message Content in SLI format)</param>
        /// <returns>MemoryStream, Dictionary with Headers</returns>
        public async Task<(MemoryStream, System.Collections.Generic.Dictionary<string, string> Headers)> PostDataAsStreamAsync(string requestUri, string data)
        {
            System.Collections.Generic.Dictionary<string, string> headers = new();
            MemoryStream stream = new();
            HttpResponseMessage response = null;

            try
            {
                var httpClient = _httpClientFactory.CreateClient(HttpClientNames.WebApiClient);

                // The string goes into a stream to build StreamContent, and the Content-Type is
                // set explicitly below because StreamContent sets none by default.
                var dataContent = Strings.GenerateStreamFromString(data);

                var requestMessage = new HttpRequestMessage(HttpMethod.Post, requestUri)
                {
                    Content = new StreamContent(dataContent)
                };

                // Default to Content-Type: "application/json; charset=utf-8"
                requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue(MediaTypeNames.Application.Json)
                {
                    CharSet = "UTF-8"
                };

                response = await httpClient.SendAsync(requestMessage);

                var responseContentType = response.Content.Headers?.ContentType?.ToString();
                if (!string.IsNullOrWhiteSpace(responseContentType))
                    headers.Add("Content-Type", responseContentType);

                var responseContentDisposition = response.Content.Headers?.ContentDisposition;

                if (responseContentDisposition is not null)
                {
                    // FileNameStar (RFC 6266 / RFC 5987 filename*) wins over FileName when both
                    // are present. The header is stored under "Content-Disposition" but holds only
                    // the file name, not the full disposition value.
                    if (!string.IsNullOrEmpty(responseContentDisposition.FileNameStar))
                        headers.Add("Content-Disposition", responseContentDisposition.FileNameStar);
                    else if (!string.IsNullOrEmpty(responseContentDisposition.FileName))
                        headers.Add("Content-Disposition", responseContentDisposition.FileName);
                }
            }
            catch (HttpRequestException riEx)
            {
                // Both catch blocks log the same message, so a transport failure and any other
                // error look alike in the log apart from the exception type.
                _logger.LogError(riEx, "Error posting data to {requestUri}", requestUri);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error posting data to {requestUri}", requestUri);
            }

            // The body is read even when the status is an error, so the caller gets the error
            // payload in the stream and must check Content-Type or the content itself. If sending
            // threw, response stays null and the stream is returned empty.
            if (response is not null)
                Streams.CopyTo(await response.Content.ReadAsStreamAsync(), stream);

            return (stream, headers);
        }

        /// <summary>
        /// Put data to IIS, send a serialized Json object
        /// <para><code>string apiResult = await _getDataService.PutData(url, objakt);</code>
        /// <code>result = Newtonsoft.Json.JsonConvert.DeserializeObject&lt;Gallerel.Models.RuleDesigner.RuleDesignerModel&gt;(apiResult);</code></para>
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="data">Serialize Data to JObject</param>
        /// <returns>String serialized object with RuleDesignerModel</returns>
        public async Task<string> PutData(string url, object data)
        {
            HttpResponseMessage response = await _httpClientFactory.CreateClient(HttpClientNames.WebApiClient).PutAsync(url, new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json"));

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }

            _logger.LogError("Error putting data to " + url);
            return null;
        }

        /// <summary>
        /// Delete data from IIS
        /// </summary>
        /// <param name="url">URL to IIS</param>
        /// <typeparam name="T">Object to returned</typeparam>
        /// <returns>Response content, or null on failure</returns>
        public async Task<string> DeleteData<T>(string url)
        {
            // The type parameter T is not used; the raw response string is always returned.
            HttpResponseMessage response = await _httpClientFactory.CreateClient(HttpClientNames.WebApiClient).DeleteAsync(url);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsStringAsync();
            }

            _logger.LogError("Error deleting data from " + url);
            return null;

        }
    }
}
