/*
 * Stored form of one resource group's Logic Apps, built by SubscriptionStorage from apps that
 * share a resourceGroup value.
 */
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Azure.Models.LogicApps;

namespace Gallerel.Agent.LogicApps.Models.Storage.Runs
{
    public class ResourceGroupStorage
    {
        public ResourceGroupStorage()
        {
        }

        public ResourceGroupStorage(List<LogicApp> list)
        {
            // The list must be non-empty, since First throws otherwise. The group's Name comes
            // from the first app's resourceGroupName.
            var x = list.First();
            this.Name = x.resourceGroupName;

            var LogicApps = new List<LogicAppStorage>();
            foreach (var la in list)
            {
                LogicApps.Add(new LogicAppStorage(la));
            }

            this.LogicApps = LogicApps;
        }

        public string Name { get; set; }

        public List<LogicAppStorage> LogicApps { get; set; }
    }
}
