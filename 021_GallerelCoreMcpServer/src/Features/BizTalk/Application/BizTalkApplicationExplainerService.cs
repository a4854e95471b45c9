/*
 * Builds read-only reports about one deployed application from two services. The management query
 * service supplies inventory such as assemblies, ports, locations, maps and schemas, and the
 * correlation service supplies runtime endpoint evidence for a log agent source id.
 * ExplainApplicationAsync gathers everything and derives a status summary, an optional activity
 * summary and migration notes. FindDeadPortsAsync matches port addresses against endpoint URIs and
 * asks BizTalkDeadPortClassifier for a label per artifact. Both return null when the overview
 * lookup returns null, and the static helpers keep no state between calls.
 */
namespace Gallerel.Core.McpServer.Features.BizTalk.Application;


/// <summary>
/// Assembles comprehensive application explanation, dead-port reports, and migration notes
/// by composing management query and Gallerel correlation services.
/// </summary>
public sealed class BizTalkApplicationExplainerService(
    IBizTalkManagementQueryService queryService,
    IBizTalkGallerelCorrelationService correlationService,
    ILogger<BizTalkApplicationExplainerService> logger) : IBizTalkApplicationExplainerService
{
    /// <summary>
    /// Page size passed to every list call together with offset 0, so each list holds at most the
    /// first 10,000 items and anything beyond that is never seen by the summaries, notes or
    /// dead-port checks.
    /// </summary>
    private const int MaxItems = 10_000;

    /// <inheritdoc />
    public async Task<BizTalkApplicationExplanationDto?> ExplainApplicationAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        bool includeReferencedApplications,
        bool includeRuntimeSignals,
        int? logAgentSourceId,
        CancellationToken ct = default)
    {
        // A null overview ends the method with null before any other query runs.
        BizTalkApplicationOverviewDto? overview = await queryService.GetApplicationOverviewAsync(environment, applicationName, ct);
        if (overview is null)
            return null;

        logger.LogDebug("Assembling explainer for '{ApplicationName}' (includeRefs={IncludeRefs}, signals={Signals})",
            applicationName, includeReferencedApplications, includeRuntimeSignals);

        // The ten inventory queries run one after another, each awaited before the next starts;
        // includeReferencedApplications is passed through to each one.
        List<BizTalkAssemblyDto> assemblies = await queryService.ListAssembliesAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        List<BizTalkOrchestrationDto> orchestrations = await queryService.ListOrchestrationsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        BizTalkBindingsExplanationDto bindings = await queryService.GetBindingsExplanationAsync(environment, applicationName, includeReferencedApplications, ct);
        List<BizTalkReceivePortDto> receivePorts = await queryService.ListReceivePortsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        List<BizTalkReceiveLocationDto> receiveLocations = await queryService.ListReceiveLocationsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        List<BizTalkSendPortDto> sendPorts = await queryService.ListSendPortsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        List<BizTalkSendPortGroupDto> sendPortGroups = await queryService.ListSendPortGroupsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        List<BizTalkMapDto> maps = await queryService.ListMapsAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        List<BizTalkSchemaDto> schemas = await queryService.ListSchemasAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);
        List<BizTalkPipelineDto> pipelines = await queryService.ListPipelinesAsync(environment, applicationName, includeReferencedApplications, MaxItems, 0, ct);

        List<string>? referencedAppNames = null;
        // Referenced names are fetched only when requested and the overview reports at least one
        // reference; otherwise the field stays null rather than becoming an empty list.
        if (includeReferencedApplications && overview.ReferencedApplicationCount > 0)
        {
            referencedAppNames = await queryService.GetReferencedApplicationNamesAsync(environment, applicationName, ct);
        }

        List<EnrichedEndPointDto>? endPoints = null;
        List<EnrichedMessageTypeDto>? messageTypes = null;
        LogPointActivitySummaryDto? activitySummary = null;

        // Runtime evidence needs both the flag and a source id; if either is missing, endpoints,
        // message types and the activity summary all stay null, which makes the status summary's
        // tracking counts zero and skips the dead-endpoint migration note.
        if (includeRuntimeSignals && logAgentSourceId.HasValue)
        {
            endPoints = await correlationService.GetEnrichedEndPointsAsync(logAgentSourceId.Value, ct);
            messageTypes = await correlationService.GetEnrichedMessageTypesAsync(logAgentSourceId.Value, ct);
            activitySummary = ComputeActivitySummary(endPoints);
        }

        // The status summary and the notes are computed from the same lists returned above, so
        // their counts include whatever artifacts the list calls returned for referenced
        // applications.
        ArtifactStatusSummaryDto statusSummary = ComputeStatusSummary(receiveLocations, sendPorts, sendPortGroups, orchestrations, endPoints);
        List<string> migrationNotes = GenerateMigrationNotes(overview, orchestrations, sendPorts, receiveLocations, assemblies, endPoints);

        return new BizTalkApplicationExplanationDto(
            Name: applicationName,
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
            EnrichedEndPoints: endPoints,
            EnrichedMessageTypes: messageTypes,
            StatusSummary: statusSummary,
            LogPointActivity: activitySummary,
            MigrationNotes: migrationNotes);
    }

    /// <inheritdoc />
    public async Task<DeadPortReportDto?> FindDeadPortsAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        int? logAgentSourceId,
        CancellationToken ct = default)
    {
        // As in ExplainApplicationAsync, a null overview returns null before any port query runs.
        BizTalkApplicationOverviewDto? overview = await queryService.GetApplicationOverviewAsync(environment, applicationName, ct);
        if (overview is null)
            return null;

        logger.LogDebug("Finding dead ports for '{ApplicationName}'", applicationName);

        // Dead-port analysis always passes false for referenced applications, so only the
        // artifacts returned for this application alone are classified.
        List<BizTalkReceiveLocationDto> receiveLocations = await queryService.ListReceiveLocationsAsync(environment, applicationName, false, MaxItems, 0, ct);
        List<BizTalkReceivePortDto> receivePorts = await queryService.ListReceivePortsAsync(environment, applicationName, false, MaxItems, 0, ct);
        List<BizTalkSendPortDto> sendPorts = await queryService.ListSendPortsAsync(environment, applicationName, false, MaxItems, 0, ct);
        List<BizTalkSendPortGroupDto> sendPortGroups = await queryService.ListSendPortGroupsAsync(environment, applicationName, false, MaxItems, 0, ct);

        // The lookup starts empty, so without a source id every lookup misses and each artifact is
        // classified with null evidence.
        Dictionary<string, EnrichedEndPointDto> endPointLookup = new(StringComparer.OrdinalIgnoreCase);
        if (logAgentSourceId.HasValue)
        {
            List<EnrichedEndPointDto> endPoints = await correlationService.GetEnrichedEndPointsAsync(logAgentSourceId.Value, ct);
            // Endpoints whose URIs differ only by case would collide in a case-insensitive
            // dictionary; grouping keeps the first endpoint per URI so ToDictionary does not throw
            // on a duplicate key.
            endPointLookup = endPoints
                .GroupBy(e => e.URI, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        }

        // One timestamp is taken for the whole run, so every classification is measured against
        // the same instant.
        DateTime utcNow = DateTime.UtcNow;
        List<DeadPortResultDto> results = [];

        foreach (BizTalkReceiveLocationDto rl in receiveLocations)
        {
            // A receive location counts as runtime-active exactly when it is enabled; its evidence
            // is the endpoint whose URI equals its address, ignoring case.
            bool runtimeActive = rl.IsEnabled;
            endPointLookup.TryGetValue(rl.Address, out EnrichedEndPointDto? evidence);
            int? trackingFlags = evidence?.BizTalkTrackingFlags;
            LogPointRollupDto? rollup = evidence?.LogPointsRollup;
            string classification = BizTalkDeadPortClassifier.Classify(runtimeActive, trackingFlags, rollup, utcNow);
            results.Add(new DeadPortResultDto("ReceiveLocation", rl.Name, rl.ApplicationName, classification, BizTalkDeadPortClassifier.GetExplanation(classification)));
        }

        foreach (BizTalkReceivePortDto rp in receivePorts)
        {
            // Child locations are matched to the port by exact, case-sensitive name comparison,
            // unlike the case-insensitive address lookups.
            List<BizTalkReceiveLocationDto> childLocs = receiveLocations.Where(rl => rl.ReceivePortName == rp.Name).ToList();
            // A port with no child locations is treated as active; otherwise at least one child
            // must be enabled. For example, a port with two disabled locations is inactive, while
            // a port with no locations is active.
            bool portActive = childLocs.Count == 0 || childLocs.Any(rl => rl.IsEnabled);

            // Aggregate child evidence
            int? maxFlags = null;
            LogPointRollupDto? combinedRollup = null;
            foreach (BizTalkReceiveLocationDto rl in childLocs)
            {
                if (endPointLookup.TryGetValue(rl.Address, out EnrichedEndPointDto? evidence))
                {
                    // Only positive flags are kept, and the largest one wins; a child whose flags
                    // are 0 leaves maxFlags null, so a port whose matched children all have 0 is
                    // classified with null flags rather than 0.
                    if (evidence.BizTalkTrackingFlags > (maxFlags ?? 0))
                        maxFlags = evidence.BizTalkTrackingFlags;
                    // Rollups are merged by summing counts and widening the seen window with the
                    // nullable helpers; for example, counts 3 and 5 with first-seen days 2 and 1
                    // and last-seen days 4 and 6 give count 8, first day 1 and last day 6.
                    if (evidence.LogPointsRollup is not null)
                        combinedRollup = combinedRollup is null ? evidence.LogPointsRollup : new LogPointRollupDto(combinedRollup.Count + evidence.LogPointsRollup.Count, MinNullable(combinedRollup.FirstSeen, evidence.LogPointsRollup.FirstSeen), MaxNullable(combinedRollup.LastSeen, evidence.LogPointsRollup.LastSeen));
                }
            }

            string classification = BizTalkDeadPortClassifier.Classify(portActive, maxFlags, combinedRollup, utcNow);
            results.Add(new DeadPortResultDto("ReceivePort", rp.Name, rp.ApplicationName, classification, BizTalkDeadPortClassifier.GetExplanation(classification)));
        }

        foreach (BizTalkSendPortDto sp in sendPorts)
        {
            // A send port counts as active only when Status is exactly "Started", with case
            // mattering; a null primary address skips the lookup and leaves evidence null.
            bool runtimeActive = sp.Status == "Started";
            string? address = sp.PrimaryTransportAddress;
            EnrichedEndPointDto? evidence = null;
            if (address is not null)
                endPointLookup.TryGetValue(address, out evidence);

            int? trackingFlags = evidence?.BizTalkTrackingFlags;
            LogPointRollupDto? rollup = evidence?.LogPointsRollup;
            string classification = BizTalkDeadPortClassifier.Classify(runtimeActive, trackingFlags, rollup, utcNow);
            results.Add(new DeadPortResultDto("SendPort", sp.Name, sp.ApplicationName, classification, BizTalkDeadPortClassifier.GetExplanation(classification)));
        }

        foreach (BizTalkSendPortGroupDto spg in sendPortGroups)
        {
            // Groups use the same exact "Started" test as send ports.
            bool runtimeActive = spg.Status == "Started";
            // Send port groups don't have a single address; evidence absent
            string classification = BizTalkDeadPortClassifier.Classify(runtimeActive, null, null, utcNow);
            results.Add(new DeadPortResultDto("SendPortGroup", spg.Name, spg.ApplicationName, classification, BizTalkDeadPortClassifier.GetExplanation(classification)));
        }

        // The total counts every analyzed artifact, so it equals the number of results added
        // above.
        int totalAnalyzed = receiveLocations.Count + receivePorts.Count + sendPorts.Count + sendPortGroups.Count;
        return new DeadPortReportDto(applicationName, results, totalAnalyzed);
    }

    /// <summary>
    /// Computes log point activity summary from enriched endpoints.
    /// </summary>
    public static LogPointActivitySummaryDto? ComputeActivitySummary(List<EnrichedEndPointDto> endPoints)
    {
        // Null or empty input gives null rather than a zero-filled summary.
        if (endPoints is null || endPoints.Count == 0)
            return null;

        long totalCount = 0;
        DateTime? earliest = null;
        DateTime? latest = null;
        int withActivity = 0;
        int withRuntimeEndpoints = 0;

        foreach (EnrichedEndPointDto ep in endPoints)
        {
            // An endpoint counts as active only when its rollup exists and has a positive count;
            // every other endpoint, including one with a zero-count rollup, goes to the second
            // counter, so the two counters always add up to endPoints.Count.
            if (ep.LogPointsRollup is not null && ep.LogPointsRollup.Count > 0)
            {
                withActivity++;
                totalCount += ep.LogPointsRollup.Count;
                // MinNullable and MaxNullable skip nulls, so the window spans the non-null seen
                // values of active endpoints only and stays null if none has one.
                earliest = MinNullable(earliest, ep.LogPointsRollup.FirstSeen);
                latest = MaxNullable(latest, ep.LogPointsRollup.LastSeen);
            }
            else
            {
                withRuntimeEndpoints++;
            }
        }

        return new LogPointActivitySummaryDto(totalCount, earliest, latest, withActivity, withRuntimeEndpoints);
    }

    /// <summary>
    /// Computes artifact status summary.
    /// </summary>
    public static ArtifactStatusSummaryDto ComputeStatusSummary(
        List<BizTalkReceiveLocationDto> receiveLocations,
        List<BizTalkSendPortDto> sendPorts,
        List<BizTalkSendPortGroupDto> sendPortGroups,
        List<BizTalkOrchestrationDto> orchestrations,
        List<EnrichedEndPointDto>? endPoints)
    {
        // Receive ports are not counted; the total covers receive locations, send ports, send port
        // groups and orchestrations.
        int totalArtifacts = receiveLocations.Count + sendPorts.Count + sendPortGroups.Count + orchestrations.Count;

        // Only enabled locations and exact "Started" statuses count as active; every other status,
        // including null, lands in the not-active figure, which is obtained by subtraction.
        int runtimeActive =
            receiveLocations.Count(rl => rl.IsEnabled) +
            sendPorts.Count(sp => sp.Status == "Started") +
            sendPortGroups.Count(spg => spg.Status == "Started") +
            orchestrations.Count(o => o.Status == "Started");

        int runtimeNotActive = totalArtifacts - runtimeActive;

        // Tracking counts come from endpoints, not from the artifacts above, so they need not add
        // up to the total; endpoints with negative flags fall in neither count, and a null list
        // gives zero for both.
        int withTrackingEvidence = endPoints?.Count(ep => ep.BizTalkTrackingFlags > 0) ?? 0;
        int withoutTrackingEvidence = endPoints?.Count(ep => ep.BizTalkTrackingFlags == 0) ?? 0;

        return new ArtifactStatusSummaryDto(
            TotalArtifacts: totalArtifacts,
            RuntimeActive: runtimeActive,
            RuntimeNotActive: runtimeNotActive,
            WithBizTalkTrackingEvidence: withTrackingEvidence,
            WithoutBizTalkTrackingEvidence: withoutTrackingEvidence);
    }

    /// <summary>
    /// Generates explainable migration notes from inventory and evidence.
    /// </summary>
    public static List<string> GenerateMigrationNotes(
        BizTalkApplicationOverviewDto overview,
        List<BizTalkOrchestrationDto> orchestrations,
        List<BizTalkSendPortDto> sendPorts,
        List<BizTalkReceiveLocationDto> receiveLocations,
        List<BizTalkAssemblyDto> assemblies,
        List<EnrichedEndPointDto>? endPoints)
    {
        List<string> notes = [];

        // Each note is added only when its count is positive, so an application with nothing to
        // flag gets an empty list; any status other than exact "Started" counts as not started
        // here.
        int unstartedOrchs = orchestrations.Count(o => o.Status != "Started");
        if (unstartedOrchs > 0)
            notes.Add($"{unstartedOrchs} orchestration(s) are not started (unenlisted or enlisted-only) and may need attention during migration.");

        int dynamicSendPorts = sendPorts.Count(sp => sp.IsDynamic);
        if (dynamicSendPorts > 0)
            notes.Add($"{dynamicSendPorts} dynamic send port(s) require runtime configuration in the target platform.");

        int disabledRLs = receiveLocations.Count(rl => !rl.IsEnabled);
        if (disabledRLs > 0)
            notes.Add($"{disabledRLs} receive location(s) are disabled and may be candidates for removal.");

        // Transport matching is a case-insensitive substring test, so a location counts once even
        // if its type contains both "FTP" and "SFTP"; locations with a null type are skipped.
        int fileOrFtpReceivers = receiveLocations.Count(rl =>
            rl.TransportType is not null &&
            (rl.TransportType.Contains("FILE", StringComparison.OrdinalIgnoreCase) ||
             rl.TransportType.Contains("FTP", StringComparison.OrdinalIgnoreCase) ||
             rl.TransportType.Contains("SFTP", StringComparison.OrdinalIgnoreCase)));
        if (fileOrFtpReceivers > 0)
            notes.Add($"{fileOrFtpReceivers} receive location(s) use file/FTP transport — infrastructure mapping required for migration.");

        if (overview.ReferencedApplicationCount > 0)
            notes.Add($"Application references {overview.ReferencedApplicationCount} other application(s); these dependencies need migration planning.");

        // The assembly note appears only above ten assemblies; exactly ten does not trigger it.
        if (assemblies.Count > 10)
            notes.Add($"Application has {assemblies.Count} assemblies — complex dependency graph may complicate migration.");

        // This note reads each endpoint's PossiblyDead value as given and does not use the
        // classifier that FindDeadPortsAsync relies on.
        if (endPoints is not null)
        {
            int deadEndpoints = endPoints.Count(ep => ep.PossiblyDead);
            if (deadEndpoints > 0)
                notes.Add($"{deadEndpoints} endpoint(s) are flagged as possibly dead and may not need migration.");
        }

        // When present, the system-application note is always the last entry.
        if (overview.IsSystem)
            notes.Add("This is a BizTalk system application. System applications typically should not be migrated directly.");

        return notes;
    }

    /// <summary>
    /// A null argument means no value: the other argument is returned, and two nulls give null. For
    /// example, MinNullable(null, t) is t, and with equal values the first argument is returned.
    /// </summary>
    public static DateTime? MinNullable(DateTime? a, DateTime? b)
        => a is null ? b : b is null ? a : a.Value <= b.Value ? a : b;

    /// <summary>
    /// Mirror of MinNullable in which the later value wins; it is used to widen last-seen bounds.
    /// </summary>
    internal static DateTime? MaxNullable(DateTime? a, DateTime? b)
        => a is null ? b : b is null ? a : a.Value >= b.Value ? a : b;
}
