// Stand-in for Apache.NMS.ActiveMQ (not served): connection, session, producer, consumer and queue browser over one STOMP 1.1 connection.
// Every subscription acknowledges per message (client-individual): an AutoAcknowledge session acknowledges each message as it is
// handed out, an IndividualAcknowledge session when the caller acknowledges it; what a closed consumer left unacknowledged the broker
// delivers again. A queue browser is the broker's browser subscription, read until its browser:end frame.
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;
using Apache.NMS.ActiveMQ.Commands;

namespace Apache.NMS.ActiveMQ
{
    public class Connection : IConnection
    {
        internal static readonly TimeSpan DefaultRequestTimeout = TimeSpan.FromSeconds(15);

        private readonly TcpClient _client;
        private readonly Stream _input;
        private readonly Stream _output;
        private readonly object _writeLock = new object();
        private readonly ConcurrentDictionary<string, MessageConsumer> _consumers = new ConcurrentDictionary<string, MessageConsumer>();
        private readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> _receipts = new ConcurrentDictionary<string, TaskCompletionSource<bool>>();
        private readonly ManualResetEventSlim _started = new ManualResetEventSlim(false);
        private readonly CancellationTokenSource _closed = new CancellationTokenSource();
        private readonly bool _asyncSend;
        private readonly int _queuePrefetch;
        private int _lastId;
        private volatile bool _closing;

        internal Connection(TcpClient client, string host, string userName, string password, bool asyncSend, int queuePrefetch)
        {
            _client = client;
            _output = client.GetStream();
            _input = new BufferedStream(_output);
            _asyncSend = asyncSend;
            _queuePrefetch = queuePrefetch;

            var connect = new List<(string, string)> { ("accept-version", "1.1"), ("host", host), ("heart-beat", "0,0") };
            if (userName != null) connect.Add(("login", userName));
            if (password != null) connect.Add(("passcode", password));
            Write("CONNECT", connect, null);
            client.ReceiveTimeout = (int)DefaultRequestTimeout.TotalMilliseconds;
            var reply = ReadFrame(out var headers, out var body);
            client.ReceiveTimeout = 0;
            if (reply != "CONNECTED")
            {
                headers.TryGetValue("message", out var message);
                throw new NMSConnectionException($"The broker at {host} refused the connection: {message ?? reply ?? "no answer"}");
            }
            new Thread(ReadLoop) { IsBackground = true, Name = "STOMP " + host }.Start();
        }

        public TimeSpan RequestTimeout { get; set; } = DefaultRequestTimeout;

        public event ExceptionListener ExceptionListener;

        /// <summary>No failover transport here: a lost connection is reported to ExceptionListener and never resumes.</summary>
        public event ConnectionInterruptedListener ConnectionInterruptedListener { add { } remove { } }
        public event ConnectionResumedListener ConnectionResumedListener { add { } remove { } }

        public void Start() => _started.Set();

        public Task StartAsync()
        {
            Start();
            return Task.CompletedTask;
        }

        public void Stop() => _started.Reset();

        public ISession CreateSession() => CreateSession(AcknowledgementMode.AutoAcknowledge);

        public ISession CreateSession(AcknowledgementMode acknowledgementMode) => new Session(this, acknowledgementMode);

        public Task<ISession> CreateSessionAsync(AcknowledgementMode acknowledgementMode) => Task.FromResult(CreateSession(acknowledgementMode));

        public void Close()
        {
            if (_closing) return;
            _closing = true;
            try { Request("DISCONNECT", new List<(string, string)>(), null, true); } catch (Exception) { }
            _client.Dispose();
        }

        public void Dispose() => Close();

        /// <summary>Waits until the connection is started (delivery begins with Start) or closed.</summary>
        internal bool WaitStarted(TimeSpan timeout)
        {
            try { return _started.Wait(timeout, _closed.Token); }
            catch (OperationCanceledException) { return false; }
        }

