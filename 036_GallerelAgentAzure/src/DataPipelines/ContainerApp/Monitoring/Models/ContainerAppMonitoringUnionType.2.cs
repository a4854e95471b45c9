using System.Collections.Generic;

namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Models
{
    /// <summary>
    /// Represents the monitoring data for Azure Container Apps and Container App Environments.
    /// </summary>
    public class ContainerAppMonitoringUnionType
    {
        /// <summary>
        /// Gets or sets a value indicating whether the initial collection has been completed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the initial collection has been completed; otherwise, <c>false</c>.
        /// </value>
        public bool InitialCollectionComplete { get; set; } = false;

        /// <summary>
        /// Gets or sets the Container Apps collected from Azure.
        /// </summary>
        /// <value>The Container Apps.</value>
        public List<ContainerAppData> ContainerApps { get; set; } = [];

        /// <summary>
        /// Gets or sets the Container App Environments collected from Azure.
        /// </summary>
        /// <value>The Container App Environments.</value>
        public List<ContainerAppEnvironmentData> Environments { get; set; } = [];
    }
}
