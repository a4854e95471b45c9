/*
 * Reports Unhealthy when the GallerelConfig connection string is missing, empty or only
 * whitespace, and Healthy otherwise.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Gallerel.Core.McpServer.Services.Health;

/// <summary>Healthy when the settings the server cannot run without are present.</summary>
internal sealed class ConfigHealthCheck(IConfiguration configuration) : IHealthCheck
{
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken ct = default)
    {
        // Only presence is checked here; whether the database answers is left to the database
        // health check.
        return Task.FromResult(string.IsNullOrWhiteSpace(configuration.GetConnectionString("GallerelConfig"))
            ? HealthCheckResult.Unhealthy("ConnectionStrings:GallerelConfig is not set.")
            : HealthCheckResult.Healthy("Required settings present."));
    }
}
