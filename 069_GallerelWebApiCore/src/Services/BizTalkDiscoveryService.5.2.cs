/*
 * Derives extra edges for a BizTalk topology graph from its node and edge lists: receive locations
 * under their receive port, schemas that feed into or come out of maps, message types handled by
 * receive location and send port pipelines, and send ports inside send port groups. Nodes are
 * matched case-insensitively by NodeType, Label and an ApplicationName property, and an edge is
 * drawn only when exactly one candidate matches, so ambiguous names are skipped rather than
 * guessed. The map and pipeline passes check for an identical edge before adding one; the receive
 * port and send port group passes do not. The send port group pass reads membership rows from the
 * management database, while the other passes work from properties already on the nodes. Every
 * pass adds to the caller's edges list, and the receive port pass also writes a
 * ReceiveLocationTypes property onto port nodes.
 */
using System.Data;
using System.Threading;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
{
    /// <summary>
    /// Links each receive location to its owning receive port by matching the location's
    /// ReceivePortName property to a port Label, narrowed by ApplicationName when the location has
    /// one, and records the location's transport type on that port.
    /// </summary>
    private static void AddReceivePortLocationMembershipEdges(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges)
    {
        var receivePorts = nodes.Where(node => string.Equals(node.NodeType, "ReceivePort", StringComparison.OrdinalIgnoreCase)).ToList();
        var receiveLocations = nodes.Where(node => string.Equals(node.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase)).ToList();

        foreach (var receiveLocation in receiveLocations)
        {
            var receivePortName = receiveLocation.Properties?.GetValueOrDefault("ReceivePortName");
            // A location with no port name cannot be placed, so it gets no edge and adds no
            // transport type.
            if (string.IsNullOrWhiteSpace(receivePortName))
            {
                continue;
            }

            var applicationName = receiveLocation.Properties?.GetValueOrDefault("ApplicationName");
            // When the location has no ApplicationName, every port with the same label is a
            // candidate, so same-named ports in two applications both match.
            var matches = receivePorts
                .Where(receivePort => string.Equals(receivePort.Label, receivePortName, StringComparison.OrdinalIgnoreCase)
                                      && (string.IsNullOrWhiteSpace(applicationName)
                                          || string.Equals(receivePort.Properties?.GetValueOrDefault("ApplicationName"), applicationName, StringComparison.OrdinalIgnoreCase)))
                .ToList();

            // Zero or several candidates both skip the location; for example two "Orders" ports
            // with no application to narrow them give Count 2 and no edge.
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

            if (!string.IsNullOrWhiteSpace(transportType))
            {
                // ReceiveLocationTypes is kept as a semicolon-joined, sorted list without
                // case-insensitive duplicates; existing "FILE;HTTP" plus "file" stays "FILE;HTTP",
                // while plus "SFTP" becomes "FILE;HTTP;SFTP".
                var existing = (matches[0].Properties?.GetValueOrDefault("ReceiveLocationTypes") ?? string.Empty)
                    .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);
                existing.Add(transportType);
                // A port with no property dictionary gets one with a case-insensitive comparer,
                // matching how the other keys are looked up.
                matches[0].Properties ??= new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
                matches[0].Properties!["ReceiveLocationTypes"] = string.Join(';', existing.OrderBy(value => value, StringComparer.OrdinalIgnoreCase));
            }
        }
    }

    /// <summary>
    /// For each Map node, links its SourceSchema and TargetSchema properties to schema nodes,
    /// treating both MessageType and Schema node types as schemas; with no maps or no schemas there
    /// is nothing to link.
    /// </summary>
    public static void AddMapSchemaMembershipEdges(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges)
    {
        var maps = nodes.Where(node => string.Equals(node.NodeType, "Map", StringComparison.OrdinalIgnoreCase)).ToList();
        var schemas = nodes.Where(node => string.Equals(node.NodeType, "MessageType", StringComparison.OrdinalIgnoreCase)
                                          || string.Equals(node.NodeType, "Schema", StringComparison.OrdinalIgnoreCase)).ToList();
        if (maps.Count == 0 || schemas.Count == 0)
        {
            return;
        }

        foreach (var map in maps)
        {
            var applicationName = map.Properties?.GetValueOrDefault("ApplicationName");
            AddMapMessageTypeEdge(edges, schemas, map, applicationName, map.Properties?.GetValueOrDefault("SourceSchema"), "map-input", true);
            AddMapMessageTypeEdge(edges, schemas, map, applicationName, map.Properties?.GetValueOrDefault("TargetSchema"), "map-output", false);
        }
    }

    /// <summary>
    /// Blank schema names and names that do not resolve to a single node add nothing; the edge
    /// label is the schema name as written on the map, not the resolved node's label.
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

        var resolved = ResolveSchemaNode(messageTypeNodes, schemaName, applicationName);
        if (resolved == null)
        {
            return;
        }

        // Input schema is the edge source (message type -> map); output schema is the target (map -> message type).
        var sourceId = inputDirection ? resolved.Id : map.Id;
        var targetId = inputDirection ? map.Id : resolved.Id;

        // The duplicate check compares edge type case-insensitively and ids ordinally, and scans
        // the whole edge list each time, so calling the pass twice adds no second copy.
        var alreadyPresent = edges.Any(edge => string.Equals(edge.EdgeType, edgeType, StringComparison.OrdinalIgnoreCase)
                                               && string.Equals(edge.SourceId, sourceId, StringComparison.Ordinal)
                                               && string.Equals(edge.TargetId, targetId, StringComparison.Ordinal));
        if (alreadyPresent)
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
    /// Receive locations are read from their ReceivePipelineData property and send ports from
    /// SendPipelineData, each giving its own edge type and direction.
    /// </summary>
    public static void AddPipelineMessageTypeEdges(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges)
    {
        var messageTypes = nodes.Where(node => string.Equals(node.NodeType, "MessageType", StringComparison.OrdinalIgnoreCase)
                                               || string.Equals(node.NodeType, "Schema", StringComparison.OrdinalIgnoreCase)).ToList();
        if (messageTypes.Count == 0)
        {
            return;
        }

        foreach (var receiveLocation in nodes.Where(node => string.Equals(node.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase)))
        {
            AddPipelineDocumentSpecEdges(edges, messageTypes, receiveLocation, receiveLocation.Properties?.GetValueOrDefault("ReceivePipelineData"), "inbound-message-type", messageTypeIsSource: true);
        }

        foreach (var sendPort in nodes.Where(node => string.Equals(node.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase)))
        {
            AddPipelineDocumentSpecEdges(edges, messageTypes, sendPort, sendPort.Properties?.GetValueOrDefault("SendPipelineData"), "outbound-message-type", messageTypeIsSource: false);
        }
    }

    /// <summary>
    /// Parses the pipeline XML, gathers the DocumentSpecName of every component in every stage, and
    /// drops blanks and case-insensitive duplicates, so a spec named on two components yields one
    /// edge; unlike map edges, the label is the resolved node's label.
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
        var documentSpecNames = BizTalkPipelineDefinitionParser.Parse(pipelineDataXml)
            .SelectMany(stage => stage.Components)
            .Select(component => component.DocumentSpecName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase);

        foreach (var documentSpecName in documentSpecNames)
        {
            // The null-forgiving operator relies on the filter above, which has already removed
            // null and blank names.
            var resolved = ResolveSchemaNode(messageTypeNodes, documentSpecName!, applicationName);
            if (resolved == null)
            {
                continue;
            }

            // Inbound: message type -> port (type received into the port). Outbound: port -> message type (type produced by the port).
            var sourceId = messageTypeIsSource ? resolved.Id : portNode.Id;
            var targetId = messageTypeIsSource ? portNode.Id : resolved.Id;

            var alreadyPresent = edges.Any(edge => string.Equals(edge.EdgeType, edgeType, StringComparison.OrdinalIgnoreCase)
                                                   && string.Equals(edge.SourceId, sourceId, StringComparison.Ordinal)
                                                   && string.Equals(edge.TargetId, targetId, StringComparison.Ordinal));
            if (alreadyPresent)
            {
                continue;
            }

            edges.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = sourceId,
                TargetId = targetId,
                EdgeType = edgeType,
                Label = resolved.Label
            });
        }
    }

    /// <summary>
    /// Prefers a unique schema with the same label in the preferred application, then falls back to
    /// a label match across all applications that must also be unique. With "Order" in apps A and
    /// B, preferring A returns A's node; preferring C finds no exact match, two global ones, and
    /// returns null.
    /// </summary>
    private static BizTalkTopologyNodeDto? ResolveSchemaNode(List<BizTalkTopologyNodeDto> schemas, string schemaName, string? preferredApplicationName)
    {
        if (!string.IsNullOrWhiteSpace(preferredApplicationName))
        {
            var exactMatches = schemas
                .Where(node => string.Equals(node.Label, schemaName, StringComparison.OrdinalIgnoreCase)
                               && string.Equals(node.Properties?.GetValueOrDefault("ApplicationName"), preferredApplicationName, StringComparison.OrdinalIgnoreCase))
                .ToList();
            // Two exact matches in the same application fall through, and the global search then
            // also finds at least two, so the result is null.
            if (exactMatches.Count == 1)
            {
                return exactMatches[0];
            }
        }

        var globalMatches = schemas
            .Where(node => string.Equals(node.Label, schemaName, StringComparison.OrdinalIgnoreCase))
            .ToList();
        return globalMatches.Count == 1 ? globalMatches[0] : null;
    }

    /// <summary>
    /// Opens its own connection to the configured database and reads which send ports belong to
    /// send port groups of the given applications; a member port may sit in another application, so
    /// each side's application name is read separately to look up its node.
    /// </summary>
    private async Task AddSendPortGroupMembershipEdgesAsync(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges,
        BizTalkSqlScope sqlScope,
        List<int> applicationIds,
        CancellationToken ct)
    {
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);
        await using var cmd = connection.CreateCommand();
        // The text returned here is placed inside the IN list of the query below.
        var inParams = BuildInClause(cmd, applicationIds);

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
            WHERE spg.nApplicationID IN ({inParams})
            ORDER BY spg.nvcName, sp.nvcName;
            """, sqlScope);

        await using var reader = await cmd.ExecuteReaderAsync(ct);
        // Rows arrive ordered by group name and then port name, so edges are appended in that
        // order.
        while (await reader.ReadAsync(ct))
        {
            var groupId = ResolveNodeId(nodes, "SendPortGroup", reader.GetString(reader.GetOrdinal("SendPortGroupName")), GetNullableString(reader, "SendPortGroupApplicationName"));
            var portId = ResolveNodeId(nodes, "SendPort", reader.GetString(reader.GetOrdinal("SendPortName")), GetNullableString(reader, "SendPortApplicationName"));
            // A row whose group or port has no node id is skipped rather than producing a dangling
            // edge.
            if (groupId == null || portId == null)
            {
                continue;
            }

            // Unlike the map and pipeline passes, no check for an existing edge is made, so each
            // row read adds one edge.
            edges.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = groupId,
                TargetId = portId,
                EdgeType = "contains-send-port",
                Label = reader.GetString(reader.GetOrdinal("SendPortName"))
            });
        }
    }
}
