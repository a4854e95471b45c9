using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.DocumentationGeneration.Application;

/// <summary>
/// Narrow read seam over the generic configuration services for the MCP-DEV-024
/// <c>get_documentation_context</c> tool — full-dump pattern
/// (<c>GALLEREL-TP-Sweep-Methodology</c>): the tool hands this source a typed anchor
/// and the source assembles the bounded, deterministic context model; ranking stays
/// on the MCP-DEV-015 provider through <see cref="Recommend"/>.
/// </summary>
/// <remarks>
/// Split out from the tool service — identical posture to
/// <c>IArticleWriteStore</c> (MCP-DEV-017) and the C4 custom-metadata repository
/// (MCP-DEV-012): the generic <c>IMonitorViewConfigurationService</c> is ~30 methods
/// and cannot be stubbed alongside the MCP-DEV-014 semantic-search factory
/// constructor (OC-14c). Production implementation:
/// <see cref="DocumentationContextSource"/>.
/// </remarks>
public interface IDocumentationContextSource
{
    /// <summary>One resource by id (any flag combination), or <c>null</c> when absent.</summary>
    Resource GetResource(int resourceId);

    /// <summary>Monitor views (incl. described properties) by resource id; <c>null</c> preserved.</summary>
    List<MonitorView> GetMonitorViewsByResource(int resourceId);

    /// <summary>Every environment <c>Article</c> by resource id (any state/profile flag); <c>null</c> preserved.</summary>
    List<Article> GetArticlesByResource(int resourceId);

    /// <summary>One C4 diagram with boundaries, nodes, connectors (incl. <c>resourceId</c>); <c>null</c> when absent.</summary>
    Task<C4DiagramModel> GetDiagramAsync(int diagramId);

    /// <summary>Node ⇄ article links of one diagram node (<c>Article</c>/<c>Slug</c> carry names, MCP-DEV-024 mods).</summary>
    Task<List<C4NodeArticleLinkModel>> GetNodeArticlesAsync(int nodeId);

    /// <summary>One article by id (any state), or <c>null</c> when absent.</summary>
    Article GetById(int articleId);

    /// <summary>One article by exact slug (Name) within the environment, or <c>null</c> when absent.</summary>
    Article GetBySlug(string slug);

    /// <summary>Helm relations from a managed article.</summary>
    List<ArticleRelation> GetRelations(int articleId);

    /// <summary>All Live articles of the environment with child collections (recommendation corpus).</summary>
    List<Article> GetLiveArticles();

    /// <summary>
    /// Existing profile composition rows (Draft-or-Published per postId) of one profile,
    /// display order — the generic <c>DocumentProfileComposite.Parts</c> read of
    /// <c>insp_DocumentProfile_Compose_sel</c> (MCP-DEV-025 producer sourcing). May be empty
    /// (recommend-time profile has no parts assigned yet — producer Unknown, provenance Unresolved).
    /// </summary>
    List<DocumentProfilePart> GetParts(int profileId);

    /// <summary>
    /// Hybrid retrieval + rank over the environment corpus via the
    /// <see cref="Core.McpServer.Features.Recommendations.Service.IArticleRecommendationProvider"/>
    /// built for this source's environment with the supplied corpus (no re-query).
    /// </summary>
    List<ArticleRecommendation> Recommend(
        ArticleDocumentType documentType,
        RecommendationContextFeatures features,
        int? take);
}
