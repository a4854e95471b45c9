namespace Gallerel.Agent.Database.DataPipelines.PostgreSql.Monitoring.Models
{
    /// <summary>
    /// Data container for PostgreSQL instance availability check results.
    /// </summary>
    public class PostgreSqlInstanceData
    {
        /// <summary>
        /// Indicates whether the connection to the database is available.
        /// </summary>
        public bool IsConnectionAvailable { get; set; }

        /// <summary>
        /// Detailed information or error message about the connection status.
        /// </summary>
        public string IsConnectionAvailableLogText { get; set; } = string.Empty;
    }
}
