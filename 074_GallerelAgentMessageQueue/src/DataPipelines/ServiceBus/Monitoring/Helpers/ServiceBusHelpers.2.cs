/*
 * Reads Azure Service Bus queues, topics and subscriptions through the administration client, maps
 * them into the monitoring models, and turns a topic's subscriptions into monitoring Resource
 * records with a status code and log text. GetTopicSubscriptionsModelAsync lists a topic's
 * subscriptions through GetTopicSubscriptionsAsync, joins each one with its runtime counters by
 * name, and can load its rules. CreateSubscriptionsResourcesPerTopic then checks each subscription
 * in turn: disabled state, then forwarding targets, then dead letters with an optional ignore
 * date, then quota and time limits. Each method that calls Azure builds its own admin client from
 * the option and the namespace name. Across threads the methods share only _logger and a
 * ConcurrentBag, so the order of the returned lists is not fixed.
 */
using Azure.Messaging.ServiceBus.Administration;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Logic;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Common.Generic;

using Polly;

using EntityStatus = Azure.Messaging.ServiceBus.Administration.EntityStatus;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers
{
    /// <summary>
    /// Class that abstract logic against Azure Service Bus
    /// </summary>
    public partial class ServiceBusHelpers
    {
        /// <summary>
        /// Returns the SDK response as it is, so callers read .Value to get the properties. Nothing
        /// here catches errors, so any failure from the admin call reaches the caller.
        /// </summary>
        public async Task<global::Azure.Response<QueueProperties>> GetQueueAsync(ServiceBusOption sbOption, string namespaceName, string queueName)
        {
            var sbAdmin = CreateServiceBusAdminClient(sbOption, namespaceName);
            var q = await sbAdmin.GetQueueAsync(queueName);

            return q;
        }

        /// <summary>
        /// Merges configuration from TopicProperties with counters and timestamps from
        /// TopicRuntimeProperties. Nothing checks that the two objects belong to the same topic, so
        /// the caller must pass a matching pair.
        /// </summary>
        public TopicDescription GetTopicDescription(TopicProperties topic, global::Azure.Messaging.ServiceBus.Administration.TopicRuntimeProperties trt)
        {
            var topicDescription = new TopicDescription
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
                SubscriptionCount = trt.SubscriptionCount
            };

            // Only Active, Disabled and SendDisabled are mapped. Any other status leaves
            // EntityStatus at the model's initial value, unlike the subscription mapping, which
            // falls back to Unknown.
            if (topic.Status == EntityStatus.Active)
            {
                topicDescription.EntityStatus = DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Active;
            }
            else if (topic.Status == EntityStatus.Disabled)
            {
                topicDescription.EntityStatus = DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Disabled;
            }
            else if (topic.Status == EntityStatus.SendDisabled)
            {
                topicDescription.EntityStatus = DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.SendDisabled;
            }
            return topicDescription;
        }

        /// <summary>
        /// Fetches the subscription list and all runtime properties once each, then joins them in
        /// memory, instead of making one runtime call per subscription. With includeRules, each
        /// subscription adds one more GetRulesAsync round trip.
        /// </summary>
        public async Task<List<SubscriptionDescription>> GetTopicSubscriptionsModelAsync(ServiceBusOption sbOption, string namespaceName, string topicName, bool includeRules)
        {
            var subscriptions = new System.Collections.Concurrent.ConcurrentBag<SubscriptionDescription>();

            var sbAdmin = CreateServiceBusAdminClient(sbOption, namespaceName);

            // This call builds a second admin client for the same namespace inside
            // GetTopicSubscriptionsAsync.
            var subscriptionProperties = await GetTopicSubscriptionsAsync(sbOption, namespaceName, topicName, false);

            // ToListAsync reads every page of runtime properties before the loop starts, with no
            // way to cancel it.
            var srtps = await sbAdmin.GetSubscriptionsRuntimePropertiesAsync(topicName).ToListAsync(CancellationToken.None);

            foreach (var subscriptionProperty in subscriptionProperties)
            {
                // Runtime entries are matched on both topic and subscription name through the
                // Compare extension. If none matches, srtp is null and the block further down is
                // skipped.
                var srtp = srtps.FirstOrDefault(s => s.TopicName.Compare(topicName) && s.SubscriptionName.Compare(subscriptionProperty.SubscriptionName));

                // Rules starts as an empty list, so the rule loop can add to it and callers that
                // skip rules get an empty collection instead of null.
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
                    Rules = [],

                };

                // Rules are read only on request, because each read is a separate call per
                // subscription.
                if (includeRules)
                {
                    var rules = await sbAdmin.GetRulesAsync(topicName, subscriptionProperty.SubscriptionName).ToListAsync();

                    foreach (var rule in rules)
                    {
                        subscription.Rules.Add(new RuleDescription()
                        {
                            Name = rule.Name,
                            Filter = rule.Filter,
                            Action = rule.Action,
                        });
                    }
                }

                // With no matching runtime entry, the counts and timestamps keep whatever the
                // model sets them to. That decides how later dead-letter checks see this
                // subscription.
                if (srtp != null)
                {
                    subscription.DeadLetterMessageCount = srtp.DeadLetterMessageCount;
                    subscription.ActiveMessageCount = srtp.ActiveMessageCount;
                    subscription.AccessedAt = srtp.AccessedAt;
                    subscription.CreatedAt = srtp.CreatedAt;
                    subscription.UpdatedAt = srtp.UpdatedAt;
                }

                // Unlike GetTopicDescription, this mapping also covers ReceiveDisabled, and any
                // other status becomes Unknown.
                if (subscriptionProperty.Status == EntityStatus.Active)
                {
                    subscription.EntityStatus = DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Active;
                }
                else if (subscriptionProperty.Status == EntityStatus.Disabled)
                {
                    subscription.EntityStatus = DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Disabled;
                }
                else if (subscriptionProperty.Status == EntityStatus.SendDisabled)
                {
                    subscription.EntityStatus = DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.SendDisabled;
                }
                else if (subscriptionProperty.Status == EntityStatus.ReceiveDisabled)
                {
                    subscription.EntityStatus = DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.ReceiveDisabled;
                }
                else
                {
                    subscription.EntityStatus = DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Unknown;
                }

                subscriptions.Add(subscription);
            }

            // The loop has already finished, so this await completes at once. The list order comes
            // from the ConcurrentBag, not from the subscription listing.
            var subs = await Task.FromResult(subscriptions.ToList());

            return subs;
        }

        /// <summary>
        /// Reads every page of subscription configuration for the topic. The result has neither
        /// runtime counters nor rules.
        /// </summary>
        public async Task<List<SubscriptionProperties>> GetTopicSubscriptionsAsync(ServiceBusOption sbOption, string namespacename, string topicName, bool includeRules)
        {
            var sbAdmin = CreateServiceBusAdminClient(sbOption, namespacename);

            var subscriptionProperties = await sbAdmin.GetSubscriptionsAsync(topicName).ToListAsync();

            return subscriptionProperties;
        }

        /// <summary>
        /// Builds one subscription model. The size, duplicate-detection and partitioning fields are
        /// copied from the topic before anything is fetched, so they are set even if the later
        /// steps are skipped.
        /// </summary>
        public async Task<SubscriptionDescription> GetTopicSubscriptionAsync(ServiceBusOption sbOption, string namespaceName, TopicProperties topic, string topicSubscriptionName, bool includeRules)
        {
            var subscription = new SubscriptionDescription();

            var sbAdmin = CreateServiceBusAdminClient(sbOption, namespaceName);

            subscription.MaxSizeInMegabytes = topic.MaxSizeInMegabytes;
            subscription.DuplicateDetectionHistoryTimeWindow = topic.DuplicateDetectionHistoryTimeWindow;
            subscription.RequiresDuplicateDetection = topic.RequiresDuplicateDetection;
            subscription.EnablePartitioning = topic.EnablePartitioning;

            var subscriptionProperties = await sbAdmin.GetSubscriptionAsync(topic.Name, topicSubscriptionName);

            // Only a non-null response fills in the rest. Otherwise the caller gets a model that
            // carries only the topic-level fields copied above.
            if (subscriptionProperties != null)
            {
                var subscriptionRuntimeProperties = await sbAdmin.GetSubscriptionRuntimePropertiesAsync(topic.Name, topicSubscriptionName);
                if (subscriptionRuntimeProperties != null)
                {
                    subscription.DeadLetterMessageCount = subscriptionRuntimeProperties.Value.DeadLetterMessageCount;
                    subscription.ActiveMessageCount = subscriptionRuntimeProperties.Value.ActiveMessageCount;
                    subscription.TransferMessageCount = subscriptionRuntimeProperties.Value.TransferMessageCount;
                    subscription.TransferDeadLetterMessageCount = subscriptionRuntimeProperties.Value.TransferDeadLetterMessageCount;
                    subscription.TotalMessageCount = subscriptionRuntimeProperties.Value.TotalMessageCount;

                    subscription.AccessedAt = subscriptionRuntimeProperties.Value.AccessedAt;
                    subscription.CreatedAt = subscriptionRuntimeProperties.Value.CreatedAt;
                    subscription.UpdatedAt = subscriptionRuntimeProperties.Value.UpdatedAt;

                    // Rules is created here, before the rule loop below adds to it.
                    subscription.Rules = [];
                }

                if (includeRules)
                {
                    // Rules are enumerated page by page, and await using disposes the enumerator
                    // once the loop ends.
                    await using IAsyncEnumerator<RuleProperties> rules = sbAdmin.GetRulesAsync(topic.Name, topicSubscriptionName).GetAsyncEnumerator();
                    while (await rules.MoveNextAsync())
                    {
                        subscription.Rules.Add(new RuleDescription()
                        {
                            Name = rules.Current.Name,
                            Filter = rules.Current.Filter,
                            Action = rules.Current.Action,
                        });
                    }
                }

                // The name and configuration are copied from the response's Value after the
                // runtime counters and rules have been read.
                subscription.Name = topicSubscriptionName;
                subscription.ForwardTo = subscriptionProperties.Value.ForwardTo;
                subscription.ForwardDeadLetteredMessagesTo = subscriptionProperties.Value.ForwardDeadLetteredMessagesTo;
                subscription.MaxDeliveryCount = subscriptionProperties.Value.MaxDeliveryCount;
                subscription.DefaultMessageTimeToLive = subscriptionProperties.Value.DefaultMessageTimeToLive;
                subscription.RequiresSession = subscriptionProperties.Value.RequiresSession;
                subscription.DeadLetteringOnMessageExpiration = subscriptionProperties.Value.DeadLetteringOnMessageExpiration;
                subscription.EnableDeadLetteringOnFilterEvaluationExceptions = subscriptionProperties.Value.EnableDeadLetteringOnFilterEvaluationExceptions;
                subscription.EnableBatchedOperations = subscriptionProperties.Value.EnableBatchedOperations;
                subscription.AutoDeleteOnIdle = subscriptionProperties.Value.AutoDeleteOnIdle;
                subscription.LockDuration = subscriptionProperties.Value.LockDuration;

                // As in GetTopicDescription, only Active, Disabled and SendDisabled are mapped
                // here. Other statuses leave EntityStatus at the model's initial value.
                if (subscriptionProperties.Value.Status == EntityStatus.Active)
                {
                    subscription.EntityStatus = DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Active;
                }
                else if (subscriptionProperties.Value.Status == EntityStatus.Disabled)
                {
                    subscription.EntityStatus = DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Disabled;
                }
                else if (subscriptionProperties.Value.Status == EntityStatus.SendDisabled)
                {
                    subscription.EntityStatus = DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.SendDisabled;
                }
            }

            return subscription;
        }

        /// <summary>
        /// Changes resource.Description only when a specific topic is configured; otherwise the
        /// resource keeps its current description. Azure's topic metadata goes first, when it is
        /// present.
        /// </summary>
        public void UpdateDescriptionForTopic(Resource resource, TopicDescription topicDescriptionobj, SpecificTopic specificTopic)
        {
            if (specificTopic != null)
            {
                if (!string.IsNullOrEmpty(topicDescriptionobj.Description))
                {
                    // Both descriptions are kept, separated by a newline. For example, "Azure
                    // Topic Description :Orders \nGallerel Topic Description :Billing feed".
                    resource.Description = "Azure Topic Description :" + topicDescriptionobj.Description + " \nGallerel Topic Description :" + specificTopic.Description;
                }
                else
                {
                    resource.Description = "Gallerel Topic Description :" + specificTopic.Description;
                }
            }
        }

        /// <summary>
        /// Produces one Resource per subscription, named "topic/subscription". Parallel.ForEach
        /// runs the body on several threads, so results go into a ConcurrentBag, and each check
        /// below runs only while the status is still neither Error nor NotAvailable.
        /// </summary>
        public List<Resource> CreateSubscriptionsResourcesPerTopic(ServiceBusNamespaceDetails sbNs, List<SubscriptionDescription> topicSubscriptions, string application, TopicProperties topic, SpecificTopic specificTopic, ServiceBusOption sbOption, int categoryId, DateTime deleteAfter)
        {
            var resources = new System.Collections.Concurrent.ConcurrentBag<Resource>();
            // Checking topic subscriptions status
            _ = Parallel.ForEach(topicSubscriptions, topicSubscription =>
            {
                // Every resource starts as Ok with an empty log, and the checks below may lower
                // it. For example, subscription "billing" on topic "orders" gives the name
                // "orders/billing".
                var resource = new Resource
                {
                    Name = topic.Name + "/" + topicSubscription.Name,
                    CategoryId = categoryId,
                    Application = application,
                    ApplicationDescription = string.Empty,
                    StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok,
                    LogText = string.Empty,
                    DeleteAfter = deleteAfter
                };

                try
                {
                    // A disabled subscription becomes Error at once. Because both later branches
                    // require a status other than Error, it skips the forwarding, dead-letter,
                    // limit and description steps.
                    if (topicSubscription.EntityStatus == DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Disabled)
                    {
                        resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                        resource.LogText = "Subscription is disabled";
                    }
                    else
                    {
                        string forwardTo = topicSubscription.ForwardTo;
                        string forwardDeadLetteredMessagesTo = topicSubscription.ForwardDeadLetteredMessagesTo;

                        // Forwarding is checked only when either target is set. The branches below
                        // read resource.StatusCode afterwards, so the status this call leaves
                        // decides whether they run.
                        if (!string.IsNullOrEmpty(forwardTo) || !string.IsNullOrEmpty(forwardDeadLetteredMessagesTo))
                        {
                            CheckForwardTargetAvailability(sbNs, resource, forwardTo, forwardDeadLetteredMessagesTo);
                        }
                    }

                    // Dead letters take precedence over quota checks. When this branch runs, the
                    // else branch with ValidateTimeLimitsAsync and
                    // UpdateDescriptionForSubscription is skipped for this subscription.
                    if (topicSubscription.DeadLetterMessageCount > 0 && resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error && resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.NotAvailable)
                    {
                        // Dead letter messages exist, but there may be specialized rules to ignore them
                        // based on message date. Apply specific topic subscription ignore date rules
                        // after forwarding checks.
                        SpecificTopicSubscription spSub = null;
                        if (specificTopic != null && specificTopic.SpecificTopicSubscriptions != null)
                        {
                            // Matches on subscription and topic name, ignoring case. If several
                            // entries match, the first one wins.
                            spSub = specificTopic.SpecificTopicSubscriptions.FirstOrDefault(ss => string.Equals(ss.SubscriptionName, topicSubscription.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(ss.TopicName, topic.Name, StringComparison.OrdinalIgnoreCase));
                        }

                        // Without a configured ignore date, any dead letter makes the resource an
                        // Error, as the else branch below shows.
                        if (spSub != null && spSub.IgnoreDateTimeUtc.HasValue)
                        {
                            var ignoreDate = spSub.IgnoreDateTimeUtc.Value;

                            try
                            {
                                // Use bounded peek (default 50) to decide if there are newer messages
                                var hasNewer = HasNewerDeadLetterMessages(sbOption, sbNs.NameSpace.Name, topic.Name, topicSubscription.Name, ignoreDate, 50);

                                if (hasNewer == false)
                                {
                                    // All messages are older than ignoreDate -> report warning instead of error
                                    resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                                    resource.LogText = "Dead letter messages detected, but all messages are older than the configured ignore date.";
                                }
                                else
                                {
                                    resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                                    // The longer text is used when dead letters are forwarded
                                    // elsewhere. The same pair of texts appears in three branches
                                    // and must be kept in step.
                                    if (string.IsNullOrEmpty(topicSubscription.ForwardDeadLetteredMessagesTo))
                                    {
                                        resource.LogText = "Dead letter messages in Subscription";
                                    }
                                    else
                                    {
                                        resource.LogText = "Dead letter messages in Subscription; There may be a temporary issue with the 'Forward Dead Lettered Messages To' entity. Please ensure the target entity exists, is not disabled, is available and accessible, and that there are no quota limits or maximum topicProperty size exceeded";
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // If peeking or date retrieval fails, fall back to error behaviour
                                _logger.LogWarning(ex, "Failed to peek dead-letter messages for subscription {Subscription} in topic {Topic} while evaluating ignore-date. Falling back to treating as ERROR.", topicSubscription.Name, topic.Name);
                                // A failed peek is treated exactly like a subscription with no
                                // ignore date.
                                resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                                if (string.IsNullOrEmpty(topicSubscription.ForwardDeadLetteredMessagesTo))
                                {
                                    resource.LogText = "Dead letter messages in Subscription";
                                }
                                else
                                {
                                    resource.LogText = "Dead letter messages in Subscription; There may be a temporary issue with the 'Forward Dead Lettered Messages To' entity. Please ensure the target entity exists, is not disabled, is available and accessible, and that there are no quota limits or maximum topicProperty size exceeded";
                                }
                            }
                        }
                        else
                        {
                            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                            if (string.IsNullOrEmpty(topicSubscription.ForwardDeadLetteredMessagesTo))
                            {
                                resource.LogText = "Dead letter messages in Subscription";
                            }
                            else
                            {
                                resource.LogText = "Dead letter messages in Subscription; There may be a temporary issue with the 'Forward Dead Lettered Messages To' entity. Please ensure the target entity exists, is not disabled, is available and accessible, and that there are no quota limits or maximum topicProperty size exceeded";
                            }
                        }

                        // A matching specific subscription replaces the resource description
                        // whether or not its ignore date was used. Here spSub is looked up only in
                        // this dead-letter branch.
                        if (spSub != null)
                        {
                            resource.Description = spSub.Description;
                        }
                    }
                    else if (resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error
                    && resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.NotAvailable)
                    {
                        // Quota params
                        QuotaTimeLimit quotaTimeLimit = sbOption.TopicSubscriptionDefault;

                        // Limits are chosen from most to least specific: a specific subscription
                        // overrides the specific topic, which overrides
                        // sbOption.TopicSubscriptionDefault. Both specific types are assigned to
                        // QuotaTimeLimit, so they share that type's limit fields.
                        if (specificTopic != null)
                        {
                            quotaTimeLimit = specificTopic;
                            // specific topic sub
                            if (specificTopic.SpecificTopicSubscriptions != null && specificTopic.SpecificTopicSubscriptions.Count > 0)
                            {
                                // This lookup uses the Compare extension with true, while the
                                // dead-letter branch uses string.Equals with OrdinalIgnoreCase.
                                // Any change to how names match should keep the two lookups
                                // consistent.
                                SpecificTopicSubscription spSub = specificTopic.SpecificTopicSubscriptions.FirstOrDefault(spSub => spSub.TopicName.Compare(topic.Name, true) && spSub.SubscriptionName.Compare(topicSubscription.Name, true));

                                if (spSub != null)
                                {
                                    quotaTimeLimit = spSub;
                                }
                            }
                        }

                        // Time limit;
                        ValidateTimeLimitsAsync(sbOption, sbNs.NameSpace.Name, topic.Name, topicSubscription.Name, topicSubscription.ActiveMessageCount, topicSubscription.SizeInBytes, topicSubscription.MaxSizeInMegabytes, resource, quotaTimeLimit, topicSubscription.ForwardTo).GetAwaiter().GetResult();

                        // Don't check if any of the errors above occurred
                        if (resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error
                            && resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.NotAvailable)
                        {
                            // The limit validation above is awaited with GetAwaiter().GetResult(),
                            // because the Parallel.ForEach body is a synchronous delegate and each
                            // worker blocks until it ends. Only a status left below Error or
                            // NotAvailable is then lowered to Warning for non-active states such
                            // as SendDisabled, ReceiveDisabled or Unknown. The log text appends
                            // the model's Status value.
                            if (topicSubscription.EntityStatus != DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Active)
                            {
                                resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                                resource.LogText = "Subscription is " + topicSubscription.Status;
                            }
                        }

                        // Descriptions are refreshed only in this branch. Disabled, NotAvailable
                        // and dead-letter results keep the description they already have.
                        UpdateDescriptionForSubscription(specificTopic, topicSubscription, resource, topic);
                    }
                }
                catch (global::Azure.Messaging.ServiceBus.ServiceBusException ex)
                {
                    // A subscription removed from Azure after it was listed yields no Resource at
                    // all. The return ends only this iteration of the lambda, before
                    // resources.Add.
                    if (ex.Reason == global::Azure.Messaging.ServiceBus.ServiceBusFailureReason.MessagingEntityNotFound)
                    {
                        string message = $"The Topic Subscription: '{topicSubscription.Name}' for Topic: {topic.Name} in Service Bus namespace: '{sbNs.NameSpace.Name}' does not exist anymore. It may recently have been removed from Azure. Hence; a Resource for the topic Subscription was not added at this point in time.";
                        _logger.LogWarning(ex, message);
                        return;
                    }
                    else
                    {
                        // The message names the subscription, topic and namespace so the resource
                        // text and the log entry can be read on their own.
                        string message = $"There is a problem to fetch information from Azure about the Topic Subscription: '{topicSubscription.Name}' for Topic: '{topic.Name}' in Service Bus namespace: '{sbNs.NameSpace.Name}'";
                        // Any other Service Bus failure is logged, and the Resource is still
                        // added, marked as an error.
                        resource.LogText = message;
                        resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                        _logger.LogError(ex, message);
                    }
                }
                catch (Exception ex)
                {
                    // A fresh Guid appears in both the resource text and the log entry, so a
                    // reported error can be traced to its diagnostics. Fields already set before
                    // the exception stay on the resource.
                    string message = $"Unable to retrieve Topic subscription details for Topic: {topic.Name}. Error ID: {Guid.NewGuid()}";
                    resource.LogText = message + ". Please review the diagnostics files for additional information or contact the System Administrator";
                    resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                    _logger.LogError(ex, message + ". TargetEntityName: '" + topicSubscription.Name + "'");
                }

                // This Add comes after the try and both catches, so every subscription except one
                // that no longer exists adds exactly one resource.
                resources.Add(resource);
            });

            // ToList copies the bag once all iterations are done. The order does not follow
            // topicSubscriptions.
            return resources.ToList();
        }
    }
}
