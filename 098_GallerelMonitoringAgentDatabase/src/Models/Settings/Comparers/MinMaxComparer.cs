using Gallerel.Libraries.Common.Generic;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Class MinMaxComparer.
    /// </summary>
    public class MinMaxComparer : IEqualityComparer<MinMax>
    {
        /// <summary>Determines whether the specified objects are equal.</summary>
        /// <param name="x">The first object of type <paramref name="x"/> to compare.</param>
        /// <param name="y">The second object of type <paramref name="y"/> to compare.</param>
        /// <returns>
        /// <see langword="true"></see> if the specified objects are equal; otherwise, <see langword="false"></see>.
        /// </returns>
        public bool Equals(MinMax x, MinMax y)
        {
            // Also returns true when both are null, so PartialIntervalComparer treats two missing
            // thresholds as equal.
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            if (x.Min != y.Min)
            {
                return false;
            }

            if (x.Max != y.Max)
            {
                return false;
            }

            // Min, Max and LogText together decide equality.
            if (!x.LogText.Compare(y.LogText))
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
        public int GetHashCode(MinMax obj)
        {
            // Null gives 0, so a missing Warning or Error still hashes inside
            // PartialIntervalComparer.
            if (obj is not null)
            {
                unchecked
                {
                    int hash = obj.Min.GetHashCode();
                    // Same multiply-then-XOR fold as the other comparers; unchecked lets it wrap.
                    hash = (hash * 16777619) ^ obj.Max.GetHashCode();
                    hash = (hash * 16777619) ^ obj.LogText.GetHashCode();
                    return hash;
                }
            }

            return 0;
        }
    }
}
