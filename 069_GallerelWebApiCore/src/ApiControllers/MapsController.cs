/*
 * Serves saved map views over HTTP: it lists, fetches, creates, copies, edits, deletes, restores
 * and tags them, and runs relation searches over configuration items. Each action hands storage
 * and search to the map manager. It wraps the result, or any caught exception, in an API
 * collection with a status code. Create and copy check that the name is free and that the licensed
 * view count allows another map before saving; edit checks the name only when it changes. Relation
 * searches pass through private helpers in a fixed order. First, filter criteria that touch custom
 * meta data the user may not read are rejected. Then the selected map types and relations are
 * pruned by permission, licence and authentication mode, and an empty page is returned when
 * nothing remains.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Authentication;
using Gallerel.Libraries.Authorization.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;
using Gallerel.WebApiCore.ApiControllers.Dtos;

using Swashbuckle.AspNetCore.Filters;
using Gallerel.Libraries.Authorization.Constants;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Generic Map handling
/// </summary>
[ApiController]
[Route("api/Maps")]
public class MapsController : ControllerBase
{
	private readonly ILogger<MapsController> _logger;
	/// <summary>
	/// Every map read, write, count, name check and relation search in this controller goes through
	/// this manager.
	/// </summary>
	readonly MapManager _mapManager;
	/// <summary>
	/// Supplies the custom meta data definitions for the map repository type and feeds the
	/// required-field check that runs on edit.
	/// </summary>
	readonly CustomMetaDataManager _customMetaDataManager;
	/// <summary>
	/// Per-request settings whose user permission list drives every visibility decision; when
	/// Settings is null the permission list falls back to empty.
	/// </summary>
	readonly ScopedSettings _scopedSettings;
	readonly UserService _userService;
	readonly CustomMetaDataService _customMetaDataService;
	/// <summary>
	/// Used for two licence questions: the set of licensed feature keys and the numeric cap on
	/// saved Mapify views.
	/// </summary>
	readonly ProductKeyService _productKeyService;
	/// <summary>
	/// Reports the active authentication type and whether the active directory group parameter is
	/// on; both decide which map types and relations are offered.
	/// </summary>
	readonly UserAccessHelper _userAccessHelper;
	/// <summary>
	/// Used only to build the tag change actions handed to the batch tagging endpoint.
	/// </summary>
	readonly TagManager _tagManager;

	/// <summary>
	/// Controller for Maps.
	/// </summary>
	/// <param name="logger"></param>
	/// <param name="mapManager"></param>
	/// <param name="customMetaDataManager"></param>
	/// <param name="scopedSettings"></param>
	/// <param name="userService"></param>
	/// <param name="customMetaDataService"></param>
	/// <param name="productKeyService"></param>
	/// <param name="userAccessHelper"></param>
	/// <param name="tagManager"></param>
	public MapsController(ILogger<MapsController> logger, MapManager mapManager, CustomMetaDataManager customMetaDataManager, ScopedSettings scopedSettings, UserService userService, CustomMetaDataService customMetaDataService, ProductKeyService productKeyService, UserAccessHelper userAccessHelper, TagManager tagManager)
	{
		// Stores the injected services as given; the constructor does no null checks and no other
		// work.
		_tagManager = tagManager;
		this._logger = logger;
		this._mapManager = mapManager;
		this._customMetaDataManager = customMetaDataManager;
		this._scopedSettings = scopedSettings;
		this._userService = userService;
		this._customMetaDataService = customMetaDataService;
		this._productKeyService = productKeyService;
		this._userAccessHelper = userAccessHelper;
	}

	/// <summary>
	/// Resolves the product features licensed for the current instance, case-insensitively.
	/// </summary>
	private ISet<string> GetLicensedFeatures()
	{
		// A failure while reading the product key is logged as a warning and swallowed, so a
		// licence lookup problem yields an empty feature set instead of an error response.
		try
		{
			var productKey = this._productKeyService.GetProductKey().Data;

			// A missing key yields an empty set; otherwise the key names form the set, compared
			// ignoring case so that "abc" and "ABC" count as the same feature.
			return productKey == null
				? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
				: new HashSet<string>(productKey.Keys, StringComparer.OrdinalIgnoreCase);
		}
		catch (Exception exception)
		{
			this._logger.LogWarning(exception, "Failed to resolve licensed product features; treating all licensed map types as unlicensed.");

			// Returns the same empty, case-insensitive set as the no-key case, so callers cannot
			// tell a missing key from a failed lookup.
			return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		}
	}

	/// <summary>
	/// Gets Maps.
	/// </summary>
	/// <param name="includeDeleted"></param>
	/// <param name="numberOfItems"></param>
	/// <param name="page"></param>
	/// <param name="filter"></param>
	/// <param name="orderBy"></param>
	/// <param name="customMetaDataFiltersJson">Optional JSON array of <see cref="CustomMetaDataFilter"/> to search the map custom meta datas.</param>
	/// <param name="tagIds">Optional comma-separated tag ids; returned maps must carry every supplied tag.</param>
	/// <returns>List of Map objects.</returns>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<Mapify>))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("")]
	[HttpGet]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_A}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string? orderBy = null, string? customMetaDataFiltersJson = null, string? tagIds = null)
	{
		try
		{
			// Both parsers receive the raw query strings, so a null customMetaDataFiltersJson or
			// tagIds is handed to them unchanged.
			var customMetaDataFilters = this._customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);
			var tagFilterIds = Other.GetIntListFromString(tagIds);
			// A missing includeDeleted counts as false. The same flag feeds the filtered count,
			// the unfiltered count and the page fetch, so all three agree.
			var effectiveIncludeDeleted = includeDeleted ?? false;
			// The count uses the text, custom meta data and tag filters. It becomes the pagination
			// total and decides whether a page is fetched at all.
			var numberOfItemsForEntity = this._mapManager.CountAll(effectiveIncludeDeleted, filter, customMetaDataFilters, tagFilterIds);
			// A text, tag or custom meta data filter triggers a second, unfiltered count.
			var hasOtherFilters = (customMetaDataFilters?.Any() ?? false) || (tagFilterIds?.Any() ?? false);
			var unfilteredNumberOfItemsForEntity = hasOtherFilters
				? this._mapManager.CountAll(effectiveIncludeDeleted)
				: this.UnfilteredCount(effectiveIncludeDeleted, filter, numberOfItemsForEntity);

			// Stays empty when the requested page is out of range, so the response is a 200 with
			// no items rather than an error.
			IEnumerable<Mapify> items = new List<Mapify>();

			if (ValidationHelper.ValidPaginationGetAll(numberOfItemsForEntity, numberOfItems, page))
			{
				items = this._mapManager.GetAll(effectiveIncludeDeleted, numberOfItems, page, filter, orderBy, customMetaDataFilters, tagFilterIds);
			}

			// The pagination carries the filtered total with the requested page and size, while
			// the header carries the unfiltered count. For example, with 40 maps and 12 matching
			// "abc", requesting page 2 of size 10 reports 12 in the pagination and 40 in the
			// header.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, items.ToList(), new Pagination(numberOfItemsForEntity, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItemsForEntity.ToString() } });

			return Ok(apiCollection);
		}
		catch (Exception exception)
		{
			// Any failure while parsing, counting or fetching ends here: a 500 whose collection
			// holds the exception, plus a structured log entry with the request URI.
			var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get maps", exception);

			this._logger.LogError(exception, "Uri: '{Maps_List_RequestUri}', {Maps_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Gets Map by id.
	/// </summary>
	/// <param name="id"></param>
	/// <returns>Map object.</returns>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Mapify))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}")]
	[ActionName("GetById")]
	[HttpGet]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_A}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> Get(int id)
	{
		try
		{
			// Only a null result counts as not found; no deleted-state filter is applied in the
			// controller itself.
			var item = this._mapManager.GetById(id);

			if (item == null)
			{
				// The 404 message repeats the requested id so the client can see which lookup
				// failed.
				var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided map id '{id}' does not match with any of the existing maps.");

				return NotFound(apiCollection);
			}
			else
			{
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, item);

				return Ok(apiCollection);
			}
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get map by id", exception);

			this._logger.LogError(exception, "Uri: '{Maps_GetById_RequestUri}', {Maps_GetById_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Gets Map by name.
	/// </summary>
	/// <param name="name"></param>
	/// <returns>Map object.</returns>
	[HttpGet("GetByName/{name}")]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Mapify))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_A}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> GetByName(string name)
	{
		try
		{
			// The name comes from the route segment as given. Any trimming or case handling is
			// left to the manager, which also receives false as its second argument.
			var item = this._mapManager.GetByName(name, false);

			if (item == null)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided map name '{name}' does not match with any of the existing maps.");

				return NotFound(apiCollection);
			}
			else
			{
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, item);

				return Ok(apiCollection);
			}
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get map by name", exception);

			this._logger.LogError(exception, "Uri: '{Maps_GetByName_RequestUri}', {Maps_GetByName_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Adds a Map object.
	/// </summary>
	/// <param name="data"></param>
	/// <returns></returns>
	[ProducesResponseType(StatusCodes.Status201Created, Type = typeof(Mapify))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("")]
	[ActionName("Add")]
	[HttpPost]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_C}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> Add(Mapify data)
	{
		try
		{
			// Validation errors are gathered first, and the name and licence checks append to the
			// same list, so every problem comes back together in one 400.
			var validationErrors = ValidationHelper.ValidateItem(data);

			// Runs even if validation already failed, so a request with both a bad field and a
			// taken name reports both.
			if (!this._mapManager.IsNameAvailable(data.Name))
			{
				validationErrors.Add(new Error() { Title = "Map name", Message = "The map name is already in use" });
			}

			// The licence check compares against the total count including deleted maps.
			// Soft-deleted maps therefore still block creation when the cap is reached.
			this.AddLimitError(validationErrors);

			if (validationErrors.Count > 0)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", validationErrors);

				return BadRequest(apiCollection);
			}

			// Any MapId sent by the client is discarded before saving; Edit is the only path here
			// that sets an id explicitly.
			data.MapId = null;

			// Each write gets a fresh sequential GUID, which is passed to the manager as the
			// correlation id for this save.
			var correlationId = SequentialGuid.NewSequentialGuid();
			var newItem = this._mapManager.Save(data, correlationId);

			var okApiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, newItem);

			// The 201 points its Location at the Href of the collection built for the saved map,
			// not at the request URI.
			return Created(okApiCollection.Collection!.Href, okApiCollection);
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not add the map", exception);

			this._logger.LogError(exception, "Uri: '{Maps_Add_RequestUri}', {Maps_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Returns a limit-reached message for Mapify views when the product key caps them and
	/// <see cref="MapManager.CountAll"/> already reaches the limit; otherwise null.
	/// </summary>
	private string? LimitReachedMessage()
	{
		// A null limit means the product key sets no cap on Mapify views, and no message is
		// produced.
		int? limit = this._productKeyService.GetLimit("Mapify");

		// Counts with includeDeleted true, so deleted maps still use licence slots. For example, a
		// limit of 10 with 8 live and 2 deleted maps gives 10 >= 10, so creation is refused.
		if (limit.HasValue && this._mapManager.CountAll(true) >= limit.Value)
		{
			return $"The Mapify limit has been reached: the license allows {limit.Value} saved Map views.";
		}

		return null;
	}

	/// <summary>
	/// Adds a limit error (when over the product-key limit) to the input validation errors.
	/// </summary>
	private void AddLimitError(List<Error> inputErrors)
	{
		// Appends to the caller's list in place, so the limit error always comes after any
		// validation and name errors already collected.
		string? limitReachedMessage = this.LimitReachedMessage();

		if (limitReachedMessage != null)
		{
			inputErrors.Add(new Error() { Title = "Mapify Limit", Message = limitReachedMessage });
		}
	}

	/// <summary>
	/// Duplicates a Map (with its relations) under a new name.
	/// </summary>
	/// <param name="id">The Map id to duplicate.</param>
	/// <param name="data">The new Map name.</param>
	/// <returns>The duplicated Map object.</returns>
	[ProducesResponseType(StatusCodes.Status201Created, Type = typeof(Mapify))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}/Duplicate")]
	[HttpPost]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_C}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> Duplicate(int id, ItemName data)
	{
		try
		{
			// Uses the same validation, name and licence checks as Add. They run before the source
			// map is looked up, so an invalid request for an unknown id answers 400, not 404.
			var validationErrors = ValidationHelper.ValidateItem(data);

			if (!this._mapManager.IsNameAvailable(data.Name))
			{
				validationErrors.Add(new Error() { Title = "Map name", Message = "The map name is already in use" });
			}

			this.AddLimitError(validationErrors);

			if (validationErrors.Count > 0)
			{
				var badRequestApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", validationErrors);

				return BadRequest(badRequestApiCollection);
			}

			// Only a request that passed every input check reaches this lookup; an unknown id then
			// answers 404.
			if (this._mapManager.GetById(id) == null)
			{
				var notFoundApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided map id '{id}' does not match with any of the existing maps.");

				return NotFound(notFoundApiCollection);
			}

			// The manager returns the new copy, so both the 201 body and its Location describe the
			// copy rather than the source map.
			Mapify duplicatedItem = this._mapManager.Duplicate(id, data.Name!, SequentialGuid.NewSequentialGuid());

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, duplicatedItem);

			return Created(apiCollection.Collection!.Href, apiCollection);
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not duplicate the map", exception);

			this._logger.LogError(exception, "Uri: '{Maps_Duplicate_RequestUri}', {Maps_Duplicate_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Edits a Map.
	/// </summary>
	/// <param name="data"></param>
	/// <param name="id"></param>
	/// <returns></returns>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Mapify))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}")]
	[HttpPut]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_M}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> Edit(int id, Mapify data)
	{
		try
		{
			// Existence is checked before anything else, so an unknown id gets a 404 even when the
			// body is also invalid.
			var existingItem = this._mapManager.GetById(id);

			if (existingItem == null)
			{
				var apiCollectionWhenNotFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided map id '{id}' does not match with any of the existing maps.");

				return NotFound(apiCollectionWhenNotFound);
			}

			var validationErrors = ValidationHelper.ValidateItem(data);

			// Edit is the only action here that checks required custom meta data; Add and
			// Duplicate do not call this helper.
			ValidationHelper.ValidateRequiredCustomMetaDatas(this._customMetaDataManager, data, validationErrors);

			// The comparison ignores case, so renaming "Sales" to "SALES" skips the availability
			// check and cannot clash with the map's own name.
			if (!string.Equals(existingItem.Name, data.Name, StringComparison.OrdinalIgnoreCase))
			{
				if (!this._mapManager.IsNameAvailable(data.Name))
				{
					validationErrors.Add(new Error() { Title = "Map name", Message = "The map name is already in use" });
				}
			}

			// There is no licence check on this path, because editing changes an existing map
			// rather than adding one.
			if (validationErrors.Count > 0)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", validationErrors);

				return BadRequest(apiCollection);
			}

			// The route id overwrites any MapId in the body, so the body cannot point the save at
			// a different map.
			data.MapId = id;
			var newItem = this._mapManager.Save(data, SequentialGuid.NewSequentialGuid());

			var apiCollectionOk = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, newItem);

			return Ok(apiCollectionOk);
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not edit the map", exception);

			this._logger.LogError(exception, "Uri: '{Maps_Edit_RequestUri}', {Maps_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Restore a Map object
	/// </summary>
	/// <param name="id">Map id</param>
	/// <returns>Success or failure message</returns>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}/Restore")]
	[HttpPut]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_M}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> Restore(int id)
	{
		try
		{
			// No licence check is needed: the limit count already includes deleted maps, so
			// restoring one leaves that count unchanged.
			var correlationId = SequentialGuid.NewSequentialGuid();
			this._mapManager.Restore(id, correlationId);

			// The response body is only the action name as text, not the restored map.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, ActionStatus.Restore.ToString());
			return Ok(apiCollection);
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not restore map", exception);

			this._logger.LogError(exception, "Uri: '{Maps_Restore_RequestUri}', {Maps_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Adds, removes or clears tags on Maps in a batch.
	/// </summary>
	/// <param name="request">The tag action plus the Map ids to act on.</param>
	/// <returns>An <see cref="ApiCollection"/> with the batch result.</returns>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ApiCollection))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[Route("Tags/Batch")]
	[HttpPost]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_M}:{Controllers.Repository_Maps}")]
	public Task<ActionResult<ApiCollection>> TagsBatch([FromBody] BulkTagChangeRequestDto request) =>
		this.RunTagChangeBatchAsync(request, nameof(Map), this._logger, TagChangeActions.ForItemType(this._tagManager, ConfigItemTypes.Map), nameof(this.TagsBatch));

	/// <summary>
	/// Deletes Maps in a batch.
	/// </summary>
	/// <param name="request">The Map ids to delete.</param>
	/// <returns>An <see cref="ApiCollection"/> with the batch result.</returns>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ApiCollection))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[Route("Delete/Batch")]
	[HttpPost]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_M}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> DeleteBatch([FromBody] IdListRequestDto request) =>
		this.RunBatch(request, nameof(Map), this._logger, ActionStatus.Delete, this._mapManager.Delete, null, nameof(this.DeleteBatch));

	/// <summary>
	/// Restores Maps in a batch.
	/// </summary>
	/// <param name="request">The Map ids to restore.</param>
	/// <returns>An <see cref="ApiCollection"/> with the batch result.</returns>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(ApiCollection))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[Route("Restore/Batch")]
	[HttpPost]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_M}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> RestoreBatch([FromBody] IdListRequestDto request) =>
		this.RunBatch(request, nameof(Map), this._logger, ActionStatus.Restore, this._mapManager.Restore, null, nameof(this.RestoreBatch));

	/// <summary>
	/// Delete a Map object
	/// </summary>
	/// <param name="id">Map id</param>
	/// <returns>Success or failure message</returns>
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("{id:int}")]
	[HttpDelete]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_M}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> Delete(int id)
	{
		// Deleting does not free a licence slot, because the limit count includes deleted maps.
		var correlationId = SequentialGuid.NewSequentialGuid();
		this._mapManager.Delete(id, correlationId);

		// Like Restore, the body is the action name as text rather than the map.
		var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, ActionStatus.Delete.ToString());

		return Ok(apiCollection);
	}

	/// <summary>
	/// Checkif Map name is available.
	/// </summary>
	/// <param name="name"></param>
	/// <param name="id"></param>
	/// <returns>True if available otherwise false.</returns>
	[HttpGet]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[Route("IsNameAvailable")]
	[Route("{id:int}/IsNameAvailable")]
	[ActionName("IsNameAvailable")]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_A}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
	{
		try
		{
			// Empty or whitespace-only names are refused with a 400 before the manager is asked.
			if (string.IsNullOrWhiteSpace(name))
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Missing parameter 'name'");

				return BadRequest(apiCollection);
			}
			else
			{
				// The optional id comes from either the "{id}/IsNameAvailable" route or the query,
				// and is passed to the manager together with the name; both route forms share this
				// one action.
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, this._mapManager.IsNameAvailable(name, id));

				return Ok(apiCollection);
			}
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not perform the unique check by map name", exception);

			this._logger.LogError(exception, "Uri: '{Maps_IsNameAvailable_RequestUri}', {Maps_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Get list of Custom Meta Data
	/// </summary>
	/// <returns></returns>
	[ProducesResponseType(StatusCodes.Status201Created, Type = typeof(CustomMetaData))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[ActionName("CustomMetaDatas")]
	[Route("CustomMetaDatas")]
	[HttpGet]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_A}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> CustomMetaDatas()
	{
		try
		{
			// Only custom meta data definitions for the map repository type are returned.
			var customMetaDatas = this._customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Maps);

			// The whole list is returned at once. The total is the list count, and page and size
			// are passed as -1.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, customMetaDatas, new Pagination(customMetaDatas.Count, -1, -1));

			return Ok(apiCollection);
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not load Custom Meta Datas", exception);

			this._logger.LogError(exception, "Uri: '{Maps_CustomMetaDatas_RequestUri}', {Maps_CustomMetaDatas_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Searches Map relations using a saved, server-side Map configuration.
	/// </summary>
	/// <param name="id">The Map id holding the saved search configuration.</param>
	/// <param name="numberOfItems">Page size; defaults to <see cref="SearchMapRelationsParameters.DefaultNumberOfItems"/>.</param>
	/// <param name="page">Page number (1-based).</param>
	[HttpGet("{id:int}/SearchMapRelations")]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<Map>))]
	[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
	[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
	[ActionName("SearchSavedMapRelations")]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_A}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> SearchSavedMapRelations(int id, [FromQuery] int? numberOfItems = null, [FromQuery] int page = 1)
	{
		try
		{
			// The saved map supplies all the search criteria; the request only chooses the paging.
			var savedMap = this._mapManager.GetById(id);

			if (savedMap == null)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided map id '{id}' does not match with any of the existing maps.");

				return NotFound(apiCollection);
			}

			// A missing, zero or negative page size falls back to the default; for example,
			// numberOfItems=0 becomes DefaultNumberOfItems.
			if (numberOfItems is null or <= 0)
			{
				numberOfItems = SearchMapRelationsParameters.DefaultNumberOfItems;
			}

			// Copies the saved map's matching properties onto a fresh parameters object by
			// round-tripping through JSON. Properties with no counterpart are dropped, and later
			// changes to parameters never touch savedMap.
			var parameters = JsonConvert.DeserializeObject<SearchMapRelationsParameters>(JsonConvert.SerializeObject(savedMap))!;
			parameters.NumberOfItems = numberOfItems.Value;
			// A page of 0 or less becomes 1.
			parameters.Page = page > 0 ? page : 1;

			// The permission check runs on the saved criteria, so a saved map whose filter groups
			// use custom meta data is refused with 403 for users who may not read it.
			if (!this.CurrentUserMaySearchWith(parameters))
			{
				return this.CustomMetaDataSearchForbidden();
			}

			// Changes parameters in place. It must run after the permission check and before the
			// search, so the search never receives types or relations outside the user's view.
			this.LimitSearchToVisibleMapTypes(parameters);

			// When pruning removes every type, the search is skipped and an empty page carrying
			// the requested page number is returned.
			if (parameters.SelectedMapTypes.Count == 0)
			{
				var emptyMap = GetEmptyMapResult(parameters.Page);

				return Ok(ApiCollectionHelper.GetOkApiCollection(this.HttpContext, emptyMap, emptyMap.Pagination));
			}

			var map = this._mapManager.SearchMapRelations(parameters);

			return Ok(ApiCollectionHelper.GetOkApiCollection(this.HttpContext, map, map.Pagination));
		}
		catch (Exception exception)
		{
			// A failure is wrapped with the exception as content and sent as a 500; unlike the
			// CRUD actions, nothing is logged here.
			return StatusCode(StatusCodes.Status500InternalServerError, ApiCollectionHelper.GetOkApiCollection(this.HttpContext, exception));
		}
	}

	/// <summary>
	/// Handles new Search.
	/// </summary>
	/// <param name="parameters"></param>
	/// <returns>List of Map object.</returns>
	[HttpPost]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<Map>))]
	[SwaggerRequestExample(typeof(SearchMapRelationsParameters), typeof(SearchMapRelationsParametersExample))]
	[Route("SearchMapRelations")]
	[ActionName("SearchMapRelations")]
	[Authorize(Policy = GallerelRoles.Authenticated)]
	public ActionResult<ApiCollection> SearchMapRelations([FromBody] SearchMapRelationsParameters parameters)
	{
		try
		{
			// A null body throws here, and the catch below turns it into a 500, not a 400.
			ArgumentNullException.ThrowIfNull(parameters, nameof(parameters));

			// Runs the same permission, pruning and empty-result steps as the saved search, but on
			// criteria sent by the client. This endpoint requires only an authenticated user
			// rather than the maps area policy, so these checks decide what the caller sees.
			if (!this.CurrentUserMaySearchWith(parameters))
			{
				return this.CustomMetaDataSearchForbidden();
			}

			this.LimitSearchToVisibleMapTypes(parameters);

			if (parameters.SelectedMapTypes.Count == 0)
			{
				var emptyMap = GetEmptyMapResult(parameters.Page);

				return Ok(ApiCollectionHelper.GetOkApiCollection(this.HttpContext, emptyMap, emptyMap.Pagination));
			}

			// Criteria reach the manager only after pruning, with at least one visible map type
			// left.
			var map = this._mapManager.SearchMapRelations(parameters);

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, map, map.Pagination);

			return Ok(apiCollection);
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, exception);

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	#region MapSearch

	/// <summary>
	/// Example class for new Search API.
	/// </summary>
	public class SearchMapRelationsParametersExample : IExamplesProvider<SearchMapRelationsParameters>
	{
		/// <summary>
		/// Example.
		/// </summary>
		/// <returns></returns>
		public SearchMapRelationsParameters GetExamples()
		{
			// This sample body is shown in the generated API docs. It still goes through the same
			// permission pruning as any real request.
			return new SearchMapRelationsParameters
			{
				SelectedMapTypes = [MapType.Alert, MapType.Endpoint, MapType.Server],
				SelectedRelations = Libraries.DAL.Config.Maps.GetDefaultRelationStructure(false).ToList(),
				FilterGroups = new List<FilterGroup>(),
				IncludeDeleted = false,
				IncludeRelated = true,
				OnlyWithRelations = false,
				SearchDepth = 2,
				AllowBackwardsTraversal = true,
				NumberOfItems = SearchMapRelationsParameters.DefaultNumberOfItems,
				Page = 1
			};
		}
	}

	#endregion MapSearch

	/// <summary>
	/// GetMapStructure
	/// </summary>
	/// <returns></returns>
	[HttpGet]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<(MapType mapType, MapType relatedMapType)>))]
	[Route("GetMapStructure")]
	[ActionName("GetMapStructure")]
	[Authorize(Policy = GallerelRoles.Authenticated)]
	public ActionResult<ApiCollection> GetMapStructure()
	{
		try
		{
			(bool isWindowsAuthentication, bool isActiveDirectoryGroups) = this.GetAuthenticationMode();

			// The four lists are filtered by authentication mode only, not by user permission or
			// licence. Every authenticated user therefore gets the same structure under a given
			// mode.
			var mapTypeStructure = MapTypePermissions.FilterRelationsUsedByAuthentication(this._mapManager.GetAllRelationStructure(), isWindowsAuthentication, isActiveDirectoryGroups);
			var defaultMapTypeStructure = MapTypePermissions.FilterRelationsUsedByAuthentication(this._mapManager.GetDefaultRelationStructure(), isWindowsAuthentication, isActiveDirectoryGroups);
			var allMapTypes = MapTypePermissions.FilterUsedByAuthentication(this._mapManager.GetAllMapTypes(), isWindowsAuthentication, isActiveDirectoryGroups);
			var defaultSelectedMapTypes = MapTypePermissions.FilterUsedByAuthentication(this._mapManager.GetDefaultSelectedMapTypes(), isWindowsAuthentication, isActiveDirectoryGroups);

			// An anonymous object, so the four lists serialize under exactly these property names.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, new
			{
				AllRelations = mapTypeStructure,
				DefaultRelations = defaultMapTypeStructure,
				AllMapTypes = allMapTypes,
				DefaultMapTypes = defaultSelectedMapTypes
			});

			return Ok(apiCollection);
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, exception);

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// GetMapifyFields
	/// </summary>
	/// <returns></returns>
	[HttpGet]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<DisplayField>))]
	[Route("GetMapifyFields")]
	[ActionName("GetMapifyFields")]
	[Authorize(Policy = GallerelRoles.Authenticated)]
	public ActionResult<ApiCollection> GetMapifyFields(int numberOfItems = -1, int page = -1, string filter = "", bool includeCustomMetaData = false)
	{
		try
		{
			// Custom meta data is only included for users allowed to read it.
			includeCustomMetaData = includeCustomMetaData && this.CurrentUserMaySeeCustomMetaData();

			// Counting first lets an empty result skip the fetch entirely; the default page and
			// size of -1 are passed to the manager unchanged.
			int numberOfItemsForEntity = this._mapManager.CountMapifyFields(filter, includeCustomMetaData);
			var fields = numberOfItemsForEntity > 0
				? this._mapManager.GetMapifyFields(numberOfItems, page, filter, includeCustomMetaData)
				: new List<DisplayField>();

			// Starts equal to the filtered count. It is recounted with an empty filter only when a
			// filter is set or when the count equals the requested page size. For example, an
			// empty filter with 50 fields and numberOfItems 50 recounts and gets 50 again.
			int unfilteredNumberOfItemsForEntity = numberOfItemsForEntity;

			if (numberOfItemsForEntity == numberOfItems || !string.IsNullOrWhiteSpace(filter))
			{
				unfilteredNumberOfItemsForEntity = this._mapManager.CountMapifyFields("", includeCustomMetaData);
			}

			// NumberOfItems is the number of fields actually returned, not the requested size, and
			// a page of 0 or -1 is reported as 1.
			var pagination = new Pagination
			{
				NumberOfItems = fields.Count,
				Page = page > 0 ? page : 1,
				TotalNumberOfItemsAvailable = numberOfItemsForEntity
			};

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, fields, pagination, new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItemsForEntity.ToString() } });

			return Ok(apiCollection);
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, exception);

			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Returns map items (Artifacts, Endpoints, Referenced Services) of the selected map types that match the filter.
	/// </summary>
	/// <param name="selectedMapTypes">Selected map types as a JSON array.</param>
	/// <param name="filter">Search filter.</param>
	/// <param name="includeDeleted">Include deleted items.</param>
	[HttpGet]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<DisplayField>))]
	[Route("SearchMapItems")]
	[ActionName("SearchMapItems")]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_A}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> SearchMapItems(int numberOfItems = 25, int page = 1, string filter = "", bool includeDeleted = false, string selectedMapTypes = "")
	{
		try
		{
			// A null result from parsing becomes an empty list; malformed JSON throws and ends in
			// the 500 below.
			var parsedMapTypes = JsonConvert.DeserializeObject<List<MapType>>(selectedMapTypes) ?? new List<MapType>();
			// Types the user may not see, that are unlicensed, or that are unused under the
			// current authentication mode are removed before the manager is asked.
			var filteredMapTypes = this.FilterVisibleMapTypes(parsedMapTypes);
			var mapItems = new List<MapObject>();
			int totalNumberOfItemsAvailable = 0;
			int unfilteredNumberOfItemsAvailable = 0;

			// With no types left, no search runs and both totals stay 0, giving an empty 200.
			if (filteredMapTypes.Count > 0)
			{
				mapItems = this._mapManager.SearchMapItems(out totalNumberOfItemsAvailable, out unfilteredNumberOfItemsAvailable, numberOfItems, page, filter, includeDeleted, filteredMapTypes);
			}

			var pagination = new Pagination
			{
				NumberOfItems = Math.Min(numberOfItems == -1 ? int.MaxValue : numberOfItems, totalNumberOfItemsAvailable),
				Page = page == -1 ? 1 : page,
				TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable
			};

			// The unfiltered total comes from the manager through the out parameter and is sent as
			// a header, the same way the listing does it.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, mapItems, pagination, new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItemsAvailable.ToString() } });

			return Ok(apiCollection);
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, exception);
			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	/// <summary>
	/// Returns map items (Artifacts, Endpoints, Referenced Services) for explicitly selected items.
	/// </summary>
	/// <param name="mapItems">Selected items as JSON: array of [numeric ConfigItemStateId, MapType] tuples.</param>
	[HttpGet]
	[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<DisplayField>))]
	[Route("GetMapItems")]
	[ActionName("GetMapItems")]
	[Authorize(Policy = $"{GallerelRoles.Administrator} | {Areas.Repository_A}:{Controllers.Repository_Maps}")]
	public ActionResult<ApiCollection> GetMapItems(string mapItems = "")
	{
		try
		{
			// Parsed into (configItemStateId, mapType) value tuples; a null result becomes an
			// empty list.
			var parsedItems = JsonConvert.DeserializeObject<List<(int configItemStateId, MapType mapType)>>(mapItems) ?? new List<(int configItemStateId, MapType mapType)>();
			// Visibility is decided once for the requested types, then each item is kept or
			// dropped by its type alone.
			var visibleMapTypes = this.FilterVisibleMapTypes(parsedItems.Select(item => item.mapType)).ToHashSet();
			var items = this._mapManager.GetMapItems(parsedItems.Where(item => visibleMapTypes.Contains(item.mapType)).ToList());

			// Reported as one unpaged page whose size and total both equal the number of items
			// returned after filtering.
			var pagination = new Pagination
			{
				NumberOfItems = items.Count,
				Page = 1,
				TotalNumberOfItemsAvailable = items.Count
			};

			// Returns only the visible items; hidden ones are dropped without any error.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, items, pagination);
			return Ok(apiCollection);
		}
		catch (Exception exception)
		{
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, exception);
			return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
		}
	}

	#region helpers

	/// <summary>
	/// Unfiltered total number of maps; counted separately only when a filter is applied.
	/// </summary>
	private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfMaps)
	{
		if (string.IsNullOrWhiteSpace(filter))
		{
			// Without a text filter, the total already given is reused, which saves a second
			// count.
			return totalNumberOfMaps;
		}

		// Counts using only the deleted flag, with no text, custom meta data or tag filters.
		return this._mapManager.CountAll(includeDeleted);
	}

	/// <summary>
	/// Gets the current user's map permission state and administrator flag.
	/// </summary>
	private (List<Permission> permissions, bool isAdministrator) GetCurrentUserPermissionContext()
	=> (this._scopedSettings.Settings?.UserPermissions ?? [], this._userService.CurrentUserIsAdministrator());

	/// <summary>
	/// Determines whether the current user may see Custom Meta Data.
	/// </summary>
	private bool CurrentUserMaySeeCustomMetaData()
	{
		(List<Permission> permissions, bool isAdministrator) = this.GetCurrentUserPermissionContext();

		// Permissions and the administrator flag are read fresh on every call; nothing is cached
		// in the controller.
		return MapTypePermissions.CanReadCustomMetaData(permissions, isAdministrator);
	}

	/// <summary>
	/// Determines whether the current user may search with the map filter criteria (filter groups
	/// can span any map type) - must be checked before the criteria reach the search engine.
	/// </summary>
	private bool CurrentUserMaySearchWith(ISearchMapRelationsParameters parameters)
	{
		(List<Permission> permissions, bool isAdministrator) = this.GetCurrentUserPermissionContext();

		// Only the filter groups are examined here; selected types and relations are pruned
		// afterwards by LimitSearchToVisibleMapTypes.
		return MapTypePermissions.CanSearchWith(parameters.FilterGroups, permissions, isAdministrator);
	}

	/// <summary>
	/// The 403 response for a map search that uses Custom Meta Data the current user may not see.
	/// </summary>
	private ObjectResult CustomMetaDataSearchForbidden()
		=> StatusCode(StatusCodes.Status403Forbidden, ApiCollectionHelper.GetApiCollection(StatusCodes.Status403Forbidden, "Forbidden. This search uses Custom Metadata, which you do not have access to."));

	/// <summary>
	/// Determines the current authentication mode (Windows auth / active directory group
	/// system parameter).
	/// </summary>
	private (bool isWindowsAuthentication, bool isActiveDirectoryGroups) GetAuthenticationMode()
	{
		// Any authentication type other than Windows counts as non-Windows here.
		var isWindowsAuthentication = this._userAccessHelper.GetAuthenticationType() == GallerelAuthenticationType.Windows;

		// The group flag can be true only under Windows authentication; otherwise the
		// short-circuit && means the parameter is never read.
		return (isWindowsAuthentication, isWindowsAuthentication && this._userAccessHelper.UseActiveDirectoryGroupSystemParameterKey());
	}

	/// <summary>
	/// Limits map types to those the current user may see.
	/// </summary>
	private List<MapType> FilterVisibleMapTypes(IEnumerable<MapType> mapTypes)
	{
		(List<Permission> permissions, bool isAdministrator) = this.GetCurrentUserPermissionContext();

		(bool isWindowsAuthentication, bool isActiveDirectoryGroups) = this.GetAuthenticationMode();

		// Permission gate first, then the authentication policy.
		var viewableTypes = MapTypePermissions.FilterVisibleInMap(mapTypes, permissions, isAdministrator, this.GetLicensedFeatures());

		// Licence features are resolved again on each call, so every visibility check reads the
		// product key anew.
		return MapTypePermissions.FilterUsedByAuthentication(viewableTypes, isWindowsAuthentication, isActiveDirectoryGroups);
	}

	/// <summary>
	/// Rewrites the search criteria - selected map types and the bound relations between them - so nothing
	/// outside the current user's viewable set participates.
	/// </summary>
	private void LimitSearchToVisibleMapTypes(ISearchMapRelationsParameters parameters)
	{
		(List<Permission> permissions, bool isAdministrator) = this.GetCurrentUserPermissionContext();

		(bool isWindowsAuthentication, bool isActiveDirectoryGroups) = this.GetAuthenticationMode();

		// Permission gate first, then the authentication policy.
		var viewableTypes = MapTypePermissions.FilterVisibleInMap(parameters.SelectedMapTypes, permissions, isAdministrator, this.GetLicensedFeatures());
		// Relations are filtered by permission only; unlike map types, no licence features are
		// passed here.
		var viewableRelations = MapTypePermissions.FilterRelationsVisibleInMap(parameters.SelectedRelations, permissions, isAdministrator);

		// Overwrites the caller's lists, so the original selection is lost once this returns.
		parameters.SelectedMapTypes = MapTypePermissions.FilterUsedByAuthentication(viewableTypes, isWindowsAuthentication, isActiveDirectoryGroups);
		parameters.SelectedRelations = MapTypePermissions.FilterRelationsUsedByAuthentication(viewableRelations, isWindowsAuthentication, isActiveDirectoryGroups);
	}

	/// <summary>
	/// Creates an empty map result used when no visible map types are selected.
	/// </summary>
	private static Map GetEmptyMapResult(int page)
	{
		// A page of 0 or less becomes 1, the same clamp the searches apply. With both counts at 0,
		// clients still get a well-formed empty page.
		return new Map
		{
			MapObjects = new List<MapObject>(),
			MapRelations = new List<MapRelation>(),
			Pagination = new()
			{
				NumberOfItems = 0,
				Page = page > 0 ? page : 1,
				TotalNumberOfItemsAvailable = 0
			}
		};
	}

	#endregion helpers
}
