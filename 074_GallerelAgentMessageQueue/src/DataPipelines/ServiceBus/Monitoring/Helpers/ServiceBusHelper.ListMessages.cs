/*
 * Builds the data for a page that lists messages in an Azure Service Bus queue or topic
 * subscription. The public entry point looks up the configured Service Bus option, then calls
 * GetListMessagesViewModel. That call applies the configured time limits, peeks one page of
 * messages, adds the message counts and sets up pagination. The entry point then adds entity
 * details read from the admin API: forwarding targets, timestamps, size, status and default
 * time-to-live. A blank topicSubscriptionName selects the queue path and any other value selects
 * the topic-subscription path. Async helpers are blocked on with GetAwaiter().GetResult(), so
 * every call here runs synchronously.
 */
using Azure.Messaging.ServiceBus;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.ViewModels;
using Gallerel.Agent.MessageQueue.Models.ViewModels;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Azure.Models.Subscriptions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceBusMessage = Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.ServiceBusMessage;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

public partial class ServiceBusHelper : IServiceBusHelper
{
    /// <summary>
    /// Returns object rather than the view model type, so a failed lookup can return an anonymous {
    /// Success = false, Error } result. The caller must handle both shapes. On success the
    /// ListMessagesViewModel is returned after the message page and the entity details are merged
    /// into it.
    /// </summary>
    public object GetServiceBusTopicSubscriptionListMessagesViewModel(string entityName,
                                          string topicSubscriptionName,
                                          string applicationName,
                                          string tab,
                                          int page,
                                          int numberOfItems,
                                          long startPeekFrom,
                                          List<ServiceBusOption> serviceBusOptions)
    {
        // Works out the option, namespace, resource group, subscription name and Azure
        // subscription from applicationName. If Error is set, none of the other values are used.
        var locateResult = this.LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);

        if (locateResult.Error != null)
        {
            return new
            {
                Success = false,
                Error = locateResult.Error
            };
        }

        var sbOption = locateResult.ServiceBusOption;
        var namespaceName = locateResult.NamespaceName;
        var resourceGroup = locateResult.ResourceGroup;
        var subName = locateResult.SubscriptionName;
        var azureSubscription = locateResult.AzureSubscription;

        var adminClient = CreateServiceBusAdminClient(sbOption, namespaceName);

        // Only the resource group's Location is read from this result, to build the location
        // display name passed below.
        var resourceGroupResult = this.SubscriptionsManager.GetResourceGroup(sbOption.SubscriptionId, resourceGroup);

        // The tab name becomes a ServiceBusResourceMessageType. That type decides which sub-queue
        // is peeked, the column header and the total item count used for pagination.
        var queueTypeName = this.GetQueueTypeFromTabName(tab);

        // These are declared without values and assigned in both branches of the if below. The
        // compiler's definite-assignment check therefore holds for the shared code after it.
        string queueForwardTo, queueForwardDeadLetteredMessagesTo;
        DateTimeOffset queueCreatedAt, queueUpdatedAt, queueAccessedAt;
        long queueSizeInBytes, queueMaxSizeInMegabytes;
        bool queueDeadLetteringOnMessageExpiration, queueRequiresSession;

        // The message page is built first so that each message's RequiresSession flag can be set
        // below from the entity's properties.
        ViewModels.ListMessagesViewModel messagesViewModel =
            this.GetListMessagesViewModel(sbOption,
                entityName,
                topicSubscriptionName,
                page,
                numberOfItems,
                namespaceName,
                resourceGroup,
                startPeekFrom,
                this.GetLocationDisplayName(sbOption, resourceGroupResult.Location),
                queueTypeName);

