using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Comparers
{
    /// <summary>
    /// Class SqlServerSettingsComparer.
    /// Implements the <see cref="IEqualityComparer{SqlServerSettings}" />
    /// </summary>
    /// <seealso cref="IEqualityComparer{SqlServerSettings}" />
    public class SqlServerSettingsComparer : ConnectionBaseComparer, IEqualityComparer<SqlServerSettings>
    {

        /// <summary>Determines whether the specified objects are equal.</summary>
        /// <param name="x">The first object of type <paramref name="x"/> to compare.</param>
        /// <param name="y">The second object of type <paramref name="y"/> to compare.</param>
        /// <returns>
        /// <see langword="true"></see> if the specified objects are equal; otherwise, <see langword="false"></see>.
        /// </returns>
        public bool Equals(SqlServerSettings x, SqlServerSettings y)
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

            // Compares the shared connection members (Enabled, Name, Description, connection
            // string, SqlStatements) through ConnectionBaseComparer.
            if (!base.Equals(x, y))
            {
                return false;
            }

            // Backup
            if (x.Backup.Enabled != y.Backup.Enabled)
            {
                return false;
            }

            // From here each section is read without a null check. Backup, Lock, Agent, Job,
            // SizeCheck and SSIS must be set, as SqlServerSettings.DefaultSettings does.
            if (!x.Backup.WarningTimeSpan.Compare(y.Backup.WarningTimeSpan))
            {
                return false;
            }

            if (!x.Backup.ErrorTimeSpan.Compare(y.Backup.ErrorTimeSpan))
            {
                return false;
            }

            if (!x.Backup.Description.Compare(y.Backup.Description))
            {
                return false;
            }

            var sqlStComparer = new SqlServerSpecificBackupComparer();

            // Each specific backup of x needs a match in y under SqlServerSpecificBackupComparer,
            // and each of y one in x; order does not matter.
            if (!x.Backup.SpecificBackups.All(xSt => y.Backup.SpecificBackups.Contains(xSt, sqlStComparer))
                || !y.Backup.SpecificBackups.All(ySt => x.Backup.SpecificBackups.Contains(ySt, sqlStComparer)))
            {
                return false;
            }

            // Lock
            if (x.Lock.Enabled != y.Lock.Enabled)
            {
                return false;
            }

            if (x.Lock.DurationWarning != y.Lock.DurationWarning)
            {
                return false;
            }

            if (x.Lock.DurationError != y.Lock.DurationError)
            {
                return false;
            }

            // Agent
            if (x.Agent.Enabled != y.Agent.Enabled)
            {
                return false;
            }

            // Job
            var timeDurationComparer = new TimeDurationComparer();
            // Enabled is declared on SqlServerJob, not on TimeDuration, so it is checked apart
            // from the TimeDurationComparer call.
            if (x.Job.Enabled != y.Job.Enabled)
            {
                return false;
            }

            if (!timeDurationComparer.Equals(x.Job, y.Job))
            {
                return false;
            }


            if (x.Job.UseCustomSqlStatementForConnection != y.Job.UseCustomSqlStatementForConnection)
            {
                return false;
            }

            var sqlJobComparer = new SqlServerSpecificJobComparer();

            if (!x.Job.SpecificJobs.All(xJob => y.Job.SpecificJobs.Contains(xJob, sqlJobComparer))
                || !y.Job.SpecificJobs.All(yJob => x.Job.SpecificJobs.Contains(yJob, sqlJobComparer)))
            {
                return false;
            }

            // SizeCheck
            var sizeComparer = new SizeBaseComparer();
            // SizeCheck.Enabled and SpecificSizeChecks sit outside SizeBase, so SizeBaseComparer
            // covers only the four size thresholds.
            if (x.SizeCheck.Enabled != y.SizeCheck.Enabled)
            {
                return false;
            }

            if (!sizeComparer.Equals(x.SizeCheck, y.SizeCheck))
            {
                return false;
            }

            var sqlServerSpecificSizeCheckComparer = new SqlServerSpecificSizeCheckComparer();

            if (!x.SizeCheck.SpecificSizeChecks.All(xSize => y.SizeCheck.SpecificSizeChecks.Contains(xSize, sqlServerSpecificSizeCheckComparer))
                || !y.SizeCheck.SpecificSizeChecks.All(ySize => x.SizeCheck.SpecificSizeChecks.Contains(ySize, sqlServerSpecificSizeCheckComparer)))
            {
                return false;
            }

            // SSIS
            if (x.SSIS.Enabled != y.SSIS.Enabled)
            {
                return false;
            }

            var ssisProjectComparer = new SSISProjectComparer();

            // Each SSIS project of x needs a match in y under SSISProjectComparer, and each of y one in x.
            if (!x.SSIS.SSISProjects.All(xSize => y.SSIS.SSISProjects.Contains(xSize, ssisProjectComparer))
                || !y.SSIS.SSISProjects.All(ySize => x.SSIS.SSISProjects.Contains(ySize, ssisProjectComparer)))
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
                // Starts from the ConnectionBase hash so the shared connection members count too.
                int hash = base.GetHashCode(obj);
                unchecked
                {
                    // Backup
                    hash = (hash * 16777619) ^ obj.Backup.Enabled.GetHashCode();
                    hash = (hash * 16777619) ^ obj.Backup.WarningTimeSpan.GetHashCode();
                    hash = (hash * 16777619) ^ obj.Backup.ErrorTimeSpan.GetHashCode();
                    hash = (hash * 16777619) ^ (obj.Backup.Description?.GetHashCode() ?? 0);

                    var sqlStComparer = new SqlServerSpecificBackupComparer();
                    int backupsHash = 0;
                    foreach (var item in obj.Backup.SpecificBackups.Distinct(sqlStComparer))
                    {
                        backupsHash ^= sqlStComparer.GetHashCode(item);
                    }
                    hash = (hash * 16777619) ^ backupsHash;

                    // Lock
                    hash = (hash * 16777619) ^ obj.Lock.Enabled.GetHashCode();
                    hash = (hash * 16777619) ^ obj.Lock.DurationWarning.GetHashCode();
                    hash = (hash * 16777619) ^ obj.Lock.DurationError.GetHashCode();

                    // Agent
                    hash = (hash * 16777619) ^ obj.Agent.Enabled.GetHashCode();

                    // Job
                    var tdComp = new TimeDurationComparer();
                    hash = (hash * 16777619) ^ obj.Job.Enabled.GetHashCode();
                    // TimeDurationComparer hashes the thresholds Job inherits from TimeDuration.
                    hash = (hash * 16777619) ^ tdComp.GetHashCode(obj.Job);
                    hash = (hash * 16777619) ^ obj.Job.UseCustomSqlStatementForConnection.GetHashCode();

                    var sqlJobComparer = new SqlServerSpecificJobComparer();
                    int jobsHash = 0;
                    foreach (var item in obj.Job.SpecificJobs.Distinct(sqlJobComparer))
                    {
                        jobsHash ^= sqlJobComparer.GetHashCode(item);
                    }
                    hash = (hash * 16777619) ^ jobsHash;

                    // SizeCheck and SSIS stay out of the hash. Settings that differ only there get
                    // the same hash and are told apart by Equals.
                    return hash;
                }
            }

            return 0;
        }
    }

}
