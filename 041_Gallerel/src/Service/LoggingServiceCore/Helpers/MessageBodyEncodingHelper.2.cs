using System.Text;
using System.Text.RegularExpressions;

using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

/// <summary>
/// Resolves and applies the encoding of a logged message body: EndPoint and Message Type encodings
/// override the body's own <see cref="DefaultContextProperties.Encoding"/> context property.
/// Bodies are stored as UTF-8, so the <c>encoding</c> pseudo attribute of their XML declaration is blanked out.
/// </summary>
public static class MessageBodyEncodingHelper
{
    /// <summary>
    /// Matches the <c>encoding</c> pseudo attribute of an XML declaration at the start of a text.
    /// </summary>
    private static readonly Regex _xmlDeclarationEncoding = new(
        "\\A\uFEFF?<\\?xml\\s+version\\s*=\\s*(?:\"[^\"]*\"|'[^']*')(?<encoding>\\s+encoding\\s*=\\s*(?:\"[^\"]*\"|'[^']*'))",
        RegexOptions.CultureInvariant,
        TimeSpan.FromMilliseconds(100));

    /// <summary>
    /// Throws on an invalid byte sequence — used to recognize a message body that is already encoded as UTF-8.
    /// </summary>
    private static readonly UTF8Encoding _strictUtf8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    /// <summary>
    /// Resolves the <see cref="MessageEncodingType"/> of a message body: an explicit EndPoint or Message
    /// Type encoding wins over the body's own <see cref="DefaultContextProperties.Encoding"/> context
    /// property (resolved and validated in <see cref="MessageEncodingManager.ResolveEffective"/>).
    /// <paramref name="getEndPointEncoding"/> and <paramref name="getMessageTypeEncoding"/> are not
    /// invoked when there is nothing to look up.
    /// </summary>
    public static MessageEncodingResolution Resolve(
        IDictionary<string, string>? contextProperties,
        int? endPointId,
        int? messageTypeId,
        Func<int, MessageEncodingType?> getEndPointEncoding,
        Func<int, MessageEncodingType?> getMessageTypeEncoding)
    {
        return Resolve(
            contextProperties,
            xmlDeclaration: null,
            endPointId,
            messageTypeId,
            getEndPointEncoding,
            getMessageTypeEncoding);
    }

    /// <summary>
    /// <inheritdoc cref="Resolve(IDictionary{string, string}?, int?, int?, Func{int, MessageEncodingType?}, Func{int, MessageEncodingType?})"/>
    /// The encoding named by the body's XML declaration is also taken into account.
    /// </summary>
    public static MessageEncodingResolution Resolve(
        IDictionary<string, string>? contextProperties,
        XmlDeclarationEncoding? xmlDeclaration,
        int? endPointId,
        int? messageTypeId,
        Func<int, MessageEncodingType?> getEndPointEncoding,
        Func<int, MessageEncodingType?> getMessageTypeEncoding)
    {
        // Each lookup runs only when its id is given, so a null id never calls the delegate.
        MessageEncodingType? endPointEncoding = endPointId.HasValue ? getEndPointEncoding(endPointId.Value) : null;
        MessageEncodingType? messageTypeEncoding = messageTypeId.HasValue ? getMessageTypeEncoding(messageTypeId.Value) : null;

        return MessageEncodingManager.ResolveEffective(contextProperties, xmlDeclaration, endPointEncoding, messageTypeEncoding);
    }

    /// <summary>
    /// Whether bytes of this encoding are converted to UTF-8 before storing.
    /// </summary>
    public static bool NeedsTranscoding(MessageEncodingType messageEncodingType)
        => messageEncodingType != MessageEncodingType.Utf8;

    /// <summary>
    /// The warnings, to be reported through the logger, for a resolution that fell back to
    /// <see cref="MessageEncodingResolution.MessageEncodingType"/>.
    /// </summary>
    public static List<string> GetResolutionWarnings(MessageEncodingResolution resolution, Guid eventId, int bodyId)
    {
        var warnings = new List<string>();
        // Built once and shared by both warnings; both name the encoding and source actually used.
        string fallback = $"'{MessageEncodingManager.GetName(resolution.MessageEncodingType)}' from the {resolution.Source} was used instead";

        if (resolution.InvalidContextValue != null)
        {
            warnings.Add($"Gallerel Logging Service: The '{DefaultContextProperties.Encoding}' context property value '{resolution.InvalidContextValue}' of EventId='{eventId}' is not a supported encoding, {fallback}.");
        }

        // An unsupported declared encoding is only reported when the body is transcoded.
        if (resolution.UnsupportedXmlDeclarationEncoding != null && NeedsTranscoding(resolution.MessageEncodingType))
        {
            warnings.Add($"Gallerel Logging Service: The XML declaration of body {bodyId} of EventId='{eventId}' names the encoding '{resolution.UnsupportedXmlDeclarationEncoding}', which is not supported, {fallback}.");
        }

        return warnings;
    }

