/*
 * Discovers entry points, exit points, exit-point groups, workflows and transforms for a set of
 * application ids by querying the configuration database. For each row it appends one node, plus
 * one edge from the given application node, to the caller's shared node and edge lists. Every
 * method opens its own connection and reads only the first TopologyMaxItems rows of its kind.
 * Receive locations, send ports and send port groups pass their query text to row-processing
 * helpers. When SQL Server rejects a column or object name, they step down to narrower queries.
 * Orchestrations and maps build their id list and read rows inline.
 */
using Microsoft.Data.SqlClient;

using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Service responsible for discovering BizTalk configuration and building topology graph.
/// </summary>
public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
{
    /// <summary>
    /// Adds receive location nodes to the topology graph.
    /// </summary>
    /// <remarks>
    /// Why: Receive locations are the entry points for BizTalk message processing.
    /// Architecture: Queries adm_ReceiveLocation to discover inbound endpoints.
    /// </remarks>
    private async Task AddReceiveLocationNodesAsync(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, List<int> applicationIds, CancellationToken ct)
    {
        // Each Add method opens and disposes its own connection, so no connection is shared
        // between them; a fallback retry below reuses this same open connection.
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        // Full query: the adapter name comes from adm_Adapter, and IsEnabled inverts the Disabled
        // flag, so Disabled = 0 gives 1 and any other value gives 0. The {0} slot for application
        // ids is left unfilled here; the helper receives both this text and applicationIds.
        string sql1 = @"SELECT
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
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

        // Fallback with the same column names and order, but without the adm_Adapter join, so
        // TransportType is always NULL.
        string sql2 = @"SELECT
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
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

        // The exception filter matches on message text, so only invalid column or object name
        // errors trigger the retry; other SQL errors, and any failure of the fallback query
        // itself, propagate to the caller.
        try
        {
            await ReceiveLocationDiscovery_ProcessRowsAsync(nodes, edges, appNodeId, sqlScope, applicationIds, connection, sql1, ct);
        }
        catch (SqlException ex) when (ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase) || ex.Message.Contains("Invalid object name", StringComparison.OrdinalIgnoreCase))
        {
            // Retries on the same open connection and into the same lists; nothing the failed
            // attempt appended is removed.
            await ReceiveLocationDiscovery_ProcessRowsAsync(nodes, edges, appNodeId, sqlScope, applicationIds, connection, sql2, ct);
        }
    }

    /// <summary>
    /// Adds send port nodes to the topology graph.
    /// </summary>
    /// <remarks>
    /// Why: Send ports are the exit points for BizTalk message processing.
    /// Architecture: Queries bts_sendport and related transport tables.
    /// </remarks>
    private async Task AddSendPortNodesAsync(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, List<int> applicationIds, CancellationToken ct)
    {
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        // The primary transport comes from a LEFT JOIN restricted to bIsPrimary = 1, so a port
        // with no primary transport row still appears, with NULL address and type.
        string sql1 = @"SELECT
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
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

        // Four queries form a ladder, each tried when the previous fails: sql1 has
        // FilterExpression and the adapter join, sql2 drops FilterExpression, sql3 restores it but
        // drops the adapter join, and sql4 drops both. Each level filters on different error
        // messages.
        try
        {
            await SendPortDiscovery_ProcessRowsAsync(nodes, edges, appNodeId, sqlScope, applicationIds, connection, sql1, ct);
        }
        catch (SqlException ex) when (ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase) || ex.Message.Contains("Invalid object name", StringComparison.OrdinalIgnoreCase))
        {
            // Used when sql1 reports an invalid column or object name. FilterExpression is left
            // out of the select list entirely rather than returned as NULL.
            string sql2 = @"SELECT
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
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

            try
            {
                await SendPortDiscovery_ProcessRowsAsync(nodes, edges, appNodeId, sqlScope, applicationIds, connection, sql2, ct);
            }
            catch (SqlException ex2) when (ex2.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase) || ex2.Message.Contains("Invalid object name", StringComparison.OrdinalIgnoreCase))
            {
                // Reached when sql2 fails on a column or object name: it brings nvcFilter back but
                // removes the adm_Adapter join, returning PrimaryTransportType as NULL.
                string sql3 = @"SELECT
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
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

                // Only a column error from sql3 moves on to sql4; an object error here propagates.
                try
                {
                    await SendPortDiscovery_ProcessRowsAsync(nodes, edges, appNodeId, sqlScope, applicationIds, connection, sql3, ct);
                }
                catch (SqlException ex3) when (ex3.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase))
                {
                    // Last step: it references neither nvcFilter nor adm_Adapter, so it depends
                    // only on the send port, transport, pipeline and application tables. Its
                    // errors are not caught.
                    string sql4 = @"SELECT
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
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

                    await SendPortDiscovery_ProcessRowsAsync(nodes, edges, appNodeId, sqlScope, applicationIds, connection, sql4, ct);
                }
            }
        }
    }

    /// <summary>
    /// Adds send port group nodes to the topology graph.
    /// </summary>
    /// <remarks>
    /// Why: Send port groups are logical groupings of send ports.
    /// Architecture: Queries bts_sendportgroup and counts member ports.
    /// </remarks>
    private async Task AddSendPortGroupNodesAsync(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, List<int> applicationIds, CancellationToken ct)
    {
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        // SendPortCount is a correlated subquery counting rows in bts_spg_sendport for each group,
        // so a group with no members gets 0 instead of being dropped.
        string sql1 = @"SELECT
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
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

        // Same as sql1 without the nvcFilter column; FilterExpression is absent from the result
        // rather than NULL.
        string sql2 = @"SELECT
    spg.nvcName          AS [Name],
    spg.nvcDescription   AS [Description],
    (SELECT COUNT(*) FROM bts_spg_sendport spgs
     WHERE spgs.nSendPortGroupID = spg.nID) AS SendPortCount,
    a.nvcName            AS ApplicationName
FROM bts_sendportgroup spg
INNER JOIN bts_application a ON spg.nApplicationID = a.nID
WHERE spg.nApplicationID IN ({0})
ORDER BY spg.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;";

        // Only invalid column name errors are retried; a missing table propagates, as does any
        // error from sql2.
        try
        {
            await SendPortGroupDiscovery_ProcessRowsAsync(nodes, edges, appNodeId, sqlScope, applicationIds, connection, sql1, ct);
        }
        catch (SqlException ex) when (ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase))
        {
            await SendPortGroupDiscovery_ProcessRowsAsync(nodes, edges, appNodeId, sqlScope, applicationIds, connection, sql2, ct);
        }
    }

    /// <summary>
    /// Adds orchestration nodes to the topology graph.
    /// </summary>
    /// <remarks>
    /// Why: Orchestrations are business process workflows in BizTalk.
    /// Architecture: Queries bts_orchestration for orchestration metadata.
    /// </remarks>
    private async Task AddOrchestrationNodesAsync(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, List<int> applicationIds, CancellationToken ct)
    {
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        // BuildInClause is given this command before CommandText is set, and the clause it returns
        // is interpolated into the SQL, so it must be this same command that is executed.
        await using var cmd = connection.CreateCommand();
        var inClause = BuildInClause(cmd, applicationIds);

        // Host is selected as a literal NULL, so the Host property below is always an empty
        // string. Orchestrations reach their application only through their assembly, hence the
        // two inner joins.
        cmd.CommandText = QualifyManagementSql($@"SELECT
    o.nvcName               AS [Name],
    o.nvcFullName           AS FullName,
    NULL                    AS Host,
    a.nvcName               AS ApplicationName
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({inClause})
ORDER BY o.nvcName
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;", sqlScope);

        // Fixed first page: skip 0 and take TopologyMaxItems, so at most that many orchestrations
        // are read per call and the rest are omitted; OFFSET/FETCH needs the ORDER BY above.
        cmd.Parameters.Add(new SqlParameter("@Skip", System.Data.SqlDbType.Int) { Value = 0 });
        cmd.Parameters.Add(new SqlParameter("@Take", System.Data.SqlDbType.Int) { Value = TopologyMaxItems });

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            // Name, FullName and ApplicationName are read with GetString and no null check, so a
            // NULL in any of them throws and ends the loop.
            var name = reader.GetString(reader.GetOrdinal("Name"));
            // CreateUniqueNodeId is given the shared node list, which already holds nodes from
            // earlier rows and from the other Add methods.
            var id = CreateUniqueNodeId(nodes, "orch_" + Sanitize(name));

            var fullName = reader.GetString(reader.GetOrdinal("FullName"));
            var host = reader.IsDBNull(reader.GetOrdinal("Host")) ? null : reader.GetString(reader.GetOrdinal("Host"));

            // Property keys compare case-insensitively, so lookups of host or HOST find the same
            // entry.
            nodes.Add(new BizTalkTopologyNodeDto
            {
                Id = id,
                NodeType = "Orchestration",
                Label = name,
                Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["FullName"] = fullName,
                    ["Host"] = host ?? string.Empty,
                    ["ApplicationName"] = reader.GetString(reader.GetOrdinal("ApplicationName"))
                }
            });

            // Every orchestration is linked from the single application node passed in, even when
            // applicationIds holds several applications; only ApplicationName in the properties
            // tells them apart.
            edges.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = appNodeId,
                TargetId = id,
                EdgeType = "orchestrates"
            });
        }
    }

    /// <summary>
    /// Adds map (transform) nodes to the topology graph.
    /// </summary>
    /// <remarks>
    /// Why: Maps define transformations between message formats.
    /// Architecture: Queries bt_MapSpec for transform metadata and assembly containment.
    /// </remarks>
    private async Task AddMapNodesAsync(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, List<int> applicationIds, CancellationToken ct)
    {
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        await using var cmd = connection.CreateCommand();
        var inClause = BuildInClause(cmd, applicationIds);

        // The label keeps only the text after the last dot of each document spec name. For
        // A.B.Order, REVERSE plus an appended dot gives redrO.B.A., CHARINDEX finds the first dot
        // at 6, and RIGHT takes 6 - 1 = 5 characters, Order. The appended dot makes a name with no
        // dot come back whole. A missing side shows as ?, and both missing gives (unknown map).
        cmd.CommandText = QualifyManagementSql($@"SELECT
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
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;", sqlScope);

        // Same first-page limit as orchestrations; rows are ordered by input then output spec
        // name, so those names decide which maps fall inside the TopologyMaxItems cut.
        cmd.Parameters.Add(new SqlParameter("@Skip", System.Data.SqlDbType.Int) { Value = 0 });
        cmd.Parameters.Add(new SqlParameter("@Take", System.Data.SqlDbType.Int) { Value = TopologyMaxItems });

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            // Name is never NULL, since the CASE handles both spec names missing and ISNULL covers
            // one missing.
            var name = reader.GetString(reader.GetOrdinal("Name"));
            // Short labels can repeat across maps; two maps from different namespaces can both
            // read Order → Invoice.
            var id = CreateUniqueNodeId(nodes, "map_" + Sanitize(name));

            // SourceSchema and TargetSchema prefer the message type from bt_DocumentSpec and fall
            // back to the spec name when it is missing or empty. OUTER APPLY with TOP 1 keeps
            // exactly one row per map, whether several document specs match or none do.
            nodes.Add(new BizTalkTopologyNodeDto
            {
                Id = id,
                NodeType = "Map",
                Label = name,
                Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    ["MapId"] = reader.IsDBNull(reader.GetOrdinal("MapId")) ? "" : reader.GetString(reader.GetOrdinal("MapId")),
                    ["FullName"] = reader.GetString(reader.GetOrdinal("FullName")),
                    ["SourceSchema"] = reader.IsDBNull(reader.GetOrdinal("SourceSchema")) ? "" : reader.GetString(reader.GetOrdinal("SourceSchema")),
                    ["TargetSchema"] = reader.IsDBNull(reader.GetOrdinal("TargetSchema")) ? "" : reader.GetString(reader.GetOrdinal("TargetSchema")),
                    ["ApplicationName"] = reader.GetString(reader.GetOrdinal("ApplicationName"))
                }
            });

            // Maps get a transforms edge from the application node; as with orchestrations, all
            // maps share that one source, whatever application they belong to.
            edges.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = appNodeId,
                TargetId = id,
                EdgeType = "transforms"
            });
        }
    }
}
