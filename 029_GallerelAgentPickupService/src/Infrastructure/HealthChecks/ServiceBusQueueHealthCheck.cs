/*
 * Checks Service Bus queue settings without connecting to Service Bus. Each call filters the
 * current settings to enabled queues and checks them in list order. The first queue missing either
 * a connection string or a queue name makes the result Unhealthy. Configurations with no enabled
 * queues, or where every enabled queue has both values, are reported Healthy.
 */
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Infrastructure.HealthChecks;

/// <summary>
/// ServiceBusQueueHealthCheck.
/// </summary>
public class ServiceBusQueueHealthCheck : IHealthCheck
{
    /// <summary>
    /// The check reads CurrentValue on each call rather than caching the settings, so reloaded
    /// configuration is seen on the next check.
    /// </summary>
    private readonly IOptionsMonitor<SettingsModel> _settings;

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceBusQueueHealthCheck"/> class.
    /// </summary>
    /// <param name="settings">The settings.</param>
    public ServiceBusQueueHealthCheck(IOptionsMonitor<SettingsModel> settings)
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
        var enabledQueues = _settings.CurrentValue.ServiceBusQueues.Where(f => f.Enabled).ToList();

        // An empty or fully disabled queue list is reported as Healthy rather than as a failure.
        if (enabledQueues.Count == 0)
        {
            return Task.FromResult(HealthCheckResult.Healthy("No Service Bus queues are configured or all are disabled."));
        }

        foreach (var queue in enabledQueues)
        {
            // The connection string is tested before the queue name. If a queue lacks both, the
            // message names only the missing connection string.
            if (string.IsNullOrWhiteSpace(queue.ConnectionString))
            {
                return Task.FromResult(HealthCheckResult
                    .Unhealthy($"Service Bus queue with config id {queue.SourceConfigId} has no ConnectionString configured."));
            }

            // Whitespace-only queue names count as missing, just like empty or null names.
            if (string.IsNullOrWhiteSpace(queue.Queue))
            {
                return Task.FromResult(HealthCheckResult
                    .Unhealthy($"Service Bus queue with config id {queue.SourceConfigId} has no Queue configured."));
            }
        }

        // This result is reached only when every enabled queue has non-blank values for both
        // fields.
        return Task.FromResult(HealthCheckResult.Healthy("All Service Bus queues are healthy."));
    }
}
