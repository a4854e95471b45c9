using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Class SizeBaseComparer.
    /// </summary>
    public class SizeBaseComparer : IEqualityComparer<SizeBase>
    {
        /// <summary>Determines whether the specified objects are equal.</summary>
        /// <param name="x">The first object of type <paramref name="x"/> to compare.</param>
        /// <param name="y">The second object of type <paramref name="y"/> to compare.</param>
        /// <returns>
        /// <see langword="true"></see> if the specified objects are equal; otherwise, <see langword="false"></see>.
        /// </returns>
        public bool Equals(SizeBase x, SizeBase y)
        {
            // Also returns true when both are null.
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // Only the four thresholds count. Enabled and SpecificSizeChecks of SqlServerSizeCheck
            // are compared by SqlServerSettingsComparer.
            if (x.WarningSizeMB != y.WarningSizeMB)
            {
                return false;
            }

            if (x.ErrorSizeMB != y.ErrorSizeMB)
            {
                return false;
            }

            if (x.TransactionLogWarningSizeMB != y.TransactionLogWarningSizeMB)
            {
                return false;
            }

            if (x.TransactionLogErrorSizeMB != y.TransactionLogErrorSizeMB)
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
        public int GetHashCode(SizeBase obj)
        {
            if (obj is not null)
            {
                unchecked
                {
                    // For a long, GetHashCode folds both 32-bit halves, so a value such as 2000
                    // hashes to 2000.
                    int hash = obj.WarningSizeMB.GetHashCode();
                    // Example: 2000 * 16777619 = 33555238000, which is beyond int range; unchecked
                    // wraps it to -804500368 before the XOR instead of throwing.
                    hash = (hash * 16777619) ^ obj.ErrorSizeMB.GetHashCode();
                    hash = (hash * 16777619) ^ obj.TransactionLogWarningSizeMB.GetHashCode();
                    hash = (hash * 16777619) ^ obj.TransactionLogErrorSizeMB.GetHashCode();
                    return hash;
                }
            }

            return 0;
        }
    }
}
