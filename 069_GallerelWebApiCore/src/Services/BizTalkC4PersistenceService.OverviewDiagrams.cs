/*
 * Generates stored diagram content for three views of a discovered topology graph: a nested
 * container view, a flat context view and a flat landscape view. Each generator orders its nodes
 * the same way every run, computes seeded canvas positions, and inserts each node through
 * InsertNodeAsync. It records the topology id to inserted element id in a map, and only after
 * every node is in that map does it create connectors from edges. The returned map lets callers
 * resolve topology ids to the stored elements.
 */
using System.Text.Json;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using NodeEntityType = Gallerel.Libraries.Model.Config.Types.C4NodeEntityType;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
	/// <summary>
	/// Builds the nested container view. An application boundary is created first, then external
	/// parties outside it, then ingress, processing and egress child boundaries with their
	/// elements, and finally connectors. The nodeOrder counter runs across all boundaries, so sort
	/// order follows this insertion sequence.
	/// </summary>
	private async Task<Dictionary<string, int>> GenerateContainerDiagramContentAsync(
		int diagramId,
		int setId,
		BizTalkTopologyGraphDto topology,
		string diagramSubjectKey,
		bool generateGallerelRepositoryArtifacts)
	{
		// Maps topology node id to inserted element id. Inserting the same id again overwrites the
		// earlier entry.
		var nodeIdMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		// Lets a receive location that was already placed under a receive port be skipped by the
		// catch-all ingress loop, so it is inserted only once.
		var renderedNodeIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		// Holds the has-receive-location edges, which GetRelatedNodes uses to find each receive
		// port's locations.
		var receiveLocationMemberships = BuildEdgeLookup(topology.Edges, "has-receive-location");
		// Duplicate node ids, compared without case, collapse to their first occurrence, so
		// building the dictionary cannot fail on repeated ids.
		var nodeById = topology.Nodes
			.GroupBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
			.ToDictionary(group => group.Key, group => group.First(), StringComparer.OrdinalIgnoreCase);
		var seededPositions = new Dictionary<string, (double X, double Y)>(StringComparer.OrdinalIgnoreCase);

		// The application boundary takes sort order 0, and every internal child boundary below is
		// parented to it.
		int appBoundaryId = await this.CreateBoundaryAsync(
			diagramId,
			SanitizeAlias("boundary_" + topology.ApplicationName),
			topology.ApplicationName,
			C4BoundaryType.System,
			0,
			BuildBoundaryGenerationKey(C4DiagramType.Container, diagramSubjectKey, ServiceComponentSubjectBoundaryKey),
			null,
			null,
			true);

		// Shared by all child boundaries. With one receive port, ingress gets 1, the port boundary
		// 2, processing 3 and egress 4.
		int boundaryOrder = 1;
		int nodeOrder = 0;

		// External parties are placed OUTSIDE the application boundary at canvas
		// coordinates (see SeedContainerOutsideBoundaryPositions).
		var externalNodes = topology.Nodes
			.Where(node => IsContainerDiagramExternal(node, generateGallerelRepositoryArtifacts))
			.OrderBy(node => GetContextNodeSortRank(topology, node))
			.ThenBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
			.ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
			.ToList();

		// The reference node for lane placement is the first Application node, else the first
		// BizTalkServer node, else null.
		var containerAnchorNode = topology.Nodes.FirstOrDefault(node => node.NodeType == "Application")
			?? topology.Nodes.FirstOrDefault(node => node.NodeType == "BizTalkServer");

		// Must run before any insert, because InsertContainerNodeAsync reads seededPositions. Only
		// external nodes get seeds; internal elements are stored with null coordinates.
		SeedContainerOutsideBoundaryPositions(topology, containerAnchorNode, externalNodes, seededPositions);

		foreach (var externalNode in externalNodes)
		{
			// No parent boundary is given, so external parties sit outside the application
			// boundary.
			await InsertContainerNodeAsync(
				externalNode,
				null,
				C4ElementKind.ExternalSystem,
				nodeOrder++,
				null);
		}

		// Internal ingress: receive ports and their receive locations.
		var receivePorts = GetOrderedNodes(topology, "ReceivePort");
		var allReceiveLocations = GetOrderedNodes(topology, "ReceiveLocation");
		// The ingress boundary is created only when there is something to put in it.
		if (receivePorts.Count > 0 || allReceiveLocations.Count > 0)
		{
			int ingressBoundaryId = await this.CreateBoundaryAsync(
				diagramId,
				"ingress",
				"Ingress Messaging",
				C4BoundaryType.Boundary,
				boundaryOrder++,
				BuildBoundaryGenerationKey(C4DiagramType.Container, diagramSubjectKey, "ingress"),
				parentBoundaryId: appBoundaryId);

			foreach (var receivePort in receivePorts)
			{
				// Each receive port becomes a nested boundary under ingress rather than an
				// element; its locations are inserted inside it.
				int receivePortBoundaryId = await this.CreateBoundaryAsync(
					diagramId,
					SanitizeAlias("container_receive_port_" + receivePort.Id),
					"Receive Port - " + receivePort.Label,
					C4BoundaryType.Project,
					boundaryOrder++,
					BuildBoundaryGenerationKey(C4DiagramType.Container, diagramSubjectKey, $"receive-port:{receivePort.Id}"),
					ingressBoundaryId,
					ReceivePortBoundaryTypeLabel,
					false);

				// A location linked to two ports appears only under the first port in order,
				// because it is already rendered by the time the second port is visited.
				foreach (var receiveLocation in GetRelatedNodes(receivePort, receiveLocationMemberships, nodeById, "ReceiveLocation")
					.Where(node => !renderedNodeIds.Contains(node.Id)))
				{
					await InsertContainerNodeAsync(
						receiveLocation,
						receivePortBoundaryId,
						C4ElementKind.Component,
						nodeOrder++,
						null);
				}
			}

			// Locations with no port membership go directly into the ingress boundary.
			foreach (var receiveLocation in allReceiveLocations
				.Where(node => !renderedNodeIds.Contains(node.Id)))
			{
				await InsertContainerNodeAsync(
					receiveLocation,
					ingressBoundaryId,
					C4ElementKind.Component,
					nodeOrder++,
					null);
			}
		}

		// Internal processing: orchestrations (subject boundary).
		var orchestrations = GetOrderedNodes(topology, "Orchestration");
		// Orchestrations are inserted with the boundary type "BizTalk Service"; the other
		// container elements pass null.
		if (orchestrations.Count > 0)
		{
			int processingBoundaryId = await this.CreateBoundaryAsync(
				diagramId,
				"processing",
				"Processing and Orchestration",
				C4BoundaryType.Boundary,
				boundaryOrder++,
				BuildBoundaryGenerationKey(C4DiagramType.Container, diagramSubjectKey, "processing"),
				parentBoundaryId: appBoundaryId);

			foreach (var orch in orchestrations)
			{
				await InsertContainerNodeAsync(
					orch,
					processingBoundaryId,
					C4ElementKind.Component,
					nodeOrder++,
					"BizTalk Service");
			}
		}

		// Internal egress: send ports / send port groups (subject boundary).
		var sendPortGroups = GetOrderedNodes(topology, "SendPortGroup");
		var sendPorts = GetOrderedNodes(topology, "SendPort");
		if (sendPortGroups.Count > 0 || sendPorts.Count > 0)
		{
			int egressBoundaryId = await this.CreateBoundaryAsync(
				diagramId,
				"egress",
				"Egress Messaging",
				C4BoundaryType.Boundary,
				boundaryOrder++,
				BuildBoundaryGenerationKey(C4DiagramType.Container, diagramSubjectKey, "egress"),
				parentBoundaryId: appBoundaryId);

			// Groups are inserted before individual send ports, so they get lower sort orders.
			// Groups use the ComponentQueue kind and send ports use Component.
			foreach (var sendPortGroup in sendPortGroups)
			{
				await InsertContainerNodeAsync(
					sendPortGroup,
					egressBoundaryId,
					C4ElementKind.ComponentQueue,
					nodeOrder++,
					null);
			}

			foreach (var sendPort in sendPorts)
			{
				await InsertContainerNodeAsync(
					sendPort,
					egressBoundaryId,
					C4ElementKind.Component,
					nodeOrder++,
					null);
			}

		}

		// Runs last so that nodeIdMap holds every inserted element.
		await this.CreateConnectorsFromEdgesAsync(
			diagramId,
			BuildContainerConnectorEdges(topology),
			nodeIdMap,
			nodeById,
			generateGallerelRepositoryArtifacts);

		return nodeIdMap;

		// Captures seededPositions, nodeIdMap and renderedNodeIds from the enclosing method.
		// Coordinates stay null unless a seed exists for the node.
		async Task InsertContainerNodeAsync(
			BizTalkTopologyNodeDto node,
			int? parentBoundaryId,
			C4ElementKind elementKind,
			int sortOrder,
			string? boundaryType)
		{
			double? seededX = null;
			double? seededY = null;
			if (seededPositions.TryGetValue(node.Id, out var seededPosition))
			{
				seededX = seededPosition.X;
				seededY = seededPosition.Y;
			}

			var insertedId = await this.InsertNodeAsync(
				diagramId,
				setId,
				node,
				parentBoundaryId,
				elementKind,
				sortOrder,
				generateGallerelRepositoryArtifacts,
				boundaryType,
				seededX,
				seededY);

			// Records the mapping used later by connector creation and marks the node so the
			// ingress loops skip it.
			nodeIdMap[node.Id] = insertedId;
			renderedNodeIds.Add(node.Id);
		}
	}

	/// <summary>
	/// Returns true for an ExternalSystem node. For an ExternalEndpoint node, it returns false for
	/// loopback parties and also whenever repository artifact generation is off, whatever the mode
	/// says.
	/// </summary>
	private static bool IsContainerDiagramExternal(
		BizTalkTopologyNodeDto node,
		bool generateGallerelRepositoryArtifacts)
	{
		// Externality is a topology classification (NodeType=ExternalSystem/ExternalEndpoint)
		// that the Container diagram MUST honour so consumer/provider apps and external
		// endpoints render OUTSIDE the internal-app boundary.
		// Use intent: ExternalEndpoint nodes whose Properties["BizTalk.Grounding.ExternalParty.Mode"] is
		// "Existing" or "Create" are intentional cloud-party grounding — render them
		// as external. "NotApplicable" endpoints (unknown third parties) stay inside the boundary
		// to avoid misleading removal-candidate semantics.
		if (node.NodeType == "ExternalSystem")
			return true;
		if (node.NodeType != "ExternalEndpoint")
			return false;

		if (BizTalkDiscoveryService.IsLoopbackParty(node))
			return false;

		if (!generateGallerelRepositoryArtifacts)
			return false;

		// Null Properties or a missing key gives a null mode, which matches neither value, so the
		// node stays internal. The comparison ignores case.
		var mode = node.Properties?.GetValueOrDefault(ExternalPartyGroundingModePropertyKey);
		return string.Equals(mode, ExternalPartyGroundingModeExisting, StringComparison.OrdinalIgnoreCase)
			|| string.Equals(mode, ExternalPartyGroundingModeCreate, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Splits the external nodes into left and right lanes relative to the anchor. Any lane other
	/// than Left falls to the right.
	/// </summary>
	private static void SeedContainerOutsideBoundaryPositions(
		BizTalkTopologyGraphDto topology,
		BizTalkTopologyNodeDto? containerAnchorNode,
		IReadOnlyList<BizTalkTopologyNodeDto> externalNodes,
		Dictionary<string, (double X, double Y)> seededPositions)
	{
		// With no external nodes, seededPositions is left unchanged.
		if (externalNodes.Count == 0)
			return;

		var leftSide = new List<BizTalkTopologyNodeDto>();
		var rightSide = new List<BizTalkTopologyNodeDto>();
		foreach (var node in externalNodes)
		{
			var lane = ResolveContextLayoutLane(topology, node, containerAnchorNode?.Id);
			if (lane == ContextLayoutLane.Left)
				leftSide.Add(node);
			else
				rightSide.Add(node);
		}

		// The two lanes use identical arguments apart from the first, so they mirror each other
		// and differ only in that value.
		SeedLane(leftSide, 260, 860, 170, seededPositions, 620);
		SeedLane(rightSide, 1580, 860, 170, seededPositions, 620);
	}

	/// <summary>
	/// Builds a flat context view with no boundaries. Only nodes passing
	/// ShouldIncludeInContextDiagram are inserted, sorted by rank, then label, then id.
	/// </summary>
	private async Task<Dictionary<string, int>> GenerateContextDiagramContentAsync(
		int diagramId,
		int setId,
		BizTalkTopologyGraphDto topology,
		bool generateGallerelRepositoryArtifacts)
	{
		var nodeIdMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		var contextNodes = topology.Nodes
			.Where(ShouldIncludeInContextDiagram)
			.OrderBy(n => GetContextNodeSortRank(topology, n))
			.ThenBy(n => n.Label, StringComparer.OrdinalIgnoreCase)
			.ThenBy(n => n.Id, StringComparer.OrdinalIgnoreCase)
			.ToList();

		var contextNodeIds = contextNodes.Select(node => node.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
		// The anchor is looked up only among the included nodes, so it is null when no Application
		// node passes the filter.
		var contextAnchorNodeId = contextNodes
			.FirstOrDefault(node => node.NodeType == "Application")
			?.Id;

		var seededPositions = BuildContextSeededPositions(topology, contextNodes);

		int order = 0;
		foreach (var tNode in contextNodes)
		{
			// External, endpoint and referenced-application nodes become ExternalSystem; every
			// other type, BizTalkServer included, becomes System.
			var kind = tNode.NodeType switch
			{
				"ExternalSystem" or "ExternalEndpoint" => C4ElementKind.ExternalSystem,
				"ReferencedApplication" => C4ElementKind.ExternalSystem,
				"BizTalkServer" => C4ElementKind.System,
				_ => C4ElementKind.System
			};

			// When no seed exists, seededPosition keeps its default tuple, so the node is stored
			// at 0, 0 rather than with null coordinates.
			seededPositions.TryGetValue(tNode.Id, out var seededPosition);
			var insertedId = await this.InsertNodeAsync(
				diagramId,
				setId,
				tNode,
				boundaryId: null,
				elementKind: kind,
				order: order++,
				generateGallerelRepositoryArtifacts,
				x: seededPosition.X,
				y: seededPosition.Y);

			nodeIdMap[tNode.Id] = insertedId;
		}

		// Edges are narrowed to the included node ids and the anchor before connectors are made.
		await this.CreateConnectorsFromEdgesAsync(
			diagramId,
			BuildContextConnectorEdges(topology, contextNodeIds, contextAnchorNodeId),
			nodeIdMap,
			topology.Nodes.GroupBy(n => n.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase),
			generateGallerelRepositoryArtifacts);

		return nodeIdMap;
	}

	/// <summary>
	/// Builds a flat landscape view containing every topology node as a System element.
	/// BizTalkServer nodes, matched without case, come first, then the rest by label and id.
	/// </summary>
	private async Task<Dictionary<string, int>> GenerateLandscapeDiagramContentAsync(
		int diagramId,
		int setId,
		BizTalkTopologyGraphDto topology,
		bool generateGallerelRepositoryArtifacts)
	{
		var nodeIdMap = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		var topologyNodes = topology.Nodes
			.OrderBy(node => string.Equals(node.NodeType, "BizTalkServer", StringComparison.OrdinalIgnoreCase) ? 0 : 1)
			.ThenBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
			.ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
			.ToList();

		var seededPositions = BuildLandscapeSeededPositions(topologyNodes);

		int order = 0;
		foreach (var node in topologyNodes)
		{
			// A missing seed likewise yields coordinates 0, 0.
			seededPositions.TryGetValue(node.Id, out var seededPosition);
			var insertedId = await this.InsertNodeAsync(
				diagramId,
				setId,
				node,
				boundaryId: null,
				elementKind: C4ElementKind.System,
				order: order++,
				generateGallerelRepositoryArtifacts,
				x: seededPosition.X,
				y: seededPosition.Y);

			nodeIdMap[node.Id] = insertedId;
		}

		// Every topology edge is passed through without filtering, since every node was inserted.
		await this.CreateConnectorsFromEdgesAsync(
			diagramId,
			topology.Edges,
			nodeIdMap,
			topology.Nodes.GroupBy(n => n.Id, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase),
			generateGallerelRepositoryArtifacts);

		return nodeIdMap;
	}
}
