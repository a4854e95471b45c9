/*
 * Serves three kinds of Log View data over HTTP: per-day Log Event counts compared against earlier
 * periods of equal length, stored message bodies, and the resolved character encoding of a
 * message. Both body actions go through GetBodyAsync. It audits the attempt, checks the Log View
 * permissions and finds the Log Database and the message. It then reads the body, converts it if
 * asked, and for stylesheet viewing encrypts it before returning it as a file. GetEncoding repeats
 * the access checks but only runs ResolveEncoding over the message context and the first body
 * bytes. When no Log Database id is given, LocateBodyInAnyDatabaseAsync searches the active
 * database first and then the others.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using LazyCache;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Common.MIME;
using Gallerel.Libraries.Contracts.LogApi.Data;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.Search;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Microsoft.Net.Http.Headers;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// Represents the REST API controller for the Log View Events.
	/// </summary>
	[ApiController]
	[Route("api/LogEvents")]
	public class LogEventsController : ControllerBase
	{
		private readonly ILogger<LogEventsController> _logger;
		/// <summary>
		/// Holds only the LogEventsPerDay results, each under a key built from the three query
		/// values and kept for ten minutes.
		/// </summary>
		private readonly IAppCache _cache;
		private readonly MetricManager _metricManager;
		private readonly AuditManager _auditManager;
		private readonly LogDatabasesManager _logDatabasesManager;
		private readonly LogSearchManager _logSearchManager;
		private readonly EndPointManager _endPointManager;
		private readonly MessageManager _messageManager;
		private readonly LogAgentManager _logAgentManager;
		private readonly LogViewService _logViewService;
		private readonly EventManager _eventManager;
		private readonly MessageTypeManager _messageTypeManager;
		/// <summary>
		/// Used twice per body request: CreateEventFilter builds the search filter that locates the
		/// Log Database, and IsInLogViewAsync confirms that the message belongs to the Log View
		/// before the body is read.
		/// </summary>
		private readonly LogViewMessageAccess _logViewMessageAccess;

		/// <summary>
		/// Initializes a new instance of the <see cref="LogEventsController"/> class.
		/// </summary>
		/// <param name="logger">The logger.</param>
		/// <param name="cache">The cache.</param>
		/// <param name="metricManager">The metric service.</param>
		/// <param name="auditManager">The audit manager.</param>
		/// <param name="logDatabasesManager">The log database manager.</param>
		/// <param name="logSearchManager">The log search service.</param>
		/// <param name="endPointManager">The end point manager.</param>
		/// <param name="messageManager">The message manager.</param>
		/// <param name="logAgentManager">The log agent manager.</param>
		/// <param name="logViewService">The log view service.</param>
		/// <param name="eventManager">The event manager.</param>
		/// <param name="messageTypeManager">The message type manager.</param>
		/// <param name="logViewMessageAccess">The log view message access.</param>
		public LogEventsController(ILogger<LogEventsController> logger, IAppCache cache, MetricManager metricManager, AuditManager auditManager, LogDatabasesManager logDatabasesManager, LogSearchManager logSearchManager, EndPointManager endPointManager, MessageManager messageManager, LogAgentManager logAgentManager, LogViewService logViewService, EventManager eventManager, MessageTypeManager messageTypeManager, LogViewMessageAccess logViewMessageAccess)
		{
			_logViewMessageAccess = logViewMessageAccess;
			_eventManager = eventManager;
			_messageTypeManager = messageTypeManager;
			_logger = logger;
			_cache = cache;
			_metricManager = metricManager;
			_auditManager = auditManager;
			_logDatabasesManager = logDatabasesManager;
			_logSearchManager = logSearchManager;
			_endPointManager = endPointManager;
			_messageManager = messageManager;
			_logAgentManager = logAgentManager;
			_logViewService = logViewService;
		}

		#region LogEventsPerDay
		/// <summary>
		/// Returns the number of Log Events per day between two dates.
		/// Use this to populate a chart that shows the number of Log Events per period of days.
		/// </summary>
		/// <param name="fromDate">The from date must be set and represents the first date in a period when comparing.
		/// It is important that the fromDate is set to 00:00:00 and toDate is set to 23:59:59 on a particular day.
		/// Each day is a data point.
		/// If the fromDate does not have a 00:00:00 time part or the toDate 23:59:59 the data points will not be correct.</param>
		/// <param name="toDate">
		/// The to date represents the last date in a period when comparing.
		/// It is important that the fromDate is set to 00:00:00 and toDate is set to 23:59:59 on a particular day.
		/// Each day is a data point.
		/// If the fromDate does not have a 00:00:00 time part or the toDate 23:59:59 the data points will not be correct.
		/// <remarks>Default value is Now.</remarks>
		/// </param>
		/// <param name="numberOfPeriodsToCompare">
		/// The number of periods to compare.
		/// This is the number of periods before the period between fromDate and toDate.
		/// <remarks>Default value is 0, only a single period is used.</remarks></param>
		/// <returns>Returns for each day the number of Log Events as a collection of data points.
		/// <code>
		/// href = [host]/[rest api path]/LogEvents/LogEventsPerDay?fromDate=2020-04-09T09:45:05.1175050
		/// &amp;toDate=2020-07-15T09:45:05.1852700
		/// &amp;numberOfPeriodsToCompare=2
		/// </code>
		/// Example of a response:
		/// <remarks>
		/// Each item is a day, its data holds the number of Log Events on that day in each compared period,
		/// the earliest period first and the period between fromDate and toDate last.
		/// </remarks>
		/// <code>
		/// {
		/// "collection": {
		///	"version": "2.0",
		///	"href": "http://localhost/v4/LogEvents/LogEventsPerDay?fromDate=2020-04-09T09%3a45%3a05.1175050&amp;toDate=2020-07-15T09%3a45%3a05.1852700&amp;numberOfPeriodsToCompare=2",
		///	"items": [
		///		{
		///			"data": [0,22525,601]
		///		},
		///		{
		///			"data": [1,20393,581]
		///		}
		///	]
		/// }
		///}
		///</code></returns>
		[HttpGet]
		[Authorize(Policy = "Authenticated")]
		[ProducesResponseType(200, Type = typeof(IEnumerable<List<int>>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[ActionName("LogEventsPerDay")]
		[Route("LogEventsPerDay")]
		public ActionResult<ApiCollection> LogEventsPerDay(DateTime fromDate, DateTime? toDate = null, int? numberOfPeriodsToCompare = null)
		{
			// A missing toDate becomes the current UTC time, so the last data point is the day
			// that time falls on, as extended by EndOf below.
			if (!toDate.HasValue)
			{
				toDate = DateTime.UtcNow;
			}

			if (!numberOfPeriodsToCompare.HasValue)
			{
				// Zero compared periods means each item's data list holds a single value, the
				// count for that day.
				numberOfPeriodsToCompare = 0;
			}

			// The key is built from the default string forms of the three values. The factory
			// captures HttpContext, so the cached Href is the URI of the request that filled the
			// entry, and it is served for up to ten minutes.
			var result = _cache.GetOrAdd($"LogEventsPerDay_{fromDate}_{toDate}_{numberOfPeriodsToCompare}", () =>
			{
				var items = new List<Item>();
				// The time of day is dropped, so a fromDate at 09:45 on day D starts counting at D
				// 00:00 and that day's full count is included.
				var firstOfStartDay = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day); ;
				// lastDay is the end of toDate's day, so the whole of that day counts; with toDate
				// on day D+6 the span from D 00:00 is just under seven days.
				var lastDay = toDate.Value.EndOf(Gallerel.Libraries.Common.Generic.DateTimes.Unit.Day);

				// Ceiling turns that near-seven-day span into a periodSize of 7. A fromDate after
				// toDate's day makes the while loop below yield no items.
				var periodSize = (int)Math.Ceiling((lastDay - firstOfStartDay).TotalDays);
				var periodToCompare = numberOfPeriodsToCompare.Value;
				// The search reaches back periodToCompare whole periods, so every earlier-period
				// lookup below falls inside the fetched metrics. For periodSize 7 and one period
				// to compare, it starts at D−7 00:00. Both ends are converted to UTC for the
				// query.
				var searchTimeRange = new DateTimeRange(firstOfStartDay.AddDays(-1 * periodToCompare * periodSize).ToUniversalTime(), lastDay.ToUniversalTime());
				// One query fetches every per-date metric value in the range, and the loop below
				// only searches this in-memory list.
				var metrics = _metricManager.GetMetricValuesInLogPoints(MetricIntervalTypes.DateTime, searchTimeRange);
				// One item per day: day D through day D+6 give seven items, the last starting at
				// D+6 00:00, which is still before lastDay.
				while (firstOfStartDay < lastDay)
				{
					var periodSum = new List<long>();
					// Counting i down from periodToCompare puts the earliest period first and the
					// requested period last. For day X, with one period to compare and periodSize
					// 7, the data is [count at X−7, count at X].
					for (var i = periodToCompare; i >= 0; i--)
					{
						var sum = 0L;
						// A point matches only when its DateTime equals that day's midnight
						// exactly. A day with no such point contributes 0 instead of being left
						// out, so every item has periodToCompare + 1 values.
						var mv = metrics.FirstOrDefault(mv => mv.DateTime == firstOfStartDay.AddDays(-periodSize * i));
						if (mv != null)
						{
							sum = MetricsHelper.SafeInt64(mv.Value);
						}

						periodSum.Add(sum);
					}

					items.Add(new Item() { Data = periodSum });

					// Advancing by whole calendar days keeps the cursor on midnights, which is
					// what the match above compares against.
					firstOfStartDay = firstOfStartDay.AddDays(1);
				}

				var collection = new Collection() { Href = HttpContext.GetRequestUri(), Items = items };
				return collection;
			}, DateTimeOffset.UtcNow.AddMinutes(10)
			);

			// The cached Collection is wrapped into the API response on every call, whether or not
			// the cache was hit.
			var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, result);
			return Ok(apiCollection);
		}
		#endregion LogEventsPerDay

		#region Body
		/// <summary>
		/// Returns a message body.
		/// This method returns the body of a message.
		/// The user requesting the message must have the permisson:
		/// 1100 - Enable message downloads
		/// <remarks>You must supply either <c>eventId</c> or <c>messageId</c>.</remarks>
		/// </summary>
		/// <param name="logViewId">The log view id of the log view. This id identifies the log view to be used and if the user running this method has access.</param>
		/// <param name="logDatabaseId">The Log Database Id this request should connect to read the message. If null, the message is fetched from each Log Database, in order of activation.</param>
		/// <param name="messageId"><remarks>Either <c>eventId</c> or <c>messageId</c> must be set.</remarks>Message id. A valid MessageId of a message stored in the Log Database.</param>
		/// <param name="eventId"><remarks>Either <c>eventId</c> or <c>messageId</c> must be set.</remarks>The Event ID is used to find the associated Event. If a valid event and user access, the message body is returned.</param>
		/// <param name="bodyId">Body id default to 0. A Message Instance can have more than one Body in the database, this is usually a body to represent the pre-processing Body and Post-processing Body in BizTalk Server (1). Or for APIs that store header, body and footer in the database. When viewing messages you should always use the default to 0.</param>
		/// <param name="messageEncodingType">
		/// The encoding type.
		/// This parameter is optional and if not set the encoding specified on the Log Event will be used.
		/// If you want to overideride the encoding specified on the Log Event use the property here.
		/// </param>
		/// <param name="resolveEncoding">
		/// Resolves the encoding to use.
		/// When set to <c>true</c> and no message encoding type is specified the body is converted to character encoding according to the Encoding hierarchy,
		/// overriding a character encoding defined in the XML declaration.
		/// When set to <c>true</c> and a message encoding type IS specified: the parameter <c>MessageEncodingType</c> will be used as a resolved character encoding.
		/// The parameter has no effect when both <c>resolveEncoding</c> and <c>targetMessageEncodingType</c> are set.
		/// Defaults to <c>false</c>.
		/// </param>
		/// <param name="targetMessageEncodingType">
		/// The target message encoding type.
		/// Converts the body bytes into the target character encoding, whatever the body contains.
		/// </param>
		/// <returns>A binary "message body file".</returns>
		/// <response code="200">OK, a binary "message body file" is returned.</response>
		/// <response code="400">Bad Request, the user sent an invalid encoding in the query string.</response>
		/// <response code="422">
		/// Unprocessable Entity, the source character encoding could not decode the body bytes.
		/// Use <c>resolveEncoding=true</c> to let Gallerel resolve the source character encoding.
		/// </response>
		/// <response code="404">Not Found, the user did not specify a correct LogViewId, MessageId or EventId.</response>
		/// <response code="500">Internal Server Error.</response>
		[HttpGet]
		[Route("Body")]
		[Authorize(Policy = "Authenticated")]
		[ProducesResponseType(200)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		[ProducesResponseType(422)]
		[ProducesResponseType(500, Type = typeof(Error))]
		public async Task<IActionResult> Body(int logViewId, int? logDatabaseId, Guid? messageId = null, Guid? eventId = null, int bodyId = 0, MessageEncodingType? messageEncodingType = null, bool resolveEncoding = false, MessageEncodingType? targetMessageEncodingType = null)
		{
			// The integer form of the source encoding is kept only for the error audit text in the
			// catch block.
			int? messageEncodingId = messageEncodingType.HasValue ? (int)messageEncodingType.Value : null;
			// The raw query values are not validated here; GetBodyAsync checks them through
			// GetInvalidEncodingMessage only after the body has been read.
			var request = new BodyEncodingRequest(messageEncodingType, resolveEncoding, targetMessageEncodingType);
			// One audit helper serves the whole request. Its correlation id ties together the
			// pending, outcome and error entries written here and in GetBodyAsync, and the timer
			// started next measures from this point.
			var logAuditHelper = new LogAuditHelper("Web API", "LogEventsController Body", "IP-address: " + HttpContext.Connection.RemoteIpAddress)
			{
				CorrelationId = SequentialGuid.NewSequentialGuid()
			};
			logAuditHelper.StartTimer();

			try
			{
				// Passing null as stylesheetId selects the plain download path, with the message
				// viewing permission check and no encryption.
				return await GetBodyAsync(logViewId, eventId, messageId, bodyId, logDatabaseId, request, logAuditHelper, null);
			}
			catch (Exception e)
			{
				// Only the outer and the first inner exception messages reach the audit text;
				// deeper inner exceptions are not recorded there.
				var message = "Exception: " + e.Message;
				if (e.InnerException != null)
				{
					message = $"{message}, InnerException: {e.InnerException.Message}";
				}

				var messageTeaser = $"An error occurred while accessing the message with MessageId: '{messageId}', MessageEncodingType: '{messageEncodingId}', {message}";
				// Failures that escape GetBodyAsync end here with an Error-level audit entry and a
				// 500 response. Examples are an unreadable body, a message found in no database,
				// or an unavailable character encoding.
				_auditManager.Save(logAuditHelper.CreateLog(messageTeaser, LogAuditStatus.Error, LogAuditLevel.Error));
				var apiCollection = ApiCollectionHelper.GetApiCollection(500, "LogEvent Body", e);
				_logger.LogError(e, "Uri: '{LogEvents_Body_RequestUri}', {LogEvents_Body_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
				return StatusCode(500, apiCollection);
			}
		}

		/// <summary>
		/// Returns a message body.
		/// This method is identical to <c>Body</c> but uses a <c>Stylesheet</c>
		/// </summary>
		/// <param name="logViewId">The log view id of the log view. This id identifies the log view to be used and if the user running this method has access.</param>
		/// <param name="logDatabaseId">The Log Database Id this request should connect to read the message. If null, the message is fetched from each Log Database, in order of activation.</param>
		/// <param name="stylesheetId">The id of the Stylesheet.</param>
		/// <param name="messageId"><remarks>Either <c>eventId</c> or <c>messageId</c> must be set.</remarks></param>
		/// <param name="eventId"><remarks>Either <c>eventId</c> or <c>messageId</c> must be set.</remarks>The Event ID is used to find the associated Event. If a valid event and user access, the message body is returned.</param>
		/// <param name="bodyId">Body id default to 0.</param>
		/// <param name="messageEncodingType">
		/// The encoding type.
		/// This parameter is optional and if not set the encoding specified on the Log Event will be used.
		/// If you want to overideride the encoding specified on the Log Event use the property here.
		/// </param>
		/// <param name="resolveEncoding">Resolves the encoding to use the Encoding hierarchy, see <c>LogEvent.MessageEncodingResolved</c>. When a message encoding type IS specified the parameter <c>MessageEncodingType</c> will be used as a resolved character encoding.</param>
		/// <returns>A binary "message body file".</returns>
		[ApiExplorerSettings(IgnoreApi = true)]
		[HttpGet]
		[Route("BodySafe")]
		[Authorize(Policy = "Authenticated")]
		public async Task<IActionResult> BodySafe(int logViewId, int? logDatabaseId, int stylesheetId, Guid? messageId = null, Guid? eventId = null, int bodyId = 0, MessageEncodingType? messageEncodingType = null, bool resolveEncoding = false)
		{
			// The integer encoding id only feeds the audit text in the catch block.
			int? messageEncodingId = messageEncodingType.HasValue ? (int)messageEncodingType.Value : null;
			// Target is always null here, so stylesheet viewing never converts to another target
			// encoding. Conversion happens only when a source encoding is given, or resolved to
			// something other than Undefined.
			var request = new BodyEncodingRequest(messageEncodingType, resolveEncoding, null);
			var logAuditHelper = new LogAuditHelper("Web API", "LogEventsController BodySafe", "IP-address: " + HttpContext.Connection.RemoteIpAddress)
			{
				CorrelationId = SequentialGuid.NewSequentialGuid()
			};
			logAuditHelper.StartTimer();

			try
			{
				// The stylesheet id makes GetBodyAsync require the stylesheet permission and
				// encrypt the returned body.
				return await GetBodyAsync(logViewId, eventId, messageId, bodyId, logDatabaseId, request, logAuditHelper, stylesheetId);
			}
			catch (Exception e)
			{
				var message = "Exception: " + e.Message;
				if (e.InnerException != null)
				{
					message = $"{message}, InnerException: {e.InnerException.Message}";
				}

				var messageTeaser = $"An error occurred while accessing the message with MessageId: '{messageId}', MessageEncodingType: '{messageEncodingId}', {message}";
				// Unlike Body, the failure audit entry is written at Warning level, though the
				// response is the same 500.
				_auditManager.Save(logAuditHelper.CreateLog(messageTeaser, LogAuditStatus.Error, LogAuditLevel.Warning));
				var apiCollection = ApiCollectionHelper.GetApiCollection(500, "LogEventsController BodySafe", e);
				_logger.LogError(e, "Uri: '{LogEvents_BodySafe_RequestUri}', {LogEvents_BodySafe_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
				return StatusCode(500, apiCollection);
			}
		}
		#endregion Body

		#region GetEncoding
		/// <summary>
		/// Returns the Encoding of a message.
		/// Get the MessageEncodingType for a messageId or eventId.
		/// </summary>
		/// <param name="logViewId">The log view id of the log view. This id identifies the log view to be used and if the user running this method has access.</param>
		/// <param name="logDatabaseId">The Log Database Id this request should connect to read this message. If null, the message is fetched from each Log Database, in order of activation.</param>
		/// <param name="messageId"><remarks>Either <c>eventId</c> or <c>messageId</c> must be set.</remarks>Message id. A valid MessageId of a message stored in the Log Database.</param>
		/// <param name="eventId"><remarks>Either <c>eventId</c> or <c>messageId</c> must be set.</remarks>The Event ID is used to find the associated Event. If a valid event and user access, the message body is returned.</param>
		/// <param name="bodyId">Body id default to 0. A Message Instance can have more than one Body in the database, this is usually a body to represent the pre-processing Body and Post-processing Body in BizTalk Server (1). Or for APIs that store header, body and footer in the database. When viewing messages you should always use the default to 0.</param>
		/// <returns>The encoding as <c>MessageEncodingType</c>.</returns>
		/// <response code="200">OK, the resolved encoding is returned.</response>
		/// <response code="403">Forbidden, the user is not allowed to view a message body in the Log View.</response>
		/// <response code="404">Not Found, the user did not specify a correct LogViewId, MessageId or EventId.</response>
		/// <response code="500">Internal Server Error.</response>
		[HttpGet]
		[Route("Encoding")]
		[Authorize(Policy = "Authenticated")]
		[ProducesResponseType(200, Type = typeof(MessageEncodingResolution))]
		[ProducesResponseType(403)]
		[ProducesResponseType(404)]
		[ProducesResponseType(500, Type = typeof(Error))]
		public async Task<ActionResult<ApiCollection>> GetEncoding(int logViewId, int? logDatabaseId, Guid? messageId = null, Guid? eventId = null, int bodyId = 0)
		{
			try
			{
				// When no Log View comes back, the status code from the access check is returned
				// as it is, so the service decides the code for a missing view and for a denied
				// one.
				var (statusCode, userName, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);
				if (logView == null)
				{
					return StatusCode(statusCode, $"No access, the user is not allowed access to the Log View with id: '{logViewId}', or, there is no Log View with this id.");
				}

				// Either permission is enough to read the encoding; a user with neither gets 403
				// before any Log Database is searched.
				if (!logView.IsPermitted(PermissionObjectTypes.LogViewFreetextSearch) && !logView.IsPermitted(PermissionObjectTypes.LogViewWebMessageViewingAccess))
				{
					return StatusCode(403, $"No access, the user is not allowed access to view a message body in Log View with id '{logViewId}'.");
				}

				if (!logDatabaseId.HasValue)
				{
					// LocateBodyInAnyDatabaseAsync throws instead of returning null when no
					// database holds the message, so Value below is only reached with an id. That
					// exception becomes the 500 response.
					logDatabaseId = await LocateBodyInAnyDatabaseAsync(eventId, messageId);
				}

				var logDatabase = _logDatabasesManager.GetById(logDatabaseId.Value);

				if (!messageId.HasValue && eventId.HasValue)
				{
					// An eventId only stands in for a messageId when no messageId was given. A
					// missing Log Event, or one without a MessageGuid, leaves messageId null and
					// yields 404 next.
					messageId = _logSearchManager.FlowEvent(eventId.Value, logDatabase)?.MessageGuid;
				}

				if (!messageId.HasValue)
				{
					return NotFound($"Not Found, there is no message body for Log Event with id: '{eventId}'.");
				}

				// The message must belong to the Log View even when the caller only asks for its
				// encoding.
				var checkedMessage = await _logViewMessageAccess.IsInLogViewAsync(logView, logDatabase, eventId, messageId);
				if (!checkedMessage)
				{
					return NotFound($"Not Found, there is no message with id: '{messageId}' in the Log View with id: '{logViewId}'.");
				}

				var context = _messageManager.GetMessageContext(messageId.Value, logDatabase);
				// Only up to the first 1024 bytes of the body are read, to look for an XML
				// declaration. When the body cannot be read, resolution goes on from the context,
				// EndPoint and MessageType alone.
				var resolution = ResolveEncoding(messageId.Value, logDatabase, context, ReadBodyHead(messageId.Value, logDatabase, bodyId));
				return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, resolution));
			}
			catch (Exception ex)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(500, "LogEvent Encoding", ex);
				_logger.LogError(ex, "Uri: '{LogEvents_Encoding_RequestUri}', {LogEvents_Encoding_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
				return StatusCode(500, apiCollection);
			}
		}
		#endregion GetEncoding

		/// <summary>
		/// Serves both body actions in a fixed order: locate the Log Database, write a Pending
		/// audit entry, check the Log View and permission, turn an eventId into a messageId, and
		/// check that the message belongs to the view. It then reads and buffers the body,
		/// validates and applies the encoding request, sniffs the content type, encrypts for
		/// stylesheets, and names and returns the file. Every early exit writes an audit entry and
		/// sends the same reason text to the caller. Unexpected exceptions propagate to the calling
		/// action.
		/// </summary>
		internal async Task<IActionResult> GetBodyAsync(int logViewId, Guid? eventId, Guid? messageId, int bodyId, int? logDatabaseId, BodyEncodingRequest encodingRequest, LogAuditHelper logAuditHelper, int? stylesheetId)
		{
			// A Log Database pinned by the caller is kept.
			Dictionary<string, string>? headers = null;
			if (!logDatabaseId.HasValue)
			{
				// When the database had to be located, its id goes back in the
				// Gallerel-LogDatabaseId response header, which the caller can pass as
				// logDatabaseId later. A caller-given id produces no header.
				logDatabaseId = await LocateBodyInAnyDatabaseAsync(eventId, messageId);
				headers = new Dictionary<string, string>()
				{
					{ "Gallerel-LogDatabaseId", logDatabaseId.Value.ToString() },
				};
			}

			var logDatabase = _logDatabasesManager.GetById(logDatabaseId.Value);

			// An empty eventId is treated like no eventId for the audit wording only; later steps
			// test HasValue alone.
			if (eventId.HasValue && eventId.Value != Guid.Empty)
			{
				var message = $"User is trying to access a body from an event with EventId: '{eventId}', MessageId: '{messageId}', BodyId: '{bodyId}' in {logDatabase.DatabaseOnServerToString()} referring to Log View with ID: '{logViewId}'.";
				if (stylesheetId != null)
				{
					message = $"{message}, and has Stylesheet ID: '{stylesheetId}'";
				}

				// This Pending entry is written before any permission check, so every attempt is
				// audited even when it is refused.
				_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Pending, LogAuditLevel.Information));
			}
			else
			{
				var message = $"User is trying to access a body with MessageId: '{messageId}', BodyId: '{bodyId}' in {logDatabase.DatabaseOnServerToString()} referring to Log View with ID: '{logViewId}'.";
				if (stylesheetId != null)
				{
					message = $"{message}, and has Stylesheet ID: '{stylesheetId}'";
				}

				_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Pending, LogAuditLevel.Information));
			}

			var (statusCode, userName, logView) = _logViewService.GetLogViewIfUserHaveAccess(logViewId);
			if (logView == null)
			{
				var message = $"The user is not allowed access to the Log View with id: {logViewId}', or, there is no Log View with this id.";

				_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Warning));
				return StatusCode(statusCode, "No access, " + message); // User is not allowed access to the Log View with id: {logViewId}', or, there is no Log View with this id.
			}

			// A stylesheet request needs only the stylesheet permission. Without a stylesheet,
			// either the free-text search or the web message viewing permission is enough.
			if (stylesheetId.HasValue)
			{
				if (!logView.IsPermitted(PermissionObjectTypes.LogViewUseStylesheets))
				{
					var message = $"The user is not allowed access to view the body using a Stylesheet using the Log View with id: '{logViewId}'.";
					_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Error));
					return StatusCode(403, "No access, " + message); // The user is not allowed access to view the body using a Stylesheet using the Log View with id: '{logViewId}'.
				}
			}
			else if (!logView.IsPermitted(PermissionObjectTypes.LogViewFreetextSearch) && !logView.IsPermitted(PermissionObjectTypes.LogViewWebMessageViewingAccess))
			{
				var message = $"The user is not allowed access to view a message body in Log View with id '{logViewId}'.";
				_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Error));
				return StatusCode(403, "No access, " + message); // The user is not allowed access to view a message body in Log View with id '{logViewId}'.
			}

			long? logAgenteValueId = null;
			// The eventId path also yields the agent source id, which GetPhysicalId uses for
			// agent-specific file names. With a messageId given directly, that id stays null.
			if (!messageId.HasValue && eventId.HasValue)
			{
				var logEvent = _logSearchManager.FlowEvent(eventId.Value, logDatabase);
				logAgenteValueId = logEvent?.AgentSourceId;
				messageId = logEvent?.MessageGuid;
				if (!messageId.HasValue)
				{
					var message = $"There is no message body for Log Event with id: '{eventId}'.";
					_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Warning));
					return NotFound("Not Found, " + message); //  There is no message body for Log Event with id: '{eventId}'.
				}
			}

			// Reached when neither id was given, which the action signatures allow.
			if (!messageId.HasValue)
			{
				var message = "Message Id must be set!";
				_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Warning));
				return NotFound("Not Found, " + message); // Message guid must be set
			}

			// Membership is checked after the permission checks and before the body is read, so a
			// body outside the view is never read.
			var checkedMessage = await _logViewMessageAccess.IsInLogViewAsync(logView, logDatabase, eventId, messageId);
			if (!checkedMessage)
			{
				var message = $"There is no message with MessageId: '{messageId}' in the Log View with ID: '{logViewId}'.";
				_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Warning));
				return NotFound("Not Found, " + message); // There is no message with id: '{messageId}' in the Log View with id: '{logViewId}'.
			}

			StreamReader? body;
			try
			{
				// A read failure is logged with both ids and rethrown as a plain exception without
				// details, which the calling action turns into a 500. A null reader instead means
				// no body with that bodyId, and gives 404.
				body = _messageManager.GetMessageBodyStream(messageId.Value, logDatabase, bodyId);
			}
			catch (Exception messageReadException)
			{
				_logger.LogError(messageReadException, "Unable to get the message Body. Log event Id {eventId}, Message Id: {messageId}", LogHelper.CleanString(eventId.ToString()), LogHelper.CleanString(messageId.Value.ToString()));
				throw new Exception("Unable to get the message Body.");
			}
			if (body == null)
			{
				var message = $"Message body does not exist or there is no data for messageId: {messageId} and bodyId: {bodyId}.";
				_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Warning));
				return NotFound("Not Found, " + message); // Message body does not exist or there is no data for messageId: {messageId} and bodyId: {bodyId}
			}

			var messageContext = _messageManager.GetMessageContext(messageId.Value, logDatabase);

			// The whole body is buffered in memory, because encoding resolution, conversion,
			// content-type sniffing and encryption below each need the bytes again from the start.
			var ms = new MemoryStream();
			using (body) body.BaseStream.CopyTo(ms);
			{
				var message = $"The message body with MessageId: '{messageId}' and BodyId: '{bodyId}' and size '{ms.Length}' in bytes was read from {logDatabase.DatabaseOnServerToString()}.";
				// The Success entry is written as soon as the bytes are read and before the
				// encoding request is validated. A request later refused with 400 or 422 therefore
				// still has this entry.
				_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Success, LogAuditLevel.Information));
			}

			// Validation of the encoding parameters happens only now, after the body was read and
			// audited.
			var invalidEncoding = encodingRequest.GetInvalidEncodingMessage();
			if (invalidEncoding != null)
			{
				_auditManager.Save(logAuditHelper.CreateLog(invalidEncoding, LogAuditStatus.Error, LogAuditLevel.Warning));
				return BadRequest("Bad Request, " + invalidEncoding); // There is no Message Encoding Type '{messageEncodingType}'.
			}

			// The character encoding to read the body bytes with: the Encoding hierarchy (message context, XML declaration,
			// then EndPoint/MessageType) unless the caller pinned the source themselves. Resolved once when needed, not
			// separately for the response headers and the body.
			MessageEncodingType? sourceEncoding = encodingRequest.Source;
			var sourceResolved = false;
			// Resolution runs only when the caller left the source unset and asked either to
			// resolve or to convert. A plain download with no encoding parameters skips it and
			// returns the stored bytes unchanged.
			if (!sourceEncoding.HasValue && (encodingRequest.Resolve || encodingRequest.Target.HasValue))
			{
				// ReadHead takes the XML declaration window from the buffered bytes, so the body
				// is not read from the database a second time.
				sourceEncoding = ResolveEncoding(messageId.Value, logDatabase, messageContext, ReadHead(ms)).MessageEncodingType;
				sourceResolved = true;
			}

			string? headerValueCharsetTextName = null;
			// Conversion runs when a target is set, or when a source encoding other than Undefined
			// is known. An Undefined result leaves the bytes as stored and the Content-Type
			// without a charset.
			if (encodingRequest.Target.HasValue || (sourceEncoding is { } sourced && sourced != MessageEncodingType.Undefined))
			{
				try
				{
					// An unavailable encoding comes out of the wrapper as a NotSupportedException,
					// which is not caught here and becomes a 500. The encoding named in that
					// report is the target when one was given, otherwise the source.
					var (converted, charset, warning) = WithEncodingErrorsReported(encodingRequest.Target ?? sourceEncoding!.Value, () => BodyConversionHelper.Convert(ms.ToArray(), sourceEncoding, sourceResolved, encodingRequest.Target));
					// The converted bytes replace the buffer, and the charset returned by the
					// conversion becomes the Content-Type charset.
					ms = new MemoryStream(converted);
					headerValueCharsetTextName = charset;
					if (warning != null)
					{
						// A conversion warning does not stop the download; it is audited at
						// Warning level with a Success status.
						_auditManager.Save(logAuditHelper.CreateLog($"MessageId: '{messageId}', BodyId: '{bodyId}': {warning}", LogAuditStatus.Success, LogAuditLevel.Warning));
					}
				}
				catch (FormatException badEncoding)
				{
					// FormatException means the source encoding could not decode the bytes. The
					// request itself passed validation, so the answer is 422 instead of 400.
					var message = $"The message body with MessageId: '{messageId}' and BodyId: '{bodyId}' could not be decoded with '{MessageEncodingManager.GetName(sourceEncoding!.Value)}'. {badEncoding.Message}";
					_auditManager.Save(logAuditHelper.CreateLog(message, LogAuditStatus.Error, LogAuditLevel.Warning));
					return UnprocessableEntity("Unprocessable Entity, " + message);
				}
			}

			ms.Position = 0;

			// The content type is sniffed from the final bytes, after any conversion and before
			// encryption. It therefore describes the readable body even when the returned bytes
			// are encrypted.
			var contentType = ContentType.Get(ms, true); // Get content-type.
			ms.Position = 0;

			// Only messages that can be deemed secure are supposed to be presented with a
			// stylesheet, as soon as the content leaves the trusted surroundings it's no longer secure
			if (stylesheetId.HasValue)
			{
				var passphrase = "";
				if (eventId.HasValue)
				{
					// The passphrase is the eventId when one is given, otherwise the messageId,
					// written as 32 hexadecimal characters without hyphens. The same message
					// reached through an event or directly is therefore encrypted under different
					// passphrases.
					passphrase = eventId.Value.ToString().Replace("-", "");
				}
				else
				{
					passphrase = messageId.Value.ToString().Replace("-", "");
				}

				// The encrypted output is copied into a fresh MemoryStream, so ms again holds
				// exactly the bytes to return.
				var encryptedMemoryStream = Streams.Encrypt(ms, passphrase);

				ms = new MemoryStream();
				encryptedMemoryStream.CopyTo(ms);
				ms.Position = 0;
			}

			// The file name comes from the message context and the sniffed content type, never
			// from the possibly encrypted bytes.
			var physicalId = GetPhysicalId(messageContext, contentType, logAgenteValueId, messageId);

			// The disposition type string passed here is used as given; only FileName is set on
			// it.
			var cd = new ContentDispositionHeaderValue("Filename")
			{
				FileName = physicalId
			};

			Response.Headers[HeaderNames.ContentDisposition] = cd.ToString();

			// Add custom headers to the response
			if (headers != null)
			{
				foreach (var header in headers)
				{
					// Append adds to any value the header already has instead of replacing it.
					Response.Headers.Append(header.Key, header.Value);
				}
			}

			// With no conversion the charset stays null, and the Content-Type header carries only
			// the sniffed media type.
			var headerValue = new MediaTypeHeaderValue(contentType)
			{
				Charset = headerValueCharsetTextName
			};

			// The whole buffer is copied out once more with ToArray for the file result.
			return File(ms.ToArray(), headerValue.ToString());
		}

		/// <summary>
		/// Finds the Log Database whose Log Events contain the given message body.
		/// Used when a caller did not pin the Log Database explicitly.
		/// </summary>
		/// <param name="eventId">The Log Event ID.</param>
		/// <param name="messageId">The message ID.</param>
		/// <returns>The ID of a Log Database holding a body of the message.</returns>
		private async Task<int?> LocateBodyInAnyDatabaseAsync(Guid? eventId, Guid? messageId)
		{
			// The filter targets the eventId or the messageId given. The time range below runs
			// from a fixed early UTC date to the end of now, so no age limit narrows the search.
			var eventFilter = _logViewMessageAccess.CreateEventFilter(eventId, messageId);

			var searchParameters = new SearchParameters()
			{
				From = new DateTime(1990, 01, 01, 0, 0, 0, DateTimeKind.Utc),
				To = DateTime.Now.EndOf(),
				Page = 1,
				CorrelationId = SequentialGuid.NewSequentialGuid(),
				FilterGroups = new List<FilterGroup>()
				{
					new FilterGroup()
					{
						Filters = new List<Filter>()
						{
							eventFilter
						}
					}
				}
			};

			// Start with the active Log Database, then the other ones.
			LogDatabase? next = _logDatabasesManager.SelectActiveLogDatabase();
			List<LogDatabase>? others = null;
			while (next != null)
			{
				// Each search covers one database, so the first hit names exactly the database
				// that holds the message.
				searchParameters.LogDatabases = new List<LogDatabase>() { next };

				// FlowSearchAnyAsync only reports whether a match exists; no message data is read
				// here.
				var found = await _logSearchManager.FlowSearchAnyAsync(searchParameters);
				if (found)
				{
					return next.LogDatabaseId;
				}

				// The inactive databases are fetched once, after the active one misses, and are
				// then consumed from the front. With active A and others [B, C], the order tried
				// is A, B, C; then next becomes null and the loop ends.
				others ??= _logDatabasesManager.SelectAllNoneActive(true);

				next = others.FirstOrDefault();
				if (others.Count > 0)
				{
					others.RemoveAt(0);
				}
			}

			// Reached when no database matched. When SelectActiveLogDatabase returns null, the
			// loop never runs and the inactive databases are not searched at all. Callers let this
			// exception become a 500.
			throw new Exception($"Could not locate the event with eventId '{eventId}' and messageId: '{messageId}' in any log database.");
		}

		/// <summary>
		/// Builds the download file name in three tiers: agent-specific context properties first,
		/// then generic file-name context properties, then a generic name chosen from the content
		/// type.
		/// </summary>
		private string GetPhysicalId(IDictionary<string, string> messageContext, string? contentType, long? logAgenteValueId, Guid? messageId)
		{
			var physicalId = "";

			// The agent-specific properties are only consulted when the agent source id is known,
			// which happens only on the eventId path of GetBodyAsync.
			if (logAgenteValueId.HasValue && _logAgentManager.IsLogAgentBizTalkLogAgent(logAgenteValueId.Value))
			{
				// Must be BizTalk messaging id, start wit filename and test others.

				// http://schemas.microsoft.com/BizTalk/2003/file-properties#FileName
				if (messageContext.TryGetValue("http://schemas.microsoft.com/BizTalk/2003/file-properties#FileName", out var fileName))
				{
					// The FileName property wins over the label and the received file name. A
					// %MessageID% macro in it becomes the upper-case messageId in braces, so
					// "out_%MessageID%.xml" becomes "out_{X}.xml", where X is that id.
					physicalId = fileName ?? "";
					if (messageId.HasValue)
					{
						physicalId = physicalId.Replace("%MessageID%", "{" + messageId.Value.ToString().ToUpper() + "}"); // This is what BizTalk Server has as MessageID in sent file. Use MessageId if exists.
					}
				}
				else if (messageContext.TryGetValue("http://schemas.microsoft.com/BizTalk/2003/msmq-properties#Label", out fileName))
				{
					// The label value is used as it stands, without the path stripping applied to
					// the received file name.
					physicalId = fileName ?? "";
				}
				else if (messageContext.TryGetValue("http://schemas.microsoft.com/BizTalk/2003/file-properties#ReceivedFileName", out fileName))
				{
					// The received file name can be a full path, so only its last segment is kept.
					physicalId = GetPhysicalIdFromPath(fileName ?? "");
				}
			}

			if (string.IsNullOrEmpty(physicalId))
			{
				// Also reached when an agent-specific property existed but held an empty value.
				physicalId = GetPhysicalIdFromPath(GetPathFilenameFromContext(messageContext));
			}

			// IsNullOrWhiteSpace here, against IsNullOrEmpty above, means a name made only of
			// spaces from the generic properties is also replaced by the content-type name.
			if (string.IsNullOrWhiteSpace(physicalId))
			{
				// Only the listed content types get a matching extension. For example,
				// "application/json" gives "file.json", while any other type, including a null
				// content type, gives "file.out".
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
					default:
						break;
				}

				if (!string.IsNullOrWhiteSpace(physicalId))
				{
					physicalId = "file." + physicalId;
				}
				else
				{
					physicalId = "file.out";
				}
			}

			return physicalId;
		}

		/// <summary>
		/// Returns the value of the first key present, in this fixed order, so a CloudEvent
		/// physical id beats every file-name property. A key present with an empty value still
		/// stops the search and yields an empty name. With no key present, the result is an empty
		/// string, never null.
		/// </summary>
		internal static string GetPathFilenameFromContext(IDictionary<string, string> messageContext)
		{
			if (!messageContext.TryGetValue("CloudEvent#PhysicalId", out var fileName)
				&& !messageContext.TryGetValue(DefaultContextProperties.Filename, out fileName)
				&& !messageContext.TryGetValue(DefaultContextProperties.FullFilePath, out fileName)
				&& !messageContext.TryGetValue(DefaultContexProperties.Filename, out fileName)
				&& !messageContext.TryGetValue(DefaultContexProperties.FullFilePath, out fileName)
				&& !messageContext.TryGetValue("Filename", out fileName)
				&& !messageContext.TryGetValue("FileName", out fileName)
				&& !messageContext.TryGetValue("filename", out fileName))
			{
				messageContext.TryGetValue("originalFilename", out fileName);
			}

			return fileName ?? "";
		}

		/// <summary>
		/// Removes every character that Path reports as invalid in a path, then keeps the part
		/// after the last directory separator. With a Windows-style path on a Windows host,
		/// "C:\in\order 1.xml" gives "order 1.xml". An empty input gives an empty name.
		/// </summary>
		internal static string GetPhysicalIdFromPath(String fileName)
		{
			foreach (var c in Path.GetInvalidPathChars())
			{
				fileName = fileName.Replace(c.ToString(), "");
			}

			fileName = Path.GetFileName(fileName);
			return fileName;
		}

		/// <summary>
		/// Does the same character stripping, but keeps the directory part instead.
		/// Path.GetDirectoryName gives null for a root or an empty path.
		/// </summary>
		internal static string GetPathFromFullPathFile(string path)
		{
			foreach (var c in Path.GetInvalidPathChars())
			{
				path = path.Replace(c.ToString(), "");
			}

			path = Path.GetDirectoryName(path);
			return path;
		}

		/// <summary>
		/// Resolves the effective character encoding of a message.
		/// </summary>
		/// <param name="messageId">The message ID.</param>
		/// <param name="logDatabase">The log database the message lives in.</param>
		/// <param name="messageContext">The message context.</param>
		/// <param name="bodyHead">The first bytes of a message body, to read the XML declaration encoding from. Can be null.</param>
		/// <returns>The character encoding assertion, with the message context as the primary source.</returns>
		private MessageEncodingResolution ResolveEncoding(Guid messageId, LogDatabase logDatabase, IDictionary<string, string> messageContext, byte[]? bodyHead)
		{
			// The Log Event behind the message supplies the EndPoint and MessageType ids. Each is
			// looked up only when its id is present, so a missing Log Event leaves both levels
			// empty.
			var eventEncodingSources = _eventManager.GetEncodingSourcesByMessageGuid(messageId, logDatabase);
			var endPoint = eventEncodingSources?.EndPointId is { } endPointId ? _endPointManager.GetById(endPointId) : null;
			var messageType = eventEncodingSources?.MessageTypeId is { } messageTypeId ? _messageTypeManager.GetById(messageTypeId) : null;
			// No body head means no XML declaration level in the hierarchy.
			var xmlDeclarationEncoding = bodyHead != null ? MessageEncodingManager.DetectXmlDeclarationEncoding(bodyHead) : null;
			// ResolveEffective chooses among the levels; this method only gathers them.
			return MessageEncodingManager.ResolveEffective(
				messageContext,
				xmlDeclarationEncoding,
				endPoint?.MessageEncodingType,
				messageType?.MessageEncodingType);
		}

		/// <summary>
		/// Reads the first bytes of a buffered message body, the part an XML declaration is in.
		/// If the body is shorter, it is read in full.
		/// </summary>
		/// <param name="body">The message body bytes, already buffered.</param>
		private static byte[] ReadHead(MemoryStream body)
		{
			// Takes at most 1024 bytes: a 300-byte body gives a 300-byte head, and a 5000-byte
			// body gives its first 1024. GetBuffer can hold unused capacity beyond Length, hence
			// the Min against Length. It is allowed here because the caller's stream was created
			// with the parameterless constructor.
			var head = new byte[Math.Min(body.Length, 1024L)];
			Array.Copy(body.GetBuffer(), head, head!.Length);
			return head;
		}

		/// <summary>
		/// Reads the first bytes of a message body, without reading the whole body.
		/// </summary>
		/// <param name="messageId">The message ID.</param>
		/// <param name="logDatabase">The log database the message lives in.</param>
		/// <param name="bodyId">The body ID.</param>
		/// <returns>The first bytes of the body, or null if the body could not be read.</returns>
		private byte[]? ReadBodyHead(Guid messageId, LogDatabase logDatabase, int bodyId)
		{
			try
			{
				// A separate stream is opened because GetEncoding has no buffered body; using
				// disposes it once the head is read.
				using var reader = _messageManager.GetMessageBodyStream(messageId, logDatabase, bodyId);
				if (reader == null)
				{
					return null;
				}

				var head = new byte[1024];
				var total = 0;
				int read;
				// Read can return fewer bytes than asked, so the loop keeps reading until 1024
				// bytes are in or the stream ends.
				while (total < head.Length && (read = reader.BaseStream.Read(head, total, head.Length - total)) > 0)
				{
					total += read;
				}

				// Short bodies come back trimmed to their real length; a 200-byte body gives an
				// array of 200.
				return total == head.Length ? head : head.Take(total).ToArray();
			}
			catch (Exception ex)
			{
				// A read failure is only a warning: returning null lets encoding resolution
				// continue without the XML declaration level.
				_logger.LogWarning(ex, "Could not read the start of body {BodyId} of message {MessageId} for its XML declaration, its encoding is resolved without it.", bodyId, messageId);
				return null;
			}
		}

		/// <summary>
		/// Runs a character encoding conversion. If the encoding is not available on the server,
		/// it is logged and rethrown as a <see cref="NotSupportedException"/> naming the missing encoding.
		/// </summary>
		/// <typeparam name="T">The result type of the conversion.</typeparam>
		/// <param name="messageEncodingType">The character encoding used by the conversion.</param>
		/// <param name="convert">The conversion.</param>
		private T WithEncodingErrorsReported<T>(MessageEncodingType messageEncodingType, Func<T> convert)
		{
			try
			{
				// Only ArgumentException and NotSupportedException are reclassified. Other
				// exceptions, including the FormatException that GetBodyAsync maps to 422, pass
				// through unchanged.
				return convert();
			}
			catch (Exception ex) when (ex is ArgumentException or NotSupportedException)
			{
				// ArgumentException - no such character encoding, NotSupportedException - the CodePages
				// encoding provider is missing. Both mean a character encoding this server cannot use.
				var encodingName = MessageEncodingManager.GetName(messageEncodingType);
				_logger.LogError(ex, "Character encoding '{EncodingType}' (MessageEncodingType {MessageEncodingType}) is not available on this server.", encodingName, (int)messageEncodingType);
				throw new NotSupportedException($"Character encoding '{encodingName}' is not available on this server. The CodePages encoding provider may not be registered.", ex);
			}
		}

		/// <summary>
		/// The requested source and target character encodings of a message body.
		/// </summary>
		/// <param name="Source">The source encoding as a <c>MessageEncodingType</c>.</param>
		/// <param name="Resolve">Resolve the source encoding from the Encoding hierarchy.</param>
		/// <param name="Target">The target encoding to receive.</param>
		internal sealed record BodyEncodingRequest(MessageEncodingType? Source, bool Resolve, MessageEncodingType? Target)
		{
			/// <summary>
			/// Checks the query string encodings against the <c>MessageEncodingType</c> enumerator.
			/// </summary>
			/// <returns>A message teaser naming the first invalid encoding, otherwise null.</returns>
			public string? GetInvalidEncodingMessage()
			{
				if (Source.HasValue)
				{
					// An unknown source value gives 400. The source is checked before the target,
					// so when both are invalid only the source is named.
					if (!MessageEncodingManager.IsDefined(Source.Value))
					{
						return $"There is no Message Encoding Type '{(int)Source.Value}'.";
					}
				}

				if (Target.HasValue)
				{
					// The target is checked with IsDownloadTarget instead of IsDefined; a refused
					// target gives 400, naming its integer value.
					if (!MessageEncodingManager.IsDownloadTarget(Target.Value))
					{
						return $"A message body cannot be converted to the Message Encoding Type '{(int)Target.Value}'.";
					}
				}

				return null;
			}
		}
	}
}
