// Stand-in for Apache.NMS.AMQP (not served): an NMS connection factory for AMQP 1.0 brokers whose connections, sessions, consumers and producers run over AMQPNetLite.Core.
using System.Collections.Concurrent;
using Amqp;
using Amqp.Framing;

namespace Apache.NMS.AMQP
{
    /// <summary>
    /// Reads the broker address (amqp://host:port, amqps://, or the first of failover:(...)) and the nms.clientId,
    /// nms.requestTimeout, nms.sendTimeout and nms.closeTimeout query options of the connection string.
    /// </summary>
    public class NmsConnectionFactory
    {
        private readonly Uri _brokerUri;

        public NmsConnectionFactory(string brokerUri)
        {
            var uri = brokerUri.Trim();
            if (uri.StartsWith("failover:", StringComparison.OrdinalIgnoreCase))
            {
                // A failover URI gives only its first broker address in this stub, and no
                // reconnect is ever tried. The Apache.NMS.AMQP failover provider works through the
                // listed brokers and reconnects when a connection drops.
                uri = uri.Substring("failover:".Length).Trim('(', ')');
                uri = uri.Split(',')[0].Split(')')[0];
            }
            _brokerUri = new Uri(uri);
            foreach (var option in _brokerUri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = option.Split('=', 2);
                var value = pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : string.Empty;
                switch (pair[0])
                {
                    case "nms.clientId": ClientId = value; break;
                    case "nms.requestTimeout": RequestTimeout = long.Parse(value); break;
                    case "nms.sendTimeout": SendTimeout = long.Parse(value); break;
                    case "nms.closeTimeout": CloseTimeout = long.Parse(value); break;
                }
            }
        }

        public string ClientId { get; set; }

        /// <summary>Milliseconds; negative means no limit.</summary>
        public long RequestTimeout { get; set; } = -1;

        /// <summary>Milliseconds; negative means no limit.</summary>
        public long SendTimeout { get; set; } = -1;

        public long CloseTimeout { get; set; } = 60_000;

        public IConnection CreateConnection(string userName, string password)
        {
            var scheme = _brokerUri.Scheme.Equals("amqps", StringComparison.OrdinalIgnoreCase) ? "AMQPS" : "AMQP";
            var port = _brokerUri.IsDefaultPort || _brokerUri.Port < 0 ? (scheme == "AMQPS" ? 5671 : 5672) : _brokerUri.Port;
            var address = string.IsNullOrEmpty(userName)
                ? new Address(_brokerUri.Host, port, null, null, "/", scheme)
                : new Address(_brokerUri.Host, port, userName, password, "/", scheme);
            try
            {
                var connection = new Connection(address, null, new Open { ContainerId = ClientId ?? "nms-" + Guid.NewGuid().ToString("N"), HostName = _brokerUri.Host }, null);
                return new AmqpConnection(connection, this);
            }
            catch (Exception ex)
            {
                throw new NMSConnectionException($"Could not connect to the AMQP broker at {_brokerUri.Host}:{port}: {ex.Message}", ex);
            }
        }

        public Task<IConnection> CreateConnectionAsync(string userName, string password) => Task.Run(() => CreateConnection(userName, password));
    }

    internal sealed class AmqpConnection : IConnection
    {
        private readonly Connection _connection;
        private readonly ConcurrentBag<AmqpSession> _sessions = new();

        internal AmqpConnection(Connection connection, NmsConnectionFactory factory)
        {
            _connection = connection;
            Factory = factory;
            _connection.Closed += (_, error) => { if (error != null) ExceptionListener?.Invoke(new NMSException(error.Description ?? error.Condition.ToString())); };
        }

        internal NmsConnectionFactory Factory { get; }

        internal bool Started { get; private set; }

