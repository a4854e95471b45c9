using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using System.Collections.Concurrent;
using System.Threading.Channels;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring;

/// <summary>Monitors Azure Service Bus resources (queues, topics, subscriptions) and emits counts, capacity and forwarding state.</summary>
public class ServiceBusMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<ServiceBusMonitorDataCollector> _logger;
    /// <summary>
    /// Not readonly because Reload replaces it; GetDataAsync reads it once per call.
    /// </summary>
    private Gallerel.Agent.MessageQueue.Settings.Monitoring _monitoringConfig;
    /// <summary>
    /// Keyed by ConfigurationId. Each value is the start time of the last run less
    /// LastProcessedGrace, and a missing entry means the configuration is due.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DateTime> _lastProcessed = [];
    private readonly IServiceBusHelper _serviceBusHelper;
    private readonly TimeProvider _timeProvider;

    private readonly IResourceLifecycleTracker<ServiceBusResourceKey> _tracker;
    /// <summary>
    /// Flips once, on the first GetDataAsync call, and is never reset, not even by Reload.
    /// </summary>
    private bool _initialCollectionComplete;
    /// <summary>
    /// Subtracted from the stored start time so that small scheduling jitter between cycles does
    /// not make a configuration miss its slot.
    /// </summary>
    private readonly TimeSpan LastProcessedGrace = TimeSpan.FromMilliseconds(150);

    /// <summary>
    /// Set by <see cref="Reload"/>; consumed at the start of the next
    /// <see cref="GetDataAsync"/> to clear the throttle dictionary outside
    /// the per-SBOption foreach loop.
    /// </summary>
    private volatile bool _reloadPending;

    public ServiceBusMonitorDataCollector(
        ILogger<ServiceBusMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        IServiceBusHelper serviceBusHelpers,
        TimeProvider timeProvider,
        IResourceLifecycleTracker<ServiceBusResourceKey> tracker)
    {
        _logger = logger;
        // Read once here; later changes arrive only through Reload.
        _monitoringConfig = options.Value.Monitoring;
        _serviceBusHelper = serviceBusHelpers;
        _timeProvider = timeProvider;
        _tracker = tracker;
    }

    /// <summary>
    /// Execute monitoring logic for Service Bus.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        // Stays null if anything before NewCycle throws; the finally block checks for that.
        ICycleSession<ServiceBusResourceKey>? session = null;

        // If Reload() landed between cycles, wipe the throttle dictionary
        // here (outside the per-SBOption foreach loop) so the new settings'
        // first iteration is not skipped due to a stale entry.
        if (_reloadPending)
        {
            // Cleared before the flag is reset. A Reload that lands after this point sets the flag
            // again and is handled on the next call.
            _lastProcessed.Clear();
            _reloadPending = false;
            _logger.LogDebug("Cleared Service Bus throttle timers after settings reload");
        }

        try
        {
            // The list is materialised once, so a Reload during this cycle does not change which
            // configurations are walked. A null ServiceBuses list is treated as empty here and at
            // NewCycle.
            var configurations = _monitoringConfig?.ServiceBuses?.Where(o => o.Enabled).ToList();
            // Read once per call and shared by every configuration, so the throttle is measured
            // from the start of the cycle rather than from each configuration's turn.
            var startTs = _timeProvider.GetUtcNow().UtcDateTime;
            var globalInterval = _monitoringConfig?.IntervalInSeconds ?? default;
            // The session covers every enabled configuration, including ones throttled below.
            session = _tracker.NewCycle(configurations ?? [], o => o.ConfigurationId);
            foreach (var sbOption in configurations ?? [])
            {
                if (stoppingToken.IsCancellationRequested)
                {
                    // Leaves the loop without updating throttle times for the remaining
                    // configurations. The finally block still runs and the method returns true.
                    break;
                }

                var effectiveInterval = ResourceLifetimeHelper.GetEffectiveInterval(globalInterval, sbOption.IntervalInSeconds);
                // A configuration with no entry compares against DateTime.MinValue, so it is
                // always due. The difference from MinValue fits within TimeSpan, so this does not
                // overflow.
                if (_timeProvider.GetUtcNow().UtcDateTime - _lastProcessed.GetValueOrDefault(sbOption.ConfigurationId, DateTime.MinValue) < TimeSpan.FromSeconds(effectiveInterval))
                {
                    continue;
                }

                // Tells the tracker that this configuration actually collected in this session.
                // Configurations that were throttled by the `continue` above are never reported
                // here.
                session.RanThisCycle(sbOption.ConfigurationId);

                try
                {
                    _logger.LogDebug("Starting collection for Service Bus configuration: {ConfigName}", sbOption.Name);
                    // Must run before GetSubscriptions and before the per-group manager calls
                    // below. Those read helper state loaded here for this configuration.
                    _serviceBusHelper.LoadAzureConnectionManagerAndSubscriptionManager(sbOption);

                    var subscriptions = _serviceBusHelper.GetSubscriptions();
                    var subscription = subscriptions.FirstOrDefault(t => t.SubscriptionId == sbOption.SubscriptionId);

                    _logger.LogDebug("Processing Azure subscription: {SubscriptionId}", sbOption.SubscriptionId);

                    // Written and marked seen even when the subscription is not found, with
                    // IsAvailable false. Nothing below runs in that case.
                    var configUnion = await WriteSubscription(writer, session, sbOption, subscription, stoppingToken);

                    if (subscription != null)
                    {
                        // Mark all specific queues as not existing atm
                        sbOption.SpecificQueues.ForEach(sq => sq.Exists = false);
                        sbOption.SpecificTopics?.ForEach(st => st.Exists = false);

                        // SpecificQueues Exists flags are reset once per configuration, not per
                        // resource group or namespace. The missing-queue check in
                        // HandleQueueResources filters by namespace name.
                        foreach (var resourceGroup in sbOption.ResourceGroups.Where(rg => rg.Enabled))
                        {
                            _logger.LogDebug("Processing resource group: {ResourceGroup}", resourceGroup.Name);
                            // GetResourceGroupNameSpace takes no arguments and reads the manager
                            // created here. This call must stay before it, once per resource
                            // group.
                            _serviceBusHelper.CreateServiceBusManager(sbOption, resourceGroup.Name);

                            var rgUnion = await WriteResourceGroup(writer, session, sbOption, subscription, resourceGroup, stoppingToken);
                            // An unavailable resource group is still written and marked seen by
                            // WriteResourceGroup, but its namespaces are not walked. Their keys
                            // therefore go unseen in this cycle.
                            if (!rgUnion.IsAvailable)
                            {
                                continue;
                            }

                            var namespaces = _serviceBusHelper.GetResourceGroupNameSpace();
                            // The resource group row is already written. Only the namespace walk
                            // is skipped.
                            if (namespaces == null)
                            {
                                continue;
                            }

                            foreach (var ns in namespaces)
                            {
                                _logger.LogDebug("Processing namespace: {Namespace}", ns.Name);

                                // Built outside the try so the catch can flip it to unavailable.
                                // WriteNamespace runs after the catch, so the namespace row is
                                // always emitted and marked seen, even when listing its entities
                                // failed.
                                var nsUnion = GetNamespaceUnionType(sbOption, subscription, resourceGroup, ns);

                                try
                                {
                                    var adminClient = _serviceBusHelper.CreateServiceBusAdminClient(sbOption, ns.Name);
                                    // Example: display name "Prod", group "rg-app", namespace
                                    // "sb-orders" gives "Prod/rg-app/sb-orders". This is Part1 of
                                    // queue, topic and subscription keys, so a change in any of
                                    // the three names produces new keys, and the old ones stop
                                    // being marked seen.
                                    string appName = $"{configUnion.SubscriptionDisplayName}/{resourceGroup.Name}/{ns.Name}";

                                    // Queues and topics are fetched once per namespace, even when
                                    // both monitoring flags are off. Both handlers need the full
                                    // lists to resolve forwarding targets.
                                    var queues = await _serviceBusHelper.GetQueuesAsync(sbOption, adminClient);

                                    var topics = await _serviceBusHelper.GetTopicsAsync(sbOption, adminClient);

                                    // With queue monitoring off, no queue keys are marked seen for
                                    // this namespace. The same applies to topics below.
                                    if (sbOption.EnabledQueueMonitoring)
                                    {
                                        await HandleQueueResources(writer, session, sbOption, ns, adminClient, appName, queues, topics, stoppingToken);
                                    }

                                    if (sbOption.EnabledTopicMonitoring)
                                    {
                                        await HandleTopicAndTopicSubscriptionResources(writer, session, sbOption, ns, adminClient, appName, queues, topics, stoppingToken);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    nsUnion.IsAvailable = false;
                                    nsUnion.LogText = ServiceBusErrorTextHelper.BuildLogText("Unable to retrieve queue details", ex, sbOption.Name);
                                    _logger.LogError(ex, "Error processing namespace {NS}", ns.Name);
                                }

                                await WriteNamespace(writer, session, sbOption.ConfigurationId, subscription, resourceGroup, ns, nsUnion, stoppingToken);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogServiceBusConfigurationFailure(ex, sbOption);

                    var configUnion = new ServiceBusAzureSubscriptionUnionType
                    {
                        ConfigurationName = sbOption.Name,
                        Description = sbOption.Description,
                        SubscriptionDisplayName = sbOption.Name,
                        IsAvailable = false,
                        LogText = BuildPermissionAwareLogText(ex,
                            "Resource not found. Please verify the configuration and ensure that the client has sufficient API permissions and accurate settings")
                    };

                    // If this write throws, for example on cancellation, the exception reaches the
                    // outer catch, and the method returns false.
                    await writer.WriteAsync(
                        new MonitorUnionType
                        {
                            Type = SourceType.MonitoringServiceBusConfiguration,
                            MonitoringServiceBusAzureSubscriptionType = configUnion
                        }, stoppingToken);

                    // Part2 here is the configuration name, while WriteSubscription uses the
                    // subscription display name. This key therefore differs from the one a
                    // successful run marks whenever those two names differ. If the exception came
                    // after WriteSubscription, a second configuration row is written in the same
                    // cycle.
                    MarkResourceAsSeen(new ServiceBusResourceKey(ServiceBusResourceKind.Configuration, sbOption.ConfigurationId, sbOption.Name, sbOption.Name), session);
                }

                // Stores the cycle start, not the finish, less LastProcessedGrace, so collection
                // time does not push the next run back. Example: with a 60 s interval, a cycle
                // starting at 12:00:00.000 stores 11:59:59.850. A cycle starting at 12:00:59.950
                // then sees 60.1 s elapsed and runs; without the grace it would see 59.95 s and
                // wait a full extra cycle. This line sits after the catch, so a failed
                // configuration also waits a full interval.
                _lastProcessed[sbOption.ConfigurationId] = startTs - LastProcessedGrace;
            }

            return true;
        }
        catch (Exception ex)
        {
            // Only failures outside the per-configuration catch reach here. The finally block
            // still runs afterwards.
            _logger.LogError(ex, "ServiceBus data collection failure");
            return false;
        }
        finally
        {
            // The first call, whether it succeeds, fails or breaks on cancellation, emits one
            // InitialCollectionComplete marker per source type and skips missing-resource
            // processing. Deletions are therefore only evaluated from the second call on. The flag
            // is set before the writes, so a failed write does not repeat the markers.
            if (!_initialCollectionComplete)
            {
                _initialCollectionComplete = true;
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringServiceBusConfiguration,
                    MonitoringServiceBusAzureSubscriptionType = new ServiceBusAzureSubscriptionUnionType
                    {
                        InitialCollectionComplete = true
                    }
                }, stoppingToken);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringServiceBusResourceGroup,
                    MonitoringServiceBusResourceGroupType = new ServiceBusResourceGroupMonitoringUnionType
                    {
                        InitialCollectionComplete = true
                    }
                }, stoppingToken);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringServiceBusNamespace,
                    MonitoringServiceBusNamespaceType = new ServiceBusNamespaceMonitoringUnionType
                    {
                        InitialCollectionComplete = true
                    }
                }, stoppingToken);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringServiceBusQueue,
                    MonitoringServiceBusQueueType = new ServiceBusQueueMonitoringUnionType
                    {
                        InitialCollectionComplete = true
                    }
                }, stoppingToken);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringServiceBusTopic,
                    MonitoringServiceBusTopicType = new ServiceBusTopicMonitoringUnionType
                    {
                        InitialCollectionComplete = true
                    }
                }, stoppingToken);

                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.MonitoringServiceBusTopicSubscription,
                    MonitoringServiceBusTopicSubscriptionType = new ServiceBusTopicSubscriptionMonitoringUnionType
                    {
                        InitialCollectionComplete = true
                    }
                }, stoppingToken);

                _logger.LogInformation("Initial collection cycle for ServiceBusMonitorDataCollector completed.");
            }
            else if (session is not null)
            {
                // Some resource vanished from Azure. Emit a delete event only when
                // the tracker's policy says this miss has persisted across enough
                // consecutive cycles.
                await _tracker.ProcessMissingResourcesAsync(session, (key, ct) => EmitDeletionEvent(key, writer, ct), stoppingToken);
            }
        }
    }

    /// <summary>
    /// Processes Topic and Topic Subscription resources for a Service Bus namespace.
    /// </summary>
    /// <param name="writer">ChannelWriter for emitting monitor data.</param>
    /// <param name="sbOption">The Service Bus configuration.</param>
    /// <param name="ns">The Azure namespace.</param>
    /// <param name="adminClient">The Service Bus admin client.</param>
    /// <param name="appName">The application name for metadata.</param>
    /// <param name="queues">Pre-fetched list of queues (for forwarding status).</param>
    /// <param name="topics">Pre-fetched list of topics (for forwarding status).</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    private async Task HandleTopicAndTopicSubscriptionResources(
        ChannelWriter<MonitorUnionType> writer,
        ICycleSession<ServiceBusResourceKey> session,
        ServiceBusOption sbOption,
        Libraries.Azure.Models.ServiceBus.Namespaces.Namespace ns,
        Azure.Messaging.ServiceBus.Administration.ServiceBusAdministrationClient adminClient,
        string appName,
        List<Azure.Messaging.ServiceBus.Administration.QueueProperties> queues,
        List<Azure.Messaging.ServiceBus.Administration.TopicProperties> topics,
        CancellationToken stoppingToken)
    {
        var topicsProps = await _serviceBusHelper.GetTopicsPropertiesAsync(sbOption, adminClient);

        foreach (var topic in topics)
        {
            _logger.LogDebug("Writing topic: {TopicName}", topic.Name);

            // Runtime properties are matched by exact ordinal name. Specific settings are matched
            // case-insensitively. Without a runtime match, size and subscription count are
            // reported as 0.
            var topicsProp = topicsProps.FirstOrDefault(p => p.Name == topic.Name);

            // Requires both the topic name and the namespace name to match, case-insensitively.
            var specificTopic = sbOption.SpecificTopics.FirstOrDefault(t => string.Equals(t.TopicName, topic.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(t.ServiceBusName, ns.Name, StringComparison.OrdinalIgnoreCase));
            if (specificTopic != null)
            {
                specificTopic.Exists = true;
            }

            // The topic row is built before its subscriptions are walked because
            // WriteTopicSubscription updates it with dead-letter state and the
            // OnlyIgnoreDateTimeUtcSet flag. WriteTopic is called only after that loop, so the
            // emitted row carries those values.
            var topicUnion = GetTopicUnionType(sbOption, ns, appName, topic, topicsProp, specificTopic);

            // Mark subscriptions as not existing atm
            var subscriptions = await _serviceBusHelper.GetTopicSubscriptionsModelAsync(sbOption, ns.Name, topic.Name, includeRules: false);

            // Reset per topic after the fetch, so flags from another topic cannot leak in. If the
            // fetch throws, the exception reaches the namespace catch, and this topic and the rest
            // of the namespace are not written.
            specificTopic?.SpecificTopicSubscriptions?.ForEach(ss => ss.Exists = false);

            // Counts only entries whose EntityStatus is Active. SubscriptionCount on the topic
            // comes from runtime properties instead.
            topicUnion.ActiveSubscriptionCount = subscriptions.Count(s => s.EntityStatus == EntityStatus.Active); // Exclude disabled subscriptions

            foreach (var sub in subscriptions)
            {
                // Matches on subscription, topic and namespace names, all case-insensitively.
                var specificSub = specificTopic?.SpecificTopicSubscriptions?.FirstOrDefault(ss => string.Equals(ss.SubscriptionName, sub.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(ss.TopicName, topic.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(ss.ServiceBusName, ns.Name, StringComparison.OrdinalIgnoreCase));

                _logger.LogDebug("{Found} specific topic subscription settings: {Subscription} in topic: {Topic}, sb: {ServiceBus}", specificSub != null ? "Found" : "Didn't find", sub.Name, topic.Name, ns.Name);

                if (specificSub != null)
                {
                    specificSub.Exists = true;
                }

                await WriteTopicSubscription(writer, session, sbOption, ns, appName, queues, topics, topic, topicUnion, sub, specificSub, stoppingToken);
            }

            // Write missing topic subscriptions
            var missingTopicSubs = specificTopic?.SpecificTopicSubscriptions?.Where(ss => !ss.Exists && string.Equals(ss.ServiceBusName, ns.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(ss.TopicName, topic.Name, StringComparison.OrdinalIgnoreCase)) ?? Array.Empty<SpecificTopicSubscription>();
            // Covers configured subscriptions for this topic and namespace that no fetched
            // subscription matched. It is empty when the topic has no specific settings.
            foreach (var missingSub in missingTopicSubs)
            {
                await WriteMissingTopicSubscription(writer, session, sbOption, ns, appName, topic, missingSub, stoppingToken);
            }

            await WriteTopic(writer, session, sbOption.ConfigurationId, appName, topic, topicUnion, stoppingToken);
        }

        // After the real topics have been processed, emit an IsMissing entry for
        // every SpecificTopic configured for THIS namespace that was not matched
        // by any real topic.
        var missingSpecificTopics = sbOption.SpecificTopics?
            .Where(t => !t.Exists && string.Equals(t.ServiceBusName, ns.Name, StringComparison.OrdinalIgnoreCase))
            ?? Array.Empty<SpecificTopic>();

        // Runs after all real topics, so Exists has been set for every topic matched in this
        // namespace. Only entries for this namespace name are reported.
        foreach (var missingTopic in missingSpecificTopics)
        {
            await WriteMissingTopic(writer, session, sbOption, ns, appName, missingTopic, stoppingToken);
        }
    }

    /// <summary>
    /// Processes Queue resources for a Service Bus namespace.
    /// </summary>
    /// <param name="writer">ChannelWriter for emitting monitor data.</param>
    /// <param name="sbOption">The Service Bus configuration.</param>
    /// <param name="ns">The Azure namespace.</param>
    /// <param name="adminClient">The Service Bus admin client.</param>
    /// <param name="appName">The application name for metadata.</param>
    /// <param name="queues">List of queues to process.</param>
    /// <param name="topics">List of topics (for forwarding status).</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    private async Task HandleQueueResources(
        ChannelWriter<MonitorUnionType> writer,
        ICycleSession<ServiceBusResourceKey> session,
        ServiceBusOption sbOption,
        Libraries.Azure.Models.ServiceBus.Namespaces.Namespace ns,
        Azure.Messaging.ServiceBus.Administration.ServiceBusAdministrationClient adminClient,
        string appName,
        List<Azure.Messaging.ServiceBus.Administration.QueueProperties> queues,
        List<Azure.Messaging.ServiceBus.Administration.TopicProperties> topics,
        CancellationToken stoppingToken)
    {
        var queuesProps = await _serviceBusHelper.GetQueuesPropertiesAsync(sbOption, adminClient);

        foreach (var queue in queues)
        {
            _logger.LogDebug("Handling queue: '{Queue}' in {Namespace}", queue.Name, ns.Name);

            // Exact ordinal match. When none is found, props is null, counts and size become 0,
            // and the peek below is skipped.
            var queueProp = queuesProps.FirstOrDefault(p => p.Name == queue.Name);

            // Requires both the queue name and the namespace name to match, case-insensitively.
            var specificQueue = sbOption.SpecificQueues.FirstOrDefault(q => string.Equals(q.QueueName, queue.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(q.ServiceBusName, ns.Name, StringComparison.OrdinalIgnoreCase));
            if (specificQueue != null)
            {
                specificQueue.Exists = true;
            }

            await WriteQueue(writer, session, sbOption, ns, appName, queues, topics, queue, queueProp, specificQueue, stoppingToken);
        }

        // Write missing queues, if any
        var missingQueues = sbOption.SpecificQueues.Where(q => !q.Exists && string.Equals(q.ServiceBusName, ns.Name, StringComparison.OrdinalIgnoreCase));
        // Runs after every real queue in this namespace has set Exists, so only configured queues
        // for this namespace that were not found remain.
        foreach (var missingQueue in missingQueues)
        {
            await WriteMissingQueue(writer, session, sbOption, ns, appName, missingQueue, stoppingToken);
        }
    }

    /// <summary>
    /// Writes a "missing" union for a topic subscription that should exist but was not found in Azure.
    /// </summary>
    /// <param name="writer">ChannelWriter for emitting monitor data.</param>
    /// <param name="sbOption">The Service Bus configuration.</param>
    /// <param name="ns">The Azure namespace.</param>
    /// <param name="appName">The application name for metadata.</param>
    /// <param name="topic">The topic.</param>
    /// <param name="missingSub">The configured subscription that is missing.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    private async Task WriteMissingTopicSubscription(ChannelWriter<MonitorUnionType> writer, ICycleSession<ServiceBusResourceKey> session, ServiceBusOption sbOption, Libraries.Azure.Models.ServiceBus.Namespaces.Namespace ns, string appName, Azure.Messaging.ServiceBus.Administration.TopicProperties topic, SpecificTopicSubscription missingSub, CancellationToken stoppingToken)
    {
        // Only identity fields and IsMissing are set, so counts and sizes keep their defaults.
        var missingUnion = new ServiceBusTopicSubscriptionMonitoringUnionType
        {
            ServiceBusNamespace = ns.Name,
            TopicName = topic.Name,
            SubscriptionName = missingSub.SubscriptionName,
            ApplicationName = appName,
            Description = sbOption.Description,
            IsMissing = true
        };

        await writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringServiceBusTopicSubscription,
            MonitoringServiceBusTopicSubscriptionType = missingUnion
        }, stoppingToken);

        // The key matches the one WriteTopicSubscription uses for a real subscription (appName,
        // subscription name, topic name). A configured subscription that is absent therefore keeps
        // being marked seen and produces no delete while it stays configured.
        MarkResourceAsSeen(new ServiceBusResourceKey(ServiceBusResourceKind.TopicSubscription, sbOption.ConfigurationId, appName, missingSub.SubscriptionName, topic.Name), session);
    }

    /// <summary>
    /// Emits a self-contained delete event for a resource that has been missing for the
    /// configured number of consecutive cycles. Each delete carries every field the
    /// web trigger needs to locate the row — no follow-up lookup against Azure is needed,
    /// so the signal is reliable even when ARM is unreachable.
    /// </summary>
    private async Task EmitDeletionEvent(ServiceBusResourceKey key, ChannelWriter<MonitorUnionType> writer, CancellationToken ct)
    {
        _logger.LogDebug(
            "Emitting deletion for resource '{ResourceKey}' after it stopped being reported across collection cycles. This typically means the collector failed to discover this resource for that many consecutive cycles — verify ARM connectivity if unexpected.",
            key);

        // The Part1/Part2/Part3 mapping here must mirror how each ServiceBusResourceKey is built
        // elsewhere in this class. Configuration is (name, display name), ResourceGroup is
        // (display name, RG), Namespace is (display name, RG, namespace), Queue and Topic are
        // (appName, entity), and TopicSubscription is (appName, subscription, topic). Changing a
        // key's part order in one place without the other sends deletes with the wrong fields.
        MonitorUnionType evt = key.Kind switch
        {
            ServiceBusResourceKind.Configuration => new MonitorUnionType
            {
                Type = SourceType.MonitoringServiceBusConfiguration,
                MonitoringServiceBusAzureSubscriptionType = new ServiceBusAzureSubscriptionUnionType
                {
                    ConfigurationName = key.Part1,
                    SubscriptionDisplayName = key.Part2,
                    Delete = true
                }
            },
            ServiceBusResourceKind.ResourceGroup => new MonitorUnionType
            {
                Type = SourceType.MonitoringServiceBusResourceGroup,
                MonitoringServiceBusResourceGroupType = new ServiceBusResourceGroupMonitoringUnionType
                {
                    SubscriptionDisplayName = key.Part1,
                    ResourceGroupName = key.Part2,
                    Delete = true
                }
            },
            ServiceBusResourceKind.Namespace => new MonitorUnionType
            {
                Type = SourceType.MonitoringServiceBusNamespace,
                MonitoringServiceBusNamespaceType = new ServiceBusNamespaceMonitoringUnionType
                {
                    SubscriptionDisplayName = key.Part1,
                    ResourceGroupName = key.Part2,
                    NamespaceName = key.Part3,
                    Delete = true
                }
            },
            ServiceBusResourceKind.Queue => new MonitorUnionType
            {
                Type = SourceType.MonitoringServiceBusQueue,
                MonitoringServiceBusQueueType = new ServiceBusQueueMonitoringUnionType
                {
                    ApplicationName = key.Part1,
                    QueueName = key.Part2,
                    Delete = true
                }
            },
            ServiceBusResourceKind.Topic => new MonitorUnionType
            {
                Type = SourceType.MonitoringServiceBusTopic,
                MonitoringServiceBusTopicType = new ServiceBusTopicMonitoringUnionType
                {
                    ApplicationName = key.Part1,
                    TopicName = key.Part2,
                    Delete = true
                }
            },
            ServiceBusResourceKind.TopicSubscription => new MonitorUnionType
            {
                Type = SourceType.MonitoringServiceBusTopicSubscription,
                MonitoringServiceBusTopicSubscriptionType = new ServiceBusTopicSubscriptionMonitoringUnionType
                {
                    ApplicationName = key.Part1,
                    SubscriptionName = key.Part2,
                    TopicName = key.Part3,
                    Delete = true
                }
            },
            _ => throw new ArgumentOutOfRangeException(nameof(key), key.Kind, "Unknown Service Bus resource kind")
        };

        // The default arm above throws, so a new ServiceBusResourceKind needs its own case before
        // deletes for it can be written.
        await writer.WriteAsync(evt, ct);
    }

    /// <summary>
    /// Logs a Service Bus configuration failure with a compact, LLM-friendly payload instead of a raw stack trace.
    /// </summary>
    private void LogServiceBusConfigurationFailure(Exception ex, ServiceBusOption sbOption)
    {
        // Counts every tracked key for this configuration across all kinds. It is computed on each
        // failure by scanning TrackedKeys.
        var trackedChildResources = CountTrackedChildResources(sbOption.ConfigurationId);
        object? response = null;
        object? internalError = null;
        var status = "unknown Status";

        object baseEx = new
        {
            Type = ex.GetType().FullName,
            ex.Message,
            InnerException = ex.InnerException is null
                ? null
                : new
                {
                    Type = ex.InnerException.GetType().FullName,
                    ex.InnerException.Message
                }
        };

        if (ex is Libraries.Api.Exceptions.ApiResponseException apiEx && apiEx.Response is not null)
        {
            var httpStatus = apiEx.Response.StatusCode;
            // Falls back to "unknown Status" both when the response is 200 OK and when the
            // exception carries no response.
            status = httpStatus != System.Net.HttpStatusCode.OK ? httpStatus.ToString() : "unknown Status";

            response = new
            {
                StatusCode = httpStatus,
                Method = apiEx.Response.Request?.Method.ToString(),
                LogText = apiEx.Response.Request?.Uri?.ToString()
            };

            var responseException = apiEx.Response.Exception;
            if (responseException is not null)
            {
                // Present only when the API response carries its own exception. The WebException
                // fields are null for other exception types.
                internalError = new
                {
                    WebExceptionStatus = (responseException as System.Net.WebException)?.Status,
                    HttpStatusCode = ((responseException as System.Net.WebException)?.Response as System.Net.HttpWebResponse)?.StatusCode,
                    Type = responseException.GetType().FullName,
                    responseException.Message,
                    InnerException = responseException.InnerException is null ? null : new
                    {
                        Type = responseException.InnerException.GetType().FullName,
                        responseException.InnerException.Message,
                    }
                };
            }
        }

        var errorDetails = new
        {
            MonitoringException = baseEx,
            Response = response,
            InternalError = internalError,
            TrackedChildResources = trackedChildResources,
        };

        // The @ asks structured logging providers that support it to serialise errorDetails as
        // properties rather than as its ToString.
        _logger.LogError(
            ex,
            "Error: {ExceptionType} processing Service Bus configuration {ConfigName} ({Status}): {@ErrorDetails}",
            ex.GetType().Name,
            sbOption.Name,
            status,
            errorDetails);
    }

    /// <summary>
    /// Returns a short-lived count of child resources currently tracked under the provided Service Bus configuration.
    /// </summary>
    private int CountTrackedChildResources(Guid configurationId)
    {
        return _tracker.TrackedKeys.Count(k => k.ConfigurationId == configurationId);
    }

    /// <summary>
    /// Marks a resource as seen in the current collection cycle, clearing any pending-miss counter.
    /// </summary>
    private static void MarkResourceAsSeen(ServiceBusResourceKey key, ICycleSession<ServiceBusResourceKey> session)
    {
        session.MarkResourceAsSeen(key, key.ConfigurationId);
    }

    /// <summary>
    /// Applies new settings without creating a second collector per WorkerKey (avoids
    /// double polling and duplicate outbound events when a job uploads settings).
    /// Throttle-timer reset is deferred to the next <see cref="GetDataAsync"/> call when
    /// <see cref="_reloadPending"/> is true.
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // ToDictionary throws on a duplicate ConfigurationId among enabled configurations. That
        // happens before any key is expired or the settings are swapped, so the old settings stay
        // in force.
        var currentConfigsById = (settings.Monitoring?.ServiceBuses ?? [])
            .Where(o => o.Enabled)
            .ToDictionary(o => o.ConfigurationId);

        // Force-expires keys whose configuration was removed or disabled. It also force-expires
        // Configuration keys whose stored name no longer matches. Child keys are not touched by a
        // rename because their Part1 is a display name or appName, not the configuration name.
        foreach (var trackedKey in _tracker.TrackedKeys)
        {
            if (!currentConfigsById.TryGetValue(trackedKey.ConfigurationId, out var currentConfig))
            {
                _tracker.ForceExpire(trackedKey);
                _logger.LogInformation(
                    "Service Bus configuration {ConfigurationId} removed or disabled — force-expired tracked resource {Key} for next-cycle deletion",
                    trackedKey.ConfigurationId, trackedKey);
            }
            else if (trackedKey.Kind == ServiceBusResourceKind.Configuration
                && !string.Equals(trackedKey.Part1, currentConfig.Name, StringComparison.Ordinal))
            {
                _tracker.ForceExpire(trackedKey);
                _logger.LogInformation(
                    "Service Bus configuration renamed from '{OldName}' to '{NewName}' — old Configuration resource force-expired for next-cycle deletion",
                    trackedKey.Part1, currentConfig.Name);
            }
        }

        // Settings are swapped only after the old keys are expired, and the pending flag is set
        // last. The next GetDataAsync then clears the throttle timers against the new settings.
        _monitoringConfig = settings.Monitoring;
        _reloadPending = true;
        _logger.LogInformation("Service Bus collector settings reloaded");
    }

    /// <summary>
    /// Reset the last processed time for a specific Service Bus configuration so it is collected immediately on next cycle.
    /// </summary>
    /// <param name="id">The configuration ID to reset.</param>
    public void ResetLastProcessedTimeForConfiguration(Guid id)
    {
        // MinValue makes the next elapsed-time check pass, so the configuration is collected on
        // the next call.
        _lastProcessed[id] = DateTime.MinValue;
    }

    /// <summary>
    /// Creates a ServiceBusTopicMonitoringUnionType from the provided parameters.
    /// </summary>
    /// <param name="sbOption">The Service Bus configuration.</param>
    /// <param name="ns">The Azure namespace.</param>
    /// <param name="appName">The application name for metadata.</param>
    /// <param name="topic">The topic to process.</param>
    /// <param name="props">runtime properties for the topic.</param>
    /// <param name="specificTopic">Specific topic settings, if any.</param>
    /// <returns>A ServiceBusTopicMonitoringUnionType instance.</returns>
    private static ServiceBusTopicMonitoringUnionType GetTopicUnionType(
        ServiceBusOption sbOption,
        Libraries.Azure.Models.ServiceBus.Namespaces.Namespace ns,
        string appName,
        Azure.Messaging.ServiceBus.Administration.TopicProperties topic,
        Azure.Messaging.ServiceBus.Administration.TopicRuntimeProperties? props,
        SpecificTopic? specificTopic)
    {
        // Specific topic settings replace TopicDefault entirely when present. Missing runtime
        // properties report 0 for size and subscription count.
        return new ServiceBusTopicMonitoringUnionType
        {
            ServiceBusNamespace = ns.Name,
            TopicName = topic.Name,
            ApplicationName = appName,
            Description = sbOption.Description,
            IsDisabled = topic.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.Disabled,
            SizeInBytes = props?.SizeInBytes ?? 0,
            MaxSizeInMegabytes = topic.MaxSizeInMegabytes,
            SubscriptionCount = props?.SubscriptionCount ?? 0,
            TopicThresholds = specificTopic?.TopicSettings ?? sbOption.TopicDefault
        };
    }

    /// <summary>
    /// Creates a ServiceBusNamespaceMonitoringUnionType from the provided parameters.
    /// </summary>
    /// <param name="sbOption">The Service Bus configuration.</param>
    /// <param name="subscription">The Azure subscription.</param>
    /// <param name="resourceGroup">The resource group name.</param>
    /// <param name="ns">The Azure namespace.</param>
    /// <returns>A ServiceBusNamespaceMonitoringUnionType instance.</returns>
    private static ServiceBusNamespaceMonitoringUnionType GetNamespaceUnionType(ServiceBusOption sbOption, Libraries.Azure.Models.Subscriptions.Subscription? subscription, ResourceGroupSettings resourceGroup, Libraries.Azure.Models.ServiceBus.Namespaces.Namespace ns)
    {
        // Starts available; the caller flips IsAvailable and sets LogText when listing entities
        // fails.
        return new ServiceBusNamespaceMonitoringUnionType
        {
            ConfigurationName = sbOption.Name,
            SubscriptionDisplayName = subscription?.DisplayName ?? string.Empty,
            ResourceGroupName = resourceGroup.Name,
            NamespaceName = ns.Name,
            IsAvailable = true,
            Description = sbOption.Description
        };
    }

    /// <summary>
    /// Write namespace monitoring union type
    /// </summary>
    private async Task WriteNamespace(ChannelWriter<MonitorUnionType> writer, ICycleSession<ServiceBusResourceKey> session, Guid configurationId, Libraries.Azure.Models.Subscriptions.Subscription? subscription, ResourceGroupSettings resourceGroup, Libraries.Azure.Models.ServiceBus.Namespaces.Namespace ns, ServiceBusNamespaceMonitoringUnionType nsUnion, CancellationToken stoppingToken)
    {
        await writer.WriteAsync(
            new MonitorUnionType
            {
                Type = SourceType.MonitoringServiceBusNamespace,
                MonitoringServiceBusNamespaceType = nsUnion
            }, stoppingToken);

        // The key parts are display name, resource group and namespace, matching the Namespace
        // case in EmitDeletionEvent.
        MarkResourceAsSeen(
            new ServiceBusResourceKey(ServiceBusResourceKind.Namespace, configurationId, subscription?.DisplayName ?? string.Empty, resourceGroup.Name, ns.Name),
            session);
    }

    /// <summary>
    /// Writes subscription monitoring data to the channel based on configuration option and Azure subscription.
    /// </summary>
    /// <param name="writer">ChannelWriter for emitting <see cref="MonitorUnionType"/> entries.</param>
    /// <param name="sbOption">Monitoring configuration option containing thresholds and metadata.</param>
    /// <param name="subscription">Azure subscription to include in the monitoring message when available.</param>
    /// <param name="stoppingToken">Cancellation token to observe during write.</param>
    /// <returns>A task that completes when the write operation has finished.</returns>
    private async Task<ServiceBusAzureSubscriptionUnionType> WriteSubscription(ChannelWriter<MonitorUnionType> writer, ICycleSession<ServiceBusResourceKey> session, ServiceBusOption sbOption, Libraries.Azure.Models.Subscriptions.Subscription? subscription, CancellationToken stoppingToken)
    {
        // When the subscription is not found, the row is unavailable with a log text, and the
        // display name, state and key Part2 all fall back to string.Empty.
        ServiceBusAzureSubscriptionUnionType configUnion = new()
        {
            ConfigurationName = sbOption.Name,
            Description = sbOption.Description,
            SubscriptionDisplayName = subscription?.DisplayName ?? string.Empty,
            SubscriptionState = subscription?.State ?? string.Empty,
            IsAvailable = subscription != null,
            LogText = subscription == null ? "Resource not found. Please verify the configuration and ensure that the client has sufficient API permissions and accurate settings" : string.Empty
        };

        await writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringServiceBusConfiguration,
            MonitoringServiceBusAzureSubscriptionType = configUnion
        }, stoppingToken);

        MarkResourceAsSeen(new ServiceBusResourceKey(ServiceBusResourceKind.Configuration, sbOption.ConfigurationId, sbOption.Name, subscription?.DisplayName ?? string.Empty), session);

        return configUnion;
    }

    /// <summary>
    /// Builds a troubleshooting-aware LogText for Service Bus collection failures.
    /// When ARM returns HTTP 403 Forbidden the most common root cause is missing
    /// Azure RBAC for the configured service principal, so emit actionable
    /// remediation guidance instead of the generic configuration hint.
    /// </summary>
    /// <param name="ex">The exception raised during collection.</param>
    /// <param name="genericMessage">Fallback message used for non-permission failures.</param>
    /// <returns>Operator-facing log text.</returns>
    private static string BuildPermissionAwareLogText(Exception ex, string genericMessage)
    {
        // Only an ApiResponseException with a 403 status gets the role guidance. Every other
        // failure, including other HTTP errors, gets genericMessage.
        if (ex is Libraries.Api.Exceptions.ApiResponseException apiException
            && apiException.Response?.StatusCode == System.Net.HttpStatusCode.Forbidden)
        {
            return "Access denied by the Azure REST API (HTTP 403 Forbidden). The app registration (service principal) used for this configuration is missing the required role. "
                + "Assign it the 'Reader' role at the Subscription scope to read Resource Groups, namespaces and queues, and 'Azure Service Bus Data Owner' for the Service Bus message data. "
                + "See the Gallerel Azure Service Bus prerequisites for details.";
        }

        return genericMessage;
    }

    /// <summary>
    /// Writes resource group monitoring information to the provided <see cref="ChannelWriter{T}"/> based on configuration and Azure state.
    /// </summary>
    /// <param name="writer">ChannelWriter used to emit <see cref="MonitorUnionType"/> entries into the monitoring pipeline.</param>
    /// <param name="sbOption">Service Bus monitoring configuration containing thresholds and metadata for the resource group.</param>
    /// <param name="subscription">Azure subscription object used for the display name.</param>
    /// <param name="resourceGroup">Resource group settings used to identify and describe the monitored resource.</param>
    /// <param name="stoppingToken">Cancellation token used to observe shutdown requests while performing the write operation.</param>
    /// <returns>A task representing the asynchronous write operation.</returns>
    private async Task<ServiceBusResourceGroupMonitoringUnionType> WriteResourceGroup(ChannelWriter<MonitorUnionType> writer, ICycleSession<ServiceBusResourceKey> session, ServiceBusOption sbOption, Libraries.Azure.Models.Subscriptions.Subscription? subscription, ResourceGroupSettings resourceGroup, CancellationToken stoppingToken)
    {
        ServiceBusResourceGroupMonitoringUnionType rgUnion = new()
        {
            ConfigurationName = sbOption.Name,
            SubscriptionDisplayName = subscription?.DisplayName ?? string.Empty,
            ResourceGroupName = resourceGroup.Name,
            Description = sbOption.Description,
            IsAvailable = true
        };

        try
        {
            // Verify RG exists and client has permission; we don't need the data itself.
            _ = _serviceBusHelper.SubscriptionsManager.GetResourceGroup(sbOption.SubscriptionId, resourceGroup.Name);
        }
        catch (Exception ex)
        {
            // The caller skips namespace collection when this is false.
            rgUnion.IsAvailable = false;
            rgUnion.LogText = BuildPermissionAwareLogText(ex,
                "There is a problem fetching information about the Resource Group. Please verify the configuration and ensure that the client has sufficient API permissions and accurate settings.");
            _logger.LogError(ex, "Error fetching RG {RG}", resourceGroup.Name);
        }

        await writer.WriteAsync(
            new MonitorUnionType
            {
                Type = SourceType.MonitoringServiceBusResourceGroup,
                MonitoringServiceBusResourceGroupType = rgUnion
            }, stoppingToken);

        // Marked seen even when the lookup failed. An inaccessible resource group is reported as
        // unavailable rather than counted as missing.
        MarkResourceAsSeen(new ServiceBusResourceKey(ServiceBusResourceKind.ResourceGroup, sbOption.ConfigurationId, subscription?.DisplayName ?? string.Empty, resourceGroup.Name), session);

        return rgUnion;
    }

    /// <summary>
    /// Writes queue monitoring information to the provided <see cref="ChannelWriter{T}"/> based on configuration and Azure state.
    /// </summary>
    /// <param name="writer">ChannelWriter used to emit <see cref="MonitorUnionType"/> entries into the monitoring pipeline.</param>
    /// <param name="sbOption">Service Bus monitoring configuration containing thresholds and metadata for the queue.</param>
    /// <param name="ns">Service Bus namespace containing the queue.</param>
    /// <param name="appName">Logical application name used for grouping queues.</param>
    /// <param name="queues">List of available queues in the namespace (for forwarding target existence).</param>
    /// <param name="queue">Queue to process (contains the queue name and metadata needed to retrieve runtime stats).</param>
    /// <param name="stoppingToken">Cancellation token used to observe shutdown requests while performing the write operation.</param>
    /// <returns>A task representing the asynchronous write operation.</returns>
    private async Task WriteQueue(
        ChannelWriter<MonitorUnionType> writer, ICycleSession<ServiceBusResourceKey> session, ServiceBusOption sbOption,
        Libraries.Azure.Models.ServiceBus.Namespaces.Namespace ns,
        string appName,
        List<Azure.Messaging.ServiceBus.Administration.QueueProperties> queues,
        List<Azure.Messaging.ServiceBus.Administration.TopicProperties> topics,
        Azure.Messaging.ServiceBus.Administration.QueueProperties queue,
        Azure.Messaging.ServiceBus.Administration.QueueRuntimeProperties? props,
        SpecificQueue? specificQueue,
        CancellationToken stoppingToken)
    {
        // Determine which thresholds to use for this queue: specific overrides config value when present
        var timeLimit = GetTimeLimit(defaultThresholds: sbOption, specificQueue, queue.Name, "queue", appName);

        // A forwarding target counts as present when nothing is forwarded, or when
        // CheckIfTargetExists matches any topic or queue listed for this namespace.
        var queueUnion = new ServiceBusQueueMonitoringUnionType
        {
            ServiceBusNamespace = ns.Name,
            QueueName = queue.Name,
            ApplicationName = appName,
            Description = sbOption.Description,
            IsDisabled = queue.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.Disabled,
            ForwardTo = queue.ForwardTo,
            ForwardToTargetExists = string.IsNullOrEmpty(queue.ForwardTo) || topics.Any(t => _serviceBusHelper.CheckIfTargetExists(queue.ForwardTo, t.Name)) || queues.Any(q => _serviceBusHelper.CheckIfTargetExists(queue.ForwardTo, q.Name)),
            ForwardDeadLetteredMessagesTo = queue.ForwardDeadLetteredMessagesTo,
            ForwardDeadLetterTargetExists = string.IsNullOrEmpty(queue.ForwardDeadLetteredMessagesTo) || topics.Any(t => _serviceBusHelper.CheckIfTargetExists(queue.ForwardDeadLetteredMessagesTo, t.Name)) || queues.Any(q => _serviceBusHelper.CheckIfTargetExists(queue.ForwardDeadLetteredMessagesTo, q.Name)),
            ActiveMessageCount = props?.ActiveMessageCount ?? 0,
            DeadLetterMessageCount = props?.DeadLetterMessageCount ?? 0,
            SizeInBytes = props?.SizeInBytes ?? 0,
            MaxSizeInMegabytes = queue.MaxSizeInMegabytes,
            MaxDeliveryCount = queue.MaxDeliveryCount,
            TimeLimit = timeLimit,
            IgnoreDateTimeUtc = specificQueue?.IgnoreDateTimeUtc,
            OnlyIgnoreDateTimeUtcSet = specificQueue?.OnlyIgnoreDateTimeUtcSet
        };

        // Now we need DeliveryCount and EnqueuedTimeUtc for the oldest message in queue. We need to peek the message without removing it from the queue.
        if (queueUnion.ActiveMessageCount > 0 && string.IsNullOrEmpty(queue.ForwardTo)) // Only check if there are active messages and no forwarding to another queue
        {
            // Declared outside the try, so a failed peek leaves it null and also logs the
            // no-message debug line below.
            ServiceBusReceivedMessageDao? message = null;
            try
            {
                message = await _serviceBusHelper.PeekAsync(sbOption, ns.Name, queue.Name);
            }
            catch (Exception ipex)
            {
                // Attempt to parse Azure diagnostics for clarity
                queueUnion.CollectionError = ServiceBusErrorTextHelper.BuildLogText("Unable to retrieve queue details", ipex, sbOption.Name);
                _logger.LogError(ipex, "Error peeking messages in queue {Queue}", queue.Name);
            }

            // A null message is logged at debug level and leaves the oldest-message fields unset.
            if (message != null)
            {
                try
                {
                    queueUnion.OldestMessageEnqueuedTimeUtc = message.EnqueuedTime;
                    queueUnion.OldestMessageDeliveryCount = message.DeliveryCount;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to read EnqueuedTime for queue {Queue}; continuing without timestamp.", queue.Name);
                }
            }
            else
            {
                _logger.LogDebug("No message returned when peeking queue {Queue}.", queue.Name);
            }
        }

        // We need to indicate new DeadLetteredMessages since ignore date set, go get them in one go
        if (queueUnion.DeadLetterMessageCount > 0 && specificQueue?.IgnoreDateTimeUtc != null && string.IsNullOrEmpty(queue.ForwardDeadLetteredMessagesTo))
        {
            try
            {
                // Runs only with dead letters present, an ignore date set and no dead-letter
                // forwarding. If both this and the peek fail, CollectionError holds this later
                // error.
                queueUnion.NewDeadLetteredMessagesExist = await _serviceBusHelper.NewDeadLetteredMessagesExist(sbOption, specificQueue.IgnoreDateTimeUtc.Value, ns.Name, queue.Name);
            }
            catch (Exception ipex)
            {
                // Attempt to parse Azure diagnostics for clarity
                queueUnion.CollectionError = ServiceBusErrorTextHelper.BuildLogText("Unable to retrieve queue details", ipex, sbOption.Name);
                _logger.LogError(ipex, "Error peeking messages in queue {Queue}", queue.Name);
            }
        }

        await writer.WriteAsync(
            new MonitorUnionType
            {
                Type = SourceType.MonitoringServiceBusQueue,
                MonitoringServiceBusQueueType = queueUnion
            }, stoppingToken);

        // Mark as seen for this cycle so resource-lifecycle tracker doesn't treat it as missing 
        MarkResourceAsSeen(new ServiceBusResourceKey(ServiceBusResourceKind.Queue, sbOption.ConfigurationId, appName, queue.Name), session);
    }

    /// <summary>
    /// Retrieves the configured quota time limits for a specific entity, or falls back to default thresholds if not configured.
    /// </summary>
    /// <param name="defaultThresholds">The default quota thresholds to use if no specific configuration exists for the entity.</param>
    /// <param name="specificEntity">The specific entity settings, if any.</param>
    /// <param name="entityName">The name of the entity to retrieve limits for.</param>
    /// <param name="entityType">The type of entity being monitored (e.g., "queue", "topic") used for logging purposes.</param>
    /// <param name="appName">The application name associated with the entity, used for logging context.</param>
    /// <returns>The configured quota time limits for the specified entity, or default thresholds if no specific configuration is found.</returns>
    private QuotaTimeLimit GetTimeLimit(QuotaTimeLimit defaultThresholds, SpecificEntityWithIgnoreDateTimeUtc? specificEntity, string entityName, string entityType, string appName)
    {
        // The callback only logs and returns limits unchanged, so the result is whatever
        // EvaluateTimeLimits chose.
        var timeLimit = _serviceBusHelper.EvaluateTimeLimits(specificEntity, defaultThresholds, (limits, logMessage) => { _logger.LogDebug("Collecting {EntityType}: '{EntityName}' in {ApplicationName} by {thresholds}", entityType, entityName, appName, logMessage); return limits; });

        return timeLimit;
    }

    /// <summary>
    /// Writes a topic monitor union type entry to the channel.
    /// </summary>
    /// <param name="writer">ChannelWriter for emitting monitor data.</param>
    /// <param name="configurationId">The Service Bus configuration id.</param>
    /// <param name="appName">The application name.</param>
    /// <param name="topic">The topic to write.</param>
    /// <param name="topicUnion">The topic monitoring data.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    private async Task WriteTopic(
        ChannelWriter<MonitorUnionType> writer,
        ICycleSession<ServiceBusResourceKey> session,
        Guid configurationId,
        string appName,
        Azure.Messaging.ServiceBus.Administration.TopicProperties topic,
        ServiceBusTopicMonitoringUnionType topicUnion,
        CancellationToken stoppingToken)
    {
        _logger.LogDebug("Writing topic: {TopicName}", topic.Name);

        await writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringServiceBusTopic,
            MonitoringServiceBusTopicType = topicUnion
        }, stoppingToken);

        // Key parts are appName and topic name, matching the Topic case in EmitDeletionEvent.
        MarkResourceAsSeen(new ServiceBusResourceKey(ServiceBusResourceKind.Topic, configurationId, appName, topic.Name), session);
    }

    /// <summary>
    /// Writes a topic subscription monitor union type entry to the channel.
    /// </summary>
    /// <param name="writer">ChannelWriter for emitting monitor data.</param>
    /// <param name="sbOption">The Service Bus configuration.</param>
    /// <param name="ns">The namespace name.</param>
    /// <param name="appName">The application name.</param>
    /// <param name="queues">List of queues (for forwarding status).</param>
    /// <param name="topics">List of topics (for forwarding status).</param>
    /// <param name="topic">The parent topic.</param>
    /// <param name="topicUnion">The parent topic monitoring data.</param>
    /// <param name="sub">The subscription to write.</param>
    /// <param name="specificSub">Specific subscription settings, if any.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    private async Task WriteTopicSubscription(ChannelWriter<MonitorUnionType> writer, ICycleSession<ServiceBusResourceKey> session, ServiceBusOption sbOption, Libraries.Azure.Models.ServiceBus.Namespaces.Namespace ns, string appName, List<Azure.Messaging.ServiceBus.Administration.QueueProperties> queues, List<Azure.Messaging.ServiceBus.Administration.TopicProperties> topics, Azure.Messaging.ServiceBus.Administration.TopicProperties topic, ServiceBusTopicMonitoringUnionType topicUnion, SubscriptionDescription sub, SpecificTopicSubscription? specificSub, CancellationToken stoppingToken)
    {
        // Determine which thresholds to use for this topic subscription: specific overrides config value when present
        var timeLimit = GetTimeLimit(defaultThresholds: sbOption.TopicSubscriptionDefault, specificSub, topic.Name, "topic", appName);
        _logger.LogDebug("Writing topic subscription: {TopicName}/{SubscriptionName}", topic.Name, sub.Name);
        var subUnion = new ServiceBusTopicSubscriptionMonitoringUnionType
        {
            ServiceBusNamespace = ns.Name,
            TopicName = topic.Name,
            SubscriptionName = sub.Name,
            ApplicationName = appName,
            Description = sbOption.Description,
            EntityStatus = sub.EntityStatus,
            ForwardTo = sub.ForwardTo,
            ForwardToTargetExists = string.IsNullOrEmpty(sub.ForwardTo) || topics.Any(t => _serviceBusHelper.CheckIfTargetExists(sub.ForwardTo, t.Name)) || queues.Any(q => _serviceBusHelper.CheckIfTargetExists(sub.ForwardTo, q.Name)),
            ForwardDeadLetteredMessagesTo = sub.ForwardDeadLetteredMessagesTo,
            ForwardDeadLetterTargetExists = string.IsNullOrEmpty(sub.ForwardDeadLetteredMessagesTo) || topics.Any(t => _serviceBusHelper.CheckIfTargetExists(sub.ForwardDeadLetteredMessagesTo, t.Name)) || queues.Any(q => _serviceBusHelper.CheckIfTargetExists(sub.ForwardDeadLetteredMessagesTo, q.Name)),
            ActiveMessageCount = sub.ActiveMessageCount,
            DeadLetterMessageCount = sub.DeadLetterMessageCount,
            DeadLetterMessageCountSinceIngore = sub.DeadLetterMessageCountSinceIgnore,
            SizeInBytes = 0, // Always 0 for subscriptions
            MaxSizeInMegabytes = topic.MaxSizeInMegabytes,
            TimeLimit = timeLimit,
            IgnoreDateTimeUtc = specificSub?.IgnoreDateTimeUtc,
            OnlyIgnoreDateTimeUtcSet = specificSub?.OnlyIgnoreDateTimeUtcSet,
            MaxDeliveryCount = sub.MaxDeliveryCount
        };

        // Only ever raises the topic's status; topicUnion is fresh per topic, so it keeps its
        // initial value when no subscription has dead letters.
        if (sub.DeadLetterMessageCount > 0)
        {
            topicUnion.SubscriptionsContainsDeadLetterMessages = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
            if (sub.DeadLetterMessageCountSinceIgnore > 0)
            {
                topicUnion.SubscriptionsContainsDeadLetterMessages = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
            }
        }

        // Only ever set to true, so any one subscription with the flag marks the whole topic.
        if (subUnion.OnlyIgnoreDateTimeUtcSet.GetValueOrDefault())
        {
            topicUnion.OnlyIgnoreDateTimeUtcSet = true;
        }

        // A single try covers both the peek and the dead-letter check, so a failed peek also skips
        // NewDeadLetteredMessagesExist. The subscription row is still written below.
        try
        {
            // Now we need DeliveryCount and EnqueuedTimeUtc for the oldest message in queue. We need to peek the message without removing it from the queue.
            if (subUnion.ActiveMessageCount > 0 && string.IsNullOrEmpty(sub.ForwardTo)) // Only check if there are active messages and no forwarding to another queue
            {
                var message = await _serviceBusHelper.PeekAsync(sbOption, ns.Name, topic.Name, sub.Name);

                if (message != null)
                {
                    subUnion.OldestMessageEnqueuedTimeUtc = message.EnqueuedTime;
                    subUnion.OldestMessageDeliveryCount = message.DeliveryCount;
                }
            }

            // We need to indicate new DeadLetteredMessages since ignore date set, go get them in one go
            if (sub.DeadLetterMessageCount > 0 && specificSub?.IgnoreDateTimeUtc != null && string.IsNullOrEmpty(sub.ForwardDeadLetteredMessagesTo))
            {
                subUnion.NewDeadLetteredMessagesExist = await _serviceBusHelper.NewDeadLetteredMessagesExist(sbOption, specificSub.IgnoreDateTimeUtc.Value, ns.Name, topic.Name, sub.Name);
            }
        }
        catch (Exception ex)
        {
            // The id appears only in the log entry, not in CollectionError.
            var errorId = Guid.NewGuid();

            subUnion.CollectionError = ServiceBusErrorTextHelper.BuildLogText($"Unable to retrieve Topic subscription details for Topic: {topic.Name}", ex, sbOption.Name);

            _logger.LogError(ex, "ErrorID: {ErrorId}, Unable to retrieve Topic subscription details. TargetEntityName: '{topicName}'", errorId, topic.Name);
        }

        await writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringServiceBusTopicSubscription,
            MonitoringServiceBusTopicSubscriptionType = subUnion
        }, stoppingToken);

        // Part2 is the subscription name and Part3 the topic name, the reverse of the field order
        // on the union.
        MarkResourceAsSeen(new ServiceBusResourceKey(ServiceBusResourceKind.TopicSubscription, sbOption.ConfigurationId, appName, sub.Name, topic.Name), session);
    }

    /// <summary>
    /// Writes a missing queue entry to the channel.
    /// </summary>
    /// <param name="writer">ChannelWriter for emitting monitor data.</param>
    /// <param name="sbOption">The Service Bus configuration.</param>
    /// <param name="ns">The namespace name.</param>
    /// <param name="appName">The application name.</param>
    /// <param name="missingQueue">The missing queue configuration.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    private async Task WriteMissingQueue(ChannelWriter<MonitorUnionType> writer, ICycleSession<ServiceBusResourceKey> session, ServiceBusOption sbOption, Libraries.Azure.Models.ServiceBus.Namespaces.Namespace ns, string appName, SpecificQueue missingQueue, CancellationToken stoppingToken)
    {
        // Only identity fields and IsMissing are set. The key below matches WriteQueue, so a
        // configured queue that is absent keeps its key alive.
        var union = new ServiceBusQueueMonitoringUnionType
        {
            ServiceBusNamespace = ns.Name,
            QueueName = missingQueue.QueueName,
            ApplicationName = appName,
            Description = sbOption.Description,
            IsMissing = true
        };
        await writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringServiceBusQueue,
            MonitoringServiceBusQueueType = union
        }, stoppingToken);
        MarkResourceAsSeen(new ServiceBusResourceKey(ServiceBusResourceKind.Queue, sbOption.ConfigurationId, appName, missingQueue.QueueName), session);
    }

    /// <summary>
    /// Writes a missing topic entry to the channel.
    /// </summary>
    /// <param name="writer">ChannelWriter for emitting monitor data.</param>
    /// <param name="sbOption">The Service Bus configuration.</param>
    /// <param name="ns">The namespace name.</param>
    /// <param name="appName">The application name.</param>
    /// <param name="missingTopic">The missing topic configuration.</param>
    /// <param name="stoppingToken">Cancellation token.</param>
    private async Task WriteMissingTopic(ChannelWriter<MonitorUnionType> writer, ICycleSession<ServiceBusResourceKey> session, ServiceBusOption sbOption, Libraries.Azure.Models.ServiceBus.Namespaces.Namespace ns, string appName, SpecificTopic missingTopic, CancellationToken stoppingToken)
    {
        // Only identity fields and IsMissing are set. The key below matches WriteTopic, so a
        // configured topic that is absent keeps its key alive.
        var union = new ServiceBusTopicMonitoringUnionType
        {
            ServiceBusNamespace = ns.Name,
            TopicName = missingTopic.TopicName,
            ApplicationName = appName,
            Description = sbOption.Description,
            IsMissing = true
        };
        await writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringServiceBusTopic,
            MonitoringServiceBusTopicType = union
        }, stoppingToken);
        MarkResourceAsSeen(new ServiceBusResourceKey(ServiceBusResourceKind.Topic, sbOption.ConfigurationId, appName, missingTopic.TopicName), session);
    }
}
