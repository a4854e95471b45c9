/*
 * Turns one Service Bus monitoring message into a flat list of status resources, walking the Azure
 * subscription, its resource groups, each namespace and then that namespace's queues, topics and
 * topic subscriptions. Each entry is graded as Information, Warning, Error or Exception.
 * ProcessAsync does all the work synchronously and calls the injected ServiceBusHelpers for
 * forward-target checks, dead-letter peeks, quota validation and subscription resources.
 * CreateResource builds each entry, and AddOrUpdate merges it into the shared Resources list under
 * a lock, because queues and topics are evaluated in parallel. Resources accumulates across calls:
 * an entry with the same Name and Application as an earlier one is overwritten in place rather
 * than added again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Azure.Messaging.ServiceBus.Administration;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Helpers;
using Gallerel.Libraries.Agent.Models;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring;

/// <summary>
/// Processor for SourceType.MonitoringServiceBus messages that keeps the resulting Resource list
/// itself, so one instance holds the state of every namespace it has processed.
/// </summary>
public class ServiceBusMonitorDataProcessor(CategoryTypeService categoryTypes,
        ILogger<ServiceBusMonitorDataProcessor> logger,
        ServiceBusHelpers serviceBusHelpers)
    : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly ILogger<ServiceBusMonitorDataProcessor> _logger = logger;

    /// <summary>
    /// Guards every lookup-then-insert on Resources inside AddOrUpdate, which the Parallel.ForEach
    /// lambdas for queues and topics call concurrently.
    /// </summary>
    private readonly object _resourcesLock = new();

    /// <summary>
    /// Written only through AddOrUpdate by this class and keyed by the pair Name and Application;
    /// this class never removes entries, and each one carries the DeleteAfter of the pass that last
    /// wrote it.
    /// </summary>
    public List<Resource> Resources { get; } = [];

    /// <summary>
    /// The source type this processor answers to through IMonitorProcessor.
    /// </summary>
    public SourceType HandledType => SourceType.MonitoringServiceBus;

    /// <summary>
    /// Returns a completed task on every path; all Azure calls below are blocked on with
    /// GetAwaiter().GetResult(), so the whole walk has finished before the task is handed back.
    /// </summary>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        var data = message.AzureServiceBusMetaData;
        // A message without Service Bus metadata leaves Resources untouched.
        if (data == null)
        {
            return Task.CompletedTask;
        }

        // One expiry time is shared by every resource created in this pass; it is derived from how
        // long the message took to create, the resource update interval and the factor 2 passed
        // here.
        var deleteAfter = ResourceLifetimeHelper.ComputeDeleteAfter(
            message.TimeItTookToCreate,
            message.ResourceUpdateInterval,
            2);
        // Top-level entry for the configured Service Bus option; one of three branches below
        // assigns it, and each of them adds it.
        Resource? errorConfigResource = null;

        // A missing subscription falls to the last else branch and is recorded as an Exception
        // entry.
        if (data?.SubscriptionDetails?.Subscription != null)
        {
            // An unavailable subscription also yields an Exception entry named after the option,
            // and its resource groups are not walked.
            if (data.SubscriptionDetails.IsAvailable)
            {

                // The subscription display name becomes the Application of the config and
                // resource-group entries; deeper entries extend it with the group and namespace
                // names.
                string application = data.SubscriptionDetails.Subscription.DisplayName;

                // A subscription whose State string is exactly "Disabled" is graded Error, but its
                // resource groups are still walked; any other state gives Information with empty
                // log text.
                errorConfigResource = CreateResource(data.sbOption.Name, application, 0, deleteAfter, categoryTypes.ServiceBusConfiguration.CategoryId,
                    data.SubscriptionDetails.Subscription.State == "Disabled" ? ResourceStatusCodeDto.Error : ResourceStatusCodeDto.Information,
                    data.SubscriptionDetails.Subscription.State == "Disabled"
                        ? $"The Subscription is Disabled"
                        : string.Empty,
                        $"Name: {data.sbOption.Name}\r\nDescription: {data.sbOption.Description}");
                // Added before the resource-group loop, so the config entry is recorded even when
                // the walk below fails.
                AddOrUpdate(errorConfigResource);

                foreach (var rg in data.SubscriptionDetails.ResourceGroups)
                {
                    // Starts as Information with the group's log text; its final status is decided
                    // below, and it is added only after all of its namespaces.
                    var errorResouceGroupResource = CreateResource(rg.resourceGroup.Name, application, 0, deleteAfter, categoryTypes.ResourceGroup.CategoryId, ResourceStatusCodeDto.Information,
                    rg.LogText, $"Name: {data.sbOption.Name}\r\nDescription: {data.sbOption.Description}");

                    if (rg.IsAvailable)
                    {
                        // Any namespace flagged unavailable lowers the group to Warning, while
                        // that namespace also gets its own Error entry below.
                        var isAnyNsNotAvailable = rg.Namespaces.Any(ns => ns.IsAvailable == false);

                        errorResouceGroupResource.StatusCode = isAnyNsNotAvailable ? ResourceStatusCodeDto.Warning : ResourceStatusCodeDto.Information;

                        foreach (var sbNs in rg.Namespaces)
                        {
                            // Example: subscription "Prod", group "rg-app" and namespace "sb-ns"
                            // give "Prod/rg-app/sb-ns". The namespace, its queues, topics and
                            // subscriptions all share this Application value.
                            var appName = $"{application}/{rg.resourceGroup.Name}/{sbNs.NameSpace.Name}";
                            // Namespace entry: Information unless the namespace is unavailable,
                            // and added only after its queues and topics have been processed.
                            var errorSbNsResource = CreateResource(sbNs.NameSpace.Name, appName, 0,
                            deleteAfter, categoryTypes.ServiceBus.CategoryId, ResourceStatusCodeDto.Information,
                            sbNs.LogText, "");

                            if (sbNs.IsAvailable)
                            {
                                // Queues are inspected only when both the entity list and the
                                // runtime properties were fetched; if either is null, this
                                // namespace gets no queue entries and no SpecificQueues
                                // bookkeeping.
                                if (sbNs.Queues != null && sbNs.QueuesRuntimeProps != null)
                                {
                                    // Get service bus target queues
                                    Parallel.ForEach(sbNs.Queues, queue =>
                                    {
                                        // Each iteration creates its own resource object, so
                                        // parallel lambdas never share one before it reaches
                                        // AddOrUpdate.
                                        var errorQueueResource = CreateResource(queue.Name, appName, 0,
                                        deleteAfter, categoryTypes.ServiceBusQueue.CategoryId);

                                        try
                                        {
                                            // Runtime properties are matched by exact queue name.
                                            // The per-queue configuration is matched
                                            // case-insensitively and by queue name alone,
                                            // regardless of namespace.
                                            var queueRuntimeProp = sbNs.QueuesRuntimeProps
                                                .FirstOrDefault(q => q.Name == queue.Name);
                                            var specificQueueInfo = data.sbOption.SpecificQueues
                                            .FirstOrDefault(q => string.Equals(q.QueueName, queue.Name, StringComparison.OrdinalIgnoreCase));

                                            //No more validation
                                            if (queue.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.Disabled)
                                            {
                                                // Disabled takes precedence over every other check:
                                                // forwarding, dead letters and quotas are not
                                                // evaluated for such a queue.
                                                errorQueueResource.StatusCode = ResourceStatusCodeDto.Error;
                                                errorQueueResource.LogText = "Queue is disabled";
                                            }
                                            else if (!string.IsNullOrEmpty(queue.ForwardTo) || !string.IsNullOrEmpty(queue.ForwardDeadLetteredMessagesTo))
                                            {
                                                // A queue that forwards messages or dead letters is
                                                // graded only by the availability of its targets;
                                                // its dead-letter count and quotas are not checked.
                                                serviceBusHelpers.CheckForwardTargetAvailability(sbNs, errorQueueResource, queue.ForwardTo, queue.ForwardDeadLetteredMessagesTo);
                                            }
                                            else if (errorQueueResource.StatusCode < ResourceStatusCodeDto.Error)
                                            {

                                                // Any dead-lettered message sends the queue into
                                                // dead-letter grading; only a queue with none, or
                                                // without runtime properties, reaches the quota
                                                // validation in the else branch.
                                                if (queueRuntimeProp != null && queueRuntimeProp.DeadLetterMessageCount > 0)
                                                {
                                                    // Check if we have ignore-date configured for the specific queue
                                                    if (specificQueueInfo != null && specificQueueInfo.IgnoreDateTimeUtc.HasValue)
                                                    {
                                                        // With an ignore date, a backlog made only of
                                                        // messages older than that date is downgraded to
                                                        // Warning; any newer message keeps the queue at
                                                        // Error.
                                                        try
                                                        {
                                                            // Check if there are any dead-letter messages newer than the ignore date
                                                            // Peek the DLQ in batches (peek limit).
                                                            var hasNewer = serviceBusHelpers.HasNewerDeadLetterMessages(
                                                                data.sbOption,
                                                                sbNs.NameSpace.Name,
                                                                queue.Name,
                                                                subscriptionName: null,
                                                                ignoreDateTimeUtc: specificQueueInfo.IgnoreDateTimeUtc.Value,
                                                                peekBatchSize: 50); // peek limit to avoid heavy calls

                                                            // hasNewer is false when the peek, in batches of 50,
                                                            // found no dead-lettered message later than
                                                            // IgnoreDateTimeUtc.
                                                            if (!hasNewer)
                                                            {
                                                                errorQueueResource.StatusCode = ResourceStatusCodeDto.Warning;
                                                                errorQueueResource.LogText = "Dead letter messages detected, but all messages are older than the configured ignore date.";
                                                            }
                                                            else
                                                            {
                                                                errorQueueResource.StatusCode = ResourceStatusCodeDto.Error;
                                                                // The longer text is chosen when the queue has a
                                                                // dead-letter forward target configured.
                                                                errorQueueResource.LogText = string.IsNullOrWhiteSpace(queue.ForwardDeadLetteredMessagesTo)
                                                                    ? "Dead letter messages in Queue"
                                                                    : "Dead letter messages in Queue; There may be a temporary issue with the 'Forward Dead Lettered Messages To' entity. Please ensure the target entity exists, is not disabled, is available and accessible, and that there are no quota limits or maximum topicProperty size exceeded";
                                                            }
                                                        }
                                                        catch (Exception peekEx)
                                                        {
                                                            // On any error with peek/check keep conservative behaviour: mark as ERROR
                                                            _logger.LogWarning(peekEx, "Failed to peek dead-letter messages for queue {Queue} while evaluating ignore-date. Falling back to treating as ERROR.", queue.Name);
                                                            errorQueueResource.StatusCode = ResourceStatusCodeDto.Error;
                                                            errorQueueResource.LogText = string.IsNullOrWhiteSpace(queue.ForwardDeadLetteredMessagesTo)
                                                                ? "Dead letter messages in Queue"
                                                                : "Dead letter messages in Queue; There may be a temporary issue with the 'Forward Dead Lettered Messages To' entity. Please ensure the target entity exists, is not disabled, is available and accessible, and that there are no quota limits or maximum topicProperty size exceeded";
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // No ignore-date -> original behaviour: treat as ERROR
                                                        errorQueueResource.StatusCode = ResourceStatusCodeDto.Error;
                                                        errorQueueResource.LogText = string.IsNullOrWhiteSpace(queue.ForwardDeadLetteredMessagesTo)
                                                            ? "Dead letter messages in Queue"
                                                            : "Dead letter messages in Queue; There may be a temporary issue with the 'Forward Dead Lettered Messages To' entity. Please ensure the target entity exists, is not disabled, is available and accessible, and that there are no quota limits or maximum topicProperty size exceeded";
                                                    }

                                                    // The configured description is applied whichever
                                                    // way the dead-letter grading went.
                                                    if (specificQueueInfo != null)
                                                    {
                                                        errorQueueResource.Description = specificQueueInfo.Description;
                                                    }
                                                }
                                                else
                                                {
                                                    // Evaluate quota and add resource
                                                    QuotaTimeLimit quotaSettings = data.sbOption;

                                                    if (specificQueueInfo != null)
                                                    {
                                                        // A matching SpecificQueues entry replaces the
                                                        // namespace-wide limits and supplies the
                                                        // description; data.sbOption is still passed
                                                        // separately as the first argument.
                                                        quotaSettings = specificQueueInfo;
                                                        errorQueueResource.Description = specificQueueInfo.Description;
                                                    }
                                                    // Blocks this parallel worker until the async
                                                    // validation completes. The helper receives
                                                    // errorQueueResource together with the active
                                                    // message count, size in bytes, the maximum size in
                                                    // megabytes and the forward target.
                                                    serviceBusHelpers.ValidateTimeLimitsAsync(data.sbOption, sbNs.NameSpace.Name, queue.Name, null, queueRuntimeProp.ActiveMessageCount,
                                                        queueRuntimeProp.SizeInBytes,
                                                        queue.MaxSizeInMegabytes,
                                                        errorQueueResource,
                                                        quotaSettings, queue.ForwardTo).GetAwaiter().GetResult();
                                                }
                                            }
                                        }
                                        catch (Azure.Messaging.ServiceBus.ServiceBusException sbEx)
                                        {
                                            // An entity that vanished between listing and
                                            // inspection produces no entry: return leaves this
                                            // queue's lambda before AddOrUpdate. Other service bus
                                            // failures are logged and mark the queue as Error.
                                            string logtext;
                                            if (sbEx.Reason == Azure.Messaging.ServiceBus.ServiceBusFailureReason.MessagingEntityNotFound)
                                            {
                                                // We cannot find this entity anymore.

                                                logtext = $"The entity: {queue.Name} does not exist anymore. It may recently have been removed from Azure. Hence; a Resource for the topicProperty was not added at this point in time.";

                                                _logger.LogWarning(logtext, sbEx);

                                                return; // Continue with next entity
                                            }
                                            else
                                            {
                                                logtext = $"There is a problem to get information from Azure about entity: '{queue.Name}', Service Bus Namespace: '{sbNs.NameSpace.Name}'";

                                                _logger.LogError(logtext, sbEx);
                                                errorQueueResource.StatusCode = ResourceStatusCodeDto.Error;
                                                errorQueueResource.LogText = logtext;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any other failure during evaluation still yields an
                                            // Error entry; the user-facing text points to the
                                            // diagnostics, and the exception itself goes to the
                                            // log.
                                            string logtext = "There is a problem to evaluate the topicProperty";
                                            errorQueueResource.LogText = logtext + ". Please review the diagnostics files for additional information or contact the System Administrator";
                                            errorQueueResource.StatusCode = ResourceStatusCodeDto.Error;
                                            _logger.LogError(ex, logtext);
                                        }

                                        // Reached after the try unless the not-found branch
                                        // returned, so each listed queue leaves exactly one entry
                                        // per pass unless it vanished.
                                        AddOrUpdate(errorQueueResource);
                                    });

                                    // Update the Queues that exist (if not mark as deleted).
                                    var namespaceQueues = data.sbOption.SpecificQueues
                                     .Where(s => string.Equals(s.ServiceBusName, sbNs.NameSpace.Name, StringComparison.OrdinalIgnoreCase))
                                     .ToList();

                                    // Updates this namespace's SpecificQueues entries in place. A
                                    // name found in the listing (case-insensitive) sets Exists to
                                    // true; otherwise the entry records this namespace's
                                    // Application path. Exists is only ever set to true here.
                                    foreach (var specificQueue in namespaceQueues)
                                    {
                                        if (sbNs.Queues.Any(q => string.Equals(q.Name, specificQueue.QueueName, StringComparison.OrdinalIgnoreCase))) // Does the queue exist
                                        {
                                            specificQueue.Exists = true;
                                        }
                                        else
                                        {
                                            specificQueue.ApplicationName = appName;
                                        }
                                    }
                                }
                                // Topics follow the same rule as queues: both the list and the
                                // runtime properties must be present.
                                if (sbNs.Topics != null && sbNs.TopicsRuntimeProps != null)
                                {
                                    // Get service bus topics
                                    Parallel.ForEach(sbNs.Topics, topic =>
                                    {
                                        // One resource per topic, created inside the lambda so
                                        // parallel iterations stay independent.
                                        var errorTopicResource = CreateResource(topic.Name, appName, 0,
                                         deleteAfter, categoryTypes.ServiceBusTopic.CategoryId);

                                        // Starts empty, so if evaluation throws before
                                        // subscription resources are built, only the topic entry
                                        // is added.
                                        var errorResourcesToSubscriptions = new List<Resource>();

                                        try
                                        {
                                            // Runtime properties are matched case-insensitively
                                            // here, while the queue lookup uses exact names.
                                            var topicProperty = sbNs.TopicsRuntimeProps
                                                .FirstOrDefault(t => string.Equals(t.Name, topic.Name, StringComparison.OrdinalIgnoreCase));

                                            // The combined description supplies the subscription
                                            // count, size and maximum size used by the checks
                                            // below.
                                            var topicDescription = serviceBusHelpers.GetTopicDescription(topic, topicProperty);

                                            // Fetched synchronously for every topic, including a
                                            // disabled one. The result is reused for the
                                            // active-subscription test, the dead-letter scan and
                                            // the subscription resources.
                                            var subscriptions = serviceBusHelpers.GetTopicSubscriptionsModelAsync(data.sbOption, sbNs.NameSpace.Name, topic.Name, false).GetAwaiter().GetResult();


                                            if (!string.IsNullOrEmpty(topicDescription.Description))
                                            {
                                                errorTopicResource.Description = $"Azure Topic Description: {topicDescription.Description}";
                                            }

                                            // Thresholds default to the option's TopicDefault; a
                                            // SpecificTopics entry with the same topic name, in
                                            // any namespace, overrides them and is also passed to
                                            // the description and subscription helpers.
                                            var settings = data.sbOption.TopicDefault;

                                            var topicSettings = data.sbOption.SpecificTopics
                                            .FirstOrDefault(q => string.Equals(q.TopicName, topic.Name, StringComparison.OrdinalIgnoreCase));

                                            if (topicSettings != null)
                                            {
                                                settings = topicSettings.TopicSettings;
                                            }

                                            // A disabled topic becomes Error, which makes every
                                            // later check that needs a status below Error skip it.
                                            if (topic.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.Disabled)
                                            {
                                                errorTopicResource.StatusCode = ResourceStatusCodeDto.Error;
                                                errorTopicResource.LogText = "The topic is currently disabled.";
                                            }
                                            else
                                            {
                                                // Models.EntityStatus is a separate type from the
                                                // Azure EntityStatus used for the topic itself.
                                                var activeSubscriptions = subscriptions.Where(s => s.EntityStatus == Models.EntityStatus.Active).ToList();

                                                // Example: no subscriptions gives the
                                                // no-subscriptions Error; three subscriptions that
                                                // are all Disabled give activeSubscriptions.Count 0
                                                // and the all-inactive Error.
                                                if (subscriptions.Count == 0)
                                                {
                                                    errorTopicResource.StatusCode = ResourceStatusCodeDto.Error;
                                                    errorTopicResource.LogText = "Configuration issue: No subscriptions found. Messages sent to this topic will be lost immediately.";
                                                }
                                                else if (activeSubscriptions.Count == 0 && subscriptions.Count > 0)
                                                {
                                                    // Subscriptions exist but none are active (disabled/failed)
                                                    errorTopicResource.StatusCode = ResourceStatusCodeDto.Error;
                                                    errorTopicResource.LogText = "Configuration issue: All subscriptions are inactive. Forwarding rules are disabled, risking message loss due to TTL expiration.";
                                                }
                                            }

                                            // Check subscriptions with DLQ count > 0
                                            if (subscriptions.Any(s => s.DeadLetterMessageCount > 0) && errorTopicResource.StatusCode != ResourceStatusCodeDto.Error && errorTopicResource.StatusCode != ResourceStatusCodeDto.Exception)
                                            {
                                                // Check if any subscription has newer messages than ignore date
                                                bool hasNewerMessagesInAnySubscription = false;
                                                // Only subscriptions with dead letters are visited,
                                                // and the loop stops at the first one that decides
                                                // Error.
                                                var subscriptionsWithDLQ = subscriptions.Where(s => s.DeadLetterMessageCount > 0);
                                                
                                                // Example: subscription A has an ignore date and
                                                // only older dead letters, and B has no ignore date.
                                                // A is peeked and passes, then B breaks the loop
                                                // with Error. Warning results only when every
                                                // dead-lettered subscription has an ignore date and
                                                // none holds newer messages.
                                                foreach (var sub in subscriptionsWithDLQ)
                                                {
                                                    try
                                                    {
                                                        // Check if we have ignore-date configured for this subscription
                                                        var specificTopicSettings = data.sbOption.SpecificTopics
                                                            .FirstOrDefault(t => string.Equals(t.TopicName, topic.Name, StringComparison.OrdinalIgnoreCase) &&
                                                                               string.Equals(t.ServiceBusName, sbNs.NameSpace.Name, StringComparison.OrdinalIgnoreCase));
                                                        
                                                        // Here the topic entry must match both the topic
                                                        // name and the namespace name; a topic not
                                                        // configured for this namespace is treated as having
                                                        // no ignore date.
                                                        if (specificTopicSettings != null)
                                                        {
                                                            var specificSubscription = specificTopicSettings.SpecificTopicSubscriptions
                                                                .FirstOrDefault(ss => string.Equals(ss.SubscriptionName, sub.Name, StringComparison.OrdinalIgnoreCase) &&
                                                                                     string.Equals(ss.TopicName, topic.Name, StringComparison.OrdinalIgnoreCase));
                                                            
                                                            // Subscription settings are matched on subscription
                                                            // and topic name, case-insensitively; an entry
                                                            // without IgnoreDateTimeUtc counts the same as no
                                                            // entry.
                                                            if (specificSubscription != null && specificSubscription.IgnoreDateTimeUtc.HasValue)
                                                            {
                                                                // Check if there are any dead-letter messages newer than the ignore date
                                                                var hasNewer = serviceBusHelpers.HasNewerDeadLetterMessages(
                                                                    data.sbOption,
                                                                    sbNs.NameSpace.Name,
                                                                    topic.Name,
                                                                    sub.Name,
                                                                    specificSubscription.IgnoreDateTimeUtc.Value,
                                                                    peekBatchSize: 50);
                                                                
                                                                // One subscription with newer dead letters is enough
                                                                // to make the whole topic Error, so the remaining
                                                                // subscriptions are not peeked.
                                                                if (hasNewer)
                                                                {
                                                                    hasNewerMessagesInAnySubscription = true;
                                                                    break;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // No ignore-date for this subscription -> treat as ERROR
                                                                hasNewerMessagesInAnySubscription = true;
                                                                break;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // No ignore-date configured -> treat as ERROR
                                                            hasNewerMessagesInAnySubscription = true;
                                                            break;
                                                        }
                                                    }
                                                    catch (Exception peekEx)
                                                    {
                                                        // On any error with peek/check keep conservative behaviour: mark as ERROR
                                                        _logger.LogWarning(peekEx, "Failed to peek dead-letter messages for subscription {Subscription} in topic {Topic} while evaluating ignore-date. Falling back to treating as ERROR.", sub.Name, topic.Name);
                                                        hasNewerMessagesInAnySubscription = true;
                                                        break;
                                                    }
                                                }
                                                
                                                // The topic's status and text summarise all its
                                                // subscriptions; individual subscription entries are
                                                // graded separately by
                                                // CreateSubscriptionsResourcesPerTopic.
                                                if (hasNewerMessagesInAnySubscription)
                                                {
                                                    errorTopicResource.StatusCode = ResourceStatusCodeDto.Error;
                                                    errorTopicResource.LogText = "Dead-lettered messages detected in one or more subscriptions.";
                                                }
                                                else
                                                {
                                                    // Reached only when every peek found only messages
                                                    // older than the ignore date configured for that
                                                    // subscription.
                                                    errorTopicResource.StatusCode = ResourceStatusCodeDto.Warning;
                                                    errorTopicResource.LogText = "Dead-lettered messages detected, but all messages are older than configured ignore date for the subscriptions.";
                                                }
                                            }
                                            // Subscription count zero -> warning if topic has filtering enabled.
                                            else if (errorTopicResource.StatusCode != ResourceStatusCodeDto.Error && errorTopicResource.StatusCode != ResourceStatusCodeDto.Exception)
                                            {
                                                // This branch runs only when no subscription has
                                                // dead letters and the status is still below Error.
                                                // Trace: with SubscriptionCount 0, the first block
                                                // sets Warning; the second block then sees Warning,
                                                // which is neither Error nor Exception, and replaces
                                                // it with the no-subscriptions Error. With a count
                                                // above 0, neither block changes anything.
                                                if (topicDescription.SubscriptionCount == 0
                                                && errorTopicResource.StatusCode != ResourceStatusCodeDto.Error
                                                && errorTopicResource.StatusCode != ResourceStatusCodeDto.Exception)
                                                {
                                                    errorTopicResource.StatusCode = ResourceStatusCodeDto.Warning;
                                                    errorTopicResource.LogText = "Warning: Topic has message filtering enabled but no subscribers are present.";
                                                }

                                                if (errorTopicResource.StatusCode != ResourceStatusCodeDto.Error
                                                && errorTopicResource.StatusCode != ResourceStatusCodeDto.Exception)
                                                {
                                                    if (topicDescription.SubscriptionCount == 0)
                                                    {
                                                        errorTopicResource.StatusCode = ResourceStatusCodeDto.Error;
                                                        errorTopicResource.LogText = "Configuration issue: No subscriptions found. Messages sent to this topic will be lost immediately.";
                                                    }
                                                }
                                            }
                                            // Size quota check (percent-based)
                                            if (errorTopicResource.StatusCode != ResourceStatusCodeDto.Error && errorTopicResource.StatusCode != ResourceStatusCodeDto.Exception)
                                            {
                                                // Only percent-based settings are evaluated; other
                                                // evaluation types keep the status set above. Size
                                                // is converted from bytes to megabytes by dividing
                                                // by 1024 twice, so 524288000 bytes becomes 500.
                                                if (settings.EvaluationType == EvaluationType.Percent)
                                                {
                                                    if (settings.ErrorQuota > 0)
                                                    {
                                                        if ((topicDescription.SizeInBytes / 1024f / 1024f) > settings.ErrorQuota / 100 * topicDescription.MaxSizeInMegabytes)
                                                        {
                                                            errorTopicResource.StatusCode = ResourceStatusCodeDto.Error;
                                                            errorTopicResource.LogText = "Error: The allocated size exceeds the configured error quota threshold.";
                                                        }
                                                    }

                                                    // Checked after the error quota so that an Error set
                                                    // there is never lowered; a Warning from the
                                                    // dead-letter check can still have its text replaced
                                                    // by the quota warning.
                                                    if (settings.WarningQuota > 0)
                                                    {
                                                        // Only evaluate warning if it's still a warning, hasn't been escalated to error
                                                        if (errorTopicResource.StatusCode != ResourceStatusCodeDto.Error && errorTopicResource.StatusCode != ResourceStatusCodeDto.Exception)
                                                        {
                                                            if ((topicDescription.SizeInBytes / 1024f / 1024f) > settings.WarningQuota / 100 * topicDescription.MaxSizeInMegabytes)
                                                            {
                                                                errorTopicResource.StatusCode = ResourceStatusCodeDto.Warning;
                                                                errorTopicResource.LogText = "Warning: The allocated size exceeds the configured warning quota threshold.";
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Update topic Resource description with info
                                            serviceBusHelpers.UpdateDescriptionForTopic(errorTopicResource, topicDescription, topicSettings);

                                            // Subscriptions
                                            if (topicDescription.SubscriptionCount > 0)
                                            {
                                                // Subscription resources are built only when the
                                                // description reports at least one subscription.
                                                // They are collected here and added after the topic
                                                // entry, outside the try.
                                                errorResourcesToSubscriptions = serviceBusHelpers.CreateSubscriptionsResourcesPerTopic(sbNs, subscriptions, appName, topic, topicSettings, data.sbOption, categoryTypes.ServiceBusTopicSubscription.CategoryId, deleteAfter);

                                            }
                                        }
                                        catch (Azure.Messaging.ServiceBus.ServiceBusException sbEx)
                                        {

                                            string logtext;
                                            // When the topic has vanished, return leaves the
                                            // lambda before any AddOrUpdate, so neither the topic
                                            // nor its subscriptions get an entry this pass.
                                            if (sbEx.Reason == Azure.Messaging.ServiceBus.ServiceBusFailureReason.MessagingEntityNotFound)
                                            {
                                                // We cannot find this topic anymore.

                                                logtext = $"The Topic: {topic.Name} in Service Bus namespace: '{sbNs.NameSpace.Name}' does not exist anymore. It may recently have been removed from Azure. Hence; a Resource for the topic was not added at this point in time.";

                                                _logger.LogWarning(logtext, sbEx);

                                                return; // Continue with next entity
                                            }
                                            else
                                            {
                                                // Any other Service Bus failure keeps the topic as
                                                // an Error entry with this text.
                                                logtext = $"There is a problem to fetch information from Azure about the topic {topic.Name} in Service Bus namespace: '{sbNs.NameSpace.Name}'";

                                                _logger.LogError(logtext, sbEx);
                                                errorTopicResource.StatusCode = ResourceStatusCodeDto.Error;
                                                errorTopicResource.LogText = logtext;
                                            }
                                        }
                                        catch (UnauthorizedAccessException ex)
                                        {
                                            // Missing permissions produce an Error entry that
                                            // names the namespace, so the cause shows in the
                                            // resource itself.
                                            string logtext = "Unauthorized";
                                            _logger.LogError(logtext, ex);
                                            errorTopicResource.LogText = logtext + $". Please ensure that the application has the necessary permissions to access the Service Bus namespace: '{sbNs.NameSpace.Name}'.";
                                            errorTopicResource.StatusCode = ResourceStatusCodeDto.Error;

                                        }
                                        catch (Exception ex)
                                        {
                                            // The catch-all comes last because C# checks catch
                                            // clauses in order; the more specific handlers above
                                            // must run first.
                                            string logtext = "Unable to retrieve information about the Topic";
                                            _logger.LogError(logtext, ex);
                                            errorTopicResource.LogText = logtext + ". Please review the diagnostics files for additional information or contact the System Administrator";
                                            errorTopicResource.StatusCode = ResourceStatusCodeDto.Error;

                                        }

                                        // The topic entry is merged first, then each subscription
                                        // entry separately, each under the lock.
                                        AddOrUpdate(errorTopicResource);

                                        foreach (var errorResouceSubscription in errorResourcesToSubscriptions)
                                        {
                                            AddOrUpdate(errorResouceSubscription);
                                        }
                                    });

                                    // Update the Topics that exist (if not mark as deleted).
                                    var namespaceTopics = data.sbOption.SpecificTopics
                                        .Where(s => s.ServiceBusName == sbNs.NameSpace.Name)
                                        .ToList();

                                    // The filter above compares ServiceBusName exactly. Existence
                                    // is judged by any entry in Resources whose Name equals the
                                    // topic name case-insensitively, across all categories and
                                    // earlier passes; a missing topic gets this namespace's
                                    // Application path instead.
                                    foreach (var specificTopic in namespaceTopics)
                                    {
                                        if (Resources.Any(x => string.Equals(x.Name, specificTopic.TopicName, StringComparison.OrdinalIgnoreCase))) // Does the topic exist
                                        {
                                            specificTopic.Exists = true;
                                        }
                                        else
                                        {
                                            specificTopic.ApplicationName = appName;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // An unavailable namespace becomes Error with its own log text,
                                // and no queues or topics are listed for it.
                                errorSbNsResource.StatusCode = ResourceStatusCodeDto.Error;
                                errorSbNsResource.LogText = sbNs.LogText;

                            }

                            // Added once per namespace, after its children.
                            AddOrUpdate(errorSbNsResource);
                        }
                    }
                    else
                    {
                        // An unavailable group becomes Error, and its namespaces are not visited.
                        errorResouceGroupResource.StatusCode = ResourceStatusCodeDto.Error;
                        errorResouceGroupResource.LogText = rg.LogText;
                    }

                    // Added after all of its namespace entries.
                    AddOrUpdate(errorResouceGroupResource);
                }
            }
            else
            {
                // The entry is named after the option and uses the option name as Application too;
                // it is graded Exception with an empty description.
                errorConfigResource = CreateResource(data.sbOption.Name, data.sbOption.Name, 0, deleteAfter, categoryTypes.ServiceBusConfiguration.CategoryId,
                    ResourceStatusCodeDto.Exception, "Resource not found.Please verify the configuration and ensure that the client has sufficient API permissions and accurate settings", "");
                AddOrUpdate(errorConfigResource);
            }
        }
        else
        {
            // Same Name and Application as the unavailable-subscription entry, so on a later pass
            // either one overwrites the other in Resources.
            errorConfigResource = CreateResource(data.sbOption.Name, data.sbOption.Name, 0, deleteAfter, categoryTypes.ServiceBusConfiguration.CategoryId,
                ResourceStatusCodeDto.Exception, "Resource not found.Please verify the configuration and ensure that the client has sufficient API permissions and accurate settings", "");
            AddOrUpdate(errorConfigResource);
        }

        // Reached on every path after a non-null metadata check; all results have been merged into
        // Resources by then.
        return Task.CompletedTask;
    }


    /// <summary>
    /// Builds a Resource that does not affect Resources until it is passed to AddOrUpdate.
    /// Description is not set here; callers assign it afterwards. Every caller in this class passes
    /// 0 as errorCode.
    /// </summary>
    public Resource CreateResource(
        string name,
        string application,
        int errorCode,
        DateTime deleteAfter,
        int categoryId,
        ResourceStatusCodeDto statusCode = ResourceStatusCodeDto.Information,
        string logText = "",
        string description = ""
        )
    {
        // Explicit layout reduces risk of positional misalignment
        return new Resource
        {
            Name = name,                        // 1 Name
            CategoryId = categoryId,              // 4 CategoryId
            Application = application,            // 2 Application
            ApplicationDescription = description, // 3 ApplicationDescription
            StatusCode = statusCode,            // 5 StatusCode  
            LogText = logText,                  // 6 LogText
            ErrorCode = errorCode,              // 7 ErrorCode
            DeleteAfter = deleteAfter             // 8 DeleteAfter
        };
    }

    /// <summary>
    /// Matches on exact, case-sensitive Name and Application. A match is updated field by field
    /// instead of replaced, so the object already in the list keeps its identity. Example: a later
    /// pass yielding "orders" under "Prod/rg-app/sb-ns" as Error overwrites the earlier Information
    /// entry and adds no duplicate.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        // Lookup and insert happen under one lock, so two parallel lambdas with the same key
        // cannot both miss and both add.
        lock (_resourcesLock)
        {
            var currentResource = Resources
                .FirstOrDefault(r => r.Name == resource.Name && r.Application == resource.Application);

            if (currentResource is not null)
            {
                // Name and Application are copied too, although they already equal the matched
                // key.
                currentResource.Name = resource.Name;
                currentResource.Description = resource.Description;
                currentResource.CategoryId = resource.CategoryId;
                currentResource.Application = resource.Application;
                currentResource.ApplicationDescription = resource.ApplicationDescription;
                currentResource.StatusCode = resource.StatusCode;
                currentResource.LogText = resource.LogText;
                currentResource.ErrorCode = resource.ErrorCode;
                currentResource.DeleteAfter = resource.DeleteAfter;
            }
            else
            {
                Resources.Add(resource);
            }
        }
    }
}
