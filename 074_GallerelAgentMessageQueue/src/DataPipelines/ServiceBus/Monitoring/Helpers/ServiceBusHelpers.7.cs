/*
 * Builds the message-list page for one Service Bus queue or topic subscription, and also changes a
 * subscription's status and maps tab names to message kinds.
 * GetServiceBusTopicSubscriptionListMessagesViewModel looks up the configured namespace and calls
 * GetListMessagesViewModel. That method peeks a page of messages, reads the per-tab counts and
 * sets up pagination, then the caller adds entity metadata, forwarding state and timestamps. In
 * every method here, a blank topicSubscriptionName means entityName is a queue; otherwise
 * entityName is the topic that owns the subscription. Async SDK calls are blocked on with
 * GetAwaiter().GetResult(), so each public method runs synchronously.
 */
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.ViewModels;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Azure.Managers;
using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Azure.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Contracts.Settings.ServiceBus;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.ServiceBus;
using EntityStatus = Azure.Messaging.ServiceBus.Administration.EntityStatus;
using ServiceBusMessage = Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.ServiceBusMessage;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

public partial class ServiceBusHelpers
{
    /// <summary>
    /// Change status for a Azure ServiceBus Topic Subscription
    /// </summary>
    /// <param name="sbOption"></param>
    /// <param name="namespacename"></param>
    /// <param name="topicName"></param>
    /// <param name="subscriptionName"></param>
    /// <param name="entityStatus"></param>
    /// <returns></returns>
    public EntityStatus? SubscriptionAction(ServiceBusOption sbOption, string namespacename, string topicName, string subscriptionName, EntityStatus entityStatus)
    {
        // The subscription is read first and its fetched properties are sent back with only Status
        // replaced, so every other setting keeps its current value in the update.
        ServiceBusAdministrationClient client = CreateServiceBusAdminClient(sbOption, namespacename);
        Azure.Response<SubscriptionProperties> subscription = client.GetSubscriptionAsync(topicName, subscriptionName).GetAwaiter().GetResult();
        subscription.Value.Status = entityStatus;

        Azure.Response<SubscriptionProperties> answer = client.UpdateSubscriptionAsync(subscription).GetAwaiter().GetResult();
        // Returns the status the service reports after the update, which the caller can compare
        // with the requested entityStatus.
        return answer.Value.Status;
    }

    /// <summary>
    /// Get the queue type from a string
    /// </summary>
    /// <param name="tabName"></param>
    /// <returns></returns>
    public ServiceBusResourceMessageType GetQueueTypeFromTabName(string tabName)
    {
        // A null, empty or whitespace tab falls back to Active, so a request with no tab shows the
        // active messages.
        if (string.IsNullOrWhiteSpace(tabName) || Strings.Compare(tabName, "Active", true))
        {
            return ServiceBusResourceMessageType.Active;
        }
        else if (Strings.Compare(tabName, "DeadLetter", true))
        {
            return ServiceBusResourceMessageType.DeadLetter;
        }
        else if (Strings.Compare(tabName, "Scheduled", true))
        {
            return ServiceBusResourceMessageType.Scheduled;
        }
        else
        {
            // Any other name throws, for example "Deferred", so a bad tab fails here before any
            // Service Bus call is made.
            throw new NotImplementedException("Queue type not implemented in GetQueueTypeFromTabName.");
        }
    }

    /// <summary>
    /// Gets the service bus topic subscription list messages view model.
    /// </summary>
    /// <param name="entityName">Name of the entity.</param>
    /// <param name="topicSubscriptionName">Name of the topic subscription.</param>
    /// <param name="applicationName">Name of the application.</param>
    /// <param name="tab">Active, DeadLetter, Scheduled</param>
    /// <param name="page">The page.</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="startPeekFrom">The start peek from.</param>
    /// <param name="serviceBusOptions">The service bus options.</param>
    /// <returns></returns>
    public object GetServiceBusTopicSubscriptionListMessagesViewModel(string entityName, string topicSubscriptionName, string applicationName, string tab, int page, int numberOfItems, long startPeekFrom, List<ServiceBusOption> serviceBusOptions)
    {
        // When the application cannot be resolved, an anonymous object with Error and Message is
        // returned instead of a view model, which is why the return type is object.
        var locateServiceBusResult = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);

        if (locateServiceBusResult.Error != null)
        {
            return new { Error = true, Message = locateServiceBusResult.Error };
        }

