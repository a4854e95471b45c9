/*
 * Builds the edges of a BizTalk topology graph from an already collected node list. Orchestration
 * port bindings are read from the configuration database, pipeline usage comes from node
 * properties, and routing comes from send-port filter expressions. A name becomes an edge endpoint
 * only when it resolves to exactly one node, matched by node type and label without regard to case
 * and narrowed by application name where one is known. The edge methods add no nodes, so the node
 * list must be complete before they run. Reader helpers and adapter-technology normalization,
 * which infers a transport from an address, complete the file.
 */
using System.Data;
using System.Globalization;
using Microsoft.Data.SqlClient;
using Gallerel.WebApiCore.ApiControllers.Dtos;
using Gallerel.WebApiCore.Extensions;
using Gallerel.Libraries.SecretManagement;

namespace Gallerel.WebAPICore.Services;

public sealed partial class BizTalkDiscoveryService : IBizTalkDiscoveryService
{
    /// <summary>
    /// Each result row is one orchestration port with its optional receive-port, send-port and
    /// send-port-group bindings, so one row can add up to three edges. Send and group edges point
    /// from the orchestration to the port. Receive edges point from the receive port to the
    /// orchestration. Rows whose orchestration does not resolve to a single node add nothing.
    /// </summary>
    private async Task AddOrchestrationBindingEdgesAsync(
        List<BizTalkTopologyNodeDto> nodes,
        List<BizTalkTopologyEdgeDto> edges,
        BizTalkSqlScope sqlScope,
        List<int> applicationIds,
        CancellationToken ct)
    {
        // One connection serves both the first query and the fallback query, and it is disposed
        // when the method returns.
        await using var connection = new SqlConnection(_configConnectionString);
        await connection.OpenAsync(ct);

        // A local function, so the fallback query reuses the same parameter setup and row
        // handling, and every query's columns must carry the same aliases.
        async Task ExecuteQueryAsync(string query)
        {
            await using var command = new SqlCommand(query, connection);
            // At this point the command text still holds the literal {0} inside its IN list; scope
            // and the application-id parameters are applied to the command before it executes.
            sqlScope.ApplyTo(command);
            AddInt32Parameters(command, "@applicationId", applicationIds);
            await using var reader = await command.ExecuteReaderAsync(ct);

            while (await reader.ReadAsync(ct))
            {
                var orchestrationName = GetNullableString(reader, "Name");
                var portName = GetNullableString(reader, "PortName");
                // A null BindingType would become "Unknown", although both queries' CASE
                // expressions yield either Physical or Logical.
                var bindingType = GetNullableString(reader, "BindingType") ?? "Unknown";
                var sendPortName = GetNullableString(reader, "SendPortName");
                var receivePortName = GetNullableString(reader, "ReceivePortName");
                var sendPortGroupName = GetNullableString(reader, "SendPortGroupName");

                var orchestrationApplicationName = GetNullableString(reader, "OrchestrationApplicationName");
                var sendPortApplicationName = GetNullableString(reader, "SendPortApplicationName");
                var receivePortApplicationName = GetNullableString(reader, "ReceivePortApplicationName");
                var sendPortGroupApplicationName = GetNullableString(reader, "SendPortGroupApplicationName");

                // Resolved once per row; if it is null, none of the three branches below adds an
                // edge.
                var orchestrationNodeId = ResolveNodeId(nodes, "Orchestration", orchestrationName, orchestrationApplicationName);

                if (!string.IsNullOrWhiteSpace(sendPortName))
                {
                    var sendPortNodeId = ResolveNodeId(nodes, "SendPort", sendPortName, sendPortApplicationName);

                    if (orchestrationNodeId is not null && sendPortNodeId is not null)
                    {
                        edges.Add(new BizTalkTopologyEdgeDto
                        {
                            SourceId = orchestrationNodeId,
                            TargetId = sendPortNodeId,
                            EdgeType = "binding-send",
                            Label = BuildBindingLabel(portName, bindingType)
                        });
                    }
                }

                // A receive binding is recorded with the receive port as source, the reverse of
                // the send direction.
                if (!string.IsNullOrWhiteSpace(receivePortName))
                {
                    var receivePortNodeId = ResolveNodeId(nodes, "ReceivePort", receivePortName, receivePortApplicationName);

                    if (orchestrationNodeId is not null && receivePortNodeId is not null)
                    {
                        edges.Add(new BizTalkTopologyEdgeDto
                        {
                            SourceId = receivePortNodeId,
                            TargetId = orchestrationNodeId,
                            EdgeType = "binding-receive",
                            Label = BuildBindingLabel(portName, bindingType)
                        });
                    }
                }

                // Under the fallback query both group columns are NULL, so this branch never adds
                // an edge there.
                if (!string.IsNullOrWhiteSpace(sendPortGroupName))
                {
                    var sendPortGroupNodeId = ResolveNodeId(nodes, "SendPortGroup", sendPortGroupName, sendPortGroupApplicationName);

                    if (orchestrationNodeId is not null && sendPortGroupNodeId is not null)
                    {
                        edges.Add(new BizTalkTopologyEdgeDto
                        {
                            SourceId = orchestrationNodeId,
                            TargetId = sendPortGroupNodeId,
                            EdgeType = "binding-send",
                            Label = BuildBindingLabel(portName, bindingType)
                        });
                    }
                }
            }
        }

        // The first attempt includes send-port-group bindings; a binding to any of the three port
        // kinds marks the row Physical.
        try
        {
            await ExecuteQueryAsync(@"SELECT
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
ORDER BY o.nvcName, op.nvcName;");
        }
        catch (SqlException ex) when (
            ex.Message.Contains("Invalid column name", StringComparison.OrdinalIgnoreCase) &&
            ex.Message.Contains("nSendPortGroupID", StringComparison.OrdinalIgnoreCase))
        {
            // Runs only when the first query failed on the nSendPortGroupID column; other SQL
            // errors propagate. The group columns are kept as typed NULLs so GetOrdinal in the row
            // loop still finds them by name.
            await ExecuteQueryAsync(@"SELECT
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
ORDER BY o.nvcName, op.nvcName;");
        }
    }

    /// <summary>
    /// The pipeline list is filtered once and shared by every call below. Each receive location or
    /// send port can get two edges, one per pipeline property; a node with null Properties passes
    /// only nulls and gets none.
    /// </summary>
    private static void AddPipelineUsageEdges(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges)
    {
        var pipelineNodes = nodes.Where(node => string.Equals(node.NodeType, "Pipeline", StringComparison.OrdinalIgnoreCase)).ToList();

        foreach (var node in nodes.Where(node => string.Equals(node.NodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase) ||
                                                 string.Equals(node.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase)))
        {
            var applicationName = node.Properties?.GetValueOrDefault("ApplicationName");
            var receivePipeline = node.Properties?.GetValueOrDefault("ReceivePipeline");
            var sendPipeline = node.Properties?.GetValueOrDefault("SendPipeline");

            AddPipelineUsageEdge(edges, pipelineNodes, node.Id, applicationName, receivePipeline, "uses-receive-pipeline");
            AddPipelineUsageEdge(edges, pipelineNodes, node.Id, applicationName, sendPipeline, "uses-send-pipeline");
        }
    }

    /// <summary>
    /// The pipeline must match by label and, when the source has an application name, by that
    /// application too. Unlike ResolveNodeId, there is no fallback to the unscoped match. Example:
    /// pipelines "P" in apps A and B, source in A gives one candidate and one edge; a source with a
    /// blank application gives two candidates and no edge.
    /// </summary>
    private static void AddPipelineUsageEdge(
        List<BizTalkTopologyEdgeDto> edges,
        List<BizTalkTopologyNodeDto> pipelineNodes,
        string sourceId,
        string? applicationName,
        string? pipelineName,
        string edgeType)
    {
        if (string.IsNullOrWhiteSpace(pipelineName))
        {
            return;
        }

        var candidates = pipelineNodes
            .Where(pipeline => string.Equals(pipeline.Label, pipelineName, StringComparison.OrdinalIgnoreCase))
            .Where(pipeline =>
            {
                if (!string.IsNullOrWhiteSpace(applicationName))
                {
                    return string.Equals(pipeline.Properties?.GetValueOrDefault("ApplicationName"), applicationName, StringComparison.OrdinalIgnoreCase);
                }

                return true;
            })
            .ToList();

        // Zero or several candidates are ambiguous, so no edge is added rather than guessing.
        if (candidates.Count != 1)
        {
            return;
        }

        // The edge is labeled with the pipeline name as stored on the source node, and Technology
        // takes the matched pipeline's PipelineType property.
        edges.Add(new BizTalkTopologyEdgeDto
        {
            SourceId = sourceId,
            TargetId = candidates[0].Id,
            EdgeType = edgeType,
            Label = pipelineName,
            Technology = candidates[0].Properties?.GetValueOrDefault("PipelineType")
        });
    }

    /// <summary>
    /// Receive ports are indexed by label, case-insensitively; when labels repeat across
    /// applications, the first node in list order wins. Each send port's filter expression is
    /// parsed, and one routes-to edge is added from each subscribed receive port found in that
    /// index.
    /// </summary>
    private static void AddSubscriptionRoutingEdges(List<BizTalkTopologyNodeDto> nodes, List<BizTalkTopologyEdgeDto> edges)
    {
        var receivePortLookup = nodes
            .Where(node => string.Equals(node.NodeType, "ReceivePort", StringComparison.OrdinalIgnoreCase))
            .GroupBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First().Id, StringComparer.OrdinalIgnoreCase);

        // Returning here also means no SubscriptionSummary is written to any send port when the
        // graph has no receive ports.
        if (receivePortLookup.Count == 0)
        {
            return;
        }

        foreach (var node in nodes.Where(node => string.Equals(node.NodeType, "SendPort", StringComparison.OrdinalIgnoreCase)))
        {
            var filterExpression = node.Properties?.GetValueOrDefault("FilterExpression");

            if (string.IsNullOrWhiteSpace(filterExpression))
            {
                continue;
            }

            var filter = BizTalkSubscriptionFilterParser.Parse(filterExpression);

            if (filter.IsEmpty)
            {
                continue;
            }

            var summary = filter.Summarize();

            // Writes into the node's own Properties dictionary, so the summary appears on the send
            // port itself as well as on its edges.
            if (!string.IsNullOrWhiteSpace(summary) && node.Properties is not null)
            {
                node.Properties["SubscriptionSummary"] = summary;
            }

            // Receive port names that match no node are skipped; the edge label falls back to
            // "Subscribes" when the summary is blank.
            foreach (var receivePortName in filter.GetSubscribedReceivePortNames())
            {
                if (!receivePortLookup.TryGetValue(receivePortName, out var receivePortNodeId))
                {
                    continue;
                }

                edges.Add(new BizTalkTopologyEdgeDto
                {
                    SourceId = receivePortNodeId,
                    TargetId = node.Id,
                    EdgeType = "routes-to",
                    Label = string.IsNullOrWhiteSpace(summary) ? "Subscribes" : summary
                });
            }
        }
    }

    /// <summary>
    /// Filters by type and label, then prefers a single match within the preferred application and
    /// otherwise accepts a single match overall, returning null in every other case. Example:
    /// "SendPort" nodes labeled "Out" in apps X and Y; preferring X returns X's id, while
    /// preferring Z finds no scoped match, sees two candidates and returns null.
    /// </summary>
    private static string? ResolveNodeId(IEnumerable<BizTalkTopologyNodeDto> nodes, string nodeType, string? nodeName, string? preferredApplicationName)
    {
        var candidates = nodes
            .Where(node => string.Equals(node.NodeType, nodeType, StringComparison.OrdinalIgnoreCase))
            .Where(node => string.Equals(node.Label, nodeName, StringComparison.OrdinalIgnoreCase))
            .ToList();

        if (!string.IsNullOrWhiteSpace(preferredApplicationName))
        {
            var scoped = candidates
                .Where(node => string.Equals(node.Properties?.GetValueOrDefault("ApplicationName"), preferredApplicationName, StringComparison.OrdinalIgnoreCase))
                .ToList();

            if (scoped.Count == 1)
            {
                return scoped[0].Id;
            }
        }

        return candidates.Count == 1 ? candidates[0].Id : null;
    }

    private static string? GetNullableString(SqlDataReader reader, string columnName)
    {
        // GetOrdinal throws when the column is absent, which is why the fallback query still
        // selects both group columns.
        var ordinal = reader.GetOrdinal(columnName);
        // Expects a string-typed column when the value is not DBNull.
        return reader.IsDBNull(ordinal) ? null : reader.GetString(ordinal);
    }

    /// <summary>
    /// The stored value is only relabeled as UTC, not converted, so 10:00 read from the database
    /// becomes 10:00 +00:00. The column must not be NULL, because GetDateTime does not accept
    /// DBNull.
    /// </summary>
    private static DateTimeOffset ReadUtcDateTimeOffset(SqlDataReader reader, string columnName)
    {
        var ordinal = reader.GetOrdinal(columnName);
        var dateTime = reader.GetDateTime(ordinal);
        return new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Utc));
    }

    /// <summary>
    /// A linear, case-insensitive scan over the result columns, usable before GetOrdinal to avoid
    /// its exception for an absent column.
    /// </summary>
    private static bool HasColumn(SqlDataReader reader, string columnName)
    {
        for (var index = 0; index < reader.FieldCount; index++)
        {
            if (string.Equals(reader.GetName(index), columnName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// DBNull reads as false.
    /// </summary>
    private static bool ReadBooleanValue(SqlDataReader reader, string columnName)
    {
        var ordinal = reader.GetOrdinal(columnName);

        if (reader.IsDBNull(ordinal))
        {
            return false;
        }

        var value = reader.GetValue(ordinal);

        // Numeric types are true when nonzero. A string is tried first as "true" or "false" in any
        // case, then as an invariant integer, so "1" is true and "0" is false. Anything else goes
        // to Convert.ToBoolean, which throws for text such as "yes".
        return value switch
        {
            bool booleanValue => booleanValue,
            byte byteValue => byteValue != 0,
            short shortValue => shortValue != 0,
            int intValue => intValue != 0,
            long longValue => longValue != 0,
            decimal decimalValue => decimalValue != 0,
            string stringValue when bool.TryParse(stringValue, out var parsedBoolean) => parsedBoolean,
            string stringValue when int.TryParse(stringValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedInteger) => parsedInteger != 0,
            _ => Convert.ToBoolean(value, CultureInfo.InvariantCulture)
        };
    }

    private static string? InferTransportTypeFromAddress(string? address)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            return null;
        }

        var trimmedAddress = address.Trim();

        // Checked before the scheme, because "C:\in" would otherwise yield the scheme "C".
        if (LooksLikeFileSystemAddress(trimmedAddress))
        {
            return "FILE";
        }

        var schemeIndex = trimmedAddress.IndexOf(':');

        if (schemeIndex <= 0)
        {
            return null;
        }

        var scheme = trimmedAddress[..schemeIndex].Trim();

        return string.IsNullOrWhiteSpace(scheme)
            ? null
            : scheme.ToUpperInvariant();
    }

    private static bool LooksLikeFileSystemAddress(string address)
    {
        var trimmedAddress = address.Trim();

        if (trimmedAddress.StartsWith(@"\\", StringComparison.OrdinalIgnoreCase)
            || trimmedAddress.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
            || trimmedAddress.Contains("%SourceFileName%", StringComparison.OrdinalIgnoreCase)
            || trimmedAddress.Contains("%SourceFilePath%", StringComparison.OrdinalIgnoreCase)
            || trimmedAddress.Contains("%DestinationFileName%", StringComparison.OrdinalIgnoreCase)
            || trimmedAddress.Contains("%DestinationFilePath%", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return trimmedAddress.Length >= 3
            && char.IsLetter(trimmedAddress[0])
            && trimmedAddress[1] == ':'
            && (trimmedAddress[2] == '\\' || trimmedAddress[2] == '/');
    }

    /// <summary>
    /// A missing transport type is inferred from the address. An explicit "Unknown" is replaced by
    /// the inferred transport when there is one, and otherwise stays "Unknown".
    /// </summary>
    private static string? NormalizeBizTalkAdapterTechnology(string? transportType, string? address)
    {
        var rawTechnology = transportType;

        if (string.IsNullOrWhiteSpace(rawTechnology))
        {
            rawTechnology = InferTransportTypeFromAddress(address);
        }

        if (string.IsNullOrWhiteSpace(rawTechnology))
        {
            return null;
        }

        var normalized = rawTechnology.Trim();

        if (normalized.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
        {
            var inferredTransport = InferTransportTypeFromAddress(address);

            if (!string.IsNullOrWhiteSpace(inferredTransport))
            {
                normalized = inferredTransport.Trim();
            }
        }

        // The lookup key has the sanitizer's matches removed and is upper-cased, so differently
        // spelled or cased names can share one canonical entry.
        var sanitizedKey = AdapterCanonicalKeySanitizer.Replace(normalized, string.Empty).ToUpperInvariant();

        if (AdapterTechnologyCanonicalMap.TryGetValue(sanitizedKey, out var canonical))
        {
            return canonical;
        }

        // With no canonical entry, the trimmed value is returned with its case unchanged.
        return normalized;
    }
}
