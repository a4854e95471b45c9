/*
 * Serves the api/Integrations HTTP endpoints. These list, read, create, duplicate, edit, delete
 * and restore integrations, and also return their monitor views, monitor status, endpoints,
 * contracts, services and landscape diagram. Each action hands data access to the injected
 * managers and services and wraps the result or error in an ApiCollection through
 * ApiCollectionHelper; caught failures are logged with the request URI and returned as 500. A
 * per-database cache built in the constructor holds the UseContracts flag plus short-lived list
 * and status results, and that flag decides everywhere whether contracts are loaded, drawn or
 * saved. The landscape PUT is the longest path: it applies the client's added and removed
 * services, contracts and relations to the stored integration, services and contracts, then
 * upserts the landscape record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Core;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Common.Generic;
using Newtonsoft.Json;
using Gallerel.WebAPICore.Helpers;
using Gallerel.Libraries.Model.Config.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.SettingModels;
using System.Runtime.Caching;
using LazyCache;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Model.Config.Plugins;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.WebApiCore.Extensions;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Utils.Licensing;
using Gallerel.Libraries.Authorization.Policies.Include;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Models;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.WebAPICore.Services;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.WebAPICore.Helper;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Actions check their own input (ValidateItem, name availability) and report problems as
    /// ApiCollection payloads with 400, 404 or 500. Most of them catch every exception, log it
    /// together with the request URI and return the error collection.
    /// </summary>
    [ApiControllerAttribute()]
    [Route("api/Integrations")]
    [DisableDefaultModelStateValidation(Order = int.MinValue)]
    public class IntegrationsController : ControllerBase
    {
        private readonly ILogger<IntegrationsController> _logger;
        private readonly IntegrationManager _integrationManager;
        private readonly CustomFieldManager _customFieldManager;
        private readonly CustomMetaDataManager _customMetaDataManager;
        private readonly AuditManager _auditManager;
        private readonly ContractManager _contractManager;
        private readonly MonitorViewManager _monitorViewManager;
        private readonly ServiceManager _serviceManager;
        private readonly SystemManager _systemManager;
        private readonly EndPointManager _endPointManager;
        private readonly ResourceManager _resourceManager;
        private readonly CustomMetaDataService _customMetaDataService;
        private readonly CacheService _cacheService;
        private readonly UserService _userService;
        private readonly PermissionsService _permissionsService;
        private readonly WidgetService _widgetService;

        //Extra
        private readonly IAppCache _cache;
        /// <summary>
        /// Read once per controller instance from the cache built in the constructor. When false,
        /// contracts are not attached to integrations or services, are not drawn in the landscape,
        /// and are not changed by the landscape PUT.
        /// </summary>
        private readonly bool _useContracts;
        /// <summary>
        /// Supplies the current user for the permission lookup in MonitorViews; the other actions
        /// get the user from UserService instead.
        /// </summary>
        private readonly ScopedSettings _scopedSettings;

        /// <summary>
        /// SystemParameterManager and the connection-string options are not kept in fields: they
        /// are only needed to build the cache and to read the UseContracts flag here.
        /// </summary>
        public IntegrationsController(ILogger<IntegrationsController> logger, IntegrationManager integrationManager, CustomFieldManager customFieldManager, CustomMetaDataManager customMetaDataManager, AuditManager auditManager, ContractManager contractManager, SystemParameterManager systemParameterManager, MonitorViewManager monitorViewManager, ServiceManager serviceManager, SystemManager systemManager, EndPointManager endPointManager, ResourceManager resourceManager, CustomMetaDataService customMetaDataService, CacheService cacheService, UserService userService, PermissionsService permissionsService, WidgetService widgetService, IOptionsSnapshot<ConnectionStringsSettingsModel> connectionstringsSettingsModelSnapshot, ScopedSettings scopedSettings)
        {
            _logger = logger;
            _integrationManager = integrationManager;
            _customFieldManager = customFieldManager;
            _customMetaDataManager = customMetaDataManager;
            _auditManager = auditManager;
            _contractManager = contractManager;
            _monitorViewManager = monitorViewManager;
            _serviceManager = serviceManager;
            _systemManager = systemManager;
            _endPointManager = endPointManager;
            _resourceManager = resourceManager;
            _customMetaDataService = customMetaDataService;
            _cacheService = cacheService;
            _userService = userService;
            _permissionsService = permissionsService;
            _widgetService = widgetService;
            _scopedSettings = scopedSettings;


            // The config database connection string serves as the cache name, so each config
            // database gets its own ObjectCache and cached entries never mix between databases.
            var cacheKey = connectionstringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString;

            // LazyCache's CachingService wraps the ObjectCache; every GetOrAdd in this controller
            // goes through this wrapper and runs its factory only when the key is missing.
            ObjectCache memoryCache = CacheManager.Instance.GetCache(cacheKey);

            _cache = new CachingService(memoryCache);

            // The key is fixed and no expiry is passed, so the flag is shared by every controller
            // instance using the same database and stays until the cache's default policy evicts
            // it. The lambda captures systemParameterManager, which is the only place it is used.
            _useContracts = _cache.GetOrAdd("BaseApiController_UseContracts", () =>
            {
                var parameter = systemParameterManager.GetByKey(SystemParameterKeys.UseContracts);

                // bool.Parse accepts only "True" or "False" (case-insensitive, with surrounding
                // white space allowed). Any other stored value throws FormatException, and a null
                // value throws ArgumentNullException; either way construction fails and every
                // action of this controller fails with it.
                return bool.Parse(parameter.Value);
            });
        }

        /// <summary>
        ///     Gets a list of Integrations.
        /// </summary>
        /// <param name="includeDeleted">true/false</param>
        /// <param name="numberOfItems">-1 => ALL ITEMS | Max count of APIs to get</param>
        /// <param name="page">-1 => ALL ITEMS | Starting page, should be used with count, defaults to 1</param>
        /// <param name="filter">-1 => ALL ITEMS | Starting page, should be used with count, defaults to 1</param>
        /// <param name="includeCustomFields">true/false</param>
        /// <param name="includeFiles">true/false</param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [Route("")]
        [ProducesResponseType(typeof(IEnumerable<Integration>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", bool includeCustomFields = false, bool includeFiles = false, string orderBy = null, string customMetaDataFiltersJson = null, bool lightModel = false, string componentTypeCategory=null, int? componentTypeId=null)
        {
            // Declared outside the try block because it is assigned at the start of the try block
            // and then used both in the cache key and inside the cache factory.
            List<CustomMetaDataFilter> customMetaDataFilters;
            try
            {
                // Turns the optional JSON query parameter into filter objects; how null or empty
                // input is treated is left to CustomMetaDataService.
                customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                // Every query parameter goes into the cache key, so any change in paging, filter,
                // sort or flags gives a separate cache entry. string.Join writes null elements as
                // empty strings, so includeDeleted=null gives an empty segment while
                // includeDeleted=false gives "False": the two requests mean the same thing but use
                // different keys.
                var cacheText = new String[] { includeDeleted?.ToString(), numberOfItems.ToString(), page.ToString(), filter, includeCustomFields.ToString(), includeFiles.ToString(), orderBy?.ToString(), _cacheService.ToStringForCache(customMetaDataFilters), componentTypeCategory, componentTypeId?.ToString(), lightModel.ToString() };

                var cacheKey = "Integrations_List_" + string.Join("_", cacheText);

                // The factory runs only on a cache miss. Its result, including anything
                // GetOkApiCollection takes from HttpContext, belongs to the request that filled
                // the entry and is returned to identical requests for the next 10 seconds. Writes
                // made in that window appear only after the entry expires.
                ApiCollection apiCollection = _cache.GetOrAdd(cacheKey, () =>
                {
                    IEnumerable<Integration> integrations = new List<Integration>();
                    var count = 0;
                    var unFilteredCount = 0;
                    // A null includeDeleted counts as false, so deleted integrations appear only
                    // when the caller passes true explicitly.
                    var getDeleted = includeDeleted.HasValue && includeDeleted.Value;
                    // The filtered total comes first: the pagination check and the Pagination
                    // object both need it, and it is reused as the unfiltered total when no text
                    // filter is given.
                    count = _integrationManager.CountAll(getDeleted, filter, customMetaDataFilters, componentTypeCategory, componentTypeId);

                    // UnfilteredCount drops only the text filter. Its second query passes neither
                    // the custom metadata filters nor the component type arguments, so the header
                    // reports integrations without any of those restrictions.
                    unFilteredCount = UnfilteredCount(getDeleted, filter, count);

                    // Items are fetched only when ValidationHelper accepts the count/page/size
                    // combination. Otherwise the response has the real count but an empty item
                    // list, for example a page past the end.
                    if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                    {
                        integrations = _integrationManager.GetAll(getDeleted, numberOfItems, page, filter, orderBy, customMetaDataFilters, lightModel, componentTypeCategory, componentTypeId);
                    }

                    // Without includeCustomFields the integrations keep only what GetAll loaded
                    // (lightModel affects that), and includeFiles has no effect because file
                    // clearing happens only inside this branch.
                    if (includeCustomFields)
                    {
                        foreach (var integration in integrations)
                        {
                            // Get relevant CustomFields, CustomMetaDatas and Contracts
                            SetCustomFields_CustomMetaDatas_Contracts(integration, (customMetaDataFilters == null || customMetaDataFilters.Count == 0));

                            // Runs after the custom fields are loaded, so the file payloads loaded
                            // in the step above are removed again unless the caller asked for
                            // them.
                            if (!includeFiles)
                            {
                                integration.ClearCustomValueFile();
                            }
                        }
                    }

                    // The unfiltered total travels beside the page under this key, so clients can
                    // show "x of y" even when a filter narrows the result.
                    var unFilteredItems = new Dictionary<string, string>
                    {
                        { "X-Unfiltered-Number-Of-Items", unFilteredCount.ToString() },
                    };

                    // ToList fixes the items at this point, so the cached collection holds a
                    // materialized list and not a deferred query.
                    var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integrations.ToList(), new Pagination(count, page, numberOfItems), unFilteredItems);

                    return apiCollection;
                }, DateTimeOffset.UtcNow.AddSeconds(10));
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // On failure nothing is written to the cache: GetOrAdd throws out of the factory
                // and the request returns 500 with the error collection.
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Integrations", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_List_RequestUri}', {Integrations_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Counts all Active Integrations (NOT DELETED) by System Id
        /// </summary>
        /// <param name="id">System ID</param>
        /// <param name="filter"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [Route("CountActiveBySystemId/{id:int}")]
        [ProducesResponseType(typeof(Int32), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> CountActiveBySystemId(int id, string filter = "")
        {
            try
            {
                // The manager returns the count and it is wrapped directly. No 404 check is made,
                // so an unknown system id is passed to the manager as is, without a separate
                // lookup.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, _integrationManager.CountActiveBySystemId(id, filter));

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get number of active integrations by system id", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_CountActiveBySystemId_RequestUri}', {Integrations_CountActiveBySystemId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Gets a single Integration.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="extractCustomValues"></param>
        /// <param name="includeFiles"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [Route("{id:int}")]
        [ActionName("GetById")]
        [ProducesResponseType(typeof(Integration), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> Get(int id, bool extractCustomValues = false, bool includeFiles = false, bool includeMonitorAndLogViews = false)
        {
            try
            {
                // includeMonitorAndLogViews is passed straight to the manager, which decides
                // whether those views are loaded with the integration.
                var integration = _integrationManager.GetById(id, includeMonitorAndLogViews);

                // A null result becomes 404 before any of the loading below, which reads
                // integration.IntegrationId.Value and needs a loaded integration.
                if (integration == null)
                {
                    var apiCollection404 = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations");

                    return NotFound(apiCollection404);
                }

                // Get relevant CustomFields and CustomMetaDatas with Value

                if (extractCustomValues)
                {
                    // We need to call a plugin to get the latest values
                    var logAuditHelper = new LogAuditHelper("IntegrationsController", "Get", null)
                    {
                        CorrelationId = SequentialGuid.NewSequentialGuid()
                    };
                    // The timer is started before the plugin calls so the audit helper can measure
                    // them; the helper carries a fresh sequential correlation id that groups the
                    // audit entries of this extraction.
                    logAuditHelper.StartTimer();

                    // Loads the stored custom fields, then lets the plugin helper fill in current
                    // values from plugins, logging through the audit manager. The other branch
                    // returns the stored values without calling plugins.
                    integration.CustomFields = CustomFieldConvertModelContractHelper.ExtractCustomValuesFromPlugins(_customFieldManager.GetCustomFieldsByIntegrationId(integration.IntegrationId.Value), integration, _auditManager, logAuditHelper);
                }
                else
                {
                    integration.CustomFields = _customFieldManager.GetCustomFieldsByIntegrationId(integration.IntegrationId.Value);
                }

                // Custom metadata is always loaded here, with or without extractCustomValues.
                integration.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByIntegrationId(integration.IntegrationId.Value);

                // File contents are dropped after both custom fields and metadata are loaded, so
                // the default response leaves out file payloads from the loaded values.
                if (!includeFiles)
                {
                    integration.ClearCustomValueFile();
                }

                // Contracts are attached in their light form, and only when the system runs with
                // contracts.
                if (this._useContracts)
                {
                    integration.Contracts = _contractManager.GetLightByIntegration(integration.IntegrationId.Value);
                }

                // Returns the integration as one item; unlike List, this action is not cached, so
                // every call reads the managers again.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integration);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Integration by id", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_GetById_RequestUri}', {Integrations_GetById_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Gets a list of Integrations in Monitor Views.
        /// </summary>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [Route("AllInMonitorViews")]
        [ActionName("AllInMonitorViews")]
        [ProducesResponseType(typeof(IEnumerable<Integration>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> GetIntegrationsInMonitorViews(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                // Starts empty so that a zero count returns an empty page instead of calling the
                // paging query.
                List<Integration> integrations = new List<Integration> { };
                var count = 0;
                var unfilteredCount = 0;
                User user = _userService.GetCurrentUser();

                // Two manager variants exist: the plain ones include deleted integrations and the
                // "Active" ones leave them out. Both branches use the current user's roles, so the
                // result holds only integrations visible through monitor views of those roles.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    // The filtered count decides whether items are fetched and is used for the
                    // pagination metadata.
                    count = _integrationManager.CountInMonitorViewsByRoles(_userService.GetCurrentUser().Roles.ToList(), filter);

                    // With an empty filter the header value comes from a second count call without
                    // a filter; when a filter is given, the filtered count itself is reported as
                    // the unfiltered total.
                    if (string.IsNullOrEmpty(filter))
                    {
                        unfilteredCount = _integrationManager.CountInMonitorViewsByRoles(_userService.GetCurrentUser().Roles.ToList());
                    }
                    else
                    {
                        unfilteredCount = count;
                    }

                    // The light list is fetched only when at least one item matches; numberOfItems
                    // and page go to the manager unchecked here, unlike List which checks them
                    // first.
                    if (count > 0)
                    {
                        integrations = _integrationManager.GetLightInMonitorViewsByRoles(numberOfItems, page, _userService.GetCurrentUser().Roles.ToList(), filter, orderBy);
                    }
                }
                else
                {
                    // Same steps as the branch above, but through the Active methods, so deleted
                    // integrations are not counted or returned.
                    count = _integrationManager.CountInMonitorViewsByRolesActive(_userService.GetCurrentUser().Roles.ToList(), filter);

                    if (string.IsNullOrEmpty(filter))
                    {
                        unfilteredCount = _integrationManager.CountInMonitorViewsByRolesActive(_userService.GetCurrentUser().Roles.ToList());
                    }
                    else
                    {
                        unfilteredCount = count;
                    }

                    if (count > 0)
                    {
                        integrations = _integrationManager.GetLightInMonitorViewsByRolesActive(numberOfItems, page, _userService.GetCurrentUser().Roles.ToList(), filter, orderBy);
                    }
                }

                // The header key matches the one in List, so clients read the unfiltered total the
                // same way for both endpoints.
                var unFilteredItems = new Dictionary<string, string>
                {
                    { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() },
                };

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integrations, new Pagination(count, page, numberOfItems), unFilteredItems);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Integrations in Monitor Views", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_AllInMonitorViews_RequestUri}', {Integrations_AllInMonitorViews_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Returns the total without the text filter for List. With no filter the filtered total
        /// already is that number, so no second query is made; for example filter "" and 40 matches
        /// returns 40 directly.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfIntegrations)
        {
            int unFilteredCount;
            // Only a null or empty filter skips the query; a filter of spaces still triggers a
            // second count.
            if (string.IsNullOrEmpty(filter))
            {
                // Reuses the count the caller already has, saving a database round trip.
                unFilteredCount = totalNumberOfIntegrations;
            }
            else
            {
                // Get unfiltered Number of items
                unFilteredCount = _integrationManager.CountAll(includeDeleted, "");
            }

            return unFilteredCount;
        }

        /// <summary>
        /// Same shortcut as UnfilteredCount for monitor views. When a filter is present it recounts
        /// with the given integration ids and roles, passing null for the filter, service ids and
        /// endpoint ids.
        /// </summary>
        private int UnfilteredMonitorViewCount(string filter, bool includeDeleted, List<int> intId, List<Role> roles, int totalNumberOfItems)
        {
            // The parameter order here (filter first) differs from UnfilteredCount (includeDeleted
            // first); callers must follow each signature.
            int unFilteredCount;
            if (string.IsNullOrEmpty(filter))
            {
                unFilteredCount = totalNumberOfItems;
            }
            else
            {
                // Get unfiltered Number of items
                unFilteredCount = _monitorViewManager.CountByRoles(includeDeleted, roles, null, null, intId, null);
            }

            return unFilteredCount;
        }

        /// <summary>
        ///     Gets list of Monitor Views in scope for a specific Integration id.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="includeDeleted">true/false</param>
        /// <param name="numberOfItems">-1 => ALL ITEMS | Max count of APIs to get</param>
        /// <param name="page">-1 => ALL ITEMS | Starting page, should be used with count, defaults to 1</param>
        /// <param name="filter">Filtering items</param>
        /// <param name="orderBy">Sort result by columns, such as: Name or Name,Type for descending, Name,-Type</param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [Route("{id:int}/MonitorViews")]
        [ProducesResponseType(typeof(IEnumerable<MonitorView>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> MonitorViews(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                List<MonitorView> monitorViews = new List<MonitorView>();
                int count = 0;
                int unFilteredCount = 0;
                // Permissions come from the user held in scoped settings, not from UserService, so
                // they belong to the request's current user.
                List<Permission> currentActivePermissions = _permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser);

                // Without the MonitoringMonitorView permission the action still returns 200, with
                // an empty list, count 0 and unfiltered count 0, not 401 or 403.
                if (Permission.IsPermitted(currentActivePermissions, PermissionObjectTypes.MonitoringMonitorView))
                {
                    List<Role> roles = _userService.GetCurrentUser().Roles.ToList();

                    // The query is limited to this one integration id; service and endpoint ids
                    // stay null so they do not narrow the result.
                    List<int> integrationsIds = new List<int> { id };
                    List<int> serviceIds = null;
                    List<int> endPointIds = null;
                    // Counting by roles means only monitor views reachable through the user's
                    // roles are counted and later returned.
                    count = _monitorViewManager.CountByRoles(includeDeleted.HasValue && includeDeleted.Value, roles, filter, serviceIds, integrationsIds, endPointIds);

                    // includeDeleted is turned into a bool the same way in all three calls, so
                    // count, unfiltered count and page agree on deleted items.
                    unFilteredCount = UnfilteredMonitorViewCount(filter, includeDeleted.HasValue && includeDeleted.Value, integrationsIds, roles, count);

                    // Uses the same pagination check as List; a failed check leaves the empty list
                    // from above with the real count.
                    if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                    {
                        monitorViews = _monitorViewManager.GetMonitorViewsLightByRoles(includeDeleted.HasValue && includeDeleted.Value, roles, numberOfItems, page, filter, serviceIds, integrationsIds, orderBy, endPointIds);
                    }
                }
                
                // Built outside the permission branch, so users without permission also get the
                // header, with value 0.
                var unFilteredItems = new Dictionary<string, string>
                {
                    { "X-Unfiltered-Number-Of-Items", unFilteredCount.ToString() },
                };
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorViews, new Pagination(count, page, numberOfItems), unFilteredItems);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not load Monitor Views by Integration ", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_MonitorViews_RequestUri}', {Integrations_MonitorViews_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Gets a single Integration Light version.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [Route("{id:int}/InMonitorViews")]
        [ActionName("InMonitorViews")]
        [ProducesResponseType(typeof(IEnumerable<Integration>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> GetIntegrationInMonitorViews(int id)
        {
            try
            {
                User user = _userService.GetCurrentUser();
                // The manager applies the roles, so one 404 covers both an unknown id and an
                // integration the user cannot reach through monitor views.
                var integration = _integrationManager.GetIntegrationLightByIntegrationIdAndRolesInMonitorViews(id, _userService.GetCurrentUser().Roles.ToList());

                // The 404 message names both causes because the code cannot tell them apart.
                if (integration == null)
                {
                    var apiCollection404 = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations or you do not have access to this Integration");

                    return NotFound(apiCollection404);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integration);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get the Integration for Monitor Views", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_GetIntegrationInMonitorViews_RequestUri}', {Integrations_GetIntegrationInMonitorViews_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Gets a single Integration Landscape.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [Route("{id:int}/Landscape")]
        [ActionName("Landscape")]
        [ProducesResponseType(typeof(IntegrationLandscape), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult Landscape(int id, int displayMode = 0)
        {
            try
            {
                // The int query value is cast to the enum without a range check, so an undefined
                // number is passed on as is; 0 is the default display mode.
                var landscape = _integrationManager.Landscape_GetByIntegrationAndDisplayMode(id, (IntegrationLandscapeDisplayMode)displayMode);

                // Only a landscape with stored positions gets a diagram. When TryGetPositions
                // returns false, execution reaches the throw after this block and the client gets
                // 500 from the catch.
                if (landscape.TryGetPositions(out var positions))
                {
                    // objs collects one box per stored position; the four relation lists collect
                    // the pairs that later become arrows.
                    var objs = new List<object>();
                    var hashSystemsServices = new List<KeyValuePair<Libraries.Model.Config.System, Service>>();
                    var hashSystemsContracts = new List<KeyValuePair<Libraries.Model.Config.System, Contract>>();
                    var hashServiceConnections = new List<KeyValuePair<Service, Service>>();
                    var hashContractServiceConnections = new List<KeyValuePair<Contract, Service>>();
                    // Each stored position becomes one box. Its id is "<objectType>_<itemId>", for
                    // example a service position whose item id is 42 becomes
                    // "repositoryService_42".
                    foreach (var p in positions)
                    {
                        String objectType = null;
                        String itemName = null;
                        var itemId = 0;

                        RepositoryItem obj = null;

                        // Services, systems and contracts are each loaded through their own
                        // manager; for any other type objectType stays null and the box gets id
                        // "_0".
                        if (p.Type == RepositoryTypes.Service)
                        {
                            objectType = "repositoryService";

                            obj = _serviceManager.GetById(p.Id);

                            // A missing or deleted item keeps itemName null and itemId 0, so its
                            // box still appears, at its stored position, titled null with id
                            // "repositoryService_0".
                            if (obj != null && obj.IsDeleted == false)
                            {
                                itemName = obj.Name;
                                itemId = obj.GetItemId().Value;
                            }
                        }
                        else if (p.Type == RepositoryTypes.System)
                        {
                            objectType = "repositorySystem";

                            obj = _systemManager.GetById(p.Id);

                            if (obj != null && obj.IsDeleted == false)
                            {
                                itemName = obj.Name;
                                itemId = obj.GetItemId().Value;
                            }
                        }
                        else if (p.Type == RepositoryTypes.Contract)
                        {
                            objectType = "repositoryContract";

                            obj = _contractManager.GetById(p.Id);

                            if (obj != null && obj.IsDeleted == false)
                            {
                                itemName = obj.Name;
                                itemId = obj.GetItemId().Value;
                            }
                        }

                        // Top and left are copied unchanged, so the client redraws each box where
                        // it was last saved.
                        var top = p.Top;
                        var left = p.Left;

                        // Anonymous objects are serialized with Newtonsoft, so the property names
                        // here are the JSON names the client reads. hasPopup is false only for
                        // systems.
                        var jsonObj = new
                        {
                            edit = $"{objectType}_{itemId}",
                            objecttype = objectType,
                            title = itemName,
                            hasPopup = p.Type != RepositoryTypes.System,
                            relationid = new
                            {
                                id = itemId,
                                name = itemName
                            },
                            position = new
                            {
                                top,
                                left
                            }
                        };

                        objs.Add(jsonObj);
                    }

                    // Service to System connections
                    hashSystemsServices = new List<KeyValuePair<Libraries.Model.Config.System, Service>>();
                    hashSystemsContracts = new List<KeyValuePair<Libraries.Model.Config.System, Contract>>();
                    hashServiceConnections = new List<KeyValuePair<Service, Service>>();
                    hashContractServiceConnections = new List<KeyValuePair<Contract, Service>>();

                    // The integration is loaded again without monitor views to reach its services
                    // and contracts. If it does not exist, the member access below throws and the
                    // catch returns 500.
                    var integration = _integrationManager.GetById(id, false);

                    // Find related Contract in System

                    var usedIds = new HashSet<int>();

                    // Holds the integration's distinct non-deleted contracts; the service loop
                    // below draws a contract-to-service arrow only for contracts in this list.
                    var contracts = new List<Contract>();
                    // With contracts turned off this list stays empty, so no contract-to-system or
                    // contract-to-service arrows are produced.
                    if (this._useContracts)
                    {
                        if (integration.Contracts != null)
                            foreach (var contract in integration.Contracts.Where(c => c.IsDeleted == false))
                            {
                                // HashSet.Add returns false for an id already seen, so a contract
                                // listed twice is drawn once.
                                if (usedIds.Add(contract.ContractId.Value))
                                {
                                    contracts.Add(contract);

                                    // Get Contract, IncludeSystem = true

                                    var mappedContract = _contractManager.GetById(contract.ContractId.Value);

                                    // The full contract is loaded to reach its System; a contract
                                    // without a system gets no system arrow but still takes part
                                    // in service arrows.
                                    if (mappedContract.System != null) hashSystemsContracts.Add(new KeyValuePair<Libraries.Model.Config.System, Contract>(mappedContract.System, mappedContract));
                                }
                            }
                    }

                    // Only non-deleted services of the integration add arrows; deleted ones are
                    // skipped completely.
                    if (integration.Services != null)
                    {
                        foreach (var service in integration.Services.Where(s => s.IsDeleted == false))
                        {
                            // The integration's service entries are shallow, so each one is loaded
                            // in full to get its system, contracts and inbound relations.
                            var mappedService = _serviceManager.GetById(service.ServiceId.Value);

                            // These copies update the service objects in the integration loaded
                            // for this request; nothing is saved.
                            service.System = mappedService.System;
                            service.Contracts = mappedService.Contracts;
                            service.TransportContracts = mappedService.TransportContracts;

                            // Inbound Relations

                            if (mappedService.ServiceRelationsInbound != null)
                            {
                                // Only fetch other if the service is NOT inbound within the System since Relations
                                if (mappedService.IsInboundWithinSystem.HasValue)
                                {
                                    // Inbound relations are drawn only when IsInboundWithinSystem
                                    // is set and false; when it is null or true no
                                    // service-to-service arrows come from this service. The Any
                                    // check keeps one arrow per source and target pair.
                                    if (!mappedService.IsInboundWithinSystem.Value)
                                    {
                                        foreach (var sri in mappedService.ServiceRelationsInbound)
                                        {
                                            // Do not add an item twice...
                                            if (hashServiceConnections.Any(ssc => ssc.Key.ServiceId == sri.ServiceId && ssc.Value.ServiceId == mappedService.ServiceId) == false)
                                            {
                                                hashServiceConnections.Add(new KeyValuePair<Service, Service>(sri, mappedService));
                                            }
                                        }
                                    }
                                }
                            }

                            // Service - System Relations
                            if (mappedService.System != null)
                            {
                                // The system is loaded again in full before it is paired with the
                                // service; only its SystemId is used for the arrow.
                                mappedService.System = _systemManager.GetById(mappedService.System.SystemId.Value);

                                hashSystemsServices.Add(new KeyValuePair<Libraries.Model.Config.System, Service>(mappedService.System, mappedService));
                            }

                            // Service - Contract Relations
                            if (this._useContracts)
                            {
                                // A service contract becomes an arrow only if the integration's
                                // own contract list holds the same ContractId; contracts outside
                                // this integration are ignored.
                                if (mappedService.Contracts != null)
                                {
                                    foreach (var contract in mappedService.Contracts)
                                    {
                                        // Matches by ContractId value and pairs the integration's
                                        // contract object (not the service's copy) with the
                                        // service.
                                        var currentMappedContract = contracts.FirstOrDefault(c => c.ContractId.Value == contract.ContractId.Value);

                                        if (currentMappedContract != null)
                                        {
                                            // New addition
                                            hashContractServiceConnections.Add(new KeyValuePair<Contract, Service>(currentMappedContract, mappedService));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Arrows refer to boxes by the same ids as the boxes' edit values, plus a "_1"
                    // or "_2" suffix in some arrow ends; these ids must stay in step with the box
                    // id format above.
                    var arrows = new List<object>();

                    // Service to System connections
                    foreach (var kv in hashSystemsServices)
                    {
                        // Service-to-system arrows carry full styling (arrow overlay, anchor, two
                        // stroke colours) and are created with visible = false; the other arrow
                        // kinds carry only source, target and a label or direction.
                        arrows.Add(new
                        {
                            source = $"repositorySystem_{kv.Key.SystemId.Value}",
                            target = $"repositoryService_{kv.Value.ServiceId.Value}_1",
                            label = "",
                            type = "basic",
                            overlays = new[]
                            {
                                new object[]
                                {
                                    "Arrow",
                                    new
                                    {
                                        location = 1,
                                        visible = true,
                                        width = 11,
                                        length = 11
                                    }
                                }
                            },
                            anchors = new object[]
                            {
                                new
                                {
                                    position = new
                                    {
                                        locations = 4
                                    }
                                }
                            },
                            paintstyle = new object[]
                            {
                                new
                                {
                                    stroke = "#0082ca"
                                },
                                new
                                {
                                    stroke = "#51a37f"
                                }
                            },
                            visible = false
                        });
                    }

                    // Contract to System connections
                    foreach (var kv in hashSystemsContracts)
                        arrows.Add(
                            new
                            {
                                source = $"repositorySystem_{kv.Key.SystemId.Value}",
                                target = $"repositoryContract_{kv.Value.ContractId.Value}_1",
                                label = ""
                            });

                    // Service to Service connections
                    foreach (var kv in hashServiceConnections)
                        arrows.Add(new
                        {
                            source = $"repositoryService_{kv.Key.ServiceId.Value}_2",
                            target = $"repositoryService_{kv.Value.ServiceId.Value}",
                            direction = ""
                        });

                    // Contract-to-service arrows take their direction from the service's Direction
                    // value, while service-to-service arrows send an empty direction.
                    foreach (var kv in hashContractServiceConnections)
                        arrows.Add(new
                        {
                            source = $"repositoryContract_{kv.Key.ContractId.Value}_1",
                            target = $"repositoryService_{kv.Value.ServiceId.Value}",
                            direction = kv.Value.Direction
                        });

                    // The payload has two top-level arrays, boxes and arrows, with no wrapping
                    // ApiCollection, unlike the other GET actions.
                    var jsn = new
                    {
                        boxes = objs,
                        arrows
                    };

                    // Serialized by hand so that the anonymous object graph is written by
                    // Newtonsoft with its own defaults, no matter how the app's output formatters
                    // are set up.
                    var jsonData = JsonConvert.SerializeObject(jsn);

                    // GenerateStreamFromString returns a stream that is read back with ToArray, so
                    // the body is the serialized JSON as raw bytes.
                    var stream = jsonData.GenerateStreamFromString();
                    var bytes = stream.ToArray();

                    // Ok receives a byte array, so the content shape depends on the selected
                    // output formatter and not on ApiCollection.
                    return Ok(bytes);
                }

                // Reached only when the landscape has no positions; the exception is caught just
                // below and answered with 500.
                throw new InvalidOperationException();
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Integration Landscape", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_Landscape_RequestUri}', {Integrations_Landscape_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Saves a single Landscape.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [Route("{id:int}/Landscape")]
        [ActionName("Landscape")]
        [ProducesResponseType(typeof(IntegrationLandscape), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> Landscape(int id, [FromBody] IntegrationLandscapeChanges data)
        {
            try
            {
                // One sequential correlation id is shared by every save in this request, so all
                // service, contract, integration and landscape writes can be grouped together.
                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();

                // Get the Integration
                var integration = _integrationManager.GetById(id, false);

                // The 404 is returned before any write; after this point changes are saved step by
                // step without a surrounding transaction, so a failure partway leaves earlier
                // saves in place.
                if (integration == null)
                {
                    var apiCollection404 = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations");

                    return NotFound(apiCollection404);
                }

                // If we removed services then remove
                // What happens if App A and App B is already in the Integration and we remove App A and Add App B? 
                // Then items could be removed...

                // Remove Services
                integration.Services = (integration.Services ?? new List<Service>()).Except(data.RemovedServices, new Service_Id_Comparer()).Cast<Service>().ToList();

                // Add Services
                integration.Services = integration.Services.Union(data.AddedServices, new Service_Id_Comparer()).Cast<Service>().ToList();

                // Each removed service is loaded in full with SetCustomFieldsAndCustomMetaDatas
                // first, so saving it writes back its custom fields, metadata, relations,
                // integrations and (with contracts on) contracts along with the pruned relations.
                foreach (var removedService in data.RemovedServices)
                {
                    // The client's service object is used only for its id; the stored service is
                    // the one changed and saved.
                    var currentRemoveService = _serviceManager.GetById(removedService.ServiceId.Value);

                    // Loads inbound and outbound relations, which the loops below read and prune.
                    SetCustomFieldsAndCustomMetaDatas(currentRemoveService);


                    // The foreach walks the collection read before the loop, while RemoveIfFound
                    // assigns a new list to the property, so changing the property during the loop
                    // does not disturb the enumeration.
                    if (currentRemoveService.ServiceRelationsInbound != null)
                    {
                        // A relation is dropped only when exactly one stored integration holds
                        // both services and that integration is this one. Example: if integrations
                        // 5 and 9 both hold the removed service and its partner, the count is 2
                        // and the relation is kept. The stored integration is saved only later, so
                        // it still lists the removed service here.
                        foreach (var inboundService in currentRemoveService.ServiceRelationsInbound)
                        {
                            // Is the inboundService (servicerelation) in the same integration
                            var sameIntegrations = _integrationManager.GetAll().Where(i => i.Services.Any(s => s.ServiceId == currentRemoveService.ServiceId)
                            && i.Services.Any(s => s.ServiceId == inboundService.ServiceId));

                            // GetAll() loads every integration for each relation, so the cost of
                            // this loop grows with the number of relations times the number of
                            // integrations.
                            if (sameIntegrations != null)
                            {
                                // Only if this is the right Integration and it is within the same integration
                                if (sameIntegrations.Count() == 1)
                                {
                                    if (sameIntegrations.FirstOrDefault(i => i.IntegrationId == integration.IntegrationId) != null)
                                    {
                                        // Only the removed service's side of the relation is
                                        // changed; the partner service is not loaded or saved
                                        // here.
                                        currentRemoveService.ServiceRelationsInbound = RemoveIfFound(inboundService, currentRemoveService.ServiceRelationsInbound);
                                    }
                                }
                            }
                            else
                            {
                                currentRemoveService.ServiceRelationsInbound = RemoveIfFound(inboundService, currentRemoveService.ServiceRelationsInbound);
                            }
                        }
                    }

                    // Outbound relations follow the same rule as inbound ones: prune only when
                    // this integration is the only one holding both services.
                    if (currentRemoveService.ServiceRelationsOutbound != null)
                    {
                        foreach (var outboundService in currentRemoveService.ServiceRelationsOutbound)
                        {
                            // Is the outboundService (servicerelation) in the same integration
                            var sameIntegrations = _integrationManager.GetAll().Where(i => i.Services.Any(s => s.ServiceId == currentRemoveService.ServiceId)
                            && i.Services.Any(s => s.ServiceId == outboundService.ServiceId));

                            if (sameIntegrations != null)
                            {
                                // Only if this is the right Integration and it is within the same integration
                                if (sameIntegrations.Count() == 1)
                                {
                                    if (sameIntegrations.FirstOrDefault(i => i.IntegrationId == integration.IntegrationId) != null)
                                    {
                                        currentRemoveService.ServiceRelationsOutbound = RemoveIfFound(outboundService, currentRemoveService.ServiceRelationsOutbound);
                                    }
                                }
                            }
                            else
                            {
                                currentRemoveService.ServiceRelationsOutbound = RemoveIfFound(outboundService, currentRemoveService.ServiceRelationsOutbound);
                            }
                        }
                    }

                    // Saved once per removed service, after both relation lists are pruned.
                    _serviceManager.Save(currentRemoveService, correlationId);
                }

                // Handle Contract if we have contracts
                if (this._useContracts)
                {
                    // Contracts are reloaded from the store instead of trusting the loaded
                    // integration, then the removed contracts are taken out and the added ones
                    // merged in, matched by Contract_Id_Comparer.
                    integration.Contracts = _contractManager.GetLightByIntegration(integration.IntegrationId.Value);

                    // Remove Contracts
                    integration.Contracts = integration.Contracts.Except(data.RemovedContracts, new Contract_Id_Comparer()).Cast<Contract>().ToList();

                    // Add Contracts
                    integration.Contracts = integration.Contracts.Union(data.AddedContracts, new Contract_Id_Comparer()).Cast<Contract>().ToList();
                }

                // Handle Custom Handling MetaData
                integration.CustomFields = _customFieldManager.GetCustomFieldsByIntegrationId(integration.IntegrationId.Value);
                // Custom fields and metadata are loaded just before saving so the integration is
                // saved together with its current values for both.
                integration.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByIntegrationId(integration.IntegrationId.Value);

                // Saves the changed service and contract lists. It runs after the removed services
                // are pruned and before systems, contract links and relations are updated below.
                _integrationManager.Save(integration, correlationId);

                // Records source service ids already saved by the relation loops below, so each
                // source service is changed and saved only once even if it appears in both the
                // added and removed groups.
                var updatedObjects = new HashSet<int>();

                // We cannot save any changes of the added or removed Contracts => Service relations to the database because this is a property on the metadata that we already have saved to the database..
                // This should be handled by the App Landscape

                // Systems Services
                // Change the System (not so common)
                if (data.ServicesInIntegration != null)
                {
                    // Only a system change is saved from ServicesInIntegration; other fields the
                    // client sends for these services are ignored.
                    var system_Id_Comparer = new System_Id_Comparer();

                    // The property getter never returns null, so the null check above always
                    // passes and an empty list simply skips the loop.
                    foreach (var serviceInIntegration in data.ServicesInIntegration)
                    {
                        // Get the data from DB
                        var service = _serviceManager.GetById(serviceInIntegration.ServiceId.Value);

                        // if new system then save
                        if (!system_Id_Comparer.Equals(serviceInIntegration.System, service.System))
                        {
                            // The service is filled with its custom fields, metadata, relations,
                            // resources and integrations before the system is replaced, so the
                            // save writes back its full current state and not only the system.
                            UpdateServiceWithNeededInformationBeforeSave(service);

                            // The client's System object is assigned as sent; only the comparison
                            // above decides whether a save happens.
                            service.System = serviceInIntegration.System;
                            _serviceManager.Save(service, correlationId);
                        }
                    }
                }

                // Contracts Systems and Services
                if (this._useContracts)
                {
                    // Both lists come from getters that never return null, so the FirstOrDefault
                    // calls below can run without null checks.
                    var addedContractServiceRelations = data.AddedContractServiceRelations;
                    var removedContractServiceRelations = data.RemovedContractServiceRelations;

                    // For each contract, the system and the linked service are compared with the
                    // stored values, and the contract is saved once only if one of them changed.
                    if (data.ContractsInIntegration != null)
                    {
                        // Contract System
                        var system_Id_Comparer = new System_Id_Comparer();

                        // Contract Service
                        var service_Id_Comparer = new Service_Id_Comparer();

                        // Each entry is matched with its stored contract by ContractId; the
                        // client's object supplies only the new system and the id.
                        foreach (var contractInIntegration in data.ContractsInIntegration)
                        {
                            // Get the data from DB
                            var contract = _contractManager.GetById(contractInIntegration.ContractId.Value);

                            // wasUpdated decides whether the contract is saved, which avoids
                            // writes for contracts the client sent unchanged.
                            var wasUpdated = false;

                            // Contract System
                            if (!system_Id_Comparer.Equals(contractInIntegration.System, contract.System))
                            {
                                wasUpdated = true;

                                contract.System = contractInIntegration.System;
                            }

                            // A removal is applied only when the stored contract currently points
                            // at the same service as the removal's target. Example: stored service
                            // 12 and removal target 12 clear the link; removal target 15 leaves
                            // it.
                            if (contract.Service != null)
                            {
                                // Only the first removal naming this contract is used; later
                                // removals for the same contract are ignored.
                                var removeRelation = removedContractServiceRelations.FirstOrDefault(s => s.Source.ContractId == contractInIntegration.ContractId.Value);

                                if (removeRelation != null && contract.Service != null)
                                {
                                    // If both Source and Target are the same - continue and do nothing
                                    if (contract.Service.ServiceId == removeRelation.Target.ServiceId)
                                    {
                                        wasUpdated = true;
                                        contract.Service = null;
                                    }
                                }
                            }

                            // Contract Service, check if Added
                            var addedRelation = addedContractServiceRelations.FirstOrDefault(s => s.Source.ContractId == contractInIntegration.ContractId.Value);

                            // An added relation is applied after the removal check, so a request
                            // that removes one link and adds another for the same contract ends
                            // with the added target.
                            if (addedRelation != null)
                            {
                                // No write happens when the contract already points at the added
                                // target.
                                if (contract.Service == null || contract.Service.ServiceId != addedRelation.Target.ServiceId)
                                {
                                    wasUpdated = true;
                                    contract.Service = addedRelation.Target;
                                }
                            }

                            // Contracts that did not change are not loaded further and not saved.
                            if (wasUpdated)
                            {
                                // Custom fields, metadata and resources are loaded into the
                                // contract just before saving so the save keeps them.
                                UpdateContractWithNeededInformationBeforeSave(contract);

                                _contractManager.Save(contract, correlationId);
                            }
                        }
                    }
                }

                // The relation lists are checked again before grouping so the GroupBy calls below
                // always run on a list.
                if (data.AddedServicesRelations == null)
                {
                    data.AddedServicesRelations = new List<ServicesRelation>();
                }

                if (data.RemovedServicesRelations == null)
                {
                    data.RemovedServicesRelations = new List<ServicesRelation>();
                }

                // Search related Services on all Added Services Relations (same Integration id, same Relation)
                var addServicesRelations = data.AddedServicesRelations.GroupBy(s => s.Source.ServiceId.Value);
                // Relations are grouped by source service id, so several targets for one source
                // are handled with a single load and a single save of that source.
                var removeServicesRelations = data.RemovedServicesRelations.GroupBy(s => s.Source.ServiceId.Value);

                // Added relations are handled first; each source service in this loop also takes
                // its removals from the matching removal group.
                foreach (var addServiceConnections in addServicesRelations)
                {
                    // HashSet.Add returns false for a source already handled, so each source
                    // service is saved once at most in these two loops.
                    if (updatedObjects.Add(addServiceConnections.Key))
                    {
                        // Inbound or Outbound?
                        var service = _serviceManager.GetById(addServiceConnections.Key);

                        // Loading the full state here also loads ServiceRelationsOutbound, which
                        // AddIfNotFound changes in place below.
                        UpdateServiceWithNeededInformationBeforeSave(service);

                        // Each target is loaded in full before being added, so the outbound list
                        // holds stored service objects and not the client's copies.
                        foreach (var target in addServiceConnections)
                        {
                            var relatedService = _serviceManager.GetById(target.Target.ServiceId.Value);

                            // Reading .Value throws InvalidOperationException when
                            // IsOutboundWithinSystem is null, which stops the request with 500;
                            // the value itself is not used further.
                            var isOutbound = service.IsOutboundWithinSystem.Value;

                            // Added relations always go to the outbound list of the source;
                            // AddIfNotFound skips a target already present, matched by
                            // Service_Id_Comparer.
                            AddIfNotFound(relatedService, service.ServiceRelationsOutbound);
                        }

                        // Find a relation to Remove also on this Source Id...
                        var removeRelations = removeServicesRelations.FirstOrDefault(s => s.Key == addServiceConnections.Key);

                        // Removals for a source that also has additions are applied here without
                        // the shared-integration check used in the next loop.
                        if (removeRelations != null)
                        {
                            foreach (var removeTarget in removeRelations)
                            {
                                var relatedService = _serviceManager.GetById(removeTarget.Target.ServiceId.Value);

                                // Remove
                                service.ServiceRelationsOutbound = RemoveIfFound(relatedService, service.ServiceRelationsOutbound);
                            }
                        }

                        // One save per source service carries both the added and removed outbound
                        // relations.
                        _serviceManager.Save(service, correlationId);
                    }
                }

                // Sources already saved in the addition loop are skipped here, so this loop
                // handles only sources that have removals alone.
                foreach (var removeServiceConnections in removeServicesRelations)
                {
                    // Example: added {S1→T1} and removed {S1→T2, S3→T4}. S1 gains T1 and loses T2
                    // in the first loop; here S1 is skipped and only S3 is processed.
                    if (updatedObjects.Add(removeServiceConnections.Key))
                    {
                        // Inbound or Outbound?
                        var service = _serviceManager.GetById(removeServiceConnections.Key);

                        UpdateServiceWithNeededInformationBeforeSave(service);

                        // Each removal goes through the same rule as for removed services: the
                        // relation is dropped only when this integration is the only stored one
                        // holding both services.
                        foreach (var target in removeServiceConnections)
                        {
                            var relatedService = _serviceManager.GetById(target.Target.ServiceId.Value);

                            // Is the related service in the same integration
                            var sameIntegrations = _integrationManager.GetAll().Where(i => i.Services.Any(s => s.ServiceId == relatedService.ServiceId)
                            && i.Services.Any(s => s.ServiceId == service.ServiceId));

                            // The query reads stored integrations, which were saved above, so the
                            // integration already reflects this request's service additions and
                            // removals.
                            if (sameIntegrations != null)
                            {
                                // Only if this is the right Integration and it is within the same integration
                                if (sameIntegrations.Count() == 1)
                                {
                                    if (sameIntegrations.FirstOrDefault(i => i.IntegrationId == integration.IntegrationId) != null)
                                    {
                                        service.ServiceRelationsOutbound = RemoveIfFound(relatedService, service.ServiceRelationsOutbound);
                                    }
                                }
                            }
                            else
                            {
                                service.ServiceRelationsOutbound = RemoveIfFound(relatedService, service.ServiceRelationsOutbound);
                            }
                        }

                        // The source service is saved even when no relation was actually removed.
                        _serviceManager.Save(service, correlationId);
                    }
                }

                // Save Landscape for id use, if we do NOT have an id, then the model is fetched first if found... (same as create and update...)

                data.IntegrationLandscape.Integration = integration;

                // Looks up the stored landscape for the same integration and display mode so its
                // id can be reused; without it, Landscape_Save would get no id.
                var loadedLandscape = _integrationManager.Landscape_GetByIntegrationAndDisplayMode(id, data.IntegrationLandscape.DisplayMode);

                // Reusing the existing id makes Landscape_Save update the stored record for this
                // display mode; when none exists the id stays as sent.
                if (loadedLandscape != null)
                {
                    data.IntegrationLandscape.IntegrationLandscapeId = loadedLandscape.IntegrationLandscapeId;
                }

                // The saved landscape is returned, not the request body.
                var landscape = _integrationManager.Landscape_Save(data.IntegrationLandscape, correlationId);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, landscape);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "There is a problem with saving the Integration Landscape. Please reload the page and review the settings if someone else made updates. Then, try again", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_Landscape_RequestUri}', {Integrations_Landscape_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Gets a single Integration Landscape.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="displayMode"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [Route("{id:int}/IntegrationLandscape")]
        [ActionName("IntegrationLandscape")]
        [ProducesResponseType(typeof(IntegrationLandscape), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> GetIntegrationLandscape(int id, int displayMode = 0)
        {
            try
            {
                // The landscape is returned as stored, positions included; when none exists for
                // this mode, the null result goes to GetOkApiCollection as is, without a 404.
                var landscape = _integrationManager.Landscape_GetByIntegrationAndDisplayMode(id, (IntegrationLandscapeDisplayMode)displayMode);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, landscape);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Integration Landscape", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_IntegrationLandscape_RequestUri}', {Integrations_IntegrationLandscape_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Saves a single Integration landscape, new or update
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [Route("{id:int}/IntegrationLandscape")]
        [ActionName("IntegrationLandscape")]
        [ProducesResponseType(typeof(IntegrationLandscape), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> IntegrationLandscape(int id, [FromBody] IntegrationLandscape data)
        {
            try
            {
                // A new sequential correlation id marks this single landscape save.
                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();

                // The integration is loaded from the store and attached to the landscape whatever
                // the body holds; no 404 is returned here, so a missing integration leaves
                // Integration null.
                data.Integration = _integrationManager.GetById(id, false);

                // Save Landscape for id use, if we do NOT have an id, then the model is fetched first if found... (same as create and update...)

                var loadedLandscape = _integrationManager.Landscape_GetByIntegrationAndDisplayMode(id, data.DisplayMode);

                // Same upsert step as in the landscape PUT above: an existing landscape for this
                // integration and display mode gives its id so the save updates it.
                if (loadedLandscape != null)
                {
                    data.IntegrationLandscapeId = loadedLandscape.IntegrationLandscapeId;
                }

                // Only the landscape record is written; unlike the /Landscape PUT, no services,
                // contracts or relations change.
                var landscape = _integrationManager.Landscape_Save(data, correlationId);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, landscape);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Integrations in Monitor Views", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_IntegrationLandscape_RequestUri}', {Integrations_IntegrationLandscape_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Gets a single Integration by name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet("GetByName/{name}")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [ProducesResponseType(typeof(Integration), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> GetByName(String name)
        {
            try
            {
                // The lookup goes only by name; how it matches case is up to the manager.
                var integration = _integrationManager.GetByName(name);

                if (integration == null)
                {
                    var apiCollection404 = ApiCollectionHelper.GetApiCollection(404, "Not Found, The provided Integration name '" + name + "' does not match with any of the existing Integrations");

                    return NotFound(apiCollection404);
                }

                // Get relevant CustomFields and CustomMetaDatas with Value
                SetCustomFields_CustomMetaDatas_Contracts(integration);

                // Files are always removed here; this action has no includeFiles option.
                integration.ClearCustomValueFile();

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integration);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Integrations by Name", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_GetByName_RequestUri}', {Integrations_GetByName_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Gets Integration's associated EndPoints
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [Route("{id:int}/EndPoints")]
        [ActionName("EndPoints")]
        [ProducesResponseType(typeof(Integration), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> GetEndPointsByIntegrationId(int id)
        {
            try
            {
                // Loaded only to return 404 for an unknown id; the integration itself is not
                // returned.
                var integration = _integrationManager.GetById(id, false);

                if (integration == null)
                {
                    var apiCollection404 = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations");

                    return NotFound(apiCollection404);
                }

                // ToList materializes the endpoints once, so Count and the response use the same
                // snapshot.
                var endpoints = _endPointManager.GetByIntegrationId(id).ToList();

                // Page and size -1 mark the whole list as a single page, following the "-1 => ALL
                // ITEMS" convention of the paged actions.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endpoints, new Pagination(endpoints.Count, -1, -1));
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"There is a problem to load the Endpoints for Integration with Id: {id}", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_GetEndPointsByIntegrationId_RequestUri}', {Integrations_GetEndPointsByIntegrationId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Adds a new Integration.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        /// <response code="201">Created</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPost]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [Route("")]
        [ActionName("Add")]
        [ProducesResponseType(typeof(Integration), 201)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> Add(Integration data)
        {
            try
            {
                // ValidateItem returns a list that can grow, so the name check adds to the same
                // list and all problems come back together.
                var errorItems = data.ValidateItem();

                // The name check runs even when ValidateItem already found errors, so the client
                // gets every error in one 400.
                if (!_integrationManager.IsNameAvailable(data.Name))
                {
                    errorItems.Add(new Error { Title = "Integration name", Message = "The Integration name is already in use" });
                }

                // Nothing is saved when any error exists.
                if (errorItems.Count > 0)
                {
                    var apiCollectionError = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errorItems);

                    return BadRequest(apiCollectionError);
                }

                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();

                // Save returns the stored integration, which carries the new IntegrationId that
                // the loading step below needs.
                var item = _integrationManager.Save(data, correlationId);

                // Get relevant CustomFields and CustomMetaDatas with Value
                SetCustomFields_CustomMetaDatas_Contracts(item);

                // Custom fields and metadata are loaded from the store after saving, and file
                // contents are then removed from the response.
                item.ClearCustomValueFile();

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, item);

                // 201 Created uses the collection's Href as the Location header.
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not add the Integration", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_Add_RequestUri}', {Integrations_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        /// Duplicate a Integration
        /// </summary>
        /// <returns></returns>
        /// <response code="201">Created</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPost("{id:int}/Duplicate")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [ProducesResponseType(typeof(Integration), 201)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> Duplicate(int id, ItemName data)
        {
            try
            {
                // The new name is checked the same way as in Add before anything is read or
                // copied.
                var errorItems = data.ValidateItem();

                if (!_integrationManager.IsNameAvailable(data.Name))
                {
                    errorItems.Add(new Error { Title = "Integration name", Message = "The Integration name is already in use" });
                }

                if (errorItems.Count > 0)
                {
                    var apiCollectionError = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errorItems);

                    return BadRequest(apiCollectionError);
                }

                // If the source integration does not exist, the JSON round trip below gives null
                // and the next step throws, giving 500 instead of 404.
                var old = _integrationManager.GetById(id, false);

                // Serializing and deserializing makes a deep copy, so changing the copy's name, id
                // and custom values does not touch the loaded source object.
                var integration = JsonConvert.DeserializeObject<Integration>(JsonConvert.SerializeObject(old));

                // Get relevant CustomFields and CustomMetaDatas with Value
                SetCustomFields_CustomMetaDatas_Contracts(integration);

                // The copy's custom fields, metadata and contracts were loaded using the source id
                // just before this, so the id must be cleared only after that load.
                integration.Name = data.Name;
                // A null IntegrationId makes Save create a new integration instead of overwriting
                // the source.
                integration.IntegrationId = null;

                // Save Custom Fields and other sub-items...
                integration.UpdateCustomValueBeforeDuplicate();

                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();

                // Save returns the new integration with its own id, which the landscape copy and
                // the reload below use.
                integration = _integrationManager.Save(integration, correlationId);

                // Without a display mode argument only the landscape for that call's default mode
                // is copied; landscapes in other modes stay with the source.
                var landscape = _integrationManager.Landscape_GetByIntegrationAndDisplayMode(id);

                // Clearing the landscape id and pointing it at the new integration makes
                // Landscape_Save create a separate landscape, leaving the source's one unchanged.
                if (landscape != null)
                {
                    landscape.Integration = integration;
                    landscape.IntegrationLandscapeId = null;

                    landscape = _integrationManager.Landscape_Save(landscape, correlationId);
                }

                // Get relevant CustomFields and CustomMetaDatas with Value
                SetCustomFields_CustomMetaDatas_Contracts(integration);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integration);

                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Duplicate Integration", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_Duplicate_RequestUri}', {Integrations_Duplicate_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Edits an existing Integration.
        /// </summary>
        /// <param name="id">Integration existing Id</param>
        /// <param name="data">JSON representation of Integration entity</param>
        /// <returns></returns>
        /// <response code="200">OK, updated from server data</response>
        /// <response code="400">Bad Request</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPut("{id:int}")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [ProducesResponseType(typeof(Integration), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> Edit(int id, Integration data)
        {
            try
            {
                // Loaded first both for the 404 check and to compare the current name with the new
                // one.
                var integration = _integrationManager.GetById(id, false);

                if (integration == null)
                {
                    var apiCollection404 = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations");

                    return NotFound(apiCollection404);
                }

                // The route id overwrites any id in the body, so the update always targets the
                // integration in the URL.
                data.IntegrationId = id;


                var errorItems = data.ValidateItem();

                // Renaming only in letter case counts as unchanged: current name "Orders" and new
                // name "orders" compare equal under CurrentCultureIgnoreCase, so the availability
                // check is skipped.
                bool IsNameAvailable;

                // Name has not been changed
                if (string.Compare(integration.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    IsNameAvailable = true;
                }
                else
                {
                    // Any other name goes to the manager check, which can reject a name used by
                    // another integration.
                    IsNameAvailable = _integrationManager.IsNameAvailable(data.Name);
                }

                if (!IsNameAvailable)
                {
                    errorItems.Add(new Error { Title = "Integration name", Message = "The Integration name is already in use" });
                }

                if (errorItems.Count > 0)
                {
                    var apiCollectionError = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errorItems);

                    return BadRequest(apiCollectionError);
                }

                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();

                // The request body is saved, not the loaded integration; the loaded one is only
                // used for the checks above and is then replaced by the saved result.
                integration = _integrationManager.Save(data, correlationId);

                // Get relevant CustomFields and CustomMetaDatas with Value
                SetCustomFields_CustomMetaDatas_Contracts(integration);

                integration.ClearCustomValueFile();

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integration);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not edit Integration", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_Edit_RequestUri}', {Integrations_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Restore an Integration.
        /// </summary>
        /// <param name="id">Integration existing Id</param>
        /// <returns></returns>
        /// <response code="200">OK, The Integration has been restored</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPut("{id:int}/Restore")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [ProducesResponseType(typeof(Boolean), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> Restore(int id)
        {
            try
            {
                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();

                // Only the id is set on the object passed to Restore.
                _integrationManager.Restore(new Integration { IntegrationId = id }, correlationId);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Ok.ToString());

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not restore Integration", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_Restore_RequestUri}', {Integrations_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Deletes an existing Integration.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <response code="200">OK, The Integration was deleted</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [HttpDelete("{id:int}")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [ProducesResponseType(typeof(Boolean), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> Delete(int id)
        {
            // This action has no try/catch, so an exception from Delete reaches the ASP.NET Core
            // pipeline instead of being turned into an error ApiCollection.
            var correlationId = (Guid)SequentialGuid.NewSequentialGuid();

            // As with Restore, the manager receives only the id.
            _integrationManager.Delete(new Integration { IntegrationId = id }, correlationId);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());

            return Ok(apiCollection);
        }

        /// <summary>
        /// Both routes reach the same action: without an id it checks the name against all
        /// integrations, with an id the integration's own current name also counts as available.
        /// </summary>
        [HttpGet]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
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
                // A null or empty name returns 400 before any lookup.
                if (string.IsNullOrEmpty(name))
                {
                    var apiCollection400 = ApiCollectionHelper.GetApiCollection(400, $"Bad Request, name must be set");
                    return BadRequest(apiCollection400);
                }

                bool canBeUsed = false;

                // When an id is given it must exist; an unknown id returns 404 instead of a plain
                // availability answer.
                if (id != null)
                {
                    var integration = _integrationManager.GetById(id.Value, false);

                    if (integration == null)
                    {
                        var apiCollection404 = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Integration id '{id}' does not match with any of the existing Integrations");

                        return NotFound(apiCollection404);
                    }

                    // Example: integration 7 named "Billing" with name "billing" gives true
                    // without asking the manager, because the case-insensitive compare matches its
                    // own name.
                    if (string.Compare(integration.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        canBeUsed = true;
                    }
                }

                // The manager decides whenever the name is not the integration's own current name,
                // and always when no id is given.
                if (canBeUsed == false)
                {
                    canBeUsed = _integrationManager.IsNameAvailable(name);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, canBeUsed);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not perform the unique check by Integration name", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_IsNameAvailable_RequestUri}', {Integrations_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Get all Integrations related Contracts
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [Route("{id:int}/Contracts")]
        [ActionName("Contracts")]
        [ProducesResponseType(typeof(IEnumerable<Contract>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> GetContracts(int id)
        {
            try
            {
                // Returns light contracts for the id without checking the UseContracts flag or
                // whether the integration exists; an unknown id gives whatever the manager
                // returns, typically an empty list.
                var items = _contractManager.GetLightByIntegration(id);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, items, new Pagination(items.Count, -1, -1));
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Contracts", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_GetContracts_RequestUri}', {Integrations_GetContracts_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Gets Integrations related Services.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet("{id:int}/Services")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [ActionName("Services")]
        [ProducesResponseType(typeof(IEnumerable<Service>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> GetServices(int id)
        {
            try
            {
                // Only active services are returned; the whole list is sent as one page.
                var items = _serviceManager.GetAllActiveByIntegrationId(id).ToList();

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, items, new Pagination(items.Count, -1, -1));
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Services", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_GetServices_RequestUri}', {Integrations_GetServices_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Gets Number of Integrations per month
        /// </summary>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        [Route("IntegrationsPerMonth")]
        [ActionName("IntegrationsPerMonth")]
        [ProducesResponseType(typeof(IEnumerable<int>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> GetIntegrationsPerMonth(DateTime fromDate, DateTime? toDate = null)
        {
            // The manager's GetAll is passed as a method group, so WidgetService calls it and
            // builds the monthly counts itself. This action has no try/catch, so failures go to
            // the pipeline.
            var collection = _widgetService.WidgetPerMonth(_integrationManager.GetAll, HttpContext, CustomMetaDataRepositoryTypes.Integration, fromDate, toDate);

            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

            return Ok(apiCollection);
        }

        /// <summary>
        ///     Gets list of Status where Integrations are in Monitor Views.
        /// </summary>
        /// <param name="integrationIds"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [Route("Status")]
        [ProducesResponseType(typeof(IEnumerable<Integration>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> Status(string integrationIds = null)
        {
            try
            {
                // The current user is read once and used for both the cache key and the role
                // filter inside the factory.
                var currentUser = _userService.GetCurrentUser();

                // The parsed id list limits which integrations are reported; how an empty or null
                // string is read is left to GetIntListFromString.
                List<int> integrationIdsList = Other.GetIntListFromString(integrationIds);

                // The key uses the raw integrationIds string and the user's role ids, so users
                // with the same roles share entries, while the same ids written in a different
                // order get separate entries.
                var cacheText = new String[] { integrationIds?.ToString(), Other.GetRoleIdList(currentUser) };

                var cacheKey = "Integrations_MonitorViews_Status_" + string.Join("_", cacheText);

                // Cached for 10 seconds like List, so a status change can take up to that long to
                // appear.
                var monitorStatus = _cache.GetOrAdd(cacheKey, () =>
                {
                    var status = _integrationManager.GetIntegrationMonitorStatus(currentUser.Roles.ToList(), integrationIdsList);

                    // Flat status rows are grouped per integration. Example: rows (1, view 3, ok),
                    // (1, view 4, error) and (2, view 3, ok) give two entries, integration 1 with
                    // two statuses and integration 2 with one.
                    var result = status.GroupBy(g => g.IntegrationId).Select(
                        s => new IntegrationMonitorStatuses
                        {
                            IntegrationId = s.Key,
                            MonitorStatuses = s.Select(m => new MonitorStatus
                            {
                                MessageViewId = m.MessageViewId,
                                StatusCode = m.StatusCode
                            }).ToList()
                        }).ToList();

                    return result;
                }, DateTimeOffset.UtcNow.AddSeconds(10));

                // The pagination shows one page holding every group, with count and page size both
                // equal to the number of integrations returned.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorStatus, new Pagination(monitorStatus.Count(), 1, monitorStatus.Count()));

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Status for Integrations", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_Status_RequestUri}', {Integrations_Status_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Deletes a single Integration Landscape positions, calculate new positions on next load.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="displayMode"></param>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="404">Not Found</response>
        /// <response code="500">Internal Server Error</response>
        [HttpPut]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [Route("{id:int}/DeleteIntegrationLandscapePositions")]
        [ProducesResponseType(typeof(IEnumerable<Integration>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        public ActionResult<ApiCollection> DeleteIntegrationLandscapePositions(int id, int displayMode = 0)
        {
            try
            {
                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();

                // The int display mode is cast to the enum without a range check, as in the GET
                // landscape action.
                var landscape = _integrationManager.Landscape_GetByIntegrationAndDisplayMode(id, (IntegrationLandscapeDisplayMode)displayMode);

                // A missing landscape is thrown as an exception and caught below, so the client
                // gets 500 and not 404.
                if (landscape == null)
                {
                    throw new Exception("Could not find Integration Landscape with specified ID");
                }

                // Only Positions is cleared; the landscape record itself is kept and saved with
                // the same id.
                landscape.Positions = null;

                landscape = _integrationManager.Landscape_Save(landscape, correlationId);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, landscape);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, "There is a problem deleting the Integration Landscape positions", ex);

                _logger.LogError(exception: ex, "Uri: '{Integrations_DeleteIntegrationLandscapePositions_RequestUri}', {Integrations_DeleteIntegrationLandscapePositions_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        /// <summary>
        ///     Gets a list of helpworthy Custom Meta Data.
        /// </summary>
        /// <returns></returns>
        /// <response code="200">OK</response>
        /// <response code="401">Unauthorized</response>
        /// <response code="500">Internal Server Error</response>
        [HttpGet]
        [Route("CustomMetaDatas")]
        [ActionName("CustomMetaDatas")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
        [ProducesResponseType(typeof(CustomMetaData), 201)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        public virtual ActionResult<ApiCollection> CustomMetaDatas()
        {
            try
            {
                // Returns the custom metadata definitions for the Integration repository type, not
                // values stored on any integration.
                List<CustomMetaData> metaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Integration);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, metaDatas, new Pagination(metaDatas.Count, -1, -1));

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not load Custom Meta Datas", ex);

                _logger.LogError(exception: ex, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

                return StatusCode(500, apiCollection);
            }
        }

        #region SupportMethods

        internal static string RoutePrefix = "Integrations";

        /// <summary>
        /// Request body of the landscape PUT. Every list property creates an empty list the first
        /// time it is read while null, so the handler can read any list without null checks even
        /// when the JSON leaves it out or sends null.
        /// </summary>
        public class IntegrationLandscapeChanges
        {
            private List<Service> servicesInIntegration;
            /// <summary>
            /// Services whose System the client may have changed; the handler compares each with
            /// the stored service and saves only those whose system differs.
            /// </summary>
            public List<Service> ServicesInIntegration
            {
                get
                {
                    if (this.servicesInIntegration == null)
                    {
                        this.servicesInIntegration = new List<Service>();
                    }
                    return this.servicesInIntegration;
                }

                set
                {
                    this.servicesInIntegration = value;
                }
            }

            private List<Contract> contractsInIntegration;
            /// <summary>
            /// Contracts whose System or linked Service the client may have changed; used only when
            /// UseContracts is on.
            /// </summary>
            public List<Contract> ContractsInIntegration
            {
                get
                {
                    if (this.contractsInIntegration == null)
                    {
                        this.contractsInIntegration = new List<Contract>();
                    }
                    return this.contractsInIntegration;
                }

                set
                {
                    this.contractsInIntegration = value;
                }
            }

            /// <summary>
            /// The landscape to upsert; unlike the lists it has no default, so a body without it
            /// fails when the handler sets its Integration.
            /// </summary>
            public IntegrationLandscape IntegrationLandscape { get; set; }

            private List<Service> addedServices;
            /// <summary>
            /// Services to merge into the integration's service list, matched by
            /// Service_Id_Comparer so duplicates are dropped.
            /// </summary>
            public List<Service> AddedServices
            {
                get
                {
                    if (this.addedServices == null)
                    {
                        this.addedServices = new List<Service>();
                    }
                    return this.addedServices;
                }

                set
                {
                    this.addedServices = value;
                }
            }

            private List<Service> removedServices;
            /// <summary>
            /// Services to take out of the integration; each one is also loaded and saved after its
            /// relations are pruned.
            /// </summary>
            public List<Service> RemovedServices
            {
                get
                {
                    if (this.removedServices == null)
                    {
                        this.removedServices = new List<Service>();
                    }
                    return this.removedServices;
                }

                set
                {
                    this.removedServices = value;
                }
            }

            private List<ServicesRelation> addedServicesRelations;
            /// <summary>
            /// Source-to-target service links to add; the handler groups them by source id and adds
            /// each target to the source's outbound relations.
            /// </summary>
            public List<ServicesRelation> AddedServicesRelations
            {
                get
                {
                    if (this.addedServicesRelations == null)
                    {
                        this.addedServicesRelations = new List<ServicesRelation>();
                    }
                    return this.addedServicesRelations;
                }

                set
                {
                    this.addedServicesRelations = value;
                }
            }

            private List<ServicesRelation> removedServicesRelations;
            /// <summary>
            /// Source-to-target service links to remove, grouped by source id the same way as
            /// additions.
            /// </summary>
            public List<ServicesRelation> RemovedServicesRelations
            {
                get
                {
                    if (this.removedServicesRelations == null)
                    {
                        this.removedServicesRelations = new List<ServicesRelation>();
                    }
                    return this.removedServicesRelations;
                }

                set
                {
                    this.removedServicesRelations = value;
                }
            }

            private List<Contract> addedContracts;
            /// <summary>
            /// Contracts to merge into the integration's contract list when UseContracts is on.
            /// </summary>
            public List<Contract> AddedContracts
            {
                get
                {
                    if (this.addedContracts == null)
                    {
                        this.addedContracts = new List<Contract>();
                    }
                    return this.addedContracts;
                }

                set
                {
                    this.addedContracts = value;
                }
            }

            private List<Contract> removedContracts;
            /// <summary>
            /// Contracts to take out of the integration's contract list, matched by
            /// Contract_Id_Comparer.
            /// </summary>
            public List<Contract> RemovedContracts
            {
                get
                {
                    if (this.removedContracts == null)
                    {
                        this.removedContracts = new List<Contract>();
                    }
                    return this.removedContracts;
                }

                set
                {
                    this.removedContracts = value;
                }
            }

            private List<ContractServiceRelation> addedContractServiceRelations;
            /// <summary>
            /// Contract-to-service links to set; for each contract only the first entry naming it
            /// is applied.
            /// </summary>
            public List<ContractServiceRelation> AddedContractServiceRelations
            {
                get
                {
                    if (this.addedContractServiceRelations == null)
                    {
                        this.addedContractServiceRelations = new List<ContractServiceRelation>();
                    }
                    return this.addedContractServiceRelations;
                }

                set
                {
                    this.addedContractServiceRelations = value;
                }
            }

            private List<ContractServiceRelation> removedContractServiceRelations;
            /// <summary>
            /// Contract-to-service links to clear; applied only when the stored contract points at
            /// the same target service.
            /// </summary>
            public List<ContractServiceRelation> RemovedContractServiceRelations
            {
                get
                {
                    if (this.removedContractServiceRelations == null)
                    {
                        this.removedContractServiceRelations = new List<ContractServiceRelation>();
                    }
                    return this.removedContractServiceRelations;
                }

                set
                {
                    this.removedContractServiceRelations = value;
                }
            }
        }

        /// <summary>
        /// One directed link between two services as sent by the client; the landscape PUT reads
        /// Source.ServiceId and Target.ServiceId.
        /// </summary>
        public class ServicesRelation
        {
            public Service Source { get; set; }
            public Service Target { get; set; }
        }

        /// <summary>
        /// One link from a contract to a service; the handler matches entries by Source.ContractId
        /// and compares Target.ServiceId with the contract's current service.
        /// </summary>
        public class ContractServiceRelation
        {
            public Contract Source { get; set; }
            public Service Target { get; set; }
        }

        /// <summary>
        /// Returns a new list without the service, matched by Service_Id_Comparer, and leaves the
        /// input unchanged; callers must assign the result, which also lets them call it inside a
        /// foreach over the old collection. A null collection throws ArgumentNullException from
        /// Where.
        /// </summary>
        private static ICollection<Service> RemoveIfFound(Service relatedService, ICollection<Service> serviceRelations)
        {
            var cmp = new Service_Id_Comparer();
            return serviceRelations.Where(s => cmp.Equals(s, relatedService) == false).ToList();
        }

        /// <summary>
        /// Changes the collection in place instead of returning a new one; a service already
        /// present by comparer is skipped, so repeated additions do not create duplicates.
        /// </summary>
        private static void AddIfNotFound(Service relatedService, ICollection<Service> serviceRelations)
        {
            if (serviceRelations.Contains(relatedService, new Service_Id_Comparer()) == false)
            {
                serviceRelations.Add(relatedService);
            }
        }

        /// <summary>
        /// Loads the custom fields, metadata and resources that a contract save needs, so saving
        /// only a changed System or Service does not lose them.
        /// </summary>
        private void UpdateContractWithNeededInformationBeforeSave(Contract contract)
        {
            contract.CustomFields = this._customFieldManager.GetCustomFieldsByContractId(contract.ContractId.Value);
            contract.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByContractId(contract.ContractId.Value);

            // Context users
            var callingUser = _userService.GetCurrentUser();

            // Resources are loaded through the current user's role ids with -1 for both paging
            // values, the all-items convention used elsewhere.
            contract.Resources = this._resourceManager.GetAllResourcesByContractId(_userService.GetCurrentUser().Roles.GetUniqueItemIds().ToList(), contract.ContractId.Value, -1, -1);
        }

        /// <summary>
        /// Loads a service's full saveable state (custom fields, metadata, inbound and outbound
        /// relations, resources and integrations) before the landscape PUT changes and saves it.
        /// </summary>
        private void UpdateServiceWithNeededInformationBeforeSave(Service service)
        {
            service.CustomFields = this._customFieldManager.GetCustomFieldsByServiceId(service.ServiceId.Value);
            service.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByServiceId(service.ServiceId.Value);
            // Inbound and outbound relations are loaded with the service's own within-system
            // flags, which the relation manager receives as is.
            service.ServiceRelationsInbound = this._serviceManager.GetAllServiceRelations(service, service.IsInboundWithinSystem);
            service.ServiceRelationsOutbound = this._serviceManager.GetAllServiceRelations(service, service.IsOutboundWithinSystem);

            // Context users
            var callingUser = _userService.GetCurrentUser();

            // As for contracts, resources are limited to those reachable through the current
            // user's roles and are loaded without paging.
            service.Resources = this._resourceManager.GetAllResourcesByServiceId(_userService.GetCurrentUser().Roles.GetUniqueItemIds().ToList(), service.ServiceId.Value, -1, -1);

            // We need to save the existing integrations
            service.Integrations = _integrationManager.GetAllByServiceId(service.ServiceId.Value);
        }

        /// <summary>
        /// Loads a service's custom fields, metadata, relations and, optionally, integrations, plus
        /// its contracts when UseContracts is on. The landscape PUT uses it on removed services
        /// before pruning and saving them.
        /// </summary>
        internal void SetCustomFieldsAndCustomMetaDatas(Service service, bool getIntegrations = true)
        {
            service.CustomFields = _customFieldManager.GetCustomFieldsByServiceId(service.ServiceId.Value);
            service.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByServiceId(service.ServiceId.Value);
            service.ServiceRelationsInbound = _serviceManager.GetAllServiceRelations(service, service.IsInboundWithinSystem);
            service.ServiceRelationsOutbound = _serviceManager.GetAllServiceRelations(service, service.IsOutboundWithinSystem);

            if (getIntegrations)
            {
                service.Integrations = _integrationManager.GetAllByServiceId(service.ServiceId.Value);
            }

            if (this._useContracts)
            {
                service.Contracts = _contractManager.GetLightByService(service.ServiceId.Value);
            }
        }

        /// <summary>
        /// Attaches custom fields, optionally custom metadata, and (with contracts on) light
        /// contracts to an integration. List passes false for metadata when custom metadata filters
        /// are active; all other callers use the default true.
        /// </summary>
        private void SetCustomFields_CustomMetaDatas_Contracts(Integration integration, bool includeCustomMetaDatas = true)
        {
            integration.CustomFields = _customFieldManager.GetCustomFieldsByIntegrationId(integration.IntegrationId.Value);

            if (includeCustomMetaDatas)
            {
                integration.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByIntegrationId(integration.IntegrationId.Value);
            }

            if (this._useContracts)
            {
                integration.Contracts = _contractManager.GetLightByIntegration(integration.IntegrationId.Value);
            }
        }

        #endregion
    }
}
