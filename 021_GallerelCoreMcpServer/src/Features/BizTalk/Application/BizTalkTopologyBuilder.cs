/*
 * Builds a node-and-edge graph of one BizTalk application from management queries and, when asked,
 * enriches it with tracked runtime activity. BuildTopologyAsync loads every artifact list, creates
 * application nodes, then one node kind at a time. Each node builder returns a case-insensitive
 * index from an application-and-name key to a node id, and the later edge builders resolve names
 * only through those indexes. Send and receive addresses are normalized into shared
 * external-endpoint nodes. Runtime evidence is written into node properties and then drives
 * "runtime-flow" edges along the bound paths. One node list, id set, edge list and edge-key set
 * are threaded through every step to keep ids and edges unique.
 */
using System.Text.RegularExpressions;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Assembles a simplified BizTalk message-flow topology from BizTalk binding metadata
/// and optional DTA runtime activity. The graph captures send ports, receive ports,
/// orchestrations, pipelines, and maps as interconnected nodes.
/// </summary>
public sealed class BizTalkTopologyBuilder : IBizTalkTopologyBuilder
{
    /// <summary>
    /// Passed with a 0 to every list query below; each artifact kind is fetched with a single call,
    /// so this bounds how many items of one kind can reach the graph.
    /// </summary>
    private const int MaxItems = 10_000;

    /// <summary>
    /// Supplies the static binding metadata that every node and most edges come from.
    /// </summary>
    private readonly IBizTalkManagementQueryService _queryService;
    /// <summary>
    /// Used only when DTA edges are requested, to read per-service instance counts and message type
    /// usage.
    /// </summary>
    private readonly IBizTalkTrackingQueryService _trackingService;
    /// <summary>
    /// Used only during the DTA step, to look up endpoints with log-point rollups that are matched
    /// against receive locations, send ports and external endpoints.
    /// </summary>
    private readonly IBizTalkGallerelCorrelationService _correlationService;
    private readonly ILogger<BizTalkTopologyBuilder> _logger;

    /// <summary>
    /// Initializes the topology builder.
    /// </summary>
    public BizTalkTopologyBuilder(
        IBizTalkManagementQueryService queryService,
        IBizTalkTrackingQueryService trackingService,
        IBizTalkGallerelCorrelationService correlationService,
        ILogger<BizTalkTopologyBuilder> logger)
    {
        _queryService = queryService;
        _trackingService = trackingService;
        _correlationService = correlationService;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<BizTalkTopologyGraph?> BuildTopologyAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        bool includeDtaEdges,
        CancellationToken ct = default)
    {
        // A missing overview is the only way this method returns null, and it returns before any
        // list query runs; the overview also supplies the primary node's description and
        // IsSystem/IsDefault flags.
        var overview = await _queryService.GetApplicationOverviewAsync(environment, applicationName, ct);
        if (overview is null)
            return null;

        // The queries run one after another, not in parallel; includeReferencedApplications lets
        // each list carry artifacts owned by other applications, which is why every DTO's
        // ApplicationName is used below.
        var receivePorts = await _queryService.ListReceivePortsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var receiveLocations = await _queryService.ListReceiveLocationsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var sendPorts = await _queryService.ListSendPortsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var sendPortGroups = await _queryService.ListSendPortGroupsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var orchestrations = await _queryService.ListOrchestrationsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var maps = await _queryService.ListMapsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var schemas = await _queryService.ListSchemasAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var pipelines = await _queryService.ListPipelinesAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        // May be null; the three binding-based edge builders each return early on a null mapping
        // list, so their edges are simply absent.
        var bindings = await _queryService.GetBindingsExplanationAsync(environment, applicationName, includeReferencedApplications, ct);
        var referencedAppNames = await _queryService.GetReferencedApplicationNamesAsync(environment, applicationName, ct);
        // Outbound maps per send port; used only to link send ports to the message type their map
        // produces.
        var sendPortOutboundMaps = await _queryService.ListSendPortOutboundMapsAsync(environment, applicationName, includeReferencedApplications, ct);

        // nodeIds and edgeKeys mirror nodes and edges so that duplicates are rejected in constant
        // time; every add path checks the set before appending to the list.
        var nodes = new List<TopologyNode>();
        var edges = new List<TopologyEdge>();
        // Ids are compared case-insensitively, so two artifacts whose sanitized ids differ only in
        // case collapse into one node.
        var nodeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var edgeKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Maps application name to node id; the artifact builders index it directly, so every
        // owning application must be registered here before any artifact node is created.
        var applicationNodeIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // ── Application node ──
        EnsureApplicationNode(nodes, nodeIds, applicationNodeIds, applicationName, applicationName, overview);

        // ── Referenced application nodes ──
        foreach (var refApp in referencedAppNames)
        {
            // Referenced applications get no overview, so their nodes carry no description or
            // system flags.
            var refNodeId = EnsureApplicationNode(nodes, nodeIds, applicationNodeIds, refApp, applicationName, null);
            // AppAlias of the primary name equals the id EnsureApplicationNode gave the primary
            // node, so this edge starts at the primary application; the key set drops repeats.
            TryAddEdge(edges, edgeKeys, AppAlias(applicationName), refNodeId, "references", "references", null, null);
        }

        // ── Applications owning the listed artifacts ──
        foreach (var artifactApplication in EnumerateArtifactApplications(
            applicationName,
            referencedAppNames,
            receivePorts.Select(item => item.ApplicationName),
            receiveLocations.Select(item => item.ApplicationName),
            sendPorts.Select(item => item.ApplicationName),
            sendPortGroups.Select(item => item.ApplicationName),
            orchestrations.Select(item => item.ApplicationName),
            maps.Select(item => item.ApplicationName),
            schemas.Select(item => item.ApplicationName),
            pipelines.Select(item => item.ApplicationName)))
        {
            var isPrimary = artifactApplication.Equals(applicationName, StringComparison.OrdinalIgnoreCase);
            // Only the primary name receives the overview; for any other owner a "references" edge
            // from the primary node is added, which duplicates the one above when the owner was
            // already a referenced application and is then dropped by the key set.
            var artifactAppNodeId = EnsureApplicationNode(nodes, nodeIds, applicationNodeIds, artifactApplication, applicationName, isPrimary ? overview : null);
            if (!isPrimary)
                TryAddEdge(edges, edgeKeys, AppAlias(applicationName), artifactAppNodeId, "references", "references", null, null);
        }

        // ── Receive ports ──
        var receivePortIndex = AddReceivePortNodes(nodes, nodeIds, edges, edgeKeys, applicationNodeIds, applicationName, receivePorts);

        // ── Receive locations ──
        var receiveLocationIndex = AddReceiveLocationNodes(nodes, nodeIds, edges, edgeKeys, applicationNodeIds, applicationName, receiveLocations, receivePortIndex);

        // ── Send ports ──
        var sendPortIndex = AddSendPortNodes(nodes, nodeIds, edges, edgeKeys, applicationNodeIds, applicationName, sendPorts);

        // ── Send port groups ──
        var sendPortGroupIndex = AddSendPortGroupNodes(nodes, nodeIds, edges, edgeKeys, applicationNodeIds, applicationName, sendPortGroups);

        // ── Orchestrations ──
        var orchestrationIndex = AddOrchestrationNodes(nodes, nodeIds, edges, edgeKeys, applicationNodeIds, applicationName, orchestrations);

        // ── Maps ──
        var mapIndex = AddMapNodes(nodes, nodeIds, edges, edgeKeys, applicationNodeIds, applicationName, maps);

        // ── Schemas / Message Types ──
        var messageTypeIndex = AddSchemaNodes(nodes, nodeIds, edges, edgeKeys, applicationNodeIds, applicationName, schemas);

        // ── Pipelines ──
        var pipelineIndex = AddPipelineNodes(nodes, nodeIds, edges, edgeKeys, applicationNodeIds, applicationName, pipelines);

        // ── Receive port → receive location wiring ──
        AddReceivePortLocationMembershipEdges(edges, edgeKeys, bindings?.ReceivePortMappings, receivePortIndex, receiveLocationIndex);

        // ── Send port group membership ──
        AddSendPortGroupMembershipEdges(edges, edgeKeys, bindings?.SendPortGroupMemberships, sendPortGroupIndex, sendPortIndex);

        // ── Orchestration bindings (inferred port→orchestration edges) ──
        AddOrchestrationBindingEdges(edges, edgeKeys, bindings?.OrchestrationBindings, receivePortIndex, orchestrationIndex, sendPortIndex, sendPortGroupIndex);

        // ── Map → SourceSchema / TargetSchema ──
        AddMapSchemaEdges(edges, edgeKeys, maps, mapIndex, messageTypeIndex);

        // ── Receive location → message type (from disassembler pipeline) ──
        AddReceiveLocationMessageTypeEdges(edges, edgeKeys, receiveLocations, receiveLocationIndex, messageTypeIndex);

        // ── Send port → output message type ──
        AddSendPortMessageTypeEdges(edges, edgeKeys, sendPortOutboundMaps, sendPortIndex, messageTypeIndex);

        // ── Pipeline usage edges (receive location → pipeline, send port → pipeline) ──
        AddPipelineUsageEdges(edges, edgeKeys, receiveLocations, receiveLocationIndex, sendPorts, sendPortIndex, pipelineIndex);

        // ── DTA runtime edges (optional) ──
        var hasDtaActivity = false;
        // When DTA is not requested, no tracking or correlation call is made and the scope reports
        // no DTA activity.
        if (includeDtaEdges)
        {
            hasDtaActivity = await AddDtaRuntimeEdgesAsync(nodes, edges, edgeKeys, environment, applicationName, ct);
        }

        // Counts are taken after the DTA step, so they include any DtaService nodes and
        // runtime-flow edges it added.
        var narrative = BuildNarrative(applicationName, referencedAppNames, hasDtaActivity, nodes.Count, edges.Count);
        var scope = new TopologyScopeInfo(applicationName, referencedAppNames, hasDtaActivity, nodes.Count, edges.Count, narrative);

        _logger.LogDebug(
            "Built topology graph for '{Application}': {NodeCount} nodes, {EdgeCount} edges, DTA={HasDta}",
            applicationName, nodes.Count, edges.Count, hasDtaActivity);

        // Nodes and Edges are the same mutable lists built above, returned without copying.
        return new BizTalkTopologyGraph(
            ApplicationName: applicationName,
            Description: overview.Description,
            IncludesReferencedApplications: includeReferencedApplications,
            Nodes: nodes,
            Edges: edges,
            Scope: scope);
    }

