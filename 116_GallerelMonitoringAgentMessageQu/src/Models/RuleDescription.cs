namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models
{
    using Azure.Messaging.ServiceBus.Administration;

    /// <summary>
    /// Class RuleDescription.
    /// </summary>
    public class RuleDescription
    {
        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>The action.</value>
        public RuleAction Action { get; set; }
        
        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>The filter.</value>
        public RuleFilter Filter { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }
    }
}
