/*
 * Serves Domain repository operations over HTTP. Each action validates its input, calls
 * DomainManager or a shared batch helper, and wraps the result or the exception in an
 * ApiCollection payload. Listing builds one page of Domains plus an unfiltered total and keeps
 * both for ten seconds in a LazyCache entry whose key joins every query parameter; only the
 * hard-delete path clears that key space, through the IListCacheOwner members. Add and Duplicate
 * collect every input error, including name clashes and the product-key Domain limit, before
 * saving under a fresh sequential correlation id, while Edit checks the name only when it changes.
 * Custom meta data values are loaded separately and attached to single-Domain responses after the
 * read or save.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Cache;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Utils;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Domains used for grouping in the Logs ("Domain") and Graphical Representation ("Boundary").
    /// </summary>
    [ApiController]
    [Route("api/Domains")]
    public class DomainsController : ControllerBase, IListCacheOwner
    {
        /// <summary>
        /// Route segment name exposed to other code; the class route attribute spells out the same
        /// segment literally, so changing one does not change the other.
        /// </summary>
        internal static string RoutePrefix = "Domains";

        /// <summary>
        /// Used only in the catch blocks, each with a structured message template whose placeholder
        /// names are unique to its action.
        /// </summary>
        private readonly ILogger<DomainsController> _logger;
		/// <summary>
		/// Used only by the two hard-delete endpoints, which pass it on to the shared hard-delete
		/// helpers.
		/// </summary>
		private readonly RepositoryHardDeleteManager _repositoryHardDeleteManager;
        /// <summary>
        /// Backs the ListCache property; it is built in the constructor rather than injected.
        /// </summary>
        private readonly IAppCache _cache;
        /// <summary>
        /// Performs every Domain read, count, save, soft delete and restore that this controller
        /// issues.
        /// </summary>
        private readonly DomainManager _domainManager;
        /// <summary>
        /// Supplies custom meta data definitions and the values attached to one Domain, and is
        /// consulted when Edit checks required values.
        /// </summary>
        private readonly CustomMetaDataManager _customMetaDataManager;
        /// <summary>
        /// Used only to parse the customMetaDataFiltersJson query parameter of List.
        /// </summary>
        private readonly CustomMetaDataService _customMetaDataService;
        /// <summary>
        /// Source of the tag change actions that TagsBatch hands to the batch helper for Domain
        /// items.
        /// </summary>
        private readonly TagManager _tagManager;

        /// <summary>
        /// List Cache.
        /// </summary>
        public IAppCache ListCache => _cache;

        /// <summary>
        /// List Cache Key.
        /// </summary>
        public string ListCacheKey => "Domains_List_";

        /// <summary>
        /// Constructor.
        /// </summary>
        public DomainsController(ILogger<DomainsController> logger,
            Microsoft.Extensions.Options.IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStringsSettingsModelSnapshot,
            DomainManager domainManager,
            CustomMetaDataManager customMetaDataManager,
            CustomMetaDataService customMetaDataService,
			RepositoryHardDeleteManager repositoryHardDeleteManager,
            TagManager tagManager)
        {
			_repositoryHardDeleteManager = repositoryHardDeleteManager;
			_logger = logger;
            _tagManager = tagManager;
            // The cache comes from CacheManager, looked up by the config database connection
            // string read from the options snapshot, and is wrapped in a LazyCache CachingService
            // so List can call GetOrAdd with a factory and an absolute expiry.
            _cache = new CachingService(CacheManager.Instance.GetCache(connectionStringsSettingsModelSnapshot.Value.GallerelConfigDatabaseConnectionString));
            _domainManager = domainManager;
            _customMetaDataManager = customMetaDataManager;
            _customMetaDataService = customMetaDataService;
        }


        /// <summary>
        /// List existing Domains.
        /// </summary>
        /// <param name="includeDeleted">Option to include information regarding a Repository item been marked for deletion.</param>
        /// <param name="numberOfItems">Number of items to return per page.</param>
        /// <param name="page">The collection page number.</param>
        /// <param name="filter">Filter results based on arguments provided. Matches Name properties existing on instances of Domain.</param> 
        /// <param name="bpmIds">Comma separated Logical Process ID:s.</param>
        /// <param name="includeCustomFields">Option to include information regarding CustomMetaData values.</param>
        /// <param name="includeFiles">Option to include information regarding Attached files.</param>
        /// <param name="customMetaDataFiltersJson">Option to filter based on Custom Meta Data Filters provided (Logical AND).</param>
        /// <param name="orderBy">Option to order results by Name and OrderByDirection (ASC or DESC).</param>
        /// <param name="componentTypeCategory">Filter Domains whose component-type row has the given category (e.g. "All" or "Diagram"); omit for all.</param>
        /// <param name="componentTypeId">Filter Domains that use this component type; omit for all.</param>
        /// <param name="tagIds">Filter to Domains that carry any of these Tag ids (comma-separated, OR semantics); omit for all.</param>
        [ProducesResponseType(typeof(IEnumerable<Domain>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [Route("")]
        [HttpGet]
        [AuthorizeAttribute(Policy = "Administrator | Repository_A:Repository_Domains")]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string bpmIds = null, bool includeCustomFields = false, bool includeFiles = false, string customMetaDataFiltersJson = null, string orderBy = null, string componentTypeCategory = null, int? componentTypeId = null, string tagIds = null)
        {
            // Any exception from parsing, counting, paging or the cache factory ends in the 500
            // response below.
            try
            {
                // Parsed before the cache lookup because the factory captures the list; the raw
                // tagIds string, not this list, goes into the key.
                List<int> tagIdsList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(tagIds);

                // Parameters are joined with underscores after the fixed prefix, and string.Join
                // renders null parts as empty. For example includeDeleted=true, numberOfItems=25,
                // page=2, filter "abc" gives a key starting Domains_List_True_25_2_abc_, while a
                // null includeDeleted gives Domains_List__25_2_abc_. These are separate entries
                // even though both select the same rows, because null is treated as false below.
                var cacheKey = ListCacheKey + string.Join("_", includeDeleted?.ToString(), numberOfItems.ToString(), page.ToString(), filter, bpmIds, includeCustomFields.ToString(), includeFiles.ToString(), orderBy?.ToString(), customMetaDataFiltersJson, componentTypeCategory, componentTypeId?.ToString(), tagIds); // Unikt för alla parametrar

                // The factory runs only on a cache miss. Its tuple, collection and header
                // dictionary alike, is kept until ten seconds after this call. Repeating the same
                // query inside that window returns the stored page, and Add, Edit, Delete and
                // Restore do not clear it.
                var (collection, headers) = _cache.GetOrAdd(cacheKey, () =>
                {
                    // Filters arrive as JSON in the query string and are parsed inside the
                    // factory, so a cache hit skips the parsing.
                    List<CustomMetaDataFilter> customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
                    // A missing bpmIds string becomes an empty list, so the count and paging calls
                    // never receive null for Logical Process ids; tagIdsList is passed without
                    // such a fallback.
                    List<int> bpmIdsList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(bpmIds) ?? new List<int>();

                    // Stays empty when the requested page is out of range, which still yields a
                    // valid collection carrying the pagination totals.
                    IEnumerable<Domain> items = new List<Domain>();
                    // Both totals start at zero and are overwritten by the count calls that
                    // follow.
                    int totNrOfFilteredItems = 0;
                    int totalNumberOfDomains = 0;
                    // Collapses the tri-state flag: only an explicit true includes items marked
                    // for deletion.
                    bool _includeDeleted = includeDeleted.HasValue && includeDeleted.Value;

                    // Fast count only — avoids the second CountAll when both totals are needed.
                    // totalNumberOfDomains == totNrOfFilteredItems when no scope filters are active.
                    totNrOfFilteredItems = _domainManager.CountAll(_includeDeleted, filter, bpmIdsList, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIdsList);
                    // The filtered count is passed in so UnfilteredCount can reuse it when no
                    // scope filter is set and skip a second query.
                    totalNumberOfDomains = (!string.IsNullOrEmpty(componentTypeCategory) || componentTypeId.HasValue || (tagIdsList != null && tagIdsList.Count > 0))
                        ? _domainManager.CountAll(_includeDeleted)
                        : UnfilteredCount(_includeDeleted, filter, bpmIdsList, customMetaDataFilters, totNrOfFilteredItems);

                    // GetAll is queried only when ValidationHelper accepts the page number and
                    // size against the filtered total.
                    if (Gallerel.WebAPICore.Helpers.ValidationHelper.ValidPaginationGetAll(totNrOfFilteredItems, numberOfItems, page))
                    {
                        // orderBy is passed through unparsed, and every filter given to CountAll
                        // is repeated here so the page matches the counted total.
                        items = _domainManager.GetAll(_includeDeleted, numberOfItems, page, filter, bpmIdsList, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId, tagIdsList);
                    }

                    // Item Hrefs and the collection Href are built from the HttpContext of the
                    // request that filled the cache entry, and they are cached with the data.
                    var collection = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection()
                    {
                        Items = items.Select(i => new Item
                        {
                            Data = i,
                            Href = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetHrefForItem(i, HttpContext)
                        }).ToList(),
                        Href = this.HttpContext.GetRequestUri(),
                        Pagination = new Pagination(totNrOfFilteredItems, page, numberOfItems)
                    };

                    // Headers
                    var headers = new Dictionary<string, string>
                    {
                        { "X-Unfiltered-Number-Of-Items", totalNumberOfDomains.ToString() }
                    };

                    // Return a tuple or object that combines both collection and headers
                    return (collection, headers);
                }, DateTimeOffset.UtcNow.AddSeconds(10));

                // The cached header dictionary, holding the unfiltered total, is handed to the
                // helper together with the collection to build the response payload.
                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, collection, headers);

                // A cache hit and a fresh query give the same 200 response shape.
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Every catch block in this controller follows this pattern: build a problem
                // payload from the exception, log it with the request URI, and return 500 with
                // that payload.
                var problem = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Domain", ex);

                _logger.LogError(ex, "Uri: '{Domains_List_RequestUri}', {Domains_List_ErrorMessage}", this.HttpContext.GetRequestUriString(), problem.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, problem);
            }
        }

        /// <summary>
        /// Get a specific Domain.
        /// </summary>
        /// <param name="id">Domain id.</param>
        [ProducesResponseType(typeof(Domain), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [Route("{id:int}")]
        [ActionName("GetById")]
        [HttpGet]
        [AuthorizeAttribute(Policy = "Administrator | Repository_A:Repository_Domains")]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                // A null result from GetById is the only not-found signal here.
                var item = _domainManager.GetById(id);

                if (item == null)
                {
                    var notFoundProblem = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Domain id '{id}' does not match with any of the existing Domains.");
                    // The 404 body echoes the requested id so the caller can see which lookup
                    // failed.
                    return NotFound(notFoundProblem);
                }

                // Custom meta data values are loaded separately and attached here; the
                // null-forgiving DomainId relies on a Domain read by id carrying its id.
                item.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByDomainId(item.DomainId!.Value);

                // Wraps the single Domain in an ApiCollection built for this request.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, item);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Passing the literal 500 here gives the same status as the StatusCodes constant
                // used in List.
                var problem = ApiCollectionHelper.GetApiCollection(500, "Could not get Domain", ex);

                _logger.LogError(ex, "Uri: '{Domains_GetById_RequestUri}', {Domains_GetById_ErrorMessage}", this.HttpContext.GetRequestUriString(), problem.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, problem);
            }
        }

        /// <summary>
        /// Get a specific Domain by its unique name.
        /// </summary>
        /// <param name="name">Domain name.</param>
        [ProducesResponseType(typeof(Domain), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [Route("GetByName/{name}")]
        [HttpGet]
        [AuthorizeAttribute(Policy = "Administrator | Repository_A:Repository_Domains")]
        public ActionResult<ApiCollection> GetByName(string name)
        {
            try
            {
                // Unlike Get, the Domain found by name is returned without its custom meta data
                // values attached.
                var item = _domainManager.GetByName(name);

                if (item == null)
                {
                    var notFoundProblem = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Domain name '{name}' does not match with any of the existing Domains.");
                    return NotFound(notFoundProblem);
                }

                // The same single-item wrapping as Get, so callers can handle both lookups alike.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, item);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var problem = ApiCollectionHelper.GetApiCollection(500, "Could not get Domain by name", ex);

                _logger.LogError(ex, "Uri: '{Domains_GetByName_RequestUri}', {Domains_GetByName_ErrorMessage}", this.HttpContext.GetRequestUriString(), problem.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, problem);
            }
        }

        /// <summary>
        /// Add a new Domain.
        /// </summary>
        /// <param name="data">Domain object.</param>
        [ProducesResponseType(typeof(Domain), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        [AuthorizeAttribute(Policy = "Administrator | Repository_C:Repository_Domains")]
        public ActionResult<ApiCollection> Add(Domain data, [FromServices] ProductKeyService productKeyService)
        {
            try
            {
                // Errors are collected in a list instead of returning early, so one 400 response
                // reports attribute validation, name clash, boundary type and licence limit
                // problems together.
                var inputErrors = Gallerel.WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

                // A name clash becomes another input error rather than a separate status code.
                if (!_domainManager.IsNameAvailable(data.Name))
                {
                    inputErrors.Add(new Error { Title = "Domain name", Message = "The Domain name is already in use" });
                }

                AddDefaultBoundaryTypeError(data, inputErrors);

                // The limit check runs on every Add even when earlier errors already exist.
                AddLimitError(inputErrors, productKeyService);

                if (inputErrors.Count > 0)
                {
                    var problem = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", inputErrors);
                    // Only reached when at least one check failed; nothing has been saved at this
                    // point.
                    return BadRequest(problem);
                }

                // Every write gets a new sequential GUID as its correlation id, handed to the
                // manager with the entity.
                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // Save returns the stored Domain, whose DomainId is then used to load its custom
                // meta data values.
                var item = _domainManager.Save(data, correlationId);

                item.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByDomainId(item.DomainId!.Value);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, item);
                // Responds with 201, using the collection Href that the helper built as the
                // Location.
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                var problem = ApiCollectionHelper.GetApiCollection(500, "Could not add Domain", ex);

                _logger.LogError(ex, "Uri: '{Domains_Add_RequestUri}', {Domains_Add_ErrorMessage}", this.HttpContext.GetRequestUriString(), problem.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, problem);
            }
        }

        /// <summary>
        /// Duplicate an existing Domain.
        /// </summary>
        /// <param name="id">Domain id.</param>
        /// <param name="data">New name for the duplicated Domain.</param>
        [ProducesResponseType(typeof(Domain), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [Route("{id:int}/Duplicate")]
        [HttpPost]
        [AuthorizeAttribute(Policy = "Administrator | Repository_C:Repository_Domains")]
        public ActionResult<ApiCollection> Duplicate(int id, ItemName data, [FromServices] ProductKeyService productKeyService)
        {
            try
            {
                // ItemName carries only the new name, so only that is validated; the source Domain
                // is used as loaded.
                var inputErrors = Gallerel.WebAPICore.Helpers.ValidationHelper.ValidateItem(data);

                if (!_domainManager.IsNameAvailable(data.Name))
                {
                    inputErrors.Add(new Error { Title = "Domain name", Message = "The Domain name is already in use" });
                }

                // Duplicating creates a Domain, so it is held to the same licence limit as Add.
                AddLimitError(inputErrors, productKeyService);

                if (inputErrors.Count > 0)
                {
                    var problem = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", inputErrors);
                    // As in Add, every collected error is returned together before any copy is
                    // made.
                    return BadRequest(problem);
                }

                // Round-tripping through Newtonsoft.Json serialisation yields a separate Domain
                // object, so renaming it and clearing its id leave the object returned by GetById
                // untouched.
                var source = _domainManager.GetById(id);
                if (source == null)
                {
                    var notFoundProblem = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Domain id '{id}' does not match with any of the existing Domains.");
                    return NotFound(notFoundProblem);
                }
                var item = JsonConvert.DeserializeObject<Domain>(JsonConvert.SerializeObject(source));
                item!.Name = data.Name;
                // Clearing DomainId makes the save create a new Domain rather than overwrite the
                // source.
                item.DomainId = null;

                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // The copy is saved under its own correlation id, and the stored result replaces
                // the local copy for the response.
                item = _domainManager.Save(item, correlationId);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, item);
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                var problem = ApiCollectionHelper.GetApiCollection(500, "Could not duplicate Domain", ex);

                _logger.LogError(ex, "Uri: '{Domains_Duplicate_RequestUri}', {Domains_Duplicate_ErrorMessage}", this.HttpContext.GetRequestUriString(), problem.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, problem);
            }
        }

        /// <summary>
        /// Edit an existing Domain.
        /// </summary>
        /// <param name="id">Domain id.</param>
        /// <param name="data">Domain object.</param>
        /// <param name="applyDiagramDefaults">When true, apply designated default type rows to categories whose type is not in the Domain's scope.</param>
        [ProducesResponseType(typeof(Domain), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [Route("{id:int}")]
        [HttpPut]
        [AuthorizeAttribute(Policy = "Administrator | Repository_M:Repository_Domains")]
        public ActionResult<ApiCollection> Edit(int id, Domain data, bool applyDiagramDefaults = false)
        {
            try
            {
                // The stored Domain is loaded first, both to return 404 for an unknown id and to
                // compare names further down.
                var item = _domainManager.GetById(id);

                if (item == null)
                {
                    var notFoundProblem = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Domain id '{id}' does not match with any of the existing Domains.");
                    // An unknown id stops the edit before any validation runs.
                    return NotFound(notFoundProblem);
                }

                // The route id overrides any id in the body, so the update always targets the
                // addressed Domain.
                data.DomainId = id;

                var inputErrors = Gallerel.WebAPICore.Helpers.ValidationHelper.ValidateItem(data);
                // Edit also enforces required custom meta data values, which Add and Duplicate
                // leave unchecked.
                Gallerel.WebAPICore.Helpers.ValidationHelper.ValidateRequiredCustomMetaDatas(_customMetaDataManager, data, inputErrors);

                // The availability check runs only when Strings.Compare reports the submitted name
                // as different from the stored one, so a Domain saved under its own name is not
                // rejected as a clash with itself.
                if (!Strings.Compare(item.Name, data.Name, true))
                {
                    if (!_domainManager.IsNameAvailable(data.Name))
                    {
                        inputErrors.Add(new Error { Title = "Domain name", Message = "The Domain name is already in use" });
                    }
                }

                // The same boundary type rule as Add, applied to the submitted data.
                AddDefaultBoundaryTypeError(data, inputErrors);

                if (inputErrors.Count > 0)
                {
                    var problem = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", inputErrors);
                    // Nothing has been written when validation fails, so the stored Domain is
                    // unchanged.
                    return BadRequest(problem);
                }

                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // applyDiagramDefaults is passed through to SaveWithDiagramDefaults. Edit has no
                // licence limit check because it creates no Domain.
                item = _domainManager.SaveWithDiagramDefaults(data, applyDiagramDefaults, correlationId);

                // As in Add, the saved Domain's custom meta data values are reloaded so the
                // response shows what was stored.
                item.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByDomainId(item.DomainId!.Value);

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, item);
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var problem = ApiCollectionHelper.GetApiCollection(500, "Could not edit Domain", ex);

                _logger.LogError(ex, "Uri: '{Domains_Edit_RequestUri}', {Domains_Edit_ErrorMessage}", this.HttpContext.GetRequestUriString(), problem.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, problem);
            }
        }

        /// <summary>
        /// Restore a deleted Domain.
        /// </summary>
        /// <param name="id">Domain id.</param>
        [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [AuthorizeAttribute(Policy = "Administrator | Repository_M:Repository_Domains")]
        public ActionResult<ApiCollection> Restore(int id)
        {
            try
            {
                var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
                // Restore runs under its own correlation id like the other writes.
                _domainManager.Restore(id, correlationId);
                // The response body is the name of ActionStatus.Restored, not the restored Domain.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, ActionStatus.Restored.ToString());

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var problem = ApiCollectionHelper.GetApiCollection(500, "Could not restore Domain", ex);

                _logger.LogError(ex, "Uri: '{Domains_Restore_RequestUri}', {Domains_Restore_ErrorMessage}", this.HttpContext.GetRequestUriString(), problem.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, problem);
            }
        }

        /// <summary>
        /// Mark a list of Domains for deletion.
        /// </summary>
        /// <param name="request"><see cref="IdListRequestDto"/>.</param>
        [ProducesResponseType(typeof(ApiCollection), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [Route("Delete/Batch")]
        [HttpPost]
        [AuthorizeAttribute(Policy = "Administrator | Repository_M:Repository_Domains")]
        public ActionResult<ApiCollection> DeleteBatch([FromBody] IdListRequestDto request)
        {
            // RunBatch receives the per-id soft delete as a callback taking an id and a
            // correlation id, along with the item label, logger, reported status and action name.
            var result = this.RunBatch(request, "Domain", _logger, ActionStatus.DBDeleted, (id, correlationId) => _domainManager.Delete(id, correlationId), logName: "DeleteBatch");
            return result;


        }

        /// <summary>
        /// Mark a list of Domains for restoration.
        /// </summary>
        /// <param name="request"><see cref="IdListRequestDto"/>.</param>
        [ProducesResponseType(typeof(ApiCollection), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [Route("Restore/Batch")]
        [HttpPost]
        [AuthorizeAttribute(Policy = "Administrator | Repository_M:Repository_Domains")]
        public ActionResult<ApiCollection> RestoreBatch([FromBody] IdListRequestDto request)
        {
            // The same batch helper as DeleteBatch, with Restore as the per-id operation and
            // Restored as the reported status.
            var result = this.RunBatch(request, "Domain", _logger, ActionStatus.Restored, (id, correlationId) => _domainManager.Restore(id, correlationId), logName: "RestoreBatch");
            return result;


        }

        /// <summary>
        /// Returns null when no limit applies or room remains, otherwise a message naming the
        /// limit. Items marked for deletion count too, because CountAll is called with
        /// includeDeleted true. With a limit of 10, nine Domains of which two are deleted still
        /// allow one more, while ten block it.
        /// </summary>
        private string LimitReachedMessage(ProductKeyService productKeyService)
        {
            // A null limit means no cap, and the short-circuit below then skips the count query.
            int? limit = productKeyService.GetDomainLimit();
            if (!limit.HasValue || _domainManager.CountAll(includeDeleted: true) < limit.Value)
            {
                return null;
            }
            return $"The Domain limit has been reached: the license allows {limit.Value} Domains.";
        }

        /// <summary>
        /// Appends the limit message, if there is one, to the caller's error list so it is reported
        /// with the other input errors.
        /// </summary>
        private void AddLimitError(List<Error> inputErrors, ProductKeyService productKeyService)
        {
            var message = LimitReachedMessage(productKeyService);
            if (message != null)
            {
                inputErrors.Add(new Error { Title = "Domain Limit", Message = message });
            }
        }

        /// <summary>
        /// Applies a predefined set of Tags to a list of Domains, optionally removing other Domain Tags.
        /// Only items that actually gained or lost a Tag are journaled.
        /// </summary>
        /// <param name="request"><see cref="BulkTagChangeRequestDto"/> identifying the Domains and the predefined Tag set to apply.</param>
        [ProducesResponseType(typeof(ApiCollection), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [Route("Tags/Batch")]
        [HttpPost]
        [AuthorizeAttribute(Policy = "Administrator | Repository_M:Repository_Domains")]
        public async System.Threading.Tasks.Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request)
        {
            // TagChangeActions.ForItemType binds the TagManager to the Domain config item type,
            // and the batch helper is handed those actions together with the request.
            return await this.RunTagChangeBatchAsync(request, "Domain", _logger,
                TagChangeActions.ForItemType(_tagManager, Gallerel.Libraries.Model.Config.Types.ConfigItemTypes.Domain), logName: "TagsBatch");
        }

        /// <summary>
        /// Hard-deletes a list of Domains, permanently removing them from the database.
        /// Administrators only. Run <see cref="HardDeleteImpact"/> first to inspect what will be removed.
        /// </summary>
        /// <param name="request"><see cref="IdListRequestDto"/>.</param>
        [ProducesResponseType(typeof(HardDeleteBatchOutcome), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [Route("HardDelete/Batch")]
        [HttpPost]
        [AuthorizeAttribute(Policy = "Administrator")]
        public System.Threading.Tasks.Task<ActionResult<ApiCollection>> HardDeleteBatch([FromBody] IdListRequestDto request)
        {
            // The onDeleted callback invalidates ListCacheKey through ListCache so pages cached in
            // the ten-second window stop listing removed Domains.
            return this.RunHardDeleteBatchAsync(request, ArticleLinkEntityType.Domain, "Domain", _repositoryHardDeleteManager, _logger,
                onPurged: () => ListCache.Invalidate(ListCacheKey));
        }

        /// <summary>
        /// Returns the transitive closure of objects that would be removed when the supplied Domains are hard-deleted.
        /// Administrators only. Tags are reported but never removed.
        /// </summary>
        /// <param name="request"><see cref="IdListRequestDto"/>.</param>
        [ProducesResponseType(typeof(RepositoryHardDeleteImpact), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [Route("HardDelete/Impact")]
        [HttpPost]
        [AuthorizeAttribute(Policy = "Administrator")]
        public System.Threading.Tasks.Task<ActionResult<ApiCollection>> HardDeleteImpact([FromBody] IdListRequestDto request)
        {
            // Read-only companion to HardDeleteBatch, using the same entity type and manager and
            // passing no cache callback because nothing is removed.
            return this.RunHardDeleteImpactAsync(request, ArticleLinkEntityType.Domain, "Domain", _repositoryHardDeleteManager, _logger);
        }

        /// <summary>
        /// Mark a specific Domain for deletion.
        /// </summary>
        /// <param name="id">Domain id.</param>
        [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [Route("{id:int}")]
        [HttpDelete]
        [AuthorizeAttribute(Policy = "Administrator | Repository_M:Repository_Domains")]
        public ActionResult<ApiCollection> Delete(int id)
        {
            // Soft-deletes one Domain under a new correlation id and answers with the name of the
            // DBDeleted status.
            var correlationId = (Guid)SequentialGuid.NewSequentialGuid();
            _domainManager.Delete(id, correlationId);
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, ActionStatus.DBDeleted.ToString());

            return Ok(apiCollection);
        }

        /// <summary>
        /// Check if a Domain name already exists in the database or not.
        /// </summary>
        /// <param name="name">Requested name for Domain.</param>
        /// <param name="id">Optional Domain ID that currently uses name.</param>
        [HttpGet]
        [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [AuthorizeAttribute(Policy = "Administrator | Repository_A:Repository_Domains")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // A null or empty name is rejected with 400 before any lookup.
                if (name == null || name.Length == 0)
                {
                    var problem = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Missing parameter 'name'");
                    return BadRequest(problem);
                }

                bool isNameAvailable;

                // With an id, keeping that Domain's current name counts as available, so a form
                // can recheck its own unchanged name; without one, the plain availability check
                // decides.
                if (id != null)
                {
                    var item = _domainManager.GetById(id.Value);
                    // The || short-circuits, so IsNameAvailable is queried only when the name
                    // differs from the one stored on that Domain.
                    isNameAvailable = (item != null && Strings.Compare(item.Name, name, true)) || _domainManager.IsNameAvailable(name);
                }
                else
                {
                    isNameAvailable = _domainManager.IsNameAvailable(name);
                }

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, isNameAvailable);
                // The body is just the boolean, wrapped like any other single value.
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var problem = ApiCollectionHelper.GetApiCollection(500, "Could not check if Domain name is available", ex);

                _logger.LogError(ex, "Uri: '{Domains_IsNameAvailable_RequestUri}', {Domains_IsNameAvailable_ErrorMessage}", this.HttpContext.GetRequestUriString(), problem.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, problem);
            }
        }

        /// <summary>
        /// Counts Domains ignoring all scope filters (UI filter text, BPM IDs, CustomMetaData, type-category, type-id).
        /// When no scope filters are active the count from the filtered query is returned directly (no extra DB round-trip).
        /// </summary>
        private int UnfilteredCount(
            bool includeDeleted,
            string filter,
            List<int> bpmIdsList,
            List<CustomMetaDataFilter> customMetaDataFilters,
            int totalNumberOfDomains)
        {
            // Only filter text, bpm ids and custom meta data filters are tested here;
            // componentTypeCategory, componentTypeId and tagIds are not parameters of this method.
            bool hasScopeFilters = !string.IsNullOrEmpty(filter)
                || (bpmIdsList != null && bpmIdsList.Count > 0)
                || (customMetaDataFilters != null && customMetaDataFilters.Count > 0);

            // With a scope filter, CountAll with only includeDeleted counts every Domain. Without
            // one, the caller's filtered count is reused, so 42 Domains matched with no filter
            // text are reported as 42 unfiltered.
            return hasScopeFilters
                ? _domainManager.CountAll(includeDeleted)
                : totalNumberOfDomains;
        }

        /// <summary>
        /// Get a list of specific Domains.
        /// </summary>
        /// <param name="domainIds">Array of Domain ids.</param>
        /// <param name="includeDeleted">Option to include results for Domain items being marked for deletion.</param>
        [ProducesResponseType(typeof(IEnumerable<Domain>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [Route("GetByDomainIds")]
        [ActionName("GetByDomainIds")]
        [HttpGet]
        [AuthorizeAttribute(Policy = "Administrator | Repository_A:Repository_Domains")]
        public ActionResult<ApiCollection> GetByDomainIds([FromQuery] List<int> domainIds, bool includeDeleted = false)
        {
            try
            {
                // Returns the light form of each requested Domain and includes deleted ones only
                // when includeDeleted is true.
                var items = _domainManager.GetLightByDomainIds(domainIds, includeDeleted);

                // All results go in one page sized to the result count: three Domains give
                // Pagination(3, 1, 3).
                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, items, new Pagination(items.Count(), 1, items.Count()));

                // Ids that match nothing are simply absent from the result.
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var problem = ApiCollectionHelper.GetApiCollection(500, "Could not get Domains", ex);

                _logger.LogError(ex, "Uri: '{DomainsController_GetByDOmainIds_RequestUri}', {DomainsController_GetByDomainIds_ErrorMessage}", this.HttpContext.GetRequestUriString(), problem.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, problem);
            }
        }

        /// <summary>
        /// List CustomMetaDataValues for Domains.
        /// </summary>
        [ProducesResponseType(typeof(CustomMetaData), StatusCodes.Status201Created)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
        [ActionName("CustomMetaDatas")]
        [Route("CustomMetaDatas")]
        [HttpGet]
        [AuthorizeAttribute(Policy = "Administrator | Repository_A:Repository_Domains")]
        public virtual ActionResult<ApiCollection> CustomMetaDatas()
        {
            try
            {
                // Loads the custom meta data definitions registered for the Domain repository
                // type, not the values of any one Domain.
                var customMetaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Domains);

                // The number of definitions becomes the pagination total, and every definition is
                // returned in one response.
                var apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetOkApiCollection(this.HttpContext, customMetaDatas, new Pagination(customMetaDatas.Count, -1, -1));
                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var problem = ApiCollectionHelper.GetApiCollection(500, "Could not load Custom Meta Datas", ex);

                _logger.LogError(ex, "Uri: '{Domains_CustomMetaDatas_RequestUri}', {Domains_CustomMetaDatas_ErrorMessage}", this.HttpContext.GetRequestUriString(), problem.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, problem);
            }
        }

        /// <summary>
        /// Shared by Add and Edit. C4ModelRules returns an error message for an unacceptable
        /// DefaultBoundaryType or null for an acceptable one, and only a message becomes an input
        /// error.
        /// </summary>
        private static void AddDefaultBoundaryTypeError(
            Gallerel.Libraries.Model.Config.Domain data,
            List<Error> inputErrors)
        {
            var error = C4ModelRules.GetDomainDefaultBoundaryTypeError(data.DefaultBoundaryType);
            if (error != null)
            {
                inputErrors.Add(new Error { Title = "Default Boundary Type", Message = error });
            }
        }

    }
}
