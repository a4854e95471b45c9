using System;
using System.Collections.Generic;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Comparers
{
    /// <summary>
    /// Identifies a subscription only by Name and AzureId, ignoring case, to spot duplicate entries
    /// whatever their other settings.
    /// </summary>
    public class SubscriptionSettingsUniqueComparer : IEqualityComparer<SubscriptionSettings>
    {
        public bool Equals(SubscriptionSettings x, SubscriptionSettings y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
            {
                return false;
            }

            // The true flag here makes the comparison ignore case, matching the OrdinalIgnoreCase
            // hashing below.
            if (!Gallerel.Libraries.Common.Generic.Strings.Compare(x.Name, y.Name, true))
            {
                return false;
            }

            if (!Gallerel.Libraries.Common.Generic.Strings.Compare(x.AzureId, y.AzureId, true))
            {
                return false;
            }

            return true;
        }

        public int GetHashCode(SubscriptionSettings obj)
        {
            //Check whether the object is null
            if (obj is null)
            {
                return 0;
            }

            //Calculate FNV Hash
            int hash = StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name);

            hash = (hash * 16777619) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.AzureId);

            return hash;
        }
    }
}
