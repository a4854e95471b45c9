/*
 * Builds a lookup index over one topology graph, and the container that gathers the plan for
 * saving one service component. The index constructor reads nodes and typed edges once into
 * case-insensitive maps, then adds subscription edges derived from send-port and send-port-group
 * filters. The builder keeps the graph, the subject node and that index, collects boundaries,
 * nodes and flows in lists, and turns them into a plan. Later lookups (Nodes, Distinct,
 * MessageTypesOfMaps, PublishedMessageTypes) read only the maps and lists the constructor has
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    /// <summary>
    /// Result handed back by the builder: the subject node plus the boundaries, nodes and flows
    /// gathered for it.
    /// </summary>
    public sealed record ServiceComponentPlan(
        BizTalkTopologyNodeDto Subject,
        IReadOnlyList<ServiceComponentBoundary> Boundaries,
        IReadOnlyList<ServiceComponentNode> Nodes,
        IReadOnlyList<BizTalkTopologyEdgeDto> Flows);

    private sealed partial class ServiceComponentPlanBuilder
    {
        private readonly BizTalkTopologyGraphDto topology;
        private readonly BizTalkTopologyNodeDto subject;
        private readonly ServiceComponentTopologyIndex index;
        /// <summary>
        /// The three collections below start empty and become the plan's Boundaries, Nodes and
        /// Flows.
        /// </summary>
        private readonly List<ServiceComponentBoundary> _boundaries = new();
        private readonly List<ServiceComponentNode> _nodes = new();
        private readonly List<BizTalkTopologyEdgeDto> _flows = new();
        /// <summary>
        /// Node ids are compared ignoring case, matching the index's NodeById lookup, so ids that
        /// differ only in case count as one node.
        /// </summary>
        private readonly HashSet<string> _nodeIds = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Flow keys, unlike node ids, are compared case-sensitively.
        /// </summary>
        private readonly HashSet<string> _flowKeys = new(StringComparer.Ordinal);

        public ServiceComponentPlanBuilder(BizTalkTopologyGraphDto topology, BizTalkTopologyNodeDto subject, ServiceComponentTopologyIndex index)
        {
            this.topology = topology;
            this.subject = subject;
            this.index = index;
        }

        /// <summary>
        /// Passes the builder's own lists to the record without copying them, so the plan shows
        /// whatever they hold when it is read.
        /// </summary>
        public ServiceComponentPlan Build()
        {
            return new ServiceComponentPlan(this.subject, this._boundaries, this._nodes, this._flows);
        }
    }

    private sealed class ServiceComponentTopologyIndex
    {
        public Dictionary<string, BizTalkTopologyNodeDto> NodeById { get; }
        public Dictionary<string, string> PortByLocation { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<string>> LocationsByPort { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<string>> GroupsBySendPort { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<string>> ReceivePipelinesByOwner { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<string>> SendPipelinesByOwner { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<string>> MapsByReceivePort { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<string>> MapsBySendPort { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<string>> InputMessageTypesByMap { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<string>> OutputMessageTypesByMap { get; } = new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<string>> InboundMessageTypesByLocation { get; } = new(StringComparer.OrdinalIgnoreCase);
        public List<BizTalkTopologyEdgeDto> Subscriptions { get; } = new();
        public List<BizTalkTopologyEdgeDto> Loopbacks { get; } = new();

        public ServiceComponentTopologyIndex(BizTalkTopologyGraphDto topology)
        {
            // Ids are grouped ignoring case and only the first node of each group is kept, so a
            // duplicate id never throws in ToDictionary. For example, nodes "RP1" and "rp1" give
            // one entry holding the "RP1" node.
            this.NodeById = topology.Nodes
                .GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);

            foreach (var edge in topology.Edges)
            {
                switch (edge.EdgeType)
                {
                    case "has-receive-location":
                        // The edge runs from port to location. A location listed under two ports
                        // keeps only the port seen last, while LocationsByPort records both.
                        this.PortByLocation[edge.TargetId] = edge.SourceId;
                        AddToListMap(this.LocationsByPort, edge.SourceId, edge.TargetId);
                        break;
                    case "contains-send-port":
                        // The edge runs from group to send port, so the map is keyed by the edge
                        // target, letting one send port list every group that contains it.
                        AddToListMap(this.GroupsBySendPort, edge.TargetId, edge.SourceId);
                        break;

                    case "uses-receive-pipeline":
                        AddToListMap(this.ReceivePipelinesByOwner, edge.SourceId, edge.TargetId);
                        break;

                    case "uses-send-pipeline":
                        AddToListMap(this.SendPipelinesByOwner, edge.SourceId, edge.TargetId);
                        break;
                    case "receiveport-map":
                        AddToListMap(this.MapsByReceivePort, edge.SourceId, edge.TargetId);
                        break;
                    case "sendport-map":
                        AddToListMap(this.MapsBySendPort, edge.SourceId, edge.TargetId);
                        break;
                    case "map-input":
                        // The map-input edge runs from message type to map, so it is keyed by its
                        // target. The map-output edge below runs from map to type, so it is keyed
                        // by its source. Both maps are therefore keyed by map id.
                        AddToListMap(this.InputMessageTypesByMap, edge.TargetId, edge.SourceId);
                        break;
                    case "map-output":
                        AddToListMap(this.OutputMessageTypesByMap, edge.SourceId, edge.TargetId);
                        break;
                    case "inbound-message-type":
                        // Also reversed: the edge runs from message type to location, so the key
                        // is the location id.
                        AddToListMap(this.InboundMessageTypesByLocation, edge.TargetId, edge.SourceId);
                        break;
                    // These four edge types are kept unchanged as subscriptions. Edge types not
                    // named in this switch are ignored.
                    case "orchestration-binding":
                    case "publishes-to":
                    case "routes-to":
                    case "activation-filter":
                        this.Subscriptions.Add(edge);
                        break;
                    case "loopback":
                        this.Loopbacks.Add(edge);
                        break;
                }
            }

            // Add filter-derived subscription edges for send ports and send port groups,
            // skipping source/target pairs that already have a subscription edge.
            var sendPorts = BizTalkC4PersistenceService.GetOrderedNodes(
                topology,
                "SendPort", "SendPortGroup");

            foreach (var target in sendPorts)
            {
                var filter = BizTalkC4PersistenceService.ResolveFilterExpression(target);
                if (string.IsNullOrWhiteSpace(filter))
                {
                    continue;
                }

                // Targets whose filter yields no resolvable sources add nothing.
                if (!BizTalkC4PersistenceService.TryResolveFilterSources(topology, target, filter, out var clauseSources, out var clauseSourceType, out var clauseHasSystemProperties))
                {
                    continue;
                }

                // The Any check runs again for each source against the growing Subscriptions list.
                // A source already linked by an explicit edge, or repeated within the same filter,
                // therefore adds only one edge for that target.
                foreach (var source in clauseSources.Where(source =>
                    !this.Subscriptions.Any(edge =>
                        string.Equals(edge.SourceId, source.Id, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(edge.TargetId, target.Id, StringComparison.OrdinalIgnoreCase))))
                {
                    this.Subscriptions.Add(new BizTalkTopologyEdgeDto
                    {
                        SourceId = source.Id,
                        TargetId = target.Id,
                        EdgeType = BizTalkC4PersistenceService.FilterConnectorEdgeType,
                        Label = BizTalkC4PersistenceService.FilterConnectorLabel
                    });
                }
            }
        }

        /// <summary>
        /// Resolves ids to nodes in a stable order: duplicate ids collapse ignoring case, and
        /// unknown ids are dropped. Nodes are kept only if their type is one of nodeTypes, or all
        /// are kept when no types are given. Results are sorted by label, then by id. A null ids
        /// sequence yields an empty list.
        /// </summary>
        public List<BizTalkTopologyNodeDto> Nodes(IEnumerable<string> ids, params string[] nodeTypes)
        {
            var types = new HashSet<string>(nodeTypes, StringComparer.OrdinalIgnoreCase);
            return (ids ?? Array.Empty<string>()).Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(id => this.NodeById.GetValueOrDefault(id))
                .OfType<BizTalkTopologyNodeDto>()
                .Where(node => types.Count == 0 || types.Contains(node.NodeType))
                .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
                .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Removes duplicates ignoring case, keeping the first spelling met, then sorts. For
        /// example, ["b", "A", "a"] gives ["A", "b"].
        /// </summary>
        public static List<string> Distinct(IEnumerable<string> values)
        {
            return (values ?? Array.Empty<string>()).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(value => value, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Unions the message types of all given maps. Maps without an entry contribute nothing.
        /// </summary>
        public List<string> MessageTypesOfMaps(IReadOnlyDictionary<string, List<string>> messageTypesByMap, IEnumerable<string> mapIds)
        {
            return Distinct(mapIds.SelectMany(mapId => messageTypesByMap.GetValueOrDefault(mapId) ?? new List<string>()));
        }

        /// <summary>
        /// Picks the message types that flow from a receive side to a subscriber, from the first
        /// non-empty source in this order: outputs of the receive port's maps, then the location's
        /// inbound types (only when a location is given), then inputs of the subscriber's send-port
        /// maps.
        /// </summary>
        public List<string> PublishedMessageTypes(string receivePortId, string? locationId, string subscriberId)
        {
            var portOutput = this.MessageTypesOfMaps(this.OutputMessageTypesByMap, this.MapsByReceivePort.GetValueOrDefault(receivePortId) ?? new List<string>());
            // When the port's maps give types, or no location is given, the location step is
            // skipped.
            if (portOutput.Count > 0 || locationId == null)
            {
                return portOutput.Count > 0 ? portOutput : this.MessageTypesOfMaps(this.InputMessageTypesByMap, this.MapsBySendPort.GetValueOrDefault(subscriberId) ?? new List<string>());
            }

            // For example, a port with no maps and a location with inbound type A returns [A]
            // without looking at the subscriber.
            var locationTypes = Distinct(this.InboundMessageTypesByLocation.GetValueOrDefault(locationId) ?? new List<string>());
            return locationTypes.Count > 0 ? locationTypes : this.MessageTypesOfMaps(this.InputMessageTypesByMap, this.MapsBySendPort.GetValueOrDefault(subscriberId) ?? new List<string>());
        }
    }
}
