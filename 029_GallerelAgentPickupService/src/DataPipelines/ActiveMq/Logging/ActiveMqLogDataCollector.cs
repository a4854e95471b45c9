/*
 * Keeps one ActiveMQ connection for each enabled queue configuration and pushes every text message
 * it receives into a channel that the caller supplies. Each connection has a consumer on an
 * individually acknowledged session and a dead-letter producer on a separate session. The
 * constructor opens the clients. On its first call, GetDataAsync stores the writer and attaches
 * listeners to the configurations the health check returns; later calls attach only clients that
 * still have no listener. Reload compares a hash of the whole enabled set and then a hash of each
 * configuration's connection fields, stopping and rebuilding clients that changed or are no longer
 * resolved. A semaphore serializes GetDataAsync and Reload, while a lock guards attaching,
 * stopping and disposing so no listener is added to a client being torn down.
 */
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.Util;

using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging.Models;
using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;

using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;

using ConnectionFactory = Apache.NMS.ActiveMQ.ConnectionFactory;
using ISession = Apache.NMS.ISession;

namespace Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging;

/// <summary>
/// Collects data from ActiveMQ message queues based on defined configurations.
/// Supports runtime configuration reloading.
/// </summary>
public class ActiveMqLogDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>, IDisposable
{
    // Lifecycle coordination
    private readonly CancellationTokenSource _cts = new();

    // Connection state tracking with DLQ support
    private readonly ConcurrentDictionary<Guid, (IConnection Connection, ISession ListenerSession, IMessageConsumer Consumer, IMessageProducer DLQProducer, ISession DLQSession)> _clients = new();
    /// <summary>
    /// Listener delegate attached to each client's consumer, kept so it can be unsubscribed later.
    /// A key here means that client already has a listener, which GetDataAsync and
    /// TryAttachListener check to avoid attaching twice.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, AsyncMessageListener> _listeners = new();
    /// <summary>
    /// Per-client token source linked to the collector-wide one, so cancelling either stops that
    /// client's listener from writing; CancelClient removes, cancels and disposes it.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, CancellationTokenSource> _clientCancellation = new();
    /// <summary>
    /// Guards the client, listener and cancellation maps together with the disposed flag, so
    /// attach, stop and dispose never interleave on the same client.
    /// </summary>
    private readonly object _listenerLock = new();

    // Per-configuration change detection
    private readonly ConcurrentDictionary<Guid, string> _configHashes = new();

    // Reload and disposal control
    private readonly SemaphoreSlim _reloadLock = new(1, 1);
    /// <summary>
    /// Set under the lock by Dispose and DisposeClients; InitializeClients and TryAttachListener
    /// check it so nothing is added once teardown has begun.
    /// </summary>
    private bool _disposed;

    // Default number of messages prefetched by ActiveMQ per consumer (QueuePrefetch).
    // NMS.ActiveMQ default is 1000 which causes large bursts; using 100 gives gentler ramp-up.
    public const int DefaultQueuePrefetch = 100;

    private readonly ILogger<ActiveMqLogDataCollector> _logger;
    /// <summary>
    /// Read only in the constructor; Reload works from the settings passed to it.
    /// </summary>
    private Settings.Logging _loggingConfig;
    private readonly ILogApiService _logApiService;
    private readonly ISequenceNumberGeneratorService _sequenceNumberGenerator;
    private readonly ISettingsHashService _settingsHashService;

    // Channel writer provided by caller (Scheduler) so we don't need to hold a provider reference
    private ChannelWriter<LogUnionType>? _writer;

    // Track enabled configurations for DLQ operations during reload
    private ImmutableList<ActiveMqConfiguration> _enabledActiveMqConfigs;

    // Overall configuration hash for change detection
    private string _prevHash;

    /// <summary>
    /// Source name for this data collector.
    /// </summary>
    public string SourceName => "ActiveMQ";

