/*
 * Converts a Draw.io HTML cell label into plain text lines by splitting on br tags, stripping
 * other tags, HTML-decoding, trimming and dropping empty pieces. The first two remaining lines
 * become the name and the type.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Parses the multi-line HTML value attribute of Draw.io mxCell elements.
/// Draw.io exports node labels as HTML where the first line is the node name
/// and the second line is the type (e.g. location name, system name).
/// Example: "Integration.ExampleOne.OrderPublishPipeline<br>Pipeline"
/// </summary>
public static partial class DrawioValueParser
{
    /// <summary>
    /// Parses the name and optional type from a Draw.io cell value.
    /// </summary>
    public static (string name, string type) ParseNameAndType(string htmlValue)
    {
        var lines = ParseLines(htmlValue);
        // Empty pieces are dropped, so a leading br or blank first line moves the next non-empty
        // line into the name slot. With no lines, both parts are empty strings, never null.
        var name = lines.Count > 0 ? lines[0] : string.Empty;
        var type = lines.Count > 1 ? lines[1] : string.Empty;
        return (name, type);
    }

    /// <summary>
    /// Parses all lines from a Draw.io HTML cell value.
    /// </summary>
    public static IReadOnlyList<string> ParseLines(string htmlValue)
    {
        if (string.IsNullOrEmpty(htmlValue)) return Array.Empty<string>();

        // Matches br, BR, <br/> and <br /> alike, so "A<br/>B" splits into "A" and "B".
        var lines = BrTagRegex().Split(htmlValue);
        var result = new List<string>(lines.Length);
        foreach (var line in lines)
        {
            var decoded = StripTagsAndDecode(line);
            if (!string.IsNullOrEmpty(decoded)) result.Add(decoded);
        }
        return result;
    }

    private static string StripTagsAndDecode(string input)
    {
        // Tags are removed before decoding, so encoded text such as &lt;b&gt; survives as a
        // literal "<b>" instead of being stripped as a tag.
        var stripped = HtmlTagRegex().Replace(input, string.Empty);
        return WebUtility.HtmlDecode(stripped).Trim();
    }

    [GeneratedRegex(@"<br\s*/?>", RegexOptions.IgnoreCase)]
    private static partial Regex BrTagRegex();

    [GeneratedRegex(@"<[^>]+>")]
    private static partial Regex HtmlTagRegex();
}
