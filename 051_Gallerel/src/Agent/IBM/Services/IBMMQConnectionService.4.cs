using IBM.WMQ;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Settings;
using System.Collections.Concurrent;

namespace Gallerel.Agent.IBM.Services;

/// <summary>
/// Service for managing IBM MQ connections and operations using PCF (Programmable Command Format).
/// Handles connection pooling, queue discovery, and channel status monitoring.
/// </summary>
public partial class IBMMQConnectionService : IDisposable
{
    /// <summary>
    /// Deletes messages from a queue by message ID (hexadecimal strings).
    /// Retrieves and discards each specified message using GetMessageOptions.Get.
    /// </summary>
    /// <param name="qm">Connected MQQueueManager.</param>
    /// <param name="queueName">Name of the queue.</param>
    /// <param name="messageIdHexStrings">List of message IDs in hexadecimal format.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Number of messages successfully deleted.</returns>
    /// <exception cref="MQException">Thrown when MQ operation fails.</exception>
    public async Task<int> DeleteMessagesAsync(
        MQQueueManager qm,
        string queueName,
        List<string> messageIdHexStrings,
        CancellationToken cancellationToken)
    {
        _logger.LogDebug("Deleting {Count} message(s) from queue '{QueueName}'",
            messageIdHexStrings.Count, queueName);

        int deletedCount = 0;
        MQQueue? queue = null;

        try
        {
            // Shared input lets other applications keep reading the queue while these messages are
            // removed.
            int openOptions = MQC.MQOO_INPUT_SHARED |
                             MQC.MQOO_FAIL_IF_QUIESCING;

            // Task.Run keeps the blocking MQ call off the caller's thread. The token only stops
            // the call from starting; it does not interrupt a call already running.
            queue = await Task.Run(() =>
                qm.AccessQueue(queueName, openOptions), cancellationToken);

            foreach (var hexString in messageIdHexStrings)
            {
                // Cancellation ends the whole method with an exception, and the finally block
                // still closes the queue. Messages deleted before that stay deleted.
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    // Convert hex string to byte array
                    byte[] messageId = HexStringToByteArray(hexString);

                    // Prepare message for retrieval
                    var mqMsg = new MQMessage();
                    // With MQMO_MATCH_MSG_ID below, the Get takes only the message with exactly
                    // these bytes as its ID. No wait option is set, so a missing ID fails at once
                    // with MQRC_NO_MSG_AVAILABLE.
                    mqMsg.MessageId = messageId;

                    // Get and discard message (removes from queue)
                    var mqGetOpts = new MQGetMessageOptions
                    {
                        Options = MQC.MQGMO_ACCEPT_TRUNCATED_MSG |
                                 MQC.MQGMO_FAIL_IF_QUIESCING,
                        MatchOptions = MQC.MQMO_MATCH_MSG_ID
                    };

                    await Task.Run(() => queue.Get(mqMsg, mqGetOpts), cancellationToken);
                    // Counted only after Get returns, so a message that was not found or failed is
                    // not counted.
                    deletedCount++;

                    _logger.LogDebug("Deleted message with ID '{MessageId}' from queue '{QueueName}'",
                        hexString, queueName);
                }
                catch (MQException mqEx) when (mqEx.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                {
                    _logger.LogWarning("Message with ID '{MessageId}' not found (already consumed)",
                        hexString);
                    // Continue with others
                }
                catch (Exception ex)
                {
                    // Bad hex input lands here as well, through ArgumentException or
                    // FormatException from the conversion, and the remaining IDs are still tried.
                    _logger.LogError(ex, "Failed to delete message with ID '{MessageId}' from queue '{QueueName}'",
                        hexString, queueName);
                    // Continue with others
                }
            }
        }
        finally
        {
            queue?.Close();
        }

        _logger.LogInformation("Deleted {DeletedCount} of {TotalCount} message(s) from queue '{QueueName}'",
            deletedCount, messageIdHexStrings.Count, queueName);

        return deletedCount;
    }

