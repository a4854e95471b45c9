namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Models
{
    /// <summary>
    /// Represents data for a Container App Environment workload profile.
    /// </summary>
    public class WorkloadProfileData
    {
        /// <summary>
        /// Gets or sets the name of the workload profile.
        /// </summary>
        /// <value>The name.</value>
        public required string Name { get; set; }

        /// <summary>
        /// Gets or sets the workload profile type (Consumption, Dedicated).
        /// </summary>
        /// <value>The type of the workload profile.</value>
        public string? WorkloadProfileType { get; set; }

        /// <summary>
        /// Gets or sets the minimum count of dedicated instances.
        /// </summary>
        /// <value>The minimum number.</value>
        public int? MinimumCount { get; set; }

        /// <summary>
        /// Gets or sets the maximum count of dedicated instances.
        /// </summary>
        /// <value>The maximum number.</value>
        public int? MaximumCount { get; set; }
    }
}
