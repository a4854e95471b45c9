/*
 * Connects to Azure Service Bus namespaces and grades their queues, topics and subscriptions for a
 * monitoring agent. Setup methods store shared Azure API, subscription and Service Bus managers in
 * public fields. Each namespace gets its own admin or messaging client, which authenticates with
 * either a configured SAS connection string or a client-secret credential. Listing methods page
 * through admin results and can drop entities whose names match exclude regexes.
 * ValidateTimeLimitsAsync writes a status and log text onto a resource from count thresholds, size
 * quotas and the age of the first active message read through PeekAsync. Peeking first checks the
 * entity's auto-forwarding settings and pairs each receiver with its own client in a weak table,
 * so both are disposed together.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

using Azure;
using Azure.Core;
using Azure.Identity;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;

using Gallerel.Agent.Core;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Exceptions;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Azure.Connections;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.Adapters;
using Gallerel.Libraries.Contracts.AzureApiManager;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers
{
    public partial class ServiceBusHelpers
    {
        private ILogger<ServiceBusHelpers> _logger;
        private readonly MessageQueueHelper _messageQueueHelper;
        /// <summary>
        /// The Create methods below set these managers, so call order matters.
        /// LoadAzureConnectionManagerAndSubscriptionManager has to run before
        /// CreateServiceBusManager, which reads azureConnManager, and before GetSubscriptions,
        /// which reads subscriptionsManager.
        /// </summary>
        public AzureApiConnection azureConnManager;
        public SubscriptionsManager subscriptionsManager;
        public ServiceBusManager serviceBusManager;

        /// <summary>
        /// Shared lock held by GetCredentials while it builds a credential and fetches a token, so
        /// concurrent callers do this one at a time.
        /// </summary>
        public readonly object _lockObject = new object();

        /// <summary>
        /// Links each receiver made by CreateMessageReceiverForSubscriptionType to the client that
        /// created it, so PeekAsync can find and dispose that client after the receiver. The keys
        /// are held weakly, so an entry does not keep a receiver alive by itself.
        /// </summary>
        private readonly ConditionalWeakTable<ServiceBusReceiver, ServiceBusClient> _receiverClients = new();

        public ServiceBusHelpers(ILogger<ServiceBusHelpers> logger, MessageQueueHelper messageQueueHelper)
        {
            _logger = logger;
            _messageQueueHelper = messageQueueHelper;
        }

        /// <summary>
        /// Formats a timestamp as local wall-clock time. A Local value is printed unchanged, while
        /// a Utc or Unspecified value is treated as UTC and converted. For example, 12:00
        /// Unspecified prints as 13:00 on a machine at a UTC+1 offset.
        /// </summary>
        private static string ConvertUtcToLocalForDisplay(DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Local)
            {
                return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            }

            var utcDateTime = dateTime.Kind == DateTimeKind.Utc ? dateTime : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return utcDateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Create an azure connection-manager to interact with resource groups
        ///     and subscriptions within the Azure portal
        /// </summary>
        /// <param name="sbOption">The Service Bus options holding tenant, client and secret</param>
        public void LoadAzureConnectionManagerAndSubscriptionManager(ServiceBusOption sbOption)
        {
            // The connection must exist before the subscriptions manager is built from it, so
            // these two calls keep this order.
            this.CreateAzureApiConnection(sbOption);
            this.CreateSubscriptionManager(azureConnManager, sbOption);
        }

        public void CreateSubscriptionManager(AzureApiConnection acm, ServiceBusOption sbOption)
        {
            subscriptionsManager = new SubscriptionsManager(acm);
        }

        public void CreateServiceBusManager(ServiceBusOption sbOption, string resourceGroupName)
        {
            // Reads azureConnManager, so CreateAzureApiConnection or the Load method has to run
            // first; otherwise the manager is given null.
            serviceBusManager = new ServiceBusManager(azureConnManager, sbOption.SubscriptionId, resourceGroupName);
        }

        public void CreateAzureApiConnection(ServiceBusOption sbOption)
        {
            azureConnManager = new AzureApiConnection(sbOption.TenantId, sbOption.ClientId, sbOption.ClientSecret);
        }

        public List<Subscription> GetSubscriptions()
        {
            var subscriptions = this.subscriptionsManager.GetSubscriptions();
            return subscriptions;
        }

        public List<Namespace> GetResourceGroupNameSpace()
        {
            // Works only after CreateServiceBusManager has run for the chosen resource group.
            return this.serviceBusManager.GetAllNamespaces();
        }

        /// <summary>
        /// Builds a data-plane client for one namespace. With UseSASKeys it uses the namespace's
        /// configured connection string; otherwise it uses the namespace's endpoint plus a freshly
        /// built client-secret credential.
        /// </summary>
        private ServiceBusClient CreateServiceBusClient(ServiceBusOption sbOption, string namespaceName)
        {
            // Return ServiceBus PRC-client
            if (sbOption.UseSASKeys)
            {
                return new ServiceBusClient(this.GetSASKeyConnectionStringByNamespaceName(sbOption, namespaceName));
            }
            else
            {
                return new ServiceBusClient($"https://{namespaceName}.servicebus.windows.net/", GetCredentials(sbOption));
            }
        }

        /// <summary>
        /// Makes the same authentication choice as CreateServiceBusClient, but for the management
        /// API used to list entities and read their properties. Each call returns a new client.
        /// </summary>
        public ServiceBusAdministrationClient CreateServiceBusAdminClient(ServiceBusOption sbOption, string namespaceName)
        {
            // Return Service Bus Admin Client
            if (sbOption.UseSASKeys)
            {
                return new ServiceBusAdministrationClient(GetSASKeyConnectionStringByNamespaceName(sbOption, namespaceName));
            }
            else
            {
                return new ServiceBusAdministrationClient($"https://{namespaceName}.servicebus.windows.net/", GetCredentials(sbOption));
            }
        }

        /// <summary>
        /// Returns null when the options, the key list or the name are missing, or when no entry
        /// matches. Names compare case-insensitively, and List.Find takes the first match, so with
        /// duplicate entries for one namespace the earlier one wins.
        /// </summary>
        public string GetSASKeyConnectionStringByNamespaceName(ServiceBusOption sbOption, string namespaceName)
        {
            if (sbOption == null || sbOption.SASKeys == null || sbOption.SASKeys.Count == 0 || string.IsNullOrEmpty(namespaceName))
            {
                return null;
            }

            var sasKeyInfo = sbOption.SASKeys.Find(x => x.NamespaceName.Equals(namespaceName, StringComparison.OrdinalIgnoreCase));

            return sasKeyInfo?.ConnectionString;
        }

        /// <summary>
        /// Get Azure client secret credential after requesting a token
        /// </summary>
        /// <param name="sbOption"></param>
        /// <returns></returns>
        public ClientSecretCredential GetCredentials(ServiceBusOption sbOption)
        {
            // Lock object to syncronize access to the credentials object
            ClientSecretCredential credential;

            lock (_lockObject)
            {
                // The scope targets Service Bus, which the clients built with this credential
                // authenticate against.
                var tokenRequestContext = new TokenRequestContext(scopes: ["https://servicebus.azure.net/.default"]);
                credential = new ClientSecretCredential(sbOption.TenantId, sbOption.ClientId, sbOption.ClientSecret);
                // The synchronous token request makes wrong tenant, client or secret values fail
                // here, inside the lock, before any client is built.
                var token = credential.GetToken(tokenRequestContext);

                // Token expires in 60 minutes per default. 
                // Here we send a expiredAt "time" set to 1 minuite earlier than the real expire-time.
                // If tokens are unblocked there may be a possibillity that token expires after timestamp has been created (less that 1 second).
                var tokenExpired = token.ExpiresOn.AddMinutes(-1);
            }

            return credential;
        }

        /// <summary>
        /// Get all queues in namespace.
        /// </summary>
        /// <param name="sbOption">Holds the regex exclude filters</param>
        /// <param name="adminClient"></param>
        /// <returns></returns>
        public async Task<List<QueueProperties>> GetQueuesAsync(ServiceBusOption sbOption, ServiceBusAdministrationClient adminClient)
        {
            List<QueueProperties> result = new();

            await foreach (QueueProperties queue in adminClient.GetQueuesAsync())
            {
                // A queue is dropped if any exclude pattern matches anywhere in its name, because
                // Regex.IsMatch is unanchored unless the pattern anchors itself. An empty filter
                // list keeps every queue. For example, the filter 'test' drops both 'test-in' and
                // 'order-test'.
                var excludeQueue =
                    sbOption.QueueExcludeFilter.Any(f => Regex.IsMatch(queue.Name, f.Filter));

                if (!excludeQueue)
                {
                    result.Add(queue);
                }
            }

            return result;
        }

        /// <summary>
        /// Get queue properties on all queues within namespace
        /// </summary>
        /// <returns></returns>
        public async Task<List<QueueRuntimeProperties>> GetQueuesPropertiesAsync(ServiceBusOption sbOption, ServiceBusAdministrationClient adminClient)
        {
            List<QueueRuntimeProperties> result = new();

            // No exclude filters are applied here; the runtime properties of every queue in the
            // namespace are returned.
            await foreach (QueueRuntimeProperties topicsProperties in adminClient.GetQueuesRuntimePropertiesAsync())
            {
                result.Add(topicsProperties);
            }

            return result;
        }

        public async Task<Response<QueueRuntimeProperties>> GetQueuePropertiesAsync(ServiceBusOption sbOption, string namespaceName, string queueName)
        {
            // A new admin client is created on each call, using the same SAS-or-credential choice.
            var adminClient = CreateServiceBusAdminClient(sbOption, namespaceName);
            Response<QueueRuntimeProperties> queueRuntimeProperties = await adminClient.GetQueueRuntimePropertiesAsync(queueName);

            return queueRuntimeProperties;
        }

        /// <summary>
        /// Uses the blocking GetTopic call and wraps the value in a completed task, so the calling
        /// thread waits through the network round trip.
        /// </summary>
        public Task<TopicProperties> GetTopicAsync(ServiceBusAdministrationClient adminClient, string topicName)
        {
            // Get topic properties
            Response<TopicProperties> topicProperties = adminClient.GetTopic(topicName);

            return Task.FromResult(topicProperties.Value);
        }

        public Task<TopicRuntimeProperties> GetTopicPropertiesAsync(ServiceBusAdministrationClient adminClient, string topicName)
        {
            // Get topic properties
            Response<TopicRuntimeProperties> topicProperties = adminClient.GetTopicRuntimeProperties(topicName);

            return Task.FromResult(topicProperties.Value);
        }

        public async Task<List<TopicProperties>> GetTopicsAsync(ServiceBusOption sbOption, ServiceBusAdministrationClient adminClient)
        {
            List<TopicProperties> result = new();

            // List all the topics
            await foreach (TopicProperties topic in adminClient.GetTopicsAsync())
            {
                // Same exclusion rule as GetQueuesAsync, but using TopicExcludeFilter: any
                // unanchored regex match on the topic name drops it.
                var excludeTopic =
                    sbOption.TopicExcludeFilter.Any(f => Regex.IsMatch(topic.Name, f.Filter));

                if (!excludeTopic)
                {
                    result.Add(topic);
                }
            }

            return result;
        }

        /// <summary>
        /// Same behaviour as GetTopicPropertiesAsync: a blocking runtime-properties call returned
        /// as an already completed task.
        /// </summary>
        public Task<TopicRuntimeProperties> GetTopicPropertiesByName(ServiceBusAdministrationClient adminClient, string topicName)
        {
            // Get topic properties
            Response<TopicRuntimeProperties> topicProperties = adminClient.GetTopicRuntimeProperties(topicName);

            return Task.FromResult(topicProperties.Value);
        }

        public async Task<List<TopicRuntimeProperties>> GetTopicsPropertiesAsync(ServiceBusOption sbOption, ServiceBusAdministrationClient adminClient)
        {
            List<TopicRuntimeProperties> result = new();

            // Unfiltered; every topic's runtime properties are collected, whatever the topic
            // exclude filters say.
            await foreach (TopicRuntimeProperties topicsProperties in adminClient.GetTopicsRuntimePropertiesAsync())
            {
                result.Add(topicsProperties);
            }

            return result;
        }

        /// <summary>
        /// Grades one entity in stages on the passed resource. First comes an early exit for
        /// forwarded entities, then either the count check or the size-quota check chosen by
        /// EvaluationType, then an age check on the first active message if the status is still
        /// Success. Apart from the count branch, which overwrites the status outright, later stages
        /// only escalate the status, so their order decides which log text survives.
        /// </summary>
        public async Task ValidateTimeLimitsAsync(ServiceBusOption sbOption, string namespaceName, string entityName, string topicSubscriptionName,
            long activeMessageCount,
            long sizeInBytes,
            long maxSizeInMegabytes,
            Libraries.Agent.Models.Resource resource, QuotaTimeLimit timeLimit, string forwardTo)
        {
            // Active messages on an entity that has ForwardTo set mean forwarding is not draining
            // it. This gives Warning and returns at once, skipping both the threshold checks and
            // the age check.
            if (activeMessageCount > 0 && !string.IsNullOrWhiteSpace(forwardTo))
            {
                resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                resource.LogText = "Active messages exist even though the entity has a 'Forward To' property set; There may be a temporary issue with the 'Forward To' entity. Please ensure the target entity exists, is not disabled, is available and accessible, and that there are no quota limits or maximum topicProperty size exceeded";
                return;
            }
            else if (timeLimit.EvaluationType != EvaluationType.None &&
                     timeLimit.EvaluationType != EvaluationType.Percent)
            {
                // Passing DateTime.MaxValue as the timestamp means the age test in
                // EvaluateMessages never fires, so only the message count is graded, using the
                // default Fixed type. Example: with ErrorLimit 100, 150 messages give Critical and
                // 'Error: Active message count (150) exceeds the configured threshold of 100
                // messages.'
                resource.StatusCode = EvaluateMessages(timeLimit, DateTime.MaxValue, activeMessageCount,
                    out var logText,
                    "Threshold {0}; the 1st message on the active sub topicProperty is older than the threshold of {1}",
                    "{0}: Active message count ({2}) exceeds the configured threshold of {1} messages.");

                resource.LogText = logText;
            }
            else if (timeLimit.EvaluationType == EvaluationType.Percent)
            {
                // The quota checks leave an existing Critical or Unknown status alone. Size is
                // turned into megabytes by dividing bytes by 1024 twice in float and is then
                // compared with the quota percentage of maxSizeInMegabytes; for example, 5,242,880
                // bytes becomes 5 MB.
                if (resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Critical &&
                    resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unknown)
                {
                    if (timeLimit.ErrorQuota > 0 &&
                        sizeInBytes / (float)1024 / 1024 >
                        timeLimit.ErrorQuota / 100 * maxSizeInMegabytes)
                    {
                        resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Critical;
                        resource.LogText = "Quota exceeded, the allocated size is above the configured error threshold";
                    }

                    // The warning quota applies only when the error quota did not already set
                    // Critical, so a Critical log text is never overwritten by the warning text.
                    if (timeLimit.WarningQuota > 0)
                        if (resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Critical &&
                            resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unknown)
                            if (sizeInBytes / (float)1024 / 1024 >
                                timeLimit.WarningQuota / 100 * maxSizeInMegabytes)
                            {
                                resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                                resource.LogText = $"Quota exceeded, the allocated size is above the configured warning threshold";
                            }
                }
            }

            // The age check runs only for non-empty entities whose status is still Success after
            // the stages above, so it never softens an earlier Warning or Critical.
            if (activeMessageCount > 0)
            {
                if (resource.StatusCode == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Success)
                {
                    ServiceBusReceivedMessage message = null;

                    // Only an authorization failure is turned into a status here. Other exceptions
                    // from PeekAsync, such as a ServiceBusBadRequestException from the forwarding
                    // checks, propagate to the caller.
                    try
                    {
                        // Peek 1st message.
                        message = await PeekAsync(sbOption, namespacename: namespaceName, entityName: entityName, topicSubscriptionName: topicSubscriptionName);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        string detailedMessage = $"Unauthorized: Ensure the App Registration in use ({sbOption.ClientId}) has the 'Azure Service Bus Data Owner' permission on this Namespace";
                        resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Critical;
                        resource.LogText = $"{detailedMessage}. Please review the diagnostics files for additional information or contact the System Administrator";
                    }

                    if (message != null)
                    {
                        // Formatted with the current culture's general pattern and used only in
                        // the log text; the comparisons below use the original value.
                        var enqueuedTime = message.EnqueuedTime.DateTime.ToString("G");

                        // ErrorTimeSpan
                        var timespan = timeLimit.ErrorTimeSpan;

                        // A message counts as too old when it was enqueued strictly before now
                        // minus the span. Example: with ErrorTimeSpan of 2 hours, a message
                        // enqueued 3 hours ago gives Critical, and the warning test below is then
                        // skipped.
                        if (message.EnqueuedTime < DateTime.UtcNow.Subtract(timespan))
                        {
                            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Critical;
                            resource.LogText =
                                $"Error, 1st message on the entity arrived at '{enqueuedTime}' UTC ({timespan.ToReadableString(libraryDisplayMode: TimeSpans.DisplayFormat.HoursOnly)})";

                        }

                        // WarningTimeSpan
                        timespan = timeLimit.WarningTimeSpan;

                        if (resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Critical && resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning)
                        {
                            // Same strict comparison against WarningTimeSpan; a message enqueued
                            // exactly at the boundary leaves the status at Success.
                            if (message.EnqueuedTime.DateTime < DateTime.UtcNow.Subtract(timespan))
                            {
                                resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                                resource.LogText =
                                    $"Warning, 1st message on the entity arrived at '{enqueuedTime}' UTC ({timespan.ToReadableString(libraryDisplayMode: TimeSpans.DisplayFormat.HoursOnly)})";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Combines a count grade with an age grade. The count is graded first; an age older than
        /// ErrorTimeSpan then forces Critical and replaces the log text, while an age older than
        /// WarningTimeSpan gives Warning only if the count grade is below Critical. A null count or
        /// timestamp skips that part, DateTime.MinValue also skips the age part, and a null limit
        /// yields Unknown with a configuration message.
        /// </summary>
        public Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto EvaluateMessages(
            QuotaTimeLimit limit,
            DateTime? timestamp,
            long? messageCount,
            out string logText,
            string timeText,
            string deepText,
            EvaluationType evaluationType = EvaluationType.Fixed)
        {
            logText = string.Empty;
            var status = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Success;

            if (limit != null)
            {
                if (messageCount != null)
                {
                    status = EvaluateMessageCount(limit, messageCount.Value, out logText, deepText, evaluationType);
                }

                if (timestamp != null)
                {
                    if (timestamp != DateTime.MinValue)
                    {
                        // Age is measured against local DateTime.Now, so a UTC timestamp is
                        // compared as if it were local time.
                        var now = DateTime.Now;

                        if (timestamp < now.Subtract(limit.ErrorTimeSpan))
                        {
                            // timeText receives {0} = 'Error' or 'Warning' and {1} = the span
                            // shown in hours; any log text set by the count grade is replaced.
                            logText = string.Format(timeText, "Error",
                                limit.ErrorTimeSpan.ToReadableString(libraryDisplayMode: TimeSpans.DisplayFormat.HoursOnly));

                            status = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Critical;
                        }
                        else
                        {
                            // An age warning never lowers a Critical result from the count grade,
                            // but it can raise Success to Warning and replace the log text.
                            if (status < Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Critical)
                            {
                                if (timestamp < now.Subtract(limit.WarningTimeSpan))
                                {
                                    logText = string.Format(timeText, "Warning",
                                        limit.WarningTimeSpan.ToReadableString(libraryDisplayMode: TimeSpans.DisplayFormat.HoursOnly));

                                    status = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                logText = "Invalid Monitoring configuration";
                status = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unknown;
            }

            return status;

        }

        /// <summary>
        /// Only Fixed and ComesFirst grade by count; any other type returns Success with empty
        /// text. Limits are exclusive and the error limit is tested first. With ErrorLimit 100 and
        /// WarningLimit 50, 101 messages give Critical, 100 give Warning and 50 give Success.
        /// deepText receives {0} = label, {1} = limit and {2} = count.
        /// </summary>
        public Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto EvaluateMessageCount(
            QuotaTimeLimit limit, long messageCount,
            out string logText,
            string deepText,
            EvaluationType evaluationType)
        {
            if (evaluationType == EvaluationType.Fixed || evaluationType == EvaluationType.ComesFirst)
            {
                if (messageCount > limit.ErrorLimit)
                {
                    logText =
                        string.Format(deepText, "Error", limit.ErrorLimit, messageCount);
                    return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Critical;
                }

                if (messageCount > limit.WarningLimit)
                {
                    logText =
                        string.Format(deepText, "Warning", limit.WarningLimit, messageCount);
                    return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                }
            }

            logText = string.Empty;
            return Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Success;
        }

        /// <summary>
        /// Peek 1 message without consuming (remove) the messages
        /// </summary>
        /// <param name="sbOption"></param>
        /// <param name="namespacename"></param>
        /// <param name="entityName"></param>
        /// <param name="topicSubscriptionName"></param>
        /// <returns></returns>
        public async Task<ServiceBusReceivedMessage> PeekAsync(
            ServiceBusOption sbOption,
            string namespacename,
            string entityName,
            string topicSubscriptionName = null)
        {
            // Peeking neither locks nor removes anything, so the message stays available to real
            // consumers. Null is returned when the entity has nothing to peek.
            ServiceBusReceiver mr = null;
            ServiceBusReceivedMessage message = null;

            try
            {
                // The forwarding checks run inside this call and can throw before any receiver
                // exists. In that case mr stays null and there is nothing to dispose.
                mr = CreateMessageReceiverForSubscriptionType(sbOption, namespaceName: namespacename, serviceBusResourceMessageType: ServiceBusResourceMessageType.Active, entityName: entityName, topicSubscriptionName: topicSubscriptionName, prefetchCount: 500);
                message = await mr.PeekMessageAsync();
            }
            finally
            {
                // The receiver is disposed of even when the peek throws, together with the client
                // created along with it.
                if(mr != null)
                {
                    // The receiver is disposed first and then the client that owns its connection.
                    // The table entry is removed so the mapping does not outlive the pair.
                    await mr.DisposeAsync();
                    if (_receiverClients.TryGetValue(mr, out var sbClient))
                    {
                        _receiverClients.Remove(mr);
                        await sbClient.DisposeAsync();
                    }
                }
            }

            return message;
        }

        /// <summary>
        /// Builds a receiver on a new client for each call. A subscription name selects a topic
        /// subscription; otherwise entityName is read as a queue. The forwarding check for the
        /// chosen sub-queue runs first and throws ServiceBusBadRequestException rather than return
        /// a receiver on a forwarded entity. The caller owns the receiver and must dispose it the
        /// way PeekAsync does, so the paired client is released too.
        /// </summary>
        public ServiceBusReceiver CreateMessageReceiverForSubscriptionType(
            ServiceBusOption sbOption,
            string namespaceName,
            ServiceBusResourceMessageType serviceBusResourceMessageType,
            string entityName,
            string topicSubscriptionName = null, 
            int prefetchCount = 500)
        {
            ServiceBusClient sbClient;

            ServiceBusReceiver sbClientMessageReceiver = null;

            // Configure options
            ServiceBusReceiverOptions serviceBusMessageReceiverOptions = new()
            {
                PrefetchCount = prefetchCount,
                ReceiveMode = ServiceBusReceiveMode.PeekLock,

                SubQueue = serviceBusResourceMessageType == ServiceBusResourceMessageType.DeadLetter ? Azure.Messaging.ServiceBus.SubQueue.DeadLetter : Azure.Messaging.ServiceBus.SubQueue.None,

                // Used in the SDK that telemetry-events can be corelated on the server-side
                // Additional information: https://docs.microsoft.com/en-us/azure/service-bus-messaging/service-bus-end-to-end-tracing
                Identifier = $"GallerelAgent_{Guid.NewGuid()}",
            };

            if (!String.IsNullOrWhiteSpace(topicSubscriptionName))
            {
                CheckForForwardPropertiesTopicSubscription(sbOption, entityName, topicSubscriptionName, namespaceName: namespaceName, queueType: serviceBusResourceMessageType);
                sbClient = CreateServiceBusClient(sbOption, namespaceName: namespaceName);
                sbClientMessageReceiver = sbClient.CreateReceiver(entityName, topicSubscriptionName, serviceBusMessageReceiverOptions);
            }
            else
            {
                CheckForForwardPropertiesQueue(sbOption, entityName, namespaceName: namespaceName, queueType: serviceBusResourceMessageType);
                sbClient = CreateServiceBusClient(sbOption, namespaceName: namespaceName);
                sbClientMessageReceiver = sbClient.CreateReceiver(entityName, serviceBusMessageReceiverOptions);
            }

            // Registered only after creation succeeds, so a failed check leaves no entry. Each
            // call makes a fresh receiver, so the key is never added twice.
            _receiverClients.Add(sbClientMessageReceiver, sbClient);

            return sbClientMessageReceiver;
        }

        /// <summary>
        /// CheckForForwardPropertiesTopicSubscription
        /// </summary>
        /// <param name="sbOption"></param>
        /// <param name="topicName"></param>
        /// <param name="topicSubscriptionName"></param>
        /// <param name="namespaceName"></param>
        /// <param name="queueType"></param>
        /// <exception cref="ServiceBusBadRequestException"></exception>
        private void CheckForForwardPropertiesTopicSubscription(ServiceBusOption sbOption, string topicName, string topicSubscriptionName, string namespaceName, ServiceBusResourceMessageType queueType)
        {
            (string forwardToQueueOrTopic, string forwardDlqToQueueOrTopic) = GetTopicSubscriptionForwardingProperties(sbOption, namespaceName: namespaceName, topicName: topicName, topicSubscriptionName: topicSubscriptionName).GetAwaiter().GetResult();

            // The lookup above blocks on the async admin call. Dead-letter reads are refused when
            // dead-letter forwarding is set, and active reads are refused when ForwardTo is set;
            // each sub-queue checks only its own property.
            if (ServiceBusResourceMessageType.DeadLetter == queueType && !string.IsNullOrEmpty(forwardDlqToQueueOrTopic))
            {
                throw new ServiceBusBadRequestException($"Invalid operation. The application can not peek dead-letter messages from a Service Bus entity that has auto-forwarding for dead-letter messages enabled. The Subscription: '{topicSubscriptionName}' in Topic: '{topicName}' has the 'ForwardDeadLetteredMessagesTo' property set to '{forwardDlqToQueueOrTopic}'");
            }

            if (ServiceBusResourceMessageType.Active == queueType && !string.IsNullOrEmpty(forwardToQueueOrTopic))
            {
                throw new ServiceBusBadRequestException($"Invalid operation. The application can not peek messages from a Service Bus entity that has auto-forwarding enabled. The Subscription: '{topicSubscriptionName}' in Topic: '{topicName}' has the 'ForwardTo' property set to '{forwardToQueueOrTopic}'");
            }
        }

        /// <summary>
        /// Return SubscriptionProperties.ForwardTo and SubscriptionProperties.ForwardDeadLetteredMessagesTo    
        /// </summary>
        /// <param name="sbOption"></param>
        /// <param name="namespaceName"></param>
        /// <param name="topicName"></param>
        /// <param name="topicSubscriptionName"></param>
        /// <returns></returns>
        public async Task<(string forwardToQueueOrTopic, string forwardDlqToQueueOrTopic)> GetTopicSubscriptionForwardingProperties(ServiceBusOption sbOption, string namespaceName, string topicName, string topicSubscriptionName)
        {
            // Each call creates a new admin client and reads the subscription fresh, so forwarding
            // changes take effect on the next peek.
            var adminClient = CreateServiceBusAdminClient(sbOption, namespaceName: namespaceName);

            var response = await adminClient.GetSubscriptionAsync(topicName: topicName, subscriptionName: topicSubscriptionName);

            // Without a response, both values come back empty, which the checks treat as no
            // forwarding configured.
            if (response != null)
            {
                return (response.Value.ForwardTo, response.Value.ForwardDeadLetteredMessagesTo);
            }

            return (string.Empty, string.Empty);
        }

        /// <summary>
        /// CheckForForwardPropertiesQueue
        /// </summary>
        /// <param name="sbOption"></param>
        /// <param name="queueName"></param>
        /// <param name="namespaceName"></param>
        /// <param name="queueType"></param>
        /// <exception cref="ServiceBusBadRequestException"></exception>
        private void CheckForForwardPropertiesQueue(ServiceBusOption sbOption, string queueName, string namespaceName, ServiceBusResourceMessageType queueType)
        {
            // Blocks on the async queue lookup; the Value of the result is read directly below, so
            // the queue has to exist.
            Response<QueueProperties> queueProperties = GetQueueAsync(sbOption, namespaceName: namespaceName, queueName: queueName).GetAwaiter().GetResult();

            // Mirrors the subscription check: each sub-queue is refused only when its own
            // forwarding target is set.
            if (ServiceBusResourceMessageType.DeadLetter == queueType && !string.IsNullOrEmpty(queueProperties.Value.ForwardDeadLetteredMessagesTo))
            {
                throw new ServiceBusBadRequestException($"Invalid operation. The application can not peek dead-letter messages from a Service Bus entity that has auto-forwarding for dead-letter messages enabled. The Queue: '{queueName}' has the 'ForwardDeadLetteredMessagesTo' property set to '{queueProperties.Value.ForwardDeadLetteredMessagesTo}'");
            }

            if (ServiceBusResourceMessageType.Active == queueType && !string.IsNullOrEmpty(queueProperties.Value.ForwardTo))
            {
                throw new ServiceBusBadRequestException($"Invalid operation. The application can not peek messages from a Service Bus entity that has auto-forwarding enabled. The Queue: '{queueProperties.Value.Name}' has the 'ForwardTo' property set to '{queueProperties.Value.ForwardTo}'");
            }
        }

    }
}
