// Stand-in for IBM.WMQ.MQQueueManager and MQQueue (IBM MQ .NET client, not served). No queue manager can run
// here: a client connection opens the real TCP connection to the host and port in the properties and fails as
// a client with no queue manager does (MQRC_HOST_NOT_AVAILABLE when nothing listens, MQRC_Q_MGR_NOT_AVAILABLE
// when something does but speaks no MQ); a connection without a host is a local bindings connection, and there
// is no local queue manager either. So no connected instance ever exists, and the members that reach a queue
// manager fail with MQRC_HCONN_ERROR.
using System.Collections;
using System.Net.Sockets;

namespace IBM.WMQ
{
    public class MQQueueManager
    {
        public MQQueueManager(string queueManagerName, Hashtable properties)
        {
            Name = queueManagerName;
            var host = properties[MQC.HOST_NAME_PROPERTY] as string;
            var port = properties[MQC.PORT_PROPERTY] is int p ? p : 1414;
            // A connection name list, "host(port),host(port)": the first entry is tried.
            if (properties[MQC.CONNECTION_NAME_PROPERTY] is string connectionName && connectionName.Length > 0)
            {
                var first = connectionName.Split(',')[0].Trim();
                var open = first.IndexOf('(');
                host = open < 0 ? first : first.Substring(0, open);
                if (open >= 0)
                    port = int.Parse(first.Substring(open + 1).TrimEnd(')'));
            }

            if (string.IsNullOrEmpty(host))
                throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_Q_MGR_NOT_AVAILABLE);

            using (var client = new TcpClient())
            {
                try
                {
                    if (!client.ConnectAsync(host, port).Wait(TimeSpan.FromSeconds(5)))
                        throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_HOST_NOT_AVAILABLE);
                }
                catch (AggregateException)
                {
                    throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_HOST_NOT_AVAILABLE);
                }
            }

            throw new MQException(MQC.MQCC_FAILED, MQC.MQRC_Q_MGR_NOT_AVAILABLE);
        }

        public string Name { get; }

        public bool IsConnected => false;

        public MQQueue AccessQueue(string queueName, int openOptions) => throw NotConnected();

        public void Disconnect()
        {
        }

        public void Commit() => throw NotConnected();

        public void Backout() => throw NotConnected();

        internal static MQException NotConnected() => new MQException(MQC.MQCC_FAILED, MQC.MQRC_HCONN_ERROR);
    }

    public class MQQueue : IDisposable
    {
        private MQQueue()
        {
        }

        public string Name { get; private set; }

        public int CurrentDepth => throw MQQueueManager.NotConnected();

        public void Get(MQMessage message, MQGetMessageOptions getMessageOptions) => throw MQQueueManager.NotConnected();

        public void Put(MQMessage message, MQPutMessageOptions putMessageOptions) => throw MQQueueManager.NotConnected();

        public void Close()
        {
        }

        public void Dispose() => Close();
    }
}
