/*
 * Reads text messages from configured ActiveMQ queues and pushes each one as a LogUnionType into a
 * channel writer, moving non-text messages to a dead-letter queue. The constructor opens a
 * connection, session pair, consumer and DLQ producer for every enabled configuration. The first
 * successful GetDataAsync call stores the writer and attaches a listener to each healthy client.
 * Reload compares settings hashes and stops, re-creates or adds clients per configuration. A
 * background loop calls Recover on sessions that have received nothing for the idle threshold. All
 * of these share the client, listener, timestamp and hash dictionaries, keyed by ConfigurationId.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging.Models;
using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging;

/// <summary>
/// Collects message payloads from a set of active mq queues.
/// </summary>
public class ActiveMqLogDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>, IDisposable
{
    readonly ILogger<ActiveMqLogDataCollector> _logger;
    Settings.Logging _loggingConfig;
    readonly ILogApiService _logApiService;
    readonly ISequenceNumberGeneratorService _sequenceNumberGenerator;
    readonly ISettingsHashService _settingsHashService;

    public string SourceName => "ActiveMQ";

    readonly CancellationTokenSource _cts = new();

    /// <summary>
    /// Serves both as the watcher's sleep interval and as the staleness limit, so a quiet queue is
    /// recovered between one and two intervals after its last message.
    /// </summary>
    readonly TimeSpan _idleThreshold = TimeSpan.FromSeconds(120); // Adjust as needed

    /// <summary>
    /// Tuple order is connection, consumer session, consumer, DLQ producer, DLQ session; the
    /// session at position two is the one the idle watcher recovers.
    /// </summary>
    readonly ConcurrentDictionary<Guid, (IConnection,
        ISession, IMessageConsumer,
        IMessageProducer, ISession)> _clients = new();

    /// <summary>
    /// Per-configuration time of connection or of the last delivered message, read by the idle
    /// watcher.
    /// </summary>
    readonly ConcurrentDictionary<Guid, DateTime> _lastReceived = new();
    /// <summary>
    /// Kept so StopClient and DisposeClients can unsubscribe the exact delegate that was added.
    /// </summary>
    readonly ConcurrentDictionary<Guid, MessageListener> _listeners = new();
    /// <summary>
    /// Per-configuration connection hash; a missing entry makes Reload initialize that
    /// configuration.
    /// </summary>
    readonly ConcurrentDictionary<Guid, string> _configHashes = new();
    readonly SemaphoreSlim _reloadLock = new(1, 1);
    ChannelWriter<LogUnionType>? _writer;
    ImmutableList<ActiveMqConfiguration> _enabledActiveMqConfigs;
    string _prevHash;
    readonly Task _idleWatcher;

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

        // Clients are opened for every enabled configuration here, whether or not it later passes
        // the health check.
        _enabledActiveMqConfigs = _loggingConfig.ActiveMQs.Where(c => c.Enabled).ToImmutableList();
        _logger.LogDebug("ActiveMqLogDataCollector initialized with {Count} enabled configurations", _enabledActiveMqConfigs.Count);

        InitializeClients(_enabledActiveMqConfigs);

        // Store initial configuration hashes
        foreach (var config in _enabledActiveMqConfigs)
        {
            // Hashes are stored only for configurations whose client opened, so one that failed
            // has no hash and is retried on the next changed Reload.
            if (_clients.ContainsKey(config.ConfigurationId))
                _configHashes[config.ConfigurationId] = ComputeConfigurationHash(config);
        }

        // Start the background idle watcher.
        _idleWatcher = Task.Run(IdleWatcherLoop);

        // Whole-list hash that Reload compares against to skip work when nothing changed.
        _prevHash = _settingsHashService.ComputeHash(_enabledActiveMqConfigs);
        _logger.LogDebug("ActiveMqLogDataCollector configuration hash: {Hash}", _prevHash);
    }

    /// <summary>
    /// Messages reach the writer through listeners, not through the return value, which is false on
    /// every path.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<LogUnionType> writer, CancellationToken stoppingToken)
    {
        _logger.LogDebug("GetDataAsync called for ActiveMQ");

        try
        {
            // Setup runs once; if no configuration is healthy the writer stays null and the next
            // call tries again.
            if (_writer == null)
            {
                _logger.LogDebug("Initializing writer and checking for healthy configurations");

                // Set all healthy configurations once
                var enabledActiveMqConfigsAllHealthy = await _enabledActiveMqConfigs.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);
                
                if (enabledActiveMqConfigsAllHealthy.Count == 0)
                {
                    _logger.LogDebug("No ActiveMQ source configurations found.");
                    return false;
                }

                _logger.LogDebug("Found {Count} healthy ActiveMQ configurations", enabledActiveMqConfigsAllHealthy.Count);

                _writer = writer;

                // Attach listeners for all healthy configurations
                foreach (var cfg in enabledActiveMqConfigsAllHealthy)
                {
                    // Configurations whose client failed to open have no entry and get no
                    // listener.
                    if (_clients.TryGetValue(cfg.ConfigurationId, out var tup))
                    {
                        AttachListener(cfg, tup);
                    }
                }
            }

            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while processing weather data.");
            return false;
        }
    }

    /// <summary>
    /// Subscribes a listener to the consumer and records it; the exception is rethrown, so a
    /// failure stops the attach loop in GetDataAsync and is logged there.
    /// </summary>
    void AttachListener(
        ActiveMqConfiguration cfg,
        (IConnection, ISession, IMessageConsumer, IMessageProducer, ISession) tup)
    {
        try
        {
            _logger.LogDebug("Setting up listener for ActiveMQ configuration: {ConfigId}", cfg.ConfigurationId);
            var (_, _, consumer, dlqProducer, _) = tup;
            var listener = CreateListener(cfg, dlqProducer);
            consumer.Listener += listener;
            _listeners[cfg.ConfigurationId] = listener;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to attach listener for ActiveMQ configuration: {ConfigId}", cfg.ConfigurationId);
            throw;
        }
    }

    public async void Reload(AgentSettingsModel settings, CancellationToken stoppingToken)
    {
        // Sorting by ConfigurationId keeps the hash independent of the order in the settings.
        var enabled = settings.Logging.ActiveMQs.Where(c => c.Enabled).OrderBy(c => c.ConfigurationId);

        // Check if anything changed
        var newHash = _settingsHashService.ComputeHash(enabled);
        // Compared before taking the lock, so unchanged settings never wait on it.
        if (newHash == _prevHash) return;
        // Serializes reloads so two callers cannot stop and re-create the same client at once.
        await _reloadLock.WaitAsync(stoppingToken);
        try
        {
            _prevHash = newHash;
            _logger.LogInformation("ActiveMQ settings changed; reconciling clients");

            // Get healthy configurations
            var healthyConfigs = enabled.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken).ConfigureAwait(false).GetAwaiter().GetResult();
            // Only healthy configurations count as present; an enabled but unhealthy one is
            // removed below.
            var newIds = healthyConfigs.Select(c => c.ConfigurationId).ToList();

            // 1) Remove any existing clients/listeners that are no longer present or enabled
            var removedIds = _clients.Keys.Except(newIds).ToList();
            foreach (var removedId in removedIds)
                StopClient(removedId);

            // 2) For each healthy config, handle add/replace logic
            foreach (var cfg in healthyConfigs)
            {
                // Covers only the connection string, queue names and credentials, so a change to
                // any other setting leaves the client running.
                var newHash2 = ComputeConfigurationHash(cfg);

                // If present and unchanged skip; if changed stop existing client first
                if (_configHashes.TryGetValue(cfg.ConfigurationId, out var existingHash))
                {
                    if (existingHash == newHash2)
                        continue;
                    // The old connection is closed first, since InitializeClients overwrites the
                    // dictionary entry without closing what was there.
                    StopClient(cfg.ConfigurationId);
                }

                // Initialize only this configuration's client
                InitializeClients(new[] { cfg });
                if (_clients.ContainsKey(cfg.ConfigurationId))
                    _configHashes[cfg.ConfigurationId] = newHash2;

                // Attach listener if we already have a writer
                if (_writer != null && _clients.TryGetValue(cfg.ConfigurationId, out var tup))
                {
                    AttachListener(cfg, tup);
                }
            }
        }
        finally
        {
            _reloadLock.Release();
        }
    }

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
    }

    /// <summary>
    /// Opens one connection per configuration with a consumer session and a separate DLQ session.
    /// On any failure it logs, disposes whatever was created and leaves no entry in _clients, so
    /// callers test _clients to learn whether it worked.
    /// </summary>
    void InitializeClients(IEnumerable<ActiveMqConfiguration> configs)
    {
        foreach (var cfg in configs)
        {
            IConnection? connection = null;
            ISession? consumerSession = null;
            ISession? dlqSession = null;
            IMessageConsumer? consumer = null;
            IMessageProducer? dlqProducer = null;

            try
            {
                var nmsFactory = new ConnectionFactory(cfg.ConnectionString)
                {
                    DispatchAsync = true,
                    AsyncSend = true
                };

                connection = nmsFactory.CreateConnection(cfg.Username, cfg.Password);
                connection.Start();
                // With individual acknowledgement a text message stays unacknowledged here; the
                // Raw message is passed on so later stages can acknowledge it.
                consumerSession = connection.CreateSession(AcknowledgementMode.IndividualAcknowledge);
                var queue = consumerSession.GetQueue(cfg.Queue);
                consumer = consumerSession.CreateConsumer(queue);
                // Seeds the idle timestamp so an idle queue is measured from connect time.
                _lastReceived[cfg.ConfigurationId] = DateTime.UtcNow;

                // Auto-acknowledge session used only for sending dead letters.
                dlqSession = connection.CreateSession(AcknowledgementMode.AutoAcknowledge);
                var dlq = dlqSession.GetQueue(cfg.DeadLetterQueue);
                dlqProducer = dlqSession.CreateProducer(dlq);

                // Stored only after every step has succeeded.
                _clients[cfg.ConfigurationId] = (connection, consumerSession, consumer, dlqProducer, dlqSession);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to init ActiveMQ client for {Id}", cfg.ConfigurationId);
                // cleanup partial
                try { consumer?.Dispose(); } catch { }
                try { dlqProducer?.Dispose(); } catch { }
                try { consumerSession?.Dispose(); } catch { }
                try { dlqSession?.Dispose(); } catch { }
                try { connection?.Stop(); } catch { }
                try { connection?.Dispose(); } catch { }
            }
        }
    }

    /// <summary>
    /// The returned delegate captures this configuration and its DLQ producer, and reads _writer at
    /// call time.
    /// </summary>
    MessageListener CreateListener(ActiveMqConfiguration cfg, IMessageProducer dlqProducer)
    {
        return async (IMessage msg) =>
        {
            try
            {
                // After shutdown begins, incoming messages are dropped without acknowledgement.
                if (_cts.Token.IsCancellationRequested) return;
                // Updated before the writer check, so any delivery counts as activity for the idle
                // watcher.
                _lastReceived[cfg.ConfigurationId] = DateTime.UtcNow;

                if (_writer == null) return;
                if (msg is ITextMessage txt)
                {
                    // GetNext is called twice, so the outer and inner EventNumber are different
                    // values.
                    var item = new LogUnionType
                    {
                        Type = SourceType.ActiveMq,
                        SourceConfigId = cfg.ConfigurationId,
                        EventNumber = _sequenceNumberGenerator.GetNext(),
                        ActiveMqMessageType = new ActiveMqMessageType
                        {
                            EventNumber = _sequenceNumberGenerator.GetNext(),
                            Raw = txt,
                            Body = txt.Text,
                            DeadLetterProducer = dlqProducer
                        }
                    };

                    // Size is the body length in characters, e.g. 42 for a 42-character text.
                    item.Size = item.ActiveMqMessageType.Body.Length;
                    // Uses the shutdown token, so a write blocked on a full channel ends with
                    // OperationCanceledException, caught below.
                    await _writer.WriteAsync(item, _cts.Token).ConfigureAwait(false);
                }
                else
                {
                    // A non-text message is replaced in the DLQ by a text message holding its
                    // message id, then the original is acknowledged.
                    var badMsg = await dlqProducer.CreateTextMessageAsync().ConfigureAwait(false);
                    badMsg.Text = msg.NMSMessageId;
                    await dlqProducer.SendAsync(badMsg).ConfigureAwait(false);
                    await msg.AcknowledgeAsync().ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) { /* expected on shutdown */ }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in ActiveMQ listener for {Queue}", cfg.Queue);
            }
        };
    }

    /// <summary>
    /// Wakes once per idle threshold and recovers each client whose last delivery is older than the
    /// threshold; one client's failure is logged and the rest are still checked.
    /// </summary>
    async Task IdleWatcherLoop()
    {
        try
        {
            while (!_cts.IsCancellationRequested)
            {
                await Task.Delay(_idleThreshold, _cts.Token); // throws TaskCanceledException on cancel

                var now = DateTime.UtcNow;
                foreach (var kv in _clients)
                {
                    try
                    {
                        var (conn, sess, _, _, _) = kv.Value;
                        // Example: with a 120-second threshold, a last delivery 121 seconds ago
                        // triggers Recover, one 119 seconds ago does not.
                        if (_lastReceived.TryGetValue(kv.Key, out var last)
                            && now - last > _idleThreshold)
                        {
                            _logger.LogWarning("Session idle for {Id}, calling Recover()", kv.Key);
                            // Recover on the consumer session restarts delivery from its oldest
                            // unacknowledged message.
                            await sess.RecoverAsync();
                            // Resetting the timestamp keeps the same client from being recovered
                            // again on the next pass unless it stays quiet.
                            _lastReceived[kv.Key] = DateTime.UtcNow;
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Recover failed for config {Id}", kv.Key);
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Normal shutdown path
            _logger.LogDebug("IdleWatcherLoop cancelled");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "IdleWatcherLoop crashed unexpectedly");
        }
    }

    /// <summary>
    /// Computes a consistent hash for an ActiveMQ configuration.
    /// </summary>
    string ComputeConfigurationHash(ActiveMqConfiguration cfg) =>
        _settingsHashService.ComputeHash(new 
        {
            cfg.ConnectionString,
            cfg.Queue,
            cfg.DeadLetterQueue,
            cfg.Username,
            cfg.Password
        });

    /// <summary>
    /// Unsubscribes, disposes consumer, producer and both sessions, then stops and disposes the
    /// connection; the timestamp and hash are removed even when no client existed, so a later
    /// Reload re-creates it.
    /// </summary>
    void StopClient(Guid id)
    {
        if (_clients.TryRemove(id, out var tup))
        {
            var (conn, sess, cons, dlq, dlqSess) = tup;
            if (_listeners.TryRemove(id, out var listener))
            {
                try { cons.Listener -= listener; } catch { }
            }
            try { cons?.Dispose(); } catch (Exception ex) { _logger.LogDebug(ex, "Error disposing consumer"); }
            try { dlq?.Dispose(); } catch (Exception ex) { _logger.LogDebug(ex, "Error disposing DLQ producer"); }
            try { sess?.Dispose(); } catch (Exception ex) { _logger.LogDebug(ex, "Error disposing session"); }
            try { dlqSess?.Dispose(); } catch (Exception ex) { _logger.LogDebug(ex, "Error disposing DLQ session"); }
            try { conn?.Stop(); } catch { }
            try { conn?.Dispose(); } catch (Exception ex) { _logger.LogDebug(ex, "Error disposing connection"); }
        }
        try { _lastReceived.TryRemove(id, out _); } catch (Exception ex) { _logger.LogDebug(ex, "Error removing last received entry"); }
        try { _configHashes.TryRemove(id, out _); } catch (Exception ex) { _logger.LogDebug(ex, "Error removing configuration hash entry"); }
    }

    /// <summary>
    /// Tears down every client in the same order as StopClient, then empties the client, listener
    /// and timestamp dictionaries.
    /// </summary>
    void DisposeClients()
    {
        foreach (var kv in _clients)
        {
            var (conn, sess, consumer, dlq, dlqSess) = kv.Value;
            if (_listeners.TryGetValue(kv.Key, out var listener))
            {
                consumer.Listener -= listener; // Remove listener before disposing consumer
            }
            try { consumer?.Dispose(); } catch (Exception ex) { _logger.LogDebug(ex, "Error disposing consumer"); }
            try { dlq?.Dispose(); } catch (Exception ex) { _logger.LogDebug(ex, "Error disposing DLQ producer"); }
            try { sess?.Dispose(); } catch (Exception ex) { _logger.LogDebug(ex, "Error disposing session"); }
            try { dlqSess?.Dispose(); } catch (Exception ex) { _logger.LogDebug(ex, "Error disposing DLQ session"); }
            try { conn?.Stop(); } catch { }
            try { conn?.Dispose(); } catch (Exception ex) { _logger.LogDebug(ex, "Error disposing connection"); }
        }
        _clients.Clear();
        _listeners.Clear();
        _lastReceived.Clear();
    }

    /// <summary>
    /// Disposes the collector resources
    /// </summary>
    public void Dispose()
    {
        // Signal shutdown
        _cts.Cancel();

        // Fixed two-second pause after cancellation before waiting up to five seconds for the
        // watcher and disposing clients.
        Task.Delay(TimeSpan.FromSeconds(2)).Wait();

        // Wait for idle watcher to exit
        try { _idleWatcher.Wait(TimeSpan.FromSeconds(5)); } catch { }

        // Dispose clients
        DisposeClients();

        // Dispose CTS
        _cts.Dispose();

        // Clearing the writer makes any listener still running return before writing.
        _writer = null;
        _enabledActiveMqConfigs = ImmutableList<ActiveMqConfiguration>.Empty;
        _reloadLock?.Dispose();

        _logger.LogInformation("ActiveMqLogDataCollector disposed");
    }
}
