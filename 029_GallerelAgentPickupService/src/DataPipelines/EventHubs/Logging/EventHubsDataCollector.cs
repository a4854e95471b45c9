namespace Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Threading;
    using System.Threading.Channels;
    using System.Threading.Tasks;

    using Azure.Identity;
    using Azure.Messaging.EventHubs;
    using Azure.Messaging.EventHubs.Consumer;
    using Azure.Messaging.EventHubs.Primitives;
    using Azure.Messaging.EventHubs.Processor;
    using Azure.Storage.Blobs;

    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;

    using Gallerel.Agent.PickupService.Abstractions;
    using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Helpers;
    using Gallerel.Agent.PickupService.Extensions;
    using Gallerel.Agent.PickupService.DataPipelines.EventHubs.Logging.Models;
    using Gallerel.Agent.PickupService.Settings;
    using Gallerel.Libraries.Agent.Abstractions;

    /// <summary>
    /// Collector implementation that reads logs from Azure Event Hubs using EventProcessorClients
    /// The actual per-partition processing is wired in <see cref="StartProcessorForConfigAsync"/>
    /// and event handling in <see cref="ProcessEventHandler"/>.
    /// </summary>
    public class EventHubsDataCollector : IDataCollector<LogUnionType, AgentSettingsModel>, IDisposable
    {
        private readonly ILogger<EventHubsDataCollector> _logger;
        private readonly ISequenceNumberGeneratorService _seqGen;
        private readonly ISettingsHashService _settingsHashService;
        private readonly EventhubHelper _helper;
        private ChannelWriter<LogUnionType> _pipelineWriter;
        private bool _started = false;
        private string _prevHash;
        private ILogApiService _logApiService;
        public string SourceName => "EventHub";

        // Track immutable healthy configurations (sorted by ConfigurationId)
        private ImmutableList<EventHubsConfiguration> _configs = [];

        //  runtime maps (kept outside of settings)
        private readonly ConcurrentDictionary<Guid, EventProcessorClient> _processors = new();

        private readonly ConcurrentDictionary<Guid, Func<ProcessEventArgs, Task>> _eventHandlers = new();
        private readonly ConcurrentDictionary<Guid, Func<ProcessErrorEventArgs, Task>> _errorHandlers = new();

        private readonly CancellationTokenSource _rootCts = new();
        private readonly ConcurrentDictionary<Guid, string> _configHashes = new();

        /// <summary>
        /// Initializes a new instance of the <see cref="EventHubsDataCollector"/> class.
        /// </summary>
        /// <param name="settingsOptions">The settings.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="seqGen">The sequence number generator.</param>
        /// <param name="logApiService">Service used to filter configurations by Log API health checks.</param>
        /// <param name="settingsHashService">The settings hash service for comparing configuration settings.</param>
        /// <param name="helper">The helper.</param>
        public EventHubsDataCollector(
            IOptionsMonitor<AgentSettingsModel> settingsOptions,
            ILogger<EventHubsDataCollector> logger,
            ISequenceNumberGeneratorService seqGen,
            ILogApiService logApiService,
            ISettingsHashService settingsHashService,
            EventhubHelper helper)
        {
            _logger = logger;
            _seqGen = seqGen;
            _logApiService = logApiService;
            _helper = helper;

            // Only enabled configurations are kept, sorted by ConfigurationId, so the hash below
            // does not depend on the order in the settings file. Health filtering is deferred to
            // the first GetDataAsync call.
            _configs = [.. settingsOptions.CurrentValue.Logging.EventHubs.Where(c => c.Enabled).OrderBy(c => c.ConfigurationId)];
            _settingsHashService = settingsHashService;

            // Store hash of all settings to detect changes
            _prevHash = _settingsHashService.ComputeHash(_configs);

            _logger.LogDebug("EventHubsDataCollector initialized with {ConfigCount} configurations, hash: {Hash}",
                _configs.Count, _prevHash);
        }

        /// <summary>
        /// Starts the event processors for all healthy configurations on the first call.
        /// </summary>
        /// <remarks>Events are written to the provided channel writer by the processors' event handlers.
        /// Later calls do nothing; configuration changes are applied through <see cref="Reload"/>.</remarks>
        /// <param name="writer">The channel writer to which the retrieved data will be written.</param>
        /// <param name="stoppingToken">A cancellation token that can be used to stop the data retrieval process.</param>
        public async Task<bool> GetDataAsync(ChannelWriter<LogUnionType> writer, CancellationToken stoppingToken)
        {
            _logger.LogDebug("GetDataAsync called for EventHubs, started: {Started}", _started);

            // Keep the first pipeline writer that is provided
            if (_pipelineWriter == null)
            {
                // Handlers read _pipelineWriter when each event arrives, so processors started
                // later by Reload write to this same first writer. Writers passed on later calls
                // are ignored.
                _pipelineWriter = writer;
            }

            // Initial start of all processors
            if (!_started)
            {
                // This is set before the health check, so processors are started at most once
                // here. If no configuration is healthy, later calls still skip this block and only
                // Reload can start processors.
                _started = true;
                _logger.LogDebug("First GetDataAsync call, getting healthy configurations from {ConfigCount} total", _configs.Count);
                // Only log healthy configurations, but remember that the basic check is done in the if statement
                _configs = await _configs.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken);

                // The writer is already stored at this point, so a later Reload with changed
                // settings can still start processors even though this call starts none.
                if (_configs.Count == 0)
                {
                    _logger.LogDebug("No {SourceName} sources configured or Enabled. Skipping.", SourceName);
                    return false;
                }

                _logger.LogDebug("Found {HealthyCount} healthy EventHub configurations, starting processors", _configs.Count);
                // The processors stop starting up when either the host's stopping token fires or
                // Dispose cancels _rootCts.
                var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken, _rootCts.Token);

                var tasks = _configs
                    .Select(cfg => StartProcessorForConfigAsync(cfg, linkedCts.Token))
                    .ToArray();

                // StartProcessorForConfigAsync catches its own exceptions, so this never faults
                // because one configuration failed. A configuration that failed to start is not in
                // _processors and is tried again only when a Reload sees changed settings.
                await Task.WhenAll(tasks);
                _logger.LogDebug("All EventHub processors started.");
            }
            else
            {
                _logger.LogDebug("EventHub processors already started, no action needed");
            }

            // Always false, in both branches. Events reach the pipeline only through the processor
            // handlers writing to the channel, never through this return value.
            return false;
        }

        /// <summary>
        /// Apply <paramref name="newSettings"/> at runtime.
        /// <para>
        /// * removes processors for configs that disappeared or are Enabled=false
        /// * starts processors for newly added configs or restarts ones whose credentials/filters changed.
        /// </para>
        /// </summary>
        public void Reload(AgentSettingsModel newSettings, CancellationToken stoppingToken)
        {
            _logger.LogDebug("Reload called for EventHubs");

            // This is a deferred query, and it is enumerated again by the hash, by the removal
            // list and by the health check.
            var enabled = newSettings.Logging.EventHubs.Where(c => c.Enabled).OrderBy(c => c.ConfigurationId);
            var currentHash = _settingsHashService.ComputeHash(enabled);
            _logger.LogDebug("Comparing hash {NewHash} with {OldHash}", currentHash, _prevHash);

            // The hash covers every enabled configuration, healthy or not. A configuration that
            // becomes healthy without any settings change is not started until some setting
            // changes.
            if (currentHash == _prevHash)
            {
                _logger.LogDebug("EventHubs configuration unchanged, skipping reload");
                return; // fast path - nothing changed
            }

            _prevHash = currentHash;
            _logger.LogInformation("EventHubs configuration changed, reloading processors");

            // Only processors whose configuration was removed or disabled are stopped here. A
            // processor whose configuration is still enabled but now fails the health check keeps
            // running.
            var removeIds = _processors.Keys.Except(enabled.Select(c => c.ConfigurationId)).ToList();
            _logger.LogDebug("Stopping {RemoveCount} EventHub processors", removeIds.Count);
            foreach (var id in removeIds)
                StopProcessorAsync(id).ConfigureAwait(false).GetAwaiter().GetResult();

            // Filter by health BEFORE computing adds/updates, so unhealthy (e.g. token-rotation-broken) configs don't produce spurious "added" log.
            _configs = enabled.GetHealthyConfigurationAsync(_logApiService, _logger, SourceName, stoppingToken).GetAwaiter().GetResult();

            var added = 0;
            var updated = 0;

            // A null writer means GetDataAsync has not run yet. That first call will start
            // processors from the _configs assigned just above.
            if (_pipelineWriter is null)
            {
                _logger.LogDebug("No pipeline writer available yet, processors will start on next GetDataAsync");
            }
            else
            {
                foreach (var cfg in _configs)
                {
                    // Compute config hash to detect filter/credential changes
                    var newConfigHash = ComputeConfigurationHash(cfg);

                    var configChanged = false;
                    // Only configurations that started successfully have a stored hash. New
                    // configurations and ones that failed to start skip this block and fall
                    // through to the start path.
                    if (_configHashes.TryGetValue(cfg.ConfigurationId, out var oldHash) && oldHash != newConfigHash)
                    {
                        _logger.LogDebug("Configuration {ConfigId} hash changed, restarting processor", cfg.ConfigurationId);
                        StopProcessorAsync(cfg.ConfigurationId).ConfigureAwait(false).GetAwaiter().GetResult();
                        configChanged = true;
                        updated++;
                    }

                    // After the stop above the key is absent, so a changed configuration is
                    // restarted here. configChanged keeps it from also being counted as added.
                    if (!_processors.ContainsKey(cfg.ConfigurationId))
                    {
                        // The StartProcessingAsync token only covers the start operation, so
                        // disposing this linked source after startup does not stop the running
                        // processor.
                        using var ct = CancellationTokenSource.CreateLinkedTokenSource(_rootCts.Token, stoppingToken);
                        StartProcessorForConfigAsync(cfg, ct.Token).ConfigureAwait(false).GetAwaiter().GetResult();

                        if (!configChanged)
                        {
                            added++;
                        }
                    }
                }
            }

            _logger.LogDebug("Reload completed: {AddedCount} added, {RemovedCount} removed, {UpdatedCount} updated, total: {TotalCount}",
                added, removeIds.Count, updated, _configs.Count);
        }

        /// <summary>
        /// Computes a hash for a complete EventHub configuration to detect any settings changes.
        /// </summary>
        /// <param name="cfg">The configuration to hash.</param>
        /// <returns>A hash string representing the configuration state.</returns>
        private string ComputeConfigurationHash(EventHubsConfiguration cfg)
        {
            // Include all configuration properties that could affect processing behavior
            var configSnapshot = new
            {
                cfg.EventHubConnectionString,
                cfg.EventHubName,
                cfg.StorageAccountName,
                cfg.StorageAccountKey,
                cfg.StorageContainerName,
                cfg.AppRegistration.UseAppRegistration,
                cfg.AppRegistration.TenantId,
                cfg.AppRegistration.ClientId,
                cfg.AppRegistration.ClientSecret,
                StorageAppRegistration_UseAppRegistration = cfg.StorageAppRegistration.UseAppRegistration,
                StorageAppRegistration_TenantId = cfg.StorageAppRegistration?.TenantId,
                StorageAppRegistration_ClientId = cfg.StorageAppRegistration?.ClientId,
                StorageAppRegistration_ClientSecret = cfg.StorageAppRegistration?.ClientSecret,
                cfg.LogAPI,
                cfg.UseConfigurationDatabase,
                cfg.ConfigurationDatabaseConnectionString,
                cfg.ConsumerGroup
            };

            // Keys, secrets and connection strings are all part of the snapshot, so rotating any
            // credential changes the hash and makes Reload restart that processor. Hashes are only
            // compared with other hashes produced by this method.
            return _settingsHashService.ComputeHash(configSnapshot);
        }

        /// <summary>
        /// This has no effect for this source, because no per-configuration processed time is held
        /// in this class.
        /// </summary>
        public void ResetLastProcessedTimeForConfiguration(Guid Id)
        {
        }

        /// <summary>
        /// Start an EventProcessorClient for a particular config.
        /// </summary>
        /// <param name="cfg">The configuration for the specified Event Hubs instance.</param>
        /// <param name="ct">The cancellation token used while starting the processor.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        private async Task StartProcessorForConfigAsync(EventHubsConfiguration cfg, CancellationToken ct)
        {
            _logger.LogDebug("Starting processor for EventHub {Hub}, config {ConfigId}",
                cfg.EventHubName, cfg.ConfigurationId);

            try
            {
                // Create blob container client for checkpointing
                BlobContainerClient container;

                if (cfg.StorageAppRegistration.UseAppRegistration)
                {
                    // With app registration, the container address is built from the account and
                    // container names on the blob.core.windows.net endpoint. No key is used on
                    // this path.
                    var storageUri = new Uri($"https://{cfg.StorageAccountName}.blob.core.windows.net/{cfg.StorageContainerName}");

                    if (cfg.StorageAppRegistration == null)
                    {
                        throw new InvalidOperationException("Storage App Registration settings are missing.");
                    }

                    var credential = new ClientSecretCredential(cfg.StorageAppRegistration.TenantId, cfg.StorageAppRegistration.ClientId, cfg.StorageAppRegistration.ClientSecret);
                    container = new BlobContainerClient(storageUri, credential, null);
                }
                else
                {
                    // The key is placed into a connection string. If StorageAccountKey already
                    // holds a full connection string, its settings repeat here and parsing throws
                    // the "Duplicate setting" FormatException handled below.
                    var storageConnectionString = $"DefaultEndpointsProtocol=https;AccountName={cfg.StorageAccountName};AccountKey={cfg.StorageAccountKey}";
                    container = new BlobContainerClient(storageConnectionString, cfg.StorageContainerName);
                }

                _logger.LogDebug("Creating BlobContainerClient for checkpoint storage: account={AccountName}, container={ContainerName}, auth={AuthType}",
                    cfg.StorageAccountName, cfg.StorageContainerName, cfg.StorageAppRegistration.UseAppRegistration ? "AppRegistration" : "Key");

                // Get consumer group and log options
                var consumerGroup = string.IsNullOrWhiteSpace(cfg.ConsumerGroup) ? EventHubConsumerClient.DefaultConsumerGroupName : cfg.ConsumerGroup;
                // These are per-partition read buffer sizes, and they are passed only to the
                // connection-string constructor below.
                var processorOptions = new EventProcessorClientOptions
                {
                    PrefetchCount = 300,
                    CacheEventCount = 100,
                };

                _logger.LogDebug("Creating EventProcessorClient for {Hub} with consumerGroup={ConsumerGroup}, prefetch={Prefetch}, cache={Cache}",
                    cfg.EventHubName, consumerGroup, processorOptions.PrefetchCount, processorOptions.CacheEventCount);

                EventProcessorClient processor;

                if (!cfg.AppRegistration.UseAppRegistration)
                {
                    processor = new EventProcessorClient(
                        container,
                        consumerGroup,
                        cfg.EventHubConnectionString,
                        cfg.EventHubName,
                        processorOptions);
                }
                else
                {
                    processor = CreateEventProcessorClientWithCredential(container, consumerGroup, cfg);
                }

                // Wire handlers with the current configuration
                Func<ProcessEventArgs, Task> eh = args => ProcessEventHandler(args, cfg.ConfigurationId, cfg.EventHubName);
                Func<ProcessErrorEventArgs, Task> errh = args => ProcessErrorHandler(args, cfg.ConfigurationId, cfg.EventHubName);

                // EventProcessorClient refuses to start without both handlers, so they must be
                // attached before StartProcessingAsync.
                processor.ProcessEventAsync += eh;
                processor.ProcessErrorAsync += errh;

                _eventHandlers[cfg.ConfigurationId] = eh;
                _errorHandlers[cfg.ConfigurationId] = errh;

                // Start processing
                _logger.LogDebug("Starting processing for EventHub {Hub}", cfg.EventHubName);
                await processor.StartProcessingAsync(ct);
                // The processor is recorded only after a successful start. A failed start leaves
                // no processor or hash entry, and its handler entries are overwritten the next
                // time this id starts.
                _processors[cfg.ConfigurationId] = processor;
                // The hash of the configuration that actually started is what Reload compares
                // against.
                _configHashes[cfg.ConfigurationId] = ComputeConfigurationHash(cfg);

                _logger.LogInformation("Started EventHub processor for {Hub}", cfg.EventHubName);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged rather than rethrown, so Task.WhenAll in GetDataAsync
                // completes normally during shutdown.
                _logger.LogInformation("Startup canceled for EventHub {Hub}", cfg.EventHubName);
            }
            catch (FormatException ex) when (ex.Message.Contains("Duplicate setting"))
            {
                // This case is recognised only by the exception message text.
                _logger.LogError(ex, "Failed to start processor for EventHub {Hub}. " +
                    "The StorageAccountKey field may erroneously contain a full connection string. " +
                    "Please provide only the storage account key (not the full connection string) in the StorageAccountKey setting.",
                    cfg.EventHubName);
            }
            catch (Exception ex) when (ex.Message.Contains("could not be found") || ex.Message.Contains("ResourceNotFound"))
            {
                _logger.LogError(ex, "Failed to start processor for EventHub. The Event Hub entity was not found. " +
                    "Please verify: 1) The Event Hub name '{Hub}' exists in the namespace, " +
                    "2) The namespace '{Namespace}' is correct, " +
                    "3) You have proper permissions to access the Event Hub. " +
                    "Note: The Event Hub name should be different from the namespace name.",
                    cfg.EventHubName, cfg.AppRegistration.UseAppRegistration ? cfg.EventHubFullyQualifiedNamespace : "from connection string");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to start processor for EventHub {Hub}", cfg.EventHubName);
            }
        }

        /// <summary>
        /// Creates an EventProcessorClient that authenticates with a client secret credential
        /// from the app registration settings.
        /// </summary>
        /// <param name="container">The blob container.</param>
        /// <param name="consumerGroup">The consumer group.</param>
        /// <param name="cfg">The configuration with app registration settings.</param>
        /// <returns>An EventProcessorClient configured with the app registration credential.</returns>
        private EventProcessorClient CreateEventProcessorClientWithCredential(BlobContainerClient container, string consumerGroup, EventHubsConfiguration cfg)
        {
            ClientSecretCredential credential = new ClientSecretCredential(
                    cfg.AppRegistration.TenantId,
                    cfg.AppRegistration.ClientId,
                    cfg.AppRegistration.ClientSecret);

            var fqns = cfg.EventHubFullyQualifiedNamespace;

            // This constructor gets no processor options, so library defaults apply to clients
            // authenticated this way.
            return new EventProcessorClient(container, consumerGroup, fqns, cfg.EventHubName, credential);
        }

        /// <summary>
        /// Asynchronously handles exceptions raised during the processing of events.
        /// </summary>
        /// <remarks>Invoke this method from an event handler to process errors that occur while reading
        /// or processing events. Proper error handling is recommended to ensure reliable event processing and
        /// diagnostics.</remarks>
        /// <param name="args">Contains information about the error, including the exception that occurred and the source partition where the
        /// error was encountered.</param>
        /// <param name="sourceConfigId">Unique identifier of the source configuration, used for correlating errors to sources.</param>
        /// <param name="configDisplayName">A human-readable display name for the source configuration.</param>
        private Task ProcessErrorHandler(ProcessErrorEventArgs args, Guid sourceConfigId, string configDisplayName)
        {
            _logger.LogError(args.Exception,
                "EventHub processor error for {ConfigDisplayName} (Id {ConfigId}) (Operation={Ope}, Partition={Partition})",
                configDisplayName, sourceConfigId, args.Operation, args.PartitionId);

            // The handler only logs and never throws back into the processor.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles a single event and pushes a LogUnionType onto the pipeline.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        /// <param name="sourceConfigId">The configuration identifier associated with the event source. This allows for correlation with specific data publishing configurations.</param>
        /// <param name="configDisplayName">The display name for the configuration. Used for user friendly logging.</param>
        private async Task ProcessEventHandler(ProcessEventArgs args, Guid sourceConfigId, string configDisplayName)
        {
            // An event without data, or one arriving before any writer is set, is dropped without
            // being written.
            if (args.Data == null || _pipelineWriter == null)
            {
                _logger.LogDebug("ProcessEventHandler called but Data or Writer is null for config {ConfigDisplayName} (Id {ConfigId})",
                    configDisplayName, sourceConfigId);
                return;
            }

            _logger.LogDebug("Processing EventHub event: config={ConfigDisplayName} (Id {ConfigId}), partition={PartitionId}, sequence={SequenceNumber}",
                configDisplayName, sourceConfigId, args.Partition.PartitionId, args.Data.SequenceNumber);

            try
            {
                var eventMessageBody = _helper.GetEventBodyOrEmptyString(args.Data);

                // Bodies that are empty or whitespace only are skipped with a warning and never
                // reach the pipeline.
                if (string.IsNullOrWhiteSpace(eventMessageBody))
                {
                    _logger.LogWarning("EventBody was empty for EventData with SequenceNumber {SequenceNumber} for config {ConfigDisplayName} (Id {ConfigId}).",
                        args.Data.SequenceNumber, configDisplayName, sourceConfigId);
                    return;
                }

                LogUnionType union = new LogUnionType
                {
                    Type = SourceType.EventHub,
                    SourceConfigId = sourceConfigId,
                    EventNumber = _seqGen.GetNext(), // Generate sequential number for queue logs
                    EventHubMessageType = new EventHubMessageType
                    {
                        Body = eventMessageBody,
                        PartitionId = args.Partition.PartitionId,
                        SequenceNumber = args.Data.SequenceNumber,
                        EnqueuedTime = args.Data.EnqueuedTime,
                        // The handler stores these once the event is acknowledged, so a checkpoint
                        // never passes an event still in the pipeline.
                        EventArgs = args,
                    },
                };
                // Size counts UTF-16 characters, not bytes. For example, a body "héllo" gives 5,
                // although it takes 6 bytes as UTF-8.
                union.Size = union.EventHubMessageType.Body.Length;

                // If the channel is bounded and full, this waits and holds up this partition's
                // handler. The token is canceled when processing of the partition stops.
                await _pipelineWriter.WriteAsync(union, args.CancellationToken);
                _logger.LogDebug("Written EventHub event to channel: config={ConfigDisplayName} (Id {ConfigId}), sequence={SequenceNumber}, size={Size}",
                    configDisplayName, sourceConfigId, args.Data.SequenceNumber, union.Size);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error handling EventHub event for config {ConfigDisplayName} (Id {ConfigId})",
                    configDisplayName, sourceConfigId);
            }
        }

        /// <summary>
        /// Helper to stop and unregister one processor.
        /// </summary>
        private async Task StopProcessorAsync(Guid configId)
        {
            _logger.LogDebug("Stopping EventHub processor for config {ConfigId}", configId);

            // TryRemove comes first, so if two stops run for the same id only one of them stops
            // the processor.
            if (_processors.TryRemove(configId, out var processor))
            {
                try
                {
                    // Handlers are detached only after processing has stopped, so events still in
                    // flight keep a handler until then.
                    await processor.StopProcessingAsync();

                    // Unsubscribe event handlers to prevent memory leaks
                    if (_eventHandlers.TryRemove(configId, out var eventHandler))
                    {
                        processor.ProcessEventAsync -= eventHandler;
                        _logger.LogDebug("Unsubscribed event handler for config {ConfigId}", configId);
                    }

                    if (_errorHandlers.TryRemove(configId, out var errorHandler))
                    {
                        processor.ProcessErrorAsync -= errorHandler;
                        _logger.LogDebug("Unsubscribed error handler for config {ConfigId}", configId);
                    }

                    // The hash and helper entries are cleared only when StopProcessingAsync did
                    // not throw.
                    _configHashes.TryRemove(configId, out _);
                    _helper.RemoveConfigEntries(configId);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error stopping processor {Id}", configId);
                    _processors.TryAdd(configId, processor);
                }
            }
        }

        /// <summary>
        /// Stops all processors (called on Dispose to ensure cleanup).
        /// </summary>
        private async Task StopAllProcessorsAsync()
        {
            _logger.LogDebug("Stopping all EventHub processors, count: {ProcessorCount}", _processors.Count);
            // This copies the keys first, because StopProcessorAsync removes entries from
            // _processors while the loop runs.
            foreach (var id in _processors.Keys.ToList())
            {
                await StopProcessorAsync(id);
            }

            _logger.LogDebug("All EventHub processors stopped");
        }

        /// <summary>
        /// Dispose method to stop all processors and cancel the root cancellation token.
        /// </summary>
        public void Dispose()
        {
            _logger.LogDebug("Disposing EventHubsDataCollector");
            // Canceling the root source also cancels every linked token, so any processor start
            // still in progress is abandoned.
            _rootCts.Cancel();

            StopAllProcessorsAsync().ConfigureAwait(false).GetAwaiter().GetResult();

            _rootCts.Dispose();
        }
    }
}
