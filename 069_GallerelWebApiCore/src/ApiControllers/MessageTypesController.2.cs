/*
 * Provides message-type administration over HTTP: listing, lookup, create, edit, retention edits,
 * soft and hard deletes, restores, reindexing and several sub-collections, each returned as an
 * ApiCollection. Read actions get data from the manager classes and then pass it through
 * ModifyMessageTypesBeforeReturn. That step fills optional custom data, clears internal reset
 * flags, and hides event-timing fields from users without the QuickSearch permission. List results
 * are held in a LazyCache instance under keys that start with ListCacheKeyPrefix, and each write
 * action calls InvalidateListCache once its work is done, so later List calls rebuild from the
 * managers. Reindex requests are forwarded to a separate logging service, found through a system
 * parameter, with audit entries written around the call. Most actions catch exceptions, log the
 * request URI and return a 500 ApiCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using LazyCache;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;
using Gallerel.Libraries.Models.Generic.Metrics;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.WebAPICore.Models;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Services;
using Gallerel.WebAPICore.ApiControllers.Dtos;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// Every action route below is relative to api/MessageTypes. Because of [ApiController], the
	/// framework returns a 400 by itself when model binding or data-annotation validation fails,
	/// before an action body runs.
	/// </summary>
	[ApiController]
	[Route("api/MessageTypes")]
	public class MessageTypesController : ControllerBase
	{
		private readonly ILogger<MessageTypesController> _logger;
		private readonly IHttpClientFactory _httpClientFactory;
		private readonly MessageTypeManager _messageTypeManager;
		private readonly SearchFieldManager _searchFieldManager;
		private readonly ServiceManager _serviceManager;
		private readonly LogPointManager _logPointManager;
		private readonly MetricManager _metricManager;
		private readonly TransportContractManager _transportContractManager;
		private readonly SystemParameterManager _systemParameterManager;
		private readonly AuditManager _auditManager;
		private readonly CustomFieldManager _customFieldManager;
		private readonly CustomMetaDataManager _customMetaDataManager;
		private readonly CustomMetaDataService _customMetaDataService;
		private readonly StylesheetManager _stylesheetManager;
		private readonly WidgetService _widgetService;
		private readonly PermissionsService _permissionsService;
		private readonly ScopedSettings _scopedSettings;
		private readonly CacheService _cacheService;
		internal static string RoutePrefix = "MessageTypes";

		/// <summary>
		/// LazyCache wrapper built in the constructor. It holds List results for ten seconds and
		/// the body-size limit for five minutes, both under string keys.
		/// </summary>
		private readonly IAppCache _cache;

		/// <summary>
		/// Every List cache key begins with this text. InvalidateListCache passes the same text to
		/// Invalidate so that all paging and filter variants are targeted together.
		/// </summary>
		private const string ListCacheKeyPrefix = "MessageTypes_List_";

		/// <summary>
		/// All collaborators come from dependency injection. The connection-string options snapshot
		/// is read only here, to choose which underlying cache this controller wraps.
		/// </summary>
		public MessageTypesController(ILogger<MessageTypesController> logger, IHttpClientFactory httpClientFactory, MessageTypeManager messageTypeManager, SearchFieldManager searchFieldManager, ServiceManager serviceManager, LogPointManager logPointManager, MetricManager metricManager, TransportContractManager transportContractManager, SystemParameterManager systemParameterManager, AuditManager auditManager, CustomFieldManager customFieldManager, CustomMetaDataManager customMetaDataManager, CustomMetaDataService customMetaDataService, StylesheetManager stylesheetManager, WidgetService widgetService, PermissionsService permissionsService, ScopedSettings scopedSettings, CacheService cacheService, IOptionsSnapshot<ConnectionStringsSettingsModel> connectionstringsSettingsModelSnapshot)
		{
			_logger = logger;
			_httpClientFactory = httpClientFactory;
			_messageTypeManager = messageTypeManager;
			_searchFieldManager = searchFieldManager;
			_serviceManager = serviceManager;
			_logPointManager = logPointManager;
			_metricManager = metricManager;
			_transportContractManager = transportContractManager;
			_systemParameterManager = systemParameterManager;
			_auditManager = auditManager;
			_customFieldManager = customFieldManager;
			_customMetaDataManager = customMetaDataManager;
			_customMetaDataService = customMetaDataService;
			_stylesheetManager = stylesheetManager;
			_widgetService = widgetService;
			_permissionsService = permissionsService;
			_scopedSettings = scopedSettings;
			_cacheService = cacheService;

			// The underlying cache is obtained from CacheManager by the config-database connection
			// string and then wrapped in a LazyCache CachingService. Cached list results and the
			// body-size limit therefore live in that cache, not in this per-request controller
			// instance.
			var connectionString = connectionstringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString;
			_cache = new LazyCache.CachingService(CacheManager.Instance.GetCache(connectionString));
		}

		/// <summary>
		/// List the MessageTypes (or restricted ones)
		/// </summary>
		/// <returns>A collection of MessageTypes</returns>
		/// <response code="200">Returns a collection of MessageTypes</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<IEnumerable<MessageType>>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(500)]
		[Route("")]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", bool includeCustomFields = false, string orderBy = null, string customMetaDataFiltersJson = null, string componentTypeCategory = null, int? componentTypeId = null)
		{
			try
			{
				// The raw JSON text, which may be null, is handed to the service. Its parsed
				// result is used twice: in the cache key, and, by whether it is empty, to decide
				// whether custom metadata is attached below.
				var customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
				// The caller's QuickSearch permission changes what ModifyMessageTypesBeforeReturn
				// leaves on each item. The flag is therefore part of the key, so users with and
				// without the permission never receive the same cached collection.
				var renewQsEnabled = Gallerel.Libraries.Model.Config.Permission.IsPermitted(_permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser), Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.QuickSearch);
				// Null parts join as empty text. For example, includeDeleted true, 25 items, page
				// 2, filter "abc" and all other arguments left at their defaults give
				// MessageTypes_List_True_25_2_abc_False__X_True__, where X is the cache text of
				// the metadata filters and True is the permission flag.
				var cacheKey = ListCacheKeyPrefix + string.Join("_", includeDeleted?.ToString(), numberOfItems.ToString(), page.ToString(), filter, includeCustomFields.ToString(), orderBy?.ToString(), _cacheService.ToStringForCache(customMetaDataFilters), renewQsEnabled.ToString(), componentTypeCategory, componentTypeId?.ToString());

				// The factory runs only when no entry exists for the key. The collection it builds
				// with the HttpContext of that request is what every later hit receives until the
				// entry expires.
				var apiCollection = _cache.GetOrAdd(cacheKey, () =>
				{
					IList<MessageType> messageTypes = new List<MessageType>();
					var rowCount = 0;
					var unfilteredRowCount = 0;

					// Only an explicit true selects the branch that counts and reads all rows.
					// Both null and false take the active-only branch.
					if (includeDeleted != null && includeDeleted.Value)
					{
						rowCount = _messageTypeManager.CountAll(filter, customMetaDataFilters, componentTypeCategory, componentTypeId);
						// The second count ignores the text filter so the client can show
						// something like 3 of 40. When no filter text is given, the count already
						// computed is reused.
						unfilteredRowCount = UnfilteredCount(true, filter, rowCount);
						// When this pagination check fails, the list stays empty, but rowCount is
						// still returned in the Pagination so the client learns the real total.
						if (Gallerel.WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(rowCount, numberOfItems, page))
						{
							//Add for paging
							messageTypes = _messageTypeManager.GetAll(numberOfItems, page, filter, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId);
						}
					}
					else
					{
						rowCount = _messageTypeManager.CountAllActive(filter, customMetaDataFilters, componentTypeCategory, componentTypeId);
						unfilteredRowCount = UnfilteredCount(false, filter, rowCount);
						if (Gallerel.WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(rowCount, numberOfItems, page))
						{
							//Add for paging
							messageTypes = _messageTypeManager.GetAllActive(numberOfItems, page, filter, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId);
						}

					}

					// Custom fields are added only on request, stylesheets never in list output,
					// and metadata only when no custom metadata filters were supplied.
					ModifyMessageTypesBeforeReturn(messageTypes, includeCustomFields, false, customMetaDataFilters == null || customMetaDataFilters.Count == 0);

					// The unfiltered total travels as an extra X-Unfiltered-Number-Of-Items entry
					// alongside the page, built from the same counts as the Pagination.
					return ApiCollectionHelper.GetOkApiCollection(HttpContext, messageTypes.ToList(), new Pagination(rowCount, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredRowCount.ToString() } });
				}, DateTimeOffset.UtcNow.AddSeconds(10));
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				// Any failure inside the factory or key building lands here. The exception is
				// wrapped into a 500 ApiCollection, and the same text is written to the log
				// together with the request URI.
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Message Types", ex);

				_logger.LogError(ex, "Uri: '{MessageTypes_List_RequestUri}', {MessageTypes_List_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}

		/// <summary>
		/// Gets a MessageType
		/// </summary>
		/// <returns>Returns a MessageType based on Id</returns>
		/// <response code="200">Returns the MessageType</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="404">Not found</response>
		/// <response code="500">Internal Server Error</response>
		[Route("{id:int}")]
		[ProducesResponseType<MessageType>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(404)]
		[ProducesResponseType<Error>(500)]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public ActionResult<ApiCollection> Get(int id, bool includeSearchFields = false, bool includeStylesheets = false)
		{
			// GetById can yield null for an unknown id. It is the CacheSafeCopy result, not the
			// manager's object, that the steps below modify.
			var messageType = _messageTypeManager.GetById(id).CacheSafeCopy();

			if (messageType == null)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Message Type with Id '{id}' does not match with any of the existing Message Types");
				return NotFound(apiCollection);
			}

			// A single item always gets custom fields and custom metadata. Stylesheets are loaded
			// only when the caller asks for them.
			ModifyMessageTypesBeforeReturn(messageType, true, includeStylesheets, true);

			if (includeSearchFields)
			{
				// Search fields are loaded with the same true flag that the SearchFields action
				// passes before it removes deleted entries, and no such removal happens here.
				// MessageTypeId.Value assumes the loaded item carries an id.
				messageType.SearchFields = _searchFieldManager.GetAllByMessageType(messageType.MessageTypeId.Value, true).ToList();
			}

			var returnApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageType);

			return Ok(returnApiCollection);
		}

		/// <summary>
		/// Returns a list of MessageTypes with light version
		/// </summary>
		/// <returns>A collection of MessageType</returns>
		/// <response code="200">Returns a list of MessageTypes with light version</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="404">Not found</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<IEnumerable<MessageType>>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(404)]
		[ProducesResponseType<Error>(500)]
		[Route("GetByMessageTypeIds")]
		[ActionName("GetByMessageTypeIds")]
		[HttpGet]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> GetByMessageTypeIds([FromQuery] List<int> messageTypeIds, bool includeDeleted = false)
		{
			try
			{
				// Unlike Get and List, these light objects skip ModifyMessageTypesBeforeReturn. No
				// custom data is attached and no fields are changed by permission.
				List<MessageType> messageTypes = _messageTypeManager.GetLightByMessageTypeIds(messageTypeIds, includeDeleted);
				// The whole result is presented as one page sized to its own count. For example,
				// three found items give Pagination(3, 1, 3), and none gives Pagination(0, 1, 0).
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageTypes, new Pagination(messageTypes.Count(), 1, messageTypes.Count()));
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get MessageTypes", ex);

				_logger.LogError(ex, "Uri: '{MessageTypesController_GetByMessageTypeIds_RequestUri}', {MessageTypesController_GetByMessageTypeIds_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}

		/// <summary>
		/// Returns a list of MessageTypes filtered on name.
		/// </summary>
		/// <returns>A collection of MessageType</returns>
		/// <response code="200">Returns a list of MessageTypes with light version</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="404">Not found</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<IEnumerable<MessageType>>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(404)]
		[ProducesResponseType<Error>(500)]
		[Route("PreviewMessageTypesForStylesheet")]
		[ActionName("PreviewMessageTypesForStylesheet")]
		[HttpPost]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> PreviewMessageTypesForStylesheet([FromBody] List<string> messageTypeNames, bool includeDeleted = false)
		{
			try
			{
				// Names come from the request body and the matching is done by the manager. As in
				// GetByMessageTypeIds, the result is one page whose size equals its count.
				List<MessageType> messageTypes = _messageTypeManager.PreviewMessageTypesForStylesheet(messageTypeNames, includeDeleted);
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageTypes, new Pagination(messageTypes.Count(), 1, messageTypes.Count()));
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get MessageTypes", ex);

				_logger.LogError(ex, "Uri: '{MessageTypesController_GetByMessageTypeIds_RequestUri}', {MessageTypesController_GetByMessageTypeIds_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}
		/// <summary>
		/// Gets a MessageType by Name
		/// </summary>
		/// <returns>Returns a MessageType</returns>
		/// <response code="200">Returns the MessageType</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="404">Not found</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<MessageType>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(404)]
		[ProducesResponseType<Error>(500)]
		[Route("GetByName")]
		[ActionName("GetByName")]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public ActionResult<ApiCollection> GetByName(string name)
		{
			// The name is passed to the manager as given, and may be null when the query omits it.
			// A null result becomes a 404 that quotes the name.
			var messageType = _messageTypeManager.GetByName(name).CacheSafeCopy();

			if (messageType == null)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(404, "Not Found, The provided Message Type with name '" + name + "' does not match with any of the existing Message Types");
				return NotFound(apiCollection);
			}

			// Enrichment matches Get, with custom fields and metadata included, except that
			// stylesheets are never loaded here.
			ModifyMessageTypesBeforeReturn(messageType, true, false, true);

			var returnApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageType);

			return Ok(returnApiCollection);
		}

		/// <summary>
		/// Edits (overwrites) a MessageType
		/// </summary>
		/// <returns>Returns the updated MessageType</returns>
		/// <response code="200">Returns the MessageType</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="400">Bad Request</response>
		/// <response code="404">Not found</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<MessageType>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(400)]
		[ProducesResponseType<Error>(404)]
		[ProducesResponseType<Error>(500)]
		[Route("{id:int}")]
		[HttpPut]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public ActionResult<ApiCollection> Edit(int id, MessageType data)
		{
			try
			{
				// The stored item is looked up first, so an unknown id gives 404 even when the
				// body would also fail validation. The stored name is needed below for the rename
				// check.
				var messageType = _messageTypeManager.GetById(id);
				if (messageType == null)
				{
					var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Message Type with Id '{id}' does not match with any of the existing Message Types");
					return NotFound(notFoundApiCollection);
				}
				// The route id always overrides any id in the body, so the save targets the item
				// that was checked above.
				data.MessageTypeId = id;

				// ValidateItem returns the list that every later check appends to. One 400
				// response therefore reports all input problems together rather than only the
				// first one.
				var errors = Gallerel.WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

				// The item with id 0 must keep the name Unknown. Any other name for it, as judged
				// by Strings.Compare, adds an error and blocks the save.
				if (id == 0 && !Gallerel.Libraries.Common.Generic.Strings.Compare(data.Name, "Unknown"))
				{
					errors.Add(new Error { Title = "Message Type name", Message = "The default Message Type with id 0 must have the name Unknown" });
				}

				var nameIsAvailable = false;
				// Keeping the current name, ignoring case under the current culture, skips the
				// lookup so an item never collides with itself. For example, stored Orders and
				// submitted orders count as available, while a rename to Invoices asks the
				// manager.
				if (String.Compare(messageType.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					nameIsAvailable = true;
				}
				else
				{
					nameIsAvailable = _messageTypeManager.IsNameAvailable(data.Name);
				}

				if (nameIsAvailable == false)
				{
					errors.Add(new Error { Title = "Message Type name", Message = "The name of the Message Type is already in use" });
				}
				// Encoding-type problems are appended to the same error list rather than returned
				// separately.
				Gallerel.WebAPICore.Helpers.ValidationHelper.ValidateMessageEncodingType(data.MessageEncodingType, errors);

				if (errors.Count > 0)
				{
					var errorcollections = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
					return BadRequest(errorcollections);
				}

				//Id of the user
				var userId = SequentialGuid.NewSequentialGuid();

				// The object returned by Save, not the submitted body, is what gets enriched and
				// returned, so stored values appear in the response.
				messageType = _messageTypeManager.Save(data, userId).CacheSafeCopy();

				InvalidateListCache();

				// After a save, the response carries custom fields, stylesheets and metadata, the
				// same full set that Add returns.
				ModifyMessageTypesBeforeReturn(messageType, true, true, true);

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageType);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				// The message names the route id, so the logged error and the 500 body both show
				// which item failed to update.
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to update Message Type with Id: {id}", ex);

				_logger.LogError(ex, "Uri: '{MessageTypes_Edit_RequestUri}', {MessageTypes_Edit_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}

		/// <summary>
		/// Model for EditRetentions method input.
		/// </summary>
		public class MessageTypesRetentionsModel
		{
			#region Public Properties

			public List<int> MessageTypeIds { get; set; }

			/// <summary>
			/// Each retention value is nullable, and null means no value was sent. EditRetentions
			/// checks how these values relate to each other and passes them to SaveRetentions
			/// unchanged.
			/// </summary>
			public int? DaysToKeepEvents { get; set; }

			public int? DaysToKeepContext { get; set; }

			public int? DaysToKeepBodies { get; set; }

			#endregion
		}
		/// <summary>
		/// Edits (overwrites) retentions for a list of Message Types
		/// </summary>
		/// <returns>Ids of the updated Message Types</returns>
		/// <response code="200">List of updated Ids of Message Types</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="400">Bad Request</response>
		/// <response code="404">Not found</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<List<int>>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(400)]
		[ProducesResponseType<Error>(404)]
		[ProducesResponseType<Error>(500)]
		[Route("EditRetentions")]
		[HttpPut]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public ActionResult<ApiCollection> EditRetentions(MessageTypesRetentionsModel messageTypesRetention)
		{
			// A missing body leaves messageTypesRetention null. Reading its properties then throws
			// inside this try, so the caller gets a 500 rather than a 400.
			try
			{
				var errors = new List<Error>();

				var messageTypeIds = messageTypesRetention.MessageTypeIds;
				var daysToKeepEvents = messageTypesRetention.DaysToKeepEvents;
				var daysToKeepContext = messageTypesRetention.DaysToKeepContext;
				var daysToKeepBodies = messageTypesRetention.DaysToKeepBodies;

				// A null list and an empty list are both rejected with the same ids error.
				if (messageTypeIds == null || messageTypeIds.Count() == 0)
				{
					errors.Add(new Error { Title = "ids", Message = "At least one message type id must be specified" });
				}
				// Zero and negative day counts are rejected for each of the three values. A null
				// value skips its own range check.
				if (daysToKeepEvents != null && daysToKeepEvents <= 0)
				{
					errors.Add(new Error { Title = "daysToKeepEvents", Message = "daysToKeepEvents must be greater than zero" });
				}
				if (daysToKeepBodies != null && daysToKeepBodies <= 0)
				{
					errors.Add(new Error { Title = "daysToKeepBodies", Message = "daysToKeepBodies must be greater than zero" });
				}
				// Bodies may not outlive events, and setting bodies requires events to be set too.
				// For example, events 30 with bodies 60 fails, events 30 with bodies 30 passes,
				// and bodies 10 with no events fails.
				if (daysToKeepBodies != null && (daysToKeepEvents == null || daysToKeepBodies > daysToKeepEvents))
				{
					errors.Add(new Error { Title = "daysToKeepBodies", Message = "daysToKeepBodies must not be greater than daysToKeepEvents" });
				}
				if (daysToKeepContext != null && daysToKeepContext <= 0)
				{
					errors.Add(new Error { Title = "daysToKeepContext", Message = "daysToKeepContext must be greater than zero" });
				}
				// Context follows the same rule as bodies: it must be no greater than events and
				// needs events to be present. A request with only events set, or with nothing set,
				// passes these checks.
				if (daysToKeepContext != null && (daysToKeepEvents == null || daysToKeepContext > daysToKeepEvents))
				{
					errors.Add(new Error { Title = "daysToKeepContext", Message = "daysToKeepContext must not be greater than daysToKeepEvents" });
				}

				// All range and ordering errors gathered above are reported together in a single
				// 400 response.
				if (errors.Count > 0)
				{
					var errorcollections = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
					return BadRequest(errorcollections);
				}

				//Id of the user
				var userId = SequentialGuid.NewSequentialGuid();

				// The manager takes an array and returns the ids it actually edited. Those
				// returned ids, not the requested ones, are sent back to the caller.
				var editedMessageTypeIds = _messageTypeManager.SaveRetentions(messageTypeIds.ToArray(), daysToKeepEvents, daysToKeepContext, daysToKeepBodies, userId);

				InvalidateListCache();

				// The edited ids are wrapped in a single Item whose Data is the whole id list,
				// with Href set to this request's URI.
				var collection = new Collection
				{
					Items = new List<Item> { new() { Data = editedMessageTypeIds } },
					Href = HttpContext.GetRequestUri()
				};

				var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to update Message Type Retentions", ex);

				_logger.LogError(ex, "Uri: '{MessageTypes_EditRetentions_RequestUri}', {MessageTypes_EditRetentions_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}
		/// <summary>
		/// Gets a sub collection of LogPoints for a MessageType
		/// </summary>
		/// <returns>A array of LogPoints</returns>
		/// <response code="200">Returns the LogPoint</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="404">Not found</response>
		/// <response code="500">Internal Server Error</response>
		[Route("{id:int}/LogPoints")]
		[ProducesResponseType<IEnumerable<LogPoint>>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(500)]
		[ProducesResponseType<Error>(503)]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public ActionResult<ApiCollection> LogPoints(int id, [FromQuery] LogPointsQueryDto query = null)
		{
			try
			{
				// When no query values bind, a default LogPointsQueryDto is used, and its Page and
				// NumberOfItems also feed the Pagination below.
				query ??= new LogPointsQueryDto();

				// The first argument is null and the route id goes in the second place. The out
				// count is the total that the Pagination reports, separate from the returned page.
				var logPoints = _logPointManager.GetByEndPointIdOrMessageTypeId(null, id, query.ToLogPointsQuery(), out var count);

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, logPoints, new Pagination(count, query.Page, query.NumberOfItems));
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get Log Points for Message type with Id: {id}", ex);

				_logger.LogError(ex, "Uri: '{MessageTypes_LogPoints_RequestUri}', {MessageTypes_LogPoints_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}
		/// <summary>
		/// Gets a graph based on metric values
		/// </summary>
		/// <returns>A BarChart</returns>
		/// <response code="200">Returns the BarChart</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="500">Internal Server Error</response>
		[Route("Graph")]
		[ProducesResponseType(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(404)]
		[ProducesResponseType<Error>(500)]
		[HttpGet]
		[ActionName("Graph")]
		[Authorize(Policy = "Authenticated")]
		public ActionResult<ApiCollection> Graph(string metricIds, MetricIntervalTypes metricIntervalType, GraphType graphType = GraphType.bar, string options = null)
		{
			try
			{
				GraphOptionsModel graphOptions;
				// Without options, or without a TimeRange inside them, the chart label uses
				// monthly.
				var timeRangeType = "monthly";
				DateTimeRange dateTimeRange = null;

				if (!string.IsNullOrWhiteSpace(options))
				{

					// Options arrive as a JSON string in the query. Malformed JSON throws here and
					// ends in the 500 branch.
					graphOptions = JsonConvert.DeserializeObject<GraphOptionsModel>(options);

					// A custom range needs both dates. If only one is given, it is ignored and the
					// current-month default below applies.
					if (!string.IsNullOrWhiteSpace(graphOptions.StartDate) && !string.IsNullOrWhiteSpace(graphOptions.EndDate))
					{
						// DateTime.Parse uses the current culture. ToUniversalTime treats text
						// without an offset as local time before converting it to UTC.
						dateTimeRange = new DateTimeRange(DateTime.Parse(graphOptions.StartDate).ToUniversalTime(), DateTime.Parse(graphOptions.EndDate).ToUniversalTime());
					}


					if (!string.IsNullOrWhiteSpace(graphOptions.TimeRange))
					{
						timeRangeType = graphOptions.TimeRange;
					}
				}

				// The comma-style id string is parsed into metric objects, and any parse problems
				// are collected in the out error list rather than thrown.
				var metrics = Gallerel.WebAPICore.Helper.MetricsHelper.GetMetrics(metricIds, out List<Error> errors);

				if (dateTimeRange == null)
				{
					// The default range runs from day 1 to the last day of the current month in
					// server local time. For a 30-day month this is day 1 to day 30, with both
					// bounds at midnight.
					DateTime today = DateTime.Now;
					dateTimeRange = new DateTimeRange(new DateTime(today.Year, today.Month, 1), new DateTime(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month)));
				}

				// The metric list is replaced by the manager's result for the chosen interval and
				// range. The log-point lookup that follows uses these returned metrics.
				metrics = _metricManager.GetMetricValues(metrics, metricIntervalType, dateTimeRange);

				var logPoints = _logPointManager.GetByMetrics(metrics);

				// Parse errors from GetMetrics are checked only after values and log points have
				// been fetched, so those fetches run even for a request that ends in 400.
				if (errors.Count > 0)
				{
					var errorcollections = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
					return BadRequest(errorcollections);
				}

				// The chart title is fixed to Number of events. Only the graph type and time-range
				// label come from the caller.
				var request = new GraphAction
				{
					GraphType = graphType,
					Options = new GraphOptions { Name = "Number of events", TimeRange = timeRangeType }
				};

				// Log points are tied to message types through
				// ConfigItemTypes.LogPointMessageType, which keeps the chart's series at
				// message-type level.
				var response = Gallerel.WebAPICore.Helper.MetricsHelper.GetLogPointMetrics(metrics, logPoints, request, ConfigItemTypes.LogPointMessageType, metricIntervalType, dateTimeRange);

				// The helper's result is cast to the bar date-time response type. A different
				// runtime type would throw InvalidCastException and end in the 500 branch.
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, (GraphBarDateTimeResponse)response);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Log Points", ex);

				_logger.LogError(ex, "Uri: '{MessageTypes_Graph_RequestUri}', {MessageTypes_Graph_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}

		/// <summary>
		/// Reindexes provided MessageType
		/// </summary>
		/// <response code="200">Reindexing was successful</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="500">Internal Server Error</response>
		/// <response code="503">If the Logging Service is not running</response>
		[Route("{id:int}/Reindex")]
		[ProducesResponseType(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(500)]
		[ProducesResponseType<Error>(503)]
		[HttpPost]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public async Task<ActionResult<ApiCollection>> ReindexId(int id)
		{
			try
			{
				// A one-element list holding only the route id is built, so single and batch
				// reindexing share Reindex_Internal.
				return await Reindex_Internal([new MessageType { MessageTypeId = id }]);
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to reindex messages with MessageTypeId: {id}", ex);

				_logger.LogError(ex, "Uri: '{MessageTypes_ReindexId_RequestUri}', {MessageTypes_ReindexId_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}

		/// <summary>
		/// Reindexes messages for a list of MessageTypes
		/// </summary>
		/// <param name="messageTypes">List of MessageTypes to perform reindexing on.</param>
		/// <response code="200">Reindexing was successful</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="500">Internal Server Error</response>
		/// <response code="503">If the Logging Service is not running</response>
		[Route("Reindex")]
		[ProducesResponseType(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(500)]
		[ProducesResponseType<Error>(503)]
		[HttpPost]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public async Task<ActionResult<ApiCollection>> Reindex([FromBody] List<MessageType> messageTypes)
		{
			try
			{
				// The body list is forwarded as received. Any exception from Reindex_Internal is
				// turned into a 500 here.
				return await Reindex_Internal(messageTypes);
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to reindex messages with MessageTypeIds from specified list", ex);

				_logger.LogError(ex, "Uri: '{MessageTypes_Reindex_RequestUri}', {MessageTypes_Reindex_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}

		/// <summary>
		/// Adds a new MessageType
		/// </summary>
		/// <returns>Returns the added MessageType</returns>
		/// <response code="201">Returns the MessageType</response>
		/// <response code="400">Bad Request</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="500">Internal Server Error</response>
		[Route("")]
		[ActionName("Add")]
		[ProducesResponseType<MessageType>(201)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(400)]
		[ProducesResponseType<Error>(500)]
		[HttpPost]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public ActionResult<ApiCollection> Add(MessageType data)
		{
			try
			{
				// Validation errors, a taken name and encoding errors are gathered into one list.
				// There is no id check, because the manager's Save assigns the stored item.
				var errors = Gallerel.WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

				// Add asks the manager without exemption, because unlike Edit there is no existing
				// name to compare against.
				if (_messageTypeManager.IsNameAvailable(data.Name) == false)
				{
					errors.Add(new Error { Title = "Message Type name", Message = "The name '" + data.Name + "' is already in use" });
				}
				Gallerel.WebAPICore.Helpers.ValidationHelper.ValidateMessageEncodingType(data.MessageEncodingType, errors);

				if (errors.Count > 0)
				{
					var errorcollections = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
					return BadRequest(errorcollections);
				}

				//Id of the user
				var userId = SequentialGuid.NewSequentialGuid();

				// The object returned by Save is what gets enriched and returned, so generated
				// values such as the new id appear in the response.
				var messageType = _messageTypeManager.Save(data, userId).CacheSafeCopy();

				InvalidateListCache();

				ModifyMessageTypesBeforeReturn(messageType, true, true, true);

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, messageType);

				// The Location header reuses the collection's Href, and the status is 201 rather
				// than 200.
				return Created(apiCollection.Collection.Href, apiCollection);
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to add Message Type", ex);

				_logger.LogError(ex, "Uri: '{MessageTypes_Add_RequestUri}', {MessageTypes_Add_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}

		/// <summary>
		/// Restore a MessageType by identifier.
		/// </summary>
		/// <response code="200">MessageType has been restored</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<bool>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(500)]
		[Route("{id:int}/Restore")]
		[HttpPut]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public ActionResult<ApiCollection> Restore(int id)
		{

			try
			{
				// The value from SequentialGuid is passed to the manager as the acting user id,
				// the same way in every write action here.
				var userId = SequentialGuid.NewSequentialGuid();

				// Only the id is set on the object passed to Restore. Exceptions from the manager
				// are caught below and returned as a 500.
				_messageTypeManager.Restore(new MessageType { MessageTypeId = id }, userId);

				InvalidateListCache();

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Ok.ToString());

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to restore Message Type with Id: {id}", ex);

				_logger.LogError(ex, "Uri: '{MessageTypes_Restore_RequestUri}', {MessageTypes_Restore_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}

		/// <summary>
		/// Restore a batch of MessageTypes by list of identifiers.
		/// </summary>
		/// <response code="200">MessageTypes has been restored</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<bool>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(500)]
		[Route("Restore/Batch")]
		[HttpPut]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public ActionResult<ApiCollection> RestoreBatch(List<int> ids)
		{

			// One id value is generated and shared by every restore in the batch.
			var userId = SequentialGuid.NewSequentialGuid();

			List<string> status = new List<string>();
			// Statuses are added in request order, one per id, so the client matches results by
			// position.
			foreach (var id in ids)
			{
				try
				{
					_messageTypeManager.Restore(new MessageType { MessageTypeId = id }, userId);
					status.Add(ActionStatus.Ok.ToString());
				}
				catch
				{
					// A failure on one id is recorded as Fail and the loop continues with the next
					// id. The exception itself is neither logged nor returned.
					status.Add("Fail");
				}
			}

			// The list cache is invalidated after the loop even when every restore failed.
			InvalidateListCache();

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, status);

			return Ok(apiCollection);
		}

		/// <summary>
		/// Delete a MessageType by identifier.
		/// </summary>
		/// <response code="200">MessageType has been deleted</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<bool>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(500)]
		[Route("{id:int}")]
		[HttpDelete]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public ActionResult<ApiCollection> Delete(int id)
		{
			var userId = SequentialGuid.NewSequentialGuid();

			// Soft delete by id only. This action has no try/catch, so exceptions from the manager
			// are not turned into an ApiCollection here.
			_messageTypeManager.Delete(new MessageType { MessageTypeId = id }, userId);

			InvalidateListCache();

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());

			return Ok(apiCollection);
		}

		/// <summary>
		/// Delete a batch of MessageTypes by list of identifiers.
		/// </summary>
		/// <response code="200">MessageTypes has been deleted</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<bool>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(500)]
		[Route("Delete/Batch")]
		[HttpPost]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public ActionResult<ApiCollection> DeleteBatch([FromBody] DeleteListOfIdsRequest request)
		{
			var userId = SequentialGuid.NewSequentialGuid();

			List<string> status = new List<string>();
			// As in RestoreBatch, each id gets Deleted or Fail in request order, and one failure
			// does not stop the rest.
			foreach (var id in request.Ids)
			{
				try
				{
					_messageTypeManager.Delete(new MessageType { MessageTypeId = id }, userId);
					status.Add(ActionStatus.Deleted.ToString());
				}
				catch
				{
					status.Add("Fail");
				}
			}

			InvalidateListCache();

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, status);

			return Ok(apiCollection);
		}

		/// <summary>
		/// Permanently deletes a batch of MessageTypes by list of identifiers.
		/// Each id is either deleted or listed with a reason why it cannot be deleted.
		/// </summary>
		/// <returns>One status per requested id, in the same order as the request.</returns>
		/// <response code="200">The batch has been processed</response>
		/// <response code="400">No ids were given</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<ApiCollection>(200)]
		[ProducesResponseType<Error>(400)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(500)]
		[Route("HardDelete/Batch")]
		[HttpPost]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> HardDeleteBatch([FromBody] IdListRequestDto request)
		{
			// A missing body and an empty id list both give 400 before the manager is called.
			var ids = request?.Ids;
			if (ids == null || ids.Count == 0)
			{
				return BadRequest(ApiCollectionHelper.GetApiCollection(400, "No Message Type ids were given."));
			}

			try
			{
				// The manager returns only the ids it refused, each with a reason, and they are
				// keyed by id. A duplicate id among the refusals would make ToDictionary throw and
				// lead to a 500.
				var refusals = _messageTypeManager.HardDelete(ids, SequentialGuid.NewSequentialGuid())
					.ToDictionary(r => r.Id, r => r.Reason);

				// The result has one status per requested id, in request order. For example, ids
				// 4, 7, 9 with a refusal only for 7 give Deleted, the reason for 7, Deleted, and a
				// repeated id yields a repeated status.
				var status = ids
					.Select(id => refusals.TryGetValue(id, out var reason) ? reason : ActionStatus.Deleted.ToString())
					.ToList();

				// The cache is invalidated after any processed batch, even one where every id was
				// refused.
				InvalidateListCache();

				return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, status));
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Permanently delete Message Types", ex);

				_logger.LogError(ex, "Uri: '{MessageTypes_HardDeleteBatch_RequestUri}', {MessageTypes_HardDeleteBatch_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}

		/// <summary>
		/// Returns a list of SearchFields (or restricted ones)
		/// </summary>
		/// <returns>A collection of SearchField</returns>
		/// <response code="200">Returns a list of SearchFields</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="404">Not found</response>
		/// <response code="500">Internal Server Error</response>
		[Route("{id:int}/SearchFields")]
		[ProducesResponseType<IEnumerable<SearchField>>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(500)]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public ActionResult<ApiCollection> SearchFields(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", bool includeAllSearchFieldExpressions = false)
		{
			try
			{
				// Filtering and paging happen in memory after the manager returns every search
				// field of the message type.
				var rowCount = 0;

				//Get all SearchFields for the specified MessageType, including deleted ones
				var searchFields = _searchFieldManager.GetAllByMessageType(id, true);

				//Filter out deleted SearchFields unless requested
				if (includeDeleted != true)
				{
					// Only an explicit true keeps deleted entries. Null and false both remove
					// them.
					searchFields = searchFields.Where(x => !x.IsDeleted);
				}

				if (!string.IsNullOrWhiteSpace(filter))
				{
					// The filter matches text in either Name or Description, ignoring case, with
					// an ordinal comparison.
					searchFields = searchFields.Where(x => x.Name.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0 || x.Description.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);
				}

				// The total is counted after filtering but before paging, so Pagination reports
				// all matching fields, not only the page.
				rowCount = searchFields.Count();

				if (numberOfItems > 0)
				{
					// Page values below 1 are treated as 1. For example, page 3 with 25 items
					// skips 50 and takes 25, and a numberOfItems of zero or less returns every
					// match.
					searchFields = searchFields.Skip((Math.Max(page, 1) - 1) * numberOfItems).Take(numberOfItems);
				}

				if (includeAllSearchFieldExpressions)
				{
					foreach (var item in searchFields)
					{
						// Expressions are fetched with one GetById call for each item on the
						// current page, because the list call does not fill them.
						item.SearchFieldExpressions = _searchFieldManager.GetById(item.SearchFieldId.Value).SearchFieldExpressions;
					}
				}

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, searchFields.ToList(), new Pagination(rowCount, page, numberOfItems));
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Search Fields", ex);

				_logger.LogError(ex, "Uri: '{MessageTypes_SearchFields_RequestUri}', {MessageTypes_SearchFields_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}

		/// <summary>Checks if the provided name is available for MessageType</summary>
		/// <returns>True if available, else false</returns>
		/// <response code="200">Returns status of name. True if available, else false</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="400">Bad Request</response>
		/// <response code="500">Internal Server Error</response>
		[HttpGet]
		[Route("IsNameAvailable")]
		[Route("{id:int}/IsNameAvailable")]
		[ProducesResponseType<bool>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(400)]
		[ProducesResponseType<Error>(500)]
		[ActionName("IsNameAvailable")]
		public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
		{
			try
			{
				// Both null and empty names are rejected with 400 before any lookup.
				if (name == null || name.Length == 0)
				{
					var errorApiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, The parameter 'name' must be specified");
					return BadRequest(errorApiCollection);
				}

				var name_is_available = false;

				// With an id, the name may match that item's own name. An unknown id gives 404
				// rather than a plain availability answer.
				if (id != null)
				{
					var messageType = _messageTypeManager.GetById(id.Value);

					if (messageType == null)
					{
						var errorApiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Message Type with Id '{id}' does not match with any of the existing Message Types");
						return NotFound(errorApiCollection);
					}
					// Comparison ignores case under the current culture. For example, id 5 named
					// Orders asked about orders answers true without a manager lookup.
					if (String.Compare(messageType.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						name_is_available = true;
					}
				}

				// Whenever the item's own name did not match, or no id was given, the manager
				// decides availability.
				if (name_is_available == false)
				{
					name_is_available = _messageTypeManager.IsNameAvailable(name);
				}

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, name_is_available);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to check if the name ('" + name + "') for Message Type is available", ex);

				_logger.LogError(ex, "Uri: '{MessageTypes_IsNameAvailable_RequestUri}', {MessageTypes_IsNameAvailable_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}
		/// <summary>
		/// Gets a list of N MessageTypes per month
		/// </summary>
		/// <returns>List of MessageTypes</returns>
		/// <response code="200">Returns a collection</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="404">Not found</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<IEnumerable<int>>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(404)]
		[ProducesResponseType<Error>(500)]
		[Route("MessageTypesPerMonth")]
		[ActionName("MessageTypesPerMonth")]
		[HttpGet]
		[Authorize(Policy = "Authenticated")]
		public ActionResult<ApiCollection> WidgetMessageTypesPerMonth(DateTime fromDate, DateTime? toDate = null)
		{
			// The manager's GetAll method is passed as a delegate, so the widget service chooses
			// when to call it and how to group the result by month from fromDate.
			var collection = _widgetService.WidgetPerMonth(_messageTypeManager.GetAll, HttpContext, CustomMetaDataRepositoryTypes.MessageType, fromDate, toDate);
			var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

			return Ok(apiCollection);
		}

		/// <summary>
		/// Gets a collection of N TransportContracts for a MessageType
		/// </summary>
		/// <returns>A collection of TransportContract</returns>
		/// <response code="200">Returns a collection</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="404">Not found</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<IEnumerable<int>>(200)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(404)]
		[ProducesResponseType<Error>(500)]
		[Route("{id:int}/TransportContracts")]
		[ActionName("TransportContracts")]
		[HttpGet]
		[Authorize(Policy = "Authenticated")]
		public ActionResult<ApiCollection> TransportContract(int id)
		{
			// -1 is passed as the second id, as given. Only the message-type id comes from the
			// route.
			var transportContracts = _transportContractManager.GetByMessageTypeIdAndEndPointId(id, -1);

			// All three Pagination values are -1 here, so the response does not describe a page or
			// a total.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, transportContracts, new Pagination(-1, -1, -1));

			return Ok(apiCollection);
		}

		/// <summary>
		/// Gets a collection of Custom Meta Data.
		/// </summary>
		/// <returns>A collection of Custom Meta Data</returns>
		/// <response code="200">Returns a collection</response>
		/// <response code="401">If the Api User is not authorized</response>
		/// <response code="500">Internal Server Error</response>
		[ProducesResponseType<CustomMetaData>(201)]
		[ProducesResponseType<Error>(401)]
		[ProducesResponseType<Error>(500)]
		[ActionName("CustomMetaDatas")]
		[Route("CustomMetaDatas")]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
		public virtual ActionResult<ApiCollection> CustomMetaDatas()
		{
			try
			{
				// Definitions are loaded for the MessageType repository type as a whole, not for a
				// single message type.
				var customMetaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.MessageType);

				// Only the count is real in this Pagination. Page and size are -1, and the whole
				// list is returned in one response.
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaDatas, new Pagination(customMetaDatas.Count, -1, -1));
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not load Custom Meta Datas", ex);

				_logger.LogError(ex, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));

				return StatusCode(500, errorApiCollection);
			}
		}

		/// <summary>
		/// Shared by ReindexId and Reindex. It locates the logging service from a system parameter,
		/// writes a start audit, checks that the service is alive, and then forwards the list.
		/// Depending on the outcome it returns the service's own answer, a 500, or a 503.
		/// </summary>
		private async Task<ActionResult<ApiCollection>> Reindex_Internal(List<MessageType> messageTypes)
		{
			// The artifacts path parameter holds JSON from which the logging-service artifact is
			// read. Its location feeds the connection manager created next.
			var artifact = _systemParameterManager.GetByKey(SystemParameterKeys.ProductArtifactsPath).Value.GetArtifactFromJsonString(ArtifactTypes.LoggingService);

			// The connection manager is built per call from the injected IHttpClientFactory, so
			// HTTP client lifetime is handled by that factory.
			var apiConnectionLogging = new ApiConnectionManagerCore(_httpClientFactory, artifact);

			// The caller's remote IP is part of the audit text, and null becomes empty through the
			// null-conditional. Both audits below share this helper and its CorrelationId, so the
			// two entries can be linked.
			var logAuditHelper = new LogAuditHelper("Web API", "MessageTypesController Reindex", "IP-address: " + HttpContext.Connection.RemoteIpAddress?.ToString())
			{
				CorrelationId = SequentialGuid.NewSequentialGuid()
			};
			// The timer starts before the first audit is written, so the audit entries' timing
			// covers the whole operation from this point on.
			logAuditHelper.StartTimer();

			var messageType = $"User started a reindex operation of {messageTypes.Count} Message Type(s)";
			// The start audit is written before the liveness check, so it is recorded even when
			// the service turns out to be down.
			_auditManager.Save(logAuditHelper.CreateLog(messageType, LogAuditStatus.Ok, LogAuditLevel.Information));

			//Call Gallerel Logging Service and ask for a re-index of message type(s)
			var isLoggingServiceAlive = await apiConnectionLogging.IsAlive();
			// A false from IsAlive skips the post entirely and leads to the 503 branch at the end.
			if (isLoggingServiceAlive == true)
			{
				// The unchanged list from the request is posted to the Reindex action of the
				// logging service.
				var response = await apiConnectionLogging.PostAction("Reindex", messageTypes);

				// An exception on the response is split three ways: no body, a body that parses as
				// an ApiCollection, and a body that does not parse.
				if (response.Exception != null)
				{
					//If problems and no content was returned
					if (response.Body == null)
					{
						var errorApiCollection = ApiCollectionHelper.GetApiCollection(500, "Missing response body, failed to reindex", response.Exception);
						_logger.LogError(response.Exception, "Uri: '{MessageTypes_Reindex_Internal_RequestUri}', {MessageTypes_Reindex_Internal_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(errorApiCollection));
						return StatusCode(500, errorApiCollection);
					}

					try
					{
						// A body that parses is forwarded unchanged with status 500, so the client
						// sees the logging service's own error details.
						var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
						return StatusCode(500, apiCollection);
					}
					catch (Exception ex)
					{
						// An unparsable body is written to the log as-is, and the client receives
						// only a generic 500 message.
						_logger.LogError(ex, $"There is a problem with the reindex operation. {response.Body}");
						var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Internal Server Error, There is a problem with the reindex operation, please review the diagnostics file for additional information");
						return StatusCode(500, apiCollection);
					}
				}
				else
				{
					//Write a separate audit for the re-index operation when it has finished
					_auditManager.Save(logAuditHelper.CreateLog($"Reindex operation of {messageTypes.Count} Message Type(s) was started by the Logging Service, which writes a Log Audit when it has finished", LogAuditStatus.Ok, LogAuditLevel.Information));

					// On success the service's ApiCollection is returned. Its Href is replaced
					// with this request's URI, so links point at this API rather than at the
					// logging service.
					var apiCollection = JsonConvert.DeserializeObject<ApiCollection>(response.Body);
					apiCollection.Collection.Href = HttpContext.GetRequestUri();

					return Ok(apiCollection);
				}
			}
			else
			{
				// 503 tells the client that the logging service, not this API, is unavailable. The
				// error is still logged together with the request URI.
				var apiCollection = ApiCollectionHelper.GetApiCollection(503, "Service Unavailable, The reindex operation can only be started when the Gallerel Logging Service is operational");
				_logger.LogError("Uri: '{MessageTypes_Reindex_Internal_RequestUri}', {MessageTypes_Reindex_Internal_ErrorMessage}", HttpExtensions.GetRequestUriString(HttpContext), ApiCollectionExtensions.GetErrorMessageForLog(apiCollection));
				return StatusCode(503, apiCollection);
			}
		}

		//The cache key embeds paging/filter/sort parameters, so every write invalidates all cached List result sets
		private void InvalidateListCache() => _cache.Invalidate(ListCacheKeyPrefix);

		/// <summary>
		/// Applied to every item that Get, GetByName, List, Edit and Add return. The flags choose
		/// which extra data SetCustomData loads, and includeStylesheets and includeCustomMetaDatas
		/// matter only when includeCustomFields is true.
		/// </summary>
		private void ModifyMessageTypesBeforeReturn(MessageType messageType, bool includeCustomFields = false, bool includeStylesheets = false, bool includeCustomMetaDatas = false)
		{
			if (includeCustomFields)
			{
				// Custom data is loaded before the permission check, so it is kept even for users
				// whose timing fields are blanked below.
				SetCustomData(messageType, includeStylesheets, includeCustomMetaDatas);
			}

			//Internal marker columns; never leaked in API output
			messageType.ResetMaxSeenSize = false;
			// Both reset flags are forced to false on every returned item, whatever the stored
			// value is.
			messageType.ResetMaxSeenRecentSize = false;

			//Users who can't view logs should not know when events arrived
			if (!Gallerel.Libraries.Model.Config.Permission.IsPermitted(_permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser), Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.QuickSearch))
			{
				// Permissions are looked up again for each item. Users without QuickSearch see
				// null dates and zero sizes instead of the stored event timing and size values.
				messageType.EventFirstSeen = null;
				messageType.EventLastSeen = null;
				messageType.MaxSeenSize = 0;
				messageType.MaxSeenRecentSize = 0;
				messageType.MaxSeenRecentDate = null;
				// Returning early also skips the size-limit test, so for these users
				// MaxSeenRecentSizeExceedsLimit stays as the manager loaded it.
				return;
			}

			//"Recent" body size test: message bodies that are too large are not processed by the
			//logging service. Compares against the configured cap (both in bytes).
			messageType.MaxSeenRecentSizeExceedsLimit = messageType.MaxSeenRecentSize > GetMessageProcessingMaxBodySize();
		}

		/// <summary>
		/// Reads the cached MessageProcessingMaxBodySize SystemParameter (megabytes) and returns it in bytes.
		/// Defaults to no limit when the parameter is missing or unparsable.
		/// </summary>
		private long GetMessageProcessingMaxBodySize()
		{
			// Cached under the system parameter key itself, which does not begin with
			// ListCacheKeyPrefix. It expires five minutes after creation, measured from
			// DateTimeOffset.Now.
			return _cache.GetOrAdd(SystemParameterKeys.MessageProcessingMaxBodySize, () =>
			{
				var parameter = _systemParameterManager.GetByKey(SystemParameterKeys.MessageProcessingMaxBodySize);

				// For example, a stored value of 5 gives 5 * 1024 * 1024 = 5242880 bytes. A recent
				// size of 6000000 then exceeds the limit, while a missing or non-numeric value
				// gives long.MaxValue, which no size exceeds.
				return parameter is not null && long.TryParse(parameter.Value, out var megabytes)
					? megabytes * 1024 * 1024	//The API surfaces bytes, so normalise here
					: long.MaxValue;
			}, DateTimeOffset.Now.AddMinutes(5));
		}

		/// <summary>
		/// The list overload applies the single-item version to each element with the same flags.
		/// An empty list makes no calls.
		/// </summary>
		private void ModifyMessageTypesBeforeReturn(IList<MessageType> messageTypes, bool includeCustomFields = false, bool includeStylesheets = false, bool includeCustomMetaDatas = false)
		{
			foreach (var item in messageTypes)
			{
				ModifyMessageTypesBeforeReturn(item, includeCustomFields, includeStylesheets, includeCustomMetaDatas);
			}
		}

		/// <summary>
		/// Returns the total without the text filter. With no filter it reuses the given count,
		/// which still reflects metadata and component-type restrictions; otherwise it calls the
		/// manager's count with no arguments. For example, filter ord with includeDeleted false
		/// returns CountAllActive().
		/// </summary>
		private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfItems)
		{
			if (String.IsNullOrEmpty(filter))
			{
				return totalNumberOfItems;
			}

			else if (includeDeleted)
			{
				return _messageTypeManager.CountAll();
			}

			else
			{
				return _messageTypeManager.CountAllActive();
			}
		}

		/// <summary>
		/// Every call loads custom fields, and the two flags add metadata and stylesheets.
		/// MessageTypeId.Value requires the item to carry an id.
		/// </summary>
		private void SetCustomData(MessageType messageType, bool includeStylesheets = false, bool includeCustomMetaDatas = false)
		{
			messageType.CustomFields = _customFieldManager.GetCustomFieldsByMessageTypeId(messageType.MessageTypeId.Value);

			if (includeCustomMetaDatas)
			{
				messageType.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByMessageTypeId(messageType.MessageTypeId.Value);
			}

			if (includeStylesheets)
			{
				// Stylesheets are read with false as the second argument and then materialised
				// with ToList, so the item holds a concrete list.
				messageType.Stylesheets = _stylesheetManager.GetAllForMessageTypeByKey(messageType.MessageTypeId.Value, false).ToList();
			}
		}

		/// <summary>
		/// Request with a list of Ids to delete
		/// </summary>
		public class DeleteListOfIdsRequest
		{
			/// <summary>
			/// Gets/Sets list of Id's to Delete
			/// </summary>
			public required List<int> Ids { get; set; }
		}
	}
}
