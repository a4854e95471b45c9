/*
 * Checks PostgreSQL sources against configuration only and never contacts a database. Each call
 * reads the current settings, keeps the enabled sources, and returns Unhealthy for the first one
 * whose connection string is blank; otherwise it returns Healthy. The result is wrapped with
 * Task.FromResult, so the call completes synchronously.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Infrastructure.HealthChecks;

/// <summary>
/// PostgreSQLHealthCheck.
/// </summary>
public class PostgreSQLHealthCheck : IHealthCheck
{
    /// <summary>
    /// Reading CurrentValue on every check means the check sees configuration changes that the
    /// options system has reloaded.
    /// </summary>
    private readonly IOptionsMonitor<SettingsModel> _settings;

    /// <summary>
    /// Initializes a new instance of the <see cref="PostgreSQLHealthCheck"/> class.
    /// </summary>
    /// <param name="settings">The settings.</param>
    public PostgreSQLHealthCheck(IOptionsMonitor<SettingsModel> settings)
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
        var enabledPostgreSQLs = _settings.CurrentValue.PostgreSQLs.Where(f => f.Enabled).ToList();

        // Having no enabled sources counts as Healthy, so a host that uses no PostgreSQL still
        // passes this check.
        if (enabledPostgreSQLs.Count == 0)
        {
            return Task.FromResult(HealthCheckResult.Healthy("No PostgreSQL sources are configured or all are disabled."));
        }

        foreach (var postgreSQL in enabledPostgreSQLs)
        {
            // The loop stops at the first blank connection string. If the first and third enabled
            // sources are both blank, only the first one's config id is reported.
            if (string.IsNullOrWhiteSpace(postgreSQL.ConnectionString))
            {
                return Task.FromResult(HealthCheckResult
                    .Unhealthy($"PostgreSQL source with config id {postgreSQL.SourceConfigId} has no ConnectionString configured."));
            }
        }

        return Task.FromResult(HealthCheckResult.Healthy("All PostgreSQL sources are healthy."));
    }
}
