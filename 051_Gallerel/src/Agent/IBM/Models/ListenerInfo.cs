namespace Gallerel.Agent.IBM.Models;

/// <summary>
/// Represents IBM MQ listener information.
/// </summary>
public class ListenerInfo
{
    /// <summary>
    /// Gets the name of the listener.
    /// </summary>
    public required string Name { get; init; }
    
    /// <summary>
    /// Gets the port the listener is bound to.
    /// </summary>
    public int Port { get; init; }
    
    /// <summary>
    /// Gets the IP address the listener is using.
    /// </summary>
    public string? IPAddress { get; init; }
    
    /// <summary>
    /// Gets the description of the listener.
    /// </summary>
    public string? Description { get; init; }
    
    /// <summary>
    /// Gets a value indicating whether the listener is currently running.
    /// </summary>
    public bool IsRunning { get; init; }

    // Read by the monitor collector; the PCF inquiry fills neither, so Transport reads as 0.
    public int Transport { get; init; }
    public int ListenerTaskCount { get; init; }

    /// <summary>
    /// Set by the monitor collector when the listener was discovered.
    /// </summary>
    public DateTime DiscoveryTime { get; set; }
}
