/*
 * Exposes BizTalk management, tracking, diagram and migration queries as tool methods behind one
 * common gate. Most tool methods first call EnsureAvailableAsync for the current caller. They then
 * call ResolveEnvironmentAsync to settle on exactly one active environment, and only then delegate
 * to a query, correlation, explainer, tracking, topology, C4 diagram or migration service. Each
 * failed step returns a response object rather than throwing: an unavailable envelope, a
 * disambiguation envelope listing candidate environments, or a plain string when a named
 * application or artifact is not found. Because results are typed as object, callers get either
 * the DTO or one of these shapes and must check which. GetCapabilityStatusAsync alone skips the
 * gate, so it can report why the gate would fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Gallerel.Core.McpServer.Abstractions;
using Gallerel.Core.McpServer.Common;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Orchestration service that validates permissions, resolves environment, delegates to query services,
/// and returns DTOs or structured not-available responses.
/// </summary>
public sealed class BizTalkToolService : IBizTalkToolService
{
    /// <summary>
    /// Decides overall availability for a user and reports whether the feature flag is on. Every
    /// gated tool goes through it via EnsureAvailableAsync.
    /// </summary>
    readonly IBizTalkAvailabilityGuard _guard;
    readonly IBizTalkCapabilityDiscoveryService _discoveryService;
    readonly IBizTalkAdministratorAuthorizationService _authorizationService;
    readonly IBizTalkManagementQueryService _queryService;
    readonly IBizTalkGallerelCorrelationService _correlationService;
    readonly IBizTalkApplicationExplainerService _explainerService;
    readonly IBizTalkTrackingQueryService _trackingService;
    readonly IBizTalkTopologyBuilder _topologyBuilder;
    readonly IBizTalkC4DiagramService _c4DiagramService;
    readonly IBizTalkMigrationAssessmentService _migrationService;
    /// <summary>
    /// Supplies the caller's domain user name for the gate. Gated tools therefore never take a user
    /// name argument; only GetCapabilityStatusAsync is given one explicitly.
    /// </summary>
    readonly IBizTalkCallerContext _callerContext;
    readonly ILogger<BizTalkToolService> _logger;

    /// <summary>
    /// Sent as the hint in every unavailable envelope so the client knows which ungated tool can
    /// explain the refusal.
    /// </summary>
    const string CapabilityUnavailableHint = "Use the GetBizTalkCapabilityStatus tool to diagnose feature flag, administrator, and environment state.";

    /// <summary>
    /// Stores each dependency as given. No argument is checked here, so a null dependency only
    /// fails when a method first dereferences that field.
    /// </summary>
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
    /// Checks whether BizTalk management capability should be enabled for the caller and short-circuits
    /// to a structured envelope when it should not.
    /// </summary>
    async Task<BizTalkCapabilityUnavailableResponse?> EnsureAvailableAsync(CancellationToken ct)
    {
        // The user comes from the ambient caller context, not from a parameter, so every gated
        // tool checks the same identity for the current call.
        string userName = _callerContext.DomainUserName;
        // Availability is asked of the guard on every tool call; nothing is remembered between
        // calls in this class.
        BizTalkAvailabilityResult availability = await _guard.CheckAvailabilityAsync(userName, ct);

        if (!availability.IsAvailable)
        {
            // Refusals are only logged at Debug level, so they do not show under default
            // production log levels.
            _logger.LogDebug(
                "BizTalk capability unavailable for user '{User}': {Reason}",
                userName,
                availability.UnavailableReason);

            // The null-forgiving operator relies on the guard always filling UnavailableReason
            // when IsAvailable is false; the compiler does not enforce that pairing.
            return new BizTalkCapabilityUnavailableResponse(availability.UnavailableReason!, CapabilityUnavailableHint);
        }

        // Null means "go ahead". Callers test the result with the `is { } unavailable` pattern and
        // return the envelope only when one was built.
        return null;
    }

    /// <summary>
    /// Deliberately not gated, so a caller with the flag off or without administrator rights still
    /// gets a full diagnosis. The guard, authorization and discovery calls run one after another,
    /// not in parallel.
    /// </summary>
    public async Task<BizTalkCapabilityStatusDto> GetCapabilityStatusAsync(string domainUserName, CancellationToken ct = default)
    {
        bool flagEnabled = await _guard.IsFeatureFlagEnabledAsync(ct);
        bool isAdmin = await _authorizationService.IsAdministratorAsync(domainUserName, ct);
        // Only active environments are reported as usable. The full list fetched next is used
        // solely to explain why some environments are missing.
        List<BizTalkEnvironmentRecord> activeEnvironments = await _discoveryService.DiscoverActiveEnvironmentsAsync(ct);

        // Build warnings for inactive or deleted environments/sources
        List<BizTalkEnvironmentRawRecord> allEnvironments = await _discoveryService.DiscoverAllEnvironmentsAsync(ct);
        // Each raw environment yields at most two warnings, one for its agent and one for its
        // source. Deleted takes precedence over inactive: an agent that is both deleted and
        // inactive gives only the "marked as deleted" line. An active, non-deleted agent and
        // source give none.
        var warnings = new List<string>();
        foreach (var env in allEnvironments)
        {
            if (env.AgentIsDeleted)
                warnings.Add($"Environment '{env.LogAgentName}': BizTalk log agent is marked as deleted.");
            else if (!env.AgentIsActive)
                warnings.Add($"Environment '{env.LogAgentName}': BizTalk log agent is inactive.");

            if (env.SourceIsDeleted)
                warnings.Add($"Environment '{env.LogAgentName}': Log agent source is marked as deleted.");
            else if (!env.SourceIsActive)
                warnings.Add($"Environment '{env.LogAgentName}': Log agent source is inactive.");
        }

        // The overall answer comes from the guard itself and is not recombined here from
        // flagEnabled and isAdmin. The three values are reported side by side so the caller can
        // see which one blocks.
        BizTalkAvailabilityResult availability = await _guard.CheckAvailabilityAsync(domainUserName, ct);
        // Mirrors ResolveEnvironmentAsync, which refuses to auto-pick when there is more than one
        // active environment. For example, two active environments give true, while zero or one
        // give false.
        bool requiresSelection = activeEnvironments.Count > 1;

        // Logs only the counts and flags, not the warning texts.
        _logger.LogDebug(
            "BizTalk capability status: IsAvailable={IsAvailable}, FlagEnabled={FlagEnabled}, IsAdmin={IsAdmin}, Environments={EnvCount}",
            availability.IsAvailable, flagEnabled, isAdmin, activeEnvironments.Count);

        return new BizTalkCapabilityStatusDto(
            availability.IsAvailable,
            flagEnabled,
            isAdmin,
            activeEnvironments,
            requiresSelection,
            warnings);
    }

    /// <summary>
    /// Gated but not resolved to one environment, because the purpose is to list every active
    /// environment. The result is the DTO list, which is empty when none are active, or the
    /// unavailable envelope.
    /// </summary>
    public async Task<object> ListEnvironmentsAsync(CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        List<BizTalkEnvironmentRecord> environments = await _discoveryService.DiscoverActiveEnvironmentsAsync(ct);
        // Projects each discovery record into the public DTO, carrying the agent id and name, the
        // display name, and the management and DTA server and database names. Values are copied
        // across without filtering.
        return environments.Select(e => new BizTalkEnvironmentDto(
            e.LogAgentValueId,
            e.LogAgentName,
            e.EnvironmentDisplayName,
            e.MgmtServerName,
            e.MgmtDatabaseName,
            e.DTAServerName,
            e.DTADatabaseName)).ToList();
    }

    /// <summary>
    /// This is the pattern every environment-scoped tool below follows: gate, then resolve, then
    /// delegate. Order matters, because resolution would otherwise reveal environment names to a
    /// caller who is not allowed to use the feature.
    /// </summary>
    public async Task<object> ListBizTalkApplicationsAsync(long? logAgentValueId, int take, int skip, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        // Passing null for logAgentValueId asks for the single active environment; a value picks
        // that environment explicitly.
        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        // A non-null Disambiguation means no environment was chosen, so the envelope is returned
        // as the tool result in place of data.
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        (take, skip) = PagingHelper.Normalize(take, skip);
        // take and skip have already been passed through PagingHelper.Normalize, so the log shows
        // the paging values the query actually receives.
        _logger.LogDebug("Listing BizTalk applications from {Environment} (take={Take}, skip={Skip})", resolution.Environment!.LogAgentName, take, skip);

        // The null-forgiving Environment is sound because ResolveEnvironmentAsync always sets
        // Environment whenever it leaves Disambiguation null.
        return await _queryService.ListApplicationsAsync(resolution.Environment!, take, skip, ct);
    }

    /// <summary>
    /// The search term is passed to the query service unchanged; nothing here trims it or rejects
    /// an empty value.
    /// </summary>
    public async Task<object> SearchBizTalkApplicationsAsync(long? logAgentValueId, string term, int take, int skip, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        (take, skip) = PagingHelper.Normalize(take, skip);
        _logger.LogDebug("Searching BizTalk applications for '{Term}' in {Environment} (take={Take}, skip={Skip})", term, resolution.Environment!.LogAgentName, take, skip);

        // The result shape depends on the query service, because this method only forwards the
        // paging and the term.
        return await _queryService.SearchApplicationsAsync(resolution.Environment!, term, take, skip, ct);
    }

    /// <summary>
    /// Unlike the list tools, this takes no paging, because it returns one application's summary.
    /// </summary>
    public async Task<object> GetBizTalkApplicationOverviewAsync(long? logAgentValueId, string applicationName, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Getting BizTalk application overview for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        BizTalkApplicationOverviewDto? overview = await _queryService.GetApplicationOverviewAsync(resolution.Environment!, applicationName, ct);
        // A null overview becomes a plain string rather than an envelope type, so clients must
        // handle string results as well as DTOs.
        if (overview is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        return overview;
    }

    // ── Enriched correlation tools ───────────────────────────────────────

    public async Task<object> GetBizTalkEndPointsAsync(long? logAgentValueId, CancellationToken ct = default)
    {
        // The two correlation tools below need a log-agent source id in addition to the
        // environment, so they add one more lookup step after resolution.
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null)
        {
            return resolved.Disambiguation;
        }

        // Maps the environment's LogAgentValueId to the integer source id that the correlation
        // service keys its data on.
        int? logAgentSourceId = await ResolveLogAgentSourceIdAsync(resolved.Environment!, ct);
        // Without a source there is nothing to correlate, so these tools stop with a message
        // naming the environment. Some later tools instead pass the null on.
        if (logAgentSourceId is null)
        {
            return $"No LogAgentSource found for environment '{resolved.Environment!.LogAgentName}'.";
        }

        _logger.LogDebug(
            "Fetching enriched BizTalk endpoints for LogAgentSourceId {LogAgentSourceId} in {Environment}",
            logAgentSourceId.Value, resolved.Environment!.LogAgentName);

        // The unwrapped source id is used, which is safe here because the null case has already
        // returned.
        return await _correlationService.GetEnrichedEndPointsAsync(logAgentSourceId.Value, ct);
    }

    /// <summary>
    /// Same flow as the endpoints tool, differing only in the correlation query it ends with.
    /// </summary>
    public async Task<object> GetBizTalkMessageTypesAsync(long? logAgentValueId, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolved = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolved.Disambiguation is not null)
        {
            return resolved.Disambiguation;
        }

        int? logAgentSourceId = await ResolveLogAgentSourceIdAsync(resolved.Environment!, ct);
        if (logAgentSourceId is null)
        {
            return $"No LogAgentSource found for environment '{resolved.Environment!.LogAgentName}'.";
        }

        _logger.LogDebug(
            "Fetching enriched BizTalk message types for LogAgentSourceId {LogAgentSourceId} in {Environment}",
            logAgentSourceId.Value, resolved.Environment!.LogAgentName);

        // Returns whatever the correlation service produces for that source; no extra filtering
        // happens here.
        return await _correlationService.GetEnrichedMessageTypesAsync(logAgentSourceId.Value, ct);
    }

    /// <summary>
    /// A thin wrapper that passes only LogAgentValueId on. A null result means no source is linked
    /// to that environment.
    /// </summary>
    private async Task<int?> ResolveLogAgentSourceIdAsync(BizTalkEnvironmentRecord environment, CancellationToken ct)
    {
        return await _correlationService.ResolveLogAgentSourceIdAsync(environment.LogAgentValueId, ct);
    }

    // ── Environment resolution ────────────────────────────────────────────

    /// <summary>
    /// Resolves the target environment from an optional disambiguator (for example a log-agent value id).
    /// Returns a disambiguation envelope when no target can be picked.
    /// </summary>
    internal async Task<EnvironmentResolution> ResolveEnvironmentAsync(long? logAgentValueId, CancellationToken ct)
    {
        // Only active environments are candidates, so an inactive or deleted environment cannot be
        // selected even by naming its id.
        List<BizTalkEnvironmentRecord> environments = await _discoveryService.DiscoverActiveEnvironmentsAsync(ct);

        // An explicit id always wins, even when exactly one environment exists and could have been
        // picked automatically.
        if (logAgentValueId.HasValue)
        {
            // Matching is by id alone. If two active records shared an id, the first in discovery
            // order would be used.
            BizTalkEnvironmentRecord? match = environments.FirstOrDefault(e => e.LogAgentValueId == logAgentValueId.Value);
            if (match is null)
            {
                // The failure still lists every active environment so the caller can retry with a
                // valid id. With no active environments, this branch is reached before the
                // empty-list check below and returns an empty candidate list.
                return new EnvironmentResolution(null, new BizTalkDisambiguationResponse(
                    $"No active BizTalk environment found with LogAgentValueId {logAgentValueId.Value}. Use ListBizTalkEnvironments to discover available environments.",
                    environments.Select(e => new BizTalkEnvironmentSummary(e.LogAgentValueId, e.LogAgentName, e.EnvironmentDisplayName)).ToList()));
            }

            return new EnvironmentResolution(match, null);
        }

        // Without an explicit id and with nothing active, there is nothing to choose between, so
        // the candidate list is empty.
        if (environments.Count == 0)
        {
            return new EnvironmentResolution(null, new BizTalkDisambiguationResponse(
                "No active BizTalk environments are configured.",
                []));
        }

        // A single active environment is picked silently. For example, only id 10 active with a
        // null argument resolves to environment 10.
        if (environments.Count == 1)
        {
            return new EnvironmentResolution(environments[0], null);
        }

        // Two or more active environments and no id is ambiguous. For example, ids 10 and 20 with
        // a null argument return this envelope listing both, while 20 resolves to environment 20
        // and 30 gives the not-found message above.
        return new EnvironmentResolution(null, new BizTalkDisambiguationResponse(
            "Multiple active BizTalk environments exist. Specify a logAgentValueId to select one.",
            environments.Select(e => new BizTalkEnvironmentSummary(e.LogAgentValueId, e.LogAgentName, e.EnvironmentDisplayName)).ToList()));
    }

    // ── Artifact tools ───────────────────────────────────────────────────

    public async Task<object> ListBizTalkReceivePortsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default)
    {
        // Every artifact list tool below shares this gate, resolve and normalize flow and differs
        // only in the query it calls.
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        (take, skip) = PagingHelper.Normalize(take, skip);
        _logger.LogDebug("Listing BizTalk receive ports for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // includeReferencedApplications is forwarded as is. Whether referenced applications widen
        // the result is decided by the query service.
        return await _queryService.ListReceivePortsAsync(resolution.Environment!, applicationName, includeReferencedApplications, take, skip, ct);
    }

    public async Task<object> ListBizTalkReceiveLocationsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        (take, skip) = PagingHelper.Normalize(take, skip);
        _logger.LogDebug("Listing BizTalk receive locations for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Receive locations are listed through the same paging and reference flag as receive
        // ports; their result shape is set by the query service.
        return await _queryService.ListReceiveLocationsAsync(resolution.Environment!, applicationName, includeReferencedApplications, take, skip, ct);
    }

    public async Task<object> ListBizTalkSendPortsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        (take, skip) = PagingHelper.Normalize(take, skip);
        _logger.LogDebug("Listing BizTalk send ports for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Send ports follow the same flow; only the query call differs.
        return await _queryService.ListSendPortsAsync(resolution.Environment!, applicationName, includeReferencedApplications, take, skip, ct);
    }

    public async Task<object> ListBizTalkSendPortGroupsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        (take, skip) = PagingHelper.Normalize(take, skip);
        _logger.LogDebug("Listing BizTalk send port groups for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Send port groups follow the same flow; only the query call differs.
        return await _queryService.ListSendPortGroupsAsync(resolution.Environment!, applicationName, includeReferencedApplications, take, skip, ct);
    }

    public async Task<object> ListBizTalkOrchestrationsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        (take, skip) = PagingHelper.Normalize(take, skip);
        _logger.LogDebug("Listing BizTalk orchestrations for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Orchestrations follow the same flow; only the query call differs.
        return await _queryService.ListOrchestrationsAsync(resolution.Environment!, applicationName, includeReferencedApplications, take, skip, ct);
    }

    public async Task<object> ListBizTalkMapsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        (take, skip) = PagingHelper.Normalize(take, skip);
        _logger.LogDebug("Listing BizTalk maps for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Maps follow the same flow; only the query call differs.
        return await _queryService.ListMapsAsync(resolution.Environment!, applicationName, includeReferencedApplications, take, skip, ct);
    }

    public async Task<object> ListBizTalkSchemasAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        (take, skip) = PagingHelper.Normalize(take, skip);
        _logger.LogDebug("Listing BizTalk schemas for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Schemas follow the same flow; only the query call differs.
        return await _queryService.ListSchemasAsync(resolution.Environment!, applicationName, includeReferencedApplications, take, skip, ct);
    }

    public async Task<object> ListBizTalkPipelinesAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        (take, skip) = PagingHelper.Normalize(take, skip);
        _logger.LogDebug("Listing BizTalk pipelines for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Pipelines follow the same flow; only the query call differs.
        return await _queryService.ListPipelinesAsync(resolution.Environment!, applicationName, includeReferencedApplications, take, skip, ct);
    }

    public async Task<object> ListBizTalkAssembliesAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, int take, int skip, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        (take, skip) = PagingHelper.Normalize(take, skip);
        _logger.LogDebug("Listing BizTalk assemblies for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Assemblies follow the same flow; only the query call differs.
        return await _queryService.ListAssembliesAsync(resolution.Environment!, applicationName, includeReferencedApplications, take, skip, ct);
    }

    /// <summary>
    /// artifactType is a free string passed to the query service unchecked. An unrecognized type
    /// simply shows up as a not-found message built from that same string.
    /// </summary>
    public async Task<object> GetBizTalkArtifactDetailsAsync(string applicationName, string artifactType, string artifactName, long? logAgentValueId, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Getting BizTalk artifact detail for '{ArtifactType}' '{ArtifactName}' in '{ApplicationName}' from {Environment}", artifactType, artifactName, applicationName, resolution.Environment!.LogAgentName);

        BizTalkArtifactDetailDto? detail = await _queryService.GetArtifactDetailAsync(resolution.Environment!, applicationName, artifactType, artifactName, ct);
        if (detail is null)
        {
            // The message echoes the caller's type, name and application, so a typo in any of the
            // three produces this same reply.
            return $"No {artifactType} artifact found with name '{artifactName}' in application '{applicationName}'.";
        }

        return detail;
    }

    /// <summary>
    /// Uses the same lookup key and the same not-found wording as the detail tool; only the
    /// returned DTO differs.
    /// </summary>
    public async Task<object> GetBizTalkArtifactStatusAsync(string applicationName, string artifactType, string artifactName, long? logAgentValueId, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Getting BizTalk artifact status for '{ArtifactType}' '{ArtifactName}' in '{ApplicationName}' from {Environment}", artifactType, artifactName, applicationName, resolution.Environment!.LogAgentName);

        BizTalkArtifactStatusDto? status = await _queryService.GetArtifactStatusAsync(resolution.Environment!, applicationName, artifactType, artifactName, ct);
        if (status is null)
        {
            return $"No {artifactType} artifact found with name '{artifactName}' in application '{applicationName}'.";
        }

        return status;
    }

    // ── Explanation tools ──────────────────────────────────────────────────

    public async Task<object> ExplainBizTalkBindingsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Explaining BizTalk bindings for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // A null result means the application itself was not found, hence the application-level
        // message below.
        BizTalkBindingsExplanationDto? result = await _queryService.GetBindingsExplanationAsync(resolution.Environment!, applicationName, includeReferencedApplications, ct);
        if (result is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        return result;
    }

    public async Task<object> ExplainBizTalkApplicationAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, bool includeRuntimeSignals, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        // The source id is looked up only when runtime signals are requested; otherwise the
        // explainer gets null.
        int? logAgentSourceId = null;
        if (includeRuntimeSignals)
        {
            // A null here is not rejected. The explainer receives includeRuntimeSignals true
            // together with a null source id and must cope with both.
            logAgentSourceId = await ResolveLogAgentSourceIdAsync(resolution.Environment!, ct);
        }

        _logger.LogDebug("Explaining BizTalk application '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Both flags are forwarded, so the explainer, not this method, decides how referenced
        // applications and runtime signals shape the explanation.
        BizTalkApplicationExplanationDto? explanation = await _explainerService.ExplainApplicationAsync(
            resolution.Environment!, applicationName, includeReferencedApplications, includeRuntimeSignals, logAgentSourceId, ct);

        if (explanation is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        return explanation;
    }

    public async Task<object> FindPossiblyDeadBizTalkPortsAsync(string applicationName, long? logAgentValueId, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        // Resolved unconditionally, and unlike the correlation tools a missing source does not
        // stop the call; the null is passed on.
        int? logAgentSourceId = await ResolveLogAgentSourceIdAsync(resolution.Environment!, ct);

        _logger.LogDebug("Finding possibly dead ports for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        DeadPortReportDto? result = await _explainerService.FindDeadPortsAsync(
            resolution.Environment!, applicationName, logAgentSourceId, ct);

        // A null report is treated as an unknown application and returned as a message string.
        if (result is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        return result;
    }

    public async Task<object> GetBizTalkApplicationActivitySummaryAsync(string applicationName, long? logAgentValueId, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Getting DTA application activity summary for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // No not-found check is made here. Whatever summary the tracking service builds for an
        // unknown name is returned as is.
        DtaApplicationActivitySummaryDto summary = await _trackingService.GetApplicationActivityAsync(
            resolution.Environment!, applicationName, ct);

        return summary;
    }

    public async Task<object> GetBizTalkMessageTypeUsageAsync(string applicationName, long? logAgentValueId, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Getting DTA message type usage for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Returns the usage list directly; an unknown application can come back as an empty list
        // rather than a message.
        List<DtaMessageTypeUsageDto> usage = await _trackingService.GetMessageTypeUsageAsync(
            resolution.Environment!, applicationName, ct);

        return usage;
    }

    public async Task<object> BuildBizTalkFollowUpLogQueryAsync(string applicationName, string? serviceName, string? messageType, DateTime? fromDate, DateTime? toDate, long? logAgentValueId, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        // The environment is resolved only to gate the call and to log its name; the static query
        // builder below never receives it.
        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Building follow-up log query for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // All filters, including both dates, go into the static builder unchecked. Nullable
        // filters are left for the builder to omit or keep.
        BizTalkFollowUpLogQueryDto query = BizTalkTrackingQueryService.BuildFollowUpQuery(applicationName, serviceName, messageType, fromDate, toDate);
        return query;
    }

    // ── C4 diagram tools ─────────────────────────────────────────────────

    public async Task<object> RecommendBizTalkC4DiagramsAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Recommending C4 diagrams for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Recommendation builds the graph with runtime signals so it can judge whether a Dynamic
        // diagram has evidence.
        BizTalkTopologyGraph? graph = await _topologyBuilder.BuildTopologyAsync(
            resolution.Environment!, applicationName, includeReferencedApplications, includeRuntimeSignals: true, ct);

        if (graph is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        // The recommendation list is returned directly. A missing application is answered before
        // this point as a message string.
        return _c4DiagramService.RecommendDiagrams(graph);
    }

    public async Task<object> GenerateBizTalkC4ContextDiagramAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Generating C4 Context diagram for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Context, Container and Component diagrams build the graph without runtime signals, so
        // DTA data is not requested for them.
        BizTalkTopologyGraph? graph = await _topologyBuilder.BuildTopologyAsync(
            resolution.Environment!, applicationName, includeReferencedApplications, includeRuntimeSignals: false, ct);

        if (graph is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        // The context diagram is produced from the topology graph built just above.
        return _c4DiagramService.GenerateContextDiagram(graph);
    }

    public async Task<object> GenerateBizTalkC4ContainerDiagramAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Generating C4 Container diagram for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        BizTalkTopologyGraph? graph = await _topologyBuilder.BuildTopologyAsync(
            resolution.Environment!, applicationName, includeReferencedApplications, includeRuntimeSignals: false, ct);

        if (graph is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        // The container diagram is produced from the same kind of runtime-free graph as the
        // context diagram.
        return _c4DiagramService.GenerateContainerDiagram(graph);
    }

    public async Task<object> GenerateBizTalkC4ComponentDiagramAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Generating C4 Component diagram for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        BizTalkTopologyGraph? graph = await _topologyBuilder.BuildTopologyAsync(
            resolution.Environment!, applicationName, includeReferencedApplications, includeRuntimeSignals: false, ct);

        if (graph is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        // The component diagram is produced from the same kind of runtime-free graph as the
        // context and container diagrams.
        return _c4DiagramService.GenerateComponentDiagram(graph);
    }

    /// <summary>
    /// mode defaults to HappyPathSummary and is forwarded to the diagram service unchanged.
    /// </summary>
    public async Task<object> GenerateBizTalkC4DynamicDiagramAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, BizTalkDynamicDiagramMode mode = BizTalkDynamicDiagramMode.HappyPathSummary, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Generating C4 Dynamic diagram for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // Runtime signals are required here, because the dynamic diagram is drawn from observed
        // activity.
        BizTalkTopologyGraph? graph = await _topologyBuilder.BuildTopologyAsync(
            resolution.Environment!, applicationName, includeReferencedApplications, includeRuntimeSignals: true, ct);

        if (graph is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        BizTalkC4DiagramResult? result = _c4DiagramService.GenerateDynamicDiagram(graph, mode);
        // A null diagram means the graph had no runtime evidence. An anonymous object is returned
        // that still names the diagram type and application, so the client can tell which request
        // failed.
        if (result is null)
        {
            return new
            {
                Message = $"No runtime evidence exists for application '{applicationName}'. A Dynamic diagram cannot be generated without observed DTA activity (and optional Gallerel correlation where available). Ensure BizTalk tracking is enabled and the DTA database is accessible.",
                DiagramType = "Dynamic",
                ApplicationName = applicationName,
            };
        }

        return result;
    }

    /// <summary>
    /// Builds the graph once with runtime signals and reuses it for recommendations and for every
    /// generated diagram, so each diagram in the bundle describes the same snapshot.
    /// </summary>
    public async Task<object> GenerateBizTalkC4DiagramBundleAsync(string applicationName, long? logAgentValueId, bool includeReferencedApplications, BizTalkDynamicDiagramMode dynamicMode = BizTalkDynamicDiagramMode.HappyPathSummary, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Generating C4 diagram bundle for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        BizTalkTopologyGraph? graph = await _topologyBuilder.BuildTopologyAsync(
            resolution.Environment!, applicationName, includeReferencedApplications, includeRuntimeSignals: true, ct);

        if (graph is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        // Recommendations are computed once and returned in full, whether or not each diagram is
        // actually generated.
        List<BizTalkC4DiagramRecommendation> recommendations = _c4DiagramService.RecommendDiagrams(graph);
        var diagrams = new System.Collections.Generic.List<BizTalkC4DiagramResult>();
        var skipped = new System.Collections.Generic.List<string>();

        // Generate the default diagram types for this graph
        var defaultDiagramTypes = GetDefaultBundleDiagramTypes(graph);
        // Generation follows GetDefaultBundleDiagramTypes, not the recommendations. A diagram that
        // is suitable but not in the default list is neither generated nor listed as skipped.
        foreach (string diagramType in defaultDiagramTypes)
        {
            // The case labels must match the strings produced by GetDefaultBundleDiagramTypes
            // exactly; an unmatched string falls through the switch and is silently ignored.
            switch (diagramType)
            {
                case "Context":
                    diagrams.Add(_c4DiagramService.GenerateContextDiagram(graph));
                    break;
                case "Container":
                    diagrams.Add(_c4DiagramService.GenerateContainerDiagram(graph));
                    break;
                case "Component":
                    diagrams.Add(_c4DiagramService.GenerateComponentDiagram(graph));
                    break;
                case "Dynamic":
                    // The Dynamic type is chosen from the graph's HasDtaActivity flag, yet
                    // generation can still yield nothing, so this case needs its own fallback.
                    BizTalkC4DiagramResult? dynamic = _c4DiagramService.GenerateDynamicDiagram(graph, dynamicMode);
                    if (dynamic is not null)
                    {
                        diagrams.Add(dynamic);
                    }
                    else
                    {
                        // Records the gap as text instead of failing, so the rest of the bundle is
                        // still returned.
                        skipped.Add("Dynamic diagram was recommended but no runtime edges were found.");
                    }
                    break;
            }
        }

        // Unsuitable recommendations add their reasons to the skipped list unless their type was
        // already attempted, compared case-insensitively. This avoids duplicate entries for
        // diagrams handled in the loop above. For example, an unsuitable "dynamic" with Dynamic in
        // the defaults adds nothing here.
        foreach (BizTalkC4DiagramRecommendation recommendation in recommendations.Where(r => !r.IsSuitable && !defaultDiagramTypes.Contains(r.DiagramType, System.StringComparer.OrdinalIgnoreCase)))
        {
            skipped.Add($"{recommendation.DiagramType}: {recommendation.Reason}");
        }

        // The graph scope's narrative is returned alongside the diagrams, so the bundle carries a
        // prose description even when no diagram was produced.
        return new BizTalkC4DiagramBundleResult(
            recommendations,
            diagrams,
            graph.Scope.Narrative,
            skipped);
    }

    /// <summary>
    /// Decides which C4 diagram types the bundle produces by default: Context when the graph has
    /// more than one node; Container and Component when the graph holds nodes other than
    /// applications, DTA services and external endpoints; Dynamic only when DTA activity exists.
    /// </summary>
    private static System.Collections.Generic.List<string> GetDefaultBundleDiagramTypes(BizTalkTopologyGraph graph)
    {
        // The list can come back empty, for example for a single-node graph with no owned
        // artifacts and no DTA activity. The bundle then holds no diagrams.
        var types = new System.Collections.Generic.List<string>();

        // The ternary yields false for the four listed node types and true for any other, so
        // Exists is true once any node falls outside them. For example, nodes of Application and
        // ExternalEndpoint only give false.
        bool hasOwnedArtifacts = graph.Nodes.Exists(node =>
            node.NodeType is "Application" or "ReferencedApplication" or "DtaService" or "ExternalEndpoint" ? false : true);

        // A single node has nothing to relate to, so Context needs at least two nodes. An
        // application plus one external endpoint gives Count 2 and qualifies.
        if (graph.Nodes.Count > 1)
        {
            types.Add("Context");
        }

        // Container and Component are always added or skipped together, based on the same test.
        if (hasOwnedArtifacts)
        {
            types.Add("Container");
            types.Add("Component");
        }

        // Dynamic is only attempted when the graph scope reports DTA activity. The bundle loop
        // still handles the case where generation returns null.
        if (graph.Scope.HasDtaActivity)
        {
            types.Add("Dynamic");
        }

        return types;
    }

    // ── Migration assessment tools ──────────────────────────────────────

    public async Task<object> GetBizTalkApplicationDependenciesAsync(string applicationName, long? logAgentValueId, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Getting application dependencies for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // A null result is reported as an unknown application, the same as the other lookups.
        BizTalkApplicationDependencyDto? result = await _migrationService.GetApplicationDependenciesAsync(resolution.Environment!, applicationName, ct);
        if (result is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        return result;
    }

    public async Task<object> FindBizTalkSharedResourcesAsync(string applicationName, long? logAgentValueId, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        _logger.LogDebug("Finding shared resources for '{ApplicationName}' from {Environment}", applicationName, resolution.Environment!.LogAgentName);

        // The shared resource list is returned directly with no not-found check, so an unknown
        // application can surface as an empty list.
        List<BizTalkSharedResourceDto> resources = await _migrationService.FindSharedResourcesAsync(resolution.Environment!, applicationName, ct);
        return resources;
    }

    public async Task<object> AssessBizTalkMigrationComplexityAsync(string applicationName, string targetPlatform, long? logAgentValueId, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        // The source id may be null; it is passed on, and the migration service decides how to
        // assess without runtime data.
        int? logAgentSourceId = await ResolveLogAgentSourceIdAsync(resolution.Environment!, ct);
        // The platform is normalized before logging and delegation, so the log and the service
        // both see the normalized value and not the caller's raw text.
        string normalizedPlatform = BizTalkMigrationAssessmentService.NormalizePlatform(targetPlatform);
        _logger.LogDebug("Assessing migration complexity for '{ApplicationName}' targeting {TargetPlatform} from {Environment}", applicationName, normalizedPlatform, resolution.Environment!.LogAgentName);

        BizTalkMigrationComplexityAssessmentDto? result = await _migrationService.AssessComplexityAsync(
            resolution.Environment!, applicationName, normalizedPlatform, logAgentSourceId, ct);

        if (result is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        return result;
    }

    public async Task<object> BuildBizTalkMigrationWorklistAsync(string applicationName, string environmentName, string targetPlatform, long? logAgentValueId, CancellationToken ct = default)
    {
        if (await EnsureAvailableAsync(ct) is { } unavailable)
        {
            return unavailable;
        }

        EnvironmentResolution resolution = await ResolveEnvironmentAsync(logAgentValueId, ct);
        if (resolution.Disambiguation is not null)
        {
            return resolution.Disambiguation;
        }

        // As in the complexity assessment, a missing source does not stop the call.
        int? logAgentSourceId = await ResolveLogAgentSourceIdAsync(resolution.Environment!, ct);
        // Uses the same normalization as the complexity assessment, so both tools interpret a
        // target platform string the same way.
        string normalizedPlatform = BizTalkMigrationAssessmentService.NormalizePlatform(targetPlatform);
        _logger.LogDebug("Building migration worklist for '{ApplicationName}' targeting {TargetPlatform} from {Environment}", applicationName, normalizedPlatform, resolution.Environment!.LogAgentName);

        BizTalkMigrationWorklistDto? result = await _migrationService.BuildMigrationWorklistAsync(
            resolution.Environment!, applicationName, normalizedPlatform, logAgentSourceId, ct);

        if (result is null)
        {
            return $"No BizTalk application found with name '{applicationName}'.";
        }

        return result;
    }

    /// <summary>
    /// ResolveEnvironmentAsync sets exactly one of the two members on every return. Callers test
    /// Disambiguation and then dereference Environment with the null-forgiving operator.
    /// </summary>
    internal record EnvironmentResolution(BizTalkEnvironmentRecord? Environment, BizTalkDisambiguationResponse? Disambiguation);
}