        ServiceBusOption sbOption = locateServiceBusResult.ServiceBusOption;
        string namespaceName = locateServiceBusResult.NamespaceName;
        string resourceGroupName = locateServiceBusResult.ResourceGroup;
        string subscriptionName = locateServiceBusResult.SubscriptionName;

        ServiceBusAdministrationClient client = CreateServiceBusAdminClient(sbOption, namespaceName);
        // The resource group is read only for its Location, which is turned into a display name
        // for the model.
        var resourceGroup = subscriptionsManager.GetResourceGroup(sbOption.SubscriptionId, resourceGroupName);

        // The tab is parsed before any messages are read, so an unknown tab throws before the list
        // is built.
        ServiceBusResourceMessageType queueType = GetQueueTypeFromTabName(tab);
        // This call already holds the peeked messages, the tab counts and the pagination; the rest
        // of this method only adds entity details on top.
        ListMessagesViewModel model = GetListMessagesViewModel(sbOption, entityName, topicSubscriptionName, page, numberOfItems, namespaceName, resourceGroupName, startPeekFrom, GetLocationDisplayName(sbOption, resourceGroup.Location), queueType);

        // Each branch below assigns all of these locals, so the shared formatting after the
        // if/else works the same way for queues and subscriptions.
        string forwardTo;
        string forwardDeadLetteredMessagesTo;
        DateTimeOffset createdAt;
        DateTimeOffset changedAt;
        DateTimeOffset accessedAt;
        long currentSizeInBytes;
        long maxSizeInMegaBytes;
        bool deadLetteringOnMessageExpiration;
        bool requiresSession;

        // No subscription name means entityName is a queue. Otherwise entityName is the topic and
        // topicSubscriptionName the subscription under it.
        if (string.IsNullOrWhiteSpace(topicSubscriptionName))
        {
            //Queue
            Azure.Response<QueueProperties> queue = GetQueueAsync(sbOption, namespaceName, entityName).GetAwaiter().GetResult();
            // The queue properties give configuration such as forwarding, max size and
            // time-to-live. The runtime properties give the timestamps and the current size.
            Azure.Response<QueueRuntimeProperties> queueStats = GetQueuePropertiesAsync(sbOption, namespaceName, entityName).GetAwaiter().GetResult();

            forwardTo = queue.Value.ForwardTo;
            forwardDeadLetteredMessagesTo = queue.Value.ForwardDeadLetteredMessagesTo;
            createdAt = queueStats.Value.CreatedAt;
            changedAt = queueStats.Value.UpdatedAt;
            accessedAt = queueStats.Value.AccessedAt;
            currentSizeInBytes = queueStats.Value.SizeInBytes;
            maxSizeInMegaBytes = queue.Value.MaxSizeInMegabytes;
            deadLetteringOnMessageExpiration = queue.Value.DeadLetteringOnMessageExpiration;
            requiresSession = queue.Value.RequiresSession;

            // Every peeked row takes the queue's session requirement, so the rows can show whether
            // messages are session-bound.
            model.Messages.ForEach(m => m.RequiresSession = queue.Value.RequiresSession);
            model.IsQueue = true;
            model.CategoryName = "Service Bus Queue";
            model.Name = entityName;
            model.LinkToAzurePortal = LinkToAzurePortal(applicationName, sbOption, entityName, null, null);

            // EntityDescription turns the SDK status into the display text and icon used by the
            // view.
            EntityDescription queueStatus = new EntityDescription(queue.Value.Status) { Name = queue.Value.Name };

            model.Status = queueStatus.Status;
            model.StatusIcon = queueStatus.StatusIcon;
            // A time-to-live whose day count reaches that of TimeSpan.MaxValue (10675199 days)
            // shows as "Never expire". A value such as 14 days is formatted by
            // TimeSpans.ToReadableString.
            model.DefaultMessageTimeToLive = queue.Value.DefaultMessageTimeToLive.Days >= TimeSpan.MaxValue.Days ? "Never expire" : TimeSpans.ToReadableString(queue.Value.DefaultMessageTimeToLive);
        }
        else
        {
            //Subscription
            TopicProperties topicProperties = GetTopicAsync(client, entityName).GetAwaiter().GetResult();
            // Both topic reads use the admin client created above. GetTopicSubscriptionAsync then
            // needs topicProperties to find the subscription.
            TopicRuntimeProperties topicRuntimeProperties = GetTopicPropertiesAsync(client, entityName).GetAwaiter().GetResult();

            TopicDescription topicDescription = GetTopicDescription(topicProperties, topicRuntimeProperties);

            SubscriptionDescription topicSubscription = GetTopicSubscriptionAsync(sbOption, namespaceName, topicProperties, topicSubscriptionName, false).GetAwaiter().GetResult();

            forwardTo = topicSubscription.ForwardTo;
            forwardDeadLetteredMessagesTo = topicSubscription.ForwardDeadLetteredMessagesTo;
            createdAt = topicSubscription.CreatedAt;
            changedAt = topicSubscription.UpdatedAt;
            accessedAt = topicSubscription.AccessedAt;
            currentSizeInBytes = topicSubscription.SizeInBytes;
            maxSizeInMegaBytes = topicSubscription.MaxSizeInMegabytes;
            deadLetteringOnMessageExpiration = topicSubscription.DeadLetteringOnMessageExpiration;
            requiresSession = topicSubscription.RequiresSession;

            model.Messages.ForEach(m => m.RequiresSession = topicSubscription.RequiresSession);
            model.IsQueue = false;
            model.CategoryName = "Service Bus Topic Subscription";
            model.Name = topicSubscriptionName;
            // Two portal links are built: this one points at the subscription, and the next one,
            // with no subscription passed, points at its parent topic.
            model.LinkToAzurePortal = LinkToAzurePortal(applicationName, sbOption, null, topicDescription, topicSubscription);
            model.TopicLinkToAzurePortal = LinkToAzurePortal(applicationName, sbOption, null, topicDescription, null);
            model.TopicStatusIcon = topicDescription.StatusIcon;
            model.TopicStatus = topicDescription.Status;
            model.TopicName = entityName;
            model.Status = topicSubscription.Status;
            model.StatusIcon = topicSubscription.StatusIcon;
            // For subscriptions, the time-to-live shown is read from the topic description, with
            // the same never-expire rule used for queues.
            model.DefaultMessageTimeToLive = topicDescription.DefaultMessageTimeToLive.Days >= TimeSpan.MaxValue.Days ? "Never expire" : TimeSpans.ToReadableString(topicDescription.DefaultMessageTimeToLive);
        }


