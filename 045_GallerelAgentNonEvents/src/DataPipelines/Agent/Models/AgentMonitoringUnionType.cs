using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.DataPipelines.Agent.Models
{
    /// <summary>
    /// Union-type payload carrying the Agent's current query performance statistics.
    /// </summary>
    public class AgentMonitoringUnionType
    {
        /// <summary>
        /// Gets or sets a value indicating whether the performance warning is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the warning threshold in seconds.
        /// </summary>
        public int ThresholdSeconds { get; set; }

        /// <summary>
        /// Gets or sets the current statistics snapshot.
        /// </summary>
        public DurationStatistics Statistics { get; set; } = new();
    }
}
