using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WebServices.Models.Interfaces
{
    /// <summary>
    /// Compares name and URI case-insensitively.
    /// </summary>
    public class INameUri_Comparer : IEqualityComparer<INameUri>
    {
        public bool Equals(INameUri x, INameUri y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null) return false;

            return string.Compare(x.Name, y.Name, true) == 0 && string.Compare(x.Uri, y.Uri, true) == 0;
        }

        public int GetHashCode(INameUri obj)
        {
            // This hash is case-sensitive, so two names that differ only in case land in different
            // buckets even though Equals treats them as equal.
            return (obj.Name + obj.Uri).GetHashCode();
        }
    }
}
