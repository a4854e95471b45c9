// Stand-in for Apache.NMS.ActiveMQ (not served): the OpenWire connection factory. It opens the broker's TCP port as the client does; no OpenWire is spoken here, so creating a connection fails as with no broker.
using System.Net.Sockets;

namespace Apache.NMS.ActiveMQ
{
    public class ConnectionFactory
    {
        private readonly Uri _brokerUri;

        public ConnectionFactory(Uri brokerUri) { _brokerUri = brokerUri; }

        public string UserName { get; set; }
        public string Password { get; set; }

        public IConnection CreateConnection()
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(_brokerUri.Host, _brokerUri.Port > 0 ? _brokerUri.Port : 61616);
            }
            catch (SocketException ex)
            {
                throw new NMSConnectionException($"Error connecting to {_brokerUri}.", ex);
            }
            throw new NMSConnectionException($"Error connecting to {_brokerUri}: the OpenWire transport is not available in this stand-in.");
        }
    }
}
