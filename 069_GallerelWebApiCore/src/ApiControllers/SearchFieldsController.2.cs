/*
 * Exposes administrator-only HTTP endpoints for listing, reading, creating, editing, deleting and
 * restoring search fields, and for checking whether a search field name is free. Each action hands
 * the work to SearchFieldManager and, in Get only, to LogViewManager, then wraps the result in a
 * Collection_Json.ApiCollection through ApiCollectionHelper. The create and edit paths validate
 * the incoming item first, add a duplicate-name error, and return all collected errors together as
 * a 400 before anything is saved. Every action catches any exception and turns it into a 500
 * collection that is also logged with the request URI.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Every action carries its own Authorize attribute with the "Administrator" policy, so a route
    /// added here without that attribute would not be restricted by the policy.
    /// </summary>
    [ApiController]
    [Route("api/SearchFields")]
    public class SearchFieldsController : ControllerBase
    {
        /// <summary>
        /// Holds the route segment that follows "api/" in the controller's Route attribute; the two
        /// must be kept in step by hand if the route changes.
        /// </summary>
        internal static string RoutePrefix = "SearchFields";

        /// <summary>
        /// Receives each action's caught exception together with the request URI and the error text
        /// built for the 500 response.
        /// </summary>
        private readonly ILogger<SearchFieldsController> _logger;
        /// <summary>
        /// Handles every read, count, name check and write for search fields; each action in this
        /// controller calls it.
        /// </summary>
        private readonly SearchFieldManager _searchFieldManager;
        /// <summary>
        /// Only Get uses this manager, to attach the log views linked to one search field when the
        /// caller asks for them.
        /// </summary>
        private readonly LogViewManager _logViewManager;
        /// <summary>
        /// Not called by any action here.
        /// </summary>
        private readonly DisplayFieldManager _displayFieldManager;
        private readonly FilterGroupManager _filterGroupManager;
        private readonly DisplayFieldConfigurationManager _displayFieldConfigurationManager;

        /// <summary>
        /// ASP.NET Core dependency injection supplies every argument, and the controller only
        /// stores them for use by its actions.
        /// </summary>
        public SearchFieldsController(ILogger<SearchFieldsController> logger, SearchFieldManager searchFieldManager, LogViewManager logViewManager, DisplayFieldManager displayFieldManager, FilterGroupManager filterGroupManager, DisplayFieldConfigurationManager displayFieldConfigurationManager)
        {
            this._logger = logger;
            this._searchFieldManager = searchFieldManager;
            this._logViewManager = logViewManager;
            this._displayFieldManager = displayFieldManager;
            this._filterGroupManager = filterGroupManager;
            this._displayFieldConfigurationManager = displayFieldConfigurationManager;
        }

        /// <summary>
        /// Get all SearchFields that exist. Use the searchFieldDataTypeId to fetch Search Fields of a specific type.
        /// </summary>
        [ProducesResponseType(typeof(IEnumerable<SearchField>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [HttpGet] // api/SearchFields
        [Route("")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Collection_Json.ApiCollection> List(
            bool? includeDeleted = null,
            int numberOfItems = 25,
            int page = 1,
            string filter = "",
            int? searchFieldDataTypeId = null,
            string orderBy = null)
        {
            // Counting and fetching share one try block, so a failure in either one produces the
            // same 500 response and log entry.
            try
            {
                // Starts as an empty list, so a page that fails the pagination check is returned
                // with no items rather than null.
                List<SearchField> model = new List<SearchField>();
                int numberOfSearchFields = 0;

                // Only an explicit true takes the branch that includes deleted records; null and
                // false both fall through to the active-only branch.
                if (includeDeleted != null && includeDeleted == true)
                {
                    // The count is taken before the page is fetched because both the pagination
                    // check and the response's Pagination object depend on it.
                    numberOfSearchFields = this._searchFieldManager.CountAll(filter, searchFieldDataTypeId);

                    // The fetch runs only if the helper accepts the total, page size and page
                    // number together; otherwise the empty list stays in model.
                    if (ValidationHelper.ValidPaginationGetAll(numberOfSearchFields, numberOfItems, page))
                    {
                        model = this._searchFieldManager.GetAll(numberOfItems, page, filter, searchFieldDataTypeId, orderBy);
                    }
                }
                else
                {
                    // Same count-then-fetch order as the branch above, limited to active records
                    // by the manager's methods.
                    numberOfSearchFields = this._searchFieldManager.CountAllActive(filter, searchFieldDataTypeId);

                    if (ValidationHelper.ValidPaginationGetAll(numberOfSearchFields, numberOfItems, page))
                    {
                        model = this._searchFieldManager.GetAllActive(numberOfItems, page, filter, searchFieldDataTypeId, orderBy);
                    }
                }

                // The Pagination object reports the full filtered count, not the number of items
                // returned, so a client can work out the total number of pages even when model is
                // empty.
                var searchFields = ApiCollectionHelper.GetOkApiCollection(HttpContext, model, new Collection_Json.Pagination(numberOfSearchFields, page, numberOfItems));

                return Ok(searchFields);
            }
            catch (Exception searchFieldError)
            {
                // The message passed here is the short action name; the exception itself goes to
                // the helper, which builds the error collection sent back to the client.
                var message = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Get Search Fields", searchFieldError);

                // The log uses a message template with named placeholders, so the request URI and
                // the error text are recorded as structured properties.
                this._logger.LogError(searchFieldError, @"Uri: '{SearchFieldsController_List_RequestUri}', {SearchFieldsController_List_ErrorMessage}", HttpContext.GetRequestUriString(), ApiCollectionExtensions.GetErrorMessageForLog(message));

                return StatusCode(500, message);
            }
        }

        /// <summary>
        /// Get details about a specific Search Field. Define id.
        /// </summary>
        [ProducesResponseType(typeof(IEnumerable<SearchField>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status404NotFound)]
        [HttpGet]
        [Route("{id:int}")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Collection_Json.ApiCollection> Get(int id, bool includeLogViews = false)
        {
            try
            {
                // Uses the lookup that also loads the field's search field links, unlike Edit and
                // IsNameAvailable, which call GetById.
                SearchField searchFieldModel = this._searchFieldManager.GetByIdWithSearchFieldLinks(id);

                if (searchFieldModel == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Search Field id '{id}' does not match any of the existing Search Fields");
                    return NotFound(notFoundCollection);
                }

                // Initialised to an empty list so the response always carries a second entry, even
                // when log views were not requested.
                IList<LogView> logViews = new List<LogView>();

                if (includeLogViews)
                {
                    // The single-item id list means only log views tied to this one search field
                    // are returned.
                    logViews = this._logViewManager.GetAllLightBySearchFields(new List<int>() { id }, false);
                }

                // The response holds two entries of different types in a fixed order: the search
                // field first and its log views second, so clients read them by position.
                var model = new List<object>() { searchFieldModel, logViews };
                // Pagination(2, 1, 2) describes these two entries as one page of two, independent
                // of how many log views the second entry holds.
                var sourcesFields = ApiCollectionHelper.GetOkApiCollection(HttpContext, model, new Collection_Json.Pagination(2, 1, 2));

                return Ok(sourcesFields);
            }
            catch (Exception getFilterSmartError)
            {
                var message = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to Get the Search Field with Id: {id}", getFilterSmartError);

                this._logger.LogError(getFilterSmartError, @"Uri: '{SearchFieldsController_Get_RequestUri}', {SearchFieldsController_Get_ErrorMessage}", HttpContext.GetRequestUriString(), ApiCollectionExtensions.GetErrorMessageForLog(message));

                return StatusCode(500, message);
            }
        }

        /// <summary>
        /// Get details about a specific Search Field. Define name.
        /// </summary>
        [ProducesResponseType(typeof(IEnumerable<SearchField>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status404NotFound)]
        [HttpGet]
        [Route("GetByName")]
        [ActionName("GetByName")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Collection_Json.ApiCollection> GetByName(string name)
        {
            try
            {
                // The name comes straight from the query string and can be null or empty; the
                // manager's lookup decides what matches.
                SearchField model = this._searchFieldManager.GetSearchFieldByName(name);

                if (model == null)
                {
                    // The name is quoted in the 404 message so the client can see exactly which
                    // value found no match.
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, "The provided Search Field name '" + name + "' does not match with any of the existing Search Fields");
                    return NotFound(notFoundCollection);
                }

                // Unlike List and Get, no Pagination is passed because the response carries a
                // single search field.
                var searchFields = ApiCollectionHelper.GetOkApiCollection(HttpContext, model);

                return Ok(searchFields);
            }
            catch (Exception getSearchFieldError)
            {
                var message = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to Get the Search Field by name: '" + name + "'", getSearchFieldError);

                this._logger.LogError(getSearchFieldError, @"Uri: '{SearchFieldsController_GetByName_RequestUri}', {SearchFieldsController_GetByName_ErrorMessage}", HttpContext.GetRequestUriString(), ApiCollectionExtensions.GetErrorMessageForLog(message));

                return StatusCode(500, message);
            }
        }

        /// <summary>
        /// Add a new Search Field.
        /// </summary>
        [ProducesResponseType(typeof(IEnumerable<SearchField>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status400BadRequest)]
        [HttpPost]
        [Route("")]
        [ActionName("Add")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Collection_Json.ApiCollection> Add(Libraries.Model.Config.SearchField data)
        {
            try
            {
                // ValidateItem returns a list that later checks add to, so model validation errors
                // and the name conflict reach the client in one 400 response.
                var inputErrors = ValidationHelper.ValidateItem(data);

                // Add has no existing record to exclude, so any name the manager reports as taken
                // is rejected.
                if (!this._searchFieldManager.IsNameAvailable(data.Name))
                    inputErrors.Add(new Collection_Json.Error() { Title = "SearchField name", Message = "SearchField name already in use on another SearchField" });

                // Nothing is saved while any error exists, whether it came from item validation or
                // from the name check.
                if (inputErrors.Count > 0)
                {
                    var errors = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", inputErrors);
                    return BadRequest(errors);
                }

                // A new sequential GUID is made for every save and handed to the manager alongside
                // the data.
                var correlationId = SequentialGuid.NewSequentialGuid();
                // The response returns the object that Save gives back rather than the posted
                // data.
                var model = this._searchFieldManager.Save(data, correlationId);

                var searchFields = ApiCollectionHelper.GetOkApiCollection(HttpContext, model);

                return Ok(searchFields);
            }
            catch (Exception addSearchFieldError)
            {
                var message = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Add Search Field", addSearchFieldError);

                this._logger.LogError(addSearchFieldError, @"Uri: '{SearchFieldsController_Add_RequestUri}', {SearchFieldsController_Add_ErrorMessage}", HttpContext.GetRequestUriString(), ApiCollectionExtensions.GetErrorMessageForLog(message));

                return StatusCode(500, message);
            }
        }

        /// <summary>
        /// Edit a existing Search Field. Define id.
        /// </summary>
        [ProducesResponseType(typeof(IEnumerable<SearchField>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status400BadRequest)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status404NotFound)]
        [HttpPut]
        [Route("{id:int}")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Collection_Json.ApiCollection> Edit(int id, Libraries.Model.Config.SearchField data)
        {
            try
            {
                // The existence check comes before validation, so an unknown id gives a 404 even
                // when the body is also invalid.
                var model = this._searchFieldManager.GetById(id);

                if (model == null)
                {
                    var notFoundCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Search Field id '{id}' does not match any of the existing Search Fields");
                    return NotFound(notFoundCollection);
                }

                // The route id overwrites any id in the request body, so the record changed is
                // always the one named in the URL; validation below sees this id.
                data.SearchFieldId = id;

                var inputErrors = ValidationHelper.ValidateItem(data);

                // The duplicate-name check runs only when the name differs from the stored one
                // under a current-culture, case-insensitive comparison, so an edit that keeps the
                // name or only changes its letter case does not collide with the record itself.
                // model comes from GetById after the null check; an id with no match has already
                // been reported as a 404.
                if (String.Compare(model.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) != 0 && !this._searchFieldManager.IsNameAvailable(data.Name))
                    inputErrors.Add(new Collection_Json.Error() { Title = "Search Field name", Message = "Search Field name already in use on another Search Field" });

                // As in Add, the 400 response lists every error collected, and Save is not reached
                // while any error exists.
                if (inputErrors.Count > 0)
                {
                    var errors = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", inputErrors);
                    return BadRequest(errors);
                }

                var correlationId = SequentialGuid.NewSequentialGuid();
                // model is replaced with the value Save returns, so the response reflects the
                // saved state rather than the record loaded before the edit.
                model = this._searchFieldManager.Save(data, correlationId);

                var searchFields = ApiCollectionHelper.GetOkApiCollection(HttpContext, model);

                return Ok(searchFields);
            }
            catch (Exception editSearchFieldError)
            {
                var message = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Edit Search Field", editSearchFieldError);

                this._logger.LogError(editSearchFieldError, @"Uri: '{SearchFieldsController_Edit_RequestUri}', {SearchFieldsController_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), ApiCollectionExtensions.GetErrorMessageForLog(message));

                return StatusCode(500, message);
            }
        }

        /// <summary>
        /// Restore a deleted Search Field. Define Id.
        /// </summary>
        [ProducesResponseType(typeof(IEnumerable<bool>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [HttpPut]
        [Route("{id:int}/Restore")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Collection_Json.ApiCollection> Restore(int id)
        {
            try
            {
                var correlationId = SequentialGuid.NewSequentialGuid();
                // The manager alone handles the id; this action makes no lookup of its own first,
                // and any exception it throws becomes the 500 below.
                this._searchFieldManager.Restore(id, correlationId);

                // The body carries the text of ActionStatus.SUCCESS instead of the restored
                // record.
                var result = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.SUCCESS.ToString());

                return Ok(result);
            }
            catch (Exception errorRestoreSearchField)
            {
                var message = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Unable to restore Search Field: {id}", errorRestoreSearchField);

                this._logger.LogError(errorRestoreSearchField, @"Uri: '{SearchFieldsController_Restore_RequestUri}', {SearchFieldsController_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), ApiCollectionExtensions.GetErrorMessageForLog(message));

                return StatusCode(500, message);
            }
        }

        /// <summary>
        /// Delete a Search Field. Define Id.
        /// </summary>
        [ProducesResponseType(typeof(IEnumerable<bool>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [HttpDelete]
        [Route("{id:int}")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Collection_Json.ApiCollection> Delete(int id)
        {
            try
            {
                var correlationId = SequentialGuid.NewSequentialGuid();
                // Only SearchFieldId is set on the object passed to Delete, so the manager
                // receives the id and default values for every other property.
                this._searchFieldManager.Delete(new SearchField() { SearchFieldId = id }, correlationId);

                // The DELETED status text is returned once Delete completes without throwing.
                var result = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.DELETED.ToString());

                return Ok(result);
            }
            catch (Exception errorDeleteSearchField)
            {
                var message = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"There is a problem to Delete Search Field: {id}", errorDeleteSearchField);

                this._logger.LogError(errorDeleteSearchField, @"Uri: '{SearchFieldsController_Delete_RequestUri}', {SearchFieldsController_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), ApiCollectionExtensions.GetErrorMessageForLog(message));

                return StatusCode(500, message);
            }
        }

        /// <summary>
        /// Check if Search Field name is available.
        /// </summary>
        [ProducesResponseType(typeof(IEnumerable<bool>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status401Unauthorized)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status500InternalServerError)]
        [ProducesResponseType(typeof(Collection_Json.Error), StatusCodes.Status400BadRequest)]
        [HttpGet]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<Collection_Json.ApiCollection> IsNameAvailable(string name, int? id = null)
        {
            try
            {
                // A null, empty or whitespace-only name is rejected with a 400 before any lookup.
                if (String.IsNullOrWhiteSpace(name))
                {
                    var errors = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s). name must be set");
                    return BadRequest(errors);
                }

                // Starts as false so the manager is consulted unless the own-name check below sets
                // it to true.
                bool isAvailable = false;

                // The id may come from the "{id:int}/IsNameAvailable" route or, on the plain
                // route, from the query string; with no id the check behaves as it does for a new
                // field.
                if (id != null)
                {
                    var existingSearchField = this._searchFieldManager.GetById(id.Value);

                    if (existingSearchField == null)
                    {
                        var errors = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Search Field id '{id}' does not match with any of the existing Search Field.");
                        return NotFound(errors);
                    }

                    // A field may keep its own name: for a field whose stored name is "Host", the
                    // name "host" compares equal under this case-insensitive check and yields true
                    // without asking the manager.
                    if (String.Compare(existingSearchField.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                        isAvailable = true;
                }

                // Any name that is not the field's own, such as "Server" in that example, is
                // decided by the manager's IsNameAvailable.
                if (!isAvailable)
                    isAvailable = this._searchFieldManager.IsNameAvailable(name);

                // The response body is the bare boolean wrapped in a collection, with no record
                // data.
                var restApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, isAvailable);
                return Ok(restApiCollection);
            }
            catch (Exception searchFieldIsNameAvailableError)
            {
                var message = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to check if name '" + name + "' for Search Field is available", searchFieldIsNameAvailableError);

                this._logger.LogError(searchFieldIsNameAvailableError, @"Uri: '{SearchFieldsController_IsNameAvailable_RequestUri}', {SearchFieldsController_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), ApiCollectionExtensions.GetErrorMessageForLog(message));

                return StatusCode(500, message);
            }
        }
    }
}
