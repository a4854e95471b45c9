// Stand-in for MSMQ.Messaging (not served): a queue handle. Message Queuing is a Windows service that does not run here, so every send, receive and peek fails as on a machine without it.
namespace MSMQ.Messaging
{
    public enum MessageQueueTransactionType { None = 0, Automatic = 1, Single = 3 }

    public class MessageQueueException : Exception
    {
        public MessageQueueException(string message) : base(message) { }
    }

    public delegate void ReceiveCompletedEventHandler(object sender, ReceiveCompletedEventArgs e);
    public delegate void PeekCompletedEventHandler(object sender, PeekCompletedEventArgs e);

    public class ReceiveCompletedEventArgs : EventArgs
    {
        public IAsyncResult AsyncResult { get; set; }
    }

    public class PeekCompletedEventArgs : EventArgs
    {
        public IAsyncResult AsyncResult { get; set; }
    }

    public class MessageQueue : IDisposable
    {
        public string Path { get; set; }
        public IMessageFormatter Formatter { get; set; }
        public event ReceiveCompletedEventHandler ReceiveCompleted;
        public event PeekCompletedEventHandler PeekCompleted;

        private MessageQueueException NotInstalled() =>
            new MessageQueueException($"Message Queuing has not been installed on this computer (queue '{Path}').");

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
}
