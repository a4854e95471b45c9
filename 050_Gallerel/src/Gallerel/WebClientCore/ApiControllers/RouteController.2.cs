/*
 * Proxies every request under api/{apiController}/{**segments} to a web API through the named
 * "WebApiClient" HttpClient, with the upstream address built by GetWebApiRequestTarget. Icon,
 * shared-asset-file, zip or bulk-export and multipart requests go through helpers that forward
 * bytes or a rebuilt form. All other requests go through ApiData, which returns the body text,
 * status code and X-prefixed headers as a tuple. The calling verb action copies those headers into
 * the response and wraps the body with AsRawJsonResult. Timeouts become a 504 collection payload
 * from CreateApiCollection, and HttpRequestException keeps its status code. PUT also evicts the
 * "GallerelFeaturesHelper" cache entry after forwarding.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Extensions;
using Polly.Timeout;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.ApiControllers
{
    /// <summary>
    /// This is a multi-proxy class that maps endpoints
    /// starting with "api/", followed by a controller name,
    /// capturing any segments following the controller name.
    /// The method layout is based on attribute used
    /// [HttpGet], [HttpPut] etc.
    /// </summary>
    [ApiController]
    [Route("api/{apiController}/{**segments}")]
    [Authorize(Policy = "Authenticated")]
    public class RouteController : ControllerBase
    {
        /// <summary>
        /// Every forwarding path creates its client from this factory under the name
        /// "WebApiClient".
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<RouteController> _logger;
        /// <summary>
        /// Only Put uses the cache, to evict one entry.
        /// </summary>
        private readonly IAppCache _cache;

        public RouteController(
            IHttpClientFactory httpClientFactory,
            ILogger<RouteController> logger,
            IAppCache cache)
        {
            _httpClientFactory = httpClientFactory;
            _logger = logger;
            _cache = cache;
        }

        /// <summary>
        /// Passes the upstream body through unchanged and picks the content type from its first
        /// non-whitespace character. For example, "  [1,2]" is sent as application/json and "Not
        /// found" as text/plain. A null body trims to empty, so it is sent as text/plain with null
        /// content.
        /// </summary>
        private static ContentResult AsRawJsonResult(string? body, HttpStatusCode statusCode)
        {
            var trimmed = body?.TrimStart() ?? string.Empty;
            var isJsonBody = trimmed.Length > 0 && (trimmed[0] == '{' || trimmed[0] == '[');

            return new ContentResult
            {
                Content = body,
                ContentType = isJsonBody ? "application/json; charset=utf-8" : "text/plain; charset=utf-8",
                StatusCode = (int)statusCode
            };
        }

        /// <summary>
        /// Matches only controller "icons" (case-insensitive) with segments starting with azure/,
        /// mermaid/ or custom/, or with "resolve". "resolve" has no trailing slash, so "resolveAll"
        /// also matches. For example, ("Icons", "Azure/vm.svg") is true and ("icons", "list") is
        /// false.
        /// </summary>
        private static bool IsBinaryIconRequest(string apiController, string segments)
        {
            if (!apiController.Equals("icons", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(segments))
            {
                return false;
            }

            return segments.StartsWith("azure/", StringComparison.OrdinalIgnoreCase)
                || segments.StartsWith("mermaid/", StringComparison.OrdinalIgnoreCase)
                || segments.StartsWith("custom/", StringComparison.OrdinalIgnoreCase)
                || segments.StartsWith("resolve", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Needs controller "SharedAssets" and segments ending in "/File". For example, "42/File"
        /// is true, while a bare "File" is false because it has no slash. Null segments give false.
        /// </summary>
        private static bool IsBinarySharedAssetFileRequest(string apiController, string segments)
        {
            if (!apiController.Equals("SharedAssets", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return segments != null && segments.EndsWith("/File", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// GETs the same target, copies X headers and returns the raw bytes, so icon images are not
        /// read as text.
        /// </summary>
        private async Task<IActionResult> GetBinaryIconResponseAsync()
        {
            var requestTarget = HttpRequestExtensions.GetWebApiRequestTarget(Request);
            var client = _httpClientFactory.CreateClient("WebApiClient");

            using var response = await client.GetAsync(requestTarget);

            // Copy custom headers
            foreach (var header in response.Headers)
            {
                // Only the first character of the name is checked, and it is case-sensitive:
                // "X-Total-Count" is copied but "x-count" is not. When a header has several
                // non-blank values, each one overwrites the last, so only the last one remains.
                if (header.Key[0] == 'X')
                {
                    foreach (var value in header.Value)
                    {
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            Response.Headers[header.Key] = value;
                        }
                    }
                }
            }

            // Preserve media type for icon bytes
            var contentType = response.Content.Headers.ContentType?.ToString();
            // The bytes are read before the status check so they can also serve as the error body.
            var bytes = await response.Content.ReadAsByteArrayAsync();

            if (!response.IsSuccessStatusCode)
            {
                // Preserve upstream error status code while keeping JSON error payload readable.
                var errorPayload = System.Text.Encoding.UTF8.GetString(bytes);
                return StatusCode((int)response.StatusCode, errorPayload);
            }

            // Falls back to SVG only when upstream sent no Content-Type.
            if (string.IsNullOrWhiteSpace(contentType))
            {
                contentType = "image/svg+xml";
            }

            return File(bytes, contentType);
        }

        /// <summary>
        /// Decides from segments alone, for any controller. For example, "Items/Bulk/Export" and
        /// "backup.zip" match, and null never matches.
        /// </summary>
        private static bool IsBinaryExportRequest(string? segments)
        {
            return segments != null && (
                segments.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)
                || segments.EndsWith("Bulk/Export", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Sends one request with the given method. A body is attached as UTF-8 JSON only when
        /// jsonBody is not null, so the GET callers send none. A non-success response returns its
        /// status with the body as text. A success response returns its bytes with the upstream
        /// content type, or application/octet-stream when there is none.
        /// </summary>
        private async Task<IActionResult> ForwardBinaryAsync(HttpMethod method, string? jsonBody = null)
        {
            var requestTarget = HttpRequestExtensions.GetWebApiRequestTarget(Request);
            var client = _httpClientFactory.CreateClient("WebApiClient");

            using var upstreamRequest = new HttpRequestMessage(method, requestTarget);

            if (jsonBody != null)
            {
                upstreamRequest.Content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
            }

            using var response = await client.SendAsync(upstreamRequest);

            if (!response.IsSuccessStatusCode)
            {
                var errorPayload = await response.Content.ReadAsStringAsync();
                return StatusCode((int)response.StatusCode, errorPayload);
            }

            var contentType = response.Content.Headers.ContentType?.ToString() ?? "application/octet-stream";
            var bytes = await response.Content.ReadAsByteArrayAsync();

            // Content-Disposition file names may arrive quoted, for example "\"export.zip\"",
            // which becomes export.zip. The name is passed as the download name only when the
            // header supplied one.
            var fileName = response.Content.Headers.ContentDisposition?.FileName?.Trim('"');

            return fileName != null
                ? File(bytes, contentType, fileName)
                : File(bytes, contentType);
        }

        // ============================================================
        // HTTP verb action handlers
        // ============================================================

        [HttpGet]
        public async Task<IActionResult> Get(string apiController, string segments)
        {
            // The checks run in this order, and the first match wins. An icons request whose
            // segments end in .zip therefore takes the icon path, not the export path.
            if (IsBinaryIconRequest(apiController, segments))
            {
                return await GetBinaryIconResponseAsync();
            }

            if (IsBinarySharedAssetFileRequest(apiController, segments))
            {
                return await ForwardBinaryAsync(HttpMethod.Get);
            }

            if (IsBinaryExportRequest(segments))
            {
                return await ForwardBinaryAsync(HttpMethod.Get);
            }

            // Anything not sent as binary goes through the text path, where the upstream body is
            // decoded as UTF-8.
            var (responseText, responseStatusCode, responseHeaders) = await GetApiData();

            if (responseHeaders is not null)
            {
                foreach (var header in responseHeaders)
                {
                    Response.Headers.Add(header.Key, header.Value);
                }
            }

            // The upstream status code is passed through, not remapped.
            return AsRawJsonResult(responseText, responseStatusCode);
        }

        [HttpHead]
        public async Task<IActionResult> Head(string apiController, string segments)
        {
            // HEAD discards the body text and keeps only the status and X headers.
            var (_, responseStatusCode, responseHeaders) = await HeadApiData();

            if (responseHeaders is not null)
            {
                foreach (var header in responseHeaders)
                {
                    Response.Headers.Add(header.Key, header.Value);
                }
            }

            return StatusCode((int)responseStatusCode);
        }

        [HttpPut]
        public async Task<IActionResult> Put(string apiController, string segments)
        {
            // The whole body is read into a string first; a read failure propagates out of the
            // action.
            var body = await TryGetBody();

            // The cache entry below is removed after every forwarded PUT, whatever status the
            // upstream returned.
            var (responseText, responseStatusCode, responseHeaders) = await PutApiData(body);

            if (responseHeaders is not null)
            {
                foreach (var header in responseHeaders)
                {
                    Response.Headers.Add(header.Key, header.Value);
                }
            }

            // Clear the cache
            _cache.Remove("GallerelFeaturesHelper");

            return AsRawJsonResult(responseText, responseStatusCode);
        }

        // 10 MB has been set as the max size for any POST'ed body
        [HttpPost]
        [RequestSizeLimit(10_485_760)]
        public async Task<IActionResult> Post(string apiController, string segments)
        {
            // Multipart is detected by a case-insensitive substring of Content-Type and checked
            // before the export test. A multipart post to an export path is therefore forwarded as
            // a form. The 10_485_760 limit is 10 × 1024 × 1024 bytes.
            if (Request.ContentType != null && Request.ContentType.Contains("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                return await ForwardMultipartPostAsync();
            }

            if (IsBinaryExportRequest(segments))
            {
                // The export body is forwarded as UTF-8 JSON, and the reply comes back as bytes.
                var exportBody = await TryGetBody();
                return await ForwardBinaryAsync(HttpMethod.Post, exportBody);
            }

            var body = await TryGetBody();

            var (result, statusCode, responseHeaders) = await PostApiData(body);

            if (responseHeaders is not null)
            {
                foreach (var header in responseHeaders)
                {
                    Response.Headers.Add(header.Key, header.Value);
                }
            }

            // The tuple's X headers were added above; the body and status are passed on raw.
            return AsRawJsonResult(result, statusCode);
        }

        [HttpDelete]
        public async Task<IActionResult> Delete(string apiController, string segments)
        {
            var body = await TryGetBody();

            var (responseText, responseStatusCode, responseHeaders) = await DeleteApiData(body);

            if (responseHeaders is not null)
            {
                foreach (var header in responseHeaders)
                {
                    Response.Headers.Add(header.Key, header.Value);
                }
            }

            return AsRawJsonResult(responseText, responseStatusCode);
        }

        [HttpPatch]
        public async Task<IActionResult> Patch(string apiController, string segments)
        {
            // The body read here is sent upstream as UTF-8 JSON content by PatchApiData.
            var body = await TryGetBody();

            var (responseText, responseStatusCode, responseHeaders) = await PatchApiData(body);

            if (responseHeaders is not null)
            {
                foreach (var header in responseHeaders)
                {
                    Response.Headers.Add(header.Key, header.Value);
                }
            }

            return AsRawJsonResult(responseText, responseStatusCode);
        }

        // CORS and OPTIONS
        [HttpOptions]
        public IActionResult Options()
        {
            // Only this one CORS header is set, and it always answers 200. The class-level
            // "Authenticated" policy still applies to this action.
            Response.Headers.Add("Access-Control-Allow-Origin", "*");
            return Ok();
        }

        // ============================================================
        // Helper-methods
        // ============================================================

        /// <summary>
        /// GET Api
        /// </summary>
        /// <param name="requestUri"></param>
        /// <returns></returns>
        [NonAction]
        public async Task<(string, HttpStatusCode, Dictionary<string, string>)> GetApiData(string requestUri)
        {
            // Appends the current request's query string, including its leading '?'. For example,
            // "items" plus "?page=2" becomes "items?page=2".
            if (Request.QueryString.HasValue)
            {
                requestUri += Request.QueryString.Value;
            }

            // GET carries no body, so data is null.
            return await ApiData(requestUri, null, "GET");
        }

        [NonAction]
        public async Task<(string, HttpStatusCode, Dictionary<string, string>)> GetApiData()
        {
            // Uses the two-argument ApiData, which derives the target from the current request.
            return await ApiData(null, "GET");
        }

        [NonAction]
        public async Task<(string, HttpStatusCode, Dictionary<string, string>)> HeadApiData()
        {
            // The response is read headers-first, and the caller discards the body.
            return await ApiData(null, "HEAD");
        }

        /// <summary>
        /// PUT Api
        /// </summary>
        /// <param name="putData"></param>
        /// <returns></returns>
        [NonAction]
        public async Task<(string, HttpStatusCode, Dictionary<string, string>)> PutApiData(string putData)
        {
            return await ApiData(putData, "PUT");
        }

        /// <summary>
        /// POST Api
        /// </summary>
        /// <param name="postData"></param>
        /// <returns></returns>
        [NonAction]
        public async Task<(string, HttpStatusCode, Dictionary<string, string>)> PostApiData(string postData)
        {
            return await ApiData(postData, "POST");
        }

        /// <summary>
        /// DELETE Api
        /// </summary>
        /// <param name="deleteData"></param>
        /// <returns></returns>
        [NonAction]
        public async Task<(string, HttpStatusCode, Dictionary<string, string>)> DeleteApiData(string deleteData)
        {
            return await ApiData(deleteData, "DELETE");
        }

        /// <summary>
        /// PATCH Api
        /// </summary>
        /// <param name="patchData"></param>
        /// <returns></returns>
        [NonAction]
        public async Task<(string, HttpStatusCode, Dictionary<string, string>)> PatchApiData(string patchData)
        {
            return await ApiData(patchData, "PATCH");
        }

        /// <summary>
        /// The generic API entry
        /// </summary>
        /// <param name="data"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        private async Task<(string, HttpStatusCode, Dictionary<string, string>)> ApiData(string data, string method)
        {
            // Resolves the upstream target from the current request, then defers to the
            // three-argument overload.
            var requestTarget = HttpRequestExtensions.GetWebApiRequestTarget(Request);
            return await ApiData(requestTarget, data, method);
        }

        /// <summary>
        /// Core send-and-read step. It returns (body text, status, X headers); the header
        /// dictionary is empty, never null, when nothing qualifies. The status starts as OK and is
        /// replaced by the response's status or an error status.
        /// </summary>
        private async Task<(string, HttpStatusCode, Dictionary<string, string>)> ApiData(string requestUri, string data, string method)
        {
            var statusCode = HttpStatusCode.OK;
            var outHeaders = new Dictionary<string, string>();

            var client = _httpClientFactory.CreateClient("WebApiClient");

            HttpResponseMessage response = null;

            try
            {
                // PUT, POST and PATCH wrap data as UTF-8 application/json content. Any other
                // method string throws NotSupportedException. That exception is neither a timeout
                // nor an HttpRequestException, so the catch below logs it and rethrows it.
                response = method switch
                {
                    "GET" => await client.GetAsync(requestUri),
                    "HEAD" => await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, requestUri), HttpCompletionOption.ResponseHeadersRead),
                    "PUT" => await client.PutAsync(requestUri, new StringContent(data, Encoding.UTF8, "application/json")),
                    "POST" => await client.PostAsync(requestUri, new StringContent(data, Encoding.UTF8, "application/json")),
                    "DELETE" => await client.DeleteAsync(requestUri),
                    "PATCH" => await client.PatchAsync(requestUri, new StringContent(data, Encoding.UTF8, "application/json")),
                    _ => throw new NotSupportedException($"HTTP method '{method}' is not supported.")
                };

                // Collect custom headers
                foreach (var header in response.Headers)
                {
                    // Same X-prefix rule as the icon path: case-sensitive first character, and the
                    // last non-blank value wins.
                    if (header.Key[0] == 'X')
                    {
                        foreach (var value in header.Value)
                        {
                            if (!string.IsNullOrWhiteSpace(value))
                            {
                                outHeaders[header.Key] = value;
                            }
                        }
                    }
                }

                // The status is recorded before the success check, so failing upstream codes are
                // still returned to the caller.
                statusCode = response.StatusCode;

                if (!response.IsSuccessStatusCode)
                {
                    // Log error in RouteController
                    _logger.LogError("RouteController upstream {Method} {RequestUri} returned {StatusCode}",
                        method, requestUri, (int)statusCode);
                }
            }
            catch (Exception exception)
            {
                // A Polly timeout, or a TaskCanceledException from the client, becomes a 504
                // collection error. It returns at once, so the response-reading step below is
                // skipped.
                if (exception is TimeoutRejectedException or TaskCanceledException)
                {
                    statusCode = HttpStatusCode.GatewayTimeout;

                    var error = new Error
                    {
                        Code = "504",
                        Title = "Timeout",
                        Message = "An error occurred while communicating with the Web API.\r\n The operation took too long to complete.\r\n The request timed out."
                    };

                    List<Error> particulars = null;

                    if (!string.IsNullOrWhiteSpace(exception.Message))
                    {
                        // The exception message is attached as an item only when it is non-blank;
                        // otherwise the collection has no items.
                        particulars =
                        [
                            new()
                            {
                                Title = "Exception",
                                Message = exception.Message
                            }
                        ];
                    }

                    return (JsonConvert.SerializeObject(CreateApiCollection(error, particulars)), statusCode, outHeaders);
                }

                if (exception is HttpRequestException httpRequestException)
                {
                    // HttpRequestException.StatusCode is null when no response was received, and
                    // 500 is used then. Execution continues with response still null.
                    statusCode = httpRequestException.StatusCode.GetValueOrDefault(HttpStatusCode.InternalServerError);
                }
                else
                {
                    _logger.LogError(exception, "RouteController Not handled exception");
                    // Bare throw keeps the original stack trace.
                    throw;
                }
            }

            var encoding = Encoding.GetEncoding("UTF-8");

            try
            {
                // After an HttpRequestException, response is null and the awaited expression
                // throws. The catch below then logs it and returns an empty body with the status
                // set earlier.
                var responseStream = await response?.Content?.ReadAsStreamAsync();

                using var loResponseStream = new StreamReader(responseStream, encoding);
                var webApiJson = await loResponseStream.ReadToEndAsync();

                return (webApiJson, statusCode,
                    outHeaders);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "RouteController Not handled exception");

                // A read failure yields an empty body but keeps the status and headers already
                // collected.
                return (string.Empty, statusCode,
                    outHeaders);
            }
            finally
            {
                // Disposes the outgoing request message and the response whichever branch
                // returned.
                response?.RequestMessage?.Dispose();
                response?.Dispose();
            }
        }

        /// <summary>
        /// Builds the error payload. The version comes from this assembly's file version and the
        /// href from the current request. Each particular becomes one Item, so one particular gives
        /// one item; with no particulars, Items stays null.
        /// </summary>
        private ApiCollection CreateApiCollection(Error error, List<Error> particulars = null)
        {
            // Get the assembly version info
            var assembly = Assembly.GetAssembly(typeof(RouteController));
            var fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;

            List<Item> items = null;

            if (particulars?.Count > 0)
            {
                items = particulars.Select(p => new Item { Data = p }).ToList();
            }

            return new()
            {
                Collection = new()
                {
                    Error = error,
                    Href = HttpContext.GetRequestUri(),
                    Version = fileVersion,
                    Items = items
                }
            };
        }

        /// <summary>
        /// Rebuilds the incoming form as new multipart content and posts it upstream. The reply is
        /// returned as text through AsRawJsonResult, so multipart responses are not forwarded as
        /// binary.
        /// </summary>
        private async Task<IActionResult> ForwardMultipartPostAsync()
        {
            var requestTarget = HttpRequestExtensions.GetWebApiRequestTarget(Request);
            var client = _httpClientFactory.CreateClient("WebApiClient");

            using var content = new MultipartFormDataContent();

            foreach (var kvp in Request.Form)
            {
                // StringValues.ToString joins a multi-valued field with commas, so the values "a"
                // and "b" are sent as one part "a,b".
                content.Add(new StringContent(kvp.Value.ToString()), kvp.Key);
            }

            foreach (var file in Request.Form.Files)
            {
                var streamContent = new StreamContent(file.OpenReadStream());
                // A file without a content type is labelled application/octet-stream.
                streamContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(file.ContentType ?? "application/octet-stream");
                content.Add(streamContent, file.Name, file.FileName);
            }

            // Disposing the multipart content at the end of the method also disposes the file
            // streams added to it.
            using var response = await client.PostAsync(requestTarget, content);
            var responseBody = await response.Content.ReadAsStringAsync();
            return AsRawJsonResult(responseBody, response.StatusCode);
        }

        /// <summary>
        /// Reads the whole request body as UTF-8. Any read failure is passed on to the caller.
        /// </summary>
        private async Task<string> TryGetBody()
        {
            var encoding = Encoding.GetEncoding("UTF-8");
            var data = "";

            try
            {
                // Read the request body
                var requestReader = new StreamReader(HttpContext.Request.Body, encoding);
                // An empty body yields "", never null, so the StringContent built in ApiData
                // always receives a string.
                data = await requestReader.ReadToEndAsync();
            }
            catch (Exception)
            {
                // Read failures are passed on for PUT, POST and DELETE
                throw;
            }

            return data;
        }
    }
}
