namespace Gallerel.Core.McpServer.Features.ArticleExport.Application;

/// <summary>
/// <c>export_article_markdown</c> result. <c>Mode</c> and <c>ContentType</c> are the literal values the
/// caller asked for and the content type the service resolved, reported back rather than
/// inferred (R14-W5-006, R14-W5-DEC-3). <c>Unresolved</c> always carries a reason per token, so a
/// caller is never left guessing what stayed as a token and why (R14-DEC-5).
/// </summary>
public record ArticleMarkdownDto(
	int ArticleId,
	string? Title,
	string Slug,
	byte DocumentType,
	string Mode,
	byte ContentType,
	string Content,
	IReadOnlyList<ArticleMarkdownIssueDto> Unresolved);