    /// <summary>
    /// Posts a message to a queue. The body is supplied as base64; use <paramref name="encoding"/> to choose the character set.
    /// </summary>
    /// <param name="qm">Connected MQQueueManager.</param>
    /// <param name="queueName">Name of the queue to post message to.</param>
    /// <param name="messageBody">Message body content as base64 string.</param>
    /// <param name="encoding">Character encoding for the provided base64 payload (e.g., utf-8, iso-8859-1, windows-1252). No wild-carding or auto detection is performed. Hex won't work.</param>
    /// <param name="forcePersistence">When true, sets message persistence to persistent regardless of queue persistence setting.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Task representing the async operation.</returns>
    /// <exception cref="MQException">Thrown when MQ operation fails.</exception>
    public async Task PostMessageAsync(
        MQQueueManager qm,
        string queueName,
        string messageBody,
        string encoding,
        bool forcePersistence,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(messageBody))
        {
            throw new ArgumentException("Message body cannot be null or empty", nameof(messageBody));
        }

        if (string.IsNullOrWhiteSpace(queueName))
        {
            throw new ArgumentException("Queue name cannot be null or empty", nameof(queueName));
        }

        _logger.LogDebug("Posting message to queue '{QueueName}' with encoding '{Encoding}', persistence: {Persistence}",
            queueName, encoding, forcePersistence);

        MQQueue? queue = null;

