namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    /// <summary>
    /// Azure SQL database size check settings
    /// </summary>
    public class AzureSqlSizeCheck
    {
        /// <summary>
        /// Gets or sets a value indicating whether the size check is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets WarningSize
        /// </summary>
        public int WarningSize { get; set; }

        /// <summary>
        /// Gets or sets ErrorSize
        /// </summary>
        public int ErrorSize { get; set; }

        /// <summary>
        /// Gets or sets Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the size evaluation type
        /// </summary>
        public SizeEvaluationType SizeEvaluationType { get; set; }
    }
}
