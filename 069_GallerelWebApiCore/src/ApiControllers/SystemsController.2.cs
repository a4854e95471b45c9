namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Every action returns a Collection+JSON envelope from ApiCollectionHelper. Paged lists also
/// report an X-Unfiltered-Number-Of-Items value so clients can show "n of m". Failures are logged
/// with the request URI and answered with a 500 envelope.
/// </summary>
[ApiController]
[Route("api/Systems")]
[DisableDefaultModelStateValidation(Order = int.MinValue)]
public class SystemsController : ControllerBase
{
    /// <summary>
    /// This is the controller's route segment as a static value. It is kept separate from the
    /// literal in the Route attribute above.
    /// </summary>
    internal static string RoutePrefix = "Systems";

    private readonly ILogger<SystemsController> _logger;
    private readonly SystemManager _systemManager;
    private readonly ServiceManager _serviceManager;
    private readonly CustomMetaDataManager _customMetaDataManager;
    private readonly IntegrationManager _integrationManager;
    private readonly CustomFieldManager _customFieldManager;
    private readonly ContractManager _contractManager;
    private readonly CustomMetaDataService _customMetaDataService;
    private readonly C4DiagramRepository _c4DiagramRepository;

    public SystemsController(ILogger<SystemsController> logger, SystemManager systemManager, ServiceManager serviceManager, CustomMetaDataManager CustomMetaDataManager, IntegrationManager integrationManager, CustomFieldManager customFieldManager, ContractManager contractManager, CustomMetaDataService customMetaDataService, C4DiagramRepository c4DiagramRepository)
    {
        _logger = logger;
        _systemManager = systemManager;
        _serviceManager = serviceManager;
        _customMetaDataManager = CustomMetaDataManager;
        _integrationManager = integrationManager;
        _customFieldManager = customFieldManager;
        _contractManager = contractManager;
        _customMetaDataService = customMetaDataService;
        _c4DiagramRepository = c4DiagramRepository;
    }

    /// <summary>
    /// Get all Systems.
    /// </summary>
    /// <param name="includeDeleted">If true all Systems will be gotten including those marked as deleted; otherwise only the ones not deleted.</param>
    /// <param name="numberOfItems">Maximum items in the response per page.</param>
    /// <param name="page">The collection of items based on number of items on a page and the total number of items.</param>
    /// <param name="filter"></param>
    /// <param name="orderBy"></param>
    /// <param name="customMetaDataFiltersJson">Containing json string for filters of custom meta data fields</param>
    /// <param name="includeCustomFields">Flag to show custom fields.</param>
    /// <param name="matchNameOnly"></param>
    /// <param name="componentTypeCategory">Filter on Component Type Category, available Categories are stored in the Global Meta Data Repository in the requested repository.</param>
    /// <param name="componentTypeId">If users filter on specific Component Type Category, this is the id of that category.</param>
    /// <param name="c4Type">Filter systems by C4 diagram usage type.</param>
    /// <returns>
    /// A Collection+JSON object containing the collection and a list of all Systems.
    /// </returns>
    [Route("")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<Gallerel.Libraries.Model.Config.System>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", bool includeCustomFields = false, string orderBy = null, string customMetaDataFiltersJson = null, bool matchNameOnly = false, string componentTypeCategory = null, int? componentTypeId = null, int? c4Type = null)
    {
        try
        {
            // An empty or null JSON string is handed to the service as is. Both the empty-filter
            // test and the custom meta data branch below depend on what it returns.
            List<CustomMetaDataFilter> filters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

            IList<Gallerel.Libraries.Model.Config.System> itemsOnPage = new List<Gallerel.Libraries.Model.Config.System>();
            var count = 0;
            var unFilteredCount = 0;
            var hasOtherFilters = (filters != null && filters.Count > 0) || !string.IsNullOrEmpty(componentTypeCategory) || componentTypeId.HasValue || c4Type.HasValue;

            // A null includeDeleted is treated as false, so only active systems are counted and
            // listed.
            if (includeDeleted.HasValue && includeDeleted.Value)
            {
                count = _systemManager.CountAll(filter, filters, matchNameOnly, componentTypeCategory, componentTypeId, c4Type);

                // When filter is empty, count is reused only if no meta data, component type or C4
                // filters narrowed it; otherwise the full total is counted. Example: no text, a
                // meta data filter matching 3 of 40 systems gives 3 and 40.
                unFilteredCount = UnfilteredCount(includeDeleted.Value, filter, hasOtherFilters ? _systemManager.CountAll() : count);

                // When the requested page is outside the count, no items are fetched. The response
                // then has an empty list while still reporting the real count and page.
                if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                {
                    itemsOnPage = _systemManager.GetAll(numberOfItems, page, filter, orderBy, filters, matchNameOnly, componentTypeCategory, componentTypeId, c4Type);
                }
            }
            else
            {
                count = _systemManager.CountAllActive(filter, filters, matchNameOnly, componentTypeCategory, componentTypeId, c4Type);
                unFilteredCount = UnfilteredCount(false, filter, hasOtherFilters ? _systemManager.CountAllActive() : count);

                if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                {
                    itemsOnPage = _systemManager.GetAllActive(numberOfItems, page, filter, orderBy, filters, matchNameOnly, componentTypeCategory, componentTypeId, c4Type);
                }
            }

            if (includeCustomFields)
            {
                foreach (var system in itemsOnPage)
                {
                    // Custom meta data is only attached when the request carries no custom meta
                    // data filters. When filters are present, each system keeps whatever
                    // CustomMetaDatas the manager returned with it. Custom fields are loaded in
                    // both cases.
                    UpdateItemValues(system, filters is null || filters.Count == 0);
                }
            }

            // The page is copied with ToList before being wrapped, and the header value is the
            // count as a decimal string.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, itemsOnPage.ToList(), new Pagination(count, page, numberOfItems),
                new Dictionary<string, string>
                {
                        { "X-Unfiltered-Number-Of-Items", unFilteredCount.ToString() }
                });

            return Ok(apiCollection);
        }
        catch (Exception err)
        {
            // The message names no id because List has none. Details go only to the log.
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"There is a problem to List the Systems.");
            _logger.LogError(err, "Uri: '{SystemsController_List_RequestUri}', {Systems_List__ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, result);
        }
    }

