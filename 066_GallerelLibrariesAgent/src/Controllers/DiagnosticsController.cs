/*
 * Serves the diagnostics file from IDiagnosticsService at GET diagnosticsdownload. The returned
 * transfer object becomes the single item of a collection response. Failures are logged and then
 * rethrown, so the ASP.NET Core pipeline's error handling produces the response.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Diagnostics;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using System;

namespace Gallerel.Libraries.Agent.Controllers;

[ApiController]
public class DiagnosticsController : ControllerBase
{
    private readonly IDiagnosticsService _diagnosticsService;
    private readonly ILogger<DiagnosticsController> _logger;

    public DiagnosticsController(IDiagnosticsService diagnosticsService, ILogger<DiagnosticsController> logger)
    {
        _diagnosticsService = diagnosticsService;
        _logger = logger;
    }

    [HttpGet]
    [Route("diagnosticsdownload")]
    [ProducesResponseType(200, Type = typeof(Transfer))]
    public async Task<ActionResult<ApiCollectionDto>> DiagnosticsDownload()
    {
        try
        {
            // Only Items is set on the collection here. Version, Href and Pagination stay unset,
            // unlike the actions endpoint, which sets a version.
            var fileTransfer = await _diagnosticsService.GetDiagnosticFile();

            // Returns the File Transfer object
            return Ok(new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = new List<ItemDto>(1)
                    {
                        new()
                        {
                            Data = fileTransfer
                        }
                    }
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to download diagnostics file");
            throw;
        }
    }
}
