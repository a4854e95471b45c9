/*
 * Matches a parsed C4 diagram against in-memory repository lists of systems, services, domains,
 * contracts and lazily loaded end points, producing one match row per container, component,
 * boundary and actor. The constructor takes snapshots of the sorted candidate lists. Validate then
 * rebuilds the boundary-qualified name map, which every match method reads through
 * GetRepositoryMatchName, so the match methods rely on Validate having set that map for the
 * current diagram. Each row gets its binding rule first, then a lookup that may raise it to
 * Matched or AutoResolved or leave it Unmatched or Conflict. After matching, flow message types
 * are resolved onto the relationships, names are qualified, subject candidates are collected and
 * telemetry is logged.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Gallerel.Libraries.Core
{
    using Gallerel.Libraries.Model.Config;

    public partial class C4ImportMatchingService : IC4ImportMatchingService
    {
        /// <summary>
        /// Repository type labels reported on rows; RepositoryTypeName picks one from the first
        /// allowed binding, and Unbound covers an empty or unrecognised binding list.
        /// </summary>
        private const string RepositoryTypeService = "Service";
        private const string RepositoryTypeDomain = "Domain";
        private const string RepositoryTypeSystem = "System";
        private const string RepositoryTypeContract = "Contract";
        private const string RepositoryTypeEndPoint = "End Point";
        private const string RepositoryTypeUnbound = "Unbound";
        /// <summary>
        /// Aliases of the form contract_{number} name a contract directly by id; see
        /// TryParseContractAlias for what counts as a valid id.
        /// </summary>
        private const string ContractAliasPrefix = "contract_";

        private readonly ILogger<C4ImportMatchingService> _logger;
        private readonly IList<Service> _services;
        private readonly IList<System> _systems;
        private readonly List<Domain> _domains;
        private readonly IList<Contract> _contracts;
        /// <summary>
        /// Loaded on first access only, from the optional loader; with no loader it is an empty
        /// list, so end point name matches then never succeed.
        /// </summary>
        private readonly Lazy<IList<EndPoint>> _endPoints;
        /// <summary>
        /// Optional lookup from a message type name to its id; passed to the flow technology
        /// resolver, wrapped in a fresh memoizing cache on each Validate call.
        /// </summary>
        private readonly Func<string, int?> _findMessageTypeId;
        /// <summary>
        /// Alias to qualified boundary name for the diagram last passed to Validate; it starts as
        /// an empty case-insensitive map and is replaced, not cleared, on each validation that has
        /// elements.
        /// </summary>
        private IReadOnlyDictionary<string, string> _boundaryQualifiedNames
            = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Working candidate lists — built once in constructor, used by all match methods
        private readonly List<C4ImportRepositoryEntityCandidate> _serviceCandidates;
        /// <summary>
        /// The domain and contract lists are assigned by reference to rows' CandidateEntities, so
        /// altering one row's candidates would alter every row that shares the same list.
        /// </summary>
        private readonly List<C4ImportRepositoryEntityCandidate> _domainCandidates;
        private readonly List<C4ImportRepositoryEntityCandidate> _systemCandidates;
        private readonly List<C4ImportRepositoryEntityCandidate> _contractCandidates;

        public C4ImportMatchingService(
            IList<Service> services,
            IList<System> systems,
            List<Domain> domains,
            IList<Contract> contracts,
            ILogger<C4ImportMatchingService> logger = null,
            Func<string, int?> findMessageTypeId = null,
            Func<IList<EndPoint>> loadEndPoints = null)
        {
            _logger = logger;
            _findMessageTypeId = findMessageTypeId;
            // The four repository lists are required; the logger, message type lookup and end
            // point loader may be null, and a null logger only turns telemetry off.
            _services = services ?? throw new ArgumentNullException(nameof(services));
            _systems = systems ?? throw new ArgumentNullException(nameof(systems));
            _domains = domains ?? throw new ArgumentNullException(nameof(domains));
            _contracts = contracts ?? throw new ArgumentNullException(nameof(contracts));
            _endPoints = new Lazy<IList<EndPoint>>(() => loadEndPoints?.Invoke() ?? new List<EndPoint>());

            // Candidate lists are built once here with ToList, so later changes to the repository
            // lists do not reach the candidates offered, while the name lookups below still read
            // the live lists.
            _serviceCandidates = BuildCandidates(_services.Select(s => (s.ServiceId, s.Name)));
            _domainCandidates = BuildCandidates(_domains.Select(d => (d.DomainId, d.Name)));
            _systemCandidates = BuildCandidates(_systems.Select(s => (s.SystemId, s.Name)));
            _contractCandidates = BuildCandidates(_contracts.Select(c => (c.ContractId, c.Name)));
        }

        /// <summary>
        /// Maps an imported <see cref="C4ElementKind"/> to the kind stored for the given diagram type:
        /// on landscape and system diagrams containers and components are stored as their system equivalents.
        /// </summary>
        /// <returns>The diagram-aware kind, or the original when no translation applies.</returns>
        public static C4ElementKind StoredElementKind(C4DiagramType diagramType, C4ElementKind kind)
        {
            // Example: a ContainerDb on a landscape diagram is stored as SystemDb; a Container on
            // an integration diagram becomes IntegrationService while a Component there keeps its
            // kind; any kind on other diagram types passes through unchanged.
            return diagramType switch
            {
                // Landscape and system diagrams: containers and components are drawn as systems
                C4DiagramType.LandscapeDiagram or C4DiagramType.SystemDiagram => kind switch
                {
                    C4ElementKind.Container or C4ElementKind.Component => C4ElementKind.System,
                    C4ElementKind.ContainerDb or C4ElementKind.ComponentDb => C4ElementKind.SystemDb,
                    C4ElementKind.ContainerQueue or C4ElementKind.ComponentQueue => C4ElementKind.SystemQueue,
                    C4ElementKind.ContainerExternal or C4ElementKind.ComponentExternal => C4ElementKind.SystemExternal,
                    C4ElementKind.ContainerDbExternal or C4ElementKind.ComponentDbExternal => C4ElementKind.SystemDbExternal,
                    C4ElementKind.ContainerQueueExternal or C4ElementKind.ComponentQueueExternal => C4ElementKind.SystemQueueExternal,
                    _ => kind,
                },

                C4DiagramType.IntegrationDiagram => kind switch
                {
                    C4ElementKind.Container => C4ElementKind.IntegrationService,
                    C4ElementKind.ContainerExternal => C4ElementKind.EndPointIconOnly,
                    _ => kind,
                },

                _ => kind,
            };
        }

        /// <summary>
        /// Repository entity types an imported <paramref name="storedKind"/> may bind to. When the kind is not
        /// allowed in the diagram type, the bindings of the kind itself apply.
        /// </summary>
        public static IReadOnlyList<C4NodeEntityType> AllowedNodeBindings(C4DiagramType diagramType, C4ElementKind storedKind) =>
            C4ModelRules.IsElementKindAllowed(diagramType, storedKind)
                ? C4ModelRules.AllowedNodeBindings(diagramType, storedKind)
                : C4ModelRules.AllowedNodeBindings(storedKind);

        /// <summary>
        /// The boundary type used when binding an imported boundary to the repository. A subject-shell boundary
        /// binds as the diagram type's subject boundary type; any other boundary keeps its own type and
        /// defaults to a container boundary.
        /// </summary>
        public static C4BoundaryType BindingBoundaryType(C4DiagramType diagramType, C4ImportBoundary boundary) =>
            IsSubjectShellBoundary(diagramType, boundary) &&
            C4ModelRules.SubjectBoundaryType(diagramType) is {} subject
                ? subject
                : boundary.BoundaryType != C4BoundaryType.None
                    ? boundary.BoundaryType
                    : C4BoundaryType.ContainerBoundary;

        /// <inheritdoc />
        public C4ImportValidationResult Validate(C4ImportModel parsedDiagram)
        {
            // Throws for a null diagram; otherwise it always returns a result, and IsValid turns
            // false only in the empty-diagram case below.
            ArgumentNullException.ThrowIfNull(parsedDiagram);

            var matchStartTimestamp = Stopwatch.StartNew();
            var result = new C4ImportValidationResult { ParsedDiagram = parsedDiagram, IsValid = true };
            result.Warnings.AddRange(parsedDiagram.Warnings);

            // An empty diagram returns before any matching, so it gets no rows, no preview, no
            // subject candidates and no telemetry, and the qualified-name map from the previous
            // call stays in place.
            if (parsedDiagram.Actors.Count == 0 && parsedDiagram.Containers.Count == 0 && parsedDiagram.Boundaries.Count == 0)
            {
                result.IsValid = false;
                result.ValidationErrors.Add("The markup was parsed but contains no diagram elements (no persons, systems, containers, or boundaries). Please check that the input contains valid C4 model definitions.");
                return result;
            }

            // Must run before any match method, because GetRepositoryMatchName looks aliases up in
            // this map; matching first would use the previous diagram's names.
            _boundaryQualifiedNames = C4ImportRepositoryNamingHelper.BuildBoundaryQualifiedNames(parsedDiagram);

            var diagramType = parsedDiagram.DiagramType;

            // Containers → Service row (and Contract when alias matches contract_{id})
            foreach (var container in parsedDiagram.Containers)
            {
                // Component-level kinds are matched by name against their allowed bindings.
                if (C4DiagramHelper.IsComponentLevel(StoredElementKind(diagramType, container.C4ElementKind)))
                {
                    result.EntityMatches.Add(MatchComponent(container, diagramType));
                    continue;
                }

                result.EntityMatches.Add(MatchContainer(container, diagramType));
            }

            // Boundaries
            foreach (var boundary in parsedDiagram.Boundaries)
            {
                result.EntityMatches.Add(MatchBoundary(boundary, diagramType, parsedDiagram.Boundaries));
            }

            // Actors → System rows
            foreach (var actor in parsedDiagram.Actors)
            {
                result.EntityMatches.Add(MatchActor(actor));
            }

            // Writes message type id, name and text onto each relationship of the parsed diagram,
            // which is also the result's ParsedDiagram, so callers see the resolved values there.
            ResolveFlowMessageTypes(parsedDiagram.Relationships);
            result.MermaidPreview = C4ImportMermaidPreviewBuilder.BuildPreview(parsedDiagram);
            // A missing preview only adds a warning; IsValid stays true and matching results are
            // kept.
            if (result.MermaidPreview == null)
                result.Warnings.Add($"Could not generate Mermaid preview for the imported markup. Validation and import can still continue.");

            // Runs after all rows exist: any row whose alias has a qualified boundary name gets
            // that name as its suggested create name, overwriting any earlier suggestion.
            foreach (var match in result.EntityMatches)
            {
                if (match.ImportAlias != null && _boundaryQualifiedNames.TryGetValue(match.ImportAlias, out var qualifiedName))
                {
                    match.SuggestedCreateName = qualifiedName;
                }
            }

            // Collect the existing systems, services or contracts that own the imported subject-scope boundaries.
            IdentifySubjectCandidates(parsedDiagram, result);

            // The elapsed time covers matching, flow resolution, preview and subject discovery,
            // but not the logging that follows.
            matchStartTimestamp.Stop();
            LogMatchingTelemetry(result, matchStartTimestamp.ElapsedMilliseconds);

            return result;
        }

        /// <summary>
        /// Resolves the message type named in the technology text of each relationship.
        /// </summary>
        private void ResolveFlowMessageTypes(IEnumerable<C4ImportRelationship> relationships)
        {
            // Repeated technology strings (request/response pairs, the same HTTP stereotype on many flows)
            // resolve once.
            var findMessageTypeId = C4FlowTechnologyText.Memoize(_findMessageTypeId);

            // Every relationship is overwritten, including those with no technology text, so
            // values from an earlier validation never survive on a relationship.
            foreach (var relationship in relationships)
            {
                var resolved = C4FlowTechnologyText.Resolve(relationship.Technology, findMessageTypeId);
                relationship.MessageTypeId = resolved.MessageTypeId;
                relationship.MessageTypeName = resolved.MessageTypeName;
                relationship.MessageTypeText = resolved.MessageTypeText;
            }
        }

        private void LogMatchingTelemetry(C4ImportValidationResult result, long durationMs)
        {
            // Without a logger nothing is counted or logged.
            if (_logger is null) return;

            // Totals count rows by entity kind, so container rows count as services and actor rows
            // as systems; container rows turned into contract rows by a contract match count as
            // contracts, and component and boundary rows fall into none of these three totals.
            var serviceCount = result.EntityMatches.Count(m => m.EntityKind == C4ImportEntityKind.Container);
            var systemCount = result.EntityMatches.Count(m => m.EntityKind == C4ImportEntityKind.Actor);
            var contractCount = result.EntityMatches.Count(m => m.EntityKind == C4ImportEntityKind.Contract);
            // AutoResolved rows, such as a service match whose technology differs, count as
            // matched.
            var matchedCount = result.EntityMatches.Count(m => m.MatchStatus is C4ImportMatchStatus.Matched or C4ImportMatchStatus.AutoResolved);
            var unmatchedCount = result.EntityMatches.Count(m => m.MatchStatus == C4ImportMatchStatus.Unmatched);

            _logger.LogInformation(
                "C4 import validate: systems={SystemCount} services={ServiceCount} contracts={ContractCount} matched={MatchedCount} unmatched={UnmatchedCount} durationMs={DurationMs}",
                systemCount, serviceCount, contractCount, matchedCount, unmatchedCount, durationMs);

            // One warning per Unmatched row; Conflict rows are not logged, and the reason is
            // always the fixed text not found.
            foreach (var missing in result.EntityMatches.Where(m => m.MatchStatus == C4ImportMatchStatus.Unmatched))
            {
                _logger.LogWarning(
                    "C4 import unmatched element: alias={Alias} entityType={EntityType} reason={Reason}",
                    missing.ImportAlias,
                    missing.RepositoryEntityType,
                    "not found");
            }
        }

        private void IdentifySubjectCandidates(C4ImportModel parsedDiagram, C4ImportValidationResult result)
        {
            var diagramType = parsedDiagram.DiagramType;
            // Subject candidates are collected only for container and domain diagrams; for other
            // types SubjectCandidates keeps what it held and SubjectResolutionRequired is not set
            // here.
            if (diagramType is not (C4DiagramType.ContainerDiagram or C4DiagramType.DomainDiagram))
                return;

            // Each shell boundary yields at most one candidate; boundaries with no owner in the
            // repository add nothing.
            foreach (var boundary in parsedDiagram.Boundaries.Where(b => IsSubjectShellBoundary(diagramType, b)).ToList())
            {
                var candidate = FindSubjectScopeCandidate(diagramType, boundary);
                if (candidate is not null)
                    result.SubjectCandidates.Add(candidate);
            }

            // Duplicates collapse on the full key, keeping the first one seen. Example: two shell
            // boundaries both named after system 7 give two identical keys and one candidate.
            result.SubjectCandidates = result.SubjectCandidates
                .GroupBy(c => (c.EntityType, c.EntityId, c.SubjectEntityType, c.SubjectEntityId))
                .Select(g => g.First())
                .ToList();

            // Resolution is required unless exactly one candidate remains: finding none, or
            // finding two different owners, both leave a choice to the caller.
            result.SubjectResolutionRequired = result.SubjectCandidates.Count != 1;
        }

        private C4ImportSubjectCandidate FindSubjectScopeCandidate(C4DiagramType diagramType, C4ImportBoundary boundary)
        {
            // A system with the boundary's name wins on both diagram types and yields a candidate
            // with no subject entity; a same-named system without an id is passed over and the
            // search continues.
            var owningSystem = _systems.FirstOrDefault(s => string.Equals(s.Name, boundary.Name, StringComparison.OrdinalIgnoreCase));
            if (owningSystem?.SystemId is int owningSystemId)
            {
                return NewSubjectCandidate(
                    owningSystemId,
                    owningSystem.Name ?? boundary.Name,
                    boundary.Alias,
                    null,
                    null);
            }

            // Only domain diagrams fall back to services and then contracts, in that order, so a
            // name shared by a service and a contract resolves to the service.
            if (diagramType == C4DiagramType.DomainDiagram)
            {
                var domainService = _services.FirstOrDefault(s => string.Equals(s.Name, boundary.Name, StringComparison.OrdinalIgnoreCase));
                if (domainService is not null)
                {
                    // The owning system comes from the service's System navigation; when that is
                    // absent the candidate has EntityType 0 and EntityId 0 but still records the
                    // service as its subject.
                    return NewSubjectCandidate(
                        domainService.System?.SystemId,
                        OwningSystemName(domainService.System) ?? domainService.Name ?? boundary.Name,
                        boundary.Alias,
                        C4NodeEntityType.Service,
                        domainService.ServiceId);
                }

                var matchingContract = _contracts.FirstOrDefault(c => string.Equals(c.Name, boundary.Name, StringComparison.OrdinalIgnoreCase));
                if (matchingContract is not null)
                {
                    // The owner is the contract's own system when it carries an id; otherwise the
                    // contract's service is found in the repository list by id and that service's
                    // system is used, which may also be null.
                    var owner = matchingContract.System?.SystemId != null
                        ? matchingContract.System
                        : _services.FirstOrDefault(s => s.ServiceId == matchingContract.Service?.ServiceId)?.System;

                    return NewSubjectCandidate(
                        owner?.SystemId,
                        OwningSystemName(owner) ?? matchingContract.Name ?? boundary.Name,
                        boundary.Alias,
                        C4NodeEntityType.Contract,
                        matchingContract.ContractId);
                }
            }

            // No match by name, or a container diagram with no system of that name, yields no
            // candidate.
            return null;
        }

        /// <summary>
        /// Whether a boundary should be treated as the diagram's subject-scope shell rather than a kept
        /// grouping. A boundary the parser marked as a shell candidate is one; otherwise a top-level boundary
        /// is a shell when its normalised type is the diagram type's subject boundary type.
        /// </summary>
        public static bool IsSubjectShellBoundary(C4DiagramType diagramType, C4ImportBoundary boundary)
        {
            // The parser's marking wins even for a nested boundary.
            if (boundary.IsSubjectShellCandidate)
                return true;

            // An unmarked boundary with a parent is never a shell; only top-level boundaries
            // qualify by type.
            if (!string.IsNullOrEmpty(boundary.ParentAlias))
                return false;

            var subjectType = C4ModelRules.SubjectBoundaryType(diagramType);
            // Only the imported type is normalised before comparing; diagram types with no subject
            // boundary type never produce an unmarked shell.
            return subjectType.HasValue && C4ModelRules.Normalize(boundary.BoundaryType) == subjectType.Value;
        }

        /// <summary>
        /// True when <paramref name="boundary"/> is a <em>kept grouping</em> — a boundary that may bind as a
        /// Domain and lives inside the subject-scope shell of a domain diagram.
        /// </summary>
        public static bool IsGroupingInsideSubjectBoundary(C4DiagramType diagramType, C4ImportBoundary boundary, IReadOnlyCollection<C4ImportBoundary> boundaries)
        {
            if (diagramType != C4DiagramType.DomainDiagram)
                return false;

            if (IsSubjectShellBoundary(diagramType, boundary))
                return false;

            // The boundary must bind as a type that allows a Domain; an untyped boundary is tested
            // as a container boundary, which is BindingBoundaryType's default for non-shell
            // boundaries.
            if (!C4ModelRules.AllowsDomainBinding(BindingBoundaryType(diagramType, boundary)))
                return false;

            // Holds aliases already visited, seeded with the boundary's own, so a parent chain
            // that loops ends the walk when Add returns false on a repeat.
            var ancestorAlias = new HashSet<string>(StringComparer.Ordinal) { boundary.Alias };
            var parentAlias = boundary.ParentAlias;
            // Example: G with parent D, D with parent S, and S a shell: the walk checks D (not a
            // shell), then S, and returns true. A chain that reaches the top without a shell
            // returns false.
            while (!string.IsNullOrEmpty(parentAlias) && ancestorAlias.Add(parentAlias))
            {
                // Alias lookup here is ordinal and case-sensitive, unlike the case-insensitive
                // repository name lookups; a parent alias that names no boundary ends the walk
                // with false.
                var parent = boundaries.FirstOrDefault(b => string.Equals(b.Alias, parentAlias, StringComparison.Ordinal));
                if (parent is null)
                    return false;
                if (IsSubjectShellBoundary(diagramType, parent))
                    return true;
                parentAlias = parent.ParentAlias;
            }

            return false;
        }

        private string OwningSystemName(System system)
        {
            // A missing system, or one without an id, gives null, so callers fall through to the
            // entity name or the boundary name.
            if (system?.SystemId is not int systemId)
                return null;

            // When the navigation object carries no name, the repository list supplies it by id.
            return system.Name ?? _systems.FirstOrDefault(s => s.SystemId == systemId)?.Name;
        }

        /// <summary>
        /// EntityType is 1 when an owning system id exists and 0 otherwise, with EntityId 0 in that
        /// case. Example: id 7 gives (1, 7); null gives (0, 0).
        /// </summary>
        private static C4ImportSubjectCandidate NewSubjectCandidate(int? systemId, string entityName, string boundaryAlias, C4NodeEntityType? subjectEntityType, int? subjectEntityId) =>
            new()
            {
                EntityType = systemId.HasValue ? 1 : 0,
                EntityId = systemId ?? 0,
                EntityName = entityName,
                BoundaryAlias = boundaryAlias,
                SubjectEntityType = subjectEntityType,
                SubjectEntityId = subjectEntityId
            };

        /// <summary>
        /// Matches a parsed C4 container to a repository entity, guided by the diagram's allowed node
        /// bindings.
        /// </summary>
        private C4ImportEntityMatch MatchContainer(C4ImportContainer container, C4DiagramType diagramType)
        {
            // The allowed bindings follow the kind as stored for this diagram type.
            var allowed = AllowedNodeBindings(diagramType, StoredElementKind(diagramType, container.C4ElementKind));
            // When the alias has a qualified boundary name, that name replaces the display name
            // for every lookup below.
            var repositoryName = GetRepositoryMatchName(container.Alias, container.Name);

            // Database kinds always suggest the database container type; otherwise the type is
            // guessed from the technology text.
            var match = new C4ImportEntityMatch
            {
                ImportAlias = container.Alias,
                ImportName = container.Name,
                ImportTechnology = string.IsNullOrEmpty(container.Technology) ? null : container.Technology,
                ImportDescription = string.IsNullOrEmpty(container.Description) ? null : container.Description,
                EntityKind = C4ImportEntityKind.Container,
                SuggestedContainerType = container.IsDatabase
                    ? (int)C4ContainerType.Database
                    : (int)InferContainerType(container.Technology),
                ImportC4ElementKind = container.C4ElementKind
            };

            // The binding rule is set before any lookup, so even a failed match carries its
            // allowed bindings, creatability, repository type and candidates.
            SetBindingRule(match, allowed);

            // Icon-only end point — nothing to bind.
            if (container.C4ElementKind == C4ElementKind.EndPointIconOnly)
            {
                // Icon-only end points end as Conflict before any lookup, whatever the allowed
                // bindings; the test reads the parsed kind.
                match.MatchStatus = C4ImportMatchStatus.Conflict;
                return match;
            }

            // Service node; a differing technology is flagged on the row but still matches.
            if (allowed.Contains(C4NodeEntityType.Service) &&
                TryMatchService(match, repositoryName, container.C4ElementKind, container.Technology))
            {
                // Services are tried first with kind and technology, so a same-named database or
                // queue service is preferred and a technology mismatch leaves the row
                // AutoResolved.
                return match;
            }

            // Contract node (alias contract_{id})
            if (allowed.Contains(C4NodeEntityType.Contract) && TryParseContractAlias(container.Alias, out var contractId))
            {
                // Example: alias contract_42 looks up contract 42 by id and skips name matching,
                // so the contract's name need not match the diagram's.
                var contract = _contracts.FirstOrDefault(c => c.ContractId == contractId);
                if (contract is not null)
                {
                    PopulateContractMatch(match, contract);
                    return match;
                }

                // Alias present but contract not found — no fallback by design
                match.MatchStatus = C4ImportMatchStatus.Unmatched;
                // Unmatched but not creatable; the row is reshaped as a contract row that offers
                // every contract as a candidate.
                match.RepositoryEntityType = RepositoryTypeContract;
                match.EntityKind = C4ImportEntityKind.Contract;
                match.ConflictDetails = $"Contract ID {contractId} not found or has been deleted";
                match.CandidateEntities = _contractCandidates;
                match.CanCreate = false;
                return match;
            }

            // Service is excluded because it was already tried above with kind and technology; the
            // remaining allowed types are tried in their listed order and the first hit wins.
            if (TryMatchByName(match, allowed.Where(t => t != C4NodeEntityType.Service), repositoryName))
            {
                return match;
            }

            // A name that belongs to a System cannot bind as a container.
            SetUnmatchedStatus(match);
            // Only when System is not an allowed binding does a clash with a system name become a
            // Conflict with guidance; this replaces the status just set.
            if (!allowed.Contains(C4NodeEntityType.System) &&
                _systems.Any(s => string.Equals(s.Name, repositoryName, StringComparison.OrdinalIgnoreCase)))
            {
                match.MatchStatus = C4ImportMatchStatus.Conflict;
                match.ConflictDetails =
                    $"'{repositoryName}' is a System in the Repository. A Container is a Service or a Contract, never a System: draw it as a System shape (System or System_Ext) to bind it to the System.";
            }

            return match;
        }

        /// <summary>
        /// Matches an imported actor by name to a repository <b>System</b>.
        /// </summary>
        /// <summary>
        /// Matches a boundary the way apply binds it: a non-shell boundary whose type cannot hold a
        /// Domain matches its allowed entity types by name; one that can, and is no grouping inside the
        /// subject shell, matches a Domain by its plain Name; shells and inner groupings bind to nothing.
        /// </summary>
        private C4ImportEntityMatch MatchBoundary(C4ImportBoundary boundary, C4DiagramType diagramType, IReadOnlyCollection<C4ImportBoundary> boundaries)
        {
            var bindingType = BindingBoundaryType(diagramType, boundary);
            var isSubject = IsSubjectShellBoundary(diagramType, boundary);
            var match = new C4ImportEntityMatch
            {
                ImportAlias = boundary.Alias,
                ImportName = boundary.Name,
                ImportDescription = string.IsNullOrEmpty(boundary.Description) ? null : boundary.Description,
                ImportBoundaryType = (int)boundary.BoundaryType,
                EntityKind = C4ImportEntityKind.Boundary,
                IsSubjectBoundary = isSubject,
            };

            if (isSubject || IsGroupingInsideSubjectBoundary(diagramType, boundary, boundaries))
            {
                SetBindingRule(match, []);
                match.MatchStatus = C4ImportMatchStatus.Matched;
                return match;
            }

            if (!C4ModelRules.AllowsDomainBinding(bindingType))
            {
                var allowed = C4ModelRules.AllowedBoundaryBindings(bindingType);
                SetBindingRule(match, allowed);
                if (!TryMatchByName(match, allowed, GetRepositoryMatchName(boundary.Alias, boundary.Name)))
                {
                    SetUnmatchedStatus(match);
                }

                return match;
            }

            SetBindingRule(match, [], allowsDomain: true);

            // Domains match on the boundary's plain Name, with no qualified-name lookup.
            var domain = _domains.FirstOrDefault(d =>
                string.Equals(d.Name, boundary.Name, StringComparison.OrdinalIgnoreCase));

            if (domain == null)
            {
                SetUnmatchedStatus(match);
                return match;
            }

            // The default boundary type is only reported for a matched domain.
            match.MatchedDefaultBoundaryType = domain.DefaultBoundaryType;

            PopulateMatchResult(match, domain.DomainId, domain.Name, domain.ComponentTypeId, domain.ComponentTypeName,
                domain.ComponentTypeIconSource, domain.ComponentTypeIconReference);

            return match;
        }

        private C4ImportEntityMatch MatchActor(C4ImportActor actor)
        {
            var repositoryName = GetRepositoryMatchName(actor.Alias, actor.Name);

            var match = new C4ImportEntityMatch
            {
                ImportAlias = actor.Alias,
                ImportName = actor.Name,
                ImportDescription = string.IsNullOrEmpty(actor.Description) ? null : actor.Description,
                EntityKind = C4ImportEntityKind.Actor,
                ImportActorKind = actor.ActorKind,
                ImportPositionHint = actor.PositionHint,
                ImportC4ElementKind = MapActorKindToElementKind(actor.ActorKind)
            };

            // An actor can only bind to a System entity.
            SetBindingRule(match, new[] { C4NodeEntityType.System });

            // First system with the name, compared case-insensitively; actors never fall back to
            // other entity types.
            var system = _systems.FirstOrDefault(s => string.Equals(s.Name, repositoryName, StringComparison.OrdinalIgnoreCase));
            if (system is null)
            {
                // The status is set directly here rather than through SetUnmatchedStatus.
                match.MatchStatus = C4ImportMatchStatus.Unmatched;
                return match;
            }

            PopulateMatchResult(
                match,
                system.SystemId,
                system.Name,
                system.ComponentTypeId,
                system.ComponentTypeName,
                system.ComponentTypeIconSource,
                system.ComponentTypeIconReference);

            // Besides the shared fields, an actor row copies the system's C4 type, person role and
            // description so they can be compared with the import.
            match.MatchedC4Type = system.C4Type;
            match.MatchedC4PersonRole = system.C4PersonRole;
            match.MatchedDescription = system.Description;
            match.ResolvedEntityType = C4NodeEntityType.System;

            return match;
        }

        /// <summary>
        /// Matches a component-level node by name against the bindings the diagram allows for its kind.
        /// </summary>
        private C4ImportEntityMatch MatchComponent(C4ImportContainer component, C4DiagramType diagramType)
        {
            // The bindings use the parsed kind as given, without the translation to a stored kind.
            var allowed = AllowedNodeBindings(diagramType, component.C4ElementKind);
            var repositoryName = GetRepositoryMatchName(component.Alias, component.Name);

            var match = new C4ImportEntityMatch
            {
                ImportAlias = component.Alias,
                ImportName = component.Name,
                ImportTechnology = string.IsNullOrEmpty(component.Technology) ? null : component.Technology,
                ImportDescription = string.IsNullOrEmpty(component.Description) ? null : component.Description,
                EntityKind = C4ImportEntityKind.Component,
                SuggestedComponentType = (int)InferComponentType(component.C4ElementKind),
                ImportC4ElementKind = component.C4ElementKind
            };

            SetBindingRule(match, allowed);

            // Any miss is a Conflict, even when the allowed bindings would permit creation;
            // container rows instead go through SetUnmatchedStatus.
            if (!TryMatchByName(match, allowed, repositoryName))
            {
                match.MatchStatus = C4ImportMatchStatus.Conflict;
            }

            return match;
        }

        /// <summary>
        /// Records the bindings a row allows, whether it can be created, the repository type it reports and
        /// the repository candidates it may bind to.
        /// </summary>
        private void SetBindingRule(C4ImportEntityMatch match, IReadOnlyList<C4NodeEntityType> allowed, bool allowsDomain = false)
        {
            // Copied so the row owns its own allowed list.
            match.AllowedBindings = allowed.ToList();
            match.AllowsDomain = allowsDomain;
            // Only non-boundary rows that may bind to a Service or a System can be created.
            match.CanCreate = allowsDomain ||
                (!(match.IsSubjectBoundary) &&
                 match.EntityKind != C4ImportEntityKind.Boundary &&
                 (allowed.Contains(C4NodeEntityType.Service) || allowed.Contains(C4NodeEntityType.System)));
            // Domain rows report Domain; all other rows report the label of their first allowed
            // binding.
            match.RepositoryEntityType = allowsDomain ? RepositoryTypeDomain : RepositoryTypeName(allowed);
            // Non-domain candidates are the union of each allowed type's list, re-sorted by name.
            // Example: allowed [Service, Contract] merges both lists into one alphabetical list.
            // Types without a list, such as EndPoint, add nothing.
            match.CandidateEntities = allowsDomain
                ? _domainCandidates
                : allowed.SelectMany(CandidatesOf).OrderBy(c => c.EntityName, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Missed matches split by binding capabilities: creatable targets are <b>Unmatched</b>; the rest
        /// are <b>Conflict</b>.
        /// </summary>
        private static void SetUnmatchedStatus(C4ImportEntityMatch match)
        {
            // Example: a container row allowed to bind to a Service misses and becomes Unmatched,
            // while a row allowed only Contract or EndPoint bindings becomes Conflict.
            match.MatchStatus = match.CanCreate
                ? C4ImportMatchStatus.Unmatched
                : C4ImportMatchStatus.Conflict;
        }

        /// <summary>
        /// Only the first allowed binding decides the label. Example: [Contract, Service] gives
        /// Contract, and [] gives Unbound.
        /// </summary>
        private static string RepositoryTypeName(IReadOnlyList<C4NodeEntityType> allowed) =>
            allowed.Count == 0
                ? RepositoryTypeUnbound
                : allowed[0] switch
                {
                    C4NodeEntityType.System => RepositoryTypeSystem,
                    C4NodeEntityType.Service => RepositoryTypeService,
                    C4NodeEntityType.Contract => RepositoryTypeContract,
                    C4NodeEntityType.EndPoint => RepositoryTypeEndPoint,
                    _ => RepositoryTypeUnbound
                };

        /// <summary>
        /// The shared lists are returned as they are; SetBindingRule copies them through SelectMany
        /// and ToList.
        /// </summary>
        private IEnumerable<C4ImportRepositoryEntityCandidate> CandidatesOf(C4NodeEntityType entityType) =>
            entityType switch
            {
                C4NodeEntityType.System => _systemCandidates,
                C4NodeEntityType.Service => _serviceCandidates,
                C4NodeEntityType.Contract => _contractCandidates,
                _ => []
            };

        // -----------------------------------------------------------------------------------
        // Repository lookup helpers — each returns false without populating match when not found,
        // leaving match.RepositoryEntityType to fall back to RepositoryTypeName() on the unmatched path.
        // -----------------------------------------------------------------------------------

        private bool TryMatchByName(C4ImportEntityMatch match, IEnumerable<C4NodeEntityType> allowed, string name)
        {
            // Types are tried in the given order and the first hit wins, so the order of the
            // allowed list acts as a priority.
            foreach (var entityType in allowed)
            {
                var handled = entityType switch
                {
                    C4NodeEntityType.Service => TryMatchService(match, name),
                    C4NodeEntityType.Contract => TryMatchContract(match, name),
                    C4NodeEntityType.System => TryMatchSystem(match, name),
                    C4NodeEntityType.EndPoint => TryMatchEndPoint(match, name),
                    _ => false
                };
                if (handled) return true;
            }
            return false;
        }

        private bool TryMatchService(
            C4ImportEntityMatch match,
            string name,
            C4ElementKind? elementKind = null,
            string technology = null)
        {
            // All same-named services are collected so that a typed preference can choose among
            // them.
            var candidates = _services.Where(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();

            // Prefer container type (Database vs Software service) when import was ambiguous;
            // fall back to first candidate so the row is still actionable.
            Service candidate = elementKind.HasValue
                ? GetPreferredTypedMatch(candidates, elementKind.Value) ?? candidates.FirstOrDefault()
                : candidates.FirstOrDefault();

            // Example: two services named Orders, one Database and one Software; a ContainerDb
            // import picks the Database one, and a plain Container takes whichever comes first.
            if (candidate is null) return false;

            // PopulateMatchResult marks the row Matched, so the technology check must come after
            // it for AutoResolved to stay in place.
            PopulateMatchResult(
                match,
                candidate.ServiceId,
                candidate.Name,
                candidate.ComponentTypeId,
                candidate.ComponentTypeName,
                candidate.ComponentTypeIconSource,
                candidate.ComponentTypeIconReference);

            match.ResolvedEntityType = C4NodeEntityType.Service;
            match.RepositoryEntityType = RepositoryTypeService;

            // A technology differing from the Service's C4Technology is reported on the row; the Service still matches.
            if (!string.IsNullOrEmpty(technology) &&
                !string.IsNullOrEmpty(candidate.C4Technology) &&
                !string.Equals(technology, candidate.C4Technology, StringComparison.OrdinalIgnoreCase))
            {
                // Either side empty skips the comparison; only differing non-empty values,
                // compared case-insensitively, are reported.
                match.MatchStatus = C4ImportMatchStatus.AutoResolved;
                match.ConflictDetails =
                    $"Imported Technology '{technology}' differs from existing C4Technology '{candidate.C4Technology}' on Service '{candidate.Name}'.";
            }

            return true;
        }

        private bool TryMatchContract(C4ImportEntityMatch match, string name)
        {
            var candidate = _contracts.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            if (candidate is null) return false;
            PopulateContractMatch(match, candidate);
            return true;
        }

        private void PopulateContractMatch(C4ImportEntityMatch match, Contract candidate)
        {
            PopulateMatchResult(
                match,
                candidate.ContractId,
                candidate.Name,
                candidate.ComponentTypeId,
                candidate.ComponentTypeName,
                candidate.ComponentTypeIconSource,
                candidate.ComponentTypeIconReference);

            match.ResolvedEntityType = C4NodeEntityType.Contract;
            match.RepositoryEntityType = RepositoryTypeContract;

            // A container row that matched a contract becomes a contract row.
            if (match.EntityKind == C4ImportEntityKind.Container)
            {
                // Only container rows change kind, and their merged candidate list is replaced
                // with contracts only; component rows that match a contract keep their kind and
                // their list.
                match.EntityKind = C4ImportEntityKind.Contract;
                match.CandidateEntities = _contractCandidates;
            }
        }

        private bool TryMatchSystem(C4ImportEntityMatch match, string name)
        {
            // Same first-by-name rule as for actors, used when a node is allowed to bind to a
            // System.
            var candidate = _systems.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            if (candidate is null) return false;

            PopulateMatchResult(
                match,
                candidate.SystemId,
                candidate.Name,
                candidate.ComponentTypeId,
                candidate.ComponentTypeName,
                candidate.ComponentTypeIconSource,
                candidate.ComponentTypeIconReference);

            match.ResolvedEntityType = C4NodeEntityType.System;
            match.RepositoryEntityType = RepositoryTypeSystem;
            return true;
        }

        private bool TryMatchEndPoint(C4ImportEntityMatch match, string name)
        {
            // The first call here triggers the end point load. Take(2) is enough to tell a single
            // match from several.
            var candidates = _endPoints.Value
                .Where(endPoint => endPoint.EndPointId.HasValue && string.Equals(endPoint.Name, name, StringComparison.OrdinalIgnoreCase))
                .Take(2)
                .ToList();

            // Zero or several same-named end points both fail, so an ambiguous name never binds;
            // end points without an id are ignored.
            if (candidates.Count != 1) return false;

            var candidate = candidates[0];
            PopulateMatchResult(
                match,
                candidate.EndPointId,
                candidate.Name,
                candidate.ComponentTypeId,
                candidate.ComponentTypeName,
                candidate.ComponentTypeIconSource,
                candidate.ComponentTypeIconReference);

            match.ResolvedEntityType = C4NodeEntityType.EndPoint;
            match.RepositoryEntityType = RepositoryTypeEndPoint;
            return true;
        }

        // -----------------------------------------------------------------------------------
        // Name helpers
        // -----------------------------------------------------------------------------------

        private string GetRepositoryMatchName(string alias, string fallbackName) =>
            alias is not null &&
            _boundaryQualifiedNames.TryGetValue(alias, out var qualifiedName) &&
            !string.IsNullOrWhiteSpace(qualifiedName)
                ? qualifiedName
                : fallbackName;

        private static bool TryParseContractAlias(string alias, out int contractId)
        {
            contractId = 0;
            if (string.IsNullOrEmpty(alias)) return false;
            if (!alias.StartsWith(ContractAliasPrefix, StringComparison.OrdinalIgnoreCase)) return false;
            // The prefix check ignores case and the rest must parse as a positive int. Example:
            // contract_42 gives 42, Contract_007 gives 7, while contract_0, contract_x and
            // contract_ all fail.
            return int.TryParse(alias.AsSpan(ContractAliasPrefix.Length), out contractId) && contractId > 0;
        }

        /// <summary>
        /// When multiple services share the same name, prefer the one whose container type fits the
        /// imported database or queue kind.
        /// </summary>
        private static Service GetPreferredTypedMatch(List<Service> candidates, C4ElementKind elementKind)
        {
            // Only container-level database and queue kinds have a preference, and queues, message
            // brokers and event brokers all count for a queue. Anything else returns null, and the
            // caller takes the first candidate.
            return elementKind switch
            {
                C4ElementKind.ContainerDb or C4ElementKind.ContainerDbExternal
                    => candidates.FirstOrDefault(s => s.C4ContainerType == (int)C4ContainerType.Database),

                C4ElementKind.ContainerQueue or C4ElementKind.ContainerQueueExternal
                    => candidates.FirstOrDefault(s => s.C4ContainerType == (int)C4ContainerType.Queue || s.C4ContainerType == (int)C4ContainerType.MessageBroker || s.C4ContainerType == (int)C4ContainerType.EventBroker),

                _ => null
            };
        }

        /// <summary>
        /// Database component kinds suggest Service, queue component kinds suggest Contract, and
        /// every other kind suggests Software.
        /// </summary>
        private static C4ComponentType InferComponentType(C4ElementKind elementKind) =>
            elementKind switch
            {
                C4ElementKind.ComponentDb or C4ElementKind.ComponentDbExternal => C4ComponentType.Service,
                C4ElementKind.ComponentQueue or C4ElementKind.ComponentQueueExternal => C4ComponentType.Contract,
                _ => C4ComponentType.Software
            };

        private static void PopulateMatchResult(
            C4ImportEntityMatch match,
            int? entityId,
            string entityName,
            int? componentTypeId,
            string componentTypeName,
            int? iconSource,
            string iconReference)
        {
            // Always sets Matched; callers that need another status must set it afterwards.
            match.MatchedEntityId = entityId;
            match.MatchedEntityName = entityName;
            match.ComponentTypeId = componentTypeId;
            match.ComponentTypeName = componentTypeName;
            match.ComponentTypeIconSource = iconSource;
            match.ComponentTypeIconReference = iconReference;
            match.MatchStatus = C4ImportMatchStatus.Matched;
        }

        /// <summary>
        /// Entities with no id or a blank name are left out, so they can still match by name but
        /// are never offered as candidates.
        /// </summary>
        private static List<C4ImportRepositoryEntityCandidate> BuildCandidates(
            IEnumerable<(int? Id, string Name)> entities) =>
            entities
                .Where(x => x.Id.HasValue && !string.IsNullOrWhiteSpace(x.Name))
                .OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
                .Select(x => new C4ImportRepositoryEntityCandidate { EntityId = x.Id!.Value, EntityName = x.Name })
                .ToList();

        /// <summary>
        /// Any actor kind other than Human and ExternalSystem maps to System.
        /// </summary>
        private static C4ElementKind MapActorKindToElementKind(C4ImportActorKind actorKind) =>
            actorKind switch
            {
                C4ImportActorKind.Human               => C4ElementKind.Person,
                C4ImportActorKind.ExternalSystem      => C4ElementKind.SystemExternal,
                _                                     => C4ElementKind.System
            };

        // Infers the container type from well-known technology names (case-insensitive substring match).
        private static C4ContainerType InferContainerType(string technology)
        {
            // Blank or whitespace technology suggests Software without any keyword test.
            if (string.IsNullOrWhiteSpace(technology))
                return C4ContainerType.Software;

            // Groups are tested in order and the first hit wins, so text naming both a protocol
            // and a framework lands in the earlier group. Example: ASP.NET Core Web API contains
            // Web API and gives WebService before the framework group is reached.
            var t = technology.Trim();

            if (ContainsTech(t, "SQL Server", "PostgreSQL", "Postgres", "MySQL", "MariaDB", "MongoDB", "CosmosDB", "Cosmos DB",
                "Oracle", "SQLite", "DynamoDB", "Cassandra", "CouchDB", "Firestore", "Firebase Realtime Database",
                "Neo4j", "ArangoDB", "InfluxDB", "TimescaleDB", "Supabase"))
                return C4ContainerType.Database;

            if (ContainsTech(t, "Redis", "Memcached", "NCache", "Hazelcast"))
                return C4ContainerType.Cache;

            if (ContainsTech(t, "Service Bus", "RabbitMQ", "MassTransit", "NServiceBus", "MSMQ", "ActiveMQ", "NATS", "ZeroMQ"))
                return C4ContainerType.MessageBroker;

            if (ContainsTech(t, "Kafka", "Event Hub", "EventHub", "Event Hubs", "Pulsar", "Kinesis", "Event Grid", "EventGrid"))
                return C4ContainerType.EventBroker;

            if (ContainsTech(t, "Azure Queue", "Storage Queue", "SQS", "Amazon SQS"))
                return C4ContainerType.Queue;

            if (ContainsTech(t, "Azure Functions", "AWS Lambda", "Google Cloud Functions", "Cloud Functions", "Durable Functions"))
                return C4ContainerType.ServerlessFunction;

            if (ContainsTech(t, "Blob Storage", "Azure Blob", "S3", "Amazon S3", "Google Cloud Storage", "MinIO", "Azure Files"))
                return C4ContainerType.FileStore;

            if (ContainsTech(t, "React", "Angular", "Vue", "Vue.js", "Svelte", "Next.js", "Nuxt", "Blazor WebAssembly",
                "Blazor WASM", "Ember", "SolidJS"))
                return C4ContainerType.SinglePageApplication;

            if (ContainsTech(t, "React Native", "Flutter", "Xamarin", ".NET MAUI", "MAUI", "Swift", "Kotlin", "iOS", "Android"))
                return C4ContainerType.MobileApp;

            if (ContainsTech(t, "gRPC", "REST", "GraphQL", "OData", "Web API", "OpenAPI", "WCF", "SOAP"))
                return C4ContainerType.WebService;

            if (ContainsTech(t, "ASP.NET", "ASP.NET Core", ".NET", "Node.js", "Express", "Django", "Flask", "Spring Boot",
                "Spring", "Ruby on Rails", "Rails", "Laravel", "Symfony", "FastAPI", "Go", "Gin", "Fiber",
                "Blazor Server", "Razor Pages", "MVC"))
                return C4ContainerType.WebApplication;

            if (ContainsTech(t, "Microservice", "Dapr", "Steeltoe"))
                return C4ContainerType.Microservice;

            // No keyword in any group matched.
            return C4ContainerType.Software;
        }

        private static bool ContainsTech(string technology, params string[] keywords)
        {
            foreach (var keyword in keywords)
            {
                // A keyword matches anywhere in the text, ignoring case, so a keyword followed by
                // a version or suffix still counts.
                if (technology.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
