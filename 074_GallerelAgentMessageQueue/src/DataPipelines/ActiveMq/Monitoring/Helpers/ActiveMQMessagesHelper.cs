/*
 * Connects to an ActiveMQ broker to find queues, browse their messages without removing them, and
 * turn those messages into summaries, repair requests or compressed downloads. Each public entry
 * point opens its own connection and session, resolves the caller's queue name to a broker
 * destination through GetDestinationNameAsync, and then browses that destination. Destination
 * names are looked up in the shared cache first. On a miss, the broker's queue advisory topic is
 * read and the matching name is cached for five minutes. Bodies are taken only from plain text
 * messages, encoded, and then zipped and/or gzipped in memory for export.
 */
using System.Collections;
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.ActiveMQ.Commands;
using Apache.NMS.Util;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Dtos.Diagnostics;
using ISession = Apache.NMS.ISession;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Helpers;

public class ActiveMQMessagesHelper(ICacheService cacheService, MessageQueueHelper queueHelper)
{
    private const int CacheExpirationMinutes = 5;
    private readonly ICacheService _cacheService = cacheService;

    private readonly MessageQueueHelper _queueHelper = queueHelper;

    /// <summary>
    /// Cache entries for resolved destination names expire after CacheExpirationMinutes and carry
    /// one shared tag.
    /// </summary>
    private readonly CacheEntryOptions Options = new()
    {
        Expiration = TimeSpan.FromMinutes(CacheExpirationMinutes),
        Tags = ["detinationNames"]
    };

    /// <summary>
    /// Credentials are set only when UseAuthentication is on; otherwise the factory keeps its
    /// defaults. A malformed connection string throws from the Uri constructor.
    /// </summary>
    public ConnectionFactory CreateConnectionFactory(ActiveMqBroker activeMQOption)
    {
        var connectionUri = new Uri(activeMQOption.ConnectionString);
        var connectionFactory = new ConnectionFactory(connectionUri);
        if (activeMQOption.UseAuthentication)
        {
            connectionFactory.UserName = activeMQOption.User;
            connectionFactory.Password = activeMQOption.Password;
        }

        return connectionFactory;
    }

    private static List<ActiveMQQueueDetails> ListQueues(ISession session)
    {
        var messageStats = new List<ActiveMQQueueDetails>();

        // The broker answers a subscription to its queue advisory topic with one advisory per
        // existing queue, which is how all queue names are found.
        var controlTopic = "ActiveMQ.Advisory.Queue";
        var destination = session.GetTopic(controlTopic);
        using var consumer = session.CreateConsumer(destination);
        messageStats.AddRange(AddDetailsToResult(consumer));

        return messageStats;
    }

    private static List<ActiveMQQueueDetails> AddDetailsToResult(IMessageConsumer consumer)
    {
        var messageStats = new List<ActiveMQQueueDetails>();
        // Receiving continues until no message arrives for two seconds, so every call takes at
        // least two seconds. Messages that are not ActiveMQMessage, or that lack a DestinationInfo
        // payload, are skipped. The advisory of a removed queue takes that queue off the list.
        while (consumer.Receive(TimeSpan.FromMilliseconds(2000)) is { } message)
        {
            if (message is not ActiveMQMessage am) continue;
            if (am.DataStructure == null) continue;
            if (am.DataStructure is not DestinationInfo recordValue) continue;
            if (recordValue.OperationType == DestinationInfo.REMOVE_OPERATION_TYPE)
            {
                messageStats.RemoveAll(q => q.Name == recordValue.Destination!.PhysicalName);
                continue;
            }

            // Name is the physical queue name used for matching. DestinationName is the
            // destination's string form, later passed to SessionUtil.GetDestination.
            messageStats.Add(new ActiveMQQueueDetails
            {
                Name = recordValue.Destination!.PhysicalName,
                DestinationName = recordValue.Destination.ToString()
            });
        }

        return messageStats;
    }

