using System.Net.Mime;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.ServiceDefaults.Constants;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Processes;
using ProductSecurity = Gallerel.Libraries.Models.Generic.ProductSecurity;

namespace Gallerel.WebClientCore.Controllers;

/// <summary>
/// Methods for viewing and downloading messages
/// </summary>
[GallerelActivePart(ProductSecurity.IntegrationManager.IntegrationManagerLight.Enabled)]
[Authorize(Policy = "Authenticated")]
public class MessageController : Controller
{
    internal const string BomHeader = "Gallerel-Bom";
    private readonly ILogger<MessageController> _logger;
    private readonly IAppCache _cache;
    private readonly GetDataService _getDataService;
    private readonly DownloadHandler _downloadHandler;

    internal readonly HashSet<string> knownTypes = new HashSet<string>
    {
        "audio/x-aiff",
        "audio/basic",
        "audio/mid",
        "audio/wav",
        "image/gif",
        "image/jpeg",
        "image/pjpeg",
        "image/png",
        "image/x-png",
        "image/tiff",
        "image/bmp",
        "image/x-xbitmap",
        "image/x-jg",
        "image/x-emf",
        "image/x-wmf",
        "video/avi",
        "video/mpeg",
        "application/pdf",
        "application/x-compressed",
        "application/x-zip-compressed",
        "application/x-gzip-compressed",
        "application/rar"
    };

    private static readonly Newtonsoft.Json.JsonSerializerSettings _jsonSerializerSettings =
        new()
        {
            DateParseHandling = Newtonsoft.Json.DateParseHandling.DateTimeOffset,
            DateFormatHandling = Newtonsoft.Json.DateFormatHandling.IsoDateFormat,
            DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Utc,
            ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
        };

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageController" /> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="cache">The cache.</param>
    /// <param name="getDataService">The get data service.</param>
    /// <param name="downloadHandler">The download handler.</param>
    public MessageController(ILogger<MessageController> logger, IAppCache cache,
        GetDataService getDataService, DownloadHandler downloadHandler)
    {
        _logger = logger;
        _cache = cache;
        _getDataService = getDataService;
        _downloadHandler = downloadHandler;
    }

    /// <summary>
    /// Downloads the selected logevent..
    /// </summary>
    /// <param name="logViewId">LogView Connection Id</param>
    /// <param name="logDatabaseId">LogDatabase Id</param>
    /// <param name="eventId">EventId to retrieve.</param>
    /// <param name="messageId">MesssageId to retrieve</param>
    /// <param name="messageEncodingType">Type of message encoding to use, if not specified the message will use
    /// the encoding from the source database the event came from</param>
    /// <param name="targetMessageEncodingType">Specifies the message encoding of the message sent to the client</param>
    /// <param name="bodyId">Specifies what Body to retrieve</param>
    /// <returns>HTTP/200 with events</returns>
    [HttpGet]
    public async Task<ActionResult> DownloadAsync(int logViewId, int logDatabaseId, Guid? eventId = null,
        Guid? messageId = null, int? messageEncodingType = null, int? targetMessageEncodingType = null,
        int bodyId = 0)
    {
        string cmd = null;

        if (eventId.HasValue)
        {
            cmd = $"api/LogEvents/Body?logViewId={logViewId}&eventId={eventId.Value}&logDatabaseId={logDatabaseId}";
        }
        else if (messageId.HasValue)
        {
            cmd = $"api/LogEvents/Body?logViewId={logViewId}&messageId={messageId.Value}&logDatabaseId={logDatabaseId}";
        }
        try
        {
            // The check is inside the try block, so a missing id is reported through the 500
            // partial view rather than as an unhandled exception.
            if (cmd == null)
            {
                throw new Exception("EventId or MessageId must be used");
            }

            // The bodyId is added only after the null check, so a request with neither id never
            // reaches the data service.
            cmd = $"{cmd}&bodyId={bodyId}";

            if (messageEncodingType.HasValue)
            {
                cmd = $"{cmd}&messageEncodingType={messageEncodingType}";
            }

            if (targetMessageEncodingType.HasValue)
            {
                cmd = $"{cmd}&targetMessageEncodingType={targetMessageEncodingType}";
            }

            (var contentType, var downloadName, var id, var fileStream) = await _getDataService.GetDataAsStreamAsync(cmd);

            // Append WebName to ContentType if targetMessageEncodingType is set
            if (targetMessageEncodingType.HasValue && !string.IsNullOrEmpty(contentType))
            {
                // Update content-type header with actual encoding type used
                contentType += "; charset=" +
                               MessageEncodingManager.GetEncoding((MessageEncodingType)
                                   targetMessageEncodingType.Value).WebName;
            }

            // Return as download
            return File(fileStream, contentType, downloadName);
        }
        catch (System.Net.Http.HttpRequestException httpEx)
        {
            _logger.LogError(httpEx, "Error downloading message");

            (var viewName, var model) = httpEx.CreatePartialViewErrorFromWebException(true, new List<string>
                                            {
                                                GetWebApiUri(cmd)
                                            });

            return PartialView(viewName, model);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error downloading message");

            var errorViewModel = ex.CreatePartialViewError500FromException(
                true, "Error downloading message", new List<string>
                                                   {
                                                       GetWebApiUri(cmd)
                                                   });

            return PartialView("Error/500", errorViewModel);
        }
    }