    // ── Artifact node builders ───────────────────────────────────────

    private static Dictionary<string, string> AddReceivePortNodes(
        List<TopologyNode> nodes,
        HashSet<string> nodeIds,
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        IReadOnlyDictionary<string, string> applicationNodeIds,
        string primaryApplicationName,
        List<BizTalkReceivePortDto> ports)
    {
        // Keys are ArtifactKey(application, label); the index is case-insensitive, so "Port1" and
        // "PORT1" in the same application resolve to one node.
        var index = CreateArtifactIndex();
        foreach (var port in ports)
        {
            // Ids combine a kind prefix with sanitized application and port names, e.g.
            // application "App A" and port "In.1" give "rp_App_A_In_1".
            var nodeId = ArtifactAlias("rp", port.ApplicationName, port.Name);
            RegisterArtifact(nodes, nodeIds, index,
                nodeId,
                nodeType: "ReceivePort",
                label: port.Name,
                technology: null,
                description: port.Description,
                properties: CreateArtifactProperties(port.ApplicationName, primaryApplicationName,
                    ("IsTwoWay", port.IsTwoWay.ToString()),
                    ("ReceiveLocationCount", port.ReceiveLocationCount.ToString())));

            // Receive-side edges point from the artifact into the application, while send-side
            // edges further down point from the application out, so edge direction follows message
            // flow.
            TryAddEdge(edges, edgeKeys, nodeId, applicationNodeIds[port.ApplicationName], "receives-into", null, null, null);
        }

        return index;
    }

    private static Dictionary<string, string> AddReceiveLocationNodes(
        List<TopologyNode> nodes,
        HashSet<string> nodeIds,
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        IReadOnlyDictionary<string, string> applicationNodeIds,
        string primaryApplicationName,
        List<BizTalkReceiveLocationDto> locations,
        IReadOnlyDictionary<string, string> receivePortIds)
    {
        var index = CreateArtifactIndex();
        foreach (var loc in locations)
        {
            // Yields an endpoint from the address, or an aggregated per-transport endpoint when
            // only a transport type is known, or null when both are blank.
            var normalizedEndpoint = ResolveExternalEndpoint(loc.Address, loc.TransportType, "Inbound");
            var nodeId = ArtifactAlias("rl", loc.ApplicationName, loc.Name);
            // The transport type wins for Technology; the normalized scheme is used only when the
            // transport type is null.
            RegisterArtifact(nodes, nodeIds, index,
                nodeId,
                nodeType: "ReceiveLocation",
                label: loc.Name,
                technology: loc.TransportType ?? normalizedEndpoint?.Scheme,
                description: null,
                properties: CreateArtifactProperties(loc.ApplicationName, primaryApplicationName,
                    ("Address", loc.Address),
                    ("IsPrimary", loc.IsPrimary.ToString()),
                    ("IsEnabled", loc.IsEnabled.ToString()),
                    ("ReceivePipeline", loc.ReceivePipeline ?? string.Empty),
                    ("SendPipeline", loc.SendPipeline ?? string.Empty),
                    ("ReceivePipelineData", loc.ReceivePipelineData ?? string.Empty),
                    ("NormalizedEndpointIdentity", normalizedEndpoint?.Identity ?? string.Empty),
                    ("NormalizedEndpointDisplayName", normalizedEndpoint?.DisplayName ?? string.Empty),
                    ("EndpointScheme", normalizedEndpoint?.Scheme ?? string.Empty),
                    ("EndpointHost", normalizedEndpoint?.Host ?? string.Empty),
                    ("EndpointAddressFamily", normalizedEndpoint?.AddressFamily ?? string.Empty),
                    ("IsEndpointAggregated", normalizedEndpoint?.IsAggregated.ToString() ?? string.Empty)));

            // Tries the location's own application first and then any application, where the
            // fallback succeeds only if exactly one receive port carries that name.
            var recvPortId = ResolveArtifactId(receivePortIds, loc.ApplicationName, loc.ReceivePortName)
                ?? ResolveArtifactId(receivePortIds, null, loc.ReceivePortName);
            if (recvPortId is not null)
                TryAddEdge(edges, edgeKeys, nodeId, recvPortId, "belongs-to", null, loc.TransportType ?? normalizedEndpoint?.Scheme, null);

            // Added even when the receive port cannot be resolved, so every receive location stays
            // attached to its owning application.
            TryAddEdge(edges, edgeKeys, nodeId, applicationNodeIds[loc.ApplicationName], "receives-into", null, loc.TransportType ?? normalizedEndpoint?.Scheme, null);

            // Locations whose addresses normalize to the same scheme, address family and identity
            // share one external node, so that node can collect ingress edges from several
            // locations.
            if (normalizedEndpoint is not null)
            {
                var externalNodeId = AddExternalEndpointNode(nodes, nodeIds, normalizedEndpoint, "Inbound");
                TryAddEdge(edges, edgeKeys, externalNodeId, nodeId, "ingress-from", normalizedEndpoint.DisplayName, normalizedEndpoint.Scheme, null);
            }
        }

        return index;
    }

    private static Dictionary<string, string> AddSendPortNodes(
        List<TopologyNode> nodes,
        HashSet<string> nodeIds,
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        IReadOnlyDictionary<string, string> applicationNodeIds,
        string primaryApplicationName,
        List<BizTalkSendPortDto> ports)
    {
        var index = CreateArtifactIndex();
        foreach (var port in ports)
        {
            // Primary and secondary transports are normalized separately; either may be null, and
            // each non-null one becomes its own external endpoint edge.
            var primaryEndpoint = ResolveExternalEndpoint(port.PrimaryTransportAddress, port.PrimaryTransportType, "Outbound");
            var secondaryEndpoint = ResolveExternalEndpoint(port.SecondaryTransportAddress, port.SecondaryTransportType, "Outbound");
            var nodeId = ArtifactAlias("sp", port.ApplicationName, port.Name);
            // Only the primary endpoint's details feed Technology and the unprefixed Endpoint*
            // properties; the secondary ones are stored under the Secondary-named keys that
            // correlation matching also reads.
            RegisterArtifact(nodes, nodeIds, index,
                nodeId,
                nodeType: "SendPort",
                label: port.Name,
                technology: port.PrimaryTransportType ?? primaryEndpoint?.Scheme,
                description: port.Description,
                properties: CreateArtifactProperties(port.ApplicationName, primaryApplicationName,
                    ("Status", port.Status),
                    ("IsDynamic", port.IsDynamic.ToString()),
                    ("PrimaryAddress", port.PrimaryTransportAddress ?? string.Empty),
                    ("SecondaryAddress", port.SecondaryTransportAddress ?? string.Empty),
                    ("SendPipeline", port.SendPipeline ?? string.Empty),
                    ("ReceivePipeline", port.ReceivePipeline ?? string.Empty),
                    ("NormalizedEndpointIdentity", primaryEndpoint?.Identity ?? string.Empty),
                    ("NormalizedEndpointDisplayName", primaryEndpoint?.DisplayName ?? string.Empty),
                    ("EndpointScheme", primaryEndpoint?.Scheme ?? string.Empty),
                    ("EndpointHost", primaryEndpoint?.Host ?? string.Empty),
                    ("EndpointAddressFamily", primaryEndpoint?.AddressFamily ?? string.Empty),
                    ("IsEndpointAggregated", primaryEndpoint?.IsAggregated.ToString() ?? string.Empty),
                    ("NormalizedSecondaryEndpointIdentity", secondaryEndpoint?.Identity ?? string.Empty),
                    ("NormalizedSecondaryEndpointDisplayName", secondaryEndpoint?.DisplayName ?? string.Empty),
                    ("SecondaryEndpointScheme", secondaryEndpoint?.Scheme ?? string.Empty),
                    ("SecondaryEndpointHost", secondaryEndpoint?.Host ?? string.Empty),
                    ("SecondaryEndpointAddressFamily", secondaryEndpoint?.AddressFamily ?? string.Empty),
                    ("IsSecondaryEndpointAggregated", secondaryEndpoint?.IsAggregated.ToString() ?? string.Empty)));

            // Points from the application to the send port, the opposite direction to the
            // receive-side edges.
            TryAddEdge(edges, edgeKeys, applicationNodeIds[port.ApplicationName], nodeId, "sends-to", null, port.PrimaryTransportType ?? primaryEndpoint?.Scheme, null);

            if (primaryEndpoint is not null)
            {
                var externalNodeId = AddExternalEndpointNode(nodes, nodeIds, primaryEndpoint, "Outbound");
                TryAddEdge(edges, edgeKeys, nodeId, externalNodeId, "egress-to", primaryEndpoint.DisplayName, primaryEndpoint.Scheme, null);
            }

            if (secondaryEndpoint is not null)
            {
                var externalNodeId = AddExternalEndpointNode(nodes, nodeIds, secondaryEndpoint, "Outbound");
                // A distinct edge type keeps the backup transport apart from the primary
                // "egress-to" edge; the runtime step groups both types per send port.
                TryAddEdge(edges, edgeKeys, nodeId, externalNodeId, "egress-fallback-to", secondaryEndpoint.DisplayName, secondaryEndpoint.Scheme, null);
            }
        }

        return index;
    }

    private static Dictionary<string, string> AddSendPortGroupNodes(
        List<TopologyNode> nodes,
        HashSet<string> nodeIds,
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        IReadOnlyDictionary<string, string> applicationNodeIds,
        string primaryApplicationName,
        List<BizTalkSendPortGroupDto> groups)
    {
        var index = CreateArtifactIndex();
        foreach (var group in groups)
        {
            // The "spg" prefix keeps group ids apart from send port ids even when a group and a
            // port share a name.
            var nodeId = ArtifactAlias("spg", group.ApplicationName, group.Name);
            RegisterArtifact(nodes, nodeIds, index,
                nodeId,
                nodeType: "SendPortGroup",
                label: group.Name,
                technology: null,
                description: group.Description,
                properties: CreateArtifactProperties(group.ApplicationName, primaryApplicationName,
                    ("Status", group.Status),
                    ("SendPortCount", group.SendPortCount.ToString())));

            // Membership edges to individual send ports come later from bindings; this only links
            // the group to its owning application.
            TryAddEdge(edges, edgeKeys, applicationNodeIds[group.ApplicationName], nodeId, "sends-to", null, null, null);
        }

        return index;
    }

