namespace Gallerel.Agent.IBM.Models;

/// <summary>
/// Represents IBM MQ channel metadata discovered via PCF.
/// </summary>
public class ChannelInfo
{
    /// <summary>
    /// Gets or initializes the channel name.
    /// </summary>
    public required string Name { get; init; }
    
    /// <summary>
    /// Gets or initializes the channel type (e.g., SENDER, RECEIVER, SERVER, CLNTCONN, SVRCONN).
    /// </summary>
    public int ChannelType { get; init; }
    
    /// <summary>
    /// Gets or initializes the connection name (for client connections).
    /// </summary>
    public string? ConnectionName { get; init; }
    
    /// <summary>
    /// Gets or initializes the channel description.
    /// </summary>
    public string? Description { get; init; }
    
    /// <summary>
    /// Gets or initializes the channel status (running, stopped, etc.).
    /// </summary>
    public int? ChannelStatus { get; init; }

    // Read by the monitor collector; the PCF inquiry does not fill it.
    public int ChannelDisposition { get; init; }

    /// <summary>
    /// Set by the monitor collector when the channel was discovered.
    /// </summary>
    public DateTime DiscoveryTime { get; set; }
}
