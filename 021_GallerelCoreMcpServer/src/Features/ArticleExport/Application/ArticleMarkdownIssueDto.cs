namespace Gallerel.Core.McpServer.Features.ArticleExport.Application;

/// <summary>
/// One token the export left unresolved, with the reason in the closed vocabulary rather than a
/// lost identifier (R14-DEC-5).
/// </summary>
public record ArticleMarkdownIssueDto(string Kind, string Token, string Reason);
