namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    using Gallerel.MonitoringAgent.SQL.Models.Settings.Interfaces;

    /// <summary>
    /// Azure SQL Connection
    /// </summary>
    public class AzureSqlDatabase : ConnectionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AzureSqlDatabase"/> class.
        /// </summary>
        public AzureSqlDatabase()
        {
        }

        /// <summary>
        /// Gets or sets Size check setting for Azure SQL database.
        /// </summary>
        public AzureSqlSizeCheck SizeCheck { get; set; }
    }
}
