/*
 * Validates enabled AMQP sources from configuration alone, with no broker connection attempted.
 * Settings are read through the options monitor on every call, so changes take effect without a
 * restart. Disabled entries are dropped before validation.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Infrastructure.HealthChecks;

/// <summary>
/// Health check that validates AMQP source configuration from Settings.AMQPs.
/// </summary>
public class AmqpSourceHealthCheck : IHealthCheck
{
  private readonly IOptionsMonitor<SettingsModel> _settings;

  public AmqpSourceHealthCheck(IOptionsMonitor<SettingsModel> settings)
  {
    this._settings = settings;
  }

  public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
  {
    var enabled = this._settings.CurrentValue.AMQPs
      .Where(f => f.Enabled)
      .ToList();

    // An empty enabled list yields Healthy, so turning every AMQP source off never fails the
    // check.
    if (enabled.Count == 0)

    #region Missing sources

    {
      return Task.FromResult(HealthCheckResult.Healthy("No AMQP sources are configured or all are disabled."));
    }

    #endregion

    // Checks run in the order dead-letter queue, connection string, queue. The first missing field
    // of the first failing source is the only one reported. A blank or whitespace-only value fails
    // just like a null one.
    foreach (var source in enabled)
    {
      if (string.IsNullOrWhiteSpace(source.DeadLetterQueue))
      {
        return Task.FromResult(HealthCheckResult.Unhealthy($"AMQP source with config id {source.SourceConfigId} has no DeadLetterQueue configured."));
      }

      if (string.IsNullOrWhiteSpace(source.ConnectionString))
      {
        return Task.FromResult(HealthCheckResult.Unhealthy($"AMQP source with config id {source.SourceConfigId} has no ConnectionString configured."));
      }

      if (string.IsNullOrWhiteSpace(source.Queue))
      {
        return Task.FromResult(HealthCheckResult.Unhealthy($"AMQP source with config id {source.SourceConfigId} has no Queue configured."));
      }
    }

    return Task.FromResult(HealthCheckResult.Healthy("All AMQP sources are healthy."));
  }
}
