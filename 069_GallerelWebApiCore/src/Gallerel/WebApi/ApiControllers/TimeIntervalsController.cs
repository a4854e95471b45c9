using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApi.ApiControllers
{
	/// <summary>
	/// Controller for managing Time Intervals in the Web API.
	/// </summary>
	[ApiController]
	[Route("api/TimeIntervals")]
	public class TimeIntervalsController : ControllerBase
	{
		internal static string RoutePrefix = "TimeIntervals";
		private readonly ILogger<TimeIntervalsController> _logger;
		private readonly TimeIntervalManager _timeIntervalManager;
		private readonly TimeIntervalConfigManager _timeIntervalConfigManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="TimeIntervalsController"/> class.
		/// </summary>
		/// <param name="logger">The logger; used for logging operations and errors.</param>
		/// <param name="timeIntervalManager">The Time Interval business manager.</param>
		/// <param name="timeIntervalConfigManager">The Time Interval Config business manager.</param>
		public TimeIntervalsController(
			ILogger<TimeIntervalsController> logger,
			TimeIntervalManager timeIntervalManager,
			TimeIntervalConfigManager timeIntervalConfigManager)
		{
			_logger = logger;
			_timeIntervalManager = timeIntervalManager;
			_timeIntervalConfigManager = timeIntervalConfigManager;
		}

		/// <summary>
		/// Retrieves a list of Time Intervals with pagination support.
		/// Returns a collection of Time Intervals based on the specified filtering and pagination parameters.
		/// </summary>
		/// <param name="includeDeleted">Indicates whether to include deleted Time Intervals (optional). Deleted Time Intervals are excluded unless set to true.</param>
		/// <param name="numberOfItems">The number of items to retrieve per page. Defaults to 25.</param>
		/// <param name="page">The page number of items to retrieve. Defaults to 1.</param>
		/// <param name="filter">Filter parameter to filter Time Intervals (optional).</param>
		/// <param name="orderBy">Parameter to order Time Intervals (optional).</param>
		/// <returns>
		/// Returns an HTTP 200 status code and the requested list of Time Intervals,
		/// or HTTP 500 status code if there is an error.
		/// </returns>
		[ProducesResponseType(200, Type = typeof(IEnumerable<TimeInterval>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("")]
		[HttpGet]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> List(bool? includeDeleted = null, int numberOfItems = 25, int page = 1, string? filter = "", string? orderBy = null)
		{
			try
			{
				var timeIntervals = new List<TimeInterval>();
				int totalNumberOfItems = 0;
				int unfilteredCount = 0; // Declare unfiltered count

				// Check if we should include deleted Time Intervals; select method depending on this.
				if (includeDeleted.HasValue && includeDeleted.Value == true)
				{
					totalNumberOfItems = _timeIntervalManager.CountAll(filter);
					// The filter is passed on even when null; UnfilteredCount treats null the same
					// as empty.
					unfilteredCount = this.UnfilteredCount(true, filter!, totalNumberOfItems);

					// The count is taken first so that out-of-range page requests skip the fetch
					// and return an empty list while the pagination metadata still reports the
					// real total.
					if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
						timeIntervals = _timeIntervalManager.GetAll(numberOfItems, page, filter, orderBy).ToList();
				}
				else
				{
					// Only retrieve and calculate Non-deleted Time Intervals.
					totalNumberOfItems = _timeIntervalManager.CountAllActive(filter);
					unfilteredCount = this.UnfilteredCount(false, filter!, totalNumberOfItems);

					if (ValidationHelper.ValidPaginationGetAll(totalNumberOfItems, numberOfItems, page))
						timeIntervals = _timeIntervalManager.GetAllActive(numberOfItems, page, filter, orderBy).ToList();
				}

				// The unfiltered count goes out as a header so a client can tell "no matches for
				// this filter" apart from "no Time Intervals at all".
				var apiCollection = ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					timeIntervals,
					new Pagination(totalNumberOfItems, page, numberOfItems),
					new Dictionary<string, string> { { "X-Unfiltered-Number-Of-Items", unfilteredCount.ToString() } });
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(
					(int)HttpStatusCode.InternalServerError,
					$"Could not get Time Intervals");

				// The request URI is logged together with the same message returned to the client,
				// so a log entry can be matched to the response.
				_logger.LogError(ex, "Uri: '{TimeIntervalsController_List_RequestUri}', {TimeIntervalsController_List__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
				return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Returns the count without a filter, for the X-Unfiltered-Number-Of-Items header. With an
		/// empty or null filter the filtered total already equals it, which saves a second count
		/// query; otherwise the count is taken again over all or only active items, matching
		/// includeDeleted.
		/// </summary>
		private int UnfilteredCount(bool includeDeleted, string filter, int totalNumberOfItems)
		{
			if (string.IsNullOrEmpty(filter))
				return totalNumberOfItems; // No filter, totalNumberOfItems is the unfiltered count.

			return includeDeleted
				? _timeIntervalManager.CountAll() // Unfiltered count with deleted items
				: _timeIntervalManager.CountAllActive(); // Unfiltered count without deleted items
		}

		/// <summary>
		/// Retrieves a specific Time Interval by its unique identifier.
		/// </summary>
		/// <param name="id">The ID of the Time Interval to retrieve.</param>
		/// <returns>Returns an HTTP 200 status code and the requested Time Interval,
		/// or an HTTP 404 status code if the Time Interval is not found, or HTTP 500 status code if there is an error.</returns>
		[ProducesResponseType(200, Type = typeof(TimeInterval))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}")]
		[ActionName("GetById")]
		[HttpGet]
		[Authorize(Policy = "Authenticated")]
		public ActionResult<ApiCollection> Get(int id)
		{
			try
			{
				var data = _timeIntervalManager.GetById(id);

				// A null result from the manager is reported as 404 with the requested id in the
				// message.
				if (data == null)
				{
					var noContentApiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"The provided Time Interval id '{id}' does not match with any of the existing Time Intervals.");
					return NotFound(noContentApiCollection);
				}
				else
				{
					var apiCollection = ApiCollectionHelper.GetOkApiCollection(
						HttpContext,
						data);
					return Ok(apiCollection);
				}
			}
			catch (Exception ex)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(
						(int)HttpStatusCode.InternalServerError,
						$"Could not get Time Interval");

				_logger.LogError(ex, "Uri: '{TimeIntervalsController_Get_RequestUri}', {TimeIntervalsController_Get__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
				return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Retrieves Time Intervals by quantity and unit.
		/// </summary>
		/// <param name="quantity">The quantity of the Time Interval.</param>
		/// <param name="unit">The unit of the Time Interval.</param>
		/// <returns>Returns an HTTP 200 status code and the requested Time Intervals,
		/// or an HTTP 404 status code if the Time Intervals are not found, or HTTP 500 status code if there is an error.</returns>
		[ProducesResponseType(200, Type = typeof(List<TimeInterval>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("GetByQuantityUnit")]
		[ActionName("GetByQuantityUnit")]
		[HttpGet]
		[Authorize(Policy = "Authenticated")]
		public ActionResult<ApiCollection> GetByQuantityUnit(int quantity, int unit)
		{
			try
			{
				var data = _timeIntervalManager.GetByQuantityUnit(quantity, unit);

				// Only a null result leads to 404; an empty list from the manager is still
				// returned as 200.
				if (data == null)
				{
					var noContentApiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"The provided Time Interval quantity '{quantity}' and unit '{unit}' does not match with any of the existing Time Intervals.");
					return NotFound(noContentApiCollection);
				}
				else
				{
					var apiCollection = ApiCollectionHelper.GetOkApiCollection(
						HttpContext,
						data);
					return Ok(apiCollection);
				}
			}
			catch (Exception ex)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(
						(int)HttpStatusCode.InternalServerError,
						$"Could not get Time Interval");

				_logger.LogError(ex, "Uri: '{TimeIntervalsController_Get_RequestUri}', {TimeIntervalsController_Get__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
				return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Adds a new Time Interval.
		/// </summary>
		/// <param name="data">The Time Interval to add.</param>
		/// <param name="correlationId">Correlation Id as string.</param>
		/// <param name="timeIntervalConfigurationId">Time Interval Configuration Id.</param>
		/// <returns>Returns an HTTP 201 status code and the added Time Interval,
		/// or an HTTP 400 status code if the input is invalid,
		/// or HTTP 500 status code if there is an error.</returns>
		[ProducesResponseType(200, Type = typeof(TimeInterval))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("")]
		[ActionName("Add")]
		[HttpPost]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Add(TimeInterval data, Guid? correlationId = null, int? timeIntervalConfigurationId = null)
		{
			try
			{
				// Any client-supplied id is cleared so Save always treats the body as a new Time
				// Interval, never as an update of an existing row.
				data.TimeIntervalId = null;

				var validationErrors = ValidationHelper.ValidateItem(data);

				// The duplicate check runs even when ValidateItem already found errors, so the
				// caller gets every problem in a single 400 response.
				if (!_timeIntervalManager.IsAvailable(data.Quantity, (int)data.Unit))
				{
					validationErrors.Add(new Error()
					{
						Title = "Time Interval",
						Message = $"Time Interval combination quantity and unit already in use on another Time Interval",
					});
				}

				// Nothing is saved unless both item validation and the quantity/unit uniqueness
				// check pass.
				if (validationErrors.Count > 0)
				{
					var errorCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Input error(s)", validationErrors);
					return BadRequest(errorCollection);
				}

				// One correlation id is generated at most once and then shared by both the
				// interval save and the configuration save, so the two writes can be traced
				// together.
				correlationId ??= Libraries.Common.Generic.SequentialGuid.NewSequentialGuid();

				var timeInterval = _timeIntervalManager.Save(data, correlationId.Value);

				try
				{
					if (timeIntervalConfigurationId.HasValue)
					{
						var existingTimeInterval = _timeIntervalConfigManager.GetById(timeIntervalConfigurationId.Value);

						// Add created Time Interval to configuration if it does not already exist
						if (existingTimeInterval != null && !existingTimeInterval.TimeIntervals.Any(ti => ti.TimeIntervalId == timeInterval.TimeIntervalId))
						{
							existingTimeInterval.TimeIntervals.Add(timeInterval);

							_timeIntervalConfigManager.Save(existingTimeInterval, correlationId.Value);
						}
					}
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Uri: '{TimeIntervalsController_Add_RequestUri}', Could not add Time Interval '{TimeIntervalsController_Add_TimeIntervalId}' to Time Interval Configuration '{TimeIntervalsController_Add_TimeIntervalConfigurationId}'", HttpContext.GetRequestUriString(), timeInterval.TimeIntervalId, timeIntervalConfigurationId);
				}

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					timeInterval);
				// The Location header is taken from the collection's Href as built for the saved
				// item.
				return Created(apiCollection.Collection.Href, apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(
					(int)HttpStatusCode.InternalServerError,
					"Failed to add Time Interval");

				_logger.LogError(ex, "Uri: '{TimeIntervalsController_Add_RequestUri}', {TimeIntervalsController_Add__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
				return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Edit existing Time Interval.
		/// </summary>
		/// <param name="id">Time Interval Id.</param>
		/// <param name="data">Containing data.</param>
		/// <param name="correlationId">Correlation Id (optional).</param>
		/// <returns>The edited Time Interval.</returns>
		[ProducesResponseType(200, Type = typeof(TimeInterval))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpPut]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Edit(int id, TimeInterval data, Guid? correlationId = null)
		{
			try
			{
				var timeIntervalData = _timeIntervalManager.GetById(id);

				if (timeIntervalData == null)
				{
					var noContentApiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"The provided Time Interval id '{id}' does not match with any of the existing Time Intervals.");
					return NotFound(noContentApiCollection);
				}

				// The route id overrides any id in the body, so an edit can only ever target the
				// record that was looked up above.
				data.TimeIntervalId = id;

				var validationErrors = ValidationHelper.ValidateItem(data);

				bool isAvailable;

				// An unchanged quantity and unit counts as available, because the existence check
				// would otherwise find this very record and reject its own edit.
				if (timeIntervalData!.Quantity == data.Quantity! && timeIntervalData!.Unit == data.Unit!)
				{
					isAvailable = true;
				}
				else
				{
					isAvailable = _timeIntervalManager.IsAvailable(data.Quantity, (int)data.Unit);
				}

				if (!isAvailable)
				{
					validationErrors.Add(new Error()
					{
						Title = "Time Interval",
						Message = $"Time Interval combination quantity and unit already in use on another Time Interval",
					});
				}

				if (validationErrors.Count > 0)
				{
					var errorCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.BadRequest, "Input error(s)", validationErrors);
					return BadRequest(errorCollection);
				}

				// A correlation id is generated only when the caller did not supply one, so calls
				// made by one caller can share its id.
				timeIntervalData = _timeIntervalManager.Save(data, correlationId ?? Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					timeIntervalData);
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(
					(int)HttpStatusCode.InternalServerError,
					"Failed to edit Time Interval Configuration");

				_logger.LogError(ex, "Uri: '{TimeIntervalsController_Edit_RequestUri}', {TimeIntervalsController_Edit__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
				return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Restore existing Time Interval.
		/// </summary>
		/// <param name="id">Time Interval Id.</param>
		/// <param name="correlationId">Correlation Id (optional).</param>
		/// <returns>The status of the restore action.</returns>
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}/Restore")]
		[HttpPut]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
		{
			try
			{
				// Restore's result is not checked; if no exception is thrown the response is
				// always Ok, whatever id was given.
				_timeIntervalManager.Restore(id, correlationId ?? Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					ActionStatus.Ok.ToString());
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(
					(int)HttpStatusCode.InternalServerError,
					$"Failed to restore Time Interval with Id: {id}");

				_logger.LogError(ex, "Uri: '{TimeIntervalsController_Restore_RequestUri}', {TimeIntervalsController_Restore__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
				return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
			}
		}

		/// <summary>
		/// Delete existing Time Interval.
		/// </summary>
		/// <param name="id">Time Interval Id.</param>
		/// <param name="correlationId">Correlation Id (optional).</param>
		/// <returns>The status of the delete action.</returns>
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("{id:int}")]
		[HttpDelete]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
		{
			// Only the id is filled in on the entity handed to Delete. This action has no
			// try/catch, so a failure here is not turned into the Error collection the other
			// actions return.
			_timeIntervalManager.Delete(new TimeInterval { TimeIntervalId = id }, correlationId ?? Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

			// The status string sent back is Deleted, as the other controllers' deletes send.
			var apiCollection = ApiCollectionHelper.GetOkApiCollection(
				HttpContext,
				ActionStatus.Deleted.ToString());
			return Ok(apiCollection);
		}

		/// <summary>
		/// Checks if quantity/unit is available.
		/// </summary>
		/// <param name="quantity">Time Interva quantity.</param>
		/// <param name="unit">Time Interval unit.</param>
		/// <param name="id">Time Interval id.</param>
		/// <returns>True if the quantity/unit combination is available.</returns>
		[ProducesResponseType(200, Type = typeof(bool))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(400, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[Route("IsAvailable")]
		[Route("{id:int}/IsAvailable")]
		[HttpGet]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> IsAvailable(int quantity, int unit, int? id = null)
		{
			try
			{
				var isAvailable = false;

				// Check if the provided id matches an existing Time Interval
				if (id.HasValue)
				{
					var timeInterval = _timeIntervalManager.GetById(id.Value);

					if (timeInterval == null)
					{
						var noContentApiCollection = ApiCollectionHelper.GetApiCollection((int)HttpStatusCode.NotFound, $"The provided Time Interval id '{id}' does not match with any of the existing Time Interval Configurations.");
						return NotFound(noContentApiCollection);
					}

					// Run checks in order of expected most common to least common outcome.

					if (timeInterval.Quantity == quantity && (int)timeInterval.Unit == unit)
						isAvailable = true;
				}

				if (!isAvailable)
				{
					isAvailable = _timeIntervalManager.IsAvailable(quantity, unit);
				}

				var apiCollection = ApiCollectionHelper.GetOkApiCollection(
					HttpContext,
					isAvailable);
				return Ok(apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(
					(int)HttpStatusCode.InternalServerError,
					$"Could not check if quantity/unit is available for Time Interval");

				_logger.LogError(ex, "Uri: '{TimeIntervalsController_IsAvailable_RequestUri}', {TimeIntervalsController_IsAvailable__ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
				return StatusCode((int)HttpStatusCode.InternalServerError, apiCollection);
			}
		}
	}
}