    private static List<QueueMessage> GetMessagesFromQueue(ISession session, string destinationName)
    {
        var queue2 = SessionUtil.GetDestination(session, destinationName);
        using var browser = session.CreateBrowser((IQueue)queue2);
        return ReadBrowsedMessages(browser);
    }

    /// <summary>
    /// Items that are not IMessage are skipped, so the result can be shorter than the enumeration.
    /// </summary>
    public static List<QueueMessage> ReadBrowsedMessages(IEnumerable browsedMessages)
    {
        var queueMessages = new List<QueueMessage>();
        foreach (var messageObj in browsedMessages)
            if (messageObj is IMessage message)
                queueMessages.Add(ToQueueMessage(message));

        return queueMessages;
    }

    public static QueueMessage ToQueueMessage(IMessage message)
    {
        var messageType = GetMessageType(message);

        // Only Local timestamps are converted to UTC; Utc and Unspecified values are kept as they
        // are.
        var timestamp =
            message.NMSTimestamp.Kind == DateTimeKind.Local
                ? message.NMSTimestamp.ToUniversalTime()
                : message.NMSTimestamp;

        // The text arm must come before the general ActiveMQMessage arm because text messages are
        // ActiveMQMessage too. For text, the size is a character count, not a byte count: "héllo"
        // counts 5 although its UTF-8 form is 6 bytes. Other messages report their raw Content
        // length.
        long bodySize = message switch
        {
            ActiveMQTextMessage textMsg => textMsg.Text?.Length ?? 0,
            ActiveMQMessage binaryMsg => binaryMsg.Content?.Length ?? 0,
            _ => 0
        };

        return new QueueMessage
        {
            MessageId = message.NMSMessageId,
            CorrelationId = message.NMSCorrelationID,
            Priority = (int)message.NMSPriority,
            Persistent = message.NMSDeliveryMode == MsgDeliveryMode.Persistent,
            ReplyTo = message.NMSReplyTo is ActiveMQDestination dest ? dest.PhysicalName : null,
            Type = message.NMSType,
            Timestamp = timestamp,
            MessageType = messageType,
            BodySize = bodySize
        };
    }

    /// <summary>
    /// Only a runtime type of exactly ActiveMQTextMessage yields Text. Anything else is tested
    /// against the bytes, map, object and stream types in turn, and falls back to Message.
    /// </summary>
    private static JmsMessageType GetMessageType(IMessage message)
    {
        var t = message;
        while (message.GetType() != typeof(ActiveMQTextMessage))
        {
            if (t is ActiveMQBytesMessage)
                return JmsMessageType.Bytes;
            if (t is ActiveMQMapMessage)
                return JmsMessageType.Map;
            if (t is ActiveMQObjectMessage)
                return JmsMessageType.Object;
            if (t is ActiveMQStreamMessage)
                return JmsMessageType.Stream;
            return JmsMessageType.Message;
        }

        return JmsMessageType.Text;
    }

    public async Task<List<QueueMessage>> GetAllQueueMessagesAsync(ActiveMqBroker activeMQOption, string uniqueName)
    {
        var result = new List<QueueMessage>();
        var connectionfactory = CreateConnectionFactory(activeMQOption);
        using (var con = connectionfactory.CreateConnection())
        {
            // Each broker request gives up after ten seconds. The connection must be started
            // before the browser receives any messages.
            con.RequestTimeout = new TimeSpan(0, 0, 10);
            con.Start();
            using (var session = con.CreateSession())
            {
                // The name is resolved first because the caller's queue name can differ from the
                // broker's destination string.
                var destinationName = await GetDestinationNameAsync(uniqueName, session);

                result = GetMessagesFromQueue(session, destinationName);
            }

            con.Close();
        } //closing connections

        return result;
    }

