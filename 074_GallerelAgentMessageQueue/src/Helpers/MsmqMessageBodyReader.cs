using Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;
using System.IO;
using System.Text;

namespace Gallerel.Agent.MessageQueue.Helpers;

/// <summary>
/// Reads MSMQ message body bytes, routing to <see cref="Message.BodyStream"/> or
/// <see cref="Message.Body"/> based on whether the formatter requires stream access.
/// </summary>
public static class MsmqMessageBodyReader
{
    /// <summary>
    /// Reads the body of <paramref name="msg"/> as a byte array.
    /// When the formatter requires stream access the body stream is read;
    /// otherwise <see cref="Message.Body"/> is serialised to bytes using <paramref name="enc"/>.
    /// </summary>
    /// <param name="msg">The message to read.</param>
    /// <param name="enc">Encoding to use for string serialisation.</param>
    /// <param name="formatterName">
    /// Name of the message formatter. When the formatter name corresponds to a
    /// stream-capable formatter the body stream is read; otherwise
    /// <see cref="Message.Body"/> is used.
    /// </param>
    public static byte[] ReadBody(Message msg, Encoding enc, string formatterName)
    {
        // Unknown or empty formatter names fall through to the Body path.
        if (MsmqFormatterRegistry.FormatterShouldBeStreamed(formatterName))
        {
            var stream = msg.BodyStream;
            
            // A missing or empty stream yields an empty array, never null.
            if (stream == null || stream.Length == 0)
                return [];

            // Rewinds so a stream that was read earlier is decoded from the start.
            stream.Position = 0;
            using var reader = new StreamReader(stream, enc, true, leaveOpen: true);

            // A byte order mark overrides enc for decoding, and the text is then re-encoded with
            // enc.
            return enc.GetBytes(reader.ReadToEnd());
        }

        return enc.GetBytes(msg.Body?.ToString() ?? string.Empty);
    }
}
