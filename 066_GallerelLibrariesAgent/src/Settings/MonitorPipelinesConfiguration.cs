namespace Gallerel.Libraries.Agent.Settings;

/// <summary>
/// Settings of the monitoring pipeline ("Settings:Monitoring:MonitorPipelinesConfiguration").
/// </summary>
public class MonitorPipelinesConfiguration : IPipelinesConfiguration
{
    /// <summary>
    /// Gets or sets the bounded capacity of the monitoring channel.
    /// </summary>
    public int ChannelCapacity { get; set; } = 2000;
}
