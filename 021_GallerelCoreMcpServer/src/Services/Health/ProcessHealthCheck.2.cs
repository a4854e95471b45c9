using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Gallerel.Core.McpServer.Services.Health;

/// <summary>
/// Confirms the host process is alive - nothing more - and reports its
/// uptime. A check that probed a dependency would conflate "process
/// up" with "dependency up".
/// </summary>
internal sealed class ProcessHealthCheck : IHealthCheck
{
    /// <summary>Start time (UTC), captured when the type is initialised.</summary>
    private static readonly DateTime ProcessStartUtc = DateTime.UtcNow;

    /// <inheritdoc />
    public Task<HealthCheckResult> CheckHealthAsync(
        HealthCheckContext context,
        CancellationToken ct = default)
    {
        // Measured from type initialisation, not true process start, so it undercounts if the
        // check is first touched late. Truncates, so 59.9 s reports 59.
        long uptimeSeconds = (long)(DateTime.UtcNow - ProcessStartUtc).TotalSeconds;

        // Always Healthy: reaching this code is the liveness signal.
        return Task.FromResult(HealthCheckResult.Healthy(data: new Dictionary<string, object>
        {
            ["uptimeSeconds"] = uptimeSeconds,
        }));
    }
}