        public TimeSpan RequestTimeout { get; set; }
        public event ExceptionListener ExceptionListener;
        /// <summary>
        /// This stub discards interruption and resumption listeners. The Apache.NMS.AMQP connection
        /// raises them when its failover transport loses a broker and regains one.
        /// </summary>
        public event ConnectionInterruptedListener ConnectionInterruptedListener { add { } remove { } }
        public event ConnectionResumedListener ConnectionResumedListener { add { } remove { } }

        /// <summary>Consumers hand messages to their listeners only once the connection is started.</summary>
        public void Start()
        {
            Started = true;
            foreach (var session in _sessions) session.Deliver();
        }

        public Task StartAsync() { Start(); return Task.CompletedTask; }

        public void Stop() => Started = false;

        public ISession CreateSession() => CreateSession(AcknowledgementMode.AutoAcknowledge);

        public ISession CreateSession(AcknowledgementMode acknowledgementMode)
        {
            var session = new AmqpSession(this, new Session(_connection), acknowledgementMode);
            _sessions.Add(session);
            return session;
        }

        public Task<ISession> CreateSessionAsync(AcknowledgementMode acknowledgementMode) => Task.FromResult(CreateSession(acknowledgementMode));

        public void Close()
        {
            if (!_connection.IsClosed) _connection.Close(TimeSpan.FromMilliseconds(Factory.CloseTimeout));
        }

        public void Dispose() => Close();
    }

    internal sealed class AmqpQueue : IQueue
    {
        public AmqpQueue(string name) => QueueName = name;
        public string QueueName { get; }
        public override string ToString() => QueueName;
        public void Dispose() { }
    }

    internal sealed class AmqpSession : ISession
    {
        private readonly AmqpConnection _connection;
        private readonly Session _session;
        private readonly AcknowledgementMode _mode;
        private readonly ConcurrentBag<AmqpConsumer> _consumers = new();

        internal AmqpSession(AmqpConnection connection, Session session, AcknowledgementMode mode)
        {
            _connection = connection;
            _session = session;
            _mode = mode;
        }

        internal void Deliver()
        {
            foreach (var consumer in _consumers) consumer.Deliver();
        }

        public IQueue GetQueue(string name) => new AmqpQueue(name);
        public Task<IQueue> GetQueueAsync(string name) => Task.FromResult(GetQueue(name));
        /// <summary>
        /// This stub refuses topics, whereas an Apache.NMS.AMQP session returns a topic destination
        /// for the name.
        /// </summary>
        public ITopic GetTopic(string name) => throw new NotSupportedException("Topics are not used over AMQP here");

        public IMessageProducer CreateProducer(IDestination destination) =>
            new AmqpProducer(new SenderLink(_session, "sender-" + Guid.NewGuid().ToString("N"), destination.ToString()), destination, _connection.Factory);

        public Task<IMessageProducer> CreateProducerAsync(IDestination destination) => Task.Run(() => CreateProducer(destination));

        public IMessageConsumer CreateConsumer(IDestination destination)
        {
            var consumer = new AmqpConsumer(new ReceiverLink(_session, "receiver-" + Guid.NewGuid().ToString("N"), destination.ToString()), _connection, _mode);
            _consumers.Add(consumer);
            return consumer;
        }

        public Task<IMessageConsumer> CreateConsumerAsync(IDestination destination, string selector) =>
            selector == null ? Task.Run(() => CreateConsumer(destination)) : throw new NotSupportedException("Selectors are not used over AMQP here");

        public IQueueBrowser CreateBrowser(IQueue queue) => throw new NotSupportedException("Queue browsing is not used over AMQP here");
        public Task<IQueueBrowser> CreateBrowserAsync(IQueue queue) => throw new NotSupportedException("Queue browsing is not used over AMQP here");

        public ITextMessage CreateTextMessage(string text) => new AmqpTextMessage { Text = text };
        public Task<ITextMessage> CreateTextMessageAsync() => Task.FromResult<ITextMessage>(new AmqpTextMessage());
        public Task<ITextMessage> CreateTextMessageAsync(string text) => Task.FromResult(CreateTextMessage(text));
        public Task<IBytesMessage> CreateBytesMessageAsync(byte[] body) => Task.FromResult<IBytesMessage>(new AmqpBytesMessage { Content = body });

