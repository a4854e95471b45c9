/*
 * Two health checks read the current SettingsModel through IOptionsMonitor on each run, so
 * configuration changes are seen without a restart. The blob check only verifies that enabled blob
 * container entries have their required fields, and it never contacts storage. The LogAPI check
 * gathers the LogAPI base URL of every enabled source across the listed source kinds and pings
 * each distinct URL through ILogApiService. Both checks stop at the first problem and report it as
 * Unhealthy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;

namespace Gallerel.Agent.PickupService.Infrastructure.HealthChecks;

public class BlobsContainerHealthCheck : IHealthCheck
{
    private readonly IOptionsMonitor<SettingsModel> _settings;

    public BlobsContainerHealthCheck(IOptionsMonitor<SettingsModel> settings)
    {
        _settings = settings;
    }

    public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        // Disabled containers are filtered out first, so a disabled entry with missing fields
        // never fails the check.
        var blobContainers = _settings.CurrentValue.BlobContainers.Where(f => f.Enabled).ToList();

        if (blobContainers.Count == 0)
        {
            // No active blob containers, but that's okay
            return Task.FromResult(HealthCheckResult.Healthy("No blob containers are configured or all are disabled."));
        }

        // Fields are checked in the order backout container, connection string, container name.
        // Only the first missing field of the first failing container is reported.
        foreach (var folder in blobContainers)
        {
            if (string.IsNullOrWhiteSpace(folder.BackoutContainerName))
            {
                return Task.FromResult(HealthCheckResult.Unhealthy($"Blob container with config id{folder.SourceConfigId} has no BackoutContainer configured."));
            }

            if (string.IsNullOrWhiteSpace(folder.BlobStorageConnectionString))
            {
                return Task.FromResult(HealthCheckResult.Unhealthy($"Blob container with config id {folder.SourceConfigId} has no BlobStorageConnectionString configured."));
            }

            if (string.IsNullOrWhiteSpace(folder.ContainerName))
            {
                return Task.FromResult(HealthCheckResult.Unhealthy($"Blob container with config id {folder.SourceConfigId} has no ContainerName configured."));
            }
        }

        // All blob containers are healthy
        return Task.FromResult(HealthCheckResult.Healthy("All blob containers are healthy."));
    }
}

public class LogApiHealthCheck : IHealthCheck
{
    private readonly ILogApiService _api;
    private readonly IOptionsMonitor<SettingsModel> _settings;

    public LogApiHealthCheck(ILogApiService api, IOptionsMonitor<SettingsModel> settings)
    {
        _api = api;
        _settings = settings;
    }

    public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        try
        {
            var logApiUrls = new List<string>();
            // Only the collections listed here are scanned. If one of them is null, Where throws,
            // and the catch below turns that into Unhealthy.
            var logSourceConfigs = new List<IEnumerable<LogSourceConfig>>
            {
                _settings.CurrentValue.Folders,
                _settings.CurrentValue.AMQPs,
                _settings.CurrentValue.ServiceBusQueues,
                _settings.CurrentValue.PostgreSQLs,
                _settings.CurrentValue.SqlServers,
                _settings.CurrentValue.BlobContainers,
                _settings.CurrentValue.EventHubs,
                _settings.CurrentValue.ActiveMQs,
                _settings.CurrentValue.AnypointMQs
            };

            foreach (var configs in logSourceConfigs)
            {
                // Null entries, disabled entries and entries without a LogAPI block contribute no
                // URL.
                logApiUrls.AddRange(configs
                    .Where(config => config != null && config.Enabled && config.LogAPI != null)
                    .Select(config => config.LogAPI.LogApiBaseUrl));
            }

            // Distinct uses exact, case-sensitive string equality. For example, three folders and
            // one AMQP queue sharing a base URL cause a single ping.
            logApiUrls = logApiUrls.Distinct().ToList();

            // Pings run one after another, and the first unreachable URL ends the check without
            // trying the rest.
            foreach (var logApiUrl in logApiUrls)
            {
                bool ok = await _api.IsLogApiAliveAsync(logApiUrl);
                if (!ok)
                {
                    return HealthCheckResult.Unhealthy($"LogAPI at {logApiUrl} is not reachable.");
                }
            }

            return HealthCheckResult.Healthy("All LogAPI URLs are reachable.");
        }
        catch (System.Exception ex)
        {
            // Any exception from reading settings or pinging is reported as Unhealthy with the
            // exception attached, rather than propagating to the caller.
            return HealthCheckResult.Unhealthy("LogAPI ping threw an exception.", ex);
        }
    }
}
