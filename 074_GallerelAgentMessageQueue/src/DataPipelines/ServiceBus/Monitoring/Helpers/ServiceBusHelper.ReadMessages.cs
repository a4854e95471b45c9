using System.Diagnostics;

using Azure.Messaging.ServiceBus;
using Microsoft.AspNetCore.Http;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.ViewModels;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Common.Generic;

using ServiceBusMessage = Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.ServiceBusMessage;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;

#nullable enable

/// <summary>
/// Class ServiceBusHelper.
/// </summary>
public partial class ServiceBusHelper : IServiceBusHelper
{
    /// <summary>
    /// Reads the messages from the Service Bus ActiveMessages queue, the goal is to read up to the desired number of SBQ items.
    /// </summary>
    /// <param name="messageReceiver"></param>
    /// <param name="sequenceNumbers">List of specific sequenceNumbers to locate.</param>
    /// <param name="scheduledOnly">if set to <c>true</c> [scheduled only].</param>
    /// <param name="batchAmount">The desired amount to read from the top of the queue</param>
    /// <param name="startSequenceNumber">The number to start from. For example given a fromSequenceNumber of 2, messages will start from message with sequence number 3.</param>
    /// <param name="findAnyAfterTimestamp">When set, we will read messages from the destination until the first message with an (inclusive) timestep found.</param>
    /// <returns>List&lt;ServiceBusReceivedMessage&gt;.</returns>
    public List<ServiceBusReceivedMessage> ReadServiceBusReceivedMessages(
        ServiceBusReceiver messageReceiver,
        List<long>? sequenceNumbers = null,
        bool scheduledOnly = false,
        int batchAmount = 1000,
        long startSequenceNumber = 0,
        DateTimeOffset? findAnyAfterTimestamp = null)
    {
        var receivedMessages = new List<ServiceBusReceivedMessage>();
        var messagesToReceive = true;

        // Initialize the starting sequence number from the first item in the sequenceNumbers list if it's not empty
        if (sequenceNumbers is not null && sequenceNumbers.Count > 0)
        {
            // A non-empty list overrides any startSequenceNumber passed in, so peeking begins at
            // the first listed number.
            startSequenceNumber = sequenceNumbers.First();
        }

        // Set the maximum time limit for reading messages
        var maxReadingTime = TimeSpan.FromSeconds(40);
        // The limit is checked only after a whole iteration, so a slow peek can run past 40
        // seconds before the loop stops.
        var stopwatch = Stopwatch.StartNew(); // Start the stopwatch to measure elapsed time

        do
        {
            try
            {
                // Peek messages from the message receiver starting from the specified sequence number
                var messagesBatch = messageReceiver.PeekMessagesAsync(batchAmount, startSequenceNumber).GetAwaiter().GetResult().ToList();

                // Stop when no messages are found
                if (messagesBatch.Count == 0)
                {
                    // An empty peek means nothing is left from this start, so the loop ends even
                    // if time remains.
                    break;
                }

                var count = 0;
                // Filter the messages based on the scheduled flag.
                if (scheduledOnly)
                {
                    // A peek returns messages in every state. Only Scheduled or Active ones are
                    // kept, so deferred messages never appear in either mode.
                    var filteredMessages = messagesBatch.Where(x => x.State == ServiceBusMessageState.Scheduled).ToList();
                    count = filteredMessages.Count();
                    receivedMessages.AddRange(filteredMessages);
                }
                else
                {
                    var filteredMessages = messagesBatch.Where(x => x.State == ServiceBusMessageState.Active).ToList();
                    count = filteredMessages.Count();
                    receivedMessages.AddRange(filteredMessages);
                }

                // Handle specific sequenceNumbers if they exist
                if (sequenceNumbers is not null && sequenceNumbers.Count > 0)
                {
                    // In sequence-number mode the whole result is narrowed to the listed numbers
                    // on every pass, and other peeked messages are dropped. The result can
                    // therefore never hold more entries than the list does.
                    receivedMessages = receivedMessages.Where(x => sequenceNumbers.Contains(x.SequenceNumber)).ToList();

                    if (receivedMessages.Any())
                    {
                        // This relies on sequenceNumbers being in ascending order, the same order
                        // the peek returns them. For example, with [5, 9, 20] a peek from 5 that
                        // finds 5 and 9 gives position 1, so the next peek starts at 20.
                        var currentPos = sequenceNumbers.IndexOf(receivedMessages.Last().SequenceNumber);

                        if (currentPos < sequenceNumbers.Count - 1)
                        {
                            // Update starting sequence number to the next item in the list
                            startSequenceNumber = sequenceNumbers[currentPos + 1];
                        }
                        else
                        {
                            // We have found all sequenceNumbers.
                            messagesToReceive = false;
                        }
                    }

                    // Listed numbers inside the peeked range that were not kept are skipped.
                    if (messagesToReceive && startSequenceNumber <= messagesBatch.Last().SequenceNumber)
                    {
                        var nextNumbers = sequenceNumbers.Where(n => n > messagesBatch.Last().SequenceNumber).ToList();
                        if (nextNumbers.Count > 0)
                        {
                            startSequenceNumber = nextNumbers.Min();
                        }
                        else
                        {
                            messagesToReceive = false;
                        }
                    }
                }
                else if (messagesBatch.Any())
                {
                    // Update the starting sequence number for the next peek to continue reading
                    startSequenceNumber = messagesBatch.Last().SequenceNumber + 1;
                }

                // If we have specified a time to start searching (based on a timestamp)
                // then we stop; we found a message after (or equal to) the specified timestamp.
                if (findAnyAfterTimestamp is not null)
                {
                    if (receivedMessages.Any(message => message.EnqueuedTime >= findAnyAfterTimestamp.Value))
                    {
                        messagesToReceive = false;
                    }
                }

                // Stop reading more messages if the desired batch size is reached
                if (receivedMessages.Count >= batchAmount)
                {
                    // A single peek can overshoot. For example, with a batchAmount of 1000, passes
                    // of 600 and 900 give 1500, which the final Take cuts back to 1000.
                    messagesToReceive = false;
                }
            }
            catch (ServiceBusException ex) when (ex.IsTransient)
            {
                // In a do-while, continue jumps to the loop condition, so a transient error
                // retries the same peek from the same start until the 40-second limit runs out.
                // Any other exception is not caught here and reaches the caller.
                continue;
            }
        } while (messagesToReceive && stopwatch.ElapsedMilliseconds < maxReadingTime.TotalMilliseconds);

        // If we searched for any message after a specific timestamp.
        if (findAnyAfterTimestamp is not null)
        {
            // Are there messages in the range.
            if (receivedMessages.Any(message => message.EnqueuedTime >= findAnyAfterTimestamp.Value))
            {
                // In timestamp mode everything at or after the timestamp is returned, without the
                // batchAmount cap, and earlier messages are discarded.
                return receivedMessages.Where(x => x.EnqueuedTime >= findAnyAfterTimestamp.Value).ToList();
            }

            // If no message reached the timestamp, nothing is returned, even when earlier messages
            // were read.
            return new List<ServiceBusReceivedMessage>();
        }

        // Return the specified number of messages, limited by the requested batch amount
        return receivedMessages.Take(batchAmount).ToList();
    }

