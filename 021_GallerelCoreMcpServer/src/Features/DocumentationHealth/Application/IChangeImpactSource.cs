using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.DocumentationHealth.Application;

/// <summary>
/// Read seam over the generic <c>ArticleConfigurationService</c> for the
/// MCP-DEV-029 change-impact reverse query.
/// </summary>
/// <remarks>
/// Split out from the tool service for the same reason as
/// <c>IDocumentationContextSource</c> (MCP-DEV-024/025): the generic service
/// is ~65 methods and cannot be stubbed alongside the MCP-DEV-014
/// semantic-search factory constructor.
/// </remarks>
public interface IChangeImpactSource
{
    /// <summary>One article by exact slug (Name) within the environment, or <c>null</c> when absent.</summary>
    Article GetBySlug(string slug);

    /// <summary>
    /// Environment-wide REVERSE helm-relation query over the
    /// <c>GallerelIndex_Article_Helm_*</c> family. Transitive expansion is
    /// depth-capped and runs service-side (no client round trips).
    /// </summary>
    List<ArticleImpactEntry> GetImpact(int articleId, int? depth);
}
