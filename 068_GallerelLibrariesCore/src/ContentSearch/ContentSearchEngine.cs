/*
 * Matches one candidate's fields against a parsed query. Each searched field is normalized by its
 * content type (body and sections) or taken as typed, and every term is looked up in it. A
 * document matches when each term is found in at least one searched field. The rank class says
 * where the query matched: 0 the whole name, 1 inside the name, 2 another title, 3 elsewhere.
 */
namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Holds the fields that matched with their kept spans, the total count of those spans and the best
/// rank class seen. Match starts it at class 3.
/// </summary>
public sealed class ContentDocumentMatch
{
    public List<ContentFieldHit> Fields { get; } = [];
    public int MatchCount { get; set; }
    public int RankClass { get; set; }
}

public static class ContentSearchEngine
{
    /// <summary>
    /// Title and Slug share the titles switch. Any kind not listed, Body and Section included,
    /// follows SearchContent.
    /// </summary>
    public static bool IsSearched(ContentSearchFieldKind kind, ContentSearchQuery query) => kind switch
    {
        ContentSearchFieldKind.Title or ContentSearchFieldKind.Slug => query.SearchTitles,
        ContentSearchFieldKind.Tag => query.SearchTags,
        ContentSearchFieldKind.Metadata => query.SearchMetadata,
        ContentSearchFieldKind.Description => query.SearchDescriptions,
        _ => query.SearchContent
    };

    public static ContentDocumentMatch? Match(
        IReadOnlyList<SearchableField> fields,
        string? name,
        ContentSearchQuery query,
        ParsedContentQuery parsed,
        IReadOnlyDictionary<string, string>? assetTitles)
    {
        // Each element kind the query leaves out is ORed into one flag set. For example,
        // IncludeIcons false with the other two true gives just Icons. The set is only used when
        // normalizing body and section fields.
        var excluded = (query.IncludeIcons ? ContentSearchElements.None : ContentSearchElements.Icons)
            | (query.IncludeImages ? ContentSearchElements.None : ContentSearchElements.Images)
            | (query.IncludeFiles ? ContentSearchElements.None : ContentSearchElements.Files);
        // found[i] records whether term i appeared in any searched field, across all fields. It
        // alone decides at the end whether the document matches.
        var found = new bool[parsed.Terms.Count];
        var match = new ContentDocumentMatch { RankClass = 3 };
        // Only the first Title field can earn class 0 or 1; any later title field earns 2.
        var firstTitle = fields.FirstOrDefault(field => field.Kind == ContentSearchFieldKind.Title);

        foreach (var field in fields.Where(field => IsSearched(field.Kind, query)))
        {
            var normalized = field.Kind is ContentSearchFieldKind.Body or ContentSearchFieldKind.Section
                ? ContentTextNormalizer.Normalize(field.Text, field.ContentType, excluded, assetTitles)
                : NormalizedText.Identity(field.Text ?? string.Empty);
            var spans = new List<TextSpan>();
            for (var i = 0; i < parsed.Terms.Count; i++)
            {
                var termSpans = parsed.Terms[i].FindAll(normalized.Text);
                // The |= keeps a term found in an earlier field marked even when this field lacks
                // it.
                found[i] |= termSpans.Count > 0;
                spans.AddRange(termSpans);
            }

            // A field without a single span adds nothing to the match.
            if (spans.Count == 0)
            {
                continue;
            }

            // Spans of different terms are ordered and overlapping ones dropped, as excerpts expect.
            var ordered = new List<TextSpan>();
            // Spans are sorted by start, longer first, and a span is kept only when it starts at
            // or after the end of the last kept one. For example, spans (start 0, length 5), (2,
            // 3) and (5, 4) keep (0, 5) and (5, 4).
            foreach (var span in spans.OrderBy(span => span.Start).ThenByDescending(span => span.Length))
            {
                if (ordered.Count == 0 || span.Start >= ordered[^1].End)
                {
                    ordered.Add(span);
                }
            }

            match.Fields.Add(new ContentFieldHit { Field = field, Normalized = normalized, Spans = ordered });
            // Only kept spans are counted, so overlapping hits from several terms count once.
            match.MatchCount += ordered.Count;
            if (field.Kind == ContentSearchFieldKind.Title)
            {
                // Class 0 needs a full-query span from offset 0 covering the whole normalized
                // first title. A hit on only part of that title gives 1.
                var rank = !ReferenceEquals(field, firstTitle) ? 2
                    : parsed.FullQuery.FindAll(normalized.Text).Any(span => span.Start == 0 && span.Length == normalized.Text.Length) ? 0
                    : 1;
                // Math.Min keeps the best class over all title hits. A document matched only
                // outside titles stays at 3.
                match.RankClass = Math.Min(match.RankClass, rank);
            }
        }

        // Every term must have been found somewhere. With no terms at all, All is true and any
        // candidate matches.
        return found.All(term => term) ? match : null;
    }

    public static ContentMatch ToMatch(ContentFieldHit fieldHit, IReadOnlyList<TextSpan> group)
    {
        var normalized = fieldHit.Normalized;
        var (excerpt, highlights) = ExcerptBuilder.Build(normalized.Text, group);
        // The group's first span sets the heading path, the anchor and the line. The line is
        // looked up on the source offset mapped back from the normalized offset.
        var start = group[0].Start;
        return new ContentMatch
        {
            Field = fieldHit.Field.Kind,
            FieldName = fieldHit.Field.Name,
            SectionKey = fieldHit.Field.SectionKey,
            ContentArticleId = fieldHit.Field.ContentArticleId,
            HeadingPath = normalized.HeadingPathAt(start),
            Anchor = normalized.HeadingBefore(start)?.Anchor,
            Line = normalized.LineAt(normalized.ToSourceOffset(start)),
            Excerpt = excerpt,
            Highlights = highlights
        };
    }
}
