/*
 * Writes an object's ToString text into a message body using a changeable encoding, and reads the
 * body back as a string. Only string input round-trips unchanged; any other object comes back as
 * its text. CanRead gates Read, so a missing, unreadable or empty body reads as null.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.MessageFormatters
{
    using System;
    using System.IO;
    using System.Text;
    using Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;

    /// <summary>
    /// Plain text <see cref="IMessageFormatter"/> implementation that reads and writes the body as text without conversion
    /// </summary>
    public class NoneMessageFormatter : IMessageFormatter
    {
        /// <summary>
        /// Gets the encoding. Default UTF8
        /// </summary>
        /// <value>
        /// The encoding.
        /// </value>
        public Encoding Encoding { get; set; }

        /// <summary>
        /// Initializes a new instance of <see cref="NoneMessageFormatter"/>
        /// </summary>
        /// <param name="encoding">Encoding for message body. Default is UTF8</param>
        public NoneMessageFormatter(Encoding encoding = null)
        {
            // Null selects UTF-8; the property can still be changed later, and each later Read and
            // Write uses its current value.
            this.Encoding = encoding ?? Encoding.UTF8;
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

            // An empty body fails this test: writing an empty string gives 0 bytes, and Read on
            // that message returns null rather than an empty string.
            return stream != null && stream.CanRead && stream.Length > 0;
        }

        /// <summary>
        /// Creates a copy of this formatter.
        /// </summary>
        public object Clone()
        {
            // The copy gets the current Encoding object, so it matches this instance when cloned;
            // changing either property afterwards does not affect the other.
            return new NoneMessageFormatter(this.Encoding);
        }

        /// <summary>
        /// Reads a message's body and returns the result.
        /// </summary>
        /// <param name="message">The message to read.</param>
        /// <returns>The body text of the message.</returns>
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

            // Reading starts at the stream's current position, so a body consumed earlier yields
            // only what is left.
            var sr = new StreamReader(message.BodyStream, this.Encoding);
            var content = sr.ReadToEnd();
            return content;
        }

        /// <summary>
        /// Writes the given object's text to the Message body.
        /// </summary>
        /// <param name="message">The message to receive the body.</param>
        /// <param name="obj">The object to write.</param>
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

            message.BodyStream = new MemoryStream(this.Encoding.GetBytes(obj.ToString()));

            // JsonMessageFormatter sets the same BodyType value on write.
            message.BodyType = 0;
        }
    }
}
