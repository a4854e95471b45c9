/*
 * Exposes the repository's services over HTTP. It lists, fetches by id or name, edits, adds,
 * duplicates, deletes and restores services, and looks up their systems, integrations, contracts,
 * message types, end points, custom meta data definitions and C4 usage. Each action hands the work
 * to an injected manager, wraps the result with ApiCollectionHelper and, in most actions, turns
 * any exception into a logged 500 collection. Single-service responses are filled in by
 * SetCustomFieldsAndCustomMetaDatas, whose contract loading depends on a flag cached once in the
 * constructor. Paged lists count first, fetch a page only when ValidationHelper accepts the
 * pagination, and send an unfiltered total in an extra header.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Shared;
using Gallerel.WebApiCore.Extensions;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebApiCore.ApiControllers
{
  /// <summary>
  /// ApiController gives attribute routing and automatic 400 responses for invalid model state
  /// before an action runs, and the [controller] token makes the base route api/Services.
  /// </summary>
  [ApiController()]
  [Microsoft.AspNetCore.Mvc.Route("api/[controller]")]
  public class ServicesController : ControllerBase
  {
    private readonly Microsoft.Extensions.Logging.ILogger<ServicesController> _logger;
    private readonly ServiceManager _serviceManager;
    private readonly IntegrationManager _integrationManager;
    private readonly Gallerel.Libraries.Core.SystemManager _systemManager;
    private readonly CustomFieldManager _customFieldManager;
    private readonly ResourceManager _resourceManager;
    private readonly CustomMetaDataManager _customMetaDataManager;
    private readonly ContractManager _contractManager;
    private readonly MessageTypeManager _messageTypeManager;
    private readonly EndPointManager _endPointManager;
    /// <summary>
    /// Used only to parse the custom meta data filter JSON in List.
    /// </summary>
    private readonly CustomMetaDataService _customMetaDataService;
    /// <summary>
    /// Used only by Systems, to check the current user's access to the services tab.
    /// </summary>
    private readonly PermissionsService _permissionsService;
    /// <summary>
    /// Supplies the current user and the administrator test that decide which resources a service
    /// shows in SetCustomFieldsAndCustomMetaDatas.
    /// </summary>
    private readonly UserService _userService;
    private readonly WidgetService _widgetService;
    /// <summary>
    /// Used only by GetC4Usage, the one asynchronous action here.
    /// </summary>
    private readonly C4DiagramRepository _c4DiagramRepository;
    /// <summary>
    /// Read once per controller instance from the shared cache. It decides whether
    /// SetCustomFieldsAndCustomMetaDatas loads the light contract list.
    /// </summary>
    private readonly bool _useContracts;
    /// <summary>
    /// Holds the request-scoped settings whose CurrentUser feeds the permission lookup in Systems.
    /// </summary>
    private readonly ScopedSettings _scopedSettings;

    /// <summary>
    /// Internal and static, so other code in the assembly can use this route segment name; it
    /// matches the segment that the [controller] token produces.
    /// </summary>
    internal static string RoutePrefix = "Services";

    /// <summary>
    /// IAppCache and SystemParameterManager are used only inside this constructor, to resolve the
    /// contracts flag, so neither is stored in a field.
    /// </summary>
    public ServicesController(
      ILogger<ServicesController> logger,
      IAppCache cache,
      ServiceManager serviceManager,
      IntegrationManager integrationManager,
      Gallerel.Libraries.Core.SystemManager systemManager,
      CustomFieldManager customFieldManager,
      ResourceManager resourceManager,
      CustomMetaDataManager customMetaDataManager,
      ContractManager contractManager,
      SystemParameterManager systemParameterManager,
      MessageTypeManager messageTypeManager,
      EndPointManager endPointManager,
      CustomMetaDataService customMetaDataService,
      PermissionsService permissionsService,
      UserService userService,
      WidgetService widgetService,
      ScopedSettings scopedSettings,
      C4DiagramRepository c4DiagramRepository)
    {
      _logger = logger;
      _serviceManager = serviceManager;
      _integrationManager = integrationManager;
      _systemManager = systemManager;
      _customFieldManager = customFieldManager;
      _resourceManager = resourceManager;
      _customMetaDataManager = customMetaDataManager;
      _contractManager = contractManager;
      _messageTypeManager = messageTypeManager;
      _endPointManager = endPointManager;
      _customMetaDataService = customMetaDataService;
      _permissionsService = permissionsService;
      _userService = userService;
      _widgetService = widgetService;
      _scopedSettings = scopedSettings;
      _c4DiagramRepository = c4DiagramRepository;

      // Get settings that effect functionality
      _useContracts = cache.GetOrAdd<bool>("BaseApiController_UseContracts", () =>
      {
        // The factory runs only when the cache holds no entry for this key. Later controller
        // instances and requests reuse the stored bool instead of reading the system parameter
        // again.
        var _config = systemParameterManager.GetByKey(SystemParameterKeys.UseContracts);
        // The cast expects GetByKey to return a Parameter. Any other runtime type throws
        // InvalidCastException here, in the constructor, so the request fails before an action is
        // chosen.
        var _useContractsValue = ((Parameter)_config).Value;
        // bool.Parse accepts only true or false in any letter case, with surrounding whitespace
        // allowed. Null throws ArgumentNullException and any other text throws FormatException.
        return bool.Parse(_useContractsValue);
      });
    }

    #region GET

    // GET API/Services
    [ProducesResponseType(200, Type = typeof(IEnumerable<Service>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("")]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> List(
      bool? includeDeleted = null,
      int numberOfItems = 25,
      int page = 1,
      string filter = "",
      Direction? direction = null,
      int? systemId = null,
      bool includeCustomFields = false,
      string orderBy = null,
      string customMetaDataFiltersJson = null,
      bool matchNameOnly = false,
      string componentTypeCategory = null,
      int? componentTypeId = null)
    {
      // Everything after parameter binding runs inside the try, so a failure in any manager call
      // becomes a 500 collection rather than an unhandled exception.
      try
      {
        // Get Services
        var services = new List<Service>();

        // totalNumberOfItems counts rows matching every filter and drives pagination.
        // unfilteredNumberOfItems is sent only in the X-Unfiltered-Number-Of-Items header.
        var totalNumberOfItems = 0;
        var unfilteredNumberOfItems = 0;

        // The parsed filters go to both count and fetch. Whether they are empty also decides later
        // whether each service's custom meta data are loaded.
        var customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

        // Convert from enum to list.
        List<Direction> directions = null;
        // The managers take a list of directions while the query accepts at most one. A null list
        // means no direction filter.
        if (direction.HasValue)
        {
          directions = new List<Direction> { direction.Value };
        }

        // includeDeleted is nullable, and null takes the same active-only branch as false. Only an
        // explicit true counts and lists deleted services too.
        if (includeDeleted != null && includeDeleted == true)
        {
          // Get Services for given parameters.            
          totalNumberOfItems = _serviceManager.CountAll(filter, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId);
          // UnfilteredCount gets the single nullable direction, not the list, so it can test
          // HasValue. It looks only at filter, direction and systemId when deciding whether to
          // recount.
          unfilteredNumberOfItems = UnfilteredCount(true, filter, direction, systemId, totalNumberOfItems);
          // When ValidationHelper rejects the page for this total, services stays empty. The
          // response is still 200 and carries the computed totals and header.
          if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
          {
            // ToList materialises the page, so the loop below mutates concrete service objects
            // that are then serialised.
            services = _serviceManager.GetAll(numberOfItems, page, filter, orderBy, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId).ToList();
          }
        }
        else
        {
          // Get active Services for given parameters.
          totalNumberOfItems = _serviceManager.CountAllActive(filter, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId);
          unfilteredNumberOfItems = UnfilteredCount(false, filter, direction, systemId, totalNumberOfItems);
          if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
          {
            services = _serviceManager.GetAllActive(numberOfItems, page, filter, orderBy, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId).ToList();
          }
        }

        // Custom data are opt-in because each service costs several more manager calls.
        // Integrations are always skipped here, and custom meta data are loaded only when no meta
        // data filter was given.
        if (includeCustomFields)
        {
          // Use the GET copy.
          foreach (var service in services)
          {
            // Get Custom Fields
            SetCustomFieldsAndCustomMetaDatas(service, getIntegrations: false, includeCustomMetaDatas: customMetaDataFilters == null || customMetaDataFilters.Count == 0);
          }
        }


        // Pagination is built from the filtered total, the requested page and the page size. The
        // unfiltered total travels as an extra header entry next to it.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
          HttpContext,
          services,
          new Pagination(totalNumberOfItems, page, numberOfItems),
          new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() } });

        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Services", genericException);

        // The structured log carries the request URI and the collection's error text under
        // method-specific placeholder names. The same collection becomes the 500 body, so clients
        // read errors in the same shape as data.
        _logger.LogError(genericException, "Uri: '{ServicesController_List_RequestUri}', {ServicesController_List_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    // GET API/Services/5
    [ProducesResponseType(200, Type = typeof(Service))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("{id:int}")]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> Get(int id)
    {
      try
      {
        // The enrichment below writes to whatever CacheSafeCopy returns, not to the reference
        // GetById produced.
        var service = _serviceManager.GetById(id).CacheSafeCopy();

        // A missing service yields 404 with a collection body naming the id, matching the shape of
        // successful responses.
        if (service == null)
        {
          var apiCollectionNF = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided service id '{id}' does not match with any of the existing services.");
          return NotFound(apiCollectionNF);
        }

        // Get Custom Fields
        SetCustomFieldsAndCustomMetaDatas(service);

        // Collection with ONE item.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, service);

        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Service", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_Get_RequestUri}', {ServicesController_Get_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    // GET API/Services/RelatedInOtherIntegrations?integrationId=[Id]&serviceIdA=[Service2IntegrationId]&serviceIdB=[Service2IntegrationId]
    // Service A and Service B should already be related in some way, thus; Unnecessary to check for usage outside of Integration
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("RelatedInOtherIntegrations")]
    [ActionName("RelatedInOtherIntegrations")]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> RelatedInOtherIntegrations(int integrationId, int serviceIdA, int serviceIdB)
    {
      try
      {
        // Starts false, so the answer stays false when B is not among A's relations or when no
        // integration lists both services.
        var relatedInOtherIntegrations = false;

        // Check if the Service is related in other Integration than the one that match the id.
        var serviceA = _serviceManager.GetById(serviceIdA);
        // Relations are fetched for both values of the boolean argument, so B is found in
        // whichever of the two relation sets holds it.
        var serviceAThis = _serviceManager.GetAllServiceRelations(serviceA, false);
        var serviceAThat = _serviceManager.GetAllServiceRelations(serviceA, true);

        // The scan over integrations runs only when the two services are directly related.
        if (serviceAThis.Any(s => s.ServiceId == serviceIdB) ||
          serviceAThat.Any(s => s.ServiceId == serviceIdB))
        {
          // GetAll is called once here, but the Where is deferred, so Any, Count and
          // FirstOrDefault below each re-run the filter over its result. An integration qualifies
          // only when its Services list contains both ids.
          var integrationWhereBothServicesAreUsed = _integrationManager.GetAll().Where(i => i.Services.Any(s => s.ServiceId == serviceIdA) && i.Services.Any(s => s.ServiceId == serviceIdB));
          // Example: integrationId 7 with only integration 7 holding both ids gives false;
          // integrations 7 and 9 both holding them, or only 9 holding them, gives true.
          if (integrationWhereBothServicesAreUsed != null && integrationWhereBothServicesAreUsed.Any())
          {
            // The answer is false only when exactly one integration holds both services and that
            // integration is the one given. If several do, or the single one is a different
            // integration, the answer is true; if none hold both, it stays false.
            if (integrationWhereBothServicesAreUsed.Count() == 1 && integrationWhereBothServicesAreUsed.FirstOrDefault(i => i.IntegrationId == integrationId) != null)
            {
              // Both services, related to eachother are used within the SAME current Integration.
              relatedInOtherIntegrations = false;
            }
            else
            {
              // One service is related to one or many Service in other integrations.
              relatedInOtherIntegrations = true;
            }
          }
        }

        // The bare boolean becomes the single item of the OK collection.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, relatedInOtherIntegrations);

        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not verify relationship between Service id '{serviceIdA}' and Service id '{serviceIdB}'", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_RelatedInOtherIntegrations_RequestUri}', {ServicesController_RelatedInOtherIntegrations_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    // GET API/Services/GetByName?name=[name]
    [ProducesResponseType(200, Type = typeof(Service))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Route("GetByName")]
    [ActionName("GetByName")]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> GetByName(string name)
    {
      try
      {
        // Lookup and matching rules for the name belong to the manager; the controller only tests
        // the result for null.
        var service = _serviceManager.GetByName(name).CacheSafeCopy();

        if (service == null)
        {
          // The name is concatenated into the message as received; a null name concatenates as
          // empty text.
          var apiCollectionNF = ApiCollectionHelper.GetApiCollection(404, "Not Found, The provided Service name '" + name + "' does not match with any of the existing services.");
          return NotFound(apiCollectionNF);
        }

        // Get Custom Fields
        SetCustomFieldsAndCustomMetaDatas(service);

        // Collection with ONE item.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
          HttpContext,
          service);

        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Service by name '" + name + "'", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_GetByName_RequestUri}', {ServicesController_GetByName_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    // GET API/Services/Systems                    
    [ProducesResponseType(200, Type = typeof(IEnumerable<Gallerel.Libraries.Model.Config.System>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Microsoft.AspNetCore.Mvc.Route("Systems")]
    [HttpGet]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> Systems(
      bool includeDeletedServices = false,
      int numberOfItems = 25,
      int page = 1,
      string filter = "",
      string orderBy = null)
    {
      try
      {
        // Starts empty, so a caller without the services tab permission gets 200 with no systems
        // and zero totals rather than a 403.
        var list = new List<Gallerel.Libraries.Model.Config.System>();

        var totalNumberOfItems = 0;
        var unfilteredNumberOfItems = 0;

        // Check PermissionObjectType.
        var permissions = _permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser);
        // The permission gates both the count and the fetch. The user comes from ScopedSettings,
        // not from UserService as in SetCustomFieldsAndCustomMetaDatas.
        if (Permission.IsPermitted(permissions, PermissionObjectTypes.ServicesTab))
        {
          totalNumberOfItems = _systemManager.CountByServices(includeDeletedServices, filter);
          // Example: filter "ab" with includeDeletedServices true recounts via
          // CountByServices(true, ""). With no filter the filtered total is reused without a
          // second query.
          unfilteredNumberOfItems = this.UnfilteredSystemCount(filter, includeDeletedServices, totalNumberOfItems);
          if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
          {
            // Uses the same includeDeleted flag, filter and paging arguments as the count, so the
            // page and totals agree.
            list = _systemManager.GetByServices(includeDeletedServices, numberOfItems, page, filter, orderBy);
          }
        }

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
          HttpContext,
          list,
          new Pagination(totalNumberOfItems, page, numberOfItems),
          new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() } });

        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Systems in Services", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_Systems_RequestUri}', {ServicesController_Systems_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    // GET API/Services/5/Integrations
    [ProducesResponseType(200, Type = typeof(IEnumerable<Integration>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}/Integrations")]
    [ActionName("Integrations")]
    [HttpGet]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> GetIntegrationsByServiceId(
      int id,
      bool? includeDeleted = null,
      int numberOfItems = 25,
      int page = 1,
      string filter = "")
    {
      try
      {
        // GET service 
        var service = _serviceManager.GetById(id);

        if (service == null)
        {
          var apiCollectionNF = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided service id '{id}' does not match with any of the existing services.");
          return NotFound(apiCollectionNF);
        }

        // GET Integrations by service 
        IList<Integration> integrations = new List<Integration>();
        // total is both the pagination check input and the value reported in Pagination. Unlike
        // List, no unfiltered header is sent.
        var total = 0;

        // null or false counts and lists only active integrations for the service. true switches
        // both the count and the page to include deleted ones.
        if (includeDeleted != null && includeDeleted == true)
        {
          total = _integrationManager.CountAllByServiceId(id, filter);

          if (ValidationHelper.ValidPaginationGetAll(total, numberOfItems, page))
          {
            integrations = _integrationManager.GetByServiceId(id, numberOfItems, page, filter);
          }
        }
        else
        {
          total = _integrationManager.CountActiveByServiceId(id, filter);

          if (ValidationHelper.ValidPaginationGetAll(total, numberOfItems, page))
          {
            integrations = _integrationManager.GetActiveByServiceId(id, numberOfItems, page, filter);
          }
        }

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
          HttpContext,
          integrations,
          new Pagination(total, page, numberOfItems));

        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not get Integrations for Service id '{id}'", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_GetIntegrationsByServiceId_RequestUri}', {ServicesController_GetIntegrationsByServiceId_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    #endregion GET

    #region PUT

    // PUT API/Services/5           
    [ProducesResponseType(200, Type = typeof(Service))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPut]
    [Route("{id:int}")]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> Edit(int id, [FromBody] Service data)
    {
      try
      {
        // The route id overwrites any id in the body, so the save always targets the service
        // addressed by the URL.
        data.ServiceId = id;

        // Validate object - Data Annotations - if it fails return immediately
        var errorCollection = ValidationHelper.ValidateItem(data);

        // Check if this Service name already is in use.
        var serviceHasNewName = false;

        // Check if the Service name has been changed
        var service = _serviceManager.GetById(id);

        // A missing service is reported before the name check, so a 404 never carries validation
        // errors.
        if (service == null)
        {
          var apiCollectionNF = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided service id '{id}' does not match with any of the existing services.");
          return NotFound(apiCollectionNF);
        }

        // serviceHasNewName is true when the name is acceptable. Example: stored "Orders" and
        // submitted "ORDERS" match under current-culture ignore-case and pass without a lookup;
        // submitted "Billing" passes only if IsNameAvailable reports it free.
        if (string.Compare(service.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
        {
          // Has still same name as db.
          serviceHasNewName = true;
        }
        else
        {
          serviceHasNewName = _serviceManager.IsNameAvailable(data.Name);
        }

        // A taken name joins the data annotation errors, so the client receives every problem in
        // one 400.
        if (!serviceHasNewName)
        {
          errorCollection.Add(new Error() { Title = "Service name", Message = "Service name already in use on another Service" });
        }

        if (errorCollection.Count > 0)
        {
          // There are validation errors. Return a 400 Bad Request response.     
          var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errorCollection);

          return BadRequest(apiCollectionBadRequest);
        }

        // No validation errors.

        // Generate new version of sequental guid to use when storing this version in the repository
        var guid = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

        // Will return null if insert fails, new Guid will be generated for each call, Save
        service = _serviceManager.Save(data, guid).CacheSafeCopy();

        // Get Custom Fields
        SetCustomFieldsAndCustomMetaDatas(service);

        // Collection with ONE item.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
          HttpContext,
          service);

        // The body holds the service as returned by Save under a fresh sequential guid, filled in
        // exactly like GET.
        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not save the Service", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_Edit_RequestUri}', {ServicesController_Edit_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    #endregion PUT

    #region POST

    // POST API/Services
    [ProducesResponseType(201, Type = typeof(Service))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Microsoft.AspNetCore.Mvc.Route("")]
    [ActionName("Add")]
    [HttpPost]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> Add([FromBody] Service data)
    {
      try
      {
        // Validate object - Data Annotations - if it fails return immediately
        var errorCollection = ValidationHelper.ValidateItem(data);

        // Unlike Edit there is no stored name to compare with, so only the manager's availability
        // check decides.
        if (!_serviceManager.IsNameAvailable(data.Name))
        {
          errorCollection.Add(new Error() { Title = "Service name", Message = "Service name already in use on another Service" });
        }

        if (errorCollection.Count > 0)
        {
          // There are validation errors. Return a 400 Bad Request response.     
          var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errorCollection);

          return BadRequest(apiCollectionBadRequest);
        }

        // No validation errors.

        // Generate new version of sequental guid to use when storing this version in the repository
        var guid = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

        // Will return null if insert fails, new Guid will be generated for each call, Save
        var service = _serviceManager.Save(data, guid).CacheSafeCopy();

        // Get Custom Fields
        SetCustomFieldsAndCustomMetaDatas(service);

        // Collection with ONE item.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
          HttpContext,
          service);

        // Created sends the collection's Href as the Location header and a 201 with the same
        // collection as body.
        return Created(apiCollection.Collection.Href, apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not add the Service", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_Add_RequestUri}', {ServicesController_Add_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    // POST API/Services/5/Duplicate
    [ProducesResponseType(201, Type = typeof(Service))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}/Duplicate")]
    [HttpPost]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> Duplicate(int id, [FromBody] ItemName data)
    {
      try
      {
        // Validate object - Data Annotations - if it fails return immediately
        var errorCollection = ValidationHelper.ValidateItem(data);

        // Only the new name is validated; the body carries nothing but that name.
        if (!_serviceManager.IsNameAvailable(data.Name))
        {
          errorCollection.Add(new Error() { Title = "Service name", Message = "The Service name is already in use" });
        }

        if (errorCollection.Count > 0)
        {
          // There are validation errors. Return a 400 Bad Request response.     
          var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errorCollection);

          return BadRequest(apiCollectionBadRequest);
        }


        // Get existing service

        var duplicatedService = JsonConvert.DeserializeObject<Service>(JsonConvert.SerializeObject(_serviceManager.GetById(id)));

        // Get Custom Fields
        SetCustomFieldsAndCustomMetaDatas(duplicatedService);

        #region Reset Ids and Duplicated copies

        // Insert new Service with new Name.
        duplicatedService.Name = data.Name;

        // Reset values on POCO
        duplicatedService.ServiceId = null;

        // The source was copied through a JSON round trip and filled in before these resets, so
        // clearing ServiceId and each transport contract id changes only the copy, leaving it with
        // no ids from the source.
        duplicatedService.TransportContracts.ForEach(x => { x.TransportContractId = null; });
        // Custom values get their own preparation from this extension before the copy is saved.
        duplicatedService.UpdateCustomValueBeforeDuplicate();

        #endregion Reset Ids and Duplicated copies

        // Generate new version of sequental guid to use when storing this version in the repository
        var guid = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

        // Will return null if insert fails.
        duplicatedService = _serviceManager.Save(duplicatedService, guid).CacheSafeCopy();

        // Get Custom Fields
        SetCustomFieldsAndCustomMetaDatas(duplicatedService);

        // Collection with ONE item.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
          HttpContext,
          duplicatedService);

        // The saved copy is filled in a second time, because its custom fields, relations,
        // resources and integrations are looked up by the new ServiceId.
        return Created(apiCollection.Collection.Href, apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not duplicate the Service", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_Duplicate_RequestUri}', {ServicesController_Duplicate_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    #endregion POST

    #region DELETE

    // DELETE API/Services/5
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpDelete]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}")]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> Delete(int id)
    {
      // Generate new version of sequental guid to use when storing this version in the repository
      var guid = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

      // Get current service to be stored when calling delete
      var service = _serviceManager.GetById(id);

      // Delete copy
      _serviceManager.Delete(service, guid);

      // The body is the name of ActionStatus.OK whatever Delete did, since its result is not
      // inspected.
      var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.OK.ToString());

      return Ok(apiCollection);
    }

    #endregion DELETE

    #region RESTORE

    // PUT API/Services/4/restore
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpPut]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}/restore")]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> Restore(int id)
    {
      try
      {
        // Generate new version of sequental guid to use when storing this version in the repository
        var guid = (Guid)Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

        // Get current service to be stored when calling restore
        var service = _serviceManager.GetById(id);

        // Restore copy
        _serviceManager.Restore(service, guid);

        // As with Delete, the body is a fixed status name and the Restore result is not inspected.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restored.ToString());

        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not restore the Service", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_Restore_RequestUri}', {ServicesController_Restore_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    #endregion RESTORE

    #region C4 Usage for Service

    // GET API/Services/5/c4usage
    [ProducesResponseType(200, Type = typeof(IEnumerable<C4DiagramUsageModel>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}/c4usage")]
    [HttpGet]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository")]
    public async System.Threading.Tasks.Task<ActionResult> GetC4Usage(int id)
    {
      try
      {
        // The usages are returned directly rather than in an ApiCollection. The action's policy
        // string differs from the rest of the controller.
        var usages = await _c4DiagramRepository.GetServiceC4UsageAsync(id);
        return Ok(usages);
      }
      catch (Exception ex)
      {
        // The service id is logged as a structured value, and the 500 response has no body.
        _logger.LogError(ex, "Could not retrieve C4 usage for Service {ServiceId}", id);
        return StatusCode(500);
      }
    }

    #endregion

    #region Name validation

    // GET API/services/IsNameAvailable?name=Service1
    [HttpGet]
    [Microsoft.AspNetCore.Mvc.Route("IsNameAvailable")]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}/IsNameAvailable")]
    [Microsoft.AspNetCore.Mvc.ActionName("IsNameAvailable")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
    {
      try
      {
        // A null or empty name is a 400 before any lookup.
        if (string.IsNullOrEmpty(name))
        {
          // There are validation errors. Return a 400 Bad Request response.     
          var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request, name must be set");

          return BadRequest(apiCollectionBadRequest);
        }

        var isAvailable = false;

        // With an id, the service's own current name counts as available. Example: id 5 stored as
        // "Orders" with name "orders" returns true without asking the manager.
        if (id != null)
        {
          // Test if the edited service keeps its' db name.
          var entity = _serviceManager.GetById(id.Value);

          // A given id that does not exist is a 404 even when the name itself would be free.
          if (entity == null)
          {
            var apiCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Service id '{id}' does not match with any of the existing Service.");

            return NotFound(apiCollection);
          }
          else
          {
            if (string.Compare(entity.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
              isAvailable = true;
            }
          }
        }

        // Falls back to the manager's check when no id was given or the name differs from the
        // stored one.
        if (!isAvailable)
        {
          isAvailable = _serviceManager.IsNameAvailable(name);
        }

        // Got a Collection Back.
        var apiCollectionResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, isAvailable);

        return Ok(apiCollectionResult);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not check if the name is available for the Service", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_IsNameAvailable_RequestUri}', {ServicesController_IsNameAvailable_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    #endregion Name validation

    #region Widget

    /// <summary>
    /// Open to any authenticated user, unlike the other actions. The grouping by month and the
    /// shape of the result come from WidgetService.
    /// </summary>
    [ProducesResponseType(200, Type = typeof(IEnumerable<int>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Microsoft.AspNetCore.Mvc.Route("ServicesPerMonth")]
    [Microsoft.AspNetCore.Mvc.ActionName("ServicesPerMonth")]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Authenticated")]
    public ActionResult<ApiCollection> WidgetServicesPerMonth(DateTime fromDate, DateTime? toDate = null)
    {
      // The loader is passed as a delegate, so WidgetService decides when it runs. The repository
      // type and date range go with it; a null toDate is passed on unchanged.
      var collection = _widgetService.WidgetPerMonth(
        () => _serviceManager.GetAll(-1, -1),  //  Gets all Services
        HttpContext,
        CustomMetaDataRepositoryTypes.Services,
        fromDate,
        toDate);

      // Wraps a collection WidgetService has already built, instead of building one from a list of
      // items.
      var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

      return Ok(apiCollection);
    }

    #endregion Widget

    #region Orphaned Services

    /// <summary>
    /// Gets Contracts used within a Service
    /// </summary>
    /// <param name="id">Id of the Service</param>
    /// <param name="includeDeleted">Indicates if only active should be returned</param>
    /// <returns></returns>
    // GET API/Services/5/Contracts
    [ProducesResponseType(200, Type = typeof(IEnumerable<Contract>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}/Contracts")]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> Contracts(
      int id,
      bool? includeDeleted = null,
      int numberOfItems = 25,
      int page = 1,
      string filter = "",
      string orderBy = null)
    {
      try
      {
        // Get Contracts
        var contracts = new List<Contract>();
        var totalNumberOfContracts = 0;
        var unfilteredNumberOfItems = 0;

        // The same includeDeleted test picks CountAll or CountAllActive here and GetAll or
        // GetAllActive below, so the count and the page agree. Null counts as false.
        totalNumberOfContracts = includeDeleted != null && (bool)includeDeleted ? _contractManager.CountAll(filter, null, id) : _contractManager.CountAllActive(filter, null, id);
        // id is always set here, so UnfilteredContractCount never takes its shortcut and always
        // recounts the service's contracts without the text filter.
        unfilteredNumberOfItems = this.UnfilteredContractCount(filter, id, totalNumberOfContracts);
        if (ValidationHelper.ValidPaginationGetAll(totalNumberOfContracts, numberOfItems, page))
        {
          // When the pagination check fails, contracts stays the empty list and the totals are
          // still returned.
          contracts = includeDeleted != null && (bool)includeDeleted ? _contractManager.GetAll(numberOfItems, page, filter, orderBy, null, id) : _contractManager.GetAllActive(numberOfItems, page, filter, orderBy, null, id);
        }

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
          HttpContext,
          contracts,
          new Pagination(totalNumberOfContracts, page, numberOfItems),
          new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() } });

        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Contracts", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_Contracts_RequestUri}', {ServicesController_Contracts_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    // GET API/Services/5/Message Types
    [ProducesResponseType(200, Type = typeof(IEnumerable<MessageType>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}/MessageTypes")]
    [ActionName("MessageTypes")]
    [HttpGet]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> MessageTypes(
      int id,
      bool includeDeleted = false)
    {
      // GET Services
      var service = _serviceManager.GetById(id);

      if (service == null)
      {
        var apiCollectionNF = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Service id '{id}' does not match with any of the existing services.");
        return NotFound(apiCollectionNF);
      }

      // No errors

      try
      {
        // includeDeleted false returns only active message types. The list is not paged:
        // Pagination reports one page holding every item, e.g. 12 types give total 12, page 1,
        // size 12.
        var dataCollection = includeDeleted ? _messageTypeManager.GetAllByServiceId(id) : _messageTypeManager.GetAllActiveByServiceId(id);

        // Collection with MANY items.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
          HttpContext,
          dataCollection.ToList(),
          new Pagination(dataCollection.Count(), 1, dataCollection.Count()));

        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Message Types", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_MessageTypes_RequestUri}', {ServicesController_MessageTypes_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }
    /// <summary>
    /// Gets all active endpoints connected to a Service.
    /// </summary>
    /// <param name="id">Id of the Service</param>
    /// <param name="includeDeleted">If set to <c>true</c> [include deleted].</param>
    /// <returns>EndPoints connected to the Service.</returns>
    // GET API/Services/5/Endpoints
    [ProducesResponseType(200, Type = typeof(IEnumerable<MessageType>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Microsoft.AspNetCore.Mvc.Route("{id:int}/EndPoints")]
    [ActionName("EndPoints")]
    [HttpGet]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> EndPoints(
      int id,
      bool includeDeleted = false)
    {
      // GET Services
      var service = _serviceManager.GetById(id);

      if (service == null)
      {
        var apiCollectionNF = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Service id '{id}' does not match with any of the existing services.");
        return NotFound(apiCollectionNF);
      }

      // No errors

      try
      {
        // Same single-page reporting as MessageTypes, with the end point manager choosing between
        // all and active end points by includeDeleted.
        var dataCollection = includeDeleted ? _endPointManager.GetAllByServiceId(id) : _endPointManager.GetAllActiveByServiceId(id);

        // Collection with MANY items.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
          HttpContext,
          dataCollection.ToList(),
          new Pagination(dataCollection.Count(), 1, dataCollection.Count()));

        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get End Points", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_EndPoints_RequestUri}', {ServicesController_EndPoints_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    /// <summary>
    /// Gets a collection of Services light styled (only holding Id, Name and GenerateStatistics) for the list of Ids sent.
    /// </summary>
    /// <param name="serviceIds">The service ids.</param>
    /// <returns>Collection of Services light styled (only holding Id, Name and GenerateStatistics) for the list of Ids sent</returns>
    // GET API/Services/GetByServiceIds?serviceIds=1&serviceIds=2
    [ProducesResponseType(200, Type = typeof(IEnumerable<Service>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [HttpGet]
    [Microsoft.AspNetCore.Mvc.Route("GetByServiceIds")]
    [Microsoft.AspNetCore.Mvc.ActionName("GetByServiceIds")]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public ActionResult<ApiCollection> GetByServiceIds([Microsoft.AspNetCore.Mvc.FromQueryAttribute] List<int> serviceIds, bool includeDeleted = false)
    {
      try
      {
        // The ids come from repeated serviceIds query values and go to the manager as bound. The
        // result is reported as one page sized to its count.
        var services = _serviceManager.GetLightByServiceIds(serviceIds, includeDeleted);

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
          HttpContext,
          services,
          new Pagination(services.Count(), 1, services.Count()));

        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Services", genericException);

        _logger.LogError(genericException, "Uri: '{ServicesController_GetByServiceIds_RequestUri}', {ServicesController_GetByServiceIds_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }
    #endregion Orphaned Services

    #region CustomMetaDatas

    ///<summary>Gets Custom Meta Descriptions connected to the Service repository type.</summary>
    // GET: api/Services/CustomMetaDatas
    [ProducesResponseType(201, Type = typeof(CustomMetaData))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [ActionName("CustomMetaDatas")]
    [Microsoft.AspNetCore.Mvc.Route("CustomMetaDatas")]
    [HttpGet]
    [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
    public virtual ActionResult<ApiCollection> CustomMetaDatas()
    {
      try
      {
        // These are the meta data definitions for the services repository type, not the values
        // attached to one service.
        var customMetaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Services);

        // The definitions are not paged; all of them go out in one response together with their
        // count.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(
              HttpContext,
              customMetaDatas,
              new Pagination(customMetaDatas.Count, -1, -1));

        return Ok(apiCollection);
      }
      catch (Exception genericException)
      {
        // Get a new error collection, with Error No and Message. Try to map error no from error code from SQL Code.
        var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not load Custom Meta Datas", genericException);

        _logger.LogError(genericException, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}",
          HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

        return StatusCode(500, apiCollection);
      }
    }

    #endregion CustomMetaDatas

    #region Helpers

    /// <summary>
    /// Reuses the filtered total only when there is neither a text filter nor a service id.
    /// Example: filter "abc" for service 4 returns CountAll(null, null, 4).
    /// </summary>
    private int UnfilteredContractCount(string filter, int? serviceId, int totalNumberOfContracts)
    {
      if (string.IsNullOrEmpty(filter) && !serviceId.HasValue)
      {
        return totalNumberOfContracts;
      }

      return _contractManager.CountAll(null, null, serviceId);
    }

    /// <summary>
    /// Fills a service's related data in place and needs ServiceId set, since every lookup reads
    /// ServiceId.Value and a null id throws InvalidOperationException. getIntegrations false skips
    /// the integration lookup, as List does. includeCustomMetaDatas false leaves CustomMetaDatas
    /// untouched.
    /// </summary>
    internal void SetCustomFieldsAndCustomMetaDatas(Service service, bool getIntegrations = true, bool includeCustomMetaDatas = true)
    {
      service.CustomFields = _customFieldManager.GetCustomFieldsByServiceId(service.ServiceId.Value);

      if (includeCustomMetaDatas)
      {
        service.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByServiceId(service.ServiceId.Value);
      }

      // Both relation sets come from the same manager call. The boolean argument is taken from the
      // service's own IsInboundWithinSystem and IsOutboundWithinSystem values.
      service.ServiceRelationsInbound = _serviceManager.GetAllServiceRelations(service, service.IsInboundWithinSystem);
      service.ServiceRelationsOutbound = _serviceManager.GetAllServiceRelations(service, service.IsOutboundWithinSystem);

      // Resources are limited to the roles of the current user, unless administrator
      var currentUser = _userService.GetCurrentUser();
      // Administrators pass null for role ids, so they are not limited by role; others pass their
      // unique role ids. The trailing -1, -1 match the arguments the widget loader passes to
      // GetAll.
      service.Resources = _resourceManager.GetAllResourcesByServiceId(
        _userService.CurrentUserIsAdministrator() ? null : currentUser.Roles.GetUniqueItemIds(),
        service.ServiceId.Value,
        -1,
        -1);

      if (getIntegrations)
      {
        service.Integrations = _integrationManager.GetAllByServiceId(service.ServiceId.Value);
      }

      // The flag was resolved once from the cached system parameter in the constructor. When it is
      // false, Contracts is left as it was.
      if (_useContracts)
      {
        service.Contracts = _contractManager.GetLightByService(service.ServiceId.Value);
      }

      // Each resource's MonitorViewsCount is reset to zero before the manager fills it, so the
      // values come only from that call. A null or empty list skips both steps.
      if (service.Resources != null && service.Resources.Count > 0)
      {
        service.Resources.ForEach(r => { r.MonitorViewsCount = 0; });
        _resourceManager.MonitorViewsCount(service.Resources);
      }
    }

    /// <summary>
    /// Only a text filter triggers a recount. The recount keeps includeDeleted and passes an empty
    /// filter, so the header differs from the total by the text filter alone.
    /// </summary>
    private int UnfilteredSystemCount(string filter, bool includeDeleted, int totalNumberOfItems)
    {
      if (string.IsNullOrEmpty(filter))
      {
        return totalNumberOfItems;
      }

      return _systemManager.CountByServices(includeDeleted, "");
    }

    /// <summary>
    /// Reuses the filtered total when filter, direction and systemId are all empty. Otherwise it
    /// counts all or only active services with every filter argument cleared. Example: List with a
    /// direction and includeDeleted null calls CountAllActive with nulls and false.
    /// </summary>
    private int UnfilteredCount(bool includeDeleted, string filter, Direction? direction, int? systemId, int totalNumberOfServices)
    {
      if (string.IsNullOrEmpty(filter) && !direction.HasValue && !systemId.HasValue)
      {
        return totalNumberOfServices;
      }

      if (includeDeleted)
      {
        return _serviceManager.CountAll(null, null, null, null, false, null, null);
      }

      return _serviceManager.CountAllActive(null, null, null, null, false, null, null);
    }

    #endregion Helpers
  }
}
