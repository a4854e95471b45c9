/*
 * Top of the stored run tree: subscriptions, each with resource groups and Logic Apps, plus any
 * fetch-error text for each subscription.
 */
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Azure.Models.LogicApps;
using Gallerel.Agent.LogicApps.Models;

namespace Gallerel.Agent.LogicApps.Models.Storage.Runs
{
    public class RunsStorage
    {

        public List<SubscriptionStorage> Subscriptions { get; set; }

        /// <summary>
        /// A subscription with fetch errors carries their texts as its LogText, and is stored without
        /// Logic Apps when none of them could be read.
        /// </summary>
        public RunsStorage(List<LogicApp> logicApps, List<SubscriptionFetchError> fetchErrors)
        {
            var subscriptions = new List<SubscriptionStorage>();
            //// A storage of Subscriptions
            foreach (var subscription in logicApps.GroupBy(la => la.subscriptionId))
            {
                subscriptions.Add(new SubscriptionStorage(subscription.ToList()));
            }

            // Errors are matched to subscriptions by exact equality of SubscriptionId. A
            // subscription that returned no apps gets a new entry, with tenant and name taken from
            // its first error and an empty group list.
            foreach (var errors in fetchErrors.GroupBy(e => e.SubscriptionId))
            {
                var subscription = subscriptions.FirstOrDefault(s => s.SubscriptionId == errors.Key);
                if (subscription == null)
                {
                    subscription = new SubscriptionStorage { TenantId = errors.First().TenantId, SubscriptionId = errors.Key, Name = errors.First().SubscriptionName, ResourceGroups = new List<ResourceGroupStorage>() };
                    subscriptions.Add(subscription);
                }

                // Joins all texts in the group with newlines, so errors 'A' and 'B' give 'A',
                // NewLine, 'B'. This overwrites any earlier LogText.
                subscription.LogText = string.Join(System.Environment.NewLine, errors.Select(e => e.LogText));
            }

            this.Subscriptions = subscriptions;
        }

        public RunsStorage()
        {
            // Starts with an empty list, so Subscriptions is not null after either constructor.
            this.Subscriptions = new List<SubscriptionStorage>();
        }

    }
}
