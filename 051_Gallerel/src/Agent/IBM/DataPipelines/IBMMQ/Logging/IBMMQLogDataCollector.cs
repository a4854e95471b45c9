using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading.Channels;

using IBM.WMQ;

using Microsoft.Extensions.Options;

using Gallerel.Agent.IBM.Abstractions;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Models;
using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Agent.IBM.Services.Connection;
using Gallerel.Agent.IBM.Settings;
using Gallerel.Agent.IBM.Telemetry;
using Gallerel.Libraries.Agent.Abstractions;

using QueueManager = Gallerel.Agent.IBM.Models.Settings.QueueManager;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging;

/// <summary>
///     Data collector for reading messages from IBM MQ queues and publishing to channel.
///     Implements <see langword="IDataCollector{T}" /> pattern for standardized data collection.
///     Uses pooled connections for queue manager connectivity.
/// </summary>
/// <remarks>
///     <para>
///         <strong>Layer 2 - Pipeline Input:</strong> Polls IBM MQ queues, reads messages, enriches with metadata,
///         and writes to unbounded Channel.
///     </para>
///     <para>
///         <strong>Source Type:</strong> Logging log sources use log source queues (configured per log source, not shared endpoints).
///     </para>
///     <para>
///         <strong>Polling Strategy:</strong> GetDataAsync() called by background service at configured reload interval.
///         Each log source is polled at its own PollingInterval. Messages are read until the queue is empty or the
///         configured interval has elapsed.
///     </para>
///     <para>
///         <strong> Connection Pooling:</strong> Uses IBMMQConnectionService for connection pooling and reuse.
///         Connections are maintained in the pool and reused across log source polling cycles.
///     </para>
/// </remarks>
public class IBMMQLogDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>
{
    private readonly IBMMQConnectionService _connectionService;
    private readonly ISequenceNumberGeneratorService _sequenceNumberGenerator;

    // Connection scope hashes for change detection — compares dedicated connection's computed scope
    // hash against log source config hash on each poll cycle.
    private readonly ConcurrentDictionary<Guid, string> _sourceConnectionHashes = new();

    private Settings.Logging _loggingConfig;
    private readonly ILogger<IBMMQLogDataCollector> _logger;

    private readonly LoggingPipelineMetrics _metrics;

    /// <summary>
    /// Keyed by ConfigurationId; a missing entry means the source is polled on its next cycle
    /// regardless of its PollingInterval.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, DateTime> _lastPolledTime = new();

    /// <summary>
    ///     Initializes a new instance of the <see cref="IBMMQLogDataCollector" /> class.
    /// </summary>
    /// <param name="logger">Logger instance for logging operations.</param>
    /// <param name="options">Agent settings containing Logging configuration.</param>
    /// <param name="connectionService">IBM MQ connection service for connection pooling and managed connections.</param>
    /// <param name="sequenceNumberGenerator">Custom sequence number generator service for gap-free message ordering.</param>
    /// <param name="metrics">Logging pipeline metrics for OpenTelemetry instrumentation.</param>
    public IBMMQLogDataCollector(
        ILogger<IBMMQLogDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        IBMMQConnectionService connectionService,
        ISequenceNumberGeneratorService sequenceNumberGenerator,
        LoggingPipelineMetrics metrics)
    {
        _logger = logger;
        _connectionService = connectionService;
        _sequenceNumberGenerator = sequenceNumberGenerator;
        _metrics = metrics;

        _loggingConfig = options.Value.Logging;
    }

    /// <inheritdoc />
    public async Task<bool> GetDataAsync(
        ChannelWriter<LogUnionType> writer,
        CancellationToken ct)
    {
        try
        {
            // Only enabled sources count; a null Logging section or source list yields an empty
            // list, which still runs reconciliation so every tracked connection is released.
            var enabledSources = (_loggingConfig?.LogSources?.Where(ls => ls.Enabled) ?? Enumerable.Empty<LogSource>()).ToList();

            // Reconcile dedicated connections: release stale ones for removed, disabled,
            // or reconfigured log sources so updated credentials/TLS settings take effect.
            ReconcileDedicatedConnections(enabledSources!);

            if (enabledSources.Count == 0)
            {
                _logger.LogDebug("No IBM MQ log sources configured or enabled");
                return false;
            }

            // Collect from all log sources in parallel
            var collectionTasks = enabledSources.Select(logSource =>
                Task.Run(() => CollectFromLogSourceAsync(writer, logSource, ct), ct));

            await Task.WhenAll(collectionTasks).ConfigureAwait(false);

            return true;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            _logger.LogDebug("IBM MQ log collection canceled during shutdown");
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Unexpected error orchestrating IBM MQ log data collection pipeline");
            return false;
        }
    }

