/*
 * Turns Service Bus queue monitoring messages into Resource entries with a health status and
 * explanatory text, held in this processor's Resources collection. ProcessAsync takes the queue
 * part of the union message and runs a fixed order of checks: completion marker, deletion, missing
 * queue, collection error, disabled queue or missing forward targets, dead-letter forwarding and
 * dead-letter counts, size quotas, active forwarding, message age and depth through
 * ServiceBusHelper, and finally the oldest message's delivery count. Several steps end early by
 * storing the resource as it stands once the outcome is settled. All work runs synchronously.
 */
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring;

public class ServiceBusQueueProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<ServiceBusQueueProcessor> _logger;
    /// <summary>
    /// Rates message age, queue depth and delivery count against the configured limits for the
    /// later checks.
    /// </summary>
    private readonly ServiceBusHelper _serviceBusHelper;

    /// <summary>
    /// Becomes true at the first completion marker and is never reset here.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }
    public ResourceCollection Resources { get; } = new ResourceCollection();

    public ServiceBusQueueProcessor(
        CategoryTypeService categoryTypes,
        ILogger<ServiceBusQueueProcessor> logger,
        ServiceBusHelper serviceBusHelpers)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
        _serviceBusHelper = serviceBusHelpers;
    }

    public SourceType HandledType => SourceType.MonitoringServiceBusQueue;

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var data = message.MonitoringServiceBusQueueType;

        if (data == null)
        {
            return Task.CompletedTask;
        }

        if (data.InitialCollectionComplete)
        {
            InitialProsessingComplete = true;
            _logger.LogDebug("Initial collection complete for Service Bus Queues");
            return Task.CompletedTask;
        }

        if (data.Delete)
        {
            // Deletion matches name and application only, whatever the category. It runs before
            // any status evaluation, so the same message never adds the queue back.
            HandleResourceDeletion(data.QueueName, data.ApplicationName);
            _logger.LogDebug("Deleted queue '{QueueName}' in {ApplicationName} from resources as it was marked for deletion", data.QueueName, data.ApplicationName);
            return Task.CompletedTask;
        }

        // A queue that is set up for monitoring but was not found is stored as Unavailable with a
        // fixed explanation, and all other checks are skipped.
        if (data.IsMissing)
        {
            var missingQueueResource = CreateResource(
                data.QueueName,
                data.ApplicationName,
                0,
                _categoryTypes.ServiceBusQueue.CategoryId,
                data.Description,
                ResourceStatusCodeDto.Unavailable,
                "This specifically monitored Queue could not be found. It may have been removed, or the configuration or access rights may need review.");

            AddOrUpdate(missingQueueResource);

            _logger.LogDebug(
                "Processed missing queue '{QueueName}' in {ApplicationName} with status {StatusCode}: '{LogText}'",
                data.QueueName,
                data.ApplicationName,
                missingQueueResource.StatusCode,
                missingQueueResource.LogText);

            return Task.CompletedTask;
        }

        // The resource starts as OK with empty log text, and each check below may change its
        // status and text.
        var resource = CreateResource(
            data.QueueName,
            data.ApplicationName,
            0,
            _categoryTypes.ServiceBusQueue.CategoryId,
            data.Description);

        _logger.LogTrace(
            "Checking properties of '{QueueName}' in {ApplicationName} with props: IsDisabled={IsDisabled}, ForwardTo='{ForwardTo}', ForwardDeadLetteredMessagesTo='{ForwardDeadLetteredMessagesTo}', CollectionError='{CollectionError}'",
            data.QueueName,
            data.ApplicationName,
            data.IsDisabled,
            data.ForwardTo ?? "<null>",
            data.ForwardDeadLetteredMessagesTo ?? "<null>",
            data.CollectionError);

        // A collection error means the queue properties cannot be relied on, so the error text
        // becomes the log text and no further evaluation runs.
        if (!string.IsNullOrEmpty(data.CollectionError))
        {
            resource.StatusCode = ResourceStatusCodeDto.Unavailable;
            resource.LogText = data.CollectionError;
            AddOrUpdate(resource);

            _logger.LogDebug(
                "Processed queue '{QueueName}' in {ApplicationName} with status {StatusCode}: '{LogText}'",
                data.QueueName,
                data.ApplicationName,
                resource.StatusCode,
                resource.LogText);

            return Task.CompletedTask;
        }

        // A disabled queue takes precedence over the forward checks. Of the two forward targets, a
        // missing "Forward to" target is reported before a missing dead-letter target, so only one
        // configuration error is shown.
        if (data.IsDisabled)
        {
            resource.StatusCode = ResourceStatusCodeDto.Error;
            resource.LogText = "Queue is disabled";
        }
        else if (!string.IsNullOrEmpty(data.ForwardTo) || !string.IsNullOrEmpty(data.ForwardDeadLetteredMessagesTo))
        {
            if (!string.IsNullOrEmpty(data.ForwardTo) &&
                !data.ForwardToTargetExists)
            {
                resource.StatusCode = ResourceStatusCodeDto.Error;
                resource.LogText = $"Invalid configuration, the Queue or Topic '{data.ForwardTo}' does not exist. Property: ´Forward to´";
            }
            else if (!string.IsNullOrEmpty(data.ForwardDeadLetteredMessagesTo) &&
                     !data.ForwardDeadLetterTargetExists)
            {
                resource.StatusCode = ResourceStatusCodeDto.Error;
                resource.LogText = $"Invalid configuration, the Queue or Topic '{data.ForwardDeadLetteredMessagesTo}' does not exist. Property: ´Forward dead-letter result to´";
            }
        }

        // When the dead-letter forwarder evaluator returns true, the resource as it stands after
        // that call is stored and evaluation ends.
        if (ServiceBusForwarderEvaluator.TryEvaluateDeadLetterForwarder(
                resource,
                data.ForwardDeadLetteredMessagesTo,
                data.DeadLetterMessageCount,
                "queue size"))
        {
            AddOrUpdate(resource);
            return Task.CompletedTask;
        }

        // Dead-letter messages set the status only when no configuration error was found. With an
        // acknowledge timestamp and no newer dead letters the result is Warning. With newer ones,
        // or without a timestamp, it is Error, and the text mentions the forward target when one
        // is configured.
        if (data.DeadLetterMessageCount > 0 && resource.StatusCode != ResourceStatusCodeDto.Error)
        {
            var deadLetterLogText = string.IsNullOrWhiteSpace(data.ForwardDeadLetteredMessagesTo)
                ? "Dead letter messages in Queue"
                : "Dead letter messages in Queue; There may be a temporary issue with the 'Forward Dead Lettered Messages To' entity. Please ensure the target entity exists, is not disabled, is available and accessible, and that there are no quota limits or maximum topicProperty size exceeded";

            (resource.StatusCode, resource.LogText) = (data.IgnoreDateTimeUtc.HasValue, data.NewDeadLetteredMessagesExist) switch
            {
                (true, false) => (ResourceStatusCodeDto.Warning, "Dead letter messages detected, but all messages are older than the acknowledge timestamp."),
                (true, true) => (ResourceStatusCodeDto.Error, $"{deadLetterLogText}; New dead-lettered messages exist after the acknowledge timestamp."),
                _ => (ResourceStatusCodeDto.Error, deadLetterLogText)
            };
        }

        // Any Error found so far is final: the quota, forwarder, message and delivery checks below
        // are skipped, and the later status switch relies on this.
        if (resource.StatusCode == ResourceStatusCodeDto.Error)
        {
            AddOrUpdate(resource);
            return Task.CompletedTask;
        }

        var timeLimit = data.TimeLimit;

        // Quotas apply only for the Percent and ComesFirst evaluation types, and a quota of 0 or
        // less turns its check off. Size is converted to megabytes and compared with that
        // percentage of the maximum size. For example, 838860800 bytes is 800 MB; with a 1024 MB
        // maximum, an error quota of 80 gives 819.2 (not exceeded) and a warning quota of 70 gives
        // 716.8, so the status becomes Warning.
        if (timeLimit.EvaluationType == Settings.EvaluationType.Percent || timeLimit.EvaluationType == Settings.EvaluationType.ComesFirst)
        {
            if (timeLimit.ErrorQuota > 0)
            {
                if (data.SizeInBytes / 1024f / 1024f > timeLimit.ErrorQuota / 100f * data.MaxSizeInMegabytes)
                {
                    resource.StatusCode = ResourceStatusCodeDto.Error;
                    resource.LogText = "Quota exceeded, the allocated size is above the configured error threshold";
                }
            }

            if (timeLimit.WarningQuota > 0)
            {
                // The warning check is skipped once the error quota has fired or an earlier
                // Warning (such as acknowledged dead letters) is set, so that earlier text is
                // kept.
                if (resource.StatusCode != ResourceStatusCodeDto.Error &&
                    resource.StatusCode != ResourceStatusCodeDto.Warning)
                {
                    if (data.SizeInBytes / 1024f / 1024f > timeLimit.WarningQuota / 100f * data.MaxSizeInMegabytes)
                    {
                        resource.StatusCode = ResourceStatusCodeDto.Warning;
                        resource.LogText = "Quota exceeded, the allocated size is above the configured warning threshold";
                    }
                }
            }
        }

        // A Stop outcome from the active forwarder evaluator stores the resource and ends
        // evaluation, skipping the message and delivery checks.
        if (ServiceBusForwarderEvaluator.EvaluateActiveForwarder(
                resource,
                data.ForwardTo,
                data.ActiveMessageCount,
                "queue size",
                timeLimit.AutoForwardLevel) == ForwardEvaluationOutcome.Stop)
        {
            AddOrUpdate(resource);
            return Task.CompletedTask;
        }

        // The helper rates the active queue by the oldest message's age and by the message count,
        // using the two format strings for its text. A Warning already set is replaced only by an
        // Error result; from OK, the helper's status and text are taken as they are.
        if (resource.StatusCode != ResourceStatusCodeDto.Error)
        {
            var messageStatus = _serviceBusHelper.EvaluateMessages(
                timeLimit,
                data.OldestMessageEnqueuedTimeUtc,
                data.ActiveMessageCount,
                out var messageLogText,
                "Threshold {0}; the 1st message on the active queue is older than the threshold of {1}",
                "{0}: the active queue depth is above the threshold value of {1} messages.",
                timeLimit.EvaluationType,
                null);

            (resource.StatusCode, resource.LogText) = resource.StatusCode switch
            {
                ResourceStatusCodeDto.Warning => messageStatus == ResourceStatusCodeDto.Error
                    ? (messageStatus, messageLogText)
                    : (resource.StatusCode, resource.LogText),
                ResourceStatusCodeDto.OK => (messageStatus, messageLogText),
                ResourceStatusCodeDto.Error => throw new InvalidOperationException("Resource cannot already be in ERROR state at this point."),
                _ => throw new InvalidOperationException("Resource cannot already be in ERROR state at this point.")
            };
        }

        // The delivery count check applies only when the oldest message's count is known. The
        // comparison uses the enum's numeric order, so the result replaces the status only when it
        // ranks above it. The helper text loses the words "Delivery count", is lowercased, and is
        // placed before any existing log text on its own line.
        if (resource.StatusCode != ResourceStatusCodeDto.Error && data.OldestMessageDeliveryCount.HasValue)
        {
            var deliveryStatus = _serviceBusHelper.EvaluateDeliveryCount(timeLimit, data.OldestMessageDeliveryCount.Value, out var deliveryLogText);

            if (deliveryStatus > resource.StatusCode)
            {
                resource.StatusCode = deliveryStatus;
                var deliveryText = deliveryLogText.Replace("Delivery count", "").Trim().ToLower();
                resource.LogText = !string.IsNullOrEmpty(resource.LogText)
                    ? $"The oldest message has a delivery count which {deliveryText}\r\n{resource.LogText}"
                    : $"The oldest message has a delivery count which {deliveryText}";
            }
        }

        // Every path that reaches here stores the resource, even when it stayed OK, so a recovered
        // queue overwrites an earlier problem entry.
        AddOrUpdate(resource);

        _logger.LogDebug(
            "Processed queue '{QueueName}' in {ApplicationName} by '{TimeLimit}' with status {StatusCode}: '{LogText}'",
            data.QueueName,
            data.ApplicationName,
            timeLimit is Settings.SpecificQueue ? "SpecificQueue" : "Default values",
            resource.StatusCode,
            resource.LogText);

        return Task.CompletedTask;
    }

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
    /// Replacement matches name, application and category, so the same queue name under another
    /// category is kept as a separate entry.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application && r.CategoryId == resource.CategoryId);
    }

    private void HandleResourceDeletion(string name, string application)
    {
        Resources.RemoveAll(r => r.Name == name && r.Application == application);
    }
}
