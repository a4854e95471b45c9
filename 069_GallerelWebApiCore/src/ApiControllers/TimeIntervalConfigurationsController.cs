using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.WebAPICore.Helpers; 

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Admin endpoints for named time interval configurations. Get and
/// ListTimeIntervalsByTimeIntervalConfigId also serve authenticated non-admins, limited to
/// configurations used by their log views. Every action except Delete turns exceptions into a
/// logged 500 with an Error collection.
/// </summary>
[ApiController]
[Route("api/TimeIntervalConfigurations")]
public class TimeIntervalConfigurationsController(ILogger<TimeIntervalConfigurationsController> logger, TimeIntervalConfigManager timeIntervalConfigManager, LogViewManager logViewManager, Gallerel.Libraries.Authorization.Services.UserService userService, Gallerel.Libraries.Authorization.Services.PermissionsService permissionsService) : ControllerBase
{
	/// <summary>
	/// Prefix for Routes to TimeIntervalConfigurationsController
	/// </summary>
	internal static string RoutePrefix = "TimeIntervalConfigurations";
	private readonly ILogger<TimeIntervalConfigurationsController> _logger = logger;
	private readonly TimeIntervalConfigManager _timeIntervalConfigManager = timeIntervalConfigManager;
	private readonly LogViewManager _logViewManager = logViewManager;
	private readonly Gallerel.Libraries.Authorization.Services.UserService _userService = userService;
	private readonly Gallerel.Libraries.Authorization.Services.PermissionsService _permissionsService = permissionsService;

