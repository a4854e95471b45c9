/*
 * Builds one monitoring message per cycle from the Container Apps of each enabled subscription
 * that has Container Apps monitoring turned on. GetDataAsync calls Collect for each such
 * subscription. Collect lists the apps of every monitored resource group through
 * ContainerAppManager, maps each app to ContainerAppData, and derives one environment entry per
 * distinct environment ID. The two MissingResources trackers then append entries for resources
 * this cycle did not return, and the combined data is written to the channel. On the first cycle
 * only, a second message marks the initial collection complete. Reload swaps the settings used by
 * the next cycle, while the trackers keep their state.
 */
using System.Threading.Channels;

using Newtonsoft.Json.Linq;

using Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Azure.Managers;

namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring;

/// <summary>
/// Reads the Container Apps of each monitored resource group from Azure Resource Manager, with
/// their custom domains, and the managed environments that host them (each with its app count).
/// One message a cycle; what is gone for three cycles is sent as deleted.
/// </summary>
public class AzureContainerAppMonitorDataCollector(
    ILogger<AzureContainerAppMonitorDataCollector> logger,
    IOptions<AgentSettingsModel> options,
    IAzureApiConnectionFactory connectionFactory) : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Replaced by Reload, so each cycle reads the subscriptions and the interval from whatever
    /// this holds when GetDataAsync runs.
    /// </summary>
    private Settings.Monitoring _monitoring = options.Value.Monitoring;
    /// <summary>
    /// Set once the first cycle's completion marker is written, so the marker goes out only once
    /// per collector instance.
    /// </summary>
    private bool _initialCollectionComplete;
    /// <summary>
    /// The first lambda builds the key (subscription display name, resource group, name) that
    /// matches an app across cycles. The second marks an entry returned by Update as deleted. The
    /// tracker is kept across Reload, so tracking does not restart.
    /// </summary>
    private readonly MissingResources<ContainerAppData> _apps = new(a => $"{a.SubscriptionDisplayName}/{a.ResourceGroup}/{a.Name}", a => a.Delete = true);
    private readonly MissingResources<ContainerAppEnvironmentData> _environments = new(e => $"{e.SubscriptionDisplayName}/{e.ResourceGroup}/{e.Name}", e => e.Delete = true);

    /// <summary>
    /// Returns false when any subscription threw, but still writes what the other subscriptions
    /// gave, so one failing subscription does not hide the rest.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var data = new ContainerAppMonitoringUnionType();
        var collected = true;
        foreach (var subscription in _monitoring.Subscriptions.Where(s => s.Enabled && s.ContainerApps is { Enabled: true }))
        {
            try
            {
                // Collect adds nothing to data until all of a subscription's resource groups have
                // been read. A failure part way through therefore leaves none of that
                // subscription's apps in this cycle.
                Collect(subscription, data);
            }
            catch (Exception ex)
            {
                collected = false;
                logger.LogError(ex, "Error collecting Container Apps of subscription '{Subscription}'", subscription.DisplayName);
            }
        }

        // ToList takes a snapshot of this cycle's entries before Update's results are appended to
        // the same list.
        data.ContainerApps.AddRange(_apps.Update(data.ContainerApps.ToList()));
        data.Environments.AddRange(_environments.Update(data.Environments.ToList()));
        await WriteAsync(writer, data, stoppingToken);
        // The marker follows the data message, so a reader sees the first full set before the
        // initial collection is reported complete.
        if (!_initialCollectionComplete)
        {
            await WriteAsync(writer, new ContainerAppMonitoringUnionType { InitialCollectionComplete = true }, stoppingToken);
            _initialCollectionComplete = true;
        }

        return collected;
    }

    private void Collect(SubscriptionSettings subscription, ContainerAppMonitoringUnionType data)
    {
        var connection = connectionFactory.CreateForSubscription(subscription);
        var manager = new ContainerAppManager(connection, subscription.SubscriptionId);
        // Disabled or blank exclude filters are dropped before the filter strings reach the
        // manager.
        var filters = subscription.ContainerApps.ExcludeFilters.Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter)).Select(f => f.Filter).ToList();
        var apps = new List<ContainerAppData>();
        foreach (var resourceGroup in MonitoredResourceGroups.Get(connection, subscription))
        {
            foreach (var app in manager.GetContainerApps(resourceGroup, filters) ?? [])
            {
                var properties = app.Properties;
                // Prefers ManagedEnvironmentId and falls back to EnvironmentId. The environment
                // name is the last '/'-separated segment of that ID.
                var environmentId = properties?.ManagedEnvironmentId ?? properties?.EnvironmentId;
                // Only the first container supplies the CPU and memory figures, while the images
                // of all containers are listed.
                var container = properties?.Template?.Containers?.FirstOrDefault();
                // Memory is parsed with "Gi" removed, so "0.5Gi" gives 0.5; a value such as
                // "512Mi" does not parse and leaves MemoryGi null. Creation and modification times
                // are null when SystemData holds the default DateTime, and are otherwise taken as
                // UTC. Custom domains come from the raw JSON array, and a missing name becomes an
                // empty string.
                apps.Add(new ContainerAppData
                {
                    Name = app.Name,
                    ResourceId = app.Id,
                    ResourceGroup = resourceGroup,
                    SubscriptionId = subscription.SubscriptionId,
                    SubscriptionDisplayName = subscription.DisplayName,
                    Location = app.Location,
                    EnvironmentName = environmentId?.Split('/').LastOrDefault(),
                    EnvironmentId = environmentId,
                    ProvisioningState = properties?.ProvisioningState,
                    RunningState = properties?.RunningStatus,
                    MinReplicas = properties?.Template?.Scale?.MinReplicas,
                    MaxReplicas = properties?.Template?.Scale?.MaxReplicas,
                    ActiveRevisionsMode = properties?.Configuration?.ActiveRevisionsMode,
                    LatestRevisionName = properties?.LatestRevisionName,
                    LatestRevisionFqdn = properties?.LatestRevisionFqdn,
                    IngressEnabled = properties?.Configuration?.Ingress != null,
                    IngressTargetPort = properties?.Configuration?.Ingress?.TargetPort,
                    IngressExternal = properties?.Configuration?.Ingress?.External,
                    IngressTransport = properties?.Configuration?.Ingress?.Transport,
                    Fqdn = properties?.Configuration?.Ingress?.Fqdn,
                    CpuCores = container?.Resources?.Cpu,
                    MemoryGi = double.TryParse(container?.Resources?.Memory?.Replace("Gi", string.Empty), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var memory) ? memory : null,
                    WorkloadProfileName = properties?.WorkloadProfileName,
                    CreatedAtUtc = app.SystemData is { CreatedAt: var created } && created != default ? new DateTimeOffset(DateTime.SpecifyKind(created, DateTimeKind.Utc)) : null,
                    LastModifiedAtUtc = app.SystemData is { LastModifiedAt: var modified } && modified != default ? new DateTimeOffset(DateTime.SpecifyKind(modified, DateTimeKind.Utc)) : null,
                    CustomDomains = (properties?.Configuration?.Ingress?.CustomDomains as JArray ?? [])
                        .Select(domain => new CustomDomainData { Name = (string?)domain["name"] ?? string.Empty, BindingType = (string?)domain["bindingType"], CertificateId = (string?)domain["certificateId"] })
                        .ToList(),
                    ContainerImages = properties?.Template?.Containers?.Select(c => c.Image).ToList() ?? []
                });
            }
        }

        // Environments are grouped by ID ignoring case. The resource group is index 4 of the ID
        // split on '/', as in "/subscriptions/s/resourceGroups/rg/providers/..." giving "rg"; a
        // shorter ID falls back to the first app's group. Location is also taken from the first
        // app.
        data.ContainerApps.AddRange(apps);
        // The environments are those the apps name, each with the number of apps it hosts.
        data.Environments.AddRange(apps.Where(app => !string.IsNullOrEmpty(app.EnvironmentId))
            .GroupBy(app => app.EnvironmentId!, StringComparer.OrdinalIgnoreCase)
            .Select(environment => new ContainerAppEnvironmentData
            {
                Name = environment.First().EnvironmentName!,
                ResourceId = environment.Key,
                ResourceGroup = environment.Key.Split('/') is { Length: > 4 } parts ? parts[4] : environment.First().ResourceGroup,
                SubscriptionId = subscription.SubscriptionId,
                SubscriptionDisplayName = subscription.DisplayName,
                Location = environment.First().Location,
                ContainerAppCount = environment.Count()
            }));
    }

    /// <summary>
    /// Each message carries the configured interval in seconds, read at write time, so a reload
    /// applies to the next message.
    /// </summary>
    private ValueTask WriteAsync(ChannelWriter<MonitorUnionType> writer, ContainerAppMonitoringUnionType data, CancellationToken stoppingToken) =>
        writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringContainerApp,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_monitoring.IntervalInSeconds),
            ContainerAppMonitoringType = data
        }, stoppingToken);

    /// <summary>
    /// Only the settings reference is swapped; the trackers and the initial-collection flag keep
    /// their state.
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken) => _monitoring = settings.Monitoring;

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Every cycle reads all apps again; there is no per-configuration time to reset.
    }
}