    /// <inheritdoc />
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        _logger.LogInformation("Reloading IBM MQ logging configuration");
        // The swap is a single reference assignment; a cycle already running keeps reading the
        // sources it captured, though the read loop picks up the new IntervalInSeconds.
        _loggingConfig = settings.Logging;
    }

    /// <summary>
    ///     Releases dedicated connections for log sources that have been removed, disabled,
    ///     or reconfigured since the last poll cycle. This ensures Gallerel configuration
    ///     changes (new credentials, TLS cipher changes) take effect on the next poll cycle.
    /// </summary>
    /// <param name="enabledSources">Currently enabled log sources from configuration.</param>
    private void ReconcileDedicatedConnections(List<LogSource> enabledSources)
    {
        // Build a map of log source ID → computed scope hash for current config
        var currentConfigHashes = enabledSources
            .GroupBy(ls => ls.ConfigurationId)
            .ToDictionary(g => g.Key, g => ComputeConnectionHash(g.First()));

        // Find log sources that were tracked but are no longer in the enabled set or config changed
        foreach (var (logSourceId, trackedHash) in _sourceConnectionHashes.ToArray())
        {
            var sourceStillValid = currentConfigHashes.TryGetValue(logSourceId, out var currentHash)
                                   && currentHash == trackedHash;

            // A removed, disabled or rehashed source loses its connection and its last-poll time,
            // so a reconfigured source is polled at once with a fresh connection.
            if (!sourceStillValid)
            {
                _connectionService.ClearConnectionByScope(logSourceId.ToString());
                _sourceConnectionHashes.TryRemove(logSourceId, out _);
                _lastPolledTime.TryRemove(logSourceId, out _);

                _logger.LogDebug(
                    "Released dedicated connection for log source {Id} (removed, disabled, or reconfigured)",
                    logSourceId);
            }
        }

        // Persist current config hashes for next reconciliation cycle
        foreach (var (logSourceId, configHash) in currentConfigHashes)
            _sourceConnectionHashes[logSourceId] = configHash;
    }

    /// <summary>
    ///     Computes the configuration hash for a given log source's connection settings.
    /// </summary>
    /// <param name="logSource">Log source configuration to hash.</param>
    /// <returns>Configuration hash of the connection properties.</returns>
    private static string ComputeConnectionHash(LogSource logSource)
    {
        var queueManager = CreateQueueManagerConfig(logSource);
        return IBMMQConnectionService.ComputeConfigurationHash(queueManager);
    }

    /// <summary>
    ///     Resets the last processed time for a specific configuration.
    ///     Called by the logging management controller after MQ queue purge to ensure
    ///     the next collection cycle processes the log source immediately.
    /// </summary>
    /// <param name="Id">The configuration ID of the log source to reset.</param>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Removing the entry makes the next cycle treat the source as never polled.
        if (_lastPolledTime.TryRemove(Id, out _))
            _logger.LogDebug(
                "Reset last polled time for ConfigurationId {Id}",
                Id);
    }

    /// <summary>
    /// Polls one log source at most once per PollingInterval seconds, then drains its queue for up
    /// to the global IntervalInSeconds. Failures are logged here and never propagate, so one bad
    /// source cannot fail the whole collection cycle.
    /// </summary>
    private async Task CollectFromLogSourceAsync(
        ChannelWriter<LogUnionType> writer,
        LogSource logSource,
        CancellationToken ct)
    {
        var currentTime = DateTime.UtcNow;
        // DateTime.MinValue marks a source never polled, or one whose entry was removed by
        // reconciliation or by ResetLastProcessedTimeForConfiguration.
        var lastProcessed = _lastPolledTime.GetOrAdd(logSource.ConfigurationId, DateTime.MinValue);
        var timeSinceLastPoll = (currentTime - lastProcessed).TotalSeconds;

        // Example: PollingInterval 60 with the last poll 45 seconds ago gives a skip with 15
        // seconds remaining.
        if (lastProcessed != DateTime.MinValue && timeSinceLastPoll < logSource.PollingInterval)
        {
            _logger.LogDebug(
                "Skipping log source '{LogSource}' - next poll in {SecondsRemaining:F0}s (interval: {Interval}s)",
                logSource.Name,
                logSource.PollingInterval - timeSinceLastPoll,
                logSource.PollingInterval);
            return;
        }

        // The timestamp is recorded before connecting, so a failed connect or a missing bad
        // message queue still waits a full interval before the next attempt.
        _lastPolledTime[logSource.ConfigurationId] = currentTime;

        // Validate that bad message queue is configured before collecting messages
        if (string.IsNullOrWhiteSpace(logSource.BadMessages?.QueueName))
        {
            _logger.LogError(
                "Log source '{LogSource}' has no bad message queue configured (BadMessages.QueueName is empty). " +
                "Skipping this log source to prevent message loss. Configure a bad message queue before enabling.",
                logSource.Name);
            return;
        }

        MQQueue? queue = null;
        MQQueueManager? queueManager = null;

        try
        {
            // Get or create managed connection for this log source.
            // Each log source gets its own dedicated connection to prevent MQRC_CONNECTION_BROKEN
            // cascades from contaminating rivals on the same Queue Manager.
            var queueManagerConfig = CreateQueueManagerConfig(logSource);

            // Reliability: dedicated connection per log source
            queueManager = await _connectionService.ConnectAsync(
                queueManagerConfig,
                ct,
                logSource.ConfigurationId.ToString()).ConfigureAwait(false);

            // Open queue for receiving messages.
            var openOptions = MQC.MQOO_FAIL_IF_QUIESCING
                              | MQC.MQOO_INPUT_AS_Q_DEF;
            queue = queueManager.AccessQueue(logSource.Queue, openOptions);

            _logger.LogDebug(
                "Opened queue '{Queue}' on manager '{Manager}' for log source '{LogSource}'",
                logSource.Queue,
                logSource.Manager,
                logSource.Name);

            // Read messages until the queue is empty or the polling interval has elapsed —
            // remaining messages will be picked up on the next cycle.
            var messageCount = 0;
            var sw = Stopwatch.StartNew();
            // The read loop is capped at the same interval the background service polls at, so one
            // drain pass cannot run far past a cycle; with IntervalInSeconds 30, reading stops
            // after about 30 seconds even if messages remain.
            var stopAfter = TimeSpan.FromSeconds(_loggingConfig!.IntervalInSeconds);

            while (!ct.IsCancellationRequested && sw.Elapsed < stopAfter)
            {
                // Create message and get options for getting the next message
                var mqMessage = new MQMessage();
                // A new options object per Get keeps per-call state set by the client on one read
                // from carrying into the next.
                var getMessageOptions = new MQGetMessageOptions
                {
                    // Options:
                    // MQGMO_WAIT: Wait up to WaitInterval for a message (returns 2033 when queue is empty)
                    // MQGMO_SYNCPOINT: Get the message under syncpoint
                    // MQGMO_FAIL_IF_QUIESCING: Fail if the queue manager is quiescing
                    Options = MQC.MQGMO_WAIT | MQC.MQGMO_SYNCPOINT | MQC.MQGMO_FAIL_IF_QUIESCING,

                    // Sets the wait interval to 100 milliseconds.
                    WaitInterval = 100
                };

                try
                {
                    // Messages are taken under syncpoint and this method never commits, so whether
                    // a message leaves the queue depends on whoever receives the MQMessage and
                    // QueueManager attached below.
                    queue.Get(mqMessage, getMessageOptions);
                    messageCount++;

                    // Extract message body as string
                    var messageBody = ExtractMessageBody(mqMessage);
                    // Example: a message id of bytes 0x41,0x42 becomes "4142".
                    var messageIdHex = BitConverter.ToString(mqMessage.MessageId).Replace("-", "");

                    _logger.LogDebug(
                        "Read message {MessageId} from queue '{Queue}' ({Bytes} bytes)",
                        messageIdHex,
                        logSource.Queue,
                        messageBody.Length);

                    // Safely extract PutDateTime which may be invalid year in corrupted messages
                    DateTimeOffset? putDateTime = null;
                    try
                    {
                        var dtVal = mqMessage.PutDateTime;
                        // A default PutDateTime is treated as absent rather than as year 1; the
                        // value is taken as UTC.
                        putDateTime = dtVal != default
                            ? new DateTimeOffset(DateTime.SpecifyKind(dtVal, DateTimeKind.Utc))
                            : null;
                    }
                    catch
                    {
                        // DateTime parsing failed (invalid year in MQ header) — leave as null
                    }

                    // Get sequence number from the service - it handles gap detection and backfilling
                    // GetNext() is called immediately for each message to assign a sequence ID right away
                    var sequenceId = _sequenceNumberGenerator.GetNext();

                    var unionType = new LogUnionType
                    {
                        Type = SourceType.LoggingIBMMQ,
                        SourceConfigId = logSource.ConfigurationId,
                        EventNumber = sequenceId,
                        IBMMQLoggingType = new IBMMQLoggingUnionType
                        {
                            LogSourceName = logSource.Name,
                            MessageId = messageIdHex,
                            RawMessage = messageBody,
                            PutDateTime = putDateTime,
                            MQMessage = mqMessage,
                            LogSourceConfig = logSource,
                            QueueManager = queueManager,
                            EventNumber = sequenceId
                        }
                    };

                    // Use ConfigureAwait(false) to prevent deadlocks when reading from queue managers
                    await writer.WriteAsync(unionType, ct).ConfigureAwait(false);
                }
                catch (MQException mqEx) when (mqEx.ReasonCode == 2033) // No more messages
                {
                    _logger.LogDebug(
                        "No more messages in queue '{Queue}'. Collected {Count} messages",
                        logSource.Queue,
                        messageCount);
                    break;
                }
            }

            _logger.LogInformation(
                "Collected {Count} messages from log source '{LogSource}' (queue: '{Queue}')",
                messageCount,
                logSource.Name,
                logSource.Queue);

            if (messageCount > 0)
            {
                _metrics.RecordMessagesRead(messageCount, logSource.Name);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            _logger.LogDebug(
                "Collection canceled for log source '{LogSource}' during shutdown",
                logSource.Name);
        }
        catch (MQException mqEx)
        {
            LogMQError(mqEx, logSource);

            // Invalidate cached pooled connection on recoverable MQ connection errors
            var queueManagerConfig = CreateQueueManagerConfig(logSource);
            _connectionService.InvalidatePooledConnectionIfNeeded(
                queueManagerConfig,
                mqEx,
                logSource.ConfigurationId.ToString());
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Error collecting from log source '{LogSource}' (queue: '{Queue}')",
                logSource.Name,
                logSource.Queue);
        }
        finally
        {
            // DO NOT close queueManager here — it's a pooled connection managed by IBMMQConnectionService.
            // The queue must be closed, but the Queue Manager connection is returned to the pool for reuse.

            try
            {
                queue?.Close();
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Error closing queue '{Queue}'", logSource.Queue);
            }
        }
    }

    /// <summary>
    /// The body is always decoded as UTF-8 regardless of the message's declared character set;
    /// bytes that are not valid UTF-8 become replacement characters.
    /// </summary>
    private static string ExtractMessageBody(MQMessage message)
    {
        var bytes = new byte[message.MessageLength];
        message.ReadFully(ref bytes);
        return System.Text.Encoding.UTF8.GetString(bytes);
    }

    private void LogMQError(MQException mqEx, LogSource logSource)
    {
        switch (mqEx.ReasonCode)
        {
            case 2035: // MQRC_NOT_AUTHORIZED
                _logger.LogError(
                    "Authentication failed (2035) for log source '{LogSource}'. " +
                    "Manager: '{Manager}', Queue: '{Queue}', User: '{User}'",
                    logSource.Name,
                    logSource.Manager,
                    logSource.Queue,
                    logSource.Username);
                break;

            case 2009: // MQRC_CONNECTION_BROKEN
                _logger.LogError(
                    "Connection broken (2009) for log source '{LogSource}'. " +
                    "Manager: '{Manager}', Server: '{Server}:{Port}'",
                    logSource.Name,
                    logSource.Manager,
                    logSource.Server,
                    logSource.Port);
                break;

            case 2085: // MQRC_UNKNOWN_OBJECT_NAME
                _logger.LogError(
                    "Queue not found (2085) for log source '{LogSource}'. " +
                    "Queue: '{Queue}', Manager: '{Manager}'",
                    logSource.Name,
                    logSource.Queue,
                    logSource.Manager);
                break;

            default:
                _logger.LogError(
                    mqEx,
                    "MQ error ({ReasonCode}) for log source '{LogSource}'. " +
                    "Manager: '{Manager}', Queue: '{Queue}'",
                    mqEx.ReasonCode,
                    logSource.Name,
                    logSource.Manager,
                    logSource.Queue);
                break;
        }
    }

    /// <summary>
    ///     Creates a Queue Manager configuration from log source properties.
    /// </summary>
    /// <param name="logSource">Log source configuration.</param>
    /// <returns>Queue Manager configuration object.</returns>
    private static QueueManager CreateQueueManagerConfig(LogSource logSource)
    {
        // The same fields feed both the connection and its configuration hash, so any change here,
        // including credentials or TLS settings, releases the dedicated connection.
        return new QueueManager
        {
            Name = logSource.Name,
            Server = logSource.Server,
            Manager = logSource.Manager,
            Port = logSource.Port,
            Channel = logSource.Channel,
            AuthenticationEnabled = logSource.AuthenticationEnabled,
            Username = logSource.Username,
            Password = logSource.Password,
            UseSSL = logSource.UseSSL,
            SSLCipherSpec = logSource.SSLCipherSpec,
            SSLKeyRepository = logSource.SSLKeyRepository,
            Enabled = logSource.Enabled
        };
    }
}
