using Newtonsoft.Json;
using System;
using System.IO;
using System.Messaging;
using System.Text;

namespace Gallerel.MonitoringAgent.MessageQueue.MSMQ.MessageFormatters
{
    /// <summary>
    /// ByteArrayMessageFormatter
    /// </summary>
    public class ByteArrayMessageFormatter
        : IMessageFormatter
    {
        /// <summary>
        /// Used when writing and reading; Read still honours a byte order mark if one is present.
        /// </summary>
        private readonly Encoding encoding;

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteArrayMessageFormatter"/> class.
        /// </summary>
        public ByteArrayMessageFormatter()
        {
            this.encoding = Encoding.UTF8;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteArrayMessageFormatter"/> class with the specified encoding.
        /// </summary>
        /// <param name="encoding">The encoding used when writing.</param>
        public ByteArrayMessageFormatter(Encoding encoding)
        {
            this.encoding = encoding;
        }
        /// <summary>
        /// Writes the specified MSMQ message.
        /// </summary>
        /// <param name="msg">The MSMQ message.</param>
        /// <param name="obj">The object.</param>
        public void Write(Message msg, object obj)
        {
            try
            {
                // Writes a byte array as is; otherwise writes the ToString() text of the object,
                // not its serialized form.
                Stream messageStream = new MemoryStream(obj as byte[] ?? this.encoding.GetBytes(obj.ToString()));
                msg.BodyStream = messageStream;
            }
            catch (Exception ex)
            {
                // A failure here, including a null obj, leaves the body stream unchanged and is
                // passed on to the caller.
                ex.Message.ToString();
                throw;
            }
        }

        /// <summary>
        /// Reads the specified MSMQ message.
        /// </summary>
        /// <param name="msg">The MSMQ message.</param>
        /// <returns>The Body of the message.</returns>
        public object Read(Message msg)
        {
            // Reads the whole body as text with the configured encoding unless a BOM indicates
            // another one.
            var sr = new StreamReader(msg.BodyStream, this.encoding);
            return sr.ReadToEnd();
        }

        /// <summary>
        /// Determines whether this instance can read the specified MSMQ Message.
        /// </summary>
        /// <param name="msg">The MSMQ message.</param>
        public bool CanRead(Message msg)
        {
            // Always claims it can read, even when the body is empty or not text.
            return true;
        }

        /// <summary>
        /// Creates a new ByteArrayMessageFormatter object that is a copy of the current instance.
        /// </summary>
        /// <returns>New ByteArrayMessageFormatter object.</returns>
        public object Clone()
        {
            // The copy shares the same Encoding instance.
            return new ByteArrayMessageFormatter(this.encoding);
        }

        /// <summary>
        /// ByteArrayUtf8MessageFormatter
        /// </summary>
        public class ByteArrayUtf8MessageFormatter
            : IMessageFormatter
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ByteArrayUtf8MessageFormatter"/> class.
            /// </summary>
            public ByteArrayUtf8MessageFormatter()
            {
            }

            /// <summary>
            /// Writes the specified MSMQ message.
            /// </summary>
            /// <param name="msg">The MSMQ message.</param>
            /// <param name="obj">The object.</param>
            public void Write(Message msg, object obj)
            {
                try
                {
                    // Same as the outer Write but fixed to UTF-8 regardless of any setting.
                    Stream messageStream = new MemoryStream(obj as byte[] ?? Encoding.UTF8.GetBytes(obj.ToString()));
                    msg.BodyStream = messageStream;
                }
                catch (Exception ex)
                {
                    ex.Message.ToString();
                    throw;
                }
            }

            /// <summary>
            /// Reads the specified MSMQ message.
            /// </summary>
            /// <param name="msg">The MSMQ message.</param>
            /// <returns>The Body of the message.</returns>
            public object Read(Message msg)
            {
                var sr = new StreamReader(msg.BodyStream);
                return sr.ReadToEnd();
            }

            /// <summary>
            /// Determines whether this instance can read the specified MSMQ Message.
            /// </summary>
            /// <param name="msg">The MSMQ message.</param>
            public bool CanRead(Message msg)
            {
                return true;
            }

            /// <summary>
            /// Creates a new ByteArrayUtf8MessageFormatter object that is a copy of the current instance.
            /// </summary>
            /// <returns>New ByteArrayUtf8MessageFormatter object.</returns>
            public object Clone()
            {
                return new ByteArrayUtf8MessageFormatter();
            }
        }
    }

