/*
 * Wraps the Message Queuing client's queue, enumerator and transaction behind the agent's own
 * Message type and exception type. Property reads and operations run through Call, which turns the
 * client's exception into the agent's MessageQueueException. Messages coming back from Peek,
 * ReceiveById and the enumerator go through FromStub, which copies the headers and body stream and
 * attaches the queue's Formatter so the body object is read only when asked for. Sending goes the
 * other way: the formatter first writes an object body into the stream, then a client message is
 * built from it.
 */
extern alias msmq;

using Stub = msmq::MSMQ.Messaging;

namespace Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;

/// <summary>
/// A Message Queuing queue opened by path or format name. Every read of its properties and every
/// send, peek, receive and purge goes to the Message Queuing client; its failures come back as
/// <see cref="MessageQueueException"/>.
/// </summary>
public class MessageQueue : IDisposable
{
    private readonly Stub.MessageQueue _queue;

    public MessageQueue(string path) : this(new Stub.MessageQueue(path))
    {
    }

    private MessageQueue(Stub.MessageQueue queue)
    {
        _queue = queue;
    }

    /// <summary>
    /// Read directly, not through Call, so any client exception here reaches the caller
    /// untranslated.
    /// </summary>
    public string Path => _queue.Path;
    public IMessageFormatter? Formatter { get; set; }
    public MessagePropertyFilter MessageReadPropertyFilter { get; } = new();

    public string QueueName => Call(() => _queue.QueueName);
    public string FormatName => Call(() => _queue.FormatName);
    public string Label => Call(() => _queue.Label);
    public Guid Id => Call(() => _queue.Id);
    public Guid Category => Call(() => _queue.Category);
    public bool Transactional => Call(() => _queue.Transactional);
    public bool UseJournalQueue => Call(() => _queue.UseJournalQueue);
    public long MaximumQueueSize => Call(() => _queue.MaximumQueueSize);
    public long MaximumJournalSize => Call(() => _queue.MaximumJournalSize);
    public bool CanRead => Call(() => _queue.CanRead);
    public bool CanWrite => Call(() => _queue.CanWrite);
    public bool Authenticate => Call(() => _queue.Authenticate);
    public int BasePriority => Call(() => _queue.BasePriority);
    public DateTime CreateTime => Call(() => _queue.CreateTime);
    public DateTime LastModifyTime => Call(() => _queue.LastModifyTime);
    public string MulticastAddress => Call(() => _queue.MulticastAddress);
    public QueueAccessMode AccessMode => Call(() => (QueueAccessMode)_queue.AccessMode);
    public EncryptionRequired EncryptionRequired => Call(() => (EncryptionRequired)_queue.EncryptionRequired);

    public static MessageQueue[] GetPrivateQueuesByMachine(string machineName)
        => Call(() => Stub.MessageQueue.GetPrivateQueuesByMachine(machineName).Select(q => new MessageQueue(q)).ToArray());

    /// <summary>
    /// Only MachineName from the criteria is passed to the client.
    /// </summary>
    public static MessageQueue[] GetPublicQueues(MessageQueueCriteria criteria)
        => Call(() => Stub.MessageQueue.GetPublicQueuesByMachine(criteria.MachineName).Select(q => new MessageQueue(q)).ToArray());

    /// <summary>
    /// The enumerator keeps this wrapper so each Current uses the queue's Formatter as it is at the
    /// moment of reading.
    /// </summary>
    public MessageEnumerator GetMessageEnumerator2() => new(Call(() => _queue.GetMessageEnumerator2()), this);

    public Message Peek(TimeSpan timeout) => FromStub(Call(() => _queue.Peek(timeout)));

    public Message ReceiveById(string id, TimeSpan timeout) => FromStub(Call(() => _queue.ReceiveById(id, timeout)));

    public Message ReceiveById(string id, MessageQueueTransactionType transactionType)
        => FromStub(Call(() => _queue.ReceiveById(id, (Stub.MessageQueueTransactionType)transactionType)));

