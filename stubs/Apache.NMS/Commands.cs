// Stand-in for Apache.NMS.ActiveMQ.Commands (not served): the message and destination types the broker's STOMP frames are read into.
using System.Text;
using System.Text.RegularExpressions;
using Apache.NMS.Util;

namespace Apache.NMS.ActiveMQ.Commands
{
    public abstract class ActiveMQDestination : IDestination
    {
        protected ActiveMQDestination(string physicalName) { PhysicalName = physicalName; }

        public string PhysicalName { get; }

        /// <summary>The destination header of a STOMP frame, e.g. /queue/ORDERS.</summary>
        internal abstract string StompName { get; }

        internal static ActiveMQDestination FromStompName(string name) =>
            name == null ? null
            : name.StartsWith("/topic/", StringComparison.Ordinal) ? new ActiveMQTopic(name.Substring(7))
            : new ActiveMQQueue(name.StartsWith("/queue/", StringComparison.Ordinal) ? name.Substring(7) : name);

        public void Dispose() { }
    }

    public class ActiveMQQueue : ActiveMQDestination, IQueue
    {
        public ActiveMQQueue(string physicalName) : base(physicalName) { }
        internal override string StompName => "/queue/" + PhysicalName;
        public override string ToString() => "queue://" + PhysicalName;
    }

    public class ActiveMQTopic : ActiveMQDestination, ITopic
    {
        public ActiveMQTopic(string physicalName) : base(physicalName) { }
        internal override string StompName => "/topic/" + PhysicalName;
        public override string ToString() => "topic://" + PhysicalName;
    }

    /// <summary>The body of a destination advisory (ActiveMQ.Advisory.Queue/Topic), which the broker sends over STOMP as JSON.</summary>
    public class DestinationInfo
    {
        private static readonly Regex DestinationJson = new Regex("\"destination\":\\{\"@class\":\"(\\w+)\",\"string\":\"((?:[^\"\\\\]|\\\\.)*)\"");
        private static readonly Regex OperationTypeJson = new Regex("\"operationType\":(\\d+)");

        public const byte REMOVE_OPERATION_TYPE = 1;

        public ActiveMQDestination Destination { get; set; }

        /// <summary>The advisory's operationType: 0 when the destination was added, REMOVE_OPERATION_TYPE when it was removed.</summary>
        public byte OperationType { get; set; }

        internal static DestinationInfo FromAdvisory(string json)
        {
            var match = DestinationJson.Match(json);
            if (!json.Contains("\"DestinationInfo\"") || !match.Success) return null;
            var name = Regex.Unescape(match.Groups[2].Value);
            byte.TryParse(OperationTypeJson.Match(json).Groups[1].Value, out var operationType);
            return new DestinationInfo { Destination = match.Groups[1].Value.EndsWith("Topic") ? new ActiveMQTopic(name) : new ActiveMQQueue(name), OperationType = operationType };
        }
    }

    public class ActiveMQMessage : IMessage
    {
        /// <summary>Sends the broker the ACK for this message; null where the session acknowledges on its own.</summary>
        internal Action Acknowledger;

        public string NMSMessageId { get; internal set; }
        public string NMSCorrelationID { get; set; }
        public DateTime NMSTimestamp { get; internal set; }
        public MsgPriority NMSPriority { get; set; } = MsgPriority.Normal;
        public MsgDeliveryMode NMSDeliveryMode { get; set; } = MsgDeliveryMode.Persistent;
        public IDestination NMSReplyTo { get; set; }
        public string NMSType { get; set; }
        public IPrimitiveMap Properties { get; } = new PrimitiveMap();
        public TimeSpan NMSTimeToLive { get; set; }

        /// <summary>An advisory's content (a DestinationInfo); null for other messages.</summary>
        public object DataStructure { get; set; }

        /// <summary>The body as the broker sent it.</summary>
        public byte[] Content { get; set; }

        public Task AcknowledgeAsync()
        {
            Acknowledger?.Invoke();
            return Task.CompletedTask;
        }

        /// <summary>The STOMP headers that carry the message's own fields; every other header is a property.</summary>
        private static readonly HashSet<string> Fields = new HashSet<string>
        {
            "message-id", "destination", "subscription", "correlation-id", "timestamp", "priority", "persistent", "type",
            "reply-to", "expires", "redelivered", "content-length", "content-type", "transformation", "ack"
        };

        /// <summary>
        /// A MESSAGE frame read as the broker marks it: an advisory (transformation jms-advisory-json), a map or object
        /// message sent as JSON/XML, a bytes message (it has content-length), else a text message.
        /// </summary>
        internal static ActiveMQMessage FromFrame(Dictionary<string, string> headers, byte[] body)
        {
            headers.TryGetValue("transformation", out var transformation);
            transformation ??= string.Empty;
            ActiveMQMessage message =
                transformation.StartsWith("jms-advisory", StringComparison.Ordinal) ? new ActiveMQMessage { DataStructure = DestinationInfo.FromAdvisory(Encoding.UTF8.GetString(body)) }
                : transformation.StartsWith("jms-map", StringComparison.Ordinal) ? new ActiveMQMapMessage()
                : transformation.StartsWith("jms-object", StringComparison.Ordinal) ? new ActiveMQObjectMessage()
                : headers.ContainsKey("content-length") ? new ActiveMQBytesMessage()
                : new ActiveMQTextMessage { Text = Encoding.UTF8.GetString(body) };
            message.Content = body;
            foreach (var header in headers)
            {
                if (!Fields.Contains(header.Key)) message.Properties[header.Key] = header.Value;
            }
            headers.TryGetValue("message-id", out var id);
            headers.TryGetValue("correlation-id", out var correlationId);
            headers.TryGetValue("type", out var type);
            headers.TryGetValue("reply-to", out var replyTo);
            message.NMSMessageId = id;
            message.NMSCorrelationID = correlationId;
            message.NMSType = type;
            message.NMSReplyTo = ActiveMQDestination.FromStompName(replyTo);
            message.NMSDeliveryMode = headers.TryGetValue("persistent", out var persistent) && persistent == "true" ? MsgDeliveryMode.Persistent : MsgDeliveryMode.NonPersistent;
            if (headers.TryGetValue("priority", out var priority) && int.TryParse(priority, out var p)) message.NMSPriority = (MsgPriority)p;
            if (headers.TryGetValue("timestamp", out var timestamp) && long.TryParse(timestamp, out var ms))
                message.NMSTimestamp = DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;
            return message;
        }
    }

    public class ActiveMQTextMessage : ActiveMQMessage, ITextMessage
    {
        public string Text { get; set; }
    }

    public class ActiveMQBytesMessage : ActiveMQMessage, IBytesMessage { }

    public class ActiveMQMapMessage : ActiveMQMessage { }

    public class ActiveMQObjectMessage : ActiveMQMessage { }

    /// <summary>Never read from STOMP (the broker has no form for stream messages there); named by the callers' type tests.</summary>
    public class ActiveMQStreamMessage : ActiveMQMessage { }
}
