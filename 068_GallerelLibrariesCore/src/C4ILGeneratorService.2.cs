using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Generates C4 IL diagram artifacts from the Gallerel configuration DB entity model.
/// </summary>
public class C4ILGeneratorService : IC4ILGeneratorService
{
	/// <summary>
	/// This value is applied as LifecycleState to every node created by BuildGeneratedNode.
	/// </summary>
	private const int GeneratedNodeLifecycleState = 2;

	private readonly C4DiagramRepository _diagramRepository;
	private readonly C4DiagramNodeRepository _nodeRepository;
	private readonly C4DiagramLinkRepository _linkRepository;
	private readonly C4DiagramBoundaryRepository _boundaryRepository;
	private readonly SystemManager _systemManager;
	private readonly ServiceManager _serviceManager;
	private readonly IntegrationManager _integrationManager;
	private readonly RepositoryManager _repositoryManager;
	private readonly IC4LayoutService _layoutService;

	public C4ILGeneratorService(
		C4DiagramRepository diagramRepository,
		C4DiagramNodeRepository nodeRepository,
		C4DiagramLinkRepository linkRepository,
		C4DiagramBoundaryRepository boundaryRepository,
		SystemManager systemManager,
		ServiceManager serviceManager,
		IntegrationManager integrationManager,
		RepositoryManager repositoryManager,
		IC4LayoutService layoutService)
	{
		_diagramRepository = diagramRepository;
		_nodeRepository = nodeRepository;
		_linkRepository = linkRepository;
		_boundaryRepository = boundaryRepository;
		_systemManager = systemManager;
		_serviceManager = serviceManager;
		_integrationManager = integrationManager;
		_repositoryManager = repositoryManager;
		_layoutService = layoutService;
	}

	/// <inheritdoc />
	public async Task<C4ILGenerationResult> GenerateAsync(
		C4ILGenerationRequest request,
		CancellationToken ct = default)
	{
		var result = new C4ILGenerationResult
		{
			Success = true,
			DiagramsCreated = 0,
			DiagramsUpdated = 0,
			GeneratedDiagrams = []
		};

		var stepErrors = new List<string>();
		// One correlation id is shared by every write in this run, across all levels.
		var correlationId = (Guid)SequentialGuid.NewSequentialGuid();

		if (request.GenerateSystemLandscape)
		{
			await RunStepAsync("L0", () => GenerateL0Async(request, result, ct, correlationId), stepErrors);
		}

		if (request.GenerateContainer)
		{
			await RunStepAsync("L2", () => GenerateL2Async(request, result, ct, correlationId), stepErrors);
		}

		if (request.GenerateComponent)
		{
			await RunStepAsync("L3", () => GenerateL3Async(request, result, ct, correlationId), stepErrors);
		}

		if (request.GenerateDynamic)
		{
			await RunStepAsync("Dynamic", () => GenerateDynamicAsync(request, result, ct, correlationId), stepErrors);
		}

		// When any level failed, ErrorMessage is set to all collected messages joined with "; ".
		if (stepErrors.Count > 0)
		{
			result.Success = false;
			result.ErrorMessage = string.Join("; ", stepErrors);
		}

		return result;
	}

	/// <summary>
	/// Each level catches its own exceptions and records them prefixed with the level name, so
	/// later levels still run. Writes a level made before failing are not undone.
	/// </summary>
	private static async Task RunStepAsync(string level, Func<Task> step, List<string> errors)
	{
		try
		{
			await step();
		}
		catch (Exception exception)
		{
			errors.Add($"{level}: {exception.Message}");
		}
	}

	// -------------------------------------------------------------------------
	// L0 — System Landscape
	// -------------------------------------------------------------------------

	private async Task GenerateL0Async(
		C4ILGenerationRequest request,
		C4ILGenerationResult result,
		CancellationToken ct,
		Guid correlationId)
	{
		var integration = _integrationManager.GetById(request.IntegrationId, false);
		// Only the L0 step reports a missing integration. L2, L3 and Dynamic return quietly in
		// that case.
		if (integration == null)
		{
			result.Success = false;
			result.ErrorMessage = $"Integration {request.IntegrationId} not found.";
			return;
		}

		var integrationName = integration.Name ?? $"Integration {request.IntegrationId}";

		// Load services (Systems and ServiceRelationsOutbound are EAGER)
		var integrationServices = LoadServicesWithRelations(request.IntegrationId);

		// Derive system-level flows from service outbound relations
		var systemFlows = DeriveSystemFlows(integrationServices);

		// Filter systems to only those that participate in this integration's services.
		var systemIdsFromServices = new System.Collections.Generic.HashSet<int>(
			from s in integrationServices
			where s.System?.SystemId != null
			select s.System!.SystemId!.Value);

		// Only systems that host at least one service of the integration are kept. GroupBy removes
		// duplicate rows for the same system id, keeping the first.
		var systems = _systemManager.GetSystemByIntegrationId(request.IntegrationId)
			.Where(s => s.SystemId.HasValue && systemIdsFromServices.Contains(s.SystemId.Value))
			.GroupBy(s => s.SystemId!.Value)
			.Select(g => g.First())
			.ToList();

		await GenerateL0CoreAsync(request, integrationName, systems, systemFlows, result, correlationId);
	}

