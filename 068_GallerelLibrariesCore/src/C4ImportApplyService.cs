/*
 * Turns a client-reviewed C4 import into persisted diagram rows. ApplyAsync parses the submitted
 * markup with the parser chosen for the source format and runs matching again against the service,
 * system, domain and contract lists this class holds. It then checks the user's conflict
 * resolutions and settles the diagram's scope and component subject before inserting the diagram
 * itself. A shared ApplyContext carries the diagram, the resolution lookup and the alias-to-id
 * maps through the boundary, container and actor passes, in that order, because each later pass
 * reads boundary ids and already-inserted entity nodes recorded by the earlier ones. Geometry is
 * then copied from the source or assigned by the layout service, and connectors come last because
 * they need every endpoint's node id.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using GallerelSystem = Gallerel.Libraries.Model.Config.System;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Holds the collaborators and repository lists used by every apply. The lists are read for
/// matching, existence checks and name-collision checks. Names created earlier in the same run are
/// tracked in ApplyContext.ReservedCreateNames rather than looked up in these lists.
/// </summary>
public class C4ImportApplyService(
    IC4DiagramService diagramService,
    C4DiagramBoundaryRepository boundaryRepository,
    C4DiagramNodeRepository nodeRepository,
    IC4LayoutService layoutService,
    ServiceManager serviceManager,
    SystemManager systemManager,
    DomainManager domainManager,
    IList<Service> services,
    IList<GallerelSystem> systems,
    List<Domain> domains,
    IList<Contract> contracts,
    ILogger<C4ImportApplyService> logger = null,
    ILogger<C4ImportMatchingService> matchingLogger = null,
    Func<string, int?> findMessageTypeId = null,
    Func<IList<EndPoint>> loadEndPoints = null,
    int? domainLimit = null) : IC4ImportApplyService
{
    /// <summary>
    /// Fallback grid for imported containers and components: four columns, 220 apart horizontally
    /// and 100 vertically, starting at (200, 250), each node 180 by 80. For example, grid index 5
    /// lands in column 1, row 1, at x = 200 + 1*220 = 420 and y = 250 + 1*100 = 350. These are the
    /// values stored at insert time, and the later geometry or layout pass may update them.
    /// </summary>
    private const int ImportGridCols = 4;
    private const int ImportGridSpacingX = 220;
    private const int ImportGridSpacingY = 100;
    private const int ImportGridStartX = 200;
    private const int ImportGridStartY = 250;
    private const int ImportNodeWidth = 180;
    private const int ImportNodeHeight = 80;

    /// <summary>
    /// Every collaborator and repository list is required and fails fast with
    /// ArgumentNullException. The two loggers, the message-type lookup, the endpoint loader and the
    /// domain limit are optional.
    /// </summary>
    private readonly IC4DiagramService _diagramService = diagramService ?? throw new ArgumentNullException(nameof(diagramService));
    private readonly C4DiagramBoundaryRepository _boundaryRepository = boundaryRepository ?? throw new ArgumentNullException(nameof(boundaryRepository));
    private readonly C4DiagramNodeRepository _nodeRepository = nodeRepository ?? throw new ArgumentNullException(nameof(nodeRepository));
    private readonly IC4LayoutService _layoutService = layoutService ?? throw new ArgumentNullException(nameof(layoutService));
    private readonly ServiceManager _serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
    private readonly SystemManager _systemManager = systemManager ?? throw new ArgumentNullException(nameof(systemManager));
    private readonly DomainManager _domainManager = domainManager ?? throw new ArgumentNullException(nameof(domainManager));
    private readonly IList<Service> _services = services ?? throw new ArgumentNullException(nameof(services));
    private readonly IList<GallerelSystem> _systems = systems ?? throw new ArgumentNullException(nameof(systems));
    private readonly List<Domain> _domains = domains ?? throw new ArgumentNullException(nameof(domains));
    private readonly IList<Contract> _contracts = contracts ?? throw new ArgumentNullException(nameof(contracts));
    private readonly ILogger<C4ImportApplyService> _logger = logger;
    private readonly ILogger<C4ImportMatchingService> _matchingLogger = matchingLogger;
    /// <summary>
    /// The optional message-type lookup is wrapped once through C4FlowTechnologyText.Memoize. The
    /// wrapped function is shared by the matching service and by connector technology resolution in
    /// CreateConnectorsAsync.
    /// </summary>
    private readonly Func<string, int?> _findMessageTypeId = C4FlowTechnologyText.Memoize(findMessageTypeId);
    /// <summary>
    /// Endpoints are loaded on first access only, through Lazy, and fall back to an empty list when
    /// no loader was supplied. An apply that never checks an EndPoint binding therefore never calls
    /// the loader.
    /// </summary>
    private readonly Lazy<IList<EndPoint>> _endPoints = new(() => loadEndPoints?.Invoke() ?? new List<EndPoint>());
    /// <summary>
    /// Null means there is no limit: EnsureDomainLimitAllowsAnother returns at once and Domain
    /// creation is never refused on count.
    /// </summary>
    private readonly int? _domainLimit = domainLimit;

    /// <summary>
    /// Applies a client-reviewed import clone into the persisted C4 tables.
    /// </summary>
    /// <param name="request">The client-reviewed import request.</param>
    /// <param name="correlationId">Correlation identifier for any persisted actions.</param>
    /// <param name="iconComponentTypeMap">
    /// Optional alias → component-type-id mapping for imports whose <see cref="C4ImportModel"/>
    /// preserves per-element shape keys. When supplied, the matching node is stamped with its
    /// recognised <c>C4ComponentTypeId</c>. Pass <see langword="null"/> when the caller has no
    /// icon-dictionary context to supply.
    /// </param>
    public async Task<C4ImportApplyResult> ApplyAsync(C4ImportApplyRequest request, Guid correlationId, IReadOnlyDictionary<string, int> iconComponentTypeMap = null)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Times the whole apply, including every repository write. The elapsed time is only
        // reported when a logger was supplied.
        var stopwatch = Stopwatch.StartNew();

        // The hint is the explicit override when one is present. Otherwise it is DiagramLevel when
        // that integer is a defined C4DiagramType, and null otherwise, which lets the parser infer
        // the type from the markup.
        var hint = ResolveParserHint(request);

        // Resolve the parser by the client-selected source format through the C4-local factory, then
        // normalize via the shared markup parser. The factory is the single source of parser wiring,
        // so adding a new import source only touches the factory and the selector option list.
        var parser = C4FormatParserFactory.GetParser(request.SourceFormat);
        // Draw.io parsing takes the three flow-label split options and always needs a diagram
        // type, so a missing hint defaults to Container there. Every other parser receives the
        // hint only when one was resolved and otherwise uses its own detection.
        var parsedDiagram = request.SourceFormat == C4SourceFormat.Drawio && parser is DrawioC4Parser drawioParser
            ? drawioParser.Parse(request.MermaidMarkup,
                hint ?? C4DiagramType.Container,
                request.DrawioSplitFlowOnNewLine,
                request.DrawioSplitFlowOnComma,
                request.DrawioSplitFlowOnSemicolon)
            : hint.HasValue ? parser.Parse(request.MermaidMarkup, hint.Value) : parser.Parse(request.MermaidMarkup);

        // The override replaces the parsed type after parsing. Matching, scope rules, boundary
        // rules and node rules all read this one value from here on.
        parsedDiagram.DiagramType = request.DiagramTypeOverride ?? parsedDiagram.DiagramType;

        // Matching is run again here against the lists this service holds. Endpoints are handed
        // over as a callback, so the Lazy load only happens if matching actually asks for them.
        var matchingService = new C4ImportMatchingService(
            _services, _systems, _domains, _contracts, _matchingLogger, _findMessageTypeId,
            () => _endPoints.Value);

        var validationResult = matchingService.Validate(parsedDiagram);

        // Validate that all explicit conflict resolutions reference existing entity IDs.
        var resolutionLookup = request.ConflictResolutions
            .ToDictionary(r => r.ImportAlias, r => r, StringComparer.OrdinalIgnoreCase);

        // Runs before anything is written, so a bad ExistingEntityId aborts the import before any
        // diagram row exists. The lookup built just above is case-insensitive, and two resolutions
        // whose aliases differ only in case make ToDictionary throw.
        ValidateConflictResolutions(resolutionLookup, validationResult);

        // The Architectural Scope may come from the `__scope` row (ImportAlias == the alias of a
        // top-level System). A scope row can be Create (fresh system), UseExisting (picked a system),
        // or Skip (no binding).
        var scopeFromRow = PlanScopeFromRow(request, parsedDiagram, validationResult, resolutionLookup);

        (int? scopeType, int? scopeId) = scopeFromRow != null
            ? (scopeFromRow.ExistingSystemId.HasValue ? ((int?)(int)ScopeEntityTypeValues.System, scopeFromRow.ExistingSystemId) : ((int?)null, (int?)null))
            : ResolveScope(request, parsedDiagram, validationResult);

        // Component diagram subject: explicit request, or the single service/contract under the
        // single derived-boundary's system candidate.
        C4EntityReference componentSubjectFromBoundary = ResolveComponentSubject(
            request, parsedDiagram, validationResult, resolutionLookup);

        // A component diagram without a resolved Scope takes the owning System of its Subject:
        // subject and scope fields are distinct.
        if (scopeType == null && componentSubjectFromBoundary != null
            && parsedDiagram.DiagramType == C4DiagramType.Component)
        {
            // OwningSystemId returns null when the subject's service or contract is not in the
            // lists or has no System, and the diagram then stays unscoped. A scope row that chose
            // Create or Skip also leaves scopeType null above, so this fallback can fill the scope
            // in that case too; for Create, CreateScopeSystemAsync overwrites it later.
            int? owningSystemId = OwningSystemId(componentSubjectFromBoundary);
            if (owningSystemId.HasValue)
            {
                scopeType = (int)ScopeEntityTypeValues.System;
                scopeId = owningSystemId.Value;
            }
        }

        // True only when the scope row must create a brand-new System. An existing System bound by
        // the row is already in scopeId and needs no second step.
        bool createScopeSystem = scopeFromRow is { CreateSystem: true };

        // The diagram row must exist before anything else, because every boundary, node and
        // connector row carries its C4DiagramId. While a scope System is still pending, the
        // diagram is stored as Draft with no scope.
        var createdDiagram = await CreateDiagramAsync(
            request, parsedDiagram, scopeType, scopeId, componentSubjectFromBoundary, correlationId,
            createScopeSystem ? C4DiagramState.Draft : null);

        // Built after the insert because it needs the created diagram. Boundary-qualified names
        // are computed once from the parsed boundaries and reused for every name lookup in the
        // run.
        var ctx = new ApplyContext(
            request, parsedDiagram, validationResult, resolutionLookup,
            createdDiagram, C4ImportRepositoryNamingHelper.BuildBoundaryQualifiedNames(parsedDiagram), correlationId,
            iconComponentTypeMap);

        if (createScopeSystem)
        {
            // Runs before the boundary pass. By the time the boundary and actor passes read the
            // scope alias's resolution, it already says UseExisting with the new System's id, so
            // they bind to it instead of creating a second System.
            await CreateScopeSystemAsync(ctx, scopeFromRow.Alias, (C4DiagramState)request.DiagramState);
        }

        // Boundaries go first so containers and actors can find their boundary ids in
        // BoundaryToBoundaryId. Containers go before actors, so an actor naming a System already
        // placed by a container reuses that node.
        await ProcessBoundariesAsync(ctx);
        await ProcessContainersAsync(ctx);
        await ProcessActorsAsync(ctx);

        // Geometry: when the parser supplied explicit x/y/width/height (Draw.io round-trip), reuse it;
        // otherwise let the layout service place everything.
        if (request.PreserveImportedGeometry && HasImportedGeometry(ctx.Request, ctx.ParsedDiagram))
        {
            await ApplyImportedGeometryAsync(ctx);
        }
        else
        {
            await AssignDefaultLayoutAsync(ctx);
        }
        // Connectors come last: both endpoint aliases must already be in AliasToEntity, which only
        // the node passes fill.
        await CreateConnectorsAsync(ctx);

        stopwatch.Stop();
        LogApplyTelemetry(ctx, request, stopwatch.ElapsedMilliseconds);

        // The result carries the diagram id, warnings for everything imported unbound, the names
        // of created Systems, Services and Domains, and the count of skipped relationships.
        return ctx.Result;
    }

    /// <summary>
    /// Writes one structured summary line per apply. Aliases re-pointed at an existing node are not
    /// counted, because only newly inserted rows are in AllInsertedNodes. nullEntityLookupCount
    /// counts rows stored unbound, including those unbound by the model rules at insert.
    /// </summary>
    private void LogApplyTelemetry(ApplyContext ctx, C4ImportApplyRequest request, long durationMs)
    {
        if (_logger is null)
        {
            return;
        }

        int nodesCreated = ctx.AllInsertedNodes.Count;
        int nullEntityLookupCount = ctx.AllInsertedNodes.Count(n => !n.RepositoryEntityId.HasValue);

        _logger.LogInformation(
            "C4 import apply: diagramSetId={DiagramSetId} diagramName={DiagramName} nodesCreated={NodesCreated} nodesByEntityType={@NodesByEntityType} nullEntityLookupCount={NullEntityLookupCount} durationMs={DurationMs}",
            request.C4DiagramSetId,
            request.DiagramName,
            nodesCreated,
            ctx.AllInsertedNodes.GroupBy(n => n.RepositoryEntityType.ToString()).ToDictionary(g => g.Key, g => g.Count()),
            nullEntityLookupCount,
            durationMs);
    }

    private async Task<C4DiagramModel> CreateDiagramAsync(
        C4ImportApplyRequest request,
        C4ImportModel parsedDiagram,
        int? scopeEntityType,
        int? scopeEntityId,
        C4EntityReference subject,
        Guid correlationId,
        C4DiagramState? stateOverride = null)
    {
        // A DiagramMode outside the enum is stored as mode 0 rather than rejected.
        C4DiagramMode mode = (C4DiagramMode)(Enum.IsDefined(typeof(C4DiagramMode), request.DiagramMode) ? (int)request.DiagramMode : 0);
        // The state comes from stateOverride when one is given, which is Draft while a scope
        // System is pending. Otherwise the request's integer state is cast directly.
        var diagramModel = new C4DiagramModel
        {
            Name = request.DiagramName,
            C4DiagramSetId = request.C4DiagramSetId,
            DiagramType = parsedDiagram.DiagramType,
            DiagramState = (C4DiagramState)(stateOverride.HasValue ? (int)stateOverride.Value : request.DiagramState),
            DiagramMode = mode,
            ScopeEntityType = scopeEntityType,
            ScopeEntityId = scopeEntityId,
            SubjectEntityType = subject?.EntityType,
            SubjectEntityId = subject?.EntityId
        };

        // The returned model supplies the C4DiagramId used by every later row, and it is the same
        // object that CreateScopeSystemAsync later updates.
        return await _diagramService.InsertAsync(diagramModel, correlationId);
    }

    /// <summary>
    /// For example, no override and a DiagramLevel that is not a defined C4DiagramType value gives
    /// null, and the parser decides the type itself.
    /// </summary>
    private static C4DiagramType? ResolveParserHint(C4ImportApplyRequest request)
    {
        if (request.DiagramTypeOverride.HasValue)
        {
            return request.DiagramTypeOverride.Value;
        }

        return Enum.IsDefined(typeof(C4DiagramType), request.DiagramLevel) ? (C4DiagramType)request.DiagramLevel : null;
    }

    /// <summary>
    /// Decides the scope when no __scope row applies. An explicit picker value is validated and
    /// used as is. Otherwise only Container and Component diagrams can infer a scope, and only from
    /// a single System candidate.
    /// </summary>
    private static (int? ScopeType, int? ScopeId) ResolveScope(
        C4ImportApplyRequest request,
        C4ImportModel parsedDiagram,
        C4ImportValidationResult validationResult)
    {
        // Enterprise diagrams are never scoped, even when the client sent a picker value.
        if (parsedDiagram.DiagramType == C4DiagramType.Enterprise)
        {
            return (null, null);
        }

        // Explicit picker wins for every scoped type, checked against the model's scope rules;
        // when absent, Container/Component fall back to the validation's single System subject
        // candidate and every other type starts unbound.
        if (request.SelectedSubjectEntityType.HasValue && request.SelectedSubjectEntityId.HasValue)
        {
            // The picked type and id are checked against the model rules for this diagram type.
            // Any rule message is raised unchanged as a validation error.
            string scopeError = C4ModelRules.GetScopeError(parsedDiagram.DiagramType, request.SelectedSubjectEntityType, request.SelectedSubjectEntityId);
            if (scopeError != null)
            {
                throw new C4ImportApplyValidationException(scopeError);
            }

            return (request.SelectedSubjectEntityType.Value, request.SelectedSubjectEntityId.Value);
        }

        if (parsedDiagram.DiagramType is not (C4DiagramType.Container or C4DiagramType.Component))
        {
            return (null, null);
        }

        // Exactly one candidate binds only when it is a System. A lone Service candidate leaves
        // the diagram unscoped rather than failing the import.
        if (validationResult.SubjectCandidates.Count == 1)
        {
            if (validationResult.SubjectCandidates[0].EntityType != (int)C4NodeEntityType.System)
            {
                return (null, null);
            }

            return (validationResult.SubjectCandidates[0].EntityType, validationResult.SubjectCandidates[0].EntityId);
        }
        // No candidates means the diagram stays unscoped. Two or more candidates fall through to
        // the error below, which lists every candidate name and asks the user to choose.
        if (validationResult.SubjectCandidates.Count == 0)
        {
            return (null, null);
        }

        throw new C4ImportApplyValidationException(
            $"Multiple {C4ModelRules.ScopeLabel(parsedDiagram.DiagramType)} subject candidates found for this {parsedDiagram.DiagramType} diagram " +
            $"({string.Join(", ", validationResult.SubjectCandidates.Select(c => $"'{c.EntityName}'"))}). " +
            "Please select the intended subject entity before importing.");
    }

    /// <summary>
    /// Validates the importer's optional <c>__scope</c> row and plans how the Architectural Scope gets
    /// its value. Returns <see langword="null"/> when no row applies; the Scope is then resolved by
    /// <see cref="ResolveScope"/>.
    /// </summary>
    private static ScopeFromRow PlanScopeFromRow(
        C4ImportApplyRequest request,
        C4ImportModel parsedDiagram,
        C4ImportValidationResult validationResult,
        IReadOnlyDictionary<string, C4ImportConflictResolution> resolutionLookup)
    {
        // Returns null, deferring to ResolveScope, in three cases: no alias was chosen, an
        // explicit subject id was picked (the picker wins), or the diagram type allows no scope
        // entity types at all.
        string alias = request.SelectedScopeImportAlias?.Trim();
        if (string.IsNullOrEmpty(alias) || request.SelectedSubjectEntityId.HasValue || C4ModelRules.AllowedScopeEntityTypes(parsedDiagram.DiagramType).Count == 0)
        {
            return null;
        }

        // Only a top-level System can be the Architectural Scope.
        bool isSystemBoundary = parsedDiagram.Actors.Exists(a => string.Equals(a.Alias, alias, StringComparison.OrdinalIgnoreCase) && a.ActorKind is C4ImportActorKind.System or C4ImportActorKind.Database or C4ImportActorKind.Queue) ||
                                parsedDiagram.Boundaries.Exists(b => string.Equals(b.Alias, alias, StringComparison.OrdinalIgnoreCase) && b.BoundaryType == C4BoundaryType.System);
        // Qualifying shapes are actors of kind System, Database or Queue, or a boundary of type
        // System, matched by alias ignoring case. Person and external kinds do not qualify.
        if (!isSystemBoundary)
        {
            throw new C4ImportApplyValidationException($"'{alias}' is not a System or System_Boundary of this diagram, so it can't be its Architectural Scope.");
        }

        // The alias must also appear among the validation matches. Both failures give the same
        // message, so the user sees one consistent error.
        var scopeRow = FindScopeRow(validationResult, alias);
        if (scopeRow == null)
        {
            throw new C4ImportApplyValidationException($"'{alias}' is not a System or System_Boundary of this diagram, so it can't be its Architectural Scope.");
        }

        // With no resolution, scopeResolution stays null, and ResolveEntityId then falls back to
        // the row's match status.
        resolutionLookup.TryGetValue(alias, out var scopeResolution);

        bool skip = scopeResolution != null && scopeResolution.Resolution == C4ImportConflictResolutionType.Skip;

        // With no user choice, an ExactMatch row binds to its matched System. An Ambiguous or
        // NoMatch row gives null, which makes createSystem true. A Create resolution also gives
        // null and likewise creates a System.
        int? existingSystemId = skip ? null : ResolveEntityId(scopeRow, scopeResolution);

        bool createSystem = !skip && !existingSystemId.HasValue;

        // A bound System is checked against the scope rules now, before the diagram is inserted,
        // so an invalid choice leaves nothing behind.
        if (existingSystemId.HasValue)
        {
            int systemId = existingSystemId.Value;
            string scopeError = C4ModelRules.GetScopeError(parsedDiagram.DiagramType, (int)ScopeEntityTypeValues.System, systemId);
            if (scopeError != null)
            {
                throw new C4ImportApplyValidationException(scopeError);
            }
        }

        if (skip && request.DiagramState == (int)C4DiagramState.Active)
        {
            // Skip + Active would strand a diagram with no scope.
            string scopeError = C4ModelRules.GetScopeError(parsedDiagram.DiagramType, null, null, true);
            if (scopeError != null)
            {
                throw new C4ImportApplyValidationException(
                    $"'{scopeRow.ImportName}' is left unbound, so the diagram has no Architectural Scope. Import it as a Draft, or choose a System. {scopeError}");
            }
        }

        // Skip yields no id and no creation, so the diagram starts unscoped.
        return new ScopeFromRow(alias, existingSystemId, createSystem);
    }

    /// <summary>
    /// Creates the Repository System for a <c>__scope</c> row, binds it to the row's alias as
    /// UseExisting so later passes reuse it, and stamps it as the diagram's Architectural Scope.
    /// The diagram was created as Draft and gets the requested state here.
    /// </summary>
    private async Task CreateScopeSystemAsync(ApplyContext ctx, string alias, C4DiagramState requestedState)
    {
        // The row and alias were checked during planning, so they are known to exist here.
        var scopeRow = FindScopeRow(ctx.ValidationResult, alias);

        // The resolution may be null when the user left the row at its default. In that case one
        // is added to the lookup further down.
        var scopeResolution = GetResolution(ctx.ResolutionLookup, alias);

        // A top-level System can be an actor shape (e.g. SystemDb) as well as a System_Boundary;
        // either way it becomes the System repository record and the scope binding.
        var scopeActor = ctx.ParsedDiagram.Actors.FirstOrDefault(a => string.Equals(a.Alias, alias, StringComparison.OrdinalIgnoreCase));

        int scopeSystemId;

        // The actor path goes through CreateActorSystem, which checks and reserves the name and
        // records the creation. It also derives the System's C4Type from the actor kind, such as
        // SystemDb for a Database actor.
        if (scopeActor != null)
        {
            var resolvedName = ResolveEntityTargetName(ctx, scopeResolution, scopeRow, C4ImportEntityKind.System, scopeActor.Alias, scopeActor.Name);
            scopeSystemId = CreateActorSystem(ctx, scopeActor, scopeResolution, resolvedName);
        }
        else
        {
            // First cannot fail here: planning proved the alias is either a qualifying actor or a
            // System boundary, and actors were tried first.
            var scopeBoundary = ctx.ParsedDiagram.Boundaries.First(b => string.Equals(b.Alias, alias, StringComparison.OrdinalIgnoreCase));

            // The boundary path takes only the user's target name or the parsed name. It skips
            // matched and boundary-qualified names because a new System is being created.
            var resolvedName = ResolveTargetName(scopeResolution, scopeBoundary.Name);

            // Throws when a System with this name already exists in the repository list or was
            // reserved earlier in this run. The reservation then blocks a second alias from
            // creating the same name.
            EnsureCreateNameDoesNotExist(ctx, C4ImportEntityKind.System, resolvedName, scopeBoundary.Alias);
            ReserveCreateName(ctx, C4ImportEntityKind.System, resolvedName);

            // A boundary-backed scope System is always stored with C4Type System. The user's
            // description wins over the parsed one when it is not empty.
            var createdSystem = _systemManager.Save(new GallerelSystem
            {
                Name = resolvedName,
                Description = string.IsNullOrEmpty(scopeResolution?.Description) ? scopeBoundary.Description : scopeResolution.Description,
                C4Type = (int)C4ActorType.System,
                IsActive = true
            }, ctx.ImportCorrelationId);

            ctx.Result.CreatedSystems.Add(resolvedName);

            scopeSystemId = createdSystem.SystemId.Value;
        }

        // Bind the resolved scope entity so every downstream node claims the same ID.
        if (scopeResolution is null)
        {
            // The lookup is mutated in place. Every later GetResolution for this alias, in the
            // boundary, container and actor passes, now sees this UseExisting binding.
            scopeResolution = new C4ImportConflictResolution { ImportAlias = alias };
            ctx.ResolutionLookup[alias] = scopeResolution;
        }

        scopeResolution.Resolution = C4ImportConflictResolutionType.UseExisting;
        scopeResolution.ExistingEntityId = scopeSystemId;

        // Stamp the scope onto the already-created diagram and give it the requested state.
        ctx.CreatedDiagram.ScopeEntityType = (int)ScopeEntityTypeValues.System;
        ctx.CreatedDiagram.ScopeEntityId = scopeSystemId;
        ctx.CreatedDiagram.DiagramState = requestedState;
        // One update persists the scope type, scope id and requested state together, so the
        // diagram only leaves Draft once it has its scope.
        await _diagramService.UpdateAsync(ctx.CreatedDiagram, ctx.ImportCorrelationId);
    }

    /// <summary>
    /// Matches on alias only, ignoring case and entity kind, and returns the first such row or
    /// null.
    /// </summary>
    private static C4ImportEntityMatch FindScopeRow(C4ImportValidationResult validationResult, string alias) =>
        validationResult.EntityMatches.FirstOrDefault(m =>
            string.Equals(m.ImportAlias, alias, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Decides the component diagram's subject. Explicit request fields win, then a user-resolved
    /// subject-boundary row, then a single derivable candidate. Any other case yields no subject.
    /// </summary>
    private static C4EntityReference ResolveComponentSubject(
        C4ImportApplyRequest request,
        C4ImportModel parsedDiagram,
        C4ImportValidationResult validationResult,
        IReadOnlyDictionary<string, C4ImportConflictResolution> resolutionLookup)
    {
        if (request.ComponentSubjectEntityType.HasValue || request.ComponentSubjectEntityId.HasValue)
        {
            var explicitType = request.ComponentSubjectEntityType.HasValue
                ? (C4NodeEntityType?)request.ComponentSubjectEntityType.Value
                : null;
            string subjectError = C4ModelRules.GetSubjectError(parsedDiagram.DiagramType, explicitType, request.ComponentSubjectEntityId);
            if (subjectError != null)
            {
                throw new C4ImportApplyValidationException(subjectError);
            }

            // A missing or Unknown type yields no subject even when an id was sent.
            // GetSubjectError has already decided whether that combination is acceptable.
            return explicitType is null or C4NodeEntityType.Unknown ? null : new C4EntityReference(explicitType.Value, request.ComponentSubjectEntityId!.Value);
        }

        // For component diagrams, subject is a bindable Service or Contract in the nested derived boundary.
        if (parsedDiagram.DiagramType != C4DiagramType.Component)
        {
            return null;
        }

        // A subject-boundary row the user resolved (UseExisting or Skip) decides the subject.
        if (TryGetSubjectFromBoundaryRow(validationResult, resolutionLookup, out var subjectFromBoundary))
        {
            return subjectFromBoundary;
        }

        // Candidates are narrowed to those carrying a subject entity and, when a scope id was
        // picked, to those whose EntityId equals it. Exactly one survivor becomes the subject;
        // zero or several leave the subject empty without an error.
        var componentSubjects = validationResult.SubjectCandidates
            .Where(c => c.SubjectEntityType.HasValue && c.SubjectEntityId.HasValue)
            .Where(c => !request.SelectedSubjectEntityId.HasValue || c.EntityId == request.SelectedSubjectEntityId.Value)
            .ToList();

        return componentSubjects.Count == 1
            ? new C4EntityReference(componentSubjects[0].SubjectEntityType.Value, componentSubjects[0].SubjectEntityId.Value)
            : null;
    }

    /// <summary>
    /// Looks at subject-boundary rows in match order, and the first one with Skip or a usable
    /// UseExisting decides. Skip returns true with a null subject, so the caller stops searching
    /// and the diagram gets no subject. Rows with no resolution or with Create are passed over.
    /// </summary>
    private static bool TryGetSubjectFromBoundaryRow(
        C4ImportValidationResult validationResult,
        IReadOnlyDictionary<string, C4ImportConflictResolution> resolutionLookup,
        out C4EntityReference subject)
    {
        subject = null;

        foreach (var boundaryMatch in validationResult.EntityMatches
                     .Where(m => m.EntityKind == C4ImportEntityKind.Boundary && m.IsSubjectBoundary))
        {
            if (resolutionLookup.TryGetValue(boundaryMatch.ImportAlias, out var res))
            {
                if (res.Resolution == C4ImportConflictResolutionType.Skip)
                {
                    return true;
                }
                if (res.Resolution == C4ImportConflictResolutionType.UseExisting && res.ExistingEntityId.HasValue)
                {
                    // The type comes from an override when it is Service or Contract, otherwise
                    // Contract when the row matched a Contract, and otherwise Service. For
                    // example, an Unknown override on a Service match gives Service.
                    C4NodeEntityType type = res.EntityTypeOverride is C4NodeEntityType.Service or C4NodeEntityType.Contract
                        ? res.EntityTypeOverride!.Value
                        : boundaryMatch.ResolvedEntityType == C4NodeEntityType.Contract
                            ? C4NodeEntityType.Contract
                            : C4NodeEntityType.Service;
                    string subjectError = C4ModelRules.GetSubjectError(C4DiagramType.Component, type, res.ExistingEntityId);
                    if (subjectError != null)
                    {
                        throw new C4ImportApplyValidationException(subjectError);
                    }

                    subject = new C4EntityReference(type, res.ExistingEntityId.Value);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// A Service subject gives its own System. A Contract subject gives the contract's System or,
    /// failing that, the System of the contract's Service. Ids absent from the lists give null.
    /// </summary>
    private int? OwningSystemId(C4EntityReference subject)
    {
        if (subject.EntityType == C4NodeEntityType.Service)
        {
            return _services.FirstOrDefault(s => s.ServiceId == subject.EntityId)?.System?.SystemId;
        }

        var contract = _contracts.FirstOrDefault(c => c.ContractId == subject.EntityId);

        return contract?.System?.SystemId
               ?? _services.FirstOrDefault(s => s.ServiceId == contract?.Service?.ServiceId)?.System?.SystemId;
    }

    /// <summary>
    /// Inserts one boundary row per parsed boundary, in parsed order, binding each one to the
    /// derived subject, to a Repository entity, or to a Domain. It may create a Domain when the
    /// user asked for it.
    /// </summary>
    private async Task ProcessBoundariesAsync(ApplyContext ctx)
    {
        foreach (var boundary in ctx.ParsedDiagram.Boundaries)
        {
            // A subject boundary takes the diagram's derived subject binding; other boundaries bind
            // to a Repository entity or to a Domain.
            var isSubjectBoundary = IsSubjectBoundary(ctx, boundary);
            // Only subject boundaries that the model rules treat as derived get a binding here.
            // That binding is computed from the diagram's scope and subject, so it always agrees
            // with the diagram row.
            var derivedSubject = isSubjectBoundary && C4ModelRules.IsDerivedSubjectBoundary(ctx.CreatedDiagram.DiagramType, boundary.BoundaryType, true)
                ? C4ModelRules.SubjectBoundaryBinding(ctx.CreatedDiagram.DiagramType, ctx.CreatedDiagram.ScopeEntityType, ctx.CreatedDiagram.ScopeEntityId,
                    ctx.CreatedDiagram.SubjectEntityType, ctx.CreatedDiagram.SubjectEntityId)
                : null;

            var match = FindMatch(ctx.ValidationResult, boundary.Alias, C4ImportEntityKind.Boundary);
            var resolution = GetResolution(ctx.ResolutionLookup, boundary.Alias);

            C4EntityReference binding = derivedSubject;
            int? domainId = null;

            var resolvedBoundaryName = ResolveTargetName(resolution, boundary.Name);

            // There are three cases. A non-subject boundary whose type cannot hold a Domain gets
            // an entity binding limited to the allowed types. A non-subject boundary that can hold
            // a Domain, and is not a grouping inside the subject boundary, gets a Domain. Subject
            // boundaries and inner groupings keep the derived binding or nothing.
            if (!isSubjectBoundary && !C4ModelRules.AllowsDomainBinding(C4ImportMatchingService.BindingBoundaryType(ctx.CreatedDiagram.DiagramType, boundary)))
            {
                binding = ResolveEntityBinding(ctx, match, resolution,
                    C4ModelRules.AllowedBoundaryBindings(C4ImportMatchingService.BindingBoundaryType(ctx.CreatedDiagram.DiagramType, boundary)), boundary.Name);
            }
            else if (!isSubjectBoundary && !C4ImportMatchingService.IsGroupingInsideSubjectBoundary(ctx.CreatedDiagram.DiagramType, boundary, ctx.ParsedDiagram.Boundaries))
            {
                // The id comes from a UseExisting resolution, or from an exact match when the user
                // made no choice.
                domainId = ResolveEntityId(match, resolution);

                // A Domain is created only on an explicit Create. A boundary with no resolution
                // and no exact match is stored without a Domain.
                if (!domainId.HasValue && resolution != null && resolution.Resolution == C4ImportConflictResolutionType.Create)
                {
                    EnsureCreateNameDoesNotExist(ctx, C4ImportEntityKind.Boundary, resolvedBoundaryName, boundary.Alias);
                    ReserveCreateName(ctx, C4ImportEntityKind.Boundary, resolvedBoundaryName);

                    // The limit is checked after the name check, so a duplicate name is reported
                    // first. The current count is read from the domain manager on every check.
                    EnsureDomainLimitAllowsAnother(boundary.Alias);

                    // The requested DefaultBoundaryType is kept only when the rules accept it; an
                    // invalid one is stored as null instead of failing the import.
                    var createdDomain = _domainManager.Save(new Domain
                    {
                        Name = resolvedBoundaryName,
                        IsActive = true,
                        ComponentTypeId = resolution?.ComponentTypeId,
                        DefaultBoundaryType = C4ModelRules.GetDomainDefaultBoundaryTypeError(resolution?.DefaultBoundaryType) == null ? resolution?.DefaultBoundaryType : null,
                        DefaultTypeLabel = resolution?.DefaultTypeLabel
                    }, ctx.ImportCorrelationId);

                    domainId = createdDomain.DomainId;
                    ctx.Result.CreatedDomains.Add(resolvedBoundaryName);
                }
            }

            var boundaryModel = new C4DiagramBoundaryModel
            {
                C4DiagramId = ctx.CreatedDiagram.C4DiagramId,
                DomainId = domainId,
                IsSubjectBoundary = isSubjectBoundary,
                RepositoryEntityType = binding is not null ? (int?)binding.EntityType : null,
                RepositoryEntityId = binding?.EntityId,
                BoundaryType = (int)boundary.BoundaryType,
                Alias = boundary.Alias,
                DisplayName = resolvedBoundaryName,
                Description = boundary.Description
            };

            // A parent is linked only if it was inserted earlier in this loop. A child listed
            // before its parent, or one naming an unknown alias, is stored with no parent.
            if (!string.IsNullOrEmpty(boundary.ParentAlias) &&
                ctx.BoundaryToBoundaryId.TryGetValue(boundary.ParentAlias, out var structuralParentId))
            {
                boundaryModel.ParentC4DiagramBoundaryId = structuralParentId;
            }

            // The model rules may clear the Domain and entity binding before insert, adding a
            // warning. The stored model reflects that, and layout works from it.
            int boundaryId = await InsertBoundaryByTheModelRulesAsync(ctx, boundaryModel);
            boundaryModel.C4DiagramBoundaryId = boundaryId;
            // Keyed ignoring case. A repeated alias overwrites the earlier id, so later lookups
            // use the last boundary with that alias.
            ctx.BoundaryToBoundaryId[boundary.Alias] = boundaryId;
            ctx.AllInsertedBoundaries.Add(boundaryModel);
        }
    }

    /// <summary>
    /// Decides whether a boundary is the diagram's subject or scope shell. The boundary must first
    /// pass the shell test for the diagram type, and then it has to tie back to the diagram's
    /// actual subject or scope.
    /// </summary>
    private static bool IsSubjectBoundary(ApplyContext ctx, C4ImportBoundary boundary)
    {
        if (!C4ImportMatchingService.IsSubjectShellBoundary(ctx.CreatedDiagram.DiagramType, boundary))
        {
            return false;
        }

        var diagram = ctx.CreatedDiagram;

        // Check for a concrete bound element consumed by this boundary.
        if (diagram.DiagramType == C4DiagramType.Component)
        {
            // A boundary row the user resolved to the subject also counts.
            var subjectResolution = GetResolution(ctx.ResolutionLookup, boundary.Alias);

            // In a Component diagram, the boundary must carry a validation candidate with exactly
            // the diagram's subject, or a user UseExisting resolution whose id equals the subject
            // id. That second test compares ids only, not types.
            if (diagram.SubjectEntityType.HasValue)
            {
                return ctx.ValidationResult.SubjectCandidates.Exists(c =>
                           string.Equals(c.BoundaryAlias, boundary.Alias, StringComparison.OrdinalIgnoreCase) &&
                           c.SubjectEntityType == diagram.SubjectEntityType &&
                           c.SubjectEntityId == diagram.SubjectEntityId) ||
                       (subjectResolution != null && subjectResolution.Resolution == C4ImportConflictResolutionType.UseExisting &&
                        subjectResolution.ExistingEntityId == diagram.SubjectEntityId);
            }

            return false;
        }

        // Outside Component diagrams, an unscoped diagram has no subject boundary. Otherwise the
        // boundary must be the alias chosen as scope (with no picked id), or carry a candidate
        // with no subject entity that points at exactly the scope entity.
        if (diagram.ScopeEntityType == null || diagram.ScopeEntityId == null)
        {
            return false;
        }

        // Top-level System scope boundary — the shell consumed by C4Diagram.ScopeEntity.
        if (diagram.ScopeEntityType.Value == (int)ScopeEntityTypeValues.System &&
            ctx.Request.SelectedSubjectEntityId == null &&
            string.Equals(ctx.Request.SelectedScopeImportAlias?.Trim(), boundary.Alias, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return ctx.ValidationResult.SubjectCandidates.Exists(c =>
            string.Equals(c.BoundaryAlias, boundary.Alias, StringComparison.OrdinalIgnoreCase) &&
            c.SubjectEntityType == null &&
            c.EntityType == diagram.ScopeEntityType.Value &&
            c.EntityId == diagram.ScopeEntityId.Value);
    }

    /// <summary>
    /// Returns the diagram's scope System when the container sits, directly or through any chain of
    /// parent boundaries, inside the subject boundary of a System-scoped Container diagram. For
    /// example, a container in boundary A whose parent B is the subject boundary gets the scope id.
    /// Any other case gives null.
    /// </summary>
    private static int? ScopeSystemOfContainerInSubjectBoundary(ApplyContext ctx, C4ImportContainer container)
    {
        var diagram = ctx.CreatedDiagram;

        if (diagram.DiagramType != C4DiagramType.Container ||
            diagram.ScopeEntityType != (int)ScopeEntityTypeValues.System ||
            diagram.ScopeEntityId == null)
        {
            return null;
        }

        int systemId = diagram.ScopeEntityId.Value;

        // The visited set stops the walk if parent aliases form a loop. Alias comparison in this
        // walk is exact and case-sensitive.
        var visited = new HashSet<string>(StringComparer.Ordinal);

        var walk = container.BoundaryAlias;

        while (!string.IsNullOrEmpty(walk) && visited.Add(walk))
        {
            var boundary = ctx.ParsedDiagram.Boundaries.FirstOrDefault(b => string.Equals(b.Alias, walk, StringComparison.Ordinal));

            // A parent alias that names no parsed boundary ends the walk with no System.
            if (boundary is null)
            {
                return null;
            }

            if (IsSubjectBoundary(ctx, boundary))
            {
                return systemId;
            }

            walk = boundary.ParentAlias;
        }

        return null;
    }

    /// <summary>
    /// Inserts one node per parsed container. Component-level kinds are handed to
    /// ProcessComponentNodeAsync, and the rest may bind to, or create, a System or Service.
    /// gridIndex is shared by both kinds so their fallback positions never overlap.
    /// </summary>
    private async Task ProcessContainersAsync(ApplyContext ctx)
    {
        var diagramType = ctx.CreatedDiagram.DiagramType;
        var gridIndex = 0;

        foreach (var container in GetAllContainers(ctx.ParsedDiagram))
        {
            // The parsed element kind is mapped to the kind stored for this diagram type. That
            // stored kind, not the parsed one, chooses the component path and the allowed
            // bindings.
            var nodeKind = C4ImportMatchingService.StoredElementKind(diagramType, container.C4ElementKind);
            if (C4DiagramHelper.IsComponentLevel(nodeKind))
            {
                gridIndex = await ProcessComponentNodeAsync(ctx, container, gridIndex);
                continue;
            }

            var allowedBindings = C4ImportMatchingService.AllowedNodeBindings(diagramType, nodeKind);

            // A container's validation row may be listed as a Container or as a Contract, so both
            // kinds are tried in that order.
            var serviceMatch = FindMatch(ctx.ValidationResult, container.Alias, C4ImportEntityKind.Container);
            if (serviceMatch is null)
            {
                serviceMatch = FindMatch(ctx.ValidationResult, container.Alias, C4ImportEntityKind.Contract);
            }

            var resolution = GetResolution(ctx.ResolutionLookup, container.Alias);

            var shouldCreate = resolution?.Resolution == C4ImportConflictResolutionType.Create;

            var existingEntityId = ResolveEntityId(serviceMatch, resolution);

            var targetName = ResolveEntityTargetName(ctx, resolution, serviceMatch, C4ImportEntityKind.Container, container.Alias, container.Name);

            var resolvedDescription = !string.IsNullOrEmpty(resolution?.Description) ? resolution.Description : container.Description;

            int containerType = ResolveContainerType(resolution, container);

            string containerTechnology = ResolveContainerTechnology(resolution, container);

            // The type is the user's override, then the matched type, then Service if allowed,
            // then System if allowed, and Unknown otherwise.
            var entityType = ResolveContainerEntityType(serviceMatch, resolution, allowedBindings);

            // A type this node kind may not bind is dropped with a warning. The node is imported
            // unbound and nothing is created for it.
            if (entityType != C4NodeEntityType.Unknown &&
                !allowedBindings.Contains(entityType))
            {
                ctx.Result.Warnings.Add(
                    C4ModelRules.GetNodeError(diagramType, nodeKind, entityType, targetName) +
                    " It was imported unbound.");

                entityType = C4NodeEntityType.Unknown;
                existingEntityId = null;
                shouldCreate = false;
            }

            // Only a System or a Service can be created here. A Create for any other type falls
            // through to the unbound branch below. Each created name is checked and reserved
            // first, so a second alias with the same name fails.
            if (!existingEntityId.HasValue && shouldCreate && entityType == C4NodeEntityType.System)
            {
                EnsureCreateNameDoesNotExist(ctx, C4ImportEntityKind.System, targetName, container.Alias);
                ReserveCreateName(ctx, C4ImportEntityKind.System, targetName);

                var createdSystem = _systemManager.Save(new GallerelSystem
                {
                    Name = targetName,
                    Description = !string.IsNullOrEmpty(resolution?.Description) ? resolution.Description : container.Description,
                    IsActive = true
                }, ctx.ImportCorrelationId);

                existingEntityId = createdSystem.SystemId;

                ctx.Result.CreatedSystems.Add(targetName);
            }
            else if (!existingEntityId.HasValue && shouldCreate && entityType == C4NodeEntityType.Service)
            {
                // The new Service is linked to a System only when the container lies inside the
                // subject boundary of a System-scoped Container diagram. Elsewhere it is created
                // with no System.
                EnsureCreateNameDoesNotExist(ctx, C4ImportEntityKind.Container, targetName, container.Alias);
                ReserveCreateName(ctx, C4ImportEntityKind.Container, targetName);

                var createdService = _serviceManager.Save(new Service
                {
                    Name = targetName,
                    Description = !string.IsNullOrEmpty(resolution?.Description) ? resolution.Description : container.Description,
                    C4Technology = containerTechnology,
                    C4ContainerType = containerType,
                    ComponentTypeId = resolution?.ComponentTypeId,
                    System = ScopeSystemOfContainerInSubjectBoundary(ctx, container) is { } subjectSystemId
                        ? new GallerelSystem { SystemId = subjectSystemId }
                        : null,
                    IsActive = true
                }, ctx.ImportCorrelationId);

                // From here on the node is bound to the newly created entity exactly as if the
                // user had chosen UseExisting.
                existingEntityId = createdService.ServiceId;

                ctx.Result.CreatedServices.Add(targetName);
            }
            else if (!existingEntityId.HasValue)
            {
                // Nothing bound and nothing created: the node is imported unbound.
                entityType = C4NodeEntityType.Unknown;
            }

            // Null when the container names no boundary or its boundary was not inserted, and the
            // node then sits at diagram level.
            var boundaryId = await ResolveContainerBoundaryIdAsync(ctx, container);

            // An icon mapping for the alias wins over the resolution's and the match's component type.
            var componentTypeId = ResolveIconTypeId(ctx, container.Alias, resolution?.ComponentTypeId ?? serviceMatch?.ComponentTypeId);
            var diagramNode = BuildImportedNode(
                ctx.CreatedDiagram.C4DiagramId,
                boundaryId,
                container.Alias,
                targetName,
                resolvedDescription,
                containerTechnology,
                entityType,
                existingEntityId,
                nodeKind,
                componentTypeId,
                gridIndex);

            // The returned index advances only when a new row was actually inserted.
            gridIndex = await InsertImportedNodeAsync(ctx, diagramNode, gridIndex);
        }
    }

    /// <summary>
    /// Returns the inserted boundary id for the element's alias, or null when there is none.
    /// </summary>
    private static async Task<int?> ResolveContainerBoundaryIdAsync(ApplyContext ctx, C4ImportContainer container)
    {
        return !string.IsNullOrEmpty(container.BoundaryAlias) &&
               ctx.BoundaryToBoundaryId.TryGetValue(container.BoundaryAlias, out var boundaryId)
            ? boundaryId
            : null;
    }

    /// <summary>
    /// Components bind only to existing entities from their allowed list, and never create one. A
    /// Create request produces a warning and, since ResolveEntityId returns null for Create, an
    /// unbound node.
    /// </summary>
    private async Task<int> ProcessComponentNodeAsync(ApplyContext ctx, C4ImportContainer component, int serviceIndex)
    {
        var diagramType = ctx.CreatedDiagram.DiagramType;

        var componentMatch = FindMatch(ctx.ValidationResult, component.Alias, C4ImportEntityKind.Component);
        var resolution = GetResolution(ctx.ResolutionLookup, component.Alias);

        var boundaryId = await ResolveContainerBoundaryIdAsync(ctx, component);

        var targetName = ResolveEntityTargetName(ctx, resolution, componentMatch, C4ImportEntityKind.Component, component.Alias, component.Name);

        var resolvedDescription = !string.IsNullOrEmpty(resolution?.Description) ? resolution.Description : component.Description;

        var componentTypeId = ResolveIconTypeId(ctx, component.Alias, resolution?.ComponentTypeId ?? componentMatch?.ComponentTypeId);

        // A Component is never created in the Repository.
        bool createRequested = resolution is { Resolution: C4ImportConflictResolutionType.Create };
        if (createRequested)
        {
            ctx.Result.Warnings.Add(
                $"The {component.C4ElementKind} node '{targetName}' was imported unbound: a Component is never created in the Repository.");
        }

        // Allowed bindings are looked up from the parsed element kind, which is also the kind
        // stored on the node.
        var allowedBindings = C4ImportMatchingService.AllowedNodeBindings(diagramType, component.C4ElementKind);

        var entityBinding = ResolveEntityBinding(ctx, componentMatch, resolution, allowedBindings, targetName);

        var diagramNode = BuildImportedNode(
            ctx.CreatedDiagram.C4DiagramId, boundaryId, component.Alias, targetName, resolvedDescription,
            component.Technology, entityBinding?.EntityType ?? C4NodeEntityType.Unknown,
            entityBinding?.EntityId, component.C4ElementKind, componentTypeId, serviceIndex);

        return await InsertImportedNodeAsync(ctx, diagramNode, serviceIndex);
    }

    /// <summary>
    /// Inserts an imported element node. A node whose repository entity was already inserted in this
    /// import (the parser lists an element both inside a container and at the parent scope, leaving
    /// the same entity on two <see cref="C4DiagramNodeModel"/> aliases) cannot be inserted a second
    /// time — the table's unique index on <c>(C4DiagramId, RepositoryEntityType, RepositoryEntityId)</c>
    /// rejects it. It is re-pointed at the already-created node and does not occupy a grid slot.
    /// </summary>
    private async Task<int> InsertImportedNodeAsync(ApplyContext ctx, C4DiagramNodeModel node, int gridIndex)
    {
        // The duplicate test uses the binding the node was built with, before any model rule has
        // run on it.
        var nodeEntityType = node.RepositoryEntityType;

        // For example, the same Service 7 under aliases api and api2: the second alias is mapped
        // to the first node's id, no row is inserted and the grid index stays the same. Connectors
        // from either alias then attach to the one node.
        if (node.RepositoryEntityId is int duplicateEntityId &&
            ctx.InsertedEntityNodes.TryGetValue((nodeEntityType, duplicateEntityId), out int existingDiagramNodeId))
        {
            ctx.AliasToEntity[node.Alias] = ((int)nodeEntityType, existingDiagramNodeId);
            return gridIndex;
        }

        int diagramNodeId = await InsertNodeByTheModelRulesAsync(ctx, node);

        node.C4DiagramNodeId = diagramNodeId;
        // Re-read after insert because the model rules may have cleared the binding. A node
        // stripped that way is not registered in InsertedEntityNodes, so a later alias for the
        // same entity still gets its own row.
        nodeEntityType = node.RepositoryEntityType;

        if (node.RepositoryEntityId is int entityId)
        {
            ctx.InsertedEntityNodes[(nodeEntityType, entityId)] = diagramNodeId;
        }

        ctx.AliasToEntity[node.Alias] = ((int)nodeEntityType, diagramNodeId);
        ctx.CreatedNodes.Add(((int)nodeEntityType, node.RepositoryEntityId, diagramNodeId));
        ctx.AllInsertedNodes.Add(node);

        return gridIndex + 1;
    }

    /// <summary>
    /// Gives a usable binding or null with a warning. The type comes from a UseExisting override,
    /// then from the matched type, then from the first allowed type. No id at all yields null
    /// silently.
    /// </summary>
    private static C4EntityReference ResolveEntityBinding(
        ApplyContext ctx, C4ImportEntityMatch match, C4ImportConflictResolution resolution,
        IReadOnlyList<C4NodeEntityType> allowed, string elementName)
    {
        int? entityId = ResolveEntityId(match, resolution);
        if (!entityId.HasValue)
        {
            return null;
        }

        var entityType = resolution is { Resolution: C4ImportConflictResolutionType.UseExisting } && resolution.EntityTypeOverride is C4NodeEntityType overrideType && overrideType != C4NodeEntityType.Unknown
            ? overrideType
            :
            match?.ResolvedEntityType is C4NodeEntityType matchedType && matchedType != C4NodeEntityType.Unknown
                ? matchedType :
                allowed.FirstOrDefault();

        // Unknown, or a type outside the allowed list, drops the binding with a warning instead of
        // failing the import.
        if (entityType == C4NodeEntityType.Unknown || !allowed.Contains(entityType))
        {
            ctx.Result.Warnings.Add($"'{elementName}' can't be bound to {C4ModelRules.EntityTypeName(entityType)}; it was imported unbound.");
            return null;
        }

        return new C4EntityReference(entityType, entityId.Value);
    }

    /// <summary>
    /// Inserts one node per parsed actor, each treated as a Repository System. It creates the
    /// System on an explicit Create and reuses an existing node for a System already placed on the
    /// diagram.
    /// </summary>
    private async Task ProcessActorsAsync(ApplyContext ctx)
    {
        var actorIndex = 0;

        foreach (var actor in ctx.ParsedDiagram.Actors)
        {
            var match = FindMatch(ctx.ValidationResult, actor.Alias, C4ImportEntityKind.System);
            var resolution = GetResolution(ctx.ResolutionLookup, actor.Alias);

            // The scope alias already resolves here to the System made by CreateScopeSystemAsync,
            // so no second System is created for it.
            var existingSystemId = ResolveEntityId(match, resolution);

            var shouldCreateSystem = resolution is { Resolution: C4ImportConflictResolutionType.Create };

            var entityType = C4NodeEntityType.System;

            var resolvedActorName = ResolveEntityTargetName(ctx, resolution, match, C4ImportEntityKind.System, actor.Alias, actor.Name);

            if (!existingSystemId.HasValue && shouldCreateSystem)
            {
                existingSystemId = CreateActorSystem(ctx, actor, resolution, resolvedActorName);
            }
            else if (!existingSystemId.HasValue)
            {
                entityType = C4NodeEntityType.Unknown;
            }

            var componentTypeId = ResolveIconTypeId(ctx, actor.Alias, resolution?.ComponentTypeId ?? match?.ComponentTypeId);

            // Position hint 2 puts the actor on the bottom row; otherwise it goes on the top row.
            bool bottomRow = actor.PositionHint == 2;
            int x = ImportGridStartX + actorIndex * ImportGridSpacingX;
            int y = bottomRow ? 800 : 50;

            // Each actor kind maps to its matching element kind. Any kind not listed is stored as
            // a plain System element.
            var elementKind = actor.ActorKind switch
            {
                C4ImportActorKind.Person => C4ElementKind.Person,
                C4ImportActorKind.PersonExternal => C4ElementKind.PersonExternal,
                C4ImportActorKind.SystemExternal => C4ElementKind.SystemExternal,
                C4ImportActorKind.Database => C4ElementKind.SystemDb,
                C4ImportActorKind.ExternalDatabase => C4ElementKind.SystemDbExternal,
                C4ImportActorKind.Queue => C4ElementKind.SystemQueue,
                C4ImportActorKind.ExternalQueue => C4ElementKind.SystemQueueExternal,
                _ => C4ElementKind.System
            };

            // A missing or unknown boundary alias leaves the actor at diagram level.
            int? boundaryId = null;
            if (!string.IsNullOrEmpty(actor.BoundaryAlias) &&
                ctx.BoundaryToBoundaryId.TryGetValue(actor.BoundaryAlias, out var actorBoundaryId))
            {
                boundaryId = actorBoundaryId;
            }

            var resolvedDescription = !string.IsNullOrEmpty(resolution?.Description) ? resolution.Description : actor.Description;

            // The same System already sits on this diagram: reuse its node instead of inserting a second one.
            if (existingSystemId.HasValue &&
                ctx.InsertedEntityNodes.TryGetValue((C4NodeEntityType.System, existingSystemId.Value), out int existingDiagramNodeId))
            {
                ctx.AliasToEntity[actor.Alias] = ((int)C4NodeEntityType.System, existingDiagramNodeId);
                continue;
            }

            var diagramNode = new C4DiagramNodeModel
            {
                C4DiagramId = ctx.CreatedDiagram.C4DiagramId,
                C4DiagramBoundaryId = boundaryId,
                Alias = actor.Alias,
                DisplayName = resolvedActorName,
                Description = resolvedDescription,
                RepositoryEntityType = entityType,
                RepositoryEntityId = existingSystemId,
                C4ElementKind = elementKind,
                C4ComponentTypeId = componentTypeId,
                X = x,
                Y = y
            };

            // Counted only for actors that get their own row, so a reused System leaves no gap in
            // the actor row.
            actorIndex++;

            int diagramNodeId = await InsertNodeByTheModelRulesAsync(ctx, diagramNode);
            diagramNode.C4DiagramNodeId = diagramNodeId;

            // A bound actor is registered so that a later alias for the same System reuses this
            // node.
            if (existingSystemId.HasValue)
            {
                ctx.InsertedEntityNodes[(C4NodeEntityType.System, existingSystemId.Value)] = diagramNodeId;
            }

            ctx.AliasToEntity[actor.Alias] = ((int)entityType, diagramNodeId);
            ctx.CreatedNodes.Add(((int)entityType, existingSystemId, diagramNodeId));
            ctx.AllInsertedNodes.Add(diagramNode);
        }
    }

    /// <summary>
    /// Creates and records a System for an actor after checking and reserving its name. The user's
    /// resolution fields win over values derived from the parsed actor. Returns the new SystemId.
    /// </summary>
    private int CreateActorSystem(ApplyContext ctx, C4ImportActor actor, C4ImportConflictResolution actorResolution, string resolvedActorName)
    {
        EnsureCreateNameDoesNotExist(ctx, C4ImportEntityKind.System, resolvedActorName, actor.Alias);
        ReserveCreateName(ctx, C4ImportEntityKind.System, resolvedActorName);

        // Authored systemType wins over the shape-derived default.
        var c4Type = actorResolution?.C4Type ?? (int)(actor.ActorKind switch
        {
            C4ImportActorKind.Person => C4ActorType.Person,
            C4ImportActorKind.PersonExternal => C4ActorType.PersonExternal,
            C4ImportActorKind.SystemExternal => C4ActorType.SystemExternal,
            C4ImportActorKind.Database => C4ActorType.SystemDb,
            C4ImportActorKind.ExternalDatabase => C4ActorType.SystemDbExternal,
            C4ImportActorKind.Queue => C4ActorType.SystemQueue,
            C4ImportActorKind.ExternalQueue => C4ActorType.SystemQueueExternal,
            _ => C4ActorType.System
        });

        // Only a Person type takes the actor's description as its role by default. For example, a
        // Person with description Customer and no resolution role is stored with C4PersonRole
        // Customer. PersonExternal gets no default role.
        var person = c4Type == (int)C4ActorType.Person;
        var c4PersonRole = actorResolution?.C4PersonRole ?? (person ? actor.Description : null);
        var c4PositionHint = actorResolution?.C4PositionHint ?? actor.PositionHint;

        var createdSystem = _systemManager.Save(new GallerelSystem
        {
            Name = resolvedActorName,
            Description = !string.IsNullOrEmpty(actorResolution?.Description) ? actorResolution.Description : actor.Description,
            C4Type = c4Type,
            C4PersonRole = c4PersonRole,
            C4PositionHint = c4PositionHint,
            ComponentTypeId = actorResolution?.ComponentTypeId,
            IsActive = true
        }, ctx.ImportCorrelationId);

        ctx.Result.CreatedSystems.Add(resolvedActorName);
        return createdSystem.SystemId.Value;
    }

    /// <summary>
    /// Relationships sent with the request replace the parsed ones whenever the list is non-empty.
    /// An empty or missing list falls back to the parsed diagram.
    /// </summary>
    private async Task CreateConnectorsAsync(ApplyContext ctx)
    {
        var relationshipsToCreate = ctx.Request.Relationships is { Count: > 0 }
            ? ctx.Request.Relationships
            : ctx.ParsedDiagram.Relationships;

        foreach (var relationship in relationshipsToCreate)
        {
            // Endpoints are looked up by alias ignoring case. A re-pointed alias resolves to the
            // shared node, so the connector attaches there. An unresolved endpoint skips the
            // relationship, counts it and adds a warning.
            if (!ctx.AliasToEntity.TryGetValue(relationship.SourceAlias, out var source) ||
                !ctx.AliasToEntity.TryGetValue(relationship.TargetAlias, out var target))
            {
                ctx.Result.SkippedRelationships++;
                ctx.Result.Warnings.Add($"Relationship '{relationship.SourceAlias} → {relationship.TargetAlias}' was skipped because one or both endpoints were not resolved.");
                continue;
            }

            // The technology text is resolved into a protocol and an optional message type id
            // through the memoized lookup.
            var technologyMatch = C4FlowTechnologyText.Resolve(relationship.Technology, _findMessageTypeId);

            var connector = new C4DiagramConnectorModel
            {
                C4DiagramId = ctx.CreatedDiagram.C4DiagramId,
                SourceC4DiagramNodeId = source.DiagramNodeId,
                TargetC4DiagramNodeId = target.DiagramNodeId,
                Label = relationship.Label,
                Protocol = technologyMatch.Protocol,
                MessageTypeId = technologyMatch.MessageTypeId,
                IsBidirectional = relationship.IsBidirectional,
                Direction = (int)relationship.Direction,
                RelOrder = relationship.RelOrder,
                IsDashed = relationship.IsDashed,
                WaypointsJson = SerializeWaypoints(relationship.Waypoints, existingConnector: null)
            };

            // Connectors are inserted one at a time and refer to diagram node ids only, never to
            // Repository entity ids.
            await _diagramService.InsertConnectorAsync(connector, ctx.ImportCorrelationId);
        }
    }

    /// <summary>
    /// Returns the new <c>WaypointsJson</c> string for a connector.
    /// <paramref name="waypoints"/> wins when non-empty (the wire request always wins on apply).
    /// Falls back to <c>existingConnector?.WaypointsJson</c> when the request sends no waypoints.
    /// </summary>
    private static string SerializeWaypoints(IReadOnlyList<(double X, double Y)> waypoints, C4DiagramConnectorModel existingConnector)
    {
        // For example, waypoints (10, 20) and (30, 40) serialize as
        // [{"X":10,"Y":20},{"X":30,"Y":40}]. During import no existing connector is passed, so an
        // empty list stores null.
        if (waypoints is { Count: > 0 })
        {
            return System.Text.Json.JsonSerializer.Serialize(waypoints.Select(w => new { X = w.X, Y = w.Y }));
        }

        return existingConnector?.WaypointsJson;
    }

    /// <summary>
    /// Unlike ResolveEntityBinding, an override is honoured whatever the resolution kind, so a
    /// Create can target a System. The result is still checked against the allowed list by the
    /// caller.
    /// </summary>
    private static C4NodeEntityType ResolveContainerEntityType(C4ImportEntityMatch match, C4ImportConflictResolution resolution, IReadOnlyList<C4NodeEntityType> allowed)
    {
        if (resolution?.EntityTypeOverride is C4NodeEntityType overrideType && overrideType != C4NodeEntityType.Unknown)
        {
            return overrideType;
        }

        if (match?.ResolvedEntityType is C4NodeEntityType matchedType && matchedType != C4NodeEntityType.Unknown)
        {
            return matchedType;
        }

        if (allowed.Contains(C4NodeEntityType.Service))
        {
            return C4NodeEntityType.Service;
        }

        return allowed.Contains(C4NodeEntityType.System) ? C4NodeEntityType.System : C4NodeEntityType.Unknown;
    }
    /// <summary>
    /// Only Draw.io imports qualify, and only when at least one container or boundary carries an X.
    /// Positioned actors alone do not count.
    /// </summary>
    private static bool HasImportedGeometry(C4ImportApplyRequest request, C4ImportModel model) =>
        request.SourceFormat == C4SourceFormat.Drawio && (model.Containers.Any(c => c.X is not null) || model.Boundaries.Any(b => b.X is not null));

    /// <summary>
    /// Copies the parser's explicit x/y/width/height onto the nodes and boundaries inserted by this
    /// apply, so the regenerated diagram lands on top of the original pixel positions.
    /// </summary>
    private async Task ApplyImportedGeometryAsync(ApplyContext ctx)
    {
        // Walk the source model and assign geometry onto nodes/boundaries already inserted
        // by the Process* methods above. Match by Alias.
        var containersByAlias = GetAllContainers(ctx.ParsedDiagram).Where(c => c.X is not null).ToDictionary(c => c.Alias, StringComparer.OrdinalIgnoreCase);
        // Each map holds only positioned elements. Positioned aliases in one map that differ only
        // in case make ToDictionary throw.
        var actorsByAlias = ctx.ParsedDiagram.Actors.Where(a => a.X is not null).ToDictionary(a => a.Alias, StringComparer.OrdinalIgnoreCase);
        var boundariesByAlias = ctx.ParsedDiagram.Boundaries.Where(b => b.X is not null).ToDictionary(b => b.Alias, StringComparer.OrdinalIgnoreCase);

        // Nodes are looked up among containers first, then actors. A node whose alias has no
        // source position keeps its stored grid or actor position. Aliases re-pointed at another
        // node are not in this list and are never repositioned.
        foreach (var node in ctx.AllInsertedNodes)
        {
            if (containersByAlias.TryGetValue(node.Alias, out var c))
            {
                node.X = c.X;
                node.Y = c.Y;
                node.Width = c.Width;
                node.Height = c.Height;
                await _nodeRepository.UpdateAsync(node, ctx.ImportCorrelationId);
                continue;
            }

            if (actorsByAlias.TryGetValue(node.Alias, out var a))
            {
                node.X = a.X;
                node.Y = a.Y;
                node.Width = a.Width;
                node.Height = a.Height;
                await _nodeRepository.UpdateAsync(node, ctx.ImportCorrelationId);
            }
        }

        // Only boundaries with source positions are updated. The others keep whatever was stored
        // at insert.
        foreach (var boundary in ctx.AllInsertedBoundaries)
        {
            if (!boundariesByAlias.TryGetValue(boundary.Alias, out var b))
            {
                continue;
            }

            boundary.X = b.X;
            boundary.Y = b.Y;
            boundary.Width = b.Width;
            boundary.Height = b.Height;
            await _boundaryRepository.UpdateAsync(boundary, ctx.ImportCorrelationId);
        }
    }

    /// <summary>
    /// Lets the layout service place every inserted node and boundary, then persists the positions.
    /// </summary>
    private async Task AssignDefaultLayoutAsync(ApplyContext ctx)
    {
        // With no inserted nodes, the layout service is not called and boundaries are left as
        // inserted.
        if (ctx.AllInsertedNodes.Count == 0)
        {
            return;
        }

        var effectiveType = ctx.Request.DiagramTypeOverride ?? ctx.ParsedDiagram.DiagramType;
        // The layout service mutates the in-memory models. Every node and boundary is then written
        // back with one update each, whether or not its position changed.
        _layoutService.AssignLayout(ctx.AllInsertedNodes, ctx.AllInsertedBoundaries, effectiveType);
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
    /// An icon mapping for the alias, looked up with the caller's dictionary comparer, wins over
    /// the fallback. For example, a map containing db to 12 gives alias db the component type 12
    /// whatever the resolution or match says.
    /// </summary>
    private static int? ResolveIconTypeId(ApplyContext ctx, string alias, int? fallback) => ctx.IconComponentTypeMap is not null && ctx.IconComponentTypeMap.TryGetValue(alias, out var typeId) ? typeId : fallback;

    /// <summary>
    /// Checks that every UseExisting resolution names an id that exists for the entity type it will
    /// bind. It throws on the first problem. Resolutions of other kinds, and aliases with no
    /// validation row, are not checked.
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

                var match = validationResult.EntityMatches.FirstOrDefault(m => string.Equals(m.ImportAlias, resolution.ImportAlias, StringComparison.OrdinalIgnoreCase));
                if (match is not null)
                {
                    // The type is the override when not Unknown, then the matched type, then
                    // Unknown for a row that may hold a Domain. After that it is the first allowed
                    // binding for non-System rows and System for System rows.
                    int? id = resolution.ExistingEntityId;

                    C4NodeEntityType type = resolution.EntityTypeOverride is { } forced && forced != C4NodeEntityType.Unknown
                        ? forced
                        : match.ResolvedEntityType != C4NodeEntityType.Unknown ? match.ResolvedEntityType : match.AllowsDomain ? C4NodeEntityType.Unknown : match.EntityKind != C4ImportEntityKind.System ? match.AllowedBindings.FirstOrDefault() : C4NodeEntityType.System;

                    // A type the row cannot bind is not an error here. The apply passes import
                    // such an element unbound with a warning.
                    if (type != C4NodeEntityType.Unknown && !match.AllowedBindings.Contains(type))
                    {
                        continue;
                    }

                    // Unknown and other types pass only for rows that may hold a Domain and whose
                    // id is a listed Domain. For example, a Domain-capable boundary row pointing
                    // at Domain 3, when no Domain 3 is listed, throws.
                    bool exists = type switch
                    {
                        C4NodeEntityType.System => _systems.Any(s => s.SystemId == id),
                        C4NodeEntityType.Service => _services.Any(s => s.ServiceId == id),
                        C4NodeEntityType.Contract => _contracts.Any(c => c.ContractId == id),
                        C4NodeEntityType.EndPoint => _endPoints.Value.Any(e => e.EndPointId == id),
                        _ => match.AllowsDomain && _domains.Any(d => d.DomainId == id)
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
    /// Both alias (ignoring case) and kind must match, so one alias can have separate rows under
    /// different kinds.
    /// </summary>
    private static C4ImportEntityMatch FindMatch(C4ImportValidationResult validationResult, string alias, C4ImportEntityKind entityKind) =>
        validationResult.EntityMatches.FirstOrDefault(m =>
            string.Equals(m.ImportAlias, alias, StringComparison.OrdinalIgnoreCase) &&
            m.EntityKind == entityKind);

    /// <summary>
    /// Without a row, nothing is bound, whatever the resolution says. A user choice beats the
    /// automatic match: UseExisting gives its id and every other choice gives null. With no choice,
    /// only an ExactMatch binds.
    /// </summary>
    private static int? ResolveEntityId(C4ImportEntityMatch match, C4ImportConflictResolution resolution)
    {
        if (match is null)
        {
            return null;
        }

        if (resolution is not null)
        {
            return resolution.Resolution switch
            {
                C4ImportConflictResolutionType.UseExisting => resolution.ExistingEntityId,
                C4ImportConflictResolutionType.Create => null,
                _ => null
            };
        }

        return match.MatchStatus switch
        {
            C4ImportMatchStatus.ExactMatch => match.MatchedEntityId,
            C4ImportMatchStatus.Ambiguous => null,
            C4ImportMatchStatus.NoMatch => null,
            _ => null
        };
    }

    private static C4ImportConflictResolution GetResolution(IReadOnlyDictionary<string, C4ImportConflictResolution> resolutionLookup, string alias)
    {
        return resolutionLookup.TryGetValue(alias, out var resolution) ? resolution : null;
    }

    private static string ResolveTargetName(C4ImportConflictResolution resolution, string fallbackName)
    {
        // A whitespace-only target name counts as absent. A real one is trimmed before use.
        return !string.IsNullOrWhiteSpace(resolution?.TargetName) ? resolution.TargetName.Trim() : fallbackName;
    }

    /// <summary>
    /// The name comes from the user's target name first. Next is the matched Repository name when
    /// the element binds to it (UseExisting, or no choice with an ExactMatch). Then the
    /// boundary-qualified name for System, Container and Component kinds, and finally the parsed
    /// name.
    /// </summary>
    private static string ResolveEntityTargetName(
        ApplyContext ctx,
        C4ImportConflictResolution resolution,
        C4ImportEntityMatch match,
        C4ImportEntityKind entityKind,
        string alias,
        string fallbackName)
    {
        if (!string.IsNullOrWhiteSpace(resolution?.TargetName))
        {
            return resolution.TargetName.Trim();
        }

        if ((resolution is { Resolution: C4ImportConflictResolutionType.UseExisting } ||
             (resolution is null && match?.MatchStatus == C4ImportMatchStatus.ExactMatch)) &&
            !string.IsNullOrWhiteSpace(match?.MatchedEntityName))
        {
            return match.MatchedEntityName.Trim();
        }

        if ((entityKind == C4ImportEntityKind.System || entityKind == C4ImportEntityKind.Container || entityKind == C4ImportEntityKind.Component) && ctx.BoundaryQualifiedNames.TryGetValue(alias, out var qualifiedName) && !string.IsNullOrWhiteSpace(qualifiedName))
        {
            return qualifiedName.Trim();
        }

        return fallbackName;
    }

    private static int ResolveContainerType(C4ImportConflictResolution resolution, C4ImportContainer container)
    {
        // A container type chosen by the user is used as given. Otherwise the parsed database flag
        // picks Database, and everything else is Service.
        if (resolution?.ContainerType is int typeValue)
        {
            return typeValue;
        }

        return container.IsDatabase ? (int)C4ContainerType.Database : (int)C4ContainerType.Service;
    }

    private static string ResolveContainerTechnology(C4ImportConflictResolution resolution, C4ImportContainer container)
    {
        // A non-blank user technology is trimmed and wins. Otherwise the parsed technology is kept
        // unchanged, including null.
        if (!string.IsNullOrWhiteSpace(resolution?.C4Technology))
        {
            return resolution.C4Technology.Trim();
        }

        return container.Technology;
    }

    /// <summary>
    /// For example, with a limit of 10 and a count of 10, the boundary's Domain is refused and the
    /// import fails with a message naming the alias.
    /// </summary>
    private void EnsureDomainLimitAllowsAnother(string importAlias)
    {
        if (_domainLimit is not int maxDomains)
        {
            return;
        }

        int currentCount = _domainManager.CountAll(true);
        if (currentCount >= maxDomains)
        {
            throw new C4ImportApplyValidationException(
                $"Boundary '{importAlias}' would create a Domain, but the Domain limit has been reached: " +
                $"the license allows {maxDomains} Domains. Use an existing Domain instead.");
        }
    }

    /// <summary>
    /// The name is trimmed first, and an empty result fails at once. It then fails when the
    /// repository list for the kind already holds the name (ignoring case) or an earlier create in
    /// this run reserved it. Component and other kinds are checked against reservations only.
    /// </summary>
    private void EnsureCreateNameDoesNotExist(ApplyContext ctx, C4ImportEntityKind entityKind, string targetName, string importAlias)
    {
        string normalizedName = targetName.Trim();
        if (string.IsNullOrWhiteSpace(normalizedName))
        {
            throw new C4ImportApplyValidationException($"Alias '{importAlias}' has an empty target name. Provide a name before importing.");
        }

        bool existsInRepository = entityKind switch
        {
            C4ImportEntityKind.Container => _services.Any(s => string.Equals(s.Name, normalizedName, StringComparison.OrdinalIgnoreCase)),
            C4ImportEntityKind.Boundary => _domains.Any(d => string.Equals(d.Name, normalizedName, StringComparison.OrdinalIgnoreCase)),
            C4ImportEntityKind.System => _systems.Any(s => string.Equals(s.Name, normalizedName, StringComparison.OrdinalIgnoreCase)),
            C4ImportEntityKind.Contract => _contracts.Any(c => string.Equals(c.Name, normalizedName, StringComparison.OrdinalIgnoreCase)),
            _ => false
        };

        bool reservedInRun = ctx.ReservedCreateNames.Contains(BuildReservedCreateKey(entityKind, normalizedName));

        if (!existsInRepository && !reservedInRun)
        {
            return;
        }

        string entityName = entityKind switch
        {
            C4ImportEntityKind.Container => "Service",
            C4ImportEntityKind.Boundary => "Domain",
            C4ImportEntityKind.System => "System",
            C4ImportEntityKind.Contract => "Contract",
            _ => "Entity"
        };

        throw new C4ImportApplyValidationException(
            $"Alias '{importAlias}' is set to create a new {entityName} named '{normalizedName}', but that name already exists. Choose Use existing or provide a different name.");
    }

    /// <summary>
    /// Records a planned create under the target name so a same-run duplicate (same name, second alias)
    /// fails with the in-run message instead of hitting the DB unique index.
    /// </summary>
    private static void ReserveCreateName(ApplyContext ctx, C4ImportEntityKind entityKind, string targetName)
    {
        ctx.ReservedCreateNames.Add(BuildReservedCreateKey(entityKind, targetName));
    }

    /// <summary>
    /// The key is the kind's integer, a colon and the trimmed name. The set ignores case, so Orders
    /// and orders collide, while the same name under different kinds does not.
    /// </summary>
    private static string BuildReservedCreateKey(C4ImportEntityKind entityKind, string targetName) => $"{(int)entityKind}:{targetName.Trim()}";

    /// <summary>
    /// Every parsed container, component-level ones included, in parsed order.
    /// </summary>
    private static IEnumerable<C4ImportContainer> GetAllContainers(C4ImportModel parsedDiagram) => parsedDiagram.Containers;

    /// <summary>
    /// A binding the rules reject for an allowed element kind is cleared and reported as a warning.
    /// A node whose kind itself is not allowed is inserted unchanged. A node with no id is checked
    /// as Unknown.
    /// </summary>
    private async Task<int> InsertNodeByTheModelRulesAsync(ApplyContext ctx, C4DiagramNodeModel node)
    {
        var diagramType = ctx.CreatedDiagram.DiagramType;
        var nodeError = C4ModelRules.GetNodeError(diagramType, node.C4ElementKind, node.RepositoryEntityId.HasValue ? node.RepositoryEntityType : C4NodeEntityType.Unknown, node.DisplayName ?? node.Alias);

        if (nodeError != null && C4ModelRules.IsElementKindAllowed(diagramType, node.C4ElementKind))
        {
            node.RepositoryEntityType = C4NodeEntityType.Unknown;
            node.RepositoryEntityId = null;

            ctx.Result.Warnings.Add(nodeError + " It was imported unbound.");
        }

        return await _nodeRepository.InsertAsync(node, ctx.ImportCorrelationId);
    }

    /// <summary>
    /// Same pattern as nodes: a rejected Domain or entity binding on an allowed boundary type is
    /// cleared with a warning. A boundary binding counts only when both its type and id are set.
    /// </summary>
    private async Task<int> InsertBoundaryByTheModelRulesAsync(ApplyContext ctx, C4DiagramBoundaryModel boundary)
    {
        var diagramType = ctx.CreatedDiagram.DiagramType;

        var boundaryType = (C4BoundaryType)boundary.BoundaryType;

        var boundaryBinding = boundary is { RepositoryEntityType: not null, RepositoryEntityId: not null }
            ? (C4NodeEntityType?)boundary.RepositoryEntityType.Value
            : null;

        var boundaryError = C4ModelRules.GetBoundaryError(diagramType, boundaryType, boundary.DomainId.HasValue, boundaryBinding, boundary.DisplayName);

        if (boundaryError != null && C4ModelRules.IsBoundaryTypeAllowed(diagramType, boundaryType))
        {
            boundary.DomainId = null;
            boundary.RepositoryEntityType = null;
            boundary.RepositoryEntityId = null;

            ctx.Result.Warnings.Add(boundaryError + " It was imported unbound.");
        }

        return await _boundaryRepository.InsertAsync(boundary, ctx.ImportCorrelationId);
    }

    /// <summary>
    /// Places the node on the fallback grid from its index. For example, index 6 is column 2, row
    /// 1, at x = 200 + 2*220 = 640 and y = 250 + 100 = 350, sized 180 by 80.
    /// </summary>
    private static C4DiagramNodeModel BuildImportedNode(
        int diagramId, int? boundaryId, string alias, string displayName, string description,
        string technology, C4NodeEntityType entityType, int? entityId,
        C4ElementKind elementKind, int? componentTypeId, int gridIndex)
    {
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
            X = ImportGridStartX + (gridIndex % ImportGridCols) * ImportGridSpacingX,
            Y = ImportGridStartY + (gridIndex / ImportGridCols) * ImportGridSpacingY,
            Width = ImportNodeWidth,
            Height = ImportNodeHeight
        };
    }

    /// <summary>
    /// The planned Architectural Scope taken from the <c>__scope</c> row.
    /// </summary>
    /// <param name="Alias">The alias that carried the <c>__scope</c> marker.</param>
    /// <param name="ExistingSystemId">The bound Repository System, or <see langword="null"/> when none is bound.</param>
    /// <param name="CreateSystem">True when a new Repository System must be created for the scope.</param>
    private sealed record ScopeFromRow(string Alias, int? ExistingSystemId, bool CreateSystem);

    /// <summary>
    /// Shared per-run state for the apply pass — bundles the pure inputs with the mutable tracking
    /// structures so the per-element handling methods can stay small.
    /// </summary>
    private sealed class ApplyContext
    {
        public C4ImportApplyRequest Request { get; }
        public C4ImportModel ParsedDiagram { get; }
        public C4ImportValidationResult ValidationResult { get; }
        /// <summary>
        /// The same dictionary built in ApplyAsync. CreateScopeSystemAsync may add to it or rewrite
        /// an entry, and every later pass reads those changes.
        /// </summary>
        public Dictionary<string, C4ImportConflictResolution> ResolutionLookup { get; }
        public C4DiagramModel CreatedDiagram { get; }
        public Guid ImportCorrelationId { get; }
        public IReadOnlyDictionary<string, int> IconComponentTypeMap { get; }
        public IReadOnlyDictionary<string, string> BoundaryQualifiedNames { get; }
        public C4ImportApplyResult Result { get; } = new();
        /// <summary>
        /// Maps a boundary alias, ignoring case, to its inserted row id. It is filled in parsed
        /// order, so only earlier boundaries can be found as parents.
        /// </summary>
        public Dictionary<string, int> BoundaryToBoundaryId { get; } = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps an element alias, ignoring case, to its entity type as an integer and its diagram
        /// node id. Several aliases may point at one node, and connectors resolve their endpoints
        /// here.
        /// </summary>
        public Dictionary<string, (int EntityType, int DiagramNodeId)> AliasToEntity { get; } = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds kind-and-name keys for Systems, Services and Domains created in this run, so a
        /// second create with the same name fails before reaching the database.
        /// </summary>
        public HashSet<string> ReservedCreateNames { get; } = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps each bound entity to the single node that holds it on this diagram, so a repeated
        /// entity is re-pointed rather than inserted twice.
        /// </summary>
        public Dictionary<(C4NodeEntityType EntityType, int EntityId), int> InsertedEntityNodes { get; } = new();
        public List<(int EntityType, int? EntityId, int DiagramNodeId)> CreatedNodes { get; } = new();
        /// <summary>
        /// Only rows actually inserted, never re-pointed aliases. Geometry, layout and telemetry
        /// all work from this list.
        /// </summary>
        public List<C4DiagramNodeModel> AllInsertedNodes { get; } = new();
        public List<C4DiagramBoundaryModel> AllInsertedBoundaries { get; } = new();

        public ApplyContext(
            C4ImportApplyRequest request,
            C4ImportModel parsedDiagram,
            C4ImportValidationResult validationResult,
            Dictionary<string, C4ImportConflictResolution> resolutionLookup,
            C4DiagramModel createdDiagram,
            IReadOnlyDictionary<string, string> boundaryQualifiedNames,
            Guid importCorrelationId,
            IReadOnlyDictionary<string, int> iconComponentTypeMap = null)
        {
            Request = request;
            ParsedDiagram = parsedDiagram;
            ValidationResult = validationResult;
            ResolutionLookup = resolutionLookup;
            CreatedDiagram = createdDiagram;
            BoundaryQualifiedNames = boundaryQualifiedNames;
            ImportCorrelationId = importCorrelationId;
            IconComponentTypeMap = iconComponentTypeMap;
            // The result carries the new diagram id from the start, so it is set even when nothing
            // else gets created.
            Result.C4DiagramId = createdDiagram.C4DiagramId;
        }
    }
}
