/*
 * Builds the first nodes and connectors of a drafted next-level diagram, in one of two ways.
 * SeedPlaceholderDraftAsync handles a focal node or boundary: it inserts one entry node and
 * projects the far end of every source connector that crosses the focus. SeedComponentDraftAsync
 * handles one subject entity: it creates a node for each contract end point of the subject and
 * projects the neighbours joined to the focus node. Nodes are inserted through _nodeRepository at
 * once, because connectors need their ids. Connectors are only built in memory and returned, with
 * duplicates suppressed by AddNextLayerFlow, JoinsNodes and AddSenderMessageTypeFlows.
 */
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebAPICore.ApiControllers.Dtos;

namespace Gallerel.WebApiCore.ApiControllers;

public partial class C4DiagramsController : ControllerBase
{
    /// <summary>
    /// Seeds the reserved placeholder entry node, plus projected nodes and connectors for every source-diagram connector that crosses the focal boundary.
    /// </summary>
    private async Task<(List<C4DiagramNodeModel> Nodes, List<C4DiagramConnectorModel> Connectors)> SeedPlaceholderDraftAsync(C4DiagramModel sourceDiagram, C4GenerateNextLayerApplyRequestDto request, C4DiagramType targetDiagramType, int createdDiagramId, int subjectBoundaryId, string scopeEntityLabel, C4EntityReference subjectBoundaryBinding, Guid correlationId)
    {
        // The entry node takes NodeOrder 0, which is why projected nodes start counting at 1.
        var placeholder = await InsertNextLayerPlaceholderAsync(createdDiagramId, subjectBoundaryId, targetDiagramType, scopeEntityLabel, 0, correlationId);
        var seedNodes = new List<C4DiagramNodeModel> { placeholder };
        var seedConnectors = new List<C4DiagramConnectorModel>();
        var nodeOrder = 1;
        // This map, keyed by repository binding, is passed to every EnsureProjectedSeedNodeAsync
        // call, so all loop iterations share it.
        var seededByRepository = new Dictionary<(C4NodeEntityType EntityType, int EntityId), C4DiagramNodeModel>();
        // Holds NextLayerFlowKey values of connectors already added; AddNextLayerFlow uses it to
        // reject repeats with ordinal string comparison.
        var createdConnectorKeys = new HashSet<string>(StringComparer.Ordinal);
        // ToDictionary throws if the source diagram holds two nodes with the same id.
        var nodeById = sourceDiagram.Nodes.ToDictionary(node => node.C4DiagramNodeId);
        // SourceNodeId wins when set, giving a set of at most that one node, which is empty if the
        // id is not in the diagram. Otherwise every node in SourceBoundaryId is focal.
        var focalNodeIds = request.SourceNodeId.HasValue
            ? sourceDiagram.Nodes
                .Where(node => node.C4DiagramNodeId == request.SourceNodeId.Value)
                .Select(node => node.C4DiagramNodeId)
                .ToHashSet()
            : sourceDiagram.Nodes
                .Where(node => node.C4DiagramBoundaryId == request.SourceBoundaryId)
                .Select(node => node.C4DiagramNodeId)
                .ToHashSet();

        foreach (var sourceConnector in sourceDiagram.Connectors)
        {
            var sourceInside = focalNodeIds.Contains(sourceConnector.SourceC4DiagramNodeId);
            // Keeps only connectors with exactly one end inside the focus. For focal set {3}, the
            // connector 3→7 passes (true vs false), while 3→3 or 7→8 are skipped because both
            // sides match.
            if (sourceInside == focalNodeIds.Contains(sourceConnector.TargetC4DiagramNodeId)) continue;
            // Connectors that name a node absent from the source diagram are ignored.
            if (!nodeById.TryGetValue(sourceConnector.SourceC4DiagramNodeId, out var sourceNode)) continue;
            if (!nodeById.TryGetValue(sourceConnector.TargetC4DiagramNodeId, out var targetNode)) continue;

            // The outside end is projected. The order counter is passed as a lambda, so nodeOrder
            // advances only when the callee invokes it.
            var projectedEndNode = await EnsureProjectedSeedNodeAsync(false, sourceInside ? targetNode : sourceNode, createdDiagramId, subjectBoundaryId, targetDiagramType, placeholder, seededByRepository, seedNodes, () => nodeOrder++, correlationId);
            // A null result, or one that is the entry node itself, would give no usable arrow, so
            // it is skipped.
            if (projectedEndNode == null || projectedEndNode.C4DiagramNodeId == placeholder.C4DiagramNodeId) continue;

            // The inside end is replaced by the entry node and direction is kept. For example,
            // focal 3 → outside 7 becomes entry node → projected 7, and 7 → 3 becomes projected 7
            // → entry node.
            AddNextLayerFlow(
                seedConnectors,
                createdConnectorKeys,
                createdDiagramId,
                sourceInside ? placeholder.C4DiagramNodeId : projectedEndNode.C4DiagramNodeId,
                sourceInside ? projectedEndNode.C4DiagramNodeId : placeholder.C4DiagramNodeId,
                sourceConnector);
        }

        // One batched lookup across every seeded endpoint -- N+1-safe; flows whose ends no contract covers get no arrow.
        var contracts = await LoadNextLayerMatcherAsync(seedNodes.Select(node => NextLayerEnd(node, placeholder, subjectBoundaryBinding)));

        // Every joined pair of nodes also gets the contract message types its connectors don't carry yet.
        AddSenderMessageTypeFlows(seedConnectors, seedNodes, node => NextLayerEnd(node, placeholder, subjectBoundaryBinding), contracts);

        // Nodes returned here already exist in the repository; the connectors exist only in these
        // lists.
        return (seedNodes, seedConnectors);
    }

