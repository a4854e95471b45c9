/*
 * Serves two GET endpoints over monitor event history. Search checks the caller's access to a
 * monitor view and its MessageView permission, and reads the search from JSON. It picks the log
 * databases in the time range, runs a count query to keep only databases with hits, then fetches
 * one page of events into a Collection+JSON response. StatusHistory, for administrators, returns
 * every event between two times with optional resource, view or name filters, and caches the built
 * collection for 30 seconds under a key made from its arguments. The private helpers recursively
 * map the request's filter tree onto the search filter types.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.MonitorSearch;
using Gallerel.Libraries.Model.Api.v4.MonitorSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.MonitorSearch;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Services;
using LazyCache;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Collection_Json = Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebApiCore.ApiControllers
{
	[ApiController]
	[Route("api/MonitorEvents")]
	public class MonitorEventsController(ILogger<MonitorEventsController> logger, IAppCache cache, LogDatabasesManager logDatabasesManager, MonitorEventManager monitorEventManager, MonitorViewService monitorViewService) : ControllerBase
	{
		private readonly ILogger<MonitorEventsController> _logger = logger;
		private readonly IAppCache _cache = cache;
		private readonly LogDatabasesManager _logDatabasesManager = logDatabasesManager;
		private readonly MonitorEventManager _monitorEventManager = monitorEventManager;
		private readonly MonitorViewService _monitorViewService = monitorViewService;

		[WebApiCustomContractResolver]
		[HttpGet]
		[ActionName("Search")]
		[ProducesResponseType(typeof(IEnumerable<MonitorEvent>), 200)]
		[ProducesResponseType(typeof(Error), 500)]
		[ProducesResponseType(typeof(Error), 401)]
		[Route("Search")]
		[Authorize(Policy = "Authenticated")]
		public ActionResult<ApiCollection> Search(int monitorViewId, string searchJson)
		{
			// Check if user have access to monitorView and either return resource or send an 401.
			var (statusCode, errorMessage, monitorView) = _monitorViewService.GetMonitorViewIfUserHaveAccess(monitorViewId);
			// A null view means the caller may not use it, and the status code and message from
			// the service are passed back unchanged.
			if (monitorView is null)
			{
				return StatusCode(statusCode, errorMessage);
			}

			// Check if user have Permissions
			if (!monitorView.IsPermitted(PermissionObjectTypes.MessageView))
			{
				ApiCollection apiErrorCollection = ApiCollectionHelper.GetApiCollection(401, "Unauthorized, You are not allowed to view the history events of this Monitor View");

				// View Monitor Events in Monitor View.
				return StatusCode(401, apiErrorCollection);
			}

			// No extra query values are built here, so the default (null) reaches
			// GetApiCollectionFromCollection.
			Dictionary<string, string> _query = default;

			// Total Number of items available
			long totalNumberOfItemsAvailable = 0;

			// CorrelationId
			Guid correlationId = SequentialGuid.NewSequentialGuid();

			// To see elapsed time of Search-operation
			var stopWatch = new Stopwatch();
			stopWatch.Start();

			_logger.LogInformation("{correlationId} Start history searching in Monitor View Id '{monitorViewId}' ", correlationId, monitorViewId);

			// The search JSON must carry From, because its Value is read below with no default;
			// only To gets one.
			MonitorSearchJson json = JsonConvert.DeserializeObject<MonitorSearchJson>(searchJson);

			if (json.To == null)
			{
				// A missing upper bound makes the search run up to the moment of the request.
				json.To = DateTimeOffset.UtcNow;
			}
			var collection = new Collection_Json.Collection
			{
				Items = []
			};

			var databases = _logDatabasesManager
				.SelectLogDatabasesInInterval(json.From.Value.UtcDateTime, json.To.Value.UtcDateTime, true).ToList();

			var criteria = new SearchParameters
			{
				From = json.From.Value.UtcDateTime,
				To = json.To.Value.UtcDateTime,
				CorrelationId = correlationId,
				Page = json.Page,
				NumberOfItems = json.NumberOfItems,
				LogDatabases = databases,
				FilterGroups = ConvertToFilterGroups(json.FilterGroups)
			};
			// If the view yields no searchable resources, the count and search are skipped and the
			// response has no items and a total of 0.
			criteria.Resources = _monitorEventManager.MonitorSearchResources(criteria, monitorViewId);

			if (criteria.Resources.Count > 0)
			{
				string criteriaAsJson = JsonConvert.SerializeObject(criteria);

				var searchCount = _monitorEventManager.MonitorSearchCount(criteria);
				// The count runs first so that the total for pagination is known and empty
				// databases can be dropped before the paged search.
				if (searchCount.SearchCountInLogDatabases.Count > 0)
				{
					totalNumberOfItemsAvailable = searchCount.TotalNumberOfItemsAvailable;

					// Keeps only databases whose count is above zero: with counts 5, 0 and 2
					// across three databases, only the first and third are searched, while the
					// total stays at 7.
					criteria.LogDatabases = databases.Where(
						db =>
							searchCount.SearchCountInLogDatabases.Any(
								c => c.TotalNumberOfItemsAvailable > 0 && c.LogDatabaseId == db.LogDatabaseId.Value))
						.ToList();

					// Page and NumberOfItems in the criteria decide which slice of the matching
					// events is returned.
					var results = _monitorEventManager.MonitorSearch(criteria, monitorViewId);
					foreach (var resultRow in results)
					{
						collection.Items.Add(
							new Item
							{
								Data = resultRow
							});
					}
				}
			}

			stopWatch.Stop();
			_logger.LogInformation("{correlationId} Ended history search [Total time used: {elapsedMilliseconds} ms]", correlationId, stopWatch.ElapsedMilliseconds);
			stopWatch.Reset();

			// Add search hypermedia links in ApiCollection
			// 1. Current Search URL
			collection.Href = HttpContext.GetRequestUri(); // Get client-side request adding query-parameters

			// Add pagination
			collection.Pagination = new Pagination { Page = json.Page, NumberOfItems = json.NumberOfItems, TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable };

			// Turns the filled collection, with its href and pagination, into the response
			// envelope.
			var collectionApiResult = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection, _query);

			return Ok(collectionApiResult);
		}

		[HttpGet]
		[ProducesResponseType(typeof(bool), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 400)]
		[ProducesResponseType(typeof(Error), 500)]
		[Route("StatusHistory")]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> GetStatusHistory(int? resourceId = null, int? monitorViewId = null, string resourceName = null, DateTime? from = null, DateTime? to = null)
		{
			try
			{
				// Always default from = -90 days and to UTC Now
				from ??= DateTime.UtcNow.AddDays(-90);
				// Both bounds are set before the key is built, so the key holds concrete times.
				to ??= DateTime.UtcNow;

				// String.Join treats null parts as empty, so resourceId 7 with no view or name
				// gives "7___" followed by from and to. Defaulted bounds include the current time,
				// so such requests get a different key each time.
				var cacheKey = String.Join('_', resourceId?.ToString(), monitorViewId?.ToString(), resourceName?.ToString(), from.ToString(), to.ToString());
				// The factory runs only when the key is missing, and the entry expires 30 seconds
				// after it is added, whatever its use.
				ApiCollection resultGet = _cache.GetOrAdd("MonitorEvents_StatusHistoryBetweenTimes_" + cacheKey, () =>
				{
					var logDatabases = _logDatabasesManager.SelectLogDatabasesInInterval(from.Value, to.Value, false);
					var monitorEventsInTimespan = _monitorEventManager.GetAllBetweenTimes(logDatabases, from.Value, to.Value, resourceId, monitorViewId, resourceName);

					// Build Collection+JSon
					ApiCollection result = ApiCollectionHelper.GetOkApiCollection(HttpContext, monitorEventsInTimespan, new Pagination(monitorEventsInTimespan.Count, 1, monitorEventsInTimespan.Count));

					return result;
				}, DateTimeOffset.UtcNow.AddSeconds(30));

				return Ok(resultGet);
			}
			catch (Exception error)
			{
				// Return ApiCollection
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get monitor event histories", error);

				// The request URI goes into the log entry so the failing call can be matched to
				// its error.
				_logger.LogError(error, "Uri: '{MonitorEvents_GetStatusHistory_RequestUri}', {MonitorEvents_GetStatusHistory_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());
				return StatusCode(500, apiCollection);
			}
		}

		/// <summary>
		/// Walks nested groups to any depth, copying order and the operator as its integer value. A
		/// null list maps to null and an empty list to an empty list.
		/// </summary>
		private List<FilterGroup> ConvertToFilterGroups(List<MonitorSearchFilterGroup> filterGroups)
		{
			if (filterGroups != null)
			{
				var result = new List<FilterGroup>();
				foreach (MonitorSearchFilterGroup relation in filterGroups)
				{
					result.Add(
						new FilterGroup
						{
							DisplayOrder = relation.Order,
							LogicalOperatorId = (int)relation.Operator,
							Filters = ConvertToFilters(relation.Filters),
							FilterGroups = ConvertToFilterGroups(relation.FilterGroups)
						});
				}
				return result;
			}
			return null;
		}


		/// <summary>
		/// Maps each filter's type, order, operators and value one to one; null input returns null,
		/// as for groups.
		/// </summary>
		private List<Filter> ConvertToFilters(List<MonitorSearchFilter> filters)
		{
			if (filters != null)
			{
				var result = new List<Filter>();
				foreach (MonitorSearchFilter condition in filters)
				{
					var filter = new Filter
					{
						FilterType = condition.Type,
						DisplayOrder = condition.Order,
						LogicalOperatorId = (int)condition.Operator,
						MathematicalOperatorId = condition.MathematicalOperatorId,
						Value = condition.Value
					};

					// Only this filter type copies the condition's Id into ResourceDetailId; for
					// any other type the Id is not used.
					if (condition.Type == FilterType.ResourceIsSameAsResourceAndResourceDetailId)
					{
						filter.ResourceDetailId = condition.Id;
					}
					result.Add(filter);
				}
				return result;
			}
			return null;
		}
	}
}
