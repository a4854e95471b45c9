using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Extensions;
using System.Net;
using System.Runtime;

namespace Gallerel.WebClientCore.ApiControllers
{
  /// <summary>
  /// Endpoint for LogViews.
  /// Will redirect and proxy calls the the ELMA.WebAPI.
  /// </summary>

  [Route("localapi/LogViews")]
  [ApiController]
  [Authorize(Policy = "Authenticated")]
  [Filters.WebClientCustomContractResolver]
  public class LogViewsController : ControllerBase
  {
    /// <summary>
    /// Both are set from dependency injection and never reassigned.
    /// </summary>
    private readonly ILogger<LogViewsController> _logger;
    private readonly GetDataService _getDataService;

    public LogViewsController(ILogger<LogViewsController> logger, GetDataService getDataService)
    {
      _logger = logger;
      _getDataService = getDataService;
    }

    /// <summary>
    /// Builds the query string for the relayed call; -1, false, null and blank values mean "leave
    /// the parameter out" so the service applies its own defaults.
    /// </summary>
    private string QueryParams(
      int numberOfItems = -1,
      int page = -1,
      string filter = null,
      bool includeDeleted = false,
      string orderBy = null,
      Dictionary<string, object?>? extras = null)
    {
      // Returns ?key=value[&key=value...]  (values are encoded)
      QueryBuilder query = new QueryBuilder();

      // includeDeleted is only sent when true, never as "false".
      if (includeDeleted)
        query.Add("includeDeleted", "true");

      // Zero and negatives other than -1 are still sent, so the service sees numberOfItems=0 as
      // given.
      if (numberOfItems != -1)
        query.Add("numberOfItems", numberOfItems.ToString());

      if (page != -1)
        query.Add("page", page.ToString());

      // Whitespace-only filter or orderBy is dropped rather than sent.
      if (!string.IsNullOrWhiteSpace(filter))
        query.Add("filter", filter);

      if (!string.IsNullOrWhiteSpace(orderBy))
        query.Add("orderBy", orderBy);

      // Null extras are skipped, so an unset nullable like direction or systemId never appears;
      // enums are sent by their ToString name.
      if (extras != null)
      {
        foreach (var kv in extras.Where(kv => kv.Value != null))
          query.Add(kv.Key, kv.Value?.ToString() ?? "");
			}

      // With no parameters added this returns an empty string, so callers can append it straight
      // after the path with no stray "?".
      return query.ToQueryString().ToString();
		}

    /// <summary>
    /// Return multiple LogViews
    /// </summary>
    /// <returns>List of LogViews</returns>		
    /// <responseheaders ELMA-PageIndex="Index of current page">{"Int", "Int", "Description" : "Index of current page" }</responseheaders>
    /// <responseheaders ELMA-PageSize="Size of current page">{"Int", "Int", "Description" : "Size of current page" }</responseheaders>
    /// <responseheaders ELMA-TotalCount="Total numbers of elements">{"Int", "Int", "Description" : "Total numbers of elements retrieved" }</responseheaders>
    /// <responseheaders ELMA-TotalPages="Total number of pages available">{"Int", "Int", "Description" : "Total number of pages available" }</responseheaders>
    [HttpGet]
    [Route("")]
    public async Task<ActionResult<ApiCollection>> List
    (
      int numberOfItems = 25,
      int page = 1,
      string filter = "",
      string tagIds = null,
      string orderBy = "")
    {
      // Unlike the other actions this builds the query by hand: light, includeDeleted=false and
      // byRole=true are always sent, and filter and orderBy are sent even when empty. Example:
      // defaults give numberOfItems=25&page=1&filter=&orderBy=.
      var queryString = $"api/LogViews?light=true&includeDeleted=false&numberOfItems={numberOfItems}&page={page}&filter={Flurl.Url.Encode(filter, false)}&byRole=true&orderBy={Flurl.Url.Encode(orderBy, false)}";

      // Add the tagIds parameter if it's not null or empty.
      queryString = queryString.addToUriIfNotNullOrEmpty("tagIds", tagIds);

      // Response is passed so the service can copy paging headers from the service reply onto this
      // response.
      var result = await _getDataService.GetDataInApiCollection(queryString, forwardXHeadersTo: Response);

      // Item data is converted in place on the returned collection before serialisation.
      result.ConvertItemDataToType<LogView>();

      return Ok(result);
    }
    
