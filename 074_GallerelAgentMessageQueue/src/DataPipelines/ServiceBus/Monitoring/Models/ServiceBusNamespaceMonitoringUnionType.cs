using System;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Azure.Models.Subscriptions;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// Status entry for one namespace, adding the namespace name to the subscription and resource
    /// group names. Strings default to empty, so unset names hold "" rather than null. IsAvailable
    /// starts as false until set.
    /// </summary>
    public class ServiceBusNamespaceMonitoringUnionType : ServiceBusMonitoringUnionType
    {
        /// <summary>
        /// Gets or sets the Configuration name
        /// </summary>
        public string ConfigurationName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the ApplicationInterchange Subscription Name
        /// </summary>
        public string SubscriptionDisplayName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Resource Group Name
        /// </summary>
        public string ResourceGroupName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Namespace name
        /// </summary>
        public string NamespaceName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the log text.
        /// </summary>
        public string LogText { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// Boolean indicating if the Namespace is still available
        /// </summary>
        public bool IsAvailable { get; set; }
    }
}
