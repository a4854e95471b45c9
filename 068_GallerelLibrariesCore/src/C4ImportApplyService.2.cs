/*
 * Turns C4 markup into a stored diagram. ApplyAsync parses the markup and matches its elements
 * against in-memory lists of services, systems, domains, integrations and contracts. It then
 * checks the caller's conflict resolutions and creates the diagram shell. A private ApplyContext
 * carries the request, the match results and the growing alias-to-ID maps through the steps, which
 * must run in this order: boundaries, containers and components, actors, layout, connectors,
 * auto-links. Later steps only see what earlier steps recorded: nodes find their boundary through
 * IDs stored by the boundary step, and connectors find their endpoints through node IDs stored by
 * the node steps. Elements marked CreateNew are saved through the managers before their nodes are
 * inserted, after their names are checked against existing records and against names reserved
 * earlier in the same run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Microsoft.Extensions.Logging;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Orchestrates the complete import-apply pipeline for a C4 diagram.
/// Creates the diagram shell, boundaries, nodes, and connectors in a
/// deterministic order that respects foreign-key dependencies.
/// </summary>
public class C4ImportApplyService : IC4ImportApplyService
{
    #region Constants

    /// <summary>
    /// BuildImportedNode uses these as a provisional grid for container, component and contract
    /// nodes. There are four columns spaced 220 apart from X 200, rows spaced 100 apart from Y 250,
    /// and every node is 180 by 80. These values are written on insert and later replaced, either
    /// by imported geometry or by the layout service.
    /// </summary>
    private const int ImportNodeWidth = 180;
    private const int ImportNodeHeight = 80;
    private const int ImportGridSpacingX = 220;
    private const int ImportGridSpacingY = 100;
    private const int ImportGridStartX = 200;
    private const int ImportGridStartY = 250;
    private const int ImportGridCols = 4;

    #endregion

    #region Fields

    /// <summary>
    /// The diagram service stores the diagram shell, connectors and links, and loads target
    /// diagrams for link-type suggestions. The two repositories insert and later update boundary
    /// and node rows.
    /// </summary>
    private readonly IC4DiagramService _diagramService;
    private readonly C4DiagramBoundaryRepository _boundaryRepository;
    private readonly C4DiagramNodeRepository _nodeRepository;
    private readonly IC4LayoutService _layoutService;
    /// <summary>
    /// The managers save entities created for CreateNew resolutions. The integration manager also
    /// saves overrides written onto existing integrations.
    /// </summary>
    private readonly ServiceManager _serviceManager;
    private readonly SystemManager _systemManager;
    private readonly DomainManager _domainManager;
    private readonly IntegrationManager _integrationManager;
    /// <summary>
    /// These lists are handed to each matching service and are also read directly. They are used to
    /// check that UseExisting IDs exist and that CreateNew names are not taken.
    /// ApplyIntegrationOverride changes items of _integrations in place before saving them.
    /// </summary>
    private readonly IList<Service> _services;
    private readonly IList<Model.Config.System> _systems;
    private readonly List<Domain> _domains;
    private readonly IList<Integration> _integrations;
    private readonly IList<Contract> _contracts;
    /// <summary>
    /// Both loggers may be null. LogApplyTelemetry returns early without _logger, and
    /// _matchingLogger is only passed through to the matching service.
    /// </summary>
    private readonly ILogger<C4ImportApplyService> _logger;
    private readonly ILogger<C4ImportMatchingService> _matchingLogger;
    /// <summary>
    /// This is optional. When set, CreateAutoLinksAsync only links to diagrams that the resolver
    /// returns as navigation targets for the set.
    /// </summary>
    private readonly IC4DiagramResolver? _diagramResolver;

    #endregion

    #region Nested class — ApplyContext

    /// <summary>
    /// Mutable state bag shared across the apply pipeline steps.
    /// Eliminates repeated parameter passing and state access patterns.
    /// </summary>
    private sealed class ApplyContext
    {
        /// <summary>
        /// The context is built once per ApplyAsync call, after the diagram shell exists. Every
        /// step therefore shares the same maps, lists and result object.
        /// </summary>
        public ApplyContext(
            C4ImportApplyRequest request,
            C4ImportModel parsedDiagram,
            C4ImportValidationResult validationResult,
            Dictionary<string, C4ImportConflictResolution> resolutionLookup,
            C4DiagramModel createdDiagram,
            IReadOnlyDictionary<string, string> boundaryQualifiedNames,
            Guid importCorrelationId,
            IReadOnlyDictionary<string, int>? iconComponentTypeMap = null)
        {
            Request = request;
            ParsedDiagram = parsedDiagram;
            ValidationResult = validationResult;
            ResolutionLookup = resolutionLookup;
            CreatedDiagram = createdDiagram;
            BoundaryQualifiedNames = boundaryQualifiedNames;
            ImportCorrelationId = importCorrelationId;
            IconComponentTypeMap = iconComponentTypeMap;
            // Because the diagram ID is stamped here, the returned result carries it even when no
            // nodes, connectors or links end up being created.
            Result.C4DiagramId = createdDiagram.C4DiagramId;
        }

        public C4ImportApplyRequest Request { get; }
        public C4ImportModel ParsedDiagram { get; }
        public C4ImportValidationResult ValidationResult { get; }
        public Dictionary<string, C4ImportConflictResolution> ResolutionLookup { get; }
        public C4DiagramModel CreatedDiagram { get; }
        public Guid ImportCorrelationId { get; }
        public IReadOnlyDictionary<string, int>? IconComponentTypeMap { get; }
        public IReadOnlyDictionary<string, string> BoundaryQualifiedNames { get; }
        public C4ImportApplyResult Result { get; } = new();

        /// <summary>Maps boundary alias → diagram boundary ID.</summary>
        public Dictionary<string, int> BoundaryToBoundaryId { get; } =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Maps alias → (entityType, diagramNodeId).</summary>
        public Dictionary<string, (int EntityType, int EntityId)> AliasToEntity { get; } =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Normalized names of entities that will be created later in this same apply run.
        /// Prevents pre-insert duplicate checks from misclassifying earlier imported aliases.
        /// </summary>
        public HashSet<string> ReservedCreateNames { get; } =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>Maps (entityType, entityId) → diagram node ID. Deduplicates entity-backed nodes.</summary>
        public Dictionary<(C4NodeEntityType EntityType, int EntityId), int> InsertedEntityNodes { get; } = new();

        /// <summary>Tracks all nodes created in this import, keyed by entity type, entity ID, and node ID.</summary>
        public List<(int EntityType, int? EntityId, int NodeId)> CreatedNodes { get; } = new();

        /// <summary>All nodes inserted during this import, for layout assignment.</summary>
        public List<C4DiagramNodeModel> AllInsertedNodes { get; } = new();

        /// <summary>All boundaries inserted during this import, for layout assignment.</summary>
        public List<C4DiagramBoundaryModel> AllInsertedBoundaries { get; } = new();
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Creates a new instance of <see cref="C4ImportApplyService"/>.
    /// </summary>
    public C4ImportApplyService(
        IC4DiagramService diagramService,
        C4DiagramBoundaryRepository boundaryRepository,
        C4DiagramNodeRepository nodeRepository,
        IC4LayoutService layoutService,
        ServiceManager serviceManager,
        SystemManager systemManager,
        DomainManager domainManager,
        IntegrationManager integrationManager,
        IList<Service> services,
        IList<Model.Config.System> systems,
        List<Domain> domains,
        IList<Integration> integrations,
        IList<Contract> contracts,
        ILogger<C4ImportApplyService>? logger = null,
        ILogger<C4ImportMatchingService>? matchingLogger = null,
        IC4DiagramResolver? diagramResolver = null)
    {
        // Every collaborator except the two loggers and the diagram resolver is required. A null
        // argument throws ArgumentNullException before the instance exists.
        _diagramService = diagramService ?? throw new ArgumentNullException(nameof(diagramService));
        _boundaryRepository = boundaryRepository ?? throw new ArgumentNullException(nameof(boundaryRepository));
        _nodeRepository = nodeRepository ?? throw new ArgumentNullException(nameof(nodeRepository));
        _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
        _serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
        _systemManager = systemManager ?? throw new ArgumentNullException(nameof(systemManager));
        _domainManager = domainManager ?? throw new ArgumentNullException(nameof(domainManager));
        _integrationManager = integrationManager ?? throw new ArgumentNullException(nameof(integrationManager));
        _services = services ?? throw new ArgumentNullException(nameof(services));
        _systems = systems ?? throw new ArgumentNullException(nameof(systems));
        _domains = domains ?? throw new ArgumentNullException(nameof(domains));
        _integrations = integrations ?? throw new ArgumentNullException(nameof(integrations));
        _contracts = contracts ?? throw new ArgumentNullException(nameof(contracts));
        _logger = logger;
        _matchingLogger = matchingLogger;
        _diagramResolver = diagramResolver;
    }

    #endregion

    #region IC4ImportApplyService

    /// <inheritdoc />
    public async Task<C4ImportApplyResult> ApplyAsync(
        C4ImportApplyRequest request,
        Guid correlationId,
        IReadOnlyDictionary<string, int>? iconComponentTypeMap = null)
    {
        // Only the request is checked. The correlation ID is passed to the diagram insert and
        // becomes ImportCorrelationId for every later write.
        ArgumentNullException.ThrowIfNull(request);

        // The stopwatch covers the whole run, from parsing through auto-linking, and feeds the
        // durationMs telemetry field.
        var applyStopwatch = System.Diagnostics.Stopwatch.StartNew();

        // Resolve diagram type hint — DiagramTypeOverride takes priority over DiagramLevel.
        var diagramTypeHint = ResolveParserHint(request);

        // Parse with hint so the diagram keyword is resolved correctly.
        var parser = C4FormatParserFactory.GetParser(request.SourceFormat);
        // DrawIo sources handled by the DrawIo parser get the three flow-splitting options. Their
        // hint falls back to Container when neither an override nor a defined DiagramLevel exists.
        // Other formats pass the hint only when one exists; otherwise the parser infers the
        // diagram type from the markup.
        var parsedDiagram = request.SourceFormat == C4SourceFormat.DrawIo && parser is DrawioC4Parser drawioParser
            ? drawioParser.Parse(
                request.MermaidMarkup,
                diagramTypeHint ?? C4DiagramType.Container,
                request.DrawioSplitFlowOnNewLine,
                request.DrawioSplitFlowOnComma,
                request.DrawioSplitFlowOnSemicolon)
            : diagramTypeHint.HasValue
                ? parser.Parse(request.MermaidMarkup, diagramTypeHint.Value)
                : parser.Parse(request.MermaidMarkup);

        // Apply user override if provided — bypasses keyword guessing entirely.
        parsedDiagram.DiagramType = request.DiagramTypeOverride ?? parsedDiagram.DiagramType;

        // Run full matching + validation
        var matchingService = new C4ImportMatchingService(
            _services,
            _systems,
            _domains,
            _integrations,
            _contracts,
            _matchingLogger
        );
        // The validation result lists matches per alias and entity kind, plus the subject
        // candidates used for scope. Every later step reads its matches from it by alias.
        var validationResult = matchingService.Validate(parsedDiagram);

        // Aliases are keyed case-insensitively. Two resolutions whose aliases differ only in case
        // make ToDictionary throw an ArgumentException before anything is written by this service.
        var resolutionLookup = request.ConflictResolutions
            .ToDictionary(r => r.ImportAlias, r => r, StringComparer.OrdinalIgnoreCase);

        // Validate that all resolutions referencing existing entities point to real records.
        ValidateConflictResolutions(resolutionLookup, validationResult);

        // Resolve the scope entity for the diagram. Session can provide it explicitly, otherwise derive from analysis.
        var (scopeEntityType, scopeEntityId) = ResolveScope(request, parsedDiagram, validationResult);

        // Step 1 — Create the diagram shell. The session flow can pass the intended scope explicitly.
        var createdDiagram = await CreateDiagramAsync(request, parsedDiagram, scopeEntityType, scopeEntityId, correlationId);

        // Build shared mutable context for pipeline steps
        var ctx = new ApplyContext(
            request,
            parsedDiagram,
            validationResult,
            resolutionLookup,
            createdDiagram,
            C4ImportRepositoryNamingHelper.BuildBoundaryQualifiedNames(parsedDiagram),
            correlationId,
            iconComponentTypeMap
        );

        // Step 2 — Boundaries (parent-first order handled by parser)
        await ProcessBoundariesAsync(ctx);

        // Step 3 — Containers → create/resolve services/systems and insert nodes
        await ProcessContainersAsync(ctx);

        // Step 4 — Actors → create/resolve systems and insert nodes
        await ProcessActorsAsync(ctx);

        // Step 4b — Assign layout positions before connectors.
        // DrawIo imports preserve the source geometry so the first opened diagram matches
        // the uploaded architecture rather than applying a generic C4 grid.
        if (request.PreserveImportedGeometry && HasImportedGeometry(ctx.Request, ctx.ParsedDiagram))
        {
            // Imported geometry is kept only when the caller asks for it and the DrawIo source has
            // at least one container or boundary with an X value; otherwise the layout service
            // places everything. Either way, positions are settled before any connector is
            // inserted.
            await ApplyImportedGeometryAsync(ctx);
        }
        else
        {
            await AssignDefaultLayoutAsync(ctx);
        }

        // Step 5 — Relationships → create connectors
        await CreateConnectorsAsync(ctx);

        // Step 6 — Auto-create links from inserted nodes to existing diagrams in the same set.
        await CreateAutoLinksAsync(ctx);

        // Telemetry is reached only when every step completed. An exception from any step skips
        // the stopwatch stop and the log entry.
        applyStopwatch.Stop();
        LogApplyTelemetry(ctx, request, applyStopwatch.ElapsedMilliseconds);

        // By this point the result holds the diagram ID, the names of created domains, systems,
        // services and integrations, the skipped relationship count with warnings, and the created
        // link count.
        return ctx.Result;
    }

    #endregion

    #region Telemetry

    private void LogApplyTelemetry(ApplyContext ctx, C4ImportApplyRequest request, long durationMs)
    {
        if (_logger is null)
        {
            return;
        }

        // nodesByEntityType counts inserted nodes per enum name of their entity type.
        // nullEntityLookupCount counts nodes with no repository entity ID, such as external None
        // nodes or contract nodes without a matched contract.
        var nodeCount = ctx.AllInsertedNodes.Count;
        var nodesByEntityType = ctx.AllInsertedNodes
            .GroupBy(n => n.RepositoryEntityType.ToString())
            .ToDictionary(g => g.Key, g => g.Count());
        var nullEntityLookupCount = ctx.AllInsertedNodes.Count(n => n.RepositoryEntityId is null);

        _logger.LogInformation(
            "C4 import apply: diagramSetId={DiagramSetId} diagramName={DiagramName} nodesCreated={NodesCreated} nodesByEntityType={@NodesByEntityType} nullEntityLookupCount={NullEntityLookupCount} durationMs={DurationMs}",
            request.C4DiagramSetId,
            request.DiagramName,
            nodeCount,
            nodesByEntityType,
            nullEntityLookupCount,
            durationMs);
    }

    #endregion

    #region Pipeline steps

    private async Task<C4DiagramModel> CreateDiagramAsync(
        C4ImportApplyRequest request, C4ImportModel parsedDiagram, int? scopeEntityType, int? scopeEntityId, Guid correlationId)
    {
        // A DiagramMode value that is not a defined enum member falls back to
        // InteractiveLinkDiagram. DiagramState, by contrast, is cast directly from the request
        // value.
        var mode = Enum.IsDefined(typeof(C4DiagramMode), request.DiagramMode)
            ? (C4DiagramMode)request.DiagramMode
            : C4DiagramMode.InteractiveLinkDiagram;

        // The diagram type comes from the parsed model, which ApplyAsync has already overwritten
        // with any DiagramTypeOverride. Both scope fields are null for diagram types that
        // ResolveScope leaves unscoped.
        var diagram = new C4DiagramModel
        {
            Name = request.DiagramName,
            C4DiagramSetId = request.C4DiagramSetId,
            DiagramType = parsedDiagram.DiagramType,
            DiagramState = (C4DiagramState)request.DiagramState,
            DiagramMode = mode,
            ScopeEntityType = scopeEntityType,
            ScopeEntityId = scopeEntityId
        };

        return await _diagramService.InsertAsync(diagram, correlationId);
    }

    /// <summary>
    /// The override is returned first, then DiagramLevel when it is a defined C4DiagramType value,
    /// and otherwise null. For example, with no override and an undefined DiagramLevel the hint is
    /// null, so non-DrawIo parsers infer the type themselves and DrawIo parsing uses Container.
    /// </summary>
    private static C4DiagramType? ResolveParserHint(C4ImportApplyRequest request)
    {
        if (request.DiagramTypeOverride.HasValue)
        {
            return request.DiagramTypeOverride.Value;
        }

        if (Enum.IsDefined(typeof(C4DiagramType), request.DiagramLevel))
        {
            return (C4DiagramType)request.DiagramLevel;
        }

        return null;
    }

    /// <summary>
    /// Picks the scope entity stored on the diagram. Diagram types other than Container and
    /// Component get no scope. Otherwise the caller's subject is used when both its type and ID are
    /// supplied, the sole subject candidate is used when there is exactly one, and no scope is used
    /// when there are none. Two or more candidates with no explicit subject throw here, before the
    /// diagram shell is created.
    /// </summary>
    private static (int? ScopeEntityType, int? ScopeEntityId) ResolveScope(
        C4ImportApplyRequest request,
        C4ImportModel parsedDiagram,
        C4ImportValidationResult validationResult)
    {
        // Only Container and Component diagrams carry scope.
        var requiresScope = parsedDiagram.DiagramType is C4DiagramType.Container
            or C4DiagramType.Component;

        if (!requiresScope)
        {
            return (null, null);
        }

        // When the session interactive flow has already resolved a subject, trust that selection.
        if (request.SelectedSubjectEntityType.HasValue && request.SelectedSubjectEntityId.HasValue)
        {
            // A subject with only one of its type or ID set is ignored, and the candidates decide
            // instead.
            return (request.SelectedSubjectEntityType.Value, request.SelectedSubjectEntityId.Value);
        }

        var candidates = validationResult.SubjectCandidates;

        if (candidates.Count == 1)
        {
            var only = candidates[0];
            return (only.EntityType, only.EntityId);
        }

        if (candidates.Count == 0)
        {
            // No candidates — subject may not have been resolved yet. Proceed without scope.
            return (null, null);
        }

        // Multiple candidates require an explicit subject selection before applying.
        var kindLabel = parsedDiagram.DiagramType == C4DiagramType.Container ? "System" : "Service";
        // The message labels the candidates as System for Container diagrams and Service
        // otherwise, which here means Component diagrams. It quotes every candidate name.
        throw new C4ImportApplyValidationException(
            $"Multiple {kindLabel} subject candidates found for this {parsedDiagram.DiagramType} diagram " +
            $"({string.Join(", ", candidates.Select(c => $"'{c.EntityName}'"))}). " +
            $"Please select the intended subject entity before importing.");
    }

    /// <summary>
    /// Inserts one boundary row per parsed boundary, in parser order, and resolves each to a domain
    /// unless it is the subject shell. The alias-to-ID entry is recorded so later boundaries,
    /// containers, components, contracts and actors can point at it.
    /// </summary>
    private async Task ProcessBoundariesAsync(ApplyContext ctx)
    {
        foreach (var boundary in ctx.ParsedDiagram.Boundaries)
        {
            var isSubjectBoundary = IsSubjectBoundary(ctx, boundary);
            var boundaryMatch = FindMatch(ctx.ValidationResult, boundary.Alias, C4ImportEntityKind.Domain);
            var boundaryResolution = GetResolution(ctx.ResolutionLookup, boundary.Alias);
            int? domainId = null;
            var targetDomainName = ResolveTargetName(boundaryResolution, boundary.Name);

            // Subject boundaries represent the diagram's own scope entity, so they are stored with
            // a null DomainId and never cause a domain to be created.
            if (!isSubjectBoundary)
            {
                // The domain ID comes from a UseExisting resolution or from an exact match with no
                // resolution. It stays null when the alias has no Domain match at all, even under
                // UseExisting, because ResolveEntityId returns null without a match.
                domainId = ResolveEntityId(boundaryMatch, boundaryResolution);

                // CreateNew with no existing domain: persist a lightweight external context stub.
                if (!domainId.HasValue &&
                    boundaryResolution != null &&
                    boundaryResolution.Resolution == C4ImportConflictResolutionType.CreateNew)
                {
                    // The duplicate check runs before the reservation. A second alias in this run
                    // asking to create the same domain name, compared case-insensitively,
                    // therefore throws instead of saving a second domain.
                    EnsureCreateNameDoesNotExist(ctx, C4ImportEntityKind.Domain, targetDomainName, boundary.Alias);
                    ReserveCreateName(ctx, C4ImportEntityKind.Domain, targetDomainName);
                    var newDomain = new Domain
                    {
                        Name = targetDomainName,
                        IsActive = true,
                        ComponentTypeId = boundaryResolution.ComponentTypeId,
                        DefaultBoundaryType = boundaryResolution.DefaultBoundaryType,
                        DefaultTypeLabel = boundaryResolution.DefaultTypeLabel
                    };
                    // The manager's Save is synchronous. The DomainId of the returned record
                    // becomes the boundary's domain reference.
                    var saved = _domainManager.Save(newDomain, ctx.ImportCorrelationId);
                    domainId = saved.DomainId;
                    ctx.Result.CreatedDomains.Add(targetDomainName);
                }
            }

            // The display name is the resolution's trimmed TargetName when present, otherwise the
            // parsed name. Unlike nodes, boundaries never take the matched domain's stored name or
            // a boundary-qualified name.
            var dbBoundary = new C4DiagramBoundaryModel
            {
                C4DiagramId = ctx.CreatedDiagram.C4DiagramId,
                DomainId = domainId,
                IsSubjectBoundary = isSubjectBoundary,
                BoundaryType = (int)boundary.BoundaryType,
                Alias = boundary.Alias,
                DisplayName = targetDomainName,
                Description = boundary.Description
            };

            // Resolve parent boundary FK (process parent-before-child order from parser)
            if (!string.IsNullOrEmpty(boundary.ParentAlias)
                && ctx.BoundaryToBoundaryId.TryGetValue(boundary.ParentAlias, out var parentBoundaryId))
            {
                // Only parents inserted earlier in this loop can be found. A ParentAlias naming a
                // later or unknown boundary leaves the parent ID unset without raising an error.
                dbBoundary.ParentC4DiagramBoundaryId = parentBoundaryId;
            }

            // The new ID is copied back onto the model. The geometry or layout step later in the
            // run can then update this same row.
            var insertedBoundaryId = await _boundaryRepository.InsertAsync(dbBoundary, ctx.ImportCorrelationId);
            dbBoundary.C4DiagramBoundaryId = insertedBoundaryId;
            // The indexer overwrites on a repeated alias, compared case-insensitively, so children
            // and nodes bind to the last boundary inserted under that alias.
            ctx.BoundaryToBoundaryId[boundary.Alias] = insertedBoundaryId;
            ctx.AllInsertedBoundaries.Add(dbBoundary);
        }
    }

    /// <summary>
    /// A boundary is the subject shell only when all three hold: the parser flagged it as a
    /// candidate, the diagram has both scope fields, and a subject candidate names this alias
    /// case-insensitively with the same entity type and ID as the scope. Diagrams without scope
    /// therefore never get a subject boundary.
    /// </summary>
    private static bool IsSubjectBoundary(ApplyContext ctx, C4ImportBoundary boundary)
    {
        if (!boundary.IsSubjectShellCandidate)
        {
            return false;
        }

        var scopeEntityType = ctx.CreatedDiagram.ScopeEntityType;
        var scopeEntityId = ctx.CreatedDiagram.ScopeEntityId;

        if (!scopeEntityType.HasValue || !scopeEntityId.HasValue)
        {
            return false;
        }

        return ctx.ValidationResult.SubjectCandidates.Exists(candidate =>
            string.Equals(candidate.BoundaryAlias, boundary.Alias, StringComparison.OrdinalIgnoreCase)
            && candidate.EntityType == scopeEntityType.Value
            && candidate.EntityId == scopeEntityId.Value);
    }

    /// <summary>
    /// Walks parsed containers in parser order and routes each one. Component-level elements go to
    /// the integration path, aliases with a Contract match go to the contract path, and the rest
    /// become service or system nodes. serviceIndex is shared by all three paths and advances only
    /// when a node is actually inserted, so grid slots stay contiguous.
    /// </summary>
    private async Task ProcessContainersAsync(ApplyContext ctx)
    {
        var serviceIndex = 0;

        foreach (var container in GetAllContainers(ctx.ParsedDiagram))
        {
            // Component-level elements are handled as integration-backed component nodes.
            if (C4DiagramHelper.IsComponentLevel(container.C4ElementKind))
            {
                serviceIndex = await ProcessComponentNodeAsync(ctx, container, serviceIndex);
                continue;
            }

            // Contracts → insert as C4NodeEntityType.Contract node
            var contractMatch = FindMatch(ctx.ValidationResult, container.Alias, C4ImportEntityKind.Contract);
            if (contractMatch is not null)
            {
                serviceIndex = await ProcessContractNodeAsync(ctx, container, contractMatch, serviceIndex);
                continue;
            }

            // The match is looked up under the Service kind even for containers that end up as
            // systems. ResolveContainerEntityType then decides between System and Service.
            var match = FindMatch(ctx.ValidationResult, container.Alias, C4ImportEntityKind.Service);
            var resolution = GetResolution(ctx.ResolutionLookup, container.Alias);

            // Determine entity type and ID
            var entityType = ResolveContainerEntityType(container, match, resolution);
            // Without a Service match this yields null even under UseExisting. The container then
            // either gets a created entity under CreateNew or becomes an external None node.
            var entityId = ResolveEntityId(match, resolution);

            // Resolve boundary ID. Boundary context is now a side concern, not the node itself.
            int? boundaryId = null;
            if (!string.IsNullOrEmpty(container.BoundaryAlias)
                && ctx.BoundaryToBoundaryId.TryGetValue(container.BoundaryAlias, out var bId))
            {
                boundaryId = bId;
            }

            // The name is taken from, in order: the resolution's TargetName, the matched entity's
            // name for UseExisting or an unresolved exact match, a boundary-qualified name, and
            // finally the parsed name.
            var targetContainerName = ResolveEntityTargetName(
                ctx,
                resolution,
                match,
                C4ImportEntityKind.Service,
                container.Alias,
                container.Name);

            // CreateNew with no existing entity: create a lightweight entity record and use its ID.
            if (!entityId.HasValue && resolution?.Resolution == C4ImportConflictResolutionType.CreateNew)
            {
                // Under CreateNew the new record follows the resolved entity type. Systems get a
                // name, a description and an active flag. Services also get technology, container
                // type and component type. Resolution values take priority over parsed values in
                // both cases.
                if (entityType == C4NodeEntityType.System)
                {
                    EnsureCreateNameDoesNotExist(ctx, C4ImportEntityKind.System, targetContainerName, container.Alias);
                    ReserveCreateName(ctx, C4ImportEntityKind.System, targetContainerName);
                    var newSystem = new Model.Config.System
                    {
                        Name = targetContainerName,
                        Description = !string.IsNullOrEmpty(resolution.Description) ? resolution.Description : container.Description,
                        IsActive = true
                    };
                    // The returned record's ID links the node to the new entity. The target name
                    // is also added to the result's list of created systems or services.
                    var savedSystem = _systemManager.Save(newSystem, ctx.ImportCorrelationId);
                    entityId = savedSystem.SystemId;
                    ctx.Result.CreatedSystems.Add(targetContainerName);
                }
                else
                {
                    EnsureCreateNameDoesNotExist(ctx, C4ImportEntityKind.Service, targetContainerName, container.Alias);
                    ReserveCreateName(ctx, C4ImportEntityKind.Service, targetContainerName);
                    var newService = new Model.Config.Service
                    {
                        Name = targetContainerName,
                        Description = !string.IsNullOrEmpty(resolution.Description) ? resolution.Description : container.Description,
                        C4Technology = ResolveContainerTechnology(resolution, container),
                        C4ContainerType = ResolveContainerType(resolution, container),
                        ComponentTypeId = resolution.ComponentTypeId,
                        IsActive = true
                    };
                    var savedService = _serviceManager.Save(newService, ctx.ImportCorrelationId);
                    entityId = savedService.ServiceId;
                    ctx.Result.CreatedServices.Add(targetContainerName);
                }
            }
            else if (!entityId.HasValue)
            {
                // EndExternal: external technology containers have no repository entity.
                // They render as external C4 containers on the diagram without a subject link.
                entityType = C4NodeEntityType.None;
            }

            // Resolve icon from upload map — uses ComponentType.Id which is the authoritative source.
            var iconTypeId = ResolveIconTypeId(ctx, container.Alias, resolution?.ComponentTypeId ?? match?.ComponentTypeId);

            // Context-level diagrams show containers at system level.
            var effectiveElementKind = IsContextLevel(ctx.Request.DiagramTypeOverride ?? ctx.ParsedDiagram.DiagramType)
                ? PromoteToSystemLevel(container.C4ElementKind)
                : container.C4ElementKind;

            // The node's description and technology follow the same precedence as the created
            // entity: the resolution first, the parsed container second. A whitespace-only
            // technology override is ignored.
            var effectiveDescription = !string.IsNullOrEmpty(resolution?.Description) ? resolution.Description : container.Description;
            var effectiveTechnology = ResolveContainerTechnology(resolution, container);

            // The grid slot comes from serviceIndex before it is advanced. The node is built even
            // when it will be dropped as a duplicate just below.
            var node = BuildImportedNode(
                ctx.CreatedDiagram.C4DiagramId,
                boundaryId,
                container.Alias,
                targetContainerName,
                effectiveDescription,
                effectiveTechnology,
                entityType,
                entityId,
                effectiveElementKind,
                iconTypeId,
                serviceIndex);

            // Entity deduplication — reuse existing node when the same entity admits multiple aliases.
            if (entityId.HasValue
                && ctx.InsertedEntityNodes.TryGetValue((entityType, entityId.Value), out var existingNodeId))
            {
                // An entity already on the diagram under another alias gets no second node. This
                // alias maps to the first node, so connectors from either alias meet on it, and
                // serviceIndex does not move. The key includes the entity type, so a system and a
                // service that share a numeric ID stay separate.
                ctx.AliasToEntity[container.Alias] = ((int)entityType, existingNodeId);
                continue;
            }

            // The index advances before the insert, after the node has already taken its grid
            // position from the old value.
            serviceIndex++;
            var insertedNodeId = await _nodeRepository.InsertAsync(node, ctx.ImportCorrelationId);
            node.C4DiagramNodeId = insertedNodeId;

            if (entityId.HasValue)
            {
                // Only entity-backed nodes are registered for deduplication. External None nodes
                // are always inserted, even when two aliases describe the same element.
                ctx.InsertedEntityNodes[(entityType, entityId.Value)] = insertedNodeId;
            }

            // CreateConnectorsAsync reads the second slot of this entry as the connector endpoint
            // node ID. Nodes shared by several aliases appear here once per alias.
            ctx.AliasToEntity[container.Alias] = ((int)entityType, insertedNodeId);
            // The entity ID kept here lets CreateAutoLinksAsync find nodes for the same entity on
            // other diagrams in the set.
            ctx.CreatedNodes.Add(((int)entityType, entityId, insertedNodeId));
            ctx.AllInsertedNodes.Add(node);
        }
    }

    /// <summary>
    /// The lookup is in memory and completes synchronously. A missing or unknown boundary alias
    /// yields null, which leaves the node outside any boundary.
    /// </summary>
    private static Task<int?> ResolveContainerBoundaryIdAsync(ApplyContext ctx, C4ImportContainer container)
    {
        if (!string.IsNullOrEmpty(container.BoundaryAlias)
            && ctx.BoundaryToBoundaryId.TryGetValue(container.BoundaryAlias, out var boundaryId))
        {
            return Task.FromResult<int?>(boundaryId);
        }

        return Task.FromResult<int?>(null);
    }

    /// <summary>
    /// Handles a component-level element as an Integration-backed node and returns the possibly
    /// advanced grid index for the caller to continue with. Unlike the container path, a matched
    /// existing integration can be updated from the import through ApplyIntegrationOverride.
    /// </summary>
    private async Task<int> ProcessComponentNodeAsync(ApplyContext ctx, C4ImportContainer component, int serviceIndex)
    {
        var componentMatch = FindMatch(ctx.ValidationResult, component.Alias, C4ImportEntityKind.Integration);
        var componentResolution = GetResolution(ctx.ResolutionLookup, component.Alias);
        var boundaryId = await ResolveContainerBoundaryIdAsync(ctx, component);
        var targetComponentName = ResolveEntityTargetName(
            ctx,
            componentResolution,
            componentMatch,
            C4ImportEntityKind.Integration,
            component.Alias,
            component.Name);
        var effectiveDescription = !string.IsNullOrEmpty(componentResolution?.Description) ? componentResolution.Description : component.Description;

        var iconTypeId = ResolveIconTypeId(ctx, component.Alias, componentResolution?.ComponentTypeId ?? componentMatch?.ComponentTypeId);

        // Check if matched to an existing Integration entity
        var entityId = ResolveEntityId(componentMatch, componentResolution);
        var entityType = C4NodeEntityType.Integration;

        if (!entityId.HasValue)
        {
            // CreateNew saves a new Integration whose component kind is the parsed element kind
            // and whose component type is the resolved icon type. A missing ID under any other
            // resolution, or with no resolution, makes the node an external None node.
            if (componentResolution != null && componentResolution.Resolution == C4ImportConflictResolutionType.CreateNew)
            {
                EnsureCreateNameDoesNotExist(ctx, C4ImportEntityKind.Integration, targetComponentName, component.Alias);
                ReserveCreateName(ctx, C4ImportEntityKind.Integration, targetComponentName);
                var newIntegration = new Integration
                {
                    Name = targetComponentName,
                    Description = effectiveDescription,
                    C4ComponentKind = (int)component.C4ElementKind,
                    C4Technology = !string.IsNullOrEmpty(componentResolution.C4Technology)
                        ? componentResolution.C4Technology
                        : component.Technology,
                    ComponentTypeId = iconTypeId,
                    IsActive = true
                };
                var savedIntegration = _integrationManager.Save(newIntegration, ctx.ImportCorrelationId);
                entityId = savedIntegration.IntegrationId;
                ctx.Result.CreatedIntegrations.Add(targetComponentName);
            }
            else
            {
                // EndExternal: render as None external component in the diagram.
                entityType = C4NodeEntityType.None;
            }
        }
        else
        {
            // This branch only runs with an ID, from either an exact match or UseExisting, and
            // only UseExisting leads to a write.
            ApplyIntegrationOverride(entityId.Value, component, componentResolution, ctx.ImportCorrelationId);
        }

        // On Context and SystemContext diagrams the node shows a system-level kind; for example,
        // ComponentDb becomes SystemDb. An Integration created above keeps the unpromoted kind.
        var effectiveComponentElementKind = IsContextLevel(ctx.Request.DiagramTypeOverride ?? ctx.ParsedDiagram.DiagramType)
            ? PromoteToSystemLevel(component.C4ElementKind)
            : component.C4ElementKind;

        // The node's technology is always the parsed value, even when the resolution supplied a
        // different technology for the integration record.
        var node = BuildImportedNode(
            ctx.CreatedDiagram.C4DiagramId,
            boundaryId,
            component.Alias,
            targetComponentName,
            effectiveDescription,
            component.Technology,
            entityType,
            entityId,
            effectiveComponentElementKind,
            iconTypeId,
            serviceIndex);

        // Entity deduplication.
        if (entityId.HasValue
            && ctx.InsertedEntityNodes.TryGetValue((entityType, entityId.Value), out var existingNodeId))
        {
            ctx.AliasToEntity[component.Alias] = ((int)entityType, existingNodeId);
            return serviceIndex;
        }

        serviceIndex++;
        var insertedNodeId = await _nodeRepository.InsertAsync(node, ctx.ImportCorrelationId);
        node.C4DiagramNodeId = insertedNodeId;

        if (entityId.HasValue)
        {
            ctx.InsertedEntityNodes[(entityType, entityId.Value)] = insertedNodeId;
        }

        ctx.AliasToEntity[component.Alias] = ((int)entityType, insertedNodeId);
        ctx.CreatedNodes.Add(((int)entityType, entityId, insertedNodeId));
        ctx.AllInsertedNodes.Add(node);
        return serviceIndex;
    }

    /// <summary>
    /// This path links contracts and never creates them: the ID comes only from the match or a
    /// UseExisting resolution. The node keeps the Contract entity type even when that ID is null.
    /// The element kind is fixed to Container whatever the parser reported, and it is not promoted
    /// on context diagrams.
    /// </summary>
    private async Task<int> ProcessContractNodeAsync(
        ApplyContext ctx,
        C4ImportContainer container,
        C4ImportEntityMatch contractMatch,
        int serviceIndex)
    {
        var contractResolution = GetResolution(ctx.ResolutionLookup, container.Alias);
        var entityId = ResolveEntityId(contractMatch, contractResolution);
        // The name uses ResolveTargetName, so without a TargetName it is the parsed name, never
        // the matched contract's stored name or a boundary-qualified name.
        var resolvedName = ResolveTargetName(contractResolution, container.Name);
        var resolvedDescription = !string.IsNullOrEmpty(contractResolution?.Description)
            ? contractResolution.Description
            : container.Description;

        int? boundaryId = null;
        if (!string.IsNullOrEmpty(container.BoundaryAlias)
            && ctx.BoundaryToBoundaryId.TryGetValue(container.BoundaryAlias, out var bId))
        {
            boundaryId = bId;
        }

        // The icon precedence is the upload map, then the resolution's component type, then the
        // contract match's component type.
        var iconTypeId = ResolveIconTypeId(ctx, container.Alias, contractResolution?.ComponentTypeId ?? contractMatch.ComponentTypeId);

        var node = BuildImportedNode(
            ctx.CreatedDiagram.C4DiagramId,
            boundaryId,
            container.Alias,
            resolvedName,
            resolvedDescription,
            container.Technology,
            C4NodeEntityType.Contract,
            entityId,
            C4ElementKind.Container,
            iconTypeId,
            serviceIndex);

        // Entity deduplication — same repository contract shown from multiple aliases
        if (entityId.HasValue && ctx.InsertedEntityNodes.TryGetValue((C4NodeEntityType.Contract, entityId.Value), out var existingNodeId))
        {
            ctx.AliasToEntity[container.Alias] = ((int)C4NodeEntityType.Contract, existingNodeId);
            return serviceIndex;
        }

        serviceIndex++;
        var insertedNodeId = await _nodeRepository.InsertAsync(node, ctx.ImportCorrelationId);
        node.C4DiagramNodeId = insertedNodeId;

        if (entityId.HasValue)
        {
            ctx.InsertedEntityNodes[(C4NodeEntityType.Contract, entityId.Value)] = insertedNodeId;
        }

        ctx.AliasToEntity[container.Alias] = ((int)C4NodeEntityType.Contract, insertedNodeId);
        ctx.CreatedNodes.Add(((int)C4NodeEntityType.Contract, entityId, insertedNodeId));
        ctx.AllInsertedNodes.Add(node);
        return serviceIndex;
    }

    /// <summary>
    /// Writes the imported technology and component kind onto an existing integration, but only for
    /// UseExisting resolutions and only when the ID is found in the in-memory list. Technology
    /// comes from the resolution first, then the parsed element, and is left unchanged when both
    /// are empty. Component kind is compared on every call. The manager is called only if a value
    /// changed, so re-importing an unchanged component causes no write.
    /// </summary>
    private void ApplyIntegrationOverride(
        int integrationId,
        C4ImportContainer component,
        C4ImportConflictResolution? resolution,
        Guid correlationId)
    {
        if (resolution is null || resolution.Resolution != C4ImportConflictResolutionType.UseExisting)
        {
            return;
        }

        var existing = _integrations.FirstOrDefault(i => i.IntegrationId == integrationId);
        if (existing is null)
        {
            return;
        }

        var effectiveTechnology = !string.IsNullOrEmpty(resolution.C4Technology)
            ? resolution.C4Technology
            : component.Technology;

        var componentKind = (int)component.C4ElementKind;
        var changed = false;

        if (!string.IsNullOrEmpty(effectiveTechnology) && existing.C4Technology != effectiveTechnology)
        {
            existing.C4Technology = effectiveTechnology;
            changed = true;
        }

        if (existing.C4ComponentKind != componentKind)
        {
            existing.C4ComponentKind = componentKind;
            changed = true;
        }

        if (changed)
        {
            _integrationManager.Save(existing, correlationId);
        }
    }

    /// <summary>
    /// Inserts one node per actor, backed by a System entity when it is matched or created. A
    /// separate actorIndex drives provisional X positions, independent of the container grid.
    /// </summary>
    private async Task ProcessActorsAsync(ApplyContext ctx)
    {
        var actorIndex = 0;

        foreach (var actor in ctx.ParsedDiagram.Actors)
        {
            var match = FindMatch(ctx.ValidationResult, actor.Alias, C4ImportEntityKind.System);
            var actorResolution = GetResolution(ctx.ResolutionLookup, actor.Alias);

            // Actors are matched under the System kind only. An alias with no System match gets no
            // ID, even under UseExisting, and then follows the CreateNew or external branch.
            var entityId = ResolveEntityId(match, actorResolution);
            var entityType = C4NodeEntityType.System;
            var resolvedActorName = ResolveEntityTargetName(
                ctx,
                actorResolution,
                match,
                C4ImportEntityKind.System,
                actor.Alias,
                actor.Name);

            // CreateNew with no existing system: create a minimal System record so the
            // node can be linked to a real entity.
            if (!entityId.HasValue && actorResolution?.Resolution == C4ImportConflictResolutionType.CreateNew)
            {
                entityId = CreateActorSystem(ctx, actor, actorResolution, resolvedActorName);
            }
            else if (!entityId.HasValue)
            {
                // EndExternal on an actor: external system with no repository entity.
                entityType = C4NodeEntityType.None;
            }

            var actorIconTypeId = ResolveIconTypeId(ctx, actor.Alias, actorResolution?.ComponentTypeId ?? match?.ComponentTypeId);

            // Default placement; reassigned before connectors are created.
            var defaultX = ImportGridStartX + actorIndex * ImportGridSpacingX;
            // Actor nodes get a provisional position before the layout step runs. The X step is
            // ImportGridSpacingX (220), so the third actor (index 2) starts at 200 + 2 * 220 = 640.
            // Position hint 2 places the actor at Y 800, and any other value places it at Y 50.
            var defaultY = actor.PositionHint == 2 ? 800 : 50;

            int? boundaryId = null;
            if (!string.IsNullOrEmpty(actor.BoundaryAlias)
                && ctx.BoundaryToBoundaryId.TryGetValue(actor.BoundaryAlias, out var bId))
            {
                boundaryId = bId;
            }

            var effectiveDescription = !string.IsNullOrEmpty(actorResolution?.Description)
                ? actorResolution.Description
                : actor.Description;

            // Each listed actor kind maps to the element kind of the same name, and any other kind
            // becomes System. Width and height are not set here, unlike grid-built nodes, and
            // context-level promotion does not apply.
            var node = new C4DiagramNodeModel
            {
                C4DiagramId = ctx.CreatedDiagram.C4DiagramId,
                C4DiagramBoundaryId = boundaryId,
                Alias = actor.Alias,
                DisplayName = resolvedActorName,
                Description = effectiveDescription,
                RepositoryEntityType = entityType,
                RepositoryEntityId = entityId,
                C4ElementKind = actor.ActorKind switch
                {
                    C4ImportActorKind.Person => C4ElementKind.Person,
                    C4ImportActorKind.External_System => C4ElementKind.ExternalSystem,
                    C4ImportActorKind.SystemDb => C4ElementKind.SystemDb,
                    C4ImportActorKind.ExternalDb => C4ElementKind.ExternalDb,
                    C4ImportActorKind.SystemQueue => C4ElementKind.SystemQueue,
                    C4ImportActorKind.ExternalQueue => C4ElementKind.ExternalQueue,
                    C4ImportActorKind.Person_Ext => C4ElementKind.Person_Ext,
                    _ => C4ElementKind.System
                },
                C4ComponentTypeId = actorIconTypeId,
                X = defaultX,
                Y = defaultY
            };

            // Entity deduplication — same system reused across multiple C4 Actor declarations
            if (entityId.HasValue && ctx.InsertedEntityNodes.TryGetValue((C4NodeEntityType.System, entityId.Value), out var existingNodeId))
            {
                // The key is always System here, and entityType is System whenever an ID exists.
                // An actor and a container resolved to the same system therefore share one node.
                ctx.AliasToEntity[actor.Alias] = ((int)C4NodeEntityType.System, existingNodeId);
                continue;
            }

            // Like serviceIndex, actorIndex advances only on a real insert, so merged actors leave
            // no gap in the provisional X positions.
            actorIndex++;
            var insertedNodeId = await _nodeRepository.InsertAsync(node, ctx.ImportCorrelationId);
            node.C4DiagramNodeId = insertedNodeId;

            if (entityId.HasValue)
            {
                ctx.InsertedEntityNodes[(C4NodeEntityType.System, entityId.Value)] = insertedNodeId;
            }

            ctx.AliasToEntity[actor.Alias] = ((int)entityType, insertedNodeId);
            ctx.CreatedNodes.Add(((int)entityType, entityId, insertedNodeId));
            ctx.AllInsertedNodes.Add(node);
        }
    }

    /// <summary>
    /// Creates the System record for a CreateNew actor after the same duplicate check and
    /// reservation used for other kinds. Resolution values take priority over values derived from
    /// the actor. The numeric C4Type falls back to a per-actor-kind code, the person role falls
    /// back to the actor description only when that code is 3, and the position hint falls back to
    /// the parsed hint.
    /// </summary>
    private int CreateActorSystem(
        ApplyContext ctx,
        C4ImportActor actor,
        C4ImportConflictResolution actorResolution,
        string resolvedActorName)
    {
        EnsureCreateNameDoesNotExist(ctx, C4ImportEntityKind.System, resolvedActorName, actor.Alias);
        ReserveCreateName(ctx, C4ImportEntityKind.System, resolvedActorName);
        var c4Type = actorResolution?.C4Type ?? actor.ActorKind switch
        {
            C4ImportActorKind.Person => 3,
            C4ImportActorKind.Person_Ext => 4,
            C4ImportActorKind.External_System => 2,
            C4ImportActorKind.SystemDb => 5,
            C4ImportActorKind.ExternalDb => 6,
            C4ImportActorKind.SystemQueue => 7,
            C4ImportActorKind.ExternalQueue => 8,
            _ => 1 // SystemNode
        };

        var description = !string.IsNullOrEmpty(actorResolution?.Description)
            ? actorResolution.Description
            : actor.Description;

        // For example, a Person actor with no resolution type or role stores its description as
        // the person role. An external person, whose code is 4, stores no role.
        var personRole = actorResolution?.C4PersonRole ?? (c4Type == 3 ? actor.Description : null);
        var positionHint = actorResolution?.C4PositionHint ?? actor.PositionHint;

        var newSystem = new Model.Config.System
        {
            Name = resolvedActorName,
            Description = description,
            C4Type = c4Type,
            C4PersonRole = personRole,
            C4PositionHint = positionHint,
            ComponentTypeId = actorResolution?.ComponentTypeId,
            IsActive = true
        };

        var saved = _systemManager.Save(newSystem, ctx.ImportCorrelationId);
        ctx.Result.CreatedSystems.Add(resolvedActorName);
        // The stored ID is read through the nullable's Value. If Save returns a record without a
        // SystemId, this throws InvalidOperationException.
        return saved.SystemId!.Value;
    }

    /// <summary>
    /// Non-empty relationships on the request replace the parsed ones entirely. Both endpoints are
    /// looked up in AliasToEntity. A relationship whose alias never became a node, such as a
    /// boundary alias, is counted as skipped with a warning instead of failing the import. Merged
    /// aliases resolve to their shared node, so two relationships can become parallel connectors
    /// between the same pair of nodes.
    /// </summary>
    private async Task CreateConnectorsAsync(ApplyContext ctx)
    {
        var relationships = ctx.Request.Relationships is { Count: > 0 }
            ? ctx.Request.Relationships
            : ctx.ParsedDiagram.Relationships;

        foreach (var rel in relationships)
        {
            if (!ctx.AliasToEntity.TryGetValue(rel.SourceAlias, out var sourceEntity)
                || !ctx.AliasToEntity.TryGetValue(rel.TargetAlias, out var targetEntity))
            {
                ctx.Result.SkippedRelationships++;
                ctx.Result.Warnings.Add(
                    $"Relationship '{rel.SourceAlias} → {rel.TargetAlias}' was skipped because one or both endpoints were not resolved.");
                continue;
            }

            // Protocol carries the relationship's technology text. Direction is stored as the
            // enum's integer value, and waypoints are stored only when the import supplied some.
            var connector = new C4DiagramConnectorModel
            {
                C4DiagramId = ctx.CreatedDiagram.C4DiagramId,
                SourceC4DiagramNodeId = sourceEntity.EntityId,
                TargetC4DiagramNodeId = targetEntity.EntityId,
                Label = rel.Label,
                Protocol = rel.Technology,
                IsBidirectional = rel.IsBidirectional,
                Direction = (int)rel.Direction,
                RelOrder = rel.RelOrder,
                IsDashed = rel.IsDashed,
                WaypointsJson = SerializeWaypoints(rel.Waypoints, existingConnector: null)
            };

            await _diagramService.InsertConnectorAsync(connector, ctx.ImportCorrelationId);
        }
    }

    #endregion

    #region Waypoint helpers

    /// <summary>
    /// Serialises import-provided waypoints to JSON. Returns the JSON string when waypoints are available,
    /// or falls back to the existing connector's preserved waypoints when none are imported.
    /// </summary>
    private static string? SerializeWaypoints(
        IReadOnlyList<(double X, double Y)>? waypoints,
        C4DiagramConnectorModel? existingConnector)
    {
        // For example, waypoints (10, 20) and (30, 40) serialize as
        // [{"x":10,"y":20},{"x":30,"y":40}]. The import always calls this with no existing
        // connector, so a null or empty list yields null.
        if (waypoints is { Count: > 0 })
        {
            return JsonSerializer.Serialize(waypoints.Select(w => new { x = w.X, y = w.Y }));
        }

        // No waypoints from import — return existing value unchanged
        return existingConnector?.WaypointsJson;
    }

    #endregion

    #region Auto-link creation

    /// <summary>
    /// After all nodes are inserted, look for existing C4 diagrams in the set that contain nodes
    /// backed by the same entities, and automatically create links between them.
    /// The link type is suggested from the target diagram's metadata and defaults to Drill
    /// when the target diagram cannot be loaded.
    /// </summary>
    private async Task CreateAutoLinksAsync(ApplyContext ctx)
    {
        // Auto-linking works within a diagram set. A set ID of zero or less skips the whole step.
        if (ctx.CreatedDiagram.C4DiagramSetId <= 0)
        {
            return;
        }

        // The second slot holds node IDs, so this checks whether any alias was given a node at
        // all, whether newly inserted or shared.
        var hasInsertedNodes = ctx.AliasToEntity.Values.Where(v => v.EntityId > 0).ToList().Count > 0;
        if (!hasInsertedNodes)
        {
            return;
        }

        // Load all nodes already in the set (excluding the diagram we just created)
        var existingNodes = await _nodeRepository.GetBySetExcludingDiagramAsync(
            ctx.CreatedDiagram.C4DiagramSetId,
            ctx.CreatedDiagram.C4DiagramId);

        // With a resolver, only nodes on diagrams it reports as navigation targets remain
        // candidates. Without one, every other diagram in the set qualifies.
        if (_diagramResolver is not null)
        {
            var diagrams = await _diagramResolver.ResolveNavigationTargetsAsync(ctx.CreatedDiagram.C4DiagramSetId);
            var canonicalTargetIds = diagrams
                .Select(d => d.C4DiagramId)
                .Where(id => id != ctx.CreatedDiagram.C4DiagramId)
                .ToHashSet();

            existingNodes = existingNodes.Where(node => canonicalTargetIds.Contains(node.C4DiagramId)).ToList();
        }

        if (existingNodes.Count == 0)
        {
            return;
        }

        // Build a lookup of existing nodes keyed by (entityType, entityId) for fast matching.
        var existingLookup = existingNodes
            .Where(n => n.RepositoryEntityId.HasValue)
            .GroupBy(n => ((int)n.RepositoryEntityType, n.RepositoryEntityId!.Value))
            .ToDictionary(g => g.Key, g => g.ToList());

        // Cache target diagram metadata for link type suggestions
        var distinctTargetIds = existingNodes.Select(n => n.C4DiagramId).Distinct();
        // Each distinct target diagram is loaded once. A diagram whose load returns null is left
        // out of the cache, and its links fall back to Drill.
        var targetDiagramCache = new Dictionary<int, C4DiagramModel>();
        foreach (var targetId in distinctTargetIds)
        {
            var target = await _diagramService.GetByIdAsync(targetId);
            if (target is not null)
            {
                targetDiagramCache[targetId] = target;
            }
        }

        // Links are keyed by source node and target diagram. A node gets at most one link to a
        // given diagram, even if several nodes there carry the same entity.
        var createdLinks = new HashSet<(int SourceId, int TargetId)>();

        foreach (var (entityType, entityId, nodeId) in ctx.CreatedNodes)
        {
            if (!entityId.HasValue)
            {
                // No backing entity — cannot match
                continue;
            }

            // Entity types are compared as integers on both sides. For example, a new System node
            // for entity 7 matches every existing node stored with the System type and ID 7.
            var key = ((int)entityType, entityId.Value);
            if (!existingLookup.TryGetValue(key, out var matchingNodes))
            {
                continue;
            }

            foreach (var matching in matchingNodes)
            {
                var linkKey = (nodeId, matching.C4DiagramId);
                if (!createdLinks.Add(linkKey))
                {
                    continue;
                }

                // Determine link type from target diagram's metadata
                var linkType = targetDiagramCache.TryGetValue(matching.C4DiagramId, out var targetDiagram)
                    ? C4LinkCandidateService.SuggestLinkType(ctx.CreatedDiagram, targetDiagram)
                    : C4DiagramLinkType.Drill;

                var link = new C4DiagramLinkModel
                {
                    SourceC4DiagramId = ctx.CreatedDiagram.C4DiagramId,
                    SourceC4DiagramNodeId = nodeId,
                    TargetC4DiagramId = matching.C4DiagramId,
                    LinkType = linkType
                };

                // Each link is created with its own awaited call and then counted in the result.
                await _diagramService.CreateLinkAsync(link, ctx.ImportCorrelationId);
                ctx.Result.CreatedLinkCount++;
            }
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Precedence is the resolution's entity-type override, then a match resolved as System, then
    /// the element kind from the match or else the parser. For example, a parsed ContainerDb with
    /// no override and no System match becomes Service, while SystemDb becomes System.
    /// </summary>
    private static C4NodeEntityType ResolveContainerEntityType(
        C4ImportContainer container,
        C4ImportEntityMatch? match,
        C4ImportConflictResolution? resolution)
    {
        // Resolution takes precedence over parser inference
        if (resolution?.EntityTypeOverride is not null)
        {
            return resolution.EntityTypeOverride.Value;
        }

        // Match resolution next. Context diagrams import system boundaries/containers as systems.
        if (match?.ResolvedEntityType == C4NodeEntityType.System)
        {
            return C4NodeEntityType.System;
        }

        // Then check parser's element kind
        return IsSystemLevelImportKind(match?.ImportC4ElementKind ?? container.C4ElementKind)
            ? C4NodeEntityType.System
            : C4NodeEntityType.Service;
    }

    /// <summary>
    /// Unlike ResolveContainerEntityType, only a System override counts here, and the kind comes
    /// from the match alone. ValidateConflictResolutions uses this to decide whether a UseExisting
    /// ID on a Service match must name a system or a service.
    /// </summary>
    private static bool IsContainerResolvedAsSystem(
        C4ImportConflictResolution resolution,
        C4ImportEntityMatch match)
    {
        if (resolution.EntityTypeOverride == C4NodeEntityType.System)
        {
            return true;
        }

        if (match.ResolvedEntityType == C4NodeEntityType.System)
        {
            return true;
        }

        return IsSystemLevelImportKind(match.ImportC4ElementKind);
    }

    /// <summary>
    /// A null kind is not system-level. Person kinds and all container and component kinds also
    /// return false.
    /// </summary>
    private static bool IsSystemLevelImportKind(C4ElementKind? kind)
    {
        return kind is C4ElementKind.System
            or C4ElementKind.ExternalSystem
            or C4ElementKind.SystemDb
            or C4ElementKind.ExternalDb
            or C4ElementKind.SystemQueue
            or C4ElementKind.ExternalQueue;
    }

    private static bool IsContextLevel(C4DiagramType diagramType)
        => diagramType is C4DiagramType.Context or C4DiagramType.SystemContext;

    /// <summary>
    /// Container and component kinds map to the system kind with the same storage and external
    /// flags. For example, ContainerQueue_Ext and ComponentQueue_Ext both become ExternalQueue.
    /// Kinds already at system level, persons and any unlisted kind pass through unchanged.
    /// </summary>
    private static C4ElementKind PromoteToSystemLevel(C4ElementKind kind) => kind switch
    {
        C4ElementKind.Container => C4ElementKind.System,
        C4ElementKind.ContainerDb => C4ElementKind.SystemDb,
        C4ElementKind.ContainerQueue => C4ElementKind.SystemQueue,
        C4ElementKind.Container_Ext => C4ElementKind.ExternalSystem,
        C4ElementKind.ContainerDb_Ext => C4ElementKind.ExternalDb,
        C4ElementKind.ContainerQueue_Ext => C4ElementKind.ExternalQueue,
        C4ElementKind.Component => C4ElementKind.System,
        C4ElementKind.ComponentDb => C4ElementKind.SystemDb,
        C4ElementKind.ComponentQueue => C4ElementKind.SystemQueue,
        C4ElementKind.Component_Ext => C4ElementKind.ExternalSystem,
        C4ElementKind.ComponentDb_Ext => C4ElementKind.ExternalDb,
        C4ElementKind.ComponentQueue_Ext => C4ElementKind.ExternalQueue,
        _ => kind
    };

    private static bool HasImportedGeometry(C4ImportApplyRequest request, C4ImportModel model)
    {
        // Only DrawIo sources carry geometry that is preserved on import.
        if (request.SourceFormat != C4SourceFormat.DrawIo)
        {
            return false;
        }

        // Actor geometry alone does not count: only containers and boundaries are checked for an X
        // value.
        var hasContainerGeometry = model.Containers.Any(c => c.X.HasValue);
        var hasBoundaryGeometry = model.Boundaries.Any(b => b.X.HasValue);
        return hasContainerGeometry || hasBoundaryGeometry;
    }

    /// <summary>
    /// Applies imported x/y/width/height values from the parsed model directly to the
    /// inserted node and boundary records, overriding default grid coordinates.
    /// </summary>
    private async Task ApplyImportedGeometryAsync(ApplyContext ctx)
    {
        // Only elements with an X value are indexed. ToDictionary throws if two such elements of
        // the same kind have aliases that differ only in case.
        var containersByAlias = GetAllContainers(ctx.ParsedDiagram)
            .Where(c => c.X.HasValue)
            .ToDictionary(c => c.Alias, StringComparer.OrdinalIgnoreCase);

        var actorsByAlias = ctx.ParsedDiagram.Actors
            .Where(a => a.X.HasValue)
            .ToDictionary(a => a.Alias, StringComparer.OrdinalIgnoreCase);

        var boundariesByAlias = ctx.ParsedDiagram.Boundaries
            .Where(b => b.X.HasValue)
            .ToDictionary(b => b.Alias, StringComparer.OrdinalIgnoreCase);

        // Containers are checked before actors, so an alias present in both takes the container
        // geometry. Nodes whose alias has no imported geometry keep their provisional positions
        // and are not written again.
        foreach (var node in ctx.AllInsertedNodes)
        {
            if (containersByAlias.TryGetValue(node.Alias, out var container))
            {
                node.X = container.X;
                node.Y = container.Y;
                node.Width = container.Width;
                node.Height = container.Height;
                await _nodeRepository.UpdateAsync(node, ctx.ImportCorrelationId);
            }
            else if (actorsByAlias.TryGetValue(node.Alias, out var actor))
            {
                node.X = actor.X;
                node.Y = actor.Y;
                node.Width = actor.Width;
                node.Height = actor.Height;
                await _nodeRepository.UpdateAsync(node, ctx.ImportCorrelationId);
            }
        }

        // Boundaries without imported geometry keep whatever values their insert stored, because
        // the layout service is not run in this branch.
        foreach (var boundary in ctx.AllInsertedBoundaries)
        {
            if (boundariesByAlias.TryGetValue(boundary.Alias, out var importedBoundary))
            {
                boundary.X = importedBoundary.X;
                boundary.Y = importedBoundary.Y;
                boundary.Width = importedBoundary.Width;
                boundary.Height = importedBoundary.Height;
                await _boundaryRepository.UpdateAsync(boundary, ctx.ImportCorrelationId);
            }
        }
    }

    /// <summary>
    /// The layout service mutates the inserted nodes and boundaries in memory, and each one is then
    /// written back, so the update count equals nodes plus boundaries. With no inserted nodes the
    /// step returns at once, and boundaries are not laid out either.
    /// </summary>
    private async Task AssignDefaultLayoutAsync(ApplyContext ctx)
    {
        if (ctx.AllInsertedNodes.Count == 0)
        {
            return;
        }

        // This equals the parsed type, since ApplyAsync has already overwritten the parsed type
        // with any override.
        var diagramType = ctx.Request.DiagramTypeOverride ?? ctx.ParsedDiagram.DiagramType;
        _layoutService.AssignLayout(ctx.AllInsertedNodes, ctx.AllInsertedBoundaries, diagramType);

        foreach (var node in ctx.AllInsertedNodes)
        {
            await _nodeRepository.UpdateAsync(node, ctx.ImportCorrelationId);
        }

        foreach (var boundary in ctx.AllInsertedBoundaries)
        {
            await _boundaryRepository.UpdateAsync(boundary, ctx.ImportCorrelationId);
        }
    }

    /// <summary>
    /// An entry for the alias in the upload map wins, using whatever key comparer that dictionary
    /// was built with. Otherwise the caller's fallback is used: the resolution's component type,
    /// then the match's.
    /// </summary>
    private static int? ResolveIconTypeId(ApplyContext ctx, string alias, int? fallback)
    {
        if (ctx.IconComponentTypeMap != null && ctx.IconComponentTypeMap.TryGetValue(alias, out var iconTypeId))
        {
            return iconTypeId;
        }

        return fallback;
    }

    /// <summary>
    /// Only UseExisting resolutions are checked. A missing ExistingEntityId always throws. An ID is
    /// checked for existence only when the alias has a match, in the list for that match's kind.
    /// Service matches resolved as systems are checked against systems, and other kinds, such as
    /// integrations, pass without a lookup.
    /// </summary>
    private void ValidateConflictResolutions(Dictionary<string, C4ImportConflictResolution> resolutionLookup, C4ImportValidationResult validationResult)
    {
        foreach (var resolution in resolutionLookup.Values)
        {
            if (resolution.Resolution == C4ImportConflictResolutionType.UseExisting)
            {
                if (!resolution.ExistingEntityId.HasValue)
                {
                    throw new C4ImportApplyValidationException(
                        $"ConflictResolution for alias '{resolution.ImportAlias}' specifies UseExisting but ExistingEntityId is null.");
                }

                // Find the entity kind from the match result
                var match = validationResult.EntityMatches.FirstOrDefault(m =>
                    string.Equals(m.ImportAlias, resolution.ImportAlias, StringComparison.OrdinalIgnoreCase));

                if (match is not null)
                {
                    var exists = match.EntityKind switch
                    {
                        C4ImportEntityKind.Service => IsContainerResolvedAsSystem(resolution, match)
                            ? _systems.Any(s => s.SystemId == resolution.ExistingEntityId)
                            : _services.Any(s => s.ServiceId == resolution.ExistingEntityId),
                        C4ImportEntityKind.Domain => _domains.Any(d => d.DomainId == resolution.ExistingEntityId),
                        C4ImportEntityKind.System => _systems.Any(s => s.SystemId == resolution.ExistingEntityId),
                        C4ImportEntityKind.Contract => _contracts.Any(c => c.ContractId == resolution.ExistingEntityId),
                        _ => true // Integration and DataObject don't have strong validation
                    };

                    if (!exists)
                    {
                        throw new C4ImportApplyValidationException(
                            $"ConflictResolution for alias '{resolution.ImportAlias}' references ExistingEntityId {resolution.ExistingEntityId} which does not exist.");
                    }
                }
            }
        }
    }

    /// <summary>
    /// The alias is compared case-insensitively and the kind exactly. When several entries qualify,
    /// the first in list order wins.
    /// </summary>
    private static C4ImportEntityMatch? FindMatch(
        C4ImportValidationResult validationResult,
        string alias,
        C4ImportEntityKind entityKind)
    {
        return validationResult.EntityMatches.FirstOrDefault(m =>
            string.Equals(m.ImportAlias, alias, StringComparison.OrdinalIgnoreCase)
            && m.EntityKind == entityKind);
    }

    /// <summary>
    /// Without a match the result is null, whatever the resolution says. With a resolution, only
    /// UseExisting yields an ID, namely ExistingEntityId. Without one, only an exact match yields
    /// MatchedEntityId. For example, a NeedsReview match with no resolution gives null, and the
    /// node becomes external unless CreateNew applies.
    /// </summary>
    private static int? ResolveEntityId(C4ImportEntityMatch? match, C4ImportConflictResolution? resolution)
    {
        if (match is null)
        {
            return null;
        }

        // Resolution override takes precedence
        if (resolution is not null)
        {
            return resolution.Resolution switch
            {
                C4ImportConflictResolutionType.UseExisting => resolution.ExistingEntityId,
                C4ImportConflictResolutionType.CreateNew => null, // New entity — will be created in a later step
                _ => null
            };
        }

        return match.MatchStatus switch
        {
            C4ImportMatchStatus.ExactMatch => match.MatchedEntityId,
            C4ImportMatchStatus.NeedsReview => null, // Needs explicit resolution
            C4ImportMatchStatus.MissingMatch => null,
            _ => null
        };
    }

    private static C4ImportConflictResolution? GetResolution(
        IReadOnlyDictionary<string, C4ImportConflictResolution> resolutionLookup,
        string alias)
    {
        return resolutionLookup.TryGetValue(alias, out var resolution) ? resolution : null;
    }

    /// <summary>
    /// A null, empty or whitespace-only TargetName counts as absent. A present one is trimmed
    /// before use.
    /// </summary>
    private static string ResolveTargetName(C4ImportConflictResolution? resolution, string fallbackName)
    {
        return string.IsNullOrWhiteSpace(resolution?.TargetName)
            ? fallbackName
            : resolution.TargetName.Trim();
    }

    private static string ResolveEntityTargetName(
        ApplyContext ctx,
        C4ImportConflictResolution? resolution,
        C4ImportEntityMatch? match,
        C4ImportEntityKind entityKind,
        string alias,
        string fallbackName)
    {
        // A TargetName from the resolution always wins, whatever the resolution type.
        if (!string.IsNullOrWhiteSpace(resolution?.TargetName))
        {
            return resolution.TargetName.Trim();
        }

        // The matched entity's stored name is used for UseExisting, or for an exact match when the
        // alias has no resolution at all. CreateNew never takes it.
        var useMatchedEntityName = (resolution?.Resolution == C4ImportConflictResolutionType.UseExisting)
            || (resolution is null && match?.MatchStatus == C4ImportMatchStatus.ExactMatch);

        if (useMatchedEntityName && !string.IsNullOrWhiteSpace(match?.MatchedEntityName))
        {
            return match.MatchedEntityName.Trim();
        }

        // Boundary-qualified names apply only to systems, services and integrations. Domains and
        // contracts fall through to the parsed name.
        var supportsBoundaryQualifiedName = entityKind == C4ImportEntityKind.System
            || entityKind == C4ImportEntityKind.Service
            || entityKind == C4ImportEntityKind.Integration;

        if (supportsBoundaryQualifiedName
            && ctx.BoundaryQualifiedNames.TryGetValue(alias, out var boundaryQualifiedName)
            && !string.IsNullOrWhiteSpace(boundaryQualifiedName))
        {
            return boundaryQualifiedName.Trim();
        }

        return fallbackName;
    }

    /// <summary>
    /// Without a resolution override, database containers get container type 4 and all others get
    /// 0.
    /// </summary>
    private static int ResolveContainerType(
        C4ImportConflictResolution? resolution,
        C4ImportContainer container)
    {
        if (resolution?.ContainerType is not null)
        {
            return resolution.ContainerType.Value;
        }

        return container.IsDatabase ? 4 : 0;
    }

    /// <summary>
    /// A technology override is trimmed before use. The parsed value is returned as is and may be
    /// null.
    /// </summary>
    private static string? ResolveContainerTechnology(
        C4ImportConflictResolution? resolution,
        C4ImportContainer container)
    {
        if (!string.IsNullOrWhiteSpace(resolution?.C4Technology))
        {
            return resolution.C4Technology.Trim();
        }

        return container.Technology;
    }

    /// <summary>
    /// Throws before any CreateNew save in two cases. One is a blank target name. The other is a
    /// name already used, case-insensitively, by an entity of the same kind in the in-memory lists
    /// or reserved earlier in this run. Kinds outside the five listed only trip the reservation
    /// check.
    /// </summary>
    private void EnsureCreateNameDoesNotExist(
        ApplyContext ctx,
        C4ImportEntityKind entityKind,
        string targetName,
        string importAlias)
    {
        var normalizedName = targetName.Trim();
        if (string.IsNullOrWhiteSpace(normalizedName))
        {
            throw new C4ImportApplyValidationException(
                $"Alias '{importAlias}' has an empty target name. Provide a name before importing.");
        }

        var alreadyExists = entityKind switch
        {
            C4ImportEntityKind.Service => _services.Any(s => string.Equals(s.Name, normalizedName, StringComparison.OrdinalIgnoreCase)),
            C4ImportEntityKind.Domain => _domains.Any(d => string.Equals(d.Name, normalizedName, StringComparison.OrdinalIgnoreCase)),
            C4ImportEntityKind.System => _systems.Any(s => string.Equals(s.Name, normalizedName, StringComparison.OrdinalIgnoreCase)),
            C4ImportEntityKind.Integration => _integrations.Any(i => string.Equals(i.Name, normalizedName, StringComparison.OrdinalIgnoreCase)),
            C4ImportEntityKind.Contract => _contracts.Any(c => string.Equals(c.Name, normalizedName, StringComparison.OrdinalIgnoreCase)),
            _ => false
        };

        // Reservations are scoped by kind. A service and a system may both be created as "Orders",
        // but two services may not.
        var reservedByCurrentImport = ctx.ReservedCreateNames.Contains(BuildReservedCreateKey(entityKind, normalizedName));

        if (!alreadyExists && !reservedByCurrentImport)
        {
            return;
        }

        var entityLabel = entityKind switch
        {
            C4ImportEntityKind.Service => "Service",
            C4ImportEntityKind.Domain => "Domain",
            C4ImportEntityKind.System => "System",
            C4ImportEntityKind.Integration => "Integration",
            C4ImportEntityKind.Contract => "Contract",
            _ => "Entity"
        };

        throw new C4ImportApplyValidationException(
            $"Alias '{importAlias}' is set to create a new {entityLabel} named '{normalizedName}', but that name already exists. Choose Use existing or provide a different name.");
    }

    private static void ReserveCreateName(
        ApplyContext ctx,
        C4ImportEntityKind entityKind,
        string targetName)
        => ctx.ReservedCreateNames.Add(BuildReservedCreateKey(entityKind, targetName));

    /// <summary>
    /// The key is the kind's integer value, a colon, and the trimmed name. The set holding it
    /// compares case-insensitively, so "Orders" and " orders " produce matching keys.
    /// </summary>
    private static string BuildReservedCreateKey(C4ImportEntityKind entityKind, string targetName)
        => $"{(int)entityKind}:{targetName.Trim()}";

    /// <summary>
    /// Returns all parsed containers in parser order.
    /// </summary>
    private static IEnumerable<C4ImportContainer> GetAllContainers(C4ImportModel parsedDiagram)
    {
        return parsedDiagram.Containers;
    }

    /// <summary>
    /// Builds an unsaved node with a provisional grid position and fixed size. Callers insert it,
    /// or drop it when the entity already has a node.
    /// </summary>
    private static C4DiagramNodeModel BuildImportedNode(
        int diagramId,
        int? boundaryId,
        string alias,
        string displayName,
        string description,
        string? technology,
        C4NodeEntityType entityType,
        int? entityId,
        C4ElementKind elementKind,
        int? componentTypeId,
        int gridIndex)
    {
        // The grid wraps after four columns. For example, index 5 gives column 1 and row 1, so X =
        // 200 + 220 = 420 and Y = 250 + 100 = 350. Index 0 sits at (200, 250).
        var col = gridIndex % ImportGridCols;
        var row = gridIndex / ImportGridCols;

        return new C4DiagramNodeModel
        {
            C4DiagramId = diagramId,
            C4DiagramBoundaryId = boundaryId,
            Alias = alias,
            DisplayName = displayName,
            Description = description,
            Technology = technology,
            RepositoryEntityType = entityType,
            RepositoryEntityId = entityId,
            C4ElementKind = elementKind,
            C4ComponentTypeId = componentTypeId,
            X = ImportGridStartX + col * ImportGridSpacingX,
            Y = ImportGridStartY + row * ImportGridSpacingY,
            Width = ImportNodeWidth,
            Height = ImportNodeHeight
        };
    }

    #endregion
}
