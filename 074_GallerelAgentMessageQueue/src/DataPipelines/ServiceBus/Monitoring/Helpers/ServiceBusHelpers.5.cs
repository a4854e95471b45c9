/*
 * Builds the data objects for the edit and details dialogs of a Service Bus topic subscription and
 * of a Service Bus queue. Each method first resolves the configured option and names through
 * LocateServiceBusOptionAndManagers and returns that call's error object unchanged if there is
 * one. Otherwise it blocks on administration-client calls to read live entity settings and runtime
 * counts. It then picks warning and error thresholds from the most specific configured override,
 * checks both forwarding targets through CheckForwardToStatus, and flattens everything into one
 * anonymous object whose property names are the keys the dialog reads. Both methods share the
 * class members _messageQueueHelper and subscriptionsManager.
 */
using Azure;
using Azure.Messaging.ServiceBus.Administration;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Azure.Helpers;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataPipelines;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers
{
    /// <summary>
    /// Collects informaiton for Service Bus to be used on dashboards to display status for different aspects of the Service Bus
    /// - Service Bus Namespaces
    /// - Service Bus Topics
    /// - Service Bus Queues
    /// - Subscriptions (subscriptions on topics)
    /// </summary>
    public partial class ServiceBusHelpers
    {
        #region Publish Resource Configuration methods

        #region Topic Subscription

        /// <summary>
        /// Generate data for Manage Service Bus Topic Subscription dialog.
        /// </summary>
        public object EditServiceBusTopicSubscription(string resourceName, string applicationName, bool editMode, List<ServiceBusOption> serviceBusOptions)
        {
            // The lookup result carries either an Error object or the resolved option,
            // subscription name, resource group, namespace name and Azure subscription, so nothing
            // below may run before it.
            var result = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);

            // The return type is object so the caller gets either this error object or the dialog
            // data from the same call.
            if (result.Error != null)
                return result.Error;

            // Both names are filled by GetTopicSubscriptionPathName from resourceName before they
            // are used in any lookup.
            string topicName, topicSubscriptionName;

            // Copies of the lookup result, so the rest of the method reads plain locals.
            ServiceBusOption serviceBusOption = result.ServiceBusOption;
            string subscriptionName = result.SubscriptionName;
            string resourceGroup = result.ResourceGroup;
            string namespaceName = result.NamespaceName;
            Libraries.Azure.Models.Subscriptions.Subscription azureSubscription = result.AzureSubscription;

            // resourceName holds both the topic and the subscription, and this call splits it into
            // the two out parameters.
            GetTopicSubscriptionPathName(resourceName, out topicName, out topicSubscriptionName);

            // A topic override only applies when both its topic name and its Service Bus name
            // match through _messageQueueHelper.Compare; a null SpecificTopics list gives null,
            // the same as no match.
            var specificTopic = serviceBusOption.SpecificTopics?.FirstOrDefault(q => _messageQueueHelper.Compare(q.TopicName, topicName) && _messageQueueHelper.Compare(q.ServiceBusName, namespaceName));

            var serviceBusNamespace = serviceBusManager.GetNamespace(namespaceName);

            // One administration client serves the topic reads and both forward checks below.
            var serviceBusAdministrationClient = CreateServiceBusAdminClient(serviceBusOption, namespaceName);

            // GetAwaiter().GetResult() blocks the calling thread until the call completes and
            // rethrows its exception directly rather than wrapped in an AggregateException.
            var topic = GetTopicAsync(serviceBusAdministrationClient, topicName).GetAwaiter().GetResult();

            // The subscription object supplies status, timestamps, counts, forwarding targets and
            // rules for the output.
            var topicSubscription = GetTopicSubscriptionAsync(serviceBusOption, namespaceName, topic, topicSubscriptionName, true).GetAwaiter().GetResult();

            // Runtime properties are fetched in a separate call from the topic definition, and
            // both feed GetTopicDescription.
            Azure.Messaging.ServiceBus.Administration.TopicRuntimeProperties topicProperties = GetTopicPropertiesByName(serviceBusAdministrationClient, topicName).GetAwaiter().GetResult();

            // The combined description provides the topic's status, status icon, maximum size and
            // partitioning flag used in the output.
            var topicDescription = GetTopicDescription(topic, topicProperties);

            // Thresholds start at the namespace-wide subscription default and are replaced below
            // when a more specific override exists.
            QuotaTimeLimit setting = serviceBusOption.TopicSubscriptionDefault;

            // indefaultMode stays true unless a subscription-level override matches, and
            // deleteMessageOnResubmit stays true only when no topic override matches.
            var indefaultMode = true;
            var deleteMessageOnResubmit = true;
            var description = string.Empty;
            var deleteMessageOnResubmitValue = false;

            // Precedence is subscription override over topic override over
            // TopicSubscriptionDefault. For example, if the topic matches but none of its
            // subscription entries do, setting becomes the topic override, indefaultMode stays
            // true and deleteMessageOnResubmit becomes false.
            if (specificTopic != null)
            {
                deleteMessageOnResubmit = false;
                setting = specificTopic;

                if (specificTopic.SpecificTopicSubscriptions != null)
                {
                    // The namespace is not compared here because the enclosing topic override
                    // already matched it.
                    var subscription = specificTopic.SpecificTopicSubscriptions.FirstOrDefault(spSub => _messageQueueHelper.Compare(spSub.TopicName, topicName) && _messageQueueHelper.Compare(spSub.SubscriptionName, topicSubscriptionName));
                    if (subscription != null)
                    {
                        indefaultMode = false;
                        setting = subscription;
                        description = subscription.Description;
                        deleteMessageOnResubmitValue = subscription.DeleteMessageOnResubmit;
                    }
                }
            }

            // Falls back to the configured subscription id when the Azure subscription is not
            // resolved, as subscriptionName below falls back when DisplayName is unavailable.
            var resourceGroupResult = subscriptionsManager.GetResourceGroup(azureSubscription?.SubscriptionId ?? serviceBusOption.SubscriptionId, resourceGroup);

            // Each check returns a pair whose Item1 is the status and Item2 the link shown in the
            // dialog. The second call passes true and checks the dead-letter forwarding target.
            var forwardStatus = CheckForwardToStatus(serviceBusOption, resourceGroup, namespaceName, topicSubscription.ForwardTo, ServiceBusResourceType.Topic, false, serviceBusAdministrationClient);
            var forwardDeadLetterStatus = CheckForwardToStatus(serviceBusOption, resourceGroup, namespaceName, topicSubscription.ForwardDeadLetteredMessagesTo, ServiceBusResourceType.Topic, true, serviceBusAdministrationClient);

            // The subscription override is looked up again here. The ignore time stays null when
            // there is no topic override, no matching subscription entry, or no time set on it.
            DateTime? ignoreDateTimeUtc = null;
            if (specificTopic != null)
            {
                var specificSubscription = specificTopic.SpecificTopicSubscriptions?.FirstOrDefault(spSub => _messageQueueHelper.Compare(spSub.TopicName, topicName) && _messageQueueHelper.Compare(spSub.SubscriptionName, topicSubscriptionName));
                if (specificSubscription?.IgnoreDateTimeUtc != null)
                {
                    ignoreDateTimeUtc = specificSubscription.IgnoreDateTimeUtc;
                }
            }

            return new
            {
                resourceName = topicSubscriptionName,
                indefaultMode,
                deleteMessageOnResubmit,
                azureLink = LinkToAzurePortal(applicationName, serviceBusOption, null, topicDescription, new SubscriptionDescription { Name = topicSubscriptionName }),
                azureLinkAppDetails = LinkToAzurePortal(applicationName, serviceBusOption, null, topicDescription, null),
                entityStatus = topicDescription.StatusIcon,
                entityState = topicDescription.Status,
                subscriptionStatus = topicSubscription.Status,
                subscriptionStatusIcon = topicSubscription.StatusIcon,
                subscriptionId = serviceBusOption.SubscriptionId,
                tenantId = serviceBusOption.TenantId,
                type = "Service Bus Topic Subscription",
                serviceBusName = namespaceName,
                resourceGroup,
                subscriptionName = azureSubscription?.DisplayName ?? subscriptionName,
                description = serviceBusOption.Description,
                region = GetLocationDisplayName(serviceBusOption, resourceGroupResult.Location),
                createdAtUtc = topicSubscription.CreatedAt.ToString("u"),
                createdAt = topicSubscription.CreatedAt.DateTime.ToString(),
                updatedAtUtc = topicSubscription.UpdatedAt.ToString("u"),
                updatedAt = topicSubscription.UpdatedAt.DateTime.ToString(),
                accessedAtUtc = topicSubscription.AccessedAt.ToString("u"),
                accessedAt = topicSubscription.AccessedAt.DateTime.ToString(),
                requiresSession = topicSubscription.RequiresSession,
                forwardTo = topicSubscription.ForwardTo?.Replace($"https://{namespaceName}.servicebus.windows.net/", "").Replace($"sb://{namespaceName}.servicebus.windows.net/", ""),
                forwardToFullUrl = topicSubscription.ForwardTo ?? "Disabled",
                forwardToLink = forwardStatus.Item2,
                forwardToStatus = forwardStatus.Item1,
                forwardDeadLetterTo = topicSubscription.ForwardDeadLetteredMessagesTo?.Replace($"https://{namespaceName}.servicebus.windows.net/", "").Replace($"sb://{namespaceName}.servicebus.windows.net/", ""),
                forwardDeadLetterToFullUrl = topicSubscription.ForwardDeadLetteredMessagesTo,
                forwardDeadLetterToLink = forwardDeadLetterStatus.Item2,
                forwardDeadLetterToStatus = forwardDeadLetterStatus.Item1,
                deadLetteringOnMessageExpiration = topicSubscription.DeadLetteringOnMessageExpiration,
                deadLetteringOnMessageExpirationIcon = _messageQueueHelper.DeadLetteringOnMessageExpirationIcon(topicSubscription.DeadLetteringOnMessageExpiration),
                deadLetteringOnMessageExpirationStatusTitle = _messageQueueHelper.DeadLetteringOnMessageExpirationStatusTitle(topicSubscription.DeadLetteringOnMessageExpiration),
                deadLetteringOnMessageExpirationTitle = _messageQueueHelper.DeadLetteringOnMessageExpirationTitle(topicSubscription.DeadLetteringOnMessageExpiration),
                enableDeadLetteringOnFilterEvaluationExceptions = topicSubscription.EnableDeadLetteringOnFilterEvaluationExceptions,
                size = Doubles.ConvertByteSizeToString(topicSubscription.SizeInBytes, 1),
                maxSize = topicDescription.MaxSizeInMegabytes,
                action = editMode ? "Edit" : "Details",
                activeMessageCount = topicSubscription.ActiveMessageCount,
                deadLetterMessageCount = topicSubscription.DeadLetterMessageCount,
                scheduledMessageCount = "N/A",
                transferMessageCount = topicSubscription.TransferMessageCount,
                transferDeadLetterMessageCount = topicSubscription.TransferDeadLetterMessageCount,
                totalMessageCount = topicSubscription.TotalMessageCount,
                batchedOperations = topicSubscription.EnableBatchedOperations,
                duplicatedDetectionHistoryTimeWindow = topicSubscription.DuplicateDetectionHistoryTimeWindow.ToReadableString(),
                requiresDuplicateDetection = topicSubscription.RequiresDuplicateDetection,
                enablePartitioning = topicDescription.EnablePartitioning,
                lockDuration = topicSubscription.LockDuration.ToReadableString(),
                evaluationType = _messageQueueHelper.GetEvaluationTypeText(setting.EvaluationType),
                rules = topicSubscription.Rules.Select(rule => new { Name = rule.Name }).OrderBy(r => r.Name).ToList(),
                ruleCount = topicSubscription.Rules.Count,
                inEditMode = editMode,
                topicName = topicSubscriptionName,
                description_input = description,
                deleteMessageOnResubmit_checkbox = deleteMessageOnResubmitValue ? "checked" : string.Empty,
                warningTimeSpan = setting.WarningTimeSpan,
                errorTimeSpan = setting.ErrorTimeSpan,
                warningLimit = setting.WarningLimit,
                errorLimit = setting.ErrorLimit,
                warningQuota = setting.WarningQuota,
                errorQuota = setting.ErrorQuota,
                evaluationTypes = GetEvaluationTypes(new EvaluationType[] {
                    EvaluationType.None,
                    EvaluationType.Fixed,
                    EvaluationType.Percent,
                    EvaluationType.ComesFirst
                }.ToList(), setting.EvaluationType),
                evaluationType_select = (int)setting.EvaluationType,
                ignoreDateTimeUtc = ignoreDateTimeUtc.HasValue ? ignoreDateTimeUtc.Value.ToString("O") : string.Empty,
                ignoreDateTimeLocal = ignoreDateTimeUtc.HasValue ? ConvertUtcToLocalForDisplay(ignoreDateTimeUtc.Value) : string.Empty,
                ignoreDateTimeLocalUniversalIso8601 = ignoreDateTimeUtc.HasValue ? DateTime.SpecifyKind(ignoreDateTimeUtc.Value, DateTimeKind.Utc).ToString("u") : string.Empty,
                ignoreDateTimeLocalString = ignoreDateTimeUtc.HasValue ? ignoreDateTimeUtc.Value.ToString() : string.Empty
            };
        }

        #endregion Topic Subscription

        #region Service Bus Queue

        /// <summary>
        /// Generate data for EditDynamicDialog (Edit and Details for Service Bus Queue).
        /// </summary>
        public object EditServiceBusQueue(string resourceName, string applicationName, bool editMode, List<ServiceBusOption> serviceBusOptions)
        {
            // Uses the same lookup as the topic subscription method, and an error object is
            // returned unchanged.
            var result = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);

            if (result.Error != null)
                return result.Error;

            // Unlike the topic method, the subscription name, resource group and namespace are
            // re-derived from applicationName below instead of being taken from the lookup result.
            ServiceBusOption serviceBusOption = result.ServiceBusOption;
            Libraries.Azure.Models.Subscriptions.Subscription azureSubscription = result.AzureSubscription;

            // subscriptionName starts as the name parsed from applicationName and is replaced by
            // the Azure display name only when a subscription was resolved.
            GetNamesFromApplication(applicationName, out string subscriptionName, out string resourceGroup, out string namespaceName);

            // When no Azure subscription is resolved, specificQueue stays null and subscriptionId
            // stays empty, so the dialog shows default thresholds and a blank subscription id.
            SpecificQueue? specificQueue = null;
            string subscriptionId = string.Empty;

            // Will exist if subscription exists.
            if (azureSubscription != null)
            {
                // A resolved subscription without a matching option cannot be shown, so this
                // throws instead of returning an error object.
                if (serviceBusOption == null)
                {
                    throw new ArgumentException($"Failed to match Resource: '{resourceName}' with current configuration.");
                }

                // A queue override needs both the queue name, which is resourceName itself, and
                // the Service Bus name to match through Compare.
                specificQueue = serviceBusOption?.SpecificQueues?.FirstOrDefault(q => _messageQueueHelper.Compare(q.QueueName, resourceName) && _messageQueueHelper.Compare(q.ServiceBusName, namespaceName));

                // The output subscriptionId comes from configuration, while the displayed
                // subscription name comes from Azure.
                subscriptionId = serviceBusOption.SubscriptionId;
                subscriptionName = azureSubscription.DisplayName;
            }

            // Two blocking reads are made: queueResult holds the queue definition and
            // queuePropertiesResult holds runtime values such as size, timestamps and message
            // counts. Both are responses unwrapped through .Value.
            var queueResult = GetQueueAsync(serviceBusOption, namespaceName, resourceName).GetAwaiter().GetResult();
            var queuePropertiesResult = GetQueuePropertiesAsync(serviceBusOption, namespaceName, resourceName).GetAwaiter().GetResult();
            // Queues have two threshold levels: the namespace option itself acts as the default,
            // and a matching queue override replaces it.
            QuotaTimeLimit setting = serviceBusOption;
            var isDefaultMode = true;
            var description = string.Empty;
            var deleteMessageOnResubmitValue = false;

            // For example, a matching override with DeleteMessageOnResubmit true sets
            // isDefaultMode to false and renders the checkbox value as "checked".
            if (specificQueue != null)
            {
                isDefaultMode = false;
                setting = specificQueue;
                description = specificQueue.Description;
                deleteMessageOnResubmitValue = specificQueue.DeleteMessageOnResubmit;
            }

            // This local copy refers to the same member that the topic method uses directly.
            var subscriptionsManager = this.subscriptionsManager;

            // In this method the administration client is used only for the two forwarding checks.
            var serviceBusAdministrationClient = CreateServiceBusAdminClient(serviceBusOption, namespaceName);

            // Falls back to the configured subscription id when the Azure subscription is not
            // resolved.
            var resourceGroupResult = subscriptionsManager.GetResourceGroup(azureSubscription?.SubscriptionId ?? serviceBusOption.SubscriptionId, resourceGroup);

            // As in the topic method, Item1 and Item2 of each result become the status and link
            // shown for the normal and dead-letter forwarding targets.
            var forwardStatus = CheckForwardToStatus(serviceBusOption, resourceGroup, namespaceName, queueResult.Value.ForwardTo, ServiceBusResourceType.Topic, false, serviceBusAdministrationClient);
            var forwardDeadLetterStatus = CheckForwardToStatus(serviceBusOption, resourceGroup, namespaceName, queueResult.Value.ForwardDeadLetteredMessagesTo, ServiceBusResourceType.Topic, true, serviceBusAdministrationClient);

            // Wraps the queue status in an EntityDescription to get the same status text and icon
            // format used for topics.
            var description2 = new EntityDescription(queueResult.Value.Status)
            {
                Name = queueResult.Value.Name
            };

            // defaultMessageTimeToLive shows "Never expire" when the days reach
            // TimeSpan.MaxValue.Days (10675199), which catches an unlimited lifetime; any shorter
            // value goes through ToReadableString. Unlike the subscription dialog,
            // scheduledMessageCount is a real count here. The four ignore-time fields come only
            // from a queue override and are empty strings without one. "O" gives a round-trip
            // form, and SpecifyKind marks the value as UTC before it is formatted with "u".
            return new
            {
                resourceName = queueResult.Value.Name,
                entityName = queueResult.Value.Name,
                entityState = description2.Status,
                entityStatus = description2.StatusIcon,
                type = "Service Bus Queue",
                indefaultMode = isDefaultMode,
                resourceGroup,
                tenantId = serviceBusOption.TenantId,
                subscriptionName,
                description = serviceBusOption.Description,
                serviceBusName = namespaceName,
                subscriptionId,
                size = Doubles.ConvertByteSizeToString(queuePropertiesResult.Value.SizeInBytes, 1),
                maxSize = queueResult.Value.MaxSizeInMegabytes,
                azureLink = LinkToAzurePortal(applicationName, serviceBusOption, queueResult.Value.Name, null, null),
                region = GetLocationDisplayName(serviceBusOption, resourceGroupResult.Location),
                createdAtUtc = queuePropertiesResult.Value.CreatedAt.ToString("u"),
                createdAt = queuePropertiesResult.Value.CreatedAt.DateTime.ToString(),
                updatedAtUtc = queuePropertiesResult.Value.UpdatedAt.ToString("u"),
                updatedAt = queuePropertiesResult.Value.UpdatedAt.DateTime.ToString(),
                accessedAtUtc = queuePropertiesResult.Value.AccessedAt.ToString("u"),
                accessedAt = queuePropertiesResult.Value.AccessedAt.DateTime.ToString(),
                forwardTo = queueResult.Value.ForwardTo?.Replace($"https://{namespaceName}.servicebus.windows.net/", "").Replace($"sb://{namespaceName}.servicebus.windows.net/", ""),
                forwardToFullUrl = queueResult.Value.ForwardTo ?? "Disabled",
                forwardToLink = forwardStatus.Item2,
                forwardToStatus = forwardStatus.Item1,
                forwardDeadLetterTo = queueResult.Value.ForwardDeadLetteredMessagesTo?.Replace($"https://{namespaceName}.servicebus.windows.net/", "").Replace($"sb://{namespaceName}.servicebus.windows.net/", ""),
                forwardDeadLetterToFullUrl = queueResult.Value.ForwardDeadLetteredMessagesTo,
                forwardDeadLetterToLink = forwardDeadLetterStatus.Item2,
                forwardDeadLetterToStatus = forwardDeadLetterStatus.Item1,
                deadLetteringOnMessageExpiration = queueResult.Value.DeadLetteringOnMessageExpiration,
                deadLetteringOnMessageExpirationIcon = _messageQueueHelper.DeadLetteringOnMessageExpirationIcon(queueResult.Value.DeadLetteringOnMessageExpiration),
                deadLetteringOnMessageExpirationStatusTitle = _messageQueueHelper.DeadLetteringOnMessageExpirationStatusTitle(queueResult.Value.DeadLetteringOnMessageExpiration),
                deadLetteringOnMessageExpirationTitle = _messageQueueHelper.DeadLetteringOnMessageExpirationTitle(queueResult.Value.DeadLetteringOnMessageExpiration),
                requiresSession = queueResult.Value.RequiresSession,
                defaultMessageTimeToLive = queueResult.Value.DefaultMessageTimeToLive.Days >= TimeSpan.MaxValue.Days ? "Never expire" : queueResult.Value.DefaultMessageTimeToLive.ToReadableString(),
                action = editMode ? "Edit" : "Details",
                activeMessageCount = queuePropertiesResult.Value.ActiveMessageCount,
                deadLetterMessageCount = queuePropertiesResult.Value.DeadLetterMessageCount,
                scheduledMessageCount = queuePropertiesResult.Value.ScheduledMessageCount,
                transferMessageCount = queuePropertiesResult.Value.TransferMessageCount,
                transferDeadLetterMessageCount = queuePropertiesResult.Value.TransferDeadLetterMessageCount,
                totalMessageCount = queuePropertiesResult.Value.TotalMessageCount,
                duplicatedDetectionHistoryTimeWindow = queueResult.Value.DuplicateDetectionHistoryTimeWindow.ToReadableString(),
                requiresDuplicateDetection = queueResult.Value.RequiresDuplicateDetection,
                enablePartitioning = queueResult.Value.EnablePartitioning,
                enableBatchedOperations = queueResult.Value.EnableBatchedOperations,
                lockDuration = queueResult.Value.LockDuration.ToReadableString(),
                evaluationType = _messageQueueHelper.GetEvaluationTypeText(setting.EvaluationType),
                inEditMode = editMode,
                queueName = resourceName,
                description_input = description,
                queueName_text_hidden = false,
                deleteMessageOnResubmit_checkbox = deleteMessageOnResubmitValue ? "checked" : string.Empty,
                warningTimeSpan = setting.WarningTimeSpan,
                errorTimeSpan = setting.ErrorTimeSpan,
                warningLimit = setting.WarningLimit,
                errorLimit = setting.ErrorLimit,
                warningQuota = setting.WarningQuota,
                errorQuota = setting.ErrorQuota,
                evaluationTypes = GetEvaluationTypes(new EvaluationType[] {
                    EvaluationType.None,
                    EvaluationType.Fixed,
                    EvaluationType.Percent,
                    EvaluationType.ComesFirst
                }.ToList(), setting.EvaluationType),
                evaluationType_select = (int)setting.EvaluationType,
                ignoreDateTimeUtc = specificQueue?.IgnoreDateTimeUtc?.ToString("O") ?? string.Empty,
                ignoreDateTimeLocal = specificQueue?.IgnoreDateTimeUtc is not null
                    ? ConvertUtcToLocalForDisplay(specificQueue.IgnoreDateTimeUtc.Value)
                    : string.Empty,
                ignoreDateTimeLocalUniversalIso8601 = specificQueue?.IgnoreDateTimeUtc is not null
                    ? DateTime.SpecifyKind(specificQueue.IgnoreDateTimeUtc.Value, DateTimeKind.Utc).ToString("u")
                    : string.Empty,
                ignoreDateTimeLocalString = specificQueue?.IgnoreDateTimeUtc?.ToString() ?? string.Empty
            };
        }

        #endregion Service Bus Queue

        #endregion Publish Resource Configuration methods
    }
}