	/// <summary>
	/// Derives a deduplicated set of (sourceSystemId, targetSystemId) **system-level** pairs from a
	/// list of services with their <c>ServiceRelationsOutbound</c> pre-loaded.
	///
	/// C4DiagramConnector.SourceC4DiagramNodeId and TargetC4DiagramNodeId both reference
	/// C4DiagramNode.C4DiagramNodeId, so a connector can only link two actual nodes. In L0 the nodes
	/// are System nodes (sys_{systemId}). Service-level pairs are therefore lifted to a system-level
	/// pair before the connector is written.
	///
	/// The system-level pair is (OutboundServiceSystemId, TargetServiceSystemId) for each outbound edge
	/// whose target service participates in the list and has a non-null SystemId.  Pairs where source
	/// and target resolve to the same system, or where either system is null, are silently skipped.
	/// </summary>
	public static HashSet<(int SourceSystemId, int TargetSystemId)> DeriveSystemFlows(
		IList<Service> integrationServices)
	{
		// Set of participating ServiceIds (for filtering outbound targets)
		var serviceIndex = new HashSet<int>(
			from s in integrationServices where s.ServiceId.HasValue select s.ServiceId!.Value);

		var flows = new HashSet<(int, int)>();

		foreach (var svc in integrationServices)
		{
			// A service with no system has no L0 node to start from, so its outbound edges are
			// skipped.
			if (svc.System?.SystemId is not { } sourceSystemId)
			{
				continue;
			}

			if (svc.ServiceRelationsOutbound is null)
			{
				continue;
			}

			foreach (var outbound in svc.ServiceRelationsOutbound)
			{
				// Relations pointing at services outside this integration are ignored, so L0 shows
				// only flows within the integration.
				if (outbound.ServiceId is null || !serviceIndex.Contains(outbound.ServiceId.Value))
				{
					continue;
				}

				// Lift to system level: look at the System on the OUTBOUND service
				if (outbound.System?.SystemId is not { } targetSystemId)
				{
					continue;
				}

				if (sourceSystemId != targetSystemId)
				{
					// Edges inside a single system are dropped. The set collapses several service
					// edges between the same two systems into one connector; for example, services
					// 10→20 and 11→21, all of which map to systems 1→2, give a single (1,2).
					flows.Add((sourceSystemId, targetSystemId));
				}
			}
		}

		return flows;
	}

	/// <summary>
	/// Derives a deduplicated set of (sourceServiceId, targetServiceId) pairs from a list of services
	/// with their ServiceRelationsOutbound pre-loaded.
	/// Only pairs where both services are present in the list are returned.
	/// Requires ServiceRelationsOutbound navigation to be populated on each service.
	/// </summary>
	public static HashSet<(int SourceServiceId, int TargetServiceId)> DeriveServiceFlowPairs(
		IList<Service> integrationServices)
	{
		var serviceIds = new HashSet<int>(
			from s in integrationServices where s.ServiceId.HasValue select s.ServiceId!.Value);

		var pairs = new HashSet<(int, int)>();

		foreach (var svc in integrationServices)
		{
			if (!svc.ServiceId.HasValue || svc.ServiceRelationsOutbound is null)
			{
				continue;
			}

			var sourceId = svc.ServiceId.Value;
			foreach (var outbound in svc.ServiceRelationsOutbound)
			{
				if (outbound.ServiceId.HasValue && serviceIds.Contains(outbound.ServiceId.Value))
				{
					pairs.Add((sourceId, outbound.ServiceId.Value));
				}
			}
		}

		return pairs;
	}

	// -------------------------------------------------------------------------
	// L3 — Per-Service Component Detail
	// -------------------------------------------------------------------------

	private async Task GenerateL3Async(
		C4ILGenerationRequest request,
		C4ILGenerationResult result,
		CancellationToken ct,
		Guid correlationId)
	{
		var integration = _integrationManager.GetById(request.IntegrationId, false);
		if (integration == null)
		{
			return;
		}

		var integrationName = integration.Name ?? $"Integration {request.IntegrationId}";
		var integrationServices = LoadServicesWithRelations(request.IntegrationId);

		// Collect unique service IDs in this integration.
		// Normalize null names to the fallback here so all downstream comparisons
		// see a non-null string and the order of comparisons doesn't matter.
		var serviceNames = new Dictionary<int, string>();
		foreach (var svc in integrationServices)
		{
			if (svc.ServiceId.HasValue)
			{
				// TryAdd keeps the first name seen for a duplicated service id. Null names get a
				// fallback so that later code always receives a non-null string.
				serviceNames.TryAdd(svc.ServiceId.Value, svc.Name ?? $"Service {svc.ServiceId.Value}");
			}
		}

		// Returning here also keeps ResolveOwningServiceId from calling Min on an empty list.
		if (serviceNames.Count == 0)
		{
			return;
		}

		// Resolve the "owning service" — the entry service of the internal flow.
		// Only that service's L3 diagram receives the integration node; the other
		// services get their service boundary only.
		var participatingServiceIds = serviceNames.Keys.ToList();
		var owningServiceId = ResolveOwningServiceId(integrationServices, participatingServiceIds);

		await GenerateL3CoreAsync(
			request, serviceNames, request.IntegrationId, integrationName,
			owningServiceId, result, correlationId);
	}

