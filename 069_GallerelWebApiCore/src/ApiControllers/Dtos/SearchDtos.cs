/*
 * Defines the API records for search results: each matched location in a document carries an
 * excerpt with highlight ranges given as start and length, and each selectable kind describes what
 * a client may search.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers.Dtos;

/// <summary>API shape of a content-match highlight range (position + length).</summary>
public sealed record HighlightRangeDto(int Start, int Length);

/// <summary>API shape of one location in a document that matched the search.</summary>
public sealed record ContentMatchDto(
	string Field,
	string FieldName,
	string SectionKey,
	int? ContentArticleId,
	string HeadingPath,
	string Anchor,
	int? Line,
	string Excerpt,
	IReadOnlyList<HighlightRangeDto> Highlights);

/// <summary>API shape of a selectable Kind.</summary>
public sealed record SearchKindDto(
	string Key,
	int Type,
	int? DocumentType,
	string Name,
	string Section,
	string Group,
	bool CanEdit)
{
	/// <summary>
	/// Builds the API shape from a SearchKind, casting Type and DocumentType to int and passing a
	/// missing DocumentType through as null rather than 0.
	/// </summary>
	public static SearchKindDto From(SearchKind kind) =>
		new(
			kind.Key,
			(int)kind.Type,
			kind.DocumentType is null
				? (int?)null
				: (int)kind.DocumentType.Value,
			kind.Name,
			kind.Section,
			kind.Group,
			kind.CanEdit);
}