    /// <summary>
    /// Downloads the batch.
    /// </summary>
    /// <param name="downloadId">The download identifier.</param>
    /// <returns>A ActionResult.</returns>
    [HttpGet]
    public async Task<ActionResult> DownloadBatchAsync(string downloadId)
    {
        var cacheHelper = new Cache();
        // Batches are added with a 60 second lifetime in DownloadSelectedAsync, so a late or
        // reused id ends up in the 404 partial view.
        var cached = cacheHelper.Get(downloadId);
        var downloadBatch = cached as DownloadBatch;

        if (downloadBatch == null)
        {
            ViewBag.Message =
                $"The download with id '{downloadId}' could not be found, or more than 60 seconds have passed";

            ViewBag.StatusCode = 404;
            Response.StatusCode = 404;

            // ReSharper disable once Mvc.PartialViewNotResolved
            return PartialView("Error/404");
        }

        var action = downloadBatch.Type;

        // Type 1 downloads the message bodies and type -1 exports the events. Any other value
        // throws outside a try block, so the error is not turned into an error view here.
        var downloadResult = action == 1
            ? await _downloadHandler.DownloadAsync(downloadBatch)
            : action == -1
                ? await _downloadHandler.ExportEventsAsync(downloadBatch)
                : throw new NotSupportedException($"Download type '{action}' is not supported");

        return downloadResult;
    }

    /// <summary>
    /// Export event to CSV
    /// </summary>
    /// <param name="logViewId">LogView Connection Id</param>
    /// <param name="logDatabaseId">LogDatabase Id</param>
    /// <param name="eventId">EventId to export.</param>
    /// <returns>HTTP/200 with events</returns>
    [HttpGet]
    public async Task<ActionResult> ExportEvent(int logViewId, int logDatabaseId, Guid eventId)
    {
        try
        {
            var downloadBatch = new DownloadBatch
            {
                LogView = new LogView
                {
                    LogViewId = logViewId
                },
                Messages = new List<EventItem>
                {
                    new(eventId, logDatabaseId)
                }
            };

            return await _downloadHandler.ExportEventsAsync(downloadBatch);
        }
        catch (System.Net.Http.HttpRequestException httpEx)
        {
            _logger.LogError(httpEx, "Error downloading message");

            (var viewName, var model) = httpEx.CreatePartialViewErrorFromWebException(true, new List<string>());

            return PartialView(viewName, model);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error downloading message");

            var errorViewModel = ex.CreatePartialViewError500FromException(
                true, "Error downloading message", new List<string>());

            return PartialView("Error/500", errorViewModel);
        }
    }

