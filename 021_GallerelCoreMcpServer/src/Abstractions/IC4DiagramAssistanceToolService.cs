/*
 * Declares read-only C4 diagram review queries, each returning its own typed DTO. Six are scoped
 * by a diagram set id and two by a single diagram id; GetEntityUsageAsync's entityId and
 * GetImpactReviewAsync's status and riskLevel are optional filters that default to null.
 */
namespace Gallerel.Core.McpServer.Abstractions;

using Gallerel.Core.McpServer.Features.C4DiagramAssistance.Application;

/// <summary>
/// Read-only C4 diagram assistance tools for AI diagram review.
/// These tools expose repository-backed overview, coverage, and usage context.
/// </summary>
public interface IC4DiagramAssistanceToolService
{
    Task<C4DiagramSetOverviewDto> GetSetOverviewAsync(int setId, CancellationToken ct = default);

    Task<C4CoverageMatrixDto> GetCoverageMatrixAsync(int setId, CancellationToken ct = default);

    Task<C4EntityUsageDto> GetEntityUsageAsync(int setId, int? entityId = null, CancellationToken ct = default);

    Task<C4RelatedEntityCandidatesDto> GetRelatedEntityCandidatesAsync(int diagramId, CancellationToken ct = default);

    /// <summary>
    /// status and riskLevel are plain strings, so their allowed values are not checked by the
    /// compiler.
    /// </summary>
    Task<C4ImpactReviewDto> GetImpactReviewAsync(int setId, string? status = null, string? riskLevel = null, CancellationToken ct = default);

    Task<C4MissingDiagramCandidatesDto> GetMissingDiagramCandidatesAsync(int setId, CancellationToken ct = default);

    Task<C4DiagramScopeComparisonDto> CompareDiagramsByScopeAsync(int setId, CancellationToken ct = default);

    Task<C4DiagramContextDto> ExplainDiagramContextAsync(int diagramId, CancellationToken ct = default);
}
