using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MSMQ.Messaging;
using System.IO;
using System.Xml.Serialization;
using System.Transactions;

namespace Gallerel.WebAPICore.Helper
{
    /// <summary>
    /// Wraps one MessageQueue that an instance receives or peeks on asynchronously. The static Send
    /// and Read methods instead open a new MessageQueue for each call.
    /// </summary>
    internal class MSMQHandler
    {
    
        #region Public events...

        /// <summary>
        /// Raised from OnReceiveCompleted with the body's ToString() and the label. It is invoked
        /// directly, so a handler must be attached before StartReceiving.
        /// </summary>
        internal event MessageReceivedEventHandler MessageReceived;

        internal delegate void MessageReceivedEventHandler(object sender, string msg, string msgLabel);
    
        /// <summary>
        /// Hands subscribers the PeekCompletedEventArgs unchanged. A handler must be attached
        /// before StartPeeking, since it is invoked directly.
        /// </summary>
        internal event MessagePeekedEventHandler MessagePeeked;

        internal delegate void MessagePeekedEventHandler(object sender, PeekCompletedEventArgs e);

        #endregion

        #region MessageFormatter enumeration...

        // This enumeration simulates the MessageQueue MessageFormatters because it's not possible to create an
        // array of type IMessageFormatter.
        internal enum MessageFormatters
        {
            /// <summary>
            /// GetMessageFormatter turns each value into its formatter. A value outside this list
            /// falls back to XmlMessageFormatter for strings.
            /// </summary>
            ActiveXMessageFormatter = 0,
            BinaryMessageFormatter = 1,
            ByteArrayUtf8MessageFormatter = 2,
            XmlMessageFormatter = 3,
        }

        #endregion

        #region Private innvariables...

        // Internal message queue variable
        private MessageQueue messageQueue;

        #endregion

        #region Properties...

        internal string FullQueueName
        {
            // Throws NullReferenceException after StopReceiving or StopPeeking, because both set
            // messageQueue to null.
            get { return messageQueue.Path; }
        }

        #endregion

        #region Constructors

        // Init the message queue and specify the formatter to use.
        // Since the MessageQueue formatters are not of the same base class it's not possible
        // to initialize an array with them. Thats why we use a enumeration (MessageFormatter),that 
        // we later convert to the right MessageQueue formatter.
        internal MSMQHandler(string fullQueueName)
        {
            // XmlMessageFormatter with string as its only target type, so received bodies are read
            // back as strings.
            messageQueue = new MessageQueue
            {
                Path = fullQueueName,
                // Set the formatter to use with messages
                Formatter = GetMessageFormatter(MessageFormatters.XmlMessageFormatter)
            };
        }

        #endregion

        #region Constructors

        // Inits the message queue with the given formatter
        internal MSMQHandler(string fullQueueName, MessageFormatters messageFormatter)
        {
            messageQueue =
                new MessageQueue
                {
                    Path = fullQueueName,
                    // Set the formatter to use with messages
                    Formatter = GetMessageFormatter(messageFormatter)
                };
        }

        #endregion

        #region Constructors

        // Inits the message queue with the given formatter
        internal MSMQHandler(string fullQueueName, IMessageFormatter messageFormatter)
        {
            messageQueue =
                new MessageQueue
                {
                    Path = fullQueueName,
                    // Set the formatter to use with messages
                    Formatter = messageFormatter,
                };
        }

        #endregion

        #region Start and stop receiving messages...

        internal void StartReceiving()
        {
            // Subscribe before BeginReceive so the first completion is not missed. Each completion
            // re-arms the receive in OnReceiveCompleted, so one call keeps receiving until
            // StopReceiving.
            messageQueue.ReceiveCompleted += OnReceiveCompleted;
            messageQueue.BeginReceive();
        }

        internal void StopReceiving()
        {
            try
            {
                messageQueue.ReceiveCompleted -= OnReceiveCompleted;
                messageQueue.Dispose();
                // OnReceiveCompleted skips work when this is null, so a completion arriving after
                // Stop is ignored. Start cannot be called again on this instance after Stop.
                messageQueue = null;
            }
            catch
            {
                // Ignore errors, nothing that can be done.
            }
        }

        #endregion

        #region Start and stop peeking messages...

        internal void StartPeeking()
        {
            // Each completion re-arms the peek in its finally block. Peeking leaves the message in
            // the queue, so the next peek can report the same head message again.
            messageQueue.PeekCompleted += OnMessageQueue_PeekCompleted;
            messageQueue.BeginPeek();
        }

