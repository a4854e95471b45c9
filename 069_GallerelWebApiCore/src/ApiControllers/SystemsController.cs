/*
 * Serves the repository's System records under api/Systems, passing each request to the injected
 * managers and wrapping results in an ApiCollection through ApiCollectionHelper. It covers paged
 * listing with filters, single lookups, add, edit, duplicate, name checks, soft and hard deletes,
 * restores, bulk tagging, and paged lists of a system's integrations, services and contracts.
 * Responses for single systems pass through UpdateItemValues, which attaches custom fields and
 * metadata and clears Services. Paged lists send a filtered total for pagination and an unfiltered
 * total in the X-Unfiltered-Number-Of-Items header, reusing the filtered count when no filter is
 * set. Batch endpoints hand the request to shared controller extensions, which call back into the
 * managers once per id.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;
using System.Linq;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebApiCore.Extensions;
using Model = Gallerel.Libraries.Model;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// The SystemsController class is used to get info about Systems
    /// </summary>
    [ApiController]
    [Route("api/Systems")]
    [DisableDefaultModelStateValidation]
    public class SystemsController : ControllerBase
    {
        /// <summary>
        /// Used by every catch block to record the request URI and error text, and also passed into
        /// the batch and hard-delete extension helpers so that their failures land in the same log
        /// category.
        /// </summary>
        private readonly ILogger<SystemsController> _logger;
        /// <summary>
        /// Only the two HardDelete endpoints use this manager. Both of them sit behind the plain
        /// Administrator policy rather than the repository-level policies used elsewhere.
        /// </summary>
        private readonly RepositoryHardDeleteManager _repositoryHardDeleteManager;
        /// <summary>
        /// Central data source for System records. It is used for counting, paging, lookups by id,
        /// name or service, name availability checks, saves, soft deletes and restores.
        /// </summary>
        private readonly SystemManager _systemManager;
        /// <summary>
        /// Backs the per-system Services listing and its unfiltered count. Direction and system id
        /// are passed as extra filter arguments.
        /// </summary>
        private readonly ServiceManager _serviceManager;
        /// <summary>
        /// Serves three roles: validating required metadata on Edit, loading a system's metadata
        /// values in UpdateItemValues, and listing the metadata definitions that apply to Systems.
        /// </summary>
        private readonly CustomMetaDataManager _customMetaDataManager;
        /// <summary>
        /// Supplies counts and light-weight pages of integrations scoped to a single system id, in
        /// both active-only and include-deleted variants.
        /// </summary>
        private readonly IntegrationManager _integrationManager;
        /// <summary>
        /// Read only inside UpdateItemValues, so every response that passes through that method
        /// carries freshly loaded custom fields.
        /// </summary>
        private readonly CustomFieldManager _customFieldManager;
        /// <summary>
        /// Supplies counts and pages of contracts for one system. The system id is the last
        /// argument of every call.
        /// </summary>
        private readonly ContractManager _contractManager;
        /// <summary>
        /// Only List uses this service, to turn the customMetaDataFiltersJson query string into the
        /// filter list that the system manager accepts.
        /// </summary>
        private readonly CustomMetaDataService _customMetaDataService;
        /// <summary>
        /// Source of C4 diagram usage rows for a system. These rows are filtered per caller before
        /// GetC4Usage returns them.
        /// </summary>
        private readonly C4DiagramRepository _c4DiagramRepository;
        /// <summary>
        /// Handed to TagChangeActions.ForItemType in TagsBatch, which binds it to the System item
        /// type.
        /// </summary>
        private readonly TagManager _tagManager;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="systemManager"></param>
        /// <param name="serviceManager"></param>
        /// <param name="CustomMetaDataManager"></param>
        /// <param name="integrationManager"></param>
        /// <param name="customFieldManager"></param>
        /// <param name="contractManager"></param>
        /// <param name="customMetaDataService"></param>
        /// <param name="c4DiagramRepository"></param>
        /// <param name="repositoryHardDeleteManager"></param>
        /// <param name="tagManager"></param>
        public SystemsController(ILogger<SystemsController> logger, SystemManager systemManager, ServiceManager serviceManager, CustomMetaDataManager CustomMetaDataManager, IntegrationManager integrationManager, CustomFieldManager customFieldManager, ContractManager contractManager, CustomMetaDataService customMetaDataService, C4DiagramRepository c4DiagramRepository, RepositoryHardDeleteManager repositoryHardDeleteManager, TagManager tagManager)
        {
            // The constructor only stores each injected dependency as given and does no checks.
            // Assignment order has no effect, because nothing here reads another field.
            _repositoryHardDeleteManager = repositoryHardDeleteManager;
            _tagManager = tagManager;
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
        /// List Systems.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or R
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="includeDeleted">Optional to only list non deleted Systems.</param>
        /// <param name="numberOfItems">How many items to list.</param>
        /// <param name="page">What page to list.</param>
        /// <param name="filter">Filter to use when searching for Systems</param>
        /// <param name="includeCustomFields">Show CustomFields or not</param>
        /// <param name="orderBy">Order list of Systems by a property.</param>
        /// <param name="customMetaDataFiltersJson">JSON serialized array of Key/Value pairs for filtering by custom metadata (e.g., [{"Key":"Owner","Value":"IT"}])</param>
        /// <param name="matchNameOnly">Flag that indicates whether filter should match Name only</param>
        /// <param name="componentTypeCategory">Restrict to a given component-type category code (e.g. `External`).</param>
        /// <param name="componentTypeId">Restrict to a given component type id (specific catalog entry).</param>
        /// <param name="c4Type">Restrict to the given C4 element type (1=Internal, 2=External, 3=Other).</param>
        /// <param name="tagIds">Comma-separated list of tag ids. Only targets having at least one of these tags are returned (tag-or semantics).</param>
        /// <returns>A list of Systems</returns>
        /// <example>GET: api/Systems</example>
        [ProducesResponseType(200, Type = typeof(IEnumerable<Model.Config.System>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [HttpGet]
        [Route("")]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
        public ActionResult<ApiCollection> List(
            bool? includeDeleted = null,
            int numberOfItems = 25,
            int page = 1,
            string filter = "",
            bool includeCustomFields = false,
            string orderBy = null,
            string customMetaDataFiltersJson = null,
            bool matchNameOnly = false,
            string componentTypeCategory = null,
            int? componentTypeId = null,
            int? c4Type = null,
            string tagIds = null)
        {
            // Everything below runs inside one try block. Any exception, whether from parsing the
            // metadata filters, counting or fetching, becomes a 500 with a generic message while
            // the details go to the log.
            try
            {
                // The parsed result can be null or empty. The custom-fields step below treats both
                // cases as "no metadata filter".
                var customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
                // tagIds arrives as a comma-separated string such as "3,7". The resulting list
                // gives OR semantics, and UnfilteredCount treats a null or empty list as "no tag
                // filter".
                var tagIdList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(tagIds);
                // Custom meta data, component type and C4 type filters also trigger a second, unfiltered count.
                var hasOtherFilters = customMetaDataFilters?.Count > 0 || !string.IsNullOrEmpty(componentTypeCategory) || componentTypeId.HasValue || c4Type.HasValue;

                // Starts empty, so that when pagination is rejected the response still returns 200
                // with an empty list and the real total.
                IList<Model.Config.System> systems = new List<Model.Config.System>();

                // This count uses exactly the same filter arguments as the page fetch below, so
                // the Pagination total matches what paging can reach.
                int totalNumberOfItems = 0;
                int unfilteredTotalNumberOfItems = 0;
                // A null includeDeleted counts as false. Only an explicit true selects
                // CountAll/GetAll, while a missing value or false selects the active-only pair.
                if (includeDeleted != null && (bool)includeDeleted)
                {
                    // Counts every matching system, deleted ones included, under the text,
                    // metadata, name-only, component-type, C4 type and tag filters.
                    totalNumberOfItems = _systemManager.CountAll(filter, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, c4Type, tagIdList);

                    // Calculate unfiltered count for X-Unfiltered-Number-Of-Items header
                    unfilteredTotalNumberOfItems = hasOtherFilters ? _systemManager.CountAll() : UnfilteredCount(true, filter, totalNumberOfItems, tagIdList);

                    // The page is fetched only when ValidationHelper accepts the combination of
                    // total, page size and page. Otherwise the systems list stays empty and no
                    // page query runs.
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                        systems = _systemManager.GetAll(numberOfItems, page, filter, orderBy, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, c4Type, tagIdList);
                }
                else
                {
                    // The active-only count, with the same filter arguments as the include-deleted
                    // branch.
                    totalNumberOfItems = _systemManager.CountAllActive(filter, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, c4Type, tagIdList);

                    // Calculate unfiltered count for X-Unfiltered-Number-Of-Items header
                    unfilteredTotalNumberOfItems = hasOtherFilters ? _systemManager.CountAllActive() : UnfilteredCount(false, filter, totalNumberOfItems, tagIdList);

                    // Same guard as in the include-deleted branch, applied before the active-only
                    // page fetch.
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                        systems = _systemManager.GetAllActive(numberOfItems, page, filter, orderBy, customMetaDataFilters, matchNameOnly, componentTypeCategory, componentTypeId, c4Type, tagIdList);
                }

                // Get optional CustomFields
                if (includeCustomFields)
                {
                    // Runs one custom-field query per listed system, and one metadata query when
                    // enabled, so cost grows with page size. Metadata is reloaded only when no
                    // metadata filters were given. With filters, the CustomMetaDatas values that
                    // came back from the manager are kept as they are.
                    foreach (var item in systems)
                        UpdateItemValues(item, customMetaDataFilters is null || customMetaDataFilters.Count == 0);
                }

                // Pagination is built from the filtered total, and the unfiltered total rides
                // along as an extra header. For example, with 120 systems, 8 matching "crm" and 25
                // per page, the body holds 8 items, the total is 8 and the header is 120.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, systems.ToList(), new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string>
                {
                    { "X-Unfiltered-Number-Of-Items"
                    , unfilteredTotalNumberOfItems.ToString() }
                });
                // Returns 200 even when the page was out of range and the list is empty.
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // The client sees only this generic message. The exception itself is passed to the
                // logger on the next line and is not placed in the response.
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"There is a problem to List the Systems.");
                // A structured log entry with the request URI and the collection's error text as
                // named placeholders.
                _logger.LogError(ex, "Uri: '{SystemsController_List_RequestUri}', {Systems_List__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Get a System.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or R
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="id">The id of the System.</param>
        /// <returns>A System</returns>
        /// <example>GET: api/Systems/5</example>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(Model.Config.System))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                // A null result is the only not-found signal. Exceptions from the lookup fall
                // through to the 500 branch.
                var system = _systemManager.GetById(id);

                if (system == null)
                {
                    // A missing id gives 404 with an explanatory message, and nothing else is
                    // loaded.
                    var apiCollectionNotFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided System id does not match with any of the existing Systems.");
                    return NotFound(apiCollectionNotFound);
                }

                // Calls UpdateItemValues with its default of true, so the returned system has both
                // custom fields and custom metadata loaded and its Services cleared.
                UpdateItemValues(system);

                // A single item carries no pagination and no extra headers, so both are passed as
                // null.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, system, null, null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // The requested id is echoed in the client-facing error message.
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not get System by id: {id}");
                _logger.LogError(ex, "Uri: '{SystemsController_Get_RequestUri}', {Systems_Get__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Get a System by name.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or R
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="name">The name of the System.</param>
        /// <returns>A System</returns>
        /// <example>GET: api/Systems/GetByName?name=name</example>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(Model.Config.System))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(404, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("GetByName")]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
        public ActionResult<ApiCollection> GetByName(string name)
        {
            // Lookup by name. The exact matching rules, such as case handling, are the manager's
            // and are not applied here.
            var system = _systemManager.GetByName(name);

            if (system == null)
            {
                // The requested name is echoed back inside quotes in the 404 message.
                var apiCollectionNotFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided system name '{name}' does not match with any of the existing systems.");
                return NotFound(apiCollectionNotFound);
            }

            // Loads custom fields and metadata and clears Services, the same as Get by id.
            UpdateItemValues(system);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, system, null, null);
            return Ok(apiCollection);
        }

        /// <summary>
        /// Get a System by ID for one or more Services.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or R
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="serviceIds">The ids of the Services to look for.</param>
        /// <returns>A System</returns>
        /// <example>GET: api/Systems/GetByServiceIds</example>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(Model.Config.System))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("GetByServiceIds")]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
        public ActionResult<ApiCollection> GetByServiceIds([FromQuery] int[] serviceIds)
        {
            // Builds one entry per service id in request order. An id with no owning system is
            // skipped silently, so the result can be shorter than the input. Two service ids owned
            // by the same system add that system twice, since nothing de-duplicates. An empty
            // serviceIds array gives an empty 200 list.
            var systems = new List<Model.Config.System>();

            for (int i = 0; i < serviceIds.Length; i++)
            {
                // Makes one manager round trip for each service id, so cost grows linearly with
                // the number of ids.
                var system = _systemManager.GetSystemByServiceId(serviceIds[i]);

                if (system != null)
                    systems.Add(system);
            }

            // Passes -1 for total, page and size instead of real paging values. These systems also
            // skip UpdateItemValues, so the controller neither loads their custom fields nor
            // clears their Services.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, systems, new Pagination(-1, -1, -1), null);
            return Ok(apiCollection);
        }

        /// <summary>
        /// Deletes a batch of Systems in a single request.
        /// </summary>
        /// <param name="request">Ids and client-generated CorrelationId.</param>
        /// <returns>Batch outcome.</returns>
        /// <example>POST: api/Systems/Delete/Batch</example>
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [Route("Delete/Batch")]
        [HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_M:Repository_Systems")]
        public ActionResult<ApiCollection> DeleteBatch([FromBody] IdListRequestDto request)
        {
            // RunBatch takes the id list and client correlation id from the request and calls
            // performAction for each id. Each call builds a stub System holding only SystemId,
            // unlike the single-item Delete, which passes the fully loaded record.
            return this.RunBatch(
                request,
                entityName: "System",
                logger: _logger,
                success: ActionStatus.Deleted,
                action: (id, correlationId) =>
                    _systemManager.Delete(new Model.Config.System { SystemId = id }, correlationId));
        }

        /// <summary>
        /// Restores a batch of deleted Systems.
        /// </summary>
        /// <param name="request">Ids and client-generated CorrelationId.</param>
        /// <returns>Batch outcome.</returns>
        /// <example>POST: api/Systems/Restore/Batch</example>
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [Route("Restore/Batch")]
        [HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_M:Repository_Systems")]
        public ActionResult<ApiCollection> RestoreBatch([FromBody] IdListRequestDto request)
        {
            // Mirrors DeleteBatch with ActionStatus.Restored as the base outcome. Each id is
            // restored through a stub System that carries only SystemId.
            return this.RunBatch(
                request,
                entityName: "System",
                logger: _logger,
                success: ActionStatus.Restored,
                action: (id, correlationId) =>
                    _systemManager.Restore(new Model.Config.System { SystemId = id }, correlationId));
        }

        /// <summary>
        /// Add/remove tags from a batch of Systems. Request body carries `addTagIds` and `removeTagIds`; supply at least one of them.
        /// </summary>
        /// <param name="request">Tag change request.</param>
        /// <returns>Batch outcome.</returns>
        /// <example>POST: api/Systems/Tags/Batch</example>
        [ProducesResponseType(200, Type = typeof(ApiCollection))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [Route("Tags/Batch")]
        [HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_M:Repository_Systems")]
        public Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request)
        {
            // Returns the helper's task directly without awaiting. The actions object binds tag
            // additions and removals to the System item type through the tag manager, and the
            // helper handles the addTagIds/removeTagIds request.
            return this.RunTagChangeBatchAsync(
                request,
                entityName: "System",
                logger: _logger,
                actions: TagChangeActions.ForItemType(_tagManager, ConfigItemTypes.System));
        }

        /// <summary>
        /// Compute the impact of permanently deleting a batch of Systems.
        /// Read-only: no rows are mutated.
        /// </summary>
        /// <param name="request">Ids only.</param>
        /// <returns>RepositoryHardDeleteImpact.</returns>
        /// <example>POST: api/Systems/HardDelete/Impact</example>
        [ProducesResponseType(200, Type = typeof(RepositoryHardDeleteImpact))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("HardDelete/Impact")]
        [HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator")]
        public Task<ActionResult<ApiCollection>> HardDeleteImpact([FromBody] IdListRequestDto request)
        {
            // Passes the System entity type and label so the shared hard-delete manager can
            // compute the impact for these ids. Per the summary this call changes nothing, and
            // only the Administrator policy may call it.
            return this.RunHardDeleteImpactAsync(
                request,
                ArticleLinkEntityType.System,
                "System",
                _repositoryHardDeleteManager,
                _logger);
        }

        /// <summary>
        /// Permanently delete a batch of Systems.
        /// </summary>
        /// <param name="request">Ids and client-generated CorrelationId.</param>
        /// <returns>HardDeleteBatchOutcome.</returns>
        /// <example>POST: api/Systems/HardDelete/Batch</example>
        [ProducesResponseType(200, Type = typeof(HardDeleteBatchOutcome))]
        [ProducesResponseType(400, Type = typeof(Error))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("HardDelete/Batch")]
        [HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator")]
        public Task<ActionResult<ApiCollection>> HardDeleteBatch([FromBody] IdListRequestDto request)
        {
            // Same entity type, label, manager and logger as the impact call, plus a trailing null
            // argument, for the permanent deletion of the batch.
            return this.RunHardDeleteBatchAsync(
                request,
                ArticleLinkEntityType.System,
                "System",
                _repositoryHardDeleteManager,
                _logger,
                null);
        }

        /// <summary>
        /// Delete a System.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or M
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Returns the action status if the System was successfully deleted.</returns>
        /// <example>DELETE: api/Systems/5</example>
        [ProducesResponseType(200, Type = typeof(Boolean))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [HttpDelete]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_M:Repository_Systems")]
        public ActionResult<ApiCollection> Delete(int id)
        {
            // The single-item delete, wrapped so that any failure in the lookup or the delete
            // becomes a logged 500.
            try
            {
                // Each call gets a fresh sequential GUID, which is passed to the manager as the
                // correlation id of this one delete.
                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // Unlike the batch path, this loads the full record by id first and passes that
                // record to Delete.
                _systemManager.Delete(_systemManager.GetById(id), correlationId);

                // The body carries the enum name text of ActionStatus.Deleted, not a boolean.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString(), null, null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // The id is echoed in the client-facing error text.
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not delete System with Id: {id}");
                _logger.LogError(ex, "Uri: '{SystemsController_Delete_RequestUri}', {Systems_Delete__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Restore a System.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or M
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="id">The id of the System.</param>
        /// <returns>Returns the action status if the System was successfully restored.</returns>
        /// <example>PUT: api/Systems/5/Restore</example>
        [ProducesResponseType(200, Type = typeof(Boolean))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_M:Repository_Systems")]
        public ActionResult<ApiCollection> Restore(int id)
        {
            try
            {
                // Gets a new correlation id for this single restore, generated the same way as in
                // Delete.
                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // Passes a stub System with only SystemId set, without loading the record first.
                // This matches RestoreBatch.
                _systemManager.Restore(new Model.Config.System { SystemId = id }, correlationId);

                // The body is the text of ActionStatus.Restored.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restored.ToString(), null, null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not restore System with Id: {id}");
                _logger.LogError(ex, "Uri: '{SystemsController_Restore_RequestUri}', {Systems_Restore__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Get C4 diagram usage records for this System.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or R
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="id">The id of the System.</param>
        /// <returns>A list of C4 diagram usages.</returns>
        /// <example>GET: api/Systems/5/c4usage</example>
        [ProducesResponseType(200, Type = typeof(IEnumerable<C4DiagramUsageModel>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [HttpGet]
        [Route("{id:int}/c4usage")]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository")]
        public async Task<ActionResult> GetC4Usage(int id, [FromServices] IC4DiagramSetSecurityService c4DiagramSetSecurity)
        {
            try
            {
                // Fetches every C4 usage row for the system id. Access control is applied in the
                // next step, not in the repository call.
                var usages = await _c4DiagramRepository.GetSystemC4UsageAsync(id);
                // The security service is resolved per request through FromServices. It keeps only
                // the rows whose C4DiagramSetId refers to a diagram set the caller may read, so
                // two rows for the same unreadable set are both dropped.
                var filteredUsages = await c4DiagramSetSecurity.KeepReadableC4DiagramSetsAsync(usages, usage => usage.C4DiagramSetId);
                // Unlike the other actions, the filtered list is returned as is, not wrapped in an
                // ApiCollection.
                return Ok(filteredUsages);
            }
            catch (Exception ex)
            {
                // Logs with the system id as a structured value and returns a bare 500 with no
                // body.
                _logger.LogError(ex, "Could not retrieve C4 usage for System {SystemId}", id);
                return StatusCode(StatusCodes.Status500InternalServerError);
            }
        }

        /// <summary>
        /// Edit a System.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or M
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="id">The id of the System to edit.</param>
        /// <param name="data">A System object to edit.</param>
        /// <returns>Returns the edited System.</returns>
        /// <example>PUT: api/Systems/5</example>
        [HttpPut]
        [ProducesResponseType(200, Type = typeof(Model.Config.System))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}")]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_M:Repository_Systems")]
        public ActionResult<ApiCollection> Edit(int id, Model.Config.System data)
        {
            try
            {
                // The stored record serves two purposes: it proves the id exists, and it supplies
                // the current name for the rename check further down.
                var system = _systemManager.GetById(id);

                if (system == null)
                {
                    // Despite the variable name, this path returns 404 with a not-found message.
                    var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided System id '{id}' does not match with any of the existing Systems.");
                    return NotFound(apiCollectionBadRequest);
                }

                // The route id always wins over any SystemId in the body, so a body cannot
                // redirect the save to another record.
                data.SystemId = id;
                // Collects item-level validation errors into a list that the following checks
                // append to, so the client gets every problem in one 400.
                var validationResult = ValidationHelper.ValidateItem(data);
                // Appends an error for each required custom metadata the posted system is missing,
                // writing into the same validationResult list.
                ValidationHelper.ValidateRequiredCustomMetaDatas(_customMetaDataManager, data, validationResult);

                var isNameOk = false;

                // The comparison ignores case under the current culture. Keeping the name, or
                // changing only its casing such as "Billing" to "BILLING", skips the availability
                // check, so the system is not rejected for clashing with itself.
                if (String.Compare(system.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
                    isNameOk = true;
                else
                    isNameOk = _systemManager.IsNameAvailable(data.Name);

                // Adds a name error only when the new name differs from the stored one beyond
                // casing and the manager reports it as taken.
                if (!isNameOk)
                    validationResult.Add(new Error { Title = "System name", Message = "System name already in use on another System" });

                // Any accumulated error, from item validation, required metadata or the name
                // check, stops the save and returns all of them together.
                if (validationResult.Count > 0)
                {
                    var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s) ", validationResult);
                    return BadRequest(apiCollectionBadRequest);
                }

                // A fresh sequential correlation id for this save.
                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // The saved system returned by the manager replaces the local copy, so the
                // response reflects stored values rather than the posted body.
                system = _systemManager.Save(data, correlationId);

                // Reloads custom fields and metadata for the saved id and clears Services before
                // returning.
                UpdateItemValues(system);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, system, null, null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Could not edit System with Id: {id}");
                _logger.LogError(ex, "Uri: '{SystemsController_Edit_RequestUri}', {Systems_Edit__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Add a System.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or C
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="data">A System object to add.</param>
        /// <returns>Returns the created System with its id set.</returns>
        [ProducesResponseType(201, Type = typeof(Model.Config.System))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_C:Repository_Systems")]
        public ActionResult<ApiCollection> Add(Model.Config.System data)
        {
            try
            {
                // Item validation runs first. The name check below appends to the same list, so
                // both kinds of error are returned together.
                var validationResult = ValidationHelper.ValidateItem(data);

                // New Name
                if (!_systemManager.IsNameAvailable(data.Name))
                    validationResult.Add(new Error { Title = "System name", Message = "System name already in use on another System" });

                // Nothing is saved when any validation or name error exists.
                if (validationResult.Count > 0)
                {
                    var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s) ", validationResult);
                    return BadRequest(apiCollectionBadRequest);
                }

                // A new sequential correlation id for this creation.
                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // The manager returns the saved system. That instance, not the posted data, is
                // what gets enriched and returned.
                var system = _systemManager.Save(data, correlationId);

                // Needs the SystemId set by Save, because UpdateItemValues casts it to int.
                UpdateItemValues(system);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, system, null, null);
                // Responds 201 with the request URI, the collection route, as the location. The
                // new id is only in the body.
                return Created(HttpContext.GetRequestUriString(), apiCollection);
            }
            catch (Exception ex)
            {
                // A fixed message with no id, since none exists yet when adding fails.
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not add the System");
                _logger.LogError(ex, "Uri: '{SystemsController_Add_RequestUri}', {Systems_Add__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Update all ItemValues for the System.
        /// </summary>
        /// <param name="system"></param>
        /// <param name="includeCustomMetaDatas"></param>
        private void UpdateItemValues(Model.Config.System system, bool includeCustomMetaDatas = true)
        {
            // Requires SystemId to be set, because casting a null int? throws
            // InvalidOperationException. Every caller here passes a loaded or freshly saved
            // system.
            system.CustomFields = _customFieldManager.GetCustomFieldsBySystemId((int)system.SystemId);

            // Callers pass false only when a List request carried metadata filters. In that case
            // the metadata already on the item is left untouched.
            if (includeCustomMetaDatas)
            {
                // Replaces any metadata on the item with the values the manager holds for this
                // system id.
                system.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasBySystemId((int)system.SystemId);
            }

            // Services is always cleared, so system payloads from this method never embed related
            // services. The Services endpoint lists them with paging.
            system.Services = null;
        }

        /// <summary>
        /// Duplicates a System.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or C
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <returns>Returns the created System with its id set.</returns>
        /// <example>POST: api/Systems/5/Duplicate</example>
        [ProducesResponseType(201, Type = typeof(Model.Config.System))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Duplicate")]
        [HttpPost]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_C:Repository_Systems")]
        public ActionResult<ApiCollection> Duplicate(int id, ItemName data)
        {
            try
            {
                // Validates the ItemName body, then checks the requested new name against all
                // existing systems. No casing exception applies, because the copy is a different
                // record.
                var validationResult = ValidationHelper.ValidateItem(data);

                // New Name
                if (!_systemManager.IsNameAvailable(data.Name))
                    validationResult.Add(new Error { Title = "System name", Message = "The System name is already in use" });

                if (validationResult.Count > 0)
                {
                    var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Input error(s) ", validationResult);
                    return BadRequest(apiCollectionBadRequest);
                }

                // Get System to duplicate
                var system = JsonConvert.DeserializeObject<Model.Config.System>(JsonConvert.SerializeObject(_systemManager.GetById(id)));
                if (system == null)
                {
                    var apiCollectionNotFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided System id does not match with any of the existing Systems.");
                    return NotFound(apiCollectionNotFound);
                }
                // The source is deep-copied through a JSON round trip, so later changes never
                // touch the instance the manager returned. Custom fields and metadata must be
                // loaded here, while SystemId still holds the source id, because the next lines
                // clear it and UpdateItemValues needs it.
                UpdateItemValues(system);

                // Set properties for System and remove obsolete properties
                system.Name = data.Name;
                // With SystemId cleared, the copy no longer refers to the source record when it
                // reaches Save. UpdateItemValues cannot run on it until Save returns a system with
                // an id.
                system.SystemId = null;

                // A model-side step that runs after the id is cleared and before Save, so the
                // custom values loaded from the source are adjusted on the copy that gets
                // persisted.
                system.UpdateCustomValueBeforeDuplicate();

                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // The saved copy replaces the local variable, so the response describes the new
                // record.
                system = _systemManager.Save(system, correlationId);

                // Reloads custom data under the new id, which replaces the values copied from the
                // source.
                UpdateItemValues(system);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, system, null, null);
                // Responds 201 at the request URI, as Add does. The new id is only in the body.
                return Created(HttpContext.GetRequestUriString(), apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not duplicate the System");
                _logger.LogError(ex, "Uri: '{SystemsController_Duplicate_RequestUri}', {Systems_Duplicate__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Check if a System name already exists.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or R
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="name">The name to check for.</param>
        /// <param name="id">If you are editing a System, we need to know this one first. If null, we are adding (or duplicating) a new System.</param>
        /// <returns>True if name is not previously used.</returns>
        /// <example>GET: api/Systems/IsNameAvailable</example>
        [HttpGet]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // Only null or empty names are rejected. A whitespace-only name passes on to the
                // availability checks.
                if (name == null || name.Length == 0)
                {
                    var apiCollectionBadRequest = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request. Name must be set");
                    return BadRequest(apiCollectionBadRequest);
                }

                // Starts as not available. It becomes true either through the unchanged-name rule
                // or through the manager.
                var returnValue = false;

                // An id means the caller is editing an existing system. A nonexistent id gives 404
                // rather than false.
                if (id != null)
                {
                    // Check if name is changed
                    var system = _systemManager.GetById((int)id);

                    if (system == null)
                    {
                        var apiCollectionNotFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided System id '{id}' does not match with any of the existing System.");
                        return NotFound(apiCollectionNotFound);
                    }

                    // Uses the same case-insensitive rule as Edit. For example, if system 5 is
                    // named "CRM", a check for "crm" with id 5 returns true without asking the
                    // manager.
                    if (String.Compare(system.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                        returnValue = true;
                }

                // Without an id, or when the name differs from the stored one, the manager alone
                // decides.
                if (!returnValue)
                    returnValue = _systemManager.IsNameAvailable(name);

                // The body is just the boolean result, with no pagination.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, returnValue, null, null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not check name for the Systems");
                _logger.LogError(ex, "Uri: '{SystemsController_IsNameAvailable_RequestUri}', {Systems_IsNameAvailable__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// List Integrations for a specific System.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or R
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="id">The id of the System to get Integrations from.</param>
        /// <param name="includeDeleted">Optional to only list non deleted Integrations.</param>
        /// <param name="numberOfItems">How many items to list.</param>
        /// <param name="page">What page to list.</param>
        /// <param name="filter">Filter to use when searching for Integrations</param>
        /// <param name="orderBy">Order list of Integrations by a property.</param>
        /// <returns>A list of Integrations</returns>
        /// <example>GET: api/Systems/5/Integrations</example>
        [ProducesResponseType(200, Type = typeof(IEnumerable<Integration>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Integrations")]
        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
        public ActionResult<ApiCollection> Integrations(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                // Starts empty, so an out-of-range page still returns 200 with an empty list and
                // the real total.
                IList<Integration> integrations = new List<Integration>();

                int totalNumberOfItems = 0;
                int unfilteredCount = 0;

                // Fetch filtered list
                if (includeDeleted != null && (bool)includeDeleted)
                {
                    // Counts every integration tied to this system that matches the filter,
                    // deleted ones included.
                    totalNumberOfItems = _integrationManager.CountAllBySystemId(id, filter);
                    // When the filter is empty the filtered total is reused. Otherwise the
                    // system's integrations are recounted without a filter, all or active only to
                    // match includeDeleted.
                    unfilteredCount = UnfilteredIntegrationCount(id, true, filter, totalNumberOfItems);
                    // The page fetch runs only when the helper accepts the total, size and page.
                    // It returns light integration records.
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                        integrations = _integrationManager.GetLightBySystemId(id, numberOfItems, page, filter, orderBy);
                }
                else
                {
                    // The active-only count for the same system and filter.
                    totalNumberOfItems = _integrationManager.CountActiveBySystemId(id, filter);
                    // Same reuse rule as the include-deleted branch, but the recount covers active
                    // integrations only.
                    unfilteredCount = UnfilteredIntegrationCount(id, false, filter, totalNumberOfItems);
                    // The active-only light page, guarded the same way as above.
                    if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                        integrations = _integrationManager.GetActiveLightBySystemId(id, numberOfItems, page, filter, orderBy);
                }

                // The unfiltered integration total is sent in the same header name that List uses
                // for systems.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, integrations.ToList(), new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string>
                {
                    { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() }
                });
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Integrations");
                _logger.LogError(ex, "Uri: '{SystemsController_Integrations_RequestUri}', {Systems_Integrations__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// List Services for a specific System.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or R
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="id">The id of the System to get Services from.</param>
        /// <param name="includeDeleted">Optional to only list non deleted Services.</param>
        /// <param name="numberOfItems">How many items to list.</param>
        /// <param name="page">What page to list.</param>
        /// <param name="filter">Filter to use when searching for Services</param>
        /// <param name="directions">A JSON serialized list of Direction</param>
        /// <param name="orderBy">Order list of Services by a property.</param>
        /// <returns>A list of Services</returns>
        /// <example>GET: api/Systems/5/Services</example>
        [ProducesResponseType(200, Type = typeof(IEnumerable<Service>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Services")]
        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
        public ActionResult<ApiCollection> Services(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string directions = null, string orderBy = null)
        {
            try
            {
                IList<Service> services = new List<Service>();

                int totalNumberOfItems = 0;
                int unfilteredCount = 0;

                // Stays null when the directions query value is missing or whitespace, which the
                // manager and UnfilteredServiceCount treat as "no direction filter".
                List<Direction> directionList = null;
                if (!string.IsNullOrWhiteSpace(directions))
                {
                    // Malformed JSON makes JsonConvert throw. That reaches the catch block and
                    // gives a 500, not a 400.
                    directionList = JsonConvert.DeserializeObject<List<Direction>>(directions);
                }

                // Fetch filtered list
                totalNumberOfItems = (includeDeleted != null && (bool)includeDeleted) ? _serviceManager.CountAll(filter, directionList, id) : _serviceManager.CountAllActive(filter, directionList, id);

                // The filtered total is reused only when the filter is null or empty, no
                // directions are given and includeDeleted is false. For example, filter "" with
                // includeDeleted true still triggers CountAll("", null, id). A whitespace filter
                // such as " " also forces a recount, because this helper checks IsNullOrEmpty.
                unfilteredCount = UnfilteredServiceCount(filter, directionList, includeDeleted != null && (bool)includeDeleted, id, totalNumberOfItems);


                // The same include-deleted choice as the count picks GetAll or GetAllActive, so
                // the page and its total always come from the same population.
                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    services = (includeDeleted != null && (bool)includeDeleted) ? _serviceManager.GetAll(numberOfItems, page, filter, orderBy, directionList, id).ToList() : _serviceManager.GetAllActive(numberOfItems, page, filter, orderBy, directionList, id).ToList();

                // Returns the page with its filtered total, plus the unfiltered service total in
                // the extra header.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, services.ToList(), new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string>
                {
                    { "X-Unfiltered-Number-Of-Items"
                    , unfilteredCount.ToString() }
                });
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Services");
                _logger.LogError(ex, "Uri: '{SystemsController_Services_RequestUri}', {Systems_Services__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// List Contracts for a specific System.
        /// Security:
        /// Minimum Role needed: Administrator
        /// Minimum RepositoryAccessLevel needed: Administrator or R
        /// Minimum RepositoryMemberLevel needed: None
        /// </summary>
        /// <param name="id">The id of the System to get Contracts from.</param>
        /// <param name="includeDeleted">Optional to only list non deleted Contracts.</param>
        /// <param name="numberOfItems">How many items to list.</param>
        /// <param name="page">What page to list.</param>
        /// <param name="filter">Filter to use when searching for Contracts</param>
        /// <param name="orderBy">Order list of Contracts by a property.</param>
        /// <returns>A list of Contracts</returns>
        /// <example>GET: api/Systems/5/Contracts</example>
        [ProducesResponseType(200, Type = typeof(IEnumerable<Model.Config.Contract>))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [Route("{id:int}/Contracts")]
        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
        public ActionResult<ApiCollection> Contracts(int id, bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null)
        {
            try
            {
                // Starts empty for the same reason as the other paged lists: a rejected page still
                // gives 200 with the real total.
                IList<Contract> contracts = new List<Contract>();

                int totalNumberOfItems = 0;
                int unfilteredCount = 0;

                // Fetch filtered list
                totalNumberOfItems = (includeDeleted != null && (bool)includeDeleted) ? _contractManager.CountAll(filter, id) : _contractManager.CountAllActive(filter, id);

                // Here the filter is tested with IsNullOrWhiteSpace, so a filter of " " counts as
                // empty and reuses the filtered total when deleted items are excluded. With
                // includeDeleted true, the helper always recounts through CountAll("", id).
                unfilteredCount = UnfilteredContractCount(filter, id, includeDeleted != null && (bool)includeDeleted, totalNumberOfItems);

                // The fetch runs only when the helper accepts the pagination, and it uses the same
                // include-deleted choice as the count.
                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
                    contracts = (includeDeleted != null && (bool)includeDeleted) ? _contractManager.GetAll(numberOfItems, page, filter, orderBy, id).ToList() : _contractManager.GetAllActive(numberOfItems, page, filter, orderBy, id).ToList();

                // Returns the page with its filtered total and the unfiltered contract total in
                // the header.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, contracts.ToList(), new Pagination(totalNumberOfItems, page, numberOfItems), new Dictionary<string, string>
                {
                    { "X-Unfiltered-Number-Of-Items"
                    , unfilteredCount.ToString() }
                });
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Contracts");
                _logger.LogError(ex, "Uri: '{SystemsController_Contracts_RequestUri}', {Systems_Contracts__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Gets the valid CustomMetaDatas for a System
        /// </summary>
        /// <returns></returns>
        [ProducesResponseType(201, Type = typeof(CustomMetaData))]
        [ProducesResponseType(401, Type = typeof(Error))]
        [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
        [ActionName("CustomMetaDatas")]
        [Route("CustomMetaDatas")]
        [HttpGet]
        [Microsoft.AspNetCore.Authorization.Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
        public virtual ActionResult<ApiCollection> CustomMetaDatas()
        {
            try
            {
                // Returns the metadata definitions registered for the System repository type, not
                // the values held by any one system.
                var collection = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Systems);
                // The total is the collection size, and -1 is passed for page and size because the
                // whole set is returned at once.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, collection, new Pagination(collection.Count, -1, -1), null);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Unlike the other catch blocks, the exception object is also handed to the
                // collection builder here.
                var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not load Custom Meta Datas", ex);
                _logger.LogError(ex, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
                return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
            }
        }

        /// <summary>
        /// Calculate the unfiltered count for Services (optimized version)
        /// </summary>
        /// <param name="filter">The search filter</param>
        /// <param name="directions">Filter by direction</param>
        /// <param name="includeDeleted">Whether to include deleted items</param>
        /// <param name="systemId">System ID for system-specific services</param>
        /// <param name="totalNumberOfServices">The count of the current filtered query (reused)</param>
        /// <returns>The count without applying the filter</returns>
        private int UnfilteredServiceCount(string filter, List<Direction> directions,
            bool includeDeleted, int systemId, int totalNumberOfServices)
        {
            // Optimized version that avoids redundant calls to CountAll() with the same parameters fetching from db
            return string.IsNullOrEmpty(filter) &&
                    (directions == null || directions.Count == 0) &&
                    !includeDeleted
                ? totalNumberOfServices
                : includeDeleted
                    ? _serviceManager.CountAll("", null, systemId) // With systemId filter
                    : _serviceManager.CountAllActive("", null, systemId);
        }

        /// <summary>
        /// Calculate the unfiltered count for Contracts (optimized version)
        /// </summary>
        /// <param name="filter">The search filter</param>
        /// <param name="systemId">System ID for system-specific contracts</param>
        /// <param name="includeDeleted">Whether to include deleted items</param>
        /// <param name="totalNumberOfContracts">The count of the current filtered query</param>
        /// <returns>The count without applying the filter</returns>
        private int UnfilteredContractCount(string filter, int systemId, bool includeDeleted,
            int totalNumberOfContracts)
        {
            // Optimized version that avoids redundant calls to CountAll() with the same parameters fetching from db
            return string.IsNullOrWhiteSpace(filter) && !includeDeleted
                ? totalNumberOfContracts
                : includeDeleted
                    ? _contractManager.CountAll("", systemId) // With systemId filter
                    : _contractManager.CountAllActive("", systemId);
        }

        /// <summary>
        /// Only the text filter and the tag list decide whether the filtered total can be reused.
        /// With filter "" and no tags, List's own count is returned. With filter "crm", or tags
        /// such as [3], the method recounts with no arguments: CountAll() when includeDeleted is
        /// true, otherwise CountAllActive().
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfItems, List<int> tagIds = null)
        {
            // Optimized version that avoids redundant calls to CountAll() with the same parameters fetching from db
            return string.IsNullOrEmpty(filter) && (tagIds == null || tagIds.Count == 0) 
                ? totalNumberOfItems
                : includeDeleted
                    ? _systemManager.CountAll()
                    : _systemManager.CountAllActive();
        }

        /// <summary>
        /// Reuses the filtered integration total when the filter is null or empty. Otherwise it
        /// recounts the system's integrations with no filter, all or active only to match
        /// includeDeleted.
        /// </summary>
        private int UnfilteredIntegrationCount(int systemId, bool includeDeleted, string filter, int totalNumberOfItems)
        {
            // Optimized version that avoids redundant calls to CountAll() with the same parameters fetching from db
            return string.IsNullOrEmpty(filter)
                ? totalNumberOfItems
                : includeDeleted
                    ? _integrationManager.CountAllBySystemId(systemId)
                    : _integrationManager.CountActiveBySystemId(systemId);
        }

        /// <summary>
        /// Holds the text "Systems", the same segment that the class route api/Systems is built
        /// from.
        /// </summary>
        internal static string RoutePrefix = "Systems";
    }
}
