/*
 * Matches parsed C4 diagram elements against repository services, systems, integrations and
 * contracts, which are held in lists passed at construction, mostly by case-insensitive name. The
 * constructor builds one sorted candidate list per entity kind, and each match result carries the
 * relevant list so an alternative can be picked. Validate rejects a diagram with no elements and
 * stores the diagram's alias-to-qualified-name map in a field; GetRepositoryMatchName reads that
 * field during every matcher call, so it must be set first. Validate then sends each element to a
 * kind-specific matcher and builds a preview. It also overrides suggested create names, picks
 * subject candidates for Context and Container diagrams, and logs telemetry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Core service that validates and matches parsed C4 diagram elements against existing repository entities.
/// </summary>
public class C4ImportMatchingService : IC4ImportMatchingService
{
    /// <summary>
    /// Labels written to each match's RepositoryEntityType; a matcher may overwrite the initial
    /// label when an element resolves to a different kind, such as a system-kind container that
    /// matches a service.
    /// </summary>
    private const string RepositoryTypeService = "Service";
    private const string RepositoryTypeDomain = "Domain";
    private const string RepositoryTypeSystem = "System";
    private const string RepositoryTypeIntegration = "Integration";
    private const string RepositoryTypeContract = "Contract";
    /// <summary>
    /// Container aliases starting with this prefix carry a contract id; for example "contract_42"
    /// is parsed to id 42 by TryParseContractAlias.
    /// </summary>
    private const string ContractAliasPrefix = "contract_";
    private readonly ILogger<C4ImportMatchingService> _logger;
    private readonly IList<Service> _services;
    private readonly IList<Model.Config.System> _systems;
    private readonly List<Domain> _domains;
    private readonly IList<Integration> _integrations;
    private readonly IList<Contract> _contracts;
    /// <summary>
    /// Name-sorted id/name pairs per kind. Matchers assign these same list instances to
    /// CandidateEntities, so results of one kind share a list; only the NotFound fallbacks build
    /// new merged lists.
    /// </summary>
    private readonly List<C4ImportRepositoryEntityCandidate> _serviceCandidates;
    private readonly List<C4ImportRepositoryEntityCandidate> _domainCandidates;
    private readonly List<C4ImportRepositoryEntityCandidate> _systemCandidates;
    private readonly List<C4ImportRepositoryEntityCandidate> _integrationCandidates;
    private readonly List<C4ImportRepositoryEntityCandidate> _contractCandidates;
    /// <summary>
    /// Case-insensitive until the first Validate call replaces it with the current diagram's map.
    /// Every later matcher call uses whichever map the most recent Validate call stored.
    /// </summary>
    private IReadOnlyDictionary<string, string> _boundaryQualifiedNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Initializes a new instance of the <see cref="C4ImportMatchingService"/> class.
    /// </summary>
    /// <param name="services">Services services.</param>
    /// <param name="systems">Systems services.</param>
    /// <param name="domains">Domains services.</param>
    /// <param name="integrations">Integrations services.</param>
    /// <param name="contracts">Contracts services.</param>
    /// <param name="logger">Logger (optional).</param>
    /// <exception cref="ArgumentNullException">Thrown when any service parameter is null.</exception>
    public C4ImportMatchingService(
        IList<Service> services,
        IList<Model.Config.System> systems,
        List<Domain> domains,
        IList<Integration> integrations,
        IList<Contract> contracts,
        ILogger<C4ImportMatchingService> logger = null)
    {
        // A null logger is allowed; LogMatchingTelemetry returns immediately in that case.
        _logger = logger;
        _services = services ?? throw new ArgumentNullException(nameof(services));
        _systems = systems ?? throw new ArgumentNullException(nameof(systems));
        _domains = domains ?? throw new ArgumentNullException(nameof(domains));
        _integrations = integrations ?? throw new ArgumentNullException(nameof(integrations));
        _contracts = contracts ?? throw new ArgumentNullException(nameof(contracts));
        // Candidates are built once here by ToList, so they stay fixed. The name lookups in the
        // matchers, however, search the stored list references as they are at call time.
        _serviceCandidates = BuildCandidates(_services.Select(s => (s.ServiceId, s.Name)));
        _domainCandidates = BuildCandidates(_domains.Select(d => (d.DomainId, d.Name)));
        _systemCandidates = BuildCandidates(_systems.Select(s => (s.SystemId, s.Name)));
        _integrationCandidates = BuildCandidates(_integrations.Select(i => (i.IntegrationId, i.Name)));
        _contractCandidates = BuildCandidates(_contracts.Select(c => (c.ContractId, c.Name)));
    }

    /// <summary>
    /// Validates all parsed elements against the repository and returns per-element match results.
    /// </summary>
    /// <param name="parsedDiagram">The parsed C4 diagram elements. Must not be null.</param>
    /// <returns>A <see cref="C4ImportValidationResult"/> containing per-element match status and any warnings.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="parsedDiagram"/> is null.</exception>
    public C4ImportValidationResult Validate(C4ImportModel parsedDiagram)
    {
        ArgumentNullException.ThrowIfNull(parsedDiagram);

        var stopwatch = Stopwatch.StartNew();

        // IsValid starts true, and only the empty-diagram case below sets it to false; unmatched
        // elements and preview failures do not invalidate the result.
        var result = new C4ImportValidationResult
        {
            ParsedDiagram = parsedDiagram,
            IsValid = true,
        };

        // Parser warnings are copied first, so they come before the preview warning this method
        // may add.
        result.Warnings.AddRange(parsedDiagram.Warnings);

        // When actors, containers and boundaries are all empty, this returns early with one error,
        // no entity matches, no preview, no subject candidates and no telemetry log.
        if (parsedDiagram.Actors.Count == 0 &&
            parsedDiagram.Containers.Count == 0 &&
            parsedDiagram.Boundaries.Count == 0)
        {
            result.IsValid = false;
            result.ValidationErrors.Add("The markup was parsed but contains no diagram elements (no persons, systems, containers, or boundaries). Please check that the input contains valid C4 model definitions.");
            return result;
        }

        // Has to run before the matching loops, because each matcher resolves names through
        // GetRepositoryMatchName, which reads this field.
        _boundaryQualifiedNames = C4ImportRepositoryNamingHelper.BuildBoundaryQualifiedNames(parsedDiagram);

        foreach (var container in parsedDiagram.Containers)
        {
            // Component-level kinds become integration matches. Every other container kind,
            // including system and deployment-node kinds, goes through MatchContainer, which
            // branches on the kind itself.
            if (C4DiagramHelper.IsComponentLevel(container.C4ElementKind))
            {
                result.EntityMatches.Add(MatchComponent(container));
            }
            else
            {
                result.EntityMatches.Add(MatchContainer(container));
            }
        }

        foreach (var boundary in parsedDiagram.Boundaries)
        {
            result.EntityMatches.Add(MatchBoundary(boundary));
        }

        foreach (var actor in parsedDiagram.Actors)
        {
            result.EntityMatches.Add(MatchActor(actor));
        }

        result.MermaidPreview = C4ImportMermaidPreviewBuilder.BuildPreview(parsedDiagram);
        // A missing preview only adds a warning; the matches already computed are still returned
        // as valid.
        if (result.MermaidPreview == null)
        {
            result.Warnings.Add("Could not generate Mermaid preview for the imported markup. Validation and import can still continue.");
        }

        // Every match whose alias appears in the qualified map gets the qualified name as its
        // create suggestion. For example, alias "api" mapped to "Shop / API" suggests "Shop /
        // API", which is the same name that was used for the repository lookup.
        foreach (var match in result.EntityMatches)
        {
            if (match.ImportAlias != null && _boundaryQualifiedNames.TryGetValue(match.ImportAlias, out var qualified))
            {
                match.SuggestedCreateName = qualified;
            }
        }

        IdentifySubjectCandidates(parsedDiagram, result);

        stopwatch.Stop();
        // The measured time covers matching, preview building and subject detection, but not the
        // early-return path for empty diagrams.
        LogMatchingTelemetry(result, stopwatch.ElapsedMilliseconds);

        return result;
    }

    private void LogMatchingTelemetry(C4ImportValidationResult result, long durationMs)
    {
        if (_logger == null) return;

        // Counts are by EntityKind. MatchContainer keeps EntityKind Service even when a
        // system-kind element matches a system, so those elements fall into the service count.
        var systemCount = result.EntityMatches.Count(m => m.EntityKind == C4ImportEntityKind.System);
        var serviceCount = result.EntityMatches.Count(m => m.EntityKind == C4ImportEntityKind.Service);
        var contractCount = result.EntityMatches.Count(m => m.EntityKind == C4ImportEntityKind.Contract);
        // A ConflictDetected match still resolved to an entity, so it counts as matched. Skipped
        // deployment nodes are in neither the matched nor the unmatched count.
        var matched = result.EntityMatches.Count(m => m.MatchStatus is C4ImportMatchStatus.Matched or C4ImportMatchStatus.ConflictDetected);
        var unmatched = result.EntityMatches.Count(m => m.MatchStatus == C4ImportMatchStatus.NotFound);

        _logger.LogInformation(
            "C4 import validate: systems={SystemCount} services={ServiceCount} contracts={ContractCount} matched={MatchedCount} unmatched={UnmatchedCount} durationMs={DurationMs}",
            systemCount, serviceCount, contractCount, matched, unmatched, durationMs);

        // Logs one warning per NotFound match, with its alias and its repository type label at the
        // time of logging.
        foreach (var unmatchedMatch in result.EntityMatches.Where(m => m.MatchStatus == C4ImportMatchStatus.NotFound))
        {
            _logger.LogWarning(
                "C4 import unmatched element: alias={Alias} entityType={EntityType} reason={Reason}",
                unmatchedMatch.ImportAlias, unmatchedMatch.RepositoryEntityType, "not found");
        }
    }

    private void IdentifySubjectCandidates(C4ImportModel parsedDiagram, C4ImportValidationResult result)
    {
        // Only Context and Container diagrams look for a subject. For other diagram types,
        // SubjectCandidates and SubjectResolutionRequired keep whatever values the result object
        // was created with.
        if (parsedDiagram.DiagramType != C4DiagramType.Context && parsedDiagram.DiagramType != C4DiagramType.Container)
        {
            return;
        }

        // Only boundaries the parser flagged as possible subject shells are considered. These are
        // matched by their raw Name, not by the boundary-qualified name used for the other
        // matches.
        var subjectBoundary = parsedDiagram.Boundaries
            .Where(b => b.IsSubjectShellCandidate)
            .ToList();

        if (parsedDiagram.DiagramType == C4DiagramType.Context)
        {
            foreach (var boundary in subjectBoundary)
            {
                // In Context diagrams a subject boundary resolves to a system with the same name,
                // ignoring case; only the first system with that name is taken.
                var system = _systems.FirstOrDefault(s => string.Equals(s.Name, boundary.Name, StringComparison.OrdinalIgnoreCase));
                // Systems without an id cannot be referenced, so their boundaries produce no
                // candidate.
                if (system?.SystemId != null)
                {
                    result.SubjectCandidates.Add(new C4ImportSubjectCandidate
                    {
                        EntityType = 1,
                        EntityId = system.SystemId.Value,
                        EntityName = system.Name ?? boundary.Name,
                        BoundaryAlias = boundary.Alias,
                    });
                }
            }
        }
        else if (parsedDiagram.DiagramType == C4DiagramType.Container)
        {
            foreach (var boundary in subjectBoundary)
            {
                // In Container diagrams the subject is looked up among services instead, with the
                // same name rule and the same rule for missing ids.
                var service = _services.FirstOrDefault(s => string.Equals(s.Name, boundary.Name, StringComparison.OrdinalIgnoreCase));
                if (service?.ServiceId != null)
                {
                    result.SubjectCandidates.Add(new C4ImportSubjectCandidate
                    {
                        EntityType = 2,
                        EntityId = service.ServiceId.Value,
                        EntityName = service.Name ?? boundary.Name,
                        BoundaryAlias = boundary.Alias,
                    });
                }
            }
        }

        // Deduplicate candidates by entityType and entityId
        result.SubjectCandidates = result.SubjectCandidates
            .GroupBy(c => (c.EntityType, c.EntityId))
            .Select(g => g.First())
            .ToList();

        // Resolution is required unless exactly one distinct entity was found. For example, zero
        // candidates or two boundaries naming different systems both require a choice, while two
        // boundaries naming the same system collapse to one candidate in the step above.
        result.SubjectResolutionRequired = result.SubjectCandidates.Count != 1;
    }

    /// <summary>
    /// Lookup order: deployment nodes are skipped; system kinds try systems and then services;
    /// other kinds try services with a type preference, then the contract alias, then systems, and
    /// otherwise end up NotFound.
    /// </summary>
    private C4ImportEntityMatch MatchContainer(C4ImportContainer container)
    {
        var isSystem = IsSystemKind(container.C4ElementKind);
        // The name is the boundary-qualified form when the alias has one, otherwise the element's
        // own name.
        var repositoryName = GetRepositoryMatchName(container.Alias, container.Name);

        // Common fields are filled before any lookup. An explicit database flag wins over the
        // guess from Technology, so a database container labelled "Redis" still suggests Database.
        var match = new C4ImportEntityMatch
        {
            ImportAlias = container.Alias,
            ImportName = container.Name,
            ImportTechnology = string.IsNullOrEmpty(container.Technology) ? null : container.Technology,
            ImportDescription = string.IsNullOrEmpty(container.Description) ? null : container.Description,
            EntityKind = C4ImportEntityKind.Service,
            RepositoryEntityType = isSystem ? RepositoryTypeSystem : RepositoryTypeService,
            CandidateEntities = isSystem ? _systemCandidates : _serviceCandidates,
            SuggestedContainerType = container.IsDatabase
                ? (int)C4ContainerType.Database
                : (int)InferContainerType(container.Technology),
            ImportC4ElementKind = container.C4ElementKind,
        };

        // Deployment nodes are marked Skipped without any lookup, but the import fields set above
        // are kept.
        if (container.C4ElementKind == C4ElementKind.DeploymentNode)
        {
            match.MatchStatus = C4ImportMatchStatus.Skipped;
            return match;
        }

        if (isSystem)
        {
            var system = _systems.FirstOrDefault(s =>
                string.Equals(s.Name, repositoryName, StringComparison.OrdinalIgnoreCase));
            if (system != null)
            {
                PopulateMatchResult(match, system.SystemId, system.Name, system.ComponentTypeId, system.ComponentTypeName,
                    system.ComponentTypeIconSource, system.ComponentTypeIconReference);
                match.ResolvedEntityType = C4NodeEntityType.System;
                return match;
            }

            // A system-kind element may still match an existing service. The kind fields are then
            // switched to Service so downstream code treats it as a service.
            var crossKindService = _services.FirstOrDefault(s =>
                string.Equals(s.Name, repositoryName, StringComparison.OrdinalIgnoreCase));
            if (crossKindService != null)
            {
                PopulateMatchResult(match, crossKindService.ServiceId, crossKindService.Name,
                    crossKindService.ComponentTypeId, crossKindService.ComponentTypeName,
                    crossKindService.ComponentTypeIconSource, crossKindService.ComponentTypeIconReference);
                match.ResolvedEntityType = C4NodeEntityType.Service;
                match.RepositoryEntityType = RepositoryTypeService;
                match.EntityKind = C4ImportEntityKind.Service;
                return match;
            }

            match.MatchStatus = C4ImportMatchStatus.NotFound;
            // When neither a system nor a service matches, the candidates are both lists merged
            // and sorted by name, ignoring case. For example, system "Billing" and service "auth"
            // appear as "auth", then "Billing".
            match.CandidateEntities = _systemCandidates.Concat(_serviceCandidates).OrderBy(c => c.EntityName, StringComparer.OrdinalIgnoreCase).ToList();
            return match;
        }

        // Find candidate Service records with matching name, then prefer the one whose type aligns
        // with the C4 element kind (Database→Database, Queue→ServiceBus/Messaging). This avoids picking
        // up a stale or wrongly-typed Service that happens to share the same name as a Container
        // in a different diagram.
        var serviceCandidates = _services
            .Where(s => string.Equals(s.Name, repositoryName, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // If no same-name service has the preferred type, or the kind has no preference, the first
        // service with that name is used.
        var service = GetPreferredTypedMatch(serviceCandidates, container.C4ElementKind)
            ?? serviceCandidates.FirstOrDefault();

        if (service != null)
        {
            PopulateMatchResult(match, service.ServiceId, service.Name, service.ComponentTypeId, service.ComponentTypeName,
                service.ComponentTypeIconSource, service.ComponentTypeIconReference);
            match.ResolvedEntityType = C4NodeEntityType.Service;

            // A conflict needs both technologies to be non-empty and to differ, ignoring case.
            // "SQL Server" against "sql server" stays Matched, while "dotnet" against ".NET"
            // becomes ConflictDetected. The matched entity details are kept in either case.
            if (!string.IsNullOrEmpty(container.Technology) &&
                !string.IsNullOrEmpty(service.C4Technology) &&
                !string.Equals(container.Technology, service.C4Technology, StringComparison.OrdinalIgnoreCase))
            {
                match.MatchStatus = C4ImportMatchStatus.ConflictDetected;
                match.ConflictDetails = $"Imported Technology '{container.Technology}' differs from existing C4Technology '{service.C4Technology}' on Service '{service.Name}'.";
            }

            return match;
        }

        // The contract alias is only tried after no service matched by name, so a service whose
        // name equals the resolved name takes precedence.
        if (TryParseContractAlias(container.Alias, out var contractId))
        {
            var contract = _contracts.FirstOrDefault(c => c.ContractId == contractId);
            if (contract != null)
            {
                PopulateMatchResult(match, contract.ContractId, contract.Name, contract.ComponentTypeId, contract.ComponentTypeName,
                    contract.ComponentTypeIconSource, contract.ComponentTypeIconReference);
                match.ResolvedEntityType = C4NodeEntityType.Contract;
                match.RepositoryEntityType = RepositoryTypeContract;
                match.EntityKind = C4ImportEntityKind.Contract;
                match.CandidateEntities = _contractCandidates;
                return match;
            }

            // When the alias holds an id with no matching contract, the element is NotFound as a
            // contract, and the system lookup below is not tried.
            match.MatchStatus = C4ImportMatchStatus.NotFound;
            match.RepositoryEntityType = RepositoryTypeContract;
            match.EntityKind = C4ImportEntityKind.Contract;
            match.ConflictDetails = $"Contract ID {contractId} not found or has been deleted";
            match.CandidateEntities = _contractCandidates;
            return match;
        }

        // Also check systems — containers may reference known systems
        var systemInContainer = _systems.FirstOrDefault(s =>
            string.Equals(s.Name, repositoryName, StringComparison.OrdinalIgnoreCase));
        if (systemInContainer != null)
        {
            PopulateMatchResult(match, systemInContainer.SystemId, systemInContainer.Name, systemInContainer.ComponentTypeId, systemInContainer.ComponentTypeName,
                systemInContainer.ComponentTypeIconSource, systemInContainer.ComponentTypeIconReference);
            match.ResolvedEntityType = C4NodeEntityType.System;
            match.RepositoryEntityType = RepositoryTypeSystem;
            return match;
        }

        // Unlike the system-kind branch, services are listed before systems here, and the merged
        // list is then re-sorted by name.
        match.MatchStatus = C4ImportMatchStatus.NotFound;
        match.CandidateEntities = _serviceCandidates.Concat(_systemCandidates).OrderBy(c => c.EntityName, StringComparer.OrdinalIgnoreCase).ToList();
        return match;
    }

    /// <summary>
    /// Actors are matched only against systems, by their qualified or plain name; there is no
    /// fallback to services.
    /// </summary>
    private C4ImportEntityMatch MatchActor(C4ImportActor actor)
    {
        var actorRepositoryName = GetRepositoryMatchName(actor.Alias, actor.Name);
        var match = new C4ImportEntityMatch
        {
            ImportAlias = actor.Alias,
            ImportName = actor.Name,
            ImportDescription = string.IsNullOrEmpty(actor.Description) ? null : actor.Description,
            EntityKind = C4ImportEntityKind.System,
            RepositoryEntityType = RepositoryTypeSystem,
            CandidateEntities = _systemCandidates,
            ImportActorKind = actor.ActorKind,
            ImportPositionHint = actor.PositionHint,
            ImportC4ElementKind = MapActorKindToElementKind(actor.ActorKind),
        };

        // The first system whose name equals the resolved name, ignoring case, is taken.
        var system = _systems.FirstOrDefault(s =>
            string.Equals(s.Name, actorRepositoryName, StringComparison.OrdinalIgnoreCase));

        if (system == null)
        {
            // An unmatched actor keeps the full system candidate list for a manual pick.
            match.MatchStatus = C4ImportMatchStatus.NotFound;
            return match;
        }

        PopulateMatchResult(match, system.SystemId, system.Name, system.ComponentTypeId, system.ComponentTypeName,
            system.ComponentTypeIconSource, system.ComponentTypeIconReference);
        // The C4 type, person role and description are copied only on a match, so the caller can
        // see what the existing system already records.
        match.MatchedC4Type = system.C4Type;
        match.MatchedC4PersonRole = system.C4PersonRole;
        match.MatchedDescription = system.Description;

        return match;
    }

    /// <summary>
    /// Components are matched only against integrations. The suggested component type comes from
    /// the element kind, not from its technology text.
    /// </summary>
    private C4ImportEntityMatch MatchComponent(C4ImportContainer component)
    {
        var componentType = InferComponentType(component.C4ElementKind);
        var repositoryName = GetRepositoryMatchName(component.Alias, component.Name);

        var match = new C4ImportEntityMatch
        {
            ImportAlias = component.Alias,
            ImportName = component.Name,
            ImportTechnology = string.IsNullOrEmpty(component.Technology) ? null : component.Technology,
            ImportDescription = string.IsNullOrEmpty(component.Description) ? null : component.Description,
            EntityKind = C4ImportEntityKind.Integration,
            RepositoryEntityType = RepositoryTypeIntegration,
            CandidateEntities = _integrationCandidates,
            SuggestedComponentType = (int)componentType,
            ImportC4ElementKind = component.C4ElementKind,
        };

        // Uses the qualified name when the alias has one, the same rule as for containers and
        // actors.
        var integration = _integrations.FirstOrDefault(i =>
            string.Equals(i.Name, repositoryName, StringComparison.OrdinalIgnoreCase));

        if (integration != null)
        {
            PopulateMatchResult(match, integration.IntegrationId, integration.Name, integration.ComponentTypeId, integration.ComponentTypeName,
                integration.ComponentTypeIconSource, integration.ComponentTypeIconReference);
            match.ResolvedEntityType = C4NodeEntityType.Integration;
            return match;
        }

        match.MatchStatus = C4ImportMatchStatus.NotFound;
        return match;
    }

    /// <summary>
    /// Returns the repository name used for matching. When the boundary context qualifies the
    /// element (collision map), the qualified "Boundary / Element" form is used so that a repository
    /// entity saved with that qualified name still matches.
    /// </summary>
    private string GetRepositoryMatchName(string alias, string fallbackName)
    {
        // We use the qualified name computed from the document map so repository entities created
        // with the qualified name still match.
        if (alias != null &&
            _boundaryQualifiedNames.TryGetValue(alias, out var qualified) &&
            !string.IsNullOrWhiteSpace(qualified))
        {
            // A qualified entry that is blank or whitespace is ignored and the element's own name
            // is used instead.
            return qualified;
        }

        return fallbackName;
    }

    /// <summary>
    /// Covers internal and external systems, including their database and queue variants;
    /// MatchContainer uses this to decide between system-first and service-first lookup.
    /// </summary>
    private static bool IsSystemKind(C4ElementKind kind) =>
        kind is C4ElementKind.System or C4ElementKind.ExternalSystem or C4ElementKind.SystemDb or C4ElementKind.ExternalSystemDb
            or C4ElementKind.SystemQueue or C4ElementKind.ExternalSystemQueue;

    private static bool IsExternalComponentKind(C4ElementKind kind) =>
        kind is C4ElementKind.ExternalComponent or C4ElementKind.ExternalComponentDb or C4ElementKind.ExternalComponentQueue;

    /// <summary>
    /// The prefix is matched ignoring case and the rest must be a positive integer. For example,
    /// "contract_42" and "CONTRACT_7" succeed, while "contract_0", "contract_-3" and "contract_x"
    /// fail and leave the out value as 0 or the parsed non-positive value.
    /// </summary>
    private static bool TryParseContractAlias(string alias, out int contractId)
    {
        contractId = 0;
        if (string.IsNullOrEmpty(alias) || !alias.StartsWith(ContractAliasPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return int.TryParse(alias.AsSpan(ContractAliasPrefix.Length), out contractId) && contractId > 0;
    }

    /// <summary>
    /// Returns null for kinds without a type preference, or when no candidate has the preferred
    /// type, so the caller falls back to the first name match.
    /// </summary>
    private static Service GetPreferredTypedMatch(List<Service> candidates, C4ElementKind elementKind)
    {
        return elementKind switch
        {
            C4ElementKind.ContainerDb or C4ElementKind.ExternalContainerDb => candidates
                .FirstOrDefault(s => s.C4ContainerType == (int)C4ContainerType.Database),
            C4ElementKind.ContainerQueue or C4ElementKind.ExternalContainerQueue => candidates
                .FirstOrDefault(s => s.C4ContainerType is (int)C4ContainerType.ServiceBus or (int)C4ContainerType.Messaging),
            _ => null,
        };
    }

    /// <summary>
    /// Database and queue component kinds, internal or external, map to Database and Messaging;
    /// every other component kind maps to Application.
    /// </summary>
    private static C4ComponentType InferComponentType(C4ElementKind elementKind) => elementKind switch
    {
        C4ElementKind.ComponentDb or C4ElementKind.ExternalComponentDb => C4ComponentType.Database,
        C4ElementKind.ComponentQueue or C4ElementKind.ExternalComponentQueue => C4ComponentType.Messaging,
        _ => C4ComponentType.Application,
    };

    /// <summary>
    /// Always sets the status to Matched, so callers that detect a conflict must overwrite the
    /// status after this call, as MatchContainer does.
    /// </summary>
    private static void PopulateMatchResult(
        C4ImportEntityMatch match,
        int? entityId,
        string entityName,
        int? componentTypeId,
        string componentTypeName,
        int? iconSource,
        string iconReference)
    {
        match.MatchedEntityId = entityId;
        match.MatchedEntityName = entityName;
        match.ComponentTypeId = componentTypeId;
        match.ComponentTypeName = componentTypeName;
        match.ComponentTypeIconSource = iconSource;
        match.ComponentTypeIconReference = iconReference;
        match.MatchStatus = C4ImportMatchStatus.Matched;
    }

    /// <summary>
    /// Entries without an id or with a blank name are dropped, and the rest are sorted ignoring
    /// case. For example, (3,"beta"), (null,"x"), (1,"Alpha") and (2," ") become Alpha(1), beta(3).
    /// </summary>
    private static List<C4ImportRepositoryEntityCandidate> BuildCandidates(IEnumerable<(int? Id, string Name)> entities) =>
        entities
            .Where(x => x.Id.HasValue && !string.IsNullOrWhiteSpace(x.Name))
            .OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase)
            .Select(x => new C4ImportRepositoryEntityCandidate
            {
                EntityId = x.Id!.Value,
                EntityName = x.Name,
            })
            .ToList();

    /// <summary>
    /// Person and ExternalSystem keep their own element kinds; every other actor kind is treated as
    /// a System element.
    /// </summary>
    private static C4ElementKind MapActorKindToElementKind(C4ImportActorKind actorKind) => actorKind switch
    {
        C4ImportActorKind.Person => C4ElementKind.Person,
        C4ImportActorKind.ExternalSystem => C4ElementKind.ExternalSystem,
        _ => C4ElementKind.System,
    };

    /// <summary>
    /// Groups are tested in order and the first group with a keyword contained in the text wins.
    /// For example, "Azure Functions + Kafka" yields Messaging, because the Kafka group is checked
    /// before the functions group.
    /// </summary>
    private static C4ContainerType InferContainerType(string technology)
    {
        if (string.IsNullOrWhiteSpace(technology))
        {
            // A missing or blank technology gives the enum's default value, the same result as
            // text that matches no keyword.
            return default;
        }

        var normalized = technology.Trim();

        if (ContainsTech(normalized, "SQL Server", "PostgreSQL", "Postgres", "MySQL", "MariaDB", "MongoDB", "CosmosDB", "Cosmos DB", "Oracle", "SQLite", "DynamoDB", "Cassandra", "CouchDB", "Firestore", "Firebase Realtime Database", "Neo4j", "ArangoDB", "InfluxDB", "TimescaleDB", "Supabase"))
        {
            return C4ContainerType.Database;
        }

        if (ContainsTech(normalized, "Redis", "Memcached", "NCache", "Hazelcast"))
        {
            return C4ContainerType.Cache;
        }

        if (ContainsTech(normalized, "Service Bus", "RabbitMQ", "MassTransit", "NServiceBus", "MSMQ", "ActiveMQ", "NATS", "ZeroMQ"))
        {
            return C4ContainerType.ServiceBus;
        }

        if (ContainsTech(normalized, "Kafka", "Event Hub", "EventHub", "Event Hubs", "Pulsar", "Kinesis", "Event Grid", "EventGrid"))
        {
            return C4ContainerType.Messaging;
        }

        if (ContainsTech(normalized, "Azure Queue", "Storage Queue", "SQS", "Amazon SQS"))
        {
            return C4ContainerType.Queue;
        }

        if (ContainsTech(normalized, "Azure Functions", "AWS Lambda", "Google Cloud Functions", "Cloud Functions", "Durable Functions"))
        {
            return C4ContainerType.Function;
        }

        if (ContainsTech(normalized, "Blob Storage", "Azure Blob", "S3", "Amazon S3", "Google Cloud Storage", "MinIO", "Azure Files"))
        {
            return C4ContainerType.Storage;
        }

        if (ContainsTech(normalized, "React", "Angular", "Vue", "Vue.js", "Svelte", "Next.js", "Nuxt", "Blazor WebAssembly", "Blazor WASM", "Ember", "SolidJS"))
        {
            return C4ContainerType.SPA;
        }

        if (ContainsTech(normalized, "React Native", "Flutter", "Xamarin", ".NET MAUI", "MAUI", "Swift", "Kotlin", "iOS", "Android"))
        {
            return C4ContainerType.MobileApp;
        }

        if (ContainsTech(normalized, "gRPC", "REST", "GraphQL", "OData", "Web API", "OpenAPI", "WCF", "SOAP"))
        {
            return C4ContainerType.Api;
        }

        if (ContainsTech(normalized, "ASP.NET", "ASP.NET Core", ".NET", "Node.js", "Express", "Django", "Flask", "Spring Boot", "Spring", "Ruby on Rails", "Rails", "Laravel", "Symfony", "FastAPI", "Go", "Gin", "Fiber", "Blazor Server", "Razor Pages", "MVC"))
        {
            return C4ContainerType.WebApp;
        }

        if (ContainsTech(normalized, "Microservice", "Dapr", "Steeltoe"))
        {
            return C4ContainerType.Microservice;
        }

        return default;
    }

    /// <summary>
    /// A keyword matches when it occurs anywhere in the text, ignoring case, so "PostgreSQL 15"
    /// matches "PostgreSQL". The scan stops at the first hit.
    /// </summary>
    private static bool ContainsTech(string technology, params string[] keywords)
    {
        foreach (var keyword in keywords)
        {
            if (technology.Contains(keyword, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }
}
