/*
 * Forwards every request under api/{controller}/{path} to the backend Web API through the named
 * WebApiClient HTTP client and sends the answer back to the browser. Each action first picks a
 * route: icon reads, shared-asset files and export downloads go through byte-forwarding helpers,
 * and multipart POSTs are rebuilt as new multipart content. Everything else goes through the
 * shared ApiData pipeline, which returns the body text, the status code and the upstream headers
 * whose names start with X. Action methods copy those headers onto the response and hand the body
 * to AsRawJsonResult, which picks the content type. A fixed list of POST paths gets a
 * fifteen-minute per-attempt timeout, timeouts become a 504 error document, and PUTs clear cached
 * settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using LazyCache;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Models.Generic.Api;
using Gallerel.WebClientCore.Extensions;

using Polly;
using Collection_Json = Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebClientCore.ApiControllers;

/// <summary>
/// The catch-all {**segments} parameter keeps slashes, so for api/SharedAssets/42/File
/// apiController is SharedAssets and segments is 42/File. Every action here requires the
/// Authenticated policy.
/// </summary>
[ApiController]
[Route("api/{apiController}/{**segments}")]
[Authorize(Policy = "Authenticated")]
public class RouteController : ControllerBase
{
    /// <summary>
    /// Source of the named WebApiClient client; every upstream call in this controller creates its
    /// client from here rather than holding one.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ILogger<RouteController> _logger;
    /// <summary>
    /// Application cache shared with other code; Put removes entries from it so that later reads
    /// rebuild them from current settings.
    /// </summary>
    private readonly IAppCache _cache;

    public RouteController(IHttpClientFactory httpClientFactory, ILogger<RouteController> logger, IAppCache cache)
    {
        _httpClientFactory = httpClientFactory;
        _logger = logger;
        _cache = cache;
    }

    // GET api/{apiController}/{*segments}
    [HttpGet]
    public async Task<IActionResult> Get(string apiController, string? segments)
    {
        // Binary icon requests: /api/icons/{azure|mermaid|custom|resolve...}
        // are routed through our own Web API client so every icon read carries the
        // configured API credentials. The bytes are piped back to the browser.
        if (IsBinaryIconRequest(apiController, segments))
        {
            // Checked before the shared-asset and export rules, so an icons path is never treated
            // as an export even if it ends in .zip.
            return await GetBinaryIconResponseAsync();
        }

        // Forward GET for shared-asset download endpoints (File, Thumbnail):
        //   api/SharedAssets/{id}/File
        //   api/SharedAssets/{id}/Thumbnail
        // The bytes are forwarded as-is; thumbnails also carry the upstream cache headers.
        if (IsBinarySharedAssetFileRequest(apiController, segments))
        {
            // Only the Thumbnail variant passes forwardCacheControl, so File downloads never get a
            // Cache-Control header copied from upstream.
            return await ForwardBinaryAsync(HttpMethod.Get, forwardCacheControl: IsSharedAssetThumbnailRequest(segments));
        }

        // GET endpoints that must return raw bytes (Excel exports etc.).
        // Detected by repository convention: any path ending in ".zip" or "Bulk/Export"
        // returns a ZIP/binary payload. Other GETs remain JSON-proxied unchanged.
        if (IsBinaryExportRequest(segments))
        {
            // No body is passed, so ForwardBinaryAsync sends a bare GET; a path such as
            // Orders/Export.zip lands here, while Orders/Export does not.
            return await ForwardBinaryAsync(HttpMethod.Get);
        }

        // All remaining GETs take the text pipeline; the tuple carries the body, the upstream
        // status and the X-prefixed headers.
        var (data, statusCode, headers) = await GetApiData();

        if (headers != null)
        {
            foreach (var (key, value) in headers)
            {
                // Headers.Add is used, so each forwarded name must not already be present on the
                // response.
                Response.Headers.Add(key, value);
            }
        }

        // The upstream status is kept even on errors, so a 404 or 500 from the Web API reaches the
        // browser with its original body text.
        return AsRawJsonResult(data, statusCode);
    }

    // HEAD api/{apiController}/{*segments}
    // Forwards a HEAD request to the Web API and returns only the status code
    // and the X-* headers, without a body.
    [HttpHead]
    public async Task<IActionResult> Head(string apiController, string? segments)
    {
        // Only the status and the X-headers are used; the body string from ApiData is discarded.
        var (_, statusCode, headers) = await HeadApiData();

        if (headers != null)
        {
            foreach (var (key, value) in headers)
            {
                Response.Headers.Add(key, value);
            }
        }

        // StatusCode(int) writes no body, which is what a HEAD response needs.
        return StatusCode((int)statusCode);
    }

    /// <summary>
    /// Returns the body verbatim, choosing a content type that mirrors what the
    /// upstream Web API returns. JSON-looking bodies (starting with { or [) are
    /// declared as application/json so the browser sees the same content-type as
    /// a direct upstream call.
    /// Non-JSON bodies (empty, raw text) are served as text/plain.
    /// </summary>
    private static ContentResult AsRawJsonResult(string body, System.Net.HttpStatusCode statusCode)
    {
        var trimmed = body?.TrimStart();
        // Leading whitespace is skipped before the first-character test: "  [1,2]" is declared as
        // JSON, while "OK" or an empty body is text/plain. A null body gives a null trimmed value
        // and is therefore also text/plain.
        var isJson = trimmed is { Length: > 0 } && (trimmed[0] == '{' || trimmed[0] == '[');

        return new ContentResult
        {
            Content = body,
            ContentType = isJson ? "application/json; charset=utf-8" : "text/plain; charset=utf-8",
            StatusCode = (int)statusCode,
        };
    }

    private static bool IsBinaryIconRequest(string apiController, string segments)
    {
        // The controller name is compared case-insensitively, so Icons and ICONS both qualify.
        if (!apiController.Equals("icons", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(segments))
        {
            return false;
        }

        // The first three prefixes require a trailing slash, but resolve does not, so resolve,
        // resolve/x and resolveAll all match.
        return segments.StartsWith("azure/", StringComparison.OrdinalIgnoreCase) ||
            segments.StartsWith("mermaid/", StringComparison.OrdinalIgnoreCase) ||
            segments.StartsWith("custom/", StringComparison.OrdinalIgnoreCase) ||
            segments.StartsWith("resolve", StringComparison.OrdinalIgnoreCase);
    }

    // Matches shared-asset download endpoints: {id}/File or {id}/Thumbnail.
    private static bool IsBinarySharedAssetFileRequest(string apiController, string segments)
    {
        if (!apiController.Equals("SharedAssets", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // A null segments value, meaning the path stops at the controller, never matches. The
        // suffix test ignores case, so 7/file counts as a file download.
        return segments != null &&
            (segments.EndsWith("/File", StringComparison.OrdinalIgnoreCase) ||
             segments.EndsWith("/Thumbnail", StringComparison.OrdinalIgnoreCase));
    }

    private static bool IsSharedAssetThumbnailRequest(string segments) =>
        segments != null && segments.EndsWith("/Thumbnail", StringComparison.OrdinalIgnoreCase);

    private async Task<IActionResult> GetBinaryIconResponseAsync()
    {
        // The upstream target is derived from the incoming request, and the response is disposed
        // when the method returns, after its bytes have been read.
        var requestUri = Request.GetWebApiRequestTarget();

        var httpClient = _httpClientFactory.CreateClient("WebApiClient");

        using var response = await httpClient.GetAsync(requestUri);

        // Carry through any X-* headers the upstream may set (rate-limits etc.).
        foreach (var (key, values) in response.Headers)
        {
            // Only names whose first character is an uppercase X are copied, so lowercase x- names
            // are skipped. When a header has several non-blank values, the indexer assignment
            // leaves only the last one.
            if (key[0] != 'X')
            {
                continue;
            }

            foreach (var value in values)
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    Response.Headers[key] = value;
                }
            }
        }

        var contentType = response.Content.Headers.ContentType?.ToString();

        // The body is read before the status check so the same bytes can serve either as file
        // content or as error text.
        var contents = await response.Content.ReadAsByteArrayAsync();

        if (!response.IsSuccessStatusCode)
        {
            // Bubble up upstream error status (typically 404 for unknown icon names).
            var errorText = System.Text.Encoding.UTF8.GetString(contents);

            // Error bytes are decoded as UTF-8 and returned as text with the upstream status, e.g.
            // 404 with the Web API's message.
            return StatusCode((int)response.StatusCode, errorText);
        }

        if (string.IsNullOrWhiteSpace(contentType))
        {
            // A response without a content type is labelled as SVG.
            contentType = "image/svg+xml";
        }

        // Apply-everywhere rule: no MIME sniffing, no embedding.
        Gallerel.Libraries.AspNetCore.Helpers.UntrustedContentHeaders.ApplyToFile(Response, contentType);

        // No download name is given here, unlike ForwardBinaryAsync when upstream supplies one.
        return File(contents, contentType);
    }

    // Matches ZIP/Excel export endpoints across all Web API modules per the
    // convention: /{entity}/Bulk/Export.zip or /{entity}/Export.zip.
    private static bool IsBinaryExportRequest(string segments)
    {
        if (segments == null)
        {
            return false;
        }

        // Only the end of the path is checked, so Bulk/Export.zip matches the first test and
        // Bulk/Export matches the second. Query strings are not part of segments and cannot affect
        // the match.
        return segments.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)
            || segments.EndsWith("Bulk/Export", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Forwards the current request to the Web API and returns the binary response
    /// to the browser without parsing. Used for export downloads and shared-asset files.
    /// When <paramref name="jsonBody"/> is supplied it is sent as application/json;
    /// otherwise no body is attached (suitable for GET endpoints).
    /// </summary>
    private async Task<IActionResult> ForwardBinaryAsync(HttpMethod method, string jsonBody = null, bool forwardCacheControl = false)
    {
        var requestUri = Request.GetWebApiRequestTarget();

        var httpClient = _httpClientFactory.CreateClient("WebApiClient");

        // An explicit HttpRequestMessage lets one helper cover both GET and POST; the request and
        // the response are both disposed at method end.
        using var upstreamRequest = new HttpRequestMessage(method, requestUri);

        if (jsonBody != null)
        {
            // Null means no content at all. An empty string still sends an empty JSON-typed body,
            // which is what the POST export path does when the browser sent nothing.
            upstreamRequest.Content = new StringContent(jsonBody, System.Text.Encoding.UTF8, "application/json");
        }

        using var response = await httpClient.SendAsync(upstreamRequest);

        if (!response.IsSuccessStatusCode)
        {
            var errorText = await response.Content.ReadAsStringAsync();
            // Failures are returned as text with the upstream status instead of as a file, so no
            // download starts on error.
            return StatusCode((int)response.StatusCode, errorText);
        }

        // Forward upstream Cache-Control for shared-asset thumbnails.
        // A 'public' directive is flipped to 'private' to keep the benefit of the
        // browser cache for the same user while preventing shared caches from
        // serving the bytes.
        if (forwardCacheControl)
        {
            // Runs before File() so that the header is already on the response when MVC writes it.
            ApplyUpstreamCacheControl(response);
        }

        // A missing upstream content type falls back to application/octet-stream.
        var contentType = response.Content.Headers.ContentType?.ToString() ?? "application/octet-stream";

        var contents = await response.Content.ReadAsByteArrayAsync();

        // Surrounding quotes are stripped from the Content-Disposition name, so "report.zip" in
        // quotes becomes report.zip. When no name is present, the value stays null.
        var fileName = response.Content.Headers.ContentDisposition?.FileName?.Trim('"');

        // Apply-everywhere rule: no MIME sniffing for proxied binaries.
        Gallerel.Libraries.AspNetCore.Helpers.UntrustedContentHeaders.ApplyToFile(Response, contentType);

        // The overload with a name marks the response as an attachment under that name; without
        // one, the bytes go out with no download name.
        return fileName != null ? File(contents, contentType, fileName) : File(contents, contentType);
    }

    /// <summary>
    /// Mirrors the upstream Cache-Control header onto the outbound response,
    /// but swaps 'public' for 'private' so CDNs/proxies/other users' browsers
    /// can never serve the cached bytes without presenting Gallerel credentials.
    /// <para>
    /// 'private' keeps the browser's per-user cache (repeated loads within the TTL
    /// are free) while forbidding any intermediate cache from serving the bytes.
    /// </para>
    /// </summary>
    private void ApplyUpstreamCacheControl(HttpResponseMessage response)
    {
        // The upstream header object is edited in place. It belongs to the response the caller
        // disposes, so the change does not leak elsewhere.
        var upstream = response.Headers.CacheControl;

        if (upstream is null)
        {
            return;
        }

        // Other directives such as max-age are kept, so public with max-age=600 goes out as
        // private with max-age=600. A header that is already private or no-store is copied
        // unchanged.
        if (upstream.Public)
        {
            upstream.Public = false;
            upstream.Private = true;
        }

        Response.Headers.CacheControl = upstream.ToString();
    }

    // PUT api/{apiController}/{*segments}
    [HttpPut]
    public async Task<IActionResult> Put(string apiController, string? segments)
    {
        // The body is read as text; a failed read is passed on rather than forwarded as empty.
        var body = await TryGetBody();

        var (data, statusCode, headers) = await PutApiData(body);

        if (headers != null)
        {
            foreach (var (key, value) in headers)
            {
                Response.Headers.Add(key, value);
            }
        }

        // Clear cached application features on application setting changes.
        _cache.Remove("GallerelFeaturesHelper");

        // Clear the cached body-hiding toggle so the change becomes visible immediately.
        if (string.Equals(apiController, "systemParameters", StringComparison.OrdinalIgnoreCase))
        {
            // Only the systemParameters controller also drops this key. The features entry above
            // is removed on every PUT, whatever the controller or upstream status, so even a
            // failed PUT clears it.
            _cache.Remove(Gallerel.Libraries.Core.SystemParameterKeys.HideAdditionalFieldValuesInLogViews);
        }

        return AsRawJsonResult(data, statusCode);
    }


    // POST api/{apiController}/{*segments}
    [HttpPost]
    [RequestSizeLimit(10 * 1024 * 1024)] // 10 MB — multipart file uploads (LIME shared assets).
    public async Task<IActionResult> Post(string apiController, string? segments)
    {
        // Multipart form data forwarding (LIME shared-asset uploads). Keeps the JSON path
        // untouched; only requests with a multipart Content-Type take this branch.
        if (Request.ContentType != null && Request.ContentType.Contains("multipart/form-data", StringComparison.OrdinalIgnoreCase))
        {
            // Checked before the export rule, so a multipart POST to a .zip path is forwarded as
            // an upload and answered as text.
            return await ForwardMultipartPostAsync();
        }

        // POST endpoints that return a ZIP/binary stream: same rule as GET.
        if (IsBinaryExportRequest(segments))
        {
            var body = await TryGetBody();
            // The JSON body goes along with the export request, and the result comes back as a
            // file rather than through AsRawJsonResult.
            return await ForwardBinaryAsync(HttpMethod.Post, jsonBody: body);
        }

        var jsonBody = await TryGetBody();

        // Ordinary POSTs, including the long-running list checked inside ApiData, go through the
        // shared text pipeline.
        var (data, statusCode, headers) = await PostApiData(jsonBody);

        if (headers != null)
        {
            foreach (var (key, value) in headers)
            {
                Response.Headers.Add(key, value);
            }
        }

        return AsRawJsonResult(data, statusCode);
    }

    // DELETE api/{apiController}/{*segments}
    [HttpDelete]
    public async Task<IActionResult> Delete(string apiController, string? segments)
    {
        var body = await TryGetBody();

        var (data, statusCode, headers) = await DeleteApiData(body);

        if (headers != null)
        {
            foreach (var (key, value) in headers)
            {
                Response.Headers.Add(key, value);
            }
        }

        return AsRawJsonResult(data, statusCode);
    }

    // PATCH api/{apiController}/{*segments}
    [HttpPatch]
    public async Task<IActionResult> Patch(string apiController, string? segments)
    {
        var body = await TryGetBody();

        var (data, statusCode, headers) = await PatchApiData(body);

        if (headers != null)
        {
            foreach (var (key, value) in headers)
            {
                Response.Headers.Add(key, value);
            }
        }

        return AsRawJsonResult(data, statusCode);
    }

    // OPTIONS api/{apiController}/{*segments}
    [HttpOptions]
    public IActionResult Options()
    {
        // Answers every OPTIONS request locally without contacting the Web API, adding the
        // wildcard origin header to the 200 response.
        Response.Headers.Add("Access-Control-Allow-Origin", "*");

        // Return 200 OK for CORS preflight requests
        return Ok();
    }

    /// <summary>
    /// NonAction keeps these public helpers from being matched as routes by MVC.
    /// </summary>
    [NonAction]
    public async Task<(string, System.Net.HttpStatusCode, Dictionary<string, string>)> GetApiData(string requestUri)
    {
        // This overload appends the incoming query string itself, so Items plus ?page=2 becomes
        // Items?page=2. The other overloads take their target from GetWebApiRequestTarget instead.
        if (Request.QueryString.HasValue)
        {
            requestUri += Request.QueryString.Value;
        }

        return await ApiData(requestUri, null, "GET");
    }

    [NonAction]
    public async Task<(string, System.Net.HttpStatusCode, Dictionary<string, string>)> GetApiData()
    {
        return await ApiData(null, "GET");
    }

    [NonAction]
    public async Task<(string, System.Net.HttpStatusCode, Dictionary<string, string>)> HeadApiData()
    {
        return await ApiData(null, "HEAD");
    }

    [NonAction]
    public async Task<(string, System.Net.HttpStatusCode, Dictionary<string, string>)> PutApiData(string putData)
    {
        return await ApiData(putData, "PUT");
    }

    [NonAction]
    public async Task<(string, System.Net.HttpStatusCode, Dictionary<string, string>)> PostApiData(string postData)
    {
        return await ApiData(postData, "POST");
    }

    [NonAction]
    public async Task<(string, System.Net.HttpStatusCode, Dictionary<string, string>)> DeleteApiData(string deleteData)
    {
        return await ApiData(deleteData, "DELETE");
    }

    [NonAction]
    public async Task<(string, System.Net.HttpStatusCode, Dictionary<string, string>)> PatchApiData(string patchData)
    {
        return await ApiData(patchData, "PATCH");
    }

    private async Task<(string, System.Net.HttpStatusCode, Dictionary<string, string>)> ApiData(string data, string method)
    {
        // The target is computed once from the current request and then used for both the
        // long-running check and the send.
        var requestUri = Request.GetWebApiRequestTarget();

        return await ApiData(requestUri, data, method);
    }

    private async Task<(string, System.Net.HttpStatusCode, Dictionary<string, string>)> ApiData(string requestUri, string data, string method)
    {
        var statusCode = System.Net.HttpStatusCode.OK;
        // A fresh dictionary on every call, so callers never receive null headers from this
        // method.
        var outHeaders = new Dictionary<string, string>();

        var httpClient = _httpClientFactory.CreateClient("WebApiClient");

        HttpResponseMessage response = null;

        try
        {
            // Only POSTs to the listed paths take the long-running branch; every other call uses
            // the client's configured pipeline unchanged.
            if (IsLongRunningRequest(method, requestUri))
            {
                // Override the standard per-attempt timeout for long-running operations.
                response = await SendLongRunningAsync(httpClient, requestUri, data);
            }
            else
            {
                // Method names must be exact uppercase strings. Anything else throws
                // ArgumentOutOfRangeException, which the catch below logs and rethrows.
                response = method switch
                {
                    "GET" => await httpClient.GetAsync(requestUri),
                    // HEAD: return response headers without a body — used to check existence or ETag/Last-Modified-Date.
                    "HEAD" => await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Head, requestUri), HttpCompletionOption.ResponseHeadersRead),
                    "PUT" => await httpClient.PutAsync(requestUri, new StringContent(data, Encoding.UTF8, "application/json")),
                    "POST" => await httpClient.PostAsync(requestUri, new StringContent(data, Encoding.UTF8, "application/json")),
                    "DELETE" => await httpClient.DeleteAsync(requestUri),
                    "PATCH" => await httpClient.PatchAsync(requestUri, new StringContent(data, Encoding.UTF8, "application/json")),
                    _ => throw new ArgumentOutOfRangeException(nameof(method)),
                };
            }

            // Uses the same uppercase-X rule as the icon path. The last non-blank value of each
            // header is kept in outHeaders for the action method to copy onto the response.
            foreach (var (key, values) in response.Headers)
            {
                if (key[0] != 'X')
                {
                    continue;
                }

                foreach (var value in values)
                {
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        outHeaders[key] = value;
                    }
                }
            }

            // Non-success statuses are not exceptions here; they are logged and then passed
            // through together with the body.
            statusCode = response.StatusCode;
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError("RouteController upstream {Method} {RequestUri} returned {StatusCode}",
                    method, requestUri, (int)statusCode);
            }
        }
        catch (Exception ex)
        {
            // Timeouts from the resilience pipeline and cancellations from HttpClient both become
            // a 504 with a Collection+JSON error document. The method returns before any body is
            // read.
            if (ex is Polly.Timeout.TimeoutRejectedException or TaskCanceledException)
            {
                statusCode = System.Net.HttpStatusCode.GatewayTimeout;

                var apiError = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error
                {
                    Code = "504",
                    Title = "Timeout",
                    Message = "An error occurred while communicating with the Web API.\r\n The operation took too long to complete.\r\n The request timed out."
                };

                List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error> particulars = null;

                // The exception message becomes a single item in the document, and only when it is
                // non-blank.
                if (!string.IsNullOrWhiteSpace(ex.Message))
                {
                    particulars =
                    [
                        new()
                        {
                            Title = "Exception",
                            Message = ex.Message
                        }
                    ];
                }

                return (Newtonsoft.Json.JsonConvert.SerializeObject(CreateApiCollection(apiError, particulars)), statusCode, outHeaders);
            }
            else if (ex is HttpRequestException httpEx)
            {
                // A request failure keeps the status carried by the exception or falls back to
                // 500. Execution then continues to the body read below with no response.
                statusCode = httpEx.StatusCode ?? System.Net.HttpStatusCode.InternalServerError;
            }
            else
            {
                // For security reasons, do not pass the exception to the client. Always log it in the Web API and=or WebClient if possible to aid in troubleshooting.
                _logger.LogError(ex, "RouteController Not handled exception");
                // Any other exception is logged and rethrown unchanged, so the ASP.NET Core
                // pipeline decides the outcome.
                throw;
            }
        }

        System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("UTF-8");

        try
        {
            // With no response, the awaited value is null and the read throws. The catch then
            // returns an empty body with the status chosen above, e.g. 500 after a failed
            // connection.
            var stream = await response?.Content?.ReadAsStreamAsync();

            using (StreamReader loResponseStream = new StreamReader(stream, encoding))
            {
                var responseString = await loResponseStream.ReadToEndAsync();

                return (responseString, statusCode, outHeaders);
            }
        }
        catch (Exception ex)
        {
            // For security reasons, do not pass the exception to the client. Always log it in the Web API and=or WebClient if possible to aid in troubleshooting.
            _logger.LogError(ex, "RouteController Not handled exception");

            // Read failures are logged but never surfaced: the caller still gets the upstream
            // status and headers, with an empty body.
            return (string.Empty, statusCode, outHeaders);
        }
        finally
        {
            response?.RequestMessage?.Dispose();
            response?.Dispose();
        }
    }

    /// <summary>
    /// Per-attempt timeout applied to requests that are known to run for a long time.
    /// </summary>
    internal static readonly TimeSpan LongRunningRequestTimeout = TimeSpan.FromMinutes(15);

    /// <summary>
    /// The POST endpoints that can exceed the standard per-attempt resilience timeout.
    /// Add new paths here when introducing a long-running Web API operation.
    /// </summary>
    private static readonly string[] LongRunningPostPaths =
    [
        "api/C4/BizTalk/generate",
        "api/C4/BizTalk/articles/generate",
        // Preview and explicit refresh can also be long-running; the same override applies.
        "api/C4/BizTalk/articles/preview",
        "api/C4/BizTalk/articles/refresh"
    ];

    /// <summary>
    /// Returns <c>true</c> for POST requests to endpoints known to exceed the standard resilience timeout.
    /// Matching is case-insensitive and ignores query strings.
    /// </summary>
    public static bool IsLongRunningRequest(string method, string requestUri)
    {
        // The method compare is ordinal, so only uppercase POST qualifies, and a null or empty URI
        // never does.
        if (!string.Equals(method, "POST", StringComparison.Ordinal) || string.IsNullOrEmpty(requestUri))
        {
            return false;
        }

        // Everything from the first ? onward is cut off and leading slashes are trimmed. A listed
        // path written with a leading slash, different letter case and ?draft=true therefore
        // reduces to the bare path and still matches.
        var path = requestUri.Split('?')[0].TrimStart('/');

        // Paths must match in full. A trailing slash or an extra segment, such as a generate path
        // followed by /2, is not treated as long-running.
        return LongRunningPostPaths.Any(longRunningPath => path.Equals(longRunningPath, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Sends a POST with <see cref="LongRunningRequestTimeout"/> as the per-attempt resilience timeout.
    /// The timeout is passed through the resilience context of the request.
    /// </summary>
    private static async Task<HttpResponseMessage> SendLongRunningAsync(HttpClient httpClient, string requestUri, string data)
    {
        // Contexts come from a shared pool and must be given back. The finally returns this one
        // only after SendAsync has completed, because the request holds it until then.
        var context = ResilienceContextPool.Shared.Get(CancellationToken.None);
        // The fifteen-minute value is stored under RequestTimeoutKey on this context, so it
        // affects only this request and leaves the client's other calls unchanged.
        context.Properties.Set(Microsoft.Extensions.Hosting.Extensions.RequestTimeoutKey, LongRunningRequestTimeout);

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = new StringContent(data, Encoding.UTF8, "application/json")
            };
            // Attaching the context must happen before sending; without it the request runs under
            // the normal per-attempt timeout.
            request.SetResilienceContext(context);

            // The request message is disposed when the method exits, but the returned response
            // remains the caller's to read.
            return await httpClient.SendAsync(request);
        }
        finally
        {
            ResilienceContextPool.Shared.Return(context);
        }
    }

    private Collection_Json.ApiCollection CreateApiCollection(Collection_Json.Error error, List<Collection_Json.Error> particulars = null)
    {
        // Get the version of the Gallerel.WebClientCore assembly.
        var assembly = System.Reflection.Assembly.GetAssembly(typeof(RouteController));

        // The version is read from the file version resource of the assembly at its location on
        // disk.
        var fileVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);

        var version = fileVersion.FileVersion;

        List<Collection_Json.Item> items = null;

        // Items stays null, not an empty list, when particulars is null or empty.
        if (particulars?.Count > 0)
        {
            items = particulars.Select(p => new Collection_Json.Item
            {
                Data = p
            }).ToList();
        }

        // Href records the incoming request so the error document shows which call timed out.
        var apiCollection = new Collection_Json.ApiCollection
        {
            Collection = new Collection_Json.Collection
            {
                Error = error,
                Href = HttpContext.GetRequestUri(),
                Version = version,
                Items = items
            }
        };

        return apiCollection;
    }

    // Forwards multipart/form-data POST (upload) to the Web API, preserving the
    // file stream and text form fields. Used by the LIME shared-asset upload UI.
    private async Task<IActionResult> ForwardMultipartPostAsync()
    {
        var requestUri = Request.GetWebApiRequestTarget();
        var httpClient = _httpClientFactory.CreateClient("WebApiClient");

        // The form is rebuilt rather than copied as raw bytes, so the outgoing multipart body gets
        // its own boundary.
        using var content = new MultipartFormDataContent();

        // Copy non-file form fields.
        foreach (var formField in Request.Form)
        {
            // A multi-valued field is joined by StringValues.ToString into one comma-separated
            // part under the same name.
            content.Add(new StringContent(formField.Value.ToString()), formField.Key);
        }

        // Copy uploaded files (originalFileName + ContentType are preserved for the API).
        foreach (var formFile in Request.Form.Files)
        {
            // Each file streams from the uploaded form file; a missing content type becomes
            // application/octet-stream.
            var streamContent = new StreamContent(formFile.OpenReadStream());
            streamContent.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(
                formFile.ContentType ?? "application/octet-stream");
            // The field name and the original file name are kept, so the Web API sees the same
            // form layout as the browser sent.
            content.Add(streamContent, formFile.Name, formFile.FileName);
        }

        // Uses the client's configured pipeline. The reply is always handled as text through
        // AsRawJsonResult, keeping the upstream status.
        using var response = await httpClient.PostAsync(requestUri, content);
        var body = await response.Content.ReadAsStringAsync();

        return AsRawJsonResult(body, response.StatusCode);
    }

    private async Task<string> TryGetBody()
    {
        System.Text.Encoding encoding = System.Text.Encoding.GetEncoding("UTF-8");

        string data = "";

        try
        {
            // The body stream is read once from its current position; any failure while reading
            // is passed on to the caller.
            var reader = new StreamReader(HttpContext.Request.Body, encoding);
            data = await reader.ReadToEndAsync();
        }
        catch (Exception)
        {
            // Read failures are passed on for PUT, POST, DELETE and PATCH.
            throw;
        }

        // Callers get an empty string rather than null, so the StringContent built for PUT, POST
        // and PATCH always has text to wrap.
        return data;
    }


}
