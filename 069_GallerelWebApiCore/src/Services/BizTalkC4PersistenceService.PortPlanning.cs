/*
 * Plans the boundaries, nodes and flows of a component diagram around the element subject, which may
 * be a receive location or a send port. PlanReceiveLocation and PlanSendPort each add to the
 * builder's shared _boundaries, _nodes and _nodeIds, reading their lookups from index. The receive
 * walk runs address, pipeline, receive-port maps, subscribers, then loopbacks into the address.
 * The send walk runs senders, filter or maps, pipeline, address, then loopbacks out of it.
 * AddInside and AddNeighbour skip ids already in _nodeIds, so the first add of a node fixes its
 * role and boundary. Both walks call AddPipeline before looking up its Pipeline-role node in
 * _nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    private sealed partial class ServiceComponentPlanBuilder
    {
        /// <summary>
        /// Walks <c>address -> pipeline -> receive port maps -> subscribers</c> for a receive location, drawn
        /// inside the boundary of its receive port.
        /// </summary>
        public void PlanReceiveLocation()
        {
            // The port is found in two steps, port id by location and then node by id; a miss in
            // either leaves port null, and the location is drawn with no port boundary, no maps
            // and no subscribers.
            BizTalkTopologyNodeDto port = index.PortByLocation.GetValueOrDefault(subject.Id) is { } portId
                ? index.NodeById.GetValueOrDefault(portId)
                : null;

            string portBoundaryKey = null;
            if (port is not null)
            {
                // The port boundary must exist before AddSubjectBoundary runs so the subject
                // boundary can name it as parent through portBoundaryKey.
                _boundaries.Add(new ServiceComponentBoundary(
                    ServiceComponentReceivePortBoundaryKey,
                    "Receive Port - " + port.Label,
                    C4BoundaryType.SystemBoundary,
                    ReceivePortBoundaryTypeLabel));
                portBoundaryKey = ServiceComponentReceivePortBoundaryKey;

                // Other receive locations of the same port are drawn as neighbours inside the port
                // boundary; the subject itself is filtered out so it is not drawn twice.
                foreach (var location in index.Nodes(
                             index.LocationsByPort.GetValueOrDefault(port.Id), "ReceiveLocation")
                                 .Where(node => IsNotSubject(node)))
                {
                    AddNeighbour(location, ServiceComponentReceivePortBoundaryKey);
                }
            }

            // A null key, when there is no port, makes the subject boundary top-level.
            AddSubjectBoundary(portBoundaryKey);

            // Null when the subject has no address; flows then start at the pipeline instead.
            BizTalkTopologyNodeDto address = AddAddress(
                "End Point: the address the receive location reads from. Not the receive location itself.");

            var pipelineStages = AddPipeline(false);

            // Holds the id of the last drawn step so the next step flows from it; while it is null
            // no flow is drawn into the next node.
            string incoming = address?.Id;

            // A whole-pipeline node, if AddPipeline added one, takes precedence over drawing
            // individual stages.
            var port_pipeline = _nodes.FirstOrDefault(node => node.Role == ServiceComponentRole.Pipeline)?.Node;

            if (port_pipeline is not null)
            {
                if (incoming is not null)
                {
                    AddFlow(incoming, port_pipeline.Id, port_pipeline.Label,
                        BizTalkC4PersistenceService.BuildNodeTechnology(subject));
                }

                incoming = port_pipeline.Id;
            }
            else if (pipelineStages.Count > 0)
            {
                // Stages are chained in order. For example, an address and stages A, B, C give
                // address to A (stage 1, with the subject's technology), A to B (stage 2) and B to
                // C (stage 3), leaving incoming at C.
                for (var stageIndex = 0; stageIndex < pipelineStages.Count; stageIndex++)
                {
                    if (incoming is not null)
                    {
                        AddFlow(incoming, pipelineStages[stageIndex].Id, StageLabel(pipelineStages[stageIndex], false), stageIndex == 0
                            ? BizTalkC4PersistenceService.BuildNodeTechnology(subject)
                            : null, stage: stageIndex + 1);
                    }

                    incoming = pipelineStages[stageIndex].Id;
                }
            }

            // An empty list when there is no port keeps the later Count checks and loops uniform.
            var receivePortMaps = port is null
                ? new List<BizTalkTopologyNodeDto>()
                : index.Nodes(index.MapsByReceivePort.GetValueOrDefault(port.Id), "Map");
            foreach (var map in receivePortMaps)
            {
                // The description makes AddInside draw a copy of the map labelled as inbound for
                // this port.
                AddInside(map, C4ElementKind.Component, ServiceComponentRole.Map,
                    "Inbound map of receive port " + port.Label);

                if (incoming is not null)
                {
                    // Every map is fed from the same incoming node, so maps are parallel branches,
                    // not a chain; each flow carries that map's input message types.
                    AddFlowPerMessageType(incoming, map.Id, map.Label,
                        messageTypes: index.MessageTypesOfMaps(
                            index.InputMessageTypesByMap, [map.Id]));
                }
            }

            if (port is not null)
            {
                // Only subscriptions whose source is this port are used, with ids compared
                // case-insensitively.
                foreach (var subscription in index.Subscriptions.Where(
                             edge => string.Equals(edge.SourceId, port.Id, StringComparison.OrdinalIgnoreCase)))
                {
                    var subscriber = index.NodeById.GetValueOrDefault(subscription.TargetId);
                    // Subscribers that are missing from the index or are not a neighbour kind are
                    // skipped.
                    if (subscriber is null || !IsNeighbourKind(subscriber))
                    {
                        continue;
                    }

                    AddNeighbour(subscriber, null);

                    // A direct Orchestration Binding has no content subscription behind it; do not synthesize
                    // an empty-filter pair.
                    var directBinding = string.Equals(
                        subscription.EdgeType,
                        "orchestration-binding",
                        StringComparison.OrdinalIgnoreCase);

                    // With maps, every subscriber gets one flow per map carrying that map's output
                    // types; two maps and one subscriber give two flows.
                    if (receivePortMaps.Count > 0)
                    {
                        foreach (var map in receivePortMaps)
                        {
                            AddFlowPerMessageType(map.Id, subscriber.Id, subscription.Label,
                                subscription.Technology,
                                messageTypes: directBinding
                                    ? []
                                    : index.MessageTypesOfMaps(
                                        index.OutputMessageTypesByMap,
                                        [map.Id]),
                                dashed: IsDashed(subscription));
                        }
                    }
                    else if (incoming is not null)
                    {
                        // Without maps the subscriber is fed from the last step, carrying the
                        // types published by this port and location to that subscriber.
                        AddFlowPerMessageType(incoming, subscriber.Id, subscription.Label,
                            subscription.Technology,
                            messageTypes: directBinding
                                ? []
                                : index.PublishedMessageTypes(port.Id, subject.Id, subscriber.Id),
                            dashed: IsDashed(subscription));
                    }
                }
            }

            // Loopback edges that target the subject are drawn into the address, or into the first
            // stage when there is no address. An edge is skipped when neither exists, even if a
            // whole-pipeline node is present.
            foreach (var edge in index.Loopbacks.Where(
                         edge => string.Equals(edge.TargetId, subject.Id, StringComparison.OrdinalIgnoreCase)))
            {
                var loopback = index.NodeById.GetValueOrDefault(edge.SourceId);
                var target = address?.Id ?? pipelineStages.FirstOrDefault()?.Id;
                if (loopback is null || !IsNeighbourKind(loopback) || target is null)
                {
                    continue;
                }

                AddNeighbour(loopback, null);

                // The label falls back to "Loopback" when the edge has none.
                AddFlow(loopback.Id, target, edge.Label ?? "Loopback",
                    edge.Technology);
            }
        }

        /// <summary>
        /// Walks <c>sender -> [filter] -> maps -> pipeline -> transport endpoint</c> for a send port.
        /// </summary>
        public void PlanSendPort()
        {
            // A send port has no enclosing port boundary, so its boundary is top-level.
            AddSubjectBoundary(null);

            // The subject plus the groups containing it, so subscriptions made to a group also
            // feed this send port.
            var targets = new List<string> { subject.Id };
            targets.AddRange(index.GroupsBySendPort.GetValueOrDefault(subject.Id) ?? []);

            // Every subscription that targets the subject or one of its groups, compared
            // case-insensitively.
            var reject = index.Subscriptions.Where(
                    edge => targets.Contains(edge.TargetId, StringComparer.OrdinalIgnoreCase))
                .ToList();
            // The filter node is drawn when either the expression or the SubscriptionSummary
            // property is non-blank, and it shows the summary first.
            string filter = BizTalkC4PersistenceService.ResolveFilterExpression(subject);
            var subscriptionSummary = subject.Properties?.GetValueOrDefault("SubscriptionSummary");

            BizTalkTopologyNodeDto filterNode = null;
            if (!string.IsNullOrWhiteSpace(filter) || !string.IsNullOrWhiteSpace(subscriptionSummary))
            {
                // An orchestration-only filter has no XML expression; use BTS.ReceivePortName /
                // subscription summary instead of rendering a blank "Filter".
                filterNode = Synthetic("__filter", "Filter", "Filter", "Subscription",
                    BizTalkTopologyLabelHelper.FirstNonBlank(subscriptionSummary, filter));
                AddInside(filterNode, C4ElementKind.Component, ServiceComponentRole.Filter);
            }

            // The maps are added inside the subject before the pipeline and the address.
            var sendPortMaps = index.Nodes(index.MapsBySendPort.GetValueOrDefault(subject.Id), "Map");
            foreach (var map in sendPortMaps)
            {
                AddInside(map, C4ElementKind.Component, ServiceComponentRole.Map,
                    "Outbound map of send port " + subject.Label);
            }

            var pipelineStages = AddPipeline(true);
            var port_pipeline = _nodes.FirstOrDefault(node => node.Role == ServiceComponentRole.Pipeline)?.Node;

            BizTalkTopologyNodeDto transport = AddAddress(
                "End Point: the address the send port writes to. Not the send port itself.");
            // Senders flow into the filter when one exists. Otherwise, with maps, incoming is null
            // so senders feed each map directly; without maps they feed the first stage, the whole
            // pipeline or the address.
            var incoming = filterNode?.Id
                ?? (sendPortMaps.Count > 0 ? (string)null : pipelineStages.FirstOrDefault()?.Id
                    ?? port_pipeline?.Id ?? transport?.Id);
            // The entry ids every sender flows into; for example, no filter and maps M1 and M2
            // give [M1, M2].
            var transports = incoming is null ? sendPortMaps.Select(map => map.Id).ToList()
                : [incoming];
            // Gathers the types published to this port across all senders; it is used only when
            // there are no maps.
            var messageTypes = new List<string>();

            foreach (var edge in reject)
            {
                // Subscription edges whose source is not in the index are skipped.
                var source = index.NodeById.GetValueOrDefault(edge.SourceId);
                if (source is null)
                {
                    continue;
                }

                // A receive port is not drawn itself; its receive locations stand in for it.
                var receivePort = string.Equals(source.NodeType, "ReceivePort", StringComparison.OrdinalIgnoreCase);
                var orchestrationBinding = string.Equals(
                    edge.EdgeType,
                    "orchestration-binding",
                    StringComparison.OrdinalIgnoreCase);

                // A receive-port source is replaced by its receive locations. Any other source is
                // used only if it is a neighbour kind; otherwise the edge draws nothing.
                var neighbours = receivePort
                    ? index.Nodes(index.LocationsByPort.GetValueOrDefault(source.Id), "ReceiveLocation")
                    : IsNeighbourKind(source) ? [source] : [];

                // The subject is excluded, so a send port never links to itself.
                foreach (var neighbour in neighbours.Where(IsNotSubject))
                {
                    AddNeighbour(neighbour, null);

                    // Published types are looked up only for a receive port reached through a
                    // content subscription; orchestration bindings and other sources give an empty
                    // list.
                    var perPortTypes = orchestrationBinding || !receivePort
                        ? []
                        : index.PublishedMessageTypes(source.Id, neighbour.Id, subject.Id);
                    messageTypes.AddRange(perPortTypes);
                    foreach (var entry in transports)
                    {
                        // When the entry is a map and the edge is no orchestration binding, the
                        // flow carries the map's input types; otherwise it carries the per-port
                        // types.
                        bool mapFed = sendPortMaps.Any(map => string.Equals(map.Id, entry, StringComparison.OrdinalIgnoreCase));
                        AddFlowPerMessageType(neighbour.Id, entry, edge.Label, edge.Technology,
                            messageTypes: mapFed && !orchestrationBinding
                                ? index.MessageTypesOfMaps(index.InputMessageTypesByMap, [entry])
                                : perPortTypes,
                            dashed: IsDashed(edge));
                    }
                }
            }

            // Removes the repeats that arise when several locations publish the same type.
            messageTypes = ServiceComponentTopologyIndex.Distinct(messageTypes);

            foreach (var map in sendPortMaps)
            {
                // Filter-to-map flows carry each map's input types. Without a filter, the senders
                // were already linked to the maps above.
                if (filterNode is not null)
                {
                    AddFlowPerMessageType(filterNode.Id, map.Id, map.Label,
                        messageTypes: index.MessageTypesOfMaps(index.InputMessageTypesByMap, [map.Id]));
                }
            }

            // With maps, the union of all map output types; otherwise the types collected from the
            // senders.
            var outputs = sendPortMaps.Count > 0
                ? index.MessageTypesOfMaps(index.OutputMessageTypesByMap, sendPortMaps.Select(map => map.Id))
                : messageTypes;

            // The nodes that hand messages to the pipeline: the maps, else the filter, else none.
            // With none, senders were already linked straight to the pipeline or address.
            var transportEntries = sendPortMaps.Count > 0
                ? sendPortMaps.Select(map => map.Id).ToList()
                : (filterNode is not null ? [filterNode.Id] : []);

            // The first stage wins over a whole-pipeline node, the same precedence used for
            // incoming.
            var transformEntry = pipelineStages.FirstOrDefault()?.Id ?? port_pipeline?.Id;
            if (transformEntry is not null)
            {
                foreach (var entry in transportEntries)
                {
                    var entryOutputs = sendPortMaps.Count > 0 ? index.MessageTypesOfMaps(index.OutputMessageTypesByMap, [entry])
                                     : outputs;

                    // Each entry flows into the pipeline with its own map's output types when maps
                    // exist; the stage number 1 is set only when stages are drawn.
                    AddFlowPerMessageType(entry, transformEntry, PipelineName(true) ?? "Send", messageTypes: entryOutputs,
                        stage: pipelineStages.Count > 0 ? 1 : null);
                }

                // Starts at the second stage because the entry flows above already reach stage 1;
                // the numbers then run 2, 3 and so on.
                for (var stageIndex = 1; stageIndex < pipelineStages.Count; stageIndex++)
                {
                    AddFlow(pipelineStages[stageIndex - 1].Id, pipelineStages[stageIndex].Id,
                        StageLabel(pipelineStages[stageIndex], true), stage: stageIndex + 1);
                }
            }

            // The last stage, or the whole pipeline, is where the final hop to the address starts.
            var lastStage = pipelineStages.LastOrDefault()?.Id ?? port_pipeline?.Id;
            if (transport is not null)
            {
                if (lastStage is not null)
                {
                    // Message types go on this hop only when there are no individual stages; with
                    // stages it gets an empty list.
                    AddFlowPerMessageType(lastStage, transport.Id, subject.Label, BizTalkC4PersistenceService.BuildNodeTechnology(subject),
                        messageTypes: pipelineStages.Count > 0
                            ? []
                            : outputs);
                }
                else
                {
                    // With no pipeline at all, each entry links straight to the address.
                    foreach (var entry in transportEntries)
                    {
                        var entryOutputs = sendPortMaps.Count > 0
                            ? index.MessageTypesOfMaps(index.OutputMessageTypesByMap, [entry]) : outputs;
                        AddFlowPerMessageType(entry, transport.Id, subject.Label, BizTalkC4PersistenceService.BuildNodeTechnology(subject),
                            messageTypes: pipelineStages.Count > 0 ? [] : entryOutputs);
                    }
                }
            }

            // Loopbacks from the subject are drawn out of the address, or out of the last stage or
            // whole pipeline when there is no address.
            foreach (var edge in index.Loopbacks.Where(
                         edge => string.Equals(edge.SourceId, subject.Id, StringComparison.OrdinalIgnoreCase)))
            {
                var loopback = index.NodeById.GetValueOrDefault(edge.TargetId);
                var source = transport?.Id ?? lastStage;
                if (loopback is null || !IsNeighbourKind(loopback) || source is null)
                {
                    continue;
                }

                AddNeighbour(loopback, null);

                AddFlow(source, loopback.Id, edge.Label ?? "Loopback", edge.Technology);
            }
        }

        /// <summary>
        /// Ids are compared case-insensitively, matching the other id lookups.
        /// </summary>
        private bool IsNotSubject(BizTalkTopologyNodeDto node) =>
            !string.Equals(node.Id, subject.Id, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Only these four node types are drawn as neighbours; the type names are matched exactly
        /// as written.
        /// </summary>
        private static bool IsNeighbourKind(BizTalkTopologyNodeDto node) =>
            node.NodeType is "ReceiveLocation" or "SendPort" or "SendPortGroup" or "Orchestration";

        /// <summary>Boundary around the diagram's own component.</summary>
        private void AddSubjectBoundary(string parentKey) =>
            _boundaries.Add(new ServiceComponentBoundary(
                ServiceComponentSubjectBoundaryKey,
                subject.Label,
                C4BoundaryType.Boundary,
                ParentKey: parentKey,
                IsSubject: true));

        /// <summary>
        /// Returns without adding when the node is the subject or its id is already in _nodeIds.
        /// HashSet.Add returns false for a repeat, so the first caller fixes the node's boundary.
        /// </summary>
        private void AddNeighbour(BizTalkTopologyNodeDto node, string boundaryKey)
        {
            if (!IsNotSubject(node) || !_nodeIds.Add(node.Id))
            {
                return;
            }

            // Send port groups get the Context3 kind, and every other neighbour gets Context.
            var kind = string.Equals(node.NodeType, "SendPortGroup", StringComparison.OrdinalIgnoreCase)
                ? C4ElementKind.Context3
                : C4ElementKind.Context;
            _nodes.Add(new ServiceComponentNode(
                node,
                kind,
                ServiceComponentRole.Neighbour,
                boundaryKey));
        }

        /// <summary>Inside the subject boundary: materialized BizTalk-side work, one per node.</summary>
        private void AddInside(
            BizTalkTopologyNodeDto node,
            C4ElementKind kind,
            ServiceComponentRole role,
            string description = null)
        {
            // A repeated id is ignored, so a map reached twice keeps its first role and
            // description.
            if (!_nodeIds.Add(node.Id))
            {
                return;
            }

            // What a map is in this diagram is not a property of the map - the same map is inbound on one
            // port and outbound on another.
            var inner = description is not null && role == ServiceComponentRole.Map
                ? new BizTalkTopologyNodeDto
                {
                    Id = node.Id,
                    NodeType = node.NodeType,
                    Label = node.Label,
                    Technology = node.Technology ?? "BizTalk map",
                    Description = description,
                    Properties = node.Properties
                }
                : node;
            // A map with a description is drawn as a new node, so the shared topology node is left
            // unchanged; its technology falls back to "BizTalk map".
            _nodes.Add(new ServiceComponentNode(
                inner,
                kind,
                role,
                ServiceComponentSubjectBoundaryKey));
        }

        /// <summary>
        /// The transport endpoint configured on the subject, masked and shown inside its boundary. Null when
        /// there is no address.
        /// </summary>
        private BizTalkTopologyNodeDto AddAddress(string description)
        {
            // Only the display form of the end-point identity is used; a blank one means no
            // address node is drawn.
            var (_, displayAddress) = ResolveEndPointIdentity(subject);
            if (string.IsNullOrWhiteSpace(displayAddress))
            {
                return null;
            }

            // The trimmed address is masked before it becomes the node label, and the node's id is
            // built from the "__address" key.
            var masked = SensitiveValueScanner.Default.MaskAddress(displayAddress.Trim(), out _);
            var address = Synthetic("__address", "EndPointAddress", masked,
                BizTalkC4PersistenceService.BuildNodeTechnology(subject), description);
            AddInside(address, C4ElementKind.Component, ServiceComponentRole.Address);
            return address;
        }
    }
}
