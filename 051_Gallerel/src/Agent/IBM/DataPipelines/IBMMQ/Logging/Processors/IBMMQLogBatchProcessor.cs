/*
 * Turns batches of queued monitoring events into stored log events and then settles each queue
 * message. ProcessBatchAsync groups entries by source configuration id and runs ProcessGroupAsync
 * for each group. That method rewrites namespace prefixes in the raw XML, parses it, copies MQ
 * headers and properties into the event context, and sends all events in one call to a database or
 * an API. The returned receipts decide what happens to each message. An Ok receipt leads to a
 * Commit on the message's queue manager, and every other sent event goes to the error handler for
 * its type. The enabled source settings live in a dictionary that is replaced whole whenever the
 * options change.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using IBM.WMQ;
using Microsoft.Extensions.Options;
using Gallerel.Agent.IBM.Abstractions;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Factory;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Helpers;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Models;
using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Agent.IBM.Settings;
using Gallerel.Agent.IBM.Telemetry;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Logging;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Processors;

/// <summary>
/// Processes batches of IBM MQ log messages.
/// Downstream batch processor for logging pipeline - receives batches from BatchingProcessor.
/// </summary>
public partial class IBMMQLogBatchProcessor : IBatchProcessor<LogUnionType, SourceType>
{
    private readonly ILogger<IBMMQLogBatchProcessor> _logger;
    private readonly ILogApiService _logApiService;
    private readonly ILogDatabaseService _logDatabaseService;
    private readonly IIIBMessageParser _messageParser;
    private readonly HandlerFactory _handlerFactory;
    private readonly IOptionsMonitor<AgentSettingsModel> _settingsMonitor;
    /// <summary>
    /// Receives counts of logged and failed messages per source name, and failures carry a reason
    /// label.
    /// </summary>
    private readonly LoggingPipelineMetrics _metrics;

    // Configuration dictionary keyed by ConfigurationId
    private volatile Dictionary<Guid, LogSource> _configurations;

    /// <summary>
    /// Limits both how many source groups run at once and how many messages within one group are
    /// parsed at once, so up to 4 × 4 = 16 parse callbacks can run together.
    /// </summary>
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

        // The map is loaded before subscribing, so it is never null when the first batch arrives.
        // Two enabled sources that share a ConfigurationId make ToDictionary throw, and
        // construction fails.
        _configurations = GetConfigurationDictionary(settingsMonitor.CurrentValue.Logging);

        // Each group looks the dictionary up when it starts, so a change made during a batch
        // applies to groups that start after it.
        _settingsMonitor.OnChange(OnConfigurationChanged);
    }

    private void OnConfigurationChanged(AgentSettingsModel newSettings)
    {
        _logger.LogInformation("Configuration changed, reloading IBMMQLogBatchProcessor configurations");

        var newConfigurations = GetConfigurationDictionary(newSettings.Logging);
        // Swaps in the complete new dictionary with one reference write. Readers see either the
        // old map or the new one, never one that is still being built, and the old map is not
        // modified.
        Interlocked.Exchange(ref _configurations, newConfigurations);

        _logger.LogDebug("Reloaded {Count} configurations for IBMMQLogBatchProcessor", newConfigurations.Count);
    }

    private static Dictionary<Guid, LogSource> GetConfigurationDictionary(Gallerel.Agent.IBM.Settings.Logging? loggingConfiguration)
    {
        // Null settings or a null source list give an empty map, so every group then takes the
        // no-configuration path and goes to the error handler.
        if (loggingConfiguration?.LogSources == null)
        {
            return [];
        }

        // Disabled sources are left out, so their messages are treated exactly like messages with
        // an unknown id.
        return loggingConfiguration.LogSources
            .Where(ls => ls.Enabled)
            .ToDictionary(ls => ls.ConfigurationId, ls => ls);
    }

    public SourceType HandledType => SourceType.LoggingIBMMQ;

    public async Task ProcessBatchAsync(IList<LogUnionType> batch, CancellationToken cancellationToken)
    {
        // An empty batch returns early. Otherwise, entries whose IBMMQLoggingType is null are
        // dropped by the grouping below and never reach an error handler. The remaining entries
        // are grouped by SourceConfigId, so each source's messages are settled as one unit.
        if (batch.Count == 0)
        {
            _logger.LogDebug("Received empty batch for processing");
            return;
        }

        // Group messages by source configuration
        var groupedBySource = batch
            .Where(b => b.IBMMQLoggingType != null)
            .GroupBy(x => x.SourceConfigId)
            .ToDictionary(g => g.Key, g => g.ToList());

        // Process each configuration group in parallel
        await Parallel.ForEachAsync(
            groupedBySource,
            new ParallelOptions { MaxDegreeOfParallelism = MaxParallelism, CancellationToken = cancellationToken },
            async (keyValuePair, ct) =>
            {
                var sourceConfigurationId = keyValuePair.Key;
                var messages = keyValuePair.Value;

                // A missing or disabled id sends every message in the group to its error handler,
                // and nothing in that group is parsed or sent.
                if (!_configurations.TryGetValue(sourceConfigurationId, out var configuration))
                {
                    _logger.LogError(
                        "No LogSource configuration found for SourceConfigId {SourceConfigId}. Moving messages to bad queue.",
                        sourceConfigurationId);

                    var noConfigError = $"No LogSource configuration found for SourceConfigId {sourceConfigurationId}";
                    // The exception only carries the text; its ToString becomes the error recorded
                    // for each message.
                    await HandleProcessingError(new InvalidOperationException(noConfigError), messages, ct).ConfigureAwait(false);
                    return;
                }

                // Any exception other than cancellation that escapes ProcessGroupAsync, such as one
                // thrown after the send, routes the whole group to the error handler while other
                // groups carry on.
                try
                {
                    await ProcessGroupAsync(messages, configuration, ct).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
                {
                    _logger.LogError(ex, "Processing error for SourceConfigId {SourceConfigId}", sourceConfigurationId);
                    await HandleProcessingError(ex, messages, ct).ConfigureAwait(false);
                }
            });
    }

    /// <summary>
    /// Works in three phases for one source. First it parses messages in parallel into events
    /// paired with their originals. Then it sends all events in one call. Finally it settles by
    /// receipt: error handling for events without an Ok receipt, Commit for queue managers with an
    /// Ok receipt, and metrics.
    /// </summary>
    private async Task ProcessGroupAsync(List<LogUnionType> items, LogSource configuration, CancellationToken cancellationToken)
    {
        if (items.Count == 0) return;

        var logSourceName = configuration.Name;

        // Parse messages in parallel and PRESERVE original message correspondence
        var listOfGallerelEventsToSend = new ConcurrentBag<(LogEventDto EventDto, LogUnionType OriginalMessage)>();
        // Capture parse failures during the parallel phase and handle them afterwards
        var parsingFailures = new ConcurrentBag<(LogUnionType Message, string Error)>();

        // Exceptions for a single message never leave the callback. Each failure is collected in
        // parsingFailures and handled after the loop, so error handlers run one at a time rather
        // than inside the parallel callbacks.
        await Parallel.ForEachAsync(
            items,
            new ParallelOptions { MaxDegreeOfParallelism = MaxParallelism, CancellationToken = cancellationToken },
            (message, innerCt) =>
            {
                try
                {
                    // A null logging type or an empty RawMessage counts as a failure, not a skip,
                    // so the message still reaches the error handler.
                    var loggingType = message.IBMMQLoggingType;

                    // Validate raw message before parsing
                    if (loggingType == null || string.IsNullOrEmpty(loggingType.RawMessage))
                    {
                        _logger.LogWarning("Raw message is null or empty for message {MessageId}", loggingType?.MessageId);
                        parsingFailures.Add((message, "Raw message is null or empty"));
                        return ValueTask.CompletedTask;
                    }

                    // The parser receives only the rewritten text; RawMessage itself stays
                    // unchanged on the message.
                    var cleanedMessage = PreprocessNamespacePrefixes(loggingType.RawMessage);

                    // Parse the XML message content
                    var parsedMessage = _messageParser.Parse(
                        cleanedMessage,
                        configuration.DefaultLogStatusCode,
                        configuration.DefaultMessageTypeName,
                        loggingType.PutDateTime);

                    // A null result from the parser is handled the same way as a thrown parse
                    // error.
                    if (parsedMessage == null)
                    {
                        _logger.LogWarning("Failed to parse message {MessageId}", loggingType.MessageId);
                        parsingFailures.Add((message, "Failed to parse XML message"));
                        return ValueTask.CompletedTask;
                    }

                    parsedMessage.LogAgentValueId = configuration.LogAgentId;

                    // Marks events whose parsed type name equals the configured default name. The
                    // == comparison is ordinal and case-sensitive.
                    if (parsedMessage.OriginalMessageTypeName == configuration.DefaultMessageTypeName)
                    {
                        parsedMessage.Context["ExtendedProperties/1.0#MessageTypeExtractFromBody"] = "true";
                    }

                    // Extract MQ message headers and properties when an MQ message is present
                    if (loggingType.MQMessage != null)
                    {
                        // Header extraction catches its own errors, so a message with unreadable
                        // headers is still sent with whatever context was added.
                        ExtractMQMessageProperties(loggingType.MQMessage, parsedMessage);
                    }

                    // Preserve correspondence between message and event data and original message
                    parsedMessage.EventNumber = message.EventNumber;
                    // The EventNumber copied onto the event is the only key that links a receipt
                    // back to its original queue message, both in this bag and in the map built
                    // after sending.
                    listOfGallerelEventsToSend.Add((parsedMessage, message));
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Processing error for message {MessageId}", message.IBMMQLoggingType?.MessageId);
                    parsingFailures.Add((message, ex.ToString()));
                }

                return ValueTask.CompletedTask;
            });

        // Handle parse/raw-message failures
        foreach (var (message, error) in parsingFailures)
        {
            // HandleError logs and swallows its own failures, so one failing handler does not stop
            // the others.
            await HandleError(message, error, cancellationToken).ConfigureAwait(false);
        }
        if (!parsingFailures.IsEmpty)
        {
            // Counted once per group under the parsing_failure reason, after every failed message
            // has been handed to its handler.
            _metrics.RecordMessagesFailed(parsingFailures.Count, logSourceName, "parsing_failure");
        }

        // If every message failed parsing, there is nothing to send or commit, so the group ends
        // without recording a logged count.
        if (listOfGallerelEventsToSend.IsEmpty)
        {
            _logger.LogWarning("No valid events to send for log source '{LogSource}'", logSourceName);
            return;
        }

        _logger.LogDebug(
            "Processing batch of {Count} log events from log source '{LogSource}'",
            listOfGallerelEventsToSend.Count, logSourceName);

        // Send to database or API based on configuration
        List<LogReceiptDto> receipts;

        // UseConfigurationDatabase picks the target. Both services receive the same event list and
        // return receipts that carry the events' EventNumber values.
        try
        {
            if (configuration.UseConfigurationDatabase)
            {
                receipts = await _logDatabaseService.SendBatchAsync(
                    listOfGallerelEventsToSend.Select(x => x.EventDto).ToList(),
                    configuration.ConfigurationDatabaseConnectionString,
                    cancellationToken);
            }
            else
            {
                receipts = await _logApiService.SendBatchAsync(
                    listOfGallerelEventsToSend.Select(x => x.EventDto).ToList(),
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

        // EventNumber must be unique within the group, because a duplicate makes ToDictionary
        // throw, and ProcessBatchAsync then catches that for the whole group. The map holds every
        // item, including those that failed parsing.
        var map = items.ToDictionary(u => u.EventNumber);

        // An event counts as stored only on an Ok receipt;
        // every other event is routed to the bad queue below.
        var successfulReceipts = receipts.Where(r => r.Status == LogReceiptStatusDto.Ok).ToList();
        // Example: events 1, 2 and 3 are sent, with an Ok receipt for 1 and an Error receipt for
        // 2. That gives okEventNumbers {1}, so events 2 and 3 both end up not stored.
        var okEventNumbers = successfulReceipts.Select(r => r.EventNumber).ToHashSet();
        // When one EventNumber has several non-Ok receipts, only the first receipt's ErrorMessage
        // is kept.
        var errorByEventNumber = receipts
            .Where(r => r.Status != LogReceiptStatusDto.Ok)
            .GroupBy(r => r.EventNumber)
            .ToDictionary(g => g.Key, g => g.First().ErrorMessage);

        // Receipts that match no message in this batch are unexpected
        var unmatched = receipts.Count(r => !map.ContainsKey(r.EventNumber));
        // Unmatched receipts are only logged. An unmatched Ok receipt still counts toward
        // successCount but is skipped in the commit loop.
        if (unmatched > 0)
        {
            _logger.LogWarning(
                "{Count} receipt(s) from log source '{LogSource}' match no sent event (EventNumber {EventNumbers}); events without an Ok receipt go to the bad message queue",
                unmatched, logSourceName,
                string.Join(",", receipts.Where(r => !map.ContainsKey(r.EventNumber)).Select(r => r.EventNumber).Distinct()));
        }

        // When the batch was cancelled and no receipts came back, no event is handled as a failure
        var notStored = cancellationToken.IsCancellationRequested && receipts.Count == 0
            ? new List<LogUnionType>()
            : listOfGallerelEventsToSend
                .Where(x => !okEventNumbers.Contains(x.EventDto.EventNumber))
                .Select(x => x.OriginalMessage)
                .ToList();

        // notStored is empty only when cancellation was requested and no receipt came back; those
        // events are then neither error-handled nor committed. Without cancellation, an empty
        // receipt list sends every event to the error handler.
        foreach (var original in notStored)
        {
            try
            {
                // Example: event 2 uses the error text from its own receipt. Event 3 has no
                // receipt, so it takes the first error text of any other event. With no error
                // receipts at all, the fixed text is used.
                var error = errorByEventNumber.GetValueOrDefault(original.EventNumber)
                            ?? errorByEventNumber.Values.FirstOrDefault()
                            ?? "LogAPI returned no Ok receipt for this event";

                await HandleError(original, error, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error handling failed for EventNumber {EventNumber}", original.EventNumber);
            }
        }

        // Commit once per queue manager that holds a successfully logged message
        if (successfulReceipts.Count > 0)
        {
            // Holds the identity hash codes of queue managers already committed, so a manager
            // shared by many messages gets only one Commit.
            var committedQueueManagers = new HashSet<int>();

            foreach (var receipt in successfulReceipts)
            {
                if (!map.TryGetValue(receipt.EventNumber, out var originalMessage))
                {
                    _logger.LogWarning("Could not find original event for successful receipt {EventNumber}",
                        receipt.EventNumber);
                    continue;
                }

                // Messages without a queue manager are never committed here.
                if (originalMessage.IBMMQLoggingType?.QueueManager is not { } queueManager)
                {
                    continue;
                }

                // RuntimeHelpers.GetHashCode ignores any overridden GetHashCode and hashes the
                // object reference, so managers are told apart by instance, not by value.
                var queueManagerHash = RuntimeHelpers.GetHashCode(queueManager);
                if (committedQueueManagers.Contains(queueManagerHash))
                {
                    continue;
                }

                try
                {
                    queueManager.Commit();
                    // The hash is added only after a Commit that did not throw. A failed Commit is
                    // therefore tried again for the next Ok receipt from the same manager.
                    committedQueueManagers.Add(queueManagerHash);
                    _logger.LogDebug("Committed batch of {Count} messages for log source '{LogSource}'",
                        successfulReceipts.Count, logSourceName);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to commit batch for log source '{LogSource}'", logSourceName);
                    // Continue processing other queue managers
                }
            }
        }

        // Record telemetry metrics
        var successCount = receipts.Count(r => r.Status == LogReceiptStatusDto.Ok);
        // successCount counts every Ok receipt, including unmatched ones, while failedCount counts
        // sent events without an Ok receipt. Parse failures were recorded separately earlier.
        var failedCount = notStored.Count;

        if (successCount > 0)
        {
            _metrics.RecordMessagesLogged(successCount, logSourceName);
        }
        if (failedCount > 0)
        {
            _metrics.RecordMessagesFailed(failedCount, logSourceName, "logapi_failure");
        }

        _logger.LogInformation(
            "Batch processing complete for log source '{LogSource}': {Success} succeeded, {Failed} failed",
            logSourceName, successCount, failedCount);
    }

    /// <summary>
    /// Preprocesses XML message to handle namespace prefixes that cause .NET XML parsing errors.
    /// Specifically handles wmb: namespace declarations by moving them to the root element.
    /// </summary>
    /// <param name="xmlMessage">Raw XML message that may contain problematic namespace prefixes</param>
    /// <returns>Cleaned XML message with proper namespace declarations</returns>
    public static string PreprocessNamespacePrefixes(string xmlMessage)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(xmlMessage))
            return xmlMessage;

        // The case-insensitive check for " wmb:" picks the branch. Any message without it,
        // including one with neither prefix, goes through the mon rewrites, which change nothing
        // when no pattern matches. Example: ' wmb:uid="1"' becomes ' uid="1"'. The prefix pattern
        // needs a space before the prefix, so element names after '<' and the xmlns declaration
        // itself are left alone.
        string cleanedMessage;

        // Handle wmb: (IBM Integration Bus) namespace
        if (xmlMessage.Contains(" wmb:", StringComparison.OrdinalIgnoreCase))
        {
            // Remove redundant wmb: prefixes from attribute names (uid=, tid=, mcd=, etc.)
            cleanedMessage = WmbAttributePrefixRegex().Replace(xmlMessage, " $1");

            // Move wmb: namespace declaration to root element
            cleanedMessage = WmbNamespaceRegex().Replace(cleanedMessage, " xmlns:wmb=\"$1\">");
        }
        // Handle mon: (IBM Message Flow Safe Transport) namespace
        else
        {
            // These are the same two steps as the wmb branch. First, a prefix followed by letters
            // and '=' is dropped. Then an unquoted xmlns:mon value ending directly at '>' is
            // wrapped in double quotes, for example ' xmlns:mon=a:b>' becomes ' xmlns:mon="a:b">'.
            // Values already in quotes do not match.
            cleanedMessage = MonAttributePrefixRegex().Replace(xmlMessage, " $1");
            cleanedMessage = MonNamespaceRegex().Replace(cleanedMessage, " xmlns:mon=\"$1\">");
        }

        return cleanedMessage;
    }

    /// <summary>
    /// Regex to match wmb: attribute prefixes.
    /// Matches patterns like: " wmb:uid=" and replaces with " uid="
    /// </summary>
    /// <returns>Regex for wmb attribute prefixes</returns>
    [System.Text.RegularExpressions.GeneratedRegex(" wmb:([A-Za-z]{1,}=)", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex WmbAttributePrefixRegex();

    /// <summary>
    /// Regex to match wmb: namespace declaration on non-root elements.
    /// Matches patterns like: " xmlns:wmb=http://www.ibm.com/xmlns/nomapping/v1.0>"
    /// </summary>
    /// <returns>Regex for wmb namespace declaration</returns>
    [System.Text.RegularExpressions.GeneratedRegex(" xmlns:wmb=([0-9A-Za-z:\\\\/\\\\/\\.]+)>", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex WmbNamespaceRegex();

    /// <summary>
    /// Regex to match mon: attribute prefixes.
    /// Matches patterns like: " mon:uid=" and replaces with " uid="
    /// </summary>
    /// <returns>Regex for mon attribute prefixes</returns>
    [System.Text.RegularExpressions.GeneratedRegex(" mon:([A-Za-z]{1,}=)", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex MonAttributePrefixRegex();

    /// <summary>
    /// Regex to match mon: namespace declaration on non-root elements.
    /// Matches patterns like: " xmlns:mon=http://www.ibm.com/xmlns/prod/mft/7.0.0/safetransport>"
    /// </summary>
    /// <returns>Regex for mon namespace declaration</returns>
    [System.Text.RegularExpressions.GeneratedRegex(" xmlns:mon=([0-9A-Za-z:\\\\/\\\\/\\.]+)>", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex MonNamespaceRegex();

    /// <summary>
    /// Extracts MQ message properties including IBM Message Flow Safe Transport (MQ) and other user-defined properties
    /// </summary>
    /// <param name="message">The IBM MQ message containing the properties</param>
    /// <param name="logEvent">The Gallerel log event to add context properties to</param>
    private void ExtractMQMessageProperties(MQMessage message, LogEventDto logEvent)
    {
        try
        {
            // Extract basic MQ message headers
            if (message.Format != null && !string.IsNullOrEmpty(message.Format.Trim()))
            {
                // Format is trimmed of surrounding spaces, and an all-blank value is skipped.
                logEvent.Context["IBMMQ.Properties/1.0#Format"] = message.Format.Trim();
            }

            // A zero Encoding, CharacterSet or Persistence is treated as unset and not written.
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

            // Unlike the fields above, zero is recorded here; only a negative priority is skipped.
            if (message.Priority >= 0)
            {
                logEvent.Context["IBMMQ.Properties/1.0#Priority"] = message.Priority.ToString();
            }

            // Extract correlation ID if present
            if (message.CorrelationId != null && message.CorrelationId.Length > 0)
            {
                // The bytes become uppercase hex without separators, for example {0x0A, 0xFF}
                // gives "0AFF". An id made only of zero bytes is skipped.
                var correlationId = BitConverter.ToString(message.CorrelationId).Replace("-", "");
                if (!string.IsNullOrEmpty(correlationId) && correlationId != new string('0', correlationId.Length))
                {
                    logEvent.Context["IBMMQ.Properties/1.0#CorrelationId"] = correlationId;
                }
            }

            // Extract reply-to information
            var replyToQueue = message.ReplyToQueueName?.Trim();
            // Reply-to names are trimmed, and blank or null names are skipped.
            if (!string.IsNullOrEmpty(replyToQueue))
            {
                logEvent.Context["IBMMQ.Properties/1.0#ReplyToQueueName"] = replyToQueue;
            }

            var replyToQueueManager = message.ReplyToQueueManagerName?.Trim();
            if (!string.IsNullOrEmpty(replyToQueueManager))
            {
                logEvent.Context["IBMMQ.Properties/1.0#ReplyToQueueManagerName"] = replyToQueueManager;
            }

            // Extract user-defined message properties
            ExtractUserDefinedProperties(message, logEvent, "IBMMQ.Properties/1.0#");
        }
        catch (Exception ex)
        {
            // An exception here stops the remaining extraction but keeps the keys already written.
            // The event still goes on to be sent.
            _logger.LogDebug(ex, "Failed to extract some MQ message properties - continuing with available data");
        }
    }

    /// <summary>
    /// Extracts user-defined properties from an IBM MQ message using the message's property set.
    /// </summary>
    /// <param name="message">The IBM MQ message containing user-defined properties</param>
    /// <param name="logEvent">The Gallerel log event to add context properties to</param>
    /// <param name="propertiesPrefix">Prefix added to each extracted property name when writing to <c>logEvent.Context</c> (e.g. <c>"IBMMQ.Properties/1.0#"</c>)</param>
    private static void ExtractUserDefinedProperties(MQMessage message, LogEventDto logEvent, string propertiesPrefix)
    {
        // Common user-defined properties that might be present
        var properties = new[]
        {
            "usr.ContentType", "usr.MessageType", "usr.CorrelationId", "usr.ApplicationName",
            "usr.Environment", "usr.Timestamp", "JMSXGroupID", "JMSXGroupSeq", "JMS_IBM_MsgType",
            "JMS_IBM_Format", "JMS_IBM_Encoding", "JMS_IBM_Character_Set",
        };

        // Only this fixed list of names is looked up; other properties on the message are not
        // copied.
        foreach (var propName in properties)
        {
            TryExtractProperty(message, logEvent, propertiesPrefix, propName);
        }
    }

    /// <summary>
    /// Tries the string, int, long and boolean getters in that order and keeps the first one that
    /// yields a value. An empty string counts as no value and falls through to the int attempt.
    /// Only MQException is caught, so any other exception escapes to the catch in
    /// ExtractMQMessageProperties and ends extraction there. Example key:
    /// IBMMQ.Properties/1.0#JMSXGroupSeq.
    /// </summary>
    private static void TryExtractProperty(MQMessage message, LogEventDto logEvent, string propertiesPrefix, string propName)
    {
        // Try string property first, then int, long and boolean.
        // A getter throws MQException when the property is absent or cannot be read as that type.
        try
        {
            var stringValue = message.GetStringProperty(propName);
            if (!string.IsNullOrEmpty(stringValue))
            {
                logEvent.Context[propertiesPrefix + propName] = stringValue;
                return;
            }
        }
        catch (MQException)
        {
            // Not available as a string - try the next type
        }

        try
        {
            var intValue = message.GetIntProperty(propName);
            logEvent.Context[propertiesPrefix + propName] = intValue.ToString();
            return;
        }
        catch (MQException)
        {
            // Not available as an int - try next type
        }

        try
        {
            var longValue = message.GetLongProperty(propName);
            logEvent.Context[propertiesPrefix + propName] = longValue.ToString();
            return;
        }
        catch (MQException)
        {
            // Not available as a long - try next type
        }

        try
        {
            // This is the last attempt; a failure here leaves the property out of the context.
            var boolValue = message.GetBooleanProperty(propName);
            logEvent.Context[propertiesPrefix + propName] = boolValue.ToString();
        }
        catch (MQException)
        {
            // Property not present with a Boolean value
        }
    }

    /// <summary>
    /// Handles an error by delegating to the appropriate error handler based on message type.
    /// </summary>
    private async Task HandleError(LogUnionType message, string error, CancellationToken token)
    {
        try
        {
            // The handler is chosen by the message's Type. Exceptions from the factory or the
            // handler are logged and swallowed, so callers never see a failure from here.
            var handler = _handlerFactory.GetErrorHandler(message.Type);
            await handler.HandleErrorAsync(message, error, token).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error handling failed for EventNumber {EventNumber}", message.EventNumber);
        }
    }

    /// <summary>
    /// Handles processing errors by moving all messages in the list to the bad queue.
    /// </summary>
    private async Task HandleProcessingError(Exception err, List<LogUnionType> list, CancellationToken token)
    {
        foreach (var message in list)
        {
            // Every message gets the full exception text, including the stack trace, as its error.
            // Messages are handled one at a time in list order.
            await HandleError(message, err.ToString(), token).ConfigureAwait(false);
        }
    }
}
