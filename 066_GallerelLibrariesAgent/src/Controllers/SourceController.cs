/*
 * Returns the source built by ISourceFactory at GET source. While initial processing is not
 * complete, the factory throws, and the endpoint answers 304 to mark the collection as pending.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Exceptions;


namespace Gallerel.Libraries.Agent.Controllers;

[ApiController]
public class SourceController : ControllerBase
{
    [HttpGet]
    [Route("source")]
    [ProducesResponseType(typeof(SourceDto), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(SourceDto), StatusCodes.Status304NotModified)]
    public async Task<ActionResult<SourceDto>> GetAsync(
        [FromServices] ISourceFactory sourceFactory)
    {
        try
        {
            // Only InitialProcessingNotCompleteException is caught, so any other exception from
            // CreateAsync propagates.
            var source = await sourceFactory.CreateAsync();

            return Ok(source);
        }
        catch (InitialProcessingNotCompleteException)
        {
            return StatusCode(StatusCodes.Status304NotModified); // Indicate 'Pending' collection
        }
    }
}
