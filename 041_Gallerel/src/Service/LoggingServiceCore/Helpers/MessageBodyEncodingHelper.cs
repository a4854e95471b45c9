/*
 * Handles logged message bodies in four ways. It resolves a body's encoding through
 * MessageEncodingManager.ResolveEffective, with EndPoint and MessageType lookups supplied as
 * delegates. It turns the resolution's problems into warning texts. It reads body streams and
 * rewinds them. It rewrites bodies as UTF-8. When a body is rewritten, the encoding attribute of
 * its XML declaration is replaced by spaces, so the declaration no longer names an encoding the
 * bytes are not in. Readers are rewound to position 0 and their buffers discarded after reading,
 * so the same StreamReader can be read again from the start.
 */
using Microsoft.AspNetCore.Http;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using System.Text.RegularExpressions;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

/// <summary>
/// Reads message body streams and resolves their encoding when logging events over the REST API.
/// </summary>
public static class MessageBodyEncodingHelper
{
    /// <summary>
    /// The encoding an XML declaration declares, both quotation marks allowed as the XML specification allows.
    /// </summary>
    private static readonly Regex _xmlDeclarationEncoding = new(
        @"\A\uFEFF?<\?xml\s+version\s*=\s*(?:""[^""]*""|'[^']*')(?<encoding>\s+encoding\s*=\s*(?:""[^""]*""|'[^']*'))",
        RegexOptions.CultureInvariant,
        TimeSpan.FromMilliseconds(100));

    /// <summary>
    /// Strict UTF-8 decoding, throws on invalid bytes.
    /// </summary>
    private static readonly System.Text.UTF8Encoding _strictUtf8 = new(false, true);

    /// <summary>
    /// Resolves the encoding to install for an event using the shared MessageEncodingManager.ResolveEffective
    /// rule, with the EndPoint and MessageType lookups supplied as delegates.
    /// </summary>
    /// <param name="contextProperties">The Context Properties, an Encoding property wins over everything else.</param>
    /// <param name="endPointId">The id of the EndPoint, when it is known.</param>
    /// <param name="messageTypeId">The id of the MessageType, when it is known.</param>
    /// <param name="getEndPointEncoding">Returns the configured encoding of an EndPoint, null when it has none.</param>
    /// <param name="getMessageTypeEncoding">Returns the configured encoding of a MessageType, null when it has none.</param>
    public static MessageEncodingResolution Resolve(
                                                    IDictionary<string, string>? contextProperties,
                                                    int? endPointId,
                                                    int? messageTypeId,
                                                    Func<int, MessageEncodingType?> getEndPointEncoding,
                                                    Func<int, MessageEncodingType?> getMessageTypeEncoding)
    {
        // Passing null for the XML declaration leaves only the Context Properties, EndPoint and
        // MessageType to decide.
        return Resolve(contextProperties, null, endPointId, messageTypeId, getEndPointEncoding, getMessageTypeEncoding);
    }

    /// <summary>
    /// Resolves the encoding to install for an event using the shared MessageEncodingManager.ResolveEffective
    /// rule, with the EndPoint and MessageType lookups supplied as delegates.
    /// </summary>
    /// <param name="contextProperties">The Context Properties, an Encoding property wins over everything else.</param>
    /// <param name="xmlDeclaration">The encoding an XML body declares, when it is known.</param>
    /// <param name="endPointId">The id of the EndPoint, when it is known.</param>
    /// <param name="messageTypeId">The id of the MessageType, when it is known.</param>
    /// <param name="getEndPointEncoding">Returns the configured encoding of an EndPoint, null when it has none.</param>
    /// <param name="getMessageTypeEncoding">Returns the configured encoding of a MessageType, null when it has none.</param>
    public static MessageEncodingResolution Resolve(
                                                    IDictionary<string, string>? contextProperties,
                                                    XmlDeclarationEncoding? xmlDeclaration,
                                                    int? endPointId,
                                                    int? messageTypeId,
                                                    Func<int, MessageEncodingType?> getEndPointEncoding,
                                                    Func<int, MessageEncodingType?> getMessageTypeEncoding)
    {
        // A lookup delegate is called only when its id has a value; a missing id and an
        // unconfigured encoding both reach ResolveEffective as null.
        return MessageEncodingManager.ResolveEffective(
            contextProperties,
            xmlDeclaration,
            endPointId.HasValue ? getEndPointEncoding(endPointId.Value) : null,
            messageTypeId.HasValue ? getMessageTypeEncoding(messageTypeId.Value) : null);
    }

    /// <summary>
    /// Does the encoding need transcoding to UTF-8 before going to the database?
    /// </summary>
    public static bool NeedsTranscoding(MessageEncodingType messageEncodingType)
    {
        // Only ASCII is passed through as it is; every other encoding, UTF-8 included, goes
        // through the decode-and-re-encode path.
        return messageEncodingType != MessageEncodingType.ASCII;
    }

    /// <summary>
    /// The warnings a resolution leaves for the administration users: the Encoding Context Property value was
    /// not a supported encoding, and the body declared an encoding that is not supported. The declaration
    /// warning is only given when the encoding needs transcoding.
    /// </summary>
    public static List<string> GetResolutionWarnings(MessageEncodingResolution resolution, Guid eventId, int bodyId)
    {
        var warnings = new List<string>();

        // The same suffix ends both warnings, naming the encoding that was finally used and the
        // Source it came from.
        var used = $"'{MessageEncodingManager.GetName(resolution.MessageEncodingType)}' from the {resolution.Source} was used instead";

        if (resolution.InvalidContextValue != null)
        {
            warnings.Add($"Gallerel Logging Service: The '{DefaultContextProperties.Encoding}' context property value '{resolution.InvalidContextValue}' of EventId='{eventId}' is not a supported encoding, {used}.");
        }

        // The declaration warning is left out for ASCII, because that body is not rewritten.
        if (resolution.UnsupportedXmlDeclarationEncoding != null && NeedsTranscoding(resolution.MessageEncodingType))
        {
            warnings.Add($"Gallerel Logging Service: The XML declaration of body {bodyId} of EventId='{eventId}' names the encoding '{resolution.UnsupportedXmlDeclarationEncoding}', which is not supported, {used}.");
        }

        return warnings;
    }

