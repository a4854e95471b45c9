/*
 * Enables, disables and purges message-queue entities for the monitoring agent API, and returns
 * each outcome as a collection-JSON response. Enable and Disable both go through EnableDisable,
 * which normalises the arguments, resolves Service Bus options for the application, chooses a
 * topic, subscription or queue action by category name, runs it inside EnableAndDisableHelper and
 * then calls the matching cache-clearing helper. Purge empties MSMQ queues through MSMQHelper, and
 * empties Service Bus queues and topic subscriptions either by draining all sessions or by
 * draining active messages through a receiver. PurgeDeadLetter does the same for the dead-letter
 * sub-queue of Service Bus entities. Each action produces one ExecutedActionMessage item, whose
 * StatusOk flag selects the "ExecuteAction" or "Exception" template.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace Gallerel.MonitoringAgent.MessageQueue
{
    using System.Diagnostics;
    using System.Linq;
    using System.Text.RegularExpressions;

    using Azure.Messaging.ServiceBus;
    using Azure.Messaging.ServiceBus.Administration;

    using Gallerel.MonitoringAgent.MessageQueue.Base.Contracts;
    using Gallerel.MonitoringAgent.MessageQueue.Models.Settings;
    using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Helpers;
    using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models;
    using Gallerel.MonitoringAgent.MessageQueue.MSMQ.Models.Settings;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models;
    using EntityStatus = Azure.Messaging.ServiceBus.Administration.EntityStatus;
    using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Contracts.ServiceContracts;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using Gallerel.Libraries.Service;
    using Gallerel.Libraries.Service.Models;

    using LazyCache;

    public partial class ServiceApi : MonitoringAgentServiceApiBase, IMessageQueueContract
    {
        /// <summary>
        ///     Common Helper for ServiceBus Enable and Disable
        /// </summary>
        /// <param name="ServiceBusToggleStatus"></param>
        /// <param name="entityType"></param>
        /// <param name="name"></param>
        /// <param name="entityStatus"></param>
        /// <returns></returns>
        
        public ApiCollection EnableAndDisableHelper(
            Func<EntityStatus, EntityStatus?> ServiceBusToggleStatus,
            string entityType,
            string name,
            EntityStatus entityStatus)
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            var executedActionMessage = new ExecutedActionMessage();
            var collection = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection() { Items = new List<Item>() };

            try
            {

                // The delegate returns the status the entity ended up in, or null. The lambdas in
                // EnableDisable ignore this argument and use the status they captured, so the
                // value passed here matters only to other delegates.
                EntityStatus? result = ServiceBusToggleStatus(entityStatus);

                // Any non-null status counts as success. A message is written only when the
                // returned status equals the requested one: for example, asking for Disabled and
                // getting Disabled gives "is now Disabled". A mismatched pair leaves StatusOk true
                // with the message unset.
                if (result != null)
                {
                    executedActionMessage.StatusOk = true;

                    if (entityStatus == EntityStatus.Active && result == EntityStatus.Active)
                    {
                        executedActionMessage.Message = $"The {entityType} '{name}' is now Enabled";
                    }
                    else if (entityStatus == EntityStatus.Disabled && result == EntityStatus.Disabled)
                    {
                        executedActionMessage.Message = $"The {entityType} '{name}' is now Disabled";
                    }
                }
                else
                {
                    // A null status is read as "entity not found". This path returns at once with
                    // an internal-server-error response carrying code "404", and it skips the
                    // collection built below.
                    executedActionMessage = new ExecutedActionMessage()
                    {
                        Message = $"Failed to perform action on {entityType} '{name}'.\r\nThe {entityType} name was not found",
                        StatusOk = false
                    };

                    LogError(executedActionMessage.Message);

                    stopwatch.Stop();

                    return Response_InternalServerError("404","Exception",executedActionMessage.Message);
                }
            }
            catch (Exception e)
            {
                // Exceptions from the delegate are not rethrown. They become a failed message, so
                // the caller still gets an OK response, and the Exception template marks the
                // failure.
                executedActionMessage = new ExecutedActionMessage()
                {
                    Message = $"Failed to perform action on {entityType} '{name}'.\r\n{e.Message}",
                    StatusOk = false
                };

                LogError(executedActionMessage.Message, e);
            }

            stopwatch.Stop();

            // The collection always holds exactly one item, the outcome message, whether the
            // action succeeded or was caught as a failure.
            collection.Items.Add(new Item() { Data = executedActionMessage });

            if (executedActionMessage.StatusOk)
            {
                collection.Template = GetTemplate("ExecuteAction");
            }
            else
            {
                collection.Template = GetTemplate("Exception");
            }

            // Success and caught failure both go out through Response_Ok; only the template set
            // above tells them apart.
            return (Response_Ok(collection));

        }

        /// <summary>
        /// Relies on the default enable = true, so the target status is Active.
        /// </summary>
        public ApiCollection Enable(string resourceName, string categoryName, string applicationName)
        {
            return (EnableDisable(resourceName, categoryName, applicationName));
        }

        /// <summary>
        /// The enable flag maps to the Service Bus status the entity should reach: true gives
        /// Active, false gives Disabled. Unknown categories throw instead of returning a response.
        /// </summary>
        private ApiCollection EnableDisable(string resourceName, string categoryName, string applicationName, bool enable = true)
        {
            EntityStatus status =
                enable ? EntityStatus.Active : EntityStatus.Disabled;

            // The three arguments are normalised in place by ref, so every lookup and message
            // below sees the processed values rather than the raw input.
            StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            //
            // STEP 1: Check that the service bus exists.
            //
            string serviceBusObjectType;
            string namespaceName;
            ServiceBusOption option;

            // Errors are handled and logged inside the method.
            ApiCollection result = TryLocateServiceBusOptions(applicationName, out serviceBusObjectType, out applicationName, out namespaceName, out option);

            // A non-null result is an error response that TryLocateServiceBusOptions has already
            // built and logged, so it is passed straight back. Note that applicationName has also
            // been overwritten by that call's out parameter.
            if (result != null)
            {
                return (result);
            }

            //
            // STEP 2: Try Perform Enable or Disable.
            //

            // Service Bus : Topic
            if (Strings.Compare(categoryName, "Service Bus Topic", true))
            {
                // The category match is case-insensitive. The lambda captures option,
                // namespaceName, resourceName and status, and the helper turns the returned status
                // into the response.
                ApiCollection collection = EnableAndDisableHelper(
                    s => (NewServiceBusHelper.TopicAction(option, namespaceName, resourceName, status)),
                    "Service Bus Topic",
                    resourceName,
                    status);

                // The topic cache is cleared whether the action succeeded, failed or found
                // nothing, so the next read fetches the entity's state again.
                NewServiceBusHelper.ClearCacheTopic(namespaceName, resourceName);

                return collection;
            }

            // Service Bus : Topic Subscription
            if (Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
            {
                // resourceName holds a combined topic/subscription path. It is split into its two
                // names here, and only the subscription name appears in the user message.
                ServiceBusHelper.GetTopicSubscriptionPathName(resourceName, out string topicName, out string topicSubscriptionName);

                ApiCollection collection = EnableAndDisableHelper(
                    s => (NewServiceBusHelper.SubscriptionAction(option, namespaceName, topicName, topicSubscriptionName, status)),
                    "Service Bus Topic Subscription",
                    topicSubscriptionName,
                    status);

                NewServiceBusHelper.ClearCacheTopic(namespaceName, topicName, topicSubscriptionName);

                return collection;
            }

            // Service Bus : Queue
            if (Strings.Compare(categoryName, "Service Bus Queue", true))
            {
                // The queue helper takes the bool enable rather than the EntityStatus, but the
                // status is still passed on so the helper can match the result and word the
                // message.
                ApiCollection collection = EnableAndDisableHelper(
                    s => (NewServiceBusHelper.EnableDisableQueue(option, namespaceName, resourceName, enable)),
                    "Service Bus Queue",
                    resourceName,
                    status);

                NewServiceBusHelper.ClearCacheQueue(namespaceName, resourceName);

                return collection;
            }

            // This exception is not caught here. Unlike failures inside EnableAndDisableHelper, an
            // unmatched category reaches the caller as a thrown exception.
            throw new Exception($"There is no match for category {categoryName} to support the ({(enable ? "Enable" : "Disable")}) action");

        }

        /// <summary>
        /// Passes enable = false, so the target status is Disabled.
        /// </summary>
        public ApiCollection Disable(string resourceName, string categoryName, string applicationName)
        {
            return (EnableDisable(resourceName, categoryName, applicationName, false));
        }

        /// <summary>
        /// objecttype labels the entity in the success message. It stays "Queue" unless the
        /// topic-subscription branch changes it.
        /// </summary>
        public ApiCollection Purge(string resourceName, string categoryName, string applicationName, bool isModal = false)
        {
            string objecttype = "Queue";

            //
            // 0. Validate and Connection setup
            //
            var validationAndConnectionValidation = this.ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            // If validation fails, its response is returned before any logging or work is done.
            if (validationAndConnectionValidation != null)
            {
                return (validationAndConnectionValidation);
            }

            //
            // 0.1 Connection logging
            //
            var correlationId = Guid.NewGuid();

            // The same correlation id appears in the start, timing and error log entries, so the
            // lines of one purge can be tied together.
            LogInformation(
                $"CorrelationId: {correlationId}, Purge Resource: '{resourceName}' of Category: '{categoryName}' on Server (Application): '{applicationName}'.");

            //
            // 1. Execute logic...
            //
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            var executedActionMessage = new ExecutedActionMessage();

            try
            {
                var message = string.Empty;

                // The switch labels compare exactly and are case-sensitive. Only topic
                // subscriptions, handled under default, are matched without regard to case.
                switch (categoryName)
                {
                    case "MSMQ Private Queue":
                    case "MSMQ System Queue":
                    case "MSMQ Public Queue":
                    case "MSMQ Journal Queue":

                        // The MSMQ entry is found by exact name. If nothing matches, it stays
                        // null, and the ConnectionString access in the purge call below throws
                        // into the catch, which yields a failed result.
                        var applicationSettings = ReadFromSettingsFileJson<RemoteConfigurationSettingsModel>();

                        var applicationmsmq = applicationSettings.MSMQs.FirstOrDefault(c => c.Name == applicationName);

                        var prefix = string.Empty;
                        var type = MsmqType.Unknown;

                        //Remove the journal name and remove also the "$" sign.
                        if (resourceName.EndsWith("Journal$") && Strings.Compare("MSMQ Journal Queue", categoryName, true))
                        {
                            // The MSMQ type is worked out from the still-unmodified journal name
                            // and returned by ref. Outside this branch it stays MsmqType.Unknown.
                            GetMSMQJournalDetailsFromResourceName(resourceName, applicationName, ref type);

                            // Every match of one non-slash character, then word characters, an
                            // underscore and word characters ending in '$', is deleted. Names
                            // without that shape pass through unchanged.
                            resourceName = Regex.Replace(resourceName, @"([^\/](\w+)_(\w+\$))", String.Empty);

                            // The "journal" prefix is set only for journal queues. Every other
                            // MSMQ category purges with an empty prefix.
                            prefix = "journal";

                        }

                        // The purge is synchronous, and no count comes back, so MSMQ purges always
                        // finish with an empty message suffix.
                        MSMQHelper.Purge(applicationmsmq.ConnectionString, resourceName, categoryName, prefix, type);

                        break;

                    case "ActiveMQ Queue":

                        // This exception is caught below, so ActiveMQ requests end as a failed
                        // action message, not as an unhandled error.
                        throw new NotImplementedException($"{objecttype} Category is not implemented: '{categoryName}'");
                    case "Service Bus Queue":
                    {
                        // Here the resolved application name goes into applicationName1, which is
                        // not used again. The original applicationName is therefore kept for the
                        // name split on the next line.
                        ApiCollection r = TryLocateServiceBusOptions(applicationName, out string serviceBusObjectType, out string applicationName1, out string namespaceName, out ServiceBusOption option);

                        if (r == null)
                        {
                            // namespaceName is derived again from the original application name
                            // and overwrites the value that TryLocateServiceBusOptions produced.
                            ServiceBusHelper.GetNamesFromApplication(applicationName, out string queueObjectType, out string queueApplicationName, out namespaceName);

                            // The queue properties are fetched synchronously. Because
                            // GetAwaiter().GetResult() is used, an exception surfaces unwrapped
                            // rather than as an AggregateException.
                            var queue = NewServiceBusHelper.GetQueueAsync(option, namespaceName, resourceName).GetAwaiter().GetResult();

                            long purgedCount;

                            // A session-enabled queue cannot be drained by a plain receiver, so
                            // every session is purged instead. Both paths yield the number of
                            // removed messages.
                            if (queue.Value.RequiresSession)
                            {
                                // Execute Purge for Queue with Sessions
                                purgedCount = NewServiceBusHelper.PurgeAllSessions(option, namespaceName, resourceName).GetAwaiter().GetResult();
                            }
                            else
                            {
                                // The receiver starts as null, so the finally block can skip
                                // disposal when creating the receiver threw.
                                ServiceBusReceiver receiver = null;

                                try
                                {
                                    // Create Receiver
                                    receiver = NewServiceBusHelper.CreateMessageReceiverForSubscriptionType(option,
                                        namespaceName, ServiceBusResourceMessageType.Active, resourceName, null);

                                    // Execute the Purge
                                    purgedCount = NewServiceBusHelper.Purge(receiver).GetAwaiter().GetResult();
                                }
                                finally
                                {
                                    if (receiver != null)
                                    {
                                        receiver.DisposeAsync().GetAwaiter().GetResult();
                                    }
                                }

                            }

                            // The cached queue property entry is removed before the zero check.
                            // For namespace "ns1" and queue "orders", the key is
                            // "GetQueue_ns1_orders_Property", and it goes even when nothing was
                            // purged.
                            _cache.Remove($"GetQueue_{namespaceName}_{resourceName}_Property");

                            // When nothing was removed, break skips ClearCacheQueue, so the wider
                            // queue cache is cleared only after a purge of at least one message.
                            if (purgedCount == 0)
                            {
                                message = "NOTE: The operation did not remove any messages because there were none to purge";

                                break;
                            }

                            message = $"Purged {purgedCount} messages";

                            // Remove Application config cache
                            NewServiceBusHelper.ClearCacheQueue(namespaceName, resourceName);

                            break;
                        }
                        else
                        {
                            // The lookup error goes back directly. This bypasses the shared
                            // collection building and the isModal handling below.
                            return (r);
                        }
                    }

                    // Topic subscriptions are matched here, without regard to case, because the
                    // switch labels above compare exactly.
                    default:
                        if (Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                        {
                            // Only this branch changes the label, so a success reads, for example,
                            // "Operation completed for Subscription: 'orders/sub1'".
                            objecttype = "Subscription";

                            // Here, unlike the queue branch, the out parameter overwrites
                            // applicationName itself.
                            ApiCollection r = TryLocateServiceBusOptions(
                                applicationName,
                                out string serviceBusObjectType,
                                out applicationName,
                                out string namespaceName,
                                out ServiceBusOption option);

                            if (r == null)
                            {

                                // Topic/Subscr. path
                                ServiceBusHelper.GetTopicSubscriptionPathName(
                                    resourceName,
                                    out string topicName,
                                    out string topicSubscriptionName);

                                // The topic properties are cached under a key such as
                                // "Topic_ns1_orders" for five minutes from now. Repeated purges
                                // within that window reuse them, while the subscription is always
                                // fetched fresh.
                                var topicKey = $"Topic_{namespaceName}_{topicName}";

                                var topicProperty = _cache.GetOrAddAsync(
                                                        topicKey, //cache key
                                              async () => await NewServiceBusHelper.GetTopicAsync(option, namespaceName, topicName),
                                              DateTimeOffset.UtcNow.AddMinutes(5)).GetAwaiter().GetResult();

                                // Get Subscription info
                                var queue = NewServiceBusHelper.GetTopicSubscriptionAsync(option, namespaceName, topicProperty, topicSubscriptionName).GetAwaiter().GetResult();

                                long messageCount;

                                // This branch reads subscription properties directly rather than
                                // through .Value. Session-enabled subscriptions are drained
                                // session by session; the rest are drained through an
                                // active-message receiver.
                                if (queue.RequiresSession)
                                {
                                    messageCount = NewServiceBusHelper.PurgeAllSessions(option, namespaceName, topicName, topicSubscriptionName).GetAwaiter().GetResult();
                                }
                                else
                                {
                                    ServiceBusReceiver receiver = null;

                                    try
                                    {
                                        // Create Receiver
                                        receiver = NewServiceBusHelper.CreateMessageReceiverForSubscriptionType(option,
                                            namespaceName, ServiceBusResourceMessageType.Active, topicName, topicSubscriptionName);

                                        // Execute the Purge
                                        messageCount = NewServiceBusHelper.Purge(receiver).GetAwaiter().GetResult();
                                    }
                                    finally
                                    {
                                        if (receiver != null)
                                        {
                                            receiver.DisposeAsync().GetAwaiter().GetResult();
                                        }
                                    }
                                }

                                // As in the queue branch, a zero count breaks out early, so the
                                // topic cache is cleared only when messages were actually removed.
                                // The cached topic key is left in place in either case.
                                if (messageCount == 0)
                                {
                                    message = "NOTE: The operation did not remove any messages because there were none to purge";

                                    break;
                                }

                                message = $"Purged {messageCount} messages";

                                // Remove Application config cache
                                NewServiceBusHelper.ClearCacheTopic(namespaceName, topicName, topicSubscriptionName);

                                break;
                            }
                            else
                            {
                                return (r);
                            }
                        }

                        // This is reached only when no category matched, with objecttype still set
                        // to "Queue". The catch below turns it into a failed result.
                        throw new NotImplementedException(
                            $"{objecttype} Category is not implemented: '{categoryName}'");
                }

                // For example, "Operation completed for Queue: 'orders'. Purged 12 messages". For
                // journal queues, resourceName has already been rewritten by the regex, so the
                // shortened name is shown.
                executedActionMessage.Message =
                    $"Operation completed for {objecttype}: '{resourceName}'. {message}";
                executedActionMessage.StatusOk = true;

                // The elapsed time is read while the stopwatch is still running, which is enough
                // for the log entry.
                LogDebug(
                    $"CorrelationId: {correlationId}, Time to Execute {stopwatch.Elapsed.TotalMilliseconds} ms");
            }
            catch (Exception e)
            {
                // All errors thrown inside the try, including unmatched categories and receiver
                // failures, end here with StatusOk false.
                executedActionMessage.Message = $"Action failed for resource '{resourceName}'.\r\n{e.Message}";
                executedActionMessage.StatusOk = false;

                LogError($"CorrelationId: {correlationId}, {executedActionMessage.Message}, Time to Execute {stopwatch.Elapsed.TotalMilliseconds} ms", e);
            }

            stopwatch.Stop();

            var collection = new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Collection
            { Items = new List<Item>() };

            collection.Items.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item() { Data = executedActionMessage });

            if (executedActionMessage.StatusOk)
            {
                collection.Template = GetTemplate("ExecuteAction");
            }
            else
            {
                // With isModal set, a caught failure returns a 400-coded error response instead of
                // an OK collection. Early returns from validation or lookup never reach this
                // point.
                if (isModal)
                {
                    // For Modal dialog                    
                    return (Response_InternalServerError("400", "Error", $"Purge Failed for category {categoryName}"));
                }

                collection.Template = GetTemplate("Exception");
            }

            return (Response_Ok(collection));
        }

        /// <summary>
        /// Purges only the dead-letter sub-queue, and only for Service Bus queues (matched exactly)
        /// or topic subscriptions (matched without regard to case). Every other category throws and
        /// ends as a failed result.
        /// </summary>
        public ApiCollection PurgeDeadLetter(string resourceName, string categoryName, string applicationName, bool isModal = false)
        {
            //
            // 0. Validate and Connection setup
            //
            var validationAndConnectionValidation = this.ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            if (validationAndConnectionValidation != null)
            {
                return (validationAndConnectionValidation);
            }


            //
            // 0.1 Connection logging
            //
            var correlationId = Guid.NewGuid();

            LogInformation(
                $"CorrelationId: {correlationId}, Purge entity '{resourceName}' with Category '{categoryName}' on server (Application) '{applicationName}'.");

            //
            // 1. Execute logic...
            //
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            var executedActionMessage = new ExecutedActionMessage();

            try
            {
                // The count stays zero unless a purge runs, and zero selects the "none to purge"
                // message further down.
                long noRemoveCount = 0;

                if (categoryName == "Service Bus Queue")
                {
                    ApiCollection r = TryLocateServiceBusOptions(
                        applicationName,
                        out string serviceBusObjectType,
                        out applicationName,
                        out string namespaceName,
                        out ServiceBusOption option);

                    if (r == null)
                    {
                        // Here the receiver is created outside the try, so if creation throws
                        // there is nothing to dispose. The exception reaches the outer catch.
                        var receiver = NewServiceBusHelper.CreateMessageReceiverForSubscriptionType(
                            option,
                            namespaceName,
                            ServiceBusResourceMessageType.DeadLetter,
                            resourceName,
                            null);

                        try
                        {
                            noRemoveCount = NewServiceBusHelper.Purge(receiver).GetAwaiter().GetResult();
                        }
                        finally
                        {
                            // Disposing
                            receiver.DisposeAsync().GetAwaiter().GetResult();
                        }

                        // Remove Application config cache
                        if (noRemoveCount != 0)
                        {
                            // The queue cache is cleared only when at least one dead-lettered
                            // message was removed.
                            NewServiceBusHelper.ClearCacheQueue(namespaceName, resourceName);
                        }
                    }
                    else
                    {
                        return (r);
                    }
                }
                else if (Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                {
                    ApiCollection r = TryLocateServiceBusOptions(
                        applicationName,
                        out string serviceBusObjectType,
                        out applicationName,
                        out string namespaceName,
                        out ServiceBusOption option);

                    if (r == null)
                    {
                        ServiceBusHelper.GetTopicSubscriptionPathName(
                            resourceName,
                            out string topicName,
                            out string topicSubscriptionName);

                        ServiceBusReceiver receiver = null;

                        try
                        {
                            // The dead-letter receiver is addressed by topic and subscription. Its
                            // creation sits inside the try, which is why the finally block checks
                            // for null.
                            receiver = NewServiceBusHelper.CreateMessageReceiverForSubscriptionType(
                                option,
                                namespaceName,
                                ServiceBusResourceMessageType.DeadLetter,
                                topicName,
                                topicSubscriptionName);

                            noRemoveCount = NewServiceBusHelper.Purge(receiver).GetAwaiter().GetResult();
                        }
                        finally
                        {
                            // Disposing
                            if (receiver != null)
                            {
                                receiver.DisposeAsync().GetAwaiter().GetResult();
                            }
                        }

                        // As with queues, the cache is cleared only after a non-zero purge.
                        if (noRemoveCount != 0)
                        {
                            // Remove Application config cache
                            NewServiceBusHelper.ClearCacheTopic(namespaceName, topicName, topicSubscriptionName);
                        }
                    }
                    else
                    {
                        return (r);
                    }
                }
                else
                {
                    throw new NotImplementedException(
                        $"Queue Category is not implemented: '{categoryName}'");
                }

                var messageNone =
                    $"NOTE: The operation found no messages in the dead-letter sub-queue {categoryName} to purge, so it did not remove any. Entity '{resourceName}' is empty at the moment";

                // A count of, for example, 3 gives "...a total of 3 messages from entity:
                // 'orders'". Zero falls back to messageNone, which still counts as success.
                if (noRemoveCount != 0)
                {
                    executedActionMessage.Message =
                        $"The system successfully purged the dead-letter sub-queue {categoryName} a total of {noRemoveCount} messages from entity: '{resourceName}'.";
                }
                else
                {
                    executedActionMessage.Message = messageNone;
                }

                // Both the zero and the non-zero outcome report success; only exceptions make
                // StatusOk false.
                executedActionMessage.StatusOk = true;

                LogDebug(
                    $"CorrelationId: {correlationId}, Time to Execute {stopwatch.Elapsed.TotalMilliseconds} ms");
            }
            catch (Exception e)
            {
                executedActionMessage.Message = $"Action failed for resource '{resourceName}'.\r\n{e.Message}";
                executedActionMessage.StatusOk = false;

                LogError($"CorrelationId: {correlationId}, {executedActionMessage.Message}, Time to Execute {stopwatch.Elapsed.TotalMilliseconds} ms", e);
            }

            stopwatch.Stop();

            var collection = new Collection
            { Items = new List<Item>() };

            collection.Items.Add(new Gallerel.Libraries.Models.Generic.Api.Collection_Json.Item() { Data = executedActionMessage });

            if (executedActionMessage.StatusOk)
            {
                collection.Template = GetTemplate("ExecuteAction");
            }
            else
            {
                // For modal callers, a caught failure returns a 400-coded error response in place
                // of the Exception template.
                if (isModal)
                {
                    // For Modal dialog                    
                    return (Response_InternalServerError("400", "Failed", "Failed to purge the Dead letter messages"));
                }

                collection.Template = GetTemplate("Exception");
            }

            // Both successes and non-modal failures come back as an OK response, and the template
            // distinguishes them.
            return (Response_Ok(collection));

        }
    }
}