    /// <summary>
    /// Writes JSON that carries "$type" names for objects; Read turns type names off, so it returns
    /// Json.NET tokens such as JObject rather than the original types.
    /// </summary>
    public class JsonMessageFormatter : IMessageFormatter
    {
        public Encoding Encoding { get; set; }

        /// <summary>
        /// Objects mode writes "$type" only on objects, not on arrays or primitive values.
        /// </summary>
        private static readonly JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Objects
        };

        private readonly JsonSerializerSettings _serializerSettings;

        public JsonMessageFormatter(Encoding encoding = null)
            : this(encoding, null)
        {
        }

        /// <summary>
        /// Internal so that only this assembly can supply custom serializer settings.
        /// </summary>
        internal JsonMessageFormatter(Encoding encoding, JsonSerializerSettings serializerSettings = null)
        {
            // A null encoding falls back to UTF-8, so Encoding is never null right after
            // construction.
            Encoding = encoding ?? Encoding.UTF8;
            // Keeps the settings by reference; Clone passes the same instance to the copy.
            _serializerSettings = serializerSettings ?? DefaultSerializerSettings;
        }

        public bool CanRead(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            var stream = message.BodyStream;
            // An empty or unreadable body counts as not readable; Length requires a seekable
            // stream.
            return stream != null && stream.CanRead && stream.Length > 0;
        }

        public object Clone()
        {
            return new JsonMessageFormatter(Encoding, _serializerSettings);
        }

        public object Read(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            // Returns null instead of throwing when the body is empty.
            if (!CanRead(message))
            {
                return null;
            }

            // Must decode with the same Encoding used in Write, otherwise non-ASCII text comes
            // back garbled.
            var bodyString = new StreamReader(message.BodyStream, Encoding).ReadToEnd();
            var serializer = JsonSerializer.CreateDefault(_serializerSettings);
            // Overrides the shared settings only on this serializer instance, so "$type" in the
            // body never chooses which type is created.
            serializer.TypeNameHandling = TypeNameHandling.None;
            using (var reader = new JsonTextReader(new StringReader(bodyString)))
            {
                var rcvObj = serializer.Deserialize(reader);
                return rcvObj;
            }
        }

        public void Write(Message message, object obj)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            // Null is rejected, so Write never produces an empty JSON body.
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            var jsonString = JsonConvert.SerializeObject(obj, Formatting.None, _serializerSettings);
            message.BodyStream = new MemoryStream(Encoding.GetBytes(jsonString));
            // Zero leaves the body type unset, so other readers do not treat the body as one of
            // the built-in formats.
            message.BodyType = 0;
        }
    }

    /// <summary>
    /// Passes the body through as plain text using the chosen encoding, with no serialization.
    /// </summary>
    public class NoneMessageFormatter : IMessageFormatter
    {
        public Encoding Encoding { get; set; }

        public NoneMessageFormatter(Encoding encoding = null)
        {
            Encoding = encoding ?? Encoding.UTF8;
        }

        public bool CanRead(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            var stream = message.BodyStream;
            // Same readability rule as JsonMessageFormatter: a null, unreadable or zero-length
            // body is rejected.
            return stream != null && stream.CanRead && stream.Length > 0;
        }

        public object Clone()
        {
            return new NoneMessageFormatter(Encoding);
        }

        public object Read(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            if (!CanRead(message))
            {
                return null;
            }

            // Decodes with the configured Encoding; the stream is left open and not disposed here.
            var sr = new StreamReader(message.BodyStream, Encoding);
            return sr.ReadToEnd();
        }

        public void Write(Message message, object obj)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Stores the object's ToString() text, so a round trip returns a string, not the
            // original object.
            message.BodyStream = new MemoryStream(Encoding.GetBytes(obj.ToString()));
            // Zero leaves the body type unset, matching JsonMessageFormatter.
            message.BodyType = 0;
        }
    }
}
