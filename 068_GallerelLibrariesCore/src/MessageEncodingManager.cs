/*
 * The character sets a message body can be stored, shown and sent in. ResolveEffective picks the
 * encoding of a body by precedence: the Encoding context property, the XML declaration, the
 * EndPoint, the Message Type, then UTF-8. Decoding is strict: bytes that do not fit the set throw
 * FormatException. The Base64 types decode a Base64 text into bytes read with the named set.
 */
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public static class MessageEncodingManager
{
    /// <summary>
    /// Matches only a declaration at the very start of the text, after an optional U+FEFF and
    /// whitespace. "&lt;?xml" must be followed by whitespace, and the encoding attribute must come
    /// before the first '&gt;', in single or double quotes, with case ignored. Group 1 is the
    /// quoted name.
    /// </summary>
    private static readonly Regex XmlDeclaration = new(@"^\uFEFF?\s*<\?xml\s[^>]*?encoding\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Runs before any member is used; without the code-page provider .NET cannot return
    /// windows-1252 or ibm037 in Strict.
    /// </summary>
    static MessageEncodingManager() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    /// <summary>
    /// Uses the Display attribute's Name when the member has one, otherwise the member name. A
    /// value that names no member falls back to its number as text.
    /// </summary>
    public static string GetName(MessageEncodingType type)
        => typeof(MessageEncodingType).GetField(type.ToString())?.GetCustomAttribute<DisplayAttribute>()?.Name ?? type.ToString();

    public static bool IsDefined(MessageEncodingType type) => Enum.IsDefined(type);

    /// <summary>
    /// A range test, so it depends on the order of the enum's declaration: every member declared
    /// from Base64Encode to Base64EBCDIC counts as Base64.
    /// </summary>
    private static bool IsBase64(MessageEncodingType type) => type >= MessageEncodingType.Base64Encode && type <= MessageEncodingType.Base64EBCDIC;

    /// <summary>Encodings an EndPoint, Message Type or sent message may be set to: the defined character sets, not the Base64 conversions.</summary>
    public static bool IsConfigurable(MessageEncodingType type) => IsDefined(type) && !IsBase64(type);

    public static bool IsDownloadTarget(MessageEncodingType type) => IsDefined(type) && IsBase64(type);

    /// <summary>
    /// View and Configuration both list the configurable sets, DownloadTarget lists the Base64
    /// ones, and any other usage lists every member.
    /// </summary>
    public static IEnumerable<MessageEncodingInfo> GetAll(MessageEncodingUsage usage)
        => Enum.GetValues<MessageEncodingType>()
            .Where(type => usage switch
            {
                MessageEncodingUsage.View or MessageEncodingUsage.Configuration => IsConfigurable(type),
                MessageEncodingUsage.DownloadTarget => IsDownloadTarget(type),
                _ => true
            })
            .Select(type => new MessageEncodingInfo { MessageEncodingType = type, Name = GetName(type) });

    /// <summary>No usage (null) gives every type, as the default arm above does.</summary>
    public static IEnumerable<MessageEncodingInfo> GetAll(MessageEncodingUsage? usage)
        => usage.HasValue ? GetAll(usage.Value) : Enum.GetValues<MessageEncodingType>().Select(type => new MessageEncodingInfo { MessageEncodingType = type, Name = GetName(type) });

    public static bool KeepsByteOrderMark(MessageEncodingType type) => type is MessageEncodingType.UTF8WithBom or MessageEncodingType.UTF16WithBom
        or MessageEncodingType.Base64UTF8WithBom or MessageEncodingType.Base64UTF16WithBom;

    /// <summary>The character set of a type; a Base64 type gives the set its decoded bytes are read with.</summary>
    public static Encoding GetEncoding(MessageEncodingType type) => type switch
    {
        MessageEncodingType.UTF8WithBom or MessageEncodingType.Base64UTF8WithBom => new UTF8Encoding(true, true),
        MessageEncodingType.UTF16 or MessageEncodingType.Base64UTF16 => new UnicodeEncoding(false, false, true),
        MessageEncodingType.UTF16WithBom or MessageEncodingType.Base64UTF16WithBom => new UnicodeEncoding(false, true, true),
        MessageEncodingType.ASCII or MessageEncodingType.Base64ASCII => Strict("us-ascii"),
        MessageEncodingType.Windows1252 or MessageEncodingType.Base64Windows1252 => Strict("windows-1252"),
        MessageEncodingType.ISO8859_1 or MessageEncodingType.Base64ISO8859_1 => Strict("iso-8859-1"),
        MessageEncodingType.EBCDIC or MessageEncodingType.Base64EBCDIC => Strict("ibm037"),
        _ => new UTF8Encoding(false, true)
    };

    /// <summary>
    /// With exception fallbacks, a byte or character the set cannot map throws instead of being
    /// replaced, which is what keeps decoding strict.
    /// </summary>
    private static Encoding Strict(string name) => Encoding.GetEncoding(name, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);

    /// <summary>
    /// Base64Encode returns the raw bytes as Base64 text. Any other Base64 type first turns its
    /// ASCII Base64 text back into bytes. An undefined type is read leniently as UTF-8, and a
    /// defined type is read strictly with GetEncoding.
    /// </summary>
    public static string DecodeToString(byte[] bytes, MessageEncodingType type)
    {
        bytes ??= [];
        if (type == MessageEncodingType.Base64Encode)
        {
            return Convert.ToBase64String(bytes);
        }

        if (IsBase64(type))
        {
            // Leading and trailing whitespace is trimmed first, and malformed Base64 throws
            // FormatException from Convert before the try below.
            bytes = Convert.FromBase64String(Encoding.ASCII.GetString(bytes).Trim());
        }
        else if (!IsDefined(type))
        {
            // An unknown set is read as UTF-8, replacing what does not fit.
            return new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');
        }

        var encoding = GetEncoding(type);
        var preamble = encoding.GetPreamble();
        // The preamble is dropped only when the set has one and the bytes start with it:
        // UTF8WithBom skips EF BB BF and UTF16WithBom skips FF FE. UTF-8, UTF16 and the code-page
        // sets have an empty preamble and skip nothing.
        var skip = preamble.Length > 0 && bytes.AsSpan().StartsWith(preamble) ? preamble.Length : 0;
        try
        {
            return encoding.GetString(bytes, skip, bytes.Length - skip);
        }
        catch (DecoderFallbackException ex)
        {
            throw new FormatException($"The bytes are not valid {GetName(type)}: {ex.Message}", ex);
        }
    }

    public static byte[] DecodeToUtf8Bytes(byte[] bytes, MessageEncodingType type)
        => new UTF8Encoding(false).GetBytes(DecodeToString(bytes, type));

    public static byte[] EncodeFromString(string text, MessageEncodingType type)
    {
        text ??= string.Empty;
        if (type == MessageEncodingType.Base64Encode)
        {
            // Base64Encode writes the text as UTF-8 without a mark, then as Base64 in ASCII bytes.
            return Encoding.ASCII.GetBytes(Convert.ToBase64String(new UTF8Encoding(false).GetBytes(text)));
        }

        var encoding = GetEncoding(type);
        // The preamble is empty for every set but the WithBom ones, so only those start with a
        // mark. A character the strict set cannot encode throws EncoderFallbackException here.
        var bytes = encoding.GetPreamble().Concat(encoding.GetBytes(text)).ToArray();
        // Base64 wraps the bytes with the mark included: Base64UTF8WithBom of "A" encodes EF BB BF
        // 41 to the ASCII text 77u/QQ==.
        return IsBase64(type) ? Encoding.ASCII.GetBytes(Convert.ToBase64String(bytes)) : bytes;
    }

    /// <summary>Encodes edited text like the stored original: its set, and its byte order mark when it had one.</summary>
    public static byte[] EncodeLikeOriginal(string text, MessageEncodingType originalEncoding, byte[] original)
    {
        if (IsConfigurable(originalEncoding))
        {
            return EncodeFromString(text, originalEncoding);
        }

        // A Base64 or undefined original falls back to UTF-8 and keeps the mark only when the
        // stored bytes began with EF BB BF.
        var bom = Encoding.UTF8.GetPreamble();
        var body = new UTF8Encoding(false).GetBytes(text ?? string.Empty);
        return (original ?? []).AsSpan().StartsWith(bom) ? bom.Concat(body).ToArray() : body;
    }

    /// <summary>Reads an encoding context value or character set name: "utf-8", "UTF16", "windows-1252", "IBM037"...</summary>
    public static MessageEncodingType? ParseEncodingContextValue(string? value)
    {
        var name = value?.Trim();
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        // Enum.TryParse accepts member names in any case but also digit strings such as "3", so
        // the int check rejects numbers. IsConfigurable turns away Base64 names, which then reach
        // the switch and give null.
        if (Enum.TryParse<MessageEncodingType>(name, true, out var type) && IsConfigurable(type) && !int.TryParse(name, out _))
        {
            return type;
        }

        // Common set names that are not member names, compared in lower case: "UTF-8" and "Latin1"
        // match, while "utf-16be" gives null.
        return name.ToLowerInvariant() switch
        {
            "utf-8" or "utf8" => MessageEncodingType.UTF8,
            "utf-16" or "utf-16le" or "unicode" => MessageEncodingType.UTF16,
            "us-ascii" or "ascii" => MessageEncodingType.ASCII,
            "windows-1252" or "cp1252" => MessageEncodingType.Windows1252,
            "iso-8859-1" or "latin1" => MessageEncodingType.ISO8859_1,
            "ibm037" or "ebcdic" => MessageEncodingType.EBCDIC,
            _ => null
        };
    }

    /// <summary>
    /// The same check on the first bytes of a body, read as Latin-1 so every byte stays one character.
    /// </summary>
    public static XmlDeclarationEncoding DetectXmlDeclarationEncoding(byte[] head) => DetectXmlDeclarationEncoding(Encoding.Latin1.GetString(head ?? []));

    /// <summary>
    /// An encoding="ISO-8859-1" declaration gives ISO8859_1 through the lower-case switch, and
    /// encoding="Shift_JIS" is kept as UnsupportedName.
    /// </summary>
    public static XmlDeclarationEncoding DetectXmlDeclarationEncoding(string? head)
    {
        var match = XmlDeclaration.Match(head ?? string.Empty);
        if (!match.Success)
        {
            return XmlDeclarationEncoding.None;
        }

        var name = match.Groups[1].Value;
        var type = ParseEncodingContextValue(name);
        return type.HasValue
            ? new XmlDeclarationEncoding { MessageEncodingType = type }
            : new XmlDeclarationEncoding { UnsupportedName = name };
    }

    public static MessageEncodingResolution ResolveEffective(
        IDictionary<string, string>? contextProperties,
        XmlDeclarationEncoding? xmlDeclaration,
        MessageEncodingType? endPointEncoding,
        MessageEncodingType? messageTypeEncoding)
    {
        var resolution = new MessageEncodingResolution { MessageEncodingType = MessageEncodingType.UTF8, Source = MessageEncodingSource.Default };
        // A missing or whitespace context value is ignored and not recorded as invalid.
        if (contextProperties != null && contextProperties.TryGetValue(DefaultContextProperties.Encoding, out var contextValue) && !string.IsNullOrWhiteSpace(contextValue))
        {
            var fromContext = ParseEncodingContextValue(contextValue);
            if (fromContext.HasValue)
            {
                resolution.MessageEncodingType = fromContext.Value;
                resolution.Source = MessageEncodingSource.Context;
                // Returning here leaves UnsupportedXmlDeclarationEncoding unset, even when the
                // declaration named an unknown set.
                return resolution;
            }

            resolution.InvalidContextValue = contextValue;
        }

        // Recorded before the fallbacks, so it is kept when a later source decides. For example,
        // context "x", a Shift_JIS declaration and EndPoint Windows1252 give Windows1252 from
        // EndPoint, with InvalidContextValue "x" and this name both set.
        resolution.UnsupportedXmlDeclarationEncoding = xmlDeclaration?.UnsupportedName;
        if (xmlDeclaration?.MessageEncodingType is { } declared)
        {
            resolution.MessageEncodingType = declared;
            resolution.Source = MessageEncodingSource.XmlDeclaration;
        }
        else if (endPointEncoding.HasValue)
        {
            // The EndPoint and Message Type values are used as given, without the IsConfigurable
            // check that parsed names get.
            resolution.MessageEncodingType = endPointEncoding.Value;
            resolution.Source = MessageEncodingSource.EndPoint;
        }
        else if (messageTypeEncoding.HasValue)
        {
            resolution.MessageEncodingType = messageTypeEncoding.Value;
            resolution.Source = MessageEncodingSource.MessageType;
        }

        return resolution;
    }

    /// <summary>Where a resolved encoding came from, for a tooltip.</summary>
    public static string GetSourceText(MessageEncodingResolution? resolution)
        => resolution is null || resolution.Source == MessageEncodingSource.Default
            ? "the default encoding"
            : "taken from the " + (typeof(MessageEncodingSource).GetField(resolution.Source.ToString())?.GetCustomAttribute<DisplayAttribute>()?.Name ?? resolution.Source.ToString());
}