    /// <summary>
    /// Seeds a component-level draft focused on one subject entity: one node per contract end point of the
    /// subject, projected nodes for the neighbours the source diagram joins it to, and the connectors between them.
    /// </summary>
    private async Task<(List<C4DiagramNodeModel> Nodes, List<C4DiagramConnectorModel> Connectors)> SeedComponentDraftAsync(C4DiagramModel sourceDiagram, C4DiagramNodeModel focusNode, C4EntityReference subject, int createdDiagramId, int subjectBoundaryId, string? subjectLabel, Guid correlationId)
    {
        var nodeById = sourceDiagram.Nodes.ToDictionary(node => node.C4DiagramNodeId);
        // Takes every connector touching the focus node in either direction, in source order; that
        // order later decides each neighbour's direction.
        var adjacentConnectors = sourceDiagram.Connectors
            .Where(connector => connector.SourceC4DiagramNodeId == focusNode.C4DiagramNodeId || connector.TargetC4DiagramNodeId == focusNode.C4DiagramNodeId)
            .ToList();
        // Batches one contract lookup for the subject and each neighbour's binding. Missing or
        // unbound neighbours yield null and are dropped inside LoadNextLayerMatcherAsync.
        var contracts = await LoadNextLayerMatcherAsync(adjacentConnectors
            .Select(connector => connector.SourceC4DiagramNodeId == focusNode.C4DiagramNodeId ? connector.TargetC4DiagramNodeId : connector.SourceC4DiagramNodeId)
            .Select(nodeId => nodeById.TryGetValue(nodeId, out var node) ? BoundEnd(node) : null)
            .Append(subject));

        var seedNodes = new List<C4DiagramNodeModel>();
        var seedConnectors = new List<C4DiagramConnectorModel>();
        var createdConnectorKeys = new HashSet<string>(StringComparer.Ordinal);
        // Starts at 0 because no entry node is inserted first on this path.
        var nodeOrder = 0;

        var nodeByEndPointId = new Dictionary<int, C4DiagramNodeModel>();
        // Each end point node is inserted right away to obtain its id, with an alias such as
        // "ep_42" for end point 42.
        foreach (var endPoint in contracts.EndPointsOf(subject))
        {
            var endPointNode = new C4DiagramNodeModel
            {
                C4DiagramId = createdDiagramId,
                C4DiagramBoundaryId = subjectBoundaryId,
                Alias = $"ep_{endPoint.EndPointId}",
                DisplayName = endPoint.Name,
                C4ElementKind = C4ElementKind.EndPoint,
                RepositoryEntityType = C4NodeEntityType.EndPoint,
                RepositoryEntityId = endPoint.EndPointId,
                LifecycleState = 2,
                NodeOrder = nodeOrder++,
            };
            endPointNode.C4DiagramNodeId = await _nodeRepository.InsertAsync(endPointNode, correlationId);
            // Lets contract results, which speak in end point ids, be mapped to the created nodes.
            nodeByEndPointId[endPoint.EndPointId] = endPointNode;
            seedNodes.Add(endPointNode);
        }

        // Stays null until EnsureSubjectPlaceholderAsync first needs it; the local function
        // captures and assigns it.
        C4DiagramNodeModel? placeholder = null;

        // The subject's placeholder, inserted once and only when something needs it.
        async Task<C4DiagramNodeModel> EnsureSubjectPlaceholderAsync()
        {
            // Later calls return the same node, so at most one entry node is ever inserted.
            if (placeholder == null)
            {
                // Takes the next order at the moment of first need, so the entry node sorts after
                // nodes already created; a null label becomes empty.
                placeholder = await InsertNextLayerPlaceholderAsync(createdDiagramId, subjectBoundaryId, C4DiagramType.Component, subjectLabel ?? string.Empty, nodeOrder++, correlationId);
                seedNodes.Add(placeholder);
            }

            return placeholder;
        }

        // An unsaved node carrying only the subject's binding. It is passed where the other path
        // passes the entry node, and a neighbour resolving to this same instance is skipped, so
        // the subject never links to itself.
        var subjectStandIn = new C4DiagramNodeModel
        {
            RepositoryEntityType = subject.EntityType,
            RepositoryEntityId = subject.EntityId,
        };
        var seededByRepository = new Dictionary<(C4NodeEntityType EntityType, int EntityId), C4DiagramNodeModel>();

        // Each distinct neighbour keeps the direction of the first source-diagram arrow joining it to the focus node.
        var subjectSendsByNeighbour = new Dictionary<int, bool>();
        foreach (var sourceConnector in adjacentConnectors)
        {
            // Direction is read from the subject's side: true when the focus node is the
            // connector's source.
            var subjectSends = sourceConnector.SourceC4DiagramNodeId == focusNode.C4DiagramNodeId;
            var neighbourNodeId = subjectSends ? sourceConnector.TargetC4DiagramNodeId : sourceConnector.SourceC4DiagramNodeId;
            if (!nodeById.TryGetValue(neighbourNodeId, out var neighbourNode)) continue;

            // The projection is requested for C4DiagramType.Application, not Component.
            var projectedNeighbour = await EnsureProjectedSeedNodeAsync(false, neighbourNode, createdDiagramId, subjectBoundaryId, C4DiagramType.Application, subjectStandIn, seededByRepository, seedNodes, () => nodeOrder++, correlationId);
            if (projectedNeighbour == null || projectedNeighbour == subjectStandIn) continue;

            // TryAdd keeps the direction of the first connector to each neighbour; later
            // connectors in the opposite direction do not change it.
            subjectSendsByNeighbour.TryAdd(projectedNeighbour.C4DiagramNodeId, subjectSends);

            // The subject's end points that carry this message type in this direction -- every one of them, not just one.
            var bindIds = sourceConnector.MessageTypeId is int messageTypeId
                ? [.. contracts.FlowEndPoints(subject, messageTypeId, subjectSends)
                    .Where(nodeByEndPointId.ContainsKey)
                    .Select(endPointId => nodeByEndPointId[endPointId])]
                : new List<C4DiagramNodeModel>();
            // A connector without a message type, or with no matching created end point, falls
            // back to the entry node. For example, MessageTypeId null gives an empty list, so the
            // entry node is added.
            if (bindIds.Count == 0)
            {
                bindIds.Add(await EnsureSubjectPlaceholderAsync());
            }

            // One copy goes to each bound node. AddNextLayerFlow drops any copy whose key is
            // already taken.
            foreach (var node in bindIds)
            {
                AddNextLayerFlow(seedConnectors, createdConnectorKeys, createdDiagramId,
                    subjectSends ? node.C4DiagramNodeId : projectedNeighbour.C4DiagramNodeId,
                    subjectSends ? projectedNeighbour.C4DiagramNodeId : node.C4DiagramNodeId,
                    sourceConnector);
            }
        }

        // Add the contract flows between each neighbour and the subject's end points that no connector drew yet.
        foreach (var (neighbourNodeId, subjectSends) in subjectSendsByNeighbour)
        {
            // Neighbours with no repository binding cannot be matched against contracts, so they
            // are skipped.
            var neighbourEnd = BoundEnd(seedNodes.First(node => node.C4DiagramNodeId == neighbourNodeId));
            if (neighbourEnd == null) continue;

            // Only flows in the stored direction of the neighbour are asked for.
            foreach (var flow in contracts.ComponentFlows(subject, neighbourEnd, subjectSends: subjectSends))
            {
                // Maps the contract's end point id to the node created for it above.
                var endPointNodeId = nodeByEndPointId[flow.EndPointId].C4DiagramNodeId;
                // Skip a flow already drawn between the same pair of nodes for this message type.
                if (seedConnectors.Any(connector => connector.MessageTypeId == flow.MessageTypeId && JoinsNodes(connector, neighbourNodeId, endPointNodeId))) continue;

                // These connectors carry only ends and message type, with no label, protocol or
                // style copied from a source connector.
                seedConnectors.Add(new C4DiagramConnectorModel
                {
                    C4DiagramId = createdDiagramId,
                    SourceC4DiagramNodeId = subjectSends ? endPointNodeId : neighbourNodeId,
                    TargetC4DiagramNodeId = subjectSends ? neighbourNodeId : endPointNodeId,
                    MessageTypeId = flow.MessageTypeId,
                });
            }
        }

        // A subject without end points still gets its placeholder, so the draft is never empty.
        if (nodeByEndPointId.Count == 0)
            await EnsureSubjectPlaceholderAsync();

        // As on the other path, nodes are persisted and connectors are returned unsaved.
        return (seedNodes, seedConnectors);
    }