        void OnMessageQueue_PeekCompleted(object sender, PeekCompletedEventArgs e)
        {
            try
            {
                // EndPeek completes the asynchronous peek. Subscribers read the message from the
                // event args.
                var message = messageQueue.EndPeek(e.AsyncResult);

                MessagePeeked(sender, e);

            }
            catch
            {
                throw;
            }
            finally
            {
                // Re-arms even when a handler throws. The exception still propagates after this.
                messageQueue.BeginPeek();
            }

        }

        internal void StopPeeking()
        {
            try
            {
                messageQueue.PeekCompleted -= OnMessageQueue_PeekCompleted;
                messageQueue.Dispose();
                messageQueue = null;
            }
            catch
            {
                // Ignore errors, nothing that can be done.
            }
        }
        #endregion

        #region Static SendMessage methods...

        internal static void SendMessage(string fullQueueName, string messageBody, string messageLabel)
        {
            bool isTransactional = false;
            // An active ambient transaction selects MessageQueueTransactionType.Automatic for the
            // send, otherwise the send is non-transactional. Every Send and Read overload makes
            // the same test.
            if (System.Transactions.Transaction.Current != null
                && System.Transactions.Transaction.Current.TransactionInformation.Status ==
                System.Transactions.TransactionStatus.Active)
            {
                isTransactional = true;
            }

            SendMSMQMessage(fullQueueName, messageBody, messageLabel, isTransactional, GetMessageFormatter(MessageFormatters.XmlMessageFormatter));
        }

        internal static void SendMessage(string fullQueueName, string messageBody, string messageLabel, IMessageFormatter messageFormatter)
        {
            bool isTransactional = false;
            if (System.Transactions.Transaction.Current != null
                && System.Transactions.Transaction.Current.TransactionInformation.Status ==
                System.Transactions.TransactionStatus.Active)
            {
                isTransactional = true;
            }

            SendMSMQMessage(fullQueueName, messageBody, messageLabel, isTransactional, messageFormatter);
        }

        internal static void SendMessage(string fullQueueName, byte[] messageBody, string messageLabel)
        {
            var isTransactional = Transaction.Current != null
                                  && Transaction.Current.TransactionInformation.Status == TransactionStatus.Active;

            // Raw bytes pass through without any encoding transformation.
            SendMSMQMessage(fullQueueName, messageBody, messageLabel, isTransactional, new RawBytesMessageFormatter());
        }

        internal static void SendMessage(string fullQueueName, string messageBody, string messageLabel, MessageFormatters messageFormatter)
        {
            bool isTransactional = false;
            if (System.Transactions.Transaction.Current != null
                && System.Transactions.Transaction.Current.TransactionInformation.Status ==
                System.Transactions.TransactionStatus.Active)
            {
                isTransactional = true;
            }

            SendMSMQMessage(fullQueueName, messageBody, messageLabel, isTransactional, GetMessageFormatter(messageFormatter));
        }

        #endregion

        #region Static ReadMessage methods...

        /// <summary>
        /// Read message messageBody from Queue.
        /// </summary>
        internal static bool ReadMessage(string fullQueueName, TimeSpan timeSpan, out string message)
        {
            // The label is read and discarded.
            return ReadMessage(fullQueueName, timeSpan, out message, out _);
        }

