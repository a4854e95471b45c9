using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.Recommendations.Application;

/// <summary>
/// Narrow read seam over the generic configuration services for the MCP-DEV-023
/// recommendation tool — context resolution (resource / diagram container /
/// diagram Component / root) plus history defaults and the ranking corpus.
/// </summary>
/// <remarks>
/// Split out from the tool service — identical posture to
/// <c>IArticleWriteStore</c> (MCP-DEV-017) and the C4 custom-metadata repository
/// (MCP-DEV-012): the generic <c>IMonitorViewConfigurationService</c> is ~30 methods
/// and cannot be stubbed alongside the MCP-DEV-014 semantic-search factory
/// constructor (OC-14c). Production implementation:
/// <see cref="RecommendationContextSource"/>.
/// </remarks>
public interface IRecommendationContextSource
{
    /// <summary>One resource by id (any flag combination), or <c>null</c> when absent.</summary>
    Resource GetResource(int resourceId);

    /// <summary>One C4 diagram with boundaries, nodes and connectors; <c>null</c> when absent.</summary>
    Task<C4DiagramModel> GetDiagramAsync(int diagramId);

    /// <summary>
    /// One environment article by slug (Name) — any state/declaration flag — or <c>null</c>
    /// when absent. Used for the slug-anchored long-tail signals the <c>documentation_generation</c>
    /// anchor carries verbatim (<see cref="RecommendationContextFeatures.LinkedC4DiagramSlug"/>,
    /// <see cref="RecommendationContextFeatures.ParentTagSlug"/>).
    /// </summary>
    Article GetBySlug(string slug);

    /// <summary>
    /// Hybrid retrieval + rank over the environment corpus via the
    /// <see cref="Service.IArticleRecommendationProvider"/> built for this source's
    /// environment with the supplied corpus (no re-query).
    /// </summary>
    List<ArticleRecommendation> Recommend(
        ArticleDocumentType documentType,
        RecommendationContextFeatures features,
        int? take);
}
