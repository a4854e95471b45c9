/*
 * Builds the rows of a C4 scope coverage matrix. It decides which system or service rows each
 * diagram belongs to and redirects name-only system seeds to the single row that carries an entity
 * id. It also files landscape diagrams under landscape branches or under individual system rows.
 * Seeds come from a diagram's own scope binding first, then from its boundaries, then from a
 * service binding, and all keys compare case-insensitively. Landscape branches are found per
 * landscape diagram, can be narrowed to architecturally relevant systems, and are kept sorted with
 * the smallest first.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core;

public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
{
    /// <summary>
    /// Orders the diagram revisions of each matrix cell and selects the cell's default diagram.
    /// </summary>
    private static C4DiagramSetScopeCoverageRow FinalizeCoverageRow(C4DiagramSetScopeCoverageRow row)
    {
        foreach (var cell in row.Cells.Values)
        {
            // Sorts Published revisions first, then Draft, then any other state; within a state,
            // the most recently changed comes first, with the higher id breaking ties.
            cell.Diagrams = cell.Diagrams
                .OrderBy(diagram => GetRevisionSortBucket(diagram))
                .ThenByDescending(diagram => diagram.Changed)
                .ThenByDescending(diagram => diagram.C4DiagramId)
                .ToList();

            // The top of the sorted list becomes the default, so a cell with a Published revision
            // always defaults to it. An empty cell gets null id and name.
            var defaultDiagram = cell.Diagrams.FirstOrDefault();
            cell.DefaultDiagramId = defaultDiagram?.C4DiagramId;
            cell.DefaultDiagramName = defaultDiagram?.DiagramName;
        }

        return row;
    }

    /// <summary>
    /// Maps the diagram state to the primary sort rank used by FinalizeCoverageRow, where a lower
    /// number sorts earlier.
    /// </summary>
    private static int GetRevisionSortBucket(C4DiagramSetScopeCoverageDiagramRef diagram)
    {
        switch (diagram.DiagramState)
        {
            case C4DiagramState.Published:
                return 0;
            case C4DiagramState.Draft:
                return 1;
            default:
                return 2;
        }
    }

    /// <summary>
    /// Tries three sources in priority order and stops at the first that yields anything: the
    /// diagram's direct scope binding, then subject boundaries, then the service binding. It
    /// returns an empty sequence when none applies.
    /// </summary>
    private static IEnumerable<ScopeCoverageSeed> GetScopeSeedsForRowDiscovery(C4DiagramModel diagram)
    {
        var directSeed = GetDirectSystemScopeSeed(diagram);
        if (directSeed.HasValue)
        {
            return [directSeed.Value];
        }

        var subjectSeeds = ExtractSubjectSystemScopeSeeds(diagram).ToList();
        if (subjectSeeds.Count > 0)
        {
            return subjectSeeds;
        }

        var fallbackSeed = GetFallbackServiceScopeSeed(diagram);
        if (fallbackSeed.HasValue)
        {
            return [fallbackSeed.Value];
        }

        return [];
    }

    /// <summary>
    /// Uses the same priority chain as row discovery, but landscape diagrams get no direct
    /// assignment because they are filed separately through PopulateLandscapeScopeCoverageRows.
    /// System context diagrams count only through their direct binding and never through their
    /// boundaries.
    /// </summary>
    private static IEnumerable<ScopeCoverageSeed> GetRowAssignmentsForDiagram(C4DiagramModel diagram)
    {
        if (diagram.DiagramType == C4DiagramType.SystemLandscape)
        {
            return [];
        }

        var directSeed = GetDirectSystemScopeSeed(diagram);
        if (diagram.DiagramType == C4DiagramType.SystemContext)
        {
            if (directSeed.HasValue)
            {
                return [directSeed.Value];
            }

            return [];
        }

        if (directSeed.HasValue)
        {
            return [directSeed.Value];
        }

        var subjectSeeds = ExtractSubjectSystemScopeSeeds(diagram).ToList();
        if (subjectSeeds.Count > 0)
        {
            return subjectSeeds;
        }

        var fallbackSeed = GetFallbackServiceScopeSeed(diagram);
        if (fallbackSeed.HasValue)
        {
            return [fallbackSeed.Value];
        }

        return [];
    }

    /// <summary>
    /// Requires scope entity type 1 with an id. The label is the trimmed scope entity name, or the
    /// untrimmed diagram name when the scope name is blank.
    /// </summary>
    private static ScopeCoverageSeed? GetDirectSystemScopeSeed(C4DiagramModel diagram)
    {
        if (diagram.ScopeEntityType == 1 && diagram.ScopeEntityId.HasValue)
        {
            var scopeName = !string.IsNullOrWhiteSpace(diagram.ScopeEntityName) ? diagram.ScopeEntityName.Trim() : diagram.Name;
            return new ScopeCoverageSeed(
                BuildSystemScopeKey(scopeName, diagram.ScopeEntityId),
                scopeName,
                "System scope.",
                "System",
                1,
                diagram.ScopeEntityId.Value,
                scopeName);
        }

        return null;
    }

    /// <summary>
    /// Collects system seeds from boundaries, keyed case-insensitively, so a later boundary with
    /// the same key replaces an earlier one.
    /// </summary>
    private static IEnumerable<ScopeCoverageSeed> ExtractSubjectSystemScopeSeeds(C4DiagramModel diagram)
    {
        var seedsByKey = new Dictionary<string, ScopeCoverageSeed>(StringComparer.OrdinalIgnoreCase);

        foreach (var boundary in diagram.Boundaries ?? new List<C4DiagramBoundaryModel>())
        {
            // Only subject boundaries count, except in system context and landscape diagrams,
            // where every boundary is considered.
            if (!boundary.IsSubjectBoundary
                && diagram.DiagramType != C4DiagramType.SystemContext
                && diagram.DiagramType != C4DiagramType.SystemLandscape)
            {
                continue;
            }

            // A boundary linked to repository entity type 1 yields an id-based key. If its display
            // name is blank, the label falls back to "System " plus the id, for example "System
            // 7".
            if (boundary.RepositoryEntityType == 1 && boundary.RepositoryEntityId.HasValue)
            {
                var scopeName = NormalizeScopeName(boundary.DisplayName, $"System {boundary.RepositoryEntityId.Value}");
                var key = BuildSystemScopeKey(scopeName, boundary.RepositoryEntityId);
                seedsByKey[key] = new ScopeCoverageSeed(
                    key,
                    scopeName,
                    "System scope discovered from diagram boundary.",
                    "System",
                    1,
                    boundary.RepositoryEntityId.Value,
                    scopeName);
                continue;
            }

            // A boundary of type 2 with a name but no repository link yields a name-keyed seed
            // with no entity, which CanonicalizeSystemAssignmentSeed may later redirect.
            if (boundary.BoundaryType == 2 && !string.IsNullOrWhiteSpace(boundary.DisplayName))
            {
                var scopeName = boundary.DisplayName.Trim();
                var key = BuildSystemScopeKey(scopeName, null);
                seedsByKey[key] = new ScopeCoverageSeed(
                    key,
                    scopeName,
                    "System scope discovered from system boundary.",
                    "System",
                    null,
                    null,
                    scopeName);
            }
        }

        return seedsByKey.Values;
    }

    /// <summary>
    /// Used only when no system seed was found. It needs type 2, an id and a non-blank name, and
    /// keys the row as "service:" plus the id.
    /// </summary>
    private static ScopeCoverageSeed? GetFallbackServiceScopeSeed(C4DiagramModel diagram)
    {
        if (diagram.ScopeEntityType == 2
            && diagram.ScopeEntityId.HasValue
            && !string.IsNullOrWhiteSpace(diagram.ScopeEntityName))
        {
            return new ScopeCoverageSeed(
                $"service:{diagram.ScopeEntityId.Value}",
                diagram.ScopeEntityName.Trim(),
                "Service scope inferred from diagram binding.",
                "Service",
                2,
                diagram.ScopeEntityId.Value,
                diagram.ScopeEntityName.Trim());
        }

        return null;
    }

    private static string NormalizeScopeName(string candidate, string fallback)
    {
        if (!string.IsNullOrWhiteSpace(candidate))
        {
            return candidate.Trim();
        }

        return fallback;
    }

    /// <summary>
    /// An id of 42 gives "system:42". A null, zero or negative id falls back to a key built from
    /// the normalized name, so such seeds merge by name only.
    /// </summary>
    private static string BuildSystemScopeKey(string scopeName, int? scopeEntityId)
    {
        if (scopeEntityId.HasValue && scopeEntityId.Value > 0)
        {
            return $"system:{scopeEntityId.Value}";
        }

        return "system:" + NormalizeScopeToken(scopeName);
    }

    /// <summary>
    /// Maps each normalized system label to the key of the one row with that label that carries an
    /// entity id.
    /// </summary>
    private static Dictionary<string, string> BuildCanonicalSystemRowKeysByName(IDictionary<string, ScopeCoverageRowAccumulator> rowsByKey)
    {
        var systemRowsByName = rowsByKey
            .Where(pair => string.Equals(pair.Value.ToRow().RowKind, "System", StringComparison.OrdinalIgnoreCase))
            .Select(pair => new
            {
                pair.Key,
                NameKey = NormalizeScopeToken(pair.Value.ToRow().Label),
                HasEntityId = pair.Value.ToRow().ScopeEntityId.HasValue
            })
            .GroupBy(item => item.NameKey, StringComparer.OrdinalIgnoreCase);

        var canonicalRowKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var group in systemRowsByName)
        {
            // Groups with no id-bearing row, or with two or more, get no entry, so ambiguous names
            // are never redirected.
            var rowsWithEntityId = group.Where(item => item.HasEntityId).ToList();
            if (rowsWithEntityId.Count == 1)
            {
                canonicalRowKeys[group.Key] = rowsWithEntityId[0].Key;
            }
        }

        return canonicalRowKeys;
    }

    /// <summary>
    /// Only System seeds without an entity id are rewritten. Service seeds and id-bearing system
    /// seeds pass through unchanged.
    /// </summary>
    private static ScopeCoverageSeed CanonicalizeSystemAssignmentSeed(
        ScopeCoverageSeed assignment,
        IDictionary<string, ScopeCoverageRowAccumulator> rowsByKey,
        IReadOnlyDictionary<string, string> canonicalSystemRowKeysByName)
    {
        if (!string.Equals(assignment.RowKind, "System", StringComparison.OrdinalIgnoreCase)
            || assignment.ScopeEntityId.HasValue)
        {
            return assignment;
        }

        var nameKey = NormalizeScopeToken(assignment.Label);
        // Returns the seed unchanged if the name has no canonical row or that row's accumulator is
        // missing.
        if (!canonicalSystemRowKeysByName.TryGetValue(nameKey, out var canonicalKey)
            || !rowsByKey.TryGetValue(canonicalKey, out var canonicalAccumulator))
        {
            return assignment;
        }

        var canonicalRow = canonicalAccumulator.ToRow();
        // Takes the key and entity fields from the canonical row but keeps the seed's own label,
        // description and row kind. For example, a boundary-only "Billing" seed becomes
        // "system:42" when exactly one id-bearing row is labeled Billing.
        return assignment with
        {
            Key = canonicalKey,
            ScopeEntityType = canonicalRow.ScopeEntityType,
            ScopeEntityId = canonicalRow.ScopeEntityId,
            ScopeEntityName = canonicalRow.ScopeEntityName
        };
    }

    private static ScopeCoverageSeed ResolveCoverageAssignmentSeed(
        ScopeCoverageSeed assignment,
        IDictionary<string, ScopeCoverageRowAccumulator> rowsByKey,
        IReadOnlyDictionary<string, string> canonicalSystemRowKeysByName,
        IReadOnlyList<LandscapeBranchCoverage> landscapeBranches)
    {
        if (string.Equals(assignment.RowKind, "System", StringComparison.OrdinalIgnoreCase))
        {
            // A matching landscape branch takes precedence, and its row seed is returned as it
            // stands without name canonicalization.
            var branch = ResolveBestLandscapeBranch(assignment, landscapeBranches);
            if (branch.HasValue)
            {
                return branch.Value.RowSeed;
            }
        }

        return CanonicalizeSystemAssignmentSeed(assignment, rowsByKey, canonicalSystemRowKeysByName);
    }

    private static void PopulateLandscapeScopeCoverageRows(
        IDictionary<string, ScopeCoverageRowAccumulator> rowsByKey,
        List<C4DiagramModel> landscapeDiagrams,
        IReadOnlyList<LandscapeBranchCoverage> landscapeBranches)
    {
        // With no landscape diagrams or no rows there is nothing to file, so the method returns
        // without changes.
        if (landscapeDiagrams.Count == 0 || rowsByKey.Count == 0)
        {
            return;
        }

        // Copies the rows into a case-insensitive dictionary so lookups match regardless of the
        // comparer the caller's dictionary uses.
        var accumulatorsByKey = rowsByKey.ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);
        var branchMemberKeys = landscapeBranches
            .SelectMany(branch => branch.MemberKeys)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        foreach (var landscapeDiagram in landscapeDiagrams)
        {
            var systemKeys = DiscoverLandscapeSystemScopeKeys(landscapeDiagram).ToList();
            // When branches exist, only systems that belong to some branch are considered. If
            // every branch has no members, this filter is skipped.
            if (landscapeBranches.Count > 0 && branchMemberKeys.Count > 0)
            {
                systemKeys = systemKeys.Where(branchMemberKeys.Contains).ToList();
            }

            if (systemKeys.Count == 0)
            {
                continue;
            }

            // With branches present, a landscape diagram is added to every branch row that passes
            // IsLandscapeBranchSubsetOf against the landscape's systems. It is then never added to
            // individual system rows.
            if (landscapeBranches.Count > 0)
            {
                foreach (var branch in landscapeBranches)
                {
                    if (IsLandscapeBranchSubsetOf(branch.MemberKeys, systemKeys)
                        && accumulatorsByKey.TryGetValue(branch.RowSeed.Key, out var branchAccumulator))
                    {
                        branchAccumulator.AddDiagram(0, landscapeDiagram);
                    }
                }

                continue;
            }

            // Without branches, the diagram is added to each discovered system that already has a
            // row; systems without a row are ignored.
            foreach (var systemKey in systemKeys)
            {
                if (accumulatorsByKey.TryGetValue(systemKey, out var accumulator))
                {
                    accumulator.AddDiagram(0, landscapeDiagram);
                }
            }
        }
    }

    /// <summary>
    /// Builds at most one branch per landscape diagram. A landscape that yields no branch is
    /// skipped, and duplicate branch keys keep the last one.
    /// </summary>
    private static List<LandscapeBranchCoverage> DiscoverLandscapeBranchCoverages(List<C4DiagramModel> landscapeDiagrams)
    {
        var branchesByKey = new Dictionary<string, LandscapeBranchCoverage>(StringComparer.OrdinalIgnoreCase);

        foreach (var landscapeDiagram in landscapeDiagrams)
        {
            var branch = CreateLandscapeBranchCoverage(DiscoverLandscapeSystems(landscapeDiagram));
            if (branch.HasValue)
            {
                branchesByKey[branch.Value.BranchKey] = branch.Value;
            }
        }

        // Sorts by member count, smallest first, then by label case-insensitively.
        return branchesByKey.Values
            .OrderBy(branch => branch.MemberKeys.Count)
            .ThenBy(branch => branch.RowSeed.Label, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static List<LandscapeBranchCoverage> FilterLandscapeBranchCoverages(
        IReadOnlyList<LandscapeBranchCoverage> landscapeBranches,
        IReadOnlyList<ScopeCoverageSeed> architecturalScopeSeeds)
    {
        // With zero or one branch there is nothing to narrow, and a copy is returned in the input
        // order.
        if (landscapeBranches.Count <= 1)
        {
            return landscapeBranches.ToList();
        }

        var preferredSystemKeys = architecturalScopeSeeds
            .Where(seed => string.Equals(seed.RowKind, "System", StringComparison.OrdinalIgnoreCase))
            .Select(seed => seed.Key)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var preferredSystemLabels = architecturalScopeSeeds
            .Where(seed => string.Equals(seed.RowKind, "System", StringComparison.OrdinalIgnoreCase))
            .Select(seed => NormalizeScopeToken(seed.Label))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // With no System seeds to prefer, the branches are returned unchanged and not re-sorted.
        if (preferredSystemKeys.Count == 0 && preferredSystemLabels.Count == 0)
        {
            return landscapeBranches.ToList();
        }

        var filteredBranchesByKey = new Dictionary<string, LandscapeBranchCoverage>(StringComparer.OrdinalIgnoreCase);
        foreach (var branch in landscapeBranches)
        {
            // Keeps only members matched by key or by normalized label. If
            // CreateLandscapeBranchCoverage returns null for the reduced list, the original branch
            // is kept whole.
            var filteredBranch = CreateLandscapeBranchCoverage(branch.Members
                .Where(member => preferredSystemKeys.Contains(member.Key)
                    || preferredSystemLabels.Contains(NormalizeScopeToken(member.Label)))
                .ToList()) ?? branch;
            // Narrowing can make two branches identical, so storing them by key collapses them
            // into one.
            filteredBranchesByKey[filteredBranch.BranchKey] = filteredBranch;
        }

        return filteredBranchesByKey.Values
            .OrderBy(branch => branch.MemberKeys.Count)
            .ThenBy(branch => branch.RowSeed.Label, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
