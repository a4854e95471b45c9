/*
 * Turns a parsed search query and the engine's result into the HTTP response record, copying
 * paging totals, scan limits and the caller's timing. The public From builds an echo of the query,
 * then maps each hit through the private From overload, which maps every match and its highlight
 * ranges in turn. Enums become names or integer codes, and every sequence is materialized with
 * ToList, so the response holds no deferred queries over the engine's collections.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Core.ContentSearch;

namespace Gallerel.WebApiCore.ApiControllers.Dtos;

/// <summary>The wire shape of the content search response.</summary>
/// <param name="Query">The effective query.</param>
/// <param name="Total">Total hits across pages.</param>
/// <param name="Page">The page number returned.</param>
/// <param name="PageSize">The effective page size.</param>
/// <param name="Truncated">True when the result was truncated.</param>
/// <param name="ScanTruncated">True when the scan stopped before every document was examined.</param>
/// <param name="ScannedDocuments">Documents examined during this scan.</param>
/// <param name="DurationMs">Wall-clock time for the search.</param>
/// <param name="Items">The page of hits.</param>
public sealed record ContentSearchResponseDto(
    ContentSearchQueryDto Query,
    int Total,
    int Page,
    int PageSize,
    bool Truncated,
    bool ScanTruncated,
    int ScannedDocuments,
    long DurationMs,
    IReadOnlyList<ContentSearchHitDto> Items)
{
    /// <summary>Projects the search engine result into the HTTP response shape.</summary>
    /// <param name="query">The parsed request query.</param>
    /// <param name="result">The search result.</param>
    /// <param name="durationMs">Wall-clock duration measured by the caller.</param>
    public static ContentSearchResponseDto From(ContentSearchQuery query, ContentSearchResult result, long durationMs)
    {
        // Both arguments are dereferenced below, so checking first throws ArgumentNullException
        // naming the parameter rather than failing partway through the projection.
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(result);

        // The echo reports Mode as its enum name and DocumentTypes as integer codes; for example,
        // a type whose underlying value is 3 appears as 3.
        var queryDto = new ContentSearchQueryDto(
            query.Text,
            query.Mode.ToString(),
            query.DocumentTypes.Select(t => (int)t).ToList(),
            query.MatchCase,
            query.WholeWord,
            query.SearchTitles,
            query.SearchContent,
            query.SearchMetadata,
            query.IncludeDeleted,
            query.IncludeIcons,
            query.IncludeImages,
            query.IncludeFiles);

        // Page and PageSize come from the result rather than the query, and durationMs is passed
        // through unchanged.
        return new ContentSearchResponseDto(
            queryDto,
            result.Total,
            result.Page,
            result.PageSize,
            result.Truncated,
            result.ScanTruncated,
            result.ScannedDocuments,
            durationMs,
            result.Items.Select(From).ToList());
    }

    /// <summary>
    /// Tags is assigned as it stands, while Matches and Highlights are rebuilt as new lists; Field
    /// becomes its enum name.
    /// </summary>
    private static ContentSearchHitDto From(ContentSearchHit hit) => new(
        hit.ArticleId,
        (int)hit.DocumentType,
        hit.Title,
        hit.Slug,
        hit.Changed,
        hit.ChangedBy,
        hit.IsShipped,
        hit.IsProfileBased,
        hit.IsDeleted,
        hit.Tags,
        hit.RankClass,
        hit.MatchCount,
        hit.TitleMatched,
        hit.Matches.Select(m => new ContentMatchDto(
            m.Field.ToString(),
            m.FieldName,
            m.SectionKey,
            m.ContentArticleId,
            m.HeadingPath,
            m.Anchor,
            m.Line,
            m.Excerpt,
            m.Highlights.Select(h => new HighlightRangeDto(h.Start, h.Length)).ToList())).ToList());
}
