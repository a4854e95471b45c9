using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Api;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Api.v4;
using Gallerel.Libraries.Model.Api.v4.LiveMonitor;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Enums;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.DynamicValues.Control;
using Gallerel.Libraries.SecretManagement;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Constants;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Models.Generic.DynamicValues.Response;
using Gallerel.WebAPICore.Attributes;
using Gallerel.WebAPICore.Controllers.ApiControllers.v6;
using Gallerel.WebAPICore.Extensions;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Models.ConfigLight;
using Gallerel.WebApiCore.Models.JsonConverterOutput;
using Gallerel.WebAPICore.Services;
using ResourceManager = Gallerel.Libraries.Core.ResourceManager;
using ResourceTypeExtension = Gallerel.Libraries.Model.Config.Enums.Extensions.ResourceTypeExtension;

namespace Gallerel.WebApiCore.ApiControllers;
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
    private readonly ArticleTagManager _articleTagManager;
    private readonly CategoryManager _categoryManager;
    private readonly Libraries.Core.StylesheetManager _stylesheetManager;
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
    private readonly Libraries.Authorization.Services.UserService _userService;
    private readonly CacheService _cacheService;
    private readonly MonitorViewService _monitorViewService;
    private readonly CustomMetaDataService _customMetaDataService;
    private readonly PermissionsService _permissionsService;


    public MonitorViewsController(ILogger<MonitorViewsController> logger,
        IAppCache cache,
        IHttpClientFactory httpClientFactory,
        MonitorViewManager monitorViewManager,
        PermissionManager permissionManager,
        MonitorEventManager monitorEventManager,
        IntegrationManager integrationManager,
        ArticleTagManager articleTagManager,
        CategoryManager categoryManager,
        Libraries.Core.StylesheetManager stylesheetManager,
        AlarmManager alarmManager,
        ApplicationManager applicationManager,
        Libraries.Core.DisplayFieldManager displayFieldManager,
        MathematicalOperatorsManager mathematicalOperatorsManager,
        ResourceManager resourceManager,
        AutoHealingManager autoHealingManager,
        Libraries.Core.DisplayFieldConfigurationManager displayFieldConfigurationManager,
        MonitorAgentManager monitorAgentManager,
        ResourceDynamicValueManager resourceDynamicValueManager,
        RoleManager roleManager,
        Libraries.Authorization.Services.UserService userService,
        CacheService cacheService,
        MonitorViewService monitorViewService,
        CustomMetaDataService customMetaDataService,
        PermissionsService permissionsService)
    {
        _logger = logger;
        _cache = cache;
        _httpClientFactory = httpClientFactory;
        _monitorViewManager = monitorViewManager;
        _permissionManager = permissionManager;
        _monitorEventManager = monitorEventManager;
        _integrationManager = integrationManager;
        _articleTagManager = articleTagManager;
        _categoryManager = categoryManager;
        _stylesheetManager = stylesheetManager;
        _alarmManager = alarmManager;
        _applicationManager = applicationManager;
        _displayFieldManager = displayFieldManager;
        _mathematicalOperatorsManager = mathematicalOperatorsManager;
        _resourceManager = resourceManager;
        _autoHealingManager = autoHealingManager;
        _displayFieldConfigurationManager = displayFieldConfigurationManager;
        _monitorAgentManager = monitorAgentManager;
        _resourceDynamicValueManager = resourceDynamicValueManager;
        _roleManager = roleManager;
        _userService = userService;
        _cacheService = cacheService;
        _monitorViewService = monitorViewService;
        _customMetaDataService = customMetaDataService;
        _permissionsService = permissionsService;
    }

    /// <summary>
    ///     Retrieves a paginated collection of Monitor Views. Pagination is reflected in the HTTP header of the response
    ///     according to JSON collection standard.
    /// </summary>
    /// <remarks>
    ///     This endpoint supports filtering, sorting, and pagination. Results are controlled by access rights and can be
    ///     filtered by role if needed.
    /// </remarks>
    [ProducesResponseType(200, Type = typeof(IEnumerable<MonitorView>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("")]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", int? statusCode = null, int? integrationId = null, string tagIds = null, bool byRole = false, string orderBy = null, bool basicModel = true, bool includeIntegrations = false)
    {
        try
        {
            var cacheKey = $"{includeDeleted}_{numberOfItems}_{page}_{filter}_{statusCode}_{integrationId}_{tagIds}_{byRole}_{orderBy}_{basicModel}_{(_userService.CurrentUserIsAdministrator() && !byRole ? String.Empty : Helpers.Other.GetRoleIdList(_userService.GetCurrentUser()))}_{includeIntegrations}";
            var (collection, unfilteredNumberOfItems) = _cache.GetOrAdd($"MonitorViews_List_{cacheKey}", () =>
            {
                List<int> integrationIds = null;

                if (integrationId != null)
                {
                    integrationIds = new List<int> { integrationId.Value };
                }

                List<int> statusCodes = null;
                if (statusCode != null)
                {
                    statusCodes = new List<int> { statusCode.Value };
                }

                var tags = Helpers.Other.GetIntListFromString(tagIds);
                IList<MonitorView> monitorViews = new List<MonitorView>();
                var totalNumberOfMonitorViews = 0;
                var filteredNumberOfMonitorViews = 0;
                if (_userService.CurrentUserIsAdministrator() && !byRole)
                {
                    totalNumberOfMonitorViews = !includeDeleted.HasValue || !includeDeleted.Value ? _monitorViewManager.CountAllActive() : _monitorViewManager.CountAll();

                    filteredNumberOfMonitorViews = includeDeleted.HasValue && includeDeleted.Value ? _monitorViewManager.CountAll(filter, statusCode, integrationId, tags) : _monitorViewManager.CountAllActive(filter, statusCode, integrationId, tags);

                    if (ValidationHelper.ValidPaginationGetAll(filteredNumberOfMonitorViews, numberOfItems, page))
                    {
                        if (includeDeleted.HasValue && includeDeleted.Value)
                        {
                            monitorViews = basicModel ? _monitorViewManager.GetAllLight(numberOfItems, page, filter, statusCode, integrationId, orderBy, tags) : _monitorViewManager.GetAll(numberOfItems, page, filter, statusCode, integrationId, orderBy, tags);
                        }
                        else
                        {
                            monitorViews = basicModel ? _monitorViewManager.GetAllLightActive(numberOfItems, page, filter, statusCode, integrationId, orderBy, tags) : _monitorViewManager.GetAllActive(numberOfItems, page, filter, statusCode, integrationId, orderBy, tags);
                        }
                    }
                }
                else
                {
                    totalNumberOfMonitorViews = _monitorViewManager.CountByRoles(false, _userService.GetCurrentUser().Roles.ToList());

                    filteredNumberOfMonitorViews = _monitorViewManager.CountByRoles(false, _userService.GetCurrentUser().Roles.ToList(), filter, statusCodes, integrationIds, tags);

                    if (ValidationHelper.ValidPaginationGetAll(filteredNumberOfMonitorViews, numberOfItems, page))
                    {
                        monitorViews = _monitorViewManager.GetMonitorViewsLightByRoles(false, _userService.GetCurrentUser().Roles.ToList(), numberOfItems, page, filter, statusCodes, integrationIds, orderBy, tags);
                        Helpers.Other.IncludeTagsInMessageViews(monitorViews, _articleTagManager);
                    }
                }

                if (includeIntegrations)
                {
                    foreach (var monitorView in monitorViews)
                    {
                        monitorView.Integrations = _integrationManager.GetAllActiveByMessageViewId(monitorView.MonitorViewId!.Value).ToList();
                    }
                }

                var collection = new Collection
                                 {
                                     Items = monitorViews.Select(i => new Item { Data = i, Href = ApiCollectionHelper.GetHrefForItem(i, HttpContext) })
                                                         .ToList(),
                                     Href = HttpContext.GetRequestUri(),
                                     Pagination = new Pagination(filteredNumberOfMonitorViews, page, numberOfItems)
                                 };

                return (collection, new Dictionary<string, string>
                                    {
                                        { "X-Unfiltered-Number-Of-Items", totalNumberOfMonitorViews.ToString() }
                                    });
            }, DateTimeOffset.UtcNow.AddSeconds(10));


            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection, unfilteredNumberOfItems);

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "List Monitor Views", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_List_RequestUri}', {MonitorViewsController_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }


    /// <summary>
    ///     Retrieves a Monitor View by its unique identifier, including all related data such as resources, roles,
    ///     permissions, integrations, tags, and continuous monitoring data if defined.
    /// </summary>
    /// <param name="id">The unique identifier of the Monitor View.</param>
    /// <response code="200">Returns the requested Monitor View.</response>
    /// <response code="400">If the Monitor View ID is invalid.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="404">No Monitor View was found with the specified ID.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(MonitorView))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpGet]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> Get(int id)
    {
        try
        {
            var (statusCode, description, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(id);

            if (monitorView == null)
            {
                return StatusCode(statusCode, description);
            }

            UpdateMonitorViewOnGet(monitorView);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorView);

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Get Monitor View", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_Get_RequestUri}', {MonitorViewsController_Get_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Adds a new Monitor View after validating input and checking for duplicates.
    /// </summary>
    /// <param name="data">The Monitor View model to be created.</param>
    /// <response code="201">Returns the newly created Monitor View.</response>
    /// <response code="400">Returns validation errors if the input is invalid or the name is not unique.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(201, Type = typeof(MonitorView))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("")]
    [HttpPost]
    [ActionName("Add")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Add(MonitorView data, Guid? correlationId, [FromServices] SecretManager _secretManager)
    {
        try
        {
            var cid = correlationId ?? SequentialGuid.NewSequentialGuid();
            var errors = ValidationHelper.ValidateItem(data);

            if (!_monitorViewManager.IsNameAvailable(data.Name))
            {
                errors.Add(new Error { Title = "Monitor View name", Message = "Monitor View name already in use on another Monitor View" });
            }

            if (errors.Count > 0)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Add Monitor View. Input error(s)", errors);

                return BadRequest(apiCollection);
            }

            // Clean removed ids
            if (data.Resources != null && data.ExcludedResources != null)
            {
                data.Resources = data.Resources.Except(data.ExcludedResources, new Resource_Id_Comparer()).Cast<Resource>().ToList();
            }

            if (data.Roles == null)
            {
                data.Roles = _permissionsService.GetDefaultRolesInViews(PermissionObjectTypes.MonitorView);
            }

            Helpers.Other.SaveAndUpdateTags(data.Tags, cid, _articleTagManager);

            var monitorView = _monitorViewManager.Save(data, cid);
            UpdateMonitorViewOnGet(monitorView);

            var apiCollectionItem = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorView);
            return Created(apiCollectionItem.Collection!.Href, apiCollectionItem);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Add Monitor View", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_Add_RequestUri}', {MonitorViewsController_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Duplicates an existing Monitor View by ID and assigns a new name. The new View is saved as a fresh entity with
    ///     cleared IDs and updated permissions if applicable.
    /// </summary>
    /// <param name="id">The ID of the Monitor View to duplicate.</param>
    /// <param name="data">The new name for the duplicated Monitor View.</param>
    /// <param name="correlationId">Optional correlation ID for tracking duplication process.</param>
    /// <response code="201">Returns the newly created (duplicated) Monitor View.</response>
    /// <response code="400">If the new name already exists in the system.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(201, Type = typeof(MonitorView))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Duplicate")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Duplicate(int id, ItemName data, Guid? correlationId = null)
    {
        try
        {
            var errors = ValidationHelper.ValidateItem(data);

            if (!_monitorViewManager.IsNameAvailable(data.Name))
            {
                errors.Add(new Error { Title = "Monitor View name", Message = "The Monitor View name is already in use" });
            }

            if (errors.Count > 0)
            {
                var apiCollectionInputErrors = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Duplicate Monitor View. Input error(s)", errors);
                return BadRequest(apiCollectionInputErrors);
            }

            var monitorView = JsonConvert.DeserializeObject<MonitorView>(JsonConvert.SerializeObject(_monitorViewManager.GetById(id)));
            UpdateMonitorViewOnGet(monitorView);

            monitorView.Name = data.Name;
            monitorView.MonitorViewId = null;
            if (monitorView.Roles != null)
            {
                foreach (var role in monitorView.Roles)
                {
                    role.Permissions.PermissionsClearIdOnDuplicate();
                }
            }

            monitorView = _monitorViewManager.Save(monitorView, correlationId ?? SequentialGuid.NewSequentialGuid());
            UpdateMonitorViewOnGet(monitorView);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorView);
            return Created(apiCollection.Collection!.Href, apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Duplicate Monitor View", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_Duplicate_RequestUri}', {MonitorViewsController_Duplicate_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Edits an existing Monitor View based on the provided ID and updated data. Validates input, checks for naming
    ///     conflicts, and returns the updated object.
    /// </summary>
    /// <param name="id">The ID of the Monitor View to update.</param>
    /// <param name="data">The updated Monitor View data.</param>
    /// <response code="200">Returns the updated Monitor View.</response>
    /// <response code="400">If validation fails or the name conflicts with another Monitor View.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="404">If the Monitor View with the specified ID does not exist.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(MonitorView))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpPut]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Edit(int id, MonitorView data, [FromServices] SecretManager _secretManager)
    {
        try
        {
            var cid = SequentialGuid.NewSequentialGuid();
            var dataDb = _monitorViewManager.GetById(id);
            data.MessageViewId = id;

            var errors = ValidationHelper.ValidateItem(data);

            if (string.Compare(dataDb.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) != 0 && !_monitorViewManager.IsNameAvailable(data.Name))
            {
                errors.Add(new Error { Title = "Message Type name", Message = "Message Type name already in use on another Message Type" });
            }

            if (errors.Count > 0)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Edit Monitor View. Input error(s)", errors);

                return BadRequest(apiCollection);
            }

            // Clean removed ids
            if (data.Resources != null && data.ExcludedResources != null)
            {
                data.Resources = data.Resources!.Except(data.ExcludedResources, new Resource_Id_Comparer()).Cast<Resource>().ToList();
            }

            Helpers.Other.SaveAndUpdateTags(data.Tags, cid, _articleTagManager);


            dataDb = _monitorViewManager.Save(data, cid);
            UpdateMonitorViewOnGet(dataDb);

            _cache.Invalidate("MonitorViews_List_");
            _cache.Invalidate("LogViewManager_GetLogViewIfUserHaveAccess_LV");

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, dataDb);
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Unable to edit Monitor View with Id: {id}", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_Edit_RequestUri}', {MonitorViewsController_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Restores a previously soft-deleted Monitor View by its ID.
    /// </summary>
    /// <param name="id">The ID of the Monitor View to restore.</param>
    /// <response code="200">Returns a success message after restoring the Monitor View.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Restore")]
    [HttpPut]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Restore(int id)
    {
        try
        {
            var cid = SequentialGuid.NewSequentialGuid();
            _monitorViewManager.Restore(new MonitorView { MessageViewId = id }, cid);

            _cache.Invalidate("MonitorViews_List_");
            _cache.Invalidate("LogViewManager_GetLogViewIfUserHaveAccess_LV");

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restored.ToString());
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to restore Monitor View {id}", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_Restore_RequestUri}', {MonitorViewsController_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Marks a Monitor View as deleted by its ID.
    /// </summary>
    /// <param name="id">The ID of the Monitor View to delete.</param>
    /// <response code="200">Returns a success message after deleting the Monitor View.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpDelete]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Delete(int id)
    {
        try
        {
            var cid = SequentialGuid.NewSequentialGuid();

            _monitorViewManager.Delete(new MonitorView { MessageViewId = id }, cid);

            _cache.Invalidate("MonitorViews_List_");
            _cache.Invalidate("LogViewManager_GetLogViewIfUserHaveAccess_LV");

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());
            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to delete Monitor View {id}", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_Delete_RequestUri}', {MonitorViewsController_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }


    /// <summary>
    ///     Retrieves the roles associated with a specific Monitor View.
    /// </summary>
    /// <param name="id">The ID of the Monitor View.</param>
    /// <response code="200">Returns a list of roles associated with the specified Monitor View.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="404">No Monitor View found with the specified ID.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<Role>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Roles")]
    [HttpGet]
    [ActionName("Roles")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> GetRoles(int id)
    {
        try
        {
            var (statusCode, description, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(id);

            if (monitorView == null)
            {
                return StatusCode(statusCode, description);
            }

            var roles = _roleManager.GetAllByMessageViewId(id).ToList();

            UpdatePermissions(id, roles);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, roles);

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Get Roles in Monitor View", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_Roles_RequestUri}', {MonitorViewsController_Roles_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Retrieves a collection of DisplayFields by Monitor View id. Optionally filters on name match and DisplayFieldType.
    /// </summary>
    /// <param name="id">The ID of the Monitor View to get fields for.</param>
    /// <param name="filter">Optional filter to match against DisplayResourceDetail names.</param>
    /// <param name="displayFieldType">Optional filter by display field type.</param>
    /// <response code="200">Returns a collection of DisplayFields matching the criteria.</response>
    /// <response code="400">If the input parameters are invalid.</response>
    /// <response code="401">If not authorized to access the resource.</response>
    /// <response code="404">If no Monitor View with the specified ID is found.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [WebApiCustomContractResolver]
    [ProducesResponseType(200, Type = typeof(DisplayField))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Fields")]
    [Authorize(Policy = "Authenticated")]
    [HttpGet]
    public ActionResult<ApiCollection> GetFieldsByMonitorViewId(int id, string? filter = null, DisplayFieldType? displayFieldType = null)
    {
        try
        {
            var (statusCode, description, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(id);

            if (monitorView == null)
            {
                return StatusCode(statusCode, description);
            }

            var customizedColumns = new List<DisplayField>();
            var columns = _displayFieldManager.GetAll(-1, -1, null, new List<DisplayFieldType> { DisplayFieldType.Resource });
            var mathematicalOperators = _mathematicalOperatorsManager.GetAll();

            customizedColumns.AddRange(columns);

            // Unique
            customizedColumns = customizedColumns.Distinct(new DisplayField_Id_Comparer()).OrderBy(r => r.ResourceDetail!.DisplayName).ToList();

            var result = new List<DisplayField>();

            List<string> operatorsForStatusCode = ["=", "<>", "In", "Not In"];

            foreach (var df in customizedColumns)
            {
                if (displayFieldType == null || df.DisplayFieldType == displayFieldType.Value)
                {
                    if (df.DisplayFieldType == DisplayFieldType.Resource)
                    {
                        if (!df.ResourceDetail!.IsDeleted)
                        {
                            if (string.IsNullOrWhiteSpace(filter) || df.ResourceDetail!.DisplayName!.IndexOf(filter, StringComparison.CurrentCultureIgnoreCase) >= 0)
                            {
                                var dataType = df.ResourceDetail.GetKnownSearchFieldDataType();

                                if (df.ResourceDetail.Name == "StatusCode")
                                {
                                    df.ResourceDetail.MathematicalOperators = mathematicalOperators.Where(mo => mo.SearchFieldDataTypeId == (int)dataType && operatorsForStatusCode.Any(o => string.Compare(o, mo.DisplayName) == 0)).ToList();
                                }
                                else
                                {
                                    df.ResourceDetail.MathematicalOperators = mathematicalOperators.Where(mo => mo.SearchFieldDataTypeId == (int)dataType).ToList();
                                }

                                df.ResourceDetail.SearchFieldDataType = new SearchFieldDataType { SearchFieldDataTypeId = (int)dataType };

                                result.Add(df);
                            }
                        }
                    }
                }
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result.Select(df => new Api_DisplayField(df)).ToList(), new Pagination(result.Count, -1, -1));

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Get Fields in Monitor View", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_Fields_RequestUri}', {MonitorViewsController_Fields_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }


    /// <summary>
    ///     Excludes a resource from the specified Monitor View and removes it if currently included. If already excluded,
    ///     updates exclusion metadata.
    /// </summary>
    /// <param name="id">The ID of the Monitor View.</param>
    /// <param name="data">The resource-to-exclude model containing resource ID and optional note/date.</param>
    /// <response code="200">Resource successfully excluded from the Monitor View.</response>
    /// <response code="401">If the client is not authorized to modify this Monitor View.</response>
    /// <response code="404">If the Monitor View or Resource does not exist.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/ExcludeResource")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> ExcludeResource(int id, [FromBody] ResourceExcludedLight data)
    {
        try
        {
            var monitorView = _monitorViewManager.GetById(id);

            if (monitorView == null)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. Exclude Resource in Monitor View, the provided Monitor View id '{id}' does not match with any of the existing Monitor Views");
                return NotFound(apiCollection);
            }

            var resource = _resourceManager.GetById(data.ResourceId);

            if (resource == null)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. Exclude Resource in Monitor View, the provided Resource id '{data.ResourceId}' does not match with any of the existing Resources");
                return NotFound(apiCollection);
            }

            // Remove from included if currently included in View. Prepared for "ON ADD" and remove from already excluded resources in View.
            var resourcesIncluded = _resourceManager.GetAllIncludedByMessageViewId(id);

            if (resourcesIncluded != null && resourcesIncluded.Any(r => r.ResourceId!.Value == data.ResourceId))
            {
                _monitorViewManager.DeleteResource(id, data.ResourceId);
            }

            var resourceExcluded = new ResourceExcluded { ResourceId = data.ResourceId, ExcludeNote = data.ExcludeNote, ExcludeUntilDateTime = data.ExcludeUntilDateTime };

            _monitorViewManager.ExcludeResource(id, resourceExcluded);

            var apiCollectionOk = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());
            return Ok(apiCollectionOk);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Exclude Resource in Monitor View", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_ExcludeResource_RequestUri}', {MonitorViewsController_ExcludeResource_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }


    /// <summary>
    ///     Retrieves all included Resources by Monitor View ID with comprehensive pagination and filtering. This is used in
    ///     Live Monitor.
    /// </summary>
    /// <param name="id">The ID of the Monitor View.</param>
    /// <param name="numberOfItems">Number of items per page.</param>
    /// <param name="page">Page number for pagination.</param>
    /// <param name="filter">Text filter for resource results.</param>
    /// <response code="200">Returns the Resources associated with the Monitor View.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="404">No Monitor View found with the specified ID.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<LiveResource>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Resources")]
    [HttpGet]
    [ActionName("Resources")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetResourcesByMonitorViewId(int id, int numberOfItems = 25, int page = 1, string? filter = "", int? monitorAgentId = null, int? categoryId = null, int? applicationId = null, int statusCode = -1, string orderBy = null, string? autoHealingStates = null,
        string? customMetaDataFiltersJson = null)
    {
        try
        {
            var (accessStatusCode, description, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(id);

            if (monitorView == null)
            {
                return StatusCode(accessStatusCode, description);
            }

            var customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

            var cacheKey = $"{id}_{numberOfItems}_{page}_{filter}_{monitorAgentId}_{categoryId}_{applicationId}_{statusCode}_{orderBy}_{autoHealingStates}_{_cacheService.ToStringForCache(customMetaDataFilters)}";

            var (collection, unfilteredCollectionItems) = _cache.GetOrAdd($"GetResourcesByMonitorViewId_{cacheKey}", () =>
            {
                var autoHealingStatesForFilter = Helpers.Other.GetIntListFromString(autoHealingStates)?.Select(i => (AutoHealingState)i).ToList();

                // Count with filtering
                var totalNumberOfResources = _resourceManager.CountAllByMessageViewId(id, filter, monitorAgentId, categoryId, applicationId, statusCode, autoHealingStatesForFilter, customMetaDataFilters);

                var unfilteredCollectionItems = UnfilteredCount(id, filter, monitorAgentId, categoryId, applicationId, statusCode, totalNumberOfResources, autoHealingStatesForFilter, customMetaDataFilters);

                var resources = new List<LiveResource>();
                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfResources, numberOfItems, page))
                {
                    // Get and include state for all items

                    resources = _resourceManager.GetAllByMessageViewId(id, numberOfItems, page, filter, monitorAgentId, categoryId, applicationId, statusCode, orderBy, autoHealingStatesForFilter, customMetaDataFilters).Select(r => new LiveResource(r)).ToList();
                }

                AddDynamicValues(monitorView, resources);

                var tempCollection = new Collection
                                     {
                                         Items = resources.Select(i => new Item { Data = i, Href = ApiCollectionHelper.GetHrefForItem(i, HttpContext) })
                                                          .ToList(),
                                         Href = HttpContext.GetRequestUri(),
                                         Pagination = new Pagination(totalNumberOfResources, page, numberOfItems)
                                     };

                Dictionary<string, string> headerDictionary = new()
                                                              {
                                                                  { "X-Unfiltered-Number-Of-Items", unfilteredCollectionItems.ToString() },
                                                                  {
                                                                      "X-Number-Of-AutoHealings", _autoHealingManager.CountByResource(false, filter, statusCode == -1 ? null : [(MonitorStatusCode)statusCode], monitorAgentId != null ? [monitorAgentId.Value] : null,
                                                                              categoryId != null ? [categoryId.Value] : null, applicationId != null ? [applicationId.Value] : null, autoHealingStatesForFilter,
                                                                              [id])
                                                                          .ToString()
                                                                  }
                                                              };

                return (tempCollection, headerDictionary);
            }, DateTimeOffset.UtcNow.AddSeconds(10));

            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection, unfilteredCollectionItems);

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Get Resources by Monitor View Id", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_Resources_RequestUri}', {MonitorViewsController_Resources_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Retrieves all Monitor Views assigned to a specific Monitor Agent by the Monitor Agent's ID.
    /// </summary>
    /// <remarks>
    ///     This endpoint supports filtering, sorting, and pagination. Results are controlled by access rights and can
    ///     include deleted items if specified.
    /// </remarks>
    /// <param name="id">The ID of the Monitor Agent.</param>
    /// <param name="includeDeleted">Whether to include deleted Monitor Views in the results.</param>
    /// <param name="numberOfItems">Number of items per page.</param>
    /// <param name="page">Page number for pagination.</param>
    /// <param name="filter">Filters by Monitor View Name or Description.</param>
    /// <param name="orderBy">Sort order for the result.</param>
    /// <response code="200">Returns a list of Monitor Views assigned to the specified Monitor Agent.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="404">No Monitor View found with the specified ID.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<LiveResource>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("GetByMonitorAgent/{id:int}")]
    [HttpGet]
    [ActionName("GetByMonitorAgent")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetByMonitorAgentId(int id, bool includeDeleted = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
    {
        try
        {
            var result = _monitorViewManager.CountAllByMonitorAgentId(id, includeDeleted, filter);
            var unfilteredNumberOfItems = !includeDeleted && string.IsNullOrEmpty(filter) ? result : _monitorViewManager.CountAllByMonitorAgentId(id, false, "");
            unfilteredNumberOfItems = Math.Max(unfilteredNumberOfItems, result);
            var monitorViews = new List<MonitorView>();

            if (ValidationHelper.ValidPaginationGetAll(result, numberOfItems, page))
            {
                monitorViews = _monitorViewManager.GetAllByMonitorAgentId(id, includeDeleted, numberOfItems, page, filter, orderBy).ToList();
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorViews, new Pagination(result, page, numberOfItems),
                new Dictionary<string, string>
                {
                    { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() }
                });

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Get Monitor Views by Monitor Agent Id", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_GetByMonitorAgentId_RequestUri}', {MonitorViewsController_GetByMonitorAgentId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Retrieves all external monitoring agents assigned to a specific Monitor View.
    /// </summary>
    /// <param name="id">The ID of the Monitor View.</param>
    /// <param name="numberOfItems">Number of items per page (default is 25).</param>
    /// <param name="page">Page number for pagination (default is 1).</param>
    /// <param name="filter">Filter by monitoring agent name (optional).</param>
    /// <param name="orderBy">Field to order results by (optional).</param>
    /// <response code="200">Returns a collection of monitoring agents.</response>
    /// <response code="401">If not authorized to access the resource.</response>
    /// <response code="404">If no Monitor View with the given ID is found.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<MonitorAgent>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/MonitorAgents")]
    [HttpGet]
    [ActionName("MonitorAgents")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetMonitorAgentsByMonitorViewId(int id, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
    {
        try
        {
            var (statusCode, description, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(id);

            if (monitorView == null)
            {
                return StatusCode(statusCode, description);
            }

            var result = _monitorAgentManager.CountAllByMessageViewId(id, filter);

            var monitorAgents = new List<MonitorAgent>();

            if (ValidationHelper.ValidPaginationGetAll(result, numberOfItems, page))
            {
                monitorAgents = _monitorAgentManager.GetAllByMessageViewId(id, numberOfItems, page, filter, orderBy).ToList();
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorAgents, new Pagination(result, page, numberOfItems));

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Get Monitoring Agents by Monitor View Id", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_MonitorAgents_RequestUri}', {MonitorViewsController_MonitorAgents_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Get all Applications By Monitor View Id with comprehensive pagination and filtering.
    /// </summary>
    /// <param name="id">The ID of the Monitor View.</param>
    /// <param name="numberOfItems">Number of items per page.</param>
    /// <param name="page">Page number for pagination.</param>
    /// <param name="filter">Text filter for application results.</param>
    /// <param name="monitorAgents">Filter for Monitor Agent IDs.</param>
    /// <response code="200">Returns the Applications associated with the Monitor View.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="404">No Monitor View found with the specified ID.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<Application>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Applications")]
    [HttpGet]
    [ActionName("Applications")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetApplicationsByMonitorViewId(int id, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null, [FromQuery] int[]? monitorAgents = null)
    {
        try
        {
            monitorAgents ??= [];

            var (statusCode, description, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(id);

            if (monitorView == null)
            {
                return StatusCode(statusCode, description);
            }

            var result = _applicationManager.CountAllRelatedByMessageViewId(id, filter, monitorAgents);

            var applications = new List<Application>();

            if (ValidationHelper.ValidPaginationGetAll(result, numberOfItems, page))
            {
                applications = _applicationManager.GetAllRelatedByMessageViewId(id, numberOfItems, page, filter, orderBy, monitorAgents).ToList();
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, applications, new Pagination(result, page, numberOfItems));

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Get Applications by Monitor View Id", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_Applications_RequestUri}', {MonitorViewsController_Applications_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Get all Categories By Monitor View Id with comprehensive pagination and filtering.
    /// </summary>
    /// <param name="id">The ID of the Monitor View.</param>
    /// <param name="numberOfItems">Number of items per page.</param>
    /// <param name="page">Page number for pagination.</param>
    /// <param name="filter">Text filter for category results.</param>
    /// <param name="monitorAgents">Filter for Monitor Agent IDs.</param>
    /// <response code="200">Returns the Categories associated with the Monitor View.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="404">No Monitor View found with the specified ID.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<Category>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Categories")]
    [HttpGet]
    [ActionName("Categories")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetCategoriesByMonitorViewId(int id, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null, [FromQuery] int[]? monitorAgents = null)
    {
        try
        {
            monitorAgents ??= [];

            var (statusCode, description, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(id);

            if (monitorView == null)
            {
                return StatusCode(statusCode, description);
            }

            var result = _categoryManager.CountAllRelatedByMessageViewId(id, filter, monitorAgents);

            var categories = new List<Category>();

            if (ValidationHelper.ValidPaginationGetAll(result, numberOfItems, page))
            {
                categories = _categoryManager.GetAllRelatedByMessageViewId(id, numberOfItems, page, filter, orderBy, monitorAgents).ToList();
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, categories, new Pagination(result, page, numberOfItems));

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Get Categories by Monitor View Id", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_Categories_RequestUri}', {MonitorViewsController_Categories_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }


    /// <summary>
    ///     Retrieves the number of monitor events per day for a Monitor View.
    /// </summary>
    /// <param name="id">The ID of the Monitor View.</param>
    /// <param name="fromDate">The start date of the period.</param>
    /// <param name="toDate">The end date of the period. If null, defaults to now.</param>
    /// <response code="200">Returns a collection of daily event counts.</response>
    /// <response code="401">If not authorized to access the resource.</response>
    /// <response code="404">If not found.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<int>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/MonitorEventsPerDay")]
    [HttpGet]
    [ActionName("MonitorEventsPerDay")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetMonitorEventsPerDayByMonitorViewId(int id, DateTime fromDate, DateTime? toDate = null)
    {
        var (statusCode, description, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(id);

        if (monitorView == null)
        {
            return StatusCode(statusCode, description);
        }

        var items = new List<Item>();
        toDate ??= DateTime.UtcNow;
        for (var day = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day); day < toDate.Value.EndOf(DateTimes.Unit.Day); day = day.AddDays(1))
        {
            var totalEvents = _monitorEventManager.CountByMonitorView(monitorView, day.ToUniversalTime(), day.EndOf(DateTimes.Unit.Day).ToUniversalTime());
            items.Add(new Item { Data = totalEvents });
        }

        var collection = new Collection
                         {
                             Href = HttpContext.GetRequestUri(),
                             Items = items
                         };

        var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

        return Ok(apiCollection);
    }

    /// <summary>
    ///     Retrieves the number of monitor events per week for a Monitor View between two dates.
    /// </summary>
    /// <param name="id">The ID of the Monitor View.</param>
    /// <param name="fromDate">The start date of the period.</param>
    /// <param name="toDate">The end date of the period. If null, defaults to now.</param>
    /// <response code="200">Returns a collection of weekly event counts.</response>
    /// <response code="401">If not authorized to access the resource.</response>
    /// <response code="404">If not found.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<int>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/MonitorEventsPerWeek")]
    [HttpGet]
    [ActionName("MonitorEventsPerWeek")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetMonitorEventsPerWeekByMonitorViewId(int id, DateTime fromDate, DateTime? toDate = null)
    {
        var (statusCode, description, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(id);

        if (monitorView == null)
        {
            return StatusCode(statusCode, description);
        }

        var items = new List<Item>();
        toDate ??= DateTime.UtcNow;
        for (var day = new DateTime(fromDate.Year, fromDate.Month, fromDate.Day).AddDays(0 - Convert.ToInt32(fromDate.DayOfWeek)); day < new DateTime(toDate.Value.Year, toDate.Value.Month, toDate.Value.Day).AddDays(6 - Convert.ToInt32(toDate.Value.DayOfWeek)); day = day.AddDays(7))
        {
            var totalEvents = _monitorEventManager.CountByMonitorView(monitorView, day.ToUniversalTime(), day.AddDays(6).EndOf(DateTimes.Unit.Day).ToUniversalTime());
            items.Add(new Item { Data = totalEvents });
        }

        var collection = new Collection
                         {
                             Href = HttpContext.GetRequestUri(),
                             Items = items
                         };

        var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

        return Ok(apiCollection);
    }


    /// <summary>
    ///     Retrieves the number of monitor events per month for a Monitor View between two dates.
    /// </summary>
    /// <param name="id">The ID of the Monitor View.</param>
    /// <param name="fromDate">The start date of the period.</param>
    /// <param name="toDate">The end date of the period. If null, defaults to now.</param>
    /// <response code="200">Returns a collection of monthly event counts.</response>
    /// <response code="401">If not authorized to access the resource.</response>
    /// <response code="404">If not found.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<int>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/MonitorEventsPerMonth")]
    [HttpGet]
    [ActionName("MonitorEventsPerMonth")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetMonitorEventsPerMonthByMonitorViewId(int id, DateTime fromDate, DateTime? toDate = null)
    {
        var (statusCode, description, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(id);

        if (monitorView == null)
        {
            return StatusCode(statusCode, description);
        }

        toDate ??= DateTime.UtcNow;

        var apiCollection = _cache.GetOrAdd($"MonitorEventsPerMonth_{id}_{fromDate}_{toDate}", () =>
        {
            var items = new List<Item>();
            for (var day = new DateTime(fromDate.Year, fromDate.Month, 1); day < new DateTime(toDate.Value.Year, toDate.Value.Month, 1).AddMonths(1).AddDays(-1); day = day.AddMonths(1))
            {
                var totalEvents = _monitorEventManager.CountByMonitorView(monitorView, day.ToUniversalTime(), day.AddMonths(1).AddDays(-1).EndOf(DateTimes.Unit.Day).ToUniversalTime());
                items.Add(new Item { Data = totalEvents });
            }

            return new Collection
                   {
                       Href = HttpContext.GetRequestUri(),
                       Items = items
                   };
        }, DateTimeOffset.UtcNow.AddMinutes(10));

        var apiCollection2 = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, apiCollection);

        return Ok(apiCollection2);
    }

    /// <summary>
    ///     Retrieves a collection of all Integrations that are connected to this Monitor View.
    /// </summary>
    /// <param name="id">The ID of the Monitor View.</param>
    /// <response code="200">Returns a collection of Integrations.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<Integration>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Integrations")]
    [HttpGet]
    [ActionName("Integrations")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetIntegrationsByMonitorViewId(int id)
    {
        var (statusCode, description, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(id);

        if (monitorView == null)
        {
            return StatusCode(statusCode, description);
        }

        var collection = _integrationManager.GetAllActiveByMessageViewId(monitorView.MessageViewId!.Value).ToList();

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, collection);
        return Ok(apiCollection);
    }


    /// <summary>
    ///     Retrieves the count of resources grouped by status code for a specific Monitor View.
    /// </summary>
    /// <param name="id">The ID of the Monitor View.</param>
    /// <response code="200">Returns a collection of status codes and their corresponding resource counts.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="404">No Monitor View found with the specified ID.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<MonitorStatusCount>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/StatusCount")]
    [HttpGet]
    [ActionName("StatusCount")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> WidgetStatusByMessageView(int id)
    {
        try
        {
            var (accessStatusCode, description, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(id);

            if (monitorView == null)
            {
                return StatusCode(accessStatusCode, description);
            }

            // Caching this result to avoid multiple DB calls for the same data
            var collection = _cache.GetOrAdd($"StatusCount{id}", () => new Collection
                                                                       {
                                                                           Items = _resourceManager.GetAllStatusByMonitorViewId(id).GroupBy(i => i.StatusCode)
                                                                                                   .Select(i => new Item
                                                                                                                {
                                                                                                                    Data = new MonitorStatusCount
                                                                                                                           {
                                                                                                                               StatusCode = i.Key,
                                                                                                                               Count = i.Count()
                                                                                                                           }
                                                                                                                })
                                                                                                   .ToList(),
                                                                           Href = HttpContext.GetRequestUri()
                                                                       }, DateTimeOffset.UtcNow.AddSeconds(10));

            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Get Status Count by Monitor View Id", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_StatusCount_RequestUri}', {MonitorViewsController_StatusCount_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Retrieves the count of resources grouped by status code for all Monitor Views.
    /// </summary>
    /// <response code="200">Returns a collection of status codes and their corresponding resource counts.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<MonitorStatusCount>))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("StatusCountAll")]
    [ActionName("StatusCountAll")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> WidgetStatus()
    {
        try
        {
            // Caching this result to avoid multiple DB calls for the same data
            var collection = _cache.GetOrAdd("StatusCountAll_" + Helpers.Other.GetRoleIdList(_userService.GetCurrentUser()), () => new Collection
                                                                                                                                    {
                                                                                                                                        Items = _monitorViewManager.GetAllStatusByRoles(_userService.GetCurrentUser().Roles.ToList())
                                                                                                                                                                   .GroupBy(i => i.StatusCode)
                                                                                                                                                                   .Select(i => new Item
                                                                                                                                                                                {
                                                                                                                                                                                    Data = new MonitorStatusCount
                                                                                                                                                                                           {
                                                                                                                                                                                               StatusCode = i.Key,
                                                                                                                                                                                               Count = i.Count()
                                                                                                                                                                                           }
                                                                                                                                                                                })
                                                                                                                                                                   .ToList(),
                                                                                                                                        Href = HttpContext.GetRequestUri()
                                                                                                                                    }, DateTimeOffset.UtcNow.AddSeconds(10));
            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Get Status Count for all Monitor Views", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_StatusCountAll_RequestUri}', {MonitorViewsController_StatusCountAll_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Retrieves the latest status history for all {monitorViews} (Monitor Views).
    /// </summary>
    /// <response code="200"> Returns the latest status history for all {monitorViews}.</response>
    /// <response code="400">If the request is invalid.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("StatusHistory/Latest")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetLatestStatusHistory()
    {
        try
        {
            var statusHistories = _monitorViewManager.GetAllLatestStatusHistories(_userService.GetCurrentUser().Roles.GetUniqueItemIds());

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, statusHistories, new Pagination(statusHistories.Count, 1, statusHistories.Count));

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Get Latest Monitor View Status Histories", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_GetLatestStatusHistory_RequestUri}', {MonitorViewsController_GetLatestStatusHistory_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }


    /// <summary>
    ///     Retrieves the status history for a specific monitor view within a given time span.
    /// </summary>
    /// <response code="200"> Returns a list of MonitorViewStatusHistoryInTimeSpan objects.</response>
    /// <response code="400">If the request is invalid.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/StatusHistory")]
    [Route("StatusHistory")]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetStatusHistory(int? id = null, DateTime? from = null, DateTime? to = null, bool alwaysIncludePreviousAndNext = false)
    {
        try
        {
            from ??= DateTime.UtcNow.AddHours(-24);
            to ??= DateTime.UtcNow;

            var statusHistories = _monitorViewManager.GetStatusHistoriesBetweenTimes(_userService.GetCurrentUser().Roles.GetUniqueItemIds(), from, to, id, alwaysIncludePreviousAndNext);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, statusHistories, new Pagination(statusHistories.Count, 1, statusHistories.Count));

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get latest monitor view status histories", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_GetStatusHistory_RequestUri}', {MonitorViewsController_GetStatusHistory_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }


    /// <summary>
    ///     Retrieves a list of Monitor Views by Alarm Id.
    /// </summary>
    /// <param name="id">The ID of the Alarm.</param>
    /// <response code="200">Returns a list of Monitor Views associated with the specified Alarm Id.</response>
    /// <response code="400">If the request is invalid.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [HttpGet]
    [Route("GetByAlarmId/{id:int}")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> GetByAlarmId(int id)
    {
        try
        {
            var monitorViews = _monitorViewManager.GetMonitorViewsLightByAlarm(new Alarm { AlarmId = id });

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorViews, new Pagination(monitorViews.Count, 1, monitorViews.Count));

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get list of monitor views by alarm id", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_GetByAlarmId_RequestUri}', {MonitorViewsController_GetByAlarmId_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }


    /// <summary>
    ///     Checks if the name for a Monitor View is available.
    /// </summary>
    /// <param name="name">Name of the Monitor View.</param>
    /// <param name="id">Optional ID of the Monitor View to exclude from the check.</param>
    /// <response code="200">Returns true if the name is available, false otherwise.</response>
    /// <response code="400">If the request is invalid.</response>
    /// <response code="401">If the client is not authorized to access the resource.</response>
    /// <response code="500">If an internal server error occurs while processing the request.</response>
    [Route("IsNameAvailable")]
    [Route("{id:int}/IsNameAvailable")]
    [HttpGet]
    [ActionName("IsNameAvailable")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
    {
        try
        {
            if (name == null || name.Length == 0)
            {
                var apiCollectionNotName = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Name must be set");
                return StatusCode(StatusCodes.Status400BadRequest, apiCollectionNotName);
            }

            bool result = false;

            if (id != null)
            {
                var monitorView = _monitorViewManager.GetById(id.Value);

                if (monitorView == null)
                {
                    var apiCollectionNotFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Monitor View id '{id}' does not match with any of the existing Monitor View.");
                    return NotFound(apiCollectionNotFound);
                }

                if (string.Compare(monitorView.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    result = true;
                }
            }

            if (!result)
            {
                result = _monitorViewManager.IsNameAvailable(name);
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Check Unique name for Monitor View", exception);
            _logger.LogError(exception, "Uri: '{MonitorViewsController_IsNameAvailable_RequestUri}', {MonitorViewsController_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    private void UpdateMonitorViewOnGet(MonitorView monitorView)
    {
        if (monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.CustomColumns)
        {
            monitorView.CustomizedColumns = _displayFieldManager.GetByMessageViewId(monitorView.MonitorViewId!.Value);
        }
        else if (monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.ClassicColumns)
        {
            monitorView.CustomizedColumnsDisplayFieldConfiguration = _displayFieldConfigurationManager.GetByMessageViewId(monitorView.MonitorViewId!.Value);
        }

        monitorView.Resources = _resourceManager.GetAllIncludedByMessageViewId(monitorView.MessageViewId!.Value).ToList();
        monitorView.ExcludedResources = _resourceManager.GetAllExcludedByMessageViewId(monitorView.MessageViewId!.Value).ToList();
        monitorView.Integrations = _integrationManager.GetAllByMessageViewId(monitorView.MessageViewId!.Value).ToList();
        monitorView.FilteredResources = _monitorViewManager.GetFilteredResourcesByMonitorViewId(monitorView.MessageViewId!.Value);

        UpdatePermissions(monitorView.MonitorViewId!.Value, monitorView.Roles);
    }

    private void UpdatePermissions(int monitorViewId, List<Role> roles)
    {
        if (roles != null && roles.Count > 0)
        {
            var permissions = _permissionManager.GetByObject(PermissionObjectTypes.MonitorView, monitorViewId);

            foreach (var role in roles)
            {
                // Get Role permissions
                role.Users = null; // Do not return user
                role.Permissions = permissions.Where(p => p.RoleId == role.RoleId).ToList();
            }
        }
    }

    private int UnfilteredCount(int id, string filter, int? monitorAgentId, int? categoryId, int? applicationId, int statusCode, int totalNumberOfResources, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters)
    {
        // If a filter is set, we need to count all resources without filters to get the unfiltered count.
        var unfilteredCount = !string.IsNullOrEmpty(filter) || monitorAgentId != null || categoryId != null || applicationId != null || statusCode >= 0 || autoHealingStates is { Count: > 0 } || customMetaDataFilters is { Count: > 0 } ? _resourceManager.CountAllByMessageViewId(id, "", null, null, null, -1, null, null) : totalNumberOfResources;

        return Math.Max(unfilteredCount, totalNumberOfResources);
    }

    private void AddDynamicValues(MonitorView monitorView, List<LiveResource> resources)
    {
        if (monitorView.ShowCustomizedColumns != CustomizedColumsConfigurationType.SimpleColumns)
        {
            var customizedColumns = new List<DisplayField>();

            if (monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.CustomColumns)
            {
                customizedColumns = _displayFieldManager.GetByMessageViewId(monitorView.MonitorViewId!.Value);
            }
            else if (monitorView.ShowCustomizedColumns == CustomizedColumsConfigurationType.ClassicColumns)
            {
                customizedColumns = _displayFieldConfigurationManager.GetByMessageViewId(monitorView.MonitorViewId!.Value).DisplayFields;
            }

            // Get all Dynamic Value columns
            foreach (var customizedColumn in customizedColumns.Where(cc => cc.DisplayFieldType == DisplayFieldType.ResourceDynamicValue))
            {
                var rdv = _resourceDynamicValueManager.GetById(customizedColumn.ResourceDynamicValue!.ResourceDynamicValueId!.Value);

                if (rdv.Resources.Count != 0 || rdv.Categories.Count != 0 || rdv.Applications.Count != 0)
                {
                    var remoteGroup = resources.Where(r => r.StatusCode != MonitorStatusCode.Excluded).GroupBy(r => r.MonitorAgent!, new MonitorAgent_Id_Comparer());

                    var tasks = new Task<bool>[remoteGroup.Count()];
                    var count = 0;
                    foreach (var items in remoteGroup)
                    {
                        tasks[count++] = PreparAndExecute(customizedColumn, rdv, items.Key, items.ToList());
                    }

                    Task.WaitAll(tasks);
                }
            }
        }
    }

    private Task<bool> PreparAndExecute(DisplayField customizedColumn, ResourceDynamicValue rdv, MonitorAgent source, List<LiveResource> liveResources)
    {
        var t = Task.Run(async () =>
                         {
                             var actionControlSource = SetActionControlResources(rdv, liveResources);

                             var controlResourceDictionary = GetActionControlResources(actionControlSource);

                             // Check cache (resource dynamic value).
                             var cacheKey = "rdv_s{0}_a{1}_r{2}";
                             List<ResourceResponse> resourceResponses = new();

                             foreach (var response in controlResourceDictionary)
                             {
                                 foreach (var controlResource in response.Value)
                                 {
                                     var dynamicResult = _cache.Get<ResourceResponse>(string.Format(cacheKey, source.MonitorAgentId, response.Key, controlResource.ResourceId));
                                     if (dynamicResult != null)
                                     {
                                         resourceResponses.Add(dynamicResult);
                                     }
                                 }
                             }

                             source = _monitorAgentManager.GetById(source.MonitorAgentId!.Value, true);
                             var apiConnectionManager = new ApiConnectionManagerCore(_httpClientFactory, source.ServiceURL!, source.AuthenticationKey);
                             var result = await apiConnectionManager.PostAction("LoadDynamicValues", JsonConvert.SerializeObject(actionControlSource));


                             if (result.Exception == null)
                             {
                                 var collection = JsonConvert.DeserializeObject<ApiCollection>(result.Body);

                                 var dynamicValues = collection.ToObject<DynamicValueResponse>();

                                 foreach (var resource in liveResources)
                                 {
                                     var dynamicValueInt = dynamicValues.Resources.FirstOrDefault(r => r.ResourceId == resource.ResourceId!.Value);

                                     if (dynamicValueInt != null && !string.IsNullOrWhiteSpace(dynamicValueInt.Value))
                                     {
                                         if (resource.DynamicValuesCount == null)
                                         {
                                             resource.DynamicValuesCount = new List<LiveDynamicValuesCount>();
                                         }

                                         resource.DynamicValuesCount.Add(new LiveDynamicValuesCount { ResourceDynamicValueId = customizedColumn.ResourceDynamicValue!.ResourceDynamicValueId!.Value, TotalNumberOfValues = 1 });

                                         if (resource.DynamicValues == null)
                                         {
                                             resource.DynamicValues = new List<LiveDynamicValue>();
                                         }

                                         resource.DynamicValues.Add(new LiveDynamicValue { ResourceDynamicValueId = customizedColumn.ResourceDynamicValue!.ResourceDynamicValueId!.Value, Value = dynamicValueInt.Value });
                                     }
                                 }
                             }

                             return true;
                         });

        return t;
    }

    private static DynamicValueAction SetActionControlResources(ResourceDynamicValue rdv, List<LiveResource> liveResources)
    {
        var dynamicValueAction = new DynamicValueAction { Applications = new List<ControlApplication>(), Categories = new List<ControlCategory>(), Resources = new List<ControlResource>() };

        var resources = rdv.Resources.Intersect(liveResources, new Resource_Id_Comparer()).Cast<ControlDynamicValueResource>();

        if (resources.Count() > 0)
        {
            dynamicValueAction.Resources = resources.Select(r => new ControlResource
                                                                 {
                                                                     Action = r.Action,
                                                                     ResourceId = r.ResourceId!.Value,
                                                                     Name = r.Name,
                                                                     CategoryName = r.Category?.Name,
                                                                     ApplicationName = r.Application?.Name
                                                                 }).ToList();
        }

        var resourcesInCategory = liveResources.Where(r => r.Category != null);
        var categories = rdv.Categories.Intersect(resourcesInCategory.Select(r => new Category { CategoryId = r.Category!.CategoryId }), new Category_Id_Comparer()).Cast<ControlDynamicValueCategory>();
        if (categories.Count() > 0)
        {
            foreach (var category in categories)
            {
                var controlCategory = new ControlCategory { Action = category.Action, Name = category.Name, Resources = new List<ControlCategoryResource>() };

                dynamicValueAction.Categories.Add(controlCategory);

                controlCategory.Resources = resourcesInCategory.Where(r => r.Category!.CategoryId == category.CategoryId).Select(r => new ControlCategoryResource
                                                                                                                                       {
                                                                                                                                           ResourceId = r.ResourceId!.Value,
                                                                                                                                           Name = r.Name,
                                                                                                                                           ApplicationName = r.Application?.Name
                                                                                                                                       }).ToList();
            }
        }

        var resourcesInApplication = liveResources.Where(r => r.Application != null);
        var applications = rdv.Applications.Intersect(resourcesInApplication.Select(r => new Application { ApplicationId = r.Application!.ApplicationId }), new Application_Id_Comparer()).Cast<ControlDynamicValueApplication>();
        if (applications.Count() > 0)
        {
            foreach (var application in applications)
            {
                var controlApplication = new ControlApplication { Action = application.Action, Name = application.Name, Resources = new List<ControlApplicationResource>() };

                dynamicValueAction.Applications.Add(controlApplication);

                controlApplication.Resources = resourcesInApplication.Where(r => r.Application!.ApplicationId == application.ApplicationId).Select(r => new ControlApplicationResource
                                                                                                                                             {
                                                                                                                                                 ResourceId = r.ResourceId!.Value,
                                                                                                                                                 Name = r.Name,
                                                                                                                                                 CategoryName = r.Category?.Name
                                                                                                                                             }).ToList();
            }
        }

        return dynamicValueAction;
    }

    private static Dictionary<string, List<ControlResource>> GetActionControlResources(DynamicValueAction dynamicValueAction)
    {
        var controlResourceDictionary = new Dictionary<string, List<ControlResource>>();

        if (dynamicValueAction.Resources != null)
        {
            foreach (var resource in dynamicValueAction.Resources)
            {
                if (!controlResourceDictionary.ContainsKey(resource.Action))
                {
                    controlResourceDictionary.Add(resource.Action, []);
                }

                controlResourceDictionary[resource.Action].Add(resource);
            }
        }

        if (dynamicValueAction.Categories != null)
        {
            foreach (var category in dynamicValueAction.Categories)
            {
                if (!controlResourceDictionary.ContainsKey(category.Action))
                {
                    controlResourceDictionary.Add(category.Action, []);
                }

                controlResourceDictionary[category.Action].AddRange(category.Resources.Select(r => new ControlResource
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
                if (!controlResourceDictionary.ContainsKey(application.Action))
                {
                    controlResourceDictionary.Add(application.Action, []);
                }

                controlResourceDictionary[application.Action].AddRange(application.Resources.Select(r => new ControlResource
                                                                                                         {
                                                                                                             ResourceId = r.ResourceId,
                                                                                                             ApplicationName = application.Name,
                                                                                                             Name = r.Name,
                                                                                                             CategoryName = r.CategoryName
                                                                                                         }));
            }
        }

        return controlResourceDictionary;
    }
}
