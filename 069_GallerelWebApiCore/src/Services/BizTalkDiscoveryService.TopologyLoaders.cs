/*
 * Turns rows from the BizTalk management database into a graph of nodes and edges for receive
 * ports, receive locations, send ports and send port groups. Each loader builds an IN clause for
 * its application ids on its own command and formats it into the caller's SQL template. It then
 * qualifies that SQL for the scope and reads one page bounded by @Skip and @Take. Every row adds a
 * node and at least one edge to the nodes and edges lists held in the loader's fields, so these
 * lists, the open connection and appNodeId must be set before a load method runs. Receive
 * locations and send ports also link through an external endpoint node obtained from
 * EnsureExternalEndpointNode.
 */
#nullable enable

using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Gallerel.WebApiCore.ApiControllers;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services {
  public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService {
    private sealed partial class ReceivePortTopologyLoader {
      /// <summary>
      /// The sql argument is a composite format string whose {0} receives the IN clause, so any
      /// literal braces in the template must be doubled or string.Format throws FormatException.
      /// </summary>
      internal async Task LoadReceivePortsAsync(string sql) {
        await using SqlCommand cmd = connection.CreateCommand();
        // The IN clause is built on this same command before CommandText is assigned, because its
        // text is formatted into the template on the next line.
        string inClause = BuildInClause(cmd, applicationIds);
        cmd.CommandText = QualifyManagementSql(string.Format(sql, inClause), sqlScope);
        // Skip is fixed at 0 and Take at TopologyMaxItems, so only the first page is read and any
        // rows past that cap are left out of the graph.
        cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = 0 });
        cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = TopologyMaxItems });
        await using SqlDataReader reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct)) {
          string name = reader.GetString(reader.GetOrdinal("Name"));
          // The current node list is passed in so that two ports whose names sanitize to the same
          // text still get distinct ids, and the rp_ prefix separates them from ids of other node
          // kinds.
          string nodeId = CreateUniqueNodeId(nodes, "rp_" + Sanitize(name));
          bool isTwoWay = reader.GetBoolean(reader.GetOrdinal("IsTwoWay"));
          int receiveLocationCount = reader.GetInt32(reader.GetOrdinal("ReceiveLocationCount"));
          string applicationName = reader.GetString(reader.GetOrdinal("ApplicationName"));
          // Property keys compare case-insensitively, and bool.ToString stores "True" or "False".
          var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            ["IsTwoWay"] = isTwoWay.ToString(),
            ["ReceiveLocationCount"] = receiveLocationCount.ToString(),
            ["ApplicationName"] = applicationName
          };
          // ReceivePortType is optional: HasColumn is checked first because GetOrdinal throws
          // IndexOutOfRangeException for a column the template did not select, and the key is left
          // out when the value is NULL.
          if (HasColumn(reader, "ReceivePortType") && !reader.IsDBNull(reader.GetOrdinal("ReceivePortType"))) {
            properties["ReceivePortType"] = reader.GetString(reader.GetOrdinal("ReceivePortType"));
          }
          nodes.Add(new BizTalkTopologyNodeDto {
            Id = nodeId,
            NodeType = "ReceivePort",
            Label = name,
            Description = reader.IsDBNull(reader.GetOrdinal("Description")) ? null : reader.GetString(reader.GetOrdinal("Description")),
            Properties = properties
          });
          // The edge runs from the port to the application node.
          edges.Add(new BizTalkTopologyEdgeDto { SourceId = nodeId, TargetId = appNodeId, EdgeType = "receives-into" });
        }
      }
    }

    /// <summary>
    /// Its public fields are filled by the caller before LoadReceiveLocationsAsync. The method
    /// appends to the shared nodes and edges lists and never clears them.
    /// </summary>
    private sealed class ReceiveLocationTopologyLoader {
      public List<int> applicationIds;
      public BizTalkSqlScope sqlScope;
      public CancellationToken ct;
      public List<BizTalkTopologyNodeDto> nodes;
      public List<BizTalkTopologyEdgeDto> edges;
      public string appNodeId;
      public SqlConnection connection;

      internal async Task LoadReceiveLocationsAsync(string sql) {
        await using SqlCommand cmd = connection.CreateCommand();
        string inClause = BuildInClause(cmd, applicationIds);
        cmd.CommandText = QualifyManagementSql(string.Format(sql, inClause), sqlScope);
        cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = 0 });
        cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = TopologyMaxItems });
        await using SqlDataReader reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct)) {
          string name = reader.GetString(reader.GetOrdinal("Name"));
          string nodeId = CreateUniqueNodeId(nodes, "rl_" + Sanitize(name));
          string applicationName = reader.GetString(reader.GetOrdinal("ApplicationName"));
          string receivePortName = reader.GetString(reader.GetOrdinal("ReceivePortName"));
          string address = reader.GetString(reader.GetOrdinal("Address"));
          // A NULL TransportType falls back to inference from the address, so technology always
          // has some input even when the column is empty.
          string transportType = reader.IsDBNull(reader.GetOrdinal("TransportType"))
            ? InferTransportTypeFromAddress(address)
            : reader.GetString(reader.GetOrdinal("TransportType"));
          // The transport type and address are normalized into one technology value, and it is
          // shared by the node and by all three edges created below.
          string technology = NormalizeBizTalkAdapterTechnology(transportType, address);
          string? comment = reader.IsDBNull(reader.GetOrdinal("ReceiveLocationComment")) ? null : reader.GetString(reader.GetOrdinal("ReceiveLocationComment"));

          var descriptionParts = new List<string>();
          if (!string.IsNullOrWhiteSpace(comment)) {
            descriptionParts.Add(comment.Trim());
          }
          // Example: comment "Orders feed", port "RP_Orders" and address "C:\in\*.xml" join to
          // "Orders feed | Receive Location on port 'RP_Orders' | C:\in\*.xml". A blank comment or
          // address drops only that part, so the port text is always present.
          descriptionParts.Add(string.Create(CultureInfo.InvariantCulture, $"Receive Location on port '{receivePortName}'"));
          if (!string.IsNullOrWhiteSpace(address)) {
            descriptionParts.Add(address.Trim());
          }
          string description = string.Join(" | ", descriptionParts);

          var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            ["ApplicationName"] = applicationName,
            ["ReceivePortName"] = receivePortName,
            ["Address"] = address
          };
          // Null values become empty strings, so these keys are always present and hold non-null
          // values.
          properties["TransportType"] = technology ?? string.Empty;
          properties["Comment"] = comment ?? string.Empty;
          properties["IsPrimary"] = ReadBooleanValue(reader, "IsPrimary").ToString();
          properties["IsEnabled"] = ReadBooleanValue(reader, "IsEnabled").ToString();
          // The pipeline columns are read here with no HasColumn check, so the receive location
          // template must select all four. A NULL becomes an empty string, so the keys always
          // exist, unlike the send port properties, where they can be missing.
          properties["ReceivePipeline"] = reader.IsDBNull(reader.GetOrdinal("ReceivePipeline")) ? string.Empty : reader.GetString(reader.GetOrdinal("ReceivePipeline"));
          properties["SendPipeline"] = reader.IsDBNull(reader.GetOrdinal("SendPipeline")) ? string.Empty : reader.GetString(reader.GetOrdinal("SendPipeline"));
          properties["ReceivePipelineData"] = reader.IsDBNull(reader.GetOrdinal("ReceivePipelineData")) ? string.Empty : reader.GetString(reader.GetOrdinal("ReceivePipelineData"));
          properties["SendPipelineData"] = reader.IsDBNull(reader.GetOrdinal("SendPipelineData")) ? string.Empty : reader.GetString(reader.GetOrdinal("SendPipelineData"));

          nodes.Add(new BizTalkTopologyNodeDto {
            Id = nodeId,
            NodeType = "ReceiveLocation",
            Label = name,
            Technology = technology,
            Description = description,
            Properties = properties
          });
          edges.Add(new BizTalkTopologyEdgeDto { SourceId = nodeId, TargetId = appNodeId, EdgeType = "receives-into", Technology = technology });

          // The location's address and comment go to an Inbound endpoint node, and the last
          // argument is false here. A send port passes true when its address is blank.
          string endpointId = EnsureExternalEndpointNode(nodes, "Inbound", applicationName, technology, address, name, comment, false);
          // Two ingress edges start at the endpoint, one into the receive location and one
          // straight into the application node, and both carry the location name as their label.
          edges.Add(new BizTalkTopologyEdgeDto { SourceId = endpointId, TargetId = nodeId, EdgeType = "ingress-from", Label = name, Technology = technology });
          edges.Add(new BizTalkTopologyEdgeDto { SourceId = endpointId, TargetId = appNodeId, EdgeType = "ingress-from", Label = name, Technology = technology });
        }
      }
    }

    /// <summary>
    /// Its public fields are filled by the caller before LoadSendPortsAsync, and it appends to the
    /// same shared lists as the other loaders.
    /// </summary>
    private sealed class SendPortTopologyLoader {
      public List<int> applicationIds;
      public BizTalkSqlScope sqlScope;
      public CancellationToken ct;
      public List<BizTalkTopologyNodeDto> nodes;
      public List<BizTalkTopologyEdgeDto> edges;
      public string appNodeId;
      public SqlConnection connection;

      internal async Task LoadSendPortsAsync(string sql) {
        await using SqlCommand cmd = connection.CreateCommand();
        string inClause = BuildInClause(cmd, applicationIds);
        cmd.CommandText = QualifyManagementSql(string.Format(sql, inClause), sqlScope);
        cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = 0 });
        cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = TopologyMaxItems });
        await using SqlDataReader reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct)) {
          string name = reader.GetString(reader.GetOrdinal("Name"));
          string nodeId = CreateUniqueNodeId(nodes, "sp_" + Sanitize(name));
          // The transport type stays null when the column is NULL and is passed that way to
          // NormalizeBizTalkAdapterTechnology together with the address.
          string? primaryTransportType = reader.IsDBNull(reader.GetOrdinal("PrimaryTransportType")) ? null : reader.GetString(reader.GetOrdinal("PrimaryTransportType"));
          // A NULL PrimaryTransportAddress is stored as "", and the blank checks below depend on
          // that value.
          var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            ["IsDynamic"] = reader.GetBoolean(reader.GetOrdinal("IsDynamic")).ToString(),
            ["PrimaryAddress"] = reader.IsDBNull(reader.GetOrdinal("PrimaryTransportAddress")) ? "" : reader.GetString(reader.GetOrdinal("PrimaryTransportAddress")),
            ["ApplicationName"] = reader.GetString(reader.GetOrdinal("ApplicationName"))
          };
          string technology = NormalizeBizTalkAdapterTechnology(primaryTransportType, properties["PrimaryAddress"]);
          // Each optional column is added only when the template selects it and its value is
          // non-null, so consumers must handle missing keys.
          if (HasColumn(reader, "FilterExpression") && !reader.IsDBNull(reader.GetOrdinal("FilterExpression"))) {
            properties["FilterExpression"] = reader.GetString(reader.GetOrdinal("FilterExpression"));
          }
          if (HasColumn(reader, "SendPipelineData") && !reader.IsDBNull(reader.GetOrdinal("SendPipelineData"))) {
            properties["SendPipelineData"] = reader.GetString(reader.GetOrdinal("SendPipelineData"));
          }
          if (HasColumn(reader, "SendPipeline") && !reader.IsDBNull(reader.GetOrdinal("SendPipeline"))) {
            properties["SendPipeline"] = reader.GetString(reader.GetOrdinal("SendPipeline"));
          }
          if (HasColumn(reader, "ReceivePipelineData") && !reader.IsDBNull(reader.GetOrdinal("ReceivePipelineData"))) {
            properties["ReceivePipelineData"] = reader.GetString(reader.GetOrdinal("ReceivePipelineData"));
          }
          if (HasColumn(reader, "ReceivePipeline") && !reader.IsDBNull(reader.GetOrdinal("ReceivePipeline"))) {
            properties["ReceivePipeline"] = reader.GetString(reader.GetOrdinal("ReceivePipeline"));
          }
          nodes.Add(new BizTalkTopologyNodeDto {
            Id = nodeId,
            NodeType = "SendPort",
            Label = name,
            Technology = technology,
            Description = reader.IsDBNull(reader.GetOrdinal("Description")) ? null : reader.GetString(reader.GetOrdinal("Description")),
            Properties = properties
          });
          // Send port edges point away from the application node, the reverse of receive ports.
          edges.Add(new BizTalkTopologyEdgeDto { SourceId = appNodeId, TargetId = nodeId, EdgeType = "sends-to", Technology = technology });

          string primaryAddress = properties["PrimaryAddress"];
          // A blank primary address, for example a dynamic port whose PrimaryTransportAddress is
          // NULL, makes the last argument true and turns both edges below into egress-fallback-to.
          // A port with an address gets egress-to instead.
          string endpointId = EnsureExternalEndpointNode(nodes, "Outbound", properties["ApplicationName"], technology, primaryAddress, name, null, string.IsNullOrWhiteSpace(primaryAddress));
          edges.Add(new BizTalkTopologyEdgeDto {
            SourceId = nodeId,
            TargetId = endpointId,
            EdgeType = string.IsNullOrWhiteSpace(primaryAddress) ? "egress-fallback-to" : "egress-to",
            Label = name,
            Technology = technology
          });
          // The application node also links directly to the endpoint, with the same edge type as
          // the send port edge above.
          edges.Add(new BizTalkTopologyEdgeDto {
            SourceId = appNodeId,
            TargetId = endpointId,
            EdgeType = string.IsNullOrWhiteSpace(primaryAddress) ? "egress-fallback-to" : "egress-to",
            Label = name,
            Technology = technology
          });
        }
      }
    }

    /// <summary>
    /// Its public fields are filled by the caller before LoadSendPortGroupsAsync, and it only adds
    /// group nodes and their edges from the application node.
    /// </summary>
    private sealed class SendPortGroupTopologyLoader {
      public List<int> applicationIds;
      public BizTalkSqlScope sqlScope;
      public CancellationToken ct;
      public List<BizTalkTopologyNodeDto> nodes;
      public List<BizTalkTopologyEdgeDto> edges;
      public string appNodeId;
      public SqlConnection connection;

      internal async Task LoadSendPortGroupsAsync(string sql) {
        await using SqlCommand cmd = connection.CreateCommand();
        string inClause = BuildInClause(cmd, applicationIds);
        cmd.CommandText = QualifyManagementSql(string.Format(sql, inClause), sqlScope);
        cmd.Parameters.Add(new SqlParameter("@Skip", SqlDbType.Int) { Value = 0 });
        cmd.Parameters.Add(new SqlParameter("@Take", SqlDbType.Int) { Value = TopologyMaxItems });
        await using SqlDataReader reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct)) {
          string name = reader.GetString(reader.GetOrdinal("Name"));
          // The spg_ prefix keeps group ids apart from send port ids (sp_) even when a group and a
          // port have the same name.
          string nodeId = CreateUniqueNodeId(nodes, "spg_" + Sanitize(name));
          var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
            ["SendPortCount"] = reader.GetInt32(reader.GetOrdinal("SendPortCount")).ToString(),
            ["ApplicationName"] = reader.GetString(reader.GetOrdinal("ApplicationName"))
          };
          // FilterExpression is optional in the same way as the send port columns, and the key is
          // missing when the column is absent or NULL.
          if (HasColumn(reader, "FilterExpression") && !reader.IsDBNull(reader.GetOrdinal("FilterExpression"))) {
            properties["FilterExpression"] = reader.GetString(reader.GetOrdinal("FilterExpression"));
          }
          nodes.Add(new BizTalkTopologyNodeDto {
            Id = nodeId,
            NodeType = "SendPortGroup",
            Label = name,
            Description = reader.IsDBNull(reader.GetOrdinal("Description")) ? null : reader.GetString(reader.GetOrdinal("Description")),
            Properties = properties
          });
          // Group edges carry no technology, because a group has no transport of its own here.
          edges.Add(new BizTalkTopologyEdgeDto { SourceId = appNodeId, TargetId = nodeId, EdgeType = "sends-to" });
        }
      }
    }

    private sealed partial class SchemaLookupScope {
      public string schemaName;
      public string preferredApplicationName;
    }
  }
}