        // The queue path. A queue is fetched through the option and namespace, while the topic
        // path below uses adminClient.
        if (string.IsNullOrWhiteSpace(topicSubscriptionName))
        {
            var queueResult = this.GetQueueAsync(sbOption, namespaceName, entityName).GetAwaiter().GetResult();

            var queueRuntimeResult = this.GetQueuePropertiesAsync(sbOption, namespaceName, entityName).GetAwaiter().GetResult();

            queueForwardTo = queueResult.Value.ForwardTo;
            queueForwardDeadLetteredMessagesTo = queueResult.Value.ForwardDeadLetteredMessagesTo;
            queueCreatedAt = queueRuntimeResult.Value.CreatedAt;
            queueUpdatedAt = queueRuntimeResult.Value.UpdatedAt;
            queueAccessedAt = queueRuntimeResult.Value.AccessedAt;
            queueSizeInBytes = queueRuntimeResult.Value.SizeInBytes;
            queueMaxSizeInMegabytes = queueResult.Value.MaxSizeInMegabytes;
            queueDeadLetteringOnMessageExpiration = queueResult.Value.DeadLetteringOnMessageExpiration;
            queueRequiresSession = queueResult.Value.RequiresSession;

            // The session requirement is an entity setting, so it is copied onto every peeked
            // message.
            messagesViewModel.Messages.ForEach(m => m.RequiresSession = queueResult.Value.RequiresSession);
            messagesViewModel.IsQueue = true;
            messagesViewModel.CategoryName = "Service Bus Queue";
            messagesViewModel.Name = entityName;
            messagesViewModel.LinkToAzurePortal = this.LinkToAzurePortal(applicationName, sbOption, entityName, null, null);

            // EntityDescription turns the raw queue status into the Status text and StatusIcon
            // shown on the page.
            var eDesc = new EntityDescription(queueResult.Value.Status)
            {
                Name = queueResult.Value.Name
            };

            messagesViewModel.Status = eDesc.Status;
            messagesViewModel.StatusIcon = eDesc.StatusIcon;

            // TimeSpan.MaxValue.Days is the largest whole-day count a TimeSpan can hold, so a TTL
            // at that size is shown as "Never expire". Any shorter TTL, such as 14 days, goes
            // through ToReadableString.
            messagesViewModel.DefaultMessageTimeToLive = queueResult.Value.DefaultMessageTimeToLive.Days >= TimeSpan.MaxValue.Days ? "Never expire" : queueResult.Value.DefaultMessageTimeToLive.ToReadableString();


        }
        else
        {
            // The topic-subscription path. The topic and its runtime properties are read first,
            // because the subscription lookup takes the topic result as input.
            var topicResult = this.GetTopicAsync(adminClient, entityName).GetAwaiter().GetResult();

            var topicRuntimePropertiesResult = this.GetTopicPropertiesAsync(adminClient, entityName).GetAwaiter().GetResult();

            // This merges the topic's settings and runtime data. It supplies the topic status, the
            // default TTL and the topic portal link used below.
            var topicDescription = this.GetTopicDescription(topicResult, topicRuntimePropertiesResult);

            var topicSubscriptionResult = this.GetTopicSubscriptionAsync(sbOption, namespaceName, topicResult, topicSubscriptionName, false).GetAwaiter().GetResult();

            queueForwardTo = topicSubscriptionResult.ForwardTo;
            queueForwardDeadLetteredMessagesTo = topicSubscriptionResult.ForwardDeadLetteredMessagesTo;
            queueCreatedAt = topicSubscriptionResult.CreatedAt;
            queueUpdatedAt = topicSubscriptionResult.UpdatedAt;
            queueAccessedAt = topicSubscriptionResult.AccessedAt;
            queueSizeInBytes = topicSubscriptionResult.SizeInBytes;
            queueMaxSizeInMegabytes = topicSubscriptionResult.MaxSizeInMegabytes;
            queueDeadLetteringOnMessageExpiration = topicSubscriptionResult.DeadLetteringOnMessageExpiration;
            queueRequiresSession = topicSubscriptionResult.RequiresSession;

            messagesViewModel.Messages.ForEach(m => m.RequiresSession = topicSubscriptionResult.RequiresSession);
            messagesViewModel.IsQueue = false;
            messagesViewModel.CategoryName = "Service Bus Topic Subscription";
            messagesViewModel.Name = topicSubscriptionName;
            // Two portal links are built: one for the subscription itself and one for its parent
            // topic, with no subscription passed.
            messagesViewModel.LinkToAzurePortal = this.LinkToAzurePortal(applicationName, sbOption, null, topicDescription, topicSubscriptionResult);
            messagesViewModel.TopicLinkToAzurePortal = this.LinkToAzurePortal(applicationName, sbOption, null, topicDescription, null);

            messagesViewModel.TopicStatusIcon = topicDescription.StatusIcon;
            messagesViewModel.TopicStatus = topicDescription.Status;
            messagesViewModel.TopicName = entityName;

            messagesViewModel.Status = topicSubscriptionResult.Status;
            messagesViewModel.StatusIcon = topicSubscriptionResult.StatusIcon;

            // Unlike the queue path, the TTL shown here comes from the parent topic, not from the
            // subscription.
            messagesViewModel.DefaultMessageTimeToLive = topicDescription.DefaultMessageTimeToLive.Days >= TimeSpan.MaxValue.Days ? "Never expire" : topicDescription.DefaultMessageTimeToLive.ToReadableString();
        }