    public void Send(Message message) => Send(message, null);

    /// <summary>
    /// The formatter writes a body given as an object before the message leaves.
    /// </summary>
    public void Send(Message message, MessageQueueTransaction? transaction)
    {
        // A formatter already set on the message wins; the queue's Formatter only fills an empty
        // one, and the assignment stays on the caller's message.
        message.Formatter ??= Formatter;
        // Has to run before the client message is built, because that copies BodyStream; it writes
        // only when both a body object and a formatter are present, otherwise the BodyStream
        // already on the message is sent as is.
        message.WriteBody();
        // Only label, body stream, correlation id and Recoverable reach the client; Priority and
        // the other headers are not passed on.
        var stubMessage = new Stub.Message { Label = message.Label, BodyStream = message.BodyStream, CorrelationId = message.CorrelationId, Recoverable = message.Recoverable };
        Call(() =>
        {
            _queue.Send(stubMessage, transaction?.Transaction);
            // Call needs a return value, so this placeholder is returned and thrown away.
            return true;
        });
    }

    public void Purge() => Call(() =>
    {
        _queue.Purge();
        return true;
    });

    public void Dispose() => _queue.Dispose();

    /// <summary>
    /// Formatter is the queue's at conversion time; Body is left unset, so Message.Body has that
    /// formatter read the stream later.
    /// </summary>
    internal Message FromStub(Stub.Message message) => new()
    {
        Id = message.Id,
        Label = message.Label,
        CorrelationId = message.CorrelationId,
        SentTime = message.SentTime,
        ArrivedTime = message.ArrivedTime,
        Recoverable = message.Recoverable,
        Priority = message.Priority,
        BodyStream = message.BodyStream,
        Formatter = Formatter,
    };

    /// <summary>
    /// Only the client's MessageQueueException is translated, and every one gets
    /// ServiceNotAvailable whatever its cause, with the client's exception kept as InnerException;
    /// any other exception passes through unchanged.
    /// </summary>
    internal static T Call<T>(Func<T> call)
    {
        try
        {
            return call();
        }
        catch (Stub.MessageQueueException e)
        {
            throw new MessageQueueException(MessageQueueErrorCode.ServiceNotAvailable, e.Message, e);
        }
    }
}

/// <summary>
/// Walks the messages of a queue without removing them.
/// </summary>
public sealed class MessageEnumerator : IDisposable
{
    private readonly Stub.MessageEnumerator _enumerator;
    private readonly MessageQueue _queue;

    internal MessageEnumerator(Stub.MessageEnumerator enumerator, MessageQueue queue)
    {
        _enumerator = enumerator;
        _queue = queue;
    }

    /// <summary>
    /// Converts the client's current message again on every read, so two reads give two separate
    /// Message objects.
    /// </summary>
    public Message Current => _queue.FromStub(_enumerator.Current);

    public bool MoveNext(TimeSpan timeout) => MessageQueue.Call(() => _enumerator.MoveNext(timeout));

    public void Dispose() => _enumerator.Dispose();
}

/// <summary>
/// An internal Message Queuing transaction: the messages sent in it arrive on Commit.
/// </summary>
public sealed class MessageQueueTransaction : IDisposable
{
    /// <summary>
    /// One client transaction per wrapper, created with it and exposed internally so Send can hand
    /// it to the client.
    /// </summary>
    internal Stub.MessageQueueTransaction Transaction { get; } = new();

    /// <summary>
    /// Must come before the sends that belong to the transaction and before Commit.
    /// </summary>
    public void Begin() => MessageQueue.Call(() =>
    {
        Transaction.Begin();
        return true;
    });

    public void Commit() => MessageQueue.Call(() =>
    {
        Transaction.Commit();
        return true;
    });

    /// <summary>
    /// Not routed through Call, so failures while disposing keep the client's exception type.
    /// </summary>
    public void Dispose() => Transaction.Dispose();
}
