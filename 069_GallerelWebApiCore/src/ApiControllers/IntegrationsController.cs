/*
 * Serves the Integrations REST endpoints. Each action calls the integration, service, system,
 * contract, custom-field or monitor-view managers, wraps the result or the error in an
 * ApiCollection, and logs failures with the request URI. The constructor builds a LazyCache
 * wrapper over the cache that CacheManager returns for the configuration connection string, and
 * reads the contracts system parameter once through it. That flag then decides, in every action,
 * whether contracts are loaded, drawn in the landscape or saved. List and Status results are
 * cached for ten seconds under keys built from their arguments. The landscape GET builds diagram
 * nodes and edges from stored positions and live repository items, while the landscape PUT applies
 * a change set to services, contracts and relations before saving the positions.
 */
#nullable disable
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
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
using Gallerel.Libraries.Common.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebApiCore.Extensions;
using Gallerel.WebAPICore.Extensions;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using EndPoint = Gallerel.Libraries.Model.Config.EndPoint;
using Helpers = Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Integrations API
/// 
/// Can be used to do Create, Retrieve, Update and Delete (CRUD) operations with Integrations.
/// </summary>
[ApiController]
[DisableDefaultModelStateValidation(Order = int.MinValue)]
[Route("api/Integrations")]
public class IntegrationsController : ControllerBase, IListCacheOwner
{
    /// <summary>
    /// Internal, static and writable. Its value is the same segment that follows "api/" in the
    /// class Route attribute, so anything that builds links from it must change together with that
    /// attribute.
    /// </summary>
    internal static string RoutePrefix = "Integrations";

    private readonly ILogger<IntegrationsController> _logger;
    private readonly RepositoryHardDeleteManager _repositoryHardDeleteManager;
    private readonly IntegrationManager _integrationManager;
    private readonly CustomFieldManager _customFieldManager;
    private readonly CustomMetaDataManager _customMetaDataManager;
    private readonly AuditManager _auditManager;
    private readonly ContractManager _contractManager;
    private readonly MonitorViewManager _monitorViewManager;
    private readonly ServiceManager _serviceManager;
    private readonly SystemManager _systemManager;
    private readonly EndPointManager _endPointManager;
    private readonly CustomMetaDataService _customMetaDataService;
    private readonly CacheService _cacheService;
    private readonly UserService _userService;
    private readonly PermissionsService _permissionsService;
    private readonly WidgetService _widgetService;
    /// <summary>
    /// Every cached value in this controller is read and written through this wrapper: the
    /// contracts flag, the List pages and the Status results. ListCache exposes it under the
    /// IListCacheOwner contract, and HardDeleteBatch uses it to invalidate List entries.
    /// </summary>
    private readonly LazyCache.IAppCache _cache;
    /// <summary>
    /// Set once in the constructor from the system parameter. When it is false, Get, the landscape
    /// GET and PUT, Duplicate and the helper methods skip every contract lookup, contract edge and
    /// contract save. GetContracts does not read it.
    /// </summary>
    private readonly bool _useContracts = false;
    /// <summary>
    /// Used only by MonitorViews, which needs the current user from the settings to ask the
    /// permissions service for that user's active permissions.
    /// </summary>
    private readonly ScopedSettings _scopedSettings;
    private readonly TagManager _tagManager;

    /// <inheritdoc/>
    public LazyCache.IAppCache ListCache => _cache;

    /// <inheritdoc/>
    public string ListCacheKey => "Integrations_List_";

    /// <summary>
    /// Initializes a new instance of the <see cref="IntegrationsController"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="integrationManager">The integration manager.</param>
    /// <param name="customFieldManager">The custom field manager.</param>
    /// <param name="customMetaDataManager">The custom meta data manager.</param>
    /// <param name="auditManager">The audit manager.</param>
    /// <param name="contractManager">The contract manager.</param>
    /// <param name="systemParameterManager">The system parameter manager.</param>
    /// <param name="monitorViewManager">The message view manager.</param>
    /// <param name="serviceManager">The service manager.</param>
    /// <param name="systemManager">The system manager.</param>
    /// <param name="endPointManager">The end point manager.</param>
    /// <param name="customMetaDataService">The custom meta data service.</param>
    /// <param name="cacheService">The cache service.</param>
    /// <param name="userService">The user service.</param>
    /// <param name="permissionsService">The permissions service.</param>
    /// <param name="widgetService">The widget service.</param>
    /// <param name="connectionstringsSettingsModelSnapshot">The connectionstrings settings model snapshot.</param>
    /// <param name="scopedSettings">The scoped settings.</param>
    public IntegrationsController(
        ILogger<IntegrationsController> logger,
        IntegrationManager integrationManager,
        CustomFieldManager customFieldManager,
        CustomMetaDataManager customMetaDataManager,
        AuditManager auditManager,
        ContractManager contractManager,
        SystemParameterManager systemParameterManager,
        MonitorViewManager monitorViewManager,
        ServiceManager serviceManager,
        SystemManager systemManager,
        EndPointManager endPointManager,
        CustomMetaDataService customMetaDataService,
        CacheService cacheService,
        UserService userService,
        PermissionsService permissionsService,
        WidgetService widgetService,
        IOptionsSnapshot<ConnectionStringsSettingsModel> connectionstringsSettingsModelSnapshot,
        ScopedSettings scopedSettings,
        RepositoryHardDeleteManager repositoryHardDeleteManager,
        TagManager tagManager)
    {
        // Stores each injected dependency. systemParameterManager is not kept as a field. Only the
        // cache factory lambda below uses it, and that lambda runs only when the cache has no
        // value for the contracts key.
        _repositoryHardDeleteManager = repositoryHardDeleteManager;
        _logger = logger;
        _tagManager = tagManager;
        _integrationManager = integrationManager;
        _customFieldManager = customFieldManager;
        _customMetaDataManager = customMetaDataManager;
        _auditManager = auditManager;
        _contractManager = contractManager;
        _monitorViewManager = monitorViewManager;
        _serviceManager = serviceManager;
        _systemManager = systemManager;
        _endPointManager = endPointManager;
        _customMetaDataService = customMetaDataService;
        _cacheService = cacheService;
        _userService = userService;
        _permissionsService = permissionsService;
        _widgetService = widgetService;
        _scopedSettings = scopedSettings;

        // The connection string is not used for any database call here. It is only passed to
        // CacheManager to choose which cache the LazyCache wrapper sits on.
        string gallerelConfigDatabaseConnectionString = connectionstringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString;

        // A new CachingService wrapper is made for each controller instance, but the cache
        // underneath comes from the shared CacheManager.Instance. Entries written through it can
        // therefore be seen by later requests that get the same cache.
        _cache = new LazyCache.CachingService(Gallerel.Libraries.Common.Cache.CacheManager.Instance.GetCache(gallerelConfigDatabaseConnectionString));
        // GetOrAdd is called here without an expiry argument, so the factory runs only when the
        // key is absent. The parsed flag is then reused for as long as the cache keeps the entry.
        // bool.Parse accepts "true" or "false" in any case and with surrounding whitespace. Any
        // other text throws FormatException and a null value throws ArgumentNullException. Either
        // exception escapes the constructor, so the controller cannot be created.
        _useContracts = _cache.GetOrAdd("BaseApiController_UseContracts", () =>
        {
            string contractsValue = systemParameterManager.GetByKey(SystemParameterKeys.UseContracts).Value;
            return bool.Parse(contractsValue);
        });
    }

