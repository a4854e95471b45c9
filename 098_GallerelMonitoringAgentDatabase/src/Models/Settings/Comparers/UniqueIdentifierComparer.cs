using System.Collections.Generic;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Matches a connection with its earlier self by name, the identity the configuration keeps
    /// unique (case ignored), so that its other settings can change in place.
    /// </summary>
    public class UniqueIdentifierComparer : IEqualityComparer<ConnectionBase>
    {
        public bool Equals(ConnectionBase x, ConnectionBase y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return Strings.Compare(x.Name, y.Name);
        }

        public int GetHashCode(ConnectionBase obj)
        {
            return obj?.Name?.ToUpperInvariant().GetHashCode() ?? 0;
        }
    }
}
