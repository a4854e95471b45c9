namespace Gallerel.WebApiCore.ApiControllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.Net.Http.Headers;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Primitives;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Core;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Core.Extensions;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using Gallerel.WebAPICore.Filters;
    using Gallerel.WebAPICore.Helpers;
    using Gallerel.Libraries.AspNetCore.Extensions;
    using Gallerel.Libraries.Model.Config.Extensions;
    using Gallerel.Libraries.Model.Config.Comparers;
    using Gallerel.Libraries.Model.Config.ControlDynamicValues;
    using Gallerel.Libraries.Models.Generic.DynamicValues.Control;
    using Gallerel.Libraries.Authorization.Services;
    using Gallerel.Libraries.Plugins;
    using LazyCache;

    /// <summary>
    /// The Monitor Views to be shown on a Dashboard
    /// </summary>
    [ApiController]
    [Route("api/MonitorViews")]   
    public class MonitorViewsController : ControllerBase
    {
        internal static string RoutePrefix = "MonitorViews";
        private readonly ILogger<MonitorViewsController> _logger;        
        private readonly IAppCache _cache;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly MonitorViewManager _monitorViewManager;
        private readonly PermissionManager _permissionManager;
        private readonly MonitorEventManager _monitorEventManager;
        private readonly IntegrationManager _integrationManager;
        private readonly TagManager _tagManager;
        private readonly CategoryManager _categoryManager;
        private readonly StylesheetManager _stylesheetManager;
        private readonly AlarmManager _alarmManager;
        private readonly ApplicationManager _applicationManager;
        private readonly DisplayFieldManager _displayFieldManager;
        private readonly MathematicalOperatorsManager _mathematicalOperatorsManager;
        private readonly ResourceManager _resourceManager;
        private readonly AutoHealingManager _autoHealingManager;
        private readonly DisplayFieldConfigurationManager _displayFieldConfigurationManager;
        private readonly MonitorAgentManager _monitorAgentManager;
        private readonly ResourceDynamicValueManager _resourceDynamicValueManager;
        private readonly RoleManager _roleManager;
        private readonly Gallerel.Libraries.Authorization.Services.UserService _userService;
        private readonly WebAPICore.Services.CacheService _cacheService;
        private readonly WebAPICore.Services.MonitorViewService _monitorViewService;
        private readonly WebAPICore.Services.CustomMetaDataService _customMetaDataService;        
        private readonly Gallerel.Libraries.Authorization.Services.PermissionsService _permissionsService;
        
        /// <summary>
        /// Cache key prefix for the monitor view resource lists (<see cref="GetResourcesByMonitorViewId"/>) — full key is <c>ResourcesCacheKeyPrefix + resourcesKey</c> (10s TTL).
        /// </summary>
        public const string ResourcesCacheKeyPrefix = "GetResourcesByMonitorViewId_";

        /// <summary>
        /// Cache key prefix for the status count of a monitor view — full key is <c>StatusCountCacheKeyPrefix + id</c> (10s TTL).
        /// </summary>
        public const string StatusCountCacheKeyPrefix = "StatusCount";
        
        /// <summary>
        /// Initializes a new instance of the <see cref="MonitorViewsController" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="cache">Locally cached key/value load to system when writing.</param>
        /// <param name="httpClientFactory">A <see cref="IHttpClientFactory" /> instance.</param>
        /// <param name="monitorViewManager">The monitor view manager.</param>
        /// <param name="permissionManager">The permission manager.</param>
        /// <param name="monitorEventManager">The monitor event manager.</param>
        /// <param name="integrationManager">The integration manager.</param>
        /// <param name="tagManager">The tag manager.</param>
        /// <param name="categoryManager">The category manager.</param>
        /// <param name="stylesheetManager">The stylesheet manager.</param>
        /// <param name="alarmManager">The alarm manager.</param>
        /// <param name="applicationManager">The application manager.</param>
        /// <param name="displayFieldManager">The display field manager.</param>
        /// <param name="mathematicalOperatorsManager">The mathematical operators manager.</param>
        /// <param name="resourceManager">The resource manager.</param>
        /// <param name="autoHealingManager">The auto healing manager.</param>
        /// <param name="displayFieldConfigurationManager">The display field configuration manager.</param>        
        /// <param name="monitorAgentManager">The monitor agent manager.</param>
        /// <param name="resourceDynamicValueManager">The resource dynamic value manager.</param>
        /// <param name="roleManager">The role manager.</param>
        /// <param name="userService">The user service.</param>
        /// <param name="cacheService">The cache service.</param>
        /// <param name="monitorViewService">The monitor view service.</param>
        /// <param name="customMetaDataService">The custom meta data service.</param>
        /// <param name="permissionsService">Permission metadata and default roles for monitor views.</param>
        public MonitorViewsController(
            ILogger<MonitorViewsController> logger,
            IAppCache cache,
            IHttpClientFactory httpClientFactory,
            MonitorViewManager monitorViewManager,
            PermissionManager permissionManager,
            MonitorEventManager monitorEventManager,
            IntegrationManager integrationManager,
            TagManager tagManager,
            CategoryManager categoryManager,
            StylesheetManager stylesheetManager,
            AlarmManager alarmManager,
            ApplicationManager applicationManager,
            DisplayFieldManager displayFieldManager,
            MathematicalOperatorsManager mathematicalOperatorsManager,
            ResourceManager resourceManager,
            AutoHealingManager autoHealingManager,
            DisplayFieldConfigurationManager displayFieldConfigurationManager,
            MonitorAgentManager monitorAgentManager,
            ResourceDynamicValueManager resourceDynamicValueManager,
            RoleManager roleManager,
            Gallerel.Libraries.Authorization.Services.UserService userService,
            WebAPICore.Services.CacheService cacheService,
            WebAPICore.Services.MonitorViewService monitorViewService,
            WebAPICore.Services.CustomMetaDataService customMetaDataService,
            Gallerel.Libraries.Authorization.Services.PermissionsService permissionsService)
        {
            this._logger = logger;
            this._cache = cache;
            this._httpClientFactory = httpClientFactory;
            this._monitorViewManager = monitorViewManager;
            this._permissionManager = permissionManager;
            this._monitorEventManager = monitorEventManager;
            this._integrationManager = integrationManager;
            this._tagManager = tagManager;
            this._categoryManager = categoryManager;
            this._stylesheetManager = stylesheetManager;
            this._alarmManager = alarmManager;
            this._applicationManager = applicationManager;
            this._displayFieldManager = displayFieldManager;
            this._mathematicalOperatorsManager = mathematicalOperatorsManager;
            this._resourceManager = resourceManager;
            this._autoHealingManager = autoHealingManager;
            this._displayFieldConfigurationManager = displayFieldConfigurationManager;
            this._monitorAgentManager = monitorAgentManager;
            this._resourceDynamicValueManager = resourceDynamicValueManager;
            this._roleManager = roleManager;
            this._userService = userService;
            this._cacheService = cacheService;
            this._monitorViewService = monitorViewService;
            this._customMetaDataService = customMetaDataService;
            this._permissionsService = permissionsService;
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>One or several of the following permissions for an non-administrator:</para>
        /// <para>\Monitor\MonitorView.SearchMonitorViews - Required for Users, If not set GetMonitorViewsLightByRoles is using users default Roles</para>
        /// <para>\Monitor\MonitorView.SearchMonitorViewsByRoleId - Requires Users to be a member of the roles, can not be combined with previous permission</para>
        /// <para>
        /// Retrieves a monitor views and optionally with the Included
        /// and Excluded resources (optionally) in each Monitor View
        /// </para>
        /// </summary>
        /// <param name="includeDeleted">If the request should include deleted items</param>
        /// <param name="numberOfItems">Number of items to retrieve. Set this to -1 to prevent pagination and retrieve all items</param>
        /// <param name="page">Set the page number for items to be retrieved, 1 is the first page</param>
        /// <param name="filter">Interesection/AND/intera filter for the objects retrieved from the server, only object that match this filter will be returned. The filter is not case sensitive</param>
        /// <param name="statusCode">Intersect filter, one or several StatusCode to be used when bad filter is applied. -1 is no filter, only health messages, 1 Debug, 2 info, 3 warning, 4 error, 5 critical error</param>
        /// <param name="integrationId">Intersect filter, The MonitorViewId that the configured importance level will be found in, defaults to the default Monitor View if null</param>
        /// <param name="tagIds">Comma separated list of tag ids  to filter with. The filter will only be used if a tag is made up of all in the list of id's</param>
        /// <param name="byRole">Request to only fetch MonitorViews by the current belonged to current users roles, this implies that each column will be filtered/searched based on current users roles.</param>
        /// <param name="orderBy">An optional order by, default by name is used. Valid properties to Order by: Name, MonitorAgent.Name, Category.Name, Application.Name</param>
        /// <param name="basicModel">If basic models should be returned (<see cref="MonitorView"/>) in the collection, default is yes</param>
        /// <param name="includeIntegrations">If the Integrations of each Monitor View should be included, default is no</param>
        /// <returns>Returns a page with items (the filtered items on the specified page), the total number of items before paging.</returns>
        /// <response code="200">A list of Monitor Views is returned.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<MonitorView>))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", int? statusCode = null, int? integrationId = null, string tagIds = null, bool byRole = false, string orderBy = null, bool basicModel = true, bool includeIntegrations = false)
        {
            try
            {
                var key = $"MonitorViews_List_{includeDeleted}_{numberOfItems}_{page}_{filter}_{statusCode}_{integrationId}_{tagIds}_{byRole}_{orderBy}_{basicModel}_{(_userService.CurrentUserIsAdministrator() && !byRole ? "" : Gallerel.WebAPICore.Helpers.Other.GetRoleIdList(_userService.GetCurrentUser()))}_{includeIntegrations}";

                var (collection, headers) = this._cache.GetOrAdd(
                    key,
                    () =>
                    {
                        // Intersect survivability filter
                        List<int> integrationIds = null;
                        if (integrationId.HasValue)
                        {
                            integrationIds = new List<int> { integrationId.Value };
                        }

                        List<int> statusCodes = null;
                        if (statusCode.HasValue)
                        {
                            statusCodes = new List<int> { statusCode.Value };
                        }

                        List<int> tagsFilter = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(tagIds);

                        IList<MonitorView> monitorViews = new List<MonitorView>();

                        var unfilteredCount = 0;
                        var count = 0;

                        if (_userService.CurrentUserIsAdministrator() && !byRole)
                        {
                            // Administrator
                            unfilteredCount = includeDeleted.HasValue && includeDeleted.Value ? _monitorViewManager.CountAll("", null, null, null) : _monitorViewManager.CountAllActive("", null, null, null);

                            // All Monitor Views
                            count = includeDeleted.HasValue && includeDeleted.Value ? this._monitorViewManager.CountAll(filter, statusCode, integrationId, tagsFilter) : this._monitorViewManager.CountAllActive(filter, statusCode, integrationId, tagsFilter);

                            if (WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                            {
                                if (includeDeleted.HasValue && includeDeleted.Value)
                                {
                                    monitorViews = basicModel ? this._monitorViewManager.GetAllLight(numberOfItems, page, filter, statusCode, integrationId, orderBy, tagsFilter) : this._monitorViewManager.GetAll(numberOfItems, page, filter, statusCode, integrationId, orderBy, tagsFilter);
                                }
                                else
                                {
                                    monitorViews = basicModel ? this._monitorViewManager.GetAllLightActive(numberOfItems, page, filter, statusCode, integrationId, orderBy, tagsFilter) : this._monitorViewManager.GetAllActive(numberOfItems, page, filter, statusCode, integrationId, orderBy, tagsFilter);
                                }
                            }
                        }
                        else
                        {
                            // By Role
                            // To be able to show a Header with the unfiltered number of items
                            // Unfiltered number of Items for header X-Number-Of-Items
                            unfilteredCount = _monitorViewManager.CountByRoles(false, [.. _userService.GetCurrentUser().Roles], null, null, null, null);

                            // Filtered Number of items to be shown
                            count = _monitorViewManager.CountByRoles(false, [.. _userService.GetCurrentUser().Roles], filter, statusCodes, integrationIds, tagsFilter);

                            if (WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                            {
                                // Get all
                                monitorViews = this._monitorViewManager.GetMonitorViewsLightByRoles(false, [.. _userService.GetCurrentUser().Roles], numberOfItems, page, filter, statusCodes, integrationIds, orderBy, tagsFilter);

                                // Labels
                                this._tagManager.IncludeTagsForItems<MonitorView>(monitorViews);
                            }
                        }

                        if (includeIntegrations)
                        {
                            foreach (var item in monitorViews)
                            {
                                item.Integrations = _integrationManager.GetAllActiveByMessageViewId(item.MonitorViewId.Value).ToList();
                            }
                        }

                        var collection = new Collection()
                        {
                            Items =
                                [
                                    .. monitorViews.Select(i => new Item
                                    {
                                        Data = i,
                                        Href = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetHrefForItem(i, HttpContext)
                                    })
                                ],
                            Href = HttpContext.GetRequestUri(),
                            Pagination = new(count, page, numberOfItems)
                        };

                        var headers = new Dictionary<string, string>()
                        {
                            { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() }
                        };
                        return (collection, headers);
                    },
                    DateTimeOffset.UtcNow.AddSeconds(10));

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection, headers);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "List Monitor Views", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_List_RequestUri}', {MonitorViewsController_List_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.GetMonitorViews - Users can only retrieve Monitor Views where current user is a member of a role that is a member of a Monitor Views permission list.</para>
        /// <para>Get a monitor view by its view id</para>
        /// </summary>
        /// <param name="id">The identifier for a specific Monitor View</param>
        /// <returns>Returns a page with items (the filtered items on the specified page), the total number of items before paging.</returns>
        /// <response code="200">A Monitor View is returned.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the Id provided does not match with a Monitor Views specific id number. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(MonitorView))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}")]
        [HttpGet]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                var (statusCode, statusAndTitle, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccess(id);

                if (monitorView == null)
                {
                    return StatusCode(statusCode, statusAndTitle);
                }

                UpdateMonitorViewOnGet(monitorView);

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, monitorView);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Get Monitor View", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_Get_RequestUri}', {MonitorViewsController_Get_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>Administrator</para>
        /// <para>Create a new Monitor View</para>
        /// </summary>
        /// <param name="data"><see cref="MonitorView"/>View to be stored</param>
        /// <param name="correlationId">Used to correlate all actions upstream from this action.</param>    
        /// <returns>200 on success</returns>
        /// <response code="201">Data is saved.</response>
        /// <response code="400">Input error</response>
        /// <response code="401">Not authenticated.</response>
        /// <response code="409">Already exist (name)</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 201, type: typeof(MonitorView))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 400, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Add(MonitorView data, Guid? correlationId, [FromServices] Gallerel.Libraries.SecretManagement.SecretManager _secretManager)
        {
            var cid = correlationId ?? SequentialGuid.NewSequentialGuid();

            try
            {
                var errors = WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

                if (!_monitorViewManager.IsNameAvailable(data.Name))
                {
                    errors.Add(new Error() { Title = "Monitor View name", Message = "Monitor View name already in use on another Monitor View" });
                }

                if (errors.Count > 0)
                {
                    ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 400, title: "Add Monitor View. Input error(s)", errors: errors);
                    return BadRequest(errorResponse);
                }

                if (data.Resources != null && data.ExcludedResources != null)
                {
                    data.Resources = [.. data.Resources.Except(data.ExcludedResources, new Resource_Id_Comparer()).Cast<Resource>()];
                }

                // Handle Roles/Permissions together with MonitorView
                if (data.Roles == null)
                {
                    data.Roles = _permissionsService.GetDefaultRolesInViews(Libraries.Model.Config.Permissions.PermissionObjectTypes.MonitorView);
                }

                this._tagManager.EnsureTagsExist(data.Tags, cid);

                // Create
                MonitorView monitorView = _monitorViewManager.Save(monitorView: data, correlationId: cid);

                UpdateMonitorViewOnGet(monitorView);

                InvalidateMonitorViewCaches();

                // Return a least some information for the calling system 
                ApiCollection apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, monitorView);

                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Add Monitor View", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_Add_RequestUri}', {MonitorViewsController_Add_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>Administrator</para>
        /// <para>Duplicate an existing View adding a new name. Resources will also be cloned.</para>
        /// </summary>
        /// <param name="id">The identifier of the View</param>
        /// <param name="data">Name</param>
        /// <param name="correlationId">Used to correlate all actions upstream from this action.</param>    
        /// <returns>200 on success</returns>
        /// <response code="201">Data is saved.</response>
        /// <response code="400">Input error</response>
        /// <response code="401">Not authenticated.</response>
        /// <response code="409">Already exist (name)</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 201, type: typeof(MonitorView))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 400, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/Duplicate")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Duplicate(int id, WebAPICore.Models.ItemName data, Guid? correlationId = null)
        {
            try
            {
                var errors = WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

                if (!_monitorViewManager.IsNameAvailable(data.Name))
                {
                    errors.Add(new Error() { Title = "Monitor View name", Message = "The Monitor View name is already in use" });
                }

                if (errors.Count > 0)
                {
                    ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 400, title: "Duplicate Monitor View. Input error(s)", errors: errors);
                    return BadRequest(errorResponse);
                }

                MonitorView monitorView = Newtonsoft.Json.JsonConvert.DeserializeObject<MonitorView>(Newtonsoft.Json.JsonConvert.SerializeObject(_monitorViewManager.GetById(id)));

                if (monitorView == null)
                {
                    ApiCollection notFundApiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 404, title: $"Not Found. Duplicate Monitor View, the provided Monitor View id '{id}' does not match with any of the existing Monitor Views");
                    return NotFound(notFundApiCollection);
                }

                UpdateMonitorViewOnGet(monitorView);

                monitorView.Name = data.Name;
                monitorView.MonitorViewId = null;

                // Handle Roles/Permissions together with MonitorView
                if (monitorView.Roles != null)
                {
                    foreach (var role in monitorView.Roles)
                    {
                        WebAPICore.Helpers.Other.PermissionsClearIdOnDuplicate(role.Permissions);
                    }
                }

                FilteredResourcesClearIdOnDuplicate(monitorView.FilteredResources);

                monitorView = this._monitorViewManager.Save(monitorView: monitorView, correlationId: correlationId ?? SequentialGuid.NewSequentialGuid());

                UpdateMonitorViewOnGet(monitorView);

                InvalidateMonitorViewCaches();

                ApiCollection apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, monitorView);

                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Duplicate Monitor View", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_Duplicate_RequestUri}', {MonitorViewsController_Duplicate_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// Sets the FilteredResources Ids to zero.
        /// </summary>
        /// <param name="filteredResources"></param>
        public static void FilteredResourcesClearIdOnDuplicate(IEnumerable<ResourcesInMonitorViews> filteredResources)
        {
            if (filteredResources == null)
            {
                return;
            }

            foreach (var filters in filteredResources)
            {
                filters.ResourcesInMonitorViewsId = null;
                filters.MonitorViewId = null;
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>Administrator</para>
        /// <para>Update an existing Monitor View</para>
        /// </summary>
        /// <param name="id">The identifier for a specific Monitor View</param>
        /// <param name="data">Changes to the <see cref="MonitorView"/> View to be stored</param>
        /// <returns>200 on success</returns>
        /// <response code="200">Changes are stored.</response>
        /// <response code="401">Not authenticated.</response>
        /// <response code="400">Input error</response>
        /// <response code="404">The id provided does not match with the object to be edited. Might be that it was deleted.</response>
        /// <response code="409">Already exist (name)</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(MonitorView))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 400, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Edit(int id, MonitorView data, [FromServices] Gallerel.Libraries.SecretManagement.SecretManager _secretManager)
        {
            try
            {
                Guid correlationId = SequentialGuid.NewSequentialGuid();

                var monitorView = this._monitorViewManager.GetById(id);

                if (monitorView == null)
                {
                    ApiCollection notFundApiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 404, title: $"Not Found. Edit Monitor View, the provided Monitor View id '{id}' does not match with any of the existing Monitor Views");
                    return NotFound(notFundApiCollection);
                }

                data.MessageViewId = id;

                var errors = WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

                if (string.Compare(monitorView.Name, data.Name, true) != 0)
                {
                    // If name are different, check if name is available
                    if (!_monitorViewManager.IsNameAvailable(data.Name))
                    {
                        errors.Add(new Error()
                        {
                            Title = "Message Type name",
                            Message = "Message Type name already in use on another Message Type"
                        });
                    }
                }

                if (errors.Count > 0)
                {
                    ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 400, title: "Edit Monitor View. Input error(s)", errors: errors);
                    return BadRequest(errorResponse);
                }

                if (data.Resources != null && data.ExcludedResources != null)
                {
                    data.Resources = [.. data.Resources.Except(data.ExcludedResources, new Resource_Id_Comparer()).Cast<Resource>()];
                }

                this._tagManager.EnsureTagsExist(data.Tags, correlationId);

                // Update
                monitorView = _monitorViewManager.Save(monitorView: data, correlationId: correlationId);

                UpdateMonitorViewOnGet(monitorView);

                InvalidateMonitorViewCaches();

                ApiCollection apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, monitorView);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(
                    statusCode: 500,
                    title: $"Unable to edit Monitor View with Id: {id}", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_Edit_RequestUri}', {MonitorViewsController_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>Administrator</para>
        /// <para>Restore a deleted Monitor View setting isDeleted to false</para>
        /// </summary>
        /// <param name="id">The identifier to retore the Monitor View</param>
        /// <returns>200 when completed</returns>
        /// <response code="200">Restore is done.</response>
        /// <response code="401">Not authenticated.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(bool))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Restore(int id)
        {
            try
            {
                Guid correlationId = SequentialGuid.NewSequentialGuid();

                _monitorViewManager.Restore(new MonitorView() { MessageViewId = id }, correlationId);

                InvalidateMonitorViewCaches();

                ApiCollection apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, Gallerel.Libraries.Model.Api.v1_0.ActionStatus.Restored.ToString());

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(
                    statusCode: 500,
                    title: $"Failed to restore Monitor View {id}", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_Restore_RequestUri}', {MonitorViewsController_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>Administrator</para>
        /// <para>A batch method that deletes Monitor Views</para>
        /// </summary>
        /// <returns>A bataction result with the number of items there where not successfully removed</returns>
        /// <response code="200">Batch action with the number of items processed.</response>
        /// <response code="401">Not authenticated.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(ApiCollection))]
        [ProducesResponseType(statusCode: 400, type: typeof(Error))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [Route("Delete/Batch")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> DeleteBatch([FromBody] Dtos.IdListRequestDto request)
        {
            var result = this.RunBatch
            (
                request,
                "Monitor View",
                _logger,
                Libraries.Model.Api.v1_0.ActionStatus.Deleted,
                (id, correlationId) => _monitorViewManager.Delete(new MonitorView() { MessageViewId = id }, correlationId),
                IsAdminView,
                nameof(DeleteBatch)
            );

            InvalidateMonitorViewCaches();

            return result;
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>Administrator</para>
        /// <para>A batch method that restores deleted Monitor Views</para>
        /// </summary>
        /// <returns>A bataction result with the number of items there where not successfully restored</returns>
        /// <response code="200">Batch action with the number of items processed.</response>
        /// <response code="401">Not authenticated.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(ApiCollection))]
        [ProducesResponseType(statusCode: 400, type: typeof(Error))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [Route("Restore/Batch")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> RestoreBatch([FromBody] Dtos.IdListRequestDto request)
        {
            var result = this.RunBatch
            (
                request,
                "Monitor View",
                _logger,
                Libraries.Model.Api.v1_0.ActionStatus.Restored,
                (id, correlationId) => _monitorViewManager.Restore(new MonitorView() { MessageViewId = id }, correlationId),
                IsAdminView,
                nameof(RestoreBatch)
            );

            InvalidateMonitorViewCaches();

            return result;
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>Administrator + </para>
        /// <para>+ permissions that are required to set tags from the providede list</para>
        /// <para>Batch-sets tags on monitor views with one of three modes: 'append' (adds tags
        /// missing on each item), 'replace' (clears all tags, then sets the list), and
        /// 'remove' (clears tags NOT in the list).</para>
        /// <para> \Monitor\MonitorView.TagsBatch</para>
        /// </summary>
        /// <param name="request">Mode, per-item ids, and tag ids to set. Empty tags list is allowed (clears tags).</param>
        /// <returns>Batch action result with one entry per processed monitor view.</returns>
        /// <response code="200">Batch action with the number of items processed.</response>
        /// <response code="400">Invalid mode, or invalid top-level inputs.</response>
        /// <response code="401">Not authenticated.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(ApiCollection))]
        [ProducesResponseType(statusCode: 400, type: typeof(Error))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [Route("Tags/Batch")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public async Task<ActionResult<ApiCollection>> TagsBatch([FromBody] Dtos.BulkTagChangeRequestDto request)
        {
            var result = await this.RunTagChangeBatchAsync
            (
                request,
                "Monitor View",
                _logger,
                WebAPICore.Helpers.TagChangeActions.ForItemType(_tagManager, Libraries.Model.Config.Types.ConfigItemTypes.MonitorView, WebAPICore.Helpers.BatchActionsControllerExtensions.RefuseIdZero),
                nameof(TagsBatch)
            );

            InvalidateMonitorViewCaches();

            return result;
        }

        private void InvalidateMonitorViewCaches()
        {
            // Container refresh (list / resources / status count widgets)
            _cache.Invalidate(new List<string> { "MonitorViews_List_", ResourcesCacheKeyPrefix, StatusCountCacheKeyPrefix });
            _monitorViewService.InvalidateAccessCache();
        }

        private static bool IsAdminView(int id) => id == 0;

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>Administrator</para>
        /// <para>Mark a Monitor View as deleted</para>
        /// </summary>
        /// <param name="id">The view id of the monitor view in question</param>
        /// <returns>200 on success</returns>
        /// <response code="200">Data is marked as deleted.</response>
        /// <response code="400">Input error</response>
        /// <response code="401">Not authenticated.</response>
        /// <response code="404">The id provided does not match with any monitor view. Might have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(bool))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Delete(int id)
        {
            try
            {
                Guid correlationId = SequentialGuid.NewSequentialGuid();

                MonitorView monitorView = new MonitorView() { MessageViewId = id };

                _monitorViewManager.Delete(monitorView, correlationId);

                InvalidateMonitorViewCaches();

                ApiCollection apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, Gallerel.Libraries.Model.Api.v1_0.ActionStatus.Deleted.ToString());

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(
                    statusCode: 500,
                    title: $"Failed to delete Monitor View {id}", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_Delete_RequestUri}', {MonitorViewsController_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>Administrator</para>
        /// <para>Retrieves a monitor views roles</para>
        /// </summary>
        /// <param name="id">The monitor views identity</param>
        /// <returns>The roles of the monitor view, if the monitor view only match with roles gathered it will return only those roles</returns>
        /// <response code="200">Monitor View Roles are included.</response>
        /// <response code="401">The caller does not have permission, usually it is requered to authenticate with an administrator account.</response>
        /// <response code="404">This will be returned if the Id provided does not match with a Monitoring View specific id number. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<Role>))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/Roles")]
        [ActionName("Roles")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetRoles(int id)
        {
            try
            {                
                var (statusCode, statusAndTitle, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccess(id);

                if (monitorView == null)
                {
                    return StatusCode(statusCode, statusAndTitle);
                }

                var roles = _roleManager.GetAllByMessageViewId(id).ToList();

                UpdatePermissions(id, roles);

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, roles);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Get Roles in Monitor View", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_Roles_RequestUri}', {MonitorViewsController_Roles_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.GetMonitorViews - Users can only retrieve Monitor Views where current user is a member of a role that is a member of a Monitor Views permission list.</para>
        /// <para>Retrieves list of possible columns in a Monitor View for a specific Monitor View with selected filter and type of display field</para>
        /// </summary>
        /// <param name="id">The identifier for a specific Monitor View</param>
        /// <param name="filter">Filter for resources</param>
        /// <param name="displayFieldType">Filter on specific resources</param>
        /// <returns>A list of display fields</returns>
        /// <response code="200">Display Fields for Resources or empty list.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the Id provided does not match with a Monitor Views specific id number. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [WebApiCustomContractResolver]
        [ProducesResponseType(statusCode: 200, type: typeof(DisplayField))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/Fields")]
        [Authorize(Policy = "Authenticated")]
        [HttpGet]
        public ActionResult<ApiCollection> GetFieldsByMonitorViewId(int id, string filter = null, DisplayFieldType? displayFieldType = null)
        {
            try
            {
                var (statusCode, statusAndTitle, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccess(id);

                if (monitorView == null)
                {
                    return StatusCode(statusCode, statusAndTitle);
                }

                var result = new List<DisplayField>();

                //Get available fields for Resources
                List<DisplayField> resources = _displayFieldManager.GetAll(-1, -1, null, [DisplayFieldType.Resource]);

                // Get mathematical operators for more advanced filtering
                IList<MathematicalOperator> mathematicalOperators = _mathematicalOperatorsManager.GetAll();

                result.AddRange(resources);

                result = result

                    .Distinct(new DisplayField_Id_Comparer())
                    .OrderBy(r => r.ResourceDetail.DisplayName).ToList();

                var availableStatusCodesForFilter = new List<DisplayField>();
                var operatorsForStatusCode = new List<string>() { "=", "<>", "In", "Not In" };

                foreach (var item in result)
                {
                    if (!displayFieldType.HasValue || item.DisplayFieldType == displayFieldType.Value)
                    {
                        switch (item.DisplayFieldType)
                        {
                            case DisplayFieldType.Resource:
                                if (item.ResourceDetail.IsDeleted)
                                {
                                    continue;
                                }

                                if (!string.IsNullOrWhiteSpace(filter) && item.ResourceDetail.DisplayName.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) < 0)
                                {
                                    continue;
                                }

                                var dataType = item.ResourceDetail.GetKnownSearchFieldDataType();

                                // Override StatusCode operators
                                if (item.ResourceDetail.Name == "StatusCode")
                                {
                                    item.ResourceDetail.MathematicalOperators = mathematicalOperators.Where(mo => mo.SearchFieldDataTypeId == (int)dataType && operatorsForStatusCode.Any(o => string.Compare(o, mo.DisplayName) == 0)).ToList();
                                }
                                else
                                {
                                    // Get valid MathematicalOperators for a display field
                                    item.ResourceDetail.MathematicalOperators = mathematicalOperators.Where(mo => mo.SearchFieldDataTypeId == (int)dataType).ToList();
                                }

                                item.ResourceDetail.SearchFieldDataType = new SearchFieldDataType()
                                {
                                    SearchFieldDataTypeId = (int)dataType
                                };

                                availableStatusCodesForFilter.Add(item);

                                break;
                        }
                    }
                }

                ApiCollection apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(
                    HttpContext,
                    availableStatusCodesForFilter.Select(df => new WebApiCore.Models.JsonConverterOutput.Api_DisplayField(df)).ToList(),
                    new Pagination(availableStatusCodesForFilter.Count, -1, -1));

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Get Fields in Monitor View", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_Fields_RequestUri}', {MonitorViewsController_Fields_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>Administrator + </para>
        /// <para>\Monitor\MonitorView.Resources.Exclude</para>
        /// <para>Excludes a given resource from a Monitor View</para>
        /// </summary>
        /// <param name="id">The identifier for a specific Monitor View</param>
        /// <param name="data">The resource to be excluded</param>
        /// <returns>A true value if it executed</returns>
        /// <response code="200">The resource has been excluded</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the Id provided does not match with a Monitor Views specific id number. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(bool))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/ExcludeResource")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> ExcludeResource(int id, [FromBody] WebAPICore.Models.ConfigLight.ResourceExcludedLight data)
        {
            try
            {
                MonitorView monitorView = _monitorViewManager.GetById(id);

                if (monitorView == null)
                {
                    ApiCollection notFundApiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 404, title: $"Not Found. Exclude Resource in Monitor View, the provided Monitor View id '{id}' does not match with any of the existing Monitor Views");
                    return NotFound(notFundApiCollection);
                }

                var resource = _resourceManager.GetById(data.ResourceId);

                if (resource == null)
                {
                    ApiCollection notFundApiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 404, title: $"Not Found. Exclude Resource in Monitor View, the provided Resource id '{data.ResourceId}' does not match with any of the existing Resources");
                    return NotFound(notFundApiCollection);
                }


                List<Resource> includedResources = _resourceManager.GetAllIncludedByMessageViewId(id);

                if (includedResources != null)
                {
                    if (includedResources.Any(r => r.ResourceId.Value == data.ResourceId))
                    {
                        _monitorViewManager.DeleteResource(id, data.ResourceId);
                    }
                }

                ResourceExcluded resourceExcluded = new ResourceExcluded()
                {
                    ResourceId = data.ResourceId,
                    ExcludeNote = data.ExcludeNote,
                    ExcludeUntilDateTime = data.ExcludeUntilDateTime
                };

                _monitorViewManager.ExcludeResource(id, resourceExcluded);

                InvalidateMonitorViewCaches();

                ApiCollection apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, Gallerel.Libraries.Model.Api.v1_0.ActionStatus.Deleted.ToString());

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Exclude Resource in Monitor View", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_ExcludeResource_RequestUri}', {MonitorViewsController_ExcludeResource_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\Resources.SearchResources + \Monitor\MonitorView.GetResources - Required for Users, users can only retrieve Monitor Objects from Monitoring Agents that the user have permission on.</para>
        /// <para>Retrieves a Monitor Objects in the specified monitorViewID</para>
        /// </summary>
        /// <param name="id">The identifier for a specific Monitor View</param>
        /// <param name="numberOfItems">Number of items to retrieve. Set this to -1 to prevent pagination and retrieve all items</param>
        /// <param name="page">Set the page number for items to be retrieved, 1 is the first page</param>
        /// <param name="filter">Interesection/AND/intera filter for the objects retrieved from the server, only object that match this filter will be returned. The filter is not case sensitive</param>
        /// <param name="monitorAgentId">Filter to only retrieve from Monitoring Agent</param>
        /// <param name="categoryId">Filter to only retrieve from Category</param>
        /// <param name="applicationId">Filter to only retrieve from Application</param>
        /// <param name="statusCode">Intersect filter, The StatusCode from Monitor Objects to retrieve -1 is no filter, only health messages, 1 Debug, 2 info, 3 warning, 4 error, 5 critical error. Retrived by /MonitorManager/GetStatusCode</param>
        /// <param name="orderBy">An optional order by, default is by StatusCode. Valid properties to Order by: StatusCode, Name, MonitorAgent.Name, MonitorAgent.CompanyName, MonitorAgent.Category.Name, Category.Name, Application.Name, HealthMessage, HealthMessageBrief, ChildStatusCode, MonitorAgent.MonitorAgentId, LastUpdated, AutoHealingStates</param>
        /// <param name="autoHealingStates">An optional filter to only retrieve MonitorObjects which has the specificed AutoHealingState (comma separated) None = 0, Unknown = 1, Success = 2, Fail = 3, Working = 4, EnterCircuitBreaker = 5, InCircuitBreaker = 6, ExitCircuitBreaker = 7</param>
        /// <param name="customMetaDataFiltersJson">An optional filter to only retrieve MonitorObjects which have the specified Custom Meta Data filters. Example: [{"field": "Product", "value": "1"}, {"field": "MetaData_Custom_Counter1", "value": "10"}].</param>
        /// <returns>A list of Monitor Objects</returns>
        /// <response code="200">Monitor Objects has been retrieved.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the Id provided does not match with a Monitor Views specific id number. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<Libraries.Model.Api.v4.LiveMonitor.LiveResource>))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/Resources")]
        [ActionName("Resources")]
        [Authorize(Policy = "Authenticated")]
        [HttpGet]
        public async Task<ActionResult<ApiCollection>> GetResourcesByMonitorViewId(int id, int numberOfItems = 25, int page = 1, string filter = "", int? monitorAgentId = null, int? categoryId = null, int? applicationId = null, int statusCode = -1,
            string orderBy = null, string autoHealingStates = null, string customMetaDataFiltersJson = null)
        {
            try
            {
                var (accessStatusCode, statusAndTitle, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccess(id);

                if (monitorView == null)
                {
                    return StatusCode(accessStatusCode, statusAndTitle);
                }

                var customMetaDataFilters = this._customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                var key = $"{ResourcesCacheKeyPrefix}{id}_{numberOfItems}_{page}_{filter}_{monitorAgentId}_{categoryId}_{applicationId}_{statusCode}_{orderBy}_{autoHealingStates}_{this._cacheService.ToStringForCache(customMetaDataFilters)}";

                var (collection, headers) = await this._cache.GetOrAddAsync(
                    key,
                    async () =>
                    {
                        List<AutoHealingState> autoHealingStatesFilter = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(autoHealingStates)?.Select(i => (AutoHealingState)i)?.ToList();

                        var count = _resourceManager.CountAllByMessageViewId(id, filter, monitorAgentId, categoryId, applicationId, statusCode, autoHealingStatesFilter, customMetaDataFilters);
                        var unfilteredCount = this.UnfilteredCount(id, filter, monitorAgentId, categoryId, applicationId, statusCode, count, autoHealingStatesFilter, customMetaDataFilters);

                        IList<Resource> resources = new List<Resource>();

                        if (WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                        {
                            resources = _resourceManager.GetAllByMessageViewId(id, numberOfItems, page, filter, monitorAgentId, categoryId, applicationId, statusCode, orderBy, autoHealingStatesFilter, customMetaDataFilters);
                        }

                        var monitorObjects = resources.Select(r => new Libraries.Model.Api.v4.LiveMonitor.LiveResource(r)).ToList();

                        await AddDynamicValuesAsync(monitorView, monitorObjects);

                        var collection = new Collection()
                        {
                            Items =
                                [
                                    .. monitorObjects.Select(i => new Item
                                    {
                                        Data = i,
                                        Href = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetHrefForItem(i, HttpContext)
                                    })
                                ],
                            Href = HttpContext.GetRequestUri(),
                            Pagination = new(count, page, numberOfItems)
                        };

                        var headers = new Dictionary<string, string>()
                        {
                            { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() },
                            { "X-Number-Of-AutoHealings", _autoHealingManager.CountByResource(false, filter, statusCode == -1 ? null : [(MonitorStatusCode)statusCode], monitorAgentId.HasValue ? [monitorAgentId.Value] : null, categoryId.HasValue ? [categoryId.Value] : null, applicationId.HasValue ? [applicationId.Value] : null, autoHealingStatesFilter, [id]).ToString() }
                        };
                        return (collection, headers);
                    },
                    DateTimeOffset.UtcNow.AddSeconds(10));

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection, headers);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Get Resources by Monitor View Id", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_Resources_RequestUri}', {MonitorViewsController_Resources_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>Gets Monitor Views by MonitorAgentId</para>
        /// </summary>
        /// <param name="id">The identifier for a MonitorAgentId</param>
        /// <param name="includeDeleted">If the request should include deleted items</param>
        /// <param name="numberOfItems">Number of items to retrieve. Set this to -1 to prevent pagination and retrieve all items</param>
        /// <param name="page">Set the page number for items to be retrieved, 1 is the first page</param>
        /// <param name="filter">Interesection/AND/intera filter for the objects retrieved from the server, only object that match this filter will be returned. The filter is not case sensitive</param>
        /// <param name="orderBy">An optional order by, default is by StatusCode. Valid properties to Order by: Name, MonitorObject.Name.</param>
        /// <returns>A list of Monitor Views</returns>
        /// <response code="200">Monitor Views has been retrieved.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the Id provided does not match with a Monitor Views specific id number. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<Libraries.Model.Api.v4.LiveMonitor.LiveResource>))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("GetByMonitorAgent/{id:int}")]
        [ActionName("GetByMonitorAgent")]
        [Authorize(Policy = "Authenticated")]
        [HttpGet]
        public ActionResult<ApiCollection> GetByMonitorAgentId(int id, bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                var count = this._monitorViewManager.CountAllByMonitorAgentId(id, includeDeleted, filter);

                var unfilteredCount = includeDeleted || !string.IsNullOrEmpty(filter) ? this._monitorViewManager.CountAllByMonitorAgentId(id, false, "") : count;

                // Always get highest number from database
                unfilteredCount = Math.Max(unfilteredCount, count);

                IList<MonitorView> monitorViews = new List<MonitorView>();

                if (WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                {
                    monitorViews = this._monitorViewManager.GetAllByMonitorAgentId(id, includeDeleted, numberOfItems, page, filter, orderBy).ToList();
                }

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(
                    HttpContext,
                    monitorViews,
                    new Pagination(count, page, numberOfItems),
                    new Dictionary<string, string>()
                    {
                        { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() }
                    });

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Get Monitor Views by Monitor Agent Id", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_GetByMonitorAgentId_RequestUri}', {MonitorViewsController_GetByMonitorAgentId_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.GetMonitorAgents - Required for Users, limits to Monitoring Agents where users have permission to Retrieve data</para>
        /// <para>Retrieves Monitoring Agent that are included in the specified Monitor View</para>
        /// </summary>
        /// <param name="id">The identifier for the specific monitor view</param>
        /// <param name="numberOfItems">Number of items to retrieve. Set this to -1 to prevent pagination and retrieve all items</param>
        /// <param name="page">Set the page number for items to be retrieved, 1 is the first page</param>
        /// <param name="filter">Interesection/AND/intera filter for the objects retrieved from the server, only object that match this filter will be returned. The filter is not case sensitive</param>
        /// <returns>A list of Monitoring Agents.</returns>
        /// <response code="200">Monitoring Agents has been retrieved.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the Id provided do not match with a view. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<MonitorAgent>))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/MonitorAgents")]
        [ActionName("MonitorAgents")]
        [Authorize(Policy = "Authenticated")]
        [HttpGet]
        public ActionResult<ApiCollection> GetMonitorAgentsByMonitorViewId(int id, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                var (statusCode, statusAndTitle, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccess(id);

                if (monitorView == null)
                {
                    return StatusCode(statusCode, statusAndTitle);
                }

                var count = _monitorAgentManager.CountAllByMessageViewId(id, filter);

                IList<MonitorAgent> monitorAgents = new List<MonitorAgent>();

                if (WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                {
                    monitorAgents = this._monitorAgentManager.GetAllByMessageViewId(id, numberOfItems, page, filter, orderBy).ToList();
                }

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorAgents, new Pagination(count, page, numberOfItems), null);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Get Monitoring Agents by Monitor View Id", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_MonitorAgents_RequestUri}', {MonitorViewsController_MonitorAgents_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.GetApplications - Required for Users, limits Applications returned to Monitoring Agents where users have permission to Retrieve data</para>
        /// <para>Retrieves Applications that are currently active for the specified Monitor View</para>
        /// </summary>
        /// <param name="id">The identifier for the specific monitor view</param>
        /// <param name="numberOfItems">Number of items to retrieve. Set this to -1 to prevent pagination and retrieve all items</param>
        /// <param name="page">Set the page number for items to be retrieved, 1 is the first page</param>
        /// <param name="filter">Interesection/AND/intera filter for the objects retrieved from the server, only object that match this filter will be returned. The filter is not case sensitive</param>
        /// <param name="orderBy">An optional order by, default by name is used. Valid properties to Order by: Name</param>
        /// <param name="monitorAgents">Optional Id's of Monitoring Agents (separated with commas) to be used to filter applications</param>
        /// <returns>A list of Applications.</returns>
        /// <response code="200">Applications has been retrieved.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the Id provided do not match with a view. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<Application>))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/Applications")]
        [ActionName("Applications")]
        [Authorize(Policy ="Authenticated")]
        [HttpGet]
        public ActionResult<ApiCollection> GetApplicationsByMonitorViewId(int id, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null, [FromQuery] int[] monitorAgents = null)
        {
            try
            {
                // Initialize array for control
                monitorAgents ??= [];

                var (statusCode, statusAndTitle, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccess(id);

                if (monitorView == null)
                {
                    return StatusCode(statusCode, statusAndTitle);
                }

                var count = _applicationManager.CountAllRelatedByMessageViewId(id, filter, monitorAgents);

                IList<Application> applications = new List<Application>();

                if (WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                {
                    applications = this._applicationManager.GetAllRelatedByMessageViewId(id, numberOfItems, page, filter, orderBy, monitorAgents).ToList();
                }

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, applications, new Pagination(count, page, numberOfItems), null);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Get Applications by Monitor View Id", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_Applications_RequestUri}', {MonitorViewsController_Applications_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.GetCategories - Required for Users, limits to Monitoring Agents with Messages where users have permission to Retrieve Message Data</para>
        /// <para>Retrieves Categories that are currently active in the specifed Monitor View</para>
        /// </summary>
        /// <param name="id">The identifier for the specific monitor view</param>
        /// <param name="numberOfItems">Number of items to retrieve. Set this to -1 to prevent pagination and retrieve all items</param>
        /// <param name="page">Set the page number for items to be retrieved, 1 is the first page</param>
        /// <param name="filter">Interesection/AND/intera filter for the objects retrieved from the server, only object that match this filter will be returned. The filter is not case sensitive</param>
        /// <param name="orderBy">An optional order by, default by name is used. Valid properties to Order by: Name</param>
        /// <param name="monitorAgents">Optional Id's of Monitoring Agents (separated with commas) to be used to filter categories</param>
        /// <returns>A list of Applications.</returns>
        /// <response code="200">Categories has been retrieved.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the Id provided does not match with a specific monitor view. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<Category>))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/Categories")]
        [ActionName("Categories")]
        [Authorize(Policy ="Authenticated")]
        [HttpGet]
        public ActionResult<ApiCollection> GetCategoriesByMonitorViewId(int id, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null, [FromQuery] int[] monitorAgents = null)
        {
            try
            {
                // Initialize array for control
                monitorAgents ??= [];

                var (statusCode, statusAndTitle, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccess(id);

                if (monitorView == null)
                {
                    return StatusCode(statusCode, statusAndTitle);
                }

                var count = _categoryManager.CountAllRelatedByMessageViewId(id, filter, monitorAgents);

                IList<Category> categories = new List<Category>();

                if (WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                {
                    categories = this._categoryManager.GetAllRelatedByMessageViewId(id, numberOfItems, page, filter, orderBy, monitorAgents).ToList();
                }

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, categories, new Pagination(count, page, numberOfItems), null);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Get Categories by Monitor View Id", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_Categories_RequestUri}', {MonitorViewsController_Categories_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }
        
        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.GetMonitorViews - Users can only retrieve Monitor Views where current user is a member of a role that is a member of a Monitor Views permission list.</para>
        /// <para>\Monitor\MonitorView.GetResources - Required for Users, users can only retrieve Integrations from Monitoring Agents that the user have permission on.</para>
        /// <para>Retrieves number of MonitorEvents by MonitorView for each day in specified range. If todate is missing, UTCNow will be used.</para>
        /// </summary>
        /// <param name="id">The identifier for a specific Monitor View</param>
        /// <param name="fromDate">A date to mark the beginning of time. Note that: Recommended format: yyyy-MM-ddTHH:mm:ss.000Z (It is the default producer for date &amp; time in JavaScript and this will then include timezone information. The aboves specified format is ISO 8601.) </param>
        /// <param name="toDate">A date to mark the end of time. Note that: Recommended format: yyyy-MM-ddTHH:mm:ss.000Z (It is the default producer for date &amp; time in JavaScript and this will then include timezone information. The aboves specified format is ISO 8601.)</param>
        /// <returns>A list of integers</returns>
        /// <response code="200">Integrations has been retrieved.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the id provided does not match with any monitor view. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<int>))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/MonitorEventsPerDay")]
        [ActionName("MonitorEventsPerDay")]
        [Authorize(Policy ="Authenticated")]
        [HttpGet]
        public ActionResult<ApiCollection> GetMonitorEventsPerDayByMonitorViewId(int id, DateTime fromDate, DateTime? toDate = null)
        {
            var (statusCode, statusAndTitle, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccess(id);
            if (monitorView == null)
            {
                return StatusCode(statusCode, statusAndTitle);
            }

            var integers = new List<Item>();

            toDate ??= DateTime.UtcNow;

            for (DateTime day = new(fromDate.Year, fromDate.Month, fromDate.Day); day < DateTimes.EndOf(toDate.Value); day = day.AddDays(1))
            {
                var numberOfMonitorEvents = _monitorEventManager.CountByMonitorView(monitorView, day.ToUniversalTime(), DateTimes.EndOf(day).ToUniversalTime());

                integers.Add(new Item() { Data = numberOfMonitorEvents });
            }

            var collection = new Collection()
            {
                Href = HttpContext.GetRequestUri(),
                Items = integers
            };

            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

            return Ok(apiCollection);
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.GetMonitorViews - Users can only retrieve Monitor Views where current user is a member of a role that is a member of a Monitor Views permission list.</para>
        /// <para>\Monitor\MonitorView.GetResources - Required for Users, users can only retrieve Integrations from Monitoring Agents that the user have permission on.</para>
        /// <para>Retrieves number of MonitorEvents by MonitorView for each week in specified range. If todate is missing, UTCNow will be used.</para>
        /// </summary>
        /// <param name="id">The identifier for a specific Monitor View</param>
        /// <param name="fromDate">A date to mark the beginning of time. Note that: Recommended format: yyyy-MM-ddTHH:mm:ss.000Z (It is the default producer for date &amp; time in JavaScript and this will then include timezone information. The aboves specified format is ISO 8601.) </param>
        /// <param name="toDate">A date to mark the end of time. Note that: Recommended format: yyyy-MM-ddTHH:mm:ss.000Z (It is the default producer for date &amp; time in JavaScript and this will then include timezone information. The aboves specified format is ISO 8601.)</param>
        /// <returns>A list of integers</returns>
        /// <response code="200">Integrations has been retrieved.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the id provided does not match with any monitor view. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<int>))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/MonitorEventsPerWeek")]
        [ActionName("MonitorEventsPerWeek")]
        [Authorize(Policy ="Authenticated")]
        [HttpGet]
        public ActionResult<ApiCollection> GetMonitorEventsPerWeekByMonitorViewId(int id, DateTime fromDate, DateTime? toDate = null)
        {
            var (statusCode, statusAndTitle, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccess(id);
            if (monitorView == null)
            {
                return StatusCode(statusCode, statusAndTitle);
            }

            var integers = new List<Item>();

            toDate ??= DateTime.UtcNow;

            for (var day = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day).AddDays(
                     0 - Convert.ToInt32(fromDate.DayOfWeek));
                 day < new DateTime(toDate.Value.Year, toDate.Value.Month, toDate.Value.Day).AddDays(
                     6 - Convert.ToInt32(toDate.Value.DayOfWeek));
                 day = day.AddDays(7))
            {
                var numberOfMonitorEvents = _monitorEventManager.CountByMonitorView(monitorView, day.ToUniversalTime(), DateTimes.EndOf(day.AddDays(6)).ToUniversalTime());

                integers.Add(new Item() { Data = numberOfMonitorEvents });
            }

            var collection = new Collection()
            {
                Href = HttpContext.GetRequestUri(),
                Items = integers
            };

            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

            return Ok(apiCollection);
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.GetMonitorViews - Users can only retrieve Monitor Views where current user is a member of a role that is a member of a Monitor Views permission list.</para>
        /// <para>\Monitor\MonitorView.GetResources - Required for Users, users can only retrieve Integrations from Monitoring Agents that the user have permission on.</para>
        /// <para>Retrieves number of MonitorEvents by MonitorView for each month in specified range. If todate is missing, UTCNow will be used.</para>
        /// </summary>
        /// <param name="id">The identifier for a specific Monitor View</param>
        /// <param name="fromDate">A date to mark the beginning of time. Note that: Recommended format: yyyy-MM-ddTHH:mm:ss.000Z (It is the default producer for date &amp; time in JavaScript and this will then include timezone information. The aboves specified format is ISO 8601.) </param>
        /// <param name="toDate">A date to mark the end of time. Note that: Recommended format: yyyy-MM-ddTHH:mm:ss.000Z (It is the default producer for date &amp; time in JavaScript and this will then include timezone information. The aboves specified format is ISO 8601.)</param>
        /// <returns>A list of integers</returns>
        /// <response code="200">Integrations has been retrieved.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the id provided does not match with any monitor view. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<int>))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/MonitorEventsPerMonth")]
        [ActionName("MonitorEventsPerMonth")]
        [Authorize(Policy ="Authenticated")]
        [HttpGet]
        public ActionResult<ApiCollection> GetMonitorEventsPerMonthByMonitorViewId(int id, DateTime fromDate, DateTime? toDate = null)
        {
            var (statusCode, statusAndTitle, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccess(id);
            if (monitorView == null)
            {
                return StatusCode(statusCode, statusAndTitle);
            }

            toDate ??= DateTime.UtcNow;

            var cacheKey = $"MonitorEventsPerMonth_{id}_{fromDate}_{toDate}";

            var collection = _cache.GetOrAdd(cacheKey, () =>
            {
                var integers = new List<Item>();

                for (var day = new DateTime(fromDate.Year, fromDate.Month, 1);
                     day < new DateTime(toDate.Value.Year, toDate.Value.Month, 1).AddMonths(1).AddDays(-1);
                     day = day.AddMonths(1))
                {
                    var numberOfMonitorEvents = _monitorEventManager.CountByMonitorView(
                        monitorView, day.ToUniversalTime(),
                        day.AddMonths(1).AddDays(-1).EndOf().ToUniversalTime());
                    integers.Add(new Item() { Data = numberOfMonitorEvents });
                }

                return new Collection()
                {
                    Href = HttpContext.GetRequestUri(),
                    Items = integers
                };
            }, DateTimeOffset.UtcNow.AddMinutes(10));

            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollectionFromCollection(
                HttpContext, collection);

            return Ok(apiCollection);
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.GetMonitorViews - Users can only retrieve Monitor Views where current user is a member of a role that is a member of a Monitor Views permission list.</para>
        /// <para>\Monitor\MonitorView.GetResources - Required for Users, users can only retrieve Integrations from Monitoring Agents that the user have permission on.</para>
        /// <para>Retrieves Integrations for the Monitor View</para>
        /// </summary>
        /// <param name="id">The view id of the monitor view in question</param>
        /// <returns>A list of Monitor Objects messages</returns>
        /// <response code="200">Integrations has been retrieved.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the id provided does not match with a specific monitor view. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<Integration>))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/Integrations")]
        [ActionName("Integrations")]
        [Authorize(Policy ="Authenticated")]
        [HttpGet]
        public ActionResult<ApiCollection> GetIntegrationsByMonitorViewId(int id)
        {
            var (statusCode, statusAndTitle, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccess(id);

            if (monitorView == null)
            {
                return StatusCode(statusCode, statusAndTitle);
            }

            var integrations = _integrationManager.GetAllActiveByMessageViewId(monitorView.MessageViewId.Value).ToList();

            var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, integrations, null);

            return Ok(apiCollection);
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.SearchMonitorViews - Users can only retrieve Monitor Views with identical Roles where current user is a member of a role in the list.</para>
        /// <para>Gets the Status Count for resources</para>
        /// </summary>
        /// <param name="id">The view id of the monitor view in question</param>        
        /// <returns>A list of integers</returns>
        /// <response code="200">Status count has been retrieved.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the id provided does not match with a specific monitor view. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<MonitorStatusCount>))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 404, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Route("{id:int}/StatusCount")]
        [HttpGet]
        [ActionName("StatusCount")]
        [Authorize(Policy ="Authenticated")]
        public ActionResult<ApiCollection> WidgetStatusByMessageView(int id)
        {
            try
            {
                var (statusCode, statusAndTitle, monitorView) = this._monitorViewService.GetMonitorViewIfUserHaveAccess(id);

                if (monitorView == null)
                {
                    return StatusCode(statusCode, statusAndTitle);
                }

                var collection = this._cache.GetOrAdd(
                    $"{StatusCountCacheKeyPrefix}{id}",
                    () => new Collection()
                    {
                        Items =
                        [
                            .. _resourceManager.GetAllStatusByMonitorViewId(id).GroupBy(i => i.StatusCode).Select(i => new Item { Data = new MonitorStatusCount() { StatusCode = i.Key, Count = i.Count() } }),
                        ],
                        Href = HttpContext.GetRequestUri()
                    },
                    DateTimeOffset.UtcNow.AddSeconds(10));

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Get Status Count by Monitor View Id", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_StatusCount_RequestUri}', {MonitorViewsController_StatusCount_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.SearchMonitorViews - Users can only retrieve Monitor Views with identical Roles where current user is a member of a role in the list.</para>
        /// <para>Gets the Status Count for resources</para>
        /// </summary>
        /// <returns>A list of integers</returns>
        /// <response code="200">Status count has been retrieved.</response>
        /// <response code="401">The caller does not have permission. Usually you need authenticate and neede a specific role.</response>
        /// <response code="404">This will be returned if the id provided does not match with a specific monitor view. Might be that the Monitor View just have been deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [HttpGet]
        [Route("StatusCountAll")]
        [ActionName("StatusCountAll")]
        [ProducesResponseType(statusCode: 200, type: typeof(IEnumerable<MonitorStatusCount>))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Authorize(Policy ="Authenticated")]
        public ActionResult<ApiCollection> WidgetStatus()
        {
            try
            {
                var collection = this._cache.GetOrAdd(
                    "StatusCountAll_" + Gallerel.WebAPICore.Helpers.Other.GetRoleIdList(_userService.GetCurrentUser()),
                    () => new Collection()
                    {
                        Items =
                        [
                            .. _monitorViewManager.GetAllStatusByRoles([.. _userService.GetCurrentUser().Roles]).GroupBy(i => i.StatusCode).Select(i => new Item { Data = new MonitorStatusCount() { StatusCode = i.Key, Count = i.Count() } }),
                        ],
                        Href = HttpContext.GetRequestUri()
                    },
                    DateTimeOffset.UtcNow.AddSeconds(10));

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Get Status Count for all Monitor Views", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_StatusCountAll_RequestUri}', {MonitorViewsController_StatusCountAll_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.GetStatusHistory - Users can only retrieve Status History from Monitor Views where current user is a member of a role that is a member of a Monitor Views permission list.</para>
        /// <para>Returns the latest status history of the Monitor Views the current user has access to</para>
        /// </summary>        
        /// <returns>The latest status histories</returns>
        /// <response code="200">The latest status histories, possibly an empty list.</response>
        /// <response code="400">Invalid arguments, reason is described in detailed response</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>        
        [HttpGet]
        [Route("StatusHistory/Latest")]
        [ProducesResponseType(statusCode: 200, type: typeof(bool))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 400, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetLatestStatusHistory()
        {
            try
            {
                List<Gallerel.Libraries.Model.Config.MonitorViewStatusHistory> monitoViewStatuses = _monitorViewManager.GetAllLatestStatusHistories(_userService.GetCurrentUser().Roles.GetUniqueItemIds().ToList());

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, monitoViewStatuses, new Pagination(monitoViewStatuses.Count, 1, monitoViewStatuses.Count), null);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Get Latest Monitor View Status Histories", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_GetLatestStatusHistory_RequestUri}', {MonitorViewsController_GetLatestStatusHistory_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }


        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.GetStatusHistory - Users can only retrieve Status History from Monitor Views where current user is a member of a role that is a member of a Monitor Views permission list.</para>
        /// <para>Returns the status history of the Monitor Views within a time span, defaults to the last 24 hours</para>
        /// </summary>        
        /// <returns>The status histories within the time span</returns>
        /// <response code="200">The status histories, possibly an empty list.</response>
        /// <response code="400">Invalid arguments, reason is described in detailed response</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>        
        [HttpGet]
        [Route("{id:int}/StatusHistory")]
        [Route("StatusHistory")]
        [ProducesResponseType(statusCode: 200, type: typeof(bool))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 400, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetStatusHistory(int? id = null, DateTime? from = null, DateTime? to = null, bool alwaysIncludePreviousAndNext = false)
        {
            try
            {
                // Default to the last 24 hours
                from ??= DateTime.UtcNow.AddHours(-24);
                to ??= DateTime.UtcNow;

                List<Gallerel.Libraries.Model.Config.MonitorViewStatusHistoryInTimeSpan> monitoViewStatuses = _monitorViewManager.GetStatusHistoriesBetweenTimes(_userService.GetCurrentUser().Roles.GetUniqueItemIds().ToList(), from, to, id, alwaysIncludePreviousAndNext);

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, monitoViewStatuses, new Pagination(monitoViewStatuses.Count, 1, monitoViewStatuses.Count), null);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not get latest monitor view status histories", ex);
                
                this._logger.LogError(ex, "Uri: '{MonitorViewsController_GetStatusHistory_RequestUri}', {MonitorViewsController_GetStatusHistory_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>\Monitor\MonitorView.SearchMonitorViews - Users can only retrieve Monitor Views where current user is a member of a role that is a member of a Monitor Views permission list.</para>
        /// <para>Returns the Monitor Views connected to an Alarm</para>
        /// </summary>        
        /// <returns>A list of Monitor Views</returns>
        /// <response code="200">The Monitor Views, possibly an empty list.</response>
        /// <response code="400">Invalid arguments, reason is described in detailed response</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>        
        [HttpGet]
        [Route("GetByAlarmId/{id:int}")]
        [ProducesResponseType(statusCode: 200, type: typeof(bool))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 400, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> GetByAlarmId(int id)
        {
            try
            {
                List<Gallerel.Libraries.Model.Config.MonitorView> monitorViews = _monitorViewManager.GetMonitorViewsLightByAlarm(new Gallerel.Libraries.Model.Config.Alarm() { AlarmId = id });

                if (!_userService.CurrentUserIsAdministrator())
                {
                    monitorViews = monitorViews.Where(mv => mv.MonitorViewId.HasValue && this._monitorViewService.GetMonitorViewIfUserHaveAccess(mv.MonitorViewId.Value).Item3 != null).ToList();
                }

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorViews, new Pagination(monitorViews.Count, 1, monitorViews.Count), null);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500, "Could not get list of monitor views by alarm id", ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_GetByAlarmId_RequestUri}', {MonitorViewsController_GetByAlarmId_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        /// <summary>
        /// <para>Mandatory permissions:</para>
        /// <para>Administrator.</para>
        /// <para>Check if a name is unique or not</para>
        /// </summary>
        /// <param name="name">The name to check consider</param>
        /// <param name="id">If an identity are given, this means that this section hare been called from an edit form</param>
        /// <returns></returns>
        /// <response code="200">IN-house time exist or not</response>
        /// <response code="400">Input error</response>
        /// <response code="401">The caller does not have permission.</response>
        /// <response code="404">The id provided does not match with the object to be edited. Might be that it was deleted.</response>
        /// <response code="500">An internal (unexpected) error ocurred. Please see logs for more information.</response>
        [HttpGet]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [ProducesResponseType(statusCode: 200, type: typeof(bool))]
        [ProducesResponseType(statusCode: 401, type: typeof(Error))]
        [ProducesResponseType(statusCode: 400, type: typeof(Error))]
        [ProducesResponseType(statusCode: 500, type: typeof(Error))]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                if (name == null || name.Length == 0)
                {
                    ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 400, title: "Name must be set");
                    return StatusCode(400, errorResponse);
                }

                bool isNameAvailable = false;
                
                if (id.HasValue)
                {
                    var monitorView = _monitorViewManager.GetById(id.Value);

                    if (monitorView == null)
                    {
                        ApiCollection notFundApiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 404, title: $"The provided Monitor View id '{id}' does not match with any of the existing Monitor View.");
                        return NotFound(notFundApiCollection);
                    }


                    if (string.Compare(monitorView.Name, name, true) == 0)
                    {
                        isNameAvailable = true;
                    }

                }

                if (!isNameAvailable)
                {
                   isNameAvailable = _monitorViewManager.IsNameAvailable(name);
                }

                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, isNameAvailable);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {

                ApiCollection errorResponse = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(statusCode: 500, title: "Could not get Check Unique name for Monitor View", exception: ex);

                this._logger.LogError(ex, "Uri: '{MonitorViewsController_IsNameAvailable_RequestUri}', {MonitorViewsController_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), errorResponse.GetErrorMessageForLog());

                return StatusCode(500, errorResponse);
            }
        }

        private void UpdateMonitorViewOnGet(MonitorView monitorView)
        {
            // BEGIN - Resolve DisplayFields for specified Monitor Views
            if (monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.TurnedOn)
            {
                monitorView.CustomizedColumns = _displayFieldManager.GetByMessageViewId(monitorView.MonitorViewId.Value);
            }
            else if (monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.UseDisplayFieldConfiguration)
            {
                monitorView.CustomizedColumnsDisplayFieldConfiguration = _displayFieldConfigurationManager.GetByMessageViewId(monitorView.MonitorViewId.Value);
            }

            //Get included resources
            monitorView.Resources = _resourceManager.GetAllIncludedByMessageViewId(monitorView.MessageViewId.Value);

            // Get excluded resources
            monitorView.ExcludedResources = _resourceManager.GetAllExcludedByMessageViewId(monitorView.MessageViewId.Value);

            // Get integrations
            monitorView.Integrations = _integrationManager.GetAllByMessageViewId(monitorView.MessageViewId.Value).ToList();

            //Get filtered resources
            monitorView.FilteredResources = _monitorViewManager.GetFilteredResourcesByMonitorViewId(monitorView.MessageViewId.Value);

            // Update perms
            UpdatePermissions(monitorView.MonitorViewId.Value, monitorView.Roles);
        }

        private void UpdatePermissions(int monitorViewId, List<Role> roles)
        {
            if (roles != null && roles.Count > 0)
            {
                var permissions = _permissionManager.GetByObject(Libraries.Model.Config.Permissions.PermissionObjectTypes.MonitorView, monitorViewId);

                foreach (var role in roles)
                {
                    role.Users = null;
                    role.Permissions = permissions.Where(p => p.RoleId == role.RoleId).ToList();
                }
            }
        }

        private int UnfilteredCount(int id, string filter, int? monitorAgentId, int? categoryId, int? applicationId, int statusCode, int totalNumberOfResources, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters)
        {
            // Only call CountAllByMessageViewId when filters actually differ from the total.
            // The Math.Max below guarantees the correct result — skipping this call is free performance.
            var count =
                string.IsNullOrEmpty(filter) && !monitorAgentId.HasValue && !categoryId.HasValue && !applicationId.HasValue && statusCode < 0 && (autoHealingStates == null || autoHealingStates.Count == 0) && (customMetaDataFilters == null || customMetaDataFilters.Count == 0)
                    ? totalNumberOfResources
                    : _resourceManager.CountAllByMessageViewId(id, "", null, null, null, -1, null, null);

            return Math.Max(count, totalNumberOfResources);
        }
        /// <summary>
        /// Load dynamic values
        /// </summary>
        /// <param name="monitorView"></param>
        /// <param name="resources"></param>
        /// <returns></returns>
        private async Task AddDynamicValuesAsync(MonitorView monitorView, List<Libraries.Model.Api.v4.LiveMonitor.LiveResource> resources)
        {
            if (monitorView.ShowCustomizedColumns != CustomizedColumsConfigurationType.TurnedOff)
            {
                var customizedColumns = new List<DisplayField>();

                if (monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.TurnedOn)
                {
                    customizedColumns = _displayFieldManager.GetByMessageViewId(monitorView.MonitorViewId.Value);
                }
                else if (monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.UseDisplayFieldConfiguration)
                {
                    customizedColumns = _displayFieldConfigurationManager.GetByMessageViewId(monitorView.MonitorViewId.Value).DisplayFields;
                }

                foreach (var customizedColumn in customizedColumns.Where(cc => cc.DisplayFieldType == DisplayFieldType.DynamicValue))
                {
                    var rdv = _resourceDynamicValueManager.GetById(customizedColumn.ResourceDynamicValue.ResourceDynamicValueId.Value);
                    if (rdv.Resources.Count > 0 || rdv.Categories.Count > 0 || rdv.Applications.Count > 0)
                    {
                        var groupedByMonitorAgent = resources.Where(r => r.StatusCode != Libraries.Model.Config.MonitorStatusCode.CriticalError).GroupBy(r => r.MonitorAgent, new MonitorAgent_Id_Comparer());
                    
                        var tasks = groupedByMonitorAgent.Select(group => 
                            PrepareAndExecuteAsync(customizedColumn, rdv, group.Key, group.ToList())
                        ).ToList();

                        await Task.WhenAll(tasks);
                    }
                }
            }
        }

        private async Task PrepareAndExecuteAsync(DisplayField customizedColumn, ResourceDynamicValue rdv, MonitorAgent source, List<Libraries.Model.Api.v4.LiveMonitor.LiveResource> liveResources)
        {
            int monitorAgentId = source.MonitorAgentId.Value;
            // Include soft-deleted agents
            source = _monitorAgentManager.GetById(monitorAgentId, includeDeleted: true);

            if (source is null || !source.AuthenticationEnabled)
            {
                _logger.LogDebug("Dynamic values of column '{MonitorViewsController_DynamicValues_Column}' skipped: Monitoring Agent {MonitorViewsController_DynamicValues_MonitorAgentId} is missing or not secured with authentication", customizedColumn.ResourceDynamicValue?.Name, monitorAgentId);
                return;
            }

            var dynamicValuesActionToBeExecuted = SetActionControlResources(rdv, liveResources);
            var actionControlResources = GetActionControlResources(dynamicValuesActionToBeExecuted);

            var rdvCacheKey = $"rdv_s{{0}}_a{{1}}_r{{2}}";
            var dynamicValuesForActionResources = new List<Gallerel.Libraries.Models.Generic.DynamicValues.Response.ResourceResponse>();

            foreach (var actionsToExecute in actionControlResources)
            {
                foreach (var resource in actionsToExecute.Value)
                {
                    var resourceDynamicCachedValue = _cache.Get<Gallerel.Libraries.Models.Generic.DynamicValues.Response.ResourceResponse>(string.Format(rdvCacheKey, source.MonitorAgentId, actionsToExecute.Key, resource.ResourceId));
                    if (resourceDynamicCachedValue != null)
                    {
                        dynamicValuesForActionResources.Add(resourceDynamicCachedValue);
                    }
                }
            }

            var repository = new Gallerel.Libraries.AspNetCore.Api.ApiConnectionManagerCore(_httpClientFactory, source.ServiceURL, source.AuthenticationKey);
            var response = await repository.PostAction("LoadDynamicValues", Newtonsoft.Json.JsonConvert.SerializeObject(dynamicValuesActionToBeExecuted));

            if (response.Exception == null)
            {
                var res = Newtonsoft.Json.JsonConvert.DeserializeObject<Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection>(response.Body);
                var dynamicValueResponse = res.ToObject<Gallerel.Libraries.Models.Generic.DynamicValues.Response.DynamicValueResponse>();
                
                foreach (var resource in liveResources)
                {
                    var resourceResponse = dynamicValueResponse.Resources.FirstOrDefault(r => r.ResourceId == resource.ResourceId.Value);

                    if (resourceResponse != null && !string.IsNullOrWhiteSpace(resourceResponse.Value))
                    {
                        if (resource.DynamicValuesCount is null)
                        {
                            resource.DynamicValuesCount = new List<Gallerel.Libraries.Model.Api.v4.LiveMonitor.LiveDynamicValuesCount>();
                        }

                        resource.DynamicValuesCount.Add(new Gallerel.Libraries.Model.Api.v4.LiveMonitor.LiveDynamicValuesCount() { ResourceDynamicValueId = customizedColumn.ResourceDynamicValue.ResourceDynamicValueId.Value, TotalNumberOfValues = 1 });

                        if (resource.DynamicValues is null)
                        {
                            resource.DynamicValues = [];
                        }

                        resource.DynamicValues.Add(new Gallerel.Libraries.Model.Api.v4.LiveMonitor.LiveDynamicValue() { ResourceDynamicValueId = customizedColumn.ResourceDynamicValue.ResourceDynamicValueId.Value, Value = resourceResponse.Value });
                    }
                }
            }
        }

        private static Gallerel.Libraries.Models.Generic.DynamicValues.Control.DynamicValueAction SetActionControlResources(ResourceDynamicValue rdv, List<Libraries.Model.Api.v4.LiveMonitor.LiveResource> liveResources)
        {
            var dynamicValueAction = new Gallerel.Libraries.Models.Generic.DynamicValues.Control.DynamicValueAction()
            {
                Applications = [],
                Categories = [],
                Resources = []
            };

            var resources = rdv.Resources.Intersect(liveResources, new Resource_Id_Comparer()).Cast<ControlDynamicValueResource>();
            if (resources.Count() > 0)
            {
                dynamicValueAction.Resources = resources.Select(r => new ControlResource()
                {
                    ResourceId = r.ResourceId.Value,
                    Name = r.Name,
                    Action = r.Action,
                    CategoryName = r.Category?.Name,
                    ApplicationName = r.Application?.Name
                }).ToList();
            }

            var lr = liveResources.Where(r => r.Category is not null);
            var categories = rdv.Categories.Intersect(lr.Select(r => new Category() { CategoryId = r.Category.CategoryId }), new Category_Id_Comparer()).Cast<ControlDynamicValueCategory>();
            if (categories.Count() > 0)
            {
                foreach (var category in categories)
                {
                    var controlCategory = new ControlCategory()
                    {
                        Action = category.Action,
                        Name = category.Name,
                        Resources = []
                    };
                    dynamicValueAction.Categories.Add(controlCategory);

                    controlCategory.Resources = [.. lr.Where(r => r.Category.CategoryId == category.CategoryId).Select(r => new ControlCategoryResource()
                    {
                        ResourceId = r.ResourceId.Value,
                        Name = r.Name,
                        ApplicationName = r.Application?.Name
                    })];
                }
            }

            var la = liveResources.Where(r => r.Application is not null);
            var applications = rdv.Applications.Intersect(la.Select(r => new Application() { ApplicationId = r.Application.ApplicationId }), new Application_Id_Comparer()).Cast<ControlDynamicValueApplication>();
            if (applications.Count() > 0)
            {
                foreach (var application in applications)
                {
                    var controlApplication = new ControlApplication()
                    {
                        Action = application.Action,
                        Name = application.Name,
                        Resources = []
                    };
                    dynamicValueAction.Applications.Add(controlApplication);

                    controlApplication.Resources = [.. la.Where(r => r.Application.ApplicationId == application.ApplicationId).Select(r => new ControlApplicationResource()
                    {
                        ResourceId = r.ResourceId.Value,
                        Name = r.Name,
                        CategoryName = r.Category?.Name
                    })];
                }
            }

            return dynamicValueAction;
        }


        private static Dictionary<string, List<ControlResource>> GetActionControlResources(DynamicValueAction dynamicValueAction)
        {
            var actionControlResources = new Dictionary<string, List<ControlResource>>();
            if (dynamicValueAction.Resources != null)
            {
                foreach (var resource in dynamicValueAction.Resources)
                {
                    if (!actionControlResources.ContainsKey(resource.Action))
                    {
                        actionControlResources.Add(resource.Action, []);
                    }

                    actionControlResources[resource.Action].Add(resource);
                }
            }

            if (dynamicValueAction.Categories != null)
            {
                foreach (var category in dynamicValueAction.Categories)
                {
                    if (!actionControlResources.ContainsKey(category.Action))
                    {
                        actionControlResources.Add(category.Action, []);
                    }

                    actionControlResources[category.Action].AddRange(category.Resources.Select(r => new ControlResource()
                        {
                            ResourceId = r.ResourceId,
                            ApplicationName = r.ApplicationName,
                            Name = r.Name,
                            CategoryName = category.Name
                        }));
                }
            }

            if (dynamicValueAction.Applications != null)
            {
                foreach (var application in dynamicValueAction.Applications)
                {
                    if (!actionControlResources.ContainsKey(application.Action))
                    {
                        actionControlResources.Add(application.Action, []);
                    }

                    actionControlResources[application.Action].AddRange(application.Resources.Select(r => new ControlResource()
                    {
                        ResourceId = r.ResourceId,
                        ApplicationName = application.Name,
                        Name = r.Name,
                        CategoryName = r.CategoryName
                    }));
                }
            }

            return actionControlResources;
        }
    }
}