    /// <summary>
    /// Converts the received Service Bus messages into message models.
    /// </summary>
    /// <param name="serviceBusReceivedMessages">The service bus received messages.</param>
    /// <param name="isDeadLetter">if set to <c>true</c> [is dead letter].</param>
    /// <returns>
    ///   <br />
    /// </returns>
    private List<ServiceBusMessage> PopulatePaginatedMessages(
        List<ServiceBusReceivedMessage> serviceBusReceivedMessages,
        bool isDeadLetter)
    {
        var messages = new List<ServiceBusMessage>();

        foreach (var serviceBusReceivedMessage in serviceBusReceivedMessages)
        {
            // The same dead-letter flag is applied to every message in the list, and the input
            // order is kept.
            var messageType = new ServiceBusMessage(serviceBusReceivedMessage, isDeadLetter);
            messages.Add(messageType);
        }

        return messages;
    }

    /// <summary>
    /// Create the rows for the UI grid that will be displayed on the screen.
    /// </summary>
    /// <param name="timeLimit"></param>
    /// <param name="listMessagesViewModel">model to list messages view</param>
    /// <param name="messages">List of messages (ServiceBusReceivedMessage)</param>
    /// <param name="utcNow"></param>
    private void CreateListQueueMessageRowViewWithFiledDetailsHelp(
        QuotaTimeLimit timeLimit,
        ListMessagesViewModel listMessagesViewModel,
        List<ServiceBusMessage> messages,
        DateTimeOffset utcNow)
    {
        foreach (var message in messages)
        {
            ServiceBusResourceMessageType type;

            // Dead letter takes precedence over scheduled when both flags are set.
            if (message.IsDeadLetterMessage)
            {
                type = ServiceBusResourceMessageType.DeadLetter;
            }
            else if (message.IsScheduled)
            {
                type = ServiceBusResourceMessageType.Scheduled;
            }
            else
            {
                type = ServiceBusResourceMessageType.Active;
            }

            // StatusCode and LogText come from the message-age evaluation, using DeliveryCount.
            // The dead-letter and scheduled branches below may replace these values.
            var lmv = new ListQueueMessagesRowViewModel
            {
                ActionDelete = true,
                CorrelationId = message.CorrelationId,
                DateTime = message.Timestamp,
                IgnoreDateTimeUtc = listMessagesViewModel.IgnoreDateTimeUtc,
                DeadLetterSource = message.DeadLetterSource,
                DeadLetterSourceIsAvailable = !string.IsNullOrEmpty(message.DeadLetterSource),
                ExpiresAtUtc = message.ExpiresAtUtc,
                Label = message.Subject,
                StatusCode = EvaluateMessages(timeLimit, message.Timestamp, null, out string? logText, "{0} the message is older than the threshold of {1}", "{0}: Topic Property depth exceeds the configured threshold of {1} messages.", EvaluationType.Fixed, message.DeliveryCount),
                LogText = logText,
                MessageId = message.MessageId,
                Overtime = utcNow.Subtract(message.Timestamp).Floor(1).ToReadableString(1),
                Properties = message.Properties,
                ServiceBusQueueType = type,
                SequenceNumber = $"{message.SequenceNumber}",
                SessionId = message.SessionId == null ? "N/A" : message.SessionId,
                Size = message.Size.ConvertByteSizeToString(1),
                TimeToLiveTimeSpan = message.TimeToLive,
                DeliveryCount = message.DeliveryCount
            };

            // Dead letter message
            if (!string.IsNullOrWhiteSpace(message.DeadLetterSource) || message.IsDeadLetterMessage)
            {
                // A message that has a DeadLetterSource is treated as dead-lettered here even if
                // its type was set to Active or Scheduled above. This status and text replace the
                // ones computed in the initializer.
                if (listMessagesViewModel.IgnoreDateTimeUtc.HasValue)
                {
                    var refDate = listMessagesViewModel.IgnoreDateTimeUtc.Value;

                    // Messages older than the acknowledgement time report Warning. Messages at or
                    // after it report Fail, so only new dead letters raise a failure.
                    if (message.Timestamp < refDate)
                    {
                        lmv.StatusCode = ResourceStatusCodeDto.Warning;
                        lmv.LogText = $"Dead letter message ({message.DeadLetterReason ?? lmv.DeadLetterReason})\r\n{message.DeadLetterErrorDescription ?? lmv.DeadLetterErrorDescription}\r\nAcknowledged ({refDate:u})";

                        lmv.OvertimeTitle = "Acknowledged - reports Warning";
                    }
                    else
                    {
                        lmv.StatusCode = ResourceStatusCodeDto.ERROR;
                        lmv.LogText = $"Dead letter message ({message.DeadLetterReason ?? lmv.DeadLetterReason})\r\n{message.DeadLetterErrorDescription ?? lmv.DeadLetterErrorDescription}";
                    }
                }
                else
                {
                    lmv.StatusCode = ResourceStatusCodeDto.ERROR;
                    lmv.LogText = $"Dead letter message ({message.DeadLetterReason ?? lmv.DeadLetterReason})\r\n{message.DeadLetterErrorDescription ?? lmv.DeadLetterErrorDescription}";
                }

                // Only dead-letter rows offer resubmit.
                lmv.ActionResubmit = true;
            }
            else
            {
                // Service Bus message
                if (message.IsScheduled)
                {
                    // A scheduled row shows its scheduled time, so its Overtime counts from that
                    // time and not from the enqueue timestamp. Such rows offer cancel instead of
                    // delete.
                    lmv.DateTime = message.ScheduledTimeUtc.DateTime;
                    lmv.Overtime = utcNow.Subtract(message.ScheduledTimeUtc.UtcDateTime).Floor(1).ToReadableString(1);
                    lmv.ActionDelete = false;
                    lmv.ActionCancel = true;
                }
            }

            listMessagesViewModel.Messages.Add(lmv);
        }
    }