    /// <summary>
    /// Reads the entire underlying stream and returns its bytes, then puts the stream (and the reader)
    /// back at position zero, so the caller can still read it from the start afterwards.
    /// </summary>
    public static byte[] ReadAllBytes(StreamReader reader)
    {
        var stream = reader.BaseStream;

        // Rewinding first makes the copy include bytes the reader already consumed; a non-seekable
        // stream is copied only from its current position.
        if (stream.CanSeek)
        {
            stream.Position = 0;
        }

        using var memory = new MemoryStream();
        stream.CopyTo(memory);

        if (stream.CanSeek)
        {
            stream.Position = 0;
        }

        // The reader may hold buffered characters from before the rewind; discarding them keeps
        // its next read in step with the stream position.
        reader.DiscardBufferedData();

        return memory.ToArray();
    }

    /// <summary>
    /// Reads at most the first <paramref name="count"/> bytes of the underlying stream, then puts the
    /// stream (and the reader) back at position zero, so that the caller can still read it from the
    /// start afterwards. Returns no bytes when the stream cannot seek.
    /// </summary>
    public static byte[] ReadHead(StreamReader reader, int count)
    {
        var stream = reader.BaseStream;

        // Without seeking the head could not be put back, so nothing is read rather than consuming
        // the body.
        if (!stream.CanSeek)
        {
            return Array.Empty<byte>();
        }

        stream.Position = 0;

        var buffer = new byte[count];
        var totalRead = 0;

        int read;
        // Read may return fewer bytes than asked, so it loops until count bytes or end of stream.
        while (totalRead < count && (read = stream.Read(buffer, totalRead, count - totalRead)) > 0)
        {
            totalRead += read;
        }

        stream.Position = 0;
        reader.DiscardBufferedData();

        // A body shorter than count returns only the bytes actually read, e.g. 10 bytes for count
        // 64.
        return totalRead == count ? buffer : buffer.Take(totalRead).ToArray();
    }

    /// <summary>
    /// Decodes the body raw bytes to text with the encoding <paramref name="messageEncodingType"/>
    /// names, blanks out the <c>encoding</c> pseudo attribute of an XML declaration at its start, and
    /// encodes the result with <c>UTF-8</c>, so that the body is stored as such.
    /// </summary>
    public static StreamReader ToUtf8Reader(byte[] body, MessageEncodingType messageEncodingType)
    {
        // The declaration is blanked after decoding, so it no longer names the original encoding
        // once stored as UTF-8.
        string text = RemoveXmlDeclarationEncoding(MessageEncodingManager.DecodeToString(body, messageEncodingType));
        // No BOM is written, so the stored bytes start with the text itself.
        byte[] result = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false).GetBytes(text);

        return new StreamReader(
            new MemoryStream(result, writable: false),
            new UTF8Encoding(encoderShouldEmitUTF8Identifier: false),
            detectEncodingFromByteOrderMarks: true);
    }

    /// <summary>
    /// Replaces the <c>encoding</c> pseudo attribute of the XML declaration placed at the start of
    /// <paramref name="text"/> (optionally after a BOM) with spaces of the same length.
    /// </summary>
    /// <remarks>
    /// The length of the text is kept. The version and standalone pseudo attributes, and a text with no
    /// declaration at all, are left untouched.
    /// </remarks>
    public static string RemoveXmlDeclarationEncoding(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        Match match;
        try
        {
            // The regex has a 100 ms timeout; on timeout the text is returned unchanged instead of
            // failing the store.
            match = _xmlDeclarationEncoding.Match(text);
        }
        catch (RegexMatchTimeoutException)
        {
            return text;
        }

        if (!match.Success)
        {
            return text;
        }

        // Only the group including its leading whitespace is replaced, e.g. `
        // encoding="ISO-8859-1"` becomes 22 spaces, keeping every later offset the same.
        Group encoding = match.Groups["encoding"];

        return string.Concat(
            text.AsSpan(0, encoding.Index),
            new string(' ', encoding.Length),
            text.AsSpan(encoding.Index + encoding.Length));
    }

    /// <summary>
    /// Blanks out the <c>encoding</c> pseudo attribute of the XML declaration of a body that is valid
    /// UTF-8, so the stored bytes are read as UTF-8.
    /// Bodies that are not valid UTF-8, or that need no change, are returned unchanged.
    /// </summary>
    public static byte[] DeclareUtf8(byte[] body)
    {
        // A null body is returned as an empty array, so callers never get null back.
        if (body == null || body.Length == 0)
        {
            return body ?? Array.Empty<byte>();
        }

        string text;
        try
        {
            // Strict decoding throws on invalid bytes, so a body in another encoding is left
            // byte-for-byte untouched.
            text = _strictUtf8.GetString(body);
        }
        catch (DecoderFallbackException)
        {
            return body;
        }

        string result = RemoveXmlDeclarationEncoding(text);

        // RemoveXmlDeclarationEncoding returns the same string instance when nothing changed, so
        // the original bytes, including a BOM, are kept.
        return ReferenceEquals(result, text) ? body : new UTF8Encoding(encoderShouldEmitUTF8Identifier: false).GetBytes(result);
    }
}
