namespace Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;
public class MessageQueue : IDisposable { public MessageQueue(string path) {} public void Dispose() {} }
public class Message { }
public class MessagePropertyFilter { }
public class MessageEnumerator : IDisposable { public void Dispose() {} }
public class MessageQueueTransaction : IDisposable { public void Dispose() {} }
public enum MessageQueueTransactionType { None }
public enum QueueAccessMode { None }
public enum EncryptionRequired { None }
public enum MessageQueueErrorCode { None }
public interface IMessageFormatter : ICloneable { bool CanRead(Message message); object Read(Message message); void Write(Message message, object obj); }
public class XmlMessageFormatter : IMessageFormatter { public XmlMessageFormatter(Type[] t) {} public bool CanRead(Message message) => false; public object Read(Message message) => null; public void Write(Message message, object obj) {} public object Clone() => this; }
public class ActiveXMessageFormatter : IMessageFormatter { public bool CanRead(Message message) => false; public object Read(Message message) => null; public void Write(Message message, object obj) {} public object Clone() => this; }
public class MessageQueueException : Exception { }
public class MessageQueueCriteria { }
