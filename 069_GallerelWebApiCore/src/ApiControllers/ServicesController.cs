/*
 * Exposes the service repository over HTTP under api/Services. Each action is guarded by a named
 * authorization policy, calls one or more managers, and wraps the result in an ApiCollection
 * envelope built from the current HttpContext. Paged reads always count first and fetch a page
 * only when ValidationHelper.ValidPaginationGetAll accepts the count and paging arguments; several
 * also send an unfiltered total in an X-Unfiltered-Number-Of-Items header. Single-service reads
 * and writes pass their result through SetCustomFieldsAndCustomMetaDatas, which fills related data
 * onto the object. Writes collect every validation error into one 400 before saving with a fresh
 * sequential correlation id, and most actions turn any exception into a logged 500 in the same
 * envelope.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebApiCore.Extensions;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;
using Newtonsoft.Json;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebApiCore.ApiControllers
{
    // Common Gallerel REST API
	[ApiController]
	[Route("api/Services")]
    public class ServicesController : ControllerBase
    {
        /// <summary>
        /// Matches the last segment of the controller route api/Services.
        /// </summary>
        internal static string RoutePrefix = "Services";

        private readonly ILogger<ServicesController> _logger;
        /// <summary>
        /// Used only by the hard-delete batch and impact actions.
        /// </summary>
        private readonly RepositoryHardDeleteManager _repositoryHardDeleteManager;
		private readonly ServiceManager _serviceManager;
        private readonly IntegrationManager _integrationManager;
        private readonly SystemManager _systemManager;
        private readonly CustomFieldManager _customFieldManager;
        private readonly ResourceManager _resourceManager;
        private readonly CustomMetaDataManager _customMetaDataManager;
        private readonly ContractManager _contractManager;
        private readonly MessageTypeManager _messageTypeManager;
        private readonly EndPointManager _endPointManager;
        private readonly CustomMetaDataService _customMetaDataService;
        private readonly PermissionsService _permissionsService;
        private readonly UserService _userService;
		/// <summary>
		/// Used only by WidgetServicesPerMonth.
		/// </summary>
		private readonly WidgetService _widgetService;
		/// <summary>
		/// Used only by GetC4Usage.
		/// </summary>
		private readonly C4DiagramRepository _c4DiagramRepository;
        /// <summary>
        /// Fixed when the controller is constructed; when false, SetCustomFieldsAndCustomMetaDatas
        /// leaves Service.Contracts as it was.
        /// </summary>
        private readonly bool _useContracts;
        /// <summary>
        /// Per-request settings; Systems reads the current user from here to check the system-view
        /// permission.
        /// </summary>
        private readonly ScopedSettings _scopedSettings;
        private readonly TagManager _tagManager;

		/// <summary>
		/// The cache and the system parameter manager are not stored; they are only used to compute
		/// _useContracts.
		/// </summary>
		public ServicesController(ILogger<ServicesController> logger, IAppCache cache, ServiceManager serviceManager,
            IntegrationManager integrationManager, SystemManager systemManager, CustomFieldManager customFieldManager,
            ResourceManager resourceManager, CustomMetaDataManager customMetaDataManager, ContractManager contractManager,
            SystemParameterManager systemParameterManager, MessageTypeManager messageTypeManager, EndPointManager endPointManager,
            CustomMetaDataService customMetaDataService, PermissionsService permissionsService, UserService userService,
			WidgetService widgetService, ScopedSettings scopedSettings, C4DiagramRepository c4DiagramRepository,
            RepositoryHardDeleteManager repositoryHardDeleteManager, TagManager tagManager)
        {
	        _repositoryHardDeleteManager = repositoryHardDeleteManager;
	        _logger = logger;
	        _tagManager = tagManager;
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
            // The parameter is read and parsed only when the cache has no entry under this key, so
            // later controller instances reuse the cached bool. bool.Parse accepts only true or
            // false, ignoring case and surrounding whitespace, and throws otherwise, so a bad
            // stored value makes construction of the controller fail.
            _useContracts = cache.GetOrAdd("BaseApiController_UseContracts", () => bool.Parse(((Parameter)systemParameterManager.GetByKey(SystemParameterKeys.UseContracts)).Value));
        }

        /// <summary>
        /// Returns one page of services, optionally including deleted ones, narrowed by text,
        /// direction, system, custom meta data, component type and tags. The count is taken before
        /// the fetch so Pagination reports the full match count even when the page is out of range
        /// and the list is empty. For example, with 60 matches, numberOfItems 25 and page 3,
        /// Pagination is built from 60, 3 and 25, and the list holds whatever GetAll returns for
        /// that page.
        /// </summary>
        [HttpGet($"")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Service>))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "",
            Direction? direction = null, int? systemId = null, bool includeCustomFields = false, string orderBy = null,
            string customMetaDataFiltersJson = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null, string tagIds = null)
        {
            try
            {
                var services = new List<Service>();
                int totalNumberOfItems = 0;
                int unfilteredNumberOfItems = 0;

                // The same parsed filter list goes to both the count and the fetch, so the total
                // and the page describe the same set.
                var customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
                // tagIds arrives as a single string and becomes a list of ints for the manager
                // calls.
                var tagIdList = Other.GetIntListFromString(tagIds);
                // Custom meta data, component type and tag filters also trigger a second, unfiltered count.
                var hasOtherFilters = customMetaDataFilters?.Count > 0 || !string.IsNullOrEmpty(componentTypeCategory) || componentTypeId.HasValue || tagIdList?.Count > 0;

                // null means no direction filter; a supplied direction is wrapped in a one-element
                // list because the manager methods take a list.
                List<Direction> directions = null;

                if (direction != null)
                {
                    directions = new List<Direction>() { direction.Value };
                }
                
                // Both null and false select the active-only branch.
                if (includeDeleted != null && (bool)includeDeleted)
                {
                    totalNumberOfItems = _serviceManager.CountAll(filter, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, tagIdList);
                    // The nullable direction, not the list, is passed so UnfilteredCount can test
                    // whether a direction was given at all.
                    unfilteredNumberOfItems = hasOtherFilters ? _serviceManager.CountAll() : UnfilteredCount(true, filter, direction, systemId, totalNumberOfItems);

                    // When this check fails, services stays empty and the action still answers 200
                    // with the computed totals.
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        services = _serviceManager.GetAll(numberOfItems, page, filter, orderBy, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, tagIdList).ToList();
                    }
                }
                else
                {
                    totalNumberOfItems = _serviceManager.CountAllActive(filter, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, tagIdList);
                    unfilteredNumberOfItems = hasOtherFilters ? _serviceManager.CountAllActive() : UnfilteredCount(false, filter, direction, systemId, totalNumberOfItems);
                    
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        services = _serviceManager.GetAllActive(numberOfItems, page, filter, orderBy, directions, systemId, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, tagIdList).ToList();
                    }
                }

                // Enrichment is optional because each service costs several manager calls in
                // SetCustomFieldsAndCustomMetaDatas; integrations are skipped for list items.
                if (includeCustomFields)
                {
                    foreach (var service in services)
                    {
                        // Custom meta data is loaded only when no meta-data filter was given; with
                        // a filter, the property keeps the value GetAll put there.
                        SetCustomFieldsAndCustomMetaDatas(service, getIntegrations: false, includeCustomMetaDatas: customMetaDataFilters == null || customMetaDataFilters.Count == 0);
                    }
                }

                // The extra header carries the total before filtering, so a client can compare it
                // with the filtered total in the pagination block.
                var collection = HttpContext.GetOkApiCollection(services,
                    new Pagination(totalNumberOfItems, page, numberOfItems),
                    new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() } });

                return Ok(collection);
            }
            catch (Exception ex)
            {
                // Any failure in counting, parsing or fetching ends here as a 500, with the
                // exception in the envelope and logged alongside the request URI.
                var collection = ApiCollectionHelper.GetApiCollection((Int32)HttpStatusCode.InternalServerError, "Could not get Services", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_List_RequestUri}', {ServicesController_List_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }
        
        /// <summary>
        /// Gets a Service
        /// </summary>
        /// <param name="id"></param>
        /// <returns>A HTTP Status 200 with the requested Service</returns>
        [HttpGet("{id:int}")]
        [ProducesResponseType(200, Type = typeof(Service))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.NotFound, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                var service = _serviceManager.GetById(id).CacheSafeCopy();
                
                // A missing id gives 404 with the id in the message instead of an exception.
                if (service == null)
                {
                    var notFoundDetails = ApiCollectionHelper.GetApiCollection(
                        (Int32)HttpStatusCode.NotFound,
                        $"Not Found, The provided service id '{id}' does not match with any of the existing services.", null);

                    return NotFound(notFoundDetails);
                }

                // Adds custom fields, meta data, relations, resources, integrations and, when
                // contracts are enabled, contracts before the service is serialized.
                SetCustomFieldsAndCustomMetaDatas(service);

                var collection = HttpContext.GetOkApiCollection(service);
                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper
                    .GetApiCollection((Int32)HttpStatusCode.InternalServerError, "Could not get Service", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_Get_RequestUri}', {ServicesController_Get_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }

        /// <summary>
        /// Answers whether services A and B are linked and that link is used by more than the given
        /// integration. The result stays false when B is absent from both of A's relation lists,
        /// and is false when exactly one integration contains both services and it is
        /// integrationId; with a link, other counts give true. For example, if integrations 4 and 9
        /// both hold A and B and integrationId is 4, the count is 2 and the answer is true.
        /// </summary>
        [HttpGet("RelatedInOtherIntegrations")]
        [ProducesResponseType(200, Type = typeof(bool))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.NotFound, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [ActionName(nameof(RelatedInOtherIntegrations))]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
        public ActionResult<ApiCollection> RelatedInOtherIntegrations(int integrationId, int serviceIdA, int serviceIdB)
        {
            try
            {
                var result = false;

                var serviceA = _serviceManager.GetById(serviceIdA);

                var inbounds = _serviceManager.GetAllServiceRelations(serviceA, withinSystem: false);
                var outbounds = _serviceManager.GetAllServiceRelations(serviceA, withinSystem: true);
                
                // B counts as linked if it appears in either of A's relation lists.
                if (inbounds.Any(s => s.ServiceId == serviceIdB) ||
                    outbounds.Any(s => s.ServiceId == serviceIdB))
                {
                    // GetAll runs once here, but Where is deferred, so Count and FirstOrDefault
                    // below each run the filter over that result again.
                    var integrations = _integrationManager.GetAll().Where(i => i.Services.Any(s => s.ServiceId == serviceIdA) && i.Services.Any(s => s.ServiceId == serviceIdB));
                    if (integrations != null && integrations.Any())
                    {
                        if (integrations.Count() == 1 &&
                            integrations.FirstOrDefault(i => i.IntegrationId == integrationId) != null)
                        {
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }

                var collection = HttpContext.GetOkApiCollection(result);
                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection((Int32)HttpStatusCode.InternalServerError, $"Could not verify relationship between Service id '{serviceIdA}' and Service id '{serviceIdB}'", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_RelatedInOtherIntegrations_RequestUri}', {ServicesController_RelatedInOtherIntegrations_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }

        /// <summary>
        /// Same flow as Get, looked up by name; the name is echoed in both the 404 and the 500
        /// messages.
        /// </summary>
        [HttpGet("GetByName")]
        [ProducesResponseType(200, Type = typeof(Service))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.NotFound, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [ActionName(nameof(GetByName))]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
        public ActionResult<ApiCollection> GetByName(string name)
        {
            try
            {
                var service = _serviceManager.GetByName(name).CacheSafeCopy();

                if (service == null)
                {
                    var notFoundDetails = ApiCollectionHelper.GetApiCollection(
                        (Int32)HttpStatusCode.NotFound,
                        $"Not Found, The provided Service name '{name}' does not match with any of the existing services.", null);

                    return NotFound(notFoundDetails);
                }

                SetCustomFieldsAndCustomMetaDatas(service);

                var collection = HttpContext.GetOkApiCollection(service);
                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper
                    .GetApiCollection((Int32)HttpStatusCode.InternalServerError, $"Could not get Service by name '{name}'", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_GetByName_RequestUri}', {ServicesController_GetByName_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }

        /// <summary>
        /// Lists, page by page, the systems that own services, with filter and orderBy passed
        /// through to the system manager. A caller lacking the system-view permission gets 200 with
        /// an empty list and zero totals rather than an error, because the counts keep their
        /// initial zero.
        /// </summary>
        [ProducesResponseType(200, Type = typeof(IEnumerable<Libraries.Model.Config.System>))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [HttpGet("Systems")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
        public ActionResult<ApiCollection> Systems(bool includeDeletedServices = false, int numberOfItems = 25,
                                                int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                var systems = new List<Libraries.Model.Config.System>();
                var totalNumberOfItems = 0;
                var unfilteredNumberOfItems = 0;

                // Checked against the active permissions of the user held in the scoped settings.
                if (
                    Permission.IsPermitted(_permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser), PermissionObjectTypes.Repository_SystemView))
                {
                    totalNumberOfItems = _systemManager.CountByServices(includeDeletedServices, filter);
                    // With no filter the unfiltered total equals the filtered one; see
                    // UnfilteredSystemCount.
                    unfilteredNumberOfItems = UnfilteredSystemCount(filter, includeDeletedServices, totalNumberOfItems);

                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        systems = _systemManager.GetByServices(
                            includeDeletedServices, numberOfItems, page, filter, orderBy);
                    }
                }

                var collection = HttpContext.GetOkApiCollection(systems, new Pagination(totalNumberOfItems, page, numberOfItems),
                    new Dictionary<string, string>
                    { 
                        {
                            "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString()
                        }
                    });

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection((Int32)HttpStatusCode.InternalServerError, "Could not get Systems in Services", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_Systems_RequestUri}', {ServicesController_Systems_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }

        /// <summary>
        /// Gets Integrations By Service Id
        /// </summary>
        /// <returns>A HTTP Status 200 with the requested Integration</returns>
        [HttpGet("{id:int}/Integrations")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Integration>))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.NotFound, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [ActionName("Integrations")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
        public ActionResult<ApiCollection> GetIntegrationsByServiceId(int id, bool? includeDeleted = null,
                                                int numberOfItems = 25, int page = 1, string filter = "")
        {
            // Pages the integrations that include the service. The service must exist first,
            // otherwise 404 is returned before any integration query, and unlike List no
            // unfiltered-count header is sent.
            try
            {
                var service = _serviceManager.GetById(id);

                if (service == null)
                {
                    var notFoundDetails = ApiCollectionHelper.GetApiCollection(
                        (Int32)HttpStatusCode.NotFound,
                        $"Not Found, The provided service id '{id}' does not match with any of the existing services.", null);

                    return NotFound(notFoundDetails);
                }

                IList<Integration> integrations = new List<Integration>();
                var totalNumberOfItems = 0;

                // Deleted integrations are included only when includeDeleted is explicitly true.
                if (includeDeleted != null && (bool)includeDeleted)
                {
                    totalNumberOfItems = _integrationManager.CountAllByServiceId(id, filter);

                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        integrations = _integrationManager.GetByServiceId(id, numberOfItems, page, filter);
                    }
                }
                else
                {
                    totalNumberOfItems = _integrationManager.CountActiveByServiceId(id, filter);
                    
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        integrations = _integrationManager.GetActiveByServiceId(id, numberOfItems, page, filter);
                    }
                }

                var collection = HttpContext.GetOkApiCollection(integrations,
                    new Pagination(totalNumberOfItems, page, numberOfItems));

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(
                    (Int32)HttpStatusCode.InternalServerError,
                    $"Could not get Integrations for Service id '{id}'", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_GetIntegrationsByServiceId_RequestUri}', {ServicesController_GetIntegrationsByServiceId_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }

        /// <summary>
        /// Updates a Service
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <returns>A HTTP Status 200 with the changed Service</returns>
        [HttpPut("{id:int}")]
        [ProducesResponseType(200, Type = typeof(Service))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.BadRequest, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.NotFound, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Authorize(Policy = "Administrator | Repository_M:Repository_Services")]
        public ActionResult<ApiCollection> Edit(int id, Service data)
        {
            // Updates the service at the route id. Validation errors from the body, required
            // custom meta data and the name check are gathered into a single 400; only when none
            // are found are hidden resources reconciled and the service saved and returned.
            try
            {
                // The route id wins over any ServiceId in the body, so validation and save both
                // act on the addressed service.
                data.ServiceId = id;

                var validationErrorMessages = ValidationHelper.ValidateItem(data);
                // Appends to the same list as ValidateItem so the client sees every problem in one
                // response.
                ValidationHelper.ValidateRequiredCustomMetaDatas(_customMetaDataManager, data, validationErrorMessages);
                
                // Despite its name, this ends up true when the name is acceptable: it matches the
                // stored name ignoring case under the current culture, or the manager reports it
                // free. For example, renaming Billing to BILLING skips the availability lookup.
                var nameChanged = false;

                var service = _serviceManager.GetById(id);

                if (service == null)
                {
                    var notFoundDetails = ApiCollectionHelper.GetApiCollection(
                        (Int32)HttpStatusCode.NotFound,
                        $"Not Found, The provided service id '{id}' does not match with any of the existing services.", null);

                    return NotFound(notFoundDetails);
                }

                if(string.Compare(service.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    nameChanged = true;
                }
                else
                {
                    nameChanged = _serviceManager.IsNameAvailable(data.Name);
                }

                if (!nameChanged)
                {
                    validationErrorMessages.Add(new Error
                    {
                        Title = "Service name",
                        Message = "Service name already in use on another Service"
                    });
                }
                
                // Nothing is saved while any error has been collected.
                if(validationErrorMessages.Count > 0)
                {
                    var badRequest = ApiCollectionHelper.GetApiCollection(
                        (Int32)HttpStatusCode.BadRequest,
                        "Bad Request, Input error(s)", validationErrorMessages);

                    return BadRequest(badRequest);
                }

                // A new correlation id is made per request and handed to Save.
                var correlationId = SequentialGuid.NewSequentialGuid();

                // Ensure we don't introduce hidden resources, if one has been added, otherwise re-add connection to hidden resource.
                data.Resources = _resourceManager.KeepHiddenServiceResources(
                    _userService.GetCurrentResourceAccess(), id, data.Resources);

                // What gets enriched and returned is the entity from Save, not the request body.
                service = _serviceManager.Save(data, correlationId).CacheSafeCopy();

                SetCustomFieldsAndCustomMetaDatas(service);

                var collection = HttpContext.GetOkApiCollection(service);
                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(
                    (Int32)HttpStatusCode.InternalServerError,
                    "Could not save the Service", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_Edit_RequestUri}', {ServicesController_Edit_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }   
        
        /// <summary>
        /// Creates a service after field validation and a name check, then answers 201 with the
        /// envelope's collection href as the location.
        /// </summary>
        [HttpPost($"")]
        [ProducesResponseType(201, Type = typeof(Service))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.BadRequest, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [ActionName(nameof(Add))]
        [Authorize(Policy = "Administrator | Repository_C:Repository_Services")]
        public ActionResult<ApiCollection> Add(Service data)
        {
            try
            {
                var validationErrorMessages = ValidationHelper.ValidateItem(data);

                // Here the variable simply holds whether the name is free; a new service has no
                // stored name to compare with.
                var nameChanged = _serviceManager.IsNameAvailable(data.Name);

                if (!nameChanged)
                {
                    validationErrorMessages.Add(new Error
                    {
                        Title = "Service name",
                        Message = "Service name already in use on another Service"
                    });
                }

                if(validationErrorMessages.Count > 0)
                {
                    var badRequest = ApiCollectionHelper.GetApiCollection(
                        (Int32)HttpStatusCode.BadRequest,
                        "Bad Request, Input error(s)", validationErrorMessages);

                    return BadRequest(badRequest);
                }

                var correlationId = SequentialGuid.NewSequentialGuid();

                var service = _serviceManager.Save(data, correlationId).CacheSafeCopy();

                SetCustomFieldsAndCustomMetaDatas(service);

                var collection = HttpContext.GetOkApiCollection(service);
                // The Created location comes from Collection.Href of the built envelope.
                return Created(collection.Collection.Href, collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(
                    (Int32)HttpStatusCode.InternalServerError,
                    "Could not add the Service", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_Add_RequestUri}', {ServicesController_Add_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }

        /// <summary>
        /// Duplicate a Service
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <returns>A HTTP Status 201 with the duplicated Service</returns>
        [HttpPost("{id:int}/Duplicate")]
        [ProducesResponseType(201, Type = typeof(Service))]
        [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.BadRequest, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Authorize(Policy = "Administrator | Repository_C:Repository_Services")]
        public ActionResult<ApiCollection> Duplicate(int id, ItemName data)
        {
            // Copies an existing service under a new name. The source is cloned by a Newtonsoft
            // JSON round trip, giving a new object graph, then enriched so custom fields and
            // related lists travel with it, and finally stripped of its own id and its transport
            // contract ids before Save.
            try
            {
                var validationErrorMessages = ValidationHelper.ValidateItem(data);

                // There is no exception for the source's own name, so the new name must differ
                // from every existing service name.
                if (!_serviceManager.IsNameAvailable(data.Name))
                {
                    validationErrorMessages.Add(new Error
                    {
                        Title = "Service name",
                        Message = "The Service name is already in use"
                    });
                }

                if (validationErrorMessages.Count > 0)
                {
                    var badRequest = ApiCollectionHelper.GetApiCollection(
                        (Int32)HttpStatusCode.BadRequest,
                        "Bad Request, Input error(s)", validationErrorMessages);

                    return BadRequest(badRequest);
                }

                // Copy from old object.
                var service =
                    JsonConvert.DeserializeObject<Service>(JsonConvert.SerializeObject(_serviceManager.GetById(id)));

                if (service == null)
                {
                    var notFoundDetails = ApiCollectionHelper.GetApiCollection(
                        (Int32)HttpStatusCode.NotFound,
                        $"Not Found, The provided service id '{id}' does not match with any of the existing services.", null);

                    return NotFound(notFoundDetails);
                }

                // Enrichment must come before the id is cleared, because every lookup in
                // SetCustomFieldsAndCustomMetaDatas reads ServiceId.
                SetCustomFieldsAndCustomMetaDatas(service);

                // Set new values
                service.Name = data.Name;

                // Reset primary keys for copied entities.
                service.ServiceId = null;

                // Clearing each transport contract id keeps the copy from carrying the source's
                // contract keys.
                service.TransportContracts.ForEach(x => x.TransportContractId = null);

                //Update CustomValue before duplicate
                service.UpdateCustomValueBeforeDuplicate();

                var correlationId = SequentialGuid.NewSequentialGuid();

                // The correlation id made just above ties this save to the request.
                service = _serviceManager.Save(service, correlationId).CacheSafeCopy();

                // Runs again so the response shows data loaded for the newly saved service id.
                SetCustomFieldsAndCustomMetaDatas(service);

                var collection = HttpContext.GetOkApiCollection(service);
                return Created(collection.Collection.Href, collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(
                    (Int32)HttpStatusCode.InternalServerError,
                    "Could not duplicate the Service", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_Duplicate_RequestUri}', {ServicesController_Duplicate_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }   
        
        /// <summary>
        /// Soft-deletes every listed id through the shared batch runner, which supplies a
        /// correlation id to the delegate and reports per-id results labelled Service with status
        /// Deleted.
        /// </summary>
        [HttpPost("Delete/Batch")]
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType((int)HttpStatusCode.BadRequest, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [Authorize(Policy = "Administrator | Repository_M:Repository_Services")]
        public ActionResult<ApiCollection> DeleteBatch([FromBody] IdListRequestDto request)
        {
	        return this.RunBatch(
		        request,
		        "Service",
		        _logger,
		        ActionStatus.Deleted,
		        (id, correlationId) => _serviceManager.Delete(_serviceManager.GetById(id), correlationId));
        }

		/// <summary>
		/// Mirror of DeleteBatch: each id is loaded and passed to Restore, reported with status
		/// Restored.
		/// </summary>
		[HttpPost("Restore/Batch")]
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType((int)HttpStatusCode.BadRequest, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [Authorize(Policy = "Administrator | Repository_M:Repository_Services")]
        public ActionResult<ApiCollection> RestoreBatch([FromBody] IdListRequestDto request)
        {
	        return this.RunBatch(
		        request,
		        "Service",
		        _logger,
		        ActionStatus.Restored,
		        (id, correlationId) => _serviceManager.Restore(_serviceManager.GetById(id), correlationId));
        }

        /// <summary>
        /// Applies bulk tag changes through the tag manager for the Service item type, then clears
        /// the service manager's cache.
        /// </summary>
        [HttpPost("Tags/Batch")]
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType((int)HttpStatusCode.BadRequest, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [Authorize(Policy = "Administrator | Repository_M:Repository_Services")]
        public async Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request)
        {
            var result = await this.RunTagChangeBatchAsync(
                request,
                "Service",
                _logger,
                TagChangeActions.ForItemType(_tagManager, ConfigItemTypes.Service));

            // Runs once the awaited batch has returned, so later reads of cached services pick up
            // the changed tags.
            _serviceManager.InvalidateCache();
            return result;
        }

        /// <summary>
        /// Permanent removal is limited to the Administrator policy and goes through the
        /// hard-delete manager under the Service article-link entity type.
        /// </summary>
        [HttpPost("HardDelete/Batch")]
        [ProducesResponseType(200, Type = typeof(HardDeleteBatchOutcome))]
        [ProducesResponseType((int)HttpStatusCode.BadRequest, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Authorize(Policy = "Administrator")]
        public Task<ActionResult<ApiCollection>> HardDeleteBatch([FromBody] IdListRequestDto request)
        {
            return this.RunHardDeleteBatchAsync(
                request,
                ArticleLinkEntityType.Service,
                "Service",
                _repositoryHardDeleteManager,
                _logger);
        }

        /// <summary>
        /// Takes the same request, entity type and manager as HardDeleteBatch; its declared 200
        /// payload is a RepositoryHardDeleteImpact.
        /// </summary>
        [HttpPost("HardDelete/Impact")]
        [ProducesResponseType(200, Type = typeof(RepositoryHardDeleteImpact))]
        [ProducesResponseType((int)HttpStatusCode.BadRequest, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Authorize(Policy = "Administrator")]
        public Task<ActionResult<ApiCollection>> HardDeleteImpact([FromBody] IdListRequestDto request)
        {
            return this.RunHardDeleteImpactAsync(
                request,
                ArticleLinkEntityType.Service,
                "Service",
                _repositoryHardDeleteManager,
                _logger);
        }

        /// <summary>
        /// Deletes a Service
        /// </summary>
        /// <param name="id"></param>
        /// <returns>A HTTP Status 200 or 404</returns>
        [HttpDelete("{id:int}")]
        [ProducesResponseType(200, Type = typeof(bool))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Authorize(Policy = "Administrator | Repository_M:Repository_Services")]
        public ActionResult<ApiCollection> Delete(int id)
        {
            // Soft-deletes one service and answers 200 with the text of ActionStatus.Deleted once
            // the manager call returns. Exceptions are not caught here and go on to the ASP.NET
            // Core pipeline instead of this controller's error envelope.
            var correlationId = SequentialGuid.NewSequentialGuid();

            _serviceManager.Delete(_serviceManager.GetById(id), correlationId);

            var collection = HttpContext.GetOkApiCollection(ActionStatus.Deleted.ToString());
            return Ok(collection);
        }

        /// <summary>
        /// Restores a Service
        /// </summary>
        /// <param name="id"></param>
        /// <returns>A HTTP Status 200 or 404</returns>
        [HttpPut("{id:int}/restore")]
        [ProducesResponseType(200, Type = typeof(bool))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Authorize(Policy = "Administrator | Repository_M:Repository_Services")]
        public ActionResult<ApiCollection> Restore(int id)
        {
            // Same steps as Delete but inside try/catch, so a failure comes back as a logged 500
            // envelope.
            try
            {
                var correlationId = SequentialGuid.NewSequentialGuid();

                _serviceManager.Restore(_serviceManager.GetById(id), correlationId);

                var collection = HttpContext.GetOkApiCollection(ActionStatus.Restored.ToString());
                return Ok(collection);

            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper
                    .GetApiCollection((Int32)HttpStatusCode.InternalServerError, "Could not restore the Service", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_Restore_RequestUri}', {ServicesController_Restore_ErrorMessage}", 
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }

        #region "Helpers"

        /// <summary>
        /// [GET] Get C4 diagram usage by Service ID (tenant-filter aware per ISS-001. Returns only diagram sets readable by the current actor).
        /// </summary>
        /// <param name="id"></param>
        /// <returns>A HTTP Status 200 or 500</returns>
        [HttpGet("{id:int}/c4usage")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<C4DiagramUsageModel>))]
        [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Authorize(Policy = "Administrator | Repository")]
        public async Task<ActionResult> GetC4Usage(int id, [FromServices] IC4DiagramSetSecurityService c4DiagramSetSecurity)
        {
            // Loads the C4 diagram usages of the service, then keeps only those whose
            // C4DiagramSetId the security service lets the current user read. The reply is the
            // plain filtered list rather than an ApiCollection, and a failure gives a bare 500
            // with no body after logging the id.
            try
            {
                var usages = await _c4DiagramRepository.GetServiceC4UsageAsync(id);
                return Ok(await c4DiagramSetSecurity.KeepReadableC4DiagramSetsAsync(usages, usage => usage.C4DiagramSetId));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Could not retrieve C4 usage for Service {ServiceId}", id);
                return StatusCode(500);
            }
        }

        /// <summary>
        /// Served on two routes, the second taking id from the path. It answers true when name
        /// equals the current name of service id, ignoring case under the current culture, or when
        /// the manager reports it free. A null or empty name gives 400 and an unknown id 404. For
        /// example, for id 7 named Orders and name orders, the result is true without asking the
        /// manager.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(bool))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.BadRequest, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [ActionName(nameof(IsNameAvailable))]
        [Route("IsNameAvailable"), Route("{id:int}/IsNameAvailable")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                if (name == null || name.Length == 0)
                {
                    var badRequest = ApiCollectionHelper.GetApiCollection((Int32)HttpStatusCode.BadRequest, "Bad Request, name must be set", null);
                    return BadRequest(badRequest);
                }

                var result = false;

                // Without an id the answer depends only on the manager's availability check.
                if (id != null)
                {
                    var service = _serviceManager.GetById((int)id);

                    if (service == null)
                    {
                        var notFoundDetails = ApiCollectionHelper.GetApiCollection(
                            (Int32) HttpStatusCode.NotFound,
                            $"Not Found, The provided Service id '{id}' does not match with any of the existing Service.",
                            null);

                        return NotFound(notFoundDetails);
                    }

                    if (string.Compare(service.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    {
                        result = true;
                    }
                }

                // Reached for every name not matched against the given service, including all
                // calls without an id.
                if (!result)
                {
                    result = _serviceManager.IsNameAvailable(name);
                }

                var collection = HttpContext.GetOkApiCollection(result);
                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper
                    .GetApiCollection((Int32)HttpStatusCode.InternalServerError, "Could not check if the name is available for the Service", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_IsNameAvailable_RequestUri}', {ServicesController_IsNameAvailable_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }

		//WidgetServicesPerMonth
		[HttpGet()]
		[ProducesResponseType(200, Type = typeof(IEnumerable<int>))]
		[ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
		[ProducesResponseType((int)HttpStatusCode.NotFound, Type = typeof(Error))]
		[ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
		[ActionName("ServicesPerMonth")]
		[Route("ServicesPerMonth")]
		[Authorize(Policy = "Authenticated")]
		public ActionResult<ApiCollection> WidgetServicesPerMonth(DateTime fromDate, DateTime? toDate = null)
		{
			// Hands the widget service a delegate that loads every service, and it builds the
			// per-month result for the services repository type between fromDate and toDate.
			// Loading happens only when the widget service invokes the delegate. This action needs
			// only an authenticated user, not the repository policies used elsewhere.
			Libraries.Models.Generic.Api.Collection_Json.Collection collection =
				_widgetService.WidgetPerMonth(() =>
					{
						return _serviceManager.GetAll(-1, -1);
					},
					HttpContext, 
					CustomMetaDataRepositoryTypes.Services,
					fromDate,
					toDate);

            // Wraps the widget's raw collection into the same ApiCollection envelope the other
            // actions return.
            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);
            return Ok(apiCollection);
        }

        /// <summary>
        /// Pages the contracts of one service, including deleted ones only when includeDeleted is
        /// true. The count and the fetch take the same branch, so the total matches the page
        /// source.
        /// </summary>
        [HttpGet("{id:int}/Contracts")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Contract>))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
        public ActionResult<ApiCollection> Contracts(int id, bool? includeDeleted = null, int numberOfItems = 25,
                                                int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                var contracts = new List<Contract>();

                var totalNumberOfItems = 0;
                var unfilteredNumberOfItems = 0;

                totalNumberOfItems = includeDeleted != null && (bool)includeDeleted
                    ? _contractManager.CountAll(filter, serviceId: id)
                    : _contractManager.CountAllActive(filter, serviceId: id);

                // Because id always has a value here, UnfilteredContractCount always takes the
                // manager branch and counts every contract of this service the way the
                // includeDeleted path does, with no text filter.
                unfilteredNumberOfItems = UnfilteredContractCount(filter, id, totalNumberOfItems);

                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                {
                    contracts = includeDeleted != null && (bool)includeDeleted
                        ? _contractManager.GetAll(numberOfItems, page, filter, orderBy, serviceId: id)
                        : _contractManager.GetAllActive(numberOfItems, page, filter, orderBy, serviceId: id);
                }

                var collection = HttpContext.GetOkApiCollection(contracts,
                    new Pagination(totalNumberOfItems, page, numberOfItems),
                    new Dictionary<string, string>
                    {
                        {
                            "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString()
                        }
                    });

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection((Int32)HttpStatusCode.InternalServerError, "Could not get Contracts", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_Contracts_RequestUri}', {ServicesController_Contracts_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }  

        /// <summary>
        /// Gets Message Types By Service Id
        /// </summary>
        /// <returns>A HTTP Status 200 with the requested Message Types</returns>
        [HttpGet("{id:int}/MessageTypes")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<MessageType>))]
        [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.NotFound, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [ActionName(nameof(MessageTypes))]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
        public ActionResult<ApiCollection> MessageTypes(int id, bool includeDeleted = false)
        {
			// Returns the service's message types as one page whose size equals the count; for
			// example, 4 items give a Pagination of 4, page 1, size 4. The existence lookup sits
			// outside the try, so a failure there does not produce this action's 500 envelope.
			var service = _serviceManager.GetById(id);

			if (service == null)
			{
				var notFoundDetails = ApiCollectionHelper.GetApiCollection(
					(Int32)HttpStatusCode.NotFound,
					$"Not Found, The provided Service id '{id}' does not match with any of the existing services.", null);

				return NotFound(notFoundDetails);
			}

            try
            {
				var messageTypes = includeDeleted
					? _messageTypeManager.GetAllByServiceId(id)
					: _messageTypeManager.GetAllActiveByServiceId(id);

				// messageTypes is enumerated by ToList and twice by Count; if the manager returns
				// a deferred sequence, each enumeration runs it again.
				var collection = HttpContext.GetOkApiCollection(messageTypes.ToList(),
					new Pagination(messageTypes.Count(), 1, messageTypes.Count()));

				return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(
                    (Int32)HttpStatusCode.InternalServerError,
                    "Could not get Message Types", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_MessageTypes_RequestUri}', {ServicesController_MessageTypes_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }

        /// <summary>
        /// Gets End Points By Service Id
        /// </summary>
        /// <returns>A HTTP Status 200 with the requested End Points</returns>
        [HttpGet("{id:int}/EndPoints")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<MessageType>))]
        [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.NotFound, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [ActionName(nameof(EndPoints))]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
        public ActionResult<ApiCollection> EndPoints(int id, bool includeDeleted = false)
        {
            // Same single-page shape as MessageTypes, using the end point manager, with the
            // service existence check also outside the try.
            var service = _serviceManager.GetById(id);

            if (service == null)
            {
                var notFoundDetails = ApiCollectionHelper.GetApiCollection(
                    (Int32)HttpStatusCode.NotFound,
                    $"Not Found, The provided Service id '{id}' does not match with any of the existing services.", null);

                return NotFound(notFoundDetails);
            }

            try
            {
                var endpoints = includeDeleted
                    ? _endPointManager.GetAllByServiceId(id)
                    : _endPointManager.GetAllActiveByServiceId(id);

                var collection = HttpContext.GetOkApiCollection(endpoints.ToList(),
                    new Pagination(endpoints.Count(), 1, endpoints.Count()));

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(
                    (Int32)HttpStatusCode.InternalServerError,
                    "Could not get End Points", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_EndPoints_RequestUri}', {ServicesController_EndPoints_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }

		/// <summary>
		/// Gets Services By service ids
		/// </summary>
		/// <returns>A HTTP Status 200 with the requested Services</returns>
		[HttpGet("GetByServiceIds")]
        [ProducesResponseType(200, Type = typeof(IEnumerable<Service>))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.NotFound, Type = typeof(Error))]
        [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [ActionName(nameof(GetByServiceIds))]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
        public ActionResult<ApiCollection> GetByServiceIds([FromQuery]List<int> serviceIds, bool includeDeleted=false)
        {
            // Returns light service objects for the ids given as repeated serviceIds query values,
            // as one page sized to the result. No id is checked for existence, so the list holds
            // whatever the manager finds.
            try
            {
                var services = _serviceManager.GetLightByServiceIds(serviceIds, includeDeleted);

                var collection = HttpContext.GetOkApiCollection(services,
					new Pagination(services.Count(), 1, services.Count()));
    
                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection((Int32)HttpStatusCode.InternalServerError, "Could not get Services", ex);

                _logger.LogError(ex, "Uri: '{ServicesController_GetByServiceIds_RequestUri}', {ServicesController_GetByServiceIds_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }

        /// <summary>
        /// Gets all Custom Meta Data
        /// </summary>
        /// <returns>A HTTP Status 200</returns>
		[HttpGet]
	    [ProducesResponseType(201, Type = typeof(CustomMetaData))]
	    [ProducesResponseType((int)HttpStatusCode.Unauthorized, Type = typeof(Error))]
	    [ProducesResponseType((int)HttpStatusCode.InternalServerError, Type = typeof(Error))]
        [ActionName(nameof(CustomMetaDatas))]
        [Route(nameof(CustomMetaDatas))]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Services")]
        public virtual ActionResult<ApiCollection> CustomMetaDatas()
        {
            // Lists the custom meta data definitions for the services repository type; Pagination
            // gets the list count with -1 for page and size.
            try
            {
                var list = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Services);

                var collection = HttpContext.GetOkApiCollection(list,
                    new Pagination(list.Count, -1, -1));

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper
                    .GetApiCollection((Int32)HttpStatusCode.InternalServerError, "Could not load Custom Meta Datas", ex);

                _logger.LogError(ex, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}",
                    HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, collection);
            }
        }

        /// <summary>
        /// Produces the header value for Contracts. When the shortcut does not apply, the manager
        /// counts all contracts for serviceId with no text filter, the same count the
        /// includeDeleted path uses.
        /// </summary>
        private int UnfilteredContractCount(string filter, int? serviceId, int totalNumberOfContracts)
        {
            // Use same number of items only if there is no filter and does not define service id
            var unfilteredNumberOfItems = string.IsNullOrEmpty(filter) && !serviceId.HasValue
                ? totalNumberOfContracts
                : _contractManager.CountAll(serviceId: serviceId);

            return unfilteredNumberOfItems;
        }

        /// <summary>
        /// Fills the given service in place from several managers and overwrites every property it
        /// sets on each call. ServiceId must be set, since each lookup casts or reads it and a null
        /// id throws. The flags let callers skip integrations and custom meta data, and contracts
        /// are loaded only when the UseContracts parameter was true.
        /// </summary>
        internal void SetCustomFieldsAndCustomMetaDatas(Service service, bool getIntegrations = true, bool includeCustomMetaDatas = true)
        {
            // Custom Fields
            service.CustomFields =
                _customFieldManager.GetCustomFieldsByServiceId((int)service.ServiceId);

            // Custom Meta Data
            if (includeCustomMetaDatas)
            {
                service.CustomMetaDatas =
                    _customMetaDataManager
                        .GetCustomMetaDatasByServiceId((int)service.ServiceId);
            }

            // Each relation list is fetched with the service's own within-system flag as the
            // direction argument, so the result depends on those stored flags.
            service.ServiceRelationsInbound = _serviceManager.GetAllServiceRelations(service, service.IsInboundWithinSystem);
            service.ServiceRelationsOutbound = _serviceManager.GetAllServiceRelations(service, service.IsOutboundWithinSystem);

            // Resources are limited by the current user's resource access, so two users can get
            // different resource lists for the same service.
            service.Resources = _resourceManager.GetAllResourcesByServiceId(
                _userService.GetCurrentResourceAccess(), service.ServiceId.Value, -1, -1);
            
            if (getIntegrations)
            {
                service.Integrations =
                    _integrationManager.GetAllByServiceId((int) service.ServiceId);
            }

            if(_useContracts)
            {
                service.Contracts = _contractManager.GetLightByService((int) service.ServiceId);
            }

            // Resetting first means any resource the manager does not update reports zero rather
            // than an earlier value; a null or empty list skips both steps.
            if (service.Resources != null && service.Resources.Count > 0)
            {
                // Set MonitorViews to 0
                service.Resources.ForEach(r => r.MonitorViewsCount = 0);

                // Change MonitorViews for each resource
                _resourceManager.MonitorViewsCount(service.Resources);
            }
        }

        /// <summary>
        /// Header value for Systems. When a filter is set, the manager counts systems with services
        /// again without the filter but with the same includeDeleted choice. For example, filter
        /// erp matching 3 of 40 systems yields 40.
        /// </summary>
        private int UnfilteredSystemCount(string filter, bool includeDeleted, int totalNumberOfItems)
        {
            // Use same number of items only if there is no filter
            var unfilteredNumberOfItems = string.IsNullOrEmpty(filter)
                ? totalNumberOfItems
                : _systemManager.CountByServices(includeDeleted);

            return unfilteredNumberOfItems;
        }

        /// <summary>
        /// Header value for List. The filtered total is reused only when text, direction and system
        /// filters are all absent. Otherwise the manager counts every service, or every active one
        /// when includeDeleted is false, with no filters at all. For example, with includeDeleted
        /// false and systemId 5 matching 12 services, the header shows CountAllActive(), such as
        /// 80, not 12.
        /// </summary>
        private int UnfilteredCount(
            bool includeDeleted, string filter, Direction? direction, int? systemId, int totalNumberOfServices)
        {
            int unfilteredNumberOfItems;

            // Use same number of items only if there is no filter
            if (string.IsNullOrEmpty(filter) && direction == null && systemId == null)
            {
                unfilteredNumberOfItems = totalNumberOfServices;
            }
            else
            {
                unfilteredNumberOfItems = includeDeleted
                    ? _serviceManager.CountAll()
                    : _serviceManager.CountAllActive();

            }

            return unfilteredNumberOfItems;
        }

        #endregion
    }
}
