/*
 * Builds and splits the text that stores a flow's protocol together with its message type name,
 * joined by " / ". Compose writes that text, and Candidates lists every way it can be split.
 * Resolve tries those splits against a caller-supplied name lookup, which Memoize can wrap so
 * repeated names are looked up once.
 */
#nullable enable

namespace Gallerel.Libraries.Core;

/// <summary>
/// Single canonical codec for the persisted Technology &lt;-&gt; MessageType text. Composition is
/// additive (<c>protocol / message type</c>); resolution is multi-candidate so the split point can be found
/// without a stored message-type id (REM-25, S1.E.6).
/// </summary>
public static class C4FlowTechnologyText
{
    /// <summary>Canonical separator between protocol and message type.</summary>
    public const string Separator = " / ";

    /// <summary>
    /// Composes the canonical persisted text.
    /// </summary>
    /// <param name="protocol">Protocol together with the message type name.</param>
    /// <param name="messageTypeName">Message type name (e.g. <c>FTP</c>).</param>
    /// <returns>Canonical <c>protocol / message type</c> text; protocol only when already suffixed with the name; never starts with the separator.</returns>
    public static string Compose(string? protocol, string? messageTypeName)
    {
        var left = protocol?.Trim() ?? string.Empty;
        var right = messageTypeName?.Trim() ?? string.Empty;

        // If the protocol already ends with " / " plus the name, it is returned unchanged, so
        // composing twice does not double the suffix: ("SFTP / FTP", "FTP") and ("SFTP", "FTP")
        // both give "SFTP / FTP".
        if (right.Length == 0 || (" " + left).EndsWith(Separator + right, StringComparison.Ordinal))
        {
            return left;
        }

        // With no protocol the result is "/ FTP", without the leading space. Candidates pads it
        // back so it still splits.
        return left.Length == 0 ? Separator.TrimStart() + right : left + Separator + right;
    }

    /// <summary>
    /// Splits persisted text into ALL candidate Protocol/MessageType pairs (one per <c>" / "</c> occurrence,
    /// left→right) and returns the leftmost candidate whose right part resolves to a message type id; when
    /// none resolves, returns the fully-split candidate with <see cref="C4FlowTechnologyMatch.MessageTypeId"/>
    /// null (name-only) and, as long as a separator existed,
    /// <see cref="C4FlowTechnologyMatch.MessageTypeText"/> filled with the right part so admin-only types
    /// render as a badge.
    /// </summary>
    /// <param name="technology">Persisted technology text.</param>
    /// <param name="findMessageTypeId">Post-normalized (trim+upper) name lookup, returning the id or null; <c>null</c> delegate → no resolution.</param>
    public static C4FlowTechnologyMatch Resolve(string? technology, Func<string, int?>? findMessageTypeId)
    {
        var text = technology?.Trim() ?? string.Empty;
        var candidates = Candidates(text);

        // When no separator is followed by a non-empty name, there is no message type, so the
        // whole text is returned as the protocol.
        if (candidates.Count == 0)
        {
            return new C4FlowTechnologyMatch(text, null, null, null);
        }

        if (findMessageTypeId is not null)
        {
            // Candidates run from the longest name to the shortest, so the first hit prefers the
            // longest message type name that resolves.
            foreach (var (protocol, name) in candidates)
            {
                var messageTypeId = findMessageTypeId(name);
                if (messageTypeId.HasValue)
                {
                    return new C4FlowTechnologyMatch(protocol, messageTypeId, name, null);
                }
            }
        }

        // With no hit or no lookup, the protocol keeps the whole text, and the last, shortest
        // right part is reported only as display text.
        var fallback = candidates[^1];
        return new C4FlowTechnologyMatch(text, null, null, fallback.MessageTypeName);
    }

    /// <summary>
    /// Wraps a lookup with per-call memoization (one lookup per distinct post-normalized name) for the
    /// per-row join path.
    /// </summary>
    /// <param name="findMessageTypeId">The raw name lookup, or <c>null</c> (then the result is <c>null</c>).</param>
    public static Func<string, int?>? Memoize(Func<string, int?>? findMessageTypeId)
    {
        if (findMessageTypeId is null)
        {
            return null;
        }

        // Results, including nulls for unknown names, are cached by exact name for the life of the
        // returned delegate, so each distinct name reaches the inner lookup once.
        Dictionary<string, int?> known = new(StringComparer.Ordinal);
        return name =>
        {
            if (!known.TryGetValue(name, out var id))
            {
                id = findMessageTypeId(name);
                known[name] = id;
            }

            return id;
        };
    }

    internal static List<(string Protocol, string MessageTypeName)> Candidates(string text)
    {
        List<(string Protocol, string MessageTypeName)> candidates = [];
        // The leading space lets text that begins with "/ " match the separator at index 0, giving
        // an empty protocol.
        var padded = " " + text;
        var index = padded.IndexOf(Separator, StringComparison.Ordinal);

        while (index >= 0)
        {
            var protocol = padded[..index].Trim();
            var name = padded[(index + Separator.Length)..].Trim();
            if (name.Length > 0)
            {
                candidates.Add((protocol, name));
            }

            // Searching again from one past the match finds every occurrence: "A / B / C" yields
            // ("A", "B / C") then ("A / B", "C").
            index = padded.IndexOf(Separator, index + 1, StringComparison.Ordinal);
        }

        return candidates;
    }
}

/// <summary>
/// Pairing resolution result: the protocol text plus (post-normalized name lookup) the message type id when the
/// right part resolves. When no candidate resolves <see cref="MessageTypeId"/> is null (name-only or plain).
/// </summary>
public sealed record C4FlowTechnologyMatch(
    string Protocol,
    int? MessageTypeId,
    string? MessageTypeName,
    string? MessageTypeText);
