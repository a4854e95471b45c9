using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Threading.Channels;

using Azure.Messaging.EventHubs;
using Azure.Messaging.EventHubs.Processor;
using Azure.Storage.Blobs;

using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.Core.Extensions;
using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Agent.PickupService.Core.Models.SourceAssets;
using Gallerel.Agent.PickupService.Infrastructure.Extensions;
using Gallerel.Agent.PickupService.Infrastructure.Secrets;
using Gallerel.Agent.PickupService.Sources.EventhubSource.Helpers;
using Gallerel.Agent.PickupService.Sources.EventhubSource.Metrics;
using Gallerel.Agent.PickupService.Sources.FileSource.Metrics;

namespace Gallerel.Agent.PickupService.Sources.EventhubSource;

/// <summary>
/// Represents a source service that receives and processes messages from Azure Event Hubs, including handling event and error events and forwarding messages to a pipeline for further processing.
/// </summary>
public class EventhubSourceService(IOptionsMonitor<SettingsModel> settingsOptions, ILogger<EventhubSourceService> logger, ISequenceNumberGenerator seqGen,
                                   EventhubHelper helper, ILogApiService logApiService) : ISourceService, IAsyncDisposable {
    public string SourceName => "EventHub";

    /// <summary>
    /// Filtered and ordered the same way as the hash in _prevHash and Reload, so an unchanged
    /// enabled set always yields the same hash.
    /// </summary>
    private ImmutableList<AzureEventHubSourceConfiguration> _configs =
        [.. settingsOptions.CurrentValue.EventHubs
                           .Where(c => c.Enabled)
                           .OrderBy(c => c.SourceConfigId)];

    private readonly ConcurrentDictionary<Guid, EventProcessorClient> _processors = new();
    private readonly ConcurrentDictionary<Guid, Func<ProcessEventArgs, Task>> _eventHandlers = new();
    private readonly ConcurrentDictionary<Guid, Func<ProcessErrorEventArgs, Task>> _errorHandlers = new();
    private readonly CancellationTokenSource _rootCts = new();
    private ChannelWriter<UnionType>? _pipelineWriter;
    private bool _started;
    /// <summary>
    /// Seeded from the startup settings, so a reload that leaves the enabled set unchanged does not
    /// restart anything. Changes to disabled entries never affect the hash.
    /// </summary>
    private string _prevHash = settingsOptions.CurrentValue.EventHubs
                                              .Where(c => c.Enabled)
                                              .OrderBy(c => c.SourceConfigId)
                                              .ToImmutableList()
                                              .ComputeHash();

    private ILogApiService _logApiService = logApiService;

    /// <summary>
    /// Handles configuration reloads for the EventHub source, stopping and restarting processors as needed when
    /// the configuration changes.
    /// </summary>
    public async Task Reload(SettingsModel newSettings, CancellationToken stoppingToken) {
        var enabled = newSettings.EventHubs
                                 .Where(c => c.Enabled)
                                 .OrderBy(c => c.SourceConfigId);

        var newHash = enabled.ComputeHash();

        if (newHash == _prevHash) {
            return;
        }

        // The hash is saved before the health check, so a config that fails the check stays
        // stopped until the enabled settings change again.
        _prevHash = newHash;
        // Stop before starting because new processors are stored under the same SourceConfigId
        // keys and would otherwise replace running ones.
        await StopAllProcessorsAsync().ConfigureAwait(false);
        _configs = await enabled.GetHealthyConfigurationAsync(_logApiService, logger, SourceName, stoppingToken);

        // Before GetDataAsync has supplied a writer, Reload only records the configs, and
        // GetDataAsync starts them later.
        if (_pipelineWriter is not null) {
            foreach (var cfg in _configs) {
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_rootCts.Token, stoppingToken);
                // Starts run one at a time here, unlike the parallel start in GetDataAsync.
                await StartProcessorForConfigAsync(cfg, linkedCts.Token).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Asynchronously processes event hub messages and forwards them through the provided channel writer.
    /// </summary>
    /// <remarks>This method starts processing event hub events only once per instance. It listens for cancellation via the provided token
    /// and the internal cancellation token source. Event processing continues until cancellation is requested,
    /// and all exceptions encountered during event handling are logged.</remarks>
    /// <param name="writer">The channel writer to which processed event hub messages are written. Cannot be null.</param>
    /// <param name="ct">A cancellation token that can be used to stop processing and release resources when no longer needed.</param>
    /// <returns>A task that represents the asynchronous operation. The task result is always false.</returns>
    public async Task<bool> GetDataAsync(ChannelWriter<UnionType> writer, CancellationToken ct) {
        // Only the first writer is kept. Writers passed in later calls are ignored.
        _pipelineWriter ??= writer;

        // Processors start only on the first call. Later calls return at once.
        if (!_started) {
            _started = true;

            _configs = await _configs.GetHealthyConfigurationAsync(_logApiService, logger, SourceName, ct);

            var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, _rootCts.Token);

            // StartProcessorForConfigAsync catches its own exceptions, so one failing hub never
            // faults WhenAll or blocks the others.
            var tasks = _configs.Select(cfg => StartProcessorForConfigAsync(cfg, linkedCts.Token)).ToArray();

            await Task.WhenAll(tasks);

            logger.LogDebug("All EventHub processors started.");
        }

        // Always false, whether or not any processor started.
        return false;
    }

    public async ValueTask DisposeAsync() {
        // Cancel first so that starts still in progress under the root token abort before the stop
        // loop runs.
        await _rootCts.CancelAsync();
        await StopAllProcessorsAsync().ConfigureAwait(false);
        _rootCts.Dispose();
    }

    private async Task StartProcessorForConfigAsync(AzureEventHubSourceConfiguration cfg, CancellationToken ct) {
        try {
            // Blob container for checkpoints (shared by all EP processors for this hub)
            var storageConnectionString =
                string.Concat("DefaultEndpointsProtocol=https;",
                              "AccountName=", cfg.StorageAccountName, ";",
                              "AccountKey=", cfg.StorageAccountKey);

            BlobContainerClient containerClient = new(storageConnectionString, cfg.StorageContainerName);

            // EPH consumer group is your “checkpoint identity” in the blob store.
            var consumerGroup = "$Default";

            EventProcessorClientOptions epcOptions = new() {
                PrefetchCount = 300,
                CacheEventCount = 100
            };

            var processor = new EventProcessorClient(containerClient,
                                                                consumerGroup,
                                                                cfg.EventHubConnectionString,
                                                                cfg.EventHubName,
                                                                epcOptions);

            //  Handlers
            Func<ProcessEventArgs, Task> eventHandler = args => ProcessEventHandler(args, cfg.SourceConfigId);
            // Kept as a delegate instance so the same reference can be passed to -= when
            // detaching.
            Func<ProcessErrorEventArgs, Task> errorHandler = ProcessErrorHandler;

            // attach
            processor.ProcessEventAsync += eventHandler;
            processor.ProcessErrorAsync += errorHandler;

            // store so we can detach later
            _eventHandlers[cfg.SourceConfigId] = eventHandler;
            // Stored before the start attempt. If the start fails, the entries stay until
            // StopAllProcessorsAsync clears them.
            _errorHandlers[cfg.SourceConfigId] = errorHandler;

            await processor.StartProcessingAsync(ct);

            // Added only after a successful start, so StopAllProcessorsAsync only stops processors
            // that actually started.
            _processors[cfg.SourceConfigId] = processor;

            logger.LogInformation("Started EventHub processor for {Hub}", cfg.EventHubName);
        } catch (OperationCanceledException) {
            // Cancellation is logged rather than rethrown, so callers carry on with the remaining
            // configs.
            logger.LogInformation("Startup canceled for EventHub {Hub}", cfg.EventHubName);
        } catch (Exception ex) {
            logger.LogError(ex, "Failed to start processor for EventHub {Hub}", cfg.EventHubName);
        }
    }

    /// <summary>
    /// Stops all active event processing operations and releases associated resources.
    /// </summary>
    /// <remarks>All event and error handlers are detached, and any exceptions encountered during processor shutdown are logged as
    /// warnings. This method should be called to ensure resources are cleaned up and no further event processing
    /// occurs. It is safe to call even if no processors are currently active.</remarks>
    private async Task StopAllProcessorsAsync() {
        // Detach and stop all processors first
        foreach (var kvp in _processors.ToList()) {
            var configId = kvp.Key;
            var processor = kvp.Value;

            try {
                // Handlers are detached only after the stop, because the processor rejects handler
                // changes while it is running.
                await processor.StopProcessingAsync();

                // detach via captured handlers
                if (_eventHandlers.TryRemove(configId, out var eh)) {
                    processor.ProcessEventAsync -= eh;
                }
                if (_errorHandlers.TryRemove(configId, out var er)) {
                    processor.ProcessErrorAsync -= er;
                }
            } catch (Exception ex) {
                // A failed stop is logged and the loop moves on, so every processor still gets its
                // session state removed.
                logger.LogWarning(ex, "Error stopping processor {Id}", configId);
            }

            // remove session state
            helper.RemoveConfigEntries(configId);
        }

        // This also drops handlers whose processor never started and so was never added to
        // _processors.
        _processors.Clear();
        _eventHandlers.Clear();
        _errorHandlers.Clear();
    }

    private async Task ProcessEventHandler(ProcessEventArgs args, Guid sourceConfigId) {
        if (args.Data is null || _pipelineWriter is null) {
            return;
        }

        // Counted before the body check, so empty messages are included in the received count.
        EventHubProcessingMetrics.IncrementMessagesReceived();

        using var procTimer = EventHubProcessingMetrics.StartProcessingTimer();

        try {

            var bodyStr = helper.GetEventBodyOrEmptyString(args.Data);

            // Blank or whitespace bodies are skipped before StoreEventArgs, so no event args are
            // stored for them.
            if (string.IsNullOrWhiteSpace(bodyStr)) {
                logger.LogWarning("EventBody was empty for EventData with SequenceNumber {SequenceNumber}.", args.Data.SequenceNumber);
                return;
            }

            // Stored before the write, so the args remain stored even if the write below fails or
            // is cancelled.
            helper.StoreEventArgs(sourceConfigId, args);

            UnionType message = new() {
                Type = SourceType.EventHub,
                SourceConfigId = sourceConfigId,
                EventNumber = seqGen.GetNext(),
                EventHubMessageType = new EventHubMessageType {
                    Body = bodyStr,
                    PartitionId = args.Partition.PartitionId,
                    Offset = args.Data.Offset,
                    SequenceNumber = args.Data.SequenceNumber,
                    EnqueuedTime = args.Data.EnqueuedTime
                },
            };

            // On a full bounded channel this waits and holds up the partition. Cancellation
            // surfaces here as an exception.
            await _pipelineWriter.WriteAsync(message, args.CancellationToken);
        } catch (Exception ex) {
            // All exceptions end here and are not rethrown to the processor, so the message is
            // logged and dropped.
            logger.LogError(ex, "Error handling EventHub event");
            return;
        }
    }

    /// <summary>
    /// Handles error events raised by the event processor and logs error details for diagnostics.
    /// </summary>
    /// <remarks>This method is typically registered as an event handler and is invoked asynchronously. It logs the
    /// error information but does not attempt to recover or retry operations. Exceptions within this method are
    /// not propagated.</remarks>
    /// <param name="args">The event data containing information about the error, including the exception, operation name, and partition
    /// identifier.</param>
    private Task ProcessErrorHandler(ProcessErrorEventArgs args) {
        logger.LogError(args.Exception, "EventHub processor error (Operation={Ope}, Partition={Partition})", args.Operation, args.PartitionId);
        return Task.CompletedTask;
    }
}
