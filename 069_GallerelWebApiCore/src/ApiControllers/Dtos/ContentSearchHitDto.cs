#nullable enable

using System;
using System.Collections.Generic;

namespace Gallerel.WebApiCore.ApiControllers.Dtos;

/// <summary>One row in the content search result page.</summary>
/// <param name="ArticleId">The matching content article id.</param>
/// <param name="DocumentType">The document type code.</param>
/// <param name="Title">The article title (dto wire).</param>
/// <param name="Slug">Friendly URL slug.</param>
/// <param name="Changed">Last modified.</param>
/// <param name="ChangedBy">Last modified by.</param>
/// <param name="IsShipped">Shipped flag.</param>
/// <param name="IsProfileBased">Profile document flag.</param>
/// <param name="IsDeleted">True when the row is soft-deleted.</param>
/// <param name="Tags">Tag labels.</param>
/// <param name="RankClass">The rank class of the row.</param>
/// <param name="MatchCount">Total number of matches in this row.</param>
/// <param name="TitleMatched">True when the title field itself matched the query.</param>
/// <param name="Matches">Per-match detail.</param>
public sealed record ContentSearchHitDto(
    int ArticleId,
    int DocumentType,
    string Title,
    string Slug,
    DateTime Changed,
    string ChangedBy,
    bool IsShipped,
    bool IsProfileBased,
    bool IsDeleted,
    IReadOnlyList<string> Tags,
    int RankClass,
    int MatchCount,
    bool TitleMatched,
    IReadOnlyList<ContentMatchDto> Matches);
