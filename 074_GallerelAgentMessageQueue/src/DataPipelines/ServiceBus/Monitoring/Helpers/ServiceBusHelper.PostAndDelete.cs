/*
 * Posts a JSON-described message to an Azure Service Bus queue or topic, and removes messages from
 * queues, subscriptions, dead-letter sub-queues and the scheduled set by sequence number.
 * PostServiceBusMessage finds the option for the application and builds the message through
 * CreateServiceBusMessage and ValidateAndGetPostData. It then sends the message while blocking,
 * and, when the payload asks for it, removes the original from the dead-letter sub-queue with
 * RemoveMessage. DeleteMessages reads the entity's counts and uses the resubmit tab to choose a
 * path: DeleteMessageBySequenceNumbersAsync, DeleteSessionMessageBySequenceNumbersAsync, or
 * cancelling scheduled messages. Each receive-based pass completes or dead-letters matching
 * sequence numbers, abandons the rest and is capped at a fixed number of receives, while senders
 * and receivers are disposed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Azure.Messaging.ServiceBus;
using Azure.Messaging.ServiceBus.Administration;

using Newtonsoft.Json;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Common.Generic;
using ServiceBusMessage = Azure.Messaging.ServiceBus.ServiceBusMessage;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers;
using Microsoft.Extensions.Logging;

/// <summary>
///     Service Bus Sender.
/// </summary>
public partial class ServiceBusHelper : IServiceBusHelper
{
    #region Post message to MQ

    /// <summary>
    /// Returns a result object instead of throwing: any exception, including the ArgumentExceptions
    /// raised below, is caught at the end and becomes StatusOk false. The steps run in order
    /// (locate the option, build the message, send, then optionally remove the dead-lettered
    /// original), so removal only happens after the send has completed.
    /// </summary>
    public virtual ExecutedActionMessage PostServiceBusMessage(string resourceName, string categoryName, string applicationName, string data, List<ServiceBusOption> serviceBusOptions)
    {
        var executeActionMessage = new ExecutedActionMessage { StatusOk = true, Message = string.Empty };

        try
        {
            // Resolves which ServiceBusOption and namespace serve applicationName; an Error on the
            // result stops the post before any message is built.
            var serviceBusLocateResult = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);

            if (serviceBusLocateResult.Error != null)
            {
                executeActionMessage.StatusOk = false;
                executeActionMessage.Message = $"Failed to locate ServiceBusOption: {JsonConvert.SerializeObject(serviceBusLocateResult.Error)}";

                // Thrown only to reach the catch below, which logs it and returns a failed result
                // carrying this text.
                throw new ArgumentException($"Failed to locate ServiceBusOption: {JsonConvert.SerializeObject(serviceBusLocateResult.Error)}");
            }

            var sbOption = serviceBusLocateResult.ServiceBusOption ?? throw new ArgumentException($"ServiceBusOption is null for application '{applicationName}'.");
            var namespaceName = serviceBusLocateResult.NamespaceName;
            // Parses and validates data here, so malformed JSON or a missing target entity name
            // also ends in the catch below.
            var (serviceBusMessage, postData) = CreateServiceBusMessage(data);
            // Copies the body once to count its bytes; the same length is logged before and after
            // the send.
            var bodyLength = serviceBusMessage.Body.ToArray().Length;

            // Unset schedule and time-to-live values, marked by DateTime.MinValue and
            // TimeSpan.Zero, are logged as null rather than as those defaults.
            _logger.LogDebug(
                "Posting Service Bus message to namespace '{NamespaceName}', entity '{EntityName}', category '{CategoryName}', resource '{ResourceName}', application '{ApplicationName}'. MessageId: '{MessageId}', SessionId set: {SessionIdSet}, Encoding: '{Encoding}', BodyLength: {BodyLength} bytes, Properties: {PropertyCount}, ScheduledEnqueueTimeUtc: '{ScheduledEnqueueTimeUtc}', TimeToLive: '{TimeToLive}'.",
                namespaceName,
                postData.TargetEntityName,
                categoryName,
                resourceName,
                applicationName,
                serviceBusMessage.MessageId,
                !string.IsNullOrWhiteSpace(serviceBusMessage.SessionId),
                postData.Encoding,
                bodyLength,
                serviceBusMessage.ApplicationProperties.Count,
                postData.ScheduledEnqueueTimeUtc == DateTime.MinValue ? null : postData.ScheduledEnqueueTimeUtc,
                postData.TimeToLive == TimeSpan.Zero ? null : postData.TimeToLive);

            // Blocks on the async send; a failed send is logged inside PostMessageToServiceBus and
            // rethrown into the catch below.
            PostMessageToServiceBus(sbOption, namespaceName, postData.TargetEntityName, serviceBusMessage).GetAwaiter().GetResult();

            _logger.LogDebug(
                "Posted Service Bus message to namespace '{NamespaceName}', entity '{EntityName}'. MessageId: '{MessageId}', BodyLength: {BodyLength} bytes.",
                namespaceName,
                postData.TargetEntityName,
                serviceBusMessage.MessageId,
                bodyLength);

            var message = $"Successfully posted message to entity";

            // The removed message comes from the dead-letter sub-queue of the entity named by
            // resourceName, which is read separately from TargetEntityName.
            if (postData.DeleteOnResubmit)
            {
                ServiceBusReceiver? messageReceiver = null;
                long removedCount = 0;

                try
                {
                    // categoryName decides how resourceName is read: as a queue name directly, or
                    // otherwise as a topic/subscription path that fills topicName and
                    // subscriptionName.
                    if (_messageQueueHelper.Compare(categoryName, "Service Bus Queue"))
                    {
                        messageReceiver = CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.DeadLetter, resourceName, null);
                    }
                    else
                    {
                        GetTopicSubscriptionPathName(resourceName, out var topicName, out var subscriptionName);
                        messageReceiver = CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.DeadLetter, topicName, subscriptionName);
                    }

                    // Removes only the one sequence number carried in the payload; the cast needs
                    // SequenceNumber to have a value, and otherwise the exception reaches the
                    // outer catch.
                    removedCount = RemoveMessage(messageReceiver, [(long)postData.SequenceNumber!]).GetAwaiter().GetResult();
                }
                finally
                {
                    // The receiver is disposed even when removal throws, since RemoveMessage
                    // leaves disposal to its caller.
                    if (messageReceiver != null)
                        DisposeReceiverAsync(messageReceiver).GetAwaiter().GetResult();
                }

                // The result stays StatusOk true when nothing was removed; only the message text
                // differs.
                message += removedCount > 0
                    ? " and deleted it from the dead letter sub queue"
                    : " but could not delete it from the dead letter sub queue";
            }

            return new ExecutedActionMessage { StatusOk = true, Message = message };

        }
        catch (Exception ex)
        {
            // For example, a payload without a target entity name yields "Failed to post message
            // to entity: Target entity name cannot be empty. Please provide a valid entity name."
            var message = $"Failed to post message to entity: {ex.Message}";

            _logger.LogError(ex, message);

            return new ExecutedActionMessage { StatusOk = false, Message = message };
        }
    }


    /// <summary>
    /// Builds the outgoing message and returns it together with the parsed PostMessage, which the
    /// caller needs for the target entity, encoding, schedule and dead-letter cleanup fields.
    /// </summary>
    public (ServiceBusMessage, PostMessage) CreateServiceBusMessage(string data)
    {
        var postData = ValidateAndGetPostData(data);

        ServiceBusMessage message;
        var messageBody = postData.Message;
        // The body is text encoded with the payload's Encoding; Subject, CorrelationId and
        // ContentType are copied as given.
        message = InstantiateBrokeredMessageFromStream(postData.Encoding, messageBody);
        message.Subject = postData.Subject;
        message.CorrelationId = postData.CorrelationId;
        message.ContentType = postData.ContentType;

        // A blank MessageId gets a fresh GUID so every posted message carries an identifier; a
        // supplied one is kept unchanged.
        if (string.IsNullOrWhiteSpace(postData.MessageId))
        {
            message.MessageId = Guid.NewGuid().ToString();
        }
        else
        {
            message.MessageId = postData.MessageId;
        }

        message.SessionId = postData.SessionId;
        message.ReplyToSessionId = postData.ReplyToSessionId;

        // DateTime.MinValue and TimeSpan.Zero mean not set, so the library defaults for scheduling
        // and time-to-live stay in place.
        if (postData.ScheduledEnqueueTimeUtc != DateTime.MinValue)
        {
            message.ScheduledEnqueueTime = postData.ScheduledEnqueueTimeUtc;
        }

        if (postData.TimeToLive != TimeSpan.Zero)
        {
            message.TimeToLive = postData.TimeToLive;
        }

        message.To = postData.To;
        message.ReplyTo = postData.ReplyTo;

        // Properties with blank keys are skipped and null values become empty strings, so a
        // property with key "" is dropped and {"k": null} is sent as k = "".
        foreach (var property in postData.Properties.Where(property => !string.IsNullOrWhiteSpace(property.Key)))
        {
            message.ApplicationProperties.Add(property.Key, property.Value ?? string.Empty);
        }

        return (message, postData);
    }

    /// <summary>
    ///     Validatet the Post data and gets the Post message.
    /// </summary>
    /// <param name="data">Inbound message.</param>
    /// <returns><see cref="PostMessage" /> object.</returns>
    /// <exception cref="ArgumentException"></exception>
    public PostMessage ValidateAndGetPostData(string data)
    {
        var body = data;

        // Null JSON values leave the PostMessage defaults in place and unknown JSON fields are
        // ignored, so the target entity name is the only field enforced here.
        var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };

        // Input that deserializes to null, such as the literal null, throws here; invalid JSON
        // throws from Json.NET itself.
        PostMessage postMessage = JsonConvert.DeserializeObject<PostMessage>(body, settings) ?? throw new ArgumentException($"Failed to parse the 'data' argument.");

        // Check mandatory properties.
        if (string.IsNullOrEmpty(postMessage.TargetEntityName))
        {
            throw new ArgumentException($"Target entity name cannot be empty. Please provide a valid entity name.");
        }

        // Trimming happens after the emptiness check, so a padded name such as " orders " is sent
        // to "orders".
        postMessage.TargetEntityName = postMessage.TargetEntityName.Trim();

        return postMessage;
    }

    /// <summary>
    ///     Instantiates a <see cref="ServiceBusMessage" /> from a plain string body.
    /// </summary>
    /// <param name="encoding">Name of the text encoding of the body.</param>
    /// <param name="messageBody">Message body.</param>
    /// <returns>The <see cref="ServiceBusMessage" />.</returns>
    private ServiceBusMessage InstantiateBrokeredMessageFromStream(string encoding, string messageBody)
    {
        // The body length depends on the resolved encoding: "é" takes two bytes in UTF-8 but one
        // in a single-byte encoding.
        var effectiveEncoding = EncodingHelper.ResolveEncoding(encoding, throwOnError: false);
        byte[] bytes = effectiveEncoding.GetBytes(messageBody);
        BinaryData binaryData = BinaryData.FromBytes(bytes);

        return new ServiceBusMessage(binaryData);
    }

    /// <summary>
    ///     Posted the message to the specific Service Bus entity.
    /// </summary>
    /// <param name="sbOption">The Service Bus option.</param>
    /// <param name="namespaceName">The namespace of the entity.</param>
    /// <param name="entityName">The queue or topic name.</param>
    /// <param name="message">The actual Service bus message.</param>
    private async Task PostMessageToServiceBus(ServiceBusOption sbOption, string namespaceName, string entityName, ServiceBusMessage message)
    {
        // A new client and sender are made for every post, and both are disposed in the finally
        // block whether or not the send succeeds.
        var serviceBusClient = CreateServiceBusClient(sbOption, namespaceName);
        var sender = serviceBusClient.CreateSender(entityName);

        try
        {
            _logger.LogDebug(
                "Calling Azure Service Bus SendMessageAsync for namespace '{NamespaceName}', entity '{EntityName}', message ID '{MessageId}'.",
                namespaceName,
                entityName,
                message.MessageId);

            await sender.SendMessageAsync(message);

            _logger.LogDebug(
                "Azure Service Bus SendMessageAsync completed for namespace '{NamespaceName}', entity '{EntityName}', message ID '{MessageId}'.",
                namespaceName,
                entityName,
                message.MessageId);
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Encountered an error while trying to post a message to Service Bus namespace '{NamespaceName}', entity '{EntityName}', message ID '{MessageId}'.",
                namespaceName,
                entityName,
                message.MessageId);
            // Rethrows after logging so that the caller's catch builds the failed result.
            throw;
        }
        finally
        {
            // The sender is disposed before the client that created it.
            sender.DisposeAsync().GetAwaiter().GetResult();
            serviceBusClient.DisposeAsync().GetAwaiter().GetResult();
        }
    }

    #endregion

    /// <summary>
    /// Returns how many of the given sequence numbers were completed; a null or empty list returns
    /// 0 without receiving anything. The caller owns the receiver and disposes it.
    /// </summary>
    public async Task<long> RemoveMessage(ServiceBusReceiver receiver, List<long> sequenceNumbers)
    {
        if (sequenceNumbers == null || sequenceNumbers.Count == 0) return 0;

        // The set drops duplicates, so [5, 5] counts as one target and each number is completed at
        // most once.
        var targetSequences = new HashSet<long>(sequenceNumbers);
        long messagedDeletedCount = 0;

        try
        {
            // Limit the number of receive attempts so that a sequence number that never matches cannot loop forever.
            int maxLoops = 50;
            while (targetSequences.Count > 0 && maxLoops-- > 0)
            {
                // Each pass takes up to 200 messages and waits up to 5 seconds; an empty batch
                // ends the search.
                IReadOnlyList<ServiceBusReceivedMessage> messages = await receiver.ReceiveMessagesAsync(200, TimeSpan.FromSeconds(5));

                if (messages.Count == 0) break;

                var tasks = new List<Task>(messages.Count);

                foreach (var msg in messages)
                {
                    // Remove both tests and consumes the target, so the loop stops once every
                    // target is found. Example: with targets {42}, a batch of 40, 41 and 42
                    // completes 42, abandons 40 and 41, empties the set and returns 1.
                    if (targetSequences.Remove(msg.SequenceNumber))
                    {
                        tasks.Add(receiver.CompleteMessageAsync(msg));
                        messagedDeletedCount++;
                    }
                    else
                    {
                        // Abandoning releases the lock on a non-matching message so it goes back
                        // to the sub-queue instead of staying held by this receiver.
                        tasks.Add(receiver.AbandonMessageAsync(msg));
                    }
                }

                // The settlements in a batch run concurrently, and all of them finish before the
                // next receive.
                await Task.WhenAll(tasks);
            }
        }
        catch (ServiceBusException ex)
        {
            // A transient Service Bus error ends the search quietly and returns the count so far;
            // any other error propagates.
            if (!ex.IsTransient) throw;
        }

        return messagedDeletedCount;
    }


    #region Modify message on MQ

    /// <summary>
    /// Returns false without contacting Service Bus when the identifiers for the chosen mode are
    /// missing: session identifiers with UseSession, plain identifiers otherwise. After that, the
    /// counts and Tab decide which of the dead-letter, active and scheduled steps run. Each step
    /// that runs assigns the return value, so a later step overwrites an earlier one.
    /// </summary>
    public bool DeleteMessages(ServiceBusOption sbOption, ResubmitOptions resubmitOptions, string namespaceName, string entityName, string? topicSubscriptionName = null)
    {
        if ((resubmitOptions.UseSession && (resubmitOptions.WithSessionIdentifiers == null || resubmitOptions.WithSessionIdentifiers.Count == 0)) ||
            (!resubmitOptions.UseSession && (resubmitOptions.Identifiers == null || !resubmitOptions.Identifiers.Any())))
        {
            return false;
        }

        var adminClient = CreateServiceBusAdminClient(sbOption, namespaceName);
        long activeMessageCount, deadLetterMessageCount, scheduledMessageCount;
        var isInformationUpdated = false;

        // No subscription name means entityName is a queue. Otherwise it is a topic, and the
        // counts come from the subscription, except the scheduled count, which comes from the
        // topic.
        if (string.IsNullOrWhiteSpace(topicSubscriptionName))
        {
            var queuePropertiesResponse = GetQueuePropertiesAsync(sbOption, namespaceName, entityName).GetAwaiter().GetResult();
            activeMessageCount = queuePropertiesResponse.Value.ActiveMessageCount;
            deadLetterMessageCount = queuePropertiesResponse.Value.DeadLetterMessageCount;
            scheduledMessageCount = queuePropertiesResponse.Value.ScheduledMessageCount;
        }
        else
        {
            var topic = GetTopicAsync(adminClient, entityName).GetAwaiter().GetResult();
            var topicProperties = GetTopicPropertiesAsync(adminClient, entityName).GetAwaiter().GetResult();
            var topicDescription = GetTopicDescription(topic, topicProperties);

            var subscription = GetTopicSubscriptionAsync(sbOption, namespaceName, topic, topicSubscriptionName, false).GetAwaiter().GetResult();
            activeMessageCount = subscription.ActiveMessageCount;
            deadLetterMessageCount = subscription.DeadLetterMessageCount;
            scheduledMessageCount = topicDescription.ScheduledMessageCount;
        }

        // Each step runs only when its count is above zero, so a tab with no messages leaves the
        // result false.
        if (deadLetterMessageCount > 0 && Strings.Compare(resubmitOptions.Tab, "DeadLetter", true))
        {
            ServiceBusReceiver? messageReceiver = null;

            try
            {
                messageReceiver = CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.DeadLetter, entityName, topicSubscriptionName,
                    prefetchCount: 500);

                // Session identifiers, when present, replace the plain ones and are flattened into
                // one list of sequence numbers.
                var sequenceNumbers = resubmitOptions.Identifiers;

                if (resubmitOptions.WithSessionIdentifiers != null)
                {
                    sequenceNumbers = resubmitOptions.WithSessionIdentifiers
                        .SelectMany(s => s.Identifiers)
                        .ToList();
                }

                // The dead-letter count caps how many messages are read while searching.
                isInformationUpdated = DeleteMessageBySequenceNumbersAsync(messageReceiver, sequenceNumbers, deadLetterMessageCount).Result;
            }
            finally
            {
                if (messageReceiver != null)
                    DisposeReceiverAsync(messageReceiver).GetAwaiter().GetResult();
            }
        }

        if (activeMessageCount > 0 && Strings.Compare(resubmitOptions.Tab, "Active", true))
        {
            if (resubmitOptions.UseSession)
            {
                ServiceBusSessionReceiver? messageSessionReceiver = null;
                var allSessionsDeleted = true;

                // Each session is opened, searched and closed in turn; the result stays true only
                // if every session returns true.
                foreach (var session in resubmitOptions.WithSessionIdentifiers!)
                {
                    try
                    {
                        messageSessionReceiver = CreateSessionMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.Active, entityName, topicSubscriptionName, prefetchCount: 500, sessionId: session.SessionId).GetAwaiter().GetResult();
                        // This call removes matched numbers from session.Identifiers, so the
                        // deletion changes the lists held in the options.
                        allSessionsDeleted &= DeleteSessionMessageBySequenceNumbersAsync(messageSessionReceiver, session.Identifiers, resubmitOptions.SendToDeadLetter, resubmitOptions.PurgeBySessionID).Result;
                    }
                    finally
                    {
                        if (messageSessionReceiver != null)
                            messageSessionReceiver.DisposeAsync().GetAwaiter().GetResult();
                    }
                }

                isInformationUpdated = allSessionsDeleted;
            }
            else
            {
                ServiceBusReceiver? messageReceiver = null;

                try
                {
                    messageReceiver = CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, ServiceBusResourceMessageType.Active, entityName, topicSubscriptionName, prefetchCount: 500);
                    // Matched active messages are completed, or dead-lettered when
                    // SendToDeadLetter is set.
                    isInformationUpdated = DeleteMessageBySequenceNumbersAsync(messageReceiver, resubmitOptions.Identifiers, activeMessageCount, resubmitOptions.SendToDeadLetter).Result;
                }
                finally
                {
                    if (messageReceiver != null)
                        DisposeReceiverAsync(messageReceiver).GetAwaiter().GetResult();
                }
            }
        }

        if (scheduledMessageCount > 0 && Strings.Compare(resubmitOptions.Tab, "Scheduled", true))
        {
            // The intentional Sender object is used to remove sequence numbers from the scheduled resources tab.
            // This accept no subscription name.
            var sequenceNumbers = resubmitOptions.UseSession ? resubmitOptions.WithSessionIdentifiers!.SelectMany(x => x.Identifiers) : resubmitOptions.Identifiers;

            // Scheduled messages are cancelled by sequence number through a sender on entityName
            // rather than received; the client and sender are disposed in the finally block.
            ServiceBusClient? client = null;
            ServiceBusSender? sender = null;

            try
            {
                client = CreateServiceBusClient(sbOption, namespaceName);
                sender = client.CreateSender(entityName);

                foreach (var number in sequenceNumbers!)
                {
                    sender.CancelScheduledMessageAsync(number).GetAwaiter().GetResult();
                }
            }
            finally
            {
                if (sender != null)
                    sender.DisposeAsync().GetAwaiter().GetResult();
                if (client != null)
                    client.DisposeAsync().GetAwaiter().GetResult();
            }

            // The step reports success once every cancel call has returned without throwing.
            isInformationUpdated = true;
        }

        return isInformationUpdated;
    }

    /// <summary>
    /// Removes specific messages from the sub queue.
    /// </summary>
    /// <param name="messageReceiver"></param>
    /// <param name="sequenceNumbers"></param>
    /// <param name="messageCount"></param>
    /// <param name="sendToDeadLetter"></param>
    /// <returns></returns>
    public async Task<bool> DeleteMessageBySequenceNumbersAsync(ServiceBusReceiver messageReceiver, List<long> sequenceNumbers, long messageCount, bool sendToDeadLetter = false)
    {
        // The loop ends when messageCount messages have been read, all targets are settled, or 60
        // receives are used. Abandoned messages can be received again and count again toward
        // readMessagesCount. Example: with messageCount 3 and targets [7], a batch of 5, 6 and 8
        // abandons all three, reaches 3 reads and returns false.
        long readMessagesCount = 0;
        int deletedCount = 0;

        try
        {
            int timeout = 500;
            int infLoop = 60;

            while (readMessagesCount < messageCount && deletedCount < sequenceNumbers.Count && infLoop > 0)
            {
                infLoop--;

                try
                {
                    // Each receive asks for up to 1000 messages and waits at most 500 ms. An empty
                    // batch does not end the loop, so an entity that returns nothing can take up
                    // to 60 such waits.
                    var receivedMessages = await messageReceiver.ReceiveMessagesAsync(1000, TimeSpan.FromMilliseconds(timeout));
                    readMessagesCount = readMessagesCount + receivedMessages.Count();

                    foreach (var receivedMessage in receivedMessages)
                    {
                        try
                        {
                            // A match is completed, or dead-lettered when sendToDeadLetter is set;
                            // either way it leaves the entity being read and counts as deleted.
                            if (sequenceNumbers.Contains(receivedMessage.SequenceNumber))
                            {
                                if (sendToDeadLetter)
                                {
                                    await messageReceiver.DeadLetterMessageAsync(receivedMessage);
                                }
                                else
                                {
                                    await messageReceiver.CompleteMessageAsync(receivedMessage);
                                }
                                
                                deletedCount++;
                            }
                            else
                            {
                                await messageReceiver.AbandonMessageAsync(receivedMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            var message = $"Encountered error while trying to remove/complete the received message. Message seqNumber: {receivedMessage.SequenceNumber}";

                            _logger.LogError(ex, message);
                            // A settlement error is logged with its sequence number and rethrown;
                            // the enclosing catch logs it again and rethrows.
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    var message = $"Encountered error while receiving batch from queue.";
                    _logger.LogError(ex, message);
                    throw;
                }
            }
        }
        catch (ServiceBusException ex)
        {
            // A transient ServiceBusException ends the work and falls through to the result; a
            // non-transient one is logged and rethrown.
            if (!ex.IsTransient)
            {
                _logger.LogError(ex, "Encountered error while trying to delete message from queue. IsTransient: {IsTransient}", ex.IsTransient);
                throw;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error while trying to Delete Message By Sequence Numbers");
            throw;
        }

        // True only when the number settled equals the length of the sequence number list given.
        return deletedCount == sequenceNumbers.Count;
    }


    #region Session Messages

    /// <summary>
    /// - Get Message receiver for Sub queue.
    /// </summary>
    /// <param name="serviceBusResourceMessageType"><see cref="ServiceBusResourceMessageType" />.</param>
    /// <param name="name">Parent name of the resource.</param>
    /// <param name="topicSubscriptionName">Only used for Topic Subscription.</param>
    /// <param name="prefetchCount">How many messages to keep on buffer at a time.</param>
    /// <returns><see cref="ServiceBusSessionReceiver" />.</returns>
    public async Task<ServiceBusSessionReceiver> CreateSessionMessageReceiverForSubscriptionType(ServiceBusOption sbOption, string namespaceName, ServiceBusResourceMessageType serviceBusResourceMessageType, string name, string? topicSubscriptionName = null,
        int prefetchCount = 500, string? sessionId = null)
    {
        var client = CreateServiceBusClient(sbOption, namespaceName);

        // Session receivers use PeekLock, so received messages stay locked until they are
        // completed, dead-lettered or abandoned; the random Identifier tells receivers apart.
        var serviceBusSessionReceiverOptions = new ServiceBusSessionReceiverOptions
        {
            PrefetchCount = prefetchCount,
            ReceiveMode = ServiceBusReceiveMode.PeekLock,
            Identifier = $"GallerelAgent_{Guid.NewGuid().ToString()}"
        };

        // A subscription name selects the topic-subscription overload, with name as the topic;
        // otherwise name is the queue. In both cases a forwarding-properties check runs on the
        // entity before the session is accepted.
        if (!string.IsNullOrWhiteSpace(topicSubscriptionName))
        {
            // Create a session receiver for a Topic Subscription
            CheckForForwardPropertiesTopicSubscription(sbOption, name, topicSubscriptionName, namespaceName, serviceBusResourceMessageType);
            // The await finishes once this receiver holds the lock on the requested session.
            var sessionreceiver = await client.AcceptSessionAsync(name, topicSubscriptionName, sessionId, serviceBusSessionReceiverOptions).ConfigureAwait(false);
            return sessionreceiver;
        }
        else
        {
            CheckForForwardPropertiesQueue(sbOption, name, namespaceName, serviceBusResourceMessageType);
            var sessionreceiver = await client.AcceptSessionAsync(name, sessionId, serviceBusSessionReceiverOptions).ConfigureAwait(false);
            return sessionreceiver;
        }
    }

    /// <summary>
    /// Removes specific messages from the sub queue for the given Session ID
    /// </summary>
    /// <param name="messageReceiver"></param>
    /// <param name="sequenceNumbers"></param>
    /// <param name="sendToDeadLetter"></param>
    /// <param name="purgeAll"></param>
    /// <returns></returns>
    public async Task<bool> DeleteSessionMessageBySequenceNumbersAsync(ServiceBusSessionReceiver messageReceiver, List<long> sequenceNumbers, bool sendToDeadLetter, bool purgeAll)
    {
        // The loop runs while targets remain or purgeAll is set, for at most 60 receives, and an
        // empty batch ends it early. Matched numbers are removed from the caller's list, so the
        // list shrinks as the work goes on.
        long readMessagesCount = 0;

        try
        {
            var timeout = 500;
            var infLoop = 60;

            while ((purgeAll || sequenceNumbers.Count > 0) && infLoop > 0)
            {
                infLoop--;

                try
                {
                    var receivedMessages = await messageReceiver.ReceiveMessagesAsync(1000, TimeSpan.FromMilliseconds(timeout));

                    if (receivedMessages == null || receivedMessages.Count() == 0)
                        break; // nothing to delete for this specifik sessionId.

                    readMessagesCount = readMessagesCount + receivedMessages.Count();

                    foreach (var receivedMessage in receivedMessages)
                    {
                        try
                        {
                            // With purgeAll, every received message in the session is settled
                            // whatever its sequence number. Example: with purgeAll false and list
                            // [3, 9], a batch of 3 and 4 settles 3, abandons 4 and leaves [9].
                            var isPurgeAll = purgeAll;
                            var isMatchingSequenceNumber = sequenceNumbers.Contains(receivedMessage.SequenceNumber);

                            if (isPurgeAll || isMatchingSequenceNumber)
                            {
                                if (sendToDeadLetter)
                                {
                                    await messageReceiver.DeadLetterMessageAsync(receivedMessage);
                                }
                                else
                                {
                                    await messageReceiver.CompleteMessageAsync(receivedMessage);
                                }
                                
                                // Removing from the list ends the loop once it is empty; in purge
                                // mode the number may not be in the list, and List.Remove then
                                // simply returns false.
                                sequenceNumbers.Remove(receivedMessage.SequenceNumber);
                            }
                            else
                            {
                                await messageReceiver.AbandonMessageAsync(receivedMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            var message = $"Encountered error while trying to remove/complete the received message. Message seqNumber: {receivedMessage.SequenceNumber}, Session ID: {messageReceiver.SessionId}";

                            _logger.LogError(ex, message);
                            throw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    var message = $"Encountered error while receiving batch from queue.";
                    _logger.LogError(ex, message);
                    throw;
                }
            }
        }
        catch (ServiceBusException ex)
        {
            if (!ex.IsTransient)
            {
                _logger.LogError(ex, "Encountered error while trying to delete message from queue. IsTransient: {IsTransient}", ex.IsTransient);
                throw;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Error while trying to Delete Message By Sequence Numbers");
            throw;
        }

        // Purge mode always reports true; otherwise the result is true only when every listed
        // number was settled.
        return (purgeAll || sequenceNumbers.Count == 0);
    }

    #endregion

    #endregion

}
