using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Azure.Models.LogicApps;

namespace Gallerel.Agent.LogicApps.Models.Storage.Runs
{
    /// <summary>
    /// Root of run storage. Apps are grouped by subscription id, and each group then becomes a
    /// subscription entry.
    /// </summary>
    public class RunsStorage
    {

        public List<SubscriptionStorage> Subscriptions { get; set; }

        public RunsStorage(List<LogicApp> logicApps)
        {
            var subscriptions = new List<SubscriptionStorage>();
            //// A storage of Subscriptions
            foreach (var subscription in logicApps.GroupBy(la => la.subscriptionId))
            {
                subscriptions.Add(new SubscriptionStorage(subscription.ToList()));
            }

            this.Subscriptions = subscriptions;
        }

        /// <summary>
        /// Starts with an empty list, so a deserialized or new instance never has null
        /// subscriptions.
        /// </summary>
        public RunsStorage()
        {
            this.Subscriptions = new List<SubscriptionStorage>();
        }

    }
}