    /// <summary>
    /// Returns the encoded bodies of text messages, keyed by message id. An empty identifiers list
    /// selects every text message.
    /// </summary>
    public async Task<Dictionary<string, byte[]>> GetQueueMessagesDataAsync(ActiveMqBroker activeMQOption,
        string uniqueName,
        List<string> identifiers, string encoding)
    {
        var result = new Dictionary<string, byte[]>();
        var connectionfactory = CreateConnectionFactory(activeMQOption);

        using (var con = connectionfactory.CreateConnection())
        {
            con.RequestTimeout = new TimeSpan(0, 0, 10);
            con.Start();

            using (var session = con.CreateSession())
            {
                var destinationName = await GetDestinationNameAsync(uniqueName, session);

                result = GetQueueData(session, destinationName, identifiers, encoding);

                session.Close();
            }

            con.Close();
        } //closing connections

        return result;
    }

    /// <summary>
    /// Stops at the first exact text message that passes the id filter, so the list holds at most
    /// one entry. With no messageId, that entry is simply the first text message in browse order.
    /// </summary>
    public async Task<List<RepairMessageRequest>> GetQueueMessages(
        ActiveMqBroker activeMQOption,
        string queueName,
        string? messageId = null)
    {
        var result = new List<RepairMessageRequest>();

        var connectionfactory = CreateConnectionFactory(activeMQOption);

        using (var con = connectionfactory.CreateConnection())
        {
            con.RequestTimeout = new TimeSpan(0, 0, 10);
            con.Start();

            using (var session = con.CreateSession())
            {
                var destinationName = await GetDestinationNameAsync(queueName, session);

                using var queue = SessionUtil.GetDestination(session, destinationName);
                using var browser = await session.CreateBrowserAsync((IQueue)queue);
                // Read the messages from the queue
                foreach (IMessage message in browser)
                    if (message != null)
                    {
                        if (messageId != null)
                        {
                            if (message.NMSMessageId != messageId)
                                continue;
                        }

                        if (message.GetType() != typeof(ActiveMQTextMessage))
                            continue;

                        var movableMessage = (ActiveMQTextMessage)message;

                        result.Add(ToRepairMessageRequest(movableMessage));

                        break;
                    }

                con.Close();
            }
        }

        return result;
    }

    /// <summary>
    /// The body is always encoded as UTF-8 here, whatever encoding the export paths use. Each
    /// property becomes a header holding its interpolated value, so a null value becomes an empty
    /// string.
    /// </summary>
    public static RepairMessageRequest ToRepairMessageRequest(ActiveMQTextMessage message)
    {
        var repairMessageRequest = new RepairMessageRequest
        {
            MessageId = message.NMSMessageId,
            Message = GetTextBody(message, encoding: System.Text.Encoding.UTF8),
            CorrelationId = message.NMSCorrelationID,
            ForcePersistence = message.NMSDeliveryMode == MsgDeliveryMode.Persistent
        };

        // Populate context with headers, if any
        if (message.Properties != null && message.Properties.Count > 0)
            foreach (string key in message.Properties.Keys)
                repairMessageRequest.Context.Add(new RepairMessageRequest.RequestHeader
                {
                    Name = key,
                    Value = $"{message.Properties[key]}"
                });

        return repairMessageRequest;
    }

    public static byte[] GetTextBody(ActiveMQTextMessage message, System.Text.Encoding encoding)
    {
        // A null Text yields an empty array instead of throwing.
        return encoding.GetBytes(message.Text ?? string.Empty);
    }

    /// <summary>
    /// Same flow as GetQueueMessagesDataAsync; the connection is released by its using block.
    /// </summary>
    public async Task<Dictionary<string, byte[]>> GetQueueMessagesData(ActiveMqBroker broker, string uniqueName,
        List<string> identifiers, string encoding)
    {
        var result = new Dictionary<string, byte[]>();

        var connectionfactory = CreateConnectionFactory(broker);

        using (var con = connectionfactory.CreateConnection())
        {
            con.RequestTimeout = new TimeSpan(0, 0, 10);
            con.Start();

            using (var session = con.CreateSession())
            {
                var destinationName = await GetDestinationNameAsync(uniqueName, session);

                result = GetQueueData(session, destinationName, identifiers, encoding);

                session.Close();
            }
        } //closing connections

        return result;
    }

