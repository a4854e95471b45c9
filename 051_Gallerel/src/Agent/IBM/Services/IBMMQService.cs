using com.ibm.mq;
using com.ibm.mq.constants;
using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Polly;
using System.Buffers;
using System.Collections.Concurrent;

namespace Gallerel.Agent.IBM.Services;

/// <summary>
/// Queue information from IBM MQ.
/// </summary>
public class QueueInfo
{
    /// <summary>
    /// Gets the queue name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the queue type.
    /// </summary>
    public int QueueType { get; init; }

    /// <summary>
    /// Gets the current depth (number of messages).
    /// </summary>
    public int CurrentDepth { get; init; }

    /// <summary>
    /// Gets the maximum queue depth.
    /// </summary>
    public int MaxDepth { get; init; }

    /// <summary>
    /// Gets the number of applications with the queue open for input.
    /// </summary>
    public int OpenInputCount { get; init; }

    /// <summary>
    /// Gets the number of applications with the queue open for output.
    /// </summary>
    public int OpenOutputCount { get; init; }

    /// <summary>
    /// Gets the queue description.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// Gets the time of the oldest message on the queue.
    /// </summary>
    public DateTime? OldestMessageTime { get; set; }

    /// <summary>
    /// Gets a value indicating whether get operations are inhibited.
    /// </summary>
    public bool GetInhibited { get; init; }

    /// <summary>
    /// Gets a value indicating whether put operations are inhibited.
    /// </summary>
    public bool PutInhibited { get; init; }

    /// <summary>
    /// Gets the base queue name (for alias queues).
    /// </summary>
    public string? BaseQueueName { get; init; }

    /// <summary>
    /// Gets the base queue type (for alias queues).
    /// </summary>
    public int? BaseQueueType { get; init; }

    /// <summary>
    /// Gets a value indicating whether this is a cluster queue.
    /// </summary>
    public bool IsClusterQueue { get; init; }

    /// <summary>
    /// Gets the cluster name (for cluster queues).
    /// </summary>
    public string? ClusterName { get; init; }
}

/// <summary>
/// Channel information from IBM MQ.
/// </summary>
public class ChannelInfo
{
    /// <summary>
    /// Gets the channel name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the channel type.
    /// </summary>
    public int ChannelType { get; init; }

    /// <summary>
    /// Gets the connection name.
    /// </summary>
    public string? ConnectionName { get; init; }

    /// <summary>
    /// Gets the channel description.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// Gets the channel status.
    /// </summary>
    public int? ChannelStatus { get; init; }
}

/// <summary>
/// Topic information from IBM MQ.
/// </summary>
public class TopicInfo
{
    /// <summary>
    /// Gets the topic name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the topic string.
    /// </summary>
    public string? TopicString { get; init; }

    /// <summary>
    /// Gets the topic description.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// Gets the number of active subscriptions.
    /// </summary>
    public int SubscriptionCount { get; init; }

    /// <summary>
    /// Gets a value indicating whether put operations are allowed.
    /// </summary>
    public bool AllowPutMessages { get; init; } = true;
}

/// <summary>
/// Listener information from IBM MQ.
/// </summary>
public class ListenerInfo
{
    /// <summary>
    /// Gets the listener name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Gets the port number.
    /// </summary>
    public int Port { get; init; }

    /// <summary>
    /// Gets the IP address.
    /// </summary>
    public string? IPAddress { get; init; }

    /// <summary>
    /// Gets the listener description.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// Gets a value indicating whether the listener is running.
    /// </summary>
    public bool IsRunning { get; init; }
}

/// <summary>
/// Message information from IBM MQ.
/// </summary>
public class MessageInfo
{
    /// <summary>
    /// Gets the message sequence number (1-based index in queue browse).
    /// </summary>
    public int SequenceNumber { get; init; }

    /// <summary>
    /// Gets the message ID.
    /// </summary>
    public required string MessageId { get; init; }

    /// <summary>
    /// Gets the correlation ID.
    /// </summary>
    public required string CorrelationId { get; init; }

    /// <summary>
    /// Gets the put date/time.
    /// </summary>
    public DateTime PutDateTime { get; init; }

    /// <summary>
    /// Gets the message format.
    /// </summary>
    public string? Format { get; init; }

    /// <summary>
    /// Gets the message priority.
    /// </summary>
    public int Priority { get; init; }

    /// <summary>
    /// Gets the message persistence.
    /// </summary>
    public int Persistence { get; init; }

    /// <summary>
    /// Gets the message length.
    /// </summary>
    public int MessageLength { get; init; }

    /// <summary>
    /// Gets the message expiry.
    /// </summary>
    public int Expiry { get; init; }

    /// <summary>
    /// Gets the reply-to queue name.
    /// </summary>
    public string? ReplyToQueueName { get; init; }

    /// <summary>
    /// Gets the reply-to queue manager name.
    /// </summary>
    public string? ReplyToQueueManagerName { get; init; }

    /// <summary>
    /// Gets the application identity data.
    /// </summary>
    public string? ApplicationIdData { get; init; }

    /// <summary>
    /// Gets the put application type.
    /// </summary>
    public int PutApplicationType { get; init; }

    /// <summary>
    /// Gets the put application name.
    /// </summary>
    public string? PutApplicationName { get; init; }
}
