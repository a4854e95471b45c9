/*
 * Holds the inputs for creating a document as an immutable positional record, with a
 * System.ComponentModel Description on each parameter stating its meaning and accepted values.
 * Only Title is required; with every other default, the result is an active HTML article with no
 * slug, body, dates, tags or custom values.
 */
using System.ComponentModel;

namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// The record checks nothing itself: ContentType and DocumentType are bytes, so any value from 0 to
/// 255 fits, and the listed codes are stated in text only.
/// </summary>
public record CreateArticleRequestDto(
	[Description("Title; a title already in use is refused")]
	string Title,
	[Description(
		"URL-friendly key, normalised by the server; must contain a letter or digit; derived from the title when omitted")]
	string? Slug = null,
	[Description("The body text, HTML or Markdown as contentType says")]
	string? Content = null,
	[Description("0=HTML (default), 1=Markdown")]
	byte ContentType = 0,
	[Description(
		"0=Article (default), 1=Snippet, 2=Template; create_snippet and create_template set it themselves")]
	byte DocumentType = 0,
	[Description("false makes the document inactive (list and search tools skip it); default true")]
	bool IsActive = true,
	[Description("Start date, ISO-8601")]
	DateTime? StartDate = null,
	[Description("End date, ISO-8601")]
	DateTime? EndDate = null,
	[Description(
		"When the document is due for review, ISO-8601; once passed it is a Stale documentation health finding")]
	DateTime? ReviewDate = null,
	[Description("Ids of article tags from list_article_tags")]
	IReadOnlyList<int>? TagIds = null,
    [Description(
        "Ids of custom field / custom metadata values as stored in Gallerel; no MCP tool lists them, so pass only ids the user gives. A Select, MultiSelect or CheckBox value may be shared; any other value is refused when another item already holds it, and a definition's configuration row (a Table's Default table layout, an Image's Image field options) is always refused")]
    IReadOnlyList<int>? CustomValueIds = null);
