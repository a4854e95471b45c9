/*
 * Builds a migration assessment for one BizTalk application from inventory read through the
 * management query service. The assessment has three parts: a scored complexity classification, a
 * picture of dependencies and shared artifacts across the applications it references, and a
 * seven-section worklist tailored to a target platform. AssessComplexityAsync gathers artifact
 * lists and probes tracking data only to report whether it can be read. It then turns the lists
 * into ComplexityInputs and hands them to the static ClassifyComplexity and GetPlatformRiskNotes.
 * BuildMigrationWorklistAsync calls AssessComplexityAsync and then
 * GetApplicationDependenciesAsync, and feeds both results into static section builders. Platform
 * strings go through NormalizePlatform before any switch compares them, because those switches
 * match exact spellings.
 */
using Microsoft.Extensions.Logging;

namespace Gallerel.Core.McpServer.Features.BizTalk.Application;

/// <summary>
/// Application service that provides migration assessment capabilities
/// including complexity scoring, dependency discovery, and worklist generation.
/// </summary>
public sealed class BizTalkMigrationAssessmentService : IBizTalkMigrationAssessmentService
{
    /// <summary>
    /// Source of every inventory read in this class: overviews, referenced application names,
    /// artifact lists and binding explanations.
    /// </summary>
    private readonly IBizTalkManagementQueryService _queryService;
    /// <summary>
    /// Used only by AssessComplexityAsync, and only to test whether tracking data can be read;
    /// whatever it returns is discarded.
    /// </summary>
    private readonly IBizTalkTrackingQueryService _trackingService;
    private readonly IBizTalkGallerelCorrelationService _correlationService;
    private readonly ILogger<BizTalkMigrationAssessmentService> _logger;

    /// <summary>
    /// Case-insensitive lookup of the accepted target platforms. The spellings stored here are the
    /// canonical forms, because NormalizePlatform returns the stored element, so the case-sensitive
    /// switches further down only ever see one of these strings.
    /// </summary>
    internal static readonly HashSet<string> SupportedPlatforms = new(StringComparer.OrdinalIgnoreCase)
    {
        "AzureLogicApps",
        "AzureServiceBus",
        "AzureFunctions",
        "NServiceBus",
        "MassTransit",
        "Rebus",
        "Generic"
    };

    // Complexity thresholds
    public const int HighThreshold = 15;
    /// <summary>
    /// Both thresholds are inclusive lower bounds in ClassifyComplexity: a score of 15 or more is
    /// high, 7 to 14 is medium, and 6 or less is low.
    /// </summary>
    public const int MediumThreshold = 7;

