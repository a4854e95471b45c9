/*
 * This part of the persistence service maps adapter technology names to C4 component type ids and
 * turns BizTalk topology graphs into runtime-flow edges. Type ids are looked up by exact name
 * through the component type repository and kept in per-type fields once found. Runtime edges come
 * from two sources: synthetic edges along a receive port, orchestration and send port path,
 * labelled from graph-level evidence properties, or accumulator buckets. Both build their property
 * bags with the same RuntimeFlow keys. Helpers rank edges by their node-type pair and work out an
 * edge's message type from its properties, its label or node defaults.
 */
#nullable enable

namespace Gallerel.WebAPICore.Services;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebAPICore.Interfaces;
using Gallerel.WebApiCore.ApiControllers.Dtos;

public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
    /// <summary>
    /// Returns null for blank input, when no repository is set, or when the technology is not
    /// recognised. Because `??=` stores nothing when the lookup returns null, a type name with no
    /// match is searched again on every call rather than cached as missing.
    /// </summary>
    private async Task<int?> ResolveComponentTypeIdAsync(string? technology)
    {
        if (string.IsNullOrWhiteSpace(technology) || _componentTypeRepository == null)
        {
            return null;
        }

        // Matches the whole string ignoring case, but without trimming, so surrounding spaces make
        // this branch miss.
        if (technology.Equals("Systems Integration Platform", StringComparison.OrdinalIgnoreCase))
        {
            return _systemsIntegrationPlatformComponentTypeId ??=
                await this.ResolveComponentTypeIdByNameAsync("Systems Integration Platform");
        }

        // FTP, SFTP and FTPS first try their own component type and fall back to "File Storage"
        // when that name has no match. FILE and FILEDROP go straight to "File Storage".
        if (IsFileStorageAdapterTechnology(technology))
        {
            var normalizedTechnology = technology.Trim().ToUpperInvariant();

            if (normalizedTechnology.Equals("FTP", StringComparison.Ordinal))
            {
                // If no "FTP" type exists, the field stays null, the check below fails, and
                // control falls through to the "File Storage" lookup.
                _ftpComponentTypeId ??= await this.ResolveComponentTypeIdByNameAsync("FTP");
                if (_ftpComponentTypeId.HasValue)
                {
                    return _ftpComponentTypeId;
                }
            }

            if (normalizedTechnology.Equals("SFTP", StringComparison.Ordinal))
            {
                _sftpComponentTypeId ??= await this.ResolveComponentTypeIdByNameAsync("SFTP");
                if (_sftpComponentTypeId.HasValue)
                {
                    return _sftpComponentTypeId;
                }
            }

            if (normalizedTechnology.Equals("FTPS", StringComparison.Ordinal))
            {
                _ftpsComponentTypeId ??= await this.ResolveComponentTypeIdByNameAsync("FTPS");
                if (_ftpsComponentTypeId.HasValue)
                {
                    return _ftpsComponentTypeId;
                }
            }

            return _fileStorageComponentTypeId ??=
                await this.ResolveComponentTypeIdByNameAsync("File Storage");
        }

        // Checked after the file-storage list, so a value matching both lists resolves to "File
        // Storage".
        if (IsDatabaseAdapterTechnology(technology))
        {
            return _databaseComponentTypeId ??=
                await this.ResolveComponentTypeIdByNameAsync("Database");
        }

        return null;
    }

    private async Task<int?> ResolveComponentTypeIdByNameAsync(string componentTypeName)
    {
        if (_componentTypeRepository == null)
        {
            return null;
        }

        // The search results are filtered again to an exact, case-insensitive name match. The
        // first such match wins, and null is returned when there is none.
        var componentTypes = await _componentTypeRepository.SearchAsync(componentTypeName);
        return componentTypes.FirstOrDefault(componentType =>
            string.Equals(componentType.Name, componentTypeName, StringComparison.OrdinalIgnoreCase))?.C4ComponentTypeId;
    }

    /// <summary>
    /// Comparison is case-insensitive but untrimmed, so "sftp" matches and " sftp" does not.
    /// </summary>
    private static bool IsFileStorageAdapterTechnology(string? technology)
    {
        if (string.IsNullOrWhiteSpace(technology))
        {
            return false;
        }

        return
            technology.Equals("FILE", StringComparison.OrdinalIgnoreCase) ||
            technology.Equals("FTP", StringComparison.OrdinalIgnoreCase) ||
            technology.Equals("SFTP", StringComparison.OrdinalIgnoreCase) ||
            technology.Equals("FTPS", StringComparison.OrdinalIgnoreCase) ||
            technology.Equals("FILEDROP", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsDatabaseAdapterTechnology(string? technology)
    {
        if (string.IsNullOrWhiteSpace(technology))
        {
            return false;
        }

        // Uses substring tests on the trimmed, upper-cased text. For example, "wcf-sql" becomes
        // "WCF-SQL", which contains "SQL" and counts as a database. "DATABASE" counts only as the
        // whole value.
        var normalizedTechnology = technology.Trim().ToUpperInvariant();
        return
            normalizedTechnology.Contains("MSSQL", StringComparison.Ordinal) ||
            normalizedTechnology.Contains("SQL", StringComparison.Ordinal) ||
            normalizedTechnology.Contains("ORACLE", StringComparison.Ordinal) ||
            normalizedTechnology.Contains("DB2", StringComparison.Ordinal) ||
            normalizedTechnology.Contains("POSTGRES", StringComparison.Ordinal) ||
            normalizedTechnology.Contains("MYSQL", StringComparison.Ordinal) ||
            normalizedTechnology.Contains("ODBC", StringComparison.Ordinal) ||
            normalizedTechnology.Contains("OLEDB", StringComparison.Ordinal) ||
            normalizedTechnology.Equals("DATABASE", StringComparison.Ordinal);
    }

    private static bool HasRuntimeEvidence(BizTalkTopologyGraphDto topology)
    {
        // Any edge of type "runtime-flow" counts as evidence by itself. Otherwise the answer comes
        // from the evidence-available flag, with null Properties treated as an empty map.
        if (!topology.Edges.Any(edge => string.Equals(edge.EdgeType, "runtime-flow", StringComparison.OrdinalIgnoreCase)))
        {
            return IsTrue(topology.Properties ?? new Dictionary<string, string>(), RuntimeEvidenceAvailablePropertyKey);
        }

        return true;
    }

    private static List<BizTalkTopologyEdgeDto> BuildSyntheticRuntimeEdges(BizTalkTopologyGraphDto topology)
    {
        // The intended path is receive port, then orchestration, then send port. Each entry is the
        // first node that GetOrderedNodes returns for its type, and a send port group is tried
        // before a plain send port.
        var logicalPath = new List<BizTalkTopologyNodeDto>();
        var receivePort = GetOrderedNodes(topology, "ReceivePort").FirstOrDefault();
        var orchestration = GetOrderedNodes(topology, "Orchestration").FirstOrDefault();
        var sendPort = GetOrderedNodes(
            topology,
            "SendPortGroup",
            "SendPort").FirstOrDefault();

        if (receivePort != null)
        {
            logicalPath.Add(receivePort);
        }

        // The Contains checks keep the same node from appearing twice in the path.
        if (orchestration != null && !logicalPath.Contains(orchestration))
        {
            logicalPath.Add(orchestration);
        }

        if (sendPort != null && !logicalPath.Contains(sendPort))
        {
            logicalPath.Add(sendPort);
        }

        // With fewer than two path nodes, the code falls back to the first two nodes sorted by
        // label, then id. Referenced applications and external systems are left out.
        if (logicalPath.Count < 2)
        {
            logicalPath = topology.Nodes
                .Where(node =>
                    !string.Equals(node.NodeType, "ReferencedApplication", StringComparison.Ordinal) &&
                    !string.Equals(node.NodeType, "ExternalSystem", StringComparison.Ordinal))
                .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
                .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
                .Take(2)
                .ToList();
        }

        // At least two nodes are needed to form one edge, so an empty list is returned otherwise.
        if (logicalPath.Count < 2)
        {
            return new List<BizTalkTopologyEdgeDto>();
        }

        var evidenceSkipReason = topology.Properties?.GetValueOrDefault(RuntimeEvidenceSkipReasonPropertyKey);
        // A skip reason replaces the whole label. Otherwise the label reads, for example,
        // "Observed runtime activity (Available: X to Y)". The status defaults to "Available", and
        // a missing date prints as empty text.
        var edgeLabel = string.IsNullOrWhiteSpace(evidenceSkipReason)
            ? $"Observed runtime activity ({topology.Properties?.GetValueOrDefault(RuntimeEvidenceStatusPropertyKey) ?? "Available"}: {topology.Properties?.GetValueOrDefault(RuntimeEvidenceFromDatePropertyKey)} to {topology.Properties?.GetValueOrDefault(RuntimeEvidenceToDatePropertyKey)})"
            : evidenceSkipReason;

        var edges = new List<BizTalkTopologyEdgeDto>();
        var firstSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(topology.Properties, RuntimeEvidenceFromDatePropertyKey);
        var lastSeen = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(topology.Properties, RuntimeEvidenceToDatePropertyKey);
        // Duration is zero unless both dates parse. In that case no duration properties are
        // written below.
        var duration = firstSeen.HasValue && lastSeen.HasValue ? lastSeen.Value - firstSeen.Value : TimeSpan.Zero;
        var observedCount = BizTalkTopologyLabelHelper.GetLongProperty(topology.Properties, RuntimeEvidenceSampledEntryCountPropertyKey);
        // This bag is shared by every synthetic edge. The sampled entry count fills both the
        // instance count and the observed count, and Technology is overwritten per edge.
        var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [RuntimeFlowActionPropertyKey] = "Observed runtime activity",
            [RuntimeFlowSegmentPropertyKey] = "Synthetic",
            [RuntimeFlowTechnologyPropertyKey] = string.Empty,
            [RuntimeFlowInstanceCountPropertyKey] = observedCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowObservedCountPropertyKey] = observedCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowSkipReasonPropertyKey] = topology.Properties?.GetValueOrDefault(RuntimeEvidenceSkipReasonPropertyKey) ?? string.Empty
        };

        if (firstSeen.HasValue)
        {
            properties[RuntimeFlowFirstSeenPropertyKey] = firstSeen.Value.ToString("O", CultureInfo.InvariantCulture);
        }

        if (lastSeen.HasValue)
        {
            properties[RuntimeFlowLastSeenPropertyKey] = lastSeen.Value.ToString("O", CultureInfo.InvariantCulture);
        }

        if (firstSeen.HasValue && lastSeen.HasValue)
        {
            // The cast truncates and negative spans clamp to zero. For example, 90.9 seconds gives
            // "90", and a last-seen date earlier than first-seen gives "0".
            properties[RuntimeFlowDurationSecondsPropertyKey] = Math.Max(0L, (long)duration.TotalSeconds).ToString(CultureInfo.InvariantCulture);
            properties[RuntimeFlowDurationSummaryPropertyKey] = BizTalkTopologyLabelHelper.FormatRuntimeDuration(duration);
        }

        // Each pair of neighbouring nodes becomes one edge. A path of receive port, orchestration
        // and send port gives two edges: port to orchestration, and orchestration to send port.
        for (var index = 0; index < logicalPath.Count - 1; index++)
        {
            edges.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = logicalPath[index].Id,
                TargetId = logicalPath[index + 1].Id,
                EdgeType = "runtime-flow",
                Label = edgeLabel,
                Technology = logicalPath[index + 1].Technology,
                Properties = new Dictionary<string, string>(properties, StringComparer.OrdinalIgnoreCase)
                {
                    [RuntimeFlowTechnologyPropertyKey] = logicalPath[index + 1].Technology ?? string.Empty
                }
            });
        }

        return edges;
    }

    /// <summary>
    /// Turns one accumulated bucket into an edge. Counts are written in invariant culture, and skip
    /// reasons are sorted ignoring case and joined with "; ", so the same set always yields the
    /// same text.
    /// </summary>
    private static BizTalkTopologyEdgeDto BuildRuntimeFlowEdge(DynamicRuntimeEdgeAccumulator bucket)
    {
        var properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [RuntimeFlowActionPropertyKey] = bucket.Action,
            [RuntimeFlowSegmentPropertyKey] = bucket.Segment,
            [RuntimeFlowTechnologyPropertyKey] = bucket.Technology ?? string.Empty,
            [RuntimeFlowInstanceCountPropertyKey] = bucket.InstanceCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowCompletedCountPropertyKey] = bucket.CompletedCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowFailedCountPropertyKey] = bucket.FailedCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowObservedCountPropertyKey] = bucket.ObservedCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowMessageTypePropertyKey] = bucket.MessageTypeKey,
            [RuntimeFlowMessageTypeDisplayPropertyKey] = bucket.MessageTypeDisplay ?? string.Empty,
            [RuntimeFlowMessageTypeCountPropertyKey] = bucket.MessageTypeCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowSkipReasonPropertyKey] = bucket.SkipReasons.Count == 0
                ? string.Empty
                : string.Join("; ", bucket.SkipReasons.OrderBy(reason => reason, StringComparer.OrdinalIgnoreCase))
        };

        if (bucket.FirstSeen.HasValue)
        {
            properties[RuntimeFlowFirstSeenPropertyKey] = bucket.FirstSeen.Value.ToString("O", CultureInfo.InvariantCulture);
        }

        if (bucket.LastSeen.HasValue)
        {
            properties[RuntimeFlowLastSeenPropertyKey] = bucket.LastSeen.Value.ToString("O", CultureInfo.InvariantCulture);
        }

        if (bucket.FirstSeen.HasValue && bucket.LastSeen.HasValue)
        {
            // The same truncating, zero-clamped duration rule as for synthetic edges applies here.
            var duration = bucket.LastSeen.Value - bucket.FirstSeen.Value;
            properties[RuntimeFlowDurationSecondsPropertyKey] = Math.Max(0L, (long)duration.TotalSeconds).ToString(CultureInfo.InvariantCulture);
            properties[RuntimeFlowDurationSummaryPropertyKey] = BizTalkTopologyLabelHelper.FormatRuntimeDuration(duration);
        }

        // Only non-empty and non-zero parts join the label, separated by " | ". For example,
        // action "Receive", technology "FILE", 3 instances and 1 failure give "Receive | transport
        // FILE | 3 instance(s) | 1 failed/terminated".
        var labelSegments = new List<string> { bucket.Action };
        if (!string.IsNullOrWhiteSpace(bucket.Technology))
        {
            labelSegments.Add($"transport {bucket.Technology}");
        }

        if (bucket.InstanceCount > 0)
        {
            labelSegments.Add($"{bucket.InstanceCount} instance(s)");
        }

        if (bucket.CompletedCount > 0)
        {
            labelSegments.Add($"{bucket.CompletedCount} completed");
        }

        if (bucket.FailedCount > 0)
        {
            labelSegments.Add($"{bucket.FailedCount} failed/terminated");
        }

        if (!string.IsNullOrWhiteSpace(bucket.MessageTypeDisplay))
        {
            labelSegments.Add($"message type {BizTalkTopologyLabelHelper.FormatMessageType(bucket.MessageTypeDisplay, bucket.MessageTypeCount)}");
        }

        if (bucket.ObservedCount > 0)
        {
            labelSegments.Add($"{bucket.ObservedCount} logpoint(s)");
        }

        // The duration summary exists only when both first-seen and last-seen were set, so the
        // duration part is added only in that case.
        if (properties.TryGetValue(RuntimeFlowDurationSummaryPropertyKey, out var durationSummary) && !string.IsNullOrWhiteSpace(durationSummary))
        {
            labelSegments.Add($"duration {durationSummary}");
        }

        return new BizTalkTopologyEdgeDto
        {
            SourceId = bucket.SourceId,
            TargetId = bucket.TargetId,
            EdgeType = bucket.EdgeType,
            Label = string.Join(" | ", labelSegments),
            Technology = bucket.Technology,
            Properties = properties
        };
    }

    /// <summary>
    /// Ranks an edge by its position in the flow, from an external endpoint into a receive location
    /// (0) through to a send port out to an endpoint (5). Several pairs share a rank. Ids missing
    /// from nodeById give an empty type, and any unlisted pair gets 99.
    /// </summary>
    private static int GetDynamicEdgeOrder(
        BizTalkTopologyEdgeDto edge,
        IReadOnlyDictionary<string, BizTalkTopologyNodeDto> nodeById)
    {
        var sourceType = nodeById.TryGetValue(edge.SourceId, out var sourceNode) ? sourceNode.NodeType : string.Empty;
        var targetType = nodeById.TryGetValue(edge.TargetId, out var targetNode) ? targetNode.NodeType : string.Empty;

        return (sourceType, targetType) switch
        {
            ("ExternalEndpoint", "ReceiveLocation") => 0,
            ("ReceiveLocation", "ReceivePort") => 1,
            ("ReceiveLocation", "Orchestration") => 2,
            ("ReceiveLocation", "DtaService") => 2,
            ("ReceivePort", "Orchestration") => 2,
            ("ReceivePort", "DtaService") => 2,
            ("ReceiveLocation", "SendPortGroup") => 3,
            ("ReceiveLocation", "SendPort") => 3,
            ("ReceivePort", "SendPortGroup") => 3,
            ("ReceivePort", "SendPort") => 3,
            ("Orchestration", "SendPortGroup") => 3,
            ("Orchestration", "SendPort") => 3,
            ("SendPortGroup", "SendPort") => 4,
            ("SendPort", "ExternalEndpoint") => 5,
            _ => 99
        };
    }

    /// <summary>
    /// Picks a display value in order of priority: the edge's display property, then its raw
    /// message type property, then the text after "message type " in its label, then the target
    /// node's ObservedDefaultMessageType, then the source node's. The key is normalised from
    /// whichever value wins.
    /// </summary>
    private static (string Key, string Display, long Count) ResolveRuntimeMessageType(
        BizTalkTopologyEdgeDto edge,
        BizTalkTopologyNodeDto sourceNode,
        BizTalkTopologyNodeDto targetNode)
    {
        var displayCandidate = BizTalkTopologyLabelHelper.FirstNonBlank(
            edge.Properties?.GetValueOrDefault(RuntimeFlowMessageTypeDisplayPropertyKey),
            edge.Properties?.GetValueOrDefault(RuntimeFlowMessageTypePropertyKey));
        var edgeLabelDisplay = BizTalkTopologyLabelHelper.TryExtractLabelValue(edge.Label, "message type ");
        var observedDefault = BizTalkTopologyLabelHelper.FirstNonBlank(
            targetNode.Properties?.GetValueOrDefault("ObservedDefaultMessageType"),
            sourceNode.Properties?.GetValueOrDefault("ObservedDefaultMessageType"));

        var display = BizTalkTopologyLabelHelper.FirstNonBlank(displayCandidate, edgeLabelDisplay, observedDefault);
        var key = BizTalkTopologyLabelHelper.NormalizeMessageTypeKey(display);
        var count = BizTalkTopologyLabelHelper.GetLongProperty(
            edge.Properties,
            RuntimeFlowMessageTypeCountPropertyKey);
        // When the count property gives 0 and the label held a message type, the count is read
        // from the trailing number in that label text instead.
        if (count == 0 && !string.IsNullOrWhiteSpace(edgeLabelDisplay))
        {
            count = BizTalkTopologyLabelHelper.TryExtractTrailingCount(edgeLabelDisplay);
        }

        return (key, display, count);
    }
}
