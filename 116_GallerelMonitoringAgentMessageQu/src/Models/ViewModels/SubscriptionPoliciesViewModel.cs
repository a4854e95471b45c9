namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels
{
    /// <summary>
    /// Class SubscriptionPoliciesViewModel.
    /// </summary>
    public class SubscriptionPoliciesViewModel
    {
        /// <summary>
        /// Gets or sets the location placement id.
        /// </summary>
        /// <value>The location placement id.</value>
        public string LocationPlacementId { get; set; }

        /// <summary>
        /// Gets or sets the quota id.
        /// </summary>
        /// <value>The quota id.</value>
        public string QuotaId { get; set; }

        /// <summary>
        /// Gets or sets the spending limit.
        /// </summary>
        /// <value>The spending limit.</value>
        public string SpendingLimit { get; set; }
    }
}
