namespace Gallerel.Libraries.Core.Interfaces;

using Gallerel.Libraries.Model.Config;

/// <summary>
/// Shared service for synchronizing C4 diagram links with runtime service/contract target resolution.
/// Resolves inter-context navigation links for a diagram by matching runtime message-flow endpoints
/// (services and contracts) against existing diagrams in the same set.
/// </summary>
public interface IC4DiagramLinkSyncService
{
    /// <summary>
    /// Synchronizes links for a single diagram by resolving runtime services/contracts to boundaries
    /// and matching them to available view_mode targets in the same set.
    /// </summary>
    /// <param name="diagramId">The diagram whose links to sync.</param>
    /// <param name="diagramSetId">The set that defines link scope.</param>
    /// <param name="addOnly">When true, only adds new links and never deletes existing ones.</param>
    /// <param name="correlationId">Correlation ID for write operations.</param>
    /// <param name="dryRun">When true, no changes are persisted — returns what WOULD happen.</param>
    /// <param name="allowedTargetDiagramIds">
    /// When supplied, only links pointing to these target diagram IDs are created.
    /// Links to unapproved targets are silently skipped (counted in <see cref="C4DiagramLinkSyncResult.SkippedNotAllowed"/>).
    /// Pass <c>null</c> to allow all matched targets without an allowlist gate.
    /// </param>
    /// <returns>Result with counts of links added, removed, and skipped.</returns>
    Task<C4DiagramLinkSyncResult> SynchronizeLinksAsync(
        int diagramId,
        int diagramSetId,
        bool addOnly,
        Guid correlationId,
        bool dryRun = false,
        IReadOnlySet<int> allowedTargetDiagramIds = null);
}
