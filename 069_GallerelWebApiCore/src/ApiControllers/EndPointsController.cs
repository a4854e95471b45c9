/*
 * Serves the End Points repository over HTTP under api/EndPoints and turns manager calls into
 * ApiCollection responses with 200, 201, 400, 404 or 500 status codes. Single reads, edits and
 * adds go through ModifyEndPointsBeforeReturn, which attaches custom fields, the log agent, custom
 * metadata and services, and blanks the first and last seen times for users who lack the plugin
 * permission. The paged List result is stored in a shared cache for ten seconds under keys that
 * start with ListCacheKeyPrefix. Every write path calls InvalidateListCache once its manager call
 * has returned: edit, add, delete, restore, the batch actions and permanent delete. Add, Edit and
 * IsUnique share IsUniqueEndPointAvailable, which looks for a stored End Point with the same name,
 * URI, direction, type and log agent. Batch actions and the permanent-delete dry run are handed to
 * shared helpers that report successes and failures per id.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.Libraries.Models.Generic.Metrics.Response;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Models.Generic.Metrics;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.ApiControllers.Dtos;
using Gallerel.WebApiCore.ApiControllers.Dtos;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// ApiController makes ASP.NET Core bind complex parameters such as the EndPoint in Edit and
    /// Add from the request body. It also answers model-binding failures with its own automatic 400
    /// before the action runs, so those responses are not ApiCollection errors.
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
        /// <summary>
        /// Queried each time an End Point is decorated, to decide whether services are attached and
        /// whether event first and last seen times stay visible.
        /// </summary>
        private readonly PermissionsService _permissionsService;
        /// <summary>
        /// Supplies the current user whose active permissions ModifyEndPointsBeforeReturn looks up.
        /// </summary>
        private ScopedSettings _scopedSettings;
        /// <summary>
        /// Used only to turn the parsed custom-metadata filters into text for the List cache key.
        /// </summary>
        private readonly CacheService _cacheService;
        /// <summary>
        /// Built in the constructor rather than injected. It holds the List results, and
        /// InvalidateListCache clears them through it.
        /// </summary>
        private readonly LazyCache.IAppCache _cache;
        /// <summary>
        /// List builds each entry key as this prefix plus the parameter string, and
        /// InvalidateListCache passes the same prefix to Invalidate, so both places must keep the
        /// same value.
        /// </summary>
        private const string ListCacheKeyPrefix = "EndPoints_List_";
        /// <summary>
        /// Passed to TagChangeActions for the tags batch, with ConfigItemTypes.EndPoint as the item
        /// type.
        /// </summary>
        private readonly TagManager _tagManager;
        /// <summary>
        /// Used only by the HardDeleteImpact dry run; the actual permanent delete goes through
        /// _endPointManager.HardDelete.
        /// </summary>
        private readonly RepositoryHardDeleteManager _repositoryHardDeleteManager;

        /// <summary>
        /// Holds the same segment as the class-level Route attribute.
        /// </summary>
        internal static string RoutePrefix = "EndPoints";

        /// <summary>
        /// Used by Dependency-Inversion
        /// </summary>
        public EndPointsController(ILogger<EndPointsController> logger, EndPointTypeManager endPointTypeManager, EndPointManager endPointManager, LogAgentManager logAgentManager, CustomFieldManager customFieldManager, ServiceManager serviceManager, LogPointManager logPointManager, CustomMetaDataManager customMetaDataManager, MetricManager metricManager, TransportContractManager transportContractManager, CustomMetaDataService customMetaDataService, WidgetService widgetService, PermissionsService permissionsService, ScopedSettings scopedSettings, CacheService cacheService, Microsoft.Extensions.Options.IOptionsSnapshot<Gallerel.Libraries.AspNetCore.SettingModels.ConnectionStringsSettingsModel> connectionstringsSettingsModelSnapshot, TagManager tagManager, RepositoryHardDeleteManager repositoryHardDeleteManager)
        {
            _logger = logger;
            _repositoryHardDeleteManager = repositoryHardDeleteManager;
            _tagManager = tagManager;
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

            // Only the configuration-database connection string is read from the options snapshot;
            // it chooses which cache CacheManager.Instance hands out.
            var configurationDatabase = connectionstringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString;
            // Wraps that cache in a LazyCache CachingService, so GetOrAdd runs the List factory
            // only on a miss while an entry lives. Both the List entries and InvalidateListCache
            // work through this wrapper.
            _cache = new LazyCache.CachingService(Gallerel.Libraries.Common.Cache.CacheManager.Instance.GetCache(configurationDatabase));
        }


        /// <summary>
        /// Get One or more End Points
        /// </summary>
        /// <param name="includeDeleted">Include deleted End Points</param>
        /// <param name="numberOfItems">Number of End Points to get</param>
        /// <param name="page">Selected page</param>
        /// <param name="filter">Selected filter</param>
        /// <param name="direction">Include the End Points with the selected direction</param>
        /// <param name="type">Include the End Points with the selected EndPointTypeId</param>
        /// <param name="logAgent">Include the End Points with the selected LogAgentId</param>
        /// <param name="includeCustomFields">Include custom fields defined for the End Point</param>
        /// <param name="orderBy">Orders the End Points returned by sending the column name in TitleCase.
        ///  Example: ?orderBy=EndPointTypeName
        ///  For descending order by sending an - infront of the TitleCased column name.
        ///  Example: ?orderBy=-EndPointTypeName
        /// </param>
        /// <param name="customMetaDataFiltersJson">Filter End-Points by matching Custom Meta Datas, notice EndPoints are always returned via a match</param>
        /// <param name="componentTypeCategory">(C4) Filters end points by their component type category (EndPointTypeCategory).</param>
        /// <param name="componentTypeId">(C4) Filters end points by their component type (EndPointTypeId).</param>
        /// <param name="tagIds">Comma separated list of Tag ids. Only End Points carrying ALL of the supplied tags are returned.</param>
        /// <response code="200">List of End Points</response>
        /// <response code="500">Error message</response>
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<EndPoint>))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [Route("")]
        [HttpGet]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", Direction? direction = null, int? type = null, int? logAgent = null, bool includeCustomFields = false, string orderBy = null, string customMetaDataFiltersJson = null, string componentTypeCategory = null, int? componentTypeId = null, string tagIds = null)
        {
            // The cache lookup and the factory both run inside this try, so an exception thrown by
            // any manager becomes a 500 with the generic list message and is logged with the
            // request URI.
            try
            {
                // Parses the JSON filter text. The code below treats a null result and an empty
                // result the same way, as "no metadata filter", and that decides how the End
                // Points are decorated.
                var customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
                // tagIds arrives as comma-separated text. The parsed list goes to the count and
                // page queries, while the raw string goes into the cache key.
                var tagIdsList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(tagIds);

                // Null parts interpolate as empty text, so includeDeleted=null and
                // includeDeleted=false give different keys ("" versus "False") even though both
                // read active End Points. Each page number also gets its own key: page 2 and page
                // 3 of the same filter are cached separately.
                var canSeeEventTimes = Libraries.Model.Config.Permission.IsPermitted(_permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser), PermissionObjectTypes.PLUGIN);
                var cacheKey = $"{includeDeleted}_{numberOfItems}_{page}_{filter}_{direction}_{includeCustomFields}_{orderBy}_{type}_{logAgent}_{_cacheService.ToStringForCache(customMetaDataFilters)}_{componentTypeCategory}_{componentTypeId}_{tagIds}_{canSeeEventTimes}";
                // The factory runs only on a miss. Whatever it returns is stored until the
                // absolute expiry ten seconds from now, and that includes the 404 error
                // collections for an unknown type or log agent.
                var result = _cache.GetOrAdd(ListCacheKeyPrefix + cacheKey, () =>
                {
                    EndPointType endPointType = null;

                    // A type id that matches no End Point Type stops the lookup with an error
                    // collection instead of dropping the filter. The code after GetOrAdd turns
                    // that collection into a 404.
                    if (type != null)
                    {
                        endPointType = _endPointTypeManager.GetById((int)type);

                        if (endPointType == null)
                        {
                            var temporaryErrorCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided EndpointTypeId '{type.Value}' does not match with any of the existing End Point Types");
                            return temporaryErrorCollection;
                        }
                    }

                    LogAgent entityLogAgentSource = null;

                    // Same rule for the log agent: an id that matches nothing returns an error
                    // collection, and no count or page query runs.
                    if (logAgent != null)
                    {
                        entityLogAgentSource = _logAgentManager.GetById((int)logAgent);

                        if (entityLogAgentSource == null)
                        {
                            var temporaryErrorCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Log Agent Source id '{logAgent.Value}' does not match with any of the existing Log Agent Sources");
                            return temporaryErrorCollection;
                        }
                    }

                    //Get End Points
                    List<EndPoint> endPoints = new List<EndPoint>();
                    // Number of rows that match every filter. It decides whether a page is fetched
                    // and feeds the pagination block.
                    int numberOfItemsAfterFilter = 0;
                    // Total before filtering, returned in the X-Unfiltered-Number-Of-Items entry
                    // so the client can show "n of total".
                    int unfilteredCount = 0;
                    var hasOtherFilters = (customMetaDataFilters != null && customMetaDataFilters.Count > 0) || !string.IsNullOrEmpty(componentTypeCategory) || componentTypeId != null || (tagIdsList != null && tagIdsList.Any());

                    //Get Include Deleted
                    if (includeDeleted != null && (bool)includeDeleted)
                    {
                        // With includeDeleted=true, the count and the rows both come from the All
                        // variants. Both calls get the same filter arguments, so the total and the
                        // page describe the same set.
                        numberOfItemsAfterFilter = _endPointManager.CountAll(filter, direction, endPointType, entityLogAgentSource, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIdsList);
                        // UnfilteredCount reuses the count just taken when no filter, direction,
                        // type or agent is set; otherwise it asks the manager for a fresh total.
                        unfilteredCount = hasOtherFilters ? _endPointManager.CountAll() : UnfilteredCount(true, filter, direction, endPointType, entityLogAgentSource, numberOfItemsAfterFilter);

                        // If ValidPaginationGetAll rejects this count, page size and page, no rows
                        // are fetched. The empty list then goes out with the real counted total.
                        if (ValidationHelper.ValidPaginationGetAll(numberOfItemsAfterFilter, numberOfItems, page))
                        {
                            // orderBy reaches only the row query; the count doesn't depend on
                            // ordering.
                            endPoints = _endPointManager.GetAll(numberOfItems, page, filter, direction, endPointType, entityLogAgentSource, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId, tagIdsList).ToList();
                        }
                    }
                    //Get Active End Points
                    else
                    {
                        // Default branch, also taken when includeDeleted is null or false. It uses
                        // the Active count and page methods with the same arguments as the branch
                        // above.
                        numberOfItemsAfterFilter = _endPointManager.CountAllActive(filter, direction, endPointType, entityLogAgentSource, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIdsList);
                        unfilteredCount = hasOtherFilters ? _endPointManager.CountAllActive() : UnfilteredCount(false, filter, direction, endPointType, entityLogAgentSource, numberOfItemsAfterFilter);

                        if (ValidationHelper.ValidPaginationGetAll(numberOfItemsAfterFilter, numberOfItems, page))
                        {
                            endPoints = _endPointManager.GetAllActive(numberOfItems, page, filter, direction, endPointType, entityLogAgentSource, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId, tagIdsList).ToList();
                        }

                    }

                    //Prepare end points for response
                    if (customMetaDataFilters == null || customMetaDataFilters.Count == 0)
                        ModifyEndPointsBeforeReturn(endPoints, includeCustomFields, false, true);
                    else
                        ModifyEndPointsBeforeReturn(endPoints, includeCustomFields);

                    // Generate response
                    var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endPoints, new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(numberOfItemsAfterFilter, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });

                    // By this point the list has been decorated. With no metadata filter, custom
                    // metadata is attached together with custom fields (only when
                    // includeCustomFields is set); with a filter, only custom fields are attached;
                    // log agents are never reloaded here. The pagination and the unfiltered-count
                    // entry travel inside the collection, so the whole object is what the cache
                    // keeps.
                    return collection;
                }, DateTimeOffset.UtcNow.AddSeconds(10));

                // The factory's error collections set Collection.Error. They map to 404 both when
                // freshly built and when served from cache during their ten seconds.
                if (result.Collection.Error != null)
                {
                    return NotFound(result);
                }

                return Ok(result);

            }
            catch (Exception e)
            {
                // The exception is attached to the error collection and also logged, with
                // structured property names specific to List.
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to get End Points", e);

                _logger.LogError(e, "Uri: '{EndPoints_List_RequestUri}', {EndPoints_List_ErrorMessage}",
                    HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }


        /// <summary>
        /// Get End Point
        /// </summary>
        /// <param name="id">End Point id</param>
        /// <response code="200">Returns information about the End Point</response>
        /// <response code="500">Error message</response>
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(EndPoint))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                // GetById yields null for an id with no End Point, and that becomes a 404 carrying
                // the id.
                var endPoint = _endPointManager.GetById(id);

                if (endPoint == null)
                {
                    var temporaryErrorCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided EndpointId '{id}' does not match with any of the existing End Points");
                    return NotFound(temporaryErrorCollection);
                }

                // Single reads get full decoration: custom fields, the reloaded log agent and
                // custom metadata, plus services when the user may edit services.
                ModifyEndPointsBeforeReturn(endPoint, true, true, true, true);

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endPoint);

                return Ok(collection);

            }
            catch (Exception e)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get the End Point with Id: {id}", e);

                _logger.LogError(e, "Uri: '{EndPoint_Get_RequestUri}', {EndPoint_Get_ErrorMessage}",
                    HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }


        /// <summary>
        /// Edit End Point
        /// </summary>
        /// <param name="id">End Point id</param>
        /// <param name="data">Edited End Point</param>
        /// <response code="200">Returns the edited End Point</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="400">Error message, Input error(s)</response>
        /// <response code="404">Error message, Not Found</response>
        /// <response code="500">Error message</response>
        [Authorize(Policy = "Administrator | Repository_M:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(EndPoint))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        public ActionResult<ApiCollection> Edit(int id, EndPoint data)
        {
            try
            {
                //Validate
                data.EndPointId = id;

                // The route id has already overwritten any id in the body, so validation, the
                // uniqueness check and Save all act on the End Point named in the URL. Required
                // custom metadata is checked against the same error list.
                var errors = ValidationHelper.ValidateItem(data);

                // Verify that Custom MetaData is OK
                ValidationHelper.ValidateRequiredCustomMetaDatas(_customMetaDataManager, data, errors);


                //Validate Name, URI
                var isUnique = IsUniqueEndPointAvailable(data.Name, data.URI, data.DirectionId, data.EndPointType.EndPointTypeId, data.LogAgent?.LogAgentId, id);

                // Passing id lets the End Point's own stored row match without counting as a
                // clash. data.EndPointType is dereferenced on the line above, so a body without a
                // type throws and ends in the 500 branch.
                if (!isUnique)
                {
                    // Added to the list rather than returned, so one response reports this clash
                    // alongside any validation errors.
                    errors.Add(new Error { Title = "Not unique", Message = "The combination of End Point Name, URI, Direction, End Point Type and Log Agent is already in use on another End Point" });
                }

                // Message encoding type problems are appended to the same list.
                ValidationHelper.ValidateMessageEncodingType(data.MessageEncodingType, errors);

                // Every check has already run, so a single 400 carries all collected errors
                // together.
                if (errors.Count > 0)
                {
                    var errorCollectionBadRequest = ApiCollectionHelper.GetApiCollection(400, $"Bad Request, Input error(s)", errors);
                    return BadRequest(errorCollectionBadRequest);
                }

                // A new sequential GUID is created for each write and passed to the manager; every
                // write action in this controller does the same.
                var correlationId = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
                // Save returns the stored End Point. That object, not the request body, is
                // decorated and returned.
                var endPoint = _endPointManager.Save(data, correlationId);
                // Cleared right after Save and before decoration, so even if decoration throws,
                // the list cache no longer holds pages from before the change.
                InvalidateListCache();
                ModifyEndPointsBeforeReturn(endPoint, true, true, true, true);

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endPoint);

                return Ok(collection);

            }
            catch (Exception e)
            {
                // Any failure after the id was set, including in Save or decoration, is reported
                // as a 500 naming the id.
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to edit the End Point with Id: {id}", e);

                _logger.LogError(e, "Uri: '{EndPoint_Edit_RequestUri}', {EndPoint_Edit_ErrorMessage}",
                    HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Add an End Point
        /// </summary>
        /// <param name="data">New End Point</param>
        /// <response code="201">Returns the newly created End Point</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="400">Error message, Input error(s)</response>
        /// <response code="500">Error message</response>
        [Authorize(Policy = "Administrator | Repository_C:Repository_EndPoints")]
        [ProducesResponseType(201, Type = typeof(DisplayFieldConfiguration))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        public ActionResult<ApiCollection> Add(EndPoint data)
        {
            // Validation, uniqueness and encoding checks follow the same collect-then-reject
            // pattern as Edit.
            try
            {
                //Validate
                var errors = ValidationHelper.ValidateItem(data);

                // Verify that Custom MetaData is OK
                ValidationHelper.ValidateRequiredCustomMetaDatas(_customMetaDataManager, data, errors);

                //Validate Name, URI
                var validateMessage = IsUniqueEndPointAvailable(data.Name, data.URI, data.DirectionId, data.EndPointType.EndPointTypeId, data.LogAgent?.LogAgentId);

                // No id is passed, so any stored End Point with the same five values counts as a
                // clash.
                if (!validateMessage)
                {
                    errors.Add(new Error { Title = "Not unique", Message = "The combination of End Point Name, URI, Direction, End Point Type and Log Agent is already in use" });
                }

                ValidationHelper.ValidateMessageEncodingType(data.MessageEncodingType, errors);

                // Nothing is saved while any error is collected; all of them go back together in
                // one 400.
                if (errors.Count > 0)
                {
                    var errorCollectionBadRequest = ApiCollectionHelper.GetApiCollection(400, $"Bad Request, Input error(s)", errors);
                    return BadRequest(errorCollectionBadRequest);
                }

                var correlationId = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
                var endPoint = _endPointManager.Save(data, correlationId);
                // Cleared only after Save has returned the new End Point, so an exception from
                // Save leaves the cache as it was.
                InvalidateListCache();
                ModifyEndPointsBeforeReturn(endPoint, true, true, true, true);

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endPoint);

                // The 201 location is the request URI, which is the collection route, not a URI
                // built from the new End Point's id.
                return Created(HttpContext.GetRequestUriString(), collection);

            }
            catch (Exception e)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to add a new End Point", e);

                _logger.LogError(e, "Uri: '{EndPoint_Add_RequestUri}', {EndPoint_Add_ErrorMessage}",
                    HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Restore a deleted End Point
        /// </summary>
        /// <param name="id">End Point id</param>
        /// <response code="200">Returns successdata=ok, otherwise it returns a Collection+json-error in data</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Error message</response>
        [Authorize(Policy = "Administrator | Repository_M:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        public ActionResult<ApiCollection> Restore(int id)
        {
            try
            {
                var correlationId = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
                // Restore is given the entity loaded by GetById, whereas Delete below only needs a
                // stub carrying the id.
                _endPointManager.Restore(_endPointManager.GetById(id), correlationId);
                // Reached only if Restore doesn't throw. On a throw the catch returns 500, and
                // cached pages keep their old content until their ten seconds end.
                InvalidateListCache();

                // The body data is the text of ActionStatus.ok rather than the restored End Point.
                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.ok.ToString());

                return Ok(collection);

            }
            catch (Exception e)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to restore the End Point with Id {id}", e);

                _logger.LogError(e, "Uri: '{EndPoint_Restore_RequestUri}', {EndPoint_Restore_ErrorMessage}",
                    HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Delete End Point
        /// </summary>
        /// <param name="id">End Point id</param>
        /// <response code="200">Returns successdata=ok, otherwise it returns a Collection+json-error in data</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Error message</response>
        [Authorize(Policy = "Administrator | Repository_M:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        public ActionResult<ApiCollection> Delete(int id)
        {
            try
            {
                var correlationId = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();
                // Only EndPointId is set on the stub; every other field keeps its default.
                _endPointManager.Delete(new EndPoint { EndPointId = id }, correlationId);
                InvalidateListCache();

                // The body data is the text of ActionStatus.removed.
                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.removed.ToString());

                return Ok(collection);

            }
            catch (Exception e)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to Delete End Point with Id: {id}", e);

                _logger.LogError(e, "Uri: '{EndPoint_Delete_RequestUri}', {EndPoint_Delete_ErrorMessage}",
                    HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Delete many End Points in one request.
        /// Rows the user can't delete, or that failed for some other reason, are listed in failures[]; the rest are removed.
        /// </summary>
        /// <param name="request">{ ids: number[] }</param>
        /// <response code="200">{ successIds: number[], failures: BatchFailure[] }</response>
        /// <response code="400">Error message, Input error(s)</response>
        /// <response code="401">Unauthorized</response>
        [Authorize(Policy = "Administrator | Repository_M:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [Route("Delete/Batch")]
        [HttpPost]
        public ActionResult<ApiCollection> DeleteBatch([FromBody] IdListRequestDto request)
        {
            // RunBatch receives the request, the "End Point" label, the logger and the status to
            // report, and calls the lambda once per id with a correlation id. IsDefaultEndPoint is
            // passed as an extra refusal rule, so id 0 is refused.
            var result = BatchActionsControllerExtensions.RunBatch(
                this, request, "End Point", _logger, ActionStatus.removed,
                (id, correlationId) => _endPointManager.Delete(new EndPoint { EndPointId = id }, correlationId),
                isProtected: IsDefaultEndPoint);
            // Runs once RunBatch has returned, whatever the per-id outcomes were, and is skipped
            // only if RunBatch throws.
            InvalidateListCache();
            return result;
        }

        /// <summary>
        /// Restore many deleted End Points in one request.
        /// Rows the user can't restore, or that failed for some other reason, are listed in failures[]; the rest are restored.
        /// </summary>
        /// <param name="request">{ ids: number[] }</param>
        /// <response code="200">{ successIds: number[], failures: BatchFailure[] }</response>
        /// <response code="400">Error message, Input error(s)</response>
        /// <response code="401">Unauthorized</response>
        [Authorize(Policy = "Administrator | Repository_M:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [Route("Restore/Batch")]
        [HttpPost]
        public ActionResult<ApiCollection> RestoreBatch([FromBody] IdListRequestDto request)
        {
            // Same helper as DeleteBatch, with ActionStatus.ok as the reported status. Each id is
            // loaded with GetById before Restore, and IsDefaultEndPoint again refuses id 0.
            var result = BatchActionsControllerExtensions.RunBatch(
                this, request, "End Point", _logger, ActionStatus.ok,
                (id, correlationId) => _endPointManager.Restore(_endPointManager.GetById(id), correlationId),
                isProtected: IsDefaultEndPoint);
            // Cleared after the batch for the same reason as DeleteBatch: restored rows change
            // both the active and the all pages.
            InvalidateListCache();
            return result;
        }

        /// <summary>
        /// Add or remove the same set of Tags on many End Points in one request.
        /// Rows the user can't edit, or that failed for some other reason, are listed in failures[]; the rest are updated.
        /// </summary>
        /// <param name="request">{ action: add|remove, ids: number[], tagIds: number[] }</param>
        /// <response code="200">{ successIds: number[], failures: BatchFailure[] }</response>
        /// <response code="400">Error message, Input error(s)</response>
        /// <response code="401">Unauthorized</response>
        [Authorize(Policy = "Administrator | Repository_M:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [Route("Tags/Batch")]
        [HttpPost]
        public async Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request)
        {
            // TagChangeActions.ForItemType builds the add and remove operations for End Point
            // tags. BatchActionsControllerExtensions.RefuseIdZero is passed as its refusal rule
            // here instead of IsDefaultEndPoint.
            var result = await BatchActionsControllerExtensions.RunTagChangeBatchAsync(
                this, request, "End Point", _logger,
                Gallerel.WebAPICore.Helpers.TagChangeActions.ForItemType(_tagManager, ConfigItemTypes.EndPoint, BatchActionsControllerExtensions.RefuseIdZero));
            // Tag changes affect List results filtered by tagIds, so the cached pages are dropped
            // as well.
            InvalidateListCache();
            return result;
        }

        // The built-in monitoring End Point (id 0) is never deleted or restored.
        private static bool IsDefaultEndPoint(int id) => id == 0;

        /// <summary>
        /// Permanently delete many End Points in one request. Irreversible, and admin only.
        /// End Points that can't be permanently deleted are listed in failures[]; the rest are deleted.
        /// </summary>
        /// <param name="request">{ ids: number[] }</param>
        /// <response code="200">{ successIds: number[], failures: BatchFailure[] }</response>
        /// <response code="400">Error message, Input error(s)</response>
        /// <response code="401">Unauthorized</response>
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(200, Type = typeof(HardDeleteBatchOutcome))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("HardDelete/Batch")]
        [HttpPost]
        public async Task<ActionResult<ApiCollection>> HardDeleteBatch([FromBody] IdListRequestDto request)
        {
            // A missing body, a missing list or an empty list all end in 400 before a correlation
            // id is created or any manager is called.
            var ids = request?.Ids;
            if (ids == null || ids.Count <= 0)
                return BadRequest(ApiCollectionHelper.GetApiCollection(400, "No End Point ids were given."));

            try
            {
                // One correlation id covers the whole batch, unlike RunBatch, which passes one
                // into each per-id call.
                var correlationId = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

                // RunAsync wraps the manager call with the logger and a label that includes the
                // count. For example, three ids give "Permanently delete 3 End Points".
                var outcome = await HardDeleteResponse.RunAsync(
                    () => _endPointManager.HardDelete(ids, correlationId),
                    _logger,
                    $"Permanently delete {ids.Count} End Points");

                // Reached only once RunAsync completes, and runs whatever outcome it carries.
                InvalidateListCache();

                // HardDeleteBatchOutcome.From pairs the requested ids with the outcome to build
                // the response body.
                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, HardDeleteBatchOutcome.From(ids, outcome)));
            }
            catch (Exception e)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Permanently delete End Points", e);

                _logger.LogError(e, "Uri: '{EndPoint_HardDeleteBatch_RequestUri}', {EndPoint_HardDeleteBatch_ErrorMessage}",
                    HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Dry-run the permanent-delete of the given End Points: which of them would be refused, and why,
        /// without deleting anything. Read-only.
        /// </summary>
        /// <param name="request">{ ids: number[] }</param>
        /// <response code="200">{ items: [{ id, outcome: refuse, reason }] }</response>
        /// <response code="400">Error message, Input error(s)</response>
        /// <response code="401">Unauthorized</response>
        [Authorize(Policy = "Administrator")]
        [ProducesResponseType(200, Type = typeof(RepositoryHardDeleteImpact))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("HardDelete/Impact")]
        [HttpPost]
        public Task<ActionResult<ApiCollection>> HardDeleteImpact([FromBody] IdListRequestDto request) =>
            RepositoryHardDeleteActions.RunHardDeleteImpactAsync(
                this, request, ArticleLinkEntityType.EndPoint, "End Point", _repositoryHardDeleteManager, _logger);

        /// <summary>
        /// Get Log Points
        /// </summary>
        /// <param name="id">End Point id</param>
        /// <param name="query">Optional query: paging and time range for log point purging validity check</param>
        /// <response code="200">Returns information about the log point</response>
        /// <response code="500">Error message</response>
        /// <response code="503">Service Unavailable, retry shortly.</response>
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<LogPoint>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [ProducesResponseType(503, Type = typeof(Error))]
        [Route("{id:int}/LogPoints")]
        [HttpGet]
        public ActionResult<ApiCollection> LogPoints(int id, [FromQuery] LogPointsQueryDto query = null)
        {
            // The try covers the default query and the manager call, so a failure in either
            // becomes a 500 that names the End Point id.
            try
            {
                // A request without query parameters still gets a default query object, so
                // query.Page and query.NumberOfItems below always have values.
                query ??= new LogPointsQueryDto();

                var total = 0;
                // The message-type argument is null here. total comes back through the out
                // parameter and feeds the pagination, while logPoints is the returned page itself.
                var logPoints = _logPointManager.GetByEndPointIdOrMessageTypeId(id, null, query.ToLogPointsQuery(), out total);

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, logPoints, new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(total, query.Page, query.NumberOfItems));

                return Ok(collection);

            }
            catch (Exception e)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get Log Points for End Point with Id: {id}", e);

                _logger.LogError(e, "Uri: '{EndPoint_LogPoints_RequestUri}', {EndPoint_LogPoints_ErrorMessage}",
                    HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Get List of used End Point Types
        /// </summary>
        /// <param name="includeDeletedEndPoints">Include deleted End Points</param>
        /// <param name="numberOfItems">Number of End Points to get</param>
        /// <param name="page">Selected page</param>
        /// <param name="filter">Selected filter</param>
        /// <response code="200">List of End Point Types</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Error message</response>
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<EndPointType>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("EndPointTypes")]
        [HttpGet]
        public ActionResult<ApiCollection> ListEndPointTypes(bool includeDeletedEndPoints = false, int numberOfItems = 25, int page = 1, string filter = "")
        {
            // This action has no try/catch: a manager exception goes to the ASP.NET Core pipeline
            // instead of becoming an ApiCollection 500.
            IList<Gallerel.Libraries.Model.Config.EndPointType> endPointTypes = new List<Gallerel.Libraries.Model.Config.EndPointType>();
            var totalNumberOfItems = 0;

            // The flag chooses the WithEndPoints or WithActiveEndPoints manager pair. The same
            // choice is made again for the rows below, so the count and the page agree.
            if (includeDeletedEndPoints)
            {
                totalNumberOfItems = _endPointTypeManager.CountAllWithEndPoints(filter);
            }
            else
            {
                totalNumberOfItems = _endPointTypeManager.CountAllWithActiveEndPoints(filter);
            }

            // Rows are fetched only when the page check passes; otherwise the empty list goes out
            // with the counted total.
            if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
            {
                if (includeDeletedEndPoints)
                {
                    endPointTypes = _endPointTypeManager.GetAllWithEndPoints(numberOfItems, page, filter);
                }
                else
                {
                    endPointTypes = _endPointTypeManager.GetAllWithActiveEndPoints(numberOfItems, page, filter);
                }
            }

            // Computed after the count so it can reuse totalNumberOfItems when no filter is set.
            var unfilteredCount = UnfilteredEndPointTypesCount(includeDeletedEndPoints, filter, totalNumberOfItems);

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endPointTypes.ToList(), new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });

            return Ok(collection);
        }

        /// <summary>
        /// Retrieves metric-graph data for the specified metrics over a time range and shapes it into the format the web UI expects.
        /// </summary>
        /// <param name="metricIds">A comma-separated list of metric IDs identifying the metrics to retrieve.</param>
        /// <param name="metricIntervalType">The interval at which metric values are aggregated (for example hourly/daily/monthly).</param>
        /// <param name="graphType">The type of graph to produce. Defaults to <see cref="GraphType.Bar"/>.</param>
        /// <param name="options">A JSON string with optional preprocessing settings - <c>timeRange</c> (UI preset, e.g. "monthly") and
        /// <c>startDate</c>/<c>endDate</c>. When the date range is not provided, the current month is used.</param>
        /// <response code="200">Returns the metric graph data.</response>
        /// <response code="400">Bad request, at least one provided metric ID was invalid.</response>
        /// <response code="401">Unauthorized.</response>
        /// <response code="404">Retrieval error.</response>
        /// <response code="500">Error message, unexpected exception.</response>
        [Authorize("Authenticated")]
        [ProducesResponseType(200)]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("Graph")]
        [HttpGet]
        [ActionName("Graph")]
        public ActionResult<ApiCollection> Graph(string metricIds, MetricIntervalTypes metricIntervalType, GraphType graphType = GraphType.Bar, string options = null)
        {
            // Parsing options, loading metrics and shaping the graph all sit inside this try; a
            // parse failure, for example, becomes a 500 with "Failed to get Graph data".
            try
            {
                // Label returned in the graph options; a non-blank TimeRange in options replaces
                // it. It has no effect on which dates are read.
                var timeRange = "monthly";

                // Stays null unless options supply both dates; null later means the current month.
                DateTimeRange dateTimeRange = null;

                if (!String.IsNullOrWhiteSpace(options))
                {
                    // Malformed JSON makes Newtonsoft throw, ending in the 500 branch. The literal
                    // text null deserializes to null, and the property reads below then throw into
                    // the same 500.
                    var deserializedOptions = JsonConvert.DeserializeObject<GraphOptionsModel>(options);

                    // Both dates must be present. If only one is sent, it is ignored and the month
                    // default applies.
                    if (!String.IsNullOrWhiteSpace(deserializedOptions.StartDate) &&
                       !String.IsNullOrWhiteSpace(deserializedOptions.EndDate))
                    {
                        // DateTime.Parse uses the server's current culture, and ToUniversalTime
                        // treats a value without an offset as local time; a date-only string, for
                        // instance, becomes local midnight shifted to UTC.
                        dateTimeRange = new DateTimeRange(DateTime.Parse(deserializedOptions.StartDate).ToUniversalTime(), DateTime.Parse(deserializedOptions.EndDate).ToUniversalTime());
                    }

                    // Only the returned label changes here; the data range comes from the dates
                    // alone.
                    if (!String.IsNullOrWhiteSpace(deserializedOptions.TimeRange))
                    {
                        timeRange = deserializedOptions.TimeRange;
                    }
                }

                //Get Metrics
                var metrics = Gallerel.WebAPICore.Helper.MetricsHelper.GetMetrics(metricIds, out List<Error> errors);

                //Get MetricValues
                List<LogPoint> logPoints;

                // The default range runs from the first to the end of the last day of the current
                // month in server local time, not converted to UTC. In a 30-day month that is day 1
                // 00:00 to day 30 23:59:59.9999999.
                if (dateTimeRange is null)
                {
                    var now = DateTime.Now;

                    dateTimeRange = new DateTimeRange(new DateTime(now.Year, now.Month, 1), new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month)).AddDays(1).AddTicks(-1));
                }

                // The list from GetMetrics is replaced by the one GetMetricValues returns, with
                // values for the interval and range.
                metrics = _metricManager.GetMetricValues(metrics, metricIntervalType, dateTimeRange);

                // Log points are looked up from these metrics, and both lists go to
                // GetLogPointMetrics below.
                logPoints = _logPointManager.GetByMetrics(metrics);

                // Any error that GetMetrics collected for the metricIds turns the whole request
                // into a 400, even when other ids were valid.
                if (errors.Count > 0)
                {
                    var errorCollectionBadRequest = ApiCollectionHelper.GetApiCollection(400, $"Bad Request, Input error(s)", errors);
                    return BadRequest(errorCollectionBadRequest);
                }

                // The graph name is fixed; only the graph type and the time-range label vary per
                // request.
                var action = new GraphAction
                {
                    GraphType = graphType,

                    Options = new GraphOptions()
                    {
                        Name = "Number of events",
                        TimeRange = timeRange
                    }
                };

                // The output is shaped from the action, ConfigItemTypes.ItemType_MetricLine, the
                // interval and the resolved date range.
                var data = Gallerel.WebAPICore.Helper.MetricsHelper.GetLogPointMetrics(metrics, logPoints, action, ConfigItemTypes.ItemType_MetricLine, metricIntervalType, dateTimeRange);

                var model = ApiCollectionHelper.GetOkApiCollection(HttpContext, data);

                return Ok(model);
            }
            catch (Exception e)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to get Graph data", e);

                _logger.LogError(e, "Uri: '{EndPoint_Graph_RequestUri}', {EndPoint_Graph_ErrorMessage}",
                    HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }


        /// <summary>
        /// Is the given End Point name / URI / direction / type / log agent combination available?
        /// For edit, the End Point's own id is supplied so it does not clash with itself.
        /// 200 { data: true } = available, { data: false } = already taken.
        /// </summary>
        /// <param name="name">Proposed End Point name</param>
        /// <param name="uri">Proposed URI</param>
        /// <param name="direction">Direction</param>
        /// <param name="endPointTypeId">End Point type id</param>
        /// <param name="logAgentId">Log Agent id, may be empty</param>
        /// <param name="id">End Point id when editing, so the End Point does not clash with itself</param>
        /// <response code="200">{ data: bool }</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Error</response>
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [Route("IsUnique")]
        [Route("{id:int}/IsUnique")]
        [HttpGet]
        [ActionName("IsUnique")]
        public ActionResult<ApiCollection> GetIsUnique(string name, string uri, Direction direction, int endPointTypeId, int? logAgentId, int? id = null)
        {
            // Validation, the uniqueness lookup and the existence check all run inside this try; a
            // throw becomes a 500 that quotes the proposed name.
            try
            {
                // A throwaway End Point holding just these values is built so ValidateItem can
                // apply the model's rules. A LogAgent object is always attached, even when
                // logAgentId is null.
                var endPoint = new EndPoint
                {
                    EndPointId = id,
                    Name = name,
                    URI = uri,
                    DirectionId = direction,
                    EndPointType = new EndPointType { EndPointTypeId = endPointTypeId },
                    LogAgent = new LogAgent { LogAgentId = logAgentId }
                };

                // Input that fails the model rules gives 400 before any uniqueness lookup.
                var errors = ValidationHelper.ValidateItem(endPoint);

                if (errors.Count > 0)
                {
                    var errorCollectionBadRequest = ApiCollectionHelper.GetApiCollection(400, $"Bad Request, Input error(s)", errors);
                    return BadRequest(errorCollectionBadRequest);
                }

                // Uniqueness is checked before the id is looked up, so a clash answers false even
                // for an id that matches no End Point; only a free combination goes on to the
                // existence check.
                if (!IsUniqueEndPointAvailable(name, uri, direction, endPointTypeId, logAgentId, id))
                {
                    var collectionNotUnique = ApiCollectionHelper.GetOkApiCollection(HttpContext, false);
                    return Ok(collectionNotUnique);
                }

                // For edit checks, an id that matches no End Point gives 404 instead of true.
                if (id != null)
                {
                    var existingEndPoint = _endPointManager.GetById((int)id);

                    if (existingEndPoint == null)
                    {
                        var temporaryErrorCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided EndpointId '{id}' does not match with any of the existing End Points");
                        return NotFound(temporaryErrorCollection);
                    }
                }

                // Reached when the combination is free and, if an id was given, that End Point
                // exists.
                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);

                return Ok(collection);

            }
            catch (Exception e)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to evaluate if the End Point '{name}' is unique, or not", e);

                _logger.LogError(e, "Uri: '{EndPoint_IsUnique_RequestUri}', {EndPoint_IsUnique_ErrorMessage}",
                    HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }


        /// <summary>
        /// Get top month
        /// </summary>
        /// <param name="fromDate">From Date. Example: Datetime: 2021-01-01</param>
        /// <param name="toDate">To Date</param>
        /// <response code="200">End Points per month collection</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Error message, Not Found</response>
        /// <response code="500">Error message</response>
        [Authorize("Authenticated")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<int>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("EndPointsPerMonth")]
        [HttpGet]
        [ActionName("EndPointsPerMonth")]
        public ActionResult<ApiCollection> WidgetEndPointsPerMonth(DateTime fromDate, DateTime? toDate = null)
        {
            // _endPointManager.GetAll is passed as a method group, so C# picks the overload that
            // fits the delegate WidgetPerMonth expects. The service calls it and builds the
            // per-month collection for fromDate through toDate. This action has no try/catch.
            var collection = _widgetService.WidgetPerMonth(_endPointManager.GetAll, HttpContext, CustomMetaDataRepositoryTypes.EndPoints, fromDate, toDate);

            // GetApiCollectionFromCollection wraps a collection the service has already built,
            // rather than wrapping raw items as GetOkApiCollection does elsewhere.
            var model = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

            return Ok(model);
        }


        /// <summary>
        /// Get Transport Contracts
        /// </summary>
        /// <param name="id">End Point id</param>
        /// <response code="200">Transport Contracts collection</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Error message, Not Found</response>
        /// <response code="500">Error message</response>
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<int>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/TransportContracts")]
        [HttpGet]
        [ActionName("TransportContracts")]
        public ActionResult<ApiCollection> TransportContract(int id)
        {
            // -1 is passed as the message-type argument together with the End Point id. With no
            // try/catch, a failure leaves through the pipeline.
            var collection = _transportContractManager.GetByMessageTypeIdAndEndPointId(-1, id);

            // Returned as-is, without pagination.
            var model = ApiCollectionHelper.GetOkApiCollection(HttpContext, collection);

            return Ok(model);
        }


        /// <summary>
        /// Retrieve the C4 diagram sets that currently reference this End Point in at least one C4 shape.
        /// Only diagram sets the current user may read are returned.
        /// </summary>
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Gallerel.Libraries.Model.Config.C4DiagramUsageModel>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [Route("{id:int}/c4usage")]
        [HttpGet]
        [ActionName("C4Usage")]
        public async Task<ActionResult> GetC4Usage(
            int id,
            [FromServices] Gallerel.Libraries.Core.C4DiagramRepository c4Diagrams,
            [FromServices] Gallerel.WebAPICore.Services.IC4DiagramSetSecurityService c4DiagramSetSecurity)
        {
            try
            {
                var readableC4DiagramSetSecurityService = c4DiagramSetSecurity;
                // Collects every diagram usage for the End Point first.
                var usage = await c4Diagrams.GetEndPointC4UsageAsync(id);
                // Then drops the usages whose C4DiagramSetId the current user may not read, so
                // only readable sets come back.
                var readableUsage = await readableC4DiagramSetSecurityService.KeepReadableC4DiagramSetsAsync(usage, item => item.C4DiagramSetId);
                // Returns the plain list rather than an ApiCollection, unlike the other actions.
                return Ok(readableUsage);
            }
            catch (Exception e)
            {
                // Only the End Point id is logged, and the 500 is sent without a body.
                _logger.LogError(e, "Could not retrieve C4 usage for End Point {EndPointId}", id);
                return StatusCode(500);
            }
        }


        /// <summary>
        /// Get all Custom MetaData whose Repository Type is "End Point"
        /// </summary>
        /// <response code="200">Custom MetaData collection</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Error message</response>
        [Authorize(Policy = "Administrator | Repository_A:Repository_EndPoints")]
        [ProducesResponseType(201, Type = typeof(CustomMetaData))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [ActionName("CustomMetaDatas")]
        [Route("CustomMetaDatas")]
        [HttpGet]
        public virtual ActionResult<ApiCollection> CustomMetaDatas()
        {
            try
            {
                // Not paged: every custom metadata definition for the End Point repository type is
                // returned.
                var customMetaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.EndPoints);

                // The pagination carries the full list count, with -1 passed for both page and
                // page size.
                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaDatas, new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(customMetaDatas.Count, -1, -1));

                return Ok(collection);

            }
            catch (Exception e)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Could not load Custom Meta Datas", e);

                _logger.LogError(e, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}",
                    HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Get total count for End Point Types
        /// </summary>
        private int UnfilteredEndPointTypesCount(bool includeDeletedEndPoints, string filter, int totalNumberOfItems)
        {
            int unfilteredEndPointTypesCount;

            // With no filter, the filtered total already is the unfiltered one, which saves a
            // second count. If instead filter "soap" matched 3 of 12 types, the empty-filter count
            // below returns 12.
            if (string.IsNullOrEmpty(filter))
            {
                unfilteredEndPointTypesCount = totalNumberOfItems;
            }
            else
            {
                // Makes the same deleted-or-active choice as the caller, so both numbers count the
                // same kind of set.
                if (includeDeletedEndPoints)
                {
                    unfilteredEndPointTypesCount = _endPointTypeManager.CountAllWithEndPoints("");
                }
                else
                {
                    unfilteredEndPointTypesCount = _endPointTypeManager.CountAllWithActiveEndPoints("");
                }
            }

            return unfilteredEndPointTypesCount;
        }

        /// <summary>
        /// Looks for a stored End Point with the same name, URI, direction, type and log agent.
        /// None found means available, and a match is still acceptable only when it is the End
        /// Point being edited. For example, editing id 7 while the lookup returns id 7 gives true;
        /// a returned id 9 gives false; with endPointId null, any match gives false.
        /// </summary>
        private bool IsUniqueEndPointAvailable(string endPointName, string endPointUri, Direction endPointDirectionId, int endPointTypeId, int? logAgentId, int? endPointId = null)
        {
            var endpoint = _endPointManager.GetByNameUriDirectionTypeAgent(endPointName, endPointUri, endPointDirectionId, endPointTypeId, logAgentId);

            //Empty, OK!
            if (endpoint == null)
            {
                return true;
            }

            //It is the same ID or not
            if (endPointId != null)
            {
                if (endpoint.EndPointId == endPointId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Loads custom fields every time, custom metadata only on request, and replaces the log
        /// agent reference with the manager's full copy. EndPointId.Value throws if the id is null,
        /// so this expects End Points that have ids.
        /// </summary>
        private void IncludeReferences(EndPoint endPoint, bool includeLogAgent = true, bool includeCustomMetaDatas = false)
        {
            endPoint.CustomFields = _customFieldManager.GetCustomFieldsByEndPointId(endPoint.EndPointId.Value);

            if (includeCustomMetaDatas)
                endPoint.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByEndPointId(endPoint.EndPointId.Value);

            // The End Point's LogAgent is replaced wholesale, and becomes null if GetById finds
            // nothing. An attached agent whose id is null makes .Value throw.
            if (includeLogAgent && endPoint.LogAgent != null)
            {
                endPoint.LogAgent = _logAgentManager.GetById(endPoint.LogAgent.LogAgentId.Value);
            }

        }

        /// <summary>
        /// Decorates one End Point in place for the current user. Log agent and custom metadata are
        /// reloaded only through IncludeReferences, so includeLogAgent and includeCustomMetaDatas
        /// have no effect unless includeCustomFields is true.
        /// </summary>
        private void ModifyEndPointsBeforeReturn(EndPoint endPoint, bool includeCustomFields = false, bool includeLogAgent = true, bool includeCustomMetaDatas = false, bool includeServices = false)
        {
            // Get Custom Fields
            if (includeCustomFields)
            {
                IncludeReferences(endPoint, includeLogAgent, includeCustomMetaDatas);
            }

            // Permissions are fetched on each call, so decorating a page of 25 End Points asks the
            // permissions service 25 times.
            var permissions = _permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser);

            // Services are loaded only when requested and when the user holds
            // PERMISSIONS_EDIT_SERVICES. Otherwise the property is set to null, clearing whatever
            // the manager had put there.
            endPoint.Services = includeServices && Libraries.Model.Config.Permission.IsPermitted(permissions, PermissionObjectTypes.PERMISSIONS_EDIT_SERVICES)
                ? _serviceManager.GetLightByEndPointId(endPoint.EndPointId.Value)
                : null;

            // Without the PLUGIN permission, the first and last seen times are blanked before the
            // object leaves the controller.
            if (!Libraries.Model.Config.Permission.IsPermitted(permissions, PermissionObjectTypes.PLUGIN))
            {
                endPoint.EventFirstSeen = null;
                endPoint.EventLastSeen = null;
            }
        }

        /// <summary>
        /// Applies the single-item overload to each End Point with services always off. Its
        /// includeLogAgent defaults to false, unlike the single overload's true.
        /// </summary>
        private void ModifyEndPointsBeforeReturn(List<EndPoint> endPoints, bool includeCustomFields = false, bool includeLogAgent = false, bool includeCustomMetaDatas = false)
        {
            foreach (var endPoint in endPoints)
            {
                ModifyEndPointsBeforeReturn(endPoint, includeCustomFields, includeLogAgent, includeCustomMetaDatas, false);
            }
        }

        /// <summary>
        /// Get total count
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, Direction? direction, EndPointType endPointType, LogAgent logAgentSource, int totalNumberOfItems)
        {
            int unfilteredCount;

            // Only filter, direction, type and agent decide this shortcut; when all four are
            // absent, the count already taken is reused. For example, with includeDeleted false
            // and filter "erp" matching 4, the result is CountAllActive() with no arguments, say
            // 40.
            if (string.IsNullOrEmpty(filter) && direction == null && endPointType == null && logAgentSource == null)
            {
                unfilteredCount = totalNumberOfItems;
            }
            else
            {
                // Follows the caller's deleted-or-active choice, so the total is measured over the
                // same kind of set as the filtered count.
                if (includeDeleted)
                {
                    unfilteredCount = _endPointManager.CountAll();
                }
                else
                {
                    unfilteredCount = _endPointManager.CountAllActive();
                }
            }

            return unfilteredCount;
        }

        /// <summary>
        /// Called after each write so List doesn't keep serving pages for up to ten seconds after a
        /// change. It passes the shared prefix instead of individual keys, because the keys depend
        /// on every combination of List parameters.
        /// </summary>
        private void InvalidateListCache() => _cache.Invalidate(ListCacheKeyPrefix);
    }
}
