using Gallerel.Agent.Database.Services;

namespace Gallerel.Agent.Database.DataPipelines.PostgreSql.Monitoring.Models
{
    /// <summary>
    /// Contains the results of executing SQL statements against a PostgreSQL database.
    /// </summary>
    public class PostgreSqlStatementData
    {
        /// <summary>
        /// List of SQL statement execution results.
        /// </summary>
        public List<PostgreSqlStatementResult> SqlStatements { get; set; } = new();
    }
}
