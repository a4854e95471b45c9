using Gallerel.Libraries.Common.Generic;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Class SqlScriptsComparer.
    /// </summary>
    public class SqlScriptsComparer : IEqualityComparer<SqlActionScript>
    {
        /// <summary>Determines whether the specified objects are equal.</summary>
        /// <param name="x">The first object of type <paramref name="x"/> to compare.</param>
        /// <param name="y">The second object of type <paramref name="y"/> to compare.</param>
        /// <returns>
        /// <see langword="true"></see> if the specified objects are equal; otherwise, <see langword="false"></see>.
        /// </returns>
        public bool Equals(SqlActionScript x, SqlActionScript y)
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

            // Visible, DisplayName, Description, ExecuteCommand and CommandType all count, so a
            // change to the command text alone makes two scripts differ.
            if (x.Visible != y.Visible)
            {
                return false;
            }

            if (!x.DisplayName.Compare(y.DisplayName))
            {
                return false;
            }

            if (!x.Description.Compare(y.Description))
            {
                return false;
            }

            if (!x.ExecuteCommand.Compare(y.ExecuteCommand))
            {
                return false;
            }

            if (x.CommandType != y.CommandType)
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
        public int GetHashCode(SqlActionScript obj)
        {
            // Null gives 0.
            if (obj is not null)
            {
                unchecked
                {
                    // Covers the same five members as Equals; keep both methods in step when
                    // adding a member.
                    int hash = obj.Visible.GetHashCode();
                    hash = (hash * 16777619) ^ obj.DisplayName.GetHashCode();
                    hash = (hash * 16777619) ^ obj.Description.GetHashCode();
                    hash = (hash * 16777619) ^ obj.ExecuteCommand.GetHashCode();
                    hash = (hash * 16777619) ^ obj.CommandType.GetHashCode();
                    return hash;
                }
            }

            return 0;
        }
    }
}
