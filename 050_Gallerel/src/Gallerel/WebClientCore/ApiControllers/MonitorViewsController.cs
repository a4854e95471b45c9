#region

using Flurl;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Api.v4.LiveMonitor;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;

#endregion

namespace Gallerel.WebClientCore.ApiControllers;

/// <summary>
/// Each action forwards its query to the central service under the MonitorViews policy, then
/// returns the answer as typed items.
/// </summary>
[ApiController]
[Authorize(Policy = "MonitorViews")]
[Route("localapi/MonitorViews")]
public class MonitorViewsController : ControllerBase
{
    private readonly ILogger<MonitorViewsController> _logger;
    private readonly GetDataService _getDataService;
    /// <summary>
    /// This prefix only builds the paths sent to the central service. The local route in the Route
    /// attribute is a separate literal, so changing one does not change the other.
    /// </summary>
    internal static string RoutePrefix = @"MonitorViews";

    public MonitorViewsController(ILogger<MonitorViewsController> logger, GetDataService getDataService)
    {
        _logger = logger;
        _getDataService = getDataService;
    }

    /// <summary>
    /// Gets a list of MonitorView Entity Rows
    /// </summary>
    /// <param name="numberOfItems">The number Of items in the List that should be displayed</param>
    /// <param name="page">The Page, that your returning</param>
    /// <param name="filter">A string to filter records</param>
    /// <param name="statusCode">Applies the statusCode filter to the View's combined live state query (e.g. 200, 300, 400, 500).</param>
    /// <param name="integrationId">Filters the View to include monitors belonging to a specific Indexer integration.</param>
    /// <param name="tagIds">A list of tags to apply as filters (format: tagIds=[1,2,3])</param>
    /// <param name="orderBy">The field you wish to order the result by.</param>
    /// <returns>List of MonitorView</returns>
    [HttpGet]
    [Route("")]
    [WebClientCustomContractResolver]
    public async Task<ActionResult<ApiCollection>> Get(
        int numberOfItems = 25,
        int page = 1,
        string filter = "",
        int? statusCode = null,
        int? integrationId = null,
        string tagIds = null,
        string orderBy = ""
    )
    {
        // The fixed flags includeDeleted=false, byRole=true and includeIntegrations=true are sent
        // on every call and cannot be changed by the caller. The filter is always present, even
        // when empty, and is URL-encoded here.
        var requestUri =
            $@"api/{RoutePrefix}?includeDeleted=false&numberOfItems={numberOfItems}&page={page}&filter={Flurl.Url.Encode(filter, false)}&byRole=true&includeIntegrations=true";

        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"statusCode", statusCode);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"integrationId", integrationId);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"orderBy", orderBy);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"tagIds", tagIds);

        // Every list action goes through this one service call, with no request body.
        var data = await _getDataService.GetDataInApiCollection(requestUri, null, Response);

        // This turns the untyped item data into MonitorView so the custom contract resolver can
        // shape the output.
        data.ConvertItemDataToType<MonitorView>();

        return Ok(data);
    }

    /// <summary>
    /// Gets a MonitorView Entity Row
    /// </summary>
    /// <param name="id">The Entity ID</param>
    /// <returns>a MonitorView</returns>
    [HttpGet]
    [Route("{id:int}")]
    [WebClientCustomContractResolver]
    public async Task<ActionResult<ApiCollection>> GetItem(int id)
    {
        // The int route constraint means a non-numeric id never reaches this action.
        var data = await _getDataService.GetDataInApiCollection($@"api/{RoutePrefix}/{id}", null, Response);

        data.ConvertItemDataToType<MonitorView>();


        return Ok(data);
    }


    /// <summary>
    ///     Gets all Resources monitored in a View.
    /// </summary>
    /// <param name="id">The Entity ID</param>
    /// <param name="numberOfItems">The number Of items in the List that should be displayed</param>
    /// <param name="page">The Page, that your returning</param>
    /// <param name="filter">A string to filter records by Name, Description or WebSite</param>
    /// <param name="monitorAgentId">Filter resources by Monitor Agent ID</param>
    /// <param name="categoryId">Filter resources by Category ID</param>
    /// <param name="applicationId">Filter resources by Application ID</param>
    /// <param name="logText">Filter resources whose last monitor event log text contains this value</param>
    /// <param name="statusCode">Filter resources by last monitor event status code</param>
    /// <param name="orderBy">Field to sort by (e.g. Name, StatusCode, LogDateTime)</param>
    /// <param name="autoHealingStates">Comma-separated auto healing state codes: 0=NotScheduled, 1=Scheduled, 2=Executing, 3=Failed, 4=Completed</param>
    /// <param name="customMetaDataFiltersJson">JSON-encoded array of metadata filter objects, e.g. [{"key":"Environment","value":"PROD"}]</param>
    /// <returns>List of Resources</returns>
    [ActionName(@"Resources")]
    [HttpGet]
    [Route("{id:int}/Resources")]
    [WebClientCustomContractResolver]
    public async Task<ActionResult<ApiCollection>> Resources(
        int id,
        int numberOfItems = 25,
        int page = 1,
        string filter = "",
        int? monitorAgentId = null,
        int? categoryId = null,
        int? applicationId = null,
        string logText = "",
        int? statusCode = null,
        string orderBy = "",
        string autoHealingStates = null,
        string customMetaDataFiltersJson = null)
    {
        // Unlike the view list, filter is only appended here when non-empty, so an empty filter is
        // not sent.
        var requestUri =
            $@"api/{RoutePrefix}/{id}/Resources?numberOfItems={numberOfItems}&page={page}";

        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"filter", filter);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"monitorAgentId", monitorAgentId);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"categoryId", categoryId);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"applicationId", applicationId);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"logText", logText);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"statusCode", statusCode);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"orderBy", orderBy);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"autoHealingStates", autoHealingStates);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"customMetaDataFiltersJson", customMetaDataFiltersJson);

        var data = await _getDataService.GetDataInApiCollection(requestUri, null, Response);

        // Resources are typed as LiveResource, not Resource, matching the live-state data of the
        // view.
        data.ConvertItemDataToType<LiveResource>();

        return Ok(data);
    }

    /// <summary>
    ///     Gets all Monitor Agents monitored in a View.
    /// </summary>
    /// <param name="id">The Entity ID</param>
    /// <param name="numberOfItems">The number Of items in the List that should be displayed</param>
    /// <param name="page">The Page, that your returning</param>
    /// <param name="filter">A string to filter records by Name, Description or WebSite</param>
    /// <returns>List of Monitor Agents</returns>
    [ActionName(@"MonitorAgents")]
    [HttpGet]
    [Route("{id:int}/MonitorAgents")]
    [WebClientCustomContractResolver]
    public async Task<ActionResult<ApiCollection>> MonitorAgents(
        int id,
        int numberOfItems = 25,
        int page = 1,
        string filter = "")
    {
        var requestUri =
            $@"api/{RoutePrefix}/{id}/MonitorAgents?numberOfItems={numberOfItems}&page={page}";

        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"filter", filter);

        var data = await _getDataService.GetDataInApiCollection(requestUri, null, Response);

        // Items are typed as MonitorAgent.
        data.ConvertItemDataToType<MonitorAgent>();

        return Ok(data);
    }

    /// <summary>
    ///     Gets all Categories monitored in a View.
    /// </summary>
    /// <param name="id">The Entity ID</param>
    /// <param name="numberOfItems">The number Of items result found on this page</param>
    /// <param name="page">The Page, that your returning</param>
    /// <param name="filter">A string to filter records</param>
    /// <param name="monitorAgents">A list of Ints that are the IDs of the MonitorAgents</param>
    /// <returns>List of Categories based on a List of monitor agents</returns>
    [ActionName(@"Categories")]
    [HttpGet]
    [Route("{id:int}/Categories")]
    [WebClientCustomContractResolver]
    public async Task<ActionResult<ApiCollection>> Categories(
        int id,
        int numberOfItems = 25,
        int page = 1,
        string filter = "",
        [FromQuery] int[] monitorAgents = null)
    {
        var requestUri = $@"api/{RoutePrefix}/{id}/Categories?numberOfItems={numberOfItems}&page={page}";

        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"filter", filter);

        if (monitorAgents != null && monitorAgents.Length > 0)
        {
            // Each agent ID becomes its own repeated key, so [3,7] appends
            // "&monitorAgents=3&monitorAgents=7". This is skipped for a null or empty array, which
            // leaves the agent filter off.
            requestUri += $@"&monitorAgents={string.Join(@"&monitorAgents=", monitorAgents)}";
        }

        var data = await _getDataService.GetDataInApiCollection(requestUri, null, Response);

        // Items are typed as Category.
        data.ConvertItemDataToType<Category>();

        return Ok(data);
    }

    /// <summary>
    ///     Gets a list of Applications Monitored in Monitor view.
    /// </summary>
    /// <param name="id">The Entity ID</param>
    /// <param name="numberOfItems">The number Of items result found on this page</param>
    /// <param name="page">The Page, that your returning</param>
    /// <param name="filter">Filter records containing this string</param>
    /// <param name="monitorAgents">A Int list monitorAgents Id</param>
    /// <returns>List of applications</returns>
    [ActionName(@"Applications")]
    [HttpGet]
    [Route("{id:int}/Applications")]
    [WebClientCustomContractResolver]
    public async Task<ActionResult<ApiCollection>> Applications(
        int id,
        int numberOfItems = 25,
        int page = 1,
        string filter = "",
        [FromQuery] int[] monitorAgents = null)
    {
        var requestUri = $@"api/{RoutePrefix}/{id}/Applications?numberOfItems={numberOfItems}&page={page}";

        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"filter", filter);

        if (monitorAgents != null && monitorAgents.Length > 0)
        {
            // Same repeated-key form as Categories: [3,7] appends
            // "&monitorAgents=3&monitorAgents=7". Nothing is added when the array is null or
            // empty.
            requestUri += $@"&monitorAgents={string.Join(@"&monitorAgents=", monitorAgents)}";
        }

        var data = await _getDataService.GetDataInApiCollection(requestUri, null, Response);

        // Items are typed as Application.
        data.ConvertItemDataToType<Application>();

        return Ok(data);
    }

    /// <param name="id">The Entity ID</param>
    /// <param name="fromDate">The From Date In Format YYYY-MM-DD</param>
    /// <param name="toDate">The To Date In Format YYYY-MM-DD</param>
    /// <param name="numberOfItems">The number Of items in the List that should be displayed</param>
    /// <param name="page">The Page, that your returning</param>
    /// <param name="orderBy">the field you wish to order the result by</param>
    /// <returns>Get a list of MonitorEvent Valid From asked dates.</returns>
    [ActionName(@"MonitorEvents")]
    [HttpGet]
    [Route("{id:int}/MonitorEvents")]
    [WebClientCustomContractResolver]
    public async Task<ActionResult<ApiCollection>> GetMonitorEventsByMonitorViewId(
        int id,
        string fromDate,
        string toDate = "",
        int numberOfItems = 25,
        int page = 1,
        string orderBy = "")
    {
        // fromDate has no default, so it must be bound from the query. It is still only forwarded
        // when non-empty.
        var requestUri =
            $@"api/{RoutePrefix}/{id}/MonitorEvents?numberOfItems={numberOfItems}&page={page}";

        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"fromDate", fromDate);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"toDate", toDate);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"orderBy", orderBy);

        var data = await _getDataService.GetDataInApiCollection(requestUri, null, Response);

        // The generic item data is read as MonitorEvent objects so each one can be rebuilt below
        // with only the chosen fields.
        var items = data.ToObject<List<MonitorEvent>>();

        // The collection is rebuilt rather than passed through. Href is set to this request's own
        // URI, and Error, Version and Pagination are copied from the upstream answer so paging
        // stays consistent.
        var result = new Collection
        {
            Error = data.Collection.Error,
            Version = data.Collection.Version,
            Pagination = data.Collection.Pagination,
            Href = HttpContext.GetRequestUri(),
            Items = new List<Item>()
        };

        foreach (var item in items)
        {
            // A new object is built with only the listed fields, so any other property on the
            // upstream event or its resource is left out of the response.
            var monitorEvent = new MonitorEvent
            {
                MonitorEventId = item.MonitorEventId,
                LogDateTime = item.LogDateTime,
                StatusCode = item.StatusCode,
                LogText = item.LogText,
                ErrorCode = item.ErrorCode,
                ExpectedStatusCode = item.ExpectedStatusCode,
                Resource = new Resource { ResourceId = item.Resource.ResourceId }
            };

            //Resource
            monitorEvent.Resource.Name = item.Resource.Name;
            monitorEvent.Resource.Description = item.Resource.Description;
            monitorEvent.Resource.WebSite = item.Resource.WebSite;
            monitorEvent.Resource.ArtifactRenaming = item.Resource.ArtifactRenaming;

            //Resource -> MonitorAgent
            monitorEvent.Resource.MonitorAgent = new MonitorAgent
            {
                Name = item.Resource.MonitorAgent.Name,
                Description = item.Resource.MonitorAgent.Description,
                WebSite = item.Resource.MonitorAgent.WebSite,
                ArtifactRenaming = item.Resource.MonitorAgent.ArtifactRenaming,
                Environment = item.Resource.MonitorAgent.Environment,
                AgentType = item.Resource.MonitorAgent.AgentType,
                Server = item.Resource.MonitorAgent.Server,
                Version = item.Resource.MonitorAgent.Version
            };

            //Resource-> Application
            if (item.Resource.Application != null)
            {
                // Only the four descriptive fields of the application are copied; its ID is not.
                monitorEvent.Resource.Application = new Application
                {
                    Name = item.Resource.Application.Name,
                    Description = item.Resource.Application.Description,
                    WebSite = item.Resource.Application.WebSite,
                    ArtifactRenaming = item.Resource.Application.ArtifactRenaming
                };
            }

            //Resource-> Category
            if (item.Resource.Category != null)
            {
                // Only the four descriptive fields of the category are copied; its ID is not.
                monitorEvent.Resource.Category = new Category
                {
                    Name = item.Resource.Category.Name,
                    Description = item.Resource.Category.Description,
                    WebSite = item.Resource.Category.WebSite,
                    ArtifactRenaming = item.Resource.Category.ArtifactRenaming
                };
            }

            // Events keep the upstream order, so the sort chosen by orderBy carries through.
            result.Items.Add(new Item { Data = monitorEvent });
        }

        // This wraps the rebuilt Collection into the ApiCollection shape used by the other
        // endpoints of this controller.
        var collection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, result, null);

        return Ok(collection);
    }

    /// <param name="resourceId">The Resource Entity ID</param>
    /// <param name="monitorViewId">The MonitorView Entity ID</param>
    /// <param name="fromDate">The From Date In Format YYYY-MM-DD</param>
    /// <param name="toDate">The To Date In Format YYYY-MM-DD</param>
    ///  <param name="numberOfItems">The number Of items in the List that should be displayed</param>
    /// <param name="page">The Page, that your returning</param>
    ///  <param name="orderBy">action:field the field you wish to order the result by</param>
    /// <returns>Gets a list of MonitorEvents that covers all Resource traffic activities. Status codes 200, 300 and 400 are all caterogized as OK. Status code 500 is categorized as error.</returns>
    [ActionName(@"ResourcesMonitorEvents")]
    [HttpGet]
    [Route("Resources/{resourceId:int}/MonitorEvents")]
    [Route("{monitorViewId:int}/Resources/{resourceId:int}/MonitorEvents")]
    [WebClientCustomContractResolver]
    public async Task<ActionResult<ApiCollection>> GetMonitorEventsByResourceId(
        int resourceId,
        int? monitorViewId = null,
        string fromDate = "",
        string toDate = "",
        int numberOfItems = 25,
        int page = 1,
        string orderBy = "")
    {
        // This path goes to the Resources route of the central service rather than to RoutePrefix,
        // so both local routes reach the same upstream call. The view ID only narrows it as a
        // query value when the longer route supplied one.
        var requestUri = $@"api/Resources/{resourceId}/MonitorEvents";

        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"monitorViewId", monitorViewId);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"fromDate", fromDate);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"toDate", toDate);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"page", page);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"numberOfItems", numberOfItems);
        requestUri = requestUri.addToUriIfNotNullOrEmpty(@"orderBy", orderBy);

        var data = await _getDataService.GetDataInApiCollection(requestUri, null, Response);

        var items = new List<MonitorEvent>();

        // When the central service returns no Items list, the loop below runs zero times. The
        // response still carries the upstream error, version and pagination.
        if (data.Collection.Items != null)
        {
            items = data.ToObject<List<MonitorEvent>>();
        }


        // The Href here is the local request URI, so it reflects whichever of the two routes was
        // used.
        var result = new Collection
        {
            Error = data.Collection.Error,
            Version = data.Collection.Version,
            Pagination = data.Collection.Pagination,
            Href = HttpContext.GetRequestUri(),
            Items = new List<Item>()
        };

        foreach (var item in items)
        {
            // As in the view event list, only the listed fields are copied. Resource.MonitorAgent
            // must be non-null for each item.
            var monitorEvent = new MonitorEvent
            {
                MonitorEventId = item.MonitorEventId,
                LogDateTime = item.LogDateTime,
                StatusCode = item.StatusCode,
                LogText = item.LogText,
                ErrorCode = item.ErrorCode,
                ExpectedStatusCode = item.ExpectedStatusCode,
                Resource = new Resource { ResourceId = item.Resource.ResourceId }
            };

            //Resource
            monitorEvent.Resource.Name = item.Resource.Name;
            monitorEvent.Resource.Description = item.Resource.Description;
            monitorEvent.Resource.WebSite = item.Resource.WebSite;
            monitorEvent.Resource.ArtifactRenaming = item.Resource.ArtifactRenaming;

            //Resource -> MonitorAgent
            monitorEvent.Resource.MonitorAgent = new MonitorAgent
            {
                Name = item.Resource.MonitorAgent.Name,
                Description = item.Resource.MonitorAgent.Description,
                WebSite = item.Resource.MonitorAgent.WebSite,
                ArtifactRenaming = item.Resource.MonitorAgent.ArtifactRenaming,
                Environment = item.Resource.MonitorAgent.Environment,
                AgentType = item.Resource.MonitorAgent.AgentType,
                Server = item.Resource.MonitorAgent.Server,
                Version = item.Resource.MonitorAgent.Version
            };

            //Resource-> Application
            if (item.Resource.Application != null)
            {
                // Only the four descriptive fields of the application are copied.
                monitorEvent.Resource.Application = new Application
                {
                    Name = item.Resource.Application.Name,
                    Description = item.Resource.Application.Description,
                    WebSite = item.Resource.Application.WebSite,
                    ArtifactRenaming = item.Resource.Application.ArtifactRenaming
                };
            }

            //Resource-> Category
            if (item.Resource.Category != null)
            {
                // Only the four descriptive fields of the category are copied.
                monitorEvent.Resource.Category = new Category
                {
                    Name = item.Resource.Category.Name,
                    Description = item.Resource.Category.Description,
                    WebSite = item.Resource.Category.WebSite,
                    ArtifactRenaming = item.Resource.Category.ArtifactRenaming
                };
            }

            result.Items.Add(new Item { Data = monitorEvent });
        }

        // This wraps the result in the same ApiCollection shape the other actions return.
        var collection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, result, null);

        return Ok(collection);
    }
}
