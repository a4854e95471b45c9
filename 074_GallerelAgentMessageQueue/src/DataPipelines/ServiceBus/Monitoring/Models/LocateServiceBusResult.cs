using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Azure.Models.Subscriptions;

namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models
{

    /// <summary>
    /// Resource used for the result from the locate operation.
    /// </summary>
    public class LocateServiceBusResult
    {
        /// <summary>
        /// Service Bus configuration that was used for the 
        /// </summary>
        public ServiceBusOption ServiceBusOption { get; set; }

        /// <summary>
        /// Subscription Name
        /// </summary>
        public string SubscriptionName { get; set; } = string.Empty;

        /// <summary>
        /// Resource Group Name
        /// </summary>
        public string ResourceGroup { get; set; } = string.Empty;

        /// <summary>
        /// Namespace Name
        /// </summary>
        public string NamespaceName { get; set; } = string.Empty;

        /// <summary>
        /// Azure Subscription
        /// </summary>
        public Subscription AzureSubscription { get; set; }

        /// <summary>
        /// Error
        /// </summary>
        public object Error { get; set; }
    }
}
