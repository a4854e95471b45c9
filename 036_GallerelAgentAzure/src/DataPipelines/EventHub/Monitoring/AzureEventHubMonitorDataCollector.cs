/*
 * Builds one Event Hubs snapshot per call. GetDataAsync walks each subscription with Event Hub
 * monitoring on, and CollectAsync appends every namespace and its hubs from each monitored
 * resource group into one shared union object. For hubs under flow monitoring it adds the incoming
 * message total from Azure Monitor, using a metrics client created once per subscription when
 * first needed. The MissingResources trackers then append their returned records to the same
 * object, it is written, and on the first call only a completion marker follows.
 */
using System.Threading.Channels;

using Azure.Monitor.Query;
using Azure.Monitor.Query.Models;

using Gallerel.Agent.Azure.DataPipelines.EventHub.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Azure.Managers;

namespace Gallerel.Agent.Azure.DataPipelines.EventHub.Monitoring;

/// <summary>
/// Reads the Event Hubs namespaces of each monitored resource group and their Event Hubs from Azure
/// Resource Manager; for a hub under flow monitoring it reads the incoming messages over the flow
/// window from Azure Monitor. One message a cycle; what is gone for three cycles is sent as deleted.
/// </summary>
public class AzureEventHubMonitorDataCollector(
    ILogger<AzureEventHubMonitorDataCollector> logger,
    IOptions<AgentSettingsModel> options,
    IAzureApiConnectionFactory connectionFactory) : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private Settings.Monitoring _monitoring = options.Value.Monitoring;
    private bool _initialCollectionComplete;
    /// <summary>
    /// Keyed by subscription display name, resource group and namespace name; the second lambda
    /// marks records returned by Update as deleted.
    /// </summary>
    private readonly MissingResources<EventHubNamespaceData> _namespaces = new(n => $"{n.SubscriptionDisplayName}/{n.ResourceGroup}/{n.NamespaceName}", n => n.Delete = true);
    /// <summary>
    /// The namespace name is in the key, so hubs of the same name in different namespaces are
    /// tracked apart.
    /// </summary>
    private readonly MissingResources<EventHubData> _eventHubs = new(h => $"{h.SubscriptionDisplayName}/{h.ResourceGroup}/{h.NamespaceName}/{h.EventHubName}", h => h.Delete = true);

    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var data = new EventHubMonitoringUnionType();
        var collected = true;
        foreach (var subscription in _monitoring.Subscriptions.Where(s => s.Enabled && s.EventHub is { Enabled: true }))
        {
            try
            {
                // The filter lets OperationCanceledException escape, so a cancelled cycle writes
                // nothing instead of a partial snapshot; any other failure only marks the cycle as
                // not fully collected.
                await CollectAsync(subscription, data, stoppingToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                collected = false;
                logger.LogError(ex, "Error collecting Event Hubs of subscription '{Subscription}'", subscription.DisplayName);
            }
        }

        // Update gets a copy of the list, so appending its result to the original is safe for its
        // iteration.
        data.Namespaces.AddRange(_namespaces.Update(data.Namespaces.ToList()));
        data.EventHubs.AddRange(_eventHubs.Update(data.EventHubs.ToList()));
        await WriteAsync(writer, data, stoppingToken);
        if (!_initialCollectionComplete)
        {
            await WriteAsync(writer, new EventHubMonitoringUnionType { InitialCollectionComplete = true }, stoppingToken);
            _initialCollectionComplete = true;
        }

        return collected;
    }

    private async Task CollectAsync(SubscriptionSettings subscription, EventHubMonitoringUnionType data, CancellationToken stoppingToken)
    {
        var configuration = subscription.EventHub;
        var connection = connectionFactory.CreateForSubscription(subscription);
        // The exclude filters are passed only to GetEventHubs; namespaces are never filtered.
        var filters = configuration.ExcludeFilters.Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter)).Select(f => f.Filter).ToList();
        // Created lazily by the first hub that needs metrics and then reused for the rest of this
        // subscription.
        MetricsQueryClient? metrics = null;
        foreach (var resourceGroup in MonitoredResourceGroups.Get(connection, subscription))
        {
            var manager = new EventHubManager(connection, subscription.SubscriptionId, resourceGroup);
            foreach (var eventHubNamespace in manager.GetEventHubNamespaces() ?? [])
            {
                // The namespace is added before its hubs are listed, so it stays in the message
                // even if GetEventHubs throws.
                data.Namespaces.Add(new EventHubNamespaceData { NamespaceName = eventHubNamespace.Name, ResourceGroup = resourceGroup, SubscriptionDisplayName = subscription.DisplayName });
                foreach (var eventHub in manager.GetEventHubs(eventHubNamespace.Name, filters) ?? [])
                {
                    // A specific entry sets the hub's own flow window; otherwise the configuration-wide one applies.
                    var specific = configuration.SpecificEventHubs.FirstOrDefault(s => s.Enabled
                        && string.Equals(s.NamespaceName, eventHubNamespace.Name, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(s.EventHubName, eventHub.Name, StringComparison.OrdinalIgnoreCase));
                    var hubData = new EventHubData
                    {
                        EventHubName = eventHub.Name,
                        NamespaceName = eventHubNamespace.Name,
                        ResourceGroup = resourceGroup,
                        SubscriptionDisplayName = subscription.DisplayName,
                        Status = eventHub.Properties?.Status,
                        FlowMonitoringEnabled = configuration.FlowMonitoringEnabled || specific != null,
                        FlowWarningTimeSpan = specific?.FlowWarningTimeSpan ?? configuration.FlowWarningTimeSpan
                    };
                    // Parsed with the invariant culture, so "00:15:00" gives 15 minutes; an
                    // unparsable value skips the query, leaving IncomingMessageCount at its
                    // default and IsUnavailable false.
                    if (hubData.FlowMonitoringEnabled && TimeSpan.TryParse(hubData.FlowWarningTimeSpan, System.Globalization.CultureInfo.InvariantCulture, out var window))
                    {
                        metrics ??= AzureCredentialHelper.CreateMetricsClient(AzureCredentialHelper.CreateCredential(subscription.TenantId, subscription.ClientId, subscription.ClientSecret));
                        try
                        {
                            // The metric is queried on the namespace resource; the entity filter
                            // narrows it to this hub.
                            hubData.IncomingMessageCount = await GetIncomingMessagesAsync(metrics, eventHubNamespace.Id, eventHub.Name, window, stoppingToken);
                        }
                        catch (global::Azure.RequestFailedException ex)
                        {
                            hubData.IsUnavailable = true;
                            logger.LogWarning(ex, "Could not read the incoming messages of Event Hub '{EventHub}'", eventHub.Name);
                        }
                    }

                    data.EventHubs.Add(hubData);
                }
            }
        }
    }

    /// <summary>The total of the namespace's IncomingMessages metric for this hub over the window.</summary>
    private static async Task<long> GetIncomingMessagesAsync(MetricsQueryClient metrics, string namespaceId, string eventHubName, TimeSpan window, CancellationToken stoppingToken)
    {
        // QueryTimeRange built from a duration covers that span up to the time of the query.
        var response = await metrics.QueryResourceAsync(namespaceId, ["IncomingMessages"], new MetricsQueryOptions
        {
            TimeRange = new QueryTimeRange(window),
            Filter = $"EntityName eq '{eventHubName}'",
            Aggregations = { MetricAggregationType.Total }
        }, stoppingToken);

        // Totals from every series and data point are added, with null totals counted as 0, so
        // points of 3, null and 5 give 8; the double sum is truncated to long.
        return (long)response.Value.Metrics.SelectMany(metric => metric.TimeSeries).SelectMany(series => series.Values).Sum(value => value.Total ?? 0);
    }

    private ValueTask WriteAsync(ChannelWriter<MonitorUnionType> writer, EventHubMonitoringUnionType data, CancellationToken stoppingToken) =>
        writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringEventHub,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_monitoring.IntervalInSeconds),
            EventHubMonitoringType = data
        }, stoppingToken);

    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken) => _monitoring = settings.Monitoring;

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Every cycle reads all hubs again; there is no per-configuration time to reset.
    }
}
