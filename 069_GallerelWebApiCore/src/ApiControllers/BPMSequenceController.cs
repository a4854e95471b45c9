/*
 * Serves GET requests for a BPM's execution sequence by asking the injected generator service for
 * it and wrapping the outcome in an ApiCollection. A null result becomes a 404, a thrown exception
 * is logged and becomes a 500, and any other result is returned as a 200.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// ServiceFilter resolves C4RepositoryAccessRequiredFilter from dependency injection, so that
/// filter must be registered as a service or every request to this controller fails.
/// </summary>
[ApiController]
[ServiceFilter(typeof(C4RepositoryAccessRequiredFilter))]
[C4RepositoryAccess(C4RepositoryUse.Active)]
public class BPMSequenceController : ControllerBase
{
    private readonly IC4ILGeneratorService _generator;
    private readonly ILogger<BPMSequenceController> _logger;

    public BPMSequenceController(ILogger<BPMSequenceController> logger, IC4ILGeneratorService generator)
    {
        _logger = logger;
        _generator = generator;
    }

    /// <summary>
    ///     Gets the execution sequence from a BPM
    /// </summary>
    /// <remarks>
    ///     <b>Required Permission:</b><br />
    ///     <i>Administrator</i> OR <i>Repository: Repository_BPMs</i><br />
    ///     <br />
    ///     <b>Returns:</b><br />
    ///     The execution sequence of the BPM<br />
    /// </remarks>
    /// <response code="200">Success. Returning the execution sequence.</response>
    /// <response code="403">Forbidden, you do not have the required permission.</response>
    /// <response code="404">Not Found, can't find a resource with the given id/key.</response>
    /// <response code="500">Internal Server Error. Something went wrong, see error message.</response>
    [ProducesResponseType(typeof(ApiCollection), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ApiCollection), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ApiCollection), StatusCodes.Status404NotFound)]
    [ProducesResponseType(typeof(ApiCollection), StatusCodes.Status500InternalServerError)]
    [HttpGet]
    [Route("api/BPMs/{id:int}/Sequence")]
    [Authorize(Policy = "Administrator | Repository_A:Repository_BPMs")]
    public async Task<ActionResult> Sequence(int id)
    {
        try
        {
            var sequence = await _generator.GetBpmSequenceAsync(id);

            // A null from the generator is the only not-found signal here, because the int route
            // constraint already keeps non-numeric ids such as "abc" from ever reaching this
            // action.
            if (sequence == null)
                return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound,
                    $"BPM {id} was not found"));

            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, sequence));
        }
        catch (Exception exception)
        {
            // The id is logged as the structured Id property, so a failure can be matched to the
            // BPM that was requested.
            _logger.LogError(exception, "Could not read the Sequence of BPM {Id}", id);

            // The caught exception goes to the helper along with the fixed message, and the 500
            // status is set both on the HTTP result and in the collection body.
            return StatusCode(StatusCodes.Status500InternalServerError,
                ApiCollectionHelper.GetApiCollection(StatusCodes.Status500InternalServerError,
                    "Could not read the BPM's Sequence", exception));
        }
    }
}
