/*
 * Decides whether two specific job settings are equal: their inherited durations and time spans,
 * then job name, description, expected state, allowed fails and last clear time.
 */
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using System.Collections.Generic;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Compares every setting of a specific job, the job name ignoring case.
    /// </summary>
    public class SqlServerSpecificJobComparer : IEqualityComparer<SqlServerSpecificJob>
    {
        public bool Equals(SqlServerSpecificJob x, SqlServerSpecificJob y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x is null || y is null)
            {
                return false;
            }

            // The job is passed as a TimeDuration, so the shared duration fields are checked there
            // first, before the job's own fields.
            return new TimeDurationComparer().Equals(x, y)
                && x.JobName.Compare(y.JobName) && x.Description.Compare(y.Description)
                && x.ExpectedState == y.ExpectedState && x.NumberOfAllowedFails == y.NumberOfAllowedFails
                && x.LastClearDateTimeUTC == y.LastClearDateTimeUTC;
        }

        /// <summary>
        /// The upper-cased name XOR the allowed fails: the same name with 2 and with 3 allowed
        /// fails gives two different hashes.
        /// </summary>
        public int GetHashCode(SqlServerSpecificJob obj)
        {
            return obj is null ? 0 : (obj.JobName?.ToUpperInvariant().GetHashCode() ?? 0) ^ obj.NumberOfAllowedFails;
        }
    }
}
