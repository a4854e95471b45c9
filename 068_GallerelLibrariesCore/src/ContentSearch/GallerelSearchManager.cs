/*
 * Runs one search over two candidate sources, documentation articles and configuration items, and
 * merges them into a single ranked list. The query is converted and parsed once. Each source is
 * fetched only when the scope names types for it, its candidates are matched by the shared
 * Evaluate, and source-specific fields are stamped on each hit. The merged hits are then sorted by
 * Compare and cut to the result limit. Both the truncation from candidate scanning and the
 * truncation from the result cap are reported.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// Gallerel-wide search. Articles and applications, interfaces, endpoints and related records
/// use the same engine and ranking after their source-specific candidate lookup.
/// </summary>
public class GallerelSearchManager : BaseManager
{
    private const string NameField = "Name";
    /// <summary>
    /// Articles take part in the weight tie-break with this fixed value, while items bring their
    /// own SortWeight.
    /// </summary>
    private const int DocumentSortWeight = 1;

    private readonly IContentSearchProvider _documents;
    private readonly IItemSearchProvider _items;
    /// <summary>
    /// The limits are read through a delegate. The connection-string constructor therefore rereads
    /// system parameters on every search, while the injected constructor always returns the same
    /// object.
    /// </summary>
    private readonly Func<ContentSearchLimits> _limits;

    public GallerelSearchManager(string connectionString, string domainUser)
        : base(connectionString, domainUser)
    {
        _documents = new ArticleContentSearchProvider(new Articles(connectionString, domainUser),
            new SharedAssetRepository(connectionString, domainUser));
        _items = new ItemSearchProvider(new RepositoryContext(connectionString, domainUser));
        var systemParameters = new SystemParameterManager(connectionString, domainUser);
        _limits = () => ContentSearchManager.ReadLimits(systemParameters);
    }

    public GallerelSearchManager(
        string connectionString,
        string domainUser,
        IContentSearchProvider documents,
        IItemSearchProvider items,
        ContentSearchLimits limits)
        : base(connectionString, domainUser)
    {
        _documents = documents ?? throw new ArgumentNullException(nameof(documents));
        _items = items ?? throw new ArgumentNullException(nameof(items));
        ArgumentNullException.ThrowIfNull(limits);
        _limits = () => limits;
    }

    public async Task<GallerelSearchRanking> SearchAsync(
        GallerelSearchQuery query,
        GallerelSearchScope scope,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(scope);

        var contentQuery = query.ToContentQuery();
        var parsed = ContentSearchQueryParser.Parse(contentQuery);
        var limits = _limits();
        var ranking = new GallerelSearchRanking();

        // An empty DocumentTypes list skips article lookup entirely. ItemTypes works the same way
        // for configuration items.
        if (scope.DocumentTypes.Count > 0)
        {
            var documents = await _documents.GetCandidatesAsync(
                    DocumentScope(contentQuery, parsed, scope, limits), ct)
                .ConfigureAwait(false);
            ranking.ScanTruncated |= documents.Truncated;

            foreach (var document in ContentSearchManager.WithoutHidden(documents.Documents, scope.HiddenArticles))
            {
                ct.ThrowIfCancellationRequested();
                // Articles flagged as shipped are dropped here. For items, ExcludeDefaults is
                // passed into the candidate scope instead.
                if (query.ExcludeDefaults && document.IsShipped)
                {
                    continue;
                }

                // Article asset titles are passed so the engine can match them. Items pass null.
                var documentHit = Evaluate(
                    document.Fields,
                    document.Title,
                    contentQuery,
                    parsed,
                    document.AssetTitles,
                    limits.MaxMatchesPerDocument,
                    query.ShowDescriptions,
                    query.ShowTags);
                if (documentHit is null)
                {
                    continue;
                }

                documentHit.Type = ConfigItemTypes.Article;
                documentHit.DocumentType = document.DocumentType;
                documentHit.Id = document.ArticleId;
                documentHit.IsDeleted = document.IsDeleted;
                documentHit.IsShipped = document.IsShipped;
                documentHit.Changed = document.Changed;
                documentHit.SortWeight = DocumentSortWeight;
                ranking.Hits.Add(documentHit);
            }
        }

        if (scope.ItemTypes.Count > 0)
        {
            var items = await _items.GetCandidatesAsync(ItemScope(query, parsed, scope, limits), ct)
                .ConfigureAwait(false);
            ranking.ScanTruncated |= items.Truncated;

            foreach (var item in items.Items)
            {
                ct.ThrowIfCancellationRequested();
                var itemHit = Evaluate(
                    Fields(item),
                    item.Name,
                    contentQuery,
                    parsed,
                    assetTitles: null,
                    limits.MaxMatchesPerDocument,
                    query.ShowDescriptions,
                    query.ShowTags);
                if (itemHit is null)
                {
                    continue;
                }

                itemHit.Type = item.Type;
                itemHit.Id = item.Id;
                itemHit.ParentId = item.ParentId;
                itemHit.IsDeleted = item.IsDeleted;
                itemHit.Changed = item.Changed;
                itemHit.SortWeight = item.SortWeight;
                ranking.Hits.Add(itemHit);
            }
        }

        ranking.Hits.Sort(Compare);
        // The result cap is applied after sorting, so the best hits survive. With MaxResults 200
        // and 250 hits, the last 50 are removed and Truncated is set even when no scan was
        // truncated.
        ranking.Truncated = ranking.ScanTruncated;
        if (ranking.Hits.Count > limits.MaxResults)
        {
            ranking.Hits.RemoveRange(limits.MaxResults, ranking.Hits.Count - limits.MaxResults);
            ranking.Truncated = true;
        }

        return ranking;
    }

    internal static ContentSearchScope DocumentScope(
        ContentSearchQuery query,
        ParsedContentQuery parsed,
        GallerelSearchScope scope,
        ContentSearchLimits limits) => new()
    {
        DocumentTypes = scope.DocumentTypes,
        Words = parsed.PrefilterWords,
        SearchTitles = query.SearchTitles,
        SearchContent = query.SearchContent,
        SearchMetadata = query.SearchMetadata || query.SearchTags,
        IncludeDeleted = query.IncludeDeleted,
        MaxDocuments = limits.MaxScannedDocuments,
        AssetKinds = ContentSearchManager.SearchedAssetKinds(query)
    };

    internal static ItemSearchScope ItemScope(
        GallerelSearchQuery query,
        ParsedContentQuery parsed,
        GallerelSearchScope scope,
        ContentSearchLimits limits) => new()
    {
        LikePatterns = parsed.PrefilterWords.Select(ContentSearchLikePattern.Wrap).ToList(),
        ConfigTypes = scope.ItemTypes.Select(type => (int)type).ToList(),
        RoleIds = scope.RoleIds,
        SearchNames = query.SearchNames,
        SearchDescriptions = query.SearchDescriptions,
        SearchTags = query.SearchTags,
        ReturnTags = query.ShowTags,
        SearchMetadata = query.SearchMetadata,
        IncludeDeleted = query.IncludeDeleted,
        ExcludeDefaults = query.ExcludeDefaults,
        MaxItems = limits.MaxScannedDocuments,
        AllResources = scope.AllResources,
        C4DiagramSets = scope.C4DiagramSets
    };

    public static List<SearchableField> Fields(ItemSearchCandidate item)
    {
        ArgumentNullException.ThrowIfNull(item);
        // The name is always the first title field, even when empty, because Evaluate treats the
        // first title as the hit's name. Optional fields follow only when they have text, and
        // metadata without a field name is labelled "Metadata".
        var fields = new List<SearchableField>
        {
            new()
            {
                Kind = ContentSearchFieldKind.Title,
                Name = NameField,
                Text = item.Name ?? string.Empty
            }
        };

        if (!string.IsNullOrEmpty(item.AlternativeName))
        {
            fields.Add(new SearchableField
            {
                Kind = ContentSearchFieldKind.Title,
                Name = "Title and file name",
                Text = item.AlternativeName
            });
        }

        if (!string.IsNullOrEmpty(item.Description))
        {
            fields.Add(new SearchableField
            {
                Kind = ContentSearchFieldKind.Description,
                Name = "Description",
                Text = item.Description
            });
        }

        fields.AddRange(item.Tags
            .Where(tag => !string.IsNullOrEmpty(tag.Name))
            .Select(tag => new SearchableField
            {
                Kind = ContentSearchFieldKind.Tag,
                Name = "Tag",
                Text = tag.Name
            }));

        fields.AddRange(item.MetadataValues
            .Where(value => !string.IsNullOrEmpty(value.Value))
            .Select(value => new SearchableField
            {
                Kind = ContentSearchFieldKind.Metadata,
                Name = string.IsNullOrEmpty(value.FieldName) ? "Metadata" : value.FieldName,
                Text = value.Value
            }));

        return fields;
    }

    /// <summary>Pure match evaluation shared by article and configuration search.</summary>
    public static GallerelSearchHit? Evaluate(
        IReadOnlyList<SearchableField> fields,
        string? name,
        ContentSearchQuery query,
        ParsedContentQuery parsed,
        IReadOnlyDictionary<string, string>? assetTitles,
        int maxMatches,
        bool showDescriptions = false,
        bool showTags = false)
    {
        ArgumentNullException.ThrowIfNull(fields);
        // A null result means the query did not match, and no hit is produced.
        var match = ContentSearchEngine.Match(fields, name, query, parsed, assetTitles);
        if (match is null)
        {
            return null;
        }

        var hit = new GallerelSearchHit
        {
            Name = name ?? string.Empty,
            MatchCount = match.MatchCount,
            RankClass = match.RankClass
        };

        var titleField = fields.FirstOrDefault(field => field.Kind == ContentSearchFieldKind.Title);
        // Besides the fields the query searches, unsearched tags and descriptions are included
        // when they are to be shown, so they appear without highlights.
        foreach (var field in fields.Where(field => ContentSearchEngine.IsSearched(field.Kind, query) ||
            field.Kind switch
            {
                ContentSearchFieldKind.Tag => showTags,
                ContentSearchFieldKind.Description => showDescriptions,
                _ => false
            }))
        {
            // Field hits are found by reference, so the same field instances passed to Match must
            // be used here.
            var fieldHit = match.Fields.FirstOrDefault(found => ReferenceEquals(found.Field, field));
            switch (field.Kind)
            {
                case ContentSearchFieldKind.Title:
                    // The first title becomes the name result. A separate identifier
                    // such as the file name remains a secondary title result.
                    if (ReferenceEquals(field, titleField))
                    {
                        // Name highlights are raw offsets into the name, not excerpt offsets.
                        hit.NameHighlights = fieldHit?.Spans
                            .Select(span => new HighlightRange(span.Start, span.Length))
                            .ToList() ?? [];
                    }
                    else
                    {
                        // Only a matched secondary title is shown, and only the first one.
                        hit.AlternativeName ??= fieldHit is null ? null : FirstMatch(fieldHit);
                    }
                    break;
                case ContentSearchFieldKind.Description:
                    // Only the first description is kept. Without a match it shows the start of
                    // the text.
                    hit.Description ??= fieldHit is null ? Head(field) : FirstMatch(fieldHit);
                    break;
                case ContentSearchFieldKind.Tag:
                    hit.Tags.Add(fieldHit is null ? Head(field) : FirstMatch(fieldHit));
                    break;
                case ContentSearchFieldKind.Metadata:
                    // Metadata entries stop at maxMatches, counting matched and unmatched fields
                    // alike.
                    if (hit.Metadata.Count < maxMatches)
                    {
                        hit.Metadata.Add(fieldHit is null ? Head(field) : FirstMatch(fieldHit));
                    }
                    break;
                default:
                    if (fieldHit is not null)
                    {
                        // All content fields share one allowance. With maxMatches 3, a first field
                        // yielding two windows leaves one for the next field.
                        hit.Content.AddRange(ExcerptBuilder.Group(fieldHit.Spans)
                            .Take(Math.Max(0, maxMatches - hit.Content.Count))
                            .Select(group => ContentSearchEngine.ToMatch(fieldHit, group)));
                    }
                    break;
            }
        }

        return hit;
    }

    private static ContentMatch FirstMatch(ContentFieldHit fieldHit)
        => ContentSearchEngine.ToMatch(fieldHit, ExcerptBuilder.Group(fieldHit.Spans)[0]);

    private static ContentMatch Head(SearchableField field) => new()
    {
        Field = field.Kind,
        FieldName = field.Name,
        Excerpt = ExcerptBuilder.Build(field.Text ?? string.Empty, [new TextSpan(0, 0)]).Excerpt
    };

    /// <summary>
    /// Rank class first, then type weight, match count, name length, change date and name.
    /// </summary>
    private static int Compare(GallerelSearchHit a, GallerelSearchHit b)
    {
        // Lower rank class comes first. Ties then go to the higher sort weight, the higher match
        // count, the shorter name, the newer change date, and finally case-insensitive name order.
        // With equal rank, an item of weight 2 precedes an article of weight 1.
        var rank = a.RankClass.CompareTo(b.RankClass);
        if (rank != 0) return rank;
        var weight = b.SortWeight.CompareTo(a.SortWeight);
        if (weight != 0) return weight;
        var matches = b.MatchCount.CompareTo(a.MatchCount);
        if (matches != 0) return matches;
        var length = a.Name.Length.CompareTo(b.Name.Length);
        if (length != 0) return length;
        var changed = b.Changed.CompareTo(a.Changed);
        return changed != 0 ? changed : string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
    }
}
