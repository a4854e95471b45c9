/*
 * Collects ActiveMQ broker and queue status on a per-broker schedule and writes it to a channel as
 * MonitorUnionType messages. Each GetDataAsync call opens a tracker cycle and fetches queue lists
 * from brokers whose interval has elapsed. It resolves thresholds from queue or broker settings,
 * adds depth-zero entries for configured queues the broker did not return, and always writes one
 * broker availability result. Resources written or still present are marked seen on the cycle
 * session. The first call emits two initial-collection-complete markers; later calls let the
 * tracker turn unseen resources into deletion messages through EmitDeletionEvent. Reload swaps the
 * configuration and force-expires tracked keys of removed, disabled or renamed brokers.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Services;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring;

public class ActiveMqMonitorDataCollector : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    private readonly IActiveMqConnectionService _connectionService;
    private readonly MessageQueueHelper _queueHelper;
    private readonly ILogger<ActiveMqMonitorDataCollector> _logger;
    /// <summary>
    /// Not readonly because Reload replaces it; GetDataAsync reads it at the start of each cycle.
    /// </summary>
    private Gallerel.Agent.MessageQueue.Settings.Monitoring _monitoringConfig;
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// Shared schedule state keyed by Guid: it holds both broker BrokerIds and specific-queue
    /// ConfigurationIds. A missing key reads as DateTime.MinValue, so that resource is always due.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DateTime> _lastProcessed = new();
    /// <summary>
    /// Subtracted from the cycle start when a timestamp is stored, so a cycle arriving slightly
    /// early still runs. With a 60 s interval and a cycle at T, the stored value is T − 0.15 s; a
    /// cycle at T + 59.9 s sees 60.05 s elapsed and is not skipped.
    /// </summary>
    private readonly TimeSpan LastProcessedGrace = TimeSpan.FromMilliseconds(150);
    private readonly IResourceLifecycleTracker<ActiveMqResourceKey> _tracker;
    /// <summary>
    /// Set at the end of the first GetDataAsync call; until then no missing-resource processing
    /// happens.
    /// </summary>
    private bool _initialCollectionComplete;

    public ActiveMqMonitorDataCollector(
        IActiveMqConnectionService connectionService,
        MessageQueueHelper queueHelper,
        IOptions<AgentSettingsModel> options,
        ILogger<ActiveMqMonitorDataCollector> logger,
        TimeProvider timeProvider,
        IResourceLifecycleTracker<ActiveMqResourceKey> tracker)
    {
        _connectionService = connectionService;
        _queueHelper = queueHelper;
        _logger = logger;
        // A null Monitoring section becomes an empty default, and a null ActiveMqs list is treated
        // as empty in GetDataAsync and Reload.
        _monitoringConfig = options.Value.Monitoring ?? new Gallerel.Agent.MessageQueue.Settings.Monitoring();
        _timeProvider = timeProvider;
        _tracker = tracker;
    }

    /// <summary>
    /// Returns false only when the outer catch fires. A failure inside one broker is reported in
    /// that broker's result, and the loop continues with the next broker.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        bool operationSuccessful = true;
        ICycleSession<ActiveMqResourceKey>? session = null;

        try
        {
            var now = _timeProvider.GetUtcNow();
            // The cycle start time is the base for every stored timestamp, so time spent inside
            // the cycle does not push the next run later.
            DateTime cycleNowUtc = now.UtcDateTime;
            List<ActiveMqBroker> brokers = [.. (_monitoringConfig.ActiveMqs ?? []).Where(b => b.Enabled)];
            var monitorInterval = _monitoringConfig.IntervalInSeconds;

            // If NewCycle throws, session stays null and the finally block skips missing-resource
            // processing.
            session = _tracker.NewCycle(brokers, b => b.BrokerId);

            foreach (var broker in brokers)
            {
                if (stoppingToken.IsCancellationRequested)
                {
                    // Breaking out still runs the outer finally, so initial markers or
                    // missing-resource processing still happen.
                    break;
                }

                // Combines the global IntervalInSeconds with the broker's own setting; the result
                // is also used as the per-queue interval.
                int brokerInterval = ResourceLifetimeHelper.GetEffectiveInterval(monitorInterval, broker.IntervalInSeconds);

                var brokerLastProcessed =
                    _lastProcessed.GetValueOrDefault(broker.BrokerId, DateTime.MinValue);

                if (_timeProvider.GetUtcNow().UtcDateTime - brokerLastProcessed <
                    TimeSpan.FromSeconds(brokerInterval))
                {
                    // Not yet time for this broker
                    continue;
                }

                // Only brokers that pass the interval check are reported to the session as having
                // run this cycle.
                session.RanThisCycle(broker.BrokerId);


                // Create the broker result
                MonitorUnionType brokerResult = GetBrokerMonitorUnionType(broker, brokerInterval);

                try
                {
                    try
                    {
                        List<ActiveMQQueueDetails> queues = await _connectionService.GetQueuesAsync(broker, stoppingToken);
                        // Replacement names are computed from the full list of names, so each
                        // queue's display name can depend on the other queues present.
                        List<string> actualQueues = [.. queues.Select(q => q.Name)];

                        List<MessageQueueHelper.NameReplacementModel> nameReplacements = _queueHelper.GetNameReplacements(actualQueues);

                        // Track queues that were emitted
                        var foundSpecificQueueNames = new List<string>();
                        // Holds configured specific-queue names that matched a broker queue,
                        // including ones skipped for their interval. GetMissingSpecificQueues uses
                        // this so a skipped queue is not reported as missing.
                        var processedNormalizedNames = new HashSet<string>(ResourceNameComparison.Comparer);

                        foreach (var queue in queues)
                        {
                            if (stoppingToken.IsCancellationRequested)
                            {
                                break;
                            }

                            var (newName, newDescription) = _queueHelper.EnsureUniqueName(nameReplacements, queue.Name);

                            // The match uses the replaced name from EnsureUniqueName, not the raw
                            // broker name, compared through ResourceNameComparison.
                            var specificQueue = broker.SpecificQueues.FirstOrDefault(s =>
                                ResourceNameComparison.AreEqual(s.Name, newName));

                            if (specificQueue != null)
                            {
                                processedNormalizedNames.Add(specificQueue.Name);

                                // Skip queues still within their interval
                                var queueLastProcessed =
                                    _lastProcessed.GetValueOrDefault(specificQueue.ConfigurationId, DateTime.MinValue);

                                // A specific queue keeps its own timestamp, checked against the
                                // broker interval. It can be skipped even when its broker is due,
                                // for example after ResetLastProcessedTimeForConfiguration reset
                                // only the broker.
                                if (_timeProvider.GetUtcNow().UtcDateTime - queueLastProcessed <
                                    TimeSpan.FromSeconds(brokerInterval))
                                {
                                    // The queue still exists, so it stays tracked even when skipped.
                                    MarkResourceAsSeen(new ActiveMqResourceKey(ActiveMqResourceKind.Queue, broker.BrokerId, broker.Name, newName), session);
                                    continue;
                                }
                            }

                            // Each threshold falls back to the broker value separately, so a queue
                            // may override only its warning limit and inherit the rest.
                            int finalWarningLimit = specificQueue?.WarningLimit ?? broker.WarningLimit;
                            int finalErrorLimit = specificQueue?.ErrorLimit ?? broker.ErrorLimit;
                            ActiveMqEvaluationType finalEvaluationType = specificQueue?.EvaluationType ?? broker.EvaluationType;
                            TimeSpan finalWarningTimeSpan = specificQueue?.WarningTimeSpan ?? broker.WarningTimeSpan;
                            TimeSpan finalErrorTimeSpan = specificQueue?.ErrorTimeSpan ?? broker.ErrorTimeSpan;

                            var queueMonitoringType = new ActiveMqQueueMonitoringUnionType
                            {
                                BrokerName = broker.Name,
                                QueueName = newName,
                                Depth = queue.EvaluatedQueueDepth,
                                Description = newDescription,
                                OldestMessageTimestampUtc = queue.MinTimestamp != DateTime.MinValue ? queue.MinTimestamp : null,
                                IntervalInSeconds = brokerInterval,
                                WarningLimit = finalWarningLimit,
                                ErrorLimit = finalErrorLimit,
                                WarningTimeSpan = finalWarningTimeSpan,
                                ErrorTimeSpan = finalErrorTimeSpan,
                                EvaluationTypeEnum = finalEvaluationType
                            };

                            // WriteAsync can wait if the channel is bounded and full, and it
                            // throws if stoppingToken is cancelled while waiting.
                            var queueMonitoringUnionType = new MonitorUnionType
                            {
                                Type = SourceType.MonitoringActiveMqQueue,
                                MonitoringActiveMqQueueType = queueMonitoringType
                            }; await writer.WriteAsync(queueMonitoringUnionType, stoppingToken).ConfigureAwait(false);

                            // Update last processed timestamp for specific queues
                            if (specificQueue?.ConfigurationId != null)
                            {
                                // Only configured queues get a per-queue timestamp; other queues
                                // are emitted whenever their broker runs.
                                _lastProcessed[specificQueue.ConfigurationId] = cycleNowUtc - LastProcessedGrace;
                            }

                            MarkResourceAsSeen(new ActiveMqResourceKey(ActiveMqResourceKind.Queue, broker.BrokerId, broker.Name, newName), session);
                            // Every emitted name is added here, whether or not the queue has a
                            // specific configuration.
                            foundSpecificQueueNames.Add(newName);
                        }

                        // Check for specific queues that were not found
                        var missingSpecificQueues = GetMissingSpecificQueues(broker, foundSpecificQueueNames, brokerInterval, processedNormalizedNames);

                        foreach (var missingQueueUnionType in missingSpecificQueues)
                        {
                            await writer.WriteAsync(missingQueueUnionType, stoppingToken).ConfigureAwait(false);

                            // Missing configured queues are still marked seen, so they stay
                            // tracked and do not get a deletion event.
                            MarkResourceAsSeen(new ActiveMqResourceKey(ActiveMqResourceKind.Queue, broker.BrokerId, broker.Name, missingQueueUnionType.MonitoringActiveMqQueueType.QueueName), session);
                        }

                        // Set only after the broker was read fully. On failure the timestamp stays
                        // unchanged, so the broker is retried on the next cycle.
                        _lastProcessed[broker.BrokerId] = cycleNowUtc - LastProcessedGrace;
                        brokerResult.MonitoringActiveMqBrokerType.IsAvailable = true;
                    }
                    catch (Exception ex)
                    {
                        // Any queues written before the exception remain in the channel; only the
                        // broker result reports the failure.
                        _logger.LogError(ex, "The system is unable to connect with the ActiveMQ server: {Broker}", broker.Name);

                        // Broker is unavailable - mark error
                        brokerResult.MonitoringActiveMqBrokerType.LogText = ex.Message;

                        // When an inner exception exists, its type name and message replace the
                        // outer message, for example "SocketException: Connection refused".
                        if (ex.InnerException != null)
                        {
                            var exceptionType = ex.InnerException.GetType();
                            brokerResult.MonitoringActiveMqBrokerType.LogText =
                                $"{exceptionType.Name}: {ex.InnerException.Message}";
                        }

                        brokerResult.MonitoringActiveMqBrokerType.IsAvailable = false;
                    }
                }
                finally
                {
                    // Always emit a broker result (available or not) and mark broker as seen
                    await writer.WriteAsync(brokerResult, stoppingToken).ConfigureAwait(false);

                    // The broker key uses the broker name as its resource name, which
                    // EmitDeletionEvent later copies into QueueName.
                    MarkResourceAsSeen(new ActiveMqResourceKey(ActiveMqResourceKind.Broker, broker.BrokerId, broker.Name, broker.Name), session);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "ActiveMQ data collection failure");
            operationSuccessful = false;
        }
        finally
        {
            // At the end of the first collection cycle, emit special messages to signal initial collection complete
            if (!_initialCollectionComplete)
            {
                // The flag is set before the marker writes, so a failed write does not cause the
                // markers to be sent again.
                _initialCollectionComplete = true;

                // Emit special ActiveMQ Queue message
                var specialQueueMessage = new MonitorUnionType
                {
                    Type = SourceType.MonitoringActiveMqQueue,
                    MonitoringActiveMqQueueType = new ActiveMqQueueMonitoringUnionType
                    {
                        InitialCollectionComplete = true
                    }
                }; await writer.WriteAsync(specialQueueMessage, stoppingToken).ConfigureAwait(false);

                // Emit special ActiveMQ Broker message
                var specialBrokerMessage = new MonitorUnionType
                {
                    Type = SourceType.MonitoringActiveMqBroker,
                    MonitoringActiveMqBrokerType = new ActiveMqBrokerMonitoringUnionType
                    {
                        InitialCollectionComplete = true
                    }
                }; await writer.WriteAsync(specialBrokerMessage, stoppingToken).ConfigureAwait(false);

                _logger.LogInformation($"Initial collection cycle for {nameof(ActiveMqMonitorDataCollector)} completed.");
            }
            else if (session != null)
            {
                // Second and subsequent cycles: help resources that were NOT seen this cycle
                // through their missing-window into deletion. Resources that ARE seen do nothing.
                await _tracker.ProcessMissingResourcesAsync(
                    session,
                    (key, ct) => EmitDeletionEvent(key, writer, ct),
                    stoppingToken);
            }
        }

        return operationSuccessful;
    }

    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // ToDictionary throws on duplicate BrokerIds among enabled brokers. That happens before
        // _monitoringConfig is replaced, so the old configuration stays active.
        List<ActiveMqBroker> newBrokers = [.. (settings.Monitoring?.ActiveMqs ?? []).Where(b => b.Enabled)];
        var newBrokerById = newBrokers.ToDictionary(b => b.BrokerId);

        // Respond to tracked resources whose broker is gone or renamed.
        foreach (var key in _tracker.TrackedKeys)
        {
            if (!newBrokerById.TryGetValue(key.BrokerId, out var matchedBroker))
            {
                _tracker.ForceExpire(key);
                _logger.LogInformation(
                    "ActiveMQ broker {BrokerId} removed or disabled — force-expired tracked resource {Key} for next-cycle deletion",
                    key.BrokerId, key);
                continue;
            }

            // Keys carry the broker name, so after a rename later cycles create keys under the new
            // name, and the old-name keys are expired here.
            if (!string.Equals(key.BrokerName, matchedBroker.Name, StringComparison.Ordinal))
            {
                _tracker.ForceExpire(key);
                _logger.LogInformation(
                    "ActiveMQ broker renamed from '{OldName}' to '{NewName}' — old tracked resource {Key} force-expired for next-cycle deletion",
                    key.BrokerName, matchedBroker.Name, key);
            }
        }

        // Swapped last; _lastProcessed entries are kept, so surviving brokers keep their schedule.
        _monitoringConfig = settings.Monitoring ?? new Gallerel.Agent.MessageQueue.Settings.Monitoring();
    }



    public void ResetLastProcessedTimeForConfiguration(Guid id)
    {
        // MinValue makes the id due again: the next check sees an elapsed time far above any
        // interval.
        _lastProcessed[id] = DateTime.MinValue;
    }


    private MonitorUnionType GetBrokerMonitorUnionType(ActiveMqBroker broker, int brokerInterval)
    {
        // IsAvailable starts as null and becomes true or false once the broker call finishes. The
        // broker name is repeated as QueueName.
        var brokerMonitoringType = new ActiveMqBrokerMonitoringUnionType
        {
            BrokerName = broker.Name,
            QueueName = broker.Name,
            IsAvailable = null
        };

        return new MonitorUnionType
        {
            Type = SourceType.MonitoringActiveMqBroker,
            MonitoringActiveMqBrokerType = brokerMonitoringType
        };
    }

    /// <summary>
    /// Builds a depth-zero result with IsMissing set for each configured queue that the broker did
    /// not return. The result carries the queue's ConfigurationId as SourceConfigId.
    /// </summary>
    private static List<MonitorUnionType> GetMissingSpecificQueues(ActiveMqBroker broker,
        List<string> queues, int brokerInterval, HashSet<string> foundSpecificQueueNames)
    {
        try
        {
            var missingQueues = new List<MonitorUnionType>();

            foreach (var specificQueue in broker.SpecificQueues)
            {
                // Both lookups are needed: the set holds matched configured names and the list
                // holds emitted replaced names.
                if (!foundSpecificQueueNames.Contains(specificQueue.Name) && !queues.Any(queue => ResourceNameComparison.AreEqual(queue, specificQueue.Name)))
                {
                    // Queue was not found on the broker, create a result with depth=0
                    var queueMonitoringType = new ActiveMqQueueMonitoringUnionType
                    {
                        BrokerName = broker.Name,
                        QueueName = specificQueue.Name,
                        Depth = 0,
                        OldestMessageTimestampUtc = null,
                        IntervalInSeconds = brokerInterval,
                        WarningLimit = specificQueue.WarningLimit ?? broker.WarningLimit,
                        ErrorLimit = specificQueue.ErrorLimit ?? broker.ErrorLimit,
                        WarningTimeSpan = specificQueue.WarningTimeSpan ?? broker.WarningTimeSpan,
                        ErrorTimeSpan = specificQueue.ErrorTimeSpan ?? broker.ErrorTimeSpan,
                        EvaluationTypeEnum = specificQueue.EvaluationType,
                        IsMissing = true
                    };

                    var result = new MonitorUnionType
                    {
                        MonitoringActiveMqQueueType = queueMonitoringType,
                        Type = SourceType.MonitoringActiveMqQueue,
                        SourceConfigId = specificQueue.ConfigurationId
                    };

                    missingQueues.Add(result);
                }
            }
            return missingQueues;
        }
        catch (Exception)
        {
            throw;
        }
    }





    private static void MarkResourceAsSeen(ActiveMqResourceKey key, ICycleSession<ActiveMqResourceKey> session)
        => session.MarkResourceAsSeen(key, key.BrokerId);

    private async Task EmitDeletionEvent(ActiveMqResourceKey key, ChannelWriter<MonitorUnionType> writer, CancellationToken ct)
    {
        _logger.LogInformation("ActiveMQ: Sending deletion message for '{Key}'", key);

        // Builds a message of the same shape as a normal result, with only the names and Delete
        // filled in; an unknown kind throws ArgumentOutOfRangeException.
        MonitorUnionType deletion = key.Kind switch
        {
            ActiveMqResourceKind.Broker => new MonitorUnionType
            {
                Type = SourceType.MonitoringActiveMqBroker,
                MonitoringActiveMqBrokerType = new ActiveMqBrokerMonitoringUnionType
                {
                    BrokerName = key.BrokerName,
                    QueueName = key.ResourceName,
                    Delete = true
                }
            },
            ActiveMqResourceKind.Queue => new MonitorUnionType
            {
                Type = SourceType.MonitoringActiveMqQueue,
                MonitoringActiveMqQueueType = new ActiveMqQueueMonitoringUnionType
                {
                    BrokerName = key.BrokerName,
                    QueueName = key.ResourceName,
                    Delete = true
                }
            },
            _ => throw new ArgumentOutOfRangeException(nameof(key), key.Kind, "Unknown ActiveMQ resource kind"),
        };

        await writer.WriteAsync(deletion, ct);
    }
}
