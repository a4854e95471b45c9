/*
 * Builds discovery data for BizTalk environments: a list of active environments, paged application
 * summaries, diagram-type recommendations and a node-and-edge topology graph for one application.
 * Every query runs on a fresh connection to the Gallerel configuration database; management and
 * tracking tables are reached by rewriting table names in the SQL text with database paths from a
 * per-environment scope. The public operations share one order of steps: resolve the environment
 * by LogAgentValueId, resolve its SQL scope, load the application overview, then query or build.
 * The topology path adds artifact nodes first, then edges between them, and finally stamps runtime
 * evidence and environment properties onto every node.
 */
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Discovers BizTalk Server environments and applications using direct SQL queries.
/// <para>
/// <b>Returns</b> — Application summary lists, recommendations and topology DTOs suitable for JSON serialization by the API host.
/// </para>
/// <para>
/// <b>Errors</b> — Propagates SQL exceptions.
/// </para>
/// <para>
/// <b>Dependencies</b> — <see cref="ConnectionStringsSettingsModel.GallerelConfigDatabaseConnectionString"/> and
/// <see cref="BizTalkSqlOptions"/> injected as snapshots.
/// </para>
/// </summary>
public sealed partial class BizTalkDiscoveryService
    : IBizTalkDiscoveryService {
    /// <summary>
    /// Minimum number of artifacts at which a Component diagram is recommended.
    /// </summary>
    public const int ComponentArtifactThreshold = 3;

    private const string WebApiApplicationName = "Gallerel.WebAPICore.BizTalk";
    private const string WebApiDtaApplicationName = "Gallerel.WebAPICore.BizTalk.DTA";
    /// <summary>
    /// Property keys written onto every topology node by StampEnvironmentProperties, so each node
    /// carries the environment it came from.
    /// </summary>
    private const string EnvironmentDisplayNamePropertyKey = "BizTalk.Environment.DisplayName";
    private const string EnvironmentMgmtServerNamePropertyKey = "BizTalk.Environment.MgmtServerName";
    private const string EnvironmentMgmtDatabaseNamePropertyKey = "BizTalk.Environment.MgmtDatabaseName";
    private const string EnvironmentDtaServerNamePropertyKey = "BizTalk.Environment.DtaServerName";
    private const string EnvironmentDtaDatabaseNamePropertyKey = "BizTalk.Environment.DtaDatabaseName";
    /// <summary>
    /// These two keys go into the graph-level properties rather than onto nodes, written after the
    /// runtime evidence properties so they overwrite any entry with the same key.
    /// </summary>
    private const string EnvironmentLogAgentValueIdPropertyKey = "BizTalk.Environment.LogAgentValueId";
    private const string EnvironmentLogAgentSourceIdPropertyKey = "BizTalk.Environment.LogAgentSourceId";
    /// <summary>
    /// Sole connection target for every query here; management and tracking databases are reached
    /// only through qualified table names in the SQL text, not through separate connections.
    /// </summary>
    private readonly string _configConnectionString;
    private readonly BizTalkSqlOptions _sqlOptions;
    private readonly ILogger<BizTalkDiscoveryService> _logger;

    // ── SQL query constants ────────────────────────────────────────────────────

    private const int TopologyMaxItems = 10000;

    /// <summary>
    /// Initializes a new instance of the <see cref="BizTalkDiscoveryService"/> class.
    /// </summary>
    /// <param name="connectionStrings">Configured Gallerel configuration-database connection strings.</param>
    /// <param name="sqlOptions">BizTalk-specific SQL options.</param>
    /// <param name="logger">Structured logger from the host container.</param>
    public BizTalkDiscoveryService(IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStrings,
        IOptionsSnapshot<BizTalkSqlOptions> sqlOptions,
        ILogger<BizTalkDiscoveryService> logger) {
        // The logger is checked later with a throw expression, so all three arguments end up
        // null-checked.
        ArgumentNullException.ThrowIfNull(connectionStrings);
        ArgumentNullException.ThrowIfNull(sqlOptions);

        // Only a null connection string is rejected here; an empty or whitespace value passes and
        // fails only when a connection is opened.
        _configConnectionString = connectionStrings.Value.GallerelConfigDatabaseConnectionString
            ?? throw new InvalidOperationException("GallerelConfigDatabaseConnectionString is not configured.");
        // A null options value falls back to a default-constructed options object instead of
        // failing.
        _sqlOptions = sqlOptions.Value ?? new BizTalkSqlOptions();
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    // ── Public operations ──────────────────────────────────────────────────────

    /// <inheritdoc/>
    public async Task<List<BizTalkDiscoveryEnvironmentDto>> GetActiveEnvironmentsAsync(
        CancellationToken ct = default)
    {
        // Stays empty, not null, when no environment is active, so callers such as
        // ResolveEnvironmentAsync can search it directly.
        var results = new List<BizTalkDiscoveryEnvironmentDto>();

        // Opened per call and disposed at the end of the method; nothing is pooled or cached at
        // this level, so each call reflects the current database state.
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        await using var cmd = connection.CreateCommand();
        // Both the agent row and its source row must be active and not deleted; LogAgentName and
        // EnvironmentDisplayName are aliases of the same las.Name column, so the two DTO fields
        // always hold the same value here.
        cmd.CommandText = """
            SELECT
                las.LogAgentValueId,
                las.LogAgentSourceId,
                las.Name            AS LogAgentName,
                las.Name            AS EnvironmentDisplayName,
                bla.MgmtServerName,
                bla.MgmtDatabaseName,
                bla.DTAServerName,
                bla.DTADatabaseName
            FROM BizTalkLogAgents bla
            INNER JOIN LogAgentSources las ON bla.LogAgentSourceId = las.LogAgentSourceId
            WHERE bla.IsActive = 1 AND bla.IsDeleted = 0
              AND las.IsActive = 1 AND las.IsDeleted = 0;
            """;

        // The reader is disposed before the connection, because the await using declarations are
        // released in reverse order.
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct)) {
            // The typed getters throw on NULL, so every selected column must be non-NULL;
            // LogAgentValueId must be a bigint and LogAgentSourceId an int for GetInt64 and
            // GetInt32 to succeed.
            results.Add(new BizTalkDiscoveryEnvironmentDto(
                LogAgentValueId: reader.GetInt64(reader.GetOrdinal("LogAgentValueId")),
                LogAgentName: reader.GetString(reader.GetOrdinal("LogAgentName")),
                EnvironmentDisplayName: reader.GetString(reader.GetOrdinal("EnvironmentDisplayName")),
                MgmtServerName: reader.GetString(reader.GetOrdinal("MgmtServerName")),
                MgmtDatabaseName: reader.GetString(reader.GetOrdinal("MgmtDatabaseName")),
                DTAServerName: reader.GetString(reader.GetOrdinal("DTAServerName")),
                DTADatabaseName: reader.GetString(reader.GetOrdinal("DTADatabaseName")),
                LogAgentSourceId: reader.GetInt32(reader.GetOrdinal("LogAgentSourceId"))));
        }

        // Logged at Debug because ResolveEnvironmentAsync calls this method on every public
        // operation.
        _logger.LogDebug("Discovered {Count} active BizTalk environment(s) for Web API", results.Count);
        return results;
    }

    /// <inheritdoc/>
    public async Task<List<BizTalkDiscoveryApplicationDto>> GetApplicationsAsync(
        long logAgentValueId,
        string term,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        (take, skip) = NormalizePaging(take, skip);

        // An unknown, inactive or deleted environment id fails here before any management query is
        // built, with KeyNotFoundException.
        var environment = await ResolveEnvironmentAsync(logAgentValueId, ct)
            ?? throw new KeyNotFoundException(
                $"No active BizTalk environment found with LogAgentValueId {logAgentValueId}.");
        // The scope supplies the database paths that QualifyManagementSql puts in front of the
        // bare BizTalk table names in the text below.
        var sqlScope = await ResolveSqlScopeAsync(environment, ct);

        // Queries run on the configuration database connection even though they read management
        // tables, which works because the table names are qualified with the scope path.
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        // Paging parameters are added after the branch because both query texts use them; only the
        // filtered query gets @Term.
        await using var cmd = connection.CreateCommand();

        // A null, empty or whitespace-only term means no filter, so the unfiltered query runs and
        // no @Term parameter is added.
        if (string.IsNullOrWhiteSpace(term)) {
            // Each count is a correlated subquery per application: receive locations are counted
            // through their receive port, and orchestrations, maps, schemas and pipelines through
            // their assembly's application. Rows are ordered by name so that OFFSET and FETCH
            // (which need an ORDER BY) page in a fixed order; with skip 20 and take 10, rows 21 to
            // 30 by name come back.
            cmd.CommandText = QualifyManagementSql("""
                SELECT
                    a.nID               AS ApplicationId,
                    a.nvcName           AS [Name],
                    a.nvcDescription    AS [Description],
                    (SELECT COUNT(*) FROM bts_receiveport           rp  WHERE rp.nApplicationID  = a.nID)  AS ReceivePortCount,
                    (SELECT COUNT(*) FROM adm_ReceiveLocation       rl
                        INNER JOIN bts_receiveport rp2 ON rl.ReceivePortId = rp2.nID
                        WHERE rp2.nApplicationID = a.nID)                                                              AS ReceiveLocationCount,
                    (SELECT COUNT(*) FROM bts_sendport              sp  WHERE sp.nApplicationID  = a.nID)             AS SendPortCount,
                    (SELECT COUNT(*) FROM bts_sendportgroup         spg WHERE spg.nApplicationID = a.nID)             AS SendPortGroupCount,
                    (SELECT COUNT(*) FROM bts_orchestration         o
                        INNER JOIN bts_assembly asm_o ON o.nAssemblyID = asm_o.nID
                        WHERE asm_o.nApplicationID = a.nID)                                                            AS OrchestrationCount,
                    (SELECT COUNT(*) FROM bt_MapSpec                m
                        INNER JOIN bts_assembly asm_m ON m.assemblyid = asm_m.nID
                        WHERE asm_m.nApplicationID = a.nID)                                                            AS MapCount,
                    (SELECT COUNT(*) FROM bt_DocumentSpec           d
                        INNER JOIN bts_assembly asm_d ON d.assemblyid = asm_d.nID
                        WHERE asm_d.nApplicationID = a.nID)                                                            AS SchemaCount,
                    (SELECT COUNT(*) FROM bts_pipeline              p
                        INNER JOIN bts_assembly asm_p ON p.nAssemblyID = asm_p.nID
                        WHERE asm_p.nApplicationID = a.nID)                                                            AS PipelineCount,
                    (SELECT COUNT(*) FROM bts_assembly              asm WHERE asm.nApplicationID = a.nID)             AS AssemblyCount,
                    (SELECT COUNT(*) FROM bts_application_reference r   WHERE r.nApplicationID = a.nID)               AS ReferencedApplicationCount
                FROM bts_application a
                ORDER BY a.nvcName
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """, sqlScope);
        } else {
            // Same projection as the unfiltered query, plus a contains match on the name: a term
            // of Order matches SalesOrders because the parameter is wrapped in % on both sides.
            cmd.CommandText = QualifyManagementSql("""
                SELECT
                    a.nID               AS ApplicationId,
                    a.nvcName           AS [Name],
                    a.nvcDescription    AS [Description],
                    (SELECT COUNT(*) FROM bts_receiveport           rp  WHERE rp.nApplicationID  = a.nID)  AS ReceivePortCount,
                    (SELECT COUNT(*) FROM adm_ReceiveLocation       rl
                        INNER JOIN bts_receiveport rp2 ON rl.ReceivePortId = rp2.nID
                        WHERE rp2.nApplicationID = a.nID)                                                              AS ReceiveLocationCount,
                    (SELECT COUNT(*) FROM bts_sendport              sp  WHERE sp.nApplicationID  = a.nID)             AS SendPortCount,
                    (SELECT COUNT(*) FROM bts_sendportgroup         spg WHERE spg.nApplicationID = a.nID)             AS SendPortGroupCount,
                    (SELECT COUNT(*) FROM bts_orchestration         o
                        INNER JOIN bts_assembly asm_o ON o.nAssemblyID = asm_o.nID
                        WHERE asm_o.nApplicationID = a.nID)                                                            AS OrchestrationCount,
                    (SELECT COUNT(*) FROM bt_MapSpec                m
                        INNER JOIN bts_assembly asm_m ON m.assemblyid = asm_m.nID
                        WHERE asm_m.nApplicationID = a.nID)                                                            AS MapCount,
                    (SELECT COUNT(*) FROM bt_DocumentSpec           d
                        INNER JOIN bts_assembly asm_d ON d.assemblyid = asm_d.nID
                        WHERE asm_d.nApplicationID = a.nID)                                                            AS SchemaCount,
                    (SELECT COUNT(*) FROM bts_pipeline              p
                        INNER JOIN bts_assembly asm_p ON p.nAssemblyID = asm_p.nID
                        WHERE asm_p.nApplicationID = a.nID)                                                            AS PipelineCount,
                    (SELECT COUNT(*) FROM bts_assembly              asm WHERE asm.nApplicationID = a.nID)             AS AssemblyCount,
                    (SELECT COUNT(*) FROM bts_application_reference r   WHERE r.nApplicationID = a.nID)               AS ReferencedApplicationCount
                FROM bts_application a
                WHERE a.nvcName LIKE N'%' + @Term + N'%'
                ORDER BY a.nvcName
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """, sqlScope);
            // The term goes in as a typed NVarChar(256) parameter, not by concatenation into the
            // SQL text.
            cmd.Parameters.Add(new SqlParameter("@Term", SqlDbType.NVarChar, 256) { Value = term });
        }

        // Values come from NormalizePaging at the top of the method, not from the raw arguments.
        cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = skip });
        cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = take });

        // Row-to-DTO mapping is shared with other callers through ReadApplicationSummariesAsync,
        // so both query texts must keep the same column aliases.
        return await ReadApplicationSummariesAsync(cmd, ct);
    }

    /// <inheritdoc/>
    public async Task<List<BizTalkDiscoveryRecommendationDto>> GetRecommendationsAsync(
        long logAgentValueId,
        string applicationName,
        BizTalkRuntimeEvidenceBounds? runtimeEvidenceBounds = null,
        CancellationToken ct = default)
    {
        // Both an unknown environment and an unknown application end in KeyNotFoundException here,
        // unlike BuildTopologyGraphAsync, which returns null for an unknown application.
        var environment = await ResolveEnvironmentAsync(logAgentValueId, ct)
            ?? throw new KeyNotFoundException(
                $"No active BizTalk environment found with LogAgentValueId {logAgentValueId}.");
        var sqlScope = await ResolveSqlScopeAsync(environment, ct);
        // The overview supplies the artifact counts; the runtime query below runs only after the
        // application is confirmed to exist.
        var overview = await GetApplicationOverviewAsync(sqlScope, applicationName, ct)
            ?? throw new KeyNotFoundException(
                $"No BizTalk application found with name '{applicationName}'.");

        // Passing null bounds uses the default bounds, the same fallback BuildTopologyGraphAsync
        // applies.
        var runtimeBounds = runtimeEvidenceBounds ?? ResolveDefaultRuntimeEvidenceBounds();
        var runtimeEvidence = await QueryRuntimeEvidenceAsync(sqlScope, applicationName, runtimeBounds, ct);
        // Counting and tracking evidence are gathered first and then handed to the static
        // evaluator, which does no I/O.
        return EvaluateRecommendations(overview, runtimeEvidence);
    }

    /// <summary>
    /// Evaluates diagram type recommendations based on application artifact density and the resolved runtime evidence result.
    /// <para>
    /// <b>Rules</b><br/>
    /// Context — any artifact present. Container — orchestrations OR bidirectional port flow.
    /// Component — 3+ artifacts (aligned with <see cref="ComponentArtifactThreshold"/>).
    /// Dynamic — runtime status from <paramref name="runtimeEvidence"/>.
    /// Item — never auto-recommended.
    /// </para>
    /// <para>
    /// <b>Dynamic rule</b><br/>
    /// Dynamic is recommended when the runtime evidence reports activity.
    /// </para>
    /// </summary>
    /// <param name="app">Application overview with artifact counts (from <see cref="GetApplicationOverviewAsync"/>).</param>
    /// <param name="runtimeEvidence">Resolved runtime evidence state for the current request.</param>
    /// <returns>Ordered type recommendations.</returns>
    public static List<BizTalkDiscoveryRecommendationDto> EvaluateRecommendations(
        BizTalkDiscoveryApplicationDto app,
        BizTalkRuntimeEvidenceQueryResult runtimeEvidence) {
        // Always returns four entries in a fixed order, Context, Container, Component, Dynamic; no
        // Item entry is produced.
        var recommendations = new List<BizTalkDiscoveryRecommendationDto>();

        // This total leaves out receive locations and send port groups but includes referenced
        // applications. An application whose only content is two references still gets Context
        // recommended.
        var totalArtifacts = app.ReceivePortCount + app.SendPortCount + app.OrchestrationCount
                             + app.MapCount + app.SchemaCount + app.PipelineCount + app.AssemblyCount
                             + app.ReferencedApplicationCount;
        var hasAnyArtifacts = totalArtifacts > 0;
        // Only the Dynamic entry carries a runtime status; the three count-based entries pass
        // null.
        recommendations.Add(new BizTalkDiscoveryRecommendationDto(
            "Context",
            hasAnyArtifacts,
            hasAnyArtifacts
                ? "Application has artifacts and/or referenced applications."
                : "Application has no artifacts — Context diagram has minimal value.",
            RuntimeEvidenceStatus: null));

        var hasOrchestrations = app.OrchestrationCount > 0;
        // Needs at least one receive port and one send port. With 1 receive port, 1 send port and
        // nothing else, Container is recommended even without orchestrations.
        var hasBidirectionalPortFlow = app.ReceivePortCount > 0 && app.SendPortCount > 0;
        var isContainerRecommended = hasOrchestrations || hasBidirectionalPortFlow;
        recommendations.Add(new BizTalkDiscoveryRecommendationDto(
            "Container",
            isContainerRecommended,
            isContainerRecommended
                ? "Application has clear internal processing boundaries (orchestrations or bidirectional port flow)."
                : "No clear internal processing boundaries — Container diagram not recommended.",
            RuntimeEvidenceStatus: null));

        // Differs from the Context total: it adds receive locations and send port groups and drops
        // referenced applications. For 1 receive port, 1 send port and nothing else the count is
        // 2, below the threshold of 3, so Component is not recommended.
        var componentArtifactCount = app.ReceivePortCount + app.ReceiveLocationCount + app.SendPortCount
                                     + app.SendPortGroupCount + app.OrchestrationCount + app.MapCount
                                     + app.SchemaCount + app.PipelineCount + app.AssemblyCount;
        // At or above the threshold counts, so exactly 3 artifacts is enough.
        var isComponentRecommended = componentArtifactCount >= ComponentArtifactThreshold;
        recommendations.Add(new BizTalkDiscoveryRecommendationDto(
            "Component",
            isComponentRecommended,
            isComponentRecommended
                ? $"Application has {componentArtifactCount} artifacts — Component diagram provides useful detail."
                : $"Application has only {componentArtifactCount} artifact(s) — Component diagram not recommended.",
            RuntimeEvidenceStatus: null));

        // Recommended exactly when the evidence reports activity; a skipped or empty evidence
        // result therefore yields false, with the reason text taken from the evidence.
        recommendations.Add(new BizTalkDiscoveryRecommendationDto(
            "Dynamic",
            runtimeEvidence.HasActivity,
            BuildDynamicRecommendationReason(runtimeEvidence),
            runtimeEvidence.ToStatusDto()));

        return recommendations;
    }

    /// <summary>
    /// Backward-compatible helper that builds a default runtime evidence result from a simple boolean signal.
    /// </summary>
    /// <param name="app">Application overview with artifact counts.</param>
    /// <param name="hasDtaActivity">Whether the caller determined runtime evidence is available.</param>
    /// <returns>Ordered type recommendations.</returns>
    public static List<BizTalkDiscoveryRecommendationDto> EvaluateRecommendations(BizTalkDiscoveryApplicationDto app,
        bool hasDtaActivity) {
        // Uses the same default bounds as the async paths, so the synthetic result looks like a
        // real one to the evaluator.
        var runtimeBounds = ResolveDefaultRuntimeEvidenceBounds();
        var runtimeEvidence = new BizTalkRuntimeEvidenceQueryResult(
            Bounds: runtimeBounds,
            HasActivity: hasDtaActivity,
            TrackingRowCount: hasDtaActivity ? 1 : 0,
            SaturatedAtTake: false,
            Result: hasDtaActivity ? "Available" : "NoEvidence",
            Reason: hasDtaActivity ? null : BuildDynamicSkipReason(runtimeBounds));

        return EvaluateRecommendations(app, runtimeEvidence);
    }

    /// <inheritdoc/>
    public async Task<BizTalkTopologyGraphDto?> BuildTopologyGraphAsync(
        long logAgentValueId,
        string applicationName,
        bool includeReferencedApplications,
        BizTalkRuntimeEvidenceBounds? runtimeEvidenceBounds = null,
        bool includeRuntimeEvidence = true,
        CancellationToken ct = default) {
        // A missing or inactive environment throws, but a missing application further down returns
        // null, so callers must handle both outcomes.
        var environment = await ResolveEnvironmentAsync(logAgentValueId, ct)
            ?? throw new KeyNotFoundException($"BizTalk environment with LogAgentValueId={logAgentValueId} not found or inactive.");
        var sqlScope = await ResolveSqlScopeAsync(environment, ct);

        // The overview both confirms that the application exists and provides the description
        // shown on the application node and on the graph.
        var overview = await GetApplicationOverviewAsync(sqlScope, applicationName, ct);
        if (overview == null) {
            return null;
        }

        var nodes = new List<BizTalkTopologyNodeDto>();
        var edges = new List<BizTalkTopologyEdgeDto>();

        // The application node id is built from the sanitized name, so other helpers can refer to
        // it by the same prefix.
        var appNodeId = "app_" + Sanitize(applicationName);
        nodes.Add(new BizTalkTopologyNodeDto { Id = appNodeId, NodeType = "Application", Label = applicationName, Description = overview.Description });

        // A blank display name falls back to the management database name, which then appears in
        // the label, the GroupName property and the node id.
        var environmentName = string.IsNullOrWhiteSpace(environment.EnvironmentDisplayName) ? environment.MgmtDatabaseName : environment.EnvironmentDisplayName;
        // CreateUniqueNodeId checks the id against nodes already in the list, here only the
        // application node, so the two ids stay distinct.
        var infraNodeId = CreateUniqueNodeId(nodes, "bts_" + Sanitize(environmentName));
        nodes.Add(new BizTalkTopologyNodeDto {
            Id = infraNodeId,
            NodeType = "BizTalkServer",
            Label = $"BizTalk Server ({environmentName})",
            Description = "Central integration and mediation hub",
            Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                ["GroupName"] = environmentName,
                ["ManagementDatabase"] = environment.MgmtDatabaseName,
                ["ManagementServer"] = environment.MgmtServerName,
            }
        });
        // Every artifact helper below attaches to this infrastructure node through
        // integrationAnchorNodeId, not to the application node.
        edges.Add(new BizTalkTopologyEdgeDto { SourceId = appNodeId, TargetId = infraNodeId, EdgeType = "integrates-via", Label = "integrates via" });
        var integrationAnchorNodeId = infraNodeId;

        // When referenced applications are included, the id list also holds their ids, so the
        // artifact queries below collect their artifacts too.
        var applicationIds = await ResolveApplicationIdsAsync(sqlScope, applicationName, includeReferencedApplications, ct);
        // An empty id list discards the two nodes already built and returns the same null as an
        // unknown application.
        if (applicationIds.Count == 0) {
            return null;
        }

        // Node-adding steps run first, one query per artifact kind, each linking new nodes to the
        // anchor.
        await AddReceivePortNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddReceiveLocationNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddSendPortNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddSendPortGroupNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddOrchestrationNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddMapNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddSchemaNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddPipelineNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        // The edge steps come after all nodes exist; those that take only the node and edge lists
        // can link nodes already present, so moving them above the node steps would leave them
        // with nothing to connect.
        AddReceivePortLocationMembershipEdges(nodes, edges);
        await AddSendPortGroupMembershipEdgesAsync(nodes, edges, sqlScope, applicationIds, ct);
        await AddOrchestrationBindingEdgesAsync(nodes, edges, sqlScope, applicationIds, ct);
        AddPipelineUsageEdges(nodes, edges);
        AddMapSchemaMembershipEdges(nodes, edges);
        await AddReceivePortMapBindingEdgesAsync(nodes, edges, sqlScope, applicationIds, ct);
        await AddSendPortMapBindingEdgesAsync(nodes, edges, sqlScope, applicationIds, ct);
        AddPipelineMessageTypeEdges(nodes, edges);
        AddSubscriptionRoutingEdges(nodes, edges);

        // Referenced applications become nodes linked from the infrastructure anchor with a
        // references edge; their ids use the same app_ prefix as the main application node.
        if (includeReferencedApplications) {
            var referencedNames = await GetReferencedApplicationNamesAsync(sqlScope, applicationName, ct);
            foreach (var refName in referencedNames) {
                var refNodeId = "app_" + Sanitize(refName);
                nodes.Add(new BizTalkTopologyNodeDto { Id = refNodeId, NodeType = "ReferencedApplication", Label = refName });
                edges.Add(new BizTalkTopologyEdgeDto { SourceId = integrationAnchorNodeId, TargetId = refNodeId, EdgeType = "references", Label = "references" });
            }
        }

        // The counts logged here are the lists' sizes at this point, before runtime evidence and
        // environment properties are stamped.
        _logger.LogInformation(
            "Built topology graph for '{Application}': {NodeCount} nodes, {EdgeCount} edges",
            applicationName, nodes.Count, edges.Count);

        var runtimeBounds = runtimeEvidenceBounds ?? ResolveDefaultRuntimeEvidenceBounds();
        // When runtime evidence is not wanted, no tracking query runs and a Skipped result stands
        // in, which reports no activity.
        var runtimeEvidence = includeRuntimeEvidence
            ? await QueryRuntimeEvidenceAsync(sqlScope, applicationName, runtimeBounds, ct)
            : BuildSkippedRuntimeEvidenceResult(runtimeBounds);

        // Stamping runs after every node and edge exists, including referenced applications, so
        // all of them receive the evidence and environment values.
        StampRuntimeEvidence(applicationName, nodes, edges, runtimeEvidence);
        StampEnvironmentProperties(nodes, environment);
        // Graph-level properties start from the evidence result; the two environment ids are then
        // written in invariant culture so the digits do not depend on the server's locale.
        var properties = CreateRuntimeEvidenceProperties(runtimeEvidence);
        properties[EnvironmentLogAgentValueIdPropertyKey] = logAgentValueId.ToString(CultureInfo.InvariantCulture);
        properties[EnvironmentLogAgentSourceIdPropertyKey] = environment.LogAgentSourceId.ToString(CultureInfo.InvariantCulture);

        return new BizTalkTopologyGraphDto {
            ApplicationName = applicationName,
            Description = overview.Description,
            IncludesReferencedApplications = includeReferencedApplications,
            Properties = properties,
            Nodes = nodes,
            Edges = edges
        };
    }

    /// <summary>
    /// Creates a case-insensitive dictionary for nodes that have none and overwrites the five
    /// environment keys on nodes that do, so repeated calls leave the same values.
    /// </summary>
    private static void StampEnvironmentProperties(ICollection<BizTalkTopologyNodeDto> nodes,
        BizTalkDiscoveryEnvironmentDto environment) {
        foreach (var node in nodes) {
            node.Properties ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            node.Properties[EnvironmentDisplayNamePropertyKey] = environment.EnvironmentDisplayName;
            node.Properties[EnvironmentMgmtServerNamePropertyKey] = environment.MgmtServerName;
            node.Properties[EnvironmentMgmtDatabaseNamePropertyKey] = environment.MgmtDatabaseName;
            node.Properties[EnvironmentDtaServerNamePropertyKey] = environment.DTAServerName;
            node.Properties[EnvironmentDtaDatabaseNamePropertyKey] = environment.DTADatabaseName;
        }
    }

    /// <summary>
    /// Used when the Dynamic diagram was not requested: HasActivity is false and the row count is
    /// zero, so Dynamic is not recommended and no tracking database is touched.
    /// </summary>
    private static BizTalkRuntimeEvidenceQueryResult BuildSkippedRuntimeEvidenceResult(
        BizTalkRuntimeEvidenceBounds runtimeEvidenceBounds) {
        return new BizTalkRuntimeEvidenceQueryResult(
            Bounds: runtimeEvidenceBounds,
            HasActivity: false,
            TrackingRowCount: 0,
            SaturatedAtTake: false,
            Result: "Skipped",
            Reason: "Dynamic diagram type was not selected for generation.");
    }

    // ── Private helpers ────────────────────────────────────────────────────────

    private async Task<BizTalkDiscoveryEnvironmentDto?> ResolveEnvironmentAsync(
        long logAgentValueId, CancellationToken ct) {
        // Re-queries all active environments on every call and picks the first match by id; the
        // result is null when the id is unknown or filtered out as inactive or deleted.
        var environments = await GetActiveEnvironmentsAsync(ct);
        return environments.FirstOrDefault(e => e.LogAgentValueId == logAgentValueId);
    }

    /// <summary>
    /// Only management table names are rewritten; the SQL must not refer to tracking tables, since
    /// those would stay unqualified.
    /// </summary>
    private static string QualifyManagementSql(string sql, BizTalkSqlScope sqlScope) {
        return QualifySqlTableReferences(sql, sqlScope.MgmtDatabasePath, MgmtTableNames);
    }

    /// <summary>
    /// Two passes: management table names first, then tracking table names on the result, so one
    /// statement can join both databases through the configuration connection.
    /// </summary>
    private static string QualifyRuntimeSql(string sql, BizTalkSqlScope sqlScope) {
        var qualifiedMgmtSql = QualifySqlTableReferences(sql, sqlScope.MgmtDatabasePath, MgmtTableNames);
        return QualifySqlTableReferences(qualifiedMgmtSql, sqlScope.DtaDatabasePath, DtaTableNames);
    }

}
