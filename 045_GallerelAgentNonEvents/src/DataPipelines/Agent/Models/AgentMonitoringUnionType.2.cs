using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.DataPipelines.Agent.Models;

/// <summary>
/// Payload written to the channel consumed by <see cref="AgentMonitorDataProcessor"/>.
/// </summary>
public class AgentMonitoringUnionType
{
    /// <summary>
    /// True when the long-running query warning is enabled.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// Configured threshold in seconds.
    /// </summary>
    public int ThresholdSeconds { get; set; }

    /// <summary>
    /// Aggregate view statistics collected by the agent pipeline.
    /// </summary>
    public DurationStatistics Statistics { get; set; } = new();
}
