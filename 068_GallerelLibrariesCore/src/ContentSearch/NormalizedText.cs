/*
 * Holds normalized text together with segments that link its offsets to the original source.
 * Callers map a hit's plain offset back to the source with ToSourceOffset or TryMapToSource, then
 * get a one-based line number from LineAt and context from HeadingPathAt. Segments and headings
 * must be sorted by plain offset, because the lookups binary-search or stop at the first entry
 * past the position. Identity builds the trivial case of one unpinned segment covering the whole
 * text.
 */
namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Normalized text with an offset map back to the original source, the source's line starts
/// and a heading catalog.
/// </summary>
public sealed class NormalizedText
{
    // Segments in plain-offset order; a pinned segment maps every plain offset inside it to
    // its SourceStart.
    internal readonly record struct Segment(int PlainStart, int SourceStart, int Length, bool Pinned);

    /// <summary>
    /// Must stay in ascending PlainStart order for the binary search in ToSourceOffset.
    /// </summary>
    private readonly List<Segment> _segments;
    /// <summary>
    /// Ascending and always starting at 0, as built by LineStarts, which LineAt's binary search
    /// needs.
    /// </summary>
    private readonly int[] _lineStarts;

    internal NormalizedText(string text, List<Segment> segments, int[] lineStarts,
        List<HeadingInfo> headings)
    {
        Text = text;
        _segments = segments;
        _lineStarts = lineStarts;
        Headings = headings;
    }

    public string Text { get; }

    public IReadOnlyList<HeadingInfo> Headings { get; }

    // No normalization: a single identity segment and no headings.
    public static NormalizedText Identity(string text)
    {
        text ??= string.Empty;
        return new NormalizedText(text,
            new List<Segment> { new(0, 0, text.Length, false) }, LineStarts(text),
            new List<HeadingInfo>());
    }

    /// <summary>Maps a normalized offset back to the original text; inside a pinned segment
    /// the segment's own source offset is returned.</summary>
    public int ToSourceOffset(int plainOffset)
    {
        if (_segments.Count == 0)
        {
            return 0;
        }

        // Last segment with PlainStart <= plainOffset.
        var low = 0;
        var high = _segments.Count - 1;
        // The midpoint rounds up so that low = mid always makes progress. With PlainStarts 0, 10
        // and 20 and offset 15, mid is 1 (low becomes 1), then mid is 2 (high becomes 1), so
        // segment 1 is chosen. An offset before the first PlainStart stays at segment 0.
        while (low < high)
        {
            var mid = (low + high + 1) / 2;
            if (_segments[mid].PlainStart <= plainOffset)
            {
                low = mid;
            }
            else
            {
                high = mid - 1;
            }
        }

        var segment = _segments[low];
        if (segment.Pinned)
        {
            return segment.SourceStart;
        }

        // The clamp keeps the result inside the segment. With PlainStart 10, SourceStart 40 and
        // Length 5, offset 12 maps to 42 and offset 20 maps to 44. A zero-length segment maps to
        // its SourceStart.
        var delta = Math.Clamp(plainOffset - segment.PlainStart, 0, Math.Max(0, segment.Length - 1));
        return segment.SourceStart + delta;
    }

    /// <summary>Maps an original offset forward to the normalized text; offsets past the last
    /// segment map to the end of the text.</summary>
    public int ToPlainOffset(int sourceOffset)
    {
        // A linear scan. A source offset that falls between segments resolves to the start of the
        // next segment: for a pinned segment its PlainStart, and otherwise through the Max(0, …)
        // below.
        foreach (var segment in _segments)
        {
            if (segment.Pinned)
            {
                if (segment.SourceStart >= sourceOffset)
                {
                    return segment.PlainStart;
                }

                continue;
            }

            if (segment.SourceStart + segment.Length > sourceOffset)
            {
                return segment.PlainStart + Math.Max(0, sourceOffset - segment.SourceStart);
            }
        }

        return Text.Length;
    }

