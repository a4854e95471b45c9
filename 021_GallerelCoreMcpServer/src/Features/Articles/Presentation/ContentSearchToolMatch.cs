/*
 * Copies a ContentMatch into a flat record field by field; only MatchedText is derived, from the
 * highlights, and Field becomes its string form.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Gallerel.Libraries.Core.ContentSearch;

namespace Gallerel.Core.McpServer.Features.Articles.Presentation;

/// <summary>
/// JSON-shaped projection of a single <see cref="ContentMatch"/> returned by
/// <c>gallerel__search_content</c>. Highlight ranges that lie within the
/// excerpt are surfaced as deduped (ordinal comparison) MatchedText values.
/// </summary>
public sealed record ContentSearchToolMatch(
    string Field,
    string FieldName,
    string SectionKey,
    string HeadingPath,
    string Anchor,
    int? Line,
    string Excerpt,
    IReadOnlyList<string> MatchedText)
{
    internal static ContentSearchToolMatch From(ContentMatch match)
    {
        // First-seen order is kept: excerpt "foo bar foo" with ranges (0,3), (8,3), (4,3) gives
        // ["foo", "bar"], because the repeated "foo" is dropped. A range ending exactly at the
        // excerpt's end is kept.
        var matchedText = match.Highlights
            .Where(h => h.Start >= 0 && (h.Start + h.Length) <= match.Excerpt.Length)
            .Select(h => match.Excerpt.Substring(h.Start, h.Length))
            .Distinct(StringComparer.Ordinal)
            .ToList();

        // Field is passed as its ToString text.
        return new ContentSearchToolMatch(
            Field: match.Field.ToString(),
            FieldName: match.FieldName,
            SectionKey: match.SectionKey,
            HeadingPath: match.HeadingPath,
            Anchor: match.Anchor,
            Line: match.Line,
            Excerpt: match.Excerpt,
            MatchedText: matchedText);
    }
}
