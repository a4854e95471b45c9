/*
 * Turns BizTalk topology nodes into the names, keys and lookup ids used when writing C4 data, and
 * fills in runtime flow edges when a topology has none. Service names are built from the node's
 * properties, an optionally matched Resource and a Group name looked up per MonitorAgent and
 * cached on the instance. Message type and component type ids come from managers or repositories
 * that may be absent, in which case lookups return null. Component type ids are cached in instance
 * fields after the first successful lookup. Synthetic edges chain two or three representative
 * nodes and carry the runtime-evidence window and counts held in the topology's properties.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;

using Gallerel.WebApiCore.ApiControllers.Dtos;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkArticleBindingSupport, IBizTalkC4PersistenceService
{
    /// <summary>
    /// Returns true when a Service row with the given id already exists in the API database.
    /// Used to avoid creating synthetic Node Crafts that would clash with already-deployed Crafts.
    /// </summary>
    /// <param name="serviceId">The Service id to look up.</param>
    /// <returns>True when a Service with the given id exists; false otherwise.</returns>
    private bool ServiceRowExists(int serviceId)
    {
        if (_serviceManager == null)
        {
            // No backing store - assume the Service does not exist so the caller may proceed.
            return false;
        }

        // A failed lookup is reported as existing, so callers treat the id as taken rather than
        // free.
        try
        {
            // Only an item whose ServiceId equals the requested id counts, even if the manager
            // returns other rows.
            var service = _serviceManager.GetLightByServiceIds([serviceId], true).FirstOrDefault(item => item.ServiceId == serviceId);
            return service != null;
        }
        catch (Exception ex)
        {
            // Defensive: a database outage here should not silently mark every id as free.
            _logger.LogDebug(ex, "Could not verify that Service {ServiceId} exists; assuming it does.", serviceId);
            return true;
        }
    }

    /// <summary>
    /// Builds a stable, join-safe key for a single BizTalk topology node so that the portal can match
    /// topology nodes back to C4 Nodes using the Service ID convention (App/Source/Category/Resource).
    /// </summary>
    /// <param name="topologyNode">Topology node to normalize.</param>
    /// <returns>Stable key with the format {Application}|{NodeType}|{Id}.</returns>
    internal static string BuildTopologyNodeBindingKey(BizTalkTopologyNodeDto topologyNode)
    {
        // Null Properties, a missing key or a null value all give an empty application segment, so
        // the key still has three parts, e.g. "|SendPort|42".
        string applicationName = topologyNode.Properties?.GetValueOrDefault("ApplicationName")?.Trim() ?? string.Empty;

        // Invariant culture keeps the interpolated id and node type formatted the same on every
        // server; e.g. ApplicationName " Sales ", NodeType "SendPort", Id "42" gives
        // "Sales|SendPort|42".
        return string.Create(CultureInfo.InvariantCulture, $"{applicationName}|{topologyNode.NodeType}|{topologyNode.Id}");
    }

    /// <summary>
    /// Builds a BizTalk Service name in the canonical
    /// {EnvironmentDisplayName}/{ApplicationName}/{Category}/{Resource} format.
    /// </summary>
    /// <param name="topologyNode">Topology node.</param>
    /// <param name="matchedResource">Matched Resource, when known.</param>
    /// <returns>Canonical service name.</returns>
    private string BuildBizTalkServiceName(BizTalkTopologyNodeDto topologyNode, Resource? matchedResource)
    {
        // An agent id read from the node itself wins over the one on the matched Resource; the
        // Group lookup is made only when one of them is present.
        var monitorAgentId = TryGetMonitoringAgentId(topologyNode) ?? matchedResource?.MonitorAgent?.MonitorAgentId;

        // Prefer topology EnvironmentDisplayName override (e.g. a component hint), fall back to config store lookup.
        var environmentName = topologyNode.Properties?.GetValueOrDefault(EnvironmentDisplayNamePropertyKey)
            ?? (monitorAgentId.HasValue ? TryGetGroupNameForMonitorAgent(monitorAgentId.Value) : null);
        // Values from the matched Resource take precedence over topology properties for
        // application, category and resource name.
        var applicationName = matchedResource?.Application?.Name ?? topologyNode.Properties?.GetValueOrDefault("ApplicationName");
        var expectedCategoryName = matchedResource?.Category?.Name ?? ResolveExpectedCategoryName(topologyNode.NodeType);
        var resourceName = matchedResource?.Name ?? topologyNode.Label ?? string.Empty;

        // For BizTalk node generation, DB group/environment data can be temporarily unavailable.
        // Fall back to deterministic in-memory topology names so users can still generate downloadable BizTalk nodes.
        if (string.IsNullOrWhiteSpace(environmentName))
        {
            // Example with no environment, no agent and no matched Resource: ApplicationName
            // "Sales", NodeType "ReceiveLocation", Label "Orders/In" gives "Sales/Sales/Receive
            // Location/Orders-In".
            environmentName = applicationName ?? topologyNode.Label ?? GenerationSourceBizTalk;
        }

        // Every segment is normalized last, so the result always has exactly four non-empty parts
        // separated by '/'.
        var sourceName = NormalizeServiceNameSegment(environmentName, GenerationSourceBizTalk);
        var normalizedApplicationName = NormalizeServiceNameSegment(applicationName, "UnknownApplication");
        var normalizedCategoryName = NormalizeServiceNameSegment(expectedCategoryName, "UnknownCategory");
        var normalizedResourceName = NormalizeServiceNameSegment(resourceName, "UnknownResource");

        return string.Join(
            '/',
            sourceName,
            normalizedApplicationName,
            normalizedCategoryName,
            normalizedResourceName);
    }

    /// <summary>
    /// Resolves the Gallerel Group (environment) name for a MonitorAgent id using the live configuration store.
    /// Result is cached per instance to avoid redundant DB calls for the same MonitorAgent id.
    /// </summary>
    /// <param name="monitorAgentId">MonitorAgent identifier.</param>
    /// <returns>Group name or null when not found.</returns>
    private string? TryGetGroupNameForMonitorAgent(int monitorAgentId)
    {
        // Ids of zero or below are never looked up or cached.
        if (_resourceManager == null || monitorAgentId <= 0)
        {
            return null;
        }

        // A cached null is also returned here, so an agent with no Group is queried only once per
        // instance.
        if (_groupNameByMonitorAgentId.TryGetValue(monitorAgentId, out var cachedGroupName))
        {
            return cachedGroupName;
        }

        // The single MonitorAgent id is passed as a one-item list to the resource query.
        var monitorAgentIds = new List<int> { monitorAgentId };
        var resources = _resourceManager.GetAll(
            false,
            500,
            1,
            string.Empty,
            null,
            monitorAgentIds,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            "",
            true,
            null);

        // Of the returned resources, only the first whose Category name is "Group" (case ignored)
        // is used.
        var group = resources?.FirstOrDefault(resource =>
            string.Equals(resource.Category?.Name, "Group", StringComparison.OrdinalIgnoreCase));

        // The Group's Application name is preferred; the Group resource's own name is used only
        // when that is empty or whitespace.
        var groupName = group?.Application?.Name;
        if (string.IsNullOrWhiteSpace(groupName))
        {
            groupName = group?.Name;
        }

        // Stores the result even when it is null, so a miss is remembered as well as a hit.
        _groupNameByMonitorAgentId[monitorAgentId] = groupName;

        return groupName;
    }

    /// <summary>
    /// Maps topology node types to canonical Gallerel C4 category names used in BizTalk Service naming.
    /// </summary>
    /// <param name="nodeType">Topology node type.</param>
    /// <returns>Expected C4 category name.</returns>
    private static string ResolveExpectedCategoryName(string nodeType)
    {
        // Matching is exact and case-sensitive; any other node type gives an empty string, which
        // NormalizeServiceNameSegment turns into "UnknownCategory".
        return nodeType switch
        {
            "ReceiveLocation" => "Receive Location",
            "SendPort" => "Send Port",
            "SendPortGroup" => "Send Port Group",
            "Orchestration" => "Orchestration",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Normalizes a service-name segment so the segment can be safely used in a Service string
    /// of the format Source/Application/Category/Resource.
    /// </summary>
    /// <param name="value">Raw value.</param>
    /// <param name="fallback">Fallback when value is empty.</param>
    /// <returns>Normalized segment.</returns>
    private static string NormalizeServiceNameSegment(string? value, string fallback)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return fallback;
        }

        // Slashes become dashes so a value cannot add extra levels to the
        // Source/Application/Category/Resource path, e.g. " A/B " becomes "A-B"; inner spaces are
        // kept.
        return value.Trim().Replace('/', '-');
    }

    /// <summary>
    /// Resource node types require a BizTalk Service string.
    /// </summary>
    /// <param name="nodeType">Topology node type.</param>
    /// <returns>True when service string should be evaluated for this node.</returns>
    private static bool ShouldCreateBizTalkServiceForNodeType(string nodeType)
    {
        // Unlike ResolveExpectedCategoryName, these comparisons ignore case.
        return string.Equals(nodeType, "Orchestration", StringComparison.OrdinalIgnoreCase)
            || string.Equals(nodeType, "ReceiveLocation", StringComparison.OrdinalIgnoreCase)
            || string.Equals(nodeType, "SendPort", StringComparison.OrdinalIgnoreCase)
            || string.Equals(nodeType, "SendPortGroup", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Resolves the message type id from BizTalk topology node properties and optionally creates missing message types.
    /// </summary>
    /// <param name="topologyNode">Topology node.</param>
    /// <param name="generateGallerelRepositoryArtifacts">True to create missing repository artifacts.</param>
    /// <returns>Message type id or null.</returns>
    private int? ResolveOrCreateMessageTypeId(BizTalkTopologyNodeDto topologyNode, bool generateGallerelRepositoryArtifacts)
    {
        if (_messageTypeManager == null)
        {
            return null;
        }

        var messageTypeName = topologyNode.Properties?.GetValueOrDefault("MessageType");
        if (string.IsNullOrWhiteSpace(messageTypeName))
        {
            return null;
        }

        // An existing message type is returned whatever the generation flag is; creation is only
        // reached when the name is not found.
        var existing = _messageTypeManager.GetByName(messageTypeName);
        if (existing?.MessageTypeId != null)
        {
            return existing.MessageTypeId;
        }

        if (!generateGallerelRepositoryArtifacts)
        {
            return null;
        }

        // The generation correlation id is passed along with the name so created message types are
        // tied to the current generation run.
        var created = _messageTypeManager.CreateIfNotExists(messageTypeName, _generationCorrelationId);
        return created?.MessageTypeId;
    }

    /// <summary>
    /// Maps an adapter technology name to a C4 component type id, checking the integration platform
    /// first, then file-style adapters, then database adapters; anything else gives null.
    /// </summary>
    private async Task<int?> ResolveComponentTypeIdAsync(string? technology)
    {
        if (string.IsNullOrWhiteSpace(technology) || _componentTypeRepository == null)
        {
            return null;
        }

        if (technology.Equals("Systems Integration Platform", StringComparison.OrdinalIgnoreCase))
        {
            // The ??= assignment caches only a found id; a null result leaves the field null, so
            // the search runs again on the next call.
            _systemsIntegrationPlatformComponentTypeId ??= await ResolveComponentTypeIdByNameAsync("Systems Integration Platform");
            return _systemsIntegrationPlatformComponentTypeId;
        }

        if (IsFileStorageAdapterTechnology(technology))
        {
            // Trimming and upper-casing makes " sftp " match "SFTP" for the protocol-specific
            // lookups below.
            var normalizedTechnology = technology.Trim().ToUpperInvariant();

            if (normalizedTechnology.Equals("FTP", StringComparison.Ordinal))
            {
                _ftpComponentTypeId ??= await ResolveComponentTypeIdByNameAsync("FTP");
                if (_ftpComponentTypeId.HasValue)
                {
                    return _ftpComponentTypeId;
                }
            }

            if (normalizedTechnology.Equals("SFTP", StringComparison.Ordinal))
            {
                _sftpComponentTypeId ??= await ResolveComponentTypeIdByNameAsync("SFTP");
                if (_sftpComponentTypeId.HasValue)
                {
                    return _sftpComponentTypeId;
                }
            }

            if (normalizedTechnology.Equals("FTPS", StringComparison.Ordinal))
            {
                _ftpsComponentTypeId ??= await ResolveComponentTypeIdByNameAsync("FTPS");
                if (_ftpsComponentTypeId.HasValue)
                {
                    return _ftpsComponentTypeId;
                }
            }

            // Reached for FILE and FILEDROP, and for FTP, SFTP or FTPS when no component type with
            // that exact name exists, so those fall back to "File Storage".
            _fileStorageComponentTypeId ??= await ResolveComponentTypeIdByNameAsync("File Storage");
            return _fileStorageComponentTypeId;
        }

        // File storage is tested first, so a technology matching both checks resolves as file
        // storage.
        if (IsDatabaseAdapterTechnology(technology))
        {
            _databaseComponentTypeId ??= await ResolveComponentTypeIdByNameAsync("Database");
            return _databaseComponentTypeId;
        }

        return null;
    }

    private async Task<int?> ResolveComponentTypeIdByNameAsync(string componentTypeName)
    {
        if (_componentTypeRepository == null)
        {
            return null;
        }

        // The search result may hold several types; only one whose name equals the requested name,
        // ignoring case, is taken, otherwise null.
        var componentTypes = await _componentTypeRepository.SearchAsync(componentTypeName);
        return componentTypes?
            .FirstOrDefault(componentType => string.Equals(
                componentType.Name,
                componentTypeName,
                StringComparison.OrdinalIgnoreCase))?
            .C4ComponentTypeId;
    }

    private static bool IsFileStorageAdapterTechnology(string? technology)
    {
        if (string.IsNullOrWhiteSpace(technology))
        {
            return false;
        }

        // Whole-value, case-insensitive comparisons without trimming, so values with surrounding
        // spaces do not match here.
        return technology.Equals("FILE", StringComparison.OrdinalIgnoreCase)
            || technology.Equals("FTP", StringComparison.OrdinalIgnoreCase)
            || technology.Equals("SFTP", StringComparison.OrdinalIgnoreCase)
            || technology.Equals("FTPS", StringComparison.OrdinalIgnoreCase)
            || technology.Equals("FILEDROP", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsDatabaseAdapterTechnology(string? technology)
    {
        if (string.IsNullOrWhiteSpace(technology))
        {
            return false;
        }

        var normalizedTechnology = technology.Trim().ToUpperInvariant();
        // Substring matching, so any value containing "SQL" (e.g. "WCF-SQL" or "POSTGRESQL")
        // counts as a database; "DATABASE" alone needs an exact match after trimming.
        return normalizedTechnology.Contains("MSSQL", StringComparison.Ordinal)
            || normalizedTechnology.Contains("SQL", StringComparison.Ordinal)
            || normalizedTechnology.Contains("ORACLE", StringComparison.Ordinal)
            || normalizedTechnology.Contains("DB2", StringComparison.Ordinal)
            || normalizedTechnology.Contains("POSTGRES", StringComparison.Ordinal)
            || normalizedTechnology.Contains("MYSQL", StringComparison.Ordinal)
            || normalizedTechnology.Contains("ODBC", StringComparison.Ordinal)
            || normalizedTechnology.Contains("OLEDB", StringComparison.Ordinal)
            || normalizedTechnology.Equals("DATABASE", StringComparison.Ordinal);
    }

    /// <summary>
    /// Checks whether the topology contains runtime evidence available for synthetic flow edge generation.
    /// </summary>
    /// <param name="topology">BizTalk topology graph.</param>
    /// <returns>True when runtime evidence is available.</returns>
    private static bool HasRuntimeEvidence(BizTalkTopologyGraphDto topology)
    {
        // An edge already typed "runtime-flow" counts as evidence on its own, without reading the
        // topology flag.
        if (topology.Edges.Any(edge => string.Equals(edge.EdgeType, "runtime-flow", StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        // A null property set is replaced with an empty one so the flag check simply reports
        // false.
        return IsTrue(topology.Properties ?? [], RuntimeEvidenceAvailablePropertyKey);
    }

    /// <summary>
    /// Builds deterministic synthetic runtime flow edges from a C4 node context when runtime evidence is missing.
    /// </summary>
    /// <param name="topology">Filtered BizTalk topology.</param>
    /// <returns>Synthetic edge list.</returns>
    private static List<BizTalkTopologyEdgeDto> BuildSyntheticRuntimeEdges(BizTalkTopologyGraphDto topology)
    {
        var orderedNodes = new List<BizTalkTopologyNodeDto>();

        // Picks at most one node per role: the first ReceivePort, the first Orchestration, then
        // the first SendPortGroup or SendPort, in the order GetOrderedNodes gives.
        var receiveNode = GetOrderedNodes(topology, "ReceivePort").FirstOrDefault();
        var orchestrationNode = GetOrderedNodes(topology, "Orchestration").FirstOrDefault();
        var transformNode = GetOrderedNodes(topology, "SendPortGroup", "SendPort").FirstOrDefault();

        if (receiveNode != null)
        {
            orderedNodes.Add(receiveNode);
        }

        // The Contains checks keep one node from appearing twice in the chain, which would produce
        // a self-loop edge.
        if (orchestrationNode != null && !orderedNodes.Contains(orchestrationNode))
        {
            orderedNodes.Add(orchestrationNode);
        }

        if (transformNode != null && !orderedNodes.Contains(transformNode))
        {
            orderedNodes.Add(transformNode);
        }

        if (orderedNodes.Count < 2)
        {
            // With fewer than two role nodes, the chain is rebuilt from the first two nodes by
            // label then id (case ignored), leaving out referenced applications and external
            // systems.
            orderedNodes = topology.Nodes
                .Where(node => node.NodeType is not
                    "ReferencedApplication" and not "ExternalSystem")
                .OrderBy(node => node.Label, StringComparer.OrdinalIgnoreCase)
                .ThenBy(node => node.Id, StringComparer.OrdinalIgnoreCase)
                .Take(2)
                .ToList();
        }

        if (orderedNodes.Count < 2)
        {
            // A single node or an empty topology yields no edges.
            return [];
        }

        var statusSummary = topology.Properties?.GetValueOrDefault(RuntimeEvidenceStatusPropertyKey) ?? "Available";
        var windowFromUtc = topology.Properties?.GetValueOrDefault(RuntimeEvidenceFromDatePropertyKey);
        var windowToUtc = topology.Properties?.GetValueOrDefault(RuntimeEvidenceToDatePropertyKey);
        var skipReason = topology.Properties?.GetValueOrDefault(RuntimeEvidenceSkipReasonPropertyKey);
        if (string.IsNullOrWhiteSpace(skipReason))
        {
            // Used as the edge label when no skip reason is set; missing dates show as empty text,
            // e.g. "Observed runtime activity (Available:  to )".
            skipReason = $"Observed runtime activity ({statusSummary}: {windowFromUtc} to {windowToUtc})";
        }

        var edges = new List<BizTalkTopologyEdgeDto>();

        var firstSeenUtc = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(topology.Properties, RuntimeEvidenceFromDatePropertyKey);
        var lastSeenUtc = BizTalkTopologyLabelHelper.TryParseDateTimeOffset(topology.Properties, RuntimeEvidenceToDatePropertyKey);
        // Duration is only measured when both ends parse; e.g. 10:00:00 to 10:05:30 gives 5
        // minutes 30 seconds.
        var duration = firstSeenUtc.HasValue && lastSeenUtc.HasValue
            ? lastSeenUtc.Value - firstSeenUtc.Value
            : TimeSpan.Zero;
        // The sampled entry count is written as both the instance count and the observed count.
        var observedCount = BizTalkTopologyLabelHelper.GetLongProperty(topology.Properties, RuntimeEvidenceSampledEntryCountPropertyKey);
        // Keys compare case-insensitively, and the skip-reason entry holds only the raw topology
        // value, not the composed label text.
        var runtimeFlowMetadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            [RuntimeFlowActionPropertyKey] = "Observed runtime activity",
            [RuntimeFlowSegmentPropertyKey] = "Synthetic",
            [RuntimeFlowTechnologyPropertyKey] = string.Empty,
            [RuntimeFlowInstanceCountPropertyKey] = observedCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowObservedCountPropertyKey] = observedCount.ToString(CultureInfo.InvariantCulture),
            [RuntimeFlowSkipReasonPropertyKey] = topology.Properties?.GetValueOrDefault(RuntimeEvidenceSkipReasonPropertyKey) ?? string.Empty
        };

        if (firstSeenUtc.HasValue)
        {
            runtimeFlowMetadata[RuntimeFlowFirstSeenPropertyKey] = firstSeenUtc.Value.ToString("O", CultureInfo.InvariantCulture);
        }

        if (lastSeenUtc.HasValue)
        {
            runtimeFlowMetadata[RuntimeFlowLastSeenPropertyKey] = lastSeenUtc.Value.ToString("O", CultureInfo.InvariantCulture);
        }

        if (firstSeenUtc.HasValue && lastSeenUtc.HasValue)
        {
            // Negative spans (to before from) are clamped to 0 seconds; e.g. 5 minutes 30 seconds
            // becomes "330".
            runtimeFlowMetadata[RuntimeFlowDurationSecondsPropertyKey] = Math.Max(0, (long)duration.TotalSeconds).ToString(CultureInfo.InvariantCulture);
            runtimeFlowMetadata[RuntimeFlowDurationSummaryPropertyKey] = BizTalkTopologyLabelHelper.FormatRuntimeDuration(duration);
        }

        // Links consecutive nodes, so three ordered nodes R, O, S give two edges R→O and O→S.
        for (var index = 0; index < orderedNodes.Count - 1; index++)
        {
            // Each edge gets its own copy of the metadata, with the technology entry overwritten
            // by the target node's technology, so edges never share one dictionary.
            edges.Add(new BizTalkTopologyEdgeDto
            {
                SourceId = orderedNodes[index].Id,
                TargetId = orderedNodes[index + 1].Id,
                EdgeType = "runtime-flow",
                Label = skipReason,
                Technology = orderedNodes[index + 1].Technology,
                Properties = new Dictionary<string, string>(runtimeFlowMetadata, StringComparer.OrdinalIgnoreCase)
                {
                    [RuntimeFlowTechnologyPropertyKey] = orderedNodes[index + 1].Technology ?? string.Empty
                }
            });
        }

        return edges;
    }
}
