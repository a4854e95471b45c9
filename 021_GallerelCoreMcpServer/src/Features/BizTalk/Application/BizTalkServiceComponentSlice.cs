/*
 * Cuts a one-service view out of a BizTalk topology graph. GetServices lists the receive location
 * and send port nodes, and FindService picks one of them by label. Slice then walks typed edges
 * outward from that node to collect the ids to keep, and returns a copy of the graph that holds
 * only those nodes and the edges between them. The Targets and Sources helpers follow edges of the
 * named types forwards or backwards. Node ids are matched case-insensitively throughout, while
 * edge types must match exactly.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application
{
    /// <summary>
    /// Cuts the L3 component diagram for a single integration service (a receive location or a send port).
    ///
    /// The slice is read-only, reuses the graph's nodes and edges unchanged, and adds nothing
    /// that the graph does not already carry.
    /// </summary>
    public static class BizTalkServiceComponentSlice
    {
        /// <summary>
        /// Node types that name an integration service. ReceiveLocation is the L3 entry;
        /// SendPort is its outbound mirror.
        /// </summary>
        public static readonly IReadOnlyList<string> ServiceNodeTypes = new[] { "ReceiveLocation", "SendPort" };

        /// <summary>
        /// Lists the integration services: receive locations first, then send ports, each ordered by name.
        /// </summary>
        public static IReadOnlyList<TopologyNode> GetServices(BizTalkTopologyGraph graph) =>
            graph.Nodes
                .Where(node => ServiceNodeTypes.Contains(node.NodeType, StringComparer.OrdinalIgnoreCase))
                .OrderBy(node => string.Equals(node.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
                .ThenBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
                .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
                .ToList();

        /// <summary>
        /// Finds a service by name, case-insensitively. When several service records share the name,
        /// one that is not marked as a referenced artifact comes first.
        /// </summary>
        public static TopologyNode? FindService(BizTalkTopologyGraph graph, string serviceName) =>
            GetServices(graph)
                .Where(node => string.Equals(node.Label, serviceName.Trim(), StringComparison.OrdinalIgnoreCase))
                .OrderBy(node => IsReferenced(node) ? 1 : 0)
                .FirstOrDefault();

        /// <summary>
        /// Keeps one service, the message types it exchanges, its ports, pipelines, endpoints and
        /// bound orchestrations, and the maps that touch those message types: on the way in for a
        /// receive location, or on the way out for a send port.
        /// </summary>
        public static BizTalkTopologyGraph Slice(BizTalkTopologyGraph graph, TopologyNode service)
        {
            // The keep set compares ids case-insensitively, like the edge lookups, so ids that
            // differ only in case count as one node.
            var keep = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { service.Id };
            var isReceiveLocation = string.Equals(service.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase);

            // What the service exchanges, in the direction it carries it.
            var serviceMessageTypes = isReceiveLocation
                ? Sources(graph, service.Id, "inbound-message-type")
                : Targets(graph, service.Id, "outbound-message-type");
            // For a receive location, the message types are the sources of inbound-message-type
            // edges that point at it; for a send port, they are the targets of its
            // outbound-message-type edges.
            keep.UnionWith(serviceMessageTypes);

            if (isReceiveLocation)
            {
                keep.UnionWith(Sources(graph, service.Id, "ingress-from"));
                keep.UnionWith(Targets(graph, service.Id, "uses-receive-pipeline"));

                // The owning receive port is found from either edge direction, belongs-to from the
                // location or has-receive-location into it; the set drops the duplicate when both
                // edges exist.
                var receivePorts = Targets(graph, service.Id, "belongs-to")
                    .Concat(Sources(graph, service.Id, "has-receive-location"))
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
                keep.UnionWith(receivePorts);

                foreach (var receivePortId in receivePorts)
                {
                    // Through each port, the slice also keeps that port's other receive locations
                    // and the orchestrations bound to it.
                    keep.UnionWith(Targets(graph, receivePortId, "has-receive-location"));
                    keep.UnionWith(Targets(graph, receivePortId, "orchestration-binding"));
                }

                AddMaps(graph, keep, serviceMessageTypes, "map-input", "map-output");
            }
            else
            {
                // Targets takes several edge types at once, so the primary and the fallback egress
                // targets are both kept.
                keep.UnionWith(Targets(graph, service.Id, "egress-to", "egress-fallback-to"));
                keep.UnionWith(Targets(graph, service.Id, "uses-send-pipeline"));

                var sendPortGroups = Sources(graph, service.Id, "contains-send-port");
                keep.UnionWith(sendPortGroups);

                // Orchestration bindings point into the send port or its group, so they are read
                // as sources; appending the service id also covers a port that is bound directly.
                foreach (var sendPortId in sendPortGroups.Append(service.Id))
                {
                    keep.UnionWith(Sources(graph, sendPortId, "orchestration-binding"));
                }

                AddMaps(graph, keep, serviceMessageTypes, "map-output", "map-input");
            }

            // Nodes keep their order from the original graph, and an edge survives only when both
            // of its ends are kept, so edges to dropped neighbours disappear.
            var nodes = graph.Nodes.Where(node => keep.Contains(node.Id)).ToList();
            var edges = graph.Edges
                .Where(edge => keep.Contains(edge.SourceId) && keep.Contains(edge.TargetId))
                .ToList();

            var applicationName = $"{service.Label} ({graph.ApplicationName})";

            // The with expression copies the graph and its scope and replaces only the name, the
            // node and edge lists, the counts and the narrative; TrimEnd removes the trailing
            // space left when the source narrative is empty.
            return graph with
            {
                ApplicationName = applicationName,
                Nodes = nodes,
                Edges = edges,
                Scope = graph.Scope with
                {
                    TotalNodes = nodes.Count,
                    TotalEdges = edges.Count,
                    Narrative = $"Component diagram of the {(isReceiveLocation ? "receive location" : "send port")} '{service.Label}' in the BizTalk application '{graph.ApplicationName}': one L3 per Service. {graph.Scope.Narrative}".TrimEnd()
                }
            };
        }

        /// <summary>
        /// Adds the maps linked to the service's message types, plus the message types on the maps'
        /// far side. With map-input, for a receive location, the maps are the targets of map-input
        /// edges from those types, and the maps' outputs are added. With map-output, for a send
        /// port, the maps are the sources of map-output edges into those types, and the maps'
        /// inputs are added. Any other value of mapEdgeIntoMap takes the map-output path.
        /// </summary>
        private static void AddMaps(
            BizTalkTopologyGraph graph,
            HashSet<string> keep,
            IReadOnlyCollection<string> serviceMessageTypes,
            string mapEdgeIntoMap,
            string otherSideEdge)
        {
            var maps = mapEdgeIntoMap == "map-input"
                ? graph.Edges
                    .Where(edge => edge.EdgeType == "map-input" && serviceMessageTypes.Contains(edge.SourceId, StringComparer.OrdinalIgnoreCase))
                    .Select(edge => edge.TargetId)
                : graph.Edges
                    .Where(edge => edge.EdgeType == "map-output" && serviceMessageTypes.Contains(edge.TargetId, StringComparer.OrdinalIgnoreCase))
                    .Select(edge => edge.SourceId);

            // Distinct makes sure that a map reached through two of the service's message types is
            // walked only once.
            foreach (var mapId in maps.Distinct(StringComparer.OrdinalIgnoreCase).ToList())
            {
                keep.Add(mapId);
                keep.UnionWith(otherSideEdge == "map-output" ? Targets(graph, mapId, "map-output") : Sources(graph, mapId, "map-input"));
            }
        }

        private static List<string> Targets(BizTalkTopologyGraph graph, string sourceId, params string[] edgeTypes) =>
            graph.Edges
                .Where(edge => edgeTypes.Contains(edge.EdgeType) && string.Equals(edge.SourceId, sourceId, StringComparison.OrdinalIgnoreCase))
                .Select(edge => edge.TargetId)
                .ToList();

        private static List<string> Sources(BizTalkTopologyGraph graph, string targetId, params string[] edgeTypes) =>
            graph.Edges
                .Where(edge => edgeTypes.Contains(edge.EdgeType) && string.Equals(edge.TargetId, targetId, StringComparison.OrdinalIgnoreCase))
                .Select(edge => edge.SourceId)
                .ToList();

        /// <summary>
        /// A node counts as referenced only when its properties hold IsReferencedArtifact with text
        /// that bool.TryParse reads as true, such as "True"; a missing dictionary, a missing key or
        /// an unparsable value all count as not referenced.
        /// </summary>
        private static bool IsReferenced(TopologyNode node) =>
            node.Properties != null
            && node.Properties.TryGetValue("IsReferencedArtifact", out var referenced)
            && bool.TryParse(referenced, out var isReferenced)
            && isReferenced;
    }
}
