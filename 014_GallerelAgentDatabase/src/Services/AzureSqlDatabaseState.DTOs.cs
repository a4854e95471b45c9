/*
 * Holds what one pass over an Azure SQL database collects: whether a connection opened and the
 * exception if it did not, the storage figures read from the database, and one entry per
 * monitoring statement with its scalar result, return value or exception. The helper service fills
 * these objects, and the size check uses GetPercent to turn used and maximum megabytes into a
 * fraction before comparing it with the thresholds.
 */
using System;
using System.Collections.Generic;
using Gallerel.Agent.Database.Settings.Database;

namespace Gallerel.Agent.Database.Services
{
    /// <summary>
    /// Azure SQL Database State - Contains all data collected from an Azure SQL Database connection.
    /// </summary>
    public class AzureSqlDatabaseState
    {
        /// <summary>
        /// Is database connection available
        /// </summary>
        public bool IsConnectionAvailable { get; set; }

        /// <summary>
        /// Connection Exception thrown if that failed
        /// </summary>
        public Exception ConnectionException { get; set; }

        /// <summary>
        /// Database size
        /// </summary>
        public AzureDatabaseSize DatabaseSize { get; set; }

        /// <summary>
        /// Error text if determine size failed
        /// </summary>
        public string DatabaseSizeErrorText { get; set; }

        /// <summary>
        /// Returns a string with information whether a connection to the database is available or not.
        /// </summary>
        public string IsConnectionAvailableLogText { get; set; } = string.Empty;

        /// <summary>
        /// Execute SQL statements and read results if any.
        /// </summary>
        public List<AzureSqlStatementResult> SqlStatements { get; set; } = new();
    }

    /// <summary>
    /// Azure Database size information.
    /// </summary>
    public class AzureDatabaseSize
    {
        /// <summary>
        /// Name of the database
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Used space in MB
        /// </summary>
        public int UsedSpace { get; set; }

        /// <summary>
        /// Allocated space in MB
        /// </summary>
        public int AllocatedSpace { get; set; }

        /// <summary>
        /// Maximum storage size in MB
        /// </summary>
        public long MaximumStorageSize { get; set; }

        /// <summary>
        /// Get Percentage of Database size used.
        /// </summary>
        /// <returns></returns>
        public double GetPercent()
        {
            // This returns a fraction, not a percent: 512 MB used of a 2048 MB maximum gives 0.25,
            // which the size check then multiplies by 100. The double casts stop integer division
            // from truncating the answer to 0.
            if (this.MaximumStorageSize > 0)
                return (double)this.UsedSpace / (double)this.MaximumStorageSize;

            // A maximum of zero or less gives NaN instead of dividing. Every greater-than test
            // against NaN is false, so a percent-based check then raises neither a warning nor an
            // error.
            return double.NaN;
        }
    }

    /// <summary>
    /// DTO for executing Statements and store result in the cache for further processing.
    /// </summary>
    public class AzureSqlStatementResult
    {
        /// <summary>
        /// The statement result
        /// </summary>
        public string Result { get; set; } = string.Empty;

        /// <summary>
        /// Possible exception
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// From Database.Connections Setting
        /// </summary>
        public SqlMonitoringStatement Statement { get; set; } = new SqlMonitoringStatement();

        /// <summary>
        /// Return Value from the statement.
        /// </summary>
        public int ReturnValue { get; set; }
    }
}
