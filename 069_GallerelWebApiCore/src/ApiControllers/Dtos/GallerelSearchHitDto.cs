/*
 * Carries one search hit to API callers: its kind key, numeric type codes, identity and parent,
 * name with highlight ranges, deleted and shipped flags, and the excerpts matched in each field.
 */
using System.Collections.Generic;

namespace Gallerel.WebApiCore.ApiControllers.Dtos;
public sealed record GallerelSearchHitDto(
    string Kind,
    int Type,
    int? DocumentType,
    int Id,
    int? ParentId,
    string Name,
    IReadOnlyList<HighlightRangeDto> NameHighlights,
    ContentMatchDto? AlternativeName,
    bool IsDeleted,
    bool IsShipped,
    int MatchCount,
    ContentMatchDto? Description,
    IReadOnlyList<ContentMatchDto> Tags,
    IReadOnlyList<ContentMatchDto> Metadata,
    IReadOnlyList<ContentMatchDto> Content);