    /// <summary>
    /// List all integrations
    /// </summary>
    /// <param name="includeDeleted">include integrations flagged as deleted.</param>
    /// <param name="numberOfItems">Number of results wanted</param>
    /// <param name="page">What page of results wanted</param>
    /// <param name="filter">Search String</param>
    /// <param name="includeCustomFields">Include Custom Fields (Default false)</param>
    /// <param name="includeFiles">If true, include files in CustomFields</param>
    /// <param name="orderBy">Order by</param>
    /// <param name="customMetaDataFiltersJson">Optional filter on MonitorViews by Custom Meta Data values. Pass a JSON-encoded array matching the Repository Filters shape: [{"key":"Meta_CapitalInformation","operator":"Equal","value":"value from your application","values":["one","two"]}]</param>
    /// <param name="lightModel">If true, returns lightweight model with only Id and Name (default false)</param>
    /// <param name="componentTypeCategory">If set, filter by ComponentTypeCategory</param>
    /// <param name="componentTypeId">If set, filter by specific ComponentTypeId</param>
    /// <param name="tagIds">Optional CSV list of tag ids (e.g. "12,34"). When supplied, only items carrying at least one of the listed tags are returned.</param>
    /// <response code="200">List of Integrations</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="500">Internal server error</response>
    [Route("")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(typeof(IEnumerable<Integration>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", bool includeCustomFields = false, bool includeFiles = false, string orderBy = null, string customMetaDataFiltersJson = null, bool lightModel = false, string componentTypeCategory = null, int? componentTypeId = null, string tagIds = null)
    {
        try
        {
            // The JSON filter text is parsed before the cache lookup because the parsed list is
            // needed in two places: for the cache key, through ToStringForCache, and inside the
            // factory for the count and page queries.
            List<CustomMetaDataFilter> customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

            // tagIds arrives as CSV text such as "12,34". The parsed list goes to the manager,
            // while the raw text goes into the cache key. As a result "12,34" and "34,12" are
            // cached separately even though they select the same tags.
            List<int> tagIdsList = Helpers.Other.GetIntListFromString(tagIds);

            // All query arguments are joined with underscores, so a cached page is reused only
            // when every argument matches. string.Join writes null items as empty text. With all
            // defaults the key therefore starts "_25_1__False_False_", while includeDeleted=false
            // starts "False_25_1__False_False_". Both exclude deleted items, but they are cached
            // under separate keys.
            string cacheKey = string.Join("_",
            [
                    includeDeleted?.ToString(),
                    numberOfItems.ToString(),
                    page.ToString(),
                    filter,
                    includeCustomFields.ToString(),
                    includeFiles.ToString(),
                    orderBy?.ToString(),
                    _cacheService.ToStringForCache(customMetaDataFilters),
                    componentTypeCategory,
                    componentTypeId?.ToString(),
                    tagIds,
                    lightModel.ToString(),
            ]);

            // The ten-second absolute expiry means an identical request within that window gets
            // the stored ApiCollection without any manager call. A newly added or edited
            // integration can therefore take up to ten seconds to show in lists, unless the
            // entries are invalidated through ListCache, as HardDeleteBatch requests. Exceptions
            // thrown inside the factory reach the catch below.
            ApiCollection retVal = _cache.GetOrAdd(ListCacheKey + cacheKey, () =>
            {
                IEnumerable<Integration> apiObjects = new List<Integration>();

                var totalNumberOfIntegrations = 0;
                var unFilteredNumberOfItems = 0;

                // A null includeDeleted and false both mean that deleted integrations are left
                // out. Only an explicit true includes them.
                bool _includeDeleted = includeDeleted.HasValue && includeDeleted.Value;

                // This count applies every filter: search text, custom meta data filters,
                // component type category and id, and tags. The total drives both pagination and
                // the page check below.
                totalNumberOfIntegrations = _integrationManager.CountAll(_includeDeleted, filter, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIdsList);
                // UnfilteredCount reuses this total when the search text is empty, even if meta
                // data, component-type or tag filters narrowed it. With search text it runs a
                // second count with only includeDeleted and an empty search. The result is sent to
                // the client in the X-Unfiltered-Number-Of-Items header.
                unFilteredNumberOfItems = UnfilteredCount(_includeDeleted, filter, totalNumberOfIntegrations);

                // The page query runs only when ValidPaginationGetAll accepts the total, page size
                // and page number. Otherwise the empty list created above is returned with the
                // same pagination values and headers, so an out-of-range page gives an empty 200
                // response.
                if (Helpers.ValidationHelper.ValidPaginationGetAll(totalNumberOfIntegrations, numberOfItems, page))
                {
                    apiObjects = _integrationManager.GetAll(_includeDeleted, numberOfItems, page, filter, orderBy, customMetaDataFilters, lightModel, componentTypeCategory, componentTypeId, tagIdsList).AsEnumerable();
                }

                // Custom fields are loaded one item at a time, with one or more manager calls per
                // returned integration, and only when the caller asks for them. Without
                // includeCustomFields the items stay as GetAll built them.
                if (includeCustomFields)
                {
                    foreach (Integration integration in apiObjects)
                    {
                        // The flag is true only when no custom meta data filters were given. In
                        // that case custom meta datas are reloaded for the item. When filters are
                        // present, CustomMetaDatas is not reloaded and stays as it came from
                        // GetAll. Custom fields, and contracts when enabled, are always reloaded
                        // here.
                        SetCustomFields_CustomMetaDatas_Contracts(integration, customMetaDataFilters == null || customMetaDataFilters.Count == 0);

                        // Files are cleared only inside the includeCustomFields branch. Without
                        // that flag, includeFiles has no effect because nothing here touches the
                        // custom value files.
                        if (!includeFiles)
                        {
                            integration.ClearCustomValueFile();
                        }
                    }
                }

                // The pagination object carries the filtered total, the page number and the page
                // size. The unfiltered count travels as an extra header entry on the collection.
                ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, apiObjects.ToList(), new Pagination(totalNumberOfIntegrations, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", (unFilteredNumberOfItems).ToString() } });
                return apiCollection;

            }, DateTimeOffset.UtcNow.AddSeconds(10));

            return Ok(retVal);
        }
        catch (Exception e)
        {
            // Any exception becomes a 500 response. This includes exceptions from the filter
            // parsing, the cache factory or the manager calls. The error is wrapped in an
            // ApiCollection, and the same message is formatted for the log through structured
            // placeholders.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.InternalServerError, "Could not get Integrations", e);

            _logger.LogError(e, "Uri: '{Integrations_List_RequestUri}', {Integrations_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Count all active integrations with System id
    /// </summary>
    /// <param name="id">The id of the system</param>
    /// <param name="filter">string search</param>
    /// <response code="200">Status of the Integrations</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="404">Not Found</response>
    /// <response code="500">Internal server error</response>
    [Route("CountActiveBySystemId/{id:int}")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(typeof(int), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> CountActiveBySystemId(int id, string filter = "")
    {
        try
        {
            // The count is returned as the collection payload without pagination. There is no
            // existence check for the system id, so an unknown id simply gets whatever count the
            // manager returns.
            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, _integrationManager.CountActiveBySystemId(id, filter));
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get number of active integrations by system id", e);

            _logger.LogError(e, "Uri: '{Integrations_CountActiveBySystemId_RequestUri}', {Integrations_CountActiveBySystemId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Gets an Integration by ID
    /// </summary>
    /// <param name="id">The id of the Integration to get</param>
    /// <param name="extractCustomValues">If true, extracts CustomValues from Plugins</param>
    /// <param name="includeFiles">If true, include files in CustomFields</param>
    /// <param name="includeMonitorAndLogViews">If true, includes MonitorViews and LogViews the Integration is in</param>
    /// <response code="200">OK</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="404">Not Found</response>
    /// <response code="500">Internal server error</response>
    [Route("{id:int}")]
    [ActionName("GetById")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(typeof(Integration), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Get(int id, bool extractCustomValues = false, bool includeFiles = false, bool includeMonitorAndLogViews = false)
    {
        try
        {
            // includeMonitorAndLogViews is passed straight through to the manager. A null result
            // returns 404 before any custom field, meta data or contract lookups are made.
            Integration integration = _integrationManager.GetById(id, includeMonitorAndLogViews);
            if (integration == null)
            {
                ApiCollection notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations");

                return NotFound(notFoundApiCollection);
            }

            if (extractCustomValues)
            {
                // The helper gets a new sequential correlation id and its timer is started. It is
                // then handed, together with the audit manager, to ExtractCustomValuesFromPlugins
                // along with the stored custom fields. Only this branch pays the cost of the
                // plugin extraction.
                LogAuditHelper logAuditHelper = new LogAuditHelper("IntegrationsController", "Get")
                {
                    CorrelationId = SequentialGuid.NewSequentialGuid(),
                };
                logAuditHelper.StartTimer();

                integration.CustomFields = CustomFieldConvertModelContractHelper.ExtractCustomValuesFromPlugins(
                    _customFieldManager.GetCustomFieldsByIntegrationId(integration.IntegrationId.Value), integration,
                    _auditManager, logAuditHelper);
            }
            else
            {
                // Without extraction the custom fields are attached exactly as stored.
                integration.CustomFields = _customFieldManager.GetCustomFieldsByIntegrationId(integration.IntegrationId.Value);
            }

            // Custom meta datas are always reloaded here, whichever branch above ran.
            integration.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByIntegrationId(integration.IntegrationId.Value);

            // Files inside custom values are dropped by default. They are kept only when
            // includeFiles is true.
            if (!includeFiles)
            {
                integration.ClearCustomValueFile();
            }

            // When contracts are disabled, Contracts keeps whatever GetById set on the
            // integration.
            if (_useContracts)
            {
                integration.Contracts = _contractManager.GetLightByIntegration(integration.IntegrationId.Value);
            }

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integration);
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Integration by id", e);

            _logger.LogError(e, "Uri: '{Integrations_GetById_RequestUri}', {Integrations_GetById_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// List all Integrations in Monitor Views for current user. If IncludeDeleted is true, deleted Integrations are included in the result
    /// </summary>
    /// <param name="includeDeleted">Flag to include itmes flagged as deleted</param>
    /// <param name="numberOfItems">Number of results wanted</param>
    /// <param name="page">What page of results wanted</param>
    /// <param name="filter">Search String</param>
    /// <param name="orderBy">Order by</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="500">Internal server error</response>
    [Route("AllInMonitorViews")]
    [ActionName("AllInMonitorViews")]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    [ProducesResponseType(typeof(IEnumerable<Integration>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> GetIntegrationsInMonitorViews(bool? includeDeleted = null,
        int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
    {
        try
        {
            List<Integration> apiObjects = new List<Integration>();

            var totalNumberOfItems = 0;
            var unFilteredNumberOfItems = 0;

            User user = _userService.GetCurrentUser();

            // Both branches follow the same pattern. They count, compute the unfiltered count, and
            // load a light page only when the count is positive. The difference is that
            // includeDeleted=true uses the plain ByRoles manager methods, while null or false uses
            // the Active variants. Every call is restricted by the current user's roles.
            if (includeDeleted.HasValue && includeDeleted.Value)
            {
                totalNumberOfItems = _integrationManager.CountInMonitorViewsByRoles(_userService.GetCurrentUser().Roles.ToList(), filter);

                if (string.IsNullOrEmpty(filter))
                {
                    unFilteredNumberOfItems = _integrationManager.CountInMonitorViewsByRoles(_userService.GetCurrentUser().Roles.ToList(), "");
                }
                else
                {
                    unFilteredNumberOfItems = totalNumberOfItems;
                }

                // The page is loaded whenever the count is positive, without the
                // ValidPaginationGetAll check that List uses. Any page number is therefore passed
                // on to the manager.
                if (totalNumberOfItems > 0)
                {
                    apiObjects = _integrationManager.GetLightInMonitorViewsByRoles(numberOfItems, page, _userService.GetCurrentUser().Roles.ToList(), filter, orderBy);
                }
            }
            else // Don't include Deleted items
            {
                totalNumberOfItems = _integrationManager.CountInMonitorViewsByRolesActive(_userService.GetCurrentUser().Roles.ToList(), filter);

                if (string.IsNullOrEmpty(filter))
                {
                    unFilteredNumberOfItems = _integrationManager.CountInMonitorViewsByRolesActive(_userService.GetCurrentUser().Roles.ToList(), "");
                }
                else
                {
                    unFilteredNumberOfItems = totalNumberOfItems;
                }

                if (totalNumberOfItems > 0)
                {
                    apiObjects = _integrationManager.GetLightInMonitorViewsByRolesActive(numberOfItems, page, _userService.GetCurrentUser().Roles.ToList(), filter, orderBy);
                }
            }

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, apiObjects, new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", (unFilteredNumberOfItems).ToString() } });
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Integrations in Monitor Views", e);

            _logger.LogError(e, "Uri: '{Integrations_AllInMonitorViews_RequestUri}', {Integrations_AllInMonitorViews_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// List all Monitor Views given an Integration for current user
    /// </summary>
    /// <param name="id">Used to decide which Integration to check Monitor Views for</param>
    /// <param name="includeDeleted">Flag to include itmes flagged as deleted</param>
    /// <param name="numberOfItems">Number of results wanted</param>
    /// <param name="page">What page of results wanted</param>
    /// <param name="filter">Search String</param>
    /// <param name="orderBy">Order by</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="500">Internal server error</response>
    [Route("{id:int}/MonitorViews")]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    [ProducesResponseType(typeof(IEnumerable<MonitorView>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> MonitorViews(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
    {
        try
        {
            List<MonitorView> apiObjects = new List<MonitorView>();

            var totalNumberOfItems = 0;
            var unFilteredNumberOfItems = 0;

            // Kontrollera behörighet för rolen.
            List<Permission> currentUserPermissions =
                _permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser);
            // A user without the RepositoryMonitorView permission gets no query at all. The
            // response is a 200 with an empty list and zero totals, not an authorization error.
            if (Permission.IsPermitted(currentUserPermissions, PermissionObjectTypes.RepositoryMonitorView))
            {
                List<Role> roles = _userService.GetCurrentUser().Roles.ToList();
                // The integration id is wrapped in a one-element list because the monitor view
                // manager filters by a list of integration ids.
                List<int> intId = new List<int>() { id };
                // The count, the unfiltered count and the page all receive the same includeDeleted
                // value, roles and id list, so the totals describe the page that is returned. The
                // null argument leaves the manager's other filter unset.
                totalNumberOfItems = _monitorViewManager.CountByRoles(includeDeleted.HasValue && includeDeleted.Value, roles, filter, null, intId);
                // With empty search text this reuses the total. Otherwise it counts again with a
                // null search, so the header shows how many views the integration is in for these
                // roles before the text filter is applied.
                unFilteredNumberOfItems = UnfilteredMonitorViewCount(filter, includeDeleted.HasValue && includeDeleted.Value, intId, roles, totalNumberOfItems);

                // As in List, an out-of-range page leaves the empty list in place and still
                // returns the totals.
                if (Helpers.ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                {
                    apiObjects = _monitorViewManager.GetMonitorViewsLightByRoles(includeDeleted.HasValue && includeDeleted.Value, roles, numberOfItems, page, filter, null, intId, orderBy);
                }
            }

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, apiObjects, new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", (unFilteredNumberOfItems).ToString() } });
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not load Monitor Views by Integration ", e);

            _logger.LogError(e, "Uri: '{Integrations_MonitorViews_RequestUri}', {Integrations_MonitorViews_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }

    }

    /// <summary>
    /// Gets a specific Integration in a Monitor View for current user.
    /// </summary>
    /// <param name="id">The id of the Integration</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="404">Not Found</response>
    /// <response code="500">Internal server error</response>
    [Route("{id:int}/InMonitorViews")]
    [ActionName("InMonitorViews")]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    [ProducesResponseType(typeof(IEnumerable<Integration>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> GetIntegrationInMonitorViews(int id)
    {
        try
        {
            User user = _userService.GetCurrentUser();
            // The lookup is restricted by the caller's roles. A null result therefore covers both
            // an unknown id and an integration outside the user's monitor views, and the 404
            // message names both possibilities.
            Integration retVal = _integrationManager.GetIntegrationLightByIntegrationIdAndRolesInMonitorViews(id, _userService.GetCurrentUser().Roles.ToList());
            if (retVal == null)
            {
                ApiCollection notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations or you do not have access to this Integration");

                return NotFound(notFoundApiCollection);
            }

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, (retVal));
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get the Integration for Monitor Views", e);

            _logger.LogError(e, "Uri: '{Integrations_GetIntegrationInMonitorViews_RequestUri}', {Integrations_GetIntegrationInMonitorViews_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Get single given id IntegrationLandscape
    /// </summary>
    /// <param name="id">Used to decide which IntegrationLandscape to return</param>
    /// <param name="displayMode">0 = All items, 1 = Exclude inbound outside system, 2 = Exclude inbound+outbound outside system.</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="404">Not Found</response>
    /// <response code="500">Internal server error</response>
    [Route("{id:int}/Landscape")]
    [ActionName("Landscape")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(typeof(IntegrationLandscape), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult Landscape(int id, int displayMode = 0)
    {
        try
        {
            // displayMode is cast directly to the enum. Numbers outside the defined members are
            // passed on unchanged to the manager rather than rejected here.
            IntegrationLandscape integrationLandscape = _integrationManager.Landscape_GetByIntegrationAndDisplayMode(id, (IntegrationLandscapeDisplayMode)displayMode);

            // When the positions cannot be read, control falls through to the throw at the end of
            // the try block, and the request ends in the 500 branch.
            if (integrationLandscape.TryGetPositions(out List<IntegrationLandscapePosition> items))
            {
                List<object> nodes = new List<object>();

                // Each stored position becomes one diagram node. Its Type decides which manager
                // supplies the live item and which module string prefixes the container id.
                foreach (IntegrationLandscapePosition item in items)
                {
                    string apiString = null;
                    string n = null;
                    var id2 = 0;

                    RepositoryItem repositoryItem = null;

                    // A type other than service, system or contract leaves apiString and
                    // repositoryItem null. Interpolating null gives empty text, so such a node
                    // gets the container id "_0" and an empty module.
                    if (item.Type == RepositoryTypes.Service)
                    {
                        apiString = "repositoryService";
                        repositoryItem = _serviceManager.GetById(item.Id);
                    }
                    else if (item.Type == RepositoryTypes.System)
                    {
                        apiString = "repositorySystem";
                        repositoryItem = _systemManager.GetById(item.Id);
                    }
                    else if (item.Type == RepositoryTypes.Contract)
                    {
                        apiString = "repositoryContract";
                        repositoryItem = _contractManager.GetById(item.Id);
                    }

                    // Missing or deleted items keep a null name and id 0. A position whose service
                    // was deleted still produces a node, but with containerId
                    // "repositoryService_0" and no display name. Two such positions would share
                    // that id.
                    if (repositoryItem != null && !repositoryItem.IsDeleted)
                    {
                        n = repositoryItem.Name;
                        // GetItemId().Value throws if the item has no id. Items loaded by id are
                        // expected to carry one.
                        id2 = repositoryItem.GetItemId().Value;
                    }

                    // Top and left are copied unchanged from the stored position, so the diagram
                    // reopens at the saved layout.
                    var top = item.Top;
                    var left = item.Left;

                    // containerId joins the module and the item id, for example
                    // "repositorySystem_12". Edges below refer to nodes by this text, so its
                    // format must match theirs. Systems get no close button, while services and
                    // contracts do.
                    var metaData = new
                    {
                        containerId = $"{apiString}_{id2}",
                        module = apiString,
                        displayName = n,
                        closeButton = item.Type != RepositoryTypes.System,
                        metadata = new { id = id2, name = n },
                        position = new { top, left },
                    };

                    nodes.Add(metaData);
                }

                // Four pair lists are collected. The list named transportContracts holds
                // system–service pairs. The others hold contract–system pairs,
                // inbound-service–service pairs and contract–service pairs. Each list becomes one
                // group of edges.
                var transportContracts = new List<KeyValuePair<Libraries.Model.Config.System, Service>>();

                var contracts = new List<KeyValuePair<Libraries.Model.Config.System, Contract>>();
                var servicesRelations = new List<KeyValuePair<Service, Service>>();
                var contractsRelations = new List<KeyValuePair<Contract, Service>>();

                // The integration is loaded again, without views, to read its service and contract
                // lists. If it is missing, the next property access throws and the request returns
                // 500.
                Integration integration = _integrationManager.GetById(id, false);

                // HashSet.Add returns false for an id already seen. A contract listed twice on the
                // integration is therefore processed and drawn only once.
                var uniqueContractsIds = new HashSet<int>();

                var contractsInIntegration = new List<Contract>();

                if (_useContracts && integration.Contracts != null)
                {
                    foreach (Contract c in integration.Contracts.Where(integrationContract => !integrationContract.IsDeleted))
                    {
                        if (uniqueContractsIds.Add(c.ContractId.Value))
                        {
                            contractsInIntegration.Add(c);

                            // The contract's System is read from the full contract loaded by id,
                            // not from the integration's list entry.
                            Contract contract = _contractManager.GetById(c.ContractId.Value);

                            // A contract without a system gets no contract-to-system edge. It is
                            // still in contractsInIntegration, so it can still get
                            // contract-to-service edges below.
                            if (contract.System != null)
                            {
                                contracts.Add(new KeyValuePair<Libraries.Model.Config.System, Contract>(contract.System, contract));
                            }
                        }
                    }
                }

                if (integration.Services != null)
                {
                    // Deleted services are skipped. For each live service the full record is
                    // loaded, and its System, Contracts and TransportContracts are copied onto the
                    // integration's list entry.
                    foreach (Service s in integration.Services.Where(integrationService => !integrationService.IsDeleted))
                    {
                        Service service = _serviceManager.GetById(s.ServiceId.Value);

                        s.System = service.System;
                        s.Contracts = service.Contracts;
                        s.TransportContracts = service.TransportContracts;

                        if (service.ServiceRelationsInbound != null)
                        {
                            // Inbound relation edges are added only when IsInboundWithinSystem has
                            // the value false. A null or true flag adds none for this service.
                            if (service.IsInboundWithinSystem.HasValue)
                            {
                                if (service.IsInboundWithinSystem.Value == false)
                                {
                                    foreach (Service sri in service.ServiceRelationsInbound)
                                    {
                                        if (!servicesRelations.Any(ssc =>
                                                ssc.Key.ServiceId == sri.ServiceId && ssc.Value.ServiceId == service.ServiceId))
                                        {
                                            // Each pair stores the inbound service as Key and the
                                            // current service as Value. The edge loop later draws
                                            // it from the inbound service's "_2" port to the
                                            // current service's node.
                                            servicesRelations.Add(new KeyValuePair<Service, Service>(sri, service));
                                        }
                                    }
                                }
                            }
                        }

                        if (service.System != null)
                        {
                            // The system is reloaded by id before pairing. A service without a
                            // system gets no service-to-system edge.
                            service.System = _systemManager.GetById(service.System.SystemId.Value);

                            transportContracts.Add(new KeyValuePair<Libraries.Model.Config.System, Service>(service.System, service));
                        }

                        // Contract-to-service edges are made only for contracts of this service
                        // that are also live contracts of the integration, matched by ContractId.
                        // A contract used by two services of the integration gives two edges, one
                        // per service.
                        if (_useContracts && service.Contracts != null)
                        {
                            foreach (Contract contract in service.Contracts)
                            {
                                Contract cisui = contractsInIntegration.FirstOrDefault(c => c.ContractId.Value == contract.ContractId.Value);
                                if (cisui != null)
                                {
                                    contractsRelations.Add(new KeyValuePair<Contract, Service>(cisui, service));
                                }
                            }
                        }
                    }
                }

                var edges = new List<object>();

                // Service-to-system edges are the only ones with full styling: an arrow overlay at
                // the target end, dot endpoints with fixed fill colours, and detachable false. The
                // source id carries a "_1" suffix, while the target is the system's bare container
                // id.
                foreach (KeyValuePair<Libraries.Model.Config.System, Service> ts in transportContracts)
                {
                    edges.Add(new
                    {
                        target = $"repositorySystem_{ts.Key.SystemId.Value}",
                        source = $"repositoryService_{ts.Value.ServiceId.Value}_1",
                        direction = "",
                        type = "basic",
                        overlays = new List<object>() { new List<object>() { "Arrow", new { location = 1, visible = true, width = 11, length = 11 } } },
                        endpoint = new List<object>() { new { Dot = new { radius = 4 } } },
                        endpointStyles = new List<object>() { new { fill = "#0082ca" }, new { fill = "#51a37f" } },
                        detachable = false,
                    });
                }

                // Contract-to-system edges carry only source, target and an empty direction. The
                // source uses the contract's "_1" suffix.
                foreach (KeyValuePair<Libraries.Model.Config.System, Contract> cs in contracts)
                {
                    edges.Add(new { target = $"repositorySystem_{cs.Key.SystemId.Value}", source = $"repositoryContract_{cs.Value.ContractId.Value}_1", direction = "" });
                }

                foreach (KeyValuePair<Service, Service> ss in servicesRelations)
                {
                    // Service relation edges start from the "_2" suffix of the inbound service, so
                    // they use a different source suffix than the "_1" of service-to-system edges.
                    edges.Add(new { source = $"repositoryService_{ss.Key.ServiceId.Value}_2", target = $"repositoryService_{ss.Value.ServiceId.Value}", direction = "" });
                }

                foreach (KeyValuePair<Contract, Service> cs in contractsRelations)
                {
                    // This is the only edge whose direction is not empty. It copies the service's
                    // Direction value.
                    edges.Add(new { source = $"repositoryContract_{cs.Key.ContractId.Value}_1", target = $"repositoryService_{cs.Value.ServiceId.Value}", direction = cs.Value.Direction });
                }

                // The diagram payload has the shape { containers, connections }. Renaming either
                // property changes what clients read.
                var list = new { containers = nodes, connections = edges };

                string json = JsonConvert.SerializeObject(list);

                // The JSON text is turned into a stream and its bytes are copied into an array. Ok
                // then returns the byte array, and a JSON output formatter writes a byte array as
                // a base64 string, so clients must decode it back to the JSON text.
                System.IO.MemoryStream stream = Strings.GenerateStreamFromString(json);

                byte[] array = stream.ToArray();


                return Ok(array);
            }

            // This is reached only when TryGetPositions fails. The message appears in the 500
            // response through the catch block.
            throw new InvalidOperationException("Could not read the Integration Landscape positions");
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Integration Landscape", e);

            _logger.LogError(e, "Uri: '{Integrations_Landscape_RequestUri}', {Integrations_Landscape_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Update Integration Landscape
    /// </summary>
    /// <param name="id">The id of the Integration</param>
    /// <param name="data">Integration Landscape changes</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="404">Not Found</response>
    /// <response code="500">Internal server error</response>
    [Route("{id:int}/Landscape")]
    [ActionName("Landscape")]
    [HttpPut]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Integrations")]
    [ProducesResponseType(typeof(IntegrationLandscape), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Landscape(int id, [FromBody] IntegrationLandscapeChanges data)
    {
        try
        {
            // One correlation id ties together every save made by this request: the removed
            // services, the integration, the services and contracts that changed, and the
            // landscape itself.
            Guid correlationId = SequentialGuid.NewSequentialGuid();

            // The change set is applied to this loaded integration, which is saved once the
            // service and contract lists are merged. A missing integration returns 404.
            Integration integration = _integrationManager.GetById(id, false);

            if (integration == null)
            {
                ApiCollection notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations");

                return NotFound(notFoundApiCollection);
            }

            // Except and then Union compare by service id. Current {1,2,3}, removed {2} and added
            // {3,4} give {1,3,4}, with 3 kept once. Except also removes duplicate ids in the
            // current list. Because removal comes first, an id that is in both the removed and
            // added lists ends up present.
            integration.Services = (integration.Services ?? new List<Service>()).Except(data.RemovedServices, new Service_Id_Comparer()).Cast<Service>().ToList();

            integration.Services = integration.Services.Union(data.AddedServices, new Service_Id_Comparer()).Cast<Service>().ToList();


            // Remove any related service from removed service
            foreach (Service service in data.RemovedServices)
            {
                // For each removed service the full record is loaded, and a relation to another
                // service is cut only when this integration is the only one that contains both
                // services. Relations that another integration also shows are kept.
                Service currentRemoveService = _serviceManager.GetById(service.ServiceId.Value);

                // Besides fields and meta datas, this fills both relation lists, the service's
                // integrations and, when enabled, its contracts. The loops below read those
                // relation lists, and the save receives them.
                SetCustomFieldsAndCustomMetaDatas(currentRemoveService);

                if (currentRemoveService.ServiceRelationsInbound != null)
                {
                    foreach (Service inboundService in currentRemoveService.ServiceRelationsInbound)
                    {
                        // GetAll is called once for each relation and filtered in memory. Where is
                        // deferred, so Count() and FirstOrDefault() each run the filter again over
                        // GetAll's result. The stored copy of this integration still lists the
                        // removed service, because the integration is saved only after this loop.
                        IEnumerable<Integration> sharedIntegrations = _integrationManager.GetAll().Where(i =>
                            i.Services.Any(s => s.ServiceId == currentRemoveService.ServiceId) &&
                            i.Services.Any(s => s.ServiceId == inboundService.ServiceId));

                        // Suppose services 5 and 8 appear together only in this integration. Count
                        // is 1 and that integration is this one, so the relation is removed. If
                        // another integration also holds both services, Count is 2 and the
                        // relation stays.
                        if (sharedIntegrations.Count() == 1 && sharedIntegrations.FirstOrDefault(i => i.IntegrationId == integration.IntegrationId) != null)
                        {
                            // RemoveIfFound returns a new list. Reassigning the property inside
                            // the foreach does not change the collection being enumerated, so the
                            // loop keeps running over the original relations.
                            currentRemoveService.ServiceRelationsInbound =
                                RemoveIfFound(inboundService, currentRemoveService.ServiceRelationsInbound);
                        }
                    }
                }

                // Outbound relations follow the same rule as inbound ones: they are cut only when
                // this integration is the sole integration holding both services.
                if (currentRemoveService.ServiceRelationsOutbound != null)
                {
                    foreach (Service outboundService in currentRemoveService.ServiceRelationsOutbound)
                    {
                        IEnumerable<Integration> sharedIntegrations = _integrationManager.GetAll().Where(i =>
                            i.Services.Any(s => s.ServiceId == currentRemoveService.ServiceId) &&
                            i.Services.Any(s => s.ServiceId == outboundService.ServiceId));

                        if (sharedIntegrations.Count() == 1 && sharedIntegrations.FirstOrDefault(i => i.IntegrationId == integration.IntegrationId) != null)
                        {
                            currentRemoveService.ServiceRelationsOutbound =
                                RemoveIfFound(outboundService, currentRemoveService.ServiceRelationsOutbound);
                        }
                    }
                }

                // The removed service is saved even when none of its relations changed.
                _serviceManager.Save(currentRemoveService, correlationId);
            }

            if (_useContracts)
            {
                // Contracts are reloaded in light form, replacing whatever GetById set. The posted
                // removals and additions are then applied by contract id in the same
                // Except-then-Union order as services, so an id in both lists stays.
                integration.Contracts = _contractManager.GetLightByIntegration(integration.IntegrationId.Value);

                integration.Contracts = integration.Contracts.Except(data.RemovedContracts, new Contract_Id_Comparer()).Cast<Contract>().ToList();

                integration.Contracts = integration.Contracts.Union(data.AddedContracts, new Contract_Id_Comparer()).Cast<Contract>().ToList();
            }

            //Update Integration
            integration.CustomFields = _customFieldManager.GetCustomFieldsByIntegrationId(integration.IntegrationId.Value);

            // The integration's stored custom fields and custom meta datas are attached, so the
            // save receives them together with the changed service and contract lists.
            integration.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByIntegrationId(integration.IntegrationId.Value);

            // The integration is saved before any service or contract edits. If a later step
            // fails, this save remains in place, because nothing in this method undoes it.
            _integrationManager.Save(integration, correlationId);


            // This set is shared by the two relation loops below. A source service that appears in
            // both the added and the removed relations is loaded and saved once, in the added
            // loop, which also applies its removals. The system-change loop just below does not
            // add to it.
            var alreadyEditedServices = new HashSet<int>();
            // The ServicesInIntegration getter creates an empty list on first read, so omitting
            // the list simply means no iterations.
            if (data.ServicesInIntegration != null)
            {
                var comparer = new System_Id_Comparer();

                foreach (Service newSystemService in data.ServicesInIntegration)
                {
                    Service service = _serviceManager.GetById(newSystemService.ServiceId.Value);

                    // System_Id_Comparer compares systems by id. A service is saved only when the
                    // posted system differs from the stored one, so resending unchanged systems
                    // makes no writes.
                    if (!comparer.Equals(newSystemService.System, service.System))
                    {
                        // Fields, meta datas, relations and integrations are loaded and Resources
                        // is cleared before System is replaced and the service saved.
                        UpdateServiceWithNeededInformationBeforeSave(service);
                        service.System = newSystemService.System;
                        _serviceManager.Save(service, correlationId);
                    }
                }
            }

            if (_useContracts)
            {
                // Both lists come from getters that never return null, so the FirstOrDefault calls
                // below always have a list to search.
                List<ContractServiceRelation> addedContractServiceRelations = data.AddedContractServiceRelations;
                List<ContractServiceRelation> removedContractServiceRelations = data.RemovedContractServiceRelations;

                if (data.ContractsInIntegration != null)
                {
                    var comparer = new System_Id_Comparer();

                    foreach (Contract contractInIntegration in data.ContractsInIntegration)
                    {
                        // Each contract is loaded and checked against the posted system and
                        // relations. changedContract records whether its system or service link
                        // moved, and only changed contracts are saved.
                        Contract contract = _contractManager.GetById(contractInIntegration.ContractId.Value);

                        var changedContract = false;

                        if (!comparer.Equals(contractInIntegration.System, contract.System))
                        {
                            changedContract = true;
                            contract.System = contractInIntegration.System;
                        }

                        if (contract.Service != null)
                        {
                            // Relations are matched to this contract by Source.ContractId, and
                            // only the first match counts. A removed relation unlinks the service
                            // only when it names the service the contract points to now.
                            ContractServiceRelation sourceServiceRelation = removedContractServiceRelations.FirstOrDefault(s => s.Source.ContractId == contractInIntegration.ContractId.Value);
                            if (sourceServiceRelation != null)
                            {
                                if (contract.Service != null && contract.Service.ServiceId == sourceServiceRelation.Target.ServiceId)
                                {
                                    changedContract = true;

                                    contract.Service = null;
                                }
                            }
                        }

                        // An added relation, again first match by source contract id, links its
                        // target unless it is already linked. Removal runs first, so a contract on
                        // service 7 with removed 7 and added 9 ends on 9. With both removed and
                        // added naming 7, it ends on 7 and is still saved.
                        ContractServiceRelation targetServiceRelation = addedContractServiceRelations.FirstOrDefault(s => s.Source.ContractId == contractInIntegration.ContractId.Value);
                        if (targetServiceRelation != null)
                        {
                            if (contract.Service != null && contract.Service.ServiceId.Value == targetServiceRelation.Target.ServiceId)
                            {
                                // Do Not Update
                            }
                            else
                            {
                                changedContract = true;
                                contract.Service = targetServiceRelation.Target;
                            }
                        }

                        if (changedContract)
                        {
                            // Custom fields and meta datas are reloaded and Resources is cleared
                            // before the contract save.
                            UpdateContractWithNeededInformationBeforeSave(contract);
                            _contractManager.Save(contract, correlationId);
                        }
                    }
                }
            }

            if (data.AddedServicesRelations == null)
            {
                data.AddedServicesRelations = new List<ServicesRelation>();
            }

            if (data.RemovedServicesRelations == null)
            {
                data.RemovedServicesRelations = new List<ServicesRelation>();
            }

            // Relations are grouped by source service id. For example, added {5→8, 5→9, 6→8} gives
            // group 5 with targets 8 and 9, and group 6 with target 8. Each group means one load
            // and one save of its source service. removeSources is re-enumerated by the
            // FirstOrDefault inside the loop below.
            IEnumerable<IGrouping<int, ServicesRelation>> addSources = data.AddedServicesRelations.GroupBy(s => s.Source.ServiceId.Value);
            IEnumerable<IGrouping<int, ServicesRelation>> removeSources = data.RemovedServicesRelations.GroupBy(s => s.Source.ServiceId.Value);

            foreach (IGrouping<int, ServicesRelation> addServiceConnections in addSources)
            {
                // Add returns false for a source already handled. Each source service is therefore
                // saved at most once across this loop and the next.
                if (alreadyEditedServices.Add(addServiceConnections.Key))
                {
                    Service service = _serviceManager.GetById(addServiceConnections.Key);

                    UpdateServiceWithNeededInformationBeforeSave(service);

                    foreach (ServicesRelation addService in addServiceConnections)
                    {
                        // Each target is loaded in full and added to the source's outbound
                        // relations only if no relation with the same id exists.
                        Service relatedService = _serviceManager.GetById(addService.Target.ServiceId.Value);

                        // IsOutboundWithinSystem must have a value. A null flag makes .Value
                        // throw, and the request ends in the 500 branch after the earlier saves
                        // have already been made.
                        if (service.IsOutboundWithinSystem.Value)
                        {
                            AddIfNotFound(relatedService, service.ServiceRelationsOutbound);
                        }
                        else
                        {
                            AddIfNotFound(relatedService, service.ServiceRelationsOutbound);
                        }
                    }

                    // Removals for a source that also has additions are applied here without the
                    // shared-integration check used in the next loop. For such a source, every
                    // listed removal is applied.
                    IGrouping<int, ServicesRelation> removeSourceServiceConnections = removeSources.FirstOrDefault(s => s.Key == addServiceConnections.Key);

                    if (removeSourceServiceConnections != null)
                    {
                        foreach (ServicesRelation removedService in removeSourceServiceConnections)
                        {
                            Service relatedService = _serviceManager.GetById(removedService.Target.ServiceId.Value);
                            service.ServiceRelationsOutbound = RemoveIfFound(relatedService, service.ServiceRelationsOutbound);
                        }
                    }

                    _serviceManager.Save(service, correlationId);
                }
            }


            // This loop handles sources that appear only in the removed relations. A target is
            // dropped only when this integration is the sole one holding both services, the same
            // rule used for removed services above.
            foreach (IGrouping<int, ServicesRelation> removeSourceServiceConnections in removeSources)
            {
                if (alreadyEditedServices.Add(removeSourceServiceConnections.Key))
                {
                    Service service = _serviceManager.GetById(removeSourceServiceConnections.Key);

                    UpdateServiceWithNeededInformationBeforeSave(service);

                    foreach (ServicesRelation relation in removeSourceServiceConnections)
                    {
                        Service relatedService = _serviceManager.GetById(relation.Target.ServiceId.Value);

                        IEnumerable<Integration> sharedIntegrations = _integrationManager.GetAll().Where(i =>
                            i.Services.Any(s => s.ServiceId == relatedService.ServiceId) &&
                            i.Services.Any(s => s.ServiceId == service.ServiceId));

                        if (sharedIntegrations.Count() == 1 && sharedIntegrations.FirstOrDefault(i => i.IntegrationId == integration.IntegrationId) != null)
                        {
                            service.ServiceRelationsOutbound = RemoveIfFound(relatedService, service.ServiceRelationsOutbound);
                        }
                    }

                    _serviceManager.Save(service, correlationId);
                }
            }

            // The posted landscape is bound to the updated integration. If a landscape already
            // exists for the posted display mode, its id is copied in, so the save targets that
            // landscape instead of adding another one for the same mode.
            data.IntegrationLandscape.Integration = integration;

            IntegrationLandscape currentLandscape = _integrationManager.Landscape_GetByIntegrationAndDisplayMode(id, data.IntegrationLandscape.DisplayMode);

            if (currentLandscape != null)
            {
                data.IntegrationLandscape.IntegrationLandscapeId = currentLandscape.IntegrationLandscapeId;
            }

            IntegrationLandscape retVal = _integrationManager.Landscape_Save(data.IntegrationLandscape, correlationId);


            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, retVal);
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            // Saves made earlier in this request are not rolled back here. The message therefore
            // asks the user to reload and check before trying again.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "There is a problem with saving the Integration Landscape. Please reload the page and review the settings if someone else made updates. Then, try again", e);

            _logger.LogError(e, "Uri: '{Integrations_Landscape_RequestUri}', {Integrations_Landscape_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Get single given id IntegrationLandscape
    /// </summary>
    /// <param name="id">Used to decide which IntegrationLandscape to return</param>
    /// <param name="displayMode">0 = All items, 1 = Exclude inbound outside system, 2 = Exclude inbound+outbound outside system.</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="404">Not Found</response>
    /// <response code="500">Internal server error</response>
    [Route("{id:int}/IntegrationLandscape")]
    [ActionName("IntegrationLandscape")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(typeof(IntegrationLandscape), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> GetIntegrationLandscape(int id, int displayMode = 0)
    {
        try
        {
            // The stored landscape is returned as it is. No null check is made, so a missing
            // landscape is handed to GetOkApiCollection as null and does not produce a 404.
            IntegrationLandscape retVal = _integrationManager.Landscape_GetByIntegrationAndDisplayMode(id, (IntegrationLandscapeDisplayMode)displayMode);

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, retVal);
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Integration Landscape", e);

            _logger.LogError(e, "Uri: '{Integrations_IntegrationLandscape_RequestUri}', {Integrations_IntegrationLandscape_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Update IntegrationLandscape
    /// </summary>
    /// <param name="id">The id of the integration</param>
    /// <param name="data">IntegrationLandscape data</param>
    /// <response code="200">Ok</response>
    /// <response code="400">InputErrors</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="500">Internal server error</response>
    [Route("{id:int}/IntegrationLandscape")]
    [ActionName("IntegrationLandscape")]
    [HttpPut]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Integrations")]
    [ProducesResponseType(typeof(IntegrationLandscape), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> IntegrationLandscape(int id, [FromBody] IntegrationLandscape data)
    {
        try
        {
            Guid correlationId = SequentialGuid.NewSequentialGuid();

            // The integration is loaded and attached to the posted landscape. If a landscape
            // already exists for the same display mode, its id is copied into the posted data, so
            // the save targets that landscape.
            data.Integration = _integrationManager.GetById(id, false);

            IntegrationLandscape currentLandscape = _integrationManager.Landscape_GetByIntegrationAndDisplayMode(id, data.DisplayMode);

            if (currentLandscape != null)
            {
                data.IntegrationLandscapeId = currentLandscape.IntegrationLandscapeId;
            }

            IntegrationLandscape retVal = _integrationManager.Landscape_Save(data, correlationId);

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, retVal);
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Integrations in Monitor Views", e);

            _logger.LogError(e, "Uri: '{Integrations_IntegrationLandscape_RequestUri}', {Integrations_IntegrationLandscape_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Gets an Integration by Name
    /// </summary>
    /// <param name="name">The name of the Integration to get</param>
    /// <response code="200">Returns the Integration</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="404">Not Found</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("GetByName/{name}")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(typeof(Integration), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> GetByName(string name)
    {
        try
        {
            // The name comes from the route segment. What counts as a match, including case, is up
            // to the manager.
            Integration retVal = _integrationManager.GetByName(name);

            if (retVal == null)
            {
                ApiCollection notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, "Not Found, The provided Integration name '" + name + "' does not match with any of the existing Integrations");

                return NotFound(notFoundApiCollection);
            }

            // Custom fields, meta datas and (when enabled) contracts are loaded, and files are
            // then always stripped. Unlike Get, there is no includeFiles switch.
            SetCustomFields_CustomMetaDatas_Contracts(retVal);

            retVal.ClearCustomValueFile();

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, retVal);
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Integrations by Name", e);

            _logger.LogError(e, "Uri: '{Integrations_GetByName_RequestUri}', {Integrations_GetByName_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Gets an EndPoints by Integration ID
    /// </summary>
    /// <param name="id">The id to filter by</param>
    /// <response code="200">Returns the EndPoints</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="404">Not Found</response>
    /// <response code="500">Internal server error</response>
    [HttpGet]
    [Route("{id:int}/EndPoints")]
    [ActionName("EndPoints")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(typeof(Integration), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> GetEndPointsByIntegrationId(int id)
    {
        try
        {

            // The integration is loaded only to return 404 for an unknown id. The end points are
            // then fetched by the id itself.
            Integration integration = _integrationManager.GetById(id, false);
            if (integration == null)
            {
                ApiCollection notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations");

                return NotFound(notFoundApiCollection);
            }

            List<EndPoint> retVal = _endPointManager.GetByIntegrationId(id).ToList();

            // Unpaged lists in this controller all use Pagination(count, -1, -1), with the whole
            // result reported as the total.
            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, retVal,
                new Pagination(retVal.Count, -1, -1));
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"There is a problem to load the End Points for Integration with Id: {id}", e);

            _logger.LogError(e, "Uri: '{Integrations_GetEndPointsByIntegrationId_RequestUri}', {Integrations_GetEndPointsByIntegrationId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Add a new Integration
    /// </summary>
    /// <param name="data"></param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="400">Bad Request, Input error(s)</response>
    /// <response code="500">Internal server error</response>
    [Route("")]
    [ActionName("Add")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_C:Repository_Integrations")]
    [ProducesResponseType(typeof(Integration), 201)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Add(Integration data)
    {
        try
        {
            // Attribute validation errors and the name check are collected into one list, so the
            // client sees every input error in a single 400 response.
            List<Error> inputValidationErrors = Helpers.ValidationHelper.ValidateItem(data);

            if (!_integrationManager.IsNameAvailable(data.Name))
            {
                inputValidationErrors.Add(new Error { Title = "Integration name", Message = "The Integration name is already in use" });
            }

            if (inputValidationErrors.Count > 0)
            {
                ApiCollection badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request, Input error(s)", inputValidationErrors);

                return BadRequest(badRequestApiCollection);
            }
            Guid correlationId = SequentialGuid.NewSequentialGuid();

            // Save returns the stored integration. Its new id is used to load custom fields, meta
            // datas and contracts for the reply.
            Integration integration = _integrationManager.Save(data, correlationId);

            SetCustomFields_CustomMetaDatas_Contracts(integration);

            integration.ClearCustomValueFile();

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integration);

            // The reply is a 201 Created, with the collection's href as the location.
            return Created(apiCollection.Collection.Href, apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not add the Integration", e);

            _logger.LogError(e, "Uri: '{Integrations_Add_RequestUri}', {Integrations_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Duplicate an existing Integration.
    /// </summary>
    /// <param name="id">The id of the integration to duplicate.</param>
    /// <param name="data">Name of the new Integration.</param>
    /// <response code="201">Created</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="400">Bad Request, Input error(s)</response>
    /// <response code="500">Internal server error</response>
    [Route("{id:int}/Duplicate")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_C:Repository_Integrations")]
    [ProducesResponseType(typeof(Integration), 201)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Duplicate(int id, ItemName data)
    {
        try
        {
            // The body is only a name. It goes through the same validation and uniqueness checks
            // as Add before the source integration is read.
            List<Error> inputValidationErrors = Helpers.ValidationHelper.ValidateItem(data);

            if (!_integrationManager.IsNameAvailable(data.Name))
            {
                inputValidationErrors.Add(new Error { Title = "Integration name", Message = "The Integration name is already in use" });
            }

            if (inputValidationErrors.Count > 0)
            {
                ApiCollection badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request, Input error(s)", inputValidationErrors);

                return BadRequest(badRequestApiCollection);
            }

            // A Newtonsoft JSON round trip makes a deep copy, so changing Name and IntegrationId
            // does not touch the object the manager returned. An unknown source id gives null and
            // a 404.
            Integration integration = JsonConvert.DeserializeObject<Integration>(JsonConvert.SerializeObject(_integrationManager.GetById(id, false)));

            if (integration == null)
            {
                ApiCollection notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations");

                return NotFound(notFoundApiCollection);
            }


            // The source's custom fields, meta datas and contracts are loaded while IntegrationId
            // still holds the source id. The copy therefore carries the source's values into the
            // save.
            SetCustomFields_CustomMetaDatas_Contracts(integration);

            integration.Name = data.Name;
            // The id is cleared so the save receives an integration without an id, the same way
            // Add receives new data.
            integration.IntegrationId = null;

            integration.UpdateCustomValueBeforeDuplicate();

            Guid correlationId = SequentialGuid.NewSequentialGuid();

            integration = _integrationManager.Save(integration, correlationId);

            // Only the AllSystems landscape is copied. Landscapes for other display modes are not
            // duplicated.
            IntegrationLandscape oldIntegrationLandscape = _integrationManager.Landscape_GetByIntegrationAndDisplayMode(id, IntegrationLandscapeDisplayMode.AllSystems);

            if (oldIntegrationLandscape != null)
            {

                oldIntegrationLandscape.Integration = integration;
                // The old landscape object is pointed at the new integration and its id is
                // cleared, so the save produces a separate landscape and leaves the source's
                // landscape in place.
                oldIntegrationLandscape.IntegrationLandscapeId = null;


                oldIntegrationLandscape = _integrationManager.Landscape_Save(oldIntegrationLandscape, correlationId);
            }

            // The new integration's values are reloaded by its new id for the reply. Unlike Add
            // and Edit, files are not cleared here.
            SetCustomFields_CustomMetaDatas_Contracts(integration);

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integration);

            return Created(apiCollection.Collection.Href, apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Duplicate Integration", e);

            _logger.LogError(e, "Uri: '{Integrations_Duplicate_RequestUri}', {Integrations_Duplicate_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Edits an Integration
    /// </summary>
    /// <param name="id">The id of the Integration to edit</param>
    /// <param name="data">Property updates</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="400">Bad Request, Input error(s)</response>
    /// <response code="404">Not Found</response>
    /// <response code="500">Internal server error</response>
    [Route("{id:int}")]
    [HttpPut]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Integrations")]
    [ProducesResponseType(typeof(Integration), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Edit(int id, Integration data)
    {
        try
        {
            Integration integration = _integrationManager.GetById(id, false);
            if (integration == null)
            {
                ApiCollection notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations");

                return NotFound(notFoundApiCollection);
            }

            // The route id overrides any id sent in the body.
            data.IntegrationId = id;

            List<Error> inputValidationErrors = Helpers.ValidationHelper.ValidateItem(data);
            // Edit also checks required custom meta datas, on top of attribute validation.
            Helpers.ValidationHelper.ValidateRequiredCustomMetaDatas(_customMetaDataManager, data, inputValidationErrors);

            var isNameAvailable = false;

            // Keeping the current name, compared case-insensitively under the current culture,
            // counts as available. Renaming "Orders" to "ORDERS" therefore skips the uniqueness
            // lookup.
            if (String.Compare(integration.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                isNameAvailable = true;
            }
            else
            {
                isNameAvailable = _integrationManager.IsNameAvailable(data.Name);
            }

            if (!isNameAvailable)
            {
                inputValidationErrors.Add(new Error { Title = "Integration name", Message = "The Integration name is already in use" });
            }


            if (inputValidationErrors.Count > 0)
            {
                ApiCollection badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request, Input error(s)", inputValidationErrors);

                return BadRequest(badRequestApiCollection);
            }

            Guid correlationId = SequentialGuid.NewSequentialGuid();

            // The posted object is what gets saved. The loaded integration is used only for the
            // existence check and the name comparison.
            integration = _integrationManager.Save(data, correlationId);

            SetCustomFields_CustomMetaDatas_Contracts(integration);

            integration.ClearCustomValueFile();

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integration);

            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not edit Integration", e);

            _logger.LogError(e, "Uri: '{Integrations_Edit_RequestUri}', {Integrations_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Restore a set of Integrations (removes the deleted flag) by Id
    /// </summary>
    /// <param name="id">1 Integration id</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="500">Internal server error</response>
    [Route("{id:int}/Restore")]
    [HttpPut]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Integrations")]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Restore(int id)
    {
        try
        {
            Guid correlationId = SequentialGuid.NewSequentialGuid();

            // Only the id is set on the object passed to Restore. No existence check is made here.
            _integrationManager.Restore(new Integration { IntegrationId = id }, correlationId);

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restore.ToString());
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not restore Integration", e);

            _logger.LogError(e, "Uri: '{Integrations_Restore_RequestUri}', {Integrations_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Soft deletes many Integrations in one request. Caller must hold the Administrator role or repository-editing permission on every target.
    /// </summary>
    /// <param name="request">Bulk request with target Integration IDs.</param>
    /// <response code="200">OK</response>
    /// <response code="400">Bad Request, Input error(s)</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    [Route("Delete/Batch")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Integrations")]
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    public ActionResult<ApiCollection> DeleteBatch([FromBody] IdListRequestDto request)
    {
        // RunBatch receives the request, the item label for messages, the logger, the status to
        // report and a delegate. The delegate is called with each id and a correlation id supplied
        // by RunBatch, and soft-deletes one integration.
        return this.RunBatch(request, "Integration", _logger,
            ActionStatus.Delete,
            (id, correlationId) => _integrationManager.Delete(new Integration { IntegrationId = id }, correlationId));
    }

    /// <summary>
    /// Restores many defective Integrations in one request. No-op for items that are already active. Caller must hold the Administrator role or repository-editing permission on every target.
    /// </summary>
    /// <param name="request">Bulk request with target Integration IDs.</param>
    /// <response code="200">OK</response>
    /// <response code="400">Bad Request, Input error(s)</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    [Route("Restore/Batch")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Integrations")]
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    public ActionResult<ApiCollection> RestoreBatch([FromBody] IdListRequestDto request)
    {
        // This action works like DeleteBatch but uses a delegate that restores one integration per
        // id.
        return this.RunBatch(request, "Integration", _logger,
            ActionStatus.Restore,
            (id, correlationId) => _integrationManager.Restore(new Integration { IntegrationId = id }, correlationId));
    }

    /// <summary>
    /// Adds and/or removes tags from many Integrations in one request.
    /// </summary>
    /// <param name="request">Body with target IDs, tag IDs to add, and tag IDs to remove.</param>
    /// <response code="200">OK</response>
    /// <response code="400">Bad Request, Input error(s)</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    [Route("Tags/Batch")]
    [HttpPost]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Integrations")]
    [ProducesResponseType(typeof(ApiCollection), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    public async Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request)
    {
        // ForItemType binds the tag manager to the integration scaffold item type. The shared
        // runner then applies tag additions and removals to integrations rather than to other item
        // types.
        return await this.RunTagChangeBatchAsync(request, "Integration", _logger,
            TagChangeActions.ForItemType(_tagManager, ConfigItemTypes.Scaffold_IntegrationId));
    }

    /// <summary>
    /// Permanently deletes a batch of Integrations. Administrator-only.
    /// </summary>
    /// <param name="request">Bulk request with target Integration IDs.</param>
    /// <response code="200">OK</response>
    /// <response code="400">Bad Request, Input error(s)</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="500">Internal server error</response>
    [Route("HardDelete/Batch")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(typeof(HardDeleteBatchOutcome), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public Task<ActionResult<ApiCollection>> HardDeleteBatch([FromBody] IdListRequestDto request)
    {
        // The final argument is a callback given to the runner that calls ListCache.Invalidate
        // with the List key prefix. Without it, List could keep serving the deleted integrations
        // for up to ten seconds.
        return this.RunHardDeleteBatchAsync(request, ArticleLinkEntityType.Integration, "Integration",
            _repositoryHardDeleteManager, _logger,
            () => ListCache.Invalidate(ListCacheKey));
    }

    /// <summary>
    /// Returns the blast-radius of the requested hard-delete batch.
    /// </summary>
    /// <param name="request">Bulk request with target Integration IDs.</param>
    /// <response code="200">Ok</response>
    /// <response code="400">Bad Request, Input error(s)</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="500">Internal server error</response>
    [Route("HardDelete/Impact")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    [ProducesResponseType(typeof(RepositoryHardDeleteImpact), 200)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public Task<ActionResult<ApiCollection>> HardDeleteImpact([FromBody] IdListRequestDto request)
    {
        // This uses the same entity type, label and manager as HardDeleteBatch. No cache callback
        // is passed.
        return this.RunHardDeleteImpactAsync(request, ArticleLinkEntityType.Integration, "Integration",
            _repositoryHardDeleteManager, _logger);
    }

    /// <summary>
    /// Delete an Integration.
    /// </summary>
    /// <param name="id"></param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="500">Internal server error</response>
    [Route("{id:int}")]
    [HttpDelete]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Integrations")]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Delete(int id)
    {
        // No try/catch wraps this action. A failing delete is handled by the pipeline's own
        // exception handling rather than returned in the ApiCollection error shape used elsewhere.
        Guid correlationId = SequentialGuid.NewSequentialGuid();

        _integrationManager.Delete(new Integration { IntegrationId = id }, correlationId);

        ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Delete.ToString());
        return Ok(apiCollection);
    }

    /// <summary>
    /// Returns if the Integration name is available given a name.
    /// </summary>
    /// <param name="name">Name to be checked</param>
    /// <param name="id">If set, will check against other Integrations than current</param>
    /// <response code="200">OK</response>
    /// <response code="400">Bad Request, name must be set</response>
    /// <response code="500">Internal server error</response>
    [Route("IsNameAvailable")]
    [Route("{id:int}/IsNameAvailable")]
    [HttpGet]
    [ActionName("IsNameAvailable")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
    {
        try
        {
            // A null or empty name returns 400. A name made only of whitespace passes this check
            // and goes to the lookup.
            if (name == null || name.Length == 0)
            {
                ApiCollection badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request, name must be set");

                return BadRequest(badRequestApiCollection);
            }

            var isNameAvailable = false;

            // When an id is given, the integration must exist (404 otherwise). The name counts as
            // available if it equals that integration's own name, ignoring case. For example, id 7
            // named "Billing" asked with "billing" returns true without a manager call. In every
            // other case the manager decides.
            if (id.HasValue)
            {
                Integration integration = _integrationManager.GetById(id.Value, false);
                if (integration == null)
                {
                    ApiCollection notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations");

                    return NotFound(notFoundApiCollection);
                }

                if (String.Compare(integration.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    isNameAvailable = true;
                }
            }

            if (!isNameAvailable)
            {
                isNameAvailable = _integrationManager.IsNameAvailable(name);
            }

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, isNameAvailable);
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not perform the unique check by Integration name", e);

            _logger.LogError(e, "Uri: '{Integrations_IsNameAvailable_RequestUri}', {Integrations_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Gets Contracts by Integration ID
    /// </summary>
    /// <param name="id">The id to filter by</param>
    /// <response code="200">Returns the Contracts</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="404">Not Found</response>
    /// <response code="500">Internal server error</response>
    [HttpGet]
    [Route("{id:int}/Contracts")]
    [ActionName("Contracts")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(typeof(IEnumerable<Contract>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> GetContracts(int id)
    {
        try
        {
            // The contracts are returned whether or not contracts are enabled, and without
            // checking that the integration exists. An unknown id gets whatever list the manager
            // returns.
            List<Contract> retVal = _contractManager.GetLightByIntegration(id);

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, retVal,
                new Pagination(retVal.Count, -1, -1));
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Contracts", e);

            _logger.LogError(e, "Uri: '{Integrations_GetContracts_RequestUri}', {Integrations_GetContracts_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Gets Services by Integration ID
    /// </summary>
    /// <param name="id">The id to filter by</param>
    /// <response code="200">Returns the Services</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="404">Not Found</response>
    /// <response code="500">Internal server error</response>
    [HttpGet("{id:int}/Services")]
    [ActionName("Services")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(typeof(IEnumerable<Service>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> GetServices(int id)
    {
        try
        {
            // Only active services are listed. The integration id is not checked for existence
            // first.
            List<Service> retVal = _serviceManager.GetAllActiveByIntegrationId(id).ToList();

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, retVal,
                new Pagination(retVal.Count, -1, -1));
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Services", e);

            _logger.LogError(e, "Uri: '{Integrations_GetServices_RequestUri}', {Integrations_GetServices_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Return Integrations as month data (line chart)
    /// </summary>
    /// <param name="fromDate">From Date</param>
    /// <param name="toDate">To Date (optional)</param>
    /// <response code="200">Returns Integrations per month data</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="500">Internal server error</response>
    [Route("IntegrationsPerMonth")]
    [ActionName("IntegrationsPerMonth")]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    [ProducesResponseType(typeof(IEnumerable<int>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> GetIntegrationsPerMonth(DateTime fromDate, DateTime? toDate = null)
    {
        // GetAll is passed as a method group, so WidgetService decides when to load the
        // integrations and how to bucket them by month between fromDate and an optional toDate.
        // This action has no try/catch, so failures surface through the pipeline.
        Collection retVal = _widgetService.WidgetPerMonth(_integrationManager.GetAll, HttpContext, CustomMetaDataRepositoryTypes.Integrations, fromDate, toDate);
        ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, retVal);
        return Ok(apiCollection);
    }

    /// <summary>
    /// Get  Integration status by Integration ids
    /// </summary>
    /// <param name="integrationIds">The Integration ids (optional)</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="500">Internal server error</response>
    [Route("Status")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(typeof(IEnumerable<Integration>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> Status(string integrationIds = null)
    {
        try
        {
            User currentUser = _userService.GetCurrentUser();

            // The parsed id list goes to the manager, while the raw text goes into the cache key.
            // The same ids written in a different order are therefore cached separately.
            List<int> integrationIdsList = Helpers.Other.GetIntListFromString(integrationIds);

            // The key joins the raw id text with the caller's role id list, so requests with the
            // same id text and the same roles share one cached result.
            var cacheKey = string.Join("_", integrationIds, Helpers.Other.GetRoleIdList(currentUser));

            // Like List, this is cached with a ten-second absolute expiry, so status changes can
            // take up to ten seconds to appear.
            List<IntegrationMonitorStatuses> retVal = _cache.GetOrAdd("Integrations_MonitorViews_Status_" + cacheKey, () =>
            {
                // The manager returns flat rows. Grouping by IntegrationId turns rows (1, view
                // 10), (1, view 11) and (2, view 10) into two entries: integration 1 with two
                // monitor statuses and integration 2 with one.
                List<IntegrationMonitorStatus> v1 = (_integrationManager.GetIntegrationMonitorStatus(currentUser.Roles.ToList(), integrationIdsList));

                List<IntegrationMonitorStatuses> v2 = v1.GroupBy(g => g.IntegrationId)
                                          .Select(s => new IntegrationMonitorStatuses
                                          {
                                              IntegrationId = s.Key,
                                              MonitorStatuses = s.Select(m => new MonitorStatus { MessageViewId = m.MessageViewId, StatusCode = m.StatusCode })
                                  .ToList()
                                          }).ToList();
                return v2;
            }, DateTimeOffset.UtcNow.AddSeconds(10));

            // Everything is reported as a single page, with page 1 and the page size equal to the
            // count.
            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, retVal, new Pagination(retVal.Count(), 1, retVal.Count()));
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Status for Integrations", e);

            _logger.LogError(e, "Uri: '{Integrations_Status_RequestUri}', {Integrations_Status_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Delete Integration Landscape
    /// </summary>
    /// <param name="id">The id of the Integration</param>
    /// <param name="displayMode">DisplayMode of IntegrationLandscape</param>
    /// <response code="200">Ok</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="500">Internal server error</response>
    [Route("{id:int}/DeleteIntegrationLandscapePositions")]
    [HttpPut]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Integrations")]
    [ProducesResponseType(typeof(IEnumerable<Integration>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public ActionResult<ApiCollection> DeleteIntegrationLandscapePositions(int id, int displayMode = 0)
    {
        try
        {
            Guid correlationId = SequentialGuid.NewSequentialGuid();

            IntegrationLandscape integrationLandscape = _integrationManager.Landscape_GetByIntegrationAndDisplayMode(id, (IntegrationLandscapeDisplayMode)displayMode);

            // A missing landscape is turned into an exception, so the 500 branch reports it with
            // its message.
            if (integrationLandscape == null)
            {
                throw new Exception("Could not find Integration Landscape with specified ID");
            }

            // The landscape is saved with no positions, which clears its layout.
            integrationLandscape.Positions = null;

            integrationLandscape = _integrationManager.Landscape_Save(integrationLandscape, correlationId);

            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integrationLandscape);
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "There is a problem deleting the Integration Landscape positions", e);

            _logger.LogError(e, "Uri: '{Integrations_DeleteIntegrationLandscapePositions_RequestUri}', {Integrations_DeleteIntegrationLandscapePositions_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// List available Custom Meta Data For Integration
    /// </summary>
    /// <response code="201">Created</response>
    /// <response code="401">Unauthorized, Authentication is missing or invalid</response>
    /// <response code="500">Internal server error</response>
    [ActionName("CustomMetaDatas")]
    [Route("CustomMetaDatas")]
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(typeof(CustomMetaData), 201)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    public virtual ActionResult<ApiCollection> CustomMetaDatas()
    {
        try
        {
            // These are the custom meta data definitions available for the integration repository
            // type, returned unpaged.
            List<CustomMetaData> retVal = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Integrations);
            ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, retVal, new Pagination(retVal.Count, -1, -1));
            return Ok(apiCollection);
        }
        catch (Exception e)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not load Custom Meta Datas", e);

            _logger.LogError(e, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    /// Fills a service with its custom fields, meta datas, both relation lists and, optionally, its
    /// integrations and contracts. The landscape save calls it on each removed service before
    /// pruning that service's relations and saving it.
    /// </summary>
    internal void SetCustomFieldsAndCustomMetaDatas(Service service, bool getIntegrations = true)
    {
        service.CustomFields = _customFieldManager.GetCustomFieldsByServiceId(service.ServiceId.Value);
        service.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByServiceId(service.ServiceId.Value);
        // Each relation list is loaded using the service's own within-system flag. The flags
        // therefore decide which relations are read, and so which ones the pruning can see.
        service.ServiceRelationsInbound = _serviceManager.GetAllServiceRelations(service, service.IsInboundWithinSystem);
        service.ServiceRelationsOutbound = _serviceManager.GetAllServiceRelations(service, service.IsOutboundWithinSystem);
        if (getIntegrations)
        {
            service.Integrations = _integrationManager.GetAllByServiceId(service.ServiceId.Value);
        }

        if (_useContracts)
        {
            service.Contracts = _contractManager.GetLightByService(service.ServiceId.Value);
        }
    }

    /// <summary>
    /// Gets the unfiltered count.
    /// </summary>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <param name="filter">The filter.</param>
    /// <param name="totalNumberOfIntegrations">The total number of Integrations.</param>
    /// <returns>An int with the number of Integrations</returns>
    private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfIntegrations)
    {
        // With empty search text the filtered total is reused. Otherwise CountAll is called with
        // only includeDeleted and an empty search. For example, with 120 integrations of which 8
        // match "crm", List returns a total of 8 and a header of 120.
        int retVal;

        if (string.IsNullOrEmpty(filter))
        {
            retVal = totalNumberOfIntegrations;
        }
        else
        {
            retVal = _integrationManager.CountAll(includeDeleted, "");
        }

        return retVal;
    }

    /// <summary>
    /// Number of MonitorViews
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <param name="intId">The int identifier.</param>
    /// <param name="roles">The roles.</param>
    /// <param name="totalNumberOfItems">The total number of items.</param>
    /// <returns>A number of MonitorViews</returns>
    private int UnfilteredMonitorViewCount(string filter, bool includeDeleted, List<int> intId, List<Role> roles,
        int totalNumberOfItems)
    {
        // With empty search text the total is reused. Otherwise the views are counted again with
        // the same roles, includeDeleted and integration ids but a null search.
        int retVal;

        if (string.IsNullOrEmpty(filter))
        {
            retVal = totalNumberOfItems;
        }
        else
        {
            retVal = _monitorViewManager.CountByRoles(includeDeleted, roles, null, null, intId);
        }

        return retVal;
    }

    /// <summary>
    /// Removes if found.
    /// </summary>
    /// <param name="relatedService">The related service.</param>
    /// <param name="serviceRelations">The service relations.</param>
    /// <returns>A List of Services</returns>
    private static ICollection<Service> RemoveIfFound(Service relatedService, ICollection<Service> serviceRelations)
    {
        // Builds a new list without the entries whose id matches, so every match is removed and
        // the caller's collection is left untouched. The caller must assign the result. If the
        // service is absent, the result is a copy with the same entries.
        System.Collections.Generic.IEqualityComparer<IConfigItem> cmp = new Service_Id_Comparer();
        return serviceRelations.Where(s => !cmp.Equals(s, relatedService)).ToList();
    }

    /// <summary>
    /// Adds if not found.
    /// </summary>
    /// <param name="relatedService">The related service.</param>
    /// <param name="serviceRelations">The service relations.</param>
    private static void AddIfNotFound(Service relatedService, ICollection<Service> serviceRelations)
    {
        // Adds to the passed collection in place, comparing by service id. It throws if the
        // collection is null or read-only, such as an array.
        if (!serviceRelations.Contains(relatedService, new Service_Id_Comparer()))
        {
            serviceRelations.Add(relatedService);
        }
    }

    /// <summary>
    /// Reloads the contract's stored custom fields and meta datas and sets Resources to null, so
    /// the contract save receives the stored extras and no resources.
    /// </summary>
    private void UpdateContractWithNeededInformationBeforeSave(Contract contract)
    {
        contract.CustomFields = _customFieldManager.GetCustomFieldsByContractId(contract.ContractId.Value);
        contract.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByContractId(contract.ContractId.Value);

        contract.Resources = null;
    }

    /// <summary>
    /// Compared with SetCustomFieldsAndCustomMetaDatas, this also clears Resources, always loads
    /// integrations and never loads contracts. The services saved in the landscape PUT pass through
    /// one of the two.
    /// </summary>
    private void UpdateServiceWithNeededInformationBeforeSave(Service service)
    {
        service.CustomFields = _customFieldManager.GetCustomFieldsByServiceId(service.ServiceId.Value);
        service.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByServiceId(service.ServiceId.Value);
        service.ServiceRelationsInbound = _serviceManager.GetAllServiceRelations(service, service.IsInboundWithinSystem);
        service.ServiceRelationsOutbound = _serviceManager.GetAllServiceRelations(service, service.IsOutboundWithinSystem);
        service.Resources = null;

        service.Integrations = _integrationManager.GetAllByServiceId(service.ServiceId.Value);
    }

    /// <summary>
    /// Requires a non-null IntegrationId, so it can only be used on loaded or saved integrations.
    /// When includeCustomMetaDatas is false, CustomMetaDatas keeps its current value. Contracts are
    /// replaced only when enabled.
    /// </summary>
    private void SetCustomFields_CustomMetaDatas_Contracts(Integration integration, bool includeCustomMetaDatas = true)
    {
        integration.CustomFields = _customFieldManager.GetCustomFieldsByIntegrationId(integration.IntegrationId.Value);

        if (includeCustomMetaDatas)
        {
            integration.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByIntegrationId(integration.IntegrationId.Value);
        }

        if (_useContracts)
        {
            integration.Contracts = _contractManager.GetLightByIntegration(integration.IntegrationId.Value);
        }
    }

    /// <summary>
    /// Class ServicesRelation.
    /// </summary>
    public class ServicesRelation
    {
        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        public Service Source { get; set; }
        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        /// <value>The target.</value>
        public Service Target { get; set; }
    }

    /// <summary>
    /// Class ContractServiceRelation.
    /// </summary>
    public class ContractServiceRelation
    {
        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>The source.</value>
        public Contract Source { get; set; }
        /// <summary>
        /// Gets or sets the target.
        /// </summary>
        /// <value>The target.</value>
        public Service Target { get; set; }
    }

    /// <summary>
    /// Class IntegrationLandscapeChanges.
    /// </summary>
    public class IntegrationLandscapeChanges
    {
        /// <summary>
        /// These fields back the list properties below. Each one stays null until its property is
        /// first read.
        /// </summary>
        private List<Service> servicesInIntegration;
        private List<Contract> contractsInIntegration;
        private List<Service> addedServices;
        private List<Service> removedServices;
        private List<ServicesRelation> addedServicesRelations;
        private List<ServicesRelation> removedServicesRelations;
        private List<Contract> addedContracts;
        private List<Contract> removedContracts;
        private List<ContractServiceRelation> addedContractServiceRelations;
        private List<ContractServiceRelation> removedContractServiceRelations;

        /// <summary>
        /// Gets or sets the ServicesInIntegration.
        /// </summary>
        public List<Service> ServicesInIntegration
        {
            // The getter uses null-coalescing assignment. Reading the property creates and stores
            // an empty list, so the landscape save can iterate any list the client left out. A
            // null sent through the setter becomes an empty list on the next read.
            get { return servicesInIntegration ?? (servicesInIntegration = new List<Service>()); }
            set { servicesInIntegration = value; }
        }


        /// <summary>
        /// Gets or sets the ContractsInIntegration.
        /// </summary>
        public List<Contract> ContractsInIntegration
        {
            // This list is read only when contracts are enabled. Each contract in it must carry a
            // ContractId, whose .Value is used for the lookup.
            get { return contractsInIntegration ?? (contractsInIntegration = new List<Contract>()); }
            set { contractsInIntegration = value; }
        }

        /// <summary>
        /// Gets or sets the IntegrationLandscape object
        /// </summary>
        public IntegrationLandscape IntegrationLandscape { get; set; }


        /// <summary>
        /// Gets or sets the AddedServices.
        /// </summary>
        public List<Service> AddedServices
        {
            // Merged into the integration's services by id. An empty list adds nothing.
            get { return addedServices ?? (addedServices = new List<Service>()); }
            set { addedServices = value; }
        }

        /// <summary>
        /// Gets or sets the RemovedServices.
        /// </summary>
        public List<Service> RemovedServices
        {
            // The landscape save reads this list twice, once for Except and once for the pruning
            // loop. Because the first read stores the list, both reads see the same list.
            get { return removedServices ?? (removedServices = new List<Service>()); }
            set { removedServices = value; }
        }

        /// <summary>
        /// Gets or sets the AddedServicesRelations.
        /// </summary>
        public List<ServicesRelation> AddedServicesRelations
        {
            // Grouped by Source.ServiceId. Every entry needs a Source and a Target with ServiceId
            // set, or .Value throws during the save.
            get { return addedServicesRelations ?? (addedServicesRelations = new List<ServicesRelation>()); }
            set { addedServicesRelations = value; }
        }

        /// <summary>
        /// Gets or sets the RemovedServicesRelations.
        /// </summary>
        public List<ServicesRelation> RemovedServicesRelations
        {
            // Entries whose source also has added relations are applied without the
            // shared-integration check. All others are applied only when this integration is the
            // sole one holding both services.
            get { return removedServicesRelations ?? (removedServicesRelations = new List<ServicesRelation>()); }
            set { removedServicesRelations = value; }
        }

        /// <summary>
        /// Gets or sets the AddedContracts.
        /// </summary>
        public List<Contract> AddedContracts
        {
            // Used only when contracts are enabled. The entries are merged into the integration's
            // contracts by contract id.
            get { return addedContracts ?? (addedContracts = new List<Contract>()); }
            set { addedContracts = value; }
        }

        /// <summary>
        /// Gets or sets the RemovedContracts.
        /// </summary>
        public List<Contract> RemovedContracts
        {
            // Used only when contracts are enabled. Removal runs before addition, so an id in both
            // lists stays.
            get { return removedContracts ?? (removedContracts = new List<Contract>()); }
            set { removedContracts = value; }
        }


        /// <summary>
        /// Gets or sets the AddedContractServiceRelations.
        /// </summary>
        public List<ContractServiceRelation> AddedContractServiceRelations
        {
            // Matched to contracts by Source.ContractId, and only the first entry for a contract
            // counts. Target becomes the contract's new service.
            get { return addedContractServiceRelations ?? (addedContractServiceRelations = new List<ContractServiceRelation>()); }
            set { addedContractServiceRelations = value; }
        }

        /// <summary>
        /// Gets or sets the RemovedContractServiceRelations.
        /// </summary>
        public List<ContractServiceRelation> RemovedContractServiceRelations
        {
            // An entry unlinks a contract only when its Target is the service the contract points
            // to now. The entry is matched by Source.ContractId, first match only.
            get { return removedContractServiceRelations ?? (removedContractServiceRelations = new List<ContractServiceRelation>()); }
            set { removedContractServiceRelations = value; }
        }
    }
}
