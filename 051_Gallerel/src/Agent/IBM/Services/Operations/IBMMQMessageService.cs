using IBM.WMQ;
using IBM.WMQ.PCF;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Services.Utilities;
using System.Net;
using System.Text;

namespace Gallerel.Agent.IBM.Services.Operations;

/// <summary>
/// Service for IBM MQ message operations (browse, purge, delete, get content, post)
/// </summary>
public class IBMMQMessageService
{
    private readonly ILogger<IBMMQMessageService> _logger;

    public IBMMQMessageService(ILogger<IBMMQMessageService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Browse messages on a queue without removing them (sequential approach matching IBM MQ legacy behavior)
    /// </summary>
    public async Task<List<MessageInfo>> BrowseMessagesAsync(
        MQQueueManager qm,
        string queueName,
        int maxMessages,
        CancellationToken ct)
    {
        _logger.LogDebug("Browsing messages from queue: {QueueName} (max={MaxMessages})", 
            queueName, maxMessages);

        // The whole browse runs on a pool thread because the MQ client calls block; cancellation
        // is only checked between gets, never during one.
        var messages = await Task.Run(() =>
        {
            var messageList = new List<MessageInfo>();
            var startTime = DateTime.UtcNow;

            try
            {
                // Open queue for browsing
                var queue = qm.AccessQueue(queueName, MQC.MQOO_BROWSE | MQC.MQOO_FAIL_IF_QUIESCING);
                
                try
                {
                    // First message: BROWSE_FIRST - establishes cursor at start of queue
                    var gmo = new MQGetMessageOptions
                    {
                        Options = MQC.MQGMO_FAIL_IF_QUIESCING | MQC.MQGMO_BROWSE_FIRST
                    };

                    var msg = new MQMessage();
                    // An empty queue throws NO_MSG_AVAILABLE here, so the result is an empty list,
                    // not an error. At least one message is read even when maxMessages is zero or
                    // negative.
                    queue.Get(msg, gmo);
                    messageList.Add(CreateMessageInfo(msg, messageList.Count + 1));

                    // Subsequent messages: BROWSE_NEXT - moves cursor forward
                    var gmoNext = new MQGetMessageOptions
                    {
                        Options = MQC.MQGMO_FAIL_IF_QUIESCING | MQC.MQGMO_BROWSE_NEXT
                    };

                    // The count includes the first message, so maxMessages = 5 means one
                    // BROWSE_FIRST get plus four BROWSE_NEXT gets.
                    while (messageList.Count < maxMessages)
                    {
                        ct.ThrowIfCancellationRequested();

                        msg = new MQMessage();
                        queue.Get(msg, gmoNext);
                        messageList.Add(CreateMessageInfo(msg, messageList.Count + 1));
                    }
                }
                catch (MQException mqEx) when (mqEx.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                {
                    // Normal end-of-queue signal - not an error
                    _logger.LogDebug("Reached end of queue {QueueName} after browsing {Count} messages", 
                        queueName, messageList.Count);
                }
                catch (MQException mqEx) when (mqEx.ReasonCode == MQC.MQRC_GET_INHIBITED)
                {
                    // Queue is disabled for GET operations - cannot browse
                    throw new Exception($"Queue '{queueName}' has Get inhibited");
                }
                finally
                {
                    // A failure while closing is swallowed so that it cannot hide the result or
                    // the exception from the browse.
                    try { queue.Close(); } catch { }
                }

                var elapsed = DateTime.UtcNow - startTime;
                _logger.LogInformation("Browsed {Count} messages from {QueueName} in {Sec:F2}s",
                    messageList.Count, queueName, elapsed.TotalSeconds);

                return messageList;
            }
            catch (MQException mqEx)
            {
                // Log technical error for support team with root cause and resolution
                LogError("Browse Messages", queueName, mqEx);
                
                // The original MQException is kept as the inner exception. The GET_INHIBITED
                // exception thrown above is not an MQException, so it passes this handler without
                // being logged.
                throw new Exception($"Failed to browse messages from queue '{queueName}': {mqEx.Message} (Reason {mqEx.ReasonCode})", mqEx);
            }
        }, ct);

        return messages;
    }

    /// <summary>
    /// Purge all messages from a queue (optimized get-and-discard approach matching IBM MQ legacy behavior)
    /// </summary>
    public async Task<int> PurgeQueueAsync(
        MQQueueManager qm,
        string queueName,
        CancellationToken ct)
    {
        _logger.LogDebug("Purging queue: {QueueName}", queueName);

        var purgedCount = await Task.Run(() =>
        {
            int count = 0;
            var startTime = DateTime.UtcNow;

            try
            {
                // The queue is opened with its default input sharing, so the purge can fail if
                // another application holds the queue open exclusively.
                var queue = qm.AccessQueue(queueName, MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_FAIL_IF_QUIESCING);
                
                try
                {
                    // ACCEPT_TRUNCATED_MSG lets the get remove a message larger than the empty
                    // MQMessage buffer instead of failing on it; the body is discarded anyway.
                    var gmo = new MQGetMessageOptions
                    {
                        Options = MQC.MQGMO_FAIL_IF_QUIESCING | MQC.MQGMO_ACCEPT_TRUNCATED_MSG
                    };

                    // Get and discard all messages, accepting truncated messages (matching legacy implementation)
                    while (true)
                    {
                        ct.ThrowIfCancellationRequested();

                        var msg = new MQMessage();
                        queue.Get(msg, gmo);
                        // Each successful get removes one message, so count equals the number of
                        // messages destroyed. After a cancellation those removals remain, and the
                        // count is not returned.
                        count++;
                    }
                }
                catch (MQException mqEx) when (mqEx.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                {
                    // Normal end-of-queue signal - queue is now empty
                    _logger.LogDebug("Queue {QueueName} is now empty after purging {Count} messages", 
                        queueName, count);
                }
                catch (MQException mqEx) when (mqEx.ReasonCode == MQC.MQRC_GET_INHIBITED)
                {
                    // Queue is disabled for GET operations
                    throw new Exception($"Queue '{queueName}' has Get inhibited (purged {count} messages before stopping)");
                }
                finally
                {
                    try { queue.Close(); } catch { }
                }

                var elapsed = DateTime.UtcNow - startTime;
                _logger.LogInformation("Purged {Count} messages from {QueueName} in {Sec:F2}s",
                    count, queueName, elapsed.TotalSeconds);

                return count;
            }
            catch (MQException mqEx)
            {
                // Log technical error for support team with root cause and resolution
                LogError("Purge Queue", queueName, mqEx);
                
                throw new Exception($"Failed to purge queue '{queueName}': {mqEx.Message} (Reason {mqEx.ReasonCode})", mqEx);
            }
        }, ct);

        return purgedCount;
    }

    /// <summary>
    /// Delete specific messages by message IDs
    /// </summary>
    public async Task<int> DeleteMessagesAsync(
        MQQueueManager qm,
        string queueName,
        List<string> messageIdHexStrings,
        CancellationToken ct)
    {
        _logger.LogDebug("Deleting {Count} message(s) from queue '{QueueName}'", 
            messageIdHexStrings.Count, queueName);

        int deletedCount = 0;
        MQQueue? queue = null;

        try
        {
            var openOptions = MQC.MQOO_INPUT_SHARED | MQC.MQOO_FAIL_IF_QUIESCING;

            // A single shared-input handle is used for every ID, so each delete costs one get and
            // no extra open.
            queue = await Task.Run(() => qm.AccessQueue(queueName, openOptions), ct);

            foreach (var hexString in messageIdHexStrings)
            {
                ct.ThrowIfCancellationRequested();

                try
                {
                    // A malformed hex ID throws here and is caught by the general handler below,
                    // so it is logged and skipped without stopping the remaining IDs.
                    var messageId = HexStringToByteArray(hexString);

                    var mqMsg = new MQMessage
                    {
                        MessageId = messageId
                    };

                    var mqGetOpts = new MQGetMessageOptions
                    {
                        Options = MQC.MQGMO_FAIL_IF_QUIESCING | MQC.MQGMO_ACCEPT_TRUNCATED_MSG,
                        MatchOptions = MQC.MQMO_MATCH_MSG_ID  // Match on MessageId
                    };

                    // The get by MessageId removes the first matching message. A duplicate ID in
                    // the list therefore removes a second message with the same ID, or logs it as
                    // not found.
                    await Task.Run(() => queue.Get(mqMsg, mqGetOpts), ct);
                    deletedCount++;

                    _logger.LogDebug("Deleted message with ID '{MessageId}'", hexString);
                }
                catch (MQException mqEx) when (mqEx.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                {
                    _logger.LogWarning("Message with ID '{MessageId}' not found", hexString);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to delete message with ID '{MessageId}'", hexString);
                }
            }
        }
        finally
        {
            // No exception is caught outside the loop, so a failed open or a cancellation reaches
            // the caller after the handle has been closed.
            queue?.Close();
        }

        _logger.LogInformation("Deleted {DeletedCount} of {TotalCount} message(s) from queue '{QueueName}'", 
            deletedCount, messageIdHexStrings.Count, queueName);

        return deletedCount;
    }

    /// <summary>
    /// Post message to queue
    /// </summary>
    public async Task PostMessageAsync(
        MQQueueManager qm,
        string queueName,
        string messageBody,
        string encoding,
        bool forcePersistence,
        CancellationToken ct)
    {
        if (string.IsNullOrEmpty(messageBody))
        {
            throw new ArgumentException("Message body cannot be null or empty", nameof(messageBody));
        }

        if (string.IsNullOrWhiteSpace(queueName))
        {
            throw new ArgumentException("Queue name cannot be null or empty", nameof(queueName));
        }

        _logger.LogDebug("Posting message to queue '{QueueName}' with encoding '{Encoding}'", queueName, encoding);

        MQQueue? queue = null;

        try
        {
            byte[] bodyBytes;
            try
            {
                // The body arrives as base64, so binary or non-UTF-8 payloads survive transport
                // before they are decoded with the requested encoding.
                bodyBytes = Convert.FromBase64String(messageBody);
            }
            catch (FormatException ex)
            {
                throw new ArgumentException("Invalid base64 payload for message body.", nameof(messageBody), ex);
            }

            var encodedBody = ConvertEncoding(bodyBytes, encoding);
            // Base64 that decodes to only whitespace is also rejected, not just an empty string.
            if (string.IsNullOrWhiteSpace(encodedBody))
            {
                throw new ArgumentException("Invalid Input. Message body should not be empty");
            }

            var openOptions = MQC.MQOO_OUTPUT | MQC.MQOO_FAIL_IF_QUIESCING;
            queue = await Task.Run(() => qm.AccessQueue(queueName, openOptions), ct);

            var mqMsg = new MQMessage();
            // WriteString converts the text with the message's CCSID, so the source encoding given
            // above affects only how the bytes are decoded.
            mqMsg.WriteString(encodedBody);
            // Match .NET Framework format and persistence behavior to preserve application visibility.
            mqMsg.Format = MQC.MQFMT_STRING;
            // When forcePersistence is false, the message is explicitly non-persistent rather than
            // taking the queue's default.
            mqMsg.Persistence = forcePersistence
                ? MQC.MQPER_PERSISTENT
                : MQC.MQPER_NOT_PERSISTENT;

            var mqPutOpts = new MQPutMessageOptions();
            await Task.Run(() => queue.Put(mqMsg, mqPutOpts), ct);

            _logger.LogInformation("Successfully posted message to queue '{QueueName}'", queueName);
        }
        finally
        {
            queue?.Close();
        }
    }

    /// <summary>
    /// Get message content by message ID (sequential browse approach matching IBM MQ legacy behavior)
    /// </summary>
    public async Task<Dictionary<string, byte[]>> GetMessageContentAsync(
        MQQueueManager qm,
        string queueName,
        List<string> messageIdHexStrings,
        CancellationToken ct)
    {
        _logger.LogDebug("Getting content for {Count} message(s) from queue '{QueueName}'", 
            messageIdHexStrings.Count, queueName);

        var result = new Dictionary<string, byte[]>();
        MQQueue? queue = null;

        try
        {
            // BROWSE-only open matches the legacy implementation and prevents accidental removal.
            var openOptions = MQC.MQOO_BROWSE | MQC.MQOO_FAIL_IF_QUIESCING;

            queue = await Task.Run(() => qm.AccessQueue(queueName, openOptions), ct);

            // Create lookup set of target message IDs (as byte arrays)
            var targetIds = new HashSet<byte[]>(
                messageIdHexStrings.Select(HexStringToByteArray),
                new ByteArrayComparer());
            
            // Create map for faster lookup and preserving original hex strings
            var idToHexMap = messageIdHexStrings
                .GroupBy(hex => HexStringToByteArray(hex), new ByteArrayComparer())
                .ToDictionary(
                    g => g.Key, 
                    g => g.First(), 
                    new ByteArrayComparer());

            // Sequential browse approach (IBM MQ standard pattern)
            // First message: BROWSE_FIRST - establishes cursor at start of queue
            var mqGetOpts = new MQGetMessageOptions
            {
                Options = MQC.MQGMO_FAIL_IF_QUIESCING | MQC.MQGMO_BROWSE_FIRST
            };

            int messagesRead = 0;
            bool isFirstMessage = true;

            // Browse loop: continues until all target messages found or queue exhausted
            while (targetIds.Count > 0)
            {
                ct.ThrowIfCancellationRequested();

                try
                {
                    var mqMsg = new MQMessage();
                    await Task.Run(() => queue.Get(mqMsg, mqGetOpts), ct);
                    messagesRead++;

                    // Check if this message matches any target
                    var actualMessageId = mqMsg.MessageId;
                    if (targetIds.Contains(actualMessageId))
                    {
                        var data = new byte[mqMsg.DataLength];
                        // ReadFully copies the whole body. This is safe because the browse does
                        // not accept truncation, so an oversized message throws rather than
                        // returning partial data.
                        mqMsg.ReadFully(ref data);
                        
                        var matchedHexId = idToHexMap[actualMessageId];
                        result.Add(matchedHexId, data);
                        targetIds.Remove(actualMessageId);
                        
                        _logger.LogDebug("Retrieved content for message ID '{MessageId}'", matchedHexId);
                    }

                    // Switch from BROWSE_FIRST to BROWSE_NEXT after first iteration
                    if (isFirstMessage)
                    {
                        // The switch happens only after the first get succeeds, so a failure on
                        // the first message never changes the cursor mode.
                        mqGetOpts.Options = MQC.MQGMO_FAIL_IF_QUIESCING | MQC.MQGMO_BROWSE_NEXT;
                        isFirstMessage = false;
                    }
                }
                catch (MQException mqEx) when (mqEx.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                {
                    // Reached end of queue without finding all messages
                    foreach (var notFoundId in targetIds)
                    {
                        var hexId = idToHexMap[notFoundId];
                        _logger.LogWarning("Message with ID '{MessageId}' not found after browsing {Count} messages", 
                            hexId, messagesRead);
                    }
                    break;
                }
            }

            _logger.LogInformation("Retrieved content for {Count} of {TotalCount} message(s)", 
                result.Count, messageIdHexStrings.Count);
        }
        catch (Exception ex)
        {
            // All failures, including cancellation, are logged and passed on to the caller.
            _logger.LogError(ex, "Error during sequential browse of queue '{QueueName}'", queueName);
            throw;
        }
        finally
        {
            queue?.Close();
        }

        return result;
    }

    /// <summary>
    /// Helper: Create MessageInfo from MQMessage
    /// </summary>
    private MessageInfo CreateMessageInfo(MQMessage message, int sequenceNumber)
    {
        try
        {
            return new MessageInfo
            {
                SequenceNumber = sequenceNumber,
                MessageId = BitConverter.ToString(message.MQMD.MsgId.ToArray()).Replace("-", ""),
                CorrelationId = BitConverter.ToString(message.MQMD.CorrelId.ToArray()).Replace("-", ""),
                PutDateTime = DateTime.SpecifyKind(message.PutDateTime, DateTimeKind.Utc),
                Format = message.Format?.Trim(),
                Priority = message.Priority,
                Persistence = message.Persistence,
                MessageLength = message.MessageLength,
                Expiry = message.Expiry,
                ReplyToQueueName = message.ReplyToQueueName?.Trim(),
                ReplyToQueueManagerName = message.ReplyToQueueManagerName?.Trim(),
                ApplicationIdData = message.ApplicationIdData?.Trim(),
                PutApplicationType = message.PutApplicationType,
                PutApplicationName = message.PutApplicationName?.Trim()
            };
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error extracting message properties for message {Seq}", sequenceNumber);
            
            // Return minimal message info on error
            return new MessageInfo
            {
                SequenceNumber = sequenceNumber,
                MessageId = "ERROR",
                CorrelationId = "ERROR",
                PutDateTime = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc)
            };
        }
    }

    /// <summary>
    /// Helper: Log MQ error with context
    /// </summary>
    private void LogError(string operation, string queueName, MQException mqEx)
    {
        _logger.LogError("╔═══ ERROR: {Operation} Failed ({Reason}) ═══", operation, mqEx.ReasonCode);
        _logger.LogError("║ Queue: {QueueName}", queueName);
        _logger.LogError("║ MQ Error: {Message}", mqEx.Message);
        _logger.LogError("║ WHY: {Details}", MQErrorHelper.GetErrorDetails(mqEx.ReasonCode));
        _logger.LogError("╚═══════════════════════════════════════════");
    }

    /// <summary>
    /// Helper: Convert hex string to byte array (handles URL-encoded input from browser)
    /// </summary>
    private static byte[] HexStringToByteArray(string hex)
    {
        // First, decode any URL encoding that might have been applied by the browser
        // This handles cases where the hex string has been encoded (e.g., %20 instead of space)
        hex = WebUtility.UrlDecode(hex) ?? hex;

        // Remove any spaces or dashes that might be present
        hex = hex.Replace(" ", "").Replace("-", "");

        // An odd length cannot split into byte pairs. Non-hex characters throw FormatException
        // from Convert.ToByte below.
        if (hex.Length % 2 != 0)
        {
            throw new ArgumentException($"Invalid hex string length: {hex.Length}");
        }

        var bytes = new byte[hex.Length / 2];
        for (int i = 0; i < hex.Length; i += 2)
        {
            bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        }

        return bytes;
    }

    /// <summary>
    /// Helper: Convert byte array to string using specified encoding
    /// Handles standard encoding names: utf-8, utf-16, iso-8859-1, windows-1252, etc.
    /// </summary>
    private static string ConvertEncoding(byte[] bytes, string encoding)
    {
        // Default to UTF-8 if invalid/empty encoding
        var finalEncoding = string.IsNullOrWhiteSpace(encoding) ? "utf-8" : encoding;

        try
        {
            var dotNetEncoding = Encoding.GetEncoding(finalEncoding);
            return dotNetEncoding.GetString(bytes);
        }
        catch (ArgumentException ex)
        {
            throw new ArgumentException(
                $"Invalid encoding name '{finalEncoding}'. " +
                "Supported encodings include: utf-8, utf-16, iso-8859-1, windows-1252, etc.",
                nameof(encoding),
                ex);
        }
    }

    /// <summary>
    /// Helper: Compare two byte arrays for equality (for message ID comparison)
    /// </summary>
    private class ByteArrayComparer : IEqualityComparer<byte[]>
    {
        public bool Equals(byte[]? x, byte[]? y)
        {
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;
            if (x.Length != y.Length)
                return false;

            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                    return false;
            }

            return true;
        }

        public int GetHashCode(byte[] obj)
        {
            if (obj == null || obj.Length == 0)
                return 0;

            // For arrays longer than 16 bytes, sample every fourth byte
            int hash = 17;
            // Sampling only every fourth byte of long IDs can produce collisions, but Equals still
            // compares every byte, so matching stays exact.
            int sampleInterval = obj.Length > 16 ? 4 : 1;

            for (int i = 0; i < obj.Length; i += sampleInterval)
            {
                hash = hash * 31 + obj[i];
            }

            return hash;
        }
    }
}
