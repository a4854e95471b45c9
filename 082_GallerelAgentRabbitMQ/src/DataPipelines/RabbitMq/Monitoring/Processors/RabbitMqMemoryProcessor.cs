/*
 * Turns RabbitMQ monitoring payloads into per-node memory resources held in the shared Resources
 * collection. ProcessAsync checks each message in order. A null payload is ignored, an
 * initial-collection-complete signal only sets the flag, and a payload carrying deletions only
 * removes matching resources. Otherwise it looks up the broker configuration in the current
 * settings and builds one resource per reported node plus one per missing-node snapshot. It then
 * swaps that set in for the configuration's previous set. The per-configuration dictionary
 * remembers what each configuration added, so replacements and deletions leave other
 * configurations' entries in Resources alone.
 */
using System;
using System.Collections.Concurrent;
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
/// Processes memory monitoring events from RabbitMQ and updates memory resources.
/// </summary>
public sealed class RabbitMqMemoryProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    private readonly ILogger<RabbitMqMemoryProcessor> _logger;

    public RabbitMqMemoryProcessor(
        CategoryTypeService categoryTypes,
        IOptionsMonitor<AgentSettingsModel> settings,
        ILogger<RabbitMqMemoryProcessor> logger)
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
    /// Collection of memory resources.
    /// </summary>
    public ResourceCollection Resources { get; } = new();

    /// <summary>
    /// Track memory resources by configuration for cleanup.
    /// </summary>
    private readonly Dictionary<Guid, List<Resource>> _resourcesByConfiguration = [];

    /// <summary>
    /// Deleted-resource entries are filtered on this same source type, so only memory deletions are
    /// applied here.
    /// </summary>
    public SourceType HandledType => SourceType.RabbitMqMemory;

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
            // The flag is set and nothing else happens for this message. No code in this class
            // sets it back to false.
            InitialProsessingComplete = true;
            return Task.CompletedTask;
        }

        _logger.LogDebug("Processing RabbitMQ memory snapshot for broker '{BrokerName}'", payload.BrokerName);

        // Handle deleted resources
        if (payload.DeletedResources is not null && payload.DeletedResources.Count > 0)
        {
            // Deletions are handled on their own. Any snapshot data in the same payload is not
            // evaluated.
            ProcessDeletedResources(payload.ConfigurationId, payload.DeletedResources);
            return Task.CompletedTask;
        }

        // CurrentValue is read on every message, so a settings change applies from the next
        // payload onward.
        AgentSettingsModel currentSettings = _settings.CurrentValue;
        Gallerel.Agent.RabbitMQ.Settings.Monitoring? rabbitMqSettings = currentSettings.Monitoring;
        if (rabbitMqSettings is null)
        {
            _logger.LogWarning("RabbitMQ monitoring settings not available; skipping memory payload for {Broker}.", payload.BrokerName);
            return Task.CompletedTask;
        }

        // Brokers are matched by ConfigurationId. If several share an id, only the first is used.
        RabbitMqBrokerSettings? configuration = rabbitMqSettings.Brokers.FirstOrDefault(b => b.ConfigurationId == payload.ConfigurationId);
        if (configuration is null)
        {
            _logger.LogWarning("Received RabbitMQ memory snapshot for unknown configuration {ConfigurationId} ({Broker}).", payload.ConfigurationId, payload.BrokerName);
            return Task.CompletedTask;
        }

        RabbitMqCollectedData? collected = payload.CollectedData;
        // On missing data or a collection error the method returns before replacing anything, so
        // the resources from the last good snapshot stay in place.
        if (collected is null || collected.Error is not null)
        {
            return Task.CompletedTask;
        }

        // Build memory resources for this configuration
        IReadOnlyList<string> brokerActiveNodes = collected.Broker?.ActiveNodes ?? Array.Empty<string>();
        // When the snapshot has no Broker, the active node list passed here is empty.
        HashSet<string> unavailableNodes = RabbitMqProcessorUtilities.DetermineUnavailableNodes(collected, brokerActiveNodes);
        List<Resource> memoryResources = BuildMemoryResources(collected, configuration, unavailableNodes);
        // The names already built are passed in so that missing-node resources get names distinct
        // from the reported nodes.
        List<Resource> missingResources = BuildMissingMemoryResources(collected, configuration, memoryResources.Select(r => r.Name).ToList());
        memoryResources.AddRange(missingResources);

        _logger.LogDebug("Built {Count} memory resources for broker '{BrokerName}'", memoryResources.Count, payload.BrokerName);

        // Replace only resources for this configuration
        if (!_resourcesByConfiguration.TryGetValue(payload.ConfigurationId, out List<Resource>? hadMemoryResources))
        {
            // The first snapshot for a configuration has no earlier resources to replace.
            hadMemoryResources = [];
        }

        // Resources holds every configuration's entries. Passing the previous list lets only this
        // configuration's old entries be swapped for the new ones.
        RabbitMqProcessorUtilities.ReplaceConfigurationResources(Resources, hadMemoryResources, memoryResources);

        // The new list is stored so the next snapshot or deletion for this configuration can find
        // exactly these resources.
        _resourcesByConfiguration[payload.ConfigurationId] = memoryResources;

        _logger.LogDebug(
            "Updated memory resources for '{BrokerName}': {Count} total memory resources",
            payload.BrokerName,
            memoryResources.Count);

        return Task.CompletedTask;
    }

    private void ProcessDeletedResources(Guid configurationId, IReadOnlyList<RabbitMqDeletedResource> deletedResources)
    {
        _logger.LogDebug("Processing {Count} deleted memory resources for configuration {ConfigurationId}",
            deletedResources.Count, configurationId);

        // Deletions for a configuration that has never stored resources are ignored.
        if (!_resourcesByConfiguration.TryGetValue(configurationId, out List<Resource>? configurationResources))
        {
            return;
        }

        // Entries are matched by exact resource name. Deletions of other source types in the same
        // list are skipped.
        foreach (RabbitMqDeletedResource? deleted in deletedResources.Where(d => d.SourceType == SourceType.RabbitMqMemory))
        {
            int removed = RabbitMqProcessorUtilities.RemoveConfigurationResources(
                Resources,
                configurationResources,
                r => r.Name == deleted.ResourceName);
            if (removed > 0)
            {
                _logger.LogInformation("Removed deleted memory resource: {ResourceName}", deleted.ResourceName);
            }
        }
    }

    /// <summary>
    /// Builds one resource per reported node, ordered by name. A node-specific free-memory
    /// threshold, matched by ordinal name, takes precedence over the broker's default FreeMemory
    /// threshold.
    /// </summary>
    private List<Resource> BuildMemoryResources(
        RabbitMqCollectedData collected,
        RabbitMqBrokerSettings configuration,
        HashSet<string> unavailableNodes)
    {
        List<Resource> results = [];

        string brokerName = configuration.Name;
        string description = configuration.Description ?? string.Empty;

        // Process all nodes (not just alarm-raising ones) - the logic will determine status
        foreach (RabbitMqNodeSnapshot node in collected.Nodes.OrderBy(n => n.Name))
        {
            // Find specific threshold for this node or use default
            QuotaLimit? threshold = configuration.SpecificFreeMemory.FirstOrDefault(spec =>
                string.Equals(spec.Name, node.Name, StringComparison.Ordinal)) ?? configuration.FreeMemory;

            Resource resource = RabbitMqProcessorUtilities.CreateBaseResource(
                name: node.Name,
                categoryTypeId: _categoryTypes.RabbitMqMemory.CategoryId,
                brokerName: brokerName,
                description);

            // This overwrites the description given to CreateBaseResource with the node name and
            // its memory limit.
            resource.Description = $"Node: {node.Name}\r\nMemory limit: {node.Memory.LimitBytes.FormatBytes()}";
            // Uniqueness is checked only against the resources already built in this call.
            RabbitMqProcessorUtilities.EnsureUniqueName(results, resource);

            // Check if node is in activeNodes - if not, treat as unavailable
            if (unavailableNodes.Contains(node.Name, StringComparer.OrdinalIgnoreCase))
            {
                // Availability is checked before the threshold, so an unavailable node is never
                // evaluated. Names are compared ignoring case.
                resource.StatusCode = ResourceStatusCodeDto.Unavailable;
                resource.LogText = "Node is unavailable";
            }
            else if (resource.StatusCode == ResourceStatusCodeDto.Safe)
            {
                // Use status code as candidate and evaluate
                try
                {
                    // Threshold evaluation runs only when the status left by CreateBaseResource is
                    // Safe. Any other status is kept as it is.
                    resource.StatusCode = EvaluateMemoryThreshold(threshold, node, out string logText);
                    resource.LogText = logText;
                }
                catch (Exception exc)
                {
                    _logger.LogError(exc, "Problem evaluating free memory for node {NodeName}", node.Name);
                    // A failure during evaluation marks this node CriticalError with the exception
                    // message and does not stop the other nodes.
                    resource.StatusCode = ResourceStatusCodeDto.CriticalError;
                    resource.LogText = exc.Message;
                }
            }

            // Every status other than Safe, including Warning and Unavailable, gets error code 1.
            resource.ErrorCode = resource.StatusCode != ResourceStatusCodeDto.Safe ? 1 : 0;

            results.Add(resource);
        }

        return results;
    }

    private List<Resource> BuildMissingMemoryResources(
        RabbitMqCollectedData collected,
        RabbitMqBrokerSettings configuration,
        IReadOnlyCollection<string> existingMemoryNames)
    {
        List<Resource> results = [];

        string brokerName = configuration.Name;
        string description = configuration.Description ?? string.Empty;

        foreach (RabbitMqMissingMemorySnapshot missing in collected.MissingMemory)
        {
            string resourceName = missing.NodeName;

            Resource resource = RabbitMqProcessorUtilities.CreateBaseResource(
                name: resourceName,
                categoryTypeId: _categoryTypes.RabbitMqMemory.CategoryId,
                brokerName: brokerName,
                description);

            // Each missing-node snapshot always becomes Unavailable with error code 1, whatever
            // limits it carries.
            resource.StatusCode = ResourceStatusCodeDto.Unavailable;
            resource.LogText = "This specifically monitored node was not found in the list of nodes to monitor";

            // The limit lines appear only when an evaluation type is set. With None the
            // description shows just the node and the evaluation type.
            string limitInfo = missing.EvaluationType != EvaluationType.None
                ? $"Warning limit: {missing.WarningLimit} MB / {missing.WarningQuota}%\r\nError limit: {missing.ErrorLimit} MB / {missing.ErrorQuota}%\r\n"
                : "";

            resource.Description = $"Node: {missing.NodeName}\r\n{limitInfo}Evaluation type: {missing.EvaluationType}";

            if (!string.IsNullOrWhiteSpace(missing.Description))
            {
                resource.Description += $"\r\n{missing.Description}";
            }

            resource.ErrorCode = 1;
            // Uniqueness is checked against the reported-node names as well as the missing
            // resources built so far.
            RabbitMqProcessorUtilities.EnsureUniqueName(results, resource, existingMemoryNames);

            results.Add(resource);
        }

        return results;
    }

    /// <summary>
    /// The error check comes before the warning check, so an error wins. A limit or quota of 0
    /// disables its check. Fixed limits are in MB, multiplied by 1048576. For example, a
    /// 1073741824-byte limit with ErrorLimit 100 triggers CriticalError once used exceeds 968884224
    /// bytes, meaning less than 100 MiB is free. In Percent mode, using 900 of 1000 bytes leaves
    /// 10% free, so ErrorQuota 5 passes and WarningQuota 15 gives Warning.
    /// </summary>
    private static ResourceStatusCodeDto EvaluateMemoryThreshold(
        QuotaLimit? threshold,
        RabbitMqNodeSnapshot node,
        out string logText)
    {
        logText = string.Empty;

        // With no threshold, or evaluation type None, the node is Safe and the log text stays
        // empty.
        if (threshold is null || threshold.EvaluationType == EvaluationType.None)
        {
            // No threshold configured
            return ResourceStatusCodeDto.Safe;
        }

        long usedBytes = node.Memory.UsedBytes;
        long limitBytes = node.Memory.LimitBytes;

        if (threshold.EvaluationType == EvaluationType.Fixed)
        {
            if (threshold.ErrorLimit > 0 && usedBytes > limitBytes - (threshold.ErrorLimit * 1048576L))
            {
                logText = $"Error, the memory free is below the threshold of {(threshold.ErrorLimit * 1048576L).FormatBytes()} of the memory limit {limitBytes.FormatBytes()}";
                return ResourceStatusCodeDto.CriticalError;
            }

            if (threshold.WarningLimit > 0 && usedBytes > limitBytes - (threshold.WarningLimit * 1048576L))
            {
                logText = $"Warning, the memory free is below the threshold of {(threshold.WarningLimit * 1048576L).FormatBytes()} of the memory limit {limitBytes.FormatBytes()}";
                return ResourceStatusCodeDto.Warning;
            }
        }
        else if (threshold.EvaluationType == EvaluationType.Percent)
        {
            // A zero limit counts as 0% free, so any positive quota is then breached.
            double freePercentage = limitBytes > 0 ? 100.0 - ((usedBytes / (double)limitBytes) * 100.0) : 0.0;

            if (threshold.ErrorQuota > 0 && freePercentage < threshold.ErrorQuota)
            {
                logText = $"Error, the memory free is below the threshold of {threshold.ErrorQuota}% of the RabbitMQ memory limit {limitBytes.FormatBytes()}";
                return ResourceStatusCodeDto.CriticalError;
            }

            if (threshold.WarningQuota > 0 && freePercentage < threshold.WarningQuota)
            {
                logText = $"Warning, the memory free is below the threshold of {threshold.WarningQuota}% of the RabbitMQ memory limit {limitBytes.FormatBytes()}";
                return ResourceStatusCodeDto.Warning;
            }
        }

        return ResourceStatusCodeDto.Safe;
    }
}
