/*
 * Holds the request and result shapes of the combined search. The query carries options and
 * converts them to the engine's content query. The scope limits what may be read. The ranking
 * holds sorted hits and truncation flags and slices them into pages.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>Search text with its options.</summary>
public sealed class GallerelSearchQuery
{
    public string Text { get; set; } = string.Empty;
    public bool Regex { get; set; }
    public bool MatchCase { get; set; }
    public bool WholeWord { get; set; }
    public bool SearchNames { get; set; } = true;
    public bool SearchDescriptions { get; set; }
    public bool SearchContent { get; set; }
    public bool SearchMetadata { get; set; }
    public bool SearchTags { get; set; }
    public bool IncludeDeleted { get; set; }
    public bool ShowDescriptions { get; set; }
    public bool ShowTags { get; set; }
    public bool ExcludeDefaults { get; set; }
    public bool IncludeIcons { get; set; } = true;
    public bool IncludeImages { get; set; } = true;
    public bool IncludeFiles { get; set; } = true;

    /// <summary>
    /// True when at least one field group is to be searched. Display-only options do not count.
    /// </summary>
    public bool SearchesAnything => SearchNames || SearchDescriptions || SearchContent ||
        SearchMetadata || SearchTags;

    /// <summary>
    /// The Regex flag selects regex mode, otherwise wildcard mode, and names map to titles.
    /// ExcludeDefaults, ShowDescriptions and ShowTags are not carried over and are read from this
    /// query directly.
    /// </summary>
    public ContentSearchQuery ToContentQuery() => new()
    {
        Text = Text,
        Mode = Regex ? ContentSearchMode.Regex : ContentSearchMode.Wildcard,
        MatchCase = MatchCase,
        WholeWord = WholeWord,
        SearchTitles = SearchNames,
        SearchDescriptions = SearchDescriptions,
        SearchContent = SearchContent,
        SearchMetadata = SearchMetadata,
        SearchTags = SearchTags,
        IncludeDeleted = IncludeDeleted,
        IncludeIcons = IncludeIcons,
        IncludeImages = IncludeImages,
        IncludeFiles = IncludeFiles
    };
}

/// <summary>What the user can read.</summary>
public sealed class GallerelSearchScope
{
    public List<ConfigItemTypes> ItemTypes { get; set; } = [];
    public List<ArticleDocumentType> DocumentTypes { get; set; } = [];
    public List<int> RoleIds { get; set; } = [];
    public bool AllResources { get; set; }
    public C4DiagramSetScope C4DiagramSets { get; set; } = C4DiagramSetScope.None;
    /// <summary>
    /// Given article ids, returns the ids that must be dropped from the results. When null, no
    /// articles are hidden.
    /// </summary>
    public Func<IEnumerable<int>, ISet<int>>? HiddenArticles { get; set; }
}

public sealed class GallerelSearchHit
{
    public string Name { get; set; } = string.Empty;
    public ConfigItemTypes Type { get; set; }
    /// <summary>
    /// Set only for article hits.
    /// </summary>
    public ArticleDocumentType? DocumentType { get; set; }
    public int Id { get; set; }
    public int? ParentId { get; set; }
    public List<HighlightRange> NameHighlights { get; set; } = [];
    public ContentMatch? AlternativeName { get; set; }
    public ContentMatch? Description { get; set; }
    public List<ContentMatch> Tags { get; set; } = [];
    public List<ContentMatch> Metadata { get; set; } = [];
    public List<ContentMatch> Content { get; set; } = [];
    public bool IsDeleted { get; set; }
    public bool IsShipped { get; set; }
    public DateTime Changed { get; set; }
    public int MatchCount { get; set; }
    /// <summary>
    /// Lower values rank first.
    /// </summary>
    public int RankClass { get; set; }
    public int SortWeight { get; set; }
}

public sealed class GallerelSearchRanking
{
    public List<GallerelSearchHit> Hits { get; set; } = [];
    /// <summary>
    /// Also set when the result cap removed hits, whereas ScanTruncated reflects only the candidate
    /// scan limits.
    /// </summary>
    public bool Truncated { get; set; }
    public bool ScanTruncated { get; set; }

    public GallerelSearchPage Page(int page, int pageSize)
    {
        // Page size is forced into 1 to 100 and the page to at least 1. The skip is computed in
        // long and capped at the total. With 45 hits and size 20, page 3 returns 5 items and page
        // 5 returns an empty list.
        var size = Math.Clamp(pageSize, 1, 100);
        var current = Math.Max(1, page);
        var skip = (int)Math.Min(Hits.Count, (current - 1L) * size);
        return new GallerelSearchPage
        {
            Total = Hits.Count,
            Page = current,
            PageSize = size,
            Truncated = Truncated,
            ScanTruncated = ScanTruncated,
            Items = Hits.GetRange(skip, Math.Min(size, Hits.Count - skip))
        };
    }
}

public sealed class GallerelSearchPage
{
    public int Total { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
    public bool Truncated { get; set; }
    public bool ScanTruncated { get; set; }
    public List<GallerelSearchHit> Items { get; set; } = [];
}