    /// <summary>
    /// Downloads the selected.
    /// </summary>
    /// <param name="logViewId">The log view identifier.</param>
    /// <param name="type">Type of DownloadBatch</param>
    /// <param name="useOriginalFilenames">Must be checked</param>
    /// <returns>A Task&lt;IActionResult&gt; representing the asynchronous operation.</returns>
    [HttpPost]
    public async Task<ActionResult> DownloadSelectedAsync(int logViewId, int type = 1,
        bool? useOriginalFilenames = null)
    {
        try
        {
            var logView = (await _getDataService.GetDataInApiCollection(
                $"api/logViews/{logViewId}",
                _jsonSerializerSettings)).ToObject<LogView>();

            var encoding = Encoding.GetEncoding("UTF-8");

            var json = "";

            var reader = new StreamReader(Request.Body, encoding);

            // A failed body read is ignored and leaves an empty string, which the JSON conversion
            // turns into a null message list.
            try
            {
                json = await reader.ReadToEndAsync();
            }
            catch (Exception)
            {
            }

            var messages = Newtonsoft.Json.JsonConvert.DeserializeObject<List<EventItem>>(json);

            var cacheHelper = new Cache();
            var guid = Guid.NewGuid().ToString();

            var downloadBatch = new DownloadBatch
            {
                Messages = messages,
                LogView = logView,
                Type = type,
                UseOriginalFilenames = useOriginalFilenames.GetValueOrDefault(true)
            };

            // Add download, valid for 60 seconds and then deleted.
            cacheHelper.Add(guid, downloadBatch, CachePriority.Default, 60);

            // Get Uri
            var baseUri = HttpExtensions.GetBaseRequestUri(HttpContext).ToString();

            // Build model - client will use to download call
            var localModel = new ApiCollection
            {
                Collection = new Collection
                {
                    Href = HttpExtensions.GetRequestUri(HttpContext),
                    Items = new List<Item>()
                }
            };

            var item = new Item
            {
                Href = new Uri($"{baseUri}Message/DownloadBatch?downloadId={guid}")
            };

            localModel.Collection.Items.Add(item);

            // Return JSON - client will call item.href
            return Json(localModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error downloading messages");

            var errorViewModel = ex.CreatePartialViewError500FromException(
                true, "Error downloading messages", new List<string>
                                                    {
                                                        GetWebApiUri($"api/logViews/{logViewId}")
                                                    });

            return PartialView("Error/500", errorViewModel);
        }
    }

    /// <summary>
    /// Finds the and return message to client.
    /// May return a file if content type is recogniced.
    /// </summary>
    /// <param name="logViewId">LogView connection Id</param>
    /// <param name="messageId">Message ID to view</param>
    /// <param name="stylesheetId">(Optional) Specifies the stylesheet to apply on message</param>
    /// <param name="messageEncodingType">Type of message encoding to use</param>
    /// <param name="prettyPrint">if set to <c>true</c> [pretty print].</param>
    /// <param name="raw">if set to <c>true</c> the content is returned as is, without the view.</param>
    /// <param name="bodyId">(Optional) BodyId = -1 means stylesheets result body will be used</param>
    /// <returns>An interface</returns>
    public async Task<ActionResult> FindAndViewAsync(int logViewId, Guid messageId, int? stylesheetId = null,
        int? messageEncodingType = null, bool prettyPrint = false, bool raw = false, int bodyId = 0)
    {
        var actionResult = await InternalView(logViewId, messageId, null, stylesheetId, messageEncodingType,
            prettyPrint, raw, bodyId);

        return actionResult;
    }

    /// <summary>
    /// Return Event or Message to client.
    /// May return a file if content type is recogniced.
    /// </summary>
    /// <param name="logViewId">LogView connection Id</param>
    /// <param name="messageId">Message ID to view</param>
    /// <param name="logDatabaseId">LogDatabase Id</param>
    /// <param name="stylesheetId">(Optional) Specifies the stylesheet to apply on message</param>
    /// <param name="messageEncodingType">Type of message encoding to use</param>
    /// <param name="prettyPrint">if set to <c>true</c> [pretty print].</param>
    /// <param name="raw">if set to <c>true</c> the content is returned as is, without the view.</param>
    /// <param name="bodyId">(Optional) BodyId = -1 means stylesheets result body will be used</param>
    /// <returns>An interface</returns>
    public async Task<ActionResult> View(int logViewId, Guid messageId, int logDatabaseId, int? stylesheetId = null,
        int? messageEncodingType = null, bool prettyPrint = false, bool raw = false, int bodyId = 0)
    {
        var actionResult = await InternalView(logViewId, messageId, logDatabaseId, stylesheetId, messageEncodingType,
            prettyPrint, raw, bodyId);

        return actionResult;
    }

    /// <summary>
    /// Internals the view.
    /// </summary>
    /// <param name="logViewId">The log view identifier.</param>
    /// <param name="messageId">The message identifier.</param>
    /// <param name="logDatabaseId">The log database identifier.</param>
    /// <param name="stylesheetId">The stylesheet identifier.</param>
    /// <param name="messageEncodingType">Type of the message encoding.</param>
    /// <param name="prettyPrint">if set to <c>true</c> [pretty print].</param>
    /// <param name="raw">if set to <c>true</c> [raw].</param>
    /// <param name="bodyId">(Optional) BodyId = -1 means stylesheets result body will be used</param>
    /// <returns>A ActionResult.</returns>
    public async Task<ActionResult> InternalView(int logViewId, Guid messageId, int? logDatabaseId,
        int? stylesheetId = null, int? messageEncodingType = null,
        bool prettyPrint = false, bool raw = false, int bodyId = 0)
    {
        try
        {
            var encoding = @"utf-8";

            var cr = new ContentResult
            {
                Content = "",
                ContentType = MediaTypeNames.Text.Html
            };

            var renderAsHTML = false;
            var stylesheetScriptsEnabled = false;

            using (var messageBodyStream = new MemoryStream())
            {
                // A missing database id is sent as the literal text "null" in the query.
                var databaseId =
                    logDatabaseId.HasValue ? logDatabaseId.Value.ToString() : "null";

                string cmd;

                if (!stylesheetId.HasValue)
                {
                    // View is used when viewing on Business Documents
                    cmd = $"api/LogEvents/Body?logViewId={logViewId}&messageId={messageId}&logDatabaseId={databaseId}&bodyId={bodyId}";

                    if (messageEncodingType.HasValue)
                    {
                        cmd = $"{cmd}&messageEncodingType={messageEncodingType}";
                    }
                }
                else
                {
                    // View is used when viewing stylesheet transformed Event
                    // If I viewing the messagebody with a stylesheet, content will be encrypted and comressed

                    // View decrypted contnent
                    // bodyId: -1 means the Active body in ResultBody table with the stylesheetId and session as identity.
                    cmd = $"api/LogEvents/BodySafe?logViewId={logViewId}&messageId={messageId}&logDatabaseId={databaseId}&stylesheetId={stylesheetId}";

                    if (messageEncodingType.HasValue)
                    {
                        // Event's Raw Body will be used and the raw body will be converted using Encoding specified and returned to client as UTF-8
                        cmd = $"{cmd}&messageEncodingType={messageEncodingType}";
                    }
                    else
                    {
                        // Event's Raw Body will be used and the raw body will be converted using Encoding set in the database towards the message flow was routed from
                        // and returned to client as UTF-8
                        cmd = $"{cmd}&resolveEncoding=true";
                    }
                }

                try
                {
                    var t = await _getDataService.GetDataAsStreamAsync(cmd);

                    var contentType = t.Item1;
                    var downloadName = t.Item2;
                    var logDbId = t.Item3;
                    var messageStream = t.Item4;

                    // A null stream means no body was found, and the response is a 404 partial
                    // view with the layout.
                    if (messageStream == null)
                    {
                        ViewBag.StatusCode = 404;
                        Response.StatusCode = 404;
                        ViewBag.Title = "Message body was not found";

                        ViewBag.Message =
                            $"The message body with message id '{messageId}' was not found.";

                        ViewBag.UseLayout = true;

                        var errorViewModel = ErrorHelper.CreateError404ViewModel(
                                                        new Exception(
                                                            $"The message body with message id '{messageId}' was not found."), true,
                                                        "Message was not found", new List<string>(), $"The message body with message id '{messageId}' was not found.");

                        return PartialView("Error/404", errorViewModel);
                    }

                    // Log LogDatabaseId that I am viewing
                    if (logDbId != null)
                    {
                        // ReSharper disable once StringLiteralTypo
                        this.Response.Headers.Append("Gallerel-LogDatabaseId", logDbId.Value.ToString());
                    }

                    // Body will be encrypted and we need to decrypt it
                    if (stylesheetId.HasValue)
                    {
                        // The decryption key is the message id without hyphens, so a body fetched
                        // through BodySafe can only be decrypted for the same message id that was
                        // used in the request.
                        var key = messageId.ToString().Replace("-", "");

                        var decryptedStream = Streams.Decrypt(messageStream, key);

                        Streams.CopyTo(decryptedStream, messageBodyStream);
                        decryptedStream.Dispose();
                        // The position is rewound only on this branch. On the other branch, the
                        // body stream is rewound later, before it is read, so each path must leave
                        // the stream readable from position zero.
                        messageBodyStream.Position = 0;
                    }
                    else
                    {
                        Streams.CopyTo(messageStream, messageBodyStream);
                    }

                    // Dispose, since I need to read the stream again.
                    messageStream?.Dispose();

                    if (contentType != null)
                    {
                        // Only the media type before any parameters is compared. For example,
                        // "image/png; name=x" becomes "image/png" so it can match knownTypes.
                        if (contentType.IndexOf(';') >= 0)
                        {
                            contentType = contentType.Split(';')[0];
                        }

                        if (knownTypes.Contains(contentType))
                        {
                            // A known media type is returned as a file only when the client asked
                            // for neither pretty printing nor a stylesheet. Otherwise, the content
                            // type is kept and the body goes through the text path below.
                            if (!prettyPrint && !stylesheetId.HasValue)
                            {
                                messageBodyStream.Position = 0;
                                return File(messageBodyStream.ToArray(), contentType);
                            }

                            cr.ContentType = contentType;
                        }
                    }
                }
                catch (System.Net.Http.HttpRequestException httpEx)
                {
                    (var viewName, var model) = httpEx.CreatePartialViewErrorFromWebException(true, new List<string>
                                                    {
                                                        GetWebApiUri(cmd)
                                                    });

                    ViewBag.StatusCode = model.StatusCode;
                    // When the upstream status is unknown, the response falls back to 500.
                    Response.StatusCode = model.StatusCode ?? 500;

                    ViewBag.Title = model.Title;
                    ViewBag.Message = model.Message;
                    ViewBag.UseLayout = true;

                    return PartialView(viewName, model);
                }

                // An empty body skips all content detection and still goes through the charset
                // step below, so the response is an empty text/html document rather than an error
                // page.
                if (messageBodyStream.Length > 0)
                {
                    messageBodyStream.Position = 0;

                    // A byte order mark is kept only for encodings that report they keep one. In
                    // that case, the reader is told not to detect or strip a BOM, so a leading
                    // U+FEFF stays in the content.
                    var keepsBom = messageEncodingType.HasValue &&
                                   MessageEncodingManager.KeepsByteOrderMark((MessageEncodingType)messageEncodingType.Value);

                    using (var sr = new StreamReader(messageBodyStream,
                               keepsBom ? new UTF8Encoding(false) : Encoding.UTF8, !keepsBom))
                    {
                        cr.Content = sr.ReadToEnd();

                        // The BOM header is sent only for raw output where a leading BOM survived
                        // the read, so the client can recreate the exact bytes.
                        if (keepsBom && raw && cr.Content.Length > 0 && cr.Content[0] == '\uFEFF')
                        {
                            Response.Headers.Append(BomHeader, "true");
                        }

                        // Both the format detection and the content type detection read the same
                        // stream after ReadToEnd. Their results depend on how those helpers set
                        // the stream position.
                        var isProbably =
                            StylesheetMessageTransformationHelper.GetIsProbably(messageBodyStream);

                        var codepage = MessageActions.GetContentType(messageBodyStream, out var isHTMLDocument,
                            out var isBinary);

                        // Binary content keeps its BOM and null characters. For text, removing
                        // them keeps decoded odd encodings from showing stray characters in the
                        // browser.
                        if (!isBinary)
                        {
                            // I need this to support "odd" encodings
                            cr.Content = Strings.RemoveBom(cr.Content).Replace("\0", "");
                        }

                        if (stylesheetId.HasValue)
                        {
                            var includeScript = false;
                            Stylesheet stylesheet;

                            // Specifies that messages use a stylesheet which will transform the message using xslt,regex, scripts or xpath and prettyprint the message.
                            try
                            {
                                // Get stylesheet based on identity provided on QueryString
                                var localModel0 = await _getDataService.GetDataInApiCollection(
                                    $"api/stylesheets/{stylesheetId.Value}/ToTransform", _jsonSerializerSettings);

                                stylesheet = localModel0.ToObject<Stylesheet>();

                                // Are scripts enabled for stylesheets?
                                includeScript = stylesheetScriptsEnabled = await GetStylesheetScriptsEnabledAsync();

                                // RenderAsHTML is passed to the StylesheetContent view and is only
                                // used when raw output is not requested.
                                renderAsHTML = stylesheet.RenderAsHTML;
                            }
                            catch (System.Net.Http.HttpRequestException httpException)
                            {
                                Response.StatusCode = 404;
                                ViewBag.StatusCode = 404;
                                ViewBag.Title = "Stylesheet was not found";
                                ViewBag.Message = httpException.Message;
                                ViewBag.UseLayout = true;

                                var errorViewModel = ErrorHelper.CreateError404ViewModel(httpException, true,
                                                                "Stylesheet was not found", new List<string>(), httpException.Message);
                                return PartialView("Error/404", errorViewModel);
                            }

                            try
                            {
                                // Apply eventual stylesheet (overwrite the body)
                                StylesheetMessageTransformationHelper.TransformMessage(stylesheet, cr, includeScript, isProbably);
                            }
                            catch (TransformMessageStylesheetException transformMessageException)
                            {
                                ViewBag.StatusCode = 500;
                                ViewBag.Stylesheet = new Stylesheet { Template = stylesheet.Template };
                                ViewBag.Body = cr.Content;
                                ViewBag.LineNumber = transformMessageException.LineNumber;
                                ViewBag.LinePosition = transformMessageException.LinePosition;
                                ViewBag.Message = transformMessageException.Message;
                                Response.StatusCode = 500;

                                return PartialView("Error/500TransformMessage",
                                    transformMessageException);
                            }
                            catch (TransformMessageBodyException transformBodyException)
                            {
                                ViewBag.StatusCode = 500;
                                ViewBag.Stylesheet = new Stylesheet { Template = stylesheet.Template };
                                ViewBag.Body = cr.Content;
                                ViewBag.LineNumber = transformBodyException.LineNumber;
                                ViewBag.LinePosition = transformBodyException.LinePosition;
                                ViewBag.Message = transformBodyException.Message;
                                Response.StatusCode = 500;

                                return PartialView("Error/500TransformMessage",
                                    transformBodyException);
                            }
                            catch (TransformMessageException transformException)
                            {
                                ViewBag.StatusCode = 500;
                                ViewBag.Stylesheet = new Stylesheet { Template = stylesheet.Template };
                                ViewBag.Body = cr.Content;
                                ViewBag.Message = transformException.Message;
                                Response.StatusCode = 500;

                                return PartialView("Error/500TransformMessage",
                                    transformException);
                            }

                            // An XSLT result that is not XML is shown as HTML, so each run of line
                            // breaks becomes a single br. For example, "a\r\n\r\nb" becomes "a<br
                            // />b".
                            if (stylesheet.TemplateType == StylesheetTemplateType.XSLT && isProbably != IsProbably.XML)
                            {
                                // I need this to support "odd" encodings
                                var regex = new Regex(@"(\r\n|\r|\n)+");
                                cr.Content = regex.Replace(cr.Content, "<br />");
                            }

                            if (string.IsNullOrWhiteSpace(cr.ContentType))
                            {
                                cr.ContentType = MediaTypeNames.Text.Html;
                            }
                        }
                        else
                        {
                            // Handle pretty print if not specifying stylesheet
                            if (isProbably == IsProbably.JSON)
                            {
                                cr.ContentType = "application/json";

                                if (prettyPrint)
                                {
                                    try
                                    {
                                        using (var stringReader = new StringReader(cr.Content))
                                        using (var jsonReader = new Newtonsoft.Json.JsonTextReader(stringReader)
                                               {
                                                   DateParseHandling = Newtonsoft.Json.DateParseHandling.None
                                               })
                                        {
                                            cr.Content = Newtonsoft.Json.Linq.JToken.Load(jsonReader)
                                                .ToString(Newtonsoft.Json.Formatting.Indented);
                                        }
                                    }
                                    catch
                                    {
                                        // Never mind, show as is
                                    }
                                }
                            }
                            else if (isProbably == IsProbably.XML)
                            {
                                // An XML-like body that is detected as an HTML document is served
                                // as text/html, not text/xml.
                                cr.ContentType = isHTMLDocument
                                    ? MediaTypeNames.Text.Html
                                    : "text/xml";

                                if (prettyPrint)
                                {
                                    try
                                    {
                                        var xmlDocument = new XmlDocument();

                                        xmlDocument.LoadXml(cr.Content);

                                        var memoryStream = new MemoryStream();

                                        // The indented XML is written as UTF-8 and read back with
                                        // a StreamReader, which detects the encoding from any BOM.
                                        var xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.GetEncoding(encoding))
                                        {
                                            Formatting = Formatting.Indented
                                        };

                                        xmlDocument.WriteContentTo(xmlTextWriter);
                                        xmlTextWriter.Flush();

                                        memoryStream.Flush();
                                        memoryStream.Position = 0;

                                        var sr2 = new StreamReader(memoryStream);
                                        cr.Content = sr2.ReadToEnd();
                                    }
                                    catch
                                    {
                                        // Never mind, show as is
                                    }
                                }
                            }
                            else if (isBinary)
                            {
                                // A binary body is returned with the content type detected from
                                // its bytes.
                                cr.ContentType = codepage;

                                // Return file as is to client, not base64 encoded.
                                messageBodyStream.Position = 0;
                                return File(messageBodyStream.ToArray(), cr.ContentType);
                            }
                        }
                    }
                }
            }

            // The charset is fixed up after every text branch, so browsers decode the body as
            // UTF-8 even when it started with a BOM.
            EnsureUtf8CharsetOnTextContent(cr);

            if (raw)
            {
                // The sandbox and nosniff headers are added only for untransformed raw bodies. A
                // stylesheet result is returned without them.
                if (!stylesheetId.HasValue)
                {
                    // Message bodies come from the integrations as-is; render them in an isolated, script-free document
                    Response.Headers.Append(HeaderNames.ContentSecurityPolicy, "sandbox");
                    Response.Headers.Append(HeaderNames.XContentTypeOptions, "nosniff");
                }

                return cr;
            }

            return View("StylesheetContent", new StylesheetContentModel(renderAsHTML, cr.Content, stylesheetScriptsEnabled));
        }
        catch (Exception ex)
        {
            // The error page shows the plain Body endpoint even when BodySafe was the endpoint
            // called.
            var errorViewModel = ex.CreatePartialViewError500FromException(
                true, "Error preparing message", new List<string>
                                                 {
                                                     GetWebApiUri(
                                                         $"api/LogEvents/Body?logViewId={logViewId}&messageId={messageId}&logDatabaseId={logDatabaseId}")
                                                 });

            return PartialView("Error/500", errorViewModel);
        }
    }

