/*
 * The request, candidate and result shapes of the article content search: the query with its
 * options, the limits read from system parameters, a candidate document with its labelled text
 * fields, the spans and highlights found in them, and the paged result with its hits.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.ContentSearch;

/// <summary>
/// A new query searches titles and content only, leaves deleted documents out and keeps icons,
/// images and files in, starting at page 1 with 20 a page.
/// </summary>
public sealed class ContentSearchQuery
{
    public string Text { get; set; } = string.Empty;
    public ContentSearchMode Mode { get; set; }
    public List<ArticleDocumentType> DocumentTypes { get; set; } = [];
    public bool MatchCase { get; set; }
    public bool WholeWord { get; set; }
    public bool SearchTitles { get; set; } = true;
    public bool SearchDescriptions { get; set; }
    public bool SearchContent { get; set; } = true;
    public bool SearchMetadata { get; set; }
    public bool SearchTags { get; set; }
    public bool IncludeDeleted { get; set; }
    public bool IncludeIcons { get; set; } = true;
    public bool IncludeImages { get; set; } = true;
    public bool IncludeFiles { get; set; } = true;
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

/// <summary>
/// Each limit keeps its initializer (200, 3 and 2000) unless a caller assigns another value.
/// </summary>
public sealed class ContentSearchLimits
{
    public int MaxResults { get; set; } = 200;
    public int MaxMatchesPerDocument { get; set; } = 3;
    public int MaxScannedDocuments { get; set; } = 2000;
}

/// <summary>
/// One labelled text of a document: Text may be null, and ContentType is Markdown unless set.
/// SectionKey and ContentArticleId are the same optional values a ContentMatch carries.
/// </summary>
public sealed class SearchableField
{
    public ContentSearchFieldKind Kind { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Text { get; set; }
    public ArticleContentType ContentType { get; set; } = ArticleContentType.Markdown;
    public string? SectionKey { get; set; }
    public int? ContentArticleId { get; set; }
    public DocumentProfilePartKind? PartKind { get; set; }
}

public sealed class SearchableDocument
{
    public int ArticleId { get; set; }
    public ArticleDocumentType DocumentType { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public DateTime Changed { get; set; }
    public string? ChangedBy { get; set; }
    public bool IsShipped { get; set; }
    public bool IsProfileBased { get; set; }
    public bool IsDeleted { get; set; }
    public List<string> Tags { get; set; } = [];
    public List<SearchableField> Fields { get; set; } = [];
    /// <summary>
    /// May be null, so a reader must check it before any lookup.
    /// </summary>
    public IReadOnlyDictionary<string, string>? AssetTitles { get; set; }
}

/// <summary>
/// A record struct, so spans are copied by value and are equal when Start and Length are equal.
/// </summary>
public readonly record struct TextSpan(int Start, int Length)
{
    /// <summary>
    /// End is exclusive: Start 4 and Length 3 cover positions 4, 5 and 6 and give End 7, and a zero
    /// Length gives End equal to Start.
    /// </summary>
    public int End => Start + Length;
}

/// <summary>
/// Unlike TextSpan this is a reference record with no End, so a reader works out the end as Start
/// plus Length.
/// </summary>
public sealed record HighlightRange(int Start, int Length);

/// <summary>The spans one query found in one field, on the field's normalized text.</summary>
public sealed class ContentFieldHit
{
    /// <summary>
    /// Field and Normalized start as an empty field and an identity over the empty string, so a hit
    /// built without them holds no null.
    /// </summary>
    public SearchableField Field { get; init; } = new();
    public NormalizedText Normalized { get; init; } = NormalizedText.Identity(string.Empty);
    public List<TextSpan> Spans { get; init; } = [];
}

public sealed class ContentMatch
{
    public ContentSearchFieldKind Field { get; set; }
    public string FieldName { get; set; } = string.Empty;
    public string? SectionKey { get; set; }
    public int? ContentArticleId { get; set; }
    public string? HeadingPath { get; set; }
    public string? Anchor { get; set; }
    public int Line { get; set; }
    public string Excerpt { get; set; } = string.Empty;
    public List<HighlightRange> Highlights { get; set; } = [];
}

/// <summary>
/// Carries the same document facts as SearchableDocument (id, type, title, slug, change, flags and
/// tags) plus the ranking and match data. Tags and Matches start as empty lists.
/// </summary>
public sealed class ContentSearchHit
{
    public int ArticleId { get; set; }
    public ArticleDocumentType DocumentType { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public DateTime Changed { get; set; }
    public string? ChangedBy { get; set; }
    public bool IsShipped { get; set; }
    public bool IsProfileBased { get; set; }
    public bool IsDeleted { get; set; }
    public List<string> Tags { get; set; } = [];
    public int RankClass { get; set; }
    public int MatchCount { get; set; }
    public bool TitleMatched { get; set; }
    public List<ContentMatch> Matches { get; set; } = [];
}

/// <summary>
/// Every member is a plain settable value with nothing derived here, and Items starts empty.
/// </summary>
public sealed class ContentSearchResult
{
    public int Total { get; set; }
    public int Page { get; set; }
    public int PageSize { get; set; }
    public bool Truncated { get; set; }
    public bool ScanTruncated { get; set; }
    public int ScannedDocuments { get; set; }
    public List<ContentSearchHit> Items { get; set; } = [];
}

/// <summary>The query cannot be run as typed; the message says why.</summary>
public class ContentSearchQueryException(string message) : Exception(message);

/// <summary>A regular expression ran past its match timeout.</summary>
public sealed class ContentSearchTimeoutException(string message, Exception inner) : Exception(message, inner);
