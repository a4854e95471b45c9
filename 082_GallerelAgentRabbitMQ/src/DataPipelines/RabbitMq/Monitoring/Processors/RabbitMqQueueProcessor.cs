/*
 * Turns RabbitMQ queue snapshot messages into monitored queue resources, one list per broker
 * configuration, and keeps the published Resources collection in step with them. ProcessAsync
 * sends each payload down one of three paths: the initial-collection marker, a batch of deletions,
 * or a full snapshot. A snapshot builds resources for the collected queues, filtered and given a
 * status from their state and quota, appends placeholders for queues that are expected but absent,
 * then merges them into Resources with ReplaceConfigurationResources. _resourcesByConfiguration
 * holds the list last merged for each configuration ID, and the next snapshot and the deletion
 * handling both depend on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.RabbitMQ.Services;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;
using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Processors;

public sealed class RabbitMqQueueProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    private readonly ILogger<RabbitMqQueueProcessor> _logger;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Per configuration ID, the exact Resource instances last merged into Resources. Replacement
    /// and removal match by reference, so this list must hold the same objects that were published.
    /// </summary>
    private readonly Dictionary<Guid, List<Resource>> _resourcesByConfiguration = new();

    public ResourceCollection Resources { get; } = new ResourceCollection();

    /// <summary>
    /// Set only when a payload flagged InitialCollectionComplete arrives; nothing in this class
    /// sets it back to false.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }

    public RabbitMqQueueProcessor(CategoryTypeService categoryTypes, IOptionsMonitor<AgentSettingsModel> settings, ILogger<RabbitMqQueueProcessor> logger, TimeProvider timeProvider)
    {
        this._categoryTypes = categoryTypes ?? throw new ArgumentNullException(nameof(categoryTypes));
        this._settings = settings ?? throw new ArgumentNullException(nameof(settings));
        this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // A null time provider falls back to the system clock. It is used only to turn the oldest
        // message age into an arrival timestamp.
        this._timeProvider = timeProvider ?? TimeProvider.System;
    }

    public SourceType HandledType => SourceType.RabbitMqQueue;

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var payload = message.MonitoringRabbitMqType;
        if (payload == null)
        {
            return Task.CompletedTask;
        }

        if (payload.InitialCollectionComplete)
        {
            // The marker payload carries no queue data; it only sets the flag.
            this.InitialProsessingComplete = true;
            return Task.CompletedTask;
        }

        // Process deletion events first (before Error/empty check so deletions are always handled)
        if (payload.DeletedResources is { Count: > 0 })
        {
            // A payload with deletions is handled only as a deletion batch, and any snapshot data
            // in it is ignored. Because this runs before the settings, configuration and error
            // checks, deletions still apply when those checks would skip the payload.
            this.ProcessDeletedResources(payload.ConfigurationId, payload.DeletedResources);
            return Task.CompletedTask;
        }

        this._logger.LogDebug("Processing RabbitMQ queue snapshot for broker '{BrokerName}'", payload.BrokerName);

        var settings = this._settings.CurrentValue;
        var monitoring = settings.Monitoring;
        if (monitoring == null)
        {
            this._logger.LogWarning("RabbitMQ monitoring settings not available; skipping queue payload for {Broker}.", payload.BrokerName);
            return Task.CompletedTask;
        }

        var configuration = monitoring.Brokers.FirstOrDefault(b => b.ConfigurationId == payload.ConfigurationId);
        // An unknown configuration leaves any resources already published for that ID in place.
        if (configuration == null)
        {
            this._logger.LogWarning("Received RabbitMQ queue snapshot for unknown configuration {ConfigurationId} ({Broker}).", payload.ConfigurationId, payload.BrokerName);
            return Task.CompletedTask;
        }

        var collected = payload.CollectedData;
        // On a missing snapshot or a collection error, the previously published resources for this
        // configuration are left untouched rather than cleared.
        if (collected == null || collected.Error != null)
        {
            return Task.CompletedTask;
        }

        var newResources = this.BuildQueueResources(collected, configuration);
        this._logger.LogDebug("Built {Count} queue resources for broker '{BrokerName}'", newResources.Count, payload.BrokerName);

        // Build missing queue resources and merge into the queue resources list
        var missingResources = this.BuildMissingQueueResources(collected, configuration, newResources.Select(r => r.Name).ToList());
        // Placeholders are appended after the collected queues, and their names were made unique
        // against those queue names.
        newResources.AddRange(missingResources);

        // On the first snapshot for a configuration there is no previous list, so every new
        // resource is appended to Resources.
        var previous = this._resourcesByConfiguration.GetValueOrDefault(payload.ConfigurationId) ?? [];

        RabbitMqProcessorUtilities.ReplaceConfigurationResources(this.Resources, previous, newResources);

        // Must follow the merge so that the next snapshot or deletion batch works against the
        // instances now in Resources.
        this._resourcesByConfiguration[payload.ConfigurationId] = newResources;
        this._logger.LogDebug("Updated queue resources for '{BrokerName}': {Count} total queues", payload.BrokerName, newResources.Count);
        return Task.CompletedTask;
    }

    private void ProcessDeletedResources(Guid configurationId, IReadOnlyList<RabbitMqDeletedResource> deletedResources)
    {
        this._logger.LogDebug("Processing {Count} deleted queue resources for configuration {ConfigurationId}", deletedResources.Count, configurationId);

        // Deletions for a configuration that has never had a snapshot are dropped.
        if (!this._resourcesByConfiguration.TryGetValue(configurationId, out var trackedResources))
        {
            return;
        }

        // Process queue deletions
        foreach (var deletion in deletedResources.Where(d => d.SourceType == SourceType.RabbitMqQueue))
        {
            // Builds the name the same way as BuildQueueResources: a "/" or null vhost gives the
            // bare name, otherwise vhost "sales" and queue "orders" give "sales/orders". The match
            // uses ==, so it is case-sensitive, and a name renamed to "orders [1]" is not matched.
            var resourceName = deletion.VirtualHost == "/" || deletion.VirtualHost == null ? deletion.ResourceName : deletion.VirtualHost + "/" + deletion.ResourceName;
            var removedCount = RabbitMqProcessorUtilities.RemoveConfigurationResources(this.Resources, trackedResources, r => r.Name == resourceName);
            if (removedCount > 0)
            {
                this._logger.LogInformation("Removed deleted queue resource: {ResourceName}", resourceName);
            }
        }
    }

    private List<Resource> BuildQueueResources(RabbitMqCollectedData collected, RabbitMqBrokerSettings configuration)
    {
        var resources = new List<Resource>();
        var applicationName = configuration.Name;
        var applicationDescription = configuration.Description ?? string.Empty;
        // Without broker data every node counts as inactive, so a down queue's message blames its
        // node.
        var activeClusterNodes = collected.Broker?.ActiveNodes ?? new List<string>();

        // Ordering by name keeps the " [N]" suffixes on duplicate names the same from one snapshot
        // to the next, so the merge keeps replacing the same entries in place.
        foreach (var queue in collected.Queues.OrderBy(q => q.Name))
        {
            // Check if queue should be excluded based on filters
            var shouldExclude = configuration.ExcludeFilters.Any(filter =>
                filter.Enabled && Regex.IsMatch(queue.Name, filter.Filter));

            // Each enabled filter is a regular expression tested against the bare queue name, not
            // the vhost-prefixed one, and it matches anywhere in the name unless the pattern is
            // anchored.
            if (shouldExclude)
            {
                this._logger.LogDebug("Excluded queue '{QueueName}' due to filter match", queue.Name);
                continue;
            }

            var logText = string.Empty;
            var statusCode = ResourceStatusCodeDto.OK;

            // Only a string state of exactly "down" sets Error. The message names the hosting node
            // only when that node is absent from the active node list.
            if (queue.Metadata != null && queue.Metadata.TryGetValue("state", out var stateValue)
                && stateValue is string stateStr && stateStr == "down")
            {
                statusCode = ResourceStatusCodeDto.Error;
                if (queue.Metadata.TryGetValue("node", out var nodeValue)
                    && nodeValue is string queueNode)
                {
                    var isActiveNode = activeClusterNodes.Any(n => string.Equals(n, queueNode, StringComparison.OrdinalIgnoreCase));
                    logText = !isActiveNode
                        ? $"Queue is down due to the state of the node '{queueNode}'"
                        : "Queue is down";
                }
                else
                {
                    logText = "Queue is down";
                }
            }

            var resourceName = queue.VirtualHost == "/" || queue.VirtualHost == null ? queue.Name : queue.VirtualHost + "/" + queue.Name;

            var resource = RabbitMqProcessorUtilities.CreateBaseResource(resourceName, this._categoryTypes.RabbitMqQueue.CategoryId, applicationName, applicationDescription);
            resource.StatusCode = statusCode;
            resource.LogText = logText;
            resource.Description = RabbitMqProcessorUtilities.BuildQueueDescription(queue);

            // Ensure unique name
            RabbitMqProcessorUtilities.EnsureUniqueName(resources, resource);

            // Evaluate quotas if available
            if (resource.StatusCode == ResourceStatusCodeDto.OK)
            {
                // Quota evaluation runs only for queues that are still OK, so a down queue keeps
                // its state message. An exception turns the queue Error with the exception message
                // as its log text, and the queue is still reported.
                try
                {
                    resource.StatusCode = this.EvaluateQueue(queue, out logText);
                    resource.LogText = logText;
                }
                catch (Exception ex)
                {
                    this._logger.LogError(ex, "Problem evaluating queue {QueueName}", queue.Name);
                    resource.StatusCode = ResourceStatusCodeDto.Error;
                    resource.LogText = ex.Message;
                }
            }

            // Any non-OK status, Warning included, gives ErrorCode 1.
            resource.ErrorCode = resource.StatusCode != ResourceStatusCodeDto.OK ? 1 : 0;
            resources.Add(resource);
        }

        return resources;
    }

    /// <summary>
    /// Creates an Unavailable resource, with ErrorCode 1, for each expected queue that is absent
    /// from the collected queues. Names are made unique against both each other and the collected
    /// queue names.
    /// </summary>
    private List<Resource> BuildMissingQueueResources(RabbitMqCollectedData collected, RabbitMqBrokerSettings configuration, IReadOnlyCollection<string> existingQueueNames)
    {
        var resources = new List<Resource>();
        var applicationName = configuration.Name;
        var applicationDescription = configuration.Description ?? string.Empty;

        foreach (var missing in collected.MissingQueues)
        {
            var resourceName = missing.VirtualHost == "/" || missing.VirtualHost == null ? missing.Name : missing.VirtualHost + "/" + missing.Name;

            var resource = RabbitMqProcessorUtilities.CreateBaseResource(resourceName, this._categoryTypes.RabbitMqQueue.CategoryId, applicationName, applicationDescription);
            resource.StatusCode = ResourceStatusCodeDto.Unavailable;
            resource.LogText = "This specifically monitored queue was not found in the list of queues to monitor";
            resource.ErrorCode = 1;

            // Ensure unique name
            RabbitMqProcessorUtilities.EnsureUniqueName(resources, resource, existingQueueNames);

            resources.Add(resource);
        }

        return resources;
    }

    private ResourceStatusCodeDto EvaluateQueue(RabbitMqQueueSnapshot queue, out string logText)
    {
        logText = string.Empty;
        var quota = queue.AppliedQuota;
        var currentMessages = queue.Messages;
        // Stays 0 unless the metadata holds a long value, and 0 turns off the percentage checks
        // further down.
        var maxLength = 0L;

        // Extract maxLength from metadata
        if (queue.Metadata != null && queue.Metadata.TryGetValue("maxLength", out var maxLengthValue) && maxLengthValue is long ml)
        {
            maxLength = ml;
        }

        // Check oldest message age thresholds
        if (quota != null && queue is { Messages: > 0 } && queue.OldestMessageAge != null)
        {
            // Age thresholds are checked before the evaluation type, so they apply even when the
            // type is NotDefined. They need at least one message and a known age, and a null or
            // zero threshold is skipped. For example, with an error threshold of 1 hour, a warning
            // threshold of 10 minutes and an oldest age of 30 minutes, this returns Warning at
            // once and the count checks never run.
            if (quota.ErrorTimeSpan.HasValue && quota.ErrorTimeSpan != TimeSpan.Zero && queue.OldestMessageAge.Value > quota.ErrorTimeSpan.Value)
            {
                // Arrival time is the current UTC time minus the oldest message's age.
                var oldestTime = this._timeProvider.GetUtcNow() - queue.OldestMessageAge.Value;
                var ageText = RabbitMqProcessorUtilities.FormatTimeSpanReadable(quota.ErrorTimeSpan.Value);
                logText = $"1st message on queue arrived at '{oldestTime:yyyy-MM-dd HH:mm:ss} UTC' and is older than error threshold {ageText}";
                return ResourceStatusCodeDto.Error;
            }

            if (quota.WarningTimeSpan.HasValue && quota.WarningTimeSpan != TimeSpan.Zero && queue.OldestMessageAge.Value > quota.WarningTimeSpan.Value)
            {
                var oldestTime = this._timeProvider.GetUtcNow() - queue.OldestMessageAge.Value;
                var ageText = RabbitMqProcessorUtilities.FormatTimeSpanReadable(quota.WarningTimeSpan.Value);
                logText = $"1st message on queue arrived at '{oldestTime:yyyy-MM-dd HH:mm:ss} UTC' and is older than warning threshold {ageText}";
                return ResourceStatusCodeDto.Warning;
            }
        }

        // No quota to evaluate
        if (quota == null || quota.EvaluationType == EvaluationType.NotDefined)
        {
            return ResourceStatusCodeDto.OK;
        }

        // Evaluate fixed limits
        if (quota.EvaluationType == EvaluationType.Fixed || quota.EvaluationType == EvaluationType.ComesFirst)
        {
            // A negative limit turns the check off, and the comparison is strict: a limit of 100
            // with 100 messages passes, while 101 messages gives Error.
            if (quota.ErrorLimit >= 0 && currentMessages > quota.ErrorLimit)
            {
                logText = $"The number of messages on the queue exceeds the error limit threshold of {quota.ErrorLimit}";
                return ResourceStatusCodeDto.Error;
            }

            // Exceeding the warning limit only records text and does not return. Under ComesFirst
            // the percentage error check can still raise the result to Error.
            if (quota.WarningLimit >= 0 && currentMessages > quota.WarningLimit)
            {
                if (string.IsNullOrEmpty(logText))
                {
                    logText = $"The number of messages on the queue exceeds the warning limit threshold of {quota.WarningLimit}";
                }
            }
        }

        // Evaluate percentage-based quotas
        if (quota.EvaluationType == EvaluationType.Percent || quota.EvaluationType == EvaluationType.ComesFirst)
        {
            if (maxLength > 0)
            {
                // Example: 750 messages with maxLength 1000 gives 75%. With ErrorQuota 80 and
                // WarningQuota 70, only the warning quota is exceeded. A quota of 0 or less turns
                // that check off.
                var percentage = (double)currentMessages / maxLength * 100;

                if (quota.ErrorQuota > 0 && percentage > quota.ErrorQuota)
                {
                    logText = $"The number of messages on the queue exceeds the error quota threshold of {quota.ErrorQuota}%";
                    return ResourceStatusCodeDto.Error;
                }

                if (quota.WarningQuota > 0 && percentage > quota.WarningQuota)
                {
                    // Keeps the fixed-limit warning text if one was already recorded, so the first
                    // warning found is the one reported.
                    if (string.IsNullOrEmpty(logText))
                    {
                        logText = $"The number of messages on the queue exceeds the warning quota threshold of {quota.WarningQuota}%";
                    }
                }
            }
        }

        // The result is Warning exactly when some warning text was recorded, otherwise OK.
        return !string.IsNullOrEmpty(logText) ? ResourceStatusCodeDto.Warning : ResourceStatusCodeDto.OK;
    }
}
