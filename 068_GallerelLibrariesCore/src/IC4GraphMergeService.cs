using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Structural three-way merge service for C4 diagram graphs: user-targeted diagramId vs source-resolved
    /// diagramId (reconcile-contract section 9). Independent changes merge; conflicting changes are returned
    /// for user resolution; unknown owners are preserved (section 12).
    /// </summary>
    public interface IC4GraphMergeService
    {
        /// <summary>
        /// Never returns null; null graphs are treated as empty.
        /// </summary>
        C4MergeResult Merge(C4DiagramModel source, C4DiagramModel target);
    }
}
