/*
 * Turns RabbitMQ disk snapshots carried in monitoring messages into one status resource per node
 * and keeps them in a shared collection, grouped by broker configuration. ProcessAsync routes each
 * message in one of three ways. A completion marker only sets a flag. A deletion list removes
 * named disk resources. Any other message looks up the broker's settings, builds a resource for
 * each reported node and for each missing monitored disk, and then swaps the new set in for that
 * configuration's previous one. A node's status comes from EvaluateDiskThreshold, which compares
 * the node's free bytes with its disk limit plus a configured margin given in megabytes.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Processors;
using Gallerel.Agent.RabbitMQ.Services;
using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;


namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Processors;

public sealed class RabbitMqDiskProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    private readonly ILogger<RabbitMqDiskProcessor> _logger;

    /// <summary>
    /// Set once a message carries InitialCollectionComplete, and never cleared in this class.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }
    /// <summary>
    /// Holds the resources last published for each configuration id, so that the next snapshot or
    /// deletion knows which entries in Resources belong to that broker; it must stay in step with
    /// Resources.
    /// </summary>
    private readonly Dictionary<Guid, List<Resource>> _resourcesByConfiguration = [];

    /// <summary>
    /// Combined resources of every configuration; it is changed only through the
    /// RabbitMqProcessorUtilities helpers together with the dictionary above.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    public RabbitMqDiskProcessor(
        CategoryTypeService categoryTypes,
        IOptionsMonitor<AgentSettingsModel> settings,
        ILogger<RabbitMqDiskProcessor> logger)
    {
        _categoryTypes = categoryTypes ?? throw new ArgumentNullException(nameof(categoryTypes));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public SourceType HandledType => SourceType.RabbitMqDisk;

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        RabbitMqMonitoringUnionType? payload = message.MonitoringRabbitMqType;
        // Messages without a RabbitMQ payload are ignored.
        if (payload is null) return Task.CompletedTask;

        if (payload.InitialCollectionComplete)
        {
            // The marker message returns here, so any data it carries is not processed and no
            // resources change.
            InitialProsessingComplete = true;
            return Task.CompletedTask;
        }

        _logger.LogDebug("Processing RabbitMQ disk snapshot for broker '{BrokerName}'", payload.BrokerName);

        // Handle deletions separately
        if (payload.DeletedResources != null && payload.DeletedResources.Count > 0)
        {
            // Because of this return, a message that has deletions is never also treated as a
            // snapshot, even if it carries collected data.
            ProcessDeletedResources(payload.ConfigurationId, payload.DeletedResources);
            return Task.CompletedTask;
        }

        // CurrentValue is read for each message, so changed broker settings apply from the next
        // snapshot.
        AgentSettingsModel agentSettings = _settings.CurrentValue;
        Gallerel.Agent.RabbitMQ.Settings.Monitoring? configuration = agentSettings.Monitoring;
        if (configuration is null)
        {
            _logger.LogWarning("RabbitMQ monitoring settings not available; skipping disk payload for {Broker}.", payload.BrokerName);
            return Task.CompletedTask;
        }

        // Find the configuration settings for this configurationId
        RabbitMqBrokerSettings? configurationSettings = configuration.Brokers.FirstOrDefault(b => b.ConfigurationId == payload.ConfigurationId);
        if (configurationSettings is null)
        {
            _logger.LogWarning("Received RabbitMQ disk snapshot for unknown configuration {ConfigurationId} ({Broker}).", payload.ConfigurationId, payload.BrokerName);
            return Task.CompletedTask;
        }

        var collected = payload.CollectedData;
        if (collected is null || collected.Error is not null)
        {
            // A failed or empty collection leaves the configuration's previous resources published
            // unchanged rather than clearing them.
            return Task.CompletedTask;
        }

        // With no broker info the active node list is empty; that list is passed to
        // DetermineUnavailableNodes.
        IReadOnlyList<string> brokerNodes = collected.Broker?.ActiveNodes ?? Array.Empty<string>();
        var nodesUnavailable = RabbitMqProcessorUtilities.DetermineUnavailableNodes(collected, brokerNodes);
        List<Resource> diskResources = this.BuildDiskResources(collected, configurationSettings, nodesUnavailable);

        // The names of the disks built so far are passed so that names for missing disks can be
        // made unique against them.
        List<Resource> missingDisks = this.BuildMissingDiskResources(collected, configurationSettings, diskResources.Select(r => r.Name).ToList());
        diskResources.AddRange(missingDisks);

        _logger.LogDebug("Built {Count} disk resources for broker '{BrokerName}'", diskResources.Count, payload.BrokerName);

        // On a configuration's first snapshot there is no prior list, so the replacement only adds
        // resources.
        List<Resource> existing = _resourcesByConfiguration.GetValueOrDefault(payload.ConfigurationId) ?? [];
        RabbitMqProcessorUtilities.ReplaceConfigurationResources(Resources, existing, diskResources);
        // Stored after the replacement so that the next snapshot or deletion removes exactly this
        // set from Resources.
        _resourcesByConfiguration[payload.ConfigurationId] = diskResources;

        _logger.LogDebug("Updated disk resources for '{BrokerName}': {Count} total disk resources", payload.BrokerName, diskResources.Count);

        return Task.CompletedTask;
    }

    private void ProcessDeletedResources(Guid configurationId, IReadOnlyList<RabbitMqDeletedResource> deletedResources)
    {
        _logger.LogDebug("Processing {Count} deleted disk resources for configuration {ConfigurationId}", deletedResources.Count, configurationId);

        // Deletions for a configuration with nothing published are ignored.
        if (!_resourcesByConfiguration.TryGetValue(configurationId, out List<Resource>? configResources))
        {
            return;
        }

        // Only deletions of disk type apply here; other source types are skipped.
        foreach (RabbitMqDeletedResource deleted in deletedResources.Where(d => d.SourceType == SourceType.RabbitMqDisk))
        {
            // Matches by exact, case-sensitive name within this configuration's list only; the
            // count is used just for logging.
            int count = RabbitMqProcessorUtilities.RemoveConfigurationResources(Resources, configResources, r => r.Name == deleted.ResourceName);
            if (count > 0)
            {
                _logger.LogInformation("Removed deleted disk resource: {ResourceName}", deleted.ResourceName);
            }
        }
    }


    private List<Resource> BuildDiskResources(RabbitMqCollectedData collected, RabbitMqBrokerSettings configuration, HashSet<string> unavailableNodes)
    {
        var rows = new List<Resource>();
        var categoryId = _categoryTypes.RabbitMqDisk.CategoryId;
        var configurationName = configuration.Name;
        var configurationDescription = configuration.Description ?? string.Empty;

        // Read the defult free disk settings for this broker.
        var defaultFreeDiskSettings = configuration.FreeDisk;

        // Nodes are sorted by name so that the resource order stays stable between snapshots.
        foreach (var node in collected.Nodes.OrderBy(n => n.Name))
        {
            // Look for a specific setting for this node, or use the default if not found.
            Limit? specificFreeDiskSettingsForNode = configuration.SpecificFreeDisk.FirstOrDefault(spec => string.Equals(spec.Name, node.Name, StringComparison.OrdinalIgnoreCase)) ?? defaultFreeDiskSettings;

            var row = RabbitMqProcessorUtilities.CreateBaseResource(node.Name, categoryId, configurationName, configurationDescription);

            // Modify the description to the specific node
            row.Description = "Node: " + node.Name + "\r\n" + $" Disk space limit: {RabbitMqProcessorUtilities.FormatBytes(node.Disk.LimitBytes)}";

            // Called before the row is added, so the check is only against rows already built in
            // this pass.
            RabbitMqProcessorUtilities.EnsureUniqueName(rows, row);

            // Set flagged unavailable if the node is in the nodes unavailable list.
            if (unavailableNodes.Contains(node.Name, StringComparer.OrdinalIgnoreCase))
            {
                // An unavailable node skips the threshold check, because its disk figures are not
                // evaluated.
                row.StatusCode = ResourceStatusCodeDto.Unavailable;
                row.LogText = "Node is unavailable";
            }
            else if (row.StatusCode == ResourceStatusCodeDto.OK)
            {
                // Check the free disk limit/threshold for this node and adjust status code accordingly.
                try
                {
                    row.StatusCode = EvaluateDiskThreshold(specificFreeDiskSettingsForNode, node, out var logText);
                    row.LogText = logText;
                }
                catch (Exception e)
                {
                    // Caught per node so that one bad node marks only its own row as Error instead
                    // of aborting the whole snapshot.
                    _logger.LogError(e, "Problem evaluating free disk space for node {NodeName}", node.Name);
                    row.StatusCode = ResourceStatusCodeDto.Error;
                    row.LogText = e.Message;
                }
            }

            // ErrorCode is 0 only when the status enum's numeric value is 0, and 1 for any other
            // status.
            row.ErrorCode = (uint)row.StatusCode == 0 ? 0 : 1;

            rows.Add(row);
        }

        // Do not add missing node disks here; they are handled separately in BuildMissingDiskResources to ensure they are always added even if the node is not in the snapshot.

        return rows;
    }

    private List<Resource> BuildMissingDiskResources(RabbitMqCollectedData collected, RabbitMqBrokerSettings configuration, IReadOnlyCollection<string> existingDiskNames)
    {
        var rows = new List<Resource>();
        var categoryId = _categoryTypes.RabbitMqDisk.CategoryId;
        var configurationName = configuration.Name;
        var configurationDescription = configuration.Description ?? string.Empty;

        // Each missing disk always becomes Unavailable with ErrorCode 1, whatever its configured
        // limits are.
        foreach (var node in collected.MissingDisks)
        {
            // Handle specifically monitored nodes that are missing from the broker's node list.
            var row = RabbitMqProcessorUtilities.CreateBaseResource(node.NodeName, categoryId, configurationName, configurationDescription);
            row.StatusCode = ResourceStatusCodeDto.Unavailable;
            row.LogText = "This specifically monitored node was not found in the list of nodes to monitor";
            // Limits are shown in MB and left out when evaluation is Off.
            var diskSpaceLimitText = node.EvaluationType != EvaluationType.Off ? $"Warning limit: {node.WarningLimit} MB\r\nError limit: {node.ErrorLimit} MB\r\n" : string.Empty;
            row.Description = $"Node: {node.NodeName}\r\n" + diskSpaceLimitText + $"Evaluation type: {node.EvaluationType}";
            if (!string.IsNullOrWhiteSpace(node.Description))
            {
                row.Description += "\r\n" + node.Description;
            }
            row.ErrorCode = 1;

            // Ensure the name is unique, and add to existing names to prevent duplicates.
            RabbitMqProcessorUtilities.EnsureUniqueName(rows, row, existingDiskNames);

            rows.Add(row);
        }

        return rows;
    }

    private static ResourceStatusCodeDto EvaluateDiskThreshold(Limit? threshold, RabbitMqNodeSnapshot node, out string logText)
    {
        logText = string.Empty;
        // A missing threshold or evaluation type Off gives OK with an empty log text.
        if (threshold == null || threshold.EvaluationType == EvaluationType.Off)
        {
            return ResourceStatusCodeDto.OK;
        }

        var freeBytes = node.Disk.FreeBytes;

        var limitBytes = node.Disk.LimitBytes;

        // Only the Fixed type is evaluated; any other type falls through to OK.
        if (threshold.EvaluationType == EvaluationType.Fixed)
        {
            // The limits are margins above the node's disk limit, in MB. Example: limit 52,428,800
            // bytes and ErrorLimit 100 give a threshold of 52,428,800 + 104,857,600 = 157,286,400,
            // so 150,000,000 free bytes gives Error. A limit of 0 disables that level. Error is
            // checked first so the more severe status wins.
            if (threshold.ErrorLimit > 0 && freeBytes < (limitBytes + ((long)threshold.ErrorLimit) * 1_048_576))
            {
                logText = "Error, the disk space free is below the threshold of " + RabbitMqProcessorUtilities.FormatBytes(((long)threshold.ErrorLimit) * 1_048_576) + " from disk limit " + RabbitMqProcessorUtilities.FormatBytes(limitBytes);
                return ResourceStatusCodeDto.Error;
            }

            // Example: with the same disk limit, WarningLimit 200 gives 52,428,800 + 209,715,200 =
            // 262,144,000, so 200,000,000 free bytes gives Warning.
            if (threshold.WarningLimit > 0 && freeBytes < (limitBytes + ((long)threshold.WarningLimit) * 1_048_576))
            {
                logText = "Warning, the disk space free is below the threshold of " + RabbitMqProcessorUtilities.FormatBytes(((long)threshold.WarningLimit) * 1_048_576) + " from disk limit " + RabbitMqProcessorUtilities.FormatBytes(limitBytes);
                return ResourceStatusCodeDto.Warning;
            }
        }
        return ResourceStatusCodeDto.OK;
    }
}
