/*
 * Adds topology edges and nodes to shared node and edge lists by querying the management database
 * through a connection opened per call. The two map-binding methods only resolve names and GUIDs
 * against nodes already in the list, so the port and Map nodes must be added before they run; they
 * add nothing if those nodes are absent. The schema and pipeline methods each add one node per row
 * and link it to the given application node. All four limit their query to the given application
 * IDs, and only the map-binding queries tolerate missing tables or columns.
 */
namespace Gallerel.WebAPICore.Services
{
	using System.Data;
	using Microsoft.Data.SqlClient;
	using Gallerel.WebApiCore.ApiControllers.Dtos;

	/// <summary>
	/// Read-only discovery service that queries BizTalk Management and Configuration databases.
	/// </summary>
	public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
	{
		/// <summary>
		/// Links receive ports to their maps by reading transform bindings and matching each row to
		/// existing nodes by port label and map GUID; rows that match no node are dropped silently.
		/// </summary>
		private async Task AddReceivePortMapBindingEdgesAsync(
			List<BizTalkTopologyNodeDto> nodes,
			List<BizTalkTopologyEdgeDto> edges,
			BizTalkSqlScope sqlScope,
			List<int> applicationIds,
			CancellationToken ct)
		{
			// Build lookup: ReceivePort name → node ID.
			var receivePortIdByName = nodes
				.Where(node => string.Equals(node.NodeType, "ReceivePort", StringComparison.OrdinalIgnoreCase))
				.GroupBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
				.ToDictionary(group => group.Key, group => (string)group.First().Id, StringComparer.OrdinalIgnoreCase);

			// Build lookup: map GUID string → node ID.
			var mapIdByGuid = nodes
				.Where(node => string.Equals(node.NodeType, "Map", StringComparison.OrdinalIgnoreCase)
					&& !string.IsNullOrWhiteSpace(node.Properties?.GetValueOrDefault("MapId")))
				.GroupBy(node => node.Properties["MapId"], StringComparer.OrdinalIgnoreCase)
				.ToDictionary(group => group.Key, group => (string)group.First().Id, StringComparer.OrdinalIgnoreCase);

			// Without at least one port and one map node no row could produce an edge, so the
			// database round trip is skipped.
			if (receivePortIdByName.Count == 0 || mapIdByGuid.Count == 0)
			{
				return;
			}

			// Each method opens its own connection, disposed when the method returns, so none of
			// them depends on a connection left open by another.
			await using var connection = new SqlConnection(_configConnectionString);
			await connection.OpenAsync(ct);

			await using var cmd = connection.CreateCommand();
			// The command is handed to BuildInClause before CommandText is set; the returned text
			// is placed inside the IN list of the query below.
			string inClause = BuildInClause(cmd, applicationIds);
			cmd.CommandText = QualifyManagementSql($@"SELECT
    rp.nvcName                                  AS ReceivePortName,
    CONVERT(NVARCHAR(50), rpt.uidTransformGUID) AS MapId,
    a.nvcName                                   AS ApplicationName
FROM bts_receiveport_transform rpt
INNER JOIN bts_receiveport rp ON rp.nID = rpt.nReceivePortID
INNER JOIN bts_application a ON rp.nApplicationID = a.nID
WHERE rp.nApplicationID IN ({inClause})
ORDER BY rp.nvcName;", sqlScope);

			// Only executing and reading are guarded; a failure to open the connection still
			// propagates to the caller.
			try
			{
				await using var reader = await cmd.ExecuteReaderAsync(ct);
				while (await reader.ReadAsync(ct))
				{
					string receivePortName = reader.GetString(reader.GetOrdinal("ReceivePortName"));
					// A NULL GUID becomes null and fails the whitespace check below, so that row
					// is skipped rather than throwing.
					string mapGuid = reader.IsDBNull(reader.GetOrdinal("MapId")) ? null : reader.GetString(reader.GetOrdinal("MapId"));
					// Port names compare ignoring case, as do GUIDs, so a map whose MapId property
					// is stored in different letter case than the GUID converted by the query
					// still matches.
					if (!string.IsNullOrWhiteSpace(mapGuid)
						&& receivePortIdByName.TryGetValue(receivePortName, out string receivePortNodeId)
						&& mapIdByGuid.TryGetValue(mapGuid, out string resolvedMapNodeId))
					{
						// Several transform rows can bind the same port to the same map, and edges
						// may already hold this pair from an earlier call; this linear scan keeps
						// one edge per pair, at a cost of rows times edges.
						bool exists = edges.Any(edge =>
							string.Equals(edge.EdgeType, "receiveport-map", StringComparison.OrdinalIgnoreCase)
							&& string.Equals(edge.SourceId, receivePortNodeId, StringComparison.Ordinal)
							&& string.Equals(edge.TargetId, resolvedMapNodeId, StringComparison.Ordinal));

						if (!exists)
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
			}
			catch (SqlException ex) when (ex.Message.Contains("Invalid object name", StringComparison.OrdinalIgnoreCase)
				|| ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase))
			{
				// Transform tables may not exist in all BizTalk versions.
			}
		}

		/// <summary>
		/// Mirrors the receive-port method for send ports, with its own edge type so the duplicate
		/// check never confuses the two kinds of binding.
		/// </summary>
		private async Task AddSendPortMapBindingEdgesAsync(
			List<BizTalkTopologyNodeDto> nodes,
			List<BizTalkTopologyEdgeDto> edges,
			BizTalkSqlScope sqlScope,
			List<int> applicationIds,
			CancellationToken ct)
		{
			// Build lookup: SendPort name → node ID.
			var sendPortIdByName = nodes
				.Where(node => string.Equals(node.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase))
				.GroupBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
				.ToDictionary(group => group.Key, group => (string)group.First().Id, StringComparer.OrdinalIgnoreCase);

			// Build lookup: map GUID string → node ID.
			var mapIdByGuid = nodes
				.Where(node => string.Equals(node.NodeType, "Map", StringComparison.OrdinalIgnoreCase)
					&& !string.IsNullOrWhiteSpace(node.Properties?.GetValueOrDefault("MapId")))
				.GroupBy(node => node.Properties["MapId"], StringComparer.OrdinalIgnoreCase)
				.ToDictionary(group => group.Key, group => (string)group.First().Id, StringComparer.OrdinalIgnoreCase);

			// Nothing can be matched without both lookups populated, so no query is run.
			if (sendPortIdByName.Count == 0 || mapIdByGuid.Count == 0)
			{
				return;
			}

			await using var connection = new SqlConnection(_configConnectionString);
			await connection.OpenAsync(ct);

			await using var cmd = connection.CreateCommand();
			string inClause = BuildInClause(cmd, applicationIds);
			cmd.CommandText = QualifyManagementSql($@"SELECT
    sp.nvcName                                  AS SendPortName,
    CONVERT(NVARCHAR(50), spt.uidTransformGUID) AS MapId,
    a.nvcName                                   AS ApplicationName
FROM bts_sendport_transform spt
INNER JOIN bts_sendport sp ON sp.nID = spt.nSendPortID
INNER JOIN bts_application a ON sp.nApplicationID = a.nID
WHERE sp.nApplicationID IN ({inClause})
ORDER BY sp.nvcName;", sqlScope);

			// Only these two message fragments are swallowed; any other SqlException, or a
			// cancellation, still reaches the caller.
			try
			{
				await using var reader = await cmd.ExecuteReaderAsync(ct);
				while (await reader.ReadAsync(ct))
				{
					string sendPortName = reader.GetString(reader.GetOrdinal("SendPortName"));
					string mapGuid = reader.IsDBNull(reader.GetOrdinal("MapId")) ? null : reader.GetString(reader.GetOrdinal("MapId"));
					if (!string.IsNullOrWhiteSpace(mapGuid)
						&& sendPortIdByName.TryGetValue(sendPortName, out string sendPortNodeId)
						&& mapIdByGuid.TryGetValue(mapGuid, out string mapNodeId))
					{
						// For example, two rows binding port "Out" to the same map GUID yield one
						// edge: the second row finds the first edge and is skipped.
						bool exists = edges.Any(edge =>
							string.Equals(edge.EdgeType, "sendport-map", StringComparison.OrdinalIgnoreCase)
							&& string.Equals(edge.SourceId, sendPortNodeId, StringComparison.Ordinal)
							&& string.Equals(edge.TargetId, mapNodeId, StringComparison.Ordinal));

						if (!exists)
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
			}
			catch (SqlException ex) when (ex.Message.Contains("Invalid object name", StringComparison.OrdinalIgnoreCase)
				|| ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase))
			{
				// Transform tables may not exist in all BizTalk versions.
			}
		}

		/// <summary>
		/// Unlike the map-binding methods there is no catch here, so a missing table or column ends
		/// the call with an exception.
		/// </summary>
		private async Task AddSchemaNodesAsync(
			List<BizTalkTopologyNodeDto> nodes,
			List<BizTalkTopologyEdgeDto> edges,
			string appNodeId,
			BizTalkSqlScope sqlScope,
			List<int> applicationIds,
			CancellationToken ct)
		{
			await using var connection = new SqlConnection(_configConnectionString);
			await connection.OpenAsync(ct);

			await using var cmd = connection.CreateCommand();
			string inClause = BuildInClause(cmd, applicationIds);
			cmd.CommandText = QualifyManagementSql($@"SELECT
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
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;", sqlScope);

			// With a zero offset, OFFSET/FETCH returns only the first TopologyMaxItems schemas in
			// name order; later ones are never read, and ORDER BY is required for OFFSET to be
			// valid.
			cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = 0 });
			cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = TopologyMaxItems });

			await using var reader = await cmd.ExecuteReaderAsync(ct);
			while (await reader.ReadAsync(ct))
			{
				string docSpecName = reader.GetString(reader.GetOrdinal("Name"));
				int messageTypeOrdinal = reader.GetOrdinal("MessageType");
				// A NULL message type becomes empty, which makes the node a plain "Schema" below.
				string rawMessageType = reader.IsDBNull(messageTypeOrdinal) ? string.Empty : reader.GetString(messageTypeOrdinal);
				bool isMessageType = !string.IsNullOrWhiteSpace(rawMessageType);
				// For example, a message type of " ns#Order " labels the node "ns#Order" and sets
				// its type to "MessageType", while the MessageType property keeps the untrimmed
				// text.
				string label = isMessageType ? rawMessageType.Trim() : docSpecName;
				// The ID always derives from the schema name, even when the label shows the
				// message type; the current node list is passed in so the new ID can be checked
				// against existing ones.
				string schemaNodeId = CreateUniqueNodeId(nodes, "sch_" + Sanitize(docSpecName));

				nodes.Add(new BizTalkTopologyNodeDto
				{
					Id = schemaNodeId,
					NodeType = isMessageType ? "MessageType" : "Schema",
					Label = label,
					Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
					{
						["Name"] = docSpecName,
						["DocSpecName"] = docSpecName,
						["FullName"] = reader.GetString(reader.GetOrdinal("FullName")),
						["SchemaType"] = reader.GetString(reader.GetOrdinal("SchemaType")),
						["MessageType"] = rawMessageType,
						["ApplicationName"] = reader.GetString(reader.GetOrdinal("ApplicationName"))
					}
				});

				// Every schema row also gets an edge from the application node, even when several
				// application IDs were queried.
				edges.Add(new BizTalkTopologyEdgeDto
				{
					SourceId = appNodeId,
					TargetId = schemaNodeId,
					EdgeType = "uses-schema"
				});
			}
		}

		/// <summary>
		/// Adds one Pipeline node per row, capped like schemas, with a direction taken from the
		/// category code, each linked to the application node.
		/// </summary>
		private async Task AddPipelineNodesAsync(
			List<BizTalkTopologyNodeDto> nodes,
			List<BizTalkTopologyEdgeDto> edges,
			string appNodeId,
			BizTalkSqlScope sqlScope,
			List<int> applicationIds,
			CancellationToken ct)
		{
			await using var connection = new SqlConnection(_configConnectionString);
			await connection.OpenAsync(ct);

			await using var cmd = connection.CreateCommand();
			string inClause = BuildInClause(cmd, applicationIds);
			cmd.CommandText = QualifyManagementSql($@"SELECT
    p.Name               AS [Name],
    p.FullyQualifiedName AS FullName,
    p.Category           AS PipelineTypeCode,
    a.nvcName            AS ApplicationName
FROM bts_pipeline p
INNER JOIN bts_assembly asm ON p.nAssemblyID = asm.nID
INNER JOIN bts_application a ON asm.nApplicationID = a.nID
WHERE asm.nApplicationID IN ({inClause})
ORDER BY p.Name
OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY;", sqlScope);

			cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = 0 });
			cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = TopologyMaxItems });

