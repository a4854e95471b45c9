/*
 * Declares one export call that picks an article by slug, with optional mode, resource and C4 ids,
 * for an acting user.
 */
namespace Gallerel.Core.McpServer.Features.ArticleExport.Application;

/// <summary>Read-only article markdown export MCP tool surface.</summary>
public interface IArticleMarkdownToolService
{
    Task<object> ExportAsync(
        string slug,
        string? mode,
        int? resourceId,
        int? c4DiagramId,
        int? c4NodeId,
        string actingUser,
        CancellationToken ct = default);
}