	/// <summary>
	/// Determines which service in a set of integration-participating services "owns" the
	/// integration — i.e. the entry service that initiates outbound edges to other participating
	/// services without itself being the target of such an edge.
	///
	/// Only that service's L3 diagram receives the integration node as a component.
	/// All other services get only their service boundary.
	///
	/// Algorithm: for each service A whose outbound targets include a participating service B,
	/// B is "internal". The owner is the lowest source of such an edge that is NOT another
	/// service's internal target. If ambiguous (every source is also a target), the lowest
	/// source ServiceId wins. If no such edges exist, falls back to the lowest participating ServiceId.
	/// </summary>
	public static int ResolveOwningServiceId(
		IList<Service> integrationServices,
		IList<int> participatingServiceIds)
	{
		// Example: pairs (5,7),(7,9) give internal {7,9} and sources {5,7}, so the owner is 5. The
		// cycle (4,6),(6,4) has no external source, so the lowest source, 4, is chosen.
		var participating = new HashSet<int>(participatingServiceIds);

		// Build set of (sourceId, targetId) pairs where the target is participating.
		var pairs = new List<(int Src, int Tgt)>();
		foreach (var svc in integrationServices)
		{
			if (!svc.ServiceId.HasValue || svc.ServiceRelationsOutbound is null)
			{
				continue;
			}

			var srcId = svc.ServiceId.Value;
			foreach (var outbound in svc.ServiceRelationsOutbound)
			{
				if (outbound.ServiceId.HasValue && participating.Contains(outbound.ServiceId.Value))
				{
					pairs.Add((srcId, outbound.ServiceId.Value));
				}
			}
		}

		if (pairs.Count > 0)
		{
			// Services that are targets of an internal edge are "internal" (they receive, not initiate).
			var internalServices = new HashSet<int>(pairs.Select(p => p.Tgt));

			// Services that have at least one internal outbound edge.
			var sourcesWithInternalEdges = new HashSet<int>(pairs.Select(p => p.Src));

			// Prefer a service that is a source of internal edges
			// but is NOT an internal target of anyone else — the "entry" service.
			var externalSources = sourcesWithInternalEdges
				.Except(internalServices)
				.OrderBy(id => id)
				.ToList();

			if (externalSources.Count > 0)
			{
				return externalSources[0];
			}

			// Every source is also an internal target (everyone points inward)
			// -- fallback: pick the lowest source ServiceId.
			return sourcesWithInternalEdges.Min();
		}

		// No outbound edges loaded within participating set — fallback to lowest id.
		return participatingServiceIds.Min();
	}

	/// <summary>
	/// Persists one L3 diagram per participating service.
	/// GenerationKey = gen:l3:{setId}:{serviceId}.
	/// Boundary = gen:boundary:l3:{setId}:{serviceId}.
	///
	/// <paramref name="owningServiceId"/> is the entry service of the integration — only that
	/// service receives the integration node as a component.
	/// All other services get their service boundary only.
	/// </summary>
	public async Task GenerateL3CoreAsync(
		C4ILGenerationRequest request,
		Dictionary<int, string> serviceNames,
		int integrationId,
		string integrationName,
		int owningServiceId,
		C4ILGenerationResult result,
		Guid correlationId)
	{
		// Sorting by id makes the diagram order and the summary order stable from one run to the
		// next.
		foreach (var (serviceId, serviceName) in serviceNames.OrderBy(kvp => kvp.Key))
		{
			var generationKey = $"gen:l3:{request.DiagramSetId}:{serviceId}";
			var diagram = new C4DiagramModel
			{
				C4DiagramSetId = request.DiagramSetId,
				DiagramType = C4DiagramType.L3,
				DiagramState = C4DiagramState.Published,
				Name = $"{serviceName} — Components",
				GenerationKey = generationKey,
				IsGenerated = true,
				IsShared = true,
				ScopeEntityType = (int)C4ScopeEntityType.Service,
				ScopeEntityId = serviceId
			};

			var (diagramId, wasCreated) = await UpsertDiagramAsync(request.DiagramSetId, diagram, correlationId);
			if (wasCreated)
			{
				result.DiagramsCreated++;
			}
			else
			{
				result.DiagramsUpdated++;
			}

			// Create the service boundary
			var boundaryAlias = $"svc_{serviceId}";
			var serviceBoundary = new C4DiagramBoundaryModel
			{
				C4DiagramId = diagramId,
				Alias = boundaryAlias,
				DisplayName = serviceName,
				BoundaryType = (int)C4DiagramBoundaryType.ServiceOrModule,
				GenerationKey = $"gen:boundary:l3:{request.DiagramSetId}:{serviceId}",
				BoundaryOrder = 0
			};
			var serviceBoundaryId = await UpsertBoundaryAsync(serviceBoundary, correlationId);
			// The stored id is written back so that the boundary update after layout targets the
			// existing row.
			serviceBoundary.C4DiagramBoundaryId = serviceBoundaryId;

			// The integration node is emitted ONLY in the owning service's L3 diagram,
			// inside the service boundary.
			var allNodes = new List<C4DiagramNodeModel>();
			// Only the owning service's diagram gets the integration node. Every other service's
			// diagram contains the boundary alone, so allNodes stays empty for those services.
			if (serviceId == owningServiceId)
			{
				var integrationNode = BuildGeneratedNode(
					diagramId,
					serviceBoundaryId,
					$"int_{integrationId}",
					integrationName,
					C4ElementKind.Component,
					C4NodeEntityType.Integration,
					integrationId,
					$"gen:node:l3:{request.DiagramSetId}:{integrationId}");

				var nodeId = await UpsertNodeAsync(integrationNode, correlationId);
				// The id must be set before layout so that the UpdateAsync calls after
				// AssignLayout write the computed positions to the row just upserted.
				integrationNode.C4DiagramNodeId = nodeId;
				allNodes.Add(integrationNode);
			}

			// Layout only on first creation — preserve user rearrangements on subsequent upserts.
			if (wasCreated)
			{
				var layoutBoundaries = new List<C4DiagramBoundaryModel> { serviceBoundary };
				// AssignLayout sets coordinates on the models passed in, and the loop that follows
				// persists them. This happens only for new diagrams, so positions stored for
				// existing diagrams are never overwritten.
				_layoutService.AssignLayout(allNodes, layoutBoundaries, C4DiagramType.L3);
				foreach (var node in allNodes)
				{
					await _nodeRepository.UpdateAsync(node, correlationId);
				}
				await _boundaryRepository.UpdateAsync(serviceBoundary, correlationId);
			}

			result.GeneratedDiagrams.Add(new C4ILGeneratedDiagramSummary
			{
				DiagramId = diagramId,
				Name = diagram.Name,
				Level = "L3",
				DiagramType = (int)C4DiagramType.L3,
				WasCreated = wasCreated
			});
		}
	}