	/// <summary>
	/// Returns an array of all Time Interval Configurations.
	/// </summary>
	/// <param name="includeDeleted">true = Get all Time Interval Configurations even those registered as deleted (default = false).</param>
	/// <param name="numberOfItems">Used for Paging if set - Number of results to be shown per 'page' = 'Items per Page'. (Default unset = false)</param>
	/// <param name="page">Used for Paging if set - Current 'page' of results. (default unset = false)</param>
	/// <param name="filter">Filters by Name</param>
	/// <param name="orderBy">The field to order by. | Name | ...</param>
	/// <remarks>
	/// <para>Control Paging of result by specifying numberOfItems and page</para>
	/// <para>If numberOfItems is specified result of the request will include a links object containing uris for 'first', 'prev', 'next' and 'last' (where applicable)</para>
	/// </remarks>
	/// <returns>An Json Collection object containing all the Time Interval Configuration items</returns>
	[Authorize("Administrator")]
	[ProducesResponseType(200, Type = typeof(IEnumerable<TimeIntervalConfig>))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[HttpGet("")]
	public ActionResult<ApiCollection> List(bool? includeDeleted = default, int numberOfItems = 25, int page = 1, string filter = "", string orderBy = default)
	{
		try
		{

			// Stays empty when pagination is rejected, so the response is an empty collection
			// rather than an error.
			IList<TimeIntervalConfig> _timeIntervalConfigs = [];

			int totalItems = 0;

			// A missing includeDeleted and an explicit false both take the active-only branch.
			if (includeDeleted != default && includeDeleted.GetValueOrDefault())
			{
				totalItems = _timeIntervalConfigManager.CountAll(filter);

				// When the page request is not valid for the count, no items are fetched. The
				// response still carries the real total and the requested page settings. For
				// example, with 30 items, numberOfItems 25 and page 1, items 1 to 25 are returned
				// with a total of 30.
				if (ValidationHelper.ValidPaginationGetAll(totalItems, numberOfItems, page))
				{
					_timeIntervalConfigs = _timeIntervalConfigManager.GetAll(numberOfItems, page, filter, orderBy);
				}
			}
			else
			{
				totalItems = _timeIntervalConfigManager.CountAllActive(filter);

				if (ValidationHelper.ValidPaginationGetAll(totalItems, numberOfItems, page))
				{
					_timeIntervalConfigs = _timeIntervalConfigManager.GetAllActive(numberOfItems, page, filter, orderBy);
				}
			}

			// Pagination is built from the requested page and size, not from the number of items
			// actually returned.
			var _apiCollection = ApiCollectionHelper.GetOkApiCollection<TimeIntervalConfig>(HttpContext, [.. _timeIntervalConfigs], new Pagination(totalItems, page, numberOfItems));

			return Ok(_apiCollection);
		}
		catch (Exception _e)
		{
			var _apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Time Interval Configurations");

			_logger.LogError(_e, "Uri: '{TimeIntervalConfigurationsController_List_RequestUri}', {TimeIntervalConfigurationsController_List__ErrorMessage}", HttpContext.GetRequestUriString(), _apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, _apiCollection);
		}
	}

	/// <summary>
	/// Gets a Time Interval Configuration with a matching id
	/// </summary>
	/// <param name="id">The Time Interval Configuration identifier</param>
	/// <returns>The Time Interval Configuration or Not Found if no matching Time Interval Configuration was found.</returns>
	[Authorize("Authenticated")]
	[ProducesResponseType(200, Type = typeof(TimeIntervalConfig))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(404, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[HttpGet("{id:int}")]
	public ActionResult<ApiCollection> Get(int id)
	{
		try
		{
			// If the _user is non admin and TimeInterval is not in any of their LogViews we forbid it...
			if (!_userService.CurrentUserIsAdministrator() && !CurrentUserHasTimeIntervalConfigInLogViews(id))
			{
				// The body is built with the 401 code while the response status is 403.
				var _apiCollectionForbidden = ApiCollectionHelper.GetApiCollection(StatusCodes.Status401Unauthorized, "Unauthorized. You are not authorized to view Time Interval Configurations.");

				return StatusCode(StatusCodes.Status403Forbidden, _apiCollectionForbidden);
			}

			TimeIntervalConfig timeIntervalConfig = _timeIntervalConfigManager.GetById(id);

			if (timeIntervalConfig == null)
			{
				var _apiCollection1 = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Time Interval Configuration id '{id}' does not match with any of the existing Time Interval Configurations.");

				return NotFound(_apiCollection1);
			}

			var _apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, timeIntervalConfig);

			return Ok(_apiCollection);
		}
		catch (Exception _e)
		{
			var _apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Time Interval Configuration");

			_logger.LogError(_e, "Uri: '{TimeIntervalConfigurationsController_Get_RequestUri}', {TimeIntervalConfigurationsController_Get__ErrorMessage}", HttpContext.GetRequestUriString(), _apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, _apiCollection);
		}
	}

	/// <summary>
	/// True when any log view visible through the current user's roles uses the configuration with
	/// this id.
	/// </summary>
	private bool CurrentUserHasTimeIntervalConfigInLogViews(int id)
	{
		IList<LogView> _logViews = _logViewManager.GetLogViewsLightByRoles([.. _userService.GetCurrentUser().Roles]);

		foreach (var _logView in _logViews)
		{
			// Every log view returned for the roles is cast to MessageView and its MessageViewId
			// read with .Value. A log view of another type, or one with no id, throws here and
			// ends in the caller's catch as a 500.
			var _config = _timeIntervalConfigManager.GetByMessageView(((MessageView)_logView).MessageViewId.Value);
			// Only one configuration is looked up per message view. A match on any view gives
			// access, and views without a configuration are skipped.
			if (_config != null && _config.TimeIntervalConfigId.Value == id)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Gets a Time Interval Configuration from a matching name
	/// </summary>
	/// <param name="name">The Time Interval Configuration name</param>
	/// <returns>The Time Interval Configuration or Not Found if no matching Time Interval Configuration was found.</returns>
	[Authorize("Administrator")]
	[ProducesResponseType(200, Type = typeof(TimeIntervalConfig))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(404, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[HttpGet("GetByName")]
	public ActionResult<ApiCollection> GetByName(string name)
	{
		try
		{
			TimeIntervalConfig timeIntervalConfig = _timeIntervalConfigManager.GetByName(name);

			if (timeIntervalConfig == null)
			{
				var _apiCollection1 = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, "The provided Time Interval name '" + name + "' does not match with any of the existing Time Intervals.");

				return NotFound(_apiCollection1);
			}

			var _apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, timeIntervalConfig);

			return Ok(_apiCollection);
		}
		catch (Exception _e)
		{
			var _apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Time Interval Configuration by name");

			_logger.LogError(_e, "Uri: '{TimeIntervalConfigurationsController_GetByName_RequestUri}', {TimeIntervalConfigurationsController_GetByName__ErrorMessage}", HttpContext.GetRequestUriString(), _apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, _apiCollection);
		}
	}

	/// <summary>
	/// Adds a new Time Interval Configuration
	/// </summary>
	/// <param name="data">The new Time Interval Configuration</param>
	/// <returns>Ok if successful</returns>
	[Authorize("Administrator")]
	[ProducesResponseType(201, Type = typeof(TimeIntervalConfig))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(400, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[HttpPost("")]
	[ActionName("Add")]
	public ActionResult<ApiCollection> Add(TimeIntervalConfig data, Guid? correlationId = null)
	{
		try
		{
			// Validate data and return BadRequest if needed...
			var _validationErrors = ValidationHelper.ValidateItem(data);

			// The name check runs even when ValidateItem already found errors, so all input errors
			// come back together in one 400.
			if (!_timeIntervalConfigManager.IsNameAvailable(data.Name))
			{
				_validationErrors.Add(
				new Error
				{
					Title = "Error",
					Message = "The name of the Time Interval Configuration name is already in use."
				});
			}

			// Nothing is saved unless both field validation and the name check pass.
			if (_validationErrors.Count > 0)
			{
				var _apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", _validationErrors);

				return BadRequest(_apiCollectionError);
			}

			// Execute...
			var _result = _timeIntervalConfigManager.Save(data, correlationId != null ? correlationId.Value : SequentialGuid.NewSequentialGuid());

			var _apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, _result);

			// 201 uses the Href of the collection built from the saved result as its location.
			return Created(_apiCollection.Collection.Href, _apiCollection);
		}
		catch (Exception _e)
		{
			var _apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to add Time Interval Configuration");

			_logger.LogError(_e, "Uri: '{TimeIntervalConfigurationsController_Add_RequestUri}', {TimeIntervalConfigurationsController_Add__ErrorMessage}", HttpContext.GetRequestUriString(), _apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, _apiCollection);
		}
	}

	/// <summary>
	/// Save changes to an existing Time Interval Configuration
	/// </summary>
	/// <param name="id">The Time Interval Configuration identifier</param>
	/// <param name="data">The updated Time Interval Configuration representation</param>
	/// <returns>Ok if successful</returns>
	[Authorize("Administrator")]
	[ProducesResponseType(200, Type = typeof(TimeIntervalConfig))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(400, Type = typeof(Error))]
	[ProducesResponseType(404, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[HttpPut("{id:int}")]
	public ActionResult<ApiCollection> Edit(int id, TimeIntervalConfig data, Guid? correlationId = null)
	{
		try
		{
			// Get data...
			var _timeIntervalConfig = _timeIntervalConfigManager.GetById(id);

			if (_timeIntervalConfig == null)
			{
				var _apiCollection1 = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Time Interval Configuration id '{id}' does not match with any of the existing Time Interval Configurations.");

				return NotFound(_apiCollection1);
			}

			// Reset id just in case...
			data.TimeIntervalConfigId = id;

			// Validate data and return BadRequest if needed...
			var _validationErrors = ValidationHelper.ValidateItem(data);

			// The current name counts as available when it matches the new name ignoring case in
			// the current culture. Without this, renaming to the same name or only changing its
			// case would fail, because IsNameAvailable would find the record's own name as taken.
			var _nameAvailable = ((string.Compare(_timeIntervalConfig.Name, data.Name, StringComparison.CurrentCultureIgnoreCase) == 0) || _timeIntervalConfigManager.IsNameAvailable(data.Name));

			if (!_nameAvailable)

			{
				_validationErrors.Add(
					new Error
					{
						Title = "Error",
						Message = "The name of the Time Interval is already in use."
					});
			}

			if (_validationErrors.Count > 0)
			{
				var _apiCollectionError = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "Input error(s)", _validationErrors);

				return BadRequest(_apiCollectionError);
			}

			// Execute...
			var _timeInvervalConfigResult = _timeIntervalConfigManager.Save(data, correlationId != null ? correlationId.Value : SequentialGuid.NewSequentialGuid());

			var _apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, _timeInvervalConfigResult);

			return Ok(_apiCollection);
		}
		catch (Exception _e)
		{
			var _apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "There is a problem to Edit the Time Interval Configuration");

			_logger.LogError(_e, "Uri: '{TimeIntervalConfigurationsController_Edit_RequestUri}', {TimeIntervalConfigurationsController_Edit__ErrorMessage}", HttpContext.GetRequestUriString(), _apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, _apiCollection);
		}
	}

	/// <summary>
	/// Restores a deleted Time Interval Configuration
	/// </summary>
	/// <param name="id">The Time Interval Configuration identifier</param>
	/// <remarks>Only a deleted Time Interval Configuration can be restored</remarks>
	/// <returns>Ok if successful</returns>
	[Authorize("Administrator")]
	[ProducesResponseType(200, Type = typeof(bool))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[HttpPut("{id:int}/Restore")]
	public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
	{
		try
		{
			// No existence or deleted-state check is made here. Whatever Restore does with the id
			// decides the outcome, and any exception becomes a 500.
			_timeIntervalConfigManager.Restore(id, correlationId != null ? correlationId.Value : SequentialGuid.NewSequentialGuid());

			var _apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Success.ToString());

			return Ok(_apiCollection);
		}
		catch (Exception _e)
		{
			var _apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Unable to restore Time Interval Configuration with Id: {id}");

			_logger.LogError(_e, "Uri: '{TimeIntervalConfigurationsController_Restore_RequestUri}', {TimeIntervalConfigurationsController_Restore__ErrorMessage}", HttpContext.GetRequestUriString(), _apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, _apiCollection);
		}
	}

	/// <summary>
	/// Delete a Time Interval Configuration
	/// </summary>
	/// <param name="id">The Time Interval Configuration identifier</param>
	/// <param name="correlationId">Correlation identifier.</param>
	[Authorize("Administrator")]
	[ProducesResponseType(200, Type = typeof(bool))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[HttpDelete("{id:int}")]
	public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
	{
		// Only the id is set on the object passed to Delete. A correlation id falls back to a new
		// sequential Guid as in the other actions.
		_timeIntervalConfigManager.Delete(new(){ TimeIntervalConfigId = id}, correlationId != null ? correlationId.Value : SequentialGuid.NewSequentialGuid());

		var _apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, ActionStatus.Deleted.ToString());

		return Ok(_apiCollection);
	}

	/// <summary>
	/// Gets the Time Intervals from a matching Time Interval Configuration
	/// </summary>
	/// <param name="id">The Time Interval Configuration identifier</param>
	/// <returns>An array of the Time Intervals or Not Found if no matching Time Interval Configuration was found.</returns>
	[Authorize("Authenticated")]
	[ProducesResponseType(200, Type = typeof(TimeIntervalConfig))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(404, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[HttpGet("{id:int}/TimeIntervals")]
	public ActionResult<ApiCollection> ListTimeIntervalsByTimeIntervalConfigId(int id)
	{
		try
		{
			// The log view scan runs for every caller, administrators included. A match both
			// grants access and supplies the configuration, so no second lookup by id is needed.
			IList<LogView> _logViews = _logViewManager.GetLogViewsLightByRoles([.. _userService.GetCurrentUser().Roles]);
			TimeIntervalConfig timeIntervalConfigFromMessageView = null;
			// If the _user is non admin and TimeInterval is not in any of their LogViews we forbid it...
			var _authorized = false;

			foreach (var _logView in _logViews)
			{
				timeIntervalConfigFromMessageView = _timeIntervalConfigManager.GetByMessageView(((MessageView)_logView).MessageViewId.Value);
				if (timeIntervalConfigFromMessageView != null)
				{

					if (timeIntervalConfigFromMessageView.TimeIntervalConfigId.Value == id)
					{
						_authorized = true;
						break;
					}
				}
			}

			if (!_userService.CurrentUserIsAdministrator() && !_authorized)
			{
				// As in Get, the body carries 401 and the response status is 403.
				var _apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status401Unauthorized, "Unauthorized. You are not authorized to view Time Intervals.");

				return StatusCode(StatusCodes.Status403Forbidden, _apiCollection);
			}

			// When no view matched, the caller must be an administrator to get here, so the
			// configuration is read by id. A matched configuration is reused as is.
			if (!_authorized)
			{
				timeIntervalConfigFromMessageView = _timeIntervalConfigManager.GetById(id);
			}

			// Null is only possible on the administrator path. A view match always yields a
			// non-null configuration.
			if (timeIntervalConfigFromMessageView == null)
			{
				var _apiCollection2 = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"The provided Time Interval Configuration id '{id}' does not match with any of the existing Time Interval Configurations.");

				return NotFound(_apiCollection2);
			}

			var _collection = new Collection
			{
				Items = [.. timeIntervalConfigFromMessageView.TimeIntervals.Select(ti => new Item
						{
							Data = ti
					})],
				Href = HttpContext.GetBaseRequestUri()
			};

			var _apiCollectionOut = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, _collection);

			return Ok(_apiCollectionOut);
		}
		catch (Exception _e)
		{
			var _apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not get Time Intervals for Time Interval Configuration");

			_logger.LogError(_e, "Uri: '{TimeIntervalConfigurationsController_ListTimeIntervalsByTimeIntervalConfigId_RequestUri}', {TimeIntervalConfigurationsController_ListTimeIntervalsByTimeIntervalConfigId__ErrorMessage}", HttpContext.GetRequestUriString(), _apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, _apiCollection);
		}
	}

	/// <summary>
	/// Checks if the name of a Time Interval Configuration is available for use.
	/// </summary>
	/// <param name="id">The Time Interval Configuration identifier</param>
	/// <param name="name">The Time Interval Configuration name</param>
	/// <returns>true/false</returns>
	[Authorize("Administrator")]
	[ProducesResponseType(200, Type = typeof(bool))]
	[ProducesResponseType(401, Type = typeof(Error))]
	[ProducesResponseType(400, Type = typeof(Error))]
	[ProducesResponseType(500, Type = typeof(Error))]
	[HttpGet("{id:int}/IsNameAvailable")]
	[HttpGet("IsNameAvailable")]
	[ActionName("IsNameAvailable")]
	public ActionResult<ApiCollection> IsAvailable(string name, int? id = null)
	{
		try
		{
			// Null, empty and whitespace-only names are rejected before any lookup.
			if (string.IsNullOrWhiteSpace(name))
			{
				var _apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "name must be set");

				return BadRequest(_apiCollection);
			}

			// Stays false unless the stored name of the given id matches, so the manager decides
			// in every other case.
			var isAvailable = false;
			// If valid TimeInvervalConfig it might not have changed...
			if (id != null)
			{
				var _timeIntervalConfig = _timeIntervalConfigManager.GetById(id.Value);

				// An unknown id gives 404 rather than falling back to a plain name check.
				if (_timeIntervalConfig == null)
				{
					var _apiCollection1 = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,$"The provided Time Interval Configuration id '{id}' does not match with any of the existing Time Interval Configurations.");

					return NotFound(_apiCollection1);
				}

				if (Strings.Compare(_timeIntervalConfig.Name, name, true))
				{
					isAvailable = true;
				}
			}

			// Reached with no id, or when the name differs from the stored one.
			if (!isAvailable)
			{
				isAvailable = _timeIntervalConfigManager.IsNameAvailable(name);
			}

			var _collection = new Collection
			{
				Items = [
							new Item
							{
								// The answer is a single Item whose Data is the boolean.
								Data = isAvailable,
							}
						],
				Href = HttpContext.GetBaseRequestUri()

			};

			var _apiCollectionOut = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, _collection);

			return Ok(_apiCollectionOut);
		}
		catch (Exception _e)
		{
			var _apiCollection = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Could not check if name is available for Time Interval Configuration");

			_logger.LogError(_e, "Uri: '{TimeIntervalConfigurationsController_IsAvailable_RequestUri}', {TimeIntervalConfigurationsController_IsAvailable__ErrorMessage}", HttpContext.GetRequestUriString(), _apiCollection.GetErrorMessageForLog());

			return StatusCode(StatusCodes.Status500InternalServerError, _apiCollection);
		}
	}

}
