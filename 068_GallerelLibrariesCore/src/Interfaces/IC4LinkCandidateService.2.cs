using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core.Interfaces;

/// <summary>
/// Computes the resolution universe for a C4 diagram link — what can be linked
/// to from a given source — and validates proposed links against duplicate,
/// recursive, and illegal-entity-type banners.
///
/// All candidate computation is server-side and consults the live repository
/// (<c>Resource</c>, <c>Service_Contract</c>, <c>Message_Flow</c>,
/// <c>ResourceTemplate</c>), never cached client state.
/// </summary>
public interface IC4LinkCandidateService
{
    /// <summary>
    /// Returns the universe of linkable candidates from a given source. Resolution
    /// order is runtime topology → rollout topology → design-time placeholder
    /// (per the T-019 resolution-order rule).
    /// </summary>
    /// <param name="sourceDiagramId">C4 diagram snapshot to walk outward from.</param>
    /// <param name="sourceNodeId">C4 node id when the source is a node; otherwise null.</param>
    /// <param name="sourceBoundaryId">C4 boundary id when the source is a boundary; otherwise null.</param>
    /// <returns>Sorted candidate list (provenance ascending, then Runtime → Rollout → DesignTime).</returns>
    Task<List<C4LinkCandidateModel>> GetCandidatesAsync(
        int sourceDiagramId,
        int? sourceNodeId,
        int? sourceBoundaryId = null);

    /// <summary>
    /// Validates a proposed link against duplicate (same source+target+type as an
    /// existing row → 409 ConflictDuplicate), recursive (same diagram on both
    /// sides → 400 InvalidRecursive), and illegal entity-type
    /// (Group→Contract, Contract→Group → 400 InvalidDomainCombo) rules.
    /// </summary>
    C4LinkValidationResult ValidateLink(
        C4DiagramLinkModel proposedLink,
        List<C4DiagramLinkModel> existingLinks,
        C4DiagramModel sourceDiagram,
        C4DiagramModel targetDiagram);

    /// <summary>
    /// Server-owned per-row status classification (T-025). Domain layer is the
    /// single source of truth for ServiceDeleted / Migrated / TemplateUnpublished
    /// columns on each link row; the UI simply renders badges + affordances.
    /// </summary>
    (Gallerel.Libraries.Model.Config.Types.C4LinkStatus status, Gallerel.Libraries.Model.Config.Types.C4LinkStatusReason reason)
        ClassifyLink(
            C4DiagramLinkModel link,
            C4DiagramModel sourceDiagram,
            C4DiagramModel targetDiagram);

    /// <summary>
    /// Returns replacement candidates for a migrated link — resources reachable
    /// from peer ends of the same <c>Message_Flow</c> so the editor can drop a
    /// peer-style replacement target without manual lookup.
    /// </summary>
    Task<List<C4LinkCandidateModel>> GetReplacementCandidatesAsync(
        int sourceDiagramId,
        int? sourceNodeId,
        int currentTargetDiagramId,
        int? sourceBoundaryId = null);
}
