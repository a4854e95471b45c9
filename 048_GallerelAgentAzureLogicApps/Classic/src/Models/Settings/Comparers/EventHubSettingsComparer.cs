/*
 * Decides when two Event Hub settings describe the same connection. Equals compares the enabled
 * flag and five strings, while GetHashCode mixes a subset of those same fields, so equal settings
 * always get equal hashes.
 */
using System.Collections.Generic;

using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Comparers
{
    /// <summary>
    /// Two Event Hub settings are the same connection when hub, connection strings, container,
    /// proxy and the enabled flag all match (the runtime IsValid is not compared).
    /// </summary>
    public class EventHubSettingsComparer : IEqualityComparer<EventHubSettings>
    {
        public bool Equals(EventHubSettings x, EventHubSettings y)
        {
            // The same reference, including two nulls, is equal without any field being read.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            // Exactly one null is unequal.
            if (x is null || y is null)
            {
                return false;
            }

            return x.Enabled == y.Enabled
                && Strings.Compare(x.EventHubName, y.EventHubName, false)
                && Strings.Compare(x.EventHubConnectionString, y.EventHubConnectionString, false)
                && Strings.Compare(x.StorageConnectionString, y.StorageConnectionString, false)
                && Strings.Compare(x.StorageContainerName, y.StorageContainerName, false)
                && Strings.Compare(x.WebProxy, y.WebProxy, false);
        }

        public int GetHashCode(EventHubSettings obj)
        {
            if (obj is null)
            {
                // A null setting hashes to 0.
                return 0;
            }

            // WebProxy is not mixed in, so settings that differ only in their proxy share a hash;
            // Equals still tells them apart.
            int hash = obj.Enabled.GetHashCode();
            // Each step multiplies by 16777619 and then xors in the next field, wrapping on
            // overflow in C#'s default unchecked context; null and empty strings hash alike.
            hash = (hash * 16777619) ^ (obj.EventHubName ?? string.Empty).GetHashCode();
            hash = (hash * 16777619) ^ (obj.EventHubConnectionString ?? string.Empty).GetHashCode();
            hash = (hash * 16777619) ^ (obj.StorageConnectionString ?? string.Empty).GetHashCode();
            hash = (hash * 16777619) ^ (obj.StorageContainerName ?? string.Empty).GetHashCode();
            return hash;
        }
    }
}
