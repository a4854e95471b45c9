/*
 * Feeds Azure Service Bus queue messages into a shared pipeline channel, running one processor for
 * each enabled and healthy queue configuration. Each non-empty message is wrapped in a
 * LogUnionType that carries callbacks to complete, dead-letter or back out the message later,
 * because auto-complete is off. GetDataAsync captures the writer and starts the processors once.
 * Reload compares settings by hash, stops processors whose configs are gone or changed, and starts
 * new ones. All of this shares the _processors dictionary, keyed by ConfigurationId, which holds
 * everything needed to stop and dispose a processor; Dispose cancels the root token and tears
 * every entry down.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Text.Json;
using System.Threading;
using System.Threading.Channels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Azure.Messaging.ServiceBus;

using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Models;
using Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging.Helpers;
using Gallerel.Agent.PickupService.Extensions;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.PickupService.DataPipelines.ServiceBus.Logging;

/// <summary>
/// Reads messages from Azure Service Bus Queues.
/// </summary>
public class ServiceBusQueueDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>, IDisposable
{
    /// <summary>
    /// Passed to the health check and used in log messages to identify this collector's sources.
    /// </summary>
    public string SourceName => "ServiceBusQueue";

    private readonly ILogger<ServiceBusQueueDataCollector> _logger;
    private readonly ISequenceNumberGeneratorService _seqGen;
    private readonly ISettingsHashService _settingsHashService;

    /// <summary>
    /// Holds enabled configs sorted by ConfigurationId; Reload replaces it with only the healthy
    /// subset, which the next GetDataAsync would start from.
    /// </summary>
    private ImmutableList<ServiceBusQueueConfiguration> _configs =
        ImmutableList<ServiceBusQueueConfiguration>.Empty;

    // Cancellation Token Source -- shared baseline for all Service Bus processors
    private readonly CancellationTokenSource _rootCts = new();

    // Service Bus processors per config
    private readonly ConcurrentDictionary<
        Guid,
        (ServiceBusClient client, ServiceBusProcessor proc,
         Func<ProcessMessageEventArgs, System.Threading.Tasks.Task> msgHandler,
         Func<ProcessErrorEventArgs, System.Threading.Tasks.Task> errHandler,
         CancellationTokenSource cts,
         string hash, ServiceBusSender backoutSender)
    > _processors = new();

    // Channel writer
    private ChannelWriter<LogUnionType> _writer;

    // store hash of last-applied settings
    private string _prevHash;

    private readonly ILogApiService _logApiService;

    /// <summary>
    /// Guards GetDataAsync so processors are started at most once; Reload handles every later
    /// start.
    /// </summary>
    private bool _started;

    /// <summary>
    /// Seeds the collector with the initial settings.
    /// </summary>
    public ServiceBusQueueDataCollector(
        IOptionsMonitor<AgentSettingsModel> settingsOptions,
        ILogger<ServiceBusQueueDataCollector> logger,
        ISequenceNumberGeneratorService seqGen,
        ILogApiService logApiService,
        ISettingsHashService settingsHashService)
    {
        _logger = logger;
        _seqGen = seqGen;
        _logApiService = logApiService;

        // seed from current settings
        _configs =
            [
                .. settingsOptions.CurrentValue.Logging.ServiceBusQueues
                  .Where(c => c.Enabled)
                  .OrderBy(c => c.ConfigurationId)
            ];

        _settingsHashService = settingsHashService;

        // seed the hash so the first Reload() run can diff
        _prevHash = settingsHashService.ComputeHash(_configs);

        _logger.LogDebug("ServiceBusQueueDataCollector initialized with {ConfigCount} configurations, hash: {Hash}",
            _configs.Count, _prevHash);
    }

    /// <summary>
    /// Every path returns false. The first non-null writer is kept and later writers are ignored.
    /// Configs are filtered by GetHealthyConfigurationAsync, then started one at a time; a config
    /// that fails to start is counted but not retried here.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<LogUnionType> writer, CancellationToken stoppingToken)
    {
        _logger.LogDebug("GetDataAsync called for ServiceBusQueue with {ConfigCount} configurations", _configs.Count);

        if (_writer is null)
        {
            _writer = writer;
        }

        if (_started == true)
        {
            _logger.LogDebug("ServiceBusQueue processors already started, skipping");
            return false;
        }

        // Set before the health check, so a call that finds no healthy source still marks the
        // collector started and later calls do not try again.
        _started = true;

        // Check if configurations are healthy to run
        var healthyConfigSources = await _configs
            .GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);

        if (healthyConfigSources.Count == 0)
        {
            _logger.LogDebug("No {SourceName} sources configured or Enabled. Skipping.", SourceName);
            return false;
        }

        _logger.LogDebug("Starting {HealthyCount} ServiceBusQueue processors", healthyConfigSources.Count);

        // 1) Start all the enabled queues
        int startedCount = 0;
        // Starts run sequentially; one failing config returns false from StartProcessorAsync and
        // does not stop the rest.
        foreach (var cfg in healthyConfigSources)
        {
            var success = await StartProcessorAsync(cfg, stoppingToken).ConfigureAwait(false);
            if (success)
            {
                startedCount++;
            }
        }

        _logger.LogInformation("ServiceBusQueue processors started: {StartedCount}/{TotalCount}",
            startedCount, healthyConfigSources.Count);

        return false; // Continuous processing, don't exit
    }

    /// <summary>
    /// Runs synchronously and blocks on the async stop, health-check and start calls. Sorting by
    /// ConfigurationId gives the same sequence to hash when the same configs are listed in a
    /// different order.
    /// </summary>
    public void Reload(AgentSettingsModel newSettings, CancellationToken stoppingToken)
    {
        _logger.LogDebug("Reload called for ServiceBusQueue");

        // This is a deferred LINQ query, so it is re-evaluated each time it is enumerated: for the
        // hash, the id list and the health check.
        var fresh = newSettings.Logging.ServiceBusQueues
            .Where(c => c.Enabled)
            .OrderBy(c => c.ConfigurationId);

        var newHash = _settingsHashService.ComputeHash(fresh);
        _logger.LogDebug("Comparing hash {NewHash} with {OldHash}", newHash, _prevHash);

        if (newHash == _prevHash)
        {
            _logger.LogDebug("ServiceBusQueue configuration unchanged, skipping reload");
            return;
        }

        // The hash is stored before any processor is restarted, so a start that fails below is not
        // retried until the settings change again.
        _prevHash = newHash;
        _logger.LogInformation("ServiceBusQueue configuration changed, reloading processors");

        // 1) Handle removed configs
        var newIds = fresh.Select(c => c.ConfigurationId).ToList();
        // Removal is decided against the enabled set before health filtering, so only ids no
        // longer present and enabled are stopped here.
        var toRemove = _processors.Keys.Except(newIds).ToList();

        _logger.LogDebug("Stopping {RemoveCount} ServiceBusQueue processors", toRemove.Count);
        foreach (var id in toRemove)
        {
            StopProcessorAsync(id).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        // The health-checked subset becomes the working config list, replacing the previous one.
        _configs = fresh
            .GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken)
            .GetAwaiter().GetResult();

        // 2) Handle new or updated configs
        int added = 0, addSuccess = 0, updated = 0, updSuccess = 0;

        // Until GetDataAsync has supplied a writer, no processor is started; the updated _configs
        // is what the first GetDataAsync call will start.
        if (_writer is not null)
        {
            foreach (var cfg in _configs)
            {
                // This hash covers only connection and routing fields, so editing something like
                // DisplayName changes _prevHash but does not restart a running processor.
                var cfgHash = ComputeConfigurationHash(cfg);
                bool recentlyUpdated = false;

                // a) stop if hash changed
                if (_processors.TryGetValue(cfg.ConfigurationId, out var running) &&
                    running.hash != cfgHash)
                {
                    StopProcessorAsync(cfg.ConfigurationId).ConfigureAwait(false).GetAwaiter().GetResult();
                    // StopProcessorAsync removed the entry, so the ContainsKey check below
                    // restarts it, and the flag counts it as an update rather than an add.
                    recentlyUpdated = true;
                    updated++;
                }

                // b) (re)start
                if (!_processors.ContainsKey(cfg.ConfigurationId))
                {
                    var success = StartProcessorAsync(cfg, stoppingToken).ConfigureAwait(false).GetAwaiter().GetResult();
                    if (success)
                    {
                        if (recentlyUpdated) updSuccess++;
                        else addSuccess++;
                    }
                    // Example: one new config that starts and one changed config that fails to
                    // restart give added=1, addSuccess=1, updated=1, updSuccess=0.
                    if (!recentlyUpdated) added++;
                }
            }
        }

        _logger.LogInformation("ServiceBusQueue Reload completed: {AddedSuccess}/{AddedCount} added, {RemovedCount} removed, {UpdatedSuccess}/{UpdatedCount} updated, total: {TotalCount}",
            addSuccess, added, toRemove.Count, updSuccess, updated, _configs.Count);
    }

    /// <summary>
    /// Hashes an anonymous object of the fields that decide which namespace, credentials and queues
    /// a processor uses; ConfigurationId, DisplayName and Enabled are left out.
    /// </summary>
    private string ComputeConfigurationHash(ServiceBusQueueConfiguration cfg)
    {
        return _settingsHashService.ComputeHash(new
        {
            cfg.ConnectionString,
            cfg.HostName,
            cfg.AppRegistration.TenantId,
            cfg.AppRegistration.ClientId,
            cfg.AppRegistration.ClientSecret,
            cfg.AppRegistration.UseAppRegistration,
            cfg.Queue,
            cfg.BackoutQueue,
            cfg.LogAPI,
            cfg.UseConfigurationDatabase,
            cfg.ConfigurationDatabaseConnectionString
        });
    }

    /// <summary>
    /// Returns false if the client or processor cannot be created or if starting fails, and in
    /// either case leaves no entry in _processors. The linked token is cancelled by Dispose through
    /// _rootCts or by host shutdown through hostToken, and the _processors entry owns it until
    /// StopProcessorAsync disposes it.
    /// </summary>
    private async System.Threading.Tasks.Task<bool> StartProcessorAsync(ServiceBusQueueConfiguration cfg, CancellationToken hostToken)
    {
        _logger.LogDebug("Starting ServiceBusQueue processor for config {ConfigId}, queue: {Queue}", cfg.ConfigurationId, cfg.Queue);

        var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_rootCts.Token, hostToken);

        var (processor, backoutSender, client) = GetProcessor(cfg);

        // GetProcessor returns all nulls on failure and has already disposed any client it
        // created.
        if (processor is null || client is null)
        {
            linkedCts.Dispose();
            return false;
        }

        // MSG handler
        async System.Threading.Tasks.Task msgHandler(ProcessMessageEventArgs args)
        {
            // Returns without settling the message.
            if (_writer == null)
                return;

            // BinaryData.ToString decodes the body as UTF-8.
            var body = args.Message.Body.ToString();
            // Blank bodies are logged and left unsettled; they never reach the channel.
            if (string.IsNullOrWhiteSpace(body))
            {
                _logger.LogWarning("Empty ServiceBusQueue message {Seq} on queue '{Queue}'",
                    args.Message.SequenceNumber, cfg.Queue);
                return;
            }

            _logger.LogDebug("Processing ServiceBusQueue message {Seq} from queue '{Queue}' (config {ConfigId} '{DisplayName}')",
                args.Message.SequenceNumber, cfg.Queue, cfg.ConfigurationId, cfg.DisplayName);

            // The callbacks capture args so a downstream consumer can settle the message later.
            // BackoutAsync copies the received message to the backout queue and then completes the
            // original; if the send throws, the original is not completed. BackoutAsync is null
            // when no backout queue is configured.
            var sbqType = new ServiceBusQueueMessageType
            {
                Body = body,
                SequenceNumber = args.Message.SequenceNumber,
                EnqueuedTime = args.Message.EnqueuedTime,
                CompleteAsync = async (ct) => await args.CompleteMessageAsync(args.Message, ct),
                DeadLetterAsync = async (ct) => await args.DeadLetterMessageAsync(args.Message, null, null, ct),
                BackoutAsync = backoutSender != null
                    ? async (ct) => { var om = new ServiceBusMessage(args.Message); await backoutSender.SendMessageAsync(om, ct); await args.CompleteMessageAsync(args.Message, ct); }
                    : null
            };

            // Size is the string length in UTF-16 chars, so a body of "abc" gives 3. EventNumber
            // comes from the shared sequence generator.
            var log = new LogUnionType
            {
                Type = SourceType.ServiceBusQueue,
                SourceConfigId = cfg.ConfigurationId,
                EventNumber = _seqGen.GetNext(),
                ServiceBusQueueMessageType = sbqType,
                Size = sbqType.Body.Length
            };

            // Cancelling the linked token, on stop or shutdown, ends a pending write with an
            // exception instead of leaving the handler waiting.
            await _writer.WriteAsync(log, linkedCts.Token).ConfigureAwait(false);
        }

        // ERR handler
        async System.Threading.Tasks.Task errHandler(ProcessErrorEventArgs args)
        {
            // Only logs; it does not stop or remove the processor.
            _logger.LogError(args.Exception,
                "SBQ error on queue '{Queue}', EntityPath '{EntityPath}'",
                cfg.Queue,
                args.EntityPath);
        }

        // The Service Bus SDK requires both handlers to be set before StartProcessingAsync.
        processor.ProcessMessageAsync += msgHandler;
        processor.ProcessErrorAsync += errHandler;

        // The entry is stored before starting so the handler delegates can be unsubscribed later
        // and Reload can compare the stored hash.
        _processors[cfg.ConfigurationId] = (client, processor, msgHandler, errHandler, linkedCts, ComputeConfigurationHash(cfg), backoutSender);

        try
        {
            await processor.StartProcessingAsync(linkedCts.Token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to start Service Bus Queue processor for config '{ConfigName}', queue: {Queue}", cfg.DisplayName, cfg.Queue);

            // Clean up the failed processor
            processor.ProcessMessageAsync -= msgHandler;
            processor.ProcessErrorAsync -= errHandler;
            await processor.DisposeAsync().ConfigureAwait(false);

            if (backoutSender is not null)
            {
                await backoutSender.DisposeAsync().ConfigureAwait(false);
            }

            await client.DisposeAsync().ConfigureAwait(false);
            linkedCts.Dispose();
            _processors.TryRemove(cfg.ConfigurationId, out _);

            return false;
        }

        _logger.LogInformation("Started ServiceBusQueue processor for queue '{Queue}'",
            cfg.Queue);

        return true;
    }

    /// <summary>
    /// Creates the client through ServiceBusClientHelper, a sender only when BackoutQueue is
    /// non-blank, and a processor for cfg.Queue. Any exception disposes the client synchronously
    /// and yields a tuple of nulls.
    /// </summary>
    private (ServiceBusProcessor Processor, ServiceBusSender BackoutSender, ServiceBusClient Client) GetProcessor(ServiceBusQueueConfiguration cfg)
    {
        ServiceBusClient? client = null;
        try
        {
            client = ServiceBusClientHelper.CreateServiceBusClient(cfg, _logger)
                ?? throw new InvalidOperationException("Failed to create ServiceBusClient - returned null");

            ServiceBusSender? backoutSender = null;
            if (!string.IsNullOrWhiteSpace(cfg.BackoutQueue))
            {
                backoutSender = client.CreateSender(cfg.BackoutQueue);
            }

            // Up to 4 messages are handled at once, and up to 300 are prefetched. With
            // auto-complete off, each message is settled only through the callbacks built in the
            // message handler.
            var processorOptions = new ServiceBusProcessorOptions
            {
                MaxConcurrentCalls = 4,
                PrefetchCount = 300,
                AutoCompleteMessages = false
            };

            var processor = client.CreateProcessor(cfg.Queue, processorOptions);
            return (processor, backoutSender, client);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Creating processor failed for ServiceBusQueue configuration '{ConfigName}', queue: '{Queue}'. Processor will not be started.", cfg.DisplayName, cfg.Queue);
            client?.DisposeAsync().AsTask().GetAwaiter().GetResult();
            return (null, null, null);
        }
    }

    /// <summary>
    /// TryRemove comes first, so stopping an id with no entry does nothing and a second stop of the
    /// same id finds nothing to stop.
    /// </summary>
    private async System.Threading.Tasks.Task StopProcessorAsync(Guid configId)
    {
        _logger.LogDebug("Stopping ServiceBusQueue processor for config {ConfigId}", configId);

        if (_processors.TryRemove(configId, out var triple))
        {
            var (client, processor, msgHandler, errHandler, cts, _, backoutSender) = triple;
            // Cancelling before StopProcessingAsync aborts any handler waiting on the channel,
            // since stopping waits for in-flight handlers to finish.
            await cts.CancelAsync();
            try
            {
                await processor.StopProcessingAsync().ConfigureAwait(false);
                _logger.LogDebug("ServiceBusQueue processor stopped for config {ConfigId}", configId);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error stopping SBQ processor {Id}", configId);
            }
            finally
            {
                // The finally block unsubscribes and disposes even when StopProcessingAsync
                // throws; the client is disposed after the processor and sender created from it.
                processor.ProcessMessageAsync -= msgHandler;
                processor.ProcessErrorAsync -= errHandler;
                await processor.DisposeAsync().ConfigureAwait(false);

                if (backoutSender is not null)
                {
                    await backoutSender.DisposeAsync().ConfigureAwait(false);
                }

                await client.DisposeAsync().ConfigureAwait(false);
                cts.Dispose();
            }
        }
    }

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
    }

    /// <summary>
    /// Cancelling the root token cancels every linked token at once. Stops then run concurrently,
    /// any exception from them is logged, and the root source is disposed only after all stops are
    /// awaited.
    /// </summary>
    public void Dispose()
    {
        _logger.LogDebug("Disposing ServiceBusQueueDataCollector, disposing {ProcessorCount} processors", _processors.Count);
        _rootCts.Cancel();
        var stops = new List<System.Threading.Tasks.Task>();
        foreach (var id in _processors.Keys.ToList())
        {
            stops.Add(StopProcessorAsync(id));
        }

        try
        {
            System.Threading.Tasks.Task.WhenAll(stops).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error stopping ServiceBusQueue processors during dispose");
        }

        _rootCts.Dispose();
        _logger.LogDebug("ServiceBusQueueDataCollector disposed");
    }
}
