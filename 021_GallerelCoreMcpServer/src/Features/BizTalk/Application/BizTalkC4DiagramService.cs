/*
 * Builds Mermaid C4 diagram text for a BizTalk topology graph at four levels, and decides which of
 * those levels are worth drawing. RecommendDiagrams looks only at node types and the scope's DTA
 * flag. Each Generate method walks graph.Nodes in a fixed order and writes element declarations
 * nested in boundaries, recording every node id it draws in a set. Only after that does it write
 * Rel lines, and only for edges whose two ends were drawn. The dynamic view first merges
 * runtime-flow edges into per-step buckets, then keeps either a ranked hotspot list or a single
 * inbound-to-outbound chain. All label text goes through EscapeMermaid, and every result carries a
 * count summary from BuildCompactGraph.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using System.Globalization;
using System.Text;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Deterministic C4 architecture diagram generator for BizTalk topology graphs.
/// Produces Mermaid C4 diagram definitions from <see cref="BizTalkTopologyGraph"/> instances.
/// </summary>
public sealed class BizTalkC4DiagramService : IBizTalkC4DiagramService
{
    /// <summary>
    /// Always returns exactly four recommendations in the fixed order Context, Container,
    /// Component, Dynamic. Each flag is computed from the graph's shape alone, not from what a
    /// generator would actually render.
    /// </summary>
    public List<BizTalkC4DiagramRecommendation> RecommendDiagrams(BizTalkTopologyGraph graph)
    {
        var recommendations = new List<BizTalkC4DiagramRecommendation>();
        // True as soon as any node is something other than Application, ReferencedApplication,
        // DtaService or ExternalEndpoint. A graph holding only the application and a few endpoints
        // therefore gets a Context recommendation but not Container or Component.
        var hasRenderableArtifacts = HasRenderableArtifacts(graph);
        // Counts every node. A graph holding only the application node (count 1) yields false,
        // while adding a single endpoint or referenced application makes the count 2 and the flag
        // true.
        var hasRelatedContext = graph.Nodes.Count > 1;

        recommendations.Add(new BizTalkC4DiagramRecommendation(
            "Context",
            hasRelatedContext,
            hasRelatedContext
                ? "Application has artifacts and/or referenced applications."
                : "Application has no artifacts — Context diagram has minimal value."));

        recommendations.Add(new BizTalkC4DiagramRecommendation(
            "Container",
            hasRenderableArtifacts,
            hasRenderableArtifacts
                ? "BizTalk application snapshots require a Container diagram to show ingress, processing, transformation, egress, and shared artifact boundaries."
                : "Application has no BizTalk artifacts — Container diagram has minimal value."));

        recommendations.Add(new BizTalkC4DiagramRecommendation(
            "Component",
            hasRenderableArtifacts,
            hasRenderableArtifacts
                ? "BizTalk application snapshots require a Component diagram to preserve real artifact structure and bindings."
                : "Application has no BizTalk artifacts — Component diagram has minimal value."));

        // Depends only on the scope flag. GenerateDynamicDiagram can still return null when no
        // runtime-flow edge survives selection, so a positive recommendation does not guarantee a
        // diagram.
        var hasDynamicEvidence = graph.Scope.HasDtaActivity;
        recommendations.Add(new BizTalkC4DiagramRecommendation(
            "Dynamic",
            hasDynamicEvidence,
            hasDynamicEvidence
                ? "Observed DTA runtime activity is available for an evidence-backed Dynamic diagram."
                : "No observed DTA runtime activity — Dynamic diagram not available."));

        return recommendations;
    }

    /// <summary>
    /// Draws the application as one system, its referenced or dependent applications as external
    /// systems, and its external endpoints grouped by direction. It then links them with
    /// relationships that all point at or from the main system alias.
    /// </summary>
    public BizTalkC4DiagramResult GenerateContextDiagram(BizTalkTopologyGraph graph)
    {
        // This alias is the fixed end of every endpoint and related-application relationship. It
        // is computed once and passed to both builders so their Rel lines name the same element
        // declared below.
        var mainAppAlias = "sys_" + Sanitize(graph.ApplicationName);
        var relatedApplications = BuildRelatedApplications(graph, mainAppAlias);
        // Non-aggregated endpoints sort first, because false orders before true. Label and then id
        // break ties, so repeated runs produce identical text.
        var endpoints = graph.Nodes
            .Where(n => n.NodeType == "ExternalEndpoint")
            .OrderBy(n => IsAggregatedEndpoint(n))
            .ThenBy(n => n.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(n => n.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var contextRelationships = BuildContextEndpointRelationships(graph, mainAppAlias);

        // Direction is resolved once per list. An endpoint with no Direction property and no
        // ingress or egress edges resolves to Unknown, lands in none of the three lists and is not
        // drawn.
        var inboundEndpoints = endpoints.Where(endpoint => ResolveEndpointDirection(graph, endpoint) == EndpointDirection.Inbound).ToList();
        var outboundEndpoints = endpoints.Where(endpoint => ResolveEndpointDirection(graph, endpoint) == EndpointDirection.Outbound).ToList();
        var bidirectionalEndpoints = endpoints.Where(endpoint => ResolveEndpointDirection(graph, endpoint) == EndpointDirection.Bidirectional).ToList();

        var sb = new StringBuilder();
        sb.AppendLine("C4Context");
        sb.AppendLine($"    title C4 Context — {EscapeMermaid(graph.ApplicationName)}");
        sb.AppendLine();

        // Main BizTalk application system
        sb.AppendLine($"    System_Boundary(sb_{Sanitize(graph.ApplicationName)}, \"{EscapeMermaid(graph.ApplicationName)}\") {{");
        // A null description falls back to the literal "BizTalk Application" subtitle.
        sb.AppendLine($"        System({mainAppAlias}, \"{EscapeMermaid(graph.ApplicationName)}\", \"{EscapeMermaid(graph.Description ?? "BizTalk Application")}\")");
        sb.AppendLine("    }");
        sb.AppendLine();

        // Related applications are declared outside the system boundary, using the ext_ alias that
        // BuildRelatedApplications derived from each node's label.
        foreach (var relatedApp in relatedApplications)
        {
            sb.AppendLine($"    System_Ext({relatedApp.Alias}, \"{EscapeMermaid(relatedApp.Node.Label)}\", \"{EscapeMermaid(relatedApp.Description)}\")");
        }

        // Each group is skipped entirely when its list is empty. Endpoint aliases come from
        // GetContextEndpointAlias, the same function BuildContextEndpointRelationships uses, so
        // the declared names and the Rel names agree.
        AppendContextEndpointGroup(sb, graph, inboundEndpoints, "External Sources", "external_sources");
        AppendContextEndpointGroup(sb, graph, outboundEndpoints, "External Targets", "external_targets");
        AppendContextEndpointGroup(sb, graph, bidirectionalEndpoints, "External Participants", "external_participants");

        sb.AppendLine();

        // Endpoint relationships are written before related-application ones. Both lists were
        // already deduplicated and ordered by their builders.
        foreach (var relationship in contextRelationships)
        {
            sb.AppendLine($"    Rel({relationship.SourceAlias}, {relationship.TargetAlias}, \"{EscapeMermaid(relationship.Label)}\")");
        }

        foreach (var relatedApp in relatedApplications)
        {
            foreach (var relationship in relatedApp.Relationships)
            {
                sb.AppendLine($"    Rel({relationship.SourceAlias}, {relationship.TargetAlias}, \"{EscapeMermaid(relationship.Label)}\")");
            }
        }

        // The compact summary is filtered by node type for the Context level, not by what was
        // actually drawn above.
        var compact = BuildCompactGraph(graph, "Context");
        return new BizTalkC4DiagramResult("Context", sb.ToString(), compact, graph.Scope.Narrative);
    }

    /// <summary>
    /// Lays out the application as three optional layers (ingress, processing, egress) inside one
    /// system boundary. Receive ports and send port groups become nested boundaries.
    /// renderedNodeIds collects every declared element so GetContainerEdges can drop relationships
    /// to anything not drawn.
    /// </summary>
    public BizTalkC4DiagramResult GenerateContainerDiagram(BizTalkTopologyGraph graph)
    {
        // Grouping by id keeps the first node for each id case-insensitively, so duplicate ids do
        // not stop this level from rendering.
        var nodeById = graph.Nodes.GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
        // Both lookups are keyed by the edge source: port to its receive locations, and group to
        // its member send ports.
        var receiveLocationsByPort = BuildEdgeLookup(graph, "has-receive-location");
        var sendPortsByGroup = BuildEdgeLookup(graph, "contains-send-port");
        var renderedNodeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var sb = new StringBuilder();

        // Local function that closes over sb and renderedNodeIds. Every element declared in this
        // diagram goes through it, which is what keeps the rendered-id set complete for the edge
        // filter at the end.
        void AppendComponentNode(TopologyNode node, string indent, string shape = "Container")
        {
            sb.AppendLine($"{indent}{shape}({node.Id}, \"{EscapeMermaid(node.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(node))}\", \"{EscapeMermaid(BuildNodeDescription(node))}\")");
            renderedNodeIds.Add(node.Id);
        }

        sb.AppendLine("C4Container");
        sb.AppendLine($"    title C4 Container — {EscapeMermaid(graph.ApplicationName)}");
        sb.AppendLine();
        sb.AppendLine($"    System_Boundary(sb_{Sanitize(graph.ApplicationName)}, \"{EscapeMermaid(graph.ApplicationName)}\") {{");

        var receivePorts = GetOrderedNodes(graph, "ReceivePort");
        var receiveLocations = GetOrderedNodes(graph, "ReceiveLocation");
        // The ingress layer is opened only when at least one port or location exists, so an
        // egress-only application gets no empty boundary.
        if (receivePorts.Count > 0 || receiveLocations.Count > 0)
        {
            sb.AppendLine("        Boundary(cb_ingress, \"Ingress Messaging\", \"Layer\") {");

            foreach (var port in receivePorts)
            {
                // A receive port is drawn as a boundary, not as an element. That is why
                // GetContainerEdges rewrites edges that touch a port onto the port's receive
                // locations.
                sb.AppendLine($"            Boundary(cb_{Sanitize(port.Id)}, \"Receive Port - {EscapeMermaid(port.Label)}\", \"Receive Port\") {{");
                var locations = GetRelatedNodes(port, receiveLocationsByPort, nodeById, "ReceiveLocation");

                // A location already drawn under an earlier port (in label order) is skipped, so a
                // location linked to two ports appears only once.
                foreach (var location in locations.Where(location => !renderedNodeIds.Contains(location.Id)))
                {
                    AppendComponentNode(location, "                ", "Container");
                }

                sb.AppendLine("            }");
            }

            // Receive locations with no owning port edge are declared directly in the ingress
            // layer after all port boundaries.
            foreach (var location in receiveLocations.Where(location => !renderedNodeIds.Contains(location.Id)))
            {
                AppendComponentNode(location, "            ", "Container");
            }

            sb.AppendLine("        }");
        }

        var orchestrations = GetOrderedNodes(graph, "Orchestration");
        if (orchestrations.Count > 0)
        {
            sb.AppendLine("        Boundary(cb_processing, \"Processing and Orchestration\", \"Layer\") {");
            foreach (var orchestration in orchestrations)
            {
                // Orchestrations use the default Container shape and get no per-orchestration
                // boundary at this level.
                AppendComponentNode(orchestration, "            ");
            }

            sb.AppendLine("        }");
        }

        var sendPorts = GetOrderedNodes(graph, "SendPort");
        var sendPortGroups = GetOrderedNodes(graph, "SendPortGroup");
        if (sendPortGroups.Count > 0 || sendPorts.Count > 0)
        {
            sb.AppendLine("        Boundary(cb_egress, \"Egress Messaging\", \"Layer\") {");

            // A group's boundary is opened only when it has member send ports. The group element
            // itself is declared as ContainerQueue either way.
            foreach (var group in sendPortGroups)
            {
                var members = GetRelatedNodes(group, sendPortsByGroup, nodeById, "SendPort");
                if (members.Count > 0)
                {
                    sb.AppendLine($"            Boundary(cb_{Sanitize(group.Id)}, \"Send Port Group — {EscapeMermaid(group.Label)}\", \"Send Port Group\") {{");
                }

                AppendComponentNode(group, "                ", "ContainerQueue");

                foreach (var port in members.Where(port => !renderedNodeIds.Contains(port.Id)))
                {
                    AppendComponentNode(port, "                ", "Container");
                }

                if (members.Count > 0)
                {
                    sb.AppendLine("            }");
                }
            }

            // Send ports not already drawn as a group member are declared loose in the egress
            // layer.
            foreach (var sendPort in sendPorts.Where(port => !renderedNodeIds.Contains(port.Id)))
            {
                AppendComponentNode(sendPort, "            ", "Container");
            }

            sb.AppendLine("        }");
        }

        sb.AppendLine("    }");
        sb.AppendLine();

        // The edge list is computed after all declarations, because it depends on the final
        // contents of renderedNodeIds.
        foreach (var edge in GetContainerEdges(graph, renderedNodeIds))
        {
            var label = GetRelationshipLabel(edge);
            sb.AppendLine($"    Rel({edge.SourceId}, {edge.TargetId}, \"{EscapeMermaid(label)}\")");
        }

        var compact = BuildCompactGraph(graph, "Container");
        return new BizTalkC4DiagramResult("Container", sb.ToString(), compact, graph.Scope.Narrative);
    }

    /// <summary>
    /// Chooses which relationships the Container diagram draws and moves receive-port endpoints
    /// onto their receive locations, since ports exist there only as boundaries. Returns edges that
    /// are deduplicated, limited to drawn nodes and sorted deterministically.
    /// </summary>
    private static List<TopologyEdge> GetContainerEdges(BizTalkTopologyGraph graph, IReadOnlySet<string> renderedNodeIds)
    {
        // Only these four edge types become Rel lines at this level. Containment such as
        // has-receive-location is already shown through nesting.
        var containerEdgeTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "orchestration-binding",
            "contains-send-port",
            "routes-to",
            "loopback",
        };

        // Maps each receive port id to the distinct ids of its receive locations, compared
        // case-insensitively.
        var locationsByReceivePort = graph.Edges
            .Where(edge => string.Equals(edge.EdgeType, "has-receive-location", StringComparison.OrdinalIgnoreCase))
            .GroupBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.Select(edge => edge.TargetId).Distinct(StringComparer.OrdinalIgnoreCase).ToList(), StringComparer.OrdinalIgnoreCase);

        List<string> GetLocations(string nodeId)
        {
            // Any id without has-receive-location edges maps to itself. As a result only receive
            // ports are rewritten, and every other endpoint passes through unchanged.
            return locationsByReceivePort.TryGetValue(nodeId, out var locations) ? locations : [nodeId];
        }

        IEnumerable<TopologyEdge> RewriteEndpoints(TopologyEdge edge)
        {
            // Produces the cross product of rewritten sources and targets. For example, edge RP1
            // -> O1, with RP1 hosting RL1 and RL2, becomes RL1 -> O1 and RL2 -> O1; an edge with
            // neither end a port yields itself once.
            return GetLocations(edge.SourceId)
                .SelectMany(source => GetLocations(edge.TargetId).Select(target => edge with { SourceId = source, TargetId = target }));
        }

        // Rewriting can produce duplicates, for example when two edges collapse onto the same
        // location pair. Those are removed by a key whose ids are compared case-insensitively but
        // whose type and label are compared exactly. routes-to and loopback are not listed in
        // GetRelationshipOrder, so they get 99 and sort after bindings and containment.
        return graph.Edges
            .Where(edge => containerEdgeTypes.Contains(edge.EdgeType))
            .SelectMany(RewriteEndpoints)
            .Where(edge => renderedNodeIds.Contains(edge.SourceId) && renderedNodeIds.Contains(edge.TargetId))
            .DistinctBy(edge => (edge.SourceId.ToUpperInvariant(), edge.TargetId.ToUpperInvariant(), edge.EdgeType, edge.Label))
            .OrderBy(edge => GetRelationshipOrder(edge.EdgeType))
            .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(edge => edge.Label, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Draws every artifact as a component in a fixed section order: inbound endpoints, ingress,
    /// processing, transformation, egress, shared artifacts, then outbound endpoints. Message types
    /// and pipelines are declared only where they first appear, so an earlier section claims a
    /// shared artifact and later sections skip it. Evidence-backed edges between drawn nodes are
    /// written last.
    /// </summary>
    public BizTalkC4DiagramResult GenerateComponentDiagram(BizTalkTopologyGraph graph)
    {
        // ToDictionary requires node ids to be unique case-insensitively; a duplicate id throws
        // ArgumentException here.
        var nodeById = graph.Nodes.ToDictionary(node => node.Id, StringComparer.OrdinalIgnoreCase);
        var receiveLocationsByPort = BuildEdgeLookup(graph, "has-receive-location");
        var sendPortsByGroup = BuildEdgeLookup(graph, "contains-send-port");
        // Receive and send pipeline edges are merged into one lookup keyed by owner.
        // GetRelatedNodes later keeps only targets of type Pipeline.
        var pipelineUsageByOwner = BuildEdgeLookup(graph, "uses-receive-pipeline", "uses-send-pipeline");
        var mapsByOwner = BuildEdgeLookup(graph, "map-output");
        // These two lookups are keyed by target, because map-input and inbound-message-type edges
        // point from the message type to the map or location.
        var mapInputTypesByMap = BuildEdgeLookupByTarget(graph, "map-input");
        var inboundMessageTypesByLocation = BuildEdgeLookupByTarget(graph, "inbound-message-type");
        var outboundMessageTypesByPort = BuildEdgeLookup(graph, "outbound-message-type");
        var renderedNodeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var sb = new StringBuilder();

        sb.AppendLine("C4Component");
        sb.AppendLine($"    title C4 Component — {EscapeMermaid(graph.ApplicationName)}");
        sb.AppendLine();

        var externalEndpoints = graph.Nodes
            .Where(node => node.NodeType == "ExternalEndpoint")
            .OrderBy(node => IsAggregatedEndpoint(node))
            .ThenBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // Bidirectional endpoints are drawn with the inbound ones ahead of the application
        // boundary, so they are not repeated in the trailing outbound section. Endpoints of
        // Unknown direction are never drawn at this level.
        var inboundEndpoints = externalEndpoints
            .Where(endpoint =>
            {
                var direction = ResolveEndpointDirection(graph, endpoint);
                return direction == EndpointDirection.Inbound || direction == EndpointDirection.Bidirectional;
            })
            .ToList();

        var outboundEndpoints = externalEndpoints
            .Where(endpoint => ResolveEndpointDirection(graph, endpoint) == EndpointDirection.Outbound)
            .ToList();

        // Marking endpoints as rendered lets ingress-from edges survive the evidence filter at the
        // end.
        foreach (var endpoint in inboundEndpoints)
        {
            AppendExternalEndpoint(sb, graph, endpoint);
            renderedNodeIds.Add(endpoint.Id);
        }

        if (inboundEndpoints.Count > 0)
        {
            sb.AppendLine();
        }

        sb.AppendLine($"    Container_Boundary(sb_{Sanitize(graph.ApplicationName)}, \"{EscapeMermaid(graph.ApplicationName)}\") {{");

        var receivePorts = GetOrderedNodes(graph, "ReceivePort");
        var receiveLocations = GetOrderedNodes(graph, "ReceiveLocation");
        if (receivePorts.Count > 0 || receiveLocations.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_component_ingress, \"Ingress messaging\") {");

            foreach (var port in receivePorts)
            {
                // Unlike the Container view, the receive port is itself a Component inside its own
                // boundary, followed by each related location with its pipelines and inbound
                // message types.
                var locations = GetRelatedNodes(port, receiveLocationsByPort, nodeById, "ReceiveLocation");
                sb.AppendLine($"            Container_Boundary(cb_{Sanitize(port.Id)}, \"Receive Port — {EscapeMermaid(port.Label)}\") {{");
                sb.AppendLine($"                Component({port.Id}, \"{EscapeMermaid(port.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(port))}\", \"{EscapeMermaid(BuildNodeDescription(port))}\")");
                renderedNodeIds.Add(port.Id);

                foreach (var location in locations.Where(location => !renderedNodeIds.Contains(location.Id)))
                {
                    AppendReceiveLocation(sb, location, pipelineUsageByOwner, inboundMessageTypesByLocation, nodeById, renderedNodeIds, "                ");
                }

                sb.AppendLine("            }");
            }

            // Receive locations not reached through any port are drawn after the port boundaries.
            foreach (var location in receiveLocations.Where(location => !renderedNodeIds.Contains(location.Id)))
            {
                AppendReceiveLocation(sb, location, pipelineUsageByOwner, inboundMessageTypesByLocation, nodeById, renderedNodeIds, "            ");
            }

            sb.AppendLine("        }");
        }

        var orchestrations = GetOrderedNodes(graph, "Orchestration");
        if (orchestrations.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_component_processing, \"Processing and orchestration\") {");
            foreach (var orchestration in orchestrations)
            {
                // Each orchestration sits alone in its own boundary. No related artifacts are
                // pulled in beside it.
                sb.AppendLine($"            Container_Boundary(cb_{Sanitize(orchestration.Id)}, \"Orchestration — {EscapeMermaid(orchestration.Label)}\") {{");
                sb.AppendLine($"                Component({orchestration.Id}, \"{EscapeMermaid(orchestration.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(orchestration))}\", \"{EscapeMermaid(BuildNodeDescription(orchestration))}\")");
                sb.AppendLine("            }");
                renderedNodeIds.Add(orchestration.Id);
            }

            sb.AppendLine("        }");
        }

        var maps = GetOrderedNodes(graph, "Map");
        if (maps.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_component_transformation, \"Transformation\") {");
            foreach (var map in maps)
            {
                // Input message types are the sources of map-input edges and outputs are the
                // targets of map-output edges. Inputs are declared before the map and outputs
                // after it, and any already claimed by a receive location are skipped.
                var mapInputTypes = GetRelatedSourceNodes(map, mapInputTypesByMap, nodeById, "MessageType");
                var mapOutputTypes = GetRelatedNodes(map, mapsByOwner, nodeById, "MessageType");

                sb.AppendLine($"            Container_Boundary(cb_{Sanitize(map.Id)}, \"Map — {EscapeMermaid(map.Label)}\") {{");

                foreach (var mapInputType in mapInputTypes.Where(messageType => !renderedNodeIds.Contains(messageType.Id)))
                {
                    sb.AppendLine($"                ComponentDb({mapInputType.Id}, \"{EscapeMermaid(mapInputType.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(mapInputType))}\", \"{EscapeMermaid(BuildNodeDescription(mapInputType))}\")");
                    renderedNodeIds.Add(mapInputType.Id);
                }

                sb.AppendLine($"                Component({map.Id}, \"{EscapeMermaid(map.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(map))}\", \"{EscapeMermaid(BuildNodeDescription(map))}\")");
                renderedNodeIds.Add(map.Id);

                foreach (var mapOutputType in mapOutputTypes.Where(messageType => !renderedNodeIds.Contains(messageType.Id)))
                {
                    sb.AppendLine($"                ComponentDb({mapOutputType.Id}, \"{EscapeMermaid(mapOutputType.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(mapOutputType))}\", \"{EscapeMermaid(BuildNodeDescription(mapOutputType))}\")");
                    renderedNodeIds.Add(mapOutputType.Id);
                }

                sb.AppendLine("            }");
            }

            sb.AppendLine("        }");
        }

        var renderedSendPorts = GetOrderedNodes(graph, "SendPort");
        var renderedSendPortGroups = GetOrderedNodes(graph, "SendPortGroup");
        if (renderedSendPortGroups.Count > 0 || renderedSendPorts.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_component_egress, \"Egress messaging\") {");
            // Here the group boundary is always opened, even when the group has no members, and
            // the group itself is drawn as a plain Component.
            foreach (var group in renderedSendPortGroups)
            {
                var members = GetRelatedNodes(group, sendPortsByGroup, nodeById, "SendPort");
                sb.AppendLine($"            Container_Boundary(cb_{Sanitize(group.Id)}, \"Send Port Group — {EscapeMermaid(group.Label)}\") {{");
                sb.AppendLine($"                Component({group.Id}, \"{EscapeMermaid(group.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(group))}\", \"{EscapeMermaid(BuildNodeDescription(group))}\")");
                renderedNodeIds.Add(group.Id);

                foreach (var port in members.Where(port => !renderedNodeIds.Contains(port.Id)))
                {
                    AppendSendPort(sb, port, pipelineUsageByOwner, outboundMessageTypesByPort, nodeById, renderedNodeIds, "                ");
                }

                sb.AppendLine("            }");
            }

            // Send ports that belong to no drawn group are emitted at the egress layer level with
            // their pipelines and outbound message types.
            foreach (var port in renderedSendPorts.Where(port => !renderedNodeIds.Contains(port.Id)))
            {
                AppendSendPort(sb, port, pipelineUsageByOwner, outboundMessageTypesByPort, nodeById, renderedNodeIds, "            ");
            }

            sb.AppendLine("        }");
        }

        // Collects the message types and pipelines that no earlier section claimed. They are
        // ordered message types first (order 6) and pipelines second (order 7), then by label and
        // id.
        var sharedDefinitions = graph.Nodes
            .Where(node => node.NodeType is "MessageType" or "Pipeline")
            .Where(node => !renderedNodeIds.Contains(node.Id))
            .OrderBy(node => GetNodeTypeOrder(node.NodeType))
            .ThenBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (sharedDefinitions.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_component_shared, \"Shared artifacts\") {");

            foreach (var definition in sharedDefinitions)
            {
                // Message types use the ComponentDb shape here too, which matches how they are
                // drawn inside the other sections.
                var shape = definition.NodeType == "MessageType" ? "ComponentDb" : "Component";
                sb.AppendLine($"            {shape}({definition.Id}, \"{EscapeMermaid(definition.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(definition))}\", \"{EscapeMermaid(BuildNodeDescription(definition))}\")");
                renderedNodeIds.Add(definition.Id);
            }

            sb.AppendLine("        }");
        }

        sb.AppendLine("    }");
        sb.AppendLine();

        var hasTrailingExternalEndpoints = false;
        // Outbound endpoints come after the application boundary. A trailing blank line is written
        // only if at least one was emitted.
        foreach (var endpoint in outboundEndpoints.Where(endpoint => !renderedNodeIds.Contains(endpoint.Id)))
        {
            AppendExternalEndpoint(sb, graph, endpoint);
            renderedNodeIds.Add(endpoint.Id);
            hasTrailingExternalEndpoints = true;
        }

        if (hasTrailingExternalEndpoints)
        {
            sb.AppendLine();
        }

        // Filtering by renderedNodeIds keeps only relationships whose two ends were declared
        // above, including endpoints on both sides.
        var evidenceEdges = GetEvidenceBackedEdges(graph, renderedNodeIds);

        foreach (var edge in evidenceEdges)
        {
            sb.AppendLine($"    Rel({edge.SourceId}, {edge.TargetId}, \"{EscapeMermaid(GetRelationshipLabel(edge))}\")");
        }

        var compact = BuildCompactGraph(graph, "Component");
        return new BizTalkC4DiagramResult("Component", sb.ToString(), compact, graph.Scope.Narrative);
    }

    /// <summary>
    /// Declares one receive location, then its pipelines, then the message types arriving at it,
    /// adding each to renderedNodeIds. Pipelines and message types already claimed elsewhere are
    /// skipped. Because of this, the first location (in the caller's order) that uses a shared
    /// pipeline or message type is the one that shows it.
    /// </summary>
    private static void AppendReceiveLocation(
        StringBuilder sb,
        TopologyNode receiveLocation,
        IReadOnlyDictionary<string, List<TopologyEdge>> pipelineUsage,
        IReadOnlyDictionary<string, List<TopologyEdge>> inboundMessageTypesByLocation,
        IReadOnlyDictionary<string, TopologyNode> nodeById,
        HashSet<string> renderedNodeIds,
        string indent)
    {
        sb.AppendLine($"{indent}Component({receiveLocation.Id}, \"{EscapeMermaid(receiveLocation.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(receiveLocation))}\", \"{EscapeMermaid(BuildNodeDescription(receiveLocation))}\")");
        renderedNodeIds.Add(receiveLocation.Id);

        foreach (var pipeline in GetRelatedNodes(receiveLocation, pipelineUsage, nodeById, "Pipeline").Where(pipeline => !renderedNodeIds.Contains(pipeline.Id)))
        {
            sb.AppendLine($"{indent}Component({pipeline.Id}, \"{EscapeMermaid(pipeline.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(pipeline))}\", \"{EscapeMermaid(BuildNodeDescription(pipeline))}\")");
            renderedNodeIds.Add(pipeline.Id);
        }

        // Message types are the sources of inbound-message-type edges, so they are found through
        // the by-target lookup with GetRelatedSourceNodes.
        foreach (var messageType in GetRelatedSourceNodes(receiveLocation, inboundMessageTypesByLocation, nodeById, "MessageType")
            .Where(messageType => !renderedNodeIds.Contains(messageType.Id)))
        {
            sb.AppendLine($"{indent}ComponentDb({messageType.Id}, \"{EscapeMermaid(messageType.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(messageType))}\", \"{EscapeMermaid(BuildNodeDescription(messageType))}\")");
            renderedNodeIds.Add(messageType.Id);
        }
    }

    /// <summary>
    /// Declares a send port's unclaimed pipelines first, then the port, then the message types it
    /// emits, so the pipelines read ahead of the port inside its boundary.
    /// </summary>
    private static void AppendSendPort(
        StringBuilder sb,
        TopologyNode sendPort,
        IReadOnlyDictionary<string, List<TopologyEdge>> pipelineUsage,
        IReadOnlyDictionary<string, List<TopologyEdge>> outboundMessageTypesByPort,
        IReadOnlyDictionary<string, TopologyNode> nodeById,
        HashSet<string> renderedNodeIds,
        string indent)
    {
        foreach (var pipeline in GetRelatedNodes(sendPort, pipelineUsage, nodeById, "Pipeline").Where(pipeline => !renderedNodeIds.Contains(pipeline.Id)))
        {
            sb.AppendLine($"{indent}Component({pipeline.Id}, \"{EscapeMermaid(pipeline.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(pipeline))}\", \"{EscapeMermaid(BuildNodeDescription(pipeline))}\")");
            renderedNodeIds.Add(pipeline.Id);
        }

        sb.AppendLine($"{indent}Component({sendPort.Id}, \"{EscapeMermaid(sendPort.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(sendPort))}\", \"{EscapeMermaid(BuildNodeDescription(sendPort))}\")");
        renderedNodeIds.Add(sendPort.Id);

        foreach (var messageType in GetRelatedNodes(sendPort, outboundMessageTypesByPort, nodeById, "MessageType").Where(messageType => !renderedNodeIds.Contains(messageType.Id)))
        {
            sb.AppendLine($"{indent}ComponentDb({messageType.Id}, \"{EscapeMermaid(messageType.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(messageType))}\", \"{EscapeMermaid(BuildNodeDescription(messageType))}\")");
            renderedNodeIds.Add(messageType.Id);
        }
    }

    private static void AppendExternalEndpoint(StringBuilder sb, BizTalkTopologyGraph graph, TopologyNode endpoint)
    {
        // Technology falls back from the node's Technology to its Scheme property and then to the
        // literal "External", so the shape always has a technology text.
        var technology = endpoint.Technology ?? endpoint.Properties?.GetValueOrDefault("Scheme") ?? "External";
        sb.AppendLine($"    Component_Ext({endpoint.Id}, \"{EscapeMermaid(endpoint.Label)}\", \"{EscapeMermaid(technology)}\", \"{EscapeMermaid(BuildExternalEndpointDescription(graph, endpoint))}\")");
    }

    /// <summary>
    /// Renders the selected runtime steps as numbered relationships between the participants they
    /// touch. Returns null when selection leaves no edges, for example when the graph has no
    /// runtime-flow edges or every one referenced a missing or unsupported participant.
    /// </summary>
    public BizTalkC4DiagramResult GenerateDynamicDiagram(BizTalkTopologyGraph graph, BizTalkDynamicDiagramMode mode = BizTalkDynamicDiagramMode.HappyPathSummary)
    {
        var nodeById = graph.Nodes.ToDictionary(node => node.Id, StringComparer.OrdinalIgnoreCase);
        var selection = SelectDynamicRuntimeEdges(graph, nodeById, mode);
        var runtimeEdges = selection.Edges;

        if (runtimeEdges.Count == 0)
        {
            return null;
        }

        // Only nodes that appear in a selected edge are declared as participants.
        var runtimeNodeIds = runtimeEdges
            .SelectMany(edge => new[] { edge.SourceId, edge.TargetId })
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var sb = new StringBuilder();
        sb.AppendLine("C4Dynamic");
        sb.AppendLine($"    title C4 Dynamic — {EscapeMermaid(graph.ApplicationName)} {EscapeMermaid(GetDynamicModeTitle(mode))}");
        sb.AppendLine();

        // Participants are declared in pipeline order, from endpoint through location, port,
        // orchestration, DTA service, group and send port to application, then by label and id.
        foreach (var node in graph.Nodes
            .Where(node => runtimeNodeIds.Contains(node.Id))
            .OrderBy(node => GetDynamicParticipantOrder(node.NodeType))
            .ThenBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase))
        {
            sb.AppendLine(RenderDynamicParticipant(node));
        }

        sb.AppendLine();

        // Steps are numbered from 1 in the order the selection returned. In happy-path mode that
        // follows the edge order 0 to 5; in hotspot mode it follows descending score.
        var stepNumber = 1;
        foreach (var edge in runtimeEdges)
        {
            sb.AppendLine($"    Rel({edge.SourceId}, {edge.TargetId}, \"{stepNumber}. {EscapeMermaid(edge.Label ?? "Observed runtime activity")}\")");
            stepNumber++;
        }

        var compact = BuildCompactGraph(graph, "Dynamic", runtimeEdges);
        // Any issues raised during aggregation are appended to the scope narrative, joined by " |
        // ", so skipped steps and widened time windows stay visible to the reader.
        var narrative = selection.Issues.Count > 0
            ? string.Create(CultureInfo.InvariantCulture, $"{graph.Scope.Narrative} Runtime evidence notes: {string.Join(" | ", selection.Issues)}")
            : graph.Scope.Narrative;

        return new BizTalkC4DiagramResult("Dynamic", sb.ToString(), compact, narrative);
    }

    /// <summary>
    /// Any mode other than ObservedRuntimeHotspots, including future values, gets the happy-path
    /// title.
    /// </summary>
    private static string GetDynamicModeTitle(BizTalkDynamicDiagramMode mode)
        => mode == BizTalkDynamicDiagramMode.ObservedRuntimeHotspots
            ? "Observed runtime hotspots"
            : "Happy path summary";

    /// <summary>
    /// Picks the runtime edges a Dynamic diagram shows. It takes every runtime-flow edge, merges
    /// them into aggregated edges, prefers consumer-path steps, and then applies the mode's
    /// ordering or chain selection. Aggregation issues are passed through unchanged.
    /// </summary>
    private static DynamicRuntimeEdgeSelectionResult SelectDynamicRuntimeEdges(
        BizTalkTopologyGraph graph,
        IReadOnlyDictionary<string, TopologyNode> nodeById,
        BizTalkDynamicDiagramMode mode)
    {
        // The edge type is compared case-sensitively here, unlike the lookups used by the static
        // diagrams.
        var runtimeEdges = graph.Edges
            .Where(edge => edge.EdgeType == "runtime-flow")
            .ToList();

        if (runtimeEdges.Count == 0)
        {
            return new DynamicRuntimeEdgeSelectionResult([], []);
        }

        var aggregation = AggregateDynamicRuntimeEdges(runtimeEdges, nodeById);
        // Steps of order below 90 form the message path. Order-90 steps (DTA service or
        // orchestration to application) are shown only when no path step exists. For example, with
        // edges of order 2, 3 and 90, only the first two remain.
        var consumerEdges = aggregation.Edges.Any(edge => GetDynamicEdgeOrder(edge, nodeById) < 90)
            ? aggregation.Edges.Where(edge => GetDynamicEdgeOrder(edge, nodeById) < 90).ToList()
            : aggregation.Edges;

        // Hotspot mode keeps every remaining edge, ranked by score with ties broken by path order
        // and ids. Happy-path mode reduces them to one chain through the busiest processing node.
        var selectedEdges = mode == BizTalkDynamicDiagramMode.ObservedRuntimeHotspots
            ? consumerEdges
                .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                .ThenBy(edge => GetDynamicEdgeOrder(edge, nodeById))
                .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
                .ThenBy(edge => edge.Label, StringComparer.OrdinalIgnoreCase)
                .ToList()
            : BuildHappyPathSummaryEdges(consumerEdges, nodeById);

        return new DynamicRuntimeEdgeSelectionResult(selectedEdges, aggregation.Issues);
    }

    /// <summary>
    /// Builds a single chain: endpoint, location, port, processing node, group, send port,
    /// endpoint. It walks outward from the most active orchestration or DTA service and, at each
    /// hop, takes the highest-scoring edge of the expected order. It returns at most six edges,
    /// sorted by order.
    /// </summary>
    private static List<TopologyEdge> BuildHappyPathSummaryEdges(
        IReadOnlyList<TopologyEdge> runtimeEdges,
        IReadOnlyDictionary<string, TopologyNode> nodeById)
    {
        // Chooses the Orchestration or DtaService node whose strongest adjacent edge has the
        // highest score. Label breaks ties. Nodes missing from nodeById are excluded before
        // nodeById[nodeId] is indexed.
        var primaryProcessingNodeId = runtimeEdges
            .SelectMany(edge => new[] { edge.SourceId, edge.TargetId })
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(nodeId => nodeById.TryGetValue(nodeId, out var node) && node.NodeType is "Orchestration" or "DtaService")
            .OrderByDescending(nodeId => runtimeEdges.Where(edge => edge.SourceId.Equals(nodeId, StringComparison.OrdinalIgnoreCase) || edge.TargetId.Equals(nodeId, StringComparison.OrdinalIgnoreCase))
                .Max(edge => GetDynamicEdgeScore(edge, nodeById)))
            .ThenBy(nodeId => nodeById[nodeId].Label, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        // Without any orchestration or DTA service, the chain cannot be anchored, so only the
        // single strongest edge is kept. An empty input yields an empty list.
        if (string.IsNullOrWhiteSpace(primaryProcessingNodeId))
        {
            var strongestEdge = runtimeEdges
                .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                .ThenBy(edge => GetDynamicEdgeOrder(edge, nodeById))
                .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
            return strongestEdge == null ? [] : [strongestEdge];
        }

        var retainedEdges = new List<TopologyEdge>();
        // Order 2 is any receive location or port feeding the processing node.
        var primaryInboundEdge = runtimeEdges
            .Where(edge => edge.TargetId.Equals(primaryProcessingNodeId, StringComparison.OrdinalIgnoreCase)
                && GetDynamicEdgeOrder(edge, nodeById) == 2)
            .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
            .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        if (primaryInboundEdge != null)
        {
            // Order-1 edges run ReceiveLocation -> ReceivePort. This hop matches only when the
            // inbound edge starts at a receive port; when it starts at a location, the chain stops
            // at that location.
            var receiveLocationEdge = runtimeEdges
                .Where(edge => edge.TargetId.Equals(primaryInboundEdge.SourceId, StringComparison.OrdinalIgnoreCase)
                    && GetDynamicEdgeOrder(edge, nodeById) == 1)
                .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();

            if (receiveLocationEdge != null)
            {
                // Order 0 is an external endpoint feeding the receive location just found.
                var receivePortEdge = runtimeEdges
                    .Where(edge => edge.TargetId.Equals(receiveLocationEdge.SourceId, StringComparison.OrdinalIgnoreCase)
                        && GetDynamicEdgeOrder(edge, nodeById) == 0)
                    .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                    .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                    .FirstOrDefault();

                if (receivePortEdge != null)
                {
                    // The order in which edges are added does not matter, because the final list
                    // is re-sorted by edge order.
                    retainedEdges.Add(receivePortEdge);
                }

                retainedEdges.Add(receiveLocationEdge);
            }

            retainedEdges.Add(primaryInboundEdge);
        }

        // Order 3 is the processing node sending to a send port or group.
        var primaryOutboundEdge = runtimeEdges
            .Where(edge => edge.SourceId.Equals(primaryProcessingNodeId, StringComparison.OrdinalIgnoreCase)
                && GetDynamicEdgeOrder(edge, nodeById) == 3)
            .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
            .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        if (primaryOutboundEdge != null)
        {
            retainedEdges.Add(primaryOutboundEdge);
            var sendPortId = primaryOutboundEdge.TargetId;
            // When the outbound target is a group, the best order-4 member edge is followed, so
            // the endpoint hop starts from a concrete send port.
            if (nodeById.TryGetValue(primaryOutboundEdge.TargetId, out var targetNode)
                && targetNode.NodeType == "SendPortGroup")
            {
                var memberEdge = runtimeEdges
                    .Where(edge => edge.SourceId.Equals(primaryOutboundEdge.TargetId, StringComparison.OrdinalIgnoreCase)
                        && GetDynamicEdgeOrder(edge, nodeById) == 4)
                    .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                    .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
                    .FirstOrDefault();

                if (memberEdge != null)
                {
                    retainedEdges.Add(memberEdge);
                    sendPortId = memberEdge.TargetId;
                }
            }

            // Order 5 requires a SendPort source. If a group had no member edge, sendPortId is
            // still the group id, and no endpoint edge is found.
            var endpointEdge = runtimeEdges
                .Where(edge => edge.SourceId.Equals(sendPortId, StringComparison.OrdinalIgnoreCase)
                    && GetDynamicEdgeOrder(edge, nodeById) == 5)
                .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();

            if (endpointEdge != null)
            {
                retainedEdges.Add(endpointEdge);
            }
        }

        // Used when the processing node has no order-2 or order-3 edges, for example when it only
        // reports to an application. The single strongest edge touching it is kept, so the diagram
        // is never empty while a primary node exists.
        if (retainedEdges.Count == 0)
        {
            var fallback = runtimeEdges
                .Where(edge => edge.SourceId.Equals(primaryProcessingNodeId, StringComparison.OrdinalIgnoreCase) || edge.TargetId.Equals(primaryProcessingNodeId, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                .ThenBy(edge => GetDynamicEdgeOrder(edge, nodeById))
                .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();

            if (fallback != null)
            {
                retainedEdges.Add(fallback);
            }
        }

        // Distinct removes an edge picked twice. Sorting by order then gives the reading sequence
        // 0 to 5 used for step numbering.
        return retainedEdges
            .Distinct()
            .OrderBy(edge => GetDynamicEdgeOrder(edge, nodeById))
            .ThenByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
            .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Application participants are drawn as ContainerDb and all others as Container. Endpoints use
    /// endpoint-specific subtitles and descriptions that carry observed metadata.
    /// </summary>
    private static string RenderDynamicParticipant(TopologyNode node)
    {
        var subtitle = node.NodeType == "ExternalEndpoint"
            ? BuildDynamicEndpointSubtitle(node)
            : BuildDynamicNodeSubtitle(node);
        var description = node.NodeType == "ExternalEndpoint"
            ? BuildDynamicEndpointDescription(node)
            : BuildDynamicNodeDescription(node);

        return node.NodeType switch
        {
            "Application" => $"    ContainerDb({node.Id}, \"{EscapeMermaid(node.Label)}\", \"{EscapeMermaid(subtitle)}\", \"{EscapeMermaid(description)}\")",
            "ExternalEndpoint" => $"    Container({node.Id}, \"{EscapeMermaid(node.Label)}\", \"{EscapeMermaid(subtitle)}\", \"{EscapeMermaid(description)}\")",
            _ => $"    Container({node.Id}, \"{EscapeMermaid(node.Label)}\", \"{EscapeMermaid(subtitle)}\", \"{EscapeMermaid(description)}\")",
        };
    }

    /// <summary>
    /// Used only to order participant declarations. Unlisted node types sort last at 99.
    /// </summary>
    private static int GetDynamicParticipantOrder(string nodeType)
    {
        return nodeType switch
        {
            "ExternalEndpoint" => 0,
            "ReceiveLocation" => 1,
            "ReceivePort" => 2,
            "Orchestration" => 3,
            "DtaService" => 4,
            "SendPortGroup" => 5,
            "SendPort" => 6,
            "Application" => 7,
            _ => 99,
        };
    }

    /// <summary>
    /// Classifies an edge by its source and target node types into path positions: 0 ingress
    /// endpoint, 1 location to port, 2 into processing, 3 out to send, 4 group member, 5 egress
    /// endpoint, and 90 report to application. Any other pair, including an edge with a missing
    /// node (empty type), is 99 and is dropped by aggregation.
    /// </summary>
    private static int GetDynamicEdgeOrder(TopologyEdge edge, IReadOnlyDictionary<string, TopologyNode> nodeById)
    {
        var sourceNodeType = nodeById.TryGetValue(edge.SourceId, out var sourceNode) ? sourceNode.NodeType : string.Empty;
        var targetNodeType = nodeById.TryGetValue(edge.TargetId, out var targetNode) ? targetNode.NodeType : string.Empty;

        return (sourceNodeType, targetNodeType) switch
        {
            ("ExternalEndpoint", "ReceiveLocation") => 0,
            ("ReceiveLocation", "ReceivePort") => 1,
            ("ReceiveLocation", "Orchestration") => 2,
            ("ReceiveLocation", "DtaService") => 2,
            ("ReceivePort", "Orchestration") => 2,
            ("ReceivePort", "DtaService") => 2,
            ("ReceiveLocation", "SendPortGroup") => 3,
            ("ReceiveLocation", "SendPort") => 3,
            ("ReceivePort", "SendPortGroup") => 3,
            ("ReceivePort", "SendPort") => 3,
            ("Orchestration", "SendPortGroup") => 3,
            ("Orchestration", "SendPort") => 3,
            ("DtaService", "Application") => 90,
            ("Orchestration", "Application") => 90,
            ("SendPortGroup", "SendPort") => 4,
            ("SendPort", "ExternalEndpoint") => 5,
            _ => 99,
        };
    }

    /// <summary>
    /// Weights failures above logpoints above instances. For example, 2 failed, 5 observed and 40
    /// instances gives 2,000,000 + 5,000 + 40 = 2,005,040. The result is raised to the higher of
    /// the two end nodes' scores, so an edge touching a failing node ranks high even with zero
    /// counts of its own.
    /// </summary>
    private static long GetDynamicEdgeScore(TopologyEdge edge, IReadOnlyDictionary<string, TopologyNode> nodeById)
    {
        var instanceCount = BizTalkTopologyLabelHelper.GetLongProperty(edge.Properties, "RuntimeInstanceCount");
        var failedCount = BizTalkTopologyLabelHelper.GetLongProperty(edge.Properties, "RuntimeFailedOrTerminatedCount");
        var observedCount = BizTalkTopologyLabelHelper.GetLongProperty(edge.Properties, "RuntimeObservedCount");
        var edgeScore = failedCount * 1_000_000L + observedCount * 1_000L + instanceCount;
        return Math.Max(edgeScore, Math.Max(GetDynamicNodeScore(edge.SourceId, nodeById), GetDynamicNodeScore(edge.TargetId, nodeById)));
    }

    /// <summary>
    /// Same weighting as edges, except that the middle term reads ObservedLogPointCount rather than
    /// RuntimeObservedCount. An unknown id scores 0.
    /// </summary>
    private static long GetDynamicNodeScore(string nodeId, IReadOnlyDictionary<string, TopologyNode> nodeById)
    {
        if (!nodeById.TryGetValue(nodeId, out var node))
        {
            return 0;
        }

        var instanceCount = GetLongProperty(node, "RuntimeInstanceCount");
        var failedCount = GetLongProperty(node, "RuntimeFailedOrTerminatedCount");
        var observedCount = GetLongProperty(node, "ObservedLogPointCount");
        return failedCount * 1_000_000L + observedCount * 1_000L + instanceCount;
    }

    /// <summary>
    /// A missing Properties dictionary, a missing key or an unparseable value all read as 0, so
    /// score and summary arithmetic never sees null.
    /// </summary>
    private static long GetLongProperty(TopologyNode node, string propertyName)
    {
        if (!(node.Properties?.TryGetValue(propertyName, out var rawValue) ?? false)
            || !long.TryParse(rawValue, out var value))
        {
            return 0;
        }

        return value;
    }

    /// <summary>
    /// Joins the static subtitle with runtime and observed summaries using " | ". Blank parts are
    /// dropped, so a node with no runtime data keeps its plain subtitle.
    /// </summary>
    private static string BuildDynamicNodeSubtitle(TopologyNode node)
    {
        var metadata = new List<string>();
        AddDynamicMetadata(metadata, BuildNodeSubtitle(node));
        AddDynamicMetadata(metadata, BuildRuntimeSummary(node));
        AddDynamicMetadata(metadata, BuildObservedSummary(node));
        return string.Join(" | ", metadata.Where(item => !string.IsNullOrWhiteSpace(item)));
    }

    private static string BuildDynamicNodeDescription(TopologyNode node)
    {
        var metadata = new List<string>();
        AddDynamicMetadata(metadata, BuildNodeDescription(node));
        AddDynamicMetadata(metadata, BuildObservedWindow(node));
        return string.Join(" | ", metadata.Where(item => !string.IsNullOrWhiteSpace(item)));
    }

    /// <summary>
    /// Uses the single-argument description with no graph. The endpoint's role therefore comes only
    /// from its Direction property and otherwise reads as a plain or aggregated "external
    /// endpoint".
    /// </summary>
    private static string BuildDynamicEndpointSubtitle(TopologyNode node)
    {
        var metadata = new List<string> { BuildExternalEndpointDescription(node) };
        AddDynamicMetadata(metadata, BuildObservedSummary(node));
        return string.Join(" | ", metadata.Where(item => !string.IsNullOrWhiteSpace(item)));
    }

    private static string BuildDynamicEndpointDescription(TopologyNode node)
    {
        var metadata = new List<string>();
        AddDynamicMetadata(metadata, node.Description);
        AddDynamicMetadata(metadata, node.Properties?.GetValueOrDefault("ObservedDefaultMessageType"));
        AddDynamicMetadata(metadata, BuildObservedWindow(node));
        return string.Join(" | ", metadata.Where(item => !string.IsNullOrWhiteSpace(item)));
    }

    /// <summary>
    /// Lists only non-zero counts, for example "12 instance(s) | 11 completed | 1
    /// failed/terminated". Returns null when all three are zero, so AddDynamicMetadata skips it.
    /// </summary>
    private static string BuildRuntimeSummary(TopologyNode node)
    {
        var instances = GetLongProperty(node, "RuntimeInstanceCount");
        var completed = GetLongProperty(node, "RuntimeCompletedCount");
        var failed = GetLongProperty(node, "RuntimeFailedOrTerminatedCount");
        var parts = new List<string>();
        if (instances > 0)
        {
            parts.Add($"{instances} instance(s)");
        }

        if (completed > 0)
        {
            parts.Add($"{completed} completed");
        }

        if (failed > 0)
        {
            parts.Add($"{failed} failed/terminated");
        }

        return parts.Count == 0 ? null : string.Join(" | ", parts);
    }

    /// <summary>
    /// Returns null when there is neither a logpoint count nor a default message type. Otherwise it
    /// builds text such as "7 logpoint(s) | message type X".
    /// </summary>
    private static string BuildObservedSummary(TopologyNode node)
    {
        var count = GetLongProperty(node, "ObservedLogPointCount");
        if (count == 0 && string.IsNullOrWhiteSpace(node.Properties?.GetValueOrDefault("ObservedDefaultMessageType")))
        {
            return null;
        }

        var parts = new List<string>();
        if (count > 0)
        {
            parts.Add($"{count} logpoint(s)");
        }

        if (!string.IsNullOrWhiteSpace(node.Properties?.GetValueOrDefault("ObservedDefaultMessageType")))
        {
            parts.Add("message type " + node.Properties["ObservedDefaultMessageType"]);
        }

        return string.Join(" | ", parts);
    }

    /// <summary>
    /// When only one bound is null, that side prints "unknown"; when both are blank, the window is
    /// omitted.
    /// </summary>
    private static string BuildObservedWindow(TopologyNode node)
    {
        var firstSeen = node.Properties?.GetValueOrDefault("ObservedFirstSeen");
        var lastSeen = node.Properties?.GetValueOrDefault("ObservedLastSeen");
        if (string.IsNullOrWhiteSpace(firstSeen) && string.IsNullOrWhiteSpace(lastSeen))
        {
            return null;
        }

        return $"Observed window {firstSeen ?? "unknown"} -> {lastSeen ?? "unknown"}";
    }

    private static void AddDynamicMetadata(List<string> metadata, string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            metadata.Add(value);
        }
    }

    /// <summary>
    /// Merges raw runtime-flow edges into one edge per path order, source, target and normalized
    /// message type, and sums their counts. Problems are collected as issue strings instead of
    /// thrown. The output is sorted by order, ids and message type key, so later selection is
    /// deterministic.
    /// </summary>
    private static DynamicRuntimeEdgeSelectionResult AggregateDynamicRuntimeEdges(
        IReadOnlyList<TopologyEdge> runtimeEdges,
        IReadOnlyDictionary<string, TopologyNode> nodeById)
    {
        var buckets = new Dictionary<string, DynamicRuntimeEdgeAccumulator>(StringComparer.OrdinalIgnoreCase);
        var issues = new List<string>();

        foreach (var edge in runtimeEdges)
        {
            // An edge pointing at an id that is not in the graph cannot be placed on the path, so
            // it is skipped and reported.
            if (!nodeById.TryGetValue(edge.SourceId, out var sourceNode) || !nodeById.TryGetValue(edge.TargetId, out var targetNode))
            {
                issues.Add(string.Create(CultureInfo.InvariantCulture, $"Skipped runtime step {edge.SourceId}->{edge.TargetId}: source or target node was missing."));
                continue;
            }

            var order = GetDynamicEdgeOrder(edge, nodeById);
            // Only order 99 is rejected here. Order-90 application steps are kept so
            // SelectDynamicRuntimeEdges can fall back to them.
            if (order > 90)
            {
                issues.Add(string.Create(CultureInfo.InvariantCulture, $"Skipped runtime step {sourceNode.Label}->{targetNode.Label}: unsupported participant path."));
                continue;
            }

            var runtimeMessageType = ResolveRuntimeMessageType(edge, sourceNode, targetNode);
            // The action comes from the RuntimeAction property, then from the first label segment,
            // then from the edge type. The first edge in a bucket fixes it.
            var action = BizTalkTopologyLabelHelper.FirstNonBlank(edge.Properties?.GetValueOrDefault("RuntimeAction"), BizTalkTopologyLabelHelper.GetFirstLabelSegment(edge.Label), edge.EdgeType);
            var segment = BizTalkTopologyLabelHelper.FirstNonBlank(edge.Properties?.GetValueOrDefault("RuntimeSegment"), "Observed");
            var technology = BizTalkTopologyLabelHelper.FirstNonBlank(edge.Properties?.GetValueOrDefault("RuntimeTechnology"), edge.Technology, targetNode.Technology);
            // Two edges between the same nodes merge only when their normalized message type keys
            // match. For example, two A -> B edges with different message types stay as two steps.
            var key = string.Join("|", order.ToString(CultureInfo.InvariantCulture), edge.SourceId, edge.TargetId, runtimeMessageType.MessageTypeKey);

            // Action, segment, technology and display type are taken from the first edge that
            // creates the bucket; later edges in the bucket only add to its counters and window.
            if (!buckets.TryGetValue(key, out var bucket))
            {
                bucket = new DynamicRuntimeEdgeAccumulator(
                    edge.SourceId,
                    edge.TargetId,
                    edge.EdgeType,
                    order,
                    action,
                    segment,
                    technology,
                    runtimeMessageType.MessageTypeKey,
                    runtimeMessageType.MessageTypeDisplay,
                    0);
                buckets.Add(key, bucket);
            }

            // Each metric is read with both the edge label and its properties, together with a
            // label suffix such as "instance(s)", and is summed across every edge in the bucket.
            bucket.InstanceCount += BizTalkTopologyLabelHelper.ReadLongMetric(edge.Label, edge.Properties, "RuntimeInstanceCount", "instance(s)");
            bucket.CompletedCount += BizTalkTopologyLabelHelper.ReadLongMetric(edge.Label, edge.Properties, "RuntimeCompletedCount", "completed");
            bucket.FailedCount += BizTalkTopologyLabelHelper.ReadLongMetric(edge.Label, edge.Properties, "RuntimeFailedOrTerminatedCount", "failed/terminated");
            bucket.ObservedCount += BizTalkTopologyLabelHelper.ReadLongMetric(edge.Label, edge.Properties, "RuntimeObservedCount", "logpoint(s)");
            bucket.MessageTypeCount += runtimeMessageType.MessageTypeCount;

            // The bucket window grows to the earliest first-seen and the latest last-seen across
            // its edges, using the helper's Min and Max over nullable values.
            var runtimeWindow = ResolveRuntimeWindow(edge, sourceNode, targetNode);
            bucket.FirstSeen = BizTalkTopologyLabelHelper.Min(bucket.FirstSeen, runtimeWindow.FirstSeen);
            bucket.LastSeen = BizTalkTopologyLabelHelper.Max(bucket.LastSeen, runtimeWindow.LastSeen);

            // An explicit RuntimeSkipReason takes precedence over the window issue. The set
            // ignores case, so a repeated reason is recorded once.
            var skipReason = BizTalkTopologyLabelHelper.FirstNonBlank(edge.Properties?.GetValueOrDefault("RuntimeSkipReason"), runtimeWindow.Issue);
            if (!string.IsNullOrWhiteSpace(skipReason))
            {
                bucket.SkipReasons.Add(skipReason);
            }
        }

        return new DynamicRuntimeEdgeSelectionResult(
            buckets.Values
                .OrderBy(bucket => bucket.Order)
                .ThenBy(bucket => bucket.SourceId, StringComparer.OrdinalIgnoreCase)
                .ThenBy(bucket => bucket.TargetId, StringComparer.OrdinalIgnoreCase)
                .ThenBy(bucket => bucket.MessageTypeKey, StringComparer.OrdinalIgnoreCase)
                .Select(BuildRuntimeFlowEdge)
                .ToList(),
            issues);
    }

    /// <summary>
    /// Turns a bucket back into a runtime-flow edge. Its properties hold the summed counts, message
    /// type, window and duration, and its label lists the non-empty facts separated by " | ".
    /// </summary>
    private static TopologyEdge BuildRuntimeFlowEdge(DynamicRuntimeEdgeAccumulator bucket)
    {
        var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["RuntimeAction"] = bucket.Action,
            ["RuntimeSegment"] = bucket.Segment,
            ["RuntimeTechnology"] = bucket.Technology ?? string.Empty,
            ["RuntimeInstanceCount"] = bucket.InstanceCount.ToString(CultureInfo.InvariantCulture),
            ["RuntimeCompletedCount"] = bucket.CompletedCount.ToString(CultureInfo.InvariantCulture),
            ["RuntimeFailedOrTerminatedCount"] = bucket.FailedCount.ToString(CultureInfo.InvariantCulture),
            ["RuntimeObservedCount"] = bucket.ObservedCount.ToString(CultureInfo.InvariantCulture),
            ["RuntimeMessageType"] = bucket.MessageTypeKey,
            ["RuntimeMessageTypeDisplay"] = bucket.MessageTypeDisplay ?? string.Empty,
            ["RuntimeMessageTypeCount"] = bucket.MessageTypeCount.ToString(CultureInfo.InvariantCulture),
            ["RuntimeSkipReason"] = bucket.SkipReasons.Count == 0
                ? string.Empty
                : string.Join("; ", bucket.SkipReasons.OrderBy(reason => reason, StringComparer.OrdinalIgnoreCase)),
        };

        if (bucket.FirstSeen.HasValue)
        {
            // Timestamps are written in round-trip "O" format with the invariant culture, so they
            // can be parsed back without loss.
            properties["RuntimeFirstSeen"] = bucket.FirstSeen.Value.ToString("O", CultureInfo.InvariantCulture);
        }

        if (bucket.LastSeen.HasValue)
        {
            properties["RuntimeLastSeen"] = bucket.LastSeen.Value.ToString("O", CultureInfo.InvariantCulture);
        }

        if (bucket.FirstSeen.HasValue && bucket.LastSeen.HasValue)
        {
            var duration = bucket.LastSeen.Value - bucket.FirstSeen.Value;
            // A window whose last-seen lies before its first-seen is clamped to 0 seconds, never
            // negative.
            properties["RuntimeDurationSeconds"] = Math.Max(0, (long)duration.TotalSeconds).ToString(CultureInfo.InvariantCulture);
            properties["RuntimeDurationSummary"] = BizTalkTopologyLabelHelper.FormatRuntimeDuration(duration);
        }

        // The label always starts with the action, for example "Receive | transport FILE | 12
        // instance(s) | 12 completed | message type X | duration 3m".
        var metadata = new List<string> { bucket.Action };
        if (!string.IsNullOrWhiteSpace(bucket.Technology))
        {
            metadata.Add(string.Create(CultureInfo.InvariantCulture, $"transport {bucket.Technology}"));
        }

        if (bucket.InstanceCount > 0)
        {
            metadata.Add(string.Create(CultureInfo.InvariantCulture, $"{bucket.InstanceCount} instance(s)"));
        }

        if (bucket.CompletedCount > 0)
        {
            metadata.Add(string.Create(CultureInfo.InvariantCulture, $"{bucket.CompletedCount} completed"));
        }

        if (bucket.FailedCount > 0)
        {
            metadata.Add(string.Create(CultureInfo.InvariantCulture, $"{bucket.FailedCount} failed/terminated"));
        }

        if (!string.IsNullOrWhiteSpace(bucket.MessageTypeDisplay))
        {
            metadata.Add(string.Create(CultureInfo.InvariantCulture, $"message type {BizTalkTopologyLabelHelper.FormatMessageType(bucket.MessageTypeDisplay, bucket.MessageTypeCount)}"));
        }

        if (bucket.ObservedCount > 0)
        {
            metadata.Add(string.Create(CultureInfo.InvariantCulture, $"{bucket.ObservedCount} logpoint(s)"));
        }

        if (properties.TryGetValue("RuntimeDurationSummary", out var durationSummary) && !string.IsNullOrWhiteSpace(durationSummary))
        {
            metadata.Add(string.Create(CultureInfo.InvariantCulture, $"duration {durationSummary}"));
        }

        // The edge type is the first source edge's type, runtime-flow. Technology may be null when
        // none of the fallbacks had a value.
        return new TopologyEdge(bucket.SourceId, bucket.TargetId, bucket.EdgeType, string.Join(" | ", metadata), bucket.Technology, properties);
    }

    /// <summary>
    /// Resolves which message type a runtime edge carries, how to key it for merging, and how many
    /// types it stands for.
    /// </summary>
    private static (string MessageTypeKey, string MessageTypeDisplay, long MessageTypeCount) ResolveRuntimeMessageType(
        TopologyEdge edge,
        TopologyNode sourceNode,
        TopologyNode targetNode)
    {
        var edgeMessageTypeDisplay = BizTalkTopologyLabelHelper.FirstNonBlank(edge.Properties?.GetValueOrDefault("RuntimeMessageTypeDisplay"), edge.Properties?.GetValueOrDefault("RuntimeMessageType"));
        var edgeLabelMessageType = BizTalkTopologyLabelHelper.TryExtractLabelValue(edge.Label, "message type ");
        var targetMessageType = targetNode.Properties?.GetValueOrDefault("ObservedDefaultMessageType");
        var sourceMessageType = sourceNode.Properties?.GetValueOrDefault("ObservedDefaultMessageType");
        // Precedence runs from the edge's own properties to the "message type " value in its
        // label, then to the target node's observed default, then to the source node's.
        var messageTypeDisplay = BizTalkTopologyLabelHelper.FirstNonBlank(edgeMessageTypeDisplay, edgeLabelMessageType, targetMessageType, sourceMessageType);
        var messageTypeKey = BizTalkTopologyLabelHelper.NormalizeMessageTypeKey(messageTypeDisplay);
        var messageTypeCount = BizTalkTopologyLabelHelper.GetLongProperty(edge.Properties, "RuntimeMessageTypeCount");
        // When the property count is absent or 0, the count is taken from a trailing number in the
        // label's message type text, if the helper finds one.
        if (messageTypeCount == 0 && !string.IsNullOrWhiteSpace(edgeLabelMessageType))
        {
            messageTypeCount = BizTalkTopologyLabelHelper.TryExtractTrailingCount(edgeLabelMessageType);
        }

        return (messageTypeKey, messageTypeDisplay, messageTypeCount);
    }

    /// <summary>
    /// Works out the time span an edge was active by intersecting its own window with both
    /// participants' windows. The third value is an issue text when the span had to be widened or
    /// could not be bounded.
    /// </summary>
    private static (DateTimeOffset? FirstSeen, DateTimeOffset? LastSeen, string Issue) ResolveRuntimeWindow(TopologyEdge edge, TopologyNode sourceNode, TopologyNode targetNode)
    {
        // On nodes, the Observed timestamps take precedence over the Runtime ones. Edges carry
        // only Runtime timestamps.
        var sourceFirstSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "ObservedFirstSeen") ?? BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "RuntimeFirstSeen");
        var sourceLastSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "ObservedLastSeen") ?? BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "RuntimeLastSeen");
        var targetFirstSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "ObservedFirstSeen") ?? BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "RuntimeFirstSeen");
        var targetLastSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "ObservedLastSeen") ?? BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "RuntimeLastSeen");
        var edgeFirstSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(edge.Properties, "RuntimeFirstSeen");
        var edgeLastSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(edge.Properties, "RuntimeLastSeen");
        var preferredFirstCandidates = new List<DateTimeOffset>();
        var preferredLastCandidates = new List<DateTimeOffset>();

        BizTalkTopologyLabelHelper.AddIfHasValue(preferredFirstCandidates, edgeFirstSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(preferredFirstCandidates, sourceFirstSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(preferredFirstCandidates, targetFirstSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(preferredLastCandidates, edgeLastSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(preferredLastCandidates, sourceLastSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(preferredLastCandidates, targetLastSeen);

        // Without any start or any end candidate, the edge's own values are returned as they are,
        // possibly null, together with an issue.
        if (preferredFirstCandidates.Count == 0 || preferredLastCandidates.Count == 0)
        {
            return (edgeFirstSeen, edgeLastSeen, "Runtime duration could not be bounded from participant evidence.");
        }

        // The overlap runs from the latest start to the earliest end. For example, edge
        // 10:00–10:30, source 10:05–10:20 and target 09:50–10:40 gives 10:05–10:20.
        var overlapStart = preferredFirstCandidates.Max();
        var overlapEnd = preferredLastCandidates.Min();

        if (overlapEnd < overlapStart)
        {
            // Disjoint windows fall back to the full envelope, from the earliest start to the
            // latest end, and the fallback is reported.
            return (preferredFirstCandidates.Min(), preferredLastCandidates.Max(), "Runtime duration fell back to the broader observed window because participant evidence did not overlap.");
        }

        return (overlapStart, overlapEnd, null);
    }

    /// <summary>
    /// Summarizes a diagram as counts plus sorted, distinct node and edge types. For Dynamic with
    /// selected edges, it counts only the nodes those edges touch; for other levels it filters
    /// nodes by type.
    /// </summary>
    private static BizTalkC4CompactGraphDto BuildCompactGraph(
        BizTalkTopologyGraph graph,
        string diagramType,
        IReadOnlyList<TopologyEdge> dynamicEdges = null)
    {
        // Context and Container use fixed type lists; Component takes every type except the four
        // non-artifact ones.
        var relevantNodeTypes = diagramType switch
        {
            "Context" => new HashSet<string> { "Application", "ReferencedApplication", "ReceiveLocation", "SendPort", "ExternalEndpoint" },
            "Container" => new HashSet<string> { "ReceivePort", "ReceiveLocation", "Orchestration", "Map", "SendPort", "SendPortGroup", "Schema", "Pipeline" },
            "Component" => graph.Nodes.Select(n => n.NodeType).Where(t => t is not "Application" and not "ReferencedApplication" and not "DtaService" and not "ExternalEndpoint").ToHashSet(),
            "Dynamic" => graph.Nodes.Select(n => n.NodeType).ToHashSet(),
            _ => graph.Nodes.Select(n => n.NodeType).ToHashSet(),
        };

        List<TopologyNode> returnedNodes;
        List<TopologyEdge> returnedEdges;

        if (diagramType == "Dynamic" && dynamicEdges != null)
        {
            var relevantNodeIds = dynamicEdges
                .SelectMany(edge => new[] { edge.SourceId, edge.TargetId })
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            returnedNodes = graph.Nodes.Where(node => relevantNodeIds.Contains(node.Id)).ToList();
            returnedEdges = dynamicEdges.ToList();
        }
        else
        {
            returnedNodes = graph.Nodes.Where(n => relevantNodeTypes.Contains(n.NodeType)).ToList();
            // Outside the dynamic case the edge count covers every graph edge, not only those
            // drawn.
            returnedEdges = graph.Edges.ToList();
        }

        var nodeTypes = returnedNodes.Select(n => n.NodeType).Distinct().OrderBy(t => t).ToList();
        var edgeTypes = returnedEdges.Select(e => e.EdgeType).Distinct().OrderBy(t => t).ToList();

        return new BizTalkC4CompactGraphDto(
            ReturnedNodeCount: returnedNodes.Count,
            ReturnedEdgeCount: returnedEdges.Count,
            IncludedNodeTypes: nodeTypes,
            IncludedEdgeTypes: edgeTypes);
    }

    /// <summary>
    /// Used to order shared message types and pipelines in the Component diagram. MessageType and
    /// Schema share rank 6.
    /// </summary>
    private static int GetNodeTypeOrder(string nodeType)
    {
        return nodeType switch
        {
            "ReceivePort" => 0,
            "ReceiveLocation" => 1,
            "Orchestration" => 2,
            "Map" => 3,
            "SendPortGroup" => 4,
            "SendPort" => 5,
            "MessageType" => 6,
            "Schema" => 6,
            "Pipeline" => 7,
            _ => 99,
        };
    }

    // --- Helpers ---

    private static bool HasRenderableArtifacts(BizTalkTopologyGraph graph)
    {
        // Nodes is used through List.Exists. Any node other than Application,
        // ReferencedApplication, DtaService or ExternalEndpoint counts as an artifact.
        return graph.Nodes.Exists(node => node.NodeType is not "Application" and not "ReferencedApplication" and not "DtaService" and not "ExternalEndpoint");
    }

    /// <summary>
    /// Filters by exact, case-sensitive node type and sorts by label, then id, ignoring case, so
    /// section order is stable.
    /// </summary>
    private static List<TopologyNode> GetOrderedNodes(BizTalkTopologyGraph graph, string nodeType)
    {
        return graph.Nodes
            .Where(node => node.NodeType == nodeType)
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Indexes edges of the given types by source id, ignoring case. Each list is sorted by target
    /// id and label so callers see a stable order; ids with no matching edge have no entry.
    /// </summary>
    private static Dictionary<string, List<TopologyEdge>> BuildEdgeLookup(BizTalkTopologyGraph graph, params string[] edgeTypes)
    {
        return graph.Edges
            .Where(edge => edgeTypes.Contains(edge.EdgeType, StringComparer.OrdinalIgnoreCase))
            .GroupBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(edge => edge.Label, StringComparer.OrdinalIgnoreCase)
                    .ToList(),
                StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Mirror of BuildEdgeLookup keyed by target id, used where the interesting node sits at the
    /// source end.
    /// </summary>
    private static Dictionary<string, List<TopologyEdge>> BuildEdgeLookupByTarget(BizTalkTopologyGraph graph, params string[] edgeTypes)
    {
        return graph.Edges
            .Where(edge => edgeTypes.Contains(edge.EdgeType, StringComparer.OrdinalIgnoreCase))
            .GroupBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(edge => edge.Label, StringComparer.OrdinalIgnoreCase)
                    .ToList(),
                StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Follows a parent's outgoing edges to child nodes of one type. Dangling target ids and
    /// children of another type are dropped, and the result is sorted by label and id, not by edge
    /// order. A parent with no entry yields an empty list.
    /// </summary>
    private static List<TopologyNode> GetRelatedNodes(
        TopologyNode parentNode,
        IReadOnlyDictionary<string, List<TopologyEdge>> edgesBySource,
        IReadOnlyDictionary<string, TopologyNode> nodeById,
        string expectedNodeType)
    {
        if (!edgesBySource.TryGetValue(parentNode.Id, out var edges))
        {
            return [];
        }

        return edges
            .Select(edge => nodeById.TryGetValue(edge.TargetId, out var childNode) ? childNode : null)
            .Where(childNode => childNode?.NodeType == expectedNodeType)
            .Cast<TopologyNode>()
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Same as GetRelatedNodes but walks incoming edges from the by-target lookup and returns their
    /// source nodes.
    /// </summary>
    private static List<TopologyNode> GetRelatedSourceNodes(
        TopologyNode childNode,
        IReadOnlyDictionary<string, List<TopologyEdge>> edgesByTarget,
        IReadOnlyDictionary<string, TopologyNode> nodeById,
        string expectedNodeType)
    {
        if (!edgesByTarget.TryGetValue(childNode.Id, out var edges))
        {
            return [];
        }

        return edges
            .Select(edge => nodeById.TryGetValue(edge.SourceId, out var sourceNode) ? sourceNode : null)
            .Where(sourceNode => sourceNode?.NodeType == expectedNodeType)
            .Cast<TopologyNode>()
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// The Component diagram's relationship set: ingress and egress, containment, pipeline and
    /// message-type usage, bindings and map inputs and outputs. Edges whose ends were not drawn are
    /// filtered out.
    /// </summary>
    private static List<TopologyEdge> GetEvidenceBackedEdges(BizTalkTopologyGraph graph, IReadOnlySet<string> renderedNodeIds)
    {
        var relevantEdgeTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ingress-from",
            "has-receive-location",
            "uses-receive-pipeline",
            "inbound-message-type",
            "orchestration-binding",
            "map-input",
            "map-output",
            "contains-send-port",
            "uses-send-pipeline",
            "outbound-message-type",
            "egress-to",
            "egress-fallback-to",
        };

        return graph.Edges
            .Where(edge => relevantEdgeTypes.Contains(edge.EdgeType))
            .Where(edge => renderedNodeIds.Contains(edge.SourceId) && renderedNodeIds.Contains(edge.TargetId))
            .OrderBy(edge => GetRelationshipOrder(edge.EdgeType))
            .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(edge => edge.Label, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Sort rank that reads roughly from ingress to egress. Any unlisted type gets 99 and sorts
    /// last.
    /// </summary>
    private static int GetRelationshipOrder(string edgeType)
    {
        return edgeType switch
        {
            "ingress-from" => 0,
            "has-receive-location" => 1,
            "uses-receive-pipeline" => 2,
            "inbound-message-type" => 3,
            "orchestration-binding" => 4,
            "map-input" => 5,
            "map-output" => 6,
            "contains-send-port" => 7,
            "uses-send-pipeline" => 8,
            "outbound-message-type" => 9,
            "egress-to" => 10,
            "egress-fallback-to" => 11,
            _ => 99,
        };
    }

    /// <summary>
    /// Builds the second text of an element from its type label plus selected properties, joined by
    /// " | ". For example, a two-way port with 2 locations that is referenced gives "Receive Port |
    /// 2 location(s) | Two-way | Referenced".
    /// </summary>
    private static string BuildNodeSubtitle(TopologyNode node)
    {
        var metadata = new List<string>();

        switch (node.NodeType)
        {
            case "ReceivePort":
                AddMetadata(metadata, "Receive Port");
                // The count is shown exactly as stored; it is not checked against the number of
                // receive locations actually drawn.
                if (node.Properties?.TryGetValue("ReceiveLocationCount", out var receiveLocationCount) == true)
                {
                    AddMetadata(metadata, receiveLocationCount + " location(s)");
                }
                // A flag that does not parse as a boolean adds nothing, rather than guessing a
                // direction.
                if (node.Properties?.TryGetValue("IsTwoWay", out var isTwoWay) == true && bool.TryParse(isTwoWay, out var twoWay))
                {
                    AddMetadata(metadata, twoWay ? "Two-way" : "One-way");
                }
                break;
            case "ReceiveLocation":
                AddMetadata(metadata, "Receive Location");
                AddMetadata(metadata, node.Technology);
                if (node.Properties?.TryGetValue("IsEnabled", out var isEnabled) == true && bool.TryParse(isEnabled, out var enabled))
                {
                    AddMetadata(metadata, enabled ? "Enabled" : "Disabled");
                }
                break;
            case "SendPortGroup":
                AddMetadata(metadata, "Send Port Group");
                if (node.Properties?.TryGetValue("SendPortCount", out var sendPortCount) == true)
                {
                    AddMetadata(metadata, sendPortCount + " member(s)");
                }
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("Status"));
                break;
            case "SendPort":
                AddMetadata(metadata, "Send Port");
                AddMetadata(metadata, node.Technology);
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("Status"));
                break;
            case "Orchestration":
                AddMetadata(metadata, "Orchestration");
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("Status"));
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("Host"));
                break;
            case "Map":
                AddMetadata(metadata, "Map");
                AddMetadata(metadata, BuildMapFlow(node));
                break;
            case "MessageType":
                AddMetadata(metadata, "Message Type");
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("SchemaType"));
                break;
            case "Schema":
                AddMetadata(metadata, "Schema");
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("SchemaType"));
                break;
            case "Pipeline":
                AddMetadata(metadata, "Pipeline");
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("PipelineType"));
                break;
            default:
                AddMetadata(metadata, node.NodeType);
                AddMetadata(metadata, node.Technology);
                break;
        }

        if (IsReferencedArtifact(node))
        {
            AddMetadata(metadata, "Referenced");
        }

        return string.Join(" | ", metadata);
    }

    /// <summary>
    /// Builds the third text of an element from addresses, pipelines and assembly-qualified names
    /// by type. When nothing applies it falls back to "&lt;type&gt; artifact", for example "Map
    /// artifact".
    /// </summary>
    private static string BuildNodeDescription(TopologyNode node)
    {
        var metadata = new List<string>();

        switch (node.NodeType)
        {
            case "ReceiveLocation":
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("Address"));
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("ReceivePipeline"));
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("SendPipeline"));
                break;
            case "SendPort":
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("PrimaryAddress"));
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("SecondaryAddress"));
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("SendPipeline"));
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("ReceivePipeline"));
                break;
            case "MessageType":
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("MessageType"));
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("FullName"));
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("AssemblyName"));
                break;
            case "Pipeline":
            case "Orchestration":
            case "Map":
            case "Schema":
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("FullName"));
                AddMetadata(metadata, node.Properties?.GetValueOrDefault("AssemblyName"));
                break;
        }

        // For referenced artifacts, the owning application replaces the node description, so the
        // description does not repeat what was shared.
        if (IsReferencedArtifact(node))
        {
            var sourceApp = node.Properties?.GetValueOrDefault("ApplicationName");
            AddMetadata(metadata, string.IsNullOrWhiteSpace(sourceApp) ? "Referenced artifact" : "Referenced artifact from " + sourceApp);
        }
        else
        {
            AddMetadata(metadata, node.Description);
        }

        return metadata.Count > 0 ? string.Join(" | ", metadata) : node.NodeType + " artifact";
    }

    private static bool IsReferencedArtifact(TopologyNode node)
    {
        return (node.Properties?.TryGetValue("IsReferencedArtifact", out var raw) == true
            && bool.TryParse(raw, out var value)) && value;
    }

    /// <summary>
    /// Shows a map's schema direction, for example "A -&gt; B", "-&gt; B" when the source is blank,
    /// "A -&gt;" when the target is blank, and null when both are blank.
    /// </summary>
    private static string BuildMapFlow(TopologyNode node)
    {
        var sourceSchema = node.Properties?.GetValueOrDefault("SourceSchema");
        var targetSchema = node.Properties?.GetValueOrDefault("TargetSchema");
        if (string.IsNullOrWhiteSpace(sourceSchema) && string.IsNullOrWhiteSpace(targetSchema))
        {
            return null;
        }

        if (string.IsNullOrWhiteSpace(sourceSchema))
        {
            return "-> " + targetSchema;
        }

        if (string.IsNullOrWhiteSpace(targetSchema))
        {
            return sourceSchema + " ->";
        }

        return sourceSchema + " -> " + targetSchema;
    }

    private static string GetContextEndpointAlias(TopologyNode endpoint)
    {
        return "ext_" + Sanitize(endpoint.Id);
    }

    /// <summary>
    /// Converts ingress-from, egress-to and egress-fallback-to edges into Context relationships
    /// between endpoint aliases and the main system. Edges whose endpoint is not an
    /// ExternalEndpoint node are skipped, and the sort on type, ids, label and technology fixes the
    /// output order.
    /// </summary>
    private static List<ContextRelationship> BuildContextEndpointRelationships(BizTalkTopologyGraph graph, string primaryApplicationAlias)
    {
        var endpoints = graph.Nodes
            .Where(n => n.NodeType == "ExternalEndpoint")
            .ToDictionary(n => n.Id, StringComparer.OrdinalIgnoreCase);

        var relationships = new List<ContextRelationship>();
        var emitted = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var edge in graph.Edges
            .Where(e => e.EdgeType is "ingress-from" or "egress-to" or "egress-fallback-to")
            .OrderBy(e => e.EdgeType, StringComparer.OrdinalIgnoreCase)
            .ThenBy(e => e.SourceId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(e => e.TargetId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(e => e.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(e => e.Technology, StringComparer.OrdinalIgnoreCase))
        {
            // For ingress the endpoint is the edge source; for both egress types it is the target.
            var endpointId = edge.EdgeType == "ingress-from" ? edge.SourceId : edge.TargetId;
            if (!endpoints.TryGetValue(endpointId, out var endpoint))
            {
                continue;
            }

            var relationship = edge.EdgeType == "ingress-from"
                ? new ContextRelationship(GetContextEndpointAlias(endpoint), primaryApplicationAlias, BuildEndpointRelationshipLabel(edge, endpoint))
                : new ContextRelationship(primaryApplicationAlias, GetContextEndpointAlias(endpoint), BuildEndpointRelationshipLabel(edge, endpoint));

            // A control character separates the parts of the key, so two edges that produce the
            // same source, target and label text are written once.
            var key = $"{relationship.SourceAlias}\u001F{relationship.TargetAlias}\u001F{relationship.Label}";
            if (emitted.Add(key))
            {
                relationships.Add(relationship);
            }
        }

        return relationships;
    }

    /// <summary>
    /// Describes each ReferencedApplication node as an external system. Its relationships come from
    /// the scope's referenced-application list and from cross-application edges, matched by node
    /// label ignoring case.
    /// </summary>
    private static List<RelatedApplicationContext> BuildRelatedApplications(BizTalkTopologyGraph graph, string primaryApplicationAlias)
    {
        var referencedApplicationNames = graph.Scope.ReferencedApplications.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var relatedNodes = graph.Nodes
            .Where(n => n.NodeType == "ReferencedApplication")
            .OrderBy(n => n.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(n => n.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
        var dependencyDirections = BuildCrossApplicationDependencyDirections(graph);
        var relatedApplications = new List<RelatedApplicationContext>(relatedNodes.Count);

        foreach (var relatedNode in relatedNodes)
        {
            var applicationName = relatedNode.Label;
            var alias = "ext_" + Sanitize(applicationName);
            // Applications that have no crossing edge leave direction null, so both direction
            // checks below read as false.
            dependencyDirections.TryGetValue(applicationName, out var direction);

            var descriptionParts = new List<string>();
            if (referencedApplicationNames.Contains(applicationName))
            {
                descriptionParts.Add("References");
            }

            if (direction?.OutboundToDependency == true)
            {
                descriptionParts.Add("Depends on shared BizTalk artifacts");
            }

            var relationships = new List<ContextRelationship>();
            // The outbound relationship is added only when there is something to say. A related
            // application with neither a reference nor an outbound dependency gets no arrow from
            // the main system.
            if (descriptionParts.Count > 0)
            {
                relationships.Add(new ContextRelationship(primaryApplicationAlias, alias, string.Join("; ", descriptionParts)));
            }

            if (direction?.InboundFromDependency == true)
            {
                relationships.Add(new ContextRelationship(alias, primaryApplicationAlias, "Supplies shared BizTalk artifacts"));
            }

            // Any related application not in the scope's referenced list is described as
            // dependent.
            var relationshipDescription = referencedApplicationNames.Contains(applicationName)
                ? "Referenced BizTalk Application"
                : "Dependent BizTalk Application";

            relatedApplications.Add(new RelatedApplicationContext(relatedNode, alias, relationshipDescription, relationships));
        }

        return relatedApplications;
    }

    /// <summary>
    /// Finds, for every other application, whether edges run from the primary application's
    /// artifacts to it (outbound) or from it to the primary (inbound). Both flags can become true
    /// across different edges.
    /// </summary>
    private static Dictionary<string, DependencyDirection> BuildCrossApplicationDependencyDirections(BizTalkTopologyGraph graph)
    {
        var primaryApplicationName = graph.ApplicationName;
        var nodeById = graph.Nodes.ToDictionary(node => node.Id, StringComparer.OrdinalIgnoreCase);
        var directions = new Dictionary<string, DependencyDirection>(StringComparer.OrdinalIgnoreCase);

        foreach (var edge in graph.Edges)
        {
            if (!nodeById.TryGetValue(edge.SourceId, out var sourceNode) || !nodeById.TryGetValue(edge.TargetId, out var targetNode))
            {
                continue;
            }

            // Edges touching a node with no owning application are ignored.
            if (!TryGetOwningApplication(sourceNode, out var sourceApplicationName) || !TryGetOwningApplication(targetNode, out var targetApplicationName))
            {
                continue;
            }

            if (sourceApplicationName.Equals(targetApplicationName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Edges between two non-primary applications fall through both branches and record
            // nothing.
            if (sourceApplicationName.Equals(primaryApplicationName, StringComparison.OrdinalIgnoreCase))
            {
                directions[targetApplicationName] = directions.TryGetValue(targetApplicationName, out var existing)
                    ? existing with { OutboundToDependency = true }
                    : new DependencyDirection(true, false);
            }
            else if (targetApplicationName.Equals(primaryApplicationName, StringComparison.OrdinalIgnoreCase))
            {
                directions[sourceApplicationName] = directions.TryGetValue(sourceApplicationName, out var existing)
                    ? existing with { InboundFromDependency = true }
                    : new DependencyDirection(false, true);
            }
        }

        return directions;
    }

    /// <summary>
    /// Application nodes own themselves by label; other nodes need a non-blank ApplicationName
    /// property.
    /// </summary>
    private static bool TryGetOwningApplication(TopologyNode node, out string applicationName)
    {
        if (node.NodeType is "Application" or "ReferencedApplication")
        {
            applicationName = node.Label;
            return true;
        }

        if ((node.Properties?.TryGetValue("ApplicationName", out var propertyApplicationName) ?? false)
            && !string.IsNullOrWhiteSpace(propertyApplicationName))
        {
            applicationName = propertyApplicationName;
            return true;
        }

        applicationName = string.Empty;
        return false;
    }

    /// <summary>
    /// Writes one enterprise boundary of endpoint systems, or nothing at all for an empty list. The
    /// alias combines the group name and the sanitized application name.
    /// </summary>
    private static void AppendContextEndpointGroup(StringBuilder sb, BizTalkTopologyGraph graph, IReadOnlyList<TopologyNode> endpoints, string groupName, string groupAlias)
    {
        if (endpoints.Count == 0)
        {
            return;
        }

        sb.AppendLine($"    Enterprise_Boundary({Sanitize(groupAlias)}_{Sanitize(graph.ApplicationName)}, \"{EscapeMermaid(groupName)}\") {{");
        foreach (var endpoint in endpoints)
        {
            var alias = GetContextEndpointAlias(endpoint);
            var description = BuildExternalEndpointDescription(graph, endpoint);
            sb.AppendLine($"        System_Ext({alias}, \"{EscapeMermaid(endpoint.Label)}\", \"{EscapeMermaid(description)}\")");
        }
        sb.AppendLine("    }");
        sb.AppendLine();
    }

    private static string BuildExternalEndpointDescription(TopologyNode endpoint)
        => BuildExternalEndpointDescription(null, endpoint);

    /// <summary>
    /// Builds text such as "Aggregated outbound external endpoint [technology/family]". The
    /// bracketed part is omitted when both values are blank. With a null graph, direction comes
    /// only from the Direction property.
    /// </summary>
    private static string BuildExternalEndpointDescription(BizTalkTopologyGraph graph, TopologyNode endpoint)
    {
        var technology = endpoint.Technology ?? endpoint.Properties?.GetValueOrDefault("Scheme");
        var family = endpoint.Properties?.GetValueOrDefault("AddressFamily");
        var isAggregated = IsAggregatedEndpoint(endpoint);
        var direction = ResolveEndpointDirection(graph, endpoint);
        var roleLabel = direction switch
        {
            EndpointDirection.Inbound => isAggregated ? "Aggregated inbound external endpoint" : "Inbound external endpoint",
            EndpointDirection.Outbound => isAggregated ? "Aggregated outbound external endpoint" : "Outbound external endpoint",
            EndpointDirection.Bidirectional => isAggregated ? "Aggregated bidirectional external endpoint" : "Bidirectional external endpoint",
            _ => isAggregated ? "Aggregated external endpoint" : "External endpoint",
        };

        var metadata = new List<string>();
        if (!string.IsNullOrWhiteSpace(technology))
        {
            metadata.Add(technology);
        }

        if (!string.IsNullOrWhiteSpace(family))
        {
            metadata.Add(family);
        }

        return metadata.Count == 0 ? roleLabel : roleLabel + " [" + string.Join("/", metadata) + "]";
    }

    /// <summary>
    /// An explicit Direction of Inbound or Outbound wins, ignoring case. Any other value falls
    /// through to inference from ingress-from and egress edges, where having both kinds makes the
    /// endpoint Bidirectional.
    /// </summary>
    private static EndpointDirection ResolveEndpointDirection(BizTalkTopologyGraph graph, TopologyNode endpoint)
    {
        if (endpoint.Properties?.TryGetValue("Direction", out var rawDirection) == true)
        {
            if (rawDirection.Equals("Inbound", StringComparison.OrdinalIgnoreCase))
            {
                return EndpointDirection.Inbound;
            }

            if (rawDirection.Equals("Outbound", StringComparison.OrdinalIgnoreCase))
            {
                return EndpointDirection.Outbound;
            }
        }

        // The single-argument description overload passes null, so without a usable property no
        // edge inference is possible.
        if (graph == null)
        {
            return EndpointDirection.Unknown;
        }

        var hasInbound = graph.Edges.Any(edge => edge.SourceId.Equals(endpoint.Id, StringComparison.OrdinalIgnoreCase) && edge.EdgeType.Equals("ingress-from", StringComparison.OrdinalIgnoreCase));
        var hasOutbound = graph.Edges.Any(edge => edge.TargetId.Equals(endpoint.Id, StringComparison.OrdinalIgnoreCase)
            && (edge.EdgeType.Equals("egress-to", StringComparison.OrdinalIgnoreCase) || edge.EdgeType.Equals("egress-fallback-to", StringComparison.OrdinalIgnoreCase)));

        if (hasInbound && hasOutbound)
        {
            return EndpointDirection.Bidirectional;
        }

        if (hasInbound)
        {
            return EndpointDirection.Inbound;
        }

        if (hasOutbound)
        {
            return EndpointDirection.Outbound;
        }

        return EndpointDirection.Unknown;
    }

    /// <summary>
    /// Builds text such as "Sends inbound messages via FILE (aggregated)". Technology falls back
    /// from the edge to the endpoint to its Scheme, and the " via" part is dropped when none is
    /// set.
    /// </summary>
    private static string BuildEndpointRelationshipLabel(TopologyEdge edge, TopologyNode endpoint)
    {
        var technology = edge.Technology ?? endpoint.Technology ?? endpoint.Properties?.GetValueOrDefault("Scheme");
        var transport = !string.IsNullOrWhiteSpace(technology) ? " via " + technology : string.Empty;
        var endpointScope = IsAggregatedEndpoint(endpoint) ? " (aggregated)" : string.Empty;

        return edge.EdgeType switch
        {
            "ingress-from" => "Sends inbound messages" + transport + endpointScope,
            "egress-to" => "Sends outbound messages" + transport + endpointScope,
            "egress-fallback-to" => "Sends fallback messages" + transport + endpointScope,
            _ => "Sends outbound messages" + transport + endpointScope,
        };
    }

    private static bool IsAggregatedEndpoint(TopologyNode endpoint)
    {
        return (endpoint.Properties?.TryGetValue("IsAggregated", out var raw) == true
            && bool.TryParse(raw, out var value)) && value;
    }

    /// <summary>
    /// Maps an edge type to a verb phrase. Some phrases append the edge label when it is not null.
    /// Unlisted types use the label, or the type itself when the label is null.
    /// </summary>
    private static string GetRelationshipLabel(TopologyEdge edge)
    {
        return edge.EdgeType switch
        {
            "belongs-to" => "Belongs to",
            "has-receive-location" => "Hosts receive location",
            "orchestration-binding" => edge.Label != null ? "Bound via " + edge.Label : "Bound",
            "contains-send-port" => "Contains send port",
            "map-input" => "Consumed by",
            "map-output" => "Produces",
            "map-source-schema" => edge.Label != null ? "Consumes " + edge.Label : "Consumes schema",
            "map-target-schema" => edge.Label != null ? "Produces " + edge.Label : "Produces schema",
            "inbound-message-type" => "Arrives at",
            "outbound-message-type" => "Emits",
            "ingress-from" => "Delivers to",
            "egress-to" => "Sends to",
            "egress-fallback-to" => "Sends fallback to",
            "uses-receive-pipeline" => edge.Label != null ? "Uses receive pipeline " + edge.Label : "Uses receive pipeline",
            "uses-send-pipeline" => edge.Label != null ? "Uses send pipeline " + edge.Label : "Uses send pipeline",
            _ => edge.Label ?? edge.EdgeType,
        };
    }

    /// <summary>
    /// Passes text through the sensitive-value masker and treats a null result as empty. Double
    /// quotes become single quotes because every label is written inside double quotes, and line
    /// breaks are removed so each statement stays on one line.
    /// </summary>
    private static string EscapeMermaid(string text)
    {
        var masked = SensitiveValueScanner.Default.MaskFreeText(text, out _) ?? string.Empty;
        return masked.Replace("\"", "'").Replace("\n", " ").Replace("\r", "");
    }

    /// <summary>
    /// Aliases must be built through the same sanitizer as the topology builder, so boundary names
    /// derived here stay consistent with it.
    /// </summary>
    private static string Sanitize(string name)
    {
        return BizTalkTopologyBuilder.Sanitize(name);
    }

    private static void AddMetadata(List<string> metadata, string value)
    {
        if (!string.IsNullOrWhiteSpace(value))
        {
            metadata.Add(value);
        }
    }

    /// <summary>
    /// Unknown is the default value; it is what an endpoint gets without a Direction property or
    /// ingress and egress edges, and such endpoints are left out of grouped endpoint output.
    /// </summary>
    private enum EndpointDirection
    {
        Unknown,
        Inbound,
        Outbound,
        Bidirectional,
    }

    private sealed record RelatedApplicationContext(
        TopologyNode Node,
        string Alias,
        string Description,
        List<ContextRelationship> Relationships);

    private sealed record ContextRelationship(string SourceAlias, string TargetAlias, string Label);

    private sealed record DependencyDirection(bool OutboundToDependency, bool InboundFromDependency);

    /// <summary>
    /// Edges are the chosen runtime steps; Issues are human-readable notes that end up in the
    /// Dynamic narrative.
    /// </summary>
    private sealed record DynamicRuntimeEdgeSelectionResult(List<TopologyEdge> Edges, List<string> Issues);

    /// <summary>
    /// Mutable bucket used during aggregation. The identity and display fields are fixed by the
    /// first edge in the bucket, while the counters, window and skip reasons accumulate over every
    /// edge merged into it.
    /// </summary>
    private sealed class DynamicRuntimeEdgeAccumulator
    {
        public DynamicRuntimeEdgeAccumulator(string sourceId, string targetId, string edgeType, int order, string action, string segment, string technology, string messageTypeKey, string messageTypeDisplay, long messageTypeCount)
        {
            SourceId = sourceId;
            TargetId = targetId;
            EdgeType = edgeType;
            Order = order;
            Action = action;
            Segment = segment;
            Technology = technology;
            MessageTypeKey = messageTypeKey;
            MessageTypeDisplay = messageTypeDisplay;
            MessageTypeCount = messageTypeCount;
        }

        public string SourceId { get; }
        public string TargetId { get; }
        public string EdgeType { get; }
        public int Order { get; }
        public string Action { get; }
        public string Segment { get; }
        public string Technology { get; }
        public string MessageTypeKey { get; }
        public string MessageTypeDisplay { get; }
        public long MessageTypeCount { get; set; }
        public long InstanceCount { get; set; }
        public long CompletedCount { get; set; }
        public long FailedCount { get; set; }
        public long ObservedCount { get; set; }
        public DateTimeOffset? FirstSeen { get; set; }
        public DateTimeOffset? LastSeen { get; set; }
        public HashSet<string> SkipReasons { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }
}
