/*
 * Lists an ActiveMQ broker's queues and measures each one without consuming its messages.
 * GetQueuesAsync reads the queue advisory topic until no message arrives for 200 ms, which builds
 * the set of queue names. It then passes that set through FilterQueues and browses each remaining
 * queue for message timestamps. ConstructQueueDetails turns those timestamps into a depth and an
 * oldest time. The connection, session and consumer are disposed when the method returns.
 */
using Apache.NMS;
using Apache.NMS.ActiveMQ;
using Apache.NMS.ActiveMQ.Commands;
using Apache.NMS.Util;
using Gallerel.Agent.MessageQueue.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Services;

public class ActiveMqConnectionService(
    TimeProvider timeProvider,
    MessageQueueHelper messageQueueHelper
) : IActiveMqConnectionService
{
    private readonly TimeProvider _timeProvider = timeProvider;
    private readonly MessageQueueHelper _messageQueueHelper = messageQueueHelper;

    public async Task<List<ActiveMQQueueDetails>> GetQueuesAsync(ActiveMqBroker broker, CancellationToken ct)
    {
        // https://activemq.apache.org/components/nms/nms
        // Helpful overview of ActiveMQ Advisory Topics: https://activemq.apache.org/components/classic/documentation/advisory-message

        // Create a factory and connection
        var factory = new ConnectionFactory(new Uri(broker.ConnectionString))
        {
            UserName = broker.UseAuthentication ? broker.User : null,
            Password = broker.UseAuthentication ? broker.Password : null
        };

        using IConnection connection = factory.CreateConnection();
        // The connection must be started before the consumer can receive any messages.
        connection.Start();
        using Apache.NMS.ISession session = connection.CreateSession();

        // Listen to advisory topic for queues
        IDestination advisoryTopic = session.GetTopic("ActiveMQ.Advisory.Queue");

        using IMessageConsumer consumer = session.CreateConsumer(advisoryTopic);

        // Collect queue names from advisory messages
        List<string> queueNames = [];

        IMessage? message;
        // Receive returns null after 200 ms without a message, so the loop ends at the first such
        // gap.
        while ((message = consumer.Receive(TimeSpan.FromMilliseconds(200))) is not null)
        {
            // ActiveMQ JMS messages are typically ActiveMQMessage instances
            if (message is ActiveMQMessage amqMsg)
            {
                // Advisory messages usually have DataStructure as Apache.NMS.ActiveMQ.Commands.DestinationInfo
                if (amqMsg.DataStructure is Apache.NMS.ActiveMQ.Commands.DestinationInfo dest)
                {
                    var name = dest.Destination.PhysicalName;
                    // A remove advisory drops the name and any other operation adds it once, so
                    // the list holds no duplicates.
                    if (dest.OperationType == Apache.NMS.ActiveMQ.Commands.DestinationInfo.REMOVE_OPERATION_TYPE)
                    {
                        queueNames.Remove(name);
                    }
                    else if (!queueNames.Contains(name))
                    {
                        queueNames.Add(name);
                    }
                }
            }
        }

        // Filter queues by exclusion patterns
        queueNames = FilterQueues(queueNames, broker);

        List<ActiveMQQueueDetails> returnList = [];

        foreach (string name in queueNames)
        {
            // Cancellation stops browsing and returns the details gathered so far rather than
            // throwing.
            if (ct.IsCancellationRequested) break;

            // Check if queue still exists and enumerate messages in it
            IDestination destination = SessionUtil.GetDestination(session, name);
            // Topic destinations are skipped, and anything else is treated as a queue.
            if (destination is not ITopic)
            {
                var queue = (IQueue)destination;
                // A browser reads messages without removing them from the queue.
                using var browser = session.CreateBrowser(queue);
                var enumerator = browser.GetEnumerator();
                List<DateTime> timestamps = [];
                while (enumerator.MoveNext())
                {
                    var msg = (IMessage)enumerator.Current;
                    if (msg != null)
                    {
                        timestamps.Add(msg.NMSTimestamp);
                    }
                }
                returnList.Add(ConstructQueueDetails(name, timestamps));
            }
        }

        // All the work above is synchronous, so the result is wrapped in an already completed
        // task.
        return await Task.FromResult(returnList);
    }

    /// <summary>
    /// Keeps names that match no excluded queue name exactly and no exclude filter, sorted with the
    /// default string comparer.
    /// </summary>
    public List<string> FilterQueues(IEnumerable<string> queues, ActiveMqBroker broker)
    {
        return [.. queues
            .Where(queue =>
                // Check exclude queue
                !broker.ExcludedQueues.Any(excludeQueue => excludeQueue.Name == queue) &&

                // Check exclude filters
                !_messageQueueHelper.EvaluateExcludeFilters(queue, broker.ExcludeFilters)
            )
            .OrderBy(q => q)];
    }

    /// <summary>
    /// Counts the timestamps and keeps the earliest, converting Local times to UTC and leaving Utc
    /// and Unspecified ones as they are. For 10:05 and 10:01 UTC the depth is 2 and MinTimestamp is
    /// 10:01. With no messages the depth is 0 and MinTimestamp is DateTime.MinValue, because the
    /// DateTime.MaxValue start value is never replaced.
    /// </summary>
    public static ActiveMQQueueDetails ConstructQueueDetails(string queueName, IEnumerable<DateTime> messageTimestamps)
    {
        long count = 0;
        var oldestTimestamp = DateTime.MaxValue;

        foreach (var ts in messageTimestamps)
        {
            count++;
            var utcTs = ts.Kind == DateTimeKind.Local ? ts.ToUniversalTime() : ts;
            if (utcTs < oldestTimestamp)
            {
                oldestTimestamp = utcTs;
            }
        }

        return new ActiveMQQueueDetails
        {
            Name = queueName,
            DestinationName = queueName,
            EvaluatedQueueDepth = (int)count,
            MinTimestamp = oldestTimestamp == DateTime.MaxValue ? DateTime.MinValue : oldestTimestamp,
        };
    }
}
