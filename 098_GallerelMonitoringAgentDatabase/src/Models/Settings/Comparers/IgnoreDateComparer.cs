using Gallerel.Libraries.Common.Generic;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Class IgnoreDateComparer.
    /// </summary>
    public class IgnoreDateComparer : IEqualityComparer<IgnoreDate>
    {
        /// <summary>Determines whether the specified objects are equal.</summary>
        /// <param name="x">The first object of type <paramref name="x"/> to compare.</param>
        /// <param name="y">The second object of type <paramref name="y"/> to compare.</param>
        /// <returns>
        /// <see langword="true"></see> if the specified objects are equal; otherwise, <see langword="false"></see>.
        /// </returns>
        public bool Equals(IgnoreDate x, IgnoreDate y)
        {
            // Also returns true when both are null.
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // Date is the only member compared; any other members of IgnoreDate do not affect
            // equality.
            if (!x.Date.Compare(y.Date))
            {
                return false;
            }

            return true;
        }

        /// <summary>Returns a hash code for the specified object.</summary>
        /// <param name="obj">The <see cref="T:System.Object"></see> for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        /// <exception cref="ArgumentNullException">
        /// The type of <paramref name="obj"/> is a reference type and
        /// <paramref name="obj"/> is null.
        /// </exception>
        public int GetHashCode(IgnoreDate obj)
        {
            // Null gives 0. Otherwise the hash is Date's own hash, matching the single member
            // Equals uses.
            if (obj is not null)
            {
                unchecked
                {
                    int hash = obj.Date.GetHashCode();
                    return hash;
                }
            }

            return 0;
        }
    }
}
