/*
 * Turns C4 diagrams into scope seeds and places each diagram in rows of the Scope coverage matrix.
 * Rows are keyed by entity id when one is known, and otherwise by a normalized name token.
 * Discovery seeds create the rows. Assignment seeds pick the row a diagram joins:
 * ResolveCoverageAssignmentSeed sends a system assignment to a landscape branch when one matches,
 * or else to the single entity-backed row with the same name. Landscape diagrams are grouped into
 * branches of member systems, which can be narrowed to the preferred systems. FinalizeCoverageRow
 * runs last, sorting every cell and picking its default diagram.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core
{
  /// <summary>
  /// Read-side helper for C4 diagrams and the derived Scope coverage matrix.
  /// </summary>
  public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
  {
    /// <summary>
    /// Changes the row's cells in place and returns the same row. The revision bucket is sorted
    /// first, so an Active diagram changed last year still ranks above a Draft changed today. An
    /// empty cell gets a null default id and name.
    /// </summary>
    private static C4DiagramSetScopeCoverageRow FinalizeCoverageRow(C4DiagramSetScopeCoverageRow row)
    {
      foreach (C4DiagramSetScopeCoverageCell cell in row.Cells.Values)
      {
        cell.Diagrams = cell.Diagrams
          .OrderBy(diagram => GetRevisionSortBucket(diagram))
          .ThenByDescending(diagram => diagram.Changed)
          .ThenByDescending(diagram => diagram.C4DiagramId)
          .ToList();

        C4DiagramSetScopeCoverageDiagramRef? defaultDiagram = cell.Diagrams.FirstOrDefault();

        cell.DefaultDiagramId = defaultDiagram?.C4DiagramId;
        cell.DefaultDiagramName = defaultDiagram?.DiagramName;
      }

      return row;
    }

    /// <summary>
    /// Active maps to 0, Draft to 1 and every other state to 2, so an ascending sort puts active
    /// revisions first.
    /// </summary>
    private static int GetRevisionSortBucket(C4DiagramSetScopeCoverageDiagramRef diagram)
    {
      return diagram.DiagramState switch
      {
        C4DiagramState.Active => 0,
        C4DiagramState.Draft => 1,
        _ => 2,
      };
    }

    /// <summary>
    /// A diagram's direct system scope takes priority here. Its boundaries are scanned only when it
    /// has no direct scope.
    /// </summary>
    private static IEnumerable<ScopeCoverageSeed> GetScopeSeedsForRowDiscovery(C4DiagramModel diagram)
    {
      if (GetDirectSystemScopeSeed(diagram) is ScopeCoverageSeed directSeed)
      {
        return [directSeed];
      }

      return ExtractSubjectSystemScopeSeeds(diagram).ToList();
    }

    /// <summary>
    /// Assignment is stricter than discovery. System diagrams join no row at all. Component
    /// diagrams join a row only through their direct scope, never through boundaries. Every other
    /// type falls back to boundaries, as discovery does.
    /// </summary>
    private static IEnumerable<ScopeCoverageSeed> GetRowAssignmentsForDiagram(C4DiagramModel diagram)
    {
      if (diagram.DiagramType == C4DiagramType.System)
      {
        return [];
      }

      ScopeCoverageSeed? directScopeSeed = GetDirectSystemScopeSeed(diagram);

      if (diagram.DiagramType == C4DiagramType.Component)
      {
        return directScopeSeed is ScopeCoverageSeed componentSeed ? [componentSeed] : [];
      }

      if (directScopeSeed is ScopeCoverageSeed directSeed)
      {
        return [directSeed];
      }

      return ExtractSubjectSystemScopeSeeds(diagram).ToList();
    }

    /// <summary>
    /// Requires ScopeEntityType 1 and a ScopeEntityId. A blank ScopeEntityName falls back to the
    /// diagram's own name, which is used untrimmed.
    /// </summary>
    private static ScopeCoverageSeed? GetDirectSystemScopeSeed(C4DiagramModel diagram)
    {
      if (diagram.ScopeEntityType == 1 && diagram.ScopeEntityId is int scopeEntityId)
      {
        string scopeName = !string.IsNullOrWhiteSpace(diagram.ScopeEntityName) ? diagram.ScopeEntityName!.Trim() : diagram.Name;

        return new ScopeCoverageSeed(
          BuildSystemScopeKey(scopeName, scopeEntityId),
          scopeName,
          "System scope.",
          "System",
          1,
          scopeEntityId,
          scopeName);
      }

      return null;
    }

    /// <summary>
    /// Seeds are keyed case-insensitively, and a later boundary with the same key overwrites an
    /// earlier one, so each key yields one seed.
    /// </summary>
    private static IEnumerable<ScopeCoverageSeed> ExtractSubjectSystemScopeSeeds(C4DiagramModel diagram)
    {
      Dictionary<string, ScopeCoverageSeed> seeds = new(StringComparer.OrdinalIgnoreCase);

      foreach (C4DiagramBoundaryModel boundary in diagram.Boundaries ?? new List<C4DiagramBoundaryModel>())
      {
        // Non-subject boundaries are skipped, except on Component and System diagrams, where every
        // boundary is considered.
        if (!boundary.IsSubjectBoundary && diagram.DiagramType != C4DiagramType.Component && diagram.DiagramType != C4DiagramType.System)
        {
          continue;
        }

        // A repository-backed boundary is checked before the name-only case. If it has no display
        // name it is labelled from its id, for example "System 42".
        if (boundary.RepositoryEntityType == 1 && boundary.RepositoryEntityId is int repositoryEntityId)
        {
          string fallbackName = $"System {repositoryEntityId}";
          string scopeName = NormalizeScopeName(boundary.DisplayName, fallbackName);
          string scopeKey = BuildSystemScopeKey(scopeName, boundary.RepositoryEntityId);

          seeds[scopeKey] = new ScopeCoverageSeed(
            scopeKey,
            scopeName,
            "System scope discovered from diagram boundary.",
            "System",
            1,
            boundary.RepositoryEntityId.Value,
            scopeName);

          continue;
        }

        // A boundary of type 2 with a display name becomes a seed with no entity id, so its key
        // comes from the name token.
        if (boundary.BoundaryType == 2 && !string.IsNullOrWhiteSpace(boundary.DisplayName))
        {
          string scopeName = boundary.DisplayName.Trim();
          string scopeKey = BuildSystemScopeKey(scopeName, null);

          seeds[scopeKey] = new ScopeCoverageSeed(
            scopeKey,
            scopeName,
            "System scope discovered from system boundary.",
            "System",
            null,
            null,
            scopeName);
        }
      }

      return seeds.Values;
    }

    private static string NormalizeScopeName(string? candidate, string fallback)
    {
      return !string.IsNullOrWhiteSpace(candidate) ? candidate!.Trim() : fallback;
    }

    /// <summary>
    /// An id of 42 gives "system:42", and the name is then ignored. A null, zero or negative id
    /// makes the key depend on NormalizeScopeToken of the name.
    /// </summary>
    private static string BuildSystemScopeKey(string scopeName, int? scopeEntityId)
    {
      if (scopeEntityId.HasValue && scopeEntityId.Value > 0)
      {
        return $"system:{scopeEntityId.Value}";
      }

      string normalizedName = NormalizeScopeToken(scopeName);
      return $"system:{normalizedName}";
    }

    /// <summary>
    /// Maps a normalized System label to a row key only when exactly one System row with that label
    /// carries an entity id. With none, or with several, the label gets no entry and name-only rows
    /// are left unmerged.
    /// </summary>
    private static Dictionary<string, string> BuildCanonicalSystemRowKeysByName(IDictionary<string, ScopeCoverageRowAccumulator> rowsByKey)
    {
      IEnumerable<IGrouping<string, (string Key, string NameKey, bool HasEntityId)>> systemRowGroups = rowsByKey
        .Where(pair => string.Equals(pair.Value.ToRow().RowKind, "System", StringComparison.OrdinalIgnoreCase))
        .Select(pair => (Key: pair.Key, NameKey: NormalizeScopeToken(pair.Value.ToRow().Label), HasEntityId: pair.Value.ToRow().ScopeEntityId.HasValue))
        .GroupBy(item => item.NameKey, StringComparer.OrdinalIgnoreCase);

      Dictionary<string, string> canonicalSystemRowKeysByName = new(StringComparer.OrdinalIgnoreCase);

      foreach (IGrouping<string, (string Key, string NameKey, bool HasEntityId)> group in systemRowGroups)
      {
        List<(string Key, string NameKey, bool HasEntityId)> entityBackedRows = group
          .Where(item => item.HasEntityId)
          .ToList();

        if (entityBackedRows.Count == 1)
        {
          canonicalSystemRowKeysByName[group.Key] = entityBackedRows[0].Key;
        }
      }

      return canonicalSystemRowKeysByName;
    }

    /// <summary>
    /// Only System seeds without an entity id are rewritten. They take the key and entity fields of
    /// the canonical row but keep their own label and description. If the canonical key is no
    /// longer in rowsByKey, the seed is returned unchanged.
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

      string normalizedName = NormalizeScopeToken(assignment.Label);

      if (!canonicalSystemRowKeysByName.TryGetValue(normalizedName, out string? canonicalKey)
          || !rowsByKey.TryGetValue(canonicalKey, out ScopeCoverageRowAccumulator? canonicalRow))
      {
        return assignment;
      }

      C4DiagramSetScopeCoverageRow canonicalSnapshot = canonicalRow.ToRow();

      return assignment with
      {
        Key = canonicalKey,
        ScopeEntityType = canonicalSnapshot.ScopeEntityType,
        ScopeEntityId = canonicalSnapshot.ScopeEntityId,
        ScopeEntityName = canonicalSnapshot.ScopeEntityName,
      };
    }

    private static ScopeCoverageSeed ResolveCoverageAssignmentSeed(
      ScopeCoverageSeed assignment,
      IDictionary<string, ScopeCoverageRowAccumulator> rowsByKey,
      IReadOnlyDictionary<string, string> canonicalSystemRowKeysByName,
      IReadOnlyList<LandscapeBranchCoverage> landscapeBranches)
    {
      // A matching landscape branch takes priority over canonicalization. Non-System seeds fall
      // through, and CanonicalizeSystemAssignmentSeed returns them unchanged.
      if (string.Equals(assignment.RowKind, "System", StringComparison.OrdinalIgnoreCase)
          && ResolveBestLandscapeBranch(assignment, landscapeBranches) is LandscapeBranchCoverage branch)
      {
        return branch.RowSeed;
      }

      return CanonicalizeSystemAssignmentSeed(assignment, rowsByKey, canonicalSystemRowKeysByName);
    }

    /// <summary>
    /// Adds landscape diagrams only to rows that already exist. It never creates rows, so it does
    /// nothing when there are no diagrams or no rows.
    /// </summary>
    private static void PopulateLandscapeScopeCoverageRows(
      IDictionary<string, ScopeCoverageRowAccumulator> rowsByKey,
      List<C4DiagramModel> landscapeDiagrams,
      IReadOnlyList<LandscapeBranchCoverage> landscapeBranches)
    {
      if (landscapeDiagrams.Count == 0 || rowsByKey.Count == 0)
      {
        return;
      }

      // The copy uses a case-insensitive comparer, so the lookups below ignore case whatever
      // comparer rowsByKey has.
      Dictionary<string, ScopeCoverageRowAccumulator> systemRowsByKey = rowsByKey.ToDictionary(
        pair => pair.Key,
        pair => pair.Value,
        StringComparer.OrdinalIgnoreCase);

      HashSet<string> branchMemberKeys = landscapeBranches
        .SelectMany(branch => branch.MemberKeys)
        .ToHashSet(StringComparer.OrdinalIgnoreCase);

      foreach (C4DiagramModel diagram in landscapeDiagrams)
      {
        List<string> discoveredScopeKeys = DiscoverLandscapeSystemScopeKeys(diagram).ToList();

        // When branches exist, discovered systems that belong to no branch are dropped before
        // matching.
        if (landscapeBranches.Count > 0 && branchMemberKeys.Count > 0)
        {
          discoveredScopeKeys = discoveredScopeKeys
            .Where(branchMemberKeys.Contains)
            .ToList();
        }

        if (discoveredScopeKeys.Count == 0)
        {
          continue;
        }

        // The diagram is added to every branch row whose members pass IsLandscapeBranchSubsetOf
        // against the discovered keys. The continue skips the per-system path, so branch mode
        // never adds to single system rows.
        if (landscapeBranches.Count > 0)
        {
          foreach (LandscapeBranchCoverage branch in landscapeBranches)
          {
            if (!IsLandscapeBranchSubsetOf(branch.MemberKeys, discoveredScopeKeys))
            {
              continue;
            }

            if (!systemRowsByKey.TryGetValue(branch.RowSeed.Key, out ScopeCoverageRowAccumulator? branchRow))
            {
              continue;
            }

            branchRow.AddDiagram(0, diagram);
          }

          continue;
        }

        // Without branches, the diagram joins each discovered system row that exists, and unknown
        // keys are skipped.
        foreach (string scopeKey in discoveredScopeKeys)
        {
          if (!systemRowsByKey.TryGetValue(scopeKey, out ScopeCoverageRowAccumulator? systemRow))
          {
            continue;
          }

          systemRow.AddDiagram(0, diagram);
        }
      }
    }

    /// <summary>
    /// Diagrams with no systems yield no branch. Diagrams with the same member set collapse into
    /// one branch, because their keys are equal. Branches are returned smallest first, then by
    /// label.
    /// </summary>
    private static List<LandscapeBranchCoverage> DiscoverLandscapeBranchCoverages(List<C4DiagramModel> landscapeDiagrams)
    {
      Dictionary<string, LandscapeBranchCoverage> branchesByKey = new(StringComparer.OrdinalIgnoreCase);

      foreach (C4DiagramModel diagram in landscapeDiagrams)
      {
        if (CreateLandscapeBranchCoverage(DiscoverLandscapeSystems(diagram)) is not LandscapeBranchCoverage branch)
        {
          continue;
        }

        branchesByKey[branch.BranchKey] = branch;
      }

      return branchesByKey.Values
        .OrderBy(branch => branch.MemberKeys.Count)
        .ThenBy(branch => branch.RowSeed.Label, StringComparer.OrdinalIgnoreCase)
        .ToList();
    }

    /// <summary>
    /// Trims each branch to the members that match a System seed by key or by normalized label. A
    /// branch with no matching member is kept whole, because CreateLandscapeBranchCoverage returns
    /// null and the ?? keeps the original. Branches reduced to the same member set merge: with A
    /// and B preferred, {A,B,C} and {A,B} both become A + B.
    /// </summary>
    private static List<LandscapeBranchCoverage> FilterLandscapeBranchCoverages(
      IReadOnlyList<LandscapeBranchCoverage> landscapeBranches,
      IReadOnlyList<ScopeCoverageSeed> architecturalScopeSeeds)
    {
      if (landscapeBranches.Count <= 1)
      {
        return [.. landscapeBranches];
      }

      HashSet<string> preferredSystemKeys = architecturalScopeSeeds
        .Where(seed => string.Equals(seed.RowKind, "System", StringComparison.OrdinalIgnoreCase))
        .Select(seed => seed.Key)
        .ToHashSet(StringComparer.OrdinalIgnoreCase);

      HashSet<string> preferredSystemLabels = architecturalScopeSeeds
        .Where(seed => string.Equals(seed.RowKind, "System", StringComparison.OrdinalIgnoreCase))
        .Select(seed => NormalizeScopeToken(seed.Label))
        .ToHashSet(StringComparer.OrdinalIgnoreCase);

      if (preferredSystemKeys.Count == 0 && preferredSystemLabels.Count == 0)
      {
        return [.. landscapeBranches];
      }

      Dictionary<string, LandscapeBranchCoverage> branchesByKey = new(StringComparer.OrdinalIgnoreCase);

      foreach (LandscapeBranchCoverage branch in landscapeBranches)
      {
        LandscapeBranchCoverage normalized = CreateLandscapeBranchCoverage(
          branch.Members.Where(member =>
            preferredSystemKeys.Contains(member.Key)
            || preferredSystemLabels.Contains(NormalizeScopeToken(member.Label))))
          ?? branch;

        branchesByKey[normalized.BranchKey] = normalized;
      }

      return branchesByKey.Values
        .OrderBy(branch => branch.MemberKeys.Count)
        .ThenBy(branch => branch.RowSeed.Label, StringComparer.OrdinalIgnoreCase)
        .ToList();
    }

    /// <summary>
    /// Sorting by label makes the key independent of input order. Members Billing (system:7) and
    /// Auth (system:3) give the key "landscape-branch:system:3|system:7" and the label "Auth +
    /// Billing".
    /// </summary>
    private static LandscapeBranchCoverage? CreateLandscapeBranchCoverage(IEnumerable<LandscapeScopeMember> members)
    {
      var orderedMembers = members
        .OrderBy(member => member.Label, StringComparer.OrdinalIgnoreCase)
        .ToList();

      if (orderedMembers.Count == 0)
      {
        return null;
      }

      string branchKey = "landscape-branch:" + string.Join("|", orderedMembers.Select(member => member.Key));
      string branchLabel = string.Join(" + ", orderedMembers.Select(member => member.Label));
      bool isSingleSystemBranch = orderedMembers.Count == 1;
      // singleSystem is used only when there is exactly one member. A multi-member branch has no
      // entity type or id, and its label serves as the entity name.
      LandscapeScopeMember singleSystem = orderedMembers[0];

      return new LandscapeBranchCoverage(
        BranchKey: branchKey,
        MemberKeys: orderedMembers.Select(member => member.Key).ToHashSet(StringComparer.OrdinalIgnoreCase),
        MemberLabels: orderedMembers.Select(member => member.Label).ToList(),
        Members: orderedMembers,
        RowSeed: new ScopeCoverageSeed(
          branchKey,
          branchLabel,
          orderedMembers.Count == 1
            ? "System scope."
            : $"Landscape branch scope covering {orderedMembers.Count} systems.",
          "System",
          isSingleSystemBranch ? singleSystem.ScopeEntityType : null,
          isSingleSystemBranch ? singleSystem.ScopeEntityId : null,
          isSingleSystemBranch ? singleSystem.ScopeEntityName : branchLabel));
    }

    /// <summary>A landscape covers a branch when it shows every member of it.</summary>
    private static bool IsLandscapeBranchSubsetOf(IEnumerable<string> memberKeys, IReadOnlyCollection<string> shownKeys)
      => memberKeys.All(shownKeys.Contains);
  }
}
