/*
 * Exposes each read-only query as a method that returns either a result or an explanatory object,
 * so the tool layer can hand back whatever comes out. Every query method runs the same gate first:
 * EnsureAvailableAsync checks the caller with the availability guard, then ResolveEnvironmentAsync
 * picks one active environment or builds a disambiguation response, and either early exit is
 * returned unchanged. Only after both pass does a method normalise paging, log, and delegate to
 * the query, correlation, explainer, tracking, topology, diagram or migration service. Methods
 * that need tracked runtime data also map the environment to a log agent source id through the
 * correlation service. The class keeps no mutable state; every field is injected once in the
 * constructor.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Core.McpServer.Common;
using Gallerel.Core.McpServer.Abstractions;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Orchestrates BizTalk query workflows by combining guard, query, and enrichment services.
/// Single-environment business logic for multi-environment query support.
/// </summary>
public sealed class BizTalkToolService : IBizTalkToolService
{
    /// <summary>
    /// Decides whether the feature can be used for a user. EnsureAvailableAsync consults it on
    /// every query, and GetCapabilityStatusAsync consults it twice: once for the flag alone and
    /// once for full availability.
    /// </summary>
    private readonly IBizTalkAvailabilityGuard _guard;
    /// <summary>
    /// Source of environment records, read again on every call. This class keeps no copy of the
    /// list, so each request sees whatever discovery returns at that moment.
    /// </summary>
    private readonly IBizTalkCapabilityDiscoveryService _discoveryService;
    private readonly IBizTalkAdministratorAuthorizationService _authorizationService;
    private readonly IBizTalkManagementQueryService _queryService;
    /// <summary>
    /// Serves two roles: it maps an environment's LogAgentValueId to a LogAgentSource id, and it
    /// returns enriched endpoints and message types keyed by that source id.
    /// </summary>
    private readonly IBizTalkGallerelCorrelationService _correlationService;
    private readonly IBizTalkApplicationExplainerService _explainerService;
    private readonly IBizTalkTrackingQueryService _trackingService;
    private readonly IBizTalkTopologyBuilder _topologyBuilder;
    private readonly IBizTalkC4DiagramService _c4DiagramService;
    private readonly IBizTalkMigrationAssessmentService _migrationService;
    /// <summary>
    /// Supplies the DomainUserName that EnsureAvailableAsync checks. GetCapabilityStatusAsync takes
    /// the user name as a parameter instead and never reads this.
    /// </summary>
    private readonly IBizTalkCallerContext _callerContext;
    private readonly ILogger<BizTalkToolService> _logger;

    /// <summary>
    /// Added to every unavailable response so the client is pointed at the status tool, which
    /// reports the flag, administrator and environment checks separately.
    /// </summary>
    private const string CapabilityUnavailableHint =
        "Use the GetBizTalkCapabilityStatus tool to diagnose feature flag, administrator, and environment state.";

    public BizTalkToolService(
        IBizTalkAvailabilityGuard guard,
        IBizTalkCapabilityDiscoveryService discoveryService,
        IBizTalkAdministratorAuthorizationService authorizationService,
        IBizTalkManagementQueryService queryService,
        IBizTalkGallerelCorrelationService correlationService,
        IBizTalkApplicationExplainerService explainerService,
        IBizTalkTrackingQueryService trackingService,
        IBizTalkTopologyBuilder topologyBuilder,
        IBizTalkC4DiagramService c4DiagramService,
        IBizTalkMigrationAssessmentService migrationService,
        IBizTalkCallerContext callerContext,
        ILogger<BizTalkToolService> logger)
    {
        _guard = guard;
        _discoveryService = discoveryService;
        _authorizationService = authorizationService;
        _queryService = queryService;
        _correlationService = correlationService;
        _explainerService = explainerService;
        _trackingService = trackingService;
        _topologyBuilder = topologyBuilder;
        _c4DiagramService = c4DiagramService;
        _migrationService = migrationService;
        _callerContext = callerContext;
        _logger = logger;
    }

    /// <summary>
    /// Checks BizTalk availability using the caller's DomainUserName.
    /// Returns null if available, or a capability-unavailable response if not.
    /// </summary>
    private async Task<BizTalkCapabilityUnavailableResponse?> EnsureAvailableAsync(CancellationToken ct)
    {
        // The user comes from the caller context rather than a parameter, so every public query is
        // checked against the same identity without threading it through each signature.
        var domainUserName = _callerContext.DomainUserName;
        var result = await _guard.CheckAvailabilityAsync(domainUserName, ct);

        if (!result.IsAvailable)
        {
            _logger.LogDebug("BizTalk capability unavailable for user '{User}': {Reason}",
                domainUserName, result.UnavailableReason);

            // Assumes a reason is always present whenever IsAvailable is false; the null-forgiving
            // operator carries that assumption into the response.
            return new BizTalkCapabilityUnavailableResponse(result.UnavailableReason!, CapabilityUnavailableHint);
        }

        // Null is the go-ahead signal. Every caller continues only on null and otherwise returns
        // this response object as its own result.
        return null;
    }

    /// <inheritdoc />
    public async Task<BizTalkCapabilityStatusDto> GetCapabilityStatusAsync(
        string? domainUserName, CancellationToken ct = default)
    {
        // The flag and administrator checks run before any discovery, so a user without access
        // learns nothing about environments. Both values are still reported, so the client can
        // tell which check failed.
        var flagEnabled = await _guard.IsFeatureFlagEnabledAsync(ct);
        var isAdmin = await _authorizationService.IsAdministratorAsync(domainUserName, ct);

        if (!flagEnabled || !isAdmin)
        {
            _logger.LogDebug("BizTalk capability status withheld: FlagEnabled={FlagEnabled}, IsAdmin={IsAdmin}",
                flagEnabled, isAdmin);

            // Withheld shape: not available, the two checks as computed, no environments,
            // multiple-environments false and no warnings.
            return new BizTalkCapabilityStatusDto(false, flagEnabled, isAdmin, [], false, []);
        }

        // Active environments make up the returned list. The full raw set, including inactive and
        // deleted rows, is read only to build warnings.
        var activeEnvironments = await _discoveryService.DiscoverActiveEnvironmentsAsync(ct);
        var allRawRecords = await _discoveryService.DiscoverAllEnvironmentsAsync(ct);

        var warnings = new List<string>();
        // Each raw record yields at most two warnings: one for the agent and one for the source.
        // Within each pair a deleted mark takes precedence over inactive, so an agent that is both
        // deleted and inactive gets only the deleted line. For example, an active agent whose
        // source is inactive gives exactly one warning, about the source.
        foreach (var raw in allRawRecords)
        {
            if (raw.AgentIsDeleted)
            {
                warnings.Add("Environment '" + raw.LogAgentName + "': BizTalk log agent is marked as deleted.");
            }
            else if (!raw.AgentIsActive)
            {
                warnings.Add("Environment '" + raw.LogAgentName + "': BizTalk log agent is inactive.");
            }

            if (raw.SourceIsDeleted)
            {
                warnings.Add("Environment '" + raw.LogAgentName + "': Log agent source is marked as deleted.");
            }
            else if (!raw.SourceIsActive)
            {
                warnings.Add("Environment '" + raw.LogAgentName + "': Log agent source is inactive.");
            }
        }

        // Full availability is asked for again even though the flag and administrator checks
        // already passed. The guard's overall answer can differ from those two checks, and the
        // top-level IsAvailable field is taken from this call alone.
        var availability = await _guard.CheckAvailabilityAsync(domainUserName, ct);
        // True only for two or more active environments. That is exactly when
        // ResolveEnvironmentAsync refuses to choose without an explicit logAgentValueId.
        var multipleEnabled = activeEnvironments.Count > 1;

        _logger.LogDebug("BizTalk capability status: IsAvailable={IsAvailable}, FlagEnabled={FlagEnabled}, IsAdmin={IsAdmin}, Environments={EnvCount}",
            availability.IsAvailable, flagEnabled, isAdmin, activeEnvironments.Count);

        return new BizTalkCapabilityStatusDto(
            availability.IsAvailable,
            flagEnabled,
            isAdmin,
            activeEnvironments,
            multipleEnabled,
            warnings);
    }

    /// <inheritdoc />
    public async Task<object> ListEnvironmentsAsync(
        CancellationToken ct = default)
    {
        // The return type is object so the same method can hand back either the unavailable
        // response or the environment list.
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var environments = await _discoveryService.DiscoverActiveEnvironmentsAsync(ct);

        // Projects each active record onto the DTO field by field, keeping the management and DTA
        // server and database names. ToList materialises the list before it is returned.
        return environments.Select(e => new BizTalkEnvironmentDto(
            e.LogAgentValueId,
            e.LogAgentName,
            e.EnvironmentDisplayName,
            e.MgmtServerName,
            e.MgmtDatabaseName,
            e.DTAServerName,
            e.DTADatabaseName)).ToList();
    }

    /// <inheritdoc />
    public async Task<object> ListBizTalkApplicationsAsync(
        long? logAgentValueId, int take, int skip,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        // A disambiguation response (id not found, none configured, or several to choose from)
        // becomes the method's result. Past this check resolved.Environment is non-null, which
        // every later line relies on.
        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        (take, skip) = PagingHelper.Normalize(take, skip);

        // take and skip were replaced by PagingHelper.Normalize just above, so the logged values
        // are the ones actually sent to the query service.
        _logger.LogDebug("Listing BizTalk applications from {Environment} (take={Take}, skip={Skip})",
            resolved.Environment.LogAgentName, take, skip);

        // The query service receives the whole resolved environment record, which carries the
        // management server and database names, not just its id.
        var result = await _queryService.ListApplicationsAsync(resolved.Environment, take, skip, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> SearchBizTalkApplicationsAsync(
        long? logAgentValueId, string term, int take, int skip,
        CancellationToken ct = default)
    {
        // Same gate order as every other query: availability comes before environment resolution,
        // so an unavailable caller never reaches ResolveEnvironmentAsync.
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        (take, skip) = PagingHelper.Normalize(take, skip);

        // The search term is logged and passed exactly as given. There is no trimming or empty
        // check here, so an empty term goes straight to the query service.
        _logger.LogDebug("Searching BizTalk applications for '{Term}' in {Environment} (take={Take}, skip={Skip})",
            term, resolved.Environment.LogAgentName, take, skip);

        var result = await _queryService.SearchApplicationsAsync(resolved.Environment, term, take, skip, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> GetBizTalkApplicationOverviewAsync(
        long? logAgentValueId, string applicationName,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Getting BizTalk application overview for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // No paging here, because the overview is for a single application looked up by name.
        var result = await _queryService.GetApplicationOverviewAsync(
            resolved.Environment, applicationName, ct);

        // A null overview means the name matched nothing. The caller then gets a plain message
        // string instead of a DTO, which the object return type allows.
        return result is not null
            ? result
            : $"No BizTalk application found with name '{applicationName}'.";
    }

    /// <inheritdoc />
    public async Task<object> GetBizTalkEndPointsAsync(
        long? logAgentValueId,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        // Endpoint data is keyed by LogAgentSource id, not by environment, so the environment's
        // LogAgentValueId is translated through the correlation service first.
        var logAgentSourceId = await ResolveLogAgentSourceIdAsync(resolved.Environment, ct);
        // Without a source id no tracked endpoints can be looked up, so the method returns a
        // message naming the environment rather than an empty list.
        if (!logAgentSourceId.HasValue)
        {
            return $"No LogAgentSource found for environment '{resolved.Environment.LogAgentName}'.";
        }

        _logger.LogDebug("Fetching enriched BizTalk endpoints for LogAgentSourceId {LogAgentSourceId} in {Environment}",
            logAgentSourceId.Value, resolved.Environment.LogAgentName);

        var result = await _correlationService.GetEnrichedEndPointsAsync(logAgentSourceId.Value, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> GetBizTalkMessageTypesAsync(
        long? logAgentValueId,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        // Uses the same source-id translation and missing-source message as
        // GetBizTalkEndPointsAsync; only the correlation call below differs.
        var logAgentSourceId = await ResolveLogAgentSourceIdAsync(resolved.Environment, ct);
        if (!logAgentSourceId.HasValue)
        {
            return $"No LogAgentSource found for environment '{resolved.Environment.LogAgentName}'.";
        }

        _logger.LogDebug("Fetching enriched BizTalk message types for LogAgentSourceId {LogAgentSourceId} in {Environment}",
            logAgentSourceId.Value, resolved.Environment.LogAgentName);

        var result = await _correlationService.GetEnrichedMessageTypesAsync(logAgentSourceId.Value, ct);
        return result;
    }

    /// <summary>
    /// Resolves the LogAgentSource id of the environment via the correlation service.
    /// </summary>
    private async Task<int?> ResolveLogAgentSourceIdAsync(
        BizTalkEnvironmentRecord environment, CancellationToken ct)
    {
        // Returns null when the environment has no source, and callers handle that differently.
        // Endpoints and message types stop with a message. Artifact status uses an empty endpoint
        // list. The explainer and migration services simply receive the null.
        var sourceId = await _correlationService.ResolveLogAgentSourceIdAsync(
            environment.LogAgentValueId, ct);

        return sourceId;
    }

    /// <summary>
    /// Resolves the environment to use via the discovery service.
    /// </summary>
    internal async Task<EnvironmentResolution> ResolveEnvironmentAsync(
        long? logAgentValueId, CancellationToken ct)
    {
        // Only active environments are candidates, so an id belonging to an inactive or deleted
        // environment is treated as not found.
        var environments = await _discoveryService.DiscoverActiveEnvironmentsAsync(ct);

        // An explicit id always wins, even when only one environment exists. It is never replaced
        // by the single-environment default.
        if (logAgentValueId.HasValue)
        {
            var match = environments.FirstOrDefault(e => e.LogAgentValueId == logAgentValueId.Value);
            // The not-found response lists every active environment so the client can retry with a
            // valid id. For example, asking for 7 when 3 and 5 are active returns a response
            // listing 3 and 5.
            if (match is null)
            {
                return new EnvironmentResolution(null, new BizTalkDisambiguationResponse(
                    $"No active BizTalk environment found with LogAgentValueId {logAgentValueId.Value}. Use ListBizTalkEnvironments to discover available environments.",
                    environments.Select(e => new BizTalkEnvironmentSummary(
                        e.LogAgentValueId, e.LogAgentName, e.EnvironmentDisplayName)).ToList()));
            }

            return new EnvironmentResolution(match, null);
        }

        // With no id and zero environments, the result is a disambiguation with an empty list
        // rather than an exception. Callers therefore handle it like any other early exit.
        if (environments.Count == 0)
        {
            return new EnvironmentResolution(null, new BizTalkDisambiguationResponse(
                "No active BizTalk environments are configured.",
                []));
        }

        // Exactly one active environment is chosen implicitly, which makes logAgentValueId
        // optional in single-environment setups.
        if (environments.Count == 1)
        {
            return new EnvironmentResolution(environments[0], null);
        }

        // Two or more environments and no id: nothing is guessed, and the client must pick from
        // the listed summaries.
        return new EnvironmentResolution(null, new BizTalkDisambiguationResponse(
            "Multiple active BizTalk environments exist. Specify a logAgentValueId to select one.",
            environments.Select(e => new BizTalkEnvironmentSummary(
                e.LogAgentValueId, e.LogAgentName, e.EnvironmentDisplayName)).ToList()));
    }

    /// <summary>
    /// Result of environment resolution — either a valid environment or a disambiguation response.
    /// </summary>
    internal record EnvironmentResolution(
        BizTalkEnvironmentRecord? Environment,
        BizTalkDisambiguationResponse? Disambiguation);
    /// <inheritdoc />
    public async Task<object> ListBizTalkReceivePortsAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications, int take, int skip,
        CancellationToken ct = default)
    {
        // The eight list methods from receive ports through assemblies share this exact shape and
        // differ only in the query-service method they call. A change to the gate, resolution or
        // paging has to be repeated in each of them.
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        (take, skip) = PagingHelper.Normalize(take, skip);

        _logger.LogDebug("Listing BizTalk receive ports for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // includeReferencedApplications is passed through untouched; this class does no merging
        // across applications itself.
        var result = await _queryService.ListReceivePortsAsync(
            resolved.Environment, applicationName, includeReferencedApplications, take, skip, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> ListBizTalkReceiveLocationsAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications, int take, int skip,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        (take, skip) = PagingHelper.Normalize(take, skip);

        _logger.LogDebug("Listing BizTalk receive locations for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // GetBizTalkArtifactStatusAsync also fetches receive locations internally, with fixed
        // paging of 500 and referenced applications off. This public path uses the caller's
        // normalised paging instead.
        var result = await _queryService.ListReceiveLocationsAsync(
            resolved.Environment, applicationName, includeReferencedApplications, take, skip, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> ListBizTalkSendPortsAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications, int take, int skip,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        (take, skip) = PagingHelper.Normalize(take, skip);

        _logger.LogDebug("Listing BizTalk send ports for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // Send ports come back from the management query alone. No correlation with tracked
        // endpoints is applied here, unlike in GetBizTalkArtifactStatusAsync.
        var result = await _queryService.ListSendPortsAsync(
            resolved.Environment, applicationName, includeReferencedApplications, take, skip, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> ListBizTalkSendPortGroupsAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications, int take, int skip,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        (take, skip) = PagingHelper.Normalize(take, skip);

        _logger.LogDebug("Listing BizTalk send port groups for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        var result = await _queryService.ListSendPortGroupsAsync(
            resolved.Environment, applicationName, includeReferencedApplications, take, skip, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> ListBizTalkOrchestrationsAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications, int take, int skip,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        (take, skip) = PagingHelper.Normalize(take, skip);

        _logger.LogDebug("Listing BizTalk orchestrations for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // Orchestrations are listed without any tracking or correlation data; DTA activity reaches
        // the caller only through the activity, usage and diagram tools.
        var result = await _queryService.ListOrchestrationsAsync(
            resolved.Environment, applicationName, includeReferencedApplications, take, skip, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> ListBizTalkMapsAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications, int take, int skip,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        (take, skip) = PagingHelper.Normalize(take, skip);

        _logger.LogDebug("Listing BizTalk maps for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        var result = await _queryService.ListMapsAsync(
            resolved.Environment, applicationName, includeReferencedApplications, take, skip, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> ListBizTalkSchemasAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications, int take, int skip,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        (take, skip) = PagingHelper.Normalize(take, skip);

        _logger.LogDebug("Listing BizTalk schemas for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        var result = await _queryService.ListSchemasAsync(
            resolved.Environment, applicationName, includeReferencedApplications, take, skip, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> ListBizTalkPipelinesAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications, int take, int skip,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        (take, skip) = PagingHelper.Normalize(take, skip);

        _logger.LogDebug("Listing BizTalk pipelines for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        var result = await _queryService.ListPipelinesAsync(
            resolved.Environment, applicationName, includeReferencedApplications, take, skip, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> ListBizTalkAssembliesAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications, int take, int skip,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        (take, skip) = PagingHelper.Normalize(take, skip);

        _logger.LogDebug("Listing BizTalk assemblies for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        var result = await _queryService.ListAssembliesAsync(
            resolved.Environment, applicationName, includeReferencedApplications, take, skip, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> GetBizTalkArtifactDetailsAsync(
        string applicationName, string artifactType, string artifactName,
        long? logAgentValueId,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Getting BizTalk artifact detail for '{ArtifactType}' '{ArtifactName}' in '{ApplicationName}' from {Environment}",
            artifactType, artifactName, applicationName, resolved.Environment.LogAgentName);

        // artifactType is free text. Matching it to a kind of artifact is left to the query
        // service, and the not-found message echoes the type exactly as given.
        var result = await _queryService.GetArtifactDetailAsync(
            resolved.Environment, applicationName, artifactType, artifactName, ct);

        return result is not null
            ? result
            : $"No {artifactType} artifact found with name '{artifactName}' in application '{applicationName}'.";
    }

    /// <inheritdoc />
    public async Task<object> GetBizTalkArtifactStatusAsync(
        string applicationName, string artifactType, string artifactName,
        long? logAgentValueId,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Getting BizTalk artifact status for '{ArtifactType}' '{ArtifactName}' in '{ApplicationName}' from {Environment}",
            artifactType, artifactName, applicationName, resolved.Environment.LogAgentName);

        // Status is looked up first. If it is null, the method stops before any detail, receive
        // location or endpoint query runs.
        var status = await _queryService.GetArtifactStatusAsync(
            resolved.Environment, applicationName, artifactType, artifactName, ct);

        if (status is null)
        {
            return $"No {artifactType} artifact found with name '{artifactName}' in application '{applicationName}'.";
        }

        // The detail is fetched separately because it, not the status object, is what
        // ArtifactAddresses reads addresses from.
        var detail = await _queryService.GetArtifactDetailAsync(
            resolved.Environment, applicationName, artifactType, artifactName, ct);

        List<BizTalkReceiveLocationDto>? receiveLocations = null;
        // Spaces are removed and case is ignored, so "Receive Port", "receiveport" and
        // "ReceivePort" all trigger the location lookup. The lookup reads the application's
        // receive locations with referenced applications off, take 500 and skip 0, bypassing
        // PagingHelper, and passes them to ArtifactAddresses.
        if (artifactType.Replace(" ", string.Empty).Equals("receiveport", StringComparison.OrdinalIgnoreCase))
        {
            receiveLocations = await _queryService.ListReceiveLocationsAsync(
                resolved.Environment, applicationName, false, 500, 0, ct);
        }

        var addresses = BizTalkArtifactStatusService.ArtifactAddresses(artifactType, detail, receiveLocations);
        // With no addresses there is nothing to match against tracked endpoints. The plain status
        // is returned and the correlation service is never called.
        if (addresses.Count == 0)
        {
            return status;
        }

        var sourceId = await ResolveLogAgentSourceIdAsync(resolved.Environment, ct);
        // A missing source id yields an empty endpoint list instead of an early return. The
        // evidence step in BizTalkArtifactStatusService therefore still runs, just with no
        // endpoints to match.
        var endPoints = sourceId.HasValue
            ? await _correlationService.GetEnrichedEndPointsAsync(sourceId.Value, ct)
            : [];

        return BizTalkArtifactStatusService.WithGallerelEvidence(status, addresses, endPoints);
    }

    /// <inheritdoc />
    public async Task<object> ExplainBizTalkBindingsAsync(
        string applicationName,
        long? logAgentValueId,
        bool includeReferencedApplications,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Explaining BizTalk bindings for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // Unlike the list methods this call is not paged; the whole binding explanation for the
        // application comes back at once.
        var result = await _queryService.GetBindingsExplanationAsync(
            resolved.Environment, applicationName, includeReferencedApplications, ct);

        return result is not null
            ? result
            : $"No BizTalk application found with name '{applicationName}'.";
    }

    /// <inheritdoc />
    public async Task<object> ExplainBizTalkApplicationAsync(
        string applicationName,
        long? logAgentValueId,
        bool includeReferencedApplications,
        bool includeRuntimeSignals,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        // The source id is looked up only when runtime signals are requested. Otherwise null goes
        // to the explainer and no correlation lookup is made.
        int? logAgentSourceId = null;
        if (includeRuntimeSignals)
        {
            logAgentSourceId = await ResolveLogAgentSourceIdAsync(resolved.Environment, ct);
        }

        _logger.LogDebug("Explaining BizTalk application '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        var result = await _explainerService.ExplainApplicationAsync(
            resolved.Environment, applicationName, includeReferencedApplications,
            includeRuntimeSignals, logAgentSourceId, ct);

        return result is not null
            ? result
            : $"No BizTalk application found with name '{applicationName}'.";
    }

    /// <inheritdoc />
    public async Task<object> FindPossiblyDeadBizTalkPortsAsync(
        string applicationName,
        long? logAgentValueId,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        // The source id is resolved unconditionally and passed on even when null. How to judge
        // ports when there is no source is left to the explainer.
        var logAgentSourceId = await ResolveLogAgentSourceIdAsync(resolved.Environment, ct);

        _logger.LogDebug("Finding possibly dead ports for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        var result = await _explainerService.FindDeadPortsAsync(
            resolved.Environment, applicationName, logAgentSourceId, ct);

        return result is not null
            ? result
            : $"No BizTalk application found with name '{applicationName}'.";
    }

    /// <inheritdoc />
    public async Task<object> GetBizTalkApplicationActivitySummaryAsync(
        string applicationName,
        long? logAgentValueId,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Getting DTA application activity summary for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // Returned as is. Unlike most single-application tools there is no null check here, so
        // whatever the tracking service returns for an unknown name reaches the caller.
        var result = await _trackingService.GetApplicationActivityAsync(
            resolved.Environment, applicationName, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> GetBizTalkMessageTypeUsageAsync(
        string applicationName,
        long? logAgentValueId,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Getting DTA message type usage for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // Also returned without a not-found message of its own; the tracking service decides how
        // an unknown application name is reported.
        var result = await _trackingService.GetMessageTypeUsageAsync(
            resolved.Environment, applicationName, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> BuildBizTalkFollowUpLogQueryAsync(
        string applicationName,
        string? serviceName,
        string? messageType,
        DateTime? fromDate,
        DateTime? toDate,
        long? logAgentValueId,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        // The environment is still resolved, and can still end the call with a disambiguation,
        // even though the query builder below never receives it. The resolved name appears only in
        // the log line.
        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Building follow-up log query for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // A static builder, so no database call is made. The query is assembled purely from the
        // five filter arguments, and all of them except applicationName may be null.
        return BizTalkTrackingQueryService.BuildFollowUpQuery(
            applicationName, serviceName, messageType, fromDate, toDate);
    }

    /// <inheritdoc />
    public async Task<object> RecommendBizTalkC4DiagramsAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Recommending C4 diagrams for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // The fourth argument is true here, as for the Dynamic diagram and the bundle, but false
        // for the Context, Container and Component diagrams. Changing it changes which graph each
        // path works from.
        var graph = await _topologyBuilder.BuildTopologyAsync(
            resolved.Environment, applicationName, includeReferencedApplications, true, ct);

        // A null graph means the application name matched nothing, so none of the diagram services
        // are called.
        if (graph is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        return _c4DiagramService.RecommendDiagrams(graph);
    }

    /// <inheritdoc />
    public async Task<object> GenerateBizTalkC4ContextDiagramAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Generating C4 Context diagram for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // Builds the graph with the fourth argument false, the same way the Container and
        // Component diagrams do.
        var graph = await _topologyBuilder.BuildTopologyAsync(
            resolved.Environment, applicationName, includeReferencedApplications, false, ct);

        if (graph is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        return _c4DiagramService.GenerateContextDiagram(graph);
    }

    /// <inheritdoc />
    public async Task<object> GenerateBizTalkC4ContainerDiagramAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Generating C4 Container diagram for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        var graph = await _topologyBuilder.BuildTopologyAsync(
            resolved.Environment, applicationName, includeReferencedApplications, false, ct);

        if (graph is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        return _c4DiagramService.GenerateContainerDiagram(graph);
    }

    /// <inheritdoc />
    public async Task<object> GenerateBizTalkC4ComponentDiagramAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications,
        string? serviceName = null,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Generating C4 Component diagram for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        var graph = await _topologyBuilder.BuildTopologyAsync(
            resolved.Environment, applicationName, includeReferencedApplications, false, ct);

        if (graph is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        // A null, empty or whitespace serviceName draws the whole application. Any other value
        // first narrows the graph to one service.
        if (string.IsNullOrWhiteSpace(serviceName))
        {
            return _c4DiagramService.GenerateComponentDiagram(graph);
        }

        var selectedService = BizTalkServiceComponentSlice.FindService(graph, serviceName);
        // When no service matches, the reply lists the graph's service labels with duplicates
        // removed case-insensitively, so labels differing only in case appear once. The requested
        // name is trimmed only for display in the message.
        if (selectedService is null)
        {
            var serviceNames = BizTalkServiceComponentSlice.GetServices(graph)
                .Select(node => node.Label)
                .Distinct(StringComparer.OrdinalIgnoreCase);
            return $"No receive location or send port named '{serviceName.Trim()}' in the BizTalk application '{applicationName}'. Services: {string.Join(", ", serviceNames)}.";
        }

        // Slice cuts the graph down to the chosen service, and the same component renderer used
        // for the whole application then draws that smaller graph.
        return _c4DiagramService.GenerateComponentDiagram(
            BizTalkServiceComponentSlice.Slice(graph, selectedService));
    }

    /// <inheritdoc />
    public async Task<object> GenerateBizTalkC4DynamicDiagramAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications,
        BizTalkDynamicDiagramMode mode = BizTalkDynamicDiagramMode.HappyPathSummary,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Generating C4 Dynamic diagram for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        var graph = await _topologyBuilder.BuildTopologyAsync(
            resolved.Environment, applicationName, includeReferencedApplications, true, ct);

        if (graph is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        // A null result means there were no runtime edges to draw. Instead of failing, the method
        // returns an anonymous warning object that names the diagram type and the application.
        var result = _c4DiagramService.GenerateDynamicDiagram(graph, mode);
        if (result is null)
        {
            return new
            {
                Warning = $"No runtime evidence exists for application '{applicationName}'. "
                          + "A Dynamic diagram cannot be generated without observed DTA activity (and optional Gallerel correlation where available). "
                          + "Ensure BizTalk tracking is enabled and the DTA database is accessible.",
                DiagramType = "Dynamic",
                ApplicationName = applicationName
            };
        }

        return result;
    }

    /// <inheritdoc />
    public async Task<object> GenerateBizTalkC4DiagramBundleAsync(
        string applicationName, long? logAgentValueId,
        bool includeReferencedApplications,
        BizTalkDynamicDiagramMode dynamicMode = BizTalkDynamicDiagramMode.HappyPathSummary,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Generating C4 diagram bundle for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        var graph = await _topologyBuilder.BuildTopologyAsync(
            resolved.Environment, applicationName, includeReferencedApplications, true, ct);

        if (graph is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        // Recommendations are computed once and returned in full. The diagrams actually drawn come
        // from GetDefaultBundleDiagramTypes, not from the recommendations' suitability flags.
        var recommendations = _c4DiagramService.RecommendDiagrams(graph);
        var generated = new List<BizTalkC4DiagramResult>();
        var notes = new List<string>();
        var defaultDiagramTypes = GetDefaultBundleDiagramTypes(graph);

        // The switch matches the exact, case-sensitive names that GetDefaultBundleDiagramTypes
        // produces. A type added there without a matching case here is skipped silently.
        foreach (var diagramType in defaultDiagramTypes)
        {
            switch (diagramType)
            {
                case "Context":
                    generated.Add(_c4DiagramService.GenerateContextDiagram(graph));
                    break;
                case "Container":
                    generated.Add(_c4DiagramService.GenerateContainerDiagram(graph));
                    break;
                case "Component":
                    generated.Add(_c4DiagramService.GenerateComponentDiagram(graph));
                    break;
                case "Dynamic":
                    // Dynamic can still come back null even when the scope reported DTA activity.
                    // That case becomes a note, so the bundle explains the missing diagram.
                    var dynamic = _c4DiagramService.GenerateDynamicDiagram(graph, dynamicMode);
                    if (dynamic is not null) generated.Add(dynamic);
                    else notes.Add("Dynamic diagram was recommended but no runtime edges were found.");
                    break;
            }
        }

        // Only unsuitable recommendations whose type was not already drawn become notes, and the
        // type comparison here ignores case. For example, an unsuitable Dynamic recommendation is
        // noted only when HasDtaActivity was false and Dynamic was never attempted.
        foreach (var recommendation in recommendations.Where(r => !r.IsSuitable && !defaultDiagramTypes.Contains(r.DiagramType, StringComparer.OrdinalIgnoreCase)))
        {
            notes.Add($"{recommendation.DiagramType}: {recommendation.Reason}");
        }

        // The graph's scope narrative travels with the bundle, alongside the recommendations, the
        // drawn diagrams and the notes.
        return new BizTalkC4DiagramBundleResult(recommendations, generated, graph.Scope.Narrative, notes);
    }

    private static List<string> GetDefaultBundleDiagramTypes(BizTalkTopologyGraph graph)
    {
        var types = new List<string>();
        // Counts any node whose type is not one of the four listed kinds. Applications, referenced
        // applications, DTA services and external endpoints alone do not justify Container and
        // Component diagrams.
        var hasBizTalkContainers = graph.Nodes.Exists(node => node.NodeType is not "Application"
            and not "ReferencedApplication" and not "DtaService" and not "ExternalEndpoint");

        // Context needs at least two nodes. For example, an Application node plus one
        // ExternalEndpoint yields Context only. A lone Application node with no DTA activity
        // yields an empty list, and the bundle then draws nothing and carries only notes.
        if (graph.Nodes.Count > 1) types.Add("Context");
        if (hasBizTalkContainers)
        {
            types.Add("Container");
            types.Add("Component");
        }

        // Dynamic is attempted only when the scope reports DTA activity. Even then it may produce
        // no diagram, which the bundle turns into a note.
        if (graph.Scope.HasDtaActivity) types.Add("Dynamic");

        return types;
    }
    /// <inheritdoc />
    public async Task<object> GetBizTalkApplicationDependenciesAsync(
        string applicationName,
        long? logAgentValueId,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Getting application dependencies for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // The dependency result comes from the migration service, and null maps to the usual
        // not-found message.
        var result = await _migrationService.GetApplicationDependenciesAsync(
            resolved.Environment, applicationName, ct);

        return result is not null
            ? result
            : $"No BizTalk application found with name '{applicationName}'.";
    }

    /// <inheritdoc />
    public async Task<object> FindBizTalkSharedResourcesAsync(
        string applicationName,
        long? logAgentValueId,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        _logger.LogDebug("Finding shared resources for '{ApplicationName}' from {Environment}",
            applicationName, resolved.Environment.LogAgentName);

        // No not-found check: the migration service's result is returned whatever it is, including
        // for an unknown application name.
        var result = await _migrationService.FindSharedResourcesAsync(
            resolved.Environment, applicationName, ct);
        return result;
    }

    /// <inheritdoc />
    public async Task<object> AssessBizTalkMigrationComplexityAsync(
        string applicationName,
        string? targetPlatform,
        long? logAgentValueId,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        // The source id is resolved unconditionally and handed to the assessment even when null.
        var logAgentSourceId = await ResolveLogAgentSourceIdAsync(resolved.Environment, ct);
        // The target platform is normalised once, before logging, so the log shows the same value
        // the assessment receives. A null targetPlatform also goes through NormalizePlatform.
        var normalizedTarget = BizTalkMigrationAssessmentService.NormalizePlatform(targetPlatform);

        _logger.LogDebug("Assessing migration complexity for '{ApplicationName}' targeting {TargetPlatform} from {Environment}",
            applicationName, normalizedTarget, resolved.Environment.LogAgentName);

        var result = await _migrationService.AssessComplexityAsync(
            resolved.Environment, applicationName, normalizedTarget, logAgentSourceId, ct);

        return result is not null
            ? result
            : $"No BizTalk application found with name '{applicationName}'.";
    }

    /// <inheritdoc />
    public async Task<object> BuildBizTalkMigrationWorklistAsync(
        string applicationName,
        string? environmentName,
        string? targetPlatform,
        long? logAgentValueId,
        CancellationToken ct = default)
    {
        var unavailable = await EnsureAvailableAsync(ct);
        if (unavailable is not null) return unavailable;

        var resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null) return resolved.Disambiguation;

        var logAgentSourceId = await ResolveLogAgentSourceIdAsync(resolved.Environment, ct);
        // Uses the same normalisation and source-id steps as the complexity assessment, and builds
        // the worklist from the environment chosen by logAgentValueId.
        var normalizedTarget = BizTalkMigrationAssessmentService.NormalizePlatform(targetPlatform);

        _logger.LogDebug("Building migration worklist for '{ApplicationName}' targeting {TargetPlatform} from {Environment}",
            applicationName, normalizedTarget, resolved.Environment.LogAgentName);

        var result = await _migrationService.BuildMigrationWorklistAsync(
            resolved.Environment, applicationName, normalizedTarget, logAgentSourceId, ct);

        return result is not null
            ? result
            : $"No BizTalk application found with name '{applicationName}'.";
    }
}