        try
        {
            byte[] decoded;
            try
            {
                decoded = Convert.FromBase64String(messageBody);
            }
            catch (FormatException ex)
            {
                throw new ArgumentException("Invalid base64 payload for message body.", nameof(messageBody), ex);
            }

            // The body is sent as text: the bytes become a string here, and WriteString writes
            // that string using the message's character set. The bytes put on the queue can
            // therefore differ from the decoded bytes.
            var encodedBody = ConvertEncoding(decoded, encoding);

            // Catches bodies that decode to whitespace only, for example base64 "ICA=", which is
            // two spaces. This happens before the queue is opened.
            if (string.IsNullOrWhiteSpace(encodedBody))
            {
                throw new ArgumentException("Invalid Input. Message body should not be empty");
            }

            int openOptions = MQC.MQOO_OUTPUT |
                             MQC.MQOO_FAIL_IF_QUIESCING;

            queue = await Task.Run(() =>
                qm.AccessQueue(queueName, openOptions), cancellationToken);

            var mqMsg = new MQMessage();
            mqMsg.WriteString(encodedBody);

            // Write message body using MQSTR format (8-byte padded string)
            mqMsg.Format = "MQSTR   ";

            // Set persistence based on parameter
            mqMsg.Persistence = forcePersistence ? MQC.MQPER_PERSISTENT : MQC.MQPER_NOT_PERSISTENT;

            // When forcePersistence is false the message is set explicitly to non-persistent, not
            // to the queue's default persistence.
            var mqPutOpts = new MQPutMessageOptions();
            await Task.Run(() => queue.Put(mqMsg, mqPutOpts), cancellationToken);

            _logger.LogInformation("Successfully posted message to queue '{QueueName}'", queueName);
        }
        finally
        {
            queue?.Close();
        }
    }

    /// <summary>
    /// Gets the content (body) of messages by their IDs. Returns a dictionary mapping message ID hex string to message body bytes.
    /// Messages that are not found are omitted from the result.
    /// </summary>
    /// <param name="qm">Connected MQQueueManager.</param>
    /// <param name="queueName">Name of the queue.</param>
    /// <param name="messageIdHexStrings">List of message IDs in hexadecimal format.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Dictionary mapping message ID hex strings to message content bytes.</returns>
    /// <exception cref="MQException">Thrown when MQ operation fails.</exception>
    public async Task<Dictionary<string, byte[]>> GetMessageContentAsync(
        MQQueueManager qm,
        string queueName,
        List<string> messageIdHexStrings,
        CancellationToken cancellationToken)
    {
        _logger.LogDebug("Getting content for {Count} message(s) from queue '{QueueName}'",
            messageIdHexStrings.Count, queueName);

        // Store content as byte arrays for each message ID
        var result = new Dictionary<string, byte[]>();
        MQQueue? queue = null;

        try
        {
            int openOptions = MQC.MQOO_BROWSE |
                             MQC.MQOO_FAIL_IF_QUIESCING;

            queue = await Task.Run(() =>
                qm.AccessQueue(queueName, openOptions), cancellationToken);

            // Convert hex strings to byte arrays for comparison and create lookup for conversion
            // Uses a comparer whose hash samples bytes for long IDs
            var targetIds = new HashSet<byte[]>(
                messageIdHexStrings.Select(HexStringToByteArray),
                new ByteArrayComparer());

            // Create mapping from ID to hex string for efficient lookup
            var idToHexMap = messageIdHexStrings
                .GroupBy(hex => HexStringToByteArray(hex), new ByteArrayComparer())
                .ToDictionary(g => g.Key, g => g.First(), new ByteArrayComparer());

            // Use MQGMO_BROWSE_FIRST for first message, then MQGMO_BROWSE_NEXT for subsequent messages
            var mqGetOpts = new MQGetMessageOptions
            {
                Options = MQC.MQGMO_FAIL_IF_QUIESCING |
                         MQC.MQGMO_BROWSE_FIRST
            };

            int messagesRead = 0;
            // An empty ID list skips the loop, so no Get is issued and the result is empty.
            // Otherwise the loop runs until every target is found or the end of the queue is
            // reached.
            bool isFirstMessage = true;

            // Sequential browse from first to last message without moving context
            while (targetIds.Count > 0)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    var mqMsg = new MQMessage();

                    // Get next message in browse order
                    await Task.Run(() => queue.Get(mqMsg, mqGetOpts), cancellationToken);
                    messagesRead++;

                    byte[] currentMessageId = mqMsg.MessageId;

                    // Check if this message is one of our targets
                    if (targetIds.Contains(currentMessageId))
                    {
                        // Read message data
                        byte[] messageContent = new byte[mqMsg.DataLength];
                        // The buffer is sized to DataLength, so the whole body is read.
                        mqMsg.ReadFully(ref messageContent);

                        // Convert ID back to hex string using O(1) lookup
                        string hexId = idToHexMap[currentMessageId];

                        result.Add(hexId, messageContent);
                        targetIds.Remove(currentMessageId);  // Stop scanning when all found

                        _logger.LogDebug("Retrieved content for message ID '{MessageId}' (at position {Position})",
                            hexId, messagesRead);
                    }

                    // Switch to BROWSE_NEXT for all subsequent messages after first Get
                    if (isFirstMessage)
                    {
                        // Browsing leaves the messages on the queue. The cursor belongs to this
                        // queue handle, so every call starts again from the first message.
                        mqGetOpts.Options = MQC.MQGMO_FAIL_IF_QUIESCING |
                                           MQC.MQGMO_BROWSE_NEXT;
                        isFirstMessage = false;
                    }
                }
                catch (MQException mqEx) when (mqEx.ReasonCode == MQC.MQRC_NO_MSG_AVAILABLE)
                {
                    // Reached end of queue but some messages not found - log a warning for each
                    foreach (var missingId in targetIds)
                    {
                        string hexId = idToHexMap[missingId];
                        _logger.LogWarning("Message with ID '{MessageId}' not found in queue after browsing {Count} messages",
                            hexId, messagesRead);
                    }

                    break;  // Stop scanning
                }
            }

            _logger.LogInformation("Retrieved content for {Count} of {TotalCount} message(s) by browsing {MessagesRead} messages",
                result.Count, messageIdHexStrings.Count, messagesRead);
        }
        catch (Exception ex)
        {
            // Any failure ends the browse and reaches the caller after it is logged. This includes
            // cancellation and a bad hex string.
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
    /// Converts a hexadecimal string to a byte array.
    /// Supports URL-encoded strings (e.g., '+' or '%20' -> space) and spaces.
    /// </summary>
    private static byte[] HexStringToByteArray(string hex)
    {
        // URL-decode to handle '+' (space) and '%' sequences first
        hex = System.Net.WebUtility.UrlDecode(hex) ?? hex;

        // Remove any spaces or dashes that might be present
        hex = hex.Replace(" ", "").Replace("-", "");

        // Checked after URL-decoding and removing spaces and dashes. For example, "0A-0B 0C"
        // becomes "0A0B0C" and yields { 0x0A, 0x0B, 0x0C }. A non-hex character makes
        // Convert.ToByte throw FormatException.
        if (hex.Length % 2 != 0)
        {
            throw new ArgumentException($"Invalid hex string length: {hex.Length}");
        }

        byte[] bytes = new byte[hex.Length / 2];
        for (int i = 0; i < hex.Length; i += 2)
        {
            bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        }

        return bytes;
    }

    /// <summary>
    /// Converts byte array to hexadecimal string.
    /// </summary>
    private static string ByteArrayToHexString(byte[] bytes)
    {
        // Produces uppercase hex with no separators, for example { 0x0A, 0xFF } gives "0AFF".
        return BitConverter.ToString(bytes).Replace("-", "");
    }

    /// <summary>
    /// Converts raw byte[] using the specified character encoding.
    /// </summary>
    private static string ConvertEncoding(byte[] bytes, string encoding)
    {
        // A null or blank name falls back to utf-8.
        var encodingName = string.IsNullOrWhiteSpace(encoding) ? "utf-8" : encoding;

        try
        {
            // Names outside the built-in set, such as windows-1252, resolve only if a code pages
            // provider has been registered. Otherwise this throws and ends up in the catch below.
            // Bytes that are invalid for the chosen charset are replaced rather than rejected.
            var encodingObj = System.Text.Encoding.GetEncoding(encodingName);
            return encodingObj.GetString(bytes);
        }
        catch (ArgumentException ex)
        {
            // Invalid encoding name provided
            throw new ArgumentException($"Invalid encoding name '{encodingName}'. " +
                $"Supported encodings include: utf-8, utf-16, iso-8859-1, windows-1252, etc. " +
                $"See https://learn.microsoft.com/en-us/dotnet/api/system.text.encoding for full list.",
                nameof(encoding), ex);
        }
    }

    /// <summary>
    /// Byte array comparer whose hash samples bytes for long arrays.
    /// </summary>
    private class ByteArrayComparer : IEqualityComparer<byte[]>
    {
        /// <summary>
        /// Compares two byte arrays. Checks length first, then compares every byte.
        /// </summary>
        public bool Equals(byte[]? x, byte[]? y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            if (x.Length != y.Length)
            {
                return false;
            }

            for (int i = 0; i < x.Length; i++)
            {
                if (x[i] != y[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Computes hash using strided sampling for long byte arrays.
        /// </summary>
        public int GetHashCode(byte[] obj)
        {
            if (obj == null || obj.Length == 0)
            {
                // Null and empty arrays both hash to 0. Equals still keeps them apart, because an
                // empty array and null are not equal.
                return 0;
            }

            unchecked
            {
                // Seed 17 with multiplier 31 inside unchecked, so long inputs wrap around instead
                // of throwing OverflowException.
                int hash = 17;

                // Sample bytes for long arrays to avoid full array traversal
                int step = obj.Length > 16 ? 4 : 1;
                for (int i = 0; i < obj.Length; i += step)
                {
                    // For arrays over 16 bytes only every 4th byte enters the hash. A 24-byte MQ
                    // message ID contributes the bytes at indices 0, 4, 8, 12, 16 and 20, so IDs
                    // that differ only in the other bytes share a bucket. Equals still compares
                    // every byte, so lookups stay exact.
                    hash = hash * 31 + obj[i];
                }

                return hash;
            }
        }
    }

    /// <summary>
    /// Clears a specific connection from the cache and disconnects it.
    /// Used for error recovery when connections need to be reset.
    /// </summary>
    /// <param name="key">Connection key to clear.</param>
    public void ClearConnection(QmConnectionKey key)
    {
        // The entry is removed before it is disconnected, so no other caller can pick up a
        // connection that is being closed.
        if (_connections.TryRemove(key, out var lazyQm))
        {
            try
            {
                // IsValueCreated is checked first so that clearing never opens a connection only
                // to close it.
                if (lazyQm.IsValueCreated && lazyQm.Value.IsConnected)
                {
                    lazyQm.Value.Disconnect();
                }

                _logger.LogDebug("Cleared connection cache for: {Key}", key);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error disconnecting connection '{Key}' during cache clear", key);
            }
        }
        else
        {
            _logger.LogDebug("No cached connection found for: {Key}", key);
        }
    }

    /// <summary>
    /// Clears a specific connection from the cache using individual parameters.
    /// Used as fallback when connection key hash may have changed.
    /// </summary>
    /// <param name="server">MQ server.</param>
    /// <param name="port">Port number.</param>
    /// <param name="manager">Queue manager name.</param>
    /// <param name="channel">Channel name (optional, used if provided).</param>
    /// <param name="sslPeer">SSL peer name (optional).</param>
    /// <param name="certLabel">Certificate label (optional).</param>
    public void ClearConnection(string server, int port, string manager,
        string? channel = null, string? sslPeer = null, string? certLabel = null)
    {
        // With no channel given, every cached key for this server, port and manager is removed,
        // whatever its channel and TLS settings. Server and manager are compared case-sensitively.
        int cleared = 0;

        if (channel != null)
        {
            var key = new QmConnectionKey(server, port, manager, channel, sslPeer, certLabel);
            if (_connections.TryRemove(key, out var lazyQm))
            {
                try
                {
                    if (lazyQm.IsValueCreated && lazyQm.Value.IsConnected)
                    {
                        lazyQm.Value.Disconnect();
                    }
                    cleared++;
                    _logger.LogDebug("Cleared connection cache for: {Key}", key);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error disconnecting connection '{Key}' during cache clear", key);
                }
            }

            if (cleared == 0)
            {
                _logger.LogDebug("No cached connections found for: {Key}", key);
            }
        }
        else
        {
            // Find all connections matching server:port:manager
            var keysToClear = _connections.Keys
                .Where(k => k.Server == server && k.Port == port && k.Manager == manager)
                .ToList();

            // The keys are a snapshot. A key removed by another thread in the meantime fails
            // TryRemove and is not counted.
            foreach (var key in keysToClear)
            {
                if (_connections.TryRemove(key, out var lazyQm))
                {
                    try
                    {
                        if (lazyQm.IsValueCreated && lazyQm.Value.IsConnected)
                        {
                            lazyQm.Value.Disconnect();
                        }
                        cleared++;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Error disconnecting connection '{Key}' during cache clear", key);
                    }
                }
            }

            if (cleared > 0)
            {
                _logger.LogDebug("Cleared {Count} connection(s) for {Server}:{Port}:{Manager}",
                    cleared, server, port, manager);
            }
            else
            {
                _logger.LogDebug("No cached connections found for {Server}:{Port}:{Manager}",
                    server, port, manager);
            }
        }
    }

    /// <summary>
    /// Computes a stable hash of queue manager configuration for connection key matching.
    /// Used to detect configuration changes that affect connection cache validity.
    /// </summary>
    /// <param name="config">Queue manager configuration.</param>
    /// <returns>SHA256 hash as hex string.</returns>
    public static string ComputeConfigurationHash(QueueManager config)
    {
        // Hash security-relevant configuration properties that affect connection behavior
        var configString = System.Text.Json.JsonSerializer.Serialize(new
        {
            config.Server,
            config.Port,
            config.Manager,
            config.Channel,
            config.UseSSL,
            config.SSLCipherSpec,
            config.SSLKeyRepository,
            config.SSLPeerNameProperty,
            config.SSLCertificateLabel,
            config.AuthenticationEnabled,
            config.Username,
            config.Password,
            config.PollTimeout
        });

        // Password and PollTimeout are included, so changing either gives a new hash.
        // Serialization follows the fixed property order above, so equal settings always give the
        // same hash. Adding a property changes the hash of every configuration.
        var hashBytes = System.Security.Cryptography.SHA256.HashData(
            System.Text.Encoding.UTF8.GetBytes(configString));
        // 32 SHA-256 bytes, which gives 64 uppercase hex characters.
        return Convert.ToHexString(hashBytes);
    }

    /// <summary>
    /// Disposes the IBM MQ connection service and cleans up resources.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Protected dispose method for proper cleanup pattern.
    /// Disconnects all connections and clears the connection cache.
    /// </summary>
    /// <param name="disposing">True if called from Dispose(), false if called from finalizer.</param>
    protected virtual void Dispose(bool disposing)
    {
        // Repeated Dispose calls do nothing after the first.
        if (_disposed) return;

        // The finalizer path leaves the connections alone, because managed objects may already be
        // finalized.
        if (disposing)
        {
            // The count is taken before Clear so the closing log can report it.
            int connectionCount = _connections.Count;
            if (connectionCount > 0)
            {
                _logger.LogDebug("Disposing {Count} IBM MQ connections", connectionCount);

                foreach (var lazyQm in _connections.Values)
                {
                    try
                    {
                        if (lazyQm.IsValueCreated && lazyQm.Value.IsConnected)
                        {
                            lazyQm.Value.Disconnect();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Error disconnecting QM during disposal");
                    }
                }

                _connections.Clear();
                _logger.LogInformation("Disposed all IBM MQ connections ({Count} total)", connectionCount);
            }
        }

        _disposed = true;
    }

    #region Wildcard-Based Ambiguity Resolution

    /// <summary>
    /// Minimal trie node for wildcard pattern building.
    /// </summary>
    private sealed class TrieNode
    {
        public int Count;
        public bool Terminal;
        public readonly Dictionary<char, TrieNode> Children = new();
    }

    private static void CollectWildcardPatterns(
        TrieNode node,
        int depth,
        TrieNode? parent,
        ref (int minPrefixLength, int targetGroupSize, TrieNode root, int maxGroups, List<string> result, System.Text.StringBuilder sb) state)
    {
        // The root has no parent, so it always passes this test. A parent that fits within
        // targetGroupSize but was shallower than minPrefixLength passes it too, so a wildcard is
        // emitted at the first level deep enough.
        bool isNodeLowEnough = parent is null || parent.Count > state.targetGroupSize || depth - 1 < state.minPrefixLength;
        bool hasMinDepth = depth >= state.minPrefixLength;
        bool isNodeGoodSize = node.Count <= state.targetGroupSize;

        // Example with targetGroupSize 2 and minPrefixLength 1: a root of Count 3 has child 'Q' of
        // Count 3, whose children are 'A' (Count 2) and 'B' (Count 1). This yields "QA*" and then
        // "QB*".
        if (isNodeGoodSize && hasMinDepth && isNodeLowEnough)
        {
            state.result.Add(state.sb.ToString() + "*");
            return;
        }

        // Reached only when no wildcard was emitted, for example above minPrefixLength. A single
        // terminal leaf is emitted as the exact path, without "*".
        if (node.Count == 1 && node.Terminal && node.Children.Count == 0)
        {
            state.result.Add(state.sb.ToString());
            return;
        }

        if (node.Terminal && node.Children.Count > 0)
        {
            state.result.Add(state.sb.ToString());
        }

        // Children are visited in key order, so the same trie always yields the same patterns in
        // the same order.
        foreach (var (ch, child) in node.Children.OrderBy(k => k.Key))
        {
            state.sb.Append(ch);
            CollectWildcardPatterns(child, depth + 1, node, ref state);
            // Backtracks the character appended above so the builder holds this node's path again
            // before the next sibling.
            state.sb.Length--;

            // The limit is checked only after a whole child subtree has returned, so one subtree
            // can push the count past maxGroups.
            if (state.result.Count >= state.maxGroups)
            {
                break;
            }
        }
    }

    #endregion
}