    public void SetViewDataMessageAndTimedOutFlag(
        ListMessagesViewModel viewData,
        ServiceBusResourceMessageType queueType,
        int numberOfItemsPerPage)
    {
        // Any other queue type leaves Message and TimedOut unchanged.
        switch (queueType)
        {
            case ServiceBusResourceMessageType.Active:
            {
                viewData.Message = "active messages found";
                // TimedOut means the read stopped short of a full page while more messages exist.
                // For example, with a total of 5000, a page of 100 and 40 read, it is true. With
                // 40 read out of a total of 40, it is false.
                viewData.TimedOut = viewData.ActiveCount != viewData.AllActiveMessagesCount &&
                                    viewData.ActiveCount < numberOfItemsPerPage;

                break;
            }

            case ServiceBusResourceMessageType.DeadLetter:
            {
                viewData.Message = "messages found on dead letter sub queue";
                viewData.TimedOut = viewData.DLCount != viewData.AllDLCountMessagesCount &&
                                    viewData.DLCount < numberOfItemsPerPage;

                break;
            }

            case ServiceBusResourceMessageType.Scheduled:
            {
                viewData.Message = "scheduled messages found";
                viewData.TimedOut = viewData.ScheduledCount != viewData.AllScheduledMessagesCount &&
                                    viewData.ScheduledCount < numberOfItemsPerPage;

                break;
            }
        }
    }

