/*
 * Serves logged message bodies to the browser, either as a file download or as rendered text, by
 * fetching them from the Web API through GetDataService. Single bodies come from DownloadAsync, or
 * from View and FindAndViewAsync, which both pass into InternalView. InternalView decodes the
 * body, optionally decrypts it, and then either applies a stylesheet or classifies it as JSON, XML
 * or other. JSON and XML can be pretty-printed, and binary types are served as downloads.
 * Multi-message downloads take two requests: DownloadSelectedAsync stores a DownloadBatch in Cache
 * under a new guid and returns a link, and DownloadBatchAsync later looks that guid up and hands
 * the batch to DownloadHandler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;

using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Processes;
using Gallerel.ServiceDefaults.Constants;
using Gallerel.WebClientCore.Services;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.Controllers {
  /// <summary>
  /// Both attributes apply to every action in the controller.
  /// </summary>
  [GallerelActivePart(ProductSecurity.IntegrationManager.IntegrationManagerLight)]
  [Authorize(Policy = "Authenticated")]
  public class MessageController : Controller {
    /// <summary>
    /// InternalView sets this response header to "true" only for raw views where the encoding keeps
    /// its byte order mark and the decoded text began with U+FEFF.
    /// </summary>
    internal const string BomHeader = "Gallerel-Bom";

    readonly ILogger<MessageController> _logger;
    private readonly GetDataService _getDataService;
    private readonly DownloadHandler _downloadHandler;
    private readonly StylesheetScriptsEnabledService _stylesheetScripts;
    /// <summary>
    /// Exact, case-sensitive lookup set of media types. When the body's type is in this set and
    /// neither prettyPrint nor a stylesheet is requested, InternalView returns the body as a file
    /// instead of text. For example, "image/png" matches but "IMAGE/PNG" does not.
    /// </summary>
    internal readonly HashSet<string> knownTypes = new HashSet<string>(new List<string> { "audio/x-aiff", "audio/basic", "audio/mid", "audio/wav", "image/gif", "image/jpeg", "image/pjpeg", "image/png", "image/x-png", "image/tiff", "image/bmp"
                                                                                         , "image/x-xbitmap", "image/x-jg", "image/x-emf", "image/x-wmf"
                                                                                         , "video/avi", "video/mpeg"
                                                                                         , "application/pdf", "application/x-compressed", "application/x-zip-compressed", "application/x-gzip-compressed", "application/rar"
    });

    /// <summary>
    /// Passed to GetDataInApiCollection for the log view and stylesheet fetches, so JSON dates
    /// become DateTimeOffset values in local time.
    /// </summary>
    private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings {
      DateParseHandling = DateParseHandling.DateTimeOffset,
      DateFormatHandling = DateFormatHandling.IsoDateFormat,
      DateTimeZoneHandling = DateTimeZoneHandling.Local,
      ReferenceLoopHandling = ReferenceLoopHandling.Serialize
    };

    //
    // Summary:
    //     Initializes a new instance of the Gallerel.WebClientCore.Controllers.MessageController class.
    //
    // Parameters:
    //   logger:
    //     Logger for this class
    public MessageController(ILogger<MessageController> logger, GetDataService getDataService, DownloadHandler downloadHandler, StylesheetScriptsEnabledService stylesheetScripts) {
      this._logger = logger;
      _getDataService = getDataService;
      _downloadHandler = downloadHandler;
      _stylesheetScripts = stylesheetScripts;
    }

    [HttpGet]

    public async Task<ActionResult> DownloadAsync(int logViewId, int logDatabaseId, Guid? eventId = null, Guid? messageId = null, int? messageEncodingType = null, int? targetMessageEncodingType = null, int bodyId = 0) {
      // Stays null when neither id is given, and the try block below turns that into a 500 view.
      string cmd = null;

      // eventId takes precedence when both ids are supplied.
      if(eventId.HasValue) {
        cmd = $"api/LogEvents/Body?logViewId={logViewId}&eventId={eventId.Value}&logDatabaseId={logDatabaseId}";
      } else if(messageId.HasValue) {
        cmd = $"api/LogEvents/Body?logViewId={logViewId}&messageId={messageId.Value}&logDatabaseId={logDatabaseId}";
      }

      try {
        if(cmd == null)
          throw new Exception("EventId or MessageId must be used");

        // bodyId is always appended. For example, logViewId=3, logDatabaseId=2, bodyId=0 with an
        // event id gives "api/LogEvents/Body?logViewId=3&eventId=<id>&logDatabaseId=2&bodyId=0".
        cmd = $"{cmd}&bodyId={bodyId}";

        if(messageEncodingType.HasValue)
          cmd = $"{cmd}&messageEncodingType={messageEncodingType}";

        if(targetMessageEncodingType.HasValue)
          cmd = $"{cmd}&targetMessageEncodingType={targetMessageEncodingType}";

        var (contentType, fileDownloadName, _, messageStream) = await _getDataService.GetDataAsStreamAsync(cmd);

        // Only a requested target encoding adds a charset, using the WebName of the mapped
        // Encoding; a UTF-8 mapping, for instance, yields "text/xml; charset=utf-8". The charset
        // is skipped when the service returned no content type.
        if(targetMessageEncodingType.HasValue && !String.IsNullOrEmpty(contentType))
          contentType = $"{contentType}; charset={MessageEncodingManager.GetEncoding((Gallerel.Libraries.Model.Config.MessageEncodingType)targetMessageEncodingType.Value).WebName}";

        return File(messageStream, contentType, fileDownloadName);
      } catch(System.Net.Http.HttpRequestException ex) {
        _logger.LogError(ex, "Error downloading message");

        // The failing API URI is passed as a detail, so the error view shows which backend call
        // failed.
        var (partialViewPath, viewModel) = ex.CreatePartialViewErrorFromWebException(addErrorToEventLog: true, new List<string> { GetWebApiUri(cmd) });

        return PartialView(partialViewPath, viewModel);
      }
     catch (Exception ex) {
        _logger.LogError(ex, "Error downloading message");

        // This also catches the missing-id exception; cmd is then null, so the detail becomes the
        // base address followed by "/".
        var viewModel = ex.CreatePartialViewError500FromException(addErrorToEventLog: true, what: "Error downloading message", new List<string> { GetWebApiUri(cmd) }, exceptionMessageOverride: "");

        return PartialView("Error/500", viewModel);
      }
    }

    [HttpGet]
    public async Task<ActionResult> DownloadBatchAsync(string downloadId) {
      // The key is the guid that DownloadSelectedAsync put in the returned link. That method
      // stored the batch through its own Cache instance under the same key.
      var cache = new Cache();
      var result = cache.Get(downloadId);
      var downloadBatch = result as DownloadBatch;

      // A missing or already-evicted batch produces a 404 partial view rather than an exception.
      if(downloadBatch == null) {
        ViewBag.Message = "The download with id '" + downloadId + "' could not be found, or more than 60 seconds have passed";
        ViewBag.StatusCode = 404;
        Response.StatusCode = 404;

        return PartialView("Error/404");
      } else if(downloadBatch.Type == 1) {
        var file = await _downloadHandler.DownloadAsync(downloadBatch);

        return file;
      } else if(downloadBatch.Type == -1) {
        var file = await _downloadHandler.ExportEventsAsync(downloadBatch);

        return file;
      } else {
        throw new NotSupportedException();
      }
    }

    [HttpGet]
    public async Task<ActionResult> ExportEvent(int logViewId, int logDatabaseId, Guid eventId) {
      try {
        // Builds a one-event batch in place and calls the exporter directly, skipping the cache
        // round trip that DownloadSelectedAsync uses.
        var messages = new DownloadBatch {
          LogView = new LogView { LogViewId = logViewId },
          Messages = new List<EventItem> { new EventItem(eventId, logDatabaseId) }
        };

        var file = await _downloadHandler.ExportEventsAsync(messages);

        return file;
      } catch(System.Net.Http.HttpRequestException ex) {
        _logger.LogError(ex, "Error downloading message");

        var (partialViewPath, viewModel) = ex.CreatePartialViewErrorFromWebException(addErrorToEventLog: true, new List<string> { });

        return PartialView(partialViewPath, viewModel);
      }
     catch (Exception ex) {
        _logger.LogError(ex, "Error downloading message");

        var viewModel = ex.CreatePartialViewError500FromException(addErrorToEventLog: true, what: "Error downloading message", new List<string> { }, exceptionMessageOverride: "");

        return PartialView("Error/500", viewModel);
      }
    }

    [HttpPost]
    public async Task<ActionResult> DownloadSelectedAsync(int logViewId, int type = 1, bool? useOriginalFilenames = null) {
      try {
        var getLogViewCmd = $"api/logViews/{logViewId}";

        // The log view is fetched first and stored whole in the batch, so DownloadHandler gets its
        // full settings and not just an id.
        var result = await _getDataService.GetDataInApiCollection(getLogViewCmd, _jsonSerializerSettings);

        var logView = result.ToObject<LogView>();

        Encoding encoding = Encoding.GetEncoding("UTF-8");

        var json = "";

        // The request body is expected to be a UTF-8 JSON array of EventItem, which is
        // deserialized below.
        var sr = new StreamReader(Request.Body, encoding);

        try {
          json = await sr.ReadToEndAsync();
        } catch(Exception) { }

        var messages = JsonConvert.DeserializeObject<List<EventItem>>(json);

        var cache = new Cache();
        string guid = Guid.NewGuid().ToString();

        var downloadBatch = new DownloadBatch {
          Messages = messages, LogView = logView, Type = type, UseOriginalFilenames = useOriginalFilenames.GetValueOrDefault(true)
        };

        // The last argument, 60, is the lifetime named in the not-found message of
        // DownloadBatchAsync, so the returned link must be followed within that span.
        cache.Add(guid, downloadBatch, CachePriority.Default, 60);

        var baseUri = this.HttpContext.GetBaseRequestUri().ToString();

        var collection = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection { Href = this.HttpContext.GetRequestUri(), Items = new List<Item>() };

        // MVC trims the Async suffix from action names by default, so "Message/DownloadBatch"
        // routes to DownloadBatchAsync. The client receives this link in a collection item and
        // issues a GET to it.
        var item = new Item { Href = new Uri(baseUri + "Message/DownloadBatch?downloadId=" + guid) };
        collection.Items.Add(item);

        return Json(new ApiCollection { Collection = collection });
      } catch (Exception ex) {
        _logger.LogError(ex, "Error downloading messages");

        var viewModel = ex.CreatePartialViewError500FromException(addErrorToEventLog: true, what: "Error downloading messages", new List<string> { GetWebApiUri($"api/logViews/{logViewId}") }, exceptionMessageOverride: "");

        return PartialView("Error/500", viewModel);
      }
    }

    /// <summary>
    /// Passes null for logDatabaseId, so the Body query is built without that parameter; this is
    /// the only difference from View.
    /// </summary>
    public async Task<ActionResult> FindAndViewAsync(int logViewId, Guid messageId, int? stylesheetId = null, int? messageEncodingType = null, bool prettyPrint = false, bool raw = false, int bodyId = 0, Guid? eventId = null) {
      return await InternalView(logViewId, messageId, null, stylesheetId, messageEncodingType, prettyPrint, raw, bodyId, eventId);
    }

    public async Task<ActionResult> View(int logViewId, Guid messageId, int logDatabaseId, int? stylesheetId = null, int? messageEncodingType = null, bool prettyPrint = false, bool raw = false, int bodyId = 0, Guid? eventId = null) {
      return await InternalView(logViewId, messageId, logDatabaseId, stylesheetId, messageEncodingType, prettyPrint, raw, bodyId, eventId);
    }

    /// <summary>
    /// Fetches one body, then ends in one of four ways: a file result for binary or downloadable
    /// content, a raw ContentResult when raw is true, the stylesheet content view otherwise, or an
    /// error partial view. Any exception not handled inside falls to the outer catch and becomes a
    /// 500 view.
    /// </summary>
    public async Task<ActionResult> InternalView(int logViewId, Guid messageId, int? logDatabaseId, int? stylesheetId = null, int? messageEncodingType = null, bool prettyPrint = false, bool raw = false, int bodyId = 0, Guid? eventId = null) {
      try {
        // Used only as the encoding name for the XML pretty-print writer.
        var encoding = "utf-8";
        // Starts as empty HTML, so an empty body still returns content whose type
        // EnsureUtf8CharsetOnTextContent turns into "text/html; charset=utf-8".
        var cr = new ContentResult { Content = "", ContentType = "text/html" };
        var renderAsHTML = false;
        var stylesheetScriptsEnabled = false;

        using(var messageBodyStream = new MemoryStream()) {
          // A missing database id leaves the parameter out entirely, rather than sending an empty
          // value.
          var ldbId = logDatabaseId.HasValue ? $"&logDatabaseId={logDatabaseId.Value}" : String.Empty;
          // Guid.Empty counts as no event id, both here and when the decryption key is chosen
          // below.
          var eventIdPart = eventId.HasValue && eventId.Value != Guid.Empty ? $"&eventId={eventId.Value}" : String.Empty;

          string cmd;

          // Without a stylesheet the Body endpoint is used and bodyId is honoured. With a
          // stylesheet, BodySafe is used without bodyId, and the response is decrypted below. When
          // no encoding is given, BodySafe is asked to resolve one itself.
          if(!stylesheetId.HasValue) {
            cmd = $"api/LogEvents/Body?logViewId={logViewId}&messageId={messageId}{ldbId}&bodyId={bodyId}{eventIdPart}";

            if(messageEncodingType.HasValue)
              cmd = $"{cmd}&messageEncodingType={messageEncodingType}";
          } else {
            cmd = $"api/LogEvents/BodySafe?logViewId={logViewId}&messageId={messageId}{ldbId}&stylesheetId={stylesheetId}{eventIdPart}";

            if(messageEncodingType.HasValue)
              cmd = $"{cmd}&messageEncodingType={messageEncodingType}";
            else
              cmd = $"{cmd}&resolveEncoding=true";
          }

          try {
            var (fileContentType, fileDownloadName, headerLogDatabaseId, messageStream) = await _getDataService.GetDataAsStreamAsync(cmd);

            // A null stream from the service means no body exists, which is reported as a 404 with
            // the message id.
            if(messageStream == null) {
              ViewBag.StatusCode = 404;
              Response.StatusCode = 404;
              ViewBag.Title = "Message body was not found";
              ViewBag.Message = $"The message body with message id '{messageId}' was not found.";
              ViewBag.UseLayout = true;

              var errorViewModel = ErrorHelper.CreateError404ViewModel(new Exception($"The message body with message id '{messageId}' was not found."),
                                                                       addErrorToEventLog: true,
                                                                       what: "Message was not found",
                                                                       details: new List<string> { },
                                                                       exceptionMessageOverride: $"The message body with message id '{messageId}' was not found.");

              return PartialView("Error/404", errorViewModel);
            }

            // Forwards the log database id reported by the service, which callers of
            // FindAndViewAsync did not supply.
            if(headerLogDatabaseId.HasValue) {
              Response.Headers.Append("Gallerel-LogDatabaseId", headerLogDatabaseId.Value.ToString());
            }

            // The key is the event or message guid without hyphens. For example,
            // 1b4e28ba-2fa1-11d2-883f-0016d3cca427 becomes the 32-character string
            // 1b4e28ba2fa111d2883f0016d3cca427.
            if(stylesheetId.HasValue) {
              var encryptionKey = eventId.HasValue && eventId.Value != Guid.Empty ? eventId.Value : messageId;
              var key = encryptionKey.ToString().Replace("-", "");
              var decryptedStream = Streams.Decrypt(messageStream, key);
              Streams.CopyTo(decryptedStream, messageBodyStream);
              decryptedStream.Dispose();
              // Rewinds after the copy; the unencrypted branch does not, and the later reads reset
              // Position themselves.
              messageBodyStream.Position = 0;
            }
            else {
              Streams.CopyTo(messageStream, messageBodyStream);
            }
            
            messageStream?.Dispose();

            if(fileContentType != null) {
              // Parameters are dropped before the set lookup, so "image/png; name=a" is checked as
              // "image/png".
              if(fileContentType.IndexOf(';') >= 0)
                fileContentType = fileContentType.Split(';')[0];

              bool isKnownType;

              if(knownTypes.Contains(fileContentType)) {
                isKnownType = true;
                // The known type becomes the starting content type, which the text paths below may
                // replace.
                cr.ContentType = fileContentType;
              } else
                isKnownType = false;

              // A stylesheet or pretty-print request forces the body down the text path even for a
              // known binary type.
              if(!prettyPrint && !stylesheetId.HasValue && isKnownType) {
                messageBodyStream.Position = 0;

                // File returns download attachment (Save As)

                UntrustedContentHeaders.ApplyToFile(Response, fileContentType);

                return File(messageBodyStream.ToArray(), fileContentType);
              }
            }
          } catch(System.Net.Http.HttpRequestException ex) {
            // A failed fetch reuses the proxied status code from the view model, so the browser
            // sees the backend's failure code rather than 200.
            var (partialViewPath, viewModel) = ex.CreatePartialViewErrorFromWebException(addErrorToEventLog: true, new List<string> { GetWebApiUri(cmd) });

            ViewBag.StatusCode = viewModel.StatusCode;
            Response.StatusCode = viewModel.ProxiedResponseStatusCode();
            ViewBag.Title = viewModel.Title;
            ViewBag.Message = viewModel.Message;
            ViewBag.UseLayout = true;
            
            return PartialView(partialViewPath, viewModel);
          }

          // An empty body skips decoding and classification, and falls straight to the final
          // render with empty content.
          if(messageBodyStream.Length > 0) {
            messageBodyStream.Position = 0;
            // Don't strip BOM on message body for message encoding types that requires BOM. (Nede-1265 Stylesheet > BOM)
            var preserveByteOrderMark = messageEncodingType.HasValue && MessageEncodingManager.KeepsByteOrderMark((Gallerel.Libraries.Model.Config.MessageEncodingType)messageEncodingType.Value);

            // When the byte order mark is kept, BOM detection is off and the UTF-8 decoder keeps
            // the mark as a leading U+FEFF character. Otherwise detection consumes the mark, and
            // can also switch to a UTF-16 or UTF-32 decoder when the bytes start with one of their
            // marks.
            using(var sr = new StreamReader(messageBodyStream, preserveByteOrderMark ? new UTF8Encoding(encoderShouldEmitUTF8Identifier: false) : Encoding.UTF8, !preserveByteOrderMark)) {
              cr.Content = sr.ReadToEnd();

              if(preserveByteOrderMark && raw && cr.Content.Length > 0 && cr.Content[0] == '\uFEFF') {
                Response.Headers.Append(BomHeader, "true");
              }

              // Both classifications work on the raw bytes, not the decoded text. isProbably picks
              // the stylesheet or raw branch, and GetContentType supplies the HTML and download
              // flags.
              var isProbably = StylesheetMessageTransformationHelper.GetIsProbably(messageBodyStream);

              var contentType = MessageActions.GetContentType(messageBodyStream, out var isProbablyHtmlContent, out var shouldDownload);

              // The BOM check above has already run, so the header still records a leading mark
              // even though this step applies RemoveBom and drops NUL characters from the text.
              if(!shouldDownload) {
                //Replace BOM
                cr.Content = cr.Content.RemoveBom().Replace("\0", "");
              }

              if(stylesheetId.HasValue) {
                // Both Stylesheet Rendering and Raw View

                Stylesheet stylesheet;

                try {
                  // Any HTTP failure fetching the stylesheet is reported as a 404, whatever status
                  // the API returned.
                  var stylesheetsGetData = await _getDataService.GetDataInApiCollection($"api/stylesheets/{stylesheetId.Value}/ToTransform", _jsonSerializerSettings);
                  stylesheet = stylesheetsGetData.ToObject<Stylesheet>();
                  renderAsHTML = stylesheet.RenderAsHTML;
                } catch(System.Net.Http.HttpRequestException ex) {
                  ViewBag.StatusCode = 404;
                  Response.StatusCode = 404;
                  ViewBag.Title = "Stylesheet was not found";
                  ViewBag.Message = ex.Message;
                  ViewBag.UseLayout = true;

                  var viewModel = ErrorHelper.CreateError404ViewModel(ex, true, "Stylesheet was not found", new List<string> { }, ex.Message);

                  return PartialView("Error/404", viewModel);
                }

                // The scripts setting is read only on this path, so raw views without a stylesheet
                // never allow inline scripts.
                stylesheetScriptsEnabled = await _stylesheetScripts.GetAsync();

                try {
                  // The transform receives cr, and the code below reads its resulting content and
                  // content type back from cr.
                  StylesheetMessageTransformationHelper.TransformMessage(stylesheet, cr, stylesheetScriptsEnabled, isProbably);
                } catch(TransformMessageStylesheetException ex) {
                  ViewBag.StatusCode = 500;
                  // Each failure view gets the stylesheet template and the current content. The
                  // first two exception types also carry the line and position of the failure.
                  ViewBag.Stylesheet = new Stylesheet { Template = stylesheet.Template };
                  ViewBag.Body = cr.Content;
                  ViewBag.LineNumber = ex.LineNumber;
                  ViewBag.LinePosition = ex.LinePosition;
                  ViewBag.Message = ex.Message;
                  Response.StatusCode = 500;

                  return PartialView("Error/500TransformMessage", ex);
                } catch(TransformMessageBodyException ex) {
                  ViewBag.StatusCode = 500;
                  ViewBag.Stylesheet = new Stylesheet { Template = stylesheet.Template };
                  ViewBag.Body = cr.Content;
                  ViewBag.LineNumber = ex.LineNumber;
                  ViewBag.LinePosition = ex.LinePosition;
                  ViewBag.Message = ex.Message;
                  Response.StatusCode = 500;

                  return PartialView("Error/500TransformMessage", ex);
                } catch(TransformMessageException ex) {
                  ViewBag.StatusCode = 500;
                  ViewBag.Stylesheet = new Stylesheet { Template = stylesheet.Template };
                  ViewBag.Body = cr.Content;
                  ViewBag.Message = ex.Message;
                  Response.StatusCode = 500;

                  return PartialView("Error/500TransformMessage", ex);
                }

                // For XSLTAndXML stylesheets applied to non-XML input, each run of line breaks
                // collapses into one "<br />". For example, "a\r\n\r\nb" becomes "a<br />b".
                if(stylesheet.TemplateType == StylesheetTemplateType.XSLTAndXML && isProbably != IsProbably.Xml) {
                  // Replace carriage returns to <br /> on transformed csv content
                  var regex = new System.Text.RegularExpressions.Regex(@"(\r\n|\r|\n)+");
                  cr.Content = regex.Replace(cr.Content, "<br />");
                }

                // Only fills in a type when the transform left none.
                if(String.IsNullOrWhiteSpace(cr.ContentType)) {
                  cr.ContentType = "text/html";
                }
              } else // Raw View
              {
                switch(isProbably) {
                  // JSON always gets application/json, whether or not it is pretty-printed.
                  case IsProbably.Json: {
                      cr.ContentType = "application/json";

                      if(prettyPrint) {
                        try {
                          using(var sr3 = new StringReader(cr.Content))
                            cr.Content = JToken.Load(new JsonTextReader(sr3) { DateParseHandling = DateParseHandling.None }).ToString(Newtonsoft.Json.Formatting.Indented);
                        } catch {
                        }
                      }
                    }
                    break;
                  case IsProbably.Xml: {
                      // XML that GetContentType flags as HTML is served as text/html.
                      if(isProbablyHtmlContent)
                        cr.ContentType = "text/html";
                      else
                        cr.ContentType = "text/xml";

                      if(prettyPrint) {
                        try {
                          var xd = new XmlDocument();

                          // Content that fails to parse as XML stays as it was, because the catch
                          // is empty.
                          xd.LoadXml(cr.Content);

                          var ms = new MemoryStream();

                          // create a text writer which appends to ms
                          var xtw = new XmlTextWriter(ms, Encoding.GetEncoding(encoding)) {
                            Formatting = System.Xml.Formatting.Indented
                          };

                          xd.WriteContentTo(xtw);

                          xtw.Flush();
                          ms.Flush();
                          ms.Position = 0;

                          // A StreamReader with default BOM detection consumes any byte order mark
                          // the writer emitted at the start of ms.
                          var sr2 = new StreamReader(ms);

                          cr.Content = sr2.ReadToEnd();
                        } catch {
                        }
                      }
                    }
                    break;
                  default: {
                      // Content that is neither JSON nor XML is downloaded only when
                      // GetContentType flagged it. Otherwise it keeps the current content type and
                      // is shown as text.
                      if(shouldDownload) {
                        cr.ContentType = contentType;

                        messageBodyStream.Position = 0;

                        // File returns download attachment (Save As)

                        UntrustedContentHeaders.ApplyToFile(Response, cr.ContentType);

                        return File(messageBodyStream, cr.ContentType);
                      }

                      break;
                    }
                }
              }
            }
          }
        }

        // Runs for every text response that reaches this point, after all content-type decisions
        // are made.
        EnsureUtf8CharsetOnTextContent(cr);

        if(raw) {
          // Inline scripts are allowed only when the stylesheet renders as HTML and the scripts
          // setting is enabled. Both are false on every non-stylesheet path.
          UntrustedContentHeaders.ApplyToRenderedPage(Response, allowInlineScripts: renderAsHTML && stylesheetScriptsEnabled);

          return cr;
        }

        // A non-raw request wraps the text in the stylesheet content view, instead of returning it
        // as the whole response.
        return this.StylesheetContentView(new StylesheetContentModel(renderAsHTML: renderAsHTML, content: cr.Content, scriptsEnabled: stylesheetScriptsEnabled));
      } catch(Exception ex) {
        // This detail shows the plain Body URI even for stylesheet requests, and a null
        // logDatabaseId appears as an empty value.
        var viewModel = ex.CreatePartialViewError500FromException(addErrorToEventLog: true, what: "Error preparing message", new List<string> { GetWebApiUri($"api/LogEvents/Body?logViewId={logViewId}&messageId={messageId}&logDatabaseId={logDatabaseId}") }, exceptionMessageOverride: "");

        return PartialView("Error/500", viewModel);
      }
    }

    /// <summary>
    /// Ensures text-based content types declare <c>charset=utf-8</c> for consistent rendering (NEBUGL-298).
    /// </summary>
    private static void EnsureUtf8CharsetOnTextContent(ContentResult cr) {
      // An empty or unparseable content type falls back to plain UTF-8 text.
      if(string.IsNullOrWhiteSpace(cr.ContentType)) {
        cr.ContentType = "text/plain; charset=utf-8";

        return;
      }

      if(!MediaTypeHeaderValue.TryParse(cr.ContentType, out var mediaType)) {
        cr.ContentType = "text/plain; charset=utf-8";

        return;
      }

      // Textual types qualify, as do +xml or +json suffixes, which cover "application/atom+xml".
      // Other types, such as "image/png", are returned unchanged.
      var isAllowedForBom = mediaType.Type.Equals("text", StringComparison.OrdinalIgnoreCase)
                            || mediaType.Suffix.Equals("xml", StringComparison.OrdinalIgnoreCase)
                            || mediaType.Suffix.Equals("json", StringComparison.OrdinalIgnoreCase)
                            || mediaType.MediaType.Equals("application/xml", StringComparison.OrdinalIgnoreCase)
                            || mediaType.MediaType.Equals("application/json", StringComparison.OrdinalIgnoreCase)
                            || mediaType.MediaType.Equals("application/javascript", StringComparison.OrdinalIgnoreCase);

      if(!isAllowedForBom)
        return;

      var updated = mediaType.Copy();
      // Always use UTF-8 for text-based rendering so the browser does not fall back to Windows-1252 for raw BOM.
      updated.Encoding = Encoding.UTF8;
      // Any existing charset is replaced. For example, "text/xml; charset=iso-8859-1" becomes
      // "text/xml; charset=utf-8", and "application/json" becomes "application/json;
      // charset=utf-8".
      cr.ContentType = updated.ToString();
    }

    string GetWebApiUri(string apiCall) {
      // Used only to build error details, for example "api/logViews/7" becomes
      // "<BaseAddressUri>/api/logViews/7".
      return $"{ProjectConstants.WebApiCore.BaseAddressUri}/{apiCall}";
    }

  }
}
