/*
 * Caches catalogued endpoints per log agent and creates or completes one transport contract per
 * service, message type and endpoint, logging any failure instead of throwing it. The contract's
 * name and description come from the topology nodes, and the endpoint address is masked before it
 * goes into the description. Message type ids for edges are resolved once per node id and kept in
 * a caller-supplied state, so later edges reuse the result. Further helpers pick message types and
 * data sources for derived tunnel edges, add each derived edge only once, and collect distinct
 * terms.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using BizTalkTopologyEdgeDto = Gallerel.WebApiCore.ApiControllers.Dtos.BizTalkTopologyEdgeDto;
using BizTalkTopologyNodeDto = Gallerel.WebApiCore.ApiControllers.Dtos.BizTalkTopologyNodeDto;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    /// <summary>Loads (or reuses) the EndPoints catalogued under the given LogAgentId, indexed by (Name + URI).</summary>
    protected virtual Dictionary<string, EndPoint> LoadEndPointsForSource(int logAgentSourceId)
    {
        // The result is cached per source id and never refreshed here, so later changes to the
        // endpoint catalogue are not seen by this instance.
        if (_endPointsBySourceId.TryGetValue(logAgentSourceId, out var cached)) return cached;
        var result = new Dictionary<string, EndPoint>(StringComparer.Ordinal);
        if (_endPointManager is not null)
        {
            // Only endpoints belonging to a LogAgent with this id are requested.
            var endPoints = _endPointManager.GetAll(-1, -1, "", null, null, new LogAgent { LogAgentId = logAgentSourceId }, null, "");
            // Entries without an id, name or URI are skipped. Because the key is lower-cased,
            // TryAdd keeps the first endpoint whose name and URI match another's in any casing.
            foreach (var ep in endPoints) if (ep?.EndPointId is not null && !string.IsNullOrWhiteSpace(ep.Name) && !string.IsNullOrWhiteSpace(ep.URI)) result.TryAdd(BuildEndPointIdentityKey(ep.Name, ep.URI), ep);
        }
        // An empty result is also cached, so with no endpoint manager the source keeps resolving
        // to no endpoints.
        _endPointsBySourceId[logAgentSourceId] = result;
        return result;
    }
    public static string BuildEndPointIdentityKey(string name, string uri) => string.Create(CultureInfo.InvariantCulture, $"{name.Trim().ToLowerInvariant()}\u0001{uri.Trim().ToLowerInvariant()}");
    /// <summary>Creates or completes the Transport Contract for one Service/message type/endpoint triple, at most once per triple; failures are logged, never thrown.</summary>
    /// <returns>True when a Transport Contract was stored/updated.</returns>
    private bool CompleteTransportContract(int serviceId, int messageTypeId, EndPoint endPoint, int endPointId, BizTalkTopologyNodeDto endpointNode, BizTalkTopologyNodeDto messageTypeNode, Guid correlationId)
    {
        // The triple is recorded before the call is attempted, so a triple that later fails is not
        // attempted again while this set holds it.
        if (_transportContractManager is null || !_syncedTransportContractKeys.Add((serviceId, messageTypeId, endPointId))) return false;
        var name = BuildTransportContractName(endpointNode, endPoint, messageTypeNode);
        try
        {
            var action = _transportContractManager.CompleteInService(serviceId, name, BuildTransportContractDescription(endpointNode, endPoint, messageTypeNode), messageTypeId, endPointId, correlationId);
            _logger.LogDebug("Transport Contract '{Name}' on Service {ServiceId} (MessageTypeId={MessageTypeId}, EndPointId={EndPointId}): {Action}.", name, serviceId, messageTypeId, endPointId, action);
            // Any outcome other than Unchanged counts as stored, which lets callers count the
            // changes.
            return action != TransportContractCompletionAction.Unchanged;
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Failed to create or complete Transport Contract '{Name}' on Service {ServiceId} (MessageTypeId={MessageTypeId}, EndPointId={EndPointId}).", name, serviceId, messageTypeId, endPointId);
            return false;
        }
    }
    private static string BuildTransportContractName(BizTalkTopologyNodeDto endpointNode, EndPoint endPoint, BizTalkTopologyNodeDto messageTypeNode)
    {
        var (endPointName, _) = ResolveEndPointIdentity(endpointNode);
        // The label falls back in order: the catalogued endpoint's name, the name resolved from
        // the node, the node label, then the literal "Endpoint".
        var endpointLabel = endPoint?.Name ?? endPointName ?? endpointNode.Label ?? "Endpoint";
        // The message type node's label is used first, then its MessageType property, then the
        // literal "MessageType".
        var messageTypeLabel = string.IsNullOrWhiteSpace(messageTypeNode.Label) ? messageTypeNode.Properties?.GetValueOrDefault("MessageType") ?? "MessageType" : messageTypeNode.Label;
        var name = $"{endpointLabel} - {messageTypeLabel}";
        // Names longer than 256 characters are cut to their first 256, so a 300-character name
        // keeps characters 0 to 255.
        return name.Length <= 256 ? name : name[..256];
    }
    private static string BuildTransportContractDescription(BizTalkTopologyNodeDto endpointNode, EndPoint endPoint, BizTalkTopologyNodeDto messageTypeNode)
    {
        var messageTypeName = messageTypeNode.Properties?.GetValueOrDefault("MessageType") ?? messageTypeNode.Label ?? "unknown";
        var endpointName = endPoint?.Name ?? endpointNode.Label ?? "unknown";
        // The address is taken from the catalogued URI, then the node's Address property, then its
        // PrimaryAddress property. It is masked before use so the raw address never reaches the
        // description.
        var rawUri = endPoint?.URI ?? endpointNode.Properties?.GetValueOrDefault("Address") ?? endpointNode.Properties?.GetValueOrDefault("PrimaryAddress") ?? "unknown";
        var maskedUri = SensitiveValueScanner.Default.MaskAddress(rawUri, out _);
        return string.Create(CultureInfo.InvariantCulture, $"Auto-generated by Gallerel from BizTalk topology generation. Message Type: {messageTypeName}. Endpoint: {endpointName} ({maskedUri}).");
    }
    private static readonly string[] SupportedFilterExpressionPropertyKeys = ["FilterExpression", "Filter", "SubscriptionFilter", "SubscriptionExpression"];
    /// <summary>
    /// Matches exactly one clause in the form property == or = quoted value, where the property is
    /// bracketed or dotted, and the value is single-quoted, optionally prefixed by N, or
    /// double-quoted, with a doubled quote standing for one quote.
    /// </summary>
    private static readonly Regex SupportedFilterClauseRegex = new(@"^\s*(?<property>(?:\[[^\]]+\]|[\w\.]+))\s*(?<operator>==|=)\s*(?<value>N?'(?:[^']|'')*'|""(?:[^""]|"""")*"")\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
    private int? ResolveEdgeMessageTypeId(BizTalkTopologyEdgeDto edge, ref MessageTypeResolutionState state)
    {
        if (state.topologyNodesById is null) return null;
        var messageTypeNodeId = edge.Properties?.GetValueOrDefault(MessageTypeNodeEdgePropertyKey);
        // An explicit message type node property wins. Next, map-input and inbound edges use their
        // source and map-output and outbound edges use their target. Otherwise whichever end is a
        // MessageType node is used, with the source checked first.
        if (string.IsNullOrWhiteSpace(messageTypeNodeId)) messageTypeNodeId = (string.Equals(edge.EdgeType, "map-input", StringComparison.OrdinalIgnoreCase) || string.Equals(edge.EdgeType, "inbound-message-type", StringComparison.OrdinalIgnoreCase)) ? edge.SourceId : (string.Equals(edge.EdgeType, "map-output", StringComparison.OrdinalIgnoreCase) || string.Equals(edge.EdgeType, "outbound-message-type", StringComparison.OrdinalIgnoreCase)) ? edge.TargetId : state.topologyNodesById.TryGetValue(edge.SourceId, out var sourceNode) && string.Equals(sourceNode.NodeType, "MessageType", StringComparison.OrdinalIgnoreCase) ? edge.SourceId : state.topologyNodesById.TryGetValue(edge.TargetId, out var targetNode) && string.Equals(targetNode.NodeType, "MessageType", StringComparison.OrdinalIgnoreCase) ? edge.TargetId : null;
        if (string.IsNullOrWhiteSpace(messageTypeNodeId)) return null;
        if (state.messageTypeIdByNodeId.TryGetValue(messageTypeNodeId, out var cached)) return cached;
        // A missing node is cached as null, so repeated edges skip the lookup.
        if (!state.topologyNodesById.TryGetValue(messageTypeNodeId, out var messageTypeNode)) { state.messageTypeIdByNodeId[messageTypeNodeId] = null; return null; }
        // The resolved id is cached per node id, so each message type node is resolved or created
        // at most once per state.
        var resolved = ResolveOrCreateMessageTypeId(messageTypeNode, state.generateGallerelRepositoryArtifacts); state.messageTypeIdByNodeId[messageTypeNodeId] = resolved; return resolved;
    }
    internal static int ResolveConnectorDirection(BizTalkTopologyEdgeDto edge) => edge.Properties?.GetValueOrDefault(ConnectorDirectionPropertyKey) is { } direction && int.TryParse(direction, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 1; // missing or unparsable defaults to 1
    /// <summary>
    /// Comparison ignores case. Distinct keeps the first spelling it sees, so ["b", "A", "a"]
    /// becomes ["A", "b"].
    /// </summary>
    internal static List<string> DistinctSorted(IEnumerable<string> values) => [.. values.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(value => value, StringComparer.OrdinalIgnoreCase)];
    /// <summary>
    /// A port without maps, or a map without message types, adds nothing to the result.
    /// </summary>
    internal static List<string> CollectMessageTypesForPort(IReadOnlyDictionary<string, List<string>> mapsByPort, IReadOnlyDictionary<string, List<string>> messageTypesByMap, string portId) => DistinctSorted((mapsByPort.GetValueOrDefault(portId) ?? []).SelectMany(mapId => messageTypesByMap.GetValueOrDefault(mapId) ?? []));
    private static List<string> ResolveTunnelMessageTypes(string receivePortId, string locationId, string sendTargetId, ref TopologyTunnelState state)
    {
        // Sources are tried in order: output types of maps on the receive port, then the inbound
        // types at the location, then input types of maps on the send target. The last may still
        // be empty.
        var mapOutput = CollectMessageTypesForPort(state.mapsByReceivePort, state.outputMessageTypesByMap, receivePortId); if (mapOutput.Count > 0) return mapOutput;
        var inbound = DistinctSorted(state.inboundMessageTypesByLocation.GetValueOrDefault(locationId) ?? []); if (inbound.Count > 0) return inbound;
        return CollectMessageTypesForPort(state.mapsBySendPort, state.inputMessageTypesByMap, sendTargetId);
    }
    private static List<string> ResolveDataSourceIds(string nodeId, ref TopologyTunnelState state)
    {
        // Ids that are not receive ports pass through unchanged. A receive port without locations
        // yields an empty list.
        if (!state.receivePortIds.Contains(nodeId)) return [nodeId];
        return DistinctSorted(state.locationsByReceivePort.GetValueOrDefault(nodeId) ?? []); // one data source per transport location on a Receive Port
    }
    private static void AddTunnelEdge(BizTalkTopologyEdgeDto template, string sourceId, string targetId, string messageTypeNodeId, ref TopologyTunnelState state)
    {
        // Self-loops, compared ignoring case, are dropped. Duplicates are also dropped, keyed by
        // source, target, edge type, label and message type node.
        if (string.Equals(sourceId, targetId, StringComparison.OrdinalIgnoreCase) || !state.seen.Add(string.Join('\u0001', sourceId, targetId, template.EdgeType, template.Label, messageTypeNodeId))) return;
        // The template's properties are copied, so setting the message type node never changes the
        // template.
        var properties = template.Properties is null ? new(StringComparer.OrdinalIgnoreCase) : new Dictionary<string, string>(template.Properties, StringComparer.OrdinalIgnoreCase); if (messageTypeNodeId is not null) properties[MessageTypeNodeEdgePropertyKey] = messageTypeNodeId;
        state.result.Add(new() { SourceId = sourceId, TargetId = targetId, EdgeType = template.EdgeType, Label = template.Label, Technology = template.Technology, Properties = properties });
    }
    /// <summary>
    /// Terms are trimmed and kept once each, with case ignored. The first spelling stays and later
    /// ones in other casings are dropped.
    /// </summary>
    private static void AddTerm(string value, ref EvalState state) { if (string.IsNullOrWhiteSpace(value)) return; var trimmed = value.Trim(); if (trimmed.Length > 0 && !state.terms.Contains(trimmed, StringComparer.OrdinalIgnoreCase)) state.terms.Add(trimmed); }
    /// <summary>
    /// ParentKey links a boundary to its enclosing boundary's Key, and IsSubject marks the subject
    /// boundary.
    /// </summary>
    public sealed record ServiceComponentBoundary(string Key, string DisplayName, C4BoundaryType BoundaryType, string? TypeLabel = null, string? ParentKey = null, bool IsSubject = false);
    /// <summary>
    /// BoundaryKey names the ServiceComponentBoundary whose Key this node sits in.
    /// </summary>
    public sealed record ServiceComponentNode(BizTalkTopologyNodeDto Node, C4ElementKind ElementKind, ServiceComponentRole Role, string BoundaryKey);
    // The per-run state the helpers above carry by ref.
    private struct MessageTypeResolutionState
    {
        public IReadOnlyDictionary<string, BizTalkTopologyNodeDto> topologyNodesById;
        public Dictionary<string, int?> messageTypeIdByNodeId;
        public bool generateGallerelRepositoryArtifacts;
    }
    private struct TopologyTunnelState
    {
        public IReadOnlyDictionary<string, List<string>> mapsByReceivePort, mapsBySendPort, outputMessageTypesByMap, inputMessageTypesByMap, inboundMessageTypesByLocation, locationsByReceivePort;
        public ISet<string> receivePortIds;
        public HashSet<string> seen;
        public List<BizTalkTopologyEdgeDto> result;
    }
    private struct EvalState
    {
        public List<string> terms;
    }
}
