using Gallerel.Libraries.Common.Generic;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Mule.Models.Settings
{
    public class MuleConfig
    {
        public bool Enabled { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }
    }

    /// <summary>
    /// Two entries match only when both Name and Address agree under Strings.Compare. Two null
    /// references count as equal, and null never equals a non-null entry.
    /// </summary>
    public class MuleConfigComparer : IEqualityComparer<MuleConfig>
    {
        public bool Equals(MuleConfig x, MuleConfig y)
        {
            //Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(x, y)) return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;

            //Check whether the properties are equal.
            return Strings.Compare(x.Name, y.Name, true) && Strings.Compare(x.Address, y.Address, true);
        }

        /// <summary>
        /// String concatenation treats a null Name or Address as empty, so this only throws when
        /// obj itself is null.
        /// </summary>
        public int GetHashCode(MuleConfig obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Name + obj.Address);
        }
    }
}