    private static Dictionary<string, byte[]> GetQueueData(ISession session, string destinationName,
        List<string> identifiers, string encoding)
    {
        var result = new Dictionary<string, byte[]>();

        var queue = SessionUtil.GetDestination(session, destinationName);
        var browser = session.CreateBrowser((IQueue)queue);
        // The encoding name is resolved once and reused for every body.
        var resolvedEncoding = EncodingHelper.ResolveEncoding(encoding, false);
        //save message content
        foreach (IMessage message in browser)
        {
            if (message == null)
                continue;

            // An empty list means no filtering. Otherwise the message id must equal one entry
            // exactly, case-sensitive.
            if (identifiers.Count != 0)
                if (!identifiers.Exists(i => i == message.NMSMessageId))
                    continue;

            if (message.GetType() != typeof(ActiveMQTextMessage))
                continue;

            var movableMessage = (ActiveMQTextMessage)message;
            try
            {
                var content = GetTextBody(movableMessage, resolvedEncoding);
                // Add throws if the same message id is browsed twice, which ends the whole read.
                result.Add(movableMessage.NMSMessageId, content);
            }
            catch
            {
                throw;
            }
        }

        return result;
    }

    /// <summary>
    /// The cache factory produces an empty string, so an empty result means the name was not cached
    /// and falls through to a broker scan.
    /// </summary>
    public async Task<string?> GetDestinationNameAsync(string uniqueName, ISession session)
    {
        // First try to get from cache
        var destinationName = await _cacheService.GetOrCreateAsync(
            uniqueName,
            async ct => await ValueTask.FromResult(string.Empty));
        if (!string.IsNullOrEmpty(destinationName))
            return destinationName;

        // If not found in cache, search all queues
        var listOfQueues = ListQueues(session);

        // When the broker reports no queues, the given name is returned unchanged and used
        // directly as the destination.
        if (listOfQueues.Count == 0)
            return uniqueName;

        var listOfAllUniqueNames = new List<string>();
        // Queues are visited in name order, and each derived name is appended to the list that
        // GetUniqueNameAndCount receives. A queue's derived name can therefore depend on the
        // alphabetically earlier ones, and the sorting keeps it stable between calls.
        foreach (var item in listOfQueues.OrderBy(q => q.Name))
        {
            var UniqueName = _queueHelper.GetUniqueNameAndCount(listOfAllUniqueNames, item.Name, out _) ?? item.Name;
            if (UniqueName != null)
            {
                listOfAllUniqueNames.Add(UniqueName);
                if (uniqueName != UniqueName)
                    continue;

                // Once we find our queue, cache it and break
                destinationName = item.DestinationName;
                // Only a match is cached. If nothing matches, destinationName is returned as the
                // cache lookup left it, and nothing is stored.
                await _cacheService.SetAsync(uniqueName, destinationName, Options);
                break;
            }

            listOfAllUniqueNames.Add(item.Name);
            // This is a queue with a unique name, so we can use the queue name directly
            if (uniqueName != item.Name)
                continue;

            // Once we find our queue, cache it and break
            destinationName = item.DestinationName;
            await _cacheService.SetAsync(uniqueName, destinationName, Options);
            break;
        }

        return destinationName;
    }

