/*
 * Serves the HTTP API for endpoint records. It covers listing with filters and pages, reading,
 * adding, editing, restoring and deleting single records, batch permanent deletion, uniqueness
 * checks, log points, endpoint types, graph data, a per-month widget, transport contracts and
 * custom metadata definitions. Incoming values are validated and checked for uniqueness, then
 * passed to the injected managers. Endpoint results go through ModifyEndPointsBeforeReturn, which
 * may add related data and clears the event-seen timestamps when the current user lacks that
 * permission. ApiCollectionHelper wraps every response. Most actions catch exceptions, log them
 * with the request URI and answer 500 with an error collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Models.Generic.Metrics;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// The controller is routed under api/EndPoints. Because of ApiController, the framework binds
    /// the body and query values and rejects an invalid model state before an action runs. Every
    /// action returns an ApiCollection envelope, whether it succeeds or fails.
    /// </summary>
    [ApiController]
    [Route("api/EndPoints")]
    public class EndPointsController : ControllerBase
    {
        private readonly ILogger<EndPointsController> _logger;
        private readonly EndPointTypeManager _endPointTypeManager;
        private readonly EndPointManager _endPointManager;
        private readonly LogAgentManager _logAgentManager;
        private readonly CustomFieldManager _customFieldManager;
        private readonly ServiceManager _serviceManager;
        private readonly LogPointManager _logPointManager;
        private readonly CustomMetaDataManager _customMetaDataManager;
        private readonly MetricManager _metricManager;
        private readonly TransportContractManager _transportContractManager;
        private readonly CustomMetaDataService _customMetaDataService;
        private readonly WidgetService _widgetService;
        private readonly PermissionsService _permissionsService;
        /// <summary>
        /// Request-scoped settings; their Settings.CurrentUser is what every permission lookup in
        /// this controller is based on.
        /// </summary>
        private ScopedSettings _scopedSettings;
        /// <summary>
        /// Used only to turn the parsed custom metadata filters into text for the List cache key.
        /// </summary>
        private readonly CacheService _cacheService;
        /// <summary>
        /// Short-lived response cache, read and filled only by List.
        /// </summary>
        private readonly IAppCache _cache;

        internal static string RoutePrefix = "EndPoints";

        /// <summary>
        /// All dependencies arrive by injection. The connection-string options come as a snapshot,
        /// so the value is read when this controller instance is created.
        /// </summary>
        public EndPointsController(ILogger<EndPointsController> logger, EndPointTypeManager endPointTypeManager, EndPointManager endPointManager, LogAgentManager logAgentManager, CustomFieldManager customFieldManager, ServiceManager serviceManager, LogPointManager logPointManager, CustomMetaDataManager customMetaDataManager, MetricManager metricManager, TransportContractManager transportContractManager, CustomMetaDataService customMetaDataService, WidgetService widgetService, PermissionsService permissionsService, ScopedSettings scopedSettings, CacheService cacheService, IOptionsSnapshot<ConnectionStringsSettingsModel> connectionstringsSettingsModelSnapshot)
        {
            _logger = logger;
            _endPointTypeManager = endPointTypeManager;
            _endPointManager = endPointManager;
            _logAgentManager = logAgentManager;
            _customFieldManager = customFieldManager;
            _serviceManager = serviceManager;
            _logPointManager = logPointManager;
            _customMetaDataManager = customMetaDataManager;
            _metricManager = metricManager;
            _transportContractManager = transportContractManager;
            _customMetaDataService = customMetaDataService;
            _widgetService = widgetService;
            _permissionsService = permissionsService;
            _scopedSettings = scopedSettings;
            _cacheService = cacheService;

            string connectionString = connectionstringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString;
            // The underlying cache comes from CacheManager.Instance, looked up by the
            // configuration database connection string. Each controller instance gets a new
            // CachingService wrapper around whatever store GetCache returns.
            _cache = new CachingService(CacheManager.Instance.GetCache(connectionString));
        }

        /// <summary>
        /// Lists endpoints a page at a time. A page holds 25 items and starts at page 1 unless the
        /// query says otherwise. The response also carries an X-Unfiltered-Number-Of-Items header.
        /// Unknown type or log agent ids give 404, and whole results are cached for ten seconds per
        /// distinct set of inputs.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(IEnumerable<EndPoint>))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", Direction? direction = null, int? type = null, int? logAgent = null, bool includeCustomFields = false, string orderBy = null, string customMetaDataFiltersJson = null, string componentTypeCategory = null, int? componentTypeId = null)
        {
            try
            {
                // Parses the JSON text of custom metadata filters into the list that is used for
                // counting, for fetching and for the cache key.
                List<CustomMetaDataFilter> customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                List<Permission> currentUserPermissions = _permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser);
                // This flag is part of the cache key. Cached endpoints have already had their
                // event-seen timestamps cleared or kept for the user who filled the entry. Without
                // the flag, users with and without the permission would share one stripped or
                // unstripped result.
                bool eventSeenPermitted = Permission.IsPermitted(currentUserPermissions, PermissionObjectTypes.EndPointEventSeen, null);

                // string.Join turns null elements into empty text. With only the defaults and the
                // permission granted, the key is "True___25_1__False____X__", where X is the
                // metadata filter text. The key does not include the user, so users with the same
                // permission flag share entries.
                string cacheKey = string.Join("_", new string[]
                {
                    eventSeenPermitted.ToString(),
                    includeDeleted?.ToString(),
                    direction?.ToString(),
                    numberOfItems.ToString(),
                    page.ToString(),
                    filter,
                    includeCustomFields.ToString(),
                    orderBy,
                    type?.ToString(),
                    logAgent?.ToString(),
                    _cacheService.ToStringForCache(customMetaDataFilters),
                    componentTypeCategory,
                    componentTypeId?.ToString()
                });

                // The factory runs only when the key is missing or has expired. The entry expires
                // ten seconds after it is added. A 404 collection built inside the factory is
                // cached like a success, and is later detected through its Error property.
                ApiCollection apiCollection = _cache.GetOrAdd("EndPoints_List_" + cacheKey, () =>
                {
                    EndPointType endPointType = null;
                    // The endpoint type is resolved to a full object because the manager's count
                    // and fetch methods take the object, not the id.
                    if (type.HasValue)
                    {
                        endPointType = _endPointTypeManager.GetById(type.Value);
                        if (endPointType == null)
                        {
                            return ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided EndpointTypeId '{type.Value}' does not match with any of the existing Endpoint Types", (List<Error>)null);
                        }
                    }

                    LogAgent logAgentSource = null;
                    if (logAgent.HasValue)
                    {
                        logAgentSource = _logAgentManager.GetById(logAgent.Value);
                        if (logAgentSource == null)
                        {
                            return ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Log Agent Source id '{logAgent.Value}' does not match with any of the existing Log Agent Sources", (List<Error>)null);
                        }
                    }

                    List<EndPoint> endPoints = new List<EndPoint>();
                    int totalNumberOfItems;
                    int unfilteredNumberOfItems;
                    // UnfilteredCount only knows about filter, direction, type and log agent. When
                    // metadata, category or component type filters are set, the total still
                    // reflects them. In that case the unfiltered count must come from a fresh
                    // count with every filter null.
                    bool otherFilters = (customMetaDataFilters != null && customMetaDataFilters.Count > 0) || !string.IsNullOrEmpty(componentTypeCategory) || componentTypeId.HasValue;

                    // Only an explicit true includes deleted endpoints. Both null and false count
                    // and fetch active endpoints only.
                    if (includeDeleted.HasValue && includeDeleted.Value)
                    {
                        totalNumberOfItems = _endPointManager.CountAll(filter, direction, endPointType, logAgentSource, customMetaDataFilters, componentTypeCategory, componentTypeId);
                        // For example, if the text filter matches 3 of 40 endpoints, the total is
                        // 3 and the unfiltered count is 40.
                        unfilteredNumberOfItems = otherFilters
                            ? _endPointManager.CountAll(null, null, null, null, null, null, null)
                            : UnfilteredCount(true, filter, direction, endPointType, logAgentSource, totalNumberOfItems);
                        // Rows are fetched only when the helper accepts this total, page size and
                        // page. Otherwise the response has an empty list but still reports both
                        // counts.
                        if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                        {
                            endPoints = _endPointManager.GetAll(numberOfItems, page, filter, direction, endPointType, logAgentSource, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId).ToList();
                        }
                    }
                    else
                    {
                        totalNumberOfItems = _endPointManager.CountAllActive(filter, direction, endPointType, logAgentSource, customMetaDataFilters, componentTypeCategory, componentTypeId);
                        unfilteredNumberOfItems = otherFilters
                            ? _endPointManager.CountAllActive(null, null, null, null, null, null, null)
                            : UnfilteredCount(false, filter, direction, endPointType, logAgentSource, totalNumberOfItems);
                        if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                        {
                            endPoints = _endPointManager.GetAllActive(numberOfItems, page, filter, direction, endPointType, logAgentSource, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId).ToList();
                        }
                    }

                    // Custom fields are added only on request, and log agents are never reloaded
                    // for lists. Custom metadata is loaded only when no metadata filters were
                    // given, and even then only if includeCustomFields is true, because
                    // IncludeReferences runs only in that case.
                    ModifyEndPointsBeforeReturn(endPoints, includeCustomFields, false, customMetaDataFilters == null || customMetaDataFilters.Count == 0);

                    // The unfiltered count goes out as an extra header next to the pagination
                    // data.
                    return ApiCollectionHelper.GetOkApiCollection(HttpContext, endPoints, new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string>
                    {
                        { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() }
                    });
                }, DateTimeOffset.UtcNow.AddSeconds(10));

                // Inside the factory, only the two 404 lookups produce an error collection. Any
                // other non-null Error here is therefore answered as Not Found. Exceptions thrown
                // inside the factory reach the catch below instead.
                if (apiCollection.Collection.Error != null)
                {
                    return NotFound(apiCollection);
                }

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to get Endpoints", ex);
                // Structured logging keeps the request URI and the error message as named
                // properties.
                _logger.LogError(ex, "Uri: '{EndPoints_List_RequestUri}', {EndPoints_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Returns one endpoint by id. Custom fields, the full log agent record and custom metadata
        /// are always loaded, and a missing id gives 404.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(EndPoint))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                EndPoint endPoint = _endPointManager.GetById(id);
                if (endPoint == null)
                {
                    ApiCollection notFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided EndpointId '{id}' does not match with any of the existing Endpoints", (List<Error>)null);
                    return NotFound(notFound);
                }

                ModifyEndPointsBeforeReturn(endPoint, true, true, true);
                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endPoint, null, null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get the Endpoint with Id: {id}", ex);
                _logger.LogError(ex, "Uri: '{EndPoint_Get_RequestUri}', {EndPoint_Get_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Updates an endpoint. The route id always overrides any id in the body. Field, uniqueness
        /// and message encoding errors are collected together and returned as a single 400.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(EndPoint))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        public ActionResult<ApiCollection> Edit(int id, EndPoint data)
        {
            try
            {
                // Set before validation and the uniqueness check, so both see the route id. The
                // uniqueness check then excludes this endpoint's own existing record.
                data.EndPointId = id;
                List<Error> errors = ValidationHelper.ValidateItem(data);

                // The combination of name, URI, direction, endpoint type and log agent must not
                // belong to another endpoint. A match on this same id is allowed.
                if (!IsUniqueEndPointAvailable(((StandardItem)data).Name, data.URI, data.DirectionId, data.EndPointType.EndPointTypeId, data.LogAgent?.LogAgentId, id))
                {
                    errors.Add(new Error
                    {
                        Title = "Not unique",
                        Message = "The combination of Endpoint Name, URI, Direction, Endpoint Type and Log Agent is already in use on another Endpoint"
                    });
                }

                ValidationHelper.ValidateMessageEncodingType(data.MessageEncodingType, errors);

                if (errors.Count > 0)
                {
                    ApiCollection badRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
                    return BadRequest(badRequest);
                }

                // A fresh sequential GUID identifies this save as one transaction for the manager.
                Guid transactionId = SequentialGuid.NewSequentialGuid();
                EndPoint endPoint = _endPointManager.Save(data, transactionId);
                // The saved endpoint is returned with custom fields and its log agent, but without
                // custom metadata.
                ModifyEndPointsBeforeReturn(endPoint, true, true, false);
                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endPoint, null, null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to edit the Endpoint with Id: {id}", ex);
                _logger.LogError(ex, "Uri: '{EndPoint_Edit_RequestUri}', {EndPoint_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Creates an endpoint. Because no id is given to the uniqueness check, any existing record
        /// with the same five-part combination blocks it. On success it answers 201, and the
        /// Location header is the request URI.
        /// </summary>
        [ProducesResponseType(201, Type = typeof(DisplayFieldConfiguration))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        public ActionResult<ApiCollection> Add(EndPoint data)
        {
            try
            {
                List<Error> errors = ValidationHelper.ValidateItem(data);

                if (!IsUniqueEndPointAvailable(((StandardItem)data).Name, data.URI, data.DirectionId, data.EndPointType.EndPointTypeId, data.LogAgent?.LogAgentId, null))
                {
                    errors.Add(new Error
                    {
                        Title = "Not unique",
                        Message = "The combination of Endpoint Name, URI, Direction, EndPointType and Log Agent is already in use"
                    });
                }

                ValidationHelper.ValidateMessageEncodingType(data.MessageEncodingType, errors);

                if (errors.Count > 0)
                {
                    ApiCollection badRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
                    return BadRequest(badRequest);
                }

                Guid transactionId = SequentialGuid.NewSequentialGuid();
                EndPoint endPoint = _endPointManager.Save(data, transactionId);
                ModifyEndPointsBeforeReturn(endPoint, true, true, false);
                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endPoint, null, null);
                // Created puts the request URI, not a per-item address, into the Location header.
                return Created(HttpContext.GetRequestUriString(), apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to add a new Endpoint", ex);
                _logger.LogError(ex, "Uri: '{EndPoint_Add_RequestUri}', {EndPoint_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Loads the endpoint by id and hands it to the manager's Restore. The answer body is the
        /// text of ActionStatus.Restored.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        public ActionResult<ApiCollection> Restore(int id)
        {
            try
            {
                Guid transactionId = SequentialGuid.NewSequentialGuid();
                _endPointManager.Restore(_endPointManager.GetById(id), transactionId);
                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restored.ToString(), null, null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to restore the Endpoint with Id {id}", ex);
                _logger.LogError(ex, "Uri: '{EndPoint_Restore_RequestUri}', {EndPoint_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Builds a stub endpoint that carries only the id, so the manager's Delete works from the
        /// id alone. The answer body is the text of ActionStatus.Deleted.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        public ActionResult<ApiCollection> Delete(int id)
        {
            try
            {
                Guid transactionId = SequentialGuid.NewSequentialGuid();
                _endPointManager.Delete(new EndPoint { EndPointId = id }, transactionId);
                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString(), null, null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to Delete Endpoint with Id: {id}", ex);
                _logger.LogError(ex, "Uri: '{EndPoint_Delete_RequestUri}', {EndPoint_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Permanently deletes several endpoints and is limited to the Administrator policy. A
        /// missing body or an empty id list gives 400 before any work is done.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("HardDelete/Batch")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> HardDeleteBatch([FromBody] IdListRequestDto request)
        {
            List<int> ids = request?.Ids;
            if (ids == null || ids.Count <= 0)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, "No End Point ids were given.", (List<Error>)null));
            }

            try
            {
                // The manager returns only the ids it refused, each with a reason. These are
                // indexed by id so each requested id can be looked up in turn.
                Dictionary<int, string> refusals = _endPointManager.HardDelete(request.Ids, SequentialGuid.NewSequentialGuid())
                    .ToDictionary(r => r.Id, r => r.Reason);

                // One result per requested id, in request order. For ids [4, 7] where 7 was
                // refused with reason R, the result is ["Deleted", R]. A duplicated id in the
                // request gets its own entry each time.
                List<string> results = request.Ids
                    .Select(id => refusals.TryGetValue(id, out string reason) ? reason : ActionStatus.Deleted.ToString())
                    .ToList();

                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, results, null, null));
            }
            catch (Exception ex)
            {
                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "Permanently delete End Points", ex);
                _logger.LogError(ex, "Uri: '{EndPoint_HardDeleteBatch_RequestUri}', {EndPoint_HardDeleteBatch_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Pages through the log points of one endpoint. Page and page size come from the query
        /// object, and the manager reports the total through an out parameter.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(IEnumerable<LogPoint>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [ProducesResponseType(503, Type = typeof(Error))]
        [Route("{id:int}/LogPoints")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        public ActionResult<ApiCollection> LogPoints(int id, [FromQuery] LogPointsQueryDto query = null)
        {
            try
            {
                // With no query values at all the binder may hand in null. A default query object
                // keeps the later ToLogPointsQuery and pagination calls working.
                query ??= new LogPointsQueryDto();

                // The message type id argument is null, so only the endpoint id narrows the
                // search.
                List<LogPoint> logPoints = _logPointManager.GetByEndPointIdOrMessageTypeId(id, null, query.ToLogPointsQuery(), out int totalNumberOfItems);
                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, logPoints, new Pagination(totalNumberOfItems, query.Page, query.NumberOfItems), null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get Log Points for Endpoint with Id: {id}", ex);
                _logger.LogError(ex, "Uri: '{EndPoint_LogPoints_RequestUri}', {EndPoint_LogPoints_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Lists endpoint types that have endpoints, counting either all endpoints or only active
        /// ones. This action has no try/catch, so any exception goes to the framework's own
        /// handling.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(IEnumerable<EndPointType>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("EndPointTypes")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        public ActionResult<ApiCollection> ListEndPointTypes(bool includeDeletedEndPoints = false, int numberOfItems = 25, int page = 1, string filter = "")
        {
            IList<EndPointType> endPointTypes = new List<EndPointType>();

            int totalNumberOfItems = includeDeletedEndPoints
                ? _endPointTypeManager.CountAllWithEndPoints(filter)
                : _endPointTypeManager.CountAllWithActiveEndPoints(filter);

            if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
            {
                endPointTypes = includeDeletedEndPoints
                    ? _endPointTypeManager.GetAllWithEndPoints(numberOfItems, page, filter)
                    : _endPointTypeManager.GetAllWithActiveEndPoints(numberOfItems, page, filter);
            }

            // The unfiltered count is needed for the same X-Unfiltered-Number-Of-Items header that
            // List sends.
            int unfilteredNumberOfItems = UnfilteredEndPointTypesCount(includeDeletedEndPoints, filter, totalNumberOfItems);

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endPointTypes.ToList(), new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string>
            {
                { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() }
            });
            return Ok(apiCollection);
        }

        /// <summary>
        /// Builds bar-style event counts for the given metric ids. The options JSON can supply a
        /// date range and a time-range label; the label defaults to "monthly". Without a range, the
        /// current month is used.
        /// </summary>
        [ProducesResponseType(200)]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("Graph")]
        [HttpGet]
        [ActionName("Graph")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> Graph(string metricIds, MetricIntervalTypes metricIntervalType, GraphType graphType = GraphType.Bar, string options = null)
        {
            try
            {
                string timeRange = "monthly";
                DateTimeRange dateTimeRange = null;

                if (!string.IsNullOrWhiteSpace(options))
                {
                    GraphOptionsModel graphOptions = JsonConvert.DeserializeObject<GraphOptionsModel>(options);
                    // A custom range is used only when both dates are present. If only one is
                    // given, both are ignored and the month fallback applies.
                    if (!string.IsNullOrWhiteSpace(graphOptions.StartDate) && !string.IsNullOrWhiteSpace(graphOptions.EndDate))
                    {
                        // DateTime.Parse uses the current culture. A date without an offset comes
                        // back unspecified, and ToUniversalTime treats it as local time before
                        // converting.
                        dateTimeRange = new DateTimeRange(DateTime.Parse(graphOptions.StartDate).ToUniversalTime(), DateTime.Parse(graphOptions.EndDate).ToUniversalTime());
                    }

                    if (!string.IsNullOrWhiteSpace(graphOptions.TimeRange))
                    {
                        timeRange = graphOptions.TimeRange;
                    }
                }

                // Errors in the metric id text are collected here but returned only after the
                // value and log point queries below have run.
                List<Metric> metrics = MetricsHelper.GetMetrics(metricIds, out List<Error> errors);

                if (dateTimeRange == null)
                {
                    // The fallback range uses server local time and runs from the first of the
                    // month to the end of its last day. For example, in February 2024 this gives
                    // 2024-02-01 to 2024-02-29 23:59:59.9999999, so events on the last day
                    // fall inside it.
                    DateTime now = DateTime.Now;
                    dateTimeRange = new DateTimeRange(new DateTime(now.Year, now.Month, 1), new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month)).AddDays(1).AddTicks(-1));
                }

                // Values are loaded for the chosen interval type and range, and the log points
                // behind those metrics are fetched next.
                metrics = _metricManager.GetMetricValues(metrics, metricIntervalType, dateTimeRange);
                List<LogPoint> logPoints = _logPointManager.GetByMetrics(metrics);

                if (errors.Count > 0)
                {
                    ApiCollection badRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
                    return BadRequest(badRequest);
                }

                GraphAction graphAction = new GraphAction
                {
                    GraphType = graphType,
                    Options = new GraphOptions
                    {
                        Name = "Number of events",
                        TimeRange = timeRange
                    }
                };

                // The helper combines metric values and log points into the response for the
                // endpoint item type over the same range.
                GraphBarDateTimeResponse response = MetricsHelper.GetLogPointMetrics(metrics, logPoints, graphAction, ConfigItemTypes.EndPoint, metricIntervalType, dateTimeRange);
                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, response, null, null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to get Graph data", ex);
                _logger.LogError(ex, "Uri: '{EndPoint_Graph_RequestUri}', {EndPoint_Graph_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Reports whether a five-part endpoint combination is free, as true or false in a 200. It
        /// has a plain route and an id route; the id route makes the endpoint's own record not
        /// count as a clash.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [HttpGet]
        [Route("IsUnique")]
        [Route("{id:int}/IsUnique")]
        [ActionName("IsUnique")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        public ActionResult<ApiCollection> GetIsUnique(string name, string uri, Direction direction, int endPointTypeId, int? logAgentId, int? id = null)
        {
            try
            {
                // A probe endpoint is built so the same item validation as Add and Edit runs. A
                // LogAgent object is attached even when logAgentId is null.
                EndPoint endPoint = new EndPoint { EndPointId = id };
                ((StandardItem)endPoint).Name = name;
                endPoint.URI = uri;
                endPoint.DirectionId = direction;
                endPoint.EndPointType = new EndPointType { EndPointTypeId = endPointTypeId };
                endPoint.LogAgent = new LogAgent { LogAgentId = logAgentId };

                List<Error> errors = ValidationHelper.ValidateItem(endPoint);
                if (errors.Count > 0)
                {
                    ApiCollection badRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);
                    return BadRequest(badRequest);
                }

                // The clash test runs before the existence check. So an unknown id whose
                // combination clashes still answers false, while an unknown id with no clash
                // answers 404.
                if (!IsUniqueEndPointAvailable(name, uri, direction, endPointTypeId, logAgentId, id))
                {
                    ApiCollection notUnique = ApiCollectionHelper.GetOkApiCollection(HttpContext, false, null, null);
                    return Ok(notUnique);
                }

                if (id.HasValue)
                {
                    EndPoint existing = _endPointManager.GetById(id.Value);
                    if (existing == null)
                    {
                        ApiCollection notFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided EndpointId '{id}' does not match with any of the existing Endpoints", (List<Error>)null);
                        return NotFound(notFound);
                    }
                }

                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true, null, null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to evaluate if the Endpoint '" + name + "' is unique, or not", ex);
                _logger.LogError(ex, "Uri: '{EndPoint_IsUnique_RequestUri}', {EndPoint_IsUnique_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Returns per-month widget data for endpoints from fromDate onward, with toDate optional.
        /// The parameterless GetAll overload is passed as a delegate, so the widget service decides
        /// when to load the items.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(IEnumerable<int>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("EndPointsPerMonth")]
        [HttpGet]
        [ActionName("EndPointsPerMonth")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> WidgetEndPointsPerMonth(DateTime fromDate, DateTime? toDate = null)
        {
            // No try/catch here, so failures are left to the framework.
            Collection collection = _widgetService.WidgetPerMonth(new Func<IEnumerable<RepositoryItem>>(_endPointManager.GetAll), HttpContext, CustomMetaDataRepositoryTypes.EndPoint, fromDate, toDate);
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection, null);
            return Ok(apiCollection);
        }

        [ProducesResponseType(200, Type = typeof(IEnumerable<int>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/TransportContracts")]
        [HttpGet]
        [ActionName("TransportContracts")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> TransportContract(int id)
        {
            // Passes -1 as the message type id together with the endpoint id.
            List<TransportContract> transportContracts = _transportContractManager.GetByMessageTypeIdAndEndPointId(-1, id);
            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, transportContracts, null, null);
            return Ok(apiCollection);
        }

        /// <summary>
        /// Returns every custom metadata definition for the endpoint repository type in one list.
        /// It is virtual, so a subclass can replace it.
        /// </summary>
        [ProducesResponseType(201, Type = typeof(CustomMetaData))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [ActionName("CustomMetaDatas")]
        [Route("CustomMetaDatas")]
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        public virtual ActionResult<ApiCollection> CustomMetaDatas()
        {
            try
            {
                List<CustomMetaData> customMetaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.EndPoint);
                // The pagination total is the list length, and -1 is passed for both page and page
                // size.
                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaDatas, new Pagination(customMetaDatas.Count, -1, -1), null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not load Custom Meta Datas", ex);
                _logger.LogError(ex, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// With no text filter the filtered total is already the unfiltered total, so no second
        /// query is made. Otherwise the count is repeated with an empty filter; for example, a
        /// filter total of 2 might become 12.
        /// </summary>
        private int UnfilteredEndPointTypesCount(bool includeDeletedEndPoints, string filter, int totalNumberOfItems)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return totalNumberOfItems;
            }

            return includeDeletedEndPoints
                ? _endPointTypeManager.CountAllWithEndPoints(string.Empty)
                : _endPointTypeManager.CountAllWithActiveEndPoints(string.Empty);
        }

        /// <summary>
        /// Looks up an endpoint by the five-part combination. No match means the combination is
        /// available. A match is acceptable only when it is the endpoint being edited: editing 5
        /// and finding 5 gives true, finding 8 gives false, and any match with no id gives false.
        /// </summary>
        private bool IsUniqueEndPointAvailable(string endPointName, string endPointUri, Direction endPointDirectionId, int endPointTypeId, int? logAgentId, int? endPointId = null)
        {
            EndPoint existing = _endPointManager.GetByNameUriDirectionTypeAgent(endPointName, endPointUri, endPointDirectionId, endPointTypeId, logAgentId);
            if (existing == null)
            {
                return true;
            }

            return endPointId.HasValue && existing.EndPointId == endPointId;
        }

        /// <summary>
        /// Custom fields are always loaded, and metadata only on request. EndPointId must have a
        /// value, because .Value is read directly.
        /// </summary>
        private void IncludeReferences(EndPoint endPoint, bool includeLogAgent = true, bool includeCustomMetaDatas = false)
        {
            ((RepositoryItem)endPoint).CustomFields = _customFieldManager.GetCustomFieldsByEndPointId(endPoint.EndPointId.Value);

            if (includeCustomMetaDatas)
            {
                ((RepositoryItem)endPoint).CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByEndPointId(endPoint.EndPointId.Value);
            }

            // Replaces a log agent reference that holds only an id with the full record. The
            // reference's LogAgentId must then have a value.
            if (includeLogAgent && endPoint.LogAgent != null)
            {
                endPoint.LogAgent = _logAgentManager.GetById(endPoint.LogAgent.LogAgentId.Value);
            }
        }

        /// <summary>
        /// The permission list is fetched again on every call, so a list of n endpoints makes n
        /// lookups. Without EndPointEventSeen permission, both event-seen timestamps are cleared on
        /// the returned object.
        /// </summary>
        private void ModifyEndPointsBeforeReturn(EndPoint endPoint, bool includeCustomFields = false, bool includeLogAgent = true, bool includeCustomMetaDatas = false)
        {
            if (includeCustomFields)
            {
                IncludeReferences(endPoint, includeLogAgent, includeCustomMetaDatas);
            }

            List<Permission> permissions = _permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser);
            if (!Permission.IsPermitted(permissions, PermissionObjectTypes.EndPointEventSeen, null))
            {
                endPoint.EventFirstSeen = null;
                endPoint.EventLastSeen = null;
            }
        }

        /// <summary>
        /// This overload defaults includeLogAgent to false, while the single-endpoint overload
        /// defaults it to true. Callers that rely on the defaults get different log agent data.
        /// </summary>
        private void ModifyEndPointsBeforeReturn(List<EndPoint> endPoints, bool includeCustomFields = false, bool includeLogAgent = false, bool includeCustomMetaDatas = false)
        {
            foreach (EndPoint endPoint in endPoints)
            {
                ModifyEndPointsBeforeReturn(endPoint, includeCustomFields, includeLogAgent, includeCustomMetaDatas);
            }
        }

        /// <summary>
        /// When none of the four basic filters is set, the filtered total already is the unfiltered
        /// total. Otherwise the count is repeated with every filter null, over all endpoints or
        /// only active ones to match includeDeleted.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, Direction? direction, EndPointType endPointType, LogAgent logAgentSource, int totalNumberOfItems)
        {
            if (string.IsNullOrEmpty(filter) && !direction.HasValue && endPointType == null && logAgentSource == null)
            {
                return totalNumberOfItems;
            }

            return includeDeleted
                ? _endPointManager.CountAll(null, null, null, null, null, null, null)
                : _endPointManager.CountAllActive(null, null, null, null, null, null, null);
        }
    }
}
