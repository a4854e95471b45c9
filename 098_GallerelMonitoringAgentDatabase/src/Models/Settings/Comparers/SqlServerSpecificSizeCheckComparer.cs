/*
 * Decides whether two specific size check settings are equal: first the inherited part through
 * SizeBaseComparer, then the database name and description; the hash uses the database name only.
 */
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using System.Collections.Generic;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Compares the sizes, database name and description of a specific size check.
    /// </summary>
    public class SqlServerSpecificSizeCheckComparer : IEqualityComparer<SqlServerSpecificSizeCheck>
    {
        public bool Equals(SqlServerSpecificSizeCheck x, SqlServerSpecificSizeCheck y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // SizeBaseComparer is created for each call and checks only what the base type holds;
            // the name and description are checked here.
            return new SizeBaseComparer().Equals(x, y)
                && x.DatabaseName.Compare(y.DatabaseName) && x.Description.Compare(y.Description);
        }

        /// <summary>
        /// Upper-casing makes names that differ only in case hash alike, and a null name hashes as
        /// 0.
        /// </summary>
        public int GetHashCode(SqlServerSpecificSizeCheck obj)
        {
            return obj is null ? 0 : obj.DatabaseName?.ToUpperInvariant().GetHashCode() ?? 0;
        }
    }
}
