/*
 * Lists, deletes and posts Azure Service Bus messages for a monitoring view.
 * ReadServiceBusReceivedMessages peeks pages from a receiver within a 40-second budget.
 * PopulatePaginatedMessages wraps the results as ServiceBusMessage models, and
 * CreateListQueueMessageRowViewWithFiledDetailsHelp appends one row per model to a
 * ListMessagesViewModel. SetViewDataMessageAndTimedOutFlag and
 * TotalNumberOfItemsOnServiceBusResource read the counts stored on that same view model. The
 * delete and post actions find their connection through LocateServiceBusOptionAndManagers, read
 * their JSON payload and report the outcome as an ExecutedActionMessage. Async SDK calls are
 * waited on synchronously with GetAwaiter().GetResult().
 */
using System.Diagnostics;

using Azure.Messaging.ServiceBus;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.ViewModels;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Common.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Models;

using Newtonsoft.Json;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

/// <summary>
/// A partial class that provides functionality for ServiceBus Helpers.
/// </summary>
public partial class ServiceBusHelpers
{
    /// <summary>
    /// Peeks rather than receives, so messages are neither locked nor removed. With no
    /// sequenceNumbers it walks the entity from startSequenceNumber, collecting up to batchAmount
    /// messages in the wanted state. With sequenceNumbers it keeps only those numbers, walking the
    /// list in its given order.
    /// </summary>
    public List<ServiceBusReceivedMessage> ReadServiceBusReceivedMessages(ServiceBusReceiver messageReceiver, List<long> sequenceNumbers = null,
        bool scheduledOnly = false, int batchAmount = 1000, long startSequenceNumber = 0)
    {
        List<ServiceBusReceivedMessage> serviceBusReceivedMessages = new List<ServiceBusReceivedMessage>();
        bool keepPeeking = true;

        if (sequenceNumbers != null && sequenceNumbers.Count > 0)
        {
            // The first listed number overrides any startSequenceNumber passed in, so peeking
            // begins at that message.
            startSequenceNumber = sequenceNumbers.First();
        }

        // The budget is checked only after each iteration, so a slow peek can run past it and the
        // method then returns whatever was gathered so far.
        TimeSpan peekTimeout = TimeSpan.FromSeconds(40);
        Stopwatch peekTimer = Stopwatch.StartNew();

        do
        {
            // A transient ServiceBusException is swallowed and the same peek is retried while time
            // remains. Any other exception propagates to the caller.
            try
            {
                // Returns up to batchAmount messages with sequence numbers at or after
                // startSequenceNumber, in sequence order.
                var messages = messageReceiver.PeekMessagesAsync(batchAmount, startSequenceNumber).GetAwaiter().GetResult().ToList();

                // An empty page means nothing lies at or after the start position, so the loop
                // ends even if requested numbers were not found.
                if (messages.Count == 0)
                {
                    break;
                }

                int scheduledCount = 0;

                // Filter messages based on state and sequence numbers
                if (scheduledOnly)
                {
                    // In scheduled mode only Scheduled messages are kept, otherwise only Active
                    // ones, so messages in any other state are dropped in both modes.
                    var filteredMessages = messages.Where(x => x.State == ServiceBusMessageState.Scheduled).ToList();
                    scheduledCount = filteredMessages.Count();
                    serviceBusReceivedMessages.AddRange(filteredMessages);
                }
                else
                {
                    var filteredMessages = messages.Where(x => x.State == ServiceBusMessageState.Active).ToList();
                    scheduledCount = filteredMessages.Count();
                    serviceBusReceivedMessages.AddRange(filteredMessages);
                }

                if (sequenceNumbers != null && sequenceNumbers.Count > 0)
                {
                    // The filter runs over the whole accumulated list, so matches from earlier
                    // pages stay and non-requested messages of this page are discarded.
                    serviceBusReceivedMessages = serviceBusReceivedMessages.Where(x => sequenceNumbers.Contains(x.SequenceNumber)).ToList();
                    // We should start over
                    if (serviceBusReceivedMessages.Any())
                    {
                        // Advances to the requested number after the last one found. Example:
                        // requested [5, 9, 20], a page containing 5 and 9 gives index 1, so the
                        // next peek starts at 20. If the last found number is the final requested
                        // one, peeking stops.
                        int currentTreatedSequenceNumberIndex = sequenceNumbers.IndexOf(serviceBusReceivedMessages.Last().SequenceNumber);
                        if (currentTreatedSequenceNumberIndex < sequenceNumbers.Count - 1)
                        {
                            // Found message is not last instance? Start over from here
                            startSequenceNumber = sequenceNumbers[currentTreatedSequenceNumberIndex + 1];
                        }
                        else
                        {
                            keepPeeking = false;
                        }
                    }

                    // Requested numbers covered by this page but not found are skipped, so the
                    // next peek always starts past the page just read.
                    long lastPeekedSequenceNumber = messages.Last().SequenceNumber;
                    // Handles a start that still falls inside the page just read, for instance
                    // when nothing was found. Example: requested [5, 7, 30], page 1–10 holds only
                    // 5, so the start of 7 is at most 10, and it jumps to 30. If no requested
                    // number lies beyond the page, peeking stops.
                    if (keepPeeking && startSequenceNumber <= lastPeekedSequenceNumber)
                    {
                        var remainingSequenceNumbers = sequenceNumbers.Where(n => n > lastPeekedSequenceNumber).ToList();
                        if (remainingSequenceNumbers.Count > 0)
                        {
                            startSequenceNumber = remainingSequenceNumbers.Min();
                        }
                        else
                        {
                            keepPeeking = false;
                        }
                    }
                }
                else if (messages.Any())
                {
                    // Without a list, the next page begins right after the last peeked message.
                    startSequenceNumber = messages.Last().SequenceNumber + 1;
                }

                // One page can push the total past batchAmount, so the loop stops here and the
                // Take at the end trims the excess.
                if (serviceBusReceivedMessages.Count >= batchAmount)
                {
                    keepPeeking = false;
                }
            }
            catch (ServiceBusException ex) when (ex.IsTransient)
            {
                // Transient issue, try again on the next iteration
            }
        } while (keepPeeking && peekTimer.ElapsedMilliseconds < peekTimeout.TotalMilliseconds);


        return serviceBusReceivedMessages.Take(batchAmount).ToList();
    }

