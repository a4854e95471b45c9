using System;
using System.Collections.Generic;
using Gallerel.Agent.Database.Settings.Database;

namespace Gallerel.Agent.Database.Services
{
    /// <summary>
    /// PostgreSQL Database State - Contains all data collected from a PostgreSQL connection.
    /// </summary>
    public class PostgreSqlDatabaseState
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
        /// Returns a string with information whether a connection to the database is available or not.
        /// </summary>
        public string IsConnectionAvailableLogText { get; set; } = string.Empty;

        /// <summary>
        /// Execute SQL statements and read results if any.
        /// </summary>
        public List<PostgreSqlStatementResult> SqlStatements { get; set; } = new();
    }

    /// <summary>
    /// DTO for executing PostgreSQL Statements and store result in the cache for further processing.
    /// </summary>
    public class PostgreSqlStatementResult
    {
        /// <summary>
        /// The statement result
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Possible exception
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// From Database.Connections Setting
        /// </summary>
        public SqlMonitoringStatement Statement { get; set; } = new SqlMonitoringStatement();
    }
}
