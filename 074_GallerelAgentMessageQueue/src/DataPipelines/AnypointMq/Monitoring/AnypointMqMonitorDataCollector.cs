using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.MessageQueue.CloudHub.Model;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Abstractions;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Exceptions;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring;
/// <summary>
/// Collector for Anypoint MQ monitoring. The collector is responsible for collecting broker and queue data from Anypoint MQ and writing it to the channel. The GetDataAsync method
/// is called periodically.
/// </summary>

public class AnypointMqMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>, IDisposable
{
    private readonly IAnypointMqConnectionFactory _connectionFactory;
    private readonly MessageQueueHelper _queueHelper;
    private readonly ILogger<AnypointMqMonitorDataCollector> _logger;
    private Gallerel.Agent.MessageQueue.Settings.Monitoring _monitoringConfig;
    private readonly TimeProvider _timeProvider;
    private readonly IResourceLifecycleTracker<AnypointMqResourceKey> _tracker;
    private bool _initialCollectionComplete;

    #region "LastProcessedTime"

    // last-processed timestamps per-configuration / grace constant
    private readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, DateTime> _lastProcessed = new();
    /// <summary>
    /// Stamps are stored 150 ms early so a broker checked exactly one interval later still passes.
    /// With a 60 s interval and a stamp of now - 0.15 s, a check 59.9 s later sees 60.05 s and
    /// runs. Without the grace it sees 59.9 s, skips, and waits a whole extra cycle.
    /// </summary>
    private readonly TimeSpan LastProcessedGrace = TimeSpan.FromMilliseconds(150);

    #endregion

    #region "Service subscriptions"

    // One reusable connection per broker. IAnypointMqConnectionService manages its own
    // sub-connections and per-queue helpers, so we share one instance across cycles
    // instead of rebuilding it (and re-handshaking TLS) every cycle.
    private readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, IAnypointMqConnectionService> _connectionServices = new();

    // Identity of the configuration each cached connection was built for. If the
    // config for a broker changes (credentials, tenant, region), the snapshot
    // diverges from the current configuration and the cached connection is evicted.
    private sealed record BrokerConnectionSnapshot(
        string Username,
        string Password,
        string OrganizationId,
        string EnvironmentId,
        string Environment,
        string RegionId,
        bool UseConnectedAppsAuth,
        bool IsEuPanel)
    {
        public static BrokerConnectionSnapshot From(AnypointMqBroker b) => new(
            b.Username,
            b.Password,
            b.OrganizationId,
            b.EnvironmentId,
            b.Environment,
            b.RegionId,
            b.UseConnectedAppsAuth,
            b.IsEuPanel);
    }

    private readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, BrokerConnectionSnapshot> _connectionSnapshots = new();


    #endregion

    #region "Ctor"

    /// <summary>
    /// Creates new instance of <see cref="AnypointMqMonitorDataCollector"/>.
    /// </summary>
    public AnypointMqMonitorDataCollector(
        IAnypointMqConnectionFactory connectionFactory,
        MessageQueueHelper queueHelper,
        ILogger<AnypointMqMonitorDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        TimeProvider timeProvider,
        IResourceLifecycleTracker<AnypointMqResourceKey> tracker)
    {
        this._connectionFactory = connectionFactory;
        this._queueHelper = queueHelper;
        this._logger = logger;
        this._monitoringConfig = options.Value.Monitoring;
        this._timeProvider = timeProvider;
        this._tracker = tracker;
        
    }

    #endregion

    /// <inheritdoc />
    /// <remarks>
    /// Produces monitoring data for each enabled broker and its queues and writes it to the channel.
    /// </remarks>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        ICycleSession<AnypointMqResourceKey>? session = null;