        //Validate ForwardTo
        var validateForwardTo = CheckForwardToStatus(sbOption, resourceGroupName, namespaceName, forwardTo, ServiceBusResourceType.Topic, false, client);

        //Validate ForwardDeadLetterTo
        var validateForwardDL = CheckForwardToStatus(sbOption, resourceGroupName, namespaceName, forwardDeadLetteredMessagesTo, ServiceBusResourceType.Topic, true, client);

        // Each timestamp is stored twice: once through the "u" sortable pattern, and once as the
        // DateTime part's default ToString in the current culture.
        model.CreatedTimeFormatted = createdAt.ToString("u");
        model.CreatedTimeFormattedUTC = createdAt.DateTime.ToString();
        model.ChangedTimeFormatted = changedAt.ToString("u");
        model.ChangedTimeFormattedUTC = changedAt.DateTime.ToString();
        model.AccessedTimeFormatted = accessedAt.ToString("u");
        model.AccessedTimeFormattedUTC = accessedAt.DateTime.ToString();
        // The size in bytes becomes a readable size string, while the maximum stays a raw megabyte
        // number.
        model.CurrentSize = Doubles.ConvertByteSizeToString(currentSizeInBytes, 1);
        model.MaxSizeInMegaBytes = maxSizeInMegaBytes;
        // This is the Azure subscription found by the lookup, not the topic subscription named by
        // topicSubscriptionName.
        model.SubscriptionName = subscriptionName;

        // Runs after messages, counts and pagination are in the model, since it sets the view
        // message and timed-out flag from the model for this queue type and page size.
        SetViewDataMessageAndTimedOutFlag(model, queueType, numberOfItems);

        model.ForwardTo = forwardTo?.Replace(@"https://" + namespaceName + ".servicebus.windows.net/", "").Replace(@"sb://" + namespaceName + ".servicebus.windows.net/", "");
        model.ForwardToTitle = forwardTo ?? "Disabled";
        // CheckForwardToStatus returns a pair: Item1 is the status text and Item2 the icon.
        model.ForwardToStatusIcon = validateForwardTo.Item2;
        model.ForwardToStatus = validateForwardTo.Item1;

