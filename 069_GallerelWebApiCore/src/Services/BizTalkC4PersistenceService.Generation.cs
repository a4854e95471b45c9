/*
 * Turns one or more captured integration-server topology graphs into a stored C4 diagram set,
 * either creating a new set or adding diagrams to an existing one. Both public paths follow the
 * same order: normalise the topologies, build provenance, call ResetGenerationCaches, write the
 * diagrams, then sync transport contracts and upsert landscape details, all under one correlation
 * id. The instance-level lookup fields are shared by those steps within a run, which is why the
 * reset comes before any write. Static helpers at the end compute starting coordinates for nodes
 * and collapse topology edges into context-diagram connectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services
{
    /// <summary>
    /// Persists BizTalk-derived C4 diagram sets.
    /// </summary>
    public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
    {
        /// <summary>
        /// Created once per service instance from a sequential GUID. Every persistence call in a
        /// run receives this value, so all rows written by one generation share one correlation id.
        /// </summary>
        private Guid _generationCorrelationId = SequentialGuid.NewSequentialGuid();
        /// <summary>
        /// Lookup caches used during a single generation run. The string-keyed dictionaries on this
        /// line and the next few use the default comparer, so their keys are case-sensitive. The
        /// diagram-name, external-party and application-name collections further down use
        /// OrdinalIgnoreCase instead.
        /// </summary>
        private readonly Dictionary<int, string> _groupNameByMonitorAgentId = new Dictionary<int, string>();
        private readonly Dictionary<string, int?> _serviceIdByTopologyNodeKey = new Dictionary<string, int?>();
        /// <summary>
        /// Keyed by a (diagram node id, service id) pair, so one service bound to two diagram nodes
        /// produces two separate entries.
        /// </summary>
        private readonly Dictionary<(int DiagramNodeId, int ServiceId), int> _diagramNodeIdByServiceBinding = new Dictionary<(int DiagramNodeId, int ServiceId), int>();
        private readonly Dictionary<(int DiagramNodeId, C4NodeEntityType EntityType, int EntityId), int> _diagramNodeIdByEntityBinding = new Dictionary<(int DiagramNodeId, C4NodeEntityType EntityType, int EntityId), int>();
        /// <summary>
        /// Maps a topology node id within a given diagram to a generation key. The set on the next
        /// line records which keys each diagram already holds, and a duplicate (diagram, key) pair
        /// is stored only once.
        /// </summary>
        private readonly Dictionary<(int DiagramId, string TopologyNodeId), string> _nodeGenerationKeyByDiagramTopologyId = new Dictionary<(int DiagramId, string TopologyNodeId), string>();
        private readonly HashSet<(int DiagramId, string GenerationKey)> _nodeGenerationKeysInDiagram = new HashSet<(int DiagramId, string GenerationKey)>();
        /// <summary>
        /// Case-insensitive, so names that differ only in letter case count as the same reserved
        /// name.
        /// </summary>
        private readonly HashSet<string> _reservedDiagramNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, int> _subjectBoundaryIdByDiagramId = new Dictionary<int, int>();
        private readonly Dictionary<int, C4EntityReference> _subjectBoundaryBindingByDiagramId = new Dictionary<int, C4EntityReference>();
        private readonly Dictionary<string, int?> _externalPartyServiceIdByKey = new Dictionary<string, int?>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, int?> _systemIdByApplicationName = new Dictionary<string, int?>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<int> _generatedServiceIds = new HashSet<int>();
        /// <summary>
        /// A given (source, target, transport type) triple can be held only once, whatever order
        /// the contract sync reaches it in.
        /// </summary>
        private readonly HashSet<(int SourceId, int TargetId, int TransportTypeId)> _syncedTransportContractKeys = new HashSet<(int SourceId, int TargetId, int TransportTypeId)>();
        /// <summary>
        /// Outer key is a source id. The inner dictionary uses the default comparer, so its string
        /// keys are case-sensitive.
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, EndPoint>> _endPointsBySourceId = new Dictionary<int, Dictionary<string, EndPoint>>();
        /// <summary>
        /// The first eight dependencies are required and throw ArgumentNullException when missing.
        /// The managers and repositories after them default to null and are stored unchanged, so
        /// any code that uses them has to tolerate null.
        /// </summary>
        public BizTalkC4PersistenceService(
            IC4DiagramService diagramService,
            C4DiagramSetRepository setRepository,
            C4DiagramNodeRepository nodeRepository,
            C4DiagramBoundaryRepository boundaryRepository,
            TagManager tagManager,
            CustomMetaDataManager customMetaDataManager,
            ILogger<BizTalkC4PersistenceService> logger,
            IC4DiagramSetSecurityService c4DiagramSetSecurityService,
            ServiceManager serviceManager = null,
            C4ComponentTypeRepository componentTypeRepository = null,
            ResourceManager resourceManager = null,
            SystemManager systemManager = null,
            IntegrationManager integrationManager = null,
            MessageTypeManager messageTypeManager = null,
            EndPointManager endPointManager = null,
            TransportContractManager transportContractManager = null,
            IC4LayoutService layoutService = null)
        {
            _diagramService = diagramService ?? throw new ArgumentNullException(nameof(diagramService));
            _setRepository = setRepository ?? throw new ArgumentNullException(nameof(setRepository));
            _nodeRepository = nodeRepository ?? throw new ArgumentNullException(nameof(nodeRepository));
            _boundaryRepository = boundaryRepository ?? throw new ArgumentNullException(nameof(boundaryRepository));
            _tagManager = tagManager ?? throw new ArgumentNullException(nameof(tagManager));
            _customMetaDataManager = customMetaDataManager ?? throw new ArgumentNullException(nameof(customMetaDataManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _c4DiagramSetSecurityService = c4DiagramSetSecurityService ?? throw new ArgumentNullException(nameof(c4DiagramSetSecurityService));
            _serviceManager = serviceManager;
            _componentTypeRepository = componentTypeRepository;
            _resourceManager = resourceManager;
            _systemManager = systemManager;
            _integrationManager = integrationManager;
            _messageTypeManager = messageTypeManager;
            _endPointManager = endPointManager;
            _transportContractManager = transportContractManager;
            _layoutService = layoutService;
        }

        /// <summary>
        /// Only the new-set path uses this. Sets opened through AddToExistingSetAsync keep whatever
        /// roles they already have.
        /// </summary>
        private List<Role> ResolveDefaultRolesForNewSet()
        {
            return _c4DiagramSetSecurityService.GetDefaultRolesInViews();
        }
        /// <summary>
        /// Generates C4 diagrams into a new diagram set from the supplied BizTalk topology and diagram options.
        /// </summary>
        /// <param name="diagramSetName">Display name for the diagram set.</param>
        /// <param name="diagramTypes">Diagram types to generate (e.g., System Context, Container Diagram).</param>
        /// <param name="topologyGraph">BizTalk topology captured by the caller.</param>
        /// <param name="domainUser">Domain user to record as the modifier and creator of the diagram set.</param>
        public async Task<BizTalkC4GenerateResponse> GenerateAsync(
            string diagramSetName,
            List<C4DiagramType> diagramTypes,
            BizTalkTopologyGraphDto topologyGraph,
            string domainUser,
            BizTalkC4IntegrationOptions integrationOptions = null)
        {
            // Wraps the single graph in a one-element array and reuses its ApplicationName as the
            // context diagram name. A null topologyGraph throws NullReferenceException while this
            // argument list is evaluated, before the overload below runs.
            return await GenerateAsync(
                diagramSetName,
                diagramTypes,
                new[] { topologyGraph },
                topologyGraph.ApplicationName,
                domainUser,
                integrationOptions);
        }
        /// <summary>
        /// Generates C4 diagrams into a new diagram set from the supplied BizTalk topologies and diagram options.
        /// </summary>
        /// <param name="diagramSetName">Display name for the diagram set.</param>
        /// <param name="diagramTypes">Diagram types to generate (e.g., System Context, Container Diagram).</param>
        /// <param name="topologyGraphs">BizTalk topology graphs captured by the caller.</param>
        /// <param name="contextDiagramName">Optional diagram name for the generated System Context diagram.</param>
        /// <param name="domainUser">Domain user to record as the modifier and creator of the diagram set.</param>
        /// <param name="integrationOptions">Optional integration landscape options to attach to the new diagram set.</param>
        /// <returns>The new diagram set ID and redirect URL to the diagram set detail view.</returns>
        public async Task<BizTalkC4GenerateResponse> GenerateAsync(
            string diagramSetName,
            List<C4DiagramType> diagramTypes,
            IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
            string contextDiagramName,
            string domainUser,
            BizTalkC4IntegrationOptions integrationOptions = null)
        {
            // The normalised list, not the caller's list, drives the set description, the log
            // line, diagram generation, contract sync and the landscape upsert. Provenance is
            // built from that same list.
            var orderedTopologies = NormalizeTopologies(topologyGraphs);
            var provenance = BuildSnapshotProvenance(orderedTopologies);

            // Must come before the set insert and the diagram writes, because every later step
            // reads the instance-level lookups prepared for this run.
            ResetGenerationCaches();

            // Read after the reset, so the local copy holds whatever value the field has once the
            // reset has run.
            var correlationId = _generationCorrelationId;

            // Step 1: Create DiagramSet shell
            var set = new C4DiagramSetModel
            {
                Name = diagramSetName,
            Description = BuildDiagramSetDescription(orderedTopologies, provenance),
            DiagramMode = C4DiagramMode.BizTalk,
                Roles = ResolveDefaultRolesForNewSet()
            };

            // The set is inserted first because its generated C4DiagramSetId becomes the parent
            // key for every diagram written in the next step.
            var setModel = await _setRepository.InsertAsync(set, _generationCorrelationId);
            var setId = setModel.C4DiagramSetId;

            _logger.LogInformation(
                "Created C4 diagram set {SetId} '{SetName}' for BizTalk applications {Applications}",
                setId, diagramSetName, string.Join(", ", orderedTopologies.Select(topology => topology.ApplicationName)));

            // The three steps are awaited one after another in this fixed order. An exception in
            // any step propagates to the caller, and the steps after it do not run.
            var diagramsCreated = await GenerateDiagramsIntoSetAsync(setId, diagramTypes, orderedTopologies, contextDiagramName, domainUser, correlationId, provenance);

            await SyncTransportContractsAsync(orderedTopologies, correlationId);

            await UpsertIntegrationLandscapeAsync(integrationOptions, orderedTopologies, correlationId);

            // The redirect URL is built only from the new id, for example
            // "/Repository/C4DiagramSets/42" when setId is 42.
            return new BizTalkC4GenerateResponse
            {
                DiagramSetId = setId,
                RedirectUrl = $"/Repository/C4DiagramSets/{setId}",
                DiagramsCreated = diagramsCreated
            };
        }

        /// <summary>
        /// Adds BizTalk-derived diagrams to an existing C4 diagram set.
        /// </summary>
        /// <param name="existingSetId">Existing diagram set ID.</param>
        /// <param name="diagramTypes">Diagram types to generate.</param>
        /// <param name="topologyGraph">BizTalk topology captured by the caller.</param>
        /// <param name="domainUser">Domain user to record as the modifier of added diagrams.</param>
        public async Task<BizTalkC4GenerateResponse> AddToExistingSetAsync(
            int existingSetId,
            List<C4DiagramType> diagramTypes,
            BizTalkTopologyGraphDto topologyGraph,
            string domainUser,
            BizTalkC4IntegrationOptions integrationOptions = null)
        {
            // Same wrapping as the new-set overload: one-element array, with the application name
            // used as the context diagram name.
            return await AddToExistingSetAsync(
                existingSetId,
                diagramTypes,
                new[] { topologyGraph },
                topologyGraph.ApplicationName,
                domainUser,
                integrationOptions);
        }
        /// <summary>
        /// Adds BizTalk-derived diagrams to an existing C4 diagram set.
        /// </summary>
        /// <param name="existingSetId">Existing diagram set ID.</param>
        /// <param name="diagramTypes">Diagram types to generate.</param>
        /// <param name="topologyGraphs">BizTalk topology graphs captured by the caller.</param>
        /// <param name="contextDiagramName">Optional diagram name for the generated System Context diagram.</param>
        /// <param name="domainUser">Domain user to record as the modifier of added diagrams.</param>
        /// <param name="integrationOptions">Optional integration landscape options to attach to the diagram set.</param>
        /// <returns>The existing diagram set ID and redirect URL to the diagram set detail view.</returns>
        public async Task<BizTalkC4GenerateResponse> AddToExistingSetAsync(
            int existingSetId,
            List<C4DiagramType> diagramTypes,
            IReadOnlyList<BizTalkTopologyGraphDto> topologyGraphs,
            string contextDiagramName,
            string domainUser,
            BizTalkC4IntegrationOptions integrationOptions = null)
        {
            // Runs before normalisation and the cache reset, so a missing set throws
            // KeyNotFoundException before anything in this instance changes or anything is
            // written.
            var set = await _setRepository.GetByIdAsync(existingSetId);
            if (set == null)
            {
                throw new KeyNotFoundException($"C4 diagram set {existingSetId} was not found.");
            }

            var orderedTopologies = NormalizeTopologies(topologyGraphs);
            var provenance = BuildSnapshotProvenance(orderedTopologies);

            ResetGenerationCaches();

            var correlationId = _generationCorrelationId;

            _logger.LogInformation(
                "Adding BizTalk diagrams to existing set {SetId} for BizTalk selection {Applications}",
                existingSetId, string.Join(", ", orderedTopologies.Select(topology => topology.ApplicationName)));

            // Diagrams are added under existingSetId. The set's name, description and roles are
            // left as they were.
            var diagramsCreated = await GenerateDiagramsIntoSetAsync(existingSetId, diagramTypes, orderedTopologies, contextDiagramName, domainUser, correlationId, provenance);

            await SyncTransportContractsAsync(orderedTopologies, correlationId);

            await UpsertIntegrationLandscapeAsync(integrationOptions, orderedTopologies, correlationId);

            // Returns the id the caller passed in; the redirect URL has the same shape as on the
            // create path.
            return new BizTalkC4GenerateResponse
            {
                DiagramSetId = existingSetId,
                RedirectUrl = $"/Repository/C4DiagramSets/{existingSetId}",
                DiagramsCreated = diagramsCreated
            };
        }



// ========== Layout seeding ==========

        private static Dictionary<string, (double X, double Y)> BuildLandscapeSeededPositions(
            IReadOnlyList<BizTalkTopologyNodeDto> orderedNodes)
        {
            // Places the first BizTalkServer node at a fixed anchor of (860, 220) and lays every
            // other node in a grid below it, four per row, with each row centred on x = 860.
            // Positions are keyed by node Id, case-insensitively. An empty input returns an empty
            // dictionary.
            var positions = new Dictionary<string, (double X, double Y)>(StringComparer.OrdinalIgnoreCase);
            if (orderedNodes.Count == 0) return positions;

// Find the BizTalk server node.
            var btServerNode = orderedNodes.FirstOrDefault(n =>
                string.Equals(n.NodeType, "BizTalkServer", StringComparison.OrdinalIgnoreCase));

            // Only the first node whose type matches "BizTalkServer" (case-insensitively) is
            // anchored. Any further BizTalkServer nodes are also removed from the grid below, so
            // they get no position at all.
            if (btServerNode != null)
            {
                positions[btServerNode.Id] = (X: 860, Y: 220); // center-top anchor
            }

            // Keeps the input order, which fixes each node's row and column.
            var otherNodes = orderedNodes
                .Where(n => !string.Equals(n.NodeType, "BizTalkServer", StringComparison.OrdinalIgnoreCase))
                .ToList();

            const int colSpacing = 380;
            const int rowSpacing = 260;
            const int baseX = 860;

            for (var i = 0; i < otherNodes.Count; i++)
            {
                // Example with six other nodes. Row 0 holds 4 items, so the offsets are (col −
                // 1.5) × 380, giving x = 290, 670, 1050 and 1430 at y = 480. Row 1 holds min(4, 6
                // − 4) = 2 items, so the offsets are (col − 0.5) × 380, giving x = 670 and 1050 at
                // y = 740.
                var col = i % 4;
                var row = i / 4;
                // Centre items horizontally within available width (up to 4 columns)
                var itemsInRow = Math.Min(4, otherNodes.Count - row * 4);
                var offset = (col - (itemsInRow - 1) / 2.0) * colSpacing;
                var x = baseX + offset;
                var y = 480 + (row * rowSpacing);
                // Because the dictionary is case-insensitive, a later node whose Id differs only
                // in case overwrites the earlier position.
                positions[otherNodes[i].Id] = (x, y);
            }

            return positions;
        }

        /// <summary>
        /// Anchors the application node, or failing that the BizTalkServer node, at x = 860. Each
        /// remaining node goes into a left, right or centre lane according to
        /// ResolveContextLayoutLane. The anchor's y is chosen so that it sits level with the middle
        /// of the taller side lane.
        /// </summary>
        private static Dictionary<string, (double X, double Y)> BuildContextSeededPositions(
            BizTalkTopologyGraphDto topology,
            IReadOnlyList<BizTalkTopologyNodeDto> relevantNodes)
        {
            var positions = new Dictionary<string, (double X, double Y)>(StringComparer.OrdinalIgnoreCase);
            if (relevantNodes.Count == 0) return positions;

            // Softwarecomponent at center; endpoints laid out left (inbound) and right (outbound).
            var appNode = relevantNodes.FirstOrDefault(n =>
                n.NodeType == "Application");

            // The "Application" and "BizTalkServer" matches here are exact, case-sensitive
            // comparisons, unlike the case-insensitive match in the landscape seeding. If neither
            // type is present, there is no anchor and every lane is placed without one.
            if (appNode == null)
            {
                appNode = relevantNodes.FirstOrDefault(n =>
                    n.NodeType == "BizTalkServer");
            }

            var centerNode = appNode;
            var leftLaneNodes = new List<BizTalkTopologyNodeDto>();
            var centerLaneNodes = new List<BizTalkTopologyNodeDto>();
            var rightLaneNodes = new List<BizTalkTopologyNodeDto>();

            foreach (var node in relevantNodes)
            {
                // The anchor is skipped by case-insensitive Id, so it never also lands in a lane.
                if (centerNode != null && string.Equals(node.Id, centerNode.Id, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var lane = ResolveContextLayoutLane(topology, node, centerNode?.Id);
                switch (lane)
                {
                    case ContextLayoutLane.Left:
                        leftLaneNodes.Add(node);
                        break;
                    case ContextLayoutLane.Right:
                        rightLaneNodes.Add(node);
                        break;
                    default:
                        centerLaneNodes.Add(node);
                        break;
                }
            }

            // Example with 3 left nodes and 1 right node: the larger count is 3, so anchorY = 220
            // + 2 × 190 / 2 = 410. The left lane is then centred on 410 at 220, 410 and 600, and
            // the single right node sits at 410. With at most one node per side, anchorY stays at
            // 220.
            var maxSideLaneCount = Math.Max(leftLaneNodes.Count, rightLaneNodes.Count);
            const double verticalGap = 190;
            const double topY = 220;
            var anchorY = topY + ((maxSideLaneCount > 1) ? (maxSideLaneCount - 1) * verticalGap / 2.0 : 0);

            if (centerNode != null)
            {
                positions[centerNode.Id] = (X: 860, Y: anchorY);
            }

            // The side lanes sit 600 units either side of the anchor, at x = 260 and x = 1460.
            // SeedLane centres each lane vertically on anchorY.
            SeedLane(leftLaneNodes, 260, anchorY, verticalGap, positions);
            SeedLane(rightLaneNodes, 1460, anchorY, verticalGap, positions);
            // The centre lane is seeded last. Because it writes into the same dictionary, any Id
            // that it shares case-insensitively with an earlier node takes the centre-lane
            // position.
            SeedContextCenterLane(centerLaneNodes, 860, topY, anchorY, verticalGap, centerNode != null, positions);

            return positions;
        }

        /// <summary>
        /// With no anchor, centre-lane nodes are stacked in a single column starting at topY. With
        /// an anchor, they go into rows of up to three, centred on centreLaneX, starting one gap
        /// below the anchor. Example with four nodes and anchorY = 410: row 0 is at x = 480, 860
        /// and 1240 with y = 600, and row 1 holds one node at x = 860 with y = 790.
        /// </summary>
        private static void SeedContextCenterLane(
            IReadOnlyList<BizTalkTopologyNodeDto> centerLaneNodes,
            double centerLaneX,
            double topY,
            double anchorY,
            double verticalGap,
            bool hasAnchor,
            Dictionary<string, (double X, double Y)> seededPositions)
        {
            if (centerLaneNodes.Count == 0)
            {
                return;
            }

            // Without an anchor, the stacked column runs 220, 410, 600 and so on with the 190 gap,
            // which keeps it clear of nothing but itself.
            if (!hasAnchor)
            {
                for (var i = 0; i < centerLaneNodes.Count; i++)
                {
                    var node = centerLaneNodes[i];
                    seededPositions[node.Id] = (centerLaneX, topY + (i * verticalGap));
                }

                return;
            }

            const int maxItemsPerRow = 3;
            const double horizontalSpacing = 380;
            const double firstRowOffsetFactor = 1.0;

            for (var i = 0; i < centerLaneNodes.Count; i++)
            {
                var row = i / maxItemsPerRow;
                var col = i % maxItemsPerRow;
                // Only the last row can hold fewer items, and it is centred on its own count; for
                // example, a single leftover node sits at offset 0.
                var itemsInRow = Math.Min(maxItemsPerRow, centerLaneNodes.Count - (row * maxItemsPerRow));
                var xOffset = (col - ((itemsInRow - 1) / 2.0)) * horizontalSpacing;
                var x = centerLaneX + xOffset;
                var y = anchorY + (firstRowOffsetFactor * verticalGap) + (row * verticalGap);

                var node = centerLaneNodes[i];
                seededPositions[node.Id] = (x, y);
            }
        }

        /// <summary>
        /// Spreads nodes evenly in one column at laneX, centred on centreY. minY can raise the
        /// first position, but both calls in the context seeding omit it, so with the
        /// negative-infinity default the clamp never moves startY there.
        /// </summary>
        private static void SeedLane(
            IReadOnlyList<BizTalkTopologyNodeDto> laneNodes,
            double laneX,
            double centerY,
            double verticalGap,
            Dictionary<string, (double X, double Y)> seededPositions,
            double minY = double.NegativeInfinity)
        {
            if (laneNodes.Count == 0)
            {
                return;
            }

            // Example with 2 nodes, centreY = 410 and a gap of 190: startY = 410 − 95 = 315, so
            // the nodes land at 315 and 505. A single node sits exactly at centreY.
            var startY = centerY - ((laneNodes.Count - 1) * verticalGap / 2.0);
            if (startY < minY)
            {
                startY = minY;
            }

            for (var i = 0; i < laneNodes.Count; i++)
            {
                var node = laneNodes[i];
                seededPositions[node.Id] = (laneX, startY + (i * verticalGap));
            }
        }

        /// <summary>
        /// Puts ExternalEndpoint nodes on the left when their resolved direction is Inbound and on
        /// the right when it is Outbound. Any other node, or an endpoint with neither direction, is
        /// judged by counting its edges to and from the anchor. With no anchor, every such node
        /// falls to the centre lane.
        /// </summary>
        private static ContextLayoutLane ResolveContextLayoutLane(
            BizTalkTopologyGraphDto topology,
            BizTalkTopologyNodeDto node,
            string? anchorNodeId)
        {
            if (string.Equals(node.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase))
            {
                var semanticDirection = ResolveExternalEndpointDirection(topology, node);
                if (semanticDirection == BizTalkExternalEndpointDirection.Inbound)
                {
                    return ContextLayoutLane.Left;
                }

                if (semanticDirection == BizTalkExternalEndpointDirection.Outbound)
                {
                    return ContextLayoutLane.Right;
                }
            }

            if (string.IsNullOrWhiteSpace(anchorNodeId))
            {
                return ContextLayoutLane.Center;
            }

            // Primary classification by ingress from/to BizTalkServer.
            var ingressFromIntegration = topology.Edges.Count(edge =>
                edge.SourceId.Equals(node.Id, StringComparison.OrdinalIgnoreCase) &&
                edge.TargetId.Equals(anchorNodeId, StringComparison.OrdinalIgnoreCase) &&
                edge.EdgeType.Equals("ingress-from", StringComparison.OrdinalIgnoreCase));

            ingressFromIntegration += topology.Edges.Count(edge =>
                edge.SourceId.Equals(node.Id, StringComparison.OrdinalIgnoreCase) &&
                edge.TargetId.Equals(anchorNodeId, StringComparison.OrdinalIgnoreCase));

            // The egress side works the same way: "egress-to" and "egress-fallback-to" edges from
            // the anchor to the node are counted twice, and other edges from the anchor to the
            // node once.
            var egressToEndpoint = topology.Edges.Count(edge =>
                edge.SourceId.Equals(anchorNodeId, StringComparison.OrdinalIgnoreCase) &&
                edge.TargetId.Equals(node.Id, StringComparison.OrdinalIgnoreCase) &&
                (edge.EdgeType.Equals("egress-to", StringComparison.OrdinalIgnoreCase) ||
                 edge.EdgeType.Equals("egress-fallback-to", StringComparison.OrdinalIgnoreCase)));

            egressToEndpoint += topology.Edges.Count(edge =>
                edge.SourceId.Equals(anchorNodeId, StringComparison.OrdinalIgnoreCase) &&
                edge.TargetId.Equals(node.Id, StringComparison.OrdinalIgnoreCase));

            // Ties go to the centre. For example, one plain edge in each direction gives 1 against
            // 1, and a node with no edges to the anchor gives 0 against 0.
            if (ingressFromIntegration > egressToEndpoint)
            {
                return ContextLayoutLane.Left;
            }

            if (egressToEndpoint > ingressFromIntegration)
            {
                return ContextLayoutLane.Right;
            }

            return ContextLayoutLane.Center;
        }

        /// <summary>
        /// Turns the topology's edges into connectors that touch only nodes in the context diagram.
        /// Only edges that ShouldPersistEdge accepts for SoftwareComponent are considered. An end
        /// outside contextNodeIds is redirected to the anchor, and edges whose ends cannot be
        /// mapped, or that collapse onto a single node, are dropped.
        /// </summary>
        private static IReadOnlyList<BizTalkTopologyEdgeDto> BuildContextConnectorEdges(
            BizTalkTopologyGraphDto topology,
            ISet<string> contextNodeIds,
            string? contextAnchorNodeId)
        {
            var mappedEdges = new List<BizTalkTopologyEdgeDto>();
            var seenConnectorKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var edge in topology.Edges.Where(edge => ShouldPersistEdge(edge, C4DiagramType.SoftwareComponent)))
            {
                var mappedSourceId = MapContextConnectorEndpoint(edge.SourceId, contextNodeIds, contextAnchorNodeId);
                var mappedTargetId = MapContextConnectorEndpoint(edge.TargetId, contextNodeIds, contextAnchorNodeId);

                // A blank mapped end means the endpoint was outside the context and there was no
                // anchor. Matching ends means both sides collapsed onto the same node, for example
                // two external nodes that both map to the anchor.
                if (string.IsNullOrWhiteSpace(mappedSourceId) ||
                    string.IsNullOrWhiteSpace(mappedTargetId) ||
                    mappedSourceId.Equals(mappedTargetId, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                var connectorKeyParts = new[]
                                        {
                                            mappedSourceId ?? string.Empty,
                                            mappedTargetId ?? string.Empty,
                                            edge.EdgeType ?? string.Empty,
                                            edge.Label ?? string.Empty,
                                            edge.Technology ?? string.Empty
                                        };
                var connectorKeyDelimiter = "|";
                // The case-insensitive key joins source, target, type, label and technology. For
                // example, with anchor C, the edges A→X and A→Y (X and Y outside the context) both
                // become "A|C|type|label|tech", and only the first one is kept.
                var connectorKey = string.Join(connectorKeyDelimiter, connectorKeyParts);

                if (!seenConnectorKeys.Add(connectorKey))
                {
                    continue;
                }

                // Builds a new edge carrying the mapped ends plus the original type, label and
                // technology. The topology's own edge objects are left unchanged.
                mappedEdges.Add(new BizTalkTopologyEdgeDto
                {
                    SourceId = mappedSourceId,
                    TargetId = mappedTargetId,
                    EdgeType = edge.EdgeType,
                    Label = edge.Label,
                    Technology = edge.Technology
                });
            }

            return mappedEdges;
        }

        /// <summary>
        /// Returns the id unchanged when the context set contains it, using that set's own
        /// comparer. Otherwise it returns the anchor id, or null when there is no non-blank anchor,
        /// and the caller drops any edge with a null end.
        /// </summary>
        private static string MapContextConnectorEndpoint(
            string endpointId,
            ISet<string> contextNodeIds,
            string? contextAnchorNodeId)
        {
            if (contextNodeIds.Contains(endpointId))
            {
                return endpointId;
            }

            if (string.IsNullOrWhiteSpace(contextAnchorNodeId))
            {
                return null;
            }

            return contextAnchorNodeId;
        }

    }
}
