/*
 * Maps a repository search page into the API response shape. The public factory copies the paging
 * and truncation flags, adds the duration the caller measured, and maps each hit through the
 * private hit overload. That overload maps every content match (alternative name, description,
 * tags, metadata, content) through the match overload. ToList materializes each collection, so the
 * response holds no deferred queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Core.ContentSearch;
using Gallerel.WebAPICore.Helpers;
namespace Gallerel.WebApiCore.ApiControllers.Dtos;
public sealed record GallerelSearchResponseDto(
        int Total,
        int Page,
        int PageSize,
        bool Truncated,
        bool ScanTruncated,
        long DurationMs,
        IReadOnlyList<GallerelSearchHitDto> Items)
{
    /// <summary>
    /// Throws ArgumentNullException for a null page; durationMs is passed through unchanged.
    /// </summary>
    public static GallerelSearchResponseDto From(GallerelSearchPage page, long durationMs)
    {
        ArgumentNullException.ThrowIfNull(page);
        return new GallerelSearchResponseDto(
            page.Total,
            page.Page,
            page.PageSize,
            page.Truncated,
            page.ScanTruncated,
            durationMs,
            page.Items.Select(From).ToList());
    }

    private static GallerelSearchHitDto From(GallerelSearchHit hit)
    {
        // Kind is the catalog key for this type and document-type pair, and it is sent alongside
        // the raw numeric codes.
        var kind = SearchKindCatalog.KeyOf(hit.Type, hit.DocumentType);
        return new GallerelSearchHitDto(
            Kind: kind,
            Type: (int)hit.Type,
            DocumentType: hit.DocumentType.HasValue ? (int)hit.DocumentType.Value : null,
            Id: hit.Id,
            ParentId: hit.ParentId,
            Name: hit.Name,
            NameHighlights: hit.NameHighlights.Select(h => new HighlightRangeDto(h.Start, h.Length)).ToList(),
            AlternativeName: hit.AlternativeName is null ? null : From(hit.AlternativeName),
            IsDeleted: hit.IsDeleted,
            IsShipped: hit.IsShipped,
            MatchCount: hit.MatchCount,
            Description: hit.Description is null ? null : From(hit.Description),
            Tags: hit.Tags.Select(From).ToList(),
            Metadata: hit.Metadata.Select(From).ToList(),
            Content: hit.Content.Select(From).ToList());
    }

    /// <summary>
    /// Field is sent as its ToString text, other values are copied as they are, and highlights keep
    /// their start and length.
    /// </summary>
    private static ContentMatchDto From(ContentMatch match) => new(
        Field: match.Field.ToString(),
        FieldName: match.FieldName,
        SectionKey: match.SectionKey,
        ContentArticleId: match.ContentArticleId,
        HeadingPath: match.HeadingPath,
        Anchor: match.Anchor,
        Line: match.Line,
        Excerpt: match.Excerpt,
        Highlights: match.Highlights.Select(h => new HighlightRangeDto(h.Start, h.Length)).ToList());
}
