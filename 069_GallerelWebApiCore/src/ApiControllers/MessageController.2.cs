/*
 * Serves HTTP endpoints over logged events: it reads an event's field values and message context,
 * exports events as JSON or as a zip archive, asks the logging service to reindex events, deletes
 * events, and works out, resends or repairs the message behind an event. Nearly every endpoint
 * first checks access through _logViewService.GetLogViewIfUserHaveAccess, then resolves the log
 * database and loads the flow event through _logSearchManager, and then loads the body and context
 * through _messageManager. DecideMessageDestination turns an event into a MessageDestination of
 * type ActiveMq, Msmq, File or Webhook. Resend hands that object to SendMessage, which dispatches
 * to MessageActions, writes audit entries and stores an optional comment. The endpoints share the
 * injected managers, a cache of log agent lookups used only by IsLogAgentBizTalkLogAgent, and an
 * MSMQ transactional default read once in the constructor.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

using LazyCache;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using Gallerel.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Api.v2;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Api.v4.MessageControl;
using Gallerel.Libraries.Model.Api.v4.MessageControl.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Model.Core.Settings;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Libraries.Models.Generic.Parameters;
using Gallerel.Libraries.Plugins.Agent;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.WebApiCore.ApiControllers;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Processes;
using Gallerel.WebAPICore.Services;
using Gallerel.WebAPICore.SettingModels;
using Gallerel.WebAPICore.WebServer.Helpers;

using Newtonsoft.Json;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Message Controller.
/// </summary>
/// <seealso cref="Microsoft.AspNetCore.Mvc.ControllerBase" />
[ApiController]
[Route("api/[controller]")]
public class MessageController : ControllerBase
{
    private readonly ILogger<MessageController> _logger;
    /// <summary>
    /// Used only by IsLogAgentBizTalkLogAgent, which keeps found log agents here for 120 seconds
    /// under a key built from the log agent value id.
    /// </summary>
    private readonly IAppCache _cache;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Used only by Reindex_Internal to build the ApiConnectionManagerCore that calls the logging
    /// service.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly LogViewService _logViewService;
    private readonly LogDatabasesManager _logDatabasesManager;
    private readonly LogSearchManager _logSearchManager;
    private readonly MessageManager _messageManager;
    private readonly AuditManager _auditManager;
    private readonly EndPointManager _endPointManager;
    private readonly MessageTypeManager _messageTypeManager;
    private readonly EventManager _eventManager;
    private readonly CommentManager _commentManager;
    private readonly LogAgentManager _logAgentManager;
    /// <summary>
    /// Source of the JSON system parameters this controller reads: ResendWebhookSettings,
    /// ResubmitContextValuesForActiveMQ and ProductArtifactsPath.
    /// </summary>
    private readonly SystemParameterManager _systemParameterManager;
    /// <summary>
    /// Default Transactional flag for MSMQ destinations built by DecideMessageDestination. Resend
    /// replaces it with the value sent in each request item.
    /// </summary>
    private readonly bool _mstransactionalEnabled;
    /// <summary>
    /// Its EncryptAsync and DecryptAsync are handed to an AuthenticationConverter every time
    /// ResendWebhookSettings is deserialized, so webhook authentication data is converted while the
    /// JSON is read.
    /// </summary>
    private readonly SecretManager _secretManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="MessageController" /> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="cache">The cache.</param>
    /// <param name="configuration">The configuration.</param>
    /// <param name="httpClientFactory">The HTTP client factory.</param>
    /// <param name="logDatabasesManager">The log databases manager.</param>
    /// <param name="logSearchManager">The log search manager.</param>
    /// <param name="messageManager">The message manager.</param>
    /// <param name="auditManager">The audit manager.</param>
    /// <param name="systemParameterManager">The SystemParameterManager.</param>
    /// <param name="endPointManager">The end point manager.</param>
    /// <param name="messageTypeManager">The MessageTypeManager.</param>
    /// <param name="eventManager">The EventManager.</param>
    /// <param name="commentManager">The CommentManager.</param>
    /// <param name="logAgentManager">The LogAgentManager.</param>
    /// <param name="logViewService">The log view service.</param>
    /// <param name="msmqTransactionalSettingsModelSnapshot">The msmq transactional settings model snapshot.</param>
    public MessageController(
        ILogger<MessageController> logger,
        IAppCache cache,
        IConfiguration configuration,
        IHttpClientFactory httpClientFactory,
        LogDatabasesManager logDatabasesManager,
        LogSearchManager logSearchManager,
        MessageManager messageManager,
        AuditManager auditManager,
        SystemParameterManager systemParameterManager,
        EndPointManager endPointManager,
        MessageTypeManager messageTypeManager,
        EventManager eventManager,
        CommentManager commentManager,
        LogAgentManager logAgentManager,
        LogViewService logViewService,
        IOptionsSnapshot<MsmqTransactionalSettingsModel> msmqTransactionalSettingsModelSnapshot,
        SecretManager secretManager)
    {
        _logger = logger;
        _cache = cache;
        _configuration = configuration;
        _httpClientFactory = httpClientFactory;
        _logViewService = logViewService;
        _logDatabasesManager = logDatabasesManager;
        _logSearchManager = logSearchManager;
        _messageManager = messageManager;
        _auditManager = auditManager;
        _endPointManager = endPointManager;
        _messageTypeManager = messageTypeManager;
        _eventManager = eventManager;
        _commentManager = commentManager;
        _logAgentManager = logAgentManager;
        _systemParameterManager = systemParameterManager;
        // Value is read once, here, so each controller instance uses the setting as it stood when
        // the instance was built. An options snapshot is recomputed per request, and it is not
        // re-read later in the instance's life.
        _mstransactionalEnabled = msmqTransactionalSettingsModelSnapshot.Value.MsmqTransactional;
        _secretManager = secretManager;
    }

    /// <summary>
    /// Get Message field values.
    /// </summary>
    /// <param name="logViewId">The log view id.</param>
    /// <param name="eventId">The event id.</param>
    /// <param name="logDatabaseId">The log database id.</param>
    /// <returns>
    /// A Field Value Collection in JSON format.
    /// </returns>
    /// <response code="200">Returns the field values.</response>
    /// <response code="500">Internal Server Error</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<Dictionary<string, object>>))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("GetMessageFieldValues")]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetMessageFieldValues(int logViewId, Guid eventId, int logDatabaseId)
    {
        // The audit helper gets a fresh sequential correlation id and starts timing. In this
        // endpoint it is used only on the failure path, to save a FaultsAndErrors audit entry.
        var logAuditHelper = new LogAuditHelper("Web API", "MessageController GetMessage", $"IP-address: {HttpContext.Connection.RemoteIpAddress}") { CorrelationId = SequentialGuid.NewSequentialGuid() };
        logAuditHelper.StartTimer();

        try
        {
            // Returns a status code, an error text and the log view. A null log view means access
            // is denied or the view is missing, and the method answers at once with the status
            // code and text from the service.
            var (statusCode, errorMessage, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);

            if (logView == null)
            {
                return StatusCode(statusCode, errorMessage);
            }

            // The log database is looked up by id before the event search, because FlowEvent needs
            // the database to know where to read the event.
            var logDatabase = _logDatabasesManager.GetById(logDatabaseId);
            var result = _logSearchManager.FlowEvent(eventId, logDatabase);
            // GetFieldValues turns the event into a dictionary of nine entries, and the helper
            // wraps it in an OK ApiCollection for this request.
            var message = HttpContext.GetOkApiCollection(GetFieldValues(result));
            return Ok(message);
        }
        catch (Exception exception)
        {
            // The text keeps the outer exception message and only the first inner exception. For
            // example, an outer "A" with inner "B" gives "Exception: 'A', InnerException: 'B'";
            // any deeper exceptions are not included.
            var errorMessage = $"Exception: '{exception.Message}'";
            if (exception.InnerException is not null)
            {
                errorMessage += $", InnerException: '{exception.InnerException.Message}'";
            }

            string message = $"An error occurred while accessing the message with event id '{eventId}', exception '{errorMessage}'";
            // The failure is written to the audit log with status Failed at FaultsAndErrors level,
            // in addition to the structured logger entry below.
            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.FaultsAndErrors));

            var responseMessage = ApiCollectionHelper.GetApiCollection(500, nameof(GetMessageFieldValues), exception);

            // The request URI and the error text from the ApiCollection are logged as named
            // placeholders, so they appear as structured properties rather than as part of a
            // formatted string.
            _logger.LogError(exception, "Uri: '{MessageController_GetMessageFieldValues_RequestUri}', {MessageController_GetMessageFieldValues_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
            return StatusCode(500, responseMessage);
        }
    }

    /// <summary>
    /// Get Message Context.
    /// </summary>
    /// <param name="logViewId">The log view id.</param>
    /// <param name="messageId">The message id.</param>
    /// <param name="logDatabaseId">The log database id.</param>
    /// <returns>
    /// A Message Context Value Collection in JSON format.
    /// </returns>
    [ProducesResponseType(200, Type = typeof(MessageContext))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("GetMessageContext")]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetMessageContext(int logViewId, Guid messageId, int logDatabaseId)
    {
        // The correlation id and timer feed only the audit entry that is saved if the lookup
        // throws.
        var logAuditHelper = new LogAuditHelper("Web API", "MessageController GetMessageContext", $"IP-address: {HttpContext.Connection.RemoteIpAddress}") { CorrelationId = SequentialGuid.NewSequentialGuid() };
        logAuditHelper.StartTimer();

        try
        {
            var (statusCode, errorMessage, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);

            if (logView == null)
            {
                return StatusCode(statusCode, errorMessage);
            }

            var logDatabase = _logDatabasesManager.GetById(logDatabaseId);
            // The message context is an enumerable of key and value pairs read for the message id
            // in the chosen log database.
            var context = _messageManager.GetMessageContext(messageId, logDatabase);

            // The context is put into a Collection by hand, one Item per pair, instead of passing
            // the dictionary through GetOkApiCollection.
            var data = new Collection()
            {
                Items = new List<Item>(),
            };
            foreach (var item in context)
            {
                data.Items.Add(new Item
                {
                    Data = new MessageContext()
                    {
                        Key = item.Key,
                        Value = item.Value ?? string.Empty,
                    },
                });
            }

            // GetApiCollectionFromCollection wraps an already-built Collection, unlike the
            // GetOkApiCollection calls elsewhere that wrap plain objects.
            var message = HttpContext.GetApiCollectionFromCollection(data);
            return Ok(message);
        }
        catch (Exception exception)
        {
            var errorMessage = $"Exception: '{exception.Message}'";
            if (exception.InnerException is not null)
            {
                errorMessage += $", InnerException: '{exception.InnerException.Message}'";
            }

            string message = $"An error occurred while accessing the message with message id '{messageId}', exception '{errorMessage}'";
            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.FaultsAndErrors));

            var responseMessage = ApiCollectionHelper.GetApiCollection(500, nameof(GetMessageContext), exception);

            _logger.LogError(exception, "Uri: '{MessageController_GetMessageContext_RequestUri}', {MessageController_GetMessageContext_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
            return StatusCode(500, responseMessage);
        }
    }

    /// <summary>
    /// Exports the events.
    /// </summary>
    /// <param name="eventsToExport">The events to export.</param>
    /// <param name="logViewId">The log view id.</param>
    /// <returns>IActionResult.</returns>
    /// <response code="200">Returns JSON payload.</response>
    /// <response code="500">Internal Server Error</response>
    [ProducesResponseType(200, Type = typeof(Gallerel.Libraries.Contracts.LogRestApi.LogEvent))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("ExportEvents")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    public IActionResult ExportEvents([FromBody] List<EventItem> eventsToExport, int logViewId)
    {
        // The Administrator policy guards this endpoint. The audit helper is shared by the success
        // audit of a single-event export and by the failure audit.
        var logAuditHelper = new LogAuditHelper("Web API", "MessageController ExportEvent", $"IP-address: {HttpContext.Connection.RemoteIpAddress}") { CorrelationId = SequentialGuid.NewSequentialGuid() };
        logAuditHelper.StartTimer();

        string message;
        try
        {
            // Exactly one event yields a plain JSON file. Any other count, including an empty
            // list, takes the zip path; an empty list yields an archive with no entries.
            if (eventsToExport.Count == 1)
            {
                // The out parameters report the database used and whether a body was included.
                // They are needed only for the audit text below.
                var result = ExportEventInternal(eventsToExport.Single(), out var logDatabase, out var containsBody, out var logDateTime);

                // The audit line records the event id, the database and server, the log view, and
                // " containing a body" when body bytes were exported. It is saved as a Warning at
                // Operations level before the file is returned.
                message = $"User exported event with event id '{eventsToExport.Single().EventId}' in database '{logDatabase.Database}' on server '{logDatabase.Server}' referring to Log View with id {logViewId}{(containsBody ? " containing a body" : string.Empty)}";
                _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Warning, LogAuditLevel.Operations));
                var stream = result.GenerateStreamFromString();
                // The generated stream is rewound so that the File result streams the JSON from
                // its first byte.
                stream.Position = 0;

                var isAttachment = true;
                // The disposition text is built with the name event_{EventId}.json, and
                // isAttachment selects "attachment" over "inline".
                var cd = new System.Net.Mime.ContentDisposition
                {
                    FileName = $"event_{eventsToExport.Single().EventId}.json",
                    DispositionType = isAttachment ? "attachment" : "inline",
                };

                return File(stream, "application/json", cd.ToString());
            }

            // This buffer is disposed when the method returns. That is why the response uses a
            // separate stream built from a byte copy, made further down.
            using var memoryStream = new MemoryStream();

            // The zip stream from MessagePackageStream is drained into memoryStream. It is closed
            // in the finally block even if the copy throws, and disposed again by the using block.
            using (var stream = MessagePackageStream(eventsToExport))
            {
                try
                {
                    CopyTo(stream, memoryStream);
                }
                finally
                {
                    stream.Close();
                }
            }

            memoryStream.Position = 0;

            var fileDispositionContent = new System.Net.Mime.ContentDisposition
            {
                FileName = "Gallerel_event_export_" + DateTimes.ToFormatedShortDate(DateTime.Now, "sv-SE") + ".zip",
                DispositionType = "attachment",
            };
            // ToArray copies the whole buffer no matter where its position is. Wrapping the bytes
            // in a new MemoryStream gives the File result a stream that outlives the disposed
            // memoryStream.
            var fileBytes = memoryStream.ToArray();
            return File(new MemoryStream(fileBytes), "application/zip", fileDispositionContent.ToString());
        }
        catch (Exception exception)
        {
            var errorMessage = $"Exception: '{exception.Message}'";
            if (exception.InnerException is not null)
            {
                errorMessage += $", InnerException: '{exception.InnerException.Message}'";
            }

            // The audit text does not name which event failed. Only the exception and inner
            // exception messages are recorded.
            message = $"An error occurred while exporting the events, exception '{errorMessage}'";
            _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Failed, LogAuditLevel.FaultsAndErrors));

            var responseMessage = ApiCollectionHelper.GetApiCollection(500, nameof(ExportEvents), exception);

            _logger.LogError(exception, "Uri: '{MessageController_ExportEvents_RequestUri}', {MessageController_ExportEvents_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
            return StatusCode(500, responseMessage);
        }
    }

    /// <summary>
    /// Message package stream.
    /// </summary>
    /// <param name="eventsToExport">The events to export.</param>
    /// <returns>
    /// System.IO.Stream.
    /// </returns>
    private Stream MessagePackageStream(List<EventItem> eventsToExport)
    {
        // The caller owns this memory stream and reads it after the method returns, so it must
        // stay open after the zip writer is closed.
        var outputMemStream = new MemoryStream();
        var zipStream = new ZipOutputStream(outputMemStream);

        foreach (var eventToExport in eventsToExport)
        {
            // Each event is exported on its own, so every entry may come from a different log
            // database. The containsBody value is not used here.
            var result = ExportEventInternal(eventToExport, out var logDatabase, out var containsBody, out var logDateTime);

            // Entries are named by event id, so two request items with the same EventId produce
            // two entries with the same name. The entry timestamp is the event's LogDateTime
            // without its offset.
            var newEntry = new ZipEntry($"event_{eventToExport.EventId}.json")
            {
                DateTime = logDateTime.DateTime,
            };

            // PutNextEntry must come before any data is written for this entry. CloseEntry below
            // must finish the entry before the next PutNextEntry.
            zipStream.PutNextEntry(newEntry);

            // A 4096-byte copy buffer is allocated for every entry and used by StreamUtils.Copy to
            // move the JSON into the zip stream.
            var buffer = new byte[4096];

            StreamUtils.Copy(result.GenerateStreamFromString(), zipStream, buffer);
            zipStream.CloseEntry();
        }

        // Don't close OutputStream class-wide Stream -  it's needed when sending the request.
        // Make sure to leave IsStreamOwner=true if OUTPUT will not be accessed
        // after zipOut.Close(), as this is what closes the stream.
        zipStream.IsStreamOwner = false;
        // Close writes the archive's central directory. Because IsStreamOwner is false,
        // outputMemStream stays open and readable afterwards.
        zipStream.Close();

        // The stream is rewound so that the caller's copy starts at the first byte of the archive.
        outputMemStream.Position = 0;

        return outputMemStream;
    }

    /// <summary>
    /// Builds the JSON export of one event. It loads the event from its log database, adds the
    /// message context and the raw body when they exist, and serializes the result through
    /// ExportEventHelper.GetModelToRestApiContract. The out values hand the database, a body flag
    /// and the event time back to ExportEvents and MessagePackageStream.
    /// </summary>
    private string ExportEventInternal(EventItem eventToExport, out LogDatabase logDatabase, out bool containsBody, out DateTimeOffset logDateTime)
    {
        logDatabase = this._logDatabasesManager.GetById(eventToExport.LogDatabaseId);
        var flowEvent = this._logSearchManager.FlowEvent(eventToExport.EventId, logDatabase);
        // The event time is passed out so that MessagePackageStream can stamp the zip entry with
        // it.
        logDateTime = flowEvent.LogDateTime;

        Dictionary<string, string> messageContext = null;
        byte[] body = null;
        // Context and body are only looked up for events that have a message GUID. Without one,
        // both stay null in the exported contract.
        if (flowEvent.MessageGuid is not null)
        {
            messageContext = this._messageManager.GetMessageContext(flowEvent.MessageGuid.Value, logDatabase);

            // The body is fetched only when the event reports at least one message body. Any
            // failure while reading it is swallowed, so the event is still exported, just without
            // a body.
            if (flowEvent.NumberOfMessageBodies > 0)
            {
                try
                {
                    var messageStream = this._messageManager.GetMessageBodyStream(flowEvent.MessageGuid.Value, logDatabase);
                    if (messageStream is not null)
                    {
                        // The StreamReader's BaseStream is read as raw bytes, so no text decoding
                        // happens before the body goes into the contract.
                        body = ReadFully(messageStream.BaseStream);
                    }
                }
                catch
                {
                    // Do nothing, no body to export
                }
            }
        }

        var result = JsonConvert.SerializeObject(ExportEventHelper.GetModelToRestApiContract(flowEvent, body, messageContext));

        // The flag is true whenever body bytes were read, even if the array is empty. A stored
        // body of zero bytes still reports "containing a body".
        containsBody = body is not null;
        return result;
    }

    /// <summary>
    /// Get field values.
    /// </summary>
    /// <param name="e">The event.</param>
    /// <returns>Dictionary.</returns>
    private static Dictionary<string, object> GetFieldValues(Event e)
    {
        // Most keys are nameof expressions and follow the Event property names, so renaming those
        // properties changes the keys. Three keys are fixed literals that differ from their
        // properties: "MessageGUID", "TotalSize" and "EndPointDirection". Both direction enums are
        // sent as their string names.
        return new Dictionary<string, object>()
        {
            { nameof(Event.EventId), e.EventId },
            { nameof(Event.LogDateTime), e.LogDateTime },
            { "MessageGUID", e.MessageGuid },
            { nameof(Event.LocalInterchangeId), e.LocalInterchangeId },
            { nameof(Event.ApplicationInterchangeId), e.ApplicationInterchangeId },
            { "TotalSize", e.Size },
            { "EndPointDirection", e.EndpointDirection.ToString() },
            { nameof(Event.EventDirection), e.EventDirection.ToString() },
            { nameof(Event.OriginalMessageTypeName), e.OriginalMessageTypeName },
        };
    }

    /// <summary>
    /// Copies to.
    /// </summary>
    /// <param name="src">The source.</param>
    /// <param name="dest">The destination.</param>
    private static void CopyTo(Stream src, Stream dest)
    {
        // Copies in 4096-byte chunks from the source's current position until Read returns 0.
        // Neither stream is rewound or closed here.
        byte[] bytes = new byte[4096];

        int cnt;

        while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
        {
            dest.Write(bytes, 0, cnt);
        }
    }

    /// <summary>
    /// Reindex events.
    /// </summary>
    /// <param name="logViewId">The log view id.</param>
    /// <param name="eventsToReindex">The events to reindex.</param>
    /// <returns>Returns ApiResponse.</returns>
    /// <response code="200">Events are re-indexed.</response>
    /// <response code="500">Internal Server Error</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="500">Internal Server Error</response>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("Reindex")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    public async Task<ActionResult<ApiCollection>> Reindex(int logViewId, List<EventItem> eventsToReindex)
    {
        // Access is checked here, but auditing and the reindex call itself happen in
        // Reindex_Internal.
        try
        {
            var (statusCode, errorMessage, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);

            if (logView == null)
            {
                return StatusCode(statusCode, errorMessage);
            }

            // The ActionResult from Reindex_Internal is returned as it is, whether it is 200, 500
            // or 503.
            var result = await Reindex_Internal(eventsToReindex);
            return result;
        }
        catch (Exception exception)
        {
            // Exceptions are classified by their message text. A message containing "IsAlive
            // failed" gets the "logging service is offline" wording; both branches still answer
            // 500.
            if (exception.Message.IndexOf("IsAlive failed") != -1)
            {
                var responseMessage = ApiCollectionHelper.GetApiCollection(500, "Failed to reindex messages, logging service is offline", exception);

                _logger.LogError(exception, "Uri: '{MessageController_Reindex_RequestUri}', {MessageController_Reindex_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
                return StatusCode(500, responseMessage);
            }
            else
            {
                var responseMessage = ApiCollectionHelper.GetApiCollection(500, "Failed to reindex messages", exception);

                _logger.LogError(exception, "Uri: '{MessageController_Reindex_RequestUri}', {MessageController_Reindex_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
                return StatusCode(500, responseMessage);
            }
        }
    }

    /// <summary>
    /// Remove one or multiple event(s).
    /// </summary>
    /// <param name="logViewId">The log view id.</param>
    /// <param name="events">List of events.</param>
    /// <returns>IActionResult.</returns>
    /// <response code="200">Event(s) removed.</response>
    /// <response code="500">Internal Server Error</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="500">Internal Server Error</response>
    [ProducesResponseType(200)]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("Remove")]
    [AcceptVerbs(new string[] { "DELETE", "POST" })]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> RemoveEvents(int logViewId, [FromBody] List<EventItem> events)
    {
        // One StringBuilder is reused for the three audit texts: the per-event removal list, the
        // removal count and the failure text.
        var stringBuilder = new StringBuilder();
        // The correlation id set here is also handed to DeleteEvents. This ties the deletion to
        // the audit entries written before and after it.
        var logAuditHelper = new LogAuditHelper("Web API", "MessageController Remove", "IP-address: " + HttpContext.Connection.RemoteIpAddress?.ToString()) { CorrelationId = SequentialGuid.NewSequentialGuid() };
        logAuditHelper.StartTimer();

        try
        {
            var (statusCode, errorMessage, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);

            if (logView == null)
            {
                return StatusCode(statusCode, errorMessage);
            }

            // Per-request memo tables so that each message type and endpoint is loaded at most
            // once, however many events share it.
            Dictionary<int, MessageType> messageTypeLookup = [];
            Dictionary<int, EndPoint> endPointLookup = [];

            // Caches whatever GetById returns, including null. A missing message type is therefore
            // also looked up only once.
            MessageType GetMessageType(int messageTypeId)
            {
                if (!messageTypeLookup.ContainsKey(messageTypeId))
                {
                    var messageType = _messageTypeManager.GetById(messageTypeId);
                    messageTypeLookup[messageTypeId] = messageType;
                }

                return messageTypeLookup[messageTypeId];
            }

            // Works the same way as GetMessageType for endpoints, null results included.
            EndPoint GetEndPoint(int endPointId)
            {
                if (!endPointLookup.ContainsKey(endPointId))
                {
                    var endPoint = _endPointManager.GetById(endPointId);
                    endPointLookup[endPointId] = endPoint;
                }

                return endPointLookup[endPointId];
            }

            var eventsToDelete = new List<EventItem>();

            // Events are grouped by LogDatabaseId, so each log database is loaded once per group
            // rather than once per event.
            foreach (var logDatabaseId in events.GroupBy(eventItem => eventItem.LogDatabaseId))
            {
                var logDatabase = this._logDatabasesManager.GetById(logDatabaseId.Key);
                foreach (var eventToRemove in logDatabaseId)
                {
                    // An event not found in its database is skipped without a trace. It is not
                    // deleted, not audited and not included in the response.
                    var flowEvent = this._logSearchManager.FlowEvent(eventToRemove.EventId, logDatabase);

                    if (flowEvent is not null)
                    {
                        flowEvent.MessageType = GetMessageType(flowEvent.MessageTypeId);
                        flowEvent.EndPoint = GetEndPoint(flowEvent.EndpointId);

                        eventsToDelete.Add(eventToRemove);

                        // The configured message type and endpoint names are preferred. The names
                        // stored on the event are the fallback when the lookup returned null.
                        var messageTypeName = flowEvent.OriginalMessageTypeName;
                        if (flowEvent.MessageType is not null)
                        {
                            messageTypeName = flowEvent.MessageType.Name;
                        }

                        var endPointName = flowEvent.EndpointName;
                        if (flowEvent.EndPoint is not null)
                        {
                            endPointName = flowEvent.EndPoint.Name;
                        }

                        // Each event adds three lines to the audit text. The explicit "\r\n" on
                        // the last line leaves a blank line between events.
                        stringBuilder.AppendLine($"User will remove Event ({eventToRemove.EventId}), Log Date Time: {flowEvent.LogDateTime},")
                            .AppendLine($"Message Type: '{messageTypeName}', Endpoint: (Id: {flowEvent.EndpointId}) '{endPointName}'")
                            .AppendLine($"From database '{logDatabase.Database}' on server '{logDatabase.Server}' referring to Log View with id {logViewId}\r\n");
                    }
                }
            }

            // The list of events to remove is audited before deletion, so the intent is recorded
            // even if DeleteEvents throws.
            _auditManager.Save(logAuditHelper.CreateLog(stringBuilder.ToString(), LogAuditStatus.Warning, LogAuditLevel.Operations));

            // The cast is valid because CorrelationId was set when the helper was created at the
            // start of the method.
            this._eventManager.DeleteEvents(eventsToDelete, (Guid)logAuditHelper.CorrelationId);

            stringBuilder.Clear();
            // The count covers only the events that were found and passed to DeleteEvents, not the
            // number of items in the request.
            stringBuilder.AppendLine($"All {eventsToDelete.Count} events where removed");

            _auditManager.Save(logAuditHelper.CreateLog(stringBuilder.ToString(), LogAuditStatus.Warning, LogAuditLevel.Operations));

            // The items marked here are the request's own EventItem objects, which now carry the
            // comment back to the caller in the response.
            foreach (var eventToDelete in eventsToDelete)
            {
                eventToDelete.Comment = "Event was removed";
            }

            var responseMessage = HttpContext.GetOkApiCollection(eventsToDelete);
            return Ok(responseMessage);
        }
        catch (Exception exception)
        {
            // The failure text keeps only the outer exception message. It is audited at Operations
            // level, unlike the FaultsAndErrors level used by the other endpoints.
            stringBuilder.Clear();
            stringBuilder.AppendLine($"Failed to remove one or more events, error: {exception.Message}");

            _auditManager.Save(logAuditHelper.CreateLog(stringBuilder.ToString(), LogAuditStatus.Failed, LogAuditLevel.Operations));

            var responseMessage = ApiCollectionHelper.GetApiCollection(500, "Failed to remove one or more events", exception);

            _logger.LogError(exception, "Uri: '{MessageController_RemoveEvents_RequestUri}', {MessageController_RemoveEvents_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
            return StatusCode(500, responseMessage);
        }
    }

    /// <summary>
    /// Resend one or multiple event(s).
    /// </summary>
    /// <param name="logViewId">The log view id.</param>
    /// <param name="eventsToResend">The events to resend.</param>
    /// <param name="useOriginalFilenames">If original filenames should be used.</param>
    /// <param name="tryResolveCustomLocation">Try to get the if from the context.</param>
    /// <param name="overwrite">Overwrite Option from Webviewer resend dialog for properties</param>
    /// <param name="editedDestination">Changed destination path for Resend operation</param>
    /// <returns>Returns ApiResponse.</returns>
    /// <response code="200">Returns JSON payload with LogEvents for one or multiple event(s).</response>
    /// <response code="500">Internal Server Error</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="400">Bad Request</response>
    /// <response code="404">Not Found</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<RequestStatus>))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [Route("Resend")]
    [Authorize(Policy = "Authenticated")]
    [HttpPost]
    public async Task<ActionResult<ApiCollection>> Resend(int logViewId, [FromBody] List<MessageDestination> eventsToResend, bool useOriginalFilenames = false, bool? tryResolveCustomLocation = false, bool overwrite = false, string editedDestination = null)
    {
        try
        {
            // One audit helper, and so one correlation id, is shared by every SendMessage call in
            // this batch.
            var logAuditHelper = new LogAuditHelper("Web API", "MessageController Resend", "IP-address: " + HttpContext.Connection.RemoteIpAddress?.ToString()) { CorrelationId = SequentialGuid.NewSequentialGuid() };
            logAuditHelper.StartTimer();

            var (statusCode, errorMessage, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);

            if (logView == null)
            {
                return StatusCode(statusCode, errorMessage);
            }

            // Resending needs the MessageView_Repair_Resume permission in this log view. Without
            // it the answer is 400, not 401 or 403.
            if (!logView.IsPermitted(PermissionObjectTypes.MessageView_Repair_Resume, null))
            {
                var badResponseMessage = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Resend operation is not allowed for you in this Log View");
                return BadRequest(badResponseMessage);
            }

            var result = new List<RequestStatus>();
            // Holds the most recently used log database, which is reloaded only when the next item
            // names a different id. For example, the ids 1, 1, 2, 1 cause three lookups.
            LogDatabase logDatabase = null;

            // Items with an empty EventId are skipped without producing a status entry, so the
            // result can be shorter than the request.
            foreach (var eventToResend in eventsToResend.Where(m => m.EventId != Guid.Empty))
            {
                if (logDatabase?.LogDatabaseId != eventToResend.LogDatabaseId)
                {
                    logDatabase = _logDatabasesManager.GetById(eventToResend.LogDatabaseId);
                }

                var eventPayload = _logSearchManager.FlowEvent(eventToResend.EventId, logDatabase);
                // A missing event is reported as a failed status, and the loop moves on to the
                // next item.
                if (eventPayload is null)
                {
                    result.Add(new RequestStatus()
                    {
                        StatusOk = false,
                        Message = $"No Event found for Event Id {eventToResend.EventId}",
                    });
                    continue;
                }

                StreamReader body = null;
                if (eventPayload.MessageGuid.HasValue)
                {
                    // The body can only be found through the message GUID. Without a GUID, body
                    // stays null and the item is reported as having no body.
                    body = _messageManager.GetMessageBodyStream((Guid)eventPayload.MessageGuid, logDatabase);
                }

                if (body is not null)
                {
                    // The body is copied into a MemoryStream because DecideMessageDestination
                    // rewinds and reads it several times.
                    var bodyStream = new MemoryStream();
                    body.BaseStream.CopyTo(bodyStream);
                    // Context and EndPoint must be set before DecideMessageDestination is called,
                    // because its routing checks both of them.
                    eventPayload.Context = _messageManager.GetMessageContext((Guid)eventPayload.MessageGuid, logDatabase);
                    eventPayload.EndPoint = _endPointManager.GetById(eventPayload.EndpointId);

                    // skipBody is false, so the destination carries the body bytes that
                    // SendMessage will deliver.
                    var destination = DecideMessageDestination(eventPayload, bodyStream, out var encoding, skipBody: false, useOriginalFilenames, tryResolveCustomLocation, editedDestination);
                    if (destination.File is not null)
                    {
                        // The overwrite choice from the request replaces the default of true that
                        // DecideMessageDestination sets for file destinations.
                        destination.File.Overwrite = overwrite;
                    }

                    // Set other Webviewer resend dialog override parameters
                    destination.Comment = eventToResend.Comment;

                    if (destination.Msmq is not null)
                    {
                        // When the destination resolves to MSMQ, the request item must carry an
                        // Msmq object. Its Transactional value replaces the configured default.
                        destination.Msmq.Transactional = eventToResend.Msmq.Transactional;
                    }

                    if (!useOriginalFilenames && eventToResend.File is not null && destination.File is not null)
                    {
                        // Override name in destination background
                        //
                        // Only if user asked for it, when replaying or resending an event.

                        var newDestinationFileName = LogEventsController.GetPhysicalIdFromPath(eventToResend.File.Filename ?? string.Empty);

                        if (!string.IsNullOrWhiteSpace(newDestinationFileName))
                        {
                            destination.File.Filename = newDestinationFileName;
                        }
                    }

                    // The word "resent" is put into the audit texts that SendMessage writes for
                    // this item.
                    var resultStatus = await SendMessage(destination, logAuditHelper, eventPayload.EventId, "resent", encoding);
                    result.Add(resultStatus);
                }
                else
                {
                    // An event without a readable body gives a failed status rather than an
                    // exception, so the rest of the batch still goes ahead.
                    result.Add(new RequestStatus()
                    {
                        StatusOk = false, Message = $"Message for event {eventPayload.EventId} was not resent due to missing message body",
                    });
                }
            }

            var apiResult = HttpContext.GetOkApiCollection(result, new Pagination(0, 0, 0));

            return Ok(apiResult);
        }
        catch (Exception exception)
        {
            // Any exception aborts the whole batch. Statuses gathered so far are not returned, and
            // only the logger records the failure.
            var responseMessage = ApiCollectionHelper.GetApiCollection(500, "Resend multiple messages", exception);

            _logger.LogError(exception, "Uri: '{MessageController_Resend_RequestUri}', {MessageController_Resend_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
            return StatusCode(500, responseMessage);
        }
    }

    /// <summary>
    /// Get Destination for an event.
    /// </summary>
    /// <param name="logViewId">The log view id.</param>
    /// <param name="eventId">The event id.</param>
    /// <param name="logDatabaseId">The log database id.</param>
    /// <param name="tryResolveCustomLocation">Try to get the if from the context.</param>
    /// <returns>
    /// A Message destination.
    /// </returns>
    /// <remarks>
    /// This method will return a destination object for an event.
    ///
    /// The destination object will contain information on destinations for the event, currently File, MSMQ, Webhook and resend if original destination and filename should be used.
    ///
    /// This method will call another method to decide the destination object.
    /// </remarks>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(MessageDestination))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [Route("Destination")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> Destination(int logViewId, Guid eventId, int logDatabaseId, bool? tryResolveCustomLocation = false)
    {
        try
        {
            var (statusCode, errorMessage, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);

            if (logView == null)
            {
                return StatusCode(statusCode, errorMessage);
            }

            var logDatabase = _logDatabasesManager.GetById(logDatabaseId);
            var eventPayload = this._logSearchManager.FlowEvent(eventId, logDatabase);
            // A missing event and an event without a message GUID are both answered with 404, each
            // with its own message.
            if (eventPayload is null)
            {
                var notFoundResponse = ApiCollectionHelper.GetApiCollection(404, $"Not Found. No message found for Event id: {eventId}");
                return NotFound(notFoundResponse);
            }

            if (eventPayload.MessageGuid is null)
            {
                var message = $"Not Found. There is no message body for event id '{eventId}'";
                var notFoundResponse = ApiCollectionHelper.GetApiCollection(404, message);
                return NotFound(notFoundResponse);
            }

            // The body stream may be null. The MemoryStream below then stays empty and is still
            // passed on, because DecideMessageDestination always rewinds and reads it.
            var messageBodyStream = this._messageManager.GetMessageBodyStream((Guid)eventPayload.MessageGuid, logDatabase);

            eventPayload.Context = _messageManager.GetMessageContext((Guid)eventPayload.MessageGuid, logDatabase);
            eventPayload.EndPoint = _endPointManager.GetById(eventPayload.EndpointId);

            // Populate a memory stream with the body stream, so we can reset position to 0 when consumed multiple times
            var stream = new MemoryStream();
            if (messageBodyStream is not null)
            {
                messageBodyStream.BaseStream.CopyTo(stream);
            }

            // skipBody leaves body bytes out of the response. useOriginalFilename keeps the
            // resolved filename instead of replacing it with a new GUID. The body is still read,
            // to detect XML and set the message encoding.
            var result = this.DecideMessageDestination(eventPayload, stream, out var encoding, skipBody: true, useOriginalFilename: true, tryResolveCustomLocation);

            var responseMessage = HttpContext.GetOkApiCollection(result);

            return Ok(responseMessage);
        }
        catch (Exception exception)
        {
            var responseMessage = ApiCollectionHelper.GetApiCollection(500, "Get Destination for Event", exception);

            _logger.LogError(exception, "Uri: '{MessageController_Destination_RequestUri}', {MessageController_Destination_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
            return StatusCode(500, responseMessage);
        }
    }

    /// <summary>
    /// Get Destinations for multiple event(s).
    /// </summary>
    /// <param name="logViewId">The log view id.</param>
    /// <param name="events">Events to get destinations for.</param>
    /// <param name="useOriginalFilename">if true use original filename.</param>
    /// <param name="tryResolveCustomLocation">Try to get the if from the context.</param>
    /// <param name="editedDestination">Edited destination path</param>
    /// <returns>
    /// A Message destination.
    /// </returns>
    /// <remarks>
    /// This method will return a list of destination objects for multiple events.
    ///
    /// The destination object will contain information on destinations for the event, currently File, MSMQ, Webhook and resend if original destination and filename should be used.
    ///
    /// This method will call another method to decide the destination object.
    /// </remarks>
    [HttpPost]
    [ProducesResponseType(200, Type = typeof(IEnumerable<MessageDestinationsResend>))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [Route("Destinations")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> Destinations(int logViewId, [FromBody] List<MessageDestination> events, bool useOriginalFilename = false, bool? tryResolveCustomLocation = false, string editedDestination = null)
    {
        try
        {
            var (statusCode, errorMessage, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);

            if (logView == null)
            {
                return StatusCode(statusCode, errorMessage);
            }

            List<MessageDestinationsResend> result = [];
            foreach (var messageDestination in events)
            {
                // The log database is looked up again for every item. There is no reuse between
                // items as there is in Resend.
                var logDatabase = _logDatabasesManager.GetById(messageDestination.LogDatabaseId);
                var flowEvent = _logSearchManager.FlowEvent(messageDestination.EventId, logDatabase);
                if (flowEvent is not null)
                {
                    System.IO.MemoryStream body;
                    // Events that are not found, or have no message GUID, are left out of the
                    // result with no entry explaining why.
                    if (flowEvent.MessageGuid.HasValue)
                    {
                        flowEvent.Context = _messageManager.GetMessageContext(flowEvent.MessageGuid.Value, logDatabase);
                        flowEvent.EndPoint = _endPointManager.GetById(flowEvent.EndpointId);

                        body = new MemoryStream();

                        try
                        {
                            var messageBodyStream = _messageManager.GetMessageBodyStream(flowEvent.MessageGuid.Value, logDatabase);

                            if (messageBodyStream is not null)
                            {
                                messageBodyStream.BaseStream.CopyTo(body);
                            }
                        }
                        catch
                        {
                            // A failure while reading the body skips this event entirely, so it
                            // gets no destination entry.
                            continue;
                        }

                        // The destination is wrapped in MessageDestinationsResend, which adds the
                        // ShowWarning and Warning fields filled in below.
                        result.Add(new MessageDestinationsResend(this.DecideMessageDestination(flowEvent, body, out var encoding, true, useOriginalFilename, tryResolveCustomLocation, editedDestination)));
                    }
                }
            }

            // File destinations are grouped by their combined path and filename, to find items
            // that would write to the same file.
            var filePaths = result.Where(md => md.DestinationType == MessageDestinationType.File).GroupBy(md => Path.Combine(md.File.Path, md.File.Filename));
            foreach (var group in filePaths)
            {
                // The existence check runs against the file system of the server running this API.
                var fileExists = System.IO.File.Exists(group.Key);

                // When several items share a path, each item states how many others collide with
                // it. For example, three items on an existing file each get "File already exists
                // at the specified path, and 2 files will be written to the same path"; two items
                // get "1 file".
                if (group.Count() > 1)
                {
                    foreach (var destinationsResend in group)
                    {
                        destinationsResend.ShowWarning = true;
                        if (fileExists)
                        {
                            destinationsResend.Warning = "File already exists at the specified path, and ";
                        }

                        // Warning starts as null, and null concatenated with a string gives just
                        // the string, so the first append needs no initialization.
                        destinationsResend.Warning += $"{group.Count() - 1} file{(group.Count() > 2 ? "s" : "")} will be written to the same path";
                    }
                }
                else if (fileExists)
                {
                    // A single item whose target file already exists only gets the "already
                    // exists" warning.
                    foreach (var destinationsResend in group)
                    {
                        destinationsResend.ShowWarning = true;
                        destinationsResend.Warning = "File already exists at the specified path";
                    }
                }
            }

            foreach (var messageDestinationsResend in result)
            {
                // This check runs after the collision warnings and appends to them on a new line.
                // An item can end with both "File already exists…" and "Destination path does not
                // exist".
                if (messageDestinationsResend.DestinationType == MessageDestinationType.File && !Directory.Exists(messageDestinationsResend.File.Path))
                {
                    messageDestinationsResend.ShowWarning = true;
                    if (!string.IsNullOrEmpty(messageDestinationsResend.Warning))
                    {
                        messageDestinationsResend.Warning += "\n";
                    }

                    messageDestinationsResend.Warning += "Destination path does not exist";
                }
            }

            var responseMessage = HttpContext.GetOkApiCollection(result, new Pagination((long)result.Count, -1, -1));
            return Ok(responseMessage);
        }
        catch (Exception exception)
        {
            var responseMessage = ApiCollectionHelper.GetApiCollection(500, "Get Destinations for Events", exception);

            _logger.LogError(exception, "Uri: '{MessageController_Destinations_RequestUri}', {MessageController_Destinations_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
            return StatusCode(500, responseMessage);
        }
    }

    /// <summary>
    /// Repair a message and resend it.
    /// </summary>
    /// <param name="logViewId">The log view id.</param>
    /// <param name="messageDestination">The message destination.</param>
    /// <returns>ActionResult&lt;ApiCollection&gt;.</returns>
    /// <response code="200">Returns JSON payload with LogEvents for one.</response>
    /// <response code="500">Internal Server Error</response>
    /// <response code="401">Unauthorized</response>
    /// <response code="400">Bad Request</response>
    /// <response code="404">Not Found</response>
    [ProducesResponseType(200, Type = typeof(RequestStatus))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [Route("Repair")]
    [Authorize(Policy = "Authenticated")]
    [HttpPost]
    public async Task<ActionResult<ApiCollection>> Repair(int logViewId, [FromBody] MessageDestination messageDestination)
    {
        try
        {
            var logAuditHelper = new LogAuditHelper("Web API", "MessageController Repair", "IP-address: " + HttpContext.Connection.RemoteIpAddress?.ToString()) { CorrelationId = SequentialGuid.NewSequentialGuid() };
            logAuditHelper.StartTimer();

            var (statusCode, errorMessage, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);

            if (logView == null)
            {
                return StatusCode(statusCode, errorMessage);
            }

            // Repairing needs the MessageView_Repair_Edit permission, which is a separate
            // permission from the one Resend checks.
            if (!logView.IsPermitted(PermissionObjectTypes.MessageView_Repair_Edit, null))
            {
                var badResponseMessage = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Repair operation is not allowed for you in this Log View");
                return BadRequest(badResponseMessage);
            }

            var logDatabase = _logDatabasesManager.GetById(messageDestination.LogDatabaseId);
            // The event must exist in the given database. Its message GUID is then used to find
            // the stored body that the repair starts from.
            var eventPayload = _logSearchManager.FlowEvent(messageDestination.EventId, logDatabase);
            if (eventPayload is null)
            {
                var notFoundResponse = ApiCollectionHelper.GetApiCollection(404, $"Not Found. No message found for Event id: {messageDestination.EventId}");
                return NotFound(notFoundResponse);
            }

            // GetMessageTo returns the sub-object that matches DestinationType. It is null for an
            // unknown type, or when the client left that sub-object out.
            var messageTo = GetMessageTo(messageDestination);
            if (messageTo is null)
            {
                var badRequestResponse = ApiCollectionHelper.GetApiCollection(400, $"Bad Request. The repaired message has no destination");
                return BadRequest(badRequestResponse);
            }

            // Get body stream. It is used as base to transform it to required bytes to send to destination.
            byte[] body = null;
            // The body comes from storage, not from the request. An event without a message GUID
            // or a stored body passes null to RepairBodyHelper.Build.
            if (eventPayload.MessageGuid is not null)
            {
                var messageBodyStream = _messageManager.GetMessageBodyStream((Guid)eventPayload.MessageGuid, logDatabase);
                if (messageBodyStream is not null)
                {
                    body = ReadFully(messageBodyStream.BaseStream);
                }
            }

            // Build combines the client's edited destination object with the stored body. It
            // returns the bytes to send, their encoding type, and an error text that takes
            // priority over the bytes.
            var (fixedBytes, MessageEncodingType, error) = RepairBodyHelper.Build(messageTo, body);

            if (error is not null)
            {
                var badRequestResponse = ApiCollectionHelper.GetApiCollection(400, $"Bad Request. {error}");
                return BadRequest(badRequestResponse);
            }

            // messageTo is the same object that messageDestination holds for this destination
            // type, so the bytes assigned here are what SendMessage delivers.
            messageTo.Body = fixedBytes;

            // The encoding comes from the type that Build chose, not from detecting the body the
            // way DecideMessageDestination does.
            var result = await SendMessage(messageDestination, logAuditHelper, messageDestination.EventId, "repaired", MessageEncodingManager.GetEncoding(MessageEncodingType));

            var collectionResult = HttpContext.GetOkApiCollection(result);
            return Ok(collectionResult);
        }
        catch (Exception exception)
        {
            var responseMessage = ApiCollectionHelper.GetApiCollection(500, "Repair a message", exception);

            _logger.LogError(exception, "Uri: '{MessageController_Repair_RequestUri}', {MessageController_Repair_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
            return StatusCode(500, responseMessage);
        }
    }

    /// <summary>
    /// Retrieves available resend webhooks.
    /// </summary>
    /// <returns>
    /// A list of resend webhook using ApiCollection format.
    /// </returns>
    /// <response code="401">Unauthorized</response>
    /// <response code="400">Bad Request</response>
    /// <response code="404">Not found</response>
    /// <response code="500">Internal Server Error</response>
    [ProducesResponseType(200, Type = typeof(MessageDestination))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [Route("GetResendWebhookSettings")]
    [Authorize(Policy = "Authenticated")]
    [HttpGet]
    public ActionResult<ApiCollection> GetResendWebhookSettings()
    {
        // There is no try/catch in this endpoint. A missing parameter or JSON that does not parse
        // ends in an unhandled exception, not an ApiCollection error.
        var json = _systemParameterManager.GetByKey(SystemParameterKeys.ResendWebhookSettings).Value;
        ResendWebhookSettings resendWebhookSettings = JsonConvert.DeserializeObject<ResendWebhookSettings>(
        json,
            new JsonSerializerSettings
            {
                Converters = new List<JsonConverter>
                {
                    new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync),
                },
            });

        // Only return webhooks that are enabled and order by order (if set), then by name
        resendWebhookSettings.Webhooks = resendWebhookSettings.Webhooks.Where(item => item.Enabled)
            .OrderBy(item => item.Order)
            .ThenBy(item => item.DisplayName)
            .ToList();

        // Set authentication to null, as we don't need and shouldn't use it, as its sent from inside this server
        foreach (var webhook in resendWebhookSettings.Webhooks)
        {
            // Authentication is removed before the settings go to the client. SendMessage reloads
            // the settings itself whenever it needs the credentials.
            webhook.Authentication = null;
        }

        var response = HttpContext.GetOkApiCollection(resendWebhookSettings);
        return Ok(response);
    }

    /// <summary>
    /// Sends the message.
    /// </summary>
    /// <param name="messageDestination">Message destination object.</param>
    /// <param name="logAuditHelper">The audit helper.</param>
    /// <param name="eventId">Event id.</param>
    /// <param name="type">Event Payload.</param>
    /// <param name="encoding">Event encoding.</param>
    /// <returns>Request status.</returns>
    private async Task<RequestStatus> SendMessage(MessageDestination messageDestination, LogAuditHelper logAuditHelper, Guid eventId, string type, Encoding encoding)
    {
        RequestStatus sendResult;

        // DestinationType alone picks the sender. The encoding argument is passed only to the file
        // and ActiveMq senders.
        if (messageDestination.DestinationType == MessageDestinationType.File)
        {
            sendResult = MessageActions.SaveMessageToFile(messageDestination.File, encoding);
        }
        else if (messageDestination.DestinationType == MessageDestinationType.Msmq)
        {
            sendResult = MessageActions.SendMessageToMSMQ(messageDestination.Msmq);
        }
        else if (messageDestination.DestinationType == MessageDestinationType.ActiveMq)
        {
            sendResult = MessageActions.SendMessageToActiveMq(messageDestination.ActiveMq, encoding);
        }
        else if (messageDestination.DestinationType == MessageDestinationType.Webhook)
        {
            // Get Preconfigured request setup for server to server sending
            var json = _systemParameterManager.GetByKey(SystemParameterKeys.ResendWebhookSettings).Value;
            var resendWebhookSettings = JsonConvert.DeserializeObject<ResendWebhookSettings>(
            json,
                new JsonSerializerSettings
                {
                    Converters = new List<JsonConverter>
                    {
                        new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync),
                    }
                });

            // The requested URI is matched against the configured ones by absolute URI, ignoring
            // case. Either string failing to parse as an absolute Uri throws, and the caller's
            // catch handles it.
            var webhookPreconfigured = resendWebhookSettings.Webhooks.FirstOrDefault(w => System.Uri.Compare(new System.Uri(w.URI), new System.Uri(messageDestination.Webhook.Uri), UriComponents.AbsoluteUri, UriFormat.UriEscaped, StringComparison.OrdinalIgnoreCase) == 0);

            if (webhookPreconfigured == null)
            {
                // If the webhook is not preconfigured and we don't allow editable URI, we should not send
                var message = $"Webhook not found from the pre-configured webhooks for uri '{messageDestination.Webhook.Uri}'";
                // The unmatched URI is audited with status Succeeded and logged as information,
                // whether or not sending then goes ahead.
                _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Succeeded, LogAuditLevel.Operations));
                this._logger.LogInformation(message);

                // When EditableURI is true, an unmatched URI is still sent, just without any token
                // added from configuration.
                if (!resendWebhookSettings.EditableURI)
                {
                    return new RequestStatus()
                    {
                        StatusOk = false,
                        Message = message,
                    };
                }
            }
            else
            {
                // Get token and add it to the context in the message
                var token = await TokenServiceHelper.GetAuthenticationToken(webhookPreconfigured.Authentication);

                if (!string.IsNullOrEmpty(token))
                {
                    if (messageDestination.Webhook.Context == null)
                    {
                        messageDestination.Webhook.Context = new List<MessageContext>();
                    }

                    messageDestination.Webhook.Context.Add(new MessageContext()
                    {
                        Key = "Authorization",
                        Value = token,
                    });
                }
            }

            sendResult = await MessageActions.SendMessageToWebhook(messageDestination.Webhook);
        }
        else
        {
            // Any other destination type throws. In Resend and Repair this ends the request with a
            // 500.
            throw new NotSupportedException("Destination Type not implemented");
        }

        if (sendResult.StatusOk)
        {
            // A comment is stored only after a successful send and only when it is non-empty. It
            // is tied to the event, to the destination's log database and to the batch correlation
            // id.
            if (!string.IsNullOrEmpty(messageDestination.Comment))
            {
                var comment = new Comment()
                {
                    EventId = eventId,
                    Text = messageDestination.Comment,
                };
                this._commentManager.Insert(comment, messageDestination.LogDatabaseId, (Guid)logAuditHelper.CorrelationId);
            }

            _auditManager.Save(logAuditHelper.CreateLog($"Message for event '{eventId}' has been {type}. {sendResult.Message}", LogAuditStatus.Warning, LogAuditLevel.Operations));
        }
        else
        {
            // A failed send is audited as Failed at Information level, while success is audited as
            // a Warning at Operations level.
            _auditManager.Save(logAuditHelper.CreateLog($"Message for event '{eventId}' was not {type}. {sendResult.Message}", LogAuditStatus.Failed, LogAuditLevel.Information));
        }

        // The event id is appended after auditing, so it appears in the returned status message
        // but not in the audit text. For example, "Saved" becomes "Saved EventId: '<id>'".
        sendResult.Message += $" EventId: '{eventId}'";

        return sendResult;
    }

    /// <summary>
    /// Reindex internal.
    /// </summary>
    /// <param name="eventsToReindex">The events to reindex.</param>
    /// <returns>
    /// ActionResult&lt;ApiCollection&gt;.
    /// </returns>
    private async Task<ActionResult<ApiCollection>> Reindex_Internal(List<EventItem> eventsToReindex)
    {
        // result is assigned only on the success path and the 503 path. The error paths return
        // directly.
        ActionResult<ApiCollection> result;

        // Use the Core Model
        var artifactMaintenanceApi = Gallerel.Libraries.Model.Core.ArtifactTypes.LoggingService;

        // Get the value and deserialize it
        var value = this._systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath);
        // The ProductArtifactsPath JSON is searched for the LoggingService artifact, which gives
        // the settings for reaching the logging service.
        var artefactSettings = value.Value.GetArtifactFromJsonString(artifactMaintenanceApi);

        var apiConnectionLogging = new ApiConnectionManagerCore(_httpClientFactory, artefactSettings);

        var logAuditHelper = new LogAuditHelper("Web API", "MessageController Reindex", "IP-address: " + HttpContext.Connection.RemoteIpAddress?.ToString()) { CorrelationId = SequentialGuid.NewSequentialGuid() };
        logAuditHelper.StartTimer();

        string message = $"User started a Reindex operation of {eventsToReindex.Count} Events(s)";
        // The Started audit entry is written before the IsAlive check, so an attempt is recorded
        // even when the service turns out to be offline.
        _auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Started, LogAuditLevel.Operations));

        var isAlive = await apiConnectionLogging.IsAlive();

        if (isAlive)
        {
            // The whole list goes to the logging service's ReindexEvents action in one request.
            var response = await apiConnectionLogging.PostAction($"ReindexEvents", eventsToReindex);

            // An exception on the response means the call failed. The code then tries to pass on
            // the service's own error body, and falls back to a generic message.
            if (response.Exception is not null)
            {
                if (response.Body == null)
                {
                    var responseMessage = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error. Missing response body, could not reindex", response.Exception);

                    _logger.LogError(response.Exception, "Uri: '{MessageController_Reindex_Internal_RequestUri}', {MessageController_Reindex_Internal_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
                    return StatusCode(500, responseMessage);
                }
                else
                {
                    try
                    {
                        // When the body parses as an ApiCollection, it is forwarded unchanged as a
                        // 500, so the client sees the logging service's error text.
                        var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
                        _logger.LogError(response.Exception, "Uri: '{MessageController_Reindex_Internal_RequestUri}', {MessageController_Reindex_Internal_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection?.Collection?.Error.Message);
                        return this.StatusCode(500, apiCollection);
                    }
                    catch
                    {
                        // A body that does not parse is put, as raw text, into a new 500 error
                        // message.
                        var responseMessage = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error. " + response.Body);

                        _logger.LogError(response.Exception, "Uri: '{MessageController_Reindex_Internal_RequestUri}', {MessageController_Reindex_Internal_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
                        return StatusCode(500, responseMessage);
                    }
                }
            }
            else
            {
                var apiResult = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
                // Href is replaced with this API's base URI, so the forwarded collection points at
                // this server rather than at the logging service.
                apiResult.Collection.Href = HttpContext.GetBaseRequestUri();

                result = this.Ok(apiResult);
            }
        }
        else
        {
            // A service that answers IsAlive with false gives 503. If IsAlive throws instead, the
            // exception reaches the catch in Reindex.
            var responseMessage = ApiCollectionHelper.GetApiCollection(503, "Service Unavailable. To start a reindex operation, the Logging Service must be operational");

            _logger.LogError("Uri: '{MessageController_Reindex_Internal_RequestUri}', {MessageController_Reindex_Internal_ErrorMessage}", HttpContext.GetRequestUriString(), responseMessage.GetErrorMessageForLog());
            result = StatusCode(503, responseMessage);
        }

        return result;
    }

    /// <summary>
    /// The extract context values.
    /// </summary>
    /// <param name="flowEvent">The flow event.</param>
    /// <param name="extracts">The extracts.</param>
    /// <returns>
    /// List of context values or empty list.
    /// </returns>
    private List<MessageContext> ExtractContextValues(FlowEventDetailsEvent flowEvent, List<ResubmitContextValuesForActiveMQ> extracts)
    {
        // Builds new context entries from regex rules. For each valid rule that applies to the
        // event's message type, every context key is matched, and the chosen capture group becomes
        // the new key while the original value is kept. The first value found for a key wins.
        // flowEvent.Context must not be null; both callers check it before calling.
        var contextValues = new List<MessageContext>();

        if (extracts is not null)
        {
            RegexOptions options = default;
            // IgnorePatternWhitespace means spaces inside a configured pattern are ignored, and
            // IgnoreCase applies to the match.
            options |= RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace;

            foreach (var extract in extracts)
            {
                // A null rule, a negative KeyGroup or an empty pattern is skipped with a warning.
                // The remaining rules still run.
                if (extract is null || extract.KeyGroup < 0 || string.IsNullOrEmpty(extract.KeyRegEx))
                {
                    _logger.LogWarning("Invalid value in System Parameter ResubmitContextValuesForActiveMQ");
                    continue;
                }

                // A rule with a non-empty MessageTypeIds list only applies to those message types.
                // A null or empty list applies to all of them.
                if (extract.MessageTypeIds is { Count: > 0 } && !extract.MessageTypeIds.Contains(flowEvent.MessageTypeId))
                {
                    // Only apply to a specific message type id
                    continue;
                }

                foreach (var context in flowEvent.Context)
                {
                    // Each match has a five-second timeout. A timeout throws
                    // RegexMatchTimeoutException out of this method.
                    var match = System.Text.RegularExpressions.Regex.Match(context.Key, extract.KeyRegEx, options, TimeSpan.FromSeconds(5));

                    // For example, the pattern "^prop#(.*)$" with KeyGroup 1 on the key "prop#Id"
                    // with value "7" adds Key "Id", Value "7". A KeyGroup beyond the pattern's
                    // groups gives an unsuccessful group, so nothing is added.
                    if (match.Success && match.Groups[extract.KeyGroup].Success && !contextValues.Any(c => c.Key.Compare(match.Groups[extract.KeyGroup].Value, true)))
                    {
                        contextValues.Add(new MessageContext()
                        {
                            Key = match.Groups[extract.KeyGroup].Value,
                            Value = context.Value,
                        });
                    }
                }
            }
        }

        return contextValues;
    }

    /// <summary>
    /// Decides the destination for the event and creates a destination object.
    /// </summary>
    /// <param name="flowEvent">Event.</param>
    /// <param name="body">Message body or message body stream.</param>
    /// <param name="encoding">Out reference to a value indicating encoding for the payload.</param>
    /// <param name="skipBody">if set to <c>true</c> [skip body].</param>
    /// <param name="useOriginalFilename">If original filename should be used when writing to a file.</param>
    /// <param name="tryResolveCustomLocation">Try to get the if from the context.</param>
    /// <param name="editedDestination">used when user edits destination file path in list of selected events to be resend</param>
    /// <returns>
    /// A destination object having info about where to send the message.
    /// </returns>
    private MessageDestination DecideMessageDestination(FlowEventDetailsEvent flowEvent, MemoryStream body, out Encoding encoding, bool skipBody, bool useOriginalFilename, bool? tryResolveCustomLocation, string editedDestination = null)
    {
        // The starting type of -1 is replaced on every path. Each early return sets ActiveMq or
        // Msmq, and the main path always sets Msmq or File.
        var result = new MessageDestination
        {
            DestinationType = (MessageDestinationType)(-1),
            EventId = flowEvent.EventId,
            LogDatabaseId = flowEvent.LogDatabaseId,
        };

        // Routing by endpoint type needs both the context and the resolved endpoint. Without
        // either, the transport-type and file logic below decides.
        if (flowEvent.Context is not null && flowEvent.EndPoint is not null)
        {
            // Endpoint type id 11 is handled as ActiveMq. The server and the queue are both taken
            // from the endpoint URI through ActiveMqHelper.
            if (flowEvent.EndPoint.EndPointType.EndPointTypeId == 11)
            {
                var queue = ActiveMqHelper.GetQueueName(flowEvent.EndPoint.URI);
                encoding = Encoding.UTF8; // in fixing the message for active mq we use UTF-8
                result.DestinationType = MessageDestinationType.ActiveMq;
                result.ActiveMq = new MessageToActiveMq()
                {
                    MessageEncoding = MessageEncodingType.UTF8,
                    ConnectionString = ActiveMqHelper.GetServer(flowEvent.EndPoint.URI),
                    Destination = queue,
                    DestinationType = ActiveMqDestinationType.Queue,
                };

                // The local interchange id becomes the ActiveMq correlation id unless it is null
                // or an empty GUID.
                if (flowEvent.LocalInterchangeId is not null && flowEvent.LocalInterchangeId != Guid.Empty)
                {
                    result.ActiveMq.CorrelationId = flowEvent.LocalInterchangeId.ToString();
                }

                // body must be non-null whenever skipBody is false. It is rewound because earlier
                // readers may have left it at the end.
                if (!skipBody)
                {
                    body.Position = 0;
                    var activeMqBytes = ReadFully(body);

                    result.ActiveMq.Body = activeMqBytes;
                }

                // Extract some keys and values from the message context, required when resubmitting to ActiveMQ
                try
                {
                    // Failing to read or deserialize the ResubmitContextValuesForActiveMQ rules
                    // only logs a warning. The destination is still returned, without extracted
                    // context.
                    var keyRegExPatterns = JsonConvert.DeserializeObject<List<ResubmitContextValuesForActiveMQ>>(_systemParameterManager.GetByKey(SystemParameterKeys.ResubmitContextValuesForActiveMQ).Value);
                    if (keyRegExPatterns is not null)
                    {
                        result.ActiveMq.Context = ExtractContextValues(flowEvent, keyRegExPatterns);
                    }
                    else
                    {
                        this._logger.LogWarning("Invalid System Parameter ResubmitContextValuesForActiveMQ");
                    }
                }
                catch (Exception ex)
                {
                    this._logger.LogWarning("Invalid System Parameter ResubmitContextValuesForActiveMQ, not converter correctly", ex);
                }

                // Returning here means the file, XML detection and webhook steps below never apply
                // to ActiveMq endpoints.
                return result;
            }

            // Endpoint type id 10 is handled as Msmq, using the path from
            // MsmqHelper.GetDestination. Transactional, encoding type and label are not set on
            // this path.
            if (flowEvent.EndPoint.EndPointType.EndPointTypeId == 10)
            {
                var msmqPath = MsmqHelper.GetDestination(flowEvent.EndPoint.URI);
                encoding = Encoding.UTF8; // in fixing the message for msmq we use UTF-8
                result.DestinationType = MessageDestinationType.Msmq;
                result.Msmq = new MessageToMsmq()
                {
                    Destination = msmqPath,
                };

                if (!skipBody)
                {
                    body.Position = 0;
                    var msmqBytes = ReadFully(body);

                    result.Msmq.Body = msmqBytes;
                }

                return result;
            }
        }

        var transportType = string.Empty;
        if (flowEvent.Context is not null)
        {
            // The transport type is read only for events whose log agent passes
            // IsLogAgentBizTalkLogAgent. The outbound key is preferred over the inbound one.
            if (IsLogAgentBizTalkLogAgent(flowEvent.AgentSourceId))
            {
                if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/system-properties#OutboundTransportType"))
                {
                    transportType = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/system-properties#OutboundTransportType"].ToString();
                }
                else if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/system-properties#InboundTransportType"))
                {
                    transportType = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/system-properties#InboundTransportType"].ToString();
                }
            }
        }

        // Only the exact, case-sensitive value "MSMQ" selects Msmq. Every other value, including
        // an empty one, gives a File destination.
        if (transportType == "MSMQ")
        {
            result.DestinationType = MessageDestinationType.Msmq;
            result.Msmq = new MessageToMsmq();
        }
        else
        {
            result.DestinationType = MessageDestinationType.File;
            // Overwrite starts as true. Resend then replaces it with the caller's choice.
            result.File = new MessageToFile() { Overwrite = true }; // true is default
        }

        if (flowEvent.Context is not null)
        {
            if (IsLogAgentBizTalkLogAgent(flowEvent.AgentSourceId))
            {
                if (result.DestinationType == MessageDestinationType.Msmq)
                {
                    // An MSMQ label is copied from the context's msmq Label property when it is
                    // present.
                    if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/msmq-properties#Label"))
                    {
                        result.Msmq.Label = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/msmq-properties#Label"].ToString();
                    }
                }
                else if (result.DestinationType == MessageDestinationType.File)
                {
                    if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/file-properties#FileName"))
                    {
                        var tempFilename = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/file-properties#FileName"].ToString();

                        // For example, "out_%MessageID%.xml" with message GUID
                        // 0a1b2c3d-0000-0000-0000-000000000001 becomes
                        // "out_{0A1B2C3D-0000-0000-0000-000000000001}.xml", matching the braced
                        // upper-case form the placeholder is expected to take.
                        if (flowEvent.MessageGuid != null)
                        {
                            // Fix for bad use of variables in BizTalk, %MessageID% gives uppercase Guid, while MessageGuid gives lowercase.
                            tempFilename = tempFilename.Replace("%MessageID%", "{" + ((Guid)flowEvent.MessageGuid).ToString().ToUpper() + "}");
                        }

                        SetPathAndFilename(result, tempFilename);
                    }
                    else if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/file-properties#ReceivedFileName"))
                    {
                        // If we can't find the send filename, we should ue the receive filename as the name *might* be correct
                        var tempFilename = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/file-properties#ReceivedFileName"].ToString();
                        SetPathAndFilename(result, tempFilename);
                    }
                }
            }

            if (result.File is not null)
            {
                // http://schemas.microsoft.com/BizTalk/2003/file-properties#FileName
                if (string.IsNullOrEmpty(result.File.Filename))
                {
                    // If no filename has been found yet, the path and filename that
                    // LogEventsController.GetPathFilenameFromContext finds in the context are
                    // tried next.
                    SetPathAndFilename(result, LogEventsController.GetPathFilenameFromContext(flowEvent.Context));
                }

                // Sometimes for example BizTalk FTP Send Adapter are weird and gives us a strange Endpoiny URI --- File adapter paths end with \
                if (string.IsNullOrWhiteSpace(result.File.Filename) && string.IsNullOrWhiteSpace(result.File.Path))
                {
                    SetPathAndFilename(result, flowEvent.EndPoint.URI);
                }
                else if (string.IsNullOrWhiteSpace(result.File.Filename))
                {
                    result.File.Filename = LogEventsController.GetPhysicalIdFromPath(flowEvent.EndPoint.URI);
                }
                else if (string.IsNullOrWhiteSpace(result.File.Path))
                {
                    try
                    {
                        result.File.Path = LogEventsController.GetPathFromFullPathFile(flowEvent.EndPoint.URI);
                    }
                    catch
                    {
                    }
                }
            }
        }

        var isXml = false;

        // body must be non-null even when skipBody is true. Every caller passes a MemoryStream,
        // which may be empty.
        body.Position = 0;

        // XML files are written as UTF-8 unless encoding is in the message
        if (TryParseXml(body, out _, out encoding))
        {
            isXml = true;
        }
        else
        {
            encoding = Encoding.UTF8;
        }

        // The encoding's WebName is mapped to a MessageEncodingType. If the mapping gives null,
        // UTF8 is used.
        var messageEncodingType = GetMessageEncodingFromEncoding(encoding);

        // TryParseXml seeks back itself for seekable streams. This rewind makes sure ReadFully
        // starts from the first byte either way.
        body.Position = 0; // XmlReader sets Position to last char
        var bytes = ReadFully(body);

        if (result.DestinationType == MessageDestinationType.Msmq)
        {
            result.Msmq.MessageEncoding = messageEncodingType;

            if (flowEvent.EndPoint is not null)
            {
                // The resolved endpoint's URI is preferred as the queue. The URI stored on the
                // event is the fallback.
                result.Msmq.Destination = flowEvent.EndPoint.URI;
            }
            else
            {
                result.Msmq.Destination = flowEvent.EndpointUri;
            }

            result.Msmq.Transactional = this._mstransactionalEnabled;

            if (!skipBody)
            {
                result.Msmq.Body = bytes;
            }
        }
        else if (result.DestinationType == MessageDestinationType.File)
        {
            result.File.MessageEncoding = messageEncodingType;

            if (!useOriginalFilename)
            {
                // When original names are not wanted, the name becomes a new sequential GUID. For
                // example, "orders.csv" becomes "<guid>.csv", while a name without an extension,
                // or no name at all, becomes "<guid>.xml" for XML bodies and "<guid>.txt"
                // otherwise.
                var fileExtension = Path.GetExtension(result.File.Filename);

                // If we have a filename, rename the file to a new guid, but use extension from original filename (if any)
                if (result.File.Filename is not null && !string.IsNullOrWhiteSpace(fileExtension))
                {
                    result.File.Filename = $"{SequentialGuid.NewSequentialGuid()}{fileExtension}";
                }
                else
                {
                    // In other cases set filename to a new guid depending on file type
                    if (isXml)
                    {
                        result.File.Filename = $"{SequentialGuid.NewSequentialGuid()}.xml";
                    }
                    else
                    {
                        result.File.Filename = $"{SequentialGuid.NewSequentialGuid()}.txt";
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(result.File.Path) && flowEvent.EndPoint is not null)
            {
                // Endpoint URIs longer than 248 characters leave the path empty. Shorter ones give
                // a directory only for events that pass IsLogAgentBizTalkLogAgent.
                if (flowEvent.EndPoint.URI.Length > 248)
                {
                    result.File.Path = String.Empty;
                }
                else
                {
                    if (this.IsLogAgentBizTalkLogAgent(flowEvent.AgentSourceId))
                    {
                        try
                        {
                            result.File.Path = Path.GetDirectoryName(flowEvent.EndPoint.URI);
                        }
                        catch (Exception ex)
                        {
                            this._logger.LogWarning("Problem to get path form End Point URI", ex);
                        }
                    }
                }
            }
            else
            {
                // This branch also runs when a path already exists, and may replace it. With
                // tryResolveCustomLocation it uses the directory of the context filename;
                // otherwise it uses the directory of the event's own EndpointUri.
                if (this.IsLogAgentBizTalkLogAgent(flowEvent.AgentSourceId))
                {
                    try
                    {
                        if (tryResolveCustomLocation is not null && tryResolveCustomLocation.Value)
                        {
                            // Get the value from the context.
                            if (flowEvent.Context is not null)
                            {
                                var filename = LogEventsController.GetPathFilenameFromContext(flowEvent.Context);
                                if (!string.IsNullOrWhiteSpace(filename))
                                {
                                    var path = Path.GetDirectoryName(filename);
                                    if (!string.IsNullOrWhiteSpace(path))
                                    {
                                        result.File.Path = path;
                                    }
                                }
                            }
                        }
                        else
                        {
                            result.File.Path = Path.GetDirectoryName(flowEvent.EndpointUri);
                        }
                    }
                    catch (Exception ex)
                    {
                        this._logger.LogWarning("Problem to get path form End Point URI", ex);
                    }
                }
            }

            if (!skipBody)
            {
                result.File.Body = bytes;
            }

            // if user used dialog to edit destination path this takes precedence over everything
            if (!string.IsNullOrWhiteSpace(editedDestination))
            {
                // A path edited by the user overrides every path resolved above.
                result.File.Path = editedDestination;
            }
        }

        if (flowEvent.Context is not null)
        {
            // The webhook settings are read for every event that has a context, whichever
            // destination was chosen above.
            var resendWebhookSettings = JsonConvert.DeserializeObject<ResendWebhookSettings>(
            _systemParameterManager.GetByKey(SystemParameterKeys.ResendWebhookSettings).Value,
                new JsonSerializerSettings
                {
                    Converters = new List<JsonConverter>
                    {
                        new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync),
                    },
                });
            if (resendWebhookSettings is not null && resendWebhookSettings.Enabled)
            {
                // A Webhook object is attached whenever the settings are enabled. The destination
                // type changes only if an extracted entry has the key "EndPointUri".
                result.Webhook = new MessageToWebhook
                {
                    Context = new List<MessageContext>(),
                };

                if (resendWebhookSettings.ExtractContextValues is not null)
                {
                    result.Webhook.Context = ExtractContextValues(flowEvent, resendWebhookSettings.ExtractContextValues);
                }
                else
                {
                    this._logger.LogWarning("Invalid System Parameter ResentWebhookSettings.ExtractContextValues");
                }

                // The key comparison is exact and case-sensitive. An extraction rule has to
                // produce exactly "EndPointUri" to switch the event to a webhook, and the File or
                // Msmq details built earlier stay on the result.
                var webhook = result.Webhook.Context.FirstOrDefault(item => item.Key == "EndPointUri");

                if (webhook is not null)
                {
                    result.DestinationType = MessageDestinationType.Webhook;
                    result.Webhook.Uri = webhook.Value.ToString();

                    if (!skipBody)
                    {
                        result.Webhook.Body = bytes;
                    }
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the message to.
    /// </summary>
    /// <param name="messageDestination">The message destination.</param>
    /// <returns>
    /// MessageToBase.
    /// </returns>
    private static MessageToBase GetMessageTo(MessageDestination messageDestination)
    {
        // Returns the sub-object for the current type, and null for any other type. A matching but
        // unset property also gives null, which Repair treats as having no destination.
        switch (messageDestination.DestinationType)
        {
            case MessageDestinationType.File:
                return messageDestination.File;
            case MessageDestinationType.Msmq:
                return messageDestination.Msmq;
            case MessageDestinationType.ActiveMq:
                return messageDestination.ActiveMq;
            case MessageDestinationType.Webhook:
                return messageDestination.Webhook;
            default:
                return null;
        }
    }

    /// <summary>
    /// Get a value inline with <see cref="MessageEncodingType"/> based on encoding.
    /// </summary>
    /// <param name="encoding">Encoding.</param>
    /// <returns>MessageEncodingType.</returns>
    private static MessageEncodingType GetMessageEncodingFromEncoding(Encoding encoding)
    {
        // For example, UTF-8's WebName "utf-8" is passed to ParseEncodingContextValue. Any name it
        // does not map falls back to UTF8.
        return MessageEncodingManager.ParseEncodingContextValue(encoding.WebName) ?? MessageEncodingType.UTF8;
    }

    /// <summary>
    /// Sets the path and filename.
    /// </summary>
    /// <param name="result">The result.</param>
    /// <param name="name">The name.</param>
    private static void SetPathAndFilename(MessageDestination result, string name)
    {
        // The filename is always replaced. The path is replaced only if GetPathFromFullPathFile
        // does not throw; otherwise the earlier path is kept.
        result.File.Filename = LogEventsController.GetPhysicalIdFromPath(name);

        try
        {
            result.File.Path = LogEventsController.GetPathFromFullPathFile(name);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Tries to parse the input as XML.
    /// </summary>
    /// <param name="input">Input stream.</param>
    /// <param name="output">The indented XML.</param>
    /// <param name="encoding">The encoding of the XML.</param>
    /// <returns><c>true</c> if the input is XML; otherwise, <c>false</c>.</returns>
    private static bool TryParseXml(Stream input, out string output, out Encoding encoding)
    {
        // On a false result these defaults are what the caller receives. DecideMessageDestination
        // replaces the encoding with UTF-8 in that case.
        encoding = Encoding.Default;
        output = string.Empty;
        // The starting position is saved so that the finally block can put a seekable stream back
        // where it was, whatever the outcome.
        var startPosition = input.Position;

        try
        {
            // DTDs are ignored rather than processed while the input is probed.
            var reader = new XmlTextReader(input)
            {
                DtdProcessing = DtdProcessing.Ignore,
            };

            // Empty input has nothing to read and is reported as not XML.
            if (!reader.Read())
            {
                return false;
            }

            encoding = reader.Encoding;

            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = new XmlTextWriter(stringWriter))
                {
                    xmlWriter.Formatting = System.Xml.Formatting.Indented;

                    do
                    {
                        // Copying node by node through an indented writer fills output. Any
                        // malformed content throws, and the catch turns that into false.
                        xmlWriter.WriteNode(reader, false);
                    }
                    while (reader.Read());

                    output = stringWriter.ToString();
                    return true;
                }
            }
        }
        catch (Exception)
        {
            return false;
        }
        finally
        {
            if (input.CanSeek)
            {
                input.Seek(startPosition, SeekOrigin.Begin);
            }
        }
    }

    /// <summary>
    /// Read full bytes from stream.
    /// </summary>
    /// <param name="input">Input stream.</param>
    /// <returns>A byte array.</returns>
    private static byte[] ReadFully(Stream input)
    {
        // Reads from the current position to the end in 16 KB chunks and does not rewind first,
        // which is why callers reset Position before calling. For example, 40,000 bytes arrive as
        // 16,384 + 16,384 + 7,232.
        byte[] buffer = new byte[16 * 1024];
        using (MemoryStream ms = new MemoryStream())
        {
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                ms.Write(buffer, 0, read);
            }

            return ms.ToArray();
        }
    }

    /// <summary>
    /// Determines whether [is log agent biz talk log agent] [the specified log agent value identifier].
    /// </summary>
    /// <param name="logAgentValueId">The log agent value identifier.</param>
    /// <returns><c>true</c> if [is log agent biz talk log agent] [the specified log agent value identifier]; otherwise, <c>false</c>.</returns>
    private bool IsLogAgentBizTalkLogAgent(long logAgentValueId)
    {
        var key = $"IsLogAgentBizTalkLogAgent_{logAgentValueId}";

        // Cache the log agent
        var logAgent = this._cache.Get<object>(key);

        if (logAgent == null)
        {
            // A found agent is cached for 120 seconds. A missing one is replaced by a plain object
            // that is not cached, so the lookup is repeated on every call for that id.
            logAgent = this._logAgentManager.GetByLogAgentValueId(logAgentValueId);

            if (logAgent != null)
            {
                this._cache.Add(key, logAgent, DateTime.Now.AddSeconds(120));
            }
            else
            {
                logAgent = new object();
            }
        }

        bool isLogAgentBizTalkLogAgent;
        // The result is true only when the object's type is exactly LogAgent, not a subclass, and
        // its BizTalkLogAgent is set. The placeholder object always gives false.
        if (logAgent is not null && logAgent.GetType() == typeof(LogAgent) && ((LogAgent)logAgent).BizTalkLogAgent is not null)
        {
            isLogAgentBizTalkLogAgent = true;
        }
        else
        {
            isLogAgentBizTalkLogAgent = false;
        }

        return isLogAgentBizTalkLogAgent;
    }

    /// <summary>
    /// Adds warning fields to a MessageDestination for the Destinations endpoint, so that collision
    /// and missing-directory notes travel with each destination.
    /// </summary>
    private class MessageDestinationsResend : MessageDestination
    {
        /// <summary>
        /// Copies eight properties from the given destination. Any other property of
        /// MessageDestination keeps its default value in the copy.
        /// </summary>
        public MessageDestinationsResend(MessageDestination messageDestination)
        {
            this.ActiveMq = messageDestination.ActiveMq;
            this.Comment = messageDestination.Comment;
            this.DestinationType = messageDestination.DestinationType;
            this.EventId = messageDestination.EventId;
            this.File = messageDestination.File;
            this.LogDatabaseId = messageDestination.LogDatabaseId;
            this.Msmq = messageDestination.Msmq;
            this.Webhook = messageDestination.Webhook;
        }

        /// <summary>
        /// Set to true by Destinations whenever a file collision or a missing directory is found
        /// for this item.
        /// </summary>
        public bool ShowWarning { get; set; }

        /// <summary>
        /// Built by concatenation, so several notes can end up joined in one string.
        /// </summary>
        public string Warning { get; set; }
    }
}