    /// <summary>
    /// Opens clients for every enabled configuration at once, but no listener is attached until
    /// GetDataAsync has a writer.
    /// </summary>
    public ActiveMqLogDataCollector(
        ILogger<ActiveMqLogDataCollector> logger,
        IOptions<AgentSettingsModel> options,
        ILogApiService logApiService,
        ISequenceNumberGeneratorService sequenceNumberGenerator,
        ISettingsHashService settingsHashService)
    {
        _logger = logger;

        _loggingConfig = options.Value.Logging;

        _logApiService = logApiService;
        _sequenceNumberGenerator = sequenceNumberGenerator;
        _settingsHashService = settingsHashService;

        // Disabled configurations are dropped here, so no client is ever created for them.
        _enabledActiveMqConfigs = _loggingConfig.ActiveMQs
            .Where(c => c.Enabled)
            .ToImmutableList();

        _logger.LogDebug("ActiveMqLogDataCollector initialized with {Count} enabled configurations",
            _enabledActiveMqConfigs.Count);

        // Initialize clients
        InitializeClients(_enabledActiveMqConfigs);

        // Seed per-config hashes for enabled configs
        foreach (var cfg in _enabledActiveMqConfigs)
        {
            // Seeds the per-configuration hashes that Reload compares against to decide whether a
            // client must be rebuilt.
            if (_clients.ContainsKey(cfg.ConfigurationId))
            {
                _configHashes[cfg.ConfigurationId] = ComputeConfigurationHash(cfg);
            }
        }

        // Initialize overall collector hash
        _prevHash = _settingsHashService.ComputeHash(_enabledActiveMqConfigs);
        _logger.LogDebug("ActiveMqLogDataCollector configuration hash: {Hash}", _prevHash);
    }