        internal MessageConsumer Subscribe(Session session, IDestination destination, string selector, bool browser)
        {
            var id = "sub-" + Interlocked.Increment(ref _lastId);
            var consumer = new MessageConsumer(this, session, id, browser);
            _consumers[id] = consumer;
            var headers = new List<(string, string)> { ("id", id), ("destination", ((ActiveMQDestination)destination).StompName), ("ack", browser ? "auto" : "client-individual") };
            if (selector != null) headers.Add(("selector", selector));
            if (browser) headers.Add(("browser", "true"));
            else if (destination is IQueue) headers.Add(("activemq.prefetchSize", _queuePrefetch.ToString()));
            try { Request("SUBSCRIBE", headers, null, true); }
            catch { _consumers.TryRemove(id, out _); throw; }
            return consumer;
        }

        internal void Unsubscribe(string id)
        {
            if (_consumers.TryRemove(id, out _) && !_closed.IsCancellationRequested)
            {
                try { Request("UNSUBSCRIBE", new List<(string, string)> { ("id", id) }, null, false); } catch (Exception) { }
            }
        }

        internal void Acknowledge(string subscription, string messageId) =>
            Request("ACK", new List<(string, string)> { ("subscription", subscription), ("message-id", messageId) }, null, false);

        /// <summary>A text message goes without content-length (the broker reads it as text), any other body with it (bytes).</summary>
        internal void Send(IDestination destination, IMessage message)
        {
            var headers = new List<(string, string)>
            {
                ("destination", ((ActiveMQDestination)destination).StompName),
                ("persistent", message.NMSDeliveryMode == MsgDeliveryMode.Persistent ? "true" : "false"),
                ("priority", ((int)message.NMSPriority).ToString())
            };
            if (message.NMSCorrelationID != null) headers.Add(("correlation-id", message.NMSCorrelationID));
            if (message.NMSType != null) headers.Add(("type", message.NMSType));
            if (message.NMSReplyTo is ActiveMQDestination replyTo) headers.Add(("reply-to", replyTo.StompName));
            foreach (string key in message.Properties.Keys)
                headers.Add((key, Convert.ToString(message.Properties[key], System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty));
            byte[] body;
            if (message is ITextMessage text) body = Encoding.UTF8.GetBytes(text.Text ?? string.Empty);
            else
            {
                body = (message as ActiveMQMessage)?.Content ?? Array.Empty<byte>();
                headers.Add(("content-length", body.Length.ToString()));
            }
            Request("SEND", headers, body, !_asyncSend);
        }

        /// <summary>Writes a frame; with a receipt, waits for the broker's RECEIPT (or ERROR) up to RequestTimeout.</summary>
        private void Request(string command, List<(string, string)> headers, byte[] body, bool receipt)
        {
            if (_closed.IsCancellationRequested) throw new NMSConnectionException("The connection to the broker is closed.");
            if (!receipt)
            {
                Write(command, headers, body);
                return;
            }
            var id = "r-" + Interlocked.Increment(ref _lastId);
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _receipts[id] = answer;
            headers.Add(("receipt", id));
            Write(command, headers, body);
            if (!answer.Task.Wait(RequestTimeout))
            {
                _receipts.TryRemove(id, out _);
                throw new NMSException($"The broker did not answer {command} within {RequestTimeout}.");
            }
        }

        private void Write(string command, List<(string Key, string Value)> headers, byte[] body)
        {
            var escape = command != "CONNECT";
            var text = new StringBuilder(command).Append('\n');
            foreach (var header in headers)
                text.Append(escape ? Escape(header.Key) : header.Key).Append(':').Append(escape ? Escape(header.Value) : header.Value).Append('\n');
            var frame = new MemoryStream();
            var head = Encoding.UTF8.GetBytes(text.Append('\n').ToString());
            frame.Write(head, 0, head.Length);
            if (body != null) frame.Write(body, 0, body.Length);
            frame.WriteByte(0);
            lock (_writeLock) frame.WriteTo(_output);
        }

        private void ReadLoop()
        {
            Exception error = null;
            try
            {
                string command;
                while ((command = ReadFrame(out var headers, out var body)) != null)
                {
                    headers.TryGetValue("receipt-id", out var receipt);
                    if (command == "MESSAGE" && headers.TryGetValue("subscription", out var subscription) && _consumers.TryGetValue(subscription, out var consumer))
                        consumer.Deliver(headers, body);
                    else if (command == "RECEIPT" && receipt != null && _receipts.TryRemove(receipt, out var answer))
                        answer.TrySetResult(true);
                    else if (command == "ERROR")
                    {
                        var failure = new NMSException(headers.TryGetValue("message", out var message) ? message : Encoding.UTF8.GetString(body));
                        if (receipt != null && _receipts.TryRemove(receipt, out var failed)) failed.TrySetException(failure);
                        else ExceptionListener?.Invoke(failure);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            _closed.Cancel();
            var lost = new NMSConnectionException("The connection to the broker is closed.", error);
            foreach (var receipt in _receipts.Keys)
                if (_receipts.TryRemove(receipt, out var answer)) answer.TrySetException(lost);
            foreach (var consumer in _consumers.Values) consumer.Complete();
            if (!_closing) ExceptionListener?.Invoke(lost);
        }

        /// <summary>Reads one frame: command line, headers (the first of a repeated name wins), body by content-length or up to NUL.</summary>
        private string ReadFrame(out Dictionary<string, string> headers, out byte[] body)
        {
            headers = new Dictionary<string, string>();
            body = null;
            string line;
            do
            {
                line = ReadLine();
                if (line == null) return null;
            } while (line.Length == 0);
            var command = line;
            while (!string.IsNullOrEmpty(line = ReadLine()))
            {
                var colon = line.IndexOf(':');
                if (colon <= 0) continue;
                var key = Unescape(line.Substring(0, colon));
                if (!headers.ContainsKey(key)) headers[key] = Unescape(line.Substring(colon + 1));
            }
            if (line == null) return null;
            var content = new MemoryStream();
            if (headers.TryGetValue("content-length", out var length) && int.TryParse(length, out var count))
            {
                var buffer = new byte[count];
                for (int read = 0, n; read < count; read += n)
                    if ((n = _input.Read(buffer, read, count - read)) == 0) return null;
                content.Write(buffer, 0, count);
                if (_input.ReadByte() < 0) return null;
            }
            else
            {
                int b;
                while ((b = _input.ReadByte()) > 0) content.WriteByte((byte)b);
                if (b < 0) return null;
            }
            body = content.ToArray();
            return command;
        }

        private string ReadLine()
        {
            var bytes = new MemoryStream();
            int b;
            while ((b = _input.ReadByte()) != '\n')
            {
                if (b < 0) return null;
                bytes.WriteByte((byte)b);
            }
            var line = Encoding.UTF8.GetString(bytes.ToArray());
            return line.EndsWith("\r") ? line.Substring(0, line.Length - 1) : line;
        }

        private static string Escape(string value) => value.Replace("\\", "\\\\").Replace("\n", "\\n").Replace(":", "\\c");

        private static string Unescape(string value)
        {
            if (value.IndexOf('\\') < 0) return value;
            var text = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] != '\\' || i + 1 == value.Length) { text.Append(value[i]); continue; }
                var next = value[++i];
                text.Append(next == 'n' ? '\n' : next == 'c' ? ':' : next == 'r' ? '\r' : next);
            }
            return text.ToString();
        }
    }