    private static Dictionary<string, string> AddOrchestrationNodes(
        List<TopologyNode> nodes,
        HashSet<string> nodeIds,
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        IReadOnlyDictionary<string, string> applicationNodeIds,
        string primaryApplicationName,
        List<BizTalkOrchestrationDto> orchestrations)
    {
        var index = CreateArtifactIndex();
        foreach (var orch in orchestrations)
        {
            // The label is the orchestration's Name; the DTA step matches tracked service names
            // against this label, not against FullName.
            var nodeId = ArtifactAlias("orch", orch.ApplicationName, orch.Name);
            RegisterArtifact(nodes, nodeIds, index,
                nodeId,
                nodeType: "Orchestration",
                label: orch.Name,
                technology: null,
                description: null,
                properties: CreateArtifactProperties(orch.ApplicationName, primaryApplicationName,
                    ("FullName", orch.FullName),
                    ("Status", orch.Status),
                    ("Host", orch.Host ?? string.Empty),
                    ("AssemblyName", orch.AssemblyName)));

            // Edge from the owning application to the orchestration, so orchestrations from
            // referenced applications hang off their own application node.
            TryAddEdge(edges, edgeKeys, applicationNodeIds[orch.ApplicationName], nodeId, "orchestrates", null, null, null);
        }

        return index;
    }

    private static Dictionary<string, string> AddMapNodes(
        List<TopologyNode> nodes,
        HashSet<string> nodeIds,
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        IReadOnlyDictionary<string, string> applicationNodeIds,
        string primaryApplicationName,
        List<BizTalkMapDto> mapList)
    {
        var index = CreateArtifactIndex();
        foreach (var map in mapList)
        {
            // Maps are indexed by application and Name here; AddMapSchemaEdges later looks them up
            // with the same pair.
            var nodeId = ArtifactAlias("map", map.ApplicationName, map.Name);
            RegisterArtifact(nodes, nodeIds, index,
                nodeId,
                nodeType: "Map",
                label: map.Name,
                technology: null,
                description: null,
                properties: CreateArtifactProperties(map.ApplicationName, primaryApplicationName,
                    ("FullName", map.FullName),
                    ("SourceSchema", map.SourceSchema ?? string.Empty),
                    ("TargetSchema", map.TargetSchema ?? string.Empty),
                    ("AssemblyName", map.AssemblyName)));

            // Source and target schema links are added later, once message-type nodes exist.
            TryAddEdge(edges, edgeKeys, applicationNodeIds[map.ApplicationName], nodeId, "transforms", null, null, null);
        }

        return index;
    }

    private static Dictionary<string, string> AddSchemaNodes(
        List<TopologyNode> nodes,
        HashSet<string> nodeIds,
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        IReadOnlyDictionary<string, string> applicationNodeIds,
        string primaryApplicationName,
        List<BizTalkSchemaDto> schemaList)
    {
        var index = CreateArtifactIndex();
        foreach (var schema in schemaList)
        {
            // Schemas without a message type create no node, so maps or receive locations that
            // name them get no message-type edge.
            if (string.IsNullOrWhiteSpace(schema.MessageType))
                continue;

            var nodeId = ArtifactAlias("mt", schema.ApplicationName, schema.Name);
            // The label is the text after the first '#', e.g. a message type "urn:orders#Order"
            // gives the label "Order"; without '#' the whole message type is used.
            var rootNode = schema.MessageType.IndexOf('#', StringComparison.Ordinal) is var hash && hash >= 0
                ? schema.MessageType[(hash + 1)..]
                : schema.MessageType;

            // RegisterArtifact indexes this node under its root label; the two lines below add the
            // schema Name and the full MessageType as further keys for the same node.
            RegisterArtifact(nodes, nodeIds, index,
                nodeId,
                nodeType: "MessageType",
                label: rootNode,
                technology: null,
                description: null,
                properties: CreateArtifactProperties(schema.ApplicationName, primaryApplicationName,
                    ("MessageType", schema.MessageType),
                    ("DocSpecName", schema.Name),
                    ("FullName", schema.FullName),
                    ("SchemaType", schema.SchemaType),
                    ("AssemblyName", schema.AssemblyName)));

            // Also register by MessageType key so map source/target matching works
            index[ArtifactKey(schema.ApplicationName, schema.Name)] = nodeId;
            // Several keys for one node let map schemas, disassembler DocumentSpecName values and
            // outbound map targets resolve whichever form they carry.
            index[ArtifactKey(schema.ApplicationName, schema.MessageType)] = nodeId;

            TryAddEdge(edges, edgeKeys, applicationNodeIds[schema.ApplicationName], nodeId, "uses-message-type", null, null, null);
        }

        return index;
    }

    private static Dictionary<string, string> AddPipelineNodes(
        List<TopologyNode> nodes,
        HashSet<string> nodeIds,
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        IReadOnlyDictionary<string, string> applicationNodeIds,
        string primaryApplicationName,
        List<BizTalkPipelineDto> pipelineList)
    {
        var index = CreateArtifactIndex();
        foreach (var pipeline in pipelineList)
        {
            var nodeId = ArtifactAlias("pip", pipeline.ApplicationName, pipeline.Name);
            // The pipeline type becomes Technology on the node and on the application edge below.
            RegisterArtifact(nodes, nodeIds, index,
                nodeId,
                nodeType: "Pipeline",
                label: pipeline.Name,
                technology: pipeline.PipelineType,
                description: null,
                properties: CreateArtifactProperties(pipeline.ApplicationName, primaryApplicationName,
                    ("FullName", pipeline.FullName),
                    ("PipelineType", pipeline.PipelineType),
                    ("AssemblyName", pipeline.AssemblyName)));

            TryAddEdge(edges, edgeKeys, applicationNodeIds[pipeline.ApplicationName], nodeId, "uses-pipeline", null, pipeline.PipelineType, null);
        }

        return index;
    }

    // ── Edge builders ───────────────────────────────────────────────

    private static void AddReceivePortLocationMembershipEdges(
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        List<ReceivePortLocationMappingDto>? mappings,
        IReadOnlyDictionary<string, string> receivePortIds,
        IReadOnlyDictionary<string, string> receiveLocationIds)
    {
        // A null list means no bindings explanation was returned; an empty list adds nothing as
        // well.
        if (mappings is null)
            return;
        foreach (var mapping in mappings)
        {
            // Passing null as the owner skips the exact-key lookup and uses only the unique-suffix
            // match, so a receive port name used in two applications is skipped.
            var rpNodeId = ResolveArtifactId(receivePortIds, null, mapping.ReceivePortName);
            if (rpNodeId is null)
                continue;
            foreach (var rl in mapping.ReceiveLocations)
            {
                var rlNodeId = ResolveArtifactId(receiveLocationIds, null, rl.Name);
                if (rlNodeId is null)
                    continue;
                // The edge label is the location name and its technology the mapping's transport
                // type, so the same pair with a different transport type yields a second edge.
                TryAddEdge(edges, edgeKeys, rpNodeId, rlNodeId, "has-receive-location", rl.Name, rl.TransportType, null);
            }
        }
    }

    private static void AddSendPortGroupMembershipEdges(
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        List<SendPortGroupMembershipDto>? memberships,
        IReadOnlyDictionary<string, string> sendPortGroupIds,
        IReadOnlyDictionary<string, string> sendPortIds)
    {
        if (memberships is null)
            return;
        foreach (var membership in memberships)
        {
            // Resolved by name alone, like the other binding-based lookups: group and member names
            // that occur in more than one indexed application produce no edge.
            var spgNodeId = ResolveArtifactId(sendPortGroupIds, null, membership.SendPortGroupName);
            if (spgNodeId is null)
                continue;
            foreach (var spName in membership.SendPortNames)
            {
                var spNodeId = ResolveArtifactId(sendPortIds, null, spName);
                if (spNodeId is null)
                    continue;
                // The runtime step later groups these edges by group id to find the member send
                // ports of a group.
                TryAddEdge(edges, edgeKeys, spgNodeId, spNodeId, "contains-send-port", spName, null, null);
            }
        }
    }

    private static void AddOrchestrationBindingEdges(
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        List<OrchestrationBindingDto>? orchestrationBindings,
        IReadOnlyDictionary<string, string> receivePortIds,
        IReadOnlyDictionary<string, string> orchestrationIds,
        IReadOnlyDictionary<string, string> sendPortIds,
        IReadOnlyDictionary<string, string> sendPortGroupIds)
    {
        if (orchestrationBindings is null)
            return;
        foreach (var orchBinding in orchestrationBindings)
        {
            // Bindings for orchestrations that were not listed, or whose name is ambiguous across
            // applications, are skipped entirely.
            var orchNodeId = ResolveArtifactId(orchestrationIds, null, orchBinding.OrchestrationName);
            if (orchNodeId is null)
                continue;

            // One logical port binding may name a receive port, a send port and a send port group
            // at once; each present name yields its own edge.
            foreach (var portBinding in orchBinding.PortBindings)
            {
                if (!string.IsNullOrWhiteSpace(portBinding.ReceivePortName))
                {
                    var recvNodeId = ResolveArtifactId(receivePortIds, null, portBinding.ReceivePortName);
                    if (recvNodeId is not null)
                        TryAddEdge(edges, edgeKeys, recvNodeId, orchNodeId, "orchestration-binding", portBinding.PortName, portBinding.BindingType, null);
                }

                if (!string.IsNullOrWhiteSpace(portBinding.SendPortName))
                {
                    var spNodeId = ResolveArtifactId(sendPortIds, null, portBinding.SendPortName);
                    if (spNodeId is not null)
                        TryAddEdge(edges, edgeKeys, orchNodeId, spNodeId, "orchestration-binding", portBinding.PortName, portBinding.BindingType, null);
                }

                if (!string.IsNullOrWhiteSpace(portBinding.SendPortGroupName))
                {
                    var spgNodeId = ResolveArtifactId(sendPortGroupIds, null, portBinding.SendPortGroupName);
                    if (spgNodeId is not null)
                        TryAddEdge(edges, edgeKeys, orchNodeId, spgNodeId, "orchestration-binding", portBinding.PortName, portBinding.BindingType, null);
                }
            }
        }
    }

