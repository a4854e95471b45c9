/*
 * Builds edges of a topology graph from the integration server's management database and from
 * nodes already collected. Orchestration port bindings are read by SQL, while pipeline usage and
 * subscription routing edges are derived only from node properties, so those nodes must already be
 * in the list. Nodes are matched by type and label, ignoring case, and a link is made only when
 * exactly one node qualifies. External endpoints with the same party key merge into one node that
 * gathers directions, members and an owner comment. The other helpers read loosely typed columns
 * and reduce transport types to canonical adapter names.
 */
using System.Globalization;

using Microsoft.Data.SqlClient;

using Gallerel.Libraries.Core.BizTalk;
using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
{
    /// <summary>
    /// Adds the edges between orchestrations and the ports they are bound to, within the given
    /// applications. The first query reads send port groups. If the database has no
    /// nSendPortGroupID column, a second query runs that returns the same column set with NULLs for
    /// the group columns, so the shared reader code sees identical columns either way.
    /// </summary>
    private async Task AddOrchestrationBindingEdgesAsync(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges,
        BizTalkSqlScope sqlScope,
        List<int> applicationIds,
        CancellationToken ct)
    {
        // One connection serves both attempts. The catch block reuses it, and await using disposes
        // it after whichever query ran.
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        try
        {
            // BindingType is 'Physical' when the port binding row points at any receive port, send
            // port or group, and 'Logical' otherwise. The LEFT JOINs keep unbound ports as rows
            // with NULL port names. The {0} placeholder receives the IN list for applicationIds.
            await AddOrchestrationBindingEdgesFromQueryAsync(connection, nodes, edges, sqlScope, applicationIds, @"SELECT
    o.nvcName                              AS [Name],
    op.nvcName                             AS PortName,
    CASE
        WHEN opb.nReceivePortID IS NOT NULL
          OR opb.nSendPortID IS NOT NULL
          OR opb.nSendPortGroupID IS NOT NULL
            THEN N'Physical'
        ELSE N'Logical'
    END                                    AS BindingType,
    sp.nvcName                             AS SendPortName,
    rp.nvcName                             AS ReceivePortName,
    spg.nvcName                            AS SendPortGroupName,
    aOrch.nvcName                          AS OrchestrationApplicationName,
    aSend.nvcName                          AS SendPortApplicationName,
    aReceive.nvcName                       AS ReceivePortApplicationName,
    aSendGroup.nvcName                     AS SendPortGroupApplicationName
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
INNER JOIN bts_application aOrch ON asm.nApplicationID = aOrch.nID
INNER JOIN bts_orchestration_port op ON op.nOrchestrationID = o.nID
LEFT JOIN bts_orchestration_port_binding opb ON opb.nOrcPortId = op.nID
LEFT JOIN bts_receiveport rp ON rp.nID = opb.nReceivePortID
LEFT JOIN bts_application aReceive ON rp.nApplicationID = aReceive.nID
LEFT JOIN bts_sendport sp ON sp.nID = opb.nSendPortID
LEFT JOIN bts_application aSend ON sp.nApplicationID = aSend.nID
LEFT JOIN bts_sendportgroup spg ON spg.nID = opb.nSendPortGroupID
LEFT JOIN bts_application aSendGroup ON spg.nApplicationID = aSendGroup.nID
WHERE asm.nApplicationID IN ({0})
ORDER BY o.nvcName, op.nvcName;", ct);
        }
        catch (SqlException exception) when (
            exception.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase)
            && exception.Message.Contains("nSendPortGroupID", StringComparison.OrdinalIgnoreCase))
        {
            // The exception filter admits only the missing nSendPortGroupID column error. Any
            // other SqlException, or a failure of this second query, propagates to the caller.
            await AddOrchestrationBindingEdgesFromQueryAsync(connection, nodes, edges, sqlScope, applicationIds, @"SELECT
    o.nvcName                              AS [Name],
    op.nvcName                             AS PortName,
    CASE
        WHEN opb.nReceivePortID IS NOT NULL
          OR opb.nSendPortID IS NOT NULL
            THEN N'Physical'
        ELSE N'Logical'
    END                                    AS BindingType,
    sp.nvcName                             AS SendPortName,
    rp.nvcName                             AS ReceivePortName,
    CAST(NULL AS NVARCHAR(256))           AS SendPortGroupName,
    aOrch.nvcName                          AS OrchestrationApplicationName,
    aSend.nvcName                          AS SendPortApplicationName,
    aReceive.nvcName                       AS ReceivePortApplicationName,
    CAST(NULL AS NVARCHAR(256))           AS SendPortGroupApplicationName
FROM bts_orchestration o
INNER JOIN bts_assembly asm ON o.nAssemblyID = asm.nID
INNER JOIN bts_application aOrch ON asm.nApplicationID = aOrch.nID
INNER JOIN bts_orchestration_port op ON op.nOrchestrationID = o.nID
LEFT JOIN bts_orchestration_port_binding opb ON opb.nOrcPortId = op.nID
LEFT JOIN bts_receiveport rp ON rp.nID = opb.nReceivePortID
LEFT JOIN bts_application aReceive ON rp.nApplicationID = aReceive.nID
LEFT JOIN bts_sendport sp ON sp.nID = opb.nSendPortID
LEFT JOIN bts_application aSend ON sp.nApplicationID = aSend.nID
WHERE asm.nApplicationID IN ({0})
ORDER BY o.nvcName, op.nvcName;", ct);
        }
    }

    /// <summary>
    /// Links each receive location and send port to the pipelines named in its ReceivePipeline and
    /// SendPipeline properties. Pipeline nodes are collected once up front, so the per-endpoint
    /// lookups scan only pipelines.
    /// </summary>
    private static void AddPipelineUsageEdges(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges)
    {
        var pipelineNodes = nodes
            .Where(node => string.Equals(node.NodeType, "Pipeline", StringComparison.OrdinalIgnoreCase))
            .ToList();

        foreach (var endpoint in nodes.Where(node =>
                     string.Equals(node.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase)
                     || string.Equals(node.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase)))
        {
            // An endpoint with no Properties yields nulls here. A null pipeline name makes the
            // helper skip that edge, and a null application name widens the match to pipelines
            // from every application.
            var applicationName = endpoint.Properties?.GetValueOrDefault("ApplicationName");
            var receivePipeline = endpoint.Properties?.GetValueOrDefault("ReceivePipeline");
            var sendPipeline = endpoint.Properties?.GetValueOrDefault("SendPipeline");

            AddPipelineUsageEdge(edges, pipelineNodes, endpoint.Id, applicationName, receivePipeline, "uses-receive-pipeline");
            AddPipelineUsageEdge(edges, pipelineNodes, endpoint.Id, applicationName, sendPipeline, "uses-send-pipeline");
        }
    }

    /// <summary>
    /// Adds one edge from the endpoint to the pipeline whose label matches pipelineName, narrowed
    /// to the endpoint's application when one is known. The edge carries the pipeline's
    /// PipelineType as its technology.
    /// </summary>
    private static void AddPipelineUsageEdge(
        List<BizTalkTopologyEdgeDto> edges,
        List<BizTalkTopologyNodeDto> pipelineNodes,
        string sourceId,
        string applicationName,
        string pipelineName,
        string edgeType)
    {
        if (string.IsNullOrWhiteSpace(pipelineName))
        {
            return;
        }

        var matches = pipelineNodes
            .Where(pipeline => string.Equals(pipeline.Label, pipelineName, StringComparison.OrdinalIgnoreCase))
            .Where(pipeline => string.IsNullOrWhiteSpace(applicationName)
                || string.Equals(pipeline.Properties?.GetValueOrDefault("ApplicationName"), applicationName, StringComparison.OrdinalIgnoreCase))
            .ToList();

        // Zero or several matches add nothing, so an endpoint is never linked to a guessed
        // pipeline. For example, if two applications both define XMLReceive and the endpoint has
        // no ApplicationName, there are two matches and no edge is drawn.
        if (matches.Count != 1)
        {
            return;
        }

        edges.Add(new BizTalkTopologyEdgeDto
        {
            SourceId = sourceId,
            TargetId = matches[0].Id,
            EdgeType = edgeType,
            Label = pipelineName,
            Technology = matches[0].Properties?.GetValueOrDefault("PipelineType")
        });
    }

    /// <summary>
    /// Draws routes-to edges from receive ports to the send ports whose filter expressions
    /// subscribe to them. Along the way, each filter's summary is written onto the send port.
    /// </summary>
    private static void AddSubscriptionRoutingEdges(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges)
    {
        // Receive port labels map to node ids ignoring case. When several ports share a label, the
        // first one in node order wins, so all routing for that name goes to it.
        var receivePortIds = nodes
            .Where(node => string.Equals(node.NodeType, "ReceivePort", StringComparison.OrdinalIgnoreCase))
            .GroupBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First().Id, StringComparer.OrdinalIgnoreCase);

        if (receivePortIds.Count == 0)
        {
            return;
        }

        foreach (var sendPort in nodes.Where(node => string.Equals(node.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase)))
        {
            var filterExpression = sendPort.Properties?.GetValueOrDefault("FilterExpression");
            if (string.IsNullOrWhiteSpace(filterExpression))
            {
                continue;
            }

            // The filter is parsed only after the blank check above. An expression that parses to
            // an empty filter adds no edges and no summary.
            var filter = BizTalkSubscriptionFilterParser.Parse(filterExpression);
            if (filter.IsEmpty)
            {
                continue;
            }

            var summary = filter.Summarize();
            if (!string.IsNullOrWhiteSpace(summary) && sendPort.Properties != null)
            {
                // SubscriptionSummary is written only when the send port already has a Properties
                // dictionary; none is created here.
                sendPort.Properties["SubscriptionSummary"] = summary;
            }

            // Subscribed names with no matching receive port node are skipped without notice. The
            // edge runs from receive port to send port, in the direction messages are routed.
            foreach (var receivePortName in filter.GetSubscribedReceivePortNames())
            {
                if (receivePortIds.TryGetValue(receivePortName, out var receivePortId))
                {
                    edges.Add(new BizTalkTopologyEdgeDto
                    {
                        SourceId = receivePortId,
                        TargetId = sendPort.Id,
                        EdgeType = "routes-to",
                        Label = string.IsNullOrWhiteSpace(summary) ? "Subscribes" : summary
                    });
                }
            }
        }
    }

    /// <summary>
    /// Returns the id of the single node of nodeType labelled nodeName, or null when there are none
    /// or the choice is ambiguous. The preferred application breaks ties only when exactly one
    /// candidate belongs to it.
    /// </summary>
    private static string ResolveNodeId(
        IEnumerable<BizTalkTopologyNodeDto> nodes,
        string nodeType,
        string nodeName,
        string preferredApplicationName)
    {
        var candidates = nodes
            .Where(node => string.Equals(node.NodeType, nodeType, StringComparison.OrdinalIgnoreCase))
            .Where(node => string.Equals(node.Label, nodeName, StringComparison.OrdinalIgnoreCase))
            .ToList();

        if (!string.IsNullOrWhiteSpace(preferredApplicationName))
        {
            var preferred = candidates
                .Where(node => string.Equals(node.Properties?.GetValueOrDefault("ApplicationName"), preferredApplicationName, StringComparison.OrdinalIgnoreCase))
                .ToList();

            // For example, two SendPort nodes named Out in applications A and B, with A preferred,
            // give A's id. With no preference, or a preference matching neither or both, the count
            // check below returns null.
            if (preferred.Count == 1)
            {
                return preferred[0].Id;
            }
        }

        return candidates.Count == 1 ? candidates[0].Id : null;
    }

    /// <summary>
    /// GetOrdinal throws when the column is missing from the result set, so optional columns should
    /// be checked with HasColumn first.
    /// </summary>
    private static string GetNullableString(SqlDataReader reader, string columnName)
    {
        var ordinal = reader.GetOrdinal(columnName);
        return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
    }

    private static DateTimeOffset ReadUtcDateTimeOffset(SqlDataReader reader, string columnName)
    {
        var value = reader.GetDateTime(reader.GetOrdinal(columnName));
        // SpecifyKind only relabels the value read from the database as UTC without shifting it,
        // so the result has a zero offset and the same clock time.
        return new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc));
    }

    /// <summary>
    /// Scans the result set's column names, ignoring case. This lets callers read columns that only
    /// some queries return without triggering GetOrdinal's exception.
    /// </summary>
    private static bool HasColumn(SqlDataReader reader, string columnName)
    {
        for (var i = 0; i < reader.FieldCount; i++)
        {
            if (string.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Converts a column to bool whatever numeric or text type the database returns, with NULL read
    /// as false.
    /// </summary>
    private static bool ReadBooleanValue(SqlDataReader reader, string columnName)
    {
        var ordinal = reader.GetOrdinal(columnName);
        if (reader.IsDBNull(ordinal))
        {
            return false;
        }

        var value = reader.GetValue(ordinal);
        return value switch
        {
            bool flag => flag,
            byte byteValue => byteValue != 0,
            short shortValue => shortValue != 0,
            int intValue => intValue != 0,
            long longValue => longValue != 0L,
            decimal decimalValue => decimalValue != decimal.Zero,
            string text when bool.TryParse(text, out var parsedFlag) => parsedFlag,
            string text when int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedNumber) => parsedNumber != 0,
            _ => Convert.ToBoolean(value, CultureInfo.InvariantCulture)
        };
    }

    /// <summary>
    /// Guesses the transport from an address and returns null for blank addresses or ones with no
    /// scheme.
    /// </summary>
    private static string InferTransportTypeFromAddress(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            return null;
        }

        var trimmed = address.Trim();
        if (LooksLikeFileSystemAddress(trimmed))
        {
            return "FILE";
        }

        var schemeSeparator = trimmed.IndexOf(':');
        if (schemeSeparator <= 0)
        {
            return null;
        }

        var scheme = trimmed.Substring(0, schemeSeparator).Trim();
        return string.IsNullOrWhiteSpace(scheme) ? null : scheme.ToUpperInvariant();
    }

    /// <summary>
    /// Treats UNC paths, file URIs, addresses with file name macros, and drive-letter paths such as
    /// D:/out as file system addresses.
    /// </summary>
    private static bool LooksLikeFileSystemAddress(string address)
    {
        var trimmed = address.Trim();
        if (trimmed.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase)
            || trimmed.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
            || trimmed.Contains("%SourceFileName%", StringComparison.OrdinalIgnoreCase)
            || trimmed.Contains("%SourceFilePath%", StringComparison.OrdinalIgnoreCase)
            || trimmed.Contains("%DestinationFileName%", StringComparison.OrdinalIgnoreCase)
            || trimmed.Contains("%DestinationFilePath%", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return trimmed.Length >= 3
            && char.IsLetter(trimmed[0])
            && trimmed[1] == ':'
            && (trimmed[2] == '\\' || trimmed[2] == '/');
    }

    /// <summary>
    /// Produces the display adapter name, using the transport type when it is set and the address
    /// otherwise.
    /// </summary>
    private static string NormalizeBizTalkAdapterTechnology(string transportType, string address)
    {
        var technology = transportType;
        if (string.IsNullOrWhiteSpace(technology))
        {
            technology = InferTransportTypeFromAddress(address);
        }

        if (string.IsNullOrWhiteSpace(technology))
        {
            return null;
        }

        var trimmed = technology.Trim();
        // A transport recorded as Unknown is replaced by the type inferred from the address. If
        // nothing can be inferred, the word Unknown is kept and looked up like any other name.
        if (trimmed.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
        {
            var inferred = InferTransportTypeFromAddress(address);
            if (!string.IsNullOrWhiteSpace(inferred))
            {
                trimmed = inferred.Trim();
            }
        }

        // The lookup key is the name with whatever characters the sanitizer matches removed, in
        // upper case. Names with no entry in the canonical map come back trimmed with their
        // original casing.
        var canonicalKey = AdapterCanonicalKeySanitizer.Replace(trimmed, string.Empty).ToUpperInvariant();
        return AdapterTechnologyCanonicalMap.TryGetValue(canonicalKey, out var canonical) ? canonical : trimmed;
    }

    /// <summary>
    /// Returns the id of the external party node for this endpoint, reusing any ExternalEndpoint
    /// node with the same party key. Otherwise it creates one, so every endpoint of the same party
    /// ends up on a single node.
    /// </summary>
    private static string EnsureExternalEndpointNode(
        List<BizTalkTopologyNodeDto> nodes,
        string direction,
        string applicationName,
        string transportType,
        string address,
        string fallbackLabel,
        string ownerComment,
        bool isAggregated)
    {
        var normalizedDirection = string.IsNullOrWhiteSpace(direction) ? "Unknown" : direction.Trim();
        var normalizedAddress = string.IsNullOrWhiteSpace(address) ? string.Empty : address.Trim();
        var party = BizTalkExternalPartyResolver.Resolve(transportType, normalizedAddress);
        var memberBaseLabel = string.IsNullOrWhiteSpace(fallbackLabel) ? applicationName : fallbackLabel.Trim();
        // The member label pairs the fallback label, or the application name when it is blank,
        // with the direction. For example, Orders and Send give "Orders (Send)".
        var memberLabel = string.Create(CultureInfo.InvariantCulture, $"{memberBaseLabel} ({normalizedDirection})");

        var existing = nodes.FirstOrDefault(node =>
            string.Equals(node.NodeType, "ExternalEndpoint", StringComparison.OrdinalIgnoreCase)
            && string.Equals(node.Properties?.GetValueOrDefault(ExternalPartyKeyPropertyKey), party.Key, StringComparison.OrdinalIgnoreCase));

        if (existing != null)
        {
            existing.Properties ??= new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            var existingDirection = existing.Properties.GetValueOrDefault("Direction");
            // Any second direction turns the node's direction into Both, and Both then stays Both.
            if (!string.Equals(existingDirection, normalizedDirection, StringComparison.OrdinalIgnoreCase))
            {
                existing.Properties["Direction"] = "Both";
            }

            // Members are stored as one newline-separated string. A label already present,
            // compared ignoring case, is not added again.
            var members = existing.Properties.GetValueOrDefault(ExternalPartyMembersPropertyKey) ?? string.Empty;
            if (!members.Split("\n", StringSplitOptions.RemoveEmptyEntries).Contains(memberLabel, StringComparer.OrdinalIgnoreCase))
            {
                existing.Properties[ExternalPartyMembersPropertyKey] = members.Length == 0 ? memberLabel : members + "\n" + memberLabel;
            }

            // The first non-blank owner comment wins, and later ones never overwrite it.
            if (!string.IsNullOrWhiteSpace(ownerComment)
                && string.IsNullOrWhiteSpace(existing.Properties.GetValueOrDefault("OwnerComment")))
            {
                existing.Properties["OwnerComment"] = ownerComment.Trim();
            }

            // The description is rebuilt from the merged properties so it reflects the new members
            // and direction.
            existing.Description = BuildExternalPartyDescription(existing.Properties);
            return existing.Id;
        }

        // The id is built from the party's transport and label. CreateUniqueNodeId receives the
        // current nodes so the new id can differ from existing ones.
        var nodeId = CreateUniqueNodeId(nodes, "ext_" + Sanitize(party.Transport) + "_" + Sanitize(party.Label));
        var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Direction"] = normalizedDirection,
            ["TransportType"] = party.Transport,
            ["Address"] = normalizedAddress,
            ["AddressFamily"] = ResolveAddressFamily(normalizedAddress),
            ["IsAggregated"] = isAggregated.ToString(),
            ["EndpointKey"] = party.Key,
            [ExternalPartyKeyPropertyKey] = party.Key,
            [ExternalPartyGroupKeyPropertyKey] = party.GroupKey,
            [ExternalPartyGroupLabelPropertyKey] = party.GroupLabel,
            [ExternalPartySuggestedSystemNamePropertyKey] = party.SuggestedSystemName ?? string.Empty,
            [ExternalPartyShortNamePropertyKey] = party.ShortName,
            [ExternalPartyMembersPropertyKey] = memberLabel,
            ["OwnerComment"] = ownerComment?.Trim() ?? string.Empty
        };

        nodes.Add(new BizTalkTopologyNodeDto
        {
            Id = nodeId,
            NodeType = "ExternalEndpoint",
            Label = party.Label,
            Technology = party.Transport,
            Description = BuildExternalPartyDescription(properties),
            Properties = properties
        });

        return nodeId;
    }
}
