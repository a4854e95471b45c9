using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Class SqlServerSettingsUniqueComparer.
    /// Implements the <see cref="IEqualityComparer{SqlServerSettings}" />
    /// </summary>
    /// <seealso cref="IEqualityComparer{SqlServerSettings}" />
    public class SqlServerSettingsUniqueComparer : IEqualityComparer<SqlServerSettings>
    {

        /// <summary>Determines whether the specified objects are equal.</summary>
        /// <param name="x">The first object of type <paramref name="x"/> to compare.</param>
        /// <param name="y">The second object of type <paramref name="y"/> to compare.</param>
        /// <returns>
        /// <see langword="true"></see> if the specified objects are equal; otherwise, <see langword="false"></see>.
        /// </returns>
        public bool Equals(SqlServerSettings x, SqlServerSettings y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // For duplicate detection, identity is only Name and connection string. Checks,
            // description and enabled state are ignored.
            if (!Strings.Compare(x.Name, y.Name, true))
            {
                return false;
            }

            // The connection string is compared as text through the explicit conversion.
            if (!Strings.Compare((string)x.ConnectionString, (string)y.ConnectionString, true))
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
        public int GetHashCode(SqlServerSettings obj)
        {
            // Null gives 0.
            if (obj is not null)
            {
                unchecked
                {
                    // Hashes only the two members that Equals uses.
                    int hash = StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
                    hash = (hash * 16777619) ^ StringComparer.CurrentCultureIgnoreCase.GetHashCode((string)obj.ConnectionString ?? string.Empty);
                    return hash;
                }
            }

            return 0;
        }
    }
}