    /// <summary>
    /// Given queue type, return total num of items on the queue
    /// </summary>
    /// <param name="type">queue type</param>
    /// <param name="lmv">listMessageView</param>
    /// <returns>long</returns>
    private long TotalNumberOfItemsOnServiceBusResource(
        ServiceBusResourceMessageType? type,
        ListMessagesViewModel lmv)
    {
        // A null or unlisted type falls through to the scheduled count.
        return type switch
        {
            ServiceBusResourceMessageType.Active => lmv.AllActiveMessagesCount,
            ServiceBusResourceMessageType.DeadLetter => lmv.AllDLCountMessagesCount,
            _ => lmv.AllScheduledMessagesCount
        };
    }

    /// <summary>
    /// Delete a collection of messages from a Service Bus Topic Subscription with SessionId or not.
    /// </summary>
    /// <param name="resourceName">The Topic Subscription name to resend the message, it could be a Dead Letter or Active sub queue.</param>
    /// <param name="applicationName">The monitored application name with which the Broker instance is deployed under.</param>
    /// <param name="data">The serialized JSON from client side, with the resend information.</param>
    /// <param name="serviceBusOptions">The application config entries used by the Broker instance.</param>
    public ExecutedActionMessage ServiceBusTopicSubscriptionDeleteMessages(string resourceName, string applicationName, string data, List<ServiceBusOption> serviceBusOptions)
    {
        var message = new ExecutedActionMessage();

        // The resource name is split into the subscription path and the dead-letter sub queue part
        // that DeleteMessages uses.
        GetTopicSubscriptionPathName(resourceName, out var destination, out var dlqSubQueueStr);

        // Access the data object for deserialize and convert data
        var d = Newtonsoft.Json.JsonConvert.DeserializeObject<Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.ResubmitOptions>(data);

        // Get the ServiceBusOptions and namespace names for the specified ApplicationName from the collected appsettings.json file contents
        var result = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);
        var serviceBusOption = result.ServiceBusOption;
        var namespaceName = result.NamespaceName;

