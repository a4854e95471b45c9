/*
 * Finds and checks links between C4 diagrams: candidate targets for a source node or boundary,
 * replacement targets when a linked diagram is superseded, validation of a proposed link, and a
 * status with reason for an existing link. Validation and classification are synchronous and work
 * on diagrams the caller has already loaded. Candidate lookups are async and start from diagram
 * ids.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core.Interfaces;

public interface IC4LinkCandidateService
{
    /// <param name="access">
    /// null = system-wide (administration authoring). Otherwise the same navigation policy used to
    /// read the instance (AccessControl/P-NAV): both create endpoints (single + 409-confirm) pass the
    /// identical policy as the frozen-targets guard, so a user without an IL grant cannot obtain
    /// assignment-tagged candidates (chosen-ID miner / 409-body leak). Controllers resolve the policy
    /// via <c>GetNavigationAccessPolicyAsync(scope, assignment: true)</c>; tenant-wide users get an
    /// empty list.
    /// </param>
    Task<List<C4LinkCandidateModel>> GetCandidatesAsync(int sourceDiagramId, int? sourceNodeId, int? sourceBoundaryId = null, C4NavigationAccess? access = null); // L-28
    /// <summary>
    /// ValidateLink needs both endpoint diagrams and the existing link list, so the caller must
    /// load all three before calling; ClassifyLink likewise takes both loaded diagrams.
    /// </summary>
    C4LinkValidationResult ValidateLink(C4DiagramLinkModel proposedLink, List<C4DiagramLinkModel> existingLinks, C4DiagramModel sourceDiagram, C4DiagramModel targetDiagram);
    (C4LinkStatus Status, C4LinkStatusReason Reason) ClassifyLink(C4DiagramLinkModel link, C4DiagramModel sourceDiagram, C4DiagramModel targetDiagram);

    /// <summary>
    /// Versioned-diagram promotion (C4 provisioning parity A3, dialog-confirmed):
    /// enumerate the candidate diagrams that can receive links formerly owned by
    /// <paramref name="currentTargetDiagramId"/> (now Obsolete) — ACTIVE versions only,
    /// same promotable policy as <see cref="GetCandidatesAsync"/>, the old diagram itself
    /// and its own version ancestors excluded. Whether (and to which) to re-point an
    /// orphaned link is a user decision in the confirm dialog - never automatic here.
    /// The promoter drives this single call on the ACTIVE successor and repoints THIS
    /// side's links (bilateral P-08, see graphdb.md Provisioning parity).
    /// <paramref name="access"/>: <c>null</c> = system-wide; otherwise the Assignment-flagged
    /// navigation policy (AccessControl <c>P-NAV</c>) - the caller's IL/assignment rights
    /// bound the enumeration alongside the obsolete target move (never unbounded).
    /// </summary>
    Task<List<C4LinkCandidateModel>> GetReplacementCandidatesAsync(int sourceDiagramId, int? sourceNodeId, int currentTargetDiagramId, int? sourceBoundaryId = null, C4NavigationAccess? access = null);
}
