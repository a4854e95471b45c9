using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Optimistic concurrency for C4Workspace saves (SaveContract 7.1/7.11, reconcile-contract section 5).
    /// Computes a deterministic whole-diagram ETag from a normalized (stable id-sorted, volatile-stripped)
    /// serialization, and compares it to the client's expectedLatestETag. Strict optimistic default: a
    /// mismatch is a conflict resolved by reload/patch/branch, never a silent merge.
    /// </summary>
    public interface IC4ConcurrencyService
    {
        /// <summary>Deterministic <c>sha256:&lt;hex&gt;</c> ETag of a normalized view of the diagram.</summary>
        string ComputeETag(C4DiagramModel diagram);

        /// <summary>Null on match; otherwise a conflict with the client/server ETags and suggested actions.</summary>
        C4ConcurrencyConflict CheckWrite(C4DiagramModel current, string clientETag);
    }
}
