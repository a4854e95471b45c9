/*
 * Works with Azure Service Bus queues and topic subscriptions. It zips received messages into an
 * in-memory archive, loads a single message for repair, and resubmits selected dead-lettered or
 * other messages to the entity they came from. It also purges messages from sessions or a single
 * receiver and saves per-queue threshold settings into the agent configuration. Read paths create
 * a receiver, read, and dispose the receiver in a finally block. Resubmission reads first, sends
 * next, and deletes the originals last. Most public methods block on async Service Bus calls
 * through GetAwaiter().GetResult().
 */
using System.Text.RegularExpressions;

using Azure.Messaging.ServiceBus;

using ICSharpCode.SharpZipLib.Zip;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Models.ViewModels;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Common.Generic;

using ServiceBusMessage = Azure.Messaging.ServiceBus.ServiceBusMessage;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers
{
    /// <summary>
    /// Helper class for Azure Service Bus related operations.
    /// </summary>
    public partial class ServiceBusHelpers
    {
        #region Methods

        /// <summary>
        /// Builds a zip archive with one entry per message, holding that message's body bytes and
        /// stamped with its enqueued time. The caller receives the MemoryStream and owns it.
        /// </summary>
        private MemoryStream MessagePackageStream(List<ServiceBusReceivedMessage> messages)
        {
            MemoryStream ms = new MemoryStream();

            using (ZipOutputStream zs = new ZipOutputStream(ms))
            {
                foreach (var item in messages)
                {
                    // The entry name comes from FileNameFixChars. When that returns null, an empty
                    // name is used instead.
                    ZipEntry entry = new ZipEntry(FileNameFixChars(item) ?? "")
                    {
                        DateTime = item.EnqueuedTime.DateTime
                    };
                    zs.PutNextEntry(entry);

                    zs.Write(item.Body.ToArray(), 0, item.Body.ToArray().Length);

                    zs.CloseEntry();
                }
                // Without this, closing the zip stream would also close the MemoryStream and leave
                // nothing readable to return.
                zs.IsStreamOwner = false;
                // Close writes the zip central directory. The archive is only complete after this
                // call.
                zs.Close();
                // Rewinding lets the caller read the archive from its first byte.
                ms.Position = 0;
                return ms;
            }
        }

        /// <summary>
        /// Copies one stream to another
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dest"></param>
        private void CopyTo(Stream src, Stream dest)
        {
            // Copies in 4096-byte chunks, so memory use does not depend on the size of the source
            // stream.
            byte[] bytes = new byte[4096];

            int cnt;

            // Read returning 0 marks the end of the source. A short read only means fewer bytes in
            // that chunk.
            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                // Only cnt bytes are written, because the last chunk usually does not fill the
                // buffer.
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Get a message from a Queue or Topic Subscription for a specific Identifier/MessageSequenceNumber
        /// </summary>
        /// <param name="resourceName"></param>
        /// <param name="applicationName"></param>
        /// <param name="categoryName"></param>
        /// <param name="identifier"></param>
        /// <param name="locateResult"></param>
        /// <returns></returns>
        public RepairMessageViewModel ServiceBusRepairMessages(string resourceName, string applicationName, string categoryName, string identifier, LocateServiceBusResult locateResult)
        {
            // The option and namespace come from an earlier lookup passed in by the caller. This
            // method does no lookup of its own.
            ServiceBusOption? sbOption = locateResult.ServiceBusOption;

            // Make sure the names are valid for URI. 
            _messageQueueHelper.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);

            // Escape slash if available
            identifier = identifier.Replace("\\", "\\\\");

            // Parse and get the model.
            var editMessagePropertiesModel = JsonConvert.DeserializeObject<EditMessageProperties>(_messageQueueHelper.UrlEncodedToString(identifier), new JsonSerializerSettings()
            {
                MissingMemberHandling = MissingMemberHandling.Ignore
            }
            );

            // For a queue, the resource name is used directly as the entity. For a topic
            // subscription, it is replaced below by the topic name and the subscription name is
            // set.
            var mainResourceName = resourceName;
            string? subscriptionName = null;
            // Service Bus Topic Subscription
            if (_messageQueueHelper.Compare(categoryName, "Service Bus Topic Subscription"))
            {
                GetTopicSubscriptionPathName(resourceName, out var topicName, out var subName);
                mainResourceName = topicName;
                subscriptionName = subName;
            }

            // Declared outside the try, so the finally block can dispose a receiver even if
            // reading throws.
            ServiceBusReceiver? receiver = null;
            List<ServiceBusReceivedMessage>? originalMessages = null;


            try
            {
                // The tab name in the decoded identifier picks which message type the receiver
                // reads from, such as the dead-letter sub-queue. The same tab also decides the
                // dead-letter flag on the built model.
                receiver = CreateMessageReceiverForSubscriptionType(sbOption, locateResult.NamespaceName, GetQueueTypeFromTabName(editMessagePropertiesModel.Tab), mainResourceName, subscriptionName);
                // Only the first identifier in the decoded model is passed as the final argument,
                // and only the first message returned is used below. First throws if nothing was
                // read.
                originalMessages = ReadServiceBusReceivedMessages(receiver, editMessagePropertiesModel.Identifiers, false, 1, editMessagePropertiesModel.Identifiers.First());
            }
            finally
            {
                // The receiver is disposed synchronously here, before the view model is built, so
                // no receiver stays open after the read.
                if (receiver != null)
                    receiver.DisposeAsync().GetAwaiter().GetResult();
            }

            // Build the message to edit/submit.
            var editMessage = new RepairMessageViewModel(new Models.ServiceBusMessage(originalMessages.First(), GetQueueTypeFromTabName(editMessagePropertiesModel.Tab) == ServiceBusResourceMessageType.DeadLetter))
            {
                // The delete-on-resubmit default shown to the user comes from stored configuration
                // for this entity, not from the message itself.
                DeleteOnResubmit = GetDeleteMessageOnResubmit(sbOption, locateResult.NamespaceName, mainResourceName, subscriptionName)
            };

            return editMessage;
        }

        /// <summary>
        /// Get the Delete On Resubmit value from the stored configuration for the endpoint.
        /// </summary>
        /// <param name="sbOption"></param>
        /// <param name="namespaceName"></param>
        /// <param name="entityName"></param>
        /// <param name="subscriptionName"></param>
        /// <returns></returns>
        private bool GetDeleteMessageOnResubmit(ServiceBusOption sbOption, string namespaceName, string entityName, string? subscriptionName = null)
        {
            // A subscription is looked up under its topic first. The result is false if the topic
            // exists but lacks that subscription.
            if (!string.IsNullOrWhiteSpace(subscriptionName))
            {
                // Matches both the topic name and the namespace, so same-named topics in different
                // namespaces stay separate.
                var specificTopic = sbOption.SpecificTopics.FirstOrDefault(q => q.TopicName.Compare(entityName) && q.ServiceBusName.Compare(namespaceName));
                if (specificTopic != null)
                {
                    // A configured topic with no matching subscription yields false and never
                    // falls through to the queue lookup.
                    return specificTopic.SpecificTopicSubscriptions.FirstOrDefault(s => s.SubscriptionName.Compare(subscriptionName))?.DeleteMessageOnResubmit ?? false;
                }
            }

            // Reached for plain queues and also when a subscription's topic has no configuration.
            // In that case the topic name is checked against the queue list. Example: entity
            // "orders", subscription "audit", no topic entry; a queue entry named "orders" in the
            // same namespace supplies the value.
            var specificQueue = sbOption.SpecificQueues.FirstOrDefault(q => q.QueueName.Compare(entityName) && q.ServiceBusName.Compare(namespaceName));

            // With no matching queue, the default is false.
            return specificQueue != null && specificQueue.DeleteMessageOnResubmit;
        }

        /// <summary>
        /// Resubmits messages from a specified dead-letter queue or topic subscription to a target queue or subscription.
        /// </summary>
        /// <param name="resourceName">The resource name.</param>
        /// <param name="categoryName">The category name.</param>
        /// <param name="resourceGroup">The resource group.</param>
        /// <param name="namespaceName">The namespace name.</param>
        /// <param name="sbOption">The service bus option.</param>
        /// <param name="resubmitOptions">The resubmit options.</param>
        /// <returns>The resource name.</returns>
        public string ResubmitMessageToDeadLetteredSource(string resourceName, string categoryName, string resourceGroup, string namespaceName, ServiceBusOption sbOption, ResubmitOptions resubmitOptions)
        {

            (var deadLetterSourceName, var deadLetterSourceType) = GetResubmittingDetails(resubmitOptions.DeadLetterSource);

            // The destination comes from the message's recorded dead-letter source. A queue source
            // is read from the dead-letter sub-queue. A topic source is read from whichever
            // sub-queue the tab names.
            switch (deadLetterSourceType)
            {
                // If the category is neither a queue nor a topic subscription, no messages are
                // read, sent or deleted.
                case ServiceBusResourceType.Queue:
                    // The category comparison ignores case.
                    if (Strings.Compare(categoryName, "Service Bus Queue", true))
                    {
                        (var messages, var messagesCountOn) = GetServiceBusReceivedMessagesFromEntity(sbOption, resourceGroup, namespaceName, resourceName, null, ServiceBusResourceMessageType.DeadLetter, resubmitOptions.Identifiers);

                        // Blocks until the whole send finishes. An exception from the send stops
                        // the method before deletion runs.
                        SendBatchAsyncToEntityAsync(sbOption, namespaceName, deadLetterSourceName, messages, resubmitOptions.DeadLetterSource).GetAwaiter().GetResult();

                        // Delete the original?
                        if (resubmitOptions.DeleteMessageOnResubmit)
                        {
                            // Deletion runs only after the send succeeded, since
                            // SendBatchAsyncToEntityAsync rethrows errors after logging them.
                            DeleteMessages(sbOption, resubmitOptions, namespaceName, resourceName, null);
                        }
                    }
                    else if (Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                    {
                        // The resource name holds both the topic and the subscription. Reads and
                        // deletes use the split names.
                        GetTopicSubscriptionPathName(resourceName, out var topicName, out var subscriptionName);

                        (var messages, var messagesCountOn) = GetServiceBusReceivedMessagesFromEntity(sbOption, resourceGroup, namespaceName, topicName, subscriptionName, ServiceBusResourceMessageType.DeadLetter, resubmitOptions.Identifiers);

                        // Sends to the source entity taken from the dead-letter source. That can
                        // differ from the topic the messages were read from.
                        SendBatchAsyncToEntityAsync(sbOption, namespaceName, deadLetterSourceName, messages, resubmitOptions.DeadLetterSource).GetAwaiter().GetResult();

                        // Delete the original?
                        if (resubmitOptions.DeleteMessageOnResubmit)
                        {
                            // Deletes from the same topic subscription the messages were read
                            // from, using the options' identifiers.
                            DeleteMessages(sbOption, resubmitOptions, namespaceName, topicName, subscriptionName);
                        }
                    }
                    // Every branch ends here. No path returns early with a different value.
                    break;
                // For a topic source, the sub-queue comes from the tab instead of always being the
                // dead-letter queue. This allows resubmitting active or scheduled messages too.
                case ServiceBusResourceType.Topic:

                    // Same shape as the queue-source case. Only the message type read differs.
                    if (Strings.Compare(categoryName, "Service Bus Queue", true))
                    {
                        (var messages, var messagesCountOn) = GetServiceBusReceivedMessagesFromEntity(sbOption, resourceGroup, namespaceName, resourceName, null, GetQueueTypeFromTabName(resubmitOptions.Tab), resubmitOptions.Identifiers);

                        // The target is the topic name from the source string. Any subscription
                        // part was dropped by GetResubmittingDetails.
                        SendBatchAsyncToEntityAsync(sbOption, namespaceName, deadLetterSourceName, messages, resubmitOptions.DeadLetterSource).GetAwaiter().GetResult();

                        // Delete the original?
                        if (resubmitOptions.DeleteMessageOnResubmit)
                        {
                            // Deletion follows the send, as in the other branches.
                            DeleteMessages(sbOption, resubmitOptions, namespaceName, resourceName, null);
                        }
                    }
                    else if (Strings.Compare(categoryName, "Service Bus Topic Subscription", true))
                    {
                        // Splits the resource name into topic and subscription before reading.
                        GetTopicSubscriptionPathName(resourceName, out var topicName, out var subscriptionName);

                        (var messages, var messagesCountOn) = GetServiceBusReceivedMessagesFromEntity(sbOption, resourceGroup, namespaceName, topicName, subscriptionName, GetQueueTypeFromTabName(resubmitOptions.Tab), resubmitOptions.Identifiers);

                        // Sends the read messages back to the source topic and blocks until done.
                        SendBatchAsyncToEntityAsync(sbOption, namespaceName, deadLetterSourceName, messages, resubmitOptions.DeadLetterSource).GetAwaiter().GetResult();

                        // Delete the original?
                        if (resubmitOptions.DeleteMessageOnResubmit)
                        {
                            // Deletes the originals from the topic subscription they were read
                            // from.
                            DeleteMessages(sbOption, resubmitOptions, namespaceName, topicName, subscriptionName);
                        }
                    }

                    break;
            }




            // The resource name passed in is returned unchanged, whichever branch ran.
            return resourceName;
        }


        /// <summary>
        /// Reads the messages of the given type from a queue or topic subscription.
        /// </summary>
        /// <param name="sbOption"></param>
        /// <param name="resourceGroup"></param>
        /// <param name="namespaceName"></param>
        /// <param name="entityName"></param>
        /// <param name="topicSubscriptionName"></param>
        /// <param name="queueType"></param>
        /// <param name="sequenceNumbers"></param>
        /// <returns></returns>
        public (List<ServiceBusReceivedMessage> messages, MessagesCountOn messageCountInfo) GetServiceBusReceivedMessagesFromEntity(ServiceBusOption sbOption, string resourceGroup, string namespaceName, string entityName, string? topicSubscriptionName, ServiceBusResourceMessageType queueType, List<long>? sequenceNumbers = null)
        {
            // Stays empty when the count for the requested message type is zero.
            var messages = new List<ServiceBusReceivedMessage>();

            // Declared outside the try so the finally block can dispose it.
            ServiceBusReceiver receiver = null;

            // Counts are fetched before any receiver is created. A zero count for the requested
            // type skips reading entirely.
            var messageCountInfo = GetMessageCountInfoFromEntity(sbOption, namespaceName, entityName, topicSubscriptionName);

            // Any failure while creating the receiver or reading still reaches the finally block
            // that disposes the receiver.
            try
            {
                // The receiver is bound to the message type asked for, so the count check below
                // matches the sub-queue being read.
                receiver = CreateMessageReceiverForSubscriptionType(sbOption, namespaceName, queueType, entityName, topicSubscriptionName);

                // Each message type is checked against its own count. Dead-letter messages use
                // CountDeadLetter.
                if (queueType == ServiceBusResourceMessageType.DeadLetter)
                {
                    if (messageCountInfo.CountDeadLetter > 0)
                    {
                        messages.AddRange(ReadServiceBusReceivedMessages(receiver, sequenceNumbers));
                    }
                }
                else if (queueType == ServiceBusResourceMessageType.Scheduled)
                {
                    if (messageCountInfo.CountScheduled > 0)
                    {
                        // Scheduled messages are the only case that passes true to the reader.
                        messages.AddRange(ReadServiceBusReceivedMessages(receiver, sequenceNumbers, true));
                    }
                }
                else if (messageCountInfo.CountActive > 0)
                {
                    // Any type other than dead-letter or scheduled is treated as active messages
                    // and gated on CountActive.
                    messages.AddRange(ReadServiceBusReceivedMessages(receiver, sequenceNumbers));
                }
            }
            finally
            {
                // The receiver is null only if creating it threw. In that case there is nothing to
                // dispose.
                if (receiver != null)
                    receiver.DisposeAsync().GetAwaiter().GetResult();
            }

            // The counts are returned even when no messages were read, so callers can still show
            // totals.
            return (messages, messageCountInfo);
        }

        /// <summary>
        /// Copies each received message and sends the copies to the target entity in as few
        /// size-limited batches as fit. Returns the sequence numbers of the originals that were
        /// sent.
        /// </summary>
        public async Task<List<long>> SendBatchAsyncToEntityAsync(ServiceBusOption sbOption, string namespacename, string targetEntityName, List<ServiceBusReceivedMessage>? messages = null, string? deadLetterSource = null)
        {
            var result = new List<long>();

            // Null or empty input returns an empty list without creating a client.
            if (messages == null || messages.Count == 0)
            {
                return result;
            }

            ServiceBusSender? sender = null;
            ServiceBusClient? client = null;

            try
            {
                // The client created here is disposed in the finally block after the sender.
                client = CreateServiceBusClient(sbOption, namespacename);

                // One sender serves every batch in this call.
                sender = client.CreateSender(targetEntityName);

                // The batch size limit is set by the sender, so the number of messages per batch
                // depends on message sizes.
                var messageBatch = await sender.CreateMessageBatchAsync();

                foreach (var originalMessage in messages)
                {
                    // Create new message with original content
                    var messageToSend = new ServiceBusMessage(originalMessage);

                    // Tags the copy with its dead-letter source. A null or blank source, or a key
                    // the message already has, leaves it untouched.
                    SetCustomMessageProperties(messageToSend, "deadlettersource", deadLetterSource);

                    // A message that does not fit triggers sending the current batch and starting
                    // a new one, and the message that failed to fit is added to the new batch.
                    if (!messageBatch.TryAddMessage(messageToSend))
                    {
                        // Send full batch
                        await sender.SendMessagesAsync(messageBatch);

                        // Start new batch
                        messageBatch = await sender.CreateMessageBatchAsync();

                        // A message that cannot fit even into an empty batch cannot be sent at
                        // all, so the whole call fails.
                        if (!messageBatch.TryAddMessage(messageToSend))
                        {
                            // Messages already sent in earlier batches stay sent when this is
                            // thrown.
                            throw new InvalidOperationException($"Message {originalMessage.SequenceNumber} is too large to fit in a batch.");
                        }
                    }

                    // Recorded once the message is placed in a batch. The list is only returned if
                    // every batch is sent.
                    result.Add(originalMessage.SequenceNumber);
                }

                // Send remaining
                if (messageBatch.Count > 0)
                {
                    // Sends the last, partly filled batch. A batch left empty is skipped.
                    await sender.SendMessagesAsync(messageBatch);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and rethrown so callers do not act on an incomplete send.
                _logger.LogError(ex, $"There is a problem sending a batch to namespace: '{namespacename}', entity: '{targetEntityName}'");
                // The rethrow keeps the original stack trace. The finally block still disposes the
                // sender and client.
                throw;
            }
            finally
            {
                // The sender is disposed before the client that created it.
                if (sender != null)
                    await sender.DisposeAsync();

                if (client != null)
                    await client.DisposeAsync();
            }

            return result;
        }

        /// <summary>
        /// Set/add custom application property
        /// </summary>
        /// <param name="message"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public void SetCustomMessageProperties(ServiceBusMessage message, string key, string? value)
        {
            // Null and empty keys are rejected. A whitespace key passes this check.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("Custom property key can't be empty");
            }

            // Never overwrites: an existing key keeps its earlier value. Blank values are skipped
            // without error.
            if (!string.IsNullOrWhiteSpace(value) && !message.ApplicationProperties.ContainsKey(key))
            {
                message.ApplicationProperties.Add(key, value);
            }
        }

        /// <summary>
        /// Splits a dead-letter source string into an entity name and a type. Example:
        /// "orders/Subscriptions/audit" gives ("orders", Topic), and "invoices" gives ("invoices",
        /// Queue).
        /// </summary>
        public (string source, ServiceBusResourceType sourceType) GetResubmittingDetails(string deadLetterSource)
        {
            // The match is case-sensitive. Because the first group is greedy, a string with
            // several "/Subscriptions/" parts splits at the last one.
            var pattern = "(.+)\\/(Subscriptions)\\/(.+)";

            // The timeout bounds regex evaluation. Exceeding it throws RegexMatchTimeoutException.
            var match = Regex.Match(deadLetterSource, pattern, RegexOptions.None, TimeSpan.FromSeconds(10));

            // With no match, the whole string is taken as a queue name.
            var entityName = deadLetterSource;
            var entityType = ServiceBusResourceType.Queue;

            if (match.Success)
            {
                // Only the part before "/Subscriptions/" is kept. The subscription name is
                // dropped, so sends go to the topic itself.
                entityName = match.Groups[1].Value;
                entityType = ServiceBusResourceType.Topic;
            }

            return (entityName, entityType);
        }

        /// <summary>
        /// Purge all sessions in a service bus,
        /// entity name and subscription name must either both be set, for subscription queue type, or both be null, for queue queue type
        /// </summary>
        /// <param name="sbOption"></param>
        /// <param name="namespaceName"></param>
        /// <param name="entityName"></param>
        /// <param name="topicSubscriptionName"></param>
        /// <returns></returns>
        public async Task<long> PurgeAllSessions(ServiceBusOption sbOption, string namespaceName, string entityName, string? topicSubscriptionName = null)
        {
            // The returned count of deleted messages
            long totalMessagesDeleted = 0;

            // Set a time to wait for the next session. This is important otherwise the session receiver will wait inifinite time for the next session if there is no more sessions (and DispsableAsync will never happen)
            TimeSpan acceptSessionTimeout = TimeSpan.FromSeconds(5);

            // One client serves every session accepted in the loop and is disposed once in the
            // outer finally block.
            ServiceBusClient? client = null;

            try
            {
                client = CreateServiceBusClient(sbOption, namespaceName);

                // Each pass accepts one session, empties it, and releases it. The loop ends only
                // through a break or an exception that is not caught.
                while (true)
                {
                    ServiceBusSessionReceiver sessionReceiver = null;

                    try
                    {
                        // A fresh options object is made each pass, so each receiver gets a new
                        // unique identifier.
                        var options = new ServiceBusSessionReceiverOptions
                        {
                            PrefetchCount = 500,
                            ReceiveMode = ServiceBusReceiveMode.ReceiveAndDelete,
                            Identifier = $"GallerelAgent_{Guid.NewGuid()}"                            
                        };

                        // If topic : use overload accepting subscriptionName
                        try
                        {
                            if (!string.IsNullOrWhiteSpace(topicSubscriptionName))
                            {
                                // The token cancels the accept after five seconds when no session
                                // is waiting.
                                using var cts = new CancellationTokenSource(acceptSessionTimeout);

                                sessionReceiver = await client.AcceptNextSessionAsync(entityName, topicSubscriptionName, options, cts.Token);
                            }
                            else
                            {
                                using var cts = new CancellationTokenSource(acceptSessionTimeout);

                                // Without a subscription name, the entity is treated as a queue.
                                sessionReceiver = await client.AcceptNextSessionAsync(entityName, options, cts.Token);
                            }

                            // no more sessions
                            if (sessionReceiver == null)
                            {
                                // A null receiver is treated as having no sessions left.
                                break;
                            }

                            // Receive-and-delete mode means Purge removes messages just by
                            // receiving them, with no completion calls.
                            var messageDeletedCount = await Purge(sessionReceiver);

                            // The total grows across all sessions purged in this call.
                            totalMessagesDeleted += messageDeletedCount;
                        }
                        catch (ServiceBusException ex) when (ex.Reason == ServiceBusFailureReason.SessionCannotBeLocked)
                        {
                            // No session could be locked
                            break;
                        }
                        catch (InvalidOperationException)
                        {
                            // No sessions available or receiver issue
                            break;
                        }
                        catch (TaskCanceledException)
                        {
                            // No sessions within timeout
                            break;
                        }
                    }
                    finally
                    {
                        // Runs whether the session was purged or an exception broke the loop.
                        if (sessionReceiver != null)
                        {
                            try
                            {
                                // Clears any stored session state before releasing the session.
                                await sessionReceiver.SetSessionStateAsync(null); // clear it
                                await sessionReceiver.DisposeAsync();
                            }
                            catch (Exception ex)
                            {
                                // A failure while clearing state or disposing is logged and does
                                // not stop the purge.
                                _logger.LogWarning("Exception during sessionReceiver.DisposeAsync(): " + ex.Message, ex);
                            }
                        }
                    }

                    // explicit null as soon as the receiver is disposed
                    sessionReceiver = null;
                }
            }
            finally
            {
                // The client is null only if creating it threw.
                if (client != null)
                {
                    await client.DisposeAsync();

                    // Delay to give the clients the time to shutdown
                    await Task.Delay(250);
                }
            }

            // This count covers only messages removed before the loop ended.
            return totalMessagesDeleted;
        }

        /// <summary>
        /// Purge/Delete all messages for any Service Bus entity type (Queue, Topic Subscription, dead letter queue etc.)
        /// </summary>
        /// <param name="receiver"></param>
        /// <returns></returns>
        public async Task<long> Purge(ServiceBusReceiver receiver)
        {
            // Counts every message received. In receive-and-delete mode that equals the number
            // deleted.
            long messagedDeletedCount = 0;

            try
            {
                // transition initial batch size
                int batchSize = 10;

                // The batch size adapts between these bounds. Example: 10 full gives 60, then 110,
                // up to 1000. Receiving 20 of 60 (less than 30) drops it to 30. Receiving 40 of 60
                // leaves it at 60.
                int maxBatchSize = 1000;
                int minBatchSize = 1;
                int stepSize = 50;

                // The size never drops below 1, so this condition stays true. The loop ends
                // through the empty-receive break or an exception.
                while (batchSize > 0)
                {
                    // Waits at most 500 ms for messages. An empty result ends the purge.
                    var receivedMessages = await receiver.ReceiveMessagesAsync(batchSize, maxWaitTime: TimeSpan.FromMilliseconds(500));

                    if (receivedMessages.Count == 0)
                    {
                        break;
                    }

                    // In ReceiveAndDelete mode nothing to do.
                    if (receiver.ReceiveMode == ServiceBusReceiveMode.PeekLock)
                    {
                        // COMPLETE THEM IN PARALLEL
                        var tasks = new List<Task>();

                        // Starts every completion before awaiting any of them. A failure in one
                        // still surfaces through WhenAll.
                        foreach (var message in receivedMessages)
                        {
                            tasks.Add(receiver.CompleteMessageAsync(message));
                        }

                        // The whole batch must be completed before the next receive.
                        await Task.WhenAll(tasks);
                    }

                    // Added after completion, so a failed completion does not add this batch to
                    // the count.
                    messagedDeletedCount += receivedMessages.Count;

                    // A full batch grows the next request by 50, capped at 1000. Fewer than half
                    // shrinks it by half, down to 1. Anything in between keeps the size.
                    if (receivedMessages.Count == batchSize)
                        batchSize = Math.Min(batchSize + stepSize, maxBatchSize);
                    else if (receivedMessages.Count < batchSize / 2)
                        batchSize = Math.Max(batchSize / 2, minBatchSize);
                }
            }
            catch (ServiceBusException ex)
            {
                // A transient error ends the purge quietly and returns the count so far. Any other
                // ServiceBusException reaches the caller.
                if (!ex.IsTransient)
                    throw;
            }

            return messagedDeletedCount;
        }

        /// <summary>
        /// Save (add or update) a Queue
        /// </summary>
        /// <param name="data"></param>
        /// <param name="agentSettingsModel"></param>
        /// <returns></returns>
        public AgentSettingsModel? SaveQueue(Libraries.Agent.Dtos.Actions.ActionPostRequestDto data, AgentSettingsModel agentSettingsModel)
        {
            // Locate the Service Bus configuration
            var locateResult = LocateServiceBusOptionAndManagers(data.ApplicationName, agentSettingsModel.Monitoring.ServiceBuses);

            // Bail early, if there is a problem
            if (locateResult.Error != null)
            {
                // A failed lookup returns null and leaves the settings unchanged.
                return null;
            }

            // Throws if the lookup reported no error but still gave no option.
            var sbOption = locateResult.ServiceBusOption ?? throw new ArgumentNullException("ServiceBusOption");

            string namespaceName = locateResult.NamespaceName;

            // The request data is parsed as thresholds. The timespan fields are strings, parsed
            // below.
            var receivedData = (QueueThresholds?)JsonConvert.DeserializeObject<QueueThresholds>(data.Data);

            // Update the existing setting if exists
            var specificQueue = sbOption.SpecificQueues.FirstOrDefault(q => _messageQueueHelper.Compare(q.QueueName, data.ResourceName) &&
            _messageQueueHelper.Compare(q.ServiceBusName, namespaceName));

            // An entry matching both queue name and namespace is updated in place. Otherwise a new
            // entry is added, so one queue in one namespace gets at most one entry from this
            // method.
            if (specificQueue != null)
            {
                // The name is overwritten with the request's spelling of the queue name.
                specificQueue.QueueName = data.ResourceName;
                specificQueue.Description = receivedData.Description;
                specificQueue.DeleteMessageOnResubmit = receivedData.DeleteMessageOnResubmit;
                // TimeSpan.Parse throws on text it cannot parse. A bad value stops the save
                // partway, with earlier fields already changed.
                specificQueue.WarningTimeSpan = TimeSpan.Parse(receivedData.WarningTimeSpan);
                specificQueue.ErrorTimeSpan = TimeSpan.Parse(receivedData.ErrorTimeSpan);
                specificQueue.WarningLimit = receivedData.WarningLimit;
                specificQueue.ErrorLimit = receivedData.ErrorLimit;
                specificQueue.WarningQuota = receivedData.WarningQuota;
                specificQueue.ErrorQuota = receivedData.ErrorQuota;
                specificQueue.EvaluationType = receivedData.EvaluationType;
                specificQueue.IgnoreDateTimeUtc = receivedData.IgnoreDateTimeUtc;
            }
            else
            {
                // Add a new
                sbOption.SpecificQueues.Add(new SpecificQueue
                {

                    QueueName = data.ResourceName,
                    ServiceBusName = namespaceName,
                    Description = receivedData.Description,
                    DeleteMessageOnResubmit = receivedData.DeleteMessageOnResubmit,
                    WarningTimeSpan = TimeSpan.Parse(receivedData.WarningTimeSpan),
                    ErrorTimeSpan = TimeSpan.Parse(receivedData.ErrorTimeSpan),
                    WarningLimit = receivedData.WarningLimit,
                    ErrorLimit = receivedData.ErrorLimit,
                    WarningQuota = receivedData.WarningQuota,
                    ErrorQuota = receivedData.ErrorQuota,
                    EvaluationType = receivedData.EvaluationType,
                    IgnoreDateTimeUtc = receivedData.IgnoreDateTimeUtc,
                });
            }

            // Returns the same settings instance that was passed in, now changed in place.
            return agentSettingsModel;
        }

        #endregion
    }
}
