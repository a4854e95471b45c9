/*
 * Helper logic of the diagram assistance service for a set of C4 diagrams. It collects the
 * internal systems drawn on a landscape diagram as scope members, matches a system to the
 * narrowest landscape branch that lists it, and tallies diagrams into coverage cells by state. It
 * loads set diagrams and active suppressions, then filters the suppressions per diagram and picks
 * the strongest one that hides a ranked suggestion. Separate predicates decide which addition rule
 * fits a diagram type, which nodes still lack a repository binding, and which diagrams and entity
 * types relate to each other.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
{
    private static LandscapeBranchCoverage? ResolveBestLandscapeBranch(
        ScopeCoverageSeed assignment,
        IReadOnlyList<LandscapeBranchCoverage> landscapeBranches)
    {
        // Prefer the most specific LC whose MemberKeys contain this system
        if (landscapeBranches.Count == 0) return null;
        var candidateKey = assignment.Key;
        var normalizedLabel = NormalizeScopeToken(assignment.Label);
        return landscapeBranches
            .Where(branch => branch.MemberKeys.Contains(candidateKey)
                || branch.MemberLabels.Any(label => NormalizeScopeToken(label) == normalizedLabel))
            .OrderBy(branch => branch.MemberKeys.Count)
            .ThenBy(branch => branch.RowSeed.Label, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
    }

    private static List<LandscapeScopeMember> DiscoverLandscapeSystems(C4DiagramModel landscapeDiagram)
    {
        // Keys compare ignoring case, so a later node or boundary with the same key replaces the
        // earlier entry. Boundaries are read after nodes, so a boundary wins any collision.
        var systemsByKey = new Dictionary<string, LandscapeScopeMember>(StringComparer.OrdinalIgnoreCase);

        foreach (var node in landscapeDiagram.Nodes ?? new List<C4DiagramNodeModel>())
        {
            // Only internal systems that have a repository id are collected; unbound nodes and the
            // three external element kinds are skipped.
            if (node.RepositoryEntityType != C4NodeEntityType.System || !node.RepositoryEntityId.HasValue ||
                IsExternalLandscapeSystemNode(node.C4ElementKind))
            {
                continue;
            }

            // The name falls back from entity name to display name to alias, and "System {id}" is
            // passed as the last fallback.
            var normalizedDisplayName = NormalizeScopeName(node.EntityName ?? node.DisplayName ?? node.Alias, $"System {node.RepositoryEntityId}");
            var systemKey = BuildSystemScopeKey(normalizedDisplayName, node.RepositoryEntityId);
            systemsByKey[systemKey] = new LandscapeScopeMember(systemKey, normalizedDisplayName, (int)C4NodeEntityType.System, node.RepositoryEntityId.Value, normalizedDisplayName);
        }

        foreach (var boundary in landscapeDiagram.Boundaries ?? new List<C4DiagramBoundaryModel>())
        {
            // System boundary bound to a repository system
            if (boundary.RepositoryEntityType == (int)C4NodeEntityType.System && boundary.RepositoryEntityId.HasValue)
            {
                var displayName = boundary.DisplayName;
                var label = NormalizeScopeName(displayName, $"System {boundary.RepositoryEntityId}");
                var boundaryKey = BuildSystemScopeKey(label, boundary.RepositoryEntityId);
                systemsByKey[boundaryKey] = new LandscapeScopeMember(boundaryKey, label, (int)C4NodeEntityType.System, boundary.RepositoryEntityId.Value, label);
                continue;
            }

            // System boundary without repository binding = boundary-based system box
            if (boundary.BoundaryType == 2 && !string.IsNullOrWhiteSpace(boundary.DisplayName))
            {
                var label = boundary.DisplayName.Trim();
                var boundaryKey = BuildSystemScopeKey(label, null);
                systemsByKey[boundaryKey] = new LandscapeScopeMember(boundaryKey, label, null, null, label);
            }
        }

        return systemsByKey.Values.ToList();
    }

    private static bool IsExternalLandscapeSystemNode(C4ElementKind kind) => kind is C4ElementKind.ExternalSystem or C4ElementKind.External or C4ElementKind.ExternalSoftwareSystem;

    private static IEnumerable<string> DiscoverLandscapeSystemScopeKeys(C4DiagramModel landscapeDiagram)
    {
        // Keys come straight from the discovery dictionary, so each key appears once ignoring
        // case.
        return DiscoverLandscapeSystems(landscapeDiagram)
            .Select(member => member.Key)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    private static string NormalizeScopeToken(string candidate) => candidate.Trim().ToLowerInvariant();

    private static void AddDiagramToCoverageCell(C4DiagramSetScopeCoverageCell cell, C4DiagramModel diagram)
    {
        var diagramReference = new C4DiagramSetScopeCoverageDiagramRef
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
            SubjectEntityType = diagram.SubjectEntityType,
            SubjectEntityId = diagram.SubjectEntityId,
            SubjectEntityName = diagram.SubjectEntityName,
            Created = diagram.Created,
            Changed = diagram.Changed
        };

        cell.Diagrams.Add(diagramReference);
        // The count is taken from the list, not incremented, so it always matches the number of
        // references held.
        cell.DiagramCount = cell.Diagrams.Count;

        switch (diagram.DiagramState)
        {
            case C4DiagramState.Active:
                cell.ActiveCount++;
                break;
            case C4DiagramState.Draft:
                cell.DraftCount++;
                break;
            // Every state other than Active or Draft is counted as archived, so the three counters
            // add up to the number of diagrams added here.
            default:
                cell.ArchivedCount++;
                break;
        }
    }

    private async Task<List<C4DiagramModel>> LoadSetDiagramsAsync(int setId)
    {
        // The full list is filtered to the set first, then each diagram is fetched again by id in
        // parallel. When that lookup returns null, the listed copy is used instead. Task.WhenAll
        // keeps the input order.
        var diagrams = (await _diagramService.GetAllAsync())
            .Where(d => d.C4DiagramSetId == setId)
            .ToList();

        if (diagrams.Count == 0)
        {
            return new List<C4DiagramModel>();
        }

        return (await Task.WhenAll(diagrams.Select(async diagram => await _diagramService.GetByIdAsync(diagram.C4DiagramId) ?? diagram)))
            .ToList();
    }

    private Task<List<SuppressionRecord>> LoadSuppressionsAsync(int setId)
    {
        // Without a store, the result is an empty list and no suppression applies.
        if (_suppressionStore == null)
            return Task.FromResult(new List<SuppressionRecord>());

        return LoadSuppressionsFromStoreAsync(setId);
    }

    private async Task<List<SuppressionRecord>> LoadSuppressionsFromStoreAsync(int setId)
    {
        var suppressions = await _suppressionStore.GetBySetIdAsync(setId);
        // A single timestamp is taken so every record is judged against the same instant. The
        // suppression type is kept as its name string, and MapSuppressions parses it back.
        var nowUtc = DateTime.UtcNow;

        return suppressions.Where(s => IsSuppressionActive(s, nowUtc))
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

    private static List<C4DiagramAssistanceSuppression> MapSuppressions(
        List<SuppressionRecord> records, int diagramId)
    {
        // Expiry is checked again with a fresh clock because records may have been loaded earlier.
        // A record with no diagram id applies across the whole set, while one with a diagram id
        // applies only to that diagram.
        var nowUtc = DateTime.UtcNow;
        return records
            .Where(r =>
                (r.C4DiagramId == null || r.C4DiagramId == diagramId) &&
                (r.ExpiresUtc == null || r.ExpiresUtc > nowUtc))
            .Select(r => new C4DiagramAssistanceSuppression
            {
                C4DiagramId = r.C4DiagramId,
                RepositoryEntityType = r.RepositoryEntityType,
                RepositoryEntityId = r.RepositoryEntityId,
                RuleId = r.RuleId,
                SuppressionType = Enum.TryParse<C4DiagramAssistanceSuppressionType>(r.SuppressionTypeName, out var t)
                    ? t : C4DiagramAssistanceSuppressionType.Dismiss,
                Reason = r.Reason,
                CreatedBy = r.CreatedBy ?? string.Empty,
                Created = r.Created,
                ChangedBy = r.ChangedBy ?? string.Empty,
                Changed = r.Changed,
                ExpiresUtc = r.ExpiresUtc
            }).ToList();
    }

    internal static string AdditionRuleFor(C4DiagramType diagramType, C4NodeEntityType entityType)
    {
        // The when clause guards both diagram types in each arm. Pairs not listed return null,
        // meaning no addition rule applies.
        return diagramType switch
        {
            C4DiagramType.Component or C4DiagramType.Container when entityType == C4NodeEntityType.Microservice
                => "C4-ADD-001",
            C4DiagramType.Landscape or C4DiagramType.SystemContext when entityType == C4NodeEntityType.System
                => "C4-ADD-004",
            _ => null
        };
    }

    internal static bool IsUnboundBindableNode(C4DiagramType diagramType, C4DiagramNodeModel node)
    {
        // Nodes of the System or SystemDbContext kinds count as bound even without a repository
        // binding, so they are never reported as unbound.
        var missingBinding = node.RepositoryEntityType == C4NodeEntityType.None || !node.RepositoryEntityId.HasValue;
        if (missingBinding)
        {
            var isTextualSystemKind = node.C4ElementKind is C4ElementKind.System or C4ElementKind.SystemDbContext;
            missingBinding = !isTextualSystemKind;
        }

        // A node qualifies only when its kind is allowed on this diagram type and at least one
        // non-Custom binding can be hinted for it.
        return missingBinding
            && C4ModelRules.IsElementKindAllowed(diagramType, node.C4ElementKind)
            && HintedBindings(diagramType, node.C4ElementKind).Count > 0;
    }

    private static List<string> HintedBindings(C4DiagramType diagramType, C4ElementKind kind)
    {
        // Custom is excluded so hints only name concrete repository entity types.
        return C4ModelRules.AllowedNodeBindings(diagramType, kind)
            .Where(binding => binding != C4NodeEntityType.Custom)
            .Select(C4ModelRules.EntityTypeName)
            .ToList();
    }

    private static bool SuppressionRuleCovers(string suppressionRuleId, string suggestionRuleId)
    {
        if (suppressionRuleId == suggestionRuleId) return true;
        // A C4-COV-003 suppression also hides both addition suggestions, C4-ADD-001 and
        // C4-ADD-004.
        if (suppressionRuleId == "C4-COV-003" && suggestionRuleId is "C4-ADD-001" or "C4-ADD-004") return true;
        return false;
    }

    private static C4DiagramAssistanceSuppression FindMatchingSuppression(
        IEnumerable<C4DiagramAssistanceSuppression> suppressions,
        RankedSuggestion ranked)
    {
        // A null entity type or id on a suppression acts as a wildcard. Among matches, the highest
        // priority wins, then the newest creation time. The result is null when nothing matches.
        return suppressions
            .Where(s => SuppressionRuleCovers(s.RuleId, ranked.Suggestion.RuleId) &&
                        (s.RepositoryEntityType == null || s.RepositoryEntityType == ranked.EntityType) &&
                        (s.RepositoryEntityId == null || s.RepositoryEntityId == ranked.EntityId))
            .OrderByDescending(GetSuppressionPriority)
            .ThenByDescending(s => s.Created)
            .FirstOrDefault();
    }

    private static int GetSuppressionPriority(C4DiagramAssistanceSuppression suppression)
    {
        // Priority order is DontAskAgain (4), YouAreHere (3), any other type with an expiry (2),
        // and the rest (1).
        if (suppression.SuppressionType == C4DiagramAssistanceSuppressionType.DontAskAgain)
        {
            return 4;
        }

        if (suppression.SuppressionType == C4DiagramAssistanceSuppressionType.YouAreHere)
        {
            return 3;
        }

        if (suppression.ExpiresUtc.HasValue)
        {
            return 2;
        }

        return 1;
    }

    private static bool IsSuppressionActive(C4DiagramAssistanceSuppression suppression, DateTime nowUtc)
    {
        // A suppression with no expiry stays active until it is removed. One whose expiry equals
        // the current time is already inactive.
        return suppression.ExpiresUtc == null || suppression.ExpiresUtc > nowUtc;
    }

    private static bool IsRelevantDiagram(C4DiagramModel source, C4DiagramModel candidate)
    {
        // The checks run from cheapest to broadest, and the first one that passes decides the
        // result.
        if (source.C4DiagramId == candidate.C4DiagramId) return true;

        if (HasSameScope(source, candidate))
        {
            return true;
        }

        // Two diagrams relate when either one draws the scope entity of the other as a node.
        if (candidate.ScopeEntityType != null && candidate.ScopeEntityId != null &&
            DiagramContainsScopeEntity(source, candidate.ScopeEntityType.Value, candidate.ScopeEntityId.Value))
        {
            return true;
        }

        if (source.ScopeEntityType != null && source.ScopeEntityId != null &&
            DiagramContainsScopeEntity(candidate, source.ScopeEntityType.Value, source.ScopeEntityId.Value))
        {
            return true;
        }

        if (source.ScopeEntityType == null && source.ScopeEntityId == null)
        {
            // For an unscoped source, another unscoped diagram of the same type is relevant. For
            // an unscoped landscape or system context, any diagram scoped to a specific system is
            // relevant; for example, a candidate scoped to System id 7 qualifies.
            var sameTypeAndUnscoped = candidate.ScopeEntityType == null && candidate.ScopeEntityId == null && source.DiagramType == candidate.DiagramType;
            var relatedScopeType = source.DiagramType is C4DiagramType.Landscape or C4DiagramType.SystemContext && candidate.ScopeEntityType == (int)C4NodeEntityType.System && candidate.ScopeEntityId != null;

            if (sameTypeAndUnscoped || relatedScopeType)
            {
                return true;
            }
        }

        return false;
    }

    private static bool HasSameScope(C4DiagramModel left, C4DiagramModel right)
    {
        // Both sides need a scope type and id, so two unscoped diagrams never share a scope here.
        return left.ScopeEntityType != null &&
               left.ScopeEntityId != null &&
               right.ScopeEntityType != null &&
               right.ScopeEntityId != null &&
               left.ScopeEntityType == right.ScopeEntityType &&
               left.ScopeEntityId == right.ScopeEntityId;
    }

    private static bool DiagramContainsScopeEntity(C4DiagramModel diagram, int scopeEntityType, int scopeEntityId)
    {
        // Scope types that map to None cannot match any node, so the result is false.
        var nodeEntityType = GetEntityTypeFromScopeEntityType(scopeEntityType);
        if (nodeEntityType == C4NodeEntityType.None)
        {
            return false;
        }

        return diagram.Nodes.Any(n =>
            n.RepositoryEntityType == nodeEntityType &&
            n.RepositoryEntityId == scopeEntityId);
    }

    private static bool DiagramContainsEntity(C4DiagramModel diagram, C4NodeEntityType entityType, int entityId)
    {
        if (diagram.Nodes.Any(n => n.RepositoryEntityType == entityType && n.RepositoryEntityId == entityId))
        {
            return true;
        }

        // Besides its nodes, a diagram also contains the entity it is scoped to, as reported by
        // TryGetScopeEntityKey.
        return TryGetScopeEntityKey(diagram, out var scope) &&
               scope.EntityType == entityType &&
               scope.EntityId == entityId;
    }

    private static bool IsRelevantEntityTypeForDiagram(C4DiagramModel diagram, C4NodeEntityType entityType)
    {
        // A container diagram scoped to a microservice gets no microservice suggestions. Diagram
        // types not listed accept any entity type except None.
        return diagram.DiagramType switch
        {
            C4DiagramType.Landscape or C4DiagramType.SystemContext => entityType == C4NodeEntityType.System,
            C4DiagramType.Container => entityType == C4NodeEntityType.Microservice && diagram.ScopeEntityType != (int)C4NodeEntityType.Microservice,
            C4DiagramType.Component or C4DiagramType.Exchange or C4DiagramType.Flow => entityType is C4NodeEntityType.System or C4NodeEntityType.Microservice,
            _ => entityType != C4NodeEntityType.None
        };
    }
}