    public BizTalkMigrationAssessmentService(
        IBizTalkManagementQueryService queryService,
        IBizTalkTrackingQueryService trackingService,
        IBizTalkGallerelCorrelationService correlationService,
        ILogger<BizTalkMigrationAssessmentService> logger)
    {
        _queryService = queryService;
        _trackingService = trackingService;
        _correlationService = correlationService;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<BizTalkMigrationComplexityAssessmentDto> AssessComplexityAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        string targetPlatform,
        int? logAgentSourceId,
        CancellationToken ct = default)
    {
        // When no overview comes back, the method returns null (suppressed with !) and runs no
        // further queries; BuildMigrationWorklistAsync checks for that null before doing anything
        // else.
        var overview = await _queryService.GetApplicationOverviewAsync(environment, applicationName, ct);
        if (overview is null)
            return null!;

        // The number of referenced names becomes CrossApplicationReferenceCount directly, so each
        // entry in this list adds three points to the score.
        var referencedApps = await _queryService.GetReferencedApplicationNamesAsync(environment, applicationName, ct);
        // The lists are fetched one after another with the same fixed arguments. Their Count
        // values, not the overview's counters, drive the weighted scoring, so scoring and
        // TotalArtifactCount come from different sources and need not agree.
        var orchestrations = await _queryService.ListOrchestrationsAsync(environment, applicationName, false, 10000, 0, ct);
        var receiveLocations = await _queryService.ListReceiveLocationsAsync(environment, applicationName, false, 10000, 0, ct);
        var sendPorts = await _queryService.ListSendPortsAsync(environment, applicationName, false, 10000, 0, ct);
        var sendPortGroups = await _queryService.ListSendPortGroupsAsync(environment, applicationName, false, 10000, 0, ct);
        var maps = await _queryService.ListMapsAsync(environment, applicationName, false, 10000, 0, ct);
        var schemas = await _queryService.ListSchemasAsync(environment, applicationName, false, 10000, 0, ct);

        // Sums all nine overview counters, including receive ports, pipelines and assemblies,
        // which carry no weight of their own. ClassifyComplexity only checks this total for being
        // above zero before trying the shared-core rule.
        var totalArtifacts = overview.ReceivePortCount + overview.ReceiveLocationCount +
                            overview.SendPortCount + overview.SendPortGroupCount +
                            overview.OrchestrationCount + overview.MapCount +
                            overview.SchemaCount + overview.PipelineCount + overview.AssemblyCount;

        // Starts as available; only a failed probe below flips it and fills the warning.
        var dtaAvailable = true;
        string? dtaWarning = null;

        // Try to get DTA runtime state — if unavailable, still produce assessment
        try
        {
            // DTA data is only probed for availability; it is not used in complexity scoring
            await _trackingService.GetRuntimeStateAsync(environment, applicationName, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any failure other than cancellation is caught so the assessment still completes,
            // while cancellation propagates to the caller. The exception message is embedded in
            // the warning text that is returned.
            dtaAvailable = false;
            dtaWarning = $"DTA tracking data is unavailable: {ex.Message}. Assessment completed without runtime activity data.";
            _logger.LogWarning(ex, "DTA unavailable during migration assessment for '{ApplicationName}'", applicationName);
        }

        // Inventory-based scoring
        var inputs = new ComplexityInputs(
            OrchestrationCount: orchestrations.Count,
            ReceiveLocationCount: receiveLocations.Count,
            SendPortCount: sendPorts.Count,
            DynamicSendPortCount: sendPorts.Count(p => p.IsDynamic),
            SendPortGroupCount: sendPortGroups.Count,
            MapCount: maps.Count,
            SchemaCount: schemas.Count,
            CrossApplicationReferenceCount: referencedApps.Count,
            TotalArtifactCount: totalArtifacts,
            DisabledOrStaleRatio: ComputeDisabledStaleRatio(receiveLocations, sendPorts, orchestrations));

        // The inputs above count dynamic ports from the IsDynamic flags in the send port list and
        // take the ratio from ComputeDisabledStaleRatio; ClassifyComplexity is static and
        // deterministic, so equal inputs always give the same label, score and factors.
        var (classification, score, factors) = ClassifyComplexity(inputs);
        // Receives the raw targetPlatform; GetPlatformRiskNotes normalizes it itself.
        var riskNotes = GetPlatformRiskNotes(targetPlatform, inputs);
        // Holds at most the single tracking warning, and is empty when the probe succeeded.
        var warnings = new List<string>();
        if (dtaWarning is not null)
            warnings.Add(dtaWarning);

        // TargetPlatform is reported in normalized form, so a blank or unknown input shows up as
        // "Generic".
        return new BizTalkMigrationComplexityAssessmentDto(
            ApplicationName: applicationName,
            TargetPlatform: NormalizePlatform(targetPlatform),
            Classification: classification,
            Score: score,
            ContributingFactors: factors,
            PlatformRiskNotes: riskNotes,
            DtaDataAvailable: dtaAvailable,
            Warnings: warnings);
    }

    /// <inheritdoc />
    public async Task<BizTalkApplicationDependencyDto> GetApplicationDependenciesAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        CancellationToken ct = default)
    {
        // Same null contract as AssessComplexityAsync: no overview means a null result and no
        // further queries.
        var overview = await _queryService.GetApplicationOverviewAsync(environment, applicationName, ct);
        if (overview is null)
            return null!;

        var referencedApps = await _queryService.GetReferencedApplicationNamesAsync(environment, applicationName, ct);
        // Artifact lists of the primary application; each is compared with the same kind of list
        // from every referenced application.
        var primarySchemas = await _queryService.ListSchemasAsync(environment, applicationName, false, 10000, 0, ct);
        var primaryMaps = await _queryService.ListMapsAsync(environment, applicationName, false, 10000, 0, ct);
        var primaryPipelines = await _queryService.ListPipelinesAsync(environment, applicationName, false, 10000, 0, ct);
        var primaryAssemblies = await _queryService.ListAssembliesAsync(environment, applicationName, false, 10000, 0, ct);
        var bindings = await _queryService.GetBindingsExplanationAsync(environment, applicationName, true, ct);

        var sharedSchemas = new List<string>();
        var sharedMaps = new List<string>();
        var sharedPipelines = new List<string>();
        var sharedAssemblies = new List<string>();

        // Makes four more list queries per referenced application, one after another. With no
        // references the shared lists stay empty and the result carries only the empty reference
        // list.
        foreach (var refApp in referencedApps)
        {
            var refSchemas = await _queryService.ListSchemasAsync(environment, refApp, false, 10000, 0, ct);
            var refMaps = await _queryService.ListMapsAsync(environment, refApp, false, 10000, 0, ct);
            var refPipelines = await _queryService.ListPipelinesAsync(environment, refApp, false, 10000, 0, ct);
            var refAssemblies = await _queryService.ListAssembliesAsync(environment, refApp, false, 10000, 0, ct);

            // A primary artifact counts as shared when some artifact of the referenced application
            // has the identical FullName under case-sensitive ordinal equality. A name is added
            // once per referenced application that holds it, so a schema found in two referenced
            // applications is added twice here and reported once after Distinct.
            sharedSchemas.AddRange(primarySchemas
                .Where(s => refSchemas.Any(r => r.FullName == s.FullName))
                .Select(s => s.FullName));
            sharedMaps.AddRange(primaryMaps
                .Where(m => refMaps.Any(r => r.FullName == m.FullName))
                .Select(m => m.FullName));
            sharedPipelines.AddRange(primaryPipelines
                .Where(p => refPipelines.Any(r => r.FullName == p.FullName))
                .Select(p => p.FullName));
            // Assemblies are matched on DisplayName rather than FullName, and a primary assembly
            // whose DisplayName is null is never reported as shared.
            sharedAssemblies.AddRange(primaryAssemblies
                .Where(a => a.DisplayName is not null && refAssemblies.Any(r => r.DisplayName == a.DisplayName))
                .Select(a => a.DisplayName!));
        }

        // Built from the reference list alone: the binding explanation is only checked for being
        // non-null and its content is not read, so this yields one generic sentence per referenced
        // application, or nothing when the explanation is null.
        var crossAppBindings = new List<string>();
        if (bindings is not null)
        {
            // Report references that create cross-application bindings
            foreach (var refApp in referencedApps)
            {
                crossAppBindings.Add(
                    $"Application '{applicationName}' references '{refApp}' — shared artifacts may include bindings.");
            }
        }

        // Distinct is case-insensitive here while the matching above was case-sensitive, so
        // matched names that differ only by case are reported once, keeping the first spelling
        // seen.
        return new BizTalkApplicationDependencyDto(
            ApplicationName: applicationName,
            ApplicationReferences: referencedApps,
            SharedSchemas: sharedSchemas.Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
            SharedMaps: sharedMaps.Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
            SharedPipelines: sharedPipelines.Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
            SharedAssemblies: sharedAssemblies.Distinct(StringComparer.OrdinalIgnoreCase).ToList(),
            CrossApplicationBindings: crossAppBindings);
    }

