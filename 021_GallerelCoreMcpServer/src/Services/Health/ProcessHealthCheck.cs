/*
 * Reports Healthy on every call and attaches the whole seconds elapsed since the static start
 * timestamp as uptime data.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;
using ModelContextProtocol;
using ModelContextProtocol.Server;

namespace Gallerel.Core.McpServer.Services.Health;

/// <summary>The <c>health_server_status</c> liveness signal.</summary>
/// <remarks>
/// <para>Uptime is measured against a start timestamp captured as a static when this type is first
/// initialised.</para>
/// <para>It does not go through <see cref="System.Diagnostics.Process.GetCurrentProcess"/>: reading the
/// system clock needs no process handle at all.</para>
/// </remarks>
internal sealed class ProcessHealthCheck : IHealthCheck
{
    private static readonly DateTime ProcessStartUtc = DateTime.UtcNow;

    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken ct = default)
    {
        // The cast truncates toward zero: 59.9 seconds reports 59.
        var uptime = (DateTime.UtcNow - ProcessStartUtc).TotalSeconds;

        return Task.FromResult(HealthCheckResult.Healthy(data: new Dictionary<string, object>
        {
            ["uptimeSeconds"] = (long)uptime,
        }));
    }
}