        try
        {
            try
            {
                // Captured once at the start of the call and used for every last-processed stamp.
                // A slow broker therefore does not push its own next run, or later brokers' runs,
                // further out.
                var now = this._timeProvider.GetUtcNow().UtcDateTime;
                int cycleIntervalSeconds = this._monitoringConfig.IntervalInSeconds;

                var brokers = this._monitoringConfig.AnypointMqs?.Where(b => b.Enabled).ToArray() ?? [];

                // The session is opened before the empty check. Even with no enabled brokers, the
                // finally block still has a session to pass to ProcessMissingResourcesAsync, with
                // nothing marked as seen.
                session = this._tracker.NewCycle(brokers, b => b.BrokerId);

                if (brokers.Count() == 0)
                {
                    return true;
                }

                foreach (var broker in brokers)
                {
                    this._logger.LogDebug("Starting collection for AnypointMQ broker: '{BrokerName}'", broker.Name);

                    if (stoppingToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // Get effective interval (broker-specific or parent)
                    int effectiveInterval = ResourceLifetimeHelper.GetEffectiveInterval(
                        cycleIntervalSeconds,
                        broker.IntervalInSeconds);

                    // Check if enough time has elapsed since last processing
                    var lastProcessedTime = this._lastProcessed.GetValueOrDefault(broker.BrokerId, DateTime.MinValue);
                    var brokerCurrentTimeUtc = this._timeProvider.GetUtcNow().UtcDateTime;

                    if (brokerCurrentTimeUtc - lastProcessedTime < TimeSpan.FromSeconds(effectiveInterval))
                    {
                        continue;
                    }

                    // Recorded before the try, so a broker whose fetch fails still counts as
                    // having run this cycle. Brokers skipped by the interval check never reach
                    // this call.
                    session.RanThisCycle(broker.BrokerId);

                    // Built before the try so every catch below can set LogText and IsAvailable on
                    // it. The single write after the try then always reports the outcome.
                    var brokerMonitorUnionType = this.GetBrokerMonitorUnionType(broker);

                    try
                    {
                        // Get (or build once) the cached connection service for this broker.
                        // Reusing the same instance across cycles avoids the per-cycle TLS handshake.
                        var connectionService = this._connectionServices.GetOrAdd(broker.BrokerId, _ =>
                        {
                            // The snapshot is written only when a new connection is built. Reload
                            // therefore compares against the settings the cached connection was
                            // actually created with.
                            this._connectionSnapshots[broker.BrokerId] = BrokerConnectionSnapshot.From(broker);
                            return this._connectionFactory.CreateConnectionManager(broker);
                        });

                        var queues = await connectionService.GetAllQueues(stoppingToken);

                        // Thrown into the generic catch below, so a null queue list marks the
                        // broker unavailable with the generic message.
                        if (queues == null)
                        {
                            throw new InvalidOperationException("AnypointMQ Queues response was null");
                        }

                        this._logger.LogDebug("Broker {BrokerName}: Retrieved {TotalQueues} queues from AnypointMQ", broker.Name, queues.Count);

                        // Apply exclude filters first
                        var filteredQueues = queues.Where(queue => !this._queueHelper.EvaluateExcludeFilters(queue.Name, broker.ExcludeFilters)).ToList();

                        this._logger.LogDebug("Broker {BrokerName}: {FilteredCount}/{TotalCount} queues after exclude filters",
                            broker.Name, filteredQueues.Count, queues.Count);

                        // Get queue depth statistics
                        var queueNames = filteredQueues.Select(q => q.Name).ToList();
                        var queueStats = await connectionService.GetQueueDepth(queueNames, stoppingToken);

                        // A null stats response is treated as empty rather than as a failure.
                        // Every queue then reports depth 0, and the broker can still be reported
                        // available.
                        if (queueStats == null)
                        {
                            this._logger.LogWarning("Failed to get queue depth stats for broker {BrokerName}", broker.Name);
                            queueStats = new List<AnypointMQStatsSimple>();
                        }

                        this._logger.LogDebug("Broker {BrokerName}: Retrieved depth stats for {Count} queues", broker.Name, queueStats.Count);

                        // Get name replacement model
                        var nameReplacementModel = this._queueHelper.GetNameReplacements(queueNames);

                        // Track queue names for missing queue detection
                        var perCycleQueueNames = new List<string>();

                        // Track which specific queues were found and emitted
                        var foundSpecificQueueNames = new HashSet<string>(ResourceNameComparison.Comparer);

                        foreach (var queue in filteredQueues)
                        {
                            if (stoppingToken.IsCancellationRequested)
                            {
                                break;
                            }

                            this._logger.LogDebug("Broker {BrokerName}: Processing queue '{QueueName}'", broker.Name, queue.Name);

                            // Apply name replacement
                            var (newName, descriptionText) = this._queueHelper.EnsureUniqueName(nameReplacementModel, queue.Name);

                            // Check if this is a specific queue
                            var specificQueue = broker.SpecificQueues.FirstOrDefault(s =>
                                ResourceNameComparison.AreEqual(s.Name, newName));

                            if (specificQueue != null)
                            {
                                // Recorded before the interval check below. A specific queue
                                // skipped because its interval has not elapsed is therefore not
                                // reported as missing. The set holds the configured spelling, and
                                // GetMissingSpecificQueues looks it up by that spelling.
                                foundSpecificQueueNames.Add(specificQueue.Name);

                                // Check effective interval for specific queue
                                var specificLastProcessed = this._lastProcessed.GetValueOrDefault(specificQueue.ConfigurationId, DateTime.MinValue);
                                var specificCurrentTime = this._timeProvider.GetUtcNow().UtcDateTime;

                                if (specificCurrentTime - specificLastProcessed < TimeSpan.FromSeconds(effectiveInterval))
                                {
                                    // The queue still exists, so it stays tracked even when skipped.
                                    MarkResourceAsSeen(
                                        new AnypointMqResourceKey(AnypointMqResourceKind.Queue, broker.BrokerId, broker.Name, newName),
                                        session);
                                    continue;
                                }
                            }

                            // Find matching stats
                            var queueStat = queueStats.FirstOrDefault(q => q.Destination == queue.Name);
                            
                            long messages = 0;

                            DateTime? oldestMessageTimestamp = null;

                            if (queueStat != null)
                            {
                                messages = queueStat.Messages;

                                // If the queue is not empty, get the oldest message timestamp
                                if (messages > 0)
                                {
                                    // A failed sample read is logged at debug level only and
                                    // leaves the timestamp null. One unreadable queue does not
                                    // mark the whole broker unavailable.
                                    try
                                    {
                                        // Get ONE message to read the timestamp of the first available
                                        var sampleMessage = await connectionService.GetMessagesWithLock(queue.Name, 1, 0, stoppingToken);
                                        if (sampleMessage?.Count > 0)
                                        {
                                            // A message without headers also yields a null
                                            // timestamp.
                                            oldestMessageTimestamp = sampleMessage.First().Headers?.Created;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        this._logger.LogDebug(ex, "Could not get message timestamp for queue {QueueName}", queue.Name);
                                    }
                                }
                            }


                            // Determine thresholds - specific queue overrides broker defaults ONLY if individually set
                            var statusWarningLimit = specificQueue?.WarningLimit > 0 ? specificQueue.WarningLimit : broker.WarningLimit;
                            var statusErrorLimit = specificQueue?.ErrorLimit > 0 ? specificQueue.ErrorLimit : broker.ErrorLimit;
                            var statusWarningTimeSpan = specificQueue?.WarningTimeSpan > TimeSpan.Zero
                                ? specificQueue.WarningTimeSpan 
                                : broker.WarningTimeSpan;
                            var statusErrorTimeSpan = specificQueue?.ErrorTimeSpan > TimeSpan.Zero 
                                ? specificQueue.ErrorTimeSpan 
                                : broker.ErrorTimeSpan;

                            // Create monitoring data
                            var monitoringUnionType = new AnypointMqQueueMonitoringUnionType
                            {
                                BrokerName = broker.Name,
                                QueueName = newName,
                                Depth = messages,
                                Description = descriptionText,
                                OldestMessageTimestampUtc = oldestMessageTimestamp,
                                WarningLimit = statusWarningLimit,
                                ErrorLimit = statusErrorLimit,
                                WarningTimeSpan = statusWarningTimeSpan,
                                ErrorTimeSpan = statusErrorTimeSpan
                            };

                            var monitorMessage = new MonitorUnionType
                            {
                                Type = SourceType.MonitoringAnypointMqQueue,
                                MonitoringAnypointMqQueueType = monitoringUnionType
                            };

                            await writer.WriteAsync(monitorMessage, stoppingToken).ConfigureAwait(false);

                            if (specificQueue != null)
                            {
                                // Stamped only after the write succeeded. If WriteAsync throws,
                                // this specific queue is retried next cycle.
                                this._lastProcessed[specificQueue.ConfigurationId] = now - this.LastProcessedGrace;
                            }

                            // Track every key this cycle actually returns; anything tracked earlier
                            // that wasn't seen is emitted as a deletion event.
                            MarkResourceAsSeen(
                                new AnypointMqResourceKey(AnypointMqResourceKind.Queue, broker.BrokerId, broker.Name, newName),
                                session);

                            // Track for missing queue detection
                            perCycleQueueNames.Add(newName);

                            this._logger.LogDebug("Broker '{BrokerName}': Processed queue '{QueueName}' (new name: '{NewName}')",
                                broker.Name, queue.Name, newName);
                        }

                        // Emit missing specific queues (configured but not found on broker)
                        var missingQueues = this.GetMissingSpecificQueues(broker, perCycleQueueNames, foundSpecificQueueNames);
                        foreach (var missingQueue in missingQueues)
                        {
                            await writer.WriteAsync(missingQueue, stoppingToken).ConfigureAwait(false);

                            // Mark the missing specific queue as seen so we don't emit a spurious "delete"
                            MarkResourceAsSeen(new AnypointMqResourceKey(AnypointMqResourceKind.Queue, broker.BrokerId, broker.Name, missingQueue.MonitoringAnypointMqQueueType.QueueName), session);
                            this._logger.LogDebug("Broker {BrokerName}: Emitted missing specific queue message for '{QueueName}'",
                                broker.Name, missingQueue.MonitoringAnypointMqQueueType.QueueName);
                        }

                        // Stamped only on the success path. After any failure the old stamp stays,
                        // so the broker is retried on the very next cycle instead of waiting an
                        // interval.
                        this._lastProcessed[broker.BrokerId] = now - this.LastProcessedGrace;
                        // Set only after every queue message and missing-queue message for this
                        // broker has been written.
                        brokerMonitorUnionType.MonitoringAnypointMqBrokerType.IsAvailable = true;
                    }
                    catch (AnypointMqConnectionException anypointMqConnectionException)
                    {
                        this._logger.LogError(anypointMqConnectionException, "AnypointMQ broker {BrokerName} monitoring failed with {ExceptionType}", broker.Name, anypointMqConnectionException.GetType().Name);

                        brokerMonitorUnionType.MonitoringAnypointMqBrokerType!.LogText = anypointMqConnectionException.Message;

                        brokerMonitorUnionType.MonitoringAnypointMqBrokerType.IsAvailable = false;
                    }

                    catch (AnypointMqDestinationNotFoundException)
                    {
                        this._logger.LogError("AnypointMQ broker {BrokerName} monitoring failed with {ExceptionType}",
                                               broker.Name, nameof(AnypointMqDestinationNotFoundException));

                        brokerMonitorUnionType.MonitoringAnypointMqBrokerType!.LogText = "AnypointMQ destination not found error. Please verify the broker configuration (specifically, the Region ID might be incorrect).";

                        brokerMonitorUnionType.MonitoringAnypointMqBrokerType.IsAvailable = false;
                    }
                    catch (AnypointMqApiResponseException anypointMqApiException)
                    {
                        this._logger.LogError(anypointMqApiException,
                                               "AnypointMQ broker {BrokerName} monitoring failed with {ExceptionType}: {Status} - {StatusMessage}",
                                               broker.Name,
                                               nameof(AnypointMqApiResponseException),
                                               anypointMqApiException.Status,
                                               anypointMqApiException.StatusMessage);

                        brokerMonitorUnionType.MonitoringAnypointMqBrokerType!.LogText = anypointMqApiException.Message;
                        brokerMonitorUnionType.MonitoringAnypointMqBrokerType.IsAvailable = false;
                    }
                    catch (Exception unexpectedException)
                    {
                        this._logger.LogError(unexpectedException, "AnypointMQ broker {BrokerName} unexpected {ExceptionType}", broker.Name, unexpectedException.GetType().Name);

                        brokerMonitorUnionType.MonitoringAnypointMqBrokerType!.LogText =
                        $"Unexpected error for broker {broker.Name}. Please see agent logs for details.";

                        brokerMonitorUnionType.MonitoringAnypointMqBrokerType.IsAvailable = false;
                    }

                    // Written after the broker's queue messages, whatever the outcome. IsAvailable
                    // is true, false, or still null if cancellation broke out before the try
                    // completed.
                    await writer.WriteAsync(brokerMonitorUnionType, stoppingToken).ConfigureAwait(false);

                    this._logger.LogDebug("Broker {BrokerName}: Emitted broker availability message (IsAvailable={IsAvailable})",
                        broker.Name, brokerMonitorUnionType.MonitoringAnypointMqBrokerType?.IsAvailable);

                    // Track the broker itself even if the broker was unreachable
                    MarkResourceAsSeen(new AnypointMqResourceKey(AnypointMqResourceKind.Broker, broker.BrokerId, broker.Name, broker.Name), session);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Reached by anything thrown outside the per-broker catches, for example the
                // broker availability write. The finally block still runs.
                this._logger.LogError(ex, "AnypointMQ data collection failure");
                return false;
            }
        }
        finally
        {
            // The first call, whether it succeeded or failed, only sends the initial-collection
            // markers and skips deletion processing. Resources seen in that cycle become the
            // baseline. The flag is set before the writes, so a failed write does not cause the
            // markers to be sent again.
            if (!this._initialCollectionComplete)
            {
                this._initialCollectionComplete = true;
                var queueInitialData = new MonitorUnionType
                {
                    Type = SourceType.MonitoringAnypointMqQueue,
                    MonitoringAnypointMqQueueType = new() { InitialCollectionComplete = true }
                };

                await writer.WriteAsync(queueInitialData, stoppingToken).ConfigureAwait(false);

                var brokerInitialData = new MonitorUnionType
                {
                    Type = SourceType.MonitoringAnypointMqBroker,
                    MonitoringAnypointMqBrokerType = new() { InitialCollectionComplete = true }
                };

                await writer.WriteAsync(brokerInitialData, stoppingToken).ConfigureAwait(false);

                this._logger.LogInformation($"Initial collection cycle for {nameof(AnypointMqMonitorDataCollector)} completed.");
            }
            else
            {
                if (session is not null)
                {
                    // The session is null only if something threw before NewCycle. In that case no
                    // deletions are processed for this call.
                    await this._tracker.ProcessMissingResourcesAsync(session, (key, ct) => this.EmitDeletionEvent(key, writer, ct), stoppingToken);
                }
            }
        }
    }


    /// <inheritdoc/>
    /// <remarks>Called by the {<see cref="WorkerService"/>} when the collectors setting file is updated.</remarks>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        this._monitoringConfig = settings.Monitoring;

        // Iterate over the brokers in the new config and detect:
        //   - removal or disable: every tracked resource under the broker is force-expired.
        //   - explicit rename: broker still exists (enabled) under a new display name
        //     → force-expire old tracked resource so it is deleted next cycle.
        //   - connection config change: the cached connection is evicted so the next
        //     cycle rebuilds it.

        List<AnypointMqBroker> configuredBrokers = settings.Monitoring.AnypointMqs ?? [];
        // ToDictionary throws if two enabled brokers share a BrokerId. _monitoringConfig has
        // already been replaced by then, and no tracked keys or connections are touched.
        var brokersById = configuredBrokers.Where(b => b.Enabled).ToDictionary(b => b.BrokerId);

        // Pass 1: tracked keys that are no longer producible under the new config.
        foreach (var key in this._tracker.TrackedKeys)
        {
            // Every tracked key under a broker that is absent or disabled is force-expired, queues
            // included.
            if (!brokersById.TryGetValue(key.BrokerId, out var newConfig))
            {
                // Broker was deleted or disabled — keep deleting every tracked resource under it.
                this._tracker.ForceExpire(key);

                this._logger.LogInformation(
                    "AnypointMQ broker {BrokerId} removed or disabled — force-expired tracked resource {Key} for next-cycle deletion",
                    key.BrokerId, key);

                continue;
            }

            // Ordinal comparison, so a change in letter case alone also counts as a rename and
            // expires the old key.
            if (!string.Equals(key.BrokerName, newConfig.Name, StringComparison.Ordinal))
            {
                // Broker rename — keep deleting by the OLD tracked name on the next cycle.
                this._tracker.ForceExpire(key);

                this._logger.LogInformation(
                    "AnypointMQ broker renamed from '{OldName}' to '{NewName}' — old tracked resource {Key} force-expired for next-cycle deletion",
                    key.BrokerName, newConfig.Name, key);
            }
        }

        // Pass 2: connection config changes — no snapshot yet, or the snapshot differs
        // from the broker's current config. The cached connection is evicted so the next
        // cycle rebuilds with the new settings. Tracked resources are left to be
        // updated rather than deleted.
        foreach (var broker in configuredBrokers)
        {
            // Record equality compares every snapshot field by value, the password included.
            // Disabled brokers are also checked here. A disabled broker with unchanged settings
            // keeps its cached connection, because pass 3 only drops brokers absent from the
            // configuration.
            if (this._connectionSnapshots.TryGetValue(broker.BrokerId, out var snapshot)
                && snapshot == BrokerConnectionSnapshot.From(broker))
            {
                continue;
            }

            // The snapshot and the service are removed together, so the next GetOrAdd rebuilds
            // both from the same settings.
            this._connectionSnapshots.TryRemove(broker.BrokerId, out _);

            if (this._connectionServices.TryRemove(broker.BrokerId, out var staleService))
            {
                this._logger.LogInformation(
                    "AnypointMQ: Connection config changed for broker '{BrokerName}', evicting cached connection",
                    broker.Name);

                staleService.Dispose();
            }
        }

        // Pass 3: cached connection services whose broker no longer exists.
        var configuredBrokerIds = configuredBrokers.Select(b => b.BrokerId).ToHashSet();
        // Only brokers missing from the configuration altogether are dropped here. Disabled ones
        // were already handled by pass 2.
        foreach (var brokerId in this._connectionServices.Keys.Except(configuredBrokerIds).ToArray())
        {
            this._connectionSnapshots.TryRemove(brokerId, out _);

            if (this._connectionServices.TryRemove(brokerId, out var staleService))
            {
                this._logger.LogInformation("AnypointMQ: Disposing broker '{BrokerId}', evicting cached connection", brokerId);
                staleService.Dispose();
                continue;
            }
            this._logger.LogInformation("AnypointMQ: Attempted to dispose broker '{BrokerId}' but no cached connection was found", brokerId);
        }
    }

    /// <summary>
    /// Dispose of all the <see cref="AnypointMqMonitorDataCollector"/>, and by extension all its resources.
    /// </summary>
    public void Dispose()
    {
        // Every cached connection is disposed before the caches are cleared. A later cycle would
        // build new connections through GetOrAdd.
        foreach (var service in this._connectionServices.Values)
        {
            service.Dispose();
        }
        
        this._connectionServices.Clear();
        this._connectionSnapshots.Clear();

        GC.SuppressFinalize(this);
    }


    #region "Helper methods"

    /// <summary>
    /// MinValue makes the next elapsed-time check pass regardless of the interval. This works for a
    /// broker id or for a specific queue's ConfigurationId.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid id)
    {
        this._lastProcessed[id] = DateTime.MinValue;
    }

    /// <summary>
    /// Gets the Anypoint MQ broker monitor union type for reporting broker availability.
    /// </summary>
    /// <param name="broker">The Anypoint MQ broker.</param>
    /// <returns>Broker monitor union type.</returns>
    private MonitorUnionType GetBrokerMonitorUnionType(AnypointMqBroker broker)
    {
        var anypointMqMonitorBrokerUnionType = new AnypointMqBrokerMonitoringUnionType
        {
            BrokerName = broker.Name,
            QueueName = broker.Name, // Use broker name as queue name for broker-level monitoring
            IsAvailable = null
        };

        return new MonitorUnionType
        {
            Type = SourceType.MonitoringAnypointMqBroker,
            MonitoringAnypointMqBrokerType = anypointMqMonitorBrokerUnionType
        };
    }

    /// <summary>
    /// Gets missing specific queues that were configured but not found on the broker.
    /// </summary>
    /// <param name="broker">The Anypoint MQ broker.</param>
    /// <param name="queues">List of queue names found on the broker.</param>
    /// <param name="foundSpecificQueueNames">Set of specific queue names that were found and emitted this cycle.</param>
    /// <returns>List of monitor messages for the missing queues.</returns>
    private List<MonitorUnionType> GetMissingSpecificQueues(AnypointMqBroker broker, List<string> queues, HashSet<string> foundSpecificQueueNames)
    {
        var missingQueues = new List<MonitorUnionType>();

        foreach (var specificQueue in broker.SpecificQueues)
        {
            // Skip if this specific queue was already found and emitted this cycle
            if (foundSpecificQueueNames.Contains(specificQueue.Name))
            {
                continue;
            }

            // Check if the specific queue exists in the broker's queue list
            if (!queues.Any(queue => ResourceNameComparison.AreEqual(queue, specificQueue.Name)))
            {
                // Create a "MissingQueue" message with zero depth to indicate the queue doesn't exist
                var queueMonitoringUnionType = new AnypointMqQueueMonitoringUnionType
                {
                    BrokerName = broker.Name,
                    QueueName = specificQueue.Name,
                    Depth = 0,
                    OldestMessageTimestampUtc = null,
                    WarningLimit = specificQueue.WarningLimit != 0 ? specificQueue.WarningLimit : broker.WarningLimit,
                    ErrorLimit = specificQueue.ErrorLimit != 0 ? specificQueue.ErrorLimit : broker.ErrorLimit,
                    WarningTimeSpan = specificQueue.WarningTimeSpan != TimeSpan.Zero ? specificQueue.WarningTimeSpan : broker.WarningTimeSpan,
                    ErrorTimeSpan = specificQueue.ErrorTimeSpan != TimeSpan.Zero ? specificQueue.ErrorTimeSpan : broker.ErrorTimeSpan,
                    IsMissing = true
                };

                var monitorMessage = new MonitorUnionType
                {
                    MonitoringAnypointMqQueueType = queueMonitoringUnionType,
                    Type = SourceType.MonitoringAnypointMqQueue
                };

                missingQueues.Add(monitorMessage);
            }
        }

        return missingQueues;
    }

    /// <summary>
    /// Marks a resource as seen in the current collection session.
    /// </summary>
    private static void MarkResourceAsSeen(AnypointMqResourceKey key, ICycleSession<AnypointMqResourceKey>? session)
    {
        // Track the key so the tracker knows what it returned this cycle; anything
        // the tracker remembered but didn't receive is reported as missing.
        session!.MarkResourceAsSeen(key, key.BrokerId);
    }

    /// <summary>
    /// Emits a deletion message for a broker or queue that is no longer present.
    /// </summary>
    private async Task EmitDeletionEvent(AnypointMqResourceKey key, ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        this._logger.LogInformation("AnypointMQ: Sending deletion message for '{Key}'", key);

        // An unknown kind throws ArgumentOutOfRangeException inside the callback passed to
        // ProcessMissingResourcesAsync.
        MonitorUnionType union = key.Kind switch
        {
            AnypointMqResourceKind.Broker => new MonitorUnionType
            {
                Type = SourceType.MonitoringAnypointMqBroker,
                MonitoringAnypointMqBrokerType = new AnypointMqBrokerMonitoringUnionType
                {
                    BrokerName = key.BrokerName,
                    QueueName = key.ResourceName,
                    Delete = true
                }
            },

            AnypointMqResourceKind.Queue => new MonitorUnionType
            {
                Type = SourceType.MonitoringAnypointMqQueue,
                MonitoringAnypointMqQueueType = new AnypointMqQueueMonitoringUnionType
                {
                    BrokerName = key.BrokerName,
                    QueueName = key.ResourceName,
                    Delete = true
                }
            },

            _ => throw new ArgumentOutOfRangeException(nameof(key), key.Kind, "Unknown AnypointMQ resource kind")
        };
        await writer.WriteAsync(union, stoppingToken);
    }
    #endregion

}
