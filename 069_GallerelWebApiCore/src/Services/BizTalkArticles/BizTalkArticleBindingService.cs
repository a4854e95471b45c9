/*
 * Links each planned article of a run to Repository entities, diagram nodes and End Points, and
 * returns one sorted link list per generation key along with the warnings. ResolveAsync builds a
 * RunState for the call and sends each document to one of four binders based on its generation
 * key. Each binder collects links in a local list and ends with Store, which writes the distinct,
 * ordered links into the shared result. Every lookup goes through the support seam and is cached
 * on the RunState, so a node, Service, message type, application or End Point index is queried at
 * most once per run. ResolveApplicationSystemsAsync works on its own: it merges stored
 * application-to-System choices with newly requested ones.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.BizTalk.Articles.Rendering;
using Gallerel.Libraries.Core.BizTalk.Articles.Routing;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Binds the Articles of a run to the Repository and the infrastructure model - Grounding plan -> run. The
/// <see cref="IBizTalkArticleBindingSupport">support</see> seams carry the SQL; everything else is pure
/// mapping, so the binding rules are testable without a database.
/// </summary>
public sealed class BizTalkArticleBindingService : IBizTalkArticleBindingService {

    /// <summary>
    /// Every query, lookup and creation goes through this seam. No per-run data is kept on the
    /// service itself, because each ResolveAsync call builds a fresh RunState.
    /// </summary>
    private readonly IBizTalkArticleBindingSupport _support;
    private readonly ILogger<BizTalkArticleBindingService> _logger;

    /// <summary>
    /// The per-run working state threaded through the binders.
    /// </summary>
    private sealed class RunState(BizTalkArticleRunContext context,
        BizTalkEnvironmentModel model,
        BizTalkArticleBindingResult result,
        BizTalkRunTopology topology,
        bool bindRepository,
        bool bindResources,
        bool bindNodes,
        bool bindEndPoints) {

        /// <summary>
        /// These inputs and switches are fixed when the RunState is built. During the run only
        /// Result, the End Point index and the caches below change.
        /// </summary>
        public BizTalkArticleRunContext Context { get; } = context;
        public BizTalkEnvironmentModel Model { get; } = model;
        public BizTalkArticleBindingResult Result { get; } = result;
        public BizTalkRunTopology Topology { get; } = topology;
        /// <summary>
        /// BindRepository gates the Integration, Service, message type and System links. Service
        /// resolution also runs when only BindResources is set, because Resource links are found
        /// through Services.
        /// </summary>
        public bool BindRepository { get; } = bindRepository;
        public bool BindResources { get; } = bindResources;
        public bool BindNodes { get; } = bindNodes;
        public bool BindEndPoints { get; } = bindEndPoints;

        /// <summary>The active End Points of the Log Agent source - resolved and indexed on first use.</summary>
        public BizTalkEndPointIndex? EndPoints { get; set; }

        /// <summary>The End Points already linked for this document.</summary>
        public HashSet<int> LinkedEndPointIds { get; } = [];

        /// <summary>Topology node binding key -> Repository Service id (cache - one per distinct node).</summary>
        public Dictionary<string, int?> ServiceIdByNodeKey { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Repository Service id -> Resource ids (cache).</summary>
        public Dictionary<int, List<int>> ResourceIdsByServiceId { get; } = [];

        /// <summary>Message type name -> Repository message type id (cache).</summary>
        public Dictionary<string, int?> MessageTypeIdByName { get; } = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Application name -> the Repository System the documents of the Application are linked to.</summary>
        public Dictionary<string, int?> SystemIdByApplication { get; } = new(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BizTalkArticleBindingService"/> class.
    /// </summary>
    /// <param name="support">The SQL seams.</param>
    /// <param name="logger">The logger.</param>
    public BizTalkArticleBindingService(IBizTalkArticleBindingSupport support,
        ILogger<BizTalkArticleBindingService> logger) {
        _support = support ?? throw new ArgumentNullException(nameof(support));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc/>
    public async Task<BizTalkArticleBindingResult> ResolveAsync(BizTalkArticleRunContext context,
        BizTalkEnvironmentModel model,
        BizTalkRouteIndex routes,
        IReadOnlyList<BizTalkPlannedDocument> articles,
        BizTalkArticleGenerationRequest request,
        BizTalkRunTopology topology,
        CancellationToken ct = default) {

        // This one result collects links and warnings for every article and is the only thing
        // returned.
        var result = new BizTalkArticleBindingResult();
        // Nodes and Resources are both bound only when a diagram set is present. AddNodeLinksAsync
        // relies on this when it dereferences DiagramSetId with the null-forgiving operator.
        var bindNodes = context.DiagramSetId.HasValue;
        // A request that leaves BindEndPoints null gets the request type's default.
        var bindEndPoints = request.BindEndPoints;

        // Repository binding always links existing entities. The run's Repository-artifacts flag
        // only lets the support create missing Integrations and Services.
        var state = new RunState(context,
            model,
            result,
            topology,
            bindRepository: true,
            bindResources: context.DiagramSetId.HasValue,
            bindNodes,
            bindEndPoints);

        // Articles are bound in list order. Because the caches live on the shared state, later
        // articles reuse lookups made by earlier ones.
        foreach (var planned in articles) {
            // Cancellation is checked only between articles, outside the try, so it ends the whole
            // run instead of becoming a warning. The token is not passed to the binders.
            ct.ThrowIfCancellationRequested();

            try {
                // Any key other than the three grounding constants is treated as a building block.
                switch (planned.Document.Kind) {
                    case GeneratedSectionCatalog.IntegrationKind:
                        await BindIntegrationAsync(state, routes, planned);
                        break;
                    case GeneratedSectionCatalog.EntryPointKind:
                        await BindEntryPointAsync(state, planned);
                        break;
                    case GeneratedSectionCatalog.ApplicationKind:
                        await BindApplicationOverviewAsync(state, planned);
                        break;
                    default:
                        // A building block - bound to the End Points running it.
                        await BindBuildingBlockAsync(state, planned);
                        break;
                }
            } catch (Exception ex) {
                // A failed binding leaves the Article empty rather than failing the whole run.
                _logger.LogWarning(ex, "BizTalk Article '{Title}': the links could not be bound.",
                    planned.Document.Title);
                // Store is each binder's last step, so a failing article gets no entry in
                // LinksByGenerationKey. Cache entries and LinkedEndPointIds added before the
                // failure are kept.
                result.Warnings.Add($"'{planned.Document.Title}': the links could not be bound: {ex.Message}");
            }
        }

        // Documents skipped by a binder's early return also have no entry here. That is different
        // from a document that was bound but got zero links.
        return result;
    }

    /// <inheritdoc/>
    public async Task<Dictionary<string, BizTalkApplicationSystemMapping>> ResolveApplicationSystemsAsync(
        IReadOnlyDictionary<string, int>? stored,
        IEnumerable<BizTalkApplicationSystemRequest>? requested,
        bool createIfMissing,
        Guid correlationId,
        ICollection<string> warnings) {

        // Only warnings is required. A null stored or requested collection is treated as empty.
        ArgumentNullException.ThrowIfNull(warnings);

        // The answers already stored on this Article - resolved back to names (a Repository System may be
        // renamed after the choice)
        var names = new Dictionary<int, string?>();
        // Application keys are compared case-insensitively, so a requested "APP" replaces a stored
        // "App".
        var result = new Dictionary<string, BizTalkApplicationSystemMapping>(StringComparer.OrdinalIgnoreCase);

        // A stored choice whose System no longer exists is dropped without a warning. The System
        // name is always re-read, so a renamed System shows its current name.
        foreach (var (applicationName, systemId) in stored ?? new Dictionary<string, int>()) {
            var systemName = SystemNameOf(systemId);

            if (systemName is not null) {
                result[applicationName] = new BizTalkApplicationSystemMapping {
                    ApplicationName = applicationName,
                    SystemId = systemId,
                    SystemName = systemName
                };
            }
        }

        // The new grounding of this request - an explicit Id wins; a name creates a missing System (Setup)
        foreach (var grounding in (requested ?? []).Where(g => g is not null && !string.IsNullOrWhiteSpace(g.ApplicationName))) {
            // Requested names are trimmed before they are used as keys. Stored keys are used as
            // they are.
            var applicationName = grounding.ApplicationName.Trim();

            // A positive SystemId wins and is kept only if that System exists; the name is then
            // ignored. For example, id 7 that does not exist with name "Sales" gives null. An id
            // of zero, a negative id or no id with "Sales" resolves by name, creating the System
            // when createIfMissing is set. A blank name gives null.
            int? systemId = grounding.SystemId is > 0
                ? SystemNameOf(grounding.SystemId.Value) is not null
                    ? grounding.SystemId
                    : null
                : string.IsNullOrWhiteSpace(grounding.SystemName)
                    ? null
                    : await _support.ResolveGroundingSystemIdAsync(grounding.SystemName, createIfMissing, correlationId);

            // An id returned by name resolution is checked for a name as well, so only Systems
            // that can be named end up in the result.
            var systemName = systemId.HasValue ? SystemNameOf(systemId.Value) : null;

            if (systemId is null || systemName is null) {
                // The warning names the reference the caller actually gave: "#12" for an id, or
                // the quoted trimmed name.
                var requestedReference = grounding.SystemId is > 0
                    ? "#" + grounding.SystemId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)
                    : "'" + grounding.SystemName?.Trim() + "'";

                // The wording depends on whether a stored mapping for the application survives.
                // Skipping this request keeps that stored mapping.
                warnings.Add($"Grounding of '{applicationName}': the Repository System {requestedReference} does not exist, so the documents keep " +
                    (result.ContainsKey(applicationName) ? "the System they store" : "the System named after the application") + ".");

                continue;
            }

            // A valid request replaces any stored mapping. For duplicate application names, the
            // last request wins.
            result[applicationName] = new BizTalkApplicationSystemMapping {
                ApplicationName = applicationName,
                SystemId = systemId.Value,
                SystemName = systemName
            };
        }

        return result;

        // The current name of a Repository System - null when it does not exist (looked up once per id)
        string? SystemNameOf(int id) {
            // Missing Systems are cached as null too, so a missing id is queried only once per
            // call.
            if (!names.TryGetValue(id, out var name)) {
                name = _support.SystemNameOf(id);
                names[id] = name;
            }

            return name;
        }
    }

    /// <summary>Binds a document describing a route.</summary>
    private async Task BindIntegrationAsync(RunState state,
        BizTalkRouteIndex routes,
        BizTalkPlannedDocument planned) {

        // Without a definition the document is not stored at all.
        if (planned.Definition is null) {
            return;
        }

        var links = new List<GeneratedDocumentLink>();
        var portNodes = new List<BizTalkTopologyNodeDto>();
        var serviceIds = new List<int>();
        var relations = new List<(int ProvidedServiceId, int UsingServiceId)>();
        var messageTypeNames = new List<string>();

        // Route ids are deduplicated ordinally. Ids the route index cannot find are skipped
        // without a warning.
        var routeIds = (planned.Definition.RouteIds ?? [])
            .Distinct(StringComparer.Ordinal);

        foreach (var routeId in routeIds) {
            var route = routes.Find(routeId);

            if (route is null) {
                continue;
            }

            // Message types and End Point links are gathered before the subscriber check. A route
            // whose subscriber is missing still contributes them.
            messageTypeNames.AddRange(route.MessageTypes);

            // The End Points of the route's receive ports and subscriber
            await AddRouteEndPointLinksAsync(state, links, route);

            // The subscriber
            var subscriberNode = await FindNodeAsync(state,
                route.SubscriberApplicationName,
                SubscriberNodeType(route.SubscriberKind),
                route.SubscriberName);

            // When the subscriber node is missing, the route's sources are not examined, so none
            // of its Services or relations are added.
            if (subscriberNode is null) {
                state.Result.Warnings.Add(
                    $"'{planned.Document.Title}': the {route.SubscriberKind} '{route.SubscriberName}' was not found in the topology of '{route.SubscriberApplicationName}', so it was not bound.");
                continue;
            }

            portNodes.Add(subscriberNode);

            // Services are resolved only if Repository or Resource links will use them; otherwise
            // the subscriber keeps no Service.
            int? subscriberServiceId = state.BindRepository || state.BindResources
                ? await ResolveServiceAsync(state, subscriberNode)
                : null;

            if (subscriberServiceId.HasValue) {
                serviceIds.Add(subscriberServiceId.Value);
            }

            // The sources - the Services of their Receive Locations
            foreach (var source in route.Sources.Where(s => s.Exists)) {
                // Every existing source pairs its Receive Location Services with the subscriber
                // Service. For example, sources with Services 3 and 5 and subscriber 8 give
                // relations (3,8) and (5,8).
                foreach (var (node, serviceId) in await ReceiveLocationServicesAsync(state,
                    source.ReceivePortName,
                    source.ApplicationName)) {

                    portNodes.Add(node);

                    if (serviceId.HasValue) {
                        serviceIds.Add(serviceId.Value);

                        // Source Service -> Subscriber Service
                        if (subscriberServiceId.HasValue) {
                            relations.Add((serviceId.Value, subscriberServiceId.Value));
                        }
                    }
                }
            }
        }

        // Sorted distinct ids keep the Service list passed to EnsureIntegration, and the links
        // made from it, in a stable order.
        var c4ServiceIds = serviceIds
            .Distinct()
            .OrderBy(id => id)
            .ToList();

        // The Integration is matched by document title. It receives the distinct Services, the
        // distinct relations and a description naming the Log Agent.
        if (state.BindRepository) {
            // The Integration itself - existing by name, or created (only when the Repository artifacts are generated)
            var integrationId = _support.EnsureIntegration(planned.Document.Title,
                string.Format(System.Globalization.CultureInfo.InvariantCulture,
                    "Documented by the BizTalk Integration Article '{0}' (Log Agent {1}).",
                    planned.Document.Title,
                    state.Model.LogAgentName),
                c4ServiceIds,
                relations.Distinct().ToList(),
                state.Context.GenerateGallerelRepositoryArtifacts,
                state.Context.CorrelationId);

            // IntegrationsBound counts only Integrations that came back with an id.
            if (integrationId.HasValue) {
                links.Add(new GeneratedDocumentLink(ArticleLinkEntityType.Integration, integrationId.Value));
                state.Result.IntegrationsBound++;
            } else if (!state.Context.GenerateGallerelRepositoryArtifacts) {
                state.Result.Warnings.Add(
                    $"'{planned.Document.Title}': no Repository Integration of that name exists and the run does not generate Repository artifacts, so none was linked.");
            }

            // The Services of the route
            links.AddRange(c4ServiceIds.Select(id => new GeneratedDocumentLink(ArticleLinkEntityType.Service, id)));

            // The message types the route moves - only existing ones are linked
            foreach (var messageTypeName in messageTypeNames
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Distinct(StringComparer.OrdinalIgnoreCase)) {

                // Misses are cached as null, so a message type that is absent from the Repository
                // is not queried again this run.
                if (!state.MessageTypeIdByName.TryGetValue(messageTypeName, out var messageTypeId)) {
                    messageTypeId = _support.FindMessageTypeId(messageTypeName);
                    state.MessageTypeIdByName[messageTypeName] = messageTypeId;
                }

                if (messageTypeId.HasValue) {
                    links.Add(new GeneratedDocumentLink(ArticleLinkEntityType.MessageType, messageTypeId.Value));
                }
            }
        }

        // Resource and node links do not depend on Repository binding; each checks its own switch.
        AddResourceLinks(state, links, c4ServiceIds);
        await AddNodeLinksAsync(state, links, portNodes);
        Store(state, planned, links);
    }

    /// <summary>Binds an Entry Point document to its receive port and locations.</summary>
    private async Task BindEntryPointAsync(RunState state,
        BizTalkPlannedDocument planned) {

        // With no receive port name, the Entry Point is not stored.
        if (string.IsNullOrEmpty(planned.ReceivePortName)) {
            return;
        }

        var links = new List<GeneratedDocumentLink>();
        var nodes = new List<BizTalkTopologyNodeDto>();

        var portNode = await FindNodeAsync(state, planned.ApplicationName, "ReceivePort", planned.ReceivePortName);

        // A missing port node adds a warning, but its Receive Locations are still looked up and
        // bound.
        if (portNode is null) {
            state.Result.Warnings.Add(
                $"'{planned.Document.Title}': the receive port '{planned.ReceivePortName}' was not found in the topology of '{planned.ApplicationName}', so it was not bound.");
        } else {
            nodes.Add(portNode);
        }

        var serviceIds = new List<int>();

        foreach (var (node, serviceId) in await ReceiveLocationServicesAsync(state,
            planned.ReceivePortName,
            planned.ApplicationName)) {

            nodes.Add(node);

            if (serviceId.HasValue) {
                serviceIds.Add(serviceId.Value);
            }
        }

        // The links are the Services of its port and locations
        var c4ServiceIds = serviceIds
            .Distinct()
            .OrderBy(id => id)
            .ToList();

        // The port has no Service of its own here; only the Services of its Receive Locations are
        // linked.
        if (state.BindRepository) {
            links.AddRange(c4ServiceIds.Select(id => new GeneratedDocumentLink(ArticleLinkEntityType.Service, id)));
        }

        AddResourceLinks(state, links, c4ServiceIds);
        await AddNodeLinksAsync(state, links, nodes);

        if (state.BindEndPoints) {
            // End Points are matched by application and receive port name.
            AddEndPointLinks(state, links, (await EndPointsAsync(state))
                .OfReceivePort(planned.ApplicationName, planned.ReceivePortName));
        }

        Store(state, planned, links);
    }

    /// <summary>
    /// Binds a building block document to the End Points running the orchestration, send port or
    /// receive port it documents.
    /// </summary>
    private async Task BindBuildingBlockAsync(RunState state,
        BizTalkPlannedDocument planned) {

        // Only orchestrations, send ports and receive ports are bound. Other kinds, and runs
        // without End Point binding, return without storing the document.
        if (!state.BindEndPoints || string.IsNullOrEmpty(planned.ArtifactName) || planned.BlockKind is not (
            BizTalkBuildingBlockKind.Orchestration or BizTalkBuildingBlockKind.SendPort or BizTalkBuildingBlockKind.ReceivePort)) {

            return;
        }

        var endPoints = await EndPointsAsync(state);

        // The end points running the artifact
        var endPointIds = planned.BlockKind switch {
            BizTalkBuildingBlockKind.ReceivePort => endPoints.OfReceivePort(planned.ApplicationName, planned.ArtifactName),
            BizTalkBuildingBlockKind.SendPort => endPoints.OfSendPort(planned.ApplicationName, planned.ArtifactName),
            _ => endPoints.OfOrchestration(planned.ApplicationName, planned.ArtifactName)
        };

        var links = new List<GeneratedDocumentLink>();
        AddEndPointLinks(state, links, endPointIds);

        Store(state, planned, links);
    }

    /// <summary>The End Point links of a message route - its receive ports and its subscriber.</summary>
    private async Task AddRouteEndPointLinksAsync(RunState state,
        List<GeneratedDocumentLink> links,
        BizTalkRouteModel route) {

        // When End Point binding is off, this returns before the index is built, so no Log Agent
        // warning is raised.
        if (!state.BindEndPoints) {
            return;
        }

        var endPoints = await EndPointsAsync(state);

        var endPointIds = new List<int>();

        // Only sources marked as existing contribute End Points, matching the Service binding in
        // BindIntegrationAsync.
        foreach (var source in route.Sources.Where(s => s.Exists)) {
            endPointIds.AddRange(endPoints.OfReceivePort(source.ApplicationName, source.ReceivePortName));
        }

        switch (route.SubscriberKind) {
            case BizTalkRouteSubscriberKind.SendPort:
                endPointIds.AddRange(endPoints.OfSendPort(route.SubscriberApplicationName, route.SubscriberName));
                break;

            // Group members are found from the model's send ports by group name, ignoring case.
            // Each member is matched under its own application, not the subscriber's.
            case BizTalkRouteSubscriberKind.SendPortGroup:
                // The end points of the group's member send ports
                foreach (var sendPort in state.Model.SendPorts.Where(sp => sp.SendPortGroupNames.Contains(route.SubscriberName, StringComparer.OrdinalIgnoreCase))) {
                    endPointIds.AddRange(endPoints.OfSendPort(sendPort.ApplicationName, sendPort.Name));
                }

                break;

            case BizTalkRouteSubscriberKind.Orchestration:
                // The full orchestration name is preferred when present; otherwise the short
                // subscriber name is used.
                endPointIds.AddRange(endPoints.OfOrchestration(route.SubscriberApplicationName, route.SubscriberFullName ?? route.SubscriberName));
                break;
        }

        AddEndPointLinks(state, links, endPointIds);
    }

    /// <summary>Adds the distinct End Point links of a set of End Point ids.</summary>
    private static void AddEndPointLinks(RunState state,
        List<GeneratedDocumentLink> links,
        IEnumerable<int> endPointIds) {

        // Distinct applies only within this batch; Store removes repeats across batches.
        // LinkedEndPointIds is run-wide, so it gathers End Points across all documents.
        foreach (var endPointId in endPointIds.Distinct()) {
            links.Add(new GeneratedDocumentLink(ArticleLinkEntityType.EndPoint, endPointId));
            state.LinkedEndPointIds.Add(endPointId);
        }
    }

    /// <summary>The active End Points of the run's Log Agent source - resolved and indexed once per run.</summary>
    private async Task<BizTalkEndPointIndex> EndPointsAsync(RunState state) {

        // An Empty index is cached too, so the missing-source warning is added at most once per
        // run.
        if (state.EndPoints is not null) {
            return state.EndPoints;
        }

        // The topology decides whether the Log Agent is an active source. A null source means no
        // End Point can match.
        var sourceId = await state.Topology.LogAgentSourceIdAsync();

        if (sourceId is null) {
            state.Result.Warnings.Add(
                $"The End Points of Log Agent '{state.Model.LogAgentName}' could not be matched: it is not an active BizTalk environment, so no End Point was linked.");

            return state.EndPoints = BizTalkEndPointIndex.Empty;
        }

        // The support's End Points for the source are indexed once here and reused for every
        // document in the run.
        state.EndPoints = BizTalkEndPointIndex.From(_support.ActiveEndPointsOfSource(sourceId.Value));
        _logger.LogDebug("BizTalk Article run: {Count} End Points of Log Agent source {SourceId} indexed.",
            state.EndPoints.Count,
            sourceId.Value);

        return state.EndPoints;
    }

    /// <summary>Binds an Application Overview document to its Repository System and its topology node.</summary>
    private async Task BindApplicationOverviewAsync(RunState state,
        BizTalkPlannedDocument planned) {

        // With no application name, the overview is not stored.
        if (string.IsNullOrEmpty(planned.ApplicationName)) {
            return;
        }

        var links = new List<GeneratedDocumentLink>();

        if (state.BindRepository) {
            // The Repository System named by the Grounding, else the System named after the application
            var systemId = planned.Systems
                .FirstOrDefault(s => string.Equals(s.ApplicationName, planned.ApplicationName, StringComparison.OrdinalIgnoreCase))?.SystemId;

            // The cache also stores null misses. Every later overview of the same application then
            // gets null without a query, and each one adds its own warning.
            if (systemId is null && !state.SystemIdByApplication.TryGetValue(planned.ApplicationName, out systemId)) {
                systemId = _support.FindSystemId(planned.ApplicationName);
                state.SystemIdByApplication[planned.ApplicationName] = systemId;
            }

            if (systemId.HasValue) {
                links.Add(new GeneratedDocumentLink(ArticleLinkEntityType.System, systemId.Value));
            } else {
                state.Result.Warnings.Add(
                    $"'{planned.Document.Title}': no Repository System is named '{planned.ApplicationName}' (Grounding creates one), so none was linked.");
            }
        }

        // The application node only
        var applicationNode = await FindNodeAsync(state, planned.ApplicationName, "Application", planned.ApplicationName);
        // The node link is attempted even without Repository binding. A missing application node
        // adds no warning.
        await AddNodeLinksAsync(state, links, applicationNode is null ? [] : [applicationNode]);

        Store(state, planned, links);
    }

    // ----------------------------------------------------------------------
    //   Resolution
    // ----------------------------------------------------------------------

    /// <summary>
    /// The Services of the Receive Locations hosting a receive port, paired with the topology node each is
    /// bound to.
    /// </summary>
    private async Task<List<(BizTalkTopologyNodeDto Node, int? ServiceId)>> ReceiveLocationServicesAsync(RunState state,
        string receivePortName,
        string? applicationName) {

        var result = new List<(BizTalkTopologyNodeDto Node, int? ServiceId)>();

        // The receive port is matched on name alone, ignoring case; the first match in the model
        // is used. No match yields an empty list.
        var receivePort = state.Model.ReceivePorts.FirstOrDefault(p =>
            string.Equals(p.Name, receivePortName, StringComparison.OrdinalIgnoreCase));

        foreach (var location in receivePort?.Locations ?? []) {
            var locationNode = await FindNodeAsync(state,
                applicationName ?? receivePort?.ApplicationName,
                "ReceiveLocation",
                location.Name);

            // Locations with no topology node are skipped without a warning.
            if (locationNode is null) {
                continue;
            }

            int? serviceId = state.BindRepository || state.BindResources
                ? await ResolveServiceAsync(state, locationNode)
                : null;

            result.Add((locationNode, serviceId));
        }

        return result;
    }

    /// <summary>The Resource links of a batch of distinct Services.</summary>
    private void AddResourceLinks(RunState state,
        List<GeneratedDocumentLink> links,
        IEnumerable<int> serviceIds) {

        if (!state.BindResources) {
            return;
        }

        foreach (var serviceId in serviceIds) {
            // Resource lists are cached per Service, so Services shared across documents are
            // queried once.
            if (!state.ResourceIdsByServiceId.TryGetValue(serviceId, out var resourceIds)) {
                resourceIds = _support.ResourceIdsOfService(serviceId);
                state.ResourceIdsByServiceId[serviceId] = resourceIds;
            }

            links.AddRange(resourceIds.Select(id => new GeneratedDocumentLink(ArticleLinkEntityType.Resource, id)));
        }
    }

    /// <summary>The Topology Navigator links of a batch of distinct topology nodes.</summary>
    private async Task AddNodeLinksAsync(RunState state,
        List<GeneratedDocumentLink> links,
        IReadOnlyCollection<BizTalkTopologyNodeDto> topologyNodes) {

        // Empty batches make no call. BindNodes implies DiagramSetId is set, because both come
        // from the same check in ResolveAsync.
        if (!state.BindNodes || topologyNodes.Count == 0) {
            return;
        }

        // Nodes are deduplicated before the support maps them to diagram node ids.
        var nodeIds = await _support.ResolveNodeIdsAsync(state.Context.DiagramSetId!.Value,
            topologyNodes.Distinct().ToList());

        links.AddRange(nodeIds.Select(id => new GeneratedDocumentLink(ArticleLinkEntityType.Node, id)));
    }

    /// <summary>Stores the distinct links of a bound document.</summary>
    private static void Store(RunState state,
        BizTalkPlannedDocument planned,
        IEnumerable<GeneratedDocumentLink> links) {

        // Links are ordered by entity type, then id. A later document with the same generation key
        // replaces the earlier entry.
        state.Result.LinksByGenerationKey[planned.Document.GenerationKey] = links
            .Distinct()
            .OrderBy(l => l.EntityType)
            .ThenBy(l => l.EntityId)
            .ToList();
    }

    /// <summary>The Service of a topology node - resolved once per distinct node.</summary>
    private async Task<int?> ResolveServiceAsync(RunState state,
        BizTalkTopologyNodeDto node) {

        // The binding key is built by the persistence service and cached case-insensitively. Nodes
        // that produce the same key share one Service.
        var key = BizTalkC4PersistenceService.BuildTopologyNodeBindingKey(node);

        if (state.ServiceIdByNodeKey.TryGetValue(key, out var serviceId)) {
            return serviceId;
        }

        // A resolution failure becomes a warning and a cached null. The node is not retried, and
        // the rest of the document still binds.
        try {
            serviceId = await _support.ResolveServiceIdAsync(node,
                state.Context.GenerateGallerelRepositoryArtifacts,
                state.Context.CorrelationId);
        } catch (Exception ex) {
            _logger.LogWarning(ex, "Could not resolve the Service of BizTalk {NodeType} '{Label}'.",
                node.NodeType, node.Label);
            state.Result.Warnings.Add(
                $"The Service of {node.NodeType} '{node.Label}' could not be resolved: {ex.Message}");
            serviceId = null;
        }

        state.ServiceIdByNodeKey[key] = serviceId;
        return serviceId;
    }

    /// <summary>Finds the topology node counterpart of an artifact.</summary>
    private static Task<BizTalkTopologyNodeDto?> FindNodeAsync(RunState state,
        string? applicationName,
        string nodeType,
        string? label) {

        // Node lookup is delegated to the run's topology. A null result means no counterpart was
        // found.
        return state.Topology.FindNodeAsync(applicationName, nodeType, label);
    }

    /// <summary>The topology node type of a routing table subscriber kind.</summary>
    private static string SubscriberNodeType(BizTalkRouteSubscriberKind kind) {
        // Unknown subscriber kinds fall back to the enum member's name as the node type.
        return kind switch {
            BizTalkRouteSubscriberKind.SendPort => "SendPort",
            BizTalkRouteSubscriberKind.SendPortGroup => "SendPortGroup",
            BizTalkRouteSubscriberKind.Orchestration => "Orchestration",
            _ => kind.ToString()
        };
    }
}
