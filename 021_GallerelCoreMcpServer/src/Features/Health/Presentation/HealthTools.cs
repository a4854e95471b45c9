using System.ComponentModel;
using System.Linq;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using ModelContextProtocol.Server;
using Gallerel.Core.McpServer.Abstractions.Health;
using Gallerel.Core.McpServer.Tools;
using HealthReport = Gallerel.Core.McpServer.Abstractions.Health.HealthReport;

namespace Gallerel.Core.McpServer.Features.Health.Presentation;

/// <summary>
/// MCP tools for health checks. Thin layer: map <see cref="HealthCheckService"/> result to DTOs and throw on failure.
/// </summary>
[McpToolGroup("health")]
internal sealed class HealthTools
{
    /// <summary>
    /// Captured when the type is first initialised, so uptime counts from first use of HealthTools
    /// rather than from process start.
    /// </summary>
    private static readonly DateTime ProcessStartUtc = DateTime.UtcNow;
    private readonly HealthCheckService _healthCheckService;
    private readonly ILogger<HealthTools> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="HealthTools"/> class.
    /// </summary>
    /// <param name="healthCheckService">Health check service from the host.</param>
    /// <param name="logger">Logger.</param>
    public HealthTools(HealthCheckService healthCheckService, ILogger<HealthTools> logger)
    {
        _healthCheckService = healthCheckService;
        _logger = logger;
    }

    /// <summary>
    /// Runs all registered health checks and returns structured status, components, uptime, and version.
    /// </summary>
    [McpServerTool(ReadOnly = true, Destructive = false, OpenWorld = false)]
    [Description("Returns overall MCP server health status (Healthy/Degraded/Unhealthy), component check results, server uptime in seconds, and version. Use to verify the server is operational before calling other tools.")]
    public async Task<HealthReport> Health(CancellationToken ct = default)
    {
        try
        {
            var report = await _healthCheckService.CheckHealthAsync(ct);
            // An empty Data dictionary is sent as null so clients see no data field instead of an
            // empty object.
            var checks = report.Entries.Select(e => new HealthCheckDetail(
                e.Key,
                MapStatus(e.Value.Status),
                e.Value.Description,
                e.Value.Data.Count > 0 ? e.Value.Data : null)).ToArray();
            // Uptime is truncated to whole seconds, so 90.9 seconds is reported as 90.
            var uptime = DateTime.UtcNow - ProcessStartUtc;
            // Falls back to "unknown" when the assembly carries no version.
            var version = typeof(HealthTools).Assembly.GetName().Version?.ToString() ?? "unknown";
            var status = MapStatus(report.Status);
            return new HealthReport(status.ToString(), DateTime.UtcNow, (long)uptime.TotalSeconds, version, checks);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogError(ex, "Failed to execute health checks");
            throw new InvalidOperationException("Failed to retrieve health status. Please try again.");
        }
    }

    /// <summary>
    /// Any status other than Healthy or Degraded, including values added to HealthStatus later,
    /// maps to Unhealthy.
    /// </summary>
    private static HealthCheckStatus MapStatus(HealthStatus status)
    {
        return status == HealthStatus.Healthy ? HealthCheckStatus.Healthy :
            status == HealthStatus.Degraded ? HealthCheckStatus.Degraded :
            HealthCheckStatus.Unhealthy;
    }
}
