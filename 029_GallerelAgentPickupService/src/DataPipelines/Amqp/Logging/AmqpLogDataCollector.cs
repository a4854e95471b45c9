/*
 * Keeps one NMS connection, session and consumer per enabled AMQP configuration, keyed by
 * ConfigurationId, and turns incoming text messages into LogUnionType entries that it writes to
 * the pipeline channel. The constructor builds the clients, but listeners are attached only once
 * GetDataAsync supplies the channel writer, so no callback runs before there is somewhere to
 * write. Each listener stamps its client's last-received time. A background periodic watcher reads
 * that time and recovers sessions that stay quiet for the idle threshold. Reload runs under a
 * semaphore and uses hashes of the whole enabled set and of each broker configuration to stop,
 * keep or recreate clients. Dispose cancels the shared token before closing everything.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.Agents.Amqp.Models;
using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Models;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;

using NMS = Apache.NMS;

namespace Gallerel.Agent.PickupService.DataPipelines.Amqp.Logging;

public class AmqpLogDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>, IDisposable
{
    private readonly ILogger<AmqpLogDataCollector> _logger;
    /// <summary>
    /// Read only in the constructor to seed the enabled list; Reload works from the settings passed
    /// to it instead.
    /// </summary>
    private Settings.Logging _loggingConfig;
    private readonly ILogApiService _logApiService;
    private readonly ISequenceNumberGeneratorService _sequenceNumberGenerator;
    // Dependency injection field for settings hash service
    private readonly ISettingsHashService _settingsHashService;

    /// <summary>
    ///     Writer for channel - set by GetDataAsync when it's called for the first time.
    /// </summary>
    private ChannelWriter<LogUnionType> _writer = null!;

    /// <summary>
    ///     Hosting stopping signal - used to prevent callbacks from running during shutdown.
    /// </summary>
    private CancellationToken _hostStopping = default;

    /// <summary>
    /// Snapshot taken in the constructor and used for the initial clients and hashes.
    /// </summary>
    private ImmutableList<AMQPConfiguration> _enabledAmqpConfigs;
    /// <summary>
    /// Starts equal to the enabled snapshot and is replaced on every effective Reload. It is the
    /// list that AttachListeners walks.
    /// </summary>
    private ImmutableList<AMQPConfiguration> _configs;

    /// <summary>
    ///     Representation of source name.
    /// </summary>
    public string SourceName => "AMQP";

    // Cancellation and timers
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Serves both as the PeriodicTimer period and as the quiet time before recovery. A client
    /// stamped 100 s before a tick is not idle at that tick and is only recovered at the next one,
    /// so recovery can come up to about 240 s after the last message.
    /// </summary>
    private readonly TimeSpan _idleThreshold = TimeSpan.FromSeconds(120);
    /// <summary>
    /// Lets only one Reload run at a time, so overlapping settings changes cannot stop and create
    /// the same client concurrently.
    /// </summary>
    private readonly SemaphoreSlim _reloadLock = new(1, 1);

    // Per-config client state for lifecycle control
    private sealed class AmqpClientState : IDisposable
    {
        public required NMS.IConnection Connection { get; init; }
        public required NMS.ISession ConsumerSession { get; init; }
        public required NMS.IMessageConsumer Consumer { get; init; }
        public NMS.MessageListener? ActiveListener { get; set; }
        /// <summary>
        /// Starts at creation time, so a new client gets a full idle period before its first
        /// recovery. The listener writes it and the idle watcher reads it, without a lock.
        /// </summary>
        public DateTime LastReceivedUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Detaches the listener before closing so no callback runs during teardown, then closes
        /// the consumer, session and connection, innermost first. Any close error is dropped, so
        /// this never throws to StopClient or DisposeAllClients.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (ActiveListener is not null)
                {
                    Consumer.Listener -= ActiveListener; // remove callback first
                    ActiveListener = null;
                }
                try { Consumer.Close(); } catch { /* swallow any cleanup errors */ }
                try { ConsumerSession.Close(); } catch { /* swallow any cleanup errors */ }
                Connection.Close();
            }
            catch { /* swallow any cleanup errors */ }
        }
    }

    /// <summary>
    /// Live clients by ConfigurationId. A configuration whose creation failed has no entry here,
    /// and AttachListeners and the idle watcher simply skip it.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, AmqpClientState> _clients = new();
    /// <summary>
    /// Per-configuration broker hash, used by Reload to decide whether an existing client must be
    /// recreated.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, string> _configHashes = new();

    /// <summary>
    ///     Store previous hash to avoid unnecessary refresh's, if configuration in hashed string is same as current
    ///     and previous, just do nothing.
    /// </summary>
    private string _prevHash;

    private readonly Task _idleWatcherTask; // background idle watcher

    /// <summary>
    ///     Class constructor with log API access and configuration of agent.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="options"></param>
    /// <param name="logApiService"></param>
    /// <param name="sequenceNumberGenerator"></param>
    /// <param name="settingsHashService"></param>
    public AmqpLogDataCollector(
        ILogger<AmqpLogDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        ILogApiService logApiService,
        ISequenceNumberGeneratorService sequenceNumberGenerator,
        ISettingsHashService settingsHashService)
    {
        _logger = logger;
        _loggingConfig = options.Value.Logging;
        _logApiService = logApiService;
        _sequenceNumberGenerator = sequenceNumberGenerator;
        // Store injected dependencies for settings hash calculation
        _settingsHashService = settingsHashService;

        _enabledAmqpConfigs = _loggingConfig.Amqps.Where(c => c.Enabled)
            .ToImmutableList();

        _configs = _enabledAmqpConfigs;

        // Compute initial configuration hash
        _prevHash = _settingsHashService.ComputeHash(_enabledAmqpConfigs);

        _logger.LogDebug(
            "AmqpLogDataCollector initialized with {ConfigCount} configurations, hash: {Hash}",
            _configs.Count,
            _prevHash);

        // Create one client per enabled config
        InitializeClients(_enabledAmqpConfigs);

        // Precompute config hashes (broker-level)
        foreach (var cfg in _enabledAmqpConfigs)
        {
            _configHashes[cfg.ConfigurationId] = ComputeConfigurationHash(cfg);
        }

        // Start idle watcher
        _idleWatcherTask = Task.Run(() => IdleWatchAsync(_cts.Token));
    }

    /// <summary>
    ///     Called by hosted service to receive messages.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<LogUnionType> writer, CancellationToken stoppingToken)
    {
        _logger.LogDebug(
            "GetDataAsync called for AMQP with {ConfigCount} configurations",
            _configs.Count);

        // Stored on every call so that listener callbacks and DeadLetterAsync stop touching the
        // channel and NMS once the host begins shutting down.
        _hostStopping = stoppingToken;

        // Capture channel writer for callbacks and attach listeners once
        if (Interlocked.CompareExchange(ref _writer, writer, null) == null)
        {
            // CompareExchange returns null only for the first caller that installs a writer, so
            // listeners are attached once even if GetDataAsync is called repeatedly or
            // concurrently. Writers passed in later calls are ignored.
            AttachListeners();
            _logger.LogDebug(
                "AMQP listeners attached for {Count} configurations",
                _configs.Count);
        }

        // Returns false at once; messages arrive through the listeners, not through this call.
        var result = await Task.FromResult(false);
        return result;
    }

    private void InitializeClients(IEnumerable<AMQPConfiguration> configs)
    {
        // Materialized once, so the logged count and the loop see the same sequence.
        var configList = configs.ToList();
        _logger.LogDebug(
            "Initializing {ClientCount} AMQP clients",
            configList.Count);

        foreach (var cfg in configList)
        {
            try
            {
                // A failure for one configuration is logged and does not stop the remaining
                // clients from being created.
                CreateAmqpClient(cfg);
                _logger.LogDebug(
                    "Initialized AMQP client {Id} for queue {Queue}",
                    cfg.ConfigurationId,
                    cfg.Queue);
            }
            catch (Exception initEx)
            {
                _logger.LogError(
                    initEx,
                    "Failed to initialize AMQP client {Id}",
                    cfg.ConfigurationId);
                // Leave client absent; reload logic can retry later
            }
        }
    }

    /// <summary>
    /// Stores the new state under the config id and overwrites any existing entry without closing
    /// it, so Reload calls StopClient before recreating a changed configuration.
    /// </summary>
    private void CreateAmqpClient(AMQPConfiguration cfg)
    {
        _logger.LogDebug(
            "Creating AMQP client for {Id}, queue: {Queue}, DLQ: {DLQ}",
            cfg.ConfigurationId,
            cfg.Queue,
            cfg.DeadLetterQueue);

        var nmsConnectionFactory = AmqpDeadLetter.CreateFactory(cfg.ConnectionString);
        var connection = nmsConnectionFactory.CreateConnection(cfg.Username, cfg.Password);

        try
        {
            // Start connection BEFORE creating session
            connection.Start();

            // With IndividualAcknowledge each message stays unsettled until Acknowledge is called on
            // it. In this class only DeadLetterAsync does that; the text path passes the message on as
            // RawMessage without acknowledging it.
            var consumerSession = connection.CreateSession(NMS.AcknowledgementMode.IndividualAcknowledge);
            var queue = consumerSession.GetQueue(cfg.Queue);
            var consumer = consumerSession.CreateConsumer(queue);

            _clients[cfg.ConfigurationId] = new AmqpClientState
            {
                Connection = connection,
                ConsumerSession = consumerSession,
                Consumer = consumer
            };
        }
        catch
        {
            try { connection.Close(); } catch { /* swallow any cleanup errors */ }
            throw;
        }
    }

    /// <summary>
    ///     Attach the message listener ONCE - only called when channel writer is first available
    /// </summary>
    private void AttachListeners()
    {
        _logger.LogDebug(
            "Attaching listeners for {ConfigCount} AMQP configurations",
            _configs.Count);

        foreach (var cfg in _configs)
        {
            // Configurations whose client failed to initialize have no state and are left without
            // a listener here.
            if (!_clients.TryGetValue(cfg.ConfigurationId, out var state))
            {
                _logger.LogDebug(
                    "No client state found for config {Id}, skipping listener attachment",
                    cfg.ConfigurationId);
                continue;
            }

            AttachListener(cfg, state);
        }
    }

    /// <summary>
    /// Records the delegate in ActiveListener so that Dispose and StopClient can unsubscribe the
    /// exact same instance. An attach failure is only logged and leaves that client without a
    /// listener.
    /// </summary>
    private void AttachListener(AMQPConfiguration cfg, AmqpClientState state)
    {
        try
        {
            var listener = CreateMessageListener(cfg, state);

            state.Consumer.Listener += listener;
            state.ActiveListener = listener;
            _logger.LogDebug(
                "Listener attached for config {Id}",
                cfg.ConfigurationId);
        }
        catch (Exception attachEx)
        {
            _logger.LogError(
                attachEx,
                "Failed to attach listener for {Id}",
                cfg.ConfigurationId);
        }
    }

    private NMS.MessageListener CreateMessageListener(AMQPConfiguration cfg, AmqpClientState state)
    {
        // Each listener closes over its own cfg and state, so messages are tagged with the right
        // configuration and update the right idle timestamp. The shared _cts token lets Dispose
        // stop new writes.
        return ToMessageListener(msg => ProcessMessageAsync(msg, cfg, state, _cts.Token), _logger);
    }

    /// <summary>
    ///     Adapter to expose a ValueTask-based async handler as a synchronous NMS message listener.
    /// </summary>
    private static NMS.MessageListener ToMessageListener(
        Func<NMS.IMessage, ValueTask> asyncHandler,
        ILogger log)
    {
        // NMS invokes listeners synchronously, so the handler's ValueTask is not awaited. A
        // completed one returns at once, and a pending one gets a continuation that only logs a
        // fault. The callback can therefore return before a slow channel write finishes.
        return message =>
        {
            var vt = asyncHandler(message);
            if (vt.IsCompletedSuccessfully)
            {
                return; // fast path, nothing else to do
            }

            vt.AsTask().ContinueWith(t =>
            {
                // Exception is null for tasks that succeeded or were cancelled, so cancellation is
                // not logged. GetBaseException unwraps the AggregateException to the original
                // error.
                var ex = t.Exception;
                if (ex is not null)
                {
                    log.LogError(
                        ex.GetBaseException(),
                        "Unhandled exception in AMQP listener");
                }
            }, TaskScheduler.Default);
        };
    }

    private async ValueTask ProcessMessageAsync(NMS.IMessage message, AMQPConfiguration cfg, AmqpClientState state,
        CancellationToken ct)
    {
        // Mark received for idle watch
        state.LastReceivedUtc = DateTime.UtcNow;

        _logger.LogDebug(
            "Processing AMQP message {MessageId} from config {ConfigId}",
            message.NMSMessageId,
            cfg.ConfigurationId);

        // Don't write if writer is not available or we are stopping
        if (_writer == null || _hostStopping.IsCancellationRequested || ct.IsCancellationRequested)
        {
            // The message is neither written nor acknowledged here.
            _logger.LogDebug(
                "Not taking message {MessageId}: agent stopping or not collecting yet",
                message.NMSMessageId);
            return;
        }

        try
        {
            // Accept only text messages
            if (message is NMS.ITextMessage txt)
            {
                _logger.LogDebug(
                    "Processing text message {MessageId}, size: {Size}",
                    txt.NMSMessageId,
                    txt.Text?.Length ?? 0);

                // A null Text becomes an empty body, and RawMessage keeps the original NMS message
                // alongside the text.
                var amqpMessage = new AmqpMessageType
                {
                    MessageId = txt.NMSMessageId,
                    MessageBody = txt.Text ?? string.Empty,
                    RawMessage = txt
                };
                var log = new LogUnionType
                {
                    Type = SourceType.Amqp,
                    SourceConfigId = cfg.ConfigurationId,
                    EventNumber = _sequenceNumberGenerator.GetNext(),
                    AmqpMessageType = amqpMessage
                };
                // Size counts UTF-16 characters of the body, not bytes, so a 10-character body
                // gives Size 10 whatever its encoding.
                log.Size = amqpMessage.MessageBody.Length;

                // WriteAsync waits while the channel has no room and throws if the channel has
                // been completed. That exception is not a cancellation, so it lands in the general
                // handler and dead-letters the message.
                await _writer.WriteAsync(log, ct);
                _logger.LogDebug(
                    "Message {MessageId} written to channel",
                    txt.NMSMessageId);
            }
            else
            {
                _logger.LogWarning(
                    "Non-text message received (ID={MessageId}) on {Queue}, routing to DLQ",
                    message.NMSMessageId,
                    cfg.Queue);
                await DeadLetterAsync(message, cfg, "Non-text message: only text messages can be logged");
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested || _hostStopping.IsCancellationRequested)
        {
            // Ignore
        }
        catch (Exception ex)
        {
            // Any failure other than a cancellation during stop, including a failed channel write,
            // sends the message to the dead-letter queue with the exception text as the reason. A
            // cancellation with no stop requested also ends up here.
            _logger.LogError(
                ex,
                "Processing failure on queue {Queue}",
                cfg.Queue);
            await DeadLetterAsync(message, cfg, ex.Message);
        }
    }

    /// <summary>
    /// Acknowledges the original message only after AmqpDeadLetter.SendAsync reports success, so a
    /// failed send leaves it unacknowledged. An acknowledge failure is logged, not rethrown.
    /// </summary>
    private async Task DeadLetterAsync(NMS.IMessage message, AMQPConfiguration cfg, string error)
    {
        // Don't operate on NMS resources when stopping
        if (_hostStopping.IsCancellationRequested || _cts.IsCancellationRequested)
        {
            // During shutdown the message is neither forwarded nor acknowledged.
            return;
        }

        var sent = await AmqpDeadLetter.SendAsync(cfg, message, error, _logger);
        if (sent)
        {
            try
            {
                await message.AcknowledgeAsync();
            }
            catch (Exception ackEx)
            {
                _logger.LogError(
                    ackEx,
                    "Failed to acknowledge dead-lettered message {MessageId}",
                    message.NMSMessageId);
            }
        }
    }

    private async Task IdleWatchAsync(CancellationToken ct)
    {
        _logger.LogDebug(
            "AMQP idle watcher started with threshold {Threshold}",
            _idleThreshold);

        using var timer = new PeriodicTimer(_idleThreshold);

        try
        {
            // WaitForNextTickAsync throws OperationCanceledException once ct is cancelled, which
            // ends the loop through the filtered catch below.
            while (await timer.WaitForNextTickAsync(ct))
            {
                var now = DateTime.UtcNow;
                _logger.LogDebug(
                    "Checking {ClientCount} AMQP clients for idle sessions",
                    _clients.Count);

                // ToArray takes a snapshot, so Reload can add or remove clients while the loop
                // runs.
                foreach (var (id, state) in _clients.ToArray())
                {
                    // Example with the 120 s threshold: a client stamped 130 s before the tick is
                    // recovered, and one stamped 100 s before is left alone.
                    if (now - state.LastReceivedUtc >= _idleThreshold)
                    {
                        _logger.LogWarning(
                            "Session idle for {Id}; recovering",
                            id);
                        try
                        {
                            // RecoverAsync restarts delivery from the oldest unacknowledged
                            // message in the session. The timestamp is reset only on success, so a
                            // failing recovery is tried again on every tick.
                            await state.ConsumerSession.RecoverAsync();
                            state.LastReceivedUtc = now; // reset after recovery
                        }
                        catch (Exception recEx)
                        {
                            _logger.LogError(
                                recEx,
                                "Session recovery failed for {Id}",
                                id);
                        }
                    }
                }
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // graceful shutdown
        }
        catch (Exception watchEx)
        {
            // Any other error ends the watcher, and nothing restarts it.
            _logger.LogError(
                watchEx,
                "Idle watcher encountered an error");
        }
    }

    private void DisposeAllClients()
    {
        _logger.LogDebug(
            "Disposing {ClientCount} AMQP clients",
            _clients.Count);

        // Only Dispose calls this; _configHashes is left as it is.
        foreach (var state in _clients.Values)
        {
            state.Dispose();
        }

        _clients.Clear();
    }

    #region IDisposable code

    public void Dispose()
    {
        _logger.LogDebug("Disposing AMQP source service");

        // Cancelling first stops the watcher and makes in-flight handlers skip writes and
        // dead-lettering before the connections close.
        _cts.Cancel();

        try
        {
            // The watcher gets up to 5 s to finish. The clients are closed whether or not it has
            // ended.
            _idleWatcherTask.Wait(TimeSpan.FromSeconds(5));
        }
        catch
        {
            // ignore watcher wait errors during shutdown
        }

        DisposeAllClients();
        _cts.Dispose();

        _logger.LogDebug("AMQP source service disposed");
    }

    #endregion

    /// <summary>
    ///     Called when configuration is reloaded - SAFE OPERATION that only stops NMS, never acknowledges messages
    /// </summary>
    /// <param name="newSettings"></param>
    /// <param name="stoppingToken"></param>
    public async void Reload(AgentSettingsModel newSettings, CancellationToken stoppingToken)
    {
        // Compute hash
        var enabled = newSettings.Logging.Amqps.Where(c => c.Enabled)
            .OrderBy(c => c.ConfigurationId)
            .ToImmutableList();

        // Compute new configuration hash
        var newHash = _settingsHashService.ComputeHash(enabled);

        // The filtered list and its hash are computed before taking the lock. A cancelled wait
        // returns without reconciling.
        try
        {
            await _reloadLock.WaitAsync(stoppingToken);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        try
        {
            _logger.LogDebug(
                "Reload called - comparing hash {NewHash} with {OldHash}",
                newHash, _prevHash);

            // Equal hashes skip everything, including the health check.
            if (newHash == _prevHash)
            {
                _logger.LogDebug("AMQP configuration unchanged, skipping reload");
                return;
            }

            _logger.LogInformation("AMQP settings changed; reconciling clients");
            // _prevHash is updated before the health check and the client work, so the same
            // settings are not processed again on a later call even if a step below throws.
            _prevHash = newHash;

            // Check health status before updating configuration
            _configs = enabled.GetHealthyConfigurationAsync(
                _logApiService,
                _logger,
                SourceName,
                stoppingToken)
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();

            // Stop removed configurations
            var desiredIds = _configs.Select(c => c.ConfigurationId).ToList();
            // Stops every client whose id is not among the configurations returned by
            // GetHealthyConfigurationAsync. The keys are copied before StopClient removes entries
            // from the dictionary.
            foreach (var id in _clients.Keys.Except(desiredIds).ToList())
            {
                StopClient(id);
            }

            // Create or recreate changed clients and attach listener
            foreach (var cfg in _configs)
            {
                // If the broker hash is unchanged, the running client and its listener are kept. A
                // changed configuration is stopped and then recreated. A new configuration has no
                // stored hash and goes straight to creation.
                var newCfgHash = ComputeConfigurationHash(cfg);
                if (_configHashes.TryGetValue(cfg.ConfigurationId, out var oldHash))
                {
                    if (oldHash == newCfgHash && _clients.ContainsKey(cfg.ConfigurationId))
                    {
                        continue; // No change for this queue/broker
                    }

                    StopClient(cfg.ConfigurationId);
                }

                // InitializeClients logs creation failures, so the loop carries on with the next
                // configuration.
                InitializeClients([cfg]);
                _configHashes[cfg.ConfigurationId] = newCfgHash;

                // Attach listener only if we already have a writer
                if (_writer != null && _clients.TryGetValue(cfg.ConfigurationId, out var state))
                {
                    AttachListener(cfg, state);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Reloading the AMQP configurations failed for {ConfigurationIds}",
                string.Join(", ", enabled.Select(c => c.ConfigurationId)));
        }
        finally
        {
            // Released in finally so that a failed reconcile cannot block later reloads.
            _reloadLock.Release();
        }
    }

    private void StopClient(Guid id)
    {
        // Removing from the dictionary first means the watcher and Reload no longer see this
        // client while it is being torn down.
        if (_clients.TryRemove(id, out var state))
        {
            try
            {
                // Remove listener first (prevents further callbacks)
                if (state.ActiveListener is not null)
                {
                    try
                    {
                        state.Consumer.Listener -= state.ActiveListener;
                    }
                    catch
                    {
                        /* ignore */
                    }

                    state.ActiveListener = null;
                }

                try
                {
                    state.Dispose();
                }
                catch (Exception cex)
                {
                    _logger.LogDebug(cex, "Error disposing AMQP client for {Id}", id);
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug(
                    ex,
                    "Error stopping AMQP client {Id}",
                    id);
                // ignore stop errors for removed config
            }
        }

        try
        {
            // Runs even when no client existed, so the next Reload treats the configuration as new
            // and creates it.
            _configHashes.TryRemove(id, out _);
        }
        catch (Exception hex)
        {
            _logger.LogDebug(hex, "Error removing config hash for {Id}", id);
        }
    }

    /// <summary>
    /// Hashes only the fields that define the broker connection, queues and credentials. A change
    /// to Username or DeadLetterQueue therefore recreates the client, while a change only to
    /// Enabled does not.
    /// </summary>
    private string ComputeConfigurationHash(AMQPConfiguration cfg)
    {
        // Use dependency-injected settings hash service for consistent hashing behavior
        return _settingsHashService.ComputeHash(new
        {
            cfg.ConnectionString,
            cfg.Queue,
            cfg.DeadLetterQueue,
            cfg.Username,
            cfg.Password
        });
    }


    /// <summary>
    ///     Not used for AMQP; there is no last processed time to reset.
    /// </summary>
    /// <param name="Id">Settings id for agent configuration</param>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
    }
}
