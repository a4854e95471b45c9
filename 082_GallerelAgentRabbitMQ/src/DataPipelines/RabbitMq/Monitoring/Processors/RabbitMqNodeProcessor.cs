/*
 * Turns RabbitMQ monitoring payloads into one resource per cluster node, marked Unavailable when
 * the node is missing from the broker's active node list. ProcessAsync applies the same checks in
 * order as the memory processor. It handles a null payload, the initial-complete signal,
 * deletions, the settings and configuration lookup, and the collected-data check, then builds
 * resources only for clusters with more than one node. A dictionary keyed by configuration id
 * records each configuration's resources, so replacements and deletions in the shared Resources
 * collection affect only that configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;
using Gallerel.Agent.RabbitMQ.Services;
using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Processors;

/// <summary>
/// Processes node cluster monitoring events from RabbitMQ and updates node resources.
/// </summary>
public sealed class RabbitMqNodeProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    private readonly ILogger<RabbitMqNodeProcessor> _logger;

    public RabbitMqNodeProcessor(
        CategoryTypeService categoryTypes,
        IOptionsMonitor<AgentSettingsModel> settings,
        ILogger<RabbitMqNodeProcessor> logger)
    {
        _categoryTypes = categoryTypes ?? throw new ArgumentNullException(nameof(categoryTypes));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// True when initial scan has been completed.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; } = false;

    /// <summary>
    /// Collection of node resources.
    /// </summary>
    public ResourceCollection Resources { get; } = new();

    /// <summary>
    /// Track node resources by configuration for cleanup.
    /// </summary>
    private readonly Dictionary<Guid, List<Resource>> _resourcesByConfiguration = [];

    /// <summary>
    /// Deletion entries are filtered on this same value, so only node deletions are applied.
    /// </summary>
    public SourceType HandledType => SourceType.RabbitMqNode;

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        RabbitMqMonitoringUnionType? payload = message.MonitoringRabbitMqType;
        if (payload is null)
        {
            return Task.CompletedTask;
        }

        // Check for initial scan complete signal
        if (payload.InitialCollectionComplete)
        {
            // Only the flag changes. No resources are built from this message.
            InitialProsessingComplete = true;
            return Task.CompletedTask;
        }

        _logger.LogDebug("Processing RabbitMQ node snapshot for broker '{BrokerName}'", payload.BrokerName);

        // Handle deleted resources
        if (payload.DeletedResources is not null && payload.DeletedResources.Count > 0)
        {
            // Deletions are handled on their own, and any snapshot in the same payload is not
            // evaluated.
            ProcessDeletedResources(payload.ConfigurationId, payload.DeletedResources);
            return Task.CompletedTask;
        }

        AgentSettingsModel currentSettings = _settings.CurrentValue;
        Gallerel.Agent.RabbitMQ.Settings.Monitoring? rabbitMqSettings = currentSettings.Monitoring;
        if (rabbitMqSettings is null)
        {
            _logger.LogWarning("RabbitMQ monitoring settings not available; skipping node payload for {Broker}.", payload.BrokerName);
            return Task.CompletedTask;
        }

        // The configuration is taken from the settings as they are now. Only the first broker with
        // a matching id is used.
        RabbitMqBrokerSettings? configuration = rabbitMqSettings.Brokers.FirstOrDefault(b => b.ConfigurationId == payload.ConfigurationId);
        if (configuration is null)
        {
            _logger.LogWarning("Received RabbitMQ node snapshot for unknown configuration {ConfigurationId} ({Broker}).", payload.ConfigurationId, payload.BrokerName);
            return Task.CompletedTask;
        }

        RabbitMqCollectedData? collected = payload.CollectedData;
        // Broker is required because the cluster node count below is read from it. Returning here
        // leaves earlier resources in place.
        if (collected is null || collected.Error is not null || collected.Broker is null)
        {
            return Task.CompletedTask;
        }

        // Skip node resources for single-node clusters
        int clusterNodeCount = collected.Broker.ClusterNodes?.Count ?? 0;
        // A missing or single-entry ClusterNodes list returns early. Node resources stored earlier
        // for this configuration are not replaced or removed.
        if (clusterNodeCount <= 1)
        {
            _logger.LogDebug(
                "Skipping node resources for '{BrokerName}' - single node cluster (count: {Count})",
                payload.BrokerName,
                clusterNodeCount);
            return Task.CompletedTask;
        }

        // Build node resources for this configuration
        List<Resource> nodeResources = BuildNodeResources(collected, configuration);

        _logger.LogDebug("Built {Count} node resources for broker '{BrokerName}'", nodeResources.Count, payload.BrokerName);

        // Replace only resources for this configuration
        if (!_resourcesByConfiguration.TryGetValue(payload.ConfigurationId, out List<Resource>? hadNodeResources))
        {
            // The first snapshot for a configuration has nothing earlier to replace.
            hadNodeResources = [];
        }

        // Only this configuration's earlier entries in the shared collection are swapped for the
        // new list.
        RabbitMqProcessorUtilities.ReplaceConfigurationResources(Resources, hadNodeResources, nodeResources);

        // The stored list is what later snapshots and deletions for this configuration work
        // against.
        _resourcesByConfiguration[payload.ConfigurationId] = nodeResources;

        _logger.LogDebug(
            "Updated node resources for '{BrokerName}': {Count} total nodes",
            payload.BrokerName,
            nodeResources.Count);

        return Task.CompletedTask;
    }

    private void ProcessDeletedResources(Guid configurationId, IReadOnlyList<RabbitMqDeletedResource> deletedResources)
    {
        // The list is filtered before the count is logged, so the logged number counts only node
        // deletions.
        List<RabbitMqDeletedResource> nodeDeletedResources = deletedResources
            .Where(d => d.SourceType == SourceType.RabbitMqNode)
            .ToList();

        _logger.LogDebug("Processing {Count} deleted node resources for configuration {ConfigurationId}",
            nodeDeletedResources.Count, configurationId);

        // Deletions for a configuration with no stored resources are ignored.
        if (!_resourcesByConfiguration.TryGetValue(configurationId, out List<Resource>? configurationResources))
        {
            return;
        }

        foreach (RabbitMqDeletedResource? deleted in nodeDeletedResources)
        {
            // Matching is by exact resource name within this configuration's tracked list.
            int removed = RabbitMqProcessorUtilities.RemoveConfigurationResources(
                Resources,
                configurationResources,
                r => r.Name == deleted.ResourceName);
            if (removed > 0)
            {
                _logger.LogInformation("Removed deleted node resource: {ResourceName}", deleted.ResourceName);
            }
        }
    }

    /// <summary>
    /// Builds resources from the reported Nodes, ordered by name, and checks each one against the
    /// broker's ActiveNodes list. ClusterNodes is used only for the count check earlier.
    /// </summary>
    private List<Resource> BuildNodeResources(
        RabbitMqCollectedData collected,
        RabbitMqBrokerSettings configuration)
    {
        List<Resource> results = [];
        string brokerName = configuration.Name;
        string description = configuration.Description ?? string.Empty;

        // Get list of active nodes from broker snapshot
        IReadOnlyList<string> activeClusterNodes = collected.Broker?.ActiveNodes ?? Array.Empty<string>();

        foreach (RabbitMqNodeSnapshot node in collected.Nodes.OrderBy(n => n.Name))
        {
            Resource resource = RabbitMqProcessorUtilities.CreateBaseResource(
                name: node.Name,
                categoryTypeId: _categoryTypes.RabbitMqNode.CategoryId,
                brokerName: brokerName,
                description);

            // The status is set before the description and error code so the error code can be
            // derived from it.
            resource.StatusCode = DetermineNodeStatus(node, activeClusterNodes, out string logText);
            resource.LogText = logText;
            resource.Description = RabbitMqProcessorUtilities.BuildNodeDescription(node);
            // Unavailable gets error code 1, and Safe gets 0.
            resource.ErrorCode = resource.StatusCode != ResourceStatusCodeDto.Safe ? 1 : 0;

            // Uniqueness is checked only against the nodes already added in this call.
            RabbitMqProcessorUtilities.EnsureUniqueName(results, resource);

            results.Add(resource);
        }

        return results;
    }

    /// <summary>
    /// Names are compared ignoring case. For example, with active nodes ["rabbit@a"], a node named
    /// "RABBIT@A" is Safe and "rabbit@b" is Unavailable. A null or empty active list makes every
    /// node Unavailable.
    /// </summary>
    private static ResourceStatusCodeDto DetermineNodeStatus(
        RabbitMqNodeSnapshot node,
        IReadOnlyList<string> activeClusterNodes,
        out string logText)
    {
        logText = string.Empty;

        // Node is unavailable if not in the active cluster nodes list
        if (activeClusterNodes is null || !activeClusterNodes.Any(n => string.Equals(n, node.Name, StringComparison.OrdinalIgnoreCase)))
        {
            logText = "Node in cluster is unavailable";
            return ResourceStatusCodeDto.Unavailable;
        }

        return ResourceStatusCodeDto.Safe;
    }
}
