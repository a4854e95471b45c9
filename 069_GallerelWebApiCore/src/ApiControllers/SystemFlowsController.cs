/*
 * Serves three read-only GET endpoints that return the recorded system flows for an integration, a
 * system or a message type, each keyed by an integer id from the route. Each action only picks the
 * matching query on the injected generator service and a label for logging, then hands both to one
 * shared private helper. That helper awaits the query, wraps the whole result in a collection
 * response with a count-based pagination, and turns any exception into a logged 500 response.
 * Repository read access is required for every action by the class-level filter and attribute, and
 * each action adds its own role policy on top.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebAPICore.Filters;



namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// 'SystemFlows' are "calling flows" controller that handles the HTTP requests for the API.
/// </summary>
[ApiController]
[ServiceFilter(typeof(C4RepositoryAccessRequiredFilter))]
[C4RepositoryAccess(C4RepositoryUse.Read)]
public class SystemFlowsController : ControllerBase
{
    /// <summary>
    /// Written to only when a query fails, so successful requests leave no log entry here.
    /// </summary>
    private readonly ILogger<SystemFlowsController> _logger;

    /// <summary>
    /// The only source of flow data; the controller keeps no other state, so each request stands
    /// alone.
    /// </summary>
    private readonly IC4ILGeneratorService _generator;

    public SystemFlowsController(
        ILogger<SystemFlowsController> logger, IC4ILGeneratorService generator)
    {
        this._logger = logger;
        _generator = generator;
    }

    /// <summary>
    /// Get the registered 'SystemFlows' for an 'Integration' with specified Id.
    /// </summary>
    /// <param name="id">The unique identity (Id) of the Integration.</param>
    /// <response code="200">The 'SystemFlows' collection was successfully returned to the caller.</response>
    /// <response code="403">The caller does not have permission to read the requested data.</response>    
    /// <response code="500">If the 'SystemFlows' could not be read.</response> 
    /// <response code="500">Some other error stops the request from being processed.</response> 
    /// <remarks>Use this API to read data for continuous monitoring and redistribution.</remarks>
    [Authorize(Policy = "Administrator | Repository_A:Repository_Integrations")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [ProducesResponseType(StatusCodes.Status403Forbidden, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [HttpGet]
    [Route("api/Integrations/{id:int}/SystemFlows")]
    public Task<ActionResult> IntegrationSystemFlows(int id)
    {
        // The integration query takes a collection of ids, so the single route id is wrapped in a
        // one-element collection expression, while the system and message type queries take the id
        // directly.
        return this.SystemFlowsAsync(
            () => _generator.GetSystemFlowsAsync([id]),
            "Integration",
            id);
    }


    /// <summary>
    /// Get the registered 'SystemFlows' for a 'System' with specified Id.
    /// </summary>
    /// <param name="id">The unique identity (Id) of the System.</param>
    /// <response code="200">The 'SystemFlows' collection was successfully returned to the caller.</response>
    /// <response code="403">The caller does not have permission to read the requested data.</response>    
    /// <response code="500">If the 'SystemFlows' could not be read.</response> 
    /// <response code="500">Some other error stops the request from being processed.</response> 
    /// <remarks>Use this API to read data for continuous monitoring and redistribution.</remarks>
    [Authorize(Policy = "Administrator | Repository_A:Repository_Systems")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [ProducesResponseType(StatusCodes.Status403Forbidden, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [HttpGet]
    [Route("api/Systems/{id:int}/SystemFlows")]
    public Task<ActionResult> SystemSystemFlows(int id)
    {
        return this.SystemFlowsAsync(
            () => _generator.GetSystemFlowsForSystemAsync(id),
            "System",
            id);
    }


    /// <summary>
    /// Get the registered 'SystemFlows' for a 'MessageType' with specified Id.
    /// </summary>
    /// <param name="id">The unique identity (Id) of the MessageType.</param>
    /// <response code="200">The 'SystemFlows' collection was successfully returned to the caller.</response>
    /// <response code="403">The caller does not have permission to read the requested data.</response>    
    /// <response code="500">If the 'SystemFlows' could not be read.</response> 
    /// <response code="500">Some other error stops the request from being processed.</response> 
    /// <remarks>Use this API to read data for continuous monitoring and redistribution.</remarks>
    [Authorize(Policy = "Administrator | Repository_A:Repository_MessageTypes")]
    [ProducesResponseType(StatusCodes.Status200OK, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [ProducesResponseType(StatusCodes.Status403Forbidden, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [ProducesResponseType(StatusCodes.Status500InternalServerError, Type = typeof(Libraries.Models.Generic.Api.Collection_Json.ApiCollection))]
    [HttpGet]
    [Route("api/MessageTypes/{id:int}/SystemFlows")]
    public Task<ActionResult> MessageTypeSystemFlows(int id)
    {
        return this.SystemFlowsAsync(
            () => _generator.GetSystemFlowsForMessageTypeAsync(id),
            "Message Type",
            id);
    }


    /// <summary>
    /// The query comes in as a delegate rather than a started task so that it is first invoked
    /// inside the try block, which means an exception thrown as soon as the generator method is
    /// called is caught as well; entity and id are used only in the log message.
    /// </summary>
    private async Task<ActionResult> SystemFlowsAsync(Func<Task<IReadOnlyList<C4SystemFlow>>> read, string entity, int id)
    {
        try
        {
            // The result is copied into a List whose Count feeds the pagination; an empty result
            // gives a count of zero and still returns 200, and there is no not-found response for
            // an unknown id.
            var result = (await read()).ToList();
            // The whole list goes back in one response with no paging input from the request: for
            // 12 flows the pagination gets 12 as its first argument, and the other two are fixed
            // at -1 for every response.
            return Ok(ApiCollectionHelper.GetOkApiCollection(
                this.HttpContext,
                result,
                new Libraries.Models.Generic.Api.Collection_Json.Pagination(result.Count, -1, -1),
                null));
        }
        catch (Exception e)
        {
            // Structured message with the exception attached, for example "Could not read the
            // System flows of Message Type 7" when a message type query fails.
            _logger.LogError(e, "Could not read the System flows of {Entity} {Id}", entity, id);
            // Every failure, whatever its cause, becomes a 500 with the same fixed message, and
            // the exception is passed along to the collection helper.
            return StatusCode(500, ApiCollectionHelper.GetApiCollection(500, "Could not read the System flows", e));
        }
    }
}