    public class Session : ISession
    {
        private readonly Connection _connection;
        private readonly ConcurrentDictionary<MessageConsumer, bool> _consumers = new ConcurrentDictionary<MessageConsumer, bool>();

        internal Session(Connection connection, AcknowledgementMode acknowledgementMode)
        {
            _connection = connection;
            AcknowledgementMode = acknowledgementMode;
        }

        public AcknowledgementMode AcknowledgementMode { get; }

        public IQueue GetQueue(string name) => new ActiveMQQueue(name);

        public ITopic GetTopic(string name) => new ActiveMQTopic(name);

        public IMessageProducer CreateProducer(IDestination destination) => new MessageProducer(_connection, destination);

        public Task<IMessageProducer> CreateProducerAsync(IDestination destination) => Task.FromResult(CreateProducer(destination));

        public IMessageConsumer CreateConsumer(IDestination destination) => Subscribe(destination, null, false);

        public Task<IMessageConsumer> CreateConsumerAsync(IDestination destination, string selector) =>
            Task.Run(() => (IMessageConsumer)Subscribe(destination, selector, false));

        public IQueueBrowser CreateBrowser(IQueue queue) => new QueueBrowser(this, queue);

        public Task<IQueueBrowser> CreateBrowserAsync(IQueue queue) => Task.FromResult(CreateBrowser(queue));

