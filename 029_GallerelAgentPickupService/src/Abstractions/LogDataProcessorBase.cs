/*
 * Turns batches of log messages into validated log events, sends them, and settles each message
 * through an acknowledgement or error handler. A batch is grouped by source configuration id, and
 * up to four groups run at once. Each group's messages are extracted and validated in parallel.
 * The valid events go out in one send, either to a configuration database or to the Log API.
 * Receipts are matched back to messages by event number, and any message that gets no receipt is
 * errored. The per-source configuration dictionary is built in the constructor and replaced
 * whenever the options monitor reports a change.
 */
using System.Collections.Concurrent;
using System.Data.Common;
using System.Diagnostics;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.PickupService.DataPipelines;
using Gallerel.Agent.PickupService.Factory;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Logging;
using Gallerel.Libraries.Contracts.LogRestApi;

using Serilog;

namespace Gallerel.Agent.PickupService.Abstractions;

/// <summary>
/// Subclasses supply the handled source type, the per-source configuration lookup and payload
/// extraction; all batching, sending and settling happens here.
/// </summary>
public abstract class LogDataProcessorBase<TConfiguration> : IBatchProcessor<LogUnionType, SourceType>
    where TConfiguration : LogSourceConfig {
    /// <summary>
    /// Each nesting level uses this limit on its own, so four groups extracting four messages each
    /// can run sixteen extractions at once.
    /// </summary>
    private static readonly int MaxParallelism = 4;

    protected readonly Microsoft.Extensions.Logging.ILogger _logger;
    protected readonly ILogDatabaseService _logDatabaseService;
    protected readonly ILogApiService _logApiService;
    protected readonly LogEventValidationService _logEventValidationService;
    /// <summary>
    /// Reload replaces this whole reference. ProcessBatchAsync reads it without taking the lock, so
    /// each group lookup sees whichever dictionary is current at that moment.
    /// </summary>
    protected Dictionary<Guid, TConfiguration> _configurations;
    private readonly IOptionsMonitor<AgentSettingsModel> _agentSettingsMonitor;
    /// <summary>
    /// Serializes the reloads that assign the configuration dictionary.
    /// </summary>
    private System.Threading.Lock _configLock = new();
    /// <summary>
    /// Chooses the acknowledgement and error handlers by each message's Type.
    /// </summary>
    protected readonly HandlerFactory _handlerFactory;

    // SourceType
    public abstract SourceType HandledType { get; }
    /// <summary>
    /// Called once from the constructor and again on every reload; it maps source configuration ids
    /// to their settings.
    /// </summary>
    protected abstract Dictionary<Guid, TConfiguration> GetConfigurationDictionary(Settings.Logging loggingConfiguration);
    /// <summary>
    /// Runs concurrently for messages of the same group, so overrides must tolerate parallel calls.
    /// </summary>
    protected abstract Task<string> ExtractPayloadAsync(LogUnionType message, CancellationToken cancellationToken);

    /// <summary>
    /// True when the receipts of a sent batch are still acknowledged or failed after the stop of
    /// message handling has been requested, so no message sent to the Log API stays unsettled.
    /// </summary>
    protected virtual bool SettlesAfterStopRequested => false;

    protected LogDataProcessorBase(Microsoft.Extensions.Logging.ILogger logger,
        IOptionsMonitor<AgentSettingsModel> agentSettingsModelOptionsMonitor,
        ILogDatabaseService logDatabaseService,
        ILogApiService logApiService,
        LogEventValidationService logEventValidationService,
        HandlerFactory handlerFactory) {

        _logger = logger;
        _logDatabaseService = logDatabaseService;
        _logApiService = logApiService;
        _logEventValidationService = logEventValidationService;
        _handlerFactory = handlerFactory;

        // Store the monitor for reload support
        _agentSettingsMonitor = agentSettingsModelOptionsMonitor;

        // Get initial configuration
        var initialConfig = agentSettingsModelOptionsMonitor.CurrentValue.Logging;
        // In C#, this virtual call runs the subclass override before the derived constructor body,
        // so the override cannot depend on fields that body sets.
        _configurations = GetConfigurationDictionary(initialConfig);

        // Subscribe to configuration changes
        _agentSettingsMonitor.OnChange(OnConfigurationChanged);
    }

    /// <summary>
    /// Handle configuration reload by refreshing configuration dictionary.
    /// </summary>
    private void OnConfigurationChanged(AgentSettingsModel newSettings) {
        _logger.LogInformation("Configuration changed, reloading {ProcessorType} configurations",
            GetType().Name);

        lock (_configLock) {
            // Building the dictionary inside the lock keeps concurrent reloads from interleaving
            // their assignments.
            _configurations = GetConfigurationDictionary(newSettings.Logging);
        }

        // Count is read after the lock is released, so a later reload may already have replaced
        // the dictionary being counted.
        _logger.LogDebug("Reloaded {Count} configurations for {ProcessorType}",
            _configurations.Count, GetType().Name);
    }

    public async Task ProcessBatchAsync(IList<LogUnionType> batch, CancellationToken cancellationToken) {
        // For example, three messages for source A and two for source B give two groups, each a
        // list in batch order.
        var grouped = batch
            .GroupBy(x => x.SourceConfigId)
            .ToDictionary(
                g => g.Key,
                g => g.ToList());

        await Parallel.ForEachAsync(
            grouped,
            new ParallelOptions { MaxDegreeOfParallelism = MaxParallelism, CancellationToken = cancellationToken },
            async (keyValuePair, ct) => {
                var sourceConfigurationId = keyValuePair.Key;
                var list = keyValuePair.Value;

                // Messages of an unknown source are neither acknowledged nor errored; they are
                // only logged.
                if (!_configurations.TryGetValue(sourceConfigurationId, out var configuration)) {
                    _logger.LogError(
                        "No {ConfigurationType} configuration found for SourceConfigId {SourceConfigId}. Skipping processing.",
                        typeof(TConfiguration).Name,
                        sourceConfigurationId);

                    return;
                }

                try {
                    // A concurrent bag is needed because the inner parallel loop adds from several
                    // threads; it keeps no order.
                    ConcurrentBag<(LogEvent, LogUnionType)> listOfGallerelEventsToSend = [];

                    // Per message preparation (I/O calls first)
                    await Parallel.ForEachAsync(list, new ParallelOptions { MaxDegreeOfParallelism = MaxParallelism, CancellationToken = cancellationToken }, async (message, innerCt) => {
                        try {
                            // Any exception from extraction or validation falls to the catch
                            // below, which errors just this message.
                            var payload = await ExtractPayloadAsync(message, innerCt).ConfigureAwait(false);

                            var (validationResult, gallerelLogEvent) = _logEventValidationService.ValidateLogEvent(
                                payload,
                                configuration.ReplaceRules);

                            // Invalid events are routed to the error handler and left out of the
                            // send.
                            if (!validationResult.IsValid) {
                                _logger.LogError(
                                    "Validation failed for {Type} {Id}: {Message}",
                                    message.Type,
                                    sourceConfigurationId,
                                    validationResult.ErrorMessage);

                                await HandleError(message, "validation failed", innerCt).ConfigureAwait(false);
                                return; // Skip to next
                            }

                            if (gallerelLogEvent is null) {
                                throw new UnreachableException("LogEvent is null after validation");
                            }

                            // The receipts carry this number back, and it is the only key used to
                            // match a receipt to its message.
                            gallerelLogEvent.EventNumber = message.EventNumber; // Ensure we keep the event number for responses

                            // Prepare event on batch to be sent
                            listOfGallerelEventsToSend.Add((gallerelLogEvent, message));
                        } catch (Exception ex) {
                            _logger.LogError(ex, "Processing error for message {Num}", message.EventNumber);
                            await HandleError(message, ex.ToString(), innerCt).ConfigureAwait(false);
                        }
                    });

                    // When every message failed, each has already been errored, so nothing is
                    // sent.
                    if (!listOfGallerelEventsToSend.Any()) {
                        _logger.LogWarning("No valid events to send for SourceConfigId {SourceConfigId}", sourceConfigurationId);
                        return;
                    }

                    // Send ALL
                    var receipts = configuration.UseConfigurationDatabase
                        ? await _logDatabaseService.SendBatchAsync(
                            [.. listOfGallerelEventsToSend.Select(x => x.Item1)],
                            configuration.ConfigurationDatabaseConnectionString!,
                            cancellationToken)
                        : await _logApiService.SendBatchAsync(
                            [.. listOfGallerelEventsToSend.Select(x => x.Item1)],
                            configuration.LogAPI!,
                            cancellationToken);

                    // Map event number back to original LogUnionType message
                    var map = listOfGallerelEventsToSend.ToDictionary(x => x.Item2.EventNumber, x => x.Item2);

                    // The map above uses ToDictionary, which throws on a duplicate event number
                    // within a group; that reaches the outer catch and errors every message of the
                    // group.
                    var receiptEventNumbers = receipts.Select(receipt => receipt.EventNumber).ToHashSet();

                    // Parallel Ack/Err handling
                    await Parallel.ForEachAsync(receipts, new ParallelOptions { MaxDegreeOfParallelism = MaxParallelism, CancellationToken = SettlesAfterStopRequested ? CancellationToken.None : cancellationToken }, async (receipt, innerCt) => {
                        // A receipt whose number was not sent is only logged, and no handler runs
                        // for it.
                        if (!map.TryGetValue(receipt.EventNumber, out LogUnionType? original)) {
                            _logger.LogWarning(
                                "Could not find the original event number for receipt with EventNumber {EventNumber}. This might indicate a log API issue.",
                                receipt.EventNumber);
                            return;
                        }

                        try {
                            // Ok acknowledges. Any other status errors the message with the
                            // receipt's message, or with a fixed text when that is null.
                            if (receipt.Status == LogReceiptStatusDto.Ok) {
                                await HandleAck(original, innerCt).ConfigureAwait(false);
                                return;
                            }

                            await HandleError(original, receipt.ErrorMessage ?? "LogAPI failure", innerCt).ConfigureAwait(false);
                        } catch (Exception ex) {
                            _logger.LogError(ex, "Ack/Err handling failed for EventNumber {EventNumber}", original.EventNumber);
                            try {
                                // Runs only when the attempt above threw, giving the message one
                                // more error-handler call.
                                await HandleError(original, ex.ToString(), innerCt).ConfigureAwait(false); // Isolated double-DLQ
                            } catch (Exception ex2) {
                                _logger.LogError(ex2, "Nested DLQ/Ack also failed for {EventNumber}", original.EventNumber);
                            }
                        }
                    });

                    // Computed from the numbers seen in receipts. For example, five events sent
                    // and three receipts back leave two messages errored below.
                    var missing = map.Values
                        .Where(original => !receiptEventNumbers.Contains(original.EventNumber))
                        .ToList();

                    if (missing.Count > 0) {
                        _logger.LogWarning(
                            "Log API returned {ReceiptCount} receipts for {SentCount} events for SourceConfigId {SourceConfigId}. Missing receipts will be treated as errors.",
                            receipts.Count,
                            map.Count,
                            sourceConfigurationId);

                        // Treat as errors (or retriable ack failures)
                        await Parallel.ForEachAsync(missing, new ParallelOptions { MaxDegreeOfParallelism = MaxParallelism, CancellationToken = cancellationToken }, async (original, innerCt) => {
                            // This step uses the caller's token even when settling after a stop is
                            // enabled.
                            await HandleError(original, "No receipt returned from LogAPI", innerCt).ConfigureAwait(false);
                        });
                    }
                } catch (Exception ex) {
                    // Reached when the send fails or a parallel loop ends in cancellation or
                    // another exception. Messages already errored during validation are errored
                    // again.
                    _logger.LogError(ex, "Processing error for SourceConfigId {SourceConfigId}", sourceConfigurationId);
                    // Passes the caller's token, which may already be cancelled when this runs.
                    await HandleProcessingError(ex, list, cancellationToken).ConfigureAwait(false); // Whole-batch error
                }
            });
    }

    // HandleAck/Error: Instantiate/use ILogAcknowledgementHandler/IErrorHandler
    private async Task HandleAck(LogUnionType message, CancellationToken token) {
        try {
            // Lookup or handler failures are logged and swallowed, so one bad acknowledgement
            // never stops the others.
            var handler = _handlerFactory.GetAckHandler(message.Type);
            await handler.HandleAckAsync(message, token);
        } catch (Exception ex) {
            _logger.LogError(ex, "ACK handling failed for {EventNumber}", message.EventNumber);
        }
    }

    private async Task HandleError(LogUnionType unionType, string error, CancellationToken token) {
        try {
            // Like HandleAck, this logs and swallows every exception, so callers see no failure
            // from it.
            var handler = _handlerFactory.GetErrorHandler(unionType.Type);
            await handler.HandleErrorAsync(unionType, error, token);
        } catch (Exception ex) {
            _logger.LogError(ex, "Error handling failed for {EventNumber}", unionType.EventNumber);
        }
    }

    private async Task HandleProcessingError(Exception error, List<LogUnionType> list, CancellationToken token) {
        // Errors messages one at a time in list order, each with the same exception text.
        foreach (var message in list) {
            await HandleError(message, error.ToString(), token);
        }
    }
}
