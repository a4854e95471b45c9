/*
 * Builds the details or edit view for one Service Bus topic subscription, and stores threshold
 * settings for a topic. Both methods split the application name into cluster, resource and
 * namespace names and use the first two to find a ServiceBusOption; a non-null result from that
 * lookup is returned instead. The view combines configured thresholds with live topic and
 * subscription data, some of it cached, into one collection whose templates depend on edit mode.
 * The save path updates or appends a SpecificTopic and then hands the settings model to
 * SaveSettingsAndClearCache.
 */
namespace Gallerel.MonitoringAgent.MessageQueue
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.Concurrent;

    using Microsoft.Win32;

    using Gallerel.Libraries.Common;
    using Gallerel.Libraries.Common.Generic;

    using Gallerel.Libraries.Api;
    using Gallerel.Libraries.Service;
    using Gallerel.Libraries.Agents;
    using Gallerel.Libraries.Service.Models;
    using Collection_Json = Gallerel.Libraries.Models.Generic.Api.Collection_Json;

    using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Helpers;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;

    using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Extensions;

    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels;

    using Azure.Messaging.ServiceBus.Administration;

    using LazyCache;
    using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
    using SpecificTopic = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings.SpecificTopic;



    public partial class ServiceApi : MonitoringAgentServiceApiBase, Gallerel.MonitoringAgent.MessageQueue.Base.Contracts.IMessageQueueContract
    {
        /// <summary>
        /// Returns a single-item collection for the subscription named in resourceName. Each async
        /// Service Bus call is awaited with GetAwaiter().GetResult(), so the calling thread waits
        /// for all lookups before the payload is built.
        /// </summary>
        Collection_Json.ApiCollection EditServiceBusTopicSubscription(string resourceName, string applicationName, bool editMode)
        {
            // The settings are read here on every call, whereas SaveTopic receives its settings
            // model from the caller.
            var azureSubscriptionNamespace = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>(); //Reads Host Information and Settings

            string clusterName, rsName, namespaceName, topicName, topicSubscriptionName;
            // clusterName and rsName select the ServiceBusOption below, and namespaceName scopes
            // every topic and subscription lookup.
            ServiceBusHelper.GetNamesFromApplication(applicationName, out clusterName, out rsName, out namespaceName);

            // When resp is non-null it is returned as is, so nothing below runs without a located
            // sbOption.
            var resp = TryLocateServiceBusOptionsFromSettingModel(azureSubscriptionNamespace, clusterName, rsName, out ServiceBusOption sbOption);
            if (resp != null) return resp;

            // Here resourceName carries both the topic and the subscription; in SaveTopic it is
            // used directly as the topic name.
            ServiceBusHelper.GetTopicSubscriptionPathName(resourceName, out topicName, out topicSubscriptionName);

            var azureSubscription = ServiceBusHelper.GetAzureSubscription(sbOption, clusterName);
            SpecificTopic specificTopic = null;

            // The entry has to match both the topic name and the namespace, so a same-named topic
            // in another namespace keeps the defaults.
            specificTopic = sbOption.SpecificTopics.FirstOrDefault(q => Gallerel.Libraries.Common.Generic.Strings.Compare(q.TopicName, topicName, true) && Gallerel.Libraries.Common.Generic.Strings.Compare(q.ServiceBusName, namespaceName, true));

            // The key joins namespace and topic, for example "Topic_ns1_orders". Cached properties
            // are reused for five minutes, so changes to the topic can appear up to five minutes
            // late.
            var topicProperties = _cache.GetOrAddAsync($"Topic_{namespaceName}_{topicName}", () => ServiceBusHelper.GetTopicProps(sbOption, namespaceName, topicName), DateTimeOffset.UtcNow.AddMinutes(5)).GetAwaiter().GetResult();

            // The subscription lookup is given the possibly cached topic properties, while the
            // runtime properties on the next line are fetched fresh on every call.
            var subscriptionDescription = NewServiceBusHelper.GetTopicSubscriptionAsync(sbOption, namespaceName, topicProperties, topicSubscriptionName, true).GetAwaiter().GetResult();

            var topicRuntimeProperties = NewServiceBusHelper.GetTopicPropertiesAsync(sbOption, namespaceName, topicName).GetAwaiter().GetResult();
            // Static and runtime properties are combined into a description that supplies the
            // topic status, the status icon and the portal links.
            var topicDescription = NewServiceBusHelper.GetTopicDescription(topicProperties, topicRuntimeProperties);

            // Thresholds start from the namespace-wide subscription defaults and are narrowed
            // below when a more specific entry exists.
            var quotaTime = sbOption.TopicSubscriptionDefault;

            var useDefaultTopicSubscriptionSettings = true;
            var isDefault = true;
            var description = string.Empty;
            var deleteMessageOnResubmit = false;


            // Fallback chain: with no SpecificTopic the defaults apply and both flags stay true. A
            // SpecificTopic without a matching subscription gives topic-level thresholds, with
            // isDefault false but useDefaultTopicSubscriptionSettings still true. A matching
            // subscription also supplies its own thresholds, description and resubmit flag. The
            // subscription name is compared with ==, so it is case-sensitive, unlike the topic
            // match.
            if (specificTopic is not null)
            {
                isDefault = false;
                var specificTopicSubscription = specificTopic.SpecificTopicSubscriptions.FirstOrDefault(t => t.SubscriptionName == topicSubscriptionName);

                // SpecificTopic can be assigned to quotaTime, so a topic entry carries the same
                // threshold members that the defaults and the subscription entries expose.
                quotaTime = specificTopic;
                if (specificTopicSubscription is not null)
                {
                    useDefaultTopicSubscriptionSettings = false;
                    quotaTime = specificTopicSubscription;

                    description = specificTopicSubscription.Description;
                    deleteMessageOnResubmit = specificTopicSubscription.DeleteMessageOnResubmit;
                }
            }
            var subscriptionManager = ServiceBusHelper.GetSubscriptionsManager(sbOption);

            // The resource group is cached for fifteen minutes under the Azure subscription id and
            // resource name; only its Location is used, to get the location display name.
            var resourceGroup = _cache.GetOrAdd($"GetResourceGroup-{azureSubscription.SubscriptionId}_{rsName}", () => ServiceBusHelper.getResourceGroup(azureSubscription, rsName), DateTimeOffset.UtcNow.AddMinutes(15));

            // Both forward targets are checked as queues. The two calls differ only in the target
            // they check and in the final flag, false for normal forwarding and true for
            // dead-lettered forwarding.
            var ForwardToStatus = ServiceBusHelper.CheckForwardToStatus(sbOption, rsName, namespaceName, subscriptionDescription.ForwardTo, ServiceBusResourceType.Queue, false);
            var ForwardDeadLetteredMessagesToStatus = ServiceBusHelper.CheckForwardToStatus(sbOption, rsName, namespaceName, subscriptionDescription.ForwardDeadLetteredMessagesTo, ServiceBusResourceType.Queue, true);

            var collection = CreateCollection_SingleOk(new
            {
                topicSubscriptionName,
                useDefaultTopicSubscriptionSettings,
                isDefault,

                portalLink = ServiceBusHelper.LinkToAzurePortal(applicationName, sbOption, null, topicDescription, subscriptionDescription: subscriptionDescription),
                topicportalLink = ServiceBusHelper.LinkToAzurePortal(applicationName, sbOption, null, topicDescription),

                topicStatusIcon = topicDescription.StatusIcon,
                topicStatus = topicDescription.Status,

                topicUserMetadata = topicRuntimeProperties.Name,

                subscriptionStatus = subscriptionDescription.Status,
                subscriptionStatusIcon = subscriptionDescription.StatusIcon,


                subscriptionId = sbOption.SubscriptionId,
                tenantId = sbOption.TenantId,
                serviceType = "Service Bus Topic Subscription",
                computerName = namespaceName,
                serviceName = rsName,
                endpoint = azureSubscription.DisplayName,
                description = sbOption.Description,

                location = ServiceBusHelper.GetLocationDisplayName(sbOption, resourceGroup.Location),

                // Timestamp
                createdAtIso8601 = subscriptionDescription.CreatedAt.ToString("u"),
                createdAt = subscriptionDescription.CreatedAt.DateTime.ToString(),

                updatedAtIso8601 = subscriptionDescription.UpdatedAt.ToString("u"),
                updatedAt = subscriptionDescription.UpdatedAt.DateTime.ToString(),

                accessedAtIso8601 = subscriptionDescription.AccessedAt.ToString("u"),
                accessedAt = subscriptionDescription.AccessedAt.DateTime.ToString(),

                requiresSession = subscriptionDescription.RequiresSession,

                forwardTo = subscriptionDescription.ForwardTo?.Replace($"https://{namespaceName}.servicebus.windows.net/", string.Empty).Replace($"sb://{namespaceName}.servicebus.windows.net/", string.Empty),
                forwardToRaw = subscriptionDescription.ForwardTo ?? "Disabled",

                forwardToStatus = ForwardToStatus.statusDescription,
                forwardToEvalutationType = ForwardToStatus.statusIcon,

                forwardDeadLetteredMessagesTo = subscriptionDescription.ForwardDeadLetteredMessagesTo?.Replace($"https://{namespaceName}.servicebus.windows.net/", string.Empty).Replace($"sb://{namespaceName}.servicebus.windows.net/", string.Empty),
                forwardDeadLetteredMessagesToRaw = subscriptionDescription.ForwardDeadLetteredMessagesTo,

                forwardDeadLetteredMessagesToStatus = ForwardDeadLetteredMessagesToStatus.statusDescription,
                forwardDeadLetteredMessagesToEvalutationType = ForwardDeadLetteredMessagesToStatus.statusIcon,


                deadLetteringOnMessageExpiration = subscriptionDescription.DeadLetteringOnMessageExpiration,
                deadLetteringOnMessageExpirationIcon = subscriptionDescription.DeadLetteringOnMessageExpiration.DeadLetteringOnMessageExpirationIcon(),
                deadLetteringOnMessageExpirationStatusTitle = subscriptionDescription.DeadLetteringOnMessageExpiration.DeadLetteringOnMessageExpirationStatusTitle(),
                deadLetteringOnMessageExpirationTitle = subscriptionDescription.DeadLetteringOnMessageExpiration.DeadLetteringOnMessageExpirationTitle(),

                enableDeadLetteringOnFilterEvaluationExceptions = subscriptionDescription.EnableDeadLetteringOnFilterEvaluationExceptions,
                sizeInBytes = Doubles.ConvertByteSizeToString(subscriptionDescription.SizeInBytes),
                maxSizeInMegabytes = subscriptionDescription.MaxSizeInMegabytes,

                contextWindows = editMode ? "Edit" : "Details",

                // User Metadata
                userMetadata = subscriptionDescription.ActiveMessageCount, // Active Message Count

                // Metadata
                messageCount = subscriptionDescription.DeadLetterMessageCount,
                size = "N/A",
                outputconnectorCopybodyTo = subscriptionDescription.TransferMessageCount,
                inboundProcessingCount = subscriptionDescription.TransferDeadLetterMessageCount,

                totalMessageCount = subscriptionDescription.TotalMessageCount,

                enableBatchedOperations = subscriptionDescription.EnableBatchedOperations,
                duplicateDetectionHistoryTimeWindow = subscriptionDescription.DuplicateDetectionHistoryTimeWindow.ToReadableString(),

                requireDuplicateDetection = subscriptionDescription.RequiresDuplicateDetection,
                enablePartitioning = subscriptionDescription.EnablePartitioning,
                lockDuration = subscriptionDescription.LockDuration.ToReadableString(),
                evaluationType = quotaTime.EvaluationType.GetEvaluationTypeText(),

                filterTypes = subscriptionDescription.Rules.Select(ruleDescriptionObj => Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers.ServiceBusHelper.GetRuleFilterType(ruleDescriptionObj)).ToList().OrderBy(r => r.Name),
                filterTypesCount = subscriptionDescription.Rules.Select(ruleDescriptionObj => Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers.ServiceBusHelper.GetRuleFilterType(ruleDescriptionObj)).ToList().Select(r => r.Name).Count(),

                editMode,

                // General Settings
                topicSubscriptionSettings = new
                {
                    topicSubscriptionName,
                    description,
                    deleteMessageOnResubmit = deleteMessageOnResubmit ? "checked" : string.Empty,
                    warningTimeSpan = quotaTime.WarningTimeSpan,
                    errorTimeSpan = quotaTime.ErrorTimeSpan,
                    warningLimit = quotaTime.WarningLimit,
                    errorLimit = quotaTime.ErrorLimit,
                    warningQuota = quotaTime.WarningQuota,
                    errorQuota = quotaTime.ErrorQuota,
                    evaluationTypes = GetEvaluationTypes(new List<EvaluationType>() { EvaluationType.Report, EvaluationType.Relative, EvaluationType.Absolute, EvaluationType.AbsoluteRelativeToStartupTime }, quotaTime.EvaluationType),
                    evaluationType = (int)quotaTime.EvaluationType
                },
            });


            // Both variants share the common scripts and header. Edit mode adds the edit form, and
            // details mode adds the queue and subscription detail templates.
            if (editMode)
            {
                collection.Template = GetTemplates(new List<string>() { "_CommonScripts", "ServiceBusTopicSubscriptionScripts", "ServiceBusTopicSubscriptionHeader", "ServiceBusTopicSubscriptionEdit" });
            }
            else
            {
                collection.Template = GetTemplates(new List<string>() { "_CommonScripts", "ServiceBusTopicSubscriptionScripts", "ServiceBusTopicSubscriptionHeader", "ServiceBusQueueDetails", "ServiceBusTopicSubscriptionDetails" });
            }

            // This view is returned with an ETag, while SaveTopic answers with a plain
            // Response_Ok.
            return Response_Ok_WithEtag(collection);
        }

        /// <summary>
        /// data is JSON for TopicThresholds. The Topic* fields set the topic's own thresholds, and
        /// the unprefixed fields set the topic-level thresholds that subscriptions without their
        /// own entry fall back to in EditServiceBusTopicSubscription.
        /// </summary>
        Collection_Json.ApiCollection SaveTopic(string resourceName, string applicationName, RemoteConfigurationSettingsModel settingsModel, Collection_Json.Collection collection, string data)
        {
            string clusterName, rsName, namespaceName;
            ServiceBusHelper.GetNamesFromApplication(applicationName, out clusterName, out rsName, out namespaceName);


            var resp = TryLocateServiceBusOptionsFromSettingModel(settingsModel, clusterName, rsName, out ServiceBusOption sbOption);
            if (resp != null) return resp;

            // If data is the JSON literal null, editTopicThreshold is null and the first member
            // access below throws before anything is saved.
            var editTopicThreshold = Newtonsoft.Json.JsonConvert.DeserializeObject<TopicThresholds>(data);

            // As in the subscription view, this lookup matches on both topic name and namespace,
            // case-insensitively. An entry saved for one namespace is therefore not reused for a
            // same-named topic elsewhere.
            var specificTopic = sbOption.SpecificTopics.FirstOrDefault(q => Gallerel.Libraries.Common.Generic.Strings.Compare(q.TopicName, resourceName, true) && Gallerel.Libraries.Common.Generic.Strings.Compare(q.ServiceBusName, namespaceName, true));


            // Updating an existing entry in place leaves its SpecificTopicSubscriptions untouched,
            // so thresholds saved for individual subscriptions survive a topic save.
            if (specificTopic is not null)
            {
                // TopicSettings carries only evaluation type and quotas; the time spans and limits
                // live on the entry itself.
                specificTopic.TopicSettings.EvaluationType = editTopicThreshold.TopicEvaluationType;
                specificTopic.TopicSettings.WarningQuota = editTopicThreshold.TopicWarningQuota;
                specificTopic.TopicSettings.ErrorQuota = editTopicThreshold.TopicErrorQuota;
                specificTopic.Description = editTopicThreshold.TopicDescription;
                

                specificTopic.EvaluationType = editTopicThreshold.EvaluationType;
                specificTopic.WarningQuota = editTopicThreshold.WarningQuota;
                specificTopic.ErrorQuota = editTopicThreshold.ErrorQuota;
                // TimeSpan.Parse throws on a malformed or null string, for example "00:05:00"
                // gives five minutes. A throw here comes after the earlier fields are already
                // assigned, and the save below never runs.
                specificTopic.WarningTimeSpan = TimeSpan.Parse(editTopicThreshold.WarningTimeSpan);
                specificTopic.ErrorTimeSpan = TimeSpan.Parse(editTopicThreshold.ErrorTimeSpan);
                specificTopic.WarningLimit = editTopicThreshold.WarningLimit;
                specificTopic.ErrorLimit = editTopicThreshold.ErrorLimit;

            }
            else
            {
                // A new entry is tied to this namespace, so a later lookup by topic name and
                // namespace will find it.
                var specificTopics = sbOption.SpecificTopics;

                var newSpecificTopic = new SpecificTopic()
                {
                    TopicName = resourceName,
                    ServiceBusName = namespaceName,
                    Description = editTopicThreshold.TopicDescription,
                    TopicSettings = new QuotaTimeLimit()
                    {
                        EvaluationType = editTopicThreshold.TopicEvaluationType,
                        WarningQuota = editTopicThreshold.TopicWarningQuota,
                        ErrorQuota = editTopicThreshold.TopicErrorQuota
                    },
                    SpecificTopicSubscriptions = new List<SpecificTopicSubscription>()
                };

                newSpecificTopic.EvaluationType = editTopicThreshold.EvaluationType;
                newSpecificTopic.WarningQuota = editTopicThreshold.WarningQuota;
                newSpecificTopic.ErrorQuota = editTopicThreshold.ErrorQuota;
                // Parsing happens before the Add, so a bad time span throws with the list
                // unchanged.
                newSpecificTopic.WarningTimeSpan = TimeSpan.Parse(editTopicThreshold.WarningTimeSpan);
                newSpecificTopic.ErrorTimeSpan = TimeSpan.Parse(editTopicThreshold.ErrorTimeSpan);
                newSpecificTopic.WarningLimit = editTopicThreshold.WarningLimit;
                newSpecificTopic.ErrorLimit = editTopicThreshold.ErrorLimit;

                specificTopics.Add(newSpecificTopic);
            }
            // Saving comes only after every field is set and the new entry, if any, has been
            // appended.
            SaveSettingsAndClearCache(settingsModel, false);

            // Success is reported as one item with StatusOk true, added to the collection passed
            // in by the caller.
            var executedActionMessage = new ExecutedActionMessage { StatusOk = true };
            collection.Items.Add(new Collection_Json.Item { Data = executedActionMessage });

            return Response_Ok(collection);
        }


    }
}