	// -------------------------------------------------------------------------
	// Dynamic — Flow
	// -------------------------------------------------------------------------

	private async Task GenerateDynamicAsync(
		C4ILGenerationRequest request,
		C4ILGenerationResult result,
		CancellationToken ct,
		Guid correlationId)
	{
		var integration = _integrationManager.GetById(request.IntegrationId, false);
		if (integration == null)
		{
			return;
		}

		var integrationName = integration.Name ?? $"Integration {request.IntegrationId}";
		var integrationServices = LoadServicesWithRelations(request.IntegrationId);

		// Derive a topologically-ordered Service→Service hop list from outbound relations.
		var serviceHops = DeriveServiceHops(integrationServices);

		await GenerateDynamicCoreAsync(request, integrationName, integrationServices, serviceHops, result, correlationId);
	}

	/// <summary>
	/// Derives a topologically-ordered list of (sourceServiceId, targetServiceId) hop pairs
	/// from a flat service list with ServiceRelationsOutbound pre-loaded.
	///
	/// Ordering: services with no incoming edges (roots) are emitted first, BFS outward.
	/// Cycles are handled gracefully (already-visited nodes are skipped; no infinite loop).
	/// </summary>
	public static List<(int SourceServiceId, int TargetServiceId)> DeriveServiceHops(IList<Service> integrationServices)
	{
		var serviceIndex = new HashSet<int>(
			from s in integrationServices where s.ServiceId.HasValue select s.ServiceId!.Value);

		var rawPairs = new List<(int, int)>();
		foreach (var svc in integrationServices)
		{
			if (!svc.ServiceId.HasValue || svc.ServiceRelationsOutbound is null)
			{
				continue;
			}

			var sourceId = svc.ServiceId.Value;
			foreach (var outbound in svc.ServiceRelationsOutbound)
			{
				if (outbound.ServiceId.HasValue && serviceIndex.Contains(outbound.ServiceId.Value))
				{
					rawPairs.Add((sourceId, outbound.ServiceId.Value));
				}
			}
		}

		if (rawPairs.Count == 0)
		{
			return [];
		}

		// Identify roots: services that never appear as a target.
		var inSet = new HashSet<int>(rawPairs.Select(p => p.Item2));
		var outSet = new HashSet<int>(rawPairs.Select(p => p.Item1));
		// Only services reachable from a root produce hops. For pairs (1,2),(3,4),(4,3), the root
		// is [1] and the result is just (1,2).
		var roots = outSet.Except(inSet).OrderBy(id => id).ToList();

		// If no root (pure cycle), start from the lowest service id.
		if (roots.Count == 0)
		{
			// In a pure cycle such as (2,3),(3,2) there is no root. Starting at 2 yields
			// (2,3),(3,2), and the visited set stops the walk there.
			roots = [outSet.Min()];
		}

		// Build adjacency list: sourceId → ordered target ids.
		var adjacency = rawPairs
			.GroupBy(p => p.Item1)
			.ToDictionary(
				g => g.Key,
				g => g.Select(p => p.Item2).OrderBy(id => id).ToList());

		// BFS traversal from roots, emitting hops in discovery order.
		var hops = new List<(int, int)>();
		// Roots are marked visited before the walk so none is queued twice. For pairs
		// (1,2),(1,3),(2,4),(3,4), roots are [1] and the hops come out as (1,2),(1,3),(2,4),(3,4).
		// Service 4 is queued only once.
		var visited = new HashSet<int>(roots);
		var queue = new Queue<int>(roots);

		while (queue.Count > 0)
		{
			var current = queue.Dequeue();

			if (!adjacency.TryGetValue(current, out var targets))
			{
				continue;
			}

			foreach (var target in targets)
			{
				var hop = (current, target);
				// Guard against visiting the same hop twice (diamond topologies).
				if (hops.Contains(hop))
				{
					continue;
				}

				hops.Add(hop);

				if (visited.Add(target))
				{
					queue.Enqueue(target);
				}
			}
		}

		return hops;
	}

