/*
 * Prepares BizTalk topology graphs for C4 diagram generation. It sorts the application graphs,
 * writes the diagram-set description, and decides which views to produce for the landscape and for
 * each application. It also ranks and classifies nodes for the context, container, component and
 * dynamic views. An external endpoint's direction comes from its Direction property or is inferred
 * from ingress and egress edges, and the same edge types drive the creation of party-to-port
 * service relations. Nodes flagged for monitoring are matched to a monitored resource by querying
 * each extracted name under the node's agent and scoring the hits by text similarity and category.
 */
namespace Gallerel.WebAPICore.Services;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

    public partial class BizTalkC4PersistenceService
    {
        /// <summary>Root nodes arrive in discovery order; serialize a stable application-name order.</summary>
        private static IReadOnlyList<BizTalkTopologyGraphDto> NormalizeTopologies(IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs)
        {
            // A null argument throws here. An empty list gets past this point and throws below,
            // after sorting.
            ArgumentNullException.ThrowIfNull(topologyGraphs);

            // OrderBy is a stable sort, so two applications whose names differ only in case keep
            // their discovery order. The sorted result is a new list, so the caller's list keeps
            // its order.
            List<BizTalkTopologyGraphDto> normalized = [.. topologyGraphs.OrderBy(
                static topology => topology.ApplicationName,
                StringComparer.OrdinalIgnoreCase)];
            if (normalized.Count == 0)
            {
                throw new ArgumentException(
                    "At least one BizTalk topology graph is required.",
                    nameof(topologyGraphs));
            }

            return normalized;
        }

        /// <summary>Describes combined discovery without implying file provenance.</summary>
        private static string BuildDiagramSetDescription(
            IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
            BizTalkSnapshotProvenance provenance)
        {
            // One graph gives the singular form with its name. Two graphs give the plural form
            // with the names joined in sorted order, for example 'Billing', 'Sales'.
            string applications = topologyGraphs.Count == 1
                ? $"Auto-generated from BizTalk application '{topologyGraphs[0].ApplicationName}'."
                : $"Auto-generated from BizTalk applications '{string.Join(
                    "', '",
                    topologyGraphs.Select(static topology => topology.ApplicationName))}'.";

            // Invariant culture keeps the text the same on every server locale. A null environment
            // identifier prints as n/a, and the generation time uses the round-trip O format.
            return string.Create(CultureInfo.InvariantCulture,
                $"{applications} Source: {provenance.Source}. " +
                $"Environment: {provenance.EnvironmentIdentifier ?? "n/a"}. " +
                $"Runtime evidence: {(provenance.RuntimeEvidenceContributed ? "yes" : "no")}. " +
                $"Generated: {provenance.GeneratedAtUtc:O}.");
        }

        /// <summary>Generates the multi-application landscape when the caller requested everything or landscape explicitly.</summary>
        private static bool ShouldGenerateLandscapeDiagram(
            List<C4DiagramType> requestedTypes,
            int applicationCount)
        {
            // With no explicit request, the landscape is drawn only for more than one application:
            // one graph gives false and two give true. An explicit request ignores the count, so
            // Landscape is drawn even for a single application when it is listed.
            return requestedTypes.Count == 0
                ? applicationCount > 1
                : requestedTypes.Contains(C4DiagramType.Landscape);
        }

        /// <summary>Chooses the C4 views appropriate for one application graph and runtime-evidence availability.</summary>
        private static List<C4DiagramType> ResolveApplicationDiagramTypes(
            List<C4DiagramType> requestedTypes,
            BizTalkTopologyGraphDto topology)
        {
            // An empty request means automatic selection, based on what the graph contains.
            if (requestedTypes.Count == 0)
            {
                // Context is always produced, even for a graph that holds only party nodes.
                List<C4DiagramType> generatedTypes = [C4DiagramType.Context];
                // Container and Component are added together, and only when the graph holds at
                // least one node beyond the four party types.
                if (HasRenderableArtifacts(topology))
                {
                    generatedTypes.Add(C4DiagramType.Container);
                    generatedTypes.Add(C4DiagramType.Component);
                }

                if (HasRuntimeEvidence(topology))
                {
                    generatedTypes.Add(C4DiagramType.Dynamic);
                }

                return generatedTypes;
            }

            List<C4DiagramType> applicationTypes = [];
            // Distinct keeps first-seen order, so a request of Component, Context, Component
            // yields Component then Context. Landscape and any other type fall through the switch
            // and are dropped, because the landscape is decided separately.
            foreach (C4DiagramType diagramType in requestedTypes.Distinct())
            {
                switch (diagramType)
                {
                    case C4DiagramType.Context:
                    // Structural views that were requested explicitly are kept even when the graph
                    // has no renderable artifacts.
                    case C4DiagramType.Container:
                    case C4DiagramType.Component:
                        applicationTypes.Add(diagramType);
                        break;
                    // A requested Dynamic view is dropped without error when the graph carries no
                    // runtime evidence.
                    case C4DiagramType.Dynamic when HasRuntimeEvidence(topology):
                        applicationTypes.Add(diagramType);
                        break;
                }
            }

            return applicationTypes;
        }

        /// <summary>Returns true when a topology contains concrete BizTalk runtime or artifact boundaries.</summary>
        private static bool HasRenderableArtifacts(BizTalkTopologyGraphDto topology)
        {
            // Returns true as soon as one node is, for example, a ReceivePort or an Orchestration.
            // A graph of applications and external parties only returns false. A node with a null
            // type also counts, because null matches none of the excluded strings.
            return topology.Nodes.Any(static node => node.NodeType
                is not "Application"
                and not "ReferencedApplication"
                and not "ExternalEndpoint"
                and not "ExternalSystem");
        }

        /// <summary>
        /// Resolves the runtime monitoring resource explicitly linked to a supported BizTalk read-model node.
        /// </summary>
        private Gallerel.Libraries.Model.Config.Resource TryResolveMonitoringResource(
            BizTalkTopologyNodeDto topologyNode)
        {
            // Without a resource manager no lookup is possible, so matching returns null instead
            // of failing.
            if (_resourceManager == null)
            {
                return null;
            }

            // Only nodes that enable monitoring and carry a positive agent id are looked up. Every
            // other node returns null before any query runs.
            int? monitoringAgentId = TryGetMonitoringAgentId(topologyNode);
            if (!monitoringAgentId.HasValue)
            {
                return null;
            }

            // Use every identity already extracted from the BizTalk read-model data.
            List<string> searchTerms = [.. BuildMonitoringSearchTerms(topologyNode)];
            if (searchTerms.Count == 0)
            {
                return null;
            }

            // The expected category only adds a scoring bonus. It does not filter the query,
            // because categoryNames is passed as null.
            string expectedCategory = ResolveExpectedCategoryName(topologyNode.NodeType);
            List<Gallerel.Libraries.Model.Config.Resource> candidates = [];

            // Query one term at a time.
            foreach (string searchTerm in searchTerms)
            {
                // Each term runs its own search, limited to the node's agent and to 200 rows.
                // Results from different terms are appended, so the same resource can appear more
                // than once.
                List<Gallerel.Libraries.Model.Config.Resource> partialCandidates = _resourceManager.GetAll(numberOfItems: 200, page: 1, filter: searchTerm, monitorAgentIds: [monitoringAgentId.Value]);

                if (partialCandidates.Count > 0)
                {
                    candidates.AddRange(partialCandidates);
                }
            }

            if (candidates.Count == 0)
            {
                return null;
            }

            // Terms are normalized once here so that scoring compares trimmed lower-case values.
            // The set also drops terms that differ only by case or surrounding spaces.
            HashSet<string> normalizedTerms = searchTerms
                .Select(NormalizeTextForMatch)
                .Where(static value => !string.IsNullOrWhiteSpace(value))
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            // Duplicates from the per-term queries collapse by ResourceId, keeping the first copy
            // returned, and resources without an id are discarded. The highest score wins. Equal
            // scores are decided by name in case-insensitive alphabetical order.
            return candidates
                .GroupBy(static resource => resource.ResourceId)
                .Where(static group => group.Key.HasValue)
                .Select(static group => group.First())
                .Select(resource => new
                {
                    Resource = resource,
                    Score = ScoreResourceCandidate(resource, normalizedTerms, expectedCategory)
                })
                .OrderByDescending(static candidate => candidate.Score)
                .ThenBy(static candidate => candidate.Resource.Name, StringComparer.OrdinalIgnoreCase)
                .Select(static candidate => candidate.Resource)
                .FirstOrDefault(static resource => resource.ResourceId.HasValue);
        }

        /// <summary>
        /// Tries to read the explicit BizTalk monitoring-agent relationship from the supported read-model payload.
        /// </summary>
        private int? TryGetMonitoringAgentId(BizTalkTopologyNodeDto topologyNode)
        {
            // A node without properties cannot carry the monitoring flag or an agent id.
            if (topologyNode.Properties == null)
            {
                return null;
            }

            // The enabled flag is checked first, so an agent id on a node with monitoring switched
            // off is ignored.
            if (!IsTrue(topologyNode.Properties, MonitoringEnabledPropertyKey)) {
                return null;
            }

            // The id must parse as an invariant-culture integer and be positive. For example, "42"
            // yields 42, while "0", "-3" or "abc" yield null.
            if (!topologyNode.Properties.TryGetValue(MonitoringAgentIdPropertyKey, out string rawValue) ||
                !int.TryParse(rawValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out int monitorAgentId) ||
                monitorAgentId <= 0)
            {
                return null;

            }

            return monitorAgentId;
        }

        /// <summary>
        /// Builds the set of text values that the supported BizTalk read model has extracted from this node.
        /// This method does not infer new runtime names; it only expands existing labels and property values.
        /// </summary>
        private static IEnumerable<string> BuildMonitoringSearchTerms(BizTalkTopologyNodeDto topologyNode)
        {
            // Terms are collected in a fixed order: the node label first, then the observed and
            // normalized endpoint identities and display names, then the raw addresses.
            List<string> terms = [];
            var state = new EvalState { terms = terms };
            AddTerm(topologyNode.Label, ref state);

            // Properties may be null. In that case the null-conditional lookups hand null to
            // AddSearchTerm for every property, and only the label can contribute.
            Dictionary<string, string> properties = topologyNode.Properties;
            AddTerm(properties?.GetValueOrDefault("ObservedEndPointName"), ref state);
            AddTerm(properties?.GetValueOrDefault("NormalizedEndpointIdentity"), ref state);
            AddTerm(properties?.GetValueOrDefault("NormalizedEndpointDisplayName"), ref state);
            AddTerm(properties?.GetValueOrDefault(
                "NormalizedSecondaryEndpointIdentity"), ref state);
            AddTerm(properties?.GetValueOrDefault(
                "NormalizedSecondaryEndpointDisplayName"), ref state);
            AddTerm(properties?.GetValueOrDefault("Address"), ref state);
            AddTerm(properties?.GetValueOrDefault("PrimaryAddress"), ref state);
            AddTerm(properties?.GetValueOrDefault("SecondaryAddress"), ref state);

            return terms;
        }

        /// <summary>
        /// Scores a candidate resource by comparing its stored Name/Description/LogText against terms already
        /// extracted from the supported BizTalk read model. A matching monitoring category is a small tie-breaker.
        /// </summary>
        private static int ScoreResourceCandidate(
            Gallerel.Libraries.Model.Config.Resource resource,
            HashSet<string> normalizedTerms,
            string expectedCategory)
        {
            // Each term is scored on its own and the points add up. A resource that matches
            // several extracted names therefore outranks one that matches a single name.
            int score = 0;
            string normalizedName = NormalizeTextForMatch(resource.Name);
            string normalizedDescription = NormalizeTextForMatch(resource.Description);
            string normalizedLogText = NormalizeTextForMatch(resource.LogText);

            foreach (string normalizedTerm in normalizedTerms)
            {
                // Name matches carry the most weight. An exact match earns 100 and takes the place
                // of the 60 given for containment in either direction. For example, the term
                // orderin against the name orderin_archive gives 60.
                if (normalizedName.Equals(normalizedTerm, StringComparison.OrdinalIgnoreCase))
                {
                    score += 100;
                }
                else if (!string.IsNullOrWhiteSpace(normalizedName) &&
                    (normalizedName.Contains(normalizedTerm, StringComparison.OrdinalIgnoreCase) ||
                    normalizedTerm.Contains(normalizedName, StringComparison.OrdinalIgnoreCase)))
                {
                    score += 60;
                }

                // Empty fields are skipped, because an empty string is contained in every term and
                // would otherwise score on every comparison.
                if (!string.IsNullOrWhiteSpace(normalizedDescription))
                {
                    if (normalizedDescription.Contains(normalizedTerm, StringComparison.OrdinalIgnoreCase) ||
                        normalizedTerm.Contains(normalizedDescription, StringComparison.OrdinalIgnoreCase))
                    {
                        score += 20;
                    }
                }

                if (!string.IsNullOrWhiteSpace(normalizedLogText))
                {
                    if (normalizedLogText.Contains(normalizedTerm, StringComparison.OrdinalIgnoreCase) ||
                        normalizedTerm.Contains(normalizedLogText, StringComparison.OrdinalIgnoreCase))
                    {
                        score += 10;
                    }
                }
            }

            // Worked example: the term orderin, the name OrderIn, a description mentioning orderin
            // and a matching category give 100 + 20 + 50 = 170. Without the category match the
            // score is 120.
            string resourceCategory = resource.Category?.Name;
            if (!string.IsNullOrWhiteSpace(expectedCategory) &&
                !string.IsNullOrWhiteSpace(resourceCategory) &&
                string.Equals(expectedCategory, resourceCategory, StringComparison.OrdinalIgnoreCase))
            {
                score += 50;
            }

            return score;
        }

        /// <summary>
        /// Normalizes strings before comparison so case and surrounding whitespace do not hide an exact match.
        /// </summary>
        private static string NormalizeTextForMatch(string value)
        {
            // " OrderIn " becomes "orderin". Null, empty or whitespace-only input becomes an empty
            // string, so callers never receive null.
            return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Trim().ToLowerInvariant();
        }

        /// <summary>
        /// Limits the context diagram to the three primary BizTalk parties plus real external systems.
        /// Loopback pseudo-parties are intentionally kept out of the context view.
        /// </summary>
        private static bool ShouldIncludeInContextDiagram(BizTalkTopologyNodeDto node)
        {
            // Application, referenced application and external system nodes always qualify. An
            // external endpoint qualifies only when the discovery service does not classify it as
            // a loopback party.
            return node.NodeType is "Application" or "ReferencedApplication" or "ExternalSystem" ||
                (node.NodeType == "ExternalEndpoint" && !BizTalkDiscoveryService.IsLoopbackParty(node));
        }

        /// <summary>
        /// Orders context-view nodes so the reader sees BizTalk parties before external platform systems.
        /// </summary>
        private static int GetContextNodeSortRank(
            BizTalkTopologyGraphDto topology,
            BizTalkTopologyNodeDto node)
        {
            // The three parties rank 0, 1 and 2. External endpoints add 10 to their direction
            // rank, giving 20 to 50, so they always follow the parties and come before
            // unrecognized types at 99.
            return node.NodeType switch
            {
                "Application" => 0,
                "ReferencedApplication" => 1,
                "ExternalSystem" => 2,
                "ExternalEndpoint" => GetExternalEndpointDirectionRank(topology, node) + 10,
                _ => 99
            };
        }

        /// <summary>
        /// Orders containers in stable roles: referenced applications first, then external systems and endpoints inbound/outbound/bidirectional.
        /// </summary>
        private static int GetContainerExternalNodeSortRank(
            BizTalkTopologyGraphDto topology,
            BizTalkTopologyNodeDto node)
        {
            // Unlike the context ranking, the application itself is not ranked here, so it falls
            // to 99 with every other type. Endpoints use the raw direction rank of 10 to 40, which
            // places them after referenced applications and external systems.
            return node.NodeType switch
            {
                "ReferencedApplication" => 0,
                "ExternalSystem" => 1,
                "ExternalEndpoint" => GetExternalEndpointDirectionRank(topology, node),
                _ => 99
            };
        }

        private static int GetExternalEndpointDirectionRank(
            BizTalkTopologyGraphDto topology,
            BizTalkTopologyNodeDto node)
        {
            // Ranks inbound before outbound before bidirectional, with endpoints of undetermined
            // direction last at 40.
            return ResolveExternalEndpointDirection(topology, node) switch
            {
                BizTalkExternalEndpointDirection.Inbound => 10,
                BizTalkExternalEndpointDirection.Outbound => 20,
                BizTalkExternalEndpointDirection.Bidirectional => 30,
                _ => 40
            };
        }

        private static BizTalkExternalEndpointDirection ResolveExternalEndpointDirection(
            BizTalkTopologyGraphDto topology,
            BizTalkTopologyNodeDto node)
        {
            // Any other node type has no direction. This type check ignores case, unlike the exact
            // type matches in the switch expressions.
            if (!string.Equals(node.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase))
            {
                return BizTalkExternalEndpointDirection.Unknown;
            }

            // An explicit Inbound or Outbound property takes precedence over the edges. Any other
            // value, including Bidirectional, falls through to inference from the edges.
            if (node.Properties?.TryGetValue("Direction", out string directionValue) ?? false)
            {
                if (directionValue.Equals("Inbound", StringComparison.OrdinalIgnoreCase))
                {
                    return BizTalkExternalEndpointDirection.Inbound;
                }

                if (directionValue.Equals("Outbound", StringComparison.OrdinalIgnoreCase))
                {
                    return BizTalkExternalEndpointDirection.Outbound;
                }
            }

            // Ingress edges run from the party to the port, so an inbound party is the edge
            // source.
            bool hasInboundLink = topology.Edges.Any(edge =>
                edge.SourceId.Equals(node.Id, StringComparison.OrdinalIgnoreCase) &&
                edge.EdgeType.Equals("ingress-from", StringComparison.OrdinalIgnoreCase));

            // Egress edges, including fallback egress, run from the port to the party, so an
            // outbound party is the edge target.
            bool hasOutboundLink = topology.Edges.Any(edge =>
                edge.TargetId.Equals(node.Id, StringComparison.OrdinalIgnoreCase) &&
                (edge.EdgeType.Equals("egress-to", StringComparison.OrdinalIgnoreCase) ||
                 edge.EdgeType.Equals("egress-fallback-to", StringComparison.OrdinalIgnoreCase)));

            // A party seen on both an ingress and an egress edge is bidirectional. One seen on
            // neither is unknown.
            if (hasInboundLink && hasOutboundLink)
            {
                return BizTalkExternalEndpointDirection.Bidirectional;
            }

            if (hasInboundLink)
            {
                return BizTalkExternalEndpointDirection.Inbound;
            }

            if (hasOutboundLink)
            {
                return BizTalkExternalEndpointDirection.Outbound;
            }

            return BizTalkExternalEndpointDirection.Unknown;
        }

        /// <summary>Collects external endpoint relations with the party-owned direction decided by topology. Loopback party nodes are excluded.</summary>
        private async Task<List<ServiceRelationPair>> CollectExternalPartyRelationPairsAsync(
            BizTalkTopologyGraphDto topology,
            IReadOnlyDictionary<string, BizTalkTopologyNodeDto> nodeById)
        {
            List<ServiceRelationPair> relationPairs = [];
            // When repository artifact generation is off for this topology, no services are
            // resolved and an empty list is returned.
            if (!IsRepositoryArtifactGenerationEnabled(topology))
            {
                return relationPairs;
            }

            foreach (BizTalkTopologyEdgeDto edge in topology.Edges)
            {
                bool isIngress = string.Equals(edge.EdgeType, "ingress-from", StringComparison.OrdinalIgnoreCase);
                bool isEgress =
                    string.Equals(edge.EdgeType, "egress-to", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(edge.EdgeType, "egress-fallback-to", StringComparison.OrdinalIgnoreCase);

                if (!isIngress && !isEgress)
                {
                    continue;
                }

                // The party sits at the source of an ingress edge and at the target of an egress
                // edge. An edge whose party id is missing from the lookup is skipped.
                if (!nodeById.TryGetValue(isIngress ? edge.SourceId : edge.TargetId, out BizTalkTopologyNodeDto partyNode))
                {
                    continue;
                }

                // The edge is kept only when the party is a non-loopback external endpoint and the
                // port side is a node type that gets a BizTalk service.
                if (!nodeById.TryGetValue(isIngress ? edge.TargetId : edge.SourceId, out BizTalkTopologyNodeDto portNode) ||
                    !string.Equals(partyNode.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase) ||
                    BizTalkDiscoveryService.IsLoopbackParty(partyNode) ||
                    !ShouldCreateBizTalkServiceForNodeType(portNode.NodeType))
                {
                    continue;
                }

                // Services are resolved one edge at a time. The port is resolved with artifact
                // generation forced on, and the party service is requested with the direction of
                // this particular edge.
                int? portServiceId = await ResolveOrCreateBizTalkServiceIdAsync(portNode, null, true);
                int? partyServiceId = await ResolveExternalPartyServiceIdAsync(
                    partyNode,
                    isIngress ? Direction.Receive : Direction.Send);

                // If either side yields no id, the edge contributes nothing. The pair follows the
                // message flow: party then port for ingress, and port then party for egress.
                // Repeated edges can add the same pair more than once.
                if (portServiceId.HasValue && partyServiceId.HasValue)
                {
                    relationPairs.Add(isIngress
                        ? new ServiceRelationPair(partyServiceId.Value, portServiceId.Value)
                        : new ServiceRelationPair(portServiceId.Value, partyServiceId.Value));
                }
            }

            return relationPairs;
        }

        private async Task<List<int>> ResolveRelationServiceIdsAsync(
            BizTalkTopologyNodeDto node,
            IReadOnlyDictionary<string, List<BizTalkTopologyEdgeDto>> receiveLocationMemberships,
            IReadOnlyDictionary<string, BizTalkTopologyNodeDto> nodeById,
            bool generateGallerelRepositoryArtifacts)
        {
            List<int> serviceIds = [];

            // A receive port is represented by the services of its member receive locations, not
            // by a service of its own.
            if (string.Equals(node.NodeType, "ReceivePort", StringComparison.OrdinalIgnoreCase))
            {
                IReadOnlyList<BizTalkTopologyNodeDto> memberLocations = GetRelatedNodes(
                    node,
                    receiveLocationMemberships,
                    nodeById,
                    "ReceiveLocation");

                foreach (BizTalkTopologyNodeDto memberLocation in memberLocations)
                {
                    int? serviceId = await ResolveOrCreateBizTalkServiceIdAsync(
                        memberLocation,
                        null,
                        generateGallerelRepositoryArtifacts);

                    // A location whose id is already collected is skipped, so each service appears
                    // once. A port with no members gives an empty list.
                    if (serviceId.HasValue && !serviceIds.Contains(serviceId.Value))
                    {
                        serviceIds.Add(serviceId.Value);
                    }
                }

                return serviceIds;
            }

            // Every other node type maps to at most one service: its own.
            int? directServiceId = await ResolveOrCreateBizTalkServiceIdAsync(
                node,
                null,
                generateGallerelRepositoryArtifacts);

            if (directServiceId.HasValue)
            {
                serviceIds.Add(directServiceId.Value);
            }

            return serviceIds;
        }

        /// <summary>
        /// Maps a BizTalk topology node type to the closest existing C4 element kind for diagram rendering.
        /// </summary>
        /// <param name="nodeType">The topology node type.</param>
        /// <returns>The mapped C4 element kind.</returns>
        private static C4ElementKind MapNodeTypeToComponentElement(string nodeType)
        {
            // Only party nodes get party kinds. SendPortGroup and MessageBox become group
            // resources, and all remaining BizTalk artifacts, including unrecognized types, share
            // the inbound resource kind.
            return nodeType switch
            {
                "Application" => C4ElementKind.BizTalkApplication,
                "ReferencedApplication" => C4ElementKind.BizTalkApplication,
                "ExternalSystem" => C4ElementKind.ExternalSystem,
                "ExternalEndpoint" => C4ElementKind.ExternalEndpoint,
                "ReceivePort" => C4ElementKind.InboundResource,
                "ReceiveLocation" => C4ElementKind.InboundResource,
                "SendPort" => C4ElementKind.InboundResource,
                "SendPortGroup" => C4ElementKind.GroupResource,
                "Orchestration" => C4ElementKind.InboundResource,
                PipelineBoundaryTypeLabel => C4ElementKind.InboundResource,
                "Map" => C4ElementKind.InboundResource,
                "Schema" => C4ElementKind.InboundResource,
                "MessageType" => C4ElementKind.InboundResource,
                "MessageBox" => C4ElementKind.GroupResource,
                _ => C4ElementKind.InboundResource
            };
        }

        /// <summary>
        /// Maps a BizTalk topology node type to the closest existing C4 element kind for dynamic sequence diagrams.
        /// </summary>
        /// <param name="nodeType">The topology node type.</param>
        /// <returns>The mapped C4 element kind.</returns>
        private static C4ElementKind MapNodeTypeToDynamicElement(string nodeType)
        {
            // In sequence views a referenced application is drawn as an external system and an
            // endpoint as a participant. Every type not listed, such as ports and orchestrations,
            // becomes an external processor.
            return nodeType switch
            {
                "Application" => C4ElementKind.BizTalkApplication,
                "ReferencedApplication" => C4ElementKind.ExternalSystem,
                "ExternalSystem" => C4ElementKind.ExternalSystem,
                "ExternalEndpoint" => C4ElementKind.ExternalParticipant,
                "SendPortGroup" => C4ElementKind.ApplicationResource,
                "MessageBox" => C4ElementKind.ApplicationResource,
                _ => C4ElementKind.ExternalProcessor
            };
        }
    }
