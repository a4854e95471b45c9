/*
 * Decides whether two specific backup settings are equal by database name, description and both
 * time spans, and hashes them by database name alone.
 */
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using System.Collections.Generic;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Compares every setting of a specific backup, the database name ignoring case.
    /// </summary>
    public class SqlServerSpecificBackupComparer : IEqualityComparer<SqlServerSpecificBackup>
    {
        public bool Equals(SqlServerSpecificBackup x, SqlServerSpecificBackup y)
        {
            // The same instance, or two nulls, are equal without looking further.
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            // Exactly one null can't equal an object, and this check keeps the property reads
            // below from meeting null.
            if (x is null || y is null)
            {
                return false;
            }

            return x.DatabaseName.Compare(y.DatabaseName) && x.Description.Compare(y.Description)
                && x.WarningTimeSpan.Compare(y.WarningTimeSpan) && x.ErrorTimeSpan.Compare(y.ErrorTimeSpan);
        }

        /// <summary>
        /// The name is upper-cased so names that differ only in case get the same hash.
        /// </summary>
        public int GetHashCode(SqlServerSpecificBackup obj)
        {
            return obj is null ? 0 : obj.DatabaseName?.ToUpperInvariant().GetHashCode() ?? 0;
        }
    }
}