    /// <summary>
    /// Return multiple MessageTypes for a specific LogView
    /// Filterable and page based result
    /// </summary>
    /// <param name="id">ID of LogView associated to</param>
    /// <param name="numberOfItems">Number of items in one page</param>
    /// <param name="page">Index of the page to retrieve</param>
    /// <param name="filter">Optional filtering on artifact Name</param>
    /// <param name="includeDeleted">Optional parameter to include deleted items</param>
    /// <returns>List of MessageTypes</returns>		
    /// <responseheaders ELMA-PageIndex="Index of current page">{"Int", "Int", "Description" : "Index of current page" }</responseheaders>
    /// <responseheaders ELMA-PageSize="Size of current page">{"Int", "Int", "Description" : "Size of current page" }</responseheaders>
    /// <responseheaders ELMA-TotalCount="Total numbers of elements">{"Int", "Int", "Description" : "Total numbers of elements retrieved" }</responseheaders>
    /// <responseheaders ELMA-TotalPages="Total number of pages available">{"Int", "Int", "Description" : "Total number of pages available" }</responseheaders>
    [HttpGet]
    [Route("{id:int}/MessageTypes")]
    [ActionName("MessageTypes")]
    public async Task<ActionResult<ApiCollection>> MessageTypes
    (
      int id,
      int numberOfItems = -1,
      int page = -1,
      string? filter = null,
      bool includeDeleted = false,
      string? orderBy = null)
    {
      // All arguments default to "omit", so a bare call lists every message type for the view.
      var queryString = QueryParams(numberOfItems, page, filter, includeDeleted, orderBy);

      var result = await _getDataService.GetDataInApiCollection($"api/LogViews/{id}/MessageTypes{queryString}", forwardXHeadersTo: Response);

      result.ConvertItemDataToType<MessageType>();

      return Ok(result);
    }

    /// <summary>
    /// Return multiple EndPoints for a specific LogView
    /// Filterable and page based result
    /// </summary>
    /// <param name="id">ID of LogView associated to</param>
    /// <param name="numberOfItems">Number of items in one page</param>
    /// <param name="page">Index of the page to retrieve</param>
    /// <param name="filter">Optional filtering on artifact Name</param>
    /// <param name="includeDeleted">Optional parameter to include deleted items</param>
    /// <returns>List of EndPoints</returns>		   
    /// <returns>List of EndPoints</returns>		
    /// <responseheaders ELMA-PageIndex="Index of current page">{"Int", "Int", "Description" : "Index of current page" }</responseheaders>
    /// <responseheaders ELMA-PageSize="Size of current page">{"Int", "Int", "Description" : "Size of current page" }</responseheaders>
    /// <responseheaders ELMA-TotalCount="Total numbers of elements">{"Int", "Int", "Description" : "Total numbers of elements retrieved" }</responseheaders>
    /// <responseheaders ELMA-TotalPages="Total number of pages available">{"Int", "Int", "Description" : "Total number of pages available" }</responseheaders>
    [HttpGet]
    [Route("{id:int}/EndPoints")]
    [ActionName("EndPoints")]
    public async Task<ActionResult<ApiCollection>> EndPoints
    (
      int id,
      int numberOfItems = -1,
      int page = -1,
      string filter = null,
      bool includeDeleted = false,
      string orderBy = null,
      Direction? direction = null,
      int? endPointTypeId = null,
      int? logAgentId = null
     )
    {
      // Only the extras that were supplied reach the query; order here sets their order in the
      // string.
      var extras = new Dictionary<string, object?>
			{
				{ "direction", direction },
				{ "endPointTypeId", endPointTypeId },
				{ "logAgentId", logAgentId }
			};

      var queryString = QueryParams(numberOfItems, page, filter, includeDeleted, orderBy, extras);

      var result = await _getDataService.GetDataInApiCollection($"api/LogViews/{id}/EndPoints{queryString}", forwardXHeadersTo: Response);

      result.ConvertItemDataToType<Libraries.Model.Config.EndPoint>();

      return Ok(result);
    }

