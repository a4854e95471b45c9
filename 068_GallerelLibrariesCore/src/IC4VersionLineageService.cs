/*
 * Contract for branch-aware C4 diagram versioning: branch normalization, next version numbers,
 * latest-flag upkeep, branching into a new lineage, and resolving a branch's latest version.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public interface IC4VersionLineageService
{
    string NormalizeBranch(string? branch);

    int GetNextVersionNumber(IEnumerable<C4DiagramModel> versions, string? branch);

    void NormalizeLatestFlags(IReadOnlyCollection<C4DiagramModel> versions);

    C4DiagramModel CreateBranch(C4DiagramModel source, string newBranchName);

    C4DiagramModel? ResolveLatest(IEnumerable<C4DiagramModel> versions, string? branch = null);
}
