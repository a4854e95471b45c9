/*
 * Adds send port group nodes and orchestration-binding edges to a topology graph, matches schema
 * nodes by identity, reads the application list with component counts, and samples tracking
 * activity within a time window. The topology helpers share an open connection and the caller's
 * node and edge lists. Each helper formats a SQL template with an IN clause built by BuildInClause
 * on the same command, then qualifies database names through the SQL scope. Binding edges resolve
 * only against nodes already in the list, so ports, groups and orchestrations must be added before
 * the binding query runs. Runtime sampling opens its own connection and reports SQL failures as an
 * "Unavailable" result instead of throwing.
 */
using System.Globalization;
using System.Text;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core.BizTalk;
using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Discovery service for BizTalk applications and their components.
/// </summary>
public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
{
	/// <summary>
	/// Turns each row into a SendPortGroup node and links it from appNodeId with a "sends-to" edge,
	/// whatever the method name suggests.
	/// </summary>
	private async Task SqlExecuteSimpleQueryAsync(
		SqlConnection connection,
		string sql,
		List<int> applicationIds,
		BizTalkSqlScope sqlScope,
		List<BizTalkTopologyNodeDto> nodes,
		List<BizTalkTopologyEdgeDto> edges,
		string appNodeId,
		CancellationToken ct)
	{
		await using var cmd = connection.CreateCommand();
		// The IN clause is built on this command before the text is set, so its text fills the {0}
		// slot of the template; any other literal braces in the template must be doubled for
		// string.Format.
		var whereIn = BuildInClause(cmd, applicationIds);
		cmd.CommandText = QualifyManagementSql(string.Format(sql, whereIn), sqlScope);
		// Paging is fixed to the first TopologyMaxItems rows, so further groups are silently left
		// out of the graph.
		cmd.Parameters.Add(new SqlParameter("@Skip", System.Data.SqlDbType.Int) { Value = 0 });
		cmd.Parameters.Add(new SqlParameter("@Take", System.Data.SqlDbType.Int) { Value = TopologyMaxItems });

		await using var reader = await cmd.ExecuteReaderAsync(ct);

		while (await reader.ReadAsync(ct))
		{
			var name = reader.GetString(reader.GetOrdinal("Name"));
			// The candidate id, "spg_" plus the sanitized name, is passed along with every node
			// collected so far, including nodes added by earlier queries.
			var nodeId = CreateUniqueNodeId(nodes, "spg_" + Sanitize(name));
			// Property values are strings, so the count is stored as text, and the keys ignore
			// case, so a lookup of "applicationname" still finds the entry.
			var properties = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase)
			{
				["SendPortCount"] = reader.GetInt32(reader.GetOrdinal("SendPortCount")).ToString(),
				["ApplicationName"] = reader.GetString(reader.GetOrdinal("ApplicationName"))
			};
			// FilterExpression is optional: the column check lets templates that do not select it
			// share this reader code, and a database null leaves the key absent rather than
			// storing null.
			if (HasColumn(reader, "FilterExpression") && !reader.IsDBNull(reader.GetOrdinal("FilterExpression")))
				properties["FilterExpression"] = reader.GetString(reader.GetOrdinal("FilterExpression"));

			nodes.Add(new BizTalkTopologyNodeDto
			{
				Id = nodeId,
				NodeType = "SendPortGroup",
				Label = name,
				Description = reader.IsDBNull(reader.GetOrdinal("Description")) ? null : reader.GetString(reader.GetOrdinal("Description")),
				Properties = properties
			});

			// Every group gets exactly one edge, always from the application node passed in, even
			// when its ApplicationName column differs.
			edges.Add(new BizTalkTopologyEdgeDto
			{
				SourceId = appNodeId,
				TargetId = nodeId,
				EdgeType = "sends-to"
			});
		}
	}

	/// <summary>
	/// Adds only edges, never nodes. Each row names one orchestration and may also name a receive
	/// port, a send port and a send port group, each with its own application name, so one row can
	/// yield up to three edges.
	/// </summary>
	private async Task ExecuteOrchestrationBindingQueryAsync(
		SqlConnection connection,
		string sql,
		List<int> applicationIds,
		BizTalkSqlScope sqlScope,
		List<BizTalkTopologyNodeDto> nodes,
		List<BizTalkTopologyEdgeDto> edges,
		CancellationToken ct)
	{
		await using var cmd = connection.CreateCommand();
		var whereIn = BuildInClause(cmd, applicationIds);
		cmd.CommandText = QualifyManagementSql(string.Format(sql, whereIn), sqlScope);

		await using var reader = await cmd.ExecuteReaderAsync(ct);

		while (await reader.ReadAsync(ct))
		{
			// Rows whose orchestration was not already added as a node are skipped entirely, so no
			// edge ever points at a missing node.
			var orchestrationId = ResolveNodeId(nodes, "Orchestration", reader.GetString(reader.GetOrdinal("Name")), GetNullableString(reader, "OrchestrationApplicationName"));
			if (orchestrationId is null)
				continue;

			var portName = GetNullableString(reader, "PortName");
			var bindingType = GetNullableString(reader, "BindingType");

			var receivePortName = GetNullableString(reader, "ReceivePortName");
			// Blank or whitespace port names are treated the same as null. Receive ports point
			// into the orchestration, while the send port and group branches below point out of
			// it.
			if (!string.IsNullOrWhiteSpace(receivePortName))
			{
				var receivePortId = ResolveNodeId(nodes, "ReceivePort", receivePortName, GetNullableString(reader, "ReceivePortApplicationName"));
				if (receivePortId is not null)
				{
					// All three edge kinds share the row's port name as the label and its binding
					// type as the technology.
					edges.Add(new BizTalkTopologyEdgeDto
					{
						SourceId = receivePortId,
						TargetId = orchestrationId,
						EdgeType = "orchestration-binding",
						Label = portName,
						Technology = bindingType
					});
				}
			}

			var sendPortName = GetNullableString(reader, "SendPortName");
			if (!string.IsNullOrWhiteSpace(sendPortName))
			{
				var sendPortId = ResolveNodeId(nodes, "SendPort", sendPortName, GetNullableString(reader, "SendPortApplicationName"));
				if (sendPortId is not null)
				{
					edges.Add(new BizTalkTopologyEdgeDto
					{
						SourceId = orchestrationId,
						TargetId = sendPortId,
						EdgeType = "orchestration-binding",
						Label = portName,
						Technology = bindingType
					});
				}
			}

			var sendPortGroupName = GetNullableString(reader, "SendPortGroupName");
			if (!string.IsNullOrWhiteSpace(sendPortGroupName))
			{
				var sendPortGroupId = ResolveNodeId(nodes, "SendPortGroup", sendPortGroupName, GetNullableString(reader, "SendPortGroupApplicationName"));
				if (sendPortGroupId is not null)
				{
					edges.Add(new BizTalkTopologyEdgeDto
					{
						SourceId = orchestrationId,
						TargetId = sendPortGroupId,
						EdgeType = "orchestration-binding",
						Label = portName,
						Technology = bindingType
					});
				}
			}
		}
	}

	// ──────────────────────────────────────────────
	//  Schema node matching
	// ──────────────────────────────────────────────

	private static bool MatchesSchemaIdentity(BizTalkTopologyNodeDto schema, string? schemaName) =>
		string.Equals(schema.Properties?.GetValueOrDefault("DocSpecName"), schemaName, StringComparison.OrdinalIgnoreCase) ||
		string.Equals(schema.Properties?.GetValueOrDefault("Name"), schemaName, StringComparison.OrdinalIgnoreCase) ||
		string.Equals(schema.Properties?.GetValueOrDefault("MessageType"), schemaName, StringComparison.OrdinalIgnoreCase) ||
		string.Equals(schema.Properties?.GetValueOrDefault("FullName"), schemaName, StringComparison.OrdinalIgnoreCase) ||
		string.Equals(schema.Label, schemaName, StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// Because both sides may be null, a null preferred name matches any schema that has no
	/// ApplicationName property or no property bag at all.
	/// </summary>
	private static bool BelongsToPreferredApplication(BizTalkTopologyNodeDto schema, string? preferredApplicationName) =>
		string.Equals(schema.Properties?.GetValueOrDefault("ApplicationName"), preferredApplicationName, StringComparison.OrdinalIgnoreCase);

	// ──────────────────────────────────────────────
	//  Runtime evidence
	// ──────────────────────────────────────────────

	private async Task<BizTalkRuntimeEvidenceQueryResult> QueryRuntimeEvidenceAsync(
		string applicationName,
		BizTalkSqlScope sqlScope,
		BizTalkRuntimeEvidenceBounds runtimeEvidenceBounds,
		CancellationToken ct)
	{
		try
		{
			await using var connection = new SqlConnection(_configConnectionString);
			await connection.OpenAsync(ct);
			await using var cmd = connection.CreateCommand();
			// The sample query is generated from the management database path and then qualified
			// for the runtime database.
			cmd.CommandText = QualifyRuntimeSql(DiscoverySql.BuildSampleRuntimeEvidence(sqlScope.MgmtDatabasePath), sqlScope);
			cmd.Parameters.Add(new SqlParameter("@ApplicationName", System.Data.SqlDbType.NVarChar, 256) { Value = applicationName });
			cmd.Parameters.Add(new SqlParameter("@FromDateUtc", System.Data.SqlDbType.DateTime2) { Value = runtimeEvidenceBounds.FromDate.UtcDateTime });
			cmd.Parameters.Add(new SqlParameter("@ToDateUtc", System.Data.SqlDbType.DateTime2) { Value = runtimeEvidenceBounds.ToDate.UtcDateTime });
			// One extra row is requested to detect overflow: with MaxEntries 50, a result of 51
			// sets truncated to true and caps entryCount at 50.
			cmd.Parameters.Add(new SqlParameter("@SampleTake", System.Data.SqlDbType.Int) { Value = runtimeEvidenceBounds.MaxEntries + 1 });

			var scalar = await cmd.ExecuteScalarAsync(ct);
			// A null or DBNull scalar counts as zero, which leads to the NoEvidence result.
			var sampledCount = scalar is null or DBNull ? 0 : Convert.ToInt32(scalar, CultureInfo.InvariantCulture);
			var truncated = sampledCount > runtimeEvidenceBounds.MaxEntries;
			var entryCount = Math.Min(sampledCount, runtimeEvidenceBounds.MaxEntries);

			// Flow summaries are read only when something was sampled, reusing the connection that
			// is already open.
			var runtimeFlows = entryCount == 0
				? new List<BizTalkRuntimeFlowSummary>()
				: await QueryRuntimeFlowSummariesAsync(connection, sqlScope, applicationName, runtimeEvidenceBounds, ct);

			// Empty windows report no evidence and carry a skip reason derived from the bounds.
			if (entryCount == 0)
				return new BizTalkRuntimeEvidenceQueryResult(runtimeEvidenceBounds, false, 0, false, "NoEvidence", BuildDynamicSkipReason(runtimeEvidenceBounds));

			return new BizTalkRuntimeEvidenceQueryResult(runtimeEvidenceBounds, true, entryCount, truncated, truncated ? "Truncated" : "Available", null)
			{
				RuntimeFlows = runtimeFlows
			};
		}
		catch (SqlException ex)
		{
			// Only SqlException is caught here; any other exception type propagates to the caller.
			_logger.LogWarning(ex, "Failed to query DTA for activity of '{ApplicationName}'.", applicationName);
			return new BizTalkRuntimeEvidenceQueryResult(
				runtimeEvidenceBounds,
				false,
				0,
				false,
				"Unavailable",
				string.Create(CultureInfo.InvariantCulture, $"DTA runtime evidence could not be queried for window {runtimeEvidenceBounds.ToWindowSummary()}."));
		}
	}

	// ──────────────────────────────────────────────
	//  Application listing
	// ──────────────────────────────────────────────

	private static async Task<List<BizTalkDiscoveryApplicationDto>> ReadApplicationsAsync(SqlCommand cmd, CancellationToken ct)
	{
		var applications = new List<BizTalkDiscoveryApplicationDto>();

		await using var reader = await cmd.ExecuteReaderAsync(ct);

		while (await reader.ReadAsync(ct))
		{
			// A null description stays null; otherwise it is masked before it leaves the service,
			// and the scanner's out value is discarded.
			applications.Add(new BizTalkDiscoveryApplicationDto(
				reader.GetString(reader.GetOrdinal("Name")),
				reader.IsDBNull(reader.GetOrdinal("Description"))
					? null
					: SensitiveValueScanner.Default.MaskFreeText(reader.GetString(reader.GetOrdinal("Description")), out _),
				reader.GetInt32(reader.GetOrdinal("ReceivePortCount")),
				reader.GetInt32(reader.GetOrdinal("ReceiveLocationCount")),
				reader.GetInt32(reader.GetOrdinal("SendPortCount")),
				reader.GetInt32(reader.GetOrdinal("SendPortGroupCount")),
				reader.GetInt32(reader.GetOrdinal("OrchestrationCount")),
				reader.GetInt32(reader.GetOrdinal("MapCount")),
				reader.GetInt32(reader.GetOrdinal("SchemaCount")),
				reader.GetInt32(reader.GetOrdinal("PipelineCount")),
				reader.GetInt32(reader.GetOrdinal("AssemblyCount")),
				reader.GetInt32(reader.GetOrdinal("ReferencedApplicationCount"))));
		}

		return applications;
	}
}
