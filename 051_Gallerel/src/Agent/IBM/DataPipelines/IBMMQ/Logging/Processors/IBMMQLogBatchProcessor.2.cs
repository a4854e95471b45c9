using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

using IBM.WMQ;

using Microsoft.Extensions.Options;

using Gallerel.Agent.IBM.Settings;
using Gallerel.Agent.IBM.Abstractions;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Factory;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Helpers;
using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Telemetry;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Logging;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Processors;

public partial class IBMMQLogBatchProcessor : IBatchProcessor<LogUnionType, SourceType>
{
    private readonly ILogger<IBMMQLogBatchProcessor> _logger;
    private readonly ILogApiService _logApiService;
    private readonly ILogDatabaseService _logDatabaseService;
    private readonly IIIBMessageParser _messageParser;
    private readonly HandlerFactory _handlerFactory;
    private readonly IOptionsMonitor<AgentSettingsModel> _settingsMonitor;
    private readonly LoggingPipelineMetrics _metrics;

    // Enabled log sources keyed by ConfigurationId, replaced whenever the configuration changes
    private volatile Dictionary<Guid, LogSource> _configurations;

    public SourceType HandledType => SourceType.LoggingIBMMQ;

    // Parallelism cap for processing log source groups and the messages within a group.
    private const int MaxParallelism = 4;

    public IBMMQLogBatchProcessor(
        ILogger<IBMMQLogBatchProcessor> logger,
        ILogApiService logApiService,
        ILogDatabaseService logDatabaseService,
        IIIBMessageParser messageParser,
        HandlerFactory handlerFactory,
        IOptionsMonitor<AgentSettingsModel> settingsMonitor,
        LoggingPipelineMetrics metrics)
    {
        _logger = logger;
        _logApiService = logApiService;
        _logDatabaseService = logDatabaseService;
        _messageParser = messageParser;
        _handlerFactory = handlerFactory;
        _settingsMonitor = settingsMonitor;
        _metrics = metrics;
        // Loaded before the change callback is registered, so the field is set before any reload
        // can replace it.
        _configurations = GetConfigurationDictionary(settingsMonitor.CurrentValue.Logging);
        _settingsMonitor.OnChange(OnConfigurationChanged);
    }

    private void OnConfigurationChanged(AgentSettingsModel newSettings)
    {
        _logger.LogInformation("Configuration changed, reloading IBMMQLogBatchProcessor configurations");

        var newConfigurations = GetConfigurationDictionary(newSettings.Logging);
        // The whole dictionary is swapped in one step. A group reading _configurations sees either
        // the old or the new set, never a half-built one. Groups of one batch may still see
        // different sets if a change lands mid-batch.
        Interlocked.Exchange(ref _configurations, newConfigurations);

        _logger.LogDebug("Reloaded {Count} configurations for IBMMQLogBatchProcessor", newConfigurations.Count);
    }

    /// <summary>
    /// ToDictionary throws on a duplicate ConfigurationId among enabled sources. In
    /// OnConfigurationChanged that happens before the swap, so the previous dictionary stays in
    /// use. Disabled sources are left out, so their messages take the "no configuration" path.
    /// </summary>
    private static Dictionary<Guid, LogSource> GetConfigurationDictionary(Gallerel.Agent.IBM.Settings.Logging? loggingConfiguration)
    {
        if (loggingConfiguration?.LogSources == null)
        {
            return new Dictionary<Guid, LogSource>();
        }

        // Key by the log source's ConfigurationId so that messages with a SourceConfigId are matched correctly.
        return loggingConfiguration.LogSources
            .Where(ls => ls.Enabled)
            .ToDictionary(ls => ls.ConfigurationId, ls => ls);
    }

