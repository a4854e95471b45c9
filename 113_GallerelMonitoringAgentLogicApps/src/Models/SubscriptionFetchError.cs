/*
 * Describes a subscription or resource group whose logic apps could not be fetched. The monitor
 * work item creates these, and SourceManager turns each one into an Unknown resource.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogicApps.Models
{
    public class SubscriptionFetchError
    {
        public SubscriptionFetchError()
        {

        }

        /// <summary>
        /// The parameters take the subscription id before its name, in the opposite order to the
        /// properties below.
        /// </summary>
        public SubscriptionFetchError(string tenantId, string subscriptionId, string subscriptionName, List<string> resourceGroups, string logText)
        {
            this.TenantId = tenantId;
            this.SubscriptionId = subscriptionId;
            this.SubscriptionName = subscriptionName;
            this.ResourceGroups = resourceGroups;
            this.LogText = logText;
        }

        public string TenantId { get; set; }
        public string SubscriptionName { get; set; }
        public string SubscriptionId { get; set; }
        /// <summary>
        /// The monitor work item fills this with every configured group name of the subscription,
        /// and SourceManager joins them into an application name.
        /// </summary>
        public List<string> ResourceGroups { get; set; }
        public string LogText { get; set; }
    }
}