    /// <inheritdoc />
    public async Task<List<BizTalkSharedResourceDto>> FindSharedResourcesAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        CancellationToken ct = default)
    {
        // No overview is fetched first, so there is no null early return; the result is always a
        // list, possibly empty.
        var referencedApps = await _queryService.GetReferencedApplicationNamesAsync(environment, applicationName, ct);
        // The primary application is scanned first, so it is the first owner of any artifact it
        // holds and counts toward ownership like any referenced application.
        var allAppNames = new List<string> { applicationName };
        allAppNames.AddRange(referencedApps);

        // Each dictionary maps an artifact name, compared case-insensitively, to the applications
        // holding it in scan order. Assemblies are keyed by DisplayName, all other kinds by
        // FullName.
        var schemaMap = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var mapMap = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var pipelineMap = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        var assemblyMap = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        foreach (var app in allAppNames)
        {
            var schemas = await _queryService.ListSchemasAsync(environment, app, false, 10000, 0, ct);
            foreach (var s in schemas)
            {
                if (!schemaMap.TryGetValue(s.FullName, out var owners))
                {
                    owners = new List<string>();
                    schemaMap[s.FullName] = owners;
                }
                // Keeps each application at most once per name, even when its own list repeats a
                // name or differs only in case, or when the same application appears twice in
                // allAppNames.
                if (!owners.Contains(app, StringComparer.OrdinalIgnoreCase))
                    owners.Add(app);
            }

            var maps = await _queryService.ListMapsAsync(environment, app, false, 10000, 0, ct);
            foreach (var m in maps)
            {
                if (!mapMap.TryGetValue(m.FullName, out var owners))
                {
                    owners = new List<string>();
                    mapMap[m.FullName] = owners;
                }
                if (!owners.Contains(app, StringComparer.OrdinalIgnoreCase))
                    owners.Add(app);
            }

            var pipelines = await _queryService.ListPipelinesAsync(environment, app, false, 10000, 0, ct);
            foreach (var p in pipelines)
            {
                if (!pipelineMap.TryGetValue(p.FullName, out var owners))
                {
                    owners = new List<string>();
                    pipelineMap[p.FullName] = owners;
                }
                if (!owners.Contains(app, StringComparer.OrdinalIgnoreCase))
                    owners.Add(app);
            }

            var assemblies = await _queryService.ListAssembliesAsync(environment, app, false, 10000, 0, ct);
            // Assemblies with a null DisplayName are skipped entirely, so they can never appear as
            // shared.
            foreach (var a in assemblies.Where(a => a.DisplayName is not null))
            {
                if (!assemblyMap.TryGetValue(a.DisplayName!, out var owners))
                {
                    owners = new List<string>();
                    assemblyMap[a.DisplayName!] = owners;
                }
                if (!owners.Contains(app, StringComparer.OrdinalIgnoreCase))
                    owners.Add(app);
            }
        }

        // Only names with more than one owner are reported, grouped by kind in the fixed order
        // Schema, Map, Pipeline, Assembly, and within a kind in dictionary enumeration order.
        // Example: schema X held by the primary application and one referenced application yields
        // ("Schema", X, [primary, referenced]).
        var results = new List<BizTalkSharedResourceDto>();

        foreach (var (name, owners) in schemaMap.Where(kv => kv.Value.Count > 1))
            results.Add(new BizTalkSharedResourceDto("Schema", name, owners));

        foreach (var (name, owners) in mapMap.Where(kv => kv.Value.Count > 1))
            results.Add(new BizTalkSharedResourceDto("Map", name, owners));

        foreach (var (name, owners) in pipelineMap.Where(kv => kv.Value.Count > 1))
            results.Add(new BizTalkSharedResourceDto("Pipeline", name, owners));

        foreach (var (name, owners) in assemblyMap.Where(kv => kv.Value.Count > 1))
            results.Add(new BizTalkSharedResourceDto("Assembly", name, owners));

        return results;
    }

    /// <inheritdoc />
    public async Task<BizTalkMigrationWorklistDto> BuildMigrationWorklistAsync(
        BizTalkEnvironmentRecord environment,
        string applicationName,
        string targetPlatform,
        int? logAgentSourceId,
        CancellationToken ct = default)
    {
        // The assessment runs first because its null result is the only existence check here; when
        // it is null, the worklist is null too.
        var assessment = await AssessComplexityAsync(environment, applicationName, targetPlatform, logAgentSourceId, ct);
        if (assessment is null)
            return null!;

        // Runs its own second overview and reference lookup. It can still return null, which is
        // why the discovery and cleanup builders check dependencies for null.
        var dependencies = await GetApplicationDependenciesAsync(environment, applicationName, ct);
        // Normalized once, so each builder's case-sensitive switch receives a canonical platform
        // name.
        var normalizedTarget = NormalizePlatform(targetPlatform);

        // Seven sections in a fixed order from discovery to cutover. Discovery, Dependency
        // Cleanup, Contract Extraction and Operational Cutover are always scoped "universal"; the
        // three replacement sections take the platform as their scope unless it is "Generic".
        var sections = new List<MigrationWorklistSectionDto>
        {
            BuildDiscoverySection(applicationName, assessment, dependencies),
            BuildDependencyCleanupSection(applicationName, dependencies),
            BuildContractExtractionSection(applicationName, assessment),
            BuildRoutingReplacementSection(applicationName, normalizedTarget, assessment),
            BuildTransformationReplacementSection(applicationName, normalizedTarget, assessment),
            BuildOrchestrationReplacementSection(applicationName, normalizedTarget, assessment),
            BuildOperationalCutoverSection(applicationName),
        };

        // Warnings are passed through from the assessment, so they only ever report tracking
        // unavailability.
        return new BizTalkMigrationWorklistDto(
            ApplicationName: applicationName,
            TargetPlatform: normalizedTarget,
            ComplexityClassification: assessment.Classification,
            Sections: sections,
            Warnings: assessment.Warnings);
    }

    #region Complexity Classification

    /// <summary>
    /// Weighted complexity scoring record.
    /// </summary>
    public record ComplexityInputs(
        int OrchestrationCount,
        int ReceiveLocationCount,
        int SendPortCount,
        int DynamicSendPortCount,
        int SendPortGroupCount,
        int MapCount,
        int SchemaCount,
        int CrossApplicationReferenceCount,
        int TotalArtifactCount,
        double DisabledOrStaleRatio);

    /// <summary>
    /// Deterministically classify migration complexity based on artifact counts and usage characteristics.
    /// </summary>
    public static (string Classification, int Score, List<MigrationComplexityFactorDto> Factors)
        ClassifyComplexity(ComplexityInputs inputs)
    {
        // Each rule below adds its weight to score and records one factor with that same weight,
        // so Score equals the sum of the factor weights. Example: 2 orchestrations give 6, 5
        // receive locations give 2, 4 send ports give 1, one of them dynamic gives 4 more, 7 maps
        // give 2, 13 schemas give 2, and one reference gives 3, for a total of 20, which is high.
        var factors = new List<MigrationComplexityFactorDto>();
        var score = 0;

        // Orchestrations are the most significant complexity driver
        if (inputs.OrchestrationCount > 0)
        {
            // Three points per orchestration with no free allowance, so a single orchestration
            // already scores 3.
            var orchestrationWeight = inputs.OrchestrationCount * 3;
            score += orchestrationWeight;
            factors.Add(new MigrationComplexityFactorDto("OrchestrationDensity",
                $"{inputs.OrchestrationCount} orchestration(s) detected — each adds significant migration effort",
                orchestrationWeight));
        }

        // Receive location count contributes to routing complexity
        if (inputs.ReceiveLocationCount > 3)
        {
            // The first three receive locations are free; 5 locations weigh 2.
            var weight = inputs.ReceiveLocationCount - 3;
            score += weight;
            factors.Add(new MigrationComplexityFactorDto("ReceiveLocationCount",
                $"{inputs.ReceiveLocationCount} receive location(s) — each requires inbound endpoint reconfiguration",
                weight));
        }

        // Send port count contributes to routing complexity
        if (inputs.SendPortCount > 3)
        {
            // Same free allowance of three as receive locations; dynamic ports included in this
            // count are weighted again below.
            var weight = inputs.SendPortCount - 3;
            score += weight;
            factors.Add(new MigrationComplexityFactorDto("SendPortCount",
                $"{inputs.SendPortCount} send port(s) — each requires outbound routing replacement",
                weight));
        }

        // Dynamic send ports are particularly complex
        if (inputs.DynamicSendPortCount > 0)
        {
            // Four points per dynamic port, on top of whatever that port already added through the
            // SendPortCount weight.
            var weight = inputs.DynamicSendPortCount * 4;
            score += weight;
            factors.Add(new MigrationComplexityFactorDto("DynamicSendPortUsage",
                $"{inputs.DynamicSendPortCount} dynamic send port(s) — runtime-resolved routing significantly complicates migration",
                weight));
        }

        // Send port groups add fan-out complexity
        if (inputs.SendPortGroupCount > 0)
        {
            // Two points per send port group, with no free allowance.
            var weight = inputs.SendPortGroupCount * 2;
            score += weight;
            factors.Add(new MigrationComplexityFactorDto("SendPortGroupUsage",
                $"{inputs.SendPortGroupCount} send port group(s) — fan-out routing patterns require special handling",
                weight));
        }

        // Maps require converting/re-implementing transformations
        if (inputs.MapCount > 5)
        {
            // The first five maps are free; 8 maps weigh 3.
            var weight = inputs.MapCount - 5;
            score += weight;
            factors.Add(new MigrationComplexityFactorDto("MapCount",
                $"{inputs.MapCount} map(s) — each transformation must be re-implemented or converted",
                weight));
        }

        // Schemas add contract migration overhead
        if (inputs.SchemaCount > 10)
        {
            // Integer division makes this half the schemas beyond ten, rounded up: 11 or 12
            // schemas weigh 1, and 13 or 14 weigh 2.
            var weight = (inputs.SchemaCount - 10 + 1) / 2;
            score += weight;
            factors.Add(new MigrationComplexityFactorDto("SchemaCount",
                $"{inputs.SchemaCount} schema(s) — large schema footprint increases contract management effort",
                weight));
        }

        // Cross-application references add dependency complexity
        if (inputs.CrossApplicationReferenceCount > 0)
        {
            // Three points per referenced application; the same count also gates the shared-core
            // rule below.
            var weight = inputs.CrossApplicationReferenceCount * 3;
            score += weight;
            factors.Add(new MigrationComplexityFactorDto("CrossApplicationReferences",
                $"{inputs.CrossApplicationReferenceCount} cross-application reference(s) — shared dependencies must be migrated or decoupled first",
                weight));
        }

        // Disabled/stale ratio increases risk
        if (inputs.DisabledOrStaleRatio > 0.3)
        {
            // A flat 2 points once more than 30% of the scored runtime artifacts are disabled or
            // stale; exactly 30% adds nothing. The description shows the ratio as a whole-number
            // percentage in the current culture's format.
            var weight = 2;
            score += weight;
            factors.Add(new MigrationComplexityFactorDto("DisabledStaleRatio",
                $"{inputs.DisabledOrStaleRatio:P0} of artifacts are disabled or stale — cleanup recommended before migration",
                weight));
        }

        // Shared-core detection: an application with several cross-application references
        // and a sizeable schema footprint may be a shared library.
        string classification;
        // Shared-core needs at least one reference and a nonzero TotalArtifactCount, then two or
        // more references and five or more schemas. When it applies, it replaces the score-based
        // label whatever the score: 2 references and 6 schemas give shared-core at a score of 6.
        if (inputs.CrossApplicationReferenceCount > 0 && inputs.TotalArtifactCount > 0)
        {
            var isSharedCore = inputs.CrossApplicationReferenceCount >= 2 && inputs.SchemaCount >= 5;
            classification = isSharedCore
                ? "shared-core"
                : score >= HighThreshold ? "high"
                : score >= MediumThreshold ? "medium"
                : "low";
        }
        else
        {
            // Without references or artifacts, the label comes from the score alone, using the
            // same inclusive thresholds.
            classification = score >= HighThreshold ? "high"
                : score >= MediumThreshold ? "medium"
                : "low";
        }

        // Score and factors are returned as computed even when the label is shared-core, so
        // callers still see the numeric weight.
        return (classification, score, factors);
    }

    /// <summary>
    /// Returns platform-specific risk notes based on the target platform and complexity inputs.
    /// </summary>
    public static List<string> GetPlatformRiskNotes(string targetPlatform, ComplexityInputs inputs)
    {
        var notes = new List<string>();
        // Normalizing first lets a differently cased platform reach its case, while blank or
        // unknown values go to default, since "Generic" has no case of its own.
        var normalized = NormalizePlatform(targetPlatform);

        switch (normalized)
        {
            // Each branch adds a note only when a feature count is nonzero, or, for Functions
            // receive locations, above five; an application with none of these features gets an
            // empty list.
            case "AzureLogicApps":
                if (inputs.OrchestrationCount > 0)
                    notes.Add("BizTalk orchestrations require redesign as Logic Apps workflows — complex state machines may need decomposition.");
                if (inputs.DynamicSendPortCount > 0)
                    notes.Add("Dynamic send ports must be replaced with Logic Apps dynamic connectors or action expressions.");
                if (inputs.MapCount > 0)
                    notes.Add("BizTalk maps (XSLT) require conversion to Logic Apps Data Mapper or Liquid templates.");
                if (inputs.SendPortGroupCount > 0)
                    notes.Add("Send port groups (fan-out) need parallel action branches or For Each loops in Logic Apps.");
                break;

            case "AzureServiceBus":
                if (inputs.OrchestrationCount > 0)
                    notes.Add("Azure Service Bus has no built-in orchestration engine — orchestrations require a separate execution framework (e.g., Durable Functions, NServiceBus sagas).");
                if (inputs.MapCount > 0)
                    notes.Add("Message transformation must occur in a processing layer; Service Bus does not natively transform messages.");
                if (inputs.DynamicSendPortCount > 0)
                    notes.Add("Dynamic routing requires topic subscriptions with filters or custom routing logic.");
                break;

            case "AzureFunctions":
                if (inputs.OrchestrationCount > 0)
                    notes.Add("BizTalk orchestrations should be re-implemented as Durable Functions orchestrators for stateful workflows.");
                if (inputs.ReceiveLocationCount > 5)
                    notes.Add("Large number of receive locations may require many function triggers — consider consolidation.");
                if (inputs.DynamicSendPortCount > 0)
                    notes.Add("Dynamic send ports need custom output binding resolution or HTTP client factories in Functions.");
                break;

            case "NServiceBus":
                if (inputs.OrchestrationCount > 0)
                    notes.Add("BizTalk orchestrations map to NServiceBus sagas — review compensation and timeout patterns.");
                if (inputs.DynamicSendPortCount > 0)
                    notes.Add("Dynamic routing requires NServiceBus message routing with custom address resolution.");
                if (inputs.MapCount > 0)
                    notes.Add("Message transformations can be handled in NServiceBus message handlers or middleware.");
                break;

            // Only this branch and the Logic Apps one produce a note for send port groups.
            case "MassTransit":
                if (inputs.OrchestrationCount > 0)
                    notes.Add("BizTalk orchestrations map to MassTransit state machines (Automatonymous) — review state persistence.");
                if (inputs.DynamicSendPortCount > 0)
                    notes.Add("Dynamic send ports require custom MassTransit endpoint resolution or send endpoint providers.");
                if (inputs.SendPortGroupCount > 0)
                    notes.Add("Send port groups can be implemented as MassTransit publish/subscribe with multiple consumers.");
                break;

            case "Rebus":
                if (inputs.OrchestrationCount > 0)
                    notes.Add("BizTalk orchestrations map to Rebus sagas — ensure saga storage and timeout configuration.");
                if (inputs.DynamicSendPortCount > 0)
                    notes.Add("Dynamic routing requires custom Rebus routing configuration or topic-based routing.");
                if (inputs.MapCount > 0)
                    notes.Add("Message transformations can be handled in Rebus message handlers or pipeline steps.");
                break;

            default:
                // Generic — provide generic advice
                if (inputs.OrchestrationCount > 0)
                    notes.Add("Orchestrations require a workflow or saga framework on the target platform.");
                if (inputs.DynamicSendPortCount > 0)
                    notes.Add("Dynamic send ports require runtime-resolved routing on the target platform.");
                if (inputs.MapCount > 0)
                    notes.Add("Message transformations (maps) must be re-implemented for the target platform.");
                break;
        }

        return notes;
    }

    /// <summary>
    /// Normalizes the target platform string to a supported value.
    /// Unsupported or empty/whitespace values default to "Generic".
    /// </summary>
    public static string NormalizePlatform(string targetPlatform)
    {
        // Null, empty and whitespace-only input all become "Generic" without consulting the set.
        if (string.IsNullOrWhiteSpace(targetPlatform))
            return "Generic";

        // HashSet.TryGetValue matches through the set's case-insensitive comparer and hands back
        // the stored element, so "azurelogicapps" returns "AzureLogicApps". Surrounding whitespace
        // is not trimmed, so " Rebus" is not found and becomes "Generic".
        if (!SupportedPlatforms.TryGetValue(targetPlatform, out var normalized))
            return "Generic";

        return normalized;
    }

    #endregion

    #region Worklist Section Builders

    /// <summary>
    /// Three fixed items, plus a fourth listing every referenced application when the dependency
    /// result is present and non-empty. The first item carries the assessment's label and score,
    /// for example "complexity: high (score: 20)".
    /// </summary>
    private static MigrationWorklistSectionDto BuildDiscoverySection(
        string applicationName,
        BizTalkMigrationComplexityAssessmentDto assessment,
        BizTalkApplicationDependencyDto dependencies)
    {
        var items = new List<MigrationWorklistItemDto>
        {
            new("Catalog all BizTalk artifacts",
                $"Application '{applicationName}' complexity: {assessment.Classification} (score: {assessment.Score})."),
            new("Identify active vs. inactive artifacts",
                "Run FindPossiblyDeadBizTalkPorts to identify unused artifacts that can be excluded from migration."),
            new("Document message flows",
                "Use ExplainBizTalkApplication and C4 diagram tools to map end-to-end message flows."),
        };

        if (dependencies is not null && dependencies.ApplicationReferences.Count > 0)
        {
            items.Add(new("Map cross-application dependencies",
                $"References: {string.Join(", ", dependencies.ApplicationReferences)}. " +
                "These must be analysed for migration sequencing."));
        }

        // Scope "universal" marks sections whose items do not depend on the target platform.
        return new MigrationWorklistSectionDto("Discovery", "universal", items);
    }

    /// <summary>
    /// Two fixed items, then up to three more driven by dependency counts; a null dependency result
    /// leaves only the fixed two. Shared maps and shared pipelines are counted in the dependency
    /// result but produce no item here.
    /// </summary>
    private static MigrationWorklistSectionDto BuildDependencyCleanupSection(
        string applicationName,
        BizTalkApplicationDependencyDto dependencies)
    {
        var items = new List<MigrationWorklistItemDto>
        {
            new("Remove unused artifacts",
                $"Decommission disabled receive locations, stopped send ports, and unenlisted orchestrations in '{applicationName}'."),
            new("Consolidate shared schemas",
                "Shared schemas should be extracted into a common contract package before migration."),
        };

        if (dependencies is not null)
        {
            if (dependencies.SharedSchemas.Count > 0)
            {
                items.Add(new("Resolve shared schema ownership",
                    $"{dependencies.SharedSchemas.Count} schema(s) shared with referenced applications."));
            }

            if (dependencies.SharedAssemblies.Count > 0)
            {
                items.Add(new("Resolve shared assembly ownership",
                    $"{dependencies.SharedAssemblies.Count} assembly(ies) shared with referenced applications."));
            }

            // This count equals the number of referenced applications whenever the binding
            // explanation was non-null, so it appears together with any reference.
            if (dependencies.CrossApplicationBindings.Count > 0)
            {
                items.Add(new("Untangle cross-application bindings",
                    $"{dependencies.CrossApplicationBindings.Count} cross-application binding(s) detected."));
            }
        }

        return new MigrationWorklistSectionDto("Dependency Cleanup", "universal", items);
    }

    /// <summary>
    /// The items are the same for every platform; only the application name in the first item
    /// changes.
    /// </summary>
    private static MigrationWorklistSectionDto BuildContractExtractionSection(
        string applicationName,
        BizTalkMigrationComplexityAssessmentDto assessment)
    {
        var items = new List<MigrationWorklistItemDto>
        {
            new("Export XSD schemas",
                $"Extract all schemas from '{applicationName}' and convert to the target platform's contract format."),
            new("Document message types",
                "Map BizTalk message types to target platform equivalents using GetBizTalkMessageTypeUsage."),
            new("Validate schema compatibility",
                "Ensure extracted schemas are compatible with the target platform's serialization framework."),
        };

        return new MigrationWorklistSectionDto("Contract Extraction", "universal", items);
    }

    /// <summary>
    /// The switch compares case-sensitively, so it relies on an already normalized name; any other
    /// spelling lands in default. Every branch yields exactly two items, one for receive locations
    /// and one for send ports.
    /// </summary>
    private static MigrationWorklistSectionDto BuildRoutingReplacementSection(
        string applicationName,
        string targetPlatform,
        BizTalkMigrationComplexityAssessmentDto assessment)
    {
        var items = new List<MigrationWorklistItemDto>();

        switch (targetPlatform)
        {
            case "AzureLogicApps":
                items.Add(new("Replace receive locations with Logic Apps triggers",
                    "Each BizTalk receive location needs a corresponding Logic Apps trigger (HTTP, Service Bus, File, etc.)."));
                items.Add(new("Replace send ports with Logic Apps connectors",
                    "Map each BizTalk send port to a Logic Apps connector action."));
                break;
            case "AzureServiceBus":
                items.Add(new("Replace receive locations with Service Bus queues/topics",
                    "Configure subscriptions with filter rules for content-based routing."));
                items.Add(new("Replace send ports with Service Bus senders",
                    "Map outbound routing to topic publish or queue send operations."));
                break;
            case "AzureFunctions":
                items.Add(new("Replace receive locations with Function triggers",
                    "Map each receive location to an appropriate Function trigger binding."));
                items.Add(new("Replace send ports with Function output bindings",
                    "Configure output bindings or HTTP client calls for outbound routing."));
                break;
            case "NServiceBus":
                items.Add(new("Replace receive locations with NServiceBus endpoints",
                    "Configure message handlers with appropriate transport bindings."));
                items.Add(new("Replace send ports with NServiceBus send/publish",
                    "Map outbound routing to NServiceBus Send or Publish operations."));
                break;
            case "MassTransit":
                items.Add(new("Replace receive locations with MassTransit consumers",
                    "Configure receive endpoints and consumers for inbound message processing."));
                items.Add(new("Replace send ports with MassTransit send/publish",
                    "Map outbound routing to MassTransit ISendEndpointProvider or IPublishEndpoint."));
                break;
            case "Rebus":
                items.Add(new("Replace receive locations with Rebus handlers",
                    "Configure Rebus message handlers for inbound routing."));
                items.Add(new("Replace send ports with Rebus bus.Send/Publish",
                    "Map outbound routing to Rebus send or publish operations."));
                break;
            default:
                items.Add(new("Replace receive locations",
                    "Map each BizTalk receive location to the target platform's inbound endpoint pattern."));
                items.Add(new("Replace send ports",
                    "Map each BizTalk send port to the target platform's outbound routing pattern."));
                break;
        }

        // Scope is the platform name itself except for "Generic", which becomes "universal"; the
        // two builders that follow use the same rule.
        return new MigrationWorklistSectionDto("Routing Replacement", targetPlatform == "Generic" ? "universal" : targetPlatform, items);
    }

    /// <summary>
    /// Only Logic Apps and Functions have their own items. Every other platform, Service Bus
    /// included, takes the default pair, whose first description names the platform, as in "Convert
    /// XSLT maps to the NServiceBus transformation framework."
    /// </summary>
    private static MigrationWorklistSectionDto BuildTransformationReplacementSection(
        string applicationName,
        string targetPlatform,
        BizTalkMigrationComplexityAssessmentDto assessment)
    {
        var items = new List<MigrationWorklistItemDto>();

        switch (targetPlatform)
        {
            case "AzureLogicApps":
                items.Add(new("Convert BizTalk maps to Logic Apps Data Mapper",
                    "Use the Logic Apps Data Mapper or Liquid templates for XSLT replacement."));
                items.Add(new("Test transformation parity",
                    "Validate that converted transformations produce identical output for representative test messages."));
                break;
            case "AzureFunctions":
                items.Add(new("Implement transformations as Functions",
                    "Create dedicated transformation Functions or use AutoMapper/manual mapping."));
                items.Add(new("Test transformation parity",
                    "Validate output equivalence with BizTalk map test data."));
                break;
            default:
                items.Add(new("Re-implement BizTalk maps",
                    $"Convert XSLT maps to the {targetPlatform} transformation framework."));
                items.Add(new("Test transformation parity",
                    "Validate transformed output matches BizTalk map output for representative test messages."));
                break;
        }

        return new MigrationWorklistSectionDto("Transformation Replacement", targetPlatform == "Generic" ? "universal" : targetPlatform, items);
    }

    /// <summary>
    /// There is no Service Bus case, so AzureServiceBus gets the default pair while its scope stays
    /// "AzureServiceBus". Every branch adds exactly two items.
    /// </summary>
    private static MigrationWorklistSectionDto BuildOrchestrationReplacementSection(
        string applicationName,
        string targetPlatform,
        BizTalkMigrationComplexityAssessmentDto assessment)
    {
        var items = new List<MigrationWorklistItemDto>();

        switch (targetPlatform)
        {
            case "AzureLogicApps":
                items.Add(new("Decompose BizTalk orchestrations into Logic Apps workflows",
                    "Complex orchestrations may need to be split into multiple workflows with Service Bus coordination."));
                items.Add(new("Implement compensation logic",
                    "Replace BizTalk compensation blocks with Logic Apps exception handling and compensating transactions."));
                break;
            case "AzureFunctions":
                items.Add(new("Implement orchestrations as Durable Functions",
                    "Use orchestrator functions for stateful workflows with fan-out/fan-in patterns."));
                items.Add(new("Handle long-running processes",
                    "Durable Functions support external events and human interaction patterns for long-running flows."));
                break;
            case "NServiceBus":
                items.Add(new("Implement orchestrations as NServiceBus sagas",
                    "Map BizTalk orchestration state to saga data and configure timeouts."));
                items.Add(new("Implement compensation logic",
                    "Use saga completion/failure handlers for compensation patterns."));
                break;
            case "MassTransit":
                items.Add(new("Implement orchestrations as MassTransit state machines",
                    "Use Automatonymous state machines for stateful workflow patterns."));
                items.Add(new("Configure saga persistence",
                    "Set up saga state persistence (Entity Framework, Redis, etc.) for durability."));
                break;
            case "Rebus":
                items.Add(new("Implement orchestrations as Rebus sagas",
                    "Map BizTalk orchestration state to Rebus saga data."));
                items.Add(new("Configure saga storage",
                    "Set up Rebus saga storage for durable stateful processing."));
                break;
            default:
                items.Add(new("Re-implement orchestrations",
                    "Map BizTalk orchestrations to the target platform's workflow or saga framework."));
                items.Add(new("Handle stateful processing",
                    "Ensure the target platform supports long-running stateful message processing patterns."));
                break;
        }

        return new MigrationWorklistSectionDto("Orchestration Replacement", targetPlatform == "Generic" ? "universal" : targetPlatform, items);
    }

    /// <summary>
    /// Five fixed items in cutover order; only the rollback item varies, by naming the application.
    /// </summary>
    private static MigrationWorklistSectionDto BuildOperationalCutoverSection(
        string applicationName)
    {
        var items = new List<MigrationWorklistItemDto>
        {
            new("Plan parallel-run period",
                "Run both BizTalk and target platform in parallel to validate behaviour equivalence."),
            new("Configure monitoring and alerting",
                "Set up monitoring on the target platform equivalent to BizTalk tracking and Gallerel integration."),
            new("Prepare rollback plan",
                $"Document rollback procedure to re-enable BizTalk application '{applicationName}' if issues arise."),
            new("Execute cutover",
                "Disable BizTalk receive locations, drain in-flight messages, enable target platform endpoints."),
            new("Decommission BizTalk artifacts",
                "After successful validation period, remove BizTalk application artifacts and update Gallerel configuration."),
        };

        return new MigrationWorklistSectionDto("Operational Cutover", "universal", items);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Ratio of disabled or non-started items among receive locations, send ports and
    /// orchestrations taken together; maps, schemas and groups are left out. An empty set returns 0
    /// instead of dividing by zero.
    /// </summary>
    private static double ComputeDisabledStaleRatio(
        List<BizTalkReceiveLocationDto> receiveLocations,
        List<BizTalkSendPortDto> sendPorts,
        List<BizTalkOrchestrationDto> orchestrations)
    {
        var total = receiveLocations.Count + sendPorts.Count + orchestrations.Count;
        if (total == 0)
            return 0;

        // Receive locations count by their IsEnabled flag. Send ports and orchestrations count
        // when a Status is present and differs from the exact, case-sensitive "Started", so a null
        // status never counts. Example: two receive locations, one disabled; send ports "Stopped",
        // null and "Started"; one started orchestration; that gives 2 of 6, about 0.33, which
        // passes the 0.3 threshold.
        var disabledOrStale = receiveLocations.Count(rl => !rl.IsEnabled)
                            + sendPorts.Count(sp => sp.Status != null && sp.Status != "Started")
                            + orchestrations.Count(o => o.Status != null && o.Status != "Started");

        // The cast forces floating-point division; integer division would return 0 for every ratio
        // below one.
        return (double)disabledOrStale / total;
    }

    #endregion
}
