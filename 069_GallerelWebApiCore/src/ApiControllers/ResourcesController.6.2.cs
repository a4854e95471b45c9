/*
 * Serves read-only GET endpoints of a resources API controller and returns manager results wrapped
 * as ApiCollection responses. It also holds private helpers that count resources and build action
 * log text. The two lookup actions build a cache key from all of their query parameters plus the
 * current user's role id list. They build a Collection inside LazyCache's GetOrAdd with a
 * ten-second absolute expiry, then convert it to an ApiCollection on each request. The services
 * and custom metadata actions call their managers directly, with no cache. All four actions catch
 * any exception, log it with the request URI and return a 500 ApiCollection.
 */
using System.Collections.Immutable;

using ICSharpCode.SharpZipLib.Core;

using LazyCache;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v2;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Metrics.Control;
using Gallerel.WebAPICore.Helpers;
using Gallerel.WebAPICore.Models.JsonConverterOutput;
using Gallerel.WebAPICore.Repositories;

namespace Gallerel.WebAPICore.ApiControllers;

public partial class ResourcesController : ControllerBase
{
	/// <summary>
	/// Gets Resources by Service Ids or Contract Ids.
	/// </summary>
	/// <returns>An instance of Collection_Json Array that contains the items for the current page.</returns>
	[HttpGet]
	[ProducesResponseType(typeof(List<Resource>), 200)]
	[ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
	[ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
	[ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
	[Route("GetByServiceIdsOrContractIds")]
	[ActionName("GetByServiceIdsOrContractIds")]
	[Authorize(Policy = "Authenticated")]
	public ActionResult<ApiCollection> GetByServiceIdsOrContractIds(string serviceIds = "", string contractIds = "", 
		int monitorAgentId = -1,
		int categoryId = -1, 
		int applicationId = -1, 
		int numberOfItems = -1, 
		int page = -1, string filter = "", 
		string orderBy = "StatusCode DESC")
	{
		try
		{
			// Joining every parameter and the role list gives requests with different parameters
			// or roles separate cache entries. Null service or contract ids become empty segments,
			// because string.Join treats null as empty. For example, serviceIds "1,2" with the
			// other defaults gives "1,2__-1_-1_-1_-1_-1__StatusCode DESC_" followed by the role
			// list.
			var cacheKey = string.Join("_",
				serviceIds?.ToString(),
				contractIds?.ToString(),
				monitorAgentId.ToString(),
				categoryId.ToString(),
				applicationId.ToString(),
				numberOfItems.ToString(),
				page.ToString(),
				filter,
				orderBy,
				Other.GetRoleIdList(_userService.GetCurrentUser()));

			// The factory runs only on a cache miss, and identical requests within ten seconds
			// reuse the stored Collection. Its Href values come from the HttpContext of the
			// request that filled the entry, so later hits within the window return those same
			// links.
			var result = _cache.GetOrAdd($"Resources_GetByServiceIdsOrContractIds_{cacheKey}", () =>
			{
				// The comma-separated id strings are parsed into int lists here. The -1 defaults
				// for agent, category, application, item count and page are passed through
				// unchanged, so their meaning is left to the manager.
				var resources = _resourceManager.GetAllByServiceIdsOrContractIds(
					_userService.GetCurrentUser().Roles.GetUniqueItemIds(),
					Other.GetIntListFromString(serviceIds),
					Other.GetIntListFromString(contractIds),
					monitorAgentId,
					categoryId,
					applicationId,
					numberOfItems,
					page,
					filter,
					orderBy);

				// Each resource becomes its own Item with a per-item href. Pagination is built
				// from the count of the list the manager returned, together with the requested
				// page and page size.
				var collection = new Collection
				{
					Items = resources.Select(i => new Item
					{
						Data = i,
						Href = ApiCollectionHelper.GetHrefForItem(i, this.HttpContext),
					}).ToList(),// Items MUST contain a list of Item objects
					Href = this.HttpContext.GetRequestUri(), // Represents the URI of the requested resource.
					Pagination = new Pagination(resources.Count, page, numberOfItems),
				};

				return collection;
			}, DateTimeOffset.UtcNow.AddSeconds(10));

			// The conversion to ApiCollection runs on every request, cache hit or miss, using the
			// current HttpContext.
			ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, result);
			return Ok(apiCollection);
		}
		catch (Exception ex)
		{
			// The raw, unparsed id strings are echoed into the error message so the failing input
			// shows up in the log.
			var apiCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to get resources by service ids or contract ids: {serviceIds}; {contractIds} ", ex);

			_logger.LogError(ex, "Uri: '{ResourcesController_GetByServiceIdsOrContractIds_RequestUri}', {ResourcesController_GetByServiceIdsOrContractIds_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(500, apiCollection);
		}
	}

	/// <summary>
	/// Gets a list with Resources including MonitorStatusCode based on Contract Ids.
	/// </summary>
	/// <remarks>
	/// Sample URI /api/Resources/StatusByContractIds?ids=129,126,341.
	/// </remarks>
	/// <param name="ids">List with Related Contract Ids.</param>
	/// <returns>An instance of Collection_Json Array that contains the contract ids and their monitor status.</returns>
	[HttpGet]
	[ProducesResponseType(typeof(Dictionary<int, MonitorStatusCode>), 200)]
	[ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
	[ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
	[ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
	[Route("StatusByContractIds")]
	[ActionName("StatusByContractIds")]
	[Authorize(Policy = "Authenticated")]
	public ActionResult<ApiCollection> StatusByContractIds(string ids = null)
	{
		try
		{
			// Null ids and an empty ids string produce the same key,
			// "Resources_StatusByContractIds__" plus the role list, so both share one cache entry.
			var result = _cache.GetOrAdd($"Resources_StatusByContractIds_{ids}_{Other.GetRoleIdList(_userService.GetCurrentUser())}", () =>
			{
				var statusesByContractIds = _resourceManager.StatusByContractIds(_userService.GetCurrentUser().Roles.GetUniqueItemIds(), Other.GetIntListFromString(ids));

				// The whole status result goes into a single Item rather than one Item per
				// contract. Its Href uses the base request URI, unlike the full request URI used
				// by GetByServiceIdsOrContractIds.
				var collection = new Collection
				{
					Items =
					[
						new Item
						{
							Data = statusesByContractIds,
							Href = ApiCollectionHelper.GetHrefForItem(statusesByContractIds, this.HttpContext),
						}
					],
					Href = this.HttpContext.GetBaseRequestUri(), // Represents the URI of the requested resource.
				};

				return collection;

			}, DateTimeOffset.UtcNow.AddSeconds(10));
			
			ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, result);
			return Ok(apiCollection);
		}
		catch (Exception ex)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to get status by Contract Ids: " + ids + " ", ex);

			_logger.LogError(ex, "Uri: '{ResourcesController_StatusByContractIds_RequestUri}', {ResourcesController_StatusByContractIds_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(500, apiCollection);
		}
	}

	/// <summary>
	/// Get all Services for a Resource by ID.
	/// </summary>
	/// <param name="id">Resource Id.</param>
	/// <returns>List of Services.</returns>
	[HttpGet("{id:int}/Services")]
	[Authorize(Policy = "Administrator")]
	[ProducesResponseType(typeof(IEnumerable<Service>), 200)]
	[ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
	[ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 404)]
	[ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
	public ActionResult<ApiCollection> GetServices(int id)
	{
		try
		{
			// ToList materializes the services once, so the count given to Pagination matches the
			// serialized list. Passing -1 for page and page size leaves paging unspecified.
			var services = _serviceManager.GetAllByResourceId(id, true).ToList();

			var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, services, new Pagination(services.Count, -1, -1));

			return Ok(apiCollection);
		}
		catch (Exception e)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not get Services", e);

			_logger.LogError(e, "Uri: '{ResourcesController_GetServices_RequestUri}', {ResourcesController_GetService_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(500, apiCollection);
		}
	}

	/// <summary>
	/// Get a list with Custom MetaDatas.
	/// </summary>
	/// <returns>An instance of Collection_Json Array that contains the items for the current page plus links to next/previous pages if applicable.</returns>
	[Route("CustomMetaDatas")]
	[ActionName("CustomMetaDatas")]
	[HttpGet]
	[ProducesResponseType(typeof(Gallerel.Libraries.Model.Config.CustomMetaData), 201)]
	[ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 401)]
	[ProducesResponseType(typeof(Libraries.Models.Generic.Api.Collection_Json.Error), 500)]
	[Authorize(Policy = "Administrator")]
	public virtual ActionResult<ApiCollection> CustomMetaDatas()
	{
		try
		{
			// Only metadata definitions for the Resources repository type are requested.
			var customMetaDatas = _customMetaDataManager.GetCustomMetaDatasForRepositoryTypes(CustomMetaDataRepositoryTypes.Resources);

			// The target-typed new builds a Pagination from the item count alone.
			var result = ApiCollectionHelper.GetOkApiCollection(HttpContext, customMetaDatas, new(customMetaDatas.Count));

			return Ok(result);
		}
		catch (Exception ex)
		{
			var apiCollection = ApiCollectionHelper.GetApiCollection(500, "Could not load Custom Meta Datas", ex);

			_logger.LogError(ex, "Uri: '{Articles_CustomMetaDatas_RequestUri}', {Articles_CustomMetaDatas_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

			return StatusCode(500, apiCollection);
		}
	}

	/// <summary>
	/// Get the number of resources for unfiltered result.
	/// </summary>
	/// <param name="includeDeleted">If set to <c>true</c> [include deleted].</param>
	/// <param name="filter">The filter.</param>
	/// <param name="statusCodes">The status codes.</param>
	/// <param name="monitorAgents">The monitor agents.</param>
	/// <param name="categories">The categories.</param>
	/// <param name="applications">The applications.</param>
	/// <param name="autoHealingStates">State of the auto healing.</param>
	/// <param name="resources">The resources.</param>
	/// <param name="excludedResources">The excluded resources.</param>
	/// <param name="totalNumberOfResources">The total number of resources.</param>
	private int UnfilteredCount(bool includeDeleted, string filter, List<MonitorStatusCode> statusCodes, List<int> monitorAgents, List<int> categories, List<int> applications, List<AutoHealingState> autoHealingStates, List<CustomMetaDataFilter> customMetaDataFilters, List<int> resources, List<string> includedNames, List<string> includedApplicationNames, List<int> excludedResources, bool andOperator, int totalNumberOfResources)
	{
		// When there is no text filter and no narrowing list has entries, the given total is
		// returned without querying. statusCodes, monitorAgents, categories, applications and
		// autoHealingStates are dereferenced directly, so they must be non-null. includedNames,
		// includedApplicationNames and customMetaDataFilters may be null. The resources and
		// excludedResources lists are not checked here.
		if (string.IsNullOrEmpty(filter) && statusCodes.Count == 0 && monitorAgents.Count == 0 && categories.Count == 0 && applications.Count == 0 && autoHealingStates.Count == 0 && (includedNames is null || includedNames.Count == 0) && (includedApplicationNames is null || includedApplicationNames.Count == 0) && (customMetaDataFilters is null || customMetaDataFilters.Count == 0))
		{
			return totalNumberOfResources;
		}

		// Otherwise the resources are counted again, passing null in four argument positions.
		// Monitor agents, categories, applications, the resource and name lists, the exclusions
		// and the operator are all kept. Math.Max keeps the result from falling below the filtered
		// total: a recount of 40 against a total of 45 returns 45.
		var unfilteredCount = _resourceManager.CountAll(includeDeleted, null, null, monitorAgents, categories, applications, null, null, resources, includedNames, includedApplicationNames, excludedResources, andOperator);
		return Math.Max(unfilteredCount, totalNumberOfResources);
	}

	/// <summary>
	/// Creates the log message.
	/// </summary>
	/// <param name="data">The data.</param>
	/// <param name="resource">The resource.</param>
	/// <param name="monitorView">The monitor view.</param>
	/// <param name="monitorAgent">The monitor agent.</param>
	private static string CreateLogMessage(ExecuteAction data, Resource resource, MonitorView monitorView, MonitorAgent monitorAgent, string body = null, string query = null)
	{
		// The four fixed parts describe the action, resource, monitor view and agent in that
		// order.
		var parts = new List<string>
		{
				$"Attempting to execute action '{data.Name}' (Method: '{data.Method}')",
				$"on Resource '{resource.Name}' (ID: '{resource.ResourceId.Value}')",
				$"Monitor View '{monitorView.Name}' (ID: '{monitorView.MonitorViewId}')",
				$"Monitor Agent '{monitorAgent.Name}' (ID: '{monitorAgent.MonitorAgentId}')",
		};

		// Only null is skipped, so an empty query string is still appended as "Query string: ''";
		// the body below behaves the same way.
		if (query != null)
		{
			parts.Add("Query string: '" + query + "'");
		}

		if (body != null)
		{
			parts.Add("Body: '" + body + "'");
		}

		// Parts are joined with ", " into one log line.
		return string.Join(", ", parts);
	}

	/// <summary>
	/// Creates the log message.
	/// </summary>
	/// <param name="identifier">The identifier (InstanceId).</param>
	/// <param name="actionName">Name of the action.</param>
	/// <param name="resource">The resource.</param>
	/// <param name="monitorView">The monitor view.</param>
	/// <param name="monitorAgent">The monitor agent.</param>
	private static string CreateLogMessage(string identifier, string actionName, Resource resource, MonitorView monitorView, MonitorAgent monitorAgent)
	{
		// Reuses the main overload by wrapping the action name in an ExecuteAction with Method
		// "GET", then appends the identifier. The result therefore ends with ", Identifier:
		// '<identifier>'" and has no query or body parts.
		return ResourcesController.CreateLogMessage(new ExecuteAction { Name = actionName, Method = "GET" }, resource, monitorView, monitorAgent) + ", Identifier: '" + identifier + "'";
	}

	internal static string RoutePrefix = "Resources";

	/// <summary>
	/// Serializable payload holding the monitor views linked to a resource and five boolean
	/// permission flags.
	/// </summary>
	[Serializable]
	public class ResourceMonitorViewPermissionDetails
	{
		/// <summary>
		/// Trimmed copy of a MonitorView that keeps only its id, name and description.
		/// </summary>
		[Serializable]
		public class MonitorViewLight
		{
			public int MonitorViewId { get; set; }

			public string Name { get; set; }

			public string Description { get; set; }

			public MonitorViewLight(MonitorView monitorView)
			{
				// Reading .Value requires the source MonitorViewId to be set when this object is
				// constructed.
				this.MonitorViewId = monitorView.MonitorViewId.Value;
				this.Name = monitorView.Name;
				this.Description = monitorView.Description;
			}
		}

		public List<MonitorViewLight> MonitorViews { get; set; }
		public bool PermissionActions { get; set; }
		public bool PermissionMetrics { get; set; }
		public bool PermissionHistoricalEvents { get; set; }
		public bool PermissionArticles { get; set; }
		public bool PermissionRepository { get; set; }
	}
}
