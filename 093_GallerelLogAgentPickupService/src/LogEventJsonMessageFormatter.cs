using System;
using System.IO;
using System.Text;
using Gallerel.Libraries.Contracts.LogRestApi;
using Newtonsoft.Json;
using System.Messaging;

/// <summary>
/// Message formatter object to control serialization and deserialization of messages that are sent and received from a Message Queue.
/// </summary>
public class LogEventJsonMessageFormatter : IMessageFormatter
{
    /// <summary>
    /// Writing a LogEvent with these settings adds a "$type" property to each object; Read ignores
    /// it because it turns type-name handling off.
    /// </summary>
    static readonly JsonSerializerSettings DefaultSerializerSettings = new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.Objects,
    };

    readonly JsonSerializerSettings _serializerSettings;

    /// <summary>
    /// Gets or sets the encoding to use when serializing and deserializing messages that are sent and received from the queue.
    /// </summary>
    public Encoding Encoding { get; set; }

    /// <summary>
    /// Allow writing of invalid JSON string data (since messages might be sent in that way if a producer
    /// does not use a JSON message formatter on the publishing side).
    /// Warning - if this is allowed, then invalid JSON is assumed to be strings.
    /// </summary>
    public bool AllowWriteOfInvalidJsonString { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="LogEventJsonMessageFormatter" /> class using an encoding.
    /// </summary>
    /// <param name="encoding"></param>
    public LogEventJsonMessageFormatter(Encoding encoding = null)
        : this(encoding, false)
    {
    }

    internal LogEventJsonMessageFormatter(Encoding encoding, bool allowWriteOfInvalidJsonString, JsonSerializerSettings serializerSettings = null)
    {
        this.Encoding = encoding ?? Encoding.UTF8;
        // Without explicit settings, every instance shares the one static settings object.
        this._serializerSettings = serializerSettings ?? DefaultSerializerSettings;

        this.AllowWriteOfInvalidJsonString = allowWriteOfInvalidJsonString;
    }

    /// <summary>
    /// Indicates whether the formatter can deserialize the contents of a specified message.
    /// </summary>
    /// <param name="message">The System.Messaging.Message containing the contents to examine. </param>
    /// <returns>
    /// true if the formatter can read the contents of the <see cref="T:System.Messaging.Message" />; otherwise, false.
    /// </returns>
    public bool CanRead(Message message)
    {
        if (message == null)
        {
            throw new ArgumentNullException("message");
        }

        Stream stream = message.BodyStream;
        return stream != null && stream.CanRead && stream.Length > 0;
    }

    /// <summary>
    /// Creates a copy of the <see cref="LogEventJsonMessageFormatter" />.
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
        // The clone shares the same settings object rather than a copy.
        LogEventJsonMessageFormatter cloned =
            new LogEventJsonMessageFormatter(Encoding, AllowWriteOfInvalidJsonString, _serializerSettings);

        return cloned;
    }

    /// <summary>
    /// Receives a message and deserializes its contents to reproduce the objects that were originally serialized and stored in the message.
    /// </summary>
    /// <param name="message">
    /// The <see cref="T:System.Messaging.Message" /> to deserialize.
    /// </param>
    /// <returns>
    /// An <see cref="T:System.Object" /> that represents a deserialized object instance that contains the original serialized objects of the message.
    /// </returns>
    public object Read(Message message)
    {
        if (message == null)
        {
            throw new ArgumentNullException("message");
        }

        // An empty or unreadable body yields null rather than an exception.
        if (!CanRead(message))
        {
            return null;
        }

        MemoryStream memoryStream = new MemoryStream();
        message.BodyStream.CopyTo(memoryStream);
        // Copying leaves the body stream at its end, so it is rewound for any later reader of the
        // same message.
        message.BodyStream.Position = 0;
        // The copy must also be rewound, or ReadToEnd would return an empty string.
        memoryStream.Position = 0;

        // wrap body stream and Encoding into a StreamReader using the default 1024 buffer size
        using (StreamReader reader = new StreamReader(memoryStream, this.Encoding))
        {
            string json = reader.ReadToEnd();

            LogEvent obj;

            try
            {
                // Type names written into messages are not used to pick the types that are created on reading.
                JsonSerializer serializer = JsonSerializer.CreateDefault(_serializerSettings);
                serializer.TypeNameHandling = TypeNameHandling.None;
                // Any text after the first JSON value makes deserialization throw, so a body
                // holding two objects or trailing garbage is rejected.
                serializer.CheckAdditionalContent = true;

                using (JsonTextReader jsonReader = new JsonTextReader(new StringReader(json)))
                {
                    // A body that is the JSON literal null gives a null result here without any
                    // error.
                    obj = serializer.Deserialize<LogEvent>(jsonReader);
                }
            }
            catch (Exception ex)
            {
                string jsonInValidType = $"Invalid JSON of type LogEvent";
                // Every parse failure, including trailing content, is reported as this general
                // exception with the cause kept as the inner exception.
                throw new Exception(jsonInValidType, ex);
            }

            return obj;
        }
    }

    /// <summary>
    /// Serializes an object and stores it in the body stream of the message.
    /// </summary>
    /// <param name="message">
    /// The System.Messaging.Message into which to serialize the object.
    /// </param>
    /// <param name="obj">
    /// The object to serialize into the message.
    /// </param>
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

        string serializedObj;

        var type = obj.GetType();

        // This is an exact type comparison, so an instance of a type derived from LogEvent goes to
        // the ArgumentException branch.
        if (type == typeof(LogEvent))
        {
            serializedObj = JsonConvert.SerializeObject(obj, Formatting.None, _serializerSettings);
        }
        else if (type == typeof(string))
        {
            // Strings can also be sent - check for valid JSON if not allowing strings.
            serializedObj = (string)obj;
            if (!AllowWriteOfInvalidJsonString)
            {
                try
                {
                    // The result is discarded; only whether parsing throws matters.
                    JsonConvert.DeserializeObject<LogEvent>(serializedObj);
                }
                catch (Exception ex)
                {
                    string jsonInValidType = $"Invalid JSON of type LogEvent";
                    throw new Exception(jsonInValidType, ex);
                }
            }
        }
        else
        {
            throw new ArgumentException("Formatter object type should be of type LogEvent", "obj");
        }

        // The reading side must use the same Encoding to decode these bytes.
        message.BodyStream = new MemoryStream(Encoding.GetBytes(serializedObj));
        message.BodyType = 0; // unknown (do not set to byte[], which is only about where the application sourced the message on sending (not used here)
    }
}
