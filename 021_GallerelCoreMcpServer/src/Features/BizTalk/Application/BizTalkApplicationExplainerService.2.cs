/*
 * Builds two read-only reports for one BizTalk application from inventory queries and, when a
 * log-agent source id is supplied, from runtime endpoint signals. ExplainApplicationAsync runs
 * each inventory query in turn and can also fetch referenced application names and enriched
 * endpoints and message types. It then feeds those lists into the static helpers that compute an
 * activity summary, status counts and migration notes. FindDeadPortsAsync loads only the
 * application's own ports and locations, matches each address against endpoints keyed by URI, and
 * asks BizTalkDeadPortClassifier for a verdict and explanation per artifact. Both methods return
 * null when the overview lookup finds no application, before any other query runs.
 */
using Microsoft.Extensions.Logging;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Assembles a unified "explain application" response by calling multiple inventory
/// queries and optionally enriching with Gallerel log-agent runtime signals.
/// </summary>
public sealed class BizTalkApplicationExplainerService : IBizTalkApplicationExplainerService
{
    /// <summary>High limit used for all artifact lists in the explainer.</summary>
    private const int MaxItems = 10_000;

    private readonly IBizTalkManagementQueryService _queryService;
    private readonly IBizTalkGallerelCorrelationService _correlationService;
    private readonly ILogger<BizTalkApplicationExplainerService> _logger;

    public BizTalkApplicationExplainerService(
        IBizTalkManagementQueryService queryService,
        IBizTalkGallerelCorrelationService correlationService,
        ILogger<BizTalkApplicationExplainerService> logger)
    {
        _queryService = queryService;
        _correlationService = correlationService;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<BizTalkApplicationExplanationDto?> ExplainApplicationAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        bool includeRuntimeSignals,
        int? logAgentSourceId,
        CancellationToken ct = default)
    {
        // --- inventory queries ---
        var overview = await _queryService.GetApplicationOverviewAsync(environment, applicationName, ct);
        // A null overview ends the call before any list query, so an unknown application costs one
        // query and the caller gets null instead of an empty explanation.
        if (overview is null)
        {
            return null;
        }

        _logger.LogDebug(
            "Assembling explainer for '{ApplicationName}' (includeRefs={IncludeRefs}, signals={Signals})",
            applicationName, includeReferencedApplications, includeRuntimeSignals);

        // Every list query gets MaxItems and 0 and the same includeReferencedApplications flag;
        // the queries are awaited one after another, not in parallel.
        var assemblies = await _queryService.ListAssembliesAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var orchestrations = await _queryService.ListOrchestrationsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var bindings = await _queryService.GetBindingsExplanationAsync(environment, applicationName, includeReferencedApplications, ct);
        var receivePorts = await _queryService.ListReceivePortsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var receiveLocations = await _queryService.ListReceiveLocationsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var sendPorts = await _queryService.ListSendPortsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var sendPortGroups = await _queryService.ListSendPortGroupsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var maps = await _queryService.ListMapsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var schemas = await _queryService.ListSchemasAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        var pipelines = await _queryService.ListPipelinesAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);

        // --- referenced application names (conditionally) ---
        List<string>? referencedAppNames = null;
        // Names are fetched only when the caller asked for references and the overview reports at
        // least one; otherwise ReferencedApplicationNames stays null rather than an empty list.
        if (includeReferencedApplications && overview.ReferencedApplicationCount > 0)
        {
            referencedAppNames = await _queryService.GetReferencedApplicationNamesAsync(environment, applicationName, ct);
        }

        // --- Gallerel runtime enrichment (conditionally) ---
        List<EnrichedEndPointDto>? endPoints = null;
        List<EnrichedMessageTypeDto>? messageTypes = null;
        LogPointActivitySummaryDto? activitySummary = null;