    public async Task ProcessBatchAsync(IList<LogUnionType> batch, CancellationToken cancellationToken)
    {
        if (batch.Count == 0)
        {
            _logger.LogDebug("Received empty batch for processing");
            return;
        }

        // Group messages by SourceConfigurationId to isolate configurations per source
        // Only process messages for sources that still exist in the current configuration
        var groupedBySource = batch
            .Where(b => b.IBMMQLoggingType != null)
            .GroupBy(x => x.SourceConfigId)
            .ToDictionary(g => g.Key, g => g.ToList());

        // Up to 4 groups run at once, each parsing up to 4 messages, so up to 16 parse delegates
        // can be active together.
        await Parallel.ForEachAsync(groupedBySource,
            new ParallelOptions { MaxDegreeOfParallelism = MaxParallelism, CancellationToken = cancellationToken },
            async (keyValuePair, ct) =>
            {
                var sourceConfigurationId = keyValuePair.Key;
                var messages = keyValuePair.Value;

                // Look up the current configuration for this source
                if (!_configurations.TryGetValue(sourceConfigurationId, out var configuration))
                {
                    _logger.LogError("No LogSource configuration found for SourceConfigId {SourceConfigId}. Moving messages to bad queue.", sourceConfigurationId);
                    var configError = new InvalidOperationException($"No LogSource configuration found for SourceConfigId {sourceConfigurationId}");
                    await HandleProcessingError(configError, messages, ct).ConfigureAwait(false);
                    return;
                }

                // Any exception escaping ProcessGroupAsync, other than cancellation, sends
                // every message of the group to error handling, whatever step it had reached.
                try
                {
                    // Process this source's messages with its own configuration
                    await ProcessGroupAsync(messages, configuration, ct).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
                {
                    _logger.LogError(ex, "Processing error for SourceConfigId {SourceConfigId}", sourceConfigurationId);
                    await HandleProcessingError(ex, messages, ct).ConfigureAwait(false);
                }
            });
    }

    private async Task ProcessGroupAsync(
        List<LogUnionType> items,
        LogSource configuration,
        CancellationToken cancellationToken)
    {
        if (items.Count == 0)
        {
            return;
        }

        var logSourceName = configuration.Name;

        // Process all IBM messages into Gallerel log events with original message
        var listOfGallerelEventsToSend = new ConcurrentBag<(LogEventDto LogEventDto, LogUnionType OriginalMessage)>();
        // ConcurrentBag because the parallel delegates add at the same time. It keeps no order, so
        // receipts are matched by EventNumber, not by position.
        var parsingFailures = new ConcurrentBag<(LogUnionType Message, string Error)>();

        // Parse the messages of this log source in parallel.
        await Parallel.ForEachAsync(items,
              new ParallelOptions { MaxDegreeOfParallelism = MaxParallelism, CancellationToken = cancellationToken },
                    (message, innerCt) =>
        {
            // Per-message catch so one bad message neither faults the parallel loop nor blocks the
            // others. The full exception text becomes the error.
            try
            {
                // Use the IBMMQLoggingType which contains the MQMessage and QueueManager
                var ibmMqMessage = message.IBMMQLoggingType;
                if (ibmMqMessage == null || string.IsNullOrEmpty(ibmMqMessage.RawMessage))
                {
                    _logger.LogWarning("Raw message is null or empty for message {MessageId}", ibmMqMessage?.MessageId);
                    parsingFailures.Add((message, "Raw message is null or empty"));
                    return ValueTask.CompletedTask;
                }

                // Pre-process known namespace prefix mismatches before parsing
                // Some IBM MQ formatters use incorrect namespace prefixes  
                var preprocessedMessage = PreprocessNamespacePrefixes(ibmMqMessage.RawMessage);

                // Parse using injected message parser with default configuration values
                var dto = _messageParser.Parse(
                    preprocessedMessage,
                    configuration.DefaultLogStatusCode,
                    configuration.DefaultMessageTypeName,
                    ibmMqMessage.PutDateTime);

                if (dto == null)
                {
                    _logger.LogWarning("Failed to parse message {MessageId}", ibmMqMessage.MessageId);
                    parsingFailures.Add((message, "Failed to parse XML message"));
                    return ValueTask.CompletedTask;
                }

                dto.LogAgentValueId = configuration.LogAgentId;

                // Flag events whose message type name equals the configured default
                if (dto.OriginalMessageTypeName == configuration.DefaultMessageTypeName)
                {
                    // Context keys take the form "<prefix>/<version>#<name>".
                    dto.Context["ExtendedProperties/1.0#MessageTypeExtractFromBody"] = "true";
                }

                // Extract additional properties from MQMessage and add to context
                if (ibmMqMessage.MQMessage != null)
                {
                    ExtractMQMessageProperties(ibmMqMessage.MQMessage, dto);
                }

                // Keep the event number so receipts can be matched to the original message
                dto.EventNumber = message.EventNumber;

                listOfGallerelEventsToSend.Add((dto, message));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Processing error for message {MessageId}", message.IBMMQLoggingType?.MessageId);
                parsingFailures.Add((message, ex.ToString()));
            }

            return ValueTask.CompletedTask;
        });

        // Handle parsing failures
        foreach (var (message, error) in parsingFailures)
        {
            // Run after the parallel loop and one at a time. HandleError swallows its own
            // exceptions, so one failing handler does not stop the rest.
            await HandleError(message, error, cancellationToken).ConfigureAwait(false);
        }

        // Record parsing failure metrics
        if (!parsingFailures.IsEmpty)
        {
            _metrics.RecordMessagesFailed(parsingFailures.Count, logSourceName, "parsing_failure");
        }

        // When every message failed parsing, nothing is sent and nothing is committed for this
        // group.
        if (listOfGallerelEventsToSend.IsEmpty)
        {
            _logger.LogWarning("No valid events to send for log source '{LogSource}'", logSourceName);
            return;
        }

        // Send log events in a batch to the configured destination
        _logger.LogDebug("Processing batch of {Count} log events from log source '{LogSource}'", listOfGallerelEventsToSend.Count, logSourceName);

        // Determine the destination: either the configuration database or the LogAPI HTTP endpoint.
        List<LogReceiptDto> receipts;
        try
        {
            if (configuration.UseConfigurationDatabase)
            {
                receipts = await _logDatabaseService.SendBatchAsync(
                    [.. listOfGallerelEventsToSend.Select(x => x.LogEventDto)],
                    configuration.ConfigurationDatabaseConnectionString,
                    cancellationToken);
            }
            else
            {
                receipts = await _logApiService.SendBatchAsync(
                    [.. listOfGallerelEventsToSend.Select(x => x.LogEventDto)],
                    configuration.LogAPI,
                    cancellationToken);
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            _logger.LogError(ex, "Failed to send batch for log source '{LogSource}'", logSourceName);
            await HandleProcessingError(ex, listOfGallerelEventsToSend.Select(x => x.OriginalMessage).ToList(), cancellationToken).ConfigureAwait(false);
            return;
        }

        // Create a map for quick lookup from EventNumber to the original LogUnionType
        // This is necessary because we batch the IBM messages first and then process the responses, and we need to match the correct IBM message with the correct response when handling successes and failures. 
        var map = items.ToDictionary(u => u.EventNumber);

        // Handle successful receipts
        var successfulReceipts = receipts.Where(r => r.Status == LogReceiptStatusDto.Success).ToList();

        // Handle failures first
        var failedReceipts = receipts.Where(r => r.Status != LogReceiptStatusDto.Success).ToList();
        // Failed receipts go to error handling before any commit is issued for this group.
        foreach (var receipt in failedReceipts)
        {
            // The map holds every item of the group, including ones that failed parsing. A receipt
            // whose EventNumber is not in it is logged and skipped.
            if (!map.TryGetValue(receipt.EventNumber, out var original))
            {
                _logger.LogWarning("Could not find original event for failed receipt {EventNumber}", receipt.EventNumber);
                continue;
            }
            try
            {
                // The fallback text is used for the database destination too.
                await HandleError(original, receipt.ErrorMessage ?? "LogAPI failure", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error handling failed for EventNumber {EventNumber}", original.EventNumber);
            }
        }

        // Commit each queue manager of the successful messages once
        if (successfulReceipts.Count > 0)
        {
            var committedManagers = new HashSet<int>(); // Track queue managers we've committed to
            foreach (var receipt in successfulReceipts)
            {
                if (!map.TryGetValue(receipt.EventNumber, out var original))
                {
                    _logger.LogWarning("Could not find original event for successful receipt {EventNumber}", receipt.EventNumber);
                    continue;
                }
                else
                {
                    // The type pattern also rejects null, so successful messages without a queue
                    // manager are counted as logged but never committed. IBM MQ Commit applies to
                    // all syncpoint work on that manager's connection, not only the messages
                    // behind these receipts.
                    if (original.IBMMQLoggingType?.QueueManager is MQQueueManager empty)
                    {
                        // Identity hash rather than GetHashCode, so each distinct MQQueueManager
                        // instance is committed at most once per group however many successful
                        // receipts share it, and managers are told apart by reference, not by
                        // Equals.
                        var hash = RuntimeHelpers.GetHashCode(empty); // Use hash code to track unique queue manager instances
                        if (!committedManagers.Contains(hash))
                        {
                            try
                            {
                                // Commit the batch to persist all removals.
                                // The logging IBM MQ pipeline message will now be fully handled and removed from the queue.
                                empty.Commit();
                                // The hash is recorded only after Commit returns. If Commit
                                // throws, the next successful receipt on the same manager tries
                                // the commit again.
                                committedManagers.Add(hash);
                                // The count is all successful receipts of the group, not those of
                                // this manager.
                                _logger.LogDebug("Committed batch of {Count} messages for log source '{LogSource}'",
                                    successfulReceipts.Count, logSourceName);
                            }
                            catch (Exception ex)
                            {
                                _logger.LogError(ex, "Failed to commit batch for log source '{LogSource}'", logSourceName);
                            }
                        }
                    }
                }
            }
        }

        // Counts come from all receipts, including ones whose original message was not found.
        var successCount = receipts.Count(r => r.Status == LogReceiptStatusDto.Success);
        var failedCount = receipts.Count(r => r.Status != LogReceiptStatusDto.Success);

        // Record metrics for successful messages
        if (successCount > 0)
        {
            _metrics.RecordMessagesLogged(successCount, logSourceName);
        }

        // Record metrics for failed messages
        if (failedCount > 0)
        {
            // This label is used for both destinations.
            _metrics.RecordMessagesFailed(failedCount, logSourceName, "logapi_failure");
        }

        // Emit final batch summary so it is always visible regardless of EnableTelemetry mode
        _logger.LogInformation(
            "Batch processing complete for log source '{LogSource}': {Success} succeeded, {Failed} failed",
            logSourceName, successCount, failedCount);
    }

    /// <summary>
    /// The wmb rules apply only when " wmb:" (leading space, any case) occurs. Every other message
    /// gets the mon rules. Null or empty input comes back unchanged.
    /// </summary>
    public static string PreprocessNamespacePrefixes(string xmlMessage)
    {
        if (string.IsNullOrEmpty(xmlMessage))
        {
            return xmlMessage;
        }

        // Check if this message uses 'wmb:' prefix (IBM App Connect / WMB messages)
        if (xmlMessage.Contains(" wmb:", StringComparison.OrdinalIgnoreCase))
        {
            // Step 1: Remove wmb: prefix from attribute names
            xmlMessage = WmbAttributePrefixRegex().Replace(xmlMessage, $" $1");

            // Step 2: Fix the namespace declaration if it exists
            // Pattern: " xmlns:wmb=http://...>" -> " xmlns:wmb="http://...">"
            xmlMessage = WmbNamespaceRegex().Replace(xmlMessage, $" xmlns:wmb=\"$1\">");

            return xmlMessage;
        }
        else
        {
            // Message uses 'mon:' prefix (IBM Integration Bus messages)
            // Step 1: Remove mon: prefix from attribute names
            xmlMessage = MonAttributePrefixRegex().Replace(xmlMessage, $" $1");

            // Step 2: Fix the namespace declaration if it exists
            // Pattern: " xmlns:mon=http://...>" -> " xmlns:mon="http://...">"
            xmlMessage = MonNamespaceRegex().Replace(xmlMessage, $" xmlns:mon=\"$1\">");

            return xmlMessage;
        }
    }

    /// <summary>
    /// Needs a leading space and letters followed by '=', so element names such as "&lt;wmb:event"
    /// are untouched. Example: ` wmb:eventName="x"` becomes ` eventName="x"`.
    /// </summary>
    [GeneratedRegex(@" wmb:([A-Za-z]{1,}=)", RegexOptions.IgnoreCase)]
    private static partial Regex WmbAttributePrefixRegex();

    [GeneratedRegex(@" xmlns:wmb=([0-9A-Za-z:\\/\\/\.]+)>", RegexOptions.IgnoreCase)]
    private static partial Regex WmbNamespaceRegex();

    [GeneratedRegex(@" mon:([A-Za-z]{1,}=)", RegexOptions.IgnoreCase)]
    private static partial Regex MonAttributePrefixRegex();

    [GeneratedRegex(@" xmlns:mon=([0-9A-Za-z:\\/\\/\.]+)>", RegexOptions.IgnoreCase)]
    private static partial Regex MonNamespaceRegex();

    /// <summary>
    /// Extracts standard and user-defined properties from MQMessage and adds them to LogEventDto context.
    /// </summary>
    private void ExtractMQMessageProperties(MQMessage message, LogEventDto logEvent)
    {
        try
        {
            // Extract standard MQMessage fields
            if (message.Format != null && !string.IsNullOrEmpty(message.Format.Trim()))
            {
                logEvent.Context["IBMMQ.Properties/1.0#Format"] = message.Format.Trim();
            }

            // Zero values of Encoding, CharacterSet and Persistence are not recorded.
            if (message.Encoding != 0)
            {
                logEvent.Context["IBMMQ.Properties/1.0#Encoding"] = message.Encoding.ToString();
            }

            if (message.CharacterSet != 0)
            {
                logEvent.Context["IBMMQ.Properties/1.0#CharacterSet"] = message.CharacterSet.ToString();
            }

            if (message.Persistence != 0)
            {
                logEvent.Context["IBMMQ.Properties/1.0#Persistence"] = message.Persistence.ToString();
            }

            // A negative priority is not recorded.
            if (message.Priority >= 0)
            {
                logEvent.Context["IBMMQ.Properties/1.0#Priority"] = message.Priority.ToString();
            }

            if (message.CorrelationId != null && message.CorrelationId.Length > 0)
            {
                // Bytes {0x0A, 0xFF} give "0AFF". An id made only of zero bytes is not recorded.
                var correlationIdHex = BitConverter.ToString(message.CorrelationId).Replace("-", "");
                if (!string.IsNullOrEmpty(correlationIdHex) && correlationIdHex != new string('0', correlationIdHex.Length))
                {
                    logEvent.Context["IBMMQ.Properties/1.0#CorrelationId"] = correlationIdHex;
                }
            }

            if (!string.IsNullOrEmpty(message.ReplyToQueueName?.Trim()))
            {
                logEvent.Context["IBMMQ.Properties/1.0#ReplyToQueueName"] = message.ReplyToQueueName.Trim();
            }

            if (!string.IsNullOrEmpty(message.ReplyToQueueManagerName?.Trim()))
            {
                logEvent.Context["IBMMQ.Properties/1.0#ReplyToQueueManagerName"] = message.ReplyToQueueManagerName.Trim();
            }

            // Extract user-defined properties from MQMessage
            ExtractUserDefinedProperties(message, logEvent, "IBMMQ.Properties/1.0#");
        }
        catch (Exception ex)
        {
            // A failure here stops extraction part way. Keys already written stay on the event,
            // and the message is still sent.
            _logger.LogDebug(ex, "Failed to extract some MQ message properties - continuing with available data");
        }
    }

    /// <summary>
    /// Extracts user-defined properties from the MQ message.
    /// </summary>
    private static void ExtractUserDefinedProperties(MQMessage message, LogEventDto logEvent, string propertiesPrefix)
    {
        // Common user-defined properties to extract
        var propertiesToExtract = new[]
        {
            "usr.ContentType",
            "usr.MessageType",
            "usr.CorrelationId",
            "usr.ApplicationName",
            "usr.Environment",
            "usr.Timestamp",
            // JMS related properties
            "JMSXGroupID",
            "JMSXGroupSeq",
            "JMS_IBM_MsgType",
            "JMS_IBM_Format",
            "JMS_IBM_Encoding",
            "JMS_IBM_Character_Set"
        };

        foreach (var propName in propertiesToExtract)
        {
            TryExtractProperty(message, logEvent, propertiesPrefix, propName);
        }
    }

    /// <summary>
    /// Tries to extract a property with different data types.
    /// </summary>
    private static void TryExtractProperty(MQMessage message, LogEventDto logEvent, string propertiesPrefix, string propName)
    {
        // Try as string property first
        try
        {
            string? stringValue = message.GetStringProperty(propName);
            if (!string.IsNullOrEmpty(stringValue))
            {
                logEvent.Context[propertiesPrefix + propName] = stringValue;
                return;
            }
        }
        catch (MQException)
        {
        }

        // Try as int property
        try
        {
            int intValue = message.GetIntProperty(propName);
            logEvent.Context[propertiesPrefix + propName] = intValue.ToString();
            return;
        }
        catch (MQException)
        {
        }

        // Try as long property
        try
        {
            long longValue = message.GetLongProperty(propName);
            logEvent.Context[propertiesPrefix + propName] = longValue.ToString();
            return;
        }
        catch (MQException)
        {
        }

        // Try as boolean property
        try
        {
            bool boolValue = message.GetBooleanProperty(propName);
            logEvent.Context[propertiesPrefix + propName] = boolValue.ToString();
        }
        catch (MQException)
        {
        }
    }

    /// <summary>
    /// Never throws. The handler is chosen by message.Type, and its failures are only logged.
    /// </summary>
    private async Task HandleError(LogUnionType message, string error, CancellationToken token)
    {
        try
        {
            var handler = _handlerFactory.GetErrorHandler(message.Type);
            await handler.HandleErrorAsync(message, error, token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Error handling failed for EventNumber {EventNumber}",
                message.EventNumber);
        }
    }

    /// <summary>
    /// Each message is handled in turn with the same exception text.
    /// </summary>
    private async Task HandleProcessingError(Exception error, List<LogUnionType> list, CancellationToken token)
    {
        foreach (var unionType in list)
        {
            await HandleError(unionType, error.ToString(), token).ConfigureAwait(false);
        }
    }
}
