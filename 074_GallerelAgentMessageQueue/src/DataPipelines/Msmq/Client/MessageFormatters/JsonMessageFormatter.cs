/*
 * Serializes objects to JSON text in a message body and parses such bodies back, encoding the text
 * with a changeable Encoding property. Writes use the instance's serializer settings, which by
 * default add type names to objects. Reads build a serializer from the same settings but turn type
 * names off, so Read returns a generic JSON value rather than the original type. CanRead gates
 * Read: a missing, unreadable or empty body makes Read return null.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.MessageFormatters
{
    using System;
    using System.IO;
    using System.Text;
    using Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;

    /// <summary>
    /// Json <see cref="IMessageFormatter"/> implementation to serialize / deserialize with Newtonsoft.Json
    /// </summary>
    public class JsonMessageFormatter : IMessageFormatter
    {
        /// <summary>
        /// Shared by every instance built without explicit settings and by their clones;
        /// TypeNameHandling.Objects makes writes add a $type property to each JSON object.
        /// </summary>
        private static readonly Newtonsoft.Json.JsonSerializerSettings DefaultSerializerSettings =
            new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Objects };

        private readonly Newtonsoft.Json.JsonSerializerSettings _serializerSettings;

        /// <summary>
        /// Gets the encoding. Default UTF8
        /// </summary>
        /// <value>
        /// The encoding.
        /// </value>
        public Encoding Encoding { get; set; }

        /// <summary>
        /// Initializes a new instance of <see cref="JsonMessageFormatter"/>
        /// </summary>
        /// <param name="encoding">Encoding for message body. Default is UTF8</param>
        public JsonMessageFormatter(Encoding encoding = null)
            : this(encoding, null)
        {
        }

        internal JsonMessageFormatter(Encoding encoding, Newtonsoft.Json.JsonSerializerSettings serializerSettings = null)
        {
            this.Encoding = encoding ?? Encoding.UTF8;
            // Null falls back to the static defaults. The public constructor always passes null,
            // so only callers with internal access can supply other settings.
            this._serializerSettings = serializerSettings ?? DefaultSerializerSettings;
        }

        /// <summary>
        /// Determines whether the specified message can be read.
        /// </summary>
        /// <param name="message">The message.</param>
        public bool CanRead(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            var stream = message.BodyStream;

            // The length must be above 0, so a zero-length body counts as unreadable and Read
            // returns null for it instead of parsing.
            return stream != null && stream.CanRead && stream.Length > 0;
        }

        /// <summary>
        /// Creates a copy of this formatter.
        /// </summary>
        public object Clone()
        {
            return new JsonMessageFormatter(this.Encoding, this._serializerSettings);
        }

        /// <summary>
        /// Reads a message's body and returns the result.
        /// </summary>
        /// <param name="message">The message to read.</param>
        /// <returns>The object that is deserialized from the message body.</returns>
        public object Read(Message message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (!this.CanRead(message))
            {
                return null;
            }

            var sr = new StreamReader(message.BodyStream, this.Encoding);
            var content = sr.ReadToEnd();
            var serializer = Newtonsoft.Json.JsonSerializer.Create(this._serializerSettings);
            // Set on this new serializer only, so the shared settings object keeps
            // TypeNameHandling.Objects for Write.
            serializer.TypeNameHandling = Newtonsoft.Json.TypeNameHandling.None;
            using (var reader = new Newtonsoft.Json.JsonTextReader(new StringReader(content)))
            {
                // Deserializing without a target type gives a plain JSON value: a written string
                // hi is stored as the 4 characters "hi" with quotes and reads back as hi, while an
                // object reads back as a JObject.
                return serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Serializes the given object to the Message body.
        /// </summary>
        /// <param name="message">The message to receive the body.</param>
        /// <param name="obj">The object to serialize.</param>
        public void Write(Message message, object obj)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // These are the settings Read starts from, so with the defaults each JSON object gets
            // a type name that Read then ignores.
            var str = Newtonsoft.Json.JsonConvert.SerializeObject(obj, this._serializerSettings);

            message.BodyStream = new MemoryStream(this.Encoding.GetBytes(str));

            message.BodyType = 0;
        }
    }
}
