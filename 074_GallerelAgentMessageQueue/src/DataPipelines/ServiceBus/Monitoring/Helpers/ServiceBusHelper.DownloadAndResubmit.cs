/*
 * Reads Service Bus messages by sequence number and turns them into downloads, loads a single
 * message for repair editing, resubmits messages back to the entity they were dead-lettered from,
 * and empties receivers or every session of an entity. A download finds the namespace settings,
 * splits a topic subscription path when needed, opens a receiver (or one receiver per session),
 * reads the listed messages, disposes the receiver and passes the messages to
 * ActionGetMessageForDownloadAsZip. A resubmit parses the dead-letter source with
 * GetResubmittingDetails, reads the messages through GetServiceBusReceivedMessagesFromEntity,
 * sends copies with SendBatchAsyncToEntityAsync and deletes the originals only if asked. The
 * synchronous methods block on the asynchronous ones with GetAwaiter().GetResult(), so the
 * original exception is rethrown rather than an AggregateException.
 */
using Azure.Messaging.ServiceBus;

using ICSharpCode.SharpZipLib.Zip;

using Newtonsoft.Json;

using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.Logging;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Models.ViewModels;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.MIME;
using Gallerel.Libraries.Agent.Dtos.Diagnostics;

using System.IO.Compression;
using System.Text.RegularExpressions;

