using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring;

/// <summary>
/// Evaluates Service Bus Topic state from monitoring messages and stores Resource observations.
/// </summary>
/// <param name="categoryTypes">The category type lookup service.</param>
/// <param name="logger">The logger.</param>
public class ServiceBusTopicProcessor(CategoryTypeService categoryTypes, ILogger<ServiceBusTopicProcessor> logger) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Resources outlives single calls. Every message builds a fresh Resource and replaces the
    /// stored one by Name and Application, so no earlier status carries into the next evaluation.
    /// </summary>
    private readonly CategoryTypeService _categoryTypes = categoryTypes;
    private readonly ILogger<ServiceBusTopicProcessor> _logger = logger;

    /// <summary>Indicates whether the initial collection cycle has completed.</summary>
    public bool InitialProsessingComplete { get; private set; }

    /// <summary>Gets the collected Resources resulting from processed monitoring messages.</summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Gets the source type handled by this processor.
    /// </summary>
    public SourceType HandledType => SourceType.MonitoringServiceBusTopic;

    /// <summary>
    /// Processes an incoming <see cref="MonitorUnionType"/> for Service Bus Topic monitoring.
    /// </summary>
    /// <param name="message">The message to process.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var monitoringMessage = message.MonitoringServiceBusTopicType;
        if (monitoringMessage is null)
        {
            // Skip processing if no Service Bus Topic specific monitoring type is defined
            return Task.CompletedTask;
        }

        // The completion marker is checked first because it names no topic to evaluate. It only
        // sets InitialProsessingComplete, and nothing here sets it back to false.
        if (monitoringMessage.InitialCollectionComplete)
        {
            InitialProsessingComplete = true;

            _logger.LogDebug(
              "Initial collection complete for Service Bus Topics");

            return Task.CompletedTask;
        }

        // Deletion wins over every other flag on the same message. A delete for an unknown topic
        // removes nothing but is still logged.
        if (monitoringMessage.Delete)
        {
            HandleResourceDeletion(monitoringMessage.TopicName, monitoringMessage.ApplicationName);

            _logger.LogDebug(
                "Removed topic '{TopicName}' Resource in {ApplicationName} after the collector reported it deleted",
                monitoringMessage.TopicName,
                monitoringMessage.ApplicationName);

            return Task.CompletedTask;
        }

        // A missing topic is stored as UNAVAILABLE with no health checks, since there are no facts
        // to evaluate.
        if (monitoringMessage.IsMissing)
        {
            var missingResource = CreateResource(
                monitoringMessage.TopicName,
                monitoringMessage.ApplicationName,
                0,
                _categoryTypes.ServiceBusTopic.CategoryId,
                monitoringMessage.Description,
                ResourceStatusCodeDto.UNAVAILABLE,
                "This specifically monitored Topic could not be found. It may have been removed, or the configuration or access rights may need review.");

            AddOrUpdate(missingResource);

            return Task.CompletedTask;
        }

        var resource = CreateResource(
            monitoringMessage.TopicName,
            monitoringMessage.ApplicationName,
            0,
            _categoryTypes.ServiceBusTopic.CategoryId,
            monitoringMessage.Description);

        // A collection error also ends evaluation. The collector's text becomes LogText as it
        // stands, and the status is UNAVAILABLE.
        if (!string.IsNullOrEmpty(monitoringMessage.CollectionError))
        {
            resource.StatusCode = ResourceStatusCodeDto.UNAVAILABLE;
            resource.LogText = monitoringMessage.CollectionError;
            AddOrUpdate(resource);
            return Task.CompletedTask;
        }

        // The else-if chain stops at the first match, in this order: disabled, no subscriptions,
        // no active subscriptions, then dead letters. A dead-letter WARNING carries into the quota
        // checks below, where its text may be overwritten.
        if (monitoringMessage.IsDisabled)
        {
            // Disabled topics are immediate errors
            resource.StatusCode = ResourceStatusCodeDto.ERROR;
            resource.LogText = "The topic is currently disabled.";
        }
        else if (monitoringMessage.SubscriptionCount == 0)
        {
            // No subscriptions means messages sent to the topic will be silently discarded
            resource.StatusCode = ResourceStatusCodeDto.ERROR;
            resource.LogText =
                "Configuration issue: No subscriptions found. Messages sent to this topic will be lost immediately.";
        }
        else if (monitoringMessage.ActiveSubscriptionCount == 0)
        {
            // All subscriptions are inactive - forwarding rules are disabled
            resource.StatusCode = ResourceStatusCodeDto.ERROR;
            resource.LogText =
                "Configuration issue: All subscriptions are inactive. Forwarding rules are disabled, risking message loss due to TTL expiration.";
        }
        else if (monitoringMessage.SubscriptionsContainsDeadLetterMessages == ResourceStatusCodeDto.WARNING)
        {
            // Warning-level dead-letter messages (outside acknowledge timestamp)
            resource.StatusCode = ResourceStatusCodeDto.WARNING;
            resource.LogText = "Dead letter messages detected, but all messages are older than the acknowledge timestamp.";
        }
        else if (monitoringMessage.SubscriptionsContainsDeadLetterMessages == ResourceStatusCodeDto.ERROR)
        {
            // New dead-letter messages after the acknowledge timestamp - require attention
            resource.StatusCode = ResourceStatusCodeDto.ERROR;
            resource.LogText = "Dead-lettered messages detected in one or more subscriptions.";
        }

        // If topic is already in ERROR state from the checks above, skip quota checks and return early
        if (resource.StatusCode == ResourceStatusCodeDto.ERROR)
        {
            AddOrUpdate(resource);
            return Task.CompletedTask;
        }

        // Evaluate quota
        var timeLimit = monitoringMessage.TopicThresholds;
        // A null threshold makes this comparison false and falls to the branch below. A non-null
        // threshold with another evaluation type skips the quota checks and keeps the current
        // status.
        if (timeLimit?.EvaluationType == Gallerel.Agent.MessageQueue.Settings.EvaluationType.Percent)
        {
            // Skip evaluation when only the ignore timestamp is set and no quotas are configured
            var onlyIgnoreDateTimeUtcSet = monitoringMessage.OnlyIgnoreDateTimeUtcSet ?? false;
            var skipEvaluation = onlyIgnoreDateTimeUtcSet && timeLimit.ErrorQuota == 0 && timeLimit.WarningQuota == 0;

            if (skipEvaluation)
            {
                _logger.LogDebug(
                    "Skipping topic quota evaluation for '{Topic}' due to OnlyIgnoreDateTimeUtcSet flag.",
                    monitoringMessage.TopicName);
            }
            else
            {
                // The check is strictly above the quota's share of the maximum size. Example:
                // 943,718,400 bytes is 900 MB; with MaxSizeInMegabytes 1024 and ErrorQuota 80 the
                // limit is 819.2 MB, so the topic is ERROR. A quota of 0 disables its check.
                if (timeLimit.ErrorQuota > 0 && (monitoringMessage.SizeInBytes / 1024f / 1024f > (timeLimit.ErrorQuota / 100f) * monitoringMessage.MaxSizeInMegabytes))
                {
                    resource.StatusCode = ResourceStatusCodeDto.ERROR;
                    resource.LogText = "Error: The allocated size exceeds the configured error quota threshold.";
                }

                // This runs only when the error quota did not fire, so ERROR is never downgraded.
                // A WARNING here replaces a dead-letter warning text.
                if (timeLimit.WarningQuota > 0 && resource.StatusCode != ResourceStatusCodeDto.ERROR && (monitoringMessage.SizeInBytes / 1024f / 1024f > (timeLimit.WarningQuota / 100f) * monitoringMessage.MaxSizeInMegabytes))
                {
                    resource.StatusCode = ResourceStatusCodeDto.WARNING;
                    resource.LogText = "Warning: The allocated size exceeds the configured warning quota threshold.";
                }
            }
        }
        else if (timeLimit is null)
        {
            _logger.LogWarning(
              "No Specific nor Default Topic Thresholds configured for the Application '{ApplicationName}'",
              message.MonitoringServiceBusTopicType?.ApplicationName);

            // Missing thresholds alone raise an OK topic to WARNING and replace any dead-letter
            // warning text.
            resource.StatusCode = ResourceStatusCodeDto.WARNING;
            resource.LogText = "Warning: No Specific nor Default Topic Thresholds configured for this Application.";
        }

        AddOrUpdate(resource);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Creates a new <see cref="Resource"/> instance with the specified parameters.
    /// </summary>
    /// <param name="name">The name of the resource.</param>
    /// <param name="application">The application name.</param>
    /// <param name="errorCode">The error code (reserved, passed as 0).</param>
    /// <param name="categoryId">The category identifier.</param>
    /// <param name="description">The resource description.</param>
    /// <param name="statusCode">The initial status code, defaults to <see cref="ResourceStatusCodeDto.OK"/>.</param>
    /// <param name="logText">Optional initial log text.</param>
    /// <returns>The newly created <see cref="Resource"/>.</returns>
    private Resource CreateResource(
        string name,
        string application,
        int errorCode,
        int categoryId,
        string description = "",
        ResourceStatusCodeDto statusCode = ResourceStatusCodeDto.OK,
        string logText = "")
    {
        return new Resource
        {
            Name = name,
            CategoryId = categoryId,
            Application = application,
            ApplicationDescription = description,
            StatusCode = statusCode,
            LogText = logText,
            ErrorCode = errorCode
        };
    }

    /// <summary>
    /// Adds the provided <paramref name="resource"/> to <see cref="Resources"/> or replaces an existing matching entry.
    /// </summary>
    /// <param name="resource">The resource to add or update.</param>
    private void AddOrUpdate(Resource resource)
    {
        // Existence is read before the replace so the log can say whether an entry was already
        // there. Names and applications compare ordinally and case-sensitively.
        var resourceExists = Resources.Any(r => r.Name == resource.Name && r.Application == resource.Application);
        var actionText = resourceExists ? "updated" : "added";

        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);

        _logger.LogDebug("Processed topic '{Name}' in {Application} ({Action}) with status {StatusCode}: '{LogText}'",
            resource.Name, resource.Application, actionText, resource.StatusCode, resource.LogText);
    }

    /// <summary>
    /// Removes matching resources from the resource collection when the collector reports deletion.
    /// </summary>
    private void HandleResourceDeletion(string name, string application)
    {
        // Every entry with the same key is removed; nothing happens when none match.
        Resources.RemoveAll(r => r.Name == name && r.Application == application);
    }
}
