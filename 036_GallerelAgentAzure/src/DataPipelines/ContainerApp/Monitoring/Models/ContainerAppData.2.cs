using System;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.DataPipelines.ContainerApp.Monitoring.Models
{
    /// <summary>
    /// Represents data for a single Azure Container App.
    /// </summary>
    public class ContainerAppData
    {
        /// <summary>
        /// Gets or sets the name of the Container App.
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
        /// Gets or sets the name of the Container App Environment.
        /// </summary>
        /// <value>The name of the environment.</value>
        public string? EnvironmentName { get; set; }

        /// <summary>
        /// Gets or sets the Container App Environment Resource ID.
        /// </summary>
        /// <value>The environment identifier.</value>
        public string? EnvironmentId { get; set; }

        /// <summary>
        /// Gets or sets the provisioning state.
        /// </summary>
        /// <value>The state of the provisioning.</value>
        public string? ProvisioningState { get; set; }

        /// <summary>
        /// Gets or sets the app running state (Running, Stopped, Suspended, Failed, Ready, Scaling, ScaledToZero).
        /// </summary>
        /// <value>The state of the running.</value>
        public string? RunningState { get; set; }

        /// <summary>
        /// Gets or sets the current replica count.
        /// </summary>
        /// <value>The current number of replicas.</value>
        public int? CurrentReplicaCount { get; set; }

        /// <summary>
        /// Gets or sets the expected replica count.
        /// </summary>
        /// <value>The expected number of replicas.</value>
        public int? ExpectedReplicaCount { get; set; }

        /// <summary>
        /// Gets or sets the minimum replica count configured for scaling.
        /// </summary>
        /// <value>The minimum replica count.</value>
        public int? MinReplicas { get; set; }

        /// <summary>
        /// Gets or sets the maximum replica count configured for scaling.
        /// </summary>
        /// <value>The maximum replica count.</value>
        public int? MaxReplicas { get; set; }

        /// <summary>
        /// Gets or sets the active revision mode (Single or Multiple).
        /// </summary>
        /// <value>The active revisions mode.</value>
        public string? ActiveRevisionsMode { get; set; }

        /// <summary>
        /// Gets or sets the name of the latest revision.
        /// </summary>
        /// <value>The name of the latest revision.</value>
        public string? LatestRevisionName { get; set; }

        /// <summary>
        /// Gets or sets the FQDN of the latest revision.
        /// </summary>
        /// <value>The FQDN of the latest revision.</value>
        public string? LatestRevisionFqdn { get; set; }

        /// <summary>
        /// Gets or sets whether ingress is enabled.
        /// </summary>
        /// <value>True if ingress is enabled; otherwise, false.</value>
        public bool? IngressEnabled { get; set; }

        /// <summary>
        /// Gets or sets the ingress target port.
        /// </summary>
        /// <value>The ingress target port.</value>
        public int? IngressTargetPort { get; set; }

        /// <summary>
        /// Gets or sets whether the ingress is external (public).
        /// </summary>
        /// <value>True if external; false if internal.</value>
        public bool? IngressExternal { get; set; }

        /// <summary>
        /// Gets or sets the ingress transport protocol (Auto, Http, Http2, Tcp).
        /// </summary>
        /// <value>The transport protocol.</value>
        public string? IngressTransport { get; set; }

        /// <summary>
        /// Gets or sets the fully qualified domain name.
        /// </summary>
        /// <value>The FQDN.</value>
        public string? Fqdn { get; set; }

        /// <summary>
        /// Gets or sets the custom domains.
        /// </summary>
        /// <value>The custom domains.</value>
        public List<CustomDomainData> CustomDomains { get; set; } = [];

        /// <summary>
        /// Gets or sets the container images.
        /// </summary>
        /// <value>The container images.</value>
        public List<string> ContainerImages { get; set; } = [];

        /// <summary>
        /// Gets or sets the CPU cores allocated.
        /// </summary>
        /// <value>The CPU cores.</value>
        public double? CpuCores { get; set; }

        /// <summary>
        /// Gets or sets the memory in GiB allocated.
        /// </summary>
        /// <value>The memory in GiB.</value>
        public double? MemoryGi { get; set; }

        /// <summary>
        /// Gets or sets the workload profile name.
        /// </summary>
        /// <value>The workload profile name.</value>
        public string? WorkloadProfileName { get; set; }

        /// <summary>
        /// Gets or sets the identity type (None, SystemAssigned, UserAssigned, etc.).
        /// </summary>
        /// <value>The type of the identity.</value>
        public string? IdentityType { get; set; }

        /// <summary>
        /// Gets or sets when the Container App was created (UTC).
        /// </summary>
        /// <value>The created at UTC.</value>
        public DateTimeOffset? CreatedAtUtc { get; set; }

        /// <summary>
        /// Gets or sets when the Container App was last modified (UTC).
        /// </summary>
        /// <value>The last modified at UTC.</value>
        public DateTimeOffset? LastModifiedAtUtc { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this Container App should be deleted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if deleted; otherwise, <c>false</c>.
        /// </value>
        public bool Delete { get; set; }
    }
}
