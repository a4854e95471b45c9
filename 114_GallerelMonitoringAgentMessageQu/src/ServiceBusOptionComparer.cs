/*
 * Lets collections and LINQ treat two ServiceBusOption values as equal when client id, secret,
 * subscription id, tenant id, Enabled and resource groups agree. Equals compares the strings
 * through Strings.Compare and walks the resource groups by index. GetHashCode combines
 * case-insensitive hashes of the same strings with XOR, and hashes the resource groups after
 * sorting the option's own list by name, so calling it reorders that list.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.MessageQueue
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/dotnet/standard/collections/implementing-the-iequalitycomparer-interface-and-the-equals-and-gethashcode-methods
    /// </summary>
    public class ServiceBusOptionComparer : IEqualityComparer<ServiceBusOption>
    {
        public bool Equals(ServiceBusOption x, ServiceBusOption y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y))
                return true;
            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            // Compares resource groups by position; both lists must hold the same number of groups.
            var compareResourceGroups = x.ResourceGroups?.Count == y.ResourceGroups?.Count && (x.ResourceGroups == null || !x.ResourceGroups.Where((w1, index) => w1.Name != y.ResourceGroups[index].Name || w1.Enabled != y.ResourceGroups[index].Enabled).Any());

            // Resource group example: [A on, B off] against [B off, A on] is unequal because index
            // 0 holds A in one and B in the other. Two null lists count as equal, but a null list
            // against an empty one does not, since the null count differs from zero.
            return Strings.Compare(x.ClientId, y.ClientId, true) && Strings.Compare((string)x.ClientSecret, (string)y.ClientSecret, true) && Strings.Compare(x.SubscriptionId, y.SubscriptionId, true) && Strings.Compare(x.TenantId, y.TenantId, true) && x.Enabled == y.Enabled && compareResourceGroups;
        }

        public int GetHashCode(ServiceBusOption x)
        {
            // All null options hash to 0, in line with Equals treating two nulls as equal.
            if (x is null)
                return 0;

            //Get hash code for the ksome field.
            int hashSubscriptionId = string.Format($"{StringComparer.OrdinalIgnoreCase.GetHashCode(x.SubscriptionId)}{x.Enabled.GetHashCode()}").GetHashCode();
            int hashClientId = StringComparer.OrdinalIgnoreCase.GetHashCode(x.ClientId);
            int hashSubscription = StringComparer.OrdinalIgnoreCase.GetHashCode(x.SubscriptionId);
            int hashTenantId = StringComparer.OrdinalIgnoreCase.GetHashCode(x.TenantId);
            int hashSecret = StringComparer.OrdinalIgnoreCase.GetHashCode((string)x.ClientSecret);
            // Fixed hash used when there are no resource groups.
            int hashResource = "0".GetHashCode();

            if (x.ResourceGroups != null)
            {
                // Sorts in place, ignoring case, so the joined string and its hash do not depend
                // on list order.
                x.ResourceGroups.Sort(delegate (ResourceGroupSettings p1, ResourceGroupSettings p2) { return string.Compare(p1.Name, p2.Name, true); });

                // Each group contributes its name followed by Enabled; for example, groups Sales
                // enabled and Hr disabled join as HrFalse,SalesTrue.
                hashResource = string.Join(",", x.ResourceGroups.Select(rg => $"{rg.Name}{rg.Enabled}")).GetHashCode();
            }


            //Calculate the hash code for the option.
            return hashSubscriptionId ^ hashClientId ^ hashSubscription ^ hashTenantId ^ hashSecret ^ hashResource;
        }
    }
}
