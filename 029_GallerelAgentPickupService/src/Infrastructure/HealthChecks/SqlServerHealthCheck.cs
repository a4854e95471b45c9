/*
 * Validates SQL Server source settings without opening a connection. Each call takes the currently
 * enabled sources and returns Unhealthy for the first one with a blank connection string. When no
 * sources are enabled, or all have a connection string, it returns Healthy, always completing
 * synchronously.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Infrastructure.HealthChecks;

/// <summary>
/// SqlServerHealthCheck.
/// </summary>
public class SqlServerHealthCheck : IHealthCheck
{
    /// <summary>
    /// Reading CurrentValue on every check lets reloaded settings take effect without restarting.
    /// </summary>
    private readonly IOptionsMonitor<SettingsModel> _settings;

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlServerHealthCheck"/> class.
    /// </summary>
    /// <param name="settings">The settings.</param>
    public SqlServerHealthCheck(IOptionsMonitor<SettingsModel> settings)
    {
        _settings = settings;
    }

    /// <summary>
    /// Checks the health asynchronous.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>HealthCheckResult.</returns>
    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        var enabledSqlServers = _settings.CurrentValue.SqlServers.Where(f => f.Enabled).ToList();

        // Zero enabled sources still yields Healthy, so disabling every source does not fail the
        // check.
        if (enabledSqlServers.Count == 0)
        {
            return Task.FromResult(HealthCheckResult.Healthy("No SQL Server sources are configured or all are disabled."));
        }

        foreach (var sqlServer in enabledSqlServers)
        {
            // The check returns at the first failure. With two blank sources, only the earlier
            // one's config id appears in the message.
            if (string.IsNullOrWhiteSpace(sqlServer.ConnectionString))
            {
                return Task.FromResult(HealthCheckResult
                    .Unhealthy($"SQL Server source with config id {sqlServer.SourceConfigId} has no ConnectionString configured."));
            }
        }

        // Healthy here means only that every enabled source has a connection string, not that the
        // server can be reached.
        return Task.FromResult(HealthCheckResult.Healthy("All SQL Server sources are healthy."));
    }
}
