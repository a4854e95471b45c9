/*
 * Serves the log events API: a per-day count series for charts, the download of a stored message
 * body, and the character encoding resolved for that body. The Body and BodySafe actions wrap
 * GetBodyAsync with audit logging and turn any exception into a 500 response. GetBodyAsync locates
 * the log database if none is given, checks the caller's Log View permissions, and resolves the
 * message id from an event id when needed. It then reads the body into memory, optionally converts
 * its encoding, optionally encrypts it, and returns it as a file whose name comes from the message
 * context. GetEncoding shares the same database lookup and encoding resolution but reads only the
 * start of the body.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.MIME;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using LazyCache;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Gallerel.Libraries.Contracts.LogApi.Data;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Utils.Helpers;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Endpoints are grouped under api/LogEvents. Each action carries the "Authenticated" policy,
    /// and most of them also check permissions against the Log View that the caller passes in.
    /// </summary>
    [ApiController]
    [Route("api/LogEvents")]
    public class LogEventsController : ControllerBase
    {
        /// <summary>
        /// Largest number of bytes from the start of a body that is inspected for an XML
        /// declaration. Both ReadHead and ReadBodyHead use this limit.
        /// </summary>
        private const int BodyEncodingDetectionBytes = 1024;

        /// <summary>
        /// Injected managers and services. They are set once in the constructor and only read
        /// afterwards.
        /// </summary>
        private readonly Microsoft.Extensions.Logging.ILogger<LogEventsController> _logger;
        private readonly IAppCache _cache;
        private readonly MetricManager _metricManager;
        private readonly AuditManager _auditManager;
        private readonly LogDatabasesManager _logDatabasesManager;
        private readonly LogSearchManager _logSearchManager;
        private readonly EndPointManager _endPointManager;
        private readonly MessageManager _messageManager;
        private readonly MathematicalOperatorsManager _mathematicalOperatorsManager;
        private readonly EventDetailManager _eventDetailManager;
        private readonly LogAgentManager _logAgentManager;
        private readonly LogViewService _logViewService;
        private readonly EventManager _eventManager;
        private readonly MessageTypeManager _messageTypeManager;

        /// <summary>
        /// Stores the injected dependencies. The constructor does no other work.
        /// </summary>
        public LogEventsController(
            Microsoft.Extensions.Logging.ILogger<LogEventsController> logger,
            IAppCache cache,
            MetricManager metricManager,
            AuditManager auditManager,
            LogDatabasesManager logDatabasesManager,
            LogSearchManager logSearchManager,
            EndPointManager endPointManager,
            MessageManager messageManager,
            MathematicalOperatorsManager mathematicalOperatorsManager,
            EventDetailManager eventDetailManager,
            LogAgentManager logAgentManager,
            LogViewService logViewService,
            EventManager eventManager,
            MessageTypeManager messageTypeManager)
        {
            _messageTypeManager = messageTypeManager;
            _logger = logger;
            _cache = cache;
            _metricManager = metricManager;
            _auditManager = auditManager;
            _logDatabasesManager = logDatabasesManager;
            _logSearchManager = logSearchManager;
            _endPointManager = endPointManager;
            _messageManager = messageManager;
            _mathematicalOperatorsManager = mathematicalOperatorsManager;
            _eventDetailManager = eventDetailManager;
            _logAgentManager = logAgentManager;
            _logViewService = logViewService;
            _eventManager = eventManager;
        }

        /// <summary>
        /// Returns one item per day from fromDate to toDate. Each item holds that day's metric
        /// value and the values for the same day in earlier periods of equal length, oldest first.
        /// </summary>
        [ActionName("LogEventsPerDay")]
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(IEnumerable<List<int>>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("LogEventsPerDay")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> LogEventsPerDay(DateTime fromDate, DateTime? toDate = null, int? numberOfPeriodsToCompare = null)
        {
            // With no toDate, the series runs up to the current UTC day.
            if (!toDate.HasValue)
                toDate = DateTime.UtcNow;

            // Zero periods to compare means each item carries only the value for its own day.
            if (!numberOfPeriodsToCompare.HasValue)
                numberOfPeriodsToCompare = 0;

            // <Cache>                    
            var cachedCollection = _cache.GetOrAdd($"LogEventsPerDay_{fromDate}_{toDate}_{numberOfPeriodsToCompare}", () =>
            {
                // The factory below runs only on a cache miss. The Href it stores is the URI of
                // the request that filled the entry, and later hits reuse it for up to 10 minutes.
                var items = new List<Item>();
                // Drops the time of day from fromDate, so the series starts at midnight of that
                // day.
                var firstOfStartDay = new DateTime(fromDate.Year, fromDate.Month,
                    fromDate.Day);
                var endOfupntilDay = DateTimes.EndOf(toDate.Value, DateTimes.Unit.Day);

                // The period length is the whole span rounded up to whole days. A span of 6.9 days
                // gives 7, so comparisons shift by a full week.
                var periodSize = (int)Math.Ceiling((endOfupntilDay - firstOfStartDay).TotalDays);
                // Copied into a local because the lambda works with the non-nullable value.
                var numberPeriodsToCompare = numberOfPeriodsToCompare.Value;
                // The metric range starts numberPeriodsToCompare whole periods before the first
                // day. With periodSize 7 and 2 periods, it starts 14 days earlier, so every
                // compared day is covered by one query.
                var range = new DateTimeRange(
                    firstOfStartDay.AddDays(-1 * numberPeriodsToCompare * periodSize).ToUniversalTime(),
                    endOfupntilDay.ToUniversalTime());
                // All daily metric values are fetched once. The loop below only searches this
                // in-memory list.
                var metrics = _metricManager.GetMetricValuesInLogPoints(MetricIntervalTypes.days, range);

                // One iteration per day. With periodSize 7 this produces 7 items.
                while (firstOfStartDay < endOfupntilDay)
                {
                    var valuesToCompare = new List<long>();

                    // Counts down so the oldest period comes first in Data. With 2 periods the
                    // offsets are -14, -7 and 0 days.
                    for (var i = numberPeriodsToCompare; i >= 0; i--)
                    {
                        long value = 0;
                        // A metric point matches only if its DateTime equals the shifted day
                        // exactly. A day with no matching point contributes 0.
                        var tmpMetric = metrics.FirstOrDefault(mv =>
                            mv.DateTime == firstOfStartDay.AddDays(-periodSize * i));
                        // MetricsHelper.SafeInt64 converts the stored metric value to a long.
                        if (tmpMetric != null) value = MetricsHelper.SafeInt64(tmpMetric.Value);

                        valuesToCompare.Add(value);
                    }

                    var item = new Item
                    {
                        Data = valuesToCompare
                    };
                    items.Add(item);

                    // Advancing by one day ends the loop once the day reaches the end of toDate's
                    // day.
                    firstOfStartDay = firstOfStartDay.AddDays(1);
                }

                var collection = new Collection
                {
                    Href = HttpContext.GetRequestUri(),
                    Items = items
                };

                return collection;
            }, DateTimeOffset.UtcNow.AddMinutes(10));
            //</Cache>
            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext,
                cachedCollection);

            // The cached Collection is wrapped into an ApiCollection on every call, including
            // cache hits.
            return Ok(apiCollection);
        }

        [ProducesResponseType(200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("Body")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public async Task<IActionResult> Body(int logViewId, int? logDatabaseId, Guid? messageId = null, Guid? eventId = null, int bodyId = 0, MessageEncodingType? messageEncodingType = null, bool resolveEncoding = false, MessageEncodingType? targetMessageEncodingType = null)
        {
            // This id is used only in the failure audit text below.
            int? messageEncodingId = messageEncodingType.HasValue ? (int)messageEncodingType.Value : null;
            // BodyEncodingRequest bundles the requested source encoding, the resolve flag and the
            // target encoding. GetBodyAsync validates the request and acts on it.
            var encoding = new BodyEncodingRequest(messageEncodingType, resolveEncoding, targetMessageEncodingType);

            // A single audit helper is created per request and passed to GetBodyAsync, so every
            // audit entry of this download comes from it and shares its correlation id.
            var logAuditHelper = new LogAuditHelper("Web API", "LogEventsController Body", "IP-address: " + HttpContext.Connection.RemoteIpAddress)
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };
            // The timer is started before any work, so the audit entries cover the whole request.
            logAuditHelper.StartTimer();

            try
            {
                // A null stylesheet id selects the plain read permissions and leaves the body
                // unencrypted.
                return await GetBodyAsync(logViewId, eventId, messageId, bodyId, logDatabaseId, encoding, logAuditHelper, null);
            }
            catch (Exception ex)
            {
                // Only one level of inner exception is added to the audit text.
                var exceptionDetail = "Exception: " + ex.Message;
                if (ex.InnerException != null) exceptionDetail += ", InnerException: " + ex.InnerException.Message;

                var auditInformation = $"An error occurred while accessing the message with MessageId: '{messageId}', MessageEncodingType: '{messageEncodingId}', {exceptionDetail}";
                // Failures here are audited at level Medium. BodySafe audits the same case at Low.
                _auditManager.Save(logAuditHelper.CreateLog(auditInformation, LogAuditStatus.Failed, LogAuditLevel.Medium));

                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError,
                    "LogEvent Body", ex);

                _logger.LogError(ex, "Uri: '{LogEvents_Body_RequestUri}', {LogEvents_Body_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                // Every exception becomes a 500 carrying an ApiCollection error. This includes the
                // generic exception GetBodyAsync throws when the body stream cannot be read, and
                // the NotSupportedException from an unavailable encoding.
                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Hidden from the API explorer. Passing stylesheetId makes GetBodyAsync require the
        /// stylesheet permission and encrypt the returned body. No target encoding can be requested
        /// here.
        /// </summary>
        [ApiExplorerSettings(IgnoreApi = true)]
        [Route("BodySafe")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public async Task<IActionResult> BodySafe(int logViewId, int? logDatabaseId, int stylesheetId, Guid? messageId = null, Guid? eventId = null, int bodyId = 0, MessageEncodingType? messageEncodingType = null, bool resolveEncoding = false)
        {
            int? messageEncodingId = messageEncodingType.HasValue ? (int)messageEncodingType.Value : null;
            // Target is always null on this path, so the body is converted only when a source
            // encoding is given or resolved.
            var encoding = new BodyEncodingRequest(messageEncodingType, resolveEncoding, null);

            var logAuditHelper = new LogAuditHelper("Web API", "LogEventsController BodySafe", "IP-address: " + HttpContext.Connection.RemoteIpAddress)
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };
            logAuditHelper.StartTimer();

            try
            {
                // The stylesheet id is what sends GetBodyAsync down its stylesheet branch.
                return await GetBodyAsync(logViewId, eventId, messageId, bodyId, logDatabaseId, encoding, logAuditHelper, stylesheetId);
            }
            catch (Exception ex)
            {
                var exceptionDetail = "Exception: " + ex.Message;
                if (ex.InnerException != null) exceptionDetail += ", InnerException: " + ex.InnerException.Message;

                var auditInformation = $"An error occurred while accessing the message with MessageId: '{messageId}', MessageEncodingType: '{messageEncodingId}', {exceptionDetail}";
                // Unlike Body, failures are audited at level Low.
                _auditManager.Save(logAuditHelper.CreateLog(auditInformation, LogAuditStatus.Failed, LogAuditLevel.Low));

                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError,
                    "LogEventsController BodySafe", ex);

                _logger.LogError(ex, "Uri: '{LogEvents_BodySafe_RequestUri}', {LogEvents_BodySafe_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Returns the resolved character encoding of a message body.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(MessageEncodingResolution))]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("Encoding")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public async Task<ActionResult<ApiCollection>> GetEncoding(int logViewId, int? logDatabaseId, Guid? messageId = null, Guid? eventId = null, int bodyId = 0)
        {
            try
            {
                // A null logView means either no access or no such Log View. The status returned
                // by the service is passed on unchanged.
                var (status, message, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);
                if (logView == null)
                    return StatusCode(status, $"No access, the user is not allowed access to the Log View with id: '{logViewId}', or, there is no Log View with this id.");

                // Either read permission is enough to query the encoding, the same rule
                // GetBodyAsync applies without a stylesheet.
                if (!logView.IsPermitted(PermissionObjectTypes.ExecuteReadMessageExtendedContext) &&
                    !logView.IsPermitted(PermissionObjectTypes.ExecuteReadMessage))
                {
                    return StatusCode(403, $"No access, the user is not allowed access to view a message body in Log View with id '{logViewId}'.");
                }

                // If no database is given, the databases are searched for the event or message.
                // That search throws if neither id is set or nothing is found, which ends in a 500
                // below.
                if (!logDatabaseId.HasValue)
                    logDatabaseId = await LocateBodyInAnyDatabaseAsync(eventId, messageId);

                var logDatabase = _logDatabasesManager.GetById(logDatabaseId.Value);

                // A given messageId is used as is. The event lookup happens only when the
                // messageId is missing.
                if (!messageId.HasValue && eventId.HasValue)
                    messageId = _logSearchManager.FlowEvent(eventId.Value, logDatabase)?.MessageGuid;

                if (!messageId.HasValue)
                    return NotFound($"Not Found, there is no message body for Log Event with id: '{eventId}'.");

                var messageContext = _messageManager.GetMessageContext(messageId.Value, logDatabase);
                // The body head comes from a second, separate read of the body stream. If that
                // read fails or no body exists, it is null and the XML declaration plays no part
                // in the resolution.
                var resolution = ResolveEncoding(messageId.Value, logDatabase, messageContext, ReadBodyHead(messageId.Value, logDatabase, bodyId));

                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, resolution));
            }
            catch (Exception ex)
            {
                // Unlike Body, no audit entry is written here. The error is only logged and
                // returned as a 500.
                var apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError,
                    "LogEvent Encoding", ex);

                _logger.LogError(ex, "Uri: '{LogEvents_Encoding_RequestUri}', {LogEvents_Encoding_ErrorMessage}",
                    HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Get a message body, where you have the ability to enter a Log View Id and a Log Database Id.
        /// By default, if you know the MessageId you dont need to provide the eventId. However, either the eventId or messageId must be provided!
        /// </summary>
        internal async Task<IActionResult> GetBodyAsync(int logViewId, Guid? eventId, Guid? messageId, int bodyId, int? logDatabaseId, BodyEncodingRequest encodingRequest, LogAuditHelper logAuditHelper, int? stylesheetId)
        {
            // Stays null unless the database had to be located, so the Gallerel-LogDatabaseId
            // header is added only in that case.
            Dictionary<string, string> headers = null;

            if (!logDatabaseId.HasValue)
            {
                // Throws when neither id is set or no database holds the message. The exception
                // reaches the caller's catch and becomes a 500.
                logDatabaseId = await LocateBodyInAnyDatabaseAsync(eventId, messageId);

                headers = new Dictionary<string, string> { { "Gallerel-LogDatabaseId", logDatabaseId.Value.ToString() } };
            }

            var logDatabase = _logDatabasesManager.GetById(logDatabaseId.Value);

            // The attempt is audited before the access check, so denied and failed requests also
            // leave a record of what was asked for.
            var auditInformation1 = $"User is trying to access a body from an event with EventId: '{eventId}', MessageId: '{messageId}', BodyId: '{bodyId}' in {logDatabase.DatabaseOnServerToString()} referring to Log View with ID: '{logViewId}'.";
            if (stylesheetId.HasValue) auditInformation1 += $", and has Stylesheet ID: '{stylesheetId}'";

            _auditManager.Save(logAuditHelper.CreateLog(auditInformation1));


            var (status, message, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);
            if (logView == null)
            {
                // A null logView covers both "no access" and "no such Log View". The service's
                // status code is returned.
                var auditInformation = $"The user is not allowed access to the Log View with id: {logViewId}', or, there is no Log View with this id.";
                _auditManager.Save(logAuditHelper.CreateLog(auditInformation, LogAuditStatus.Failed, LogAuditLevel.Low));
                return StatusCode(status, "No access, " + auditInformation);
            }

            // With a stylesheet, only the stylesheet permission is checked. Without one, either of
            // the two read permissions is enough.
            if (stylesheetId.HasValue)
            {
                if (!logView.IsPermitted(PermissionObjectTypes.ExecuteReadMessageExtendedContextValueConvertToStringPassStylesheet))
                {
                    var auditInformation = $"The user is not allowed access to view the body using a Stylesheet using the Log View with id: '{logViewId}'.";
                    _auditManager.Save(logAuditHelper.CreateLog(auditInformation, LogAuditStatus.Failed, LogAuditLevel.Medium));
                    return StatusCode((int)HttpStatusCode.Forbidden,
                        "No access, " + auditInformation);
                }
            }
            else if (!logView.IsPermitted(
                         PermissionObjectTypes.ExecuteReadMessageExtendedContext) &&
                     !logView.IsPermitted(PermissionObjectTypes.ExecuteReadMessage))
            {
                var auditInformation = $"The user is not allowed access to view a message body in Log View with id '{logViewId}'.";
                _auditManager.Save(logAuditHelper.CreateLog(auditInformation, LogAuditStatus.Failed, LogAuditLevel.Medium));
                return StatusCode((int)HttpStatusCode.Forbidden,
                    "No access, " + auditInformation);
            }

            long? logAgentValueId = null;

            // If both ids are given, messageId is used and logAgentValueId stays null. In that
            // case GetPhysicalId skips the agent-specific context keys.
            if (!messageId.HasValue && eventId.HasValue)
            {
                var flow = _logSearchManager.FlowEvent(eventId.Value, logDatabase);
                logAgentValueId = flow?.AgentSourceId;
                messageId = flow?.MessageGuid;

                // Also reached when the event itself is not found, because flow is then null.
                if (!messageId.HasValue)
                {
                    var auditInformation = $"There is no message body for Log Event with id: '{eventId}'.";
                    _auditManager.Save(logAuditHelper.CreateLog(auditInformation, LogAuditStatus.Failed, LogAuditLevel.Low));
                    return NotFound("Not Found, " + auditInformation);
                }
            }

            // Reached when a logDatabaseId was given but neither id was. Without a database id,
            // the lookup above would already have thrown.
            if (!messageId.HasValue)
            {
                var auditInformation = "Message Id must be set!";
                _auditManager.Save(logAuditHelper.CreateLog(auditInformation, LogAuditStatus.Failed, LogAuditLevel.Low));
                return NotFound("Not Found, " + auditInformation);
            }

            StreamReader body;

            try
            {
                // Any failure to open the body is logged with cleaned id strings. It is then
                // rethrown as a generic exception, so the caller answers with a 500.
                body = _messageManager.GetMessageBodyStream(messageId.Value, logDatabase, bodyId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unable to get the message Body. Log event Id {eventId}, Message Id: {messageId}", eventId.ToString().CleanString(), messageId.Value.ToString().CleanString());
                throw new Exception("Unable to get the message Body.");
            }

            // No body was found
            if (body == null)
            {
                var auditInformation = $"Message body does not exist or there is no data for messageId: {messageId} and bodyId: {bodyId}.";
                _auditManager.Save(logAuditHelper.CreateLog(auditInformation, LogAuditStatus.Failed, LogAuditLevel.Low));
                return NotFound("Not Found, " + auditInformation);
            }

            // Disposes the reader, and with it the underlying stream, when the method returns.
            using var bodyReader = body;
            var messageContext = _messageManager.GetMessageContext(messageId.Value, logDatabase);

            // The whole body is copied into memory. Its byte length is audited, and ReadHead and
            // the conversion both work on this copy.
            var ms = new MemoryStream();
            body.BaseStream.CopyTo(ms);

            var auditInformation2 = $"The message body with MessageId: '{messageId}' and BodyId: '{bodyId}' and size '{ms.Length}' in bytes was read from {logDatabase.DatabaseOnServerToString()}.";
            // The read is audited as a success before the encoding request is validated. An
            // invalid encoding request therefore produces a success entry followed by a failed
            // entry.
            _auditManager.Save(logAuditHelper.CreateLog(auditInformation2, LogAuditStatus.Success));

            // Returns the first problem found in the encoding request, or null if the request is
            // valid.
            var invalidEncodingMessage = encodingRequest.GetInvalidEncodingMessage();
            if (invalidEncodingMessage != null)
            {
                _auditManager.Save(logAuditHelper.CreateLog(invalidEncodingMessage, LogAuditStatus.Failed, LogAuditLevel.Low));
                return BadRequest("Bad Request, " + invalidEncodingMessage);
            }

            var sourceEncoding = encodingRequest.Source;
            var sourceResolved = false;

            // Resolution runs only when no source was given and either resolve was asked for or a
            // target was set. It uses the head of the unconverted body copy.
            if (sourceEncoding == null && (encodingRequest.Resolve || encodingRequest.Target != null))
            {
                sourceEncoding = ResolveEncoding(messageId.Value, logDatabase, messageContext, ReadHead(ms)).MessageEncodingType;
                // Tells BodyConversionHelper.Convert that the source encoding came from resolution
                // rather than from the caller.
                sourceResolved = true;
            }

            string targetCharset = null;

            // Conversion runs when a target is set, or when a source is known and is not Unknown.
            // Otherwise the raw bytes are returned with no charset. When Target is null the
            // condition guarantees sourceEncoding has a value, so sourceEncoding.Value does not
            // throw.
            if (encodingRequest.Target != null || sourceEncoding != null && sourceEncoding != MessageEncodingType.Unknown)
            {
                var (convertedBody, appliedCharset, conversionFailure) = WithEncodingErrorsReported(encodingRequest.Target ?? sourceEncoding.Value,
                    () => BodyConversionHelper.Convert(ms.ToArray(), sourceEncoding, sourceResolved, encodingRequest.Target));
                // The charset reported by the conversion becomes the charset of the response
                // content type.
                targetCharset = appliedCharset;
                ms = new MemoryStream(convertedBody);

                // A conversion problem that did not throw is recorded as a low-level note on a
                // successful read, and the body is still returned.
                if (conversionFailure != null) _auditManager.Save(logAuditHelper.CreateLog($"MessageId: '{messageId}', BodyId: '{bodyId}': {conversionFailure}", LogAuditStatus.Success, LogAuditLevel.Low));
            }

            // The stream is rewound before content-type detection and again afterwards, so
            // detection, encryption and the final ToArray all see the whole body.
            ms.Position = 0;
            var conentType = ContentType.Get(ms, true);
            ms.Position = 0;

            if (stylesheetId.HasValue)
            {
                // The key is the event id when one was given, otherwise the message id, in both
                // cases with the dashes removed.
                var key = "";
                if (eventId.HasValue)
                    key = eventId.Value.ToString().Replace("-", "");
                else key = messageId.Value.ToString().Replace("-", "");

                // The encrypted output is copied into a new MemoryStream that replaces ms, so the
                // file returned is the encrypted form.
                var outStream = Streams.Encrypt(ms, key);
                ms = new MemoryStream();
                outStream.CopyTo(ms);
                ms.Position = 0;
            }

            // The detected content type is passed along so a name can still be derived when the
            // context holds no file name.
            var physicalId = GetPhysicalId(messageContext, conentType, logAgentValueId, messageId);

            // The header uses the disposition type "Filename" with the physical id as the file
            // name.
            var cd = new ContentDispositionHeaderValue("Filename")
            {
                FileName = physicalId
            };
            Response.Headers[HeaderNames.ContentDisposition] = cd.ToString();

            // The Gallerel-LogDatabaseId header is only added when the database was located by
            // search, so the caller can pass that id on later requests and skip the search.
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    Response.Headers.Append(header.Key, header.Value);
                }
            }

            // Set the character set of the returned content-type.
            var responseContentType = new MediaTypeHeaderValue(conentType) { Charset = targetCharset };

            // The response body is a copy of the bytes. The content type carries the charset only
            // when a conversion set targetCharset.
            return File(ms.ToArray(), responseContentType.ToString());
        }

        /// <summary>
        /// Locates the log database holding a message body. The active log database is searched first,
        /// and then the inactive log databases, one at a time, until an instance is found.
        /// </summary>
        private async Task<int?> LocateBodyInAnyDatabaseAsync(Guid? eventId, Guid? messageId)
        {
            // All operators are loaded so the equality operator matching the event detail's data
            // type can be picked below.
            var mathematicalOperators = _mathematicalOperatorsManager.GetAll();

            var filter = new Filter
            {
                FilterType = FilterType.Default,
                MathematicalOperatorId = 1
            };

            EventDetail eventDetail;
            // When both ids are given, the search is by MessageGuid.
            if (!messageId.HasValue && eventId.HasValue)
            {
                eventDetail = _eventDetailManager.GetByName("EventId");
                filter.Value = $"{eventId}";
            }
            else if (messageId.HasValue)
            {
                eventDetail = _eventDetailManager.GetByName("MessageGuid");
                filter.Value = $"{messageId}";
            }
            else
            {
                // Neither id was given, so there is nothing to search for.
                throw new Exception("Parameter eventId or messageId must be set");
            }

            var dataType = eventDetail.GetKnownSearchFieldDataType();
            // Single throws if zero or several "=" operators exist for this data type.
            filter.MathematicalOperatorId = mathematicalOperators
                .Single(mo => mo.SearchFieldDataTypeId == (int)dataType && mo.DisplayName == "=")
                .MathematicalOperatorId;
            filter.EventDetailId = eventDetail.EventDetailId;

            // The time window runs from a fixed early UTC start to the end of the current moment,
            // so the search is not limited by when the event was logged. Only a count is
            // requested.
            var searchParameters = new SearchParameters
            {
                From = new DateTime(1990, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                To = DateTimes.EndOf(DateTime.Now),
                Page = 1,
                CorrelationId = SequentialGuid.NewSequentialGuid(),
                FilterGroups = [
                    new FilterGroup
                    {
                        Filters = [
                            filter
                        ]
                    }
                ]
            };

            // The active log database is searched first, then the inactive ones.
            var logDatabase = _logDatabasesManager.SelectActiveLogDatabase();
            List<LogDatabase> logDatabases = null;

            while (logDatabase != null)
            {
                // Each database is counted on its own, so the first database with a hit is the one
                // returned.
                searchParameters.LogDatabases = [logDatabase];

                // A count above zero is enough to pick the database. The matching rows themselves
                // are never read.
                var result = await _logSearchManager.FlowSearchCountAsync(searchParameters);
                if (result.TotalNumberOfItemsAvailable > 0)
                    return logDatabase.LogDatabaseId;

                // The inactive databases are loaded once, on the first miss. Each later miss then
                // takes the next one and removes it from the list.
                logDatabases ??= _logDatabasesManager.SelectAllNoneActive(true);
                // Once the list is empty, FirstOrDefault yields null and the loop ends. If no
                // active database exists, the loop never runs.
                logDatabase = logDatabases.FirstOrDefault();
                if (logDatabases.Count > 0)
                    logDatabases.RemoveAt(0);
            }

            // Reached after every database has been counted without a hit, or when there was no
            // active database.
            throw new Exception($"Could not locate the event with eventId '{eventId}' and messageId: '{messageId}' in any log database.");
        }

        /// <summary>
        /// Builds the download file name. Names from agent-specific context keys come first, then
        /// the generic context keys, then a name based on the content type. For example,
        /// "application/json" with no usable context yields "file.json", and an unlisted type
        /// yields "file.out".
        /// </summary>
        private string GetPhysicalId(IDictionary<string, string> messageContext, string contentType, long? logAgenteValueId, Guid? messageId)
        {
            var physicalId = "";

            // BizTalk
            if (logAgenteValueId.HasValue &&
                _logAgentManager.IsLogAgentBizTalkLogAgent(logAgenteValueId.Value))
            {
                // The first key present wins. A present key with a null value gives an empty name,
                // which then falls through to the generic lookup below.
                if (messageContext.TryGetValue("http://schemas.microsoft.com/BizTalk/2003/file-properties#FileName",
                        out var tmpId))
                {
                    physicalId = tmpId ?? "";

                    // Puts the message id, uppercased and wrapped in braces, in place of the
                    // %MessageID% marker in the stored file name.
                    if (messageId.HasValue)
                        physicalId = physicalId.Replace("%MessageID%", "{" + messageId.Value.ToString().ToUpper() + "}");
                }
                else if (messageContext.TryGetValue(
                             "http://schemas.microsoft.com/BizTalk/2003/msmq-properties#Label", out tmpId))
                {
                    physicalId = tmpId ?? "";
                }
                else if (messageContext.TryGetValue(
                             "http://schemas.microsoft.com/BizTalk/2003/file-properties#ReceivedFileName",
                             out tmpId))
                {
                    // This key holds a path, so only its file name part is used.
                    physicalId = GetPhysicalIdFromPath(tmpId ?? "");
                }
            }

            // Only an empty name triggers the generic lookup. A whitespace-only name skips it but
            // is then replaced by the content-type fallback below.
            if (string.IsNullOrEmpty(physicalId)) 
                physicalId = GetPhysicalIdFromPath(GetPathFilenameFromContext(messageContext));

            // The switch compares the content type exactly. Any value not listed leaves the name
            // empty.
            if (string.IsNullOrWhiteSpace(physicalId))
            {
                switch (contentType)
                {
                    case "text/xml":
                        physicalId = "xml";
                        break;
                    case "text/html":
                        physicalId = "html";
                        break;
                    case "application/json":
                        physicalId = "json";
                        break;
                    case "image/x-compressed":
                        physicalId = "zip";
                        break;
                    case "application/pdf":
                        physicalId = "pdf";
                        break;
                    case "application/png":
                        physicalId = "png";
                        break;
                    case "application/gif":
                        physicalId = "gif";
                        break;
                    case "application/jpeg":
                        physicalId = "jpeg";
                        break;
                    case "application/bmp":
                        physicalId = "bmp";
                        break;
                    case "application/rar":
                        physicalId = "rar";
                        break;
                    case "image/x-icon":
                        physicalId = "ico";
                        break;
                }

                // The extension is placed after "file.", so "text/xml" becomes "file.xml".
                if (!string.IsNullOrWhiteSpace(physicalId))
                    physicalId = "file." + physicalId;
                else
                    physicalId = "file.out";
            }

            return physicalId;
        }

        /// <summary>
        /// Returns the value of the first context key found, in a fixed order. Each casing of the
        /// plain filename key is tried separately. If a key is present with a null value the search
        /// stops there and returns an empty string, and if no key is found the result is also
        /// empty.
        /// </summary>
        internal static string GetPathFilenameFromContext(IDictionary<string, string> messageContext)
        {
            // Cloud Event
            if (!messageContext.TryGetValue("CloudEvent#PhysicalId",
                    out var tmpId))
            {
                // Contract REST API PUT
                if (!messageContext.TryGetValue(Gallerel.Libraries.Contracts.LogRestApi.DefaultContextProperties.Filename,
                        out tmpId))
                {
                    // The full-path keys hold paths rather than bare names. The caller strips them
                    // down to their file name part.
                    if (!messageContext.TryGetValue(Gallerel.Libraries.Contracts.LogRestApi.DefaultContextProperties.FullFilePath,
                            out tmpId))
                    {
                        // Contracts.LogAPI - DefaultContexProperties
                        if (!messageContext.TryGetValue(
                                Gallerel.Libraries.Contracts.LogApi.Data.DefaultContexProperties.Filename,
                                out tmpId))
                        {
                            if (!messageContext.TryGetValue(
                                    Gallerel.Libraries.Contracts.LogApi.Data.DefaultContexProperties.FullFilePath,
                                    out tmpId))
                            {
                                if (!messageContext.TryGetValue(
                                        "Filename",
                                        out tmpId))
                                {
                                    if (!messageContext.TryGetValue(
                                            "FileName",
                                            out tmpId))
                                    {
                                        if (!messageContext.TryGetValue(
                                                "filename",
                                                out tmpId))
                                        {
                                            // Last key tried. If it is missing, tmpId stays null
                                            // and an empty string is returned.
                                            messageContext.TryGetValue(
                                                "originalFilename",
                                                out tmpId);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return tmpId ?? "";
        }

        /// <summary>
        /// Removes every invalid path character, then keeps only the part after the last directory
        /// separator, so "in/order.xml" gives "order.xml". An empty input gives an empty result.
        /// </summary>
        internal static string GetPhysicalIdFromPath(string fileName)
        {
            // https://stackoverflow.com/questions/1013396/how-to-get-the-file-name-from-a-full-path-using-system-io-path
            foreach (var item in Path.GetInvalidPathChars())
                fileName = fileName.Replace(item.ToString(), "");

            fileName = Path.GetFileName(fileName);

            return fileName;
        }

        /// <summary>
        /// Removes invalid path characters in the same way, then returns the directory part of the
        /// path, so "in/order.xml" gives "in".
        /// </summary>
        internal static string GetPathFromFullPathFile(string path)
        {
            // https://stackoverflow.com/questions/1013396/how-to-get-the-file-name-from-a-full-path-using-system-io-path
            foreach (var item in Path.GetInvalidPathChars())
                path = path.Replace(item.ToString(), "");

            path = Path.GetDirectoryName(path);

            return path;
        }

        /// <summary>
        /// Resolves the effective encoding of a message from its context, the XML declaration at the
        /// start of its body, and the encodings set on its end point and message type.
        /// </summary>
        private MessageEncodingResolution ResolveEncoding(Guid messageId, LogDatabase logDatabase, IDictionary<string, string> messageContext, byte[] bodyHead)
        {
            // Finds the end point and message type recorded for the message. Their configured
            // encodings are passed to the resolver whenever the ids and entities exist.
            var eventSources = _eventManager.GetEncodingSourcesByMessageGuid(messageId, logDatabase);

            var endPointEncodingType = eventSources?.EndPointId is { } endPointId
                ? _endPointManager.GetById(endPointId)?.MessageEncodingType
                : null;

            var messageTypeEncodingType = eventSources?.MessageTypeId is { } messageTypeId
                ? _messageTypeManager.GetById(messageTypeId)?.MessageEncodingType
                : null;

            // A null head, from a failed or empty read, means the XML declaration plays no part in
            // the resolution.
            var xmlDeclaration = bodyHead != null ? MessageEncodingManager.DetectXmlDeclarationEncoding(bodyHead) : null;

            // MessageEncodingManager.ResolveEffective decides the resulting encoding from the
            // context and the three candidate encodings.
            return MessageEncodingManager.ResolveEffective(messageContext, xmlDeclaration,
                endPointEncodingType, messageTypeEncodingType);
        }

        /// <summary>
        /// Returns the start of a message body that has already been read.
        /// </summary>
        private static byte[] ReadHead(MemoryStream body)
        {
            // Takes at most BodyEncodingDetectionBytes bytes. A 300-byte body yields 300 bytes and
            // a 5000-byte body yields 1024.
            var head = new byte[Math.Min(body.Length, BodyEncodingDetectionBytes)];
            // GetBuffer avoids copying the whole body. The data begins at index 0 because the
            // stream was created empty and filled by CopyTo.
            Array.Copy(body.GetBuffer(), head, head.Length);
            return head;
        }

        /// <summary>
        /// Reads the start of a message body for the resolution of its encoding.
        /// </summary>
        private byte[] ReadBodyHead(Guid messageId, LogDatabase logDatabase, int bodyId)
        {
            // Opens its own body stream, separate from the one GetBodyAsync reads, because
            // GetEncoding never copies the full body.
            try
            {
                using var body = _messageManager.GetMessageBodyStream(messageId, logDatabase, bodyId);
                // No body means no head, and the resolution then runs without an XML declaration.
                if (body == null) return null;

                var buffer = new byte[BodyEncodingDetectionBytes];
                var read = 0;
                int numBytesRead;
                // Read may return fewer bytes than asked, so the loop repeats until the buffer is
                // full or the stream ends.
                while (read < buffer.Length && (numBytesRead = body.BaseStream.Read(buffer, read, buffer.Length - read)) > 0)
                {
                    read += numBytesRead;
                }

                // A shorter body returns a trimmed copy. A 600-byte body returns 600 bytes instead
                // of the full 1024-byte buffer.
                return read == buffer.Length ? buffer : buffer.Take(read).ToArray();
            }
            catch (Exception ex)
            {
                // Without the start of the body the encoding is resolved without its XML declaration.
                _logger.LogWarning(ex, "Could not read the start of body {BodyId} of message {MessageId} for its XML declaration, its encoding is resolved without it.", bodyId, messageId);
                return null;
            }
        }

        /// <summary>
        /// Runs a conversion that uses a character encoding, and turns an <see cref="ArgumentException"/> or
        /// <see cref="NotSupportedException"/> thrown by it into a <see cref="NotSupportedException"/>
        /// with the encoding name.
        /// </summary>
        private T WithEncodingErrorsReported<T>(MessageEncodingType messageEncodingType, Func<T> convert)
        {
            // Only ArgumentException and NotSupportedException are translated. Any other exception
            // passes through unchanged.
            try
            {
                return convert();
            }
            catch (Exception exception) when (exception is ArgumentException or NotSupportedException)
            {
                // The encoding name passed in is the target if one was set, otherwise the source.
                // It only labels the error and the log entry.
                var encodingName = MessageEncodingManager.GetName(messageEncodingType);
                _logger.LogError(exception, "Character encoding '{EncodingType}' (MessageEncodingType {MessageEncodingType}) is not available on this server.", encodingName, (int)messageEncodingType);
                // The original exception is kept as the inner exception. In Body and BodySafe this
                // ends in the 500 handler.
                throw new NotSupportedException($"Character encoding '{encodingName}' is not available on this server. The CodePages encoding provider may not be registered.", exception);
            }
        }

        /// <summary>
        /// Carries the caller's encoding options for a body download. Source is the declared
        /// encoding, Resolve asks for resolution when Source is missing, and Target is the encoding
        /// to convert to.
        /// </summary>
        internal sealed record BodyEncodingRequest(MessageEncodingType? Source, bool Resolve, MessageEncodingType? Target)
        {
            /// <summary>
            /// Checks the source first, then the target, and returns the first failure message or
            /// null. The Resolve flag is not checked.
            /// </summary>
            public string GetInvalidEncodingMessage()
            {
                if (Source.HasValue && !MessageEncodingManager.IsDefined(Source.Value))
                    return $"There is no Message Encoding Type '{(int)Source.Value}'.";

                // A target must be a defined encoding that MessageEncodingManager.IsDownloadTarget
                // accepts for conversion.
                if (Target.HasValue && !MessageEncodingManager.IsDownloadTarget(Target.Value))
                    return $"A message body cannot be converted to the Message Encoding Type '{(int)Target.Value}'.";

                return null;
            }
        }
    }
}