    private static void AddMapSchemaEdges(
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        List<BizTalkMapDto> maps,
        IReadOnlyDictionary<string, string> mapIds,
        IReadOnlyDictionary<string, string> messageTypeIds)
    {
        foreach (var map in maps)
        {
            // Looked up with the map's own application and name, matching the key AddMapNodes
            // registered.
            var mapNodeId = ResolveArtifactId(mapIds, map.ApplicationName, map.Name);
            if (mapNodeId is null)
                continue;

            if (!string.IsNullOrWhiteSpace(map.SourceSchema))
            {
                // The schema is looked up in the map's own application first, then by a unique
                // match across all applications, against any of the schema's Name, root label or
                // MessageType keys.
                var schemaNodeId = ResolveArtifactId(messageTypeIds, map.ApplicationName, map.SourceSchema)
                    ?? ResolveArtifactId(messageTypeIds, null, map.SourceSchema);
                if (schemaNodeId is not null)
                    TryAddEdge(edges, edgeKeys, schemaNodeId, mapNodeId, "map-input", map.SourceSchema, null, null);
            }

            if (!string.IsNullOrWhiteSpace(map.TargetSchema))
            {
                var schemaNodeId = ResolveArtifactId(messageTypeIds, map.ApplicationName, map.TargetSchema)
                    ?? ResolveArtifactId(messageTypeIds, null, map.TargetSchema);
                if (schemaNodeId is not null)
                    TryAddEdge(edges, edgeKeys, mapNodeId, schemaNodeId, "map-output", map.TargetSchema, null, null);
            }
        }
    }

    private static void AddReceiveLocationMessageTypeEdges(
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        List<BizTalkReceiveLocationDto> receiveLocations,
        IReadOnlyDictionary<string, string> receiveLocationIds,
        IReadOnlyDictionary<string, string> messageTypeIds)
    {
        // Parse inbound message type from disassembler pipeline XML (DocumentSpecName property)
        foreach (var loc in receiveLocations)
        {
            // Only locations with pipeline configuration data can name an inbound document spec;
            // others are skipped before any parsing.
            if (string.IsNullOrWhiteSpace(loc.ReceivePipelineData))
                continue;

            var rlNodeId = ResolveArtifactId(receiveLocationIds, loc.ApplicationName, loc.Name);
            if (rlNodeId is null)
                continue;

            // Null when the XML is malformed or has no matching disassembler component with a
            // DocumentSpecName value.
            var docSpec = TryExtractDisassemblerDocSpecName(loc.ReceivePipelineData);
            if (string.IsNullOrWhiteSpace(docSpec))
                continue;

            // The extracted name links to a message-type node only if it equals one of that node's
            // keys, either in the location's application or uniquely elsewhere.
            var mtNodeId = ResolveArtifactId(messageTypeIds, loc.ApplicationName, docSpec)
                ?? ResolveArtifactId(messageTypeIds, null, docSpec);
            if (mtNodeId is not null)
                TryAddEdge(edges, edgeKeys, mtNodeId, rlNodeId, "inbound-message-type", null, null, null);
        }
    }

    /// <summary>
    /// Parses a disassembler pipeline data XML blob and extracts the DocumentSpecName
    /// property from XmlDasmComp or FFDasmComp components.
    /// </summary>
    private static string? TryExtractDisassemblerDocSpecName(string pipelineDataXml)
    {
        try
        {
            // Parsing compares element local names only, so namespaced and unnamespaced pipeline
            // XML are both read.
            var doc = System.Xml.Linq.XDocument.Parse(pipelineDataXml);
            // Components are visited in document order, and the first disassembler with a
            // non-blank DocumentSpecName wins.
            foreach (var component in doc.Descendants().Where(e => e.Name.LocalName == "Component"))
            {
                var rawName = (string?)component.Attribute("Name");
                // Case-insensitive substring tests on the Name attribute, so any component whose
                // name contains XmlDasmComp or FFDasmComp qualifies.
                if (rawName is null || (!rawName.Contains("XmlDasmComp", StringComparison.OrdinalIgnoreCase)
                    && !rawName.Contains("FFDasmComp", StringComparison.OrdinalIgnoreCase)))
                    continue;

                // Look for DocumentSpecName in component properties
                var propsElement = component.Elements().FirstOrDefault(e => e.Name.LocalName == "Properties");
                if (propsElement is null)
                    continue;

                // Only direct children of Properties are checked, and the property name is
                // compared case-insensitively.
                var docSpecProp = propsElement.Elements()
                    .FirstOrDefault(e => string.Equals(e.Name.LocalName, "DocumentSpecName", StringComparison.OrdinalIgnoreCase));
                if (docSpecProp is not null)
                {
                    var value = docSpecProp.Value?.Trim();
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // DocumentSpecName is typically "Namespace.RootName, AssemblyName" —
                        // extract just the fully qualified name (before the comma)
                        var commaIdx = value.IndexOf(',');
                        // Example: "Ns.Root, Ns.Assembly" returns "Ns.Root"; a value with no comma
                        // is returned whole.
                        return commaIdx >= 0 ? value[..commaIdx].Trim() : value;
                    }
                }
            }
        }
        catch (System.Xml.XmlException)
        {
            // Malformed XML — skip silently
        }

