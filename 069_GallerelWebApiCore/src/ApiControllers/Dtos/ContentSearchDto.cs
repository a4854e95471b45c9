/*
 * Carries content search requests in and echoes back the search that ran. Model binding fills
 * ContentSearchRequestDto from the query string, and properties left out keep the initialisers
 * shown, so titles, content and all three asset kinds are searched by default. Raw strings, such
 * as Mode and the comma list in DocumentTypes, are kept as text and parsed by the controller's
 * BuildQuery. ContentSearchQueryDto exposes the mode as a string and the types as plain integers.
 */
namespace Gallerel.WebApiCore.ApiControllers.Dtos;

/// <summary>
/// Inbound DTO for a content search request.
/// </summary>
public sealed class ContentSearchRequestDto
{
	/// <summary>The words, the exact phrase or the regular expression to look for.</summary>
	public string? Q { get; set; }

	/// <summary>Optional. Words (default, also accepted as Normal), Phrase (exact text) or Regex.</summary>
	public string? Mode { get; set; }

	/// <summary>Optional. Comma-separated document type values: 0 Article, 1 Snippet, 2 Template, 3 Document Profile. Empty means every type.</summary>
	public string? DocumentTypes { get; set; }

	/// <summary>
	/// Default false; BuildQuery copies it unchanged into the query.
	/// </summary>
	public bool MatchCase { get; set; }

	/// <summary>
	/// Default false; copied unchanged into the query, with no check against the chosen mode.
	/// </summary>
	public bool WholeWord { get; set; }

	/// <summary>Search in the titles. Default true.</summary>
	public bool SearchTitles { get; set; } = true;

	/// <summary>Search in the content. Default true.</summary>
	public bool SearchContent { get; set; } = true;

	/// <summary>Search in the metadata. Default false.</summary>
	public bool SearchMetadata { get; set; }

	/// <summary>
	/// Default false; copied unchanged into the query like the other flags.
	/// </summary>
	public bool IncludeDeleted { get; set; }

	/// <summary>Include hits on asset icons. Default true.</summary>
	public bool IncludeIcons { get; set; } = true;

	/// <summary>Include hits on image assets. Default true.</summary>
	public bool IncludeImages { get; set; } = true;

	/// <summary>Include hits on file assets. Default true.</summary>
	public bool IncludeFiles { get; set; } = true;

	/// <summary>The 1 indexed results page. A non positive value is treated as the first page.</summary>
	public int Page { get; set; } = 1;

	/// <summary>Number of hits per page. Capped at 100.</summary>
	public int PageSize { get; set; } = 25;
}

/// <summary>
/// The search that was run.
/// </summary>
public sealed record ContentSearchQueryDto(
	string Text,
	string Mode,
	IReadOnlyList<int> DocumentTypes,
	bool MatchCase,
	bool WholeWord,
	bool SearchTitles,
	bool SearchContent,
	bool SearchMetadata,
	bool IncludeDeleted,
	bool IncludeIcons,
	bool IncludeImages,
	bool IncludeFiles);
