/*
 * Judges the health of enabled ActiveMQ sources only from their configured values, without opening
 * any connection. Each call reads the current settings snapshot through the options monitor, so
 * reloaded configuration applies on the next check. Disabled sources are filtered out first.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Infrastructure.HealthChecks;

/// <summary>
/// Health check that validates ActiveMQ source configuration from Settings.ActiveMQs.
/// </summary>
public class ActiveMqHealthCheck : IHealthCheck
{
  private readonly IOptionsMonitor<SettingsModel> _settings;

  public ActiveMqHealthCheck(IOptionsMonitor<SettingsModel> settings)
  {
    this._settings = settings;
  }

  public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
  {
    var enabled = this._settings.CurrentValue.ActiveMQs
      .Where(f => f.Enabled)
      .ToList();

    // Having no enabled source is reported as healthy, not as a failure.
    if (enabled.Count == 0)

    #region Missing sources

    {
      return Task.FromResult(HealthCheckResult.Healthy("No ActiveMQ sources are configured or all are disabled."));
    }

    #endregion

    // Only the first problem is returned. A source missing both its connection string and its
    // queue reports the connection string. Whitespace-only values count as missing.
    foreach (var source in enabled)
    {
      if (string.IsNullOrWhiteSpace(source.ConnectionString))
      {
        return Task.FromResult(HealthCheckResult.Unhealthy($"ActiveMQ source with config id {source.SourceConfigId} has no ConnectionString configured."));
      }

      if (string.IsNullOrWhiteSpace(source.Queue))
      {
        return Task.FromResult(HealthCheckResult.Unhealthy($"ActiveMQ source with config id {source.SourceConfigId} has no Queue configured."));
      }
    }

    return Task.FromResult(HealthCheckResult.Healthy("All ActiveMQ sources are healthy."));
  }
}