        public ITextMessage CreateTextMessage(string text) => new ActiveMQTextMessage { Text = text };

        public Task<IQueue> GetQueueAsync(string name) => Task.FromResult(GetQueue(name));

        public Task<ITextMessage> CreateTextMessageAsync() => Task.FromResult<ITextMessage>(new ActiveMQTextMessage());

        public Task<ITextMessage> CreateTextMessageAsync(string text) => Task.FromResult(CreateTextMessage(text));

        public Task<IBytesMessage> CreateBytesMessageAsync(byte[] body) => Task.FromResult<IBytesMessage>(new ActiveMQBytesMessage { Content = body });

        /// <summary>No caller recovers an ActiveMQ session; over STOMP an unacknowledged message returns to the queue when its subscription closes.</summary>
        public Task RecoverAsync() => throw new NotSupportedException("Session recovery is not available over STOMP");

        internal MessageConsumer Subscribe(IDestination destination, string selector, bool browser)
        {
            var consumer = _connection.Subscribe(this, destination, selector, browser);
            _consumers[consumer] = true;
            return consumer;
        }

        internal void Forget(MessageConsumer consumer) => _consumers.TryRemove(consumer, out _);

        public void Close()
        {
            foreach (var consumer in _consumers.Keys) consumer.Close();
        }

        public void Dispose() => Close();
    }

    public class MessageProducer : IMessageProducer
    {
        private readonly Connection _connection;
        private readonly IDestination _destination;

        internal MessageProducer(Connection connection, IDestination destination)
        {
            _connection = connection;
            _destination = destination;
        }

        public void Send(IDestination destination, IMessage message) => _connection.Send(destination, message);

        public Task SendAsync(IMessage message) => Task.Run(() => _connection.Send(_destination, message));

        public Task<ITextMessage> CreateTextMessageAsync() => Task.FromResult<ITextMessage>(new ActiveMQTextMessage());

        /// <summary>
        /// Disposing a producer does nothing in this stub. In Apache.NMS.ActiveMQ it closes the
        /// producer and removes it from its session.
        /// </summary>
        public void Dispose() { }
    }

    public class MessageConsumer : IMessageConsumer
    {
        private readonly Connection _connection;
        private readonly Session _session;
        private readonly string _id;
        private readonly bool _browser;
        private readonly BlockingCollection<ActiveMQMessage> _messages = new BlockingCollection<ActiveMQMessage>();
        private MessageListener _listener;
        private readonly object _dispatchLock = new object();
        private AsyncMessageListener _asyncListener;
        private int _dispatching;

        internal MessageConsumer(Connection connection, Session session, string id, bool browser)
        {
            _connection = connection;
            _session = session;
            _id = id;
            _browser = browser;
        }

        public event MessageListener Listener
        {
            add { _listener += value; Dispatch(); }
            remove { _listener -= value; }
        }

        public event AsyncMessageListener AsyncListener
        {
            add { _asyncListener += value; Dispatch(); }
            remove { _asyncListener -= value; }
        }

