using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;

using Azure.Messaging.ServiceBus;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Infrastructure.Extensions;
using Gallerel.Agent.PickupService.Sources.ServiceBusQueue.Helpers;

/// <summary>
/// GetData auf einen Service-Bus-Queue
/// </summary>
public class ServiceBusQueueSourceService(
    IOptionsMonitor<SettingsModel> settingsOptions,
    ILogger<ServiceBusQueueSourceService> logger,
    ISequenceNumberGenerator seqGen,
    ServiceBusQueueHelper helper,
    ILogApiService logApiService) : ISourceService, IAsyncDisposable
{
    private readonly ILogger<ServiceBusQueueSourceService> _logger = logger;
    private readonly ISequenceNumberGenerator _seqGen = seqGen;
    private readonly ServiceBusQueueHelper _helper = helper;
    private ChannelWriter<UnionType>? _writer;
    private bool _started;
    private ILogApiService _logApiService = logApiService;

    /// <summary>
    /// Only enabled configs, ordered by SourceConfigId, so the hash does not depend on the order of
    /// entries in the settings.
    /// </summary>
    private ImmutableList<ServiceBusQueueSourceConfiguration> _configs =
        [.. settingsOptions.CurrentValue.ServiceBusQueues.Where(c => c.Enabled).OrderBy(c => c.SourceConfigId)];
    private string _prevHash = SettingsHasher.ComputeHash<ImmutableList<ServiceBusQueueSourceConfiguration>>([.. settingsOptions.CurrentValue.ServiceBusQueues.Where(c => c.Enabled).OrderBy(c => c.SourceConfigId)]);

    //Keep track on running clients & processors
    private readonly ConcurrentDictionary<
        Guid,
        (ServiceBusClient client,
         ServiceBusProcessor processor,
         Func<ProcessMessageEventArgs, Task> msgHandler,
         Func<ProcessErrorEventArgs, Task> errHandler,
         CancellationTokenSource cts)> _processors = new();

    /// <inheritdoc />
    public string SourceName => "ServiceBusQueue";

    public async Task Reload(SettingsModel newSettings, CancellationToken stoppingToken)
    {
        var enabled = newSettings.ServiceBusQueues.Where(c => c.Enabled).OrderBy(c => c.SourceConfigId);
        // Disabled entries are filtered out before hashing, so editing only those never stops or
        // starts a processor.
        var newHash = SettingsHasher.ComputeHash(enabled);
        if (newHash == _prevHash) return;
        // The hash is stored only after the swap below, so if the health check throws, a later
        // push of the same settings tries again.

        // 1) Stop all running processors that are no longer present
        //    (we stop by SourceConfigId; config identity)
        var toStop = _processors.Keys.Except(enabled
            .Where(c => _configs.Any(o => o.SourceConfigId == c.SourceConfigId
                && o.Queue == c.Queue && o.ConnectionString == c.ConnectionString))
            .Select(c => c.SourceConfigId)).ToList();
        // An id whose queue or connection string changed is stopped here too, so step 3 starts it
        // again with the new settings.
        foreach (var id in toStop)
        {
            await StopProcessorAsync(id).ConfigureAwait(false);
        }

        // 2) Swap in-memory configs
        _configs = await enabled.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);
        _prevHash = newHash;

        // 3) If we've already "started", start processors for new configs
        if (_writer == null) return;
        foreach (var cfg in _configs)
        {
            if (_processors.ContainsKey(cfg.SourceConfigId)) continue;
            await StartProcessorAsync(cfg, stoppingToken).ConfigureAwait(false);
        }
    }


    public async Task<bool> GetDataAsync(ChannelWriter<UnionType> writer, CancellationToken ct)
    {
        // Only the first writer is kept; later calls cannot replace it.
        _writer ??= writer;
        // Processors are started once; every later call returns false without starting anything.
        if (_started) return false;
        _started = true;

        // start a processor per configured queue
        foreach (var cfg in await _configs.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, ct))
        {
            await StartProcessorAsync(cfg, ct).ConfigureAwait(false);
        }

        _logger.LogInformation("ServiceBusQueue processors started.");
        // processors run until someone disposes the service
        return false;
    }

    private async Task StartProcessorAsync(ServiceBusQueueSourceConfiguration cfg, CancellationToken hostToken)
    {
        // Combine a child CTS so each processor can be canceled independently or when the host stops
        var cts = CancellationTokenSource.CreateLinkedTokenSource(_rootCts.Token, hostToken);

        // One client per config, so disposing one processor never closes another queue's
        // connection.
        var client = new ServiceBusClient(cfg.ConnectionString);
        // With auto-complete off, each message stays locked until the consumer calls CompleteAsync
        // or DeadLetterAsync. Up to 4 handlers run at once per queue.
        var options = new ServiceBusProcessorOptions
        {
            MaxConcurrentCalls = 4,
            PrefetchCount = 300,
            AutoCompleteMessages = false
        };
        var processor = client.CreateProcessor(cfg.Queue, options);

        // define handlers
        Func<ProcessMessageEventArgs, Task> msgHandler = async args =>
        {
            // A message dropped here is neither completed nor dead-lettered.
            if (_writer is null) return;

            // BinaryData.ToString decodes the body as UTF-8.
            var body = args.Message.Body.ToString();
            if (string.IsNullOrWhiteSpace(body))
            {
                _logger.LogWarning("Empty SBQ message {Seq} on {Queue}", args.Message.SequenceNumber, cfg.Queue);
                // just complete to flush
                await args.CompleteMessageAsync(args.Message, args.CancellationToken).ConfigureAwait(false);
                return;
            }

            // build per-message complete/deadletter delegates
            var union = new UnionType
            {
                Type = SourceType.ServiceBusQueue,
                SourceConfigId = cfg.SourceConfigId,
                EventNumber = _seqGen.GetNext(),
                ServiceBusQueueMessageType = new ServiceBusQueueMessageType
                {
                    Body = body,
                    SequenceNumber = args.Message.SequenceNumber,
                    EnqueuedTime = args.Message.EnqueuedTime,
                    CompleteAsync = (ct2) => args.CompleteMessageAsync(args.Message, ct2),
                    DeadLetterAsync = (ct2) => args.DeadLetterMessageAsync(args.Message, cancellationToken: ct2)
                }
            };

            // Block when full → backpressure
            await _writer.WriteAsync(union, cts.Token).ConfigureAwait(false);
        };

        Func<ProcessErrorEventArgs, Task> errHandler = args =>
        {
            _logger.LogError(
                args.Exception,
                "SBQ error on queue {Queue}, EntityPath {EntityPath}",
                cfg.Queue, args.EntityPath);
            return Task.CompletedTask;
        };

        // The exact delegate instances are stored in the tuple so StopProcessorAsync can
        // unsubscribe them.
        processor.ProcessMessageAsync += msgHandler;
        processor.ProcessErrorAsync += errHandler;

        // The entry is registered before starting, so a failed start still leaves something to
        // clean up, and Reload's ContainsKey check will skip this id.
        _processors[cfg.SourceConfigId] = (client, processor, msgHandler, errHandler, cts);

        // start pulling in the background
        await processor.StartProcessingAsync(cts.Token).ConfigureAwait(false);
        _logger.LogInformation("Started SBQ processor for {Queue}", cfg.Queue);
    }

    private async Task StopProcessorAsync(Guid configId)
    {
        // TryRemove makes a second stop of the same id a no-op.
        if (!_processors.TryRemove(configId, out var tuple)) return;
        var (client, processor, msgHandler, errHandler, cts) = tuple;

        // Cancel our child CTS (used by writer)
        await cts.CancelAsync();

        // Canceling first releases a handler blocked on a full channel, so stopping does not wait
        // on it.
        try
        {
            // Stop the processor gracefully
            await processor.StopProcessingAsync().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error stopping SBQ processor {Id}", configId);
        }
        finally
        {
            // This runs even when stopping fails, so the processor, client and token source are
            // always disposed.
            processor.ProcessMessageAsync -= msgHandler;
            processor.ProcessErrorAsync -= errHandler;
            await processor.DisposeAsync().ConfigureAwait(false);
            await client.DisposeAsync().ConfigureAwait(false);
            cts.Dispose();
        }
    }


    public async ValueTask DisposeAsync()
    {
        // Canceling the root cancels every linked child token at once, before each processor is
        // stopped in turn.
        await _rootCts.CancelAsync();
        // Snapshot the keys, since StopProcessorAsync removes entries while this loop runs.
        foreach (var id in _processors.Keys.ToList())
        {
            await StopProcessorAsync(id).ConfigureAwait(false);
        }
        // The root is disposed last, after every child token source linked to it has been
        // disposed.
        _rootCts.Dispose();
    }

    // Root CTS cancels all child processors when service is canceled
    private readonly CancellationTokenSource _rootCts = new();
}
