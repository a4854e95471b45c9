extern alias msmq;

using Stub = msmq::MSMQ.Messaging;

namespace Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;

/// <summary>
/// Formatters whose body layout belongs to Message Queuing itself (the XML envelope, the COM
/// variant); they hand the body to the Message Queuing client's formatter of the same name.
/// </summary>
public abstract class MessageQueuingFormatter(Stub.IMessageFormatter formatter) : IMessageFormatter
{
    public bool CanRead(Message message) => formatter.CanRead(ToStub(message));

    public object Read(Message message) => formatter.Read(ToStub(message));

    public void Write(Message message, object obj)
    {
        var stubMessage = ToStub(message);
        formatter.Write(stubMessage, obj);
        message.BodyStream = stubMessage.BodyStream;
    }

    public abstract object Clone();

    private static Stub.Message ToStub(Message message) => new() { Label = message.Label, BodyStream = message.BodyStream };
}

public class XmlMessageFormatter(Type[] targetTypes) : MessageQueuingFormatter(new Stub.XmlMessageFormatter(targetTypes))
{
    public override object Clone() => new XmlMessageFormatter(targetTypes);
}

public class ActiveXMessageFormatter() : MessageQueuingFormatter(new Stub.ActiveXMessageFormatter())
{
    public override object Clone() => new ActiveXMessageFormatter();
}