    /// <summary>
    /// Every wrapped message gets the same isDeadLetter flag, because the caller knows which
    /// sub-queue the batch came from. Order is kept.
    /// </summary>
    private List<ServiceBusMessage> PopulatePaginatedMessages(List<ServiceBusReceivedMessage> serviceBusReceivedMessages, bool isDeadLetter)
    {
        List<ServiceBusMessage> messages = new List<ServiceBusMessage>();

        foreach (var receivedMessage in serviceBusReceivedMessages)
        {
            messages.Add(new ServiceBusMessage(receivedMessage, isDeadLetter));
        }

        return messages;
    }

    /// <summary>
    /// Builds one row per message and appends it to listMessagesViewModel.Messages without clearing
    /// earlier rows.
    /// </summary>
    private void CreateListQueueMessageRowViewWithFiledDetailsHelp(QuotaTimeLimit timeLimit, ListMessagesViewModel listMessagesViewModel, List<ServiceBusMessage> messages, DateTime utcNow)
    {
        foreach (ServiceBusMessage serviceBusMessage in messages)
        {
            ServiceBusResourceMessageType messageType;

            // Dead-letter is checked first, so a message flagged both dead-letter and scheduled is
            // typed DeadLetter.
            if (serviceBusMessage.IsDeadLetterMessage)
            {
                messageType = ServiceBusResourceMessageType.DeadLetter;
            }
            else if (serviceBusMessage.IsScheduled)
            {
                messageType = ServiceBusResourceMessageType.Scheduled;
            }
            else
            {
                messageType = ServiceBusResourceMessageType.Active;
            }

            // The default row allows delete. Its status and log text come from EvaluateMessages,
            // checking the message timestamp (as local time) against timeLimit. Overtime is the
            // age relative to utcNow, floored before formatting. A missing session shows as "N/A".
            ListQueueMessagesRowViewModel item = new ListQueueMessagesRowViewModel
            {
                ActionDelete = true,
                CorrelationId = serviceBusMessage.CorrelationId,
                DateTime = serviceBusMessage.Timestamp.UtcDateTime,
                DeadLetterSource = serviceBusMessage.DeadLetterSource,
                DeadLetterSourceIsAvailable = !string.IsNullOrEmpty(serviceBusMessage.DeadLetterSource),
                ExpiresAtUtc = serviceBusMessage.ExpiresAtUtc,
                Label = serviceBusMessage.Subject,
                StatusCode = EvaluateMessages(timeLimit, serviceBusMessage.Timestamp.DateTime.ToLocalTime(), null, out string logText,
                                              "{0} the message is older than the threshold of {1}",
                                              "{0}: Topic Property depth count ({2}) exceeds the configured threshold of {1} messages.", EvaluationType.Fixed),
                LogText = logText,
                MessageId = serviceBusMessage.MessageId,
                Overtime = (utcNow.Subtract(serviceBusMessage.Timestamp.ToUniversalTime().DateTime).Floor(1)).ToReadableString(1),
                Properties = serviceBusMessage.Properties,
                ServiceBusQueueType = messageType,
                SequenceNumber = $"{serviceBusMessage.SequenceNumber}",
                SessionId = serviceBusMessage.SessionId == null ? "N/A" : serviceBusMessage.SessionId,
                Size = Doubles.ConvertByteSizeToString(serviceBusMessage.Size, 1),
                TimeToLiveTimeSpan = serviceBusMessage.TimeToLive,
                DeliveryCount = serviceBusMessage.DeliveryCount
            };

            // We have an dead letter message if it has DeadLetterReason or SubQueueType Dead Letter.
            if (!string.IsNullOrWhiteSpace(serviceBusMessage.DeadLetterSource) || serviceBusMessage.IsDeadLetterMessage)
            {
                // Ignore Dead Letter Messages that are older then the value of `Ignore Dead Letter Messages` in the Data Pipeline editor
                // Idea behind this is that it "fits" perfectly together with immutable time windows searching
                if (listMessagesViewModel.IgnoreDateTimeUtc.HasValue)
                {
                    // A non-UTC value is relabelled as UTC without shifting its clock time, so the
                    // stored value is treated as already being UTC.
                    var ignoreDateTimeUtc = listMessagesViewModel.IgnoreDateTimeUtc.Value.Kind == DateTimeKind.Utc
                                                ? listMessagesViewModel.IgnoreDateTimeUtc.Value
                                                : DateTime.SpecifyKind(listMessagesViewModel.IgnoreDateTimeUtc.Value, DateTimeKind.Utc);

                    // Dead-letter messages enqueued before the cutoff drop to Information, so only
                    // newer ones raise a Warning. Either way this replaces the status from
                    // EvaluateMessages. The branch is also entered for any message with a
                    // dead-letter source, even if it is not flagged dead-letter.
                    if (serviceBusMessage.Timestamp.UtcDateTime < ignoreDateTimeUtc)
                    {
                        item.StatusCode = ResourceStatusCode.Information;
                        item.LogText = $"Dead letter message ({serviceBusMessage.DeadLetterReason ?? item.DeadLetterReason})\r\n{serviceBusMessage.DeadLetterErrorDescription ?? item.DeadLetterErrorDescription}\r\nIgnored due to IgnoreDateTimeUtc ({ignoreDateTimeUtc:u})";
                        item.OvertimeTitle = "Ignored due to IgnoreDateTimeUtc";
                    }
                    else
                    {
                        item.StatusCode = ResourceStatusCode.Warning;
                        item.LogText = $"Dead letter message ({serviceBusMessage.DeadLetterReason ?? item.DeadLetterReason})\r\n{serviceBusMessage.DeadLetterErrorDescription ?? item.DeadLetterErrorDescription}";
                    }
                }
                else
                {
                    item.StatusCode = ResourceStatusCode.Warning;
                    item.LogText = $"Dead letter message ({serviceBusMessage.DeadLetterReason ?? item.DeadLetterReason})\r\n{serviceBusMessage.DeadLetterErrorDescription ?? item.DeadLetterErrorDescription}";
                }
                // Every dead-letter row can be resubmitted, and delete stays enabled.
                item.ActionResubmit = true;
            }
            else if (serviceBusMessage.IsScheduled)
            {
                // Scheduled rows show the scheduled enqueue time. Overtime is measured from that
                // time instead of the timestamp.
                item.DateTime = serviceBusMessage.ScheduledTimeUtc.DateTime;
                item.Overtime = (utcNow.Subtract(serviceBusMessage.ScheduledTimeUtc.UtcDateTime).Floor(1)).ToReadableString(1);
                // Scheduled messages offer cancel instead of delete.
                item.ActionDelete = false;
                item.ActionCancel = true;
            }

            listMessagesViewModel.Messages.Add(item);
        }
    }

