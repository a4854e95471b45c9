/*
 * Serves an authorized GET /source endpoint that returns a SourceDto. The DTO has a fixed
 * environment label and version, the host's machine name, and empty application, category and
 * resource collections. Getting a 200 response shows the service is reachable and the caller's
 * credentials were accepted.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Contracts.Agent.Source;

namespace Gallerel.Agent.PickupService.Controllers
{
    /// <summary>
    /// Controller for fetching connection information.
    /// </summary>
    [ApiController]    
    [Authorize]
    public class SourceController : ControllerBase
    {
        /// <summary>
        /// Get source information, simple ping test and authorization test.
        /// </summary>
        [HttpGet]
        [Route("source")]        
        public async Task<ActionResult<SourceDto>> GetAsync(
            [FromServices] IOptionsSnapshot<SettingsModel> settingsSnapshot)
        {
            // Only Server differs between hosts, so responses from one machine are identical.
            SourceDto sourceInformation = new()
            {
                Environment = "Test",
                Server = Environment.MachineName,
                Version = "7.0.0.0",
                Applications = new (),
                Categories = new (),
                Resources = new ()


            };

            return Ok(sourceInformation);
        }
    }
}
