/*
 * Helpers for the diagram assistance service cover four jobs: grouping a landscape diagram's
 * internal systems into branch coverage, tallying diagrams into coverage cells, loading a set's
 * diagrams and live suppressions, and deciding which diagrams and entity types relate to each
 * other. DiscoverLandscapeSystems yields the members that CreateLandscapeBranchCoverage groups,
 * and ResolveBestLandscapeBranch then picks among the resulting branches. Suppressions are
 * filtered for expiry once at load, filtered again per diagram in MapSuppressions, and finally
 * ranked per suggestion by FindMatchingSuppression with GetSuppressionPriority. The only shared
 * state is the injected _diagramService and _suppressionStore.
 */
using System.Collections.Frozen;
using System.Text.Json;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public partial class C4DiagramAssistanceService : Interfaces.IC4DiagramAssistanceService
{
    /// <summary>
    /// Returns null for no members. Sorting by label first makes the key and label independent of
    /// input order: members ("Billing", key b) and ("api", key a) give key "landscape-branch:a|b"
    /// and label "api + Billing".
    /// </summary>
    private static LandscapeBranchCoverage? CreateLandscapeBranchCoverage(IEnumerable<LandscapeScopeMember> members)
    {
        var branchMembers = members
            .OrderBy(member => member.Label, StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (branchMembers.Count == 0)
        {
            return null;
        }

        var branchKey = "landscape-branch:" + string.Join("|", branchMembers.Select(member => member.Key));
        var branchLabel = string.Join(" + ", branchMembers.Select(member => member.Label));
        var isSingleMemberBranch = branchMembers.Count == 1;
        // Index 0 is safe only because the empty case returned above; the value is used only when
        // there is exactly one member.
        var singleMember = branchMembers[0];

        // With one member, the seed carries that member's scope entity type, id and name. With
        // several, type and id are null and the name is the joined branch label.
        return new LandscapeBranchCoverage(
            branchKey,
            branchMembers.Select(member => member.Key).ToHashSet(StringComparer.OrdinalIgnoreCase),
            branchMembers.Select(member => member.Label).ToList(),
            branchMembers,
            new ScopeCoverageSeed(
                branchKey,
                branchLabel,
                branchMembers.Count == 1 ? $"System scope." : $"Landscape branch scope covering {branchMembers.Count} systems.",
                "System",
                isSingleMemberBranch ? singleMember.ScopeEntityType : null,
                isSingleMemberBranch ? singleMember.ScopeEntityId : null,
                isSingleMemberBranch ? singleMember.ScopeEntityName : branchLabel));
    }

    /// <summary>
    /// A branch qualifies if it holds the assignment's key, or a label equal to the assignment
    /// label after trimming and lowercasing. The branch with the fewest members wins, and ties go
    /// to the alphabetically first label. Example: label " Billing " matches {Billing} and
    /// {Billing, API}, and the one-member branch is returned. Returns null when nothing matches.
    /// </summary>
    private static LandscapeBranchCoverage? ResolveBestLandscapeBranch(
        ScopeCoverageSeed assignment,
        IReadOnlyList<LandscapeBranchCoverage> landscapeBranches)
    {
        if (landscapeBranches.Count == 0)
        {
            return null;
        }

        var candidateKey = assignment.Key;
        var normalizedLabel = NormalizeScopeToken(assignment.Label);

        return landscapeBranches
            .Where(branch =>
                branch.MemberKeys.Contains(candidateKey) ||
                branch.MemberLabels.Any(label => NormalizeScopeToken(label) == normalizedLabel))
            .OrderBy(branch => branch.MemberKeys.Count)
            .ThenBy(branch => branch.RowSeed.Label, StringComparer.OrdinalIgnoreCase)
            .Cast<LandscapeBranchCoverage?>()
            .FirstOrDefault();
    }

    private static List<LandscapeScopeMember> DiscoverLandscapeSystems(C4DiagramModel landscapeDiagram)
    {
        // Keyed case-insensitively, so a later entry with the same key replaces an earlier one.
        // Boundaries run after nodes, so a boundary wins over a node for the same key.
        var systemsByKey = new Dictionary<string, LandscapeScopeMember>(StringComparer.OrdinalIgnoreCase);

        foreach (var node in landscapeDiagram.Nodes ?? [])
        {
            // Only System nodes linked to a repository entity count; unlinked nodes are ignored
            // here.
            if (node.RepositoryEntityType != Model.Config.Types.C4NodeEntityType.System || !node.RepositoryEntityId.HasValue)
            {
                continue;
            }

            if (IsExternalLandscapeSystemNode(node.C4ElementKind))
            {
                continue;
            }

            // The label falls back from entity name to display name to alias. NormalizeScopeName
            // also receives an id-based fallback name.
            var label = node.EntityName ?? node.DisplayName ?? node.Alias;
            var normalizedLabel = NormalizeScopeName(label, $"System {node.RepositoryEntityId!.Value}");
            var systemKey = BuildSystemScopeKey(normalizedLabel, node.RepositoryEntityId);

            systemsByKey[systemKey] = new LandscapeScopeMember(
                systemKey,
                normalizedLabel,
                1,
                node.RepositoryEntityId.Value,
                normalizedLabel);
        }

        foreach (var boundary in landscapeDiagram.Boundaries ?? [])
        {
            // A boundary linked to a System entity is recorded just like a node, and continue
            // keeps it out of the unlinked-boundary path below.
            if (boundary.RepositoryEntityType == (int)Model.Config.Types.C4NodeEntityType.System && boundary.RepositoryEntityId.HasValue)
            {
                var linkedSystemLabel = NormalizeScopeName(boundary.DisplayName, $"System {boundary.RepositoryEntityId.Value}");
                var linkedSystemKey = BuildSystemScopeKey(linkedSystemLabel, boundary.RepositoryEntityId);

                systemsByKey[linkedSystemKey] = new LandscapeScopeMember(
                    linkedSystemKey,
                    linkedSystemLabel,
                    1,
                    boundary.RepositoryEntityId.Value,
                    linkedSystemLabel);
                continue;
            }

            // Unlinked boundaries count only with BoundaryType 2 and a non-blank name.
            if (boundary.BoundaryType != 2 ||
                string.IsNullOrWhiteSpace(boundary.DisplayName))
            {
                continue;
            }

            var systemLabel = boundary.DisplayName.Trim();
            // There is no entity id, so the key is built from the trimmed label alone and the
            // member's entity fields stay null.
            var systemEntityId = default(int?);
            var systemKey = BuildSystemScopeKey(systemLabel, systemEntityId);

            systemsByKey[systemKey] = new LandscapeScopeMember(
                systemKey,
                systemLabel,
                null,
                null,
                systemLabel);
        }

        return systemsByKey.Values.ToList();
    }

    /// <summary>
    /// These element kinds are left out of landscape systems even when they are linked to a System
    /// entity.
    /// </summary>
    private static bool IsExternalLandscapeSystemNode(Model.Config.Types.C4ElementKind kind)
    {
        return kind is Model.Config.Types.C4ElementKind.ExternalSystem or
                          Model.Config.Types.C4ElementKind.LedgerDatabase or
                          Model.Config.Types.C4ElementKind.ExternalDatabase;
    }

    private static IEnumerable<string> DiscoverLandscapeSystemScopeKeys(C4DiagramModel landscapeDiagram)
    {
        return DiscoverLandscapeSystems(landscapeDiagram)
            .Select(member => member.Key)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Comparison form for labels: whitespace trimmed and culture-invariant lowercase.
    /// </summary>
    private static string NormalizeScopeToken(string candidate)
    {
        return candidate.Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Appends a reference copied from the diagram and resyncs DiagramCount to the list length. It
    /// then bumps exactly one state counter, and any state other than Active or Draft is counted as
    /// archived.
    /// </summary>
    private static void AddDiagramToCoverageCell(
        Model.Config.C4DiagramSetScopeCoverageCell cell,
        C4DiagramModel diagram)
    {
        var diagramRef = new Model.Config.C4DiagramSetScopeCoverageDiagramRef
        {
            C4DiagramId = diagram.C4DiagramId,
            DiagramName = diagram.Name,
            Description = diagram.Description,
            DiagramType = (int)diagram.DiagramType,
            DiagramState = diagram.DiagramState,
            DiagramMode = diagram.DiagramMode,
            ScopeEntityType = diagram.ScopeEntityType,
            ScopeEntityId = diagram.ScopeEntityId,
            ScopeEntityName = diagram.ScopeEntityName,
            Created = diagram.Created,
            Changed = diagram.Changed
        };

        cell.Diagrams.Add(diagramRef);
        cell.DiagramCount = cell.Diagrams.Count;

        switch (diagram.DiagramState)
        {
            case Model.Config.Types.C4DiagramState.Active:
                cell.ActiveCount++;
                break;
            case Model.Config.Types.C4DiagramState.Draft:
                cell.DraftCount++;
                break;
            default:
                cell.ArchivedCount++;
                break;
        }
    }

    /// <summary>
    /// Fetches every diagram and filters by set id in memory. An empty set returns without further
    /// calls.
    /// </summary>
    private async Task<List<Model.Config.C4DiagramModel>> LoadSetDiagramsAsync(int setId)
    {
        var allDiagrams = await _diagramService.GetAllAsync();
        var setDiagrams = allDiagrams
            .Where(d => d.C4DiagramSetId == setId)
            .ToList();

        if (setDiagrams.Count == 0)
        {
            return [];
        }

        // Refetches each diagram by id concurrently and falls back to the summary copy when the
        // lookup returns null. Task.WhenAll keeps results in the same order as setDiagrams.
        var hydratedDiagrams = await Task.WhenAll(
            setDiagrams.Select(async diagram => await _diagramService.GetByIdAsync(diagram.C4DiagramId) ?? diagram));

        return hydratedDiagrams.ToList();
    }

    /// <summary>
    /// With no store configured this returns an already completed empty list, so the store-reading
    /// method is only reached when the store exists.
    /// </summary>
    private Task<List<SuppressionRecord>> LoadSuppressionsAsync(int setId)
    {
        if (_suppressionStore == null)
        {
            return Task.FromResult(new List<SuppressionRecord>());
        }

        return LoadSuppressionsFromStoreAsync(setId);
    }

    /// <summary>
    /// One clock reading drops suppressions already expired at load. The enum type is stored as its
    /// name and parsed back in MapSuppressions.
    /// </summary>
    private async Task<List<SuppressionRecord>> LoadSuppressionsFromStoreAsync(int setId)
    {
        var suppressions = await _suppressionStore.GetBySetIdAsync(setId);
        var nowUtc = DateTime.UtcNow;
        return suppressions
            .Where(s => IsSuppressionActive(s, nowUtc))
            .Select(s => new SuppressionRecord(
                setId,
                s.C4DiagramId,
                s.RepositoryEntityType,
                s.RepositoryEntityId,
                s.RuleId,
                s.SuppressionType.ToString(),
                s.ExpiresUtc,
                s.Reason,
                s.CreatedBy,
                s.Created,
                s.ChangedBy,
                s.Changed))
            .ToList();
    }

    /// <summary>
    /// Keeps records that target this diagram or the whole set (null diagram id) and are still
    /// unexpired at a fresh clock reading. Unparsable type names become Dismiss, and null CreatedBy
    /// or ChangedBy become empty strings.
    /// </summary>
    private static List<Model.Config.C4DiagramAssistanceSuppression> MapSuppressions(
        List<SuppressionRecord> records,
        int diagramId)
    {
        var nowUtc = DateTime.UtcNow;
        return records
            .Where(r => (r.C4DiagramId == diagramId || r.C4DiagramId is null) &&
                   (r.ExpiresUtc is null || r.ExpiresUtc > nowUtc))
            .Select(r => new Model.Config.C4DiagramAssistanceSuppression
            {
                C4DiagramId = r.C4DiagramId,
                RepositoryEntityType = r.RepositoryEntityType,
                RepositoryEntityId = r.RepositoryEntityId,
                RuleId = r.RuleId,
                SuppressionType = Enum.TryParse<Model.Config.Types.C4DiagramAssistanceSuppressionType>(r.SuppressionTypeName, out var parsedType)
                    ? parsedType
                    : Model.Config.Types.C4DiagramAssistanceSuppressionType.Dismiss,
                Reason = r.Reason,
                CreatedBy = r.CreatedBy ?? string.Empty,
                Created = r.Created,
                ChangedBy = r.ChangedBy ?? string.Empty,
                Changed = r.Changed,
                ExpiresUtc = r.ExpiresUtc
            })
            .ToList();
    }

    /// <summary>
    /// A null entity type or id on a suppression acts as a wildcard; a suppression matches when the
    /// rule id is equal and each non-null field equals the suggestion's. The highest priority wins,
    /// and ties go to the newest Created. Example: a Dismiss with an expiry (2) and an
    /// IgnoreInScope (3) both match, so IgnoreInScope is chosen.
    /// </summary>
    private static Model.Config.C4DiagramAssistanceSuppression? FindMatchingSuppression(
        IEnumerable<Model.Config.C4DiagramAssistanceSuppression> suppressions,
        RankedSuggestion ranked)
    {
        return suppressions
            .Where(s =>
                s.RuleId == ranked.Suggestion.RuleId &&
                (s.RepositoryEntityType is null || s.RepositoryEntityType == ranked.EntityType) &&
                (s.RepositoryEntityId is null || s.RepositoryEntityId == ranked.EntityId))
            .OrderByDescending(GetSuppressionPriority)
            .ThenByDescending(s => s.Created)
            .FirstOrDefault();
    }

    /// <summary>
    /// Ranking: ReplaceWith 4, IgnoreInScope 3, any other type with an expiry 2, any other
    /// permanent type 1.
    /// </summary>
    private static int GetSuppressionPriority(Model.Config.C4DiagramAssistanceSuppression suppression)
    {
        if (suppression.SuppressionType == Model.Config.Types.C4DiagramAssistanceSuppressionType.ReplaceWith)
        {
            return 4;
        }

        if (suppression.SuppressionType == Model.Config.Types.C4DiagramAssistanceSuppressionType.IgnoreInScope)
        {
            return 3;
        }

        if (suppression.ExpiresUtc is not null)
        {
            return 2;
        }

        return 1;
    }

    private static bool IsSuppressionActive(Model.Config.C4DiagramAssistanceSuppression suppression, DateTime nowUtc)
    {
        // A null expiry never lapses; an expiry exactly equal to now already counts as expired.
        return suppression.ExpiresUtc is null || suppression.ExpiresUtc > nowUtc;
    }

    /// <summary>
    /// Checks run in order: same diagram, same scope, then either diagram containing the other's
    /// scope entity as a node.
    /// </summary>
    private static bool IsRelevantDiagram(C4DiagramModel source, C4DiagramModel candidate)
    {
        if (source.C4DiagramId == candidate.C4DiagramId)
        {
            return true;
        }

        if (HasSameScope(source, candidate))
        {
            return true;
        }

        if (candidate.ScopeEntityType is not null && candidate.ScopeEntityId is not null &&
            DiagramContainsScopeEntity(source, candidate.ScopeEntityType.Value, candidate.ScopeEntityId.Value))
        {
            return true;
        }

        if (source.ScopeEntityType is not null && source.ScopeEntityId is not null &&
            DiagramContainsScopeEntity(candidate, source.ScopeEntityType.Value, source.ScopeEntityId.Value))
        {
            return true;
        }

        // Fallback only for an unscoped source. Either the candidate is also unscoped and of the
        // same diagram type, or the source is Landscape or Context and the candidate is scoped to
        // a System. Example: an unscoped Landscape and a Container scoped to System 7 are related.
        return (source.ScopeEntityType is null && source.ScopeEntityId is null) &&
               ((candidate.ScopeEntityType is null && candidate.ScopeEntityId is null && source.DiagramType == candidate.DiagramType) ||
                ((source.DiagramType == Model.Config.Types.C4DiagramType.Landscape ||
                  source.DiagramType == Model.Config.Types.C4DiagramType.Context) &&
                 candidate.ScopeEntityType == (int)Model.Config.Types.C4NodeEntityType.System &&
                 candidate.ScopeEntityId is not null));
    }

    private static bool HasSameScope(C4DiagramModel left, C4DiagramModel right)
    {
        // Both sides need type and id, so two unscoped diagrams never share a scope here.
        return left.ScopeEntityType is not null && left.ScopeEntityId is not null &&
               right.ScopeEntityType is not null && right.ScopeEntityId is not null &&
               left.ScopeEntityType == right.ScopeEntityType &&
               left.ScopeEntityId == right.ScopeEntityId;
    }

    private static bool DiagramContainsScopeEntity(C4DiagramModel diagram, int scopeEntityType, int scopeEntityId)
    {
        var entityType = GetEntityTypeFromScopeEntityType(scopeEntityType);
        // Scope types that map to Unknown can never match, so the method returns false without
        // scanning nodes.
        if (entityType == Model.Config.Types.C4NodeEntityType.Unknown)
        {
            return false;
        }

        // Only nodes are searched; boundaries and the diagram's own scope are not.
        return diagram.Nodes.Any(n => n.RepositoryEntityType == entityType && n.RepositoryEntityId == scopeEntityId);
    }

    private static bool DiagramContainsEntity(
        C4DiagramModel diagram,
        Model.Config.Types.C4NodeEntityType entityType,
        int entityId)
    {
        var hasNodeMatch = diagram.Nodes.Any(n => n.RepositoryEntityType == entityType && n.RepositoryEntityId == entityId);
        if (hasNodeMatch)
        {
            return true;
        }

        // When no node matches, the diagram's own scope entity, if it resolves, can still match.
        return TryGetScopeEntityKey(diagram, out var scopeKey) &&
               scopeKey.EntityType == entityType &&
               scopeKey.EntityId == entityId;
    }

    private static bool IsRelevantEntityTypeForDiagram(C4DiagramModel diagram, Model.Config.Types.C4NodeEntityType entityType)
    {
        // Landscape and Context accept only Systems. Component accepts Services only when
        // HasRequiredScope reports no Service scope. Container, Dynamic and Deployment accept
        // Systems or Services, and any other type accepts every known entity type.
        return diagram.DiagramType switch
        {
            Model.Config.Types.C4DiagramType.Landscape or
            Model.Config.Types.C4DiagramType.Context => entityType == Model.Config.Types.C4NodeEntityType.System,
            Model.Config.Types.C4DiagramType.Component => !HasRequiredScope(diagram, (int)Model.Config.Types.C4NodeEntityType.Service) &&
                                                            entityType == Model.Config.Types.C4NodeEntityType.Service,
            Model.Config.Types.C4DiagramType.Container or
            Model.Config.Types.C4DiagramType.Dynamic or
            Model.Config.Types.C4DiagramType.Deployment => entityType is Model.Config.Types.C4NodeEntityType.System or Model.Config.Types.C4NodeEntityType.Service,
            _ => entityType != Model.Config.Types.C4NodeEntityType.Unknown
        };
    }

    private static bool TryGetRequiredScopeEntityType(Model.Config.Types.C4DiagramType diagramType, out int requiredScopeEntityType)
    {
        // Container diagrams require a System scope and Component diagrams a Service scope. Every
        // other type has no requirement and reports false with the out value set to 0.
        switch (diagramType)
        {
            case Model.Config.Types.C4DiagramType.Container:
                requiredScopeEntityType = (int)Model.Config.Types.C4NodeEntityType.System;
                return true;
            case Model.Config.Types.C4DiagramType.Component:
                requiredScopeEntityType = (int)Model.Config.Types.C4NodeEntityType.Service;
                return true;
            default:
                requiredScopeEntityType = 0;
                return false;
        }
    }
}
