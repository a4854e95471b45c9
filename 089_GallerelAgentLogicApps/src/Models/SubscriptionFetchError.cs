/*
 * Describes one failed fetch for a subscription. RunsStorage groups these by SubscriptionId and
 * takes TenantId and SubscriptionName from the first error in each group. It uses them to label a
 * subscription that returned no apps, and joins the LogText values with newlines.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.LogicApps.Models
{
    public class SubscriptionFetchError
    {
        public SubscriptionFetchError()
        {
        }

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

        public List<string> ResourceGroups { get; set; }

        public string LogText { get; set; }
    }
}
