/*
 * Exposes the logging pipeline's metrics over HTTP under the controller's route. One endpoint
 * returns the current statistics as they come from LoggingPipelineMetrics. The other builds a
 * smaller summary from the same kind of snapshot. Each request reads a fresh snapshot, and the
 * controller keeps no state of its own between requests.
 */
using Microsoft.AspNetCore.Mvc;

using Gallerel.Agent.IBM.Telemetry;

namespace Gallerel.Agent.IBM.Controllers;

[ApiController]
[Route("api/[controller]")]
public class TelemetryController : ControllerBase
{
    private readonly LoggingPipelineMetrics _metrics;
    private readonly ILogger<TelemetryController> _logger;

    public TelemetryController(
        LoggingPipelineMetrics metrics,
        ILogger<TelemetryController> logger)
    {
        _metrics = metrics;
        _logger = logger;
    }

    /// <summary>
    /// Get current logging pipeline statistics
    /// </summary>
    [HttpGet("logging/stats")]
    [ProducesResponseType(typeof(LoggingPipelineStats), StatusCodes.Status200OK)]
    public ActionResult<LoggingPipelineStats> GetLoggingStats()
    {
        // Returns the snapshot unchanged, so callers see every field LoggingPipelineStats carries.
        var stats = this._metrics.GetCurrentStats();
        return Ok(stats);
    }

    /// <summary>
    /// Get logging performance summary
    /// </summary>
    [HttpGet("logging/summary")]
    [ProducesResponseType(typeof(LoggingPerformanceSummary), StatusCodes.Status200OK)]
    public ActionResult<LoggingPerformanceSummary> GetLoggingSummary()
    {
        // The snapshot is read once, so every summary field comes from the same reading.
        var stats = this._metrics.GetCurrentStats();
        
        // SuccessRate is a percentage of messages read that were logged. For example, 150 logged
        // of 200 read gives 75. With nothing read it is 0 rather than a division by zero. The cast
        // to double keeps the division from being done in whole numbers. The two per-second rates
        // are rounded to two decimals, but the success rate is not rounded.
        var summary = new LoggingPerformanceSummary
        {
            TotalMessagesRead = stats.TotalMessagesRead,
            TotalMessagesLogged = stats.TotalMessagesLogged,
            TotalMessagesFailed = stats.TotalMessagesFailed,
            TotalMessagesMovedToBadQueue = stats.TotalMessagesMovedToBadQueue,
            SuccessRate = stats.TotalMessagesRead > 0 
                ? (stats.TotalMessagesLogged / (double)stats.TotalMessagesRead) * 100 
                : 0,
            MessagesReadPerSecond = Math.Round(stats.MessagesReadPerSecond, 2),
            MessagesLoggedPerSecond = Math.Round(stats.MessagesLoggedPerSecond, 2),
            Timestamp = stats.Timestamp
        };

        return Ok(summary);
    }
}
