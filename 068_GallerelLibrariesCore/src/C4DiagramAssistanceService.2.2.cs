/*
 * Builds a read-only list of assistance suggestions for one C4 diagram by comparing it with the
 * other non-archived diagrams in the same set. It first adds coverage warnings for a missing
 * required scope or missing boundaries, then suggests entities, services and systems that appear
 * elsewhere in the set but not on this diagram. It then suggests connectors whose two entities are
 * both on this diagram but which are drawn only in other diagrams, and suggests grouping nodes
 * that have no boundary. Each suggestion is wrapped with a rank and sort keys, matched against the
 * diagram's suppression records, filtered by the includeDismissed flag, and sorted before being
 * returned.
 */
using Gallerel.Libraries.Core.Interfaces;
using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using System.Text.RegularExpressions;

// This Service is **HIGHLY** dependent on the Config/C4DiagramModel classes and their structure, and will need to be updated if there are any changes to those models in the future.

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Read-only service for generating C4 diagram assistance suggestions.
    /// Compares EntityIds in diagram JSON against known Service/System/Integration IDs.
    /// Non-mutating, never saves config data.
    /// </summary>
    public partial class C4DiagramAssistanceService : IC4DiagramAssistanceService
    {
        /// <summary>
        /// Computes assistance suggestions for a C4 diagram.
        /// This is a pure function — it does not mutate any config state.
        /// </summary>
        /// <param name="diagram">The diagram to analyze.</param>
        /// <param name="setDiagrams">All diagrams in the enclosing set (for supporting-diagram references).</param>
        /// <param name="suppressions">Existing suppression records for this diagram.</param>
        /// <param name="includeDismissed">If true, include dismissed suggestions in the result.</param>
        /// <returns>List of suggestions, sorted deterministically.</returns>
        public static List<C4DiagramAssistanceSuggestion> ComputeSuggestions(
            C4DiagramModel diagram,
            List<C4DiagramModel> setDiagrams,
            List<SuppressionRecord> suppressions,
            bool includeDismissed)
        {
            // Collects every suggestion with its rank and sort keys until the final sort: -1 for
            // coverage warnings, 0 for missing entities, 1 for missing services or systems, 2 for
            // inferred connectors and 3 for the grouping hint.
            List<RankedSuggestion> rankedSuggestions = new List<RankedSuggestion>();

            // Pre-filter: exclude the source diagram and archived diagrams once
            List<C4DiagramModel> availableDiagrams = setDiagrams
                .Where(d => d.C4DiagramId != diagram.C4DiagramId && !d.Archived)
                .ToList();

            // Pre-compute set-level entity candidates once.
            List<SuggestionEntityCandidate> allSetEntityIds = availableDiagrams
                .SelectMany(GetEntityCandidates)
                .Where(x => x.EntityId > 0)
                .ToList();

            // Keys of the entities already placed on this diagram, as (type, EntityId) pairs.
            // Nodes with no EntityId, a non-positive one, or an Unspecified type are left out.
            // Rules 2, 2B and 2C all test candidates against this set.
            HashSet<(C4NodeEntityType EntityType, int EntityId)> diagramEntityKeys = new(
                diagram.Nodes
                    .Where(n => n.EntityId.HasValue && n.EntityId.Value > 0 && n.RepositoryEntityType != C4NodeEntityType.Unspecified)
                    .Select(n => (n.RepositoryEntityType, n.EntityId!.Value)));

            // The entity this diagram is scoped to counts as present, so the diagram's own scope
            // entity is never suggested as missing from it.
            if (TryGetScopeEntityKey(diagram, out ScopeEntityKey selfScopeKey))
            {
                diagramEntityKeys.Add((selfScopeKey.EntityType, selfScopeKey.EntityId));
            }

            // Runs only for diagram types that map to a required scope entity type, and only when
            // the diagram does not carry that scope.
            if (TryGetRequiredScopeEntityType(diagram.DiagramType, out int requiredScopeEntityType)
                && !HasRequiredScope(diagram, requiredScopeEntityType))
            {
                // The same readable type name is used in the title, the description and
                // AffectedEntityName of the warning.
                string scopeEntityName = GetScopeEntityTypeName(requiredScopeEntityType);
                // Rank -1 puts this warning ahead of every entity, connector and grouping
                // suggestion. The sort type is the required scope entity type as a number.
                rankedSuggestions.Add(new RankedSuggestion(
                    rank: -1,
                    suggestion: new C4DiagramAssistanceSuggestion
                    {
                        RuleId = "C4-COV-005",
                        RiskLevel = C4DiagramAssistanceRiskLevel.Warning,
                        Title = BuildMissingScopeTitle(diagram.DiagramType, scopeEntityName),
                        Description = BuildMissingScopeDescription(diagram.DiagramType, scopeEntityName),
                        EvidenceSource = C4DiagramAssistanceEvidenceSource.None,
                        AffectedEntityType = requiredScopeEntityType,
                        AffectedEntityName = scopeEntityName
                    },
                    sortType: requiredScopeEntityType,
                    sortId: null));
            }

            // Only container and component diagrams are checked for boundaries. A diagram of
            // either type with an empty Boundaries list gets one C4-COV-006 warning; no other
            // diagram type ever does.
            if ((diagram.DiagramType == C4DiagramType.Container || diagram.DiagramType == C4DiagramType.Component)
                && diagram.Boundaries.Count == 0)
            {
                rankedSuggestions.Add(new RankedSuggestion(
                    rank: -1,
                    suggestion: new C4DiagramAssistanceSuggestion
                    {
                        RuleId = "C4-COV-006",
                        RiskLevel = C4DiagramAssistanceRiskLevel.Warning,
                        Title = BuildMissingRequiredBoundaryTitle(diagram.DiagramType),
                        Description = BuildMissingRequiredBoundaryDescription(diagram.DiagramType),
                        EvidenceSource = C4DiagramAssistanceEvidenceSource.None
                    },
                    sortType: null,
                    sortId: null));
            }

            // Rule 2: entities that appear in other diagrams in the set but are not represented as nodes on this diagram.
            List<SuggestionEntityCandidate> unmappedEntityIds = allSetEntityIds
                .Where(x => !diagramEntityKeys.Contains((x.EntityType, x.EntityId)))
                .GroupBy(x => (x.EntityType, x.EntityId))
                .Select(g => g.First())
                .ToList();

            // One C4-COV-003 suggestion is made per distinct (type, id) pair. Because GroupBy
            // keeps the first candidate, the entity name shown comes from the earliest available
            // diagram in set order.
            foreach (SuggestionEntityCandidate unmapped in unmappedEntityIds)
            {
                // Supporting diagrams are the available diagrams that hold the entity either as a
                // node candidate or as a connector endpoint.
                var supportingDiagrams = BuildSupportingDiagramReferences(availableDiagrams.Where(d =>
                        ContainsEntityCandidateInDiagram(d, unmapped.EntityType, unmapped.EntityId)
                        || ContainsConnectorEndpointCandidateInDiagram(d, unmapped.EntityType, unmapped.EntityId)));

                // The entity type enum is interpolated by name into the title and description.
                // Type and id are also stored as sort keys, so these suggestions order by type and
                // then by name.
                rankedSuggestions.Add(new RankedSuggestion(
                    rank: 0,
                    suggestion: new C4DiagramAssistanceSuggestion
                    {
                        RuleId = "C4-COV-003",
                        RiskLevel = C4DiagramAssistanceRiskLevel.Caution,
                        Title = $"Add {unmapped.EntityType} '{unmapped.EntityName}'",
                        Description = BuildSupportingDiagramSentence(
                            supportingDiagrams,
                            $"{unmapped.EntityType} '{unmapped.EntityName}' exists in other diagrams in this set but is absent from this diagram."),
                        EvidenceSource = C4DiagramAssistanceEvidenceSource.None,
                        AffectedEntityId = unmapped.EntityId,
                        AffectedEntityType = (int)unmapped.EntityType,
                        AffectedEntityName = unmapped.EntityName,
                        SupportingDiagrams = supportingDiagrams
                    },
                    sortType: (int)unmapped.EntityType,
                    sortId: unmapped.EntityId));
            }

            // Rule 2B: Service entity IDs used elsewhere in the set but absent from this diagram become missing-service suggestions.
            if (diagram.DiagramType == C4DiagramType.Container || diagram.DiagramType == C4DiagramType.Component)
            {
            // Only runs for container and component diagrams. It holds the ids of the services
            // already on this diagram, taken from the same key set used by rule 2.
            HashSet<int> serviceNodesOnDiagram = new HashSet<int>(
                diagramEntityKeys
                    .Where(k => k.EntityType == C4NodeEntityType.Service)
                    .Select(k => k.EntityId));

                // Grouping by id alone is enough here because every candidate in this query is
                // already filtered to the Service type.
                var missingServiceEntityIds = allSetEntityIds
                    .Where(e => e.EntityType == C4NodeEntityType.Service && !serviceNodesOnDiagram.Contains(e.EntityId))
                    .GroupBy(e => e.EntityId)
                    .Select(g => g.First())
                    .ToList();

                // Every candidate here is also tested against the rule 2 results, so that one
                // service never yields both a C4-COV-003 and a C4-ADD-001 suggestion.
                foreach (SuggestionEntityCandidate svc in missingServiceEntityIds)
                {
                    // Omit suggestion if this service is already covered by a rule 2 missing-entity suggestion
                    if (unmappedEntityIds.Any(e => e.EntityType == C4NodeEntityType.Service && e.EntityId == svc.EntityId))
                    {
                        // The service is left to its C4-COV-003 suggestion, which ranks higher.
                        continue;
                    }

                    // Services use the same two tests as rule 2 to find supporting diagrams: the
                    // service appears as a node candidate or as a connector endpoint.
                    var supportingDiagrams = BuildSupportingDiagramReferences(availableDiagrams.Where(d =>
                        ContainsEntityCandidateInDiagram(d, C4NodeEntityType.Service, svc.EntityId)
                        || ContainsConnectorEndpointCandidateInDiagram(d, C4NodeEntityType.Service, svc.EntityId)));

                    // Rank 1 places missing-service suggestions after the rank 0 missing-entity
                    // suggestions and ahead of connector suggestions.
                    rankedSuggestions.Add(new RankedSuggestion(
                        rank: 1,
                        suggestion: new C4DiagramAssistanceSuggestion
                        {
                            RuleId = "C4-ADD-001",
                            RiskLevel = C4DiagramAssistanceRiskLevel.Suggestion,
                            Title = $"Add service '{svc.EntityName}'",
                            Description = BuildSupportingDiagramSentence(
                                supportingDiagrams,
                                $"Service '{svc.EntityName}' is used in other diagrams in this set but not on this one."),
                            EvidenceSource = C4DiagramAssistanceEvidenceSource.None,
                            AffectedEntityId = svc.EntityId,
                            AffectedEntityType = (int)C4NodeEntityType.Service,
                            AffectedEntityName = svc.EntityName,
                            SupportingDiagrams = supportingDiagrams
                        },
                        sortType: (int)C4NodeEntityType.Service,
                        sortId: svc.EntityId));
                }
            }

            // Rule 2C: System entity IDs used elsewhere in the set but absent from this diagram become missing-system suggestions.
            // Only flag systems on context/landscape diagrams where systems are the top-level architectural building block.
            if (diagram.DiagramType is C4DiagramType.Context or C4DiagramType.Landscape)
            {
                // Only runs for context and landscape diagrams. It holds the ids of the systems
                // already on this diagram.
                HashSet<int> systemNodesOnDiagram = new HashSet<int>(
                    diagramEntityKeys
                        .Where(k => k.EntityType == C4NodeEntityType.System)
                        .Select(k => k.EntityId));

                // Each system id is kept once; the first candidate in set order supplies the name.
                var missingSystemEntityIds = allSetEntityIds
                    .Where(e => e.EntityType == C4NodeEntityType.System && !systemNodesOnDiagram.Contains(e.EntityId))
                    .GroupBy(e => e.EntityId)
                    .Select(g => g.First())
                    .ToList();

                // As with services, a system already reported by rule 2 gets no second suggestion.
                foreach (SuggestionEntityCandidate sys in missingSystemEntityIds)
                {
                    // Omit suggestion if this system is already covered by a rule 2 missing entity suggestion.
                    if (unmappedEntityIds.Any(e => e.EntityType == C4NodeEntityType.System && e.EntityId == sys.EntityId))
                    {
                        // Moves on to the next system without adding a C4-ADD-004 suggestion.
                        continue;
                    }

                    // Unlike services, systems are backed only by diagrams that hold them as node
                    // candidates; connector endpoints are not checked here.
                    var supportingDiagrams = BuildSupportingDiagramReferences(
                        availableDiagrams.Where(d => ContainsEntityCandidateInDiagram(d, C4NodeEntityType.System, sys.EntityId)));

                    // Shares rank 1 with missing services, so the ordinal RuleId comparison in the
                    // sort decides the order between C4-ADD-001 and C4-ADD-004.
                    rankedSuggestions.Add(new RankedSuggestion(
                        rank: 1,
                        suggestion: new C4DiagramAssistanceSuggestion
                        {
                            RuleId = "C4-ADD-004",
                            RiskLevel = C4DiagramAssistanceRiskLevel.Suggestion,
                            Title = $"Add system '{sys.EntityName}'",
                            Description = BuildSupportingDiagramSentence(
                                supportingDiagrams,
                                $"System '{sys.EntityName}' is used in other diagrams in this set but not on this context/landscape diagram."),
                            EvidenceSource = C4DiagramAssistanceEvidenceSource.None,
                            AffectedEntityId = sys.EntityId,
                            AffectedEntityType = (int)C4NodeEntityType.System,
                            AffectedEntityName = sys.EntityName,
                            SupportingDiagrams = supportingDiagrams
                        },
                        sortType: (int)C4NodeEntityType.System,
                        sortId: sys.EntityId));
                }
            }

            // Rule 3: Detect missing connectors based on other diagram connectors
            HashSet<(int A, int B)> diagramConnectsKeys = new(
                diagram.Connectors.Select(c => (A: Math.Min(c.NodeIdA, c.NodeIdB), B: Math.Max(c.NodeIdA, c.NodeIdB))));

            // Maps each (type, RepositoryEntityId) on this diagram to the NodeId of the first node
            // carrying it. Connectors from other diagrams are translated into this diagram's node
            // ids through this map. When several nodes share an entity, later nodes are ignored.
            Dictionary<(C4NodeEntityType EntityType, int EntityId), int> diagramEntityNodeIdMap = diagram.Nodes
                .Where(n => n.RepositoryEntityType != C4NodeEntityType.Unspecified && n.RepositoryEntityId.HasValue)
                .GroupBy(n => (EntityType: n.RepositoryEntityType, EntityId: n.RepositoryEntityId!.Value))
                .ToDictionary(g => g.Key, g => g.First().NodeId);

            // Uses the same filter as availableDiagrams: the source diagram and archived diagrams
            // are skipped.
            foreach (var otherDiagram in setDiagrams.Where(d => d.C4DiagramId != diagram.C4DiagramId && !d.Archived))
            {
                foreach (var connector in otherDiagram.Connectors)
                {
                // An endpoint node is found either by node id or by the repository type and entity
                // recorded on the connector. The first node in list order that matches either test
                // is used.
                var sourceNode = otherDiagram.Nodes.FirstOrDefault(n =>
                        n.NodeId == connector.NodeIdA
                        || (n.RepositoryEntityType == connector.REPOSITORYENTITYTYPEA && n.RepositoryEntityId == connector.REPOSITORYENTITYA));
                // The target endpoint is resolved the same way, from the connector's B side.
                var targetNode = otherDiagram.Nodes.FirstOrDefault(n =>
                        n.NodeId == connector.NodeIdB
                        || (n.RepositoryEntityType == connector.REPOSITORYENTITYTYPEB && n.RepositoryEntityId == connector.REPOSITORYENTITYB));

                    // Both endpoints must resolve to nodes with a specified repository type and a
                    // repository entity id. Without both, the connector cannot be matched to this
                    // diagram and is ignored.
                    if (sourceNode != null && targetNode != null && sourceNode.RepositoryEntityType != C4NodeEntityType.Unspecified &&
                        sourceNode.RepositoryEntityId.HasValue &&
                        targetNode.RepositoryEntityType != C4NodeEntityType.Unspecified &&
                        targetNode.RepositoryEntityId.HasValue)
                    {
                        // The repository identity of each endpoint is what links the two diagrams;
                        // node ids from the other diagram are never compared with node ids here.
                        var sourceKey = (sourceNode.RepositoryEntityType, sourceNode.RepositoryEntityId.Value);
                        var targetKey = (targetNode.RepositoryEntityType, targetNode.RepositoryEntityId.Value);

                        // A suggestion is possible only when both entities are present on this
                        // diagram. A connector to an entity that is absent here produces no
                        // connector suggestion.
                        if (diagramEntityNodeIdMap.TryGetValue(sourceKey, out int sourceNodeIdById)
                            && diagramEntityNodeIdMap.TryGetValue(targetKey, out int targetNodeIdById))
                        {
                            // Check if connector already exists in this diagram
                            var connectorTuple = (Math.Min(sourceNodeIdById, targetNodeIdById), Math.Max(sourceNodeIdById, targetNodeIdById));
                            // Both pairs are stored as unordered pairs, with the smaller id first,
                            // so a connector drawn from node 9 to node 4 matches an existing
                            // connector from 4 to 9.
                            if (!diagramConnectsKeys.Contains(connectorTuple))
                            {
                                // The key holds this diagram's node ids, for example
                                // "ADD-002:4:9". The same missing connector found in several other
                                // diagrams therefore ends up as a single suggestion.
                                string suggestionKey = $"ADD-002:{connectorTuple.Item1}:{connectorTuple.Item2}";
                                // Each label falls back from DisplayName to EntityName to Alias.
                                // If all three are null, the interpolated text shows an empty
                                // name.
                                string sourceLabel = sourceNode.DisplayName ?? sourceNode.EntityName ?? sourceNode.Alias;
                                string targetLabel = targetNode.DisplayName ?? targetNode.EntityName ?? targetNode.Alias;
                                // A new suggestion starts with only the diagram whose connector
                                // triggered it. Later matches are merged into this list.
                                var supportingDiagrams = BuildSupportingDiagramReferences([otherDiagram]);
                                string baseDescription = $"A connection between '{sourceLabel}' and '{targetLabel}' exists in another diagram in this set but is missing here.";
                                string inferredDescription = BuildSupportingDiagramSentence(
                                    supportingDiagrams,
                                    baseDescription);

                                // A linear search through the suggestions gathered so far. Only
                                // connector suggestions are given a key here, so only an earlier
                                // C4-ADD-002 for the same node pair can match.
                                var existingRankedForKey = rankedSuggestions
                                    .FirstOrDefault(r => r.SuggestionKey == suggestionKey);

                                // A match means this node pair was already suggested from an
                                // earlier diagram.
                                if (existingRankedForKey != null)
                                {
                                    // Adds the current diagram to the existing supporting list.
                                    // The description is then rebuilt from the merged list, so it
                                    // names every diagram that shows the connector, while the
                                    // title stays as it was first built.
                                    MergeSupportingDiagramReferences(existingRankedForKey.Suggestion, supportingDiagrams);
                                    existingRankedForKey.Suggestion.Description = BuildSupportingDiagramSentence(
                                        existingRankedForKey.Suggestion.SupportingDiagrams,
                                        baseDescription);
                                    // Skips to the next connector so that the pair is not added a
                                    // second time.
                                    continue;
                                }

                                // Inferred connector suggestions are usually cross-diagram dependencies
                                // (e.g., API only exposed via AMQP in another diagram), so do not
                                // require protocol alignment to this diagram.

                                rankedSuggestions.Add(new RankedSuggestion(
                                    rank: 2,
                                    suggestion: new C4DiagramAssistanceSuggestion
                                    {
                                        RuleId = "C4-ADD-002",
                                        RiskLevel = C4DiagramAssistanceRiskLevel.Suggestion,
                                        Title = $"Add connector between '{sourceLabel}' and '{targetLabel}'",
                                        Description = inferredDescription,
                                        EvidenceSource = C4DiagramAssistanceEvidenceSource.None,
                                        AffectedEntityId = sourceNodeIdById,
                                        AffectedEntityName = sourceLabel,
                                        SupportingDiagrams = supportingDiagrams
                                    },
                                    sortType: null,
                                    sortId: null,
                                    suggestionKey: suggestionKey));
                            }
                        }
                    }
                }
            }

            // Rule: Nested nodes without boundary assignment (topology suggestion)
            List<C4DiagramNodeModel> unboundedNodes = diagram.Nodes
                .Where(n => n.EntityId.HasValue && n.EntityId.Value > 0 && (!n.BoundaryId.HasValue || n.BoundaryId.Value <= 0))
                .ToList();

            // At least two unbounded nodes are needed: a node counts when it has a positive
            // EntityId and no positive BoundaryId. For example, three such nodes give "3 nodes are
            // not assigned to any boundary".
            if (unboundedNodes.Count >= 2)
            {
                // Rank 3 and no sort keys put this hint last. It is the only rule with the None
                // risk level.
                rankedSuggestions.Add(new RankedSuggestion(
                    rank: 3,
                    suggestion: new C4DiagramAssistanceSuggestion
                    {
                        RuleId = "C4-ADD-003",
                        RiskLevel = C4DiagramAssistanceRiskLevel.None,
                        Title = $"Group unbounded nodes into a boundary",
                        Description = $"{unboundedNodes.Count} nodes are not assigned to any boundary. Consider grouping related nodes.",
                        EvidenceSource = C4DiagramAssistanceEvidenceSource.None
                    },
                    sortType: null,
                    sortId: null));
            }

            // Map existing suppression records to DTOs
            var suppressionDtos = MapSuppressions(suppressions, diagram.C4DiagramId);

            // Apply suppression filtering
            var suppressedRanked = new List<RankedSuggestion>();
            // Each ranked suggestion is checked against the suppression DTOs mapped for this
            // diagram's id.
            foreach (RankedSuggestion ranked in rankedSuggestions)
            {
                // A null result means no suppression applies and the suggestion is active.
                var matchingSuppression = FindMatchingSuppression(suppressionDtos, ranked);
                bool isDismissed = matchingSuppression != null;

                if (isDismissed)
                {
                    // The matching record is attached to the suggestion. When includeDismissed is
                    // true, callers can therefore see why a returned suggestion was dismissed.
                    ranked.Suggestion.Suppression = matchingSuppression;
                }

                // Active suggestions are always kept; dismissed ones are kept only when
                // includeDismissed is true.
                if (!isDismissed || includeDismissed)
                {
                    suppressedRanked.Add(ranked);
                }
            }

            // Sort deterministically: by rank, then rule, then entity type, then entity name
            List<C4DiagramAssistanceSuggestion> sorted = suppressedRanked
                .OrderBy(r => r.Rank)
                .ThenBy(r => r.Suggestion.RuleId, StringComparer.Ordinal)
                .ThenBy(r => r.SortType ?? 0)
                .ThenBy(r => r.Suggestion.AffectedEntityName, StringComparer.Ordinal)
                .Select(r => r.Suggestion)
                .ToList();

            // Rank -1 coverage warnings come first and the rank 3 grouping hint comes last. A null
            // sort type sorts as 0, and names compare ordinally, so uppercase letters sort before
            // lowercase. LINQ's OrderBy is stable, so suggestions still tied keep the order in
            // which the rules added them.
            return sorted;
        }
    }
}
