/*
 * Serves the api/Message endpoints that let a caller read, export, remove, reindex, resend and
 * repair logged events and their message bodies within a Log View. Most actions first resolve the
 * Log View through LogViewService; those that take an event or message id then confirm through
 * LogViewMessageAccess that it belongs to that view before reading from the Log Database chosen by
 * id. Resend, Destination, Destinations and Repair share one path: the event, its context and its
 * endpoint are loaded, and DecideMessageDestination turns them into a File, MSMQ, ActiveMQ or
 * webhook destination. Resend and Repair then deliver it through SendMessage, which also saves the
 * comment and the audit entry. Exceptions caught by an action are returned as Collection+JSON
 * errors with status 500.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Encodings;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Text.Unicode;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

using LazyCache;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;

using Newtonsoft.Json;

using Gallerel.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Api.v2;
using Gallerel.Libraries.Model.Api.v4;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Api.v4.MessageControl;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.Utils.Extensions;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.WebAPICore.Services;
using Gallerel.WebAPICore;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Processes;
using Gallerel.WebAPICore.SettingModels;
using CoreEndPointTypes = Gallerel.Libraries.Contracts.LogApi.Data.EndPointType;
using EndPoint = Gallerel.Libraries.Model.Config.EndPoint;

namespace Gallerel.WebApiCore.ApiControllers
{
  /// <summary>
  /// API for message operations.
  /// </summary>
  [ApiController]
  [Route("api/Message")]
  public class MessageController : ControllerBase
  {
    private readonly Microsoft.Extensions.Logging.ILogger<MessageController> _logger;
    /// <summary>
    /// Used only by IsLogAgentBizTalkLogAgent, which keeps log agent lookups here for 120 seconds
    /// under a key built from the log agent value id.
    /// </summary>
    private readonly IAppCache _cache;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// Used only by Reindex_Internal to build the connection to the logging service.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Resolves the Log View together with the caller's access to it, and supplies the
    /// resend/repair switches that SwitchedOff reads.
    /// </summary>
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
    private readonly SystemParameterManager _systemParameterManager;
    /// <summary>
    /// Read once when the controller is built; DecideMessageDestination copies it into each MSMQ
    /// destination it builds through the transport-type path, as the Transactional flag.
    /// </summary>
    private readonly bool _mstransactionalEnabled;
    private readonly SecretManager _secretManager;
    /// <summary>
    /// Tells whether an event or message id lies inside a given Log View; GetMessageFieldValues,
    /// GetMessageContext, Resend, Destination, Destinations and Repair check it before reading or
    /// acting on the event.
    /// </summary>
    private readonly LogViewMessageAccess _logViewMessageAccess;

    /// <summary>
    ///     Initializes a new instance of the <see cref="MessageController"/> class.
    /// </summary>
    /// <param name="logger">The ILogger object.</param>
    /// <param name="cache">The MemoryCache object.</param>
    /// <param name="configuration">The IConfiguration object.</param>
    /// <param name="httpClientFactory">A factory abstraction for a component that can create <see cref="HttpClient"/> instances with custom <see cref="HttpMessageHandler"/>s.</param>
    /// <param name="logDatabasesManager">The LogDatabasesManager object.</param>
    /// <param name="logSearchManager">The LogSearchManager object.</param>
    /// <param name="messageManager">The MessageManager object.</param>
    /// <param name="auditManager">The AuditManager object.</param>
    /// <param name="systemParameterManager">The SystemParameterManager object.</param>
    /// <param name="endPointManager">The EndPointManager object.</param>
    /// <param name="messageTypeManager">The MessageTypeManager object.</param>
    /// <param name="eventManager">The EventManager object.</param>
    /// <param name="commentManager">The CommentManager object.</param>
    /// <param name="logAgentManager">The LogAgentManager object.</param>
    /// <param name="logViewService">The LogViewService object.</param>
    /// <param name="msmqTransactionalSettingsModelSnapshot">Configured settings for msmq transactional setting.</param>
    /// <param name="secretManager">The SecretManager.</param>
    /// <param name="logViewMessageAccess">Cached log view permission checker (message queries).</param>
    public MessageController(
      Microsoft.Extensions.Logging.ILogger<MessageController> logger,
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
      SecretManager secretManager,
      LogViewMessageAccess logViewMessageAccess)
    {
      _logViewMessageAccess = logViewMessageAccess;
      this._logger = logger;
      this._cache = cache;
      this._configuration = configuration;
      this._httpClientFactory = httpClientFactory;
      this._logViewService = logViewService;
      this._logDatabasesManager = logDatabasesManager;
      this._logSearchManager = logSearchManager;
      _messageManager = messageManager;
      _auditManager = auditManager;
      _endPointManager = endPointManager;
      _messageTypeManager = messageTypeManager;
      _eventManager = eventManager;
      _commentManager = commentManager;
      _logAgentManager = logAgentManager;
      _systemParameterManager = systemParameterManager;

      // IOptionsSnapshot supplies the value bound for the current request scope, so the flag stays
      // fixed for the lifetime of this controller instance.
      _mstransactionalEnabled = msmqTransactionalSettingsModelSnapshot.Value.MsmqTransactional;
      _secretManager = secretManager;
    }

    /// <summary>
    ///     Get a list of all the message fields that are part of the message infrastructure.
    /// </summary>
    /// <param name="logViewId">A valid Log View Id.</param>
    /// <param name="eventId">A valid event Id.</param>
    /// <param name="logDatabaseId">Specifies which Log Database to search in.</param>
    /// <returns>Return a list of predefined values that are part of the message infrastructure.</returns>
    /// <returns>Returns ApiCollection.</returns>
    [Authorize(Policy = "Authenticated")]
    [ProducesResponseType(typeof(IEnumerable<Dictionary<string, object>>), 200)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Route("GetMessageFieldValues")]
    [HttpGet]
    public async Task<ActionResult<ApiCollection>> GetMessageFieldValues(int logViewId, Guid eventId, int logDatabaseId)
    {
      // A new sequential correlation id groups the audit entries of this request; in this action
      // only the failure path writes one.
      var logExecutionHelper = new LogAuditHelper("Web API", "MessageController GetMessage", 
        $"IP-address: {HttpContext.Connection.RemoteIpAddress}")
      {
        CorrelationId = SequentialGuid.NewSequentialGuid()
      };

      logExecutionHelper.StartTimer();

      try
      {
        (int statusCode, string errorMessage, LogView logView) = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);

        // GetLogViewIfUserHaveAccess signals refusal with a null Log View plus the status code and
        // text to return; these are passed through as a plain string body, not as a
        // Collection+JSON error.
        if (logView == null)
        {
          return StatusCode(statusCode, errorMessage);
        }

        var logDatabase = this._logDatabasesManager.GetById(logDatabaseId);

        // The membership check runs before the event is read, so an event outside this Log View
        // gets a 404 and none of its data is loaded.
        var accessMessage = await _logViewMessageAccess.IsInLogViewAsync(logView, logDatabase, eventId);
        if (!accessMessage)
        {
          return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
            $"Not Found. There is no event with id '{eventId}' in this Log View"));
        }

        // FlowEvent returns the detailed event, and GetFieldValues reduces it to the fixed set of
        // nine fields the response carries.
        var eventObject = this._logSearchManager.FlowEvent(eventId, logDatabase);

        var result = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, GetFieldValues(eventObject));

        return this.Ok(result);
      }
      catch (Exception ex)
      {
        // Builds one text line from the exception and, when present, its direct inner exception
        // only; for example "Exception: 'Timeout', InnerException: 'Socket closed'". Deeper inner
        // exceptions are not included.
        string message = "Exception: '" + ex.Message + "'";
        if (ex.InnerException != null)
        {
          message = message + ", InnerException: '" + ex.InnerException.Message + "'";
        }

        string text = $"An error occurred while accessing the message with event id '{eventId}', exception '{message}'";
        _auditManager.Save(logExecutionHelper.CreateLog(text, LogAuditStatus.Fail, LogAuditLevel.Error));

        var result = ApiCollectionHelper.GetApiCollection(500, "GetMessageFieldValues", ex);

        // Logs the request URI next to the same error text placed in the response body, so a 500
        // answer can be matched to its server log entry.
        this._logger.LogError(ex, "Uri: '{MessageController_GetMessageFieldValues_RequestUri}', {MessageController_GetMessageFieldValues_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          result.GetErrorMessageForLog());

        return this.StatusCode(StatusCodes.Status500InternalServerError, result);
      }
    }

    /// <summary>
    ///     Get the message context (context values) collection for an event.
    /// </summary>
    /// <param name="logViewId">A valid Log View Id.</param>
    /// <param name="messageId">A valid message Id.</param>
    /// <param name="logDatabaseId">Specifies which Log Database to search in.</param>
    /// <returns>Return a collection of context values for an event.</returns>
    /// <returns>Returns ApiCollection.</returns>
    [Authorize(Policy = "Authenticated")]
    [ProducesResponseType(typeof(MessageContext), 200)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Route("GetMessageContext")]
    [HttpGet]
    public async Task<ActionResult<ApiCollection>> GetMessageContext(int logViewId, Guid messageId, int logDatabaseId)
    {
      var logExecutionHelper = new LogAuditHelper("Web API", "MessageController GetMessageContext", 
        $"IP-address: {HttpContext.Connection.RemoteIpAddress}")
      {
        CorrelationId = SequentialGuid.NewSequentialGuid()
      };

      logExecutionHelper.StartTimer();

      try
      {
        (int statusCode, string errorMessage, LogView logView) = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);

        if (logView == null)
        {
          return StatusCode(statusCode, errorMessage);
        }

        // Either permission is enough: a user who may repair can read the context even without the
        // view-context permission. Only when both are missing does the action answer 403 with a
        // Collection+JSON body.
        if (logView.IsPermitted(PermissionObjectTypes.EventLogManualActions_MessageBindings_ViewMessageContext) == false &&
          logView.IsPermitted(PermissionObjectTypes.EventLogManualActions_MessageBindings_Repair) == false)
        {
          return StatusCode(StatusCodes.Status403Forbidden, ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "Forbidden. Viewing the message context is not allowed for you in this Log View"));
        }

        var logDatabase = this._logDatabasesManager.GetById(logDatabaseId);

        var accessMessage = await _logViewMessageAccess.IsInLogViewAsync(logView, logDatabase, messageId: messageId);
        if (!accessMessage)
        {
          return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
            $"Not Found. There is no message with id '{messageId}' in this Log View"));
        }

        // Returns key/value pairs. Each pair becomes one Collection+JSON item, and a null value is
        // replaced by an empty string so clients always receive a string.
        var messageContextCollection = this._messageManager.GetMessageContext(messageId, logDatabase);

        var collection = new Collection
        {
          Items = []
        };

        // Add items to collection 
        foreach (KeyValuePair<string, string> message in messageContextCollection)
        {
          // Add item to collection
          collection.Items.Add(new Item()
          {
            Data = new Gallerel.Libraries.Model.Api.v4.MessageControl.MessageContext { Key = message.Key, Value = message.Value ?? "" }
          });
        }

        var result = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, collection);

        // The success audit is written only after the collection has been built, so a failure
        // while reading leaves only the failure entry. The count recorded is the number of pairs
        // read.
        _auditManager.Save(logExecutionHelper.CreateLog(ContextReadAuditText(messageId, messageContextCollection.Count, logViewId, logDatabase.DatabaseOnServerToString())));

        return this.Ok(result);
      }
      catch (Exception ex)
      {
        string message = "Exception: '" + ex.Message + "'";
        if (ex.InnerException != null)
        {
          message = message + ", InnerException: '" + ex.InnerException.Message + "'";
        }

        string text = $"An error occurred while accessing the message with message id '{messageId}', exception '{message}'";
        _auditManager.Save(logExecutionHelper.CreateLog(text, LogAuditStatus.Fail, LogAuditLevel.Error));

        var result = ApiCollectionHelper.GetApiCollection(500, "GetMessageContext", ex);

        this._logger.LogError(ex, "Uri: '{MessageController_GetMessageContext_RequestUri}', {MessageController_GetMessageContext_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          result.GetErrorMessageForLog());

        return this.StatusCode(StatusCodes.Status500InternalServerError, result);
      }
    }

    /// <summary>
    ///     Builds the audit text written when the message context has been read.
    /// </summary>
    /// <param name="messageId">The message Id.</param>
    /// <param name="contextValueCount">The number of context values read.</param>
    /// <param name="logViewId">The Log View Id.</param>
    /// <param name="databaseOnServer">The database and server description.</param>
    /// <returns>The audit text.</returns>
    [NonAction]
    public static string ContextReadAuditText(Guid messageId, int contextValueCount, int logViewId, string databaseOnServer)
    {
      // For message id M, 4 values, Log View 7 and "Db on Srv" this gives "The message context
      // with MessageId: 'M' (4 context values) was read from Db on Srv referring to Log View with
      // ID: '7'." NonAction keeps MVC from exposing this public static method as an endpoint.
      return $"The message context with MessageId: '{messageId}' ({contextValueCount} context values) was read from {databaseOnServer} referring to Log View with ID: '{logViewId}'.";
    }

    /// <summary>
    ///     Export an event, single event or multiple events. A zip-file is returned when exporting multiple events.
    /// </summary>
    /// <param name="logViewId">A valid Log View Id.</param>
    /// <param name="eventsToExport">The events to export.</param>
    /// <returns>List of file results.</returns>
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(typeof(LogEvent), 200)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Route("ExportEvents")]
    [HttpPost]
    public IActionResult ExportEvents(
      [FromBody] List<EventItem> eventsToExport,
      int logViewId)
    {
      // In this action logViewId appears only in the audit text. No Log View lookup or membership
      // check is made before the events are read.
      var helper = new LogAuditHelper("Web API", "MessageController ExportEvent", 
        $"IP-address: {HttpContext.Connection.RemoteIpAddress}")
      {
        CorrelationId = SequentialGuid.NewSequentialGuid()
      };

      helper.StartTimer();

      string auditText;

      try
      {
        // If we only have 1 event to export, return a single json file, else return a zipped file with all exported json files

        if (eventsToExport.Count == 1)
        {
          // Get info for a single event
          var contents = this.ExportEventInternal(eventsToExport.Single(), out LogDatabase logDatabase, out bool containsBody, out _);
          // Single() cannot throw here because Count was just checked to be one. The audit text
          // says whether the exported JSON included a message body.
          auditText = $"User exported event with event id '{eventsToExport.Single().EventId}' in database '{logDatabase.Database}' on server '{logDatabase.Server}' referring to Log View with id {logViewId}{(containsBody ? " containing a body" : "")}";

          _auditManager.Save(helper.CreateLog(auditText));

          // The stream is rewound so File() streams the JSON from its start; FileStreamResult
          // disposes it once the response is written.
          MemoryStream response = Strings.GenerateStreamFromString(contents);
          response.Position = 0;

          return this.File(response, "application/json", $"event_{eventsToExport.Single().EventId}.json");
        }
        else
        {
          // Zero events also take this branch and produce a zip with no entries. Unlike the
          // single-event path, this branch writes no success audit entry.
          using (var memoryStream = new MemoryStream())
          {
            using (var messagePackageStream = this.MessagePackageStream(eventsToExport))
            {
              // The package is copied into a second MemoryStream and then into a byte array, and
              // File() receives a third MemoryStream over that array, so the using blocks can
              // dispose the first two without affecting the returned stream.
              CopyTo(messagePackageStream, memoryStream);
            }

            memoryStream.Position = 0;
            var loadStream = memoryStream.ToArray();

            // The archive name carries the current local date formatted for the sv-SE culture by
            // DateTimes.ToFormatedShortDate.
            return this.File(new MemoryStream(loadStream), "application/zip", "Gallerel_event_export_" + DateTimes.ToFormatedShortDate(DateTime.Now, "sv-SE") + ".zip");
          }
        }
      }
      catch (Exception ex)
      {
        string ExceptionMessage = "Exception: '" + ex.Message + "'";
        if (ex.InnerException != null)
        {
          ExceptionMessage = ExceptionMessage + ", InnerException: '" + ex.InnerException.Message + "'";
        }

        // A failure anywhere in either branch, including a single missing event, aborts the whole
        // export and leaves one failure audit entry.
        auditText = "An error occurred while exporting the events, exception '" + ExceptionMessage + "'";

        this._auditManager.Save(helper.CreateLog(auditText, LogAuditStatus.Fail, LogAuditLevel.Error));

        var result = ApiCollectionHelper.GetApiCollection(500, "ExportEvents", ex);

        this._logger.LogError(ex, "Uri: '{MessageController_ExportEvents_RequestUri}', {MessageController_ExportEvents_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          result.GetErrorMessageForLog());

        return this.StatusCode(StatusCodes.Status500InternalServerError, result);
      }
    }

    /// <summary>
    ///     Reindex the messages specified.
    /// </summary>
    /// <param name="logViewId">A valid Log View Id.</param>
    /// <param name="eventsToReindex">The events to reindex.</param>
    /// <remarks>
    ///     Required Azure AD application role: <b>Administrator</b>
    /// </remarks>
    /// <returns>
    ///   A job/operation identifier.
    /// </returns>
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Route("Reindex")]
    [HttpPost]
    public async Task<ActionResult<ApiCollection>> Reindex(int logViewId, List<EventItem> eventsToReindex)
    {
      try
      {
        (int statusCode, string errorMessage, LogView logView) = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);

        if (logView == null)
        {
          return StatusCode(statusCode, errorMessage);
        }

        // Reindex_Internal creates its own audit helper and turns the logging service's answers
        // into results. Only exceptions it does not handle reach the catch below.
        var result = await this.Reindex_Internal(eventsToReindex);

        return result;
      }
      catch (Exception ex)
      {
        // An exception whose message contains "IsAlive failed" is reported as the logging service
        // being offline; any other exception gets the general reindex failure text. Neither path
        // writes an audit entry.
        if (ex.Message.IndexOf("IsAlive failed") != -1)
        {
          var error = ApiCollectionHelper.GetApiCollection(500, "Failed to reindex messages, logging service is offline", ex);

          this._logger.LogError(ex, "Uri: '{MessageController_Reindex_RequestUri}', {MessageController_Reindex_ErrorMessage}",
            HttpContext.GetRequestUriString(),
            error.GetErrorMessageForLog());

          return this.StatusCode(StatusCodes.Status500InternalServerError, error);
        }

        var result = ApiCollectionHelper.GetApiCollection(500, "Failed to reindex messages", ex);

        this._logger.LogError(ex, "Uri: '{MessageController_Reindex_RequestUri}', {MessageController_Reindex_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          result.GetErrorMessageForLog());

        return this.StatusCode(StatusCodes.Status500InternalServerError, result);
      }
    }

    /// <summary>
    ///     Remove the messages specified.
    /// </summary>
    /// <param name="logViewId">A valid Log View Id.</param>
    /// <param name="events">The messages to remove</param>
    /// <remarks>
    ///     Required Azure AD application role: <b>Administrator</b>
    /// </remarks>
    /// <returns>
    ///   The removed events.
    /// </returns>
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(200)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [Route("Remove")]
    [AcceptVerbs("DELETE", "POST")]
    public ActionResult<ApiCollection> RemoveEvents(
      int logViewId, [FromBody] List<EventItem> events)
    {
      // Collects one audit block per event found. The whole text is saved as a single entry before
      // anything is deleted.
      StringBuilder auditText = new();

      var auditHelper = new LogAuditHelper("Web API", "MessageController Remove", "IP-address: " +
        HttpContext.Connection.RemoteIpAddress?.ToString())
      {
        CorrelationId = SequentialGuid.NewSequentialGuid()
      };
      auditHelper.StartTimer();

      try
      {
        (int statusCode, string errorMessage, LogView logView) = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);

        if (logView == null)
        {
          return StatusCode(statusCode, errorMessage);
        }

        // Request-local memo tables, so events that share a message type or endpoint reach the
        // managers once. A null lookup result is stored too, because ContainsKey then finds the
        // key and the manager is not asked again.
        var messageTypeLookup = new Dictionary<int, MessageType>();
        var endPointLookup = new Dictionary<int, EndPoint>();

        MessageType GetMessageType(int messageTypeId)
        {
          if (!messageTypeLookup.ContainsKey(messageTypeId))
          {
            MessageType messageType = _messageTypeManager.GetById(messageTypeId);
            messageTypeLookup[messageTypeId] = messageType;
          }

          return messageTypeLookup[messageTypeId];
        }

        EndPoint GetEndPoint(int endPointId)
        {
          if (!endPointLookup.ContainsKey(endPointId))
          {
            EndPoint endPoint = _endPointManager.GetById(endPointId);
            endPointLookup[endPointId] = endPoint;
          }

          return endPointLookup[endPointId];
        }

        var eventsToRemove = new List<EventItem>();

        // Go through each database, there can be events in different databases...
        foreach (var eventItemsByLogDatabase in events.GroupBy(eventItem => eventItem.LogDatabaseId))
        {
          // Events are grouped by LogDatabaseId so each Log Database is resolved once. For events
          // A and C in database 1 and B in database 2, database 1 is fetched once for both A and
          // C.
          var logDatabase = this._logDatabasesManager.GetById(eventItemsByLogDatabase.Key);

          foreach (var eventItem in eventItemsByLogDatabase)
          {
            Gallerel.Libraries.Model.Api.v4.FlowEventDetails.FlowEventDetailsEvent flowEvent = _logSearchManager.FlowEvent(eventItem.EventId, logDatabase);

            // An id with no event is skipped without notice: it is not deleted, not audited and
            // not returned in the response.
            if (flowEvent != null)
            {
              flowEvent.MessageType = GetMessageType(flowEvent.MessageTypeId);
              flowEvent.EndPoint = GetEndPoint(flowEvent.EndpointId);

              eventsToRemove.Add(eventItem);

              // The names stored on the event are the fallback when the configured message type or
              // endpoint lookup returns null.
              var messageTypeName = flowEvent.OriginalMessageTypeName;

              if (flowEvent.MessageType != null)
              {
                messageTypeName = flowEvent.MessageType.Name;
              }

              string endpointName = flowEvent.EndpointName;
              if (flowEvent.EndPoint != null)
              {
                endpointName = flowEvent.EndPoint.Name;
              }

              auditText.AppendLine($"User will remove Event ({eventItem.EventId}), Log Date Time: {flowEvent.LogDateTime},")
                .AppendLine($"Message Type: '{messageTypeName}', Endpoint: (Id: {flowEvent.EndpointId}) '{endpointName}'")
                .AppendLine($"From database '{logDatabase.Database}' on server '{logDatabase.Server}' referring to Log View with id {logViewId}\r\n");
            }
          }
        }

        // The list of intended removals is saved before DeleteEvents runs, so it is recorded even
        // if the delete throws. When no event was found, the entry has empty text.
        this._auditManager.Save(auditHelper.CreateLog(auditText.ToString()));

        // Make the delete!
        this._eventManager.DeleteEvents(eventsToRemove, (Guid)auditHelper.CorrelationId);

        // The same StringBuilder is reused for the summary. The count covers only the events that
        // were found and passed to DeleteEvents.
        auditText.Clear();
        auditText.AppendLine($"All {eventsToRemove.Count} events where removed");
        this._auditManager.Save(auditHelper.CreateLog(auditText.ToString()));

        // The returned items are the request's own EventItem objects, each marked with a removal
        // comment so the response lists exactly what was deleted.
        foreach (var item in eventsToRemove)
        {
          item.Comment = $"Event was removed";
        }

        // Return a proper Collection+JSON object
        var result = ApiCollectionHelper.GetOkApiCollection(
         this.HttpContext,
         eventsToRemove,
         pagination: null
        );

        return this.Ok(result);
      }
      catch (Exception ex)
      {
        // Any partial pre-delete text is discarded, so the failure entry holds only the exception
        // message.
        auditText.Clear();
        auditText.AppendLine($"Failed to remove one or more events, error: {ex.Message}");

        this._auditManager.Save(auditHelper.CreateLog(auditText.ToString(), LogAuditStatus.Fail, LogAuditLevel.Info));

        var result = ApiCollectionHelper.GetApiCollection(500, "Failed to remove one or more events", ex);

        this._logger.LogError(ex, "Uri: '{MessageController_RemoveEvents_RequestUri}', {MessageController_RemoveEvents_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          result.GetErrorMessageForLog());

        return this.StatusCode(StatusCodes.Status500InternalServerError, result);
      }
    }

    /// <summary>
    ///     Resend a number of selected messages to its message destination.
    /// </summary>
    /// <param name="logViewId">A valid Log View Id.</param>
    /// <param name="eventsToResend">A event collection that will be resent to the message destination</param>
    /// <param name="useOriginalFilenames">If files should be saved using original filename. This can be handled in the UI</param>
    /// <param name="tryResolveCustomLocation">If custom location for file destination should be resolved (some logagents need this).</param>
    /// <param name="overwrite">If file should overwrite.</param>
    /// <param name="editedDestination">If destination is edited by user, will be url or file path depending of destination type.</param>
    /// <remarks>
    ///     Required Azure AD application role: <b>Administrator</b>
    /// </remarks>
    /// <returns>
    ///   A list of resend results.
    /// </returns>
    [Authorize(Policy = "Authenticated")]
    [HttpPost]
    [ProducesResponseType(typeof(IEnumerable<RequestStatus>), 200)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 400)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [Route("Resend")]
    public async Task<ActionResult<ApiCollection>> Resend(
      int logViewId,
      [FromBody] List<Gallerel.Libraries.Model.Api.v4.MessageControl.MessageDestination> eventsToResend, 
      bool useOriginalFilenames = false, 
      bool? tryResolveCustomLocation = false,
      bool overwrite = false,
      string? editedDestination = null
    )
    {
      try
      {
        // Created inside the try, so an exception here is also answered with the 500 collection
        // below.
        var logAuditHelper = new LogAuditHelper("Web API", "MessageController Resend",
          "IP-address: " + HttpContext.Connection.RemoteIpAddress?.ToString())
        {
          CorrelationId = SequentialGuid.NewSequentialGuid()
        };

        logAuditHelper.StartTimer();

        (int statusCode, string errorMessage, LogView logView) = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);

        if (logView == null)
        {
          return StatusCode(statusCode, errorMessage);
        }

        // The switch is checked before the per-view permission: a switched-off action returns 403
        // from SwitchedOff, while a Log View that lacks the permission gets 400.
        var accessMessage = SwitchedOff(PermissionObjectTypes.EventLogManualActions_MessageBindings_Resend);

        if (accessMessage != null)
        {
          return accessMessage;
        }

        //Check specific permissions for role.
        if (logView.IsPermitted(PermissionObjectTypes.EventLogManualActions_MessageBindings_Resend) == false)
        {
          var error = ApiCollectionHelper.GetApiCollection(400, $"Bad Request. Resend operation is not allowed for you in this Log View");

          return BadRequest(error);
        }

        var result = new List<RequestStatus>();

        // Kept across iterations, and looked up again only when the LogDatabaseId differs from the
        // previous item. For ids 1, 1, 2, 1 that means three lookups, so input sorted by database
        // fetches each database once.
        LogDatabase logDatabase = null;

        // Only resend for event/messages and not manual events/messages (reset agents)
        foreach (var eventToResend in eventsToResend.Where(m => m.EventId != Guid.Empty))
        {
          //Optimize if the same logDatabaseId is sent from the UI
          if (logDatabase == null || logDatabase.LogDatabaseId != eventToResend.LogDatabaseId)
          {
            logDatabase = this._logDatabasesManager.GetById(eventToResend.LogDatabaseId);
          }

          var flowEvent = this._logSearchManager.FlowEvent(eventToResend.EventId, logDatabase);
          // A missing event and an event outside the Log View produce the same failure entry and
          // the loop continues, so one bad id does not abort the batch.
          if (flowEvent == null || await _logViewMessageAccess.IsInLogViewAsync(logView, logDatabase, eventToResend.EventId) == false)
          {
            result.Add(new() { StatusOk = false, Message = $"No Event found for Event Id {eventToResend.EventId}" });
            continue;
          }

          // Stays null when the event has no MessageGuid, which leads to the missing-body status
          // below.
          StreamReader messageBody = null;

          if (flowEvent.MessageGuid != null)
          {
            messageBody = _messageManager.GetMessageBodyStream(flowEvent.MessageGuid.Value, logDatabase);
          }

          if (messageBody != null)
          {
            // Make the body readable...
            MemoryStream messageBodyStream = new MemoryStream();
            // The body is copied into memory and the reader disposed, so DecideMessageDestination
            // can rewind the copy and read it several times.
            messageBody.BaseStream.CopyTo(messageBodyStream);
            messageBody.Dispose();

            //Get context
            flowEvent.Context = this._messageManager.GetMessageContext(flowEvent.MessageGuid.Value, logDatabase);
            flowEvent.EndPoint = this._endPointManager.GetById(flowEvent.EndpointId);

            // skipBody is false, so the destination carries the body bytes that SendMessage
            // delivers. The encoding comes back from the XML detection or, for ActiveMQ and MSMQ
            // endpoints, is fixed to UTF-8.
            var messageDestination = DecideMessageDestination(
              flowEvent,
              messageBodyStream,
              out var encoding,
              false,
              useOriginalFilenames,
              tryResolveCustomLocation,
              editedDestination
            );
            
            if(messageDestination.File != null)
            {
              // The request's overwrite flag replaces the default of true that
              // DecideMessageDestination sets on file destinations.
              messageDestination.File.Overwrite = overwrite; 
            }

            // The per-event comment is saved by SendMessage, and only after a successful send.
            messageDestination.Comment = eventToResend.Comment;

            if(messageDestination.Msmq != null && eventToResend.Msmq != null)
            {
              // The Transactional flag sent with the request overrides the configured value copied
              // in by DecideMessageDestination.
              messageDestination.Msmq.Transactional = eventToResend.Msmq.Transactional;
            }

            // When the original filename is not used, keep the filename given by the UI
            if (useOriginalFilenames == false && eventToResend.File != null && messageDestination.File != null)
            {
              // GetPhysicalIdFromPath takes the file-name part of the name sent by the UI. A blank
              // result keeps the generated GUID name.
              var physicalFileName = LogEventsController.GetPhysicalIdFromPath(eventToResend.File.Filename ?? "");

              if(string.IsNullOrWhiteSpace(physicalFileName) == false)
              {
                messageDestination.File.Filename = physicalFileName;
              }
            }

            // Each send is awaited in turn, so events are delivered one at a time in input order,
            // and one RequestStatus is added per processed event.
            var sendStatus = await this.SendMessage(
              messageDestination,
              logAuditHelper,
              flowEvent.EventId,
              "resent",
              encoding);

            result.Add(sendStatus);
          }
          else
          {
            // Reported per event instead of failing the request; the other events are still
            // resent.
            result.Add(new RequestStatus { StatusOk = false, Message = $"Message for event {flowEvent.EventId} was not resent due to missing message body" });
          }
        }

        // Return a proper Collection+JSON object
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
         this.HttpContext,
         result,
         new Pagination(0, 0, 0)
        );

        // Events with an empty EventId were filtered out earlier and have no entry in the result
        // list.
        return this.Ok(apiCollection);
      }
      catch (Exception ex)
      {
        var error = ApiCollectionHelper.GetApiCollection(500, "Resend multiple messages", ex);

        this._logger.LogError(ex, "Uri: '{MessageController_Resend_RequestUri}', {MessageController_Resend_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          error.GetErrorMessageForLog());

        return this.StatusCode(StatusCodes.Status500InternalServerError, error);
      }
    }

    /// <summary>
    ///     Get the message destination for a specific event.
    /// </summary>
    /// <param name="logViewId">A valid Log View Id.</param>
    /// <param name="eventId">The eventId to read the message (stream) from.</param>
    /// <param name="logDatabaseId">Specifies which Log Database to search in.</param>
    /// <param name="tryResolveCustomLocation">(LogAgent Specific) If we should try to resolve a custom location, only used for Log Agent code resolve.</param>
    /// <remarks>
    ///     Required Azure AD application role: <b>Administrator</b> or <b>User</b>
    /// </remarks>
    /// <response code="401">Invalid API Key or Azure AD Token.</response>
    /// <returns>
    ///   Returns the message destination for a specific event.
    /// </returns>
    [Authorize(Policy = "Authenticated")]
    [ProducesResponseType(typeof(MessageDestination), 200)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 400)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [Route("Destination")]
    [HttpGet]
    public async Task<ActionResult<ApiCollection>> Destination(int logViewId, Guid eventId, int logDatabaseId, bool? tryResolveCustomLocation = false)
    {
      try
      {
        (int statusCode, string errorMessage, LogView logView) = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);

        if (logView == null)
        {
          return StatusCode(statusCode, errorMessage);
        }

        var logDatabase = this._logDatabasesManager.GetById(logDatabaseId);

        var flowEvent = this._logSearchManager.FlowEvent(eventId, logDatabase);
        // A missing event and an event outside the Log View get the same 404 text.
        if (flowEvent is null || await _logViewMessageAccess.IsInLogViewAsync(logView, logDatabase, eventId) == false)
        {
          var apiCollectionNotfound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. No message found for Event id: {eventId}");

          return NotFound(apiCollectionNotfound);
        }

        // The event exists but has no stored message, so there is no body to route; this also
        // answers 404, with its own text.
        if (flowEvent.MessageGuid == null)
        {
          string notFoundMessage = $"Not Found. There is no message body for event id '{eventId}'";

          var apiCollectionNotfoundEvent = ApiCollectionHelper.GetApiCollection(404, notFoundMessage);

          return NotFound(apiCollectionNotfoundEvent);
        }

        // using var disposes the reader when the action ends. A null reader leaves the body stream
        // empty, and routing is decided from context and endpoint only.
        using var messageBody = _messageManager.GetMessageBodyStream(flowEvent.MessageGuid.Value, logDatabase);

        //Get context
        flowEvent.Context = this._messageManager.GetMessageContext(flowEvent.MessageGuid.Value, logDatabase);
        flowEvent.EndPoint = this._endPointManager.GetById(flowEvent.EndpointId);

        // Make the body readable...
        var messageBodyStream = new MemoryStream();
        if (messageBody != null)
        {
          messageBody.BaseStream.CopyTo(messageBodyStream);
        }

        // skipBody is true, so only routing details are returned and no body bytes.
        // useOriginalFilename is true, so a file name found in context is kept instead of being
        // replaced by a GUID name.
        MessageDestination result = this.DecideMessageDestination(
          flowEvent,
          messageBodyStream,
          out var encoding,
          true,
          true,
          tryResolveCustomLocation
        );

        // Return a proper Collection+JSON object
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
         this.HttpContext,
         result);

        return this.Ok(apiCollection);
      }
      catch (Exception ex)
      {
        var error = ApiCollectionHelper.GetApiCollection(500, "Get Destination for Event", ex);

        this._logger.LogError(ex, "Uri: '{MessageController_Destination_RequestUri}', {MessageController_Destination_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          error.GetErrorMessageForLog());

        return this.StatusCode(StatusCodes.Status500InternalServerError, error);
      }
    }

    /// <summary>
    ///     Get message destinations for a set of events.
    /// </summary>
    /// <param name="logViewId">A valid Log View Id.</param>
    /// <param name="events">The events to get destinations for.</param>
    /// <param name="useOriginalFilename">(LogAgent Specific) If the original filename from the Log Agent should be used.</param>
    /// <param name="tryResolveCustomLocation">(LogAgent Specific) If we should try to resolve a custom location, only used for Log Agent code resolve..</param>
    /// <param name="editedDestination">If a destination is edited, this is the new destination.</param>
    /// <remarks>
    ///     Required Azure AD application role: <b>Administrator</b> or <b>User</b>
    /// </remarks>
    /// <returns>
    ///   A list of destinations (MessageDestinationsResend).
    /// </returns>
    [Authorize(Policy = "Authenticated")]
    [HttpPost]
    [ProducesResponseType(typeof(IEnumerable<MessageDestinationsResend>), 200)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 400)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [Route("Destinations")]
    public async Task<ActionResult<ApiCollection>> Destinations(int logViewId, [FromBody] List<MessageDestination> events, bool useOriginalFilename = false,
      bool? tryResolveCustomLocation = false, string? editedDestination = null)
    {
      try
      {
        (int statusCode, string errorMessage, LogView logView) = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);

        if (logView == null)
        {
          return StatusCode(statusCode, errorMessage);
        }

        // Only the resend switch is checked here. This action reads no per-view resend permission,
        // while Resend checks it before sending.
        var accessMessage = SwitchedOff(PermissionObjectTypes.EventLogManualActions_MessageBindings_Resend);

        if (accessMessage != null)
        {
          return accessMessage;
        }

        var messageDestinations = new List<MessageDestinationsResend>();

        // Events that are missing, outside the Log View, without a MessageGuid or whose body
        // cannot be read are dropped without an entry, so the result can be shorter than the
        // request.
        foreach (MessageDestination eventItem in events)
        {
          var logDatabase = this._logDatabasesManager.GetById(eventItem.LogDatabaseId);

          var flowEvent = this._logSearchManager.FlowEvent(eventItem.EventId, logDatabase);
          if (flowEvent is null || await _logViewMessageAccess.IsInLogViewAsync(logView, logDatabase, eventItem.EventId) == false)
          {
            continue;
          }

          if (flowEvent.MessageGuid == null)
          {
            continue;
          }

          //Get context
          flowEvent.Context = this._messageManager.GetMessageContext(flowEvent.MessageGuid.Value, logDatabase);
          flowEvent.EndPoint = this._endPointManager.GetById(flowEvent.EndpointId);

          var messageBodyStream = new MemoryStream();
          try
          {
            using StreamReader messageBody = this._messageManager.GetMessageBodyStream(flowEvent.MessageGuid.Value, logDatabase);

            // Make the body readable...
            if (messageBody != null)
            {
              messageBody.BaseStream.CopyTo(messageBodyStream);
            }
          }
          catch
          {
            // A failure while opening or copying the body skips this event only; the other events
            // are still evaluated.
            continue;
          }

          // skipBody is true, so the returned destinations hold routing details but no body bytes.
          // The wrapper adds the warning fields filled in below.
          messageDestinations.Add(new MessageDestinationsResend(DecideMessageDestination(
            flowEvent,
            messageBodyStream,
            out var encoding,
            true,
            useOriginalFilename,
            tryResolveCustomLocation,
            editedDestination
          )));
        }

        // Only File destinations are grouped, keyed by Path.Combine of path and file name, to find
        // events that would write the same file.
        var messageDestinationGroupByPath = messageDestinations.Where(md => md.DestinationType == MessageDestinationType.File).GroupBy(md => Path.Combine(md.File.Path, md.File.Filename));

        foreach (var messageDestination in messageDestinationGroupByPath)
        {
          // File.Exists is evaluated on the machine running this API, so the warning reflects what
          // that machine sees at that path.
          var fileExists = System.IO.File.Exists(messageDestination.Key);
          if (messageDestination.Count() > 1)
          {
            foreach (var md in messageDestination)
            {
              md.ShowWarning = true;

              if (fileExists)
              {
                md.Warning = $"File already exists at the specified path, and ";
              }

              // With three destinations for one path and the file already present, each gets "File
              // already exists at the specified path, and 2 files will be written to the same
              // path". With two destinations and no file, each gets "1 file will be written to the
              // same path".
              md.Warning += $"{messageDestination.Count() - 1} file{(messageDestination.Count() > 2 ? "s" : "")} will be written to the same path";
            }
          }

          else if (fileExists)
          {
            foreach (var md in messageDestination)
            {
              md.ShowWarning = true;
              md.Warning = $"File already exists at the specified path";
            }
          }
        }

        foreach (var md in messageDestinations)
        {
          // A missing directory is appended to any warning already set, separated by a newline, so
          // one destination can carry both warnings.
          if (md.DestinationType == MessageDestinationType.File && (!Directory.Exists(md.File.Path)))
          {
            md.ShowWarning = true;

            if (!string.IsNullOrEmpty(md.Warning))
            {
              md.Warning += "\n";
            }
            md.Warning += "Destination path does not exist";
          }
        }

        // Return a proper Collection+JSON object
        var result = ApiCollectionHelper.GetOkApiCollection(
         this.HttpContext,
         messageDestinations,
         new(messageDestinations.Count, -1, -1)
        );

        return this.Ok(result);
      }
      catch (Exception ex)
      {
        var error = ApiCollectionHelper.GetApiCollection(500, "Get Destinations for Events", ex);

        this._logger.LogError(ex, "Uri: '{MessageController_Destinations_RequestUri}', {MessageController_Destinations_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          error.GetErrorMessageForLog());

        return this.StatusCode(StatusCodes.Status500InternalServerError, error);
      }
    }

    /// <summary>
    ///     Repair the message body.
    /// </summary>
    /// <param name="logViewId">A valid Log View Id.</param>
    /// <param name="messageDestination">A message destination to resend to</param>
    /// <remarks>
    ///     Required Azure AD application role: <b>User</b> or <b>Administrator</b>
    /// </remarks>
    /// <response code="401">Invalid API Key or Azure AD Token.</response>
    /// <returns>
    ///   Returns RequestStatus.
    /// </returns>
    [Authorize(Policy = "Authenticated")]
    [ProducesResponseType(typeof(RequestStatus), 200)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 400)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [Route("Repair")]
    [HttpPost]
    public async Task<ActionResult<ApiCollection>> Repair(int logViewId, [FromBody] MessageDestination messageDestination)
    {
      try
      {
        var logAuditHelper = new LogAuditHelper("Web API", "MessageController Repair", "IP-address: " +
          HttpContext.Connection.RemoteIpAddress?.ToString())
        {
          CorrelationId = SequentialGuid.NewSequentialGuid()
        };

        logAuditHelper.StartTimer();

        (int statusCode, string errorMessage, LogView logView) = this._logViewService.GetLogViewIfUserHaveAccess(logViewId);

        if (logView == null)
        {
          return StatusCode(statusCode, errorMessage);
        }

        var accessMessage = SwitchedOff(PermissionObjectTypes.EventLogManualActions_MessageBindings_Repair);

        if (accessMessage != null)
        {
          return accessMessage;
        }

        //Check specific permissions for role.
        if (logView.IsPermitted(PermissionObjectTypes.EventLogManualActions_MessageBindings_Repair) == false)
        {
          var error = ApiCollectionHelper.GetApiCollection(400, $"Bad Request. Repair operation is not allowed for you in this Log View");

          return BadRequest(error);
        }

        var logDatabase = this._logDatabasesManager.GetById(messageDestination.LogDatabaseId);

        var flowEvent = this._logSearchManager.FlowEvent(messageDestination.EventId, logDatabase);

        if (flowEvent is null || await _logViewMessageAccess.IsInLogViewAsync(logView, logDatabase, messageDestination.EventId) == false)
        {
          var apiCollectionNotfound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. No message found for Event id: {messageDestination.EventId}");

          return NotFound(apiCollectionNotfound);
        }

        // GetMessageTo returns the member object itself, not a copy, so setting its Body below
        // changes what SendMessage sends through messageDestination.
        MessageToBase resendMessage = GetMessageTo(messageDestination);

        // A DestinationType outside File, Msmq, ActiveMq and Webhook makes GetMessageTo return
        // null, and the request is refused before any body is read.
        if(resendMessage == null)
        {
          return BadRequest(ApiCollectionHelper.GetApiCollection(400, "Bad Request. The repaired message has no destination"));
        }

        // Stays null when the event has no stored message or no body stream, and
        // RepairBodyHelper.Build receives the null in that case.
        byte[] unrepairedBody = null;

        if (flowEvent.MessageGuid != null)
        {
          using StreamReader body = this._messageManager.GetMessageBodyStream(flowEvent.MessageGuid.Value, logDatabase);
          if(body !=  null)
          {
            unrepairedBody = ReadFully(body.BaseStream);
          }
        }

        (byte[]? repaintedBody, MessageEncodingType? resultEncoding, string? errorMessageValidation) = RepairBodyHelper.Build(resendMessage, unrepairedBody);

        // A non-null validation message from Build rejects the repaired body, and nothing is sent.
        if (errorMessageValidation != null) {
          return BadRequest(ApiCollectionHelper.GetApiCollection(400, "Bad Request. " + errorMessageValidation));
        }

        resendMessage.Body = repaintedBody;

        // The encoding reported by Build for the repaired body is used, not one detected from the
        // original body.
        RequestStatus result = await this.SendMessage(
          messageDestination,
          logAuditHelper,
          messageDestination.EventId,
          "repaired",
          MessageEncodingManager.GetEncoding(resultEncoding.Value)
          );
        
       
        // Return a proper Collection+JSON object
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
         this.HttpContext,
         result
        );

        return this.Ok(apiCollection);
      }
      catch (Exception ex)
      {
        var error = ApiCollectionHelper.GetApiCollection(500, "Repair a message", ex);

        this._logger.LogError(ex, "Uri: '{MessageController_Repair_RequestUri}', {MessageController_Repair_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          error.GetErrorMessageForLog());

        return this.StatusCode(StatusCodes.Status500InternalServerError, error);
      }
    }

    /// <summary>
    ///     Get the Webhook settings for use in frontend.
    /// </summary>
    /// <returns>Returns ApiCollection.</returns>
    [Authorize(Policy = "Authenticated")]
    [ProducesResponseType(typeof(MessageDestination), 200)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 400)]
    [ProducesResponseType(typeof(Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
    [Route("GetResendWebhookSettings")]
    [HttpGet]
    public ActionResult<ApiCollection> GetResendWebhookSettings()
    {
      // The setting is stored as JSON. AuthenticationConverter receives the secret manager's
      // encrypt and decrypt functions to handle the authentication parts during deserialization.
      // This action has no try block, so failures here propagate to the framework.
      var resendWebhookSettings = JsonConvert.DeserializeObject<ResendWebhookSettings>(_systemParameterManager.GetByKey(SystemParameterKeys.ResendWebhookSettings).Value, new Newtonsoft.Json.JsonSerializerSettings()
      {
        Converters = new List<Newtonsoft.Json.JsonConverter>
        {
          new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync)
        }
      });

      //a default sort by display name, order by order primarily and name secondarily.
      resendWebhookSettings.Webhooks = resendWebhookSettings.Webhooks.Where(item => item.Enabled).OrderBy(item => item.Order).ThenBy(item => item.DisplayName).ToList();

      // Authentication is cleared on every webhook before the response is built, so the caller
      // receives the enabled hooks sorted by Order and then DisplayName, without their
      // authentication settings.
      foreach (var hook in resendWebhookSettings.Webhooks)
      {
        hook.Authentication = null;
      }

      // Return a proper Collection+JSON object
      var result = ApiCollectionHelper.GetOkApiCollection(
       this.HttpContext,
       resendWebhookSettings
      );

      return this.Ok(result);
    }

    /// <summary>
    /// Builds a zip in memory with one event_&lt;id&gt;.json entry per event, each entry dated with
    /// the event's log time, and returns the MemoryStream rewound to its start; the caller disposes
    /// it.
    /// </summary>
    private Stream MessagePackageStream(List<EventItem> eventsToExport)
    {
      var memoryStream = new MemoryStream();

      var outStream = new ZipOutputStream(memoryStream);
      
      foreach (var eventToExport in eventsToExport)
      {
        var contents = this.ExportEventInternal(eventToExport, out LogDatabase logDatabase, out bool containsBody, out var logDateTime);

        var newEntry = new ZipEntry($"event_{eventToExport.EventId}.json")
        {
          DateTime = logDateTime.DateTime
        };

        outStream.PutNextEntry(newEntry); //add new entry
        // Copies the event JSON into the current entry in 4096-byte chunks; CloseEntry finishes
        // the entry before the next one is opened.
        StreamUtils.Copy(Strings.GenerateStreamFromString(contents), outStream, new byte[4096]);
        outStream.CloseEntry();
      }

      // With IsStreamOwner false, Close writes the zip's trailing directory without closing
      // memoryStream, which must stay readable for the caller.
      outStream.IsStreamOwner = false; 
      outStream.Close();

      memoryStream.Position = 0;
      return memoryStream;
    }

    /// <summary>
    /// Copies from the source's current position to its end in 4096-byte chunks; a Read that
    /// returns 0 marks the end.
    /// </summary>
    private static void CopyTo(Stream src, Stream dest)
    {
      byte[] bytes = new Byte[4096];

      int cnt;

      while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
      {
        dest.Write(bytes, 0, cnt);
      }
    }
    /// <summary>
    /// Serializes the event into the REST contract shape as JSON. The out values give the Log
    /// Database, whether a body was included and the log time, which the callers use for audit text
    /// and zip entry dates.
    /// </summary>
    private string ExportEventInternal(EventItem eventToExport, out LogDatabase logDatabase, out bool containsBody, out DateTimeOffset logDateTime)
    {
      logDatabase = _logDatabasesManager.GetById(eventToExport.LogDatabaseId);

      // The event is used without a null check, so an id with no event ends in an exception that
      // the calling action turns into a 500.
      var flowEvent = this._logSearchManager.FlowEvent(eventToExport.EventId, logDatabase);

      logDateTime = flowEvent.LogDateTime;

      Dictionary<string, string> context = null;
      byte[] messageBody = null;

      //Get context
      if (flowEvent.MessageGuid != null)
      {
        // The context is read outside the try, so a failure there reaches the caller. A failure
        // reading the body is swallowed, and the event is exported without one.
        context = this._messageManager.GetMessageContext(flowEvent.MessageGuid.Value, logDatabase);
        try
        {
          // Some agents expose the message store, but don't save any message body, check and don't call if NumberOfMessageBodies=0.
          if (flowEvent.NumberOfMessageBodies > 0)
          {
            using StreamReader messageBodyStream = this._messageManager.GetMessageBodyStream(flowEvent.MessageGuid.Value, logDatabase);
            if (messageBodyStream != null)
            {
              messageBody = ReadFully(messageBodyStream.BaseStream);
            }
          }
        }
        catch
        {
          // Ignore
        }
      }

      var contents = JsonConvert.SerializeObject(ExportEventHelper.GetModelToRestApiContract(flowEvent, messageBody, context));

      // False both when the event has no message or bodies and when reading the body failed; the
      // single-event audit text relies on it.
      containsBody = messageBody != null;

      return contents;
    }

    /// <summary>
    /// Enum fields are written as their names, and Size is exposed under the key TotalSize.
    /// </summary>
    private static Dictionary<string, object> GetFieldValues(Gallerel.Libraries.Model.Log.Event e)
    {
      return new Dictionary<string, object>
      {
        { "EventId", e.EventId },
        { "LogDateTime", e.LogDateTime },
        { "MessageGUID", e.MessageGuid },
        { "LocalInterchangeId", e.LocalInterchangeId },
        { "ApplicationInterchangeId", e.ApplicationInterchangeId },
        { "TotalSize", e.Size },
        { "EndPointDirection", e.EndpointDirection.ToString() },
        { "EventDirection", e.EventDirection.ToString() },
        { "OriginalMessageTypeName", e.OriginalMessageTypeName }
      };
    }

    /// <summary>
    /// Tries to read the whole stream as XML. On success it returns true with indented XML text and
    /// the encoding the reader detected; otherwise it returns false with the default encoding. The
    /// stream position is restored afterwards when the stream can seek.
    /// </summary>
    private static bool TryParseXml(Stream input, out string output, out Encoding encoding)
    {
      encoding = Encoding.Default;
      output = string.Empty;

      var bytePosition = input.Position;
      try
      {
        var reader = new XmlTextReader(input);

        // DTD declarations are ignored rather than processed, so a body that contains one can
        // still be treated as XML.
        reader.DtdProcessing = DtdProcessing.Ignore;

        // An empty stream has no first node and counts as not XML.
        if (!reader.Read())
        {
          return false;
        }

        encoding = reader.Encoding;

        using (StringWriter stringWriter = new StringWriter())
        {
          using (var xmlWriter = new XmlTextWriter(stringWriter))
          {
            xmlWriter.Formatting = System.Xml.Formatting.Indented;
            do
            {
              // Nodes are copied into the indented writer until the reader reaches the end.
              // Malformed content throws and ends in false through the catch below.
              xmlWriter.WriteNode(reader, false);
            } while (reader.Read());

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
        // Runs on every path, so DecideMessageDestination can read the same body again from where
        // it was.
        if (input.CanSeek)
        {
          //Returning @input back to the same position as before
          input.Seek(bytePosition, SeekOrigin.Begin);
        }
      }
    }

    /// <summary>
    /// Delivers one destination by its DestinationType. On success it saves the optional comment
    /// and an audit entry; on failure it saves a critical audit entry. It returns the status with
    /// the event id appended. type is the verb used in the audit text, such as "resent" or
    /// "repaired".
    /// </summary>
    private async Task<RequestStatus> SendMessage(MessageDestination messageDestination, LogAuditHelper logAuditHelper, Guid eventId, string type, Encoding encoding)
    {
      RequestStatus sendStatus;
      if (messageDestination.DestinationType == MessageDestinationType.File)
      {
        // Send the message to the end-point, write it back to a file...
        sendStatus = MessageActions.SaveMessageToFile(messageDestination.File, encoding);
      }
      else if (messageDestination.DestinationType == MessageDestinationType.Msmq)
      {
        // Send the message to the end-point, write it back to MSMQ...
        sendStatus = MessageActions.SendMessageToMSMQ(messageDestination.Msmq);
      }
      else if (messageDestination.DestinationType == MessageDestinationType.ActiveMq)
      {
        // Send the message to the end-point, using ActiveMq...
        sendStatus = MessageActions.SendMessageToActiveMq(messageDestination.ActiveMq, encoding);
      }
      else if (messageDestination.DestinationType == MessageDestinationType.Webhook)
      {
        // Send the message to the end-point or editable custom endpoint,  using webhook...
        var resendWebhookSettings = JsonConvert.DeserializeObject<ResendWebhookSettings>(_systemParameterManager.GetByKey(SystemParameterKeys.ResendWebhookSettings).Value, new Newtonsoft.Json.JsonSerializerSettings()
        {
          Converters = new List<Newtonsoft.Json.JsonConverter>
        {
          new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync)
        }
        });

        // Matches the destination URI against the configured webhooks with IsSameUri; a match
        // supplies the authentication used to fetch a token.
        ResendWebhookSettings_WebHooks webHook = resendWebhookSettings.Webhooks.FirstOrDefault(w => ResendWebhookSettings_WebHooks.IsSameUri(w.URI, messageDestination.Webhook.Uri));

        // An unknown URI is always audited as a warning. When EditableURI is true, the send still
        // goes ahead without a token.
        if (webHook == null)
        {
          var text = $"Webhook not found from the pre-configured webhooks for uri '{messageDestination.Webhook.Uri}'";
          _auditManager.Save(logAuditHelper.CreateLog(text, LogAuditStatus.Warning, LogAuditLevel.Info));

          this._logger.LogInformation(text);

          // If it is not editable, we fail.
          if (resendWebhookSettings.EditableURI == false)
          {
            // This early return skips the outcome audit and the EventId suffix that other results
            // receive.
            return new RequestStatus() { StatusOk = false, Message = text };
          }
        }
        else
        {
          // Get token.
          var token = await TokenServiceHelper.GetAuthenticationToken(webHook.Authentication);

          // A non-empty token is added to the webhook context under the key "Authorization",
          // creating the context list first when it is null.
          if (!string.IsNullOrEmpty(token))
          {
            //init dict if not done
            if (messageDestination.Webhook.Context == null)
            {
              messageDestination.Webhook.Context = new List<Gallerel.Libraries.Model.Api.v4.MessageControl.MessageContext>();
            }

            //write token to webhook context.
            messageDestination.Webhook.Context.Add(new()
            {
              Key = "Authorization",
              Value = token
            });
          }
        }

        sendStatus = await MessageActions.SendMessageToWebhook(messageDestination.Webhook);
      }

      else
      {
        // Reached for any other DestinationType. The exception leaves this method and is answered
        // by the calling action's 500 handler.
        throw new NotSupportedException("Destination Type not implemented");
      }

      // The comment is stored only when delivery succeeded, using the Log Database and correlation
      // id of this destination.
      if (sendStatus.StatusOk)
      {
        if (!string.IsNullOrEmpty(messageDestination.Comment))
        {
          // Get a reference to the Comment manager...
          var comment = new Comment()
          {
            EventId = eventId,
            Text = messageDestination.Comment
          };

          // Save the comment...
          _commentManager.Insert(comment, messageDestination.LogDatabaseId, (Guid)logAuditHelper.CorrelationId);
        }

        _auditManager.Save(logAuditHelper.CreateLog($"Message for event '{eventId}' has been {type}. {sendStatus.Message}"));
      }
      else
      {
        _auditManager.Save(logAuditHelper.CreateLog($"Message for event '{eventId}' was not {type}. {sendStatus.Message}", LogAuditStatus.Fail, LogAuditLevel.Critical));
      }

      // The suffix begins with a space, so a message "Saved" becomes "Saved EventId: '<id>'".
      sendStatus.Message += ($" EventId: '{eventId}'");
      return sendStatus;
    }

    /// <summary>
    /// Forwards the reindex request to the logging service found in the product artifacts, after
    /// auditing the attempt. It returns 503 when the service is not alive and the service's own
    /// collection or a wrapped error when it fails, otherwise its collection with Href pointing at
    /// this API.
    /// </summary>
    private async Task<ActionResult<ApiCollection>> Reindex_Internal(List<EventItem> eventsToResend)
    {
      var connectionSettingsModels = ArtifactExtension.GetArtifactFromJsonString(_systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value, ArtifactTypes.LoggingService);

      var apiConnectionLogging = new ApiConnectionManagerCore(this._httpClientFactory, connectionSettingsModels);

      var logAuditHelper = new LogAuditHelper("Web API", "MessageController Reindex",
        "IP-address: " + HttpContext.Connection.RemoteIpAddress?.ToString())
      {
        CorrelationId = SequentialGuid.NewSequentialGuid()
      };

      logAuditHelper.StartTimer();

      var text = $"User started a Reindex operation of {eventsToResend.Count} Events(s)";
      // The start is audited before the liveness check, so attempts made while the service is down
      // are recorded too.
      _auditManager.Save(logAuditHelper.CreateLog(text, LogAuditStatus.Ok, LogAuditLevel.Info));

      var logESIsAlive = await apiConnectionLogging.IsAlive();

      if (logESIsAlive)
      {
        var apiResponse = await apiConnectionLogging.PostAction("ReindexEvents", eventsToResend);

        if (apiResponse.Exception != null)
        {
          // An exception with no body leaves nothing to forward, so a generic 500 collection is
          // built from the exception.
          if (apiResponse.Body == null)
          {
            var errorMessage1 = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error. Missing response body, could not reindex", apiResponse.Exception);

            this._logger.LogError(apiResponse.Exception, "Uri: '{MessageController_Reindex_Internal_RequestUri}', {MessageController_Reindex_Internal_ErrorMessage}",
              HttpContext.GetRequestUriString(),
              errorMessage1.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorMessage1);
          }

          try
          {
            // When the body parses as a Collection+JSON object, it is forwarded unchanged with
            // status 500.
            var collection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);

            this._logger.LogError(apiResponse.Exception, "Uri: '{MessageController_Reindex_Internal_RequestUri}', {MessageController_Reindex_Internal_ErrorMessage}",
              HttpContext.GetRequestUriString(),
              collection?.Collection?.Error.Message);

            return StatusCode(StatusCodes.Status500InternalServerError, collection);
          }
          catch
          {
            // A body that is not a Collection+JSON object is wrapped as raw text in a new 500
            // error.
            var errorMessage1 = ApiCollectionHelper.GetApiCollection(500, "Internal Server Error. " + apiResponse.Body);

            this._logger.LogError(apiResponse.Exception, "Uri: '{MessageController_Reindex_Internal_RequestUri}', {MessageController_Reindex_Internal_ErrorMessage}",
              HttpContext.GetRequestUriString(),
              errorMessage1.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorMessage1);
          }
        }
        else
        {
          // Without an exception, the response may still report an error; that error is returned
          // with the service's own status code and audited as critical.
          if (LoggingServiceReindexResponse.IsError(apiResponse))
          {
            var error = LoggingServiceReindexResponse.Error(apiResponse);

            this._logger.LogError("Uri: '{MessageController_Reindex_Internal_RequestUri}', {MessageController_Reindex_Internal_ErrorMessage}",
              HttpContext.GetRequestUriString(),
              error.GetErrorMessageForLog());

            _auditManager.Save(logAuditHelper.CreateLog($"Reindex operation of {eventsToResend.Count} Event(s) was not started by the Logging Service: {error.GetErrorMessageForLog()}", LogAuditStatus.Fail, LogAuditLevel.Critical));

            return StatusCode((int)apiResponse.StatusCode, error);
          }

          var collection = JsonConvert.DeserializeObject<ApiCollection>(apiResponse.Body);
          // Href is rewritten to this API's base URI, so clients see the address they called, not
          // the logging service's.
          collection.Collection.Href = HttpContext.GetBaseRequestUri();

          return this.Ok(collection);
        }
      }
      else
      {
        var errorMessage1 = ApiCollectionHelper.GetApiCollection(503, "Service Unavailable. To start a reindex operation, the Logging Service must be operational");

        this._logger.LogError("Uri: '{MessageController_Reindex_Internal_RequestUri}', {MessageController_Reindex_Internal_ErrorMessage}",
          HttpContext.GetRequestUriString(),
          errorMessage1.GetErrorMessageForLog());

        return StatusCode(503, errorMessage1);
      }
    }

    /// <summary>
    /// Returns a 403 result carrying the refusal text when the resend/repair switches refuse the
    /// action, and null when the action is allowed; callers return any non-null result at once.
    /// </summary>
    private ObjectResult SwitchedOff(PermissionObjectTypes action)
    {
      var message = _logViewService.ResendRepairSwitches().RefusalMessage(action);
      return message == null ? null : this.StatusCode(StatusCodes.Status403Forbidden, ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, message));
    }

    /// <summary>
    /// Builds context entries for an outgoing message from configured rules. Each rule matches
    /// context keys with KeyRegEx and uses capture group KeyGroup as the new key, keeping the
    /// original value.
    /// </summary>
    private List<MessageContext> ExtractContextValues(FlowEventDetailsEvent flowEvent, List<ResubmitContextValuesForActiveMQ> extracts)
    {
      List<MessageContext> result = new();

      if (extracts is not null)
      {
        // IgnorePatternWhitespace means spaces in a configured pattern are ignored unless escaped.
        RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace;

        foreach (var extract in extracts)
        {
          // A null rule, a negative group number or an empty pattern is logged and skipped; the
          // remaining rules still apply.
          if (extract == null || extract.KeyGroup < 0 || string.IsNullOrEmpty(extract.KeyRegEx))
          {
            this._logger.LogWarning("Invalid value in System Parameter ResubmitContextValuesForActiveMQ");
            continue;
          }

          // A rule with a non-empty MessageTypeIds list applies only to events of those types; an
          // empty or missing list applies to all.
          if (extract.MessageTypeIds != null && extract.MessageTypeIds.Count > 0 && extract.MessageTypeIds.Contains(flowEvent.MessageTypeId) == false)
          {
            continue;
          }

          foreach (var context in flowEvent.Context)
          {
            // Each match is limited to 5 seconds. A timeout throws and is not caught here.
            Match match = Regex.Match(context.Key, extract.KeyRegEx, options, TimeSpan.FromSeconds(5));

            // With KeyRegEx "^ns#(\w+)$" and KeyGroup 1, the key "ns#EndPointUri" yields a new
            // entry "EndPointUri". A key already present, as compared by Strings.Compare, is not
            // added again, so the earliest rule and context entry win.
            if (match.Success && match.Groups[extract.KeyGroup].Success && result.Any(c => Strings.Compare(c.Key, match.Groups[extract.KeyGroup].Value, true)) == false)
            {
              result.Add(new MessageContext() { Key = match.Groups[extract.KeyGroup].Value, Value = context.Value });
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Turns an event into a destination. For ActiveMQ and MSMQ endpoint types it returns early
    /// with their settings. Otherwise it picks MSMQ or File from the transport-type context and
    /// fills path, file name and encoding from context and endpoint. Last, it switches to a webhook
    /// when the enabled webhook settings extract an EndPointUri. Body bytes are attached only when
    /// skipBody is false, and body must be a MemoryStream holding the whole message.
    /// </summary>
    private MessageDestination DecideMessageDestination(FlowEventDetailsEvent flowEvent, MemoryStream body, out Encoding encoding, bool skipBody, bool useOriginalFilename, bool? tryResolveCustomLocation, string? editedDestination = null)
    {
      // (MessageDestinationType)(-1) marks the type as undecided; every path below replaces it.
      var result = new MessageDestination
      {
        DestinationType = (MessageDestinationType)(-1),
        LogDatabaseId = flowEvent.LogDatabaseId,
        EventId = flowEvent.EventId
      };

      //If its a custom destination, this is deprecated, but for backwards compatibility we still support creation of some types.
      if (flowEvent.Context != null && flowEvent.EndPoint != null)
      {
        // This early routing needs both the context and the endpoint; with either missing, the
        // event goes through the context-based logic further down.
        if (flowEvent.EndPoint.EndPointType.EndPointTypeId == (int)CoreEndPointTypes.ActiveMQ)
        {
          string queueName = ActiveMqHelper.GetQueueName(flowEvent.EndPoint.URI);
          encoding = Encoding.UTF8;

          result.DestinationType = MessageDestinationType.ActiveMq;
          result.ActiveMq = new MessageToActiveMq()
          {
            MessageEncoding = MessageEncodingType.UTF8,
            ConnectionString = ActiveMqHelper.GetServer(flowEvent.EndPoint.URI),
            Destination = queueName,
            DestinationType = Gallerel.Libraries.Model.Api.v4.MessageControl.Interfaces.ActiveMqDestinationType.Queue
          };

          // The local interchange id, when present and not empty, becomes the ActiveMQ correlation
          // id.
          if (flowEvent.LocalInterchangeId != null && flowEvent.LocalInterchangeId.Value != Guid.Empty)
          {
            result.ActiveMq.CorrelationId = flowEvent.LocalInterchangeId.Value.ToString();
          }

          if (!skipBody)
          {
            body.Position = 0;
            byte[] activeMqBodyBuffer = ReadFully(body);
            result.ActiveMq.Body = activeMqBodyBuffer;
          }
          

          // A missing or malformed ResubmitContextValuesForActiveMQ parameter only logs a warning
          // and leaves the ActiveMQ context unset; the destination is still returned.
          try
          {
            var contextExtract = JsonConvert.DeserializeObject<List<ResubmitContextValuesForActiveMQ>>(_systemParameterManager.GetByKey(SystemParameterKeys.ResubmitContextValuesForActiveMQ).Value);

            if (contextExtract != null)
            {
              result.ActiveMq.Context = ExtractContextValues(flowEvent, contextExtract);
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

          return result;
        }

        // MSMQ endpoints get a UTF-8 encoding and a destination derived from the endpoint URI;
        // unlike the later MSMQ path, Transactional is not set here.
        if (flowEvent.EndPoint.EndPointType.EndPointTypeId == (int)CoreEndPointTypes.MSMQ)
        {
          string destination = MsmqHelper.GetDestination(flowEvent.EndPoint.URI);
          encoding = Encoding.UTF8;

          result.DestinationType = MessageDestinationType.Msmq;
          result.Msmq = new MessageToMsmq()
          {
            Destination = destination
          };

          if (!skipBody)
          {
            body.Position = 0;
            byte[] msmqBodyBuffer = ReadFully(body);
            result.Msmq.Body = msmqBodyBuffer;
          }

          return result;
        }
      }

      // Stays empty unless the context comes from an agent for which IsLogAgentBizTalkLogAgent is
      // true; an empty value leads to a File destination.
      var transportType = "";
      if (flowEvent.Context != null &&
          IsLogAgentBizTalkLogAgent(flowEvent.AgentSourceId))
      {
        // The outbound transport type is preferred; the inbound one is read only when the outbound
        // key is absent.
        if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/system-properties#OutboundTransportType"))
        {
          transportType = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/system-properties#OutboundTransportType"].ToString();
        }
        else if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/system-properties#InboundTransportType"))
        {
          transportType = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/system-properties#InboundTransportType"].ToString();
        }
      }

      // Only the exact value "MSMQ" selects MSMQ; any other transport type, or none, gives a File
      // destination.
      if (transportType == "MSMQ")
      {
        result.DestinationType = MessageDestinationType.Msmq;
        result.Msmq = new MessageToMsmq();
      }
      else
      {
        result.DestinationType = MessageDestinationType.File;
        result.File = new MessageToFile();
        result.File.Overwrite = true; // Overwrite existing files by default... This was added to restore MessageBank functionality
      }

      if (flowEvent.Context != null)
      {
        if (IsLogAgentBizTalkLogAgent(flowEvent.AgentSourceId))
        {
          if (result.DestinationType == MessageDestinationType.Msmq)
          {
            if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/msmq-properties#Label"))
            {
              result.Msmq.Label = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/msmq-properties#Label"].ToString();
            }
          }
          else if (result.DestinationType == MessageDestinationType.File)
          {
            if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/file-properties#FileName"))
            {
              var filename = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/file-properties#FileName"].ToString();
              if (flowEvent.MessageGuid != null)
              {
                // "%MessageID%" is replaced by the upper-case message GUID in braces, so
                // "out_%MessageID%.xml" becomes "out_{<GUID>}.xml".
                filename = filename.Replace("%MessageID%", "{" + flowEvent.MessageGuid.Value.ToString().ToUpper() + "}");
              }

              SetPathAndFilename(result, filename);
            }
            else if (flowEvent.Context.ContainsKey("http://schemas.microsoft.com/BizTalk/2003/file-properties#ReceivedFileName"))
            {
              var filename = flowEvent.Context["http://schemas.microsoft.com/BizTalk/2003/file-properties#ReceivedFileName"].ToString();

              SetPathAndFilename(result, filename);
            }
          }
        }

        //extract/set the correct path
        if (result.File is not null)
        {
          // When the agent-specific keys gave no file name, the generic file name found in the
          // context is tried next.
          if (string.IsNullOrEmpty(result.File.Filename))
          {
            SetPathAndFilename(result, LogEventsController.GetPathFilenameFromContext(flowEvent.Context));
          }

          //if its still empty, we have to use endpoint...
          if (string.IsNullOrWhiteSpace(result.File.Filename) && string.IsNullOrWhiteSpace(result.File.Path))
          {
            // With neither a name nor a path from context, both come from the endpoint URI.
            SetPathAndFilename(result, flowEvent.EndPoint.URI);
          }
          else if (string.IsNullOrWhiteSpace(result.File.Filename))
          {
            // Only the missing half is filled from the endpoint URI, so a name or path already
            // found in context is kept.
            result.File.Filename = LogEventsController.GetPhysicalIdFromPath(flowEvent.EndPoint.URI);
          }
          else if (string.IsNullOrWhiteSpace(result.File.Path))
          {
            try
            {
              result.File.Path = LogEventsController.GetPathFromFullPathFile(flowEvent.EndPoint.URI);
            }
            catch { }// There was no path from end-point URI, leave it empty...
          }
        }
      }

      // Set when the body parses as XML; the new file name then gets the .xml extension when no
      // other extension is known.
      var isConvertibleToXml = false;
      body.Position = 0;

      // The XML reader reports the declared encoding; any body that does not parse as XML falls
      // back to UTF-8.
      if (TryParseXml(body, out var _, out encoding))
      {
        isConvertibleToXml = true;
      }
      else
      {
        encoding = Encoding.UTF8;
      }

      var encodingType = GetMessageEncodingFromEncoding(encoding);
      // TryParseXml already restores the position, but rewinding again keeps ReadFully from
      // depending on that.
      body.Position = 0;
      // Put the MemoryStream body contents into a buffer for repair (used later)...
      var messageBodyBuffer = ReadFully(body);

      if (result.DestinationType == MessageDestinationType.Msmq)
      {
        result.Msmq.MessageEncoding = encodingType;

        if (flowEvent.EndPoint != null)
        {
          // The configured endpoint URI is preferred; the URI stored on the event is used when no
          // endpoint is loaded.
          result.Msmq.Destination = flowEvent.EndPoint.URI;
        }
        else
        {
          result.Msmq.Destination = flowEvent.EndpointUri;
        }

        result.Msmq.Transactional = _mstransactionalEnabled;

        if (!skipBody)
        {
          result.Msmq.Body = messageBodyBuffer;
        }
      }
      else if (result.DestinationType == MessageDestinationType.File)
      {
        result.File.MessageEncoding = encodingType;

        // With useOriginalFilename false, "report.csv" becomes "<sequential GUID>.csv". A name
        // without an extension becomes "<GUID>.xml" when the body parsed as XML and "<GUID>.txt"
        // otherwise.
        if (!useOriginalFilename)
        {
          // Set new filename while keeping file extension
          var ext = Path.GetExtension(result.File.Filename);

          if (result.File.Filename != null && !String.IsNullOrWhiteSpace(ext))
          {
            result.File.Filename = $"{SequentialGuid.NewSequentialGuid()}{ext}";
          }
          else
          {
            if (isConvertibleToXml)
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
          // An endpoint URI longer than 248 characters leaves the path empty instead of deriving
          // it.
          if (flowEvent.EndPoint.URI.Length > 248)
          {
            result.File.Path = "";
          }
          else if (IsLogAgentBizTalkLogAgent(flowEvent.AgentSourceId))
          {
            //invalid uri will throw exception, this will work now and not crash, but we cant fetch this value..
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
        else if (IsLogAgentBizTalkLogAgent(flowEvent.AgentSourceId))
        {
          try
          {
            // When resolving a custom location is asked for, the path comes from the file name in
            // context, and a blank result keeps the path already set. Otherwise the directory of
            // the event's endpoint URI replaces it.
            if (tryResolveCustomLocation.HasValue && tryResolveCustomLocation.Value == true)
            {
              if (flowEvent.Context != null)
              {
                string pathFilename = LogEventsController.GetPathFilenameFromContext(flowEvent.Context);

                if (!string.IsNullOrWhiteSpace(pathFilename))
                {
                  string path = Path.GetDirectoryName(pathFilename);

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
            // A URI that Path.GetDirectoryName cannot handle only logs a warning and keeps the
            // path found earlier.
            this._logger.LogWarning("Problem to get path form End Point URI", ex);
          }
        }

        if (!skipBody)
        {
          result.File.Body = messageBodyBuffer;
        }

        //editedDestination is from the UI and has the highest prio - this is the path
        if (!string.IsNullOrWhiteSpace(editedDestination))
        {
          // An edited destination from the UI replaces whatever path was worked out above, but the
          // file name is left alone.
          result.File.Path = editedDestination;
        }
      }

      //if resend has context, we should check if the "EndpointUri" context setting exists in appsettings 
      //if it does, its a Webhook for a resend, otherwise dont modify MessageDestination.
      //we only support a single custom webhook at a time.
      if (flowEvent.Context != null)
      {
        // The webhook settings are read on every call. A Webhook object is built whenever they are
        // enabled, even when the type stays File or MSMQ.
        var resendWebhookSettings = JsonConvert.DeserializeObject<ResendWebhookSettings>(_systemParameterManager.GetByKey(SystemParameterKeys.ResendWebhookSettings).Value, new Newtonsoft.Json.JsonSerializerSettings()
        {
          Converters = new List<Newtonsoft.Json.JsonConverter>
        {
          new AuthenticationConverter(_secretManager.EncryptAsync, _secretManager.DecryptAsync)
        }
        });

        if (resendWebhookSettings != null && resendWebhookSettings.Enabled)
        {
          // check the webhook context values.
          result.Webhook = new MessageToWebhook() {
           Context = new List<MessageContext>()
          };
            
          if (resendWebhookSettings.ExtractContextValues != null)
          {
            // Null ExtractContextValues leaves the empty list, so no EndPointUri can be found and
            // the destination type does not change.
            result.Webhook.Context = ExtractContextValues(flowEvent, resendWebhookSettings.ExtractContextValues);
          }
          else
          {
            this._logger.LogWarning("Invalid System Parameter ResentWebhookSettings.ExtractContextValues");
          }

          // The lookup compares the key "EndPointUri" exactly, including case, unlike the case
          // handling used while extracting keys.
          var contextEndPointUri = result.Webhook.Context.FirstOrDefault(item => item.Key == "EndPointUri");

          if (contextEndPointUri is not null)
          {
            // A found EndPointUri makes this a webhook destination regardless of the File or MSMQ
            // settings already filled in, which stay on the object.
            result.DestinationType = MessageDestinationType.Webhook;
            result.Webhook.Uri = contextEndPointUri.Value.ToString();
            if (!skipBody)
            {
              result.Webhook.Body = messageBodyBuffer;
            }
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Returns the member matching DestinationType, or null for any other value; Repair relies on
    /// this to reject destinations it cannot send.
    /// </summary>
    private static MessageToBase GetMessageTo(MessageDestination messageDestination)
    {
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

    private static MessageEncodingType GetMessageEncodingFromEncoding(Encoding encoding)
    {
      // The encoding's WebName, such as "utf-8", is parsed into the API's encoding type; a name
      // the parser does not know gives UTF8.
      return MessageEncodingManager.ParseEncodingContextValue(encoding.WebName) ?? MessageEncodingType.UTF8;
    }

    private static void SetPathAndFilename(MessageDestination result, string name)
    {
      //set the filename and then the path from the pathfilename, is required for proper actions from the UI.
      result.File.Filename = LogEventsController.GetPhysicalIdFromPath(name);
      // The file name is set first; when no path can be taken from the name, the path keeps
      // whatever value it had.
      try
      {
        result.File.Path = LogEventsController.GetPathFromFullPathFile(name);
      }
      catch { }// There was no path from end-point URI, leave it empty...
    }

    /// <summary>
    /// Copies every routing member of a MessageDestination and adds ShowWarning and Warning, which
    /// Destinations fills in for clashing or missing file paths.
    /// </summary>
    private class MessageDestinationsResend : MessageDestination
    {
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
      public bool ShowWarning { get; set; }
      public string? Warning { get; set; }
    }

    /// <summary>
    /// Reads from the stream's current position to its end in 16 KB chunks, so callers rewind the
    /// stream first when they need the whole body.
    /// </summary>
    private static byte[] ReadFully(Stream input)
    {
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

    private bool IsLogAgentBizTalkLogAgent(long logAgentValueId)
    {
      // Chck if key exists
      string memCacheKey = $"IsLogAgentBizTalkLogAgent_{logAgentValueId}";
      var logAgent = this._cache.Get<object>(memCacheKey);

      // On a miss the agent is loaded and cached for 120 seconds. An unknown agent is replaced by
      // a plain object that is not cached, so every call for that id queries the manager again and
      // returns false.
      if (logAgent == null)
      {
        logAgent = this._logAgentManager.GetByLogAgentValueId(logAgentValueId);
        if (logAgent != null)
        {
          //Put in cache
          _cache.Add(memCacheKey, logAgent, DateTime.Now.AddSeconds(120));
        }
        else
        {
          logAgent = new object();
        }
      }

      bool result = false;
      // True only when the cached object is a LogAgent whose BizTalkLogAgent member is set; the
      // placeholder object for an unknown agent never matches.
      if (logAgent != null && logAgent.GetType() == typeof(LogAgent) && ((LogAgent)logAgent).BizTalkLogAgent != null)
      {
        result = true;
      }
      else
      {
        result = false;
      }

      return result;
    }
  }
}