        // Runtime enrichment needs both the flag and a source id. With either missing, endPoints,
        // messageTypes and the activity summary stay null, so the status summary reports zero
        // tracked and not-tracked endpoints and the possibly-dead note is left out of the
        // migration notes.
        if (includeRuntimeSignals && logAgentSourceId.HasValue)
        {
            endPoints = await _correlationService.GetEnrichedEndPointsAsync(logAgentSourceId.Value, ct);
            messageTypes = await _correlationService.GetEnrichedMessageTypesAsync(logAgentSourceId.Value, ct);
            // The activity summary is derived from the endpoint list alone, so it must come after
            // the endpoints are loaded.
            activitySummary = ComputeActivitySummary(endPoints);
        }

        // --- artifact status summary ---
        var artifactStatusSummary = ComputeStatusSummary(
            receiveLocations, sendPorts, sendPortGroups, orchestrations, endPoints);

        // --- migration notes ---
        var migrationNotes = GenerateMigrationNotes(
            overview, orchestrations, sendPorts, receiveLocations, assemblies, endPoints);

        return new BizTalkApplicationExplanationDto(
            ApplicationName: applicationName,
            Description: overview.Description,
            IsSystem: overview.IsSystem,
            IsDefault: overview.IsDefault,
            DateModified: overview.DateModified,
            ReferencedApplicationCount: overview.ReferencedApplicationCount,
            ReferencedApplicationNames: referencedAppNames,
            Assemblies: assemblies,
            Orchestrations: orchestrations,
            Bindings: bindings,
            ReceivePorts: receivePorts,
            ReceiveLocations: receiveLocations,
            SendPorts: sendPorts,
            SendPortGroups: sendPortGroups,
            Maps: maps,
            Schemas: schemas,
            Pipelines: pipelines,
            EndPoints: endPoints,
            MessageTypes: messageTypes,
            StatusSummary: artifactStatusSummary,
            ActivitySummary: activitySummary,
            MigrationNotes: migrationNotes);
    }

    /// <inheritdoc />
    public async Task<DeadPortReportDto?> FindDeadPortsAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        int? logAgentSourceId,
        CancellationToken ct = default)
    {
        var overview = await _queryService.GetApplicationOverviewAsync(environment, applicationName, ct);
        if (overview is null)
        {
            return null;
        }

        _logger.LogDebug("Finding dead ports for '{ApplicationName}'", applicationName);

        // Dead-port analysis passes false for referenced applications, so only artifacts of the
        // named application itself are classified.
        var receiveLocations = await _queryService.ListReceiveLocationsAsync(environment, applicationName, false, MaxItems, 0, ct);
        var receivePorts = await _queryService.ListReceivePortsAsync(environment, applicationName, false, MaxItems, 0, ct);
        var sendPorts = await _queryService.ListSendPortsAsync(environment, applicationName, false, MaxItems, 0, ct);
        var sendPortGroups = await _queryService.ListSendPortGroupsAsync(environment, applicationName, false, MaxItems, 0, ct);

        // Build endpoint lookup when Gallerel signals are available
        var endPointMap = new Dictionary<string, EnrichedEndPointDto>();
        // Without a source id the map stays empty, so every lookup below misses and each artifact
        // is classified from its enabled state alone.
        if (logAgentSourceId.HasValue)
        {
            var endPoints = await _correlationService.GetEnrichedEndPointsAsync(logAgentSourceId.Value, ct);
            // Endpoints are grouped by URI ignoring case and the first of each group is kept, so
            // duplicate URIs cannot make ToDictionary throw; two endpoints whose URIs differ only
            // in letter case collapse to whichever came first.
            endPointMap = endPoints
                .GroupBy(e => e.URI, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        }

        // One timestamp is taken up front so every artifact is classified against the same
        // instant.
        var now = DateTime.UtcNow;
        var results = new List<DeadPortResultDto>();

        // Receive locations
        foreach (var rl in receiveLocations)
        {
            // A miss leaves ep null, and the null-conditional reads then pass null flags and a
            // null rollup to the classifier.
            endPointMap.TryGetValue(rl.Address, out var ep);
            var result = BizTalkDeadPortClassifier.Classify(rl.IsEnabled, ep?.BizTalkTrackingFlags, ep?.LogPointsRollup, now);
            results.Add(new DeadPortResultDto("ReceiveLocation", rl.Name, rl.ApplicationName, result, BizTalkDeadPortClassifier.GetExplanation(result)));
        }

        // Receive ports — disabled only if all of their locations are disabled
        foreach (var rp in receivePorts)
        {
            // Locations are tied to a port by exact, case-sensitive name match.
            var locations = receiveLocations.Where(rl => rl.ReceivePortName == rp.Name).ToList();
            // A port counts as disabled only when it has locations and none of them is enabled; a
            // port with no locations is treated as enabled. For example, locations [disabled,
            // enabled] give allDisabled false and isEnabled true.
            var allDisabled = locations.Count > 0 && locations.All(rl => !rl.IsEnabled);

            var isEnabled = locations.Count == 0 || !allDisabled;

            // Aggregate runtime signals from locations
            int? bestFlags = null;
            LogPointRollupDto? aggregatedRollup = null;

            foreach (var rl in locations)
            {
                if (endPointMap.TryGetValue(rl.Address, out var ep))
                {
                    // Only flags above zero replace the running value, so the largest positive
                    // flag wins. A port whose matched endpoints all have flags 0 keeps bestFlags
                    // null, the same as having no match at all.
                    if (ep.BizTalkTrackingFlags > (bestFlags ?? 0))
                    {
                        bestFlags = ep.BizTalkTrackingFlags;
                    }

                    if (ep.LogPointsRollup != null)
                    {
                        // Rollups merge by summing counts and keeping the earliest FirstSeen and
                        // the latest LastSeen; the first matched rollup is used as-is. For
                        // example, (3, t5, t9) merged with (2, t1, t7) gives (5, t1, t9).
                        aggregatedRollup = aggregatedRollup is null
                            ? ep.LogPointsRollup
                            : new LogPointRollupDto(
                                aggregatedRollup.Count + ep.LogPointsRollup.Count,
                                MinNullable(aggregatedRollup.FirstSeen, ep.LogPointsRollup.FirstSeen),
                                MaxNullable(aggregatedRollup.LastSeen, ep.LogPointsRollup.LastSeen));
                    }
                }
            }

            // The port is classified once, from its derived enabled state and the signals merged
            // across its matched locations.
            var result = BizTalkDeadPortClassifier.Classify(isEnabled, bestFlags, aggregatedRollup, now);
            results.Add(new DeadPortResultDto("ReceivePort", rp.Name, rp.ApplicationName, result, BizTalkDeadPortClassifier.GetExplanation(result)));
        }

        // Send ports
        foreach (var sp in sendPorts)
        {
            // A send port is enabled only when its status is exactly "Started" under ordinal,
            // case-sensitive comparison; any other status, including null, counts as disabled.
            var isEnabled = sp.Status == "Started";
            var address = sp.PrimaryTransportAddress;
            EnrichedEndPointDto? ep = null;
            // Dictionary.TryGetValue throws on a null key, so a send port without a primary
            // address skips the lookup and is classified with no runtime signals.
            if (address is not null)
            {
                endPointMap.TryGetValue(address, out ep);
            }

            var result = BizTalkDeadPortClassifier.Classify(isEnabled, ep?.BizTalkTrackingFlags, ep?.LogPointsRollup, now);
            results.Add(new DeadPortResultDto("SendPort", sp.Name, sp.ApplicationName, result, BizTalkDeadPortClassifier.GetExplanation(result)));
        }

        // Send port groups (no URI signals, configuration-only)
        foreach (var spg in sendPortGroups)
        {
            // Groups have no address to match, so they are classified with null flags and a null
            // rollup, on status alone.
            var isEnabled = spg.Status == "Started";
            var result = BizTalkDeadPortClassifier.Classify(isEnabled, null, null, now);
            results.Add(new DeadPortResultDto("SendPortGroup", spg.Name, spg.ApplicationName, result, BizTalkDeadPortClassifier.GetExplanation(result)));
        }

        // The total counts the inputs of each kind. It equals results.Count because each loop adds
        // exactly one result per item.
        var totalAnalyzed = receiveLocations.Count + receivePorts.Count + sendPorts.Count + sendPortGroups.Count;

        return new DeadPortReportDto(applicationName, results, totalAnalyzed);
    }

    // ---------------- helpers ----------------

    /// <summary>Aggregates per-endpoint runtime signals into an application-level activity summary.</summary>
    public static LogPointActivitySummaryDto? ComputeActivitySummary(List<EnrichedEndPointDto> endPoints)
    {
        // Returns null for a null or empty list, which keeps "no endpoints" apart from endpoints
        // that all lack activity.
        if (endPoints is null || endPoints.Count == 0)
        {
            return null;
        }

        long totalEvents = 0;
        DateTime? earliest = null;
        DateTime? latest = null;
        int withActivity = 0;
        int without = 0;

        foreach (var ep in endPoints)
        {
            // An endpoint counts as active only when its rollup exists and its Count is above
            // zero; a null rollup or a zero count goes to the without tally. For example, counts 5
            // and 0 plus a null rollup give totalEvents 5, withActivity 1 and without 2.
            if (ep.LogPointsRollup is not null && ep.LogPointsRollup.Count > 0)
            {
                withActivity++;
                totalEvents += ep.LogPointsRollup.Count;
                // A null FirstSeen or LastSeen is skipped by the helpers rather than resetting the
                // range.
                earliest = MinNullable(earliest, ep.LogPointsRollup.FirstSeen);
                latest = MaxNullable(latest, ep.LogPointsRollup.LastSeen);
            }
            else
            {
                without++;
            }
        }

        return new LogPointActivitySummaryDto(totalEvents, earliest, latest, withActivity, without);
    }

    /// <summary>Computes aggregate counts of configured/enabled artifacts and runtime-traced endpoints.</summary>
    public static ArtifactStatusSummaryDto ComputeStatusSummary(
        List<BizTalkReceiveLocationDto> receiveLocations,
        List<BizTalkSendPortDto> sendPorts,
        List<BizTalkSendPortGroupDto> sendPortGroups,
        List<BizTalkOrchestrationDto> orchestrations,
        List<EnrichedEndPointDto>? endPoints)
    {
        // Orchestrations are counted here but receive ports are not, so this total differs from
        // the dead-port report's total for the same application.
        var totalArtifacts = receiveLocations.Count + sendPorts.Count + sendPortGroups.Count + orchestrations.Count;

        var configuredEnabled = receiveLocations.Count(rl => rl.IsEnabled)
                               + sendPorts.Count(sp => sp.Status == "Started")
                               + sendPortGroups.Count(spg => spg.Status == "Started")
                               + orchestrations.Count(o => o.Status == "Started");

        // Disabled is the remainder, so any status other than exactly "Started" counts as
        // disabled. For example, 4 locations with 3 enabled plus 2 send ports with one "Started"
        // give total 6, enabled 4 and disabled 2.
        var configuredDisabled = totalArtifacts - configuredEnabled;

        // Tracked and notTracked split on flags greater than zero and equal to zero, so a negative
        // flag value falls in neither count; a null endpoint list gives zero for both.
        var tracked = endPoints is not null
            ? endPoints.Count(ep => ep.BizTalkTrackingFlags > 0)
            : 0;

        var notTracked = endPoints is not null
            ? endPoints.Count(ep => ep.BizTalkTrackingFlags == 0)
            : 0;

        return new ArtifactStatusSummaryDto(totalArtifacts, configuredEnabled, configuredDisabled, tracked, notTracked);
    }

    /// <summary>Generates deterministic migration notes based on inventory and runtime data.</summary>
    public static List<string> GenerateMigrationNotes(
        BizTalkApplicationOverviewDto overview,
        List<BizTalkOrchestrationDto> orchestrations,
        List<BizTalkSendPortDto> sendPorts,
        List<BizTalkReceiveLocationDto> receiveLocations,
        List<BizTalkAssemblyDto> assemblies,
        List<EnrichedEndPointDto>? endPoints)
    {
        // Notes are appended in a fixed order and each only when its condition holds, so identical
        // inputs always produce the same list, which may be empty.
        var notes = new List<string>();

        // Unenlisted/enlisted orchestrations
        var unenrolledOrch = orchestrations.Count(o => o.Status != "Started");
        if (unenrolledOrch > 0)
        {
            notes.Add($"{unenrolledOrch} orchestration(s) are not started (unenlisted or enlisted-only) and may need attention during migration.");
        }

        // Dynamic send ports
        var dynamicSendPorts = sendPorts.Count(sp => sp.IsDynamic);
        if (dynamicSendPorts > 0)
        {
            notes.Add($"{dynamicSendPorts} dynamic send port(s) require runtime configuration in the target platform.");
        }

        // Disabled receive locations
        var disabledReceiveLocations = receiveLocations.Count(rl => !rl.IsEnabled);
        if (disabledReceiveLocations > 0)
        {
            notes.Add($"{disabledReceiveLocations} receive location(s) are disabled and may be candidates for removal.");
        }

        // File/FTP transports
        var fileFtpReceiveLocations = receiveLocations.Count(rl =>
            rl.TransportType is not null &&
            (rl.TransportType.Contains("FILE", StringComparison.OrdinalIgnoreCase) ||
             rl.TransportType.Contains("FTP", StringComparison.OrdinalIgnoreCase) ||
             rl.TransportType.Contains("SFTP", StringComparison.OrdinalIgnoreCase)));
        if (fileFtpReceiveLocations > 0)
        {
            notes.Add($"{fileFtpReceiveLocations} receive location(s) use file/FTP transport — infrastructure mapping required for migration.");
        }

        // Referenced applications
        if (overview.ReferencedApplicationCount > 0)
        {
            notes.Add($"Application references {overview.ReferencedApplicationCount} other application(s); these dependencies need migration planning.");
        }

        // Assembly count
        if (assemblies.Count > 10)
        {
            // The threshold is strictly more than 10, so exactly 10 assemblies adds no note.
            notes.Add($"Application has {assemblies.Count} assemblies — complex dependency graph may complicate migration.");
        }

        // Possibly dead endpoints
        if (endPoints is not null)
        {
            // PossiblyDead is read from each endpoint as supplied; a null endpoint list skips this
            // note entirely.
            var notTracked = endPoints.Count(ep => ep.PossiblyDead);
            if (notTracked > 0)
            {
                notes.Add($"{notTracked} endpoint(s) are flagged as possibly dead and may not need migration.");
            }
        }

        // System application warning
        if (overview.IsSystem)
        {
            // This note is added last, after all count-based notes.
            notes.Add("This is a BizTalk system application. System applications typically should not be migrated directly.");
        }

        return notes;
    }

    // ---- nullable DateTime min/max helpers ----

    public static DateTime? MinNullable(DateTime? a, DateTime? b) =>
        a is null ? b : b is null ? a : a.Value <= b.Value ? a : b;

    /// <summary>
    /// Both helpers treat null as absent and return the other value, giving null only when both are
    /// null; ties return a. For example, MaxNullable(null, t3) is t3 and MinNullable(t2, t5) is t2.
    /// </summary>
    internal static DateTime? MaxNullable(DateTime? a, DateTime? b) =>
        a is null ? b : b is null ? a : a.Value >= b.Value ? a : b;
}
