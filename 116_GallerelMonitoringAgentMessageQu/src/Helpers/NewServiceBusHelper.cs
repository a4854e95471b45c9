/*
 * Reaches Azure Service Bus namespaces through the Azure.Messaging.ServiceBus client and
 * administration client, building a new client on each call. A client uses the option's SAS
 * connection string for that namespace, or else its tenant, client id and secret. Entity reads can
 * go through a process-wide cache keyed by namespace and entity names, which the ClearCache
 * methods empty by key prefix. Receivers made here use peek-lock mode, and purge, removal and
 * resubmit take messages in batches of up to 100, stopping once a receive returns nothing within
 * two seconds. Status changes read an entity, set its status and write it back.
 */
using Azure;
using Azure.Identity;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AzureServiceBusMessage = Azure.Messaging.ServiceBus.ServiceBusMessage;
using EntityStatus = Azure.Messaging.ServiceBus.Administration.EntityStatus;
using RuleDescription = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.RuleDescription;
using SubscriptionDescription = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.SubscriptionDescription;
using TopicDescription = Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.TopicDescription;

namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers
{
    /// <summary>
    /// The namespace side of the Service Bus checks and actions, over the Azure.Messaging.ServiceBus
    /// client: entities and their properties, receivers, purges, removals, resubmits and posts.
    /// A namespace is reached with the option's SAS connection string for it, or else with the
    /// option's app registration.
    /// </summary>
    public static class NewServiceBusHelper
    {
        /// <summary>
        /// Shared by every caller and every option in the process. Keys hold only the entity kind,
        /// namespace and names, such as Queue_ns1_orders or Queue_ns1_orders_Runtime, and values
        /// are stored as object and cast back by Cached.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> Cache = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Each receive loop below ends at the first batch that stays empty for this long.
        /// </summary>
        private static readonly TimeSpan ReceiveWait = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Gives a connection string only with UseSASKeys on and a SASKeys entry whose namespace
        /// matches case-insensitively. Every other case gives null, which makes Admin and Client
        /// use the app registration instead.
        /// </summary>
        private static string ConnectionString(ServiceBusOption option, string namespaceName) =>
            option.UseSASKeys ? (string)option.SASKeys?.FirstOrDefault(k => Strings.Compare(k.NamespaceName, namespaceName, true))?.ConnectionString : null;

        /// <summary>
        /// A bare name gets the public Service Bus host suffix, so orders-ns becomes
        /// orders-ns.servicebus.windows.net; any name containing a dot is taken as already fully
        /// qualified.
        /// </summary>
        private static string FullyQualified(string namespaceName) => namespaceName.Contains(".") ? namespaceName : namespaceName + ".servicebus.windows.net";

        /// <summary>
        /// A new administration client is built on each call; none is kept between calls.
        /// </summary>
        public static ServiceBusAdministrationClient Admin(ServiceBusOption option, string namespaceName)
        {
            var connectionString = ConnectionString(option, namespaceName);
            return connectionString != null
                ? new ServiceBusAdministrationClient(connectionString)
                : new ServiceBusAdministrationClient(FullyQualified(namespaceName), new ClientSecretCredential(option.TenantId, option.ClientId, option.ClientSecret));
        }

        public static ServiceBusClient Client(ServiceBusOption option, string namespaceName)
        {
            var connectionString = ConnectionString(option, namespaceName);
            return connectionString != null
                ? new ServiceBusClient(connectionString)
                : new ServiceBusClient(FullyQualified(namespaceName), new ClientSecretCredential(option.TenantId, option.ClientId, option.ClientSecret));
        }

        /// <summary>
        /// With useCache false the entity is always read and the result is still stored, so a later
        /// cached read gets the newest value. With useCache true, a stored value is returned
        /// without a call. Each key built here is filled by one method only, so the cast meets the
        /// type that stored it.
        /// </summary>
        private static async Task<T> Cached<T>(string key, bool useCache, Func<Task<T>> read)
        {
            if (useCache && Cache.TryGetValue(key, out var value))
                return (T)value;

            var result = await read();
            Cache[key] = result;
            return result;
        }

        /// <summary>
        /// A prefix match, so both the properties entry and the _Runtime entry of the queue are
        /// removed.
        /// </summary>
        public static void ClearCacheQueue(string namespaceName, string queueName)
        {
            foreach (var key in Cache.Keys.Where(k => k.StartsWith($"Queue_{namespaceName}_{queueName}")))
                Cache.TryRemove(key, out _);
        }

        /// <summary>
        /// With no subscription name, every key under the topic prefix is removed; with one, a key
        /// stays only if it contains _Subscription_ and does not end with that name. For
        /// subscription s1, Topic_ns_t and Topic_ns_t_Subscription_s1 are removed, while
        /// Topic_ns_t_Subscription_s2 stays.
        /// </summary>
        public static void ClearCacheTopic(string namespaceName, string topicName, string subscriptionName = null)
        {
            foreach (var key in Cache.Keys.Where(k => k.StartsWith($"Topic_{namespaceName}_{topicName}") && (subscriptionName == null || k.EndsWith("_" + subscriptionName) || !k.Contains("_Subscription_"))))
                Cache.TryRemove(key, out _);
        }

        /// <summary>
        /// Caches the whole Response, whereas GetTopicAsync caches only its Value.
        /// </summary>
        public static Task<Response<QueueProperties>> GetQueueAsync(ServiceBusOption option, string namespaceName, string queueName, bool useCache = false) =>
            Cached($"Queue_{namespaceName}_{queueName}", useCache, () => Admin(option, namespaceName).GetQueueAsync(queueName));

        public static Task<Response<QueueRuntimeProperties>> GetQueuePropertiesAsync(ServiceBusOption option, string namespaceName, string queueName, bool useCache = false) =>
            Cached($"Queue_{namespaceName}_{queueName}_Runtime", useCache, () => Admin(option, namespaceName).GetQueueRuntimePropertiesAsync(queueName));

        public static async Task<TopicProperties> GetTopicAsync(ServiceBusOption option, string namespaceName, string topicName, bool useCache = false) =>
            await Cached($"Topic_{namespaceName}_{topicName}", useCache, async () => (await Admin(option, namespaceName).GetTopicAsync(topicName)).Value);

        /// <summary>
        /// Topic runtime counts are always read fresh, without the cache.
        /// </summary>
        public static async Task<TopicRuntimeProperties> GetTopicPropertiesAsync(ServiceBusOption option, string namespaceName, string topicName) =>
            (await Admin(option, namespaceName).GetTopicRuntimePropertiesAsync(topicName)).Value;

        /// <summary>
        /// Maps by member name, so a status whose name the local enum lacks becomes Unknown.
        /// </summary>
        private static Models.EntityStatus Status(EntityStatus status) =>
            Enum.TryParse<Models.EntityStatus>(status.ToString(), out var result) ? result : Models.EntityStatus.Unknown;

        /// <summary>
        /// Every item of an Azure listing, read page by page.
        /// </summary>
        public static List<T> All<T>(AsyncPageable<T> pageable)
        {
            var result = new List<T>();
            // Blocks on each asynchronous step, so the whole listing is read before this returns;
            // the finally block disposes the enumerator even when reading a page throws.
            var enumerator = pageable.GetAsyncEnumerator();
            try
            {
                while (enumerator.MoveNextAsync().AsTask().GetAwaiter().GetResult())
                    result.Add(enumerator.Current);
            }
            finally
            {
                enumerator.DisposeAsync().AsTask().GetAwaiter().GetResult();
            }

            return result;
        }

        /// <summary>
        /// Combines the two reads: the timestamps and counts come from the runtime properties, and
        /// everything else comes from the topic properties.
        /// </summary>
        public static TopicDescription GetTopicDescription(TopicProperties topic, TopicRuntimeProperties runtime) =>
            new TopicDescription
            {
                Name = topic.Name,
                EntityStatus = Status(topic.Status),
                AccessedAt = runtime.AccessedAt,
                CreatedAt = runtime.CreatedAt,
                UpdatedAt = runtime.UpdatedAt,
                DefaultMessageTimeToLive = topic.DefaultMessageTimeToLive,
                DuplicateDetectionHistoryTimeWindow = topic.DuplicateDetectionHistoryTimeWindow,
                EnableBatchedOperations = topic.EnableBatchedOperations,
                EnablePartitioning = topic.EnablePartitioning,
                MaxSizeInMegabytes = topic.MaxSizeInMegabytes,
                RequiresDuplicateDetection = topic.RequiresDuplicateDetection,
                ScheduledMessageCount = runtime.ScheduledMessageCount,
                SizeInBytes = runtime.SizeInBytes,
                SubscriptionCount = runtime.SubscriptionCount,
                SupportOrdering = topic.SupportOrdering
            };

        /// <summary>
        /// Makes two administration calls per subscription, one for its properties and one for its
        /// runtime counts; only the name is taken from topic. Rules are listed only when
        /// includeRules is set, and otherwise Rules stays an empty list.
        /// </summary>
        public static async Task<SubscriptionDescription> GetTopicSubscriptionAsync(ServiceBusOption option, string namespaceName, TopicProperties topic, string subscriptionName, bool includeRules = false)
        {
            var admin = Admin(option, namespaceName);
            var properties = (await admin.GetSubscriptionAsync(topic.Name, subscriptionName)).Value;
            var runtime = (await admin.GetSubscriptionRuntimePropertiesAsync(topic.Name, subscriptionName)).Value;
            var description = new SubscriptionDescription
            {
                Name = properties.SubscriptionName,
                EntityStatus = Status(properties.Status),
                AccessedAt = runtime.AccessedAt,
                ActiveMessageCount = runtime.ActiveMessageCount,
                AutoDeleteOnIdle = properties.AutoDeleteOnIdle,
                CreatedAt = runtime.CreatedAt,
                DefaultMessageTimeToLive = properties.DefaultMessageTimeToLive,
                DeadLetterMessageCount = runtime.DeadLetterMessageCount,
                DeadLetteringOnMessageExpiration = properties.DeadLetteringOnMessageExpiration,
                EnableBatchedOperations = properties.EnableBatchedOperations,
                EnableDeadLetteringOnFilterEvaluationExceptions = properties.EnableDeadLetteringOnFilterEvaluationExceptions,
                ForwardDeadLetteredMessagesTo = properties.ForwardDeadLetteredMessagesTo,
                ForwardTo = properties.ForwardTo,
                LockDuration = properties.LockDuration,
                MaxDeliveryCount = properties.MaxDeliveryCount,
                RequiresSession = properties.RequiresSession,
                TransferDeadLetterMessageCount = runtime.TransferDeadLetterMessageCount,
                TransferMessageCount = runtime.TransferMessageCount,
                UpdatedAt = runtime.UpdatedAt,
                TotalMessageCount = runtime.TotalMessageCount,
                Rules = new List<RuleDescription>()
            };
            if (includeRules)
            {
                await foreach (var rule in admin.GetRulesAsync(topic.Name, subscriptionName))
                    description.Rules.Add(new RuleDescription { Name = rule.Name, Filter = rule.Filter, Action = rule.Action });
            }

            return description;
        }

        /// <summary>
        /// The topic is read once without the cache, and each listed subscription is then read one
        /// after another, so the number of calls grows with the number of subscriptions.
        /// </summary>
        public static async Task<List<SubscriptionDescription>> GetTopicSubscriptionsModelAsync(ServiceBusOption option, string namespaceName, string topicName, bool includeRules)
        {
            var topic = await GetTopicAsync(option, namespaceName, topicName);
            var result = new List<SubscriptionDescription>();
            await foreach (var subscription in Admin(option, namespaceName).GetSubscriptionsAsync(topicName))
                result.Add(await GetTopicSubscriptionAsync(option, namespaceName, topic, subscription.SubscriptionName, includeRules));

            return result;
        }

        /// <summary>
        /// A null tag dictionary gives an empty list; keys become tag names and values become
        /// display names.
        /// </summary>
        public static List<APITag> GetTags2(Dictionary<string, string> tags) =>
            tags?.Select(t => new APITag { TagName = t.Key, DisplayName = t.Value }).ToList() ?? new List<APITag>();

        /// <summary>
        /// A receiver on the queue, or on the topic subscription, for the active, dead-letter or
        /// scheduled messages (scheduled ones are read from the active queue).
        /// </summary>
        public static ServiceBusReceiver CreateMessageReceiverForSubscriptionType(ServiceBusOption option, string namespaceName, ServiceBusResourceMessageType type, string resourceName, string topicSubscriptionName = null, int lockDurationInSeconds = 0)
        {
            // Both dead-letter types open the dead-letter subqueue, and every other type,
            // scheduled included, reads the entity itself. A negative lockDurationInSeconds
            // becomes a prefetch count of 0.
            var options = new ServiceBusReceiverOptions
            {
                ReceiveMode = ServiceBusReceiveMode.PeekLock,
                SubQueue = type == ServiceBusResourceMessageType.DeadLetter || type == ServiceBusResourceMessageType.DeadLetterSubQueue ? SubQueue.DeadLetter : SubQueue.None,
                PrefetchCount = Math.Max(0, lockDurationInSeconds)
            };
            var client = Client(option, namespaceName);
            // Without a subscription name the resource is opened as a queue; with one, it is
            // opened as a topic and that subscription.
            return string.IsNullOrEmpty(topicSubscriptionName) ? client.CreateReceiver(resourceName, options) : client.CreateReceiver(resourceName, topicSubscriptionName, options);
        }

        public static async Task<ServiceBusSessionReceiver> CreateSessionMessageReceiverForSubscriptionType(ServiceBusOption option, string namespaceName, ServiceBusResourceMessageType type, string resourceName, string topicSubscriptionName, int lockDurationInSeconds, string sessionId)
        {
            // Uses the same queue-or-subscription choice and prefetch clamp as
            // CreateMessageReceiverForSubscriptionType, bound to the session with the given id.
            var options = new ServiceBusSessionReceiverOptions { ReceiveMode = ServiceBusReceiveMode.PeekLock, PrefetchCount = Math.Max(0, lockDurationInSeconds) };
            var client = Client(option, namespaceName);
            return string.IsNullOrEmpty(topicSubscriptionName)
                ? await client.AcceptSessionAsync(resourceName, sessionId, options)
                : await client.AcceptSessionAsync(resourceName, topicSubscriptionName, sessionId, options);
        }

        /// <summary>
        /// Peeks from the identifier on and keeps the messages whose sequence numbers are asked
        /// for (all of them when none are); scheduled only or all but scheduled.
        /// </summary>
        public static List<ServiceBusReceivedMessage> ReadServiceBusReceivedMessages(ServiceBusReceiver messageReceiver, List<long> identifiers, bool isMessagesScheduled, int rows, long identifier)
        {
            // Peeks enough messages for the rows or for every requested id, whichever is more:
            // rows 10 with 25 ids peeks 25. An identifier of 0 or below passes null, so the peek
            // carries on from this receiver's last peek, which for a new receiver is the start.
            // The filters run after the peek, so fewer than rows can come back.
            var messages = messageReceiver.PeekMessagesAsync(Math.Max(rows, identifiers?.Count ?? 0), identifier > 0 ? identifier : (long?)null).GetAwaiter().GetResult();
            return messages
                .Where(m => (m.State == ServiceBusMessageState.Scheduled) == isMessagesScheduled)
                .Where(m => identifiers == null || identifiers.Count == 0 || identifiers.Contains(m.SequenceNumber))
                .ToList();
        }

        /// <summary>
        /// Receives and completes every message the receiver gets, until none comes within the
        /// wait; returns how many.
        /// </summary>
        public static async Task<long> Purge(ServiceBusReceiver receiver)
        {
            long count = 0;
            while (true)
            {
                // Takes up to 100 messages per round and completes each one, which removes it from
                // the entity; the loop ends at the first null or empty batch.
                var messages = await receiver.ReceiveMessagesAsync(100, ReceiveWait);
                if (messages == null || messages.Count == 0)
                    return count;

                foreach (var message in messages)
                {
                    await receiver.CompleteMessageAsync(message);
                    count++;
                }
            }
        }

        /// <summary>
        /// Locks the next free session in turn and purges it. AcceptNextSessionAsync throws a
        /// ServiceTimeout exception when no session is left, which ends the loop and returns the
        /// total.
        /// </summary>
        public static async Task<long> PurgeAllSessions(ServiceBusOption option, string namespaceName, string entityName, string topicSubscriptionName = null)
        {
            long count = 0;
            var client = Client(option, namespaceName);
            while (true)
            {
                ServiceBusSessionReceiver receiver;
                try
                {
                    receiver = string.IsNullOrEmpty(topicSubscriptionName)
                        ? await client.AcceptNextSessionAsync(entityName)
                        : await client.AcceptNextSessionAsync(entityName, topicSubscriptionName);
                }
                catch (ServiceBusException e) when (e.Reason == ServiceBusFailureReason.ServiceTimeout)
                {
                    return count;
                }

                count += await Purge(receiver);
                // Each session receiver is disposed before the next session is accepted, which
                // releases its session lock.
                await receiver.DisposeAsync();
            }
        }

        /// <summary>
        /// Completes the messages with the given sequence numbers; returns how many were found.
        /// </summary>
        public static async Task<long> RemoveMessage(ServiceBusReceiver receiver, List<long> sequenceNumbers)
        {
            // A null or empty list returns 0 without receiving anything.
            if (sequenceNumbers == null || sequenceNumbers.Count == 0)
                return 0;

            long removed = 0;
            // A set, so a sequence number listed twice is removed and counted once. The loop stops
            // when every number has been found or a batch comes back empty.
            var left = new HashSet<long>(sequenceNumbers);
            IReadOnlyList<ServiceBusReceivedMessage> messages;
            while (left.Count > 0 && (messages = await receiver.ReceiveMessagesAsync(100, ReceiveWait)).Count > 0)
            {
                foreach (var message in messages)
                {
                    if (left.Remove(message.SequenceNumber))
                    {
                        await receiver.CompleteMessageAsync(message);
                        removed++;
                    }
                    else
                    {
                        // Messages that were not asked for are abandoned, which releases their
                        // lock and returns them to the entity.
                        await receiver.AbandonMessageAsync(message);
                    }
                }
            }

            return removed;
        }

        public static async Task PostMessage(ServiceBusOption option, string namespaceName, string targetEntityName, AzureServiceBusMessage message)
        {
            // Uses one sender per post, disposed when the send finishes.
            await using (var sender = Client(option, namespaceName).CreateSender(targetEntityName))
                await sender.SendMessageAsync(message);
        }

        /// <summary>
        /// Sends copies of the messages to the target entity; returns their new sequence numbers.
        /// </summary>
        public static async Task<List<long>> SendBatchAsyncToEntityAsync(ServiceBusOption option, string namespaceName, string targetEntityName, List<ServiceBusReceivedMessage> messages = null, string deadLetterSource = null)
        {
            var result = new List<long>();
            if (messages == null || messages.Count == 0)
                return result;

            // With a dead-letter source path, the copies go back to its first segment, so
            // orders/$DeadLetterQueue sends them to orders; without one, they go to
            // targetEntityName.
            var target = string.IsNullOrEmpty(deadLetterSource) ? targetEntityName : deadLetterSource.Split('/').First();
            await using (var sender = Client(option, namespaceName).CreateSender(target))
            {
                foreach (var message in messages)
                {
                    // Scheduling at the current UTC time makes each copy deliverable at once and
                    // returns its new sequence number. The copy constructor takes over the
                    // received message's body and properties.
                    result.Add(await sender.ScheduleMessageAsync(new AzureServiceBusMessage(message), DateTimeOffset.UtcNow));
                }
            }

            return result;
        }

        public static async Task ResubmitAllDeadLetterAndDeleteAsync(ServiceBusOption option, string namespaceName, string targetEntityName, string subscriptionName = null)
        {
            // Reads the dead-letter subqueue of the queue, or of the subscription when a name is
            // given; with a subscription, the copies are sent to targetEntityName, which is the
            // topic itself.
            var receiver = CreateMessageReceiverForSubscriptionType(option, namespaceName, ServiceBusResourceMessageType.DeadLetter, targetEntityName, subscriptionName);
            await using (var sender = Client(option, namespaceName).CreateSender(targetEntityName))
            {
                IReadOnlyList<ServiceBusReceivedMessage> messages;
                while ((messages = await receiver.ReceiveMessagesAsync(100, ReceiveWait)).Count > 0)
                {
                    foreach (var message in messages)
                    {
                        // Sends before completing, so a failed send leaves the message in the
                        // dead-letter subqueue.
                        await sender.SendMessageAsync(new AzureServiceBusMessage(message));
                        await receiver.CompleteMessageAsync(message);
                    }
                }
            }

            await receiver.DisposeAsync();
        }

        public static EntityStatus? EnableDisableQueue(ServiceBusOption option, string namespaceName, string queueName, bool enable)
        {
            var admin = Admin(option, namespaceName);
            // Reads the current queue, changes only its status and writes the whole description
            // back. The returned status is the one the service reports after the update.
            var queue = admin.GetQueueAsync(queueName).GetAwaiter().GetResult().Value;
            queue.Status = enable ? EntityStatus.Active : EntityStatus.Disabled;
            return admin.UpdateQueueAsync(queue).GetAwaiter().GetResult().Value.Status;
        }

        public static EntityStatus? TopicAction(ServiceBusOption option, string namespaceName, string topicName, EntityStatus status)
        {
            var admin = Admin(option, namespaceName);
            // The same read, set and update sequence for a topic, passing through whichever
            // EntityStatus value is given.
            var topic = admin.GetTopicAsync(topicName).GetAwaiter().GetResult().Value;
            topic.Status = status;
            return admin.UpdateTopicAsync(topic).GetAwaiter().GetResult().Value.Status;
        }

        public static EntityStatus? SubscriptionAction(ServiceBusOption option, string namespaceName, string topicName, string subscriptionName, EntityStatus status)
        {
            var admin = Admin(option, namespaceName);
            // The same sequence for a subscription, addressed by topic name and subscription name.
            var subscription = admin.GetSubscriptionAsync(topicName, subscriptionName).GetAwaiter().GetResult().Value;
            subscription.Status = status;
            return admin.UpdateSubscriptionAsync(subscription).GetAwaiter().GetResult().Value.Status;
        }
    }
}