    /// <summary>
    /// Sets the summary text and flags a timeout when the page came back short of the total.
    /// Example: AllActiveMessagesCount 5000, ActiveCount 300, page size 1000 gives TimedOut true.
    /// ActiveCount 1000 gives false. Other types leave viewData unchanged.
    /// </summary>
    public void SetViewDataMessageAndTimedOutFlag(ListMessagesViewModel viewData, ServiceBusResourceMessageType queueType, int numberOfItemsPerPage)
    {
        switch (queueType)
        {
            case ServiceBusResourceMessageType.Active:
                viewData.Message = "active messages found";
                viewData.TimedOut = (viewData.ActiveCount != viewData.AllActiveMessagesCount) && (viewData.ActiveCount < numberOfItemsPerPage);
                break;

            case ServiceBusResourceMessageType.DeadLetter:
                viewData.Message = "messages found on dead letter sub queue";
                viewData.TimedOut = (viewData.DLCount != viewData.AllDLCountMessagesCount) && viewData.DLCount < numberOfItemsPerPage;
                break;

            case ServiceBusResourceMessageType.Scheduled:
                viewData.Message = "scheduled messages found";
                viewData.TimedOut = (viewData.ScheduledCount != viewData.AllScheduledMessagesCount) && (viewData.ScheduledCount < numberOfItemsPerPage);
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Null or any type other than Active and DeadLetter falls through to the scheduled count.
    /// </summary>
    private long TotalNumberOfItemsOnServiceBusResource(ServiceBusResourceMessageType? type, ListMessagesViewModel lmv)
    {
        return (type == ServiceBusResourceMessageType.Active ? lmv.AllActiveMessagesCount : type == ServiceBusResourceMessageType.DeadLetter ? lmv.AllDLCountMessagesCount : lmv.AllScheduledMessagesCount);
    }

    /// <summary>
    /// Execute action on MessageEntity in Azure Service Bus Resource.
    /// </summary>
    /// <param name="resourceName">Resource name</param>
    /// <param name="applicationName">Application name</param>
    /// <param name="data">data</param>
    /// <param name="serviceBusOptions">serviceBusOptions</param>
    /// <returns>Error message in case of exception.</returns>
    public ExecutedActionMessage ServiceBusTopicSubscriptionDeleteMessages(string resourceName, string applicationName, string data, List<ServiceBusOption> serviceBusOptions)
    {
        // Exceptions from deserializing or deleting are not caught here and reach the caller.
        var executedActionMessage = new ExecutedActionMessage();

        // resourceName is split into its topic and subscription parts before the delete.
        GetTopicSubscriptionPathName(resourceName, out var topicName, out var subscriptionName);
        var resubmitOptions = JsonConvert.DeserializeObject<ResubmitOptions>(data);

        var locateResult = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);
        var serviceBusOption = locateResult.ServiceBusOption;
        string namespaceName = locateResult.NamespaceName;

        // The property pattern also fails when locateResult is null, which sends control to the
        // error branch.
        if (locateResult is { Error: null })
        {
            if (DeleteMessages(serviceBusOption, resubmitOptions, namespaceName, topicName, subscriptionName))
            {
                executedActionMessage.StatusOk = true;
                if (resubmitOptions.UseSession)
                {
                    // With sessions, the count is the total of identifiers across all session
                    // groups. Example: groups of 2 and 3 identifiers report "Deleted 5
                    // message(s)".
                    var sessionCount = resubmitOptions.WithSessionIdentifiers.SelectMany(s => s.Identifiers).Count();
                    var messageIds = string.Join(", ", resubmitOptions.WithSessionIdentifiers.SelectMany(x => x.Identifiers));
                    executedActionMessage.Message = $"Deleted {sessionCount} message(s) with ID(s): {messageIds}.";
                }
                else
                {
                    var count = resubmitOptions.Identifiers.Count;
                    var messageIds = string.Join(", ", resubmitOptions.Identifiers.Select(x => $"{x}"));


                    executedActionMessage.Message = $"Deleted {count} message(s) with ID(s): {messageIds}.";
                }
            }
            else
            {
                executedActionMessage.StatusOk = false;
                if (resubmitOptions.UseSession)
                {
                    var sessionCount = resubmitOptions.WithSessionIdentifiers.SelectMany(s => s.Identifiers).Count();
                    var messageIds = string.Join(", ", resubmitOptions.WithSessionIdentifiers.SelectMany(x => x.Identifiers));
                    executedActionMessage.Message = $"An error occurred while deleting {sessionCount} message(s) with ID(s): {messageIds}.";
                }
                else
                {
                    var count = resubmitOptions.Identifiers.Count;
                    var messageIds = string.Join(", ", resubmitOptions.Identifiers.Select(x => $"{x}"));
                    executedActionMessage.Message = $"An error occurred while deleting {count} message(s) with ID(s): {messageIds}.";
                }
            }
        }
        else
        {
            executedActionMessage.StatusOk = false;
            // The locate error is serialized to JSON so its details reach the caller.
            executedActionMessage.Message = "Failed to locate ServiceBusOption: " + JsonConvert.SerializeObject(locateResult.Error);
        }

        return executedActionMessage;
    }

    /// <summary>
    /// Execute action on MessageEntity in Azure Service Bus Resource.
    /// </summary>
    /// <param name="resourceName">Resource name</param>
    /// <param name="categoryName">Category name</param>
    /// <param name="applicationName">Application name</param>
    /// <param name="data">data</param>
    /// <param name="serviceBusOptions">serviceBusOptions</param>
    /// <returns>Error message in case of exception.</returns>
    public ExecutedActionMessage ServiceBusTopicSubscriptionDeleteMessage(string resourceName, string categoryName, string applicationName, string data, List<ServiceBusOption> serviceBusOptions)
    {
        var executedActionMessage = new ExecutedActionMessage();
        // Starts empty, so the catch block can build its text even when the failure happens before
        // the identifiers are read.
        var messageIds = string.Empty;

        try
        {
            var locateResult = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);
            var serviceBusOption = locateResult.ServiceBusOption;

            if (locateResult is { Error: null })
            {
                var resubmitOptions = JsonConvert.DeserializeObject<ResubmitOptions>(data);
                messageIds = string.Join(", ", resubmitOptions.Identifiers.Select(x => $"{x}"));
                string namespaceName = locateResult.NamespaceName;

                bool resultOperation;
                // A category matching "Service Bus Queue" uses resourceName as the queue path. Any
                // other category is treated as a topic subscription and split.
                if (categoryName.Compare("Service Bus Queue", true))
                {
                    resultOperation = DeleteMessages(serviceBusOption, resubmitOptions, namespaceName, resourceName);
                }
                else
                {
                    GetTopicSubscriptionPathName(resourceName, out var topicName, out var subscriptionName);
                    resultOperation = DeleteMessages(serviceBusOption, resubmitOptions, namespaceName, topicName, subscriptionName);
                }

                // When the delete reports false, neither status nor message is set here, so the
                // object keeps its defaults.
                if (resultOperation)
                {
                    executedActionMessage.StatusOk = true;
                    // The same delete call is reported as a move when SendToDeadLetter is set,
                    // counting identifiers instead of listing them.
                    if (resubmitOptions.SendToDeadLetter)
                    {
                        executedActionMessage.Message = $"Moved '{resubmitOptions.Identifiers.Count}' messages to the Dead Letter sub queue";
                    }
                    else
                    {
                        executedActionMessage.Message = $"Deleted message '{messageIds}'";
                    }
                }
            }
            else
            {
                executedActionMessage.StatusOk = false;
                // The error is read through dynamic, so a missing Message member fails at runtime
                // and is reported by the catch below.
                executedActionMessage.Message = ((dynamic)locateResult.Error).Message;
            }
        }
        catch (Exception ex)
        {
            // Any failure, including deserialization or a failed lookup, becomes a failed result
            // carrying the exception text.
            executedActionMessage.Message = $"Delete Message '{messageIds}' failed on topicSubscription'{resourceName}'.\r\n{ex.Message}";
            executedActionMessage.StatusOk = false;
        }

        return executedActionMessage;
    }

