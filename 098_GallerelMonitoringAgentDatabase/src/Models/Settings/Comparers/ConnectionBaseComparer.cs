using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Class ConnectionBaseComparer.
    /// </summary>
    public class ConnectionBaseComparer : IEqualityComparer<ConnectionBase>
    {

        /// <summary>Determines whether the specified objects are equal.</summary>
        /// <param name="x">The first object of type <paramref name="x"/> to compare.</param>
        /// <param name="y">The second object of type <paramref name="y"/> to compare.</param>
        /// <returns>
        /// <see langword="true"></see> if the specified objects are equal; otherwise, <see langword="false"></see>.
        /// </returns>
        public bool Equals(ConnectionBase x, ConnectionBase y)
        {
            // Also returns true when both arguments are null.
            if (Object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // Skip Id, Url

            if (x.Enabled != y.Enabled)
            {
                return false;
            }

            if (!x.Name.Compare(y.Name))
            {
                return false;
            }

            if (!x.Description.Compare(y.Description))
            {
                return false;
            }

            // Compared as strings through the explicit conversion from ProtectedString.
            if (!((string)x.ConnectionString).Compare((string)y.ConnectionString))
            {
                return false;
            }

            // SqlStatements
            if ((x.SqlStatements.Count != y.SqlStatements.Count))
            {
                // Equal counts keep y from holding extra statements that the membership check
                // below would not see.
                return false;
            }

            var sqlStComparer = new SqlStatementComparer();

            // Order does not matter here; each statement of x needs a match in y under
            // SqlStatementComparer.
            if (!x.SqlStatements.All(xSt => y.SqlStatements.Contains(xSt, sqlStComparer)))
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
        public int GetHashCode(ConnectionBase obj)
        {
            // Null hashes to 0 instead of throwing.
            if (obj is not null)
            {
                // Skip Id, Url
                unchecked
                {
                    int hash = obj.Enabled.GetHashCode();
                    // Multiplying before each XOR makes the result depend on field order.
                    // unchecked lets the product wrap instead of throwing.
                    hash = (hash * 16777619) ^ obj.Name.GetHashCode();
                    hash = (hash * 16777619) ^ obj.Description.GetHashCode();
                    hash = (hash * 16777619) ^ obj.ConnectionString.GetHashCode();
                    var sqlStComparer = new SqlStatementComparer();
                    int sqlHash = 0;
                    foreach (var item in obj.SqlStatements)
                    {
                        // Summed so that statement order does not change the result, as in Equals.
                        sqlHash += sqlStComparer.GetHashCode(item);
                    }

                    hash = (hash * 16777619) ^ sqlHash;

                    return hash;
                }
            }

            return 0;
        }
    }
}