    /// <summary>
    /// Return multiple EndPointTypes in EndPoints for a specific LogView
    /// Filterable and page based result
    /// </summary>
    /// <param name="id">ID of LogView associated to</param>
    /// <param name="numberOfItems">Number of items in one page</param>
    /// <param name="page">Index of the page to retrieve</param>
    /// <param name="filter">Optional filtering on artifact Name</param>
    /// <returns>List of EndPointTypes</returns>		   
    /// <returns>List of EndPointTypes</returns>		
    /// <responseheaders ELMA-PageIndex="Index of current page">{"Int", "Int", "Description" : "Index of current page" }</responseheaders>
    /// <responseheaders ELMA-PageSize="Size of current page">{"Int", "Int", "Description" : "Size of current page" }</responseheaders>
    /// <responseheaders ELMA-TotalCount="Total numbers of elements">{"Int", "Int", "Description" : "Total numbers of elements retrieved" }</responseheaders>
    /// <responseheaders ELMA-TotalPages="Total number of pages available">{"Int", "Int", "Description" : "Total number of pages available" }</responseheaders>
    [HttpGet]
    [Route("{id:int}/EndPoints/EndPointTypes")]
    [ActionName("EndPointTypesInEndPoints")]
    public async Task<ActionResult<ApiCollection>> EndPointTypesInEndPoints
    (
      int id,
      int numberOfItems = -1,
      int page = -1,
      string filter = "")
    {
      // numberOfItems and page default to -1, so when absent QueryParams omits them and the
      // service applies its own defaults.
      var queryString = QueryParams(numberOfItems, page, filter);

      var result = await _getDataService.GetDataInApiCollection($"api/LogViews/{id}/EndPoints/EndPointTypes{queryString}", forwardXHeadersTo: Response);

      result.ConvertItemDataToType<EndPointType>();

      return Ok(result);
    }

    /// <summary>
    /// Return multiple LogAgents in EndPoints for a specific LogView
    /// Filterable and page based result
    /// </summary>
    /// <param name="id">ID of LogView associated to</param>
    /// <param name="numberOfItems">Number of items in one page</param>
    /// <param name="page">Index of the page to retrieve</param>
    /// <param name="filter">Optional filtering on artifact Name</param>
    /// <returns>List of LogAgents</returns>		   
    /// <returns>List of LogAgents</returns>		
    /// <responseheaders ELMA-PageIndex="Index of current page">{"Int", "Int", "Description" : "Index of current page" }</responseheaders>
    /// <responseheaders ELMA-PageSize="Size of current page">{"Int", "Int", "Description" : "Size of current page" }</responseheaders>
    /// <responseheaders ELMA-TotalCount="Total numbers of elements">{"Int", "Int", "Description" : "Total numbers of elements retrieved" }</responseheaders>
    /// <responseheaders ELMA-TotalPages="Total number of pages available">{"Int", "Int", "Description" : "Total number of pages available" }</responseheaders>
    [HttpGet]
    [Route("{id:int}/EndPoints/LogAgents")]
    [ActionName("LogAgentsInEndPoints")]
    public async Task<ActionResult<ApiCollection>> LogAgentsInEndPoints
    (
      int id,
      int numberOfItems = -1,
      int page = -1,
      string filter = "")
    {
      // Same binding as EndPointTypesInEndPoints: missing paging values are omitted.
      var queryString = QueryParams(numberOfItems, page, filter);

      var result = await _getDataService.GetDataInApiCollection($"api/LogViews/{id}/EndPoints/LogAgents{queryString}", forwardXHeadersTo: Response);

      result.ConvertItemDataToType<LogAgent>();

      return Ok(result);
    }

    /// <summary>
    /// Return multiple Integrations for a specific LogView
    /// Filterable and page based result
    /// </summary>
    /// <param name="id">ID of LogView associated to</param>
    /// <param name="numberOfItems">Number of items in one page</param>
    /// <param name="page">Index of the page to retrieve</param>
    /// <param name="filter">Optional filtering on artifact Name</param>
    /// <param name="includeDeleted">Optional parameter to include deleted items</param>
    /// <returns>List of Integrations</returns>		
    /// <responseheaders ELMA-PageIndex="Index of current page">{"Int", "Int", "Description" : "Index of current page" }</responseheaders>
    /// <responseheaders ELMA-PageSize="Size of current page">{"Int", "Int", "Description" : "Size of current page" }</responseheaders>
    /// <responseheaders ELMA-TotalCount="Total numbers of elements">{"Int", "Int", "Description" : "Total numbers of elements retrieved" }</responseheaders>
    /// <responseheaders ELMA-TotalPages="Total number of pages available">{"Int", "Int", "Description" : "Total number of pages available" }</responseheaders>
    [HttpGet]
    [Route("{id:int}/Integrations")]
    [ActionName("Integrations")]
    public async Task<ActionResult<ApiCollection>> Integrations
    (
      int id,
      int numberOfItems = -1,
      int page = -1,
      string filter = null,
      bool includeDeleted = false,
      string orderBy = null)
    {
      var queryString = QueryParams(numberOfItems, page, filter, includeDeleted, orderBy);

      var result = await _getDataService.GetDataInApiCollection($"api/LogViews/{id}/Integrations{queryString}", forwardXHeadersTo: Response);

      result.ConvertItemDataToType<Integration>();

      return Ok(result);
    }

