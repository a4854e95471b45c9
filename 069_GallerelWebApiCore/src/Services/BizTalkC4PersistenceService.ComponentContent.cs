/*
 * Fills a diagram set with one service's component view, and derives connector lists from an
 * exported routing topology. GenerateServiceComponentDiagramContentAsync writes boundaries first,
 * then nodes, then connectors from the plan's flows. Each step reads the key-to-id maps filled by
 * the step before, so the order cannot change. BuildComponentConnectorEdges adds filter-derived
 * edges to the topology edges, and BuildContainerConnectorEdges expands edges through maps and
 * message types. Two small helpers build short, culture-invariant pipeline step labels.
 */
using System.Globalization;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebAPICore.Services.BizTalkArticles;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Represents BizTalk C4 Persistence Service.
/// </summary>
public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    /// <summary>
    /// Create service component (L3) output inside an existing diagram set.
    /// </summary>
    private async Task<Dictionary<string, int>> GenerateServiceComponentDiagramContentAsync(
        int diagramId,
        int setId,
        BizTalkTopologyGraphDto topology,
        ServiceComponentPlan plan,
        string diagramSubjectKey,
        bool generateGallerelRepositoryArtifacts)
    {
        // Maps topology node id to inserted node id, ignoring case; connector creation reads it to
        // resolve both ends of each edge.
        var nodeIdMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var boundaryIdByKey = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        var boundaryOrder = 0;

        // Boundaries are inserted in plan order, and a parent is found only if it was inserted
        // earlier, so the plan must list parents before children. A child listed first gets no
        // parent.
        foreach (var boundary in plan.Boundaries)
        {
            int? parentId = boundary.ParentKey is not null && boundaryIdByKey.TryGetValue(boundary.ParentKey, out var parent) ? parent : null;

            var insertedBoundaryId = await CreateBoundaryAsync(
                diagramId,
                SanitizeAlias($"l3_{boundary.Key}_{plan.Subject.Id}")!,
                boundary.DisplayName,
                boundary.BoundaryType,
                boundaryOrder++,
                BuildBoundaryGenerationKey(C4DiagramType.ServiceComponent, diagramSubjectKey, boundary.Key),
                parentId,
                boundary.TypeLabel,
                boundary.IsSubject);

            // A later boundary with the same key overwrites the id, so children inserted after it
            // attach to the newer boundary.
            boundaryIdByKey[boundary.Key] = insertedBoundaryId;
        }

        (C4NodeEntityType EntityType, int EntityId)? addressBinding = null;
        // The endpoint binding is looked up once and is only set when repository artifacts are
        // requested and a matching endpoint has an id.
        if (generateGallerelRepositoryArtifacts)
        {
            var logAgentSourceId = ResolveLogAgentSourceId(topology);
            var endpoint = MatchEndPoint(plan.Subject, logAgentSourceId);
            if (endpoint?.EndPointId is { } endPointId)
            {
                addressBinding = (C4NodeEntityType.EndPoint, endPointId);
            }
        }

        var nodeOrder = 0;

        foreach (var node in plan.Nodes)
        {
            // A node whose boundary key is unknown or null is placed with no boundary.
            int? boundaryId = node.BoundaryKey is not null && boundaryIdByKey.TryGetValue(node.BoundaryKey, out var boundary) ? boundary : null;
            var isNeighbour = node.Role == ServiceComponentRole.Neighbour;
            // Repository artifacts are only requested for neighbour nodes, never for the subject's
            // own nodes.
            var shouldCreateRepositoryArtifact = isNeighbour && generateGallerelRepositoryArtifacts;
            // Only neighbour nodes of type Orchestration, compared ignoring case, get the bound
            // contract label; every other node passes null.
            var boundContractLabel = isNeighbour &&
                string.Equals(node.Node.NodeType, "Orchestration", StringComparison.OrdinalIgnoreCase)
                    ? "BizTalk Service"
                    : null;

            var insertedNodeId = await InsertNodeAsync(
                diagramId,
                setId,
                node.Node,
                boundaryId,
                node.ElementKind,
                nodeOrder++,
                shouldCreateRepositoryArtifact,
                boundContractLabel,
                bindingOverride: node.Role == ServiceComponentRole.Address ? addressBinding : null);

            // A duplicate node id keeps the last inserted id, so connectors attach to that one.
            nodeIdMap[node.Node.Id] = insertedNodeId;
        }

        // Topology nodes come before planned nodes, so when both share an id, ignoring case,
        // First() keeps the topology version. Planned nodes fill in only the ids the topology
        // lacks.
        var insertableNodes = topology.Nodes
            .Concat(plan.Nodes.Select(planned => planned.Node))
            .GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

        // Only the plan's flows become connectors, and each flow needs both ends in nodeIdMap.
        await CreateConnectorsFromEdgesAsync(diagramId, plan.Flows, nodeIdMap, insertableNodes, generateGallerelRepositoryArtifacts);
        return nodeIdMap;
    }

    private static string BuildPipelineStepLabel(BizTalkTopologyNodeDto ownerNode, bool isSend, string stageName)
    {
        // For example, label "BizTalk - Sales/OrderIn", receive side and stage "Decode" give
        // "Rcv:OrderIn · Decode".
        var direction = isSend ? "Snd" : "Rcv";
        var owner = ShortenStepOwnerToken(ownerNode.Label);
        return string.Create(CultureInfo.InvariantCulture, $"{direction}:{owner} · {stageName}");
    }

    private static string ShortenStepOwnerToken(string? ownerLabel)
    {
        // A missing or blank owner label falls back to "Port".
        if (string.IsNullOrWhiteSpace(ownerLabel))
            return "Port";

        var token = ownerLabel.Trim();
        // The prefix "BizTalk - " is 10 characters long, which is why the slice starts at 10.
        if (token.StartsWith("BizTalk - ", StringComparison.OrdinalIgnoreCase))
            token = token[10..].Trim();

        // Only the last non-empty slash segment is kept. A label made only of slashes gives no
        // segments and keeps the trimmed token.
        var segments = token.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (segments.Length > 0)
            token = segments[^1];

        // The result is at most 28 characters: a 30-character token becomes its first 25
        // characters plus "...".
        return token.Length <= 28
            ? token
            : string.Create(CultureInfo.InvariantCulture, $"{token[..25]}...");
    }

    /// <summary>
    /// Create rows in **dbo.C4DiagramConnector** from topology edge listing. Only edges whose both
    /// endpoints resolved to an inserted node are persisted.
    /// </summary>
    private async Task CreateConnectorsFromEdgesAsync(
        int diagramId, IEnumerable<BizTalkTopologyEdgeDto> edges, Dictionary<string, int> nodeIdMap,
        IReadOnlyDictionary<string, BizTalkTopologyNodeDto>? topologyNodesById = null,
        bool generateGallerelRepositoryArtifacts = false)
    {
        // Cache shared by every edge in this call, so each node's message type is resolved at most
        // once per call.
        var messageTypeState = new MessageTypeResolutionState { topologyNodesById = topologyNodesById, messageTypeIdByNodeId = new(StringComparer.OrdinalIgnoreCase), generateGallerelRepositoryArtifacts = generateGallerelRepositoryArtifacts };
        // Sorting by source, target, type and label, ignoring case, makes the insert order the
        // same whatever order the edges arrive in.
        foreach (var edge in edges.OrderBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(edge => edge.EdgeType, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(edge => edge.Label, StringComparer.OrdinalIgnoreCase))
        {
            // Edges with an end that was never inserted are skipped without error.
            if (!nodeIdMap.TryGetValue(edge.SourceId, out var sourceId) ||
                !nodeIdMap.TryGetValue(edge.TargetId, out var targetId))
                continue;

            var connector = new C4DiagramConnectorModel
            {
                C4DiagramId = diagramId,
                SourceC4DiagramNodeId = sourceId,
                TargetC4DiagramNodeId = targetId,
                Label = edge.Label ?? edge.EdgeType,
                Protocol = edge.Technology,
                MessageTypeId = ResolveEdgeMessageTypeId(edge, ref messageTypeState),
                Direction = ResolveConnectorDirection(edge),
                RelOrder = int.TryParse(edge.Properties?.GetValueOrDefault(RelOrderEdgePropertyKey),
                    NumberStyles.Integer, CultureInfo.InvariantCulture, out var relOrder)
                    ? relOrder
                    : null,
                IsDashed = IsConfigurationOrReferenceEdge(edge.EdgeType)
                           || BizTalkRouteTopologyEdges.IsDashedByProperty(edge),
                GenerationSource = GenerationSourceBizTalk
            };

            // Connectors are inserted one at a time, in sorted order, all under the same
            // correlation id.
            await _diagramService.InsertConnectorAsync(connector, _generationCorrelationId);
        }
    }

    /// <summary>
    /// Build component-diagram connector specs from filtered topology edges plus routing projection.
    /// </summary>
    private List<BizTalkTopologyEdgeDto> BuildComponentConnectorEdges(
        BizTalkTopologyGraphDto topology)
    {
        // Starts from edges allowed on component diagrams and drops edges that link to
        // message-type nodes; message flow comes back through the connectors added next.
        var candidateEdges = topology.Edges
            .Where(edge => ShouldPersistEdge(edge, C4DiagramType.ServiceComponent))
            .Where(edge => !IsMessageTypeNodeEdge(edge.EdgeType))
            .ToList();
        candidateEdges.AddRange(BuildComponentMessageTypeFlowConnectors(topology));
        // Pair keys of all edges so far; filter-derived connectors are only added for pairs not
        // yet present.
        var existingEdgeKeys = candidateEdges.Select(BuildConnectorPairKey).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Send ports and send port groups are both checked for a filter expression.
        foreach (var sendPort in GetOrderedNodes(topology, "SendPort", "SendPortGroup"))
        {
            var filterExpression = ResolveFilterExpression(sendPort);
            if (string.IsNullOrWhiteSpace(filterExpression))
                continue;

            // When the filter sources cannot be resolved, the issue is logged and this port adds
            // no connectors, while the loop goes on.
            if (!TryResolveFilterSources(topology, sendPort, filterExpression, out var filterSources, out var issueReason, out var isDegraded))
            {
                LogFilterResolutionIssue(topology, sendPort, filterExpression, issueReason, isDegraded);
                continue;
            }

            foreach (var filterSource in filterSources)
            {
                var connectorKey = BuildConnectorPairKey(filterSource.Id, sendPort.Id);
                // HashSet.Add returns false for a key already present, so an existing edge or an
                // earlier filter source wins and no duplicate connector is made.
                if (!existingEdgeKeys.Add(connectorKey))
                    continue;

                // Synthetic edge from the filter source to the send port; it carries the filter
                // text as a property so later steps can show it.
                candidateEdges.Add(new BizTalkTopologyEdgeDto
                {
                    SourceId = filterSource.Id,
                    TargetId = sendPort.Id,
                    EdgeType = FilterConnectorEdgeType,
                    Label = FilterConnectorLabel,
                    Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        [FilterExpressionPropertyKey] = filterExpression!
                    }
                });
            }
        }

        return candidateEdges;
    }

    /// <summary>
    /// Build connector specs for context (L2) diagrams from the persisted topology edges.
    /// </summary>
    public static List<BizTalkTopologyEdgeDto> BuildContainerConnectorEdges(BizTalkTopologyGraphDto topology)
    {
        // These lookup maps are filled in one pass over all edges, before any edge is expanded.
        var locationsByReceivePort = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var mapsByReceivePort = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var mapsBySendPort = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var inputMessageTypesByMap = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var outputMessageTypesByMap = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        // map-input and inbound-message-type edges are stored by their target, because the message
        // type is the source of those edges.
        var inboundMessageTypesByLocation = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        foreach (var edge in topology.Edges)
        {
            // A C# string switch compares exactly, so only these exact edge types fill the maps;
            // other types are ignored here.
            switch (edge.EdgeType)
            {
                case "has-receive-location":
                    AddToListMap(locationsByReceivePort, edge.SourceId, edge.TargetId);
                    break;
                case "receiveport-map":
                    AddToListMap(mapsByReceivePort, edge.SourceId, edge.TargetId);
                    break;
                case "sendport-map":
                    AddToListMap(mapsBySendPort, edge.SourceId, edge.TargetId);
                    break;
                case "map-input":
                    AddToListMap(inputMessageTypesByMap, edge.TargetId, edge.SourceId);
                    break;
                case "map-output":
                    AddToListMap(outputMessageTypesByMap, edge.SourceId, edge.TargetId);
                    break;
                case "inbound-message-type":
                    AddToListMap(inboundMessageTypesByLocation, edge.TargetId, edge.SourceId);
                    break;
            }
        }

        // Receive port ids, ignoring case; only routing edges leaving one of these get
        // message-type candidates.
        var receivePortIds = topology.Nodes
            .Where(node => string.Equals(node.NodeType, "ReceivePort", StringComparison.OrdinalIgnoreCase))
            .Select(node => node.Id)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var result = new List<BizTalkTopologyEdgeDto>();
        // One set shared by every TryAddConnector call in this pass.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var state = new TopologyTunnelState { mapsByReceivePort = mapsByReceivePort, mapsBySendPort = mapsBySendPort, outputMessageTypesByMap = outputMessageTypesByMap, inputMessageTypesByMap = inputMessageTypesByMap, inboundMessageTypesByLocation = inboundMessageTypesByLocation, locationsByReceivePort = locationsByReceivePort, receivePortIds = receivePortIds, seen = seen, result = result };

        foreach (var edge in topology.Edges.Where(edge => ShouldPersistEdge(edge, C4DiagramType.DistributionItem)))
        {
            // Only routes-to and activation-filter edges that start at a receive port count as
            // receive-port routing.
            var isReceivePortRouting = (string.Equals(edge.EdgeType, "routes-to", StringComparison.OrdinalIgnoreCase)
                                        || string.Equals(edge.EdgeType, "activation-filter", StringComparison.OrdinalIgnoreCase))
                                       && receivePortIds.Contains(edge.SourceId);

            // Each end may expand to several ids, and every source-target pair of the expansions
            // is considered.
            foreach (var sourceNodeId in ResolveDataSourceIds(edge.SourceId, ref state))
            {
                foreach (var targetNodeId in ResolveDataSourceIds(edge.TargetId, ref state))
                {
                    // Candidates are looked up from the original receive port id as well as the
                    // expanded pair; other edges get none.
                    var messageTypeCandidates = isReceivePortRouting
                        ? ResolveTunnelMessageTypes(edge.SourceId, sourceNodeId, targetNodeId, ref state)
                        : [];

                    // With no candidate, the pair still gets one connector with no message type.
                    if (messageTypeCandidates.Count == 0)
                    {
                        AddTunnelEdge(edge, sourceNodeId, targetNodeId, null, ref state);
                        continue;
                    }

                    // With candidates, one connector is tried per message type, so a pair can
                    // yield several connectors.
                    foreach (var messageTypeNodeId in messageTypeCandidates)
                    {
                        AddTunnelEdge(edge, sourceNodeId, targetNodeId, messageTypeNodeId, ref state);
                    }
                }
            }
        }

        return result;
    }

    private static bool IsMessageTypeNodeEdge(string edgeType)
    {
        // A null edge type counts as not message-type related; the comparisons ignore case.
        return edgeType is not null
            && (string.Equals(edgeType, "map-input", StringComparison.OrdinalIgnoreCase)
                || string.Equals(edgeType, "map-output", StringComparison.OrdinalIgnoreCase)
                || string.Equals(edgeType, "map-source-schema", StringComparison.OrdinalIgnoreCase)
                || string.Equals(edgeType, "map-target-schema", StringComparison.OrdinalIgnoreCase)
                || string.Equals(edgeType, "inbound-message-type", StringComparison.OrdinalIgnoreCase)
                || string.Equals(edgeType, "outbound-message-type", StringComparison.OrdinalIgnoreCase));
    }
}
