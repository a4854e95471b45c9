/*
 * Receives log messages pushed from AMQP queues through Apache NMS and feeds them into a channel
 * as LogUnionType items. The constructor opens one connection per enabled configuration, with a
 * client-acknowledge consumer session and a separate dead-letter producer session. The first
 * GetDataAsync call stores the channel writer and attaches a message listener to every client.
 * Non-text messages and failed ones are replaced by a dead-letter entry and acknowledged. A
 * background watcher recovers sessions that stay silent past the idle threshold. Reload compares
 * hashes to stop, keep or recreate clients, with a semaphore keeping each reconciliation separate.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

using Apache.NMS;
using Apache.NMS.AMQP;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.ActiveMq.Logging;
using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Core.Monitoring;

namespace Gallerel.Agent.PickupService.DataPipelines.Amqp.Logging;

/// <summary>
/// Production-grade AMQP source service.
/// One client per configuration - created once at startup.
/// </summary>
public class AmqpLogDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>, IDisposable
{
    private readonly ILogger<ActiveMqLogDataCollector> _logger;
    /// <summary>
    /// Read once in the constructor; Reload works from the new settings it is given and does not
    /// replace this field.
    /// </summary>
    private Settings.Logging _loggingConfig;
    private readonly ILogApiService _logApiService;
    private readonly ISequenceNumberGeneratorService _sequenceNumberGenerator;
    private readonly ISettingsHashService _settingsHashService;
    
    /// <summary>
    /// Stays null until the first GetDataAsync call and is set at most once; listeners are attached
    /// only after it is set.
    /// </summary>
    private ChannelWriter<LogUnionType>? _writer;
    /// <summary>
    /// Enabled configurations taken from the settings at construction; Reload does not change this
    /// list.
    /// </summary>
    private ImmutableList<AMQPConfiguration> _enabledAmqpConfigs;
    /// <summary>
    /// Configurations that listeners are attached for; Reload replaces it with the healthy subset.
    /// </summary>
    private ImmutableList<AMQPConfiguration> _configs;
    /// <summary>
    /// Hash of the whole enabled list, which lets Reload return early when nothing changed.
    /// </summary>
    private string _prevHash;
    public string SourceName => "AMQP";
    
    private readonly CancellationTokenSource _cts = new();
    private readonly Task _idleWatcherTask;
    /// <summary>
    /// Serves both as the idle limit and as the watcher's tick period.
    /// </summary>
    private readonly TimeSpan _idleThreshold = TimeSpan.FromSeconds(120);
    private readonly SemaphoreSlim _reloadLock = new(1, 1);
    
    /// <summary>
    /// One client per configuration - created once at startup.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, AmqpClientState> _clients = new();
    /// <summary>
    /// Per-configuration hash of the connection fields, stored only for ids whose client was
    /// created; Reload uses it to decide whether to reuse a client.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, string> _configHashes = new();

    /// <summary>
    /// Groups one connection with a consumer session and a dead-letter session; the listener
    /// reference is kept so it can be detached before closing.
    /// </summary>
    private sealed class AmqpClientState : IDisposable
    {
        public required IConnection Connection { get; init; }
        public required ISession ConsumerSession { get; init; }
        public required IMessageConsumer Consumer { get; init; }
        public required ISession DlqSession { get; init; }
        public required IMessageProducer DlqProducer { get; init; }
        /// <summary>
        /// Set on each delivered message and after each recovery; the idle watcher compares it to
        /// the current time.
        /// </summary>
        public DateTime LastReceivedUtc { get; set; } = DateTime.UtcNow;
        public MessageListener? ActiveListener { get; set; }

        /// <summary>
        /// Detaches the listener first, then closes consumer, sessions and connection, each in its
        /// own try, so one failed close does not skip the rest.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (ActiveListener != null)
                {
                    Consumer.Listener -= ActiveListener;
                    ActiveListener = null;
                }

                try { Consumer.Close(); } catch { /* empty */ }
                try { ConsumerSession.Close(); } catch { /* empty */ }
                try { DlqProducer.Close(); } catch { /* empty */ }
                try { DlqSession.Close(); } catch { /* empty */ }
                try { Connection.Close(); } catch { /* empty */ }
            }
            catch { /* empty */ }
        }
    }

    /// <summary>
    /// Connections are opened synchronously here, and a failure for one configuration is logged
    /// without stopping the others.
    /// </summary>
    public AmqpLogDataCollector(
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
        
        _enabledAmqpConfigs = _loggingConfig.Amqps.Where(c => c.Enabled).ToImmutableList();
        _configs = _enabledAmqpConfigs;
        _prevHash = _settingsHashService.ComputeHash(_enabledAmqpConfigs);
        
        _logger.LogDebug("AmqpLogDataCollector initialized with {ConfigCount} configurations, hash: {Hash}",
            _configs.Count, _prevHash);
        
        // Initialize all clients immediately
        InitializeClients(_enabledAmqpConfigs);
        
        // Cache configuration hashes
        foreach (var cfg in _enabledAmqpConfigs.Where(c => _clients.ContainsKey(c.ConfigurationId)))
        {
            // Hashes are cached only for clients that were created, so a configuration that failed
            // has no entry and is created again on a later reload.
            _configHashes[cfg.ConfigurationId] = ComputeConfigurationHash(cfg);
        }
        
        // Runs until Dispose cancels _cts.
        _idleWatcherTask = Task.Run(() => IdleWatchAsync(_cts.Token));
    }

    public async Task<bool> GetDataAsync(ChannelWriter<LogUnionType> writer,
                                         CancellationToken stoppingToken)
    {
        _logger.LogDebug("GetDataAsync called for AMQP with {ConfigCount} configurations", _configs.Count);
        
        // CompareExchange stores only the first writer and attaches listeners exactly once; later
        // calls, even with another writer, keep the original.
        if (Interlocked.CompareExchange(ref _writer, writer, null) is null)
        {
            AttachListeners();
            _logger.LogDebug("AMQP listeners attached for {Count} configurations", _configs.Count);
        }
        
        // Always false: messages arrive through listeners, not through this call.
        bool hasDataProcessed = await Task.FromResult(false);
        return hasDataProcessed;
    }

    private void InitializeClients(IEnumerable<AMQPConfiguration> configs)
    {
        // Materialized once so the count logged and the loop work on the same items.
        var configList = configs.ToList();
        _logger.LogDebug("Initializing {ClientCount} AMQP clients", configList.Count);
        
        foreach (var cfg in configList)
        {
            try
            {
                CreateAmqpClient(cfg);
                _logger.LogDebug("Initialized AMQP client {Id} for queue {Queue}", cfg.ConfigurationId, cfg.Queue);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to initialize AMQP client {Id}", cfg.ConfigurationId);
                // Don't rethrow - allow other configs to initialize
            }
        }
    }

    private void CreateAmqpClient(AMQPConfiguration cfg)
    {
        _logger.LogDebug("Creating AMQP client for {Id}, queue: {Queue}, DLQ: {DLQ}", 
                        cfg.ConfigurationId, cfg.Queue, cfg.DeadLetterQueue);

        // A separate factory is built from each configuration's own connection string.
        var factory = new NmsConnectionFactory(cfg.ConnectionString);

        // Consumer connection & session
        var connection = factory.CreateConnection(cfg.Username, cfg.Password);
        // If any step after connecting throws, the connection is closed and the exception rethrown
        // to InitializeClients, so no partial state is stored.
        try
        {
            connection.Start();

            // This file acknowledges only messages it routes to the dead-letter queue; text
            // messages go into the channel unacknowledged, with the raw message attached.
            var consumerSession = connection.CreateSession(AcknowledgementMode.ClientAcknowledge);
            var queue = consumerSession.GetQueue(cfg.Queue);
            var consumer = consumerSession.CreateConsumer(queue);

            // DLQ session
            var dlqSession = connection.CreateSession(AcknowledgementMode.AutoAcknowledge);
            var dlqQueue = dlqSession.GetQueue(cfg.DeadLetterQueue);
            var dlqProducer = dlqSession.CreateProducer(dlqQueue);

            // Store client state
            _clients[cfg.ConfigurationId] = new AmqpClientState
            {
                Connection = connection,
                ConsumerSession = consumerSession,
                Consumer = consumer,
                DlqSession = dlqSession,
                DlqProducer = dlqProducer
            };
        }
        catch
        {
            try { connection.Close(); } catch { /* empty */ }
            throw;
        }
    }

    private void AttachListeners()
    {
        _logger.LogDebug("Attaching listeners for {ConfigCount} AMQP configurations", _configs.Count);
        
        foreach (var cfg in _configs)
        {
            // A configuration whose client failed to initialize gets no listener.
            if (!_clients.TryGetValue(cfg.ConfigurationId, out var state))
            {
                _logger.LogDebug("No client state found for config {Id}, skipping listener attachment", cfg.ConfigurationId);
                continue;
            }

            AttachListener(cfg, state);
        }
    }

    private void AttachListener(AMQPConfiguration cfg, AmqpClientState state)
    {
        try
        {
            var listener = CreateMessageListener(cfg, state);
            state.Consumer.Listener += listener;
            // The reference is kept so Dispose and StopClient can remove this exact delegate.
            state.ActiveListener = listener;
            _logger.LogDebug("Listener attached for config {Id}", cfg.ConfigurationId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to attach listener for {Id}", cfg.ConfigurationId);
        }
    }

    private MessageListener CreateMessageListener(AMQPConfiguration cfg, AmqpClientState state)
    {
        // Uses the collector's own token, so Dispose cancels pending channel writes.
        return ToMessageListener(msg => ProcessMessageAsync(msg, cfg, state, _cts.Token), _logger);
    }
    
    /// <summary>
    /// Adapts the async handler to the synchronous NMS listener delegate: the handler runs inline,
    /// and if it has not finished, the listener returns at once and a continuation only logs a
    /// fault.
    /// </summary>
    private static MessageListener ToMessageListener(Func<IMessage, ValueTask> asyncHandler,
                                                      ILogger log)
    {
        return messageProducerObject =>
        {
            var vt = asyncHandler(messageProducerObject);

            if (vt.IsCompletedSuccessfully)
                return;

            _ = vt.AsTask().ContinueWith(t =>
            {
                // Task.Exception is an AggregateException; GetBaseException logs the inner cause.
                if (t.Exception is { } ex)
                    log.LogError(ex.GetBaseException(), "Unhandled exception in AMQP listener");
            },
            TaskScheduler.Default);
        };
    }

    private async ValueTask ProcessMessageAsync(IMessage message, AMQPConfiguration cfg, AmqpClientState state, CancellationToken ct)
    {
        // Updated before any check, so any delivery, even a dropped one, counts as activity for
        // the idle watcher.
        state.LastReceivedUtc = DateTime.UtcNow;
        _logger.LogDebug("Processing AMQP message {MessageId} from config {ConfigId}", message.NMSMessageId, cfg.ConfigurationId);
        
        try
        {
            if (_writer is null)
            {
                _logger.LogDebug("Writer not available, skipping message {MessageId}", message.NMSMessageId);
                // The message is dropped without acknowledgement or dead-lettering.
                return;
            }

            if (message is ITextMessage txt)
            {
                _logger.LogDebug("Processing text message {MessageId}, size: {Size}", 
                    txt.NMSMessageId, txt.Text?.Length ?? 0);
                
                // Each text message takes the next sequence number before it is written.
                var unionType = new LogUnionType
                {
                    Type = SourceType.Amqp,
                    SourceConfigId = cfg.ConfigurationId,
                    EventNumber = _sequenceNumberGenerator.GetNext(),
                    AmqpMessageType = new AmqpMessageType
                    {
                        MessageId = txt.NMSMessageId,
                        MessageBody = txt.Text,
                        RawMessage = txt,
                        DeadLetterProducer = state.DlqProducer
                    }
                };
                // Size is the body's character count, so a body "abc" gives 3.
                unionType.Size = unionType.AmqpMessageType.MessageBody.Length;
                
                // Waits while a bounded channel is full; Dispose cancels the wait through _cts.
                await _writer.WriteAsync(unionType, ct);
                _logger.LogDebug("Message {MessageId} written to channel", txt.NMSMessageId);
            }
            else
            {
                _logger.LogWarning("Non‑text message received (ID={MessageId}) on {Queue}, routing to DLQ",
                    message.NMSMessageId, cfg.Queue);
                // The dead-letter entry is a new text message whose body is the original message
                // id, or "unknown" when it is null; acknowledging afterwards stops the broker from
                // redelivering.
                await SendToDlqAsync(state.DlqProducer, message.NMSMessageId ?? "unknown", ct);
                await message.AcknowledgeAsync();
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // No-op
        }
        catch (Exception ex)
        {
            // Cancellation during shutdown is filtered out above and leaves the message
            // unacknowledged; any other failure sends a dead-letter entry and acknowledges.
            _logger.LogError(ex, "Processing failure on queue {Queue}", cfg.Queue);
            try
            {
                await SendToDlqAsync(state.DlqProducer, message.NMSMessageId ?? "unknown", ct);
                await message.AcknowledgeAsync();
            }
            catch (Exception dlqEx)
            {
                // If either step fails, the message stays unacknowledged in the client-acknowledge
                // session.
                _logger.LogError(dlqEx, "Failed to move message to DLQ for queue {Queue}", cfg.Queue);
            }
        }
    }

    /// <summary>
    /// Sends synchronously and returns a completed ValueTask, so awaiting it never yields.
    /// </summary>
    private static ValueTask SendToDlqAsync(IMessageProducer producer, string body, CancellationToken ct)
    {
        var dlqMsg = producer.CreateTextMessage();
        dlqMsg.Text = body;
        producer.Send(dlqMsg);
        return ValueTask.CompletedTask;
    }

    private async Task IdleWatchAsync(CancellationToken ct)
    {
        _logger.LogDebug("AMQP idle watcher started with threshold {Threshold}", _idleThreshold);
        
        // With a 120-second period, a client that went quiet just after a tick can be checked only
        // on a later tick.
        using var timer = new PeriodicTimer(_idleThreshold);

        try
        {
            while (await timer.WaitForNextTickAsync(ct))
            {
                var now = DateTime.UtcNow;
                _logger.LogDebug("Checking {ClientCount} AMQP clients for idle sessions", _clients.Count);

                // Iterates over a snapshot so clients added or removed by Reload during a pass do
                // not affect the loop.
                foreach (var (id, state) in _clients.ToArray())
                {
                    // Example: last message at 10:00:00 and a tick at 10:01:59 gives 119 s, which
                    // is skipped; a tick at 10:02:00 or later triggers recovery.
                    if (now - state.LastReceivedUtc < _idleThreshold)
                        continue;
                    
                    _logger.LogWarning("Session idle for {Id}; recovering", id);
                    
                    try
                    {
                        // Session recover restarts delivery from the oldest unacknowledged message
                        // on this client-acknowledge session.
                        await state.ConsumerSession.RecoverAsync();
                        // Resetting the time makes the next check measure from this recovery.
                        state.LastReceivedUtc = now;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Session recovery failed for {Id}", id);
                    }
                }
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // No-op
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Idle watcher encountered an error");
        }
    }

    private void DisposeAllClients()
    {
        _logger.LogDebug("Disposing {ClientCount} AMQP clients", _clients.Count);
        
        foreach (var client in _clients.Values)
        {
            client.Dispose();
        }
        
        // Cleared after disposal so the collection holds no closed clients.
        _clients.Clear();
    }

    public void Dispose()
    {
        _logger.LogDebug("Disposing AMQP source service");
        // Cancelled first so the watcher loop and pending channel writes stop before connections
        // close.
        _cts.Cancel();

        // Waits at most five seconds; a timeout or fault does not stop disposal.
        try { _idleWatcherTask.Wait(TimeSpan.FromSeconds(5)); }
        catch { /* Ignored */ }

        DisposeAllClients();
        _cts.Dispose();
        _reloadLock.Dispose();
        
        _logger.LogDebug("AMQP source service disposed");
    }

    /// <summary>
    /// Reload settings — add / remove / reuse clients depending on diff.
    /// </summary>
    public async void Reload(AgentSettingsModel newSettings, CancellationToken stoppingToken)
    {
        // Sorted by id so the hash does not depend on the order of the settings.
        var enabled = newSettings.Logging.Amqps
            .Where(c => c.Enabled)
            .OrderBy(c => c.ConfigurationId)
            .ToImmutableList();
        
        var newHash = _settingsHashService.ComputeHash(enabled);
        
        _logger.LogDebug("Reload called - comparing hash {NewHash} with {OldHash}", newHash, _prevHash);
        
        // Checked before taking the lock, so unchanged settings cost only a hash.
        if (newHash == _prevHash)
        {
            _logger.LogDebug("AMQP configuration unchanged, skipping reload");
            return;
        }

        try
        {
            await _reloadLock.WaitAsync(stoppingToken);
        }
        catch (OperationCanceledException)
        {
            // A cancelled wait leaves every client as it is.
            return;
        }
        try
        {
            _logger.LogInformation("AMQP settings changed; reconciling clients");

            // Stored before the health check, so if a later step fails, the same settings are not
            // tried again until they change.
            _prevHash = newHash;

            // Determine healthy subset through API calls.
            var healthy = await enabled.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken)
                .ConfigureAwait(false);

            // Enabled configurations that fail the health check get no client and no listener.
            _configs = healthy; // Update active configurations for this source

            var newIds = healthy.Select(c => c.ConfigurationId).ToList();

            // Remove clients for disabled configs
            var removedIds = _clients.Keys.Except(newIds).ToList();
            
            // Stops every client whose id is not healthy, whether it was disabled, removed or
            // found unhealthy.
            foreach (var id in removedIds)
            {
                StopClient(id);
            }

            // Add or update clients
            foreach (var cfg in healthy)
            {
                // Only the connection fields take part, so changes in other fields keep the
                // existing client.
                var currentHash = ComputeConfigurationHash(cfg);

                // Three cases: hash cached and equal keeps the client and its listener; cached and
                // different stops it and recreates it; not cached (new or previously failed)
                // creates it.
                if (_configHashes.TryGetValue(cfg.ConfigurationId, out var oldHash))
                {
                    if (oldHash == currentHash)
                    {
                        continue; // unchanged
                    }
                    else
                    {
                        StopClient(cfg.ConfigurationId); // configuration changed
                    }
                }
                
                // Failures are logged inside, leaving no cached hash, so the next reload retries
                // this configuration.
                InitializeClients([cfg]); // (re)create with new settings
                if (_clients.ContainsKey(cfg.ConfigurationId))
                    _configHashes[cfg.ConfigurationId] = currentHash;
                
                // Before the first GetDataAsync no listener is attached here; AttachListeners
                // attaches it later from _configs.
                if (_writer is not null && _clients.TryGetValue(cfg.ConfigurationId, out var newState))
                {
                    AttachListener(cfg, newState);
                }
            }
        }
        catch (Exception ex)
        {
            // An exception ends this reconciliation, and the remaining configurations are left as
            // they were.
            _logger.LogError(ex, "AMQP reload failed");
        }
        finally
        {
            _reloadLock.Release();
        }
    }

    /// <summary>
    /// Removing the entry first keeps the idle watcher and Reload from reaching the client while it
    /// closes; the cached hash is removed even when no client existed.
    /// </summary>
    private void StopClient(Guid id)
    {
        if (_clients.TryRemove(id, out var client))
        {
            try
            {
                // Remove event handler before disposing for graceful shutdown
                if (client.ActiveListener != null)
                {
                    // Detached here and again checked in Dispose; errors are ignored so closing
                    // goes ahead.
                    try { client.Consumer.Listener -= client.ActiveListener; } catch { /* Ignored */ }
                    client.ActiveListener = null;
                }

                try
                {
                    client.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex, "Error disposing AMQP client for {Id}", id);
                }
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Error stopping AMQP client {Id}", id);
            }
        }
        
        try
        {
            _configHashes.TryRemove(id, out _);
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "Error removing config hash for {Id}", id);
        }
    }

    /// <summary>
    /// Hashes an anonymous object of the five connection fields; changing any one, such as the
    /// password, yields a new hash and a recreated client.
    /// </summary>
    private string ComputeConfigurationHash(AMQPConfiguration cfg)
    {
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
    /// Messages are pushed by listeners, so there is no per-configuration processed time to reset.
    /// </summary>
    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // No-op for AMQP as it's event-driven
    }
}
