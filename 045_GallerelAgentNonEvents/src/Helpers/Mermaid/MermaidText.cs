/*
 * Turns arbitrary text into fragments that can sit inside Mermaid diagram source. Normalize first
 * collapses whitespace and control characters and truncates to a rune budget. Encode then rewrites
 * each special character as #code; using its decimal code point. The public wrappers differ only
 * in whether they add surrounding quotes and whether a leading ASCII letter is also encoded. Id
 * builds node identifiers on its own and shares no state with the label path.
 */
using System.Globalization;
using System.Text;

namespace Gallerel.Agent.NonEvents.Helpers.Mermaid;

/// <summary>
/// Encodes free text before placing it into a textual Mermaid diagram.
/// </summary>
public static class MermaidText
{
    public const int DefaultMaxLabelLength = 80;
    /// <summary>
    /// ASCII characters that MustEncode always rewrites in #code; form; every other ASCII character
    /// is written literally.
    /// </summary>
    private const string EncodedAscii = "\"#;%&<>:{}[]()|\\`";
    private const char PlaceholderStart = 'ﬂ';
    private const char PlaceholderEnd = '¶';
    private const string Ellipsis = "\u2026";
    /// <summary>
    /// Returned when normalization leaves nothing, so blank, whitespace-only or null input still
    /// yields a non-empty fragment in the same #code; form as encoded output.
    /// </summary>
    private const string EmptyLabel = "#160;";

    /// <summary>
    /// Creates an always-valid Mermaid node identifier from an application-supplied index.
    /// </summary>
    /// <param name="index">Zero-based element position.</param>
    /// <returns>A deterministic Mermaid node identifier.</returns>
    public static string Id(int index)
    {
        // Negative indexes are rejected, so the result is always n followed by digits; for
        // example, 3 gives n3.
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        return "n" + index.ToString(CultureInfo.InvariantCulture);
    }
    /// <summary>
    /// Creates a quoted flowchart node label, encoding every character with special Mermaid meaning.
    /// </summary>
    /// <param name="text">Raw label text.</param>
    /// <param name="maxLength">Maximum label length, including the Unicode ellipsis when truncation occurs.</param>
    /// <returns>A double-quoted Mermaid label ready for node text.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="maxLength"/> is less than 1.</exception>
    public static string FlowchartLabel(string text, int maxLength = DefaultMaxLabelLength) =>
        "\"" + Encode(text, maxLength, encodeLeadingLetter: false) + "\"";
    /// <summary>
    /// Encodes generated text for a Mermaid sequence diagram, including arrow and asset markup characters.
    /// </summary>
    /// <param name="text">Raw text value.</param>
    /// <param name="maxLength">Maximum label length, including the Unicode ellipsis when truncation occurs.</param>
    /// <returns>Encoded text safe to place after a sequence diagram text delimiter.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="maxLength"/> is less than 1.</exception>
    public static string SequenceText(string text, int maxLength = DefaultMaxLabelLength) =>
        Encode(text, maxLength, encodeLeadingLetter: false);
    /// <summary>
    /// Encodes gantt task text, preventing parser words and leading task status markers.
    /// </summary>
    /// <param name="text">Raw task name.</param>
    /// <param name="maxLength">Maximum label length, including the Unicode ellipsis when truncation occurs.</param>
    /// <returns>Encoded text safe for the first field of a Mermaid gantt task.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="maxLength"/> is less than 1.</exception>
    public static string GanttText(string text, int maxLength = DefaultMaxLabelLength) =>
        Encode(text, maxLength, encodeLeadingLetter: true);
    /// <summary>
    /// Creates a quoted xychart label, including spaces and repeated category values.
    /// </summary>
    /// <param name="text">Raw axis label or category value.</param>
    /// <param name="maxLength">Maximum label length, including the Unicode ellipsis when truncation occurs.</param>
    /// <returns>A double-quoted Mermaid xychart label.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="maxLength"/> is less than 1.</exception>
    public static string XyChartLabel(string text, int maxLength = DefaultMaxLabelLength) =>
        "\"" + Encode(text, maxLength, encodeLeadingLetter: false) + "\"";
    private static string Encode(string text, int maxLength, bool encodeLeadingLetter)
    {
        // Rejects maxLength below 1, which Normalize relies on because it keeps maxLength - 1
        // runes before adding the ellipsis.
        ArgumentOutOfRangeException.ThrowIfLessThan(maxLength, 1);
        // Truncation counts runes before encoding, so the encoded string can be much longer than
        // maxLength; a single < counts as one rune but becomes #60; below.
        List<Rune> cleaned = Normalize(text, maxLength);
        if (cleaned.Count == 0)
            return EmptyLabel;
        StringBuilder encoded = new();
        for (var index = 0; index < cleaned.Count; ++index)
        {
            Rune rune = cleaned[index];
            // Only GanttText sets encodeLeadingLetter, and then a leading ASCII letter is encoded
            // too, so 'done x' starts with #100; instead of d.
            var encodeWord = index == 0 && encodeLeadingLetter && rune.IsAscii && Rune.IsLetter(rune);
            if (encodeWord || MustEncode(rune))
                _ = encoded
                    .Append('#')
                    .Append(rune.Value.ToString(CultureInfo.InvariantCulture))
                    .Append(';');
            else
                _ = encoded.Append(rune);
        }
        return encoded.ToString();
    }
    /// <summary>
    /// Non-ASCII runes, including the ellipsis that Normalize appends, pass through literally,
    /// except the two placeholder characters, which are encoded like the ASCII set.
    /// </summary>
    private static bool MustEncode(Rune rune) => rune.IsAscii
        ? EncodedAscii.Contains((char)rune.Value)
        : rune.Value is PlaceholderEnd or '\uFB02'; // ﬂ
    private static List<Rune> Normalize(string text, int maxLength)
    {
        List<Rune> result = [];
        var pendingSpace = false;
        foreach (Rune rune in (text ?? string.Empty).EnumerateRunes())
        {
            if (Rune.IsWhiteSpace(rune) || Rune.IsControl(rune))
            {
                // Runs of whitespace or control characters collapse to one pending space. Leading
                // runs are dropped because result is still empty, and trailing runs are dropped
                // because the space is only added before a following rune, so '  a \t b\n' becomes
                // 'a b'.
                pendingSpace = result.Count > 0;
                continue;
            }
            if (pendingSpace)
            {
                result.Add(new(' '));
                pendingSpace = false;
            }
            result.Add(rune);
        }
        if (result.Count <= maxLength)
            return result;
        // Keeps maxLength - 1 runes to leave room for the ellipsis, so 'abcdefg' with maxLength 5
        // keeps 'abcd' and ends as 'abcd…'; maxLength 1 keeps nothing and yields just the
        // ellipsis.
        result.RemoveRange(maxLength - 1, result.Count - (maxLength - 1));
        // A kept trailing space is dropped so the ellipsis follows the word: 'abc defg' with
        // maxLength 5 gives 'abc…', one rune under the limit.
        if (result.Count > 0 && result[^1].Value == ' ')
            result.RemoveAt(result.Count - 1);
        result.Add(Rune.GetRuneAt(Ellipsis, 0));
        return result;
    }
}
