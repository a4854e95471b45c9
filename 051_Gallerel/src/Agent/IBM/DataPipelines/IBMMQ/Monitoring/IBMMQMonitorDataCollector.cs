namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring;

using System.Collections.Concurrent;
using System.Threading.Channels;

using global::IBM.WMQ;

using Microsoft.Extensions.Options;

using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Models;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Agent.IBM.Services.Connection;
using Gallerel.Agent.IBM.Services.Discovery;
using Gallerel.Agent.IBM.Settings;
using Gallerel.Libraries.Agent.Abstractions;

/// <summary>
/// IBM MQ monitoring data collector that discovers and reports on Queue Managers, Queues, Channels, Topics, and Listeners.
/// </summary>
public class IBMMQMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly ILogger<IBMMQMonitorDataCollector> _logger;
    private readonly IBMMQConnectionService _connectionService;
    private readonly IBMMQQueueDiscoveryService _queueDiscoveryService;
    private readonly IBMMQChannelDiscoveryService _channelDiscoveryService;
    private readonly IBMMQTopicDiscoveryService _topicDiscoveryService;
    private readonly IBMMQListenerDiscoveryService _listenerDiscoveryService;

    /// <summary>
    /// This is in seconds and is stamped on every message as ResourceUpdateInterval. It is read at
    /// write time, so a Reload takes effect from the next message written.
    /// </summary>
    private int _globalInterval;

    private Monitoring _monitoringConfig;

    // Track missed cycle counts for missing resource deletion (cycles without seeing resource)
    private readonly ConcurrentDictionary<ResourceTrackingKey, int> _lastSeenResources = new();

    // Configuration hash tracking for reconciliation
    private readonly ConcurrentDictionary<QmConnectionKey, string> _configurationHashes = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="IBMMQMonitorDataCollector"/> class.
    /// </summary>
    /// <param name="logger">The logger instance.</param>
    /// <param name="options">The agent settings options.</param>
    /// <param name="connectionService">The IBM MQ connection service.</param>
    /// <param name="queueDiscoveryService">The queue discovery service.</param>
    /// <param name="channelDiscoveryService">The channel discovery service.</param>
    /// <param name="topicDiscoveryService">The topic discovery service.</param>
    /// <param name="listenerDiscoveryService">The listener discovery service.</param>
    public IBMMQMonitorDataCollector(
        ILogger<IBMMQMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        IBMMQConnectionService connectionService,
        IBMMQQueueDiscoveryService queueDiscoveryService,
        IBMMQChannelDiscoveryService channelDiscoveryService,
        IBMMQTopicDiscoveryService topicDiscoveryService,
        IBMMQListenerDiscoveryService listenerDiscoveryService)
    {
        this._logger = logger;
        this._connectionService = connectionService;
        this._queueDiscoveryService = queueDiscoveryService;
        this._channelDiscoveryService = channelDiscoveryService;
        this._topicDiscoveryService = topicDiscoveryService;
        this._listenerDiscoveryService = listenerDiscoveryService;

        this._monitoringConfig = options.Value.Monitoring;
        this._globalInterval = this._monitoringConfig.IntervalInSeconds;

        // This seeds the hashes from the startup configuration. The first cycle then sees no
        // changes, and later edits are compared against these values.
        this.InitializeConfigurationHashes();
    }

    /// <summary>
    /// Initialize configuration hashes from existing monitoring configuration.
    /// </summary>
    private void InitializeConfigurationHashes()
    {
        this._configurationHashes.Clear();

        foreach (var qmConfig in this._monitoringConfig.QueueManagers)
        {
            var key = QmConnectionKey.FromConfig(qmConfig);
            var hash = IBMMQConnectionService.ComputeConfigurationHash(qmConfig);
            this._configurationHashes[key] = hash;
        }
    }

    /// <summary>
    /// Gets data from IBM MQ environment
    /// </summary>
    /// <param name="writer">The output writer for IBM MQ items</param>
    /// <param name="ct">Cancellation token</param>
    /// <returns>True if there might be more data available</returns>
    public async Task<bool> GetDataAsync(
        ChannelWriter<MonitorUnionType> writer,
        CancellationToken ct)
    {
        bool fullCollectionStatus = true;

        try
        {
            try
            {
                // With no queue manager list this returns false, but the finally block below still
                // runs, so completion messages are still sent for every source type.
                if (this._monitoringConfig?.QueueManagers == null)
                {
                    this._logger.LogDebug("No IBM MQ configuration found");
                    return false;
                }

                // Reconcile connections based on configuration changes
                this.ReconcileConnections();

                // Use a thread-safe collection to track resources seen during this cycle
                var seenThisCycle = new ConcurrentDictionary<ResourceTrackingKey, byte>();

                // Process Queue Managers in parallel (each QM processes all its resources in parallel internally)
                var qmTasks = new List<Task>();
                // Disabled queue managers are skipped here, but their configuration hashes are
                // still kept up to date in ReconcileConnections.
                foreach (var qmConfig in this._monitoringConfig.QueueManagers.Where(qm => qm.Enabled))
                {
                    // If ct is already canceled, Task.Run does not start the task and WhenAll
                    // throws OperationCanceledException.
                    qmTasks.Add(Task.Run(() => this.CollectQueueManagerDataAsync(
                        writer,
                        qmConfig,
                        seenThisCycle,
                        ct), ct));
                }

                // Each CollectQueueManagerDataAsync catches its own errors, so this normally
                // throws only on cancellation. In that case the missing-resource pass is skipped
                // for the cycle.
                await Task.WhenAll(qmTasks);

                // Track missing resources after collection cycle
                await this.ProcessMissingResourcesAsync(writer, seenThisCycle, ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                this._logger.LogDebug("IBM MQ monitoring collection canceled during shutdown");
                fullCollectionStatus = false;
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Critical error in IBM MQ data collection pipeline.");
                fullCollectionStatus = false;
            }

            // The result stays true even when individual queue managers fail, because those errors
            // are caught and logged inside CollectQueueManagerDataAsync.
            return fullCollectionStatus;
        }
        finally
        {
            // Send completion messages for all source types to prevent 304 on subsequent collections
            if (!ct.IsCancellationRequested)
            {
                try
                {
                    var sourceTypes = new[] { SourceType.QueueManager, SourceType.Queue, SourceType.Channel, SourceType.Topic, SourceType.Listener };

                    foreach (var sourceType in sourceTypes)
                    {
                        await writer.WriteAsync(new MonitorUnionType
                        {
                            Type = sourceType,
                            ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                            IBMMQMonitoringType = new IBMMQMonitoringUnionType
                            {
                                InitialCollectionComplete = true
                            }
                        }, ct);
                    }
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    this._logger.LogDebug("Completion-message send canceled during shutdown");
                }
                catch (Exception ex)
                {
                    this._logger.LogError(ex, "Failed to send completion message - source may return 304 until next collection cycle");
                }
            }
        }
    }

    /// <summary>
    /// Reloads the monitoring configuration with updated settings.
    /// </summary>
    /// <param name="settings">The new agent settings.</param>
    /// <param name="stoppingToken">The cancellation token.</param>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        this._logger.LogInformation("Reloading IBM MQ configuration");

        this._monitoringConfig = settings.Monitoring;
        // Connections are not touched here. The next GetDataAsync call reconciles the new settings
        // against the hashes kept from before.
        this._globalInterval = settings.Monitoring.IntervalInSeconds;
    }

    /// <summary>
    /// Reconcile connections based on configuration changes.
    /// Detects modified, removed, or new Queue Managers and manages connection cache accordingly.
    /// </summary>
    private void ReconcileConnections()
    {
        var currentQmConfigs = this._monitoringConfig?.QueueManagers;
        if (currentQmConfigs == null)
        {
            return;
        }

        var changedCount = 0;

        // Check each Queue Manager configuration for changes
        foreach (var qmConfig in currentQmConfigs)
        {
            var key = QmConnectionKey.FromConfig(qmConfig);
            var currentHash = IBMMQConnectionService.ComputeConfigurationHash(qmConfig);

            // If Enabled is false, clear connection immediately
            if (!qmConfig.Enabled)
            {
                // Only keys that were already tracked get cleared. Because the hash is stored
                // below and the key stays tracked, this clear and the changed count repeat on
                // every cycle while the queue manager remains disabled.
                if (this._configurationHashes.ContainsKey(key))
                {
                    this._connectionService.ClearConnection(key);
                    this._logger.LogInformation(
                        "Queue Manager '{Name}' ({Key}) disabled. Clearing connection cache.",
                        qmConfig.Name, key);
                    changedCount++;
                }
                this._configurationHashes[key] = currentHash;
                continue;
            }

            if (this._configurationHashes.TryGetValue(key, out var oldHash))
            {
                // Configuration existed before
                if (oldHash != currentHash)
                {
                    // Configuration changed - clear connection to force reconnection
                    this._logger.LogInformation(
                        "Configuration changed for Queue Manager '{Name}' ({Key}). Clearing connection cache.",
                        qmConfig.Name, key);

                    // The connection is cleared before the hash is updated, so the next
                    // GetConnectionAsync for this key opens a connection with the new settings.
                    this._connectionService.ClearConnection(key);
                    this._configurationHashes[key] = currentHash;
                    changedCount++;
                }
            }
            else
            {
                // New Queue Manager - just update hash, connection will be created on demand
                this._logger.LogInformation(
                    "New Queue Manager detected: '{Name}' ({Key})",
                    qmConfig.Name, key);

                // No clear is needed here, because no cached connection can exist for a key seen
                // for the first time.
                this._configurationHashes[key] = currentHash;
            }
        }

        // Check for removed Queue Managers
        var currentKeys = new HashSet<QmConnectionKey>(
            currentQmConfigs.Select(QmConnectionKey.FromConfig));

        // ToList takes a snapshot so that entries can be removed from the dictionary while the
        // loop runs. Removals are not included in changedCount.
        var removedKeys = this._configurationHashes.Keys
            .Where(k => !currentKeys.Contains(k))
            .ToList();

        foreach (var key in removedKeys)
        {
            this._configurationHashes.TryRemove(key, out _);
            this._connectionService.ClearConnection(key);

            this._logger.LogDebug(
                "Queue Manager removed from configuration and connection cleared: {Key}", key);
        }

        if (changedCount > 0)
        {
            this._logger.LogDebug(
                "Configuration reconcile: {ClearedCount} connection(s) cleared and will reconnect with new settings",
                changedCount);
        }
    }

    /// <summary>
    /// Collects all monitoring data for a specific queue manager.
    /// </summary>
    /// <param name="writer">The channel writer for outputting monitoring data items.</param>
    /// <param name="config">The queue manager configuration.</param>
    /// <param name="seenThisCycle">The thread-safe collection for tracking seen resources.</param>
    /// <param name="ct">The cancellation token.</param>
    private async Task CollectQueueManagerDataAsync(
        ChannelWriter<MonitorUnionType> writer,
        QueueManager config,
        ConcurrentDictionary<ResourceTrackingKey, byte> seenThisCycle,
        CancellationToken ct)
    {
        var key = QmConnectionKey.FromConfig(config);
        var resourceCounts = new Dictionary<ResourceType, int>();

        try
        {
            // Get connection (will use cached or create new)
            var queueManager = await this._connectionService.ConnectAsync(config, ct);

            // Discover all resources in parallel
            var queuesTask = this._queueDiscoveryService.GetQueuesAsync(config, queueManager, ct);
            var topicsTask = this._topicDiscoveryService.GetTopicsAsync(config, queueManager, ct);
            var channelsTask = this._channelDiscoveryService.GetChannelsAsync(config, queueManager, ct);
            var listenersTask = this._listenerDiscoveryService.GetListenersAsync(config, queueManager, ct);

            // If any of the four discoveries throws, the whole cycle for this queue manager is
            // abandoned. Nothing is written for it, not even its status message, and none of its
            // resources are marked as seen. A queue manager that fails, or is disabled, for three
            // cycles in a row therefore has all of its tracked resources reported as deleted.
            await Task.WhenAll(queuesTask, topicsTask, channelsTask, listenersTask);

            var queues = await queuesTask;
            var topics = await topicsTask;
            var channels = await channelsTask;
            var listeners = await listenersTask;

            // Enrich with discovery time
            var discoveryTime = DateTime.UtcNow;
            // One timestamp is shared by all resources of this queue manager in this cycle.
            foreach (var queue in queues)
            {
                queue.DiscoveryTime = discoveryTime;
            }

            foreach (var topic in topics)
            {
                topic.DiscoveryTime = discoveryTime;
            }

            foreach (var channel in channels)
            {
                channel.DiscoveryTime = discoveryTime;
            }

            foreach (var listener in listeners)
            {
                listener.DiscoveryTime = discoveryTime;
            }

            // Filter queues based on configuration
            var queuesToReport = queues;

            // If specific queues are configured to not monitor all, filter to those queues
            if (!string.IsNullOrWhiteSpace(config.QueueNamesFilter))
            {
                var filteredQueues = new List<QueueInfo>();
                foreach (var specificQueue in config.SpecificQueues)
                {
                    var matchingQueue = queues.FirstOrDefault(q =>
                        string.Equals(q.Name, specificQueue.Name, StringComparison.OrdinalIgnoreCase));

                    if (matchingQueue != null)
                    {
                        filteredQueues.Add(matchingQueue);
                    }
                    else
                    {
                        this._logger.LogWarning(
                            "IBM MQ: Specified queue '{QueueName}' not found on Queue Manager '{QmName}'",
                            specificQueue.Name, config.Name);
                    }
                }

                queuesToReport = filteredQueues;
            }

            // Collect queue monitoring data
            foreach (var queue in queuesToReport)
            {
                // Track this resource as seen
                this.MarkResourceAsSeen(key.Server, key.Port, config.Manager, this.GetResourceTypeFromQueueType(queue.QueueType), queue.Name, seenThisCycle);

                // The ResourceType is derived from the queue type. Queue types not handled in
                // GetResourceTypeFromQueueType fall back to LocalQueue.
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = this.GetSourceTypeFromResourceType(this.GetResourceTypeFromQueueType(queue.QueueType)),
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                    IBMMQMonitoringType = new IBMMQMonitoringUnionType
                    {
                        QueueManagerName = config.Manager,
                        ResourceType = this.GetResourceTypeFromQueueType(queue.QueueType),
                        RawQueueData = queue,
                        QueueManagerConfig = config,
                        AllQueueNames = queues.Select(q => q.Name).ToList(),
                        AllTopicNames = topics.Select(t => t.Name).ToList(),
                        Data = new ResourceData
                        {
                            Name = queue.Name,
                            StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK,
                            Description = queue.Description,
                            CurrentDepth = queue.CurrentDepth,
                            MaxDepth = queue.MaxDepth,
                            MaxMessageLength = queue.MaximumMessageLength,
                            GetInhibited = queue.GetInhibited,
                            PutInhibited = queue.PutInhibited,
                            OpenInputCount = queue.OpenInputCount,
                            OpenOutputCount = queue.OpenOutputCount,
                            LastGetDate = queue.LastGetDate.HasValue ? queue.LastGetDate.Value.ToString("yyyy-MM-dd") : null,
                            LastGetTime = queue.LastGetTime.HasValue ? queue.LastGetTime.Value.ToString("HH:mm:ss") : null,
                            LastPutDate = queue.LastPutDate.HasValue ? queue.LastPutDate.Value.ToString("yyyy-MM-dd") : null,
                            LastPutTime = queue.LastPutTime.HasValue ? queue.LastPutTime.Value.ToString("HH:mm:ss") : null,
                            DiscoveryTime = queue.DiscoveryTime
                        }
                    }
                }, ct);

                // Track resource type counts
                var resourceType = this.GetResourceTypeFromQueueType(queue.QueueType);
                // The counts feed the queue manager summary. They are keyed by the mapped resource
                // type, so different queue types are counted separately.
                resourceCounts[resourceType] = resourceCounts.TryGetValue(resourceType, out var count) ? count + 1 : 1;
            }

            // Collect topic monitoring data
            foreach (var topic in topics)
            {
                // Topics are keyed by the configured queue manager name rather than the name
                // reported on the topic.
                this.MarkResourceAsSeen(key.Server, key.Port, key.Manager, ResourceType.Topic, topic.Name, seenThisCycle);
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.Topic,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                    IBMMQMonitoringType = new IBMMQMonitoringUnionType
                    {
                        QueueManagerName = config.Manager,
                        ResourceType = ResourceType.Topic,
                        Data = new ResourceData
                        {
                            Name = topic.Name,
                            StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK,
                            PutInhibited = !topic.AllowPutMessages,
                            SubscriberCount = topic.SubscriptionCount,
                            Description = topic.Description,
                            PublishMessageCount = topic.PublishMessageCount,
                            DiscoveryTime = topic.DiscoveryTime
                        }
                    }
                }, ct);

                resourceCounts[ResourceType.Topic] = resourceCounts.TryGetValue(ResourceType.Topic, out var count) ? count + 1 : 1;
            }

            // Collect channel monitoring data
            foreach (var channel in channels)
            {
                this.MarkResourceAsSeen(key.Server, key.Port, config.Manager, ResourceType.Channel, channel.Name, seenThisCycle);
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.Channel,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                    IBMMQMonitoringType = new IBMMQMonitoringUnionType
                    {
                        QueueManagerName = config.Manager,
                        ResourceType = ResourceType.Channel,
                        Data = new ResourceData
                        {
                            Name = channel.Name,
                            StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK,
                            ChannelStatus = channel.ChannelStatus?.ToString(),
                            Description = channel.Description ?? "No Description",
                            ChannelType = this.GetChannelTypeName(channel.ChannelType),
                            ChannelDisposition = channel.ChannelDisposition == 0 ? "Channel available for export" : "Channel Not Available For Export",
                            DiscoveryTime = channel.DiscoveryTime
                        }
                    }
                }, ct);

                resourceCounts[ResourceType.Channel] = resourceCounts.TryGetValue(ResourceType.Channel, out var count) ? count + 1 : 1;
            }

            // Collect listener monitoring data
            foreach (var listener in listeners)
            {
                this.MarkResourceAsSeen(key.Server, key.Port, config.Manager, ResourceType.Listener, listener.Name, seenThisCycle);
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = SourceType.Listener,
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                    IBMMQMonitoringType = new IBMMQMonitoringUnionType
                    {
                        QueueManagerName = config.Manager,
                        ResourceType = ResourceType.Listener,
                        Data = new ResourceData
                        {
                            Name = listener.Name,
                            StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK,
                            ListenerIsRunning = listener.IsRunning,
                            Description = listener.Description,
                            Transport = listener.Transport == 0 ? "UDP" : listener.Transport == 1 ? "LU 6.2" : "TCP",
                            Port = listener.Port,
                            ListenerTaskCount = listener.ListenerTaskCount,
                            DiscoveryTime = listener.DiscoveryTime
                        }
                    }
                }, ct);

                resourceCounts[ResourceType.Listener] = resourceCounts.TryGetValue(ResourceType.Listener, out var count) ? count + 1 : 1;
            }

            // Write QueueManager status message with resource count information in LogText
            var resourceSummary = resourceCounts.Count > 0
                ? $"Discovered resources: {string.Join(", ", resourceCounts.OrderBy(kvp => kvp.Value).Select(kvp => $"{kvp.Key}: {kvp.Value}"))}"
                : "No monitored resources found";

            // The status message is written only when discovery succeeds. StatusCode and LogText
            // both follow queueManager.IsConnected at this point.
            await writer.WriteAsync(new MonitorUnionType
            {
                Type = SourceType.QueueManager,
                ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                IBMMQMonitoringType = new IBMMQMonitoringUnionType
                {
                    QueueManagerName = queueManager.Name,
                    Data = new ResourceData
                    {
                        Name = queueManager.Name,
                        Description = resourceSummary,
                        StatusCode = queueManager.IsConnected
                            ? Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK
                            : Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.ERROR,
                        LogText = queueManager.IsConnected
                            ? resourceSummary
                            : "Queue Manager are not Connected"
                    }
                }
            }, ct);

            this._logger.LogInformation(
                "Completed monitoring for Queue Manager '{DisplayName}' ({Server}:{Port})",
                config.Name, key.Server, key.Port);
        }
        catch (MQException mqEx)
        {
            // MQ errors are logged together with their reason code. Neither handler rethrows, so
            // the other queue managers continue.
            this._logger.LogError(mqEx, "IBM MQ Error ({ReasonCode}) monitoring Queue Manager '{DisplayName}'", mqEx.Reason, config.Name);
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Error monitoring Queue Manager '{DisplayName}'", config.Name);
        }
    }

    /// <summary>
    /// Mark a resource as seen during the current collection cycle.
    /// </summary>
    /// <param name="server">The IBM MQ Server.</param>
    /// <param name="port">The IBM MQ Port.</param>
    /// <param name="queueManagerName">The queue manager name.</param>
    /// <param name="resourceType">The resource type.</param>
    /// <param name="resourceName">The resource name.</param>
    /// <param name="seenThisCycle">The thread-safe dictionary tracking resources seen this cycle.</param>
    private void MarkResourceAsSeen(string server, int port, string queueManagerName, ResourceType resourceType, string resourceName, ConcurrentDictionary<ResourceTrackingKey, byte> seenThisCycle)
    {
        // Record equality covers all five fields and compares strings case-sensitively. The same
        // resource name on another server, port, queue manager or type is therefore tracked
        // separately.
        var key = new ResourceTrackingKey(server, port, queueManagerName, resourceType, resourceName);
        seenThisCycle.TryAdd(key, 0);

        // Reset last-seen cycle count when resource is detected (thread-safe)
        this._lastSeenResources.AddOrUpdate(key, 0, (_, _) => 0);
    }

    /// <summary>
    /// Process missing resources and send deletion messages for resources that haven't been seen for 3+ cycles.
    /// </summary>
    /// <param name="writer">The channel writer for outputting monitoring data items.</param>
    /// <param name="seenThisCycle">The thread-safe dictionary of resources seen this cycle.</param>
    /// <param name="ct">The cancellation token.</param>
    private async Task ProcessMissingResourcesAsync(ChannelWriter<MonitorUnionType> writer, ConcurrentDictionary<ResourceTrackingKey, byte> seenThisCycle, CancellationToken ct)
    {
        // Threshold: number of cycles a resource can be missing before being deleted
        const int MissingCyclesThreshold = 3;

        var resourcesToDelete = new List<ResourceTrackingKey>();

        // Check each tracked resource
        foreach (var kvp in this._lastSeenResources.ToArray()) // ToArray for thread-safe enumeration
        {
            // The snapshot from ToArray means entries added during this loop are not examined
            // until the next cycle.
            var key = kvp.Key;

            // If resource wasn't seen this cycle, increment the missing cycle count (thread-safe)
            if (!seenThisCycle.ContainsKey(key))
            {
                // Atomically increment the counter
                var newCount = this._lastSeenResources.AddOrUpdate(
                    key,
                    1, // If not present, set to 1
                    (_, oldCount) => oldCount + 1); // If present, increment

                // This uses >= rather than == because a key whose deletion write failed stays
                // tracked. Its count keeps rising and deletion is retried every later cycle.
                // Example: seen in cycle 1 (count 0), then missing in cycles 2, 3 and 4 gives
                // counts 1, 2 and 3, so it is deleted in cycle 4.
                if (newCount >= MissingCyclesThreshold)
                {
                    resourcesToDelete.Add(key);
                    this._logger.LogInformation(
                        "IBM MQ: Resource '{Key}' not seen for {Cycles} cycles, marking for deletion",
                        key, newCount);
                }
                else
                {
                    this._logger.LogDebug(
                        "IBM MQ: Resource '{Key}' not seen this cycle (missed {Count}/{Threshold} cycles)",
                        key, newCount, MissingCyclesThreshold);
                }
            }
        }

        // Send deletion messages for resources that exceeded threshold
        foreach (var key in resourcesToDelete)
        {
            try
            {
                this._logger.LogInformation(
                    "IBM MQ: Sending deletion message for {ResourceType} '{ResourceName}' on Queue Manager '{QueueManager}'",
                    key.ResourceType, key.ResourceName, key.QueueManager);

                // The key is removed from tracking only after this write succeeds. If the same
                // resource reappears later, it is tracked again from zero.
                await writer.WriteAsync(new MonitorUnionType
                {
                    Type = this.GetSourceTypeFromResourceType(key.ResourceType),
                    ResourceUpdateInterval = TimeSpan.FromSeconds(this._globalInterval),
                    IBMMQMonitoringType = new IBMMQMonitoringUnionType
                    {
                        QueueManagerName = key.QueueManager,
                        ResourceType = key.ResourceType,
                        Delete = true,
                        Data = new ResourceData
                        {
                            Name = key.ResourceName,
                            Description = "Resource no longer exists",
                            StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.UNAVAILABLE,
                            LogText = $"This {key.ResourceType} was not found during the last {MissingCyclesThreshold} collection cycles and is considered deleted."
                        }
                    }
                }, ct);

                // Remove from tracking dictionary after successful deletion
                _ = this._lastSeenResources.TryRemove(key, out _);

                this._logger.LogDebug("IBM MQ: Removed '{Key}' from tracking dictionary after deletion", key);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Cancellation stops the remaining deletions and propagates to GetDataAsync. Any
                // other error skips only this key, which is retried next cycle.
                throw;
            }
            catch (Exception ex)
            {
                this._logger.LogError(
                    ex,
                    "IBM MQ: Error sending deletion message for resource '{Key}'",
                    key);
            }
        }
    }

    /// <summary>
    /// Gets the channel type name.
    /// </summary>
    /// <param name="channelType">The channel type code.</param>
    /// <returns>The channel type name.</returns>
    private string GetChannelTypeName(int channelType)
    {
        // Codes not listed here, including 5, map to "Unknown".
        return channelType switch
        {
            1 => "Sender",
            2 => "Server",
            3 => "Receiver",
            4 => "Requester",
            6 => "Client Connection",
            7 => "Server Connection",
            8 => "Cluster Receiver",
            9 => "Cluster Sender",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Gets the resource type for an IBM MQ queue type.
    /// </summary>
    /// <param name="queueType">The IBM MQ queue type value.</param>
    /// <returns>The resource type.</returns>
    private ResourceType GetResourceTypeFromQueueType(int queueType)
    {
        return queueType switch
        {
            1 => ResourceType.LocalQueue,
            2 => ResourceType.ModelQueue,
            3 => ResourceType.AliasQueue,
            6 => ResourceType.RemoteQueue,
            7 => ResourceType.ClusterQueue,
            _ => ResourceType.LocalQueue
        };
    }

    /// <summary>
    /// Convert ResourceType to legacy SourceType for compatibility
    /// </summary>
    /// <param name="resourceType">The ResourceType to convert</param>
    /// <returns>The corresponding SourceType</returns>
    private SourceType GetSourceTypeFromResourceType(ResourceType resourceType)
    {
        // All queue subtypes collapse to SourceType.Queue. Types not listed fall back to
        // MonitoringIBMMQ.
        return resourceType switch
        {
            ResourceType.QueueManager => SourceType.QueueManager,
            ResourceType.LocalQueue => SourceType.Queue,
            ResourceType.AliasQueue => SourceType.Queue,
            ResourceType.RemoteQueue => SourceType.Queue,
            ResourceType.ClusterQueue => SourceType.Queue,
            ResourceType.ModelQueue => SourceType.Queue,
            ResourceType.Channel => SourceType.Channel,
            ResourceType.ClientConnection => SourceType.Channel,
            ResourceType.Topic => SourceType.Topic,
            ResourceType.Listener => SourceType.Listener,
            _ => SourceType.MonitoringIBMMQ
        };
    }

    /// <summary>
    /// Resets the last processed time for a specific configuration.
    /// </summary>
    /// <param name="Id">The configuration ID to reset.</param>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
    }

    /// <summary>
    /// Composite key for tracking resources across monitoring cycles
    /// </summary>
    /// <param name="Server">The IBM MQ Server</param>
    /// <param name="Port">The IBM MQ Port</param>
    /// <param name="QueueManager">The queue manager name</param>
    /// <param name="ResourceType">The resource type</param>
    /// <param name="ResourceName">The resource name</param>
    private record ResourceTrackingKey(string Server, int Port, string QueueManager, ResourceType ResourceType, string ResourceName);
}
