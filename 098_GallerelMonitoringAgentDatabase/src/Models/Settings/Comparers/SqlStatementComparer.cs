/*
 * Decides whether two SQL statement settings are equal: flag, display name, description, command
 * and its type, the connection credentials, and the action scripts. Scripts match when their
 * counts are equal and each script of the first is found in the second by SqlScriptsComparer, in
 * any order. A null script list equals an empty one.
 */
using System.Linq;
using System.Collections.Generic;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Compares every setting of a SQL statement, its action scripts included.
    /// </summary>
    public class SqlStatementComparer : IEqualityComparer<SqlStatement>
    {
        public bool Equals(SqlStatement x, SqlStatement y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            return x.Enabled == y.Enabled && x.DisplayName.Compare(y.DisplayName) && x.Description.Compare(y.Description)
                && x.ExecuteCommand.Compare(y.ExecuteCommand) && x.CommandType == y.CommandType
                && ((string)x.ConnectionString).Compare(y.ConnectionString) && x.UserName.Compare(y.UserName)
                && ((string)x.Password).Compare(y.Password)
                && (x.SqlScripts?.Count ?? 0) == (y.SqlScripts?.Count ?? 0)
                && (x.SqlScripts ?? []).All(s => (y.SqlScripts ?? []).Contains(s, new SqlScriptsComparer()));
        }

        /// <summary>
        /// Only the upper-cased display name feeds the hash, so statements with the same name land
        /// together and Equals tells them apart.
        /// </summary>
        public int GetHashCode(SqlStatement obj)
        {
            return obj is null ? 0 : obj.DisplayName?.ToUpperInvariant().GetHashCode() ?? 0;
        }
    }
}
