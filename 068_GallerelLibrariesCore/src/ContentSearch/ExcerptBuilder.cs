/*
 * Turns match spans in a plain text into a short excerpt with highlight offsets relative to that
 * excerpt. Group splits sorted spans into clusters that fit one window. Build then places a window
 * of about 160 characters that starts 60 characters before the first span, snaps both edges to
 * whitespace, collapses whitespace, adds ellipses at cut edges, and remaps each span through an
 * offset table.
 */
using System.Text;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Builds the ~160 character window around a match and, reusing the same index arithmetic,
/// the markup-free excerpt and its highlight offsets.
/// </summary>
public static class ExcerptBuilder
{
    public const int WindowLength = 160;
    private const int LeadLength = 60;
    /// <summary>
    /// How far, in characters, a window edge may move to reach whitespace before the cut is left
    /// inside a word.
    /// </summary>
    private const int BoundarySearch = 24;
    private const string Ellipsis = "…";

    /// <summary>Nearby matches share a window so neither is lost past the first 160 characters.</summary>
    public static List<List<TextSpan>> Group(IReadOnlyList<TextSpan> spans)
    {
        var groups = new List<List<TextSpan>>();
        List<TextSpan>? group = null;
        foreach (var span in spans)
        {
            // Spans must arrive ordered by start. A span joins the current group while it ends
            // within 100 characters (160 minus the 60 lead) of the group's first start. With a
            // first start of 10, a span ending at 115 gives 105 and opens a new group.
            if (group is null || span.End - group[0].Start > WindowLength - LeadLength)
            {
                group = [];
                groups.Add(group);
            }

            group.Add(span);
        }

        return groups;
    }

    public static (string Excerpt, List<HighlightRange> Highlights) Build(string text, IReadOnlyList<TextSpan> group)
    {
        ArgumentNullException.ThrowIfNull(text);
        if (group.Count == 0)
        {
            return (string.Empty, []);
        }

        var first = group[0].Start;
        var last = group[^1].End;

        var start = Math.Max(0, first - LeadLength);
        start = BackToBoundary(text, start);
        // The window covers at least 160 characters but stretches to the last span's end, so a
        // wide group is never cut.
        var end = Math.Min(text.Length, Math.Max(last, start + WindowLength));
        end = ForwardToBoundary(text, end);

        var excerpt = new StringBuilder();
        // Maps every source offset from start to end inclusive to its excerpt offset. The extra
        // slot lets a span ending exactly at end resolve.
        var map = new int[end - start + 1];
        var pendingSpace = false;
        var leadingEllipsis = start > 0;
        if (leadingEllipsis)
        {
            excerpt.Append(Ellipsis);
        }

        for (var i = start; i < end; i++)
        {
            var c = text[i];
            var isWhitespace = char.IsWhiteSpace(c);
            if (isWhitespace)
            {
                // Leading whitespace, including whitespace right after the ellipsis, never yields
                // a space. Later runs become one space, written only before the next visible
                // character, so trailing whitespace is dropped.
                pendingSpace = excerpt.Length > (leadingEllipsis ? Ellipsis.Length : 0);
                map[i - start] = excerpt.Length;
                continue;
            }

            if (pendingSpace)
            {
                excerpt.Append(' ');
                pendingSpace = false;
            }

            map[i - start] = excerpt.Length;
            excerpt.Append(c);
        }

        map[end - start] = excerpt.Length;

        if (end < text.Length)
        {
            excerpt.Append(Ellipsis);
        }

        var highlights = new List<HighlightRange>();
        foreach (var span in group)
        {
            // Span ends outside the window are clamped to its edges. Zero-length results are
            // skipped, which is how a (0, 0) span gives an excerpt with no highlight.
            var from = map[Math.Clamp(span.Start - start, 0, map.Length - 1)];
            var to = map[Math.Clamp(span.End - start, 0, map.Length - 1)];
            if (to > from)
            {
                highlights.Add(new HighlightRange(from, to - from));
            }
        }

        return (excerpt.ToString(), highlights);
    }

    private static int BackToBoundary(string text, int start)
    {
        if (start == 0)
        {
            return 0;
        }

        // Scans back up to 24 characters for whitespace and starts on the character after it. If
        // none is found, the cut stays mid-word.
        for (var i = start; i > Math.Max(0, start - BoundarySearch); i--)
        {
            if (char.IsWhiteSpace(text[i - 1]))
            {
                return i;
            }
        }

        return start;
    }

    private static int ForwardToBoundary(string text, int end)
    {
        if (end >= text.Length)
        {
            return text.Length;
        }

        // Stops the window at the first whitespace within 24 characters of end, otherwise keeps
        // end.
        for (var i = end; i < Math.Min(text.Length, end + BoundarySearch); i++)
        {
            if (char.IsWhiteSpace(text[i]))
            {
                return i;
            }
        }

        return end;
    }
}
