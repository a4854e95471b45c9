/*
 * Decides field by field whether two subscription settings carry the same configuration, and
 * hashes them so they can serve as keys in sets or dictionaries. Equals returns at the first field
 * that differs. Resource groups and event hubs are compared as unordered collections through their
 * own comparers, which GetHashCode also uses.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Comparers
{
    public class SubscriptionSettingsComparer : IEqualityComparer<SubscriptionSettings>
    {
        public bool Equals(SubscriptionSettings x, SubscriptionSettings y)
        {
            // The same instance, or two nulls, counts as equal before any field is read.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            if (x.Enabled != y.Enabled)
            {
                return false;
            }

            // Text fields go through the shared Strings.Compare helper with its flag set to false,
            // while Enabled and LogAgentId use plain !=.
            if (!Gallerel.Libraries.Common.Generic.Strings.Compare(x.Name, y.Name, false))
            {
                return false;
            }

            if (!Gallerel.Libraries.Common.Generic.Strings.Compare(x.AzureId, y.AzureId, false))
            {
                return false;
            }

            if (!Gallerel.Libraries.Common.Generic.Strings.Compare(x.TenantId, y.TenantId, false))
            {
                return false;
            }

            if (!Gallerel.Libraries.Common.Generic.Strings.Compare(x.ClientId, y.ClientId, false))
            {
                return false;
            }

            if (!Gallerel.Libraries.Common.Generic.Strings.Compare(x.ClientSecret, y.ClientSecret, false))
            {
                return false;
            }

            // From here on Log is dereferenced, so both objects need a non-null Log.
            if (x.Log.Enabled != y.Log.Enabled)
            {
                return false;
            }

            if (x.Log.LogAgentId != y.Log.LogAgentId)
            {
                return false;
            }

            if (!Gallerel.Libraries.Common.Generic.Strings.Compare(x.Log.LogAPI, y.Log.LogAPI, false))
            {
                return false;
            }

            // ActionsSettings and FailedRun match only when both sides hold the very same instance
            // or both are null. Two separately built objects with identical contents compare
            // unequal.
            if (!ReferenceEquals(x.Log.ActionsSettings, y.Log.ActionsSettings))
            {
                return false;
            }

            if (!ReferenceEquals(x.Log.FailedRun, y.Log.FailedRun))
            {
                return false;
            }

            // Order is ignored: x = [A, B] and y = [B, A] pass the count check and the containment
            // test below, so they compare equal.
            if (x.ResourceGroups.Count != y.ResourceGroups.Count)
            {
                return false;
            }

            var rgComparer = new ResourceGroupSettingsComparer();
            if (!x.ResourceGroups.All(xRg => y.ResourceGroups.Contains(xRg, rgComparer)))
            {
                return false;
            }

            // EventHubs is counted with LINQ Count(), so any enumerable works here. The same
            // count-then-contains test used for resource groups follows.
            if (x.EventHubs.Count() != y.EventHubs.Count())
            {
                return false;
            }

            var ehComparer = new EventHubSettingsComparer();
            if (!x.EventHubs.All(xRg => y.EventHubs.Contains(xRg, ehComparer)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null object hashes to 0. ClientSecret is compared in Equals but left out of the hash,
        /// so equal objects still hash alike, while objects that differ only in their secret
        /// collide.
        /// </summary>
        public int GetHashCode(SubscriptionSettings obj)
        {
            if (obj is null)
            {
                return 0;
            }

            //Calculate FNV Hash
            int hash = obj.Enabled.GetHashCode();

            // Each step multiplies the running hash by 16777619 and XORs in the next field's hash,
            // so the order of fields changes the result.
            hash = (hash * 16777619) ^ obj.Name.GetHashCode();
            hash = (hash * 16777619) ^ obj.AzureId.GetHashCode();
            hash = (hash * 16777619) ^ obj.TenantId.GetHashCode();
            hash = (hash * 16777619) ^ obj.ClientId.GetHashCode();

            hash = (hash * 16777619) ^ obj.Log.Enabled.GetHashCode();
            hash = (hash * 16777619) ^ obj.Log.LogAgentId.GetHashCode();
            hash = (hash * 16777619) ^ obj.Log.LogAPI.GetHashCode();
            hash = (hash * 16777619) ^ obj.Log.ActionsSettings.GetHashCode();
            hash = (hash * 16777619) ^ obj.Log.FailedRun.GetHashCode();

            var rgComparer = new ResourceGroupSettingsComparer();
            // Item hashes are summed before folding, so the same groups in any order hash alike,
            // matching the unordered comparison in Equals.
            int rgHash = 0;
            foreach (var rg in obj.ResourceGroups)
            {
                rgHash += rgComparer.GetHashCode(rg);
            }
            // Unlike the fields above, rgHash stands for the whole list and is folded in only
            // once.
            hash = (hash * 16777619) ^ rgHash;

            var ehComparer = new EventHubSettingsComparer();
            int ehHash = 0;
            foreach (var rg in obj.EventHubs)
            {
                ehHash += ehComparer.GetHashCode(rg);
            }
            hash = (hash * 16777619) ^ ehHash;

            return hash;
        }
    }
}
