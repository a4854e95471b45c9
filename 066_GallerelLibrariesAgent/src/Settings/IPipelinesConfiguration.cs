namespace Gallerel.Libraries.Agent.Settings;

/// <summary>
/// Represents a IPipelineValue
/// </summary>
public interface IPipelinesConfiguration
{
    /// <summary>
    /// Gets or sets the bounded capacity for the pipeline channel.
    /// </summary>
    /// <value>Capacity</value>
    int ChannelCapacity { get; set; }

}
