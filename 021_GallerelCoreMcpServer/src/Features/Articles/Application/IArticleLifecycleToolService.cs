namespace Gallerel.Core.McpServer.Features.Articles.Application;

using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Libraries.Model.Config;

/// <summary>Application service behind the MCP article lifecycle tools (delete, restore).</summary>
public interface IArticleLifecycleToolService
{
    /// <summary>
    /// Delete takes the expected document type, so the caller must name the type it means to
    /// remove.
    /// </summary>
    Task<object> DeleteAsync(string slug, ArticleDocumentType expectedType, CancellationToken ct = default);

    /// <summary>
    /// Restore needs only the slug.
    /// </summary>
    Task<object> RestoreAsync(string slug, CancellationToken ct = default);
}