    /// <summary>
    /// Return multiple Systems for a specific LogView
    /// Filterable and page based result
    /// </summary>
    /// <param name="id">ID of LogView associated to</param>
    /// <param name="numberOfItems">Number of items in one page</param>
    /// <param name="page">Index of the page to retrieve</param>
    /// <param name="filter">Optional filtering on artifact Name</param>
    /// <param name="includeDeleted">Optional parameter to include deleted items</param>
    /// <returns>List of Systems</returns>		
    /// <responseheaders ELMA-PageIndex="Index of current page">{"Int", "Int", "Description" : "Index of current page" }</responseheaders>
    /// <responseheaders ELMA-PageSize="Size of current page">{"Int", "Int", "Description" : "Size of current page" }</responseheaders>
    /// <responseheaders ELMA-TotalCount="Total numbers of elements">{"Int", "Int", "Description" : "Total numbers of elements retrieved" }</responseheaders>
    /// <responseheaders ELMA-TotalPages="Total number of pages available">{"Int", "Int", "Description" : "Total number of pages available" }</responseheaders>
    [HttpGet]
    [Route("{id:int}/Systems")]
    [ActionName("Systems")]
    public async Task<ActionResult<ApiCollection>> Systems
    (
      int id,
      int numberOfItems = -1,
      int page = -1,
      string filter = null,
      bool includeDeleted = false,
      string orderBy = null)
    {
      var queryString = QueryParams(numberOfItems, page, filter, includeDeleted, orderBy);

      var result = await _getDataService.GetDataInApiCollection($"api/LogViews/{id}/Systems{queryString}", forwardXHeadersTo: Response);

      // The type is fully qualified because System also names the root namespace.
      result.ConvertItemDataToType<Gallerel.Libraries.Model.Config.System>();

      return Ok(result);
    }

    /// <summary>
    /// Return multiple Services for a specific LogView
    /// Filterable and page based result
    /// </summary>
    /// <param name="id">ID of LogView associated to</param>
    /// <param name="numberOfItems">Number of items in one page</param>
    /// <param name="page">Index of the page to retrieve</param>
    /// <param name="filter">Optional filtering on artifact Name</param>
    /// <param name="includeDeleted">Optional parameter to include deleted items</param>
    /// <param name="systemId">Optional: Filter result based on specific "parent"</param>
    /// <param name="direction">Optional: Filter result based on direction (sending or receiving)</param>
    /// <returns>List of Services</returns>		
    /// <responseheaders ELMA-PageIndex="Index of current page">{"Int", "Int", "Description" : "Index of current page" }</responseheaders>
    /// <responseheaders ELMA-PageSize="Size of current page">{"Int", "Int", "Description" : "Size of current page" }</responseheaders>
    /// <responseheaders ELMA-TotalCount="Total numbers of elements">{"Int", "Int", "Description" : "Total numbers of elements retrieved" }</responseheaders>
    /// <responseheaders ELMA-TotalPages="Total number of pages available">{"Int", "Int", "Description" : "Total number of pages available" }</responseheaders>
    [HttpGet]
    [Route("{id:int}/Services")]
    [ActionName("Services")]
    public async Task<ActionResult<ApiCollection>> Services
    (
      int id,
      int numberOfItems = -1,
      int page = -1,
      string filter = null,
      bool includeDeleted = false,
      string orderBy = null,
      int? systemId = null,
      Direction? direction = null)
    {
			// systemId and direction narrow the service list; either may be left null and is then
			// omitted.
			var extras = new Dictionary<string, object?>
			{
				{ "systemId", systemId },
				{ "direction", direction }
			};

      var queryString = QueryParams(numberOfItems, page, filter, includeDeleted, orderBy, extras);

      var result = await _getDataService.GetDataInApiCollection($"api/LogViews/{id}/Services{queryString}", forwardXHeadersTo: Response);

      result.ConvertItemDataToType<Service>();

      return Ok(result);
    }

