// Stand-in for IBM.WMQ.MQMessage, MQMD and the get/put options (IBM MQ .NET client, not served): a message
// held in memory, its body a byte buffer with a read position (strings in UTF-8), its descriptor fields and
// its named properties.
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace IBM.WMQ
{
    public class MQMessage
    {
        private readonly MemoryStream _data = new MemoryStream();
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public MQMessage()
        {
            MQMD = new MQMD(this);
        }

        public byte[] MessageId { get; set; } = (byte[])MQC.MQMI_NONE.Clone();

        public byte[] CorrelationId { get; set; } = (byte[])MQC.MQCI_NONE.Clone();

        public int Persistence { get; set; } = MQC.MQPER_PERSISTENCE_AS_Q_DEF;

        public int Expiry { get; set; } = -1;

        public string Format { get; set; } = "        ";

        public string UserId { get; set; } = string.Empty;

        public string PutApplicationName { get; set; } = string.Empty;

        public DateTime PutDateTime { get; set; }

        public int Priority { get; set; } = -1;

        public int Encoding { get; set; } = 273;

        public int CharacterSet { get; set; }

        public string ReplyToQueueName { get; set; } = string.Empty;

        public string ReplyToQueueManagerName { get; set; } = string.Empty;

        public string ApplicationIdData { get; set; } = string.Empty;

        public int PutApplicationType { get; set; }

        public MQMD MQMD { get; }

        public int MessageLength => (int)_data.Length;

        public int TotalMessageLength => MessageLength;

        public int DataLength => (int)(_data.Length - _data.Position);

        public void Seek(int position) => _data.Position = position;

        public void Write(byte[] bytes) => _data.Write(bytes, 0, bytes.Length);

        public void WriteString(string text) => Write(System.Text.Encoding.UTF8.GetBytes(text));

        public byte[] ReadBytes(int count)
        {
            var bytes = new byte[Math.Min(count, DataLength)];
            _data.Read(bytes, 0, bytes.Length);
            return bytes;
        }

        public string ReadString(int length) => System.Text.Encoding.UTF8.GetString(ReadBytes(length));

        // Fills the buffer from the read position (the caller sizes it to the data left).
        public void ReadFully(ref byte[] bytes) => bytes = ReadBytes(bytes.Length);

        public void SetStringProperty(string name, string value) => _properties[name] = value;

        public string GetStringProperty(string name) =>
            _properties.TryGetValue(name, out var value) ? Convert.ToString(value) : throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_PROPERTY_NOT_AVAILABLE);

        public int GetIntProperty(string name) => GetProperty<int>(name);

        public long GetLongProperty(string name) => GetProperty<long>(name);

        public bool GetBooleanProperty(string name) => GetProperty<bool>(name);

        // A property of another type is not converted: it fails as a property of that type that is not there.
        private T GetProperty<T>(string name) =>
            _properties.TryGetValue(name, out var value) && value is T typed ? typed : throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_PROPERTY_NOT_AVAILABLE);

        // "%" alone names every property; a name ending in "%" names those that start with the rest.
        public IEnumerator GetPropertyNames(string name) =>
            _properties.Keys.Where(k => name == "%" || (name.EndsWith("%") ? k.StartsWith(name.TrimEnd('%')) : k == name)).ToList().GetEnumerator();
    }

    public class MQMD
    {
        private readonly MQMessage _message;

        internal MQMD(MQMessage message) => _message = message;

        public byte[] MsgId => _message.MessageId;

        public byte[] CorrelId => _message.CorrelationId;
    }

    public class MQGetMessageOptions
    {
        public int Options { get; set; } = MQC.MQGMO_NO_WAIT;

        public int MatchOptions { get; set; } = MQC.MQMO_MATCH_MSG_ID;

        public int WaitInterval { get; set; }
    }

    public class MQPutMessageOptions
    {
        public int Options { get; set; }
    }
}
