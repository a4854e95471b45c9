/*
 * Holds the inputs for changing an existing document, found by its current Slug, as an immutable
 * positional record whose Description attributes tell callers what each parameter does. Every
 * field but Slug is nullable and defaults to null, and null is the only way the record marks a
 * field as omitted, so omitted means keep the stored value.
 */
using System.ComponentModel;

namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// Because null already means keep, the nullable dates have no value left to ask for clearing,
/// which is why their descriptions say a date cannot be cleared. For TagIds and CustomValueIds,
/// null and an empty list are distinct values, and only a non-null list counts as given.
/// </summary>
public record UpdateArticleRequestDto(
	[Description("Slug of the document to update")]
	string Slug,
	[Description("New title (a title already in use is refused); omit to keep")]
	string? Title = null,
	[Description(
		"Renames the slug (URL-friendly key, normalised by the server; must contain a letter or digit); omit to keep")]
	string? NewSlug = null,
	[Description("New body text, HTML or Markdown as contentType says; omit to keep")]
	string? Content = null,
	[Description("0=HTML, 1=Markdown; omit to keep")]
	byte? ContentType = null,
	[Description(
		"0=Article, 1=Snippet, 2=Template; only a check: it must equal the stored kind, a document is never converted")]
	byte? DocumentType = null,
	[Description("false makes the document inactive; omit to keep")]
	bool? IsActive = null,
	[Description("Start date, ISO-8601; omit to keep (a date cannot be cleared over MCP)")]
	DateTime? StartDate = null,
	[Description("End date, ISO-8601; omit to keep (a date cannot be cleared over MCP)")]
	DateTime? EndDate = null,
	[Description("Review due date, ISO-8601; omit to keep (a date cannot be cleared over MCP)")]
	DateTime? ReviewDate = null,
	[Description(
		"Ids of article tags from list_article_tags; replaces all tags when given, omit to keep")]
	IReadOnlyList<int>? TagIds = null,
    [Description(
        "Ids of custom field / custom metadata values as stored in Gallerel; no MCP tool lists them, so pass only ids the user gives; replaces all values when given, omit to keep. A Select, MultiSelect or CheckBox value may be shared; any other value is refused when another item already holds it (this document's own values stay allowed), and a definition's configuration row (a Table's Default table layout, an Image's Image field options) is always refused")]
    IReadOnlyList<int>? CustomValueIds = null);
