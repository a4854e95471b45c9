/*
 * Turns a BizTalk topology graph into Mermaid C4 diagram text at four levels (Context, Container,
 * Component and Dynamic) and recommends which of them are worth drawing. Each Generate method
 * filters graph nodes by NodeType and orders them by label, then id, so output is stable. It
 * writes C4 macros into a StringBuilder and then adds Rel lines only for edges whose two ends were
 * drawn, tracked in a per-call set of rendered ids. The Dynamic diagram first merges runtime-flow
 * edges into buckets keyed by step order, source, target and message type, then keeps either one
 * happy-path chain or all steps ranked by score. Each result also carries a compact summary of
 * node and edge types and the scope narrative.
 */
using System.Globalization;
using System.Text;
using Gallerel.Libraries.Core;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// The class has no fields, so the public methods share no state between calls; each call builds
/// its own lookups and its own rendered-id set from the graph it is given.
/// </summary>
public sealed class BizTalkC4DiagramService : IBizTalkC4DiagramService
{
    /// <summary>
    /// Always returns exactly four recommendations, in the order Context, Container, Component,
    /// Dynamic, each with a flag and a reason. Context is flagged when the graph has more than one
    /// node, so a graph holding only the application node gets false. Container and Component share
    /// the artifact test from HasRenderableArtifacts. Dynamic depends only on the scope's DTA
    /// activity flag, not on whether runtime-flow edges exist.
    /// </summary>
    public List<BizTalkC4DiagramRecommendation> RecommendDiagrams(BizTalkTopologyGraph graph)
    {
        var recommendations = new List<BizTalkC4DiagramRecommendation>();
        var hasArtifacts = HasRenderableArtifacts(graph);
        var hasRelatedApplications = graph.Nodes.Count > 1;

        recommendations.Add(new BizTalkC4DiagramRecommendation(
            "Context",
            hasRelatedApplications,
            hasRelatedApplications
                ? "Application has artifacts and/or referenced applications."
                : "Application has no artifacts — Context diagram has minimal value."));

        recommendations.Add(new BizTalkC4DiagramRecommendation(
            "Container",
            hasArtifacts,
            hasArtifacts
                ? "BizTalk application snapshots require a Container diagram to show ingress, processing, transformation, egress, and shared artifact boundaries."
                : "Application has no BizTalk artifacts — Container diagram has minimal value."));

        recommendations.Add(new BizTalkC4DiagramRecommendation(
            "Component",
            hasArtifacts,
            hasArtifacts
                ? "BizTalk application snapshots require a Component diagram to preserve real artifact structure and bindings."
                : "Application has no BizTalk artifacts — Component diagram has minimal value."));

        var hasDta = graph.Scope.HasDtaActivity;
        recommendations.Add(new BizTalkC4DiagramRecommendation(
            "Dynamic",
            hasDta,
            hasDta
                ? "Observed DTA runtime activity is available for an evidence-backed Dynamic diagram."
                : "No observed DTA runtime activity — Dynamic diagram not available."));

        return recommendations;
    }

    /// <summary>
    /// Draws the application as one System inside its own boundary, then related applications as
    /// System_Ext, then external endpoints split into three Enterprise_Boundary groups by resolved
    /// direction. Endpoints whose direction resolves to Unknown fall into none of the three lists
    /// and are not drawn. All Rel lines come after the elements: endpoint relationships first, then
    /// those owned by related applications.
    /// </summary>
    public BizTalkC4DiagramResult GenerateContextDiagram(BizTalkTopologyGraph graph)
    {
        // The alias is 'sys_' plus the sanitized name and is the source or target of every Rel
        // line in this diagram, so BuildContextEndpointRelationships and BuildRelatedApplications
        // must receive this same value.
        var appAlias = $"sys_{Sanitize(graph.ApplicationName)}";
        var relatedApplications = BuildRelatedApplications(graph, appAlias);
        // Ordering by a bool puts non-aggregated endpoints (false) before aggregated ones (true),
        // with label and id breaking ties, so the text is identical for the same graph.
        var externalEndpoints = graph.Nodes
            .Where(n => n.NodeType == "ExternalEndpoint")
            .OrderBy(IsAggregatedEndpoint)
            .ThenBy(n => n.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(n => n.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
        var contextRelationships = BuildContextEndpointRelationships(graph, appAlias);
        // ResolveEndpointDirection scans every graph edge for each endpoint and is called again in
        // each of the three filters, so the cost grows with endpoints times edges.
        var inboundEndpoints = externalEndpoints
            .Where(endpoint => ResolveEndpointDirection(graph, endpoint) == EndpointDirection.Inbound)
            .ToList();
        var outboundEndpoints = externalEndpoints
            .Where(endpoint => ResolveEndpointDirection(graph, endpoint) == EndpointDirection.Outbound)
            .ToList();
        var bidirectionalEndpoints = externalEndpoints
            .Where(endpoint => ResolveEndpointDirection(graph, endpoint) == EndpointDirection.Bidirectional)
            .ToList();

        var sb = new StringBuilder();
        sb.AppendLine("C4Context");
        sb.AppendLine($"    title C4 Context — {EscapeMermaid(graph.ApplicationName)}");
        sb.AppendLine();
        sb.AppendLine($"    System_Boundary(sb_{Sanitize(graph.ApplicationName)}, \"{EscapeMermaid(graph.ApplicationName)}\") {{");
        // The system description falls back to 'BizTalk Application' when the graph has none.
        sb.AppendLine($"        System({appAlias}, \"{EscapeMermaid(graph.ApplicationName)}\", \"{EscapeMermaid(graph.Description ?? "BizTalk Application")}\")");
        sb.AppendLine("    }");
        sb.AppendLine();

        foreach (var relatedApplication in relatedApplications)
            sb.AppendLine($"    System_Ext({relatedApplication.Alias}, \"{EscapeMermaid(relatedApplication.Node.Label)}\", \"{EscapeMermaid(relatedApplication.Description)}\")");

        AppendContextEndpointGroup(sb, graph, inboundEndpoints, "External Sources", "external_sources");
        AppendContextEndpointGroup(sb, graph, outboundEndpoints, "External Targets", "external_targets");
        AppendContextEndpointGroup(sb, graph, bidirectionalEndpoints, "External Participants", "external_participants");

        sb.AppendLine();

        foreach (var relationship in contextRelationships)
            sb.AppendLine($"    Rel({relationship.SourceAlias}, {relationship.TargetAlias}, \"{EscapeMermaid(relationship.Label)}\")");

        foreach (var relatedApplication in relatedApplications)
            foreach (var relationship in relatedApplication.Relationships)
                sb.AppendLine($"    Rel({relationship.SourceAlias}, {relationship.TargetAlias}, \"{EscapeMermaid(relationship.Label)}\")");

        // For Context, the compact graph counts only the five node types listed in
        // BuildCompactGraph but counts every graph edge.
        var compactGraph = BuildCompactGraph(graph, "Context");

        return new BizTalkC4DiagramResult("Context", sb.ToString(), compactGraph, graph.Scope.Narrative);
    }

    /// <summary>
    /// Emits one System_Boundary with up to five nested Container_Boundary sections (ingress,
    /// processing, transformation, egress, shared), each written only when it has nodes. Node ids
    /// are used directly as Mermaid aliases. renderedNodeIds records everything drawn, so a node
    /// reachable from several parents appears once and Rel lines are limited to drawn nodes.
    /// </summary>
    public BizTalkC4DiagramResult GenerateContainerDiagram(BizTalkTopologyGraph graph)
    {
        // ToDictionary throws when two nodes have ids that differ only in case, because the
        // comparer is case-insensitive.
        var nodesById = graph.Nodes.ToDictionary(node => node.Id, StringComparer.OrdinalIgnoreCase);
        // Both lookups are keyed by edge source: a receive port maps to its location edges, and a
        // send port group maps to its member port edges.
        var receiveLocationsByPort = BuildEdgeLookup(graph, "has-receive-location");
        var sendPortsByGroup = BuildEdgeLookup(graph, "contains-send-port");
        var renderedNodeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        var sb = new StringBuilder();
        sb.AppendLine("C4Container");
        sb.AppendLine($"    title C4 Container — {EscapeMermaid(graph.ApplicationName)}");
        sb.AppendLine();
        sb.AppendLine($"    System_Boundary(sb_{Sanitize(graph.ApplicationName)}, \"{EscapeMermaid(graph.ApplicationName)}\") {{");

        var receivePorts = GetOrderedNodes(graph, "ReceivePort");
        var receiveLocations = GetOrderedNodes(graph, "ReceiveLocation");
        if (receivePorts.Count > 0 || receiveLocations.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_ingress, \"Ingress messaging\") {");
            foreach (var receivePort in receivePorts)
            {
                var scopedLocations = GetRelatedNodes(receivePort, receiveLocationsByPort, nodesById, "ReceiveLocation");
                // A port with no linked locations is drawn without its own nested boundary. The
                // opening line and the closing brace further down test the same count, so the
                // braces stay balanced.
                if (scopedLocations.Count > 0)
                    sb.AppendLine($"            Container_Boundary(cb_{Sanitize(receivePort.Id)}, \"Receive Port — {EscapeMermaid(receivePort.Label)}\") {{");

                sb.AppendLine($"                Container({receivePort.Id}, \"{EscapeMermaid(receivePort.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(receivePort))}\", \"{EscapeMermaid(BuildNodeDescription(receivePort))}\")");
                renderedNodeIds.Add(receivePort.Id);

                // The Where runs lazily inside the loop, so each Add also hides later duplicates
                // in the same list. A location linked to two ports appears only under the first
                // port in label order.
                foreach (var receiveLocation in scopedLocations.Where(location => !renderedNodeIds.Contains(location.Id)))
                {
                    sb.AppendLine($"                Container({receiveLocation.Id}, \"{EscapeMermaid(receiveLocation.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(receiveLocation))}\", \"{EscapeMermaid(BuildNodeDescription(receiveLocation))}\")");
                    renderedNodeIds.Add(receiveLocation.Id);
                }

                if (scopedLocations.Count > 0)
                    sb.AppendLine("            }");
            }

            // Locations that no port links to through has-receive-location are drawn loose,
            // directly inside the ingress boundary.
            foreach (var loneReceiveLocation in receiveLocations.Where(location => !renderedNodeIds.Contains(location.Id)))
            {
                sb.AppendLine($"            Container({loneReceiveLocation.Id}, \"{EscapeMermaid(loneReceiveLocation.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(loneReceiveLocation))}\", \"{EscapeMermaid(BuildNodeDescription(loneReceiveLocation))}\")");
                renderedNodeIds.Add(loneReceiveLocation.Id);
            }
            sb.AppendLine("        }");
        }

        var orchestrations = GetOrderedNodes(graph, "Orchestration");
        if (orchestrations.Count > 0)
        {
            // Orchestrations are drawn flat here, one Container each, with no per-orchestration
            // boundary.
            sb.AppendLine("        Container_Boundary(cb_processing, \"Processing and orchestration\") {");
            foreach (var orchestration in orchestrations)
            {
                sb.AppendLine($"            Container({orchestration.Id}, \"{EscapeMermaid(orchestration.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(orchestration))}\", \"{EscapeMermaid(BuildNodeDescription(orchestration))}\")");
                renderedNodeIds.Add(orchestration.Id);
            }
            sb.AppendLine("        }");
        }

        var maps = GetOrderedNodes(graph, "Map");
        if (maps.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_transformation, \"Transformation\") {");
            foreach (var map in maps)
            {
                sb.AppendLine($"            Container({map.Id}, \"{EscapeMermaid(map.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(map))}\", \"{EscapeMermaid(BuildNodeDescription(map))}\")");
                renderedNodeIds.Add(map.Id);
            }
            sb.AppendLine("        }");
        }

        var sendPorts = GetOrderedNodes(graph, "SendPort");
        var sendPortGroups = GetOrderedNodes(graph, "SendPortGroup");
        if (sendPorts.Count > 0 || sendPortGroups.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_egress, \"Egress messaging\") {");
            // Groups are handled before loose send ports, so any port that a group lists is drawn
            // under that group and then skipped by the loose-port loop.
            foreach (var group in sendPortGroups)
            {
                var scopedMembers = GetRelatedNodes(group, sendPortsByGroup, nodesById, "SendPort");
                if (scopedMembers.Count > 0)
                    sb.AppendLine($"            Container_Boundary(cb_{Sanitize(group.Id)}, \"Send Port Group — {EscapeMermaid(group.Label)}\") {{");

                sb.AppendLine($"                Container({group.Id}, \"{EscapeMermaid(group.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(group))}\", \"{EscapeMermaid(BuildNodeDescription(group))}\")");
                renderedNodeIds.Add(group.Id);

                foreach (var sendPort in scopedMembers.Where(port => !renderedNodeIds.Contains(port.Id)))
                {
                    sb.AppendLine($"                Container({sendPort.Id}, \"{EscapeMermaid(sendPort.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(sendPort))}\", \"{EscapeMermaid(BuildNodeDescription(sendPort))}\")");
                    renderedNodeIds.Add(sendPort.Id);
                }

                if (scopedMembers.Count > 0)
                    sb.AppendLine("            }");
            }

            // Send ports not claimed by any group are drawn loose in the egress boundary. A port
            // in several groups is drawn only under the first group that lists it.
            foreach (var loneSendPort in sendPorts.Where(port => !renderedNodeIds.Contains(port.Id)))
            {
                sb.AppendLine($"            Container({loneSendPort.Id}, \"{EscapeMermaid(loneSendPort.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(loneSendPort))}\", \"{EscapeMermaid(BuildNodeDescription(loneSendPort))}\")");
                renderedNodeIds.Add(loneSendPort.Id);
            }
            sb.AppendLine("        }");
        }