        public Task RecoverAsync()
        {
            foreach (var consumer in _consumers) consumer.Recover();
            return Task.CompletedTask;
        }

        public void Close()
        {
            foreach (var consumer in _consumers) consumer.Close();
            if (!_session.IsClosed) _session.Close();
        }

        public void Dispose() => Close();
    }

    internal sealed class AmqpConsumer : IMessageConsumer
    {
        private const int Credit = 100;
        private readonly ReceiverLink _receiver;
        private readonly AmqpConnection _connection;
        private readonly AcknowledgementMode _mode;
        private readonly ConcurrentDictionary<Message, bool> _unsettled = new();
        private MessageListener _listener;
        private bool _receiving;

        internal AmqpConsumer(ReceiverLink receiver, AmqpConnection connection, AcknowledgementMode mode)
        {
            _receiver = receiver;
            _connection = connection;
            _mode = mode;
        }

        public event MessageListener Listener
        {
            add { _listener += value; Deliver(); }
            remove { _listener -= value; }
        }

        /// <summary>
        /// Attaching an async listener throws in this stub. Apache.NMS.AMQP consumers of the NMS 2
        /// API accept async listeners.
        /// </summary>
        public event AsyncMessageListener AsyncListener { add => throw new NotSupportedException("Use Listener over AMQP here"); remove { } }

        /// <summary>Grants the broker credit once the connection is started and a listener is attached.</summary>
        internal void Deliver()
        {
            if (_receiving || _listener == null || !_connection.Started) return;
            _receiving = true;
            _receiver.Start(Credit, (link, message) =>
            {
                var nmsMessage = AmqpMessages.FromAmqp(message);
                if (_mode == AcknowledgementMode.IndividualAcknowledge)
                {
                    _unsettled[message] = true;
                    nmsMessage.Acknowledger = () => { if (_unsettled.TryRemove(message, out _)) link.Accept(message); };
                }
                try
                {
                    _listener?.Invoke(nmsMessage);
                    if (_mode == AcknowledgementMode.AutoAcknowledge) link.Accept(message);
                }
                catch
                {
                    if (_mode == AcknowledgementMode.AutoAcknowledge) link.Release(message);
                }
            });
        }

        /// <summary>Releases every delivered and unacknowledged message, which the broker then delivers again.</summary>
        internal void Recover()
        {
            foreach (var message in _unsettled.Keys)
            {
                if (_unsettled.TryRemove(message, out _)) _receiver.Release(message);
            }
        }

        public IMessage Receive(TimeSpan timeout)
        {
            var message = _receiver.Receive(timeout);
            if (message == null) return null;
            var nmsMessage = AmqpMessages.FromAmqp(message);
            _receiver.Accept(message);
            return nmsMessage;
        }

        public Task<IMessage> ReceiveAsync(TimeSpan timeout) => Task.Run(() => Receive(timeout));

        public void Close()
        {
            if (!_receiver.IsClosed) _receiver.Close();
        }

        public void Dispose() => Close();
    }

    internal sealed class AmqpProducer : IMessageProducer
    {
        private readonly SenderLink _sender;
        private readonly IDestination _destination;
        private readonly NmsConnectionFactory _factory;

        internal AmqpProducer(SenderLink sender, IDestination destination, NmsConnectionFactory factory)
        {
            _sender = sender;
            _destination = destination;
            _factory = factory;
        }

        public void Send(IDestination destination, IMessage message)
        {
            if (destination != null && destination.ToString() != _destination.ToString())
                throw new NotSupportedException("This producer sends to " + _destination);
            _sender.Send(AmqpMessages.ToAmqp(message), _factory.SendTimeout < 0 ? Timeout.InfiniteTimeSpan : TimeSpan.FromMilliseconds(_factory.SendTimeout));
        }