    /// <summary>
    /// Inserts the deliberately recognizable Next Layer entry node shown on each draft.
    /// </summary>
    private async Task<C4DiagramNodeModel> InsertNextLayerPlaceholderAsync(int createdDiagramId, int subjectBoundaryId, C4DiagramType targetDiagramType, string label, int nodeOrder, Guid correlationId)
    {
        // A Component target gets a System-kind node, any other target an EndPoint-kind node.
        // RepositoryEntityType None and a null id keep it unbound, so BoundEnd returns null for it
        // and NextLayerEnd substitutes the boundary binding.
        var placeholder = new C4DiagramNodeModel
        {
            C4DiagramId = createdDiagramId,
            C4DiagramBoundaryId = subjectBoundaryId,
            Alias = SanitizeToken(label),
            DisplayName = label,
            C4ElementKind = targetDiagramType == C4DiagramType.Component ? C4ElementKind.System : C4ElementKind.EndPoint,
            RepositoryEntityType = C4NodeEntityType.None,
            RepositoryEntityId = null,
            Description = $"Placeholder entry for this {targetDiagramType} diagram.",
            LifecycleState = 2,
            NodeOrder = nodeOrder,
        };

        // The id comes from the insert and is written back onto the model before it is returned.
        placeholder.C4DiagramNodeId = await _nodeRepository.InsertAsync(placeholder, correlationId);
        return placeholder;
    }

