/*
 * Builds the view data for two Service Bus pages of the monitoring agent's message queue API. One
 * is a topic edit or details page. The other is a paginated message list for a queue or a topic
 * subscription. Both methods first resolve the Service Bus options from the application name, and
 * if that lookup returns an error collection they return it unchanged. They then combine
 * configured thresholds, a cached resource group, cached topic metadata and freshly read runtime
 * properties into one model. They attach a list of named templates and answer with an ETag
 * response. Both methods use the same cache key formats, so an entry written by one can serve the
 * other while it lasts.
 */
using Azure.Messaging.ServiceBus.Administration;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Extensions;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels;
using Gallerel.MonitoringAgent.MessageQueue.Extensions;
using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
using SpecificTopic = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings.SpecificTopic;
using ServiceBusResourceType = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ServiceBusResourceType;
using System;
using System.Collections.Generic;
using System.Linq;
using LazyCache;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    public partial class ServiceApi : Libraries.Service.MonitoringAgentServiceApiBase, Base.Contracts.IMessageQueueContract, Libraries.Contracts.ServiceContracts.IMonitorAgentService, Libraries.Contracts.ServiceContracts.IBaseContract
    {
        /// <summary>
        /// Builds the topic page model for resourceName. editMode changes only the EditModeText
        /// label and the template set, not the data read. GetNamesFromApplication splits
        /// applicationName into app, resource group and namespace names, and these three drive
        /// every later lookup.
        /// </summary>
        private Libraries.Models.Generic.Api.Collection_Json.ApiCollection EditServiceBusTopic(string resourceName, string applicationName, bool editMode)
        {
            var topicName = resourceName;
            // The remote configuration settings are read here each time the method runs and are
            // the source for locating the Service Bus options.
            var remoteConfigurationSettingsModel = ReadFromSettingsFileJson<MonitoringAgent.MessageQueue.Models.Settings.RemoteConfigurationSettingsModel>();
            ServiceBusHelper.GetNamesFromApplication(applicationName, out var resourceAppName, out var resourceGroupName, out var namespaceName);

            // Get ServiceBus Options
            var apiResult = TryLocateServiceBusOptionsFromSettingModel(remoteConfigurationSettingsModel, resourceAppName, resourceGroupName, out var sbOption);

            // A non-null result from the lookup is returned unchanged as the response, ending the
            // method before any Azure call is made.
            if (apiResult != null)
            {
                return apiResult;
            }

            var azureSubscription = ServiceBusHelper.GetAzureSubscription(sbOption, resourceAppName);

            SpecificTopic topicSpecificSettings = null;
            if (azureSubscription != null)
            {
                // Check Azure Subscription & Return Settings
                if (sbOption == null)
                {
                    // A subscription was found but no options match it, so the resource cannot be
                    // tied to the configuration. The request fails with an exception rather than
                    // an error collection.
                    throw new ArgumentException($"Failed to match Resource '{resourceName}' with current configuration.");
                }

                // Topic-specific thresholds match on the exact, case-sensitive topic name. If
                // several entries share the name, the first one wins; if none matches, the
                // defaults stay in place.
                topicSpecificSettings = sbOption.SpecificTopics.FirstOrDefault(t => t.TopicName == topicName);
            }

            // Default settings
            var topicQuotaTimeLimit = sbOption.TopicDefault;
            var topicSubscriptionQuotaTimeLimit = sbOption.TopicSubscriptionDefault;
            // Stays true unless a topic-specific entry is found below; the page receives it as
            // IsDefaultSettings.
            var isDefaultSettings = true;

            // Specific threshold values?
            if (topicSpecificSettings != null)
            {
                isDefaultSettings = false;
                // The specific entry itself serves as the subscription threshold set, while its
                // TopicSettings property replaces the topic threshold set, so one entry overrides
                // both defaults at once.
                topicSubscriptionQuotaTimeLimit = topicSpecificSettings;
                topicQuotaTimeLimit = (topicSpecificSettings).TopicSettings;
            }

            var subscriptionsManager = ServiceBusHelper.GetSubscriptionsManager(sbOption);

            // The resource group is cached for 15 minutes per subscription id and group name.
            // azureSubscription is dereferenced for the key, so a null subscription fails here.
            var resourceGroup = this._cache.GetOrAdd($"GetResourceGroup-{azureSubscription.SubscriptionId}_{resourceGroupName}", () => subscriptionsManager.GetResourceGroup(azureSubscription.SubscriptionId, resourceGroupName), DateTimeOffset.UtcNow.AddMinutes(15));

            var applicationToUpdate = resourceName;

            // Topic metadata is cached for five minutes under a key made of namespace and topic
            // name, and GetPaginatedMessages uses the same key, so either method can fill it. The
            // call blocks through GetAwaiter().GetResult(), so a failure surfaces as its own
            // exception rather than an AggregateException.
            var topicProperties = this._cache
                             .GetOrAddAsync($"Topic_{namespaceName}_{resourceName}", () => NewServiceBusHelper.GetTopicAsync(sbOption, namespaceName, resourceName, false), DateTimeOffset.UtcNow.AddMinutes(5))
                             .GetAwaiter()
                             .GetResult();

            // Runtime properties are not cached and are fetched on every call, while the metadata
            // above may be up to five minutes old.
            var topicRuntimeProperties = NewServiceBusHelper.GetTopicPropertiesAsync(sbOption, namespaceName, resourceName).GetAwaiter().GetResult();

            // The subscription lookup uses the cached topic's own Name rather than resourceName.
            var topicSubscriptionsModel = NewServiceBusHelper.GetTopicSubscriptionsModelAsync(sbOption, namespaceName, topicProperties.Name, true).GetAwaiter().GetResult();

            // Merges the static and runtime properties into one description, which feeds the
            // portal link and most of the model fields below.
            var topicDescriptionConverted = NewServiceBusHelper.GetTopicDescription(topicProperties, topicRuntimeProperties);

            var linkToAzurePortal = ServiceBusHelper.LinkToAzurePortal(applicationName, sbOption, null, topicDescriptionConverted, null);

            // Anonymous model for the templates. Each timestamp appears twice: ToString("u")
            // converts to UTC and gives the sortable pattern yyyy-MM-dd HH:mm:ssZ, while
            // DateTime.ToString() formats the offset's clock time in the current culture. The
            // topic offers the None and Quota evaluation types, subscriptions offer None, Count,
            // Quota and Age, and each list is passed the current type. Subscriptions are reduced
            // to name, status and icon, then ordered by name.
            var model = new
            {
                IsDefaultSettings = isDefaultSettings,
                IsTopic = true,
                Name = sbOption.Name,
                ApplicationName = applicationToUpdate,
                ResourceType = "Service Bus Topic",
                LinkToAzurePortal = linkToAzurePortal,
                Tenant = sbOption.TenantId,
                Subscription = sbOption.SubscriptionId,
                ResourceGroup = resourceAppName,
                Description = sbOption.Description,
                ResourceGroupName = resourceGroupName,
                LocationDisplayName = ServiceBusHelper.GetLocationDisplayName(sbOption, resourceGroup.Location),
                NamespaceName = namespaceName,
                SupportOrdering = topicDescriptionConverted.SupportOrdering,
                AccessedTimeFormatted = topicDescriptionConverted.AccessedAt.ToString("u"),
                AccessedTimeFormattedUTC = topicDescriptionConverted.AccessedAt.DateTime.ToString(),
                CreatedTimeFormatted = topicDescriptionConverted.CreatedAt.ToString("u"),
                CreatedTimeFormattedUTC = topicDescriptionConverted.CreatedAt.DateTime.ToString(),
                ChangedTimeFormatted = topicDescriptionConverted.UpdatedAt.ToString("u"),
                ChangedTimeFormattedUTC = topicDescriptionConverted.UpdatedAt.DateTime.ToString(),
                CurrentSize = Libraries.Common.Generic.Doubles.ConvertByteSizeToString(topicDescriptionConverted.SizeInBytes),
                EnablePartitioning = topicDescriptionConverted.EnablePartitioning,
                EnableBatchedOperations = topicDescriptionConverted.EnableBatchedOperations,
                MaxSizeInMegaBytes = topicDescriptionConverted.MaxSizeInMegabytes,
                SubscriptionCount = topicDescriptionConverted.SubscriptionCount,
                RequiresDuplicateDetection = topicDescriptionConverted.RequiresDuplicateDetection,
                Status = topicDescriptionConverted.Status,
                StatusIcon = topicDescriptionConverted.StatusIcon,
                EditModeText = editMode ? "Edit" : "Details",
                EvaluationType = topicQuotaTimeLimit.EvaluationType.GetEvaluationTypeText(),

                TimeLimit = new
                {
                    IsEvaluationTypeWide = true,
                    Description = topicDescriptionConverted.Description,
                    EvaluationTypes = this.GetEvaluationTypes(new List<EvaluationType>() { EvaluationType.None, EvaluationType.Quota }, topicQuotaTimeLimit.EvaluationType),
                    topicQuotaTimeLimit.WarningQuota,
                    topicQuotaTimeLimit.ErrorQuota,
                    WarningTimeSpan = topicSubscriptionQuotaTimeLimit.WarningTimeSpan,
                    ErrorTimeSpan = topicSubscriptionQuotaTimeLimit.ErrorTimeSpan,
                    WarningLimit = topicSubscriptionQuotaTimeLimit.WarningLimit,
                    ErrorLimit = topicSubscriptionQuotaTimeLimit.ErrorLimit,
                    TopicSubscriptionQuotaTimeLimitErrorQuota = topicSubscriptionQuotaTimeLimit.ErrorQuota,
                    TopicSubscriptionQuotaTimeLimitWarningQuota = topicSubscriptionQuotaTimeLimit.WarningQuota,
                    TopicSubscriptionThreshold = this.GetEvaluationTypes(new List<EvaluationType>() { EvaluationType.None, EvaluationType.Count, EvaluationType.Quota, EvaluationType.Age }, topicSubscriptionQuotaTimeLimit.EvaluationType),
                },

                Subscriptions = topicSubscriptionsModel.Select(s => new { s.Name, s.StatusIcon, s.Status }).ToList().OrderBy(s => s.Name)
            };

            // Wraps the model as a single-item collection; the template set is chosen next by
            // editMode.
            var result = base.CreateCollection_SingleOk(model);

            if (editMode)
            {
                // Edit mode loads the edit form, while details mode loads the details view plus
                // the threshold details template; both share the common script, topic script and
                // header templates.
                result.Template = GetTemplates(new List<string>() { "_CommonScripts", "ServiceBusTopicScripts", "ServiceBusTopicHeader", "ServiceBusTopicEdit" });
            }
            else
            {
                result.Template = GetTemplates(new List<string>() { "_CommonScripts", "ServiceBusTopicScripts", "ServiceBusTopicHeader", "ServiceBusTopicDetails", "ServiceBusEntityThresholdDetails" });
            }

            // Answers with the collection through the base class's OK response with an ETag.
            return base.Response_Ok_WithEtag(result);
        }

        /// <summary>
        /// Get Paginated Messages from Queue and Forwarder statuses on entity.
        /// </summary>
        /// <param name="entityName">Queue or Topic Name.</param>
        /// <param name="topicSubscriptionName">Optional. Topic Subscription Name.</param>
        /// <param name="applicationName">Name of Application.</param>
        /// <param name="tabName">Optional. Name of current tab.</param>
        /// <param name="page">Page.</param>
        /// <param name="numberOfItems">Messages per page.</param>
        /// <param name="startPeekFrom">Sequence from to start list/peek. First time, always start from 0.</param>
        /// <returns>JSON Collection.</returns>
        private Libraries.Models.Generic.Api.Collection_Json.ApiCollection GetPaginatedMessages(string entityName, string topicSubscriptionName, string applicationName, string tabName, int page, int numberOfItems, long startPeekFrom = 0)
        {
            var entityNameToCheck = entityName;
            // The tab name is mapped to a queue type, which both the message listing and
            // SetViewDataMessageAndTimedOutFlag use later.
            var queueType = ServiceBusHelper.GetQueueTypeFromTabName(tabName);

            // Get ServiceBus Options
            var apiResult = this.TryLocateServiceBusOptions(applicationName, out var resourceAppName, out var resourceGroupName, out var namespaceName, out var sbOption);

            if (apiResult != null)
            {
                // A non-null lookup result is returned as the response unchanged, before any Azure
                // call.
                return apiResult;
            }

            var subscriptionsManager = ServiceBusHelper.GetSubscriptionsManager(sbOption);

            // Uses the same key format and 15-minute lifetime as EditServiceBusTopic but is keyed
            // on the options' SubscriptionId, so the entry is shared whenever that id equals the
            // one used there.
            var resourceGroup = this._cache.GetOrAdd($"GetResourceGroup-{sbOption.SubscriptionId}_{resourceGroupName}", () => subscriptionsManager.GetResourceGroup(sbOption.SubscriptionId, resourceGroupName), DateTimeOffset.UtcNow.AddMinutes(15));

            // Builds the list model with the requested page of messages; the resource group is
            // needed here only for its location display name.
            var result = ServiceBusHelper.GetListMessagesViewModel(sbOption, entityNameToCheck, topicSubscriptionName, page, numberOfItems, namespaceName, resourceGroupName, startPeekFrom, ServiceBusHelper.GetLocationDisplayName(sbOption, resourceGroup.Location), queueType);
            // These locals are filled by exactly one of the two branches below and used together
            // after them, so definite assignment requires both branches to set every one.
            string forwardTo;
            string forwardDeadLetter;
            DateTimeOffset createdTimeFormatted;
            DateTimeOffset changedTimeFormatted;
            DateTimeOffset accessedTimeFormatted;
            long currentSize;
            long maxSizeInMegaBytes;
            bool dlqOnMessageExpiration;
            bool requiresSession;

            // An empty or whitespace subscription name means entityName is a queue; otherwise
            // entityName is the topic and topicSubscriptionName is one of its subscriptions.
            if (string.IsNullOrWhiteSpace(topicSubscriptionName))
            {
                // Queue metadata and runtime properties are both read fresh, without the cache
                // used for topics.
                var queue = NewServiceBusHelper.GetQueueAsync(sbOption, namespaceName, entityName, false).GetAwaiter().GetResult();

                var queueRuntimeProperties = NewServiceBusHelper.GetQueuePropertiesAsync(sbOption, namespaceName, entityName, false).GetAwaiter().GetResult();

                forwardTo = queue.Value.ForwardTo;
                forwardDeadLetter = queue.Value.ForwardDeadLetteredMessagesTo;

                createdTimeFormatted = queueRuntimeProperties.Value.CreatedAt;
                changedTimeFormatted = queueRuntimeProperties.Value.UpdatedAt;
                accessedTimeFormatted = queueRuntimeProperties.Value.AccessedAt;

                currentSize = queueRuntimeProperties.Value.SizeInBytes;
                maxSizeInMegaBytes = queue.Value.MaxSizeInMegabytes;
                dlqOnMessageExpiration = queue.Value.DeadLetteringOnMessageExpiration;
                requiresSession = queue.Value.RequiresSession;

                // Every listed message is stamped with the queue's session flag.
                result.Messages.ForEach(m => { m.RequiresSession = queue.Value.RequiresSession; });

                result.IsQueue = true;
                result.CategoryName = "Service Bus Queue";
                result.Name = entityName;

                result.LinkToAzurePortal = ServiceBusHelper.LinkToAzurePortal(applicationName, sbOption, entityName, null, null);

                var entityInfo = new EntityDescription(queue.Value.Status)
                {
                    Name = queue.Value.Name
                };

                result.Status = entityInfo.Status;
                result.StatusIcon = entityInfo.StatusIcon;

                // TimeSpan.MaxValue.Days is 10675199, so a time-to-live at that day count is shown
                // as Never expire instead of a span of roughly 29,000 years.
                result.DefaultMessageTimeToLive = queue.Value.DefaultMessageTimeToLive.Days >= TimeSpan.MaxValue.Days ? "Never expire" : TimeSpans.ToReadableString(queue.Value.DefaultMessageTimeToLive, 0);
            }
            else
            {
                // Shares the Topic_ cache entry with EditServiceBusTopic, and the cached topic
                // object is passed on to the subscription lookup.
                var getTopicPropertiesResult = this._cache
                                         .GetOrAddAsync($"Topic_{namespaceName}_{entityName}", () => NewServiceBusHelper.GetTopicAsync(sbOption, namespaceName, entityName, false), DateTimeOffset.UtcNow.AddMinutes(5))
                                         .GetAwaiter()
                                         .GetResult();

                var topicRuntimeProperties = NewServiceBusHelper.GetTopicPropertiesAsync(sbOption, namespaceName, entityName).GetAwaiter().GetResult();

                var topicDescription = NewServiceBusHelper.GetTopicDescription(getTopicPropertiesResult, topicRuntimeProperties);

                // The subscription is read fresh; every forwarding, timestamp, size and session
                // field in this branch comes from it rather than from the topic.
                var topicSubscription = NewServiceBusHelper.GetTopicSubscriptionAsync(sbOption, namespaceName, getTopicPropertiesResult, topicSubscriptionName, false).GetAwaiter().GetResult();

                forwardTo = topicSubscription.ForwardTo;
                forwardDeadLetter = topicSubscription.ForwardDeadLetteredMessagesTo;

                createdTimeFormatted = topicSubscription.CreatedAt;
                changedTimeFormatted = topicSubscription.UpdatedAt;
                accessedTimeFormatted = topicSubscription.AccessedAt;

                currentSize = topicSubscription.SizeInBytes;
                maxSizeInMegaBytes = topicSubscription.MaxSizeInMegabytes;
                dlqOnMessageExpiration = topicSubscription.DeadLetteringOnMessageExpiration;

                requiresSession = topicSubscription.RequiresSession;

                // Every listed message is stamped with the subscription's session flag.
                result.Messages.ForEach(m => { m.RequiresSession = topicSubscription.RequiresSession; });

                result.IsQueue = false;
                result.CategoryName = "Service Bus Topic Subscription";
                result.Name = topicSubscriptionName;

                result.LinkToAzurePortal = ServiceBusHelper.LinkToAzurePortal(applicationName, sbOption, null, topicDescription, topicSubscription);
                // A second portal link points to the parent topic, since this page shows the
                // subscription together with its topic.
                result.TopicLinkToAzurePortal = ServiceBusHelper.LinkToAzurePortal(applicationName, sbOption, null, topicDescription, null);

                result.TopicStatusIcon = topicDescription.StatusIcon;
                result.TopicStatus = topicDescription.Status;
                result.TopicName = entityName;

                result.Status = topicSubscription.Status;
                result.StatusIcon = topicSubscription.StatusIcon;

                // Subscriptions show the topic's default time-to-live, using the same Never expire
                // cutoff as queues.
                result.DefaultMessageTimeToLive = topicDescription.DefaultMessageTimeToLive.Days >= TimeSpan.MaxValue.Days ? "Never expire" : TimeSpans.ToReadableString(topicDescription.DefaultMessageTimeToLive, 0);
            }

            (string Status, string Icon) forwardStatus = ServiceBusHelper.CheckForwardToStatus(sbOption, resourceGroupName, namespaceName, forwardTo, ServiceBusResourceType.Queue, false);
            (string Status, string Icon) forwardDLQStatus = ServiceBusHelper.CheckForwardToStatus(sbOption, resourceGroupName, namespaceName, forwardDeadLetter, ServiceBusResourceType.Queue, true);

            ServiceBusHelper.GetAzureSubscription(sbOption, resourceAppName);
            // Produces the same two timestamp forms as the topic page: UTC sortable and
            // culture-formatted clock time.
            result.CreatedTimeFormatted = createdTimeFormatted.ToString("u");
            result.CreatedTimeFormattedUTC = createdTimeFormatted.DateTime.ToString();
            result.ChangedTimeFormatted = changedTimeFormatted.ToString("u");
            result.ChangedTimeFormattedUTC = changedTimeFormatted.DateTime.ToString();
            result.AccessedTimeFormatted = accessedTimeFormatted.ToString("u");
            result.AccessedTimeFormattedUTC = accessedTimeFormatted.DateTime.ToString();
            // The byte count is turned into a readable size string, while the maximum stays a raw
            // megabyte number.
            result.CurrentSize = Doubles.ConvertByteSizeToString(currentSize);
            result.MaxSizeInMegaBytes = maxSizeInMegaBytes;
            // SubscriptionName receives the app name taken from the application name, not the
            // topic subscription name.
            result.SubscriptionName = resourceAppName;

            result.SetViewDataMessageAndTimedOutFlag(queueType, numberOfItems);

            result.ForwardTo = forwardTo?.Replace($"https://{namespaceName}.servicebus.windows.net/", "").Replace($"sb://{namespaceName}.servicebus.windows.net/", "");
            result.ForwardToTitle = forwardTo ?? "Disabled";
            result.ForwardToStatusIcon = forwardStatus.Icon;
            result.ForwardToStatus = forwardStatus.Status;

            // The dead-letter target is trimmed the same way, but its title keeps the full
            // address, or null if there is none.
            result.ForwardDeadLetteredMessagesTo = forwardDeadLetter?.Replace($"https://{namespaceName}.servicebus.windows.net/", "").Replace($"sb://{namespaceName}.servicebus.windows.net/", "");
            result.ForwardDeadLetteredMessagesToTitle = forwardDeadLetter;
            result.FwdDLQIcon = forwardDLQStatus.Icon;
            result.FwdDLQStatus = forwardDLQStatus.Status;
            result.RequiresSession = requiresSession;
            result.DeadLetteringOnMessageExpiration = dlqOnMessageExpiration;

            // Wraps the model in a one-item collection that carries the common script and
            // list-messages templates.
            return base.Response_Ok_WithEtag(new Libraries.Models.Generic.Api.Collection_Json.Collection
            {
                Items = new List<Libraries.Models.Generic.Api.Collection_Json.Item>() { new Libraries.Models.Generic.Api.Collection_Json.Item() { Data = result } },
                Template = GetTemplates(new List<string>() { "_CommonScripts", "ServiceBusListMessages" })
            });
        }
    }
}
