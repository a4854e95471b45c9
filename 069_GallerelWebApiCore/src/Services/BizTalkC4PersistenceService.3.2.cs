/*
 * Turns a BizTalk topology graph into C4 diagram connectors and builds short labels for pipeline
 * steps. For Component diagrams, BuildComponentConnectorEdges puts together three kinds of edges.
 * The first kind is topology edges kept for the diagram, minus map and message-type links. The
 * second is synthesized port-to-map-to-port flow edges. The third is filter-derived edges from a
 * receive port or orchestration to a send port. A case-insensitive pair-key set stops filter edges
 * from repeating pairs already present. CreateConnectorsFromEdgesAsync then sorts whatever edges
 * it is given. It inserts one connector per edge whose two endpoints both have persisted node ids,
 * all under the shared generation correlation id.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    /// <summary>
    /// Reads the pipeline node's PipelineType property: "Send" in any case gives "Snd", and any
    /// other value, a missing key or null Properties gives "Rcv". For example, owner "BizTalk -
    /// App/SendOrders" with stage "Encode" yields "Snd:SendOrders · Encode".
    /// </summary>
    private static string BuildPipelineStepLabel(
        BizTalkTopologyNodeDto ownerNode,
        BizTalkTopologyNodeDto pipelineNode,
        string stageName)
    {
        var pipelineType = pipelineNode.Properties?.GetValueOrDefault("PipelineType");
        var direction = string.Equals(pipelineType, "Send", StringComparison.OrdinalIgnoreCase) ? "Snd" : "Rcv";
        var ownerToken = ShortenStepOwnerToken(ownerNode.Label);
        return $"{direction}:{ownerToken} · {stageName}";
    }

    /// <summary>
    /// Reduces an owner label to a short token in steps: trim it, drop a leading "BizTalk - ", keep
    /// the last non-empty '/' segment, then cap the length. A blank or whitespace label becomes
    /// "Port".
    /// </summary>
    private static string ShortenStepOwnerToken(string ownerLabel)
    {
        if (string.IsNullOrWhiteSpace(ownerLabel))
        {
            return "Port";
        }

        var token = ownerLabel.Trim();
        if (token.StartsWith("BizTalk - ", StringComparison.OrdinalIgnoreCase))
        {
            // 10 is the length of the "BizTalk - " prefix; trimming again removes any spaces after
            // it.
            token = token[10..].Trim();
        }

        var parts = token.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // A token made only of slashes or spaces splits into nothing, so the trimmed token is kept
        // as it is.
        if (parts.Length > 0)
        {
            token = parts[^1];
        }

        const int MaxLen = 28;
        // A 30-character token becomes its first 25 characters plus "...", which is exactly 28
        // characters; tokens of 28 or fewer characters pass through unchanged.
        if (token.Length > MaxLen)
        {
            return $"{token[..(MaxLen - 3)]}...";
        }

        return token;
    }

    private async Task CreateConnectorsFromEdgesAsync(
        int diagramId,
        IEnumerable<BizTalkTopologyEdgeDto> edges,
        Dictionary<string, int> nodeIdMap,
        IReadOnlyDictionary<string, BizTalkTopologyNodeDto> topologyNodesById = null,
        bool generateGallerelRepositoryArtifacts = false)
    {
        // Cache one MessageType id per node so it is resolved only once across edges.
        var messageTypeIdByNodeId = new Dictionary<string, int?>(StringComparer.OrdinalIgnoreCase);

        // Sorting by source, target, edge type and label, all ignoring case, makes the insert
        // order the same whatever order the edges arrive in.
        foreach (var edge in edges
                     .OrderBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(edge => edge.EdgeType, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(edge => edge.Label, StringComparer.OrdinalIgnoreCase))
        {
            // Edges whose source or target was never given a persisted node id are skipped
            // silently, so nodeIdMap must already hold every node that should get connectors.
            if (nodeIdMap.TryGetValue(edge.SourceId, out var sourceNodeId) &&
                nodeIdMap.TryGetValue(edge.TargetId, out var targetNodeId))
            {
                var connector = new C4DiagramConnectorModel
                {
                    C4DiagramId = diagramId,
                    SourceC4DiagramNodeId = sourceNodeId,
                    TargetC4DiagramNodeId = targetNodeId,
                    Label = edge.Label ?? edge.EdgeType,
                    Protocol = edge.Technology,
                    MessageTypeId = ResolveMessageTypeIdForConnector(
                        edge, topologyNodesById, messageTypeIdByNodeId, generateGallerelRepositoryArtifacts),
                    Direction = MapEdgeTypeToDirection(edge),
                    IsDashed = IsConfigurationOrReferenceEdge(edge.EdgeType),
                    GenerationSource = GenerationSourceBizTalk
                };

                // Each insert is awaited before the next begins, so connectors are written one at
                // a time in sorted order.
                await _diagramService.InsertConnectorAsync(connector, _generationCorrelationId);
            }
        }
    }

    private List<BizTalkTopologyEdgeDto> BuildComponentConnectorEdges(BizTalkTopologyGraphDto topology)
    {
        var connectorEdges = topology.Edges
            .Where(edge => ShouldPersistEdge(edge, C4DiagramType.Component))
            .Where(edge => !IsMessageTypeNodeEdge(edge.EdgeType))
            .ToList();

        connectorEdges.AddRange(BuildComponentMessageTypeFlowConnectors(topology));

        // The key set is built after the synthesized edges are added, so a filter connector is
        // dropped when any earlier edge already links the same pair.
        var existingPairs = connectorEdges
            .Select(BuildConnectorPairKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Only send ports and send port groups with a non-blank filter expression can gain
        // filter-derived connectors.
        foreach (var sendTarget in GetOrderedNodes(topology, "SendPort", "SendPortGroup"))
        {
            var filterExpression = ResolveFilterExpression(sendTarget);
            if (string.IsNullOrWhiteSpace(filterExpression))
            {
                continue;
            }

            if (!TryResolveFilterSources(topology, sendTarget, filterExpression, out var resolvedSources, out var issue, out var isAmbiguous))
            {
                // When resolution fails, the send target gets no filter connector; the issue text
                // and the ambiguity flag go to the logger, and the loop continues.
                LogFilterResolutionIssue(topology, sendTarget, filterExpression, issue, isAmbiguous);
                continue;
            }

            foreach (var resolvedSource in resolvedSources)
            {
                var connectorPairKey = BuildConnectorPairKey(resolvedSource.Id, sendTarget.Id);
                // HashSet.Add returns false for a pair that is already present. That also stops a
                // later send target from adding a second edge between the same two nodes.
                if (!existingPairs.Add(connectorPairKey))
                {
                    continue;
                }

                connectorEdges.Add(new BizTalkTopologyEdgeDto
                {
                    SourceId = resolvedSource.Id,
                    TargetId = sendTarget.Id,
                    EdgeType = FilterConnectorEdgeType,
                    Label = FilterConnectorLabel,
                    Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        [FilterExpressionPropertyKey] = filterExpression
                    }
                });
            }
        }

        return connectorEdges;
    }

    private static bool IsMessageTypeNodeEdge(string edgeType)
    {
        // A null edge type counts as not a message-type edge.
        return edgeType is not null
            && (string.Equals(edgeType, "map-input", StringComparison.OrdinalIgnoreCase)
                || string.Equals(edgeType, "map-output", StringComparison.OrdinalIgnoreCase)
                || string.Equals(edgeType, "map-source-schema", StringComparison.OrdinalIgnoreCase)
                || string.Equals(edgeType, "map-target-schema", StringComparison.OrdinalIgnoreCase)
                || string.Equals(edgeType, "inbound-message-type", StringComparison.OrdinalIgnoreCase)
                || string.Equals(edgeType, "outbound-message-type", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Synthesizes ReceivePort -> Map -> SendPort connectors for every map, tagged with the map's
    /// input and output message types, since message-type nodes are hidden from Component diagrams.
    /// </summary>
    private static List<BizTalkTopologyEdgeDto> BuildComponentMessageTypeFlowConnectors(BizTalkTopologyGraphDto topology)
    {
        // ToDictionary throws if two nodes share an id, compared ignoring case.
        var nodeById = topology.Nodes.ToDictionary(node => node.Id, StringComparer.OrdinalIgnoreCase);

        var receivePortByLocation = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var locationsByInboundMessageType = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var sendPortsByOutboundMessageType = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        // Map -> message types.
        var inputTypesByMap = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var outputTypesByMap = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        // Map -> ports that apply it.
        var transformMapsByReceivePort = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var transformMapsBySendPort = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        // Builds lookup indexes in one pass, keyed as the code reads each edge. Receive location
        // gives its port; message type gives locations from inbound edges; message type gives send
        // ports from outbound edges. Map gives input types and output types; map gives receive
        // ports or send ports from the transform edges. Edge types not listed here are ignored.
        foreach (var edge in topology.Edges)
        {
            if (string.Equals(edge.EdgeType, "has-receive-location", StringComparison.OrdinalIgnoreCase))
            {
                // If a location has several has-receive-location edges, the last one wins.
                receivePortByLocation[edge.TargetId] = edge.SourceId;
                continue;
            }

            if (string.Equals(edge.EdgeType, "inbound-message-type", StringComparison.OrdinalIgnoreCase))
            {
                AddToListMap(locationsByInboundMessageType, edge.SourceId, edge.TargetId);
                continue;
            }

            if (string.Equals(edge.EdgeType, "outbound-message-type", StringComparison.OrdinalIgnoreCase))
            {
                AddToListMap(sendPortsByOutboundMessageType, edge.TargetId, edge.SourceId);
                continue;
            }

            if (string.Equals(edge.EdgeType, "map-input", StringComparison.OrdinalIgnoreCase))
            {
                AddToListMap(inputTypesByMap, edge.TargetId, edge.SourceId);
                continue;
            }

            if (string.Equals(edge.EdgeType, "map-output", StringComparison.OrdinalIgnoreCase))
            {
                AddToListMap(outputTypesByMap, edge.SourceId, edge.TargetId);
                continue;
            }

            if (string.Equals(edge.EdgeType, "receiveport-map", StringComparison.OrdinalIgnoreCase))
            {
                AddToListMap(transformMapsByReceivePort, edge.TargetId, edge.SourceId);
                continue;
            }

            if (string.Equals(edge.EdgeType, "sendport-map", StringComparison.OrdinalIgnoreCase))
            {
                AddToListMap(transformMapsBySendPort, edge.TargetId, edge.SourceId);
            }
        }

        var synthesizedEdges = new List<BizTalkTopologyEdgeDto>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Fall back to the only receive/send port on the canvas when there is exactly one.
        var defaultReceivePortId = SingleNodeIdOfType(topology, "ReceivePort");
        var defaultSendPortId = SingleNodeIdOfType(topology, "SendPort");

        // Once any receiveport-map edge exists, every map takes its receive-port sources only from
        // those links, and a map without one gets none. Inference from message types happens only
        // when no such edge exists in the graph; send ports follow the same rule.
        var transformReceivePortIds = transformMapsByReceivePort.Count > 0;
        var transformSendPortIds = transformMapsBySendPort.Count > 0;

        // Maps are found only through map-input or map-output edges, so a map with neither gets no
        // synthesized connectors.
        var mapIds = inputTypesByMap.Keys
            .Concat(outputTypesByMap.Keys)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        foreach (var mapId in mapIds)
        {
            var inputTypeIds = inputTypesByMap.GetValueOrDefault(mapId) ?? new List<string>();
            var outputTypeIds = outputTypesByMap.GetValueOrDefault(mapId) ?? new List<string>();

            List<string> receivePortSources;
            if (transformReceivePortIds)
            {
                receivePortSources = (transformMapsByReceivePort.GetValueOrDefault(mapId) ?? new List<string>()).ToList();
            }
            else
            {
                // Example: map M has input type T, T is inbound to location L, and L belongs to
                // port P, so the sources become [P]. Locations with no known port drop out.
                receivePortSources = inputTypeIds
                    .SelectMany(messageTypeId => locationsByInboundMessageType.GetValueOrDefault(messageTypeId) ?? new List<string>())
                    .Select(locationId => receivePortByLocation.GetValueOrDefault(locationId))
                    .Where(receivePortId => !string.IsNullOrWhiteSpace(receivePortId))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                if (receivePortSources.Count == 0)
                {
                    // If no inbound location maps to a port, the location ids themselves become
                    // the sources.
                    receivePortSources = inputTypeIds
                        .SelectMany(messageTypeId => locationsByInboundMessageType.GetValueOrDefault(messageTypeId) ?? new List<string>())
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .ToList();
                }

                // This is reached only when both inference steps found nothing, and it works only
                // if the graph has exactly one ReceivePort node.
                if (receivePortSources.Count == 0 && defaultReceivePortId is not null)
                {
                    receivePortSources = [defaultReceivePortId];
                }
            }

            List<string> sendPortSources;
            if (transformSendPortIds)
            {
                sendPortSources = (transformMapsBySendPort.GetValueOrDefault(mapId) ?? new List<string>()).ToList();
            }
            else
            {
                // Send ports come straight from outbound message types, falling back to the only
                // SendPort node when none are found.
                sendPortSources = outputTypeIds
                    .SelectMany(messageTypeId => sendPortsByOutboundMessageType.GetValueOrDefault(messageTypeId) ?? new List<string>())
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                if (sendPortSources.Count == 0 && defaultSendPortId is not null)
                {
                    sendPortSources = [defaultSendPortId];
                }
            }

            // Each source port gets one call per input type with 2 and one per output type with 3.
            // With 1 receive port, 2 input types and 1 output type, that is 3 calls. The same seen
            // set is passed to every call for all maps.
            foreach (var receivePortId in receivePortSources)
            {
                foreach (var inputTypeId in inputTypeIds)
                {
                    AddSynthesizedComponentEdge(synthesizedEdges, seen, receivePortId, mapId, inputTypeId, 2, nodeById);
                }

                foreach (var outputTypeId in outputTypeIds)
                {
                    AddSynthesizedComponentEdge(synthesizedEdges, seen, receivePortId, mapId, outputTypeId, 3, nodeById);
                }
            }

            // Send-side edges run from the map to the port, the reverse direction of the receive
            // side.
            foreach (var sendPortId in sendPortSources)
            {
                foreach (var inputTypeId in inputTypeIds)
                {
                    AddSynthesizedComponentEdge(synthesizedEdges, seen, mapId, sendPortId, inputTypeId, 2, nodeById);
                }

                foreach (var outputTypeId in outputTypeIds)
                {
                    AddSynthesizedComponentEdge(synthesizedEdges, seen, mapId, sendPortId, outputTypeId, 3, nodeById);
                }
            }
        }

        return synthesizedEdges;
    }

    private static void AddToListMap(Dictionary<string, List<string>> map, string key, string value)
    {
        // Creates the list the first time a key is seen; repeated values are kept, not merged.
        if (!map.TryGetValue(key, out var list))
        {
            list = new List<string>();
            map[key] = list;
        }
        list.Add(value);
    }

    /// <summary>Returns the id of the only node of the given type, or null when there is none or more than one.</summary>
    private static string SingleNodeIdOfType(BizTalkTopologyGraphDto topology, string nodeType)
    {
        string found = null;
        foreach (var node in topology.Nodes)
        {
            if (!string.Equals(node.NodeType, nodeType, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Returns as soon as a second match appears, without scanning the remaining nodes.
            if (found is not null)
            {
                return null;
            }

            found = node.Id;
        }

        return found;
    }

    /// <summary>
    /// Parses the expression and groups its criteria by source kind. Each group must narrow to
    /// exactly one node of its kind, and a single failing group fails the whole call. isAmbiguous
    /// is true only when a group matched several nodes. On success, there is one source per kind.
    /// </summary>
    private static bool TryResolveFilterSources(
        BizTalkTopologyGraphDto topology,
        BizTalkTopologyNodeDto sendTarget,
        string filterExpression,
        out List<BizTalkTopologyNodeDto> resolvedSources,
        out string issue,
        out bool isAmbiguous)
    {
        // Outputs are set first so every failure path returns an empty list. On a parse failure
        // the issue comes from the parser.
        resolvedSources = [];
        issue = string.Empty;
        isAmbiguous = false;

        if (!TryParseSupportedFilterExpression(filterExpression, out var criteria, out issue))
        {
            return false;
        }

        foreach (var criteriaGroup in criteria.GroupBy(criterion => criterion.SourceKind))
        {
            // Source kinds other than ReceivePort and Orchestration get no candidates, so they
            // always end in the no-match failure below.
            var candidates = criteriaGroup.Key switch
            {
                FilterSourceKind.ReceivePort => GetOrderedNodes(topology, "ReceivePort"),
                FilterSourceKind.Orchestration => GetOrderedNodes(topology, "Orchestration"),
                _ => new List<BizTalkTopologyNodeDto>()
            };

            foreach (var criterion in criteriaGroup)
            {
                // Each criterion filters what earlier criteria left, so all criteria in a group
                // must hold together. The result is re-sorted by label then id each time, so
                // candidates[0] and the ambiguity message have a fixed order.
                candidates = candidates
                    .Where(candidate => MatchesFilterCriterion(candidate, criterion))
                    .OrderBy(candidate => candidate.Label, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(candidate => candidate.Id, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }

            if (candidates.Count == 0)
            {
                issue = $"Skipped filter-derived connector for '{sendTarget.Label}': no {criteriaGroup.Key} matched supported criteria in '{filterExpression}'.";
                return false;
            }

            if (candidates.Count > 1)
            {
                isAmbiguous = true;
                // The message lists distinct matched labels sorted ignoring case, so nodes that
                // share a label appear once.
                issue = $"Skipped filter-derived connector for '{sendTarget.Label}': supported criteria in '{filterExpression}' matched multiple {criteriaGroup.Key} nodes ({string.Join(", ", candidates.Select(candidate => candidate.Label).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(label => label, StringComparer.OrdinalIgnoreCase))}).";
                return false;
            }

            resolvedSources.Add(candidates[0]);
        }

        // Sources are sorted by label then id, so filter connectors for one send target are added
        // in a fixed order.
        resolvedSources = resolvedSources
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // An expression that parses into no criteria gives no groups, so the call returns false
        // with no sources.
        return resolvedSources.Count > 0;
    }
}