    /// <summary>
    /// Reads the current content of a body stream, rewinding to its start and restoring the position once read.
    /// </summary>
    public static byte[] ReadAllBytes(StreamReader reader)
    {
        var stream = reader.BaseStream;
        // A stream that cannot seek is copied from its current position and is left consumed.
        if (stream.CanSeek)
        {
            stream.Position = 0;
        }

        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);

        if (stream.CanSeek)
        {
            stream.Position = 0;
        }

        // Without this, the reader would return characters it had buffered before the rewind.
        reader.DiscardBufferedData();

        return buffer.ToArray();
    }

    /// <summary>
    /// Reads up to the first <paramref name="count"/> bytes of a body stream, rewinding to its start before and
    /// after reading. Returns empty when the stream cannot seek.
    /// </summary>
    public static byte[] ReadHead(StreamReader reader, int count)
    {
        var stream = reader.BaseStream;

        if (!stream.CanSeek)
        {
            return Array.Empty<byte>();
        }

        stream.Position = 0;

        // With a count of 0 the loop never runs and an empty array is returned.
        var buffer = new byte[count];
        var read = 0;
        int chunk;
        // Read may return fewer bytes than asked for, so it is repeated until count bytes are in
        // or it returns 0 at end of stream.
        while (read < count && (chunk = stream.Read(buffer, read, count - read)) > 0)
        {
            read += chunk;
        }

        stream.Position = 0;
        reader.DiscardBufferedData();

        // A stream shorter than count gives a trimmed copy; for example, count 4 on a 3-byte
        // stream returns those 3 bytes.
        return read == count ? buffer : buffer.Take(read).ToArray();
    }

    /// <summary>
    /// Builds a UTF-8 body content from body bytes and the MessageType's resolved encoding.
    /// </summary>
    public static StreamReader ToUtf8Reader(byte[] body, MessageEncodingType messageEncodingType)
    {
        // A MIME mail is first reduced by the MIME plug-in to its text, which it writes as UTF-8.
        if (messageEncodingType == MessageEncodingType.MimeMailToText)
        {
            body = new Gallerel.Plugin.MessageEncoding.MIME.MailToText().Convert(new MemoryStream(body), out _).ToArray();
        }

        // The text is decoded with the resolved encoding first; its declaration's encoding is then
        // blanked, because the bytes below are UTF-8 whatever it named.
        var contentDeclare = RemoveXmlDeclarationEncoding(MessageEncodingManager.DecodeToString(body, messageEncodingType));
        var encodedBinaryToUTF8 = new System.Text.UTF8Encoding(false).GetBytes(contentDeclare);

        // No byte order mark is written, the MemoryStream is not writable, and the reader still
        // detects a byte order mark should the text start with U+FEFF.
        return new StreamReader(new MemoryStream(encodedBinaryToUTF8, false), new System.Text.UTF8Encoding(false), true);
    }

    /// <summary>
    /// Declaration's encoding blanked out rather than removed, so the text keeps its length.
    /// </summary>
    public static string RemoveXmlDeclarationEncoding(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        Match match;
        try
        {
            // The pattern is anchored at the very start of the text, optionally after U+FEFF, and
            // needs the version attribute before the encoding attribute. The "encoding" group
            // captures the leading whitespace together with the attribute.
            match = _xmlDeclarationEncoding.Match(text);
        }
        catch (RegexMatchTimeoutException)
        {
            // A match that runs past the 100 ms timeout leaves the text unchanged.
            return text;
        }

        if (!match.Success)
        {
            return text;
        }

        var group = match.Groups["encoding"];

        // For example, in <?xml version="1.0" encoding="ISO-8859-1"?> the group is the 22
        // characters ' encoding="ISO-8859-1"', and these become 22 spaces before "?>".
        return string.Concat(text.AsSpan(0, group.Index), new string(' ', group.Length).AsSpan(), text.AsSpan(group.Index + group.Length));
    }

    /// <summary>
    /// Keeps a UTF-8 body's XML declaration true by blanking out its declared encoding. A body that is not
    /// valid UTF-8 is returned as it was logged.
    /// </summary>
    public static byte[] DeclareUtf8(byte[] body)
    {
        if (body == null || body.Length == 0)
        {
            // A null body gives an empty array, and an empty body is returned as it is.
            return body ?? Array.Empty<byte>();
        }

        string text;
        try
        {
            // The strict encoding throws on any invalid byte sequence instead of putting in
            // replacement characters.
            text = _strictUtf8.GetString(body);
        }
        catch (System.Text.DecoderFallbackException)
        {
            //// Not valid UTF-8, leave the body as it was logged.
            return body;
        }

        var withoutDeclaredEncoding = RemoveXmlDeclarationEncoding(text);
        // RemoveXmlDeclarationEncoding returns the same string instance when it changed nothing,
        // so a reference check is enough. Unchanged bodies keep their original bytes instead of
        // being re-encoded.
        if (!ReferenceEquals(withoutDeclaredEncoding, text))
        {
            return new System.Text.UTF8Encoding(false).GetBytes(withoutDeclaredEncoding);
        }

        return body;
    }
}
