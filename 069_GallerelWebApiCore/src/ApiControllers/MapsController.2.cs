/*
 * Serves the api/Maps HTTP endpoints. These list, read, create, duplicate, edit, restore and
 * delete maps through MapManager, and search map relations, map items and field metadata. Most
 * actions run their work inside try/catch and answer a failure with a 500 ApiCollection. The
 * search and item actions first narrow the requested map types with FilterVisibleInMap, using the
 * caller's permissions, an administrator flag and the licensed product features. The helpers at
 * the end of the class gather those inputs. When no map type survives, an action returns an empty
 * page without calling the manager's search.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Services;

using Swashbuckle.AspNetCore.Filters;

using Mapify = Gallerel.Libraries.Model.Config.Mapify;
using MapsDAL = Gallerel.Libraries.DAL.Config.Maps;

#pragma warning disable CS1591

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// Each action carries its own policy string. Reads use the Repository_A variant, Add and
	/// Duplicate use Repository_C, and Edit, Restore and Delete use Repository_M, each combined
	/// with Administrator.
	/// </summary>
	[ApiController]
	[Route("api/Maps")]
	public class MapsController(ILogger<MapsController> logger, MapManager mapManager, CustomMetaDataManager customMetaDataManager, ScopedSettings scopedSettings, UserService userService, CustomMetaDataService customMetaDataService, ProductKeyService productKeyService) : ControllerBase
	{
		/// <summary>
		/// These fields hold the primary-constructor dependencies. They are readonly, so they keep
		/// the instances the container supplied for this request's controller.
		/// </summary>
		private readonly ILogger<MapsController> _logger = logger;
		private readonly MapManager _mapManager = mapManager;
		private readonly CustomMetaDataManager _customMetaDataManager = customMetaDataManager;
		private readonly ScopedSettings _scopedSettings = scopedSettings;
		private readonly UserService _userService = userService;
		private readonly CustomMetaDataService _customMetaDataService = customMetaDataService;
		private readonly ProductKeyService _productKeyService = productKeyService;

		/// <summary>
		/// Builds the set of licensed feature names from the keys of the current product key's
		/// data. Both a null Data and any exception give an empty set, so map-type filtering
		/// carries on with no licensed features instead of failing the request. The warning log is
		/// the only trace of a failed lookup.
		/// </summary>
		private ISet<string> GetLicensedFeatures()
		{
			try
			{
				var product = _productKeyService.GetProductKey().Data;

				// The set compares case-insensitively, so "Maps" and "maps" count as the same
				// feature when FilterVisibleInMap checks membership.
				return product is null
					? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
					: new HashSet<string>(product.Keys, StringComparer.OrdinalIgnoreCase);
			}
			catch (Exception ex)
			{
				_logger.LogWarning(ex, "Failed to resolve licensed product features; treating all licensed map types as unlicensed.");

				return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// Counts the maps that match the text and custom metadata filters, then fetches one page
		/// of them only if the pagination helper accepts it. The response is 200 either way, with
		/// pagination built from the filtered total. An unfiltered count goes out in a response
		/// header.
		/// </summary>
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<Mapify>))]
		[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
		[Route("")]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Maps")]
		public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null, string customMetaDataFiltersJson = null)
		{
			try
			{
				// The custom metadata filters arrive as a JSON string and are parsed by the
				// service. A parse failure throws into the catch below and becomes a 500.
				List<CustomMetaDataFilter> customMetaDataFilters = _customMetaDataService.GetCustomMetaDataFiltersFromString(customMetaDataFiltersJson);

				// A missing includeDeleted is treated as false.
				bool _includeDeleted = includeDeleted != null && (bool)includeDeleted;

				int totalNumberOfMaps = _mapManager.CountAll(_includeDeleted, filter, customMetaDataFilters);

				// When the filter text is blank, this reuses the count already taken, which still
				// reflects any custom metadata filters. Otherwise it counts again with no text and
				// no metadata filters.
				int unfilteredNumberOfMaps = UnfilteredCount(_includeDeleted, filter, totalNumberOfMaps);

				IEnumerable<Mapify> items = [];

				// If the helper rejects the requested page for this total, for example page 5 of
				// 25 items when only 30 maps exist, items stays empty. The pagination still
				// reports the real total.
				if (ValidationHelper.ValidPaginationGetAll(totalNumberOfMaps, numberOfItems, page))
				{
					items = _mapManager.GetAll(_includeDeleted, numberOfItems, page, filter, orderBy, customMetaDataFilters);
				}

				// The extra header pairs the filtered total with the unfiltered count, so a client
				// can show, for example, 10 matches out of 40 maps.
				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, [.. items], new Pagination(totalNumberOfMaps, page, numberOfItems), new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfMaps.ToString() } });

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get maps", ex);

				_logger.LogError(ex, "Uri: '{Maps_List_RequestUri}', {Maps_List_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Reads one map by its numeric id. A null result from the manager becomes a 404 whose
		/// message echoes the id.
		/// </summary>
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Mapify))]
		[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
		[Route("{id:int}")]
		[ActionName("GetById")]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Maps")]
		public ActionResult<ApiCollection> Get(int id)
		{
			try
			{
				Mapify mapify = _mapManager.GetById(id);
				if (mapify is null)
				{
					ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, string.Format("The provided map id '{0}' does not match with any of the existing maps.", id));

					return NotFound(errorApiCollection);
				}

				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, mapify);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get map by id", ex);

				_logger.LogError(ex, "Uri: '{Maps_GetById_RequestUri}', {Maps_GetById_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Reads one map by the name in the route, passing false as the manager's second argument.
		/// A null result becomes a 404 that echoes the name.
		/// </summary>
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Mapify))]
		[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
		[HttpGet("GetByName/{name}")]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Maps")]
		public ActionResult<ApiCollection> GetByName(string name)
		{
			try
			{
				Mapify mapify = _mapManager.GetByName(name, false);
				if (mapify is null)
				{
					ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, string.Format("The provided map name '{0}' does not match with any of the existing maps.", name));

					return NotFound(errorApiCollection);
				}

				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, mapify);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get map by name", ex);

				_logger.LogError(ex, "Uri: '{Maps_GetByName_RequestUri}', {Maps_GetByName_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Creates a map. Validation errors from ValidateItem and a name clash are gathered into
		/// one list, so a single 400 reports all of them together. The save happens only when the
		/// list is empty.
		/// </summary>
		[ProducesResponseType(StatusCodes.Status201Created, Type = typeof(Mapify))]
		[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
		[Route("")]
		[ActionName(nameof(Add))]
		[HttpPost]
		[Authorize(Policy = "Administrator | Repository_C:Repository_Maps")]
		public ActionResult<ApiCollection> Add(Mapify data)
		{
			try
			{
				List<Error> errors = ValidationHelper.ValidateItem(data);
				if (!_mapManager.IsNameAvailable(data.Name))
				{
					errors.Add(new Error() { Title = "Map name", Message = "The map name is already in use" });
				}

				if (errors.Count > 0)
				{
					ApiCollection apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", errors);

					return BadRequest(apiCollectionError);
				}

				// Clearing MapId means any id sent in the body is not passed to Save.
				data.MapId = null;

				// Each write action makes a fresh sequential guid and hands it to the manager as
				// the activity tracking id for that one operation.
				SequentialGuid activityTrackingId = SequentialGuid.NewSequentialGuid();
				Mapify mapify = _mapManager.Save(data, activityTrackingId);

				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, mapify);

				// The Location of the 201 response is the href the collection helper built for
				// this request.
				return Created(apiCollection.Collection.Href, apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not add the map", ex);

				_logger.LogError(ex, "Uri: '{Maps_Add_RequestUri}', {Maps_Add_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Copies an existing map under a new name. The name is validated before the source map is
		/// looked up, so a bad name together with an unknown id yields 400, not 404. Only once both
		/// checks pass does the manager's Duplicate run.
		/// </summary>
		[ProducesResponseType(StatusCodes.Status201Created, Type = typeof(Mapify))]
		[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
		[Route("{id:int}/Duplicate")]
		[HttpPost]
		[Authorize(Policy = "Administrator | Repository_C:Repository_Maps")]
		public ActionResult<ApiCollection> Duplicate(int id, ItemName data)
		{
			try
			{
				List<Error> errors = ValidationHelper.ValidateItem(data);
				if (!_mapManager.IsNameAvailable(data.Name))
				{
					errors.Add(new Error() { Title = "Map name", Message = "The map name is already in use" });
				}

				if (errors.Count > 0)
				{
					ApiCollection apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", errors);

					return BadRequest(apiCollectionError);
				}

				Mapify existingMapify = _mapManager.GetById(id);

				if (existingMapify is null)
				{
					ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, string.Format("The provided map id '{0}' does not match with any of the existing maps.", id));

					return NotFound(errorApiCollection);
				}

				SequentialGuid activityTrackingId = SequentialGuid.NewSequentialGuid();
				Mapify mapify = _mapManager.Duplicate(id, data.Name, activityTrackingId);

				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, mapify);

				return Created(apiCollection.Collection.Href, apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not duplicate the map", ex);

				_logger.LogError(ex, "Uri: '{Maps_Duplicate_RequestUri}', {Maps_Duplicate_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Replaces a stored map. The existence check comes first, so an unknown id returns 404
		/// before any validation.
		/// </summary>
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Mapify))]
		[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpPut]
		[Authorize(Policy = "Administrator | Repository_M:Repository_Maps")]
		public ActionResult<ApiCollection> Edit(int id, Mapify data)
		{
			try
			{
				Mapify existingMapify = _mapManager.GetById(id);

				if (existingMapify is null)
				{
					ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, string.Format("The provided map id '{0}' does not match with any of the existing maps.", id));

					return NotFound(errorApiCollection);
				}

				List<Error> errors = ValidationHelper.ValidateItem(data);
				// Name uniqueness is checked only when the name really changes, ignoring case.
				// Renaming "Core" to "core" skips the check, so the map is not flagged as clashing
				// with itself.
				if (!string.Equals(existingMapify.Name, data.Name, StringComparison.OrdinalIgnoreCase))
				{
					if (!_mapManager.IsNameAvailable(data.Name))
					{
						errors.Add(new Error() { Title = "Map name", Message = "The map name is already in use" });
					}
				}

				if (errors.Count > 0)
				{
					ApiCollection apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", errors);

					return BadRequest(apiCollectionError);
				}

				// The route id overwrites whatever MapId the body carried, so Save always targets
				// the map that was just found.
				data.MapId = id;

				Mapify mapify = _mapManager.Save(data, SequentialGuid.NewSequentialGuid());

				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, mapify);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not edit the map", ex);

				_logger.LogError(ex, "Uri: '{Maps_Edit_RequestUri}', {Maps_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Asks the manager to restore the map without looking it up first. It answers with the
		/// Restored status name, and any exception from the manager becomes a 500.
		/// </summary>
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
		[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
		[Route("{id:int}/Restore")]
		[HttpPut]
		[Authorize(Policy = "Administrator | Repository_M:Repository_Maps")]
		public ActionResult<ApiCollection> Restore(int id)
		{
			try
			{
				_mapManager.Restore(id, SequentialGuid.NewSequentialGuid());

				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Restored.ToString());

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not restore map", ex);

				_logger.LogError(ex, "Uri: '{Maps_Restore_RequestUri}', {Maps_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Asks the manager to delete the map and answers 200 with the Deleted status name. No
		/// existence check is made first.
		/// </summary>
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
		[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpDelete]
		[Authorize(Policy = "Administrator | Repository_M:Repository_Maps")]
		public ActionResult<ApiCollection> Delete(int id)
		{
			_mapManager.Delete(id, SequentialGuid.NewSequentialGuid());

			ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());

			return Ok(apiCollection);
		}

		/// <summary>
		/// Reachable with or without an id segment, and the optional id is passed to the manager
		/// together with the name. A null, empty or whitespace name is rejected with 400 before the
		/// manager is asked.
		/// </summary>
		[HttpGet]
		[Route("IsNameAvailable")]
		[Route("{id:int}/IsNameAvailable")]
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(bool))]
		[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status400BadRequest, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
		[ActionName(nameof(IsNameAvailable))]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Maps")]
		public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(name))
				{
					ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Missing parameter 'name'");

					return BadRequest(errorApiCollection);
				}

				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, _mapManager.IsNameAvailable(name, id));

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not perform the unique check by map name", ex);

				_logger.LogError(ex, "Uri: '{Maps_IsNameAvailable_RequestUri}', {Maps_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Returns every custom metadata entry registered for the Maps repository type. The
		/// pagination total is set to the list's count, and -1 is passed for both page and size.
		/// </summary>
		[ActionName(nameof(CustomMetaDatas))]
		[ProducesResponseType(StatusCodes.Status201Created, Type = typeof(CustomMetaData))]
		[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
		[Route("CustomMetaDatas")]
		[HttpGet]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Maps")]
		public ActionResult<ApiCollection> CustomMetaDatas()
		{
			try
			{
				List<CustomMetaData> customMetaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Maps);

				int totalNumberOfMappings = customMetaDatas.Count;
				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaDatas, new Pagination(totalNumberOfMappings, -1, -1));

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not load Custom Meta Datas", ex);

				_logger.LogError(ex, "Uri: '{Maps_CustomMetaDatas_RequestUri}', {Maps_CustomMetaDatas_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Runs a relation search using the settings stored on a saved map. Paging comes from the
		/// query string, and the map types are narrowed to those the caller may see. Example:
		/// numberOfItems 0 and page -3 become the default page size and page 1.
		/// </summary>
		[ActionName(nameof(SearchSavedMapRelations))]
		[HttpGet("{id:int}/SearchMapRelations")]
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<Map>))]
		[ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Error))]
		[ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Error))]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Maps")]
		public ActionResult<ApiCollection> SearchSavedMapRelations(int id, [FromQuery] int? numberOfItems = null, [FromQuery] int page = 1)
		{
			try
			{
				Mapify mapify = _mapManager.GetById(id);

				if (mapify is null)
				{
					ApiCollection errorApiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, string.Format("The provided map id '{0}' does not match with any of the existing maps.", id));

					return NotFound(errorApiCollection);
				}

				if (numberOfItems is null or <= 0)
				{
					numberOfItems = SearchMapRelationsParameters.DefaultNumberOfItems;
				}

				// The JSON round trip copies every Mapify property whose name matches a
				// SearchMapRelationsParameters property. This turns the saved map into search
				// parameters without mapping each field by hand.
				SearchMapRelationsParameters parameters =
					JsonConvert.DeserializeObject<SearchMapRelationsParameters>(JsonConvert.SerializeObject(mapify));

				parameters.NumberOfItems = numberOfItems.Value;
				parameters.Page = page > 0 ? page : 1;

				(List<Permission> userPermissions, bool currentUserIsAdministrator) = GetCurrentUserPermissionContext();

				// Unauthorized or unlicensed map types are removed before the search. The filtered
				// list replaces the one taken from the saved map.
				parameters.SelectedMapTypes = MapTypePermissions.FilterVisibleInMap(
					parameters.SelectedMapTypes,
					userPermissions,
					currentUserIsAdministrator,
					GetLicensedFeatures());

				// With no visible types left, the search is skipped and an empty map is returned
				// on the normalized page.
				if (parameters.SelectedMapTypes.Count == 0)
				{
					Map emptyMap = GetEmptyMapResult(parameters.Page);

					ApiCollection emptyApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, emptyMap, emptyMap.Pagination);

					return Ok(emptyApiCollection);
				}

				Map map = _mapManager.SearchMapRelations(parameters);

				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, map, map.Pagination);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				// The exception object goes to the OK collection helper while the response status
				// is set to 500. This catch writes no log entry.
				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ex);

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Runs a relation search from parameters in the request body. It applies the same map-type
		/// visibility filtering and empty-result shortcut as the saved-map variant. Unlike that
		/// variant, it passes NumberOfItems and Page from the body on unchanged.
		/// </summary>
		[ActionName(nameof(SearchMapRelations))]
		[HttpPost]
		[Route("SearchMapRelations")]
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<Map>))]
		[SwaggerRequestExample(typeof(SearchMapRelationsParameters), typeof(SearchMapRelationsParametersExample))]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Maps")]
		public ActionResult<ApiCollection> SearchMapRelations([FromBody] SearchMapRelationsParameters parameters)
		{
			try
			{
				// A missing body throws here, and the catch turns it into a 500 response.
				ArgumentNullException.ThrowIfNull(parameters);

				(List<Permission> userPermissions, bool currentUserIsAdministrator) = GetCurrentUserPermissionContext();

				parameters.SelectedMapTypes = MapTypePermissions.FilterVisibleInMap(
					parameters.SelectedMapTypes,
					userPermissions,
					currentUserIsAdministrator,
					GetLicensedFeatures());

				if (parameters.SelectedMapTypes.Count == 0)
				{
					Map emptyMap = GetEmptyMapResult(parameters.Page);

					ApiCollection emptyApiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, emptyMap, emptyMap.Pagination);

					return Ok(emptyApiCollection);
				}

				Map map = _mapManager.SearchMapRelations(parameters);

				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, map, map.Pagination);

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ex);

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Returns one object with four properties: all relation structures, the default relation
		/// structure, all map types and the default selected map types. Each comes straight from
		/// the manager, and none of them is filtered by permissions here.
		/// </summary>
		[ActionName(nameof(GetMapStructure))]
		[HttpGet]
		[Route("GetMapStructure")]
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<(MapType, MapType)>))]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Maps")]
		public ActionResult<ApiCollection> GetMapStructure()
		{
			try
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, new
				{
					MapStructure = _mapManager.GetAllRelationStructure(),
					DefaultMapStructure = _mapManager.GetDefaultRelationStructure(),
					MapTypes = _mapManager.GetAllMapTypes(),
					DefaultSelectedMapTypes = _mapManager.GetDefaultSelectedMapTypes()
				});

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ex);

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Lists map fields that match the filter text. The value -1 for numberOfItems or page is
		/// the default. In the response, -1 for numberOfItems is read as no limit, and -1 for page
		/// is reported as page 1.
		/// </summary>
		[ActionName(nameof(GetMapifyFields))]
		[HttpGet]
		[Route("GetMapifyFields")]
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<DisplayField>))]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Maps")]
		public ActionResult<ApiCollection> GetMapifyFields(int numberOfItems = -1, int page = -1, string filter = "")
		{
			try
			{
				int unfilteredCount = _mapManager.CountMapifyFields(filter);

				// The page is fetched only when the filtered count is positive. Otherwise an empty
				// list is returned without a second query.
				List<DisplayField> mapifyFields = unfilteredCount > 0 ? _mapManager.GetMapifyFields(numberOfItems, page, filter) : [];

				int unfilteredNumberOfItems = unfilteredCount;
				// The header count is taken again with an empty filter when the filter text is
				// non-blank, or when the filtered count equals numberOfItems. Example: blank
				// filter, count 7, numberOfItems 25 reuses 7 with no extra query.
				if (unfilteredCount == numberOfItems || !string.IsNullOrWhiteSpace(filter))
				{
					unfilteredNumberOfItems = _mapManager.CountMapifyFields("");
				}

				// NumberOfItems is capped by the filtered count. With count 12, numberOfItems -1
				// reports 12 and numberOfItems 5 reports 5.
				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					mapifyFields,
					new Pagination() { NumberOfItems = Math.Min(numberOfItems == -1 ? int.MaxValue : numberOfItems, unfilteredCount), Page = page == -1 ? 1 : page, TotalNumberOfItemsAvailable = unfilteredCount },
					new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() } });

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ex);

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Searches map items across the requested map types. The selectedMapTypes query value is a
		/// JSON array of MapType values, and the result is paged with a filtered and an unfiltered
		/// total.
		/// </summary>
		[ActionName(nameof(SearchMapItems))]
		[HttpGet]
		[Route("SearchMapItems")]
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<DisplayField>))]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Maps")]
		public ActionResult<ApiCollection> SearchMapItems(int numberOfItems = 25, int page = 1, string filter = "", bool includeDeleted = false, string selectedMapTypes = "")
		{
			try
			{
				// Malformed JSON throws and ends in the catch as a 500. A null or empty list means
				// every MapType value is requested.
				List<MapType> requestedMapTypes = JsonConvert.DeserializeObject<List<MapType>>(selectedMapTypes);
				if (requestedMapTypes is null || requestedMapTypes.Count == 0)
				{
					requestedMapTypes = [.. Enum.GetValues<MapType>()];
				}

				// Requested types are de-duplicated and narrowed to those the caller may see and
				// the product licenses.
				List<MapType> mapTypes = FilterVisibleMapTypes(requestedMapTypes);

				// If no type is visible, the response is an empty page with zero totals and a
				// header value of "0", and the manager is not called.
				if (mapTypes.Count == 0)
				{
					ApiCollection emptyApiCollection = ApiCollectionHelper.GetOkApiCollection(
						HttpContext,
						new List<MapObject>(),
						new Pagination() { NumberOfItems = 0, Page = page == -1 ? 1 : page, TotalNumberOfItemsAvailable = 0 },
						new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", "0" } });

					return Ok(emptyApiCollection);
				}

				// The manager returns the page of objects and gives back both totals through out
				// parameters. The filtered total drives the pagination, and the unfiltered total
				// fills the header.
				List<MapObject> mapObjects = _mapManager.SearchMapItems(out int totalNumberOfItems, out int unfilteredNumberOfItems, numberOfItems, page, filter, includeDeleted, mapTypes.Select(i => i).ToList());

				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					mapObjects,
					new Pagination() { NumberOfItems = Math.Min(numberOfItems == -1 ? int.MaxValue : numberOfItems, totalNumberOfItems), Page = page == -1 ? 1 : page, TotalNumberOfItemsAvailable = totalNumberOfItems },
					new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredNumberOfItems.ToString() } });

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ex);

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Loads specific map items from a JSON array of (int, MapType) pairs. Pairs whose map type
		/// is not visible to the caller are removed first. The result is reported as a single page
		/// holding all returned objects.
		/// </summary>
		[ActionName(nameof(GetMapItems))]
		[HttpGet]
		[Route("GetMapItems")]
		[ProducesResponseType(StatusCodes.Status200OK, Type = typeof(List<DisplayField>))]
		[Authorize(Policy = "Administrator | Repository_A:Repository_Maps")]
		public ActionResult<ApiCollection> GetMapItems(string mapItems = "")
		{
			try
			{
				// Malformed JSON throws into the catch as a 500. A null or empty list skips the
				// filtering and reaches the manager as it is.
				List<(int, MapType)> obj = JsonConvert.DeserializeObject<List<(int, MapType)>>(mapItems);

				if (obj is not null && obj.Count > 0)
				{
					List<MapType> visibleMapTypes = FilterVisibleMapTypes(obj.Select(i => i.Item2));

					// Each pair is kept only if its type survived the filter. Example: [(4,
					// Server), (9, Queue)] with only Server visible leaves [(4, Server)].
					obj = [.. obj.Where(i => visibleMapTypes.Contains(i.Item2))];
				}

				List<MapObject> mapObjects = _mapManager.GetMapItems(obj);

				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					mapObjects,
					new Pagination() { NumberOfItems = mapObjects.Count, Page = 1, TotalNumberOfItemsAvailable = mapObjects.Count });

				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ex);

				return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Provides the example request body shown in Swagger for the POST relation search. The
		/// relations come from the default structure the data layer returns for a false argument.
		/// </summary>
		public class SearchMapRelationsParametersExample : IExamplesProvider<SearchMapRelationsParameters>
		{
			public SearchMapRelationsParameters GetExamples() => new()
			{
				SelectedMapTypes = [
					MapType.Application,
					MapType.Server,
					MapType.Queue
				],
				SelectedRelations = MapsDAL.GetDefaultRelationStructure(false).ToList(),
				FilterGroups = [],
				IncludeDeleted = false,
				IncludeRelated = true,
				OnlyWithRelations = false,
				SearchDepth = 2,
				AllowBackwardsTraversal = true,
				NumberOfItems = SearchMapRelationsParameters.DefaultNumberOfItems,
				Page = 1,
			};
		}

		/// <summary>
		/// Supplies the count for the X-Unfiltered-Number-Of-Items header. Without filter text it
		/// returns the given total and avoids a second query. With filter text it counts all maps
		/// with only the includeDeleted setting applied.
		/// </summary>
		private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfMaps)
		{
			if (string.IsNullOrWhiteSpace(filter))
			{
				return totalNumberOfMaps;
			}

			return _mapManager.CountAll(includeDeleted, "", null);
		}

		/// <summary>
		/// Reads the caller's permissions from the scoped settings. A null Settings object or a
		/// null permission list both become an empty list, so permission filtering never receives
		/// null. The administrator flag comes from the user service.
		/// </summary>
		private (List<Permission> UserPermissions, bool CurrentUserIsAdministrator) GetCurrentUserPermissionContext()
		{
			List<Permission> userPermissions = _scopedSettings.Settings?.UserPermissions ?? [];
			bool currentUserIsAdministrator = _userService.CurrentUserIsAdministrator();

			return (userPermissions, currentUserIsAdministrator);
		}

		/// <summary>
		/// Removes duplicate types before filtering, so [Server, Server, Queue] is checked as
		/// [Server, Queue]. Each call reads the permission context and the licensed features
		/// afresh.
		/// </summary>
		private List<MapType> FilterVisibleMapTypes(IEnumerable<MapType> mapTypes)
		{
			(List<Permission> userPermissions, bool currentUserIsAdministrator) = GetCurrentUserPermissionContext();

			return MapTypePermissions.FilterVisibleInMap(
				mapTypes.Distinct().ToList(),
				userPermissions,
				currentUserIsAdministrator,
				GetLicensedFeatures()).ToList();
		}

		/// <summary>
		/// Builds the empty result used when no map type is visible. It has no objects, no
		/// relations and zero totals, and a page below 1 is reported as page 1, so page 0 becomes
		/// 1.
		/// </summary>
		private static Map GetEmptyMapResult(int page) => new()
		{
			MapObjects = [],
			MapRelations = [],
			Pagination = new Pagination
			{
				NumberOfItems = 0,
				Page = page > 0 ? page : 1,
				TotalNumberOfItemsAvailable = 0
			}
		};
	}
}