	/// <summary>
	/// Persists the Dynamic — Flow diagram using a Service→Service hop list.
	/// GenerationKey = gen:dynamic:{setId}:{integrationId}.
	///
	/// Node per service:
	///   Alias       = svc_{serviceId}
	///   GenerationKey = gen:node:dynamic:{setId}:{serviceId}
	///   C4ElementKind = Container
	///
	/// Connector per Service→Service hop:
	///   RelOrder = 1-based index in hop sequence (topologically ordered)
	///   Label = integrationName (integration-scoped flow)
	/// </summary>
	public async Task GenerateDynamicCoreAsync(
		C4ILGenerationRequest request,
		string integrationName,
		IList<Service> services,
		List<(int SourceServiceId, int TargetServiceId)> serviceHops,
		C4ILGenerationResult result,
		Guid correlationId)
	{
		var generationKey = $"gen:dynamic:{request.DiagramSetId}:{request.IntegrationId}";
		var diagram = new C4DiagramModel
		{
			C4DiagramSetId = request.DiagramSetId,
			DiagramType = C4DiagramType.Dynamic,
			DiagramState = C4DiagramState.Published,
			Name = $"{integrationName} — Flow",
			GenerationKey = generationKey,
			IsGenerated = true,
			IsShared = true,
			ScopeEntityType = (int)C4ScopeEntityType.Integration,
			ScopeEntityId = request.IntegrationId
		};

		var (diagramId, wasCreated) = await UpsertDiagramAsync(request.DiagramSetId, diagram, correlationId);
		if (wasCreated)
		{
			result.DiagramsCreated++;
		}
		else
		{
			result.DiagramsUpdated++;
		}

		// Build one node per distinct service that participates in this integration.
		// Deduplicate by ServiceId in case a service is listed multiple times.
		var distinctServices = services
			.Where(s => s.ServiceId.HasValue)
			.GroupBy(s => s.ServiceId!.Value)
			.Select(g => g.First())
			.ToList();

		var nodeIdByServiceId = new Dictionary<int, int>();
		var allNodes = new List<C4DiagramNodeModel>();

		foreach (var svc in distinctServices)
		{
			var serviceId = svc.ServiceId!.Value;
			var node = BuildGeneratedNode(
				diagramId,
				null,
				$"svc_{serviceId}",
				svc.Name,
				C4ElementKind.Container,
				C4NodeEntityType.Service,
				serviceId,
				$"gen:node:dynamic:{request.DiagramSetId}:{serviceId}");
			var nodeId = await UpsertNodeAsync(node, correlationId);
			node.C4DiagramNodeId = nodeId;
			nodeIdByServiceId[serviceId] = nodeId;
			allNodes.Add(node);
		}

		// Build one connector per Service→Service hop in topologically-ordered sequence.
		// RelOrder = 1-based position in the hop list.
		// Label = integrationName on every connector (integration-scoped flow).
		var stepIndex = 1;
		// stepIndex only advances when a connector is written. Skipped hops therefore leave no
		// gaps, and RelOrder stays 1, 2, 3 and so on.
		foreach (var (srcServiceId, tgtServiceId) in serviceHops)
		{
			// A hop whose service has no id-bearing entry in the list has no node, so it gets no
			// connector.
			if (!nodeIdByServiceId.TryGetValue(srcServiceId, out var sourceNodeId) ||
				!nodeIdByServiceId.TryGetValue(tgtServiceId, out var targetNodeId))
			{
				continue; // Skip if either endpoint has no node
			}

			var connector = new C4DiagramConnectorModel
			{
				C4DiagramId = diagramId,
				SourceC4DiagramNodeId = sourceNodeId,
				TargetC4DiagramNodeId = targetNodeId,
				RelOrder = stepIndex,
				Label = integrationName
			};
			await _diagramRepository.InsertConnectorAsync(connector, correlationId);
			stepIndex++;
		}

		// Layout only on first creation — preserve user rearrangements on subsequent upserts.
		if (wasCreated)
		{
			var noBoundaries = new List<C4DiagramBoundaryModel>();
			_layoutService.AssignLayout(allNodes, noBoundaries, C4DiagramType.Dynamic);
			foreach (var node in allNodes)
			{
				await _nodeRepository.UpdateAsync(node, correlationId);
			}
		}

		result.GeneratedDiagrams.Add(new C4ILGeneratedDiagramSummary
		{
			DiagramId = diagramId,
			Name = diagram.Name,
			Level = "Dynamic",
			DiagramType = (int)C4DiagramType.Dynamic,
			WasCreated = wasCreated
		});
	}

	// -------------------------------------------------------------------------
	// Core per-level methods
	// -------------------------------------------------------------------------

