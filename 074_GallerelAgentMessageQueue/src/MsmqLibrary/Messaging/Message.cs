namespace Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;

/// <summary>
/// One Message Queuing message: its body (as an object the formatter writes, or as a stream), label
/// and headers.
/// </summary>
public class Message
{
    private object? _body;

    public string Id { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string CorrelationId { get; set; } = string.Empty;
    public DateTime SentTime { get; set; }
    public DateTime ArrivedTime { get; set; }
    public bool Recoverable { get; set; }
    public int Priority { get; set; }
    public int BodyType { get; set; }
    public Stream? BodyStream { get; set; }
    public IMessageFormatter? Formatter { get; set; }

    /// <summary>
    /// The body object; when none was set, the formatter reads it from the body stream.
    /// </summary>
    public object? Body
    {
        get => _body ?? (Formatter != null && BodyStream != null ? Formatter.Read(this) : null);
        set => _body = value;
    }

    /// <summary>
    /// Has the formatter write a body set as an object into the body stream before sending.
    /// </summary>
    internal void WriteBody()
    {
        if (_body != null && Formatter != null)
        {
            Formatter.Write(this, _body);
        }
    }
}

/// <summary>
/// Turns a body object into a message's body stream and back.
/// </summary>
public interface IMessageFormatter : ICloneable
{
    bool CanRead(Message message);
    object Read(Message message);
    void Write(Message message, object obj);
}

/// <summary>
/// Which message properties peeks and receives fetch.
/// </summary>
public class MessagePropertyFilter
{
    public bool Id { get; set; } = true;
    public bool Label { get; set; } = true;
    public bool SentTime { get; set; } = true;
    public bool ArrivedTime { get; set; } = true;
    public bool Body { get; set; } = true;
    public bool CorrelationId { get; set; } = true;
    public bool Priority { get; set; } = true;
    public bool Recoverable { get; set; } = true;

    public void ClearAll() => Id = Label = SentTime = ArrivedTime = Body = CorrelationId = Priority = Recoverable = false;
}

public class MessageQueueCriteria
{
    public string MachineName { get; set; } = string.Empty;
}

public enum MessageQueueTransactionType { None = 0, Automatic = 1, Single = 3 }

/// <summary>
/// The queue's access mode and encryption setting as Message Queuing reports them.
/// </summary>
public enum QueueAccessMode { }

public enum EncryptionRequired { }

/// <summary>
/// Error codes the agent tells apart; the numbers are the ones the callers compare with.
/// </summary>
public enum MessageQueueErrorCode
{
    ServiceNotAvailable,
    QueueNotFound,
    AccessDenied,
    IOTimeout = -1072824293,
    UnsupportedFormatNameOperation = -1072824288
}

public class MessageQueueException(MessageQueueErrorCode errorCode, string message, Exception? innerException = null)
    : Exception(message, innerException)
{
    public MessageQueueErrorCode MessageQueueErrorCode { get; } = errorCode;
}
