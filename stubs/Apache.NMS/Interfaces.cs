// Stand-in for Apache.NMS (not served): the connection, session, producer and message contracts of the NMS API.
namespace Apache.NMS
{
    public enum DestinationType { Queue = 0, Topic = 1, TemporaryQueue = 2, TemporaryTopic = 3 }

    public class NMSException : Exception
    {
        public NMSException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class NMSConnectionException : NMSException
    {
        public NMSConnectionException(string message, Exception inner = null) : base(message, inner) { }
    }

    public interface IConnection : IDisposable
    {
        TimeSpan RequestTimeout { get; set; }
        void Start();
        ISession CreateSession();
        void Close();
    }

    public interface ISession : IDisposable
    {
        IMessageProducer CreateProducer(IDestination destination);
        ITextMessage CreateTextMessage(string text);
    }

    public interface IDestination { }

    public interface IMessageProducer : IDisposable
    {
        void Send(IDestination destination, IMessage message);
    }

    public interface IPrimitiveMap
    {
        void SetString(string key, string value);
    }

    public interface IMessage
    {
        string NMSCorrelationID { get; set; }
        IPrimitiveMap Properties { get; }
    }

    public interface ITextMessage : IMessage { }
}
