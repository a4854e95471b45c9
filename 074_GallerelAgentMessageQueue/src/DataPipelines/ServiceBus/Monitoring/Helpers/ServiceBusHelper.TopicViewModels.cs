/*
 * Assembles the view models for a Service Bus topic page and a topic-subscription page, both in
 * details or edit mode. Each method first resolves the matching ServiceBusOption and namespace
 * through LocateServiceBusOptionAndManagers and returns that call's error object unchanged if it
 * has one. Next it chooses the health and quota settings: a configured specific entry wins over
 * the option's defaults. It then reads live topic and subscription data through an admin client,
 * blocking on each async call. Finally it projects everything into an anonymous object, so callers
 * get a loosely typed result that is either a view model or an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Azure.Messaging.ServiceBus.Administration;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Services.ServiceBus;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Azure.Extensions;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.Base;
using Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

public partial class ServiceBusHelper : IServiceBusHelper
{
    /// <summary>
    /// Builds the topic view model named by resourceName. EditMode is set to true on every call.
    /// ViewMode is the field that follows editMode, giving "Edit" or "Details".
    /// </summary>
    public object EditServiceBusTopic(string resourceName, string applicationName, bool editMode,
            List<ServiceBusOption> serviceBusOptions)
    {
        // On failure the error object is returned in place of a view model, which is why the
        // return type is object rather than a concrete model.
        var result = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);
        if (result.Error != null)
            return result.Error;

        // Every lookup below runs against the single namespace that the located option resolves
        // to.
        var serviceBusOption = result.ServiceBusOption;
        var subscriptionName = result.SubscriptionName;
        var resourceGroup = result.ResourceGroup;
        var namespaceName = result.NamespaceName;
        var azureSubscription = result.AzureSubscription;

        // A specific entry must match both the topic name and the namespace through
        // _messageQueueHelper.Compare. If several entries match, the first one wins. If
        // SpecificTopics is null, the result is null and the defaults below stay in force.
        var specificTopic = serviceBusOption.SpecificTopics?.FirstOrDefault(q => _messageQueueHelper.Compare(q.TopicName, resourceName) && _messageQueueHelper.Compare(q.ServiceBusName, namespaceName));

        // The two kinds of settings come from different sources. evaluationSettings drives the
        // quota evaluation (EvaluationType, WarningQuota, ErrorQuota). evaluationDeliverySettings
        // drives the health time spans, limits and quotas. By default the second comes from the
        // topic-subscription defaults, not the topic defaults.
        QuotaTimeLimit evaluationSettings = serviceBusOption.TopicDefault;
        QuotaTimeLimit evaluationDeliverySettings = serviceBusOption.TopicSubscriptionDefault;
        var isDefaultTopicSettings = true;
        var topicDescription = string.Empty;

        // When a specific entry exists, the entry itself supplies the health settings and its
        // TopicSettings supply the quota settings. Its Description is copied into
        // topicDescription.
        if (specificTopic != null)
        {
            isDefaultTopicSettings = false;
            evaluationDeliverySettings = specificTopic;
            evaluationSettings = specificTopic.TopicSettings;
            topicDescription = specificTopic.Description;
        }

        // The namespace is read only for its Location. The topic and its runtime properties are
        // fetched separately and merged by GetTopicDescription. Each async call is completed
        // synchronously with GetAwaiter().GetResult(), so the calling thread waits for every round
        // trip in turn.
        var serviceBus = serviceBusManager.GetNamespace(namespaceName);
        var adminClient = CreateServiceBusAdminClient(serviceBusOption, namespaceName);
        var topic = GetTopicAsync(adminClient, resourceName).GetAwaiter().GetResult();
        var topicProperties = GetTopicPropertiesByName(adminClient, resourceName).GetAwaiter().GetResult();
        var topicDescriptionObject = GetTopicDescription(topic, topicProperties);
        // The topic's own Name from the live object is passed on here rather than resourceName.
        // Only the name and status of each subscription are kept further down, and they are sorted
        // by name.
        var topicSubscriptions = GetTopicSubscriptionsModelAsync(serviceBusOption, namespaceName, topic.Name, true).GetAwaiter().GetResult();
        // Timestamps appear twice. The "u" format converts the DateTimeOffset to UTC and prints it
        // as universal sortable text ending in Z. DateTime.ToString() drops the offset and prints
        // the stored clock time in the current culture's default format. Quota evaluation offers
        // only None and Percent, while the health evaluation offers None, Fixed, Percent and
        // ComesFirst. GetEvaluationTypes receives the currently selected type alongside each list.
        return new
        {
            IsDefaultTopicSettings = isDefaultTopicSettings,
            EditMode = true,
            Title = serviceBusOption.Name,
            ResourceName = resourceName,
            ResourceType = "Service Bus Topic",
            PortalLinkToAzure = LinkToAzurePortal(applicationName, serviceBusOption, null, topicDescriptionObject),
            TenantId = serviceBusOption.TenantId,
            AzureSubscriptionId = serviceBusOption.SubscriptionId,
            AzureSubscriptionDisplayName = subscriptionName,
            Description = serviceBusOption.Description,
            ResourceGroup = resourceGroup,
            Location = GetLocationDisplayName(serviceBusOption, serviceBus.Location),
            ServiceBusName = namespaceName,
            TopicSupportOrdering = topicDescriptionObject.SupportOrdering,
            TopicAccessedAt = topicDescriptionObject.AccessedAt.ToString("u"),
            TopicAccessedAtLocalTime = topicDescriptionObject.AccessedAt.DateTime.ToString(),
            TopicCreatedAt = topicDescriptionObject.CreatedAt.ToString("u"),
            TopicCreatedAtLocalTime = topicDescriptionObject.CreatedAt.DateTime.ToString(),
            TopicUpdatedAt = topicDescriptionObject.UpdatedAt.ToString("u"),
            TopicUpdatedAtLocalTime = topicDescriptionObject.UpdatedAt.DateTime.ToString(),
            TopicSize = Doubles.ConvertByteSizeToString(topicDescriptionObject.SizeInBytes, 1),
            TopicEnablePartitioning = topicDescriptionObject.EnablePartitioning,
            TopicEnableBatchedOperations = topicDescriptionObject.EnableBatchedOperations,
            TopicMaxSizeInMegabytes = topicDescriptionObject.MaxSizeInMegabytes,
            TopicSubscriptionCount = topicDescriptionObject.SubscriptionCount,
            TopicRequiresDuplicateDetection = topicDescriptionObject.RequiresDuplicateDetection,
            TopicStatus = topicDescriptionObject.Status,
            TopicStatusIcon = topicDescriptionObject.StatusIcon,
            ViewMode = editMode ? "Edit" : "Details",
            EvaluationType = _messageQueueHelper.GetEvaluationTypeText(evaluationSettings.EvaluationType),
            Adapters = new
            {
                IsDefault = true,
                Description = topicDescriptionObject.Description,
                EvaluationTypes = GetEvaluationTypes(new List<EvaluationType>
                        {
                            EvaluationType.None,
                            EvaluationType.Percent
                        },
                        evaluationSettings.EvaluationType),
                WarningQuota = evaluationSettings.WarningQuota,
                ErrorQuota = evaluationSettings.ErrorQuota,
                HealthWarningTimeSpan = evaluationDeliverySettings.WarningTimeSpan,
                HealthErrorTimeSpan = evaluationDeliverySettings.ErrorTimeSpan,
                HealthWarningLimit = evaluationDeliverySettings.WarningLimit,
                HealthErrorLimit = evaluationDeliverySettings.ErrorLimit,
                HealthErrorQuota = evaluationDeliverySettings.ErrorQuota,
                HealthWarningQuota = evaluationDeliverySettings.WarningQuota,
                HealthEvaluationTypes = GetEvaluationTypes(new List<EvaluationType>
                        {
                            EvaluationType.None,
                            EvaluationType.Fixed,
                            EvaluationType.Percent,
                            EvaluationType.ComesFirst
                        },
                        evaluationDeliverySettings.EvaluationType)
            },
            Subscriptions = topicSubscriptions.Select(s => new
            {
                s.Name,
                StatusIcon = s.StatusIcon,
                Status = s.Status
            }).OrderBy(s => s.Name).ToList()
        };
    }

    /// <summary>
    /// Builds the view model for one subscription of a topic. resourceName carries both the topic
    /// and the subscription name, and the two are split apart before any lookup.
    /// </summary>
    public object GetServiceBusTopicSubscriptionViewModel(string resourceName, string applicationName, bool editMode,
            List<ServiceBusOption> serviceBusOptions)
    {
        // Same early return as the topic view: any error object from locating the option goes back
        // to the caller as the result.
        var result = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);
        if (result.Error != null)
            return result.Error;

        var serviceBusOption = result.ServiceBusOption;
        var subscriptionName = result.SubscriptionName;
        var resourceGroup = result.ResourceGroup;
        var namespaceName = result.NamespaceName;
        var azureSubscription = result.AzureSubscription;

        // topicName is used for the specific-topic match and for the Azure lookups.
        // topicSubscriptionName selects the subscription and becomes the page title.
        GetTopicSubscriptionPathName(resourceName, out var topicName, out var topicSubscriptionName);

        // Matches on the topic part only, together with the namespace. Subscription-level
        // overrides are looked up inside this entry further down.
        var specificTopic = serviceBusOption.SpecificTopics?.FirstOrDefault(q => _messageQueueHelper.Compare(q.TopicName, topicName) && _messageQueueHelper.Compare(q.ServiceBusName, namespaceName));

        var serviceBus = serviceBusManager.GetNamespace(namespaceName);
        var adminClient = CreateServiceBusAdminClient(serviceBusOption, namespaceName);
        // The topic must be fetched before the subscription, because GetTopicSubscriptionAsync
        // takes the topic object rather than its name.
        var topic = GetTopicAsync(adminClient, topicName).GetAwaiter().GetResult();
        var topicSubscription = GetTopicSubscriptionAsync(serviceBusOption, namespaceName, topic, topicSubscriptionName, true).GetAwaiter().GetResult();
        var topicProperties = GetTopicPropertiesByName(adminClient, topicName).GetAwaiter().GetResult();
        var topicDescriptionObject = GetTopicDescription(topic, topicProperties);

        // Both defaults come from TopicSubscriptionDefault, which the code assigns to both a
        // QuotaTimeLimit and a QuotaTimeDeliveryLimit variable. One object therefore supplies the
        // evaluation values and the delivery-count values until something overrides them.
        QuotaTimeLimit evaluationSettings = serviceBusOption.TopicSubscriptionDefault;
        QuotaTimeDeliveryLimit deliverySettings = serviceBusOption.TopicSubscriptionDefault;

        var isDefaultQueueSettings = true;
        var isDefaultDeliverySettings = true;
        var deleteMessageOnResubmit = false;
        var noteText = string.Empty;

        // Settings resolve in three tiers. With no specific topic, both come from the defaults. A
        // specific topic alone replaces only evaluationSettings and leaves deliverySettings, the
        // note text and deleteMessageOnResubmit at their defaults. A matching subscription entry
        // inside it replaces both and also supplies the note and the resubmit flag.
        if (specificTopic != null)
        {
            isDefaultQueueSettings = false;
            evaluationSettings = specificTopic;
            if (specificTopic.SpecificTopicSubscriptions != null)
            {
                // A subscription entry matches only when both its TopicName and its
                // SubscriptionName compare equal. If SpecificTopicSubscriptions is null, this
                // lookup is skipped entirely.
                var specificQueueDelivery = specificTopic.SpecificTopicSubscriptions.FirstOrDefault(spSub => _messageQueueHelper.Compare(spSub.TopicName, topicName) && _messageQueueHelper.Compare(spSub.SubscriptionName, topicSubscriptionName));
                if (specificQueueDelivery != null)
                {
                    isDefaultDeliverySettings = false;

                    evaluationSettings = specificQueueDelivery;
                    deliverySettings = specificQueueDelivery;
                    noteText = specificQueueDelivery.Description;
                    deleteMessageOnResubmit = specificQueueDelivery.DeleteMessageOnResubmit;
                }
            }
        }

        // Resolve forward-to display values from the live topic subscription and check forward-chain status
        var forwardToResolved = CheckForwardToStatus(serviceBusOption, resourceGroup, namespaceName, topicSubscription.ForwardTo, ServiceBusResourceType.Topic, false, adminClient);
        // Each result is a tuple. Item1 becomes the ...ExistsText field and Item2 the ...Exists
        // field. The boolean argument is false for the normal forward target and true for the
        // dead-letter target.
        var deadLetterForwardToResolved = CheckForwardToStatus(serviceBusOption, resourceGroup, namespaceName, topicSubscription.ForwardDeadLetteredMessagesTo, ServiceBusResourceType.Topic, true, adminClient);

        // The lookup repeats the subscription-entry match from above. ignoreDateTimeUtcValue
        // therefore stays null unless a specific topic exists, it holds a matching subscription
        // entry, and that entry's IgnoreDateTimeUtc has a value.
        DateTimeOffset? ignoreDateTimeUtcValue = null;
        if (specificTopic != null)
        {
            var specificTopicSubscriptionForIgnoreDateTimeUtc = specificTopic.SpecificTopicSubscriptions?.FirstOrDefault(spSub => _messageQueueHelper.Compare(spSub.TopicName, topicName) && _messageQueueHelper.Compare(spSub.SubscriptionName, topicSubscriptionName));
            if (specificTopicSubscriptionForIgnoreDateTimeUtc?.IgnoreDateTimeUtc.HasValue == true)
        {
            ignoreDateTimeUtcValue = specificTopicSubscriptionForIgnoreDateTimeUtc.IgnoreDateTimeUtc;
        }
        }

        return new
        {
            Title = topicSubscriptionName,
            IsDefaultDeliverySettings = isDefaultDeliverySettings,
            IsDefaultQueueSettings = isDefaultQueueSettings,
            ResourceName = topicName,
            PortalLinkToAzure = LinkToAzurePortal(applicationName, serviceBusOption, null, topicDescriptionObject, new SubscriptionDescription { Name = topicSubscriptionName }),
            PortalLinkToNamespaceInAzure = LinkToAzurePortal(applicationName, serviceBusOption, null, topicDescriptionObject),
            TopicStatusIcon = topicDescriptionObject.StatusIcon,
            TopicStatus = topicDescriptionObject.Status,
            SubscriptionStatus = topicSubscription.Status,
            SubscriptionStatusIcon = topicSubscription.StatusIcon,
            AzureSubscriptionId = serviceBusOption.SubscriptionId,
            TenantId = serviceBusOption.TenantId,
            ResourceType = "Service Bus Topic Subscription",
            ServiceBusName = namespaceName,
            ResourceGroup = resourceGroup,
            AzureSubscriptionDisplayName = azureSubscription?.DisplayName ?? subscriptionName,
            Description = serviceBusOption.Description,
            Location = GetLocationDisplayName(serviceBusOption, serviceBus.Location),
            CreatedAt = topicSubscription.CreatedAt.ToString("u"),
            CreatedAtLocalTime = topicSubscription.CreatedAt.DateTime.ToString(),
            UpdatedAt = topicSubscription.UpdatedAt.ToString("u"),
            UpdatedAtLocalTime = topicSubscription.UpdatedAt.DateTime.ToString(),
            AccessedAt = topicSubscription.AccessedAt.ToString("u"),
            AccessedAtLocalTime = topicSubscription.AccessedAt.DateTime.ToString(),
            RequiresSession = topicSubscription.RequiresSession,
            ForwardTo = topicSubscription.ForwardTo?.Replace($"https://{namespaceName}.servicebus.windows.net/", "").Replace($"sb://{namespaceName}.servicebus.windows.net/", ""),
            ForwardToLink = topicSubscription.ForwardTo ?? "Disabled",
            ForwardToExists = forwardToResolved.Item2,
            ForwardToExistsText = forwardToResolved.Item1,
            ForwardDeadLetterMessagesTo = topicSubscription.ForwardDeadLetteredMessagesTo?.Replace($"https://{namespaceName}.servicebus.windows.net/", "").Replace($"sb://{namespaceName}.servicebus.windows.net/", ""),
            ForwardDeadLetterMessagesToLink = topicSubscription.ForwardDeadLetteredMessagesTo,
            ForwardDeadLetterMessagesToExists = deadLetterForwardToResolved.Item2,
            ForwardDeadLetterMessagesToExistsText = deadLetterForwardToResolved.Item1,
            DeadLetteringMessagesOnExpiration = topicSubscription.DeadLetteringOnMessageExpiration,
            DeadLetteringMessagesOnExpirationIcon = _messageQueueHelper.DeadLetteringOnMessageExpirationIcon(topicSubscription.DeadLetteringOnMessageExpiration),
            DeadLetteringMessagesOnExpirationStatusTitle = _messageQueueHelper.DeadLetteringOnMessageExpirationStatusTitle(topicSubscription.DeadLetteringOnMessageExpiration),
            DeadLetteringMessagesOnExpirationTitle = _messageQueueHelper.DeadLetteringOnMessageExpirationTitle(topicSubscription.DeadLetteringOnMessageExpiration),
            DeadLetteringMessagesOnFilterEvaluationExceptions = topicSubscription.EnableDeadLetteringOnFilterEvaluationExceptions,
            DeadLetteringMessagesOnFilterEvaluationExceptionsIcon = "N/A",
            TopicSize = topicDescriptionObject.MaxSizeInMegabytes,
            ViewMode = editMode ? "Edit" : "Details",
            ActiveMessageCount = topicSubscription.ActiveMessageCount,
            DeadLetterMessageCount = topicSubscription.DeadLetterMessageCount,
            DeadLetterMessageCountIcon = "N/A",
            TransferMessageCount = topicSubscription.TransferMessageCount,
            TransferMessageDeadLetterCount = topicSubscription.TransferDeadLetterMessageCount,
            TotalMessageCount = topicSubscription.TotalMessageCount,
            EnableBatchedOperations = topicSubscription.EnableBatchedOperations,
            DuplicateDetectionHistoryTimeWindow = topicSubscription.DuplicateDetectionHistoryTimeWindow.ToReadableString(),
            RequiresDuplicateDetection = topicSubscription.RequiresDuplicateDetection,
            EnablePartitioning = topicDescriptionObject.EnablePartitioning,
            LockDuration = topicSubscription.LockDuration.ToReadableString(),
            EvaluationType = _messageQueueHelper.GetEvaluationTypeText(evaluationSettings.EvaluationType),
            Rules = topicSubscription.Rules.Select(rule => new
            {
                rule.Name
            }).OrderBy(r => r.Name).ToList(),
            RulesCount = topicSubscription.Rules.Count,
            IsInEditMode = editMode,
            Adapters = new
            {
                Title = topicSubscriptionName,
                Description = noteText,
                DeleteMessageOnResubmit = deleteMessageOnResubmit ? "checked" : string.Empty,
                HealthWarningTimeSpan = evaluationSettings.WarningTimeSpan,
                HealthErrorTimeSpan = evaluationSettings.ErrorTimeSpan,
                HealthWarningLimit = evaluationSettings.WarningLimit,
                HealthErrorLimit = evaluationSettings.ErrorLimit,
                HealthWarningQuota = evaluationSettings.WarningQuota,
                HealthErrorQuota = evaluationSettings.ErrorQuota,
                EvaluationTypes = GetEvaluationTypes(new List<EvaluationType>
                        {
                            EvaluationType.None,
                            EvaluationType.Fixed,
                            EvaluationType.Percent,
                            EvaluationType.ComesFirst
                        },
                        evaluationSettings.EvaluationType),
                EvaluationTypeId = (int)evaluationSettings.EvaluationType,
                AutoForwardLevels = GetAutoForwardLevels(evaluationSettings.AutoForwardLevel),
                AutoForwardLevelId = (int)evaluationSettings.AutoForwardLevel,
                HealthDeliveryCountEvaluationTypes = GetEvaluationTypes(new List<EvaluationType>
                        {
                            EvaluationType.None,
                            EvaluationType.Fixed
                        },
                        (EvaluationType)(deliverySettings?.DeliveryCountEvaluationType ?? 0)),
                HealthDeliveryCountEvaluationType = (int)(deliverySettings?.DeliveryCountEvaluationType ?? 0),
                HealthDeliveryCountWarningQuota = deliverySettings?.WarningDeliveryCount ?? 0,
                HealthDeliveryCountErrorQuota = deliverySettings?.ErrorDeliveryCount ?? 0,
                MaxDeliveryCount = topicSubscription?.MaxDeliveryCount ?? 0,
                IgnoreDateTimeUtc = _ignoreDateTimeService.FormatUtcForStorage(ignoreDateTimeUtcValue),
                IgnoreDateTimeLocal = _ignoreDateTimeService.ConvertUtcToLocalForDisplay(ignoreDateTimeUtcValue),
                IgnoreDateTimeLocalFormatted = ignoreDateTimeUtcValue.HasValue ? ignoreDateTimeUtcValue.Value.UtcDateTime.ToString("u") : string.Empty,
                IgnoreDateTimeLocalFormattedTooltip = ignoreDateTimeUtcValue.HasValue ? ignoreDateTimeUtcValue.Value.UtcDateTime.ToString() : string.Empty
            }
        };
    }
}