        public Task SendAsync(IMessage message) => Task.Run(() => Send(null, message));

        public Task<ITextMessage> CreateTextMessageAsync() => Task.FromResult<ITextMessage>(new AmqpTextMessage());

        public void Dispose()
        {
            if (!_sender.IsClosed) _sender.Close();
        }
    }

    internal class AmqpNmsMessage : IMessage
    {
        internal Action Acknowledger;

        public string NMSMessageId { get; internal set; }
        public string NMSCorrelationID { get; set; }
        public DateTime NMSTimestamp { get; internal set; }
        public MsgPriority NMSPriority { get; set; } = MsgPriority.Normal;
        public MsgDeliveryMode NMSDeliveryMode { get; set; } = MsgDeliveryMode.Persistent;
        public IDestination NMSReplyTo { get; set; }
        public string NMSType { get; set; }
        public IPrimitiveMap Properties { get; } = new Apache.NMS.Util.PrimitiveMap();
        public TimeSpan NMSTimeToLive { get; set; }

        public Task AcknowledgeAsync()
        {
            Acknowledger?.Invoke();
            return Task.CompletedTask;
        }
    }

    internal sealed class AmqpTextMessage : AmqpNmsMessage, ITextMessage
    {
        public string Text { get; set; }
    }

    internal sealed class AmqpBytesMessage : AmqpNmsMessage, IBytesMessage
    {
        public byte[] Content { get; set; }
    }

    internal static class AmqpMessages
    {
        /// <summary>A string body (AmqpValue) or a Data section becomes a text or bytes message; the application properties become the NMS properties.</summary>
        internal static AmqpNmsMessage FromAmqp(Message message)
        {
            AmqpNmsMessage nmsMessage = message.Body switch
            {
                byte[] bytes => new AmqpBytesMessage { Content = bytes },
                string text => new AmqpTextMessage { Text = text },
                null => new AmqpTextMessage { Text = string.Empty },
                var other => new AmqpTextMessage { Text = other.ToString() },
            };
            nmsMessage.NMSMessageId = message.Properties?.GetMessageId()?.ToString();
            nmsMessage.NMSCorrelationID = message.Properties?.GetCorrelationId()?.ToString();
            if (message.Properties != null && message.Properties.CreationTime != default) nmsMessage.NMSTimestamp = message.Properties.CreationTime;
            if (message.Header != null && message.Header.Ttl > 0) nmsMessage.NMSTimeToLive = TimeSpan.FromMilliseconds(message.Header.Ttl);
            if (message.ApplicationProperties != null)
            {
                foreach (var key in message.ApplicationProperties.Map.Keys)
                {
                    nmsMessage.Properties[key.ToString()] = message.ApplicationProperties.Map[key];
                }
            }
            return nmsMessage;
        }

        internal static Message ToAmqp(IMessage message)
        {
            var amqp = message switch
            {
                ITextMessage text => new Message(text.Text),
                IBytesMessage bytes => new Message { BodySection = new Data { Binary = bytes.Content ?? Array.Empty<byte>() } },
                _ => throw new NotSupportedException("Only text and bytes messages are sent over AMQP here"),
            };
            amqp.Properties = new Properties { MessageId = message.NMSMessageId ?? "ID:" + Guid.NewGuid().ToString("N"), CorrelationId = message.NMSCorrelationID };
            amqp.Header = new Header { Durable = message.NMSDeliveryMode == MsgDeliveryMode.Persistent };
            if (message.NMSTimeToLive > TimeSpan.Zero) amqp.Header.Ttl = (uint)message.NMSTimeToLive.TotalMilliseconds;
            if (message.Properties.Count > 0)
            {
                amqp.ApplicationProperties = new ApplicationProperties();
                foreach (var key in message.Properties.Keys) amqp.ApplicationProperties[key.ToString()] = message.Properties[key.ToString()];
            }
            return amqp;
        }
    }
}
