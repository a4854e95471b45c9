/*
 * Serves read endpoints for monitored resources and wraps each result in a collection-style
 * ApiCollection; any exception becomes a logged 500 response. The two id-based lookups first read
 * the caller's resource access. They then build a cache key from every query value plus that
 * access key, and LazyCache builds the collection once per key for ten seconds. The service and
 * custom metadata lookups call their managers directly, with no caching. Private helpers count
 * filtered resources, compose log lines for actions, clear list and status cache prefixes, and
 * attach live tags to a resource. A nested DTO carries trimmed monitor view data with per-area
 * permission flags.
 */
using LazyCache;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Helpers;
using System.Net.Http.Headers;
using Gallerel.Libraries.Model.Api;
using Gallerel.Libraries.Model.Api.v2;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.SecretManagement;
using Gallerel.Libraries.Model.Helpers;
using Gallerel.Libraries.Common;

namespace Gallerel.WebAPICore.ApiControllers
{
	public partial class ResourcesController : ControllerBase
	{
		/// <summary>
		/// Shared and assignable static, so a change here is seen by every reader in the process.
		/// </summary>
		internal static string RoutePrefix = "Resources";

		/// <summary>
		/// Get Resources that match any of the Service (system) or Contract (message) ids or both.
		/// </summary>
		/// <param name="serviceIds">
		/// The service IDs - comma separated string, e.g. '0,1,23,25'. 
		/// Service IDs are defined in Gallerel configuration, so service id 0 could be 'WebSphere IIB'.
		/// </param>
		/// <param name="contractIds">
		/// The contract IDs - comma separated string, e.g. '0,1,23,25'.
		/// Contract IDs are defined by the Monitor Agent runtime, so contract id 0 could be 'Waiting on approval'.
		/// </param>
		/// <response code="200">Returns the requested resources.</response>
		/// <response code="404">If the item is null.</response>   
		[ProducesResponseType(200, Type = typeof(List<Resource>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]

		[Route("GetByServiceIdsOrContractIds")]
		[ActionName("GetByServiceIdsOrContractIds")]
		[HttpGet]
		[Authorize(Policy = "Authenticated")]
		public ActionResult<ApiCollection> GetByServiceIdsOrContractIds(string serviceIds = "", string contractIds = "", int monitorAgentId = -1, int categoryId = -1, int applicationId = -1, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "StatusCode DESC")
		{
			// Every failure, whether from the access lookup, the cache or the manager, lands in
			// the catch below and becomes a 500, so this action returns only 200 or 500.
			try
			{
				// The caller's access does two jobs: it is passed to the resource manager to limit
				// the rows, and its CacheKey is part of the cache key, so callers with different
				// access never share an entry.
				var access = _userService.GetCurrentResourceAccess();

				// Every parameter goes into the key, so each distinct page, filter or order is
				// cached on its own. Example: serviceIds "0,1", contractIds empty and the other
				// values left at their defaults join as "0,1__-1_-1_-1_-1_-1__StatusCode DESC_"
				// followed by the access key.
				var accessCacheKey = string.Join("_", new[] { serviceIds, contractIds, monitorAgentId.ToString(), categoryId.ToString(), applicationId.ToString(), numberOfItems.ToString(), page.ToString(), filter, orderBy, access.CacheKey });
				// The method-specific prefix keeps these keys apart from other cached lookups that
				// may build the same joined string.
				var cacheKey = $"Resources_GetByServiceIdsOrContractIds_{accessCacheKey}";

				// LazyCache runs this factory once per key even when requests arrive together. The
				// entry has an absolute expiry ten seconds from now, so results may lag the
				// database by up to that long.
				var collection = _cache.GetOrAdd(cacheKey, () =>
				{
					// Href, links and queries are read from the HttpContext of the request that
					// fills the entry, and later hits in the same ten-second window reuse them.
					var collection = new Collection()
					{
						Items = new List<Item>()
						{
							new ()
							{
								// The single ints are turned into strings so they go through the
								// same list parser as the comma-separated ids. The literal false
								// fills the sixth argument for every call from this action.
								Data = _resourceManager.GetResourcesByServiceIdsOrContractIds(access,
									Other.GetIntListFromString(serviceIds), Other.GetIntListFromString(contractIds), Other.GetIntListFromString(monitorAgentId.ToString()), Other.GetIntListFromString(categoryId.ToString()), Other.GetIntListFromString(applicationId.ToString()), false, numberOfItems, filter, page, orderBy),
								Href = HttpContext.RemovePaginationParametersFromRequestUri(),
								Links = new List<Link>()
								{
									HttpContext.GetLinkForCurrentController()
								}
							}
						},
						Links = new List<Link>
						{
							HttpContext.GetLinkForCurrentController()
						},
						Template = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.CreateTemplate<Resource>(),
						Queries = new List<object>
						{
							HttpContext.GetAllQueryForCurrentController(access)
						}
					};

					// The raw Collection is what gets cached; it is converted for the current
					// request after the cache call.
					return collection;
				}, DateTimeOffset.UtcNow.AddSeconds(10));

				// The conversion runs on every request, cached or not, using the current
				// HttpContext.
				var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(
					HttpContext, collection);

				return Ok(
					apiCollection);
			}
			catch (Exception ex)
			{
				// The error text includes both raw id strings, so the log shows exactly which
				// lookup failed.
				var apiCollection = ApiCollectionHelper.GetApiCollection(500,
					$"Failed to get resources by service ids or contract ids: {serviceIds}; {contractIds} ", ex);

				// The message template uses named placeholders, so structured logging stores the
				// URI and error text as separate properties.
				_logger.LogError(ex, "Uri: '{ResourcesController_GetByServiceIdsOrContractIds_RequestUri}', {ResourcesController_GetByServiceIdsOrContractIds_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(500, apiCollection);
			}
		}

		/// <summary>
		/// Gets the status (metrics) for a Resource, Service, and/or Contract Id.
		/// </summary>
		/// <param name="ids">
		/// The Contract IDs - comma separated string, e.g. '0,1,23,25'.
		/// Contract IDs are defined by the Monitor Agent runtime, so contract id 0 could be 'Waiting on approval'.
		/// </param>
		/// <response code="200">Returns the requested status.</response>
		[ProducesResponseType(200, Type = typeof(Dictionary<int, MonitorStatusCode>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]

		[Route("StatusByContractIds")]
		[ActionName("StatusByContractIds")]
		[HttpGet]
		[Authorize(Policy = "Authenticated")]
		public ActionResult<ApiCollection> StatusByContractIds(string ids = null)
		{
			// Same shape as the lookup above: access first, cached collection for ten seconds, 500
			// on any exception.
			try
			{
				// Access is applied here as well, so the status only covers resources this caller
				// may see.
				var access = _userService.GetCurrentResourceAccess();
				// The key is the shared prefix, the raw ids text, an underscore and the access
				// key. With ids "3,7" it is prefix + "3,7_" + access key. With ids null,
				// interpolation inserts nothing, giving prefix + "_" + access key.
				// InvalidateListCache clears entries under this same prefix.
				var collection = _cache.GetOrAdd($"{StatusByContractIdsCacheKeyPrefix}{ids}_{access.CacheKey}", () =>
				{
					// The ids string is parsed into ints before the manager call; the access
					// object limits the result.
					var data = _resourceManager.StatusByContractIds(access,
						Helpers.Other.GetIntListFromString(ids));

					var collection = new Collection()
					{
						Items =
						[
							new()
							{
								// The item Href is derived from the data itself, and the
								// collection Href is the base request URI, not the full query
								// string.
								Data = data,
								Href = ApiCollectionHelper.GetHrefForItem(data, HttpContext)
							}
						],
						Href = HttpContext.GetBaseRequestUri()
					};

					// Only the Collection is cached; it is wrapped for the current request below.
					return collection;
				}, DateTimeOffset.UtcNow.AddSeconds(10));

				var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(
					HttpContext, collection);

				return Ok(
					apiCollection);
			}
			catch (Exception ex)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(500,
					$"Failed to get status by Contract Ids: {ids} ", ex);

				_logger.LogError(ex, "Uri: '{ResourcesController_StatusByContractIds_RequestUri}', {ResourcesController_StatusByContractIds_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(500, apiCollection);
			}
		}


		/// <summary>
		/// Gets Services for a Resource Id.
		/// </summary>
		/// <remarks>Administrator only</remarks>
		/// <param name="id">The Resource ID.</param>
		/// <response code="200">Returns the requested Services.</response>
		[ProducesResponseType(200, Type = typeof(IEnumerable<Service>))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(404, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[HttpGet("{id:int}/Services")]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> GetServices(int id)
		{
			// Not cached, so each call reads the services for the resource fresh.
			try
			{
				// ToList materialises the sequence once, so the Count used for pagination matches
				// the data sent back.
				var data = _serviceManager.GetAllByResourceId(id, true).ToList();

				// The total in Pagination is the full list size, because the whole list is
				// returned in one response.
				var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, data,
					new Pagination(data.Count, -1, -1));

				// Returns 200 with the collection, including when the list is empty.
				return Ok(collection);
			}
			catch (Exception ex)
			{
				// The error text does not include the resource id; the request URI logged below
				// carries it.
				var apiCollection = ApiCollectionHelper.GetApiCollection(500,
					$"Could not get Services", ex);

				// Logged with the request URI so the failing resource id can be found.
				_logger.LogError(ex, "Uri: '{ResourcesController_GetServices_RequestUri}', {ResourcesController_GetService_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(500, apiCollection);
			}
		}

		/// <summary>
		/// Gets the Capabilities.
		/// </summary>
		/// <response code="201">Returns the requested Capabilities.</response>
		[ProducesResponseType(201, Type = typeof(CustomMetaData))]
		[ProducesResponseType(401, Type = typeof(Error))]
		[ProducesResponseType(500, Type = typeof(Error))]
		[ActionName("CustomMetaDatas")]
		[Route("CustomMetaDatas")]
		[HttpGet]
		[Authorize(Policy = "Administrator")]
		public virtual ActionResult<ApiCollection> CustomMetaDatas()
		{
			// Not cached; metadata definitions are read on every call.
			try
			{
				// Only the Resource repository type is requested, so definitions for other
				// repository types never appear in this response.
				var capabilities = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Resources); // Only Resource type right now

				// All definitions go back in one page; the pagination total is their count.
				var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, capabilities,
					new Pagination(capabilities.Count, -1, -1));

				// Returns 200 with the collection, including when no definitions exist.
				return Ok(collection);
			}
			catch (Exception ex)
			{
				var apiCollection = ApiCollectionHelper.GetApiCollection(500,
					$"Could not load Custom Meta Datas", ex);

				// The request URI and error text are logged as separate structured properties.
				_logger.LogError(ex, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}", HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(500, apiCollection);
			}
		}

		/// <summary>
		/// Counts all Resources if no filters are used, otherwise counts the filtered Resources without actually getting them.
		/// </summary>
		/// <param name="includeDeleted">True to include deleted Resources, false to exclude deleted.</param>
		/// <param name="filter">Search text filter to match Names (Name, UniqueIdentifier etc.) (can include filters in combination with OR and AND operators). Surround each variable part and action with percentage wildcard signs '%', example: %FilterName1% OR %FilterName2%. Use this format to match all relating to Application '%Application1': '%Application1% AND (%Failed% OR %Completed%))'.</param>
		/// <param name="statusCodes">Array of MonitorStatusCode to filter on.</param>
		/// <param name="monitorAgents">Array of Monitor Agent ID:s. Only show Resources that are published by a specific Monitor Agent (your access will limit the result).</param>
		/// <param name="categories">Array of Category ID:s. Only show Resources that belongs to a specific Category (your access will limit the result).</param>
		/// <param name="applications">Array of Application ID:s. Only show Resources that belongs to a specific Application (your access will limit the result).</param>
		/// <param name="resources">Array of Resource ID:s to be included in result. Only show Resources that match these ids (your access will limit the result).</param>
		/// <param name="totalNumberOfResources">Number of Resources extracted from a previous filtering. If it's greater than the number of filtered Resources or discovered Resources that we to the final count.</param>
		/// <param name="andOperator">Provided Custom Meta Data using AND operator instead of OR.</param>
		/// <param name="includedNames">If set, only Resource names that match these will be returned (your access will limit the result).</param>
		/// <param name="includedApplicationNames">If set, only Resource that have Application names that match these will be returned (your access will limit the result).</param>
		/// <param name="excludedResources">Array of Resource ID:s to exclude from result. All Resources that match these ids will be excluded from result (your access will limit the result).</param>
		/// <param name="tagIds">Optional comma-separated tag IDs to filter Resources by tags (AND semantics — Resource must have all specified tags).</param>
		private int UnfilteredCount(
			bool includeDeleted,
			string filter,
			List<MonitorStatusCode> statusCodes,
			List<int> monitorAgents,
			List<int> categories,
			List<int> applications,
			List<AutoHealingState> autoHealingStates,
			List<CustomMetaDataFilter> customMetaDataFilters,
			List<int> resources,
			List<string> includedNames,
			List<string> includedApplicationNames,
			List<int> excludedResources,
			bool andOperator,
			int totalNumberOfResources,
			List<int> tagIds)
		{
			// The result is never below totalNumberOfResources. For example, a filtered count of
			// 12 with a total of 40 gives 40, and a count of 55 with a total of 40 gives 55.
			int numberOfResources;

			// statusCodes, monitorAgents, categories, applications and autoHealingStates are
			// dereferenced without null checks, so callers must pass lists, empty ones included.
			// The name, application name, metadata and tag lists may be null. Only when every one
			// of these is empty is the manager count skipped.
			if (String.IsNullOrEmpty(filter) && statusCodes.Count == 0 && monitorAgents.Count == 0 && categories.Count == 0 && applications.Count == 0 && autoHealingStates.Count == 0 && (includedNames == null || includedNames.Count == 0) && (includedApplicationNames == null || includedApplicationNames.Count == 0) && (customMetaDataFilters == null || customMetaDataFilters.Count == 0) && (tagIds == null || tagIds.Count == 0))
			{
				// No extra filter was used, we simply default back to number of discovered Resources
				numberOfResources = totalNumberOfResources;
			}
			else
			{

				// Counts through the manager with includeDeleted, the agent, category and
				// application lists, the resource include and exclude lists, the name lists and
				// andOperator.
				numberOfResources = _resourceManager.CountAll(
					includeDeleted,
					null,
					null,
					monitorAgents,
					categories,
					applications,
					null,
					null,
					resources,
					includedNames,
					includedApplicationNames,
					excludedResources,
					andOperator,
					null);
			}


			// We need to match with other filtered or discovered resources.
			return Math.Max(numberOfResources, totalNumberOfResources);
		}
		/// <summary>
		/// Builds one comma-joined line. For example, action "Restart" with method "POST" starts
		/// "Attempting to execute action 'Restart' (Method: 'POST'), on Resource ...".
		/// resource.ResourceId must have a value, or .Value throws.
		/// </summary>
		private static string CreateLogMessage(ExecuteAction data, Resource resource, MonitorView monitorView, MonitorAgent monitorAgent, string body = null, string query = null)
		{
			List<string> logMessage =
			[
				$"Attempting to execute action '{data.Name}' (Method: '{data.Method}')",
				$"on Resource '{resource.Name}' (ID: '{resource.ResourceId.Value}')",
				$"Monitor View '{monitorView.Name}' (ID: '{monitorView.MonitorViewId}')",
				$"Monitor Agent '{monitorAgent.Name}' (ID: '{monitorAgent.MonitorAgentId}')"
			];

			// A null query or body is left out entirely, but an empty string is still added as ''.
			// The query always comes before the body.
			if (query != null) logMessage.Add($"Query string: '{query}'");

			if (body != null) logMessage.Add($"Body: '{body}'");

			return string.Join(", ", logMessage);
		}

		/// <summary>
		/// Overload for named lookups: it treats the action as a GET with no query or body, then
		/// puts the identifier last.
		/// </summary>
		private static string CreateLogMessage(string identifier, string actionName, Resource resource, MonitorView monitorView, MonitorAgent monitorAgent)
		{
			ExecuteAction data = new() { Name = actionName, Method = "GET" };

			var logMessage = CreateLogMessage(data, resource, monitorView, monitorAgent);

			// Appended after the base message, so the identifier is always the final part of the
			// line.
			logMessage += $", Identifier: '{identifier}'";

			return logMessage;
		}
		/// <summary>
		/// Takes no argument, so it clears every cached list and status view under these prefixes
		/// for all callers and all access keys at once.
		/// </summary>
		private void InvalidateListCache()
		{
			// StatusByContractIdsCacheKeyPrefix is the prefix used by StatusByContractIds, so
			// cached contract statuses are cleared here as well.
			_cache.Invalidate([
				ListCacheKeyPrefix,
				"GetResourcesByMonitorViewId_",
				"StatusCount",
				StatusByServiceIdsCacheKeyPrefix,
				StatusByContractIdsCacheKeyPrefix,
				"Integrations_MonitorViews_Status_"
			]);
		}

		/// <summary>
		/// Fills Tags in place and returns the same instance, so the caller's object is changed. A
		/// null resource is returned as null without a tag lookup.
		/// </summary>
		private Resource WithTags(Resource resource)
		{
			if (resource is null) return resource;

			// Deleted tags are left out of the list placed on the resource.
			resource.Tags = _tagManager.GetByItem(resource, includeDeleted: false);
			return resource;
		}

	/// <summary>
	/// Nested data holder that pairs the trimmed monitor views with one permission flag per feature
	/// area.
	/// </summary>
	[System.Serializable]
	public class ResourceMonitorViewPermissionDetails
	{
		/// <summary>
		/// Holds MonitorViewLight copies, so only an id, name and description per view are
		/// serialised.
		/// </summary>
		public List<MonitorViewLight> MonitorViews { get; set; }
		public bool PermissionActions { get; set; }
		public bool PermissionMetrics { get; set; }
		public bool PermissionHistoricalEvents { get; set; }
		public bool PermissionArticles { get; set; }
		public bool PermissionRepository { get; set; }

		// Minimal DTO to avoid exposing full MonitorViews objects
		[System.Serializable]
		public class MonitorViewLight
		{
			public int MonitorViewId { get; set; }
			public string Name { get; set; }
			public string Description { get; set; }

			/// <summary>
			/// Copies three values from the given view. MonitorViewId must have a value, or .Value
			/// throws, and a null monitorView throws as well.
			/// </summary>
			public MonitorViewLight(MonitorView monitorView)
			{
				this.MonitorViewId = monitorView.MonitorViewId.Value;
				this.Name = monitorView.Name;
				this.Description = monitorView.Description;
			}
		}
	}
	}
}
