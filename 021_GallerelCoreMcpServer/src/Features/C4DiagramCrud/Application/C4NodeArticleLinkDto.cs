namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>
/// Lean result DTO for linking an article to a C4 diagram node.
/// </summary>
public record C4NodeArticleLinkDto(
    int LinkId,
    int DiagramId,
    int NodeId,
    int ArticleId,
    string Slug,
    string Title);