			await using var reader = await cmd.ExecuteReaderAsync(ct);
			while (await reader.ReadAsync(ct))
			{
				string name = reader.GetString(reader.GetOrdinal("Name"));
				string pipelineNodeId = CreateUniqueNodeId(nodes, "pip_" + Sanitize(name));
				// Reading through GetValue and Convert accepts whichever integer type the column
				// comes back as.
				int pipelineTypeCode = Convert.ToInt32(reader.GetValue(reader.GetOrdinal("PipelineTypeCode")));
				// Only code 1 maps to "Receive"; every other value, whether 0, 2 or anything else,
				// is labelled "Send".
				string pipelineType = pipelineTypeCode == 1 ? "Receive" : "Send";

				nodes.Add(new BizTalkTopologyNodeDto
				{
					Id = pipelineNodeId,
					NodeType = "Pipeline",
					Label = name,
					Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
					{
						["FullName"] = reader.GetString(reader.GetOrdinal("FullName")),
						["PipelineType"] = pipelineType,
						["ApplicationName"] = reader.GetString(reader.GetOrdinal("ApplicationName"))
					}
				});

				// The edge reuses the ID returned by CreateUniqueNodeId, so it always points at
				// the node just added even if the sanitized name already existed.
				edges.Add(new BizTalkTopologyEdgeDto
				{
					SourceId = appNodeId,
					TargetId = pipelineNodeId,
					EdgeType = "uses-pipeline"
				});
			}
		}
	}
}
