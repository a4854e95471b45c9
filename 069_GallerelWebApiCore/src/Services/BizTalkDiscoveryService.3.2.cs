/*
 * Reads receive ports, receive locations, send ports, send port groups, orchestrations and maps
 * for a list of application IDs from the BizTalk management database. Each row becomes a topology
 * node, linked by an edge from the application node the caller supplies. Each method opens its own
 * connection from _configConnectionString and shares only the caller's nodes and edges lists,
 * which it appends to in place. The first four methods pass SQL text to Read*Into helpers and
 * retry with simpler SQL when SQL Server rejects a column or object name. The last two read their
 * rows inline, and each query returns at most TopologyMaxItems rows, ordered by name.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Core.Options;
using Gallerel.Model;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebApiCore.Configuration;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Discovers BizTalk topology from the management database (<c>BizTalkMgmtDb</c>) for observability coverage proposals.
/// </summary>

#region BizTalkDiscoveryService

public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService {
    #region AddReceivePortNodesAsync

    /// <summary>
    /// Fills nodes and edges with receive ports of the given applications. It runs a query that
    /// includes the port type column, and reruns without it only when SQL Server reports an invalid
    /// column. Any other SqlException, including an invalid object name, propagates to the caller.
    /// </summary>
    private async Task AddReceivePortNodesAsync(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges,
        string appNodeId,
        BizTalkSqlScope sqlScope,
        List<int> applicationIds,
        CancellationToken ct) {

        // The connection is disposed when the method returns, so the fallback query below reuses
        // this same open connection rather than opening a second one.
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        // BizTalk versions differ in bts_ReceivePort columns over time — try progressively simpler SELECTs.
        try {
            // The {0} in the SQL is left unformatted here and is handed, with applicationIds and
            // sqlScope, to ReadReceivePortsInto; the query must keep that placeholder and the
            // @Skip/@Take names.
            await ReadReceivePortsInto(
                connection,
                sqlScope,
                applicationIds,
                nodes,
                edges,
                appNodeId,
                ct,
                """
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
        } catch (SqlException ex) when (ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase)) {
            // Same query minus ReceivePortType; every other column is kept so only the port type
            // is lost on older schemas.
            await ReadReceivePortsInto(
                connection,
                sqlScope,
                applicationIds,
                nodes,
                edges,
                appNodeId,
                ct,
                """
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
    }

    #endregion

    #region AddReceiveLocationNodesAsync

    /// <summary>
    /// Fills nodes and edges with receive locations of the given applications. The rich query joins
    /// adm_Adapter for the transport name; if SQL Server reports an invalid column or object name,
    /// the query is rerun with TransportType as NULL and without that join. Pipeline names come
    /// from LEFT JOINs, so a location with no matching pipeline still yields a row, with NULL in
    /// that column.
    /// </summary>
    private async Task AddReceiveLocationNodesAsync(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges,
        string appNodeId,
        BizTalkSqlScope sqlScope,
        List<int> applicationIds,
        CancellationToken ct) {

        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        // Extended query (TransportType + pipeline data + comment) differs by BizTalk version; try rich SELECT first, then fall back without the adapter join.
        try {
            // IsEnabled inverts the Disabled flag in SQL, so Disabled = 0 yields 1 and any other
            // value yields 0.
            await ReadReceiveLocationsInto(connection, sqlScope, applicationIds, nodes, edges, appNodeId, ct, """
SELECT
    rl.Name                     AS [Name],
    rp.nvcName                  AS ReceivePortName,
    rl.InboundTransportURL      AS [Address],
    ad.Name                     AS TransportType,
    rl.[Comment]                AS ReceiveLocationComment,
    rl.IsPrimary                AS IsPrimary,
    CASE WHEN rl.Disabled = 0 THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS IsEnabled,
    recvPl.Name                 AS ReceivePipeline,
    sendPl.Name                 AS SendPipeline,
    rl.ReceivePipelineData      AS ReceivePipelineData,
    rl.SendPipelineData         AS SendPipelineData,
    a.nvcName                   AS ApplicationName
FROM adm_ReceiveLocation rl
INNER JOIN bts_receiveport rp ON rl.ReceivePortId = rp.nID
INNER JOIN bts_application a ON rp.nApplicationID = a.nID
LEFT JOIN adm_Adapter ad ON ad.Id = rl.AdapterId
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = rl.ReceivePipelineId
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = rl.SendPipelineId
WHERE rp.nApplicationID IN ({0})
ORDER BY rl.Name
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
""");
        } catch (SqlException ex) when (
            ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase)
            || ex.Message.Contains("Invalid object name", StringComparison.OrdinalIgnoreCase)) {
            // Only the adm_Adapter join is removed here; the Comment, IsPrimary and pipeline data
            // columns stay, so a schema missing one of those fails again and the exception is not
            // caught.
            await ReadReceiveLocationsInto(connection, sqlScope, applicationIds, nodes, edges, appNodeId, ct, """
SELECT
    rl.Name                     AS [Name],
    rp.nvcName                  AS ReceivePortName,
    rl.InboundTransportURL      AS [Address],
    NULL                        AS TransportType,
    rl.[Comment]                AS ReceiveLocationComment,
    rl.IsPrimary                AS IsPrimary,
    CASE WHEN rl.Disabled = 0 THEN CAST(1 AS BIT) ELSE CAST(0 AS BIT) END AS IsEnabled,
    recvPl.Name                 AS ReceivePipeline,
    sendPl.Name                 AS SendPipeline,
    rl.ReceivePipelineData      AS ReceivePipelineData,
    rl.SendPipelineData         AS SendPipelineData,
    a.nvcName                   AS ApplicationName
FROM adm_ReceiveLocation rl
INNER JOIN bts_receiveport rp ON rl.ReceivePortId = rp.nID
INNER JOIN bts_application a ON rp.nApplicationID = a.nID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = rl.ReceivePipelineId
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = rl.SendPipelineId
WHERE rp.nApplicationID IN ({0})
ORDER BY rl.Name
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
""");
        }
    }

    #endregion

    #region AddSendPortNodesAsync

    /// <summary>
    /// Fills nodes and edges with send ports, trying four queries in nested order: full; without
    /// nvcFilter; with nvcFilter but without adm_Adapter; without both. Only the primary transport
    /// (bIsPrimary = 1) is joined, so each port yields at most one transport row when a single
    /// primary exists. The innermost fallback has no catch, so its failure, or any SqlException not
    /// matching the filters, reaches the caller.
    /// </summary>
    private async Task AddSendPortNodesAsync(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges,
        string appNodeId,
        BizTalkSqlScope sqlScope,
        List<int> applicationIds,
        CancellationToken ct) {

        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        // Send port schema changes across releases; try full SELECT then degrade stepwise to minimal columns.
        try {
            await ReadSendPortsInto(
                connection,
                sqlScope,
                applicationIds,
                nodes,
                edges,
                appNodeId,
                ct,
                """
SELECT
    sp.nvcName                     AS [Name],
    sp.nvcDescription              AS [Description],
    sp.bDynamic                    AS IsDynamic,
    sp.nvcFilter                   AS FilterExpression,
    spt_p.nvcAddress               AS PrimaryTransportAddress,
    ad_p.Name                      AS PrimaryTransportType,
    sendPl.Name                    AS SendPipeline,
    recvPl.Name                    AS ReceivePipeline,
    sp.nvcSendPipelineData         AS SendPipelineData,
    sp.nvcReceivePipelineData      AS ReceivePipelineData,
    a.nvcName                      AS ApplicationName
FROM bts_sendport sp
INNER JOIN bts_application a ON sp.nApplicationID = a.nID
LEFT JOIN bts_sendport_transport spt_p ON spt_p.nSendPortID = sp.nID AND spt_p.bIsPrimary = 1
LEFT JOIN adm_Adapter ad_p ON ad_p.Id = spt_p.nTransportTypeID
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = sp.nSendPipelineID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = sp.nReceivePipelineID
WHERE sp.nApplicationID IN ({0})
ORDER BY sp.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
""");
        } catch (SqlException ex) when (
            ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase)
            || ex.Message.Contains("Invalid object name", StringComparison.OrdinalIgnoreCase)) {
            // Example trace: if adm_Adapter is missing, the first query fails with an invalid
            // object name, this second query still joins adm_Adapter and fails the same way, and
            // the third query succeeds with a NULL PrimaryTransportType.
            try {
                await ReadSendPortsInto(
                    connection,
                    sqlScope,
                    applicationIds,
                    nodes,
                    edges,
                    appNodeId,
                    ct,
                    """
SELECT
    sp.nvcName                     AS [Name],
    sp.nvcDescription              AS [Description],
    sp.bDynamic                    AS IsDynamic,
    spt_p.nvcAddress               AS PrimaryTransportAddress,
    ad_p.Name                      AS PrimaryTransportType,
    sendPl.Name                    AS SendPipeline,
    recvPl.Name                    AS ReceivePipeline,
    sp.nvcSendPipelineData         AS SendPipelineData,
    sp.nvcReceivePipelineData      AS ReceivePipelineData,
    a.nvcName                      AS ApplicationName
FROM bts_sendport sp
INNER JOIN bts_application a ON sp.nApplicationID = a.nID
LEFT JOIN bts_sendport_transport spt_p ON spt_p.nSendPortID = sp.nID AND spt_p.bIsPrimary = 1
LEFT JOIN adm_Adapter ad_p ON ad_p.Id = spt_p.nTransportTypeID
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = sp.nSendPipelineID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = sp.nReceivePipelineID
WHERE sp.nApplicationID IN ({0})
ORDER BY sp.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
""");
            } catch (SqlException ex2) when (
                ex2.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase)
                || ex2.Message.Contains("Invalid object name", StringComparison.OrdinalIgnoreCase)) {
                // Restores FilterExpression and drops the adapter join, for schemas where the
                // filter column exists but the adapter lookup does not.
                try {
                    await ReadSendPortsInto(
                        connection,
                        sqlScope,
                        applicationIds,
                        nodes,
                        edges,
                        appNodeId,
                        ct,
                        """
SELECT
    sp.nvcName                     AS [Name],
    sp.nvcDescription              AS [Description],
    sp.bDynamic                    AS IsDynamic,
    sp.nvcFilter                   AS FilterExpression,
    spt_p.nvcAddress               AS PrimaryTransportAddress,
    NULL                           AS PrimaryTransportType,
    sendPl.Name                    AS SendPipeline,
    recvPl.Name                    AS ReceivePipeline,
    sp.nvcSendPipelineData         AS SendPipelineData,
    sp.nvcReceivePipelineData      AS ReceivePipelineData,
    a.nvcName                      AS ApplicationName
FROM bts_sendport sp
INNER JOIN bts_application a ON sp.nApplicationID = a.nID
LEFT JOIN bts_sendport_transport spt_p ON spt_p.nSendPortID = sp.nID AND spt_p.bIsPrimary = 1
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = sp.nSendPipelineID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = sp.nReceivePipelineID
WHERE sp.nApplicationID IN ({0})
ORDER BY sp.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
""");
                } catch (SqlException ex3) when (ex3.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase)) {
                    // Reached only on an invalid column name from the third query; it lacks both
                    // the filter column and the adapter join.
                    await ReadSendPortsInto(
                        connection,
                        sqlScope,
                        applicationIds,
                        nodes,
                        edges,
                        appNodeId,
                        ct,
                        """
SELECT
    sp.nvcName                     AS [Name],
    sp.nvcDescription              AS [Description],
    sp.bDynamic                    AS IsDynamic,
    spt_p.nvcAddress               AS PrimaryTransportAddress,
    NULL                           AS PrimaryTransportType,
    sendPl.Name                    AS SendPipeline,
    recvPl.Name                    AS ReceivePipeline,
    sp.nvcSendPipelineData         AS SendPipelineData,
    sp.nvcReceivePipelineData      AS ReceivePipelineData,
    a.nvcName                      AS ApplicationName
FROM bts_sendport sp
INNER JOIN bts_application a ON sp.nApplicationID = a.nID
LEFT JOIN bts_sendport_transport spt_p ON spt_p.nSendPortID = sp.nID AND spt_p.bIsPrimary = 1
LEFT JOIN bts_pipeline sendPl ON sendPl.Id = sp.nSendPipelineID
LEFT JOIN bts_pipeline recvPl ON recvPl.Id = sp.nReceivePipelineID
WHERE sp.nApplicationID IN ({0})
ORDER BY sp.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
""");
                }
            }
        }
    }

    #endregion

    #region AddSendPortGroupNodesAsync

    /// <summary>
    /// Fills nodes and edges with send port groups, including how many send ports each group has
    /// via bts_spg_sendport. If SQL Server reports an invalid column, it reruns without the filter
    /// column. An invalid object name is not caught here.
    /// </summary>
    private async Task AddSendPortGroupNodesAsync(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges,
        string appNodeId,
        BizTalkSqlScope sqlScope,
        List<int> applicationIds,
        CancellationToken ct) {

        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        try {
            await ReadSendPortGroupsInto(
                connection,
                sqlScope,
                applicationIds,
                nodes,
                edges,
                appNodeId,
                ct,
                """
SELECT
    spg.nvcName          AS [Name],
    spg.nvcDescription   AS [Description],
    spg.nvcFilter        AS FilterExpression,
    (SELECT COUNT(*) FROM bts_spg_sendport spgs
     WHERE spgs.nSendPortGroupID = spg.nID) AS SendPortCount,
    a.nvcName            AS ApplicationName
FROM bts_sendportgroup spg
INNER JOIN bts_application a ON spg.nApplicationID = a.nID
WHERE spg.nApplicationID IN ({0})
ORDER BY spg.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
""");
        } catch (SqlException ex) when (ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase)) {
            // Same query without FilterExpression; SendPortCount is still computed by the
            // correlated subquery.
            await ReadSendPortGroupsInto(
                connection,
                sqlScope,
                applicationIds,
                nodes,
                edges,
                appNodeId,
                ct,
                """
SELECT
    spg.nvcName          AS [Name],
    spg.nvcDescription   AS [Description],
    (SELECT COUNT(*) FROM bts_spg_sendport spgs
     WHERE spgs.nSendPortGroupID = spg.nID) AS SendPortCount,
    a.nvcName            AS ApplicationName
FROM bts_sendportgroup spg
INNER JOIN bts_application a ON spg.nApplicationID = a.nID
WHERE spg.nApplicationID IN ({0})
ORDER BY spg.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
""");
        }
    }

    #endregion

    #region AddOrchestrationNodesAsync

    /// <summary>
    /// Adds one Orchestration node per row, with an "orchestrates" edge from the application node.
    /// Orchestrations are tied to applications through their assembly, so the IN filter applies to
    /// bts_assembly.nApplicationID.
    /// </summary>
    private async Task AddOrchestrationNodesAsync(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges,
        string appNodeId,
        BizTalkSqlScope sqlScope,
        List<int> applicationIds,
        CancellationToken ct) {

        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        await using var cmd = connection.CreateCommand();
        // BuildInClause receives the command and returns text that is interpolated into the SQL
        // below, so it has to run before CommandText is built.
        var inClause = BuildInClause(cmd, applicationIds);
        // Host is selected as the constant NULL, so the Host property read below ends up as an
        // empty string for every row.
        cmd.CommandText = QualifyManagementSql($"""
SELECT
    o.nvcName               AS [Name],
    o.nvcFullName           AS FullName,
    NULL                    AS Host,
    a.nvcName               AS ApplicationName
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({inClause})
ORDER BY o.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
""", sqlScope);

        // Skip is fixed at 0 and Take at TopologyMaxItems, so only the first page is read; SQL
        // Server's OFFSET/FETCH needs the ORDER BY present in the query.
        cmd.Parameters.Add(new SqlParameter("@Skip", System.Data.SqlDbType.Int) { Value = 0 });
        cmd.Parameters.Add(new SqlParameter("@Take", System.Data.SqlDbType.Int) { Value = TopologyMaxItems });

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct)) {
            // Name, FullName and ApplicationName are read with GetString without a null check, so
            // a NULL in any of them throws while reading that row.
            var name = reader.GetString(reader.GetOrdinal("Name"));
            // The id candidate is the sanitized name with an "orch_" prefix; CreateUniqueNodeId is
            // given the nodes added so far, across all node types.
            var nodeId = CreateUniqueNodeId(nodes, $"orch_{Sanitize(name)}");
            var fullName = reader.GetString(reader.GetOrdinal("FullName"));
            var host = reader.IsDBNull(reader.GetOrdinal("Host")) ? null : reader.GetString(reader.GetOrdinal("Host"));

            // Property keys compare case-insensitively, and absent values are stored as empty
            // strings rather than null.
            nodes.Add(new BizTalkTopologyNodeDto {
                Id = nodeId,
                NodeType = "Orchestration",
                Label = name,
                Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    ["FullName"] = fullName,
                    ["Host"] = host ?? string.Empty,
                    ["ApplicationName"] = reader.GetString(reader.GetOrdinal("ApplicationName"))
                }
            });

            edges.Add(new BizTalkTopologyEdgeDto { SourceId = appNodeId, TargetId = nodeId, EdgeType = "orchestrates" });
        }
    }

    #endregion

    #region AddMapNodesAsync

    /// <summary>
    /// Adds one Map node per bt_MapSpec row of the given applications, with a "transforms" edge
    /// from the application node. The label, full name and schema values are all computed in SQL,
    /// and the C# side only copies them into properties.
    /// </summary>
    private async Task AddMapNodesAsync(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges,
        string appNodeId,
        BizTalkSqlScope sqlScope,
        List<int> applicationIds,
        CancellationToken ct) {

        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        await using var cmd = connection.CreateCommand();
        // In the query below, OUTER APPLY keeps maps whose docspec has no bt_DocumentSpec row, and
        // ORDER BY the input then output docspec names decides which maps fall within the
        // TopologyMaxItems limit.
        var inClause = BuildInClause(cmd, applicationIds);

        // Resolve full message types via bt_DocumentSpec (name may repeat; outer query returns one row per map).
        cmd.CommandText = QualifyManagementSql($"""
SELECT
    CASE
        WHEN m.indoc_docspec_name IS NULL AND m.outdoc_docspec_name IS NULL THEN N'(unknown map)'
        ELSE RIGHT(ISNULL(m.indoc_docspec_name, N'?'), CHARINDEX(N'.', REVERSE(ISNULL(m.indoc_docspec_name, N'?')) + N'.') - 1)
             + N' → ' +
             RIGHT(ISNULL(m.outdoc_docspec_name, N'?'), CHARINDEX(N'.', REVERSE(ISNULL(m.outdoc_docspec_name, N'?')) + N'.') - 1)
    END AS [Name],
    CONVERT(NVARCHAR(50), m.id) AS MapId,
    ISNULL(m.indoc_docspec_name, N'') + N' -> ' + ISNULL(m.outdoc_docspec_name, N'') AS FullName,
    COALESCE(NULLIF(dsIn.msgtype, N''), m.indoc_docspec_name) AS SourceSchema,
    COALESCE(NULLIF(dsOut.msgtype, N''), m.outdoc_docspec_name) AS TargetSchema,
    a.nvcName AS ApplicationName
FROM bt_MapSpec m
INNER JOIN bts_assembly asm ON m.assemblyid = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
OUTER APPLY (SELECT TOP 1 dsi.msgtype FROM bt_DocumentSpec dsi WHERE dsi.docspec_name = m.indoc_docspec_name) dsIn
OUTER APPLY (SELECT TOP 1 dso.msgtype FROM bt_DocumentSpec dso WHERE dso.docspec_name = m.outdoc_docspec_name) dsOut
WHERE asm.nApplicationID IN ({inClause})
ORDER BY m.indoc_docspec_name, m.outdoc_docspec_name
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
""", sqlScope);

        // Same paging as orchestrations: first page only, at most TopologyMaxItems maps.
        cmd.Parameters.Add(new SqlParameter("@Skip", System.Data.SqlDbType.Int) { Value = 0 });
        cmd.Parameters.Add(new SqlParameter("@Take", System.Data.SqlDbType.Int) { Value = TopologyMaxItems });

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct)) {
            // Name is derived in SQL from the text after the last dot of each docspec name. For
            // example, "Ns.Schemas.Order" reversed with a trailing dot finds the dot at position
            // 6, so RIGHT takes 5 characters, giving "Order". A name without a dot is kept whole,
            // a missing side becomes "?", and a map with both sides missing becomes "(unknown
            // map)".
            var label = reader.GetString(reader.GetOrdinal("Name"));
            // Maps can share a label, such as two "Order → Invoice" maps, so the sanitized label
            // is only a candidate id passed to CreateUniqueNodeId.
            var nodeId = CreateUniqueNodeId(nodes, $"map_{Sanitize(label)}");

            // SourceSchema and TargetSchema use the msgtype of a matching bt_DocumentSpec row,
            // treat an empty msgtype as missing, and fall back to the raw docspec name. FullName
            // joins both raw names with " -> ", using empty text for a NULL side. MapId is
            // converted to NVARCHAR in SQL so GetString can read it.
            nodes.Add(new BizTalkTopologyNodeDto {
                Id = nodeId,
                NodeType = "Map",
                Label = label,
                Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
                    ["MapId"] = reader.IsDBNull(reader.GetOrdinal("MapId")) ? "" : reader.GetString(reader.GetOrdinal("MapId")),
                    ["FullName"] = reader.GetString(reader.GetOrdinal("FullName")),
                    ["SourceSchema"] = reader.IsDBNull(reader.GetOrdinal("SourceSchema")) ? "" : reader.GetString(reader.GetOrdinal("SourceSchema")),
                    ["TargetSchema"] = reader.IsDBNull(reader.GetOrdinal("TargetSchema")) ? "" : reader.GetString(reader.GetOrdinal("TargetSchema")),
                    ["ApplicationName"] = reader.GetString(reader.GetOrdinal("ApplicationName"))
                }
            });

            // Edge direction is application to map, matching the other node types, which all hang
            // directly off appNodeId.
            edges.Add(new BizTalkTopologyEdgeDto { SourceId = appNodeId, TargetId = nodeId, EdgeType = "transforms" });
        }
    }
    #endregion
}

#endregion
