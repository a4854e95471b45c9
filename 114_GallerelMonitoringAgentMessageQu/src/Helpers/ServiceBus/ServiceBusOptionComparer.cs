/*
 * Decides whether two ServiceBusOption settings are the same, by comparing their credentials,
 * subscription and tenant ids, flags and resource groups. GetHashCode combines the hash codes of
 * the same fields with XOR.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings;

namespace Gallerel.MonitoringAgent.MessageQueue.Helpers.ServiceBus
{
    public class ServiceBusOptionComparer : IEqualityComparer<ServiceBusOption>
    {
        public bool Equals(ServiceBusOption x, ServiceBusOption y)
        {
            // The same reference, or both null, counts as equal.
            if (x == y) return true;
            if (x == null || y == null) return false;

            // Resource groups must have the same count and match position by position on Name and
            // Enabled, so [A,B] and [B,A] are unequal. Both lists null counts as equal.
            var areRGequal = x.ResourceGroups?.Count == y.ResourceGroups?.Count && (x.ResourceGroups == null || !x.ResourceGroups.Where((w1, index) => w1.Name != y.ResourceGroups[index].Name || w1.Enabled != y.ResourceGroups[index].Enabled).Any());

            // Are equal :-)
            return Strings.Compare(x.ClientId, y.ClientId, true) &&
                   Strings.Compare(x.ClientSecret, y.ClientSecret, true) &&
                   Strings.Compare(x.SubscriptionId, y.SubscriptionId, true) &&
                   Strings.Compare(x.TenantId, y.TenantId, true) &&
                   x.Enabled == y.Enabled &&
                   x.UseSASKeys == y.UseSASKeys &&
                   areRGequal;
        }

        public int GetHashCode(ServiceBusOption x)
        {
            // A null option hashes to 0.
            if (x == null) return 0;
            // The subscription id and the Enabled flag are joined as text and hashed together.
            var enabledsubId = string.Format("{0}{1}", x.SubscriptionId.GetHashCode(), x.Enabled.GetHashCode()).GetHashCode();

            var hCode1 = x.ClientId.GetHashCode();
            var hCode2 = x.SubscriptionId.GetHashCode();
            var hCode3 = x.TenantId.GetHashCode();
            var hCode4 = ((string)x.ClientSecret).GetHashCode();
            // Used as the resource-group part when ResourceGroups is null.
            var hCode5 = "0".GetHashCode();

            if (x.ResourceGroups != null)
            {
                // Sorts the option's own list in place by name, ignoring case, which changes the
                // order the caller sees.
                x.ResourceGroups.Sort((p1, p2) => string.Compare(p1.Name, p2.Name, true));
                hCode5 = string.Join(",", x.ResourceGroups.Select(rg => string.Format("{0}{1}", rg.Name, rg.Enabled))).GetHashCode();
            }

            // XOR makes the result independent of the order in which the parts are combined.
            return enabledsubId ^ hCode1 ^ hCode2 ^ hCode3 ^ hCode4 ^ hCode5;
        }
    }
}