    /// <summary>
    /// Maps a plain span to a contiguous source span of the same length. False when the span
    /// is out of range, touches a pinned segment or crosses a gap between segments.
    /// </summary>
    public bool TryMapToSource(int plainStart, int length, out int sourceStart)
    {
        sourceStart = -1;
        if (length <= 0 || plainStart < 0 || plainStart + length > Text.Length)
        {
            return false;
        }

        var plainEnd = plainStart + length;
        var sourceEnd = -1;
        foreach (var s in _segments)
        {
            var segEnd = s.PlainStart + s.Length;
            // Zero-length segments contribute no characters and are skipped, so they never break
            // contiguity.
            if (segEnd <= plainStart || s.Length == 0)
            {
                continue;
            }

            if (s.PlainStart >= plainEnd)
            {
                break;
            }

            if (s.Pinned)
            {
                return false;
            }

            var from = Math.Max(plainStart, s.PlainStart);
            var pair = s.SourceStart + (from - s.PlainStart);
            // With plain 0–5 mapping to source 0–5 and plain 5–10 mapping to source 7–12, the span
            // at plain 3 with length 4 ends the first segment at source 5 but resumes at 7, so the
            // method returns false.
            if (sourceStart >= 0 && pair != sourceEnd)
            {
                return false; // A gap at a segment boundary: not contiguous.
            }

            if (sourceStart < 0)
            {
                sourceStart = pair;
            }

            sourceEnd = pair + (Math.Min(plainEnd, segEnd) - from);
        }

        // The length check also fails a span that reaches plain offsets covered by no segment,
        // since those add nothing to sourceEnd.
        return sourceStart >= 0 && sourceEnd - sourceStart == length;
    }

    public int LineAt(int sourceOffset)
    {
        var raw = Array.BinarySearch(_lineStarts, sourceOffset);
        if (raw < 0)
        {
            raw = ~raw - 1; // Insertion point - 1
        }

        return Math.Max(0, raw) + 1;
    }

    // The heading preceding a position (last heading whose plain offset is <= the
    // offset), null when none.
    public HeadingInfo HeadingBefore(int plainOffset)
    {
        // The early break relies on Headings being sorted by PlainOffset.
        HeadingInfo best = null;
        foreach (var heading in Headings)
        {
            if (heading.PlainOffset > plainOffset)
            {
                break;
            }

            best = heading;
        }

        return best;
    }

    /// <summary>
    /// The path of headings leading to a position, outermost first, joined by " / ": the
    /// heading at or before the position plus its enclosing headings, at most three in all;
    /// null when the position is before the first heading.
    /// </summary>
    public string HeadingPathAt(int plainOffset)
    {
        var idx = -1;
        for (var i = 0; i < Headings.Count && Headings[i].PlainOffset <= plainOffset; i++)
        {
            idx = i;
        }

        if (idx < 0)
        {
            return null;
        }

        var own = Headings[idx];
        var parts = new List<string> { own.Text };
        var wantLevel = own.Level;
        // Walks back, taking each heading whose level is below the last one taken. With levels A1,
        // B2, C3 and D2 and a position after D, C and B are skipped and the result is "A / D".
        for (var i = idx - 1; i >= 0 && parts.Count < 3; i--)
        {
            if (Headings[i].Level < wantLevel)
            {
                parts.Insert(0, Headings[i].Text);
                wantLevel = Headings[i].Level;
            }
        }

        return string.Join(" / ", parts);
    }

    internal static int[] LineStarts(string text)
    {
        var starts = new List<int> { 0 };
        for (var i = 0; i < text.Length; i++)
        {
            // Only '\n' starts a new line: "\r\n" counts once, and a lone '\r' does not.
            if (text[i] == '\n')
            {
                starts.Add(i + 1);
            }
        }

        return starts.ToArray();
    }
}

public sealed class HeadingInfo
{
    public int Level { get; init; }

    public string Text { get; init; } = string.Empty;

    /// <summary>
    /// The offset in the normalized text that HeadingBefore and HeadingPathAt compare against.
    /// </summary>
    public int PlainOffset { get; init; }

    public int SourceOffset { get; init; }

    public string Anchor { get; init; } = string.Empty;
}