    /// <summary>
    /// Adds a copy of a source-diagram connector between two created nodes, unless it would join a node to itself or the same flow was already added.
    /// </summary>
    private static void AddNextLayerFlow(List<C4DiagramConnectorModel> seedConnectors, HashSet<string> createdConnectorKeys, int createdDiagramId, int createdSourceNodeId, int createdTargetNodeId, C4DiagramConnectorModel sourceConnector)
    {
        // The self-loop test runs first, so through short-circuiting a rejected self-loop never
        // reserves a key. HashSet.Add returns false on a repeated key, which drops the duplicate.
        if (createdSourceNodeId == createdTargetNodeId || !createdConnectorKeys.Add(NextLayerFlowKey(createdSourceNodeId, createdTargetNodeId, sourceConnector))) return;

        // Copies the source connector's label, protocol, direction, styling, message type and
        // order onto the new ends.
        seedConnectors.Add(new C4DiagramConnectorModel
        {
            C4DiagramId = createdDiagramId,
            SourceC4DiagramNodeId = createdSourceNodeId,
            TargetC4DiagramNodeId = createdTargetNodeId,
            Label = sourceConnector.Label,
            Protocol = sourceConnector.Protocol,
            Direction = sourceConnector.Direction,
            IsBidirectional = sourceConnector.IsBidirectional,
            IsDashed = sourceConnector.IsDashed,
            MessageTypeId = sourceConnector.MessageTypeId,
            RelOrder = sourceConnector.RelOrder,
        });
    }

