using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Parser for mxCell value content that may be HTML-encoded text (typical draw.io cell label).
/// Splits content on &lt;br/&gt; and extracts the first two lines as Name and Type.
/// </summary>
public static partial class DrawioValueParser
{
    /// <summary>
    /// Matches &lt;br&gt;, &lt;br/&gt; and &lt;br /&gt; in any case, so each draw.io line break
    /// splits the label whatever form the editor wrote.
    /// </summary>
    [GeneratedRegex(@"<br\s*/?>", RegexOptions.IgnoreCase)]
    private static partial Regex BrTagRegex();

    /// <summary>
    /// Strips any remaining tag, such as div or span wrappers, but leaves entities intact so they
    /// can be decoded afterwards.
    /// </summary>
    [GeneratedRegex(@"<[^>]+>")]
    private static partial Regex HtmlTagRegex();

    /// <summary>
    /// Parses the mxCell value into (Name, Type). First line = Name, second line = Type.
    /// HTML-encoded content (as draw.io stores it) is decoded and HTML tags are stripped.
    /// Missing lines default to empty string.
    /// </summary>
    public static (string Name, string Type) ParseNameAndType(string htmlValue)
    {
        // Blank lines are already dropped, so a label like "<br/>Orders<br/>Queue" still yields
        // Name "Orders" and Type "Queue".
        var lines = ParseLines(htmlValue);
        var name = lines.Count > 0 ? lines[0] : string.Empty;
        var type = lines.Count > 1 ? lines[1] : string.Empty;
        return (name, type);
    }

    /// <summary>
    /// Parses the mxCell value into individual lines (split on &lt;br/&gt;).
    /// HTML-encoded content is decoded and HTML tags are stripped from each line.
    /// </summary>
    public static IReadOnlyList<string> ParseLines(string htmlValue)
    {
        // Null and empty input give an empty list, which the caller turns into two empty strings.
        if (string.IsNullOrEmpty(htmlValue))
        {
            return Array.Empty<string>();
        }

        var rawLines = BrTagRegex().Split(htmlValue);
        var result = new List<string>(rawLines.Length);
        foreach (var raw in rawLines)
        {
            var line = StripTagsAndDecode(raw);
            if (!string.IsNullOrEmpty(line))
            {
                result.Add(line);
            }
        }

        return result;
    }

    private static string StripTagsAndDecode(string input)
    {
        // Tags are stripped before decoding; decoding first would turn an encoded "&lt;x&gt;" into
        // a tag and then remove real text.
        var stripped = HtmlTagRegex().Replace(input, string.Empty);
        var decoded = System.Net.WebUtility.HtmlDecode(stripped);
        // Trimming means a line of only spaces or decoded non-breaking spaces counts as empty and
        // is skipped.
        return decoded.Trim();
    }
}
