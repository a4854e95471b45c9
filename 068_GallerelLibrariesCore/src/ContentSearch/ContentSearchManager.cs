/*
 * Searches article content. The query is parsed once, candidates come from the provider with the
 * query's words as a prefilter, hidden articles are dropped, each candidate is matched by
 * ContentSearchEngine, and the hits are ranked, capped at the result limit and cut into a page.
 * The limits are read from system parameters on every search, unless they were injected.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// The first constructor builds the article provider and reads limits from system parameters. The
/// second takes a provider and fixed limits, and both feed the same SearchAsync.
/// </summary>
public class ContentSearchManager : BaseManager
{
    private readonly IContentSearchProvider _documents;
    private readonly Func<ContentSearchLimits> _limits;

    public ContentSearchManager(string connectionString, string domainUser)
        : base(connectionString, domainUser)
    {
        _documents = new ArticleContentSearchProvider(new Articles(connectionString, domainUser),
            new SharedAssetRepository(connectionString, domainUser));
        var systemParameters = new SystemParameterManager(connectionString, domainUser);
        // The lambda defers the read, so each search sees the parameter values current at that
        // moment.
        _limits = () => ReadLimits(systemParameters);
    }

    public ContentSearchManager(string connectionString, string domainUser, IContentSearchProvider documents, ContentSearchLimits limits)
        : base(connectionString, domainUser)
    {
        _documents = documents ?? throw new ArgumentNullException(nameof(documents));
        ArgumentNullException.ThrowIfNull(limits);
        // The injected limits object is captured by reference, so every search reads its current
        // values.
        _limits = () => limits;
    }

    public async Task<ContentSearchResult> SearchAsync(ContentSearchQuery query, CancellationToken ct = default)
        => await SearchAsync(query, null, ct).ConfigureAwait(false);

    public async Task<ContentSearchResult> SearchAsync(
        ContentSearchQuery query,
        Func<IEnumerable<int>, ISet<int>>? hiddenArticles,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        // The query is parsed once, and the result serves both the provider's prefilter words and
        // the matching of every candidate.
        var parsed = ContentSearchQueryParser.Parse(query);
        var limits = _limits();
        // Tags are requested through the metadata flag, so searching tags alone still asks for
        // metadata. The provider is capped at MaxScannedDocuments, and it reports any cut as
        // found.Truncated.
        var found = await _documents.GetCandidatesAsync(new ContentSearchScope
        {
            DocumentTypes = query.DocumentTypes,
            Words = parsed.PrefilterWords,
            SearchTitles = query.SearchTitles,
            SearchContent = query.SearchContent,
            SearchMetadata = query.SearchMetadata || query.SearchTags,
            IncludeDeleted = query.IncludeDeleted,
            MaxDocuments = limits.MaxScannedDocuments,
            AssetKinds = SearchedAssetKinds(query)
        }, ct).ConfigureAwait(false);

        var hits = new List<ContentSearchHit>();
        // Hidden ids are resolved once for the whole candidate list, before any matching.
        foreach (var document in WithoutHidden(found.Documents, hiddenArticles))
        {
            // Cancellation is checked before each candidate, so a long scan stops between
            // documents.
            ct.ThrowIfCancellationRequested();
            var match = ContentSearchEngine.Match(document.Fields, document.Title, query, parsed, document.AssetTitles);
            if (match is null)
            {
                continue;
            }

            // TitleMatched records a title hit, but title fields are left out of Matches. Matches
            // holds excerpt groups from the other fields, and Take stops building them at
            // MaxMatchesPerDocument.
            hits.Add(new ContentSearchHit
            {
                ArticleId = document.ArticleId,
                DocumentType = document.DocumentType,
                Title = document.Title,
                Slug = document.Slug,
                Changed = document.Changed,
                ChangedBy = document.ChangedBy,
                IsShipped = document.IsShipped,
                IsProfileBased = document.IsProfileBased,
                IsDeleted = document.IsDeleted,
                Tags = document.Tags,
                RankClass = match.RankClass,
                MatchCount = match.MatchCount,
                TitleMatched = match.Fields.Any(hit => hit.Field.Kind == ContentSearchFieldKind.Title),
                Matches = match.Fields
                    .Where(hit => hit.Field.Kind != ContentSearchFieldKind.Title)
                    .SelectMany(hit => ExcerptBuilder.Group(hit.Spans).Select(group => ContentSearchEngine.ToMatch(hit, group)))
                    .Take(limits.MaxMatchesPerDocument)
                    .ToList()
            });
        }

        // Best rank class first, then more matches, newer change and title.
        var ranked = hits
            .OrderBy(hit => hit.RankClass)
            .ThenByDescending(hit => hit.MatchCount)
            .ThenByDescending(hit => hit.Changed)
            .ThenBy(hit => hit.Title, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Total counts hits after the cap, so pages never reach past MaxResults. Truncated is set
        // when either the scan or this cap dropped something.
        var capped = ranked.Take(limits.MaxResults).ToList();
        // The page size is clamped to 1 through 100 and the page is at least 1. For example, page
        // 3 with size 20 skips 40 hits.
        var pageSize = Math.Clamp(query.PageSize, 1, 100);
        var page = Math.Max(1, query.Page);
        // The skip is computed in long and bounded by capped.Count before the int cast. A very
        // large page number cannot overflow and simply yields an empty page.
        return new ContentSearchResult
        {
            Total = capped.Count,
            Page = page,
            PageSize = pageSize,
            Truncated = found.Truncated || ranked.Count > capped.Count,
            ScanTruncated = found.Truncated,
            ScannedDocuments = found.Documents.Count,
            Items = capped.Skip((int)Math.Min(capped.Count, (page - 1L) * pageSize)).Take(pageSize).ToList()
        };
    }

    /// <summary>
    /// Starts from ContentSearchLimits' own defaults and replaces each one only when its system
    /// parameter parses.
    /// </summary>
    public static ContentSearchLimits ReadLimits(SystemParameterManager systemParameters)
    {
        var limits = new ContentSearchLimits();
        limits.MaxResults = Read(systemParameters, SystemParameterKeys.ContentSearchMaxResults, limits.MaxResults);
        limits.MaxMatchesPerDocument = Read(systemParameters, SystemParameterKeys.ContentSearchMaxMatchesPerDocument, limits.MaxMatchesPerDocument);
        limits.MaxScannedDocuments = Read(systemParameters, SystemParameterKeys.ContentSearchMaxScannedDocuments, limits.MaxScannedDocuments);
        return limits;
    }

    /// <summary>
    /// A missing parameter, non-integer text, zero or a negative number keeps the fallback. For
    /// example, "250" gives 250, while "0" or "abc" keeps the default.
    /// </summary>
    private static int Read(SystemParameterManager systemParameters, string key, int fallback)
        => int.TryParse(systemParameters.GetByKey(key)?.Value, out var value) && value > 0 ? value : fallback;

    public static IEnumerable<SearchableDocument> WithoutHidden(
        IEnumerable<SearchableDocument> documents,
        Func<IEnumerable<int>, ISet<int>>? hiddenArticles)
    {
        // Without a callback the sequence passes through unchanged and is not enumerated here.
        if (hiddenArticles is null)
        {
            return documents;
        }

        // The list is built so the documents are enumerated once for the ids and again for
        // filtering.
        var list = documents.ToList();
        var hidden = hiddenArticles(list.Select(document => document.ArticleId));
        // Where is lazy, so the hidden set is consulted only as the result is enumerated.
        return list.Where(document => !hidden.Contains(document.ArticleId));
    }

    /// <summary>Shared assets whose titles are matched in content: images and files, as the query includes them.</summary>
    public static List<AssetKind> SearchedAssetKinds(ContentSearchQuery query)
    {
        var kinds = new List<AssetKind>();
        // Asset kinds apply only when content is searched. SearchContent with images but not files
        // gives [Image], and SearchContent false gives an empty list whatever the include flags
        // say.
        if (query.SearchContent && query.IncludeImages) kinds.Add(AssetKind.Image);
        if (query.SearchContent && query.IncludeFiles) kinds.Add(AssetKind.File);
        return kinds;
    }
}