	/// <summary>
	/// Persists the L0 diagram given a pre-derived system list and pre-derived system-pair flows.
	/// GenerationKey = gen:l0:{setId}:{integrationId}.
	/// System nodes use GenerationKey = gen:node:l0:{setId}:{systemId}.
	/// A connector is inserted for each system pair whose endpoints both have nodes in the diagram.
	/// </summary>
	public async Task GenerateL0CoreAsync(
		C4ILGenerationRequest request,
		string integrationName,
		List<Model.Config.System> systems,
		HashSet<(int SourceSystemId, int TargetSystemId)> systemFlows,
		C4ILGenerationResult result,
		Guid correlationId)
	{
		var generationKey = $"gen:l0:{request.DiagramSetId}:{request.IntegrationId}";
		var diagram = new C4DiagramModel
		{
			C4DiagramSetId = request.DiagramSetId,
			DiagramType = C4DiagramType.L0,
			DiagramState = C4DiagramState.Published,
			Name = $"{integrationName} — System Landscape",
			GenerationKey = generationKey,
			IsGenerated = true,
			IsShared = true,
			ScopeEntityType = (int)C4ScopeEntityType.Integration,
			ScopeEntityId = request.IntegrationId
		};

		var (diagramId, wasCreated) = await UpsertDiagramAsync(request.DiagramSetId, diagram, correlationId);
		if (wasCreated)
		{
			result.DiagramsCreated++;
		}
		else
		{
			result.DiagramsUpdated++;
		}

		// Build node per system
		var nodeIdBySystemId = new Dictionary<int, int>();
		var allNodes = new List<C4DiagramNodeModel>();
		foreach (var sys in systems)
		{
			// The filter above guarantees that SystemId is set.
			var systemId = sys.SystemId!.Value;
			var node = BuildGeneratedNode(
				diagramId,
				null,
				$"sys_{systemId}",
				sys.Name!,
				C4ElementKind.System,
				C4NodeEntityType.System,
				systemId,
				$"gen:node:l0:{request.DiagramSetId}:{systemId}");
			var nodeId = await UpsertNodeAsync(node, correlationId);
			node.C4DiagramNodeId = nodeId;
			nodeIdBySystemId[systemId] = nodeId;
			allNodes.Add(node);
		}

		// Add connectors between known nodes
		foreach (var (srcSystemId, tgtSystemId) in systemFlows)
		{
			// Flows whose endpoints have no node in this diagram are skipped rather than written
			// as dangling connectors.
			if (nodeIdBySystemId.TryGetValue(srcSystemId, out var srcNodeId) &&
				nodeIdBySystemId.TryGetValue(tgtSystemId, out var tgtNodeId))
			{
				var connector = new C4DiagramConnectorModel
				{
					C4DiagramId = diagramId,
					SourceC4DiagramNodeId = srcNodeId,
					TargetC4DiagramNodeId = tgtNodeId
				};
				await _diagramRepository.InsertConnectorAsync(connector, correlationId);
			}
		}

		// Layout only on first creation — preserve user rearrangements on subsequent upserts.
		if (wasCreated)
		{
			var noBoundaries = new List<C4DiagramBoundaryModel>();
			_layoutService.AssignLayout(allNodes, noBoundaries, C4DiagramType.L0);
			foreach (var node in allNodes)
			{
				await _nodeRepository.UpdateAsync(node, correlationId);
			}
		}

		result.GeneratedDiagrams.Add(new C4ILGeneratedDiagramSummary
		{
			DiagramId = diagramId,
			Name = diagram.Name,
			Level = "L0",
			DiagramType = (int)C4DiagramType.L0,
			WasCreated = wasCreated
		});
	}

	// -------------------------------------------------------------------------
	// L2 — Per-System Service Detail
	// -------------------------------------------------------------------------

	private async Task GenerateL2Async(
		C4ILGenerationRequest request,
		C4ILGenerationResult result,
		CancellationToken ct,
		Guid correlationId)
	{
		var integration = _integrationManager.GetById(request.IntegrationId, false);
		if (integration == null)
		{
			return;
		}

		var integrationServices = LoadServicesWithRelations(request.IntegrationId);

		// Derive service-level flow pairs (both participating)
		var serviceFlows = DeriveServiceFlowPairs(integrationServices);

		// Group services by system
		var servicesBySystem = new Dictionary<int, (string SystemName, List<Service> Services)>();
		foreach (var svc in integrationServices)
		{
			// Services without an id or without a system appear in no L2 diagram.
			if (!svc.ServiceId.HasValue || svc.System?.SystemId is not { } sysId)
			{
				continue;
			}

			var sysName = svc.System.Name ?? $"System {sysId}";
			if (!servicesBySystem.TryGetValue(sysId, out var entry))
			{
				entry = (sysName, []);
				servicesBySystem[sysId] = entry;
			}

			// Duplicate service rows are reduced to one node per service id within each system.
			// The first row's name is used.
			if (!entry.Services.Any(s => s.ServiceId == svc.ServiceId))
			{
				entry.Services.Add(svc);
			}
		}

		await GenerateL2CoreAsync(request, servicesBySystem, serviceFlows, result, correlationId);
	}

