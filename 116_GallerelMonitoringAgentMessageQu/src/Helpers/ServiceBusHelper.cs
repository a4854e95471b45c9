/*
 * Connects the agent's Service Bus options to Azure and to the entities inside a namespace.
 * Reading an option's subscription caches that subscription under its display name and remembers
 * which option read it, so later calls that carry only an application name or a subscription can
 * find both again. Application names of the form subscription/resource group/namespace, and
 * resource names of the form topic/subscription, are split into parts that feed portal links,
 * manager calls and receivers. Queue and topic runtime properties become resources whose status
 * comes from a message-count evaluation against the option's limits. The list, read and delete
 * paths open a receiver through NewServiceBusHelper, block on its async calls and dispose it in a
 * finally block.
 */
using Azure;
using Azure.Identity;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using AzureServiceBusMessage = Azure.Messaging.ServiceBus.ServiceBusMessage;
using DataPostMessage = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Data.PostMessage;
using RuleDescription = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.RuleDescription;
using SubscriptionDescription = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.SubscriptionDescription;
using TopicDescription = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.TopicDescription;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers
{
    /// <summary>
    /// The Azure side of the Service Bus checks: subscriptions, resource groups and namespaces
    /// through the management API (020's managers over the option's app registration), names of
    /// the agent's applications and resources, portal links, and the message reads that the
    /// actions build on.
    /// </summary>
    public static class ServiceBusHelper
    {
        public const string DISABLEDTOPIC_SUBSCRIPTION_MESSAGE = "The messaging entity is disabled";

        public const string AzurePortal = "https://portal.azure.com/#resource";

        /// <summary>
        /// Shared by every option and thread, keyed case-insensitively by subscription display
        /// name. It is filled only by GetAllSubscriptions. When two options read subscriptions with
        /// the same display name, the last read wins.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Subscription> SubscriptionsByName = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps a subscription id to the option that last read it. getResourceGroup depends on this
        /// map, so GetAllSubscriptions must run for a subscription before its resource groups can
        /// be looked up.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ServiceBusOption> OptionsBySubscriptionId = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A new manager is built on each call from the option's API connection; no manager is
        /// cached.
        /// </summary>
        public static SubscriptionsManager GetSubscriptionsManager(ServiceBusOption option) => new SubscriptionsManager(option.AzureAPIConnection);

        public static ServiceBusManager GetServiceBusManager(ServiceBusOption option, string resourceGroupName) =>
            new ServiceBusManager(option.AzureAPIConnection, option.SubscriptionId, resourceGroupName);

        /// <summary>
        /// The option's Azure subscription, which is also cached under its display name, the first
        /// part of the application names, for the actions that only know the application name.
        /// </summary>
        public static List<Subscription> GetAllSubscriptions(ServiceBusOption option)
        {
            // Reads only the option's own subscription id, so the list holds at most one entry.
            var subscription = GetSubscriptionsManager(option).GetSubscription(option.SubscriptionId);
            // When the subscription is not found, an empty list is returned and both caches stay
            // unchanged.
            if (subscription == null)
                return new List<Subscription>();

            // Indexer assignment overwrites any earlier entry, so re-reading refreshes the cached
            // subscription and the option tied to it.
            SubscriptionsByName[subscription.DisplayName] = subscription;
            OptionsBySubscriptionId[subscription.SubscriptionId] = option;
            return new List<Subscription> { subscription };
        }

        public static List<Namespace> GetAllNamespaces(ServiceBusOption option, string resourceGroupName) => GetServiceBusManager(option, resourceGroupName).GetAllNamespaces();

        /// <summary>
        /// Takes a full application name and looks up only its first segment: "Prod/rg1/ns1" looks
        /// up "Prod". A null name returns null without touching the cache.
        /// </summary>
        public static Subscription GetCachedSubscriptionByName(string name) => name != null && SubscriptionsByName.TryGetValue(GetSubscriptionNameFromApplicationName(name), out var subscription) ? subscription : null;

        /// <summary>
        /// On a cache miss this reads through the option, which also fills both caches. The
        /// returned subscription is the option's own and is not checked against the name. With a
        /// cache miss and a null option the result is null.
        /// </summary>
        public static Subscription GetAzureSubscription(ServiceBusOption option, string name) =>
            GetCachedSubscriptionByName(name) ?? (option == null ? null : GetAllSubscriptions(option).FirstOrDefault());

        public static ResourceGroup getResourceGroup(Subscription subscription, string resourceGroupName)
        {
            // Precondition: some option must already have read this subscription through
            // GetAllSubscriptions, otherwise this throws instead of calling Azure.
            if (!OptionsBySubscriptionId.TryGetValue(subscription.SubscriptionId, out var option))
                throw new InvalidOperationException($"No Service Bus configuration has read subscription '{subscription.SubscriptionId}' yet");

            return GetSubscriptionsManager(option).GetResourceGroup(subscription.SubscriptionId, resourceGroupName);
        }

        /// <summary>
        /// Application names are "subscription/resource group/namespace" (each part may be absent).
        /// </summary>
        public static void GetNamesFromApplication(string applicationName, out string subscriptionName, out string resourceGroupName, out string namespaceName)
        {
            // A null name becomes an empty string, which yields a subscription name of "" and null
            // for the other two parts. Segments after the third are ignored. For example,
            // "Prod/rg1" gives "Prod", "rg1" and null.
            var parts = (applicationName ?? string.Empty).Split('/');
            subscriptionName = parts[0];
            resourceGroupName = parts.Length > 1 ? parts[1] : null;
            namespaceName = parts.Length > 2 ? parts[2] : null;
        }

        public static string GetSubscriptionNameFromApplicationName(string applicationName)
        {
            GetNamesFromApplication(applicationName, out var subscriptionName, out _, out _);
            return subscriptionName;
        }

        /// <summary>
        /// A subscription resource is named "topic/subscription" ("~" stands for "/" in URLs).
        /// </summary>
        public static void GetTopicSubscriptionPathName(string resourceName, out string topicName, out string topicSubscriptionName)
        {
            // "orders~sub1" and "orders/sub1" both give topic "orders" and subscription "sub1". A
            // name with no separator gives a null subscription, which callers treat as a queue or
            // topic.
            var parts = (resourceName ?? string.Empty).Replace('~', '/').Split('/');
            topicName = parts[0];
            topicSubscriptionName = parts.Length > 1 ? parts[1] : null;
        }

        public static ServiceBusResourceMessageType GetQueueTypeFromTabName(string tabName)
        {
            // Both spellings of the dead-letter tab are accepted. Any tab name that matches
            // neither the dead-letter nor the scheduled spellings falls back to Active.
            if (Strings.Compare(tabName, "DeadLetter", true) || Strings.Compare(tabName, "Dead Letter", true))
                return ServiceBusResourceMessageType.DeadLetter;
            if (Strings.Compare(tabName, "Scheduled", true))
                return ServiceBusResourceMessageType.Scheduled;
            return ServiceBusResourceMessageType.Active;
        }

        /// <summary>
        /// The ids are inserted as given, with no escaping.
        /// </summary>
        public static string LinkToAzurePortalResourceGroup(string subscriptionId, string resourceGroupName) =>
            $"{AzurePortal}/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/overview";

        public static string LinkToAzurePortal(string applicationName, ServiceBusOption option, string path = null, TopicDescription topicDescription = null, SubscriptionDescription subscriptionDescription = null)
        {
            // The subscription part of the application name is discarded. The id in the link
            // always comes from the option.
            GetNamesFromApplication(applicationName, out _, out var resourceGroupName, out var namespaceName);
            var link = $"{AzurePortal}/subscriptions/{option.SubscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.ServiceBus/namespaces/{namespaceName}";
            // A queue path takes precedence over any topic arguments.
            if (path != null)
                return $"{link}/queues/{path}/overview";
            // A subscription link needs both descriptions. A topic alone links to the topic, and
            // neither links to the namespace itself.
            if (topicDescription != null && subscriptionDescription != null)
                return $"{link}/topics/{topicDescription.Name}/subscriptions/{subscriptionDescription.Name}/overview";
            return topicDescription != null ? $"{link}/topics/{topicDescription.Name}/overview" : link;
        }

        public static string GetLocationDisplayName(ServiceBusOption option, string locationName)
        {
            // Lists every location of the subscription on each call. An unmatched name is returned
            // unchanged rather than null.
            var location = GetSubscriptionsManager(option).ListLocations(option.SubscriptionId).FirstOrDefault(l => Strings.Compare(l.Name, locationName, true));
            return location?.DisplayName ?? locationName;
        }

        /// <summary>
        /// Whether a forwarding target exists in the namespace: status text and icon.
        /// </summary>
        public static (string statusDescription, string statusIcon) CheckForwardToStatus(ServiceBusOption option, string resourceGroupName, string namespaceName, string forwardTo, ServiceBusResourceType resourceType, bool deadLetter = false)
        {
            // An empty or whitespace target yields two empty strings, so no status is shown for
            // entities that do not forward.
            if (string.IsNullOrWhiteSpace(forwardTo))
                return (string.Empty, string.Empty);

            // Only the last path segment is compared, so "a/b/orders" is checked as "orders".
            var target = forwardTo.Split('/').Last();
            var manager = GetServiceBusManager(option, resourceGroupName);
            // Queues are listed first. Topics are read only when no queue matches, because ||
            // short-circuits.
            var exists = manager.GetQueues(namespaceName).Any(q => Strings.Compare(q.Name, target, true)) || manager.GetTopics(namespaceName).Any(t => Strings.Compare(t.Name, target, true));
            // The dead-letter flag changes only the wording of the failure text, not the check.
            return exists ? ("OK", "fa-check") : ($"The {(deadLetter ? "dead-letter " : string.Empty)}forwarding target '{target}' does not exist", "fa-exclamation-triangle");
        }

        public static RuleFilterTypeModel GetRuleFilterType(RuleDescription rule)
        {
            // FilterType is the runtime class name of the filter, or null when the rule has no
            // filter.
            var model = new RuleFilterTypeModel { Name = rule.Name, FilterType = rule.Filter?.GetType().Name, RuleDetails = new List<RuleFilterTypeModel.RuleDetail>() };
            // Any other filter type, or no filter at all, leaves RuleDetails empty.
            switch (rule.Filter)
            {
                case SqlRuleFilter sql:
                    model.RuleDetails.Add(new RuleFilterTypeModel.RuleDetail { Name = "SqlExpression", Value = sql.SqlExpression });
                    break;
                case CorrelationRuleFilter correlation:
                    model.RuleDetails.Add(new RuleFilterTypeModel.RuleDetail { Name = "CorrelationId", Value = correlation.CorrelationId });
                    // Each application property becomes its own row. Interpolation turns a null
                    // value into an empty string.
                    foreach (var property in correlation.ApplicationProperties)
                        model.RuleDetails.Add(new RuleFilterTypeModel.RuleDetail { Name = property.Key, Value = $"{property.Value}" });
                    break;
            }

            return model;
        }

        public static Task<TopicProperties> GetTopicProps(ServiceBusOption option, string namespaceName, string topicName) => NewServiceBusHelper.GetTopicAsync(option, namespaceName, topicName);

        /// <summary>
        /// The option's resource groups and namespaces as detail rows.
        /// </summary>
        public static IEnumerable<Item> ServiceBusDetails(ServiceBusOption option, Subscription subscription, string applicationName, object standardMonitors)
        {
            // Yields a single item. Because this is an iterator, nothing here runs until the
            // result is enumerated. Resource groups are limited to enabled ones, and the list is
            // null when the option has none.
            yield return new Item
            {
                Data = new
                {
                    applicationName,
                    option.Name,
                    option.Description,
                    option.TenantId,
                    option.SubscriptionId,
                    subscriptionName = subscription?.DisplayName,
                    resourceGroups = option.ResourceGroups?.Where(r => r.Enabled).Select(r => r.Name).ToList(),
                    standardMonitors
                }
            };
        }

        public static List<Libraries.Contracts.DataContracts.Resource> GetQueueResources(int applicationId, ServiceBusOption option, Namespace @namespace)
        {
            // Runtime properties are read for the queues of the named namespace, using the
            // option's credentials.
            var queues = NewServiceBusHelper.All(NewServiceBusHelper.Admin(option, @namespace.Name).GetQueuesRuntimePropertiesAsync());
            // A queue is dropped when its name matches any exclude pattern. Regex.IsMatch matches
            // anywhere unless the pattern is anchored, so "test" also drops "my-test-queue". A
            // null filter list keeps every queue.
            return queues.Where(q => option.QueueExcludeFilter == null || !option.QueueExcludeFilter.Any(f => System.Text.RegularExpressions.Regex.IsMatch(q.Name, f.Filter)))
                .Select(q => Resource(applicationId, Base.Models.MessageQueueCategories.ServiceBusQueue, q.Name, q.ActiveMessageCount, q.AccessedAt, option)).ToList();
        }

        public static List<Libraries.Contracts.DataContracts.Resource> GetTopicResources(int applicationId, ServiceBusOption option, Namespace @namespace)
        {
            var admin = NewServiceBusHelper.Admin(option, @namespace.Name);
            var result = new List<Libraries.Contracts.DataContracts.Resource>();
            foreach (var topic in NewServiceBusHelper.All(admin.GetTopicsRuntimePropertiesAsync()))
            {
                // Topics are judged on their scheduled message count, against TopicDefault when it
                // is set and the option otherwise.
                result.Add(Resource(applicationId, Base.Models.MessageQueueCategories.ServiceBusTopic, topic.Name, topic.ScheduledMessageCount, topic.AccessedAt, option.TopicDefault ?? option));
                // The same admin client is reused. Each topic's subscriptions are added right
                // after the topic, named "topic/subscription" so that GetTopicSubscriptionPathName
                // can split them back.
                foreach (var subscription in NewServiceBusHelper.All(admin.GetSubscriptionsRuntimePropertiesAsync(topic.Name)))
                    result.Add(Resource(applicationId, Base.Models.MessageQueueCategories.ServiceBusTopicSubscription, $"{topic.Name}/{subscription.SubscriptionName}", subscription.ActiveMessageCount, subscription.AccessedAt, option.TopicSubscriptionDefault ?? option));
            }

            return result;
        }

        private static Libraries.Contracts.DataContracts.Resource Resource(int applicationId, int categoryId, string name, long count, DateTimeOffset accessedAt, Base.Models.Settings.QuotaTimeLimit limit)
        {
            // The status code and log text both come from the evaluation helper, which receives
            // the limit's own evaluation type and a format with two placeholders.
            var status = Base.Helper.QueueEvaluationHelper.EvaluateMessageCount(limit, count, out var logText, "{0}: {1} message(s) or more", limit.EvaluationType);
            return new Libraries.Contracts.DataContracts.Resource { ApplicationId = applicationId, CategoryId = categoryId, Name = name, StatusCode = status, LogText = logText };
        }

        public static ListMessagesViewModel GetListMessagesViewModel(ServiceBusOption option, string entityName, string topicSubscriptionName, int page, int numberOfItems, string namespaceName, string resourceGroupName, long startPeekFrom, string location, ServiceBusResourceMessageType queueType)
        {
            // The tab type chooses whether the receiver reads the active, dead-letter or scheduled
            // messages of the queue or topic subscription.
            var receiver = NewServiceBusHelper.CreateMessageReceiverForSubscriptionType(option, namespaceName, queueType, entityName, topicSubscriptionName);
            try
            {
                // Peeking neither locks nor removes messages, and at most numberOfItems are
                // returned. A start of zero or less passes null, so a fresh receiver begins at the
                // earliest available message.
                var messages = receiver.PeekMessagesAsync(numberOfItems, startPeekFrom > 0 ? startPeekFrom : (long?)null).GetAwaiter().GetResult();
                return new ListMessagesViewModel
                {
                    ResourceGroupName = resourceGroupName,
                    Location = location,
                    SubscriptionId = option.SubscriptionId,
                    TenantId = option.TenantId,
                    Messages = messages.Select(m => new ListQueueMessagesRowViewModel
                    {
                        MessageId = m.MessageId,
                        CorrelationId = m.CorrelationId,
                        SequenceNumber = m.SequenceNumber.ToString(),
                        DateTime = m.EnqueuedTime.UtcDateTime,
                        ExpiresAtUtc = m.ExpiresAt
                    }).ToList()
                };
            }
            finally
            {
                // Runs even when the peek throws, blocking until the receiver is closed.
                receiver.DisposeAsync().GetAwaiter().GetResult();
            }
        }

        public static (List<ServiceBusReceivedMessage>, long?) GetServiceBusReceivedMessagesFromEntity(ServiceBusOption option, string keyName, string namespaceName, string resourceName, string topicSubscriptionName, ServiceBusResourceMessageType queueType, List<long> identifiers)
        {
            var receiver = NewServiceBusHelper.CreateMessageReceiverForSubscriptionType(option, namespaceName, queueType, resourceName, topicSubscriptionName);
            try
            {
                // Scheduled tabs are flagged to the reader. The call also passes 100 and the first
                // identifier, which is 0 when the list is empty.
                var messages = NewServiceBusHelper.ReadServiceBusReceivedMessages(receiver, identifiers, queueType == ServiceBusResourceMessageType.Scheduled, 100, identifiers.FirstOrDefault());
                // The second element is the count of messages read, so it is never null on this
                // path.
                return (messages, messages.Count);
            }
            finally
            {
                receiver.DisposeAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Resubmits the chosen dead-letter messages to the entity they were dead-lettered from;
        /// returns that entity's name.
        /// </summary>
        public static string ResubmitMessageToDeadLetteredSource(string resourceName, string categoryName, string keyName, string namespaceName, ServiceBusOption option, ResubmitOptions options)
        {
            // With no dead-letter source in the options, the messages are sent back to the entity
            // named by resourceName.
            var source = string.IsNullOrEmpty(options.DeadLetterSource) ? resourceName : options.DeadLetterSource;
            GetTopicSubscriptionPathName(resourceName, out var entity, out var subscription);
            // The subscription part is passed only for the topic-subscription category. For any
            // other category the first segment is read as a plain queue or topic.
            var (messages, _) = GetServiceBusReceivedMessagesFromEntity(option, keyName, namespaceName, entity, Strings.Compare(categoryName, "Service Bus Topic Subscription", true) ? subscription : null, ServiceBusResourceMessageType.DeadLetter, options.Identifiers);
            // Sends the received copies to the chosen entity. The send is awaited synchronously
            // before returning.
            NewServiceBusHelper.SendBatchAsyncToEntityAsync(option, namespaceName, source, messages, options.DeadLetterSource).GetAwaiter().GetResult();
            // Returns the entity the messages were sent to, so the caller can report it.
            return source;
        }

        /// <summary>
        /// Completes (removes) the messages the options name on the tab they name.
        /// </summary>
        public static bool DeleteMessages(ServiceBusOption option, ResubmitOptions options, string nameSpaceName, string resourceName, string topicSubscriptionName = null)
        {
            // The tab in the options picks which of the entity's queues the identifiers are
            // removed from.
            var receiver = NewServiceBusHelper.CreateMessageReceiverForSubscriptionType(option, nameSpaceName, GetQueueTypeFromTabName(options.Tab), resourceName, topicSubscriptionName);
            try
            {
                // Returns true only when the number removed equals the number of identifiers
                // requested.
                return NewServiceBusHelper.RemoveMessage(receiver, options.Identifiers).GetAwaiter().GetResult() == options.Identifiers.Count;
            }
            finally
            {
                receiver.DisposeAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// The Service Bus message and the post data of the PostMessage action.
        /// </summary>
        public static (AzureServiceBusMessage, DataPostMessage) CreateServiceBusMessage(string data)
        {
            // A JSON "null" yields null and is rejected here. Malformed JSON throws from the
            // deserializer instead.
            var postMessage = JsonConvert.DeserializeObject<DataPostMessage>(data) ?? throw new ArgumentException("No message to post");
            if (string.IsNullOrEmpty(postMessage.TargetEntityName))
                throw new ArgumentException("The message to post names no target entity");

            // A missing body becomes an empty byte array rather than failing.
            var message = new AzureServiceBusMessage(postMessage.Message ?? new byte[0])
            {
                ContentType = postMessage.ContentType,
                CorrelationId = postMessage.CorrelationId,
                Subject = postMessage.Subject,
                ReplyTo = postMessage.ReplyTo,
                ReplyToSessionId = postMessage.ReplyToSessionId,
                SessionId = postMessage.SessionId,
                To = postMessage.To
            };
            // An empty MessageId leaves the message's own default in place.
            if (!string.IsNullOrEmpty(postMessage.MessageId))
                message.MessageId = postMessage.MessageId;
            // A zero or negative time-to-live leaves the message's default time-to-live in place.
            if (postMessage.TimeToLive > TimeSpan.Zero)
                message.TimeToLive = postMessage.TimeToLive;
            // A null property list adds nothing. With duplicate keys, the later value overwrites
            // the earlier one.
            foreach (var property in postMessage.Properties ?? new List<QueueMessageProperty>())
                message.ApplicationProperties[property.Key] = property.Value;

            // The post data is returned as well, so the caller can read TargetEntityName, which
            // was checked above.
            return (message, postMessage);
        }

        /// <summary>
        /// Each message's body as one file in a zip.
        /// </summary>
        public static Transfer ActionGetMessageForDownloadAsZip(List<ServiceBusReceivedMessage> messages)
        {
            using (var zipStream = new MemoryStream())
            {
                // leaveOpen keeps the memory stream alive after the archive is disposed. Disposing
                // the archive writes the zip directory, so the bytes are complete only once this
                // block has ended.
                using (var zip = new ZipArchive(zipStream, ZipArchiveMode.Create, true))
                {
                    foreach (var message in messages)
                    {
                        // The body is copied to a byte array so it can be written to the entry
                        // stream.
                        var body = message.Body.ToArray();
                        // Each entry is named after the message's sequence number, so 42 becomes
                        // "42.out". An empty message list yields a valid empty zip.
                        using (var entry = zip.CreateEntry($"{message.SequenceNumber}.out").Open())
                            entry.Write(body, 0, body.Length);
                    }
                }

                // The content is copied out of the stream before it is disposed. Size is the full
                // zip length.
                return new Transfer { Name = "messages.zip", ContentType = "application/zip", Format = FileFormat.Zip, Content = zipStream.ToArray(), Size = zipStream.Length };
            }
        }
    }
}
