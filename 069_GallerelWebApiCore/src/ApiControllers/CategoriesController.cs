/*
 * An ASP.NET Core API controller for categories. It lists categories with paging, reads one, edits
 * one, restores and deletes them, checks whether a name is free, and fetches categories by
 * service, contract or category ids. All reads and writes go through CategoryManager, which the
 * controller gets by injection. Every action except Delete catches any exception, logs it with the
 * request URI, and returns a 500 ApiCollection. Write actions pass on the caller's correlation id,
 * or a new sequential GUID when none is given. IAppCache is used only to keep the service/contract
 * lookup for ten seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using LazyCache;

using Gallerel.WebApiCore.ApiControllers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// All routes sit under api/Categories. Each action sets its own authorization policy: List
    /// also accepts the Repository policy, and every other action requires Administrator.
    /// </summary>
    [ApiController]
    [Route("api/Categories")]
    public class CategoriesController : ControllerBase
    {
        /// <summary>
        /// Matches the last segment of the controller route.
        /// </summary>
        internal static string RoutePrefix = "Categories";


        private readonly ILogger<CategoriesController> _logger;
        /// <summary>
        /// Only GetByServiceIdsOrContractIds reads or writes this cache.
        /// </summary>
        private readonly IAppCache _cache;
        /// <summary>
        /// Holds all category data access used by the actions below, including counts, paging,
        /// saves, restores and deletes.
        /// </summary>
        private readonly CategoryManager _categoryManager;

        /// <summary>
        /// Dependencies come from the ASP.NET Core container and are only stored here.
        /// </summary>
        public CategoriesController(ILogger<CategoriesController> logger, IAppCache cache, CategoryManager categoryManager)
        {
            this._logger = logger;
            this._cache = cache;
            this._categoryManager = categoryManager;
        }


        /// <summary>
        /// Get all categories.
        /// <para>Requires permission to use administration or management</para>
        /// </summary>
        /// <param name="includeDeleted">(Optional) True = deleted Categories are included in the list.</param>
        /// <param name="numberOfItems">(Optional) Number of items to return, 0 = all items</param>
        /// <param name="page">(Optional) Page to return</param>
        /// <param name="filter">(Optional) name to filter list</param>
        /// <param name="monitorAgentIds">(Optional) list of monitor agent ids to filter categories by</param>
        /// <param name="orderBy">(Optional) Order by</param>
        [Authorize(Policy = "Administrator | Repository")]
        [ProducesResponseType(typeof(IEnumerable<Category>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("")]
        [HttpGet]
        public ActionResult<ApiCollection> List(bool? includeDeleted = null,
                                                int numberOfItems = 25,
                                                int page = 1,
            string filter = "",
            string monitorAgentIds = "",
            string orderBy = null)
        {
            // The try covers both input validation and data access, so a failing count or query
            // still produces the 500 error collection below.
            try
            {
                List<Error> errors = new List<Error>();

                // Each comma-separated piece of monitorAgentIds must parse as an int. For example,
                // "3,7" passes, while "3,x" or "3," fails, because an empty piece does not parse.
                // A single error is recorded for the whole list, since the catch sits outside the
                // loop.
                if (!string.IsNullOrWhiteSpace(monitorAgentIds))
                {
                    try
                    {
                        string[] ids = monitorAgentIds.Split(',');

                        foreach (string s in ids)
                        {
                            // The parsed value is discarded. The raw string, not a parsed list, is
                            // what the manager receives.
                            int.Parse(s);
                        }
                    }
                    catch (Exception)
                    {
                        errors.Add(new Error() { Title = "monitorAgentIds", Message = "monitorAgentIds should be a comma separated list containing only available monitorAgentIds" });
                    }
                }

                // At present only the monitorAgentIds check can add errors, and any error ends the
                // request with a 400 before the data is touched.
                if (errors.Count > 0)
                {
                    ApiCollection errorCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);

                    return this.BadRequest(errorCollection);
                }


                // These defaults matter when pagination is invalid: data stays empty, but the
                // counts are still returned with a 200.
                IList<Category> data = new List<Category>();
                int numberOfCategories = 0;
                int unfilteredCount = 0;

                // A null or false includeDeleted falls to the active-only branch.
                if (includeDeleted.HasValue && includeDeleted.Value)
                {
                    // The matching count applies both filter and monitorAgentIds and drives the
                    // Pagination object. The unfiltered count drops both constraints. For example,
                    // with 40 categories and 5 matching filter "net", the response carries 5 as
                    // the total and 40 in the header.
                    numberOfCategories = _categoryManager.CountAll(filter, monitorAgentIds);
                    unfilteredCount = string.IsNullOrWhiteSpace(monitorAgentIds) ? UnfilteredCount(true, filter, numberOfCategories) : _categoryManager.CountAll(null, "");

                    // If the page or size is rejected, no query runs, and the caller gets an empty
                    // item list with the real counts.
                    if (ValidationHelper.ValidPaginationGetAll(numberOfCategories, numberOfItems, page))
                    {
                        data = _categoryManager.GetAll(numberOfItems, page, filter, monitorAgentIds, orderBy);
                    }
                }
                else
                {
                    // Same steps as the branch above, limited to categories that are not deleted.
                    numberOfCategories = _categoryManager.CountAllActive(filter, monitorAgentIds);
                    unfilteredCount = string.IsNullOrWhiteSpace(monitorAgentIds) ? UnfilteredCount(false, filter, numberOfCategories) : _categoryManager.CountAllActive(null, "");

                    if (ValidationHelper.ValidPaginationGetAll(numberOfCategories, numberOfItems, page))
                    {
                        data = _categoryManager.GetAllActive(numberOfItems, page, filter, monitorAgentIds, orderBy);
                    }
                }

                //https://github.com/collection-json/extensions/blob/master/pagination.md

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, data.ToList(), new Pagination(numberOfCategories, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });

                // The collection holds the Pagination built from the matching count, page and
                // numberOfItems. It also holds the X-Unfiltered-Number-Of-Items header value, so a
                // client can show "5 of 40".
                return Ok(apiCollection);
            }
            catch (Exception exception)
            {
                // Any exception becomes a 500 collection. The log entry carries the request URI
                // and the message derived from that collection.
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not get Categories", exception);

                _logger.LogError(exception, "Uri: '{Categories_List_RequestUri}', {Categories_List_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Returns a Category.
        /// <para>Requires permission to use administration</para>
        /// </summary>
        /// <param name="id">Id of Category to get</param>
        [ProducesResponseType(typeof(IEnumerable<Category>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Get(int id)
        {
            try
            {
                // A missing id gives a 404 with an explanatory collection instead of an empty 200.
                Category data = _categoryManager.GetById(id);

                if (data == null)
                {
                    ApiCollection emptyCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided Category id '{id}' does not match with any of the existing Categories.", null);

                    return this.NotFound(emptyCollection);
                }

                // A single category is wrapped with no pagination and no extra headers.
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, data, null, null);

                return Ok(apiCollection);
            }
            catch (Exception exception)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not get Category", exception);

                _logger.LogError(exception, "Uri: '{Categories_Get_RequestUri}', {Categories_Get_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Edit a Category.
        /// <para>Requires permission to use administration</para>
        /// </summary>
        /// <param name="id">Id of Category</param>
        /// <param name="data">Category data</param>
        /// <param name="correlationId">(Optional) CorrelationId of edit operation.</param>
        [ProducesResponseType(typeof(Category), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Edit(int id, Category data, Guid? correlationId = null)
        {
            try
            {
                // The existing record is loaded first, both to return 404 for an unknown id and to
                // compare names below.
                var oldCategory = _categoryManager.GetById(id);

                if (oldCategory == null)
                {
                    ApiCollection emptyCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided Category id '{id}' does not match with any of the existing Categories.", null);

                    return this.NotFound(emptyCollection);
                }

                // The route id overwrites any CategoryId in the body, so the body cannot redirect
                // the save to another category.
                data.CategoryId = id;

                // Validation errors are collected in a list, so a name conflict can be added and
                // all problems reported in one response.
                List<Error> validationErrors = ValidationHelper.ValidateItem(data);

                bool nameAvailable;

                // The comparison ignores case. Keeping the current name, even with different
                // casing such as "Network" to "network", skips the availability lookup, so a
                // category's own name is not checked against the store.
                if (string.Compare(oldCategory.Name, data.Name, true) == 0)
                {
                    nameAvailable = true;
                }
                else
                {
                    nameAvailable = _categoryManager.IsNameAvailable(data.Name);
                }

                if (!nameAvailable)
                {
                    validationErrors.Add(new Error() { Title = "Category name", Message = "Category name already in use on another Category" });
                }

                // Item validation errors and the name conflict are returned together in a single
                // 400.
                if (validationErrors.Count > 0)
                {
                    var errorCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", validationErrors);
                    return this.BadRequest(errorCollection);
                }

                // The entity returned by Save replaces the request body, so the response shows the
                // stored state. A caller that supplies correlationId can tie this edit to other
                // operations; otherwise a fresh sequential GUID is used.
                data = _categoryManager.Save(data, correlationId != null ? correlationId.Value : SequentialGuid.NewSequentialGuid());

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, data, null, null);

                return Ok(apiCollection);
            }
            catch (Exception exception)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not edit Category", exception);

                _logger.LogError(exception, "Uri: '{Categories_Edit_RequestUri}', {Categories_Edit_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Restore a Category.
        /// <para>Requires permission to use administration</para>
        /// </summary>
        /// <param name="id">Id of Category to restore</param>
        /// <param name="correlationId">(Optional) CorrelationId of restore operation.</param>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // No existence check is made here. The response is the string "Restored" once the
                // manager call returns without throwing.
                _categoryManager.Restore(id, correlationId != null ? correlationId.Value : SequentialGuid.NewSequentialGuid());

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, ActionStatus.Restored.ToString(), null, null);

                return Ok(apiCollection);
            }
            catch (Exception exception)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not restore Category", exception);

                _logger.LogError(exception, "Uri: '{Categories_Restore_RequestUri}', {Categories_Restore_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Delete a Category.
        /// <para>Requires permission to use administration</para>
        /// </summary>
        /// <param name="id">Id of Category to delete</param>
        /// <param name="correlationId">(Optional) CorrelationId of delete operation.</param>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
        {
            // Only CategoryId is set on the category handed to the manager. This action has no
            // try/catch, so an exception from the manager is not turned into the error collection
            // used by the other actions.
            _categoryManager.Delete(new Category() { CategoryId = id }, correlationId != null ? correlationId.Value : SequentialGuid.NewSequentialGuid());

            // The response payload is the string "Deleted", not the removed category.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, ActionStatus.Deleted.ToString(), null, null);

            return Ok(apiCollection);
        }

        /// <summary>
        /// Check if Category name is available. Returns true if name is not already in use.
        /// <para>Requires permission to use administration</para>
        /// </summary>
        /// <param name="name">The name of the Category to check availability for</param>
        /// <param name="id">(Optional) The Id of the Category</param>
        [HttpGet]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // Null or empty names are rejected. A whitespace-only name passes this check and
                // goes on to the lookup.
                if (string.IsNullOrEmpty(name))
                {
                    var errorCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, name must be set", null);

                    return this.BadRequest(errorCollection);
                }

                // The result starts as false, so the manager lookup below runs unless the own-name
                // case sets it to true.
                var available = false;

                // On the {id}/IsNameAvailable route, an unknown id is a 404. A name equal to that
                // category's current name, ignoring case, counts as available.
                if (id.HasValue)
                {
                    Category category = _categoryManager.GetById(id.Value);

                    if (category == null)
                    {
                        ApiCollection emptyCollection = ApiCollectionHelper.GetApiCollection(404, $"The provided Category id '{id}' does not match with any of the existing Categories.", null);

                        return this.NotFound(emptyCollection);
                    }

                    if (string.Compare(category.Name, name, true) == 0)
                    {
                        available = true;
                    }
                }

                // Example: if category 5 is named "Storage", then name "storage" with id 5 returns
                // true without a lookup, while "Backup" is decided by the manager.
                if (!available)
                {
                    available = _categoryManager.IsNameAvailable(name);
                }
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, available, null, null);

                return Ok(apiCollection);
            }
            catch (Exception exception)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not check if name for Category is available", exception);

                _logger.LogError(exception, "Uri: '{Categories_IsNameAvailable_RequestUri}', {Categories_IsNameAvailable_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Get a list of Categories by Service or Contract Ids.
        /// <para>Requires permission to use administration</para>
        /// </summary>
        /// <param name="serviceIds">(Optional) comma delimited string of service ids</param>
        /// <param name="contractIds">(Optional) comma delimited string of contract ids</param>
        /// <param name="numberOfItems">Number of items to return</param>
        /// <param name="page">Page to return</param>
        /// <param name="filter">Filter list on this string</param>
        [ProducesResponseType(typeof(List<Category>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("GetByServiceIdsOrContractIds")]
        [ActionName("GetByServiceIdsOrContractIds")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetByServiceIdsOrContractIds(string serviceIds = "", string contractIds = "", int numberOfItems = -1, int page = -1, string filter = "")
        {
            try
            {
                // The cache key joins every argument with "_". For example, serviceIds "1,2" with
                // default arguments gives "1,2__-1_-1_". A null id string becomes an empty segment
                // in the join.
                string key = string.Join("_", new string[] { serviceIds?.ToString(), contractIds?.ToString(), numberOfItems.ToString(), page.ToString(), filter });

                // The factory runs only when the key is missing. The entry expires ten seconds
                // after it is created, so repeated calls within that window skip the database. The
                // item and collection hrefs come from the HttpContext of the request that filled
                // the entry, and later hits are served those same values until it expires.
                Collection collection = _cache.GetOrAdd<Collection>($"Categories_GetByServiceIdsOrContractIds_{key}", () =>
                {
                    // Both id strings are turned into int lists before the query. The defaults of
                    // -1 for numberOfItems and page are passed through unchanged.
                    List<Category> categories = _categoryManager.GetAllByServiceIdsOrContractIds(Other.GetIntListFromString(serviceIds), Other.GetIntListFromString(contractIds), numberOfItems, page, filter);

                    // The Pagination total is the number of categories returned for this call, not
                    // a separate count of all matches.
                    Collection collection1 = new Collection()
                    {
                        Items = categories.Select(c => new Item() { Data = c, Href = ApiCollectionHelper.GetHrefForItem(c, this.HttpContext) }).ToList(),
                        Href = this.HttpContext.GetRequestUri(),
                        Pagination = new Pagination(categories.Count, page, numberOfItems)
                    };

                    return collection1;
                }, DateTimeOffset.UtcNow.AddSeconds(10));

                // A cached or freshly built Collection is wrapped into the response shape used by
                // the other actions.
                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(this.HttpContext, collection, null);

                return Ok(apiCollection);
            }
            catch (Exception exception)
            {
                // The error message includes the raw serviceIds and contractIds strings as
                // received.
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get monitor agents by service or contract ids: {serviceIds}; {contractIds} ", exception);

                _logger.LogError(exception, "Uri: '{Categories_GetByServiceIdsOrContractIds_RequestUri}', {Categories_GetByServiceIdsOrContractIds_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// Returns all categories for a list of category ids.
        /// <para>Requires permission to use administration</para>
        /// </summary>
        /// <param name="CategoryIds">List of category ids.</param>
        /// <param name="includeDeleted">include deleted categories?</param>
        [ProducesResponseType(typeof(IEnumerable<Category>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("GetByCategoryIds")]
        [ActionName("GetByCategoryIds")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetByCategoryIds([FromQuery] List<int> CategoryIds, bool includeDeleted = false)
        {
            try
            {
                // Categories come back in their light form, with deleted ones included only on
                // request.
                List<Category> data = _categoryManager.GetLightByCategoryIds(CategoryIds, includeDeleted);

                // The result is presented as one page whose size equals its length. For example, 3
                // results give Pagination(3, 1, 3), and none gives Pagination(0, 1, 0).
                var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, data, new Pagination(data.Count(), 1, data.Count()), null);

                return Ok(apiCollection);
            }
            catch (Exception exception)
            {
                var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Could not get Categories", exception);

                _logger.LogError(exception, "Uri: '{CategoriesController_GetByCategoryIds_RequestUri}', {CategoriesController_GetByCategoryIds_ErrorMessage}", this.HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

                return StatusCode(500, errorCollection);
            }
        }

        /// <summary>
        /// List calls this only when monitorAgentIds is empty, so with an empty filter the count
        /// already taken is the unfiltered count and is reused. With a filter, the count is taken
        /// again with no filter and no agent ids, over all or only active categories to match
        /// includeDeleted. Example: with filter "" and 12 active categories, it returns 12 without
        /// a second query.
        /// </summary>
        private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfCategories)
        {
            int unfilteredCount;

            if (string.IsNullOrEmpty(filter))
            {
                unfilteredCount = totalNumberOfCategories;
            }
            else
            {
                if (includeDeleted)
                {
                    unfilteredCount = _categoryManager.CountAll(null, "");
                }
                else
                {
                    unfilteredCount = _categoryManager.CountAllActive(null, "");
                }
            }

            return unfilteredCount;
        }
    }
}
