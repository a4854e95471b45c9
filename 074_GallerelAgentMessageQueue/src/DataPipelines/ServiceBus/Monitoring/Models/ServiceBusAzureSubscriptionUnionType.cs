using System;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Azure.Models.Subscriptions;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{
    /// <summary>
    /// ServiceBusAzureSubscriptionUnionType
    /// </summary>
    /// <seealso cref="Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models.ServiceBusMonitoringUnionType" />
    public class ServiceBusAzureSubscriptionUnionType : ServiceBusMonitoringUnionType
    {
        /// <summary>
        /// ConfigurationName
        /// </summary>
        public string ConfigurationName { get; set; } = string.Empty;

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// SubscriptionDisplayName
        /// </summary>
        public string SubscriptionDisplayName { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public string SubscriptionState { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the log text.
        /// </summary>
        /// <value>The log.</value>
        public string LogText { get; set; } = string.Empty;

        /// <summary>
        /// Boolean indicating if the Resource Group is still available
        /// </summary>
        public bool IsAvailable { get; set; }
    }
}
