/*
 * Builds a graph of an integration application's ports for the topology view, and supplies SQL for
 * runtime flow evidence. Each Add*Async method runs one paged query against the management tables
 * for the given application ids. It turns every row into a node with a unique id and adds edges
 * that tie the node to the application node and, for receive locations and send ports, to an
 * external endpoint node. All three methods append to the caller's shared nodes and edges lists,
 * so ids made in one call are visible when later calls make theirs. BuildRuntimeFlowEvidence only
 * returns query text; the caller must bind @ApplicationName, @FlowTake, @FromDateUtc and
 * @ToDateUtc.
 */
using System.Data;
using System.Globalization;

using Microsoft.Data.SqlClient;

using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
{
	public static partial class DiscoverySql
	{
		/// <summary>
		/// Returns T-SQL that pairs tracked events on one application's ports into source-to-target
		/// flows, grouped by port pair and message type, with instance and event counts and first
		/// and last seen times.
		/// </summary>
		public static string BuildRuntimeFlowEvidence(string mgmtDatabasePath)
		{
			// A blank path leaves table names unqualified so they resolve in the connection's
			// database; otherwise "MgmtDb" gives "MgmtDb.dbo.bts_sendport". Only the management
			// tables get this prefix, while dtav_MessageFacts always resolves in the connection's
			// own database.
			var mgmtPath = string.IsNullOrWhiteSpace(mgmtDatabasePath) ? string.Empty : $"{mgmtDatabasePath}.dbo.";

			// With $$ only double-braced holes are interpolated. Names are forced to the database
			// default collation so comparisons work across databases. SampleEvents keeps only the
			// newest @FlowTake events on the app's ports inside the window, so a flow is found
			// only when both its events fall in that sample. FlowPairs matches a Receive event to a
			// Send event of the same message instance on another port; the type prefers the
			// target's schema, then the source's, else empty. The final join pulls every sampled
			// event of either service instance, and COUNT DISTINCT stops that fan-out from
			// inflating counts.
			return $$"""
						WITH AppPorts AS (
						    SELECT sp.nvcName COLLATE DATABASE_DEFAULT AS PortName,
						        N'SendPort' AS PortKind
						    FROM {{mgmtPath}}bts_sendport sp
						    JOIN {{mgmtPath}}bts_application app ON sp.nApplicationID = app.nID
						    WHERE app.nvcName COLLATE DATABASE_DEFAULT = @ApplicationName COLLATE DATABASE_DEFAULT
						    UNION ALL
						    SELECT rp.nvcName COLLATE DATABASE_DEFAULT AS PortName,
						        N'ReceivePort' AS PortKind
						    FROM {{mgmtPath}}bts_receiveport rp
						    JOIN {{mgmtPath}}bts_application app ON rp.nApplicationID = app.nID
						    WHERE app.nvcName COLLATE DATABASE_DEFAULT = @ApplicationName COLLATE DATABASE_DEFAULT
						), SampleEvents AS (
						    SELECT TOP (@FlowTake)
						        mf.[Event/EventID] AS EventId,
						        mf.[Event/Timestamp] AS EventTimestamp,
						        mf.[Event/Port] AS PortName,
						        ap.PortKind,
						        mf.[Event/Direction] AS Direction,
						        mf.[MessageInstance/SchemaName] AS SchemaName,
						        mf.[ServiceInstance/InstanceID] AS ServiceInstanceId,
						        mf.[MessageInstance/InstanceID] AS MessageInstanceId
						    FROM dtav_MessageFacts mf
						    JOIN AppPorts ap ON ap.PortName = mf.[Event/Port] COLLATE DATABASE_DEFAULT
						    WHERE mf.[Event/Timestamp] >= @FromDateUtc
						   AND mf.[Event/Timestamp] <= @ToDateUtc
						    ORDER BY mf.[Event/Timestamp] DESC,
						       mf.[Event/EventID] DESC
						), FlowPairs AS (
						    SELECT sourceEvent.PortName AS SourceName,
						        sourceEvent.PortKind AS SourceKind,
						        targetEvent.PortName AS TargetName,
						        targetEvent.PortKind AS TargetKind,
						        COALESCE(NULLIF(targetEvent.SchemaName, N''), NULLIF(sourceEvent.SchemaName, N''), N'') AS MessageType,
						        sourceEvent.MessageInstanceId,
						        sourceEvent.ServiceInstanceId AS SourceServiceInstanceId,
						        targetEvent.ServiceInstanceId AS TargetServiceInstanceId
						    FROM SampleEvents sourceEvent
						    JOIN SampleEvents targetEvent
						   ON sourceEvent.MessageInstanceId = targetEvent.MessageInstanceId
						  AND sourceEvent.PortName <> targetEvent.PortName
						  AND sourceEvent.Direction = N'Receive'
						  AND targetEvent.Direction = N'Send'
						)
						SELECT flow.SourceName,
						    flow.SourceKind,
						    flow.TargetName,
						    flow.TargetKind,
						    flow.MessageType,
						    COUNT(DISTINCT flow.MessageInstanceId) AS InstanceCount,
						    COUNT(DISTINCT observed.EventId) AS ObservedCount,
						    MIN(observed.EventTimestamp) AS FirstSeenUtc,
						    MAX(observed.EventTimestamp) AS LastSeenUtc
						FROM FlowPairs flow
						JOIN SampleEvents observed
						  ON observed.ServiceInstanceId IN (flow.SourceServiceInstanceId, flow.TargetServiceInstanceId)
						GROUP BY flow.SourceName,
						      flow.SourceKind,
						      flow.TargetName,
						      flow.TargetKind,
						      flow.MessageType
						ORDER BY MIN(observed.EventTimestamp),
						      flow.SourceName,
						      flow.TargetName,
						      flow.MessageType;
						""";
		}

	}

	/// <summary>
	/// Adds one ReceivePort node per row, labelled with the Name column, and a receives-into edge
	/// from it to the application node.
	/// </summary>
	private async Task AddReceivePortsAsync(SqlConnection connection, List<int> applicationIds, List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, CancellationToken ct)
	{
		// ReceivePortType comes from a left join to the state enum table and is NULL when no state
		// value matches.
		var sql = @"
			SELECT sp.nID AS SendPortId, sp.nvcName AS Name, sp.nvcDescription AS Description,
			       sp.nIsTwoWay AS IsTwoWay, rp.nvcName AS ReceivePortType,
			       (SELECT COUNT(*) FROM bts_receiveportlocation rpl WHERE rpl.nSendPortID = sp.nID) AS ReceiveLocationCount,
			       app.nvcName AS ApplicationName
			FROM bts_receiveport sp
			JOIN bts_application app ON sp.nApplicationID = app.nID
			LEFT JOIN bts_enum_receiveportstate rp ON sp.nvcState = rp.nvcStateEnumValue
			WHERE sp.nApplicationID IN ({0})
			ORDER BY sp.nvcName
			OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY";

		await using var cmd = connection.CreateCommand();
		// BuildInClause is handed the command together with the ids; its text replaces {0} with
		// invariant-culture formatting before QualifyManagementSql adjusts the table names for
		// sqlScope.
		cmd.CommandText = QualifyManagementSql(string.Format(CultureInfo.InvariantCulture, sql, BuildInClause(cmd, applicationIds)), sqlScope);
		// Only the first page is read: skip 0 and take TopologyMaxItems, so an application with
		// more ports than that shows just the first ones in name order.
		cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = 0 });
		cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = TopologyMaxItems });

		await using var reader = await cmd.ExecuteReaderAsync(ct);
		while (await reader.ReadAsync(ct))
		{
			var name = reader.GetString(reader.GetOrdinal("Name"));
			// The id gets the rp_ prefix and is made unique against the nodes built so far, so two
			// names that sanitize to the same text still get distinct ids.
			var safeNodeId = CreateUniqueNodeId(nodes, $"rp_{Sanitize(name)}");
			// GetBoolean throws on NULL, so nIsTwoWay must hold a value; the COUNT subquery never
			// returns NULL.
			var isTwoWay = reader.GetBoolean(reader.GetOrdinal("IsTwoWay"));
			var receiveLocationCount = reader.GetInt32(reader.GetOrdinal("ReceiveLocationCount"));
			var appName = reader.GetString(reader.GetOrdinal("ApplicationName"));

			// Keys are case-insensitive and the boolean renders as "True" or "False".
			var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
			{
				["IsTwoWay"] = isTwoWay.ToString(),
				["ReceiveLocationCount"] = receiveLocationCount.ToString(),
				["ApplicationName"] = appName
			};

			// When the enum join found nothing, the ReceivePortType key is left out entirely
			// rather than stored as an empty value.
			if (HasColumn(reader, "ReceivePortType") && !reader.IsDBNull(reader.GetOrdinal("ReceivePortType")))
			{
				properties["ReceivePortType"] = reader.GetString(reader.GetOrdinal("ReceivePortType"));
			}

			nodes.Add(new BizTalkTopologyNodeDto
			{
				Id = safeNodeId,
				NodeType = "ReceivePort",
				Label = name,
				Description = reader.IsDBNull(reader.GetOrdinal("Description")) ? null : reader.GetString(reader.GetOrdinal("Description")),
				Properties = properties
			});

			edges.Add(new BizTalkTopologyEdgeDto
			{
				SourceId = safeNodeId,
				TargetId = appNodeId,
				EdgeType = "receives-into"
			});
		}
	}

	/// <summary>
	/// Adds one ReceiveLocation node per row, a receives-into edge to the application node, and an
	/// Inbound external endpoint linked both to the node and to the application node.
	/// </summary>
	private async Task AddReceiveLocationsAsync(SqlConnection connection, List<int> applicationIds, List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, CancellationToken ct)
	{
		// Rows are ordered by port and then location name and capped like the port query; pipeline
		// names come from left joins and may be NULL.
		var sql = @"
			SELECT rl.nvcName AS Name,
			       rl.nvcAddress AS Address,
			       rl.nvcTransportType AS TransportType,
			       sp.nvcName AS ReceivePortName,
			       app.nvcName AS ApplicationName,
			       rl.nbIsEnabled AS IsEnabled,
			       rl.nbIsPrimary AS IsPrimary,
			       rpipe.nvcFullyQualifiedName AS ReceivePipeline,
			       spipe.nvcFullyQualifiedName AS SendPipeline,
			       rl.nvcDescription AS ReceiveLocationComment,
			       rl.nvcReceivePipelineData AS ReceivePipelineData,
			       rl.nvcSendPipelineData AS SendPipelineData
			FROM bts_receivelocation rl
			JOIN bts_receiveport sp ON rl.nReceivePortID = sp.nID
			JOIN bts_application app ON sp.nApplicationID = app.nID
			LEFT JOIN bts_pipeline rpipe ON rl.nReceivePipelineID = rpipe.nID
			LEFT JOIN bts_pipeline spipe ON rl.nSendPipelineID = spipe.nID
			WHERE sp.nApplicationID IN ({0})
			ORDER BY sp.nvcName, rl.nvcName
			OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY";

		await using var cmd = connection.CreateCommand();
		cmd.CommandText = QualifyManagementSql(string.Format(CultureInfo.InvariantCulture, sql, BuildInClause(cmd, applicationIds)), sqlScope);
		cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = 0 });
		cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = TopologyMaxItems });

		await using var reader = await cmd.ExecuteReaderAsync(ct);
		while (await reader.ReadAsync(ct))
		{
			var name = reader.GetString(reader.GetOrdinal("Name"));
			// Ids use the rl_ prefix; several rows can carry the same Name, and the unique id
			// keeps their nodes apart.
			var safeNodeId = CreateUniqueNodeId(nodes, $"rl_{Sanitize(name)}");
			var appName = reader.GetString(reader.GetOrdinal("ApplicationName"));
			var receivePortName = reader.GetString(reader.GetOrdinal("ReceivePortName"));
			// GetString throws on NULL, so the address column must hold a value, though it may
			// still be blank.
			var address = reader.GetString(reader.GetOrdinal("Address"));
			// A NULL transport type is inferred from the address; either way the result is
			// normalized together with the address before it becomes the node's Technology.
			var transportType = reader.IsDBNull(reader.GetOrdinal("TransportType"))
				? InferTransportTypeFromAddress(address)
				: reader.GetString(reader.GetOrdinal("TransportType"));
			var normalizedTransportType = NormalizeBizTalkAdapterTechnology(transportType, address);
			var comment = reader.IsDBNull(reader.GetOrdinal("ReceiveLocationComment")) ? null : reader.GetString(reader.GetOrdinal("ReceiveLocationComment"));
			// Example: comment " Orders feed ", port RP_In and address C:\in\*.xml give "Orders
			// feed | Receive Location on port 'RP_In' | C:\in\*.xml". A blank comment or address
			// is dropped, while the port part is always present.
			var descriptionParts = new List<string>();
			if (!string.IsNullOrWhiteSpace(comment))
			{
				descriptionParts.Add(comment.Trim());
			}

			descriptionParts.Add($"Receive Location on port '{receivePortName}'");
			if (!string.IsNullOrWhiteSpace(address))
			{
				descriptionParts.Add(address.Trim());
			}

			var description = string.Join(" | ", descriptionParts);

			// Missing pipelines and pipeline data become empty strings, and a null normalized
			// transport type becomes empty, so every property key is always present on a location
			// node.
			nodes.Add(new BizTalkTopologyNodeDto
			{
				Id = safeNodeId,
				NodeType = "ReceiveLocation",
				Label = name,
				Technology = normalizedTransportType,
				Description = description,
				Properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
				{
					["ApplicationName"] = appName,
					["ReceivePortName"] = receivePortName,
					["Address"] = address,
					["TransportType"] = normalizedTransportType ?? string.Empty,
					["Comment"] = comment ?? string.Empty,
					["IsPrimary"] = ReadBooleanValue(reader, "IsPrimary").ToString(),
					["IsEnabled"] = ReadBooleanValue(reader, "IsEnabled").ToString(),
					["ReceivePipeline"] = reader.IsDBNull(reader.GetOrdinal("ReceivePipeline")) ? string.Empty : reader.GetString(reader.GetOrdinal("ReceivePipeline")),
					["SendPipeline"] = reader.IsDBNull(reader.GetOrdinal("SendPipeline")) ? string.Empty : reader.GetString(reader.GetOrdinal("SendPipeline")),
					["ReceivePipelineData"] = reader.IsDBNull(reader.GetOrdinal("ReceivePipelineData")) ? string.Empty : reader.GetString(reader.GetOrdinal("ReceivePipelineData")),
					["SendPipelineData"] = reader.IsDBNull(reader.GetOrdinal("SendPipelineData")) ? string.Empty : reader.GetString(reader.GetOrdinal("SendPipelineData"))
				}
			});

			// Keep receive location to application for topology completeness.
			edges.Add(new BizTalkTopologyEdgeDto
			{
				SourceId = safeNodeId,
				TargetId = appNodeId,
				EdgeType = "receives-into",
				Technology = normalizedTransportType
			});

			// Here the last argument is always false, whereas AddSendPortsAsync passes true when
			// its address is blank.
			var externalNodeId = EnsureExternalEndpointNode(nodes, "Inbound", appName, normalizedTransportType, address, name, comment, false);

			// Model endpoint connectivity directly to app so BizTalk app is connected in endpoint graph.
			var receiveLocationTechnology = normalizedTransportType;
			// This edge goes from the endpoint to the location node; the next edge carries the
			// same label and technology from the endpoint straight to the application node.
			edges.Add(new BizTalkTopologyEdgeDto
			{
				SourceId = externalNodeId,
				TargetId = safeNodeId,
				EdgeType = "ingress-from",
				Label = name,
				Technology = receiveLocationTechnology
			});
			edges.Add(new BizTalkTopologyEdgeDto
			{
				SourceId = externalNodeId,
				TargetId = appNodeId,
				EdgeType = "ingress-from",
				Label = name,
				Technology = receiveLocationTechnology
			});
		}
	}

	/// <summary>
	/// Adds one SendPort node per row, a sends-to edge from the application node, and an Outbound
	/// external endpoint with egress edges from both the port and the application node.
	/// </summary>
	private async Task AddSendPortsAsync(SqlConnection connection, List<int> applicationIds, List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges, string appNodeId, BizTalkSqlScope sqlScope, CancellationToken ct)
	{
		// IsDynamic is the constant 0, so the property is always "False". The transport type and
		// both pipelines come from left joins and may be NULL, and paging works as in the receive
		// queries.
		var sql = @"
			SELECT sp.nvcName AS Name,
			       sp.nvcDescription AS Description,
			       app.nvcName AS ApplicationName,
			       sp.nID AS OutboundTransportId,
			       tt.nvcName AS PrimaryTransportType,
			       sp.nvcPrimaryTransportAddress AS PrimaryTransportAddress,
			       sp.nvcFilter AS FilterExpression,
			       CAST(0 AS bit) AS IsDynamic,
			       pg.nvcName AS SendHandler,
			       sp.nvcReceivePipelineData AS ReceivePipelineData,
			       rpipe.nvcFullyQualifiedName AS ReceivePipeline,
			       sp.nvcSendPipelineData AS SendPipelineData,
			       spipe.nvcFullyQualifiedName AS SendPipeline
			FROM bts_sendport sp
			JOIN bts_application app ON sp.nApplicationID = app.nID
			LEFT JOIN bts_transporttype tt ON sp.nTransportTypeID = tt.nID
			LEFT JOIN bts_pipeline rpipe ON sp.nReceivePipelineID = rpipe.nID
			LEFT JOIN bts_pipeline spipe ON sp.nSendPipelineID = spipe.nID
			OUTER APPLY (SELECT TOP (1) p.nvcName FROM bts_parties p WHERE p.nApplicationID = app.nID ORDER BY p.nvcName) pg
			WHERE sp.nApplicationID IN ({0})
			ORDER BY sp.nvcName
			OFFSET @Skip ROWS FETCH NEXT @Take ROWS ONLY";

		await using var cmd = connection.CreateCommand();
		cmd.CommandText = QualifyManagementSql(string.Format(CultureInfo.InvariantCulture, sql, BuildInClause(cmd, applicationIds)), sqlScope);
		cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = 0 });
		cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = TopologyMaxItems });

		await using var reader = await cmd.ExecuteReaderAsync(ct);
		while (await reader.ReadAsync(ct))
		{
			var name = reader.GetString(reader.GetOrdinal("Name"));
			var safeNodeId = CreateUniqueNodeId(nodes, $"sp_{Sanitize(name)}");
			// A NULL transport name stays null and is passed that way to the normalizer together
			// with the primary address.
			var transportTypeName = reader.IsDBNull(reader.GetOrdinal("PrimaryTransportType")) ? null : reader.GetString(reader.GetOrdinal("PrimaryTransportType"));
			// PrimaryAddress is never null because NULL becomes "", and the blank checks further
			// down rely on that.
			var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
			{
				["IsDynamic"] = reader.GetBoolean(reader.GetOrdinal("IsDynamic")).ToString(),
				["PrimaryAddress"] = reader.IsDBNull(reader.GetOrdinal("PrimaryTransportAddress")) ? "" : reader.GetString(reader.GetOrdinal("PrimaryTransportAddress")),
				["ApplicationName"] = reader.GetString(reader.GetOrdinal("ApplicationName"))
			};
			var normalizedTransportType = NormalizeBizTalkAdapterTechnology(transportTypeName, properties["PrimaryAddress"]);

			// Add optional properties if columns exist
			if (HasColumn(reader, "FilterExpression") && !reader.IsDBNull(reader.GetOrdinal("FilterExpression")))
			{
				properties["FilterExpression"] = reader.GetString(reader.GetOrdinal("FilterExpression"));
			}

			if (HasColumn(reader, "SendPipelineData") && !reader.IsDBNull(reader.GetOrdinal("SendPipelineData")))
			{
				properties["SendPipelineData"] = reader.GetString(reader.GetOrdinal("SendPipelineData"));
			}

			if (HasColumn(reader, "SendPipeline") && !reader.IsDBNull(reader.GetOrdinal("SendPipeline")))
			{
				properties["SendPipeline"] = reader.GetString(reader.GetOrdinal("SendPipeline"));
			}

			if (HasColumn(reader, "ReceivePipelineData") && !reader.IsDBNull(reader.GetOrdinal("ReceivePipelineData")))
			{
				properties["ReceivePipelineData"] = reader.GetString(reader.GetOrdinal("ReceivePipelineData"));
			}

			if (HasColumn(reader, "ReceivePipeline") && !reader.IsDBNull(reader.GetOrdinal("ReceivePipeline")))
			{
				properties["ReceivePipeline"] = reader.GetString(reader.GetOrdinal("ReceivePipeline"));
			}

			nodes.Add(new BizTalkTopologyNodeDto
			{
				Id = safeNodeId,
				NodeType = "SendPort",
				Label = name,
				Technology = normalizedTransportType,
				Description = reader.IsDBNull(reader.GetOrdinal("Description")) ? null : reader.GetString(reader.GetOrdinal("Description")),
				Properties = properties
			});

			edges.Add(new BizTalkTopologyEdgeDto
			{
				SourceId = appNodeId,
				TargetId = safeNodeId,
				EdgeType = "sends-to",
				Technology = normalizedTransportType
			});

			// A blank address passes true as the last argument and switches both egress edges to
			// egress-fallback-to; for example "" gives egress-fallback-to, while C:\out gives
			// egress-to.
			var primaryAddress = properties["PrimaryAddress"];
			var externalNodeId = EnsureExternalEndpointNode(nodes, "Outbound", properties["ApplicationName"], normalizedTransportType, primaryAddress, name, null, string.IsNullOrWhiteSpace(primaryAddress));
			// Parent send port to external endpoint (primary send port transport).
			edges.Add(new BizTalkTopologyEdgeDto
			{
				SourceId = safeNodeId,
				TargetId = externalNodeId,
				EdgeType = string.IsNullOrWhiteSpace(primaryAddress) ? "egress-fallback-to" : "egress-to",
				Label = name,
				Technology = normalizedTransportType
			});
			// Keep app to endpoint view so every discovered sender has downstream context.
			edges.Add(new BizTalkTopologyEdgeDto
			{
				SourceId = appNodeId,
				TargetId = externalNodeId,
				EdgeType = string.IsNullOrWhiteSpace(primaryAddress) ? "egress-fallback-to" : "egress-to",
				Label = name,
				Technology = normalizedTransportType
			});
		}
	}
}