        /// <summary>
        /// Read message messageBody and messageLabel from Queue.
        /// </summary>
        internal static bool ReadMessage(string fullQueueName, TimeSpan timeSpan, out string messageBody, out string messageLabel)
        {
            bool isTransactional = false;
            if (System.Transactions.Transaction.Current != null
                && System.Transactions.Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
            {
                isTransactional = true;
            }

            // On false, ReadNextMSMQMessage has already set both outputs to null.
            if (ReadNextMSMQMessage(fullQueueName, timeSpan, isTransactional, GetMessageFormatter(MessageFormatters.XmlMessageFormatter), out messageBody, out messageLabel))
            {
                return true;
            }
            else
            {
                messageBody = messageBody;
                messageLabel = messageLabel;
                return false;
            }
        }

        /// <summary>
        /// Read message messageBody and messageLabel from Queue.
        /// </summary>
        internal static bool ReadMessage(string fullQueueName, TimeSpan timeSpan, IMessageFormatter messageFormatter, out string messageBody, out string messageLabel)
        {
            bool isTransactional = false;
            if (System.Transactions.Transaction.Current != null
                && System.Transactions.Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
            {
                isTransactional = true;
            }

            if (ReadNextMSMQMessage(fullQueueName, timeSpan, isTransactional, messageFormatter, out messageBody, out messageLabel))
            {
                return true;
            }
            else
            {
                messageBody = messageBody;
                messageLabel = messageLabel;
                return false;
            }
        }


        /// <summary>
        /// Read message messageBody and messageLabel from Queue.
        /// </summary>
        internal static bool ReadMessage(string fullQueueName, TimeSpan timeSpan, MessageFormatters messageFormatter, out string messageBody, out string messageLabel)
        {
            bool isTransactional = false;
            if (Transaction.Current != null
                && Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
            {
                isTransactional = true;
            }

            if (ReadNextMSMQMessage(fullQueueName, timeSpan, isTransactional, GetMessageFormatter(messageFormatter), out messageBody, out messageLabel))
            {
                return true;
            }
            else
            {
                messageBody = messageBody;
                messageLabel = messageLabel;
                return false;
            }
        }

        #endregion

        #region Receive message events...

        private void OnReceiveCompleted(Object source, ReceiveCompletedEventArgs asyncResult)
        {
            if (messageQueue != null)
            {
                // EndReceive completes the asynchronous receive, which removes the message from
                // the queue.
                var message = messageQueue.EndReceive(asyncResult.AsyncResult);

                try
                {
                    // Invoke the sub
                    MessageReceived(this, message.Body.ToString(), message.Label);

                }
                catch (System.Exception)
                {
                    throw;
                }
                finally
                {
                    // Start receiving messages again
                    messageQueue.BeginReceive();
                }
            }
        }
        #endregion

        #region SendMSMQMessage...

        /// <summary>
        /// The formatter goes to the Message constructor, so it serializes the body. The temporary
        /// queue's own formatter is not used for the send.
        /// </summary>
        private static void SendMSMQMessage(string fullQueueName, object messageBody, string messageLabel,
            bool isTransactional, IMessageFormatter messageFormatter)
        {
            try
            {
                using var tempQueue = new MessageQueue();
                var message = new Message(messageBody, messageFormatter);
                tempQueue.Path = fullQueueName;

                if (isTransactional)
                {
                    tempQueue.Send(message, messageLabel, MessageQueueTransactionType.Automatic);
                }
                else
                {
                    tempQueue.Send(message, messageLabel);
                }
            }
            catch (System.Exception ex)
            {
                // A byte[] body is reported by its length only, so raw bytes never end up in the
                // exception text.
                string bodySummary = messageBody is byte[] bytes ? $"{bytes.Length} bytes" : messageBody?.ToString();
                throw new System.Exception($"Error in MSMQHandler.SendMSMQMessage. FullQueueName: {fullQueueName} MessageBody: {bodySummary} MessageLabel: {messageLabel} IsTransactional: {isTransactional} MessageFormatter: {messageFormatter.GetType()}", ex);
            }
        }

        /// <summary>
        /// Returns false only when a received message has a null Body. When nothing arrives within
        /// timeSpan, Receive throws, and that surfaces as the wrapped exception rather than as
        /// false.
        /// </summary>
        private static bool ReadNextMSMQMessage(
            string fullQueueName, 
            TimeSpan timeSpan, 
            bool isTransactional, 
            IMessageFormatter messageFormatter,
            out string messageBody, 
            out string messageLabel)
        {
            Message message = null;
            try
            {
                using var tempQueue = new MessageQueue()
                {
                    Path = fullQueueName,
                    Formatter = messageFormatter
                };

                if (isTransactional)
                {
                    // Open the queue retry and get the next message
                    message = tempQueue.Receive(
                        timeSpan,
                        MessageQueueTransactionType.Automatic
                        );

                }
                else
                {
                    // Open the queue retry and get the next message
                    message = tempQueue.Receive(timeSpan);
                }
            }
            catch (System.Exception ex)
            {
                // Logged to the console before being wrapped, so the inner error appears even if
                // the caller swallows the exception.
                Console.WriteLine(ex.ToString());
                throw new System.Exception($"Error in MSMQHandler.ReadNextMSMQMessage. Failed to read message from queue '{fullQueueName}'", ex);
            }

            // message is non-null here, because Receive either returns a message or throws into
            // the catch above.
            if (message.Body != null)
            {
                messageBody = message.Body.ToString();
                messageLabel = message.Label.ToString();
                return true;
            }

            messageBody = null;
            messageLabel = null;
            return false;
        }

        #endregion

        #region Get appropriate message formatter...

        /// <summary>
        /// Returns a new formatter instance on every call.
        /// </summary>
        private static IMessageFormatter GetMessageFormatter(MessageFormatters messageFormatter)
        {
            switch (messageFormatter)
            {
                case MessageFormatters.ActiveXMessageFormatter:
                    return new ActiveXMessageFormatter();

                case MessageFormatters.BinaryMessageFormatter:
                    return new BinaryMessageFormatter();

                case MessageFormatters.ByteArrayUtf8MessageFormatter:
                    return new ByteArrayUtf8MessageFormatter();
                
                case MessageFormatters.XmlMessageFormatter:
                    // string is the only target type, so a body serialized as any other type
                    // cannot be read with this formatter.
                    return new XmlMessageFormatter(new[] { typeof(string) });

                default:
                    return new XmlMessageFormatter(new[] { typeof(string) });
            }
        }
        #endregion
    }

    /// <summary>
    /// Takes a raw byte array and writes it into the MSMQ message body stream unchanged,
    /// with no encoding, no padding and no trimming.
    ///
    /// Must be used on both the send and the read side so the bytes round-trip exactly.
    /// Bypasses any normalization that MSMQ's built-in formatters might apply to non-ASCII content.
    /// </summary>
    public class RawBytesMessageFormatter : IMessageFormatter, System.ICloneable
    {
        public void Write(Message msg, object obj)
        {
            // A null obj writes an empty body. Any value that is not a byte[] throws
            // InvalidCastException.
            var bytes = (byte[])obj ?? Array.Empty<byte>();
            msg.BodyStream = new MemoryStream(bytes);
        }

        public object Read(Message msg)
        {
            using var ms = new MemoryStream();
            // Copies from the body stream's current position to its end.
            msg.BodyStream.CopyTo(ms);
            return ms.ToArray();
        }

        /// <summary>
        /// Always true, so this formatter accepts a message no matter how it was written.
        /// </summary>
        public bool CanRead(Message msg) => true;

        public object Clone() => new RawBytesMessageFormatter();
    }

    /// <summary>
    /// Can be used when the content are not ASCII.
    /// </summary>
    public class ByteArrayMessageFormatter : IMessageFormatter, ICloneable
    {

        private readonly Encoding standardEncoding;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ByteArrayMessageFormatter()
        {
	        standardEncoding = Encoding.UTF8;
        }
        /// <summary>
        /// The constructor that takes the encoding to be used when reading/writing the message.
        /// </summary>
        public ByteArrayMessageFormatter(Encoding encoding)
        {
            standardEncoding = encoding;
        }
        /// <summary>
        /// Write.
        /// </summary>
        public void Write(Message msg, object obj)
        {
            try
            {
                // Any object is written in its ToString() form.
                byte[] buffer = standardEncoding.GetBytes(obj.ToString());
                Stream stream = new MemoryStream(buffer);
                msg.BodyStream = stream;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Read.
        /// </summary>
        public object Read(Message msg)
        {
            Stream stream = msg.BodyStream;
            // StreamReader still honours a byte order mark at the start, which overrides
            // standardEncoding. A null encoding falls back to StreamReader's default UTF-8.
            StreamReader reader = standardEncoding != null ? new StreamReader(stream, standardEncoding) : new StreamReader(stream);
            return reader.ReadToEnd();
        }
        /// <summary>
        /// CanRead.
        /// </summary>
        public bool CanRead(Message msg)
        {
            return (true);
        }

        /// <summary>
        /// Make deep copy of object.
        /// </summary>
        public object Clone()
        {
            return standardEncoding != null ? new ByteArrayMessageFormatter(standardEncoding) : new ByteArrayMessageFormatter();
        }
    }
    /// <summary>
    /// Can be used when the content was written as UTF-8 and ASCII is split Norwegian letters like æ ø å,æ,æ.
    /// </summary>
    public class ByteArrayUtf8MessageFormatter : IMessageFormatter, ICloneable
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ByteArrayUtf8MessageFormatter()
        {

        }
        /// <summary>
        /// Write.
        /// </summary>
        public void Write(Message msg, object obj)
        {
            try
            {
                // Encoding.UTF8.GetBytes writes no byte order mark.
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(obj.ToString());
                Stream stream = new MemoryStream(buffer);
                msg.BodyStream = stream;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Read.
        /// </summary>
        public object Read(Message msg)
        {
            Stream stream = msg.BodyStream;
            // StreamReader defaults to UTF-8, which matches Write.
            StreamReader reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
        /// <summary>
        /// CanRead.
        /// </summary>
        public bool CanRead(Message msg)
        {
            return (true);
        }

        /// <summary>
        /// Make deep copy of object.
        /// </summary>
        public object Clone()
        {
            return (new ByteArrayUtf8MessageFormatter());
        }
    }
}
