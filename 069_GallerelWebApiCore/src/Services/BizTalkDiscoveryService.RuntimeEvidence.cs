/*
 * Reads one integration application's description from the management database and from the DTA
 * runtime data read through the same connection string. One query returns the application's name,
 * description and counts of its artifacts. Helpers resolve the application's id, optionally with
 * the ids of the applications it references, and build parameterised IN lists and paging for node
 * queries. Runtime message flows are read within a time window and a row cap, then appended to the
 * topology as "runtime-flow" edges between nodes that already exist, so nodes must be added before
 * StampRuntimeEvidence runs. Each query method opens and disposes its own SqlConnection from
 * _configConnectionString.
 */
using System.Data;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Core;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Implements BizTalk discovery and topology operations by querying BizTalk management and configuration databases.
/// </summary>
public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
{
    /// <summary>
    /// Returns overview statistics for a named BizTalk application from the management database.
    /// </summary>
    private async Task<BizTalkDiscoveryApplicationDto?> GetApplicationOverviewAsync(
        BizTalkSqlScope sqlScope,
        string applicationName,
        CancellationToken ct)
    {
        // A fresh connection per call, released by await using on every exit path, including the
        // early null return below.
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        await using var cmd = connection.CreateCommand();
        // Every count is a correlated subquery keyed on a.nID. Receive locations are counted
        // through their receive port, and orchestrations, maps, schemas and pipelines through the
        // assembly that holds them, so an artifact whose assembly belongs to another application
        // is not counted here.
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
            WHERE a.nvcName = @Name;
            """, sqlScope);

        cmd.Parameters.Add(new SqlParameter("@Name", SqlDbType.NVarChar, 256) { Value = applicationName });

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        // An unknown application name yields no row and the method returns null. If several rows
        // matched, only the first would be read.
        if (!await reader.ReadAsync(ct))
        {
            return null;
        }

        // Only Description is null-checked. COUNT(*) returns an int in SQL Server, which is why
        // GetInt32 matches the count columns.
        return new BizTalkDiscoveryApplicationDto(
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
            ReferencedApplicationCount: reader.GetInt32(reader.GetOrdinal("ReferencedApplicationCount")));
    }

    /// <summary>
    /// Passes null for every input so the resolver picks its own bounds. The success flag and the
    /// error output are discarded, and whatever bounds come back are returned.
    /// </summary>
    private static BizTalkRuntimeEvidenceBounds ResolveDefaultRuntimeEvidenceBounds()
    {
        _ = BizTalkRuntimeEvidenceBoundsResolver.TryResolve(
            null,
            null,
            null,
            out var bounds,
            out _);

        return bounds;
    }

    private async Task<BizTalkRuntimeEvidenceQueryResult> QueryRuntimeEvidenceAsync(
        BizTalkSqlScope sqlScope,
        string applicationName,
        BizTalkRuntimeEvidenceBounds runtimeEvidenceBounds,
        CancellationToken ct)
    {
        // Only SqlException is caught. A failed read of runtime data becomes a skipped result
        // instead of failing the whole discovery, while cancellation and other errors still
        // propagate.
        try
        {
            await using var connection = new SqlConnection(_configConnectionString);
            await connection.OpenAsync(ct);

            var runtimeFlows = await QueryRuntimeFlowSummariesAsync(
                connection,
                sqlScope,
                applicationName,
                runtimeEvidenceBounds,
                ct);

            // Zero rows yields a Skipped result whose reason names the searched window, rather
            // than an empty activity result.
            return runtimeFlows.Count > 0
                ? BizTalkRuntimeEvidenceQueryResult.WithActivity(runtimeEvidenceBounds, runtimeFlows)
                : BizTalkRuntimeEvidenceQueryResult.Skipped(
                    runtimeEvidenceBounds,
                    BuildDynamicSkipReason(runtimeEvidenceBounds));
        }
        catch (SqlException ex)
        {
            // The skip reason names the management database from the scope and appends the
            // server's own error text.
            return BizTalkRuntimeEvidenceQueryResult.Skipped(
                runtimeEvidenceBounds,
                $"Dynamic BizTalk discovery could not read DTA runtime evidence from '{sqlScope.MgmtDatabase}'. {ex.Message}");
        }
    }

    private static async Task<List<BizTalkRuntimeFlowSummary>> QueryRuntimeFlowSummariesAsync(
        SqlConnection connection,
        BizTalkSqlScope sqlScope,
        string applicationName,
        BizTalkRuntimeEvidenceBounds runtimeEvidenceBounds,
        CancellationToken ct)
    {
        await using var cmd = connection.CreateCommand();
        // The SQL text comes from DiscoverySql using the management database path. The four
        // parameters added below must match the names that text uses.
        cmd.CommandText = QualifyRuntimeSql(
            DiscoverySql.BuildRuntimeFlowEvidence(sqlScope.MgmtDatabasePath),
            sqlScope);
        cmd.Parameters.Add(new SqlParameter("@ApplicationName", SqlDbType.NVarChar, 256) { Value = applicationName });
        // UtcDateTime converts each bound to UTC, so a bound of 10:00 at +02:00 is sent as 08:00.
        cmd.Parameters.Add(new SqlParameter("@FromDateUtc", SqlDbType.DateTime2) { Value = runtimeEvidenceBounds.FromDate.UtcDateTime });
        cmd.Parameters.Add(new SqlParameter("@ToDateUtc", SqlDbType.DateTime2) { Value = runtimeEvidenceBounds.ToDate.UtcDateTime });
        // @FlowTake caps the number of flow rows at MaxEntries. Whether the cap was reached is
        // reported through HitEntryLimit on the query result.
        cmd.Parameters.Add(new SqlParameter("@FlowTake", SqlDbType.Int) { Value = runtimeEvidenceBounds.MaxEntries });

        var results = new List<BizTalkRuntimeFlowSummary>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            // A null MessageType becomes an empty string. The counts go through Convert.ToInt32 so
            // that any numeric column type is accepted, and a value above int.MaxValue throws
            // OverflowException.
            results.Add(new BizTalkRuntimeFlowSummary(
                SourceName: reader.GetString(reader.GetOrdinal("SourceName")),
                SourceKind: reader.GetString(reader.GetOrdinal("SourceKind")),
                TargetName: reader.GetString(reader.GetOrdinal("TargetName")),
                TargetKind: reader.GetString(reader.GetOrdinal("TargetKind")),
                MessageType: GetNullableString(reader, "MessageType") ?? string.Empty,
                InstanceCount: Convert.ToInt32(reader.GetValue(reader.GetOrdinal("InstanceCount")), CultureInfo.InvariantCulture),
                ObservedCount: Convert.ToInt32(reader.GetValue(reader.GetOrdinal("ObservedCount")), CultureInfo.InvariantCulture),
                FirstSeenUtc: ReadUtcDateTimeOffset(reader, "FirstSeenUtc"),
                LastSeenUtc: ReadUtcDateTimeOffset(reader, "LastSeenUtc")));
        }

        return results;
    }

    /// <summary>
    /// With no activity, the stored skip reason is preferred and the window text is rebuilt only
    /// when it is null. The count picks its own plural: 1 gives "entry", while 0 or 3 give
    /// "entries".
    /// </summary>
    public static string BuildDynamicRecommendationReason(BizTalkRuntimeEvidenceQueryResult runtimeEvidence)
    {
        if (!runtimeEvidence.HasActivity)
        {
            return runtimeEvidence.SkipReason ?? BuildDynamicSkipReason(runtimeEvidence.Bounds);
        }

        return runtimeEvidence.HitEntryLimit
            ? string.Create(CultureInfo.InvariantCulture, $"Observed DTA runtime activity in window {runtimeEvidence.Bounds.ToWindowSummary()}. Sampled {runtimeEvidence.SampledEntryCount} entr{(runtimeEvidence.SampledEntryCount == 1 ? "y" : "ies")} and hit the configured cap.")
            : string.Create(CultureInfo.InvariantCulture, $"Observed DTA runtime activity in window {runtimeEvidence.Bounds.ToWindowSummary()} ({runtimeEvidence.SampledEntryCount} sampled entr{(runtimeEvidence.SampledEntryCount == 1 ? "y" : "ies")}).");
    }

    /// <summary>
    /// Shared by the empty-result path above and the fallback in BuildDynamicRecommendationReason,
    /// so both give the same wording for an empty window.
    /// </summary>
    internal static string BuildDynamicSkipReason(BizTalkRuntimeEvidenceBounds runtimeEvidenceBounds)
        => string.Create(CultureInfo.InvariantCulture, $"No DTA runtime activity was found in window {runtimeEvidenceBounds.ToWindowSummary()}.");

    /// <summary>
    /// Keys are case-insensitive. Booleans render as "True" or "False", dates use the round-trip
    /// "O" format, and a null skip reason is stored as an empty string.
    /// </summary>
    private static Dictionary<string, string> CreateRuntimeEvidenceProperties(BizTalkRuntimeEvidenceQueryResult runtimeEvidence)
        => new(StringComparer.OrdinalIgnoreCase)
        {
            ["BizTalk.RuntimeEvidence.Available"] = runtimeEvidence.HasActivity.ToString(),
            ["BizTalk.RuntimeEvidence.Status"] = runtimeEvidence.Status,
            ["BizTalk.RuntimeEvidence.FromDateUtc"] = runtimeEvidence.Bounds.FromDate.ToString("O", CultureInfo.InvariantCulture),
            ["BizTalk.RuntimeEvidence.ToDateUtc"] = runtimeEvidence.Bounds.ToDate.ToString("O", CultureInfo.InvariantCulture),
            ["BizTalk.RuntimeEvidence.MaxEntries"] = runtimeEvidence.Bounds.MaxEntries.ToString(CultureInfo.InvariantCulture),
            ["BizTalk.RuntimeEvidence.SampledEntryCount"] = runtimeEvidence.SampledEntryCount.ToString(CultureInfo.InvariantCulture),
            ["BizTalk.RuntimeEvidence.HitEntryLimit"] = runtimeEvidence.HitEntryLimit.ToString(),
            ["BizTalk.RuntimeEvidence.SkipReason"] = runtimeEvidence.SkipReason ?? string.Empty,
        };

    /// <summary>
    /// Mutates the caller's edges list in place and never adds nodes. Each flow row yields its own
    /// edge, so two rows for the same source and target with different message types give two
    /// parallel edges.
    /// </summary>
    private static void StampRuntimeEvidence(
        string applicationName,
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges,
        BizTalkRuntimeEvidenceQueryResult runtimeEvidence)
    {
        if (!runtimeEvidence.HasActivity)
        {
            return;
        }

        // Guards against a result flagged as active that carries no flow rows.
        if (runtimeEvidence.RuntimeFlows.Count == 0)
        {
            return;
        }

        foreach (var flow in runtimeEvidence.RuntimeFlows)
        {
            // Both endpoints are matched against the existing nodes, and a flow is dropped without
            // notice when either lookup returns null.
            var sourceId = ResolveNodeId(nodes, flow.SourceKind, flow.SourceName, applicationName);
            var targetId = ResolveNodeId(nodes, flow.TargetKind, flow.TargetName, applicationName);
            if (sourceId is null || targetId is null)
            {
                continue;
            }

            // The technology label is taken from the target node, matched case-insensitively by
            // Id, and stays null if no node has that Id.
            var targetNode = nodes.FirstOrDefault(node => string.Equals(node.Id, targetId, StringComparison.OrdinalIgnoreCase));
            var technology = targetNode?.Technology;

            edges.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = sourceId,
                TargetId = targetId,
                EdgeType = "runtime-flow",
                Label = "Observed runtime activity",
                Technology = technology,
                Properties = CreateRuntimeFlowProperties(runtimeEvidence, flow, technology),
            });
        }
    }

    private static Dictionary<string, string> CreateRuntimeFlowProperties(
        BizTalkRuntimeEvidenceQueryResult runtimeEvidence,
        BizTalkRuntimeFlowSummary flow,
        string? technology)
    {
        // The duration is negative when LastSeenUtc precedes FirstSeenUtc. DurationSeconds
        // truncates toward zero and clamps at 0, so 90.9 s gives "90" and −5 s gives "0".
        var duration = flow.LastSeenUtc - flow.FirstSeenUtc;

        // MessageTypeDisplay repeats MessageType and MessageTypeCount repeats InstanceCount. The
        // per-edge SkipReason carries the truncation note whenever the sample hit the cap.
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["BizTalk.RuntimeFlow.Action"] = "Observed runtime activity",
            ["BizTalk.RuntimeFlow.Segment"] = "DTA message route",
            ["BizTalk.RuntimeFlow.Technology"] = technology ?? string.Empty,
            ["BizTalk.RuntimeFlow.InstanceCount"] = flow.InstanceCount.ToString(CultureInfo.InvariantCulture),
            ["BizTalk.RuntimeFlow.ObservedCount"] = flow.ObservedCount.ToString(CultureInfo.InvariantCulture),
            ["BizTalk.RuntimeFlow.MessageType"] = flow.MessageType,
            ["BizTalk.RuntimeFlow.MessageTypeDisplay"] = flow.MessageType,
            ["BizTalk.RuntimeFlow.MessageTypeCount"] = flow.InstanceCount.ToString(CultureInfo.InvariantCulture),
            ["BizTalk.RuntimeFlow.FirstSeenUtc"] = flow.FirstSeenUtc.ToString("O", CultureInfo.InvariantCulture),
            ["BizTalk.RuntimeFlow.LastSeenUtc"] = flow.LastSeenUtc.ToString("O", CultureInfo.InvariantCulture),
            ["BizTalk.RuntimeFlow.DurationSeconds"] = Math.Max(0, (long)duration.TotalSeconds).ToString(CultureInfo.InvariantCulture),
            ["BizTalk.RuntimeFlow.DurationSummary"] = BizTalkTopologyLabelHelper.FormatRuntimeDuration(duration),
            ["BizTalk.RuntimeFlow.SkipReason"] = runtimeEvidence.HitEntryLimit
                ? "Runtime evidence was truncated at the configured sample cap."
                : string.Empty,
        };
    }

    /// <summary>
    /// Clamps take to 1–200, with non-positive values defaulting to 50, and raises a negative skip
    /// to 0. For example, (0, −5) becomes (50, 0) and (500, 10) becomes (200, 10).
    /// </summary>
    private static (int Take, int Skip) NormalizePaging(int take, int skip)
    {
        if (take <= 0) take = 50;
        if (take > 200) take = 200;
        if (skip < 0) skip = 0;
        return (take, skip);
    }

    /// <summary>
    /// Replaces every character that is not a Unicode letter or digit with an underscore and keeps
    /// the length unchanged, so "Order.Svc v2" becomes "Order_Svc_v2". Different names can map to
    /// the same result: "a.b" and "a-b" both become "a_b".
    /// </summary>
    internal static string Sanitize(string name)
    {
        var chars = new char[name.Length];
        for (var i = 0; i < name.Length; i++)
        {
            chars[i] = char.IsLetterOrDigit(name[i]) ? name[i] : '_';
        }

        return new string(chars);
    }

    /// <summary>
    /// Compares case-insensitively and numbers duplicates from 2 upward. If "rp_X" and "rp_X_2"
    /// already exist, the result is "rp_X_3". Each probe scans the whole node list.
    /// </summary>
    private static string CreateUniqueNodeId(List<BizTalkTopologyNodeDto> nodes, string candidateId)
    {
        if (!nodes.Any(node => string.Equals(node.Id, candidateId, StringComparison.OrdinalIgnoreCase)))
        {
            return candidateId;
        }

        var suffix = 2;
        while (nodes.Any(node => string.Equals(node.Id, $"{candidateId}_{suffix}", StringComparison.OrdinalIgnoreCase)))
        {
            suffix++;
        }

        return $"{candidateId}_{suffix}";
    }

    /// <summary>
    /// Returns an empty list for an unknown name. Otherwise the application's own id comes first,
    /// followed by the referenced ids in reader order, with no de-duplication.
    /// </summary>
    private async Task<List<int>> ResolveApplicationIdsAsync(
        BizTalkSqlScope sqlScope,
        string applicationName,
        bool includeReferenced,
        CancellationToken ct)
    {
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        await using var cmd = connection.CreateCommand();
        cmd.CommandText = QualifyManagementSql("""
            SELECT a.nID
            FROM bts_application a
            WHERE a.nvcName = @ApplicationName;
            """, sqlScope);

        cmd.Parameters.Add(new SqlParameter("@ApplicationName", SqlDbType.NVarChar, 256) { Value = applicationName });
        var appIdObj = await cmd.ExecuteScalarAsync(ct);
        if (appIdObj is null or DBNull)
        {
            return [];
        }

        // The scalar query leaves no open reader, so the same connection can run the reference
        // query next.
        var appId = Convert.ToInt32(appIdObj);
        var ids = new List<int> { appId };

        if (includeReferenced)
        {
            await using var refCmd = connection.CreateCommand();
            refCmd.CommandText = QualifyManagementSql("""
                SELECT r.nReferencedApplicationID
                FROM bts_application_reference r
                WHERE r.nApplicationID = @ApplicationId;
                """, sqlScope);

            refCmd.Parameters.Add(new SqlParameter("@ApplicationId", SqlDbType.Int) { Value = appId });

            await using var reader = await refCmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                ids.Add(reader.GetInt32(0));
            }
        }

        return ids;
    }

    private static string BuildInClause(SqlCommand cmd, List<int> applicationIds)
    {
        var parameters = new string[applicationIds.Count];
        for (var i = 0; i < applicationIds.Count; i++)
        {
            var paramName = $"@appId{i}";
            parameters[i] = paramName;
            cmd.Parameters.Add(new SqlParameter(paramName, SqlDbType.Int) { Value = applicationIds[i] });
        }

        return string.Join(", ", parameters);
    }

    /// <summary>
    /// Names come back sorted. The list is empty both when the application is unknown and when it
    /// references nothing.
    /// </summary>
    private async Task<List<string>> GetReferencedApplicationNamesAsync(
        BizTalkSqlScope sqlScope,
        string applicationName,
        CancellationToken ct)
    {
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        await using var cmd = connection.CreateCommand();
        // The first join resolves the named application and the second turns each reference row
        // into the referenced application's name.
        cmd.CommandText = QualifyManagementSql("""
            SELECT a2.nvcName AS ReferencedApplicationName
            FROM bts_application a1
            INNER JOIN bts_application_reference r ON r.nApplicationID = a1.nID
            INNER JOIN bts_application a2 ON a2.nID = r.nReferencedApplicationID
            WHERE a1.nvcName = @ApplicationName
            ORDER BY a2.nvcName;
            """, sqlScope);

        cmd.Parameters.Add(new SqlParameter("@ApplicationName", SqlDbType.NVarChar, 256) { Value = applicationName });

        var names = new List<string>();
        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            names.Add(reader.GetString(0));
        }

        return names;
    }
    /// <summary>
    /// Adds receive port nodes to the topology.
    /// </summary>
    private async Task AddReceivePortNodesAsync(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges,
        string appNodeId,
        BizTalkSqlScope sqlScope,
        List<int> applicationIds,
        CancellationToken ct)
    {
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        // Try with the receive port type column first
        try
        {
            // The {0} placeholder takes the IN list of application ids. OFFSET/FETCH needs the
            // ORDER BY, and sorting by port name keeps @Skip/@Take pages stable. If the server
            // rejects a column name, the catch below reruns the same query without nvcPTName.
            // Other SQL errors propagate.
            await ExecuteAddReceivePortsAsync("""
                        SELECT
                            rp.nvcName           AS [Name],
                            rp.nvcDescription    AS [Description],
                            rp.bTwoWay           AS IsTwoWay,
                            rp.nvcPTName         AS ReceivePortType,
                            (SELECT COUNT(*) FROM adm_ReceiveLocation rl WHERE rl.ReceivePortId = rp.nID) AS ReceiveLocationCount,
                            a.nvcName            AS ApplicationName
                        FROM bts_receiveport rp
                        INNER JOIN bts_application a ON rp.nApplicationID = a.nID
                        WHERE rp.nApplicationID IN ({0})
                        ORDER BY rp.nvcName
                        OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                        """);
        }
        catch (SqlException ex) when (ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase))
        {
            // Fallback without the receive port type column
            await ExecuteAddReceivePortsAsync("""
                        SELECT
                            rp.nvcName           AS [Name],
                            rp.nvcDescription    AS [Description],
                            rp.bTwoWay           AS IsTwoWay,
                            (SELECT COUNT(*) FROM adm_ReceiveLocation rl WHERE rl.ReceivePortId = rp.nID) AS ReceiveLocationCount,
                            a.nvcName            AS ApplicationName
                        FROM bts_receiveport rp
                        INNER JOIN bts_application a ON rp.nApplicationID = a.nID
                        WHERE rp.nApplicationID IN ({0})
                        ORDER BY rp.nvcName
                        OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                        """);
        }

        // Loads one receive-port query into this step's lists.
        Task ExecuteAddReceivePortsAsync(string sql) => new ReceivePortTopologyLoader { nodes = nodes, edges = edges, appNodeId = appNodeId, sqlScope = sqlScope, applicationIds = applicationIds, connection = connection, ct = ct }.LoadReceivePortsAsync(sql);
    }
}
