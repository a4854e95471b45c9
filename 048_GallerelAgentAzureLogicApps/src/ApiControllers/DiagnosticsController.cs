/*
 * Serves the agent's diagnostics file through an authorized GET endpoint. The controller asks the
 * diagnostics service for the file, passing the ErrorViewModel type, and wraps the result as the
 * single item of a Collection+JSON response. A failure is logged and then rethrown unchanged.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.File;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.Core.Services;
using Gallerel.Agent.Core.Abstractions;

// ReSharper disable once CheckNamespace
namespace Gallerel.Agent.AzureLogicApps.ApiControllers
{
    /// <summary>
    ///     Diagnostics
    /// </summary>
    [ApiController]
    [Authorize]
    public class DiagnosticsController : ControllerBase
    {
        /// <summary>
        /// Produces the diagnostics file content.
        /// </summary>
        private readonly IDiagnosticsService _diagnosticsService;
        /// <summary>
        /// Records failures before they are rethrown.
        /// </summary>
        private readonly ILogger<DiagnosticsController> _logger;

        /// <summary>
        ///     Consctructor
        /// </summary>
        /// <param name="diagnosticsService">DiagnosticsService.</param>
        /// <param name="logger">Logger</param>
        public DiagnosticsController(IDiagnosticsService diagnosticsService, ILogger<DiagnosticsController> logger)
        {
            _diagnosticsService = diagnosticsService;
            _logger = logger;
        }

        /// <summary>
        /// Download diagnostics file
        /// </summary>
        /// <returns>
        /// Diagnostics file as Collection+JSON Object (Gallerel.Libraries.Models.Generic.Api.Collection_Json.ApiCollection)
        /// </returns>
        [HttpGet]
        [Route("diagnosticsdownload")]
        [ProducesResponseType(typeof(ApiCollection), 200)]
        public async Task<IActionResult> DiagnosticsDownload()
        {
            try
            {
                // The ErrorViewModel type is passed to the service, which decides how it is used.
                var file = await _diagnosticsService.GetDiagnosticFile(typeof(ErrorViewModel));

                // The envelope sets no version, unlike the configuration response.
                return Ok(new ApiCollection
                {
                    Collection = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection
                    {
                        Items = new List<Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item>
                        {
                            new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item
                            {
                                // The file object returned by the service becomes the item's data
                                // as it is.
                                Data = file,
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Logs the full exception, including its stack trace, under a fixed message.
                _logger.LogError(ex, "Failed to download diagnostics file");
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }
    }
}
