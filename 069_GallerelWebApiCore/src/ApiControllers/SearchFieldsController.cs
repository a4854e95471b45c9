/*
 * Exposes search-field administration over HTTP under the api/SearchFields route, with every
 * action restricted to the Administrator policy. Single-item actions share one shape: they call
 * SearchFieldManager (and LogViewManager for linked log views), wrap the result in a
 * Collection+JSON envelope through ApiCollectionHelper, and turn any exception into a logged 500
 * envelope. Each write (add, edit, delete, restore) creates a new sequential Guid and passes it to
 * the manager as that action's id. The batch actions hand a per-id callback to shared helpers
 * called on the controller, so one runner handles tagging, deletion and restoration. Beyond the
 * injected managers, no state is kept between requests.
 */
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// Endpoint for handling Search Fields
	/// </summary>
	[ApiController]
	[Route("api/SearchFields")]
	public class SearchFieldsController : ControllerBase
	{
		/// <summary>
		/// Holds the same segment as the Route attribute above, so keep the two in step if the
		/// route is renamed.
		/// </summary>
		internal static string RoutePrefix = "SearchFields";

		/// <summary>
		/// Every catch block writes here, using placeholder names specific to its action.
		/// </summary>
		private readonly ILogger<SearchFieldsController> _logger;

		/// <summary>
		/// Every list, lookup, save, delete, restore and name check in this controller goes through
		/// this manager.
		/// </summary>
		private readonly SearchFieldManager _searchFieldManager;
		/// <summary>
		/// Used only by Get, and only when includeLogViews is true, to load the log views linked to
		/// one search field.
		/// </summary>
		private readonly LogViewManager _logViewManager;
		private readonly DisplayFieldManager _displayFieldManager;
		private readonly FilterGroupManager _filterGroupManager;
		private readonly DisplayFieldConfigurationManager _displayFieldConfigurationManager;
		/// <summary>
		/// Passed to TagChangeActions.ForItemType in TagsBatch, which ties tag changes to the
		/// SearchField item type.
		/// </summary>
		private readonly TagManager _tagManager;


		/// <summary>
		/// The constructor
		/// </summary>
		public SearchFieldsController(ILogger<SearchFieldsController> logger,
			SearchFieldManager searchFieldManager,
			LogViewManager logViewManager,
			DisplayFieldManager displayFieldManager,
			FilterGroupManager filterGroupManager,
			DisplayFieldConfigurationManager displayFieldConfigurationManager,
			TagManager tagManager)
		{
			_tagManager = tagManager;

			_logger = logger;
			_searchFieldManager = searchFieldManager;
			_logViewManager = logViewManager;
			_displayFieldManager = displayFieldManager;
			_filterGroupManager = filterGroupManager;
			_displayFieldConfigurationManager = displayFieldConfigurationManager;
		}


		/// <summary>
		/// GET all Search Fields. Deleted Search Fields are included on request
		/// </summary>
		/// <param name="includeDeleted">Indicates whether we want Deleted Search Fields on the list  or not</param>
		/// <param name="numberOfItems">Number of items displayed per page. Use -1 to disable pagination.</param>
		/// <param name="page">Current page number.Depends on the variable "numberOfItems" to calculate the total amount of pages.</param>
		/// <param name="filter">Filter the list by Search Field name and log source, or by content parameters.</param>
		/// <param name="searchFieldDataTypeId">Filter list by Search Field DataType Id</param>
		/// <param name="orderBy">Define the Search Field  list Order By. Default by status and name</param>
		/// <param name="tagIds">Filter list by one or more comma-separated Tag Ids (e.g. 1,2,3). Returns only items tagged with at least one of the provided Tags.</param>
		/// <returns>Search Fields</returns>
		/// <response code="200">Search Field Collection+JSON on success</response>
		/// <response code="401">You do not have access to the resource</response>
		/// <response code="500">Collection+JSON Error response</response>
		[HttpGet("")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(typeof(IEnumerable<SearchField>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", int? searchFieldDataTypeId = null, string orderBy = null, string tagIds = null)
		{
			try
			{
				// Parses the comma-separated tagIds (e.g. "1,2,3") once, and the same list is
				// reused for both the count and the page query.
				var tagIdList = Gallerel.WebAPICore.Helpers.Other.GetIntListFromString(tagIds);

				// Starts empty, so when the pagination check rejects the request the response
				// still carries an empty collection along with the real total count.
				List<SearchField> _searchFields = new List<SearchField>();

				// Get total count
				int totalCount = 0;

				// includeDeleted is nullable, and both null and false take the active-only branch,
				// so deleted items are included only for an explicit true.
				if (includeDeleted != null && includeDeleted.Value)
				{
					// The count uses the same filter, data type and tag arguments as the page
					// query, so the total and the page describe the same set.
					totalCount = _searchFieldManager.CountAll(filter, searchFieldDataTypeId, tagIdList);

					// The page query runs only when ValidPaginationGetAll accepts this total, page
					// size and page number together; otherwise the empty list from above is
					// returned.
					if (ValidationHelper.ValidPaginationGetAll(totalCount, numberOfItems, page))
					{
						_searchFields = _searchFieldManager.GetAll(
							numberOfItems,
							page,
							filter,
							searchFieldDataTypeId,
							orderBy,
							tagIdList);
					}
				}
				else
				{
					// Active-only counterpart of the branch above, with the same argument order
					// and the same pagination gate.
					totalCount = _searchFieldManager.CountAllActive(filter, searchFieldDataTypeId, tagIdList);

					if (ValidationHelper.ValidPaginationGetAll(totalCount, numberOfItems, page))
					{
						_searchFields = _searchFieldManager.GetAllActive(
							numberOfItems,
							page,
							filter,
							searchFieldDataTypeId,
							orderBy,
							tagIdList);
					}
				}

				// The envelope's paging is built from the total, page and page size. For example,
				// totalCount 60 with numberOfItems 25 and page 2 describes the second of three
				// pages.
				var responseData = ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					_searchFields,
					new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(totalCount, page, numberOfItems));

				return Ok(responseData);
			}
			catch (Exception ex)
			{
				// Any exception from parsing, counting or querying ends here, and the message and
				// exception become a 500 envelope.
				var error = ApiCollectionHelper.GetApiCollection(
					500,
					"Get Search Fields",
					ex);

				// The log entry holds the request URI plus the error text taken from the same
				// envelope the client receives, so logs and responses match.
				_logger.LogError(
					ex,
					"Uri: '{SearchFieldsController_List_RequestUri}', {SearchFieldsController_List_ErrorMessage}",
					HttpExtensions.GetRequestUriString(HttpContext),
					ApiCollectionExtensions.GetErrorMessageForLog(error));

				return StatusCode(StatusCodes.Status500InternalServerError, error);
			}
		}

		/// <summary>
		/// GET Search Field by Id
		/// </summary>
		/// <param name="id">The unique Id of the Search Field</param>
		/// <param name="includeLogViews">Indicates whether we want to include all LogViews that is Searching in this Search Field in the returned object</param>
		/// <returns>Search Field</returns>
		/// <response code="200">Search Field Collection+JSON on success</response>
		/// <response code="400">Invalid parameters</response>
		/// <response code="401">You do not have access to the resource</response>
		/// <response code="404">The provided Search Field id does not match any of the existing Search Fields</response>
		/// <response code="500">Collection+JSON Error response</response>
		[HttpGet("{id:int}")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(typeof(IEnumerable<SearchField>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		public ActionResult<ApiCollection> Get(int id, bool includeLogViews = false)
		{
			try
			{
				// Loads the field together with its search field links. A null result means the id
				// is unknown, and the request gets a 404 instead of an exception.
				var searchField = _searchFieldManager.GetByIdWithSearchFieldLinks(id);

				if (searchField == null)
				{
					return NotFound(ApiCollectionHelper.GetApiCollection(
						StatusCodes.Status404NotFound,
						$"The provided Search Field id '{id}' does not match any of the existing Search Fields"));
				}

				// Defaults to an empty list, so the response always holds two items even when log
				// views were not requested.
				IList<LogView> logViews = new List<LogView>();

				if (includeLogViews)
				{
					// The single id is wrapped in a list because this manager method takes a set
					// of search field ids. The second argument is passed as false.
					logViews = _logViewManager.GetAllLightBySearchFields(new List<int> { id }, false);
				}

				// The response is a two-item collection, the search field first and then the
				// log-view list. Pagination is fixed at total 2, page 1, size 2, so both items fit
				// on one page.
				var responseData = ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					new List<object> { searchField, logViews },
					new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(2, 1, 2));

				return Ok(responseData);
			}
			catch (Exception ex)
			{
				var error = ApiCollectionHelper.GetApiCollection(
					StatusCodes.Status500InternalServerError,
					$"Failed to Get the Search Field with Id: {id}",
					ex);

				_logger.LogError(
					ex,
					"Uri: '{SearchFieldsController_Get_RequestUri}', {SearchFieldsController_Get_ErrorMessage}",
					HttpExtensions.GetRequestUriString(HttpContext),
					ApiCollectionExtensions.GetErrorMessageForLog(error));

				return StatusCode(StatusCodes.Status500InternalServerError, error);
			}
		}

		/// <summary>
		/// Get SearchField by Name.
		/// </summary>
		/// <param name="name">The name of the SearchField.</param>
		/// <returns>SearchField.</returns>
		/// <response code="200">Search Field Collection+JSON on success</response>
		/// <response code="401">You do not have access to the resource</response>
		/// <response code="404">No Search Field  exists with provided name.</response>
		/// <response code="500">Collection+JSON Error response</response>
		[HttpGet("GetByName")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(typeof(IEnumerable<SearchField>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		[ActionName("GetByName")]
		public ActionResult<ApiCollection> GetByName(string name)
		{
			try
			{
				// Looks the field up by name. A null result becomes a 404 that repeats the
				// requested name in its message.
				var searchField = _searchFieldManager.GetSearchFieldByName(name);

				if (searchField == null)
				{
					return NotFound(ApiCollectionHelper.GetApiCollection(
						StatusCodes.Status404NotFound,
						"The provided Search Field name '" + name + "' does not match with any of the existing Search Fields"));
				}

				// A single item with no pagination argument, unlike List and Get.
				var responseData = ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					searchField);

				return Ok(responseData);
			}
			catch (Exception ex)
			{
				// The failure message includes the requested name, so the logged entry shows which
				// lookup failed.
				var error = ApiCollectionHelper.GetApiCollection(
					StatusCodes.Status500InternalServerError,
					"Failed to Get the Search Field by name: '" + name + "'",
					ex);

				_logger.LogError(
					ex,
					"Uri: '{SearchFieldsController_GetByName_RequestUri}', {SearchFieldsController_GetByName_ErrorMessage}",
					HttpExtensions.GetRequestUriString(HttpContext),
					ApiCollectionExtensions.GetErrorMessageForLog(error));

				return StatusCode(StatusCodes.Status500InternalServerError, error);
			}
		}

		/// <summary>
		/// Adds a new Search Field
		/// </summary>
		/// <param name="data">Search Field data</param>
		/// <returns>Saved Search Field</returns>
		/// <response code="200">Search Field Collection+JSON on success</response>
		/// <response code="400">Invalid parameters</response>
		/// <response code="401">You do not have access to the resource</response>
		/// <response code="500">Collection+JSON Error response</response>
		[HttpPost("")]
		[ActionName("Add")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(typeof(IEnumerable<SearchField>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
		public ActionResult<ApiCollection> Add(SearchField data)
		{
			try
			{
				// Validate input and add Error-items to list
				var validationErrors = ValidationHelper.ValidateItem(data);


				// The name check runs even when ValidateItem has already found errors, so the
				// client gets every problem in one 400 response.
				if (!_searchFieldManager.IsNameAvailable(data.Name))
				{
					validationErrors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error { Title = "SearchField name", Message = "SearchField name already in use on another SearchField" });
				}

				// Nothing is saved unless both the item validation and the name check pass.
				if (validationErrors.Count > 0)
				{
					var errorData = ApiCollectionHelper.GetApiCollection(
						StatusCodes.Status400BadRequest,
						"Input error(s)",
						validationErrors);

					return BadRequest(errorData);
				}

				// A new sequential Guid is created for this write and passed to Save along with
				// the item.
				Guid newActionId = (Guid)SequentialGuid.NewSequentialGuid();

				// The response carries the object returned by Save, not the request body.
				var searchField = _searchFieldManager.Save(data, newActionId);

				var responseData = ApiCollectionHelper.GetOkApiCollection(HttpContext, searchField);

				return Ok(responseData);
			}
			catch (Exception ex)
			{
				var error = ApiCollectionHelper.GetApiCollection(500, "Add Search Field", ex);

				_logger.LogError(
					ex,
					"Uri: '{SearchFieldsController_Add_RequestUri}', {SearchFieldsController_Add_ErrorMessage}",
					HttpExtensions.GetRequestUriString(HttpContext),
					ApiCollectionExtensions.GetErrorMessageForLog(error));

				return StatusCode(StatusCodes.Status500InternalServerError, error);
			}
		}

		/// <summary>
		/// Updates the Search Field
		/// </summary>
		/// <param name="id">The unique Id of the Search Field</param>
		/// <param name="data">Updated Search Field</param>
		/// <returns>Updated Search Field</returns>
		/// <response code="200">Search Field Collection+JSON on success</response>
		/// <response code="400">Invalid parameters</response>
		/// <response code="401">You do not have access to the resource</response>
		/// <response code="404">The provided Search Field id does not match any of the existing Search Fields</response>
		/// <response code="500">Collection+JSON Error response</response>
		[HttpPut("{id:int}")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(typeof(IEnumerable<SearchField>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status404NotFound)]
		public ActionResult<ApiCollection> Edit(int id, Gallerel.Libraries.Model.Config.SearchField data)
		{
			try
			{
				// The stored record is loaded before validation because its current name decides
				// whether the new name needs an availability check.
				var searchField = _searchFieldManager.GetById(id);

				if (searchField == null)
				{
					return NotFound(ApiCollectionHelper.GetApiCollection(
						StatusCodes.Status404NotFound,
						$"The provided Search Field id '{id}' does not match any of the existing Search Fields"));
				}

				// The route id overwrites any id in the body, so validation and Save always act on
				// the item named in the URL.
				data.SearchFieldId = id;

				// Validate input and add Error-items to list
				var validationErrors = ValidationHelper.ValidateItem(data);

				// The availability check is skipped when the name is unchanged apart from case
				// under current-culture rules. Renaming "Host" to "host" therefore does not
				// collide with the field's own name.
				if (String.Compare(searchField.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) != 0)
				{
					if (!_searchFieldManager.IsNameAvailable(data.Name))
					{
						validationErrors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error
						{
							Title = "Search Field name",
							Message = "Search Field name already in use on another Search Field"
						});
					}
				}

				// As in Add, all collected errors go back together in one 400, and nothing is
				// saved.
				if (validationErrors.Count > 0)
				{
					var errorData = ApiCollectionHelper.GetApiCollection(
						StatusCodes.Status400BadRequest,
						"Input error(s)",
						validationErrors);

					return BadRequest(errorData);
				}

				Guid newActionId = (Guid)SequentialGuid.NewSequentialGuid();

				// Save receives the body carrying the route id, and its result replaces the loaded
				// record in the response.
				searchField = _searchFieldManager.Save(data, newActionId);

				var responseData = ApiCollectionHelper.GetOkApiCollection(HttpContext, searchField);

				return Ok(responseData);
			}
			catch (Exception ex)
			{
				var error = ApiCollectionHelper.GetApiCollection(
					StatusCodes.Status500InternalServerError,
					"Edit Search Field",
					ex);

				_logger.LogError(
					ex,
					"Uri: '{SearchFieldsController_Edit_RequestUri}', {SearchFieldsController_Edit_ErrorMessage}",
					HttpExtensions.GetRequestUriString(HttpContext),
					ApiCollectionExtensions.GetErrorMessageForLog(error));

				return StatusCode(StatusCodes.Status500InternalServerError, error);
			}
		}

		/// <summary>
		/// Restore a deleted Search Field
		/// </summary>
		/// <param name="id">The unique Id of the Search Field</param>
		/// <returns>Status Code: Ok</returns>
		/// <response code="200">Search Field Collection+JSON on success</response>
		/// <response code="401">You do not have access to the resource</response>
		/// <response code="404">The provided Search Field id does not match any of the existing Search Fields</response>
		/// <response code="500">Collection+JSON Error response</response>
		[HttpPut("{id:int}/Restore")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(typeof(IEnumerable<bool>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		public ActionResult<ApiCollection> Restore(int id)
		{
			try
			{
				// Each restore gets its own new action id, the same way the other single-item
				// writes do.
				Guid newActionId = (Guid)SequentialGuid.NewSequentialGuid();

				_searchFieldManager.Restore(id, newActionId);

				// The response body is the name of ActionStatus.Restored as a string, not the
				// restored field.
				var responseData = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restored.ToString());

				return Ok(responseData);
			}
			catch (Exception ex)
			{
				// The failure message includes the id so the log entry identifies which restore
				// failed.
				var error = ApiCollectionHelper.GetApiCollection(500, $"Unable to restore Search Field: {id}", ex);

				_logger.LogError(
					ex,
					"Uri: '{SearchFieldsController_Restore_RequestUri}', {SearchFieldsController_Restore_ErrorMessage}",
					HttpExtensions.GetRequestUriString(HttpContext),
					ApiCollectionExtensions.GetErrorMessageForLog(error));

				return StatusCode(StatusCodes.Status500InternalServerError, error);
			}
		}

		/// <summary>
		/// Apply tag changes to one or more Search Fields. Set operation "add" to add tags, "remove" to remove tags, or "set" to replace all tags.
		/// </summary>
		/// <param name="request">BulkTagChangeRequestDto with Ids, TagIds, and Operation.</param>
		/// <returns>List of outcomes per Id.</returns>
		[HttpPost("Tags/Batch")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(typeof(ApiCollection), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		public Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request)
		{
			// Delegates to the shared async tag runner. TagChangeActions.ForItemType binds the tag
			// manager to the SearchField item type, with its third argument passed as null.
			// nameof(TagsBatch) labels the run.
			return this.RunTagChangeBatchAsync(
				request,
				"Search Field",
				_logger,
				TagChangeActions.ForItemType(_tagManager, ConfigItemTypes.SearchField, null),
				nameof(TagsBatch));
		}

		/// <summary>
		/// Marks the provided Search Fields as deleted.
		/// </summary>
		/// <param name="request">List of Ids.</param>
		/// <returns>List of outcomes per Id.</returns>
		[HttpPost("Delete/Batch")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(typeof(ApiCollection), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		public ActionResult<ApiCollection> DeleteBatch([FromBody] IdListRequestDto request)
		{
			// The per-id callback builds a SearchField holding only the id, the same form the
			// single Delete uses, and forwards the correlation id the runner supplies.
			// ActionStatus.Deleted is the status passed for this batch.
			return this.RunBatch(request, "Search Field", _logger,
				ActionStatus.Deleted,
				(id, correlationId) => _searchFieldManager.Delete(new SearchField { SearchFieldId = id }, correlationId),
				null,
				nameof(DeleteBatch));
		}

		/// <summary>
		/// Restores the provided deleted Search Fields.
		/// </summary>
		/// <param name="request">List of Ids.</param>
		/// <returns>List of outcomes per Id.</returns>
		[HttpPost("Restore/Batch")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(typeof(ApiCollection), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		public ActionResult<ApiCollection> RestoreBatch([FromBody] IdListRequestDto request)
		{
			// Uses the same runner as DeleteBatch, but the callback passes the bare id and
			// correlation id to Restore, with ActionStatus.Restored as the status.
			return this.RunBatch(request, "Search Field", _logger,
				ActionStatus.Restored,
				(id, correlationId) => _searchFieldManager.Restore(id, correlationId),
				null,
				nameof(RestoreBatch));
		}

		/// <summary>
		/// Delete Search Field by Id.
		/// </summary>
		/// <param name="id">The unique Id of the Search Field</param>
		/// <returns>Status Code: Ok</returns>
		/// <response code="200">Search Field Collection+JSON on success</response>
		/// <response code="401">You do not have access to the resource</response>
		/// <response code="500">Collection+JSON Error response</response>
		[HttpDelete("{id:int}")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(typeof(IEnumerable<bool>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		public ActionResult<ApiCollection> Delete(int id)
		{
			try
			{
				// Single deletes also get a new sequential action id, matching the batch path,
				// which forwards its correlation id instead.
				Guid newActionId = (Guid)SequentialGuid.NewSequentialGuid();

				// Delete takes an entity, so a new SearchField with only SearchFieldId set is
				// passed; no lookup of the stored record is made first.
				_searchFieldManager.Delete(new SearchField { SearchFieldId = id }, newActionId);

				// Like Restore, the response body is the enum name of the status as a string, not
				// the deleted field.
				var responseData = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());

				return Ok(responseData);
			}
			catch (Exception ex)
			{
				// The failure message includes the id so the log entry identifies which delete
				// failed.
				var error = ApiCollectionHelper.GetApiCollection(
					StatusCodes.Status500InternalServerError,
					$"There is a problem to Delete Search Field: {id}",
					ex);

				_logger.LogError(
					ex,
					"Uri: '{SearchFieldsController_Delete_RequestUri}', {SearchFieldsController_Delete_ErrorMessage}",
					HttpExtensions.GetRequestUriString(HttpContext),
					ApiCollectionExtensions.GetErrorMessageForLog(error));

				return StatusCode(StatusCodes.Status500InternalServerError, error);
			}
		}

		/// <summary>
		/// Check if a Search Field name is available
		/// </summary>
		/// <param name="name">The name to check availability of</param>
		/// <param name="id">Search Field identifier. Check availability for an existing Search Field.</param>
		/// <returns>Whether the name is available</returns>
		/// <response code="200">Search Field Collection+JSON on success</response>
		/// <response code="400">Invalid parameters</response>
		/// <response code="401">You do not have access to the resource</response>
		/// <response code="404">The provided Search Field id does not match any Search Fields</response>
		/// <response code="500">Collection+JSON Error response</response>
		[HttpGet("IsNameAvailable")]
		[HttpGet("{id:int}/IsNameAvailable")]
		[Authorize(Policy = "Administrator")]
		[ProducesResponseType(typeof(IEnumerable<bool>), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
		[ProducesResponseType(typeof(Error), StatusCodes.Status400BadRequest)]
		[ActionName("IsNameAvailable")]
		public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
		{
			try
			{
				// A null, empty or whitespace-only name is rejected with 400 before any lookup is
				// made.
				if (String.IsNullOrWhiteSpace(name))
				{
					var errorData = ApiCollectionHelper.GetApiCollection(
						StatusCodes.Status400BadRequest,
						"Input error(s). name must be set");

					return BadRequest(errorData);
				}

				// Starts false, so the manager is asked unless the own-name shortcut below has
				// already proven the name free.
				bool isAvailable = false;

				// Check if it is the searchfield own name.
				if (id != null)
				{
					// When an id is given, the field's current name counts as available to itself,
					// and an unknown id returns 404 instead of an answer.
					var searchField = _searchFieldManager.GetById(id.Value);

					if (searchField == null)
					{
						var notFoundData = ApiCollectionHelper.GetApiCollection(
							StatusCodes.Status404NotFound,
							$"The provided Search Field id '{id}' does not match with any of the existing Search Field.");

						return NotFound(notFoundData);
					}

					// Uses the same current-culture, case-insensitive comparison as Edit, so both
					// agree. For example, a field named "Host" asking about "HOST" gets true
					// without querying the manager.
					if (String.Compare(searchField.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						isAvailable = true;
					}
				}

				// Reached when no id was given or the name differs from the field's own name, and
				// the manager's answer is then the result.
				if (!isAvailable)
				{
					isAvailable = _searchFieldManager.IsNameAvailable(name);
				}

				// The boolean itself is the single item in the envelope, true when the name may be
				// used.
				var responseData = ApiCollectionHelper.GetOkApiCollection(HttpContext, isAvailable);

				return Ok(responseData);
			}
			catch (Exception ex)
			{
				// The failure message repeats the checked name, so the logged entry shows which
				// name caused the error.
				var error = ApiCollectionHelper.GetApiCollection(
					StatusCodes.Status500InternalServerError,
					"Failed to check if name '" + name + "' for Search Field is available",
					ex);

				_logger.LogError(
					ex,
					"Uri: '{SearchFieldsController_IsNameAvailable_RequestUri}', {SearchFieldsController_IsNameAvailable_ErrorMessage}",
					HttpExtensions.GetRequestUriString(HttpContext),
					ApiCollectionExtensions.GetErrorMessageForLog(error));

				return StatusCode(StatusCodes.Status500InternalServerError, error);
			}
		}

	}
}
