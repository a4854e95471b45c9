using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebAPICore.ApiControllers;

/// <summary>
/// An API Controller to manage Gallerel application items via RESTful API.
/// </summary>
[ApiController]
[Route("api/Applications")]
public class ApplicationsController : ControllerBase
{
    /// <summary>
    /// This value forms the first part of the cache keys built in GetByServiceIdsOrContractIds.
    /// </summary>
    internal static string RoutePrefix = "Applications";

    private readonly ILogger<ApplicationsController> _logger;
    private readonly ApplicationManager _applicationManager;
    private readonly IAppCache _cache;

    /// <summary>
    /// Initializes a new instance of the <see cref="ApplicationsController"/> class.
    /// </summary>
    /// <param name="logger">An implementation of the ILogger interface.</param>
    /// <param name="applicationManager">An implementation of the <see cref="ApplicationManager"/> class.</param>
    /// <param name="cache">An implementation of the <see cref="IAppCache"/> interface.</param>
    public ApplicationsController(ILogger<ApplicationsController> logger, ApplicationManager applicationManager, IAppCache cache)
    {
        _logger = logger;
        _applicationManager = applicationManager;
        _cache = cache;
    }

    /// <summary>
    /// Get all Applications in the Gallerel configuration database.
    /// </summary>
    /// <param name="includeDeleted">Defines whether or if the result should include Applications set with isDeleted = true.</param>
    /// <param name="numberOfItems">Number of items to return and also used for pagination in combination with page. Defaults to 25.</param>
    /// <param name="page">Current page, used in combination with numberOfItems to achive pagination. Defaults to 1.</param>
    /// <param name="filter">Specify any free text you want to filter matching record. Note that all parts of combined REST Api calls does not filter individually, instead the combined config is filtered in one operations. Filtering will affect Pagination and Statistics. Defaults to "".</param>
    /// <param name="monitorAgentIds">Filter result by MonitorAgentIds, comma separated. Defaults to "".</param>
    /// <param name="orderBy">Specify that result are sorted by Name descedning or ascening. Defaults to null.</param>
    /// <returns></returns>
    [Authorize(Policy = nameof(AppPolicies.Repository))]
    [ProducesResponseType(typeof(IEnumerable<Application>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 500)]
    [HttpGet]
    public ActionResult<ApiCollection> List(bool? includeDeleted = default, int numberOfItems = 25, int page = 1, string filter = "", string monitorAgentIds = "", string orderBy = default)
    {
        try
        {
            // Validate the input parameters
            var validationErrors = new List<Error>();

            if (!string.IsNullOrWhiteSpace(monitorAgentIds))
            {
                try
                {
                    // Each comma-separated part must parse as an int. An empty part ("1,,2" or a
                    // trailing comma), a non-number or a value outside the int range throws. The
                    // catch below turns that into one validation error. The parsed values are
                    // discarded, and the raw string is passed on to the manager.
                    var ids = monitorAgentIds.Split(',');
                    foreach (var id in ids)
                    {
                        int.Parse(id);
                    }
                }
                catch
                {
                    validationErrors.Add(new Error { Title = "monitorAgentIds", Message = "monitorAgentIds should be a comma separated list containing only available monitorAgentIds" });
                }
            }

            // Return validation errors if any
            if (validationErrors.Count > 0)
            {
                var badRequestCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Bad Request, Input error(s)", validationErrors);
                return BadRequest(badRequestCollection);
            }

            IList<Application> applications = new List<Application>();
            var numberOfApplications = 0;
            int unfilteredNumberOfApplications;

            // A missing includeDeleted value counts as false, so only active applications are
            // counted and listed.
            if (includeDeleted.HasValue && includeDeleted.Value)
            {
                numberOfApplications = _applicationManager.CountAll(filter, monitorAgentIds);
                // This must run after the filtered count because UnfilteredCount reuses that count
                // when the filter is empty.
                unfilteredNumberOfApplications = string.IsNullOrWhiteSpace(monitorAgentIds) ? this.UnfilteredCount(true, filter, numberOfApplications) : _applicationManager.CountAll(filter: null, sourceIds: string.Empty);

                // If the page/numberOfItems pair is rejected, applications stays the empty list.
                // The response is still 200, with the counts and pagination filled in.
                if (ValidationHelper.ValidPaginationGetAll(numberOfApplications, numberOfItems, page))
                {
                    applications = _applicationManager.GetAll(
                        numberOfItems: numberOfItems,
                        page: page,
                        filter: filter,
                        sourceIds: monitorAgentIds,
                        orderBy: orderBy);
                }
            }
            else
            {
                numberOfApplications = _applicationManager.CountAllActive(filter, monitorAgentIds);
                unfilteredNumberOfApplications = string.IsNullOrWhiteSpace(monitorAgentIds) ? this.UnfilteredCount(false, filter, numberOfApplications) : _applicationManager.CountAllActive(filter: null, sourceIds: string.Empty);

                if (ValidationHelper.ValidPaginationGetAll(numberOfApplications, numberOfItems, page))
                {
                    applications = _applicationManager.GetAllActive(
                        numberOfItems: numberOfItems,
                        page: page,
                        filter: filter,
                        sourceIds: monitorAgentIds,
                        orderBy: orderBy);
                }
            }

            // applications is never null here, because it starts as an empty list and is only
            // replaced by manager results.
            var collection = ApiCollectionHelper.GetOkApiCollection(
                httpContext: this.HttpContext,
                items: applications!.ToList(),
                pagination: new Pagination(totalItems: numberOfApplications, currentPage: page, numberOfItems: numberOfItems),
                headers: new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfApplications.ToString() } });

            return Ok(collection);
        }
        catch (Exception ex)
        {
            var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to list Applications.", ex);
            // The structured-log placeholders are prefixed per action so entries can be told apart
            // by property name.
            this._logger.LogError(ex, "Uri: '{Applications_List_RequestUri}', {Applications_List_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResultCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, errorResultCollection);
        }
    }

