using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.MessageFormatters;
using Gallerel.Agent.MessageQueue.MsmqLibrary.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Gallerel.Agent.MessageQueue.Helpers;

/// <summary>
/// Registry for MSMQ message formatters used by sending and receiving channels.
/// </summary>
/// <remarks>
/// Lookup uses <see cref="StringComparer.OrdinalIgnoreCase"/> so both forms coexist
/// in the dictionary without case-insensitive conflicts:
/// <list type="bullet">
///   <item><term>Channel adapter URI values (for example <c>ByteArray</c>, <c>Json</c>, <c>Xml</c>, <c>ActiveX</c>)</term></item>
///   <item><term>Full formatter class names (for example <c>ByteArrayUtf8MessageFormatter</c>)</term></item>
/// </list>
/// </remarks>
public static class MsmqFormatterRegistry
{
    /// <summary>
    /// Factory receives the caller's encoding; entries whose formatter takes no encoding ignore it.
    /// ShouldStream selects BodyStream over Body in MsmqMessageBodyReader.
    /// </summary>
    private sealed record FormatterEntry(
        Func<Encoding, IMessageFormatter> Factory,
        bool ShouldStream);

    /// <summary>
    /// Keys compare with OrdinalIgnoreCase, so "json" and "JSON" both hit the Json entry. A short
    /// name and its full-name alias must keep the same factory and ShouldStream value, or the two
    /// spellings would read bodies differently.
    /// </summary>
    private static readonly Dictionary<string, FormatterEntry> _entries =
        new(StringComparer.OrdinalIgnoreCase)
        {
            // Short forms - used in channel adapter URIs and registration properties
            ["ByteArray"] = new(
                enc => new ByteArrayMessageFormatter(enc),
                false),

            ["ByteArrayUtf8"] = new(
                _ => new ByteArrayMessageFormatter.ByteArrayUtf8MessageFormatter(),
                false),

            // Full class names - kept as aliases of the short forms
            ["ByteArrayMessageFormatter"] = new(
                enc => new ByteArrayMessageFormatter(enc),
                false),

            ["ByteArrayUtf8MessageFormatter"] = new(
                _ => new ByteArrayMessageFormatter.ByteArrayUtf8MessageFormatter(),
                false),

            ["Json"] = new(
                enc => new JsonMessageFormatter(enc),
                ShouldStream: true),

            ["JsonMessageFormatter"] = new(
                enc => new JsonMessageFormatter(enc),
                ShouldStream: true),

            ["Xml"] = new(
                _ => new XmlMessageFormatter([typeof(string)]),
                ShouldStream: true),

            ["XmlMessageFormatter"] = new(
                _ => new XmlMessageFormatter([typeof(string)]),
                ShouldStream: true),

            ["ActiveX"] = new(
                _ => new ActiveXMessageFormatter(),
                ShouldStream: true),

            ["ActiveXMessageFormatter"] = new(
                _ => new ActiveXMessageFormatter(),
                ShouldStream: true),
        };

    /// <summary>
    /// Used for null, empty and unrecognised names. It does not stream, which matches
    /// FormatterShouldBeStreamed returning false for those names.
    /// </summary>
    private static readonly FormatterEntry _default = new(
        enc => new NoneMessageFormatter(enc),
        false);

    /// <summary>
    /// Resolves a formatter name to a new <see cref="IMessageFormatter"/> instance configured with <paramref name="encoding"/>.
    /// Falls back to <see cref="NoneMessageFormatter"/> for unrecognised names.
    /// </summary>
    /// <param name="formatterName">
    /// Short name from URI (<c>ByteArray</c>, <c>ByteArrayUtf8</c>, <c>Json</c>, <c>Xml</c>, <c>ActiveX</c>)
    /// or full class name (<c>ByteArrayUtf8MessageFormatter</c>, <c>JsonMessageFormatter</c>, etc.).
    /// </param>
    /// <param name="encoding">Encoding applied to body serialisation by text-based formatters.</param>
    public static IMessageFormatter ResolveFormatter(string formatterName, Encoding encoding)
    {
        // The empty check comes first because Dictionary.TryGetValue throws on a null key.
        var entry = !string.IsNullOrEmpty(formatterName) && _entries.TryGetValue(formatterName, out var found)
            ? found
            : _default;

        // The factory runs on every call, so each caller gets its own formatter instance.
        return entry.Factory(encoding);
    }

    /// <summary>
    /// Returns <see langword="true"/> if the named formatter requires stream-capable body drainage
    /// (<see cref="Message.BodyStream"/> instead of <see cref="Message.Body"/>).
    /// Returns <see langword="false"/> for unrecognised formatter names too - matching
    /// the <see cref="ResolveFormatter"/> behaviour: unknown formatter means the message has
    /// no specific formatter constraint so normal body access should be used.
    /// </summary>
    /// <param name="formatterName">Formatter name as read from the queue's <c>MessageFormatterName</c> property.</param>
    public static bool FormatterShouldBeStreamed(string formatterName)
    {
        // ByteArray and ByteArrayUtf8 return false here even though they are registered.
        return !string.IsNullOrEmpty(formatterName)
            && _entries.TryGetValue(formatterName, out var entry)
            && entry.ShouldStream;
    }
}