        // Checks the status of each forwarding target; the boolean marks the dead-letter forward
        // check. Each result is a tuple whose Item1 is the status text and Item2 the icon, as they
        // are assigned further down.
        var forwardToResult = this.CheckForwardToStatus(sbOption, resourceGroup, namespaceName, queueForwardTo, Models.ServiceBusResourceType.Topic, false, adminClient);
        var forwardDLQResult = this.CheckForwardToStatus(sbOption, resourceGroup, namespaceName, queueForwardDeadLetteredMessagesTo, Models.ServiceBusResourceType.Topic, true, adminClient);

        var myAzureSub = azureSubscription;

        // The "u" format prints the instant as UTC in universal sortable form with a trailing Z.
        // The ...UTC properties instead print the offset's clock time with the current culture's
        // default format.
        messagesViewModel.CreatedTimeFormatted = queueCreatedAt.ToString("u");
        messagesViewModel.CreatedTimeFormattedUTC = queueCreatedAt.DateTime.ToString();
        messagesViewModel.ChangedTimeFormatted = queueUpdatedAt.ToString("u");
        messagesViewModel.ChangedTimeFormattedUTC = queueUpdatedAt.DateTime.ToString();
        messagesViewModel.AccessedTimeFormatted = queueAccessedAt.ToString("u");
        messagesViewModel.AccessedTimeFormattedUTC = queueAccessedAt.DateTime.ToString();
        // The size in bytes is shown only for queues, with one decimal place. Topic subscriptions
        // always show "N/A" even though their size was read above.
        messagesViewModel.CurrentSize = messagesViewModel.IsQueue ? Doubles.ConvertByteSizeToString((double)queueSizeInBytes, 1) : "N/A";
        messagesViewModel.MaxSizeInMegaBytes = queueMaxSizeInMegabytes;
        messagesViewModel.SubscriptionName = subName;

        this.SetViewDataMessageAndTimedOutFlag(messagesViewModel, queueTypeName, numberOfItems);

        messagesViewModel.ForwardTo = queueForwardTo?.Replace("https://" + namespaceName + ".servicebus.windows.net/", "").Replace("sb://" + namespaceName + ".servicebus.windows.net/", "");
        // The title falls back to "Disabled" when nothing is forwarded. The dead-letter forward
        // title below has no such fallback and stays null.
        messagesViewModel.ForwardToTitle = queueForwardTo ?? "Disabled";
        messagesViewModel.ForwardToStatusIcon = forwardToResult.Item2;
        messagesViewModel.ForwardToStatus = forwardToResult.Item1;

        messagesViewModel.ForwardDeadLetteredMessagesTo = queueForwardDeadLetteredMessagesTo?.Replace("https://" + namespaceName + ".servicebus.windows.net/", "").Replace("sb://" + namespaceName + ".servicebus.windows.net/", "");
        messagesViewModel.ForwardDeadLetteredMessagesToTitle = queueForwardDeadLetteredMessagesTo;
        messagesViewModel.FwdDLQIcon = forwardDLQResult.Item2;
        messagesViewModel.FwdDLQStatus = forwardDLQResult.Item1;
        messagesViewModel.RequiresSession = queueRequiresSession;
        messagesViewModel.DeadLetteringOnMessageExpiration = queueDeadLetteringOnMessageExpiration;

