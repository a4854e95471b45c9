/*
 * Settles IBM MQ log messages after processing, using the unit of work on the queue manager that
 * each message carries. On success the unit of work is committed. On failure a new message is
 * built from the original's body, format, character set and encoding, plus failure details. It is
 * put on the log source's bad message queue and then committed. If no bad queue is configured, the
 * original message is missing, or the put or commit throws, the unit of work is backed out
 * instead, returning the message to its source queue. MQ failures are logged rather than rethrown.
 * Log source settings are kept in a dictionary rebuilt on every options change.
 */
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Abstractions;
using Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Models;
using Gallerel.Agent.IBM.Settings;
using Gallerel.Agent.IBM.Models.Settings;
using IBM.WMQ;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Logging.Handlers;

/// <summary>
/// Handles IBM MQ log message acknowledgment and error handling.
/// </summary>
public class IBMMQLogHandler : IErrorHandler, ILogAcknowledgementHandler
{
  /// <summary>
  /// Caps the BadMessageReason property. For example, a 1,500-character error is cut to its first
  /// 1,000 characters, while a 300-character one is kept whole.
  /// </summary>
  private const int MaxBadMessageReasonLength = 1000;

  private readonly ILogger<IBMMQLogHandler> _logger;
  /// <summary>
  /// Never edited in place. Each settings change builds a new dictionary and swaps it in with a
  /// single assignment.
  /// </summary>
  private IDictionary<Guid, LogSource> _configs;

  /// <summary>
  /// Initializes a new instance of the <see cref="IBMMQLogHandler"/> class.
  /// </summary>
  public IBMMQLogHandler(
    IOptionsMonitor<AgentSettingsModel> optionsMonitor,
    ILogger<IBMMQLogHandler> logger)
  {
    _logger = logger;
    // A null Logging or LogSources gives an empty dictionary. ToDictionary throws if two sources
    // share a ConfigurationId.
    _configs = optionsMonitor.CurrentValue.Logging?.LogSources?.ToDictionary(c => c.ConfigurationId) ?? new Dictionary<Guid, LogSource>();
    
    _logger.LogDebug("IBMMQLogHandler initialized with {Count} configurations", _configs.Count);
    // Registers UpdateConfigView so later settings changes replace the dictionary.
    optionsMonitor.OnChange(UpdateConfigView);
  }

  /// <inheritdoc/>
  public SourceType HandledType => SourceType.LoggingIBMMQ;

  /// <inheritdoc/>
  public Task HandleAckAsync(LogUnionType message, CancellationToken token)
  {
    var ibmMqType = message.IBMMQLoggingType;
    // Without an IBM MQ payload there is no queue manager to commit, so the call only logs and
    // returns.
    if (ibmMqType == null)
    {
      _logger.LogWarning("HandleAckAsync called with null IBMMQLoggingType");
      return Task.CompletedTask;
    }

    // The "Unknown" placeholders are used only in log text and property values; they keep those
    // readable when ids are missing.
    var messageId = ibmMqType.MessageId ?? "Unknown";
    var logSourceName = ibmMqType.LogSourceName ?? "Unknown";

    _logger.LogDebug("Handling acknowledgment for IBM MQ message: {MessageId} from '{LogSource}'",
      messageId, logSourceName);

    try
    {
      var queueManager = ibmMqType.QueueManager;

      if (queueManager == null)
      {
        _logger.LogError("Cannot commit message {MessageId} - QueueManager reference is null", messageId);
        return Task.CompletedTask;
      }

      // Commit finalises the unit of work on this connection, which removes the message that was
      // got from its source queue.
      queueManager.Commit();
      _logger.LogDebug("Committed message {MessageId} for log source '{LogSource}'",
        messageId, logSourceName);
    }
    catch (MQException mqex)
    {
      // Commit failures are logged with the MQ reason code and swallowed, so the caller still gets
      // a completed task.
      _logger.LogError(mqex, "MQ error ({ReasonCode}) committing message {MessageId} for log source '{LogSource}'",
        mqex.ReasonCode, messageId, logSourceName);
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Failed to commit message {MessageId} for log source '{LogSource}'",
        messageId, logSourceName);
    }

