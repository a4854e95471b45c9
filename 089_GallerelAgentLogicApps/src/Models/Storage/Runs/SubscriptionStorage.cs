/*
 * Stored form of one subscription, built from that subscription's apps and split into resource
 * groups.
 */
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Azure.Models.LogicApps;

namespace Gallerel.Agent.LogicApps.Models.Storage.Runs
{
    public class SubscriptionStorage
    {
        public SubscriptionStorage()
        {
        }

        public SubscriptionStorage(List<LogicApp> logicApps)
        {
            // Tenant, name and id come from the first app, so the list must be non-empty. The
            // groups RunsStorage passes in always are.
            var x = logicApps.First();
            this.TenantId = x.tenantId;
            this.Name = x.subscriptionName;
            this.SubscriptionId = x.subscriptionId;

            var ResourceGroups = new List<ResourceGroupStorage>();
            // Apps are grouped by resourceGroup, while each ResourceGroupStorage takes its Name
            // from resourceGroupName.
            foreach (var rg in logicApps.GroupBy(la => la.resourceGroup))
            {
                ResourceGroups.Add(new ResourceGroupStorage(rg.ToList()));
            }

            this.ResourceGroups = ResourceGroups;
        }

        public string TenantId { get; set; }

        public string SubscriptionId { get; set; }
        public string Name { get; set; }

        public string LogText { get; set; }

        public List<ResourceGroupStorage> ResourceGroups { get; set; }
    }
}