        /// <summary>Called on the connection's reader thread for each MESSAGE of this subscription; browser:end closes a browse.</summary>
        internal void Deliver(Dictionary<string, string> headers, byte[] body)
        {
            if (headers.TryGetValue("browser", out var browser) && browser == "end")
            {
                Complete();
                return;
            }
            var message = ActiveMQMessage.FromFrame(headers, body);
            if (!_browser && _session.AcknowledgementMode == AcknowledgementMode.IndividualAcknowledge)
                message.Acknowledger = () => _connection.Acknowledge(_id, message.NMSMessageId);
            try { _messages.Add(message); } catch (InvalidOperationException) { }
        }

        internal void Complete()
        {
            try { _messages.CompleteAdding(); } catch (ObjectDisposedException) { }
        }

        /// <summary>The next message within timeout (null when none came or the consumer is closed).</summary>
        public IMessage Receive(TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            if (!_connection.WaitStarted(timeout)) return null;
            var left = until - DateTime.UtcNow;
            if (!_messages.TryTake(out var message, left < TimeSpan.Zero ? TimeSpan.Zero : left)) return null;
            Handed(message);
            return message;
        }

        public Task<IMessage> ReceiveAsync(TimeSpan timeout) => Task.Run(() => Receive(timeout));

        /// <summary>All messages of a browse, up to its end or the request timeout.</summary>
        internal List<IMessage> Browse()
        {
            var browsed = new List<IMessage>();
            var until = DateTime.UtcNow + _connection.RequestTimeout;
            TimeSpan left;
            while ((left = until - DateTime.UtcNow) > TimeSpan.Zero && _messages.TryTake(out var message, left)) browsed.Add(message);
            return browsed;
        }

        private void Handed(ActiveMQMessage message)
        {
            if (_session.AcknowledgementMode == AcknowledgementMode.AutoAcknowledge)
                _connection.Acknowledge(_id, message.NMSMessageId);
        }

        private void Dispatch()
        {
            if (Interlocked.Exchange(ref _dispatching, 1) == 1) return;
            new Thread(() =>
            {
                while (_connection.WaitStarted(Timeout.InfiniteTimeSpan) && _messages.TryTake(out var message, Timeout.Infinite))
                {
                    var listener = _listener;
                    var asyncListener = _asyncListener;
                    // A message taken while no listener is attached is left unacknowledged: the broker sends it again.
                    if (listener == null && asyncListener == null) continue;
                    lock (_dispatchLock)
                    {
                        try
                        {
                            listener?.Invoke(message);
                            asyncListener?.Invoke(message, CancellationToken.None).GetAwaiter().GetResult();
                        }
                        catch (Exception) { }
                        try { Handed(message); } catch (Exception) { }
                    }
                }
            }) { IsBackground = true, Name = "NMS consumer " + _id }.Start();
        }

        /// <summary>Waits for a listener call in progress (and its acknowledge) before unsubscribing, as a closing consumer does.</summary>
        public void Close()
        {
            lock (_dispatchLock)
            {
                _session.Forget(this);
                _connection.Unsubscribe(_id);
                Complete();
            }
        }

        public void Dispose() => Close();
    }

    public class QueueBrowser : IQueueBrowser
    {
        private readonly Session _session;
        private readonly IQueue _queue;

        internal QueueBrowser(Session session, IQueue queue)
        {
            _session = session;
            _queue = queue;
        }

        /// <summary>Each enumeration browses the queue anew, without consuming any message.</summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            var consumer = _session.Subscribe(_queue, null, true);
            // Here every message of the browse is gathered before the enumerator is returned, and
            // the subscription is closed at once. The gathering is limited to RequestTimeout. The
            // Apache.NMS.ActiveMQ browser yields messages while it is enumerated.
            try { return consumer.Browse().GetEnumerator(); }
            finally { consumer.Close(); }
        }

        public void Dispose() { }
    }
}
