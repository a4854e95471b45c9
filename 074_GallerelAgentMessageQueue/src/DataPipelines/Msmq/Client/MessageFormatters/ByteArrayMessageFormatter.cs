/*
 * Message formatters that turn an object into a message body by encoding its ToString text, and
 * read a body back as a string. The outer formatter keeps its encoding in one field, uses it for
 * both directions and passes it to clones. The nested formatter holds no state and always writes
 * UTF-8.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.MessageFormatters
{
    using System;
    using System.IO;
    using System.Text;
    using Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;

    /// <summary>
    /// Byte array message formatter
    /// </summary>
    public class ByteArrayMessageFormatter : IMessageFormatter
    {
        /// <summary>
        /// Used by both Write and Read, so text written by one instance reads back unchanged only
        /// when the reader uses the same encoding.
        /// </summary>
        private readonly Encoding encoding;

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteArrayMessageFormatter"/> class.
        /// </summary>
        public ByteArrayMessageFormatter()
        {
            // Default when no encoding is given; Clone keeps whichever encoding the instance
            // holds.
            this.encoding = Encoding.UTF8;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ByteArrayMessageFormatter"/> class.
        /// </summary>
        /// <param name="encoding">Encoding for message body</param>
        public ByteArrayMessageFormatter(Encoding encoding)
        {
            this.encoding = encoding;
        }

        /// <summary>
        /// Writes a serializble object to the body of a message
        /// </summary>
        /// <param name="msg">Message to write to</param>
        /// <param name="obj">Object to write</param>
        public void Write(Message msg, object obj)
        {
            try
            {
                // A null obj and an object whose ToString returns null both lead to the throw
                // below; any other object, even an empty string, is written.
                var text = obj?.ToString();
                if (text == null)
                {
                    throw new InvalidOperationException("Object's ToString() returned null");
                }

                // For example, the text "hé" gives 3 bytes in UTF-8 (1 for h, 2 for é) but 4 in
                // UTF-16.
                var bytes = obj as byte[] ?? this.encoding.GetBytes(text);
                // A new MemoryStream starts at position 0, so readers see the body from its first
                // byte; any earlier body stream on the message is replaced.
                msg.BodyStream = new MemoryStream(bytes);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the message body as text
        /// </summary>
        /// <param name="msg">Message to read from</param>
        /// <returns>Body text</returns>
        public object Read(Message msg)
        {
            // Reading runs from the stream's current position to its end, so a body that was
            // already read yields only what is left.
            Stream stream = msg.BodyStream;
            StreamReader sr = new StreamReader(stream, this.encoding);
            return sr.ReadToEnd();
        }

        /// <summary>
        /// checks if the formatter can read a given message
        /// </summary>
        /// <param name="msg">message to inspect</param>
        /// <returns>true or false, since this fomatter blindly reads in the objects, this should not be used in multi formatter scenarios</returns>
        public bool CanRead(Message msg)
        {
            // this is ... weak, but in multi formatter envs, it should not be used
            return true;
        }

        /// <summary>
        /// creates a copy of this formatter
        /// </summary>
        /// <returns>formatter</returns>
        public object Clone()
        {
            // The copy gets the same Encoding object, so it writes and reads exactly as this
            // instance does.
            return new ByteArrayMessageFormatter(this.encoding);
        }

        /// <summary>
        /// Same write and read path as the outer formatter, but with UTF-8 fixed for writing; from
        /// outside it is named ByteArrayMessageFormatter.ByteArrayUtf8MessageFormatter.
        /// </summary>
        public class ByteArrayUtf8MessageFormatter : IMessageFormatter
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="ByteArrayUtf8MessageFormatter"/> class.
            /// </summary>
            public ByteArrayUtf8MessageFormatter()
            {
            }

            /// <summary>
            /// Writes a serializble object to the body of a message
            /// </summary>
            /// <param name="msg">Message to write to</param>
            /// <param name="obj">Object to write</param>
            public void Write(Message msg, object obj)
            {
                try
                {
                    var text = obj?.ToString();
                    if (text == null)
                    {
                        throw new InvalidOperationException("Unable to Write message: object's ToString() returned null");
                    }

                    // Convert to byte[]
                    var bytes = obj as byte[] ?? Encoding.UTF8.GetBytes(text);

                    // MemoryStream
                    var ms = new MemoryStream(bytes);

                    msg.BodyStream = ms;
                }
                catch (Exception)
                {
                    throw;
                }
            }

            /// <summary>
            /// Reads the message body as text
            /// </summary>
            /// <param name="msg">Message to read from</param>
            /// <returns>Body text</returns>
            public object Read(Message msg)
            {
                Stream stream = msg.BodyStream;
                // No encoding is passed, so StreamReader reads UTF-8 unless the body starts with a
                // byte order mark; Encoding.UTF8.GetBytes in Write adds no mark.
                StreamReader sr = new StreamReader(stream);
                return sr.ReadToEnd();
            }

            /// <summary>
            /// checks if the formatter can read a given message
            /// </summary>
            /// <param name="msg">message to inspect</param>
            /// <returns>true or false, since this fomatter blindly reads in the objects, this should not be used in multi formatter scenarios</returns>
            public bool CanRead(Message msg)
            {
                // this is ... weak, but in multi formatter envs, it should not be used
                return true;
            }

            /// <summary>
            /// creates a copy of this formatter
            /// </summary>
            /// <returns>formatter</returns>
            public object Clone()
            {
                // The formatter has no fields, so a fresh instance behaves the same as this one.
                return new ByteArrayUtf8MessageFormatter();
            }
        }
    }
}
