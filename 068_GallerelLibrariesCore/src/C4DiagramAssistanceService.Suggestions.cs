/*
 * Builds a ranked list of assistance suggestions for one C4 diagram by comparing it with the other
 * diagrams in its set. ComputeSuggestions works in a single pass. It first records which
 * repository entities the diagram already holds. It then adds high-risk entries for a scope error
 * or a missing boundary, and entries for entities and connectors that appear in other diagrams but
 * not here. It also adds entries for nodes bound to no repository entity, and one entry when
 * several nodes sit outside any boundary. Each entry carries a group and sort keys; matching
 * dismissals are attached, dismissed entries are dropped unless requested, and the rest are sorted
 * into a stable order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Computes C4 diagram assistance suggestions by comparing the current diagram
    /// against other diagrams in the same diagram set.
    /// </summary>
    public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
    {
        #region Methods

        /// <summary>
        /// Computes diagram assistance suggestions from the given diagram and the other diagrams in the set.
        /// </summary>
        public static List<C4DiagramAssistanceSuggestion> ComputeSuggestions(
            C4DiagramModel diagram,
            List<C4DiagramModel> setDiagrams,
            List<SuppressionRecord> suppressions,
            bool includeDismissed)
        {
            // Each entry is wrapped with its ranking group and sort keys, so the final ordering
            // can be applied once, after suppression filtering.
            List<RankedSuggestion> suggestions = new();
            // Excludes the diagram itself by id, so it never counts as evidence for its own
            // missing elements, even if the caller's set contains it.
            List<C4DiagramModel> otherDiagrams = setDiagrams.Where(d => d.C4DiagramId != diagram.C4DiagramId).ToList();
            // Keeps only candidates whose entity type has no addition rule for this diagram's type
            // (AdditionRuleFor returns null). The list feeds the missing-entity loop; the service
            // and system loops below read every candidate of the other diagrams.
            List<SuggestionEntityCandidate> candidates = otherDiagrams.SelectMany(d => GetEntityCandidates(d))
                .Where(c => AdditionRuleFor(diagram.DiagramType, c.EntityType) == null)
                .ToList();

            // Holds the repository identity of every bound node. A node with no entity id, or with
            // entity type None, is left out, so it can never make a candidate count as present.
            HashSet<(C4NodeEntityType EntityType, int EntityId)> diagramEntityKeys = new(
                diagram.Nodes
                    .Where(n => n.RepositoryEntityId.HasValue && n.RepositoryEntityType != C4NodeEntityType.None)
                    .Select(n => (n.RepositoryEntityType, n.RepositoryEntityId!.Value)));

            // The diagram's scope entity counts as present even when no node shows it. Because of
            // this, the scope is never suggested as a missing element of its own diagram.
            if (TryGetScopeEntityKey(diagram, out ScopeEntityKey scopeEntityKey))
            {
                diagramEntityKeys.Add((scopeEntityKey.EntityType, scopeEntityKey.EntityId));
            }

            // Diagrams without a type are skipped. For any other type, a non-null scope error from
            // C4ModelRules gives a high-risk entry in group -1, which sorts ahead of every other
            // group.
            if (diagram.DiagramType != C4DiagramType.None &&
                C4ModelRules.GetScopeError(diagram.DiagramType, diagram.ScopeEntityType, diagram.ScopeEntityId, true) != null)
            {
                // The type-specific label is used in both the title and the description, and also
                // as the affected entity name.
                string scopeLabel = C4ModelRules.ScopeLabel(diagram.DiagramType);

                suggestions.Add(new RankedSuggestion(
                    group: -1,
                    suggestion: new C4DiagramAssistanceSuggestion
                    {
                        RuleId = "C4-COV-005",
                        RiskLevel = C4DiagramAssistanceRiskLevel.High,
                        Title = BuildMissingScopeTitle(diagram.DiagramType, scopeLabel),
                        Description = BuildMissingScopeDescription(diagram.DiagramType, scopeLabel),
                        EvidenceSource = C4DiagramAssistanceEvidenceSource.Model,
                        AffectedEntityType = (int)C4NodeEntityType.System,
                        AffectedEntityName = scopeLabel,
                    },
                    sortEntityType: (int)C4NodeEntityType.System,
                    sortEntityId: null,
                    suggestionKey: null));
            }

            // Only container and component diagrams need a boundary. Any other type, or a diagram
            // with at least one boundary, produces nothing here.
            if ((diagram.DiagramType == C4DiagramType.Container || diagram.DiagramType == C4DiagramType.Component) &&
                diagram.Boundaries.Count == 0)
            {
                suggestions.Add(new RankedSuggestion(
                    group: -1,
                    suggestion: new C4DiagramAssistanceSuggestion
                    {
                        RuleId = "C4-COV-006",
                        RiskLevel = C4DiagramAssistanceRiskLevel.High,
                        Title = BuildMissingRequiredBoundaryTitle(diagram.DiagramType),
                        Description = BuildMissingRequiredBoundaryDescription(diagram.DiagramType),
                        EvidenceSource = C4DiagramAssistanceEvidenceSource.Model,
                    },
                    sortEntityType: null,
                    sortEntityId: null,
                    suggestionKey: null));
            }

            // Candidates already on the diagram are dropped. The rest are de-duplicated on (type,
            // id), and the first occurrence supplies the name. For example, a system with id 12
            // that appears in three other diagrams yields one suggestion, not three.
            foreach (SuggestionEntityCandidate unmapped in candidates
                .Where(c => !diagramEntityKeys.Contains((c.EntityType, c.EntityId)))
                .GroupBy(c => (c.EntityType, c.EntityId))
                .Select(group => group.First())
                .ToList())
            {
                // Lists every other diagram that holds the same (type, id), so the description can
                // point to all of them and not only the one the name came from.
                List<C4DiagramAssistanceDiagramReference> supportingDiagrams = BuildSupportingDiagramReferences(otherDiagrams.Where(d => d.C4DiagramId != diagram.C4DiagramId &&
                    GetEntityCandidates(d).Any(candidate => candidate.EntityType == unmapped.EntityType && candidate.EntityId == unmapped.EntityId)));

                // Group 0 places missing-entity entries after the scope and boundary errors but
                // before the service and system additions. A null suggestion key leaves
                // suppression matching to the entity fields.
                suggestions.Add(new RankedSuggestion(
                    group: 0,
                    suggestion: new C4DiagramAssistanceSuggestion
                    {
                        RuleId = "C4-COV-003",
                        RiskLevel = C4DiagramAssistanceRiskLevel.Medium,
                        Title = $"Add {unmapped.EntityType} '{unmapped.EntityName}'",
                        Description = BuildSupportingDiagramSentence(supportingDiagrams, $"{unmapped.EntityType} '{unmapped.EntityName}' exists in other diagrams in this set but is absent from this diagram."),
                        EvidenceSource = C4DiagramAssistanceEvidenceSource.Model,
                        AffectedEntityId = unmapped.EntityId,
                        AffectedEntityType = (int)unmapped.EntityType,
                        AffectedEntityName = unmapped.EntityName,
                        SupportingDiagrams = supportingDiagrams,
                    },
                    sortEntityType: (int)unmapped.EntityType,
                    sortEntityId: unmapped.EntityId,
                    suggestionKey: null));
            }

            // Runs only when this diagram type has an addition rule for services. Services already
            // present, including a service scope, are read from diagramEntityKeys.
            if (AdditionRuleFor(diagram.DiagramType, C4NodeEntityType.Service) != null)
            {
                HashSet<int> serviceNodesOnDiagram = new(
                    diagramEntityKeys.Where(k => k.EntityType == C4NodeEntityType.Service).Select(k => k.EntityId));

                // De-duplicates on entity id alone, because the type is fixed to Service. The
                // first candidate's name is kept.
                foreach (SuggestionEntityCandidate svc in otherDiagrams.SelectMany(d => GetEntityCandidates(d))
                    .Where(c => c.EntityType == C4NodeEntityType.Service && !serviceNodesOnDiagram.Contains(c.EntityId))
                    .GroupBy(c => c.EntityId)
                    .Select(group => group.First())
                    .ToList())
                {
                    // Supporting diagrams are the other diagrams whose candidates include this
                    // service id.
                    List<C4DiagramAssistanceDiagramReference> supportingDiagrams = BuildSupportingDiagramReferences(otherDiagrams.Where(d => d.C4DiagramId != diagram.C4DiagramId &&
                        GetEntityCandidates(d).Any(candidate => candidate.EntityType == C4NodeEntityType.Service && candidate.EntityId == svc.EntityId)));
                    // Group 1 with Low risk. The service id doubles as the secondary sort key, so
                    // services sort by id within their rule.
                    suggestions.Add(new RankedSuggestion(
                        group: 1,
                        suggestion: new C4DiagramAssistanceSuggestion
                        {
                            RuleId = "C4-ADD-001",
                            RiskLevel = C4DiagramAssistanceRiskLevel.Low,
                            Title = $"Add service '{svc.EntityName}'",
                            Description = BuildSupportingDiagramSentence(supportingDiagrams, $"Service '{svc.EntityName}' is used in other diagrams in this set but not on this one."),
                            EvidenceSource = C4DiagramAssistanceEvidenceSource.Model,
                            AffectedEntityId = svc.EntityId,
                            AffectedEntityType = (int)C4NodeEntityType.Service,
                            AffectedEntityName = svc.EntityName,
                            SupportingDiagrams = supportingDiagrams,
                        },
                        sortEntityType: (int)C4NodeEntityType.Service,
                        sortEntityId: svc.EntityId,
                        suggestionKey: null));
                }
            }

            // Same pattern as the service pass, for systems. It applies only when the diagram type
            // has a system addition rule.
            if (AdditionRuleFor(diagram.DiagramType, C4NodeEntityType.System) != null)
            {
                HashSet<int> systemNodesOnDiagram = new(
                    diagramEntityKeys.Where(k => k.EntityType == C4NodeEntityType.System).Select(k => k.EntityId));

                foreach (SuggestionEntityCandidate sys in otherDiagrams.SelectMany(d => GetEntityCandidates(d))
                    .Where(c => c.EntityType == C4NodeEntityType.System && !systemNodesOnDiagram.Contains(c.EntityId))
                    .GroupBy(c => c.EntityId)
                    .Select(group => group.First())
                    .ToList())
                {
                    // Collects every other diagram whose candidates include this system id, as
                    // evidence for the description.
                    List<C4DiagramAssistanceDiagramReference> supportingDiagrams = BuildSupportingDiagramReferences(otherDiagrams.Where(d => d.C4DiagramId != diagram.C4DiagramId &&
                        GetEntityCandidates(d).Any(candidate => candidate.EntityType == C4NodeEntityType.System && candidate.EntityId == sys.EntityId)));
                    suggestions.Add(new RankedSuggestion(
                        group: 1,
                        suggestion: new C4DiagramAssistanceSuggestion
                        {
                            RuleId = "C4-ADD-004",
                            RiskLevel = C4DiagramAssistanceRiskLevel.Low,
                            Title = $"Add system '{sys.EntityName}'",
                            Description = BuildSupportingDiagramSentence(supportingDiagrams, $"System '{sys.EntityName}' is used in other diagrams in this set but not on this context/landscape diagram."),
                            EvidenceSource = C4DiagramAssistanceEvidenceSource.Model,
                            AffectedEntityId = sys.EntityId,
                            AffectedEntityType = (int)C4NodeEntityType.System,
                            AffectedEntityName = sys.EntityName,
                            SupportingDiagrams = supportingDiagrams,
                        },
                        sortEntityType: (int)C4NodeEntityType.System,
                        sortEntityId: sys.EntityId,
                        suggestionKey: null));
                }
            }

            // Stores each existing connector as an unordered pair of local node ids, so direction
            // is ignored. For example, a connector 7→3 is stored as (3, 7) and also blocks a
            // suggestion for 3→7.
            HashSet<(int A, int B)> connectorPairs = new(
                diagram.Connectors.Select(c => (Math.Min(c.SourceC4DiagramNodeId, c.TargetC4DiagramNodeId), Math.Max(c.SourceC4DiagramNodeId, c.TargetC4DiagramNodeId))));

            // Maps a repository entity to a local node id. When the same entity is placed on
            // several nodes, the smallest node id is chosen, so every match resolves to one stable
            // node.
            Dictionary<(C4NodeEntityType EntityType, int EntityId), int> nodeIdsByEntity = diagram.Nodes
                .Where(n => n.RepositoryEntityId.HasValue && n.RepositoryEntityType != C4NodeEntityType.None)
                .GroupBy(n => (n.RepositoryEntityType, n.RepositoryEntityId!.Value))
                .ToDictionary(g => g.Key, g => g.Min(n => n.C4DiagramNodeId));

            // Compares against set diagrams of the same type. When this diagram has no type, every
            // diagram in the set is compared.
            foreach (C4DiagramModel otherDiagram in otherDiagrams.Where(d => d.DiagramType == diagram.DiagramType || diagram.DiagramType == C4DiagramType.None))
            {
                foreach (C4DiagramConnectorModel connector in otherDiagram.Connectors)
                {
                    C4DiagramNodeModel? sourceNode = otherDiagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == connector.SourceC4DiagramNodeId);
                    C4DiagramNodeModel? targetNode = otherDiagram.Nodes.FirstOrDefault(n => n.C4DiagramNodeId == connector.TargetC4DiagramNodeId);

                    // Skips connectors whose endpoint nodes cannot be found or are bound to no
                    // repository entity, because they cannot be matched by entity identity.
                    if (sourceNode == null || targetNode == null ||
                        sourceNode.RepositoryEntityType == C4NodeEntityType.None || sourceNode.RepositoryEntityId == null ||
                        targetNode.RepositoryEntityType == C4NodeEntityType.None || targetNode.RepositoryEntityId == null)
                    {
                        continue;
                    }

                    // Suggests a connector only when both endpoint entities already exist on this
                    // diagram. Missing elements are handled by the earlier rules.
                    if (!nodeIdsByEntity.TryGetValue((sourceNode.RepositoryEntityType, sourceNode.RepositoryEntityId.Value), out int localSourceId) ||
                        !nodeIdsByEntity.TryGetValue((targetNode.RepositoryEntityType, targetNode.RepositoryEntityId.Value), out int localTargetId))
                    {
                        continue;
                    }

                    (int low, int high) pair = (Math.Min(localSourceId, localTargetId), Math.Max(localSourceId, localTargetId));
                    // Skips the pair when this diagram already connects the two nodes in either
                    // direction.
                    if (connectorPairs.Contains(pair))
                    {
                        continue;
                    }

                    // Names fall back from display name to entity name to alias. Only null
                    // triggers the fallback, so an empty display name is kept as is.
                    string sourceName = sourceNode.DisplayName ?? sourceNode.EntityName ?? sourceNode.Alias;
                    string targetName = targetNode.DisplayName ?? targetNode.EntityName ?? targetNode.Alias;
                    // The key uses local node ids in low/high order, so the same pair found in
                    // several diagrams shares one key. For example, nodes 3 and 7 give
                    // "ADD-002:3:7".
                    string suggestionKey = $"ADD-002:{pair.low}:{pair.high}";
                    // Each occurrence starts with only the diagram it was found in. Further
                    // diagrams are merged into the existing entry below.
                    List<C4DiagramAssistanceDiagramReference> supportingDiagrams = BuildSupportingDiagramReferences(new[] { otherDiagram });
                    string connectorSentence = $"A connection between '{sourceName}' and '{targetName}' exists in another diagram in this set but is missing here.";
                    string connectorDescription = BuildSupportingDiagramSentence(supportingDiagrams, connectorSentence);

                    // A later diagram reporting the same pair does not create a second entry. Its
                    // reference is merged, and the description is regenerated from the merged
                    // list. The title and the endpoint names stay those of the first diagram that
                    // reported the pair.
                    RankedSuggestion? existing = suggestions.FirstOrDefault(s => s.SuggestionKey == suggestionKey);
                    if (existing != null)
                    {
                        MergeSupportingDiagramReferences(existing.Suggestion, supportingDiagrams);
                        existing.Suggestion.Description = BuildSupportingDiagramSentence(existing.Suggestion.SupportingDiagrams, connectorSentence);
                        continue;
                    }

                    // The affected and target ids here are local node ids, not repository entity
                    // ids. All connector entries have a null sort id, so they order by title
                    // within their rule.
                    suggestions.Add(new RankedSuggestion(
                        group: 2,
                        suggestion: new C4DiagramAssistanceSuggestion
                        {
                            RuleId = "C4-ADD-002",
                            RiskLevel = C4DiagramAssistanceRiskLevel.Low,
                            Title = $"Add connector between '{sourceName}' and '{targetName}'",
                            Description = connectorDescription,
                            EvidenceSource = C4DiagramAssistanceEvidenceSource.Model,
                            AffectedEntityId = localSourceId,
                            AffectedEntityName = sourceName,
                            TargetEntityId = localTargetId,
                            SupportingDiagrams = supportingDiagrams,
                        },
                        sortEntityType: null,
                        sortEntityId: null,
                        suggestionKey: suggestionKey));
                }
            }

            // Unbound C4 elements keep no navigation pills and never get a monitoring state.
            foreach (C4DiagramNodeModel unbound in diagram.Nodes
                .Where(n => n.RepositoryEntityId == null || n.RepositoryEntityType == C4NodeEntityType.None)
                .ToList())
            {
                // Unlike the connector names above, a blank or whitespace display name also falls
                // back to the alias.
                string unboundName = string.IsNullOrWhiteSpace(unbound.DisplayName) ? unbound.Alias : unbound.DisplayName;
                // Lists the repository entity kinds suggested for this diagram type and element
                // kind, joined with "or" for the description.
                string bindings = string.Join(" or ", HintedBindings(diagram.DiagramType, unbound.C4ElementKind));

                // Group 2 with Low risk. The node id is the sort key, so binding entries follow
                // node order.
                suggestions.Add(new RankedSuggestion(
                    group: 2,
                    suggestion: new C4DiagramAssistanceSuggestion
                    {
                        RuleId = "C4-COV-007",
                        RiskLevel = C4DiagramAssistanceRiskLevel.Low,
                        Title = $"Bind '{unboundName}' to get navigation and monitoring",
                        Description = $"'{unboundName}' is not bound to a Repository {bindings}. A bound element gets its navigation pills and its monitoring state.",
                        EvidenceSource = C4DiagramAssistanceEvidenceSource.Model,
                        TargetEntityId = unbound.C4DiagramNodeId,
                    },
                    sortEntityType: (int)C4NodeEntityType.None,
                    sortEntityId: unbound.C4DiagramNodeId,
                    suggestionKey: null));
            }

            // ── Rule ADD-003: multiple unbounded nodes → suggest grouping into a boundary ──
            List<C4DiagramNodeModel> unboundNodes = diagram.Nodes
                .Where(n => n.C4DiagramBoundaryId == null)
                .ToList();

            // A single node outside a boundary is not flagged; at least two are needed for
            // grouping to make sense. Bound and unbound nodes count alike here.
            if (unboundNodes.Count >= 2)
            {
                // One entry for the whole diagram, with risk None and group 3, so it always sorts
                // last.
                suggestions.Add(new RankedSuggestion(
                    group: 3,
                    suggestion: new C4DiagramAssistanceSuggestion
                    {
                        RuleId = "C4-ADD-003",
                        RiskLevel = C4DiagramAssistanceRiskLevel.None,
                        Title = "Group unbounded nodes into a boundary",
                        Description = $"{unboundNodes.Count} nodes are not assigned to any boundary. Consider grouping related nodes.",
                        EvidenceSource = C4DiagramAssistanceEvidenceSource.Model,
                    },
                    sortEntityType: null,
                    sortEntityId: null,
                    suggestionKey: null));
            }

            // Suppressions are mapped for this diagram's id before matching.
            List<C4DiagramAssistanceSuppression> mappedSuppressions = MapSuppressions(suppressions, diagram.C4DiagramId);
            List<RankedSuggestion> filteredSuggestions = new List<RankedSuggestion>();
            foreach (RankedSuggestion suggestion in suggestions)
            {
                // A null result means no suppression matches this suggestion.
                C4DiagramAssistanceSuppression suppression = FindMatchingSuppression(mappedSuppressions, suggestion);
                bool isDismissed = suppression != null;
                if (isDismissed)
                {
                    // The matching suppression is attached, so a caller who asks for dismissed
                    // entries can tell them apart from active ones.
                    suggestion.Suggestion.Suppression = suppression;
                }

                // Dismissed entries are kept only when includeDismissed is true. Active entries
                // are always kept.
                if (!isDismissed || includeDismissed)
                {
                    filteredSuggestions.Add(suggestion);
                }
            }

            // Sorts by group, then rule id in ordinal order, then sort entity id with nulls last
            // as int.MaxValue, then title in ordinal order. For example, within group 2 every
            // C4-ADD-002 entry comes before any C4-COV-007 entry, because 'A' sorts before 'C'.
            return filteredSuggestions
                .OrderBy(s => s.Group)
                .ThenBy(s => s.Suggestion.RuleId, StringComparer.Ordinal)
                .ThenBy(s => s.SortEntityId ?? int.MaxValue)
                .ThenBy(s => s.Suggestion.Title, StringComparer.Ordinal)
                .Select(s => s.Suggestion)
                .ToList();
        }

        #endregion
    }
}
