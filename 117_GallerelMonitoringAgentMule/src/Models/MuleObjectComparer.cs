using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Mule.Models
{
    /// <summary>
    /// Treats two entries as the same when both Name and Address match, ignoring letter case. Two
    /// null references count as equal, but null never equals a non-null entry.
    /// </summary>
    public class MuleObjectComparer : IEqualityComparer<MuleObject>
    {
        public bool Equals(MuleObject x, MuleObject y)
        {
            //Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the properties are equal.
            return string.Compare(x.Name, y.Name, true) == 0 && string.Compare(x.Address, y.Address, true) == 0;
        }

        /// <summary>
        /// Hashes the joined Name and Address, ignoring case in the current culture. So "ab"+"c"
        /// and "a"+"bc" share a hash, which is allowed for distinct keys.
        /// </summary>
        public int GetHashCode(MuleObject obj)
        {
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name + obj.Address);
        }
    }
}
