/*
 * Adds BizTalk artifacts from the Management database to a topology graph held in two caller-owned
 * lists: schema and pipeline nodes with edges from an application node, and edges from receive and
 * send ports to the maps bound to them. Each method opens its own connection on the config
 * connection string. Each builds the application filter with BuildInClause and lets
 * QualifyManagementSql rewrite the SQL for the given scope. The map-binding methods create no
 * nodes; they only link port and map nodes already in the list, so they must run after those nodes
 * exist or they add nothing.
 */
using Microsoft.Data.SqlClient;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Services
{
    /// <summary>
    /// Concrete implementation of <see cref="IBizTalkDiscoveryService"/>.
    /// Reads BizTalk artifacts from the BizTalkMgmtDb database via dynamic SQL.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Connection:</b> Always uses the config database connection string. SQL objects are
    /// qualified at runtime for the active BizTalk Management database.
    /// </para>
    /// </remarks>
    public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
    {
        /// <summary>
        /// Links receive-port nodes to map nodes using the receive-port transform bindings of the
        /// given applications. Both ends are resolved against nodes already in the list, and rows
        /// that cannot be resolved are dropped.
        /// </summary>
        private async Task AddReceivePortMapBindingEdgesAsync(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, BizTalkSqlScope sqlScope, List<int> applicationIds, CancellationToken ct)
        {
            // Ports are matched by Label, not Id, and case-insensitively. If nodes labelled
            // "RP_In" and "rp_in" both exist, they form one group and only the first node's Id is
            // kept.
            var receivePortIdByName = nodes
                .Where(node => string.Equals(node.NodeType, "ReceivePort", StringComparison.OrdinalIgnoreCase))
                .GroupBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First().Id, StringComparer.OrdinalIgnoreCase);

            // Map nodes are keyed by their "MapId" property; maps with no such property, or a
            // blank one, cannot be targets. The case-insensitive comparer lets the uppercase GUID
            // text that SQL Server produces match a lowercase stored value.
            var mapIdByGuid = nodes
                .Where(node => string.Equals(node.NodeType, "Map", StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrWhiteSpace(node.Properties?.GetValueOrDefault("MapId")))
                .GroupBy(node => node.Properties!["MapId"], StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First().Id, StringComparer.OrdinalIgnoreCase);

            // If either lookup is empty, no row could produce an edge, so the method returns
            // before opening a connection.
            if (receivePortIdByName.Count == 0 || mapIdByGuid.Count == 0)
            {
                return;
            }

            // The connection is opened outside the try below, so failures to connect or open are
            // not caught there and reach the caller.
            await using var connection = new SqlConnection(_configConnectionString);
            await connection.OpenAsync(ct);
            await using var cmd = connection.CreateCommand();
            // BuildInClause receives the command along with the ids, and its returned text is
            // placed inside the IN (...) list of the query.
            var inClause = BuildInClause(cmd, applicationIds);
            cmd.CommandText = QualifyManagementSql($"""
                SELECT
                    rp.nvcName                                  AS ReceivePortName,
                    CONVERT(NVARCHAR(50), rpt.uidTransformGUID) AS MapId,
                    a.nvcName                                   AS ApplicationName
                FROM bts_receiveport_transform rpt
                INNER JOIN bts_receiveport rp ON rp.nID = rpt.nReceivePortID
                INNER JOIN bts_application a ON rp.nApplicationID = a.nID
                WHERE rp.nApplicationID IN ({inClause})
                ORDER BY rp.nvcName;
                """, sqlScope);

            // Only SQL errors reporting a missing table or column are swallowed; any other
            // SqlException propagates. Edges added before such an error stay in the list.
            try
            {
                await using var reader = await cmd.ExecuteReaderAsync(ct);
                while (await reader.ReadAsync(ct))
                {
                    var receivePortName = reader.GetString(reader.GetOrdinal("ReceivePortName"));
                    // A NULL transform GUID becomes null here and is then skipped by the blank
                    // check that follows.
                    var mapGuid = reader.IsDBNull(reader.GetOrdinal("MapId")) ? null : reader.GetString(reader.GetOrdinal("MapId"));
                    // A row is skipped when its GUID is blank, its port name matches no port node,
                    // or its GUID matches no map node. For example, a row for "RP_In" whose map
                    // was filtered out of the node list adds nothing.
                    if (string.IsNullOrWhiteSpace(mapGuid)
                        || !receivePortIdByName.TryGetValue(receivePortName, out var receivePortNodeId)
                        || !mapIdByGuid.TryGetValue(mapGuid, out var resolvedMapNodeId))
                    {
                        continue;
                    }

                    // The same port and map can appear in several rows, so an existing edge is
                    // looked up first. The edge type is compared case-insensitively and the ids
                    // exactly. This scans the whole edge list once per row.
                    var alreadyExists = edges.Any(edge =>
                        string.Equals(edge.EdgeType, "receiveport-map", StringComparison.OrdinalIgnoreCase)
                        && string.Equals(edge.SourceId, receivePortNodeId, StringComparison.Ordinal)
                        && string.Equals(edge.TargetId, resolvedMapNodeId, StringComparison.Ordinal));

                    if (!alreadyExists)
                    {
                        edges.Add(new BizTalkTopologyEdgeDto
                        {
                            SourceId = receivePortNodeId,
                            TargetId = resolvedMapNodeId,
                            EdgeType = "receiveport-map"
                        });
                    }
                }
            }
            catch (SqlException ex) when (ex.Message.Contains("Invalid object name", StringComparison.OrdinalIgnoreCase)
                || ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase))
            {
                // Binding tables can vary by BizTalk version; ignore in that case.
            }
        }

        /// <summary>
        /// Does the same as the receive-port method for send ports. It reads the send-port
        /// transform bindings and adds "sendport-map" edges from send-port nodes, matched by label,
        /// to map nodes, matched by MapId.
        /// </summary>
        private async Task AddSendPortMapBindingEdgesAsync(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, BizTalkSqlScope sqlScope, List<int> applicationIds, CancellationToken ct)
        {
            var sendPortIdByName = nodes
                .Where(node => string.Equals(node.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase))
                .GroupBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First().Id, StringComparer.OrdinalIgnoreCase);

            var mapIdByGuid = nodes
                .Where(node => string.Equals(node.NodeType, "Map", StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrWhiteSpace(node.Properties?.GetValueOrDefault("MapId")))
                .GroupBy(node => node.Properties!["MapId"], StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First().Id, StringComparer.OrdinalIgnoreCase);

            // With no send-port nodes or no map nodes, nothing could be linked, so no query is
            // run.
            if (sendPortIdByName.Count == 0 || mapIdByGuid.Count == 0)
            {
                return;
            }

            await using var connection = new SqlConnection(_configConnectionString);
            await connection.OpenAsync(ct);
            await using var cmd = connection.CreateCommand();
            var inClause = BuildInClause(cmd, applicationIds);
            // Same shape as the receive-port query. Rows are ordered by port name, but the result
            // does not depend on the order, because duplicates are filtered against the edge list.
            cmd.CommandText = QualifyManagementSql($"""
                SELECT
                    sp.nvcName                                  AS SendPortName,
                    CONVERT(NVARCHAR(50), spt.uidTransformGUID) AS MapId,
                    a.nvcName                                   AS ApplicationName
                FROM bts_sendport_transform spt
                INNER JOIN bts_sendport sp ON sp.nID = spt.nSendPortID
                INNER JOIN bts_application a ON sp.nApplicationID = a.nID
                WHERE sp.nApplicationID IN ({inClause})
                ORDER BY sp.nvcName;
                """, sqlScope);

            try
            {
                await using var reader = await cmd.ExecuteReaderAsync(ct);
                while (await reader.ReadAsync(ct))
                {
                    var sendPortName = reader.GetString(reader.GetOrdinal("SendPortName"));
                    var mapGuid = reader.IsDBNull(reader.GetOrdinal("MapId")) ? null : reader.GetString(reader.GetOrdinal("MapId"));
                    if (string.IsNullOrWhiteSpace(mapGuid)
                        || !sendPortIdByName.TryGetValue(sendPortName, out var sendPortNodeId)
                        || !mapIdByGuid.TryGetValue(mapGuid, out var mapNodeId))
                    {
                        continue;
                    }

                    // Deduplicates per port and map pair, as in the receive-port method, so
                    // repeated binding rows produce a single "sendport-map" edge.
                    var alreadyExists = edges.Any(edge =>
                        string.Equals(edge.EdgeType, "sendport-map", StringComparison.OrdinalIgnoreCase)
                        && string.Equals(edge.SourceId, sendPortNodeId, StringComparison.Ordinal)
                        && string.Equals(edge.TargetId, mapNodeId, StringComparison.Ordinal));

                    if (!alreadyExists)
                    {
                        edges.Add(new BizTalkTopologyEdgeDto
                        {
                            SourceId = sendPortNodeId,
                            TargetId = mapNodeId,
                            EdgeType = "sendport-map"
                        });
                    }
                }
            }
            catch (SqlException ex) when (ex.Message.Contains("Invalid object name", StringComparison.OrdinalIgnoreCase)
                || ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase))
            {
                // Binding tables can vary by BizTalk version; ignore in that case.
            }
        }

        /// <summary>
        /// Adds one node per document schema in the given applications, each with a "uses-schema"
        /// edge from the single appNodeId. This holds even when several application ids are queried
        /// together.
        /// </summary>
        private async Task AddSchemaNodesAsync(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, List<int> applicationIds, CancellationToken ct)
        {
            await using var connection = new SqlConnection(_configConnectionString);
            await connection.OpenAsync(ct);
            await using var cmd = connection.CreateCommand();
            var inClause = BuildInClause(cmd, applicationIds);
            // OFFSET and FETCH cap the result at TopologyMaxItems rows in total across all listed
            // applications, not per application. T-SQL only accepts OFFSET when there is an ORDER
            // BY, which docspec_name provides.
            cmd.CommandText = QualifyManagementSql($"""
                SELECT
                    d.docspec_name  AS [Name],
                    d.clr_typename  AS FullName,
                    d.xsd_type      AS SchemaType,
                    d.msgtype       AS MessageType,
                    a.nvcName       AS ApplicationName
                FROM bt_DocumentSpec d
                INNER JOIN bts_assembly asm ON d.assemblyid = asm.nID
                INNER JOIN bts_application a ON asm.nApplicationID = a.nID
                WHERE asm.nApplicationID IN ({inClause})
                ORDER BY d.docspec_name
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """, sqlScope);

            // Skip is fixed at 0, so only the first page by name is ever read.
            cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = 0 });
            cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = TopologyMaxItems });

            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                var name = reader.GetString(reader.GetOrdinal("Name"));
                var messageTypeOrdinal = reader.GetOrdinal("MessageType");
                // Only MessageType is checked for NULL here. A NULL becomes an empty string, which
                // makes the node a plain "Schema" node instead of a "MessageType" node.
                var messageType = reader.IsDBNull(messageTypeOrdinal) ? string.Empty : reader.GetString(messageTypeOrdinal);
                var isMessageType = !string.IsNullOrWhiteSpace(messageType);
                // The label shows the trimmed message type when there is one, else the docspec
                // name. The stored "MessageType" property keeps the untrimmed text.
                var label = isMessageType ? messageType.Trim() : name;
                // The id is built from the docspec name even when the label is the message type.
                // CreateUniqueNodeId receives the existing nodes, and its result is used as both
                // the node Id and the edge target.
                var nodeId = CreateUniqueNodeId(nodes, "sch_" + Sanitize(name));
                nodes.Add(new BizTalkTopologyNodeDto
                {
                    Id = nodeId,
                    NodeType = isMessageType ? "MessageType" : "Schema",
                    Label = label,
                    Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        ["Name"] = name,
                        ["DocSpecName"] = name,
                        ["FullName"] = reader.GetString(reader.GetOrdinal("FullName")),
                        ["SchemaType"] = reader.GetString(reader.GetOrdinal("SchemaType")),
                        ["MessageType"] = messageType,
                        ["ApplicationName"] = reader.GetString(reader.GetOrdinal("ApplicationName")),
                    }
                });

                // The edge always starts at appNodeId, whichever application the schema row names
                // in its ApplicationName property.
                edges.Add(new BizTalkTopologyEdgeDto
                {
                    SourceId = appNodeId,
                    TargetId = nodeId,
                    EdgeType = "uses-schema"
                });
            }
        }

        /// <summary>
        /// Adds one "Pipeline" node per pipeline in the given applications, with a "uses-pipeline"
        /// edge from appNodeId. It uses the same single-page TopologyMaxItems cap as the schema
        /// query.
        /// </summary>
        private async Task AddPipelineNodesAsync(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, List<int> applicationIds, CancellationToken ct)
        {
            await using var connection = new SqlConnection(_configConnectionString);
            await connection.OpenAsync(ct);
            await using var cmd = connection.CreateCommand();
            var inClause = BuildInClause(cmd, applicationIds);
            // Category is read as PipelineTypeCode and is only turned into a label after reading.
            // Rows are paged by pipeline name, so the first TopologyMaxItems names are kept.
            cmd.CommandText = QualifyManagementSql($"""
                SELECT
                    p.Name               AS [Name],
                    p.FullyQualifiedName AS FullName,
                    p.Category           AS PipelineTypeCode,
                    a.nvcName            AS ApplicationName
                FROM bts_pipeline p
                INNER JOIN bts_assembly asm ON p.nAssemblyID = asm.nID
                INNER JOIN bts_application a ON asm.nApplicationID = a.nID
                WHERE asm.nApplicationID IN ({inClause})
                ORDER BY p.Name
                OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;
                """, sqlScope);

            // These are the same fixed first-page parameters as in the schema query; raising
            // TopologyMaxItems is the only way to include more pipelines.
            cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = 0 });
            cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = TopologyMaxItems });

            await using var reader = await cmd.ExecuteReaderAsync(ct);
            while (await reader.ReadAsync(ct))
            {
                var name = reader.GetString(reader.GetOrdinal("Name"));
                var nodeId = CreateUniqueNodeId(nodes, "pip_" + Sanitize(name));

                // Map the pipeline Category code to a display label: 1 = Receive, otherwise Send.
                var categoryCode = Convert.ToInt32(reader.GetValue(reader.GetOrdinal("PipelineTypeCode")));
                // Convert.ToInt32 over GetValue accepts whatever integer type the Category column
                // returns. Under this mapping a code of 2, or any value other than 1, is labelled
                // "Send".
                var pipelineTypeLabel = categoryCode == 1 ? "Receive" : "Send";

                // The node is labelled with the short pipeline name, and its Id uses the "pip_"
                // prefix passed to CreateUniqueNodeId. The fully qualified name is kept only in
                // the properties.
                nodes.Add(new BizTalkTopologyNodeDto
                {
                    Id = nodeId,
                    NodeType = "Pipeline",
                    Label = name,
                    Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                    {
                        ["FullName"] = reader.GetString(reader.GetOrdinal("FullName")),
                        ["PipelineType"] = pipelineTypeLabel,
                        ["ApplicationName"] = reader.GetString(reader.GetOrdinal("ApplicationName")),
                    }
                });

                // Like the schema edges, every pipeline edge starts at the single appNodeId passed
                // in.
                edges.Add(new BizTalkTopologyEdgeDto
                {
                    SourceId = appNodeId,
                    TargetId = nodeId,
                    EdgeType = "uses-pipeline"
                });
            }
        }

    }
}
