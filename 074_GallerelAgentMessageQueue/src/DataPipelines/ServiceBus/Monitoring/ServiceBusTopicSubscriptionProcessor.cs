using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Agent.MessageQueue.Settings;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring;

/// <summary>
/// Evaluates Service Bus Topic Subscription state and per-message details from monitoring messages and stores them as Resource observations.
/// </summary>
/// <param name="categoryTypes">The category type lookup service.</param>
/// <param name="logger">The logger.</param>
/// <param name="serviceBusHelpers">Helpers for evaluating Service Bus properties.</param>
public class ServiceBusTopicSubscriptionProcessor(CategoryTypeService categoryTypes, ILogger<ServiceBusTopicSubscriptionProcessor> logger, ServiceBusHelper serviceBusHelpers) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Each message produces a fresh Resource keyed by "Topic/Subscription" plus application. The
    /// delete, missing and normal paths must all build that key the same way, or a delete misses
    /// its entry.
    /// </summary>
    private readonly CategoryTypeService _categoryTypes = categoryTypes;
    private readonly ILogger<ServiceBusTopicSubscriptionProcessor> _logger = logger;
    private readonly ServiceBusHelper _serviceBusHelper = serviceBusHelpers;

    /// <summary>Indicates whether the initial collection cycle has completed.</summary>
    public bool InitialProsessingComplete { get; private set; }

    /// <summary>Gets the collected Resources resulting from processed monitoring messages.</summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Gets the source type handled by this processor.
    /// </summary>
    public SourceType HandledType => SourceType.MonitoringServiceBusTopicSubscription;

    /// <summary>
    /// Processes an incoming <see cref="MonitorUnionType"/> for Service Bus Topic Subscription monitoring.
    /// </summary>
    /// <param name="message">The message to process.</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var monitoringMessage = message.MonitoringServiceBusTopicSubscriptionType;
        if (monitoringMessage is null)
        {
            // Skip processing if no Service Bus Topic Subscription specific monitoring type is defined
            return Task.CompletedTask;
        }

        // Checked first because the completion marker names no subscription.
        if (monitoringMessage.InitialCollectionComplete)
        {
            InitialProsessingComplete = true;
            _logger.LogDebug(
              "Initial collection complete for Service Bus Topic Subscriptions");
            return Task.CompletedTask;
        }

        if (monitoringMessage.Delete)
        {
            // This uses the same "Topic/Subscription" key as CreateResource below; any other form
            // would leave the stored entry in place.
            HandleResourceDeletion($"{monitoringMessage.TopicName}/{monitoringMessage.SubscriptionName}", monitoringMessage.ApplicationName);

            _logger.LogDebug(
                "Removed topic subscription '{TopicName}/{SubscriptionName}' Resource in {ApplicationName} after the collector reported it deleted",
                monitoringMessage.TopicName,
                monitoringMessage.SubscriptionName,
                monitoringMessage.ApplicationName);

            return Task.CompletedTask;
        }

        if (monitoringMessage.IsMissing)
        {
            var missingResource = CreateResource(
                $"{monitoringMessage.TopicName}/{monitoringMessage.SubscriptionName}",
                monitoringMessage.ApplicationName,
                0,
                _categoryTypes.ServiceBusTopicSubscription.CategoryId,
                monitoringMessage.Description,
                ResourceStatusCodeDto.UNAVAILABLE,
                "This specifically monitored Topic Subscription could not be found. It may have been removed, or the configuration or access rights may need review.");

            AddOrUpdate(missingResource);

            return Task.CompletedTask;
        }

        var resource = CreateResource(
            $"{monitoringMessage.TopicName}/{monitoringMessage.SubscriptionName}",
            monitoringMessage.ApplicationName,
            0,
            _categoryTypes.ServiceBusTopicSubscription.CategoryId,
            monitoringMessage.Description);

        // A collection error ends evaluation with UNAVAILABLE and the collector's text.
        if (!string.IsNullOrEmpty(monitoringMessage.CollectionError))
        {
            resource.StatusCode = ResourceStatusCodeDto.UNAVAILABLE;
            resource.LogText = monitoringMessage.CollectionError;
            AddOrUpdate(resource);
            return Task.CompletedTask;
        }

        // Disabled sets ERROR but does not return. A missing forward target below can replace the
        // text, and the early return further down stores the result.
        if (monitoringMessage.EntityStatus == Models.EntityStatus.Disabled)
        {
            resource.StatusCode = ResourceStatusCodeDto.ERROR;
            resource.LogText = "Subscription is disabled";
        }

        // Check if forward exists, not necessarily a quota or threshold issue
        if (!string.IsNullOrEmpty(monitoringMessage.ForwardTo) && !monitoringMessage.ForwardToTargetExists)
        {
            // A missing "forward to" target takes precedence over a missing dead-letter target, so
            // only one is reported even when both are absent.
            resource.StatusCode = ResourceStatusCodeDto.ERROR;
            resource.LogText = $"Invalid configuration, the Queue or Topic '{monitoringMessage.ForwardTo}' does not exist. Property: 'Forward to'";
        }
        else if (!string.IsNullOrEmpty(monitoringMessage.ForwardDeadLetteredMessagesTo) && !monitoringMessage.ForwardDeadLetterTargetExists)
        {
            resource.StatusCode = ResourceStatusCodeDto.ERROR;
            resource.LogText = $"Invalid configuration, the Queue or Topic '{monitoringMessage.ForwardDeadLetteredMessagesTo}' does not exist. Property: 'Forward dead-letter result to'"; ;
        }

        // Check if dead letter queue have messages and "forward dead letter messages to" exists.
        if (ServiceBusForwarderEvaluator.TryEvaluateDeadLetterForwarder(
            resource,
            monitoringMessage.ForwardDeadLetteredMessagesTo,
            monitoringMessage.DeadLetterMessageCount,
            "topic subscription size"))
        {
            // When the dead-letter forwarder evaluator returns true, the resource is stored as
            // that evaluator left it and no later checks run.
            AddOrUpdate(resource);

            return Task.CompletedTask;
        }

        // Behaviour expectations for dead letter messages:
        // - If monitoringMessage.IgnoreDateTimeUtc has a datetime and there are no new dead lettered messages (NewDeadLetteredMessagesExist == false) → WARNING.
        // - If monitoringMessage.IgnoreDateTimeUtc has a datetime and there are new dead lettered messages (NewDeadLetteredMessagesExist == true) → ERROR.
        // - In all other cases (no ignore datetime or deadLettered count is 0) → unchanged.
        if (monitoringMessage.DeadLetterMessageCount > 0 && resource.StatusCode != ResourceStatusCodeDto.ERROR)
        {
            // This is reached only with dead letters and no ERROR yet. Without an ignore
            // timestamp, the default arm below gives ERROR whatever NewDeadLetteredMessagesExist
            // says. With a timestamp, new dead letters give ERROR and older ones give WARNING. The
            // forwarding hint is added only when a dead-letter target is configured.
            var deadLetterMsg = string.IsNullOrWhiteSpace(monitoringMessage.ForwardDeadLetteredMessagesTo)
                ? $"Dead letter messages in Topic Subscription"
                : $"Dead letter messages in Topic Subscription; there may be a temporary issue with the 'Forward Dead Lettered Messages To' entity. Please ensure the target entity exists, is not disabled, is available and accessible, and that there are no quota limits or maximum topic subscription size exceeded";

            (resource.StatusCode, resource.LogText) = (monitoringMessage.IgnoreDateTimeUtc.HasValue, monitoringMessage.NewDeadLetteredMessagesExist) switch
            {
                (true, false) => (ResourceStatusCodeDto.WARNING, "Dead letter messages detected, but all messages are older than the acknowledge timestamp."),
                (true, true) => (ResourceStatusCodeDto.ERROR, deadLetterMsg + "; New dead-lettered messages received after the acknowledge timestamp."),
                _ => (ResourceStatusCodeDto.ERROR, deadLetterMsg)
            };
        }

        // If resource is already in ERROR state from the first checks, skip quota checks and return early
        if (resource.StatusCode == ResourceStatusCodeDto.ERROR)
        {
            // Every ERROR so far ends here, so the quota, forwarder, age, depth and delivery count
            // checks are never applied on top of it.
            AddOrUpdate(resource);
            return Task.CompletedTask;
        }

        var timeLimit = monitoringMessage.TimeLimit;
        // Both Percent and ComesFirst evaluate size quotas. Example: 524,288,000 bytes is 500 MB;
        // with MaxSizeInMegabytes 1024 and WarningQuota 40 the limit is 409.6 MB, so the result is
        // WARNING unless the error quota already fired.
        if (timeLimit.EvaluationType == Gallerel.Agent.MessageQueue.Settings.EvaluationType.Percent || timeLimit.EvaluationType == Gallerel.Agent.MessageQueue.Settings.EvaluationType.ComesFirst)
        {
            if (timeLimit.ErrorQuota > 0 && (monitoringMessage.SizeInBytes / 1024f / 1024f > (timeLimit.ErrorQuota / 100f) * monitoringMessage.MaxSizeInMegabytes))
            {
                resource.StatusCode = ResourceStatusCodeDto.ERROR;
                resource.LogText = "Quota exceeded, the allocated size is above the configured error threshold";
            }

            if (timeLimit.WarningQuota > 0 && resource.StatusCode != ResourceStatusCodeDto.ERROR && (monitoringMessage.SizeInBytes / 1024f / 1024f > (timeLimit.WarningQuota / 100f) * monitoringMessage.MaxSizeInMegabytes))
            {
                resource.StatusCode = ResourceStatusCodeDto.WARNING;
                resource.LogText = "Quota exceeded, the allocated size is above the configured warning threshold";
            }
        }

        // A Stop outcome stores the resource as the forwarder evaluator left it and skips message
        // age, depth and delivery count.
        if (ServiceBusForwarderEvaluator.EvaluateActiveForwarder(
            resource,
            monitoringMessage.ForwardTo,
            monitoringMessage.ActiveMessageCount,
            "topic subscription size",
            timeLimit.AutoForwardLevel) == ForwardEvaluationOutcome.Stop)
        {
            AddOrUpdate(resource);
            return Task.CompletedTask;
        }

        // Evaluate messages
        if (resource.StatusCode != ResourceStatusCodeDto.ERROR)
        {
            var status = _serviceBusHelper.EvaluateMessages(
                timeLimit,
                monitoringMessage.OldestMessageEnqueuedTimeUtc,
                monitoringMessage.ActiveMessageCount,
                out string logText,
                "Threshold {0}; the age of the oldest message is higher than the threshold of {1}",
                "{0}: the message depth is higher than the threshold value of {1} messages.",
                timeLimit.EvaluationType);

            // A WARNING is replaced only by an ERROR from the helper. An OK takes the helper's
            // status and text outright, even when that status is also OK. Any other status that
            // reaches here throws; ERROR is kept out by the guard above.
            switch (resource.StatusCode)
            {
                case ResourceStatusCodeDto.WARNING:
                    if (status == ResourceStatusCodeDto.ERROR)
                    {
                        (resource.StatusCode, resource.LogText) = (status, logText);
                    }
                    else
                    {
                        resource.StatusCode = resource.StatusCode;
                        resource.LogText = resource.LogText;
                    }
                    break;

                case ResourceStatusCodeDto.OK:
                    (resource.StatusCode, resource.LogText) = (status, logText);
                    break;
                case ResourceStatusCodeDto.ERROR:
                // State would not be ergo in error when code arrives here
                default:
                    throw new InvalidOperationException("Resource cannot already be in ERROR state at this point.");
            }
        }

        if (resource.StatusCode != ResourceStatusCodeDto.ERROR)
        {
            // Evaluate DeliveryCount of the oldest message (only if quota exceeded or no quota)
            if (monitoringMessage.OldestMessageDeliveryCount is not null)
            {
                var deliveryCountStatus = _serviceBusHelper.EvaluateDeliveryCount(timeLimit, (int)monitoringMessage.OldestMessageDeliveryCount, out string deliveryCountText);
                // This compares numeric enum values, so it relies on ResourceStatusCodeDto values
                // rising with severity. Delivery count can raise the status but never lower it.
                if ((int)deliveryCountStatus > (int)resource.StatusCode)
                {
                    resource.StatusCode = deliveryCountStatus;
                    if (!string.IsNullOrEmpty(resource.LogText))
                    {
                        // The exact, case-sensitive phrase "Delivery count" is removed from the
                        // helper text, which is then trimmed and lowercased. The result goes
                        // before any existing text, separated by CRLF.
                        resource.LogText = "The oldest message has a delivery count which " + deliveryCountText.Replace("Delivery count", "").Trim().ToLower() + "\r\n" + resource.LogText;
                    }
                    else
                    {
                        resource.LogText = "The oldest message has a delivery count which " + deliveryCountText.Replace("Delivery count", "").Trim().ToLower();
                    }
                }
            }
        }

        // SpecificTopicSubscription is tested before SpecificTopic, so a threshold that matches
        // both is logged under SpecificTopicSubscription.
        _logger.LogDebug(
            "Evaluated topic subscription '{TopicName}/{SubscriptionName}' in {ApplicationName} using '{TimeLimit}' thresholds",
            monitoringMessage.TopicName,
            monitoringMessage.SubscriptionName,
            monitoringMessage.ApplicationName,
            timeLimit is SpecificTopicSubscription ? nameof(SpecificTopicSubscription) : timeLimit is SpecificTopic ? nameof(SpecificTopic) : "Default values");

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
        var resourceExists = Resources.Any(r => r.Name == resource.Name && r.Application == resource.Application);
        var actionText = resourceExists ? "updated" : "added";

        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);

        _logger.LogDebug("Processed topic subscription '{Name}' in {Application} ({Action}) with status {StatusCode}: '{LogText}'",
            resource.Name, resource.Application, actionText, resource.StatusCode, resource.LogText);
    }

    /// <summary>
    /// Removes matching resources from the resource collection when the collector reports deletion.
    /// </summary>
    private void HandleResourceDeletion(string name, string application)
    {
        Resources.RemoveAll(r => r.Name == name && r.Application == application);
    }
}
