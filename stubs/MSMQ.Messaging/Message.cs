// Stand-in for MSMQ.Messaging (not served): a message and the formatters that would serialize its body for Message Queuing.
namespace MSMQ.Messaging
{
    public class Message
    {
        public Message() { }
        public Message(object body, IMessageFormatter formatter) { Body = body; Formatter = formatter; }
        public object Body { get; set; }
        public string Label { get; set; }
        public Stream BodyStream { get; set; }
        public IMessageFormatter Formatter { get; set; }
        public string Id { get; set; } = string.Empty;
        public string CorrelationId { get; set; } = string.Empty;
        public DateTime SentTime { get; set; }
        public DateTime ArrivedTime { get; set; }
        public bool Recoverable { get; set; }
        public int Priority { get; set; }
    }

    public interface IMessageFormatter : ICloneable
    {
        bool CanRead(Message message);
        object Read(Message message);
        void Write(Message message, object obj);
    }

    // The three framework formatters depend on Windows (COM, BinaryFormatter, the queue's XML envelope); as on .NET without Message Queuing they cannot run.
    public abstract class WindowsOnlyFormatter : IMessageFormatter
    {
        public bool CanRead(Message message) => false;
        public object Read(Message message) => throw new PlatformNotSupportedException(GetType().Name + " needs Message Queuing.");
        public void Write(Message message, object obj) => throw new PlatformNotSupportedException(GetType().Name + " needs Message Queuing.");
        public object Clone() => MemberwiseClone();
    }

    public class ActiveXMessageFormatter : WindowsOnlyFormatter { }
    public class BinaryMessageFormatter : WindowsOnlyFormatter { }
    public class XmlMessageFormatter : WindowsOnlyFormatter
    {
        public XmlMessageFormatter(Type[] targetTypes) { TargetTypes = targetTypes; }
        public Type[] TargetTypes { get; set; }
    }
}
