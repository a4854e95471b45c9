/*
 * Reads active integration environments from the configuration database. For one chosen
 * environment it then lists applications with per-type artifact counts, recommends diagram types,
 * and builds a node-and-edge topology graph. Every public operation first resolves the environment
 * by its log agent value id and turns it into a SQL scope, then runs management-table queries over
 * the configuration connection after rewriting their table names to that scope. Topology building
 * adds all artifact nodes before any edge pass, then attaches runtime evidence and environment
 * properties, and masks descriptions last. Recommendation logic is a pure static evaluation over
 * counts that are already loaded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Runtime BizTalk discovery and architecture metadata service for Gallerel.WebAPICore.
/// </summary>
public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
{
    /// <summary>
    /// Minimum combined count of receive ports, receive locations, send ports, send port groups,
    /// orchestrations, maps, schemas, pipelines and assemblies at which a Component diagram is
    /// recommended. It is public so the same threshold can be checked outside the class. For
    /// example, one receive port, one receive location and one send port make 3, which meets it.
    /// </summary>
    public const int ComponentArtifactThreshold = 3;

    private const string WebApiApplicationName = "Gallerel.WebAPICore.BizTalk";
    private const string WebApiDtaApplicationName = "Gallerel.WebAPICore.BizTalk.DTA";
    /// <summary>
    /// StampEnvironmentProperties writes these five keys onto every topology node, so a node still
    /// carries its environment when it is read outside the graph.
    /// </summary>
    private const string EnvironmentDisplayNamePropertyKey = "BizTalk.Environment.DisplayName";
    private const string EnvironmentMgmtServerNamePropertyKey = "BizTalk.Environment.MgmtServerName";
    private const string EnvironmentMgmtDatabaseNamePropertyKey = "BizTalk.Environment.MgmtDatabaseName";
    private const string EnvironmentDtaServerNamePropertyKey = "BizTalk.Environment.DtaServerName";
    private const string EnvironmentDtaDatabaseNamePropertyKey = "BizTalk.Environment.DtaDatabaseName";
    /// <summary>
    /// These two keys are written only into the graph-level properties, as invariant-culture
    /// strings of the environment's ids.
    /// </summary>
    private const string EnvironmentLogAgentValueIdPropertyKey = "BizTalk.Environment.LogAgentValueId";
    private const string EnvironmentLogAgentSourceIdPropertyKey = "BizTalk.Environment.LogAgentSourceId";
    /// <summary>
    /// Connection string for the configuration database. Every query in this class is sent over a
    /// connection built from it, including those aimed at management tables.
    /// </summary>
    private readonly string _configConnectionString;
    private readonly ILogger<BizTalkDiscoveryService> _logger;
    private const int TopologyMaxItems = 10_000;

    /// <summary>Edge property storing a party's stable match key (scheme/value).</summary>
    public const string ExternalPartyKeyPropertyKey = "BizTalk.ExternalParty.Key";
    /// <summary>Edge property storing a shared key for grouping parties.</summary>
    internal const string ExternalPartyGroupKeyPropertyKey = "BizTalk.ExternalParty.GroupKey";
    /// <summary>Edge property storing the display label of the party group.</summary>
    internal const string ExternalPartyGroupLabelPropertyKey = "BizTalk.ExternalParty.GroupLabel";
    /// <summary>Edge property storing a suggested system name for AI analysis.</summary>
    internal const string ExternalPartySuggestedSystemNamePropertyKey = "BizTalk.ExternalParty.SuggestedSystemName";
    /// <summary>Edge property marking whether a party edge is a self-communication loopback.</summary>
    internal const string ExternalPartyIsLoopbackPropertyKey = "BizTalk.ExternalParty.IsLoopback";
    /// <summary>Edge type for a self-communication loopback link.</summary>
    public const string LoopbackEdgeType = "loopback";
    /// <summary>Edge property storing a human-readable short name for a party.</summary>
    internal const string ExternalPartyShortNamePropertyKey = "BizTalk.ExternalParty.ShortName";
    /// <summary>Edge property storing the raw member URIs that resolved into a shared port node.</summary>
    internal const string ExternalPartyMembersPropertyKey = "BizTalk.ExternalParty.Members";
    /// <summary>
    /// Joins the raw member URIs stored under the members property, so several URIs fit in one
    /// string value.
    /// </summary>
    internal const string ExternalPartyMemberSeparator = "\n";

    /// <summary>
    /// The snapshot's value is read once here and the connection string is kept for the lifetime of
    /// this instance.
    /// </summary>
    public BizTalkDiscoveryService(
        IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStrings,
        ILogger<BizTalkDiscoveryService> logger)
    {
        ArgumentNullException.ThrowIfNull(connectionStrings);
        // A null connection string fails construction at once rather than on the first query.
        _configConnectionString =
            connectionStrings.Value.GallerelConfigDatabaseConnectionString
            ?? throw new InvalidOperationException("GallerelConfigDatabaseConnectionString is not configured.");
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <inheritdoc />
    public async Task<List<BizTalkDiscoveryEnvironmentDto>> GetActiveEnvironmentsAsync(CancellationToken ct = default)
    {
        var results = new List<BizTalkDiscoveryEnvironmentDto>();

        // A fresh connection is opened per call and disposed by the await using, so no connection
        // state is shared between calls.
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        await using var cmd = connection.CreateCommand();
        // LogAgentName and EnvironmentDisplayName both come from the same source name column. An
        // environment counts as active only when both its agent row and its source row are active
        // and not deleted.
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

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        // GetString throws on a NULL column, so a row with a NULL server or database name fails
        // the whole call rather than being skipped.
        while (await reader.ReadAsync(ct))
        {
            // LogAgentValueId is read as a 64-bit value and LogAgentSourceId as a 32-bit value, so
            // the column types must match those widths.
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

        _logger.LogDebug(
            "Discovered {Count} active BizTalk environment(s) for Web API",
            results.Count);

        return results;
    }

    /// <inheritdoc />
    public async Task<List<BizTalkDiscoveryApplicationDto>> GetApplicationsAsync(
        long logAgentValueId,
        string? term,
        int take,
        int skip,
        CancellationToken ct = default)
    {
        (take, skip) = NormalizePaging(take, skip);

        // The environment lookup re-reads the full active list and throws KeyNotFoundException
        // when the id is unknown or inactive.
        var environment = await ResolveEnvironmentAsync(logAgentValueId, ct)
            ?? throw new KeyNotFoundException($"No active BizTalk environment found with LogAgentValueId {logAgentValueId}.");
        // The scope carries the management and DTA database paths that the qualification step uses
        // to rewrite table names in the SQL below.
        var sqlScope = await ResolveSqlScopeAsync(environment, ct);

        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        await using var cmd = connection.CreateCommand();

        // A null, empty or whitespace term lists every application; any other term filters names
        // by substring.
        if (string.IsNullOrWhiteSpace(term))
        {
            // Each count is a correlated subquery per application. Orchestrations, maps, schemas
            // and pipelines are counted through the application of their assembly, and receive
            // locations through the application of their receive port. SQL Server requires ORDER
            // BY for OFFSET/FETCH, and ordering by name fixes the page contents: skip 20 and take
            // 10 return the 21st to 30th names.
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
        }
        else
        {
            // This is the same projection as the unfiltered query with a contains filter added.
            // The term is wrapped in % on both sides inside SQL and bound as a parameter rather
            // than concatenated into the command text.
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

            // Only the filtered query declares @Term, typed as NVarChar of length 256.
            cmd.Parameters.Add(new SqlParameter("@Term", SqlDbType.NVarChar, 256) { Value = term });
        }

        // Skip and take hold the normalized values and are bound for both query shapes.
        cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = skip });
        cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = take });

        return await ReadApplicationSummariesAsync(cmd, ct);
    }

    /// <inheritdoc />
    public async Task<List<BizTalkDiscoveryRecommendationDto>> GetRecommendationsAsync(
        long logAgentValueId,
        string applicationName,
        BizTalkRuntimeEvidenceBounds? runtimeEvidenceBounds = null,
        bool includeRuntimeEvidence = false,
        CancellationToken ct = default)
    {
        // Unlike the topology call, an unknown application here throws instead of returning null.
        var environment = await ResolveEnvironmentAsync(logAgentValueId, ct)
            ?? throw new KeyNotFoundException($"No active BizTalk environment found with LogAgentValueId {logAgentValueId}.");
        var sqlScope = await ResolveSqlScopeAsync(environment, ct);

        // The overview supplies the same per-type counts as the listing, and
        // EvaluateRecommendations reads them.
        var app = await GetApplicationOverviewAsync(sqlScope, applicationName, ct);
        if (app is null)
        {
            throw new KeyNotFoundException($"No BizTalk application found with name '{applicationName}'.");
        }

        // The default bounds apply when none are given. Runtime evidence is queried only on
        // request, which is off by default here; otherwise a Skipped result is passed on so the
        // Dynamic entry still states why it was not recommended.
        var bounds = runtimeEvidenceBounds ?? ResolveDefaultRuntimeEvidenceBounds();
        var runtimeEvidence = includeRuntimeEvidence
            ? await QueryRuntimeEvidenceAsync(sqlScope, applicationName, bounds, ct)
            : BuildSkippedRuntimeEvidenceResult(bounds);

        return EvaluateRecommendations(app, runtimeEvidence);
    }

    /// <summary>
    /// Pure evaluation of diagram recommendations from pre-loaded application metadata.
    /// This method does no I/O and is intentionally static for unit testing.
    /// </summary>
    public static List<BizTalkDiscoveryRecommendationDto> EvaluateRecommendations(
        BizTalkDiscoveryApplicationDto app,
        BizTalkRuntimeEvidenceQueryResult runtimeEvidence)
    {
        // Always returns exactly four entries in a fixed order: Context, Container, Component,
        // Dynamic.
        var recommendations = new List<BizTalkDiscoveryRecommendationDto>();

        // The Context total counts referenced applications but not receive locations or send port
        // groups. An application whose only link is one referenced application therefore still
        // gets a Context diagram.
        var totalArtifacts = app.ReceivePortCount + app.SendPortCount + app.OrchestrationCount
            + app.MapCount + app.SchemaCount + app.PipelineCount + app.AssemblyCount
            + app.ReferencedApplicationCount;

        var hasContext = totalArtifacts > 0;
        // Recommended is false only when every counted total is zero.
        recommendations.Add(new BizTalkDiscoveryRecommendationDto(
            DiagramType: "Context",
            IsSuitable: hasContext,
            Reason: hasContext
                ? "Application has artifacts and/or referenced applications."
                : "Application has no artifacts — Context diagram has minimal value."));

        // Container needs either an orchestration or at least one receive port and one send port.
        // For example, two receive ports with no send port and no orchestration are not
        // recommended.
        var hasOrchestrations = app.OrchestrationCount > 0;
        var hasBothPortTypes = app.ReceivePortCount > 0 && app.SendPortCount > 0;
        var containerRecommended = hasOrchestrations || hasBothPortTypes;
        recommendations.Add(new BizTalkDiscoveryRecommendationDto(
            DiagramType: "Container",
            IsSuitable: containerRecommended,
            Reason: containerRecommended
                ? "Application has clear internal processing boundaries (orchestrations or bidirectional port flow)."
                : "No clear internal processing boundaries — Container diagram not recommended."));

        // This total leaves out referenced applications and adds receive locations and send port
        // groups. With 2 receive locations, 1 receive port and 1 send port it is 4, so Component
        // is recommended and the reason suggests 2 + 1 = 3 diagrams.
        var totalComponentArtifacts = app.ReceivePortCount + app.ReceiveLocationCount + app.SendPortCount
            + app.SendPortGroupCount + app.OrchestrationCount + app.MapCount + app.SchemaCount
            + app.PipelineCount + app.AssemblyCount;
        var hasSignificantInternalStructure = totalComponentArtifacts >= ComponentArtifactThreshold;
        recommendations.Add(new BizTalkDiscoveryRecommendationDto(
            DiagramType: "Component",
            IsSuitable: hasSignificantInternalStructure,
            Reason: hasSignificantInternalStructure
                ? $"Application has {totalComponentArtifacts} artifacts — one Component diagram per receive location and send port ({app.ReceiveLocationCount + app.SendPortCount}) provides useful detail."
                : $"Application has only {totalComponentArtifacts} artifact(s) — Component diagrams not recommended."));

        // Dynamic depends only on whether the runtime evidence showed activity. A skipped or empty
        // query gives false, and the evidence status travels with the entry.
        recommendations.Add(new BizTalkDiscoveryRecommendationDto(
            DiagramType: "Dynamic",
            IsSuitable: runtimeEvidence.HasActivity,
            Reason: BuildDynamicRecommendationReason(runtimeEvidence),
            RuntimeEvidence: runtimeEvidence.ToStatusDto()));

        return recommendations;
    }

    /// <summary>
    /// Backwards-compatible overload retained for unit tests and older callers.
    /// </summary>
    public static List<BizTalkDiscoveryRecommendationDto> EvaluateRecommendations(
        BizTalkDiscoveryApplicationDto app,
        bool hasDtaActivity)
    {
        // Builds an evidence result with the same positional shape as the skipped one from a
        // single flag. With activity it has 1 as the third argument, status Available and no
        // reason; without activity it has 0, status NoEvidence and the skip reason for the default
        // bounds.
        var bounds = ResolveDefaultRuntimeEvidenceBounds();
        var runtimeEvidence = new BizTalkRuntimeEvidenceQueryResult(
            bounds,
            hasDtaActivity,
            hasDtaActivity ? 1 : 0,
            false,
            hasDtaActivity ? "Available" : "NoEvidence",
            hasDtaActivity ? null : BuildDynamicSkipReason(bounds));

        return EvaluateRecommendations(app, runtimeEvidence);
    }

    /// <inheritdoc />
    public async Task<BizTalkTopologyGraphDto?> BuildTopologyGraphAsync(
        long logAgentValueId,
        string applicationName,
        bool includeReferencedApplications,
        BizTalkRuntimeEvidenceBounds? runtimeEvidenceBounds = null,
        bool includeRuntimeEvidence = true,
        CancellationToken ct = default)
    {
        // An unknown or inactive environment id throws, but an unknown application below returns
        // null.
        var environment = await ResolveEnvironmentAsync(logAgentValueId, ct)
            ?? throw new KeyNotFoundException($"BizTalk environment with LogAgentValueId={logAgentValueId} not found or inactive.");
        var sqlScope = await ResolveSqlScopeAsync(environment, ct);

        var overview = await GetApplicationOverviewAsync(sqlScope, applicationName, ct);
        if (overview is null)
        {
            return null;
        }

        var nodes = new List<BizTalkTopologyNodeDto>();
        var edges = new List<BizTalkTopologyEdgeDto>();

        // The application node is added first, so its id is used unchanged. The server node id
        // then goes through CreateUniqueNodeId against the nodes already present, which avoids
        // clashing with it.
        var appNodeId = $"app_{Sanitize(applicationName)}";
        // This description is stored unmasked for now; RedactDescriptions replaces it at the end.
        nodes.Add(new BizTalkTopologyNodeDto
        {
            Id = appNodeId,
            NodeType = "Application",
            Label = applicationName,
            Description = overview.Description
        });

        // A blank display name falls back to the management database name, which then feeds the
        // label, the node id and the GroupName property.
        var environmentLabel = string.IsNullOrWhiteSpace(environment.EnvironmentDisplayName)
            ? environment.MgmtDatabaseName
            : environment.EnvironmentDisplayName;

        var integrationNodeId = CreateUniqueNodeId(nodes, $"bts_{Sanitize(environmentLabel)}");

        nodes.Add(new BizTalkTopologyNodeDto
        {
            Id = integrationNodeId,
            NodeType = "BizTalkServer",
            Label = $"BizTalk Server ({environmentLabel})",
            Description = "Central integration and mediation hub",
            Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                ["GroupName"] = environmentLabel,
                ["ManagementDatabase"] = environment.MgmtDatabaseName,
                ["ManagementServer"] = environment.MgmtServerName
            }
        });

        edges.Add(new BizTalkTopologyEdgeDto
        {
            SourceId = appNodeId,
            TargetId = integrationNodeId,
            EdgeType = "integrates-via",
            Label = "integrates via"
        });

        // Every artifact node and every referenced-application edge hangs off the server node.
        var integrationAnchorNodeId = integrationNodeId;

        // The ids include referenced applications when requested. An empty result returns null,
        // discarding the two nodes already built.
        var applicationIds = await ResolveApplicationIdsAsync(sqlScope, applicationName, includeReferencedApplications, ct);

        if (applicationIds.Count == 0)
        {
            return null;
        }

        // Node passes run before the edge passes. The synchronous edge passes receive only the
        // node and edge lists, so they can link only nodes that already exist.
        await AddReceivePortNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddReceiveLocationNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddSendPortNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddSendPortGroupNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddOrchestrationNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddMapNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddSchemaNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);
        await AddPipelineNodesAsync(nodes, edges, integrationAnchorNodeId, sqlScope, applicationIds, ct);

        // The edge passes mix in-memory passes with queries for send port group membership,
        // orchestration bindings and port map bindings. MarkLoopbackParties runs last so that
        // every edge built above exists when it runs.
        AddReceivePortLocationMembershipEdges(nodes, edges);
        await AddSendPortGroupMembershipEdgesAsync(nodes, edges, sqlScope, applicationIds, ct);
        await AddOrchestrationBindingEdgesAsync(nodes, edges, sqlScope, applicationIds, ct);
        AddPipelineUsageEdges(nodes, edges);
        AddMapSchemaMembershipEdges(nodes, edges);
        await AddReceivePortMapBindingEdgesAsync(nodes, edges, sqlScope, applicationIds, ct);
        await AddSendPortMapBindingEdgesAsync(nodes, edges, sqlScope, applicationIds, ct);
        AddPipelineMessageTypeEdges(nodes, edges);
        AddSubscriptionRoutingEdges(nodes, edges);
        MarkLoopbackParties(nodes, edges);

        // Referenced-application nodes are added after all the edge passes, so none of those
        // passes link them. Each one gets only a references edge from the server node.
        if (includeReferencedApplications)
        {
            var referencedNames = await GetReferencedApplicationNamesAsync(sqlScope, applicationName, ct);
            foreach (var refName in referencedNames)
            {
                var refNodeId = $"app_{Sanitize(refName)}";
                nodes.Add(new BizTalkTopologyNodeDto
                {
                    Id = refNodeId,
                    NodeType = "ReferencedApplication",
                    Label = refName
                });
                // The edge source is the server node rather than the application node.
                edges.Add(new BizTalkTopologyEdgeDto
                {
                    SourceId = integrationAnchorNodeId,
                    TargetId = refNodeId,
                    EdgeType = "references",
                    Label = "references"
                });
            }
        }

        _logger.LogInformation(
            "Built topology graph for '{Application}': {NodeCount} nodes, {EdgeCount} edges",
            applicationName, nodes.Count, edges.Count);

        // Runtime evidence is queried by default here, unlike for recommendations, and the default
        // bounds apply when none are given.
        var bounds = runtimeEvidenceBounds ?? ResolveDefaultRuntimeEvidenceBounds();
        var runtimeEvidence = includeRuntimeEvidence
            ? await QueryRuntimeEvidenceAsync(sqlScope, applicationName, bounds, ct)
            : BuildSkippedRuntimeEvidenceResult(bounds);
        // Evidence and environment values are stamped before masking. Masking runs only after
        // every node exists, so referenced-application nodes are masked too.
        StampRuntimeEvidence(applicationName, nodes, edges, runtimeEvidence);
        StampEnvironmentProperties(nodes, environment);
        RedactDescriptions(nodes);

        // Graph properties start from the runtime evidence properties, and the two id keys are
        // then set with the invariant culture, so 12345 is written as "12345" whatever the server
        // culture is.
        var topologyProperties = CreateRuntimeEvidenceProperties(runtimeEvidence);
        topologyProperties[EnvironmentLogAgentValueIdPropertyKey] = logAgentValueId.ToString(CultureInfo.InvariantCulture);
        topologyProperties[EnvironmentLogAgentSourceIdPropertyKey] = environment.LogAgentSourceId.ToString(CultureInfo.InvariantCulture);

        // The graph-level description is masked separately because the overview description is
        // still the text as read from the database.
        return new BizTalkTopologyGraphDto
        {
            ApplicationName = applicationName,
            Description = SensitiveValueScanner.Default.MaskFreeText(overview.Description, out _),
            IncludesReferencedApplications = includeReferencedApplications,
            Properties = topologyProperties,
            Nodes = nodes,
            Edges = edges
        };
    }

    /// <summary>
    /// Replaces each node's description in place with the masked text and discards the out value.
    /// </summary>
    private static void RedactDescriptions(IEnumerable<BizTalkTopologyNodeDto> nodes)
    {
        foreach (var node in nodes)
        {
            node.Description = SensitiveValueScanner.Default.MaskFreeText(node.Description, out _);
        }
    }

    /// <summary>
    /// Gives every node the same five environment properties.
    /// </summary>
    private static void StampEnvironmentProperties(
        ICollection<BizTalkTopologyNodeDto> nodes,
        BizTalkDiscoveryEnvironmentDto environment)
    {
        foreach (var node in nodes)
        {
            // A missing dictionary is created case-insensitive, while an existing one keeps its
            // own comparer. Indexer assignment overwrites, so stamping twice does not throw.
            node.Properties ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            node.Properties[EnvironmentDisplayNamePropertyKey] = environment.EnvironmentDisplayName;
            node.Properties[EnvironmentMgmtServerNamePropertyKey] = environment.MgmtServerName;
            node.Properties[EnvironmentMgmtDatabaseNamePropertyKey] = environment.MgmtDatabaseName;
            node.Properties[EnvironmentDtaServerNamePropertyKey] = environment.DTAServerName;
            node.Properties[EnvironmentDtaDatabaseNamePropertyKey] = environment.DTADatabaseName;
        }
    }

    /// <summary>
    /// This result is used whenever runtime evidence is not requested: no activity, a zero third
    /// argument, status Skipped, and a reason saying the Dynamic type was not selected.
    /// </summary>
    private static BizTalkRuntimeEvidenceQueryResult BuildSkippedRuntimeEvidenceResult(
        BizTalkRuntimeEvidenceBounds runtimeEvidenceBounds)
        => new(
            runtimeEvidenceBounds,
            false,
            0,
            false,
            "Skipped",
            "Dynamic diagram type was not selected for generation.");

    /// <summary>
    /// Re-reads the whole active environment list on each call. FirstOrDefault returns null for an
    /// unknown or inactive id, and callers turn that into KeyNotFoundException.
    /// </summary>
    private async Task<BizTalkDiscoveryEnvironmentDto?> ResolveEnvironmentAsync(long logAgentValueId, CancellationToken ct)
    {
        var environments = await GetActiveEnvironmentsAsync(ct);
        return environments.FirstOrDefault(e => e.LogAgentValueId == logAgentValueId);
    }

    /// <summary>
    /// A new resolver is built per call from the configuration connection string and given the
    /// management and DTA server and database names.
    /// </summary>
    private Task<BizTalkSqlScope> ResolveSqlScopeAsync(BizTalkDiscoveryEnvironmentDto environment, CancellationToken ct)
        => new BizTalkSqlScopeResolver(_configConnectionString).ResolveAsync(
            environment.MgmtServerName,
            environment.MgmtDatabaseName,
            environment.DTAServerName,
            environment.DTADatabaseName,
            ct);

    /// <summary>
    /// Rewrites only the table names listed in MgmtTableNames to point at the management database
    /// path. This is how SQL sent over the configuration connection reaches the management tables.
    /// </summary>
    private static string QualifyManagementSql(string sql, BizTalkSqlScope sqlScope)
        => BizTalkSqlQualifier.QualifyTableReferences(sql, sqlScope.MgmtDatabasePath, MgmtTableNames);

    /// <summary>
    /// Runs two passes, management table names first and then DTA table names against the DTA
    /// database path, so one query can reference both sets.
    /// </summary>
    private static string QualifyRuntimeSql(string sql, BizTalkSqlScope sqlScope)
    {
        var qualified = BizTalkSqlQualifier.QualifyTableReferences(sql, sqlScope.MgmtDatabasePath, MgmtTableNames);
        return BizTalkSqlQualifier.QualifyTableReferences(qualified, sqlScope.DtaDatabasePath, DtaTableNames);
    }

    /// <summary>
    /// Column names must match the aliases of the summary SQL. COUNT(*) results are read as 32-bit
    /// integers, and only Description is checked for NULL, which maps it to null.
    /// </summary>
    private static async Task<List<BizTalkDiscoveryApplicationDto>> ReadApplicationSummariesAsync(
        SqlCommand cmd,
        CancellationToken ct)
    {
        var results = new List<BizTalkDiscoveryApplicationDto>();

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            results.Add(new BizTalkDiscoveryApplicationDto(
                ApplicationId: reader.GetInt32(reader.GetOrdinal("ApplicationId")),
                Name: reader.GetString(reader.GetOrdinal("Name")),
                Description: reader.IsDBNull(reader.GetOrdinal("Description")) ? null : reader.GetString(reader.GetOrdinal("Description")),
                ReceivePortCount: reader.GetInt32(reader.GetOrdinal("ReceivePortCount")),
                ReceiveLocationCount: reader.GetInt32(reader.GetOrdinal("ReceiveLocationCount")),
                SendPortCount: reader.GetInt32(reader.GetOrdinal("SendPortCount")),
                SendPortGroupCount: reader.GetInt32(reader.GetOrdinal("SendPortGroupCount")),
                OrchestrationCount: reader.GetInt32(reader.GetOrdinal("OrchestrationCount")),
                MapCount: reader.GetInt32(reader.GetOrdinal("MapCount")),
                SchemaCount: reader.GetInt32(reader.GetOrdinal("SchemaCount")),
                PipelineCount: reader.GetInt32(reader.GetOrdinal("PipelineCount")),
                AssemblyCount: reader.GetInt32(reader.GetOrdinal("AssemblyCount")),
                ReferencedApplicationCount: reader.GetInt32(reader.GetOrdinal("ReferencedApplicationCount"))));
        }

        return results;
    }
}
