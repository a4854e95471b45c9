/*
 * Serves read-only HTTP endpoints for End Point Types: a paged, filtered list and a lookup by
 * integer id, both backed by the injected EndPointTypeManager. Each action asks the manager for
 * data, wraps the result with ApiCollectionHelper into an ApiCollection envelope, and returns 200,
 * 404 or 500. Exceptions thrown inside each action's try block are caught there, turned into a 500
 * envelope and logged with the request URI.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// End Point Types API controller.
/// </summary>
[ApiController]
[Route("api/EndPointTypes")]
public class EndPointTypesController : ControllerBase
{
    /// <summary>
    /// Holds the same segment that follows "api/" in the class route template.
    /// </summary>
    internal static string RoutePrefix = "EndPointTypes";

    private readonly ILogger<EndPointTypesController> _logger;
    /// <summary>
    /// The manager is the only data source for both actions, and the controller keeps no other
    /// state between requests.
    /// </summary>
    private readonly Libraries.Core.EndPointTypeManager _endPointTypeManager;

    public EndPointTypesController(ILogger<EndPointTypesController> logger,
        Libraries.Core.EndPointTypeManager endPointTypeManager)
    {
        _logger = logger;
        _endPointTypeManager = endPointTypeManager;
    }

    /// <summary>
    /// Gets all the End Point Types.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <returns>HttpResponseMessage.</returns>
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository")]
    [Route("")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(IEnumerable<Libraries.Model.Config.EndPointType>))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> List(int numberOfItems = 25, int page = 1, string filter = "")
    {
        try
        {
            IList<Libraries.Model.Config.EndPointType> endPoints = new List<Libraries.Model.Config.EndPointType>();

            // The total is counted with the same filter before any page is fetched, so the
            // pagination metadata describes the filtered set rather than every End Point Type.
            var numberOfItemsTotal = this._endPointTypeManager.CountAll(filter);

            // If this check fails, GetAll is never called and the list stays the empty one created
            // above. The response is still 200 OK, with an empty collection and pagination built
            // from the requested values.
            if (ValidationHelper.ValidPaginationGetAll(numberOfItemsTotal, numberOfItems, page))
            {
                endPoints = this._endPointTypeManager.GetAll(numberOfItems, page, filter);
            }

            // Pagination takes the total, page and page size in that order. For example, a filter
            // matching 60 items with page 2 and 25 per page gives Pagination(60, 2, 25), alongside
            // the items GetAll returned for that page.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endPoints.ToList(), new Libraries.Models.Generic.Api.Collection_Json.Pagination(numberOfItemsTotal, page, numberOfItems), null);

            return Ok(apiCollection);
        }
        catch (Exception exception)
        {
            // The caught exception goes into the envelope, and the envelope supplies the text used
            // in the log line below.
            var error = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, "Failed to Get the End Point Types", exception);

            // The placeholders in this structured log template are filled in order with the
            // request URI and the envelope's log message, and their names are unique to this
            // action.
            _logger.LogError(exception, "Uri: '{EndPointTypes_List_RequestUri}', {EndPointTypes_List_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, error);
        }
    }

    /// <summary>
    /// Gets the End Point Type with the specified id.
    /// </summary>
    /// <param name="id">Id to get.</param>
    /// <returns>HttpResponseMessage.</returns>
    [HttpGet]
    [Authorize(Policy = "Administrator | Repository")]
    [Route("{id:int}")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Libraries.Model.Config.EndPointType))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(StatusCodes.Status401Unauthorized, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    [ProducesResponseType(StatusCodes.Status404NotFound, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.Error))]
    public ActionResult<Libraries.Models.Generic.Api.Collection_Json.ApiCollection> Get(int id)
    {
        try
        {
            // A null result is treated as not found. This action is reached only for integer ids,
            // since the {id:int} route constraint stops non-numeric segments from matching this
            // route.
            var endPointType = _endPointTypeManager.GetById(id);

            if (endPointType == null)
            {
                // The 404 envelope carries no exception, only a message that echoes the requested
                // id.
                var errorNotFound = ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, $"Not Found, The specified EndPointTypeId '{id}' does not match with any of the existing End Point Types.", null);

                return NotFound(errorNotFound);
            }

            // The single entity is passed directly with null pagination, since there is only one
            // item.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, endPointType, null, null);

            return Ok(apiCollection);

        }
        catch (Exception exception)
        {
            var error = ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError, $"Failed to Get the End Point Type with Id: {id}", exception);

            _logger.LogError(exception, "Uri: '{EndPointTypes_Get_RequestUri}', {EndPointTypes_Get_ErrorMessage}", HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, error);
        }
    }
}
