namespace Gallerel.Agent.PickupService.Settings;

/// <summary>
/// Configuration settings for an ActiveMQ message queue source in the log pipeline.
/// </summary>
public class ActiveMqConfiguration : AMQPConfiguration
{
    /// <summary>
    /// Number of active message readers
    /// </summary>
    public int ActiveConsumers { get; set; }

    /// <summary>
    /// The interval in seconds between message polling.
    /// </summary>
    public int? IntervalInSeconds { get; internal set; }
}
