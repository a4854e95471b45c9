/*
 * Serves GET api/SearchFieldDataTypes, restricted to the Administrator policy, returning every
 * search field data type from SearchFieldManager wrapped in an API collection; any exception
 * becomes a logged 500 response carrying an error collection.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebApiCore.ApiControllers;

[ApiController]
[Route("api/SearchFieldDataTypes")]
public class SearchFieldDataTypesController : ControllerBase
{
    internal static string RoutePrefix = "SearchFieldDataTypes";
    private readonly ILogger<SearchFieldDataTypesController> _logger;
    private readonly SearchFieldManager _searchFieldManager;
    
    public SearchFieldDataTypesController(ILogger<SearchFieldDataTypesController> logger, SearchFieldManager searchFieldManager)
    {
        _logger = logger;
        _searchFieldManager = searchFieldManager;
    }

    /// <summary>
    /// List all SearchFieldTypes
    /// </summary>
    /// <returns>List of SearchFieldTypes</returns>
    [ProducesResponseType(typeof(IEnumerable<SearchFieldDataType>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(Error), StatusCodes.Status500InternalServerError)]
    [Route("")]
    [HttpGet]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> List()
    {
        try
        {
            var searchFields = this._searchFieldManager.GetAllSearchFieldDataTypes();

            // The complete list goes into the collection in a single response, and an empty result
            // still gives 200 with an empty collection.
            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, searchFields.ToList(), new Pagination(searchFields.Count, -1, -1), null);
            return Ok(collection);

        }
        catch (Exception ex)
        {
            // The error collection is built before logging so the same message reaches both the
            // log entry and the 500 response body.
            var error = ApiCollectionHelper.GetApiCollection(500, "Could not get Search Field Data Types", ex);

            // Named placeholders record the request URI and error message as separate structured
            // log properties.
            _logger.LogError(ex,
                "Uri: '{SearchFieldDataTypesController_List_RequestUri}', {SearchFieldDataTypesController_List_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                error.GetErrorMessageForLog());

            return StatusCode(500, error);
        }
    }
}