    /// <summary>
    /// Get a specific Application in the Gallerel configuration database.
    /// </summary>
    /// <param name="id">The Application id value.</param>
    /// <returns></returns>
    [ProducesResponseType(typeof(Application), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}")]
    [HttpGet]
    [Authorize(Policy = nameof(AppPolicies.Administrator))]
    public ActionResult<ApiCollection> Get(int id)
    {
        try
        {
            var application = _applicationManager.GetById(id);

            if (application == default)
            {
                var notFoundCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The specified id {id} does not match with any of the existing Applications.", (List<Error>)null);
                return NotFound(notFoundCollection);
            }

            var collection = ApiCollectionHelper.GetOkApiCollection(
                httpContext: this.HttpContext,
                item: application,
                pagination: default,
                headers: default);

            return Ok(collection);
        }
        catch (Exception ex)
        {
            var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to get the Application by Id.", ex);
            this._logger.LogError(ex, "Uri: '{Applications_Get_RequestUri}', {Applications_Get_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResultCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, errorResultCollection);
        }
    }

    /// <summary>
    /// Edit an existing Application in the Gallerel configuration database. Set Id to get newsest version of the application.
    /// </summary>
    /// <param name="id">The Application id value.</param>
    /// <param name="data">The application config to save.</param>
    /// <param name="correlationId">An optional custom specified correlationId to be forwarded in log traces. Defaults to default.</param>
    /// <returns></returns>
    [ProducesResponseType(typeof(Application), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}")]
    [HttpPut]
    [Authorize(Policy = nameof(AppPolicies.Administrator))]
    public ActionResult<ApiCollection> Edit(int id, Application data, Guid? correlationId = default)
    {
        try
        {
            var application = _applicationManager.GetById(id);

            if (application == default)
            {
                var notFoundCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The specified id {id} does not match with any of the existing Applications.", (List<Error>)null);
                return NotFound(notFoundCollection);
            }

            // The id from the route overrides any ApplicationId in the body, so the update always
            // targets the item that was looked up above.
            data.ApplicationId = id;

            // Validate input, for example that we cannot scan an Uri path, that does not exists or that Name is missing.
            var inputCollection = ValidationHelper.ValidateItem(data);
            bool AreNameAvailable;

            // The names are compared case-insensitively with the current culture. Keeping the
            // item's own name, or changing only its letter case, skips the uniqueness lookup,
            // which would otherwise find this same item.
            if (string.Compare(application.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                // Set to allowed, since we're editing the same item, and the name is the same.
                AreNameAvailable = true;
            }
            else
            {
                AreNameAvailable = _applicationManager.IsNameAvailable(data.Name);
            }

            // Not allowed to use the same name as another item
            if (!AreNameAvailable)
            {
                // A name conflict is added to the same list as the item validation errors, so one
                // 400 response reports all input problems together.
                inputCollection.Add(
                    new Error()
                    {
                        Title = "Application name",
                        Message = "Application name already in use on another Application"
                    });
            }

            if (inputCollection.Count > 0)
            {
                // Input error
                var badRequestCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Bad Request, Input error(s)", inputCollection);
                return BadRequest(badRequestCollection);
            }

            // When no correlationId is supplied, a new sequential Guid is generated, so the save
            // always carries one.
            application = _applicationManager.Save(data, correlationId ?? SequentialGuid.NewSequentialGuid());

            var collection = ApiCollectionHelper.GetOkApiCollection(
                httpContext: this.HttpContext,
                item: application,
                pagination: default,
                headers: default);

            return Ok(collection);
        }
        catch (Exception ex)
        {
            var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to edit the Application.", ex);
            this._logger.LogError(ex, "Uri: '{Applications_Edit_RequestUri}', {Applications_Edit_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResultCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, errorResultCollection);
        }
    }

    /// <summary>
    /// Restore an Application from Business Restore Bin.
    /// </summary>
    /// <param name="id">The Application id value.</param>
    /// <param name="correlationId">An optional custom specified correlationId to be forwarded in log traces. Defaults to default.</param>
    /// <returns></returns>
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}/Restore")]
    [HttpPut]
    [Authorize(Policy = nameof(AppPolicies.Administrator))]
    public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = default)
    {
        try
        {
            // The manager is called with only the id; no existence check happens here.
            _applicationManager.Restore(id, correlationId ?? SequentialGuid.NewSequentialGuid());

            var collection = ApiCollectionHelper.GetOkApiCollection(
                httpContext: this.HttpContext,
                item: ActionStatus.Success.ToString(),
                pagination: default,
                headers: default);

            return Ok(collection);
        }
        catch (Exception ex)
        {
            var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to restore Application", ex);
            this._logger.LogError(ex, "Uri: '{Applications_Restore_RequestUri}', {Applications_Restore_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResultCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, errorResultCollection);
        }
    }

    /// <summary>
    /// Delete an existing Application in the Gallerel configuration database.
    /// This operation will delete the Application from the default view in Gallerel Web Client, but the Application are still in the database and can be retrived and restored.
    /// </summary>
    /// <param name="id">The Application Id to mark as delete.</param>
    /// <param name="correlationId">An optional custom specified correlationId to be forwarded in log traces. Defaults to default.</param>
    /// <returns>Result object with information about if the operation was successfully.</returns>
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("{id:int}")]
    [HttpDelete]
    [Authorize(Policy = nameof(AppPolicies.Administrator))]
    public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = default)
    {
        // Only ApplicationId is set on the Application passed in, so the manager gets the id and
        // nothing else from the item. This action has no try/catch, so exceptions are not turned
        // into the error collection used by the other actions.
        _applicationManager.Delete(
                    new Application()
                    {
                        ApplicationId = id
                    },
                    correlationId ?? SequentialGuid.NewSequentialGuid());

        var collection = ApiCollectionHelper.GetOkApiCollection(
            httpContext: this.HttpContext,
            item: ActionStatus.Success.ToString(),
            pagination: default,
            headers: default);

        return Ok(collection);
    }

    /// <summary>
    /// Returns if the provided Application name are available.
    /// </summary>
    /// <param name="name">The Application name to check if are available.</param>
    /// <param name="id">Optional. If specified then Name is checked against the Application alone. This is used when editing to be able to verify if the same name for the Application are still in use.  Defaults to default.</param>
    /// <returns>True if Application name are available, otherwise false</returns>
    [HttpGet]
    [ProducesResponseType(typeof(bool), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 400)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("IsNameAvailable")]
    [Route("{id:int}/IsNameAvailable")]
    [ActionName("IsNameAvailable")]
    [Authorize(Policy = nameof(AppPolicies.Administrator))]
    public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = default)
    {
        try
        {
            // Only null or zero-length names are rejected here; a whitespace-only name goes on to
            // the availability check.
            if (name == null || name.Length == 0)
            {
                // Name must be set.
                var badRequestCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, $"Bad Request, name must be set", (List<Error>)null);
                return BadRequest(badRequestCollection);
            }

            bool AreNameAvailable = false;

            // With an id, the item must exist, or the response is 404. A name matching the item's
            // current name, compared case-insensitively, counts as available.
            if (id.HasValue)
            {
                var application = _applicationManager.GetById(id.Value);

                if (application == default)
                {
                    // Requested item did not exist.
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Application id '{id}' does not match with any of the existing Application.", (List<Error>)null);
                    return NotFound(notFoundCollection);
                }

                // Check if the name we ask for are the same as the current name of the item, if so use the value of that instead
                if (string.Compare(application.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    AreNameAvailable = true;
                }
            }

            // Without an id, or when the name differs from the item's current name, the manager
            // decides.
            if (!AreNameAvailable)
            {
                AreNameAvailable = _applicationManager.IsNameAvailable(name);
            }

            var collection = ApiCollectionHelper.GetOkApiCollection(
                httpContext: this.HttpContext,
                item: AreNameAvailable,
                pagination: default,
                headers: default);

            return Ok(collection);
        }
        catch (Exception ex)
        {
            var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to check if Application name is available.", ex);
            this._logger.LogError(ex, "Uri: '{Applications_IsNameAvailable_RequestUri}', {Applications_IsNameAvailable_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResultCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, errorResultCollection);
        }
    }

    /// <summary>
    /// Get all Applications in the Gallerel configuration database, where es.serviceId or ct.CONTRACT_ID matches the specified values.
    /// Output is a Collection+Json subset, which makes it possible to use the same ApplicationsController instead of instantiating a new JSON format.
    /// </summary>
    /// <param name="serviceIds">Comma separated Id values, for example as following '&lt;serviceId1&gt;,&lt;serviceId2&gt;'.</param>
    /// <param name="contractIds">Comma separated Id values, for example as following '&lt;contractId1&gt;,&lt;contractId2&gt;'.</param>
    /// <param name="numberOfItems">Number of items to return and also used for pagination in combination with page.Defaults to '-1'.</param>
    /// <param name="page">Current page, used in combination with numberOfItems to achive pagination. Defaults to '-1'.</param>
    /// <param name="filter">Specify any free text you want to filter matching records. Effeciently filters both service name, ND:BizTalk ApplicationName and the contractid name. Filtering will affect Pagination and Statistics. Defaults to ''.</param>
    /// <returns></returns>
    [ProducesResponseType(typeof(List<Application>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("GetByServiceIdsOrContractIds")]
    [ActionName("GetByServiceIdsOrContractIds")]
    [HttpGet]
    [Authorize(Policy = nameof(AppPolicies.Administrator))]
    public ActionResult<ApiCollection> GetByServiceIdsOrContractIds(string serviceIds = "", string contractIds = "", int numberOfItems = -1, int page = -1, string filter = "")
    {
        try
        {
            // The cache key joins every parameter with "_", so each distinct query gets its own
            // entry. For example, serviceIds "1,2", contractIds "", numberOfItems -1, page -1 and
            // filter "" give "1,2__-1_-1_". A null id list becomes an empty segment, so null and
            // "" share one entry.
            var hashId = string.Join("_", new[] { serviceIds?.ToString(), contractIds?.ToString(), numberOfItems.ToString(), page.ToString(), filter });

            // The factory runs only when the key is missing. Within the lifetime of an entry,
            // later requests get the stored Collection, including item Hrefs and a Collection Href
            // built from the HttpContext of the request that filled it. Changes to applications
            // can take up to the expiry time to show here.
            var fullCollection = _cache.GetOrAdd(
                key: $"{RoutePrefix}_{nameof(GetByServiceIdsOrContractIds)}_{hashId}",
                addItemFactory: () =>
                {
                    var itemCollection = _applicationManager.GetAllByServiceIdsOrContractIds(serviceIds: Other.GetIntListFromString(serviceIds), contractIds: Other.GetIntListFromString(contractIds), numberOfItems: numberOfItems, page: page, filter: filter);

                    var collection = new Collection
                    {
                        Items = itemCollection.Select(i =>
                        {
                            return new Item
                            {
                                Data = i,
                                Href = ApiCollectionHelper.GetHrefForItem(i, this.HttpContext)
                            };
                        }).ToList(),
                        Href = this.HttpContext.GetRequestUri(),
                        Pagination = new Pagination(totalItems: itemCollection.Count, currentPage: page, numberOfItems: numberOfItems)
                    };

                    return collection;
                },
                expires: DateTimeOffset.UtcNow.AddSeconds(10));

            // The response envelope is built per request from the cached Collection, so only the
            // Collection part is shared between callers.
            var httpResultCollection = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, fullCollection);

            return Ok(httpResultCollection);
        }
        catch (Exception ex)
        {
            var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to get monitor agents by service or contract ids: {serviceIds}; {contractIds} ", ex);
            this._logger.LogError(ex, "Uri: '{Applications_GetByServiceIdsOrContractIds_RequestUri}', {Applications_GetByServiceIdsOrContractIds_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResultCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, errorResultCollection);
        }
    }

    /// <summary>
    /// Get Applications by their Ids.
    /// </summary>
    /// <param name="applicationIds">A list of Application Ids.</param>
    /// <param name="includeDeleted">Should Applications that are deleted be incuded in response.</param>
    /// <returns>An collection of Application items.</returns>
    [ProducesResponseType(typeof(IEnumerable<Application>), 200)]
    [ProducesResponseType(typeof(Error), 401)]
    [ProducesResponseType(typeof(Error), 404)]
    [ProducesResponseType(typeof(Error), 500)]
    [Route("GetByApplicationIds")]
    [ActionName("GetByApplicationIds")]
    [HttpGet]
    [Authorize(Policy = nameof(AppPolicies.Administrator))]
    public ActionResult<ApiCollection> GetByApplicationIds([FromQuery] List<int> applicationIds, bool includeDeleted = false)
    {
        try
        {
            // The result is not paged; the pagination reports a single page holding every returned
            // item.
            var items = _applicationManager.GetLightByApplicationIds(applicationIds, includeDeleted);

            var collection = ApiCollectionHelper.GetOkApiCollection(
                httpContext: this.HttpContext,
                items: items,
                pagination: new Pagination(totalItems: items.Count(), currentPage: 1, numberOfItems: items.Count()),
                headers: default);

            return Ok(collection);
        }
        catch (Exception exGetApplicationById)
        {
            var errorResultCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Applications", exGetApplicationById);
            this._logger.LogError(exGetApplicationById, "Uri: '{ApplicationsController_GetByApplicationIds_RequestUri}', {ApplicationsController_GetByApplicationIds_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorResultCollection.GetErrorMessageForLog());
            return StatusCode(StatusCodes.Status500InternalServerError, errorResultCollection);
        }
    }

    /// <summary>
    /// Gets the unfiltered count of items.
    /// </summary>
    /// <param name="includeDeleted">If set to <c>true</c> [include deleted].</param>
    /// <param name="filter">The filter.</param>
    /// <param name="totalNumberOfApplications">The total number of applications.</param>
    /// <returns>System.Int32.</returns>
    private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfApplications)
    {
        // Calculate the number of items before the filter is applied.
        var unfilteredNumberOfFiles = 0;

        // Both null and empty filters reuse the count already made.
        if (string.IsNullOrEmpty(filter))
        {
            // Reuse the previously calculated count.
            unfilteredNumberOfFiles = totalNumberOfApplications;
        }
        else if (includeDeleted)
        {
            // With a filter, a second query counts everything with no filter and no
            // monitorAgentIds restriction, deleted items included.
            unfilteredNumberOfFiles = _applicationManager.CountAll(filter: null, sourceIds: string.Empty);
        }
        else
        {
            // Same as above but active items only, so the unfiltered figure matches the
            // includeDeleted choice of the listing.
            unfilteredNumberOfFiles = _applicationManager.CountAllActive(filter: null, sourceIds: string.Empty);
        }

        return unfilteredNumberOfFiles;
    }
}