    /// <summary>Gets the stylesheet scripts enabled asynchronous.</summary>
    /// <returns>A bool.</returns>
    internal async Task<bool> GetStylesheetScriptsEnabledAsync()
    {
        var key = "api/systemParameters/StylesheetScriptsEnabled";

        // The flag is cached for 15 minutes under its API path. A change to the system parameter
        // can take up to that long to affect stylesheet scripts.
        return await _cache.GetOrAddAsync(key, async () =>
        {
            var localModel = await _getDataService.GetDataInApiCollection(key, _jsonSerializerSettings);
            return localModel.ToBolean();
        }, new TimeSpan(0, 15, 0));
    }

    /// <summary>
    /// Ensures that all text-based content has charset=utf-8 specified.
    /// When a Base64-decoded message body contains UTF-8 BOM (EF BB BF), the browser
    /// would otherwise misinterpret HTTP header bytes as BOM and show Ã¯Â»Â¿ prefix.
    /// This ensures the client always knows the encoding explicitly.
    /// </summary>
    /// <param name="cr">The content result to check and potentially update.</param>
    private static void EnsureUtf8CharsetOnTextContent(ContentResult cr)
    {
        // A missing or unparsable content type falls back to plain UTF-8 text, so a value that
        // cannot be parsed is never echoed back.
        if (string.IsNullOrWhiteSpace(cr.ContentType) ||
            !MediaTypeHeaderValue.TryParse(cr.ContentType, out var mediaType))
        {
            cr.ContentType = "text/plain; charset=utf-8";

            return;
        }

        // Structured suffixes such as +xml and +json count as text, so "application/atom+xml" also
        // gets charset=utf-8.
        var isTextBased =
            mediaType.Type.Equals("text", StringComparison.OrdinalIgnoreCase) ||
            mediaType.Suffix.Equals("xml", StringComparison.OrdinalIgnoreCase) ||
            mediaType.Suffix.Equals("json", StringComparison.OrdinalIgnoreCase) ||
            mediaType.MediaType.Equals("application/xml", StringComparison.OrdinalIgnoreCase) ||
            mediaType.MediaType.Equals("application/json", StringComparison.OrdinalIgnoreCase) ||
            mediaType.MediaType.Equals("application/javascript", StringComparison.OrdinalIgnoreCase);

        if (!isTextBased)
        {
            return;
        }

        // Use .Copy() to avoid mutating the parsed instance
        var updatedMediaType = mediaType.Copy();
        // Setting Encoding on the copy adds or replaces the charset parameter and keeps any other
        // parameters.
        updatedMediaType.Encoding = Encoding.UTF8;
        cr.ContentType = updatedMediaType.ToString();
    }

    /// <summary>
    /// Gets the web API URI.
    /// </summary>
    /// <param name="apiCall">The API call.</param>
    /// <returns>A string.</returns>
    private string GetWebApiUri(string apiCall)
    {
        return $"{ProjectConstants.WebApiCore.BaseAddressUri}/{apiCall}";
    }
}