    /// <summary>
    /// Get System by id.
    /// </summary>
    /// <param name="id">Id of System to get.</param>
    /// <returns>
    /// A Collection+JSON object containing the given System or null if system doesn't exist.
    /// </returns>
    [Route("{id:int}")]
    [HttpGet()]
    [ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.System), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> Get(int id)
    {
        try
        {
            var testSystem = this._systemManager.GetById(id);

            if (testSystem == null)
            {
                var apiCollectionMessage = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided System id does not match with any of the existing Systems.");

                return NotFound(apiCollectionMessage);
            }

            // Update additional properties/anchors
            UpdateItemValues(testSystem);

            // The system is returned with its anchors already reloaded and its Services cleared.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, testSystem);

            return Ok(apiCollection);
        }
        catch (Exception err)
        {
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not get System by id: {id}");
            _logger.LogError(err, "Uri: '{SystemsController_Get_RequestUri}', {Systems_Get__ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, result);
        }
    }

    /// <summary>
    /// Get System by Name.
    /// </summary>
    /// <param name="name">Name of System to get.</param>
    /// <returns>A Collection+JSON object containing the given System.</returns>
    [Route("GetByName")]
    [HttpGet()]
    [ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.System), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> GetByName(string name)
    {
        // This action has no try/catch. Exceptions from the lookup go to the ASP.NET Core pipeline
        // instead of producing this controller's 500 envelope.
        var testSystem = this._systemManager.GetByName(name);

        if (testSystem == null)
        {
            var apiCollectionMessage = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided system name '{name}' does not match with any of the existing systems.");

            return NotFound(apiCollectionMessage);
        }

        // Update additional properties/anchors
        UpdateItemValues(testSystem);

        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, testSystem);

        return Ok(apiCollection);
    }

    /// <summary>
    /// Get Systems by Service Ids.
    /// </summary>
    /// <param name="serviceIds">Integer array of Service Ids to get Systems for.</param>
    /// <returns>A Collection+JSON object containing the corresponding Systems.</returns>
    [Route("GetByServiceIds")]
    [HttpGet()]
    [ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.System), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> GetByServiceIds([FromQuery] int[] serviceIds)
    {
        // There is one lookup per service id, in the given order. Ids with no system are skipped,
        // and two services of the same system add that system twice. An empty array gives an empty
        // list.
        var systems = new List<Gallerel.Libraries.Model.Config.System>();

        for (int i = 0; i < serviceIds.Length; i++)
        {
            var system = _systemManager.GetSystemByServiceId(serviceIds[i]);

            if (system != null)
            {
                systems.Add(system);
            }
        }

        // Pagination values of -1 mark the result as unpaged.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, systems, new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(-1, -1, -1));

        return Ok(apiCollection);

    }

