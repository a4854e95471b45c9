/*
 * Equality comparer that treats two INameUri values as equal when both Name and Uri match in a
 * current-culture, case-insensitive comparison. Hashed collections and LINQ set operations that
 * use it therefore merge entries that differ only in case.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WebServices.Models.Interfaces
{
    public class INameUri_Comparer : IEqualityComparer<INameUri>
    {
        public bool Equals(INameUri x, INameUri y)
        {
            // The same reference, including two nulls, counts as equal, and exactly one null does
            // not.
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            // string.Compare treats two null strings as equal, so null parts on both sides still
            // match.
            return string.Compare(x.Name, y.Name, true) == 0 && string.Compare(x.Uri, y.Uri, true) == 0;
        }

        public int GetHashCode(INameUri obj)
        {
            // This hash ignores case, matching Equals, so names that differ only in case share a bucket.
            var comparer = StringComparer.CurrentCultureIgnoreCase;
            // obj itself must not be null. Null parts hash to 0. Example: nameHash 2 and uriHash 5
            // give 2*31+5 = 67, and unchecked lets larger values wrap instead of throwing.
            int nameHash = obj.Name == null ? 0 : comparer.GetHashCode(obj.Name);
            int uriHash = obj.Uri == null ? 0 : comparer.GetHashCode(obj.Uri);
            return unchecked(nameHash * 31 + uriHash);
        }
    }
}