using ServiceBusMessage = Azure.Messaging.ServiceBus.ServiceBusMessage;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Helpers
{
    public partial class ServiceBusHelper : IServiceBusHelper
    {
        /// <summary>
        /// Downloads the messages.
        /// </summary>
        /// <param name="resourceName">Name of the area.</param>
        /// <param name="categoryName">Name of the endpoint.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <param name="serviceBusOptions">Config</param>
        /// <param name="downloadProperties">C# version of the transport.</param>
        public virtual Transfer? ServiceBusDownloadMessages(string resourceName, string categoryName, string applicationName, List<ServiceBusOption> serviceBusOptions, DownloadProperties downloadProperties)
        {
            //Locate config values for this entity
            var found = LocateServiceBusOptionAndManagers(applicationName, serviceBusOptions);
            // The namespace settings and namespace name both come from the single lookup above, so
            // every receiver below targets the same namespace.
            var sbOption = found.ServiceBusOption;
            var namespaceNameString = found.NamespaceName;
            // An empty subscription name leaves the receiver addressing a queue; it is only filled
            // in for the topic subscription category.
            var topicSubscriptionName = string.Empty;
            var entityName = resourceName;

            // For topic subscriptions the resource name holds the topic and subscription together,
            // and GetTopicSubscriptionPathName splits it into the entity name and the subscription
            // name used by the receivers.
            if (this._messageQueueHelper.Compare(categoryName, "Service Bus Topic Subscription"))
            {
                string expectedEntityName, expectedTopicSubscriptionName;
                GetTopicSubscriptionPathName(resourceName, out expectedEntityName, out expectedTopicSubscriptionName);
                entityName = expectedEntityName;
                topicSubscriptionName = expectedTopicSubscriptionName;
            }

            // Collects messages from every session in session mode, or holds the single read
            // result otherwise.
            var messages = new List<ServiceBusReceivedMessage>();

            // In session mode each WithSessionIdentifiers entry gets its own session receiver on
            // the active messages, opened for that entry's SessionId and reading only that entry's
            // identifiers.
            if (downloadProperties.UseSession)
            {
                foreach (var session in downloadProperties.WithSessionIdentifiers)
                {
                    // We cant reuse the session here and it needs to be disposed after each use         
                    ServiceBusSessionReceiver sessionMessageReceiver = null;
                    // Disposal sits in finally so the session lock is released even when the read
                    // throws, before the next session is opened.
                    try
                    {
                        sessionMessageReceiver = this.CreateSessionMessageReceiverForSubscriptionType(sbOption,
                                                                            namespaceNameString,
                                                                            ServiceBusResourceMessageType.Active,
                                                                            entityName,
                                                                            topicSubscriptionName, 500, session.SessionId).GetAwaiter().GetResult();

                        // Reads exactly as many messages as the session has identifiers, starting
                        // from the first one, and keeps only scheduled messages when the tab is
                        // "Scheduled"; the identifier list must be non-empty because First()
                        // throws on an empty list.
                        messages.AddRange(this.ReadServiceBusReceivedMessages(sessionMessageReceiver, session.Identifiers, downloadProperties.Tab == "Scheduled", batchAmount: session.Identifiers.Count, startSequenceNumber: session.Identifiers.First()));
                    }
                    finally
                    {
                        if (sessionMessageReceiver != null)
                        {
                            sessionMessageReceiver.DisposeAsync().GetAwaiter().GetResult();
                        }
                    }
                }
            }
            else
            {
                // Without sessions one receiver serves the whole request, and its message type
                // comes from the tab name.
                ServiceBusReceiver? messageReceiver = null;
                try
                {
                    // Identifiers arrive as strings; a non-numeric one makes long.Parse throw
                    // before any receiver exists, so the finally block then finds null and
                    // disposes nothing.
                    var convertSeq = downloadProperties.Identifiers.Select(long.Parse).ToList();
                    messageReceiver = this.CreateMessageReceiverForSubscriptionType(sbOption,
                                                                      namespaceNameString,
                                                                      GetQueueTypeFromTabName(downloadProperties.Tab), entityName,
                                                                      topicSubscriptionName);
                    // Assigns rather than appends, since this branch reads once; the batch size
                    // equals the number of identifiers and the read starts at the first of them.
                    messages = this.ReadServiceBusReceivedMessages(messageReceiver, convertSeq, downloadProperties.Tab == "Scheduled", batchAmount: convertSeq.Count, startSequenceNumber: convertSeq.First());
                }
                finally
                {
                    if (messageReceiver != null)
                    {
                        // The receiver is disposed through DisposeReceiverAsync and blocked on, so
                        // it is closed before the messages are packaged.
                        this.DisposeReceiverAsync(messageReceiver).GetAwaiter().GetResult();
                    }
                }
            }

            // An empty read returns null to the caller instead of reaching
            // ActionGetMessageForDownloadAsZip, which throws on an empty list.
            if (messages is { Count: > 0 })
            {
                return this.ActionGetMessageForDownloadAsZip(messages, downloadProperties.Encoding);
            }
            else
            {
                return null;
            }
        }

        public Transfer ActionGetMessageForDownloadAsZip(List<ServiceBusReceivedMessage> messages, string? encoding = null)
        {

            // Null and empty lists are both rejected with a NullReferenceException carrying a
            // readable message, so callers must check the count first.
            if (messages == null || messages.Count == 0)
            {
                throw new NullReferenceException("No messages found. The messages may have already been consumed, deleted, or are inaccessible.");
            }

            // The content type is octet-stream in every case, because the content is always
            // gzip-compressed bytes, whatever Format says.
            var transfer = new Transfer() { ContentType = "application/octet-stream" };

            // Several messages become a zip archive under a random GUID name; a single message
            // keeps its own body and is named from its MessageId.
            if (messages.Count > 1)
            {
                transfer.Format = FileFormat.ZIP;
                transfer.Name = $"{Guid.NewGuid().ToString()}.zip";
            }
            else
            {
                transfer.Format = FileFormat.RAW;
                transfer.Name = this.FileNameFixChars(messages.First()); //We don't have anything better
            }

            // The gzip stream wraps the memory stream, so everything copied into gz ends up
            // compressed in resultStream.
            using (var resultStream = new System.IO.MemoryStream())
            {
                using (GZipStream gz = new GZipStream(resultStream, CompressionMode.Compress))
                {

                    //Get nice filenames
                    if (messages.Count > 1)
                    {
                        // MessagePackageStream returns the zip archive rewound to position 0,
                        // which CopyTo needs because it reads from the current position.
                        using (var stream = MessagePackageStream(messages, encoding))
                        {
                            this.CopyTo(stream, gz);
                        }
                    }
                    else
                    {
                        var message = messages.First(); //We have already checked so we have a valid message
                        // The body bytes are either the raw body or its UTF-8 re-encoding,
                        // depending on the requested encoding.
                        byte[] messageBytes = GetDownloadBodyBytes(message, encoding);

                        using (var stream = new System.IO.MemoryStream(messageBytes))
                        {
                            this.CopyTo(stream, gz);
                        }
                    }
                }

                // The array is taken only after the gzip using block has ended, so the gzip
                // trailer has been written; disposing gz also closes resultStream, but
                // MemoryStream.ToArray still returns the data of a closed stream.
                var compressed = resultStream.ToArray();
                // Size is the compressed length, not the length of the original message bodies.
                transfer.Size = compressed.LongLength;
                transfer.Content = compressed;

            }

            return transfer;
        }

        /// <summary>
        /// Builds a file name from the MessageId, replacing each character that
        /// Path.GetInvalidFileNameChars reports with an underscore and then appending a suffix from
        /// the content type.
        /// </summary>
        private string FileNameFixChars(ServiceBusReceivedMessage message)
        {
            // For example, a MessageId "a/b" with no content type becomes "a_b.out", since '/' is
            // invalid in file names on every platform.
            string retFile = message.MessageId; //We don't have anything better
            //Remove invalid chars for filenames
            foreach (char item in Path.GetInvalidFileNameChars())
            {
                retFile = retFile.Replace(item, '_');
            }

            retFile += this.Suffix(message.ContentType);

            return retFile;
        }

        /// <summary>
        /// Returns the suffix with its leading dot: the suffix mapped from the content type when
        /// there is one, otherwise ".out".
        /// </summary>
        private string Suffix(string? contentType)
        {
            string fileSuffix = null;

            if (!string.IsNullOrWhiteSpace(contentType))
            {
                // Only a non-blank content type is looked up; a blank or null one goes straight to
                // the fallback below.
                fileSuffix = Gallerel.Libraries.Common.MIME.ContentType.GetFileSuffix(contentType);
            }

            // This also covers a content type the lookup returns no suffix for, so the result is
            // never just a bare dot.
            if (string.IsNullOrWhiteSpace(fileSuffix))
            {
                fileSuffix = "out";
            }

            return "." + fileSuffix;
        }

        /// <summary>
        /// Build a new zip archive in memory containing the selected messages.
        /// </summary>
        /// <param name="messages">A list containing the messages to be zipped.</param>
        private MemoryStream MessagePackageStream(List<ServiceBusReceivedMessage> messages, string? encoding = null)
        {
            // The caller owns the returned stream and must dispose it, as
            // ActionGetMessageForDownloadAsZip does with its using block.
            MemoryStream memStream = new MemoryStream();
            ZipOutputStream zos = new ZipOutputStream(memStream);
            foreach (ServiceBusReceivedMessage message in messages)
            {
                // Each message becomes one entry named like a single-message download and dated
                // with its enqueued time; DateTimeOffset.DateTime drops the offset, so the entry
                // carries the clock time as stored.
                ZipEntry entry = new ZipEntry(this.FileNameFixChars(message) ?? "")
                {
                    DateTime = message.EnqueuedTime.DateTime
                };

                // Bodies are converted before being written, so archive entries and single
                // downloads follow the same encoding rule.
                byte[] ms = GetDownloadBodyBytes(message, encoding);

                // PutNextEntry must come before Write and CloseEntry must follow it, so each body
                // lands inside its own entry.
                zos.PutNextEntry(entry);


                zos.Write(ms, 0, ms.Length);
                zos.CloseEntry();
            }
            // Turning off stream ownership before Close lets the zip writer finish the archive
            // without closing memStream, which is still read afterwards.
            zos.IsStreamOwner = false;
            zos.Close();
            // Rewinds the archive so the caller's copy starts at its first byte rather than at the
            // end where writing stopped.
            memStream.Position = 0;
            return memStream;
        }

        /// <summary>
        /// With no encoding the stored body bytes are returned unchanged; otherwise they are
        /// decoded with the named encoding and re-encoded as UTF-8, so the download is always UTF-8
        /// when an encoding is given.
        /// </summary>
        private static byte[] GetDownloadBodyBytes(ServiceBusReceivedMessage message, string? encoding)
        {
            var bodyBytes = message.Body.ToArray();

            if (string.IsNullOrWhiteSpace(encoding))
            {
                return bodyBytes;
            }

            var sourceEncoding = EncodingHelper.ResolveEncoding(encoding, false);
            var convertedText = sourceEncoding.GetString(bodyBytes);

            return System.Text.Encoding.UTF8.GetBytes(convertedText);
        }

        /// <summary>
        /// Copies from the source's current position to its end in 4096-byte chunks, stopping when
        /// Read returns 0; it neither rewinds nor flushes either stream.
        /// </summary>
        private void CopyTo(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }

        /// <summary>
        /// Loads one message for editing: it decodes the names, parses the identifier as
        /// URL-encoded JSON describing the tab, sequence numbers and encoding, reads the message
        /// and wraps it with the resubmit setting.
        /// </summary>
        public RepairMessageViewModel? ServiceBusRepairMessages(string resourceName, string applicationName, string categoryName, string identifier, LocateServiceBusResult locateResult)
        {
            var sbOption = locateResult.ServiceBusOption;

            // The names are passed by ref and decoded in place, so the category check and entity
            // names below use the decoded values.
            this._messageQueueHelper.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
            // Backslashes are doubled before decoding and parsing so that, inside JSON string
            // values, each is read as a literal backslash rather than the start of an escape.
            identifier = identifier.Replace("\\", "\\\\");
            EditMessageProperties sp = JsonConvert.DeserializeObject<EditMessageProperties>(this._messageQueueHelper.UrlEncodedToString(identifier),
              new JsonSerializerSettings() { MissingMemberHandling = MissingMemberHandling.Ignore })!;

            string entityName = resourceName;
            string? topicSubscriptionNameName = null;
            // Same topic subscription split as the download path; for queues the subscription name
            // stays null.
            if (this._messageQueueHelper.Compare(categoryName, "Service Bus Topic Subscription"))
            {
                string expectedEntityName, expectedTopicSubscriptionName;
                GetTopicSubscriptionPathName(resourceName, out expectedEntityName, out expectedTopicSubscriptionName);
                entityName = expectedEntityName;
                topicSubscriptionNameName = expectedTopicSubscriptionName;

            }

            ServiceBusReceiver messageReceiver = null;
            List<ServiceBusReceivedMessage> messages = null;
            try
            {
                messageReceiver = this.CreateMessageReceiverForSubscriptionType(sbOption, locateResult.NamespaceName,
                                                                  GetQueueTypeFromTabName(sp.Tab), entityName,
                                                                  topicSubscriptionNameName);
                // The read uses the sequence numbers from the parsed JSON and starts at the first
                // one, so that list must contain at least one value.
                messages = this.ReadServiceBusReceivedMessages(messageReceiver, sp.Identifiers, startSequenceNumber: sp.Identifiers.First());
            }
            finally
            {
                if (messageReceiver != null)
                {
                    this.DisposeReceiverAsync(messageReceiver).GetAwaiter().GetResult();
                }
            }


            // Only the first message read is wrapped, and it is flagged as dead-lettered when the
            // tab maps to the dead-letter type.
            var repairMessage = new RepairMessageViewModel(new Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.ServiceBusMessage(messages.First(), GetQueueTypeFromTabName(sp.Tab) == ServiceBusResourceMessageType.DeadLetter))
            {
                // Whether resubmitting deletes the original comes from configuration for this
                // exact entity and namespace, not from the request.
                DeleteOnResubmit = GetDeleteMessageOnResubmit(sbOption, locateResult.NamespaceName, entityName,
                                                             topicSubscriptionNameName)
            };

            // When an encoding is given, the editable body is converted to UTF-8 by the same rule
            // as downloads.
            if (!string.IsNullOrWhiteSpace(sp.Encoding))
            {
                var byteEncoding = EncodingHelper.ResolveEncoding(sp.Encoding, false);
                repairMessage.Body = System.Text.Encoding.UTF8.GetBytes(byteEncoding.GetString(repairMessage.Body));

            }

            return repairMessage;
        }



        /// <summary>
        /// Looks up the delete-on-resubmit flag in configuration, matching names through
        /// Strings.Compare, and returns false when no entry matches.
        /// </summary>
        private bool GetDeleteMessageOnResubmit(ServiceBusOption sbOption, string namespaceName, string entityName, string? subscriptionName = null)
        {
            if (!string.IsNullOrWhiteSpace(subscriptionName))
            {
                // For a subscription the topic is matched by entity name and namespace, then the
                // subscription inside it by name and namespace.
                var specificTopic = sbOption.SpecificTopics.FirstOrDefault(q =>
                 Strings.Compare(q.TopicName, entityName) &&
                 Strings.Compare(q.ServiceBusName, namespaceName));

                if (specificTopic != null)
                {
                    var specificTopicSubscription = specificTopic.SpecificTopicSubscriptions.FirstOrDefault(s =>
                        Strings.Compare(s.SubscriptionName, subscriptionName) &&
                        Strings.Compare(s.ServiceBusName, namespaceName));
                    // Once the topic matches, its subscription entry decides alone; a missing
                    // subscription gives false with no fall back to the queue list.
                    return specificTopicSubscription?.DeleteMessageOnResubmit ?? false;
                }
            }

            // Queues, and subscriptions whose topic is not configured, are looked up among the
            // specific queues by entity name and namespace.
            var specificQueue = sbOption.SpecificQueues.FirstOrDefault(q =>
                 Strings.Compare(q.QueueName, entityName) &&
                 Strings.Compare(q.ServiceBusName, namespaceName));

            return specificQueue != null ? specificQueue.DeleteMessageOnResubmit : false;
        }

        /// <summary>
        /// Sends copies of the chosen messages back to the entity named in the dead-letter source,
        /// then deletes the originals when the options ask for it, and returns the resource name
        /// unchanged.
        /// </summary>
        public string ResubmitMessageToDeadLetteredSource(string resourceName, string categoryName, string resourceGroup,
                                                                               string namespaceName, ServiceBusOption sbOption, ResubmitOptions resubmitOptions)
        {
            // The dead-letter source decides whether the target is a queue or the topic of a
            // subscription, and supplies the entity to send to.
            var deadLetterSource = this.GetResubmittingDetails(resubmitOptions.DeadLetterSource);
            switch (deadLetterSource.resourceType)
            {
                // For a queue target the messages are always read from the dead-letter sub-queue,
                // whatever the tab says.
                case ServiceBusResourceType.Queue:
                    {
                        // The category says how to read the source: a queue uses the resource name
                        // directly, a topic subscription is split first; any other category does
                        // nothing.
                        if (Strings.Compare(categoryName, "Service Bus Queue", ignoreCase: true))
                        {
                            var fromEntityFrom = GetServiceBusReceivedMessagesFromEntity(sbOption,
                                                                                         resourceGroup, namespaceName, resourceName, null,
                                                                                         ServiceBusResourceMessageType.DeadLetter, resubmitOptions.Identifiers);

                            // Deletion below runs only after this send completes, because a failed
                            // send rethrows and skips it, so originals are not removed when their
                            // copies were not sent.
                            SendBatchAsyncToEntityAsync(sbOption, namespaceName, deadLetterSource.entityName, fromEntityFrom.messages, resubmitOptions.DeadLetterSource).GetAwaiter().GetResult();

                            if (resubmitOptions.DeleteMessageOnResubmit)
                            {
                                this.DeleteMessages(sbOption, resubmitOptions, namespaceName, resourceName);
                            }
                        }
                        else if (Strings.Compare(categoryName, "Service Bus Topic Subscription", ignoreCase: true))
                        {
                            string entityName, topicSubscriptionName;
                            // The resource name is split so reading targets the topic's
                            // subscription, while the copies still go to the entity from the
                            // dead-letter source.
                            GetTopicSubscriptionPathName(resourceName, out entityName, out topicSubscriptionName);

                            var fromEntityFrom = GetServiceBusReceivedMessagesFromEntity(sbOption,
                                                                                         resourceGroup, namespaceName, entityName, topicSubscriptionName,
                                                                                        ServiceBusResourceMessageType.DeadLetter, resubmitOptions.Identifiers);

                            SendBatchAsyncToEntityAsync(sbOption, namespaceName, deadLetterSource.entityName, fromEntityFrom.messages, resubmitOptions.DeadLetterSource).GetAwaiter().GetResult();

                            if (resubmitOptions.DeleteMessageOnResubmit)
                            {
                                this.DeleteMessages(sbOption, resubmitOptions, namespaceName, entityName, topicSubscriptionName);
                            }
                        }

                        break;
                    }
                // For a topic target the sub-queue to read comes from the tab, so active or
                // scheduled messages can be resubmitted as well as dead-lettered ones.
                case ServiceBusResourceType.Topic:
                    {
                        if (Strings.Compare(categoryName, "Service Bus Queue", ignoreCase: true))
                        {
                            var fromEntityFrom = GetServiceBusReceivedMessagesFromEntity(sbOption,
                                                                                         resourceGroup, namespaceName,
                                                                                         resourceName, null,
                                                                                         GetQueueTypeFromTabName(resubmitOptions.Tab), resubmitOptions.Identifiers);

                            // The copies go to the topic named in the source, since the regex in
                            // GetResubmittingDetails keeps only the part before "/Subscriptions/".
                            SendBatchAsyncToEntityAsync(sbOption, namespaceName, deadLetterSource.entityName, fromEntityFrom.messages, resubmitOptions.DeadLetterSource).GetAwaiter().GetResult();

                            if (resubmitOptions.DeleteMessageOnResubmit)
                            {
                                this.DeleteMessages(sbOption, resubmitOptions, namespaceName, resourceName);
                            }
                        }
                        else if (Strings.Compare(categoryName, "Service Bus Topic Subscription", ignoreCase: true))
                        {
                            string entityName, topicSubscriptionName;
                            GetTopicSubscriptionPathName(resourceName, out entityName, out topicSubscriptionName);

                            var fromEntityFrom = GetServiceBusReceivedMessagesFromEntity(sbOption,
                                                                                        resourceGroup, namespaceName,
                                                                                        entityName, topicSubscriptionName,
                                                                                         GetQueueTypeFromTabName(resubmitOptions.Tab), resubmitOptions.Identifiers);

                            // Each copy is tagged with the full dead-letter source path through
                            // the "deadlettersource" application property.
                            SendBatchAsyncToEntityAsync(sbOption, namespaceName, deadLetterSource.entityName, fromEntityFrom.messages, resubmitOptions.DeadLetterSource).GetAwaiter().GetResult();

                            if (resubmitOptions.DeleteMessageOnResubmit)
                            {
                                this.DeleteMessages(sbOption, resubmitOptions, namespaceName, entityName, topicSubscriptionName);
                            }
                        }

                        break;
                    }
            }

            // The returned value is the resource name passed in, whichever branch ran.
            return resourceName;
        }

        /// <summary>
        /// Gets the service bus received messages from entity.
        /// </summary>
        /// <param name="sbOption">The sb option.</param>
        /// <param name="resourceGroup">The resource group.</param>
        /// <param name="namespaceName">Name of the namespace.</param>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="topicSubscriptionName">Name of the topic subscription.</param>
        /// <param name="queueType">Type of the queue.</param>
        public (List<ServiceBusReceivedMessage> messages, MessagesCountOn messagesCountOn) GetServiceBusReceivedMessagesFromEntity(ServiceBusOption sbOption,
                                                                                         string resourceGroup, string namespaceName, string entityName, string? topicSubscriptionName,
                                                                                        ServiceBusResourceMessageType queueType, List<long>? sequenceNumbers = null)
        {


            // Returns the messages read together with the entity's message counts, so callers get
            // the counts even when nothing was read.
            var messages = new List<ServiceBusReceivedMessage>();
            ServiceBusReceiver messageReceiver = null;
            // The counts are fetched before the try block, so if this call throws no receiver is
            // created.
            var countOnEntity = this.GetMessageCountInfoFromEntity(sbOption, namespaceName, entityName, topicSubscriptionName);
            try
            {
                messageReceiver = this.CreateMessageReceiverForSubscriptionType(sbOption,
                                                                  namespaceName,
                                                                  queueType, entityName,
                                                                  topicSubscriptionName, 500);

                // Each message type is read only when its count is above zero, which skips the
                // read entirely on an empty sub-queue and returns an empty list.
                if (queueType == ServiceBusResourceMessageType.DeadLetter)
                {
                    if (countOnEntity.CountDeadLetter > 0)
                    {
                        messages.AddRange(this.ReadServiceBusReceivedMessages(messageReceiver, sequenceNumbers, batchAmount: 1000));
                    }
                }
                else if (queueType == ServiceBusResourceMessageType.Scheduled)
                {
                    if (countOnEntity.CountScheduled > 0)
                    {
                        // Scheduled messages use the scheduled-only read; dead-letter and active
                        // reads rely on the receiver created for that type.
                        messages.AddRange(this.ReadServiceBusReceivedMessages(messageReceiver, sequenceNumbers, scheduledOnly: true, batchAmount: 1000));
                    }
                }
                else
                {
                    if (countOnEntity.CountActive > 0)
                    {
                        messages.AddRange(this.ReadServiceBusReceivedMessages(messageReceiver, sequenceNumbers, batchAmount: 1000));
                    }
                }
            }
            finally
            {
                // The receiver is disposed whether or not the read throws, and the counts are
                // returned only when no exception escaped.
                if (messageReceiver != null)
                {
                    this.DisposeReceiverAsync(messageReceiver).GetAwaiter().GetResult();
                }
            }


            return (messages, countOnEntity);
        }


        /// <summary>
        /// Sends the messages in batch.
        /// </summary>
        /// <param name="sbOption">The sb option.</param>
        /// <param name="namespacename">The namespacename.</param>
        /// <param name="targetEntityName">Name of the target entity.</param>
        /// <param name="messages">The messages.</param>
        /// <param name="deadLetterSource">The dead letter source.</param>
        public async Task<List<long>> SendBatchAsyncToEntityAsync(ServiceBusOption sbOption, string namespacename,
                                                           string targetEntityName, List<ServiceBusReceivedMessage>? messages = null, string? deadLetterSource = null)
        {
            // Returns the sequence numbers of the original messages in the order they were added
            // to batches; null or empty input returns an empty list without opening a client.
            var result = new List<long>();
            if (messages == null || messages.Count == 0)
            {
                return result;
            }

            ServiceBusSender sender = null;
            ServiceBusClient client = null;
            try
            {
                // A new client and sender are created for each call and disposed in finally, the
                // sender before the client.
                client = this.CreateServiceBusClient(sbOption, namespacename);
                sender = client.CreateSender(targetEntityName);

                // Batches are size-limited by the service; the loop fills one batch and sends it
                // whenever the next message does not fit.
                ServiceBusMessageBatch currentBatch = await sender.CreateMessageBatchAsync();

                foreach (ServiceBusReceivedMessage originalMessage in messages)
                {
                    var message = new ServiceBusMessage(originalMessage); //Copy...a copy...a
                    // The tag is added only when a source is given and the message does not
                    // already carry the key, so an earlier dead-letter source value is kept.
                    this.SetCustomMessageProperties(message, "deadlettersource", deadLetterSource);

                    // ReSharper disable once AssignNullToNotNullAttribute
                    // ReSharper disable once AssignNullToNotNullAttribute
                    if (!currentBatch.TryAddMessage(message))
                    {
                        // The batch is full - we send it and create a new one.
                        await sender.SendMessagesAsync(currentBatch);
                        // A fresh batch is created after each send, so the message that did not
                        // fit is retried against an empty batch.
                        currentBatch = await sender.CreateMessageBatchAsync();

                        // now - finaly add the message that failed the first time!
                        // ReSharper disable once AssignNullToNotNullAttribute
                        if (!currentBatch.TryAddMessage(message))
                        {
                            // A message that does not fit even in an empty batch stops the whole
                            // call; batches already sent are not undone.
                            throw new InvalidOperationException($"Message with sequence number {originalMessage.SequenceNumber} is too large to fit in a batch.");
                        }
                    }

                    // The sequence number is recorded when the message joins a batch, before that
                    // batch is sent; the list is returned only if every send succeeds.
                    result.Add(originalMessage.SequenceNumber);
                }

                // The last, partly filled batch is sent here; skipping it when empty avoids a send
                // with no messages.
                if (currentBatch.Count > 0)
                {
                    await sender.SendMessagesAsync(currentBatch);
                }
            }
            catch (Exception ex)
            {
                // Send failures are logged and rethrown to the caller.
                this._logger.LogError(ex, "There is a problem sending a batch to namespace: '{Namespace}', entity: '{Entity}'",
                    LogSanitizer.SanitizeForHtmlLogging(namespacename, 0), LogSanitizer.SanitizeForHtmlLogging(targetEntityName, 0));
                // The exception is rethrown after logging with sanitized names, so callers such as
                // the resubmit method see the original failure.
                throw;
            }
            finally
            {
                if (sender != null)
                {
                    await sender.DisposeAsync();
                }

                if (client != null)
                {
                    await client.DisposeAsync();
                }
            }

            return result;
        }



        /// <summary>
        /// Sets the custom message properties.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentNullException">Custom property key can't be empty</exception>
        public void SetCustomMessageProperties(ServiceBusMessage message, string key, string? value)
        {
            // Both null and empty keys are rejected; whitespace keys pass this check.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("Custom property key can't be empty");
            }

            // Blank values are skipped and existing keys are never overwritten, so the first value
            // set for a key stays.
            if (!string.IsNullOrWhiteSpace(value) && !message.ApplicationProperties.ContainsKey(key))
            {
                message.ApplicationProperties.Add(key, value);
            }
        }

        /// <summary>
        /// Returns the part before "/Subscriptions/" as a topic, or the whole string as a queue.
        /// For example "orders/Subscriptions/audit" gives ("orders", Topic) and "orders" gives
        /// ("orders", Queue).
        /// </summary>
        public (string entityName, ServiceBusResourceType resourceType) GetResubmittingDetails(string deadLetterSource)
        {
            // Use a Regex to check for '(.+)/(Subscriptions)/(.+)'
            var subscriptionPathRegex = @"(.+)\/(Subscriptions)\/(.+)";
            // The match is case-sensitive with a ten-second timeout, so
            // "orders/subscriptions/audit" is treated as a queue named by the whole string; the
            // greedy first group takes everything up to the last "/Subscriptions/".
            var subscriptionRegexMatch = Regex.Match(deadLetterSource, subscriptionPathRegex, RegexOptions.None, TimeSpan.FromSeconds(10));

            var entityName = deadLetterSource;
            ServiceBusResourceType resourceType = ServiceBusResourceType.Queue;

            if (subscriptionRegexMatch.Success)
            {
                entityName = subscriptionRegexMatch.Groups[1].Value;
                resourceType = ServiceBusResourceType.Topic;
            }

            return (entityName: entityName, resourceType: resourceType);
        }

        /// <summary>
        /// Accepts sessions one after another in receive-and-delete mode and empties each with
        /// Purge, until no further session can be accepted, then returns the total number of
        /// messages removed.
        /// </summary>
        public async Task<long> PurgeAllSessions(ServiceBusOption sbOption, string namespaceName, string entityName, string? topicSubscriptionName = null)
        {
            long totalMessagesDeleted = 0;
            // Each accept attempt gets its own five-second token; when it cancels, the loop treats
            // that as having run out of sessions.
            TimeSpan acceptSessionTimeout = TimeSpan.FromSeconds(5);

            ServiceBusClient? client = null;
            try
            {
                client = this.CreateServiceBusClient(sbOption, namespaceName);

                while (true)
                {
                    ServiceBusSessionReceiver? sessionReceiver = null;
                    try
                    {
                        // Receive-and-delete removes messages as they are received, so Purge never
                        // needs to complete them for these receivers.
                        var sessionReceiverOptions = new ServiceBusSessionReceiverOptions
                        {
                            PrefetchCount = 500,
                            ReceiveMode = ServiceBusReceiveMode.ReceiveAndDelete,
                            //Add unique GallerelAgent-id to avoid conflicts with other agents
                            Identifier = $"GallerelAgent_{Guid.NewGuid()}"
                        };

                        try
                        {
                            // A subscription name selects the topic subscription overload;
                            // otherwise the entity is accepted as a queue.
                            if (!string.IsNullOrWhiteSpace(topicSubscriptionName))
                            {
                                using var cts = new CancellationTokenSource(acceptSessionTimeout);
                                sessionReceiver = await client.AcceptNextSessionAsync(entityName, topicSubscriptionName, sessionReceiverOptions, cts.Token);
                            }
                            else
                            {
                                using var cts = new CancellationTokenSource(acceptSessionTimeout);
                                sessionReceiver = await client.AcceptNextSessionAsync(entityName, sessionReceiverOptions, cts.Token);
                            }

                            // Purge all messages from this session
                            if (sessionReceiver != null)
                            {
                                // Counts from each session are added up; an exception from Purge
                                // other than those caught below leaves the loop and reaches the
                                // outer finally.
                                totalMessagesDeleted += await this.Purge(sessionReceiver);
                            }
                            else
                            {
                                // A null receiver also ends the loop, as no session was handed
                                // out.
                                break;
                            }
                        }
                        catch (ServiceBusException ex) when (ex.Reason == ServiceBusFailureReason.SessionCannotBeLocked)
                        {
                            // No more sessions can be locked
                            break;
                        }
                        catch (InvalidOperationException)
                        {
                            // Can happen when no more sessions are available
                            break;
                        }
                        catch (TaskCanceledException)
                        {
                            // Can happen when no more sessions are available
                            break;
                        }
                    }
                    finally
                    {
                        // Clearing the session state and disposing run after every attempt; a
                        // failure there is only logged, so the loop still moves on to the next
                        // session.
                        if (sessionReceiver != null)
                        {
                            try
                            {
                                await sessionReceiver.SetSessionStateAsync(null);
                                await sessionReceiver.DisposeAsync();
                            }
                            catch (Exception sessionReceiverEx)
                            {
                                this._logger.LogWarning(sessionReceiverEx, "Exception during sessionReceiver.DisposeAsync(): " + sessionReceiverEx.Message);
                            }
                        }
                        // Reset so the next pass of the loop starts with no receiver from the
                        // previous session.
                        sessionReceiver = null;
                    }
                }
            }
            finally
            {
                // The client is disposed even when an exception escapes the loop, followed by a
                // 250 ms pause before returning.
                if (client != null)
                {
                    await client.DisposeAsync();
                    //Make sure the client is disposed before continuing, wait at least 250ms
                    await Task.Delay(250);
                }
            }

            return totalMessagesDeleted;
        }


        /// <summary>
        /// Receives messages in batches until a receive returns none within 500 ms, completing them
        /// in peek-lock mode, and returns how many were received.
        /// </summary>
        public async Task<long> Purge(ServiceBusReceiver receiver)
        {
            long messagedDeletedCount = 0;

            try
            {
                // Batch size adapts: a full batch raises it by 50 up to 1000, while fewer than
                // half the requested messages halves it, down to 1.
                int batchSize = 10;       // Start with 10
                int maxBatchSize = 1000;  // Cap at 1000 per request
                int minBatchSize = 1;     // Don't go below 1
                int stepSize = 50;       // How much to adjust each time   

                // Since the size never drops below 1, the loop ends only through the empty-receive
                // break or an exception.
                while (batchSize > 0)
                {
                    var receivedMessages = await receiver.ReceiveMessagesAsync(batchSize, TimeSpan.FromMilliseconds(500));

                    if (receivedMessages.Count == 0)
                    {
                        break;
                    }

                    // In peek-lock mode each message must be completed to be removed; the
                    // completions run concurrently and are awaited together before the next
                    // receive.
                    if (receiver.ReceiveMode == ServiceBusReceiveMode.PeekLock)
                    {
                        var completionTasks = new List<Task>();
                        foreach (var message in receivedMessages)
                        {
                            completionTasks.Add(receiver.CompleteMessageAsync(message));
                        }
                        await Task.WhenAll(completionTasks);
                    }

                    // Every received message is counted, whether it was completed here or already
                    // removed by receive-and-delete mode.
                    messagedDeletedCount = messagedDeletedCount + receivedMessages.Count;

                    // Adjust batch size dynamically
                    if (receivedMessages.Count == batchSize)
                    {
                        // For example 10 received out of 10 makes the next request 60, then 110
                        // and so on, capped at 1000.
                        batchSize = Math.Min(batchSize + stepSize, maxBatchSize);  // Ramp up
                    }
                    else if (receivedMessages.Count < batchSize / 2)
                    {
                        // For example 20 received out of 60 is below 30, so the next request is
                        // 30; 40 out of 60 leaves the size at 60.
                        batchSize = Math.Max(batchSize / 2, minBatchSize);  // Back off
                    }
                }
            }
            catch (ServiceBusException sbe)
            {
                // Transient Service Bus errors end the purge quietly and return the count so far;
                // non-transient ones are rethrown, and other exception types are not caught here.
                if (sbe.IsTransient == false)
                {
                    throw;
                }
            }

            return messagedDeletedCount;
        }
    }
}
