/*
 * Reads Service Bus administration data for topics, subscriptions and queues, merges static
 * properties with runtime counters, and maps the result into the agent's TopicDescription and
 * SubscriptionDescription models. Each method that talks to Service Bus first gets an
 * administration client from CreateServiceBusAdminClient for the given option and namespace, then
 * maps the Azure EntityStatus onto the model's own status enum. Listing subscriptions can also
 * consult the configured SpecificTopics and recount dead-lettered messages newer than an ignore
 * timestamp, using a receiver on the dead-letter subqueue. Forwarding is checked in two ways: a
 * queue that auto-forwards makes the queue check throw, and a forward target matching no known
 * topic or queue marks a Resource as Error.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Exceptions;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Settings;

using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

public partial class ServiceBusHelper : IServiceBusHelper
{
    /// <summary>
    /// Check for susbcription forwarding with async await.
    /// </summary>
    /// <param name="sbOption">The sb option.</param>
    /// <param name="namespaceName">Name of the namespace.</param>
    /// <param name="topicName">Name of the topic.</param>
    /// <param name="topicSubscriptionName">Name of the topic subscription.</param>
    /// <returns>
    /// Task.
    /// </returns>
    public virtual async Task<(string forwardTo, string forwardDeadLetterMessagesTo)> GetTopicSubscriptionForwardingProperties(ServiceBusOption sbOption, string namespaceName, string topicName, string topicSubscriptionName)
    {
        // The administration client is obtained per call from the option and namespace, so this
        // method needs no earlier setup.
        ServiceBusAdministrationClient sbAdmin = this.CreateServiceBusAdminClient(sbOption, namespaceName);

        var response = await sbAdmin.GetSubscriptionAsync(topicName, topicSubscriptionName);

        // When there is no response, both tuple members are empty strings rather than null, so
        // callers can test them with string.IsNullOrEmpty.
        if (response != null)
        {
            return (response.Value.ForwardTo, response.Value.ForwardDeadLetteredMessagesTo);
        }

        return (string.Empty, string.Empty);
    }

    /// <summary>
    /// Check for forward properties. Channel if we can Peek messages from Queue
    /// </summary>
    /// <param name="sbOption">The sb option.</param>
    /// <param name="queueName">Name of the queue.</param>
    /// <param name="namespaceName">Name of the namespace.</param>
    /// <param name="queueType">Type of the queue.</param>
    /// <exception cref="PeekAutoForwardQueueException"></exception>
    private void CheckForForwardPropertiesQueue(ServiceBusOption sbOption, string queueName, string namespaceName, ServiceBusResourceMessageType queueType)
    {
        // Blocks on the asynchronous queue lookup, so this check runs synchronously and any lookup
        // failure surfaces here.
        Azure.Response<QueueProperties> queue = this.GetQueueAsync(sbOption, namespaceName, queueName).GetAwaiter().GetResult();

        // Each message type is checked against only its own forwarding property. A DeadLetter read
        // fails only when dead-lettered messages are forwarded, and a Custom read fails only when
        // normal messages are forwarded; any other type passes without a check.
        if (ServiceBusResourceMessageType.DeadLetter == queueType)
        {
            if (!string.IsNullOrEmpty(queue.Value.ForwardDeadLetteredMessagesTo))
            {
                // A forwarding dead-letter subqueue is rejected with an exception rather than
                // read.
                throw new PeekAutoForwardQueueException($"Invalid operation. The application can not peek dead-letter messages from a Service Bus entity that has auto-forwarding for dead-letter messages enabled. The Queue: '{queueName}' has the 'ForwardDeadLetteredMessagesTo' property set to '{queue.Value.ForwardDeadLetteredMessagesTo}'");
            }
        }

        if (ServiceBusResourceMessageType.Custom == queueType)
        {
            if (!string.IsNullOrEmpty(queue.Value.ForwardTo))
            {
                throw new PeekAutoForwardQueueException($"Invalid operation. The application can not peek messages from a Service Bus entity that has auto-forwarding enabled. The Queue: '{queue.Value.Name}' has the 'ForwardTo' property set to '{queue.Value.ForwardTo}'");
            }
        }
    }

    /// <summary>
    /// Gets the queue asynchronous.
    /// </summary>
    /// <param name="sbOption">The sb option.</param>
    /// <param name="namespaceName">Name of the namespace.</param>
    /// <param name="queueName">Name of the queue.</param>
    /// <returns>
    /// Task.
    /// </returns>
    public virtual async Task<Azure.Response<QueueProperties>> GetQueueAsync(ServiceBusOption sbOption, string namespaceName, string queueName)
    {
        // This returns the raw Azure response, so callers read the properties through Value
        // themselves.
        ServiceBusAdministrationClient sbAdmin = this.CreateServiceBusAdminClient(sbOption, namespaceName);

        var queue = await sbAdmin.GetQueueAsync(queueName);

        return queue;
    }

    /// <summary>
    /// Gets the topic description.
    /// </summary>
    /// <param name="topic">The topic.</param>
    /// <param name="trt">The TRT.</param>
    /// <returns>
    /// TopicDescription.
    /// </returns>
    public TopicDescription GetTopicDescription(TopicProperties topic, TopicRuntimeProperties trt)
    {
        // Static settings come from the topic properties and timestamps, sizes and counts come
        // from the runtime properties, so both objects must describe the same topic.
        var topicDescriptionobj = new TopicDescription()
        {
            Description = topic.UserMetadata,
            Name = topic.Name,
            DefaultMessageTimeToLive = topic.DefaultMessageTimeToLive,
            DuplicateDetectionHistoryTimeWindow = topic.DuplicateDetectionHistoryTimeWindow,
            EnableBatchedOperations = topic.EnableBatchedOperations,
            EnablePartitioning = topic.EnablePartitioning,
            MaxSizeInMegabytes = topic.MaxSizeInMegabytes,
            RequiresDuplicateDetection = topic.RequiresDuplicateDetection,
            SupportOrdering = topic.SupportOrdering,
            AccessedAt = trt.AccessedAt,
            CreatedAt = trt.CreatedAt,
            UpdatedAt = trt.UpdatedAt,
            ScheduledMessageCount = trt.ScheduledMessageCount,
            SizeInBytes = trt.SizeInBytes,
            SubscriptionCount = trt.SubscriptionCount,
        };

        // Only Active, Disabled and SendDisabled are mapped here. Any other status leaves
        // EntityStatus at whatever value the model starts with.
        if (topic.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.Active)
        {
            topicDescriptionobj.EntityStatus = Models.EntityStatus.Active;
        }

        if (topic.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.Disabled)
        {
            topicDescriptionobj.EntityStatus = Models.EntityStatus.Disabled;
        }

        if (topic.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.SendDisabled)
        {
            topicDescriptionobj.EntityStatus = Models.EntityStatus.SendDisabled;
        }

        return topicDescriptionobj;
    }

    /// <summary>
    /// Gets all topic subscriptions
    /// </summary>
    /// <param name="sbOption">The sb option.</param>
    /// <param name="namespaceName">Name of the namespace.</param>
    /// <param name="topicName">Name of the topic.</param>
    /// <param name="includeRules">if set to <c>true</c> [include rules].</param>
    /// <returns>
    /// List of SubscriptionDescription.
    /// </returns>
    public async Task<List<SubscriptionDescription>> GetTopicSubscriptionsModelAsync(ServiceBusOption sbOption, string namespaceName, string topicName, bool includeRules)
    {
        // Results are collected in a ConcurrentBag, whose enumeration order is not specified, so
        // the returned list need not follow the order in which subscriptions were fetched.
        var subscriptions = new ConcurrentBag<SubscriptionDescription>();
        ServiceBusAdministrationClient sbAdmin = this.CreateServiceBusAdminClient(sbOption, namespaceName);

        // Static subscription properties and runtime properties are fetched once for the whole
        // topic in two listing calls, then paired up in the loop below.
        var subscriptionProperties = await this.GetTopicSubscriptionsAsync(sbOption, namespaceName, topicName, includeRules: false);

        var srtps = await sbAdmin.GetSubscriptionsRuntimePropertiesAsync(topicName).ToListAsync();

        foreach (var subscriptionProperty in subscriptionProperties)
        {
            // The runtime entry is matched on both topic and subscription name. If none matches,
            // srtp is null and the counts and timestamps further down stay unset.
            var srtp = srtps.FirstOrDefault(s => s.TopicName.Compare(topicName) && s.SubscriptionName.Compare(subscriptionProperty.SubscriptionName));

            var subscription = new SubscriptionDescription()
            {
                Name = subscriptionProperty.SubscriptionName,
                Description = subscriptionProperty.UserMetadata,
                MaxDeliveryCount = subscriptionProperty.MaxDeliveryCount,
                DefaultMessageTimeToLive = subscriptionProperty.DefaultMessageTimeToLive,
                ForwardTo = subscriptionProperty.ForwardTo,
                ForwardDeadLetteredMessagesTo = subscriptionProperty.ForwardDeadLetteredMessagesTo,
                RequiresSession = subscriptionProperty.RequiresSession,
                DeadLetteringOnMessageExpiration = subscriptionProperty.DeadLetteringOnMessageExpiration,
                EnableDeadLetteringOnFilterEvaluationExceptions = subscriptionProperty.EnableDeadLetteringOnFilterEvaluationExceptions,
                EnableBatchedOperations = subscriptionProperty.EnableBatchedOperations,
                AutoDeleteOnIdle = subscriptionProperty.AutoDeleteOnIdle,
                LockDuration = subscriptionProperty.LockDuration,
                Rules = new List<RuleDescription>(),
            };

            // Fetching rules costs one extra administration call per subscription, so the work
            // grows with the number of subscriptions.
            if (includeRules)
            {
                var rulesProperties = await sbAdmin.GetRulesAsync(topicName, subscriptionProperty.SubscriptionName).ToListAsync();

                foreach (var ruleProperty in rulesProperties)
                {
                    subscription.Rules.Add(new RuleDescription() { Name = ruleProperty.Name, Filter = ruleProperty.Filter, Action = ruleProperty.Action });
                }
            }

            if (srtp != null)
            {
                // Both dead-letter counts start from the same runtime total. The "since ignore"
                // count is replaced below only when configuration gives an ignore timestamp.
                subscription.DeadLetterMessageCount = srtp.DeadLetterMessageCount;
                subscription.DeadLetterMessageCountSinceIgnore = srtp.DeadLetterMessageCount;

                // The configured topic is matched on topic name and namespace, ignoring case. The
                // subscription lookup just below uses exact, case-sensitive equality.
                var topic = sbOption.SpecificTopics.FirstOrDefault(s => string.Equals(s.TopicName, topicName, StringComparison.OrdinalIgnoreCase) && string.Equals(s.ServiceBusName, namespaceName, StringComparison.OrdinalIgnoreCase));

                if (topic != null)
                {
                    var sts = topic.SpecificTopicSubscriptions.FirstOrDefault(sts => sts.SubscriptionName == subscriptionProperty.SubscriptionName);

                    if (sts != null)
                    {
                        // Recounting opens a dead-letter receiver for this subscription. Example:
                        // 12 dead-lettered messages, 3 of them enqueued after the ignore time,
                        // gives DeadLetterMessageCount 12 and DeadLetterMessageCountSinceIgnore 3.
                        if (sts.IgnoreDateTimeUtc.HasValue)
                        {
                            // Override message count with messages enqueued after sts.IgnoreDateTimeUtc
                            subscription.DeadLetterMessageCountSinceIgnore = this.GetNewerDeadLetterMessagesCount(sbOption, namespaceName, topicName, subscriptionProperty.SubscriptionName, sts.IgnoreDateTimeUtc.Value);
                        }
                    }
                }

                subscription.ActiveMessageCount = srtp.ActiveMessageCount;
                subscription.AccessedAt = srtp.AccessedAt;
                subscription.CreatedAt = srtp.CreatedAt;
                subscription.UpdatedAt = srtp.UpdatedAt;
            }

            // Unlike the topic mapping, this chain also covers ReceiveDisabled and falls back to
            // Unknown, so every subscription gets an explicit status.
            if (subscriptionProperty.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.Active)
            {
                subscription.EntityStatus = Models.EntityStatus.Active;
            }
            else if (subscriptionProperty.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.Disabled)
            {
                subscription.EntityStatus = Models.EntityStatus.Disabled;
            }
            else if (subscriptionProperty.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.SendDisabled)
            {
                subscription.EntityStatus = Models.EntityStatus.SendDisabled;
            }
            else if (subscriptionProperty.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.ReceiveDisabled)
            {
                subscription.EntityStatus = Models.EntityStatus.ReceiveDisabled;
            }
            else
            {
                subscription.EntityStatus = Models.EntityStatus.Unknown;
            }

            subscriptions.Add(subscription);
        }

        // Task.FromResult is awaited at once, so this simply returns the collected list.
        return await Task.FromResult(subscriptions.ToList());
    }

    /// <summary>
    /// Gets the topic subscriptions asynchronous.
    /// </summary>
    /// <param name="sbOption">The sb option.</param>
    /// <param name="namespacename">The namespacename.</param>
    /// <param name="topicName">Name of the topic.</param>
    /// <param name="includeRules">if set to <c>true</c> [include rules].</param>
    /// <returns>
    /// Task.
    /// </returns>
    public async Task<List<SubscriptionProperties>> GetTopicSubscriptionsAsync(ServiceBusOption sbOption, string namespacename, string topicName, bool includeRules)
    {
        ServiceBusAdministrationClient sbAdmin = this.CreateServiceBusAdminClient(sbOption, namespacename);

        // The async pageable is drained into a list, so every page of subscriptions is fetched
        // before the method returns.
        var subscriptionProperties = await sbAdmin.GetSubscriptionsAsync(topicName).ToListAsync();

        return subscriptionProperties;
    }

    /// <summary>
    /// Gets the topic subscription asynchronous.
    /// </summary>
    /// <param name="sbOption">The sb option.</param>
    /// <param name="namespaceName">Name of the namespace.</param>
    /// <param name="topic">The topic.</param>
    /// <param name="topicSubscriptionName">Name of the topic subscription.</param>
    /// <param name="includeRules">if set to <c>true</c> [include rules].</param>
    /// <returns>
    /// Task.
    /// </returns>
    public async Task<SubscriptionDescription> GetTopicSubscriptionAsync(ServiceBusOption sbOption, string namespaceName, TopicProperties topic, string topicSubscriptionName, bool includeRules)
    {
        // Size, duplicate-detection and partitioning values are copied from the topic object
        // before the lookup, so they are set regardless of what the subscription fetch returns.
        var subscription = new Models.SubscriptionDescription();

        ServiceBusAdministrationClient sbAdmin = this.CreateServiceBusAdminClient(sbOption, namespaceName);

        subscription.MaxSizeInMegabytes = topic.MaxSizeInMegabytes;
        subscription.DuplicateDetectionHistoryTimeWindow = topic.DuplicateDetectionHistoryTimeWindow;
        subscription.RequiresDuplicateDetection = topic.RequiresDuplicateDetection;
        subscription.EnablePartitioning = topic.EnablePartitioning;

        var subscriptionProperties = await sbAdmin.GetSubscriptionAsync(topic.Name, topicSubscriptionName);

        if (subscriptionProperties != null)
        {
            // Runtime properties are fetched only after the subscription properties are present.
            // The Rules list is created only inside the runtime branch below.
            var srtp = await sbAdmin.GetSubscriptionRuntimePropertiesAsync(topic.Name, topicSubscriptionName);

            if (srtp != null)
            {
                // Unlike the list method, this one also fills the transfer and total message
                // counts.
                subscription.DeadLetterMessageCount = srtp.Value.DeadLetterMessageCount;
                subscription.ActiveMessageCount = srtp.Value.ActiveMessageCount;
                subscription.TransferMessageCount = srtp.Value.TransferMessageCount;
                subscription.TransferDeadLetterMessageCount = srtp.Value.TransferDeadLetterMessageCount;
                subscription.TotalMessageCount = srtp.Value.TotalMessageCount;
                subscription.AccessedAt = srtp.Value.AccessedAt;
                subscription.CreatedAt = srtp.Value.CreatedAt;
                subscription.UpdatedAt = srtp.Value.UpdatedAt;
                subscription.Rules = new List<RuleDescription>();
            }

            if (includeRules)
            {
                // Rules are read lazily from the async pageable, with each page fetched as the
                // loop advances.
                var rules = sbAdmin.GetRulesAsync(topic.Name, topicSubscriptionName);

                await foreach (var rule in rules)
                {
                    subscription.Rules.Add(new RuleDescription() { Name = rule.Name, Filter = rule.Filter, Action = rule.Action });
                }
            }

            subscription.Name = topicSubscriptionName;
            subscription.ForwardTo = subscriptionProperties.Value.ForwardTo;
            subscription.ForwardDeadLetteredMessagesTo = subscriptionProperties.Value.ForwardDeadLetteredMessagesTo;
            subscription.MaxDeliveryCount = subscriptionProperties.Value.MaxDeliveryCount;
            subscription.DefaultMessageTimeToLive = subscriptionProperties.Value.DefaultMessageTimeToLive;
            subscription.RequiresSession = subscriptionProperties.Value.RequiresSession;
            subscription.DeadLetteringOnMessageExpiration = subscriptionProperties.Value.DeadLetteringOnMessageExpiration;
            subscription.EnableDeadLetteringOnFilterEvaluationExceptions = subscriptionProperties.Value.EnableDeadLetteringOnFilterEvaluationExceptions;
            subscription.EnableBatchedOperations = subscriptionProperties.Value!.EnableBatchedOperations;
            subscription.AutoDeleteOnIdle = subscriptionProperties.Value.AutoDeleteOnIdle;
            subscription.LockDuration = subscriptionProperties.Value.LockDuration;

            // As in GetTopicDescription, only three statuses are mapped. ReceiveDisabled and other
            // values leave the model's initial status.
            if (subscriptionProperties.Value.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.Active)
            {
                subscription.EntityStatus = Models.EntityStatus.Active;
            }

            if (subscriptionProperties.Value.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.Disabled)
            {
                subscription.EntityStatus = Models.EntityStatus.Disabled;
            }

            if (subscriptionProperties.Value.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.SendDisabled)
            {
                subscription.EntityStatus = Models.EntityStatus.SendDisabled;
            }
        }

        return subscription;
    }

    /// <summary>
    /// Updates the description for topic.
    /// </summary>
    /// <param name="resource">The resource.</param>
    /// <param name="topicDescriptionobj">The topic descriptionobj.</param>
    /// <param name="specificTopic">The SpecificTopic.</param>
    public void UpdateDescriptionForTopic(Resource resource, TopicDescription topicDescriptionobj, SpecificTopic specificTopic)
    {
        // A null specificTopic leaves the resource description untouched.
        if (specificTopic != null)
        {
            if (!string.IsNullOrEmpty(topicDescriptionobj.Description))
            {
                // Example: Azure metadata "orders" and configured description "billing" give
                // "Azure Topic Description :orders \nGallerel Topic Description :billing".
                resource.Description = "Azure Topic Description :" + topicDescriptionobj.Description + " \nGallerel Topic Description :" + specificTopic.Description;
            }
            else
            {
                // With no Azure metadata, only the configured description is shown, prefixed by
                // its label.
                resource.Description = "Gallerel Topic Description :" + specificTopic.Description;
            }
        }
    }

    /// <summary>
    /// Gets the newer dead letter messages count.
    /// </summary>
    /// <param name="sbOption">The sb option.</param>
    /// <param name="namespaceName">Name of the namespace.</param>
    /// <param name="entityName">Name of the entity.</param>
    /// <param name="topicSubscriptionName">Name of the topic subscription.</param>
    /// <param name="ignoreUtc">The ignore UTC.</param>
    /// <returns>
    /// System.Int32.
    /// </returns>
    public int GetNewerDeadLetterMessagesCount(ServiceBusOption sbOption, string namespaceName, string entityName, string topicSubscriptionName, DateTimeOffset ignoreUtc, int sampleSize = 50)
    {
        // The receiver is declared outside the try block so the finally block can dispose it even
        // when creating or reading fails partway.
        ServiceBusReceiver serviceBusReceiver = null;

        try
        {
            // The receiver targets the subscription's dead-letter subqueue, and sampleSize is
            // passed on to the receiver factory.
            serviceBusReceiver = this.CreateMessageReceiverForSubscriptionType(
                sbOption, namespaceName,
                ServiceBusResourceMessageType.DeadLetter,
                entityName,
                topicSubscriptionName,
                sampleSize);

            // At most sampleSize messages are read, so the count below is capped at sampleSize.
            // With the default of 50 and 80 newer dead letters, the result is 50.
            var messages = this.ReadServiceBusReceivedMessages(
                serviceBusReceiver,
                batchAmount: sampleSize);

            // The comparison is strict, so a message enqueued exactly at ignoreUtc is not counted.
            return messages.Count(m => m.EnqueuedTime > ignoreUtc);
        }
        finally
        {
            if (serviceBusReceiver != null)
            {
                // Disposal blocks on the asynchronous call, which keeps the method's signature
                // synchronous.
                this.DisposeReceiverAsync(serviceBusReceiver).GetAwaiter().GetResult();
            }
        }
    }

    /// <summary>
    /// Checks the forward target availability.
    /// </summary>
    /// <param name="sbNs">The sb ns.</param>
    /// <param name="resource">The resource.</param>
    /// <param name="forwardTo">The forward to.</param>
    /// <param name="forwardDeadLetteredMessageTo">The forward dte.</param>
    public void CheckForwardTargetAvailability(ServiceBusNamespaceDetails sbNs, Resource resource, string forwardTo, string forwardDeadLetteredMessageTo)
    {
        // The two forwarding properties are checked independently. When both fail, StatusCode is
        // Error and LogText holds the dead-letter message, because the second assignment
        // overwrites the first.
        if (!string.IsNullOrEmpty(forwardTo))
        {
            // A target is valid when it matches any topic or any queue in the namespace details. A
            // match on either list is enough.
            var t = sbNs.Topics.FirstOrDefault(t => CheckIfTargetExists(forwardTo, t.Name));

            var q = sbNs.Queues.FirstOrDefault(q => CheckIfTargetExists(forwardTo, q.Name));

            if (t == null && q == null)
            {
                // This method only ever sets Error and never resets the status, so an earlier
                // Error on the resource survives a passing check.
                resource.StatusCode = ResourceStatusCodeDto.Error;
                resource.LogText = "Invalid configuration, the Queue or Topic '" + forwardTo.Replace("https://" + sbNs.NameSpace.Name + ".servicebus.windows.net/", string.Empty).Replace("sb://" + sbNs.NameSpace.Name + ".servicebus.windows.net/", string.Empty) + "' does not exist. Property: ´Forward to´";
            }
        }

        if (!string.IsNullOrEmpty(forwardDeadLetteredMessageTo))
        {
            // Same lookup as above, applied to the dead-letter forwarding target.
            var t = sbNs.Topics.FirstOrDefault(t => CheckIfTargetExists(forwardDeadLetteredMessageTo, t.Name));

            var q = sbNs.Queues.FirstOrDefault(q => CheckIfTargetExists(forwardDeadLetteredMessageTo, q.Name));

            if (t == null && q == null)
            {
                resource.StatusCode = ResourceStatusCodeDto.Error;
                // This uses the same prefix stripping as the ForwardTo message, with a different
                // property label.
                resource.LogText = "Invalid configuration, the Queue or Topic '" + forwardDeadLetteredMessageTo.Replace("https://" + sbNs.NameSpace.Name + ".servicebus.windows.net/", string.Empty).Replace("sb://" + sbNs.NameSpace.Name + ".servicebus.windows.net/", string.Empty) + "' does not exist. Property: ´Forward dead-letter result to´";
            }
        }
    }

    /// <summary>
    /// Checks if target exists within url.
    /// </summary>
    /// <param name="target">The forward URL.</param>
    /// <param name="name">The name.</param>
    /// <returns>
    /// - True if valid.
    /// </returns>
    public bool CheckIfTargetExists(string target, string name)
    {
        // An empty target or name never counts as a match.
        if (string.IsNullOrEmpty(target) || string.IsNullOrEmpty(name))
        {
            return false;
        }

        if (target.StartsWith("http://"))
        {
            target = "sb" + target.Substring("http".Length);
        }

        if (target.StartsWith("https://"))
        {
            target = "sb" + target.Substring("https".Length);
        }

        return target.ToLower() == name.ToLower() || target.ToLower().EndsWith("/" + name.ToLower());
    }
}
