/*
 * Treats two subscriptions as equal when display name, subscription id and tenant id all match
 * ignoring case. This lets them be used as keys in hashed sets, dictionaries or Distinct.
 */
namespace Gallerel.Agent.Azure.Models
{
    using System;
    using System.Collections.Generic;

    public class SubscriptionComparer : IEqualityComparer<Subscription>
    {
        public bool Equals(Subscription x, Subscription y)
        {
            if (object.ReferenceEquals(x, y)) return true;

            if (x == null || y == null)
                return false;

            // string.Compare with ignoreCase true uses the current culture, and two nulls in the
            // same field compare as equal.
            return (string.Compare(x.DisplayName, y.DisplayName, true) == 0) && string.Compare(x.SubscriptionId, y.SubscriptionId, true) == 0 && string.Compare(x.TenantId, y.TenantId, true) == 0;
        }

        public int GetHashCode(Subscription obj)
        {
            // Joining the three values and hashing with the same culture and case rule keeps
            // matching objects on the same hash. For example, "Prod", "A1" and "t" hash the text
            // "ProdA1t".
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}{1}{2}", obj.DisplayName, obj.SubscriptionId, obj.TenantId));
        }
    }
}