	/// <summary>
	/// Persists one L2 diagram per system that has participating services.
	/// GenerationKey = gen:l2:{setId}:{systemId}.
	/// Boundary per system = gen:boundary:l2:{setId}:{systemId}.
	/// Elements keyed by gen:node:l2:{setId}:{serviceId}.
	///
	/// <paramref name="serviceFlows"/> is the complete flat set of (sourceServiceId, targetServiceId)
	/// pairs derived for the full integration. Only pairs where BOTH services belong to this
	/// system's participating set are inserted into this diagram -- this scopes relations to the
	/// correct C4 level (C4 Level 2 Containers show only in-system connections).
	/// </summary>
	public async Task GenerateL2CoreAsync(
		C4ILGenerationRequest request,
		Dictionary<int, (string SystemName, List<Service> Services)> servicesBySystem,
		HashSet<(int SourceServiceId, int TargetServiceId)> serviceFlows,
		C4ILGenerationResult result,
		Guid correlationId)
	{
		foreach (var (systemId, (systemName, systemServices)) in servicesBySystem.OrderBy(kvp => kvp.Key))
		{
			var generationKey = $"gen:l2:{request.DiagramSetId}:{systemId}";
			var diagram = new C4DiagramModel
			{
				C4DiagramSetId = request.DiagramSetId,
				DiagramType = C4DiagramType.L2,
				DiagramState = C4DiagramState.Published,
				Name = $"{systemName} — Containers",
				GenerationKey = generationKey,
				IsGenerated = true,
				IsShared = true,
				ScopeEntityType = (int)C4ScopeEntityType.System,
				ScopeEntityId = systemId
			};

			var (diagramId, wasCreated) = await UpsertDiagramAsync(request.DiagramSetId, diagram, correlationId);
			if (wasCreated)
			{
				result.DiagramsCreated++;
			}
			else
			{
				result.DiagramsUpdated++;
			}

			// Create the system boundary
			var boundaryAlias = $"sys_{systemId}";
			var systemBoundary = new C4DiagramBoundaryModel
			{
				C4DiagramId = diagramId,
				Alias = boundaryAlias,
				DisplayName = systemName,
				BoundaryType = (int)C4DiagramBoundaryType.Enterprise,
				GenerationKey = $"gen:boundary:l2:{request.DiagramSetId}:{systemId}",
				BoundaryOrder = 0
			};
			var boundaryId = await UpsertBoundaryAsync(systemBoundary, correlationId);
			systemBoundary.C4DiagramBoundaryId = boundaryId;

			// Create nodes for each service in this system's L2 diagram
			var nodeIdByServiceId = new Dictionary<int, int>();
			var allNodes = new List<C4DiagramNodeModel>();
			foreach (var svc in systemServices)
			{
				var serviceId = svc.ServiceId!.Value;
				var node = BuildGeneratedNode(
					diagramId,
					boundaryId,
					$"svc_{serviceId}",
					svc.Name,
					C4ElementKind.Container,
					C4NodeEntityType.Service,
					serviceId,
					$"gen:node:l2:{request.DiagramSetId}:{serviceId}");
				var nodeId = await UpsertNodeAsync(node, correlationId);
				node.C4DiagramNodeId = nodeId;
				nodeIdByServiceId[serviceId] = nodeId;
				allNodes.Add(node);
			}

			// Build the set of service IDs that belong to this system so we can
			// restrict flows to pairs where both endpoints are inside this diagram.
			// Without this filter every L2 diagram would bleed in relations to services
			// that belong to entirely different systems -- violating C4 level boundaries.
			var systemServiceIds = new HashSet<int>(systemServices.Select(s => s.ServiceId!.Value));

			// Add connectors -- only for pairs where BOTH endpoints belong to this system.
			// The flat serviceFlows set contains pairs from all systems in the integration;
			// filtering here ensures each L2 diagram only shows its own relations.
			foreach (var pair in serviceFlows)
			{
				var srcServiceId = pair.SourceServiceId;
				var tgtServiceId = pair.TargetServiceId;

				// serviceFlows spans every system. For example, pair (10,30) with 10 in system 1
				// and 30 in system 2 appears in neither system's L2 diagram.
				if (!systemServiceIds.Contains(srcServiceId) || !systemServiceIds.Contains(tgtServiceId))
				{
					continue;
				}

				if (nodeIdByServiceId.TryGetValue(srcServiceId, out var srcNodeId) &&
					nodeIdByServiceId.TryGetValue(tgtServiceId, out var tgtNodeId))
				{
					var connector = new C4DiagramConnectorModel
					{
						C4DiagramId = diagramId,
						SourceC4DiagramNodeId = srcNodeId,
						TargetC4DiagramNodeId = tgtNodeId
					};
					await _diagramRepository.InsertConnectorAsync(connector, correlationId);
				}
			}

			// Layout only on first creation — preserve user rearrangements on subsequent upserts.
			if (wasCreated)
			{
				var boundaries = new List<C4DiagramBoundaryModel> { systemBoundary };
				_layoutService.AssignLayout(allNodes, boundaries, C4DiagramType.L2);
				foreach (var node in allNodes)
				{
					await _nodeRepository.UpdateAsync(node, correlationId);
				}
				await _boundaryRepository.UpdateAsync(systemBoundary, correlationId);
			}

			result.GeneratedDiagrams.Add(new C4ILGeneratedDiagramSummary
			{
				DiagramId = diagramId,
				Name = diagram.Name,
				Level = "L2",
				DiagramType = (int)C4DiagramType.L2,
				WasCreated = wasCreated
			});
		}
	}