    /// <summary>
    /// Delete System.
    /// </summary>
    /// <param name="id">Id of System to delete.</param>
    /// <returns>
    /// A Collection+JSON object containing additional information.
    /// </returns>
    [Route("{id:int}")]
    [HttpDelete()]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> Delete(int id)
    {
        try
        {
            // Each write gets a new sequential GUID that is passed to the manager as its
            // correlation token.
            var correlationToken = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

            // The system is looked up and handed to Delete without a not-found check. Whatever the
            // manager does with a missing id decides the response, and an exception becomes a 500.
            _systemManager.Delete(_systemManager.GetById(id), correlationToken);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, Gallerel.Libraries.Model.Api.v1_0.ActionStatus.SUCCESS.ToString());

            return Ok(apiCollection);
        }
        catch (Exception err)
        {
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not delete System with Id: {id}");
            _logger.LogError(err, "Uri: '{SystemsController_Delete_RequestUri}', {Systems_Delete__ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, result);
        }
    }

    /// <summary>
    /// Restore System.
    /// </summary>
    /// <param name="id">Id of System to restore.</param>
    /// <returns>
    /// A Collection+JSON object containing additional information.
    /// </returns>
    [Route("{id:int}/Restore")]
    [HttpPut()]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> Restore(int id)
    {
        try
        {
            var correlationToken = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

            // Only the id is filled in on the System passed to Restore. No lookup is done first.
            _systemManager.Restore(new Gallerel.Libraries.Model.Config.System() { SystemId = id }, correlationToken);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, Gallerel.Libraries.Model.Api.v1_0.ActionStatus.SUCCESS.ToString());

            return Ok(apiCollection);
        }
        catch (Exception err)
        {
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not restore System with Id: {id}");
            _logger.LogError(err, "Uri: '{SystemsController_Restore_RequestUri}', {Systems_Restore__ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, result);
        }
    }

    /// <summary>
    /// Edit System.
    /// </summary>
    /// <param name="id">Id of System to edit.</param>
    /// <param name="data">System object to save.</param>
    /// <returns>
    /// A Collection+JSON object containing the given System.
    /// </returns>
    [Route("{id:int}")]
    [HttpPut()]
    [ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.System), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> Edit(int id, Gallerel.Libraries.Model.Config.System data)
    {
        try
        {
            var countSystemCheck = this._systemManager.GetById(id);

            if (countSystemCheck == null)
            {
                var apiCollectionMessage = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided System id '{id}' does not match with any of the existing Systems.");

                return NotFound(apiCollectionMessage);
            }

            // Set SystemId
            data.SystemId = id;

            var errors = ValidationHelper.ValidateItem(data);

            bool nameAvailable;

            // The comparison ignores case, so a rename that changes only letter case skips the
            // availability check. Any other name change must be free across all systems.
            if (string.Compare(countSystemCheck.Name, data.Name, true) == 0)
            {
                // Just go ahead and save name did not change.
                nameAvailable = true;
            }
            else
            {
                nameAvailable = this._systemManager.IsNameAvailable(data.Name);
            }

            if (!nameAvailable)
            {
                errors.Add(new Error() { Title = "System name", Message = "System name already in use on another System" });
            }

            if (errors.Count > 0)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s) ", errors);

                return BadRequest(apiCollection);
            }

            var correlationToken = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

            // The saved instance replaces the looked-up one, so the response shows the state after
            // the save.
            countSystemCheck = this._systemManager.Save(data, correlationToken);


            UpdateItemValues(countSystemCheck);

