/*
 * Keeps version lineage for C4 diagrams grouped by branch, where a null or blank branch name
 * counts as "main" and other names are trimmed. Every method that compares branches passes both
 * sides through NormalizeBranch, so " main " and null land in the same group. Within a branch,
 * versions rank by VersionNumber, with a missing number counted as 0, and then by C4DiagramId,
 * both descending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

public sealed class C4VersionLineageService : IC4VersionLineageService
{
    public const string DefaultBranch = "main";

    public string NormalizeBranch(string? branch)
    {
        return string.IsNullOrWhiteSpace(branch)
            ? DefaultBranch
            : branch.Trim();
    }

    public int GetNextVersionNumber(IEnumerable<C4DiagramModel> versions, string? branch)
    {
        var normalizedBranch = this.NormalizeBranch(branch);
        // A null or empty input, or a branch with no versions, gives 0 before the +1, so the first
        // version is 1; versions 1 and 3 give 4.
        return (versions ?? Array.Empty<C4DiagramModel>())
            .Where(v => this.NormalizeBranch(v.VersionBranch) == normalizedBranch)
            .Select(v => v.VersionNumber ?? 0)
            .DefaultIfEmpty(0)
            .Max() + 1;
    }

    public void NormalizeLatestFlags(IReadOnlyCollection<C4DiagramModel> versions)
    {
        if (versions is null || versions.Count == 0)
        {
            return;
        }

        foreach (var branchGroup in versions.GroupBy(v => this.NormalizeBranch(v.VersionBranch)))
        {
            // Uses the same ordering as ResolveLatest, and exactly one version per branch ends up
            // flagged, even when numbers and ids are equal.
            var latest = branchGroup
                .OrderByDescending(v => v.VersionNumber ?? 0)
                .ThenByDescending(v => v.C4DiagramId)
                .First();

            foreach (var version in branchGroup)
            {
                version.IsLatestVersion = ReferenceEquals(version, latest);
            }
        }
    }

    public C4DiagramModel CreateBranch(C4DiagramModel source, string newBranchName)
    {
        var normalizedBranchName = this.NormalizeBranch(newBranchName);

        // The copy starts a fresh lineage: Draft state, version 1, marked latest, with no
        // C4DiagramId set.
        return new C4DiagramModel
        {
            Name = source.Name,
            Description = source.Description,
            DiagramType = source.DiagramType,
            DiagramMode = source.DiagramMode,
            C4DiagramSetId = source.C4DiagramSetId,
            ScopeEntityType = source.ScopeEntityType,
            ScopeEntityId = source.ScopeEntityId,
            DiagramState = C4DiagramState.Draft,
            VersionBranch = normalizedBranchName,
            VersionNumber = 1,
            IsLatestVersion = true,
            IsShared = source.IsShared,
            OwnerId = source.OwnerId
        };
    }

    public C4DiagramModel? ResolveLatest(IEnumerable<C4DiagramModel> versions, string? branch = null)
    {
        var normalizedBranch = this.NormalizeBranch(branch);
        return (versions ?? Array.Empty<C4DiagramModel>())
            .Where(v => this.NormalizeBranch(v.VersionBranch) == normalizedBranch)
            .OrderByDescending(v => v.VersionNumber ?? 0)
            .ThenByDescending(v => v.C4DiagramId)
            .FirstOrDefault();
    }
}