	// -------------------------------------------------------------------------
	// Private: upsert helpers
	// -------------------------------------------------------------------------

	private async Task<(int DiagramId, bool WasCreated)> UpsertDiagramAsync(
		int setId,
		C4DiagramModel newDiagram,
		Guid correlationId)
	{
		// Diagrams are matched by set id and generation key. On a match, only the metadata is
		// overwritten and every connector of the diagram is deleted. Each level must therefore
		// re-insert all of its connectors on every run; connectors are never matched individually.
		var existing = await _diagramRepository.GetByGenerationKeyAsync(setId, newDiagram.GenerationKey!);
		if (existing != null)
		{
			// Update metadata but preserve canvas layout
			existing.Name = newDiagram.Name;
			existing.DiagramType = newDiagram.DiagramType;
			existing.IsGenerated = newDiagram.IsGenerated;
			existing.IsShared = newDiagram.IsShared;
			existing.ScopeEntityType = newDiagram.ScopeEntityType;
			existing.ScopeEntityId = newDiagram.ScopeEntityId;
			await _diagramRepository.UpdateAsync(existing, correlationId);

			// Delete existing connectors to re-derive them from the current entity model.
			await _diagramRepository.DeleteConnectorsByDiagramIdAsync(existing.C4DiagramId, correlationId);
			// Nodes are keyed by GenerationKey — we rely on upsert per node below.
			return (existing.C4DiagramId, false);
		}

		var inserted = await _diagramRepository.InsertAsync(newDiagram, correlationId);
		return (inserted.C4DiagramId, true);
	}

	private async Task<int> UpsertNodeAsync(C4DiagramNodeModel newNode, Guid correlationId)
	{
		// Nodes are looked up per diagram, so the same generation key in two different diagrams
		// refers to two separate rows.
		var existing = await _nodeRepository.GetByGenerationKeyAsync(newNode.C4DiagramId, newNode.GenerationKey);
		if (existing != null)
		{
			// Preserve canvas position and size (user layout)
			newNode.X = existing.X;
			newNode.Y = existing.Y;
			newNode.Width = existing.Width;
			newNode.Height = existing.Height;
			// Copying the existing id makes the following UpdateAsync overwrite the stored row
			// rather than insert a second one. X, Y, Width, Height and NodeOrder are carried over
			// so a user's manual layout survives regeneration.
			newNode.C4DiagramNodeId = existing.C4DiagramNodeId;
			newNode.NodeOrder = existing.NodeOrder;
			await _nodeRepository.UpdateAsync(newNode, correlationId);
			return existing.C4DiagramNodeId;
		}

		return await _nodeRepository.InsertAsync(newNode, correlationId);
	}

	private async Task<int> UpsertBoundaryAsync(C4DiagramBoundaryModel newBoundary, Guid correlationId)
	{
		var existing = await _boundaryRepository.GetByGenerationKeyAsync(newBoundary.C4DiagramId, newBoundary.GenerationKey);
		if (existing != null)
		{
			// Preserve canvas position (user layout)
			newBoundary.X = existing.X;
			newBoundary.Y = existing.Y;
			newBoundary.Width = existing.Width;
			newBoundary.Height = existing.Height;
			// Same rule as for nodes: the id and the canvas geometry come from the stored
			// boundary, and everything else is taken from the freshly built model.
			newBoundary.C4DiagramBoundaryId = existing.C4DiagramBoundaryId;
			await _boundaryRepository.UpdateAsync(newBoundary, correlationId);
			return existing.C4DiagramBoundaryId;
		}

		return await _boundaryRepository.InsertAsync(newBoundary, correlationId);
	}

	// -------------------------------------------------------------------------
	// Private: data access helpers
	// -------------------------------------------------------------------------

	/// <summary>
	/// Loads all services for an integration with outbound service relations EAGER-loaded.
	/// </summary>
	private IList<Service> LoadServicesWithRelations(int integrationId)
	{
		var services = _serviceManager.GetAllByIntegrationId(integrationId);
		foreach (var svc in services)
		{
			// Relations are loaded for each service and assigned onto it, because every Derive
			// method reads ServiceRelationsOutbound. A null value is treated as having no edges.
			svc.ServiceRelationsOutbound = _serviceManager.GetAllServiceRelations(svc, svc.IsOutboundWithinSystem);
		}

		return services;
	}

	/// <summary>
	/// Builds a C4DiagramNode for a generated element (integration, service, or system).
	/// </summary>
	private static C4DiagramNodeModel BuildGeneratedNode(
		int diagramId,
		int? boundaryId,
		string alias,
		string displayName,
		C4ElementKind elementKind,
		C4NodeEntityType entityType,
		int entityId,
		string generationKey)
	{
		// Every generated node is tied to its repository entity by type and id, and is matched on
		// later runs by its generation key.
		return new C4DiagramNodeModel
		{
			C4DiagramId = diagramId,
			C4DiagramBoundaryId = boundaryId,
			Alias = alias,
			DisplayName = displayName,
			C4ElementKind = elementKind,
			RepositoryEntityType = entityType,
			RepositoryEntityId = entityId,
			GenerationKey = generationKey,
			LifecycleState = GeneratedNodeLifecycleState
		};
	}
}
