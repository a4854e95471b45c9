namespace Gallerel.Agent.IBM.Models;

/// <summary>
/// Represents IBM MQ queue information discovered via PCF.
/// </summary>
public class QueueInfo
{
    /// <summary>
    /// Gets or initializes the queue name.
    /// </summary>
    public required string Name { get; init; }
    
    /// <summary>
    /// Gets or initializes the queue type (e.g., Local, Remote, Alias, Model).
    /// </summary>
    public int QueueType { get; init; }
    
    /// <summary>
    /// Gets or initializes the current queue depth.
    /// </summary>
    public int CurrentDepth { get; init; }
    
    /// <summary>
    /// Gets or initializes the maximum allowed queue depth.
    /// </summary>
    public int MaxDepth { get; init; }
    
    /// <summary>
    /// Gets or initializes the number of applications with the queue open for input.
    /// </summary>
    public int OpenInputCount { get; init; }
    
    /// <summary>
    /// Gets or initializes the number of applications with the queue open for output.
    /// </summary>
    public int OpenOutputCount { get; init; }
    
    /// <summary>
    /// Gets or initializes the queue description.
    /// </summary>
    public string? Description { get; init; }
    
    /// <summary>
    /// Gets or sets the creation timestamp of the oldest message in the queue.
    /// </summary>
    public DateTime? OldestMessageTime { get; set; }
    
    /// <summary>
    /// Gets or initializes a value indicating whether getting messages from the queue is inhibited.
    /// </summary>
    public bool GetInhibited { get; init; }
    
    /// <summary>
    /// Gets or initializes a value indicating whether putting messages to the queue is inhibited.
    /// </summary>
    public bool PutInhibited { get; init; }
    
    /// <summary>
    /// Gets or initializes the base queue name (for alias and remote queues).
    /// </summary>
    public string? BaseQueueName { get; init; }
    
    /// <summary>
    /// Gets or initializes the base queue type (for alias queues).
    /// </summary>
    public int? BaseQueueType { get; init; }
    
    /// <summary>
    /// Gets or initializes a value indicating whether this is a cluster queue.
    /// </summary>
    public bool IsClusterQueue { get; init; }
    
    /// <summary>
    /// Gets or initializes the cluster name (if this is a cluster queue).
    /// </summary>
    public string? ClusterName { get; init; }

    // Read by the monitor collector; the PCF inquiry fills none of them, so they keep their defaults.
    public int MaximumMessageLength { get; init; }
    public DateTime? LastGetDate { get; init; }
    public DateTime? LastGetTime { get; init; }
    public DateTime? LastPutDate { get; init; }
    public DateTime? LastPutTime { get; init; }

    /// <summary>
    /// Set by the monitor collector when the queue was discovered.
    /// </summary>
    public DateTime DiscoveryTime { get; set; }
}
