// Stand-in for MSMQ.Messaging (not served): a queue handle. Message Queuing is a Windows service that does not run here, so every send, receive and peek fails as on a machine without it.
namespace MSMQ.Messaging
{
    public enum MessageQueueTransactionType { None = 0, Automatic = 1, Single = 3 }

    /// <summary>
    /// This stub's exception carries only a message, while the library's MessageQueueException also
    /// gives a MessageQueueErrorCode, which callers here cannot read.
    /// </summary>
    public class MessageQueueException : Exception
    {
        public MessageQueueException(string message) : base(message) { }
    }

    public delegate void ReceiveCompletedEventHandler(object sender, ReceiveCompletedEventArgs e);
    public delegate void PeekCompletedEventHandler(object sender, PeekCompletedEventArgs e);

    /// <summary>
    /// Unlike the library's ReceiveCompletedEventArgs, this stub has no Message property, so a
    /// handler must call EndReceive itself to get the message.
    /// </summary>
    public class ReceiveCompletedEventArgs : EventArgs
    {
        public IAsyncResult AsyncResult { get; set; }
    }

    /// <summary>
    /// As with receiving, this stub has no Message property for the peeked message, which the
    /// library's PeekCompletedEventArgs gives.
    /// </summary>
    public class PeekCompletedEventArgs : EventArgs
    {
        public IAsyncResult AsyncResult { get; set; }
    }

    public class MessageQueue : IDisposable
    {
        public MessageQueue() { }
        public MessageQueue(string path) { Path = path; }
        public string Path { get; set; }
        public IMessageFormatter Formatter { get; set; }
        public event ReceiveCompletedEventHandler ReceiveCompleted;
        public event PeekCompletedEventHandler PeekCompleted;

        private MessageQueueException NotInstalled() =>
            new MessageQueueException($"Message Queuing has not been installed on this computer (queue '{Path}').");

        private static MessageQueueException NotInstalledOn(string machineName) =>
            new MessageQueueException($"Message Queuing has not been installed on this computer (machine '{machineName}').");

        // Queue properties are read from Message Queuing, which is not there.
        public string QueueName => throw NotInstalled();
        public string FormatName => throw NotInstalled();
        public string Label => throw NotInstalled();
        public Guid Id => throw NotInstalled();
        public Guid Category => throw NotInstalled();
        public bool Transactional => throw NotInstalled();
        public bool UseJournalQueue => throw NotInstalled();
        public long MaximumQueueSize => throw NotInstalled();
        public long MaximumJournalSize => throw NotInstalled();
        public bool CanRead => throw NotInstalled();
        public bool CanWrite => throw NotInstalled();
        public bool Authenticate => throw NotInstalled();
        public int BasePriority => throw NotInstalled();
        public DateTime CreateTime => throw NotInstalled();
        public DateTime LastModifyTime => throw NotInstalled();
        public string MulticastAddress => throw NotInstalled();
        public int AccessMode => throw NotInstalled();
        public int EncryptionRequired => throw NotInstalled();

        public static MessageQueue[] GetPrivateQueuesByMachine(string machineName) => throw NotInstalledOn(machineName);
        public static MessageQueue[] GetPublicQueuesByMachine(string machineName) => throw NotInstalledOn(machineName);
        public MessageEnumerator GetMessageEnumerator2() => throw NotInstalled();
        public Message Peek(TimeSpan timeout) => throw NotInstalled();
        public Message ReceiveById(string id, TimeSpan timeout) => throw NotInstalled();
        public Message ReceiveById(string id, MessageQueueTransactionType transactionType) => throw NotInstalled();
        public void Send(Message message, MessageQueueTransaction transaction) => throw NotInstalled();
        public void Purge() => throw NotInstalled();

        public void Send(object obj, string label) => throw NotInstalled();
        public void Send(object obj, string label, MessageQueueTransactionType transactionType) => throw NotInstalled();
        public Message Receive(TimeSpan timeout) => throw NotInstalled();
        public Message Receive(TimeSpan timeout, MessageQueueTransactionType transactionType) => throw NotInstalled();
        public IAsyncResult BeginReceive() => throw NotInstalled();
        public IAsyncResult BeginPeek() => throw NotInstalled();
        public Message EndReceive(IAsyncResult asyncResult) => throw NotInstalled();
        public Message EndPeek(IAsyncResult asyncResult) => throw NotInstalled();
        public void Dispose() { ReceiveCompleted = null; PeekCompleted = null; }
    }

    public class MessageEnumerator : IDisposable
    {
        public Message Current => throw new InvalidOperationException("The enumerator is not positioned on a message.");
        public bool MoveNext(TimeSpan timeout) => throw new MessageQueueException("Message Queuing has not been installed on this computer.");
        public void Dispose() { }
    }

    public class MessageQueueTransaction : IDisposable
    {
        public void Begin() => throw new MessageQueueException("Message Queuing has not been installed on this computer (transaction).");
        public void Commit() => throw new InvalidOperationException("The transaction has not been started.");
        public void Dispose() { }
    }
}