        return messagesViewModel;
    }

    /// <summary>
    /// Gets the list messages view model.
    /// </summary>
    /// <param name="sbOption">The service bus azure option.</param>
    /// <param name="entityName">Name of the entity.</param>
    /// <param name="topicSubscriptionName">Name of the topic subscription.</param>
    /// <param name="pageNumber">The page number.</param>
    /// <param name="numberOfItemsPerPage">The number of items per page.</param>
    /// <param name="namespaceName">Name of the namespace.</param>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="startPeekingFrom">The start peeking from.</param>
    /// <param name="locationName">Name of the location.</param>
    /// <param name="queueType">Type of the queue.</param>
    /// <returns>ListMessagesViewModel.</returns>
    public ViewModels.ListMessagesViewModel GetListMessagesViewModel(ServiceBusOption sbOption,
                                                     string entityName,
                                                     string topicSubscriptionName,
                                                     int pageNumber,
                                                     int numberOfItemsPerPage,
                                                     string namespaceName,
                                                     string resourceGroupName,
                                                     long startPeekingFrom,
                                                     string locationName,
                                                     ServiceBusResourceMessageType queueType)
    {
        // The enum name becomes the Tab value of the view model.
        var queueTypeName = queueType.ToString();
        var isDlQueue = queueType == ServiceBusResourceMessageType.DeadLetter;
        // Header for the timestamp column. Scheduled messages are labelled by their release time
        // and all other types by their enqueued time.
        var subName = queueType == ServiceBusResourceMessageType.Scheduled ? "Release time" : "Enqueued Time";
        // The option itself is the starting limit. It is replaced below when a matching queue,
        // topic or subscription setting, or the subscription default, applies.
        QuotaTimeLimit timeLimit = sbOption;
        ViewModels.ListMessagesViewModel listMessagesViewModel;

        DateTimeOffset? ignoreDateTime = null;
        if (string.IsNullOrWhiteSpace(topicSubscriptionName))
        {
            // Matches by exact, case-sensitive name. An unlisted queue gives null, and that null
            // is still passed to EvaluateTimeLimits together with sbOption.
            var queue = sbOption.SpecificQueues.FirstOrDefault(q => q.QueueName == entityName);

            // The selector returns its first argument, so the limit EvaluateTimeLimits settles on
            // is used as it is.
            timeLimit = this.EvaluateTimeLimits(queue, sbOption, (limit, _) => limit);
            ignoreDateTime = queue?.IgnoreDateTimeUtc;
        }
        else
        {
            // A listed topic supplies its own limit first. A matching subscription then overrides
            // it, evaluated against TopicSubscriptionDefault. A listed topic with no matching
            // subscription keeps the topic's limit.
            var topic = sbOption.SpecificTopics.FirstOrDefault(t => t.TopicName == entityName);
            if (topic != null)
            {
                timeLimit = topic;

                var subscription = topic.SpecificTopicSubscriptions?.FirstOrDefault(s => s.SubscriptionName == topicSubscriptionName);

                if (subscription is not null)
                {
                    timeLimit = this.EvaluateTimeLimits(subscription, sbOption.TopicSubscriptionDefault, (limit, _) => limit);

                    // The ignore date is taken only from a matching subscription. A topic-level
                    // setting is never read here.
                    if (subscription.IgnoreDateTimeUtc.HasValue)
                    {
                        ignoreDateTime = subscription.IgnoreDateTimeUtc;
                    }
                }
            }
            else
            {
                // A topic that is not listed uses the subscription default directly.
                timeLimit = sbOption.TopicSubscriptionDefault;
            }
        }

        // Second pass over the same lookup. A subscription entry that sets only its ignore date is
        // treated as having no limits of its own. The limit is reset to TopicSubscriptionDefault,
        // while the ignore date chosen above is kept.
        if (!string.IsNullOrWhiteSpace(topicSubscriptionName))
        {
            var topic = sbOption.SpecificTopics.FirstOrDefault(t => t.TopicName == entityName);

            // Validate if TopicSubscription has ONLY IgnoreDateTime Set, then its not defined on the specific so fallback to default.
            if (topic != null)
            {
                var subscription = topic.SpecificTopicSubscriptions?.FirstOrDefault(s => s.SubscriptionName == topicSubscriptionName);

                if (subscription is not null)
                {
                    // A null flag counts as false, so the limit chosen in the first pass stays.
                    if (subscription.OnlyIgnoreDateTimeUtcSet.GetValueOrDefault())
                    {
                        timeLimit = sbOption.TopicSubscriptionDefault;
                    }
                }
            }
        }

        // isDlQueue fills ActionResubmit, so resubmitting is offered only on the dead-letter tab.
        // subName becomes the timestamp column header.
        listMessagesViewModel = this.CreateListMessagesViewModel(sbOption, resourceGroupName, locationName, numberOfItemsPerPage, namespaceName, timeLimit, queueTypeName, isDlQueue, subName);
        listMessagesViewModel.IgnoreDateTimeUtc = ignoreDateTime;
        // The UTC value is kept for logic and a local-time copy is made for display; a null ignore
        // date is passed through to the conversion as well.
        listMessagesViewModel.IgnoreDateTimeLocal = this._ignoreDateTimeService.ConvertUtcToLocalForDisplay(ignoreDateTime);
        listMessagesViewModel.ServerName = sbOption.Name;

        List<ServiceBusMessage> messages;
        // Peeks one page, starting at the sequence position given by the caller.
        messages = this.GetPaginatedMessagesOnAction(sbOption, namespaceName, queueType, entityName, topicSubscriptionName, startPeekingFrom, numberOfItemsPerPage).GetAwaiter().GetResult();

        // An empty page past page 1 means the earlier messages are gone, for example after they
        // were forwarded. In that case the read restarts from position 0. For example, page 3
        // comes back empty, the read starts again from 0 and the result is shown as page 1. An
        // empty first page also stays page 1.
        if (messages.Count() == 0)
        {
            if (pageNumber > 1)
            {
                //Last Page yet Forwarded messages, try to refetch last message and compose pagination.
                startPeekingFrom = 0;
                messages = this.GetPaginatedMessagesOnAction(sbOption, namespaceName, queueType, entityName, topicSubscriptionName, startPeekingFrom, numberOfItemsPerPage).GetAwaiter().GetResult();
            }

            listMessagesViewModel.Pagination.Page = 1;
        }
        else
        {
            listMessagesViewModel.Pagination.Page = pageNumber;
        }

        // Each row is judged against the chosen time and delivery limits using the current UTC
        // time, which is taken once for the whole page.
        this.CreateListQueueMessageRowViewWithFiledDetailsHelp(timeLimit, listMessagesViewModel, messages, DateTimeOffset.UtcNow);

        // This throws if the queue is missing or disabled, or if the subscription is missing or
        // disabled.
        var messageCountInfo = this.GetMessageCountInfoFromEntity(sbOption, namespaceName, entityName, topicSubscriptionName);

        listMessagesViewModel.DLCount = messageCountInfo.CountDeadLetter;
        listMessagesViewModel.ActiveCount = messageCountInfo.CountActive;
        listMessagesViewModel.ScheduledCount = messageCountInfo.CountScheduled;
        // The same counts fill both the per-tab fields and the All...Count fields.
        listMessagesViewModel.AllActiveMessagesCount = messageCountInfo.CountActive;
        listMessagesViewModel.AllScheduledMessagesCount = messageCountInfo.CountScheduled;
        listMessagesViewModel.AllDLCountMessagesCount = messageCountInfo.CountDeadLetter;
        listMessagesViewModel.Pagination.NumberOfItems = numberOfItemsPerPage;
        // The total that pagination uses depends on the selected message type, so each tab pages
        // over its own count.
        listMessagesViewModel.Pagination.TotalNumberOfItemsAvailable = this.TotalNumberOfItemsOnServiceBusResource(queueType, listMessagesViewModel);
        // This is called only after Page, NumberOfItems and the total are set. Its return value is
        // discarded.
        _ = listMessagesViewModel.Pagination.GeneratePages();

        return listMessagesViewModel;
    }

    /// <summary>
    /// Reads the active, dead-letter and scheduled counts for a queue or for a topic subscription.
    /// It throws instead of returning zeros when the entity is missing or disabled.
    /// </summary>
    private MessagesCountOn GetMessageCountInfoFromEntity(ServiceBusOption sbOption, string namespaceName, string entityName, string topicSubscriptionName)
    {
        var adminClient = CreateServiceBusAdminClient(sbOption, namespaceName);

        if (string.IsNullOrWhiteSpace(topicSubscriptionName))
        {
            var queueResult = this.GetQueueAsync(sbOption, namespaceName, entityName).GetAwaiter().GetResult();

            var queueRuntimeResult = this.GetQueuePropertiesAsync(sbOption, namespaceName, entityName).GetAwaiter().GetResult();

            // This check runs after both queue calls have already been made.
            if (queueResult is null)
            {
                throw new NullReferenceException($"Queue '{entityName}' is NULL");
            }

            if (queueResult.Value.Status == Azure.Messaging.ServiceBus.Administration.EntityStatus.Disabled)
            {
                throw new Exception("Queue is Disabled");
            }


            return new MessagesCountOn()
            {
                CountActive = queueRuntimeResult.Value.ActiveMessageCount,
                CountDeadLetter = queueRuntimeResult.Value.DeadLetterMessageCount,
                CountScheduled = queueRuntimeResult.Value.ScheduledMessageCount
            };

        }

        // For subscriptions, the active and dead-letter counts come from the subscription. The
        // scheduled count comes from the topic description.
        var topicResult = this.GetTopicAsync(adminClient, entityName).GetAwaiter().GetResult();

        var topicRuntimePropertiesResult = this.GetTopicPropertiesAsync(adminClient, entityName).GetAwaiter().GetResult();

        var topicDescription = this.GetTopicDescription(topicResult, topicRuntimePropertiesResult);


        // A null subscription result is turned into an exception here, so the status check below
        // never sees null.
        var topicSubscriptionResult = this.GetTopicSubscriptionAsync(sbOption, namespaceName, topicResult, topicSubscriptionName, false).GetAwaiter().GetResult() ?? throw new Exception("Subscription Description is Null");

        if (topicSubscriptionResult.EntityStatus == EntityStatus.Disabled)
        {
            throw new Exception("The topic or subscription is currently disabled.");
        }

        return new MessagesCountOn
        {
            CountActive = topicSubscriptionResult.ActiveMessageCount,
            CountDeadLetter = topicSubscriptionResult.DeadLetterMessageCount,
            CountScheduled = topicDescription.ScheduledMessageCount
        };
    }

    /// <summary>
    /// Creates the list messages view model.
    /// </summary>
    /// <param name="sbOption">The service bus azure option.</param>
    /// <param name="resourceGroupName">Name of the resource group.</param>
    /// <param name="location">The location.</param>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="namespaceName">Name of the namespace.</param>
    /// <param name="timeLimit">The time limit.</param>
    /// <param name="fileDetailsTab">The file details tab.</param>
    /// <param name="fileDetailsActionResubmit">if set to <c>true</c> [file details action resubmit].</param>
    /// <param name="fileDetailsTimeStampHeader">The file details time stamp header.</param>
    /// <returns>ListMessagesViewModel.</returns>
    private ViewModels.ListMessagesViewModel CreateListMessagesViewModel(ServiceBusOption sbOption,
                                                         string resourceGroupName,
                                                         string location,
                                                         int numberOfItems,
                                                         string namespaceName,
                                                         QuotaTimeLimit timeLimit,
                                                         string fileDetailsTab,
                                                         bool fileDetailsActionResubmit,
                                                         string fileDetailsTimeStampHeader)
    {
        // Delivery-count thresholds exist only when the limit is a QuotaTimeDeliveryLimit whose
        // evaluation type is Fixed. Every other limit leaves them null.
        var deliveryCountThresholds =
            timeLimit is QuotaTimeDeliveryLimit { DeliveryCountEvaluationType: EvaluationType.Fixed } ? new DeliveryCountThresholds()
            {
                WarningDeliveryCount = ((QuotaTimeDeliveryLimit)timeLimit).WarningDeliveryCount,
                ErrorDeliveryCount = ((QuotaTimeDeliveryLimit)timeLimit).ErrorDeliveryCount
            } : null;

        // Sorting starts ascending. An empty tab name falls back to "Active".
        var viewModel = new ViewModels.ListMessagesViewModel()
        {
            TenantId = sbOption.TenantId,
            SubscriptionId = sbOption.SubscriptionId,
            ResourceGroupName = resourceGroupName,
            Location = location,
            Namespace = namespaceName,
            Sort = Gallerel.Agent.MessageQueue.Models.Order.ASC,
            WarningLimit = timeLimit.WarningLimit,
            ErrorLimit = timeLimit.ErrorLimit,
            WarningTimeSpan = timeLimit.WarningTimeSpan.ToReadableString(),
            ErrorTimeSpan = timeLimit.ErrorTimeSpan.ToReadableString(),
            DeliveryCountThresholds = deliveryCountThresholds,
            Tab = string.IsNullOrEmpty(fileDetailsTab) ? "Active" : fileDetailsTab,
            ActionResubmit = fileDetailsActionResubmit,
            TimeStampHeader = fileDetailsTimeStampHeader
        };

        // Marks the matching page-size choice as active. A size that is not in the list, such as
        // 30, highlights the 25 choice, but the actual count used elsewhere stays 30.
        switch (numberOfItems)
        {
            case 25:
                viewModel.Active25 = "active";
                break;

            case 50:
                viewModel.Active50 = "active";
                break;

            case 100:
                viewModel.Active100 = "active";
                break;

            case 200:
                viewModel.Active200 = "active";
                break;

            case 500:
                viewModel.Active500 = "active";
                break;

            default:
                viewModel.Active25 = "active";
                break;
        }

        return viewModel;
    }

    /// <summary>
    /// Creates a receiver for the sub-queue that queueType selects, reads up to
    /// numberOfItemsPerPage messages starting at startPeekingFrom, then maps them to the app's
    /// message model.
    /// </summary>
    private async Task<List<ServiceBusMessage>> GetPaginatedMessagesOnAction(ServiceBusOption sbOption, string namespaceName, ServiceBusResourceMessageType queueType, string entityName, string topicSubscriptionName, long startPeekingFrom, int numberOfItemsPerPage)
    {
        ServiceBusReceiver receiver = null;
        List<ServiceBusReceivedMessage> messageBatch = null;

        try
        {
            receiver = this.CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, queueType, entityName, topicSubscriptionName, numberOfItemsPerPage);
            // The boolean tells the reader whether this is a scheduled-message read.
            messageBatch = this.ReadServiceBusReceivedMessages(receiver, null, queueType == ServiceBusResourceMessageType.Scheduled, numberOfItemsPerPage, startPeekingFrom++);
        }
        finally
        {
            // The receiver is disposed even if creating or reading throws. In that case the
            // exception still propagates after disposal and no mapping is done.
            if (receiver is not null)
            {
                await this.DisposeReceiverAsync(receiver);
            }
        }

        // Mapping happens after the receiver is disposed. An empty batch gives an empty list, and
        // the dead-letter flag is passed so dead-letter messages are mapped differently.
        var messages = messageBatch.Any() ? this.PopulatePaginatedMessages(messageBatch, queueType == ServiceBusResourceMessageType.DeadLetter) : [];

        return messages;
    }
}
