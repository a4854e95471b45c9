namespace Gallerel.Agent.IBM.Models;

/// <summary>
/// Represents IBM MQ topic information.
/// </summary>
public class TopicInfo
{
    /// <summary>
    /// Gets the name of the topic.
    /// </summary>
    public required string Name { get; init; }
    
    /// <summary>
    /// Gets the topic string.
    /// </summary>
    public string? TopicString { get; init; }
    
    /// <summary>
    /// Gets the description of the topic.
    /// </summary>
    public string? Description { get; init; }
    
    /// <summary>
    /// Gets the number of subscribers to the topic.
    /// </summary>
    public int SubscriptionCount { get; init; }
    
    /// <summary>
    /// Gets a value indicating whether publish operations are allowed.
    /// </summary>
    public bool AllowPutMessages { get; init; } = true;

    // Read by the monitor collector; the PCF inquiry does not fill it.
    public int PublishMessageCount { get; init; }

    /// <summary>
    /// Set by the monitor collector when the topic was discovered.
    /// </summary>
    public DateTime DiscoveryTime { get; set; }
}