    /// <summary>
    /// Posts a message to an Azure Service Bus queue or topic.
    /// </summary>
    /// <param name="resourceName">Azure Service Bus entity the message originates from.</param>
    /// <param name="categoryName">Category of the resource, queue or topic subscription.</param>
    /// <param name="applicationName">(Optional) Azure Service Bus namespace for finer grained management.</param>
    /// <param name="data">The message to post, serialized as JSON.</param>
    /// <param name="serviceBusOptions">Configured Azure Service Bus options.</param>
    /// <returns>The outcome of the action.</returns>
    public ExecutedActionMessage PostServiceBusMessage(string resourceName, string categoryName, string applicationName, string data, List<ServiceBusOption> serviceBusOptions)
    {
        // Posts the message, then optionally removes the original from the dead-letter sub-queue.
        // All failures are logged and returned as a failed result.
        var executedActionMessage = new ExecutedActionMessage { StatusOk = true, Message = string.Empty };

        try
        {
            var locateResult = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);

            if (locateResult.Error != null)
            {
                executedActionMessage.StatusOk = false;
                executedActionMessage.Message = "Failed to locate ServiceBusOption: " + JsonConvert.SerializeObject(locateResult.Error);
                // Throwing sends the lookup failure through the shared catch, where it is logged
                // and returned as a failed result.
                throw new ArgumentException("Failed to locate ServiceBusOption: " + JsonConvert.SerializeObject(locateResult.Error));
            }
            var serviceBusOption = locateResult.ServiceBusOption;
            string namespaceName = locateResult.NamespaceName;

            // data yields both the SDK message and the post descriptor. The send goes to the
            // descriptor's TargetEntityName, not to resourceName.
            var (serviceBusMessage, postMessage) = CreateServiceBusMessage(data);

            PostMessageToServiceBus(serviceBusOption, namespaceName, postMessage.TargetEntityName, serviceBusMessage).GetAwaiter().GetResult();

            string message = "Successfully posted message to entity";

            // Removal runs only after the send succeeded. A failure here, including a missing
            // SequenceNumber, returns StatusOk false even though the new message was already
            // posted.
            if (postMessage.DeleteOnResubmit)
            {
                ServiceBusReceiver receiver = null;
                try
                {
                    // A queue reads its dead-letter sub-queue directly. Any other category is
                    // split into topic and subscription to reach that subscription's dead-letter
                    // sub-queue.
                    if (_messageQueueHelper.Compare(categoryName, "Service Bus Queue"))
                    {
                        receiver = CreateMessageReceiverForSubscriptionType(serviceBusOption, namespaceName, ServiceBusResourceMessageType.DeadLetter, resourceName, null);
                    }
                    else
                    {
                        GetTopicSubscriptionPathName(resourceName, out var topicName, out var subscriptionName);
                        receiver = CreateMessageReceiverForSubscriptionType(serviceBusOption, namespaceName, ServiceBusResourceMessageType.DeadLetter, topicName, subscriptionName);
                    }

                    // The original is identified only by its sequence number in resourceName's
                    // dead-letter sub-queue.
                    RemoveMessage(receiver, new List<long> { postMessage.SequenceNumber.Value }).GetAwaiter().GetResult();
                }
                finally
                {
                    // The receiver is disposed even when creation or removal throws. The null
                    // check covers a failure before it was assigned.
                    receiver?.DisposeAsync().GetAwaiter().GetResult();
                }

                message += " and deleted it from the dead letter sub queue";
            }

            return new ExecutedActionMessage { StatusOk = true, Message = message };
        }
        catch (Exception ex)
        {
            // The exception text is kept in the returned message so the caller sees the cause.
            var msg = "Failed to post message to entity: " + ex.Message;
            _logger.LogError(ex, msg);
            // Just create a new messages and keep the helpful exception message 
            return new ExecutedActionMessage { StatusOk = false, Message = msg };
        }
    }
}