        model.ForwardDeadLetteredMessagesTo = forwardDeadLetteredMessagesTo?.Replace(@"https://" + namespaceName + ".servicebus.windows.net/", "").Replace(@"sb://" + namespaceName + ".servicebus.windows.net/", "");
        // Unlike ForwardToTitle, this title is the raw value and stays null when dead-letter
        // forwarding is not set.
        model.ForwardDeadLetteredMessagesToTitle = forwardDeadLetteredMessagesTo;
        model.FwdDLQIcon = validateForwardDL.Item2;
        model.FwdDLQStatus = validateForwardDL.Item1;

        model.RequiresSession = requiresSession;
        model.DeadLetteringOnMessageExpiration = deadLetteringOnMessageExpiration;

        return model;
    }

    /// <summary>
    /// Creates the list messages view model.
    /// </summary>
    /// <param name="sbOption">The SB option.</param>
    /// <param name="entityName">Name of the queue.</param>
    /// <param name="topicSubscriptionName">Name of the topic.</param>
    /// <param name="pageNumber">The page number.</param>
    /// <param name="numberOfItemsPerPage">The number of items per page.</param>
    /// <param name="namespaceName">Name of the namespace.</param>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="startPeekingFrom">The start peeking message from sequence number.</param>
    /// <param name="locationName">Name of the location.</param>
    /// <param name="queueType">Name of the queue.</param>
    /// <returns></returns>
    public ListMessagesViewModel GetListMessagesViewModel(ServiceBusOption sbOption, string entityName, string topicSubscriptionName, int pageNumber, int numberOfItemsPerPage, string namespaceName, string resourceGroupName, long startPeekingFrom, string locationName, ServiceBusResourceMessageType queueType)
    {
        // The tab label is the enum name. Only the DeadLetter view offers resubmit, and the
        // Scheduled view labels its time column "Release time".
        string fileDetailsTab = queueType.ToString();
        bool fileDetailsActionResubmit = (queueType == ServiceBusResourceMessageType.DeadLetter);
        string fileDetailsTimeStampHeader = queueType == ServiceBusResourceMessageType.Scheduled ? "Release time" : "Enqueued Time";

        // The default warning and error thresholds come from the option itself when it is a
        // QuotaTimeLimit. A matching per-entity entry below replaces them.
        var timeLimit = sbOption as QuotaTimeLimit;

        DateTime? ignoreDateTimeUtc = null;

        // Get Queues Override if they exist
        if (string.IsNullOrWhiteSpace(topicSubscriptionName))
        {
            // The first SpecificQueue whose name matches supplies both the time limits and the
            // ignore date.
            SpecificQueue specificQueue = sbOption.SpecificQueues.FirstOrDefault(q => Strings.Compare(q.Name, entityName));
            if (specificQueue != null)
            {
                timeLimit = specificQueue;
                ignoreDateTimeUtc = specificQueue.IgnoreDateTimeUtc;
            }
        }
        else
        {
            // A matching topic entry supplies the time limits. The ignore date comes only from a
            // matching subscription entry under it, and only when that entry has a value.
            SpecificTopic specificTopic = sbOption.SpecificTopics.FirstOrDefault(t => Strings.Compare(t.Name, entityName));
            if (specificTopic != null)
            {
                timeLimit = specificTopic;

                SpecificTopicSubscription topicSubscription = specificTopic.SpecificTopicSubscriptions?.FirstOrDefault(s => Strings.Compare(s.Name, topicSubscriptionName));
                if (topicSubscription != null)
                {
                    if (topicSubscription.IgnoreDateTimeUtc.HasValue)
                    {
                        ignoreDateTimeUtc = topicSubscription.IgnoreDateTimeUtc;
                    }
                }

            }
        }

        ListMessagesViewModel model = CreateListMessagesViewModel(sbOption, resourceGroupName, locationName, numberOfItemsPerPage, namespaceName, timeLimit, fileDetailsTab, fileDetailsActionResubmit, fileDetailsTimeStampHeader);
        model.IgnoreDateTimeUtc = ignoreDateTimeUtc;
        // The local display text is empty when no ignore date applies, so the view can test one
        // string.
        model.IgnoreDateTimeLocal = ignoreDateTimeUtc.HasValue ? ConvertUtcToLocalForDisplay(ignoreDateTimeUtc.Value) : string.Empty;
        model.ServerName = sbOption.Name;


        // Peeks one page of at most numberOfItemsPerPage messages of the selected kind, starting
        // at startPeekingFrom.
        List<ServiceBusMessage> messages = GetPaginatedMessagesOnAction(
                    sbOption,
                    namespaceName,
                    queueType,
                    entityName,
                    topicSubscriptionName,
                    startPeekingFrom,
                    numberOfItemsPerPage).GetAwaiter().GetResult();

        // Check if we got any messages, otherwise reset the page count and start peeking from the beginning. 
        // This is needed if we go from big number of pages to a low number of pages, eg. from DeadLetter Queue to Scheduled Queue.
        if (messages.Count == 0)
        {
            // Example: a user on page 5 switches from DeadLetter to Scheduled, where only 10
            // messages exist. The peek from the old offset finds nothing, so it is retried from 0.
            // The page becomes 1 even when the retry is also empty.
            if (pageNumber > 1)
            {
                startPeekingFrom = 0;
                messages = GetPaginatedMessagesOnAction(
                            sbOption,
                            namespaceName,
                            queueType,
                            entityName,
                            topicSubscriptionName,
                            startPeekingFrom,
                            numberOfItemsPerPage).GetAwaiter().GetResult();
            }

            // Override the page number to 1 if we got no messages.
            model.Pagination.Page = 1;
        }
        else
        {
            model.Pagination.Page = pageNumber;
        }

        // The current UTC time is passed with the time limits so each row's age can be measured
        // against the warning and error thresholds.
        CreateListQueueMessageRowViewWithFiledDetailsHelp(timeLimit, model, messages, DateTime.UtcNow);

        // Collect DLQ, Active and ScheduledMessages Messages counts
        MessagesCountOn messagesCountOn = GetMessageCountInfoFromEntity(sbOption, namespaceName, entityName, topicSubscriptionName);

        //Fill in the Messagecount on DLQ, Inbox and Scheduled Messages tabs
        model.DLCount = messagesCountOn.CountDeadLetter;
        // The tab badges and the All* totals below are filled from the same counts.
        model.ActiveCount = messagesCountOn.CountActive;
        model.ScheduledCount = messagesCountOn.CountScheduled;

        model.AllActiveMessagesCount = messagesCountOn.CountActive;
        model.AllScheduledMessagesCount = messagesCountOn.CountScheduled;
        model.AllDLCountMessagesCount = messagesCountOn.CountDeadLetter;

        model.Pagination.NumberOfItems = numberOfItemsPerPage;
        // The total is taken from the count of the selected message kind, not from the peeked
        // page, so the page links match the whole tab.
        model.Pagination.TotalNumberOfItemsAvailable = TotalNumberOfItemsOnServiceBusResource(queueType, model);

        // Pages are generated last, after Page, NumberOfItems and the total have all been set.
        model.Pagination.GeneratePages();

        return model;
    }

    /// <summary>
    /// Message Count from Entity, that can be a Queue or a Topic, for example.
    /// </summary>
    /// <param name="sbOption"></param>
    /// <param name="namespaceName"></param>
    /// <param name="entityName"></param>
    /// <param name="topicSubscriptionName"></param>
    /// <returns></returns>
    /// <exception cref="NullReferenceException"></exception>
    /// <exception cref="Exception"></exception>
    private MessagesCountOn GetMessageCountInfoFromEntity(ServiceBusOption sbOption, string namespaceName, string entityName, string topicSubscriptionName)
    {

        // The admin client is used only by the topic branch; the queue branch reads through the
        // helper methods, which take the option and namespace.
        ServiceBusAdministrationClient client = CreateServiceBusAdminClient(sbOption, namespaceName);

        // Queue
        if (string.IsNullOrWhiteSpace(topicSubscriptionName))
        {
            Azure.Response<QueueProperties> queue = GetQueueAsync(sbOption, namespaceName, entityName).GetAwaiter().GetResult();
            Azure.Response<QueueRuntimeProperties> queueStats = GetQueuePropertiesAsync(sbOption, namespaceName, entityName).GetAwaiter().GetResult();

            // A missing or disabled queue throws instead of returning zero counts, so the caller's
            // page build fails rather than showing empty tabs.
            if (queue == null)
            {
                throw new NullReferenceException("Queue '" + entityName + "' is NULL");
            }
            if (queue.Value.Status == EntityStatus.Disabled)
            {
                throw new Exception("Queue is Disabled");
            }

            // All three counts come from the queue's runtime properties.
            return new MessagesCountOn() { CountActive = queueStats.Value.ActiveMessageCount, CountDeadLetter = queueStats.Value.DeadLetterMessageCount, CountScheduled = queueStats.Value.ScheduledMessageCount };
        }
        else
        {
            // Subscription
            TopicProperties topicProperties = GetTopicAsync(client, entityName).GetAwaiter().GetResult();
            TopicRuntimeProperties topicRuntimeProperties = GetTopicPropertiesAsync(client, entityName).GetAwaiter().GetResult();

            TopicDescription topicDescription = GetTopicDescription(topicProperties, topicRuntimeProperties);

            // A null subscription description becomes an exception, so the status check below
            // never dereferences null.
            SubscriptionDescription subscription = GetTopicSubscriptionAsync(sbOption, namespaceName, topicProperties, topicSubscriptionName, false).GetAwaiter().GetResult() ?? throw new Exception("Subscription Description is Null");
            if (subscription.EntityStatus == Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.EntityStatus.Disabled)
            {
                throw new Exception("The topic or subscription is currently disabled.");
            }

            // Active and dead-letter counts come from the subscription, while the scheduled count
            // is read from the topic description.
            return new MessagesCountOn() { CountActive = subscription.ActiveMessageCount, CountDeadLetter = subscription.DeadLetterMessageCount, CountScheduled = topicDescription.ScheduledMessageCount };
        }
    }

    /// <summary>
    /// Builds the base model from the option's tenant and subscription ids, the location, the
    /// time-limit thresholds and the tab settings; an empty tab name becomes "Active".
    /// </summary>
    private ListMessagesViewModel CreateListMessagesViewModel(ServiceBusOption sbOption, string resourceGroupName, string location, int numberOfItems, string namespaceName, QuotaTimeLimit timeLimit, string fileDetailsTab, bool fileDetailsActionResubmit, string fileDetailsTimeStampHeader)
    {
        var model = new ListMessagesViewModel
        {
            TenantId = sbOption.TenantId,
            SubscriptionId = sbOption.SubscriptionId,
            ResourceGroupName = resourceGroupName,
            Location = location,
            Namespace = namespaceName,
            Sort = Order.ASC,
            WarningLimit = timeLimit.WarningLimit,
            ErrorLimit = timeLimit.ErrorLimit,
            WarningTimeSpan = TimeSpans.ToReadableString(timeLimit.WarningTimeSpan),
            ErrorTimeSpan = TimeSpans.ToReadableString(timeLimit.ErrorTimeSpan),
            Tab = string.IsNullOrEmpty(fileDetailsTab) ? "Active" : fileDetailsTab,
            ActionResubmit = fileDetailsActionResubmit,
            TimeStampHeader = fileDetailsTimeStampHeader,
        };

        // Marks the page-size button to highlight. Any other size, such as 30, highlights 25,
        // though the requested size is still used for peeking and paging.
        switch (numberOfItems)
        {
            case 25:
                model.Active25 = "active";
                break;
            case 50:
                model.Active50 = "active";
                break;
            case 100:
                model.Active100 = "active";
                break;
            case 200:
                model.Active200 = "active";
                break;
            case 500:
                model.Active500 = "active";
                break;
            default:
                model.Active25 = "active";
                break;
        }
        return model;
    }

    /// <summary>
    /// Creates a receiver for the entity and message kind, peeks one batch, and disposes the
    /// receiver in finally, even when the read throws.
    /// </summary>
    private async Task<List<ServiceBusMessage>> GetPaginatedMessagesOnAction(ServiceBusOption sbOption, string namespaceName, ServiceBusResourceMessageType queueType, string entityName, string topicSubscriptionName, long startPeekingFrom, int numberOfItemsPerPage)
    {
        ServiceBusReceiver consumer = null;
        List<ServiceBusReceivedMessage> messageBatch = null;

        try
        {
            consumer = CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, queueType, entityName, topicSubscriptionName, numberOfItemsPerPage);
            // The post-increment passes startPeekingFrom to the read unchanged. The flag is true
            // only for Scheduled, and the second argument is null.
            messageBatch = ReadServiceBusReceivedMessages(consumer, null, queueType == ServiceBusResourceMessageType.Scheduled, numberOfItemsPerPage, startPeekingFrom++);
        }
        finally
        {
            if (consumer != null)
            {
                await consumer.DisposeAsync();
            }
        }

        // An empty batch gives an empty list, so callers can test Count. The dead-letter flag
        // tells PopulatePaginatedMessages which kind of rows it builds.
        var messages = messageBatch.Any() ? PopulatePaginatedMessages(messageBatch, queueType == ServiceBusResourceMessageType.DeadLetter) : new List<ServiceBusMessage>();
        return messages;
    }
}
