using System.Diagnostics.CodeAnalysis;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.IBM.DataPipelines.IBMMQ.Monitoring.Models;

/// <summary>
/// Lean event payload used by the queue manager, queue, and topic monitors.
/// </summary>
public record ResourceData
{
    /// <summary>
    /// The message queue name.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// The queue description.
    /// </summary>
    public string? Description { get; init; }

    /// <summary>
    /// The computed queue status code.
    /// </summary>
    public required ResourceStatusCodeDto StatusCode { get; init; }

    /// <summary>
    /// Optional status text for the current event.
    /// </summary>
    public string? LogText { get; init; }

    /// <summary>
    /// The current queue depth.
    /// </summary>
    public int? CurrentDepth { get; init; }

    /// <summary>
    /// The maximum queue depth.
    /// </summary>
    public int? MaxDepth { get; init; }

    /// <summary>
    /// The timestamp of the oldest message in the queue.
    /// </summary>
    public DateTime? OldestMessageTime { get; init; }

    /// <summary>
    /// The number of open input handles.
    /// </summary>
    public int? OpenInputCount { get; init; }

    /// <summary>
    /// The number of open output handles.
    /// </summary>
    public int? OpenOutputCount { get; init; }

    /// <summary>
    /// Indicates whether the queue is inhibited for GET operations.
    /// </summary>
    public bool? GetInhibited { get; init; }

    /// <summary>
    /// Indicates whether the queue is inhibited for PUT operations.
    /// </summary>
    public bool? PutInhibited { get; init; }

    /// <summary>
    /// The channel type for queue manager health enrichment.
    /// </summary>
    public string? ChannelType { get; init; }

    /// <summary>
    /// The channel connection name.
    /// </summary>
    public string? ConnectionName { get; init; }

    /// <summary>
    /// The channel status.
    /// </summary>
    public string? ChannelStatus { get; init; }

    /// <summary>
    /// The listener port number.
    /// </summary>
    public int? Port { get; init; }

    /// <summary>
    /// The resolved listener IP address.
    /// </summary>
    public string? IPAddress { get; init; }

    /// <summary>
    /// Indicates whether the TCP listener appears to be running.
    /// </summary>
    public bool? ListenerIsRunning { get; init; }

    /// <summary>
    /// The topic publisher count.
    /// </summary>
    public int? PublisherCount { get; init; }

    /// <summary>
    /// The topic subscriber count.
    /// </summary>
    public int? SubscriberCount { get; init; }

    // Written by the monitor collector beside the values the processors read.
    public int? MaxMessageLength { get; init; }
    public string? LastGetDate { get; init; }
    public string? LastGetTime { get; init; }
    public string? LastPutDate { get; init; }
    public string? LastPutTime { get; init; }
    public int? PublishMessageCount { get; init; }
    public string? ChannelDisposition { get; init; }
    public string? Transport { get; init; }
    public int? ListenerTaskCount { get; init; }
    public DateTime? DiscoveryTime { get; init; }
}
