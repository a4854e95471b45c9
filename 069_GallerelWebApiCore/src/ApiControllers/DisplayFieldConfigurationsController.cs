/*
 * Serves administrator-only REST endpoints for display field configurations, passing every read
 * and write to the injected DisplayFieldConfigurationManager and wrapping each result in an
 * ApiCollection built by ApiCollectionHelper. Writes follow a fixed order: validate the payload
 * with ValidationHelper, check that the name is free through IsNameAvailable, then call Save with
 * a newly generated sequential GUID. Duplicate clones a source record and hands the copy to Add,
 * so a copy goes through the same validation and name checks as a new item. In every action except
 * Delete, exceptions are caught, turned into a 500 collection and logged with the request URI.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic;
using Gallerel.WebAPICore.Models;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// Display Field Configurations
	/// </summary>
	[ApiController]
	[Route("api/DisplayFieldConfigurations")]
	[DisableDefaultModelStateValidation]
	public class DisplayFieldConfigurationsController : ControllerBase
	{
		/// <summary>
		/// Holds the same segment as the class Route attribute; it is internal, so other code in
		/// the assembly can read it.
		/// </summary>
		internal static string RoutePrefix = "DisplayFieldConfigurations";
		private readonly ILogger<DisplayFieldConfigurationsController> _logger;
		/// <summary>
		/// The manager does all persistence; this controller only validates input, shapes responses
		/// and logs.
		/// </summary>
		private readonly DisplayFieldConfigurationManager _displayFieldConfigurationManager;

		/// <summary>
		/// Both dependencies come from the ASP.NET Core container, and the controller holds no
		/// other state, so each request works only through the manager.
		/// </summary>
		public DisplayFieldConfigurationsController(ILogger<DisplayFieldConfigurationsController> logger, DisplayFieldConfigurationManager displayFieldConfigurationManager)
		{
			_logger = logger;
			_displayFieldConfigurationManager = displayFieldConfigurationManager;
		}

		/// <remarks>
		/// Get Display Field Configurations by page and number of items per page.
		/// 
		/// **Requires Administrator**
		/// </remarks>
		/// <param name="numberOfItems">the number of items to be returned</param>
		/// <param name="page">represents the state and a link to the current page</param>
		/// <param name="filter">filter by name</param>
		/// <param name="viewType">filter by view type</param>
		/// <param name="orderBy">order by field</param>
		[Authorize(Policy = nameof(PolicyTemplate.Administrator))]
		[ProducesResponseType(typeof(IEnumerable<DisplayFieldConfiguration>), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpGet]
		[Route("")]
		public ActionResult<ApiCollection> List(bool? includeDeleted = default, int numberOfItems = 25, int page = 1, string filter = "", DisplayFieldViewType viewType = DisplayFieldViewType.All, string orderBy = null)
		{
			// A null or false includeDeleted limits both the count and the page to active records;
			// only an explicit true switches to the CountAll and GetAll manager calls.
			try
			{
				// Starts empty, so a page that the pagination check rejects still returns 200 with
				// no items rather than an error.
				List<DisplayFieldConfiguration> items = new List<DisplayFieldConfiguration>();
				int countItems = 0;

				if (includeDeleted.HasValue && includeDeleted.Value)
				{
					countItems = _displayFieldConfigurationManager.CountAll(filter, viewType);

					// The total is counted first because ValidPaginationGetAll decides from it
					// whether the requested page and size are fetched at all; when it returns
					// false, the fetch is skipped.
					if (ValidationHelper.ValidPaginationGetAll(countItems, numberOfItems, page))
						items = _displayFieldConfigurationManager.GetAll(numberOfItems, page, filter, viewType, orderBy);
				}
				else
				{
					countItems = _displayFieldConfigurationManager.CountAllActive(filter, viewType);

					if (ValidationHelper.ValidPaginationGetAll(countItems, numberOfItems, page))
						items = _displayFieldConfigurationManager.GetAllActive(numberOfItems, page, filter, viewType, orderBy);
				}

				// Pagination is built from the full count rather than items.Count, so the response
				// carries the real total even when the current page came back empty.
				var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, items, new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Pagination(countItems, page, numberOfItems));

				return Ok(collection);
			}
			catch (Exception ex)
			{
				// GetApiCollection with the exception builds the 500 body, and the log message
				// below is read from that same collection through GetErrorMessageForLog.
				var collection = ApiCollectionHelper.GetApiCollection(500, "Could not get Display Field Configurations", ex);

				// The placeholder names include the action name, so structured logs record the URI
				// and the message under per-action property names.
				_logger.LogError(ex, "Uri: '{DisplayFieldConfigurations_List_RequestUri}', {DisplayFieldConfigurations_List_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

				return StatusCode(500, collection);
			}
		}

		/// <remarks>
		/// Get Display Field Configuration by ID.
		/// 
		/// **Requires Administrator**
		/// </remarks>
		/// <param name="id">the unique ID of the Display Field Configuration</param>
		[Authorize(Policy = nameof(PolicyTemplate.Administrator))]
		[ProducesResponseType(typeof(DisplayFieldConfiguration), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 404)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpGet]
		[Route("{id:int}")]
		public ActionResult<ApiCollection> Get(int id)
		{
			try
			{
				// A null from GetById is the only not-found signal here; the id is echoed back in
				// the 404 message.
				var item = _displayFieldConfigurationManager.GetById(id);

				if (item == null)
				{
					var errors = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Display Field Configuration id '{id}' does not match with any of the existing Display Field Configurations.");

					return NotFound(errors);
				}

				var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, item);

				return Ok(collection);
			}
			catch (Exception ex)
			{
				var collection = ApiCollectionHelper.GetApiCollection(500, "Could not get Display Field Configuration", ex);

				_logger.LogError(ex, "Uri: '{DisplayFieldConfigurations_Get_RequestUri}', {DisplayFieldConfigurations_Get_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

				return StatusCode(500, collection);
			}
		}

		/// <remarks>
		/// Get Display Field Configuration by name.
		/// 
		/// **Requires Administrator**
		/// </remarks>
		/// <param name="name">unique name of the Display Field Configuration</param>
		/// <returns>Display Field Configuration</returns>
		[Authorize(Policy = nameof(PolicyTemplate.Administrator))]
		[ProducesResponseType(typeof(IEnumerable<DisplayFieldConfiguration>), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 404)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpGet]
		[Route("GetByName")]
		[ActionName("GetByName")]
		public ActionResult<ApiCollection> GetByName(string name)
		{
			try
			{
				// The query value goes to the manager unchecked, and a null result becomes a 404
				// that quotes the requested name.
				var item = _displayFieldConfigurationManager.GetByName(name);

				if (item == null)
				{
					var errors = ApiCollectionHelper.GetApiCollection(404, "Not Found, The provided Display Field Configuration name '" + name + "' does not match with any of the existing Display Field Configurations.");

					return NotFound(errors);
				}

				var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, item);

				return Ok(collection);
			}
			catch (Exception ex)
			{
				var collection = ApiCollectionHelper.GetApiCollection(500, "Could not get Display Field Configuration by Name", ex);

				_logger.LogError(ex, "Uri: '{DisplayFieldConfigurations_GetByName_RequestUri}', {DisplayFieldConfigurations_GetByName_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

				return StatusCode(500, collection);
			}
		}

		/// <remarks>
		/// Add Display Field Configuration.
		/// 
		/// **Requires Administrator**
		/// </remarks>
		/// <param name="data">The Display Field Configuration to be saved</param>
		[Authorize(Policy = nameof(PolicyTemplate.Administrator))]
		[ProducesResponseType(typeof(DisplayFieldConfiguration), 201)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 400)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpPost]
		[Route("")]
		[ActionName("Add")]
		public ActionResult<ApiCollection> Add([FromBody] DisplayFieldConfiguration data)
		{
			try
			{
				// Validation runs first and returns on its own, so the name lookup below only
				// happens for payloads that are otherwise valid.
				List<Error> errors = ValidationHelper.ValidateItem(data);

				if (errors.Count > 0)
				{
					var badRequestCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);

					return BadRequest(badRequestCollection);
				}

				// Check id NameExistsForInsert
				if (!_displayFieldConfigurationManager.IsNameAvailable(data.Name))
				{
					// A taken name is reported in the same Error shape that the validator
					// produces, so both kinds of 400 share one format.
					errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error()
					{
						Title = "Display Field Configuration name",
						Message = "Display Field Configuration name already in use on another Display Field Configuration"
					});
				}

				// At this point the list can only hold the name error, because validation errors
				// have already returned above.
				if (errors.Count > 0)
				{
					var nameInUseCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);

					return BadRequest(nameInUseCollection);
				}

				// A fresh sequential GUID is generated on every call and passed to Save as its
				// second argument.
				var userXmpUserId = (Guid)SequentialGuid.NewSequentialGuid();

				// Save returns the stored item, and that item, not the incoming data, goes into
				// the response.
				var displayFieldConfiguration = _displayFieldConfigurationManager.Save(data, userXmpUserId);

				var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, displayFieldConfiguration);

				// Responds 201 and uses the collection's Href as the Location of the created
				// resource.
				return Created(collection.Collection.Href, collection);
			}
			catch (Exception ex)
			{
				var collection = ApiCollectionHelper.GetApiCollection(500, "Could not add Display Field Configuration", ex);

				_logger.LogError(ex, "Uri: '{DisplayFieldConfigurations_Add_RequestUri}', {DisplayFieldConfigurations_Add_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

				return StatusCode(500, collection);
			}
		}

		/// <remarks>
		/// Edit Display Field Configuration.
		/// 
		/// **Requires Administrator**
		/// </remarks>
		/// <param name="id">the unqiue ID of the Display Field Configuration</param>
		/// <param name="data">The Display Field Configuration to be saved</param>
		[Authorize(Policy = nameof(PolicyTemplate.Administrator))]
		[ProducesResponseType(typeof(DisplayFieldConfiguration), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 400)]
		[ProducesResponseType(typeof(Error), 404)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpPut]
		[Route("{id:int}")]
		public ActionResult<ApiCollection> Edit(int id, [FromBody] DisplayFieldConfiguration data)
		{
			try
			{
				// Existence is checked before validation, so an unknown id yields 404 even when
				// the body is also invalid.
				DisplayFieldConfiguration displayFieldConfiguration = _displayFieldConfigurationManager.GetById(id);

				if (displayFieldConfiguration == null)
				{
					var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Display Field Configuration id '{id}' does not match with any of the existing Display Field Configurations.");

					return NotFound(notFoundCollection);
				}

				// The route id overwrites any id in the body before validation and saving, so the
				// record saved is the one named in the URL.
				data.DisplayFieldConfigurationId = id;
				List<Error> errors = ValidationHelper.ValidateItem(data);

				// Uniqueness is checked only when Strings.Compare reports that the new name
				// differs from the stored one, so saving a record under its current name does not
				// collide with itself.
				if (!Strings.Compare(displayFieldConfiguration.Name, data.Name, true))
				{
					// Check Name works
					if (!_displayFieldConfigurationManager.IsNameAvailable(data.Name))
					{
						errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error()
						{
							Title = "Display Field Configuration name",
							Message = "Display Field Configuration name already in use on another Display Field Configuration"
						});
					}
				}

				// Validation errors and the name error are merged here and returned together in a
				// single 400.
				if (errors.Count > 0)
				{
					var badRequestCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);

					return BadRequest(badRequestCollection);
				}

				var userXmpUserId = (Guid)SequentialGuid.NewSequentialGuid();

				// Save gets the same kind of newly generated GUID as in Add, and its return value
				// replaces the loaded record in the response.
				displayFieldConfiguration = _displayFieldConfigurationManager.Save(data, userXmpUserId);

				var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, displayFieldConfiguration);
				return Ok(collection);
			}
			catch (Exception ex)
			{
				var collection = ApiCollectionHelper.GetApiCollection(500, "Could not edit Display Field Configuration", ex);

				_logger.LogError(ex, "Uri: '{DisplayFieldConfigurations_Edit_RequestUri}', {DisplayFieldConfigurations_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

				return StatusCode(500, collection);
			}
		}

		/// <remarks>
		/// Duplicate Display Field Configuration.
		/// 
		/// **Requires Administrator**
		/// </remarks>
		/// <param name="id">the unique ID of the source Display Field Configuration</param>
		/// <param name="itemName">name of the new/duplicated Display Field Configuration</param>
		[Authorize(Policy = nameof(PolicyTemplate.Administrator))]
		[ProducesResponseType(typeof(LogView), 201)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 400)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpPost]
		[Route("{id:int}/Duplicate")]
		public ActionResult<ApiCollection> Duplicate(int id, [FromBody] ItemName itemName)
		{
			try
			{
				// The name validation and the uniqueness check both run before the source is
				// loaded, so a bad or taken name returns 400 even for an id that does not exist.
				List<Error> errors = ValidationHelper.ValidateItem(itemName);

				if (!_displayFieldConfigurationManager.IsNameAvailable(itemName.Name))
				{
					errors.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Error()
					{
						Title = "Display Field Configuration name",
						Message = "The Display Field Configuration name is already in use"
					});
				}

				if (errors.Count > 0)
				{
					var badRequestCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Input error(s)", errors);

					return BadRequest(badRequestCollection);
				}

				// The source is loaded only after the name checks pass; a missing source gives
				// 404.
				var copyFrom = _displayFieldConfigurationManager.GetById(id);

				if (copyFrom == null)
				{
					var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Display Field Configuration id '{id}' does not match with any of the existing Display Field Configurations.");

					return NotFound(notFoundCollection);
				}

				// Deep copy via a JSON round trip, so renaming the copy and clearing its id never
				// touches the loaded source. An id that matches nothing has already returned 404
				// above.
				var displayFieldConfiguration = JsonConvert.DeserializeObject<DisplayFieldConfiguration>(JsonConvert.SerializeObject(copyFrom));

				// Only the name and the id change on the copy; every other serialized property is
				// carried over from the source.
				displayFieldConfiguration.Name = itemName.Name;
				// With the id cleared, the copy reaches Save without the source's identifier.
				displayFieldConfiguration.DisplayFieldConfigurationId = null;

				// Add repeats validation and the name check on the full copy and, on success,
				// produces the 201 Created response; Add catches its own failures, so the catch
				// below only sees errors from the steps above.
				return Add(displayFieldConfiguration);
			}
			catch (Exception ex)
			{
				var collection = ApiCollectionHelper.GetApiCollection(500, "Could not duplicate Display Field Configuration", ex);

				_logger.LogError(ex, "Uri: '{DisplayFieldConfigurations_Duplicate_RequestUri}', {DisplayFieldConfigurations_Duplicate_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

				return StatusCode(500, collection);
			}
		}

		/// <remarks>
		/// Restore Display Field Configuration.
		/// 
		/// **Requires Administrator**
		/// </remarks>
		/// <param name="id">the unique ID of the Display Field Configuration</param>
		[Authorize(Policy = nameof(PolicyTemplate.Administrator))]
		[ProducesResponseType(typeof(bool), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpPut]
		[Route("{id:int}/Restore")]
		public ActionResult<ApiCollection> Restore(int id)
		{
			try
			{
				// Restore makes no existence check here, so what happens with an unknown id is
				// left to the manager, and any exception it throws becomes a 500.
				Guid userXmpUserId = (Guid)SequentialGuid.NewSequentialGuid();

				_displayFieldConfigurationManager.Restore(id, userXmpUserId);

				// Responds with the name of the Success status as a string rather than with the
				// restored record.
				var collection = ApiCollectionHelper.GetOkApiCollection<string>(HttpContext, ActionStatus.Success.ToString());
				return Ok(collection);
			}
			catch (Exception ex)
			{
				var collection = ApiCollectionHelper.GetApiCollection(500, $"Could not restore Display Field Configuration {id}", ex);

				_logger.LogError(ex, "Uri: '{DisplayFieldConfigurations_Restore_RequestUri}', {DisplayFieldConfigurations_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

				return StatusCode(500, collection);
			}
		}

		/// <remarks>
		/// Delete Display Field Configuration.
		/// 
		/// **Requires Administrator**
		/// </remarks>
		/// <param name="id">the unique ID of the Display Field Configuration</param>
		[Authorize(Policy = nameof(PolicyTemplate.Administrator))]
		[ProducesResponseType(typeof(bool), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpDelete]
		[Route("{id:int}")]
		public ActionResult<ApiCollection> Delete(int id)
		{
			// This action has no catch block, so an exception from the manager leaves the method
			// and reaches the ASP.NET Core pipeline unhandled.
			Guid userXmpUserId = (Guid)SequentialGuid.NewSequentialGuid();

			// Delete needs only the id, so the manager receives a new object that carries just
			// DisplayFieldConfigurationId.
			_displayFieldConfigurationManager.Delete(new DisplayFieldConfiguration() { DisplayFieldConfigurationId = id }, userXmpUserId);

			// Responds with the name of the Deleted status as a string.
			var collection = ApiCollectionHelper.GetOkApiCollection<string>(HttpContext, ActionStatus.Deleted.ToString());
			return Ok(collection);
		}

		/// <remarks>
		/// Check if Display Field Configuration name is available.
		/// 
		/// **Requires Administrator**
		/// </remarks>
		/// <param name="id">the unique ID of the Display Field Configuration</param>
		/// <param name="name">name of the Display Field Configuration</param>
		[Authorize(Policy = nameof(PolicyTemplate.Administrator))]
		[ProducesResponseType(typeof(bool), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 400)]
		[ProducesResponseType(typeof(Error), 500)]
		[HttpGet]
		[Route("IsNameAvailable")]
		[Route("{id:int}/IsNameAvailable")]
		[ActionName("IsNameAvailable")]
		public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
		{
			try
			{
				// Null and empty names are rejected with 400; a name made only of whitespace
				// passes through to the checks below.
				if (string.IsNullOrEmpty(name))
				{
					var badRequestCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, name must be set");

					return BadRequest(badRequestCollection);
				}

				// Starts false, so without an id the manager's check below always decides the
				// answer.
				bool available = false;

				// See if name is old instance
				if (id.HasValue)
				{
					// With an id, the record is loaded first so that the name it already holds can
					// count as available for that record; an unknown id gives 404.
					var displayFieldConfiguration = _displayFieldConfigurationManager.GetById(id.Value);

					if (displayFieldConfiguration == null)
					{
						var errors = ApiCollectionHelper.GetApiCollection(404, $"Not Found, The provided Display Field Configuration id '{id}' does not match with any of the existing Display Field Configurations.");

						return NotFound(errors);
					}

					// Example: record 7 is named "Banner" and the request asks for "banner" with
					// id 7; the comparison ignores case under the current culture, so available
					// becomes true without asking the manager.
					if (string.Compare(displayFieldConfiguration.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
					{
						available = true;
					}
				}

				// Without an id, or when the name differs from the record's own, the manager's
				// check decides; for example, id 7 with "Footer" is available only if the manager
				// reports that name as free.
				if (!available)
				{
					available = _displayFieldConfigurationManager.IsNameAvailable(name);
				}

				// The boolean itself is the payload, wrapped in the usual OK collection.
				var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, available);

				return Ok(collection);
			}
			catch (Exception ex)
			{
				var collection = ApiCollectionHelper.GetApiCollection(500, "Could not check if name for Display Field Configuration is available", ex);

				_logger.LogError(ex, "Uri: '{DisplayFieldConfigurations_IsNameAvailable_RequestUri}', {DisplayFieldConfigurations_IsNameAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), collection.GetErrorMessageForLog());

				return StatusCode(500, collection);
			}
		}
	}
}
