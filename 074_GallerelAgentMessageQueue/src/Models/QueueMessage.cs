using System.Text;

namespace Gallerel.Agent.MessageQueue.Models;

/// <summary>
/// One message read from a queue, whatever the broker, with its body and headers.
/// </summary>
public class QueueMessage
{
    public byte[] Body { get; set; }
    public string ContentType { get; set; }
    public string CorrelationId { get; set; }
    public string DeadLetterErrorDescription { get; set; }
    public string DeadLetterReason { get; set; }
    public bool ForcePersistence { get; set; }
    public bool IsDeadLetterMessage { get; set; }
    public bool IsScheduled { get; set; }
    public string Subject { get; set; }
    public string LockToken { get; set; }
    public string MessageId { get; set; }
    public int Priority { get; set; }
    public DateTimeOffset ScheduledTimeUtc { get; set; }
    public long SequenceNumber { get; set; }
    public string SessionId { get; set; }
    public DateTimeOffset Timestamp { get; set; }
    public bool Persistent { get; set; }
    public List<QueueMessageProperty> Properties { get; set; } = [];
    public string ReplyTo { get; set; }
    public string Type { get; set; }

    /// <summary>
    /// The JMS body kind of an ActiveMQ message; only text bodies can be shown and repaired.
    /// </summary>
    public DataPipelines.ActiveMq.Monitoring.Models.JmsMessageType MessageType { get; set; }

    public bool IsTextMessage => MessageType == DataPipelines.ActiveMq.Monitoring.Models.JmsMessageType.Text;

    /// <summary>
    /// Body size of a message browsed without its body (ActiveMQ).
    /// </summary>
    public long BodySize { get; set; }

    /// <summary>
    /// Number of characters of the UTF-8 decoded body, or BodySize when the body was not read.
    /// </summary>
    public double Size => Body == null ? BodySize : MessageBodyString.Length;

    public string MessageBodyString => Body == null ? string.Empty : Encoding.UTF8.GetString(Body);
}

public class QueueMessageProperty
{
    public string Key { get; set; }

    public object Value { get; set; }

    public string DataType => Value?.GetType().Name;
}