    return Task.CompletedTask;
  }

  /// <inheritdoc/>
  public Task HandleErrorAsync(LogUnionType message, string error, CancellationToken token)
  {
    var ibmMqType = message.IBMMQLoggingType;
    if (ibmMqType == null)
    {
      _logger.LogWarning("HandleErrorAsync called with null IBMMQLoggingType");
      return Task.CompletedTask;
    }

    var messageId = ibmMqType.MessageId ?? "Unknown";
    var logSourceName = ibmMqType.LogSourceName ?? "Unknown";
    // A missing config or BadMessages section leaves the name null, which leads to the backout
    // branch below.
    var badMessageQueueName = ibmMqType.LogSourceConfig?.BadMessages?.QueueName;

    _logger.LogError("Message {MessageId} from log source '{LogSource}' failed processing: {ErrorMessage}",
      messageId, logSourceName, error ?? "Unknown error");

    var queueManager = ibmMqType.QueueManager;

    // Without a queue manager neither a put nor a backout can be attempted, so the method only
    // logs.
    if (queueManager == null)
    {
      _logger.LogError("Cannot handle error for message {MessageId} - QueueManager reference is null", messageId);
      return Task.CompletedTask;
    }

    // Check if bad message queue is configured
    if (string.IsNullOrWhiteSpace(badMessageQueueName))
    {
      _logger.LogCritical(
        "CRITICAL: Bad message queue not configured for log source '{LogSource}'. " +
        "Message {MessageId} cannot be processed and will be backed out to the source queue. " +
        "Configure BadMessages.QueueName in the log source settings.",
        logSourceName, messageId);

      // Don't commit - back out so the message returns to the source queue
      // This is better than silent data loss
      BackoutUncommitted(ibmMqType, messageId);
      return Task.CompletedTask;
    }

    // Try to move message to bad message queue
    try
    {
      // Any failure here is caught, logged and backed out, so the message is
      // never removed without a copy on the error queue.
      MoveToBadMessageQueue(
        ibmMqType,
        badMessageQueueName,
        error,
        messageId,
        logSourceName);
    }
    catch (MQException mqex)
    {
      // CRITICAL: MQ error moving to bad message queue
      _logger.LogCritical(mqex,
        "CRITICAL: MQ error ({ReasonCode}) moving message {MessageId} to bad message queue '{BadQueue}'. " +
        "Message will be backed out to the source queue.",
        mqex.ReasonCode, messageId, badMessageQueueName);
      BackoutUncommitted(ibmMqType, messageId);
    }
    catch (Exception ex)
    {
      // CRITICAL: Unexpected error
      _logger.LogCritical(ex,
        "CRITICAL: Failed to move message {MessageId} to bad message queue '{BadQueue}'. " +
        "Message will be backed out to the source queue.",
        messageId, badMessageQueueName);
      BackoutUncommitted(ibmMqType, messageId);
    }

    return Task.CompletedTask;
  }

  /// <summary>
  /// Opens the bad queue for output, rebuilds the original as a new message, puts it and commits.
  /// Any exception escapes to HandleErrorAsync, which backs out. The queue handle is closed in
  /// every case.
  /// </summary>
  private void MoveToBadMessageQueue(
    IBMMQLoggingUnionType ibmMqType,
    string badMessageQueueName,
    string error,
    string messageId,
    string logSourceName)
  {
    var queueManager = ibmMqType.QueueManager;
    var originalMessage = ibmMqType.MQMessage;

    // Validate original message
    if (originalMessage == null)
    {
      _logger.LogWarning("Cannot move message {MessageId} to bad queue - original MQMessage is null. Using backout instead.", messageId);
      // Throwing here skips the commit, so HandleErrorAsync's catch logs it and backs the
      // message out.
      throw new InvalidOperationException("Original MQMessage is null");
    }

    _logger.LogDebug(
      "Moving message {MessageId} from log source '{LogSource}' to bad message queue '{BadQueue}'",
      messageId, logSourceName, badMessageQueueName);

    // Declared outside the try so the finally can reach it. It stays null if AccessQueue throws,
    // hence the null-conditional Close.
    MQQueue badMessageQueue = null;
    try
    {
      // Open bad message queue for output
      badMessageQueue = queueManager.AccessQueue(
        badMessageQueueName,
        CMQC.MQOO_OUTPUT | CMQC.MQOO_FAIL_IF_QUIESCING);

      // Create new message for bad message queue
      var badMessage = new MQMessage();

      // Copy original message data
      originalMessage.Seek(0);
      // Seek(0) rewinds the read cursor, which processing may have moved. The buffer is sized to
      // the full MessageLength, so ReadFully copies the whole body.
      var messageData = new byte[originalMessage.MessageLength];
      originalMessage.ReadFully(ref messageData);
      badMessage.Write(messageData);

      // Copy message properties
      badMessage.Format = originalMessage.Format;
      // Carrying Format, CharacterSet and Encoding over lets readers of the bad queue decode the
      // copied bytes the same way as the original.
      badMessage.CharacterSet = originalMessage.CharacterSet;
      badMessage.Encoding = originalMessage.Encoding;

      // Add failure context as user properties (truncate error to prevent MQ errors)
      badMessage.SetStringProperty("BadMessageReason", error?.Length > MaxBadMessageReasonLength
        ? error.Substring(0, MaxBadMessageReasonLength)
        : error ?? "Unknown");
      badMessage.SetStringProperty("OriginalMessageId", messageId);
      badMessage.SetStringProperty("LogSourceName", logSourceName);
      // The "O" format writes a round-trip ISO 8601 UTC timestamp, so the failure time can be
      // parsed back exactly.
      badMessage.SetStringProperty("FailedAt", DateTimeOffset.UtcNow.ToString("O"));

      // Put to bad message queue
      var putOptions = new MQPutMessageOptions();
      // The commit comes only after a successful put, so the original is never removed unless its
      // copy was written first.
      badMessageQueue.Put(badMessage, putOptions);

      // Commit - message successfully moved
      queueManager.Commit();

      _logger.LogInformation(
        "Successfully moved message {MessageId} from log source '{LogSource}' to bad message queue '{BadQueue}'",
        messageId, logSourceName, badMessageQueueName);
    }
    finally
    {
      try
      {
        badMessageQueue?.Close();
      }
      catch (Exception ex)
      {
        // Close failures are logged at debug level and swallowed, so they cannot replace an
        // exception already thrown from the try or hide a completed move.
        _logger.LogDebug(ex, "Error closing bad message queue '{BadQueue}'", badMessageQueueName);
      }
    }
  }

  /// <summary>
  /// Rolls back the current unit of work. A failing backout is only logged, and no further attempt
  /// is made.
  /// </summary>
  private void BackoutUncommitted(IBMMQLoggingUnionType ibmMqType, string messageId)
  {
    try
    {
      // Both callers check QueueManager for null before reaching here.
      ibmMqType.QueueManager.Backout();
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Failed to back out message {MessageId}", messageId);
    }
  }

  private void UpdateConfigView(AgentSettingsModel updatedConfig)
  {
    _logger.LogDebug("IBM MQ Logging configuration changed, updating configs");
    // Replaces the whole dictionary, with the same null handling and duplicate-id rule as the
    // constructor.
    _configs = updatedConfig.Logging?.LogSources?.ToDictionary(c => c.ConfigurationId) ?? new Dictionary<Guid, LogSource>();
    _logger.LogDebug("IBM MQ Logging configurations updated, now have {Count} configurations", _configs.Count);
  }
}