    /// <summary>
    /// Builds a zip with one .out entry per message, then gzips the whole archive. Content is
    /// therefore gzip-compressed zip data under a random .zip name. With no matching messages, the
    /// archive has no entries.
    /// </summary>
    public async Task<Transfer?> ActionGetAllFilesAsZip(ActiveMqBroker settingsModel, string resourceName,
        string applicationName, List<string> identifiers, string encoding = "UTF-8")
    {
        var files = await GetQueueMessagesData(settingsModel, resourceName, identifiers, encoding);

        var result = new Transfer
        {
            ContentType = "application/octet-stream",
            Format = FileFormat.ZIP,
            Name = Guid.NewGuid() + ".zip"
        };

        using var stream = new MemoryStream();

        // The gzip stream must be disposed before ToArray so that it writes its final block.
        // Disposing it also closes the MemoryStream, whose ToArray still works after closing.
        using (var gzipOut = new System.IO.Compression.GZipStream(
                   stream,
                   System.IO.Compression.CompressionMode.Compress))
        {
            using (var w = MessagePackageStream(files))
            {
                CopyTo(w, gzipOut);
                w.Close();
            }
        } //ensure to close stream

        var element = stream.ToArray();
        result.Size = element.Length;
        result.Content = element;

        return result;
    }

    /// <summary>
    /// Exports one gzip-compressed body named after its message id. If no text message has that id,
    /// First() throws InvalidOperationException.
    /// </summary>
    public virtual async Task<Transfer?> ActionGetFile(ActiveMqBroker settingsModel, string resourceName,
        string applicationName,
        string identifier, string encoding)
    {
        List<string> messages = [identifier];
        var files = await GetQueueMessagesData(settingsModel, resourceName, messages, encoding);

        var result = new Transfer
        {
            ContentType = "application/octet-stream",
            Format = FileFormat.ZIP
        };

        var name = files.First().Key;
        // Invalid file-name characters become underscores, and the set depends on the platform. On
        // Windows, ID:host-1:1:1:1 becomes ID_host-1_1_1_1; on Linux, only '/' and the null
        // character are replaced.
        foreach (char c in System.IO.Path.GetInvalidFileNameChars())
            name = name.Replace(c, '_');

        result.Name = name + ".out";

        using var stream = new MemoryStream();
        using (var gzipOut = new System.IO.Compression.GZipStream(
                   stream,
                   System.IO.Compression.CompressionMode.Compress))
        {
            using (var w = new MemoryStream(files.First().Value))
            {
                CopyTo(w, gzipOut);
                w.Close();
            }
        } //ensure to close stream

        var element = stream.ToArray();
        result.Size = element.Length;
        result.Content = element;

        return result;
    }

    private Stream MessagePackageStream(Dictionary<string, byte[]> fileList)
    {
        // The whole archive is built in memory and handed to the caller, who owns the returned
        // stream.
        var outputMemStream = new MemoryStream();
        var zipStream = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(outputMemStream);

        foreach (var keyValuePair in fileList)
        {
            var temp = new MemoryStream();
            var fileName = keyValuePair.Key;
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                fileName = fileName.Replace(c, '_');

            using (var element = new MemoryStream(keyValuePair.Value))
            {
                CopyTo(element, temp);
                element.Close();
            }

            // The copy is rewound so that the following Copy reads it from the start; otherwise
            // the entry would be empty.
            temp.Position = 0;
            var entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(fileName + ".out") { DateTime = DateTime.Now };

            zipStream.PutNextEntry(entry);

            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(temp, zipStream, new byte[4096]);
            zipStream.CloseEntry();
        }

        zipStream.IsStreamOwner = false; // False stops the Close also Closing the underlying stream.
        zipStream.Close(); // Must finish the ZipOutputStream before using outputMemStream.

        // Rewound so the caller reads the archive from its first byte.
        outputMemStream.Position = 0;

        return outputMemStream;
    }

    /// <summary>
    /// Copies from the source's current position in 4096-byte chunks until Read returns 0.
    /// </summary>
    private static void CopyTo(Stream src, Stream dest)
    {
        var bytes = new byte[4096];

        int cnt;

        while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            dest.Write(bytes, 0, cnt);
    }
}
