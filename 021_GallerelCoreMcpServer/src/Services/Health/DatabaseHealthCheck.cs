/*
 * Reports whether a fresh context from the factory can connect to the configuration database. A
 * failed connection and any thrown error both give Unhealthy.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Gallerel.Core.McpServer.Data;

namespace Gallerel.Core.McpServer.Services.Health;

/// <summary>Healthy when the configuration database answers a connection.</summary>
internal sealed class DatabaseHealthCheck(IDbContextFactory<AppDbContext> factory) : IHealthCheck
{
    public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken ct = default)
    {
        try
        {
            // Each check creates its own context and disposes it when done, so no context outlives
            // a health probe.
            await using var db = await factory.CreateDbContextAsync(ct);
            return await db.Database.CanConnectAsync(ct)
                ? HealthCheckResult.Healthy("Configuration database reachable.")
                : HealthCheckResult.Unhealthy("Configuration database not reachable.");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The exception is attached to the result for diagnostics; a cancellation is not
            // caught and propagates to the caller instead.
            return HealthCheckResult.Unhealthy("Configuration database not reachable.", ex);
        }
    }
}