            var answerResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, countSystemCheck);

            return Ok(answerResult);
        }
        catch (Exception err)
        {
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not edit System with Id: {id}");
            _logger.LogError(err, "Uri: '{SystemsController_Edit_RequestUri}', {Systems_Edit__ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, result);
        }
    }

    /// <summary>
    /// Add a new System.
    /// </summary>
    /// <param name="data">System object to save.</param>
    /// <returns>
    /// A Collection+JSON object containing the new System.
    /// </returns>
    [Route("")]
    [HttpPost(), ActionName("Add")]
    [ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.System), 201)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> Add(Gallerel.Libraries.Model.Config.System data)
    {
        try
        {
            var errors = ValidationHelper.ValidateItem(data);

            // Validation errors and a name clash are collected together, so one 400 response can
            // list all of them.
            if (!this._systemManager.IsNameAvailable(data.Name))
            {
                errors.Add(new Error() { Title = "System name", Message = "System name already in use on another System" });
            }

            if (errors.Count > 0)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s) ", errors);

                return BadRequest(apiCollection);
            }

            var correlationToken = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

            // The response is built from what Save returned, not from the posted body.
            var saveResult = _systemManager.Save(data, correlationToken);

            UpdateItemValues(saveResult);

            var answerResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, saveResult);

            // The Created location is the URI of this request, not a URI of the new system.
            return Created(HttpContext.GetRequestUriString(), answerResult);

        }
        catch (Exception err)
        {
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not add the System");
            _logger.LogError(err, "Uri: '{SystemsController_Add_RequestUri}', {Systems_Add__ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, result);
        }
    }

    /// <summary>
    /// Custom fields are always reloaded by SystemId, so the system must have an id. A system
    /// without one throws on .Value.
    /// </summary>
    private void UpdateItemValues(Gallerel.Libraries.Model.Config.System system, bool includeCustomMetaDatas = true)
    {
        // Update anchors for CustomFields
        system.CustomFields = _customFieldManager.GetCustomFieldsBySystemId(system.SystemId.Value);

        // Get any values for CustomMetaDatas affecting system
        if (includeCustomMetaDatas)
        {
            // When includeCustomMetaDatas is false, the existing CustomMetaDatas value is left
            // untouched rather than cleared.
            system.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasBySystemId(system.SystemId.Value);
        }

        // Services are cleared on every system sent back from this controller. A system's services
        // are served by the paged {id}/Services endpoint instead.
        system.Services = null;
    }

    /// <summary>
    /// Duplicate System and update with received name.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="data"></param>
    /// <returns>A Collection+JSON object containing the duplicated System.</returns>
    [Route("{id:int}/Duplicate")]
    [HttpPost()]
    [ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.System), 201)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> Duplicate(int id, ItemName data)
    {
        try
        {
            var errors = ValidationHelper.ValidateItem(data);

            // Input is checked before the source system is read, so a taken name gets a 400 even
            // when the source id does not exist.
            if (!this._systemManager.IsNameAvailable(data.Name))
            {
                errors.Add(new Error() { Title = "System name", Message = "The System name is already in use" });
            }

            if (errors.Count > 0)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s) ", errors);

                return BadRequest(apiCollection);
            }

            // Serialising and deserialising with Json.NET gives a copy that shares no object
            // references with the instance GetById returned. Renaming and clearing the id below
            // therefore change only the copy. If the source id does not exist, the round trip
            // yields null and the next line throws, which ends in the 500 branch.
            var duplicatedSystem = Newtonsoft.Json.JsonConvert.DeserializeObject<Gallerel.Libraries.Model.Config.System>(Newtonsoft.Json.JsonConvert.SerializeObject(this._systemManager.GetById(id)));
            // This runs before the name and id are changed, so the copy picks up the source
            // system's custom fields and custom meta data and carries them into the save.
            UpdateItemValues(duplicatedSystem);

            duplicatedSystem.Name = data.Name;
            // The id is cleared so the copy carries none of the source system's identity into
            // Save. The name was already checked for availability above.
            duplicatedSystem.SystemId = default;

            // Update Custom Values
            duplicatedSystem.UpdateCustomValueBeforeDuplicate();

            var correlationToken = Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

            duplicatedSystem = _systemManager.Save(duplicatedSystem, correlationToken);

            // Update anchors
            UpdateItemValues(duplicatedSystem);

            var answerResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, duplicatedSystem);

            return Created(HttpContext.GetRequestUriString(), answerResult);
        }
        catch (Exception err)
        {
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not duplicate the System");
            _logger.LogError(err, "Uri: '{SystemsController_Duplicate_RequestUri}', {Systems_Duplicate__ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, result);
        }
    }

    /// <summary>
    /// Check if the System name are in use.
    /// </summary>
    /// <param name="name">Name of System to check if exists.</param>
    /// <param name="id">Id of System to exclude when checking.</param>
    /// <returns>
    /// A Collection+JSON object containing the given System.
    /// </returns>
    [Route("IsNameAvailable")]
    [Route("{id:int}/IsNameAvailable")]
    [HttpGet(), ActionName("IsNameAvailable")]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
    {
        try
        {
            // Only null or empty names are rejected here. A name of only whitespace goes on to the
            // availability check.
            if (name == null || name.Length == 0)
            {
                var answer = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Name must be set");

                return BadRequest(answer);
            }

            var isAvailable = false;

            // Check if obviously the same name
            if (id.HasValue)
            {
                var countSystemCheck = this._systemManager.GetById(id.Value);

                // An id that matches no system gives 404 rather than a plain availability answer.
                if (countSystemCheck == null)
                {
                    var apiCollectionMessage = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided System id '{id}' does not match with any of the existing System.");

                    return NotFound(apiCollectionMessage);
                }

                // A name equal to the system's own current name, ignoring case, counts as
                // available. Otherwise availability falls back to the global check below.
                if (string.Compare(countSystemCheck.Name, name, true) == 0)
                {
                    isAvailable = true;
                }
            }

            if (!isAvailable)
            {
                isAvailable = _systemManager.IsNameAvailable(name);
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, isAvailable);

            return Ok(apiCollection);
        }

        catch (Exception err)
        {
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not check name for the Systems");
            _logger.LogError(err, "Uri: '{SystemsController_IsNameAvailable_RequestUri}', {Systems_IsNameAvailable__ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, result);
        }
    }

    /// <summary>
    /// Get all Integrations.
    /// </summary>
    /// <param name="id">Id of System to get Integrations for.</param>
    /// <param name="includeDeleted">If true all Integrations will be gotten including those marked as deleted; otherwise only the ones not deleted.</param>
    /// <param name="numberOfItems">Maximum items in the response per page.</param>
    /// <param name="page">The collection of items based on number of items on a page and the total number of items.</param>
    /// <param name="filter"></param>
    /// <param name="orderBy"></param>
    /// <returns>
    /// A Collection+JSON object containing the collection and a list of all Integrations.
    /// </returns>
    [Route("{id:int}/Integrations")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<Gallerel.Libraries.Model.Config.Integration>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> Integrations(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
    {
        try
        {
            // This stays an empty list when the page is out of range, so the response is empty
            // with the real count.
            IList<Gallerel.Libraries.Model.Config.Integration> result = new List<Gallerel.Libraries.Model.Config.Integration>();

            int count = 0;
            int unFilteredCount = 0;

            if (includeDeleted.HasValue && includeDeleted.Value)
            {
                count = _integrationManager.CountAllBySystemId(id, filter);

                unFilteredCount = UnfilteredIntegrationCount(id, includeDeleted.Value, filter, count);

                if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                {
                    // The Light queries are used for both scopes, so integrations come back in
                    // their reduced form.
                    result = _integrationManager.GetLightBySystemId(id, numberOfItems, page, filter, orderBy);
                }
            }
            else
            {
                count = _integrationManager.CountActiveBySystemId(id, filter);
                unFilteredCount = UnfilteredIntegrationCount(id, false, filter, count);

                if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
                {
                    result = _integrationManager.GetActiveLightBySystemId(id, numberOfItems, page, filter, orderBy);
                }
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, resultList: result.ToList(),
                new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(count, page, numberOfItems),
               new Dictionary<string, string>
               {
                        { "X-Unfiltered-Number-Of-Items", unFilteredCount.ToString() }
               });

            return Ok(apiCollection);
        }
        catch (Exception err)
        {
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not get Integrations");
            _logger.LogError(err, "Uri: '{SystemsController_Integrations_RequestUri}', {Systems_Integrations__ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, result);
        }
    }

    /// <summary>
    /// Get all Services.
    /// </summary>
    /// <param name="id">Id of System to get Services for.</param>
    /// <param name="includeDeleted">If true all Services will be gotten including those marked as deleted; otherwise only the ones not deleted.</param>
    /// <param name="numberOfItems">Maximum items in the response per page.</param>
    /// <param name="page">The collection of items based on number of items on a page and the total number of items.</param>
    /// <param name="filter"></param>
    /// <param name="directions"></param>
    /// <param name="orderBy"></param>
    /// <returns>
    /// A Collection+JSON object containing the collection and a list of all Services.
    /// </returns>
    [Route("{id:int}/Services")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<Gallerel.Libraries.Model.Config.Service>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> Services(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string directions = null, string orderBy = null)
    {
        try
        {
            IList<Gallerel.Libraries.Model.Config.Service> result = new List<Gallerel.Libraries.Model.Config.Service>();

            int count = 0;
            int unFilteredCount = 0;

            List<Gallerel.Libraries.Model.Config.Direction> directionsList = null;

            // Update directions if set
            if (!string.IsNullOrWhiteSpace(directions))
            {
                // Directions arrive as a JSON array in the query string. Malformed JSON throws
                // here and is answered with a 500, not a 400.
                directionsList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Gallerel.Libraries.Model.Config.Direction>>(directions);
            }

            // The same includeDeleted test picks both the count and the page query below, so the
            // total and the items always use the same scope.
            count = includeDeleted.HasValue && includeDeleted.Value ? _serviceManager.CountAll(filter, directionsList, id) : _serviceManager.CountAllActive(filter, directionsList, id);

            unFilteredCount = UnfilteredServiceCount(filter, directionsList, includeDeleted.HasValue && includeDeleted.Value, id, count);

            if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
            {
                result = includeDeleted.HasValue && includeDeleted.Value ? _serviceManager.GetAll(numberOfItems, page, filter, orderBy, directionsList, id).ToList() : _serviceManager.GetAllActive(numberOfItems, page, filter, orderBy, directionsList, id).ToList();
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result,
                new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(count, page, numberOfItems),
               new Dictionary<string, string>
               {
                        { "X-Unfiltered-Number-Of-Items", unFilteredCount.ToString() }
               });

            return Ok(apiCollection);
        }
        catch (Exception err)
        {
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not get Services");
            _logger.LogError(err, "Uri: '{SystemsController_Services_RequestUri}', {Systems_Services__ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, result);
        }
    }

    /// <summary>
    /// Get all Contracts for System.
    /// </summary>
    /// <param name="id">Id of System to get Contracts for.</param>
    /// <param name="includeDeleted">If true all Contracts will be gotten including those marked as deleted; otherwise only the ones not deleted.</param>
    /// <param name="numberOfItems">Maximum items in the response per page.</param>
    /// <param name="page">The collection of items based on number of items on a page and the total number of items.</param>
    /// <param name="filter"></param>
    /// <param name="orderBy"></param>
    /// <returns>
    /// A Collection+JSON object containing the collection and a list of all Contracts.
    /// </returns>
    [Route("{id:int}/Contracts")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<Gallerel.Libraries.Model.Config.Contract>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public ActionResult<ApiCollection> Contracts(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
    {
        try
        {
            IList<Gallerel.Libraries.Model.Config.Contract> result = new List<Gallerel.Libraries.Model.Config.Contract>();

            int count = 0;
            int unFilteredCount = 0;

            count = includeDeleted.HasValue && includeDeleted.Value ? _contractManager.CountAll(filter, id) : _contractManager.CountAllActive(filter, id);

            unFilteredCount = UnfilteredContractCount(filter, id, includeDeleted.HasValue && includeDeleted.Value, count);

            if (ValidationHelper.ValidPaginationGetAll(count, numberOfItems, page))
            {
                // ToList runs inside each branch, so the manager query runs here and not when the
                // response is built.
                result = includeDeleted.HasValue && includeDeleted.Value ? _contractManager.GetAll(numberOfItems, page, filter, orderBy, id).ToList() : _contractManager.GetAllActive(numberOfItems, page, filter, orderBy, id).ToList();
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result.ToList(),
                new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(count, page, numberOfItems),
               new Dictionary<string, string>
               {
                        { "X-Unfiltered-Number-Of-Items", unFilteredCount.ToString() }
               });

            return Ok(apiCollection);
        }
        catch (Exception err)
        {
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not get Contracts");
            _logger.LogError(err, "Uri: '{SystemsController_Contracts_RequestUri}', {Systems_Contracts__ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, result);
        }
    }

    /// <summary>
    /// Get all relevant Custom Meta Datas.
    /// </summary>
    /// <returns>
    /// A Collection+JSON object containing the collection and a list of all Custom Meta Datas.
    /// </returns>
    [Route("CustomMetaDatas")]
    [HttpGet(), ActionName("CustomMetaDatas")]
    [ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.CustomMetaData), 201)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    public virtual ActionResult<ApiCollection> CustomMetaDatas()
    {
        try
        {
            var items = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Systems);
            // The whole list is returned as one unpaged result. Its count is the only real
            // pagination value.
            var apiResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, items, new Pagination(items.Count, -1, -1));

            return Ok(apiResult);
        }
        catch (Exception err)
        {
            // The exception is passed into the error envelope here, unlike the other actions.
            var result = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not load Custom Meta Datas", err);
            _logger.LogError(err, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}", HttpContext.GetRequestUriString(), result.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, result);
        }
    }

    /// <summary>
    /// Get all C4 diagram usages linked to the specified System.
    /// </summary>
    /// <param name="id">Id of System to get C4 diagram usages for.</param>
    /// <returns>List of <see cref="Gallerel.Libraries.Model.Config.C4DiagramUsageModel"/> describing each diagram and element type that references this System.</returns>
    [Route("{id:int}/c4usage")]
    [HttpGet()]
    [ProducesResponseType(typeof(IEnumerable<Gallerel.Libraries.Model.Config.C4DiagramUsageModel>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Authorize(Policy = "Administrator | Repository")]
    public async Task<ActionResult> GetC4Usage(int id)
    {
        try
        {
            // The repository result is returned as is, not wrapped in a Collection+JSON envelope.
            var result = await _c4DiagramRepository.GetSystemC4UsageAsync(id);

            return Ok(result);
        }
        catch (Exception err)
        {
            _logger.LogError(err, "Could not retrieve C4 usage for System {SystemId}", id);

            // On failure only the status code is sent, with no error body.
            return StatusCode(StatusCodes.Status500InternalServerError);
        }
    }


    private int UnfilteredServiceCount(string filter, List<Gallerel.Libraries.Model.Config.Direction> directions, bool includeDeleted, int systemId, int totalNumberOfServices)
    {
        int result;
        // count is reused only when there is no text filter, no direction filter and deleted
        // services are excluded. Otherwise this recounts the system's services with an empty
        // filter and no directions, keeping the deleted or active scope. Example: filter "abc"
        // matching 2 of 9 active services gives count 2 and unfiltered 9.
        if (string.IsNullOrEmpty(filter) && (directions is null || directions.Count == 0) && !includeDeleted)
            result = totalNumberOfServices;
        else
            result = includeDeleted ? _serviceManager.CountAll("", systemId: systemId) : _serviceManager.CountAllActive("", systemId: systemId);
        return result;
    }

    private int UnfilteredContractCount(string filter, int? systemId, bool includeDeleted, int totalNumberOfContracts)
    {
        int result;
        // count is reused only when no system id is given as well as no filter and no deleted
        // items. Contracts always passes its route id, so calls from there always recount with an
        // empty filter for that system.
        if (string.IsNullOrWhiteSpace(filter) && !systemId.HasValue && !includeDeleted)
            result = totalNumberOfContracts;
        else
            result = includeDeleted ? _contractManager.CountAll("", null, systemId) : _contractManager.CountAllActive("", null, systemId);
        return result;
    }

    private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfItems)
    {
        int result;

        // No filter nade, return default count
        if (string.IsNullOrEmpty(filter))
        {
            result = totalNumberOfItems;
        }
        else
        {
            // This recount passes no filter arguments at all. It gives the total of all systems,
            // or of active ones when deleted items are excluded.
            result = includeDeleted ? _systemManager.CountAll() : _systemManager.CountAllActive();
        }
        return result;
    }

    private int UnfilteredIntegrationCount(int systemId, bool includeDeleted, string filter, int totalNumberOfItems)
    {
        int result;

        // No filter nade, return default count
        if (string.IsNullOrEmpty(filter))
        {
            result = totalNumberOfItems;
        }
        else
        {
            // The recount keeps the system and the deleted or active scope and drops only the text
            // filter.
            result = includeDeleted ? _integrationManager.CountAllBySystemId(systemId) : _integrationManager.CountActiveBySystemId(systemId);
        }
        return result;
    }
}
