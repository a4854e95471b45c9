/*
 * Adds edges to a topology graph whose nodes already exist. It links receive ports to their
 * receive locations, maps to their source and target message types, and receive locations and send
 * ports to the message types named in their pipeline data; these steps work in memory and match
 * nodes by type string, label and the ApplicationName property. Send port group membership is
 * instead read from the management database. The map and pipeline steps share ResolveSchemaNode
 * and skip edges already present, so repeating them adds nothing. A name that resolves to no node,
 * or to several, produces no edge.
 */
using System.Text;
using Microsoft.Data.SqlClient;
using Dapper;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebApiCore.Models;

namespace Gallerel.WebAPICore.Services;

public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
{
    /// <summary>
    /// Links each receive location to its single owning receive port and records the location's
    /// transport type on that port. A port matches when its label equals the location's
    /// ReceivePortName, ignoring case. If the location has an ApplicationName, the port's
    /// ApplicationName must also equal it.
    /// </summary>
    private static void AddReceivePortLocationMembershipEdges(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges)
    {
        var receivePorts = nodes
            .Where(node => string.Equals(node.NodeType, "ReceivePort", StringComparison.OrdinalIgnoreCase))
            .ToList();

        var receiveLocations = nodes
            .Where(node => string.Equals(node.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase))
            .ToList();

        foreach (var receiveLocation in receiveLocations)
        {
            // A location with null Properties or no ReceivePortName gets no edge.
            var receivePortName = receiveLocation.Properties?.GetValueOrDefault("ReceivePortName");

            if (string.IsNullOrWhiteSpace(receivePortName))
            {
                continue;
            }

            var applicationName = receiveLocation.Properties?.GetValueOrDefault("ApplicationName");
            // Without an application name the match is by port name alone, so same-named ports in
            // two applications give two matches.
            var matches = receivePorts
                .Where(receivePort => string.Equals(receivePort.Label, receivePortName, StringComparison.OrdinalIgnoreCase))
                .Where(receivePort => string.IsNullOrWhiteSpace(applicationName) ||
                                      string.Equals(receivePort.Properties?.GetValueOrDefault("ApplicationName"), applicationName, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // Zero matches, or several ambiguous ones, are skipped rather than guessed.
            if (matches.Count != 1)
            {
                continue;
            }

            var transportType = receiveLocation.Properties?.GetValueOrDefault("TransportType");
            edges.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = matches[0].Id,
                TargetId = receiveLocation.Id,
                EdgeType = "has-receive-location",
                Label = receiveLocation.Label,
                Technology = transportType
            });

            // Example: a port with ReceiveLocationTypes "HTTP;FILE" and a location using
            // "MQSeries" ends up with "FILE;HTTP;MQSeries". Because the set ignores case, adding
            // "file" would leave it unchanged.
            if (!string.IsNullOrWhiteSpace(transportType))
            {
                var receivePort = matches[0];
                var compatibleTypes = receivePort.Properties?.GetValueOrDefault("ReceiveLocationTypes") ?? string.Empty;
                var values = compatibleTypes
                    .Split(';', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
                values.Add(transportType);
                // A port with no property dictionary gets a case-insensitive one, matching the
                // comparer used when reading these keys.
                receivePort.Properties ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                receivePort.Properties["ReceiveLocationTypes"] = string.Join(';', values.OrderBy(value => value, StringComparer.OrdinalIgnoreCase));
            }
        }
    }

    /// <summary>
    /// Links each map to the message types named as its source and target schemas.
    /// </summary>
    public static void AddMapSchemaMembershipEdges(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges)
    {
        var maps = nodes.Where(node => string.Equals(node.NodeType, "Map", StringComparison.OrdinalIgnoreCase)).ToList();
        // MessageType and Schema nodes are both candidates for a map's schema names.
        var messageTypes = nodes
            .Where(node =>
                string.Equals(node.NodeType, "MessageType", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(node.NodeType, "Schema", StringComparison.OrdinalIgnoreCase))
            .ToList();
        // Without maps or without schemas no edge can form, so the scan is skipped.
        if (maps.Count == 0 || messageTypes.Count == 0)
        {
            return;
        }

        foreach (var map in maps)
        {
            var applicationName = map.Properties?.GetValueOrDefault("ApplicationName");
            // Input edges run schema to map and output edges map to schema, so edge direction
            // follows the message through the map.
            AddMapMessageTypeEdge(
                edges,
                messageTypes,
                map,
                applicationName,
                map.Properties?.GetValueOrDefault("SourceSchema"),
                "map-input",
                inputDirection: true);
            AddMapMessageTypeEdge(
                edges,
                messageTypes,
                map,
                applicationName,
                map.Properties?.GetValueOrDefault("TargetSchema"),
                "map-output",
                inputDirection: false);
        }
    }

    /// <summary>
    /// Adds at most one edge between a map and the schema resolved from one of its schema names.
    /// Missing names and unresolved names are ignored.
    /// </summary>
    private static void AddMapMessageTypeEdge(
        List<BizTalkTopologyEdgeDto> edges,
        List<BizTalkTopologyNodeDto> messageTypeNodes,
        BizTalkTopologyNodeDto map,
        string? applicationName,
        string? schemaName,
        string edgeType,
        bool inputDirection)
    {
        if (string.IsNullOrWhiteSpace(schemaName))
        {
            return;
        }

        var schemaNode = ResolveSchemaNode(messageTypeNodes, schemaName, applicationName);

        if (schemaNode is null)
        {
            return;
        }

        // For input edges the schema is the source; for output edges the map is.
        var (sourceId, targetId) = inputDirection ? (schemaNode.Id, map.Id) : (map.Id, schemaNode.Id);
        // Linear scan over all existing edges for the same type, source and target, so repeated
        // runs add no duplicate. Its cost grows with the number of edges.
        var alreadyLinked = edges.Any(edge =>
            string.Equals(edge.EdgeType, edgeType, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(edge.SourceId, sourceId, StringComparison.Ordinal) &&
            string.Equals(edge.TargetId, targetId, StringComparison.Ordinal));
        if (alreadyLinked)
        {
            return;
        }

        edges.Add(new BizTalkTopologyEdgeDto
        {
            SourceId = sourceId,
            TargetId = targetId,
            EdgeType = edgeType,
            Label = schemaName
        });
    }

    /// <summary>
    /// Links receive locations and send ports to the message types named by their pipeline document specs.
    /// </summary>
    public static void AddPipelineMessageTypeEdges(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges)
    {
        var messageTypeNodes = nodes
            .Where(node =>
                string.Equals(node.NodeType, "MessageType", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(node.NodeType, "Schema", StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (messageTypeNodes.Count == 0)
        {
            return;
        }

        foreach (var receiveLocation in nodes.Where(node => string.Equals(node.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase)))
        {
            AddPipelineDocumentSpecEdges(
                edges,
                messageTypeNodes,
                receiveLocation,
                receiveLocation.Properties?.GetValueOrDefault("ReceivePipelineData"),
                "inbound-message-type",
                messageTypeIsSource: true);
        }

        foreach (var sendPort in nodes.Where(node => string.Equals(node.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase)))
        {
            AddPipelineDocumentSpecEdges(
                edges,
                messageTypeNodes,
                sendPort,
                sendPort.Properties?.GetValueOrDefault("SendPipelineData"),
                "outbound-message-type",
                messageTypeIsSource: false);
        }
    }

    /// <summary>
    /// Adds one edge per distinct document spec named by the components of a port's pipeline
    /// configuration. The spec is resolved within the port's own application first.
    /// </summary>
    private static void AddPipelineDocumentSpecEdges(
        List<BizTalkTopologyEdgeDto> edges,
        List<BizTalkTopologyNodeDto> messageTypeNodes,
        BizTalkTopologyNodeDto portNode,
        string? pipelineDataXml,
        string edgeType,
        bool messageTypeIsSource)
    {
        if (string.IsNullOrWhiteSpace(pipelineDataXml))
        {
            return;
        }

        var applicationName = portNode.Properties?.GetValueOrDefault("ApplicationName");
        // Flattens every stage's components into their DocumentSpecName values and drops blanks.
        // Duplicates are removed ignoring case, so two components naming "Order" and "ORDER" give
        // one lookup.
        var documentSpecNames = BizTalkPipelineDefinitionParser.Parse(pipelineDataXml)
            .SelectMany(stage => stage.Components)
            .Select(component => component.DocumentSpecName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase);

        foreach (var documentSpecName in documentSpecNames)
        {
            // The null-forgiving operator holds because blank and null names were filtered above.
            var messageTypeNode = ResolveSchemaNode(messageTypeNodes, documentSpecName!, applicationName);

            if (messageTypeNode is null)
            {
                continue;
            }

            // Inbound edges run message type to receive location; outbound edges run send port to
            // message type.
            var (sourceId, targetId) = messageTypeIsSource ?
                (messageTypeNode.Id, portNode.Id) :
                (portNode.Id, messageTypeNode.Id);
            var alreadyLinked = edges.Any(edge =>
                string.Equals(edge.EdgeType, edgeType, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(edge.SourceId, sourceId, StringComparison.Ordinal) &&
                string.Equals(edge.TargetId, targetId, StringComparison.Ordinal));
            if (alreadyLinked)
            {
                continue;
            }

            // The label is the node's own label, which can differ in case from the spec name
            // written in the pipeline data.
            edges.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = sourceId,
                TargetId = targetId,
                EdgeType = edgeType,
                Label = messageTypeNode.Label
            });
        }
    }

    /// <summary>
    /// Finds the single schema node whose label equals schemaName, ignoring case, preferring the
    /// given application. Example: "Order" exists in applications A and B. With preferred A, it
    /// returns A's node. With preferred C, or none, both names match and it returns null. A unique
    /// name resolves regardless of application.
    /// </summary>
    private static BizTalkTopologyNodeDto? ResolveSchemaNode(
        List<BizTalkTopologyNodeDto> schemas,
        string schemaName,
        string? preferredApplicationName)
    {
        bool NameMatches(BizTalkTopologyNodeDto node) =>
            string.Equals(node.Label, schemaName, StringComparison.OrdinalIgnoreCase);

        if (!string.IsNullOrWhiteSpace(preferredApplicationName))
        {
            var scoped = schemas.Where(NameMatches)
                .Where(schema =>
                    string.Equals(
                        schema.Properties?.GetValueOrDefault("ApplicationName"),
                        preferredApplicationName,
                        StringComparison.OrdinalIgnoreCase))
                .ToList();
            // Two same-named schemas inside the preferred application also fall through to the
            // global search. That search then finds at least two and returns null.
            if (scoped.Count == 1)
            {
                return scoped[0];
            }
        }

        var matches = schemas.Where(NameMatches).ToList();
        return matches.Count == 1 ? matches[0] : null;
    }

    /// <summary>
    /// Reads send port group membership for the given applications and adds a group-to-port edge
    /// for each row whose group and port both resolve to existing nodes.
    /// </summary>
    private async Task AddSendPortGroupMembershipEdgesAsync(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges,
        BizTalkSqlScope sqlScope,
        List<int> applicationIds,
        CancellationToken ct)
    {
        // Each call opens its own connection. Reader, command and connection are disposed when the
        // method returns.
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        await using var cmd = connection.CreateCommand();
        // Builds the IN list for applicationIds against this command before the SQL text that
        // embeds it is set.
        var inClause = BuildInClause(cmd, applicationIds);
        // The port's application is joined separately from the group's because a group may contain
        // send ports from another application. Ordering by group and then port name makes edge
        // order repeatable.
        cmd.CommandText = QualifyManagementSql($"""
SELECT
    spg.nvcName      AS SendPortGroupName,
    sp.nvcName       AS SendPortName,
    aGroup.nvcName   AS SendPortGroupApplicationName,
    aPort.nvcName    AS SendPortApplicationName
FROM bts_sendportgroup spg
INNER JOIN bts_application aGroup ON spg.nApplicationID = aGroup.nID
INNER JOIN bts_spg_sendport spgs ON spgs.nSendPortGroupID = spg.nID
INNER JOIN bts_sendport sp ON spgs.nSendPortID = sp.nID
INNER JOIN bts_application aPort ON sp.nApplicationID = aPort.nID
WHERE spg.nApplicationID IN ({inClause})
ORDER BY spg.nvcName, sp.nvcName;
""", sqlScope);

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            var sendPortGroupId = ResolveNodeId(
                nodes,
                "SendPortGroup",
                reader.GetString(reader.GetOrdinal("SendPortGroupName")),
                GetNullableString(reader, "SendPortGroupApplicationName"));
            var sendPortId = ResolveNodeId(
                nodes,
                "SendPort",
                reader.GetString(reader.GetOrdinal("SendPortName")),
                GetNullableString(reader, "SendPortApplicationName"));

            // Rows whose group or port has no matching node are dropped. Unlike the map and
            // pipeline steps, no existing-edge check is made here.
            if (sendPortGroupId is not null && sendPortId is not null)
            {
                edges.Add(new BizTalkTopologyEdgeDto
                {
                    SourceId = sendPortGroupId,
                    TargetId = sendPortId,
                    EdgeType = "contains-send-port",
                    Label = reader.GetString(reader.GetOrdinal("SendPortName"))
                });
            }
        }
    }
}
