using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Controllers;

/// <summary>
/// Controller for Gallerel.Agent.PickupService.
/// </summary>
/// <seealso cref="Microsoft.AspNetCore.Mvc.ControllerBase" />
[ApiController]
[Route("[controller]")]
public class PickupServiceController : ControllerBase
{
    /// <summary>
    /// The logger
    /// </summary>
    private readonly ILogger<PickupServiceController> _logger;

    /// <summary>
    /// The settings model
    /// </summary>
    private readonly SettingsModel _settingsModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="PickupServiceController" /> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="optionsMonitor">The options monitor.</param>
    public PickupServiceController(
        ILogger<PickupServiceController> logger,
        IOptionsMonitor<SettingsModel> optionsMonitor)
    {
        _logger = logger;
        // ASP.NET Core creates a controller per request, so each request sees the settings current
        // at that moment.
        _settingsModel = optionsMonitor.CurrentValue;
    }

    /// <summary>
    /// Gets a summary of the settings and the number of enabled sources.
    /// </summary>
    [HttpGet]
    public IActionResult Get()
    {
        // Only these top-level fields are returned. The source entries, which carry passwords and
        // client secrets, are reduced to counts.
        var settings = new
        {
            _settingsModel.Environment,
            _settingsModel.Debug,
            _settingsModel.Version,
            _settingsModel.CultureInfo,
            _settingsModel.MaxBatchSize,
            Sources = new
            {
                AnypointMQs = _settingsModel.AnypointMQs.Count(x => x.Enabled),
                ActiveMQs = _settingsModel.ActiveMQs.Count(x => x.Enabled),
                AMQPs = _settingsModel.AMQPs.Count(x => x.Enabled),
                Blobs = _settingsModel.BlobContainers.Count(x => x.Enabled),
                EventHubs = _settingsModel.EventHubs.Count(x => x.Enabled),
                Folders = _settingsModel.Folders.Count(x => x.Enabled),
                Databases = _settingsModel.PostgreSQLs.Count(x => x.Enabled),
                ServiceBus = _settingsModel.ServiceBusQueues.Count(x => x.Enabled),
                Sqls = _settingsModel.SqlServers.Count(x => x.Enabled)
            }
        };

        return Ok(settings);
    }
}
