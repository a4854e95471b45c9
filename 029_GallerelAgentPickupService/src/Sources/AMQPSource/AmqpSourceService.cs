/*
 * Turns each enabled AMQP configuration into a started connection with a consumer session and a
 * dead-letter producer, stored in _clients by SourceConfigId. Listeners are attached only once
 * GetDataAsync supplies a channel writer. From then on, each text message becomes a UnionType that
 * carries the raw message and the DLQ producer, so later handlers can acknowledge or dead-letter
 * it, while non-text or failing messages are dead-lettered and acknowledged here. Reload rebuilds
 * every client under a semaphore when the enabled-config hash changes, and a background watcher
 * recovers consumer sessions that have been idle too long.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Apache.NMS;
using Apache.NMS.AMQP;
using Gallerel.Agent.PickupService.Sources.AMQPSource.Metrics;
using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

namespace Gallerel.Agent.PickupService.Sources.AMQPSource;

/// <summary>
/// Pollingless, event‑driven AMQP source with configuration reload.
/// Uses Apache.NMS with DLQ and health monitoring.
/// </summary>
public sealed class AmqpSourceService : ISourceService, IDisposable
{
    public string SourceName => "AMQP";

    // ── Health & recovery ────────────────────────────────────────────────
    private readonly TimeSpan _idleThreshold = TimeSpan.FromMinutes(2);

    // ── Logging & client state ──────────────────────────────────────────
    private readonly ILogger<AmqpSourceService> _logger;
    private readonly ILogApiService _logApi;
    private readonly ISequenceNumberGenerator _seq;
    /// <summary>
    /// A concurrent map because the idle watcher enumerates it while Reload and Dispose clear and
    /// refill it; listeners do not read it, since each captures its own state.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, AmqpClientState> _clients = new();
    /// <summary>
    /// Cancelled only in Dispose; its token stops the idle watcher and any pending channel write
    /// inside a listener.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Lets only one Reload dispose and recreate clients at a time.
    /// </summary>
    private readonly SemaphoreSlim _reloadLock = new(1, 1);

    // ── Configuration hot‑swap fields ───────────────────────────────────
    private ImmutableList<AMQPSourceConfiguration> _configs;
    /// <summary>
    /// Stays null until the first GetDataAsync call and is never reset, so once it is set every
    /// later Reload re-attaches listeners straight away.
    /// </summary>
    private ChannelWriter<UnionType>? _writer;
    private readonly Task _idleWatcherTask;
    /// <summary>
    /// Hash of the last applied enabled list; Reload compares against it to skip settings pushes
    /// that change nothing.
    /// </summary>
    private string _prevHash;

    // ────────────────────────────────────────────────────────────────────
    // Nested private class to hold per‑client state
    private sealed class AmqpClientState : IDisposable
    {
        public required IConnection Connection { get; init; }
        public required ISession ConsumerSession { get; init; }
        public required IMessageConsumer Consumer { get; init; }
        public required ISession DlqSession { get; init; }
        public required IMessageProducer DlqProducer { get; init; }
        /// <summary>
        /// Kept so Dispose can unsubscribe the exact delegate AttachListeners added.
        /// </summary>
        public MessageListener ActiveListener { get; set; }
        /// <summary>
        /// Starts at creation time, so a new client gets a full idle threshold before its first
        /// recovery.
        /// </summary>
        public DateTime LastReceivedUtc { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// Unsubscribes the listener first so no new callbacks arrive, then closes the consumer
        /// side, then the DLQ side, and the connection last; each close is separately guarded so
        /// one failure does not skip the rest.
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

                TryClose(() => Consumer.Close());
                TryClose(() => ConsumerSession.Close());
                TryClose(() => DlqProducer.Close());
                TryClose(() => DlqSession.Close());
                TryClose(() => Connection.Close());
            }
            catch { /* best‑effort cleanup */ }
        }
    }

    // ────────────────────────────────────────────────────────────────────
    public AmqpSourceService(
        IOptionsMonitor<SettingsModel> settings,
        ISequenceNumberGenerator seq,
        ILogger<AmqpSourceService> logger,
        ILogApiService logApi)
    {
        _logger = logger;
        _logApi = logApi;
        _seq = seq;

        // The constructor keeps only enabled entries, sorted by id, and hashes that list as the
        // baseline for Reload.
        _configs = settings.CurrentValue.AMQPs
                            .Where(c => c.Enabled)
                            .OrderBy(c => c.SourceConfigId)
                            .ToImmutableList();
        _prevHash = _configs.ComputeHash();

        // Connections are created and started here, but messages are not consumed through a
        // listener until GetDataAsync provides a writer.
        InitializeClients(_configs);
        // Runs on the thread pool until Dispose cancels _cts.
        _idleWatcherTask = Task.Run(() => IdleWatchAsync(_cts.Token));
    }

    // ────────────────────────────────────────────────────────────────────
    public async Task Reload(SettingsModel newSettings, CancellationToken stoppingToken)
    {
        ImmutableList<AMQPSourceConfiguration> enabled =
            [.. newSettings.AMQPs.Where(c => c.Enabled)];
        var newHash = enabled.ComputeHash();
        // This comparison happens before the lock is taken, so an unchanged push never waits on a
        // rebuild in progress.
        if (newHash == _prevHash)
            return; // no real change → nothing to do

        // Awaited outside the try, so a cancelled wait never releases a lock it did not take.
        await _reloadLock.WaitAsync(stoppingToken);
        try
        {
            _logger.LogInformation("AMQP settings changed, re‑building {Count} clients",
                                   enabled.Count);
            // The hash is recorded only after the rebuild completes, so if the rebuild throws, a
            // later push of the same settings tries again.

            // 1. Dispose existing clients & listeners
            DisposeAllClients();

            _logger.LogDebug("Waiting briefly for socket cleanup...");
            await Task.Delay(TimeSpan.FromMilliseconds(250), stoppingToken);

            // 2. Replace configuration list
            _configs = await enabled.GetHealthyConfigurationAsync(_logApi, _logger, SourceName, stoppingToken);

            // 3. Re‑create clients
            InitializeClients(_configs);
            _prevHash = newHash;

            // 4. If source is already running, attach listeners immediately
            if (_writer != null)
            {
                // When no writer exists yet, GetDataAsync attaches listeners later against
                // whatever _configs holds at that time.
                AttachListeners();
            }
        }
        finally
        {
            _reloadLock.Release();
        }
    }

    // ────────────────────────────────────────────────────────────────────
    public Task<bool> GetDataAsync(ChannelWriter<UnionType> writer, CancellationToken ct)
    {
        // Only the first caller installs its writer and attaches listeners; later calls with any
        // writer change nothing.
        if (Interlocked.CompareExchange(ref _writer, writer, null) == null)
        {
            AttachListeners();
            _logger.LogDebug("AMQP listeners attached for {Count} configurations",
                             _configs.Count);
        }
        // Returns false at once without waiting; data reaches the channel only through listener
        // callbacks.
        return Task.FromResult(false);
    }

    // ────────────────────────────────────────────────────────────────────
    // Initialisation helpers
    // ────────────────────────────────────────────────────────────────────
    private void InitializeClients(IEnumerable<AMQPSourceConfiguration> configs)
    {
        // Each config is tried separately, so one unreachable broker does not stop the others; a
        // failed config gets no _clients entry, and AttachListeners skips it.
        foreach (var cfg in configs)
        {
            try
            {
                CreateAmqpClient(cfg);
                _logger.LogDebug("Initialized AMQP client {Id}", cfg.SourceConfigId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to initialize AMQP client {Id}", cfg.SourceConfigId);
                AmqpProcessingMetrics.IncrementErrors();
            }
        }
    }

    /// <summary>
    /// Creates Connection, ConsumerSession (INDIVIDUAL_ACK) and DLQ producer session for a config.
    /// </summary>
    private void CreateAmqpClient(AMQPSourceConfiguration cfg)
    {
        var factory = new NmsConnectionFactory(cfg.ConnectionString);
        var connection = factory.CreateConnection(cfg.Username, cfg.Password);
        try
        {
            // The connection is started before any sessions are created on it.
            connection.Start();

            // ─────────────── Consumer session / queue (INDIVIDUAL_ACK) ───────────────
            var consumerSession = connection.CreateSession(AcknowledgementMode.IndividualAcknowledge);
            var queue = consumerSession.GetQueue(cfg.Queue);
            var consumer = consumerSession.CreateConsumer(queue);

            // ─────────────── Dedicated DLQ session (AUTO_ACK) ───────────────
            var dlqSession = connection.CreateSession(AcknowledgementMode.AutoAcknowledge);
            var dlqQueue = dlqSession.GetQueue(cfg.DeadLetterQueue);
            var dlqProducer = dlqSession.CreateProducer(dlqQueue);

            // The client is stored only after all five objects exist, so a partial failure never
            // leaves a half-built entry.
            _clients[cfg.SourceConfigId] = new AmqpClientState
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
            // Closes the connection on any setup failure and rethrows, so InitializeClients logs
            // the error and counts it.
            TryClose(() => connection.Close());
            throw;
        }
    }

    /// <summary>
    /// Registers the NMS listener for each configured client.
    /// </summary>
    private void AttachListeners()
    {
        // Walks _configs and looks each id up in _clients, so configs whose client failed to
        // initialise are silently skipped.
        foreach (var cfg in _configs)
        {
            if (_clients.TryGetValue(cfg.SourceConfigId, out var state))
            {
                try
                {
                    var listener = CreateMessageListener(cfg, state);
                    state.Consumer.Listener += listener;
                    state.ActiveListener = listener;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to attach listener for {Id}",
                                     cfg.SourceConfigId);
                }
            }
        }
    }

    // ────────────────────────────────────────────────────────────────────
    // Listener + processing
    // ────────────────────────────────────────────────────────────────────
    private MessageListener CreateMessageListener(
        AMQPSourceConfiguration cfg, AmqpClientState state)
    {
        // The closure captures this config and client state, so each message is handled against
        // the client it arrived on and uses the service-wide cancellation token.
        return ToMessageListener(msg => ProcessMessageAsync(msg, cfg, state, _cts.Token), _logger);
    }

    /// <summary>
    /// Wraps an async delegate in a synchronous listener so we can
    /// log unhandled exceptions that bubble out of fire‑and‑forget ValueTask calls.
    /// </summary>
    private static MessageListener ToMessageListener(
        Func<IMessage, ValueTask> asyncHandler,
        ILogger log)
    {
        return (IMessage message) =>
        {
            var valueTask = asyncHandler(message);

            // A synchronously successful handler has nothing left to observe; any other outcome,
            // including a synchronous fault, goes through AsTask so the result is inspected.
            if (valueTask.IsCompletedSuccessfully)
                return;

            valueTask.AsTask().ContinueWith(t =>
            {
                // Only faulted tasks carry an Exception, so cancellations are not logged;
                // GetBaseException unwraps the AggregateException to its root cause.
                if (t.Exception is { } ex)
                    log.LogError(ex.GetBaseException(),
                                 "Unhandled exception in AMQP listener");
            },
                TaskScheduler.Default);
        };
    }

    /// <summary>
    /// Text messages are not acknowledged here; the RawMessage travels in the UnionType so a
    /// downstream handler can acknowledge it, and only non-text or failed messages are acknowledged
    /// in this method.
    /// </summary>
    private async ValueTask ProcessMessageAsync(
        IMessage message, AMQPSourceConfiguration cfg, AmqpClientState state, CancellationToken ct)
    {
        // Set before anything else, so even a message that fails or arrives with no writer still
        // counts as activity for the watchdog.
        state.LastReceivedUtc = DateTime.UtcNow;   // watchdog bookkeeping
        // Scoped to the whole method by using, so the measured span includes the channel write and
        // any DLQ handling.
        using var _ = AmqpProcessingMetrics.StartReceiveTimer();

        try
        {
            // With no writer the message returns unacknowledged.
            if (_writer is null)
                return;

            if (message is ITextMessage textMsg)
            {
                var item = new UnionType
                {
                    Type = SourceType.Amqp,
                    SourceConfigId = cfg.SourceConfigId,
                    EventNumber = _seq.GetNext(),
                    AmqpMessageType = new AmqpMessageType
                    {
                        MessageId = textMsg.NMSMessageId,
                        MessageBody = textMsg.Text,
                        RawMessage = textMsg,
                        DeadLetterProducer = state.DlqProducer
                    }
                };

                // Awaited with the service token, so Dispose can cancel a pending write; that
                // cancellation is swallowed below and the message stays unacknowledged.
                await _writer.WriteAsync(item, ct);
                AmqpProcessingMetrics.IncrementMessagesRead();
            }
            else
            {
                _logger.LogWarning(
                    "Non‑text message received (ID={MessageId}) on {Queue}, routing to DLQ",
                    message.NMSMessageId, cfg.Queue);
                // Only the message id, or "unknown", is sent as the dead-letter body, not the
                // message content.
                await SendToDlqAsync(state.DlqProducer, message.NMSMessageId ?? "unknown", ct);
                await message.AcknowledgeAsync();       // ack the poison message itself
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // expected during shutdown
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Processing failure on queue {Queue}", cfg.Queue);
            AmqpProcessingMetrics.IncrementErrors();

            // Attempt immediate DLQ routing for faulty messages
            try
            {
                // The dead-letter body is the text for a text message and otherwise the id; the
                // acknowledgement is reached only if the send succeeds, so a failed DLQ send
                // leaves the message unacknowledged.
                await SendToDlqAsync(state.DlqProducer,
                    (message as ITextMessage)?.Text ?? message.NMSMessageId ?? "unknown", ct);
                await message.AcknowledgeAsync();
            }
            catch (Exception dlqEx)
            {
                _logger.LogError(dlqEx, "Failed to move message to DLQ for queue {Queue}", cfg.Queue);
            }
        }
    }

    /// <summary>
    /// Sends message body to the configured dead‑letter queue.
    /// </summary>
    private static ValueTask SendToDlqAsync(IMessageProducer producer, string body, CancellationToken ct)
    {
        var dlqMsg = producer.CreateTextMessage();
        dlqMsg.Text = body;
        // Send is synchronous, so the returned ValueTask is always already complete.
        producer.Send(dlqMsg);
        return ValueTask.CompletedTask;
    }

    private async Task IdleWatchAsync(CancellationToken ct)
    {
        // The first check happens one full threshold after startup.
        using var timer = new PeriodicTimer(_idleThreshold);

        try
        {
            // Cancellation makes WaitForNextTickAsync throw OperationCanceledException, which the
            // filtered catch below treats as shutdown.
            while (await timer.WaitForNextTickAsync(ct))
            {
                var now = DateTime.UtcNow;
                // Works on a snapshot, so a Reload clearing the map during recovery does not break
                // the loop.
                foreach (var (id, state) in _clients.ToArray())          // ToArray to avoid mutation while enumerating
                {
                    if (now - state.LastReceivedUtc < _idleThreshold)
                        continue;

                    _logger.LogWarning("Session idle for {Id}; recovering", id);
                    try
                    {
                        // NMS session recovery restarts delivery from the oldest unacknowledged
                        // message on that session.
                        await state.ConsumerSession.RecoverAsync(); // NMS session recovery
                        // Resetting to now means an idle client waits another full threshold;
                        // since the check uses strict less-than, a gap of exactly two minutes at
                        // the next tick triggers recovery again.
                        state.LastReceivedUtc = now;                        // reset watchdog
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
            /* graceful shutdown */
        }
        catch (Exception ex)
        {
            // Any other exception ends the loop, and the watcher is not restarted.
            _logger.LogError(ex, "Idle watcher encountered an error");
        }
    }

    private static void TryClose(Action close)
    {
        try { close(); }
        catch { /* best‑effort cleanup */ }
    }

    private void DisposeAllClients()
    {
        foreach (var state in _clients.Values)
            state.Dispose();

        // Clearing after disposal prevents the watcher from recovering sessions that are already
        // closed.
        _clients.Clear();
    }

    public void Dispose()
    {
        _logger.LogDebug("Disposing AMQP source service");
        // Cancels first, so the watcher and pending channel writes stop before their clients are
        // closed.
        _cts.Cancel();

        // Waits at most five seconds; if the watcher is still running, disposal proceeds anyway.
        try { _idleWatcherTask.Wait(TimeSpan.FromSeconds(5)); }
        catch { /* ignore */ }

        DisposeAllClients();
        _cts.Dispose();
        _reloadLock.Dispose();
        _logger.LogDebug("AMQP source service disposed");
    }
}
