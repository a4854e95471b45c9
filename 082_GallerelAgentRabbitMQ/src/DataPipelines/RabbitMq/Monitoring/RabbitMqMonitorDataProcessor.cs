/*
 * Turns RabbitMQ monitoring snapshots into Gallerel resources and keeps the latest set for each
 * configured broker. ProcessAsync finds the broker configuration that matches the snapshot and
 * works out when the resources may be deleted. EvaluateSnapshot then builds one broker resource,
 * followed by node, disk, memory and queue resources; each group runs its own threshold checks and
 * renames clashing names. A broker-level error instead yields a single error resource. The
 * finished list replaces the earlier one for that configuration under a lock, and the Resources
 * property returns a flattened copy of every stored list.
 */
using System.Collections.Concurrent;
using System.Globalization;
using Microsoft.Extensions.Options;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;
using Gallerel.Agent.RabbitMQ.Services;
using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring;

/// <summary>
/// Processes RabbitMQ monitoring snapshots emitted by the source handler and converts them into Gallerel monitored resources.
/// </summary>
public sealed class RabbitMqMonitorDataProcessor(
    CategoryTypeService categoryTypes,
    IOptionsMonitor<AgentSettingsModel> settings,
    ILogger<RabbitMqMonitorDataProcessor> logger,
    TimeProvider timeProvider) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Converts configured megabyte thresholds to bytes so they can be compared with the byte
    /// counts in the snapshot; for example, a limit of 100 becomes 104,857,600 bytes.
    /// </summary>
    private const long Megabyte = 1024L * 1024L;
    private const int ResponseTimeHistorySize = 5;
    private readonly CategoryTypeService _categoryTypes = categoryTypes ?? throw new ArgumentNullException(nameof(categoryTypes));
    private readonly IOptionsMonitor<AgentSettingsModel> _settings = settings ?? throw new ArgumentNullException(nameof(settings));
    private readonly ILogger<RabbitMqMonitorDataProcessor> _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    /// <summary>
    /// Unlike the other dependencies, a null time provider does not throw and falls back to the
    /// system clock.
    /// </summary>
    private readonly TimeProvider _timeProvider = timeProvider ?? TimeProvider.System;
    /// <summary>
    /// Guards _resourcesByConfiguration, which ProcessAsync writes and the Resources getter reads,
    /// possibly from different threads.
    /// </summary>
    private readonly object _sync = new();
    /// <summary>
    /// Holds the most recent resource list for each broker configuration id; a new snapshot for the
    /// same id replaces the whole list rather than merging into it.
    /// </summary>
    private readonly Dictionary<Guid, List<Resource>> _resourcesByConfiguration = [];
    private readonly Dictionary<Guid, Queue<double>> _responseTimeHistory = [];

    /// <summary>
    /// Gets a snapshot of the resources produced by the latest monitoring executions across all configured brokers.
    /// </summary>
    public List<Resource> Resources
    {
        get
        {
            // The lock keeps a concurrent ProcessAsync from changing the dictionary while it is
            // being enumerated.
            lock (_sync)
            {
                // Builds a new list each time, so callers can change the result without touching
                // the stored lists; ordering across brokers follows the dictionary's enumeration
                // order.
                return [.. _resourcesByConfiguration.Values.SelectMany(r => r)];
            }
        }
    }

    /// <summary>
    /// Gets the source type this processor handles.
    /// </summary>
    public SourceType HandledType => SourceType.MonitoringRabbitMq;

    /// <summary>
    /// Processes incoming monitoring data and evaluates configured thresholds for the monitored RabbitMQ broker.
    /// </summary>
    /// <param name="message">
    /// The monitoring payload.
    /// </param>
    /// <param name="token">
    /// A cancellation token.
    /// </param>
    /// <returns>
    /// A task that completes when the processor has produced the resource update.
    /// </returns>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // A null payload means the union message carries a different kind of monitoring data, so
        // it is ignored.
        var payload = message.MonitoringRabbitMqType;
        if (payload == null)
        {
            return Task.CompletedTask;
        }

        // Settings are read through CurrentValue on every call, so a reloaded configuration
        // applies to the next snapshot without a restart.
        var configurationSettings = _settings.CurrentValue;
        var monitoringSettings = configurationSettings.Monitoring;

        if (monitoringSettings == null)
        {
            _logger.LogWarning(
                "RabbitMQ monitoring settings not available; skipping payload for {Broker}.",
                payload.BrokerName);
            return Task.CompletedTask;
        }

        // The snapshot is tied to its broker settings by ConfigurationId; if several brokers share
        // an id, the first match wins.
        var brokerConfiguration = monitoringSettings.Brokers.FirstOrDefault(b => b.ConfigurationId == payload.ConfigurationId);

        if (brokerConfiguration == null)
        {
            // Returning here leaves any earlier resources stored for this id unchanged.
            _logger.LogWarning(
                "Received RabbitMQ snapshot for unknown configuration {ConfigurationId} ({Broker}).",
                payload.ConfigurationId,
                payload.BrokerName);

            return Task.CompletedTask;
        }

        // A single expiry time is computed per snapshot and stamped on every resource that the
        // snapshot produces.
        var deleteAfter = ResourceLifetimeHelper.ComputeDeleteAfter(
            _timeProvider,
            message.TimeItTookToCreate,
            message.ResourceUpdateInterval);

        // Evaluation runs outside the lock, so only the dictionary swap below is serialised.
        var evaluatedResources = EvaluateSnapshot(payload, brokerConfiguration, deleteAfter);

        lock (_sync)
        {
            // Replaces the whole list for this configuration, so resources that are absent from
            // the new snapshot disappear from Resources.
            _resourcesByConfiguration[payload.ConfigurationId] = evaluatedResources;
        }

        return Task.CompletedTask;
    }

    private List<Resource> EvaluateSnapshot(
        RabbitMqMonitoringUnionType payload,
        RabbitMqBrokerSettings configuration,
        DateTime deleteAfter)
    {
        var resources = new List<Resource>();

        var applicationName = configuration.Name;
        var applicationDescription = configuration.Description ?? string.Empty;

        var collected = payload.CollectedData;

        // Any collection error, or a snapshot with no broker data, short-circuits to one broker
        // resource that carries the error, and no node, disk, memory or queue resources are
        // produced.
        if (collected.Error != null || collected.Broker == null)
        {
            // We have an error when evaluating the broker, we should return a single resource to Gallerel to signal this.
            resources.Add(BuildErrorBrokerResource(configuration, applicationName, applicationDescription, deleteAfter, collected.Error));
            return resources;
        }

        var activeClusterNodes = collected.Broker?.ActiveNodes ?? [];

        // Per-node resources are only produced for a real cluster; with zero or one cluster node
        // the broker resource alone covers node state.
        var nodesResources = collected.Broker?.ClusterNodes?.Count > 1 ? 
                             BuildNodeResources(collected, applicationName, applicationDescription, deleteAfter, activeClusterNodes) : 
                             [];
        // Nodes that are absent from the active list have their disk and memory checks replaced by
        // an Unavailable status.
        var unavailableNodes = DetermineUnavailableNodes(collected, activeClusterNodes);

        var diskResources = BuildDiskResources(collected, configuration, applicationName, applicationDescription, deleteAfter, unavailableNodes);
        var memoryResources = BuildMemoryResources(collected, configuration, applicationName, applicationDescription, deleteAfter, unavailableNodes);
        var queueResources = BuildQueueResources(collected, configuration, applicationName, applicationDescription, deleteAfter);

        // The missing-item builders receive the final names of the resources already built, after
        // any renaming, so a placeholder whose name collides with one of them gets a numbered
        // suffix.
        var missingQueueResources = BuildMissingQueueResources(
            collected,
            applicationName,
            applicationDescription,
            deleteAfter,
            existingQueueNames: [.. queueResources.Select(q => q.Name)]);

        var missingDiskResources = BuildMissingDiskResources(
            collected,
            applicationName,
            applicationDescription,
            deleteAfter,
            existingDiskNames: [.. diskResources.Select(d => d.Name)]);

        var missingMemoryResources = BuildMissingMemoryResources(
            collected,
            applicationName,
            applicationDescription,
            deleteAfter,
            existingMemoryNames: [.. memoryResources.Select(m => m.Name)]);

        // Output order is nodes, disks, missing disks, memory, missing memory, queues, missing
        // queues; the broker resource is placed ahead of all of them.
        var aggregateResources = new List<Resource>();
        aggregateResources.AddRange(nodesResources);
        aggregateResources.AddRange(diskResources);
        aggregateResources.AddRange(missingDiskResources);
        aggregateResources.AddRange(memoryResources);
        aggregateResources.AddRange(missingMemoryResources);
        aggregateResources.AddRange(queueResources);
        aggregateResources.AddRange(missingQueueResources);
        
        var brokerResource = BuildBrokerResource(payload, collected, configuration, applicationName, applicationDescription, deleteAfter);

        resources.Add(brokerResource);

        resources.AddRange(aggregateResources);
        return resources;
    }

    private Resource BuildBrokerResource(
        RabbitMqMonitoringUnionType payload,
        RabbitMqCollectedData collected,
        RabbitMqBrokerSettings configuration,
        string applicationName,
        string applicationDescription,
        DateTime deleteAfter)
    {
        var resource = CreateBaseResource(
            configuration.Name,
            _categoryTypes.RabbitMqBroker.CategoryId,
            applicationName,
            applicationDescription,
            deleteAfter);

        var broker = collected.Broker!;
        // Cluster nodes not reported as active, compared case-insensitively; for example, cluster
        // [a, b, c] with active [a, C] gives [b].
        var missingNodes = broker.ClusterNodes.Except(broker.ActiveNodes, StringComparer.OrdinalIgnoreCase).ToList();

        // The description only mentions the cluster when it has more than one node.
        if (broker.ClusterNodes.Count > 1)
        {
            resource.Description = $"This node is part of a cluster with {broker.ClusterNodes.Count} nodes";
        }
        else
        {
            resource.Description = "RabbitMQ Broker";
        }
        
        resource.LogText = broker.LogText ?? string.Empty;
        // Missing nodes downgrade an otherwise healthy broker to Warning; see
        // DetermineBrokerStatus.
        resource.StatusCode = DetermineBrokerStatus(collected, missingNodes);

        // ErrorCode is a binary flag: 0 for Ok and 1 for every other status.
        resource.ErrorCode = resource.StatusCode == ResourceStatusCodeDto.Ok ? 0 : 1;

        // The missing-node summary is appended to the broker's own log text with a space, or used
        // alone when that text is blank, for example "Cluster is missing 1 node(s): b.".
        if (missingNodes.Count > 0)
        {
            var missingNodeMessage = $"Cluster is missing {missingNodes.Count} node(s): {string.Join(", ", missingNodes)}.";
            resource.LogText = string.IsNullOrWhiteSpace(resource.LogText)
                ? missingNodeMessage
                : string.Join(" ", [resource.LogText, missingNodeMessage]);
        }

        return resource;
    }

    private Resource BuildErrorBrokerResource(
        RabbitMqBrokerSettings configuration,
        string applicationName,
        string applicationDescription,
        DateTime deleteAfter,
        RabbitMqErrorSnapshot error)
    {
        var resource = CreateBaseResource(
            configuration.Name,
            _categoryTypes.RabbitMqBroker.CategoryId,
            applicationName,
            applicationDescription,
            deleteAfter);

        // Authorisation, timeout and connection failures mean the broker could not be reached, so
        // they map to Unavailable; any other error type, or a null error, maps to Error.
        if (error?.Type == RabbitMqExceptionType.Unauthorized || error?.Type == RabbitMqExceptionType.Timeout || error?.Type == RabbitMqExceptionType.ConnectionFailed)
        {
            resource.StatusCode = ResourceStatusCodeDto.Unavailable;
        }
        else
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
        }

        if (error?.Type == RabbitMqExceptionType.Timeout)
        {
            // A positive configured timeout produces a message that names the wait in seconds;
            // zero or a negative value falls back to the generic error text.
            var timeoutSeconds = configuration.Timeout > 0 ? (int?)configuration.Timeout : (int?)null;
            resource.LogText = timeoutSeconds.HasValue
                ? $"There is a problem to evaluate the state of the RabbitMQ Broker. Timeout waiting for {timeoutSeconds.Value} seconds."
                : BuildErrorLog(error, configuration.Name);
        }
        else
        {
            resource.LogText = BuildErrorLog(error, configuration.Name);
        }

        // The description is cleared so that only the log text explains the failure.
        resource.Description = string.Empty;
        resource.ErrorCode = 1;
        return resource;
    }

    private static string BuildErrorLog(RabbitMqErrorSnapshot error, string brokerName)
    {
        // A null error occurs when the broker section is missing without an error being reported.
        if (error == null) return "Unable to collect data for broker '" + brokerName + "'.";

        // Prefers the wrapped exception's message, but only the Unauthorized and ConnectionFailed
        // branches use it; other types build their text from error.Message and Detail.
        var message = error.Exception?.Message ?? error.Message;

        if (error.Type == RabbitMqExceptionType.Unauthorized)
        {
            return "Failed to log on, unauthorized: '" + message + "'";
        }

        if (error.Type == RabbitMqExceptionType.ConnectionFailed)
        {
            return "Failed to connect: " + message;
        }

        // For example, Message "Bad response" with Detail "503" gives "Bad response. Detail: 503".
        return error.Detail == null ? error.Message : error.Message + ". Detail: " + error.Detail;
    }

    private List<Resource> BuildNodeResources(
        RabbitMqCollectedData collected,
        string applicationName,
        string applicationDescription,
        DateTime deleteAfter,
        IReadOnlyList<string> activeClusterNodes)
    {

        var resources = new List<Resource>();
        // Sorting by name keeps the resource order, and therefore which duplicate receives a
        // numbered suffix, stable from one snapshot to the next.
        foreach (var node in collected.Nodes.OrderBy(n => n.Name))
        {

            var nodeResource = CreateBaseResource(
                node.Name,
                _categoryTypes.RabbitMqNode.CategoryId,
                applicationName,
                applicationDescription,
                deleteAfter);
            // A node's status depends only on whether it appears in the broker's active list.
            nodeResource.StatusCode = DetermineNodeStatus(node, activeClusterNodes, out var statusText);

            nodeResource.LogText = statusText;
            nodeResource.Description = BuildNodeDescription(node);
            nodeResource.ErrorCode = nodeResource.StatusCode == ResourceStatusCodeDto.Ok ? 0 : 1;
            // Runs after Description is set, so a rename replaces that description with the rename
            // note.
            EnsureUniqueName(resources, nodeResource);
            resources.Add(nodeResource);
        }

        return resources;
    }

    private List<Resource> BuildDiskResources(
        RabbitMqCollectedData collected,
        RabbitMqBrokerSettings configuration,
        string applicationName,
        string applicationDescription,
        DateTime deleteAfter,
        HashSet<string> unavailableNodes)
    {

        var resources = new List<Resource>();
        foreach (var node in collected.Nodes.OrderBy(n => n.Name))
        {
            // A node-specific free-disk limit is matched by name case-insensitively and takes
            // precedence over the broker-wide FreeDisk default.
            var threshold = configuration.SpecificFreeDisk.FirstOrDefault(
                    spec => string.Equals(spec.Name, node.Name, StringComparison.OrdinalIgnoreCase))
                            ?? configuration.FreeDisk;

            var diskResource = CreateBaseResource(
                node.Name,
                _categoryTypes.RabbitMqDisk.CategoryId,
                applicationName,
                applicationDescription,
                deleteAfter);

            // The limit shown is RabbitMQ's own disk free limit for the node, not the configured
            // threshold.
            diskResource.Description = "Node: " + node.Name + "\r\n Disk space limit: " + FormatBytes(node.Disk.LimitBytes);

            // Called before the status is set; a rename overwrites the description built just
            // above.
            EnsureUniqueName(resources, diskResource);

            // Unavailable nodes skip threshold evaluation, since their disk figures cannot be
            // trusted.
            if (unavailableNodes.Contains(node.Name))
            {
                diskResource.StatusCode = ResourceStatusCodeDto.Unavailable;
                diskResource.LogText = "Node is unavailable";
            }
            else if (diskResource.StatusCode == ResourceStatusCodeDto.Ok)
            {
                try
                {
                    // Any exception from the evaluation is caught below, so one faulty node
                    // becomes an Error resource instead of stopping the other nodes.
                    diskResource.StatusCode = EvaluateDiskThreshold(threshold, node, out var statusText);

                    diskResource.LogText = statusText;
                }
                catch (Exception ex)
                {
                    // The exception is logged with its stack trace, and its message is surfaced as
                    // the resource log text.
                    _logger.LogError(ex, "Problem evaluating free disk space for node {NodeName}", node.Name);

                    diskResource.StatusCode = ResourceStatusCodeDto.Error;
                    diskResource.LogText = ex.Message;
                }
            }

            // Set after all branches, so it reflects whichever status was chosen last.
            diskResource.ErrorCode = diskResource.StatusCode == ResourceStatusCodeDto.Ok ? 0 : 1;

            resources.Add(diskResource);
        }

        return resources;
    }

    private List<Resource> BuildMemoryResources(
        RabbitMqCollectedData collected,
        RabbitMqBrokerSettings configuration,
        string applicationName,
        string applicationDescription,
        DateTime deleteAfter,
        HashSet<string> unavailableNodes)
    {

        var resources = new List<Resource>();
        foreach (var node in collected.Nodes.OrderBy(n => n.Name))
        {
            // A node-specific memory limit only matches when the names are equal with ordinal,
            // case-sensitive comparison; otherwise the broker-wide FreeMemory default applies.
            var threshold = configuration.SpecificFreeMemory.FirstOrDefault(
                spec => string.Equals(spec.Name, node.Name, StringComparison.Ordinal)) ?? configuration.FreeMemory;

            var memoryResource = CreateBaseResource(
                node.Name,
                _categoryTypes.RabbitMqMemory.CategoryId,
                applicationName,
                applicationDescription,
                deleteAfter);

            memoryResource.Description = "Node: " + node.Name + "\r\nMemory limit: " + FormatBytes(node.Memory.LimitBytes);

            EnsureUniqueName(resources, memoryResource);

            if (unavailableNodes.Contains(node.Name))
            {
                memoryResource.StatusCode = ResourceStatusCodeDto.Unavailable;
                memoryResource.LogText = "Node is unavailable";
            }
            else if (memoryResource.StatusCode == ResourceStatusCodeDto.Ok)
            {
                try
                {
                    // Same structure as the disk branch: the result, or the caught exception,
                    // determines status and log text.
                    memoryResource.StatusCode = EvaluateMemoryThreshold(threshold, node, out var messageToReturn);
                    memoryResource.LogText = messageToReturn;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Problem evaluating free memory for node {NodeName}", node.Name);
                    memoryResource.StatusCode = ResourceStatusCodeDto.Error;
                    memoryResource.LogText = ex.Message;
                }
            }

            memoryResource.ErrorCode = memoryResource.StatusCode == ResourceStatusCodeDto.Ok ? 0 : 1;

            resources.Add(memoryResource);
        }

        return resources;
    }

    private List<Resource> BuildQueueResources(
        RabbitMqCollectedData collected,
        RabbitMqBrokerSettings configuration,
        string applicationName,
        string applicationDescription,
        DateTime deleteAfter)
    {

        var resources = new List<Resource>();
        // The set of active nodes is used to explain why a queue that is down failed.
        var activeClusterNodes = collected.Broker?.ActiveNodes ?? [];
        // Ordered by name for a stable result and stable duplicate numbering.
        foreach (var queue in collected.Queues.OrderBy(q => q.Name))
        {
            // Queues that match any enabled exclude regex are dropped completely and produce no
            // resource; a disabled filter is ignored even if it would match.
            var isExcluded = configuration.ExcludeFilters.Any(f => f.Enabled && System.Text.RegularExpressions.Regex.IsMatch(queue.Name, f.Filter));

            if (isExcluded) continue;

            var message = string.Empty;
            var statusCode = ResourceStatusCodeDto.Ok;

            // A metadata state of exactly "down" marks the queue as Error, and the count and age
            // checks are then skipped because only Ok queues reach EvaluateQueue.
            if (queue.Metadata != null && queue.Metadata.TryGetValue("state", out var stateObj))
            {
                if (stateObj is string stateString && stateString == "down")
                {
                    statusCode = ResourceStatusCodeDto.Error;

                    // The node is blamed only when the queue's node metadata is a string that is
                    // absent from the active node list; all other cases get the plain message.
                    if (queue.Metadata.TryGetValue("node", out var nodeObj))
                    {
                        if (nodeObj is not string queueNode)
                        {
                            message = "Queue is down";
                        }
                        else if (!activeClusterNodes.Any(n => string.Equals(n, queueNode, StringComparison.OrdinalIgnoreCase)))
                        {
                            message = $"Queue is down due to the state of the node '{queueNode}'";
                        }
                        else
                        {
                            message = "Queue is down";
                        }
                    }
                    else
                    {
                        message = "Queue is down";
                    }
                }
            }

            // Queues in the default virtual host "/" keep their bare name; others are prefixed, so
            // vhost "orders" and queue "inbox" become "orders/inbox".
            var queueName = queue.VirtualHost == "/" ? queue.Name : queue.VirtualHost + "/" + queue.Name;

            var queueResource = CreateBaseResource(
                queueName,
                _categoryTypes.RabbitMqQueue.CategoryId,
                applicationName,
                applicationDescription,
                deleteAfter);

            queueResource.StatusCode = statusCode;
            queueResource.LogText = message;
            queueResource.Description = BuildQueueDescription(queue);
            // Duplicates are only checked within this queue list; missing-queue placeholders are
            // checked against these names later.
            EnsureUniqueName(resources, queueResource);

            if (queueResource.StatusCode == ResourceStatusCodeDto.Ok)
            {
                try
                {
                    // The out parameter overwrites message, and EvaluateQueue resets it to empty
                    // first.
                    queueResource.StatusCode = EvaluateQueue(queue, out message);

                    queueResource.LogText = message;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Problem evaluating queue {QueueName}", queue.Name);

                    queueResource.StatusCode = ResourceStatusCodeDto.Error;
                    queueResource.LogText = ex.Message;
                }
            }

            queueResource.ErrorCode = queueResource.StatusCode == ResourceStatusCodeDto.Ok ? 0 : 1;

            resources.Add(queueResource);
        }

        return resources;
    }

    private List<Resource> BuildMissingQueueResources(
        RabbitMqCollectedData collected,
        string applicationName,
        string applicationDescription,
        DateTime deleteAfter,
        IReadOnlyCollection<string> existingQueueNames)
    {

        var resources = new List<Resource>();
        foreach (var missingQueue in collected.MissingQueues)
        {
            // Uses the same virtual host naming as real queues, so a placeholder can collide with
            // a real queue name and be renamed.
            var queueName = missingQueue.VirtualHost == "/" ? missingQueue.Name : missingQueue.VirtualHost + "/" + missingQueue.Name;
            var queueResource = CreateBaseResource(
                queueName,
                _categoryTypes.RabbitMqQueue.CategoryId,
                applicationName,
                applicationDescription,
                deleteAfter);

            // A configured queue that is absent from the broker is reported as Unavailable, not as
            // Error.
            queueResource.StatusCode = ResourceStatusCodeDto.Unavailable;
            queueResource.LogText = "This specifically monitored queue was not found in the list of queues to monitor";
            queueResource.ErrorCode = 1;
            // The existing names passed in extend the uniqueness check beyond the placeholders
            // built so far.
            EnsureUniqueName(resources, queueResource, existingQueueNames);
            resources.Add(queueResource);
        }

        return resources;
    }

    private List<Resource> BuildMissingDiskResources(
        RabbitMqCollectedData collected,
        string applicationName,
        string applicationDescription,
        DateTime deleteAfter,
        IReadOnlyCollection<string> existingDiskNames)
    {

        var resources = new List<Resource>();
        foreach (var missing in collected.MissingDisks)
        {
            var diskName = missing.NodeName;
            var diskResource = CreateBaseResource(
                diskName,
                _categoryTypes.RabbitMqDisk.CategoryId,
                applicationName,
                applicationDescription,
                deleteAfter);

            diskResource.StatusCode = ResourceStatusCodeDto.Unavailable;

            diskResource.LogText = "This specifically monitored node was not found in the list of nodes to monitor";

            // The limits are listed only when evaluation is not disabled; for example, Fixed with
            // 100/50 gives "Warning limit: 100 MB" and "Error limit: 50 MB" lines before the
            // evaluation type.
            var limitInfo = missing.EvaluationType != EvaluationType.Disable ? $"Warning limit: {missing.WarningLimit} MB\r\nError limit: {missing.ErrorLimit} MB\r\n" : "";
            diskResource.Description = $"Node: {missing.NodeName}\r\n{limitInfo}Evaluation type: {missing.EvaluationType}";

            if (!string.IsNullOrWhiteSpace(missing.Description))
            {
                diskResource.Description += "\r\n" + missing.Description;
            }
            
            diskResource.ErrorCode = 1;

            EnsureUniqueName(resources, diskResource, existingDiskNames);
            resources.Add(diskResource);
        }

        return resources;
    }

    private List<Resource> BuildMissingMemoryResources(
        RabbitMqCollectedData collected,
        string applicationName,
        string applicationDescription,
        DateTime deleteAfter,
        IReadOnlyCollection<string> existingMemoryNames)
    {

        var resources = new List<Resource>();
        foreach (var missing in collected.MissingMemory)
        {

            var memoryName = missing.NodeName;
            var memoryResource = CreateBaseResource(
                memoryName,
                _categoryTypes.RabbitMqMemory.CategoryId,
                applicationName,
                applicationDescription,
                deleteAfter);

            memoryResource.StatusCode = ResourceStatusCodeDto.Unavailable;

            memoryResource.LogText = "This specifically monitored node was not found in the list of nodes to monitor";

            // Memory placeholders show each limit in both megabytes and percent, because memory
            // thresholds support both fixed and percent evaluation.
            var limitInfo = missing.EvaluationType != EvaluationType.Disable ? $"Warning limit: {missing.WarningLimit} MB / {missing.WarningQuota}%\r\nError limit: {missing.ErrorLimit} MB / {missing.ErrorQuota}%\r\n" : string.Empty;
            memoryResource.Description = $"Node: {missing.NodeName}\r\n{limitInfo}Evaluation type: {missing.EvaluationType}";

            if (!string.IsNullOrWhiteSpace(missing.Description))
            {
                memoryResource.Description += "\r\n" + missing.Description;
            }
            
            memoryResource.ErrorCode = 1;

            EnsureUniqueName(resources, memoryResource, existingMemoryNames);
            resources.Add(memoryResource);
        }

        return resources;
    }

    private static ResourceStatusCodeDto DetermineBrokerStatus(RabbitMqCollectedData collected, IReadOnlyCollection<string> missingNodes)
    {

        // Any reported error outranks missing nodes; reachability failures map to Unavailable and
        // all other error types to Error.
        if (collected.Error != null)
        {
            var error = collected.Error;
            return error.Type is RabbitMqExceptionType.Unauthorized or RabbitMqExceptionType.Timeout or RabbitMqExceptionType.ConnectionFailed
                ? ResourceStatusCodeDto.Unavailable
                : ResourceStatusCodeDto.Error;
        }

        // An incomplete cluster is a Warning, not a failure.
        if (missingNodes.Count > 0)
        {
            return ResourceStatusCodeDto.Warning;
        }

        return ResourceStatusCodeDto.Ok;
    }

    private static ResourceStatusCodeDto DetermineNodeStatus(
        RabbitMqNodeSnapshot node,
        IReadOnlyList<string> activeClusterNodes,
        out string logText)
    {
        logText = string.Empty;

        // A null active list treats every node as unavailable.
        if (activeClusterNodes == null || !activeClusterNodes.Any(n => string.Equals(n, node.Name, StringComparison.OrdinalIgnoreCase)))
        {
            logText = "Node in cluster is unavailable";
            return ResourceStatusCodeDto.Unavailable;
        }

        return ResourceStatusCodeDto.Ok;
    }

    private static HashSet<string> DetermineUnavailableNodes(
        RabbitMqCollectedData collected,
        IReadOnlyList<string> activeClusterNodes)
    {
        // The case-insensitive set makes the later Contains lookups in the disk and memory
        // builders ignore case as well.
        var unavailable = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var node in collected.Nodes)
        {
            if (activeClusterNodes == null || !activeClusterNodes.Any(n => string.Equals(n, node.Name, StringComparison.OrdinalIgnoreCase)))
            {
                unavailable.Add(node.Name);
            }
        }

        return unavailable;
    }

    private static string BuildNodeDescription(RabbitMqNodeSnapshot node)
    {
        // Lines are joined with CRLF, and the port and cluster lines appear only when those values
        // are present.
        var parts = new List<string>
        {
            "Node: " + node.Name
        };

        if (node.Port.HasValue)
        {
            parts.Add($"Port: {node.Port.Value}");
        }

        if (!string.IsNullOrWhiteSpace(node.ClusterName))
        {
            parts.Add("Belongs to cluster: " + node.ClusterName);
        }

        return string.Join("\r\n", parts);
    }

    private static string BuildQueueDescription(RabbitMqQueueSnapshot queue)
    {
        var maxPreDescription = string.Empty;
        var nodeDescription = string.Empty;

        if (queue.Metadata != null)
        {
            // The node is only shown when the metadata value is a string; otherwise the "Node:"
            // line stays empty.
            if (queue.Metadata.TryGetValue("node", out var node) && node is string nodeString)
            {
                nodeDescription = nodeString;
            }

            // Only a boxed long greater than zero counts as a maximum length; any other type or
            // value leaves that line out.
            if (queue.Metadata.TryGetValue("maxLength", out var maxObj) && maxObj is long maxValue && maxValue > 0)
            {
                maxPreDescription = $"Max length: {maxValue}\r\n";
            }
        }

        return $"Node: {nodeDescription}\r\n{maxPreDescription}Durable: {queue.Durable}\r\nAuto delete: {queue.AutoDelete}";
    }

    private static ResourceStatusCodeDto EvaluateDiskThreshold(
        Limit threshold,
        RabbitMqNodeSnapshot node,
        out string logText)
    {
        logText = string.Empty;

        // A missing threshold or Disable always passes; since only Fixed is checked below, other
        // evaluation types also pass.
        if (threshold == null || threshold.EvaluationType == EvaluationType.Disable)
        {
            return ResourceStatusCodeDto.Ok;
        }

        var freeBytes = node.Disk.FreeBytes;
        var limitBytes = node.Disk.LimitBytes;

        if (threshold.EvaluationType == EvaluationType.Fixed)
        {
            // Error is raised when the free space falls within ErrorLimit MB of RabbitMQ's disk
            // limit; with a 50 MB limit and ErrorLimit 100, 120 MB free is below 150 MB, so the
            // result is Error.
            if (threshold.ErrorLimit > 0 && freeBytes < (limitBytes + (threshold.ErrorLimit * Megabyte)))
            {
                logText = "Error, the disk space free is below the threshold of " + FormatBytes(threshold.ErrorLimit * Megabyte) +
                          " from disk limit " + FormatBytes(limitBytes);
                return ResourceStatusCodeDto.Error;
            }

            // Checked only after the error check fails, so Error takes precedence; a limit of zero
            // or less disables that level.
            if (threshold.WarningLimit > 0 && freeBytes < (limitBytes + (threshold.WarningLimit * Megabyte)))
            {
                logText = "Warning, the disk space free is below the threshold of " + FormatBytes(threshold.WarningLimit * Megabyte) +
                          " from disk limit " + FormatBytes(limitBytes);
                return ResourceStatusCodeDto.Warning;
            }
        }

        return ResourceStatusCodeDto.Ok;
    }

    private static ResourceStatusCodeDto EvaluateMemoryThreshold(
        QuotaLimit threshold,
        RabbitMqNodeSnapshot node,
        out string logText)
    {
        logText = string.Empty;

        if (threshold == null || threshold.EvaluationType == EvaluationType.Disable)
        {
            return ResourceStatusCodeDto.Ok;
        }

        var usedBytes = node.Memory.UsedBytes;
        var limitBytes = node.Memory.LimitBytes;

        if (threshold.EvaluationType == EvaluationType.Fixed)
        {
            // Error is raised when used memory comes within ErrorLimit MB of the limit; with a
            // 4096 MB limit and ErrorLimit 512, 3700 MB used exceeds 3584 MB, so the result is
            // Error.
            if (threshold.ErrorLimit > 0 && usedBytes > limitBytes - (threshold.ErrorLimit * Megabyte))
            {
                logText = "Error, the memory free is below the threshold of " + FormatBytes(threshold.ErrorLimit * Megabyte) +
                          " of the memory limit " + FormatBytes(limitBytes);
                return ResourceStatusCodeDto.Error;
            }

            if (threshold.WarningLimit > 0 && usedBytes > limitBytes - (threshold.WarningLimit * Megabyte))
            {
                logText = "Warning, the memory free is below the threshold of " + FormatBytes(threshold.WarningLimit * Megabyte) +
                          " of the memory limit " + FormatBytes(limitBytes);
                return ResourceStatusCodeDto.Warning;
            }
        }
        else if (threshold.EvaluationType == EvaluationType.Percent)
        {
            // Free percent is measured against RabbitMQ's memory limit; 3 GB used of 4 GB gives
            // 25%. A limit of zero yields 0%, which trips any positive quota.
            var freePercentValue = limitBytes > 0 ? 100 - (((double)usedBytes / limitBytes) * 100) : 0;

            // With 25% free, an ErrorQuota of 20 passes and a WarningQuota of 30 returns Warning.
            if (threshold.ErrorQuota > 0 && freePercentValue < threshold.ErrorQuota)
            {
                logText = $"Error, the memory free is below the threshold of {threshold.ErrorQuota}% of the RabbitMQ memory limit {FormatBytes(limitBytes)}";
                return ResourceStatusCodeDto.Error;
            }

            if (threshold.WarningQuota > 0 && freePercentValue < threshold.WarningQuota)
            {
                logText = $"Warning, the memory free is below the threshold of {threshold.WarningQuota}% of the RabbitMQ memory limit {FormatBytes(limitBytes)}";
                return ResourceStatusCodeDto.Warning;
            }
        }

        return ResourceStatusCodeDto.Ok;
    }

    private ResourceStatusCodeDto EvaluateQueue(RabbitMqQueueSnapshot queue, out string logText)
    {
        logText = string.Empty;
        var quota = queue.AppliedQuota;
        var messages = queue.Messages;
        long maxCapacity = 0;
        // The maximum length is only read when the metadata value is a boxed long; otherwise
        // capacity stays 0 and the percent checks are skipped.
        if (queue.Metadata != null && queue.Metadata.TryGetValue("maxLength", out var maxObj) && maxObj is long maxValue)
        {
            maxCapacity = maxValue;
        }

        // Message age is checked before the count limits and before the Disable check on the
        // quota, so an age breach returns Error or Warning even when count evaluation is disabled.
        // An ErrorTimeSpan or WarningTimeSpan of zero or null turns that age check off.
        if (queue.Messages > 0 && queue.OldestMessageAge != null && quota != null)
        {
            if (quota.ErrorTimeSpan != null && quota.ErrorTimeSpan != TimeSpan.Zero && queue.OldestMessageAge.Value > quota.ErrorTimeSpan.Value)
            {
                // Subtracting the age from the current time gives the time the oldest message
                // arrived; with the clock at 12:00 and an age of 90 minutes, that is 10:30 UTC.
                var messageOlderThreshold = _timeProvider.GetUtcNow() - queue.OldestMessageAge.Value;
                var thresholdString = FormatTimeSpanReadable(quota.ErrorTimeSpan.Value);

                logText = $"1st message on queue arrived at '{messageOlderThreshold:yyyy-MM-dd HH:mm:ss} UTC' and is older than error threshold {thresholdString}";
                return ResourceStatusCodeDto.Error;
            }

            if (quota.WarningTimeSpan != null && quota.WarningTimeSpan != TimeSpan.Zero && queue.OldestMessageAge.Value > quota.WarningTimeSpan.Value)
            {
                var messageOlderThreshold = _timeProvider.GetUtcNow() - queue.OldestMessageAge.Value;
                var thresholdString = FormatTimeSpanReadable(quota.WarningTimeSpan.Value);
                logText = $"1st message on queue arrived at '{messageOlderThreshold:yyyy-MM-dd HH:mm:ss} UTC' and is older than warning threshold {thresholdString}";
                return ResourceStatusCodeDto.Warning;
            }
        }

        // Count and percent evaluation need a quota; without one, or when it is Disable, only the
        // age checks above can fail a queue.
        if (quota == null || quota.EvaluationType == EvaluationType.Disable)
        {
            return ResourceStatusCodeDto.Ok;
        }

        if (quota.EvaluationType == EvaluationType.Fixed || quota.EvaluationType == EvaluationType.ComesFirst)
        {
            // A limit of zero still applies here, since only negative values turn it off; an
            // ErrorLimit of 0 with one message returns Error.
            if (quota.ErrorLimit >= 0 && messages > quota.ErrorLimit)
            {
                logText = $"The number of messages on the queue exceeds the error limit threshold of {quota.ErrorLimit}";
                return ResourceStatusCodeDto.Error;
            }

            // A count warning only records text and does not return, so under ComesFirst a percent
            // error below can still raise the result to Error.
            if (quota.WarningLimit >= 0 && messages > quota.WarningLimit && string.IsNullOrEmpty(logText))
            {
                logText = $"The number of messages on the queue exceeds the warning limit threshold of {quota.WarningLimit}";
            }
        }

        if (quota.EvaluationType == EvaluationType.Percent || quota.EvaluationType == EvaluationType.ComesFirst)
        {
            if (maxCapacity > 0)
            {
                // Fill level as a percent of the maximum length; 850 messages with a maxLength of
                // 1000 gives 85%, so an ErrorQuota of 90 passes and a WarningQuota of 80 records a
                // warning.
                var quotaUsed = ((double)messages / maxCapacity) * 100.0;
                if (quota.ErrorQuota > 0 && quotaUsed > quota.ErrorQuota)
                {
                    logText = $"The number of messages on the queue exceeds the error quota threshold of {quota.ErrorQuota}%";
                    return ResourceStatusCodeDto.Error;
                }

                // The empty-text condition keeps a count warning, which came first, from being
                // replaced by the quota warning text.
                if (quota.WarningQuota > 0 && quotaUsed > quota.WarningQuota && string.IsNullOrEmpty(logText))
                {
                    logText = $"The number of messages on the queue exceeds the warning quota threshold of {quota.WarningQuota}%";
                }
            }
        }

        // Any warning text recorded by the count or quota checks becomes the Warning status here.
        if (!string.IsNullOrEmpty(logText))
        {
            return ResourceStatusCodeDto.Warning;
        }

        return ResourceStatusCodeDto.Ok;
    }

    /// <summary>
    /// Every resource starts as Ok with ErrorCode 0 and empty texts, and the builders overwrite
    /// these fields as their checks run.
    /// </summary>
    private Resource CreateBaseResource(
        string name,
        int categoryId,
        string applicationName,
        string applicationDescription,
        DateTime deleteAfter) => new()
        {
            Name = name,
            Description = string.Empty,
            CategoryId = categoryId,
            Application = applicationName,
            ApplicationDescription = applicationDescription,
            StatusCode = ResourceStatusCodeDto.Ok,
            LogText = string.Empty,
            ErrorCode = 0,
            DeleteAfter = deleteAfter
        };

    /// <summary>
    /// Makes a resource's name distinct from those already in the list and from the optional extra
    /// names, appending " [n]" with the smallest n that is free.
    /// </summary>
    private static void EnsureUniqueName(List<Resource> resources, Resource resource, IReadOnlyCollection<string> otherNames = null)
    {
        // A snapshot of the current names is taken first, and each candidate is tested against it.
        var names = resources.Select(r => r.Name).ToList();
        if (otherNames != null)
        {
            names.AddRange(otherNames);
        }

        var original = resource.Name;
        var counter = 0;
        // The comparison ignores case; if "node1" and "NODE1 [1]" exist, a new "Node1" first
        // becomes "Node1 [1]", clashes again, and ends as "Node1 [2]".
        while (names.Any(name => string.Equals(name, resource.Name, StringComparison.OrdinalIgnoreCase)))
        {
            counter++;
            resource.Name = $"{original} [{counter}]";
        }

        if (counter > 0)
        {
            // A renamed resource's description is replaced entirely by this note, dropping any
            // description set earlier.
            resource.Description = $"Original name is: {original}. The [{counter}] was renamed by the system, since the monitored resources must be unique (case sensitive)";
        }
    }

    private static string FormatBytes(long bytes)
    {
        // Negative byte counts are shown as zero instead of a negative size.
        if (bytes < 0)
        {
            return "0 MB";
        }

        const double gigabyte = 1024.0 * 1024 * 1024;
        const double mega = 1024.0 * 1024;

        // One GiB or more is shown in GB, and anything smaller in MB, both with one decimal and
        // invariant culture; 1,610,612,736 bytes gives "1.5 GB" and 52,428,800 bytes gives "50.0
        // MB".
        if (bytes >= gigabyte)
        {
            var gb = bytes / gigabyte;
            return gb.ToString("N1", CultureInfo.InvariantCulture) + " GB";
        }

        var mb = bytes / mega;
        return mb.ToString("N1", CultureInfo.InvariantCulture) + " MB";
    }

    /// <summary>
    /// Ranks statuses by severity, with Error highest, then Unavailable, then Warning; every other
    /// status ranks 0.
    /// </summary>
    private static int GetSeverity(ResourceStatusCodeDto status) => status switch
    {
        ResourceStatusCodeDto.Error => 3,
        ResourceStatusCodeDto.Unavailable => 2,
        ResourceStatusCodeDto.Warning => 1,
        _ => 0
    };

    private static string FormatTimeSpanReadable(TimeSpan timeSpan)
    {
        var parts = new List<string>();

        // Only non-zero components are listed, from largest to smallest, with singular or plural
        // units.
        if (timeSpan.Days > 0)
        {
            parts.Add($"{timeSpan.Days} {(timeSpan.Days == 1 ? "day" : "days")}");
        }

        if (timeSpan.Hours > 0)
        {
            parts.Add($"{timeSpan.Hours} {(timeSpan.Hours == 1 ? "hour" : "hours")}");
        }

        if (timeSpan.Minutes > 0)
        {
            parts.Add($"{timeSpan.Minutes} {(timeSpan.Minutes == 1 ? "minute" : "minutes")}");
        }

        // Seconds are always added when nothing larger was, so a zero span reads "0 seconds".
        if (timeSpan.Seconds > 0 || parts.Count == 0)
        {
            parts.Add($"{timeSpan.Seconds} {(timeSpan.Seconds == 1 ? "second" : "seconds")}");
        }

        // At most the two largest components are kept; 1 day, 2 hours and 30 minutes reads "1 day
        // 2 hours".
        return parts.Count <= 2 ? string.Join(" ", parts) : parts[0] + " " + parts[1];
    }
}
