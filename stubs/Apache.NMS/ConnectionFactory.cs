// Stand-in for Apache.NMS.ActiveMQ (not served): the connection factory. It speaks STOMP 1.1, not OpenWire, to the broker's STOMP connector.
// This is the one place that maps the broker URIs the settings hold to that connector (StompEndpoints): activemq:tcp://host:61616,
// tcp://host:61616 and failover:(tcp://a:61616,tcp://b:61616)?... become each host on port 61613 (ActiveMQ's STOMP port) when the URI
// names OpenWire's 61616 or no port; any other port is taken as the broker's STOMP port itself.
using System.Net.Sockets;

namespace Apache.NMS.ActiveMQ
{
    public class PrefetchPolicy
    {
        /// <summary>How many messages the broker sends a queue consumer ahead of its acknowledgements.</summary>
        public int QueuePrefetch { get; set; } = 1000;
    }

    public class ConnectionFactory
    {
        public const int OpenWirePort = 61616;
        public const int StompPort = 61613;

        public ConnectionFactory() { }

        public ConnectionFactory(Uri brokerUri) { BrokerUri = brokerUri; }

        public Uri BrokerUri { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>Listeners are always called on their consumer's own thread here.</summary>
        public bool DispatchAsync { get; set; }

        /// <summary>Sends without waiting for the broker's receipt.</summary>
        public bool AsyncSend { get; set; }

        public PrefetchPolicy PrefetchPolicy { get; } = new PrefetchPolicy();

        public IConnection CreateConnection() => CreateConnection(UserName, Password);

        public Task<IConnection> CreateConnectionAsync() => Task.Run(() => CreateConnection());

        /// <summary>Opens the first STOMP endpoint that answers and logs in; fails with NMSConnectionException as the client does with no broker.</summary>
        public IConnection CreateConnection(string userName, string password)
        {
            Exception error = null;
            foreach (var (host, port) in StompEndpoints(BrokerUri))
            {
                var client = new TcpClient();
                try
                {
                    var connect = client.ConnectAsync(host, port);
                    if (!connect.Wait(Connection.DefaultRequestTimeout)) throw new TimeoutException($"No answer from {host}:{port}.");
                    return new Connection(client, host, userName, password, AsyncSend, PrefetchPolicy.QueuePrefetch);
                }
                catch (Exception ex)
                {
                    client.Dispose();
                    error = ex is AggregateException aggregate ? aggregate.InnerException : ex;
                    if (error is NMSException) break;
                }
            }
            throw error as NMSConnectionException ?? new NMSConnectionException($"Error connecting to {BrokerUri?.OriginalString}: {error?.Message}", error);
        }

        internal static List<(string Host, int Port)> StompEndpoints(Uri brokerUri)
        {
            var text = brokerUri.OriginalString.Trim();
            if (text.StartsWith("activemq:", StringComparison.OrdinalIgnoreCase)) text = text.Substring("activemq:".Length);
            if (text.StartsWith("failover:", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring("failover:".Length);
                if (text.StartsWith("(")) text = text.Substring(1, Math.Max(text.LastIndexOf(')') - 1, 0));
            }
            var endpoints = new List<(string, int)>();
            foreach (var address in text.Split(','))
            {
                var uri = new Uri(address.Trim());
                endpoints.Add((uri.Host, uri.Port <= 0 || uri.Port == OpenWirePort ? StompPort : uri.Port));
            }
            return endpoints;
        }
    }
}