        if (result is not null && result?.Error is null)
        {
            if (DeleteMessages(serviceBusOption, d, namespaceName, destination, dlqSubQueueStr))
            {
                message.StatusOk = true;

                if (d?.UseSession == true)
                {
                    // With sessions, identifiers are counted and listed across all session groups
                    // together.
                    var totalNumberOfMessages = d.WithSessionIdentifiers.SelectMany(s => s.Identifiers).Count();
                    var resultString = string.Join(", ", d.WithSessionIdentifiers.SelectMany(x => x.Identifiers));

                    message.Message = $"Deleted {totalNumberOfMessages} message(s) with ID(s): {resultString}.";
                }
                else
                {
                    var totalNumberOfMessages = d?.Identifiers.Count;
                    // The result text names the same identifiers whether the delete succeeded or
                    // failed. Only the wording differs.
                    var resultString = string.Join(", ", d.Identifiers.Select(x => x.ToString()));

                    message.Message = $"Deleted {totalNumberOfMessages} message(s) with ID(s): {resultString}.";
                }
            }
            else
            {
                message.StatusOk = false;

                if (d?.UseSession == true)
                {
                    var totalNumberOfMessages = d.WithSessionIdentifiers.SelectMany(s => s.Identifiers).Count();
                    var resultString = string.Join(", ", d.WithSessionIdentifiers.SelectMany(x => x.Identifiers));

                    message.Message = $"An error occurred while deleting {totalNumberOfMessages} message(s) with ID(s): {resultString}.";
                }
                else
                {
                    var totalNumberOfMessages = d?.Identifiers.Count;
                    var resultString = string.Join(", ", d.Identifiers.Select(x => x.ToString()));

                    message.Message = $"An error occurred while deleting {totalNumberOfMessages} message(s) with ID(s): {resultString}.";
                }
            }
        }
        else
        {
            message.StatusOk = false;
            // The error object is serialized whole into the message, so the caller sees all of its
            // fields.
            message.Message = "Failed to locate ServiceBusOption: " + Newtonsoft.Json.JsonConvert.SerializeObject(result?.Error);
        }

        return message;
    }

    /// <summary>
    /// Delete messages from a Service Bus Queue or Topic Subscription.
    /// </summary>
    /// <param name="resourceName">The Topic Subscription name to resend the message, it could be a Dead Letter or Active sub queue.</param>
    /// <param name="categoryName">Category name for resource.</param>
    /// <param name="applicationName">The monitored application name with which the Broker instance is deployed under.</param>
    /// <param name="data">The serialized JSON from client side, with the resend information.</param>
    /// <param name="serviceBusOptions">The application config entries used by the Broker instance.</param>
    public ExecutedActionMessage ServiceBusTopicSubscriptionDeleteMessage(string resourceName, string? categoryName, string applicationName, string data, List<ServiceBusOption> serviceBusOptions)
    {
        var message = new ExecutedActionMessage();
        // This starts empty so the catch block can build its text even when the failure happens
        // before the identifiers are read.
        var extraInfo = string.Empty;

        try
        {
            // Get the ServiceBusOptions and namespace names for the specified ApplicationName from the collected appsettings.json file contents
            var result = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);
            var serviceBusOption = result.ServiceBusOption;

            if (result is not null &&
                result?.Error is null)
            {
                // Access the data object for deserialize and convert data
                var requestData = Newtonsoft.Json.JsonConvert.DeserializeObject<ResubmitOptions>(data);
                // The identifiers are captured before the delete so that a failure message can
                // name them.
                extraInfo = string.Join(", ", requestData.Identifiers.Select(x => x.ToString()));

                bool deleted;

                // Only the queue category passes the resource name unchanged with no sub queue.
                // Every other category is treated as a topic subscription path.
                if (Strings.Compare(categoryName, "Service Bus Queue", true))
                {
                    // Queue
                    deleted = DeleteMessages(serviceBusOption, requestData, result.NamespaceName, resourceName, null);
                }
                else
                {
                    // Subscription
                    GetTopicSubscriptionPathName(resourceName, out var destination, out var dlqSubQueueStr);
                    deleted = DeleteMessages(serviceBusOption, requestData, result.NamespaceName, destination, dlqSubQueueStr);
                }

                if (deleted)
                {
                    message.StatusOk = true;

                    // With SendToDeadLetter the same call moves the messages to the dead-letter
                    // sub queue instead of deleting them, so the text reports a count moved.
                    if (requestData.SendToDeadLetter)
                    {
                        message.Message = $"Moved '{requestData.Identifiers.Count}' messages to the Dead Letter sub queue";
                    }
                    else
                    {
                        message.Message = $"Deleted message '{extraInfo}'";
                    }
                }
                else
                {
                    message.StatusOk = false;
                    message.Message = $"An error occurred while deleting message '{extraInfo}'";
                }
            }
            else
            {
                // Message is bound at run time through dynamic. An error object without it throws,
                // and the catch below reports that throw.
                dynamic? errorMessage = result.Error;
                message.StatusOk = false;

                message.Message = errorMessage.Message;
            }

            return message;
        }
        catch (Exception ex)
        {
            // Every failure in this method, including lookup, JSON and binding errors, comes back
            // as a failed result naming the resource and not as an exception.
            message.Message = $"Delete Message '{extraInfo}' failed on topicSubscription'{resourceName}'.\r\n{ex.Message}";
            message.StatusOk = false;

            return message;
        }
    }
}
