/*
 * Serves the Resource endpoints under api/Resources: a filtered, paged list, a preview of the
 * resources a MonitorView settings object would select, and per-resource lookups of the resource
 * itself and of its custom metadata. List builds a cache key from its query arguments and keeps
 * ResourceManager's live result for ten seconds. PreviewForMonitorView validates its inputs, runs
 * several counts, fetches one page and adds count headers. Get and CustomMetaDatasById let
 * administrators through, and otherwise require that a MonitorView referencing the resource is
 * also visible to the user's roles. Results are wrapped in ApiCollection through
 * ApiCollectionHelper.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using Error = Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error;

namespace Gallerel.WebAPICore.ApiControllers;

[ApiController]
[Route("api/Resources")]
public partial class ResourcesController : ControllerBase
{
    private readonly ILogger<ResourcesController> _logger;
    /// <summary>
    /// LazyCache application cache; List stores its query results here with a ten-second absolute
    /// expiry, so it is shared by every request that builds the same key.
    /// </summary>
    private readonly IAppCache _cache;
    private readonly IConfiguration _configuration;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ResourceManager _resourceManager;
    private readonly MonitorViewManager _monitorViewManager;
    private readonly MonitorEventManager _monitorEventManager;
    private readonly CustomMetaDataManager _customMetaDataManager;
    private readonly MonitorAgentManager _monitorAgentManager;
    private readonly SystemParameterManager _systemParameterManager;
    private readonly ServiceManager _serviceManager;
    private readonly AuditManager _auditManager;
    private readonly CustomMetaDataService _customMetaDataService;
    private readonly AutoHealingManager _autoHealingManager;
    private readonly CacheService _cacheService;
    private readonly PermissionsService _permissionsService;
    private readonly UserService _userService;
    private readonly MonitorViewService _monitorViewService;

    internal const string REVIEW_DIAG = "Please review the diagnostics file for additional information.";

    /// <summary>
    /// Every dependency arrives through dependency injection and is stored as given; nothing here
    /// checks for null.
    /// </summary>
    public ResourcesController(
        ILogger<ResourcesController> logger,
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
        MonitorViewService monitorViewService)
    {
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

    /// <remarks>
    ///     With parameter <b>'andOperator'</b> set to true, all provided filters will be used to filter Resources and with
    ///     false <b>Resources</b>
    ///     matching any of the provided filters will be returned.
    /// </remarks>
    /// <summary>
    ///     Get all <b>Resources</b>.
    /// </summary>
    /// <response code="200">Success, all <b>Resources</b> returned.</response>
    /// <response code="500">Something unexpected happened that caused the request to fail.</response>
    [Authorize(Policy = "Administrator | Repository")]
    [ProducesResponseType(typeof(IEnumerable<Resource>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpGet("")]
    public ActionResult<ApiCollection> List(
        bool? includeDeleted = default(bool?),
        int numberOfItems = 25,
        int page = 1,
        string filter = "",
        string monitorAgentIds = "",
        string categoryIds = "",
        string applicationIds = "",
        int? statusCode = default(int?),
        bool includeMonitorViewsCount = false,
        string? orderBy = null,
        string autoHealingStates = "",
        string customMetaDataFiltersJson = null!,
        string resourceIds = "",
        string includedNames = "",
        string includedApplicationNames = "",
        string excludedResourceIds = "",
        bool andOperator = true)
    {
        // Any exception from parsing the filters, the cache or the manager call is turned into a
        // 500 ApiCollection in the catch block below.
        try
        {
            // The parsed list is used twice: it goes into the cache key in serialized form and it
            // is passed to ListLiveData. A cached entry therefore always matches the filters that
            // produced it.
            List<CustomMetaDataFilter> customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

            // The key joins the query arguments with "_". A null nullable value becomes an empty
            // segment, so includeDeleted=null, numberOfItems=25, page=1 and filter="" give a key
            // starting "_25_1__". A new query argument that is passed to ListLiveData but not
            // added here would let requests that differ only in that argument share one cache
            // entry.
            string key = string.Join("_", includeDeleted?.ToString(), numberOfItems.ToString(), page.ToString(), filter, monitorAgentIds.ToString(), categoryIds.ToString(), applicationIds.ToString(), resourceIds.ToString(), statusCode?.ToString(), includedNames.ToString(), includedApplicationNames.ToString(), excludedResourceIds.ToString(), includeMonitorViewsCount.ToString(), autoHealingStates.ToString(), _cacheService.ToStringForCache(customMetaDataFilters), orderBy?.ToString(), andOperator.ToString());

            (Collection, Dictionary<string, string>) cacheResult = _cache.GetOrAdd(
                "Resources_LiveList_" + key,
                () => _resourceManager.ListLiveData(includeDeleted, filter, monitorAgentIds, applicationIds, categoryIds, statusCode, includedNames, includedApplicationNames, excludedResourceIds, customMetaDataFilters, includeMonitorViewsCount, autoHealingStates, resourceIds, page, numberOfItems, orderBy, andOperator),
                DateTimeOffset.UtcNow.AddSeconds(10));

            // The tuple comes from GetOrAdd. On a miss, ListLiveData runs and its result is stored
            // under "Resources_LiveList_" plus the key, expiring ten seconds after this call.
            // Requests with identical arguments inside that window reuse the same collection and
            // headers without querying again.
            Collection autoMagically = cacheResult.Item1;
            // Headers produced by ListLiveData are cached with the collection and handed to the
            // helper together with it.
            Dictionary<string, string> extraHeadersOnlyForSuccessFullResponses = cacheResult.Item2;

            // The cached Collection is wrapped for this request using the current HttpContext.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, autoMagically, extraHeadersOnlyForSuccessFullResponses);
            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            // The 500 body is built from the exception, and the request URI and its error message
            // are logged as structured properties before returning.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, $"List Resources", ex);
            _logger.LogError(ex, "Uri: '{ResourcesController_List_RequestUri}', {ResourcesController_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <remarks>
    ///     Note that Preview also include non Public Resources to the current user based on MonitorView settings.
    ///     The Preview Resources list will not only return Resources matching the <b>'filter'</b> provided, it will also
    ///     return
    ///     Resources referenced in the provided <b>'resources'</b> JSON.
    /// </remarks>
    /// <summary>
    ///     Preview the contents of a <b>MonitorView</b> settings object without saving the object.
    /// </summary>
    /// <response code="200">Success, <b>Resources</b> returned based on the <b>MonitorView</b> settings object supplied.</response>
    /// <response code="500">Something unexpected happened that caused the request to fail.</response>
    [Authorize(Policy = "Administrator | Repository")]
    [ProducesResponseType(typeof(IEnumerable<Resource>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpPost("PreviewForMonitorView")]
    public ActionResult<ApiCollection> PreviewForMonitorView([FromBody] MonitorView monitorView, bool includeDeleted = false, string filter = "", int? statusCode = default(int?), string autoHealingStates = "", string customMetaDataFiltersJson = null!, int numberOfItems = 25, int page = 1, string orderBy = null)
    {
        try
        {
            // The same JSON filter parsing as in List; the result feeds every count and the page
            // query below.
            List<CustomMetaDataFilter> customMetaDataFilters = this._customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

            // Collects input-validation problems; if any are found, the request ends with 400
            // before any database count runs.
            List<Error> errors = new();

            List<MonitorStatusCode> monitorStatusCodes = new();
            // VerifyInputIdList receives the errors list so it can record bad entries. Each
            // returned id is cast to AutoHealingState directly, without checking that it is a
            // defined enum member.
            List<AutoHealingState> autoHealingStatesList = Helpers.Other.VerifyInputIdList(autoHealingStates, "autoHealingStates", errors).Select(i => (AutoHealingState)i).ToList();

            if (statusCode.HasValue)
            {
                // At most one status code is ever filtered on. The int is cast to
                // MonitorStatusCode as given.
                monitorStatusCodes.Add((MonitorStatusCode)statusCode.Value);
            }

            // The 400 response carries the collected errors as the Data of a single Item and
            // passes no extra headers.
            if (errors.Count > 0)
            {
                return BadRequest(ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, new Collection
                {
                    Href = HttpContext.GetRequestUri(),
                    Error = new Error
                    {
                        Code = "400",
                        Title = "Bad Request",
                        Message = "Input errors"
                    },
                    Items = new List<Item>
                    {
                        new()
                        {
                            Data = errors
                        }
                    }
                }, null));
            }

            // Stays empty when the pagination check fails. The response is then still 200, with no
            // items.
            List<Resource> previewForMonitorView = new();

            // unFilteredNumberOfItems ends up holding the count with every filter applied, and
            // numberOfItemsPaginated holds the count without them. Both names are used as they
            // stand.
            var unFilteredNumberOfItems = 0;
            var numberOfItemsPaginated = 0;

            // Counts what the MonitorView selects after applying filter, status code, auto-healing
            // states and custom metadata. This value drives the pagination check and the
            // Pagination object.
            unFilteredNumberOfItems = _resourceManager.CountPreviewForMonitorView(monitorView, includeDeleted: includeDeleted, filter: filter, monitorStatusCodes: monitorStatusCodes, autoHealingStates: autoHealingStatesList, customMetaDataFilters: customMetaDataFilters);

            // When any filter is present, a second count is needed. It is called with only the
            // view and includeDeleted, which gives the size of the selection before the request's
            // filters are applied.
            if (!string.IsNullOrEmpty(filter) || (monitorStatusCodes != null && monitorStatusCodes.Count() > 0) || (autoHealingStatesList != null && autoHealingStatesList.Count() > 0) || (customMetaDataFilters != null && customMetaDataFilters.Count() > 0))
            {
                numberOfItemsPaginated = _resourceManager.CountPreviewForMonitorView(monitorView, includeDeleted: includeDeleted, filter: null!, monitorStatusCodes: null!, autoHealingStates: null!, customMetaDataFilters: null!);
            }
            else
            {
                // With no filters both counts are the same, so the second query is skipped.
                numberOfItemsPaginated = unFilteredNumberOfItems;
            }
            // Keeps the header total from being smaller than the filtered count. For example,
            // filtered 12 and unfiltered 40 gives 40; with no filters both are 12 and the result
            // is 12.
            numberOfItemsPaginated = Math.Max(numberOfItemsPaginated, unFilteredNumberOfItems);

            // Cap the result to current page... Less heavy to serialize to JSON then all possible Resources
            if (ValidationHelper.ValidPaginationGetAll(unFilteredNumberOfItems, numberOfItems, page))
            {
                // Only called when ValidPaginationGetAll accepts the filtered total, page size and
                // page number; the manager then returns just that page, ordered by orderBy.
                previewForMonitorView = this._resourceManager.GetPreviewForMonitorView(monitorView, includeDeleted, filter, monitorStatusCodes, autoHealingStatesList, customMetaDataFilters, numberOfItems, page, orderBy);
            }

            if (previewForMonitorView.Count > 0)
            {
                // The list is replaced by the manager's returned list, which adds the monitor-view
                // counts. The call is skipped when no resources were fetched.
                previewForMonitorView = _resourceManager.MonitorViewsCount(previewForMonitorView);
            }

            // X-Unfiltered-Number-Of-Items reports the larger pre-filter total from above.
            // X-Number-Of-AutoHealings comes from one more query using the full set of filters, so
            // one preview request may issue up to three count queries plus the page query.
            var extraHeadersOnlyForSuccessFullResponses = new Dictionary<string, string>()
            {
                { "X-Unfiltered-Number-Of-Items", numberOfItemsPaginated.ToString() },
                { "X-Number-Of-AutoHealings", _resourceManager.CountAutoHealingsForPreviewMonitorView(monitorView, includeDeleted: includeDeleted, filter: filter, monitorStatusCodes: monitorStatusCodes, autoHealingStates: autoHealingStatesList, customMetaDataFilters: customMetaDataFilters).ToString() },
            };

            // Each resource gets its own Href. Pagination uses the filtered count, so page totals
            // describe the filtered set rather than the header's total.
            Collection collection = new()
            {
                Items = previewForMonitorView.Select(i => new Item
                {
                    Data = i,
                    Href = ApiCollectionHelper.GetHrefForItem(i, this.HttpContext)
                }).ToList(),
                Href = HttpContext.GetRequestUri(),
                Pagination = new Pagination(unFilteredNumberOfItems, page, numberOfItems)
            };

            // The extra count headers are passed to the helper along with the collection.
            ApiCollection autoMagically = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, collection, extraHeadersOnlyForSuccessFullResponses);
            return Ok(autoMagically);
        }
        catch (Exception ex)
        {
            // The error handling mirrors List: a 500 body built from the exception, and a log
            // entry with the request URI and message.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, $"PreviewForMonitorView - Resources", ex);
            _logger.LogError(ex, "Uri: '{ResourcesController_PreviewForMonitorView_RequestUri}', {ResourcesController_PreviewForMonitorView_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }

    /// <remarks>
    ///     Repository Admin role is required. Note that Id is the <b>ResourceId</b>.
    /// </remarks>
    /// <summary>
    ///     Returns the requested Resource.
    /// </summary>
    /// <response code="200">Success, the requested Resource returned.</response>
    /// <response code="404">No Resource found with the provided Id.</response>
    /// <response code="500">Something unexpected happened that caused the request to fail.</response>
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}")]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> Get(int id)
    {
        // Stays false for administrators, who pass the access check through the second
        // CurrentUserIsAdministrator call instead.
        bool isMonitorViewUsedByResourceAndCurrentUserHasAccessToTheMonitorView = false;
        // A non-administrator may read a resource only if at least one MonitorView that references
        // it is also among the views returned for the user's roles. The comparison is by
        // MonitorViewId.
        if (!this._userService.CurrentUserIsAdministrator())
        {
            // 1) Fetch all MonitorView Id's referencing the Resource
            List<MonitorView> monitorViews = this._monitorViewManager.GetMonitorViewsByResource(id);

            // 2) Fetch all MonitorView Id's that the current user has access to
            List<MonitorView> monitorViewsForUser = this._monitorViewManager.GetMonitorViewsLightByRoles(false, this._userService.GetCurrentUser().Roles.ToList(), -1, -1, "").ToList();

            // 3) Check if the monitorView Id:s are in the set of Id's the current user has access to
            isMonitorViewUsedByResourceAndCurrentUserHasAccessToTheMonitorView = monitorViews.Any(mvfr => monitorViewsForUser.Any(mvfu => mvfr.MonitorViewId == mvfu.MonitorViewId));
        }

        // Unlike the other actions, Get has no try/catch, so an exception from the access check or
        // from GetById is not turned into an ApiCollection error by this method.
        if (isMonitorViewUsedByResourceAndCurrentUserHasAccessToTheMonitorView || this._userService.CurrentUserIsAdministrator())
        {
            // For administrators no existence check precedes this call, so a non-existent id gets
            // whatever GetById returns.
            Resource result = this._resourceManager.GetById(id);

            ApiCollection apiCollection2 = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result);

            return Ok(apiCollection2);
        }

        // A non-administrator without access to any referencing MonitorView gets the same 404 as
        // for an id that matches no resource.
        ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided Resource id '{id}' does not match with any of the existing Resource");
        return NotFound(apiCollection);
    }

    /// <summary>
    ///     Returns all <b>Custom Meta Data</b> for specified <b>Resource</b>.
    /// </summary>
    /// <response code="200">Success, all <b>Custom Meta Data</b> for specified <b>Resource</b> returned.</response>
    /// <response code="404">No Resource found with the provided Id.</response>
    /// <response code="500">Something unexpected happened that caused the request to fail.</response>
    [ProducesResponseType(typeof(Dictionary<int, MonitorStatusCode>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/CustomMetaDatas")]
    [ActionName("CustomMetaDatas")]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> CustomMetaDatasById(int id)
    {
        // Exceptions from the access check or the metadata query become a 500 ApiCollection below.
        try
        {
            // The access rule is the same one used by Get: administrators pass, and other users
            // need a shared MonitorView with the resource.
            bool isMonitorViewUsedByResourceAndCurrentUserHasAccessToTheMonitorView = false;
            if (!this._userService.CurrentUserIsAdministrator())
            {
                // 1) Fetch all MonitorView Id's referencing the Resource
                List<MonitorView> monitorViews = this._monitorViewManager.GetMonitorViewsByResource(id);

                // 2) Fetch all MonitorView Id's that the current user has access to
                List<MonitorView> monitorViewsForUser = this._monitorViewManager.GetMonitorViewsLightByRoles(false, this._userService.GetCurrentUser().Roles.ToList(), -1, -1, "").ToList();

                // 3) Check if the monitorView Id:s are in the set of Id's the current user has access to
                isMonitorViewUsedByResourceAndCurrentUserHasAccessToTheMonitorView = monitorViews.Any(mvfr => monitorViewsForUser.Any(mvfu => mvfr.MonitorViewId == mvfu.MonitorViewId));
            }

            if (isMonitorViewUsedByResourceAndCurrentUserHasAccessToTheMonitorView || this._userService.CurrentUserIsAdministrator())
            {
                // Each custom metadata entry is wrapped in an Item with Data only; unlike the
                // preview items, no per-item Href is set.
                List<Item> result = this._customMetaDataManager.GetCustomMetaDatasByResourceId(id).Select(i => new Item { Data = i }).ToList();

                ApiCollection apiCollection2 = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result);

                return Ok(apiCollection2);
            }

            // Denied access and unknown ids both answer 404 here, matching Get.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided Resource id '{id}' does not match with any of the existing Resource");
            return NotFound(apiCollection);
        }
        catch (Exception ex)
        {
            // The resource id is included in the error title so the log entry identifies which
            // lookup failed.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Get Custom Meta Data for Resource by Id: {id}", ex);
            _logger.LogError(ex, "Uri: '{ResourcesController_CustomMetaDatasById_RequestUri}', {ResourcesController_CustomMetaDatasById_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(500, apiCollection);
        }
    }
}
