/*
 * Builds one Event Grid snapshot per call. GetDataAsync walks each enabled subscription whose
 * Event Grid topic monitoring is on, and Collect appends every topic and its event subscriptions,
 * taken from each monitored resource group, into one shared union object. The two MissingResources
 * trackers then add the records they return to that same object before it is written to the
 * channel. On the first call only, a second message carrying just InitialCollectionComplete
 * follows. The returned flag is false if any subscription threw, but whatever was gathered is
 * still written.
 */
using System.Threading.Channels;

using Gallerel.Agent.Azure.DataPipelines.EventGrid.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Azure.Managers;

namespace Gallerel.Agent.Azure.DataPipelines.EventGrid.Monitoring;

/// <summary>
/// Reads the Event Grid topics of each monitored resource group, with their event subscriptions,
/// from Azure Resource Manager, and writes them in one message a cycle; topics and subscriptions
/// gone for three cycles are sent as deleted.
/// </summary>
public class AzureEventGridMonitorDataCollector(
    ILogger<AzureEventGridMonitorDataCollector> logger,
    IOptions<AgentSettingsModel> options,
    IAzureApiConnectionFactory connectionFactory) : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Reload swaps this reference; WriteAsync reads IntervalInSeconds from whatever it holds at
    /// the moment of writing.
    /// </summary>
    private Settings.Monitoring _monitoring = options.Value.Monitoring;
    /// <summary>
    /// Set only after the first snapshot is written, so the completion marker goes out once per
    /// collector instance.
    /// </summary>
    private bool _initialCollectionComplete;
    /// <summary>
    /// The key joins subscription display name, resource group and topic name with '/', so equally
    /// named topics in different groups stay distinct; the second lambda is what marks a record
    /// handed back by Update as deleted.
    /// </summary>
    private readonly MissingResources<EventGridTopicData> _topics = new(t => $"{t.SubscriptionDisplayName}/{t.ResourceGroup}/{t.TopicName}", t => t.Delete = true);
    /// <summary>
    /// The topic name is part of the key, so event subscription names only have to be unique within
    /// their topic.
    /// </summary>
    private readonly MissingResources<EventGridSubscriptionData> _subscriptions = new(s => $"{s.SubscriptionDisplayName}/{s.ResourceGroup}/{s.TopicName}/{s.SubscriptionName}", s => s.Delete = true);

    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var data = new EventGridMonitoringUnionType();
        var collected = true;
        foreach (var subscription in _monitoring.Subscriptions.Where(s => s.Enabled && s.EventGridTopics is { Enabled: true }))
        {
            try
            {
                // A throw here leaves any topics and subscriptions already added for this
                // subscription in data, so the message can carry part of a subscription.
                Collect(subscription, data);
            }
            catch (Exception ex)
            {
                collected = false;
                logger.LogError(ex, "Error collecting Event Grid topics of subscription '{Subscription}'", subscription.DisplayName);
            }
        }

        // ToList gives Update a copy, so appending its result to the same list does not disturb
        // what Update reads; the returned records follow the live ones.
        data.Topics.AddRange(_topics.Update(data.Topics.ToList()));
        data.Subscriptions.AddRange(_subscriptions.Update(data.Subscriptions.ToList()));
        await WriteAsync(writer, data, stoppingToken);
        // Written after the snapshot, so a reader sees the first full data before the completion
        // marker.
        if (!_initialCollectionComplete)
        {
            await WriteAsync(writer, new EventGridMonitoringUnionType { InitialCollectionComplete = true }, stoppingToken);
            _initialCollectionComplete = true;
        }

        return collected;
    }

    private void Collect(SubscriptionSettings subscription, EventGridMonitoringUnionType data)
    {
        var connection = connectionFactory.CreateForSubscription(subscription);
        // Disabled and blank filters are dropped here, so GetTopics only receives real patterns.
        var filters = subscription.EventGridTopics.ExcludeFilters.Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter)).Select(f => f.Filter).ToList();
        foreach (var resourceGroup in MonitoredResourceGroups.Get(connection, subscription))
        {
            var manager = new EventGridManager(connection, subscription.SubscriptionId, resourceGroup);
            // A null from GetTopics or GetEventSubscriptions is treated as an empty list.
            foreach (var topic in manager.GetTopics(filters) ?? [])
            {
                // Fetched once per topic and used both for SubscriptionCount and for the
                // subscription records below.
                var eventSubscriptions = manager.GetEventSubscriptions(topic.Name) ?? [];
                data.Topics.Add(new EventGridTopicData
                {
                    TopicName = topic.Name,
                    ResourceGroup = resourceGroup,
                    SubscriptionDisplayName = subscription.DisplayName,
                    SubscriptionId = subscription.SubscriptionId,
                    ProvisioningState = topic.Properties?.ProvisioningState,
                    Endpoint = topic.Properties?.Endpoint,
                    InputSchema = topic.Properties?.InputSchema,
                    PublicNetworkAccess = topic.Properties?.PublicNetworkAccess,
                    SubscriptionCount = eventSubscriptions.Count
                });
                data.Subscriptions.AddRange(eventSubscriptions.Select(eventSubscription => new EventGridSubscriptionData
                {
                    SubscriptionName = eventSubscription.Name,
                    TopicName = topic.Name,
                    ResourceGroup = resourceGroup,
                    SubscriptionDisplayName = subscription.DisplayName,
                    ProvisioningState = eventSubscription.Properties?.ProvisioningState,
                    EndpointType = eventSubscription.Properties?.Destination?.EndpointType,
                    EventTypes = eventSubscription.Properties?.Filter?.IncludedEventTypes ?? [],
                    EventDeliverySchema = eventSubscription.Properties?.EventDeliverySchema,
                    DeadLetterEnabled = eventSubscription.Properties?.DeadLetterDestination != null,
                    DeadLetterDestination = eventSubscription.Properties?.DeadLetterDestination?.Properties?.ResourceId,
                    MaxDeliveryAttempts = eventSubscription.Properties?.RetryPolicy?.MaxDeliveryAttempts,
                    EventTimeToLiveInMinutes = eventSubscription.Properties?.RetryPolicy?.EventTimeToLiveInMinutes,
                    SubjectBeginsWith = eventSubscription.Properties?.Filter?.SubjectBeginsWith,
                    SubjectEndsWith = eventSubscription.Properties?.Filter?.SubjectEndsWith,
                    Labels = eventSubscription.Properties?.Labels ?? []
                }));
            }
        }
    }

    private ValueTask WriteAsync(ChannelWriter<MonitorUnionType> writer, EventGridMonitoringUnionType data, CancellationToken stoppingToken) =>
        writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringEventGrid,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_monitoring.IntervalInSeconds),
            EventGridMonitoringType = data
        }, stoppingToken);

    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken) => _monitoring = settings.Monitoring;

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Every cycle reads all topics again; there is no per-configuration time to reset.
    }
}