    /// <summary>
    /// Collects messages asynchronously and publishes them to the supplied channel.
    /// </summary>
    public async Task<bool> GetDataAsync(
        ChannelWriter<LogUnionType> writer,
        CancellationToken stoppingToken)
    {
        _logger.LogDebug("GetDataAsync called for ActiveMQ");

        try
        {
            // Waits for any running Reload, so the writer check and listener attachment below
            // never see a half-updated client map.
            await _reloadLock.WaitAsync(stoppingToken);
        }
        catch (OperationCanceledException)
        {
            // Returns without releasing because the semaphore was never acquired; releasing here
            // would raise its count above one.
            return false;
        }

        try
        {
            // First run: ensure writer and attach listeners to all discovered configurations
            if (_writer is null)
            {
                // Reaching this point means no writer has been stored yet, which is the case on
                // the first call.
                _logger.LogDebug("Initializing writer and checking for healthy configurations");

                var healthyConfigurations = await _enabledActiveMqConfigs.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);

                if (healthyConfigurations.Count == 0)
                {
                    _logger.LogDebug("No ActiveMQ source configurations found.");
                    // The writer stays unset, so the next call takes this first-run path again and
                    // rechecks every configuration.
                    return false;
                }

                _logger.LogDebug("Found {Count} healthy ActiveMQ configurations",
                    healthyConfigurations.Count);

                // Stored only once at least one configuration is healthy; from then on, listeners
                // write into it and Reload may attach listeners itself.
                _writer = writer; // Set writer reference for this pipeline instance

                // First run: attach listeners for all healthy configurations
                foreach (var cfg in healthyConfigurations)
                {
                    // A configuration can pass the health check yet have no client if its
                    // connection failed to open in InitializeClients; such entries are skipped.
                    if (_clients.TryGetValue(cfg.ConfigurationId, out var tup))
                    {
                        TryAttachListener(cfg, tup);
                    }
                }
            }
            else
            {
                // Subsequent runs: only check for configurations that don't have listeners yet
                var newConfigurations = _enabledActiveMqConfigs
                    .Where(c => _clients.ContainsKey(c.ConfigurationId) && !_listeners.ContainsKey(c.ConfigurationId))
                    .ToList();

                // Candidates are clients that exist but have no listener, such as one whose
                // earlier health check failed, so each call retries their check.
                if (newConfigurations.Count > 0)
                {
                    // Health is checked only for these candidates, not for clients already
                    // listening.
                    var newHealthyConfigs = await newConfigurations.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);

                    foreach (var cfg in newHealthyConfigs)
                    {
                        if (_clients.TryGetValue(cfg.ConfigurationId, out var tup))
                        {
                            TryAttachListener(cfg, tup);
                        }
                    }
                }
            }
            // Every path returns false; messages reach the channel through the attached listeners
            // rather than through this call.
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while collecting ActiveMQ data.");
            return false;
        }
        finally
        {
            // Reached only after the semaphore was acquired, since a cancelled wait returns before
            // this try block.
            _reloadLock.Release();
        }
    }

    /// <summary>
    /// Attaches a listener to the client for cfg. It does nothing when the collector is disposed,
    /// when a listener already exists, or when tup is no longer the client stored for that id.
    /// </summary>
    private void TryAttachListener(ActiveMqConfiguration cfg, (IConnection Connection, ISession ListenerSession, IMessageConsumer Consumer, IMessageProducer DLQProducer, ISession DLQSession) tup)
    {
        lock (_listenerLock)
        {
            // The reference check rejects a tuple captured before Reload replaced the client or
            // StopClient removed it, so a listener is never attached to a consumer that is being
            // disposed or already was.
            if (_disposed || _listeners.ContainsKey(cfg.ConfigurationId) ||
                !_clients.TryGetValue(cfg.ConfigurationId, out var current) ||
                !ReferenceEquals(current.Consumer, tup.Consumer))
            {
                return;
            }

            _logger.LogDebug("Setting up listener for ActiveMQ configuration: {ConfigId}",
                cfg.ConfigurationId);

            var consumer = tup.Consumer;
            var dlqProducer = tup.DLQProducer;

            // Create dedicated CancellationTokenSource for this client's listener
            var clientCts = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token);

            try
            {
                // The listener captures this linked token; CancelClient cancels it when the client
                // stops, and cancelling _cts in Dispose cancels it too.
                var listener = CreateListener(cfg, dlqProducer, clientCts.Token);
                consumer.AsyncListener += listener;
                // The listener and its token source are recorded only after the subscription
                // succeeds, so a failed attach leaves no entry and a later GetDataAsync call
                // retries it.
                _listeners[cfg.ConfigurationId] = listener;
                _clientCancellation[cfg.ConfigurationId] = clientCts;
            }
            catch (Exception ex)
            {
                // Nothing else holds this token source after a failed attach, so it is released
                // here.
                clientCts.Dispose();
                _logger.LogError(ex, "Failed to attach listener for ActiveMQ configuration: {ConfigId}",
                    cfg.ConfigurationId);
            }
        }
    }

    /// <summary>
    /// Reload configurations at runtime without rebuilding DI container.
    /// </summary>
    public async void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // Ordering by id keeps the hash independent of the order in which configurations appear in
        // the settings; the query is re-run each time it is enumerated below.
        var enabled = settings.Logging.ActiveMQs
            .Where(c => c.Enabled)
            .OrderBy(c => c.ConfigurationId);

        // Check for configuration changes
        var newHash = _settingsHashService.ComputeHash(enabled);

        try
        {
            // Serializes this call with GetDataAsync and with other Reload calls.
            await _reloadLock.WaitAsync(stoppingToken);
        }
        catch (OperationCanceledException)
        {
            // Returns without releasing because the semaphore was never acquired.
            return;
        }

        try
        {
            // Equal hashes of the ordered enabled set mean nothing has to be reconciled, so no
            // client is touched.
            if (newHash == _prevHash)
            {
                return; // No changes
            }

            _prevHash = newHash;
            // Materialized so that the next GetDataAsync call finds any client without a listener
            // here.
            _enabledActiveMqConfigs = enabled.ToImmutableList(); // Update stored configurations
            _logger.LogInformation("ActiveMQ settings changed; reconciling clients");

            // The health-checked subset decides which clients stay; a configuration that fails the
            // check is treated like a removed one.
            var resolved = enabled.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken).ConfigureAwait(false).GetAwaiter().GetResult();

            // Build desired set from configs we actually resolved
            var desired = resolved.Select(c => c.ConfigurationId).ToList();

            // Remove clients that are no longer desired
            var toRemove = _clients.Keys.Except(desired).ToList();
            // Example: clients exist for A and B and only A resolves, so B is stopped, which also
            // drops its per-configuration hash.
            foreach (var id in toRemove)
            {
                StopClient(id);
            }

            // Add or update clients per resolved config
            foreach (var cfg in resolved)
            {
                var newCfgHash = ComputeConfigurationHash(cfg);
                // A stored hash means this id was seen before. An equal hash means none of the
                // five connection fields changed, so the running client and listener are kept.
                if (_configHashes.TryGetValue(cfg.ConfigurationId, out var currentHash))
                {
                    if (currentHash == newCfgHash)
                    {
                        continue; // No changes
                    }
                    // StopClient also removes the listener and the hash, which the following
                    // InitializeClients, hash assignment and TryAttachListener rebuild.
                    StopClient(cfg.ConfigurationId); // Restart if connection settings changed
                }

                // An id with no stored hash, such as a newly added or previously stopped one,
                // falls through to here and gets a new client.
                InitializeClients([cfg]);
                // Recorded only when InitializeClients stored a client, since its failures are
                // logged rather than thrown and a later Reload must retry them.
                if (_clients.ContainsKey(cfg.ConfigurationId))
                {
                    _configHashes[cfg.ConfigurationId] = newCfgHash;
                }

                // If a writer exists (pipeline active), attach the async listener for this new/updated config
                if (_writer is not null && _clients.TryGetValue(cfg.ConfigurationId, out var tup))
                {
                    // Runs only once the pipeline has started; before that, the first GetDataAsync
                    // call attaches listeners to every healthy client.
                    TryAttachListener(cfg, tup);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Reloading the ActiveMQ configurations failed for {ConfigurationIds}",
                string.Join(", ", enabled.Select(c => c.ConfigurationId)));
        }
        finally
        {
            _reloadLock.Release();
        }
    }

    /// <summary>
    /// ActiveMQ doesn't maintain per-configuration timestamps in the same way as other sources.
    /// This method is called by the pipeline but ActiveMQ doesn't need to reset state.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // ActiveMQ uses persistent message queues and doesn't need state reset
        return;
    }

    // --- Helper methods ---

    /// <summary>
    /// Initialize connections and sessions for all configurations.
    /// </summary>
    private void InitializeClients(IEnumerable<ActiveMqConfiguration> configs)
    {
        // Each configuration is handled on its own: a failure is logged, its partial resources are
        // released, and the loop moves on to the next one.
        foreach (var cfg in configs)
        {
            // Declared outside the try so the catch block can dispose whatever was created before
            // the failure.
            IConnection? conn = null;
            ISession? listenerSession = null;
            ISession? dlqSession = null;
            IMessageConsumer? consumer = null;
            IMessageProducer? dlqProducer = null;

            try
            {
                var factory = new ConnectionFactory
                {
                    DispatchAsync = true,   // allow async dispatch
                    AsyncSend = true    // if you publish async
                };
                // Caps how many messages the broker pushes to each consumer ahead of processing.
                factory.PrefetchPolicy.QueuePrefetch = DefaultQueuePrefetch;
                factory.BrokerUri = URISupport.CreateCompatibleUri(cfg.ConnectionString);

                // Main connection
                conn = factory.CreateConnection(cfg.Username, cfg.Password);
                conn.Start();

                // Session for consuming with INDIVIDUAL_ACKNOWLEDGE mode
                listenerSession = conn.CreateSession(AcknowledgementMode.IndividualAcknowledge);
                // Each message must be acknowledged individually; CreateListener acknowledges only
                // non-text messages and passes text messages on with Raw still unacknowledged.
                var queue = listenerSession.GetQueue(cfg.Queue);
                consumer = listenerSession.CreateConsumer(queue);

                // Separate session for dead letter queue to avoid contention
                dlqSession = conn.CreateSession(AcknowledgementMode.AutoAcknowledge);
                // Auto-acknowledge is enough here because this session only sends.
                var dlq = dlqSession.GetQueue(cfg.DeadLetterQueue);
                dlqProducer = dlqSession.CreateProducer(dlq);

                // The disposed check and the store share a lock with DisposeClients, so a client
                // finished while disposal runs goes to the catch block and is closed instead of
                // being left open.
                lock (_listenerLock)
                {
                    if (_disposed)
                    {
                        throw new ObjectDisposedException("ActiveMqLogDataCollector");
                    }

                    // Storing by id replaces any earlier tuple without disposing it, which is why
                    // Reload stops a changed client before calling this.
                    _clients[cfg.ConfigurationId] = (conn, listenerSession, consumer, dlqProducer, dlqSession);
                }
            }
            catch (Exception ex)
            {
                // Resources are released in reverse order of creation, each step guarded so that
                // one failure does not skip the rest.
                _logger.LogError(ex, "Failed to init ActiveMQ client for {Id}", cfg.ConfigurationId);
                try { consumer?.Dispose(); } catch { }
                try { dlqProducer?.Dispose(); } catch { }
                try { listenerSession?.Dispose(); } catch { }
                try { dlqSession?.Dispose(); } catch { }
                try { conn?.Stop(); } catch { }
                try { conn?.Dispose(); } catch { }
            }
        }
    }

    /// <summary>
    /// Builds the callback for one client. It captures cfg, that client's dead-letter producer and
    /// its token, and reads _writer on every message.
    /// </summary>
    private AsyncMessageListener CreateListener(ActiveMqConfiguration cfg, IMessageProducer dlqProducer, CancellationToken clientToken)
    {
        return async (msg, token) =>
        {
            try
            {
                // True once StopClient or Dispose has cancelled this client, so messages arriving
                // during teardown are dropped without being acknowledged.
                if (clientToken.IsCancellationRequested)
                {
                    return;
                }

                // Dispose clears the writer, so a listener still running after that returns here
                // without writing.
                if (_writer is null)
                {
                    return;
                }

                if (msg is ITextMessage textMsg)
                {
                    LogUnionType unionMessage = new()
                    {
                        Type = SourceType.ActiveMq,
                        SourceConfigId = cfg.ConfigurationId,
                        EventNumber = _sequenceNumberGenerator.GetNext(),

                        ActiveMqMessageType = new ActiveMqMessageType
                        {
                            Raw = textMsg,
                            Body = textMsg.Text ?? string.Empty,
                            DeadLetterProducer = dlqProducer
                        }
                    };

                    // Size counts characters of the body, not bytes: a body of "héllo" gives 5.
                    unionMessage.Size = unionMessage.ActiveMqMessageType.Body.Length;

                    // Propagate cancellation so we don't enqueue after shutdown; async variant avoids blocking threadpool
                    await _writer.WriteAsync(unionMessage, clientToken).ConfigureAwait(false);
                }
                else
                {
                    // Non-text messages are forwarded to the dead letter queue
                    var dlqMessage = await dlqProducer.CreateTextMessageAsync().ConfigureAwait(false);
                    // The dead-letter entry carries only the original message id, not its content.
                    dlqMessage.Text = msg.NMSMessageId;
                    await dlqProducer.SendAsync(dlqMessage).ConfigureAwait(false);
                    // Acknowledged after the send, so if the send throws, the original stays
                    // unacknowledged and the error is logged below.
                    await msg.AcknowledgeAsync().ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // ignore during shutdown
            }
            catch (Exception e)
            {
                // Errors are logged per message and not rethrown out of the listener.
                _logger.LogError(e, "Error in ActiveMQ listener for message {MessageId} on {Queue}",
                    msg.NMSMessageId, cfg.Queue);
            }
        };
    }

    /// <summary>
    /// Hashes only the five fields that define the connection and queues. A change elsewhere in a
    /// configuration alters the overall Reload hash but leaves this one equal, so Reload keeps that
    /// client running.
    /// </summary>
    private string ComputeConfigurationHash(ActiveMqConfiguration cfg)
    {
        // Hash only properties that affect client creation and uniqueness within pipeline
        var identity = new
        {
            cfg.ConnectionString,
            cfg.Queue,
            cfg.DeadLetterQueue,
            cfg.Username,
            cfg.Password
        };

        return _settingsHashService.ComputeHash(identity);
    }

    /// <summary>
    /// Stop and remove client & listener for a single ConfigurationId.
    /// </summary>
    private void StopClient(Guid id)
    {
        // Atomically remove consumer and listener under lock
        (IConnection Connection, ISession ListenerSession, IMessageConsumer Consumer, IMessageProducer DLQProducer, ISession DLQSession) client;
        bool hadClient;

        // Cancelling first makes the listener ignore any message still being dispatched, before
        // the consumer is unsubscribed and removed.
        lock (_listenerLock)
        {
            // Cancel the specific client's listeners and tasks first
            CancelClient(id);

            hadClient = _clients.TryRemove(id, out client);

            // Unsubscribing needs the consumer from the removed client; if no client was stored,
            // the listener entry is still dropped.
            if (_listeners.TryRemove(id, out var listener) && hadClient)
            {
                try
                {
                    client.Consumer.AsyncListener -= listener;
                }
                catch { }
            }
        }

        // Dispose resources outside the lock to avoid blocking
        if (hadClient)
        {
            // Same order as the failure path in InitializeClients: consumer and producer first,
            // then both sessions, then the connection.
            var (conn, listenerSession, consumer, dlqProducer, dlqSession) = client;

            try
            {
                consumer?.Dispose();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Error disposing consumer");
            }

            try
            {
                dlqProducer?.Dispose();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Error disposing DLQ producer");
            }

            try
            {
                listenerSession?.Dispose();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Error disposing session");
            }

            try
            {
                dlqSession?.Dispose();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Error disposing DLQ session");
            }

            try
            {
                conn?.Stop();
            }
            catch { } // ignore stop errors

            try
            {
                conn?.Dispose();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Error disposing connection");
            }
        }

        // Remove from config hash tracking
        try
        {
            // Removing the hash makes the next Reload treat this id as new and build a fresh
            // client if it resolves again.
            _configHashes.TryRemove(id, out _);
        }
        catch (Exception e)
        {
            _logger.LogDebug(e, "Error removing configuration hash entry");
        }
    }

    /// <summary>
    /// Cancel specific ActiveMQ client and its listeners.
    /// </summary>
    private void CancelClient(Guid id)
    {
        // Cancel the specific client's listeners and token
        if (_clientCancellation.TryRemove(id, out var cts))
        {
            // TryRemove ensures each source is cancelled and disposed only once, even when
            // StopClient and DisposeClients both reach the same id.
            cts.Cancel();
            cts.Dispose();
        }
    }

    /// <summary>
    /// Clean up connections and cancel tasks.
    /// </summary>
    private void DisposeClients()
    {
        // Take snapshot of clients to dispose outside lock
        KeyValuePair<Guid, (IConnection Connection, ISession ListenerSession, IMessageConsumer Consumer, IMessageProducer DLQProducer, ISession DLQSession)>[] clientsSnapshot;

        lock (_listenerLock)
        {
            // Setting the flag in the same lock as the snapshot stops InitializeClients and
            // TryAttachListener from adding entries the snapshot would miss.
            _disposed = true;

            // Cancel all client cancellation tokens
            clientsSnapshot = _clients.ToArray();
            foreach (var kvp in clientsSnapshot)
            {
                CancelClient(kvp.Key);

                // Detach all listeners
                if (_listeners.TryGetValue(kvp.Key, out var listener))
                {
                    try
                    {
                        kvp.Value.Consumer.AsyncListener -= listener;
                    }
                    catch { }
                }
            }

            // Clear collections under the lock
            _clients.Clear();
            _listeners.Clear();
        }

        // Dispose resources outside the lock to avoid blocking
        foreach (var kvp in clientsSnapshot)
        {
            var (conn, listenerSession, consumer, dlqProducer, dlqSession) = kvp.Value;
            try
            {
                consumer?.Dispose();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Error disposing consumer");
            }

            try
            {
                dlqProducer?.Dispose();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Error disposing DLQ producer");
            }

            try
            {
                listenerSession?.Dispose();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Error disposing session");
            }

            try
            {
                dlqSession?.Dispose();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Error disposing DLQ session");
            }

            try
            {
                conn?.Stop();
            }
            catch { } // ignore

            try
            {
                conn?.Dispose();
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Error disposing connection");
            }
        }
    }

    /// <summary>
    /// Disposes resources associated with the current instance, including cancellation tokens and clients.
    /// </summary>
    /// <remarks>Call this method when the instance is no longer needed to release resources and
    /// ensure proper cleanup. After disposal, further method calls on the instance are not supported and may result in
    /// exceptions.</remarks>
    public void Dispose()
    {
        lock (_listenerLock)
        {
            // Set first so no new client or listener is added while shutdown proceeds.
            _disposed = true;
        }

        // Cancel the main cancellation token to signal shutdown
        _cts.Cancel();

        // Give tasks a little time to complete their shutdown gracefully
        Task.Delay(TimeSpan.FromSeconds(2)).Wait();

        // Clients are released only after every linked listener token has been cancelled through
        // _cts and the wait has passed.
        DisposeClients();
        _cts.Dispose();
        // Cleared so any listener still running returns without writing.
        _writer = null;
        _enabledActiveMqConfigs = ImmutableList<ActiveMqConfiguration>.Empty;
        _logger.LogInformation("ActiveMqLogDataCollector disposed");
    }
}
