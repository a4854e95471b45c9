using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Agent.LogicApps.Models;
using Gallerel.Agent.LogicApps.Models.Settings;

namespace Gallerel.Agent.LogicApps.Helpers
{
    /// <summary>
    /// Azure look-ups the work items share.
    /// </summary>
    public static class AzureHelper
    {
        /// <summary>
        /// The display name of the subscription as its credentials see it; null, with a fetch error
        /// added, when they don't see it. Errors from Azure reach the caller.
        /// </summary>
        public static string GetSubscriptionName(List<SubscriptionFetchError> fetchErrors, SubscriptionSettings subscription)
        {
            var found = new SubscriptionsManager(subscription.AzureConnectionManager).GetSubscriptions()
                .FirstOrDefault(s => string.Compare(s.SubscriptionId, subscription.SubscriptionId, true) == 0);

            if (found != null)
                return found.DisplayName;

            fetchErrors.Add(new SubscriptionFetchError(subscription.TenantId, subscription.SubscriptionId, null, subscription.ResourceGroups.Select(rg => rg.Name).ToList(),
                string.Format("The subscription '{0}' is not found with the credentials of '{1}'.", subscription.SubscriptionId, subscription.Name)));
            return null;
        }
    }
}