    /// <summary>
    /// Return multiple Contracts for a specific LogView
    /// Filterable and page based result
    /// </summary>
    /// <param name="id">ID of LogView associated to</param>
    /// <param name="numberOfItems">Number of items in one page</param>
    /// <param name="page">Index of the page to retrieve</param>
    /// <param name="filter">Optional filtering on artifact Name</param>
    /// <param name="includeDeleted">Optional parameter to include deleted items</param>
    /// <param name="serviceId">Optional: Filter result based on specific service</param>
    /// <param name="systemId">Optional: Filter result based on specific system</param>
    /// <returns>List of Contracts</returns>		
    /// <responseheaders ELMA-PageIndex="Index of current page">{"Int", "Int", "Description" : "Index of current page" }</responseheaders>
    /// <responseheaders ELMA-PageSize="Size of current page">{"Int", "Int", "Description" : "Size of current page" }</responseheaders>
    /// <responseheaders ELMA-TotalCount="Total numbers of elements">{"Int", "Int", "Description" : "Total numbers of elements retrieved" }</responseheaders>
    /// <responseheaders ELMA-TotalPages="Total number of pages available">{"Int", "Int", "Description" : "Total number of pages available" }</responseheaders>
    [HttpGet]
    [Route("{id:int}/Contracts")]
    [ActionName("Contracts")]
    public async Task<ActionResult<ApiCollection>> Contracts
    (
      int id,
      int numberOfItems = -1,
      int page = -1,
      string filter = null,
      bool includeDeleted = false,
      string orderBy = null,
      int? serviceId = null,
      int? systemId = null)
    {
      // Both ids are optional and independent; supplying both sends both filters.
      var extras = new Dictionary<string, object?>
			{
				{ "systemId", systemId },
				{ "serviceId", serviceId }
			};

      var queryString = QueryParams(numberOfItems, page, filter, includeDeleted, orderBy, extras);

      var result = await _getDataService.GetDataInApiCollection($"api/LogViews/{id}/Contracts{queryString}", forwardXHeadersTo: Response);

      result.ConvertItemDataToType<Contract>();

      return Ok(result);
    }

    /// <summary>
    /// Return multiple LogAgents for a specific LogView
    /// Filterable and page based result
    /// </summary>
    /// <param name="id">ID of LogView associated to</param>
    /// <param name="numberOfItems">Number of items in one page</param>
    /// <param name="page">Index of the page to retrieve</param>
    /// <param name="filter">Optional filtering on artifact Name</param>
    /// <param name="includeDeleted">Optional parameter to include deleted items</param>
    /// <returns>List of LogAgents</returns>		
    /// <responseheaders ELMA-PageIndex="Index of current page">{"Int", "Int", "Description" : "Index of current page" }</responseheaders>
    /// <responseheaders ELMA-PageSize="Size of current page">{"Int", "Int", "Description" : "Size of current page" }</responseheaders>
    /// <responseheaders ELMA-TotalCount="Total numbers of elements">{"Int", "Int", "Description" : "Total numbers of elements retrieved" }</responseheaders>
    /// <responseheaders ELMA-TotalPages="Total number of pages available">{"Int", "Int", "Description" : "Total number of pages available" }</responseheaders>
    [HttpGet]
    [Route("{id:int}/LogAgents")]
    [ActionName("LogAgents")]
    public async Task<ActionResult<ApiCollection>> LogAgents
    (
      int id,
      int numberOfItems = -1,
      int page = -1,
      string filter = null,
      bool includeDeleted = false,
      string orderBy = null)
    {
      var queryString = QueryParams(numberOfItems, page, filter, includeDeleted, orderBy);

      var result = await _getDataService.GetDataInApiCollection($"api/LogViews/{id}/LogAgents{queryString}", forwardXHeadersTo: Response);

      // Same item type as LogAgentsInEndPoints but from a separate upstream route.
      result.ConvertItemDataToType<LogAgent>();

      return Ok(result);
    }

  }
}