    /// <summary>
    /// For each pair of already-joined nodes, adds one connector per message type the contracts carry between their ends that no connector of the pair carries yet, copying the pair's first connector.
    /// </summary>
    internal static void AddSenderMessageTypeFlows(List<C4DiagramConnectorModel> seedConnectors, IReadOnlyList<C4DiagramNodeModel> seedNodes, Func<C4DiagramNodeModel, C4EntityReference?> endOf, C4TransportContractMatcher contracts)
    {
        var nodeById = seedNodes.ToDictionary(node => node.C4DiagramNodeId);

        // Message types already carried per pair of nodes, so a flow already drawn is never repeated -- one link per pair and message type.
        var connectorsByPair = seedConnectors
            .GroupBy(connector => (Math.Min(connector.SourceC4DiagramNodeId, connector.TargetC4DiagramNodeId), Math.Max(connector.SourceC4DiagramNodeId, connector.TargetC4DiagramNodeId)))
            .Select(group => (Connector: group.First(), Carried: group.Where(connector => connector.MessageTypeId.HasValue).Select(connector => connector.MessageTypeId!.Value).ToHashSet()))
            .ToList();

        // Pairs are keyed by (min, max), so 5→9 and 9→5 share the key (5, 9), and connectors with
        // a null message type add nothing to Carried. The earlier ToList snapshots the groups,
        // because the loop appends to seedConnectors and lazy enumeration of a changed list would
        // throw.
        foreach (var (connector, carried) in connectorsByPair)
        {
            // Pairs whose representative connector names a node outside seedNodes are skipped.
            if (!nodeById.TryGetValue(connector.SourceC4DiagramNodeId, out var source) || !nodeById.TryGetValue(connector.TargetC4DiagramNodeId, out var target)) continue;

            // Only message types not yet carried are added. For example, a pair carrying {4} with
            // contract types {4, 6} gains one connector for type 6.
            foreach (var messageTypeId in contracts.FlowMessageTypes(endOf(source), endOf(target)).Where(id => !carried.Contains(id)))
            {
                // The new connector copies the first connector's ends, direction and styling but
                // not its label or RelOrder.
                seedConnectors.Add(new C4DiagramConnectorModel
                {
                    C4DiagramId = connector.C4DiagramId,
                    SourceC4DiagramNodeId = connector.SourceC4DiagramNodeId,
                    TargetC4DiagramNodeId = connector.TargetC4DiagramNodeId,
                    Protocol = connector.Protocol,
                    Direction = connector.Direction,
                    IsBidirectional = connector.IsBidirectional,
                    IsDashed = connector.IsDashed,
                    MessageTypeId = messageTypeId,
                });
            }
        }
    }

    /// <summary>
    /// Resolves the contracts between the given ends in one batched lookup; without a transport contract
    /// manager, the empty matcher draws no arrows.
    /// </summary>
    private async Task<C4TransportContractMatcher> LoadNextLayerMatcherAsync(IEnumerable<C4EntityReference?> ends)
    {
        // With no manager configured, the empty matcher is returned and no contract arrows are
        // drawn.
        if (_transportContractManager == null) return C4TransportContractMatcher.Empty;

        // OfType drops the null ends before the single batched request.
        return await _transportContractManager.GetC4MatcherAsync(ends.OfType<C4EntityReference>());
    }

    /// <summary>
    /// The repository entity a C4 node is bound to, or null when it is unbound.
    /// </summary>
    private static C4EntityReference? BoundEnd(C4DiagramNodeModel node) => node.RepositoryEntityId is int entityId && node.RepositoryEntityType != C4NodeEntityType.None ? new C4EntityReference(node.RepositoryEntityType, entityId) : null;

    /// <summary>
    /// The end a Next Layer node presents for arrows: the placeholder stands for the subject boundary's binding, any other node for its own binding.
    /// </summary>
    private static C4EntityReference? NextLayerEnd(C4DiagramNodeModel node, C4DiagramNodeModel placeholder, C4EntityReference? subjectBoundaryBinding) => node.C4DiagramNodeId == placeholder.C4DiagramNodeId ? subjectBoundaryBinding : BoundEnd(node);

    /// <summary>
    /// Whether an already-drawn connector joins two given nodes -- in either direction it may be stored with.
    /// </summary>
    private static bool JoinsNodes(C4DiagramConnectorModel connector, int firstNodeId, int secondNodeId)
        => (connector.SourceC4DiagramNodeId == firstNodeId && connector.TargetC4DiagramNodeId == secondNodeId)
        || (connector.SourceC4DiagramNodeId == secondNodeId && connector.TargetC4DiagramNodeId == firstNodeId);
}
