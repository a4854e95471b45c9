/*
 * ASP.NET Core API controller that serves create, read, update, duplicate, restore and delete
 * operations for Domain records under api/Domains. It hands persistence, counting and name checks
 * to DomainManager and custom meta data lookups to CustomMetaDataManager and
 * CustomMetaDataService. Every action wraps its result in a collection+json ApiCollection through
 * ApiCollectionHelper. Each action catches any exception, logs it with the request URI and returns
 * a 500 error collection. List caches its result for ten seconds, keyed on all of its query
 * parameters. Add, Duplicate, Edit, Restore and Delete each create a new sequential GUID request
 * id and pass it to the manager call that changes data.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Utils;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Api controller for managing Domains.
/// </summary>
[Route("api/Domains")]
[ApiController]
public class DomainsController : ControllerBase
{
    /// <summary>
    /// Default route/prefix for controller.
    /// </summary>
    internal static string RoutePrefix = "Domains";

    private readonly ILogger<DomainsController> _logger;
    /// <summary>
    /// Shared application cache, used only by List to hold page results briefly.
    /// </summary>
    private readonly IAppCache _cache;
    /// <summary>
    /// Handles counting, paging, lookup by id or name, name availability, saving, restoring and
    /// deleting of Domains for all actions here.
    /// </summary>
    private readonly DomainManager _domainManager;
    /// <summary>
    /// Loads custom meta data attached to a single Domain and the meta data definitions for the
    /// Domains repository type.
    /// </summary>
    private readonly CustomMetaDataManager _customMetaDataManager;
    /// <summary>
    /// Used only by List to turn the customMetaDataFiltersJson query string into filter objects.
    /// </summary>
    private readonly CustomMetaDataService _customMetaDataService;

    /// <summary>
    /// Initializes a new instance of the <see cref="DomainsController" /> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="cache">The cache.</param>
    /// <param name="domainManager">The domain manager.</param>
    /// <param name="customMetaDataManager">The custom meta data manager.</param>
    /// <param name="customMetaDataService">The custom meta data service.</param>    
    public DomainsController(ILogger<DomainsController> logger, IAppCache cache, DomainManager domainManager, CustomMetaDataManager customMetaDataManager, CustomMetaDataService customMetaDataService)
    {
        _logger = logger;
        _cache = cache;
        _domainManager = domainManager;
        _customMetaDataManager = customMetaDataManager;
        _customMetaDataService = customMetaDataService;
    }

    // GET: api/Domains
    /// <summary>
    /// Gets the Domains.
    /// </summary>
    /// <param name="includeDeleted">Include Deleted</param>
    /// <param name="numberOfItems">Number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="bpmIds">The Server Ids.</param>
    /// <param name="includeCustomFields">Include Custom Fields</param>
    /// <param name="includeFiles">Include Files</param>
    /// <param name="customMetaDataFiltersJson">The custom meta data filters.</param>
    /// <param name="orderBy">The sorting order.</param>
    /// <param name="componentTypeCategory">Filter by ComponentTypeCategory (e.g. "BizTalk").</param>
    /// <param name="componentTypeId">Filter by ComponentTypeId.</param>
    /// <returns>List of Domain wrapped in a collection+json object.</returns>
    [HttpGet]
    [Route("")]
    [ProducesResponseType(typeof(IEnumerable<Domain>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Domains")]
    public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string bpmIds = null, bool includeCustomFields = false, bool includeFiles = false, string customMetaDataFiltersJson = null, string orderBy = null, string componentTypeCategory = null, int? componentTypeId = null)
    {
        try
        {
            // The cache key joins every parameter that affects the response, so requests differing
            // in any parameter get separate entries. string.Join writes null values as empty
            // strings, so the defaults give "_25_1___False_False____". A new parameter added to
            // List must also be added here, or a request with a different value for it would be
            // served another request's cached page.
            var dictionaryKey = string.Join("_", includeDeleted?.ToString(), numberOfItems.ToString(), page.ToString(), filter, bpmIds, includeCustomFields.ToString(), includeFiles.ToString(), orderBy?.ToString(), customMetaDataFiltersJson, componentTypeCategory, componentTypeId?.ToString());

            // The factory runs only when the key is missing or expired; its tuple is stored with
            // an absolute expiry ten seconds after this call. The Hrefs inside the stored
            // Collection are built from the request that filled the entry.
            var result = _cache.GetOrAdd(
                "Domains_List_" + dictionaryKey,
                () =>
                {
                    // Parses the JSON filter text into a list of custom meta data filters that is
                    // passed to both CountAll and GetAll.
                    var customMetaDataFilterCollection = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

                    // GetIntListFromString can return null; the next line replaces null with an
                    // empty list so the manager calls always get a list.
                    var bpmIdsList = WebAPICore.Helpers.Other.GetIntListFromString(bpmIds);
                    bpmIdsList ??= [];

                    IEnumerable<Domain> adapterTypes = new List<Domain>();
                    var numberOfItemsAll = 0;
                    var unfilteredNumber = 0;

                    // A missing includeDeleted counts as false, so deleted Domains are left out
                    // unless the caller passes true.
                    var finalIncludeDeleted = includeDeleted != null && includeDeleted.Value;

                    // Total number of Domains that match every filter. It drives the pagination
                    // block and decides whether the page is loaded at all.
                    numberOfItemsAll = _domainManager.CountAll(finalIncludeDeleted, filter, bpmIdsList, customMetaDataFilterCollection, componentTypeCategory, componentTypeId);
                    // The unfiltered count ignores the text, server id, custom meta data and
                    // component type filters and honours only includeDeleted. With no component
                    // type filter, UnfilteredCount can reuse the count above. With a component
                    // type filter it always runs a separate unfiltered count. Example: an empty
                    // filter, no ids, no custom filters and no component type make both numbers
                    // equal, so no second query is made.
                    unfilteredNumber = componentTypeCategory == null && componentTypeId == null
                        ? UnfilteredCount(finalIncludeDeleted, filter, bpmIdsList, customMetaDataFilterCollection, numberOfItemsAll)
                        : _domainManager.CountAll(finalIncludeDeleted, "", null, null, null, null);

                    // The page is fetched only when the requested page size and number fit the
                    // total count. Otherwise adapterTypes stays an empty list: the response has no
                    // items but still reports the total in Pagination.
                    if (ValidationHelper.ValidPaginationGetAll(numberOfItemsAll, numberOfItems, page))
                    {
                        // GetAll applies the same filters as CountAll plus paging and orderBy, so
                        // the page content matches the reported total.
                        adapterTypes = _domainManager.GetAll(finalIncludeDeleted, numberOfItems, page, filter, bpmIdsList, customMetaDataFilterCollection, orderBy, componentTypeCategory, componentTypeId);
                    }

                    // Each item carries its own Href built by ApiCollectionHelper. The collection
                    // Href is the current request URI.
                    var result = new Collection
                    {
                        Items = adapterTypes.Select(i => new Item { Data = i, Href = ApiCollectionHelper.GetHrefForItem(i, this.HttpContext) }).ToList(),
                        Href = this.HttpContext.GetRequestUri(),
                        Pagination = new Pagination(numberOfItemsAll, page, numberOfItems)
                    };

                    // The unfiltered total travels next to the collection as a response header
                    // value, so clients can show "x of y" without a second request.
                    return (result, new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumber.ToString() } });
                },
                DateTimeOffset.UtcNow.AddSeconds(10));

            var collection = result.Item1;
            var headers = result.Item2;

            // Builds the response body from the cached collection and passes the header dictionary
            // along with it.
            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, collection, headers);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            // Any failure, including one thrown inside the cache factory, ends here. Failed
            // factory runs return no value, so nothing is stored for the key.
            var errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Domain", ex);
            _logger.LogError(ex, "Uri: '{Domains_List_RequestUri}', {Domains_List_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
        }
    }

    /// <summary>
    /// Returns how many Domains exist when only includeDeleted is applied. List calls it only when
    /// both component type filters are null, which is why they are not parameters here. When the
    /// text, server id and custom meta data filters are all empty, the filtered total already
    /// equals the unfiltered one and is returned without querying.
    /// </summary>
    private int UnfilteredCount(bool includeDeleted, string filter, List<int> bpmIdsList, List<CustomMetaDataFilter> customMetaDataFilters, int totalNumberOfDomains)
    {
        // Optimization: Most frequent use-case load-all registered items. 
        // If we don't filter on anything we default the non-filtered number to be equal to the total number of items. We save a WHERE constraint this way.
        if (string.IsNullOrEmpty(filter) && (bpmIdsList == null || bpmIdsList.Count == 0) && (customMetaDataFilters == null || customMetaDataFilters.Count == 0))
        {
            return totalNumberOfDomains;
        }

        // At least one filter is set, so count again with every filter cleared except
        // includeDeleted.
        var result = _domainManager.CountAll(includeDeleted, "", null, null, null, null);

        return result;
    }

    // GET: api/Domains/5
    /// <summary>
    /// Gets the Domain by id.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>Domain wrapped in a collection+json object.</returns>
    [HttpGet]
    [Route("{id:int}")]
    [ActionName("GetById")]
    [ProducesResponseType(typeof(Domain), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Domains")]
    public ActionResult<ApiCollection> Get(int id) // GetById
    {
        try
        {
            // GetById returns null for an unknown id, which becomes a 404 below rather than an
            // exception.
            var domain = _domainManager.GetById(id);
            ApiCollection result;

            if (domain is null)
            {
                var id404ApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Domain id '{id}' does not match with any of the existing Domains.");

                return NotFound(id404ApiCollection);
            }

            // A Domain loaded by id has a DomainId, so .Value is read without a check. The
            // attached custom meta data is included in the returned item.
            domain.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByDomainId(domain.DomainId.Value);

            result = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, domain);

            return Ok(result);
        }
        catch (Exception ex)
        {
            var errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Domain", ex);
            _logger.LogError(ex, "Uri: '{Domains_GetById_RequestUri}', {Domains_GetById_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
        }
    }

    // GET: api/Domains/GetByName/{name}
    /// <summary>
    /// Gets by Full name, e.g. BizTalk.HostInstanceMonitor.1.
    /// </summary>
    /// <param name="name">Full name, e.g. BizTalk.HostInstanceMonitor.1.</param>
    /// <returns>Domain wrapped in a collection+json object.</returns>
    [HttpGet("GetByName/{name}")]
    [ProducesResponseType(typeof(Domain), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Domains")]
    public ActionResult<ApiCollection> GetByName(string name)
    {
        try
        {
            // Looks the Domain up by its full name. A null result becomes a 404 response.
            var domain = _domainManager.GetByName(name);
            ApiCollection result;

            if (domain is null)
            {
                var name404ApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, "Not Found. The provided Domain name '" + name + "' does not match with any of the existing Domains.");

                return NotFound(name404ApiCollection);
            }

            // Unlike Get, this returns the Domain without loading its custom meta data.
            result = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, domain);

            return Ok(result);
        }
        catch (Exception ex)
        {
            var errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Domain by name", ex);
            _logger.LogError(ex, "Uri: '{Domains_GetByName_RequestUri}', {Domains_GetByName_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
        }
    }

    // POST: api/Domains
    /// <summary>
    /// Adds a new Domain.
    /// </summary>
    /// <param name="data">The Domain.</param>
    /// <returns>The newly added Domain.</returns>
    [HttpPost]
    [ActionName("Add")]
    [Route("")]
    [ProducesResponseType(typeof(Domain), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator | Repository_C:Repository_Domains")]
    public ActionResult<ApiCollection> Add([FromBody] Domain data)
    {
        try
        {
            // ValidateItem returns a list of model errors. The name check adds to the same list,
            // so the client receives all input errors in one 400 response.
            var validationErrorResult = ValidationHelper.ValidateItem(data);

            // Adding always needs a name that no existing Domain uses.
            if (_domainManager.IsNameAvailable(data.Name) == false)
            {
                validationErrorResult.Add(new Error { Title = "Domain name", Message = "The Domain name is already in use" });
            }

            if (validationErrorResult.Count > 0)
            {
                var validationErrorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", validationErrorResult);

                return BadRequest(validationErrorCollection);
            }

            // A new sequential GUID per write, handed to the manager together with the entity.
            var requestId = SequentialGuid.NewSequentialGuid();
            // Save returns the stored Domain with its DomainId set; that id is then used to load
            // its custom meta data.
            data = _domainManager.Save(data, requestId);
            data.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByDomainId(data.DomainId.Value);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, data);

            // The Location header is the Href of the returned collection, and the body holds the
            // created Domain.
            return Created(apiCollection.Collection.Href, apiCollection);
        }
        catch (Exception ex)
        {
            var errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not add Domain", ex);
            _logger.LogError(ex, "Uri: '{Domains_Add_RequestUri}', {Domains_Add_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
        }
    }

    // POST: api/Domains/{id:int}/Duplicate
    /// <summary>
    /// Duplicates an existing Domain.
    /// </summary>
    /// <param name="id">The Domain id to duplicate.</param>
    /// <param name="data">Update the Name of the duplicated item.</param>
    /// <returns>The newly added duplicated Domain.</returns>
    [HttpPost]
    [Route("{id:int}/Duplicate")]
    [ProducesResponseType(typeof(Domain), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator | Repository_C:Repository_Domains")]
    public ActionResult<ApiCollection> Duplicate(int id, [FromBody] ItemName data)
    {
        try
        {
            // The body only carries the new name. Validation and the name check run before the
            // source lookup, so an invalid name returns 400 even when the id does not exist.
            var validationErrorResult = ValidationHelper.ValidateItem(data);

            if (_domainManager.IsNameAvailable(data.Name) == false)
            {
                validationErrorResult.Add(new Error { Title = "Domain name", Message = "The Domain name is already in use" });
            }

            if (validationErrorResult.Count > 0)
            {
                var validationErrorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", validationErrorResult);

                return BadRequest(validationErrorCollection);
            }

            // The Domain to copy. An unknown id returns 404 and nothing is saved.
            var sourceDomain = _domainManager.GetById(id);

            if (sourceDomain is null)
            {
                var id404ApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Domain id '{id}' does not match with any of the existing Domains.");

                return NotFound(id404ApiCollection);
            }

            // Serializing and deserializing with Json.NET creates a separate object graph, so the
            // changes below do not touch sourceDomain.
            var duplicatedDomain = JsonConvert.DeserializeObject<Domain>(JsonConvert.SerializeObject(sourceDomain));
            duplicatedDomain.Name = data.Name;
            // Clearing DomainId makes the copy look like an Add body rather than an Edit body,
            // which has DomainId set to the route id.
            duplicatedDomain.DomainId = null;

            var requestId = SequentialGuid.NewSequentialGuid();
            // The saved copy is returned without loading its custom meta data, unlike Add and
            // Edit.
            duplicatedDomain = _domainManager.Save(duplicatedDomain, requestId);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, duplicatedDomain);

            return Created(apiCollection.Collection.Href, apiCollection);
        }
        catch (Exception ex)
        {
            var errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not duplicate Domain", ex);
            _logger.LogError(ex, "Uri: '{Domains_Duplicate_RequestUri}', {Domains_Duplicate_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
        }
    }

    // PUT: api/Domains/5
    /// <summary>
    /// Edits an existing Domain.
    /// </summary>
    /// <param name="id">The Domain id.</param>
    /// <param name="data">The Domain.</param>
    /// <returns>The edited Domain.</returns>
    [HttpPut]
    [Route("{id:int}")]
    [ProducesResponseType(typeof(Domain), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Domains")]
    public ActionResult<ApiCollection> Edit(int id, [FromBody] Domain data)
    {
        try
        {
            // Existence is checked first, so an unknown id returns 404 before any validation runs.
            var configItem = _domainManager.GetById(id);

            if (configItem is null)
            {
                var id404ApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found. The provided Domain id '{id}' does not match with any of the existing Domains.");

                return NotFound(id404ApiCollection);
            }
            
            // The route id overwrites any id in the body, so Save always targets the Domain
            // addressed by the URL.
            data.DomainId = id;

            var validationErrorResult = ValidationHelper.ValidateItem(data);

            // The uniqueness check runs only when Strings.Compare reports the new name differs
            // from the stored one. This lets a Domain keep its own name without failing because
            // that name is already taken by itself.
            if (!Strings.Compare(configItem.Name, data.Name, true) && _domainManager.IsNameAvailable(data.Name) == false)
            {
                validationErrorResult.Add(new Error { Title = "Domain name", Message = "The Domain name is already in use" });
            }

            if (validationErrorResult.Count > 0)
            {
                var validationErrorCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", validationErrorResult);

                return BadRequest(validationErrorCollection);
            }

            var requestId = SequentialGuid.NewSequentialGuid();
            // The saved result replaces configItem, so the response shows the stored state and not
            // the earlier lookup.
            configItem = _domainManager.Save(data, requestId);
            configItem.CustomMetaDatas = _customMetaDataManager.GetCustomMetaDatasByDomainId(configItem.DomainId.Value);

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, configItem);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not edit Domain", ex);
            _logger.LogError(ex, "Uri: '{Domains_Edit_RequestUri}', {Domains_Edit_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
        }
    }

    // PUT: api/Domains/{id:int}/Restore
    /// <summary>
    /// Restores the specified Domain.
    /// </summary>
    /// <param name="id">Domain id.</param>
    /// <returns>The restored action status.</returns>
    [HttpPut]
    [Route("{id:int}/Restore")]
    [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Domains")]
    public ActionResult<ApiCollection> Restore(int id)
    {
        try
        {
            // No existence check is made here. Whatever the manager throws for an unknown id is
            // returned as a 500.
            var requestId = SequentialGuid.NewSequentialGuid();
            _domainManager.Restore(id, requestId);
            // The response body is the ActionStatus name as a string, not the restored Domain.
            var result = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, ActionStatus.Restored.ToString());
            return Ok(result);
        }
        catch (Exception ex)
        {
            var errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not restore Domain", ex);
            _logger.LogError(ex, "Uri: '{Domains_Restore_RequestUri}', {Domains_Restore_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
        }
    }

    // DELETE: api/Domains/5
    /// <summary>
    /// Deletes the specified Domain.
    /// </summary>
    /// <param name="id">Domain id.</param>
    /// <returns>The deleted action status.</returns>
    [HttpDelete]
    [Route("{id:int}")]
    [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator | Repository_M:Repository_Domains")]
    public ActionResult<ApiCollection> Delete(int id)
    {
        try
        {
            // Like Restore, there is no lookup first. Failures from the manager, including those
            // for unknown ids, become a 500.
            var requestId = SequentialGuid.NewSequentialGuid();
            _domainManager.Delete(id, requestId);
            // Returns the Deleted status name as a string; the removed Domain is not returned.
            var result = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, ActionStatus.Deleted.ToString());
            return Ok(result);
        }
        catch (Exception ex)
        {
            var errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not delete Domain", ex);
            _logger.LogError(ex, "Uri: '{Domains_Delete_RequestUri}', {Domains_Delete_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
        }
    }

    // GET: api/Domains/IsNameAvailable
    /// <summary>
    /// Determines whether the specified Domain name is available.
    /// </summary>
    /// <param name="name">The Domain name.</param>
    /// <param name="id">The Domain id.</param>
    /// <returns>Bool value indicating name availability.</returns>
    [HttpGet]
    [Route("IsNameAvailable")]
    [Route("{id:int}/IsNameAvailable")]
    [ActionName("IsNameAvailable")]
    [ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Domains")]
    public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
    {
        try
        {
            // A null or empty name is rejected with 400 before any lookup.
            if (string.IsNullOrEmpty(name))
            {
                var paramMissingApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Missing parameter 'name'");

                return BadRequest(paramMissingApiCollection);
            }

            bool result;

            // If id is provided we can check if the name belongs to the existing Domain, if so name is available
            if (id != null)
            {
                // An id that matches no Domain gives null. The check then falls back to plain
                // availability.
                var domain = _domainManager.GetById(id.Value);

                // The || short-circuits: if the id's own Domain already has this name, the result
                // is true without querying availability. Example: Domain 5 named "A" with name=A
                // and id=5 gives true; with name=B it is true only if no Domain uses "B".
                result = (domain != null && Strings.Compare(domain.Name, name, true)) || _domainManager.IsNameAvailable(name);
            }
            else
            {
                // Without an id, the name counts as available only if no Domain uses it.
                result = _domainManager.IsNameAvailable(name);
            }

            var okResult = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, result);

            return Ok(okResult);
        }
        catch (Exception ex)
        {
            var errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not check if Domain name is available", ex);
            _logger.LogError(ex, "Uri: '{Domains_IsNameAvailable_RequestUri}', {Domains_IsNameAvailable_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
        }
    }

    /// <summary>
    /// Gets a list of Domain objects from a single Domain id or many different Domain ids. Will return the Domain object for each item. If an id is missing if will not be included in the output.
    /// </summary>
    /// <param name="domainIds">The Domain id.</param>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <returns>List of Domain wrapped in a collection+json object.</returns>
    [HttpGet]
    [Route("GetByDomainIds")]
    [ActionName("GetByDomainIds")]
    [ProducesResponseType(typeof(IEnumerable<Domain>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Domains")]
    public ActionResult<ApiCollection> GetByDomainIds([FromQuery] List<int> domainIds, bool includeDeleted = false)
    {
        try
        {
            // Returns light Domain objects for the requested ids. Ids with no match are simply
            // missing from the result, so the list can be shorter than domainIds.
            var domains = _domainManager.GetLightByDomainIds(domainIds, includeDeleted);

            // Everything is returned as one page: page 1, with the page size equal to the item
            // count.
            var result = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, domains, new Pagination(domains.Count(), 1, domains.Count()));

            return Ok(result);
        }
        catch (Exception ex)
        {
            var internalServerErrorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Domains", ex);
            _logger.LogError(ex, "Uri: '{DomainsController_GetByDOmainIds_RequestUri}', {DomainsController_GetByDomainIds_ErrorMessage}", this.HttpContext.GetRequestUriString(), internalServerErrorApiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, internalServerErrorApiCollection);
        }
    }

    /// <summary>
    /// Gets the custom meta datas for Domains.
    /// </summary>
    /// <returns></returns>
    [HttpGet]
    [Route("CustomMetaDatas")]
    [ProducesResponseType(typeof(CustomMetaData), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [ActionName("CustomMetaDatas")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_Domains")]
    public virtual ActionResult<ApiCollection> CustomMetaDatas()
    {
        try
        {
            // Loads the custom meta data definitions registered for the Domains repository type,
            // not the values of any single Domain.
            var customMetaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Domains);

            // The list is not paged; -1 is passed for both page and page size, with the item count
            // as the total.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, customMetaDatas, new Pagination(customMetaDatas.Count, -1, -1));

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            var errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not load Custom Meta Datas", ex);
            _logger.LogError(ex, "Uri: '{Domains_CustomMetaDatas_RequestUri}', {Domains_CustomMetaDatas_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorApiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, errorApiCollection);
        }
    }
}