        // Schemas and pipelines come straight from the node list without a renderedNodeIds check.
        // GetNodeTypeOrder puts schemas (6) before pipelines (7).
        var sharedArtifacts = graph.Nodes
            .Where(node => node.NodeType is "Schema" or "Pipeline")
            .OrderBy(node => GetNodeTypeOrder(node.NodeType))
            .ThenBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (sharedArtifacts.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_shared, \"Shared artifacts\") {");
            foreach (var artifact in sharedArtifacts)
            {
                // Schemas use the ContainerDb macro, which draws a data store; pipelines use a
                // plain Container.
                var macro = artifact.NodeType == "Schema" ? "ContainerDb" : "Container";
                sb.AppendLine($"            {macro}({artifact.Id}, \"{EscapeMermaid(artifact.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(artifact))}\", \"{EscapeMermaid(BuildNodeDescription(artifact))}\")");
                renderedNodeIds.Add(artifact.Id);
            }
            sb.AppendLine("        }");
        }

        sb.AppendLine("    }");
        sb.AppendLine();

        // External endpoints and message types are never added to renderedNodeIds in this diagram.
        // As a result, ingress-from, egress and message-type edges drop out here, and only edges
        // between drawn artifacts become Rel lines.
        foreach (var edge in GetEvidenceBackedEdges(graph, renderedNodeIds))
            sb.AppendLine($"    Rel({edge.SourceId}, {edge.TargetId}, \"{EscapeMermaid(GetRelationshipLabel(edge))}\")");

        var compactGraph = BuildCompactGraph(graph, "Container");

        return new BizTalkC4DiagramResult("Container", sb.ToString(), compactGraph, graph.Scope.Narrative);
    }

    /// <summary>
    /// Works like the Container diagram but at Component level. Receive locations carry their
    /// pipelines and inbound message types, maps carry their input and output message types, and
    /// send ports carry their pipelines and outbound message types. Inbound and bidirectional
    /// endpoints are drawn before the application boundary and outbound ones after it; endpoints
    /// with Unknown direction are not drawn. Nodes are claimed by the first place that draws them,
    /// so section order decides where a shared pipeline or message type appears.
    /// </summary>
    public BizTalkC4DiagramResult GenerateComponentDiagram(BizTalkTopologyGraph graph)
    {
        var nodesById = graph.Nodes.ToDictionary(node => node.Id, StringComparer.OrdinalIgnoreCase);
        var receiveLocationsByPort = BuildEdgeLookup(graph, "has-receive-location");
        var sendPortsByGroup = BuildEdgeLookup(graph, "contains-send-port");
        // One lookup covers both pipeline edge types keyed by source, so any pipeline edge leaving
        // a location or port is followed, whichever of the two types it has.
        var pipelineUsage = BuildEdgeLookup(graph, "uses-receive-pipeline", "uses-send-pipeline");
        var mapOutputsByMap = BuildEdgeLookup(graph, "map-output");
        // map-input and inbound-message-type edges point at the map or the receive location, so
        // they are grouped by target and read back with GetRelatedSourceNodes. map-output and
        // outbound-message-type edges start at the map or send port and are grouped by source.
        var mapSourcesByMap = BuildEdgeLookupByTarget(graph, "map-input");
        var inboundMessageTypesByLocation = BuildEdgeLookupByTarget(graph, "inbound-message-type");
        var outboundMessageTypesByPort = BuildEdgeLookup(graph, "outbound-message-type");
        var renderedNodeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        var sb = new StringBuilder();
        sb.AppendLine("C4Component");
        sb.AppendLine($"    title C4 Component — {EscapeMermaid(graph.ApplicationName)}");
        sb.AppendLine();

        var externalEndpoints = graph.Nodes
            .Where(node => node.NodeType == "ExternalEndpoint")
            .OrderBy(IsAggregatedEndpoint)
            .ThenBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Bidirectional endpoints count as inbound here, so they are drawn once, ahead of the
        // boundary, and are excluded from the outbound list.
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

        foreach (var endpoint in inboundEndpoints)
        {
            AppendExternalEndpoint(sb, graph, endpoint);
            renderedNodeIds.Add(endpoint.Id);
        }

        if (inboundEndpoints.Count > 0)
            sb.AppendLine();

        sb.AppendLine($"    Container_Boundary(sb_{Sanitize(graph.ApplicationName)}, \"{EscapeMermaid(graph.ApplicationName)}\") {{");

        var receivePorts = GetOrderedNodes(graph, "ReceivePort");
        var receiveLocations = GetOrderedNodes(graph, "ReceiveLocation");
        if (receivePorts.Count > 0 || receiveLocations.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_component_ingress, \"Ingress messaging\") {");
            foreach (var receivePort in receivePorts)
            {
                var scopedLocations = GetRelatedNodes(receivePort, receiveLocationsByPort, nodesById, "ReceiveLocation");
                // Unlike the Container diagram, every receive port gets its own nested boundary,
                // even when it has no locations.
                sb.AppendLine($"            Container_Boundary(cb_{Sanitize(receivePort.Id)}, \"Receive Port — {EscapeMermaid(receivePort.Label)}\") {{");
                sb.AppendLine($"                Component({receivePort.Id}, \"{EscapeMermaid(receivePort.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(receivePort))}\", \"{EscapeMermaid(BuildNodeDescription(receivePort))}\")");
                renderedNodeIds.Add(receivePort.Id);

                foreach (var receiveLocation in scopedLocations.Where(location => !renderedNodeIds.Contains(location.Id)))
                    AppendReceiveLocation(sb, receiveLocation, pipelineUsage, inboundMessageTypesByLocation, nodesById, renderedNodeIds, "                ");

                sb.AppendLine("            }");
            }

            // Lone locations get shorter indentation because they sit directly in the ingress
            // boundary rather than inside a port's boundary.
            foreach (var loneReceiveLocation in receiveLocations.Where(location => !renderedNodeIds.Contains(location.Id)))
                AppendReceiveLocation(sb, loneReceiveLocation, pipelineUsage, inboundMessageTypesByLocation, nodesById, renderedNodeIds, "            ");

            sb.AppendLine("        }");
        }

        var orchestrations = GetOrderedNodes(graph, "Orchestration");
        if (orchestrations.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_component_processing, \"Processing and orchestration\") {");
            foreach (var orchestration in orchestrations)
            {
                // Each orchestration gets its own boundary in this view, even though the boundary
                // holds a single component.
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
                // A message type already drawn by a receive location is skipped here, so a map's
                // boundary may show only some of its inputs and outputs. The map-input and
                // map-output Rel lines still appear, because both ends were drawn.
                var mapSources = GetRelatedSourceNodes(map, mapSourcesByMap, nodesById, "MessageType");
                var mapTargets = GetRelatedNodes(map, mapOutputsByMap, nodesById, "MessageType");

                sb.AppendLine($"            Container_Boundary(cb_{Sanitize(map.Id)}, \"Map — {EscapeMermaid(map.Label)}\") {{");

                // The filter is evaluated lazily while the loop runs, so a type listed twice is
                // written once.
                foreach (var source in mapSources.Where(messageType => !renderedNodeIds.Contains(messageType.Id)))
                {
                    sb.AppendLine($"                ComponentDb({source.Id}, \"{EscapeMermaid(source.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(source))}\", \"{EscapeMermaid(BuildNodeDescription(source))}\")");
                    renderedNodeIds.Add(source.Id);
                }

                sb.AppendLine($"                Component({map.Id}, \"{EscapeMermaid(map.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(map))}\", \"{EscapeMermaid(BuildNodeDescription(map))}\")");
                renderedNodeIds.Add(map.Id);

                foreach (var target in mapTargets.Where(messageType => !renderedNodeIds.Contains(messageType.Id)))
                {
                    sb.AppendLine($"                ComponentDb({target.Id}, \"{EscapeMermaid(target.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(target))}\", \"{EscapeMermaid(BuildNodeDescription(target))}\")");
                    renderedNodeIds.Add(target.Id);
                }

                sb.AppendLine("            }");
            }
            sb.AppendLine("        }");
        }

        var sendPorts = GetOrderedNodes(graph, "SendPort");
        var sendPortGroups = GetOrderedNodes(graph, "SendPortGroup");
        if (sendPorts.Count > 0 || sendPortGroups.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_component_egress, \"Egress messaging\") {");
            foreach (var group in sendPortGroups)
            {
                var scopedMembers = GetRelatedNodes(group, sendPortsByGroup, nodesById, "SendPort");
                sb.AppendLine($"            Container_Boundary(cb_{Sanitize(group.Id)}, \"Send Port Group — {EscapeMermaid(group.Label)}\") {{");
                sb.AppendLine($"                Component({group.Id}, \"{EscapeMermaid(group.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(group))}\", \"{EscapeMermaid(BuildNodeDescription(group))}\")");
                renderedNodeIds.Add(group.Id);

                foreach (var sendPort in scopedMembers.Where(port => !renderedNodeIds.Contains(port.Id)))
                    AppendSendPort(sb, sendPort, pipelineUsage, outboundMessageTypesByPort, nodesById, renderedNodeIds, "                ");

                sb.AppendLine("            }");
            }

            foreach (var loneSendPort in sendPorts.Where(port => !renderedNodeIds.Contains(port.Id)))
                AppendSendPort(sb, loneSendPort, pipelineUsage, outboundMessageTypesByPort, nodesById, renderedNodeIds, "            ");

            sb.AppendLine("        }");
        }

        // Only message types and pipelines that no receive location, map or send port claimed land
        // in the shared section. Schemas are not drawn in this diagram at all.
        var sharedNodes = graph.Nodes
            .Where(node => node.NodeType is "MessageType" or "Pipeline")
            .Where(node => !renderedNodeIds.Contains(node.Id))
            .OrderBy(node => GetNodeTypeOrder(node.NodeType))
            .ThenBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (sharedNodes.Count > 0)
        {
            sb.AppendLine("        Container_Boundary(cb_component_shared, \"Shared artifacts\") {");
            foreach (var node in sharedNodes)
            {
                var macro = node.NodeType == "MessageType" ? "ComponentDb" : "Component";
                sb.AppendLine($"            {macro}({node.Id}, \"{EscapeMermaid(node.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(node))}\", \"{EscapeMermaid(BuildNodeDescription(node))}\")");
                renderedNodeIds.Add(node.Id);
            }
            sb.AppendLine("        }");
        }

        sb.AppendLine("    }");
        sb.AppendLine();

        // The flag adds a trailing blank line only when at least one outbound endpoint was
        // actually written.
        var renderedOutboundEndpointGroup = false;
        foreach (var endpoint in outboundEndpoints.Where(endpoint => !renderedNodeIds.Contains(endpoint.Id)))
        {
            AppendExternalEndpoint(sb, graph, endpoint);
            renderedNodeIds.Add(endpoint.Id);
            renderedOutboundEndpointGroup = true;
        }

        if (renderedOutboundEndpointGroup)
            sb.AppendLine();

        // Endpoints are in renderedNodeIds for this diagram, so unlike the Container diagram,
        // ingress-from and egress edges do produce Rel lines.
        foreach (var edge in GetEvidenceBackedEdges(graph, renderedNodeIds))
            sb.AppendLine($"    Rel({edge.SourceId}, {edge.TargetId}, \"{EscapeMermaid(GetRelationshipLabel(edge))}\")");

        var compactGraph = BuildCompactGraph(graph, "Component");

        return new BizTalkC4DiagramResult("Component", sb.ToString(), compactGraph, graph.Scope.Narrative);
    }

    /// <summary>
    /// Writes the location, then its unclaimed pipelines, then the message types whose edges point
    /// at it, marking each as rendered. It changes the caller's renderedNodeIds, so a pipeline
    /// shared by two locations is drawn only under the first one processed.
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

        foreach (var messageType in GetRelatedSourceNodes(receiveLocation, inboundMessageTypesByLocation, nodeById, "MessageType").Where(messageType => !renderedNodeIds.Contains(messageType.Id)))
        {
            sb.AppendLine($"{indent}ComponentDb({messageType.Id}, \"{EscapeMermaid(messageType.Label)}\", \"{EscapeMermaid(BuildNodeSubtitle(messageType))}\", \"{EscapeMermaid(BuildNodeDescription(messageType))}\")");
            renderedNodeIds.Add(messageType.Id);
        }
    }

    /// <summary>
    /// Writes pipelines before the port and outbound message types after it, so a port's pipeline
    /// appears above the port. Like AppendReceiveLocation, it updates the caller's renderedNodeIds.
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

    /// <summary>
    /// Technology falls back to the Scheme property and then to the literal 'External'. The line is
    /// always written at the top indentation level, outside the application boundary.
    /// </summary>
    private static void AppendExternalEndpoint(StringBuilder sb, BizTalkTopologyGraph graph, TopologyNode endpoint)
    {
        var technology = endpoint.Technology ?? endpoint.Properties?.GetValueOrDefault("Scheme") ?? "External";
        sb.AppendLine($"    Component_Ext({endpoint.Id}, \"{EscapeMermaid(endpoint.Label)}\", \"{EscapeMermaid(technology)}\", \"{EscapeMermaid(BuildExternalEndpointDescription(graph, endpoint))}\")");
    }

    /// <summary>
    /// Returns null when no runtime-flow edge survives selection, so callers must check the result.
    /// Participants are the nodes at either end of the selected edges, ordered by
    /// GetDynamicParticipantOrder. Aggregation issues, such as skipped edges, are appended to the
    /// narrative after 'Runtime evidence notes:'.
    /// </summary>
    public BizTalkC4DiagramResult GenerateDynamicDiagram(BizTalkTopologyGraph graph, BizTalkDynamicDiagramMode mode = BizTalkDynamicDiagramMode.HappyPathSummary)
    {
        var nodesById = graph.Nodes.ToDictionary(node => node.Id, StringComparer.OrdinalIgnoreCase);
        var dynamicSelection = SelectDynamicRuntimeEdges(graph, nodesById, mode);
        var runtimeEdges = dynamicSelection.Edges;
        // The diagram is abandoned before any text is built when selection is empty.
        if (runtimeEdges.Count == 0)
            return null!;

        var runtimeNodeIds = runtimeEdges
            .SelectMany(edge => new[] { edge.SourceId, edge.TargetId })
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var sb = new StringBuilder();
        sb.AppendLine("C4Dynamic");
        sb.AppendLine($"    title C4 Dynamic — {EscapeMermaid(graph.ApplicationName)} {EscapeMermaid(GetDynamicModeTitle(mode))}");
        sb.AppendLine();

        var runtimeNodes = graph.Nodes
            .Where(node => runtimeNodeIds.Contains(node.Id))
            .OrderBy(node => GetDynamicParticipantOrder(node.NodeType))
            .ThenBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

        foreach (var node in runtimeNodes)
            sb.AppendLine(RenderDynamicParticipant(node));

        sb.AppendLine();

        // Steps are numbered by list position. In happy-path mode the numbers follow edge order 0
        // to 5; in hotspot mode they follow score rank.
        var stepNumber = 1;
        foreach (var edge in runtimeEdges)
        {
            sb.AppendLine($"    Rel({edge.SourceId}, {edge.TargetId}, \"{stepNumber}. {EscapeMermaid(edge.Label ?? "Observed runtime activity")}\")");
            stepNumber++;
        }

        // Here the compact graph counts only the selected edges and their end nodes, not the whole
        // graph.
        var compactGraph = BuildCompactGraph(graph, "Dynamic", runtimeEdges);

        return new BizTalkC4DiagramResult(
            "Dynamic",
            sb.ToString(),
            compactGraph,
            dynamicSelection.Issues.Count == 0
                ? graph.Scope.Narrative
                : $"{graph.Scope.Narrative} Runtime evidence notes: {string.Join(" | ", dynamicSelection.Issues)}");
    }

    /// <summary>
    /// Aggregates runtime-flow edges, then prefers process steps (order below 90) and falls back to
    /// application-bound steps (order 90) only when no process step exists. Hotspot mode keeps
    /// every preferred edge, ranked by score from highest, with order, ids and label as tie
    /// breakers. Happy-path mode reduces the edges to one chain through the busiest orchestration
    /// or DTA service.
    /// </summary>
    private static DynamicRuntimeEdgeSelectionResult SelectDynamicRuntimeEdges(
        BizTalkTopologyGraph graph,
        IReadOnlyDictionary<string, TopologyNode> nodeById,
        BizTalkDynamicDiagramMode mode)
    {
        // Only runtime-flow edges are considered; structural edges play no part in the Dynamic
        // diagram.
        var runtimeEdges = graph.Edges
            .Where(edge => edge.EdgeType == "runtime-flow")
            .ToList();

        if (runtimeEdges.Count == 0)
            return new DynamicRuntimeEdgeSelectionResult([], []);

        var aggregatedEdges = AggregateDynamicRuntimeEdges(runtimeEdges, nodeById);
        // Order-99 edges were already dropped during aggregation, so this filter removes only the
        // order-90 edges.
        var processEdges = aggregatedEdges.Edges.Where(edge => GetDynamicEdgeOrder(edge, nodeById) < 90).ToList();
        var preferredEdges = processEdges.Count > 0 ? processEdges : aggregatedEdges.Edges;

        var selected = mode == BizTalkDynamicDiagramMode.ObservedRuntimeHotspots
            ? preferredEdges
                .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                .ThenBy(edge => GetDynamicEdgeOrder(edge, nodeById))
                .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
                .ThenBy(edge => edge.Label, StringComparer.OrdinalIgnoreCase)
                .ToList()
            : BuildHappyPathSummaryEdges(preferredEdges, nodeById);

        return new DynamicRuntimeEdgeSelectionResult(selected, aggregatedEdges.Issues);
    }

    /// <summary>
    /// Pairs the chosen edges with readable notes about runtime edges that aggregation skipped.
    /// </summary>
    private sealed record DynamicRuntimeEdgeSelectionResult(
        List<TopologyEdge> Edges,
        List<string> Issues);

    /// <summary>
    /// Builds at most six edges: external source to receive location (0), location to port (1),
    /// inbound to the primary node (2), primary node to a send port or group (3), group to a member
    /// port (4), and send port to an external endpoint (5). Each hop is the highest-scoring edge of
    /// the needed order that joins the previous hop, with ids breaking ties. When nothing joins the
    /// primary node, a single fallback edge is returned.
    /// </summary>
    private static List<TopologyEdge> BuildHappyPathSummaryEdges(IReadOnlyList<TopologyEdge> runtimeEdges, IReadOnlyDictionary<string, TopologyNode> nodeById)
    {
        // The primary node is the orchestration or DTA service whose busiest touching edge scores
        // highest, with label breaking ties. Example: an orchestration touching edges scored 5 and
        // 2,000 beats a service touching one edge scored 1,500.
        var primaryApplicationId = runtimeEdges
            .SelectMany(edge => new[] { edge.SourceId, edge.TargetId })
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Where(nodeId => nodeById.TryGetValue(nodeId, out var node)
                && node.NodeType is "Orchestration" or "DtaService")
            .OrderByDescending(nodeId => runtimeEdges
                .Where(edge => edge.SourceId.Equals(nodeId, StringComparison.OrdinalIgnoreCase) || edge.TargetId.Equals(nodeId, StringComparison.OrdinalIgnoreCase))
                .Max(edge => GetDynamicEdgeScore(edge, nodeById)))
            .ThenBy(nodeId => nodeById[nodeId].Label, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        // With no orchestration or DTA service among the edges, the single highest-scoring edge
        // stands in for the path. An empty list comes back only when runtimeEdges is empty.
        if (string.IsNullOrWhiteSpace(primaryApplicationId))
        {
            var fallbackEdge = runtimeEdges
                .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                .ThenBy(edge => GetDynamicEdgeOrder(edge, nodeById))
                .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();

            return fallbackEdge is null ? [] : [fallbackEdge];
        }

        var selectedEdges = new List<TopologyEdge>();

        // The inbound hop must end at the primary node and have order 2, which means it comes from
        // a receive location or a receive port.
        var primaryInboundEdge = runtimeEdges
            .Where(edge => edge.TargetId.Equals(primaryApplicationId, StringComparison.OrdinalIgnoreCase))
            .Where(edge => GetDynamicEdgeOrder(edge, nodeById) == 2)
            .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
            .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        if (primaryInboundEdge is not null)
        {
            // Order-1 edges end at a receive port, so this hop is found only when the inbound edge
            // came from a port. When the inbound edge came straight from a receive location,
            // neither an order-1 nor an order-0 edge is added.
            var receiveLocationEdge = runtimeEdges
                .Where(edge => edge.TargetId.Equals(primaryInboundEdge.SourceId, StringComparison.OrdinalIgnoreCase))
                .Where(edge => GetDynamicEdgeOrder(edge, nodeById) == 1)
                .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();

            if (receiveLocationEdge is not null)
            {
                var externalSourceEdge = runtimeEdges
                    .Where(edge => edge.TargetId.Equals(receiveLocationEdge.SourceId, StringComparison.OrdinalIgnoreCase))
                    .Where(edge => GetDynamicEdgeOrder(edge, nodeById) == 0)
                    .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                    .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                    .FirstOrDefault();

                if (externalSourceEdge is not null)
                    selectedEdges.Add(externalSourceEdge);

                selectedEdges.Add(receiveLocationEdge);
            }

            // Edges are added here out of step order; the final sort puts them back in order.
            selectedEdges.Add(primaryInboundEdge);
        }

        // The outbound hop must start at the primary node and have order 3, which means it goes to
        // a send port or a send port group.
        var primaryOutboundEdge = runtimeEdges
            .Where(edge => edge.SourceId.Equals(primaryApplicationId, StringComparison.OrdinalIgnoreCase))
            .Where(edge => GetDynamicEdgeOrder(edge, nodeById) == 3)
            .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
            .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();

        if (primaryOutboundEdge is not null)
        {
            selectedEdges.Add(primaryOutboundEdge);

            var sendPortId = primaryOutboundEdge.TargetId;
            // When the primary node sends to a group, the chain continues to one member port, and
            // the external target is then searched from that port instead of from the group.
            if (nodeById.TryGetValue(primaryOutboundEdge.TargetId, out var outboundNode) && outboundNode.NodeType == "SendPortGroup")
            {
                var groupSendPortEdge = runtimeEdges
                    .Where(edge => edge.SourceId.Equals(primaryOutboundEdge.TargetId, StringComparison.OrdinalIgnoreCase))
                    .Where(edge => GetDynamicEdgeOrder(edge, nodeById) == 4)
                    .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                    .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
                    .FirstOrDefault();

                if (groupSendPortEdge is not null)
                {
                    selectedEdges.Add(groupSendPortEdge);
                    sendPortId = groupSendPortEdge.TargetId;
                }
            }

            // Order-5 edges run from a send port to an external endpoint. If the target was a
            // group with no order-4 member edge, sendPortId is still the group's id and nothing
            // matches.
            var externalTargetEdge = runtimeEdges
                .Where(edge => edge.SourceId.Equals(sendPortId, StringComparison.OrdinalIgnoreCase))
                .Where(edge => GetDynamicEdgeOrder(edge, nodeById) == 5)
                .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();

            if (externalTargetEdge is not null)
                selectedEdges.Add(externalTargetEdge);
        }

        // Reached when the primary node has neither an order-2 inbound edge nor an order-3
        // outbound edge. The best edge of any order touching the primary node is then used alone.
        if (selectedEdges.Count == 0)
        {
            var fallbackEdge = runtimeEdges
                .Where(edge => edge.SourceId.Equals(primaryApplicationId, StringComparison.OrdinalIgnoreCase)
                    || edge.TargetId.Equals(primaryApplicationId, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
                .ThenBy(edge => GetDynamicEdgeOrder(edge, nodeById))
                .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();

            if (fallbackEdge is not null)
                selectedEdges.Add(fallbackEdge);
        }

        // Sorting by order first makes the rendered step numbers follow the message path from
        // source to target.
        return selectedEdges
            .Distinct()
            .OrderBy(edge => GetDynamicEdgeOrder(edge, nodeById))
            .ThenByDescending(edge => GetDynamicEdgeScore(edge, nodeById))
            .ThenBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Application nodes use ContainerDb and all other types use Container. External endpoints get
    /// endpoint-specific subtitle and description text.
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
            _ => $"    Container({node.Id}, \"{EscapeMermaid(node.Label)}\", \"{EscapeMermaid(subtitle)}\", \"{EscapeMermaid(description)}\")"
        };
    }

    private static string GetDynamicModeTitle(BizTalkDynamicDiagramMode mode)
    {
        return mode == BizTalkDynamicDiagramMode.ObservedRuntimeHotspots
            ? "Observed runtime hotspots"
            : "Happy path summary";
    }

    /// <summary>
    /// Sets the order in which participants are declared in the Dynamic diagram, roughly following
    /// the message path. Unlisted types such as MessageType sort last at 99.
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
            _ => 99
        };
    }

    /// <summary>
    /// Classifies an edge by the node types at its two ends: 0 to 5 are steps along the
    /// inbound-to-outbound path, 90 marks a hand-off to an application node, and 99 is any other
    /// pairing. A missing node yields an empty type and therefore 99. Example: ReceivePort to
    /// Orchestration gives 2, SendPort to ExternalEndpoint gives 5, and Orchestration to
    /// ReceivePort gives 99.
    /// </summary>
    private static int GetDynamicEdgeOrder(TopologyEdge edge, IReadOnlyDictionary<string, TopologyNode> nodeById)
    {
        var sourceType = nodeById.TryGetValue(edge.SourceId, out var source) ? source.NodeType : string.Empty;
        var targetType = nodeById.TryGetValue(edge.TargetId, out var target) ? target.NodeType : string.Empty;

        return (sourceType, targetType) switch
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
            ("DtaService", "SendPortGroup") => 3,
            ("DtaService", "SendPort") => 3,
            ("Orchestration", "Application") => 90,
            ("DtaService", "Application") => 90,
            ("SendPortGroup", "SendPort") => 4,
            ("SendPort", "ExternalEndpoint") => 5,
            _ => 99
        };
    }

    /// <summary>
    /// Weights failures far above observed log points, and log points above instance counts.
    /// Example: 2 failed, 5 observed and 30 instances give 2,000,000 + 5,000 + 30 = 2,005,030. The
    /// result is the larger of that value and the busier end node's score, so a quiet edge between
    /// busy nodes still ranks high.
    /// </summary>
    private static long GetDynamicEdgeScore(TopologyEdge edge, IReadOnlyDictionary<string, TopologyNode> nodeById)
    {
        var instanceCount = BizTalkTopologyLabelHelper.GetLongProperty(edge.Properties, "RuntimeInstanceCount");
        var failed = BizTalkTopologyLabelHelper.GetLongProperty(edge.Properties, "RuntimeFailedOrTerminatedCount");
        var observedCount = BizTalkTopologyLabelHelper.GetLongProperty(edge.Properties, "RuntimeObservedCount");
        var edgeScore = failed * 1_000_000L + observedCount * 1_000L + instanceCount;
        var nodeScore = Math.Max(GetDynamicNodeScore(edge.SourceId, nodeById), GetDynamicNodeScore(edge.TargetId, nodeById));
        return Math.Max(edgeScore, nodeScore);
    }

    /// <summary>
    /// Uses the same weighting as edge scores but reads node properties, with ObservedLogPointCount
    /// in place of RuntimeObservedCount. Ids that are not in the map score 0.
    /// </summary>
    private static long GetDynamicNodeScore(string nodeId, IReadOnlyDictionary<string, TopologyNode> nodeById)
    {
        if (!nodeById.TryGetValue(nodeId, out var node))
            return 0;

        var instanceCount = GetLongProperty(node, "RuntimeInstanceCount");
        var failed = GetLongProperty(node, "RuntimeFailedOrTerminatedCount");
        var observedCount = GetLongProperty(node, "ObservedLogPointCount");
        return failed * 1_000_000L + observedCount * 1_000L + instanceCount;
    }

    /// <summary>
    /// A missing property, a null property map, or text that does not parse as a long all give 0.
    /// </summary>
    private static long GetLongProperty(TopologyNode node, string propertyName)
    {
        if (node.Properties?.TryGetValue(propertyName, out var rawValue) == true && long.TryParse(rawValue, out var value))
            return value;

        return 0;
    }

    /// <summary>
    /// Joins the static subtitle, the runtime counts and the observed summary with ' | ', leaving
    /// out blank parts.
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
    /// The endpoint subtitle starts with the graph-free description, so direction here comes only
    /// from the Direction property.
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
    /// Example: 30 instances, 28 completed and 0 failed give '30 instance(s) | 28 completed'. All
    /// zeros give null, which AddDynamicMetadata then drops.
    /// </summary>
    private static string? BuildRuntimeSummary(TopologyNode node)
    {
        var instanceCount = GetLongProperty(node, "RuntimeInstanceCount");
        var completed = GetLongProperty(node, "RuntimeCompletedCount");
        var failed = GetLongProperty(node, "RuntimeFailedOrTerminatedCount");
        var parts = new List<string>();

        if (instanceCount > 0)
            parts.Add($"{instanceCount} instance(s)");

        if (completed > 0)
            parts.Add($"{completed} completed");

        if (failed > 0)
            parts.Add($"{failed} failed/terminated");

        return parts.Count == 0 ? null : string.Join(" | ", parts);
    }

    /// <summary>
    /// Example: 12 log points and default type T give '12 logpoint(s) | message type T'. Returns
    /// null only when both values are absent.
    /// </summary>
    private static string? BuildObservedSummary(TopologyNode node)
    {
        var observedCount = GetLongProperty(node, "ObservedLogPointCount");

        if (observedCount == 0 && string.IsNullOrWhiteSpace(node.Properties?.GetValueOrDefault("ObservedDefaultMessageType")))
            return null;

        var parts = new List<string>();

        if (observedCount > 0)
            parts.Add($"{observedCount} logpoint(s)");

        if (!string.IsNullOrWhiteSpace(node.Properties?.GetValueOrDefault("ObservedDefaultMessageType")))
            parts.Add($"message type {node.Properties["ObservedDefaultMessageType"]}");

        return string.Join(" | ", parts);
    }

    /// <summary>
    /// A missing bound prints 'unknown', for example 'Observed window A -&gt; unknown'. Returns
    /// null when neither bound has text.
    /// </summary>
    private static string? BuildObservedWindow(TopologyNode node)
    {
        var firstSeen = node.Properties?.GetValueOrDefault("ObservedFirstSeen");
        var lastSeen = node.Properties?.GetValueOrDefault("ObservedLastSeen");

        if (!string.IsNullOrWhiteSpace(firstSeen) || !string.IsNullOrWhiteSpace(lastSeen))
        {
            return $"Observed window {(firstSeen ?? "unknown")} -> {(lastSeen ?? "unknown")}";
        }

        return null;
    }

    /// <summary>
    /// Shared guard that keeps null, empty and whitespace-only pieces out of the joined metadata.
    /// </summary>
    private static void AddDynamicMetadata(List<string> metadata, string? value)
    {
        if (!string.IsNullOrWhiteSpace(value))
            metadata.Add(value);
    }

    /// <summary>
    /// Merges runtime-flow edges that share order, source, target and message type into one bucket.
    /// It sums their counters, widens their time window, then turns each bucket back into one edge.
    /// Edges with a missing end node or an unsupported pairing (order 99) are skipped and reported
    /// in the issues list. Output is sorted by order, then ids, then message type key.
    /// </summary>
    private static DynamicRuntimeEdgeSelectionResult AggregateDynamicRuntimeEdges(
        IReadOnlyList<TopologyEdge> runtimeEdges,
        IReadOnlyDictionary<string, TopologyNode> nodeById)
    {
        // Bucket keys compare case-insensitively, so ids that differ only in case fall into the
        // same bucket.
        var aggregated = new Dictionary<string, DynamicRuntimeEdgeAccumulator>(StringComparer.OrdinalIgnoreCase);
        var issues = new List<string>();

        foreach (var edge in runtimeEdges)
        {
            if (!nodeById.TryGetValue(edge.SourceId, out var sourceNode) || !nodeById.TryGetValue(edge.TargetId, out var targetNode))
            {
                issues.Add($"Skipped runtime step {edge.SourceId}->{edge.TargetId}: source or target node was missing.");
                continue;
            }

            var order = GetDynamicEdgeOrder(edge, nodeById);
            // Order-90 edges, which go to an application, are kept here; only 99 is rejected.
            if (order > 90)
            {
                issues.Add($"Skipped runtime step {sourceNode.Label}->{targetNode.Label}: unsupported participant path.");
                continue;
            }

            var (messageTypeKey, messageTypeDisplay, messageTypeCount) = ResolveRuntimeMessageType(edge, sourceNode, targetNode);
            // A key looks like '2|rp1|orch1|' followed by the message type key. The order is
            // formatted with the invariant culture, so keys do not vary with locale.
            var bucketKey = string.Join("|", order.ToString(CultureInfo.InvariantCulture), edge.SourceId, edge.TargetId, messageTypeKey);

            // The first edge that creates a bucket fixes its action, segment and technology. Later
            // edges only add counts, window bounds and skip reasons.
            if (!aggregated.TryGetValue(bucketKey, out var bucket))
            {
                bucket = new DynamicRuntimeEdgeAccumulator(
                    edge.SourceId,
                    edge.TargetId,
                    edge.EdgeType,
                    order,
                    BizTalkTopologyLabelHelper.FirstNonBlank(
                        edge.Properties?.GetValueOrDefault("RuntimeAction"),
                        BizTalkTopologyLabelHelper.GetFirstLabelSegment(edge.Label),
                        edge.EdgeType),
                    BizTalkTopologyLabelHelper.FirstNonBlank(
                        edge.Properties?.GetValueOrDefault("RuntimeSegment"),
                        "Observed"),
                    BizTalkTopologyLabelHelper.FirstNonBlank(
                        edge.Properties?.GetValueOrDefault("RuntimeTechnology"),
                        edge.Technology,
                        targetNode.Technology),
                    messageTypeKey,
                    messageTypeDisplay,
                    0);

                aggregated.Add(bucketKey, bucket);
            }

            // Each counter is read through ReadLongMetric with its property name and label suffix
            // and then added, so a bucket's totals are sums over all the edges merged into it.
            bucket.InstanceCount += BizTalkTopologyLabelHelper.ReadLongMetric(edge.Label, edge.Properties, "RuntimeInstanceCount", "instance(s)");
            bucket.CompletedCount += BizTalkTopologyLabelHelper.ReadLongMetric(edge.Label, edge.Properties, "RuntimeCompletedCount", "completed");
            bucket.FailedCount += BizTalkTopologyLabelHelper.ReadLongMetric(edge.Label, edge.Properties, "RuntimeFailedOrTerminatedCount", "failed/terminated");
            bucket.ObservedCount += BizTalkTopologyLabelHelper.ReadLongMetric(edge.Label, edge.Properties, "RuntimeObservedCount", "logpoint(s)");
            bucket.MessageTypeCount += messageTypeCount;

            // The window comes from ResolveRuntimeWindow. The bucket's bounds are widened with the
            // helper's Min and Max, so the bucket spans all merged edges.
            var (segmentFirstSeen, segmentLastSeen, segmentReason) = ResolveRuntimeWindow(edge, sourceNode, targetNode);
            bucket.FirstSeen = BizTalkTopologyLabelHelper.Min(bucket.FirstSeen, segmentFirstSeen);
            bucket.LastSeen = BizTalkTopologyLabelHelper.Max(bucket.LastSeen, segmentLastSeen);

            // A skip reason stored on the edge takes precedence over the reason from window
            // resolution. The set keeps each reason once, regardless of case.
            var reason = BizTalkTopologyLabelHelper.FirstNonBlank(
                edge.Properties?.GetValueOrDefault("RuntimeSkipReason"),
                segmentReason);
            if (!string.IsNullOrWhiteSpace(reason))
                bucket.SkipReasons.Add(reason);
        }

        var selectedEdges = aggregated.Values
            .OrderBy(bucket => bucket.Order)
            .ThenBy(bucket => bucket.SourceId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(bucket => bucket.TargetId, StringComparer.OrdinalIgnoreCase)
            .ThenBy(bucket => bucket.MessageTypeKey, StringComparer.OrdinalIgnoreCase)
            .Select(BuildRuntimeFlowEdge)
            .ToList();

        return new DynamicRuntimeEdgeSelectionResult(selectedEdges, issues);
    }

    /// <summary>
    /// Mutable per-bucket totals. The identity values are set once from the first edge.
    /// MessageTypeCount starts at the value passed in (0 from the aggregator) and is incremented
    /// alongside the other counters.
    /// </summary>
    private sealed class DynamicRuntimeEdgeAccumulator(
        string sourceId,
        string targetId,
        string edgeType,
        int order,
        string action,
        string segment,
        string? technology,
        string messageTypeKey,
        string? messageTypeDisplay,
        long messageTypeCount)
    {
        public string SourceId { get; } = sourceId;
        public string TargetId { get; } = targetId;
        public string EdgeType { get; } = edgeType;
        public int Order { get; } = order;
        public string Action { get; } = action;
        public string Segment { get; } = segment;
        public string? Technology { get; } = technology;
        public string MessageTypeKey { get; } = messageTypeKey;
        public string? MessageTypeDisplay { get; } = messageTypeDisplay;
        public long MessageTypeCount { get; set; } = messageTypeCount;
        public long InstanceCount { get; set; }
        public long CompletedCount { get; set; }
        public long FailedCount { get; set; }
        public long ObservedCount { get; set; }
        public DateTimeOffset? FirstSeen { get; set; }
        public DateTimeOffset? LastSeen { get; set; }
        public HashSet<string> SkipReasons { get; } = new(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Turns a bucket into a runtime-flow edge whose properties hold the totals as
    /// invariant-culture strings, so later reads such as scoring see the merged counts. Time bounds
    /// use the round-trip 'O' format. The label joins action, transport, counts, message type, log
    /// points and duration with ' | ', leaving out zero counts and blank text.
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
            ["RuntimeSkipReason"] = bucket.SkipReasons.Count == 0 ? string.Empty : string.Join("; ", bucket.SkipReasons.OrderBy(reason => reason, StringComparer.OrdinalIgnoreCase))
        };

        // Absent bounds are left out of the properties rather than written as empty strings.
        if (bucket.FirstSeen.HasValue)
            properties["RuntimeFirstSeen"] = bucket.FirstSeen.Value.ToString("O", CultureInfo.InvariantCulture);

        if (bucket.LastSeen.HasValue)
            properties["RuntimeLastSeen"] = bucket.LastSeen.Value.ToString("O", CultureInfo.InvariantCulture);

        if (bucket.FirstSeen.HasValue && bucket.LastSeen.HasValue)
        {
            var duration = bucket.LastSeen.Value - bucket.FirstSeen.Value;
            // A negative span clamps to 0, and the cast truncates, so 90.9 seconds is stored as
            // 90.
            properties["RuntimeDurationSeconds"] = Math.Max(0, (long)duration.TotalSeconds).ToString(CultureInfo.InvariantCulture);
            properties["RuntimeDurationSummary"] = BizTalkTopologyLabelHelper.FormatRuntimeDuration(duration);
        }

        var parts = new List<string> { bucket.Action };

        if (!string.IsNullOrWhiteSpace(bucket.Technology))
            parts.Add(string.Create(CultureInfo.InvariantCulture, $"transport {bucket.Technology}"));

        if (bucket.InstanceCount > 0)
            parts.Add(string.Create(CultureInfo.InvariantCulture, $"{bucket.InstanceCount} instance(s)"));

        if (bucket.CompletedCount > 0)
            parts.Add(string.Create(CultureInfo.InvariantCulture, $"{bucket.CompletedCount} completed"));

        if (bucket.FailedCount > 0)
            parts.Add(string.Create(CultureInfo.InvariantCulture, $"{bucket.FailedCount} failed/terminated"));

        if (!string.IsNullOrWhiteSpace(bucket.MessageTypeDisplay))
            parts.Add(string.Create(CultureInfo.InvariantCulture, $"message type {BizTalkTopologyLabelHelper.FormatMessageType(bucket.MessageTypeDisplay, bucket.MessageTypeCount)}"));

        if (bucket.ObservedCount > 0)
            parts.Add(string.Create(CultureInfo.InvariantCulture, $"{bucket.ObservedCount} logpoint(s)"));

        // Duration text appears only when both bounds were known.
        if (properties.TryGetValue("RuntimeDurationSummary", out var durationSummary) && !string.IsNullOrWhiteSpace(durationSummary))
            parts.Add(string.Create(CultureInfo.InvariantCulture, $"duration {durationSummary}"));

        return new TopologyEdge(bucket.SourceId, bucket.TargetId, bucket.EdgeType, string.Join(" | ", parts), bucket.Technology, properties);
    }

    /// <summary>
    /// Picks the display type from the edge properties first, then the 'message type ' segment of
    /// the label, then the target node's default type, then the source node's. The key is the
    /// normalized form used for bucketing. The count comes from RuntimeMessageTypeCount and falls
    /// back to a trailing count in the label text only when that property gives 0.
    /// </summary>
    private static (string TypeKey, string? TypeDisplay, long TypeCount) ResolveRuntimeMessageType(TopologyEdge edge, TopologyNode sourceNode, TopologyNode targetNode)
    {
        var labelMessageType = BizTalkTopologyLabelHelper.TryExtractLabelValue(edge.Label, "message type ");
        var typeDisplay = BizTalkTopologyLabelHelper.FirstNonBlank(
            edge.Properties?.GetValueOrDefault("RuntimeMessageTypeDisplay"),
            edge.Properties?.GetValueOrDefault("RuntimeMessageType"),
            labelMessageType,
            targetNode.Properties?.GetValueOrDefault("ObservedDefaultMessageType"),
            sourceNode.Properties?.GetValueOrDefault("ObservedDefaultMessageType"));
        var typeKey = BizTalkTopologyLabelHelper.NormalizeMessageTypeKey(typeDisplay);
        var typeCount = BizTalkTopologyLabelHelper.GetLongProperty(edge.Properties, "RuntimeMessageTypeCount");
        if (typeCount == 0 && !string.IsNullOrWhiteSpace(labelMessageType))
            typeCount = BizTalkTopologyLabelHelper.TryExtractTrailingCount(labelMessageType);

        return (typeKey, typeDisplay, typeCount);
    }

    /// <summary>
    /// Bounds a step by the overlap of the edge's window and both nodes' windows: start is the
    /// latest first-seen and end is the earliest last-seen. Node bounds prefer Observed properties
    /// over Runtime ones. Example: first-seen 10:00, 09:00 and 10:05 with last-seen 11:00, 10:30
    /// and 12:00 give 10:05 to 10:30.
    /// </summary>
    private static (DateTimeOffset? FirstSeen, DateTimeOffset? LastSeen, string? Reason) ResolveRuntimeWindow(TopologyEdge edge, TopologyNode sourceNode, TopologyNode targetNode)
    {
        var edgeFirstSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(edge.Properties, "RuntimeFirstSeen");
        var edgeLastSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(edge.Properties, "RuntimeLastSeen");
        var sourceFirstSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "ObservedFirstSeen")
            ?? BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "RuntimeFirstSeen");
        var sourceLastSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "ObservedLastSeen")
            ?? BizTalkTopologyLabelHelper.TryParseDateTimeOffset(sourceNode.Properties, "RuntimeLastSeen");
        var targetFirstSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "ObservedFirstSeen")
            ?? BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "RuntimeFirstSeen");
        var targetLastSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "ObservedLastSeen")
            ?? BizTalkTopologyLabelHelper.TryParseDateTimeOffset(targetNode.Properties, "RuntimeLastSeen");
        var overlapCandidates = new List<DateTimeOffset>();
        var boundaryCandidates = new List<DateTimeOffset>();

        BizTalkTopologyLabelHelper.AddIfHasValue(overlapCandidates, edgeFirstSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(overlapCandidates, sourceFirstSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(overlapCandidates, targetFirstSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(boundaryCandidates, edgeLastSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(boundaryCandidates, sourceLastSeen);
        BizTalkTopologyLabelHelper.AddIfHasValue(boundaryCandidates, targetLastSeen);

        // Without at least one start candidate and one end candidate, the edge's own values are
        // returned unchanged, with a reason saying the window could not be bounded.
        if (overlapCandidates.Count == 0 || boundaryCandidates.Count == 0)
            return (edgeFirstSeen, edgeLastSeen, "Runtime duration could not be bounded from participant evidence.");

        var overlapStart = overlapCandidates.Max();
        var overlapEnd = boundaryCandidates.Min();

        // Evidence that does not overlap (for example, start 10:05 after end 10:00) falls back to
        // the widest span, from the earliest first-seen to the latest last-seen, with a reason
        // explaining the fallback.
        if (overlapEnd < overlapStart)
        {
            return (
                overlapCandidates.Min(),
                boundaryCandidates.Max(),
                "Runtime duration fell back to the broader observed window because participant evidence did not overlap.");
        }

        return (overlapStart, overlapEnd, null);
    }

    /// <summary>
    /// Summarizes what a diagram draws from: node and edge counts plus sorted, distinct node types
    /// and edge types. For Dynamic with edges, the nodes are the ends of those edges. Otherwise
    /// nodes are filtered by a per-diagram type set, while every graph edge is counted.
    /// </summary>
    private static BizTalkC4CompactGraphDto BuildCompactGraph(
        BizTalkTopologyGraph graph,
        string diagramType,
        IReadOnlyList<TopologyEdge>? dynamicEdges = null)
    {
        // Component takes every node type present except application, referenced application, DTA
        // service and external endpoint. Dynamic and any other diagram name take all types.
        HashSet<string> relevantNodeTypes = diagramType switch
        {
            "Context" => new HashSet<string> { "Application", "ReferencedApplication", "ReceiveLocation", "SendPort", "ExternalEndpoint" },
            "Container" => new HashSet<string> { "ReceivePort", "ReceiveLocation", "Orchestration", "Map", "SendPort", "SendPortGroup", "Schema", "Pipeline" },
            "Component" => graph.Nodes.Select(n => n.NodeType).Where(t => t is not ("Application" or "ReferencedApplication" or "DtaService" or "ExternalEndpoint")).ToHashSet(),
            "Dynamic" => graph.Nodes.Select(n => n.NodeType).ToHashSet(),
            _ => graph.Nodes.Select(n => n.NodeType).ToHashSet()
        };

        List<TopologyNode> relevantNodes;
        List<TopologyEdge> relevantEdges;

        // A Dynamic call without edges falls to the else branch and uses all nodes and all edges.
        if (diagramType == "Dynamic" && dynamicEdges != null)
        {
            var relevantNodeIds = dynamicEdges.SelectMany(edge => new[] { edge.SourceId, edge.TargetId }).ToHashSet(StringComparer.OrdinalIgnoreCase);
            relevantNodes = graph.Nodes.Where(node => relevantNodeIds.Contains(node.Id)).ToList();
            relevantEdges = dynamicEdges.ToList();
        }
        else
        {
            // Outside Dynamic, the node list is filtered by type, but every graph edge is counted
            // whether or not it is drawn.
            relevantNodes = graph.Nodes.Where(n => relevantNodeTypes.Contains(n.NodeType)).ToList();
            relevantEdges = graph.Edges.ToList();
        }

        // Holds the distinct edge type names; no counts are computed.
        var edgeTypeCounts = relevantEdges.Select(e => e.EdgeType).Distinct().ToList();

        return new BizTalkC4CompactGraphDto(
            relevantNodes.Count,
            relevantEdges.Count,
            relevantNodes.Select(n => n.NodeType).Distinct().OrderBy(t => t).ToList(),
            edgeTypeCounts.OrderBy(t => t).ToList());
    }

    /// <summary>
    /// Orders the shared-artifact sections. MessageType and Schema share 6, so those two types
    /// interleave by label.
    /// </summary>
    private static int GetNodeTypeOrder(string nodeType) => nodeType switch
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
        _ => 99
    };

    /// <summary>
    /// True when any node is something other than an application, referenced application, DTA
    /// service or external endpoint. An empty node list gives false.
    /// </summary>
    private static bool HasRenderableArtifacts(BizTalkTopologyGraph graph)
        => graph.Nodes.Exists(node => node.NodeType is not ("Application" or "ReferencedApplication" or "DtaService" or "ExternalEndpoint"));

    /// <summary>
    /// Case-insensitive ordering by label, then id, keeps the diagram text identical for the same
    /// graph regardless of the node list's order.
    /// </summary>
    private static List<TopologyNode> GetOrderedNodes(BizTalkTopologyGraph graph, string nodeType)
        => graph.Nodes
            .Where(node => node.NodeType == nodeType)
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>
    /// Groups edges of the given types by source id, with each group sorted by target and then
    /// label. Edge type matching is case-insensitive.
    /// </summary>
    private static Dictionary<string, List<TopologyEdge>> BuildEdgeLookup(BizTalkTopologyGraph graph, params string[] edgeTypes)
        => graph.Edges
            .Where(edge => edgeTypes.Contains(edge.EdgeType, StringComparer.OrdinalIgnoreCase))
            .GroupBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group
                    .OrderBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(edge => edge.Label, StringComparer.OrdinalIgnoreCase)
                    .ToList(),
                StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Mirror of BuildEdgeLookup keyed by target id, for edges that point at the node being drawn.
    /// </summary>
    private static Dictionary<string, List<TopologyEdge>> BuildEdgeLookupByTarget(BizTalkTopologyGraph graph, params string[] edgeTypes)
        => graph.Edges
            .Where(edge => edgeTypes.Contains(edge.EdgeType, StringComparer.OrdinalIgnoreCase))
            .GroupBy(edge => edge.TargetId, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group
                    .OrderBy(edge => edge.SourceId, StringComparer.OrdinalIgnoreCase)
                    .ThenBy(edge => edge.Label, StringComparer.OrdinalIgnoreCase)
                    .ToList(),
                StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Follows a node's outgoing edges to children of the expected type; targets missing from
    /// nodeById or of another type are dropped. The result is re-sorted by child label and id, so
    /// edge order in the lookup does not matter. A child linked by two edges appears twice, and the
    /// renderedNodeIds filters at the call sites write it once.
    /// </summary>
    private static List<TopologyNode> GetRelatedNodes(
        TopologyNode parentNode,
        IReadOnlyDictionary<string, List<TopologyEdge>> edgesBySource,
        IReadOnlyDictionary<string, TopologyNode> nodeById,
        string expectedNodeType)
    {
        if (!edgesBySource.TryGetValue(parentNode.Id, out var edges))
            return [];

        return edges
            .Select(edge => nodeById.TryGetValue(edge.TargetId, out var childNode) ? childNode : null)
            .Where(childNode => childNode?.NodeType == expectedNodeType)
            .Cast<TopologyNode>()
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Reverse of GetRelatedNodes: follows incoming edges back to sources of the expected type,
    /// with the same filtering and sorting.
    /// </summary>
    private static List<TopologyNode> GetRelatedSourceNodes(
        TopologyNode childNode,
        IReadOnlyDictionary<string, List<TopologyEdge>> edgesByTarget,
        IReadOnlyDictionary<string, TopologyNode> nodeById,
        string expectedNodeType)
    {
        if (!edgesByTarget.TryGetValue(childNode.Id, out var edges))
            return [];

        return edges
            .Select(edge => nodeById.TryGetValue(edge.SourceId, out var sourceNode) ? sourceNode : null)
            .Where(sourceNode => sourceNode?.NodeType == expectedNodeType)
            .Cast<TopologyNode>()
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Keeps only structural and endpoint edge types, and only edges whose two ends were drawn, so
    /// every Rel names a declared alias. Sorting by GetRelationshipOrder groups the lines from
    /// ingress through egress.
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
            "egress-fallback-to"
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

    private static int GetRelationshipOrder(string edgeType) => edgeType switch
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
        _ => 99
    };

    /// <summary>
    /// Builds the technology line of a macro from a type label plus a few properties, joined with '
    /// | '. Example: a receive port with ReceiveLocationCount '2' and IsTwoWay 'true' gives
    /// 'Receive Port | 2 location(s) | Two-way'. IsTwoWay or IsEnabled values that do not parse as
    /// bool are left out. Unlisted types show the raw type and technology, and referenced artifacts
    /// end with 'Referenced'.
    /// </summary>
    private static string BuildNodeSubtitle(TopologyNode node)
    {
        var metadata = new List<string>();

        void Add(string? value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                metadata.Add(value);
        }

        switch (node.NodeType)
        {
            case "ReceivePort":
                Add("Receive Port");
                if (node.Properties?.TryGetValue("ReceiveLocationCount", out var receiveLocationCount) == true)
                    Add(receiveLocationCount + " location(s)");
                if (node.Properties?.TryGetValue("IsTwoWay", out var isTwoWayValue) == true && bool.TryParse(isTwoWayValue, out var isTwoWay))
                    Add(isTwoWay ? "Two-way" : "One-way");
                break;
            case "ReceiveLocation":
                Add("Receive Location");
                Add(node.Technology);
                if (node.Properties?.TryGetValue("IsEnabled", out var isEnabledValue) == true && bool.TryParse(isEnabledValue, out var isEnabled))
                    Add(isEnabled ? "Enabled" : "Disabled");
                break;
            case "SendPortGroup":
                Add("Send Port Group");
                if (node.Properties?.TryGetValue("SendPortCount", out var sendPortCount) == true)
                    Add(sendPortCount + " member(s)");
                Add(node.Properties?.GetValueOrDefault("Status"));
                break;
            case "SendPort":
                Add("Send Port");
                Add(node.Technology);
                Add(node.Properties?.GetValueOrDefault("Status"));
                break;
            case "Orchestration":
                Add("Orchestration");
                Add(node.Properties?.GetValueOrDefault("Status"));
                Add(node.Properties?.GetValueOrDefault("Host"));
                break;
            case "Map":
                Add("Map");
                Add(BuildMapFlow(node));
                break;
            case "MessageType":
                Add("Message Type");
                Add(node.Properties?.GetValueOrDefault("SchemaType"));
                break;
            case "Schema":
                Add("Schema");
                Add(node.Properties?.GetValueOrDefault("SchemaType"));
                break;
            case "Pipeline":
                Add("Pipeline");
                Add(node.Properties?.GetValueOrDefault("PipelineType"));
                break;
            default:
                Add(node.NodeType);
                Add(node.Technology);
                break;
        }

        if (IsReferencedArtifact(node))
            Add("Referenced");

        return string.Join(" | ", metadata);
    }

    /// <summary>
    /// Collects addresses, pipelines or assembly names according to type, then adds either the
    /// referenced-artifact note or the node's own description, never both. If nothing was collected
    /// the text is the type plus ' artifact'. For example, an unreferenced receive port with no
    /// description gives 'ReceivePort artifact', since receive ports have no case here.
    /// </summary>
    private static string BuildNodeDescription(TopologyNode node)
    {
        var metadata = new List<string>();

        void Add(string? value)
        {
            if (!string.IsNullOrWhiteSpace(value))
                metadata.Add(value);
        }

        switch (node.NodeType)
        {
            case "ReceiveLocation":
                Add(node.Properties?.GetValueOrDefault("Address"));
                Add(node.Properties?.GetValueOrDefault("ReceivePipeline"));
                Add(node.Properties?.GetValueOrDefault("SendPipeline"));
                break;
            case "SendPort":
                Add(node.Properties?.GetValueOrDefault("PrimaryAddress"));
                Add(node.Properties?.GetValueOrDefault("SecondaryAddress"));
                Add(node.Properties?.GetValueOrDefault("SendPipeline"));
                Add(node.Properties?.GetValueOrDefault("ReceivePipeline"));
                break;
            case "MessageType":
                Add(node.Properties?.GetValueOrDefault("MessageType"));
                Add(node.Properties?.GetValueOrDefault("FullName"));
                Add(node.Properties?.GetValueOrDefault("AssemblyName"));
                break;
            case "Pipeline":
            case "Orchestration":
            case "Map":
            case "Schema":
                Add(node.Properties?.GetValueOrDefault("FullName"));
                Add(node.Properties?.GetValueOrDefault("AssemblyName"));
                break;
        }

        if (IsReferencedArtifact(node))
        {
            var applicationName = node.Properties?.GetValueOrDefault("ApplicationName");
            Add(string.IsNullOrWhiteSpace(applicationName)
                ? "Referenced artifact"
                : "Referenced artifact from " + applicationName);
        }
        else
        {
            Add(node.Description);
        }

        return metadata.Count == 0 ? node.NodeType + " artifact" : string.Join(" | ", metadata);
    }

    /// <summary>
    /// Only a property that parses to true counts; an absent, unparseable or 'false' value gives
    /// false.
    /// </summary>
    private static bool IsReferencedArtifact(TopologyNode node)
        => node.Properties?.TryGetValue("IsReferencedArtifact", out var rawValue) == true
           && bool.TryParse(rawValue, out var parsed)
           && parsed;

    /// <summary>
    /// Examples: source A with target B gives 'A -&gt; B', only B gives '-&gt; B', only A gives 'A
    /// -&gt;', and neither gives null, which the subtitle then drops.
    /// </summary>
    private static string? BuildMapFlow(TopologyNode node)
    {
        var sourceSchema = node.Properties?.GetValueOrDefault("SourceSchema");
        var targetSchema = node.Properties?.GetValueOrDefault("TargetSchema");

        if (string.IsNullOrWhiteSpace(sourceSchema) && string.IsNullOrWhiteSpace(targetSchema))
            return null;

        if (string.IsNullOrWhiteSpace(sourceSchema))
            return "-> " + targetSchema;

        if (string.IsNullOrWhiteSpace(targetSchema))
            return sourceSchema + " ->";

        return sourceSchema + " -> " + targetSchema;
    }

    /// <summary>
    /// Endpoint aliases are built from the node id, so the alias in System_Ext and the alias in Rel
    /// lines match.
    /// </summary>
    private static string GetContextEndpointAlias(TopologyNode endpoint)
        => "ext_" + Sanitize(endpoint.Id);

    /// <summary>
    /// Maps ingress-from and egress edges onto the application alias. Ingress edges point from the
    /// endpoint to the application, and egress edges point from the application to the endpoint.
    /// Edges whose endpoint id is not an ExternalEndpoint node are skipped. Identical source,
    /// target and label triples are written once, so two ports sending to one endpoint over the
    /// same transport yield one line.
    /// </summary>
    private static List<ContextRelationship> BuildContextEndpointRelationships(BizTalkTopologyGraph graph, string primaryApplicationAlias)
    {
        var endpointsById = graph.Nodes
            .Where(node => node.NodeType == "ExternalEndpoint")
            .ToDictionary(node => node.Id, StringComparer.OrdinalIgnoreCase);

        var relationships = new List<ContextRelationship>();
        var seenRelationships = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Sorting by edge type gives egress-fallback-to, then egress-to, then ingress-from, so the
        // output order is the same on every run.
        foreach (var edge in graph.Edges
                     .Where(e => e.EdgeType is "ingress-from" or "egress-to" or "egress-fallback-to")
                     .OrderBy(e => e.EdgeType, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(e => e.SourceId, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(e => e.TargetId, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(e => e.Label, StringComparer.OrdinalIgnoreCase)
                     .ThenBy(e => e.Technology, StringComparer.OrdinalIgnoreCase))
        {
            // Ingress edges carry the endpoint as their source; both egress types carry it as
            // their target.
            var endpointId = edge.EdgeType == "ingress-from" ? edge.SourceId : edge.TargetId;
            if (!endpointsById.TryGetValue(endpointId, out var endpoint))
                continue;

            var relationship = edge.EdgeType == "ingress-from"
                ? new ContextRelationship(
                    GetContextEndpointAlias(endpoint),
                    primaryApplicationAlias,
                    BuildEndpointRelationshipLabel(edge, endpoint))
                : new ContextRelationship(
                    primaryApplicationAlias,
                    GetContextEndpointAlias(endpoint),
                    BuildEndpointRelationshipLabel(edge, endpoint));

            // The unit separator control character keeps the parts apart, so 'a' followed by 'bc'
            // and 'ab' followed by 'c' give different keys.
            var key = $"{relationship.SourceAlias}\u001F{relationship.TargetAlias}\u001F{relationship.Label}";
            if (!seenRelationships.Add(key))
                continue;

            relationships.Add(relationship);
        }

        return relationships;
    }

    /// <summary>
    /// Produces one entry per ReferencedApplication node, sorted by label. The outbound Rel
    /// combines 'References' (when the name is listed in the scope) and the artifact dependency
    /// marker into one label joined with '; '. A separate reverse Rel is added when the other
    /// application supplies artifacts. A node that matches neither case gets no relationships but
    /// is still drawn.
    /// </summary>
    private static List<RelatedApplicationContext> BuildRelatedApplications(BizTalkTopologyGraph graph, string primaryApplicationAlias)
    {
        var referencedApplicationNames = graph.Scope.ReferencedApplications.ToHashSet(StringComparer.OrdinalIgnoreCase);

        var relatedNodes = graph.Nodes
            .Where(node => node.NodeType == "ReferencedApplication")
            .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var dependencyDirections = BuildCrossApplicationDependencyDirections(graph);
        var relatedApplications = new List<RelatedApplicationContext>(relatedNodes.Count);

        foreach (var node in relatedNodes)
        {
            var applicationName = node.Label;
            // The alias is built from the label, not the id. The dependency directions are
            // likewise keyed by application name, so the label is used for both.
            var alias = "ext_" + Sanitize(applicationName);
            dependencyDirections.TryGetValue(applicationName, out var dependencyDirection);

            var markers = new List<string>();
            if (referencedApplicationNames.Contains(applicationName))
                markers.Add("References");

            if (dependencyDirection is { OutboundToDependency: true })
                markers.Add("Depends on shared BizTalk artifacts");

            var relationships = new List<ContextRelationship>();
            if (markers.Count > 0)
                relationships.Add(new ContextRelationship(primaryApplicationAlias, alias, string.Join("; ", markers)));

            if (dependencyDirection is { InboundFromDependency: true })
                relationships.Add(new ContextRelationship(alias, primaryApplicationAlias, "Supplies shared BizTalk artifacts"));

            var description = referencedApplicationNames.Contains(applicationName)
                ? "Referenced BizTalk Application"
                : "Dependent BizTalk Application";

            relatedApplications.Add(new RelatedApplicationContext(node, alias, description, relationships));
        }

        return relatedApplications;
    }

    /// <summary>
    /// Looks at every edge whose two ends belong to different applications. When the current
    /// application owns the source, the target's application is marked as one this application
    /// reaches into. When it owns the target, the source's application is marked as supplying it.
    /// Edges between two other applications, or with an end whose owner is unknown, are ignored.
    /// </summary>
    private static Dictionary<string, DependencyDirection> BuildCrossApplicationDependencyDirections(BizTalkTopologyGraph graph)
    {
        var currentApplicationName = graph.ApplicationName;
        var nodesById = graph.Nodes.ToDictionary(n => n.Id, StringComparer.OrdinalIgnoreCase);
        var dependencies = new Dictionary<string, DependencyDirection>(StringComparer.OrdinalIgnoreCase);

        foreach (var edge in graph.Edges)
        {
            if (!nodesById.TryGetValue(edge.SourceId, out var sourceNode)
                || !nodesById.TryGetValue(edge.TargetId, out var targetNode)
                || !TryGetOwningApplication(sourceNode, out var sourceApplicationName)
                || !TryGetOwningApplication(targetNode, out var targetApplicationName)
                || sourceApplicationName.Equals(targetApplicationName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (sourceApplicationName.Equals(currentApplicationName, StringComparison.OrdinalIgnoreCase))
            {
                // The with-expression keeps any flag already set, so an inbound mark from an
                // earlier edge is not lost, and one application can end with both flags true.
                dependencies[targetApplicationName] = dependencies.TryGetValue(targetApplicationName, out var existing)
                    ? existing with { OutboundToDependency = true }
                    : new DependencyDirection(true, false);
            }
            else if (targetApplicationName.Equals(currentApplicationName, StringComparison.OrdinalIgnoreCase))
            {
                dependencies[sourceApplicationName] = dependencies.TryGetValue(sourceApplicationName, out var existing)
                    ? existing with { InboundFromDependency = true }
                    : new DependencyDirection(false, true);
            }
        }

        return dependencies;
    }

    /// <summary>
    /// Application nodes own themselves by label. Other nodes need a non-blank ApplicationName
    /// property; otherwise the out value is empty and false is returned.
    /// </summary>
    private static bool TryGetOwningApplication(TopologyNode node, out string applicationName)
    {
        if (node.NodeType is "Application" or "ReferencedApplication")
        {
            applicationName = node.Label;
            return true;
        }

        if (node.Properties?.TryGetValue("ApplicationName", out var owningApplicationName) == true
            && !string.IsNullOrWhiteSpace(owningApplicationName))
        {
            applicationName = owningApplicationName;
            return true;
        }

        applicationName = string.Empty;
        return false;
    }

    /// <summary>
    /// Writes nothing for an empty group, so no empty Enterprise_Boundary is emitted. The boundary
    /// alias joins the sanitized group alias and the sanitized application name with '_'.
    /// </summary>
    private static void AppendContextEndpointGroup(
        StringBuilder sb,
        BizTalkTopologyGraph graph,
        IReadOnlyList<TopologyNode> endpoints,
        string groupName,
        string groupAlias)
    {
        if (endpoints.Count == 0)
            return;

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

    /// <summary>
    /// Graph-free form: direction comes only from the endpoint's Direction property; without one,
    /// the endpoint reads as a plain external endpoint.
    /// </summary>
    private static string BuildExternalEndpointDescription(TopologyNode endpoint)
        => BuildExternalEndpointDescription(null, endpoint);

    /// <summary>
    /// The prefix combines direction and aggregation, and scheme and address family follow in
    /// brackets joined by '/'. Example: an inbound, non-aggregated endpoint with technology HTTP
    /// and no address family reads 'Inbound external endpoint [HTTP]'.
    /// </summary>
    private static string BuildExternalEndpointDescription(BizTalkTopologyGraph? graph, TopologyNode endpoint)
    {
        var scheme = endpoint.Technology ?? endpoint.Properties?.GetValueOrDefault("Scheme");
        var addressFamily = endpoint.Properties?.GetValueOrDefault("AddressFamily");
        var isAggregated = IsAggregatedEndpoint(endpoint);
        var direction = ResolveEndpointDirection(graph, endpoint);
        var descriptionPrefix = direction switch
        {
            EndpointDirection.Inbound => isAggregated ? "Aggregated inbound external endpoint" : "Inbound external endpoint",
            EndpointDirection.Outbound => isAggregated ? "Aggregated outbound external endpoint" : "Outbound external endpoint",
            EndpointDirection.Bidirectional => isAggregated ? "Aggregated bidirectional external endpoint" : "Bidirectional external endpoint",
            _ => isAggregated ? "Aggregated external endpoint" : "External endpoint"
        };

        var metadata = new List<string>();
        if (!string.IsNullOrWhiteSpace(scheme))
            metadata.Add(scheme);
        if (!string.IsNullOrWhiteSpace(addressFamily))
            metadata.Add(addressFamily);

        return metadata.Count == 0
            ? descriptionPrefix
            : $"{descriptionPrefix} [{string.Join("/", metadata)}]";
    }

    /// <summary>
    /// Unknown is the default value. An endpoint gets it when it has no usable Direction property
    /// and either no graph was given or no ingress or egress edge touches it.
    /// </summary>
    private enum EndpointDirection
    {
        Unknown,
        Inbound,
        Outbound,
        Bidirectional
    }

    /// <summary>
    /// An explicit Direction of Inbound or Outbound, matched case-insensitively, wins over edges;
    /// any other value is ignored. Otherwise an ingress-from edge leaving the endpoint marks it
    /// inbound, and an egress-to or egress-fallback-to edge entering it marks it outbound. Both
    /// together give Bidirectional.
    /// </summary>
    private static EndpointDirection ResolveEndpointDirection(BizTalkTopologyGraph? graph, TopologyNode endpoint)
    {
        if (endpoint.Properties?.TryGetValue("Direction", out var rawDirection) == true)
        {
            if (rawDirection.Equals("Inbound", StringComparison.OrdinalIgnoreCase))
                return EndpointDirection.Inbound;
            if (rawDirection.Equals("Outbound", StringComparison.OrdinalIgnoreCase))
                return EndpointDirection.Outbound;
        }

        if (graph is null)
            return EndpointDirection.Unknown;

        var hasInbound = graph.Edges.Any(edge => edge.SourceId.Equals(endpoint.Id, StringComparison.OrdinalIgnoreCase)
            && edge.EdgeType.Equals("ingress-from", StringComparison.OrdinalIgnoreCase));
        var hasOutbound = graph.Edges.Any(edge => edge.TargetId.Equals(endpoint.Id, StringComparison.OrdinalIgnoreCase)
            && (edge.EdgeType.Equals("egress-to", StringComparison.OrdinalIgnoreCase)
                || edge.EdgeType.Equals("egress-fallback-to", StringComparison.OrdinalIgnoreCase)));

        return hasInbound switch
        {
            true when hasOutbound => EndpointDirection.Bidirectional,
            true => EndpointDirection.Inbound,
            false when hasOutbound => EndpointDirection.Outbound,
            _ => EndpointDirection.Unknown
        };
    }

    /// <summary>
    /// Transport prefers the edge's technology, then the endpoint's, then its Scheme property.
    /// Example: an ingress edge over FILE to an aggregated endpoint reads 'Sends inbound messages
    /// via FILE (aggregated)'. egress-to and any other type get the outbound wording.
    /// </summary>
    private static string BuildEndpointRelationshipLabel(TopologyEdge edge, TopologyNode endpoint)
    {
        var transport = edge.Technology ?? endpoint.Technology ?? endpoint.Properties?.GetValueOrDefault("Scheme");
        var transportSuffix = string.IsNullOrWhiteSpace(transport) ? string.Empty : $" via {transport}";
        var aggregationSuffix = IsAggregatedEndpoint(endpoint) ? " (aggregated)" : string.Empty;

        return edge.EdgeType switch
        {
            "ingress-from" => $"Sends inbound messages{transportSuffix}{aggregationSuffix}",
            "egress-fallback-to" => $"Sends fallback messages{transportSuffix}{aggregationSuffix}",
            _ => $"Sends outbound messages{transportSuffix}{aggregationSuffix}"
        };
    }

    /// <summary>
    /// Applies the same parsing rule as IsReferencedArtifact to the IsAggregated property. The
    /// result drives endpoint ordering, labels and descriptions.
    /// </summary>
    private static bool IsAggregatedEndpoint(TopologyNode endpoint)
        => endpoint.Properties?.TryGetValue("IsAggregated", out var rawValue) == true
           && bool.TryParse(rawValue, out var parsed)
           && parsed;

    /// <summary>
    /// Gives readable wording for Rel lines by edge type. Types not listed fall back to the edge
    /// label, then to the raw type. Pipeline, binding and schema wording appends the label when one
    /// exists.
    /// </summary>
    private static string GetRelationshipLabel(TopologyEdge edge) => edge.EdgeType switch
    {
        "belongs-to" => "Belongs to",
        "has-receive-location" => "Hosts receive location",
        "orchestration-binding" => edge.Label != null ? $"Bound via {edge.Label}" : "Bound",
        "contains-send-port" => "Contains send port",
        "map-input" => "Consumed by",
        "map-output" => "Produces",
        "map-source-schema" => edge.Label != null ? $"Consumes {edge.Label}" : "Consumes schema",
        "map-target-schema" => edge.Label != null ? $"Produces {edge.Label}" : "Produces schema",
        "inbound-message-type" => "Arrives at",
        "outbound-message-type" => "Emits",
        "ingress-from" => "Delivers to",
        "egress-to" => "Sends to",
        "egress-fallback-to" => "Sends fallback to",
        "uses-receive-pipeline" => edge.Label != null ? $"Uses receive pipeline {edge.Label}" : "Uses receive pipeline",
        "uses-send-pipeline" => edge.Label != null ? $"Uses send pipeline {edge.Label}" : "Uses send pipeline",
        _ => edge.Label ?? edge.EdgeType
    };

    /// <summary>
    /// Mermaid macro arguments are double-quoted, so embedded double quotes become single quotes.
    /// Newlines become spaces and carriage returns are removed, so a CR LF pair ends up as one
    /// space.
    /// </summary>
    private static string EscapeMermaid(string text)
        => text.Replace("\"", "'").Replace("\n", " ").Replace("\r", "");

    /// <summary>
    /// Uses BizTalkTopologyBuilder's rule, so boundary and endpoint aliases here are formed the
    /// same way as there.
    /// </summary>
    private static string Sanitize(string name)
        => BizTalkTopologyBuilder.Sanitize(name);

    /// <summary>
    /// One related application to draw: its node, its alias, its description and the Rel lines it
    /// owns.
    /// </summary>
    private sealed record RelatedApplicationContext(
        TopologyNode Node,
        string Alias,
        string Description,
        List<ContextRelationship> Relationships);

    /// <summary>
    /// One context Rel line: source alias, target alias and label text.
    /// </summary>
    private sealed record ContextRelationship(
        string SourceAlias,
        string TargetAlias,
        string Label);

    /// <summary>
    /// Flags for one other application: whether this application reaches into it, and whether it
    /// reaches into this application.
    /// </summary>
    private sealed record DependencyDirection(
        bool OutboundToDependency,
        bool InboundFromDependency);
}
