/*
 * Connects to an ActiveMQ broker through NMS, opening and disposing one connection and session
 * within each call. Queue monitoring first runs EnumerateQueues, which collects queue names from
 * the queue advisory topic and browses each queue for its count and oldest timestamp.
 * ConvertQueuesToResources then rates those details into one resource per queue. The message
 * actions post a text message from a JSON body, list browsed messages converted to QueueMessage,
 * and consume chosen messages through a selector on the message id. Browse is the shared read path
 * for listing and monitoring, so neither of them removes messages.
 */
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.ActiveMQ.Commands;
using Apache.NMS.Util;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Base.Helper;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data;
using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;
using Gallerel.MonitoringAgent.MessageQueue.Models.Data;
using QueueMessage = Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data.QueueMessage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Gallerel.MonitoringAgent.MessageQueue.ActiveMQ.Helpers
{
    /// <summary>
    /// Reads an ActiveMQ broker through NMS: lists its queues from the queue advisory topic, browses
    /// each queue for its depth and the age of its oldest message, and sends, reads and removes
    /// messages for the message actions.
    /// </summary>
    public class ActiveMQHelper : QueueEvaluationHelper
    {
        /// <summary>
        /// The advisory read ends once no message arrives for this long, so each queue listing
        /// spends at least this wait after the last advisory.
        /// </summary>
        private static readonly TimeSpan AdvisoryWait = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Credentials are set on the factory only when UseAuthentication is on; otherwise none are
        /// set.
        /// </summary>
        public static ConnectionFactory CreateConnectionFactory(ActiveMQOption option)
        {
            var factory = new ConnectionFactory(new Uri(option.ConnectionString));
            if (option.UseAuthentication)
            {
                factory.UserName = option.User;
                factory.Password = option.Password;
            }

            return factory;
        }

        /// <summary>
        /// Every queue the broker announces on its queue advisory topic, with the number of messages
        /// a browser sees and the timestamp of the oldest of them (MinValue for an empty queue).
        /// </summary>
        public static List<ActiveMQQueueDetails> EnumerateQueues(ActiveMQOption option)
        {
            var result = new List<ActiveMQQueueDetails>();
            using (var connection = CreateConnectionFactory(option).CreateConnection())
            {
                // The consumer below gets messages only on a started connection, so Start must
                // come before the advisory reads.
                connection.Start();
                using (var session = connection.CreateSession())
                {
                    var names = new List<string>();
                    using (var consumer = session.CreateConsumer(session.GetTopic("ActiveMQ.Advisory.Queue")))
                    {
                        IMessage message;
                        // Drains the advisory topic. Each message carrying a DestinationInfo adds
                        // its queue name once, and a remove operation drops it, so a queue
                        // announced and then removed is left out.
                        while ((message = consumer.Receive(AdvisoryWait)) != null)
                        {
                            if (message is ActiveMQMessage { DataStructure: DestinationInfo info })
                            {
                                if (info.OperationType == DestinationInfo.REMOVE_OPERATION_TYPE)
                                    names.Remove(info.Destination.PhysicalName);
                                else if (!names.Contains(info.Destination.PhysicalName))
                                    names.Add(info.Destination.PhysicalName);
                            }
                        }
                    }

                    // Excluded queues match by name case-insensitively; a null exclusion list
                    // keeps every announced name.
                    foreach (var name in names.Where(n => option.ExcludedQueues == null || !option.ExcludedQueues.Any(e => Strings.Compare(e.Name, n, true))))
                    {
                        // The browser count is the depth, and the smallest NMS timestamp marks the
                        // oldest message; for example, timestamps 10:02, 10:00 and 10:05 give
                        // depth 3 and MinTimestamp 10:00.
                        var timestamps = Browse(session, name).Select(m => m.NMSTimestamp).ToList();
                        // An empty queue gets MinValue, which ConvertQueuesToResources reads as
                        // having no oldest message.
                        result.Add(new ActiveMQQueueDetails
                        {
                            Name = name,
                            DestinationName = "queue://" + name,
                            QueueDepth = timestamps.Count,
                            MinTimestamp = timestamps.Count == 0 ? DateTime.MinValue : timestamps.Min()
                        });
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// One resource per queue, rated against the queue's entry in SpecificQueues or else the
        /// broker's own thresholds.
        /// </summary>
        public static IEnumerable<Resource> ConvertQueuesToResources(ActiveMQOption option, List<ActiveMQQueueDetails> queues, int applicationId)
        {
            var result = new List<Resource>();
            // Sorted by name, so the clash check below runs in a set order against the resources
            // already added.
            foreach (var queue in queues.OrderBy(q => q.Name))
            {
                // A SpecificQueues entry with the queue's name, compared case-insensitively, takes
                // precedence; otherwise the broker option's own thresholds apply, read through its
                // QuotaTimeLimit base.
                QuotaTimeLimit limit = option.SpecificQueues?.FirstOrDefault(q => Strings.Compare(q.Name, queue.Name, true)) ?? (QuotaTimeLimit)option;
                // The MinValue marker of an empty queue is passed as null; any other oldest
                // timestamp is converted to local time before EvaluateMessages rates it with the
                // depth against the limit, using the two log formats.
                var resource = new Resource
                {
                    ApplicationId = applicationId,
                    CategoryId = MessageQueueCategories.ActiveMqQueue,
                    Name = queue.Name,
                    StatusCode = EvaluateMessages(limit, queue.MinTimestamp == DateTime.MinValue ? (DateTime?)null : queue.MinTimestamp.ToLocalTime(), queue.QueueDepth, out var logText,
                        "{0}: the first message on the queue is older than {1}", "{0}: the queue depth is above the threshold of {1} message(s)", limit.EvaluationType)
                };
                resource.LogText = logText;

                // Checks the new name against the names already in the result; when a name comes
                // back, the resource takes it and the description keeps the queue's real name.
                var uniqueName = GetUniqueNameAndCount(result.Select(r => r.Name), resource.Name, out var count);
                if (uniqueName != null)
                {
                    resource.Description = $"Original name is: {resource.Name}. The suffix [{count}] provide uniqueness. Resources must be unique, regardless of the casing.";
                    resource.Name = uniqueName;
                }

                result.Add(resource);
            }

            return result;
        }

        /// <summary>
        /// Sends the text of the post-message data to the queue it names.
        /// </summary>
        public static void SendMessage(ConnectionFactory connectionFactory, DestinationType destinationType, string data)
        {
            // The data must be JSON in the ActiveMQPostMessage shape; a body that names no queue
            // is rejected before any connection is opened.
            var postMessage = JsonConvert.DeserializeObject<ActiveMQPostMessage>(data);
            if (string.IsNullOrEmpty(postMessage?.QueueName))
                throw new ArgumentException("The message to post names no queue");

            using (var connection = connectionFactory.CreateConnection())
            {
                connection.Start();
                using (var session = connection.CreateSession())
                {
                    // SessionUtil resolves the name as a queue or a topic according to
                    // destinationType.
                    var destination = SessionUtil.GetDestination(session, postMessage.QueueName, destinationType);
                    using (var producer = session.CreateProducer(destination))
                    {
                        // A missing message text is sent as an empty text message, and a
                        // correlation id is set only when one is given.
                        var message = session.CreateTextMessage(postMessage.Message ?? string.Empty);
                        if (!string.IsNullOrEmpty(postMessage.CorrelationId))
                            message.NMSCorrelationID = postMessage.CorrelationId;
                        // Each property value is stored in its string form, so typed values reach
                        // the broker as text; a null value stays null.
                        foreach (var property in postMessage.Properties ?? new List<QueueMessageProperty>())
                            message.Properties[property.Key] = property.Value?.ToString();
                        producer.Send(destination, message);
                    }
                }
            }
        }

        /// <summary>
        /// The messages of a queue as a browser sees them, oldest first; with a message id only
        /// that message.
        /// </summary>
        public static List<QueueMessage> GetQueueMessages(ActiveMQOption option, string queueName, string messageId = null)
        {
            using (var connection = CreateConnectionFactory(option).CreateConnection())
            {
                connection.Start();
                using (var session = connection.CreateSession())
                {
                    // The filter runs in memory after browsing the whole queue and compares ids
                    // exactly, so a one-message lookup still reads every message.
                    return Browse(session, queueName)
                        .Where(m => messageId == null || m.NMSMessageId == messageId)
                        .Select(ToQueueMessage).ToList();
                }
            }
        }

        /// <summary>
        /// Consumes the messages with the given ids (a selector on the message id), and returns how
        /// many were removed.
        /// </summary>
        public static int DeleteMessages(ActiveMQOption option, string queueName, IEnumerable<string> messageIds)
        {
            var removed = 0;
            using (var connection = CreateConnectionFactory(option).CreateConnection())
            {
                connection.Start();
                using (var session = connection.CreateSession())
                {
                    // Each id gets its own selector consumer, and a received message is counted.
                    // An id with no match costs the full two-second wait and adds nothing, so a
                    // duplicated id counts once.
                    foreach (var messageId in messageIds)
                    {
                        // Single quotes in the id are doubled so it stays one string literal in
                        // the selector; for example, a'b becomes 'a''b'.
                        using (var consumer = session.CreateConsumerAsync(session.GetQueue(queueName), $"JMSMessageID = '{messageId.Replace("'", "''")}'").GetAwaiter().GetResult())
                        {
                            if (consumer.Receive(TimeSpan.FromSeconds(2)) != null)
                                removed++;
                        }
                    }
                }
            }

            return removed;
        }

        private static List<IMessage> Browse(ISession session, string queueName)
        {
            // A browser reads without consuming, so listing and monitoring leave the queue
            // unchanged.
            using (var browser = session.CreateBrowser(session.GetQueue(queueName)))
            {
                // ToList enumerates the browser before the using block disposes it; a lazy
                // sequence returned from here would be read after the browser is closed.
                return browser.Cast<IMessage>().ToList();
            }
        }

        private static QueueMessage ToQueueMessage(IMessage message)
        {
            // Text messages give their text as UTF-8 bytes and other ActiveMQ messages give their
            // raw content; any other message type gets a null body.
            var body = message is ITextMessage text ? Encoding.UTF8.GetBytes(text.Text ?? string.Empty) : (message as ActiveMQMessage)?.Content;
            // The timestamp is converted to UTC before it becomes a DateTimeOffset, so its offset
            // is zero.
            var result = new QueueMessage
            {
                MessageId = message.NMSMessageId,
                CorrelationId = message.NMSCorrelationID,
                Priority = (int)message.NMSPriority,
                Persistent = message.NMSDeliveryMode == MsgDeliveryMode.Persistent,
                ReplyTo = (message.NMSReplyTo as ActiveMQDestination)?.PhysicalName,
                Type = message.NMSType,
                Timestamp = new DateTimeOffset(message.NMSTimestamp.ToUniversalTime()),
                Body = body
            };
            // Properties are copied one key at a time, with their values as read from the message.
            foreach (string key in message.Properties.Keys)
                result.Properties.Add(new QueueMessageProperty { Key = key, Value = message.Properties[key] });

            return result;
        }
    }

    /// <summary>
    /// The body of the PostMessage action for an ActiveMQ queue.
    /// </summary>
    public class ActiveMQPostMessage
    {
        /// <summary>
        /// The JSON names of the post body, for example
        /// {"queueName":"orders","message":"hello","correlationId":"c1"}.
        /// </summary>
        [JsonProperty("queueName")]
        public string QueueName { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("correlationId")]
        public string CorrelationId { get; set; }

        [JsonProperty("properties")]
        public List<QueueMessageProperty> Properties { get; set; }
    }
}
