/*
 * Serves read endpoints under api/Resources for monitored resources. These are a filtered, paged
 * list cached for ten seconds per distinct parameter set, a preview of the resources a posted
 * monitor view definition would match, and a single resource or its custom metadata by id. The
 * list and preview hand counting, filtering and paging to the resource manager, then wrap the
 * result in the API collection format with pagination and extra response headers. The single-item
 * endpoints decide access first: administrators pass, and other callers pass only when a monitor
 * view holding the resource is also visible to one of their roles. The list, preview and metadata
 * endpoints log any exception with the request URI and return it as a 500 collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using LazyCache;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using Microsoft.AspNetCore.Authorization;
using ActionNameAttribute = Microsoft.AspNetCore.Mvc.ActionNameAttribute;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Gallerel.WebAPICore.ApiControllers
{
    /// <summary>
    ///     Provides endpoints for Resources.
    ///     Data is read in from database with CacheManager.
    ///     A master cache instance is created when WEBAPIs starts.
    ///     This instance in memory is operated with add, update and delete operations from the API,
    ///     but is in sync with the DB at a regulare intervall by the CacheManager.
    /// </summary>
    [ApiController]
    [Route("api/Resources")]
    public partial class ResourcesController : ControllerBase
    {
        /// <summary>
        /// Application-wide LazyCache instance; List stores its computed collection and header
        /// tuple here under a key built from every query parameter, so identical requests inside
        /// the expiry window share one result.
        /// </summary>
        private readonly IAppCache _cache;

        // Cache key prefixes
        private const string ListCacheKeyPrefix = "Resources_LiveList_";
        private const string StatusByServiceIdsCacheKeyPrefix = "Resources_StatusByServiceIds_";
        private const string StatusByContractIdsCacheKeyPrefix = "Resources_StatusByContractIds_";
        private readonly IConfiguration _configuration;

        private readonly CustomMetaDataManager _customMetaDataManager;
        private readonly CustomMetaDataService _customMetaDataService;
        private readonly ILogger<ResourcesController> _logger;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ResourceManager _resourceManager;
        private readonly MonitorViewManager _monitorViewManager;
        private readonly MonitorEventManager _monitorEventManager;
        private readonly MonitorAgentManager _monitorAgentManager;
        private readonly SystemParameterManager _systemParameterManager;
        private readonly ServiceManager _serviceManager;
        private readonly AuditManager _auditManager;
        private readonly AutoHealingManager _autoHealingManager;
        private readonly CacheService _cacheService;
        private readonly PermissionsService _permissionsService;
        /// <summary>
        /// Supplies the current user, the administrator check used by Get and CustomMetaDatasById,
        /// and the per-user cache key that List mixes into its key when article counts are
        /// requested.
        /// </summary>
        private readonly UserService _userService;
        private readonly MonitorViewService _monitorViewService;
        private readonly TagManager _tagManager;
        private readonly ArticleManager _articleManager;

        internal const string REVIEW_DIAG = "Please review the diagnostics file for additional information.";

        /// <summary>
        /// Every dependency arrives through ASP.NET Core dependency injection and is kept in a
        /// readonly field; the constructor makes no calls, so creating the controller for a request
        /// cannot fail on its own.
        /// </summary>
        public ResourcesController(ILogger<ResourcesController> logger,
            IAppCache cache,
            IConfiguration configuration,
            IHttpClientFactory httpClientFactory,
            ResourceManager resourceManager,
            MonitorViewManager monitorViewManager,
            MonitorEventManager monitorEventManager,
            CustomMetaDataManager customMetaDataManager,
            MonitorAgentManager monitorAgentManager,
            SystemParameterManager systemParameterManager,
            ServiceManager serviceManager,
            AuditManager auditManager,
            CustomMetaDataService customMetaDataService,
            AutoHealingManager autoHealingManager,
            CacheService cacheService,
            PermissionsService permissionsService,
            UserService userService,
            MonitorViewService monitorViewService,
            TagManager tagManager,
            ArticleManager articleManager)
        {
            this._tagManager = tagManager;
            this._articleManager = articleManager;

            _logger = logger;
            _cache = cache;
            _configuration = configuration;
            _httpClientFactory = httpClientFactory;
            _resourceManager = resourceManager;
            _monitorViewManager = monitorViewManager;
            _monitorEventManager = monitorEventManager;
            _customMetaDataManager = customMetaDataManager;
            _monitorAgentManager = monitorAgentManager;
            _systemParameterManager = systemParameterManager;
            _serviceManager = serviceManager;
            _auditManager = auditManager;
            _customMetaDataService = customMetaDataService;
            _autoHealingManager = autoHealingManager;
            _cacheService = cacheService;
            _permissionsService = permissionsService;
            _userService = userService;
            _monitorViewService = monitorViewService;
        }

        /// <summary>
        ///     Returns a list with Resources.
        ///     Resource has 1 attribute usually related with a specific resourcetype to a Monitor Agent, like a RabbitMQ Queue.
        ///     Attributes for a ResourceType is configured within Gallerel.
        ///     To get data from the back end a Monitor Agent is installed/configured and schedules to get the data.
        ///     Only users in roles "Administrator" or "Repository" can call this END-POINT.
        /// </summary>
        /// <param name="includeDeleted">Optional, default is False.</param>
        /// <param name="numberOfItems">Optional, default is 25.</param>
        /// <param name="page">Optional, default is 1.</param>
        /// <param name="filter">Optional, default is empty.</param>
        /// <param name="monitorAgentIds">Optional, default is empty.</param>
        /// <param name="categoryIds">Optional, default is empty.</param>
        /// <param name="resourceIds">Optional, default is empty.</param>
        /// <param name="applicationIds">Optional, default is empty.</param>
        /// <param name="includedNames">Optional, default is empty.</param>
        /// <param name="excludedResourceIds">Optional, default is empty.</param>
        /// <param name="statusCode">Optional, default is empty.</param>
        /// <param name="customMetaDataFiltersJson">
        ///     Optional, a list with customMetaDatas that a Resource can have, default is
        ///     empty.
        /// </param>
        /// <param name="includeMonitorViewsCount">Optional, default is False.</param>
        /// <param name="autoHealingStates"></param>
        /// <param name="orderBy"></param>
        /// <param name="andOperator"></param>
        /// <param name="tagIds">Comma separated tag ids to filter Resources that have one of (OR) or all of (AND) the specified tags.</param>
        /// <param name="includeArticleCount">Optional, default is false. When true, each Resource item includes an ArticleCount property.</param>
        /// <response code="200">Returns a list with Resources.</response>
        /// <response code="401">Unauthorized Request.</response>
        /// <response code="400">Bad Request or Input errors.</response>
        /// <response code="500">Internal Server Error when processing request.</response>  
        /// <returns>Resources.</returns>
        [Authorize(Policy = "Administrator | Repository")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Resource>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpGet]
        [Route("")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1,
            string filter = "",
            string monitorAgentIds = "", string categoryIds = "", string applicationIds = "",
            int? statusCode = null,
            bool includeMonitorViewsCount = false,
            string orderBy = null, string autoHealingStates = "", string customMetaDataFiltersJson = null,
            string resourceIds = "", string includedNames = "", string includedApplicationNames = "",
            string excludedResourceIds = "",
            bool andOperator = true,
            string tagIds = "",
            bool includeArticleCount = false,
            [FromServices] Services.IArticleLinkReadAccess linkAccess = null)
        {
            // Everything from filter parsing to shaping the response sits in one try block, so an
            // exception from parsing, the cache factory or collection building becomes a logged
            // 500 collection instead of escaping the action.
            try
            {
                // The JSON filter string is parsed before the cache key is built, so the key can
                // hold the cache service's text form of the parsed filters rather than the raw
                // JSON.
                var customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                // Build cache key from all filter parameters
                var extraUserKeyMeta = includeArticleCount ? (_userService.GetCurrentUser()?.CacheKey ?? string.Empty) : string.Empty;
                // Joins every parameter with underscores, and string.Join turns null items into
                // empty strings, so with all defaults the key begins "_25_1__" (null
                // includeDeleted, 25 items, page 1, empty filter). The current user's cache key is
                // appended only when includeArticleCount is true, so lists with article counts are
                // kept per user while all other lists are shared by every caller sending the same
                // parameters.
                var cacheKeyBuilder = string.Join("_",
                    includeDeleted?.ToString(),
                    numberOfItems.ToString(),
                    page.ToString(),
                    filter,
                    monitorAgentIds.ToString(),
                    categoryIds.ToString(),
                    applicationIds.ToString(),
                    resourceIds.ToString(),
                    statusCode?.ToString(),
                    includedNames.ToString(),
                    includedApplicationNames.ToString(),
                    excludedResourceIds.ToString(),
                    includeMonitorViewsCount.ToString(),
                    autoHealingStates.ToString(),
                    _cacheService.ToStringForCache(customMetaDataFilters),
                    orderBy?.ToString(),
                    andOperator.ToString(),
                    tagIds,
                    includeArticleCount.ToString(),
                    extraUserKeyMeta);

                // Cache for 10 seconds
                var (collection, headers) = _cache.GetOrAdd(
                    ListCacheKeyPrefix + cacheKeyBuilder,
                    () => _resourceManager.GetListItemsCount(includeDeleted ?? false,
                        filter,
                        _resourceManager.GetMonitorAgents(numberOfItems, page, monitorAgentIds),
                        _resourceManager.GetCategories(categoryIds),
                        _resourceManager.GetApplications(applicationIds),
                        _resourceManager.GetResources(resourceIds),
                        _resourceManager.GetMonitorStatusCodes(statusCode),
                        _resourceManager.GetMonitorStatusCodes(includedNames),
                        _resourceManager.GetMonitorStatusCodes(includedApplicationNames),
                        _resourceManager.GetMonitorStatusCodes(excludedResourceIds),
                        _autoHealingManager.GetAutoHealingStates(autoHealingStates),
                        customMetaDataFilters,
                        numberOfItems, page, orderBy, andOperator,
                        _tagManager.GetTagIds(tagIds)),
                    DateTimeOffset.UtcNow.AddSeconds(10));

                // The factory yields the collection and its headers together, so a cache hit
                // replays the same headers. This wrapping step runs on every request, cached or
                // not, with the current HttpContext, while the data itself may be up to ten
                // seconds old.
                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection, headers);

                return Ok(apiCollection);
            }
            catch (Exception e)
            {
                // The error collection is built first so that the same message text goes to both
                // the log entry and the response body.
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                    "List Resources",
                    e);

                // The request URI is logged as a structured property, so the exact query string
                // behind a failure can be found and replayed.
                _logger.LogError(e, "Uri: '{ResourcesController_List_RequestUri}', {ResourcesController_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        ///     Returns a list with Resources from a MonitorView.
        ///     Resource has 1 attribute usually related with a specific resourcetype to a Monitor Agent, like a RabbitMQ Queue.
        ///     Attributes for a ResourceType is configured within Gallerel.
        ///     To get data from the back end a Monitor Agent is installed/configured and schedules to get the data.
        ///     Only users in roles "Administrator" or "Repository" can call this END-POINT.
        /// </summary>
        /// <param name="includeDeleted">Optional, default is False.</param>
        /// <param name="numberOfItems">Optional, default is 25.</param>
        /// <param name="page">Optional, default is 1.</param>
        /// <param name="filter">Optional, default is empty.</param>
        /// <param name="monitorView">Monitor View</param>
        /// <param name="statusCode">Optional, default is empty.</param>
        /// <param name="customMetaDataFiltersJson">
        ///     Optional, a list with customMetaDatas that a Resource can have, default is
        ///     empty.
        /// </param>
        /// <param name="autoHealingStates"></param>
        /// <param name="orderBy"></param>
        /// <response code="200">Returns a list with Resources.</response>
        /// <response code="401">Unauthorized Request.</response>
        /// <response code="400">Bad Request or Input errors.</response>
        /// <response code="500">Internal Server Error when processing request.</response>  
        /// <returns>Resources.</returns>
        [Authorize(Policy = "Administrator | Repository")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Resource>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpPost]
        [Route("PreviewForMonitorView")]
        public ActionResult<ApiCollection> PreviewForMonitorView([FromBody] MonitorView monitorView, bool includeDeleted = false,
            string filter = "",
            int? statusCode = null, string autoHealingStates = "", string customMetaDataFiltersJson = null,
            int numberOfItems = 25, int page = 1, string orderBy = null)
        {
            // As in List, a single try block turns any failure in parsing, validation, counting or
            // querying into a logged 500 collection.
            try
            {
                // The parsed filters are reused unchanged for the filtered count, the page query
                // and the auto-healing count, so all three agree on which resources match.
                var customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                //**** START ==> Validate API input *************************************
                var apiErrors = new List<Error>();

                // Holds at most one code, the optional statusCode value, wrapped in a list because
                // the manager methods take a list of codes.
                var resourceStatusCodes = new List<MonitorStatusCode>();

                // The apiErrors list passed in here is the one checked right after, so any problem
                // the helper records for the comma-separated ids turns the request into the
                // input-error response; the ids it returns are cast to AutoHealingState.
                var autoHealingStatesList = Other.VerifyInputIdList(autoHealingStates, "autoHealingStates", apiErrors).Select(i => (AutoHealingState)i).ToList();

                // A null statusCode leaves the list empty, which the filtersApplied check below
                // treats as no status filter.
                if (statusCode != null)
                {
                    resourceStatusCodes.Add((MonitorStatusCode)statusCode);
                }

                // Validation ends before any count or query runs, so bad input never reaches the
                // resource manager.
                if (apiErrors.Count > 0) // Something is wrong with the input
                {
                    // The error body carries code 400, title "Bad Request" and the collected
                    // errors as the data of its single item.
                    var apiBadRequestResult = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext,
                        new Collection
                        {
                            Href = HttpContext.GetRequestUri(),
                            Error = new Error { Code = StatusCodes.Status400BadRequest.ToString(), Title = "Bad Request", Message = "Input errors" },
                            Items = new List<Item> { new Item { Data = apiErrors } }
                        });

                    return BadRequest(apiBadRequestResult);
                }

                //**** END ==> Validate API input *************************************

                var resources = new List<Resource>();

                var totalCount = 0;

                var unfilteredTotalCount = 0;

                // Counts the resources the posted view would hold after all request filters; this
                // filtered total drives both the page check and the Pagination object.
                totalCount = _resourceManager.CountPreviewForMonitorView(monitorView, (bool)includeDeleted, filter, resourceStatusCodes, autoHealingStatesList, customMetaDataFilters);

                // Check if any filters are applied
                var filtersApplied = !string.IsNullOrEmpty(filter) ||
                               (resourceStatusCodes != null && resourceStatusCodes.Count() > 0) ||
                               (autoHealingStatesList != null && autoHealingStatesList.Count() > 0) ||
                               (customMetaDataFilters != null && customMetaDataFilters.Count() > 0);

                // Hämta ofiltrerat antal resultat
                if (filtersApplied)
                {
                    // A second count with every filter set to null runs only when some filter is
                    // present, giving the size of the whole view; without filters the first count
                    // already equals it and the extra query is skipped.
                    unfilteredTotalCount = _resourceManager.CountPreviewForMonitorView(monitorView, (bool)includeDeleted, null, null, null, null);
                }
                else
                {
                    unfilteredTotalCount = totalCount;
                }

                // Keeps the unfiltered figure no smaller than the filtered one, e.g. a filtered
                // count of 7 and an unfiltered count of 5 yields 7, so the header never reports
                // fewer unfiltered than filtered items.
                unfilteredTotalCount = Math.Max(unfilteredTotalCount, totalCount);

                // When ValidPaginationGetAll rejects the combination of total, page size and page,
                // resources stays empty while Pagination below still reports the total, so the
                // client gets an empty page rather than an error.
                if (ValidationHelper.ValidPaginationGetAll(totalCount, numberOfItems, page))
                {
                    resources = _resourceManager.GetPreviewForMonitorView(monitorView, includeDeleted, filter, resourceStatusCodes, autoHealingStatesList, customMetaDataFilters, numberOfItems, page, orderBy);
                }

                // Both headers are computed on every call, even when the page is empty; the
                // auto-healing count applies the same filters as totalCount, not the unfiltered
                // view.
                var outputHeaders = new Dictionary<string, string>
                {
                    {"X-Unfiltered-Number-Of-Items", unfilteredTotalCount.ToString()},
                    { "X-Number-Of-AutoHealings", _resourceManager.CountAutoHealingsForPreviewMonitorView(monitorView, (bool)includeDeleted, filter, resourceStatusCodes, autoHealingStatesList, customMetaDataFilters).ToString() }
                };

                //MonitorViews counts
                if (resources.Count > 0)
                {
                    // The page is passed through MonitorViewsCount and replaced by the returned
                    // list; an empty page skips the call.
                    resources = _resourceManager.MonitorViewsCount(resources);
                }

                // Each resource becomes an item with its own href, and Pagination is built from
                // the filtered totalCount, so page numbers refer to filtered results.
                var collection = new Collection
                {
                    Items = resources.Select(i => new Item
                    {
                        Data = i,
                        Href = ApiCollectionHelper.GetHrefForItem(i, HttpContext)
                    }).ToList(),
                    Href = HttpContext.GetRequestUri(),
                    Pagination = new Pagination(totalCount, page, numberOfItems)
                };

                // The extra headers are handed to the helper together with the collection, so the
                // unfiltered and auto-healing counts travel alongside the page.
                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection, outputHeaders);

                return Ok(apiCollection);
            }
            catch (Exception e)
            {
                // The title names the action and entity, so log entries from this endpoint can be
                // told apart from List failures.
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                    "PreviewForMonitorView - Resources",
                    e);

                _logger.LogError(e, "Uri: '{ResourcesController_PreviewForMonitorView_RequestUri}', {ResourcesController_PreviewForMonitorView_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        ///     Returns a Resource by Id.
        ///     Resource has 1 attribute usually related with a specific resourcetype to a Monitor Agent, like a RabbitMQ Queue.
        ///     Attributes for a ResourceType is configured within Gallerel.
        ///     To get data from the back end a Monitor Agent is installed/configured and schedules to get the data.
        ///     Only users in roles "Administrator" or those having access for the specific Resource's monitor views can call this END-POINT.
        /// </summary>
        /// <param name="id"></param>
        /// <response code="200">Returns a Resource.</response>
        /// <response code="401">Unauthorized Request.</response>
        /// <response code="404">Record not found.</response>
        /// <response code="500">Internal Server Error when processing request.</response>  
        /// <returns>Resource.</returns>
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpGet]
        [Route("{id:int}")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> Get(int id)
        {
            // Unlike the other endpoints, Get has no try block, so an exception from the lookups
            // below is neither logged nor wrapped here. The flag starts false, so administrators
            // skip the view lookup and pass through the administrator check repeated below.
            var monitorViewFound = false;

            if (!_userService.CurrentUserIsAdministrator())
            {
                // Monitor views that contain the requested resource, compared next against the
                // views the caller's roles can see.
                var monitorViews = _monitorViewManager.GetMonitorViewsByResource(id);
                //Get all MonitorViews for CurrentUser
                var monitorViewsForUser = _monitorViewManager.GetMonitorViewsLightByRoles(false, _userService.GetCurrentUser().Roles.ToList()).ToList();

                // Access is granted when any view holding the resource shares a MonitorViewId with
                // a view visible to the user's roles; the nested Any compares every pair, e.g. 3
                // resource views against 40 visible views makes up to 120 comparisons.
                monitorViewFound = monitorViews.Any(mvfr => monitorViewsForUser.Any(mvfu => mvfr.MonitorViewId == mvfu.MonitorViewId));
            }

            // The administrator check is repeated here because monitorViewFound stays false for
            // administrators, whose branch above never ran.
            if (monitorViewFound || _userService.CurrentUserIsAdministrator())
            {
                // Inject tags for response payload.
                var resource = WithTags(_resourceManager.GetById(id));

                // The single tagged resource is wrapped as an OK collection, unlike the list
                // endpoints, which build items with hrefs.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, resource);

                return Ok(apiCollection);
            }

            // Non-administrators with no matching view get the same 404 message as a caller asking
            // for an id that does not exist, so the response does not tell them whether the
            // resource exists.
            var apiCollection2 = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
                $"The provided Resource id '{id}' does not match with any of the existing Resource");

            return NotFound(apiCollection2);
        }

        /// <summary>
        ///     Returns all Custom Meta Datas for Resource by Resource Id.
        ///     Only users in roles "Administrator" or those having access for the specific Resource's monitor views can call this
        ///     END-POINT.
        /// </summary>
        /// <param name="id"></param>
        /// <response code="200">Returns a list Custom Meta Datas.</response>
        /// <response code="401">Unauthorized Request.</response>
        /// <response code="404">Record not found.</response>
        /// <response code="500">Internal Server Error when processing request.</response>  
        /// <returns>Custom Meta Datas.</returns>
        [ProducesResponseType(200, Type = typeof(Dictionary<int, MonitorStatusCode>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [HttpGet]
        [Route("{id:int}/CustomMetaDatas")]
        [ActionName("CustomMetaDatas")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> CustomMetaDatasById(int id)
        {
            // Access checks sit inside the try block here, so a failure while loading views or
            // roles is logged and returned as a 500 collection.
            try
            {
                // Same access rule as Get: administrators skip the lookup, other callers need a
                // monitor view shared between the resource and their roles.
                var monitorViewFound = false;

                if (!_userService.CurrentUserIsAdministrator())
                {
                    var monitorViews = _monitorViewManager.GetMonitorViewsByResource(id);
                    //Get all MonitorViews for CurrentUser
                    var monitorViewsForUser = _monitorViewManager.GetMonitorViewsLightByRoles(false, _userService.GetCurrentUser().Roles.ToList()).ToList();

                    monitorViewFound = monitorViews.Any(mvfr => monitorViewsForUser.Any(mvfu => mvfr.MonitorViewId == mvfu.MonitorViewId));
                }

                if (monitorViewFound || _userService.CurrentUserIsAdministrator())
                {
                    // Each custom metadata entry becomes an item holding only its data, with no
                    // href, wrapped in one OK collection.
                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext,
                        _customMetaDataManager.GetCustomMetaDatasByResourceId(id).Select(i => new Item
                        {
                            Data = i
                        }).ToList());

                    return Ok(apiCollection);
                }

                // As in Get, a caller without access receives the same 404 message as one asking
                // for an unknown id.
                var apiCollection2 = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
                    $"The provided Resource id '{id}' does not match with any of the existing Resource");

                return NotFound(apiCollection2);
            }
            catch (Exception e)
            {
                // The resource id is placed in the error title, so the log entry shows which
                // resource's metadata failed to load.
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                    $"Get Custom Meta Data for Resource by Id: {id}",
                    e);

                _logger.LogError(e, "Uri: '{ResourcesController_CustomMetaDatasById_RequestUri}', {ResourcesController_CustomMetaDatasById_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }
    }
}
