// Stand-in for Microsoft.BizTalk.Operations (BizTalk Server, not served): the message box operations of one BizTalk
// group on the management database's SQL Server. Each call opens that connection for real and fails as a machine
// without the database does; the message box itself is not rebuilt.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Microsoft.BizTalk.Operations
{
    public class BizTalkOperations : IDisposable
    {
        private readonly string _connectionString;

        public BizTalkOperations()
            : this(".", "BizTalkMgmtDb")
        {
        }

        public BizTalkOperations(string server, string managementDatabase)
        {
            _connectionString = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = managementDatabase, IntegratedSecurity = true, ConnectTimeout = 5 }.ConnectionString;
        }

        /// <summary>
        /// Unlike the real class, which lists the group's service instances, this stub never
        /// returns instances, and the instance ids passed to the calls below are ignored.
        /// </summary>
        public IEnumerable<MessageBoxServiceInstance> GetServiceInstances() => Reach<IEnumerable<MessageBoxServiceInstance>>();

        public MessageBoxServiceInstance GetServiceInstance(Guid serviceInstanceId) => Reach<MessageBoxServiceInstance>();

        public void TerminateInstance(Guid serviceInstanceId) => Reach<object>();

        public void SuspendInstance(Guid serviceInstanceId) => Reach<object>();

        public void ResumeInstance(Guid serviceInstanceId) => Reach<object>();

        public void Dispose()
        {
        }

        /// <summary>
        /// Every message box call ends here. It opens a SQL connection to the management database
        /// with integrated security and a 5-second timeout, so a missing server or database
        /// surfaces as a SqlException. If the connection opens, it throws NotSupportedException,
        /// where the real class would go on to read or change service instances in the message box.
        /// </summary>
        private T Reach<T>()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
            }
            throw new NotSupportedException("The BizTalk message box is not part of this stand-in.");
        }
    }

    public class MessageBoxServiceInstance
    {
        public Guid ID { get; set; }
        public Guid ServiceTypeID { get; set; }
        public InstanceStatus InstanceStatus { get; set; }
        public ServiceClass Class { get; set; }
        public string Application { get; set; }
        public string HostName { get; set; }
        public string ProcessingServer { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorDescription { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime SuspendTime { get; set; }
        public string ServiceType { get; set; }
        public string URI { get; set; }
        public string Adapter { get; set; }
        public int ErrorCategory { get; set; }
        public string CurrentProcessingServer { get; set; }
        public string ErrorProcessingServer { get; set; }
        public MessageBox MessageBox { get; set; }
        public PendingOperationType PendingOperation { get; set; }
        public List<BizTalkMessage> Messages { get; } = new List<BizTalkMessage>();
    }

    public class MessageBox
    {
        public string DBServer { get; set; }
        public string DBName { get; set; }
    }

    public class BizTalkMessage
    {
        public Guid MessageID { get; set; }
        public string MessageType { get; set; }
        public int PartCount { get; set; }
        public DateTime CreationTime { get; set; }
        public MessageStatus MessageStatus { get; set; }
        public string BodyPartName { get; set; }
        public BizTalkMessageContext Context { get; } = new BizTalkMessageContext();
        public List<BizTalkMessagePart> Parts { get; } = new List<BizTalkMessagePart>();

        public BizTalkMessagePart GetPartByIndex(int index, out string partName)
        {
            var part = Parts[index];
            partName = part.Name;
            return part;
        }
    }

    /// <summary>
    /// The promoted and written properties of a message, by name and namespace.
    /// </summary>
    public class BizTalkMessageContext
    {
        private readonly List<(string Name, string Namespace, object Value)> _properties = new List<(string, string, object)>();

        public uint CountProperties => (uint)_properties.Count;

        public void Write(string name, string ns, object value)
        {
            _properties.RemoveAll(p => p.Name == name && p.Namespace == ns);
            _properties.Add((name, ns, value));
        }

        public object Read(string name, string ns) => _properties.Find(p => p.Name == name && p.Namespace == ns).Value;

        public object ReadAt(int index, out string name, out string ns)
        {
            var property = _properties[index];
            name = property.Name;
            ns = property.Namespace;
            return property.Value;
        }
    }

    public class BizTalkMessagePart
    {
        public string Name { get; set; }
        public string ContentType { get; set; }
        public byte[] Data { get; set; }

        public System.IO.Stream GetOriginalDataStream() => Data == null ? null : new System.IO.MemoryStream(Data, false);
    }

    public class SendPortInstance : MessageBoxServiceInstance
    {
    }

    public enum MessageStatus { Consumed }

    public enum PendingOperationType { None }

    public enum InstanceStatus
    {
        None,
        Active,
        Dehydrated,
        ReadyToRun,
        Suspended,
        SuspendedNotResumable,
        SuspendedResumable = Suspended,
        // the number 044 compares raw instance states with
        Scheduled = 256
    }

    public enum ServiceClass { None, Orchestration, Messaging, IsolatedAdapter, RoutingFailure, Tracking, MSMQT }
}
