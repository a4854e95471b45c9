// Stand-in for Apache.NMS (not served): the connection, session, producer, consumer, browser and message contracts of the NMS API that the callers use.
namespace Apache.NMS
{
    public enum DestinationType { Queue = 0, Topic = 1, TemporaryQueue = 2, TemporaryTopic = 3 }

    /// <summary>AutoAcknowledge acknowledges each message as it is handed out; IndividualAcknowledge leaves that to the message's AcknowledgeAsync.</summary>
    public enum AcknowledgementMode { AutoAcknowledge, IndividualAcknowledge }

    public enum MsgDeliveryMode { Persistent, NonPersistent }

    /// <summary>The broker's priority header, 0 to 9.</summary>
    public enum MsgPriority { Lowest = 0, Normal = 4, Highest = 9 }

    public class NMSException : Exception
    {
        public NMSException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class NMSConnectionException : NMSException
    {
        public NMSConnectionException(string message, Exception inner = null) : base(message, inner) { }
    }

    public delegate void MessageListener(IMessage message);
    public delegate Task AsyncMessageListener(IMessage message, CancellationToken cancellationToken);
    public delegate void ExceptionListener(Exception exception);
    public delegate void ConnectionInterruptedListener();
    public delegate void ConnectionResumedListener();

    public interface IConnection : IDisposable
    {
        TimeSpan RequestTimeout { get; set; }
        event ExceptionListener ExceptionListener;
        event ConnectionInterruptedListener ConnectionInterruptedListener;
        event ConnectionResumedListener ConnectionResumedListener;
        void Start();
        Task StartAsync();
        void Stop();
        ISession CreateSession();
        ISession CreateSession(AcknowledgementMode acknowledgementMode);
        Task<ISession> CreateSessionAsync(AcknowledgementMode acknowledgementMode);
        void Close();
    }

    public interface ISession : IDisposable
    {
        IQueue GetQueue(string name);
        ITopic GetTopic(string name);
        IMessageProducer CreateProducer(IDestination destination);
        Task<IMessageProducer> CreateProducerAsync(IDestination destination);
        IMessageConsumer CreateConsumer(IDestination destination);
        Task<IMessageConsumer> CreateConsumerAsync(IDestination destination, string selector);
        IQueueBrowser CreateBrowser(IQueue queue);
        Task<IQueueBrowser> CreateBrowserAsync(IQueue queue);
        ITextMessage CreateTextMessage(string text);
        Task<IQueue> GetQueueAsync(string name);
        Task<ITextMessage> CreateTextMessageAsync();
        Task<ITextMessage> CreateTextMessageAsync(string text);
        Task<IBytesMessage> CreateBytesMessageAsync(byte[] body);
        /// <summary>Hands every message delivered and not yet acknowledged back to the broker for redelivery.</summary>
        Task RecoverAsync();
        void Close();
    }

    public interface IDestination : IDisposable { }

    public interface IQueue : IDestination { }

    public interface ITopic : IDestination { }

    public interface IMessageProducer : IDisposable
    {
        void Send(IDestination destination, IMessage message);
        Task SendAsync(IMessage message);
        Task<ITextMessage> CreateTextMessageAsync();
    }

    /// <summary>
    /// Only timed receives are declared here. The NMS IMessageConsumer also has a Receive with no
    /// timeout and a ReceiveNoWait.
    /// </summary>
    public interface IMessageConsumer : IDisposable
    {
        event MessageListener Listener;
        event AsyncMessageListener AsyncListener;
        IMessage Receive(TimeSpan timeout);
        Task<IMessage> ReceiveAsync(TimeSpan timeout);
        void Close();
    }

    public interface IQueueBrowser : System.Collections.IEnumerable, IDisposable { }

    public interface IPrimitiveMap
    {
        int Count { get; }
        System.Collections.ICollection Keys { get; }
        object this[string key] { get; set; }
        void SetString(string key, string value);
    }

    /// <summary>
    /// Only the members the callers use are declared. The NMS IMessage also has members such as
    /// NMSDestination, NMSRedelivered and a synchronous Acknowledge.
    /// </summary>
    public interface IMessage
    {
        string NMSMessageId { get; }
        string NMSCorrelationID { get; set; }
        DateTime NMSTimestamp { get; }
        MsgPriority NMSPriority { get; set; }
        MsgDeliveryMode NMSDeliveryMode { get; set; }
        IDestination NMSReplyTo { get; set; }
        string NMSType { get; set; }
        IPrimitiveMap Properties { get; }
        TimeSpan NMSTimeToLive { get; set; }
        Task AcknowledgeAsync();
    }

    public interface IBytesMessage : IMessage
    {
        byte[] Content { get; set; }
    }

    public interface ITextMessage : IMessage
    {
        string Text { get; set; }
    }
}