        // Reached when nothing matched or the XML could not be parsed.
        return null;
    }

    private static void AddSendPortMessageTypeEdges(
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        List<BizTalkSendPortMapDto> sendPortOutboundMaps,
        IReadOnlyDictionary<string, string> sendPortIds,
        IReadOnlyDictionary<string, string> messageTypeIds)
    {
        foreach (var spMap in sendPortOutboundMaps)
        {
            // Maps with no target schema cannot point at a message type, so they are skipped.
            if (string.IsNullOrWhiteSpace(spMap.TargetSchema))
                continue;

            // The send port is resolved in the map's application first, then by a unique name
            // match across applications.
            var spNodeId = ResolveArtifactId(sendPortIds, spMap.ApplicationName, spMap.SendPortName)
                ?? ResolveArtifactId(sendPortIds, null, spMap.SendPortName);
            if (spNodeId is null)
                continue;

            var mtNodeId = ResolveArtifactId(messageTypeIds, spMap.ApplicationName, spMap.TargetSchema)
                ?? ResolveArtifactId(messageTypeIds, null, spMap.TargetSchema);
            if (mtNodeId is not null)
                TryAddEdge(edges, edgeKeys, spNodeId, mtNodeId, "outbound-message-type", null, null, null);
        }
    }

    private static void AddPipelineUsageEdges(
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        List<BizTalkReceiveLocationDto> receiveLocations,
        IReadOnlyDictionary<string, string> receiveLocationIds,
        List<BizTalkSendPortDto> sendPorts,
        IReadOnlyDictionary<string, string> sendPortIds,
        IReadOnlyDictionary<string, string> pipelineIds)
    {
        // Receive location → receive/send pipeline
        foreach (var loc in receiveLocations)
        {
            // Both loops resolve the artifact with its own application so that same-named
            // locations or ports in different applications each get their own edges.
            var rlNodeId = ResolveArtifactId(receiveLocationIds, loc.ApplicationName, loc.Name);
            if (rlNodeId is null)
                continue;

            // A receive location can reference both a receive and a send pipeline; each becomes a
            // separate edge type, and blank names add nothing.
            AddPipelineUsageEdge(edges, edgeKeys, rlNodeId, loc.ApplicationName, loc.ReceivePipeline, pipelineIds, "uses-receive-pipeline");
            AddPipelineUsageEdge(edges, edgeKeys, rlNodeId, loc.ApplicationName, loc.SendPipeline, pipelineIds, "uses-send-pipeline");
        }

        // Send port → receive/send pipeline
        foreach (var sp in sendPorts)
        {
            var spNodeId = ResolveArtifactId(sendPortIds, sp.ApplicationName, sp.Name);
            if (spNodeId is null)
                continue;

            AddPipelineUsageEdge(edges, edgeKeys, spNodeId, sp.ApplicationName, sp.ReceivePipeline, pipelineIds, "uses-receive-pipeline");
            AddPipelineUsageEdge(edges, edgeKeys, spNodeId, sp.ApplicationName, sp.SendPipeline, pipelineIds, "uses-send-pipeline");
        }
    }

    /// <summary>
    /// Returns true only when tracking reports at least one instance and every step completes; the
    /// result feeds the scope flag and narrative.
    /// </summary>
    private async Task<bool> AddDtaRuntimeEdgesAsync(
        List<TopologyNode> nodes,
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        BizTalkEnvironmentRecord environment,
        string applicationName,
        CancellationToken ct)
    {
        try
        {
            var activity = await _trackingService.GetApplicationActivityAsync(environment, applicationName, ct);
            // With zero instances there is nothing to annotate, so no message usage or correlation
            // queries are made.
            if (activity.TotalInstanceCount == 0)
                return false;

            var messageUsage = await _trackingService.GetMessageTypeUsageAsync(environment, applicationName, ct);
            // Correlation problems never fail this step; that helper turns them into an empty
            // list.
            var correlatedEndpoints = await TryGetCorrelatedEndpointsAsync(environment, ct);

            // Built after all static nodes exist; it is passed along so that DtaService nodes
            // added during annotation are visible to the flow-edge step.
            var nodeById = nodes.ToDictionary(node => node.Id, StringComparer.OrdinalIgnoreCase);
            // Annotation must finish first: the flow-edge step decides on evidence by reading the
            // ObservedLogPointCount properties written here.
            var activityByService = AnnotateRuntimeEvidence(nodes, nodeById, activity, messageUsage, correlatedEndpoints);
            AddEvidenceBackedRuntimeFlowEdges(edges, edgeKeys, nodeById, applicationName, activityByService, messageUsage);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to query DTA runtime edges for '{Application}'. Skipping DTA data.", applicationName);
            return false;
        }
    }

    private async Task<List<EnrichedEndPointDto>> TryGetCorrelatedEndpointsAsync(
        BizTalkEnvironmentRecord environment,
        CancellationToken ct)
    {
        try
        {
            // A null source id means there is no correlation source for this environment, and the
            // result is an empty list rather than an error.
            var sourceId = await _correlationService.ResolveLogAgentSourceIdAsync(environment.LogAgentValueId, ct);
            return sourceId is not null
                ? await _correlationService.GetEnrichedEndPointsAsync(sourceId.Value, ct)
                : [];
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                ex,
                "Failed to resolve Gallerel endpoint correlation for LogAgentValueId {LogAgentValueId}. Continuing with DTA-only runtime evidence.",
                environment.LogAgentValueId);
            // An empty list makes annotation skip endpoint matching, so runtime-flow edges fall
            // back to service-level links.
            return [];
        }
    }

    private static Dictionary<string, DtaServiceActivityDto> AnnotateRuntimeEvidence(
        List<TopologyNode> nodes,
        IDictionary<string, TopologyNode> nodeById,
        DtaApplicationActivitySummaryDto activity,
        IReadOnlyList<DtaMessageTypeUsageDto> messageUsage,
        IReadOnlyList<EnrichedEndPointDto> correlatedEndpoints)
    {
        // Keyed case-insensitively by service name; a later service with the same name replaces an
        // earlier one.
        var activityByService = new Dictionary<string, DtaServiceActivityDto>(StringComparer.OrdinalIgnoreCase);
        foreach (var service in activity.Services)
        {
            activityByService[service.ServiceName] = service;

            // A tracked service is matched to an orchestration node by label, i.e. the
            // orchestration's Name, ignoring case; the first match in node order wins.
            var matchingNode = nodes.FirstOrDefault(node =>
                node.NodeType == "Orchestration"
                && node.Label.Equals(service.ServiceName, StringComparison.OrdinalIgnoreCase));

            if (matchingNode is null)
            {
                // Unmatched services get a synthetic "dta_" node, e.g. "My.Service" becomes
                // "dta_My_Service"; two names that sanitize alike share one node.
                var dtaNodeId = "dta_" + Sanitize(service.ServiceName);
                matchingNode = nodeById.TryGetValue(dtaNodeId, out var existingNode)
                    ? existingNode
                    : new TopologyNode(
                        Id: dtaNodeId,
                        NodeType: "DtaService",
                        Label: service.ServiceName,
                        Technology: null,
                        Description: null,
                        Properties: new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
                // Adds the synthetic node to both the list and the lookup so that later services
                // and the flow-edge step can find it.
                if (!nodeById.ContainsKey(matchingNode.Id))
                {
                    nodes.Add(matchingNode);
                    nodeById[matchingNode.Id] = matchingNode;
                }
            }

            // Writes into the node's existing Properties dictionary, so the counts appear on the
            // returned node without creating a new one.
            SetRuntimeProperties(matchingNode.Properties, service);
        }

        // Returning here also skips the message-summary loop below, so ObservedMessageTypes is
        // written only when correlated endpoints exist.
        if (correlatedEndpoints.Count == 0)
            return activityByService;

        // Only endpoint-like nodes are matched; a node with no matching endpoint keeps no
        // Observed* properties and therefore counts as having no evidence later.
        foreach (var node in nodes.Where(node => node.NodeType is "ReceiveLocation" or "SendPort" or "ExternalEndpoint"))
        {
            var matchedEndpoint = MatchCorrelatedEndpoint(node, correlatedEndpoints);
            if (matchedEndpoint is null)
                continue;

            SetObservedEndpointProperties(node.Properties, matchedEndpoint);
        }

        if (messageUsage.Count > 0)
        {
            // The same application-wide summary of the three most-used document specs is written
            // to every endpoint-like node, not a per-node figure.
            var topMessages = BuildTopMessageSummary(messageUsage, maxItems: 3);
            foreach (var node in nodes.Where(node => node.NodeType is "ReceiveLocation" or "SendPort" or "ExternalEndpoint"))
            {
                // Records the application-wide top message types on each endpoint-like node.
                if (node.Properties is not null)
                    node.Properties["ObservedMessageTypes"] = topMessages;
            }
        }

        return activityByService;
    }

    private static void SetRuntimeProperties(IDictionary<string, string> properties, DtaServiceActivityDto service)
    {
        if (properties is null)
            return;

        // Counts are stored as strings because node properties are string-to-string.
        properties["RuntimeInstanceCount"] = service.InstanceCount.ToString();
        properties["RuntimeCompletedCount"] = service.CompletedCount.ToString();
        properties["RuntimeFailedOrTerminatedCount"] = service.FailedOrTerminatedCount.ToString();
        // The round-trip "O" format keeps the full timestamp, so stored values sort and parse back
        // without loss.
        properties["RuntimeFirstSeen"] = service.FirstSeen.ToString("O");
        properties["RuntimeLastSeen"] = service.LastSeen.ToString("O");
    }

    private static void SetObservedEndpointProperties(IDictionary<string, string> properties, EnrichedEndPointDto endpoint)
    {
        if (properties is null)
            return;

        // ObservedLogPointCount is written only when a rollup exists; HasObservedNodeEvidence
        // needs it to parse to a value above zero.
        if (endpoint.LogPointsRollup is not null)
        {
            properties["ObservedLogPointCount"] = endpoint.LogPointsRollup.Count.ToString();
            if (endpoint.LogPointsRollup.FirstSeen.HasValue)
                properties["ObservedFirstSeen"] = endpoint.LogPointsRollup.FirstSeen.Value.ToString("O");
            if (endpoint.LogPointsRollup.LastSeen.HasValue)
                properties["ObservedLastSeen"] = endpoint.LogPointsRollup.LastSeen.Value.ToString("O");
        }

        // Name and direction are always written, even without a rollup.
        properties["ObservedEndPointName"] = endpoint.Name;
        properties["ObservedDirection"] = endpoint.Direction.ToString();
        // A non-blank default message type overrides the application-wide top message in runtime
        // edge labels for this node.
        if (!string.IsNullOrWhiteSpace(endpoint.DefaultMessageType?.Name))
            properties["ObservedDefaultMessageType"] = endpoint.DefaultMessageType.Name!;
    }

    /// <summary>
    /// Picks the best log-point endpoint for a node by comparing its normalized URI, name and
    /// description with every identifying value the node carries.
    /// </summary>
    private static EnrichedEndPointDto? MatchCorrelatedEndpoint(TopologyNode node, IReadOnlyList<EnrichedEndPointDto> endpoints)
    {
        var candidates = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Label, description and every stored address, identity and display name become
        // candidates; blank values are dropped and the set ignores case.
        AddCandidate(candidates, node.Label);
        AddCandidate(candidates, node.Description);
        AddCandidate(candidates, node.Properties?.GetValueOrDefault("Address"));
        AddCandidate(candidates, node.Properties?.GetValueOrDefault("PrimaryAddress"));
        AddCandidate(candidates, node.Properties?.GetValueOrDefault("SecondaryAddress"));
        AddCandidate(candidates, node.Properties?.GetValueOrDefault("NormalizedEndpointIdentity"));
        AddCandidate(candidates, node.Properties?.GetValueOrDefault("NormalizedSecondaryEndpointIdentity"));
        AddCandidate(candidates, node.Properties?.GetValueOrDefault("NormalizedEndpointDisplayName"));
        AddCandidate(candidates, node.Properties?.GetValueOrDefault("NormalizedSecondaryEndpointDisplayName"));

        // Endpoints without log points are never chosen. Ties on score go to the higher log-point
        // count and then to the alphabetically first name, so the choice does not depend on input
        // order.
        return endpoints
            .Where(endpoint => endpoint.LogPointsRollup?.Count > 0)
            .Select(endpoint => new { Endpoint = endpoint, MatchScore = GetEndpointMatchScore(endpoint, candidates) })
            .Where(candidate => candidate.MatchScore > 0)
            .OrderByDescending(candidate => candidate.MatchScore)
            .ThenByDescending(candidate => candidate.Endpoint.LogPointsRollup!.Count)
            .ThenBy(candidate => candidate.Endpoint.Name, StringComparer.OrdinalIgnoreCase)
            .Select(candidate => candidate.Endpoint)
            .FirstOrDefault();
    }

    /// <summary>
    /// Candidates are normalized the same way as endpoint values so that slash style and case do
    /// not prevent a match.
    /// </summary>
    private static void AddCandidate(ISet<string> candidates, string? value)
    {
        var normalized = NormalizeCorrelationValue(value);
        if (!string.IsNullOrWhiteSpace(normalized))
            candidates.Add(normalized);
    }

    /// <summary>
    /// Returns the strongest single match: 3 for URI, 2 for name, 1 for description, 0 for none;
    /// the first match found wins and no scores are summed.
    /// </summary>
    private static int GetEndpointMatchScore(EnrichedEndPointDto endpoint, IReadOnlySet<string> candidates)
    {
        var uri = NormalizeCorrelationValue(endpoint.URI);
        if (!string.IsNullOrWhiteSpace(uri) && candidates.Contains(uri))
            return 3;

        var name = NormalizeCorrelationValue(endpoint.Name);
        if (!string.IsNullOrWhiteSpace(name) && candidates.Contains(name))
            return 2;

        var description = NormalizeCorrelationValue(endpoint.Description);
        if (!string.IsNullOrWhiteSpace(description) && candidates.Contains(description))
            return 1;

        return 0;
    }

    /// <summary>
    /// Null, empty and whitespace inputs give null, which AddCandidate and the score checks treat
    /// as no value.
    /// </summary>
    private static string? NormalizeCorrelationValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;

        var normalized = value.Trim().Replace('/', '\\');
        return normalized.ToLowerInvariant();
    }

    /// <summary>
    /// Adds runtime-flow edges only where static bindings and observed log points agree, and
    /// otherwise falls back to one edge per tracked service.
    /// </summary>
    private static void AddEvidenceBackedRuntimeFlowEdges(
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        IReadOnlyDictionary<string, TopologyNode> nodeById,
        string applicationName,
        IReadOnlyDictionary<string, DtaServiceActivityDto> activityByService,
        IReadOnlyList<DtaMessageTypeUsageDto> messageUsage)
    {
        // Each collection is materialized before the loop below adds edges, so the snapshots hold
        // only static edges and enumerating them is unaffected by new runtime-flow edges.
        var orchestrationBindings = edges
            .Where(edge => edge.EdgeType == "orchestration-binding")
            .Where(edge =>
                nodeById.TryGetValue(edge.SourceId, out var source) && source.NodeType == "ReceivePort"
                && nodeById.TryGetValue(edge.TargetId, out var target) && target.NodeType == "Orchestration")
            .ToList();

        var orchestrationOutputs = edges
            .Where(edge => edge.EdgeType == "orchestration-binding")
            .Where(edge =>
                nodeById.TryGetValue(edge.SourceId, out var source) && source.NodeType == "Orchestration"
                && nodeById.TryGetValue(edge.TargetId, out var target) && target.NodeType is "SendPort" or "SendPortGroup")
            .ToList();

        // Receive port id to its location ids, taken from binding membership edges only;
        // receive-location-to-port "belongs-to" edges are not used here.
        var receiveLocationsByPort = edges
            .Where(edge => edge.EdgeType == "has-receive-location")
            .GroupBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.Select(edge => edge.TargetId).ToList(),
                StringComparer.OrdinalIgnoreCase);

        var sendPortsByGroup = edges
            .Where(edge => edge.EdgeType == "contains-send-port")
            .GroupBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.Select(edge => edge.TargetId).ToList(),
                StringComparer.OrdinalIgnoreCase);

        // Per receive location, its inbound external endpoints, ordered by evidence score and then
        // by endpoint id.
        var ingressEndpointsByLocation = edges
            .Where(edge => edge.EdgeType == "ingress-from")
            .GroupBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group
                    .OrderByDescending(GetRuntimeEdgeEvidenceScore)
                    .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                    .ToList(),
                StringComparer.OrdinalIgnoreCase);

        // Primary and fallback egress edges are pooled per send port, so either can carry the
        // observed outbound delivery.
        var egressBySendPort = edges
            .Where(edge => edge.EdgeType is "egress-to" or "egress-fallback-to")
            .GroupBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group
                    .OrderByDescending(GetRuntimeEdgeEvidenceScore)
                    .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
                    .ToList(),
                StringComparer.OrdinalIgnoreCase);

        // Set by any specific path, including through the ref parameter of
        // AddObservedOutboundEdges; the fallback runs only when it stays false.
        var addedSpecificFlow = false;

        // Services with the most instances go first, with ties broken by name; this fixes the
        // order runtime-flow edges appear in.
        foreach (var activity in activityByService.Values.OrderByDescending(service => service.InstanceCount).ThenBy(service => service.ServiceName, StringComparer.OrdinalIgnoreCase))
        {
            // Only services matched to a real orchestration take part in specific flows;
            // DtaService nodes are reached only by the fallback.
            var orchestration = nodeById.Values.FirstOrDefault(node =>
                node.NodeType == "Orchestration"
                && node.Label.Equals(activity.ServiceName, StringComparison.OrdinalIgnoreCase));
            if (orchestration is null)
                continue;

            // Keeps receive ports bound to this orchestration that have at least one receive
            // location with observed log points, each counted once.
            var receivePortIds = orchestrationBindings
                .Where(binding => binding.TargetId.Equals(orchestration.Id, StringComparison.OrdinalIgnoreCase))
                .Select(binding => binding.SourceId)
                .Where(receivePortId => HasObservedReceiveEvidence(receivePortId, nodeById, receiveLocationsByPort))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            foreach (var receivePortId in receivePortIds)
            {
                if (receiveLocationsByPort.TryGetValue(receivePortId, out var receiveLocationIds))
                {
                    // Locations without their own observed evidence are skipped even when their
                    // port qualifies.
                    foreach (var receiveLocationId in receiveLocationIds.Where(id => HasObservedNodeEvidence(id, nodeById)))
                    {
                        if (ingressEndpointsByLocation.TryGetValue(receiveLocationId, out var ingressEdges))
                        {
                            // Takes the first inbound endpoint that also has observed evidence;
                            // without one, no ingress edge is added but the location edge below
                            // still is.
                            var ingressEdge = ingressEdges.FirstOrDefault(edge => HasObservedNodeEvidence(edge.SourceId, nodeById));
                            if (ingressEdge is not null)
                            {
                                TryAddEdge(
                                    edges,
                                    edgeKeys,
                                    ingressEdge.SourceId,
                                    receiveLocationId,
                                    "runtime-flow",
                                    BuildRuntimeEdgeLabel("Observed inbound traffic", ingressEdge.Technology, activity, messageUsage, nodeById[receiveLocationId]),
                                    ingressEdge.Technology,
                                    CreateRuntimeEdgeProperties("Ingress"));
                                addedSpecificFlow = true;
                            }
                        }

                        TryAddEdge(
                            edges,
                            edgeKeys,
                            receiveLocationId,
                            receivePortId,
                            "runtime-flow",
                            BuildRuntimeEdgeLabel("Observed receive location processing", nodeById[receiveLocationId].Technology, activity, messageUsage, nodeById[receiveLocationId]),
                            nodeById[receiveLocationId].Technology,
                            CreateRuntimeEdgeProperties("Ingress"));
                        addedSpecificFlow = true;
                    }
                }

                // Added for each qualifying port, whether or not any location edge was added,
                // since the port itself passed the evidence filter.
                TryAddEdge(
                    edges,
                    edgeKeys,
                    receivePortId,
                    orchestration.Id,
                    "runtime-flow",
                    BuildRuntimeEdgeLabel("Observed orchestration activation", null, activity, messageUsage, nodeById[receivePortId]),
                    null,
                    CreateRuntimeEdgeProperties("Processing"));
                addedSpecificFlow = true;
            }

            // Outbound targets are not evidence-filtered: every bound send port or group of a
            // matched orchestration gets a hand-off edge.
            var outboundTargets = orchestrationOutputs
                .Where(binding => binding.SourceId.Equals(orchestration.Id, StringComparison.OrdinalIgnoreCase))
                .Select(binding => binding.TargetId)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            foreach (var outboundTargetId in outboundTargets)
            {
                // Guards against binding edges whose target id is not a node.
                if (!nodeById.TryGetValue(outboundTargetId, out var outboundNode))
                    continue;

                TryAddEdge(
                    edges,
                    edgeKeys,
                    orchestration.Id,
                    outboundTargetId,
                    "runtime-flow",
                    BuildRuntimeEdgeLabel("Observed orchestration hand-off", null, activity, messageUsage, outboundNode),
                    null,
                    CreateRuntimeEdgeProperties("Processing"));
                addedSpecificFlow = true;

                // For a group, only member send ports with observed evidence receive routing
                // edges, and each of those continues to its observed egress endpoints.
                if (outboundNode.NodeType == "SendPortGroup" && sendPortsByGroup.TryGetValue(outboundTargetId, out var sendPortIds))
                {
                    foreach (var sendPortId in sendPortIds.Where(id => HasObservedNodeEvidence(id, nodeById)))
                    {
                        TryAddEdge(
                            edges,
                            edgeKeys,
                            outboundTargetId,
                            sendPortId,
                            "runtime-flow",
                            BuildRuntimeEdgeLabel("Observed send-port-group routing", nodeById[sendPortId].Technology, activity, messageUsage, nodeById[sendPortId]),
                            nodeById[sendPortId].Technology,
                            CreateRuntimeEdgeProperties("Egress"));
                        addedSpecificFlow = true;
                        AddObservedOutboundEdges(edges, edgeKeys, nodeById, egressBySendPort, sendPortId, activity, messageUsage, ref addedSpecificFlow);
                    }
                }
                else if (outboundNode.NodeType == "SendPort")
                {
                    AddObservedOutboundEdges(edges, edgeKeys, nodeById, egressBySendPort, outboundTargetId, activity, messageUsage, ref addedSpecificFlow);
                }
            }
        }

        // Any specific path suppresses the fallback for all services, including services that
        // produced no specific edges themselves.
        if (addedSpecificFlow)
            return;

        // Fallback when there are no binding/logpoint markers yet.
        foreach (var activity in activityByService.Values.OrderByDescending(service => service.InstanceCount).ThenBy(service => service.ServiceName, StringComparer.OrdinalIgnoreCase))
        {
            // Uses the orchestration or DtaService node for the service, or builds the same "dta_"
            // id annotation would have created.
            var sourceId = nodeById.Values.FirstOrDefault(node =>
                node.NodeType is "Orchestration" or "DtaService"
                && node.Label.Equals(activity.ServiceName, StringComparison.OrdinalIgnoreCase))?.Id
                ?? ("dta_" + Sanitize(activity.ServiceName));

            // Fallback edges point from each service node to the primary application node and are
            // tagged with the "Fallback" segment.
            TryAddEdge(
                edges,
                edgeKeys,
                sourceId,
                AppAlias(applicationName),
                "runtime-flow",
                BuildRuntimeEdgeLabel("Observed runtime activity", null, activity, messageUsage, nodeById.TryGetValue(sourceId, out var sourceNode) ? sourceNode : null),
                null,
                CreateRuntimeEdgeProperties("Fallback"));
        }
    }

    /// <summary>
    /// Adds send-port-to-endpoint runtime edges for every egress endpoint with observed evidence
    /// and reports success through the shared flag.
    /// </summary>
    private static void AddObservedOutboundEdges(
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        IReadOnlyDictionary<string, TopologyNode> nodeById,
        IReadOnlyDictionary<string, List<TopologyEdge>> egressBySendPort,
        string sendPortId,
        DtaServiceActivityDto activity,
        IReadOnlyList<DtaMessageTypeUsageDto> messageUsage,
        ref bool addedSpecificFlow)
    {
        // Send ports with no external endpoint edges add nothing and leave the flag unchanged.
        if (!egressBySendPort.TryGetValue(sendPortId, out var endpoints))
            return;

        foreach (var egressEdge in endpoints.Where(edge => HasObservedNodeEvidence(edge.TargetId, nodeById)))
        {
            TryAddEdge(
                edges,
                edgeKeys,
                sendPortId,
                egressEdge.TargetId,
                "runtime-flow",
                BuildRuntimeEdgeLabel("Observed outbound delivery", egressEdge.Technology, activity, messageUsage, nodeById[sendPortId]),
                egressEdge.Technology,
                CreateRuntimeEdgeProperties("Egress"));
            addedSpecificFlow = true;
        }
    }

    /// <summary>
    /// Each runtime edge carries a segment tag: Ingress, Processing, Egress or Fallback, as chosen
    /// by the callers.
    /// </summary>
    private static Dictionary<string, string> CreateRuntimeEdgeProperties(string segment)
    {
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["RuntimeSegment"] = segment,
        };
    }

    /// <summary>
    /// Joins the action with optional parts using " | ". Example: action "Observed outbound
    /// delivery", transport FILE, 12 instances with 10 completed and 2 failed, top message
    /// "ns#Order" with 40 messages, and a node showing 5 log points give "Observed outbound
    /// delivery | transport FILE | 12 instance(s) | 10 completed | 2 failed/terminated | message
    /// type ns#Order (40) | 5 logpoint(s)".
    /// </summary>
    private static string BuildRuntimeEdgeLabel(
        string action,
        string? transport,
        DtaServiceActivityDto activity,
        IReadOnlyList<DtaMessageTypeUsageDto> messageUsage,
        TopologyNode? participantNode)
    {
        var parts = new List<string> { action };

        if (!string.IsNullOrWhiteSpace(transport))
            parts.Add($"transport {transport}");

        // Zero counts are left out rather than printed as 0.
        if (activity.InstanceCount > 0)
            parts.Add($"{activity.InstanceCount} instance(s)");

        if (activity.CompletedCount > 0)
            parts.Add($"{activity.CompletedCount} completed");

        if (activity.FailedOrTerminatedCount > 0)
            parts.Add($"{activity.FailedOrTerminatedCount} failed/terminated");

        // A node-specific default message type takes priority; only without one is the
        // application-wide top message used.
        if (!string.IsNullOrWhiteSpace(participantNode?.Properties?.GetValueOrDefault("ObservedDefaultMessageType")))
        {
            parts.Add($"message type {participantNode!.Properties!["ObservedDefaultMessageType"]}");
        }
        else if (messageUsage.Count > 0)
        {
            // Highest message count first, with ties going to the alphabetically first document
            // spec.
            var topMessage = messageUsage
                .OrderByDescending(item => item.MessageCount)
                .ThenBy(item => item.DocumentSpec, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
            if (topMessage is not null)
                parts.Add($"message type {topMessage.DocumentSpec} ({topMessage.MessageCount})");
        }

        // Shows the participant node's stored log-point count as text, without parsing it.
        if (participantNode?.Properties?.TryGetValue("ObservedLogPointCount", out var logPoints) == true)
            parts.Add($"{logPoints} logpoint(s)");

        return string.Join(" | ", parts);
    }

    /// <summary>
    /// Example: with counts A=40, B=12, C=3 and D=1 and maxItems 3, the result is "A (40), B (12),
    /// C (3)".
    /// </summary>
    private static string BuildTopMessageSummary(IReadOnlyList<DtaMessageTypeUsageDto> messageUsage, int maxItems)
    {
        return string.Join(", ",
            messageUsage
                .OrderByDescending(item => item.MessageCount)
                .ThenBy(item => item.DocumentSpec, StringComparer.OrdinalIgnoreCase)
                .Take(maxItems)
                .Select(item => $"{item.DocumentSpec} ({item.MessageCount})"));
    }

    /// <summary>
    /// A receive port counts as observed when any of its binding-listed receive locations has
    /// evidence; a port with no such locations never does.
    /// </summary>
    private static bool HasObservedReceiveEvidence(string receivePortId, IReadOnlyDictionary<string, TopologyNode> nodeById, IReadOnlyDictionary<string, List<string>> receiveLocationsByPort)
    {
        if (!receiveLocationsByPort.TryGetValue(receivePortId, out var receiveLocationIds))
            return false;

        return receiveLocationIds.Any(receiveLocationId => HasObservedNodeEvidence(receiveLocationId, nodeById));
    }

    /// <summary>
    /// Evidence means the node exists and its ObservedLogPointCount parses as a number above zero;
    /// a missing or unparsable value counts as none.
    /// </summary>
    private static bool HasObservedNodeEvidence(string nodeId, IReadOnlyDictionary<string, TopologyNode> nodeById)
    {
        if (nodeById.TryGetValue(nodeId, out var node)
            && node.Properties?.TryGetValue("ObservedLogPointCount", out var logPointCount) == true
            && long.TryParse(logPointCount, out var parsedCount))
        {
            return parsedCount > 0;
        }

        return false;
    }

    /// <summary>
    /// Reads the count from the edge's own properties; edges without it score 0, so the id ordering
    /// that follows decides.
    /// </summary>
    private static long GetRuntimeEdgeEvidenceScore(TopologyEdge edge)
    {
        return edge.Properties?.TryGetValue("ObservedLogPointCount", out var logPointCount) == true
            && long.TryParse(logPointCount, out var parsedCount)
                ? parsedCount
                : 0;
    }

    // ── Narrative ────────────────────────────────────────

    /// <summary>
    /// Builds a human-readable narrative summary describing the scope of the topology graph.
    /// </summary>
    public static string BuildNarrative(string applicationName, List<string> referencedApps, bool hasDtaActivity, int nodeCount, int edgeCount)
    {
        // Example: "Orders" with one referenced application "Shared", 20 nodes, 30 edges and DTA
        // data gives "Topology for BizTalk application 'Orders' with 20 nodes and 30 edges.
        // Includes 1 referenced application(s): Shared. DTA runtime activity data is available."
        var parts = new List<string>
        {
            $"Topology for BizTalk application '{applicationName}' with {nodeCount} nodes and {edgeCount} edges.",
        };

        if (referencedApps.Count > 0)
            parts.Add($"Includes {referencedApps.Count} referenced application(s): {string.Join(", ", referencedApps)}.");
        else
            parts.Add("No referenced applications.");

        parts.Add(hasDtaActivity ? "DTA runtime activity data is available." : "No DTA runtime activity data.");

        return string.Join(" ", parts);
    }

    // ── Helpers ─────────────────────────────────────────

    private static string AppAlias(string name) => "app_" + Sanitize(name);

    /// <summary>
    /// Two different names that sanitize alike give the same id; RegisterArtifact then keeps the
    /// first node and points both index keys at it.
    /// </summary>
    private static string ArtifactAlias(string prefix, string applicationName, string name)
        => $"{prefix}_{Sanitize(applicationName)}_{Sanitize(name)}";

    /// <summary>
    /// The unit separator character between application and name lets ResolveArtifactId match on
    /// the name part with a suffix test that cannot cut into a longer name.
    /// </summary>
    private static string ArtifactKey(string applicationName, string name) => applicationName + "\u001F" + name;

    /// <summary>
    /// Every artifact index compares keys ignoring case, matching the id and key sets.
    /// </summary>
    private static Dictionary<string, string> CreateArtifactIndex()
        => new(StringComparer.OrdinalIgnoreCase);

    private static void RegisterArtifact(
        List<TopologyNode> nodes,
        HashSet<string> nodeIds,
        IDictionary<string, string> index,
        string nodeId,
        string nodeType,
        string label,
        string? technology,
        string? description,
        Dictionary<string, string> properties)
    {
        // A repeated id leaves the first node, with its label and properties, in place.
        if (nodeIds.Add(nodeId))
        {
            nodes.Add(new TopologyNode(
                Id: nodeId,
                NodeType: nodeType,
                Label: label,
                Technology: technology,
                Description: description,
                Properties: properties));
        }

        // Indexed by the node's label under the application stored in properties, and set even
        // when the node already existed, so a repeated name still resolves to the existing id.
        index[ArtifactKey(properties["ApplicationName"], label)] = nodeId;
    }

    /// <summary>
    /// Looks up an artifact id in two stages: an exact application-and-name key, then a name-only
    /// search.
    /// </summary>
    private static string? ResolveArtifactId(IReadOnlyDictionary<string, string> index, string? ownerApplicationName, string? artifactName)
    {
        // The exact lookup runs only when an owner application is given; callers pass null to go
        // straight to the name-only search.
        if (ownerApplicationName is not null && index.TryGetValue(ArtifactKey(ownerApplicationName, artifactName!), out var localId))
            return localId;

        // Scans every key ending in the separator plus the name, so this stage costs time in
        // proportion to the index size.
        var matches = index
            .Where(entry => entry.Key.EndsWith("\u001F" + artifactName, StringComparison.OrdinalIgnoreCase))
            .Select(entry => entry.Value)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Ambiguity gives null. Example: "Port1" registered under AppA and AppB with different ids
        // yields two matches and no edge; a name repeated under several keys of the same node
        // counts once after Distinct.
        return matches.Count == 1 ? matches[0] : null;
    }

    /// <summary>
    /// Every artifact node gets ApplicationName and an IsReferencedArtifact flag ("True" or
    /// "False"), which RegisterArtifact reads back for its index key.
    /// </summary>
    private static Dictionary<string, string> CreateArtifactProperties(string applicationName, string primaryApplicationName, params (string Key, string Value)[] pairs)
    {
        var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["ApplicationName"] = applicationName,
            ["IsReferencedArtifact"] = (!applicationName.Equals(primaryApplicationName, StringComparison.OrdinalIgnoreCase)).ToString(),
        };

        // Null, empty or whitespace values are dropped, so the "?? string.Empty" fallbacks at the
        // call sites leave the key out rather than storing an empty value; a later duplicate key
        // overwrites an earlier one.
        foreach (var (key, value) in pairs)
        {
            if (!string.IsNullOrWhiteSpace(value))
                properties[key] = value;
        }

        return properties;
    }

    /// <summary>
    /// Returns the node id for an application, creating the node on the first call for that name
    /// and caching the id.
    /// </summary>
    private static string EnsureApplicationNode(
        List<TopologyNode> nodes,
        HashSet<string> nodeIds,
        IDictionary<string, string> applicationNodeIds,
        string applicationName,
        string primaryApplicationName,
        BizTalkApplicationOverviewDto? overview)
    {
        // The cache is keyed by name ignoring case, so "App" and "APP" share one node and only the
        // first call's overview is used.
        if (applicationNodeIds.TryGetValue(applicationName, out var existing))
            return existing;

        var nodeId = AppAlias(applicationName);
        // If another name already produced this sanitized id, no second node is made, but the name
        // is still mapped to the existing id below.
        if (nodeIds.Add(nodeId))
        {
            // Primary versus referenced is decided by name, so the primary application registered
            // again in a later loop is still marked primary.
            var isPrimary = applicationName.Equals(primaryApplicationName, StringComparison.OrdinalIgnoreCase);
            var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["ApplicationName"] = applicationName,
                ["IsPrimaryApplication"] = isPrimary.ToString(),
                ["IsReferencedApplication"] = (!isPrimary).ToString(),
            };

            // Without an overview the system and default flags are omitted, not set to False.
            if (overview is not null)
            {
                properties["IsSystem"] = overview.IsSystem.ToString();
                properties["IsDefault"] = overview.IsDefault.ToString();
            }

            nodes.Add(new TopologyNode(
                Id: nodeId,
                NodeType: isPrimary ? "Application" : "ReferencedApplication",
                Label: applicationName,
                Technology: null,
                Description: overview?.Description,
                Properties: properties));
        }

        // Recorded even when the node already existed under a colliding id, so artifact builders
        // can always look up their owner.
        applicationNodeIds[applicationName] = nodeId;

        return nodeId;
    }

    /// <summary>
    /// Returns the distinct non-blank application names from the primary name, the referenced list
    /// and every artifact owner, compared ignoring case.
    /// </summary>
    private static IEnumerable<string> EnumerateArtifactApplications(
        string primaryApplicationName,
        IEnumerable<string> referencedApplications,
        params IEnumerable<string>[] applicationSets)
    {
        // The primary name is added first, so it is always in the result even when no artifact
        // lists it.
        var applications = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            primaryApplicationName,
        };

        foreach (var referencedApplication in referencedApplications)
        {
            if (!string.IsNullOrWhiteSpace(referencedApplication))
                applications.Add(referencedApplication);
        }

        foreach (var applicationSet in applicationSets)
        {
            foreach (var applicationName in applicationSet)
            {
                if (!string.IsNullOrWhiteSpace(applicationName))
                    applications.Add(applicationName);
            }
        }

        // Returns the set itself; the HashSet's enumeration order decides the order in which
        // application nodes are created.
        return applications;
    }

    /// <summary>
    /// Adds an edge only if no earlier edge had the same source, target, type, label and
    /// technology; properties are not part of the key.
    /// </summary>
    private static void TryAddEdge(
        List<TopologyEdge> edges,
        HashSet<string> edgeKeys,
        string sourceId,
        string targetId,
        string edgeType,
        string? label,
        string? technology,
        Dictionary<string, string>? properties = null)
    {
        // Null label or technology becomes an empty segment, so a null label and an empty label
        // produce the same key.
        var key = $"{sourceId}\u001F{targetId}\u001F{edgeType}\u001F{label}\u001F{technology}";
        if (edgeKeys.Add(key))
            edges.Add(new TopologyEdge(sourceId, targetId, edgeType, label, technology, properties));
    }

    /// <summary>
    /// Creates or reuses the external node for a normalized endpoint and returns its id; the
    /// direction keeps inbound and outbound nodes apart even when the address is the same.
    /// </summary>
    private static string AddExternalEndpointNode(
        List<TopologyNode> nodes,
        HashSet<string> nodeIds,
        NormalizedEndpoint endpoint,
        string direction)
    {
        // Example: an aggregated inbound FILE endpoint has key
        // "FILE_Unknown_aggregated|inbound|FILE|unknown", and after sanitizing the id becomes
        // "ext_inbound_FILE_Unknown_aggregated_inbound_FILE_unknown"; a null scheme becomes
        // "unknown".
        var aggregateKey = $"{(endpoint.Scheme ?? "unknown")}_{endpoint.AddressFamily}_{endpoint.Identity}";
        var nodeId = "ext_" + direction.ToLowerInvariant() + "_" + Sanitize(aggregateKey);
        // The first endpoint to produce an id sets the node's label, description and properties;
        // later ones only add edges to it.
        if (nodeIds.Add(nodeId))
        {
            nodes.Add(new TopologyNode(
                Id: nodeId,
                NodeType: "ExternalEndpoint",
                Label: endpoint.DisplayName,
                Technology: endpoint.Scheme,
                Description: endpoint.RawAddress,
                Properties: new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["EndpointIdentity"] = endpoint.Identity,
                    ["DisplayName"] = endpoint.DisplayName,
                    ["RawAddress"] = endpoint.RawAddress,
                    ["Direction"] = direction,
                    ["Scheme"] = endpoint.Scheme ?? string.Empty,
                    ["Host"] = endpoint.Host ?? string.Empty,
                    ["AddressFamily"] = endpoint.AddressFamily,
                    ["IsAggregated"] = endpoint.IsAggregated.ToString(),
                }));
        }

        return nodeId;
    }

    /// <summary>
    /// Prefers a concrete address; with a blank address but a transport type, returns one
    /// aggregated endpoint per direction and transport.
    /// </summary>
    private static NormalizedEndpoint? ResolveExternalEndpoint(string? address, string? transportType, string direction)
    {
        var normalized = NormalizeEndpoint(address);
        if (normalized is not null)
            return normalized;

        var technology = NormalizeTransport(transportType);
        if (technology is null)
            return null;

        // Any direction other than "Inbound", compared ignoring case, is worded as a target.
        var sourceOrTarget = direction.Equals("Inbound", StringComparison.OrdinalIgnoreCase) ? "source" : "target";
        // Example: inbound transport " file " with no address gives identity
        // "aggregated|inbound|FILE|unknown" and display name "FILE source (aggregated)".
        return new NormalizedEndpoint(
            Identity: $"aggregated|{direction.ToLowerInvariant()}|{technology}|unknown",
            DisplayName: $"{technology} {sourceOrTarget} (aggregated)",
            Scheme: technology,
            Host: null,
            RawAddress: string.Empty,
            AddressFamily: "Unknown",
            IsAggregated: true);
    }

    /// <summary>
    /// Turns an address into an identity that groups equivalent addresses, checked in order as a
    /// file path, then an absolute URI, then an opaque string.
    /// </summary>
    private static NormalizedEndpoint? NormalizeEndpoint(string? address)
    {
        if (string.IsNullOrWhiteSpace(address))
            return null;

        var trimmed = address.Trim();
        // Percent-delimited tokens are replaced first, e.g. "C:\Out\%MessageID%.xml" becomes
        // "C:\Out\%token%.xml", so addresses differing only in macro values share one identity.
        var exactIdentity = EndpointTokenRegex.Replace(trimmed, "%token%");

        // UNC and drive-letter paths are caught before URI parsing; the identity is the tokenized
        // path in lower case, while the display name keeps the original case.
        if (LooksLikeFilePath(exactIdentity))
        {
            return new NormalizedEndpoint(
                Identity: exactIdentity.ToLowerInvariant(),
                DisplayName: exactIdentity,
                Scheme: "FILE",
                Host: null,
                RawAddress: trimmed,
                AddressFamily: "FilePath",
                IsAggregated: false);
        }

        // Parsing uses the tokenized text; a URI that fails to parse because of a token falls
        // through to the opaque case.
        if (Uri.TryCreate(exactIdentity, UriKind.Absolute, out var absoluteUri))
        {
            if (absoluteUri.IsFile)
            {
                // Falls back to the tokenized address when the URI's local path is blank.
                var filePath = string.IsNullOrWhiteSpace(absoluteUri.LocalPath) ? exactIdentity : absoluteUri.LocalPath;
                return new NormalizedEndpoint(
                    Identity: filePath.ToLowerInvariant(),
                    DisplayName: filePath,
                    Scheme: "FILE",
                    Host: null,
                    RawAddress: trimmed,
                    AddressFamily: "FilePath",
                    IsAggregated: false);
            }

            var host = string.IsNullOrWhiteSpace(absoluteUri.Host) ? null : absoluteUri.Host;
            var displayName = host is null
                ? exactIdentity
                : absoluteUri.Scheme.ToUpperInvariant() + " " + host + absoluteUri.AbsolutePath;
            var identity = absoluteUri.GetComponents(
                UriComponents.Scheme | UriComponents.Host | UriComponents.Port | UriComponents.Path,
                UriFormat.Unescaped);

            return new NormalizedEndpoint(
                Identity: identity.ToLowerInvariant(),
                DisplayName: displayName,
                Scheme: absoluteUri.Scheme.ToUpperInvariant(),
                Host: host,
                RawAddress: trimmed,
                AddressFamily: "AbsoluteUri",
                IsAggregated: false);
        }

        // Anything else keeps its tokenized text; the address family records whether a token was
        // replaced.
        return new NormalizedEndpoint(
            Identity: exactIdentity.ToLowerInvariant(),
            DisplayName: exactIdentity,
            Scheme: InferSchemeFromAddress(exactIdentity),
            Host: null,
            RawAddress: trimmed,
            AddressFamily: exactIdentity.Contains("%token%", StringComparison.OrdinalIgnoreCase) ? "TokenizedAddress" : "OpaqueAddress",
            IsAggregated: false);
    }

    /// <summary>
    /// Trims and upper-cases a transport name, e.g. " file " becomes "FILE"; blank input gives
    /// null.
    /// </summary>
    private static string? NormalizeTransport(string? transportType)
        => string.IsNullOrWhiteSpace(transportType) ? null : transportType.Trim().ToUpperInvariant();

    /// <summary>
    /// True for UNC paths starting with two backslashes, or a drive letter followed by ':' and a
    /// slash or backslash, e.g. "D:/in"; "D:" alone is too short.
    /// </summary>
    private static bool LooksLikeFilePath(string address)
        => address.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase)
            || (address.Length > 2 && char.IsLetter(address[0]) && address[1] == ':' && (address[2] == '\\' || address[2] == '/'));

    /// <summary>
    /// Used only for opaque addresses, where the URI parser has already failed.
    /// </summary>
    private static string? InferSchemeFromAddress(string address)
    {
        if (LooksLikeFilePath(address))
            return "FILE";

        var schemeDelimiter = address.IndexOf("://", StringComparison.OrdinalIgnoreCase);
        return schemeDelimiter > 0 ? address[..schemeDelimiter].ToUpperInvariant() : null;
    }

    /// <summary>
    /// Links an artifact to a pipeline named in its settings; blank names and names that resolve to
    /// no node or to several nodes add nothing.
    /// </summary>
    private static void AddPipelineUsageEdge(
        List<TopologyEdge> edges, HashSet<string> edgeKeys,
        string sourceId, string applicationName, string? pipelineName,
        IReadOnlyDictionary<string, string> pipelineIds, string edgeType)
    {
        if (string.IsNullOrWhiteSpace(pipelineName))
            return;

        // Looks in the artifact's own application first and then across applications when the name
        // is unique; the edge label carries the pipeline name.
        var pipelineNodeId = ResolveArtifactId(pipelineIds, applicationName, pipelineName)
            ?? ResolveArtifactId(pipelineIds, null, pipelineName);
        if (pipelineNodeId is not null)
            TryAddEdge(edges, edgeKeys, sourceId, pipelineNodeId, edgeType, pipelineName, null, null);
    }

    /// <summary>
    /// Matches a '%' followed by one or more non-'%' characters and a closing '%'; a bare "%%" is
    /// not replaced.
    /// </summary>
    private static readonly Regex EndpointTokenRegex = new("%[^%]+%", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// Sanitizes a name for use as a node identifier.
    /// Replaces non-alphanumeric characters with underscores.
    /// </summary>
    public static string Sanitize(string name)
    {
        // Output length always equals input length; every character that is not a letter or digit,
        // including spaces and separators, becomes '_', e.g. "My App.v2" gives "My_App_v2".
        var chars = new char[name.Length];
        for (var i = 0; i < name.Length; i++)
            chars[i] = char.IsLetterOrDigit(name[i]) ? name[i] : '_';
        return new string(chars);
    }

    /// <summary>
    /// Identity is the grouping key for external endpoints, DisplayName is shown to users,
    /// RawAddress keeps the trimmed input, and IsAggregated marks endpoints built from a transport
    /// type only.
    /// </summary>
    private sealed record NormalizedEndpoint(
        string Identity,
        string DisplayName,
        string? Scheme,
        string? Host,
        string RawAddress,
        string AddressFamily,
        bool IsAggregated);
}
