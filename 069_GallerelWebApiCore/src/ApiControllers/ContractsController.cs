/*
 * Exposes contract operations over HTTP under api/Contracts, with each action checking an
 * authorization policy and then handing the data work to ContractManager and related managers and
 * services. Reads and writes pass each contract through UpdateItemValues, which attaches custom
 * fields, optional custom metadata and the resources the current user may see, and the result is
 * wrapped in an ApiCollection. Every write creates a sequential correlation id for the request and
 * passes it to the manager with the change. Batch, tag and hard-delete routes forward to shared
 * controller extension helpers. Actions wrapped in try blocks turn any exception into a logged 500
 * response with an ApiCollection error body.
 */
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Models;
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Gallerel.WebApiCore.ApiControllers
{
#nullable disable
    /// <summary>
    /// A REST API for Contracts for the Repository Service.
    /// </summary>
    [ApiController]
    [Route("api/Contracts")]
    public class ContractsController : ControllerBase
    {
        #region Fields

        /// <summary>
        /// Every action that logs uses this logger, and each one uses its own placeholder names in
        /// the message template.
        /// </summary>
        private readonly ILogger<ContractsController> _logger;
        /// <summary>
        /// In the shown actions this is passed only to the permanent-delete and delete-impact
        /// helpers.
        /// </summary>
        private readonly RepositoryHardDeleteManager _repositoryHardDeleteManager;
        private readonly IAppCache _cache;
        /// <summary>
        /// The main entry point for contracts: filtered counts and pages, lookups by id or name,
        /// name checks, saving, soft delete and restore.
        /// </summary>
        private readonly ContractManager _contractManager;
        private readonly ServiceManager _serviceManager;
        private readonly SystemManager _systemManager;
        private readonly IntegrationManager _integrationManager;
        /// <summary>
        /// Loads the resources attached to a contract and, during edits, merges back the resources
        /// the current user cannot see.
        /// </summary>
        private readonly ResourceManager _resourceManager;
        private readonly CustomFieldManager _customFieldManager;
        private readonly CustomMetaDataManager _customMetaDataManager;
        private readonly CustomMetaDataService _customMetaDataService;
        private readonly Libraries.Authorization.Services.PermissionsService _permissionsService;
        private readonly Libraries.Authorization.Services.UserService _userService;
        private readonly CustomValueService _customValueService;
        private readonly WidgetService _widgetService;
        /// <summary>
        /// Supplies the current user whose active permissions gate the Services and Systems
        /// listings.
        /// </summary>
        private readonly Libraries.Authorization.Policies.ScopedSettings _scopedSettings;
        private readonly TagManager _tagManager;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Every dependency arrives through dependency injection and is stored unchanged; the
        /// constructor calls nothing.
        /// </summary>
        public ContractsController(ILogger<ContractsController> logger, IAppCache Cache, ContractManager contractManager, ServiceManager serviceManager, SystemManager systemManager, IntegrationManager integrationManager, ResourceManager resourceManager, CustomFieldManager customFieldManager, CustomMetaDataManager customMetaDataManager, CustomMetaDataService customMetaDataService, Libraries.Authorization.Services.PermissionsService permissionsService, Libraries.Authorization.Services.UserService userService, CustomValueService customValueService, WidgetService widgetService, Libraries.Authorization.Policies.ScopedSettings scopedSettings, RepositoryHardDeleteManager repositoryHardDeleteManager, TagManager tagManager)
        {
            _repositoryHardDeleteManager = repositoryHardDeleteManager;
            _logger = logger;
            _tagManager = tagManager;
            _cache = Cache;

            _contractManager = contractManager;
            _serviceManager = serviceManager;
            _systemManager = systemManager;
            _integrationManager = integrationManager;
            _resourceManager = resourceManager;
            _customFieldManager = customFieldManager;
            _customMetaDataManager = customMetaDataManager;
            _customMetaDataService = customMetaDataService;
            _permissionsService = permissionsService;
            _userService = userService;
            _customValueService = customValueService;
            _widgetService = widgetService;
            _scopedSettings = scopedSettings;
        }

        #endregion Constructor

        #region Actions

        #region - GET Actions -

        /// <summary>
        /// Gets the Contracts
        /// </summary>
        [HttpGet]
        [Route("")]
        [ProducesResponseType(typeof(IEnumerable<Contract>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", int? systemId = null, int? serviceId = null, bool includeCustomFields = false, string orderBy = null, string customMetaDataFiltersJson = null, string componentTypeCategory = null, int? componentTypeId = null, string tagIds = null)
        {
            // The total is counted before any rows are fetched, so a page past the end can be
            // rejected without a fetch while the total is still reported.
            try
            {
                // Stays an empty list when the pagination check fails, so the response still
                // carries a valid collection with the real total.
                var results = new List<Contract>();

                var totalNumberOfItems = 0;
                var unfilteredCount = 0;

                // Parse CustomMetaData filters from JSON
                var customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                // Parse tag IDs
                var tagIdList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(tagIds);
                // Any filter besides the text filter also triggers a second, unfiltered count.
                var hasOtherFilters = systemId.HasValue || serviceId.HasValue || customMetaDataFilters?.Count > 0 || !string.IsNullOrEmpty(componentTypeCategory) || componentTypeId.HasValue || tagIdList?.Count > 0;

                // A null includeDeleted is treated like false, so by default only active contracts
                // are counted and returned.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    // The count takes the same filters as GetAll below, so the total in Pagination
                    // matches the rows that can be paged through; orderBy only matters for the
                    // fetch.
                    totalNumberOfItems = _contractManager.CountAll(filter, systemId, serviceId, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIdList);
                    // The true argument makes the unfiltered count include deleted contracts,
                    // matching this branch.
                    unfilteredCount = hasOtherFilters ? _contractManager.CountAll() : UnfilteredCount(true, filter, totalNumberOfItems);

                    // Rows are fetched only when the helper accepts this page and page size
                    // against the total; otherwise results stays empty.
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        // The page is materialized with ToList so the custom-field loop below
                        // works on a fixed list.
                        results = _contractManager.GetAll(numberOfItems, page, filter, orderBy, systemId, serviceId, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIdList).ToList();
                    }
                }
                else
                {
                    // Same flow as the branch above, limited to active contracts.
                    totalNumberOfItems = _contractManager.CountAllActive(filter, systemId, serviceId, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIdList);
                    unfilteredCount = hasOtherFilters ? _contractManager.CountAllActive() : UnfilteredCount(false, filter, totalNumberOfItems);

                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        results = _contractManager.GetAllActive(numberOfItems, page, filter, orderBy, systemId, serviceId, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIdList).ToList();
                    }
                }

                // Custom fields mean several extra lookups per row, so they are attached only on
                // request; a page of 25 makes 25 calls to UpdateItemValues.
                if (includeCustomFields)
                {
                    foreach (var item in results)
                    {
                        // Custom metadata is attached only when parsing produced a null or empty
                        // filter list; for example, a null customMetaDataFiltersJson loads
                        // metadata, while any parsed metadata filter skips it.
                        UpdateItemValues(item, (customMetaDataFilters == null || customMetaDataFilters.Count == 0));
                    }
                }

                // Pagination is built from the filtered total, the page and the page size. The
                // unfiltered total goes alongside as the X-Unfiltered-Number-Of-Items entry, so a
                // client can show, for example, 12 of 340.
                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, results, new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });

                return Ok(collection);
            }
            catch (Exception ex)
            {
                // Failures in filter parsing, counting, fetching or enrichment all end here, and
                // the exception is embedded in the error collection.
                var collection = ApiCollectionHelper.GetApiCollection(500, "Failed to get Contracts with query parameters", ex);
                // Structured placeholders record the request URI and the collection's formatted
                // error text as separate log properties.
                _logger.LogError(ex, "Uri: '{Contracts_List_RequestUri}', {Contracts_List_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
                return StatusCode(500, collection);
            }
        }

        /// <summary>
        /// Gets Contract of specific Id
        /// </summary>
        [HttpGet]
        [Route("{id:int}")]
        [ProducesResponseType(typeof(Contract), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                // GetById returns null for an unknown id, and the next check turns that into a 404
                // instead of an exception.
                var result = _contractManager.GetById(id);
                if (result == null)
                {
                    // Not found.
                    ApiCollection collectionForNotFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The specified Contract with id '{id}' did not match any of the existing Contracts.");
                    return NotFound(collectionForNotFound);
                }

                // The contract is enriched only after the not-found check, because
                // UpdateItemValues reads ContractId.Value.
                UpdateItemValues(result);

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);

                return Ok(collection);
            }
            catch (Exception ex)
            {
                // The id goes into the message, so both the log entry and the response identify
                // which contract failed.
                var collection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get Contract with Id: {id}", ex);
                _logger.LogError(ex, "Uri: '{Contracts_Get_RequestUri}', {Contracts_Get_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
                return StatusCode(500, collection);
            }
        }

        /// <summary>
        /// Gets Contract of specific name
        /// </summary>
        [HttpGet]
        [Route("GetByName")]
        [ProducesResponseType(typeof(Contract), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
        public ActionResult<ApiCollection> GetByName(string name)
        {
            // Looks up the contract by name; a null result becomes a 404 that echoes the name.
            var result = _contractManager.GetByName(name);
            if (result == null)
            {
                // Not found.
                ApiCollection collectionForNotFound = ApiCollectionHelper.GetApiCollection(404, "Not Found. The specified Contract with name '" + name + "' did not match any of the existing Contracts.");
                return NotFound(collectionForNotFound);
            }

            // The same enrichment as Get, so both lookups return contracts in the same shape.
            UpdateItemValues(result);

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, result);

            return Ok(collection);
        }

        /// <summary>
        /// Gets all Services for Contracts
        /// </summary>
        [HttpGet]
        [Route("Services")]
        [ActionName("Services")]
        [ProducesResponseType(typeof(IEnumerable<Service>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
        public ActionResult<ApiCollection> Services(bool includeDeletedContracts = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                var results = new List<Service>();

                var totalNumberOfItems = 0;
                var unfilteredCount = 0;


                // Besides the route policy, the user's active permissions must include contracts
                // read. Without it the action still answers 200, with an empty list and zero
                // totals.
                if (Permission.IsPermitted(_permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser), PermissionObjectTypes.ConfigurationRepositoryContractsRead))
                {
                    // includeDeletedContracts is passed to both the count and the fetch, so the
                    // total and the page are drawn from the same set of services.
                    totalNumberOfItems = _serviceManager.CountByContracts(includeDeletedContracts, filter);
                    // A second count with an empty filter runs only when a text filter was given;
                    // otherwise the total is reused.
                    unfilteredCount = UnfilteredServiceCount(filter, includeDeletedContracts, totalNumberOfItems);

                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        results = _serviceManager.GetByContracts(includeDeletedContracts, numberOfItems, page, filter, orderBy);
                    }
                }

                // This line is reached on the no-permission path too, with both counts left at
                // zero.
                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, results, new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(500, "Failed to get Services in Contracts", ex);
                _logger.LogError(ex, "Uri: '{Contracts_Services_RequestUri}', {Contracts_Services_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
                return StatusCode(500, collection);
            }
        }

        /// <summary>
        /// Gets all Systems for Contracts
        /// </summary>
        [HttpGet]
        [Route("Systems")]
        [ActionName("Systems")]
        [ProducesResponseType(typeof(IEnumerable<Libraries.Model.Config.System>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
        public ActionResult<ApiCollection> Systems(bool includeDeletedContracts = false, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                var results = new List<Libraries.Model.Config.System>();

                var totalNumberOfItems = 0;
                var unfilteredCount = 0;


                // The same permission gate as Services: without contracts read, the response is an
                // empty 200.
                if (Permission.IsPermitted(_permissionsService.GetCurrentUserActivePermissions(_scopedSettings.Settings.CurrentUser), PermissionObjectTypes.ConfigurationRepositoryContractsRead))
                {
                    // Mirrors Services, with SystemManager doing the counting and paging.
                    totalNumberOfItems = _systemManager.CountByContracts(includeDeletedContracts, filter);
                    unfilteredCount = UnfilteredSystemCount(filter, includeDeletedContracts, totalNumberOfItems);

                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    {
                        results = _systemManager.GetByContracts(includeDeletedContracts, numberOfItems, page, filter, orderBy);
                    }
                }

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, results, new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(500, "Could not load Systems in Contracts", ex);
                _logger.LogError(ex, "Uri: '{Contracts_Systems_RequestUri}', {Contracts_Systems_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
                return StatusCode(500, collection);
            }
        }

        /// <summary>
        /// Verifies if pair (ContractId and ServiceId exists inside other Integrations than current integration (Same ContractId and ServidId))
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("RelatedInOtherIntegrations")]
        [ActionName("RelatedInOtherIntegrations")]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
        public ActionResult<ApiCollection> RelatedInOtherIntegrations(int integrationId, int contractId, int serviceId)
        {
            try
            {
                var alreadyExist = false;
                // Every integration is loaded and filtered in memory, so the cost grows with the
                // number of integrations.
                var integrations = _integrationManager.GetAll();
                // Integrations with a null or empty contract list are dropped first, so the
                // Contracts.Any call below never reads a null list.
                var hasContracts = integrations.Where(c => c.Contracts != null && c.Contracts.Count > 0);

                if (hasContracts != null && hasContracts.Count() > 0)
                {
                    // An integration matches when it links the contract and also links the
                    // service; the two links are checked separately, not as one pair record.
                    var existingIds = hasContracts.Where(i => i.Contracts.Any(c => c.ContractId == contractId) && i.Services.Any(s => s.ServiceId == serviceId));

                    if (existingIds != null && existingIds.Count() > 0)
                    {
                        // A single match that is the caller's own integration is not a clash.
                        // Example: integration 7 alone links contract 3 and service 9, so asking
                        // with 7, 3, 9 gives false; if integration 12 links them too, the count is
                        // 2 and the answer is true.
                        if (existingIds.Count() == 1 && existingIds.FirstOrDefault(i => i.IntegrationId == integrationId) != null)
                        {
                            alreadyExist = false;
                        }
                        else
                        {
                            alreadyExist = true;
                        }
                    }
                }
                else
                {
                    // No integration has any contracts, so nothing can clash.
                    alreadyExist = false;
                }

                // The boolean itself is the payload of the OK collection.
                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, alreadyExist);

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(500, $"Failed to verify the relationship between ContractId {contractId} and ServiceId {serviceId} for integration {integrationId}.", ex);
                _logger.LogError(ex, "Uri: '{Contracts_RelatedInOtherIntegrations_RequestUri}', {Contracts_RelatedInOtherIntegrations_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
                return StatusCode(500, collection);
            }
        }

        #endregion - GET Actions -

        #region - PUT Actions -

        /// <summary>
        /// Updates an existing item
        /// </summary>
        /// <param name="id"> Resource Id </param>
        /// <param name="data"> Resource Object </param>
        /// <returns></returns>
        [HttpPut]
        [Route("{id:int}")]
        [ProducesResponseType(typeof(Contract), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_M:Repository_Contracts")]
        public ActionResult<ApiCollection> Edit(int id, Contract data)
        {
            try
            {
                // The route id overrides any id in the body, so validation and the save always
                // target the contract in the URL.
                data.ContractId = id;

                // Validate input properties
                var validationErrors = ValidationHelper.ValidateItem(data);
                // Errors are added to the same list, so property errors and missing required
                // metadata come back together in one 400.
                ValidationHelper.ValidateRequiredCustomMetaDatas(_customMetaDataManager, data, validationErrors);

                bool isNameAvaliable;
                // The stored contract supplies the current name for the comparison below.
                var existingContract = _contractManager.GetById(id);
                if (existingContract == null)
                {
                    // Not found.
                    ApiCollection collectionForNotFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The specified Contract with id '{id}' did not match any of the existing Contracts.");
                    return NotFound(collectionForNotFound);
                }

                // The compare ignores case, so keeping the contract's own name, even with new
                // casing such as 'Billing' to 'BILLING', counts as available without asking the
                // manager.
                if (string.Compare(existingContract.Name, data.Name, true) == 0)
                {
                    isNameAvaliable = true;
                }
                else
                {
                    // A real rename must not collide with the name of any other contract.
                    isNameAvaliable = _contractManager.IsNameAvailable(data.Name);
                }

                if (!isNameAvaliable)
                {
                    validationErrors.Add(new Error() { Title = "Contract name", Message = "Contract name already in use on another Contract" });
                }

                // Validate input
                if (validationErrors.Count > 0)
                {
                    // All collected errors are returned together with status 400, and nothing is
                    // saved.
                    ApiCollection validationErrorsCollection = ApiCollectionHelper.GetApiCollection(400, "Input error(s)", validationErrors);
                    return BadRequest(validationErrorsCollection);
                }

                // Generate CorrelationId
                Guid correlationId = (Guid)SequentialGuid.NewSequentialGuid();

                // This is a bit special!
                // We must keep existing Resources that user doesn't have Access to
                data.Resources = _resourceManager.KeepHiddenContractResources(_userService.GetCurrentResourceAccess(), id, data.Resources);



                // Before this save, Resources were merged with the ones hidden from the current
                // user so they are kept. The correlation id was created once for this save, and
                // the returned contract replaces the earlier lookup.
                existingContract = _contractManager.Save(data, correlationId); // Update Cache
                // Custom fields, metadata and visible resources are reloaded, so the response
                // reflects what was stored.
                UpdateItemValues(existingContract);

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, existingContract);

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(500, $"Failed to update the Contract with id: {id}", ex);
                _logger.LogError(ex, "Uri: '{Contracts_Edit_RequestUri}', {Contracts_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
                return StatusCode(500, collection);
            }
        }

        #endregion - PUT Actions -

        #region - POST Actions -

        /// <summary>
        /// Adds a new Contract
        /// </summary>
        /// <param name="data"> Contract Object </param>
        [HttpPost]
        [Route("")]
        [ActionName("Add")]
        [ProducesResponseType(typeof(Contract), 201)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_C:Repository_Contracts")]
        public ActionResult<ApiCollection> Add(Contract data)
        {
            try
            {
                // Validate input properties
                var validationErrors = ValidationHelper.ValidateItem(data);
                // Add has no id to compare against, so any existing contract with this name is a
                // conflict.
                if (!_contractManager.IsNameAvailable(data.Name))
                {
                    validationErrors.Add(new Error() { Title = "Contract name", Message = $"The Contract name '{data.Name}' is already in use" });
                }

                // Validate input
                if (validationErrors.Count > 0)
                {
                    // Property errors and a name conflict are returned together, and nothing is
                    // saved.
                    ApiCollection validationErrorsCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s)", validationErrors);
                    return BadRequest(validationErrorsCollection);
                }

                // Generate CorrelationId
                Guid correlationId = (Guid)SequentialGuid.NewSequentialGuid();

                // UpdateItemValues reads ContractId.Value, so it runs on the object Save returns
                // and not on the request body.
                var contract = _contractManager.Save(data, correlationId); // Update Cache
                UpdateItemValues(contract);

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, contract);

                // Answers 201, using the collection's Href as the location of the new contract.
                return Created(collection.Collection.Href, collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(500, $"Failed to create new Contract with name: '{data.Name}'", ex);
                _logger.LogError(ex, "Uri: '{Contracts_Add_RequestUri}', {Contracts_Add_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
                return StatusCode(500, collection);
            }
        }

        /// <summary>
        /// Duplicates a Contract
        /// </summary>
        /// <param name="id"> Contract ID </param>
        /// <param name="data"> ItemName class object </param>
        [HttpPost]
        [Route("{id:int}/Duplicate")]
        [ProducesResponseType(typeof(Contract), 201)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_C:Repository_Contracts")]
        public ActionResult<ApiCollection> Duplicate(int id, ItemName data)
        {
            try
            {
                // Errors for the new name and for a missing source are collected together, so one
                // 400 can report both.
                var validationErrors = ValidationHelper.ValidateItem(data);
                if (!_contractManager.IsNameAvailable(data.Name))
                {
                    validationErrors.Add(new Error() { Title = "Contract name", Message = "The Contract name is already in use" });
                }

                // A Json.NET round trip builds a separate object graph, so the changes below never
                // touch the object GetById returned. A null lookup serializes to null and comes
                // back null, and the next check turns that into a validation error.
                Contract contract = JsonConvert.DeserializeObject<Contract>(JsonConvert.SerializeObject(_contractManager.GetById(id)));
                if (contract == null)
                {
                    validationErrors.Add(new Error() { Title = "ContractId", Message = $"The Contract '{id}' does not exist, nothing to duplicate" });
                }

                if (validationErrors.Count > 0)
                {
                    ApiCollection validationErrorsCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s)", validationErrors);
                    return BadRequest(validationErrorsCollection);
                }

                // Runs while ContractId still holds the source id, so the copy carries the
                // source's custom fields, metadata and visible resources. After the id is cleared
                // below, this call would fail on ContractId.Value.
                UpdateItemValues(contract);

                // The new name was already checked for availability above.
                contract.Name = data.Name;
                // The copy goes to Save without the source's id, the same shape a new contract has
                // in Add.
                contract.ContractId = null;

                // Runs after UpdateItemValues, so it works on the fields and metadata copied from
                // the source just above.
                _customValueService.UpdateCustomValueBeforeDuplicate(contract);

                Guid correlationId = (Guid)SequentialGuid.NewSequentialGuid();

                contract = _contractManager.Save(contract, correlationId); // Update Cache
                // The copy is enriched again using the id Save returned, so the response shows
                // what was stored for the new contract.
                UpdateItemValues(contract);

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, contract);

                // Answers 201, like Add, with the new contract's Href as the location.
                return Created(collection.Collection.Href, collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(500, $"Failed to duplicate Contract with id {id} and name '{data.Name}'", ex);
                _logger.LogError(ex, "Uri: '{Contracts_Duplicate_RequestUri}', {Contracts_Duplicate_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
                return StatusCode(500, collection);
            }
        }

        /// <summary>
        /// Fills a contract's related data in place: custom fields always, custom metadata unless
        /// the flag is false, and resources limited to the current user's access. ContractId must
        /// be set, because every lookup reads ContractId.Value. List passes false when metadata
        /// filters were applied.
        /// </summary>
        private void UpdateItemValues(Contract contract, bool includeCustomMetaDatas = true)
        {
            contract.CustomFields = _customFieldManager.GetCustomFieldsByContractId(contract.ContractId.Value);

            if (includeCustomMetaDatas)
            {
                contract.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByContractId(contract.ContractId.Value);
            }

            // Resources depend on the current user's resource access, so two users can receive
            // different Resources for the same contract.
            contract.Resources = _resourceManager.GetAllResourcesByContractId(_userService.GetCurrentResourceAccess(), contract.ContractId.Value);

            if (contract.Resources != null)
            {
                // Skips the monitor-view step when the list is null or empty.
                if (contract.Resources.Count > 0)
                {
                    // Every resource starts at zero before MonitorViewsCount gets the list, so a
                    // resource it leaves unset ends at zero rather than an earlier value.
                    contract.Resources.ForEach(r => r.MonitorViewsCount = 0);
                    _resourceManager.MonitorViewsCount(contract.Resources);
                }
            }
        }

        /// <summary>
        /// Deletes Contracts in bulk.
        /// </summary>
        /// <param name="request">List of Contract IDs placed to be deleted.</param>
        /// <returns>ApiCollection with batch result.</returns>
        [HttpPost]
        [Route("Delete/Batch")]
        [ProducesResponseType(typeof(ApiCollection), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [Authorize(Policy = "Administrator | Repository_M:Repository_Contracts")]
        public ActionResult<ApiCollection> DeleteBatch([FromBody] IdListRequestDto request) => this.RunBatch(
            request,
            entityName: "Contract",
            logger: _logger,
            success: ActionStatus.Deleted,
            action: (id, correlationId) => _contractManager.Delete(_contractManager.GetById(id), correlationId));

        /// <summary>
        /// Restores previously soft-deleted Contracts in bulk.
        /// </summary>
        /// <param name="request">List of Contract IDs placed to be restored.</param>
        /// <returns>ApiCollection with batch result.</returns>
        [HttpPost]
        [Route("Restore/Batch")]
        [ProducesResponseType(typeof(ApiCollection), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [Authorize(Policy = "Administrator | Repository_M:Repository_Contracts")]
        public ActionResult<ApiCollection> RestoreBatch([FromBody] IdListRequestDto request) => this.RunBatch(
            request,
            entityName: "Contract",
            logger: _logger,
            success: ActionStatus.Restored,
            action: (id, correlationId) => _contractManager.Restore(_contractManager.GetById(id), correlationId));

        /// <summary>Bulk-affix or detach existing tags onto a set of contracts.</summary>
        [HttpPost]
        [Route("Tags/Batch")]
        [ProducesResponseType(typeof(ApiCollection), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [Authorize(Policy = "Administrator | Repository_M:Repository_Contracts")]
        public Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request) => this.RunTagChangeBatchAsync(
            request,
            entityName: "Contract",
            logger: _logger,
            actions: Gallerel.WebAPICore.Helpers.TagChangeActions.ForItemType(_tagManager, Libraries.Model.Config.Types.ConfigItemTypes.Contract));

        /// <summary>
        /// Permanently deletes the supplied Contracts.
        /// </summary>
        /// <param name="request">Contract IDs to permanently delete.</param>
        /// <returns>Aggregated <see cref="Gallerel.Libraries.Model.Config.HardDeleteBatchOutcome"/>.</returns>
        [HttpPost]
        [Route("HardDelete/Batch")]
        [ProducesResponseType(typeof(Gallerel.Libraries.Core.HardDeleteBatchOutcome), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator")]
        public Task<ActionResult<ApiCollection>> HardDeleteBatch([FromBody] IdListRequestDto request) => this.RunHardDeleteBatchAsync(
            request,
            entityType: Libraries.Model.Config.Types.ArticleLinkEntityType.Contract,
            entityName: "Contract",
            manager: _repositoryHardDeleteManager,
            logger: _logger);

        /// <summary>
        /// Returns the impact of permanently deleting the supplied Contracts.
        /// </summary>
        /// <param name="request">Contract IDs to preview. Same shape as <c>HardDelete/Batch</c>.</param>
        /// <returns>Aggregated <see cref="Gallerel.Libraries.Model.Config.RepositoryHardDeleteImpact"/>.</returns>
        [HttpPost]
        [Route("HardDelete/Impact")]
        [ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.RepositoryHardDeleteImpact), 200)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator")]
        public Task<ActionResult<ApiCollection>> HardDeleteImpact([FromBody] IdListRequestDto request) => this.RunHardDeleteImpactAsync(
            request,
            entityType: Libraries.Model.Config.Types.ArticleLinkEntityType.Contract,
            entityName: "Contract",
            manager: _repositoryHardDeleteManager,
            logger: _logger);

        #endregion - POST Actions -

        #region - DELETE Actions -

        /// <summary>
        /// Soft deletes a Contract
        /// </summary>
        /// <param name="id"> Contract ID </param>
        [HttpDelete]
        [Route("{id:int}")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_M:Repository_Contracts")]
        public ActionResult<ApiCollection> Delete(int id)
        {
            try
            {
                // One correlation id per request, passed to the manager together with the change.
                Guid correlationId = (Guid)SequentialGuid.NewSequentialGuid();

                // The contract is looked up first, and the object rather than the id is handed to
                // Delete.
                _contractManager.Delete(_contractManager.GetById(id), correlationId);

                // The payload is the name of ActionStatus.Deleted.
                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(500, $"Failed to delete Contract with Id: {id}", ex);
                _logger.LogError(ex, "Uri: '{Contracts_Delete_RequestUri}', {Contracts_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
                return StatusCode(500, collection);
            }
        }

        /// <summary>
        /// Restores a soft deleted Contract
        /// </summary>
        /// <param name="id"> Contract ID </param>
        [HttpPut]
        [Route("{id:int}/Restore")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_M:Repository_Contracts")]
        public ActionResult<ApiCollection> Restore(int id)
        {
            try
            {
                // One correlation id per request, as in Delete.
                Guid correlationId = (Guid)SequentialGuid.NewSequentialGuid();

                // As with Delete, the contract object looked up by id is passed to Restore.
                _contractManager.Restore(_contractManager.GetById(id), correlationId);

                // The payload is the name of ActionStatus.Restored.
                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restored.ToString());

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(500, $"Failed to restore Contract with Id: {id}", ex);
                _logger.LogError(ex, "Uri: '{Contracts_Restore_RequestUri}', {Contracts_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
                return StatusCode(500, collection);
            }
        }

        #endregion - DELETE Actions -

        #region - HEAD Actions -

        /// <summary>
        /// Verifies if the specified name already exists as a Contract name
        /// </summary>
        /// <param name="name"> Contract name for verification </param>
        /// <param name="id"> Contract Id </param>
        [HttpGet]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // Whitespace-only names are rejected as well as null and empty ones.
                if (string.IsNullOrWhiteSpace(name))
                {
                    var errorCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. The 'name' parameter must be specified");
                    return BadRequest(errorCollection);
                }

                bool nameAvailable = false;

                // With an id, the contract must exist (404 otherwise), and its own current name
                // counts as free.
                if (id != null && id.HasValue)
                {
                    var existingContract = _contractManager.GetById(id.Value);
                    if (existingContract == null)
                    {
                        ApiCollection apiCollectionForNotFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The specified Contract with id '{id}' did not match any of the existing Contracts.");
                        return NotFound(apiCollectionForNotFound);
                    }
                    else
                    {
                        // The compare ignores case; for example, id 5 named 'Orders' asked about
                        // 'orders' gives true without the manager check.
                        if (string.Compare(existingContract.Name, name, true) == 0)
                        {
                            nameAvailable = true;
                        }
                    }
                }

                // Falls through to the manager when there is no id or the name differs from the
                // contract's own; for example, id 5 named 'Orders' asked about 'Invoices' is true
                // only if no contract uses 'Invoices'.
                if (!nameAvailable)
                {
                    nameAvailable = _contractManager.IsNameAvailable(name);
                }

                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, nameAvailable);

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(500, $"There is a problem to verify if the name: '{name}'already is in use for the Contract", ex);
                _logger.LogError(ex, "Uri: '{Contracts_IsNameAvailable_RequestUri}', {Contracts_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
                return StatusCode(500, collection);
            }
        }

        /// <summary>
        /// Returns all Custom Meta Data (in use) across all Contracts
        /// </summary>
        [ActionName("CustomMetaDatas")]
        [Route("CustomMetaDatas")]
        [HttpGet]
        [ProducesResponseType(typeof(CustomMetaData), 201)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Authorize(Policy = "Administrator | Repository_A:Repository_Contracts")]
        public ActionResult<ApiCollection> CustomMetaDatas()
        {
            try
            {
                // Only metadata definitions for the Contract repository type are returned.
                var customMetaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Contracts);
                // The whole list goes back in one response; Pagination gets the list's length as
                // the total and -1 for both page and page size.
                var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaDatas, new Pagination(customMetaDatas.Count, -1, -1));

                return Ok(collection);
            }
            catch (Exception ex)
            {
                var collection = ApiCollectionHelper.GetApiCollection(500, "Could not load Custom Meta Datas", ex);
                _logger.LogError(ex, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());
                return StatusCode(500, collection);
            }
        }

        #endregion - HEAD Actions -

        #region - WIDGET ACTIONS -

        /// <summary>
        /// Returns Monthly information about number of Contracts per month between two dates.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IEnumerable<int>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("ContractsPerMonth")]
        [ActionName("ContractsPerMonth")]
        [Authorize(Policy = "Authenticated")]
        public ActionResult<ApiCollection> WidgetContractsPerMonth(DateTime fromDate, DateTime? toDate = null)
        {
            Collection numberOfItemsPerMonth;


            // Wrapping the query in a delegate lets WidgetPerMonth decide when, and whether, to
            // fetch the contracts; GetAll gets -1 for size and page and empty filter and order.
            Func<IEnumerable<RepositoryItem>> function = () => _contractManager.GetAll(-1, -1, "", "");

            // HttpContext, the Contract repository type, fromDate and the optional toDate go to
            // WidgetPerMonth, which returns the monthly Collection.
            numberOfItemsPerMonth = _widgetService.WidgetPerMonth(function, HttpContext, CustomMetaDataRepositoryTypes.Contracts, fromDate, toDate);

            // The widget's Collection is wrapped unchanged into an ApiCollection.
            var collection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, numberOfItemsPerMonth);

            return Ok(collection);
        }

        #endregion - WIDGET ACTIONS -

        /// <summary>
        /// Gives the count without the text filter for the X-Unfiltered-Number-Of-Items entry. With
        /// an empty filter, the filtered total is reused without another query: filter '' with a
        /// total of 40 returns 40. Filter 'pay' instead calls CountAll or CountAllActive with no
        /// arguments, chosen by includeDeleted.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfContracts)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return totalNumberOfContracts;
            }
            else if (includeDeleted)
            {
                return _contractManager.CountAll();
            }
            else
            {
                return _contractManager.CountAllActive();
            }
        }

        /// <summary>
        /// Same shortcut as UnfilteredCount: an empty filter reuses the total; otherwise services
        /// are counted again with an empty filter and the same deleted-contracts choice.
        /// </summary>
        private int UnfilteredServiceCount(string filter, bool includeDeletedContracts, int totalNumberOfItems) => string.IsNullOrEmpty(filter) ? totalNumberOfItems : _serviceManager.CountByContracts(includeDeletedContracts, "");

        /// <summary>
        /// The Systems counterpart of UnfilteredServiceCount, using SystemManager.
        /// </summary>
        private int UnfilteredSystemCount(string filter, bool includeDeletedContracts, int totalNumberOfItems) => string.IsNullOrEmpty(filter) ? totalNumberOfItems : _systemManager.CountByContracts(includeDeletedContracts, "");

        #endregion Actions

        #region Properties

        /// <summary>
        /// The controller's route segment, matching the Contracts part of the api/Contracts route
        /// attribute.
        /// </summary>
        internal static string RoutePrefix = "Contracts";

        #endregion Properties
    }
#nullable restore
}
