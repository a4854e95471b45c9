using System.ComponentModel;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.Recommendations.Application;

/// <summary>
/// MCP-DEV-023 application service for the <c>recommend_articles_for_context</c>
/// tool (<c>Features/Recommendations/Tools/RecommendationMcpTools.cs</c>). One
/// entry point per epistemic mode — ranking is always and only the MCP-DEV-015
/// existing-article provider; the DKB Document Catalog is NEVER injected into the
/// ranking corpus and is surfaced only as an optional empty
/// <c>candidateDocuments</c> container (OC-19).
/// </summary>
/// <remarks>
/// Context resolution per anchored mode composes the engine's OWN §15.5 algorithm
/// (LLM-free, MCP-DEV-015 <c>GALLEREL-HEAD-Design-Brief §4</c>):
/// resource/component → <c>RecommendationHistoryFeatureExtractor</c> extract +
/// <c>EnrichRichAndPublishTimeFeatures</c>; container → the feature-set
/// construction of <c>insp_C4DiagramNodeArticle_Recommendation_sel</c>
/// (active helm UNION managed-resource aggregate, capped 50, ContentKind/
/// supportsInternalLinkRegistration parity with the resource path). Non-anchored
/// callers supply <c>RecommendationContextFeatures</c> verbatim (long-tail mode).
/// </remarks>
public interface IRecommendationToolService
{
    /// <summary>
    /// Ranks EXISTING environment articles for a feature context under the given
    /// document-profile hint, returning scored envelopes with the three nested
    /// recommendation fields and per-candidate registration/publish booleans.
    /// </summary>
    Task<object> RecommendAsync(
        [Description("Target document-profile hint (recommend-time, not part of the anchor).")]        ArticleDocumentType documentType,
        [Description("Recommendation anchor — an exact subset of the RecommendationContextFeatures wire. Anchored modes set exactly ONE of resourceId / c4DiagramId plus optional nodeId; free-form/long-tail mode sets no anchor id and supplies the long-tail fields verbatim.")] RecommendationContextDto context,
        [Description("Optional ranked-page size (null/omit = full ranked page, MCP-DEV-015 bounded window; values above the window are clamped).")] int? take,
        CancellationToken ct = default);
}
