using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Models
{
    /// <summary>
    /// Represents data for a single Azure Container App Environment.
    /// </summary>
    public class ContainerAppEnvironmentData
    {
        /// <summary>
        /// Gets or sets the name of the Container App Environment.
        /// </summary>
        /// <value>The name.</value>
        public required string Name { get; set; }

        /// <summary>
        /// Gets or sets the Azure Resource ID.
        /// </summary>
        /// <value>The resource identifier.</value>
        public required string ResourceId { get; set; }

        /// <summary>
        /// Gets or sets the resource group.
        /// </summary>
        /// <value>The resource group.</value>
        public required string ResourceGroup { get; set; }

        /// <summary>
        /// Gets or sets the subscription ID.
        /// </summary>
        /// <value>The subscription identifier.</value>
        public string? SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets the subscription display name.
        /// </summary>
        /// <value>The subscription display name.</value>
        public string? SubscriptionDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the Azure location/region.
        /// </summary>
        /// <value>The location.</value>
        public string? Location { get; set; }

        /// <summary>
        /// Gets or sets the provisioning state.
        /// </summary>
        /// <value>The state of the provisioning.</value>
        public string? ProvisioningState { get; set; }

        /// <summary>
        /// Gets or sets the default domain for Container Apps in this environment.
        /// </summary>
        /// <value>The default domain.</value>
        public string? DefaultDomain { get; set; }

        /// <summary>
        /// Gets or sets the static IP for the environment.
        /// </summary>
        /// <value>The static ip.</value>
        public string? StaticIp { get; set; }

        /// <summary>
        /// Gets or sets the infrastructure subnet resource ID.
        /// </summary>
        /// <value>The infrastructure subnet identifier.</value>
        public string? InfrastructureSubnetId { get; set; }

        /// <summary>
        /// Gets or sets whether the environment is internal-only (no public IP).
        /// </summary>
        /// <value>True if environment is internal-only; otherwise, false.</value>
        public bool? InternalOnly { get; set; }

        /// <summary>
        /// Gets or sets whether the environment is zone-redundant.
        /// </summary>
        /// <value>True if zone-redundant; otherwise, false.</value>
        public bool? ZoneRedundant { get; set; }

        /// <summary>
        /// Gets or sets the log analytics workspace resource ID.
        /// </summary>
        /// <value>The log analytics workspace identifier.</value>
        public string? LogAnalyticsWorkspaceId { get; set; }

        /// <summary>
        /// Gets or sets the Application Insights instrumentation key.
        /// </summary>
        /// <value>The application insights instrumentation key.</value>
        public string? AppInsightsInstrumentationKey { get; set; }

        /// <summary>
        /// Gets or sets the workload profiles configured in the environment.
        /// </summary>
        /// <value>The workload profiles.</value>
        public List<WorkloadProfileData> WorkloadProfiles { get; set; } = [];

        /// <summary>
        /// Gets or sets the number of Container Apps in this environment (as reported by ARG EnvironmentCount).
        /// </summary>
        /// <value>The number of container apps.</value>
        public int ContainerAppCount { get; set; }

        /// <summary>
        /// Gets or sets when the environment was created (UTC).
        /// </summary>
        /// <value>The created at UTC.</value>
        public DateTimeOffset? CreatedAtUtc { get; set; }

        /// <summary>
        /// Gets or sets when the environment was last modified (UTC).
        /// </summary>
        /// <value>The last modified at UTC.</value>
        public DateTimeOffset? LastModifiedAtUtc { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this Container App Environment should be deleted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if deleted; otherwise, <c>false</c>.
        /// </value>
        public bool Delete { get; set; }
    }
}
